using System;
using System.Globalization;
using System.Numerics;

namespace FenreNix
{
	/// <summary>
	/// Signed arbitrary-precision integer of the key exchanges and the RSA and DSA keys. Byte
	/// arrays are big-endian; ToByteArray gives the shortest two's complement form.
	/// BigNumber is another name of this class.
	/// </summary>
	internal sealed class BigIntegerWrapper : IComparable
	{
		public static readonly BigIntegerWrapper Zero = new BigIntegerWrapper(BigInteger.Zero);
		public static readonly BigIntegerWrapper One = new BigIntegerWrapper(BigInteger.One);

		private readonly BigInteger value;

		private BigIntegerWrapper(BigInteger value) {
			this.value = value;
		}

		/// <summary>
		/// The magnitude of a Stepper with a sign.
		/// </summary>
		internal BigIntegerWrapper(Stepper magnitude, int sign) {
			value = sign < 0 ? -magnitude.Magnitude : magnitude.Magnitude;
		}

		/// <summary>
		/// The words of the magnitude, most significant first.
		/// </summary>
		internal int[] Words {
			get {
				Stepper words = new Stepper();
				words.Magnitude = BigInteger.Abs(value);
				int[] result = new int[words.WordCount];
				Array.Copy(words.Words, result, words.WordCount);
				return result;
			}
		}

		/// <summary>
		/// A magnitude with a sign: -1, 0 or 1.
		/// </summary>
		public BigIntegerWrapper(int sign, byte[] magnitude) {
			value = FromUnsigned(magnitude, 0, magnitude.Length);
			if (sign < 0) value = -value;
		}

		/// <summary>
		/// Big-endian two's complement bytes.
		/// </summary>
		public BigIntegerWrapper(byte[] bytes) {
			value = bytes.Length == 0 ? BigInteger.Zero : FromUnsigned(bytes, 0, bytes.Length);
			if (bytes.Length > 0 && (bytes[0] & 0x80) != 0) value -= BigInteger.One << (bytes.Length * 8);
		}

		public BigIntegerWrapper(string text) : this(text, 10) {
		}

		public BigIntegerWrapper(string text, int radix) {
			bool negative = text.StartsWith("-");
			string digits = negative ? text.Substring(1) : text;
			BigInteger result = BigInteger.Zero;
			foreach (char ch in digits) {
				result = result * radix + int.Parse(ch.ToString(), NumberStyles.HexNumber);
			}
			value = negative ? -result : result;
		}

		/// <summary>
		/// A random probable prime of the given bit length.
		/// </summary>
		public BigIntegerWrapper(int bits, int certainty, Random random) {
			BigInteger candidate;
			do {
				candidate = RandomBits(bits, random) | (BigInteger.One << (bits - 1)) | BigInteger.One;
			} while (!IsProbablePrime(candidate, certainty, random));
			value = candidate;
		}

		public BigIntegerWrapper(int bits, Random random) { value = RandomBits(bits, random); }
		public int IntValue() { return (int)(uint)(value & uint.MaxValue); }

		public static BigIntegerWrapper ValueOf(long number) {
			return new BigIntegerWrapper(new BigInteger(number));
		}

		public BigIntegerWrapper Add(BigIntegerWrapper other) { return new BigIntegerWrapper(value + other.value); }
		public BigIntegerWrapper Subtract(BigIntegerWrapper other) { return new BigIntegerWrapper(value - other.value); }
		public BigIntegerWrapper Multiply(BigIntegerWrapper other) { return new BigIntegerWrapper(value * other.value); }

		/// <summary>
		/// The non-negative remainder.
		/// </summary>
		public BigIntegerWrapper Mod(BigIntegerWrapper modulus) {
			BigInteger r = BigInteger.Remainder(value, modulus.value);
			return new BigIntegerWrapper(r.Sign < 0 ? r + modulus.value : r);
		}

		/// <summary>
		/// A negative exponent raises the inverse, as a random private value of a key exchange
		/// (two's complement bytes) may be.
		/// </summary>
		public BigIntegerWrapper ModPow(BigIntegerWrapper exponent, BigIntegerWrapper modulus) {
			if (exponent.value.Sign < 0) {
				return new BigIntegerWrapper(BigInteger.ModPow(ModInverse(modulus).value, -exponent.value, modulus.value));
			}
			return new BigIntegerWrapper(BigInteger.ModPow(Mod(modulus).value, exponent.value, modulus.value));
		}

