/*
 * Wraps the device's vertex and index buffers; the index wrapper remembers its index width so Fill
 * can narrow an int array to shorts for a 16-bit buffer.
 */
using System;
using Microsoft.DirectX.Direct3D;

namespace ScreenLib
{
	public class ScreenVertexBuffer
	{
		public VertexBuffer VB;

		public ScreenVertexBuffer(Type vertexType, int count, ScreenManager screen, Usage usage, VertexFormats format, Pool pool)
		{
			VB = new VertexBuffer(vertexType, count, screen.device, usage, format, pool);
		}
	}

	public class ScreenIndexBuffer
	{
		public IndexBuffer IB;
		private bool bits32;

		/// <summary>
		/// Holds count indices, of 32 bits each when bits32 is set, else of 16 bits.
		/// </summary>
		public ScreenIndexBuffer(ScreenManager screen, int count, bool bits32)
		{
			this.bits32 = bits32;
			IB = new IndexBuffer(bits32 ? typeof(int) : typeof(short), count, screen.device, 0, Pool.Managed);
		}

		public void Fill(int[] indices)
		{
			if(bits32)
			{
				IB.SetData(indices, 0, LockFlags.None);
				return;
			}
			// The unchecked cast keeps the low 16 bits: 40000 becomes -25536, the same bits
			// Direct3D reads as unsigned 40000; 65536 and up lose their high bits.
			short[] narrow = new short[indices.Length];
			for(int i = 0; i < indices.Length; i++)
				narrow[i] = (short)indices[i];
			IB.SetData(narrow, 0, LockFlags.None);
		}
	}
}
