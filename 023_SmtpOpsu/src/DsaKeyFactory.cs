/*
 * Builds DSA public and private key objects from key specs and turns them into DER bytes.
 * CreatePublicKey takes a DsaKeySpec and CreatePrivateKey takes an EcKeySpec. Each reads the key
 * value from FirstValue, and the domain values P, Q and G from SecondValue through FourthValue,
 * into a nested DsaDomainParameters. The nested key classes encode themselves in the X.509
 * SubjectPublicKeyInfo and PKCS #8 PrivateKeyInfo layouts. They count as equal when their domain
 * parameters and key value match.
 */
namespace SmtpOpsu
{
    using System;

    internal sealed class DsaKeyFactory : PrivateKey
    {
        internal DsaKeyFactory() : base(null)
        {
        }

        internal DsaKeyFactory(string algorithm) : base(algorithm)
        {
        }

        /// <summary>
        /// Any argument that is not a DsaKeySpec, null included, fails the is test and throws a
        /// plain Exception before any key object is made.
        /// </summary>
        public override IKeyHandle CreatePublicKey(IKeyParameters spec)
        {
            if (!(spec is DsaKeySpec))
            {
                throw new Exception("KeySpec must be a DSA public key spec.");
            }
            return new DsaPublicKey((DsaKeySpec)spec);
        }

        /// <summary>
        /// Only an EcKeySpec passes. Its first value becomes the private value and the next three
        /// become the domain parameters, in the same order the public key path uses.
        /// </summary>
        public override IPrivateKey CreatePrivateKey(IKeyParameters spec)
        {
            if (!(spec is EcKeySpec))
            {
                throw new Exception("KeySpec must be a DSA public key spec.");
            }
            return new DsaPrivateKey((EcKeySpec)spec);
        }

        /// <summary>
        /// Returns the upper-case form of value under the current culture; key1 and key2 do not
        /// affect the result.
        /// </summary>
        internal static char NormalizeChar(char value, char key1, int key2)
        {
            return char.ToUpper(value);
        }

        /// <summary>
        /// Holder for the DSA domain values: prime P, subprime Q and generator G. They are set once
        /// in the constructor and handed out unchanged by the three accessors.
        /// </summary>
        private sealed class DsaDomainParameters : CertificateInfo
        {
            private BigNum prime;
            private BigNum subprime;
            private BigNum generator;

            internal DsaDomainParameters(BigNum p, BigNum q, BigNum g)
            {
                prime = p;
                subprime = q;
                generator = g;
            }

            public BigNum P()
            {
                return prime;
            }

            public BigNum Q()
            {
                return subprime;
            }

            public BigNum G()
            {
                return generator;
            }
        }

        private sealed class DsaPublicKey : DsaPublicKeyInfo, DsaKeyInfo, IKeyHandle, IEncodableKey
        {
            private BigNum publicValue;
            private CertificateInfo domainParameters;

            /// <summary>
            /// FirstValue is the public value; SecondValue, ThirdValue and FourthValue fill P, Q
            /// and G in that order.
            /// </summary>
            internal DsaPublicKey(DsaKeySpec spec)
            {
                publicValue = spec.FirstValue();
                domainParameters = new DsaDomainParameters(spec.SecondValue(), spec.ThirdValue(), spec.FourthValue());
            }

            public BigNum PublicValue()
            {
                return publicValue;
            }

            public CertificateInfo DomainParameters()
            {
                return domainParameters;
            }

