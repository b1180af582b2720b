/*
 * Holds the DSA domain numbers p, q and g and a public value for DsaKeyFactory.GeneratePublic to
 * read through its four accessors. Each number has its own field, with q inside a StateBox, and
 * none is validated.
 */
using System;

namespace AS2Connector34y {
    internal sealed class DsaPublicKeySpec:KeySpec {
        private BigNumber primeP = null;
        private BigNumber generator;
        private BigNumber publicValue;
        private ConnectorProxy.StateBox primeQ;

        internal sealed class WorkState
        {
            internal bool IsSet;
            internal int Position;
            internal bool IsPending;
            internal int Index;
            internal byte[] Buffer;
            internal bool IsFinal;
            internal bool IsValid;
            internal WorkState() {}
        }
        

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct ConfigEntry
        {
			internal string Host;
            internal string Domain;
            internal string Realm;
            internal bool IsEnabled;
        }

        /// <summary>
        /// The argument order is p, q, g, then the public value. DsaPrivateKeySpec instead puts its
        /// private value first, so callers switching between the two specs must reorder their
        /// arguments.
        /// </summary>
        public DsaPublicKeySpec(BigNumber primeP, BigNumber primeQ, BigNumber generator, BigNumber publicValue) {
            this.primeP = null;
            this.primeQ.Value = null;
            this.generator = null;
            this.publicValue = null;
            this.primeP = primeP;
            this.primeQ.Value = primeQ;
            this.generator = generator;
            this.publicValue = publicValue;
        }

        public BigNumber PrimeP() {
            object value = primeP;
            return (BigNumber)value;
        }

        public BigNumber PrimeQ() {
            object value = primeQ.Value;
            return (BigNumber)value;
        }

        public BigNumber Generator() {
            object value = generator;
            return (BigNumber)value;
        }

        public BigNumber PublicValue() {
            object value = publicValue;
            return (BigNumber)value;
        }
	}
}
