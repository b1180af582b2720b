/*
 * Turns RSA key specs into key objects. The public key holds a modulus and public exponent, and
 * the private key's class depends on whether the spec carries CRT values. GeneratePublic and
 * GeneratePrivate check the spec type first and throw on a mismatch, then the key classes take the
 * spec's numbers in their constructors. The public key and the CRT private key DER-encode
 * themselves under the rsaEncryption OID with a NULL parameter. Each key class compares by value
 * through its interface accessors.
 */
using System;
using System.Text;
using nsoftware.Sys.Internal.Public.Kerberos;

namespace AS2Connector34y {
    internal sealed class RsaKeyFactory: KeyFactory {
        internal RsaKeyFactory() : base(null) {
        }

        internal RsaKeyFactory(string algorithm) : base(algorithm) {
        }

        /// <summary>
        /// A null spec fails the is test, so it throws the same exception as a spec of the wrong
        /// kind.
        /// </summary>
        public override IPublicKey GeneratePublic(KeySpec spec) {
            object key;
            bool isMatch = spec is RsaPublicKeySpec;
            if (!isMatch) {
                throw new System.Exception("KeySpec must be an RSA public key spec.");
            }
            key = new RsaKeyFactory.RsaPublicKey((RsaPublicKeySpec)spec);
            return key as IPublicKey;
        }

        public override AsymmetricKey GeneratePrivate(KeySpec spec) {
            IEncodableKey key;
            bool isMatch = spec is RsaPrivateKeySpec;
            if (!isMatch) {
                throw new System.Exception("KeySpec must be an RSA public key spec.");
            }
            // This test must follow the general one. RsaCrtPrivateKeySpec derives from
            // RsaPrivateKeySpec, so both tests pass for it. Only this second test keeps it from
            // being built as a basic key without the primes and CRT values.
            isMatch = spec is RsaCrtPrivateKeySpec;
            if (isMatch) {
                key = new RsaKeyFactory.RsaCrtPrivateKey((RsaCrtPrivateKeySpec)spec);
            }
            else {
                key = new RsaKeyFactory.RsaBasicPrivateKey((RsaPrivateKeySpec)spec);
            }
            return key as AsymmetricKey;
        }

        /// <summary>
        /// Takes the modulus, kept in a StateBox, and the public exponent from the spec once, at
        /// construction.
        /// </summary>
        private sealed class RsaPublicKey: IRsaPublicKey, IPublicKey, IEncodableKey, IKey {
            private BigNumber exponent;
            private ConnectorProxy.StateBox modulus;

            internal RsaPublicKey(RsaPublicKeySpec spec) {
                modulus.Value = null;
                exponent = null;
                modulus.Value = spec.Modulus();
                exponent = spec.PublicExponent();
            }

            public BigNumber PublicExponent() {
                object value = exponent;
                return value as BigNumber;
            }

            public BigNumber Modulus() {
                object value = modulus.Value;
                return (BigNumber)value;
            }

            /// <summary>
            /// The first codec writes the rsaEncryption OID and a NULL, the parameters an RSA key
            /// carries. The second writes the modulus and exponent as INTEGERs (tag 2). The third
            /// puts the algorithm identifier in a SEQUENCE (tag 48) next to the key bytes in a BIT
            /// STRING (tag 3), the layout of an X.509 SubjectPublicKeyInfo.
            /// </summary>
            public byte[] GetEncoded() {
                object codec = new DerCodec();
                (codec as DerCodec).WriteOid("1.2.840.113549.1.1.1");
                (codec as DerCodec).WriteNullValue();
                object algorithmId = (codec as DerCodec).GetBytes();
                codec = new DerCodec();
                (codec as DerCodec).WriteTaggedBytes(modulus.Value.F(), 2);
                (codec as DerCodec).WriteTaggedBytes(exponent.F(), 2);
                (codec as DerCodec).BeginSequence();
                System.Array keyBytes = (codec as DerCodec).GetBytes();
                // The extra leading byte holds the BIT STRING's unused-bit count. It is set to 0
                // below, since the key bytes fill whole octets, and the copy is given target
                // offset 1 so it leaves that byte alone.
                object bitString = new byte[((byte[])(object)keyBytes).Length + 1];
                GetTaskCommand.I<System.Array, System.Array>((object)keyBytes as byte[], 0, (byte[])bitString, 1, ((byte[])(object)keyBytes).Length, 'Ȑ', 'ȩ');
                (bitString as byte[])[0] = 0;
                codec = new DerCodec();
                (codec as DerCodec).WriteTaggedBytes((byte[])algorithmId, 48);
                (codec as DerCodec).WriteTaggedBytes((byte[])bitString, 3);
                (codec as DerCodec).BeginSequence();
                System.Array encoded = (codec as DerCodec).GetBytes();
                return encoded as byte[];
            }

