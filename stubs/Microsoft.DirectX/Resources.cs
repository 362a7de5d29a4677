// Stand-in for Managed DirectX 1.1 (Direct3D resources): textures and buffers keep real memory, meshes count what they draw.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.DirectX
{
	/// <summary>
	/// A stream over locked memory: its writes land in that memory at once.
	/// </summary>
	public class GraphicsStream : MemoryStream
	{
		public GraphicsStream(byte[] memory) : base(memory)
		{
		}

		public void Write(byte value)
		{
			WriteByte(value);
		}
	}
}

namespace Microsoft.DirectX.Direct3D
{
	public struct SurfaceDescription
	{
		public int Width;
		public int Height;
	}

	/// <summary>
	/// Level 0 holds width * height texels of its format, row after row with no padding; other
	/// levels hold no memory.
	/// </summary>
	public class Texture
	{
		private int width;
		private int height;
		private byte[] memory;
		private Array lockedArray;

		public TextureFilter AutoGenerateFilterType { get; set; }

		public Texture(Device device, int width, int height, int numLevels, Usage usage, Format format, Pool pool)
		{
			this.width = width;
			this.height = height;
			memory = new byte[width * height * (format == Format.V8U8 ? 2 : 4)];
		}

		public SurfaceDescription GetLevelDescription(int level)
		{
			SurfaceDescription d = new SurfaceDescription();
			d.Width = Math.Max(1, width >> level);
			d.Height = Math.Max(1, height >> level);
			return d;
		}

		public GraphicsStream LockRectangle(int level, LockFlags flags, out int pitch)
		{
			pitch = memory.Length / height;
			return new GraphicsStream(memory);
		}

		/// <summary>
		/// An array of the given element type and shape, filled from level 0 in row order; unlock
		/// writes it back.
		/// </summary>
		public Array LockRectangle(Type elementType, int level, LockFlags flags, params int[] ranks)
		{
			lockedArray = Array.CreateInstance(elementType, ranks);
			Buffer.BlockCopy(memory, 0, lockedArray, 0, Math.Min(memory.Length, Buffer.ByteLength(lockedArray)));
			return lockedArray;
		}

		public void UnlockRectangle(int level)
		{
			if(lockedArray != null)
				Buffer.BlockCopy(lockedArray, 0, memory, 0, Math.Min(memory.Length, Buffer.ByteLength(lockedArray)));
			lockedArray = null;
		}

		public void GenerateMipSubLevels()
		{
		}
	}

	public static class TextureLoader
	{
		/// <summary>
		/// An A8R8G8B8 texture of the image's size holding the image's pixels.
		/// </summary>
		public static Texture FromStream(Device device, Stream stream)
		{
			using(Bitmap image = new Bitmap(stream))
			{
				Texture t = new Texture(device, image.Width, image.Height, 0, 0, Format.A8R8G8B8, Pool.Managed);
				BitmapData bits = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
				int pitch;
				GraphicsStream s = t.LockRectangle(0, LockFlags.None, out pitch);
				byte[] row = new byte[pitch];
				for(int y = 0; y < image.Height; y++)
				{
					Marshal.Copy(bits.Scan0 + y * bits.Stride, row, 0, pitch);
					s.Write(row, 0, pitch);
				}
				t.UnlockRectangle(0);
				image.UnlockBits(bits);
				return t;
			}
		}
	}

	/// <summary>
	/// Lock hands out the same vertex array every time, so what is written stays.
	/// </summary>
	public class VertexBuffer
	{
		private Array vertices;

		public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
		{
			vertices = Array.CreateInstance(typeVertexType, numVerts);
		}

		public Array Lock(int offsetToLock, LockFlags flags)
		{
			return vertices;
		}

		public void Unlock()
		{
		}
	}

	public class IndexBuffer
	{
		private Array indices;

		public IndexBuffer(Type typeIndexType, int numberIndices, Device device, Usage usage, Pool pool)
		{
			indices = Array.CreateInstance(typeIndexType, numberIndices);
		}

		/// <summary>
		/// Copies data in from the index lockAtOffset on; its element type must be the buffer's.
		/// </summary>
		public void SetData(Array data, int lockAtOffset, LockFlags flags)
		{
			Array.Copy(data, 0, indices, lockAtOffset, data.Length);
		}
	}

	public class Mesh
	{
		private Device device;
		private int faces;

		private Mesh(Device device, int faces)
		{
			this.device = device;
			this.faces = faces;
		}

		/// <summary>
		/// A box of 12 triangles; adjacency holds three ints per face.
		/// </summary>
		public static Mesh Box(Device device, float width, float height, float depth, out GraphicsStream adjacency)
		{
			adjacency = new GraphicsStream(new byte[12 * 3 * 4]);
			return new Mesh(device, 12);
		}

		public void DrawSubset(int attributeID)
		{
			device.PrimitivesDrawn += faces;
		}
	}
}
