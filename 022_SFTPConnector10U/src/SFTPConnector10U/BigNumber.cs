using System;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

namespace SFTPConnector10U
{
	/// <summary>
	/// Arbitrary-precision integer of the key exchange and the RSA, DSA and Diffie-Hellman keys,
	/// on BouncyCastle's BigInteger.
	/// </summary>
	internal sealed class BigNumber
	{
		internal static readonly BigNumber One = new BigNumber(BigInteger.One);
		internal static readonly BigNumber Zero = new BigNumber(BigInteger.Zero);

		private readonly BigInteger value;

		private BigNumber(BigInteger value)
		{
			this.value = value;
		}

		public BigNumber(int sign, byte[] magnitude) : this(new BigInteger(sign, magnitude)) {}

		public BigNumber(byte[] value) : this(new BigInteger(value)) {}

		public BigNumber(string value, int radix) : this(new BigInteger(value, radix)) {}

		public BigNumber(int bits, Random random) : this(new BigInteger(bits, new SecureRandomSource(random))) {}

		public BigNumber(int bits, int certainty, Random random) : this(new BigInteger(bits, certainty, new SecureRandomSource(random))) {}

		internal static BigNumber ValueOf(long value) { return new BigNumber(BigInteger.ValueOf(value)); }

		internal BigNumber ModPow(BigNumber exponent, BigNumber modulus) { return new BigNumber(value.ModPow(exponent.value, modulus.value)); }

		internal BigNumber Multiply(BigNumber other) { return new BigNumber(value.Multiply(other.value)); }

		internal BigNumber Add(BigNumber other) { return new BigNumber(value.Add(other.value)); }

		internal BigNumber Subtract(BigNumber other) { return new BigNumber(value.Subtract(other.value)); }

		internal BigNumber Mod(BigNumber modulus) { return new BigNumber(value.Mod(modulus.value)); }

		internal BigNumber ModInverse(BigNumber modulus) { return new BigNumber(value.ModInverse(modulus.value)); }

		internal int CompareTo(BigNumber other) { return value.CompareTo(other.value); }

		internal bool IsProbablePrime(int certainty, Random random) { return value.IsProbablePrime(certainty); }

		internal int GetBitLength() { return value.BitLength; }

		internal byte[] ToByteArray() { return value.ToByteArray(); }

		internal string ToRadixString(int radix) { return value.ToString(radix); }

		public override bool Equals(object obj)
		{
			return obj is BigNumber && value.Equals(((BigNumber)obj).value);
		}

		public override int GetHashCode() { return value.GetHashCode(); }

		public override string ToString() { return value.ToString(); }

		/// <summary>
		/// Draws the random bits of a new number from the caller's Random.
		/// </summary>
		private sealed class SecureRandomSource : SecureRandom
		{
			private readonly Random random;

			internal SecureRandomSource(Random random) : base(null) { this.random = random; }

			public override void NextBytes(byte[] buffer) { random.NextBytes(buffer); }

			public override void NextBytes(byte[] buffer, int start, int length)
			{
				byte[] bytes = new byte[length];
				random.NextBytes(bytes);
				Array.Copy(bytes, 0, buffer, start, length);
			}
		}
	}
}
