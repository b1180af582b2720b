/*
 * Runs S/MIME operations on a message: encrypting, signing, signing and encrypting, decrypting,
 * verifying and finishing a message. Each public trigger calls RunOperation with an operation
 * code. RunOperation clears Result and prepares the input and output streams. It then dispatches
 * either to a SmimeMessageProcessor (to build output), an SmimeReader (to read input), or a lazily
 * created Crypto API handler when UseCryptoApi is set. Finally it closes only the streams it
 * created itself, so an in-memory run turns Content into the operation's output. Header text from
 * the processors flows back into Headers, and diagnostics go to the owner's IFileErrorSink when
 * there is one.
 */
using System;
using System.Collections;

namespace QuadeRix
{
    /// <summary>
    /// Holds all per-message settings as fields that the operation methods read directly. An
    /// operation's outputs are Content, Result, Headers, VerifiedSigner and CertificateChain. The
    /// object also forwards result, message and progress callbacks to its owner.
    /// </summary>
    internal sealed class SmimeMessage : SessionBase, IFileErrorSink
    {
        #region Operations
        /// <summary>
        /// The operation codes below are the values RunOperation switches on. It also accepts 7
        /// (SignOnlyCore) and 8 (FinishMessage), which have no named constant.
        /// </summary>
        public const int OpIdle = 0;

        public const int OpReset = 1;

        public const int OpEncrypt = 2;

        public const int OpSignMultipart = 3;

        public const int OpSignClear = 4;

        public const int OpDecrypt = 5;

        public const int OpVerify = 6;
        #endregion

        #region Constants
        /// <summary>
        /// ComputeDigest maps only values 1 to 6 to a hash name. With 0, 7 or 8 it returns without
        /// touching Result.
        /// </summary>
        internal const int AlgNone = 0;

        internal const int AlgSha1 = 1;

        internal const int AlgMd5 = 2;

        internal const int AlgSha224 = 3;

        internal const int AlgSha256 = 4;

        internal const int AlgSha384 = 5;

        internal const int AlgSha512 = 6;

        internal const int AlgFlag7 = 7;

        internal const int AlgFlag8 = 8;
        #endregion

        #region Variables
        /// <summary>
        /// Set to the running operation code for the duration of RunOperation and back to 0
        /// afterwards. PrepareStreams and FinalizeStreams test it for 8 to pick their path.
        /// </summary>
        protected internal int CurrentOperation;

        /// <summary>
        /// Derived by SetEncryptionAlgorithm from the algorithm name; 0 when the name carries no
        /// known size.
        /// </summary>
        protected internal int KeySizeBits;

        /// <summary>
        /// Paired with NoBase64Encoding as its inverse when set through the "ApplyB64Encoding"
        /// option. Passed to every BuildMessage call.
        /// </summary>
        protected internal bool ApplyBase64Encoding;

        protected internal bool NoBase64Encoding;

        protected internal int HashAlgorithm;

        /// <summary>
        /// Ownership flags set by PrepareStreams. Only streams this object created are flushed and
        /// released afterwards; caller-supplied streams are left alone.
        /// </summary>
        protected internal bool CreatedInputStream;

        protected internal bool CreatedOutputStream;

        protected internal bool IncludeCertChain;

        protected internal bool GenerateTimestamp;

        protected internal bool DetachedSignature;

        protected internal bool OpaqueSigning;

        protected internal bool IncludeHeaders;

        protected internal bool IncludeInternalHeaders;

        protected internal bool ParseInternalHeaders;

        protected internal bool UseCryptoApi;

        protected internal ElementList Headers;

        protected internal ElementList Recipients;

        protected internal ElementList CertificateChain;

        protected internal string MessageId;

        protected internal string Label;

        protected internal string TransferEncoding;

        protected internal string EncryptionAlgorithm;

        protected internal string DigestAlgorithm;

        protected internal string ContentHeader;

        protected internal string CspName;

        protected internal string RecipientCertificate;

        protected internal string RecipientCertFile;

        protected internal string SmimeCapabilities;

        /// <summary>
        /// Serves as the input when no InputStream is set. After an in-memory operation it is
        /// replaced by the bytes written to the created output buffer.
        /// </summary>
        protected internal byte[] Content;

        /// <summary>
        /// Cleared at the start of every RunOperation. It is filled by ComputeDigest,
        /// VerifyDetached or SignWithOptions.
        /// </summary>
        protected internal byte[] Result;

        protected internal StreamWrapper InputStream;

        protected internal StreamWrapper OutputStream;

        protected internal MimeMessage MimePart;

        protected internal Hasher ActiveHasher;

        protected internal CertificateRecord SigningId;

        protected internal CertificateRecord VerifiedSigner;

        protected internal CertificateRecord Recipient;

        protected internal CertificateRecord EncryptionCert;

        protected internal ElementList ExtraCertificates;

        /// <summary>
        /// Maps dotted attribute OIDs to the short distinguished-name labels registered in the
        /// constructor.
        /// </summary>
        protected internal Hashtable OidNameMap;

        /// <summary>
        /// Value caches the Crypto API handler created on first use. Info holds the owner as an
        /// IFileErrorSink, or null when the owner is not one.
        /// </summary>
        private LogFunction.Slot handlers;
        #endregion

