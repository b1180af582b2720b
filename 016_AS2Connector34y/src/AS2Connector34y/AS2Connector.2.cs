/*
 * Builds and parses secured message content, choosing the work by an operation code. Execute is
 * the hub: it clears the stored digest, prepares streams through Initialize (memory streams over
 * RawData when the caller set none), runs one operation, then through Flush closes the streams it
 * created and copies the produced bytes back into RawData. Each operation hands off to a lazily
 * created SmimeProcessor when UseCryptoApi is set. Otherwise it builds output with
 * SmimeMessageBuilder or parses input with As2Message, and headers pass in and out through the
 * shared Headers list. AlgorithmEntry maps algorithm names to OIDs and back for SetAlgorithm and
 * SetText.
 */
using System;
using System.Collections;
using System.IO;

namespace AS2Connector34y {
    internal sealed class SmimeMessage : ComponentBase, ContextBase {
        /// <summary>
        /// Code of the operation Execute is running; 0 when idle. Initialize and Flush treat 8
        /// apart from the other codes.
        /// </summary>
        protected internal int Operation;
        /// <summary>
        /// Key size in bits set by SetAlgorithm. It is 0 when the algorithm name carries no size
        /// and is not one of the RC2 or AES OIDs.
        /// </summary>
        protected internal int KeySize;
        protected internal bool ApplyBase64Encoding;
        /// <summary>
        /// Always written as the inverse of ApplyBase64Encoding by the ApplyB64Encoding option, and
        /// passed to SmimeMessageBuilder.SetCustomEventQueue.
        /// </summary>
        protected internal bool SkipBase64Encoding;
        /// <summary>
        /// Code that ComputeHash reads: 1 sha1, 2 md5, 3 sha-224, 4 sha-256, 5 sha-384, 6 sha-512.
        /// Any other value, including the 0 set by the build paths, makes ComputeHash do nothing.
        /// </summary>
        protected internal int HashAlgorithm;
        /// <summary>
        /// True only while Input is a stream that Initialize made over RawData, so Flush and the
        /// error path close it and null it out. Streams supplied by the caller are left open.
        /// </summary>
        protected internal bool CipherOwned;
        /// <summary>
        /// Same role as CipherOwned, for the StreamBuffer that Initialize creates. Flush reads its
        /// bytes into RawData before closing it.
        /// </summary>
        protected internal bool OutputOwned;
        protected internal bool IncludeSignerInfo;
        protected internal bool SignatureTimestamp;
        protected internal bool IncludeCertificates;
        protected internal bool IncludeAttributes;
        protected internal bool IncludeHeaders;
        protected internal bool IncludeInternalHeaders;
        protected internal bool ParseInternalHeaders;
        protected internal bool UseCryptoApi;
        /// <summary>
        /// List of NameValue entries. Callers fill it before building. Operations refill it from
        /// parsed input and add the headers that the builder or parser produces.
        /// </summary>
        protected internal SegmentArrayList Headers;
        /// <summary>
        /// Holds Certificate objects. CheckEncryptionCertificates casts each entry to Certificate,
        /// so any other item type would fail there.
        /// </summary>
        protected internal SegmentArrayList RecipientCerts;
        protected internal SegmentArrayList SignatureData;
        protected internal string Preamble;
        protected internal string Prefix;
        protected internal string ContentDescription;
        protected internal string AlgorithmOid;
        protected internal string DigestAlgorithm;
        protected internal string ContentTypeHeader;
        protected internal string CryptoProvider;
        protected internal string RecipientCert;
        protected internal string RecipientCertFile;
        protected internal string SmimeCapabilities;
        /// <summary>
        /// Message bytes used as input when no Input stream is set. After a successful operation
        /// other than 8 it is replaced with the bytes written to the internal output buffer.
        /// </summary>
        protected internal byte[] RawData;
        /// <summary>
        /// Digest from ComputeHash. Each Execute empties it through GetException before the
        /// operation starts.
        /// </summary>
        protected internal byte[] HashValue;
        protected internal EdiStream Input;
        protected internal EdiStream Output;
        protected internal MimeBuilder MimeBuilder;
        protected internal HashComputer Signer;
        protected internal Certificate SigningCertificate;
        protected internal Certificate SignerCertificate;
        protected internal Certificate RecipientCertificate;
        protected internal Certificate EncryptionCertificate;
        protected internal SegmentArrayList TrustedCertificates;
        /// <summary>
        /// Maps attribute OIDs to short labels (E, CN, C, L, S, STREET, O, OU, T, PostalCode). The
        /// constructor fills it.
        /// </summary>
        protected internal Hashtable OidNames;

        /// <summary>
        /// Owner that receives errors and log lines. Set only when the owner passed to the
        /// constructor is a ContextBase, otherwise null, and then OnError and both Log methods do
        /// nothing.
        /// </summary>
        private ContextBase Listener;
        /// <summary>
        /// Holds the SmimeProcessor that GetProcessor creates on first use; the constructor starts
        /// it as null.
        /// </summary>
        private SspiNative.Holder ProcessorHolder;

