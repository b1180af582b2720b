using System.Numerics;
using System.Text;

namespace SmtpOpsu
{
	/// <summary>
	/// The hash step of bcrypt_pbkdf (OpenSSH private keys): Blowfish, its initial state the hex
	/// digits of pi, keyed from the SHA-512 password and salt hashes (once together, then 64 times
	/// each alone), encrypts "OxychromaticBlowfishSwapDemonicallyOrbital" 64 times; the 32 bytes
	/// come out word by word with the low byte first.
	/// </summary>
	internal static class XorHelper
	{
		private static uint[] initialState;

		internal static void u(byte[] passwordHash, byte[] saltHash, byte[] output)
		{
			uint[] state = (uint[])InitialState().Clone();
			Expand(state, saltHash, passwordHash);
			for (int i = 0; i < 64; i++)
			{
				Expand(state, null, saltHash);
				Expand(state, null, passwordHash);
			}
			byte[] text = Encoding.ASCII.GetBytes("OxychromaticBlowfishSwapDemonicallyOrbital");
			uint[] data = new uint[8];
			int position = 0;
			for (int i = 0; i < 8; i++)
			{
				data[i] = NextWord(text, ref position);
			}
			for (int round = 0; round < 64; round++)
			{
				for (int i = 0; i < 8; i += 2)
				{
					Encipher(state, ref data[i], ref data[i + 1]);
				}
			}
			for (int i = 0; i < 8; i++)
			{
				output[4 * i + 3] = (byte)(data[i] >> 24);
				output[4 * i + 2] = (byte)(data[i] >> 16);
				output[4 * i + 1] = (byte)(data[i] >> 8);
				output[4 * i] = (byte)data[i];
			}
		}

		// The key is XORed into the 18 P entries; then P and the S-boxes (state[18..]) are refilled
		// by encrypting a running block, with the data (when given) XORed into it first.
		private static void Expand(uint[] state, byte[] data, byte[] key)
		{
			int position = 0;
			for (int i = 0; i < 18; i++)
			{
				state[i] ^= NextWord(key, ref position);
			}
			uint left = 0, right = 0;
			position = 0;
			for (int i = 0; i < state.Length; i += 2)
			{
				if (data != null)
				{
					left ^= NextWord(data, ref position);
					right ^= NextWord(data, ref position);
				}
				Encipher(state, ref left, ref right);
				state[i] = left;
				state[i + 1] = right;
			}
		}

		private static void Encipher(uint[] state, ref uint left, ref uint right)
		{
			left ^= state[0];
			for (int i = 1; i <= 16; i += 2)
			{
				right ^= F(state, left) ^ state[i];
				left ^= F(state, right) ^ state[i + 1];
			}
			right ^= state[17];
			uint swap = left;
			left = right;
			right = swap;
		}

		private static uint F(uint[] state, uint x)
		{
			return ((state[18 + (x >> 24)] + state[274 + ((x >> 16) & 255)]) ^ state[530 + ((x >> 8) & 255)]) + state[786 + (x & 255)];
		}

		// Four bytes, big-endian, taken cyclically from the data.
		private static uint NextWord(byte[] data, ref int position)
		{
			uint word = 0;
			for (int i = 0; i < 4; i++, position = (position + 1) % data.Length)
			{
				word = (word << 8) | data[position];
			}
			return word;
		}

		// P (18 words) and the four S-boxes (4 x 256 words): the first 1042 words of the
		// fractional part of pi, computed once (Machin's formula in fixed point).
		private static uint[] InitialState()
		{
			if (initialState == null)
			{
				int bits = 1042 * 32 + 64;
				BigInteger one = BigInteger.One << bits;
				BigInteger pi = 16 * ArcTangentInverse(5, one) - 4 * ArcTangentInverse(239, one);
				BigInteger fraction = (pi - 3 * one) >> 64;
				uint[] words = new uint[1042];
				for (int i = 1041; i >= 0; i--)
				{
					words[i] = (uint)(fraction & uint.MaxValue);
					fraction >>= 32;
				}
				initialState = words;
			}
			return initialState;
		}

		private static BigInteger ArcTangentInverse(int x, BigInteger one)
		{
			BigInteger power = one / x, sum = power, square = x * x;
			for (int k = 1; power != 0; k++)
			{
				power /= square;
				sum += (k % 2 == 0 ? 1 : -1) * (power / (2 * k + 1));
			}
			return sum;
		}
	}
}
