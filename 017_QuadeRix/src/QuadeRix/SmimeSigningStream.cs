/*
 * Produces the body of a signed multipart message as a readable stream. Reads advance through
 * stages held in stage: the opening boundary line, then the content read from the source in blocks
 * of up to 65536 bytes, and, once the source returns no more data, a final part holding a detached
 * CMS SignedData signature and the closing boundary. FillBuffer builds the signature only at that
 * point, using a digest taken from the source after its content has been read. The static methods
 * assemble the CMS structure: BuildSignedData combines parsed certificates, a digest algorithm
 * from CreateDigestAlgorithm and one or two SignerInfo values from BuildSignerInfo, which
 * RSA-signs either the digest or a hash of the signed attributes.
 */
namespace QuadeRix {
    /// <summary>
    /// Creates S/MIME container.
    /// </summary>
    internal sealed class SmimeSigningStream : StreamWrapper {
        /// <summary>
        /// Stage runs 0, 1, then 4 once the signature part is built; 3 is set only in passing, and
        /// any value other than 0, 1 or 3 makes FillBuffer produce nothing.
        /// </summary>
        private const int StageHeader = 0;

        private const int StageContent = 1;

        private const int StageSignature = 3;

        private const int StageDone = 4;

        private const int StageLimit = 6;

        /// <summary>
        /// True gives a raw binary signature part instead of base64 text.
        /// </summary>
        private bool binaryEncoding;

        private bool includeSignedAttributes;

        /// <summary>
        /// Number of valid bytes in outputBuffer; input.Count is the read position inside it.
        /// </summary>
        private int bufferLength;

        private byte[] outputBuffer;

        /// <summary>
        /// Holds the boundary with its leading "--" already added, e.g. "--b1" for boundary text
        /// "b1".
        /// </summary>
        private string boundary;

        private int stage;

        private CertificateRecord signerCertificate;

        private CertificateRecord additionalSigner;

        /// <summary>
        /// Entry is the content source, Count the read position in outputBuffer, IsActive the
        /// include-certificates flag and Index the hash algorithm constant.
        /// </summary>
        private MelmeTro.help.mft.pg_upgradeimport_rst.ScanState input;

        /// <summary>
        /// Only stores settings, and nothing is read from the source until the first read; pending
        /// ends up holding includeChain, which Sign passes on as the chain flag.
        /// </summary>
        internal SmimeSigningStream(ListClearer source, string boundaryText, bool binary, bool signedAttributes, bool includeCertificates, bool includeChain, int hashAlgorithm, CertificateRecord signer, CertificateRecord secondSigner) {
            pending = true;
            bufferLength = 0;
            outputBuffer = null;
            input.Entry = source;
            boundary = PathAndCryptoSupport.JoinPaths<string, string>("--", boundaryText, 238, 201);
            binaryEncoding = binary;
            includeSignedAttributes = signedAttributes;
            input.IsActive = includeCertificates;
            pending = includeChain;
            input.Index = hashAlgorithm;
            signerCertificate = signer;
            additionalSigner = secondSigner;
        }

        /// <summary>
        /// Reads a single byte from the container.
        /// </summary>
        /// 
        /// <returns>Next to read byte, or -1 on end of stream.</returns>
        public override int ReadByte() {
            // A refill yields zero bytes only after the closing part has been delivered, which
            // marks end of stream; data bytes are returned as 0 to 255, so -1 cannot be mistaken
            // for one.
            if (input.Count >= bufferLength) {
                FillBuffer();
                if (bufferLength == 0) {
                    return -1;
                }
            }
            return outputBuffer[input.Count++];
        }

        public override int Read(byte[] data) {
            int read = ReadBlock(data, 0, data.Length);
            return read;
        }

        /// <summary>
        /// Reads the data from the container.
        /// </summary>
        /// 
        /// <param name="data">Buffer that will receive the data.</param>
        /// <param name="offset">Offset in the buffer where the data will start.</param>
        /// <param name="count">Number of bytes to read.</param>
        /// 
        /// <returns>Number of bytes that were read.</returns>
        public override int ReadBlock(byte[] data, int offset, int count) {
            int copied = 0;
            for (; copied < count; ) {
                // Keeps refilling until count bytes are copied or a refill yields nothing, so one
                // call can span the boundary line, content and signature part and returns fewer
                // than count only at end of stream.
                if (input.Count >= bufferLength) {
                    FillBuffer();
                }
                if (bufferLength <= 0) {
                    break;
                }
                int chunk = MathHelper.ComputeMinimum(count - copied, bufferLength - input.Count, 556, 554);
                UtilityHelpers.CopyArray(outputBuffer, input.Count, data, offset + copied, chunk);
                copied += chunk;
                input.Count += chunk;
            }
            return copied;
        }

