/*
 * Builds RSA key objects from key specs. CreatePublicKey needs an RsaPublicKeySpec.
 * CreatePrivateKey returns a CRT key for an RsaCrtKeySpec and a two-value key for any other
 * RsaKeySpec, and throws for other types. The public and CRT keys serialize themselves to DER
 * through Asn1Codec, placing their integers under the rsaEncryption algorithm identifier. All
 * three key classes compare equal by value, not by reference.
 */
using System;

namespace SmtpOpsu
{
	internal sealed class RsaKeyFactory : PrivateKey
	{
		internal static int[] lookupTable;

		internal RsaKeyFactory() : base(null)
		{
		}

		internal RsaKeyFactory(string provider) : base(provider)
		{
		}

		public override IKeyHandle CreatePublicKey(IKeyParameters spec)
		{
			if (!(spec is RsaPublicKeySpec))
			{
				throw new Exception("KeySpec must be an RSA public key spec.");
			}
			return new RsaKeyFactory.RsaPublicKeyImpl((RsaPublicKeySpec)spec) as IKeyHandle;
		}

		public override IPrivateKey CreatePrivateKey(IKeyParameters spec)
		{
			if (!(spec is RsaKeySpec))
			{
				throw new Exception("KeySpec must be an RSA public key spec.");
			}
			// RsaCrtKeySpec derives from RsaKeySpec and so passed the check above. It must be
			// split off here, or the two-value key would drop its six extra values.
			if (!(spec is RsaCrtKeySpec))
			{
				return new RsaKeyFactory.RsaPrivateSpecKey((RsaKeySpec)spec);
			}
			return new RsaKeyFactory.RsaPrivateCrtKeyImpl((RsaCrtKeySpec)spec);
		}

		private sealed class RsaPublicKeyImpl : EcParamsSet, IKeyHandle, IEncodableKey, AsymmetricKeyInfo
		{
			internal RsaPublicKeyImpl(RsaPublicKeySpec spec)
			{
				this.values = new RsaKeySpec.PrimePair
				{
					firstPart = null,
					secondPart = null
				};
				this.values.firstPart = spec.Modulus();
				this.values.secondPart = spec.Exponent();
			}

			public BigNum PublicExponent()
			{
				return this.values.secondPart as BigNum;
			}

			public BigNum FirstPart()
			{
				return this.values.firstPart as BigNum;
			}

			/// <summary>
			/// Matches the X.509 SubjectPublicKeyInfo layout: a SEQUENCE of the algorithm
			/// identifier (tag 48) and a BIT STRING (tag 3). The BIT STRING holds a SEQUENCE of the
			/// modulus, then the exponent, each as an INTEGER (tag 2).
			/// </summary>
			public byte[] Encode()
			{
				Asn1Codec ag = new Asn1Codec();
				ag.WriteOid("1.2.840.113549.1.1.1");
				ag.WriteNull();
				byte[] algorithmId = ag.GetEncodedBytes();
				ag = new Asn1Codec();
				ag.WriteTaggedBytes(this.values.firstPart.ToByteArray(), 2);
				ag.WriteTaggedBytes(this.values.secondPart.ToByteArray(), 2);
				ag.SetSequenceTag();
				byte[] array = ag.GetEncodedBytes();
				// The leading zero byte is the BIT STRING's unused-bits count, which must come
				// before the key bytes.
				byte[] array2 = new byte[(array as byte[]).Length + 1];
				Array.Copy(array, 0, array2, 1, array.Length);
				array2[0] = 0;
				ag = new Asn1Codec();
				ag.WriteTaggedBytes(algorithmId, 48);
				ag.WriteTaggedBytes(array2 as byte[], 3);
				ag.SetSequenceTag();
				return ag.GetEncodedBytes();
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			/// <summary>
			/// Accepts any EcParamsSet, so a different implementation with the same first part and
			/// public exponent compares equal; anything else, including null, gives false.
			/// </summary>
			public override bool Equals(object other)
			{
				EcParamsSet xi = other as EcParamsSet;
				return xi != null && ValueFrame.ValuesEqual<object, object>(xi.FirstPart(), this.values.firstPart, 965, 917) && ValueFrame.ValuesEqual<object, object>(xi.PublicExponent(), this.values.secondPart, 373, 293);
			}

			private RsaKeySpec.PrimePair values;
		}

		private sealed class RsaPrivateSpecKey : EcPublicParams, IPrivateKey, IEncodableKey, AsymmetricKeyInfo
		{
			/// <summary>
			/// Keeps only the spec's first and second values; for a plain RsaKeySpec these are the
			/// constructor's modulus and exponent.
			/// </summary>
			internal RsaPrivateSpecKey(RsaKeySpec spec)
			{
				this.first = spec.FirstValue();
				this.second = spec.SecondValue();
			}

			public BigNum SecondPart()
			{
				return this.second as BigNum;
			}

			public BigNum FirstPart()
			{
				return this.first as BigNum;
			}

			public byte[] Encode()
			{
				return null as byte[];
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			/// <summary>
			/// RsaPrivateCrtKeyImpl also implements EcPublicParams, so a CRT key with the same
			/// first and second parts passes this test too.
			/// </summary>
			public override bool Equals(object other)
			{
				AsymmetricKeyInfo xr = other as EcPublicParams;
				return xr != null && ValueFrame.ValuesEqual<object, object>((xr as EcPublicParams).FirstPart(), this.first, 497, 417) && ValueFrame.ValuesEqual<object, object>((xr as EcPublicParams).SecondPart(), this.second, 5, 85);
			}

			private BigNum first = null;

			private BigNum second = null;
		}

