/*
 * Encrypts and decrypts parts of an XML document as XML Encryption markup, and signs canonicalized
 * SignedInfo. XmlEncryptor holds the options and runs encryption as two streaming passes. In the
 * first pass, EncryptedDataWriter2 wraps each listed element, or the whole document when none are
 * listed, in EncryptedData markup, and it queues EncryptedKey fragments that have their own target
 * XPath. In the second pass, EncryptedKeyInserter writes those queued fragments after the closing
 * node of each matching element and routes all its output through XmlEncryptor. Decryption first
 * collects EncryptedData and EncryptedKey texts, then hands them to XmlDecryptionHandler. The key,
 * the recipient certificate and the paired Temp/Tail lists are shared through XmlEncryptor's
 * fields.
 */
namespace QuadeRix {

    /// <summary>
    /// First encryption pass. Generate feeds the input XML through HandleNode node by node. Between
    /// the opening and closing nodes of a matched element, nodes go to the encryptor instead of
    /// being written out. BeginEncryptedData and EndEncryptedData write the surrounding
    /// EncryptedData markup.
    /// </summary>
    internal  sealed class EncryptedDataWriter2: 
        CryptoSettings {
        
        /// <summary>
        /// Certificate used to wrap the symmetric key. When it is null, the caller must supply the
        /// key bytes in state.Item.
        /// </summary>
        private CertificateRecord recipientCert;
        
        /// <summary>
        /// A single encryptor serves every encrypted section in turn: Encrypt starts a section,
        /// ParseIntValue2 feeds its text, and Finish ends it.
        /// </summary>
        private Encryptor encryptor = new Encryptor();
        
        /// <summary>
        /// state.Item holds the caller's symmetric key bytes. state.Output keeps one entry per
        /// element in KeyInfo: HandleNode calls P(Offset, 1) when an element's section closes, and
        /// FinishDocument throws for any index whose k value is still 0.
        /// </summary>
        private MelmeTro.help.mft.pg_RSBunset_rst.UnsetPageState state = new MelmeTro.help.mft.pg_RSBunset_rst.UnsetPageState { Output = new StringList() };

        /// <summary>
        /// Has no owner and a fresh context object; Generate supplies all settings afterwards.
        /// </summary>
        public EncryptedDataWriter2() : base(null, new object()) {
        }

        /// <summary>
        /// encryptedKeys and keyXPaths come back filled in pairs: BeginEncryptedData appends one
        /// key fragment to Header and its target XPath to Body at the same time, so entry i of each
        /// list belongs together for EncryptedKeyInserter.
        /// </summary>
        public void Generate(CryptoSettings settings, ElementList elements, ByteBuffer symmetricKey, CertificateRecord recipient, StringList encryptedKeys, StringList keyXPaths) {
            this.SetDefaultNamespace("Starting to generate EncryptedData content.");
            this.SetDefaultNamespace(this.FormatWithOneArg("Output file path: {0}.", this.GetSecondBuffer()));
            this.Inner = settings;
            this.KeyInfo = elements;
            this.state.Item = symmetricKey;
            this.recipientCert = recipient;
            this.Body = keyXPaths;
            this.Header = encryptedKeys;
            // Offset -1 means no matched element. IsFinal false means no encrypted section is
            // open. Length -1 means no depth chosen yet.
            this.Offset = -1;
            this.IsFinal = false;
            this.Length = -1;
            int count = this.KeyInfo.GetCount();
            this.state.Output.w();
            keyXPaths.w();
            encryptedKeys.w();
            this.state.Output.c(count);
            // Buffer collects the XPaths closed inside the current section. Output collects logged
            // XML. Both must start empty for each run.
            this.Buffer.Reset();
            this.Output.Reset();
            for (int index = 0; index < this.state.Output.S(); index++) {
                this.state.Output.P(index, 0);
            }
            // Joins every element's XPath text with commas, so records "/a/b" and "/c,/d" give
            // "/a/b,/c,/d". With no records, "/" is used, so the document root becomes the single
            // target.
            TextBuffer2 xPaths = new TextBuffer2();
            for (int index = 0; index < this.KeyInfo.GetCount(); index++) {
                XmlElementRecord element = (XmlElementRecord)this.KeyInfo.GetItem(index);
                if (xPaths.GetLength() > 0) {
                    xPaths.Append(",");
                }
                xPaths.Append(element.GetXPath());
            }
            if (this.KeyInfo.GetCount() == 0) {
                xPaths.Append("/");
            }
            this.ReadFile(xPaths.GetText());
            ((XmlStackWriter)this).SetMode(2);
            // ResetRange(0, 0) and ResetRange(100, 0) bracket the GetSignatureAlgorithm call that
            // drives this pass.
            this.ResetRange(0, 0);
            this.GetSignatureAlgorithm();
            this.ResetRange(100, 0);
            this.SetDefaultNamespace("EncryptedData content generated.");
            // Logging runs only after the pass, because Output is filled by WriteNodeText during
            // it.
            this.LogOutput();
        }

        /// <summary>
        /// Writes the XML collected in Output to the log and then empties it, so a later run does
        /// not repeat it.
        /// </summary>
        private void LogOutput() {
            this.SetCulture("EncryptedData XML:");
            this.SetCulture(this.Output.GetText());
            this.Output.Reset();
        }

        /// <summary>
        /// Returns the index of the first record whose comma-separated XPath list contains an exact
        /// ordinal match, or -1. Example: records "/x" and "/y,/z" with xPath "/z" give 1.
        /// </summary>
        private int FindElementIndex(string xPath) {
            for (int index = 0; index < this.KeyInfo.GetCount(); index++) {
                XmlElementRecord element = (XmlElementRecord)this.KeyInfo.GetItem(index);
                StringList paths = new StringList();
                this.CopyTokensUntilEnd(element.GetXPath(), ",", paths);
                for (int pathIndex = 0; pathIndex < paths.S(); pathIndex++) {
                    if (this.CompareOrdinal(paths.G(pathIndex), xPath) == 0) {
                        return index;
                    }
                }
            }
            return -1;
        }

        protected internal override void HandleNode(int nodeType, string text, string name, string localName, string ns) {
            // Advances by the ASCII byte length of each node's text; "<a>" advances by 3.
            this.AdvanceAndReset(EncodingHelper.EncodeAsciiText(text).Length, 0);
            object current = this.PeekElement();
            int elementIndex = -1;
            int depth = 0;
            string xPath = null;
            // Only nodes whose stack top is a StringPairMap with GetFlag true are checked against
            // the target XPaths. All other nodes are only passed through or captured.
            bool isElement = current is StringPairMap && ((StringPairMap)current).GetFlag();
            bool handled = false;
            bool captured = false;
            if (isElement) {
                xPath = this.GenerateKeyParameters();
                elementIndex = this.FindElementIndex(xPath);
            }
            if (elementIndex != -1) {
                XmlElementRecord element = (XmlElementRecord)this.KeyInfo.GetItem(elementIndex);
                depth = element.GetDepth();
            }
            // A flagged nodeType 1 opens a section. Offset keeps the record index, and Length
            // keeps the record's depth, which decides below whether the element's own tags are
            // encrypted. A flagged element matching no record opens with Offset -1 and Length 0.
            if (nodeType == 1 && isElement) {
                if (!this.IsFinal) {
                    this.IsFinal = true;
                    this.Offset = elementIndex;
                    this.Length = depth;
                    // At depth 1, the element's own opening node is written before
                    // BeginEncryptedData, so the EncryptedData markup sits inside the element.
                    // handled keeps it from being written a second time at the end of the method.
                    if (this.Length == 1) {
                        base.HandleNode(nodeType, text, name, localName, ns);
                        handled = true;
                    }
                    this.SetDefaultNamespace(this.FormatWithOneArg("Current XML element matches encrypted data, XML element: {0}.", xPath));
                    this.BeginEncryptedData();
                }
                else if (this.Offset != elementIndex) {
                    throw new ConnectionException(610, "Invalid encrypted data.");
                }
            }
            // Decides which nodes are encrypted. Depth 0 captures every node, including the
            // element's own tags. Depth 1 captures everything except flagged nodeType 1 and 2
            // nodes, so the element's tags stay in plain text. Any other depth captures nothing.
            if (this.IsFinal) {
                if (this.Length == 0) {
                    captured = true;
                }
                else if (this.Length == 1) {
                    captured = !isElement || (nodeType != 1 && nodeType != 2);
                }
                if (captured) {
                    this.EncryptText(text);
                }
            }
            // Every flagged closing node adds its XPath to Buffer. The section ends only when
            // IsElementComplete accepts the collected list.
            if (nodeType == 2 && isElement) {
                if (this.Buffer.GetLength() > 0) {
                    this.Buffer.Append(",");
                }
                this.Buffer.Append(xPath);
                if (this.IsElementComplete()) {
                    this.Buffer.Reset();
                    // Marks this record as done for the FinishDocument check. A section opened
                    // with Offset -1 has no entry to mark.
                    if (this.Offset != -1) {
                        this.state.Output.P(this.Offset, 1);
                    }
                    // At depth 1, the closing node is not captured, so EndEncryptedData writes its
                    // markup here, before base.HandleNode writes the element's closing tag below.
                    this.EndEncryptedData();
                    this.SetDefaultNamespace(this.FormatWithOneArg("XML element \"{0}\" encrypted data generated.", xPath));
                    this.Offset = -1;
                    this.IsFinal = false;
                }
            }
            // Nodes that were neither encrypted nor already written pass through unchanged.
            if (!(captured || handled)) {
                base.HandleNode(nodeType, text, name, localName, ns);
            }
        }

        /// <summary>
        /// Maps the algorithm name to a key size in bits, then to bytes. Example: an Aes192 match
        /// gives 192 / 8 = 24; TripleDes or Aes128 give 16, Des gives 8, and any other name gives
        /// 32. The byte count is written into buffer with AppendInt, and buffer's bytes go to
        /// key.n.
        /// </summary>
        private void GenerateSymmetricKey(string algorithm, ByteBuffer key) {
            int keySize = 0;
            if (this.ContainsText(algorithm, TripleDesName) || this.ContainsText(algorithm, Aes128Name)) {
                keySize = 128;
            }
            else if (this.ContainsText(algorithm, DesName)) {
                keySize = 64;
            }
            else if (this.ContainsText(algorithm, Aes192Name)) {
                keySize = 192;
            }
            else {
                keySize = 256;
            }
            keySize /= 8;
            TextBuffer2 buffer = new TextBuffer2();
            key.y();
            CryptoHelpers.AppendInt(buffer, keySize);
            key.n(buffer.ToArray(), buffer.GetLength());
        }

        /// <summary>
        /// Writes the EncryptedData opening markup and starts the encryptor. When a recipient
        /// certificate is set, it also builds an EncryptedKey that wraps the symmetric key.
        /// </summary>
        private void BeginEncryptedData() {
            XmlElementRecord record = null;
            // When Inner is the XmlEncryptor, this empties its encryptedKeyXPath. GetDescription
            // reads that field back further down.
            this.Inner.SetOutputName("");
            if (this.Offset != -1) {
                record = (XmlElementRecord)this.KeyInfo.GetItem(this.Offset);
            }
            string algorithm = this.Inner.GetKeyName();
            TextBuffer2 keyXml = new TextBuffer2();
            this.Info.Reset();
            // The record's element value becomes the EncryptedData Id, and its data becomes
            // MimeType. With no record (Offset -1), Id is set to "".
            if (this.Offset == -1) {
                this.Info.Id.Set("");
            }
            else {
                this.Info.Id.Set(record.GetElementValue());
                this.Info.MimeType.Set(record.GetData());
            }
            ByteBuffer symmetricKey = null;
            ByteBuffer generatedKey = new ByteBuffer();
            // The caller's key is used whenever state.Item.r() is positive. A key is generated
            // only when there is no caller key and a recipient certificate is present.
            if (this.state.Item.r() > 0) {
                symmetricKey = this.state.Item;
            }
            else if (this.recipientCert != null) {
                this.SetDefaultNamespace("SymmetricKey is empty, generating SymmetricKey using random bytes.");
                this.GenerateSymmetricKey(algorithm, generatedKey);
                symmetricKey = generatedKey;
            }
            if (this.recipientCert != null) {
                this.SetDefaultNamespace("Starting to encrypt SymmetricKey using RecipientCert.");
                this.SetDefaultNamespace(this.FormatWithOneArg("Algorithm: RSA. Using OAEP: ", this.Inner.IsEnabled() ? "True" : "False"));
                TextBuffer2 cipherValue = new TextBuffer2();
                // The symmetric key bytes go through RsaCryptoProcessor, set up with the recipient
                // certificate and the OAEP choice. Its output buffer is turned into text with
                // ProcessBytes and DecodePlatformText and becomes the EncryptedKey CipherValue.
                RsaCryptoProcessor rsa = new RsaCryptoProcessor(null, new object());
                rsa.SetRecipientCertificate(this.recipientCert);
                rsa.SetUseOaep(this.Inner.IsEnabled());
                rsa.SetData(symmetricKey.o());
                rsa.Decrypt();
                ByteBuffer encrypted = new ByteBuffer();
                encrypted.j(rsa.GetOutputBuffer());
                cipherValue.Set(EncodingHelper.DecodePlatformText(EncodingHelper.ProcessBytes(encrypted.o(), false)));
                this.SetDefaultNamespace("SymmetricKey encrypted.");
                this.SetCulture(this.FormatWithOneArg("Cipher value: ", cipherValue.GetText()));
                EncryptedDataWriter encryptedKey = new EncryptedDataWriter();
                encryptedKey.IsEncryptedKey = true;
                if (((SessionBase)this).AddSignedElementId(this.Inner.GetDefaultName()) > 0) {
                    encryptedKey.KeyInfo.KeyName.Set(this.Inner.GetDefaultName());
                }
                // The DataReference to this EncryptedData's Id is added only for a matched record
                // whose element value gives a positive AddSignedElementId result.
                if (this.Offset != -1 && ((SessionBase)this).AddSignedElementId(record.GetElementValue()) > 0) {
                    encryptedKey.DataReferences.q(record.GetElementValue());
                }
                // The key-wrapping URI follows the same OAEP flag that was given to the RSA
                // processor, so the markup names the padding actually used.
                encryptedKey.EncryptionAlgorithm.Set(this.Inner.IsEnabled() ? RsaOaepMgf1pUri : RsaPkcs1Uri);
                encryptedKey.CipherValue.Set(cipherValue.GetText());
                encryptedKey.WriteTo(keyXml);
                this.SetDefaultNamespace("EncryptedKey element generated.");
                this.SetCulture(this.FormatWithOneArg("EncryptedKey element: ", keyXml.GetText()));
                // A zero AddSignedElementId result for the description embeds the EncryptedKey
                // inside this EncryptedData's KeyInfo. Otherwise the key fragment and its XPath
                // are queued in Header and Body for EncryptedKeyInserter.
                if (((SessionBase)this).AddSignedElementId(this.Inner.GetDescription()) == 0) {
                    this.Info.KeyInfo.Suffix.Set(keyXml.GetText());
                }
                else {
                    this.Header.q(keyXml.GetText());
                    this.Body.q(this.Inner.GetDescription());
                }
            }
            else {
                // Without a certificate, the key must come from the caller; an empty state.Item
                // throws 612. Only a KeyName is then written into KeyInfo.
                if (this.state.Item.r() == 0) {
                    throw new ConnectionException(612, "SymmetricKey or RecipientCert must be set.");
                }
                symmetricKey = this.state.Item;
                if (((SessionBase)this).AddSignedElementId(this.Inner.GetDefaultName()) > 0) {
                    this.Info.KeyInfo.KeyName.Set(this.Inner.GetDefaultName());
                }
            }
            this.AppendCipherUri(algorithm, this.Info.EncryptionAlgorithm);
            // The Type URI depends on Length, so depth 0 and depth 1 sections are labelled
            // differently.
            this.AppendElementUriForKind(this.Length, this.Info.Type);
            this.Info.IsEncryptedKey = false;
            TextBuffer2 startXml = new TextBuffer2();
            this.Info.ReadTemporaryText(startXml);
            // The opening markup is written before Encrypt starts, so the cipher content comes
            // after it.
            this.WriteNodeText(0, startXml.GetText());
            this.encryptor.Encrypt(this, symmetricKey, algorithm);
        }

        /// <summary>
        /// Feeds each captured node's text to the running encryptor.
        /// </summary>
        private void EncryptText(string text) {
            this.encryptor.ParseIntValue2(text);
        }

        private void EndEncryptedData() {
            TextBuffer2 endXml = new TextBuffer2();
            // Finish runs before WriteEnd, so the encryptor's finishing step comes before the
            // closing markup is written.
            this.encryptor.Finish();
            this.Info.WriteEnd(endXml);
            this.WriteNodeText(0, endXml.GetText());
        }

        /// <summary>
        /// Returns true when the XPaths closed so far cover the current record. A Buffer for which
        /// dn("/") is true, or a section with Offset -1, always counts as complete. Otherwise both
        /// lists must have the same length and every record path must be matched. Example: record
        /// "/a,/b" gives false after "/a" alone and true after "/a,/b".
        /// </summary>
        private bool IsElementComplete() {
            if (this.Buffer.dn("/") || this.Offset == -1) {
                return true;
            }
            StringList closedPaths = new StringList();
            StringList elementPaths = new StringList();
            StringList matched = new StringList();
            XmlElementRecord element = (XmlElementRecord)this.KeyInfo.GetItem(this.Offset);
            this.CopyTokensUntilEnd(this.Buffer.GetText(), ",", closedPaths);
            this.CopyTokensUntilEnd(element.GetXPath(), ",", elementPaths);
            if (elementPaths.S() != closedPaths.S()) {
                return false;
            }
            matched.c(elementPaths.S());
            for (int index = 0; index < matched.S(); index++) {
                matched.P(index, 0);
            }
            for (int index = 0; index < closedPaths.S(); index++) {
                int position = elementPaths.b(closedPaths.G(index));
                if (position != -1) {
                    matched.P(position, 1);
                }
            }
            for (int index = 0; index < matched.S(); index++) {
                if (matched.k(index) == 0) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Refuses to finish when any record never closed a section. It throws 610 with the first
        /// missing XPath, before base.FinishDocument runs.
        /// </summary>
        protected internal override void FinishDocument() {
            for (int index = 0; index < this.state.Output.S(); index++) {
                if (this.state.Output.k(index) == 0) {
                    XmlElementRecord element = (XmlElementRecord)this.KeyInfo.GetItem(index);
                    throw new ConnectionException(610,
                                                  this.FormatWithOneArg("Failed to encrypt data: Cannot find XMLElement: \"{0}\".", element.GetXPath()));
                }
            }
            base.FinishDocument();
        }

        /// <summary>
        /// At log level 3, written text is also kept in Output for LogOutput. It is always passed
        /// on to the base writer.
        /// </summary>
        protected internal override void WriteNodeText(int kind, string text) {
            if (this.GetTarget() != null && this.GetTarget().GetLogLevel() == 3) {
                this.Output.Append(text);
            }
            base.WriteNodeText(kind, text);
        }
    }

    /// <summary>
    /// Second encryption pass. It replays the XML and, after the closing node of each target
    /// element, writes the queued EncryptedKey fragment. Its writes are redirected to the settings
    /// object passed to Generate.
    /// </summary>
    internal  sealed class EncryptedKeyInserter: 
        XmlStackWriter {
        
        private StringList encryptedKeys;
        
        private TextBuffer2 output = new TextBuffer2();
        
        /// <summary>
        /// holder.Client is the settings object from Generate. WriteNodeText and FinishDocument
        /// forward to it.
        /// </summary>
        private MelmeTro.AppOps.SendEmail.ClientHolder holder = new MelmeTro.AppOps.SendEmail.ClientHolder();

        public EncryptedKeyInserter() : base(null, new object()) {
        }

        /// <summary>
        /// keys and xPaths are the paired lists filled by EncryptedDataWriter2: keys[i] goes after
        /// the element at xPaths[i]. The XPaths are comma-joined the same way as in the first pass,
        /// for ReadFile.
        /// </summary>
        public void Generate(CryptoSettings settings, StringList keys, StringList xPaths) {
            this.holder.Client = settings;
            this.encryptedKeys = keys;
            this.pathSegments = xPaths;
            TextBuffer2 joined = new TextBuffer2();
            for (int index = 0; index < this.pathSegments.S(); index++) {
                if (joined.GetLength() > 0) {
                    joined.Append(",");
                }
                joined.Append(this.pathSegments.G(index));
            }
            this.ReadFile(joined.GetText());
            this.SetMode(2);
            this.output.Reset();
            this.SetDefaultNamespace(this.FormatWithOneArg("Starting to insert EncryptedKeys. XPaths: {0}.", joined.GetText()));
            this.ResetRange(0, 0);
            this.GetSignatureAlgorithm();
            this.ResetRange(100, 0);
            this.SetDefaultNamespace("EncryptedData generated.");
            this.LogOutput();
        }

        private void LogOutput() {
            this.SetCulture("Encrypted XML with encrypted keys:");
            this.SetCulture(this.output.GetText());
            this.output.Reset();
        }

        /// <summary>
        /// The node is written through base.HandleNode before the key fragment, so the fragment
        /// follows the closing node rather than preceding it.
        /// </summary>
        protected internal override void HandleNode(int nodeType, string text, string name, string localName, string ns) {
            this.AdvanceAndReset(EncodingHelper.EncodeAsciiText(text).Length, 0);
            base.HandleNode(nodeType, text, name, localName, ns);
            // When "/" is one of the target paths, fragments are inserted only on a nodeType 2
            // node while GetFirstBuffer() returns 1. That branch uses the fragment paired with
            // "/".
            if (this.pathSegments.b("/") != -1) {
                if (nodeType == 2 && this.GetFirstBuffer() == 1) {
                    string keyXml = this.encryptedKeys.G(this.pathSegments.b("/"));
                    this.SetDefaultNamespace(this.FormatWithOneArg("Inserting EncryptedKey at XPath \"/\", content: {0}.", keyXml));
                    this.WriteNodeText(0, keyXml);
                }
            }
            else if (nodeType == 2) {
                // For other paths, each flagged closing node looks up its own XPath from
                // GenerateKeyParameters in pathSegments to pick the paired fragment.
                object current = this.PeekElement();
                if ((current as StringPairMap).GetFlag()) {
                    string keyXml = this.encryptedKeys.G(this.pathSegments.b(this.GenerateKeyParameters()));
                    this.SetDefaultNamespace(this.FormatWithTwoArgs("Inserting EncryptedKey at XPath \"{0}\", content: {1}.", this.GenerateKeyParameters(), keyXml));
                    this.WriteNodeText(0, keyXml);
                }
            }
        }

        /// <summary>
        /// Finishes this writer first, then the settings object that receives its output.
        /// </summary>
        protected internal override void FinishDocument() {
            base.FinishDocument();
            this.holder.Client.FinishDocument();
        }

        /// <summary>
        /// Unlike EncryptedDataWriter2, nothing goes to the base writer; all output goes to
        /// holder.Client. At log level 3 it is also kept for LogOutput.
        /// </summary>
        protected internal override void WriteNodeText(int kind, string text) {
            if (this.GetTarget() != null && this.GetTarget().GetLogLevel() == 3) {
                this.output.Append(text);
            }
            this.holder.Client.WriteNodeText(kind, text);
        }
    }

    /// <summary>
    /// Entry point holding the encryption and decryption options. IsBuffering encrypts and
    /// GetCharCount decrypts. Both work on the input loaded by LoadInput, and both hand the result
    /// to CloseConnection even when a step throws.
    /// </summary>
    internal  sealed class XmlEncryptor: 
        CryptoSettings, 
        IExtendedWriter, 
        IBaseWriter2 {
        internal sealed class EncryptionState {
            internal int index;
            internal XmlNode primary, secondary, tertiary;
        }
        
        private StringList encryptedKeys;
        
        private TextBuffer2 encryptedKeyXPath;
        
        private CertificateRecord recipientCert;
        
        /// <summary>
        /// The handler fields double as storage. OnRequest holds the symmetric key bytes and
        /// OnResponse the key name. OnProgress holds the target element records, OnError is
        /// returned by GetEncryptedKeys, and OnComplete holds the parsed EncryptedKey writers.
        /// </summary>
        private MailClientWrapper.HandlerSet handlers;

        /// <summary>
        /// Log, result and progress callbacks are forwarded only when the owner implements
        /// IExtendedWriter. A ConnectionException thrown by ResetParser during construction is
        /// caught and dropped.
        /// </summary>
        public XmlEncryptor(object owner, object context):base(owner, context) {
            this.handlers = new MailClientWrapper.HandlerSet();
            this.Input = new StringList();
            this.encryptedKeys = new StringList();
            this.handlers.OnRequest = new ByteBuffer();
            this.handlers.OnResponse = new TextBuffer2();
            this.encryptedKeyXPath = new TextBuffer2();
            this.Tail = new StringList();
            this.Temp = new StringList();
            this.Pending = new TextBuffer2();
            this.Data = new TextBuffer2();
            this.handlers.OnError = new ElementList();
            this.handlers.OnProgress = new ElementList();
            this.Certificate = new ElementList();
            this.handlers.OnComplete = new ElementList();
            this.handlers.OnState = null;
            if (owner is IExtendedWriter) {
                this.handlers.OnState = (IExtendedWriter)owner;
            }
            try {
                this.Flag = false;
                this.Done = false;
                this.ResetParser();
            }
            catch (ConnectionException) {
            }
        }

        /// <summary>
        /// Forwards to the owner when one was captured; otherwise the call has no effect.
        /// </summary>
        public override void OnResult(int code, string message) {
            if (this.handlers.OnState != null) {
                this.handlers.OnState.OnResult(code, message);
            }
        }

        public override void SetKeyParameters(string name, int level, string value) {
            if (this.handlers.OnState != null) {
                this.handlers.OnState.SetKeyParameters(name, level, value);
            }
        }

        public override void WriteLogMessage(string message) {
            if (this.handlers.OnState != null) {
                this.handlers.OnState.WriteLogMessage(message);
            }
        }

        public override void ReportProgress(long position, int start, int end, bool[] cancel) {
            if (this.handlers.OnState != null) {
                this.handlers.OnState.ReportProgress(position, start, end, cancel);
            }
        }

        public CertificateRecord GetSignatureAlgorithm() {
            return this.recipientCert;
        }

        public void SetKey(CertificateRecord certificate) {
            this.recipientCert = certificate;
        }

        public CertificateRecord GetSigningCertificate() {
            // The signing certificate is kept in Context2, the same field SetSymmetricKey writes,
            // and ResetParser sets it to null.
            object certificate = this.Context2;
            return (CertificateRecord)certificate;
        }

        public void SetSymmetricKey(CertificateRecord certificate) {
            this.Context2 = certificate;
        }

        public ElementList GetEncryptedKeys() {
            return this.handlers.OnError;
        }

        public byte[] IsOpen() {
            return this.handlers.OnRequest.o();
        }

        public ElementList GetSyncObject() {
            return this.handlers.OnProgress;
        }

        public void SetKeyBytes(byte[] key) {
            this.handlers.OnRequest.j(key);
        }

        public override string GetKeyName() {
            return this.Data.GetText();
        }

        public override void SetAlgorithmUri(string algorithm) {
            this.Data.Set(algorithm);
        }

        public override void SetPadding(bool useOaep) {
            this.Flag = useOaep;
        }

        public override bool IsEnabled() {
            return this.Flag;
        }

        public override void SetDigestMethod(string keyName) {
            this.handlers.OnResponse.Set(keyName);
        }

        public override string GetDefaultName() {
            return this.handlers.OnResponse.GetText();
        }

        public override void SetOutputName(string xPath) {
            this.encryptedKeyXPath.Set(xPath);
        }

        public override string GetDescription() {
            return this.encryptedKeyXPath.GetText();
        }

        /// <summary>
        /// Encrypts the loaded input. GenerateEncryptedData must run before InsertEncryptedKeys,
        /// because the second pass reads the Temp and Tail lists the first pass fills. The finally
        /// block passes Pending to CloseConnection and clears it even on failure.
        /// </summary>
        public void IsBuffering() {
            this.AppendXPath("Starting to encrypt XML.");
            this.LoadInput();
            try {
                this.ReadTemporaryText(this.Pending);
                this.ResetRangeWide(0, 100, 0, 0);
                this.GenerateEncryptedData();
                this.InsertEncryptedKeys();
                this.ResetRangeWide(0, 100, 100, 0);
            }
            finally {
                this.AppendXPath("Finished encrypting XML.");
                this.CloseConnection(this.Pending.GetText());
                this.Pending.Reset();
            }
        }

        /// <summary>
        /// Decrypts the loaded input. When a target or a progress event supplies it, the input is
        /// first copied into the element buffer. The element buffer is passed to CloseConnection
        /// and then cleared, even on failure.
        /// </summary>
        public void GetCharCount() {
            this.AppendXPath("Starting to decrypt XML.");
            this.LoadInput();
            try {
                if (this.inputTarget != null || this.ReadFromProgressEvent) {
                    TextBuffer2 input = new TextBuffer2();
                    this.ReadTemporaryText(input);
                    this.SetElementBuffer(input.GetText());
                }
                this.ResetRangeWide(0, 100, 0, 0);
                this.ParseEncryptedElements();
                this.DecryptElements();
                this.ResetRangeWide(0, 100, 100, 0);
            }
            finally {
                this.AppendXPath("Finished decrypting XML.");
                this.CloseConnection(base.GetElementText());
                this.SetElementBuffer("");
            }
        }

        /// <summary>
        /// Recreates any field that is still null, then clears every list and buffer. It resets the
        /// algorithm to TripleDesName and drops the certificate in Context2. Options such as the
        /// OAEP flag are not changed here.
        /// </summary>
        public override void ResetParser() {
            base.ResetParser();
            if (this.encryptedKeys == null) {
                this.encryptedKeys = new StringList();
            }
            if (this.Input == null) {
                this.Input = new StringList();
            }
            if (this.handlers.OnError == null) {
                this.handlers.OnError = new ElementList();
            }
            if (this.handlers.OnProgress == null) {
                this.handlers.OnProgress = new ElementList();
            }
            if (this.Certificate == null) {
                this.Certificate = new ElementList();
            }
            if (this.handlers.OnComplete == null) {
                this.handlers.OnComplete = new ElementList();
            }
            if (this.handlers.OnRequest == null) {
                this.handlers.OnRequest = new ByteBuffer();
            }
            if (this.handlers.OnResponse == null) {
                this.handlers.OnResponse = new TextBuffer2();
            }
            if (this.Tail == null) {
                this.Tail = new StringList();
            }
            if (this.Temp == null) {
                this.Temp = new StringList();
            }
            if (this.encryptedKeyXPath == null) {
                this.encryptedKeyXPath = new TextBuffer2();
            }
            if (this.Pending == null) {
                this.Pending = new TextBuffer2();
            }
            if (this.Data == null) {
                this.Data = new TextBuffer2();
            }
            this.Context2 = null;
            this.Data.Set(TripleDesName);
            this.encryptedKeys.w();
            this.Input.w();
            this.Tail.w();
            this.Temp.w();
            ListClearer.ClearList<System.Collections.ArrayList>(this.handlers.OnError, '\u0088', '\u00DB');
            ListClearer.ClearList<System.Collections.ArrayList>(this.handlers.OnProgress, '\u0200', '\u0253');
            ListClearer.ClearList<System.Collections.ArrayList>(this.Certificate, '\u0193', '\u01C0');
            ListClearer.ClearList<System.Collections.ArrayList>(this.handlers.OnComplete, '\u0017', 'D');
            this.handlers.OnRequest.y();
            this.handlers.OnResponse.Reset();
            this.encryptedKeyXPath.Reset();
            this.Pending.Reset();
            ((XmlStackWriter)this).SetMode(2);
        }

        /// <summary>
        /// Collects EncryptedData texts into Input and EncryptedKey texts into encryptedKeys. Each
        /// text is then parsed into its own EncryptedDataWriter: the data entries go to
        /// Certificate, and the keys go to OnComplete with Populate's flag set to true.
        /// </summary>
        private void ParseEncryptedElements() {
            EncryptedElementFinder finder = new EncryptedElementFinder();
            ((XmlCryptoAlgorithms)this).NotifyLevel(5);
            this.NotifyCode(20);
            ((XmlCryptoAlgorithms)finder).SetTarget(this.GetTarget());
            finder.CopyFrom(this);
            finder.FindEncryptedElements(this.Input, this.encryptedKeys);
            // A document with no EncryptedData cannot be decrypted and throws 609, even if
            // EncryptedKey elements were found.
            if (this.Input.S() == 0) {
                throw new ConnectionException(XmlCryptoAlgorithms.StatusCode609, "Required element \"<EncryptedData>\" is missing.");
            }
            ListClearer.ClearList<System.Collections.ArrayList>(this.Certificate, 'u', '&');
            ListClearer.ClearList<System.Collections.ArrayList>(this.handlers.OnComplete, '\u0379', '\u032A');
            ((XmlCryptoAlgorithms)this).NotifyLevel(25);
            this.NotifyCode(40);
            for (int index = 0; index < this.Input.S(); index++) {
                EncryptedDataWriter data = new EncryptedDataWriter();
                SessionHandler.CollectState<System.Collections.ArrayList, object>(this.Certificate, data, 199, 162);
                EncryptedDataWriter added = (EncryptedDataWriter)this.Certificate.GetItem(this.Certificate.GetCount() - 1);
                // Spreads the data entries over a range of 15. With 4 entries, index 1 runs from
                // 15 * 1 / 4 = 3 to 15 * 2 / 4 = 7.
                int start = (15 * index) / this.Input.S();
                int end = (15 * (index + 1)) / this.Input.S();
                this.ResetRange(start, 0);
                added.Populate(this.Input.G(index), false);
                this.ResetRange(end, 0);
            }
            ((XmlCryptoAlgorithms)this).NotifyLevel(45);
            this.NotifyCode(55);
            for (int index = 0; index < this.encryptedKeys.S(); index++) {
                EncryptedDataWriter key = new EncryptedDataWriter();
                SessionHandler.CollectState<System.Collections.ArrayList, object>(this.handlers.OnComplete, key, 317, 344);
                EncryptedDataWriter added = (EncryptedDataWriter)this.handlers.OnComplete.GetItem(this.handlers.OnComplete.GetCount() - 1);
                // The key entries use a range of 10 in the same way. With 3 keys, index 2 runs
                // from 6 to 10.
                int start = (10 * index) / this.encryptedKeys.S();
                int end = (10 * (index + 1)) / this.encryptedKeys.S();
                this.ResetRange(start, 0);
                added.Populate(this.encryptedKeys.G(index), true);
                this.ResetRange(end, 0);
            }
        }

        /// <summary>
        /// First encryption pass over Pending within range 5 to 70. It passes this object as the
        /// settings, together with the target records, the key bytes and the certificate. Temp and
        /// Tail receive the queued key fragments and their XPaths.
        /// </summary>
        private void GenerateEncryptedData() {
            EncryptedDataWriter2 writer = new EncryptedDataWriter2();
            this.SetRangeStart(5);
            this.SetRangeEnd(70);
            ((XmlCryptoAlgorithms)writer).SetTarget(this.GetTarget());
            writer.CopyFrom(this);
            writer.SetSecondBuffer(this.Pending.GetText());
            writer.Generate(this, this.handlers.OnProgress, this.handlers.OnRequest, this.recipientCert, this.Temp, this.Tail);
        }

        /// <summary>
        /// Second pass within range 75 to 95. It reuses Pending and the Temp/Tail pairs, and this
        /// object receives its output.
        /// </summary>
        private void InsertEncryptedKeys() {
            EncryptedKeyInserter inserter = new EncryptedKeyInserter();
            this.SetRangeStart(75);
            this.SetRangeEnd(95);
            this.SetIsInitialized(true);
            ((XmlCryptoAlgorithms)inserter).SetTarget(this.GetTarget());
            inserter.SetFirstBuffer(this.Pending.GetText());
            inserter.Generate(this, this.Temp, this.Tail);
        }

        /// <summary>
        /// Hands the parsed EncryptedData writers, the EncryptedKey writers, the key bytes and the
        /// certificate in Context2 to XmlDecryptionHandler.
        /// </summary>
        private void DecryptElements() {
            XmlDecryptionHandler handler = new XmlDecryptionHandler();
            ((XmlCryptoAlgorithms)this).NotifyLevel(60);
            this.NotifyCode(95);
            this.SetIsInitialized(true);
            ((XmlCryptoAlgorithms)handler).SetTarget(this.GetTarget());
            handler.CopyFrom(this);
            handler.Begin(this, this.Certificate, this.handlers.OnComplete, this.handlers.OnRequest, this.Context2);
        }

        /// <summary>
        /// Handles the KeyName, UseOAEP and EncryptedKeyXPath options. When option.IsValueRequest() is true the
        /// current value is returned. Otherwise the value is stored and an empty string is
        /// returned. Any other option goes to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet option) {
            System.IComparable<string> result;
            if (option.Is("KeyName")) {
                if (option.IsValueRequest()) {
                    result = this.GetDefaultName();
                    return result as string;
                }
                this.SetDigestMethod(option.AsString());
            }
            else if (option.Is("UseOAEP")) {
                if (option.IsValueRequest()) {
                    // The OAEP flag is returned as text via ToStringOf; the setter branch below
                    // reads it back with AsBool.
                    result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.IsEnabled(), 411, 406);
                    return result as string;
                }
                this.SetPadding(option.AsBool());
            }
            else if (option.Is("EncryptedKeyXPath")) {
                if (option.IsValueRequest()) {
                    result = this.encryptedKeyXPath.GetText();
                    return result as string;
                }
                this.encryptedKeyXPath.Set(option.AsString());
            }
            else {
                result = base.ApplyConfigProperty(option);
                return result as string;
            }
            result = "";
            return result as string;
        }
    }

