/*
 * Base for readers fed by XmlParser events. The constructor registers the reader as the owner's
 * sink and creates a parser over the source with DOM building, capturing and element validation
 * off. Each explicit IXmlEventSink member passes its event to a virtual On method. Only OnText and
 * OnBinaryData act here, appending to buffer while capturing is true; subclasses override the
 * others to react to the parsed content.
 */
using System.Collections;

namespace QuadeRix
{
	internal abstract class XmlReaderBase : ConnectionBase2, IHandler, IXmlEventSink
	{
		/// <summary>The group at an index; the last two arguments are not used.</summary>
		internal static System.Text.RegularExpressions.Group GetGroup<T0>(T0 groups, int index, int key1, int key2) where T0 : System.Text.RegularExpressions.GroupCollection
		{
			return groups[index];
		}

		protected internal TransferHandlerBase owner;

		protected internal XmlParser connection;

		protected internal TextBuffer3 buffer;

		protected internal object source;

		/// <summary>
		/// It starts false, so nothing is buffered until it is set.
		/// </summary>
		protected internal bool capturing;

		/// <summary>
		/// The name-to-id table that WorkbookReader2 creates and fills.
		/// </summary>
		internal Hashtable sheets;

		internal int depth;

		internal int position;

		internal string currentName;

		internal ElementList current;

		internal ElementList previous;

		internal Hashtable attributes;
        protected internal XmlReaderBase(TransferHandlerBase a, object b)
        {
            this.owner = a;
            this.owner.SetSink(this);
            this.source = b;
            // The parser gets this reader for its events and the same source the reader keeps.
            this.connection = new XmlParser(this, b);
            this.connection.b("CacheContent=false");
            this.connection.b("CheckPendingException=false");
            this.connection.SetBuildDom(false);
            this.connection.SetCapturing(false);
            this.connection.SetValidateElements(false);
            this.buffer = new TextBuffer3();
            this.capturing = false;
        }

        public virtual void Finish()
        {
            this.owner.SendTarget();
        }

        /// <summary>
        /// Feeds the string to the parser in order, one AppendChar per character; an empty string
        /// feeds nothing.
        /// </summary>
        public void Send(string a)
        {
            int num = EncodeStream.GetStringLength<string>(a, 996, 979);
            int num2 = 0;
            while (num2 < num)
            {
                this.connection.AppendChar(DotStuffedReader.CharAt<string>(a, num2, '\u0003', 19));
                num2++;
            }
        }

        public virtual void OnBinaryData(byte[] a)
        {

            bool flag = this.capturing;
            if (flag)
            {
                // Bytes are decoded with DecodeAsciiText and joined to the text already in buffer.
                this.buffer.AppendString(EncodingHelper.DecodeAsciiText(a));
            }
        }

        public virtual void OnComment(string a)
        {
        }

        /// <summary>
        /// OnStartTag and OnElementStart are separate hooks fed by different events (Y and B);
        /// WorkbookReader2 reacts to elements through OnElementStart.
        /// </summary>
        public virtual void OnStartTag(string a, string b, string c, bool f)
        {
        }

        public virtual void OnEndTag(string a)
        {
        }

        public virtual void OnXmlDeclaration(int a, string b)
        {
        }

        public virtual void OnAttributeList(string a, string[] b)
        {
        }

        public virtual void OnText(string a)
        {

            bool flag = this.capturing;
            if (flag)
            {
                this.buffer.AppendString(a);
            }
        }

        public virtual void OnWhitespace(string a)
        {
        }

        public virtual void OnCData(string a)
        {
        }

        public virtual void OnAttribute(string a, string b)
        {
        }

        public virtual void OnElementStart(string a, string b, string c, bool f)
        {
        }

        /// <summary>
        /// Not virtual, so subclasses cannot react to processing instructions.
        /// </summary>
        public void OnProcessingInstruction(string a, string b)
        {
        }

        // The events of the XmlParser this reader listens to.
        void IXmlEventSink.uf(byte[] text) { OnBinaryData(text); }
        void IXmlEventSink.uV(string text) { OnComment(text); }
        void IXmlEventSink.Y(string namespaceUri, string localName, string qualifiedName, bool isEmpty) { OnStartTag(namespaceUri, localName, qualifiedName, isEmpty); }
        void IXmlEventSink.uZ(string prefix) { OnEndTag(prefix); }
        void IXmlEventSink.O(int code, string description) { OnXmlDeclaration(code, description); }
        void IXmlEventSink.M(string entity, string[] value) { OnAttributeList(entity, value); }
        void IXmlEventSink.Qi(string text) { OnText(text); }
        void IXmlEventSink.Qu(string text) { OnWhitespace(text); }
        void IXmlEventSink.QQ(string text) { OnCData(text); }
        void IXmlEventSink.e(string sectionId, string text) { OnAttribute(sectionId, text); }
        void IXmlEventSink.B(string namespaceUri, string localName, string qualifiedName, bool isEmpty) { OnElementStart(namespaceUri, localName, qualifiedName, isEmpty); }
        void IXmlEventSink.g(string prefix, string uri) { OnProcessingInstruction(prefix, uri); }

        /// <summary>
        /// Disposes the parser first, then detaches from the owner the constructor registered with.
        /// </summary>
        public void Release()
        {
            this.connection.Dispose();
            this.owner.Detach();
        }
    }
}
