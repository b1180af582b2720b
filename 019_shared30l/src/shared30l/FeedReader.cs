/*
 * Turns streamed RSS or Atom XML into attribute sets on a query session. The Archive parser calls
 * back into this class through IParserEvents. FireStartElement detects the feed kind and fixes
 * which element marks an item and which holds feed-level data. FireEndElement flattens each
 * finished item with AddNode into the session's output set and dispatches it, or routes container
 * children into the input set; CDATA captured by FireSpecialSection is added to element values
 * along the way. Parse failures, ecode/emessage elements and dispatch failures are kept in
 * errorCode and errorMessage. Any recorded error, a break, or reaching maxItems blocks further
 * parsing and dispatch.
 */
using sysnet30 = System.Net;
using sysio30 = System.IO;
using sys30 = System;
using sbscore30 = MelmeTro;
using sysRSBTML30 = MelmeTro.RSBTemplatePanel;
using sysc30 = System.Collections;
using sysu30 = System.Uri;
using sysconv30 = System.Convert;
using sysglb30 = System.Globalization;
using sysrand30 = System.Random;
using sysrflx30 = System.Reflection;
using sysstring30 = System.String;
using sysstrings30 = System.Collections.Specialized;
using systext30 = System.Text;
using sysnint30 = System.IntPtr;
using sysfrmwrk30 = System.Web;
using sysime30 = System.DateTime;
using sysscp30 = System.IO.Stream;
using sysreq30 = System.Web.HttpRequest;

using System;

namespace shared30l
{
    internal sealed class FeedReader : IParserEvents
    {
        /// <summary>
        /// This is the element whose direct children are treated as feed-level data. It stays null
        /// until a feed kind is detected and is empty for a standalone Atom entry.
        /// </summary>
        private string containerElement = null;
        /// <summary>
        /// This prefix goes in front of top-level names whose local name has no colon. It switches
        /// to "atom:" once Atom content is detected.
        /// </summary>
        public string namespacePrefix = "rss:";
        private QuerySession session = null;
        /// <summary>
        /// The value is -1 until detection, 1 for an RSS channel and 2 for Atom.
        /// </summary>
        private int feedType = -1;
        private long itemCount = 0L;
        /// <summary>
        /// A value of -1 means no limit. Otherwise, once itemCount reaches this value, no further
        /// text is parsed and no further item is dispatched.
        /// </summary>
        private long maxItems = -1L;
        private string itemElement = null;
        /// <summary>
        /// These are prefixes already pushed onto the current item, so each is pushed once per
        /// item. The map is replaced whenever an item element closes.
        /// </summary>
        private AttributeMap declaredPrefixes = new AttributeMap();
        public bool enabled = true;
        private Archive parser;
        /// <summary>
        /// CDATA text, keyed by the GetBaseUri value of the element that was open when it arrived.
        /// The map is cleared after each item.
        /// </summary>
        private AttributeMap cdataValues = new AttributeMap();
        /// <summary>
        /// This is set when dispatching an item throws BreakStatementException. From then on, input
        /// is ignored and no further items are dispatched.
        /// </summary>
        private bool stopped = false;
        private string errorCode = null;
        private string errorMessage = null;

        /// <summary>
        /// FireEndElement reads this.session, so an instance built without a session must not
        /// receive end-element events.
        /// </summary>
        internal FeedReader()
        {
            this.session = null;
            // The reader itself is passed as both arguments, so the parser's callbacks arrive on
            // this instance.
            this.parser = new Archive(this, this);
            this.parser.YW(true);
        }

        internal FeedReader(QuerySession session)
        {
            this.session = session;
            this.parser = new Archive(this, this);
            this.parser.YW(true);
        }