        /// <summary>
        /// Returns the length of the data in the container.
        /// </summary>
        /// 
        /// <returns>The length of the data remaining to be read from the container.</returns>
        public override int GetAvailable() {
            // Counts unread buffered bytes plus what the source reports; the signature part is not
            // counted until FillBuffer has built it.
            int available = bufferLength - input.Count + input.Entry.GetAvailable();
            int result = available > 0 ? available : 0;
            return result;
        }

        /// <summary>
        /// Flushes the underlying stream.
        /// </summary>
        public override void Flush() {
            input.Entry.Flush();
        }

        /// <summary>
        /// Every call discards the previous buffer and produces the next one for the current stage.
        /// </summary>
        private void FillBuffer() {
            input.Count = 0;
            bufferLength = 0;
            switch (stage) {
            case StageHeader:
                outputBuffer = EncodingHelper.EncodeDefault(PathAndCryptoSupport.JoinPaths<string, string>(boundary, "\r\n", 454, 481));
                bufferLength = outputBuffer.Length;
                stage = StageContent;
                return;

            // A positive read returns a content block; a read of zero or less switches to the
            // signature stage and falls through in the same call, so no empty buffer is returned
            // between content and signature.
            case StageContent:
                outputBuffer = new byte[65536];
                bufferLength = input.Entry.Read(outputBuffer);
                if (bufferLength > 0) {
                    return;
                }
                stage = StageSignature;
                break;

            case StageSignature:
                break;

            default:
                return;
            }

            // The final part is CRLF, the boundary, CRLF, its headers and a blank line, the
            // signature, crLfBytesFull, then the boundary with "--" appended as the closing
            // delimiter; for boundary text "b1" it ends with "--b1--" and CRLF.
            ByteBuffer5 part = new ByteBuffer5();
            part.Append(SessionBase.crLfBytes);
            part.AppendText(boundary);
            part.Append(SessionBase.crLfBytes);
            part.AppendText("Content-Type: application/pkcs7-signature;  \tname=\"smime.p7s\"\r\n");
            part.AppendText("Content-Disposition: attachment; filename=\"smime.p7s\"\r\n");
            if (binaryEncoding) {
                part.AppendText("Content-Transfer-Encoding: binary\r\n\r\n");
            } else {
                part.AppendText("Content-Transfer-Encoding: base64\r\n\r\n");
            }
            byte[] digest = null;
            // A digest is requested from the source only for a non-zero hash constant; with zero,
            // CreateDigestAlgorithm rejects the constant with code 194, so no signature is
            // produced.
            if (input.Index != 0) {
                digest = input.Entry.o();
            }
            byte[] signature = Sign(digest);
            // In text mode the signature bytes go through ConvertBytes to match the base64 header.
            part.Append(binaryEncoding ? signature : EncodingHelper.ConvertBytes(signature, 0, signature.Length, true));
            part.Append(SessionBase.crLfBytesFull);
            part.AppendText(PathAndCryptoSupport.JoinPaths<string, string>(boundary, "--", 354, 325));
            part.Append(SessionBase.crLfBytes);
            outputBuffer = part.ToArray();
            bufferLength = outputBuffer.Length;
            stage = StageDone;
        }

        /// <summary>
        /// Builds the S/MIME signature for the message digest.
        /// </summary>
        /// 
        /// <param name="digest">Digest of the message.</param>
        /// 
        /// <returns>Encoded signature bytes.</returns>
        /// 
        /// <exception cref="ConnectionException" />
        public byte[] Sign(byte[] digest) {
            // Takes the certificate flag from input.IsActive and the chain flag from pending, and
            // always builds a detached signature.
            return BuildSignedData(digest, signerCertificate, input.Index, includeSignedAttributes, input.IsActive, pending, additionalSigner);
        }

