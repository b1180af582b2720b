/*
 * Computes an Adler-32 checksum incrementally: Update folds bytes into two running sums modulo
 * 65521, and the value and its four big-endian bytes are read from them.
 */
namespace QuadeRix
{
	internal sealed class Adler32Checksum : IByteSource
	{
		internal int sumA;

		internal int sumB;

		internal int Modulus = 65521;

		public Adler32Checksum()
		{
			sumA = 1;
			sumB = 0;
		}

		public void Update(byte[] data, int offset, int count)
		{
			for (int i = offset; i < offset + count; i++)
			{
				sumA = (sumA + (data[i] & 0xFF)) % Modulus;
				sumB = (sumB + sumA) % Modulus;
			}
		}

		public long GetChecksumValue()
		{
			long num = (long)sumB << 16;
			return num + sumA;
		}

		public byte[] GetChecksumBytes()
		{
			long num = GetChecksumValue();
			byte[] array = new byte[4];
			for (int i = 0; i < 4; i++)
			{
				// Shifts of 24, 16, 8 and 0 put the most significant byte first.
				array[i] = (byte)((num >> 24 - 8 * i) & 0xFF);
			}
			return array;
		}

		internal sealed class ChecksumState
		{
			internal uint[] H;

			internal byte[] q;
		}
	}
}
