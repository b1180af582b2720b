/*
 * Performs S/MIME signing, encryption, decryption and verification on one SmimeMessage through
 * Windows CryptoAPI wrappers. Every operation reads and rewrites the same message state: RawData
 * holds the current body, Headers the current MIME headers, and ContentTypeHeader the header block
 * of the content before it was wrapped. ReadContent fills RawData by draining the message's api,
 * and Finish hands RawData to Output and, when an api is set, empties it. The combined methods
 * chain the single ones: SignThenEncrypt signs opaquely and then encrypts, and DecryptAndVerify
 * decrypts and then verifies. Each operation calls ComputeHash on the inner content it produced or
 * consumed.
 */
namespace AS2Connector34y
{
    using System;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Text;
    using nsoftware.Sys.Internal.Public;
    using System.Security.Cryptography.X509Certificates;

    internal sealed class SmimeProcessor
    {
        /// <summary>
        /// Handed to CryptoAPI as pfnGetSignerCertificate in VerifyMessage, together with the known
        /// signer certificate's handle as its argument.
        /// </summary>
        private SystemCrypto.CryptGetSignerCertificateCallbackDelegate signerCertificateCallback;
        /// <summary>
        /// Holds the message being processed in its Certificate field; all methods read and replace
        /// that message's RawData and Headers in place.
        /// </summary>
        private CertificateEntries.CertificateEntry entry;
        /// <summary>
        /// Stores a reference to the message, so the results of every operation are seen by the
        /// caller through the same SmimeMessage object.
        /// </summary>
        public SmimeProcessor(SmimeMessage message)
        {
            this.entry.Certificate = ((SmimeMessage) null);
            SmimeMessage message2 = message;
            this.entry.Certificate = message2;
        }        
        /// <summary>
        /// Reads the api in 64 KiB chunks until Tw returns zero or less, then stores a copy of the
        /// accumulated bytes as RawData; with no api set, RawData is left as it is.
        /// </summary>
        protected internal void ReadContent()
        {
            if (this.entry.Certificate.api != null)
            {
                int num = 0;
                byte[] buffer = new byte[0x10000];
                ByteBuffer stream = new ByteBuffer();
                while ((num = this.entry.Certificate.api.Tw(buffer)) > 0)
                {
                    stream.AppendRange(buffer, 0, num);
                }
                this.entry.Certificate.RawData = CertificateCodec.CopyBytes(stream.ToArray());
            }
        }

        /// <summary>
        /// Writes the result to Output if one is set; when the content came from an api, RawData is
        /// then reset to an empty array.
        /// </summary>
        protected internal void Finish()
        {
            if (this.entry.Certificate.Output != null)
            {
                this.entry.Certificate.Output.Tp(this.entry.Certificate.RawData);
            }
            if (this.entry.Certificate.api != null)
            {
                this.entry.Certificate.RawData = ComponentBase.EmptyBytes;
            }
        }

        /// <summary>
        /// Encrypts the whole MIME entity (headers, CRLF, body) for the recipient certificates and
        /// replaces the message with an application/pkcs7-mime enveloped-data wrapper.
        /// </summary>
        public void EncryptMessage()
        {
            this.CheckEncryptionCertificate();
            // A message without headers is treated as Latin-1 plain text with 8bit transfer
            // encoding, so the encrypted entity has a Content-Type.
            if (this.entry.Certificate.Headers.Q() == 0)
            {
                this.entry.Certificate.Headers.Add(new NameValue("Content-Type", "text/plain; charset=\"iso-8859-1\""));
                this.entry.Certificate.Headers.Add(new NameValue("Content-Transfer-Encoding", "8bit"));
            }
            // The entity is the Latin-1 header block followed by CRLF and the body, the same
            // layout that ExtractHeaders splits after decryption.
            byte[] buffer2 = new ByteBuffer().Append(CertificateCodec.EncodeLatin(this.entry.Certificate.BuildHeaders())).Append(ComponentBase.CrLfBytes).Append(this.entry.Certificate.RawData).ToArray();
            byte[] encrypted = this.EncryptData(buffer2);
            // The hash is taken over the plaintext entity before the headers are replaced, so it
            // reflects the content that was encrypted.
            this.entry.Certificate.ComputeHash(buffer2);
            buffer2 = null;
            // ContentTypeHeader keeps the inner entity's headers, because Headers is cleared next
            // and refilled with the outer wrapper headers.
            this.entry.Certificate.ContentTypeHeader = this.entry.Certificate.BuildHeaders();
            this.entry.Certificate.Headers.Clear();
            this.entry.Certificate.Headers.Add(new NameValue("Mime-Version", "1.0"));
            this.entry.Certificate.Headers.Add(new NameValue("Content-Type", "application/pkcs7-mime; smime-type=enveloped-data; name=\"smime.p7m\""));
            if (this.entry.Certificate.ApplyBase64Encoding)
            {
                this.entry.Certificate.Headers.Add(new NameValue("Content-Transfer-Encoding", "base64"));
            }
            this.entry.Certificate.Headers.Add(new NameValue("Content-Disposition", "attachment; filename=\"smime.p7m\""));
            // The body goes through TransformSegment only when ApplyBase64Encoding is set,
            // matching the base64 Content-Transfer-Encoding header added above; otherwise the
            // enveloped data is stored as returned.
            if (this.entry.Certificate.ApplyBase64Encoding)
            {
                this.entry.Certificate.RawData = CertificateCodec.TransformSegment(encrypted, 0, encrypted.Length);
            }
            else
            {
                this.entry.Certificate.RawData = encrypted;
            }
        }