        /// <summary>
        /// Wraps the message digest in S/MIME signature.
        /// </summary>
        /// 
        /// <param name="digest">Message digest bytes.</param>
        /// <param name="signer">Sender's certificate.</param>
        /// <param name="hashAlgorithm">Hash algorithm constant.</param>
        /// <param name="signedAttributes">Specifies whether signed attributes are included.</param>
        /// <param name="includeCertificates">Specifies whether certificates are included in the signature.</param>
        /// <param name="includeChain">Specifies whether the certificate chain is included.</param>
        /// <param name="secondSigner">Certificate of an additional signer, or null.</param>
        /// 
        /// <returns>Encoded signature bytes.</returns>
        /// 
        /// <exception cref="ConnectionException" />
        public static byte[] BuildSignedData(byte[] digest, CertificateRecord signer, int hashAlgorithm, bool signedAttributes, bool includeCertificates, bool includeChain, CertificateRecord secondSigner) {
            // Passes null content, which makes the SignedData detached.
            return BuildSignedData(digest, signer, hashAlgorithm, signedAttributes, includeCertificates, includeChain, secondSigner, null);
        }

        /// <param name="content">The content the signed data carries (an opaque signature), or null for a detached one.</param>
        public static byte[] BuildSignedData(byte[] digest, CertificateRecord signer, int hashAlgorithm, bool signedAttributes, bool includeCertificates, bool includeChain, CertificateRecord secondSigner, byte[] content) {
            byte[] encoded;
            try {
                // Both certificates are parsed before any signing, so a bad certificate fails with
                // code 10280 first.
                ContentSequenceParser signerCert = ParseCertificate(signer);
                ContentSequenceParser secondCert = secondSigner == null ? null : ParseCertificate(secondSigner);
                DigestAlgorithm algorithm = CreateDigestAlgorithm(hashAlgorithm);
                // Both signers sign the same digest with the same algorithm.
                SignerInfo signerInfo = BuildSignerInfo(digest, algorithm, signedAttributes, signerCert, signer);
                SignerInfo secondInfo = secondSigner == null ? null : BuildSignerInfo(digest, algorithm, signedAttributes, secondCert, secondSigner);
                SignedData signedData = new SignedData();
                signedData.Version.y = 1;
                // DigestAlgorithms holds one entry even with two signers, because both use the
                // same algorithm; the content type is set to id-data.
                signedData.DigestAlgorithms.AddChild(algorithm);
                signedData.ContentData.ContentInfo.Oid = "1.2.840.113549.1.7.1";
                // Null content leaves only a NullDecoder in the content slot, giving a detached
                // signature; otherwise the bytes are embedded as an OctetString2.
                if (content == null) {
                    signedData.ContentData.ContentHandler.inner = new NullDecoder();
                } else {
                    OctetString2 data = new OctetString2();
                    data.content = content;
                    signedData.ContentData.ContentHandler.inner = data;
                }
                signedData.ContentData.ContentHandler.SetLengthKnown(content != null);
                // Certificates are added only on request: the signer's first, then the second
                // signer's, each followed by its chain when includeChain is set.
                if (includeCertificates) {
                    CertificateSet certificates = new CertificateSet();
                    AddCertificates(certificates, signer, signerCert, includeChain);
                    if (secondSigner != null) {
                        AddCertificates(certificates, secondSigner, secondCert, includeChain);
                    }
                    signedData.Certificates = certificates;
                }
                signedData.Certificates.SetLengthKnown(includeCertificates);
                signedData.SignerInfos.AddChild(signerInfo);
                if (secondSigner != null) {
                    signedData.SignerInfos.AddChild(secondInfo);
                }
                // The SignedData is wrapped in a ContentInfo typed as signedData and encoded in
                // one step.
                ContentInfoParser contentInfo = new ContentInfoParser();
                contentInfo.ContentInfo.Oid = "1.2.840.113549.1.7.2";
                contentInfo.ContentHandler.inner = signedData;
                encoded = contentInfo.Encode();
            } catch (System.Exception error) {
                // A ConnectionException from the helpers passes through with its own code; any
                // other failure becomes code 220 with the prefix "Unable to prepare signature: ".
                if (error is ConnectionException) {
                    throw (ConnectionException)error;
                }
                throw new ConnectionException(220, PathAndCryptoSupport.JoinPaths<string, string>("Unable to prepare signature: ", ConnectionException.GetExceptionText(error), 270, 297));
            }
            return encoded;
        }

