/*
 * Serves the body of a multipart signed message as a readable stream: first the opening boundary
 * line, then the content read from the source in 64 KiB pieces, then a signature part holding the
 * encoded signature and the closing boundary. The phase lives in the inherited Salt (0 boundary, 1
 * content, 3 signature, 4 end) and the current buffer's length in Counter, with the read position
 * in settings.m. FillBuffer moves to the next phase whenever the buffer is used up. The signature
 * is built only after the content has been read, from the value returned by the source's M().
 * BuildSignedData then assembles the signer infos and optional certificates into one encoded
 * structure.
 */
namespace SFTPConnector10U
{
   using System;
   using MelmeTro.SftpconnectorOps;

   internal sealed class SmimeSignatureStream : ChainedStream
   {
        /// <summary>
        /// Selects the digest: 1 sha1, 2 md5, 3 sha-224, 4 sha-256, 5 sha-384, 6 sha-512, as
        /// GetDigestAlgorithm and ComputeDigest map them; any other value makes signing throw.
        /// </summary>
        private int hashAlgorithm = 0;

        /// <summary>
        /// When true and includeCertificates is set, each signer's chain certificates after its
        /// first element are added as well.
        /// </summary>
        private bool includeChain = true;

        /// <summary>Represents the buffer currently being served (boundary, data or signature part).</summary>
        private byte[] outputBuffer = null;

        /// <summary>Represents the MIME boundary line.</summary>
        private string boundary = "";

        /// <summary>Represents the signing certificate.</summary>
        private Certificate signingCertificate = null;

        /// <summary>Represents the signing configuration.</summary>
        private FormatBase.ParseState settings = new FormatBase.ParseState();

        internal SmimeSignatureStream(MimeEncoder source, string boundaryText, bool binary, bool signedAttributes, bool includeCertificates, bool includeChain, int hashAlgorithm, Certificate certificate, Certificate secondCertificate)
        {
            this.settings.w = null;
            this.settings.m = 0;
            this.settings.T = null;
            // Counter and Salt start at zero, so the first read serves the boundary line, which
            // gets its leading -- here.
            Counter = 0;
            Salt = 0;
            this.settings.w = source;
            this.boundary = StringJoiner.JoinStrings<string, string>("--", boundaryText, 25, 'k');
            this.settings.d = binary;
            this.settings.e = signedAttributes;
            this.settings.U = includeCertificates;
            this.includeChain = includeChain;
            this.hashAlgorithm = hashAlgorithm;
            signingCertificate = certificate;
            this.settings.T = secondCertificate;
        }

        public override int ReadByte()
        {
            // A used-up buffer is refilled; Counter stays zero only once the signature part has
            // been served, which ends the stream.
            if (this.settings.m >= Counter)
            {
                FillBuffer();
                if (Counter == 0)
                {
                    return -1;
                }
            }

            return outputBuffer[this.settings.m++];
        }

        public override int Read(byte[] b)
        {
            return ReadBlock(b, 0, b.Length);
        }

        public override int ReadBlock(byte[] b, int c, int k)
        {
            // Keeps copying and refilling until k bytes are copied or the stream ends, so one call
            // can span the boundary, content and signature parts; at the end it returns 0, not -1.
            int total = 0;
            while (total < k)
            {
                if (this.settings.m >= Counter)
                {
                    FillBuffer();
                }

                if (Counter > 0)
                {
                    int count = MelmeTro.SftpconnectorOps.Util.GetMinimum(k - total, Counter - this.settings.m, 842, '̊');
                    NetworkHelpers.CopyArray(outputBuffer, this.settings.m, b, c + total, count);
                    total += count;
                    this.settings.m += count;
                }
                else
                {
                    break;
                }
            }

            int result = total;
            return result;
        }

        public override int GetSize()
        {
            // Counts the bytes left in the current buffer plus what the source reports, clamped at
            // zero; the signature part is counted only once it is in the buffer.
            int b = (Counter - this.settings.m) + this.settings.w.GetSize();
            int c = b > 0 ? b : 0;
            return c;
        }

        public override void Flush()
        {
            this.settings.w.Flush();
        }

