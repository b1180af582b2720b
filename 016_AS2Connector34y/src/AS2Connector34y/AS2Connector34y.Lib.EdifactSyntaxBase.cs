namespace AS2Connector34y {
    using System;
    
    
    /// <summary>
    /// Base class for an EDI standard's envelope handling: syntax characters, service segment names and element formatting.
    /// </summary>
    internal abstract class EdifactSyntaxBase : EdiNodeBase {
        
        /// <summary>
        /// The service segment names, in the order header, group header, message header, message trailer, group trailer, interchange trailer.
        /// </summary>
        protected internal ContentSource Values;

        private StateRunner.PendingCall syntaxState;
        
        internal int Version;
        
        internal CertRef GroupTable;
        
        internal CertRef TrailerTableAlt;
        
        internal EdifactSyntaxBase ParentSyntax;
        
        internal int Mode;
        
        internal EdiSegment CurrentSegment;
        
        internal EdiSegment PendingSegment;
        
        internal HeaderEntry TextBuffer;
        
        internal bool IsInitialized;
        
        internal bool IsStrict;
        
        internal SegmentRegistry SegmentGroups;
        
        internal CertRef ServiceTable;
        
        internal SegmentRegistry UserGroups;
        
        internal CertRef MessageTable;
        
        internal CertRef ReferenceTable;
        
        public abstract int GetSyntaxVersion();
        
        public abstract void ApplyDefaultSyntax(SyntaxCharacters value);
        
        public abstract void ReadElement(EdiSegment segment, HeaderEntry output);
        
        public abstract void WriteDataElement(EdiSegment segment, HeaderEntry output);
        
        public abstract void WriteOptionalElement(EdiSegment segment, HeaderEntry output);
        
        public abstract void WriteRawElement(EdiSegment segment, HeaderEntry output);
        
        public abstract void ParseMessageHeader(EdiSegment segment);
        
        public abstract EdiSegment ParseInterchange(HeaderEntry data);
        
        public abstract CertRef GetSegmentTable(string name);
        
        public abstract void WriteSyntaxDeclaration(HeaderEntry output);
        
        public abstract void WriteInterchangeHeader(EdiSegment segment);
        
        public abstract void WriteGroupHeader(EdiSegment segment);
        
        public abstract void WriteMessageHeader(EdiDocumentInfo document, string type, EdiSegment segment);
        
        public abstract void ValidateControlNumber(EdiSegment segment);
        
        /// <summary>
        /// Initializes a new instance and applies the standard's default syntax characters.
        /// </summary>
        public EdifactSyntaxBase() {
            // Values must be created before any derived constructor body runs, because derived
            // classes fill it in a fixed order.
            Values = new ContentSource();
            // The syntax and reference holders must exist before ApplyDefaultSyntax is called on
            // the next line.
            syntaxState.Sender = new SyntaxCharacters();
            syntaxState.Receiver = new HeaderEntry();
            // This virtual call runs before the derived constructor body. An override must use
            // only its argument, not fields of the derived class.
            ApplyDefaultSyntax(syntaxState.Sender);
        }
        
        /// <summary>
        /// Restores the default syntax characters and clears the message reference.
        /// </summary>
        public virtual void Reset() {
            ApplyDefaultSyntax(syntaxState.Sender);
            // The reference is cleared together with the syntax characters, so a message header
            // written later gets no version or release.
            syntaxState.Receiver.Clear();
        }
        
        /// <summary>
        /// Answers the reference of the current message.
        /// </summary>
        public virtual string GetCurrentReference() {
            return syntaxState.Receiver.GetText();
        }
        
        protected internal virtual void SetMessageReference(string value) {
            syntaxState.Receiver.SetText(value);
        }
        
        /// <summary>
        /// Copies the current syntax characters into the given instance.
        /// </summary>
        public void CopySyntaxTo(SyntaxCharacters syntax) {
            syntax.CopyFrom(syntaxState.Sender);
        }
        
        /// <summary>
        /// Replaces the current syntax characters with those of the given instance.
        /// </summary>
        protected internal void CopySyntaxFrom(SyntaxCharacters syntax) {
            syntaxState.Sender.CopyFrom(syntax);
        }
        
        public bool MatchesTag(string name) {
            return EdiUtility.IsSameValue(GetTag(), name);
        }
        
        public bool MatchesSender(string name) {
            // Index 1 holds the second service segment name, the group header.
            return EdiUtility.IsSameValue(GetOsMajorVersion(), name);
        }
        
        public bool MatchesRecipient(string name) {
            // Index 2 holds the third service segment name, the message header.
            return EdiUtility.IsSameValue(GetRecipient(), name);
        }
        
        public bool MatchesDateTime(string name) {
            return EdiUtility.IsSameValue(GetDateTime(), name);
        }
        
        public bool MatchesVersion(string name) {
            return EdiUtility.IsSameValue(GetVersion(), name);
        }
        
        public bool MatchesReference(string name) {
            return EdiUtility.IsSameValue(GetReference(), name);
        }
        
        public string GetTag() {
            return Values.GetItem(0);
        }
        
        public string GetOsMajorVersion() {
            return Values.GetItem(1);
        }
        
        public string GetRecipient() {
            return Values.GetItem(2);
        }
        
        public string GetDateTime() {
            return Values.GetItem(3);
        }
        
        public string GetVersion() {
            return Values.GetItem(4);
        }
        
        public string GetReference() {
            return Values.GetItem(5);
        }
        
        /// <summary>
        /// Restores the default syntax characters and clears the message reference before a new interchange.
        /// </summary>
        public virtual void ResetInterchange() {
            ApplyDefaultSyntax(syntaxState.Sender);
            syntaxState.Receiver.Clear();
        }
        
        /// <summary>
        /// Answers the text of the segment's first element.
        /// </summary>
        public virtual string GetElementText(EdiSegment segment) {
            // Element 1 is the first data element after the segment tag. The cast throws if that
            // element is not an ElementCursor.
            return ((ElementCursor)(object)segment.GetElementAt(1)).GetCharsAsString() as string;
        }
        
        public virtual bool SupportsSyntaxDeclaration() {
            return true;
        }
        
        /// <summary>
        /// Fills the trailer segment of the interchange with the control value taken from the source segment.
        /// </summary>
        public virtual void WriteTrailer(EdiSegment source, EdiSegment target) {
            // Index 5 is the interchange trailer name. The control value is taken through
            // WriteDataElement.
            CertRef table = GetSegmentTable(Values.GetItem(5));
            HeaderEntry buffer = new HeaderEntry();
            target.SetLoop(table);
            WriteDataElement(source, buffer);
            target.SetValue(1, buffer.GetText());
        }
        
        /// <summary>
        /// Fills the group trailer segment with the control value taken from the source segment.
        /// </summary>
        public virtual void WriteHeaderSegment(EdiSegment source, EdiSegment target) {
            // Index 4 is the group trailer name. The value is taken through WriteOptionalElement.
            CertRef table = GetSegmentTable(Values.GetItem(4));
            HeaderEntry buffer = new HeaderEntry();
            target.SetLoop(table);
            WriteOptionalElement(source, buffer);
            target.SetValue(1, buffer.GetText());
        }
        
        /// <summary>
        /// Fills the message trailer segment, using the document's layout when it has one.
        /// </summary>
        public virtual void WriteMessageSegment(EdiDocumentInfo document, EdiSegment source, EdiSegment target) {
            bool resolved = false;
            HeaderEntry buffer = new HeaderEntry();
            if (document != null) {
                // Index 3 is the message trailer name. It is looked up in the document's layout
                // first.
                CertRef table = (CertRef)(object)document.ResolvePath(Values.GetItem(3));
                if (table != null) {
                    target.SetLoop(table);
                    resolved = true;
                }
            }
            if (!resolved) {
                // Without a document layout, the trailer gets only its tag and no element layout.
                target.SetContent(Values.GetItem(3));
            }
            this.WriteRawElement(source, buffer);
            target.SetValue(1, buffer.GetText());
        }
        
        /// <summary>
        /// Answers how many characters the text falls short of the element's length.
        /// </summary>
        public static int ComputePadding(ElementNode element, string text) {
            // The result is negative when the text is longer than the minimum. AppendPadding then
            // appends nothing. For example, a minimum of 6 and "12" give 4.
            return element.GetMinLength() - HashDeriveBytes.GetStringLength<string>(text, 'ͧ', 'ʹ');
        }
        
        /// <summary>
        /// Appends an element value, escaped or padded according to the element's data type.
        /// </summary>
        public static void WriteFormattedElement(ElementNode element, string text, SyntaxCharacters syntax, HeaderEntry output) {
            if (element == null) {
                // Without an element layout, the text is only escaped and never padded.
                syntax.ParseSyntaxString(text, output);
                return;
            }
            HeaderEntry buffer = new HeaderEntry();
            buffer.SetText(text);
            switch (element.GetDataType()) {
                case 3:
                    // Padding is computed from the unescaped length, so escape characters do not
                    // shorten it.
                    syntax.ParseSyntaxString(buffer.GetText(), output);
                    AppendPadding(ComputePadding(element, text), ' ', output);
                    break;
                case 1:
                    // This type is appended as is, without escaping, and then padded with spaces.
                    output.Append(buffer.GetText(), buffer.GetLength());
                    AppendPadding(ComputePadding(element, text), ' ', output);
                    break;
                case 4:
                    // The sign goes first and is not counted toward the length. For example, "-12"
                    // with a minimum of 6 gives "-000012".
                    if (buffer.StartsWith("-")) {
                        output.Append('-');
                        buffer.RemoveStart(1);
                        AppendPadding(ComputePadding(element, text) + 1, '0', output);
                        output.Append(buffer.GetText(), buffer.GetLength());
                    }
                    else {
                        AppendPadding(ComputePadding(element, text), '0', output);
                        output.Append(buffer.GetText(), buffer.GetLength());
                    }
                    break;
                default:
                    // Any other type is appended unescaped and unpadded.
                    output.Append(buffer.GetText(), buffer.GetLength());
                    break;
            }
        }
        
        private static void AppendPadding(int count, char padding, HeaderEntry output) {
            // A zero or negative count appends nothing.
            while (count-- > 0) {
                output.Append(padding);
            }
        }
        
        /// <summary>
        /// Answers the computed hash value of the algorithm.
        /// </summary>
        internal static byte[] ComputeDigest<TAlgorithm>(TAlgorithm algorithm, short unused1, char unused2) where TAlgorithm : System.Security.Cryptography.HashAlgorithm {
            // Hash is read as it stands. The algorithm must have finished computing before this is
            // called.
            return algorithm.Hash;
        }
    }
}
