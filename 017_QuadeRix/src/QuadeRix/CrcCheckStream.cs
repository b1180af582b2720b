/*
 * Passes reads through to an inner stream and, when verify is true, runs each block read through a
 * Crc32, comparing the result with the expected value when Flush is called. Only ReadBlock reads
 * data, because ReadByte and GetAvailable throw.
 */
using System.IO;

namespace QuadeRix
{
	internal sealed class CrcCheckStream : StreamWrapper
	{
		internal StreamWrapper Inner;
		internal Crc32 Crc;
		internal int ExpectedCrc;
		/// <summary>
		/// With verify false, Crc stays null and no checksum is computed or checked.
		/// </summary>
		public CrcCheckStream(StreamWrapper inner, int expectedCrc, bool verify)
		{
			this.Inner = inner;
			if (verify)
			{
				this.Crc = new Crc32();
				this.ExpectedCrc = expectedCrc;
			}
		}
		public override int GetAvailable()
		{
			throw new IOException("Method not supported");
		}
		public override int ReadByte()
		{
			throw new IOException("Method not supported");
		}
		public override long SeekTo(long count)
		{
			long skipped = this.Inner.SeekTo(count);
			return skipped;
		}
		public override int ReadBlock(byte[] buffer, int offset, int length)
		{
			int count = this.Inner.ReadBlock(buffer, offset, length);
			int result;
			if (this.Crc != null)
			{
				this.Crc.Qg(buffer, offset, count);
			}
			result = count;
			return result;
		}
		public override void Flush()
		{
			this.Inner.Flush();
			if (this.Crc != null)
			{
				// The unsigned cast keeps the comparison right for values with the top bit set, so
				// an ExpectedCrc of -1 is compared as 4294967295.
				if ((long)(uint)this.ExpectedCrc != this.Crc.JR())
				{
					throw new ConnectionException(127, "The CRC checksum is incorrect.");
				}
			}
		}
		internal static int GetErrorCode<T0>(T0 status, int key, char seed) where T0 : nsoftware.Sys.Internal.Public.StructBase { return ((nsoftware.Sys.Internal.Public.RASCONNSTATUS)(object)status).dwError; }
	}
}
