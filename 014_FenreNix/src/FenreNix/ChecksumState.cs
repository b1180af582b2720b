namespace FenreNix
{
	/// <summary>
	/// The CRC-32 of zip, gzip and yEnc data (polynomial 0xEDB88320, start and final value
	/// 0xFFFFFFFF). Write, v and K add data; GetLength and u give the checksum so far.
	/// </summary>
	internal sealed class ChecksumState
	{
		private static readonly uint[] Table = BuildTable();

		private uint crc = 0xFFFFFFFFu;

		private static uint[] BuildTable() {
			uint[] table = new uint[256];
			for (uint n = 0; n < 256; n++) {
				uint c = n;
				for (int k = 0; k < 8; k++) {
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				}
				table[n] = c;
			}
			return table;
		}

		/// <summary>
		/// One step of the running register, without the final inversion.
		/// </summary>
		public static uint UpdateCrc(uint crc, byte value) {
			return Table[(crc ^ value) & 0xFF] ^ (crc >> 8);
		}

		public void K(int value) {
			crc = UpdateCrc(crc, (byte) value);
		}

		public void Write(byte[] buffer, int offset, int count) {
			for (int i = offset; i < offset + count; i++) {
				crc = UpdateCrc(crc, buffer[i]);
			}
		}

		public void v(byte[] buffer, int offset, int count) {
			Write(buffer, offset, count);
		}

		public long GetLength() {
			return (long) (crc ^ 0xFFFFFFFFu);
		}

		public long u() {
			return GetLength();
		}

		public void Reset() {
			crc = 0xFFFFFFFFu;
		}
	}
}
