/*
 * Decompresses a zlib-wrapped deflate stream. The two-byte header is validated either in the
 * constructor or lazily before the first Read. Each block of decompressed bytes is added to a
 * running Adler-32 checksum. VerifyChecksum then compares that checksum with four stored bytes.
 */
namespace shared30l
{
	internal sealed class ZlibInflateStream : InflaterStream
	{
		private Adler32Checksum checksum;
		private const int ChecksumLength = 4;
		private bool headerRead;
		public ZlibInflateStream(ByteStream source) : this(source, true)
		{
		}
		public ZlibInflateStream(ByteStream source, bool readHeader) : base(source, new Inflater(), 4096)
		{
			this.headerRead = false;
			this.checksum = new Adler32Checksum();
			bool flag = readHeader;
			if (flag)
			{
				this.ReadHeader();
			}
		}
		private void ReadHeader()
		{
			int num = bnw.ReadByte();
			bool flag = num == -1;
			if (flag)
			{
				throw new System.IO.IOException("The ZLIB header is invalid.");
			}
			int num2 = bnw.ReadByte();
			flag = (num2 == -1);
			if (flag)
			{
				throw new System.IO.IOException("The ZLIB header is invalid.");
			}
			// The low nibble of the first byte must be 8, meaning deflate.
			flag = ((num & 15) != 8);
			if (flag)
			{
				throw new System.IO.IOException("Unsupported compression algorithm, or stream is not in zlib format.");
			}
			// Above 127, the high nibble exceeds 7, which means a window larger than 32K.
			flag = (num > 127);
			if (flag)
			{
				throw new System.IO.IOException("Unsupported LZ77 window size.");
			}
			// Bit 5 of the second byte flags a preset dictionary.
			flag = ((num2 & 32) == 32);
			if (flag)
			{
				throw new System.IO.IOException("Dictionaries are not supported.");
			}
			// Both bytes read as one big-endian value must be divisible by 31, e.g. 0x78 0x9C
			// gives 30876, which is 31 × 996.
			flag = ((num << 8) + num2) % 31 != 0;
			if (flag)
			{
				throw new System.IO.IOException("FCHECK value is incorrect.");
			}
			this.bns += 2L;
			this.headerRead = true;
		}
		public override int Read(byte[] buffer, int offset, int count)
		{
			bool flag = !this.headerRead;
			if (flag)
			{
				this.ReadHeader();
			}
			int num = base.Read(buffer, offset, count);
			// Only the num bytes actually returned are hashed.
			this.checksum.Write(buffer, offset, num);
			return num;
		}
		protected internal override void VerifyChecksum()
		{
			byte[] array = this.h(ZlibInflateStream.ChecksumLength);
			byte[] array2 = array;
			byte[] array3 = this.checksum.TakeBytes();
			// Any mismatching byte throws with code 127.
			for (int num = 0; num < array2.Length; num++)
			{
				bool flag = array2[num] != array3[num];
				if (flag)
				{
					throw new ServiceException(127, "The Adler-32 checksum is incorrect.");
				}
			}
		}
	}
}
