/*
 * Builds outbound S/MIME messages from settings gathered through setters: the encryption algorithm
 * and key size, the hash algorithm, certificates, recipients, the compression order and the opaque
 * and detached flags. BuildMessage then wraps an input stream in layered compress, sign and
 * encrypt streams, and it keeps the MIME headers of the outermost layer as it goes. Set these
 * values before calling BuildMessage, because each layer is built with the values current at that
 * moment. When an enabled policy reader is set, EncodingStream copies each layer's headers and
 * bytes to that reader under a per-layer name.
 */
namespace QuadeRix {
    using System;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Cryptography;

    /// <summary>
    /// Most settings live in a shared ReadState: Text holds the content-encryption OID, Index its
    /// key length in bits, Label the hash name, Source the recipients, Owner the certificate passed
    /// to signing, Context the policy reader, HasValue the opaque flag and IsTruncated the last
    /// build's sign argument.
    /// </summary>
    internal sealed class SmimeMessageProcessor : ExpectSession {
        /// <summary>
        /// These are the names under which layer data goes to the policy reader; BuildMessage
        /// passes them, some as equal literals, to EncodingStream.
        /// </summary>
        public const string InputSuffix = ".input";
        public const string EncryptSuffix = ".encrypt";
        public const string CompressSuffix = ".compress";
        public const string SignSuffix = ".sign";
        private bool signContent;
        private bool compress;
        private bool signing;
        private bool includeCerts;
        private bool detached;
        private string headers;
        private CertificateRecord signingCertificate;
        /// <summary>
        /// BuildMessage creates this ListClearer; it is null before then, so GetContentBytes,
        /// GetSigningCertificate2 and SetHeaders need a build to have run first.
        /// </summary>
        private ListClearer output;
        private WorkbookReader.ReadState state;
        /// <summary>
        /// When true, compression wraps the plain content before signing; when false, it wraps the
        /// signed result. SetIsCompressed and HasValidHeader set and read it.
        /// </summary>
        internal bool compressBeforeSign;
        internal bool encryptOutput;
        /// <summary>
        /// The defaults are multipart/signed output, certificates included, HasValue true, no
        /// compression, detached off, an empty recipient list and an empty algorithm with key
        /// length 0.
        /// </summary>
        internal SmimeMessageProcessor(object owner)
          : base(owner) {
            this.state = new WorkbookReader.ReadState();
            this.signContent = false;
            this.compress = false;
            this.signing = true;
            this.encryptOutput = false;
            this.includeCerts = true;
            this.state.HasValue = true;
            this.detached = false;
            this.state.IsTruncated = false;
            this.compressBeforeSign = false;
            this.headers = "";
            this.state.Text = "";
            this.state.Index = 0;
            this.state.Label = "";
            this.state.Source = new ElementList();
            this.state.Owner = null;
            this.signingCertificate = null;
            this.output = null;
            this.state.Context = null;
        }
        /// <summary>
        /// Returns the data held by the ListClearer from the last build; after
        /// compress-before-sign, that is the compressed layer rather than the raw input.
        /// </summary>
        public byte[] GetContentBytes() {
            return (byte[])this.output.L();
        }
        public byte[] GetSigningCertificate2() {
            return (byte[])this.output.o();
        }
        public ElementList GetRecipients() {
            return (ElementList)this.state.Source;
        }
        public void SetRecipients(ElementList recipients) {
            this.state.Source = recipients;
        }
        public CertificateRecord GetCertificate() {
            return (CertificateRecord)this.state.Owner;
        }
        /// <summary>
        /// Returns the field set by SetSigningCertificate; BuildMessage and DecryptContent pass it
        /// to signing separately from state.Owner.
        /// </summary>
        public CertificateRecord GetAttachments() {
            return this.signingCertificate;
        }
        public void SetSigningCertificate(CertificateRecord certificate) {
            this.signingCertificate = certificate;
        }
        public void SetCertificate(CertificateRecord certificate) {
            this.state.Owner = certificate;
        }
        /// <summary>
        /// Converts the stored OID back to a name; for AES or RC2 the result joins the name, "CBC"
        /// and the key length, so a stored Index of 192 with the name "AES" produces a value built
        /// from "AES", "CBC" and 192.
        /// </summary>
        public string GetAlgorithm() {
            string str = (string)OidTable.OidToName((string)this.state.Text);
            if (!EncodingHelper.IsNullOrEmpty(str) && (EncodingHelper.EqualsIgnoreCaseText(str, "AES") || EncodingHelper.EqualsIgnoreCaseText(str, "RC2"))) {
                str = (string)Asn1BitString.JoinValues<object, object, object>(str, "CBC", (object)this.state.Index, 957, 989);
            }
            return str;
        }
        /// <summary>
        /// Trims the input and turns null into an empty string, then reads the key length from
        /// recognized names or OIDs: for example "RC2CBC40" gives 40 and "AESCBC256" gives 256;
        /// anything unrecognized gives 0.
        /// </summary>
        public void SetAlgorithm(string str) {
            str = EnumParser.TrimText<string>(str, 607, 598);
            this.state.Text = (string)EncodingHelper.NullToEmptyString(str);
            if (TextHelper2.Matches<string, string>(this.state.Text, "RC2CBC40", 736, 727)) {
                this.state.Index = 40;
            }
            else if (TextHelper2.Matches<string, string>(this.state.Text, "RC2CBC64", 663, 672)) {
                this.state.Index = 64;
            }
            else if (TextHelper2.Matches<string, string>(this.state.Text, "RC2CBC128", 345, 366) || TextHelper2.Matches<string, string>(this.state.Text, "1.2.840.113549.3.2", 594, 613)) {
                this.state.Index = 128;
            }
            else if (TextHelper2.Matches<string, string>(this.state.Text, "AESCBC128", 715, 764) || TextHelper2.Matches<string, string>(this.state.Text, "2.16.840.1.101.3.4.1.2", 546, 533)) {
                this.state.Index = 128;
            }
            else if (TextHelper2.Matches<string, string>(this.state.Text, "AESCBC192", 486, 465) || TextHelper2.Matches<string, string>(this.state.Text, "2.16.840.1.101.3.4.1.22", 271, 312)) {
                this.state.Index = 192;
            }
            else if (TextHelper2.Matches<string, string>(this.state.Text, "AESCBC256", 65, 118) || TextHelper2.Matches<string, string>(this.state.Text, "2.16.840.1.101.3.4.1.42", 929, 918)) {
                this.state.Index = 256;
            }
            else {
                this.state.Index = 0;
            }
            // From here on Text holds an OID; BuildMessage passes it with Index to
            // SmimeEnvelopingStream.
            object obj = OidTable.NameToOid(this.state.Text);
            this.state.Text = (string)obj;
            // If the table maps the text to the RC2 or AES-128 OID but no size matched above, the
            // key length defaults to 128.
            if ((this.state.Text.Equals("1.2.840.113549.3.2") || this.state.Text.Equals("2.16.840.1.101.3.4.1.2")) && this.state.Index == 0) {
                this.state.Index = 128;
            }
        }
        public bool GetSignContent() {
            return this.signContent;
        }
        public void SetSignContent(bool flag) {
            this.signContent = flag;
        }
        public void SetSigning(bool flag) {
            this.signing = flag;
        }
        public void SetIncludeCerts(bool flag) {
            this.includeCerts = flag;
        }
        /// <summary>
        /// Stored in HasValue and passed to both signing streams and to BuildSignedData in the
        /// position after includeCerts.
        /// </summary>
        public void SetOpaque(bool flag) {
            this.state.HasValue = flag;
        }
        public void SetDetached(bool flag) {
            this.detached = flag;
        }
        public string GetSigningCertificate() {
            return this.state.Label;
        }
        /// <summary>
        /// Only stored here, so an unknown name fails later, in GetHashAlgorithmId, when
        /// BuildMessage gets a hash id of 0 or when DecryptContent runs; GetSigningCertificate
        /// returns this same Label.
        /// </summary>
        public void SetHashAlgorithm(string s) {
            this.state.Label = s;
        }
        /// <summary>
        /// Forwards the four values to the ListClearer from the last build, so BuildMessage must
        /// run first.
        /// </summary>
        public void SetHeaders(string sIN, string sEXTERNALSIGNATUREHASHTYPENAME, string sEXTERNALSIGNATUREHASHVALUE, string sEXTERNALSIGNATURECERTIFICATEID) {
            this.output.QK(sIN, sEXTERNALSIGNATUREHASHTYPENAME, sEXTERNALSIGNATUREHASHVALUE, sEXTERNALSIGNATURECERTIFICATEID);
        }
        /// <summary>
        /// Returns the headers left by the last BuildMessage, which belong to the outermost layer.
        /// </summary>
        public string GetTimeoutValue() {
            return this.headers;
        }
        public bool HasValidHeader() {
            return this.compressBeforeSign;
        }
        public void SetIsCompressed(bool flag) {
            this.compressBeforeSign = flag;
        }
        public void SetPolicy(IReader reader) {
            this.state.Context = reader;
        }
        /// <summary>
        /// Decides whether BuildMessage inserts EncodingStream layers; a null reader or a disabled
        /// reader both mean no.
        /// </summary>
        public bool IsDeliveryMode() {
            return this.state.Context != null && this.state.Context.IsEnabled();
        }
        /// <summary>
        /// Builds the outbound stream as a chain of wrappers, where each layer reads from the one
        /// before it. The order is: optional compress-before-sign (when compressBeforeSign is set), then sign, then
        /// optional compress-after-sign (when compressBeforeSign is clear), then encrypt. Headers always hold the
        /// MIME headers of the outermost layer built so far, and each new layer takes the previous
        /// headers as its inner part.
        /// </summary>
        public StreamWrapper BuildMessage(StreamWrapper input, bool encrypt, bool compressData, bool sign, string name, bool encode, int hashAlgorithm) {
            // flag marks whether the current layer is base64 encoded; only the outermost layer is
            // encoded, so each layer clears it when another layer will wrap it.
            bool flag = encode;
            this.encryptOutput = encrypt;
            this.compress = compressData;
            object stream;
            this.state.IsTruncated = sign;
            // A hash id of 0 means the id comes from the stored name; ids 1 to 6 follow
            // GetHashAlgorithmId.
            if (sign && hashAlgorithm == 0) {
                hashAlgorithm = GetHashAlgorithmId(this.state.Label);
            }
            // Copies the raw input to the policy reader under ".input" before any other layer
            // reads it.
            if (this.IsDeliveryMode()) {
                input = new EncodingStream(input, this.state.Context, ".input", name);
            }
            // At the start the header text is just the caller's name, which the first wrapping
            // layer receives as its inner part.
            this.output = new ListClearer(input, name, hashAlgorithm);
            this.headers = name;
            stream = this.output;
            // When compressBeforeSign is set, compression runs before signing. The output is then replaced by a
            // ListClearer over the compressed stream, so the signer reads the compressed data and
            // GetContentBytes reflects it rather than the raw input.
            if (compressData && this.compressBeforeSign) {
                stream = new CompressingStream(stream as StreamWrapper, this.headers);
                // Encoding applies only when compression is the outermost layer; for example,
                // encode true with sign true gives "binary", because signing wraps this layer.
                flag = encode && !sign && !encrypt;
                this.headers = "Content-Type: application/pkcs7-mime; smime-type=compressed-data; name=\"smime.p7z\"\r\n";
                this.headers = PathAndCryptoSupport.JoinPaths<string, string>(this.headers, "Content-Disposition: attachment; filename=smime.p7z\r\n", 322, 357);
                this.headers = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(this.headers, "Content-Transfer-Encoding: ", (flag ? "base64" : "binary"), "\r\n\r\n", 'θ', 924);
                if (flag) {
                    stream = new Base64LineStream(stream as StreamWrapper);
                }
                if (this.IsDeliveryMode()) {
                    stream = new EncodingStream(stream as StreamWrapper, this.state.Context, CompressSuffix, this.headers);
                }
                this.output = new ListClearer(stream as StreamWrapper, this.headers, hashAlgorithm);
            }
            if (sign) {
                string s = GetHashAlgorithmName(hashAlgorithm);
                // Opaque signed data is base64 only when nothing wraps it: no encryption and no
                // later compression. For example, encode with compressData true and
                // compressBeforeSign false gives false.
                flag = encode && !encrypt && (!compressData || this.compressBeforeSign);
                if (this.signing) {
                    // The multipart/signed form puts this boundary and the hash name into
                    // Content-Type; hash id 4, for example, gives micalg=sha-256.
                    string boundary = this.GenerateBoundary();
                    stream = new SmimeSigningStream(this.output, boundary, this.signContent, this.includeCerts, this.state.HasValue, this.detached, hashAlgorithm, this.state.Owner, this.signingCertificate);
                    this.headers = "MIME-Version: 1.0\r\n";
                    string[] sArray = new string[6];
                    sArray[0] = this.headers;
                    sArray[1] = "Content-Type: multipart/signed; protocol=\"application/pkcs7-signature\"; micalg=";
                    sArray[2] = s;
                    sArray[3] = "; boundary=\"";
                    sArray[4] = boundary;
                    sArray[5] = "\"\r\n\r\n";
                    this.headers = MelmeTro.ScpportOps.DownloadFile.JoinStrings(sArray, 885, 842);
                }
                else {
                    // The opaque form puts the signature and content into one
                    // application/pkcs7-mime attachment; a transfer-encoding header and a
                    // Base64LineStream are added only when flag is set.
                    stream = new SmimeOpaqueSigningStream(this.output, this.includeCerts, this.state.HasValue, this.detached, hashAlgorithm, this.state.Owner, this.signingCertificate);
                    this.headers = "Mime-Version: 1.0\r\n";
                    this.headers = PathAndCryptoSupport.JoinPaths<string, string>(this.headers, "Content-Type: application/pkcs7-mime; smime-type=signed-data; name=\"smime.p7m\"\r\n", 589, 618);
                    if (flag) {
                        this.headers = PathAndCryptoSupport.JoinPaths<string, string>(this.headers, "Content-Transfer-Encoding: base64\r\n", 293, 258);
                    }
                    this.headers = PathAndCryptoSupport.JoinPaths<string, string>(this.headers, "Content-Disposition: attachment; filename=\"smime.p7m\"\r\n\r\n", 436, 403);
                    if (flag) {
                        stream = new Base64LineStream(stream as StreamWrapper);
                    }
                }
                if (this.IsDeliveryMode()) {
                    stream = new EncodingStream(stream as StreamWrapper, this.state.Context, SignSuffix, this.headers);
                }
            }
            // Compression after signing wraps the signed stream and receives the signed headers as
            // its inner part; it is encoded unless encryption follows.
            if (compressData && !this.compressBeforeSign) {
                stream = new CompressingStream(stream as StreamWrapper, this.headers);
                flag = encode && !encrypt;
                this.headers = "Content-Type: application/pkcs7-mime; smime-type=compressed-data; name=\"smime.p7z\"\r\n";
                this.headers = PathAndCryptoSupport.JoinPaths<string, string>(this.headers, "Content-Disposition: attachment; filename=smime.p7z\r\n", 589, 618);
                this.headers = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(this.headers, "Content-Transfer-Encoding: ", (flag ? "base64" : "binary"), "\r\n\r\n", 'ȡ', 517);
                if (flag) {
                    stream = new Base64LineStream(stream as StreamWrapper);
                }
                if (this.IsDeliveryMode()) {
                    stream = new EncodingStream(stream as StreamWrapper, this.state.Context, CompressSuffix, this.headers);
                }
            }
            // Encryption is always the last layer, so encode is used directly here. Each recipient
            // contributes its certificate bytes. An empty recipient list passes a count of zero to
            // SmimeEnvelopingStream.
            if (encrypt) {
                // Each recipient's certificate bytes fill one slot; with no recipients the array
                // is empty and the count passed on is 0.
                byte[][] recipients = new byte[this.state.Source.GetCount()][];
                for (int i = 0; i < this.state.Source.GetCount(); i++) {
                    recipients[i] = ((CertificateRecord)this.state.Source.GetAt(i)).GetCertBytes();
                }
                stream = new SmimeEnvelopingStream(stream as StreamWrapper, this.headers, recipients, this.state.Source.GetCount(), this.state.Text, this.state.Index);
                // Header text restarts here; the inner headers were already given to
                // SmimeEnvelopingStream.
                this.headers = "Mime-Version: 1.0\r\n";
                this.headers = PathAndCryptoSupport.JoinPaths<string, string>(this.headers, "Content-Type: application/pkcs7-mime; smime-type=enveloped-data; name=\"smime.p7m\"\r\n", 326, 353);
                if (encode) {
                    this.headers = PathAndCryptoSupport.JoinPaths<string, string>(this.headers, "Content-Transfer-Encoding: base64\r\n", 800, 775);
                }
                this.headers = PathAndCryptoSupport.JoinPaths<string, string>(this.headers, "Content-Disposition: attachment; filename=\"smime.p7m\"\r\n\r\n", 387, 420);
                if (encode) {
                    stream = new Base64LineStream(stream as StreamWrapper);
                }
                if (this.IsDeliveryMode()) {
                    stream = new EncodingStream(stream as StreamWrapper, this.state.Context, ".encrypt", this.headers);
                }
            }
            // With no layer options set, this returns the ListClearer over the input.
            return stream as StreamWrapper;
        }
        /// <summary>
        /// Hashes the given bytes with the algorithm named in Label, then builds signed data over
        /// that hash with the same certificate and flags the signing streams use. A
        /// CryptographicException is rethrown as a ConnectionException, and an unknown hash name
        /// leaves as the ConnectionException from GetHashAlgorithmId.
        /// </summary>
        public byte[] DecryptContent(byte[] array) {
            try {
                int num = GetHashAlgorithmId(this.state.Label);
                return SmimeSigningStream.BuildSignedData((byte[])Hasher.ComputeHashOf(GetHashAlgorithmName(num), array), this.state.Owner, num, this.includeCerts, this.state.HasValue, this.detached, this.signingCertificate) as byte[];
            }
            catch (System.Security.Cryptography.CryptographicException ex) {
                throw new ConnectionException((Exception)ex);
            }
        }
        /// <summary>
        /// Maps names or OIDs to ids: sha1 gives 1, md5 2, sha-224 3, sha-256 4, sha-384 5 and
        /// sha-512 6. Names pass through EncodeValue before matching, and sha-224 is compared in
        /// lower case. Anything else throws ConnectionException 194.
        /// </summary>
        private static int GetHashAlgorithmId(string s) {
            int num;
            if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(s, '\u011B', 256), "sha1", 397, 442) || TextHelper2.Matches<string, string>(s, "1.3.14.3.2.26", 860, 875)) {
                num = 1;
            }
            else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(s, '\u0019', 2), "md5", 406, 417) || TextHelper2.Matches<string, string>(s, "1.2.840.113549.2.5", 931, 916)) {
                num = 2;
            }
            else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(s, '\u01DA', 449), "sha-256", 340, 355) || TextHelper2.Matches<string, string>(s, "2.16.840.1.101.3.4.2.1", 603, 620)) {
                num = 4;
            }
            else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(s, '\u030C', 791), "sha-384", 733, 746) || TextHelper2.Matches<string, string>(s, "2.16.840.1.101.3.4.2.2", 404, 419)) {
                num = 5;
            }
            else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(s, '\u0256', 589), "sha-512", 42, 29) || TextHelper2.Matches<string, string>(s, "2.16.840.1.101.3.4.2.3", 135, 176)) {
                num = 6;
            }
            else if (s.ToLower().Equals("sha-224") || s.Equals("2.16.840.1.101.3.4.2.4")) {
                num = 3;
            }
            else {
                throw new ConnectionException(194, "Unrecognized hash algorithm.");
            }
            return num;
        }
        /// <summary>
        /// The inverse of GetHashAlgorithmId; an unknown id gives an empty string, which would then
        /// appear as an empty micalg.
        /// </summary>
        private static string GetHashAlgorithmName(int i) {
            string name = "";
            if (i == 1) {
                name = "sha1";
            }
            else if (i == 2) {
                name = "md5";
            }
            else if (i == 4) {
                name = "sha-256";
            }
            else if (i == 5) {
                name = "sha-384";
            }
            else if (i == 6) {
                name = "sha-512";
            }
            else if (i == 3) {
                name = "sha-224";
            }
            return name;
        }
        /// <summary>
        /// Hashes this object, encodes the result as minimal integer bytes and runs the codec in
        /// mode 1 with operation 2. A ConnectionException from the codec is swallowed and its
        /// current output used. The decoded text is appended to "boundary".
        /// </summary>
        private string GenerateBoundary() {
            object obj = EncodingHelper.EncodeIntMinimal(MelmeTro.help.mft.pg_RSBbreak_rst.ComputeHash<object>(this, 'ȭ', 574));
            MultiFormatCodec codec = new MultiFormatCodec(null, new object());
            codec.SetInputBytes(obj as byte[]);
            try {
                codec.SetMode(1);
                codec.RunOperation(2);
            }
            catch (ConnectionException) {
            }
            string s = PathAndCryptoSupport.JoinPaths<string, string>("boundary", EncodingHelper.DecodePlatformText(codec.GetOutputBytes()), 600, 639);
            return s;
        }
        /// <summary>
        /// Holds a worker thread, payload, retry count, error, elapsed ticks, context and step; no
        /// behaviour is defined here.
        /// </summary>
        internal sealed class WorkerState {
            internal System.Threading.Thread WorkerThread;
            internal object Payload;
            internal int Retries;
            internal MelmeTro.RSBException Error;
            internal long ElapsedTicks;
            internal ScriptContext Context;
            internal int Step;
            internal WorkerState() {
            }
        }
    }
    /// <summary>
    /// Passes reads through from the inner stream and copies every byte read to the reader's data
    /// file named by Title, after writing the header block once from the constructor.
    /// </summary>
    internal sealed class EncodingStream : StreamWrapper {
        private MelmeTro.help.mft.pg_multiprofile_rst.PageInfo info;
        public EncodingStream(StreamWrapper inner, IReader reader, string name, string headers) {
            this.info.Target = inner;
            this.info.Source = reader;
            if (name == null) {
                name = "";
            }
            this.info.Title = name;
            this.WriteHeaders(headers);
        }
        /// <summary>
        /// Reports the inner stream's count unchanged, since this layer adds no buffering.
        /// </summary>
        public override int GetAvailable() {
            return this.info.Target.GetAvailable();
        }
        public override int ReadByte() {
            int num = this.info.Target.ReadByte();
            // The end-of-stream value -1 is not copied, so the data file receives only real bytes.
            if (num != -1) {
                byte[] array = new byte[1];
                array[0] = (byte)(num & 255);
                this.WriteData(array, 0, 1);
            }
            return num;
        }
        public override int ReadBlock(byte[] array, int offset, int count) {
            // count becomes the number of bytes actually read; only a positive count is copied, so
            // zero-length and end reads write nothing.
            count = this.info.Target.ReadBlock(array, offset, count);
            if (count > 0) {
                this.WriteData(array, offset, count);
            }
            return count;
        }
        public override void Flush() {
            this.info.Target.Flush();
        }
        /// <summary>
        /// Does nothing when the reader is absent or disabled, or when the headers are null or
        /// empty. Otherwise the block is made to end with a blank line: text ending in one "\r\n"
        /// gets one more, and other text gets "\r\n\r\n". For example, "A: b" becomes "A:
        /// b\r\n\r\n".
        /// </summary>
        private void WriteHeaders(string str) {
            if (this.info.Source != null && this.info.Source.IsEnabled()) {
                if (str == null || EncodeStream.GetStringLength<string>(str, 169, 158) == 0) {
                    return;
                }
                if (!MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(str, "\r\n\r\n", 765, 'ˠ')) {
                    if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(str, "\r\n", 327, 'Ś')) {
                        str = PathAndCryptoSupport.JoinPaths<string, string>(str, "\r\n", 538, 573);
                    }
                    else {
                        str = PathAndCryptoSupport.JoinPaths<string, string>(str, "\r\n\r\n", 79, 104);
                    }
                }
                object obj = EncodingHelper.EncodeDefault(str);
                this.info.Source.WriteDataFile(this.info.Title, (byte[])obj, 0, ((byte[])obj).Length);
            }
        }
        /// <summary>
        /// Checks the reader's enabled state on every call, so a change takes effect on the next
        /// read.
        /// </summary>
        private void WriteData(byte[] array, int offset, int count) {
            if (this.info.Source != null && this.info.Source.IsEnabled()) {
                this.info.Source.WriteDataFile(this.info.Title, array, offset, count);
            }
        }

        /// <summary>
        /// Parses with the invariant culture, so "1.5" reads as 1.5 whatever the machine locale;
        /// text that is not a string becomes null, and double.Parse then throws.
        /// </summary>
        internal static double ComputeRatio<T0>(T0 text, int key1, int key2) where T0 : class
        {
            return double.Parse(text as string, System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Casts issuer and serial number to strings and returns the handle from a lookup by issuer
        /// and serial number in the given store.
        /// </summary>
        internal static nint FindIssuer<T0, T1>(nint store, T0 issuer, T1 serialNumber, int key, int check) where T0 : class where T1 : class { return nsoftware.Sys.Internal.Public.CertLib.FindCertIssuer(store, (string)(object)issuer, (string)(object)serialNumber); }
    }
}
