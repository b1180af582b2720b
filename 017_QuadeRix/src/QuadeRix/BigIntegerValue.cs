using System;
using Numeric = System.Numerics.BigInteger;

namespace QuadeRix
{
	/// <summary>
	/// Immutable arbitrary-precision integer of the RSA and DSA key classes, CustomRsaProvider and
	/// the key agreement.
	/// </summary>
	internal sealed class BigIntegerValue
	{
		/// <summary>Zero.</summary>
		internal static readonly BigIntegerValue Zero = new BigIntegerValue(Numeric.Zero);

		/// <summary>One.</summary>
		internal static readonly BigIntegerValue One = new BigIntegerValue(Numeric.One);

		private readonly Numeric value;

		private BigIntegerValue(Numeric value)
		{
			this.value = value;
		}

		/// <summary>A sign (-1, 0, 1) and a big-endian magnitude.</summary>
		public BigIntegerValue(int signum, byte[] magnitude) : this(BigIntegerMath.FromMagnitude(signum, magnitude))
		{
		}

		/// <summary>A magnitude with a sign (-1, 0, 1).</summary>
		internal BigIntegerValue(MutableMagnitude magnitude, int signum) : this(signum < 0 ? -magnitude.Magnitude : magnitude.Magnitude)
		{
		}

		/// <summary>A big-endian two's-complement value.</summary>
		public BigIntegerValue(byte[] value) : this(BigIntegerMath.FromTwosComplement(value))
		{
		}

		public BigIntegerValue(string value) : this(BigIntegerMath.Parse(value, 10))
		{
		}

		/// <summary>The digits of value in the given radix (10 or 16).</summary>
		public BigIntegerValue(string value, int radix) : this(BigIntegerMath.Parse(value, radix))
		{
		}

		/// <summary>A probable prime of bitLength bits.</summary>
		public BigIntegerValue(int bitLength, int certainty, Random random) : this(BigIntegerMath.ProbablePrime(bitLength, certainty, random))
		{
		}

		/// <summary>The magnitude as big-endian 32-bit words.</summary>
		internal int[] avz
		{
			get { return BigIntegerMath.ToWords(this.value); }
		}

		/// <summary>ValueOf.</summary>
		internal static BigIntegerValue ValueOf(long value)
		{
			return new BigIntegerValue(new Numeric(value));
		}

		/// <summary>Add.</summary>
		internal BigIntegerValue Add(BigIntegerValue other)
		{
			return new BigIntegerValue(this.value + other.value);
		}

		/// <summary>Subtract.</summary>
		internal BigIntegerValue Subtract(BigIntegerValue other)
		{
			return new BigIntegerValue(this.value - other.value);
		}

		/// <summary>Multiply.</summary>
		internal BigIntegerValue Multiply(BigIntegerValue other)
		{
			return new BigIntegerValue(this.value * other.value);
		}

		/// <summary>Mod: the least non-negative residue.</summary>
		internal BigIntegerValue Mod(BigIntegerValue modulus)
		{
			return new BigIntegerValue(BigIntegerMath.Mod(this.value, modulus.value));
		}

		/// <summary>ModPow.</summary>
		internal BigIntegerValue ModPow(BigIntegerValue exponent, BigIntegerValue modulus)
		{
			return new BigIntegerValue(BigIntegerMath.ModPow(this.value, exponent.value, modulus.value));
		}

		/// <summary>ModInverse.</summary>
		internal BigIntegerValue ModInverse(BigIntegerValue modulus)
		{
			return new BigIntegerValue(BigIntegerMath.ModInverse(this.value, modulus.value));
		}

		/// <summary>BitLength, without the sign bit.</summary>
		internal int BitLength()
		{
			return BigIntegerMath.BitLength(this.value);
		}

		/// <summary>The low 32 bits.</summary>
		internal int IntValue()
		{
			return unchecked((int)(uint)(this.value & uint.MaxValue));
		}

		/// <summary>Probable-prime test to the given certainty.</summary>
		internal bool IsProbablePrime(int certainty, Random random)
		{
			return BigIntegerMath.IsProbablePrime(this.value, certainty, random);
		}

		/// <summary>CompareTo: -1, 0 or 1.</summary>
		internal int CompareTo(BigIntegerValue other)
		{
			return this.value.CompareTo(other.value);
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

		/// <summary>BigNumber is the same integer under another name in other files.</summary>
		public static implicit operator BigNumber(BigIntegerValue number)
		{
			return number == null ? null : BigNumber.From(number.value);
		}

		internal static BigIntegerValue From(Numeric value)
		{
			return new BigIntegerValue(value);
		}

		public override bool Equals(object obj)
		{
			BigIntegerValue other = obj as BigIntegerValue;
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
