namespace QuadeRix
{
	/// <summary>
	/// The CRC-32 of ZIP, gzip and yEnc (reflected polynomial 0xEDB88320, initial and final value
	/// 0xFFFFFFFF), kept running over the bytes given; its table step is Crc32Calculator.H.
	/// </summary>
	internal sealed class Crc32 : IByteSource
	{
		private uint crc = 0xFFFFFFFF;

		public void Reset()
		{
			crc = 0xFFFFFFFF;
		}

		public void Update(byte[] buffer, int offset, int count)
		{
			for (int i = offset; i < offset + count; i++)
			{
				crc = Crc32Calculator.H(crc, buffer[i]);
			}
		}

		public void Qg(byte[] buffer, int offset, int count)
		{
			Update(buffer, offset, count);
		}

		/// <summary>
		/// Adds one byte (the low eight bits of value).
		/// </summary>
		public void I(int value)
		{
			crc = Crc32Calculator.H(crc, (byte)value);
		}

		public long GetChecksumValue()
		{
			return (long)(crc ^ 0xFFFFFFFF);
		}

		/// <summary>
		/// The checksum as four bytes, most significant first.
		/// </summary>
		public byte[] GetChecksumBytes()
		{
			long value = GetChecksumValue();
			return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
		}

		public long JR()
		{
			return GetChecksumValue();
		}
	}
}