        /// <summary>
        /// Sets default flags, then calls Reset. Reset sets the per-message state: operation 0,
        /// certificates and signer info included, empty RawData and header lists, 3DES, SHA1 and a
        /// text/plain content type. MimeBuilder must exist before any EncryptEnvelope call.
        /// </summary>
        public SmimeMessage(object owner, object tag) : base(tag) {
            this.ProcessorHolder = new SspiNative.Holder();
            ApplyBase64Encoding = true;
            SkipBase64Encoding = false;
            this.HashAlgorithm = 0;
            CipherOwned = false;
            OutputOwned = false;
            SignatureTimestamp = true;
            IncludeAttributes = false;
            IncludeHeaders = false;
            IncludeInternalHeaders = true;
            ParseInternalHeaders = true;
            UseCryptoApi = false;
            Headers = new SegmentArrayList();
            RecipientCerts = new SegmentArrayList();
            SignatureData = new SegmentArrayList();
            Preamble = "";
            Prefix = "";
            this.ContentDescription = "";
            AlgorithmOid = "";
            DigestAlgorithm = "";
            ContentTypeHeader = "";
            this.CryptoProvider = "";
            RecipientCert = "";
            RecipientCertFile = "";
            SmimeCapabilities = "";
            RawData = ComponentBase.EmptyBytes;
            this.HashValue = ComponentBase.EmptyBytes;
            Input = null;
            this.Output = null;
            Signer = null;
            SigningCertificate = null;
            SignerCertificate = null;
            RecipientCertificate = null;
            EncryptionCertificate = null;
            TrustedCertificates = new SegmentArrayList();
            OidNames = new Hashtable();
            this.ProcessorHolder.R = null;
            Listener = null;
            if (owner is ContextBase) {
                Listener = (ContextBase)owner;
            }

            MimeBuilder = new MimeBuilder(null, tag);
            Reset();
            NetworkHelper.SetItem(OidNames, "1.2.840.113549.1.9.1", "E");
            NetworkHelper.SetItem(OidNames, "2.5.4.3", "CN");
            NetworkHelper.SetItem(OidNames, "2.5.4.6", "C");
            NetworkHelper.SetItem(OidNames, "2.5.4.7", "L");
            NetworkHelper.SetItem(OidNames, "2.5.4.8", "S");
            NetworkHelper.SetItem(OidNames, "2.5.4.9", "STREET");
            NetworkHelper.SetItem(OidNames, "2.5.4.10", "O");
            NetworkHelper.SetItem(OidNames, "2.5.4.11", "OU");
            NetworkHelper.SetItem(OidNames, "2.5.4.12", "T");
            NetworkHelper.SetItem(OidNames, "2.5.4.17", "PostalCode");
        }


        /// <summary>
        /// Reads or writes one named option. For each name handled here, a false option.M() stores
        /// the option's value and returns "", and a true one returns the current value as a string.
        /// Names not matched fall to base.ApplyConfig.
        /// </summary>
        protected internal override string ApplyConfig(IOptionReader option) {
            string result;
            if (option.e("GenerateSignatureTimestamp")) {
                // Under the Crypto API this option fails with code 204 before the M check, so it
                // can be neither read nor written.
                if (UseCryptoApi) {
                    throw new ConnectorException2(204, "Generating timestamps is not configurable when using the Crypto API.");
                }

                if (!option.M()) {
                    SignatureTimestamp = option.D();
                    result = "";
                }
                else {
                    result = RandomAccessFile.JoinStrings<object, object>("", SignatureTimestamp, '!', 5);
                }
            }
            else if (option.e("IncludeHeaders")) {
                if (!option.M()) {
                    IncludeHeaders = option.D();
                    result = "";
                }
                else {
                    result = RandomAccessFile.JoinStrings<object, object>("", IncludeHeaders, 'ŵ', 337);
                }
            }
            else if (option.e("RecipientCert")) {
                if (!option.M()) {
                    RecipientCert = option.e();
                    result = "";
                }
                else {
                    result = RecipientCert;
                }
            }
            else if (option.e("RecipientCertFile")) {
                if (!option.M()) {
                    RecipientCertFile = option.e();
                    result = "";
                }
                else {
                    result = RecipientCertFile;
                }
            }
            else if (option.e("ApplyB64Encoding")) {
                if (!option.M()) {
                    ApplyBase64Encoding = option.D();
                    // Keeps the two Base64 flags opposite. SkipBase64Encoding has no option of its
                    // own.
                    SkipBase64Encoding = !ApplyBase64Encoding;
                    result = "";
                }
                else {
                    result = RandomAccessFile.JoinStrings<object, object>("", ApplyBase64Encoding, '̗', 819);
                }
            }
            else if (option.e("ParseInternalHeaders")) {
                if (!option.M()) {
                    ParseInternalHeaders = option.D();
                    result = "";
                }
                else {
                    result = RandomAccessFile.JoinStrings<object, object>("", ParseInternalHeaders, '\u034F', 875);
                }
            }
            else if (option.e("IncludeInternalHeaders")) {
                if (!option.M()) {
                    IncludeInternalHeaders = option.D();
                    result = "";
                }
                else {
                    result = RandomAccessFile.JoinStrings<object, object>("", IncludeInternalHeaders, 'Ά', 930);
                }
            }
            else if (option.e("SMIMECapabilities") && option.M()) {
                result = SmimeCapabilities;
            }
            else if (option.e("UseCryptoAPI")) {
                if (!option.M()) {
                    UseCryptoApi = option.D();
                    result = "";
                }
                else {
                    result = RandomAccessFile.JoinStrings<object, object>("", UseCryptoApi, 'ǌ', 488);
                }
            }
            else if (option.e("CSP")) {
                // CSP is valid only while UseCryptoApi is true, so UseCryptoAPI must be set first
                // or both reading and writing throw 204.
                if (!UseCryptoApi) {
                    throw new ConnectorException2(204, "Getting the CSP is not available when not using the Crypto API.");
                }

                if (!option.M()) {
                    SetCryptoProvider(option.O());
                    result = "";
                }
                else {
                    result = GetCryptoProvider();
                }
            }
            else {
                result = base.ApplyConfig(option);
            }

            return result;
        }


