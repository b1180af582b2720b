namespace QuadeRix
{
	/// <summary>
	/// The CRC-32 of ZIP, gzip and yEnc (reflected polynomial 0xEDB88320, initial and final value
	/// 0xFFFFFFFF), kept running over the bytes given.
	/// </summary>
	internal sealed class Crc32 : IByteSource
	{
		private static readonly uint[] Table = CreateTable();

		private uint crc = 0xFFFFFFFF;

		private static uint[] CreateTable()
		{
			uint[] table = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++)
				{
					c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
				}
				table[n] = c;
			}
			return table;
		}

		public void Reset()
		{
			crc = 0xFFFFFFFF;
		}

		public void Update(byte[] buffer, int offset, int count)
		{
			for (int i = offset; i < offset + count; i++)
			{
				crc = Table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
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
			crc = Table[(crc ^ (uint)value) & 0xFF] ^ (crc >> 8);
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