        /// <summary>
        /// Signs the content either as multipart/signed, with the signature as a second part
        /// (IncludeSignerInfo set), or as a single application/pkcs7-mime signed-data body.
        /// </summary>
        public void SignMessage()
        {
            this.CheckSigningCertificate();
            MimeBuilder mime = (MimeBuilder) this.entry.Certificate.MimeBuilder;
            mime.PerformAction(5);
            mime.SetText("");
            // Two fresh parts are set up: part 0 carries the content and part 1 is a placeholder
            // for the signature.
            mime.GetParts().Clear();
            mime.GetParts().Add(new MimePart());
            mime.GetParts().Add(new MimePart());
            byte[] buffer2;
            // Without message headers, part 0 becomes Latin-1 text/plain; otherwise the message's
            // own headers are parsed into part 0.
            if (this.entry.Certificate.Headers.Q() == 0)
            {
                mime.GetPart(0).SetEncoding(0);
                mime.GetPart(0).SetContentType("text/plain");
                mime.GetPart(0).ParseContentType("charset=\"iso-8859-1\"");
            }
            else
            {
                mime.GetPart(0).SetEncoding(3);
                mime.GetPart(0).ParseHeaders(this.entry.Certificate.BuildHeaders());
            }
            // ContentTypeHeader records part 0's headers, which are the headers of the content as
            // signed.
            this.entry.Certificate.ContentTypeHeader = mime.GetPart(0).HeaderText();
            if (this.entry.Certificate.IncludeSignerInfo)
            {
                mime.SetBoundary("boundary");
                string str2 = string.Empty;
                // The digest OID is mapped to the micalg parameter of multipart/signed; an OID
                // outside the six listed adds no micalg parameter at all.
                if (this.entry.Certificate.DigestAlgorithm == "1.3.14.3.2.26")
                {
                    str2 = "; micalg=sha1";
                }
                else if (this.entry.Certificate.DigestAlgorithm == "1.2.840.113549.2.5")
                {
                    str2 = "; micalg=md5";
                }
                else if (this.entry.Certificate.DigestAlgorithm == "2.16.840.1.101.3.4.2.1")
                {
                    str2 = "; micalg=sha-256";
                }
                else if (this.entry.Certificate.DigestAlgorithm == "2.16.840.1.101.3.4.2.2")
                {
                    str2 = "; micalg=sha-384";
                }
                else if (this.entry.Certificate.DigestAlgorithm == "2.16.840.1.101.3.4.2.3")
                {
                    str2 = "; micalg=sha-512";
                }
                else if (this.entry.Certificate.DigestAlgorithm == "2.16.840.1.101.3.4.2.4")
                {
                    str2 = "; micalg=sha-224";
                }
                mime.SetCurrentPartType("multipart/signed; protocol=\"application/pkcs7-signature\"" + str2);
                mime.GetPart(0).SetData(this.entry.Certificate.RawData);
                // Part 1 is left empty so that the rendered output can be cut at its closing
                // delimiter later and the signature spliced in.
                mime.GetPart(1).SetData(ComponentBase.EmptyBytes);
                if (this.entry.Certificate.SkipBase64Encoding)
                {
                    mime.GetPart(1).SetEncoding(4);
                }
                else
                {
                    mime.GetPart(1).SetEncoding(2);
                }
                mime.GetPart(1).SetContentType("application/pkcs7-signature");
                mime.GetPart(1).ParseContentType("name=\"smime.p7s\"");
                mime.GetPart(1).SetDisposition("attachment; filename=\"smime.p7s\"");
                mime.PerformAction(4);
                ByteBuffer stream = new ByteBuffer();
                stream.AssignAll(mime.GetContentBytes());
                byte[] boundaryBytes = CertificateCodec.EncodeLatin(mime.GetBoundaryString());
                // The signed bytes are cut from the rendered multipart text: they begin after the
                // first boundary and its CRLF, and end before the CRLF and "--" that precede the
                // next boundary. For example, with boundary "boundary" and content starting
                // "--boundary\r\n", the match is at 2, so the part starts at 2 + 8 + 2 = 12.
                int num = stream.FindInBuffer(boundaryBytes) + mime.GetBoundaryString().Length + 2;
                int num2 = stream.FindFrom(boundaryBytes, num) - 2 - 2;
                buffer2 = stream.Slice(num, num2);
            }
            else
            {
                // Opaque signing covers part 0's header text, a CRLF and the raw body.
                buffer2 = new ByteBuffer().Append(CertificateCodec.EncodeLatin(mime.GetPart(0).HeaderText())).Append(ComponentBase.CrLfBytes).Append(this.entry.Certificate.RawData).ToArray();
            }
            this.entry.Certificate.ComputeHash(buffer2);
            byte[] hash = null;
            // The hash computed above goes to SignMessageCore only when the HashAlgorithm code
            // agrees with the digest OID (1 sha1, 2 md5, 4 sha-256, 5 sha-384, 6 sha-512, 3
            // sha-224); for any other pairing, null is passed.
            if (this.entry.Certificate.HashAlgorithm == 1 && (this.entry.Certificate.DigestAlgorithm == "1.3.14.3.2.26"))
            {
                hash = this.entry.Certificate.HashValue;
            }
            else if (this.entry.Certificate.HashAlgorithm == 2 && (this.entry.Certificate.DigestAlgorithm == "1.2.840.113549.2.5"))
            {
                hash = this.entry.Certificate.HashValue;
            }
            else if (this.entry.Certificate.HashAlgorithm == 4 && (this.entry.Certificate.DigestAlgorithm == "2.16.840.1.101.3.4.2.1"))
            {
                hash = this.entry.Certificate.HashValue;
            }
            else if (this.entry.Certificate.HashAlgorithm == 5 && (this.entry.Certificate.DigestAlgorithm == "2.16.840.1.101.3.4.2.2"))
            {
                hash = this.entry.Certificate.HashValue;
            }
            else if (this.entry.Certificate.HashAlgorithm == 6 && (this.entry.Certificate.DigestAlgorithm == "2.16.840.1.101.3.4.2.3"))
            {
                hash = this.entry.Certificate.HashValue;
            }
            else if (this.entry.Certificate.HashAlgorithm == 3 && (this.entry.Certificate.DigestAlgorithm == "2.16.840.1.101.3.4.2.4"))
            {
                hash = this.entry.Certificate.HashValue;
            }
            // IncludeSignerInfo is passed through, so the form of the signature follows the same
            // choice as the MIME layout above.
            byte[] signature = SystemCrypto.SignMessageCore(buffer2, hash, this.entry.Certificate.SigningCertificate.GetNativeHandle(), this.entry.Certificate.IncludeCertificates, CertificateCodec.EncodeLatin(this.entry.Certificate.DigestAlgorithm), this.entry.Certificate.IncludeSignerInfo);
            if (this.entry.Certificate.IncludeSignerInfo)
            {
                ByteBuffer stream2 = new ByteBuffer();
                stream2.AssignAll(mime.GetContentBytes());
                // Removing boundary length + 8 bytes strips the closing delimiter "\r\n--" +
                // boundary + "--\r\n" after the empty part 1; with boundary "boundary" that is 8 +
                // 8 = 16 bytes. The signature is then appended as part 1's body, and the delimiter
                // is written again.
                stream2.RemoveFrom(mime.GetContentBytes().Length - mime.GetBoundaryString().Length - 8);
                stream2.Append(this.entry.Certificate.SkipBase64Encoding ? signature : CertificateCodec.TransformSegment(signature, 0, signature.Length));
                stream2.Append(CertificateCodec.EncodeLatin("\r\n--" + mime.GetBoundaryString() + "--\r\n"));
                this.entry.Certificate.RawData = stream2.ToArray();
                this.entry.Certificate.AddHeader(mime.GetException());
            }
            else
            {
                // In the opaque form, the outer headers are replaced with signed-data wrapper
                // headers, and the body is the signature blob, run through TransformSegment when
                // ApplyBase64Encoding is set.
                this.entry.Certificate.Headers.Clear();
                this.entry.Certificate.Headers.Add(new NameValue("Mime-Version", "1.0"));
                this.entry.Certificate.Headers.Add(new NameValue("Content-Type", "application/pkcs7-mime; smime-type=signed-data; name=\"smime.p7m\""));
                if (this.entry.Certificate.ApplyBase64Encoding)
                {
                    this.entry.Certificate.Headers.Add(new NameValue("Content-Transfer-Encoding", "base64"));
                }
                this.entry.Certificate.Headers.Add(new NameValue("Content-Disposition", "attachment; filename=\"smime.p7m\""));
                if (this.entry.Certificate.ApplyBase64Encoding)
                {
                    this.entry.Certificate.RawData = CertificateCodec.TransformSegment(signature, 0, signature.Length);
                }
                else
                {
                    this.entry.Certificate.RawData = signature;
                }
            }
        }

