using System;
using System.Collections.Generic;
using System.IO;

namespace ScreenLib
{
	/// <summary>
	/// Holds one mesh per S3D file name.
	/// </summary>
	public class MeshManager
	{
		private ScreenManager screen;
		private Dictionary<string, S3DMesh> meshes = new Dictionary<string, S3DMesh>();

		public MeshManager(ScreenManager screen)
		{
			this.screen = screen;
		}

		/// <summary>
		/// The mesh already loaded from file, else the file loaded; null when it can't be read.
		/// </summary>
		public S3DMesh FromS3DMeshFile(string file)
		{
			S3DMesh mesh;
			if(meshes.TryGetValue(file, out mesh))
				return mesh;
			try
			{
				mesh = new S3DMesh(screen, file);
			}
			catch(Exception e) when(e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException || e is FormatException)
			{
				return null;
			}
			meshes.Add(file, mesh);
			return mesh;
		}
	}
}
