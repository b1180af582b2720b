using System;
using System.Security.Cryptography;
using QuadeRix;
using Numeric = System.Numerics.BigInteger;

namespace HttpOpsl
{
	/// <summary>
	/// Mutable unsigned big integer of the elliptic-curve code: little-endian 32-bit words in
	/// Digits, WordCount of them in use. The static operations write into the buffers their callers
	/// pass and reach the shared arithmetic of QuadeRix.BigIntegerMath, as BigNumber does.
	/// </summary>
	internal sealed class LargeInteger
	{
		/// <summary>Capacity of the word buffer.</summary>
		private const int MaxLength = 768;

		/// <summary>The words of the value, least significant first.</summary>
		public uint[] Digits;

		/// <summary>How many words of Digits are in use.</summary>
		public int WordCount;

		/// <summary>A fresh instance holds the value 1 in one word.</summary>
		public LargeInteger()
		{
			Digits = new uint[MaxLength];
			Digits[0] = 1u;
			WordCount = 1;
		}

		private static Numeric ToNumeric(LargeInteger number)
		{
			Numeric value = Numeric.Zero;
			for (int i = number.WordCount - 1; i >= 0; i--)
			{
				value = (value << 32) + number.Digits[i];
			}
			return value;
		}

		private static void Store(LargeInteger number, Numeric value)
		{
			if (value.Sign < 0)
			{
				value += Numeric.One << (32 * Math.Max(number.WordCount, 1));
			}
			int oldCount = number.WordCount;
			int count = Math.Max((BigIntegerMath.BitLength(value) + 31) >> 5, 1);
			if (count >= MaxLength)
			{
				throw new CryptographicException("Number too large");
			}
			for (int i = 0; i < count; i++)
			{
				number.Digits[i] = (uint)(value & uint.MaxValue);
				value >>= 32;
			}
			for (int i = count; i < oldCount && i < MaxLength; i++)
			{
				number.Digits[i] = 0u;
			}
			number.WordCount = count;
		}

		/// <summary>Copies source into destination.</summary>
		public static void CopyFrom(ref LargeInteger destination, LargeInteger source)
		{
			Array.Copy(source.Digits, destination.Digits, source.WordCount);
			for (int i = source.WordCount; i < destination.WordCount; i++)
			{
				destination.Digits[i] = 0u;
			}
			destination.WordCount = source.WordCount;
		}

		public static void Add(LargeInteger first, LargeInteger second, LargeInteger result)
		{
			Store(result, ToNumeric(first) + ToNumeric(second));
		}

		public static void AddWord(LargeInteger input, uint add, LargeInteger sum)
		{
			Store(sum, ToNumeric(input) + add);
		}

		/// <summary>first - second; the first is expected to be the larger.</summary>
		public static void Subtract(LargeInteger first, LargeInteger second, LargeInteger difference)
		{
			Store(difference, ToNumeric(first) - ToNumeric(second));
		}

		/// <summary>The product of first and second.</summary>
		public static void ModInverse(LargeInteger first, LargeInteger second, ref LargeInteger product)
		{
			Store(product, ToNumeric(first) * ToNumeric(second));
		}

		/// <summary>The remainder of first divided by second.</summary>
		public static void Modulo(LargeInteger first, LargeInteger second, ref LargeInteger remainder)
		{
			Numeric divisor = ToNumeric(second);
			if (divisor.IsZero)
			{
				throw new CryptographicException("Division by zero");
			}
			Store(remainder, BigIntegerMath.Mod(ToNumeric(first), divisor));
		}

		/// <summary>The common divisor of value and modulus, and the inverse of value modulo modulus where they are coprime.</summary>
		public static void ExtendedEuclid(LargeInteger value, LargeInteger modulus, ref LargeInteger divisor, ref LargeInteger coefficient)
		{
			Numeric a = ToNumeric(value), m = ToNumeric(modulus);
			if (a.IsZero || m.IsZero)
			{
				throw new CryptographicException("Division by zero");
			}
			Numeric gcd = Numeric.GreatestCommonDivisor(a, m);
			Store(divisor, gcd);
			Store(coefficient, gcd.IsOne ? BigIntegerMath.ModInverse(a, m) : Numeric.Zero);
		}

		public static bool IsGreater(LargeInteger input, LargeInteger comp)
		{
			return ToNumeric(input) > ToNumeric(comp);
		}

		public static bool IsEqual(LargeInteger input, LargeInteger comp)
		{
			return ToNumeric(input) == ToNumeric(comp);
		}

		public static bool IsZero(LargeInteger number)
		{
			return ToNumeric(number).IsZero;
		}

		/// <summary>Whether bit index (from 0) is set.</summary>
		public static bool TestBit(LargeInteger input, int index)
		{
			return index >= 0 && (index >> 5) < MaxLength && (input.Digits[index >> 5] & (1u << (index & 31))) != 0;
		}

		public static void SetBit(LargeInteger input, int index, bool on)
		{
			int word = index >> 5;
			if (on)
			{
				input.Digits[word] |= 1u << (index & 31);
			}
			else
			{
				input.Digits[word] &= ~(1u << (index & 31));
			}
			if (word >= input.WordCount)
			{
				for (int i = input.WordCount; i < word; i++)
				{
					input.Digits[i] = 0u;
				}
				input.WordCount = word + 1;
			}
			Store(input, ToNumeric(input));
		}

		/// <summary>The count of bits up to the highest set one.</summary>
		public static int BitLength(LargeInteger input)
		{
			return BigIntegerMath.BitLength(ToNumeric(input));
		}

		public static void ShiftLeftOne(LargeInteger input)
		{
			Store(input, ToNumeric(input) << 1);
		}

		public static void ShiftRightBits(LargeInteger input, int shift)
		{
			Store(input, ToNumeric(input) >> shift);
		}

		/// <summary>Writes number shifted left by shift bits into result.</summary>
		public static void ShiftAddInto(LargeInteger number, int shift, LargeInteger result)
		{
			Store(result, ToNumeric(number) << shift);
		}

		/// <summary>Reads a big-endian unsigned value from a byte range.</summary>
		public static void ReadBytes(byte[] input, int index, int length, LargeInteger result)
		{
			byte[] magnitude = new byte[length];
			Array.Copy(input, index, magnitude, 0, length);
			Store(result, BigIntegerMath.FromMagnitude(1, magnitude));
		}

		public static void FromBytes(byte[] input, LargeInteger result)
		{
			ReadBytes(input, 0, input.Length, result);
		}

		/// <summary>Fills count words with random bits.</summary>
		public static void FillRandom(LargeInteger number, int count)
		{
			if (count >= MaxLength)
			{
				throw new CryptographicException("Number too large");
			}
			byte[] bytes = new byte[count * 4];
			using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
			{
				generator.GetBytes(bytes);
			}
			for (int i = 0; i < MaxLength; i++)
			{
				number.Digits[i] = i < count ? BitConverter.ToUInt32(bytes, i * 4) : 0u;
			}
			number.WordCount = Math.Max(count, 1);
		}
	}
}