        /// <summary>
        /// Generates PKCS7 signer information.
        /// </summary>
        /// 
        /// <param name="digest">Message digest bytes.</param>
        /// <param name="algorithm">Hash algorithm.</param>
        /// <param name="signedAttributes">Specifies whether signed attributes are included.</param>
        /// <param name="certificate">Parsed certificate of the signer.</param>
        /// <param name="signer">Certificate holding the key to sign.</param>
        /// 
        /// <returns>PKCS7 signer information.</returns>
        /// 
        /// <exception cref="ConnectionException" />
        public static SignerInfo BuildSignerInfo(byte[] digest, DigestAlgorithm algorithm, bool signedAttributes, ContentSequenceParser certificate, CertificateRecord signer) {
            SignerInfo info = new SignerInfo();
            // With signed attributes, the RSA signature covers a hash of three attributes instead
            // of the message digest: content type id-data, the signing time taken now, and the
            // message digest itself.
            if (signedAttributes) {
                info.SignedAttributes.SetLengthKnown(true);
                MacData contentType = new MacData();
                contentType.Version.Oid = "1.2.840.113549.1.9.3";
                ObjectIdentifierDecoder dataType = new ObjectIdentifierDecoder();
                dataType.Oid = "1.2.840.113549.1.7.1";
                contentType.Data.AddChild(dataType);
                info.SignedAttributes.AddChild(contentType);
                MacData signingTime = new MacData();
                signingTime.Version.Oid = "1.2.840.113549.1.9.5";
                TimeValue now = new TimeValue();
                now.ResolveTagByYear();
                signingTime.Data.AddChild(now);
                info.SignedAttributes.AddChild(signingTime);
                MacData messageDigest = new MacData();
                messageDigest.Version.Oid = "1.2.840.113549.1.9.4";
                OctetString2 digestValue = new OctetString2();
                digestValue.content = digest;
                messageDigest.Data.AddChild(digestValue);
                info.SignedAttributes.AddChild(messageDigest);
                byte[] attributes = info.SignedAttributes.Encode();
                // Sets the first byte, the tag, to 49 (0x31, the DER SET tag) before hashing,
                // because CMS computes this hash over the attributes encoded as a SET OF.
                attributes[0] = 49;
                // The attribute hash uses the same algorithm as the message digest, mapped through
                // ComputeDigest's OID table.
                digest = ComputeDigest(attributes, algorithm.PrefixCodec.Oid);
            }
            // The digest is wrapped with its algorithm and passed to RsaPkcs1Padding with the
            // signer's RSA modulus and exponent; without signed attributes the caller's digest is
            // signed directly, so it must already have been computed with this algorithm.
            AlgorithmWithParameters digestInfo = new AlgorithmWithParameters();
            digestInfo.Algorithm.PrefixCodec = algorithm.PrefixCodec;
            digestInfo.Parameters.content = digest;
            byte[] signature = RsaPkcs1Padding.EncryptWithPadding(digestInfo.Encode(), signer.GetRsaModulus(), signer.GetRsaExponent(), true);
            info.Version.y = 1;
            info.SignerIdentifier.I = certificate.SignedData.q;
            info.SignerIdentifier.l = certificate.SignedData.i;
            info.DigestAlgorithm = algorithm;
            // rsaEncryption is recorded as the signature algorithm whatever hash is used.
            info.SignatureAlgorithm.PrefixCodec.Oid = "1.2.840.113549.1.1.1";
            info.SignatureValue.content = signature;
            return info;
        }

        /// <summary>
        /// Gets digest algorithm OID by algorithm constant.
        /// </summary>
        /// 
        /// <param name="algorithm">Algorithm constant (SHA-1, SHA-256, etc.)</param>
        /// 
        /// <returns>DigestAlgorithm class instance.</returns>
        /// 
        /// <exception cref="ConnectionException" />
        public static DigestAlgorithm CreateDigestAlgorithm(int algorithm) {
            DigestAlgorithm digest = new DigestAlgorithm();
            // Constants map to OIDs that ComputeDigest names as 1 sha1, 2 md5, 3 sha-224, 4
            // sha-256, 5 sha-384 and 6 sha-512; any other value, including 0, throws code 194.
            if (algorithm == 1) {
                digest.PrefixCodec.Oid = "1.3.14.3.2.26";
            } else if (algorithm == 2) {
                digest.PrefixCodec.Oid = "1.2.840.113549.2.5";
            } else if (algorithm == 4) {
                digest.PrefixCodec.Oid = "2.16.840.1.101.3.4.2.1";
            } else if (algorithm == 5) {
                digest.PrefixCodec.Oid = "2.16.840.1.101.3.4.2.2";
            } else if (algorithm == 6) {
                digest.PrefixCodec.Oid = "2.16.840.1.101.3.4.2.3";
            } else if (algorithm == 3) {
                digest.PrefixCodec.Oid = "2.16.840.1.101.3.4.2.4";
            } else {
                throw new ConnectionException(194, "Unrecognized hash algorithm.");
            }
            return digest;
        }