        public void ParseBytes(byte[] data)
        {
            try
            {
                // Input is skipped without notice once the item limit is reached, an error is
                // recorded, or a break stopped parsing.
                if ((this.maxItems == -1L || this.itemCount < this.maxItems) && this.errorCode == null && !this.stopped)
                {
                    string text = ArraySlicer.ry(data);
                    this.parser.YU(text);
                }
            }
            catch (ServiceException e)
            {
                // Only ServiceException is caught; other exceptions propagate. The message
                // combines fixed text with parser.aqs and the exception description.
                this.errorCode = "rsb:parse";
                this.errorMessage = ObjectConcatenator.ConcatObjects(new object[] { "Could not parse the incoming feed, error on line :", this.parser.aqs, " Error: ", ServiceException.DescribeException(e) }, 394, 508);
            }
        }

        public void ParseText(string text)
        {
            try
            {
                if ((this.maxItems == -1L || this.itemCount < this.maxItems) && this.errorCode == null && !this.stopped)
                {
                    this.parser.YU(text);
                }
            }
            catch (ServiceException e)
            {
                this.errorCode = "rsb:parse";
                this.errorMessage = ObjectConcatenator.ConcatObjects(new object[] { "Could not parse the incoming feed, error on line :", this.parser.aqs, " Error: ", ServiceException.DescribeException(e) }, 779, 893);
            }
        }

        /// <summary>
        /// Each direct child is flattened with an empty parent name, so each one starts a new
        /// top-level name on item.
        /// </summary>
        public void ProcessEntries(ItemAttributes item, XPathNode node)
        {
            StringList children = node.ToList();
            
            for (int i = 0; i < children.nU(); ++i)
            {
                XPathNode child = (XPathNode)children.y(i);
                this.AddNode("", item, child);
            }
        }

        /// <summary>
        /// Parses one standalone XML fragment with a separate Archive rather than the streaming
        /// parser, then flattens its root's children into item. If the root is an entry, the reader
        /// switches to Atom settings, and those settings persist for later calls on this instance.
        /// Any exception is replaced by an RSBException with code rsb:feed_parser.
        /// </summary>
        public void ParseFeedItem(ItemAttributes item, string text)
        {
            try
            {
                Archive reader = new Archive(null, new object());
                reader.YW(true);
                reader.YU(text);
                XPathNode root = reader.YG("/");
                
                if (StringChecks.p(root.GetLocalName(), "entry", 44, 79))
                {
                    this.feedType = 2;
                    this.itemElement = "entry";
                    this.containerElement = "";
                    this.namespacePrefix = "atom:";
                }

                this.ProcessEntries(item, root);
            }
            catch (System.Exception)
            {
                throw new MelmeTro.RSBException("rsb:feed_parser", "MelmeTro feed parser could not parse an item in the feed.");
            }
        }