    /// <summary>
    /// One target element. Its XPath may be a comma-separated list of paths that together make up
    /// the element. Depth 0 encrypts the whole element and depth 1 only its content. The element
    /// value becomes the EncryptedData Id and DataReference, and the data becomes its MimeType.
    /// </summary>
    internal  sealed class XmlElementRecord: 
        System.ICloneable {
        
        private int depth;
        
        private TextBuffer2 xPath;
        
        private TextBuffer2 elementValue;
        
        private BusMessageBase.ConnectionHolder dataHolder;

        public XmlElementRecord(string elementValue, string xPath, int depth) {
            this.dataHolder = new BusMessageBase.ConnectionHolder();
            this.xPath = new TextBuffer2();
            this.elementValue = new TextBuffer2();
            this.dataHolder.d = new TextBuffer2();
            this.depth = depth;
            this.xPath.Set(xPath);
            this.elementValue.Set(elementValue);
        }

        public XmlElementRecord(string elementValue, string xPath, int depth, string data) {
            this.dataHolder = new BusMessageBase.ConnectionHolder();
            this.xPath = new TextBuffer2();
            this.elementValue = new TextBuffer2();
            this.dataHolder.d = new TextBuffer2();
            this.depth = depth;
            this.xPath.Set(xPath);
            this.elementValue.Set(elementValue);
            this.dataHolder.d.Set(data);
        }

        /// <summary>
        /// A blank record targets the root: XPath "/", depth 0, empty value and data.
        /// </summary>
        public XmlElementRecord() {
            this.dataHolder = new BusMessageBase.ConnectionHolder();
            this.xPath = new TextBuffer2();
            this.elementValue = new TextBuffer2();
            this.dataHolder.d = new TextBuffer2();
            this.Reset();
        }

        public void Reset() {
            this.depth = 0;
            this.xPath.Set("/");
            this.elementValue.Reset();
            this.dataHolder.d.Reset();
        }

        public int GetDepth() {
            return this.depth;
        }

        public string GetXPath() {
            return this.xPath.GetText();
        }

        public void SetDepth(int value) {
            this.depth = value;
        }

        public void SetXPath(string value) {
            this.xPath.Set(value);
        }

        public string GetElementValue() {
            return this.elementValue.GetText();
        }

        public void SetElementValue(string value) {
            this.elementValue.Set(value);
        }

        public string GetData() {
            return this.dataHolder.d.GetText();
        }

        public void SetData(string value) {
            this.dataHolder.d.Set(value);
        }

        /// <summary>
        /// Copies the texts into a new record, so the copy and the original can be changed
        /// independently.
        /// </summary>
        public object Clone() {
            object copy = new XmlElementRecord(this.elementValue.GetText(), this.xPath.GetText(), this.depth, this.dataHolder.d.GetText());
            return copy;
        }

        internal sealed class ElementHolder
        {
            internal UntypedList Queue;
            internal EventRunner key;
        }
    }
    
