// Stand-in for Managed DirectX: vertex and index buffers that keep their contents in a managed
// array.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.DirectX.Direct3D
{
	public class VertexBuffer : IDisposable
	{
		private Array data;

		/// <summary>
		/// Holds count vertices of vertex_type, all zero to start with.
		/// </summary>
		public VertexBuffer(Type vertex_type, int count, Device device, Usage usage, VertexFormats format, Pool pool)
		{
			data = Array.CreateInstance(vertex_type, count);
		}

		/// <summary>
		/// Returns the buffer's own array (of the vertex type given to the constructor); the
		/// same array every time, so what was written to it stays.
		/// </summary>
		public Array Lock(int offset_to_lock, LockFlags flags)
		{
			return data;
		}

		public void Unlock()
		{
		}

		public void Dispose()
		{
		}
	}

	public class IndexBuffer : IDisposable
	{
		private Array data;

		public IndexBuffer(Type element_type, int count, Device device, Usage usage, Pool pool)
		{
			data = Array.CreateInstance(element_type, count);
		}

		/// <summary>
		/// Copies the array into the buffer, starting offset bytes in. Data that does not fit is
		/// left out. A short[] may be given for a ushort buffer and the other way round; the bits
		/// are copied.
		/// </summary>
		public void SetData(object source, int offset, LockFlags flags)
		{
			Array array = source as Array;
			if(array == null)
			{
				throw new ArgumentException("SetData needs an array.", "source");
			}
			Type element_type = data.GetType().GetElementType();
			int element_size = Marshal.SizeOf(element_type);
			int start = offset / element_size;
			int count = Math.Min(array.Length, data.Length - start);
			if(count <= 0)
			{
				return;
			}
			if(array.GetType().GetElementType() == element_type)
			{
				Array.Copy(array, 0, data, start, count);
			}
			else
			{
				Buffer.BlockCopy(array, 0, data, start * element_size, Math.Min(Buffer.ByteLength(array), count * element_size));
			}
		}

		public void Dispose()
		{
		}
	}
}
