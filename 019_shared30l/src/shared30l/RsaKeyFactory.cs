/*
 * Builds RSA key objects from key specs and encodes them as DER (ASN.1) byte arrays.
 * CreateKeyExchange wraps a CertificatePair as a public key. CreateSigner wraps a CertificateLink
 * either as a read-only public view or, when it is an RsaPrivateKeySpec, as a full private key.
 * Each nested key class copies its numbers once in its constructor and exposes them through
 * interface getters. Equals compares those getters field by field.
 */
using System;
namespace shared30l
{
	internal sealed class RsaKeyFactory : PrivateKeyProvider
	{
		internal RsaKeyFactory() : base(null)
		{
		}

		internal RsaKeyFactory(string name) : base(name)
		{
		}

		/// <summary>
		/// Only a CertificatePair is accepted; any other spec, including null, throws before any
		/// key object is created.
		/// </summary>
		public override KeyExchange CreateKeyExchange(KeyEntry keySpec)
		{
			bool flag = !(keySpec is CertificatePair);
			if (flag)
			{
				throw new Exception("KeySpec must be an RSA public key spec.");
			}
			return new RsaKeyFactory.RsaPublicKeyEncoder((CertificatePair)keySpec);
		}

		/// <summary>
		/// Because RsaPrivateKeySpec derives from CertificateLink, this first check lets both
		/// public and private specs through.
		/// </summary>
		public override PrivateKey CreateSigner(KeyEntry keySpec)
		{
			bool flag = !(keySpec is CertificateLink);
			if (flag)
			{
				throw new Exception("KeySpec must be an RSA public key spec.");
			}
			// The more specific type is tested second, so a private spec gets the full private
			// encoder and any other CertificateLink gets only the modulus/exponent view.
			flag = !(keySpec is RsaPrivateKeySpec);
			PrivateKey result;
			if (flag)
			{
				result = new RsaKeyFactory.RsaPublicKeyView((CertificateLink)keySpec);
			}
			else
			{
				result = new RsaKeyFactory.RsaPrivateKeyEncoder((RsaPrivateKeySpec)keySpec);
			}
			return result;
		}

		/// <summary>
		/// The pair's first value is treated as the modulus and its second as the exponent.
		/// </summary>
		private sealed class RsaPublicKeyEncoder : IPayloadSource, KeyExchange, IByteSource, IHeaderSource
		{
			internal RsaPublicKeyEncoder(CertificatePair keySpec)
			{
				this.modulus = keySpec.GetFirst();
				this.exponent = keySpec.GetSecond();
			}

			public BigNumber GetPayload()
			{
				BigNumber result = this.exponent;
				return result;
			}

			public BigNumber GetHeader()
			{
				BigNumber result = this.modulus;
				return result;
			}

			/// <summary>
			/// Produces SEQUENCE { SEQUENCE { OID, NULL }, BIT STRING { SEQUENCE { modulus,
			/// exponent } } } in three passes, because each inner block must be finished before it
			/// can be nested in the outer one.
			/// </summary>
			public byte[] GetBytes()
			{
				AsnStream stream = new AsnStream();
				stream.WriteObjectIdentifier("1.2.840.113549.1.1.1");
				stream.WriteNullValue();
				byte[] algorithm = stream.BuildBytes();
				stream = new AsnStream();
				// Tag 2 is the DER INTEGER tag, so each number is written as an INTEGER from its
				// I() bytes.
				stream.WriteRawBytes(this.modulus.I(), 2);
				stream.WriteRawBytes(this.exponent.I(), 2);
				stream.SetSequenceTag();
				byte[] key = stream.BuildBytes();
				// A BIT STRING's content starts with an unused-bits count, so the key is shifted
				// right by one byte and that first byte is set to 0.
				byte[] array = new byte[key.Length + 1];
				Buffer.BlockCopy(key, 0, array, 1, key.Length);
				array[0] = 0;
				stream = new AsnStream();
				// 48 is the constructed SEQUENCE tag that wraps the algorithm bytes; 3 on the next
				// line is the BIT STRING tag.
				stream.WriteRawBytes(algorithm, 48);
				stream.WriteRawBytes(array, 3);
				stream.SetSequenceTag();
				return stream.BuildBytes();
			}

			public override int GetHashCode()
			{
				int hashCode = base.GetHashCode();
				return hashCode;
			}

			/// <summary>
			/// Matches any IPayloadSource, not just this class, by comparing its header with the
			/// modulus and its payload with the exponent.
			/// </summary>
			public override bool Equals(object other)
			{
				bool result = !(other is IPayloadSource) ? false : TimerEntry.ObjectsEqual(((IPayloadSource)other).GetHeader(), this.modulus, 710, 670) && TimerEntry.ObjectsEqual(((IPayloadSource)other).GetPayload(), this.exponent, 309, 365);
				return result;
			}

			private BigNumber modulus = null;

			private BigNumber exponent = null;
		}

		/// <summary>
		/// Holds only the two CertificateLink values; GetChunk returns the exponent and GetHeader
		/// returns the modulus.
		/// </summary>
		private sealed class RsaPublicKeyView : IChunkSource, PrivateKey, IByteSource, IHeaderSource
		{
			internal RsaPublicKeyView(CertificateLink keySpec)
			{
				this.modulus = keySpec.GetIssuer();
				this.exponent = keySpec.GetSubject();
			}

			public BigNumber GetChunk()
			{
				BigNumber result = this.exponent;
				return result;
			}

			public BigNumber GetHeader()
			{
				BigNumber result = this.modulus;
				return result;
			}

			public byte[] GetBytes()
			{
				return null;
			}

			public override int GetHashCode()
			{
				int hashCode = base.GetHashCode();
				return hashCode;
			}

