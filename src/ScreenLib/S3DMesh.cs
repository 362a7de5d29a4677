using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using MathLib;

namespace ScreenLib
{
	/// <summary>
	/// The corners of an axis-aligned box.
	/// </summary>
	public struct MeshBounds
	{
		public Vector3 min;
		public Vector3 max;
	}

	public struct MeshVertex
	{
		public Vector3 Position;
		public Vector3 Normal;

		public static readonly VertexFormats Format = VertexFormats.Position | VertexFormats.Normal;
	}

	/// <summary>
	/// A triangle mesh read from an S3D file: a text file with one "v x y z" line per vertex and
	/// one "f a b c" line per triangle, vertices numbered from 1. Other lines are skipped.
	/// </summary>
	public class S3DMesh
	{
		private ScreenManager screen;
		private Vector3[] corners;
		private MeshVertex[] triangles;

		/// <summary>
		/// The bounds of the mesh's vertices, in its own space.
		/// </summary>
		public MeshBounds Box;

		/// <summary>
		/// Throws when the file can't be read or a line can't be parsed.
		/// </summary>
		public S3DMesh(ScreenManager screen, string file)
		{
			this.screen = screen;
			List<Vector3> vertices = new List<Vector3>();
			List<int> faces = new List<int>();
			foreach(string line in File.ReadAllLines(file))
			{
				string[] p = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if(p.Length == 4 && p[0] == "v")
				{
					Vector3 v = new Vector3(Number(p[1]), Number(p[2]), Number(p[3]));
					if(vertices.Count == 0)
						Box.min = Box.max = v;
					Box.min = new Vector3(Math.Min(Box.min.X, v.X), Math.Min(Box.min.Y, v.Y), Math.Min(Box.min.Z, v.Z));
					Box.max = new Vector3(Math.Max(Box.max.X, v.X), Math.Max(Box.max.Y, v.Y), Math.Max(Box.max.Z, v.Z));
					vertices.Add(v);
				}
				if(p.Length == 4 && p[0] == "f")
				{
					faces.Add(int.Parse(p[1], CultureInfo.InvariantCulture) - 1);
					faces.Add(int.Parse(p[2], CultureInfo.InvariantCulture) - 1);
					faces.Add(int.Parse(p[3], CultureInfo.InvariantCulture) - 1);
				}
			}

			// Three vertices per triangle, each with the triangle's face normal (clockwise winding
			// faces the viewer).
			triangles = new MeshVertex[faces.Count];
			for(int i = 0; i < faces.Count; i += 3)
			{
				Vector3 a = vertices[faces[i]], b = vertices[faces[i + 1]], c = vertices[faces[i + 2]];
				Vector3 n = Vector3.Cross(b - a, c - a);
				n.Normalize();
				triangles[i].Position = a;
				triangles[i + 1].Position = b;
				triangles[i + 2].Position = c;
				triangles[i].Normal = triangles[i + 1].Normal = triangles[i + 2].Normal = n;
			}

			corners = new Vector3[8];
			for(int i = 0; i < 8; i++)
				corners[i] = new Vector3((i & 1) == 0 ? Box.min.X : Box.max.X, (i & 2) == 0 ? Box.min.Y : Box.max.Y, (i & 4) == 0 ? Box.min.Z : Box.max.Z);
		}

		private static float Number(string s)
		{
			return float.Parse(s, CultureInfo.InvariantCulture);
		}

		public void Draw(bool selected)
		{
			Draw(selected, true);
		}

		/// <summary>
		/// Draws the triangles with the current world transform. With setMaterial the mesh sets its
		/// own material first (white, red when selected); without it the device's material stays.
		/// </summary>
		public void Draw(bool selected, bool setMaterial)
		{
			if(setMaterial)
			{
				Material m = new Material();
				m.Diffuse = selected ? Color.Red : Color.White;
				m.Ambient = m.Diffuse;
				screen.device.Material = m;
			}
			screen.device.VertexFormat = MeshVertex.Format;
			screen.device.DrawUserPrimitives(PrimitiveType.TriangleList, triangles.Length / 3, triangles);
		}

		/// <summary>
		/// Whether the ray from origin along direction (t >= 0) meets a triangle of the mesh placed
		/// by world.
		/// </summary>
		public bool PhotonCollision(Matrix world, Vector3 origin, Vector3 direction)
		{
			for(int i = 0; i < triangles.Length; i += 3)
			{
				Vector3 a = triangles[i].Position, b = triangles[i + 1].Position, c = triangles[i + 2].Position;
				a.TransformCoordinate(world);
				b.TransformCoordinate(world);
				c.TransformCoordinate(world);

				float nearest = float.MaxValue;
				if(Intersection.RayTriangle(origin, direction, a, b, c, ref nearest))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Whether the bounds placed by world lie wholly inside the frustum.
		/// </summary>
		public bool AccurateVisibleCheck(Matrix world, Frustrum f)
		{
			MeshBounds b = WorldBounds(world);
			return f.BoxInFrustrum(b.min, b.max) == 2;
		}

		/// <summary>
		/// Whether the bounds placed by world lie at least partly inside the frustum.
		/// </summary>
		public bool Visible(Matrix world, Frustrum f)
		{
			MeshBounds b = WorldBounds(world);
			return f.BoxInFrustrum(b.min, b.max) != 0;
		}

		/// <summary>
		/// The axis-aligned box around the eight corners of Box placed by world.
		/// </summary>
		private MeshBounds WorldBounds(Matrix world)
		{
			MeshBounds b = new MeshBounds();
			for(int i = 0; i < 8; i++)
			{
				Vector3 v = corners[i];
				v.TransformCoordinate(world);
				if(i == 0)
					b.min = b.max = v;
				b.min = new Vector3(Math.Min(b.min.X, v.X), Math.Min(b.min.Y, v.Y), Math.Min(b.min.Z, v.Z));
				b.max = new Vector3(Math.Max(b.max.X, v.X), Math.Max(b.max.Y, v.Y), Math.Max(b.max.Z, v.Z));
			}
			return b;
		}
	}
}