        /// <summary>
        /// Recursively writes node and its subtree into item as flat name/value attributes. A
        /// node's name is built from parentName and its GetBaseUri value; at top level,
        /// namespacePrefix is used instead when the local name has no colon. Children receive the
        /// node's name plus "_" as their parent name. Attributes are stored under name@attribute.
        /// An RSBException abandons the rest of this node without notice.
        /// </summary>
        private void AddNode(string parentName, ItemAttributes item, XPathNode node)
        {
            try
            {
                bool addValue = true;
                string childPrefix = "";
                bool addAttributes = true;
                bool addChildren = true;
                string name = "";

                int colon = IndexFinder.M(node.GetLocalName(), ":", 665, 712);

                if (StringChecks.p(parentName, "", 116, 23))
                {
                    // Without a colon, the configured namespacePrefix is used. With a colon, the
                    // part before it is registered as a namespace on item and pushed only the
                    // first time it appears within the current item.
                    if (colon == -1)
                    {   
                        name = CryptoParameters.ConcatStrings(this.namespacePrefix, node.GetBaseUri(), 837, 858);
                    }
                    else
                    {
                        name = node.GetLocalName();
                        string prefix = AttributeNameMatcher.o(name, 0, colon);
                        item.AddNamespace(prefix, node.GetNamespaceUri());

                        if (this.declaredPrefixes.nq((object)prefix) == null)
                        {
                            item.PushPrefix(prefix);
                            this.declaredPrefixes.MK(prefix, "");
                        }
                    }
                }
                else
                {
                    name = CryptoParameters.ConcatStrings(parentName, node.GetBaseUri(), 106, 117);
                }

                // The element's text is followed by any CDATA stored for its name, or by an empty
                // string when none was captured.
                string value = CryptoParameters.ConcatStrings(node.TextValue.h(), this.cdataValues.nq((object)node.GetBaseUri()) == null ? "" : (string)this.cdataValues.nq((object)node.GetBaseUri()), 756, 747);
                childPrefix = CryptoParameters.ConcatStrings(name, "_", 957, 930);

                // In Atom mode, content_properties only wraps other elements: it adds neither its
                // own value nor its attributes, and its children keep bare names because
                // childPrefix is empty.
                if (this.feedType == 2 && StringChecks.p(name, "atom:content_properties", 590, 557))
                {
                    addValue = false;
                    addAttributes = false;
                    childPrefix = "";
                }

                // This first pass only looks for type="application/xml" on atom:content. Such
                // content drops its own value and attributes, but its children are still walked,
                // because addChildren is never set false.
                for (int i = 0; i < node.Attributes.nU(); ++i)
                {
                    PrefixedEntry attribute = (PrefixedEntry)node.Attributes.N(i);
                    string attributeName = attribute.Name;
                    string attributeValue = attribute.Value;

                    if (this.feedType == 2 
                        && StringChecks.p(name, "atom:content", 529, 626) 
                        && StringChecks.p(attributeName, "type", 190, 221) 
                        && StringChecks.p(attributeValue, "application/xml", 99, 0))
                    {
                        addValue = false;
                        addAttributes = false;
                    }
                }

                for (int i = 0; addAttributes && i < node.Attributes.nU(); ++i)
                {
                    PrefixedEntry attribute = (PrefixedEntry)node.Attributes.N(i);
                    string attributeName = attribute.Name;
                    string attributeValue = attribute.Value;
                    
                    // Attributes with a null name or value are skipped.
                    if (!(attributeName == null || attributeValue == null))
                    {
                        item.AppendAttr(RandomSource.JoinParts(name, "@", attributeName, 502, 387), attributeValue);
                    }
                }

                StringList children = node.ToList();

                if (children.nU() > 0 && addChildren)
                {
                    for (int i = 0; i < children.nU(); ++i)
                    {
                        XPathNode child = (XPathNode)children.y(i);
                        this.AddNode(childPrefix, item, child);
                    }
                }

                // A node's own value is appended after the values of all its descendants.
                if (addValue)
                {
                    item.AppendAttr(name, value);
                }
            }
            catch (MelmeTro.RSBException)
            {
            }
        }

        /// <summary>
        /// Character data is not collected here; element text is read from the finished node in
        /// FireEndElement.
        /// </summary>
        public void FireCharacters(byte[] text)
        {
        }

        public void FireComment(string text)
        {
        }

