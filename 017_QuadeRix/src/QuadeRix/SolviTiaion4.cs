using System.Collections;
using System.Collections.Generic;

namespace QuadeRix
{
    /// <summary>
    /// Wraps one XmlParser. Parser errors from setters and actions are rethrown as
    /// MelmeTroErrorException, and parser events are forwarded to the sink when one is set.
    /// </summary>
    public class SolviTiaion4 : ConnectionBase2, IXmlEventSink, System.IDisposable
    {
        private IPublicTraceSink sink;
        private TransportOptions.ContextHolder parserHolder;
        public SolviTiaion4()
            : this((IPublicTraceSink)null)
        {
        }



        /// <summary>
        /// A null traceSink is allowed. Events are then dropped until SetSink supplies a listener.
        /// </summary>
        public SolviTiaion4(IPublicTraceSink traceSink)
        {
            parserHolder = new TransportOptions.ContextHolder();
            object empty = null;
            parserHolder.Context = empty as XmlParser;
            sink = null;
            sink = traceSink;
            // A ConnectionException during setup is swallowed. If it is thrown after the parser is
            // created, the parser stays attached, and the defaults applied after the failing call
            // are skipped.
            try
            {
                SolviTiaion4 self = this;
                // The connection is passed to the parser twice, so parser callbacks come back into
                // the On* methods below.
                SessionBase session = new XmlParser(this, this);
                self.parserHolder.Context = (object)session as XmlParser;
                // Initial defaults: DOM building, newline normalisation and element validation are
                // on, and the XPath is set to the empty string.
                parserHolder.Context.SetBuildDom(true);
                parserHolder.Context.SetNormalizeNewlines(true);
                parserHolder.Context.SetValidateElements(true);
                parserHolder.Context.ValidateXPath("");
            }
            catch (ConnectionException)
            {
            }
        }



        /// <summary>
        /// Calling this a second time does nothing, because the parser reference is cleared after
        /// the first dispose. After disposal, any other member throws NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            bool isNull = parserHolder.Context == null;
            if (!isNull)
            {
                parserHolder.Context.Dispose();
                SolviTiaion4 self = this;
                SessionBase empty = null;
                self.parserHolder.Context = (XmlParser)(object)empty;
            }
        }



        public void SetSink(IPublicTraceSink traceSink)
        {
            sink = traceSink;
        }



        /// <summary>
        /// This reports the parser's build-DOM flag and nothing else.
        /// </summary>
        public bool IsOpen()
        {
            // Unlike the setters, getters have no try/catch, so parser exceptions reach the caller
            // unwrapped.
            bool buildDom = parserHolder.Context.GetBuildDom();
            return buildDom;
        }



        public void SetEnabled(bool enabled)
        {
            try
            {
                parserHolder.Context.SetBuildDom(enabled);
            }
            catch (ConnectionException ex)
            {
                // The original ConnectionException is kept inside the product error, so its
                // details survive.
                object error = ex;
                throw new MelmeTroErrorException((ConnectionException)error);
            }
        }



        /// <summary>
        /// Returns the parser's namespace prefix.
        /// </summary>
        public string GetDescription()
        {
            System.IEquatable<string> prefix = parserHolder.Context.GetNamespacePrefix();
            return (object)prefix as string;
        }



        public void SetName(string name)
        {
            try
            {
                parserHolder.Context.SetNamespacePrefix(name);
            }
            catch (ConnectionException ex)
            {
                System.Exception error = ex;
                throw new MelmeTroErrorException((object)error as ConnectionException);
            }
        }



        /// <summary>
        /// Returns the parser's extra-whitespace setting.
        /// </summary>
        public string GetTitle()
        {
            object whitespace = parserHolder.Context.GetExtraWhitespace();
            return (string)whitespace;
        }



        public void SetTitle(string title)
        {
            try
            {
                parserHolder.Context.SetExtraWhitespace(title);
            }
            catch (ConnectionException ex)
            {
                System.Exception error = ex;
                throw new MelmeTroErrorException((ConnectionException)(object)error);
            }
        }



