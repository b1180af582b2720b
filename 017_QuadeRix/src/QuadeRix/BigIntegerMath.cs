using System;
using System.Globalization;
using Numeric = System.Numerics.BigInteger;

namespace QuadeRix
{
	/// <summary>
	/// The arithmetic behind BigNumber, BigIntegerValue and MutableBigInteger (RSA, DSA, ElGamal and Diffie-Hellman
	/// keys): byte and text forms, modular arithmetic and probable primes, on System.Numerics.BigInteger.
	/// Byte arrays are big-endian, as in ASN.1 INTEGER contents.
	/// </summary>
	internal static class BigIntegerMath
	{
		private static readonly int[] smallPrimes = { 3, 5, 7, 11, 13, 17, 19, 23, 29, 31, 37, 41, 43, 47, 53, 59, 61, 67, 71, 73, 79, 83, 89, 97 };

		/// <summary>A sign (-1, 0 or 1) and an unsigned big-endian magnitude.</summary>
		internal static Numeric FromMagnitude(int signum, byte[] magnitude)
		{
			if (signum < -1 || signum > 1)
			{
				throw new FormatException("Invalid signum value");
			}
			byte[] little = new byte[magnitude.Length + 1];
			for (int i = 0; i < magnitude.Length; i++)
			{
				little[i] = magnitude[magnitude.Length - 1 - i];
			}
			Numeric value = new Numeric(little);
			if (signum == 0 && !value.IsZero)
			{
				throw new FormatException("signum-magnitude mismatch");
			}
			return signum < 0 ? -value : value;
		}

		/// <summary>A big-endian two's-complement value.</summary>
		internal static Numeric FromTwosComplement(byte[] bytes)
		{
			if (bytes.Length == 0)
			{
				throw new FormatException("Zero length BigInteger");
			}
			byte[] little = new byte[bytes.Length];
			for (int i = 0; i < bytes.Length; i++)
			{
				little[i] = bytes[bytes.Length - 1 - i];
			}
			return new Numeric(little);
		}

		/// <summary>The shortest big-endian two's-complement form, with a sign byte where needed.</summary>
		internal static byte[] ToTwosComplement(Numeric value)
		{
			byte[] bytes = value.ToByteArray();
			Array.Reverse(bytes);
			return bytes;
		}

		internal static int BitLength(Numeric value)
		{
			Numeric v = value.Sign < 0 ? -value - 1 : value;
			if (v.IsZero)
			{
				return 0;
			}
			byte[] bytes = v.ToByteArray();
			int last = bytes.Length - 1;
			while (last > 0 && bytes[last] == 0)
			{
				last--;
			}
			int bits = last * 8;
			for (int top = bytes[last]; top != 0; top >>= 1)
			{
				bits++;
			}
			return bits;
		}

		internal static Numeric Parse(string text, int radix)
		{
			if (radix < 2 || radix > 36)
			{
				throw new FormatException("Radix out of range");
			}
			text = text.Trim();
			bool negative = text.StartsWith("-");
			int start = (negative || text.StartsWith("+")) ? 1 : 0;
			if (start == text.Length)
			{
				throw new FormatException("Zero length BigInteger");
			}
			Numeric value = Numeric.Zero;
			for (int i = start; i < text.Length; i++)
			{
				int digit = DigitOf(text[i]);
				if (digit < 0 || digit >= radix)
				{
					throw new FormatException("Illegal digit '" + text[i] + "'");
				}
				value = value * radix + digit;
			}
			return negative ? -value : value;
		}

		private static int DigitOf(char c)
		{
			if (c >= '0' && c <= '9') return c - '0';
			if (c >= 'a' && c <= 'z') return c - 'a' + 10;
			if (c >= 'A' && c <= 'Z') return c - 'A' + 10;
			return -1;
		}

		internal static string ToString(Numeric value, int radix)
		{
			if (radix == 10 || radix < 2 || radix > 36)
			{
				return value.ToString(CultureInfo.InvariantCulture);
			}
			if (value.IsZero)
			{
				return "0";
			}
			Numeric v = Numeric.Abs(value);
			System.Text.StringBuilder digits = new System.Text.StringBuilder();
			while (!v.IsZero)
			{
				int digit = (int)(v % radix);
				digits.Insert(0, (char)(digit < 10 ? '0' + digit : 'a' + digit - 10));
				v /= radix;
			}
			if (value.Sign < 0)
			{
				digits.Insert(0, '-');
			}
			return digits.ToString();
		}

		/// <summary>The least non-negative residue.</summary>
		internal static Numeric Mod(Numeric value, Numeric modulus)
		{
			if (modulus.Sign <= 0)
			{
				throw new ArithmeticException("BigInteger: modulus not positive");
			}
			Numeric r = Numeric.Remainder(value, modulus);
			return r.Sign < 0 ? r + modulus : r;
		}

