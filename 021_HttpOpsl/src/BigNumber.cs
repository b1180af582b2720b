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
