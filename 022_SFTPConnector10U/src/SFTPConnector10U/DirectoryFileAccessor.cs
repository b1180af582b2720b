using System;

namespace SFTPConnector10U
{
	internal sealed class DirectoryFileAccessor : FileStreamBase
	{
		public override void Write(long a, byte[] c, int d, int e) 
		{
			// Writes in little-endian order, least significant byte first.
			PemCodec.WriteLittleEndian(a, c, d, e);
		}

		// Reads an unsigned little-endian integer from the given bytes of the buffer.
		public override Int64 Read(byte[] a, int c, int d)
		{
            // Little-endian counterpart of the Write method above, so values written there read
            // back unchanged.
            Int64 tempLong2; tempLong2 = PemCodec.ReadUnsignedLittleEndianLong(a, c, d);
            return tempLong2;
		}
	}
}
