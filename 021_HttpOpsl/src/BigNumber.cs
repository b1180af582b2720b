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
		/// <summary>Zero.</summary>
		internal static readonly BigNumber si = new BigNumber(Numeric.Zero);

		/// <summary>One.</summary>
		internal static readonly BigNumber W = new BigNumber(Numeric.One);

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

		/// <summary>ValueOf.</summary>
		internal static BigNumber c(long value)
		{
			return new BigNumber(new Numeric(value));
		}

		/// <summary>Add.</summary>
		internal BigNumber G(BigNumber other)
		{
			return new BigNumber(this.value + other.value);
		}

		/// <summary>Subtract.</summary>
		internal BigNumber N(BigNumber other)
		{
			return new BigNumber(this.value - other.value);
		}

		/// <summary>Multiply.</summary>
		internal BigNumber R(BigNumber other)
		{
			return new BigNumber(this.value * other.value);
		}

		/// <summary>Divide, truncating toward zero.</summary>
		internal BigNumber f(BigNumber other)
		{
			return new BigNumber(Numeric.Divide(this.value, other.value));
		}

		/// <summary>Mod: the least non-negative residue.</summary>
		internal BigNumber i(BigNumber modulus)
		{
			return new BigNumber(BigIntegerMath.Mod(this.value, modulus.value));
		}

		/// <summary>ModPow.</summary>
		internal BigNumber Q(BigNumber exponent, BigNumber modulus)
		{
			return new BigNumber(BigIntegerMath.ModPow(this.value, exponent.value, modulus.value));
		}

		/// <summary>ModInverse.</summary>
		internal BigNumber h(BigNumber modulus)
		{
			return new BigNumber(BigIntegerMath.ModInverse(this.value, modulus.value));
		}

		/// <summary>Pow.</summary>
		internal BigNumber t(int exponent)
		{
			return new BigNumber(Numeric.Pow(this.value, exponent));
		}

		/// <summary>CompareTo: -1, 0 or 1.</summary>
		internal int jR(BigNumber other)
		{
			return this.value.CompareTo(other.value);
		}

		/// <summary>IntValue: the low 32 bits.</summary>
		internal int X()
		{
			return unchecked((int)(uint)(this.value & uint.MaxValue));
		}

		/// <summary>BitLength, without the sign bit.</summary>
		internal int m()
		{
			return BigIntegerMath.BitLength(this.value);
		}

		/// <summary>IsProbablePrime.</summary>
		internal bool Y(int certainty, Random random)
		{
			return BigIntegerMath.IsProbablePrime(this.value, certainty, random);
		}

		/// <summary>ToByteArray: big-endian two's complement.</summary>
		internal byte[] d()
		{
			return BigIntegerMath.ToTwosComplement(this.value);
		}

		/// <summary>d under the name the key writers call.</summary>
		internal byte[] GetBytes()
		{
			return d();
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
