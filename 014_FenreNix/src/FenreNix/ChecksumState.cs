namespace FenreNix
{
	/// <summary>
	/// The CRC-32 of zip, gzip and yEnc data (polynomial 0xEDB88320, start and final value
	/// 0xFFFFFFFF). Write, v and K add data; GetLength and u give the checksum so far.
	/// </summary>
	internal sealed class ChecksumState
	{
		private uint crc = 0xFFFFFFFFu;

		/// <summary>
		/// One step of the running register, without the final inversion (017's table step).
		/// </summary>
		public static uint UpdateCrc(uint crc, byte value) {
			return QuadeRix.Crc32Calculator.H(crc, value);
		}

		public void WriteByte(int value) {
			crc = UpdateCrc(crc, (byte) value);
		}

		public void Write(byte[] buffer, int offset, int count) {
			for (int i = offset; i < offset + count; i++) {
				crc = UpdateCrc(crc, buffer[i]);
			}
		}

		public long GetLength() {
			return (long) (crc ^ 0xFFFFFFFFu);
		}

		public void Reset() {
			crc = 0xFFFFFFFFu;
		}
	}
}
