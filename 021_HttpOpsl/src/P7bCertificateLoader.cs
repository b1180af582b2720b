/*
 * Loads certificates from a PKCS7 container, given either as raw bytes or, in mode 11, as a file
 * path, and accepts PEM-armored or bare input. Load gets the blob and strips any PEM header and
 * footer, then ParseBlob turns each certificate in the signed-data content into a CertificateEntry
 * stored in akl. FindCertificate then scans akl by subject or encoded bytes. It fills a
 * CertificateInfo with the chosen certificate's details and hashes and also sets akm and p, so
 * Load must run first.
 */
using System;
using System.Collections;


namespace HttpOpsl
{
	internal sealed class P7bCertificateLoader : CapiStoreHandler, ICertificateLoader
	{
		#region Constructors
		
		
		protected internal P7bCertificateLoader() : base() 
		{
		}
		
		#endregion

		public override void Load(Int32 mode , Byte[] data , String password) 
		{
			// In mode 11, data is a file name decoded by DecodeTrimmedNull, and it is replaced by
			// the file's full contents, read in 64 KiB chunks.
			if (mode == 11)
			{
				FileHandle file = new FileHandle(CertificateCodec.DecodeTrimmedNull(data));
				if (!file.Exists())
				{
					throw new HttpOpsException(303, NamespaceScopes.JoinStrings<string, string, string>("Could not open file (", file.GetName(), ").", 379, 301));
				}
				ByteBuffer buffer = new ByteBuffer();
				Byte [] chunk = new Byte[65536];
				Int32 read = 0;
				// Any failure while opening or reading the stream is reported as error 305, not as
				// the underlying exception.
				try
				{
					FileBackedStream stream = new FileBackedStream(file);
					while ((read = stream.ReadInto(chunk)) > 0)
					{
						buffer.AppendRange(chunk, 0, read);
					}
					stream.CloseStream();
				}
				catch (Exception)
				{
					throw new HttpOpsException(305, NamespaceScopes.JoinStrings<string, string, string>("Could not read file (", file.GetName(), ").", 35, 117));
				}
				data = buffer.ToArray();
			}

			Byte [] header = CertificateCodec.EncodeAsciiOrLatin1("-----BEGIN PKCS7-----");
			Byte [] footer = CertificateCodec.EncodeAsciiOrLatin1("-----END PKCS7-----");
			// For PEM input, the body between the header and the last footer is sliced out, minus
			// CR and LF bytes on both sides. For "-----BEGIN PKCS7-----\r\nABC\r\n-----END
			// PKCS7-----", start skips to 23 and end steps from 28 back to 25, so the slice is the
			// 3 bytes ABC; input without the header goes to ParseBlob unchanged.
			if (ByteBuffer.RegionEquals(header, 0, data, 0, header.Length))
			{
				Int32 start = header.Length;
				while (start < data.Length && (data[start] == 13 || data[start] == 10))
				{
					start++;
				}
				Int32 end = ByteBuffer.FindLast(data, footer);
				if (end < 0)
				{
					throw new HttpOpsException(0, "Cannot find '-----END PKCS7-----' in the P7B file.");
				}
				end--;
				while (end >= 0 && (data[end] == 13 || data[end] == 10))
				{
					end--;
				}
				data = CertificateCodec.RoundTripBytes(CertificateCodec.Slice(data, start, end - start + 1));
			}
			ParseBlob(data);
		}

		private void ParseBlob(Byte[] blob) 
		{
			ContentInfoCodec contentInfo = new ContentInfoCodec();
			contentInfo.v(blob);
			// Only signed-data content is accepted; any other content type throws 271.
			if (!(contentInfo.Choice.P is SignedDataContent))
			{
				throw new HttpOpsException(271, "Blob is not a correct PKCS7 structure.");
			}
			SignedDataContent signedData = (SignedDataContent)contentInfo.Choice.P;
			for (Int32 index = 0; index < signedData.CertificatesTag.N(); index++)
			{
				CertificateEntry entry = new CertificateEntry();
				entry.Certificate = (CertificateChoice)signedData.CertificatesTag.f(index);
				entry.SubjectName = CapiStoreHandler.f(entry.Certificate);
				SequencePipeline.AddUnique<object, ArrayList>(akl, entry, 837, '\u0366');
			}
		}

		public override CertificateInfo FindCertificate(String subject , Byte[] encoded) 
		{
			CertificateEntry found = null;
			// A later exact or RDN-formatted subject match replaces an earlier one, a substring
			// match counts only while nothing is found yet, and a match on encoded bytes wins at
			// once and ends the scan.
			for (Int32 index = 0; index < akl.G(); index++)
			{
				CertificateEntry entry = (CertificateEntry)akl.N(index);
				String entrySubject = (String)(Object)CapiStoreHandler.f(entry.Certificate);
				if (StringMatcher.y<string, string>(subject, "*", '\u0095', 214))
				{
					found = entry;
				}
				else if (CertificateCodec.EqualsIgnoreCase(entrySubject, subject) || CertificateCodec.EqualsIgnoreCase(KeyConverter.FormatRdnSequence(entrySubject), KeyConverter.FormatRdnSequence(subject)))
				{
					found = entry;
				}
				else if (!(found is CertificateEntry)
					&& (GcmAes.GcmEncryptor.FindSubstringIndex<string, string>(NodeContext.NormalizeCase<string>(entrySubject, '\u03D8', '\u03B6'), NodeContext.NormalizeCase<string>(subject, '\u0110', '\u017E'), 732, 703) > -1
						|| GcmAes.GcmEncryptor.FindSubstringIndex<string, string>(NodeContext.NormalizeCase<string>(KeyConverter.FormatRdnSequence(entrySubject), '\u02D6', '\u02B8'), KeyConverter.FormatRdnSequence(NodeContext.NormalizeCase<string>(subject, '\u037A', '\u0314')), 43, 72) > -1))
				{
					found = entry;
				}
				if (CertificateCodec.BytesEqual(encoded, j(entry.Certificate)))
				{
					found = entry;
					break;
				}
			}

			CertificateInfo info = new CertificateInfo();
			// With no match the call throws 272 and leaves akm and p unchanged.
			if (found == null)
			{
				throw new HttpOpsException(272, "Cannot find specified certificate.");
			}
			akm = CapiStoreHandler.f(found.Certificate);
			Byte [] certificateBytes = j(found.Certificate);
			info.o(certificateBytes);
			info.S(R(found.Certificate));
			info.l(o(found.Certificate));
			info.w(l(found.Certificate));
			info.q(q(found.Certificate));
			info.j(found.SubjectName);
			info.B(this.M(found.Certificate));
			info.h(this.k(found.Certificate));
			info.f(i(found.Certificate));
			info.v(base.c(found.Certificate));
			info.A(akm);
			// The fingerprints are hex hashes of the same bytes passed to info.o.
			info.t(KeyConverter.ComputeHashHex("MD5", certificateBytes));
			info.u(KeyConverter.ComputeHashHex("SHA1", certificateBytes));
			info.M(KeyConverter.ComputeHashHex("SHA256", certificateBytes));
			info.G(this.w(found.Certificate));
			info.N(found.FriendlyName);
			p = info.p();
			return info;
		}

	}
}
