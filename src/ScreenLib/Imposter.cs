using System;
using System.Collections.Generic;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace ScreenLib
{
	public struct ImposterVertex
	{
		public Vector3 Position;
		public float Tu, Tv;

		public static readonly VertexFormats Format = VertexFormats.Position | VertexFormats.Texture1;
	}

	/// <summary>
	/// A flat stand-in for a far mesh: an upright quad as wide and as high as the mesh.
	/// </summary>
	public class Imposter
	{
		private ScreenManager screen;
		private float width;
		public float Height;

		public Imposter(ScreenManager screen, S3DMesh mesh)
		{
			this.screen = screen;
			width = Math.Max(mesh.Box.max.X - mesh.Box.min.X, mesh.Box.max.Z - mesh.Box.min.Z);
			Height = mesh.Box.max.Y - mesh.Box.min.Y;
		}

		/// <summary>
		/// Draws the quad centred on location (world space), turned about Y to face the camera;
		/// yaw turns it only when the camera is straight above or below.
		/// </summary>
		public void WriteVertices(Camera3D cam, Vector3 location, float yaw)
		{
			Vector3 forward = location - cam.Position;
			forward.Y = 0;
			Vector3 right = new Vector3((float)Math.Cos(yaw), 0, -(float)Math.Sin(yaw));
			if(forward.X != 0 || forward.Z != 0)
			{
				right = Vector3.Cross(new Vector3(0, 1, 0), forward);
				right.Normalize();
			}
			right = right * (width / 2);
			Vector3 up = new Vector3(0, Height / 2, 0);

			// A strip of two clockwise triangles: bottom left, top left, bottom right, top right.
			ImposterVertex[] quad = new ImposterVertex[4];
			quad[0].Position = location - right - up;
			quad[0].Tu = 0; quad[0].Tv = 1;
			quad[1].Position = location - right + up;
			quad[1].Tu = 0; quad[1].Tv = 0;
			quad[2].Position = location + right - up;
			quad[2].Tu = 1; quad[2].Tv = 1;
			quad[3].Position = location + right + up;
			quad[3].Tu = 1; quad[3].Tv = 0;

			screen.LoadIdentity();
			screen.device.VertexFormat = ImposterVertex.Format;
			screen.device.DrawUserPrimitives(PrimitiveType.TriangleStrip, 2, quad);
		}
	}

	/// <summary>
	/// Holds one imposter per mesh.
	/// </summary>
	public class ImposterManager
	{
		private ScreenManager screen;
		private Dictionary<S3DMesh, Imposter> imposters = new Dictionary<S3DMesh, Imposter>();

		public ImposterManager(ScreenManager screen)
		{
			this.screen = screen;
		}

		/// <summary>
		/// The imposter of mesh; null when there is no mesh.
		/// </summary>
		public Imposter GetImposter(S3DMesh mesh)
		{
			if(mesh == null)
				return null;
			Imposter imp;
			if(!imposters.TryGetValue(mesh, out imp))
			{
				imp = new Imposter(screen, mesh);
				imposters.Add(mesh, imp);
			}
			return imp;
		}
	}
}
