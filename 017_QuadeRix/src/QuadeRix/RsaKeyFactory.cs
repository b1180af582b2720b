/*
 * Turns RSA public, private and CRT private specifications into key objects with value-based
 * Equals and DER-style payloads. GeneratePrivate picks the CRT key when the spec carries the CRT
 * values, and the plain private key otherwise. The public payload places the modulus and exponent
 * in a BIT STRING after an algorithm identifier made of the RSA OID and a NULL. The CRT payload
 * lists all eight values inside a PrivateKeyInfo-style wrapper, while the plain private key
 * returns null from GetPayload.
 */
using System;

namespace QuadeRix {
	
	/// <summary>
	/// Implementation of RSA key encoding formats.
	/// </summary>
    internal sealed class RsaKeyFactory : KeyFactory
    {
        /// <summary>
        /// GetReader returns the modulus, and the public exponent is kept in exponentHolder.Server.
        /// </summary>
        private sealed class RsaPublicKey : IRsaPublicKeyParts, DsaNativeKey, IPayloadSource, IReaderSource
        {
            private BigIntegerValue modulus;
            private MelmeTro.IdocportOps.StartServer.ServerHolder exponentHolder;

            internal RsaPublicKey(RsaPublicKeySpec spec)
            {
                exponentHolder = new MelmeTro.IdocportOps.StartServer.ServerHolder();

                modulus = null;
                exponentHolder.Server = null;

                modulus = spec.GetModulus();
                exponentHolder.Server = spec.GetExponent();
            }

            public BigIntegerValue GetPublicExponent()
            {
                BigIntegerValue value = exponentHolder.Server;
                return value;
            }

            public BigIntegerValue GetReader()
            {
                BigIntegerValue value = modulus;
                return value;
            }

            public byte[] GetPayload()
            {
                BerCodec codec = new BerCodec();
                // Unlike DSA, the algorithm identifier carries a NULL where domain parameters
                // would go.
                codec.WriteObjectId(AlgorithmOids.RsaOid);
                codec.WriteNull();
                byte[] algorithmId = codec.GetEncodedBytes();
                codec = new BerCodec();

                // Writes the modulus and then the exponent, each as tag 2, the order of a PKCS#1
                // RSAPublicKey.
                codec.WriteBytesTagged(modulus.ToByteArray(), 2);
                codec.WriteBytesTagged(exponentHolder.Server.ToByteArray(), 2);
                codec.BeginSequence();

                byte[] keyBytes = codec.GetEncodedBytes();
                // One extra leading byte, set to zero below, serves as the BIT STRING unused-bits
                // count; the key bytes are placed from index 1.
                byte[] bitString = new byte[keyBytes.Length + 1];

                ArrayCopier2.o<Array, Array>(keyBytes, 0, bitString, 1, keyBytes.Length, 636, 'ș');

                bitString[0] = 0;
                codec = new BerCodec();
                codec.WriteBytesTagged(algorithmId, 48);
                codec.WriteBytesTagged(bitString, 3);
                codec.BeginSequence();

                return codec.GetEncodedBytes();
            }

            public override int GetHashCode()
            {
                int hash = base.GetHashCode();
                return hash;
            }

            /// <summary>
            /// Matches any IRsaPublicKeyParts with the same modulus (via GetReader) and public
            /// exponent. Null or other types give false.
            /// </summary>
            public override bool Equals(object obj)
            {
                bool equal;

                if (obj is IRsaPublicKeyParts)
                {
                    IRsaPublicKeyParts other = (IRsaPublicKeyParts)obj;
                    equal = ConnectionFacade5.ValuesEqual<object, object>(other.GetReader(), modulus, 603, 514) && ConnectionFacade5.ValuesEqual<object, object>(other.GetPublicExponent(), exponentHolder.Server, 312, 353);
                }
                else
                    equal = false;

                return equal;
            }
        }

        /// <summary>
        /// Holds only the modulus and the private exponent.
        /// </summary>
        private sealed class RsaPrivateKey : IRsaPrivateKeyParts, IKeyInfo, IPayloadSource, IReaderSource
        {
            private BigIntegerValue modulus = null;
            private BigIntegerValue privateExponent = null;

