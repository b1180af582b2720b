/*
 * Builds elliptic curve public and private key objects from matching specs. CreatePublicKey takes
 * the domain parameters and point from an EcPublicKeySpec. CreatePrivateKey takes the parameters
 * and private value from an EcPrivateKeySpec. The public key encodes itself as a
 * SubjectPublicKeyInfo that names the curve by its OID. Two static helpers wrap an encoding lookup
 * and an issuer search.
 */
namespace SmtpOpsu
{
    using System;
    using System.Text;

    internal sealed class EcKeyFactory : PrivateKey
    {
        internal EcKeyFactory() : base(null)
        {
        }

        internal EcKeyFactory(string algorithm) : base(algorithm)
        {
        }

        /// <summary>
        /// A null argument, or any spec other than EcPublicKeySpec, throws a plain Exception before
        /// any key is made.
        /// </summary>
        public override IKeyHandle CreatePublicKey(IKeyParameters spec)
        {
            if (!(spec is EcPublicKeySpec))
            {
                throw new Exception("KeySpec must be an EC public key spec.");
            }
            return new EcPublicKey((EcPublicKeySpec)spec);
        }

        /// <summary>
        /// Only an EcPrivateKeySpec is accepted; its parameters and private value are read as
        /// stored in the spec.
        /// </summary>
        public override IPrivateKey CreatePrivateKey(IKeyParameters spec)
        {
            if (!(spec is EcPrivateKeySpec))
            {
                throw new Exception("KeySpec must be an EC public key spec.");
            }
            return new EcPrivateKey((EcPrivateKeySpec)spec);
        }

        /// <summary>
        /// name must be a string at run time because it is cast to string. An unknown encoding name
        /// makes Encoding.GetEncoding throw.
        /// </summary>
        internal static Encoding GetEncodingByName<T0>(T0 name, char key1, short key2) where T0 : class
        {
            return Encoding.GetEncoding((string)(object)name);
        }

        /// <summary>
        /// Both generic arguments are cast to string, so a non-string object throws
        /// InvalidCastException. Issuer is passed ahead of subject to the external FindCertIssuer
        /// call.
        /// </summary>
        internal static nint FindIssuerHandle<T0, T1>(nint store, T1 issuer, T0 subject, char key1, short key2) where T0 : class where T1 : class
        {
            return nsoftware.Sys.Internal.Public.CertLib.FindCertIssuer(store, (string)(object)issuer, (string)(object)subject);
        }

        private sealed class EcPublicKey : DsaParamsSet, IKeyHandle, IEncodableKey, IEcKeyData
        {
            private EcDomainParameters parameters;
            private EcPoint point;

            internal EcPublicKey(EcPublicKeySpec spec)
            {
                parameters = spec.Params();
                point = spec.PublicPoint();
            }

            public EcDomainParameters Params()
            {
                return parameters;
            }

            public EcPoint Point()
            {
                return point;
            }

            /// <summary>
            /// Writes the id-ecPublicKey OID 1.2.840.10045.2.1 followed by the named-curve OID.
            /// That pair becomes the algorithm identifier, which sits beside the point stored as a
            /// BIT STRING.
            /// </summary>
            public byte[] Encode()
            {
                Asn1Codec codec = new Asn1Codec();
                codec.WriteOid("1.2.840.10045.2.1");
                // The same curve id is passed both to the OID lookup and to the point encoding, so
                // the named curve and the encoded point come from one lookup.
                int curveId = EcKeyBase.GetCurveId(parameters);
                codec.WriteOid(EcCurveTable.GetOid(curveId));
                byte[] algorithmId = codec.GetEncodedBytes();

                codec = new Asn1Codec();
                // The identifier bytes are wrapped in SEQUENCE tag 48 here, because they were
                // written above without an enclosing tag.
                codec.WriteTaggedBytes(algorithmId, 48);
                codec.WriteTaggedBytes(EcKeyBase.EncodeUncompressedPoint(point.AffineX().ToByteArray(), point.AffineY().ToByteArray(), curveId), 3);
                codec.SetSequenceTag();
                return codec.GetEncodedBytes();
            }

            public override int GetHashCode()
            {
                return BlockCipherAlgorithm.MixHash<object>(parameters, 438, 'Ƒ') << 5 + BlockCipherAlgorithm.MixHash<object>(point, 85, 'r');
            }

            /// <summary>
            /// After the null and reference checks, the type values from GetTypeOf and ResolveType
            /// must match before the cast. Then parameters and point are compared.
            /// </summary>
            public override bool Equals(object obj)
            {
                // The global:: prefix is needed because the nested EcPrivateKey class would
                // otherwise hide the namespace-level EcPrivateKey that provides IsSameReference.
                if (global::SmtpOpsu.EcPrivateKey.IsSameReference<object, object>(null, obj, 'Þ', 246))
                {
                    return false;
                }
                if (global::SmtpOpsu.EcPrivateKey.IsSameReference<object, object>(this, obj, '˰', 728))
                {
                    return true;
                }
                if (StringInternPool.GetTypeOf<object>(obj, 965, 1016) != SignerInfos.ResolveType<object>(this, 'ȁ', 521))
                {
                    return false;
                }
                DsaParamsSet other = (DsaParamsSet)obj;
                return ValueFrame.ValuesEqual<object, object>(other.Params(), parameters, 885, 805) && other.Point().Equals(point);
            }
        }

        private sealed class EcPrivateKey : DsaPublicParams, IPrivateKey, IEncodableKey, IEcKeyData
        {
            private BigNum privateValue;
            private EcDomainParameters parameters;

            internal EcPrivateKey(EcPrivateKeySpec spec)
            {
                parameters = spec.DomainParams();
                privateValue = spec.PrivateValue();
            }

            public EcDomainParameters Params()
            {
                return parameters;
            }

            public BigNum PrivateValue()
            {
                return privateValue;
            }

            public byte[] Encode()
            {
                return null;
            }

            public override int GetHashCode()
            {
                return BlockCipherAlgorithm.MixHash<object>(parameters, 731, '˼') << 5 + BlockCipherAlgorithm.MixHash<object>(privateValue, 555, 'Ȍ');
            }

            /// <summary>
            /// Uses the same null, reference and type checks as the public key, then compares
            /// parameters and the private value.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (global::SmtpOpsu.EcPrivateKey.IsSameReference<object, object>(null, obj, 'Ċ', 290))
                {
                    return false;
                }
                if (global::SmtpOpsu.EcPrivateKey.IsSameReference<object, object>(this, obj, '͑', 889))
                {
                    return true;
                }
                if (StringInternPool.GetTypeOf<object>(obj, 415, 418) != SignerInfos.ResolveType<object>(this, 'y', 113))
                {
                    return false;
                }
                DsaPublicParams other = (DsaPublicParams)obj;
                return ValueFrame.ValuesEqual<object, object>(other.Params(), parameters, 872, 824) && other.PrivateValue().Equals(privateValue);
            }
        }
    }
}