        /// <summary>
        /// Runs operation 3, which goes to EncryptEnvelope through Execute. Streams, headers and
        /// certificates must be set first.
        /// </summary>
        public void Seal() {
            this.Execute(3);
        }


        public void SetSigningCertificate(Certificate certificate) {
            SigningCertificate = certificate;
        }


        public void SetEncryptionCertificate(Certificate certificate) {
            EncryptionCertificate = certificate;
        }


        /// <summary>
        /// Stores the algorithm as an OID and sets KeySize. Sized names fix the size first, then
        /// AlgorithmEntry.FindOid turns the name into an OID. Example: "AESCBC192" gives KeySize
        /// 192 and its table OID. "RC2" matches no sized name, so KeySize is 0; it then maps to
        /// 1.2.840.113549.3.2 and the final check raises it to 128. "3DES" maps to
        /// 1.2.840.113549.3.7 and keeps KeySize 0.
        /// </summary>
        public void SetAlgorithm(string algorithm) {
            algorithm = GetTaskCommand.TransformString<string>(algorithm, 'ĝ', 'ħ');
            AlgorithmOid = CertificateCodec.NullToEmpty(algorithm);
            if (ConnectorBase.AreEqual<string, string>(AlgorithmOid, "RC2CBC40", 198, 'ÿ')) {
                KeySize = 40;
            }
            else if (ConnectorBase.AreEqual<string, string>(AlgorithmOid, "RC2CBC64", 892, 'ͅ')) {
                KeySize = 64;
            }
            else if (ConnectorBase.AreEqual<string, string>(AlgorithmOid, "RC2CBC128", 179, '\u008A')) {
                KeySize = 128;
            }
            else if (ConnectorBase.AreEqual<string, string>(AlgorithmOid, "AESCBC128", 286, 'ħ')) {
                KeySize = 128;
            }
            else if (ConnectorBase.AreEqual<string, string>(AlgorithmOid, "AESCBC192", 920, 'Ρ')) {
                KeySize = 192;
            }
            else if (ConnectorBase.AreEqual<string, string>(AlgorithmOid, "AESCBC256", 598, 'ɯ')) {
                KeySize = 256;
            }
            else {
                KeySize = 0;
            }

            // Names not in the table come back unchanged, so a caller may pass a dotted OID
            // directly.
            AlgorithmOid = AlgorithmEntry.FindOid(AlgorithmOid);
            // A default for the bare RC2 and AES OIDs, which have no size in their names. The AES
            // OID is compared with string.Equals.
            if ((ConnectorBase.AreEqual<string, string>(AlgorithmOid, "1.2.840.113549.3.2", 453, 'Ǽ') || AlgorithmOid.Equals("2.16.840.1.101.3.4.1.2")) && KeySize == 0) {
                KeySize = 128;
            }
        }


        public byte[] GetRawData() {
            return RawData;
        }


        /// <summary>
        /// Stores a copy through CertificateCodec.CopyBytes. Initialize reads this field when no
        /// Input stream is set.
        /// </summary>
        public void SetRawData(byte[] data) {
            RawData = CertificateCodec.CopyBytes(data);
        }


        /// <summary>
        /// Joins Headers into one string. For each entry with a non-empty name it adds the name and
        /// ":". It then adds " ", the entry's GetCharsetName string and CRLF. SignClearText
        /// searches this string for a Content-Transfer-Encoding header.
        /// </summary>
        public string BuildHeaderString() {
            string result = "";
            for (int i = 0; i < Headers.CountItems(); i++) {
                NameValue header = (NameValue)Headers.GetAt(i);
                if (HashDeriveBytes.GetStringLength<string>(header.GetName(), '̦', '̵') > 0) {
                    result = MatchReader.JoinOrReplace<string, string, string>(result, header.GetName(), ":", 170, 234);
                }

                result = MessageDecryptor.n<string, string, string, string>(result, " ", header.GetCharsetName(), "\r\n", 904, 'ϥ');
            }

            return result;
        }


        /// <summary>
        /// MimeHeaders.ParseInto parses the raw header text into NameValue entries appended to
        /// Headers. Operations use it to publish the headers produced by the builder or parser.
        /// </summary>
        public void AddHeader(string header) {
            MimeHeaders.ParseInto(Headers, header);
        }


        /// <summary>
        /// Sets the digest algorithm OID from a name through AlgorithmEntry.FindOid. Example:
        /// "SHA-256" and "SHA256" both give 2.16.840.1.101.3.4.2.1. Unknown names are kept as
        /// given.
        /// </summary>
        public void SetText(string algorithm) {
            algorithm = GetTaskCommand.TransformString<string>(algorithm, 'ƻ', 'Ɓ');
            DigestAlgorithm = AlgorithmEntry.FindOid(CertificateCodec.NullToEmpty(algorithm));
        }


        protected internal string GetCryptoProvider() {
            return this.CryptoProvider;
        }


        protected internal void SetCryptoProvider(string provider) {
            this.CryptoProvider = provider;
        }


