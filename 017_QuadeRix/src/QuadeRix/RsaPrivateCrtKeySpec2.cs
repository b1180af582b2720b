/*
 * Extends RsaPublicKeySpec2 with the CRT parts of an RSA private key, so
 * RsaKeyFactory2.CreateKeyAgreement builds an RsaPrivateCrtKeyInfo from it. The modulus and one
 * exponent go to the base constructor. The base class's internal PrivateExponent, PrimeP and
 * InverseQ fields are set here, while Q, the prime exponent for Q and the prime exponent for P
 * live in this class. Six getters read these values back.
 */
namespace QuadeRix
{
	internal sealed class RsaPrivateCrtKeySpec2: RsaPublicKeySpec2
	{
		private readonly BigIntegerValue primeQ;

		private readonly BigIntegerValue primeExponentQ;

		/// <summary>
		/// GetPrimeExponentP reads the prime exponent for P from this holder's target.
		/// </summary>
		private RemoteSession.CallbackHolder primeExponentPHolder = new RemoteSession.CallbackHolder();

		/// <summary>
		/// The base fields are nulled and then assigned once. The getters read them live, so a
		/// later write to PrivateExponent, PrimeP or InverseQ through RsaPublicKeySpec2 changes
		/// what this spec reports.
		/// </summary>
		public RsaPrivateCrtKeySpec2(BigIntegerValue modulus, BigIntegerValue publicExponent, BigIntegerValue privateExponent, BigIntegerValue primeP, BigIntegerValue primeQ, BigIntegerValue primeExponentP, BigIntegerValue primeExponentQ, BigIntegerValue crtCoefficient): base(modulus, privateExponent)
		{
			base.PrivateExponent = null;
			base.PrimeP = null;
			this.primeQ = null;
			object @object = null; this.primeExponentPHolder.target = (@object as BigIntegerValue);
			this.primeExponentQ = null;
			base.InverseQ = null;
			base.PrivateExponent = publicExponent;
			base.PrimeP = primeP;
			this.primeQ = primeQ;
			object object2 = primeExponentP; this.primeExponentPHolder.target = (BigIntegerValue)object2;
			this.primeExponentQ = primeExponentQ;
			base.InverseQ = crtCoefficient;
		}

		public BigIntegerValue GetPrivateExponent()
		{
			object @object = base.PrivateExponent;
			return @object as BigIntegerValue;
		}

		public BigIntegerValue GetPrimeP()
		{
			object @object = base.PrimeP;
			return (BigIntegerValue)@object;
		}

		public BigIntegerValue GetPrimeQ()
		{
			object @object = this.primeQ;
			return (BigIntegerValue)@object;
		}

		public BigIntegerValue GetPrimeExponentP()
		{
			object @object = this.primeExponentPHolder.target;
			return (BigIntegerValue)@object;
		}

		public BigIntegerValue GetPrimeExponentQ()
		{
			object @object = this.primeExponentQ;
			return (BigIntegerValue)@object;
		}

		public BigIntegerValue GetCrtCoefficient()
		{
			object @object = base.InverseQ;
			return (BigIntegerValue)@object;
		}
	}
}