    /// <summary>
    /// Computes a signature value over SignedInfo. The input XML is canonicalized through
    /// TransformPipe, encoded as ASCII, and signed with RSA, DSA or HMAC, chosen by the signature
    /// method name.
    /// </summary>
    internal  sealed class SignatureValueCalculator: 
        XmlCryptoAlgorithms {
        
        /// <summary>
        /// NoMethod is only the starting value: any unmatched signature method throws before the
        /// method code is used.
        /// </summary>
        private const int NoMethod = -1;
        
        private const int RsaMethod = 0;
        
        private const int DsaMethod = 1;
        
        private const int HmacMethod = 2;

        public void CalculateSignatureValue(string xml, string canonicalizationMethod, bool transformFlag, bool transformOption, string signatureMethod, CertificateRecord certificate, ByteBuffer hmacKey, TextBuffer2 signatureValue) {
            TextBuffer2 canonicalXml = new TextBuffer2();
            RsaCryptoProcessor rsa = new RsaCryptoProcessor(null, new object());
            DsaSigner dsa = new DsaSigner(null, new object());
            SecureHashProcessor hmac = new SecureHashProcessor(null, new object());
            TransformPipe pipe = new TransformPipe();
            int method = NoMethod;
            this.SetDefaultNamespace("Starting to calculate signature value.");
            this.SetDefaultNamespace(this.FormatWithOneArg("Signature method: {0}", signatureMethod));
            pipe.SetTarget(this.GetTarget());
            // Canonicalization targets the SignedInfo element, so the signature covers that
            // element's canonical form rather than the whole input text.
            pipe.AddTransform(canonicalizationMethod, "SignedInfo", transformFlag, transformOption, "");
            pipe.SetFirstInput(xml, true);
            canonicalXml.Set(pipe.GetOutput());
            // Names are matched by containment in this order. An RsaSha256 match sets hash id 2,
            // and an RsaSha1 match sets hash id 0.
            if (this.ContainsText(signatureMethod, RsaSha256Name)) {
                rsa.SetHashAlgorithmId(2);
                method = RsaMethod;
            }
            else if (this.ContainsText(signatureMethod, RsaSha1Name)) {
                rsa.SetHashAlgorithmId(0);
                method = RsaMethod;
            }
            else if (this.ContainsText(signatureMethod, DsaSha1Name)) {
                dsa.IntToString(0);
                method = DsaMethod;
            }
            else if (this.ContainsText(signatureMethod, HmacSha1Name)) {
                method = HmacMethod;
            }
            else {
                throw new ConnectionException(StatusCode602,
                                              this.FormatWithOneArg("Signature algorithm '{0}' is not supported.", signatureMethod));
            }
            byte[] data = EncodingHelper.EncodeAsciiText(canonicalXml.GetText());
            if (method == RsaMethod) {
                rsa.SetCertificate(certificate);
                rsa.SetData(data);
                rsa.Sign();
                signatureValue.Set(EncodingHelper.DecodePlatformText(EncodingHelper.ProcessBytes(rsa.GetSignature(), false)));
            }
            else if (method == DsaMethod) {
                dsa.SetCertificate(certificate);
                dsa.SetInputData(data);
                dsa.Sign();
                signatureValue.Set(EncodingHelper.DecodePlatformText(EncodingHelper.ProcessBytes(dsa.GetSignature(), false)));
            }
            else if (method == HmacMethod) {
                hmac.SetReady(false);
                hmac.SetAlgorithm(11);
                hmac.SetKey(data);
                if (hmacKey.r() > 0) {
                    hmac.SetInput(hmacKey.o());
                }
                hmac.GetSigningCertificate();
                signatureValue.Set(EncodingHelper.DecodePlatformText(EncodingHelper.ProcessBytes(hmac.FinishHash(), false)));
            }
            this.SetDefaultNamespace(this.FormatWithOneArg("Signature value: {0}", signatureValue.GetText()));
        }

        public SignatureValueCalculator() {
        }
    }
}