        /// <summary>
        /// Handles each closed element, using the node in parser.aqh. An element matching
        /// itemElement has its children flattened into the session's output set, which is then
        /// dispatched and cleared for reuse. ecode and emessage elements in
        /// RssRequestProcessor.OpsNamespace replace the stored error. Direct children of
        /// containerElement go to the session's input set, and info elements among them are handled
        /// by ReadInfo.
        /// </summary>
        public void FireEndElement(string namespaceUri, string elementName, string qualifiedName, bool isEmpty)
        {
            XPathNode node = this.parser.aqh;
            ItemAttributes output = this.session.PeekOutput();
            string name = node.GetBaseUri();
            string uri = node.GetNamespaceUri();

            if (this.feedType == 2)
            {
                try
                {
                    // In Atom mode this runs on every end element, and any RSBException it raises
                    // is ignored.
                    output.AddNamespace("atom", "http://www.w3.org/2005/Atom");
                }
                catch (MelmeTro.RSBException)
                {
                }
            }

            if (StringChecks.p(name, this.itemElement, 330, 297))
            {
                // Prefix tracking is reset even when the item itself is skipped because of the
                // limit or an error.
                this.declaredPrefixes = new AttributeMap();

                if ((this.maxItems == -1L || this.itemCount < this.maxItems) && this.errorCode == null && !this.stopped)
                {
                    // The count rises before dispatch, so an item whose dispatch fails still
                    // counts toward maxItems.
                    ++this.itemCount;
                    StringList children = node.ToList();

                    for (int i = 0; i < children.nU(); ++i)
                    {
                        XPathNode child = (XPathNode)children.y(i);
                        this.AddNode("", output, child);
                    }

                    // CDATA is cleared only after the children are flattened, because AddNode
                    // reads it.
                    DebugStateHandler.ClearTable(this.cdataValues, 347, 383);

                    try
                    {
                        this.session.DispatchItem(output);
                    }
                    catch (BreakStatementException)
                    {
                        // A break from the consumer stops later items without recording an error.
                        this.stopped = true;
                    }
                    catch (MelmeTro.RSBException ex)
                    {
                        this.errorCode = MelmeTro.FeedOps.Sort.ReadErrorField(ex, 233, 184);
                        this.errorMessage = ServiceException.ExtractMessage(ex, 1010, 1005);
                    }

                    try
                    {
                        // The same output set is reused for every item, so all its attributes are
                        // cleared after dispatch, whatever the outcome.
                        output.ClearAttr("*");
                    }
                    catch (MelmeTro.RSBException)
                    {
                    }
                }
            }
            else if (AttributeNameMatcher.rr(name, "ecode") && AttributeNameMatcher.rr(uri, RssRequestProcessor.OpsNamespace))
            {
                this.errorCode = node.TextValue.h();
            }
            else if (AttributeNameMatcher.rr(name, "emessage") && AttributeNameMatcher.rr(uri, RssRequestProcessor.OpsNamespace))
            {
                this.errorMessage = node.TextValue.h();
            }
            else if (node.GetParent() != null && StringChecks.p(node.GetParent().GetBaseUri(), this.containerElement, 825, 858))
            {
                ItemAttributes input = this.session.PeekInput();

                if (StringChecks.p(node.GetLocalName(), "info", 841, 810))
                {
                    this.ReadInfo(input, node);
                }
                else
                {
                    this.AddNode("", input, node);
                }
            }
        }