        private void FillBuffer()
        {
            // Each call starts a fresh buffer at position 0, and Salt decides what goes in it.
            this.settings.m = Counter = 0;
            if (Salt == 0)
            {
                outputBuffer = PemCodec.EncodeUtf8(StringJoiner.JoinStrings<string, string>(boundary, "\r\n", 839, '̵'));
                Counter = outputBuffer.Length;
                Salt = 1;
                return;
            }

            if (Salt == 1)
            {
                outputBuffer = new byte[65536];
                // The first source read that returns nothing positive moves on to the signature
                // part within the same call.
                Counter = this.settings.w.Read(outputBuffer);
                if (Counter > 0)
                {
                    return;
                }

                Salt = 3;
            }

            if (Salt == 3)
            {
                ByteBuffer part = new ByteBuffer();
                part.Append(SftpConnectionBase.CrLfBytes);
                part.AppendText(boundary);
                part.Append(SftpConnectionBase.CrLfBytes);
                part.AppendText("Content-Type: application/pkcs7-signature;  \tname=\"smime.p7s\"\r\n");
                part.AppendText("Content-Disposition: attachment; filename=\"smime.p7s\"\r\n");
                // settings.d, set from binary, chooses between the raw signature bytes and
                // PemCodec.Transform of them, matching the Content-Transfer-Encoding header
                // written here.
                if (this.settings.d)
                {
                    part.AppendText("Content-Transfer-Encoding: binary\r\n\r\n");
                }
                else
                {
                    part.AppendText("Content-Transfer-Encoding: base64\r\n\r\n");
                }

                byte[] content = null;
                // With hashAlgorithm 0, content stays null, and GetDigestAlgorithm rejects 0, so
                // Sign throws.
                if (hashAlgorithm != 0)
                {
                    content = this.settings.w.M() as byte[];
                }

                byte[] signature = Sign(content);
                part.Append(this.settings.d ? signature : PemCodec.Transform(signature, 0, signature.Length, true));
                part.Append(SftpConnectionBase.DoubleCrLfBytes);
                part.AppendText(StringJoiner.JoinStrings<string, string>(boundary, "--", 505, 'Ƌ'));
                part.Append(SftpConnectionBase.CrLfBytes);
                outputBuffer = part.ToArray();
                Counter = outputBuffer.Length;
                // Salt 4 has no branch, so the next FillBuffer leaves Counter at zero and the
                // stream ends.
                Salt = 4;
            }
        }

        public byte[] Sign(byte[] b)
        {
            // Uses the settings stored by the constructor; a second signer is added only when
            // settings.T, set from secondCertificate, is not null.
            byte[] signature = BuildSignedData(b, signingCertificate, hashAlgorithm, this.settings.e, this.settings.U, includeChain, this.settings.T);
            return signature;
        }

        public static byte[] BuildSignedData(byte[] digest, Certificate certificate, int hashAlgorithm, bool signedAttributes, bool includeCertificates, bool includeChain, Certificate secondCertificate)
        {
            // Builds one signer info per certificate from the same digest and algorithm. It then
            // sets version 1, the digest algorithm, an encapsulated content info holding an
            // AsnNullElement with SetAcceptsInput(false), the optional certificate set and the
            // signer infos. The result is wrapped in an outer ContentTypeSelector, whose encoding
            // is returned.
            try
            {
                CertificateList certificates = ParseCertificate(certificate);
                CertificateList secondCertificates = secondCertificate == null ? null : ParseCertificate(secondCertificate);
                DigestAlgorithmIdentifier algorithm = GetDigestAlgorithm(hashAlgorithm);
                SignerInfo signer = BuildSignerInfo(digest, algorithm, signedAttributes, certificates, certificate);
                SignerInfo secondSigner = secondCertificate == null ? null : BuildSignerInfo(digest, algorithm, signedAttributes, secondCertificates, secondCertificate);
                SignedDataContent2 signedData = new SignedDataContent2();
                signedData.VersionField.b = 1;
                signedData.DigestAlgorithms.AddChild(algorithm);
                signedData.ContentInfo.Attributes.ObjectIdentifier = "1.2.840.113549.1.7.1";
                signedData.ContentInfo.ContentType.j = new AsnNullElement();
                signedData.ContentInfo.ContentType.SetAcceptsInput(false);

                // The signing certificate and its chain go in before the second certificate's; the
                // SetAcceptsInput call after this block receives includeCertificates either way.
                if (includeCertificates)
                {
                    ExtendedCertificateSet certificateSet = new ExtendedCertificateSet();
                    AddCertificateChain(certificateSet, certificate, certificates, includeChain);
                    if (secondCertificate != null)
                    {
                        AddCertificateChain(certificateSet, secondCertificate, secondCertificates, includeChain);
                    }

                    signedData.CertificateItems = certificateSet;
                }

                signedData.CertificateItems.SetAcceptsInput(includeCertificates);
                signedData.SignerInfosField.AddChild(signer);

                if (secondCertificate != null)
                {
                    signedData.SignerInfosField.AddChild(secondSigner);
                }

                ContentTypeSelector contentInfo = new ContentTypeSelector();
                contentInfo.Attributes.ObjectIdentifier = "1.2.840.113549.1.7.2";
                contentInfo.ContentType.j = signedData;
                return contentInfo.GetValueBytes() as byte[];
            } catch (Exception error)
            {
                // An SftpException2 passes through unchanged, keeping its own code; any other
                // exception becomes code 220 with the prefix below.
                if (error is SftpException2)
                {
                    throw (SftpException2)error;
                }

                throw new SftpException2(220, StringJoiner.JoinStrings<string, string>("Unable to prepare signature: ", SftpException2.i(error), 824, '͊'));
            }
        }

