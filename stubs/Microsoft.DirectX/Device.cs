// Stand-in for Managed DirectX 1.1 (Direct3D device): draws nothing, keeps state, counts primitives.
using System.Drawing;

namespace Microsoft.DirectX.Direct3D
{
	public class Device
	{
		/// <summary>
		/// The sum of the primitive counts that every draw call so far asked for.
		/// </summary>
		public int PrimitivesDrawn;

		public RenderStates RenderState { get; } = new RenderStates();
		public TextureState[] TextureState { get; } = new TextureState[8];
		public SamplerState[] SamplerState { get; } = new SamplerState[16];
		public Transforms Transform { get; } = new Transforms();
		public Light[] Lights { get; } = new Light[8];
		public Material Material { get; set; }
		public Viewport Viewport { get; set; }
		public VertexFormats VertexFormat { get; set; }
		public IndexBuffer Indices { get; set; }

		/// <summary>
		/// A device whose viewport covers width x height pixels, depth 0 to 1.
		/// </summary>
		public Device(int width, int height)
		{
			Viewport vp = new Viewport();
			vp.Width = width;
			vp.Height = height;
			vp.MaxZ = 1;
			Viewport = vp;
			for(int i = 0; i < TextureState.Length; i++)
				TextureState[i] = new TextureState();
			for(int i = 0; i < SamplerState.Length; i++)
				SamplerState[i] = new SamplerState();
			for(int i = 0; i < Lights.Length; i++)
				Lights[i] = new Light();
		}

		private Texture[] textures = new Texture[8];

		public void SetTexture(int stage, Texture texture)
		{
			textures[stage] = texture;
		}

		public Texture GetTexture(int stage)
		{
			return textures[stage];
		}

		/// <summary>
		/// Binds nothing in this stub, unlike Direct3D, where the buffer becomes the vertex source
		/// of the given stream.
		/// </summary>
		public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes)
		{
		}

		/// <summary>
		/// Draws nothing in this stub, unlike Direct3D, which renders the indexed primitives; only
		/// the primitive count grows.
		/// </summary>
		public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primCount)
		{
			PrimitivesDrawn += primCount;
		}

		/// <summary>
		/// Likewise draws nothing here, where Direct3D would render the primitives from the given
		/// vertex array.
		/// </summary>
		public void DrawUserPrimitives(PrimitiveType primitiveType, int primitiveCount, object vertexStreamZeroData)
		{
			PrimitivesDrawn += primitiveCount;
		}
	}

	public class RenderStates
	{
		public bool AlphaBlendEnable { get; set; }
		public BlendOperation AlphaBlendOperation { get; set; }
		public Blend AlphaSourceBlend { get; set; }
		public Blend AlphaDestinationBlend { get; set; }
		public Blend SourceBlend { get; set; }
		public Blend DestinationBlend { get; set; }
		public BlendOperation BlendOperation { get; set; }
		public Cull CullMode { get; set; }
		public bool Lighting { get; set; }
		public bool ZBufferWriteEnable { get; set; }
		public Color Ambient { get; set; }
		public Color FogColor { get; set; }
		public float FogStart { get; set; }
		public float FogEnd { get; set; }
	}

	public class TextureState
	{
		public TextureOperation ColorOperation { get; set; }
		public TextureArgument ColorArgument1 { get; set; }
		public TextureArgument ColorArgument2 { get; set; }
		public TextureOperation AlphaOperation { get; set; }
		public TextureArgument AlphaArgument1 { get; set; }
		public TextureArgument AlphaArgument2 { get; set; }
		public TextureTransform TextureTransform { get; set; }
		public int TextureCoordinateIndex { get; set; }
		public float BumpEnvironmentMaterial00 { get; set; }
		public float BumpEnvironmentMaterial01 { get; set; }
		public float BumpEnvironmentMaterial10 { get; set; }
		public float BumpEnvironmentMaterial11 { get; set; }
		public float BumpEnvironmentLuminanceScale { get; set; }
		public float BumpEnvironmentLuminanceOffset { get; set; }
	}

	public class SamplerState
	{
		public TextureAddress AddressU { get; set; }
		public TextureAddress AddressV { get; set; }
	}

	public class Transforms
	{
		public Matrix World { get; set; } = Matrix.Identity;
		public Matrix View { get; set; } = Matrix.Identity;
		public Matrix Projection { get; set; } = Matrix.Identity;
		public Matrix Texture1 { get; set; } = Matrix.Identity;
	}

	public class Light
	{
		public bool Enabled { get; set; }
		public Color Diffuse { get; set; }
		public LightType Type { get; set; }
		public Vector3 Direction { get; set; }

		/// <summary>
		/// Hands the light's values to the device; the stand-in keeps them where they are.
		/// </summary>
		public void Update()
		{
		}
	}

	public struct Material
	{
		public Color Ambient;
		public Color Diffuse;
	}

	public struct Viewport
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;
		public float MinZ;
		public float MaxZ;
	}
}
