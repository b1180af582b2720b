using System;
using QuadeRix;
using Numeric = System.Numerics.BigInteger;

namespace HttpOpsl
{
	/// <summary>
	/// Immutable arbitrary-precision integer of the RSA, DSA, Diffie-Hellman and EC key code.
	/// </summary>
	internal sealed class BigNumber
	{
		internal static readonly BigNumber Zero = new BigNumber(Numeric.Zero);

		internal static readonly BigNumber One = new BigNumber(Numeric.One);

		private readonly Numeric value;

		private BigNumber(Numeric value)
		{
			this.value = value;
		}

		/// <summary>A decimal text.</summary>
		public BigNumber(string text) : this(BigIntegerMath.Parse(text, 10))
		{
		}

		/// <summary>A big-endian two's complement value.</summary>
		public BigNumber(byte[] bytes) : this(BigIntegerMath.FromTwosComplement(bytes))
		{
		}

		/// <summary>A sign (-1, 0, 1) and a big-endian magnitude.</summary>
		public BigNumber(int signum, byte[] magnitude) : this(BigIntegerMath.FromMagnitude(signum, magnitude))
		{
		}

		/// <summary>A probable prime of bitLength bits.</summary>
		public BigNumber(int bitLength, int certainty, Random random) : this(BigIntegerMath.ProbablePrime(bitLength, certainty, random))
		{
		}

		/// <summary>A random value in [0, 2^numBits).</summary>
		public BigNumber(int numBits, Random random) : this(BigIntegerMath.RandomBits(numBits, random))
		{
		}

		internal static BigNumber ValueOf(long value)
		{
			return new BigNumber(new Numeric(value));
		}

		internal BigNumber Add(BigNumber other)
		{
			return new BigNumber(this.value + other.value);
		}

		internal BigNumber Subtract(BigNumber other)
		{
			return new BigNumber(this.value - other.value);
		}

		internal BigNumber Multiply(BigNumber other)
		{
			return new BigNumber(this.value * other.value);
		}

		/// <summary>Divide, truncating toward zero.</summary>
		internal BigNumber Divide(BigNumber other)
		{
			return new BigNumber(Numeric.Divide(this.value, other.value));
		}

		/// <summary>Mod: the least non-negative residue.</summary>
		internal BigNumber Mod(BigNumber modulus)
		{
			return new BigNumber(BigIntegerMath.Mod(this.value, modulus.value));
		}

		internal BigNumber ModPow(BigNumber exponent, BigNumber modulus)
		{
			return new BigNumber(BigIntegerMath.ModPow(this.value, exponent.value, modulus.value));
		}

		internal BigNumber ModInverse(BigNumber modulus)
		{
			return new BigNumber(BigIntegerMath.ModInverse(this.value, modulus.value));
		}

		internal BigNumber Pow(int exponent)
		{
			return new BigNumber(Numeric.Pow(this.value, exponent));
		}

		/// <summary>CompareTo: -1, 0 or 1.</summary>
		internal int CompareTo(BigNumber other)
		{
			return this.value.CompareTo(other.value);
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

		internal bool IsProbablePrime(int certainty, Random random)
		{
			return BigIntegerMath.IsProbablePrime(this.value, certainty, random);
		}

		/// <summary>ToByteArray: big-endian two's complement.</summary>
		internal byte[] ToByteArray()
		{
			return BigIntegerMath.ToTwosComplement(this.value);
		}

		/// <summary>ToByteArray under the name the key writers call.</summary>
		internal byte[] GetBytes()
		{
			return ToByteArray();
		}

		public override bool Equals(object obj)
		{
			BigNumber other = obj as BigNumber;
			return other != null && value.Equals(other.value);
		}

		public override int GetHashCode()
		{
			return value.GetHashCode();
		}

		public override string ToString()
		{
			return value.ToString();
		}
	}
}