        /// <summary>
        /// Like BuildHeaderString but with ": " after the name and no extra space. This is the form
        /// handed to SmimeMessageBuilder, As2Message and CmsDecryptor as the message's outer
        /// headers.
        /// </summary>
        public string BuildHeaders() {
            string result = "";
            for (int i = 0; i < Headers.CountItems(); i++) {
                NameValue header = (NameValue)Headers.GetAt(i);
                if (HashDeriveBytes.GetStringLength<string>(header.GetName(), 'ͨ', 'ͻ') > 0) {
                    result = MatchReader.JoinOrReplace<string, string, string>(result, header.GetName(), ": ", 1018, 954);
                }

                result = MatchReader.JoinOrReplace<string, string, string>(result, header.GetCharsetName(), "\r\n", 843, 779);
            }

            return result;
        }


        /// <summary>
        /// Creates the processor once per instance and reuses it. The processor gets this object,
        /// so it shares the same fields.
        /// </summary>
        private SmimeProcessor GetProcessor() {
            if (this.ProcessorHolder.R == null) {
                this.ProcessorHolder.R = new SmimeProcessor(this);
            }

            return (SmimeProcessor)this.ProcessorHolder.R;
        }


        /// <summary>
        /// Hashes data with the algorithm chosen by HashAlgorithm and stores the digest in
        /// HashValue. An unknown code returns at once and leaves HashValue as it was.
        /// CryptographicException from the hash call is rethrown as ConnectorException2.
        /// </summary>
        protected internal void ComputeHash(byte[] data) {
            string hashName;
            if (this.HashAlgorithm == 2) {
                hashName = "md5";
            }
            else if (this.HashAlgorithm == 1) {
                hashName = "sha1";
            }
            else if (this.HashAlgorithm == 4) {
                hashName = "sha-256";
            }
            else if (this.HashAlgorithm == 5) {
                hashName = "sha-384";
            }
            else if (this.HashAlgorithm == 6) {
                hashName = "sha-512";
            }
            else if (this.HashAlgorithm == 3) {
                hashName = "sha-224";
            }
            else {
                return;
            }

            try {
                this.HashValue = HashComputer.ComputeHash2(hashName, data);
            }
            catch (System.Security.Cryptography.CryptographicException exception) {
                throw new ConnectorException2(exception);
            }
        }


        /// <summary>
        /// Execute calls this first, so a digest from an earlier operation does not remain in
        /// HashValue.
        /// </summary>
        internal void GetException() {
            this.HashValue = ComponentBase.EmptyBytes;
        }


        /// <summary>
        /// Restores per-message defaults. It does not clear SignatureData, SigningCertificate,
        /// SignerCertificate, the streams or the option flags, so those carry over to the next
        /// message.
        /// </summary>
        public void Reset() {
            Operation = 0;
            IncludeCertificates = true;
            this.IncludeSignerInfo = true;
            RawData = ComponentBase.EmptyBytes;
            XmlNode.ClearList<ArrayList>(Headers, 106, 62);
            XmlNode.ClearList<ArrayList>(RecipientCerts, 177, 229);
            // Runs SetAlgorithm, so the 3DES default has its OID and KeySize 0.
            SetAlgorithm("3DES");
            SetText("SHA1");
            ContentTypeHeader = "Content-Type: text/plain\r\n";
        }


        /// <summary>
        /// Operation codes: 0 and 1 reset; 2 Encrypt; 3 EncryptEnvelope; 4 SignClearText; 5
        /// SignMessage; 6 Verify; 7 SignData; 8 Finish. Codes 0 and 1 return straight after Reset,
        /// with no stream setup or Flush.
        /// </summary>
        internal void Execute(int operation) {
            this.GetException();
            Operation = operation;
            // Streams must be ready before the switch, because every listed operation from 2 to 8
            // reads Input or writes Output.
            if (operation != 0 && operation != 1) {
                Initialize();
            }

            try {
                switch (operation) {
                    case 0 :
                    case 1 :
                        Reset();
                        return;
                    case 2 :
                        Encrypt();
                        break;
                    case 3 :
                        EncryptEnvelope();
                        break;
                    case 4 :
                        SignClearText();
                        break;
                    case 5 :
                        SignMessage();
                        break;
                    case 6 :
                        Verify();
                        break;
                    case 7 :
                        SignData();
                        break;
                    case 8 :
                        Finish();
                        break;
                }
            }

            catch (ConnectorException2) {
                if (UseCryptoApi) {
                    GetProcessor().Finish();
                }
                else {
                    try {
                        if (CipherOwned) {
                            Input.Close();
                            Input = null;
                        }

                        if (OutputOwned) {
                            this.Output.Close();
                            this.Output = null;
                        }
                    }

                    catch (Exception) {
                    }
                }

                throw;
            }

            // Runs only after success. It closes owned streams and moves output into RawData, then
            // marks the instance idle.
            Flush();
            Operation = 0;
        }


        /// <summary>
        /// Operation 8. Hands the built headers and Input to a new CmsDecryptor that reports to
        /// Listener. Initialize and Flush handle code 8 with the plain streams even under the
        /// Crypto API, and its output is never copied into RawData.
        /// </summary>
        public void Finish() {
            CmsDecryptor decryptor = new CmsDecryptor(Listener);
            decryptor.Decrypt(this.BuildHeaders(), Input);
        }


