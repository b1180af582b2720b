/*
 * Carries the private value plus the domain numbers p, q and g for DsaKeyFactory.GeneratePrivate.
 * The domain numbers sit in the Primary, Secondary and Tertiary slots of a ConnectionState. The
 * constructor only stores the references it gets and checks none of them, so null or inconsistent
 * numbers show up later, when a key is encoded or compared.
 */
using nsoftware.Sys.Internal.Public.Kerberos;

namespace AS2Connector34y {
    internal sealed class DsaPrivateKeySpec:KeySpec {
        private BigNumber privateValue;
        private ConnectionState parameters;

        public DsaPrivateKeySpec(BigNumber privateValue, BigNumber primeP, BigNumber primeQ, BigNumber generator) {
            parameters = new ConnectionState();
            this.privateValue = null;
            parameters.Primary = null;
            parameters.Secondary = null;
            parameters.Tertiary = null;
            this.privateValue = privateValue;
            parameters.Primary = primeP;
            parameters.Secondary = primeQ;
            parameters.Tertiary = generator;
        }

        public BigNumber PrivateValue() {
            object value = privateValue;
            return value as BigNumber;
        }

        public BigNumber PrimeP() {
			object value = parameters.Primary;
			return value as BigNumber;
        }

        public BigNumber PrimeQ() {
			object value = parameters.Secondary;
			return (BigNumber)value;
		}

		public BigNumber Generator() {
			object value = parameters.Tertiary;
			return value as BigNumber;
		}
    }
}
