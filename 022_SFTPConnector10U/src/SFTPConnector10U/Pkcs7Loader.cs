/*
 * Reads PKCS#7 SignedData, in DER or PEM form from bytes or a file, and lists each embedded
 * certificate in Records under its subject DN. SendPacket loads and unwraps the data and hands it
 * to ParseCertificates, after which ReadRecord picks one certificate, exports its fields and also
 * sets SubjectName and Digest. The static CreateSignedData and AddCertificate build a new
 * SignedData structure one certificate at a time.
 */
namespace SFTPConnector10U
{
    using MelmeTro;
    using System;
    using System.Collections;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    internal sealed class Pkcs7Loader : CertificateStore3, ISessionClient
    {
        protected internal Pkcs7Loader()
        {
        }

        public override void SendPacket(int type, byte[] data, string password)
        {
            // Type 11 means data holds a UTF-8 file path; unlike the PKCS#12 store, a missing file
            // is an error (303).
            if (type == 11)
            {
                RemoteFile file = new RemoteFile(PemCodec.BytesToUtf8Text(data));
                if (!file.Exists())
                {
                    throw new SftpException2(303, StringJoiner2.K<string, string, string>("Could not open file (", file.GetName(), ").", 473, 461));
                }

                ByteBuffer content = new ByteBuffer();
                byte[] buffer = new byte[0x10000];
                int count = 0;
                FileBackedStream stream = null;
                try
                {
                    stream = new FileBackedStream(file);
                    while ((count = stream.Read(buffer)) > 0)
                    {
                        content.AppendRange(buffer, 0, count);
                    }

                    stream.Flush();
                }
                catch (Exception)
                {
                    throw new SftpException2(305, StringJoiner2.K<string, string, string>("Could not read file (", file.GetName(), ").", 611, 631));
                }
                finally
                {
                    // The stream is closed whether or not reading succeeded.
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }

                data = content.ToArray();
            }

            byte[] beginMarker = PemCodec.EncodeAsciiOrLatin1("-----BEGIN PKCS7-----");
            byte[] endMarker = PemCodec.EncodeAsciiOrLatin1("-----END PKCS7-----");
            // PEM armor is recognized only when the BEGIN marker sits at offset 0; any other input
            // is parsed as DER as it is.
            if (ByteBuffer.RangeEquals(beginMarker, 0, data, 0, beginMarker.Length))
            {
                int start = beginMarker.Length;
                // Skips the CR and LF bytes that follow the BEGIN line.
                while ((start < data.Length) && ((data[start] == 13) || (data[start] == 10)))
                {
                    start++;
                }

                // The last END marker in the data is used; none at all is an error.
                int end = ByteBuffer.LastIndexOfBytes(data, endMarker);
                if (end < 0)
                {
                    throw new SftpException2(0, "Can note find '-----END PKCS7-----' in the P7B file.");
                }

                // end starts one byte before the END marker and backs over CR/LF; for "-----BEGIN
                // PKCS7-----\r\nAAAA\r\n-----END PKCS7-----" start is 23, end moves from 28 to 26,
                // and the 4 bytes 23..26 are Base64-decoded.
                end--;
                while ((end >= 0) && ((data[end] == 13) || (data[end] == 10)))
                {
                    end--;
                }

                data = PemCodec.DecodeBase64Text(PemCodec.Slice(data, start, end - start + 1));
            }

            this.ParseCertificates(data);
        }

        /// <summary>
        /// Anything but SignedData is rejected with 271; each certificate gets its subject DN as
        /// alias and keeps an empty FriendlyName.
        /// </summary>
        private void ParseCertificates(byte[] data)
        {
            ContentTypeSelector contentInfo = new ContentTypeSelector();
            contentInfo.DecodeOrThrow(data);

            if (!(contentInfo.ContentType.Inner is SignedDataContent2))
            {
                throw new SftpException2(271, "Blob is not a correct PKCS7 structure.");
            }

            SignedDataContent2 signedData = (SignedDataContent2) contentInfo.ContentType.Inner;

            for (int i = 0; i < signedData.CertificateItems.ChildCount(); i++)
            {
                CertificateEntry2 entry = new CertificateEntry2();
                entry.Certificate = (ExtendedCertificateChoice) signedData.CertificateItems.GetChild(i);
                entry.Alias = CertificateStore3.GetSubjectDn(entry.Certificate);
                CipherDecryptor.AppendItem<ArrayList, object>(this.Records, entry, 'ĝ', 'ģ');
            }
        }

        /// <summary>
        /// Picks a certificate and fills a HostConfig with its fields and its MD5, SHA1 and SHA256
        /// fingerprints. The fingerprints are computed over the raw certificate bytes. The last
        /// entry that matches by subject wins; a raw-bytes match overrides any subject match and
        /// ends the search.
        /// </summary>
        public override HostConfig ReadRecord(string subject, byte[] rawData)
        {
            CertificateEntry2 match = null;

            for (int i = 0; i < this.Records.GetCount(); i++)
            {
                CertificateEntry2 entry = (CertificateEntry2) this.Records.GetElementAt(i);
                string entrySubject = CertificateStore3.GetSubjectDn(entry.Certificate);

                if (CodeLengthEncoder.AreStringsEqual(subject, "*", '̟', 811))
                {
                    match = entry;
                }
                else if (PemCodec.EqualsIgnoreCase(entrySubject, subject))
                {
                    // An exact, case-insensitive DN match replaces any earlier match, so the last
                    // exact match wins.
                    match = entry;
                }
                else if ((match == null) && (TextSearchHelper.FindTextIndex(SetOfAttributeEntries.ReadEnvironmentVariable(entrySubject, 418, 470), SetOfAttributeEntries.ReadEnvironmentVariable(subject, 366, 282), 444, 470) > -1))
                {
                    // The substring test, run on both strings after ReadEnvironmentVariable,
                    // applies only while nothing has matched yet, so it keeps the first such entry
                    // and any later exact match replaces it.
                    match = entry;
                }

                if (PemCodec.BytesEqual(rawData, GetRawKeyBytes(entry.Certificate)))
                {
                    match = entry;
                    break;
                }
            }

            HostConfig record = new HostConfig();
            if (match != null)
            {
                // SubjectName changes only on success; when nothing matches, 272 is thrown and
                // SubjectName and Digest keep their previous values.
                SubjectName = CertificateStore3.GetSubjectDn(match.Certificate);
                byte[] rawBytes = GetRawKeyBytes(match.Certificate);
                record.SetPayload(rawBytes);
                record.SetPrimaryName(this.GetNotBefore(match.Certificate));
                record.SetSecondaryName(GetNotAfter(match.Certificate));
                record.SetEntries(GetExtensions(match.Certificate));
                record.SetHost(GetSubjectName(match.Certificate));
                record.SetComment(match.Alias);
                record.SetTag(GetKeyAlgorithm(match.Certificate));
                record.SetDepth(GetKeySize(match.Certificate));
                record.SetOwner(GetSerialNumber(match.Certificate));
                record.SetRoot(GetSignatureAlgorithmName(match.Certificate));
                record.SetMode(SubjectName);
                record.SetLabel(KeyCodec.u("MD5", rawBytes));
                record.SetHostName(KeyCodec.u("SHA1", rawBytes));
                record.SetAlias(KeyCodec.u("SHA256", rawBytes));
                record.SetNote(this.GetVersion(match.Certificate));
                record.SetKey(match.FriendlyName);
            }
            else
            {
                throw new SftpException2(272, "Cannot find specified certificate.");
            }
            // Digest takes the record's payload, which was set to the raw certificate bytes above.
            Digest = record.GetPayload();
            return record;
        }

        /// <summary>
        /// Builds an empty ContentInfo of type signedData (…7.2) wrapping SignedData whose inner
        /// content type is data (…7.1), ready for AddCertificate.
        /// </summary>
        public static ContentTypeSelector CreateSignedData()
        {
            ContentTypeSelector contentInfo = new ContentTypeSelector();
            contentInfo.ContentType = new TaggedValue2();
            SignedDataContent2 signedData = new SignedDataContent2();
            contentInfo.ContentType.Inner = signedData;
            signedData.ContentInfo.Attributes.ObjectIdentifier = "1.2.840.113549.1.7.1";
            signedData.ContentInfo.Attributes.SetAcceptsInput(false);
            signedData.ContentInfo.ContentType.SetAcceptsInput(false);
            contentInfo.Attributes.ObjectIdentifier = "1.2.840.113549.1.7.2";
            return contentInfo;
        }

        /// <summary>
        /// Adds one DER certificate, creating the wrapper and SignedData on first use with the same
        /// settings as CreateSignedData, so it also works on a bare ContentTypeSelector.
        /// </summary>
        public static void AddCertificate(ContentTypeSelector contentInfo, byte[] data)
        {
            SignedDataContent2 signedData;
            ExtendedCertificateChoice certificate;
            CertificateList certificateList;
            if (contentInfo.ContentType == null)
            {
                contentInfo.ContentType = new TaggedValue2();
            }

            signedData = (SignedDataContent2) contentInfo.ContentType.Inner;

            if (signedData == null)
            {
                signedData = new SignedDataContent2();
                contentInfo.ContentType.Inner = signedData;
                signedData.ContentInfo.Attributes.ObjectIdentifier = "1.2.840.113549.1.7.1";
                signedData.ContentInfo.Attributes.SetAcceptsInput(false);
                signedData.ContentInfo.ContentType.SetAcceptsInput(false);
            }

            certificate = new ExtendedCertificateChoice();
            certificateList = new CertificateList();
            // The bytes are decoded before anything is added, so malformed input throws and leaves
            // the certificate list unchanged.
            certificateList.DecodeOrThrow(data);
            certificate.Certificate = certificateList;
            signedData.CertificateItems.AddChild(certificate);
        }
    }
}
