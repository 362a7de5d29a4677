using System;
using System.Collections.Generic;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using MathLib;

namespace ScreenLib
{
	/// <summary>
	/// Owns the device and the texture, mesh and imposter managers, and keeps a stack of world
	/// matrices on the device's world transform.
	/// </summary>
	public class ScreenManager
	{
		public Device device;
		public TextureManager TM;
		public MeshManager MM;
		public ImposterManager IM;

		private Stack<Matrix> worldStack = new Stack<Matrix>();

		/// <summary>
		/// A device of width x height pixels, an identity view and a 45 degree projection reaching
		/// from 1 to 1000 units.
		/// </summary>
		public ScreenManager(int width, int height)
		{
			device = new Device(width, height);
			device.Transform.View = Matrix.Identity;
			SetViewDistance(1000.0f);
			TM = new TextureManager(this);
			MM = new MeshManager(this);
			IM = new ImposterManager(this);
		}

		/// <summary>
		/// The frustum of the device's current view and projection.
		/// </summary>
		public Frustrum frustrum
		{
			get { return new Frustrum(device.Transform.View * device.Transform.Projection); }
		}

		/// <summary>
		/// Moves the far plane of the projection to distance.
		/// </summary>
		public void SetViewDistance(float distance)
		{
			Viewport vp = device.Viewport;
			device.Transform.Projection = Matrix.PerspectiveFovLH((float)Math.PI / 4, (float)vp.Width / vp.Height, 1.0f, distance);
		}

		public void Push()
		{
			worldStack.Push(device.Transform.World);
		}

		public void Pop()
		{
			device.Transform.World = worldStack.Pop();
		}

		public void LoadMatrix(Matrix m)
		{
			device.Transform.World = m;
		}

		public void LoadIdentity()
		{
			device.Transform.World = Matrix.Identity;
		}

		/// <summary>
		/// A null texture leaves the stage with no texture.
		/// </summary>
		public void SetTexture(int stage, ScreenTexture t)
		{
			device.SetTexture(stage, t == null ? null : t.DXT);
		}

		/// <summary>
		/// Stage 0 modulates its texture by the vertex colour and stage 1 is off.
		/// </summary>
		public void SetDefaultTextureState()
		{
			device.TextureState[0].ColorOperation = TextureOperation.Modulate;
			device.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;
			device.TextureState[0].ColorArgument2 = TextureArgument.Diffuse;
			device.TextureState[0].AlphaOperation = TextureOperation.SelectArg1;
			device.TextureState[0].AlphaArgument1 = TextureArgument.TextureColor;
			device.TextureState[1].ColorOperation = TextureOperation.Disable;
			device.TextureState[1].AlphaOperation = TextureOperation.Disable;
		}

		public void DrawIndexedPrimitives(PrimitiveType type, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primCount)
		{
			device.DrawIndexedPrimitives(type, baseVertex, minVertexIndex, numVertices, startIndex, primCount);
		}
	}
}
