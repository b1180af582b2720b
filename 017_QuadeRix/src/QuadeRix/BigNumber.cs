using System;
using Numeric = System.Numerics.BigInteger;

namespace QuadeRix
{
	/// <summary>
	/// Immutable arbitrary-precision integer of the RSA, DSA, ElGamal and Diffie-Hellman code.
	/// </summary>
	internal sealed class BigNumber
	{
		/// <summary>Zero.</summary>
		internal static readonly BigNumber Zero = new BigNumber(Numeric.Zero);

		/// <summary>One.</summary>
		internal static readonly BigNumber One = new BigNumber(Numeric.One);

		private readonly Numeric value;

		private BigNumber(Numeric value)
		{
			this.value = value;
		}

		/// <summary>A sign (-1, 0, 1) and a big-endian magnitude.</summary>
		public BigNumber(int signum, byte[] magnitude) : this(BigIntegerMath.FromMagnitude(signum, magnitude))
		{
		}

		/// <summary>A big-endian two's-complement value.</summary>
		public BigNumber(byte[] value) : this(BigIntegerMath.FromTwosComplement(value))
		{
		}

		public BigNumber(string value) : this(BigIntegerMath.Parse(value, 10))
		{
		}

		public BigNumber(string value, int radix) : this(BigIntegerMath.Parse(value, radix))
		{
		}

		/// <summary>A random value in [0, 2^numBits).</summary>
		public BigNumber(int numBits, Random random) : this(BigIntegerMath.RandomBits(numBits, random))
		{
		}

		/// <summary>A probable prime of bitLength bits.</summary>
		public BigNumber(int bitLength, int certainty, Random random) : this(BigIntegerMath.ProbablePrime(bitLength, certainty, random))
		{
		}

		internal BigNumber(MutableBigInteger magnitude, int sign) : this(sign < 0 ? -magnitude.ToNumeric() : magnitude.ToNumeric())
		{
		}

		/// <summary>ValueOf.</summary>
		internal static BigNumber ValueOf(long value)
		{
			return new BigNumber(new Numeric(value));
		}

		/// <summary>Add.</summary>
		internal BigNumber Add(BigNumber other)
		{
			return new BigNumber(this.value + other.value);
		}

		/// <summary>Subtract.</summary>
		internal BigNumber Subtract(BigNumber other)
		{
			return new BigNumber(this.value - other.value);
		}

		/// <summary>Multiply.</summary>
		internal BigNumber Multiply(BigNumber other)
		{
			return new BigNumber(this.value * other.value);
		}

		/// <summary>Mod: the least non-negative residue.</summary>
		internal BigNumber Mod(BigNumber modulus)
		{
			return new BigNumber(BigIntegerMath.Mod(this.value, modulus.value));
		}

		/// <summary>ModPow.</summary>
		internal BigNumber ModPow(BigNumber exponent, BigNumber modulus)
		{
			return new BigNumber(BigIntegerMath.ModPow(this.value, exponent.value, modulus.value));
		}

		/// <summary>ModInverse.</summary>
		internal BigNumber ModInverse(BigNumber modulus)
		{
			return new BigNumber(BigIntegerMath.ModInverse(this.value, modulus.value));
		}

		/// <summary>Pow.</summary>
		internal BigNumber Pow(int exponent)
		{
			return new BigNumber(Numeric.Pow(this.value, exponent));
		}

		/// <summary>ShiftLeft.</summary>
		internal BigNumber ShiftLeft(int bits)
		{
			return new BigNumber(this.value << bits);
		}

		/// <summary>Gcd.</summary>
		internal BigNumber Gcd(BigNumber other)
		{
			return new BigNumber(Numeric.GreatestCommonDivisor(this.value, other.value));
		}

		/// <summary>IntValue: the low 32 bits.</summary>
		internal int IntValue()
		{
			return unchecked((int)(uint)(this.value & uint.MaxValue));
		}

		/// <summary>BitLength, without the sign bit.</summary>
		internal int BitLength()
		{
			return BigIntegerMath.BitLength(this.value);
		}

		/// <summary>CompareTo: -1, 0 or 1.</summary>
		internal int CompareTo(BigNumber other)
		{
			return this.value.CompareTo(other.value);
		}

		/// <summary>TestBit.</summary>
		internal bool TestBit(int bit)
		{
			return !((this.value >> bit) & Numeric.One).IsZero;
		}

		/// <summary>IsProbablePrime.</summary>
		internal bool IsProbablePrime(int certainty)
		{
			return BigIntegerMath.IsProbablePrime(this.value, certainty, new Random());
		}

		/// <summary>ToString in a radix.</summary>
		internal string ToString(int radix)
		{
			return BigIntegerMath.ToString(this.value, radix);
		}

		/// <summary>ToByteArray: big-endian two's complement.</summary>
		internal byte[] ToByteArray()
		{
			return BigIntegerMath.ToTwosComplement(this.value);
		}

		internal Numeric ToNumeric()
		{
			return this.value;
		}

		/// <summary>BigIntegerValue is the same integer under another name in other files.</summary>
		public static implicit operator BigIntegerValue(BigNumber number)
		{
			return number == null ? null : BigIntegerValue.From(number.value);
		}

		internal static BigNumber From(Numeric value)
		{
			return new BigNumber(value);
		}

		public override bool Equals(object obj)
		{
			BigNumber other = obj as BigNumber;
			return other != null && other.value.Equals(this.value);
		}

		public override int GetHashCode()
		{
			return this.value.GetHashCode();
		}

		public override string ToString()
		{
			return BigIntegerMath.ToString(this.value, 10);
		}
	}
}
