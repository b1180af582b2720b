/*
 * Reads a zlib stream. On the first Read it checks and consumes the two-byte header, unless the
 * header is turned off. Every byte returned is fed into an Adler-32 checksum kept in the holder,
 * and VerifyFooter compares the four trailer bytes with that running value.
 */
using System.IO;
using FenreNix;

namespace FenreNix
{
	internal sealed partial class ZlibInflateStream : CompressionInputStream
	{
		private FileBackedStream.StateHolder holder;

		public ZlibInflateStream(ByteSink baseStream) : this(baseStream, true)
		{
		}

		/// <summary>
		/// Without a header, the deflate data starts at once; the Adler-32 trailer is still read.
		/// </summary>
		public ZlibInflateStream(ByteSink baseStream, bool header) : base(baseStream)
		{
			holder = new FileBackedStream.StateHolder();
			holder.State = new Adler32Checksum();
			// IsDirty marks the header as already handled, so with no header the first Read never
			// calls m.
			holder.IsDirty = !header;
		}

		private void m()
		{
			int num = Source.ReadByte();
			if (num == -1)
			{
				throw new IOException("The ZLIB header is invalid.");
			}
			int num2 = Source.ReadByte();
			if (num2 == -1)
			{
				throw new IOException("The ZLIB header is invalid.");
			}
			// The low four bits (CM) must be 8, which means deflate.
			if ((num & 0xF) != 8)
			{
				throw new IOException("Unsupported compression algorithm, or stream is not in zlib format.");
			}
			// If bit 0x80 is set, CINFO is 8 or more, which is beyond a 32K window.
			if ((num & 0x80) != 0)
			{
				throw new IOException("Unsupported LZ77 window size.");
			}
			if ((num2 & 0x20) == 32)
			{
				throw new IOException("Dictionaries are not supported.");
			}
			// For example, 0x78 0x9C gives 30876, which is 31 × 996, so it passes.
			if (((num << 8) + num2) % 31 != 0)
			{
				throw new IOException("FCHECK value is incorrect.");
			}
			base.BytesConsumed += 2L;
			holder.IsDirty = true;
		}

		public override int Read(byte[] p_0, int p_1, int p_2)
		{
			if (!holder.IsDirty)
			{
				m();
			}
			int num = base.Read(p_0, p_1, p_2);
			// Only the num bytes actually read go into the checksum.
			holder.State.Write(p_0, p_1, num);
			return num;
		}

		protected internal override void VerifyFooter()
		{
			byte[] expected = ReadBytes(ChecksumLength);
			byte[] actual = holder.State.ReadAll();
			for (int i = 0; i < expected.Length; i++)
			{
				if (expected[i] != actual[i])
				{
					throw new CodecException(127, "The Adler-32 checksum is incorrect.");
				}
			}
		}

		private static int ChecksumLength = 4;
	}
}