        /// <summary>
        /// Copies each attribute of the info element onto item under info:operation@name using
        /// SetValue. Then, for each input, output or attr child, it collects five attributes with
        /// defaults for missing ones and adds them with AddValue. Children with other names are
        /// ignored.
        /// </summary>
        private void ReadInfo(ItemAttributes item, XPathNode node)
        {
            int index = 0;

            while (index < node.Attributes.nU())
            {
                PrefixedEntry attribute = (PrefixedEntry)node.Attributes.N(index);
                string attributeName = attribute.Name;
                string attributeValue = attribute.Value;
                item.SetValue(CryptoParameters.ConcatStrings("info:operation@", attributeName, 493, 498), attributeValue);
                ++index;
            }

            StringList children = node.ToList();
            

            for (index = 0; index < children.nU(); ++index)
            {
                XPathNode child = (XPathNode)children.y(index);

                if (StringChecks.p(child.GetBaseUri(), "input", 93, 62) || StringChecks.p(child.GetBaseUri(), "output", 651, 744) || StringChecks.p(child.GetBaseUri(), "attr", 270, 365))
                {
                    AttributeMap values = new AttributeMap();
                    string prefix = CryptoParameters.ConcatStrings("info:", child.GetBaseUri(), 176, 175);
                    this.AddInfoAttribute("name", child.Attributes, "", values, prefix);
                    this.AddInfoAttribute("description", child.Attributes, "", values, prefix);
                    this.AddInfoAttribute("default", child.Attributes, "", values, prefix);
                    this.AddInfoAttribute("xs:type", child.Attributes, "string", values, prefix);
                    this.AddInfoAttribute("key", child.Attributes, "false", values, prefix);
                    AttributeEnumerator enumerator = values.nB();

                    while (enumerator.nl())
                    {
                        string key = (string)enumerator.nU();
                        string value = (string)values.nq((object)key);
                        item.AddValue(key, value);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the first attribute whose name matches under prefix@attributeName, then breaks,
        /// so index stays below attributes.nU(). If nothing matches, the loop runs to
        /// attributes.nU() and defaultValue is stored instead. For example, a prefix of info:input
        /// with no key attribute maps info:input@key to false. An empty list always takes the
        /// default.
        /// </summary>
        private void AddInfoAttribute(string attributeName, StringList attributes, string defaultValue, AttributeMap values, string prefix)
        {
            int index = 0;

            for (index = 0; index < attributes.nU(); ++index)
            {
                PrefixedEntry attribute = (PrefixedEntry)attributes.y(index);

                if (StringChecks.p(attribute.GetName(), attributeName, 465, 434))
                {
                    values.MK(RandomSource.JoinParts(prefix, "@", attributeName, 653, 760), attribute.GetValue());

                    break;
                }
            }

            if (attributes.nU() <= index)
            {
                values.MK(prefix + "@" + attributeName, defaultValue);
            }
        }

        public void FireEndPrefixMapping(string prefix)
        {
        }

        public void FireError(int code, string description)
        {
        }

        public void FireEvalEntity(string entity, string[] value)
        {
        }

        public void FireIgnorableWhitespace(string text)
        {
        }

        public void FireMeta(string text)
        {
        }

        public void FirePI(string text)
        {
        }

        public void FireSpecialSection(string section, string text)
        {
            if (StringChecks.p(section, "CDATA", 583, 548))
            {
                // CDATA is stored under the name of the element open at that moment and is read
                // back in AddNode when that element ends.
                this.cdataValues.MK(this.parser.aqh.GetBaseUri(), text);
            }
        }

        public void FireStartElement(string namespaceUri, string elementName, string qualifiedName, bool isEmpty)
        {
            // Elements are checked until one is channel, feed or entry. That element fixes the
            // mode; later elements leave it unchanged.
            if (this.feedType == -1)
            {
                if (StringChecks.p(elementName, "channel", 299, 328))
                {
                    this.feedType = 1;
                    this.itemElement = "item";
                    this.containerElement = "channel";
                }
                else if (StringChecks.p(elementName, "feed", 4, 103))
                {
                    this.feedType = 2;
                    this.itemElement = "entry";
                    this.containerElement = "feed";
                    this.namespacePrefix = "atom:";
                }
                else if (StringChecks.p(elementName, "entry", 559, 588))
                {
                    this.feedType = 2;
                    this.itemElement = "entry";
                    // A standalone entry document has no container element, so containerElement is
                    // empty.
                    this.containerElement = "";
                    this.namespacePrefix = "atom:";
                }
            }
        }

        public void FireStartPrefixMapping(string prefix, string uri)
        {
        }

        public string GetErrorCode()
        {
            string result = this.errorCode;
            return result;
        }

        public string GetErrorMessage()
        {
            string result = this.errorMessage;
            return result;
        }

        /// <summary>
        /// A count of -1 removes the limit. A count of 0 makes ParseBytes and ParseText ignore all
        /// input, because itemCount starts at 0.
        /// </summary>
        public void SetMaxItems(long count)
        {
            this.maxItems = count;
        }
    }
}