            internal RsaPrivateKey(RsaPrivateKeySpec spec)
            {
                modulus = spec.GetModulus();
                privateExponent = spec.GetPrivateExponent();
            }

            public BigIntegerValue GetPrivateExponent()
            {
                BigIntegerValue value = privateExponent;
                return value;
            }

            public BigIntegerValue GetReader()
            {
                BigIntegerValue value = modulus;
                return value;
            }

            public byte[] GetPayload()
            {
                // No encoding is built for this key type; callers receive null rather than bytes.
                return null;
            }

            public override int GetHashCode()
            {
                int hash = base.GetHashCode();
                return hash;
            }

            public override bool Equals(object obj)
            {
                bool equal;

                if (obj is IRsaPrivateKeyParts)
                {
                    IRsaPrivateKeyParts other = (IRsaPrivateKeyParts)obj;
                    equal = ConnectionFacade5.ValuesEqual<object, object>(other.GetReader(), modulus, 630, 559) && ConnectionFacade5.ValuesEqual<object, object>(other.GetPrivateExponent(), privateExponent, 295, 382);
                }
                else
                    equal = false;

                return equal;
            }
        }

        /// <summary>
        /// Field mapping: Source is the modulus, Target the private exponent, Buffer the public
        /// exponent, Cursor the first prime, prime2 the second prime, Marker and Anchor the CRT
        /// exponents, and Sentinel the coefficient. GetPayload and Equals depend on this mapping.
        /// </summary>
        private sealed class RsaPrivateCrtKey : IRsaPrivateCrtKeyParts, IRsaPrivateKeyParts, IKeyInfo, IPayloadSource, IReaderSource
        {
            private BigIntegerValue prime2;
            private MelmeTro.src.installLicense_rsb.LicenseFieldSet fields;

            internal RsaPrivateCrtKey(RsaPrivateCrtKeySpec spec)
            {
                fields = new MelmeTro.src.installLicense_rsb.LicenseFieldSet();

                fields.Source = null;
                fields.Target = null;
                fields.Buffer = null;
                fields.Cursor = null;

                prime2 = null;
                fields.Marker = null;
                fields.Anchor = null;
                fields.Sentinel = null;

                fields.Source = spec.GetModulus();
                // The cast matters. RsaPrivateCrtKeySpec hides GetPrivateExponent with a method
                // that returns Prime1, so through the base type this call yields the private
                // exponent, while the uncast call below yields the first prime.
                fields.Target = ((RsaPrivateKeySpec)spec).GetPrivateExponent();
                fields.Buffer = spec.GetPublicExponent();
                fields.Cursor = spec.GetPrivateExponent();
                prime2 = spec.GetPrime2();
                fields.Marker = spec.GetExponent1();
                fields.Anchor = spec.GetExponent2();
                fields.Sentinel = spec.GetCoefficient();
            }

            public BigIntegerValue GetPublicExponent()
            {
                BigIntegerValue value = fields.Buffer;
                return value;
            }

            public BigIntegerValue GetPrime1()
            {
                BigIntegerValue value = fields.Cursor;
                return value;
            }

            public BigIntegerValue GetPrime2()
            {
                BigIntegerValue value = prime2;
                return value;
            }

            public BigIntegerValue GetExponent1()
            {
                BigIntegerValue value = fields.Marker;
                return value;
            }

            public BigIntegerValue GetExponent2()
            {
                BigIntegerValue value = fields.Anchor;
                return value;
            }

            public BigIntegerValue GetCoefficient()
            {
                BigIntegerValue value = fields.Sentinel;
                return value;
            }

            public BigIntegerValue GetPrivateExponent()
            {
                BigIntegerValue value = fields.Target;
                return value;
            }

            public BigIntegerValue GetReader()
            {
                BigIntegerValue value = fields.Source;
                return value;
            }