        /// <summary>
        /// Operation 2. Needs at least one recipient certificate with data. With no caller headers
        /// it adds text/plain iso-8859-1 and 8bit transfer encoding. It builds through
        /// SmimeMessageBuilder with the algorithm OID and recipients, then copies the result to
        /// Output.
        /// </summary>
        public void Encrypt() {
            if (UseCryptoApi) {
                GetProcessor().EncryptMessage();
            }
            else {
                CheckEncryptionCertificates();
                if (Headers.CountItems() == 0) {
                    nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(Headers, new NameValue("Content-Type", "text/plain; charset=\"iso-8859-1\""), 10, 121);
                    nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(Headers, new NameValue("Content-Transfer-Encoding", "8bit"), 630, 517);
                }

                ContentTypeHeader = this.BuildHeaders();
                SmimeMessageBuilder builder = new SmimeMessageBuilder(SyncRoot);
                builder.SetRecordFile(AlgorithmOid);
                builder.SetRecipients(RecipientCerts);
                // Input is replaced by the builder's stream. The inner content-type header goes in
                // only when IncludeInternalHeaders is set.
                Input = builder.BuildMessage(Input, true, false, false, IncludeInternalHeaders ? ContentTypeHeader : "", ApplyBase64Encoding, 0);
                try {
                    // With IncludeHeaders the builder's outer headers go into the output stream
                    // and the list is cleared. Otherwise they are kept in Headers for the caller,
                    // and the output holds only the body.
                    if (IncludeHeaders) {
                        this.Output.Write(CertificateCodec.EncodeDefault(builder.GetText()));
                        XmlNode.ClearList<ArrayList>(Headers, 521, 605);
                    }
                    else {
                        AddHeader(builder.GetText());
                    }

                    // Copies in 64 KiB chunks until FillBuffer returns 0. An IOException here
                    // becomes error 220.
                    byte[] buffer = new byte[65536];
                    int bytesRead;
                    while ((bytesRead = Input.FillBuffer(buffer)) > 0) {
                        this.Output.WriteBytes(buffer, 0, bytesRead);
                    }

                    Input.Close();
                    this.Output.Close();
                }

                catch (IOException exception) {
                    throw new ConnectorException2(220, "Unable to encrypt stream (" + ConnectorException2.GetTrimmedMessage(exception, true) + ").");
                }
            }
        }


        /// <summary>
        /// Operation 3. Without the Crypto API it requires a signing certificate with a private
        /// key. It prepares a two-part MimeBuilder and takes part 0's header text as
        /// ContentTypeHeader. The builder gets the signing and encryption certificates and the
        /// signer, timestamp, digest, certificate and attribute flags. No recipient list or
        /// algorithm OID is passed here.
        /// </summary>
        public void EncryptEnvelope() {
            if (UseCryptoApi) {
                GetProcessor().SignMessage();
            }
            else {
                CheckDigitalId();
                MimeBuilder.PerformAction(5);
                MimeBuilder.SetText("");
                nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(MimeBuilder.GetParts(), new MimePart(), 1007, 924);
                nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(MimeBuilder.GetParts(), new MimePart(), 103, 20);
                // With no caller headers, part 0 gets encoding 0 and text/plain with an iso-8859-1
                // charset. Otherwise it gets encoding 3 and is parsed from the caller's headers.
                if (Headers.CountItems() == 0) {
                    MimeBuilder.GetPart(0).SetEncoding(0);
                    MimeBuilder.GetPart(0).SetContentType("text/plain");
                    MimeBuilder.GetPart(0).ParseContentType("charset=\"iso-8859-1\"");
                }
                else {
                    MimeBuilder.GetPart(0).SetEncoding(3);
                    MimeBuilder.GetPart(0).ParseHeaders(this.BuildHeaders());
                }

                ContentTypeHeader = MimeBuilder.GetPart(0).HeaderText();
                // Set to 0, so a later ComputeHash call on this instance does nothing until the
                // field is changed.
                this.HashAlgorithm = 0;
                SmimeMessageBuilder builder = new SmimeMessageBuilder(SyncRoot);
                builder.SetCustomEventQueue(SkipBase64Encoding);
                builder.SetSigningCertificate(SigningCertificate);
                builder.SetEncryptCertificate(EncryptionCertificate);
                builder.SetSignEnabled(this.IncludeSignerInfo);
                builder.SetDetached(SignatureTimestamp);
                builder.SetName(DigestAlgorithm);
                builder.SetIncludeCerts(IncludeCertificates);
                builder.SetSecureFlag(IncludeAttributes);
                Input = builder.BuildMessage(Input, false, false, true, IncludeInternalHeaders ? ContentTypeHeader : "", ApplyBase64Encoding, 0);
                try {
                    if (IncludeHeaders) {
                        this.Output.Write(CertificateCodec.EncodeDefault(builder.GetText()));
                        XmlNode.ClearList<ArrayList>(Headers, 886, 802);
                    }
                    else {
                        AddHeader(builder.GetText());
                    }

                    byte[] buffer = new byte[65536];
                    int bytesRead;
                    while ((bytesRead = Input.FillBuffer(buffer)) > 0) {
                        this.Output.WriteBytes(buffer, 0, bytesRead);
                    }

                    Input.Close();
                    this.Output.Close();
                }

                catch (IOException exception) {
                    throw new ConnectorException2(220, "Unable to encrypt stream (" + ConnectorException2.GetTrimmedMessage(exception, true) + ").");
                }
            }
        }