		private sealed class RsaPrivateCrtKeyImpl : IRsaPrivateCrtParams, EcPublicParams, IPrivateKey, IEncodableKey, AsymmetricKeyInfo
		{
			/// <summary>
			/// The RsaKeySpec cast matters: RsaCrtKeySpec hides FirstValue, so the uncast call
			/// returns the fourth constructor argument (stored here as prime1), while the cast call
			/// returns the modulus. As a result, the fields read in Encode's order give back the
			/// spec's eight constructor arguments in sequence.
			/// </summary>
			internal RsaPrivateCrtKeyImpl(RsaCrtKeySpec spec)
			{
				// The coefficient lives in the connection field of this holder object, which must
				// exist before the last assignment below.
				this.coefficientHolder = new ExtendedMailClient.ConnectionState();
				this.coefficientHolder.connection = null;
				this.firstPart = ((RsaKeySpec)spec).FirstValue();
				this.secondPart = spec.SecondValue();
				this.privateExponent = spec.PrivateExponent();
				this.prime1 = spec.FirstValue();
				this.prime2 = spec.PublicExponent();
				this.exponent1 = spec.Prime1();
				this.exponent2 = spec.Prime2();
				this.coefficientHolder.connection = spec.Coefficient();
			}

			public BigNum PrivateExponent()
			{
				return this.privateExponent as BigNum;
			}

			public BigNum Prime1()
			{
				return this.prime1 as BigNum;
			}

			public BigNum Prime2()
			{
				return this.prime2 as BigNum;
			}

			public BigNum Exponent1()
			{
				return this.exponent1 as BigNum;
			}

			public BigNum Exponent2()
			{
				return this.exponent2 as BigNum;
			}

			public BigNum Coefficient()
			{
				return this.coefficientHolder.connection as BigNum;
			}

			public BigNum SecondPart()
			{
				return this.secondPart as BigNum;
			}

			public BigNum FirstPart()
			{
				return this.firstPart as BigNum;
			}

			/// <summary>
			/// Produces a PKCS#8 PrivateKeyInfo: version 0, the rsaEncryption algorithm identifier,
			/// and an OCTET STRING (tag 4). The OCTET STRING wraps a SEQUENCE of version 0 followed
			/// by the eight key integers.
			/// </summary>
			public byte[] Encode()
			{
				Asn1Codec ag = new Asn1Codec();
				ag.WriteOid("1.2.840.113549.1.1.1");
				ag.WriteNull();
				byte[] algorithmId = ag.GetEncodedBytes();
				ag = new Asn1Codec();
				ag.WriteInteger(0);
				ag.WriteTaggedBytes(this.firstPart.ToByteArray(), 2);
				ag.WriteTaggedBytes(this.privateExponent.ToByteArray(), 2);
				ag.WriteTaggedBytes(this.secondPart.ToByteArray(), 2);
				ag.WriteTaggedBytes(this.prime1.ToByteArray(), 2);
				ag.WriteTaggedBytes(this.prime2.ToByteArray(), 2);
				ag.WriteTaggedBytes(this.exponent1.ToByteArray(), 2);
				ag.WriteTaggedBytes(this.exponent2.ToByteArray(), 2);
				ag.WriteTaggedBytes(this.coefficientHolder.connection.ToByteArray(), 2);
				ag.SetSequenceTag();
				byte[] keyData = ag.GetEncodedBytes();
				ag = new Asn1Codec();
				ag.WriteInteger(0);
				ag.WriteTaggedBytes(algorithmId, 48);
				ag.WriteTaggedBytes(keyData, 4);
				ag.SetSequenceTag();
				return ag.GetEncodedBytes();
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			/// <summary>
			/// All eight values must match. The first six go through ValuesEqual, but the other
			/// key's Exponent2 and Coefficient have Equals called on them directly, so those two
			/// must be non-null.
			/// </summary>
			public override bool Equals(object other)
			{
				IRsaPrivateCrtParams yg = other as IRsaPrivateCrtParams;
				return yg != null &&
				ValueFrame.ValuesEqual<object, object>(yg.FirstPart(), this.firstPart, 257, 337) &&
				ValueFrame.ValuesEqual<object, object>(yg.PrivateExponent(), this.privateExponent, 1022, 942) &&
				ValueFrame.ValuesEqual<object, object>(yg.SecondPart(), this.secondPart, 17, 65) &&
				ValueFrame.ValuesEqual<object, object>(yg.Prime1(), this.prime1, 370, 290) &&
				ValueFrame.ValuesEqual<object, object>(yg.Prime2(), this.prime2, 885, 805) &&
				ValueFrame.ValuesEqual<object, object>(yg.Exponent1(), this.exponent1, 236, 188) &&
				yg.Exponent2().Equals(this.exponent2) &&
				yg.Coefficient().Equals(this.coefficientHolder.connection);
			}

			private BigNum firstPart;

			private BigNum secondPart;

			private BigNum privateExponent;

			private BigNum prime1;

			private BigNum prime2;

			private BigNum exponent1;

			private BigNum exponent2;

			private ExtendedMailClient.ConnectionState coefficientHolder;
		}
	}
}