        #region Constructors
        /// <summary>
        /// Field defaults are assigned first. ResetState must run after Headers and Recipients
        /// exist, because it clears them and sets the algorithm defaults. It overrides
        /// DetachedSignature, IncludeCertChain, Content and ContentHeader.
        /// </summary>
        public SmimeMessage(object owner, object context) : base(context)
        {
            ApplyBase64Encoding = true;
            NoBase64Encoding = false;
            HashAlgorithm = 0;
            CreatedInputStream = false;
            CreatedOutputStream = false;
            GenerateTimestamp = true;
            OpaqueSigning = false;
            IncludeHeaders = false;
            IncludeInternalHeaders = true;
            ParseInternalHeaders = true;
            UseCryptoApi = false;
            Headers = new ElementList();
            Recipients = new ElementList();
            CertificateChain = new ElementList();
            MessageId = "";
            Label = "";
            TransferEncoding = "";
            EncryptionAlgorithm = "";
            DigestAlgorithm = "";
            ContentHeader = "";
            CspName = "";
            RecipientCertificate = "";
            RecipientCertFile = "";
            SmimeCapabilities = "";
            Content = SessionBase.emptyBytes;
            Result = SessionBase.emptyBytes;
            InputStream = null;
            OutputStream = null;
            ActiveHasher = null;
            SigningId = null;
            VerifiedSigner = null;
            Recipient = null;
            EncryptionCert = null;
            ExtraCertificates = new ElementList();
            OidNameMap = new Hashtable();
            handlers.Value = null;
            handlers.Info = null;
            // A null owner or one that is not an IFileErrorSink leaves Info null. In that case
            // every event callback below is silently dropped.
            if (owner is IFileErrorSink)
            {
                handlers.Info = (IFileErrorSink) owner;
            }
            MimePart = new MimeMessage(null, context);
            ResetState();

            NetworkHelper.SetDictionaryValue(OidNameMap, "1.2.840.113549.1.9.1", "E");
            NetworkHelper.SetDictionaryValue(OidNameMap, "2.5.4.3", "CN");
            NetworkHelper.SetDictionaryValue(OidNameMap, "2.5.4.6", "C");
            NetworkHelper.SetDictionaryValue(OidNameMap, "2.5.4.7", "L");
            NetworkHelper.SetDictionaryValue(OidNameMap, "2.5.4.8", "S");
            NetworkHelper.SetDictionaryValue(OidNameMap, "2.5.4.9", "STREET");
            NetworkHelper.SetDictionaryValue(OidNameMap, "2.5.4.10", "O");
            NetworkHelper.SetDictionaryValue(OidNameMap, "2.5.4.11", "OU");
            NetworkHelper.SetDictionaryValue(OidNameMap, "2.5.4.12", "T");
            NetworkHelper.SetDictionaryValue(OidNameMap, "2.5.4.17", "PostalCode");
        }
        #endregion

        #region Configuration
        public string ReadOptionString(OptionSet settings)
        {
            return ApplyConfigProperty(settings);
        }

        /// <summary>
        /// Handles one named option. When the request asks for a value it returns the current
        /// setting as text; otherwise it stores the new value and returns "". Booleans come back as
        /// "True" or "False" through bool-to-string concatenation. Names not matched here go to the
        /// base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet settings)
        {
            if (settings.Is("GenerateSignatureTimestamp"))
            {
                // With the Crypto API on, both reading and writing this option throw code 204
                // before the request kind is examined.
                if (UseCryptoApi)
                {
                    throw new ConnectionException(204, "Generating timestamps is not configurable when using the Crypto API.");
                }

                if (settings.IsValueRequest())
                {
                    return GenerateTimestamp + string.Empty;
                }

                GenerateTimestamp = settings.AsBool();
                return "";
            }

            if (settings.Is("IncludeHeaders"))
            {
                if (settings.IsValueRequest())
                {
                    return IncludeHeaders + string.Empty;
                }

                IncludeHeaders = settings.AsBool();
                return "";
            }

            if (settings.Is("RecipientCert"))
            {
                if (settings.IsValueRequest())
                {
                    return RecipientCertificate;
                }

                RecipientCertificate = settings.AsRawText();
                return "";
            }

            if (settings.Is("RecipientCertFile"))
            {
                if (settings.IsValueRequest())
                {
                    return RecipientCertFile;
                }

                RecipientCertFile = settings.AsRawText();
                return "";
            }

            if (settings.Is("ApplyB64Encoding"))
            {
                if (settings.IsValueRequest())
                {
                    return ApplyBase64Encoding + string.Empty;
                }

                ApplyBase64Encoding = settings.AsBool();
                // Setting this option keeps NoBase64Encoding as the exact inverse of
                // ApplyBase64Encoding.
                NoBase64Encoding = !ApplyBase64Encoding;
                return "";
            }

            if (settings.Is("ParseInternalHeaders"))
            {
                if (settings.IsValueRequest())
                {
                    return ParseInternalHeaders + string.Empty;
                }

                ParseInternalHeaders = settings.AsBool();
                return "";
            }

            if (settings.Is("IncludeInternalHeaders"))
            {
                if (settings.IsValueRequest())
                {
                    return IncludeInternalHeaders + string.Empty;
                }

                IncludeInternalHeaders = settings.AsBool();
                return "";
            }

            // SMIMECapabilities is read-only here. A write request fails this test and falls
            // through to the base class.
            if (settings.Is("SMIMECapabilities") && settings.IsValueRequest())
            {
                return SmimeCapabilities;
            }

            if (settings.Is("UseCryptoAPI"))
            {
                if (settings.IsValueRequest())
                {
                    return UseCryptoApi + string.Empty;
                }

                UseCryptoApi = settings.AsBool();
                return "";
            }

            if (settings.Is("CSP"))
            {
                // CSP requires the Crypto API for both get and set; otherwise it throws code 204.
                if (!UseCryptoApi)
                {
                    throw new ConnectionException(204, "Getting the CSP is not available when not using the Crypto API.");
                }

                if (settings.IsValueRequest())
                {
                    return GetCspName();
                }

                SetCspName(settings.AsString());
                return "";
            }

            return base.ApplyConfigProperty(settings);
        }
        #endregion

        #region Properties
        public void SetInputStream(StreamWrapper stream)
        {
            InputStream = stream;
        }

        public void SetOutputStream(StreamWrapper stream)
        {
            OutputStream = stream;
        }

        public void AddRecipientCertificate(byte[] certificateData)
        {
            Recipients.Add(new CertificateRecord(certificateData));
        }

        /// <summary>
        /// Runs operation 2, which dispatches to EncryptContent.
        /// </summary>
        public void GenerateKeyParameters()
        {
            RunOperation(2);
        }

        public void SignMultipart()
        {
            RunOperation(3);
        }

        /// <summary>
        /// Runs operation 4, which dispatches to SignClearContent (sign and encrypt).
        /// </summary>
        public void GetTimeoutValue()
        {
            RunOperation(4);
        }

        /// <summary>
        /// Runs operation 5, which dispatches to DecryptEnvelope.
        /// </summary>
        public void GetSigningCertificate()
        {
            RunOperation(5);
        }

        /// <summary>
        /// Runs operation 6, which dispatches to VerifySignatureCore.
        /// </summary>
        public void GetSignatureAlgorithm()
        {
            RunOperation(6);
        }

        /// <summary>
        /// Runs operation 7, which dispatches to SignOnlyCore.
        /// </summary>
        public void SignOnly()
        {
            RunOperation(7);
        }

        /// <summary>
        /// Operation 1 skips stream preparation and only calls ResetState.
        /// </summary>
        public void Reset()
        {
            RunOperation(1);
        }

        public void SetHashAlgorithm(int algorithm)
        {
            HashAlgorithm = algorithm;
        }

        public void SetSigningId(CertificateRecord certificate)
        {
            SigningId = certificate;
        }