        public void SignThenEncrypt()
        {
            // IncludeSignerInfo is switched off for the signing step so that SignMessage emits a
            // pkcs7-mime signed-data body with its own headers; the caller's setting is put back
            // before encryption.
            bool includeSignerInfo = this.entry.Certificate.IncludeSignerInfo;
            this.entry.Certificate.IncludeSignerInfo = false;
            this.SignMessage();
            this.entry.Certificate.IncludeSignerInfo = includeSignerInfo;
            // ContentTypeHeader is rebuilt to describe the signed-data entity instead of the
            // signed text's headers left there by SignMessage.
            this.entry.Certificate.ContentTypeHeader = "Content-Type: application/pkcs7-mime; smime-type=signed-data; name=\"smime.p7m\"\r\n";
            if (this.entry.Certificate.ApplyBase64Encoding)
            {
                SmimeMessage message = this.entry.Certificate;
                message.ContentTypeHeader = message.ContentTypeHeader + "Content-Transfer-Encoding: base64\r\n";
            }
            SmimeMessage message2 = this.entry.Certificate;
            message2.ContentTypeHeader += "Content-Disposition: attachment; filename=\"smime.p7m\"\r\n";
            // EncryptMessage finds the signed-data headers set by SignMessage, so it encrypts them
            // together with the signature body as one entity.
            this.EncryptMessage();
        }

