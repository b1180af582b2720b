using System;

namespace ZipOpsc
{
	/// <summary>
	/// The CRC-32 (polynomial 0xEDB88320, as ZIP and GZIP use it) of the bytes written to it so
	/// far. W and GetLength both give the value; the short names are the forms the callers use.
	/// </summary>
	internal sealed class ChecksumState : IBlockStream
	{
		/// <summary>One CRC-32 step without the final inversion, as the ZIP password keys use it.</summary>
		internal static uint f(uint crc, byte value)
		{
			return Table[(crc ^ value) & 0xFF] ^ (crc >> 8);
		}

		private static readonly uint[] Table = CreateTable();

		private uint crc = 0xFFFFFFFF;

		private static uint[] CreateTable()
		{
			uint[] table = new uint[256];
			for (uint index = 0; index < 256; index++)
			{
				uint value = index;
				for (int bit = 0; bit < 8; bit++)
				{
					value = (value & 1) != 0 ? 0xEDB88320 ^ (value >> 1) : value >> 1;
				}
				table[index] = value;
			}
			return table;
		}

		public void WriteBlock(byte[] data, int offset, int count)
		{
			for (int index = offset; index < offset + count; index++)
			{
				crc = Table[(crc ^ data[index]) & 0xFF] ^ (crc >> 8);
			}
		}

		public long GetLength()
		{
			return (long)(crc ^ 0xFFFFFFFF);
		}

		/// <summary>The value as four bytes, most significant first.</summary>
		public byte[] GetBuffer()
		{
			long value = GetLength();
			return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
		}

		public void J(byte[] data, int offset, int count)
		{
			WriteBlock(data, offset, count);
		}

		public void R(int value)
		{
			crc = Table[(crc ^ (uint)value) & 0xFF] ^ (crc >> 8);
		}

		public long W()
		{
			return GetLength();
		}

		public void l()
		{
			crc = 0xFFFFFFFF;
		}
	}
}