            public override int GetHashCode() {
                int hash = base.GetHashCode();
                return hash;
            }
            /// <summary>
            /// Accepts any IRsaPublicKey implementation and compares the modulus first, then the
            /// exponent. A null or differently typed obj returns false.
            /// </summary>
            public override bool Equals(object obj) { 
                IPublicKey other; 
                bool isEqual = obj is IRsaPublicKey;
                if (!isEqual) {
                    isEqual = false;
                } else {
                    other = (IRsaPublicKey)obj;
                    isEqual = TrustMessage.ObjectsEqual<object, object>(((IRsaPublicKey)other).Modulus(), modulus.Value, 'ũ', 'ġ') && TrustMessage.ObjectsEqual<object, object>(((IRsaPublicKey)other).PublicExponent(), exponent, 'Θ', 'ϐ');
                }
                return isEqual;
            }
        }

        /// <summary>
        /// Built for an RsaPrivateKeySpec that is not the CRT subclass. It keeps the spec's Modulus
        /// and PublicExponent values.
        /// </summary>
        private sealed class RsaBasicPrivateKey: IRsaPrivateKey, AsymmetricKey, IEncodableKey, IKey {
            private BigNumber exponent;
            private ConnectorProxy.StateBox modulus;

			internal RsaBasicPrivateKey(RsaPrivateKeySpec spec) {
				modulus.Value = null;
				exponent = null;
				modulus.Value = spec.Modulus();
				exponent = spec.PublicExponent(); 
			}

            public BigNumber PublicExponent() {
                object value = exponent;
                return value as BigNumber;
            }

            public BigNumber Modulus() {
                object value = modulus.Value;
                return value as BigNumber;
            }

            public byte[] GetEncoded() {
                System.Array encoded = null;
                return encoded as byte[];
            }

			public override int GetHashCode() {
                int hash = base.GetHashCode();
                return hash;
            }

			/// <summary>
			/// Matches any IRsaPrivateKey, including a CRT key, on the modulus and the exponent
			/// field alone.
			/// </summary>
			public override bool Equals(object obj) { 
                IKey other; 
                bool isEqual = obj is IRsaPrivateKey;
                if (!isEqual) {
                    isEqual = false; 
                }else {
                    other = (IRsaPrivateKey)obj;
                    isEqual = TrustMessage.ObjectsEqual<object, object>(((IRsaPrivateKey)other).Modulus(), modulus.Value, '1', 'y') && TrustMessage.ObjectsEqual<object, object>(((IRsaPrivateKey)other).PublicExponent(), exponent, 'ï', '§');
                }
                return isEqual;
            }
        }

        /// <summary>
        /// Keeps all eight numbers of a CRT spec. The public exponent and the two CRT exponents
        /// share a ConnectionState as Primary, Secondary and Tertiary. The accessors, GetEncoded
        /// and Equals rely on that mapping.
        /// </summary>
        private sealed class RsaCrtPrivateKey: IRsaCrtPrivateKey, IRsaPrivateKey, AsymmetricKey, IEncodableKey, IKey {
            private BigNumber modulus;
            private BigNumber privateExponent;
            private BigNumber primeP;
            private BigNumber primeQ;
            private BigNumber crtCoefficient;
            private ConnectionState crtValues;
            
            internal RsaCrtPrivateKey(RsaCrtPrivateKeySpec spec)
            {
                crtValues = new ConnectionState();
                crtValues.Primary = null;
                crtValues.Secondary = null;
                crtValues.Tertiary = null;
                modulus = spec.Modulus();
                crtValues.Primary = spec.PublicExponent();
                privateExponent = spec.DecryptExponent();
                primeP = spec.PrimeFactorP();
                primeQ = spec.PrimeFactorQ();
                crtValues.Secondary = spec.CrtExponentP();
                crtValues.Tertiary = spec.CrtExponentQ();
                crtCoefficient = spec.CrtCoefficient();
            }

            public BigNumber PrivateExponent() {
                object value = privateExponent;
                return (BigNumber)value;
            }

            public BigNumber PrimeP() {
                object value = primeP;
                return (BigNumber)value;
            }

            public BigNumber PrimeQ() {
                object value = primeQ;
                return value as BigNumber;
            }

            public BigNumber CrtExponentP() {
                object value = crtValues.Secondary;
                return (BigNumber)value;
            }

