/*
 * Turns DSA public and private key specifications into key objects that compare by value and
 * serialize to DER-style byte arrays. GeneratePublic and GeneratePrivate check the spec type
 * first. They then build a DsaPublicKey or DsaPrivateKey, each of which copies p, q and g into a
 * DsaParameters holder and keeps its own y or x. GetPayload runs several BerCodec passes in turn:
 * first the three parameters, then the algorithm identifier that wraps them, then the key value,
 * and last the outer structure.
 */
using System;

using MelmeTro.ScriptportOps;

namespace QuadeRix {
	
	/// <summary>
	/// Implementation of DSA key encoding formats.
	/// </summary>
	internal sealed class DsaKeyFactory : KeyFactory
	{
		/// <summary>
		/// The constructor is the only writer. Storage is uneven: p has its own field, q is kept in
		/// fields.g and g in fields.Y. The getters read back in that same mapping, so swapping or
		/// renaming those fields changes what GetQ and GetG return.
		/// </summary>
		private sealed class DsaParameters : IDsaParameters
		{
			private BigIntegerValue p;
            private WebStart.DsaParamFields fields;

			internal DsaParameters(BigIntegerValue p, BigIntegerValue q, BigIntegerValue g)
			{
				this.p = null;

                fields.g = null;
                fields.Y = null;

				this.p = p;
                fields.g = q;
                fields.Y = g;
			}

			public BigIntegerValue GetP()
			{
				BigIntegerValue value = p;
				return value;
			}

			public BigIntegerValue GetQ()
			{
                BigIntegerValue value = fields.g;
				return value;
			}

			public BigIntegerValue GetG()
			{
                BigIntegerValue value = fields.Y;
                return value;
			}
		}

		/// <summary>
		/// Keeps y in yHolder.Server and the domain values in a DsaParameters built from the spec's
		/// p, q and g.
		/// </summary>
		private sealed class DsaPublicKey : IDsaPublicKeyParts, IDsaKey, DsaNativeKey, IPayloadSource
		{
			private IDsaParameters parameters;
            private MelmeTro.IdocportOps.StartServer.ServerHolder yHolder;

			internal DsaPublicKey(DsaPublicKeySpec spec)
			{
                yHolder = new MelmeTro.IdocportOps.StartServer.ServerHolder();

                yHolder.Server = null;
				parameters = null;

                yHolder.Server = spec.GetY();
                parameters = new DsaParameters(spec.GetP(), spec.GetQ(), spec.GetG());
			}

			public BigIntegerValue GetY()
			{
                BigIntegerValue value = yHolder.Server;
				return value;
			}

			public IDsaParameters GetParameters()
			{
				IDsaParameters value = parameters;
				return value;
			}

			public byte[] GetPayload()
			{
				BerCodec codec = new BerCodec();

				// Each parameter is written as tag 2 (INTEGER) in the order p, q, g.
				codec.WriteBytesTagged(parameters.GetP().ToByteArray(), 2);
				codec.WriteBytesTagged(parameters.GetQ().ToByteArray(), 2);
				codec.WriteBytesTagged(parameters.GetG().ToByteArray(), 2);

				byte[] parameterBytes = codec.GetEncodedBytes();
				codec = new BerCodec();

                // The algorithm identifier is the DSA OID followed by the parameter bytes wrapped
                // in tag 48 (SEQUENCE).
                codec.WriteObjectId(AlgorithmOids.DsaOid);
				codec.WriteBytesTagged(parameterBytes, 48);
				byte[] algorithmId = codec.GetEncodedBytes();
				codec = new BerCodec();

                codec.WriteBytesTagged(yHolder.Server.ToByteArray(), 2);

				byte[] keyBytes = codec.GetEncodedBytes();
				// BIT STRING contents begin with an unused-bits byte, so this buffer is one byte
				// longer than the encoded y, and the copy places keyBytes from index 1. Example: a
				// 130-byte encoded y gives a 131-byte bitString.
				byte[] bitString = new byte[keyBytes.Length + 1];

				ArrayCopier2.o<Array, Array>(keyBytes, 0, bitString, 1, keyBytes.Length, 575, 'ɚ');

				keyBytes[0] = 0;
				codec = new BerCodec();

				// The outer contents are the algorithm identifier as tag 48 and the key as tag 3
				// (BIT STRING), the layout of an X.509 SubjectPublicKeyInfo.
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
			/// Accepts any IDsaPublicKeyParts, not only this class, and compares p, q, g and then
			/// y, stopping at the first mismatch. A null or non-DSA object gives false because the
			/// is test fails.
			/// </summary>
			public override bool Equals(object obj)
			{
				bool equal;

				if (obj is IDsaPublicKeyParts)
				{
					IDsaPublicKeyParts other = (IDsaPublicKeyParts)obj;
					IDsaParameters otherParameters = other.GetParameters();
					equal = ConnectionFacade5.ValuesEqual<object, object>(otherParameters.GetP(), parameters.GetP(), 192, 153)
                    		&& ConnectionFacade5.ValuesEqual<object, object>(otherParameters.GetQ(), parameters.GetQ(), 182, 239)
                    		&& ConnectionFacade5.ValuesEqual<object, object>(otherParameters.GetG(), parameters.GetG(), 907, 978)
							&& other.GetY().Equals(yHolder.Server);
				}
				else
					equal = false;

				return equal;
			}
		}

