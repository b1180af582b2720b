/*
 * Writes a zlib stream. A two-byte header goes out before the deflate output, every written byte
 * also feeds an Adler-32 checksum, and the checksum bytes are appended at the end as a trailer.
 */
using System;
namespace FenreNix
{
	internal sealed class ZlibDeflateStream : FenreNix.CompressionOutputStream
	{
		static byte[] zlibHeader = new byte[2]{((byte)120), ((byte)156)};

		FenreNix.Adler32Checksum checksum = new FenreNix.Adler32Checksum();

		public ZlibDeflateStream(FenreNix.ByteSink b) : base(b)
		{
		}

		public ZlibDeflateStream(FenreNix.ByteSink b, bool d) : base(b)
		{
			ApplyEndMark(d);
		}

		public override void Write(byte[] b, int d, int h)
		{
			base.Write(b, d, h);
			// Checksums the uncompressed input after it has been passed on for compression.
			checksum.Write(b, d, h);
		}

		protected internal override void OnBeginWrite()
		{
			RangeCoder.WriteSpan(zlibHeader, 0, 2);
		}

		protected internal override void OnEndWrite()
		{
			System.Array j = checksum.ReadAll();
			RangeCoder.WriteSpan((byte[])(object)j, 0, ((byte[])(object)j).Length);
		}
	}
}
