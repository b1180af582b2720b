/*
 * Extends the plain RSA private key spec with the prime factors, the two CRT exponents and the CRT
 * coefficient. RsaKeyFactory.GeneratePrivate tests for this type to build its CRT key.
 */
using System;

namespace AS2Connector34y {
    internal sealed class RsaCrtPrivateKeySpec:RsaPrivateKeySpec {
        private BigNumber crtExponentP;
        private BigNumber crtExponentQ;
        internal static int[] Flags;
        private ConnectorProxy.StateBox crtCoefficient;

        /// <summary>
        /// The second argument is the private exponent and the third the public one. Only the
        /// modulus and the public exponent go to the base constructor. The private exponent and the
        /// primes fill inherited internal fields that the base constructor leaves null.
        /// </summary>
        public RsaCrtPrivateKeySpec(BigNumber modulus, BigNumber decryptExponent, BigNumber exponent, BigNumber primeP, BigNumber primeQ, BigNumber exponentP, BigNumber exponentQ, BigNumber coefficient) : base(modulus, exponent) {
            PrivateExponent = null;
            PrimeP = null;
            PrimeQ = null;
            crtExponentP = null;
            crtExponentQ = null;
            crtCoefficient.Value = null;
            PrivateExponent = decryptExponent;
            PrimeP = primeP;
            PrimeQ = primeQ;
            crtExponentP = exponentP;
            crtExponentQ = exponentQ;
            crtCoefficient.Value = coefficient;
        }

        public BigNumber DecryptExponent() {
			object value = PrivateExponent;
			return (BigNumber)value;
		}

		public BigNumber PrimeFactorP() {
			object value = PrimeP;
			return (BigNumber)value;
		}

		public BigNumber PrimeFactorQ() {
			object value = PrimeQ;
			return (BigNumber)value;
		}

		public BigNumber CrtExponentP()
		{
			object value = crtExponentP;
			return value as BigNumber;
		}

		public BigNumber CrtExponentQ()
		{
			object value = crtExponentQ;
			return value as BigNumber;
		}

		public BigNumber CrtCoefficient() {
			object value = crtCoefficient.Value;
			return value as BigNumber;
		}
	}
}
