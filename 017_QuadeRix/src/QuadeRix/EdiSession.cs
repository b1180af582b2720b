/*
 * Wraps MimeEnvelope for EDI data that arrives as bytes, a StreamWrapper or a string, each paired
 * with a standard name. Every public method forwards to exactly one base-class member and adds no
 * logic of its own. The nested EdiEnvelope has only fields and an empty constructor, so whatever
 * uses it sets them directly.
 */
namespace QuadeRix
{
    sealed class EdiSession : MimeEnvelope
    {
        /// <summary>
        /// Passes an empty string as the data and "X12" as the standard.
        /// </summary>
        public EdiSession() : base("", "X12", "edi.dat") { }
        /// <summary>
        /// Overloads without a file name use "edi.dat". The three-argument overloads pass the
        /// caller's name through unchanged.
        /// </summary>
        public EdiSession(byte[] data, string standard) : base(data, standard, "edi.dat") { }
        public EdiSession(byte[] data, string standard, string fileName) : base(data, standard, fileName) { }
        public EdiSession(StreamWrapper data, string standard) : base(data, standard, "edi.dat") { }
        public EdiSession(StreamWrapper data, string standard, string fileName) : base(data, standard, fileName) { }
        public EdiSession(string data, string standard) : base(data, standard, "edi.dat") { }
        public EdiSession(string data, string standard, string fileName) : base(data, standard, fileName) { }

        // The message's parts under the names the GISB component (BusConnection6) reads and
        // writes them by: the data, the content string, the EDI type, the name and the streams.
        public byte[] GetPayload() { return GetData(); }
        public void SetPayload(byte[] value) { SetData(value); }
        public string ReadText() { return GetDotNetLabelText(); }
        public string GetAlias() { return GetFrameworkLabel(); }
        /// <summary>
        /// Hands the value to ParseMimeType rather than storing it, so the base class's parsing
        /// decides what is kept.
        /// </summary>
        public void SetAlias(string value) { ParseMimeType(value); }
        public System.IO.Stream OpenStream() { return GetDocument(); }
        public void WriteStream(StreamWrapper value) { SetDocument(value); }
        public string ReadAllChars() { return GetLookupText(); }
        public void SetTag(string value) { SetFileName(value); }
        /// <summary>
        /// Returns whatever the base GetOsMajorVersion yields. Its counterpart, ReplaceStream, goes
        /// through SetAttachment.
        /// </summary>
        public System.IO.Stream ReadStream() { return GetOsMajorVersion(); }
        public void ReplaceStream(StreamWrapper value) { SetAttachment(value); }

        internal sealed class EdiEnvelope
        {
            internal TextBuffer2 PrimarySegment;
            internal MimeAttachment Stream;
            internal ElementList Delimiters;
            internal BoundaryStream Reader;
            internal TextBuffer2 SecondarySegment;
            internal TextBuffer2 TertiarySegment;
            internal string Label;
            internal bool IsComplete;
            internal IQueryCallbacks Status;
            /// <summary>
            /// Count starts at 0 and IsComplete starts false until someone assigns them.
            /// </summary>
            internal int Count;

            internal EdiEnvelope() { }
        }
    }
}