        public CertificateRecord GetSigningId()
        {
            return SigningId;
        }

        public void SetEncryptionCert(CertificateRecord certificate)
        {
            EncryptionCert = certificate;
        }

        public CertificateRecord GetEncryptionCert()
        {
            return EncryptionCert;
        }

        public void SetRecipient(CertificateRecord certificate)
        {
            Recipient = certificate;
        }

        public void SetVerifiedSigner(CertificateRecord certificate)
        {
            VerifiedSigner = certificate;
        }

        public CertificateRecord GetVerifiedSigner()
        {
            return VerifiedSigner;
        }

        public ElementList GetExtraCertificates()
        {
            return ExtraCertificates;
        }

        public void SetNoBase64Encoding(bool value)
        {
            NoBase64Encoding = value;
        }

        public bool GetNoBase64Encoding()
        {
            return NoBase64Encoding;
        }

        public void SetIncludeCertChain(bool value)
        {
            IncludeCertChain = value;
        }

        public bool GetIncludeCertChain()
        {
            return IncludeCertChain;
        }

        /// <summary>
        /// Derives KeySizeBits from the exact, case-sensitive name before the name is converted to
        /// an OID. For example, "RC2CBC64" gives 64 and "AESCBC192" gives 192. Any other name, such
        /// as the "3DES" default, gives 0.
        /// </summary>
        public void SetEncryptionAlgorithm(string algorithm)
        {
            algorithm = algorithm.Trim();
            EncryptionAlgorithm = EncodingHelper.NullToEmptyString(algorithm);
            string name = EncryptionAlgorithm;
            if (name.Equals("RC2CBC40"))
            {
                KeySizeBits = 40;
            }
            else if (name.Equals("RC2CBC64"))
            {
                KeySizeBits = 64;
            }
            else if (name.Equals("RC2CBC128"))
            {
                KeySizeBits = 128;
            }
            else if (name.Equals("AESCBC128"))
            {
                KeySizeBits = 128;
            }
            else if (name.Equals("AESCBC192"))
            {
                KeySizeBits = 192;
            }
            else if (name.Equals("AESCBC256"))
            {
                KeySizeBits = 256;
            }
            else
            {
                KeySizeBits = 0;
            }

            // After conversion, if the result is one of the two listed OIDs and the name gave no
            // size (for example, a plain OID was passed), the size falls back to 128.
            EncryptionAlgorithm = OidTable.NameToOid(EncryptionAlgorithm);
            if ((EncryptionAlgorithm.Equals("1.2.840.113549.3.2") || EncryptionAlgorithm.Equals("2.16.840.1.101.3.4.1.2")) && KeySizeBits == 0)
            {
                KeySizeBits = 128;
            }
        }

        public string GetEncryptionAlgorithm()
        {
            return EncryptionAlgorithm;
        }

        public void SetDetachedSignature(bool value)
        {
            DetachedSignature = value;
        }

        public bool GetDetachedSignature()
        {
            return DetachedSignature;
        }

        public void SetContentHeader(string header)
        {
            ContentHeader = EncodingHelper.NullToEmptyString(header);
        }

        public string GetContentHeader()
        {
            return ContentHeader;
        }

        public byte[] GetContent()
        {
            return Content;
        }

        public void SetContent(byte[] content)
        {
            // Passes the array through CopyBytes. SetContentDirect, by contrast, stores the
            // caller's array as is.
            Content = EncodingHelper.CopyBytes(content);
        }

        /// <summary>
        /// Stores only the slice of length bytes starting at offset, as returned by SliceBytes.
        /// </summary>
        public void SetContentSegment(byte[] content, int offset, int length)
        {
            Content = EncodingHelper.SliceBytes(content, offset, length);
        }

        public void SetOpaqueSigning(bool value)
        {
            OpaqueSigning = value;
        }

        public bool GetOpaqueSigning()
        {
            return OpaqueSigning;
        }

        public ElementList GetHeaders()
        {
            return Headers;
        }

        /// <summary>
        /// Renders each header as "Name:" followed by " value" and NewLine. A header with an empty
        /// label becomes " value", with a leading space. For example, ("Content-Type",
        /// "text/plain") becomes "Content-Type: text/plain\r\n" when NewLine is CRLF. Used for
        /// substring searches rather than output.
        /// </summary>
        public string JoinHeaders()
        {
            string text = "";
            int index = 0;
            while (index < Headers.GetCount())
            {
                if (((TextAccumulator2) Headers.GetAt(index)).GetFrameworkLabel().Length > 0)
                {
                    text = text + ((TextAccumulator2) Headers.GetAt(index)).GetFrameworkLabel() + ":";
                }

                text = text + " " + ((TextAccumulator2) Headers.GetAt(index)).GetBuffer() + SessionBase.NewLine;
                index++;
            }

            return text;
        }

        public void SetHeaders(ElementList headers)
        {
            Headers = headers;
        }

        public void AddHeaderLine(string text)
        {
            MessageParser2.ParseLines(Headers, text);
        }