            public BigNumber CrtExponentQ() {
                object value = crtValues.Tertiary;
                return value as BigNumber;
            }

            public BigNumber CrtCoefficient() {
                object value = crtCoefficient;
                return (BigNumber)value;
            }

			public BigNumber PublicExponent() {
                object value = crtValues.Primary;
                return value as BigNumber;
            }

            public BigNumber Modulus() {
                object value = modulus;
                return value as BigNumber;
            }

            /// <summary>
            /// The inner codec writes a WriteTag(0) entry and eight INTEGERs: modulus, private
            /// exponent, public exponent, p, q, the CRT exponents for p and q, and the coefficient.
            /// The outer codec writes another WriteTag(0) entry and the algorithm identifier
            /// SEQUENCE, then wraps the inner bytes in an OCTET STRING (tag 4), the PKCS#8
            /// PrivateKeyInfo shape.
            /// </summary>
            public byte[] GetEncoded()
            {
                object codec = new DerCodec();
                ((DerCodec)codec).WriteOid("1.2.840.113549.1.1.1");
                (codec as DerCodec).WriteNullValue();
                object algorithmId = (codec as DerCodec).GetBytes();
                codec = new DerCodec();
                (codec as DerCodec).WriteTag(0);
                ((DerCodec)codec).WriteTaggedBytes(modulus.F(), 2);
                ((DerCodec)codec).WriteTaggedBytes(privateExponent.F(), 2);
                ((DerCodec)codec).WriteTaggedBytes(crtValues.Primary.F(), 2);
                ((DerCodec)codec).WriteTaggedBytes(primeP.F(), 2);
                (codec as DerCodec).WriteTaggedBytes(primeQ.F(), 2);
                ((DerCodec)codec).WriteTaggedBytes(crtValues.Secondary.F(), 2);
                (codec as DerCodec).WriteTaggedBytes(crtValues.Tertiary.F(), 2);
                ((DerCodec)codec).WriteTaggedBytes(crtCoefficient.F(), 2);
                (codec as DerCodec).BeginSequence();
                object keyBytes = ((DerCodec)codec).GetBytes();
                codec = new DerCodec();
                ((DerCodec)codec).WriteTag(0);
                ((DerCodec)codec).WriteTaggedBytes((byte[])algorithmId, 48);
                (codec as DerCodec).WriteTaggedBytes((byte[])keyBytes, 4);
                (codec as DerCodec).BeginSequence();
                System.Array encoded = ((DerCodec)codec).GetBytes();
                return (byte[])(object)encoded;
            }

			public override int GetHashCode() {
                int hash = base.GetHashCode();
                return hash;
            }

			/// <summary>
			/// Compares all eight numbers and stops at the first that differs. The last two checks
			/// call Equals directly on the other key's CRT exponent for q and its coefficient, so
			/// those values must be non-null.
			/// </summary>
			public override bool Equals(object obj)
            { 
                IKey other;
                bool isEqual = obj is IRsaCrtPrivateKey;
				if (!isEqual) {
                    isEqual = false;
                }else {
                    other = (IRsaCrtPrivateKey)obj;
                    isEqual = TrustMessage.ObjectsEqual<object, object>(((IRsaCrtPrivateKey)other).Modulus(), modulus, 'Τ', 'Ϭ') && TrustMessage.ObjectsEqual<object, object>(((IRsaCrtPrivateKey)other).PrivateExponent(), privateExponent, 'ǋ', 'ƃ') && TrustMessage.ObjectsEqual<object, object>(((IRsaCrtPrivateKey)other).PublicExponent(), crtValues.Primary, 't', '<') && TrustMessage.ObjectsEqual<object, object>(((IRsaCrtPrivateKey)other).PrimeP(), primeP, 'x', '0') && TrustMessage.ObjectsEqual<object, object>(((IRsaCrtPrivateKey)other).PrimeQ(), primeQ, 'Ȭ', 'ɤ') && TrustMessage.ObjectsEqual<object, object>(((IRsaCrtPrivateKey)other).CrtExponentP(), crtValues.Secondary, '̛', '͓') && ((IRsaCrtPrivateKey)other).CrtExponentQ().Equals(crtValues.Tertiary) && ((IRsaCrtPrivateKey)other).CrtCoefficient().Equals(crtCoefficient);
                }
                return isEqual;
            }
        }

		internal sealed class CertificateStoreInfo
		{
            internal ConnectionSettings Certificate;
            internal System.Security.Cryptography.X509Certificates.X509Store Store;
            internal string Name;
			internal CertificateStoreInfo() {}
		}
    }
}
