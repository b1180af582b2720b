/*
 * Base RSA private key spec. The constructor keeps the modulus and public exponent in a
 * StreamPair. PrivateExponent, PrimeP and PrimeQ are internal fields left null here, and
 * RsaCrtPrivateKeySpec fills them.
 */
namespace AS2Connector34y {
    internal class RsaPrivateKeySpec:KeySpec {
        private BoundaryReadStream.StreamPair values;
        internal BigNumber PrivateExponent;
        internal BigNumber PrimeP;
        internal BigNumber PrimeQ;
		
		public RsaPrivateKeySpec(BigNumber modulus, BigNumber exponent) {
			values = new BoundaryReadStream.StreamPair();
			values.Primary = (BigNumber) null;
			values.Secondary = null;
			values.Primary = modulus;
			values.Secondary = exponent;
		}

		public BigNumber Modulus() {
			object value = values.Primary;
			return (BigNumber)value;
		}

		public BigNumber PublicExponent() {
			object value = values.Secondary;
			return value as BigNumber;
		}

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct WordBuffer {
            internal uint[] Words;
        }
    }
}