        /// <summary>
        /// Returns the normalise-newlines flag, which SetReadOnly writes.
        /// </summary>
        public bool HasPending()
        {
            bool normalize = parserHolder.Context.GetNormalizeNewlines();
            return normalize;
        }



        public void SetReadOnly(bool readOnly)
        {
            try
            {
                parserHolder.Context.SetNormalizeNewlines(readOnly);
            }
            catch (ConnectionException ex)
            {
                System.Exception error = ex;
                throw new MelmeTroErrorException((ConnectionException)(object)error);
            }
        }



        /// <summary>
        /// Counts the entries in the parser's namespace list. Index arguments for the
        /// GetItem/SetItem methods refer to this list.
        /// </summary>
        public int GetItemCount()
        {
            int count = Pop3Connection.CountItems<System.Collections.ArrayList>(parserHolder.Context.GetNamespaces(), 839, '̋');
            return count;
        }



        /// <summary>
        /// The list is fetched fresh on each call. If the document changes between a count and a
        /// lookup, the same index may refer to a different entry.
        /// </summary>
        public string GetItemText(int index)
        {
            System.Collections.Generic.IEnumerable<char> name = ((XmlAttribute)ListItemGetter.GetItemAt<System.Collections.ArrayList>(parserHolder.Context.GetNamespaces(), index, 'Ǌ', 507)).GetName();
            return (object)name as string;
        }



        /// <summary>
        /// Renames the namespace entry in place, inside the parser's own list.
        /// </summary>
        public void SetItemText(int index, string text)
        {
            try
            {
                ((XmlAttribute)ListItemGetter.GetItemAt<System.Collections.ArrayList>(parserHolder.Context.GetNamespaces(), index, 'ϳ', 962)).SetName(text);
            }
            catch (ConnectionException ex)
            {
                System.Exception error = ex;
                throw new MelmeTroErrorException((ConnectionException)(object)error);
            }
        }



        /// <summary>
        /// Returns the namespace entry's value, where GetItemText returns its name.
        /// </summary>
        public string GetItemLabel(int index)
        {
            System.IComparable<string> value = ((XmlAttribute)ListItemGetter.GetItemAt<System.Collections.ArrayList>(parserHolder.Context.GetNamespaces(), index, '̍', 828)).GetValue();
            return (string)(object)value;
        }



        public void SetItemLabel(int index, string label)
        {
            try
            {
                ((XmlAttribute)ListItemGetter.GetItemAt<System.Collections.ArrayList>(parserHolder.Context.GetNamespaces(), index, 'ϕ', 996)).SetValue(label);
            }
            catch (ConnectionException ex)
            {
                System.Exception error = ex;
                throw new MelmeTroErrorException((object)error as ConnectionException);
            }
        }



        /// <summary>
        /// Returns the parser's current position.
        /// </summary>
        public int GetLimit()
        {
            int position = parserHolder.Context.GetPosition();
            return position;
        }



        /// <summary>
        /// Returns the element-validation flag, which SetVisible writes.
        /// </summary>
        public bool HasItems()
        {
            bool validate = parserHolder.Context.GetValidateElements();
            return validate;
        }



        public void SetVisible(bool visible)
        {
            try
            {
                parserHolder.Context.SetValidateElements(visible);
            }
            catch (ConnectionException ex)
            {
                object error = ex;
                throw new MelmeTroErrorException((ConnectionException)error);
            }
        }



        /// <summary>
        /// Counts the attributes of the current element. Index arguments for the GetColumn* methods
        /// refer to this list.
        /// </summary>
        public int GetColumnCount()
        {
            int count = Pop3Connection.CountItems<System.Collections.ArrayList>(parserHolder.Context.GetCurrentAttributes(), 441, 'ǵ');
            return count;
        }