		/// <summary>value^exponent mod modulus; a negative exponent raises the inverse.</summary>
		internal static Numeric ModPow(Numeric value, Numeric exponent, Numeric modulus)
		{
			if (modulus.Sign <= 0)
			{
				throw new ArithmeticException("BigInteger: modulus not positive");
			}
			if (exponent.Sign < 0)
			{
				return Numeric.ModPow(ModInverse(value, modulus), -exponent, modulus);
			}
			return Numeric.ModPow(Mod(value, modulus), exponent, modulus);
		}

		/// <summary>The x in [0, modulus) with value * x = 1 (mod modulus).</summary>
		internal static Numeric ModInverse(Numeric value, Numeric modulus)
		{
			if (modulus.Sign <= 0)
			{
				throw new ArithmeticException("BigInteger: modulus not positive");
			}
			Numeric a = Mod(value, modulus), b = modulus;
			Numeric x0 = Numeric.One, x1 = Numeric.Zero;
			while (!b.IsZero)
			{
				Numeric q = Numeric.Divide(a, b);
				Numeric t = a - q * b; a = b; b = t;
				t = x0 - q * x1; x0 = x1; x1 = t;
			}
			if (!a.IsOne)
			{
				throw new ArithmeticException("BigInteger not invertible.");
			}
			return Mod(x0, modulus);
		}

		/// <summary>A uniform value in [0, 2^bits).</summary>
		internal static Numeric RandomBits(int bits, Random random)
		{
			if (bits < 0)
			{
				throw new ArgumentException("numBits must be non-negative");
			}
			byte[] bytes = new byte[(bits + 7) / 8 + 1];
			random.NextBytes(bytes);
			bytes[bytes.Length - 1] = 0;
			int excess = (bytes.Length - 1) * 8 - bits;
			if (bytes.Length > 1)
			{
				bytes[bytes.Length - 2] &= (byte)(0xFF >> excess);
			}
			return new Numeric(bytes);
		}

		/// <summary>A probable prime of exactly bitLength bits.</summary>
		internal static Numeric ProbablePrime(int bitLength, int certainty, Random random)
		{
			if (bitLength < 2)
			{
				throw new ArithmeticException("bitLength < 2");
			}
			Numeric top = Numeric.One << (bitLength - 1);
			for (;;)
			{
				Numeric candidate = RandomBits(bitLength, random) | top | Numeric.One;
				if (IsProbablePrime(candidate, certainty, random))
				{
					return candidate;
				}
			}
		}

		/// <summary>Miller-Rabin with (certainty + 1) / 2 rounds: wrong with chance below 2^-certainty.</summary>
		internal static bool IsProbablePrime(Numeric value, int certainty, Random random)
		{
			if (certainty <= 0)
			{
				return true;
			}
			Numeric n = Numeric.Abs(value);
			if (n < 2)
			{
				return false;
			}
			if (n.IsEven)
			{
				return n == 2;
			}
			foreach (int p in smallPrimes)
			{
				if (n == p)
				{
					return true;
				}
				if ((n % p).IsZero)
				{
					return false;
				}
			}
			Numeric m = n - 1;
			int s = 0;
			while (m.IsEven)
			{
				m >>= 1;
				s++;
			}
			int bits = BitLength(n);
			int rounds = Math.Min((certainty + 1) / 2, 50);
			for (int round = 0; round < rounds; round++)
			{
				Numeric a;
				do
				{
					a = RandomBits(bits, random);
				}
				while (a < 2 || a >= n - 1);
				Numeric z = Numeric.ModPow(a, m, n);
				if (z.IsOne || z == n - 1)
				{
					continue;
				}
				bool composite = true;
				for (int j = 1; j < s && composite; j++)
				{
					z = Numeric.ModPow(z, 2, n);
					if (z == n - 1)
					{
						composite = false;
					}
					else if (z.IsOne)
					{
						return false;
					}
				}
				if (composite)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>Big-endian 32-bit words of the magnitude.</summary>
		internal static int[] ToWords(Numeric magnitude)
		{
			byte[] bytes = ToTwosComplement(Numeric.Abs(magnitude));
			int start = (bytes.Length > 1 && bytes[0] == 0) ? 1 : 0;
			if (magnitude.IsZero)
			{
				return new int[0];
			}
			int length = bytes.Length - start;
			int[] words = new int[(length + 3) / 4];
			for (int i = 0; i < length; i++)
			{
				int fromEnd = length - 1 - i;
				words[words.Length - 1 - fromEnd / 4] |= bytes[start + i] << (8 * (fromEnd % 4));
			}
			return words;
		}

		internal static Numeric FromWords(int[] words, int offset, int length)
		{
			Numeric value = Numeric.Zero;
			for (int i = offset; i < offset + length; i++)
			{
				value = (value << 32) + (uint)words[i];
			}
			return value;
		}
	}
}