        /// <summary>
        /// Operation 4. Ensures a transfer-encoding header is present: 7bit with the default
        /// text/plain headers, or 8bit added when the caller's headers lack one. It then checks
        /// recipients and passes both the signing settings and the encryption settings to one
        /// builder.
        /// </summary>
        public void SignClearText() {
            if (UseCryptoApi) {
                GetProcessor().SignThenEncrypt();
            }
            else {
                if (Headers.CountItems() == 0) {
                    nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(Headers, new NameValue("Content-Type", "text/plain; charset=\"iso-8859-1\""), 808, 859);
                    nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(Headers, new NameValue("Content-Transfer-Encoding", "7bit"), 421, 470);
                }
                else if (StringIndexer.b<string, string>(BuildHeaderString(), "Content-Transfer-Encoding", 14, 41) < 0) {
                    nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(Headers, new NameValue("Content-Transfer-Encoding", "8bit"), 836, 823);
                }

                ContentTypeHeader = this.BuildHeaders();
                CheckEncryptionCertificates();
                this.HashAlgorithm = 0;
                SmimeMessageBuilder builder = new SmimeMessageBuilder(SyncRoot);
                builder.SetCustomEventQueue(SkipBase64Encoding);
                builder.SetSigningCertificate(SigningCertificate);
                builder.SetEncryptCertificate(EncryptionCertificate);
                builder.SetSignEnabled(this.IncludeSignerInfo);
                builder.SetRecordFile(AlgorithmOid);
                builder.SetDetached(SignatureTimestamp);
                builder.SetName(DigestAlgorithm);
                builder.SetIncludeCerts(IncludeCertificates);
                builder.SetSecureFlag(IncludeAttributes);
                builder.SetRecipients(RecipientCerts);
                // Unlike Encrypt and EncryptEnvelope, the content-type header is passed whatever
                // IncludeInternalHeaders says.
                Input = builder.BuildMessage(Input, true, false, true, ContentTypeHeader, ApplyBase64Encoding, 0);
                try {
                    if (IncludeHeaders) {
                        this.Output.Write(CertificateCodec.EncodeDefault(builder.GetText()));
                        XmlNode.ClearList<ArrayList>(Headers, 940, 1016);
                    }
                    else {
                        AddHeader(builder.GetText());
                    }

                    byte[] buffer = new byte[65536];
                    int bytesRead;
                    while ((bytesRead = Input.FillBuffer(buffer)) > 0) {
                        this.Output.WriteBytes(buffer, 0, bytesRead);
                    }

                    Input.Close();
                    this.Output.Close();
                }

                catch (IOException exception) {
                    throw new ConnectorException2(220, "Unable to encrypt stream (" + ConnectorException2.GetTrimmedMessage(exception, true) + ").");
                }
            }
        }


        /// <summary>
        /// Operation 5. With IncludeHeaders, the outer headers are first read from Input into
        /// Headers. An As2Message with decryption enabled then processes the headers and body into
        /// Output. Its returned headers are added to Headers, and SetAlgorithm is called with the
        /// value from GetDecryptedContent.
        /// </summary>
        public void SignMessage() {
            if (UseCryptoApi) {
                GetProcessor().DecryptMessage();
            }
            else {
                if (IncludeHeaders) {
                    ReadInput();
                }

                As2Message message = new As2Message(Listener, SyncRoot, this.Output);
                message.SetDecryptEnabled(true);
                message.SetCertificate(SigningCertificate);
                message.SetRolloverCertificate(RecipientCertificate);
                // RecipientCert and RecipientCertFile come from the options of the same names in
                // ApplyConfig.
                message.GetConfigValue(RecipientCert);
                message.SetRecipientCertFile(RecipientCertFile);
                message.SetDebugEnabled(ParseInternalHeaders);
                message.ProcessMessage(this.BuildHeaders(), Input);
                AddHeader(message.GetException());
                SetAlgorithm(message.GetDecryptedContent());
            }
        }


        /// <summary>
        /// Operation 6. Parses the message with signature checking and the certificate list from
        /// BuildCertificateList. It then records the signer certificate, SignatureData and
        /// SmimeCapabilities; SmimeCapabilities can be read back through ApplyConfig.
        /// </summary>
        public void Verify() {
            if (UseCryptoApi) {
                GetProcessor().VerifyMessage();
            }
            else {
                if (IncludeHeaders) {
                    ReadInput();
                }

                try {
                    As2Message message = new As2Message(Listener, SyncRoot, this.Output);
                    message.SetSigned(true);
                    message.SetSigningKey(BuildCertificateList());
                    message.SetDebugEnabled(ParseInternalHeaders);
                    message.ProcessMessage(this.BuildHeaders(), Input);
                    AddHeader(message.GetException());
                    SignerCertificate = message.GetSignerCertificate();
                    SignatureData = message.GetBufferSize();
                    SmimeCapabilities = message.GetMicAlgorithm();
                }

                catch (Exception exception) {
                    if (exception is ConnectorException2) {
                        int code = ((ConnectorException2)exception).GetCode();
                        if (code != 201) {
                            code = 196;
                        }

                        throw new ConnectorException(exception, code, ContextHelper.JoinStrings<string, string>("Unable to verify signature: ", ConnectorException2.GetMessage(exception), 'p', '9'));
                    }

                    throw new ConnectorException(exception, 196, ContextHelper.JoinStrings<string, string>("Unable to verify signature: ", ConnectorException2.GetMessage(exception), 'L', '\u0005'));
                }
            }
        }


        /// <summary>
        /// Returns a new list of TrustedCertificates plus the SignerCertificate left from an
        /// earlier operation, if any. The stored lists are not changed.
        /// </summary>
        private SegmentArrayList BuildCertificateList() {
            SegmentArrayList certificates = new SegmentArrayList();
            if (TrustedCertificates != null && TrustedCertificates.CountItems() > 0) {
                certificates.AppendAll(TrustedCertificates);
            }

            if (SignerCertificate != null) {
                nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(certificates, SignerCertificate, 944, 963);
            }

            return certificates;
        }


