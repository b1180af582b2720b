using System;

namespace SFTPConnector10U
{
	internal sealed class FileAccessor : FileStreamBase
	{
		public override void Write(long a, byte[] b, int c, int d)
		{
			// Writes in big-endian order, most significant byte first.
			PemCodec.WriteBigEndian(a, b, c, d);
		}

		// Reads an unsigned big-endian integer from the given bytes of the buffer.
		public override Int64 Read(byte[] a, int b, int c)
		{
			// Big-endian counterpart of the Write method above.
			Int64 tempLong2; tempLong2 = PemCodec.ReadUnsignedBigEndianLong(a, b, c);
			return tempLong2;
		}
	}
}
