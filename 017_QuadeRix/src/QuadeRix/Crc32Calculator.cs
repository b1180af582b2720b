namespace QuadeRix
{
	/// <summary>
	/// The running CRC-32 (as Crc32) of the archive writers and inflater streams; H is the table
	/// step ZipCrypto's key update uses.
	/// </summary>
	internal sealed class Crc32Calculator : IByteSink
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

		/// <summary>
		/// One step of the CRC-32 register over b, with no inversion before or after.
		/// </summary>
		internal static uint H(uint value, byte b)
		{
			return Table[(value ^ b) & 0xFF] ^ (value >> 8);
		}

		public void Update(byte[] data, int start, int length)
		{
			for (int i = start; i < start + length; i++)
			{
				crc = H(crc, data[i]);
			}
		}

		public void UpdateBlock(byte[] data, int start, int length)
		{
			Update(data, start, length);
		}

		public void MZ(byte[] data, int start, int length)
		{
			Update(data, start, length);
		}

		/// <summary>
		/// Starts over, as for a new entry.
		/// </summary>
		public void b()
		{
			crc = 0xFFFFFFFF;
		}

		public long ad()
		{
			return GetValue();
		}

		public long GetValue()
		{
			return (long)(crc ^ 0xFFFFFFFF);
		}

		/// <summary>
		/// The checksum as four bytes, most significant first.
		/// </summary>
		public byte[] GetDigest()
		{
			long value = GetValue();
			return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
		}
	}
}