		private sealed class DsaPrivateKey : IDsaPrivateKeyParts, IDsaKey, IKeyInfo, IPayloadSource
		{
			private IDsaParameters parameters;
            private MelmeTro.IdocportOps.StartServer.ServerHolder xHolder;

			internal DsaPrivateKey(DsaPrivateKeySpec spec)
			{
                xHolder = new MelmeTro.IdocportOps.StartServer.ServerHolder();

                xHolder.Server = null;
				this.parameters = null;

                xHolder.Server = spec.GetX();
				this.parameters = new DsaParameters(spec.GetP(), spec.GetQ(), spec.GetG());
			}

			public BigIntegerValue GetX()
			{
                BigIntegerValue value = xHolder.Server;
				return value;
			}

			public IDsaParameters GetParameters()
			{
				IDsaParameters value = this.parameters;
				return value;
			}

			/// <summary>
			/// The parameter and algorithm-identifier steps match the public key. The difference is
			/// the final wrapping: version integer 0, then the algorithm identifier, then the
			/// encoded x inside tag 4 (OCTET STRING), the PKCS#8 PrivateKeyInfo layout.
			/// </summary>
			public byte[] GetPayload()
			{
				BerCodec codec = new BerCodec();
				codec.WriteBytesTagged(this.parameters.GetP().ToByteArray(), 2);
				codec.WriteBytesTagged(this.parameters.GetQ().ToByteArray(), 2);
				codec.WriteBytesTagged(this.parameters.GetG().ToByteArray(), 2);

				byte[] parameterBytes = codec.GetEncodedBytes();
				codec = new BerCodec();
                codec.WriteObjectId(AlgorithmOids.DsaOid);
				codec.WriteBytesTagged(parameterBytes, 48);

				byte[] algorithmId = codec.GetEncodedBytes();
				codec = new BerCodec();
				codec.WriteBytesTagged(xHolder.Server.ToByteArray(), 2);

				byte[] keyBytes = codec.GetEncodedBytes();
				codec = new BerCodec();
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
			/// Works like the public key's Equals, but requires IDsaPrivateKeyParts and compares x
			/// last.
			/// </summary>
			public override bool Equals(object obj)
			{
				bool equal;

				if (obj is IDsaPrivateKeyParts)
				{
					IPayloadSource other = (IDsaPrivateKeyParts)obj;
					IDsaParameters otherParameters = ((IDsaPrivateKeyParts)other).GetParameters();
					equal = ConnectionFacade5.ValuesEqual<object, object>(otherParameters.GetP(), this.parameters.GetP(), 651, 722)
                    		&& ConnectionFacade5.ValuesEqual<object, object>(otherParameters.GetQ(), this.parameters.GetQ(), 168, 241)
                    		&& ConnectionFacade5.ValuesEqual<object, object>(otherParameters.GetG(), this.parameters.GetG(), 71, 30)
                    		&& ((IDsaPrivateKeyParts)other).GetX().Equals(xHolder.Server);
				}
				else
					equal = false;

				return equal;
			}
		}

		/// <summary>
		/// Passes null to the base, so Algorithm stays null.
		/// </summary>
		internal DsaKeyFactory()
			: base(null)
		{
		}

		internal DsaKeyFactory(string provider)
			: base(provider)
		{
		}

		/// <summary>
		/// Any spec other than DsaPublicKeySpec, null included, is rejected with a plain Exception.
		/// The as cast cannot yield null, since DsaPublicKey implements DsaNativeKey.
		/// </summary>
		public override DsaNativeKey GeneratePublic(IKeyParameters spec)
		{
            if (!(spec is DsaPublicKeySpec))
                throw new Exception("KeySpec must be a DSA public key spec.");

            IPayloadSource key = new DsaPublicKey((DsaPublicKeySpec)spec);
            return key as DsaNativeKey;
		}

		public override IKeyInfo GeneratePrivate(IKeyParameters spec)
		{
			if (!(spec is DsaPrivateKeySpec))
				throw new Exception("KeySpec must be a DSA private key spec.");

            return new DsaPrivateKey((DsaPrivateKeySpec)spec);
		}
	}
}
