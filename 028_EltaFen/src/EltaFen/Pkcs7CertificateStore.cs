/*
 * Reads a PKCS#7 SignedData blob and turns each certificate in it into a CertificateEntry in the
 * inherited entries list. The blob is either passed in directly or, when storeType is 11, read
 * from a file named by the data. FindCertificate then scans those entries in load order, picks one
 * by issuer name or by its exact encoding, and reports its fields as ArchiveMetadata. Load must
 * therefore run before any lookup.
 */
using System;
using System.Collections;
using System.Data.Common;

namespace EltaFen
{
    internal sealed class Pkcs7CertificateStore : CertificateStore, ICertificateStore
    {
        protected internal Pkcs7CertificateStore()
        {
        }

        /// <summary>
        /// With storeType 11, data is not the blob itself: its bytes are decoded as text to build
        /// an EntryInfo, and the content read from it replaces data. Any other storeType parses
        /// data exactly as given.
        /// </summary>
        public override void Load(int storeType, byte[] data, string password)
        {
            if (storeType == 11)
            {
                EntryInfo file = new EntryInfo(CertificateCodec.DecodeDefaultText(data));
                // A failed check on the EntryInfo stops with error 303 before anything is read,
                // and any failure while reading becomes error 305.
                if (!file.o())
                {
                    throw new ArchiveException(303, AttributeEncoder.JoinText<string, string, string>("Could not open file (", file.n(), ").", 'h', 62));
                }

                ByteBuffer3 contents = new ByteBuffer3();
                // The file is read in chunks of up to 64 KiB, and only the count bytes actually
                // read are appended, so a short last chunk adds no stale bytes.
                byte[] buffer = new byte[65536];
                int count = 0;
                try
                {
                    FileReaderStream reader = new FileReaderStream(file);
                    while ((count = reader.Read(buffer)) > 0)
                    {
                        contents.AppendRange(buffer, 0, count);
                    }

                    reader.Close();
                }
                catch (Exception)
                {
                    throw new ArchiveException(305, AttributeEncoder.JoinText<string, string, string>("Could not read file (", file.n(), ").", 'Ǣ', 436));
                }

                data = contents.ToArray();
            }

            ParseCertificates(data);
        }

        /// <summary>
        /// Decodes a ContentInfo and requires its content to be SignedData, otherwise it throws
        /// error 271. Each certificate in the certificates set becomes a CertificateEntry with an
        /// empty FriendlyName, and the entries are added in set order.
        /// </summary>
        private void ParseCertificates(byte[] data)
        {
            ContentInfoCodec contentInfo = new ContentInfoCodec();
            contentInfo.DecodeBytes(data);
            if (!(contentInfo.Selector.L is SignedData))
            {
                throw new ArchiveException(271, "Blob is not a correct PKCS7 structure.");
            }

            SignedData signedData = (SignedData)contentInfo.Selector.L;
            for (int index = 0; index < signedData.certificates.L(); index++)
            {
                CertificateEntry entry = new CertificateEntry();
                entry.Certificate = (ExtendedCertificateOrCertificate)signedData.certificates.T.G(index);
                ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(entries, entry, 572, 570);
            }
        }

        public override ArchiveMetadata FindCertificate(string name, byte[] encoded)
        {
            CertificateEntry selected = null;
            for (int index = 0; index < entries.t(); index++)
            {
                CertificateEntry entry = (CertificateEntry)entries.G(index);
                string issuer = GetIssuer(entry.Certificate);
                if (S3FileService.S3Location.StringEquals<string, string>(name, "*", 451, 441))
                {
                    selected = entry;
                }
                else if (CertificateCodec.TextEqualsZero(issuer, name))
                {
                    selected = entry;
                }
                else if (selected == null && ConnectionOptions.IndexOfText<string, string>(ObjectStack.ToLowerText<string>(issuer, 646, TextProcessorBase.CodeLimit), ObjectStack.ToLowerText<string>(name, 795, 806), 359, 366) > -1)
                {
                    selected = entry;
                }

                // This check runs for every entry after the name tests, and an equal encoding wins
                // outright and ends the scan. With name "*" and three entries, the third is
                // returned unless an earlier entry's encoding equals encoded.
                if (CertificateCodec.BytesEqual(encoded, GetEncoded(entry.Certificate)))
                {
                    selected = entry;
                    break;
                }
            }

            ArchiveMetadata metadata = new ArchiveMetadata();
            if (selected != null)
            {
                // subjectName, an inherited field, keeps the chosen certificate's issuer text
                // after the call and is also stored as Language.
                subjectName = GetIssuer(selected.Certificate);
                byte[] certificateBytes = GetEncoded(selected.Certificate);
                metadata.SetPayload(certificateBytes);
                metadata.SetTitle(FormatValidFrom(selected.Certificate));
                metadata.SetAuthor(FormatValidTo(selected.Certificate));
                metadata.SetItems(GetExtensions(selected.Certificate));
                metadata.SetSubject(GetSubject(selected.Certificate));
                metadata.SetLicense(selected.FriendlyName);
                metadata.SetKeywords(GetSignatureAlgorithm(selected.Certificate));
                metadata.SetRevision(GetKeySize(selected.Certificate));
                metadata.SetCreator(GetSerialNumber(selected.Certificate));
                metadata.SetProducer(GetSignatureName(selected.Certificate));
                metadata.SetLanguage(subjectName);
                // Both fingerprints are digests of the same encoded bytes stored as Payload: the
                // MD5 digest goes into HostName and the SHA1 digest into Path.
                metadata.SetHostName(PemKeyCodec.ComputeDigest("MD5", certificateBytes));
                metadata.SetPath(PemKeyCodec.ComputeDigest("SHA1", certificateBytes));
                metadata.SetSource(GetVersion(selected.Certificate));
            }
            else
            {
                throw new ArchiveException(272, "Cannot find specified certificate.");
            }

            // output, an inherited field, is left holding the encoded certificate bytes.
            output = metadata.GetPayload();
            return metadata;
        }

        /// <summary>
        /// Runs ExecuteReader on the given DbCommand and hands back the open reader; closing it is
        /// up to the caller.
        /// </summary>
        internal static DbDataReader ExecuteQuery<T0>(T0 command, int seed, short check) where T0 : DbCommand
        {
            return command.ExecuteReader();
        }
    }
}
