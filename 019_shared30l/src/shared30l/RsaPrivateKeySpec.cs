/*
 * Holds an RSA private key's eight numbers. The modulus and private exponent go to the
 * CertificateLink base, and the other six are stored here. The accessors' names do not describe
 * the values they return: for example, GetIssuer returns the public exponent and
 * GetPrivateExponent returns the CRT coefficient. RsaKeyFactory depends on exactly this mapping.
 */
namespace shared30l
{
	internal sealed class RsaPrivateKeySpec : CertificateLink
	{
		public RsaPrivateKeySpec(BigNumber modulus, BigNumber publicExponent, BigNumber privateExponent, BigNumber primeP, BigNumber primeQ, BigNumber primeExponentP, BigNumber primeExponentQ, BigNumber crtCoefficient) : base(modulus, privateExponent)
		{
			this.publicExponent = publicExponent;
			this.primeP = primeP;
			this.primeQ = primeQ;
			this.primeExponentP = primeExponentP;
			this.primeExponentQ = primeExponentQ;
			this.crtCoefficient = crtCoefficient;
		}

		/// <summary>
		/// This hides the base accessor of the same name, so callers that hold a CertificateLink
		/// reference get the modulus instead.
		/// </summary>
		public BigNumber GetIssuer()
		{
			BigNumber result = this.publicExponent;
			return result;
		}

		public BigNumber GetSubject()
		{
			BigNumber result = this.primeP;
			return result;
		}

		public BigNumber GetExponent1()
		{
			BigNumber result = this.primeQ;
			return result;
		}

		public BigNumber GetExponent2()
		{
			BigNumber result = this.primeExponentP;
			return result;
		}

		public BigNumber GetCoefficient()
		{
			BigNumber result = this.primeExponentQ;
			return result;
		}

		public BigNumber GetPrivateExponent()
		{
			BigNumber result = this.crtCoefficient;
			return result;
		}

		private BigNumber publicExponent = null;

		private BigNumber primeP = null;

		private BigNumber primeQ = null;

		private BigNumber primeExponentP = null;

		private BigNumber primeExponentQ = null;

		private BigNumber crtCoefficient = null;
	}
}
