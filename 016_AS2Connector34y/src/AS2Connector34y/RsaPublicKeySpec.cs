/*
 * Holds the modulus and public exponent that RsaKeyFactory.GeneratePublic reads into a public key.
 * The exponent is kept in a StateBox, and neither value is checked.
 */
namespace AS2Connector34y {
    internal sealed class RsaPublicKeySpec:KeySpec {
        private BigNumber modulus;
        private ConnectorProxy.StateBox exponent;

		public RsaPublicKeySpec(BigNumber modulus, BigNumber exponent) {
			this.modulus = null;
			this.exponent.Value = null;
			this.modulus = modulus;
			this.exponent.Value = exponent;
		}

		public BigNumber Modulus() {
			object value = modulus;
			return (BigNumber)value;
		}

		public BigNumber PublicExponent() {
			object value = exponent.Value;
			return (BigNumber)value;
		}
    }
}
