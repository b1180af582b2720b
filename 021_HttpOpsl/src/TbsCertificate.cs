/*
 * Sequence read and written in a fixed order: version, a name sequence, an AlgorithmIdentifier, an
 * optional part set to 160, a SignatureAlgorithmCodec, an EmptyContent and an optional part set to
 * 161. Encode writes each optional part only when its G() check holds. Decode makes a one-time
 * check for each optional part, recorded in tw and basicConstraintsRead, to decide whether to
 * decode it.
 */
using System;

namespace HttpOpsl
{
	internal sealed class TbsCertificate : AsnElement
	{
		internal sealed class ExtensionBuffer
		{
			internal byte[] Data;

			internal ExtensionBuffer()
			{
			}
		}

		internal CertificateUtils Version;

		internal CertificateNameSequence SerialNumber;

		internal AlgorithmIdentifier Issuer;

		internal SetOfAttributeValuesEncoder KeyUsage;

		internal SignatureAlgorithmCodec Subject;

		internal EmptyContent PublicKeyBits;

		internal AsnOptionalTag BasicConstraints;

		private bool basicConstraintsRead;

		public TbsCertificate()
		{
			Version = new CertificateUtils();
			SerialNumber = new CertificateNameSequence();
			Issuer = new AlgorithmIdentifier();
			KeyUsage = new SetOfAttributeValuesEncoder();
			// Subject is declared as SignatureAlgorithmCodec but built as an AlgorithmIdentifier,
			// so it must be assignable to that type.
			Subject = new AlgorithmIdentifier();
			PublicKeyBits = new EmptyContent();
			BasicConstraints = new AsnOptionalTag();
			tw = false;
			basicConstraintsRead = false;
			th = 48;
			// Both optional parts start with h(false), the same call the presence checks make when
			// the expected value is not found.
			KeyUsage.h(false);
			BasicConstraints.h(false);
			KeyUsage.th = 160;
			BasicConstraints.th = 161;
		}

		public override void Encode(BerReader output)
		{
			BerReader inner = new BerReader();
			Version.Encode(inner);
			SerialNumber.Encode(inner);
			Issuer.Encode(inner);
			if (KeyUsage.G())
			{
				KeyUsage.G(160);
				KeyUsage.Encode(inner);
			}
			Subject.Encode(inner);
			PublicKeyBits.Encode(inner);
			if (BasicConstraints.G())
			{
				BasicConstraints.G(161);
				BasicConstraints.Encode(inner);
			}
			inner.SetLength(th);
			output.WriteEncodedChunk(inner.EncodeChunk());
		}

		protected internal override int Decode(byte[] data, int offset)
		{
			offset = Version.x(data, offset);
			if (!Version.a)
			{
				return offset;
			}
			offset = SerialNumber.x(data, offset);
			if (!SerialNumber.a)
			{
				return offset;
			}
			offset = Issuer.x(data, offset);
			if (!Issuer.a)
			{
				return offset;
			}
			if (!tw)
			{
				// If the input ends after Issuer, decoding stops before Subject and never reaches
				// j.
				if (offset >= data.Length)
				{
					return offset;
				}
				ReadKeyUsage(data, offset);
			}
			if (KeyUsage.G())
			{
				offset = KeyUsage.x(data, offset);
			}
			offset = Subject.x(data, offset);
			if (!Subject.a)
			{
				return offset;
			}
			offset = PublicKeyBits.x(data, offset);
			if (!PublicKeyBits.a)
			{
				return offset;
			}
			// Unlike the earlier 160 check, running out of input here is normal: the trailing part
			// is skipped and j still runs.
			if (offset < data.Length)
			{
				if (!basicConstraintsRead)
				{
					ReadBasicConstraints(data, offset);
				}
				if (BasicConstraints.G())
				{
					offset = BasicConstraints.x(data, offset);
				}
			}
			offset = j(data, offset);
			return offset;
		}

		protected internal void ReadKeyUsage(byte[] data, int offset)
		{
			if (k(data, offset) == 160)
			{
				KeyUsage.h(true);
			}
			else
			{
				KeyUsage.h(false);
			}
			tw = true;
		}

		protected internal void ReadBasicConstraints(byte[] data, int offset)
		{
			// This test uses a mask rather than equality, so any value with the 0xA0 bits set
			// qualifies, such as 161, 163 or 0xE1. ReadKeyUsage, by contrast, requires exactly
			// 160.
			if ((k(data, offset) & 160) == 160)
			{
				BasicConstraints.h(true);
			}
			else
			{
				BasicConstraints.h(false);
			}
			basicConstraintsRead = true;
		}

		internal static char NormalizeChar(char value, char keyA, short keyB)
		{
			return char.ToUpper(value);
		}
	}
}
