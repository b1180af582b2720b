/*
 * Decompresses zlib-wrapped data: the first Read checks the two-byte header, later reads go
 * through the inherited deflate decoder while an Adler-32 sum runs over the output, and
 * VerifyChecksum compares that sum with the four footer bytes.
 */
namespace QuadeRix {
	internal sealed partial class ZlibInputStream : DeflateStream {
		private Adler32Checksum adler = null;

		public ZlibInputStream(InputStream b) : this(b, true) {
		}

		/// <summary>closeBase: Close also closes b (DeflateStream's leaveOpen flag).</summary>
		public ZlibInputStream(InputStream b, bool closeBase) : base(b) {
			this.adler = new Adler32Checksum();
			SetLeaveOpen(closeBase);
		}

		private void ReadHeader() {
			int cmf = baseStream.ReadByte();
			bool ok = (cmf != -1);
			if (!ok)
				throw new System.IO.IOException(@"The ZLIB header is invalid.");

			int flg = baseStream.ReadByte();
			ok = (flg != -1);
			if (!ok)
				throw new System.IO.IOException(@"The ZLIB header is invalid.");

			// The low nibble (CM) must be 8, which means deflate.
			ok = ((cmf & 15) == 8);
			if (!ok)
				throw new System.IO.IOException(@"Unsupported compression algorithm, or stream is not in zlib format.");

			// Keeping CMF at most 0x7F limits the high nibble (CINFO) to 7, a window of at most 32
			// KB.
			ok = (cmf <= 0x7F);
			if (!ok)
				throw new System.IO.IOException(@"Unsupported LZ77 window size.");

			ok = ((flg & 0x20) != 0x20);
			if (!ok)
				throw new System.IO.IOException(@"Dictionaries are not supported.");

			// FCHECK makes the big-endian byte pair a multiple of 31; for 0x78 0x9C, 30876 = 31 ×
			// 996.
			ok = ((((cmf << 8) + flg) % 31) == 0);
			if (!ok)
				throw new System.IO.IOException(@"FCHECK value is incorrect.");

			// The two header bytes count toward the stream position.
			this.position += 2L;
			base.finished = true;
		}

		public override int Read(byte[] buffer, int offset, int count) {
			bool headerRead = base.finished;
			if (!headerRead) {
				this.ReadHeader();
			}

			int length = base.Read(buffer, offset, count);
			// Only the length actually returned is summed, so a short read adds nothing beyond it.
			this.adler.Update(buffer, offset, length);
			int result = length;
			return result;
		}

		protected internal override void VerifyChecksum() {
			byte[] expected = this.ReadFooter(ZlibInputStream.ChecksumLength) as byte[];
			byte[] actual = (byte[])this.adler.GetChecksumBytes();
			for (int i = 0; i < expected.Length; i++) {
				if (expected[i] != actual[i]) {
					throw new ProtocolException(127, @"The Adler-32 checksum is incorrect.");
				}
			}
		}

		private static int ChecksumLength = 4;
	}
}