            /// <summary>
            /// Builds the structure from the inside out: the parameter INTEGERs, then the algorithm
            /// identifier, then the key bits, then the outer body. The tags are ASN.1 numbers: 2 is
            /// INTEGER, 3 is BIT STRING and 48 (0x30) is SEQUENCE.
            /// </summary>
            public byte[] Encode()
            {
                Asn1Codec codec = new Asn1Codec();
                // P, Q and G are written in this order because the Dss-Parms SEQUENCE lists p, q,
                // g.
                codec.WriteTaggedBytes(domainParameters.P().ToByteArray(), 2);
                codec.WriteTaggedBytes(domainParameters.Q().ToByteArray(), 2);
                codec.WriteTaggedBytes(domainParameters.G().ToByteArray(), 2);
                byte[] parameters = codec.GetEncodedBytes();

                codec = new Asn1Codec();
                // 1.2.840.10040.4.1 is the standard id-dsa object identifier. The parameter
                // SEQUENCE follows it inside the same identifier body.
                codec.WriteOid("1.2.840.10040.4.1");
                codec.WriteTaggedBytes(parameters, 48);
                byte[] algorithmId = codec.GetEncodedBytes();

                codec = new Asn1Codec();
                // The public value is DER-encoded as an INTEGER first, and that encoding then
                // becomes the content of the BIT STRING.
                codec.WriteTaggedBytes(publicValue.ToByteArray(), 2);
                byte[] encodedKey = codec.GetEncodedBytes();

                // One extra byte is reserved at the front for the BIT STRING's count of unused
                // trailing bits.
                byte[] bitString = new byte[encodedKey.Length + 1];
                ElGamalParameters.b<Array, Array>(encodedKey, 0, bitString, 1, encodedKey.Length, 183, 'Ö');
                // The count is zero because the encoded key always fills whole bytes.
                bitString[0] = 0;

                codec = new Asn1Codec();
                codec.WriteTaggedBytes(algorithmId, 48);
                codec.WriteTaggedBytes(bitString, 3);
                codec.SetSequenceTag();
                return codec.GetEncodedBytes();
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            /// <summary>
            /// Accepts any DsaPublicKeyInfo, not only this class. P, Q and G are compared first and
            /// the public value last; null or another type returns false.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is DsaPublicKeyInfo))
                {
                    return false;
                }
                DsaPublicKeyInfo other = (DsaPublicKeyInfo)obj;
                CertificateInfo otherParameters = other.DomainParameters();
                return ValueFrame.ValuesEqual<object, object>(otherParameters.P(), domainParameters.P(), 436, 484)
                    && ValueFrame.ValuesEqual<object, object>(otherParameters.Q(), domainParameters.Q(), 723, 643)
                    && ValueFrame.ValuesEqual<object, object>(otherParameters.G(), domainParameters.G(), 66, 18)
                    && other.PublicValue().Equals(publicValue);
            }
        }

        private sealed class DsaPrivateKey : DsaKeyContainer, DsaKeyInfo, IPrivateKey, IEncodableKey
        {
            private CertificateInfo domainParameters;
            private BigNum privateValue;

            /// <summary>
            /// Mirrors the public key constructor: FirstValue is the private value, followed by P,
            /// Q and G.
            /// </summary>
            internal DsaPrivateKey(EcKeySpec spec)
            {
                privateValue = spec.FirstValue();
                domainParameters = new DsaDomainParameters(spec.SecondValue(), spec.ThirdValue(), spec.FourthValue());
            }

            public BigNum PrivateValue()
            {
                return privateValue;
            }

            public CertificateInfo DomainParameters()
            {
                return domainParameters;
            }

            /// <summary>
            /// Uses the same parameter and algorithm identifier steps as the public key. The
            /// difference is that the private INTEGER goes into an OCTET STRING (tag 4), placed
            /// after a version INTEGER of 0.
            /// </summary>
            public byte[] Encode()
            {
                Asn1Codec codec = new Asn1Codec();
                codec.WriteTaggedBytes(domainParameters.P().ToByteArray(), 2);
                codec.WriteTaggedBytes(domainParameters.Q().ToByteArray(), 2);
                codec.WriteTaggedBytes(domainParameters.G().ToByteArray(), 2);
                byte[] parameters = codec.GetEncodedBytes();

                codec = new Asn1Codec();
                codec.WriteOid("1.2.840.10040.4.1");
                codec.WriteTaggedBytes(parameters, 48);
                byte[] algorithmId = codec.GetEncodedBytes();

                codec = new Asn1Codec();
                codec.WriteTaggedBytes(privateValue.ToByteArray(), 2);
                byte[] encodedKey = codec.GetEncodedBytes();

                codec = new Asn1Codec();
                // Version 0 has to come first, ahead of the algorithm identifier, as the
                // PrivateKeyInfo layout requires.
                codec.WriteInteger(0);
                codec.WriteTaggedBytes(algorithmId, 48);
                codec.WriteTaggedBytes(encodedKey, 4);
                codec.SetSequenceTag();
                return codec.GetEncodedBytes();
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            /// <summary>
            /// Matches any DsaKeyContainer whose P, Q, G and private value are equal; null fails
            /// the type test and returns false.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is DsaKeyContainer))
                {
                    return false;
                }
                DsaKeyContainer other = (DsaKeyContainer)obj;
                CertificateInfo otherParameters = other.DomainParameters();
                return ValueFrame.ValuesEqual<object, object>(otherParameters.P(), domainParameters.P(), 503, 423)
                    && ValueFrame.ValuesEqual<object, object>(otherParameters.Q(), domainParameters.Q(), 498, 418)
                    && ValueFrame.ValuesEqual<object, object>(otherParameters.G(), domainParameters.G(), 909, 989)
                    && other.PrivateValue().Equals(privateValue);
            }
        }
    }
}