        /// <summary>
        /// Searches the lower-cased text of all headers, not only Content-Type, for any of the
        /// three markers. The first match returns true.
        /// </summary>
        public bool IsSignedContentType()
        {
            string text = JoinHeaders().ToLower();
            if (text.LastIndexOf("application/pkcs7-signature") != -1)
            {
                return true;
            }
            else if (text.LastIndexOf("application/x-pkcs7-signature") != -1)
            {
                return true;
            }
            else if (text.LastIndexOf("signed-data") != -1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Because this matches "application/pkcs7-mime" anywhere in the headers, an opaque signed
        /// message carrying that type also reports true here.
        /// </summary>
        public bool IsEnvelopedContentType()
        {
            string text = JoinHeaders().ToLower();
            if (text.LastIndexOf("application/pkcs7-mime") != -1)
            {
                return true;
            }
            else if (text.LastIndexOf("application/x-pkcs7-mime") != -1)
            {
                return true;
            }
            else if (text.ToLower().LastIndexOf("enveloped-data") != -1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public void SetRecipients(ElementList recipients)
        {
            Recipients = recipients;
        }

        public ElementList GetRecipients()
        {
            return Recipients;
        }

        public ElementList GetCertificateChain()
        {
            return CertificateChain;
        }

        public string GetDigestAlgorithm()
        {
            return DigestAlgorithm;
        }

        public void SetDigestAlgorithm(string algorithm)
        {
            algorithm = algorithm.Trim();
            DigestAlgorithm = OidTable.NameToOid(EncodingHelper.NullToEmptyString(algorithm));
        }

        public string GetMessageId()
        {
            return MessageId;
        }

        public void SetMessageId(string messageId)
        {
            MessageId = messageId;
        }

        public string GetLabel()
        {
            return Label;
        }

        public void SetLabel(string label)
        {
            Label = label;
        }

        public string GetTransferEncoding()
        {
            return TransferEncoding;
        }

        public void SetTransferEncoding(string encoding)
        {
            TransferEncoding = encoding;
        }

        /// <summary>
        /// Returns whatever ProcessBytes gives for Result. Any exception from that call yields null
        /// instead of propagating.
        /// </summary>
        public byte[] GetResult()
        {
            try
            {
                return (byte[]) EncodingHelper.ProcessBytes(Result, false);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool GetApplyBase64()
        {
            return ApplyBase64Encoding;
        }

        public void SetApplyBase64(bool value)
        {
            ApplyBase64Encoding = value;
        }

        public void SetMimeMultipart(bool value)
        {
            MimePart.SetPrintEnabled(value);
        }

        public void SetContentDirect(byte[] content)
        {
            Content = content;
        }

        protected internal string GetCspName()
        {
            return CspName;
        }

        protected internal void SetCspName(string name)
        {
            CspName = name;
        }

        /// <summary>
        /// Unlike JoinHeaders, this puts ": " after a label and nothing before an unlabeled value.
        /// This is the header text handed to processors and readers.
        /// </summary>
        public string BuildHeaderBlock()
        {
            string text = "";
            int index = 0;
            while (index < Headers.GetCount())
            {
                TextAccumulator2 header = (TextAccumulator2) Headers.GetAt(index);
                if (header.GetFrameworkLabel().Length > 0)
                {
                    text = text + header.GetFrameworkLabel() + ": ";
                }

                text = text + header.GetBuffer() + SessionBase.NewLine;
                index++;
            }

            return text;
        }
        #endregion

        #region Crypto API Handler
        /// <summary>
        /// Creates the Crypto API handler on first call, passing this object, and returns the
        /// cached instance afterwards.
        /// </summary>
        private SmimeMessage2 GetCryptoApiHandler()
        {
            if (handlers.Value == null)
            {
                handlers.Value = new SmimeMessage2(this);
            }

            return (SmimeMessage2) handlers.Value;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Maps HashAlgorithm to a hash name and stores the digest of data in Result. For example,
        /// 4 gives "sha-256". Unmapped values return with Result unchanged. A
        /// CryptographicException is rewrapped as a ConnectionException.
        /// </summary>
        protected internal void ComputeDigest(byte[] data)
        {
            string algorithm;
            if (HashAlgorithm == 2)
            {
                algorithm = "md5";
            }
            else if (HashAlgorithm == 1)
            {
                algorithm = "sha1";
            }
            else if (HashAlgorithm == 4)
            {
                algorithm = "sha-256";
            }
            else if (HashAlgorithm == 5)
            {
                algorithm = "sha-384";
            }
            else if (HashAlgorithm == 6)
            {
                algorithm = "sha-512";
            }
            else if (HashAlgorithm == 3)
            {
                algorithm = "sha-224";
            }
            else
            {
                return;
            }

            try
            {
                Result = Hasher.ComputeHashOf(algorithm, data);
            }
            catch (System.Security.Cryptography.CryptographicException ex)
            {
                throw new ConnectionException(ex);
            }
        }

        internal void ClearResult()
        {
            Result = SessionBase.emptyBytes;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns the object to its defaults: no operation, detached signature and certificate
        /// chain on, empty content, and no headers or recipients. It sets the "3DES" and "SHA1"
        /// algorithms through their setters so that KeySizeBits and the OID forms are derived. The
        /// content header is a plain-text Content-Type.
        /// </summary>
        public void ResetState()
        {
            CurrentOperation = 0;
            DetachedSignature = true;
            IncludeCertChain = true;
            Content = SessionBase.emptyBytes;
            Headers.Clear();
            Recipients.Clear();
            SetEncryptionAlgorithm("3DES");
            SetDigestAlgorithm("SHA1");
            ContentHeader = "Content-Type: text/plain\r\n";
        }

        /// <summary>
        /// Result is cleared first, so a failed operation never leaves an earlier result. Idle and
        /// reset need no streams, so they bypass PrepareStreams.
        /// </summary>
        internal void RunOperation(int operation)
        {
            ClearResult();
            CurrentOperation = operation;
            if (operation != OpIdle && operation != OpReset)
            {
                PrepareStreams();
            }

            try
            {
                switch (operation)
                {
                    case OpIdle:
                    case OpReset:
                        // Returns directly, without FinalizeStreams; ResetState itself sets
                        // CurrentOperation back to 0.
                        ResetState();
                        return;
                    case OpEncrypt:
                        EncryptContent();
                        break;
                    case OpSignMultipart:
                        SignMultipartContent();
                        break;
                    case OpSignClear:
                        SignClearContent();
                        break;
                    case OpDecrypt:
                        DecryptEnvelope();
                        break;
                    case OpVerify:
                        VerifySignatureCore();
                        break;
                    case 7:
                        SignOnlyCore();
                        break;
                    case 8:
                        FinishMessage();
                        break;
                }
            }
            catch (ConnectionException)
            {
                if (UseCryptoApi)
                {
                    GetCryptoApiHandler().Flush();
                }
                else
                {
                    try
                    {
                        if (CreatedInputStream)
                        {
                            InputStream.Flush();
                            InputStream = null;
                        }

                        if (CreatedOutputStream)
                        {
                            OutputStream.Flush();
                            OutputStream = null;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                throw;
            }

            // Reached only on success. This is where an in-memory output buffer becomes Content.
            FinalizeStreams();
            CurrentOperation = 0;
        }

        /// <summary>
        /// Requires a signing id with a private key. It opens the two files as the streams and runs
        /// DecryptEnvelope on them. Both streams are flushed and released even if that fails. An
        /// IOException is reported as a record error. Under the Crypto API the handler's rejection
        /// check runs instead.
        /// </summary>
        public void EncryptToFile(string inputPath, string outputPath)
        {
            if (UseCryptoApi)
            {
                GetCryptoApiHandler().RejectCapiOperationCheck(inputPath, outputPath);
                return;
            }

            try
            {
                RequireSigningId();
                InputStream = new FileReadStream(inputPath);
                OutputStream = new FileWriteStream(outputPath);
                try
                {
                    DecryptEnvelope();
                }
                finally
                {
                    if (InputStream != null)
                    {
                        InputStream.Flush();
                        InputStream = null;
                    }

                    if (OutputStream != null)
                    {
                        OutputStream.Flush();
                        OutputStream = null;
                    }
                }
            }
            catch (System.IO.IOException ex)
            {
                throw new ConnectionException(SessionBase.CodeRecordError, "An I/O exception has occurred: " + ConnectionException.GetExceptionText(ex));
            }
        }

        public void SignToFile(string inputPath, string outputPath)
        {
            if (UseCryptoApi)
            {
                GetCryptoApiHandler().RejectCapiOperation(inputPath, outputPath);
                return;
            }

            StreamWrapper input = null;
            StreamWrapper output = null;

            try
            {
                // This path checks only that SigningId is set, not that it has a private key. It
                // throws 199 when it is missing.
                if (SigningId == null)
                {
                    throw new ConnectionException(199, "No certificate was specified.");
                }

                input = new FileReadStream(inputPath);
                output = new FileWriteStream(outputPath);

                // Replaces any configured recipients with a single record built from the signing
                // id's own certificate bytes.
                Recipients.Clear();
                Recipients.Add(new CertificateRecord(SigningId.GetCertBytes()));
                SmimeMessageProcessor processor = new SmimeMessageProcessor(syncObject);
                processor.SetAlgorithm(EncryptionAlgorithm); // Alogrithm Name
                processor.SetRecipients(Recipients); // Certificate List

                // Sign the stream
                input = processor.BuildMessage(input, true, false, false, ContentHeader, ApplyBase64Encoding, 0);
                // Copies the processed stream to the file in MaxBufferSize chunks until Read
                // returns 0.
                int read = 0;
                byte[] buffer = new byte[SessionBase.MaxBufferSize];
                while ((read = input.Read(buffer)) > 0)
                {
                    output.WriteBlock(buffer, 0, read);
                }
            }
            catch (System.IO.IOException ex)
            {
                throw new ConnectionException(SessionBase.CodeRecordError, "An I/O exception has occurred: " + ConnectionException.GetExceptionText(ex));
            }
            finally
            {
                if (output != null)
                {
                    try
                    {
                        output.Flush();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }

                if (input != null)
                {
                    try
                    {
                        input.Flush();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Runs operation 8. PrepareStreams and FinalizeStreams treat it specially: it never goes
        /// to the Crypto API handler, and its output is not copied into Content.
        /// </summary>
        public void Flush()
        {
            RunOperation(8);
        }

        /// <summary>
        /// Hands the current header block and InputStream to a CmsDecryptor2 that reports to the
        /// owner sink.
        /// </summary>
        public void FinishMessage()
        {
            CmsDecryptor2 decryptor = new CmsDecryptor2(handlers.Info);
            decryptor.DecryptStream(BuildHeaderBlock(), InputStream);
        }

        /// <summary>
        /// Needs at least one recipient with exported certificate data. It passes encrypt=true,
        /// compress=false and sign=false to BuildMessage.
        /// </summary>
        public void EncryptContent()
        {
            if (UseCryptoApi)
            {
                GetCryptoApiHandler().Encrypt();
                return;
            }

            RequireEncryptionRecipients();

            // With no caller headers, a default Content-Type and an 8bit Content-Transfer-Encoding
            // header are added. This makes ContentHeader describe the inner content.
            if (Headers.GetCount() == 0)
            {
                Headers.Add(new TextAccumulator2("Content-Type", "text/plain; charset=\"iso-8859-1\"")); // Add content headers to message headers
                Headers.Add(new TextAccumulator2("Content-Transfer-Encoding", "8bit")); // Add content headers to message headers
            }

            ContentHeader = BuildHeaderBlock();
            SmimeMessageProcessor processor = new SmimeMessageProcessor(syncObject);
            processor.SetAlgorithm(EncryptionAlgorithm); // Content algorithm name
            processor.SetRecipients(Recipients); // Content certificate list
            // The content header is embedded in the encrypted body only when
            // IncludeInternalHeaders is set; otherwise an empty header is passed.
            InputStream = processor.BuildMessage(InputStream, true, false, false, IncludeInternalHeaders ? ContentHeader : "", ApplyBase64Encoding, 0);

            try
            {
                // The processor's outer header text is either written to the output ahead of the
                // body (with Headers then emptied), or parsed into Headers for the caller to read.
                if (IncludeHeaders)
                {
                    OutputStream.Write(EncodingHelper.EncodeDefault(processor.GetTimeoutValue()));
                    Headers.Clear();
                }
                else
                {
                    AddHeaderLine(processor.GetTimeoutValue());
                }

                int read = 0;
                byte[] buffer = new byte[SessionBase.MaxBufferSize];
                while ((read = InputStream.Read(buffer)) > 0)
                {
                    OutputStream.WriteBlock(buffer, 0, read);
                }

                InputStream.Flush();
                OutputStream.Flush();
            }
            catch (System.IO.IOException ex)
            {
                throw new ConnectionException(220, "Unable to encrypt stream (" + ConnectionException.GetTrimmedMessage(ex, true) + ").");
            }
        }

        /// <summary>
        /// Builds the signed entity as a two-part MIME structure. Part 0 carries the content
        /// headers, and its header text becomes ContentHeader. It then signs without encrypting,
        /// with encrypt=false and sign=true.
        /// </summary>
        public void SignMultipartContent()
        {
            if (UseCryptoApi)
            {
                GetCryptoApiHandler().Sign();
                return;
            }

            RequireSigningId();
            MimePart.RunAction(5);
            MimePart.SetContentType("");
            MimePart.GetParts().Add(new MimeEntity());
            MimePart.GetParts().Add(new MimeEntity());
            if (Headers.GetCount() == 0)
            {
                // Default text/plain part with encoding index 0 when the caller gave no headers.
                // Otherwise encoding index 3, with the caller's headers copied in.
                MimePart.GetPart(0).SetEncodingIndex(0);
                MimePart.GetPart(0).SetContentType("text/plain");
                MimePart.GetPart(0).ParseContentTypeParameters("charset=\"iso-8859-1\"");
            }
            else
            {
                // Build the single part part smime headers from
                // the message content headers.
                MimePart.GetPart(0).SetEncodingIndex(3);
                MimePart.GetPart(0).SetHeadersFromText(BuildHeaderBlock());
            }

            ContentHeader = MimePart.GetPart(0).GetHeadersText();
            // HashAlgorithm is zeroed, so a later ComputeDigest does nothing until it is set
            // again.
            HashAlgorithm = 0;

            SmimeMessageProcessor processor = new SmimeMessageProcessor(syncObject);

            // Load Settings
            processor.SetSignContent(NoBase64Encoding);
            processor.SetCertificate(SigningId);
            processor.SetSigningCertificate(EncryptionCert);
            processor.SetSigning(IncludeCertChain);
            processor.SetIncludeCerts(GenerateTimestamp);
            processor.SetHashAlgorithm(DigestAlgorithm);
            processor.SetOpaque(DetachedSignature);
            processor.SetDetached(OpaqueSigning);

            InputStream = processor.BuildMessage(InputStream, false, false, true, IncludeInternalHeaders ? ContentHeader : "", ApplyBase64Encoding, 0);

            try
            {
                if (IncludeHeaders)
                {
                    OutputStream.Write(EncodingHelper.EncodeDefault(processor.GetTimeoutValue()));
                    Headers.Clear();
                }
                else
                {
                    AddHeaderLine(processor.GetTimeoutValue());
                }

                int read = 0;
                byte[] buffer = new byte[SessionBase.MaxBufferSize];
                while ((read = InputStream.Read(buffer)) > 0)
                {
                    OutputStream.WriteBlock(buffer, 0, read);
                }

                InputStream.Flush();
                OutputStream.Flush();
            }
            catch (System.IO.IOException ex)
            {
                throw new ConnectionException(220, "Unable to encrypt stream (" + ConnectionException.GetTrimmedMessage(ex, true) + ").");
            }
        }

        /// <summary>
        /// Signs and encrypts in one pass, with encrypt=true and sign=true. The content header is
        /// always embedded, regardless of IncludeInternalHeaders.
        /// </summary>
        public void SignClearContent()
        {
            if (UseCryptoApi)
            {
                GetCryptoApiHandler().SignOpaque();
                return;
            }

            // Without caller headers, text/plain with 7bit is added. With headers but no
            // "Content-Transfer-Encoding" text (a case-sensitive search), an 8bit header is
            // appended.
            if (Headers.GetCount() == 0)
            {
                Headers.Add(new TextAccumulator2("Content-Type", "text/plain; charset=\"iso-8859-1\"")); // Add content headers to message headers
                Headers.Add(new TextAccumulator2("Content-Transfer-Encoding", "7bit")); // Add content headers to message headers
            }
            else
            {
                if (JoinHeaders().IndexOf("Content-Transfer-Encoding") < 0)
                {
                    Headers.Add(new TextAccumulator2("Content-Transfer-Encoding", "8bit")); // Add content headers to message headers
                }
            }

            ContentHeader = BuildHeaderBlock();
            // The recipient check runs after the header defaults are added. A throw here therefore
            // leaves the added headers in place.
            RequireEncryptionRecipients();
            HashAlgorithm = 0;

            SmimeMessageProcessor processor = new SmimeMessageProcessor(syncObject);

            // Load Settings
            processor.SetSignContent(NoBase64Encoding);
            processor.SetCertificate(SigningId);
            processor.SetSigningCertificate(EncryptionCert);
            processor.SetSigning(IncludeCertChain);
            processor.SetAlgorithm(EncryptionAlgorithm);
            processor.SetIncludeCerts(GenerateTimestamp);
            processor.SetHashAlgorithm(DigestAlgorithm);
            processor.SetOpaque(DetachedSignature);
            processor.SetDetached(OpaqueSigning);
            processor.SetRecipients(Recipients);

            InputStream = processor.BuildMessage(InputStream, true, false, true, ContentHeader, ApplyBase64Encoding, 0);

            try
            {
                if (IncludeHeaders)
                {
                    OutputStream.Write(EncodingHelper.EncodeDefault(processor.GetTimeoutValue()));
                    Headers.Clear();
                }
                else
                {
                    AddHeaderLine(processor.GetTimeoutValue());
                }

                int read = 0;
                byte[] buffer = new byte[SessionBase.MaxBufferSize];
                while ((read = InputStream.Read(buffer)) > 0)
                {
                    OutputStream.WriteBlock(buffer, 0, read);
                }

                InputStream.Flush();
                OutputStream.Flush();
            }
            catch (System.IO.IOException ex)
            {
                throw new ConnectionException(220, "Unable to encrypt stream (" + ConnectionException.GetTrimmedMessage(ex, true) + ").");
            }
        }

        /// <summary>
        /// Reads an enveloped message from InputStream and writes the recovered content to
        /// OutputStream. Headers found by the reader are added to Headers. The algorithm the reader
        /// reports is stored back through SetEncryptionAlgorithm, which also recomputes
        /// KeySizeBits.
        /// </summary>
        public void DecryptEnvelope()
        {
            if (UseCryptoApi)
            {
                GetCryptoApiHandler().Decrypt();
                return;
            }

            // With IncludeHeaders set, the message headers are read from the front of InputStream
            // first, so that the reader only sees the body.
            if (IncludeHeaders)
            {
                NormalizeLineEndings();
            }

            SmimeReader reader = new SmimeReader(handlers.Info, syncObject, OutputStream);

            // Load Settings
            reader.SetEnvelopeFlag(true);
            reader.SetRecipientCert(SigningId);
            reader.SetRolloverCert(Recipient);
            reader.SetCertFileName(RecipientCertificate);
            reader.WriteString(RecipientCertFile);
            reader.SetProcessingEnabled(ParseInternalHeaders);

            reader.ProcessHeaders(BuildHeaderBlock(), InputStream);
            AddHeaderLine(reader.GetAttachments());
            SetEncryptionAlgorithm(reader.GenerateKeyParameters());
        }

        /// <summary>
        /// Verifies a signed message from InputStream. On success VerifiedSigner, CertificateChain
        /// and SmimeCapabilities come from the reader. Any VerifiedSigner already set is offered to
        /// the reader as a candidate certificate, through BuildVerificationCertificates.
        /// </summary>
        public void VerifySignatureCore()
        {
            if (UseCryptoApi)
            {
                GetCryptoApiHandler().Verify();
                return;
            }

            if (IncludeHeaders)
            {
                NormalizeLineEndings();
            }

            try
            {
                SmimeReader reader = new SmimeReader(handlers.Info, syncObject, OutputStream);

                // Load Settings
                reader.SetCloseStream(true);
                reader.SetRecipients(BuildVerificationCertificates());
                reader.SetProcessingEnabled(ParseInternalHeaders);

                reader.ProcessHeaders(BuildHeaderBlock(), InputStream);
                AddHeaderLine(reader.GetAttachments());
                VerifiedSigner = reader.GetSignerCert();
                CertificateChain = reader.GetRecipients();
                SmimeCapabilities = reader.GetSignedContent();
            }
            catch (Exception ex)
            {
                // Every failure becomes a ParseException. Code 201 is kept, and every other code
                // or exception type becomes 196; for example, a ConnectionException with code 222
                // is rethrown with 196.
                if (ex is ConnectionException)
                {
                    int code = ((ConnectionException) ex).ReadErrorCode();
                    if (code != 201)
                    {
                        code = 196;
                    }
                    throw new ParseException(ex, code, "Unable to verify signature: " + ConnectionException.GetExceptionText(ex));
                }
                throw new ParseException(ex, 196, "Unable to verify signature: " + ConnectionException.GetExceptionText(ex));
            }
        }

        /// <summary>
        /// Verifies a detached signature directly from the two arrays, outside RunOperation, so no
        /// streams are prepared. It sets VerifiedSigner, DigestAlgorithm, Result (the signed
        /// digest) and SmimeCapabilities from the result. Errors map to codes exactly as in
        /// VerifySignatureCore.
        /// </summary>
        public void VerifyDetached(byte[] content, byte[] signature)
        {
            try
            {
                VerificationResult result = (VerificationResult) Pkcs7VerifyStream.VerifyDetached(content, signature, BuildVerificationCertificates(), CertificateChain);
                VerifiedSigner = result.certificate;
                SetDigestAlgorithm(result.digestAlgorithm);
                Result = result.signedDigest;
                SmimeCapabilities = result.capabilities;
            }
            catch (Exception ex)
            {
                if (ex is ConnectionException)
                {
                    int code = ((ConnectionException) ex).ReadErrorCode();
                    if (code != 201)
                    {
                        code = 196;
                    }
                    throw new ParseException(ex, code, "Unable to verify signature: " + ConnectionException.GetExceptionText(ex));
                }
                throw new ParseException(ex, 196, "Unable to verify signature: " + ConnectionException.GetExceptionText(ex));
            }
        }

        /// <summary>
        /// Returns a new list with ExtraCertificates first and then VerifiedSigner, if set. The
        /// result is empty when neither is present.
        /// </summary>
        private ElementList BuildVerificationCertificates()
        {
            ElementList certificates = new ElementList();
            if (ExtraCertificates != null && ExtraCertificates.GetCount() > 0)
            {
                certificates.AddRange(ExtraCertificates);
            }

            if (VerifiedSigner != null)
            {
                certificates.Add(VerifiedSigner);
            }

            return certificates;
        }

        /// <summary>
        /// Like VerifySignatureCore, but it requires a signing id with a private key, marks the
        /// reader as handling an envelope, and supplies the recipient certificate settings. It does
        /// not apply ParseInternalHeaders and does not wrap errors.
        /// </summary>
        public void SignOnlyCore()
        {
            if (UseCryptoApi)
            {
                GetCryptoApiHandler().ProcessMessage();
                return;
            }

            RequireSigningId();
            if (IncludeHeaders)
            {
                NormalizeLineEndings();
            }

            SmimeReader reader = new SmimeReader(handlers.Info, syncObject, OutputStream);

            // Load Settings
            reader.SetEnvelopeFlag(true);
            reader.SetCloseStream(true);
            reader.SetRecipientCert(SigningId);
            reader.SetCertFileName(RecipientCertificate);
            reader.WriteString(RecipientCertFile);
            reader.SetRecipients(BuildVerificationCertificates());
            reader.ProcessHeaders(BuildHeaderBlock(), InputStream);
            AddHeaderLine(reader.GetAttachments());
            VerifiedSigner = reader.GetSignerCert();
            CertificateChain = reader.GetRecipients();
        }

        /// <summary>
        /// Consumes bytes from InputStream up to and including the first blank line, then parses
        /// them into Headers. A blank line is LF LF or LF CR LF; for example, "A: b\r\n\r\nbody"
        /// stops after the second LF, leaving "body" unread for the reader that follows.
        /// </summary>
        public void NormalizeLineEndings()
        {
            try
            {
                ByteBuffer5 buffer = new ByteBuffer5();
                int value = 0;
                while ((value = InputStream.ReadByte()) > -1)
                {
                    buffer.AppendInt32((byte) value);
                    if (value == 10)
                    {
                        value = InputStream.ReadByte();
                        buffer.AppendInt32((byte) value);
                        if (value == 13)
                        {
                            value = InputStream.ReadByte();
                            buffer.AppendInt32((byte) value);
                            if (value == 10)
                            {
                                break;
                            }
                        }
                        else if (value == 10)
                        {
                            break;
                        }
                    }
                }

                // Without a blank line, the loop runs to end of stream and the whole input is
                // parsed as headers.
                AddHeaderLine(buffer.DecodeAll());
            }
            catch (System.IO.IOException ex)
            {
                throw new ConnectionException(0, "Error reading data:" + ConnectionException.GetExceptionText(ex));
            }
        }

        // Prepares the input and output streams just before an operation is performed.
        protected internal void PrepareStreams()
        {
            // With the Crypto API on, every operation except 8 reads its content through the
            // handler instead of using these streams.
            if (UseCryptoApi && CurrentOperation != 8)
            {
                GetCryptoApiHandler().ReadContent();
                return;
            }

            // Flags are reset on each run so that streams created by an earlier operation are
            // never mistaken for ones created now.
            CreatedInputStream = CreatedOutputStream = false;

            if (InputStream == null)
            {
                InputStream = new ByteArrayStream(Content);
                CreatedInputStream = true;
            }

            if (OutputStream == null)
            {
                OutputStream = new MemoryBufferStream();
                CreatedOutputStream = true;
            }
        }

        // Closes the streams created for an operation just after it is performed.
        protected internal void FinalizeStreams()
        {
            if (UseCryptoApi && CurrentOperation != 8)
            {
                GetCryptoApiHandler().Flush();
                return;
            }

            try
            {
                if (CreatedInputStream)
                {
                    InputStream.Flush();
                    InputStream = null;
                }

                if (CreatedOutputStream)
                {
                    // Captures the created memory buffer as the new Content before it is released.
                    // Operation 8 skips this and keeps Content.
                    if (CurrentOperation != 8)
                    {
                        Content = ((MemoryBufferStream) OutputStream).ToArray2();
                    }
                    OutputStream.Flush();
                    OutputStream = null;
                }
            }
            catch (System.IO.IOException ex)
            {
                throw new ConnectionException(0, "Error writing data (" + ConnectionException.GetTrimmedMessage(ex, true) + ").");
            }
        }

        // Checks that a signing certificate with a private key is set.
        protected internal void RequireSigningId()
        {
            // Throws code 222 both when no signing id is set and when it has no private key.
            if (SigningId == null || !SigningId.HasPrivateKey())
            {
                throw new ConnectionException(222, "No digital id was specified.");
            }
        }

        // This method is used to create an encrypted stream
        public void EncryptWithOptions(bool compress, bool sign, bool encrypt, int options)
        {
            SmimeMessageProcessor processor = new SmimeMessageProcessor(syncObject);
            processor.SetSignContent(NoBase64Encoding);
            processor.SetCertificate(SigningId);
            processor.SetSigningCertificate(EncryptionCert);
            processor.SetSigning(IncludeCertChain);
            processor.SetAlgorithm(EncryptionAlgorithm);
            processor.SetHashAlgorithm(DigestAlgorithm);
            processor.SetRecipients(Recipients);
            InputStream = processor.BuildMessage(InputStream, encrypt, compress, sign, ContentHeader, ApplyBase64Encoding, options);
            try
            {
                int read = 0;
                byte[] buffer = new byte[SessionBase.MaxBufferSize];
                while ((read = InputStream.Read(buffer)) > 0)
                {
                    OutputStream.WriteBlock(buffer, 0, read);
                }

                InputStream.Flush();
                OutputStream.Flush();
                AddHeaderLine(processor.GetTimeoutValue());
            }
            catch (System.IO.IOException ex)
            {
                throw new ConnectionException(220, "Unable to encrypt stream(" + ConnectionException.GetTrimmedMessage(ex, true) + ").");
            }
        }

        // This method is used to encrypt a block of data
        public byte[] EncryptBytes(byte[] data)
        {
            SmimeMessageProcessor processor = new SmimeMessageProcessor(syncObject);
            processor.SetSignContent(NoBase64Encoding);
            processor.SetCertificate(SigningId);
            processor.SetSigningCertificate(EncryptionCert);
            processor.SetSigning(IncludeCertChain);
            processor.SetAlgorithm(EncryptionAlgorithm);
            processor.SetHashAlgorithm(DigestAlgorithm);
            processor.SetRecipients(Recipients);
            return (byte[]) processor.DecryptContent(data);
        }

        /// <summary>
        /// Reads InputStream through an SmimeReader with the given envelope and close flags. It
        /// stores the signer, the certificate chain and the found headers. Result is set to the
        /// reader's GetTimeoutValue text as PEM bytes.
        /// </summary>
        public void SignWithOptions(bool envelope, bool closeStream)
        {
            SmimeReader reader = new SmimeReader(handlers.Info, syncObject, OutputStream);
            reader.SetEnvelopeFlag(envelope);
            reader.SetCloseStream(closeStream);
            reader.SetRecipientCert(SigningId);
            reader.SetRecipients(BuildVerificationCertificates());
            reader.ProcessHeaders(BuildHeaderBlock(), InputStream);
            AddHeaderLine(reader.GetAttachments());
            VerifiedSigner = reader.GetSignerCert();
            CertificateChain = reader.GetRecipients();
            Result = EncodingHelper.ToPemBytes(reader.GetTimeoutValue());
        }

        // This method checks to make sure at least one encryption certificate is available.
        protected internal void RequireEncryptionRecipients()
        {
            int count = 0;
            int index = 0;
            while (index < Recipients.GetCount())
            {
                if (((CertificateRecord) Recipients.GetAt(index)).GetExportData().Length > 0)
                {
                    count = count + 1;
                }

                index = index + 1;
            }

            if (count == 0)
            {
                throw new ConnectionException(199, "An encryption certificate was not specified.");
            }
        }

        /// <summary>
        /// Splits text on NewLine after trailing newlines are removed. A line with no colon, or one
        /// starting with a space or tab, is appended (after a NewLine) to the previous header's
        /// value. For example, "Subject: hi" followed by " there" yields one Subject header, with
        /// value "hi" + NewLine + " there".
        /// </summary>
        private ElementList ParseHeaderLines(string text)
        {
            ElementList headers = new ElementList();
            string[] lines = (string[]) EncodingHelper.SplitTextDefault(EncodingHelper.TrimTrailingNewlines(text), SessionBase.NewLine);
            int index = 0;
            while (index < lines.Length)
            {
                int colon = lines[index].IndexOf(":");
                if (colon == -1 || lines[index][0] == ' ' || lines[index][0] == '\t')
                {
                    TextAccumulator2 last = (TextAccumulator2) headers.GetLast();
                    last.SetBuffer(last.GetBuffer() + SessionBase.NewLine + lines[index]);
                }
                else
                {
                    string name = lines[index].Substring(0, colon);
                    string value = lines[index].Substring(colon + 1);
                    // The name is kept exactly as written before the colon; only the value is
                    // trimmed.
                    headers.Add(new TextAccumulator2(name, value.Trim()));
                }

                index = index + 1;
            }

            return headers;
        }
        #endregion

        #region Events
        /// <summary>
        /// Forwards the result to the owner sink when one was supplied, and does nothing otherwise.
        /// </summary>
        public override void OnResult(int code, string message)
        {
            if (handlers.Info != null)
            {
                handlers.Info.OnResult(code, message);
            }
        }

        public void ReportMessage(string first, string second, string third)
        {
            if (handlers.Info != null)
            {
                handlers.Info.ReportMessage(first, second, third);
            }
        }

        public void ReportProgress(string first, string second)
        {
            if (handlers.Info != null)
            {
                handlers.Info.ReportProgress(first, second);
            }
        }
        #endregion

        #region Public Static Methods
        // This method is used to write headers.
        public static string FormatErrorWithLimit(string name, string value, int limit)
        {
            string header = "";
            if (!value.Equals("") && !name.Equals(""))
            {
                header = MailHeaderCodec.DecodeQuoted(name + ": ", value, limit, "") + SessionBase.NewLine;
            }
            return header;
        }

        public static string FormatError(string name, string value)
        {
            // Passes int.MaxValue as the limit.
            return FormatErrorWithLimit(name, value, int.MaxValue);
        }

        /// <summary>
        /// Looks up the named header's value, normalizes its line breaks, and then decodes any
        /// encoded words in it.
        /// </summary>
        public static string FindHeaderValue(ElementList headers, string name)
        {
            return MailHeaderCodec.DecodeEncodedWords(MessageParser2.NormalizeLines(MessageParser2.FindValue(headers, name)));
        }
        #endregion
    }
}