        public string GetColumnValue(int index)
        {
            object key = ((PropertyEntry)ListItemGetter.GetItemAt<System.Collections.ArrayList>(parserHolder.Context.GetCurrentAttributes(), index, 'ȩ', 536)).GetKey();
            return (string)key;
        }



        public string GetColumnName(int index)
        {
            System.Collections.IEnumerable value = ((PropertyEntry)ListItemGetter.GetItemAt<System.Collections.ArrayList>(parserHolder.Context.GetCurrentAttributes(), index, 'ϑ', 992)).GetValue();
            return (object)value as string;
        }



        public string GetColumnType(int index)
        {
            object prefix = ((PropertyEntry)ListItemGetter.GetItemAt<System.Collections.ArrayList>(parserHolder.Context.GetCurrentAttributes(), index, '|', 77)).GetPrefix();
            return (string)prefix;
        }



        public string GetColumnLabel(int index)
        {
            System.Collections.Generic.IEnumerable<char> content = ((PropertyEntry)ListItemGetter.GetItemAt<System.Collections.ArrayList>(parserHolder.Context.GetCurrentAttributes(), index, 'ϧ', 982)).GetContent();
            return (string)(object)content;
        }



        /// <summary>
        /// Counts the entries in the parser's node list. Index arguments for the GetRow* methods
        /// refer to this list.
        /// </summary>
        public int GetRowCount()
        {
            int count = Pop3Connection.CountItems<System.Collections.ArrayList>(parserHolder.Context.GetNodeList(), 699, '˷');
            return count;
        }



        public string GetRowKey(int index)
        {
            System.IEquatable<string> prefix = ((XmlNode)ListItemGetter.GetItemAt<System.Collections.ArrayList>(parserHolder.Context.GetNodeList(), index, ']', 108)).GetPrefix();
            return (string)(object)prefix;
        }



        public string GetRowCode(int index)
        {
            System.IComparable ns = ((XmlNode)ListItemGetter.GetItemAt<System.Collections.ArrayList>(parserHolder.Context.GetNodeList(), index, 'ʴ', 645)).GetNamespace();
            return (object)ns as string;
        }



        public string GetRowName(int index)
        {
            System.IComparable<string> text = ((XmlNode)ListItemGetter.GetItemAt<System.Collections.ArrayList>(parserHolder.Context.GetNodeList(), index, 'ǔ', 485)).GetLookupText();
            return (string)(object)text;
        }



        public string GetRowTag(int index)
        {
            System.IConvertible content = ((XmlNode)ListItemGetter.GetItemAt<System.Collections.ArrayList>(parserHolder.Context.GetNodeList(), index, 'ϵ', 964)).GetTextContent();
            return (object)content as string;
        }



        /// <summary>
        /// The following getters describe the node the parser is currently positioned on.
        /// </summary>
        public string GetSource()
        {
            System.ICloneable localName = parserHolder.Context.GetNodeLocalName();
            return (object)localName as string;
        }



        public string GetPath()
        {
            System.Collections.IEnumerable ns = parserHolder.Context.GetNodeNamespace();
            return (string)(object)ns;
        }



        public string GetOwner()
        {
            object prefix = parserHolder.Context.GetParentPrefix();
            return prefix as string;
        }



        public string GetAlias()
        {
            System.IComparable value = parserHolder.Context.GetLocalValue();
            return (object)value as string;
        }



        /// <summary>
        /// Moves the parser to the node the XPath selects. A ConnectionException from the parser
        /// becomes MelmeTroErrorException.
        /// </summary>
        public void SetTarget(string path)
        {
            try
            {
                parserHolder.Context.ValidateXPath(path);
            }
            catch (ConnectionException ex)
            {
                System.Exception error = ex;
                throw new MelmeTroErrorException((object)error as ConnectionException);
            }
        }



        public string GetDetails()
        {
            System.Collections.Generic.IEnumerable<char> key = parserHolder.Context.GetNodeKey();
            return (object)key as string;
        }