        public void DecryptMessage()
        {
            // Decryption uses the store described by the signing certificate, so its handle is
            // checked first; the decrypted entity replaces RawData, is hashed, and is then split
            // into headers and body.
            this.CheckSigningCertificate();
            this.DecryptData(DecodeSmimeBytes(this.entry.Certificate.RawData));
            this.entry.Certificate.ComputeHash(this.entry.Certificate.RawData);
            this.ExtractHeaders();
        }
        /// <summary>
        /// Handles either a single signed-data body (at most one part after parsing) or
        /// multipart/signed (two or more parts); on success RawData holds the signed content and
        /// its headers are moved onto the message.
        /// </summary>
        public void VerifyMessage()
        {
            int outBufLen = 0;
            uint dwFlags = 0;
            MimeBuilder mime = (MimeBuilder) this.entry.Certificate.MimeBuilder;
            SMIMECryptProv cryptProv = new SMIMECryptProv(this.entry.Certificate.CryptoProvider, 4026531840u);
            IntPtr zero = System.IntPtr.Zero;
            try
            {
                CRYPT_VERIFY_MESSAGE_PARA pPara = new CRYPT_VERIFY_MESSAGE_PARA();
                pPara.cbSize = Marshal.SizeOf(pPara);
                // 0x10001 combines the CryptoAPI X509_ASN_ENCODING and PKCS_7_ASN_ENCODING flags.
                pPara.dwMsgAndCertEncodingType = 0x10001;
                pPara.hCryptProv = cryptProv.Deref();
                // A known signer certificate is handed to the callback as its argument; without
                // one, a new Certificate is created and no callback is set, leaving the signer
                // lookup to CryptoAPI's default.
                if (this.HasSignerCertificate())
                {
                    pPara.pfnGetSignerCertificate = this.signerCertificateCallback;
                    pPara.pvGetArg = this.entry.Certificate.SignerCertificate.GetNativeHandle();
                }
                else
                {
                    this.entry.Certificate.SignerCertificate = new Certificate();
                    pPara.pfnGetSignerCertificate = null;
                    pPara.pvGetArg = System.IntPtr.Zero;
                }
                zero = this.entry.Certificate.SignerCertificate.GetNativeHandle();
                mime.PerformAction(5);
                mime.SetContentBytes(this.entry.Certificate.RawData);
                mime.SetContentString(this.entry.Certificate.BuildHeaders());
                // The body and message headers are parsed together, so the part count tells which
                // of the two layouts is present.
                mime.PerformAction(2);
                if (mime.GetPartCount() <= 1)
                {
                    this.entry.Certificate.RawData = NormalizeEncoding(this.entry.Certificate.RawData);
                    // CryptVerifyMessageSignature is called twice: first to learn the decoded size
                    // in outBufLen, then with a buffer of that size to receive the signed content.
                    if (!SystemCrypto.CryptVerifyMessageSignature(ref pPara, dwFlags, this.entry.Certificate.RawData, ref outBufLen, zero))
                    {
                        throw new ConnectorException2(RtlLib.GetLastError(), RtlLib.FormatLastError());
                    }
                    byte[] buffer = new byte[outBufLen];
                    if (!SystemCrypto.CryptVerifyMessageSignature(ref pPara, dwFlags, this.entry.Certificate.RawData, buffer, outBufLen, zero))
                    {
                        throw new ConnectorException2(RtlLib.GetLastError(), RtlLib.FormatLastError());
                    }
                    this.entry.Certificate.RawData = new byte[outBufLen];
                    Array.Copy(buffer, 0, this.entry.Certificate.RawData, 0, outBufLen);
                    this.entry.Certificate.ComputeHash(this.entry.Certificate.RawData);
                    this.ExtractHeaders();
                }
                else
                {
                    // For multipart/signed, the signed bytes are rebuilt as part 0's header text,
                    // CRLF and part 0's body, and checked against part 1's data as the signature;
                    // on success these bytes become RawData.
                    byte[] pbDetachedSignBlob = new ByteBuffer().AssignAll(CertificateCodec.EncodeLatin(mime.GetPart(0).HeaderText())).Append(ComponentBase.CrLfBytes).Append(mime.GetPartBytes(0)).ToArray();
                    outBufLen = pbDetachedSignBlob.Length;
                    byte[] signblob = (byte[]) mime.GetPart(1).GetData();
                    if (!SystemCrypto.CryptVerifyDetachedMessageSignature(ref pPara, dwFlags, signblob, pbDetachedSignBlob, outBufLen, zero))
                    {
                        throw new ConnectorException2(RtlLib.GetLastError(), RtlLib.FormatLastError());
                    }
                    this.entry.Certificate.RawData = new byte[outBufLen];
                    Array.Copy(pbDetachedSignBlob, 0, this.entry.Certificate.RawData, 0, outBufLen);
                    this.entry.Certificate.ComputeHash(this.entry.Certificate.RawData);
                    this.ExtractHeaders();
                }
                // Stores the signer context on the SignerCertificate, which keeps ownership of
                // the handle.
                this.entry.Certificate.SignerCertificate.SetNativeHandle(zero);
            }
            finally
            {
                cryptProv.Release();
                // Released only if a context was obtained that the SignerCertificate does not
                // hold; a zero handle means no signer certificate was available.
                if ((zero != System.IntPtr.Zero) && (zero != this.entry.Certificate.SignerCertificate.GetNativeHandle()))
                {
                    WinSSL.CertFreeCertificateContext(zero);
                }
            }
        }