			public override bool Equals(object other)
			{
				bool result = !(other is IChunkSource) ? false : TimerEntry.ObjectsEqual(((IChunkSource)other).GetHeader(), this.modulus, 373, 301) && TimerEntry.ObjectsEqual(((IChunkSource)other).GetChunk(), this.exponent, 710, 670);
				return result;
			}

			private BigNumber modulus = null;

			private BigNumber exponent = null;
		}

		/// <summary>
		/// Carries all eight private-key values so that GetBytes can write the full key structure.
		/// </summary>
		private sealed class RsaPrivateKeyEncoder : ISegmentSource, IChunkSource, PrivateKey, IByteSource, IHeaderSource
		{
			internal RsaPrivateKeyEncoder(RsaPrivateKeySpec keySpec)
			{
				// The casts call CertificateLink's own accessors, which RsaPrivateKeySpec's
				// same-named GetIssuer and GetSubject hide. Those return the modulus and private
				// exponent given to the base; without the casts, publicExponent and primeP would
				// be read instead.
				this.modulus = ((CertificateLink)keySpec).GetIssuer();
				this.privateExponent = ((CertificateLink)keySpec).GetSubject();
				this.publicExponent = keySpec.GetIssuer();
				this.primeP = keySpec.GetSubject();
				this.primeQ = keySpec.GetExponent1();
				this.primeExponentP = keySpec.GetExponent2();
				this.primeExponentQ = keySpec.GetCoefficient();
				this.crtCoefficient = keySpec.GetPrivateExponent();
			}

			public BigNumber GetHead()
			{
				BigNumber result = this.publicExponent;
				return result;
			}

			public BigNumber GetBody()
			{
				BigNumber result = this.primeP;
				return result;
			}

			public BigNumber GetTail()
			{
				BigNumber result = this.primeQ;
				return result;
			}

			public BigNumber GetMeta()
			{
				BigNumber result = this.primeExponentP;
				return result;
			}

			public BigNumber GetIndex()
			{
				BigNumber result = this.primeExponentQ;
				return result;
			}

			public BigNumber GetSpan()
			{
				BigNumber result = this.crtCoefficient;
				return result;
			}

			public BigNumber GetChunk()
			{
				BigNumber result = this.privateExponent;
				return result;
			}

			public BigNumber GetHeader()
			{
				BigNumber result = this.modulus;
				return result;
			}

			/// <summary>
			/// Produces SEQUENCE { INTEGER 0, SEQUENCE { OID, NULL }, OCTET STRING { key SEQUENCE }
			/// }. The inner INTEGERs must stay in the order version, n, e, d, p, q, dp, dq, qinv,
			/// because readers of this structure locate the values by position.
			/// </summary>
			public byte[] GetBytes()
			{
				AsnStream stream = new AsnStream();
				stream.WriteObjectIdentifier("1.2.840.113549.1.1.1");
				stream.WriteNullValue();
				byte[] algorithm = stream.BuildBytes();
				stream = new AsnStream();
				// Version number 0 comes first in the inner key sequence.
				stream.WriteInteger(0);
				stream.WriteRawBytes(this.modulus.I(), 2);
				stream.WriteRawBytes(this.publicExponent.I(), 2);
				stream.WriteRawBytes(this.privateExponent.I(), 2);
				stream.WriteRawBytes(this.primeP.I(), 2);
				stream.WriteRawBytes(this.primeQ.I(), 2);
				stream.WriteRawBytes(this.primeExponentP.I(), 2);
				stream.WriteRawBytes(this.primeExponentQ.I(), 2);
				stream.WriteRawBytes(this.crtCoefficient.I(), 2);
				stream.SetSequenceTag();
				byte[] key = stream.BuildBytes();
				stream = new AsnStream();
				stream.WriteInteger(0);
				stream.WriteRawBytes(algorithm, 48);
				// Tag 4 is OCTET STRING, so the finished inner key sequence is embedded as opaque
				// bytes.
				stream.WriteRawBytes(key, 4);
				stream.SetSequenceTag();
				return stream.BuildBytes();
			}

			public override int GetHashCode()
			{
				int hashCode = base.GetHashCode();
				return hashCode;
			}

			public override bool Equals(object other)
			{
				// Matches any ISegmentSource on all eight values. The comparisons are chained with
				// &&, so evaluation stops at the first mismatch.
				bool result = !(other is ISegmentSource) ? false : TimerEntry.ObjectsEqual(((ISegmentSource)other).GetHeader(), this.modulus, 940, 1012) && TimerEntry.ObjectsEqual(((ISegmentSource)other).GetHead(), this.publicExponent, 496, 424) && TimerEntry.ObjectsEqual(((ISegmentSource)other).GetChunk(), this.privateExponent, 158, 198) && TimerEntry.ObjectsEqual(((ISegmentSource)other).GetBody(), this.primeP, 175, 247) && TimerEntry.ObjectsEqual(((ISegmentSource)other).GetTail(), this.primeQ, 461, 405) && TimerEntry.ObjectsEqual(((ISegmentSource)other).GetMeta(), this.primeExponentP, 705, 665) && ((ISegmentSource)other).GetIndex().Equals(this.primeExponentQ) && ((ISegmentSource)other).GetSpan().Equals(this.crtCoefficient);
				return result;
			}

			private BigNumber modulus = null;

			private BigNumber privateExponent = null;

			private BigNumber publicExponent = null;

			private BigNumber primeP = null;

			private BigNumber primeQ = null;

			private BigNumber primeExponentP = null;

			private BigNumber primeExponentQ = null;

			private BigNumber crtCoefficient = null;
		}
	}
}
