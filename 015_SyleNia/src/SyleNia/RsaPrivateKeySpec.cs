/*
 * Extends RsaPrivateSpec with the public exponent, the primes P and Q, their exponents and the CRT
 * coefficient, so one object carries every value a CRT private key needs. publicExponent, primeP,
 * primeExponentQ and crtCoefficient are fields inherited from the base, while primeQ and
 * primeExponentP are declared here. Values are stored as given, nulls included.
 */
namespace SyleNia
{
	internal sealed class RsaPrivateKeySpec : RsaPrivateSpec
	{
		private BigNumber primeQ;

		private BigNumber primeExponentP;

		/// <summary>
		/// The base constructor runs first and sets the modulus and private exponent; the remaining
		/// six values are then assigned here.
		/// </summary>
		public RsaPrivateKeySpec(BigNumber modulus, BigNumber publicExponent, BigNumber privateExponent, BigNumber primeP, BigNumber primeQ, BigNumber primeExponentP, BigNumber primeExponentQ, BigNumber crtCoefficient) : base(modulus, privateExponent)
		{
			this.publicExponent = null;
			this.primeP = null;
			this.primeQ = null;
			this.primeExponentP = null;
			this.primeExponentQ = null;
			this.crtCoefficient = null;
			this.publicExponent = publicExponent;
			this.primeP = primeP;
			this.primeQ = primeQ;
			this.primeExponentP = primeExponentP;
			this.primeExponentQ = primeExponentQ;
			this.crtCoefficient = crtCoefficient;
		}

		public BigNumber GetPublicExponent()
		{
			object value = publicExponent;
			return value as BigNumber;
		}

		public BigNumber GetPrimeP()
		{
			object value = primeP;
			return value as BigNumber;
		}

		public BigNumber GetPrimeQ()
		{
			object value = primeQ;
			return value as BigNumber;
		}

		public BigNumber GetPrimeExponentP()
		{
			object value = primeExponentP;
			return value as BigNumber;
		}

		public BigNumber GetPrimeExponentQ()
		{
			object value = primeExponentQ;
			return value as BigNumber;
		}

		public BigNumber GetCrtCoefficient()
		{
			object value = crtCoefficient;
			return value as BigNumber;
		}

		static RsaPrivateKeySpec()
		{
			AsnResolverElement.RegisterResolver();
		}
	}
}