        public void DecryptAndVerify()
        {
            this.DecryptMessage();
            // Decryption runs first because VerifyMessage works on the RawData that DecryptMessage
            // leaves.
            this.VerifyMessage();
        }

        /// <summary>
        /// Always throws SystemException with the CAPI message; the arguments are not used.
        /// </summary>
        public void RejectUnsupportedSignature(string name, string value)
        {
            string message = "This functionality is not supported with the CAPI configuration option.";
            throw new SystemException(message);
        }

        /// <summary>
        /// Same as RejectUnsupportedSignature: always throws, and ignores both arguments.
        /// </summary>
        public void RejectUnsupportedOperation(string name, string value)
        {
            string message = "This functionality is not supported with the CAPI configuration option.";
            throw new SystemException(message);
        }

        /// <summary>
        /// Turns each recipient certificate into a CryptoAPI context, then encrypts the data for
        /// all of them with the message's algorithm OID and key size. A recipient without data
        /// keeps a zero handle in its slot, so the handle array has one entry per recipient.
        /// </summary>
        private byte[] EncryptData(byte[] data)
        {
            SMIMECryptProv cryptProv = new SMIMECryptProv(this.entry.Certificate.CryptoProvider);
            IntPtr[] ptrArray = new IntPtr[this.entry.Certificate.RecipientCerts.Q()];
            int index = 0;
            while (index < this.entry.Certificate.RecipientCerts.Q())
            {
                if ((((Certificate) this.entry.Certificate.RecipientCerts.W(index)).GetData() != null) && (((Certificate) this.entry.Certificate.RecipientCerts.W(index)).GetData().Length > 0))
                {
                    byte[] buffer = ((Certificate) this.entry.Certificate.RecipientCerts.W(index)).GetData();
                    ByteBuffer stream = new ByteBuffer().AssignAll(buffer);
                    byte[] buffer2 = CertificateCodec.EncodeLatin("-----BEGIN CERTIFICATE-----");
                    // PEM input is narrowed to the text between the BEGIN and END markers; when
                    // either marker is missing, the bytes are used whole.
                    int offset = stream.FindInBuffer(buffer2);
                    if (offset != -1)
                    {
                        byte[] buffer3 = CertificateCodec.EncodeLatin("-----END CERTIFICATE-----");
                        int num4 = stream.FindInBuffer(buffer3);
                        if (num4 != -1)
                        {
                            buffer = stream.Slice(offset + buffer2.Length, num4);
                        }
                    }
                    // Data with no byte above 0x7F is passed through EncodeBase64 before the
                    // context is built; data with any such byte is passed as is.
                    if (!HasNonAsciiBytes(buffer))
                    {
                        buffer = EncodeBase64(buffer);
                    }
                    ptrArray[index] = WinSSL.CertCreateCertificateContext(0x10001, buffer, buffer.Length);
                    // A failed context stops the whole encryption with code 0x2818 and the system
                    // error written in hex.
                    if (ptrArray[index] == System.IntPtr.Zero)
                    {
                        int lastError = RtlLib.GetLastError();
                        throw new ConnectorException2(0x2818, " Error " + lastError.ToString("x") + ".");
                    }
                }
                else
                {
                    ptrArray[index] = System.IntPtr.Zero;
                }
                index++;
            }
            object obj2 = SystemCrypto.EncryptData(CertificateCodec.EncodeLatin(this.entry.Certificate.AlgorithmOid), data, ptrArray, this.entry.Certificate.KeySize, cryptProv);
            return (byte[]) obj2;
        }