        public string GetNote()
        {
            System.IConvertible value = parserHolder.Context.GetNodeValue();
            return (string)(object)value;
        }



        public string GetRemark()
        {
            System.ICloneable text = parserHolder.Context.GetNodeTextCache();
            return (object)text as string;
        }



        /// <summary>
        /// Returns the named attribute's value from the parser, which by its method name may be
        /// null.
        /// </summary>
        public string ResolveName(string name)
        {
            System.Exception error;
            System.IComparable<string> value;
            try
            {
                value = parserHolder.Context.GetAttributeValueOrNull(name);
            }
            catch (ConnectionException ex)
            {
                error = ex;
                throw new MelmeTroErrorException((object)error as ConnectionException);
            }
            return (string)(object)value;
        }



        public string ResolveId(string id)
        {
            object error;
            System.IComparable value;
            try
            {
                value = parserHolder.Context.GetConfigValue(id);
            }
            catch (ConnectionException ex)
            {
                error = ex;
                throw new MelmeTroErrorException(error as ConnectionException);
            }
            return (object)value as string;
        }



        public void Refresh()
        {
            try
            {
                parserHolder.Context.Complete();
            }
            catch (ConnectionException ex)
            {
                object error = ex;
                throw new MelmeTroErrorException(error as ConnectionException);
            }
        }



        /// <summary>
        /// Only asks the parser whether the path exists; it sets nothing.
        /// </summary>
        public bool PathExists(string name)
        {
            object error;
            try
            {
                return parserHolder.Context.HasAttribute(name);
            }
            catch (ConnectionException ex)
            {
                error = ex;
                throw new MelmeTroErrorException(error as ConnectionException);
            }
        }



        /// <summary>
        /// Passes the path to the parser's AppendXPath.
        /// </summary>
        public void RemoveItem(string path)
        {
            try
            {
                parserHolder.Context.AppendXPath(path);
            }
            catch (ConnectionException ex)
            {
                object error = ex;
                throw new MelmeTroErrorException(error as ConnectionException);
            }
        }



        /// <summary>
        /// Parses the argument as XML text, not as a key.
        /// </summary>
        public void SetKey(string xml)
        {
            try
            {
                parserHolder.Context.ParseXmlString(xml);
            }
            catch (ConnectionException ex)
            {
                object error = ex;
                throw new MelmeTroErrorException((ConnectionException)error);
            }
        }



        /// <summary>
        /// Reads and parses the named file.
        /// </summary>
        public void Register(string fileName)
        {
            try
            {
                parserHolder.Context.ReadFile(fileName);
            }
            catch (ConnectionException ex)
            {
                System.Exception error = ex;
                throw new MelmeTroErrorException((ConnectionException)(object)error);
            }
        }



        /// <summary>
        /// Resets the parser's state.
        /// </summary>
        public void Commit()
        {
            try
            {
                parserHolder.Context.ResetParser();
            }
            catch (ConnectionException ex)
            {
                System.Exception error = ex;
                throw new MelmeTroErrorException((object)error as ConnectionException);
            }
        }



        /// <summary>
        /// Reads a document tree from the path.
        /// </summary>
        public void Unregister(string path)
        {
            try
            {
                parserHolder.Context.ReadDocumentTree(path);
            }
            catch (ConnectionException ex)
            {
                object error = ex;
                throw new MelmeTroErrorException(error as ConnectionException);
            }
        }



        /// <summary>
        /// The forwarding handlers all follow one rule: the event goes to the sink only when a sink
        /// is set, and is silently dropped otherwise.
        /// </summary>
        public virtual void OnDataReceived(byte[] data)
        {
            bool noSink = sink == null;
            if (!noSink)
            {
                sink.OnBytes(data);
            }
        }



        public virtual void OnMessage(string text)
        {
            bool noSink = sink == null;
            if (!noSink)
            {
                sink.OnText(text);
            }
        }



