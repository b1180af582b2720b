/*
 * Base spec holding a modulus and an exponent, plus an internal extraValue slot that RsaCrtKeySpec
 * fills; it also defines PrimePair, the two-field struct that other key classes use for paired
 * values.
 */
using System.Runtime.InteropServices;

namespace SmtpOpsu
{
	internal class RsaKeySpec : IKeyParameters
	{
		public RsaKeySpec(BigNum modulus, BigNum exponent)
		{
			this.first = new ExtendedMailClient.ConnectionState();
			this.first.connection = null;
			this.second = null;
			this.first.connection = modulus;
			this.second = exponent;
		}

		public BigNum FirstValue()
		{
			return this.first.connection as BigNum;
		}

		public BigNum SecondValue()
		{
			return (BigNum)this.second;
		}

		private BigNum second;

		private ExtendedMailClient.ConnectionState first;

		internal BigNum extraValue;

		[StructLayout(LayoutKind.Auto)]
		internal struct PrimePair
		{
			internal BigNum firstPart;

			internal BigNum secondPart;
		}
	}
}