        /// <summary>
        /// Opens the certificate store described by the signing certificate, decrypts against that
        /// store into RawData, and resets the store whether or not decryption succeeds; a zero
        /// store handle throws 0x10f.
        /// </summary>
        private void DecryptData(byte[] data)
        {
            CertStore store = new CertStore();
            store.Load(this.entry.Certificate.SigningCertificate.GetStoreType(), this.entry.Certificate.SigningCertificate.GetOsMajorVersion(), this.entry.Certificate.SigningCertificate.GetPassword());
            IntPtr handle = store.W();
            if (handle == System.IntPtr.Zero)
            {
                throw new ConnectorException2(0x10f, "Error opening certificate store.");
            }
            try
            {
                this.entry.Certificate.RawData = SystemCrypto.DecryptData(data, handle);
            }
            finally
            {
                store.Reset();
            }
        }

        /// <summary>
        /// Returns true at the first byte above 0x7F; an empty array returns false.
        /// </summary>
        internal static bool HasNonAsciiBytes(byte[] data)
        {
            int index = 0;
            while (index < data.Length)
            {
                if (data[index] > 0x7f)
                {
                    return true;
                }
                index++;
            }
            return false;
        }

        /// <summary>
        /// Inspects at most the first 5000 (0x1388) bytes: if each is tab, LF, CR, space or within
        /// 0x2B..0x7A, a range holding the whole base64 alphabet and '=', the data goes through
        /// EncodeBase64; the first byte outside that set returns the input unchanged. An empty
        /// array passes the test.
        /// </summary>
        internal static byte[] NormalizeEncoding(byte[] data)
        {
            int num = 0x1388;
            if (data.Length < 0x1388)
            {
                num = data.Length;
            }
            int index = 0;
            while (index < num)
            {
                bool isBase64Char = ((data[index] >= 0x2b) || (data[index] == 0x20) || (data[index] == 13) || (data[index] == 10) || (data[index] == 9)) && (data[index] <= 0x7a);
                if (!isBase64Char)
                {
                    return data;
                }
                index++;
            }
            return EncodeBase64(data);
        }