        /// <summary>
        /// Operation 7. Needs a signing certificate with a private key. It both decrypts and checks
        /// the signature in one As2Message pass, then stores the signer certificate and signature
        /// data as Verify does.
        /// </summary>
        public void SignData() {
            if (UseCryptoApi) {
                GetProcessor().DecryptAndVerify();
            }
            else {
                CheckDigitalId();
                if (IncludeHeaders) {
                    ReadInput();
                }

                As2Message message = new As2Message(Listener, SyncRoot, this.Output);
                message.SetDecryptEnabled(true);
                message.SetSigned(true);
                message.SetCertificate(SigningCertificate);
                message.GetConfigValue(RecipientCert);
                message.SetRecipientCertFile(RecipientCertFile);
                message.SetSigningKey(BuildCertificateList());
                message.ProcessMessage(this.BuildHeaders(), Input);
                AddHeader(message.GetException());
                SignerCertificate = message.GetSignerCertificate();
                SignatureData = message.GetBufferSize();
            }
        }


        /// <summary>
        /// Reads Input byte by byte up to a blank line and parses the bytes read into Headers,
        /// leaving Input at the first body byte. The line feed that ends the header block is found
        /// either right after another line feed or after a carriage return that follows one. An
        /// IOException becomes error 0.
        /// </summary>
        public void ReadInput() {
            try {
                ByteBuffer headerBytes = new ByteBuffer();
                int value;
                while ((value = Input.ReadByte()) > -1) {
                    headerBytes.AppendInt32((byte)value);
                    if (value == 10) {
                        value = Input.ReadByte();
                        headerBytes.AppendInt32((byte)value);
                        if (value == 13) {
                            value = Input.ReadByte();
                            headerBytes.AppendInt32((byte)value);
                            if (value == 10) {
                                break;
                            }
                        }
                        else if (value == 10) {
                            break;
                        }
                    }
                }

                AddHeader(headerBytes.DecodeText());
            }

            catch (IOException exception) {
                throw new ConnectorException2(0, ContextHelper.JoinStrings<string, string>("Error reading data:", ConnectorException2.GetMessage(exception), 'ͳ', '̺'));
            }
        }


        /// <summary>
        /// Under the Crypto API, every code except 8 hands stream setup to the processor. Otherwise
        /// it resets the ownership flags and makes a memory input over RawData and a StreamBuffer
        /// output wherever the caller left none.
        /// </summary>
        protected internal void Initialize() {
            if (UseCryptoApi && Operation != 8) {
                GetProcessor().ReadContent();
            }
            else {
                CipherOwned = OutputOwned = false;
                if (Input == null) {
                    Input = new MemoryByteStream(RawData);
                    CipherOwned = true;
                }

                if (this.Output == null) {
                    this.Output = new StreamBuffer();
                    OutputOwned = true;
                }
            }
        }


        /// <summary>
        /// Counterpart of Initialize, run after a successful operation. For owned streams it closes
        /// the input, and for codes other than 8 it copies the output buffer into RawData before
        /// closing. Both owned fields are set to null, so the next Execute creates fresh streams.
        /// An IOException becomes error 0.
        /// </summary>
        protected internal void Flush() {
            if (UseCryptoApi && Operation != 8) {
                GetProcessor().Finish();
            }
            else {
                try {
                    if (CipherOwned) {
                        Input.Close();
                        Input = null;
                    }

                    if (OutputOwned) {
                        if (Operation != 8) {
                            RawData = ((StreamBuffer)this.Output).ToByteArray();
                        }

                        this.Output.Close();
                        this.Output = null;
                    }
                }

                catch (IOException exception) {
                    throw new ConnectorException2(0, MatchReader.JoinOrReplace<string, string, string>("Error writing data (", ConnectorException2.GetTrimmedMessage(exception, true), ").", 630, 566));
                }
            }
        }


        /// <summary>
        /// Fails with 222 when no signing certificate is set or it has no private key.
        /// </summary>
        protected internal void CheckDigitalId() {
            if (SigningCertificate == null || !SigningCertificate.HasPrivateKey()) {
                throw new ConnectorException2(222, "No digital id was specified.");
            }
        }


        /// <summary>
        /// Counts recipient certificates with non-empty data. An empty list, or a list where every
        /// entry is empty, fails with 199.
        /// </summary>
        protected internal void CheckEncryptionCertificates() {
            int certificateCount = 0;
            for (int i = 0; i < RecipientCerts.CountItems(); i++) {
                if (((Certificate)RecipientCerts.GetAt(i)).GetData().Length > 0) {
                    certificateCount++;
                }
            }

            if (certificateCount == 0) {
                throw new ConnectorException2(199, "An encryption certificate was not specified.");
            }
        }


        public override void OnError(int code, string description) {
            if (Listener != null) {
                Listener.OnError(code, description);
            }
        }


        public void LogWithSource(string message, string level, string source) {
            if (Listener != null) {
                Listener.LogWithSource(message, level, source);
            }
        }


        public void LogMessage(string message, string level) {
            if (Listener != null) {
                Listener.LogMessage(message, level);
            }
        }


        /// <summary>
        /// Returns "" when the name or the value is empty, so absent headers drop out of joined
        /// output. Otherwise it returns "name: value" encoded by MimeHeaderCodec with maxLength,
        /// followed by CRLF.
        /// </summary>
        public static string FormatHeader(string name, string value, int maxLength) {
            if (ConnectorBase.AreEqual<string, string>(value, "", 513, 'ȸ') || ConnectorBase.AreEqual<string, string>(name, "", 607, 'ɦ')) {
                return "";
            }

            return MimeHeaderCodec.EncodeMimeHeader(ContextHelper.JoinStrings<string, string>(name, ": ", 'ã', 'ª'), value, maxLength, "") + "\r\n";
        }


