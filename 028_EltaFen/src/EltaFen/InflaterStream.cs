/*
 * Decompression input stream that registers itself with its StoredInflater on construction.
 * FlushSafely runs ReadChunk once and discards any IOException.
 */
using System.IO;

namespace EltaFen
{
	internal sealed class InflaterStream : DecompressionInputStream
	{
		public InflaterStream(StreamAdapter2 baseStream, StoredInflater inflater, int size, int flags, bool strict) : base(baseStream, inflater, size, flags, strict)
		{
			inflater.SetCertificate(this);
		}

		public void FlushSafely()
		{
			try
			{
				this.ReadChunk();
			}
			catch (IOException)
			{
			}
		}
	}
}
