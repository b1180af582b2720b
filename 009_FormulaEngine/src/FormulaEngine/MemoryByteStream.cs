/*
 * Wraps a MemoryStream over the caller's array, or a segment of it, as the wrapper's base stream
 * without copying the bytes.
 */
using System.IO;
using Microsoft.Win32;

namespace FormulaEngine
{
	internal sealed class MemoryByteStream : StreamWrapper3
	{
		internal MemoryByteStream(byte[] buffer) : base(new MemoryStream(buffer))
		{
		}

		internal MemoryByteStream(byte[] buffer, int index, int count) : base(new MemoryStream(buffer, index, count))
		{
		}
	}
}
