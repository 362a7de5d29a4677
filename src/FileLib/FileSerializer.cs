using System;
using System.IO;
using System.Runtime.InteropServices;

namespace FileLib
{
	public class FileSerializer
	{
		/// <summary>
		/// Reads the marshalled size of the type from the stream and returns it as that struct, boxed.
		/// </summary>
		public static object ReadStruct(Stream s, Type t)
		{
			byte[] buffer = new byte[Marshal.SizeOf(t)];
			if(s.Read(buffer, 0, buffer.Length) != buffer.Length)
				throw new EndOfStreamException();

			GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				return Marshal.PtrToStructure(handle.AddrOfPinnedObject(), t);
			}
			finally
			{
				handle.Free();
			}
		}
	}
}
