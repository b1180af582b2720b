/*
 * Turns RSA key specs into key objects. GeneratePublic takes only RsaPublicKeySpec.
 * GeneratePrivate takes any RsaPrivateKeySpec, building the CRT key class for the
 * RsaPrivateCrtKeySpec subclass and the plain private key class otherwise. Public and CRT keys
 * encode themselves as ASN.1 structures under the RSA encryption algorithm identifier, built over
 * BerReader passes. Equality compares the number fields, mostly through
 * SequenceCodec.CompareValues.
 */
using System;

namespace HttpOpsl
{
	internal sealed class RsaKeyFactory : KeyFactory
	{
		private sealed class RsaPublicKey : IRsaPublicKey, IPublicKey, IKey, IEncodable
		{
			private XxteaCore.RoundState exponent;
			private BigNumber modulus;

			internal RsaPublicKey(RsaPublicKeySpec a)
			{
				exponent = new XxteaCore.RoundState();
				modulus = null;
				exponent.RoundKeys = null;
				modulus = a.GetModulus();
				exponent.RoundKeys = a.GetExponent();
			}

			public BigNumber GetExponent()
			{
				return exponent.RoundKeys;
			}

			public BigNumber GetModulus()
			{
				return modulus;
			}

			/// <summary>
			/// The first pass writes the algorithm identifier, an OID followed by NULL. The second
			/// writes modulus and exponent as INTEGERs. The outer writer then holds the identifier
			/// as a SEQUENCE (tag 48) and the key bytes as a BIT STRING (tag 3).
			/// </summary>
			public byte[] GetEncoded()
			{
				var writer = new BerReader();
				writer.WriteOid("1.2.840.113549.1.1.1");
				writer.WriteNull();
				var b = writer.GetEncodedBytes();
				writer = new BerReader();
				writer.WriteTaggedBytes(modulus.d(), 2);
				writer.WriteTaggedBytes(exponent.RoundKeys.d(), 2);
				writer.WriteSequenceStart();
				var d = writer.GetEncodedBytes();
				// The one extra leading byte, set to 0, is the BIT STRING count of unused bits. A
				// 270-byte key sequence becomes 271 bytes.
				var e = new byte[((byte[])d).Length + 1];
				CertificateUtilities.o(d, 0, e, 1, (d as byte[]).Length, 699, '\u02B2');
				(e as byte[])[0] = 0;
				writer = new BerReader();
				writer.WriteTaggedBytes(b as byte[], 48);
				writer.WriteTaggedBytes(e as byte[], 3);
				writer.WriteSequenceStart();
				var f = (writer).GetEncodedBytes();
				return f as byte[];
			}

			public override int GetHashCode()
			{
				int rv = base.GetHashCode();
				return rv;
			}

			/// <summary>
			/// Matches any IRsaPublicKey whose modulus and exponent both agree, so a key of another
			/// class can compare equal.
			/// </summary>
			public override bool Equals(object d)
			{
				if (!(d is IRsaPublicKey))
				{
					return false;
				}
				var spec = (IRsaPublicKey)d;
				bool rv = SequenceCodec.CompareValues(spec.GetModulus(), this.modulus, 916, 971) && SequenceCodec.CompareValues(((object)spec as IRsaPublicKey).GetExponent(), this.exponent.RoundKeys, 599, 520);
				return rv;
			}
		}

		private sealed class RsaPrivateKey : IPrivateKeyParameters, IPrivateKey, IKey, IEncodable
		{
			private BigNumber modulus;
			private XxteaCore.RoundState exponent;

			internal RsaPrivateKey(RsaPrivateKeySpec b)
			{
				exponent = new XxteaCore.RoundState();
				modulus = null;
				exponent.RoundKeys = null;
				modulus = b.GetModulus();
				exponent.RoundKeys = b.GetPublicExponent();
			}

			public BigNumber GetExponent()
			{
				return exponent.RoundKeys;
			}

			public BigNumber GetModulus()
			{
				return modulus;
			}

			public BigNumber GetPrivateExponent()
			{
				return GetExponent();
			}

			public byte[] GetEncoded()
			{
				return null;
			}

			public override int GetHashCode()
			{
				int rv = base.GetHashCode();
				return rv;
			}

			public override bool Equals(object d)
			{
				if (!(d is IPrivateKeyParameters))
				{
					return false;
				}
				var spec = (IPrivateKeyParameters)d;
				bool rv = SequenceCodec.CompareValues((spec as IPrivateKeyParameters).GetModulus(), modulus, 866, 829) && SequenceCodec.CompareValues(((IPrivateKeyParameters)spec).GetExponent(), exponent.RoundKeys, 682, 757);
				return rv;
			}
		}

		private sealed class RsaPrivateCrtKey : IRsaPrivateCrtKey, IPrivateKeyParameters, IPrivateKey, IKey, IEncodable
		{
			private CapiStoreHandler.RsaComponents components;
			private BigNumber modulus;
			private BigNumber publicExponent;
			private BigNumber primeExponentP;
			private BigNumber crtCoefficient;

			internal RsaPrivateCrtKey(RsaPrivateCrtKeySpec a)
			{
				components = new CapiStoreHandler.RsaComponents();
				modulus = null;
				publicExponent = null;
				components.f = null;
				components.M = null;
				components.y = null;
				primeExponentP = null;
				components.c = null;
				crtCoefficient = null;
				modulus = a.GetModulus();
				// The cast selects the base GetPublicExponent, which returns the pubexp passed to
				// the base constructor. Without the cast, the call would bind to the new method in
				// RsaPrivateCrtKeySpec, which returns a different field, as the uncast call below
				// does.
				publicExponent = ((RsaPrivateKeySpec)a).GetPublicExponent();
				components.f = a.GetPrivateExponent();
				components.M = a.GetPrimeP();
				components.y = a.GetPrimeQ();
				primeExponentP = a.GetPublicExponent();
				components.c = a.GetPrimeExponentQ();
				crtCoefficient = a.GetCrtCoefficient();
			}