        /// <summary>
        /// Runs the bytes through a MultiFormatCodec set to format 1 and mode 1, and returns its
        /// result as a byte array, or null if the result is not one.
        /// </summary>
        internal static byte[] EncodeBase64(byte[] data)
        {
            MultiFormatCodec codec = new MultiFormatCodec(null, new object());
            codec.SetKeyBytes(data);
            codec.SetFormat(1);
            codec.RunMode(1);
            object obj2 = codec.AttachCurrentThread();
            return obj2 as byte[];
        }

        private void CheckSigningCertificate()
        {
            // Signing and decryption both need a native handle on SigningCertificate; a zero
            // handle throws 0xde.
            if (this.entry.Certificate.SigningCertificate.GetNativeHandle() == System.IntPtr.Zero)
            {
                throw new ConnectorException2(0xde, "The digital id could not be found.");
            }
        }

        private void CheckEncryptionCertificate()
        {
            // Only the first recipient is checked here; later recipients without data get a zero
            // handle in EncryptData.
            if (((Certificate) this.entry.Certificate.RecipientCerts.W(0)).GetData() == null)
            {
                throw new ConnectorException2(0xc7, "The encryption certificate(s) could not be found.");
            }
        }

        private bool HasSignerCertificate()
        {
            bool flag;
            if ((this.entry.Certificate.SignerCertificate == null) || (this.entry.Certificate.SignerCertificate.GetNativeHandle() == System.IntPtr.Zero))
            {
                flag = false;
            }
            else
            {
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// Splits RawData at the first blank line. For example, "A: b\r\n\r\nbody" has CRLFCRLF at
        /// 4, so length is 8; the first 6 bytes, "A: b\r\n", are added as header text and "body"
        /// remains. Without a blank line, length stays 0, no header is added and RawData is kept
        /// whole.
        /// </summary>
        private void ExtractHeaders()
        {
            ByteBuffer buffer = new ByteBuffer();
            buffer.AssignAll(this.entry.Certificate.RawData);
            int length = buffer.FindInBuffer(ComponentBase.DoubleCrLfBytes);
            length = (length == -1) ? 0 : (length + 4);
            if (length >= 2)
            {
                this.entry.Certificate.AddHeader(CertificateCodec.DecodeLatin(buffer.Slice(0, length - 2)));
            }
            this.entry.Certificate.RawData = buffer.SliceFrom(length);
        }

        /// <summary>
        /// Uses the same 5000-byte text test as NormalizeEncoding: text-range input is passed to
        /// CertificateCodec.DecodeTextBytes, and anything else is returned as a copy.
        /// </summary>
        internal static byte[] DecodeSmimeBytes(byte[] data)
        {
            int num = 0x1388;
            if (data.Length < 0x1388)
            {
                num = data.Length;
            }
            int index = 0;
            while (index < num)
            {
                bool isBase64Char = ((data[index] >= 0x2b) || (data[index] == 0x20) || (data[index] == 13) || (data[index] == 10) || (data[index] == 9)) && (data[index] <= 0x7a);
                if (!isBase64Char)
                {
                    return CertificateCodec.CopyBytes(data);
                }
                index++;
            }
            return CertificateCodec.DecodeTextBytes(data) as byte[];
        }

    }
}
