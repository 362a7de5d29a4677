using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using Microsoft.DirectX;
using MOBLoader;
using ScreenLib;

// The editor runs the world on one thread, and the Ode replacement keeps its geoms in one table.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace World.Tests
{
	static class Fixture
	{
		static Fixture()
		{
			// The tests folder: the type files name their meshes from it, and the sea and sky art
			// lie at ..\base from it.
			Directory.SetCurrentDirectory(Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..")));
		}

		/// <summary>
		/// A file of tests/data as EntityType takes it: relative to the program's start folder.
		/// </summary>
		public static string TypePath(string file)
		{
			Uri start = new Uri(Application.StartupPath + "/");
			return Uri.UnescapeDataString(start.MakeRelativeUri(new Uri(Path.GetFullPath(Path.Combine("data", file)))).ToString());
		}

		public static ScreenManager Screen()
		{
			return new ScreenManager(640, 480);
		}

		/// <summary>
		/// A world of 64 by 64 cells, 4 units apart.
		/// </summary>
		public static WorldManager World(HeightMap map)
		{
			return new WorldManager(Screen(), map, 4.0f);
		}

		public static WorldManager FlatWorld()
		{
			return World(new HeightMap(64, 64));
		}

		/// <summary>
		/// Points the device's view from eye at target.
		/// </summary>
		public static Camera3D Look(ScreenManager screen, Vector3 eye, Vector3 target)
		{
			Camera3D cam = new Camera3D();
			cam.Position = eye;
			cam.Target = target;
			cam.SetView(screen);
			return cam;
		}

		/// <summary>
		/// What save writes, read back as the node a loader takes.
		/// </summary>
		public static XmlNode Saved(Action<XmlTextWriter> save)
		{
			StringWriter text = new StringWriter();
			save(new XmlTextWriter(text));
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(text.ToString());
			return doc.DocumentElement;
		}

		public static string WriteMob(int magic, string[] types, params FileEntObject[] records)
		{
			string file = Path.GetTempFileName();
			using(BinaryWriter w = new BinaryWriter(File.Create(file)))
			{
				w.Write(magic);
				w.Write(types.Length);
				w.Write(records.Length);
				foreach(string t in types)
				{
					byte[] name = new byte[128];
					for(int i = 0; i < t.Length; i++)
						name[i] = (byte)t[i];
					w.Write(name);
				}
				foreach(FileEntObject e in records)
				{
					w.Write(e.Type);
					w.Write(e.x);
					w.Write(e.y);
					w.Write(e.altitude);
					w.Write(e.yaw);
					w.Write(new byte[4]);
				}
			}
			return file;
		}
	}
}