			public BigNumber GetPrivateExponent()
			{
				return components.f;
			}

			public BigNumber GetPrimeP()
			{
				return components.M;
			}

			public BigNumber GetPrimeQ()
			{
				return components.y;
			}

			public BigNumber GetPrimeExponentP()
			{
				return primeExponentP;
			}

			public BigNumber GetPrimeExponentQ()
			{
				return components.c;
			}

			public BigNumber GetCrtCoefficient()
			{
				return crtCoefficient;
			}

			public BigNumber GetPublicExponent()
			{
				return publicExponent;
			}

			public BigNumber GetModulus()
			{
				return modulus;
			}

			/// <summary>
			/// Builds an inner SEQUENCE of version 0 and eight INTEGERs in the order written. It
			/// then builds an outer SEQUENCE of version 0, the algorithm identifier SEQUENCE, and
			/// the inner bytes as an OCTET STRING (tag 4). Reordering these writes changes the
			/// encoding.
			/// </summary>
			public byte[] GetEncoded()
			{
				var writer = new BerReader();
				writer.WriteOid("1.2.840.113549.1.1.1");
				writer.WriteNull();
				var b = writer.GetEncodedBytes();
				writer = new BerReader();
				writer.WriteInteger(0);
				writer.WriteTaggedBytes(modulus.d(), 2);
				writer.WriteTaggedBytes(publicExponent.d(), 2);
				writer.WriteTaggedBytes(components.f.d(), 2);
				writer.WriteTaggedBytes(components.M.d(), 2);
				writer.WriteTaggedBytes(components.y.d(), 2);
				writer.WriteTaggedBytes(primeExponentP.d(), 2);
				writer.WriteTaggedBytes(components.c.d(), 2);
				writer.WriteTaggedBytes(crtCoefficient.d(), 2);
				writer.WriteSequenceStart();
				var c = (writer).GetEncodedBytes();
				writer = new BerReader();
				writer.WriteInteger(0);
				writer.WriteTaggedBytes(b as byte[], 48);
				writer.WriteTaggedBytes(c as byte[], 4);
				writer.WriteSequenceStart();
				var d = writer.GetEncodedBytes();
				return (byte[])d;
			}

			public override int GetHashCode()
			{
				int rv = base.GetHashCode();
				return rv;
			}

			/// <summary>
			/// Needs all eight values to match against any IRsaPrivateCrtKey. The first six go
			/// through CompareValues. The last two call Equals on the other key's values, which
			/// throws NullReferenceException if either of them is null.
			/// </summary>
			public override bool Equals(object b)
			{
				if (!(b is IRsaPrivateCrtKey))
				{
					return false;
				}
				var spec = (IRsaPrivateCrtKey)b;
				bool rv = SequenceCodec.CompareValues(((IRsaPrivateCrtKey)(object)spec).GetModulus(), modulus, 626, 557) &&
					SequenceCodec.CompareValues(((IRsaPrivateCrtKey)(object)spec).GetPrivateExponent(), components.f, 610, 573) &&
					SequenceCodec.CompareValues(((IRsaPrivateCrtKey)(object)spec).GetPublicExponent(), publicExponent, 662, 713) &&
					SequenceCodec.CompareValues(((IRsaPrivateCrtKey)(object)spec).GetPrimeP(), components.M, 696, 743) &&
					SequenceCodec.CompareValues(((IRsaPrivateCrtKey)(object)spec).GetPrimeQ(), components.y, 854, 777) &&
					SequenceCodec.CompareValues(((IRsaPrivateCrtKey)(object)spec).GetPrimeExponentP(), primeExponentP, 387, 476) && ((IRsaPrivateCrtKey)b).GetPrimeExponentQ().Equals(components.c) &&
					((IRsaPrivateCrtKey)b).GetCrtCoefficient().Equals(crtCoefficient);
				return rv;
			}
		}

		internal RsaKeyFactory() : base(null)
		{
		}

		internal RsaKeyFactory(string atrs) : base(atrs)
		{
		}

		public override IPublicKey GeneratePublic(IKeyParameters a)
		{
			if (!(a is RsaPublicKeySpec))
			{
				throw new System.Exception("KeySpec must be an RSA public key spec.");
			}
			return new RsaKeyFactory.RsaPublicKey((RsaPublicKeySpec)(object)a);
		}

		/// <summary>
		/// RsaPrivateCrtKeySpec derives from RsaPrivateKeySpec, so both pass the first test. The
		/// second test sends CRT specs to RsaPrivateCrtKey, and every other spec gets
		/// RsaPrivateKey.
		/// </summary>
		public override IPrivateKey GeneratePrivate(IKeyParameters a)
		{
			if (!(a is RsaPrivateKeySpec)) throw new System.Exception("KeySpec must be an RSA public key spec.");
			return a is RsaPrivateCrtKeySpec ? (IPrivateKey)(new RsaKeyFactory.RsaPrivateCrtKey((RsaPrivateCrtKeySpec)(object)a)) : (IPrivateKey)(new RsaKeyFactory.RsaPrivateKey((RsaPrivateKeySpec)(object)a));
		}
	}
}