		public BigIntegerWrapper ModInverse(BigIntegerWrapper modulus) {
			BigInteger a = Mod(modulus).value, m = modulus.value, x0 = BigInteger.Zero, x1 = BigInteger.One;
			BigInteger b = m;
			while (a > BigInteger.One) {
				if (b.IsZero) throw new ArithmeticException("Not invertible.");
				BigInteger q = a / b, t = b;
				b = a % b; a = t;
				t = x0; x0 = x1 - q * x0; x1 = t;
			}
			if (a != BigInteger.One) throw new ArithmeticException("Not invertible.");
			return new BigIntegerWrapper(x1.Sign < 0 ? x1 + m : x1);
		}

		/// <summary>
		/// The number of bits of the magnitude.
		/// </summary>
		public int GetBitLength() {
			BigInteger v = BigInteger.Abs(value);
			int bits = 0;
			while (!v.IsZero) { v >>= 1; bits++; }
			return bits;
		}

		public int BitLength { get { return GetBitLength(); } }

		public int GetNonSignBitCount() { return GetBitLength(); }

		public bool IsProbablePrime(int certainty, Random random) {
			return IsProbablePrime(value, certainty, random);
		}

		public byte[] ToByteArray() {
			byte[] little = value.ToByteArray();
			Array.Reverse(little);
			return little;
		}

		public byte[] ToByteArrayUnsigned() {
			byte[] bytes = BigInteger.Abs(value).ToByteArray();
			int length = bytes.Length;
			if (length > 1 && bytes[length - 1] == 0) length--;
			byte[] result = new byte[length];
			for (int i = 0; i < length; i++) result[i] = bytes[length - 1 - i];
			return result;
		}

		public string ToString(int radix) {
			if (radix == 10) return value.ToString();
			string hex = BigInteger.Abs(value).ToString("x").TrimStart('0');
			return (value.Sign < 0 ? "-" : "") + (hex.Length == 0 ? "0" : hex);
		}

		public override string ToString() { return value.ToString(); }

		public int CompareTo(object other) { return value.CompareTo(((BigIntegerWrapper) other).value); }

		public override bool Equals(object other) {
			return other is BigIntegerWrapper && ((BigIntegerWrapper) other).value == value;
		}

		public override int GetHashCode() { return value.GetHashCode(); }

		private static BigInteger FromUnsigned(byte[] bytes, int offset, int count) {
			byte[] little = new byte[count + 1];
			for (int i = 0; i < count; i++) little[i] = bytes[offset + count - 1 - i];
			return new BigInteger(little);
		}

		private static BigInteger RandomBits(int bits, Random random) {
			byte[] bytes = new byte[(bits + 7) / 8];
			random.NextBytes(bytes);
			if (bits % 8 != 0) bytes[0] &= (byte) ((1 << (bits % 8)) - 1);
			return FromUnsigned(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Miller-Rabin with enough rounds for an error below 2^-certainty.
		/// </summary>
		private static bool IsProbablePrime(BigInteger n, int certainty, Random random) {
			n = BigInteger.Abs(n);
			if (n < 2) return false;
			if (n < 4) return true;
			if (n.IsEven) return false;
			BigInteger d = n - 1;
			int s = 0;
			while (d.IsEven) { d >>= 1; s++; }
			int bits = (int) Math.Ceiling(BigInteger.Log(n, 2));
			for (int round = 0; round < Math.Max(1, (certainty + 1) / 2); round++) {
				BigInteger a;
				do { a = RandomBits(bits, random); } while (a < 2 || a >= n - 1);
				BigInteger y = BigInteger.ModPow(a, d, n);
				if (y.IsOne || y == n - 1) continue;
				bool composite = true;
				for (int r = 1; r < s && composite; r++) {
					y = BigInteger.ModPow(y, 2, n);
					if (y == n - 1) composite = false;
				}
				if (composite) return false;
			}
			return true;
		}
	}
}