        public static SignerInfo BuildSignerInfo(byte[] digest, DigestAlgorithmIdentifier algorithm, bool signedAttributes, CertificateList certificates, Certificate certificate)
        {
            SignerInfo signer = new SignerInfo();
            // With signed attributes, the content type, signing time and given digest form an
            // attribute set, which is encoded, has its first byte set to 49 and is hashed with the
            // same algorithm; that hash replaces digest and is what gets signed. Without them, the
            // given digest is signed directly.
            if (signedAttributes)
            {
                signer.SerialItem.SetAcceptsInput(true);
                CipherFactory contentTypeAttribute = new CipherFactory();
                ((AsnObjectIdentifierElement)contentTypeAttribute.I).ObjectIdentifier = "1.2.840.113549.1.9.3";
                AsnObjectIdentifierElement contentType = new AsnObjectIdentifierElement();
                contentType.ObjectIdentifier = "1.2.840.113549.1.7.1";
                contentTypeAttribute.E.AddChild(contentType);
                signer.SerialItem.AddChild(contentTypeAttribute);
                CipherFactory signingTimeAttribute = new CipherFactory();
                ((AsnObjectIdentifierElement)signingTimeAttribute.I).ObjectIdentifier = "1.2.840.113549.1.9.5";
                AsnUtcTimeElement signingTime = new AsnUtcTimeElement();
                signingTime.SelectUtcTimeTag();
                signingTimeAttribute.E.AddChild(signingTime);
                signer.SerialItem.AddChild(signingTimeAttribute);
                CipherFactory digestAttribute = new CipherFactory();
                ((AsnObjectIdentifierElement)digestAttribute.I).ObjectIdentifier = "1.2.840.113549.1.9.4";
                AsnOctetStringElement digestValue = new AsnOctetStringElement();
                digestValue.Content = digest;
                digestAttribute.E.AddChild(digestValue);
                signer.SerialItem.AddChild(digestAttribute);
                byte[] attributes = signer.SerialItem.GetValueBytes() as byte[];
                attributes[0] = 49;
                digest = ComputeDigest(attributes, algorithm.V.ObjectIdentifier);
            }

            // The digest and its algorithm are encoded together in RsaKeyEncoder; that encoding
            // goes to CharDecoder.L with the certificate's RSA exponent and modulus, and the
            // resulting bytes become the signature value.
            RsaKeyEncoder digestInfo = new RsaKeyEncoder();
            digestInfo.Header.V = algorithm.V;
            digestInfo.DirectoryField.Content = digest;
            byte[] signature = (byte[])CharDecoder.L(digestInfo.GetValueBytes(), certificate.GetRsaExponent(), certificate.GetRsaModulus(), true);
            signer.VersionItem.b = 1;
            // The signer identifier comes from fields of the parsed certificate list, and the
            // IssuerItem slot receives the digest algorithm.
            signer.SidItem.n = certificates.Certificates.N;
            signer.SidItem.T = certificates.Certificates.aht;
            signer.IssuerItem = algorithm;
            signer.DigestItem.V.ObjectIdentifier = "1.2.840.113549.1.1.1";
            signer.SignatureItem.Content = signature;
            return signer;
        }