        /// <summary>
        /// Same as FormatHeader with int.MaxValue as the length limit.
        /// </summary>
        public static string FormatHeaderLine(string name, string value) {
            return FormatHeader(name, value, int.MaxValue);
        }


        /// <summary>
        /// Looks up the named header's value, then passes it through MimeHeaders.Unfold and
        /// MimeHeaderCodec.DecodeMimeHeader.
        /// </summary>
        public static string JoinHeaders(SegmentArrayList headers, string name) {
            return MimeHeaderCodec.DecodeMimeHeader(MimeHeaders.Unfold(MimeHeaders.GetValueByName(headers, name)));
        }
    }

    /// <summary>
    /// Two-way table between algorithm names and OIDs. Several names share one OID, for example
    /// RC2, RC2CBC40, RC2CBC64, RC2CBC128 and RC2CBC.
    /// </summary>
    internal sealed class AlgorithmEntry {
        private static AlgorithmEntry[] Entries;

        public string Name = "";

        public string Oid = "";

        public AlgorithmEntry(string name, string oid) {
            Name = name;
            Oid = oid;
        }


        /// <summary>
        /// Linear search by name; the first match wins. Null or empty input is returned as is, and
        /// so is any name not in the table. Example: "DES_EDE3_CBC" gives 1.2.840.113549.3.7.
        /// </summary>
        internal static string FindOid(string name) {
            if (name == null || HashDeriveBytes.GetStringLength<string>(name, 'ĥ', 'Ķ') <= 0) {
                return name;
            }

            for (int i = 0; i < Entries.Length; i++) {
                if (ConnectorBase.AreEqual<string, string>(name, Entries[i].Name, 521, 'Ȱ')) {
                    return Entries[i].Oid;
                }
            }

            return name;
        }


        /// <summary>
        /// Reverse lookup; the first entry with a matching OID wins, so a shared OID maps to the
        /// earliest name. Example: 1.2.840.113549.3.2 gives "RC2", and 2.16.840.1.101.3.4.2.1 gives
        /// "SHA256" rather than "SHA-256".
        /// </summary>
        internal static string FindName(string oid) {
            if (oid == null || HashDeriveBytes.GetStringLength<string>(oid, 'ɜ', 'ɏ') <= 0) {
                return oid;
            }

            for (int i = 0; i < Entries.Length; i++) {
                if (ConnectorBase.AreEqual<string, string>(oid, Entries[i].Oid, 262, 'Ŀ')) {
                    return Entries[i].Name;
                }
            }

            return oid;
        }

        /// <summary>
        /// Entry order matters to FindName: for each shared OID, the name listed first is the one
        /// returned.
        /// </summary>
        static AlgorithmEntry() {
            Entries = new AlgorithmEntry[] {
                new AlgorithmEntry("RC2", "1.2.840.113549.3.2"),
                new AlgorithmEntry("RC2CBC40", "1.2.840.113549.3.2"),
                new AlgorithmEntry("RC2CBC64", "1.2.840.113549.3.2"),
                new AlgorithmEntry("RC2CBC128", "1.2.840.113549.3.2"),
                new AlgorithmEntry("SHA1", "1.3.14.3.2.26"),
                new AlgorithmEntry("MD2", "1.2.840.113549.2.2"),
                new AlgorithmEntry("MD5", "1.2.840.113549.2.5"),
                new AlgorithmEntry("MD2RSA", "1.2.840.113549.1.1.2"),
                new AlgorithmEntry("MD4RSA", "1.2.840.113549.1.1.3"),
                new AlgorithmEntry("MD5RSA", "1.2.840.113549.1.1.4"),
                new AlgorithmEntry("SHA1RSA", "1.2.840.113549.1.1.5"),
                new AlgorithmEntry("RC2CBC", "1.2.840.113549.3.2"),
                new AlgorithmEntry("RC4", "1.2.840.113549.3.4"),
                new AlgorithmEntry("DES", "1.3.14.3.2.7"),
                new AlgorithmEntry("3DES", "1.2.840.113549.3.7"),
                new AlgorithmEntry("DESCBC", "1.3.14.3.2.7"),
                new AlgorithmEntry("3DESCBC", "1.2.840.113549.3.7"),
                new AlgorithmEntry("DES_EDE3_CBC", "1.2.840.113549.3.7"),
                new AlgorithmEntry("AES", "2.16.840.1.101.3.4.1.2"),
                new AlgorithmEntry("AESCBC128", "2.16.840.1.101.3.4.1.2"),
                new AlgorithmEntry("AESCBC192", "2.16.840.1.101.3.4.1.22"),
                new AlgorithmEntry("AESCBC256", "2.16.840.1.101.3.4.1.42"),
                new AlgorithmEntry("SHA256", "2.16.840.1.101.3.4.2.1"),
                new AlgorithmEntry("SHA-256", "2.16.840.1.101.3.4.2.1"),
                new AlgorithmEntry("SHA384", "2.16.840.1.101.3.4.2.2"),
                new AlgorithmEntry("SHA-384", "2.16.840.1.101.3.4.2.2"),
                new AlgorithmEntry("SHA512", "2.16.840.1.101.3.4.2.3"),
                new AlgorithmEntry("SHA-512", "2.16.840.1.101.3.4.2.3"),
                new AlgorithmEntry("SHA224", "2.16.840.1.101.3.4.2.4"),
                new AlgorithmEntry("SHA-224", "2.16.840.1.101.3.4.2.4")
            };
        }
    }
}