            public byte[] GetPayload()
            {
                BerCodec codec = new BerCodec();
                codec.WriteObjectId(AlgorithmOids.RsaOid);
                codec.WriteNull();
                byte[] algorithmId = codec.GetEncodedBytes();
                codec = new BerCodec();

                // Writes version 0, then n, e, d, p, q, the two CRT exponents and the coefficient,
                // the PKCS#1 RSAPrivateKey order.
                codec.WriteInteger(0);
                codec.WriteBytesTagged(fields.Source.ToByteArray(), 2);
                codec.WriteBytesTagged(fields.Buffer.ToByteArray(), 2);
                codec.WriteBytesTagged(fields.Target.ToByteArray(), 2);
                codec.WriteBytesTagged(fields.Cursor.ToByteArray(), 2);
                codec.WriteBytesTagged(prime2.ToByteArray(), 2);
                codec.WriteBytesTagged(fields.Marker.ToByteArray(), 2);
                codec.WriteBytesTagged(fields.Anchor.ToByteArray(), 2);
                codec.WriteBytesTagged(fields.Sentinel.ToByteArray(), 2);
                codec.BeginSequence();

                byte[] keyBytes = codec.GetEncodedBytes();
                codec = new BerCodec();

                // Outer wrapper: version 0, the algorithm identifier, then the key bytes as tag 4
                // (OCTET STRING).
                codec.WriteInteger(0);
                codec.WriteBytesTagged(algorithmId, 48);
                codec.WriteBytesTagged(keyBytes, 4);
                codec.BeginSequence();

                return codec.GetEncodedBytes();
            }

            public override int GetHashCode()
            {
                int hash = base.GetHashCode();
                return hash;
            }

            /// <summary>
            /// Requires the other object to be a CRT key and compares all eight values in turn,
            /// stopping at the first mismatch; the last two comparisons call the other key's Equals
            /// directly.
            /// </summary>
            public override bool Equals(object obj)
            {
                bool equal;

                if (obj is IRsaPrivateCrtKeyParts)
                {
                    IRsaPrivateKeyParts other = (IRsaPrivateCrtKeyParts)obj;
                    equal = ConnectionFacade5.ValuesEqual<object, object>(((IRsaPrivateCrtKeyParts)other).GetReader(), fields.Source, 171, 242)
                    		&& ConnectionFacade5.ValuesEqual<object, object>(((IRsaPrivateCrtKeyParts)other).GetPublicExponent(), fields.Buffer, 221, 132)
							&& ConnectionFacade5.ValuesEqual<object, object>(((IRsaPrivateCrtKeyParts)other).GetPrivateExponent(), fields.Target, 718, 663)
                    		&& ConnectionFacade5.ValuesEqual<object, object>(((IRsaPrivateCrtKeyParts)other).GetPrime1(), fields.Cursor, 392, 465)
                    		&& ConnectionFacade5.ValuesEqual<object, object>(((IRsaPrivateCrtKeyParts)other).GetPrime2(), prime2, 255, 166)
                    		&& ConnectionFacade5.ValuesEqual<object, object>(((IRsaPrivateCrtKeyParts)other).GetExponent1(), fields.Marker, 830, 871)
                    		&& ((IRsaPrivateCrtKeyParts)other).GetExponent2().Equals(fields.Anchor) && ((IRsaPrivateCrtKeyParts)other).GetCoefficient().Equals(fields.Sentinel);
                }
                else
                    equal = false;

                return equal;
            }
        }

        internal RsaKeyFactory()
			: base(null)
		{
		}

		internal RsaKeyFactory(string provider)
			: base(provider)
		{
		}

		/// <summary>
		/// Rejects any spec other than RsaPublicKeySpec, null included, with a plain Exception.
		/// </summary>
		public override DsaNativeKey GeneratePublic(IKeyParameters spec)
		{
            if (!(spec is RsaPublicKeySpec))
                throw new Exception("KeySpec must be an RSA public key spec.");

            DsaNativeKey key = new RsaPublicKey((RsaPublicKeySpec)spec);
            return (DsaNativeKey)key;
		}

		public override IKeyInfo GeneratePrivate(IKeyParameters spec)
		{
			if (!(spec is RsaPrivateKeySpec))
				throw new Exception("KeySpec must be an RSA private key spec.");

            // RsaPrivateCrtKeySpec derives from RsaPrivateKeySpec, so it also passes the check
            // above. Testing for it before the plain branch is what routes CRT specs to
            // RsaPrivateCrtKey.
            if (spec is RsaPrivateCrtKeySpec)
                return new RsaPrivateCrtKey((RsaPrivateCrtKeySpec)spec);
			else
				return new RsaPrivateKey((RsaPrivateKeySpec)spec);
		}
	}
}