        public static DigestAlgorithmIdentifier GetDigestAlgorithm(int b)
        {
            DigestAlgorithmIdentifier algorithm = new DigestAlgorithmIdentifier();
            // The codes are not in identifier order: 3 is tested last and selects the identifier
            // that ComputeDigest names sha-224.
            if (b == 1)
            {
                algorithm.V.ObjectIdentifier = "1.3.14.3.2.26";
            }
            else if (b == 2)
            {
                algorithm.V.ObjectIdentifier = "1.2.840.113549.2.5";
            }
            else if (b == 4)
            {
                algorithm.V.ObjectIdentifier = "2.16.840.1.101.3.4.2.1";
            }
            else if (b == 5)
            {
                algorithm.V.ObjectIdentifier = "2.16.840.1.101.3.4.2.2";
            }
            else if (b == 6)
            {
                algorithm.V.ObjectIdentifier = "2.16.840.1.101.3.4.2.3";
            }
            else if (b == 3)
            {
                algorithm.V.ObjectIdentifier = "2.16.840.1.101.3.4.2.4";
            }
            else
            {
                throw new SftpException2(194, "Unrecognized hash algorithm.");
            }

            return algorithm;
        }

        public static CertificateList ParseCertificate(Certificate b)
        {
            CertificateList list = new CertificateList();
            // Any failure while parsing becomes code 10280, with the certificate's issuer name in
            // the message.
            try
            {
                list.G(b.GetProductTag());
            }
            catch (Exception)
            {
                throw new SftpException2(10280, KeyValueEncoder.JoinStrings(new string[5] { "Unable to parse certificate.(Issuer=", b.GetIssuerName(), ", SerialNum=", b.GetSignatureAlgorithm(), ")" }, 'ʒ', 'ˣ'));
            }

            return list;
        }

        public static void AddCertificateChain(ExtendedCertificateSet b, Certificate c, CertificateList k, bool l)
        {
            // The already parsed k is always added first; with l set, chain elements from index 1
            // onward are parsed and added in order, element 0 being skipped, and a null chain adds
            // nothing more.
            ExtendedCertificateChoice choice = new ExtendedCertificateChoice();
            choice.Certificate = k;
            b.AddChild(choice);
            System.Array chain = l ? c.GetChain() : null;
            if (chain != null)
            {
                for (int z = 1; z < chain.Length; z++)
                {
                    ExtendedCertificateChoice next = new ExtendedCertificateChoice();
                    CertificateList parsed = ParseCertificate(((Certificate[])chain)[z]);
                    next.Certificate = parsed;
                    b.AddChild(next);
                }
            }
        }

        private static byte[] ComputeDigest(byte[] b, string c)
        {
            // Maps the algorithm identifier to a HashDigest name, so only the six identifiers
            // GetDigestAlgorithm produces are accepted; anything else throws code 220, and a
            // CryptographicException from hashing is wrapped in SftpException2.
            string name = "";
            if (CodeLengthEncoder.AreStringsEqual<string, string>(c, "1.2.840.113549.2.5", 'ȡ', 533))
            {
                name = "md5";
            }
            else if (CodeLengthEncoder.AreStringsEqual<string, string>(c, "1.3.14.3.2.26", '\u000C', 56))
            {
                name = "sha1";
            }
            else if (CodeLengthEncoder.AreStringsEqual<string, string>(c, "2.16.840.1.101.3.4.2.1", '̯', 795))
            {
                name = "sha-256";
            }
            else if (CodeLengthEncoder.AreStringsEqual<string, string>(c, "2.16.840.1.101.3.4.2.2", 'Ī', 286))
            {
                name = "sha-384";
            }
            else if (CodeLengthEncoder.AreStringsEqual<string, string>(c, "2.16.840.1.101.3.4.2.3", 'ǯ', 475))
            {
                name = "sha-512";
            }
            else if (CodeLengthEncoder.AreStringsEqual<string, string>(c, "2.16.840.1.101.3.4.2.4", 'Κ', 942))
            {
                name = "sha-224";
            }
            else
            {
                throw new SftpException2(220, "Unable to compute message digest.");
            }

            try
            {
                return HashDigest.ComputeHash2(name, b);
            }
            catch (System.Security.Cryptography.CryptographicException error)
            {
                throw new SftpException2(error);
            }
        }

        internal sealed class MimeOptions
        {
            internal bool IsEnabled;

            internal Adler32Checksum Source;

            internal MimeOptions()
            {
            }
        }
   }
}
