/*
 * Sequence of a version, a DigestAlgorithmSet, a ContentInfoCodec, two optional tagged parts and a
 * SignerInfosCollection. Encode forces the version value b to 1 and writes each optional part only
 * when its G() check holds, setting it to 160 or 161 first. Decode reads the fixed parts in order.
 * It then looks once at the next value for each optional part, with E and crlsRead recording that
 * the check was made, to decide whether to decode that part before SignerInfos. Two small static
 * helpers are attached: a reference comparison and a conversion to CRYPT_BLOB.
 */
using System;

namespace HttpOpsl
{
	internal sealed class SignedDataContent : AsnElement
	{
		internal CertificateUtils Version;

		internal DigestAlgorithmSet ContentType;

		internal ContentInfoCodec Content;

		internal CertificateSet CertificatesTag;

		internal AsnOptionalTag CrlsTag;

		internal SignerInfosCollection SignerInfos;

		/// <summary>
		/// Records whether ReadCrlsTag has made its presence check. The inherited E flag plays the
		/// same role for the certificates part.
		/// </summary>
		private bool crlsRead;

		public SignedDataContent()
		{
			Version = new CertificateUtils();
			ContentType = new DigestAlgorithmSet();
			Content = new ContentInfoCodec();
			CertificatesTag = new CertificateSet();
			CrlsTag = new AsnOptionalTag();
			SignerInfos = new SignerInfosCollection();
			E = false;
			crlsRead = false;
			th = 48;
			// CertificatesTag starts with th 160, the same value ReadCertificatesTag looks for,
			// while CrlsTag starts with h(false).
			CertificatesTag.th = 160;
			CrlsTag.h(false);
		}

		public SignedDataContent(ChunkWriter writer)
		{
			Version = new CertificateUtils();
			ContentType = new DigestAlgorithmSet();
			Content = new ContentInfoCodec();
			CertificatesTag = new CertificateSet();
			CrlsTag = new AsnOptionalTag();
			SignerInfos = new SignerInfosCollection();
			E = false;
			crlsRead = false;
			// Overwrites the ContentInfoCodec created above, so Content is the writer-backed
			// instance.
			Content = new ContentInfoCodec(writer);
			th = 48;
			CertificatesTag.th = 160;
			CrlsTag.h(false);
		}

		public override void Encode(BerReader output)
		{
			BerReader inner = new BerReader();
			// Version is written as 1 on every encode, whatever value it held before.
			Version.b = 1;
			Version.Encode(inner);
			ContentType.Encode(inner);
			Content.Encode(inner);
			if (CertificatesTag.G())
			{
				CertificatesTag.G(160);
				CertificatesTag.Encode(inner);
			}
			if (CrlsTag.G())
			{
				CrlsTag.G(161);
				CrlsTag.Encode(inner);
			}
			SignerInfos.Encode(inner);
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
			offset = ContentType.x(data, offset);
			if (!ContentType.a)
			{
				return offset;
			}
			offset = Content.x(data, offset);
			if (!Content.a)
			{
				return offset;
			}
			// The check runs only once per instance. If the input ends right after Content,
			// decoding returns without reading SignerInfos or calling j.
			if (!E)
			{
				if (offset >= data.Length)
				{
					return offset;
				}
				ReadCertificatesTag(data, offset);
			}
			// Example: if k reads 160 at offset, CertificatesTag is decoded and the offset moves
			// past it. Otherwise the offset stays put, and that same position is then tested
			// against 161.
			if (CertificatesTag.G())
			{
				offset = CertificatesTag.x(data, offset);
			}
			if (!crlsRead)
			{
				if (offset >= data.Length)
				{
					return offset;
				}
				ReadCrlsTag(data, offset);
			}
			if (CrlsTag.G())
			{
				offset = CrlsTag.x(data, offset);
			}
			offset = SignerInfos.x(data, offset);
			if (!SignerInfos.a)
			{
				return offset;
			}
			offset = j(data, offset);
			return offset;
		}

		private void ReadCertificatesTag(byte[] data, int offset)
		{
			if (k(data, offset) == 160)
			{
				CertificatesTag.h(true);
			}
			else
			{
				CertificatesTag.h(false);
			}
			E = true;
		}

		private void ReadCrlsTag(byte[] data, int offset)
		{
			if (k(data, offset) == 161)
			{
				CrlsTag.h(true);
			}
			else
			{
				CrlsTag.h(false);
			}
			crlsRead = true;
		}

		internal static bool IsSameReference<T0, T1>(T0 first, T1 second, char keyA, char keyB)
		{
			return object.ReferenceEquals(first, second);
		}

		internal static nsoftware.Sys.Internal.Public.CRYPT_BLOB ToCryptBlob<T0>(T0 blob, short keyA, int keyB) where T0 : nsoftware.Sys.Internal.Public.CAPIBlob
		{
			return blob.GetBlob();
		}
	}
}