        public virtual void OnStatus(string name, string value, string detail, bool flag)
        {
            bool noSink = sink == null;
            if (!noSink)
            {
                sink.OnRecord(name, value, detail, flag);
            }
        }



        public virtual void OnError(string line)
        {
            bool noSink = sink == null;
            if (!noSink)
            {
                sink.OnLine(line);
            }
        }



        public virtual void OnItemChanged(int index, string value)
        {
            bool noSink = sink == null;
            if (!noSink)
            {
                sink.OnIndexed(index, value);
            }
        }



        public virtual void OnListChanged(string name, string[] values)
        {
            bool noSink = sink == null;
            if (!noSink)
            {
                sink.OnArray(name, values);
            }
        }



        public virtual void OnClosed(string header)
        {
            bool noSink = sink == null;
            if (!noSink)
            {
                sink.OnHeader(header);
            }
        }



        public virtual void OnOpened(string footer)
        {
            bool noSink = sink == null;
            if (!noSink)
            {
                sink.OnFooter(footer);
            }
        }



        public virtual void OnTimeout(string signal)
        {
            bool noSink = sink == null;
            if (!noSink)
            {
                sink.OnSignal(signal);
            }
        }



        public virtual void OnProgress(string name, string value)
        {
            bool noSink = sink == null;
            if (!noSink)
            {
                sink.OnPairing(name, value);
            }
        }



        public virtual void OnAlert(string name, string value, string detail, bool flag)
        {
            bool noSink = sink == null;
            if (!noSink)
            {
                sink.OnDetailsReceived(name, value, detail, flag);
            }
        }

		public virtual void OnWarning(string name, string value)
		{
			bool noSink = sink == null;
			if (!noSink)
			{
				sink.OnReply(name, value);
			}
		}

		// The parser's events, each passed to the event method that reports it.
		void IXmlEventSink.uf(byte[] text) { OnDataReceived(text); }
		void IXmlEventSink.uV(string text) { OnMessage(text); }
		void IXmlEventSink.Y(string namespaceUri, string localName, string qualifiedName, bool isEmpty) { OnStatus(namespaceUri, localName, qualifiedName, isEmpty); }
		void IXmlEventSink.uZ(string prefix) { OnError(prefix); }
		void IXmlEventSink.O(int code, string description) { OnItemChanged(code, description); }
		void IXmlEventSink.M(string entity, string[] value) { OnListChanged(entity, value); }
		void IXmlEventSink.Qi(string text) { OnClosed(text); }
		void IXmlEventSink.Qu(string text) { OnOpened(text); }
		void IXmlEventSink.QQ(string text) { OnTimeout(text); }
		void IXmlEventSink.e(string sectionId, string text) { OnProgress(sectionId, text); }
		void IXmlEventSink.B(string namespaceUri, string localName, string qualifiedName, bool isEmpty) { OnAlert(namespaceUri, localName, qualifiedName, isEmpty); }
		void IXmlEventSink.g(string prefix, string uri) { OnWarning(prefix, uri); }
		/// <summary>
		/// Only the port is written. The seed and key arguments are not used.
		/// </summary>
		internal static void SetUriPort<T0> (T0 uri, int port, int seed, char key) where T0 : System.UriBuilder
		{
			uri.Port = port;
		}

		/// <summary>
		/// A plain field holder. It has no constructor, so every field starts at its default value.
		/// </summary>
		internal sealed class RequestState
		{
			internal bool IsBusy;
			internal bool IsDone;
			internal bool IsValid;
			internal int Retries;
			internal int Offset;
			internal int Length;
			internal string Path;
			internal string Text;
			internal byte[] Buffer;
			internal object Context;
			internal Certificate Source;
			internal IBufferStream Reader;
		}

		internal static System.Text.Encoding N<T0>(T0 request, int key1, int key2) where T0 : class
		{
			return (request as System.Web.HttpRequest).ContentEncoding;
		}
	}
}
