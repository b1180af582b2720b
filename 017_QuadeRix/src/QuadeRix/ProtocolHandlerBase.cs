namespace QuadeRix
{
    internal class ProtocolHandlerBase
    {
        /// <summary>
        /// An XmlParser's reading state: the default namespace (Channel), the depth counter
        /// (Count), the quote or delimiter being read (Delimiter), the event listener (Details),
        /// the option flags, the current XPath (Label), the text collected (Options) and the
        /// element path (Path).
        /// </summary>
        internal sealed class ParseState
        {
            internal XmlAttribute Channel;
            internal int Count;
            internal char Delimiter;
            internal IXmlEventSink Details;
            internal bool HasValue;
            internal bool IsClosed;
            internal bool IsEnabled;
            internal bool IsReady;
            internal string Label;
            internal TextBuffer3 Options;
            internal string Path;
        }
    }
}