        /// <summary>
        /// Parses the certificate of a certificate record.
        /// </summary>
        /// 
        /// <param name="certificate">Certificate record.</param>
        /// 
        /// <returns>Parsed certificate.</returns>
        /// 
        /// <exception cref="ConnectionException" />
        public static ContentSequenceParser ParseCertificate(CertificateRecord certificate) {
            ContentSequenceParser parsed = new ContentSequenceParser();
            try {
                // Any decoding failure is replaced by code 10280, with a message built from two
                // values read from the certificate record.
                parsed.DecodeExact(certificate.GetCertBytes());
            } catch (System.Exception) {
                string[] parts = new string[5];
                parts[0] = "Unable to parse certificate.(Issuer=";
                parts[1] = certificate.GetSerialNumber();
                parts[2] = ", SerialNum=";
                parts[3] = certificate.GetFriendlyName();
                parts[4] = ")";
                throw new ConnectionException(10280, MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 663, 680));
            }
            return parsed;
        }

        /// <summary>
        /// Appends the certificate and optionally its chain to the CMS signature.
        /// </summary>
        /// 
        /// <param name="certificates">Certificate set of the CMS signature.</param>
        /// <param name="certificate">Signer's certificate.</param>
        /// <param name="parsed">Parsed signer's certificate.</param>
        /// <param name="includeChain">Specifies whether the rest of the chain is appended.</param>
        public static void AddCertificates(CertificateSet certificates, CertificateRecord certificate, ContentSequenceParser parsed, bool includeChain) {
            CertificateChoice choice = new CertificateChoice();
            choice.Certificate = parsed;
            certificates.AddChild(choice);
            // Chain entries start at index 1, so index 0 is skipped, and the signer's own parsed
            // certificate is already first in the set; a null chain, or includeChain false, adds
            // only that certificate.
            CertificateRecord[] chain = includeChain ? certificate.GetChain() : null;
            if (chain != null) {
                for (int index = 1; index < chain.Length; index++) {
                    CertificateChoice next = new CertificateChoice();
                    // Each chain certificate is parsed here, so one unreadable entry fails the
                    // whole signature with code 10280.
                    next.Certificate = ParseCertificate(chain[index]);
                    certificates.AddChild(next);
                }
            }
        }

        /// <summary>
        /// Generates hash on the input value.
        /// </summary>
        /// 
        /// <param name="input">Input value.</param>
        /// <param name="digestAlgorithmId">Hash algorithm OID.</param>
        /// 
        /// <returns>Hash.</returns>
        /// 
        /// <exception cref="ConnectionException" />
        private static byte[] ComputeDigest(byte[] input, string digestAlgorithmId) {
            string algorithmName = "";
            // The OID picks the name passed to Hasher; an OID outside these six throws code 220.
            if (TextHelper2.Matches<string, string>(digestAlgorithmId, "1.2.840.113549.2.5", 1017, 974)) {
                algorithmName = "md5";
            } else if (TextHelper2.Matches<string, string>(digestAlgorithmId, "1.3.14.3.2.26", 294, 273)) {
                algorithmName = "sha1";
            } else if (TextHelper2.Matches<string, string>(digestAlgorithmId, "2.16.840.1.101.3.4.2.1", 680, 671)) {
                algorithmName = "sha-256";
            } else if (TextHelper2.Matches<string, string>(digestAlgorithmId, "2.16.840.1.101.3.4.2.2", 110, 89)) {
                algorithmName = "sha-384";
            } else if (TextHelper2.Matches<string, string>(digestAlgorithmId, "2.16.840.1.101.3.4.2.3", 100, 83)) {
                algorithmName = "sha-512";
            } else if (TextHelper2.Matches<string, string>(digestAlgorithmId, "2.16.840.1.101.3.4.2.4", 601, 622)) {
                algorithmName = "sha-224";
            } else {
                throw new ConnectionException(220, "Unable to compute message digest.");
            }

            byte[] hash;
            // CryptographicException from hashing is wrapped in ConnectionException, and other
            // exception types pass through unchanged.
            try {
                hash = Hasher.ComputeHashOf(algorithmName, input);
            } catch (System.Security.Cryptography.CryptographicException error) {
                throw new ConnectionException(error);
            }
            return hash;
        }

        /// <summary>
        /// Returns a new MD5 instance on every call.
        /// </summary>
        internal static object CreateMd5(int key1, int key2)
        {
            return System.Security.Cryptography.MD5.Create();
        }
    }
}
