/*
 * Carries the eight values of an RSA private key in CRT form. The modulus and the third argument
 * go to RsaKeySpec; the rest go to local fields and the base's extraValue, and each is read back
 * by one accessor. Accessor names do not follow argument positions, so RsaKeyFactory maps them
 * explicitly. The static helpers wrap framework calls and ignore their extra arguments.
 */
using System;
using System.IO;

namespace SmtpOpsu
{
	internal sealed class RsaCrtKeySpec : RsaKeySpec
	{
		/// <summary>
		/// Casts a to StringBuilder, so any other type throws InvalidCastException.
		/// </summary>
		internal static void AppendChars<T0>(T0 a, char[] value, int startIndex, int count, int c, int d) where T0 : class { ((System.Text.StringBuilder)(object)a).Append(value, startIndex, count); }

		public RsaCrtKeySpec(BigNum modulus, BigNum value2, BigNum value3, BigNum value4, BigNum value5, BigNum value6, BigNum value7, BigNum value8) : base(modulus, value3)
		{
			this.otherExponent = null;
			this.exponent1 = null;
			this.coefficient = null;
			this.primes.firstPart = null;
			this.primes.secondPart = null;
			base.extraValue = null;
			this.otherExponent = value2;
			this.primes.firstPart = value4;
			this.primes.secondPart = value5;
			this.exponent1 = value6;
			base.extraValue = value7;
			this.coefficient = value8;
		}

		public BigNum PrivateExponent()
		{
			return this.otherExponent as BigNum;
		}

		/// <summary>
		/// Hides RsaKeySpec.FirstValue: this returns the fourth argument, but a call through an
		/// RsaKeySpec reference returns the modulus.
		/// </summary>
		public new BigNum FirstValue()
		{
			return this.primes.firstPart as BigNum;
		}

		public BigNum PublicExponent()
		{
			return this.primes.secondPart as BigNum;
		}

		public BigNum Prime1()
		{
			return this.exponent1 as BigNum;
		}

		public BigNum Prime2()
		{
			return base.extraValue as BigNum;
		}

		public BigNum Coefficient()
		{
			return this.coefficient as BigNum;
		}

		internal static string GetFullName<T0>(T0 file, short seed, int key) where T0 : FileSystemInfo
		{
			return file.FullName;
		}

		internal static int ReadInt32(byte[] buffer, int offset, int fallback, char key)
		{
			return BitConverter.ToInt32(buffer, offset);
		}

		internal static int GetSecond(ref DateTime time, char seed, short key)
		{
			return time.Second;
		}

		private BigNum otherExponent;

		private BigNum exponent1;

		private BigNum coefficient;

		private RsaKeySpec.PrimePair primes;
	}
}
