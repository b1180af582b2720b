/*
 * Flattens RSS or Atom markup into attribute values on AttributeItem contexts. This object is
 * given to MarkupParser as its handler. OnStartElement fixes the feed style, item tag and root
 * name from the first channel, feed or entry tag. HandleFeedElement turns each item element into
 * attributes through addComponent, dispatches them through svcMgr and clears them. Errors and
 * stops are latched in ecode, emessage and bStop, and these, together with maxSize, make later
 * input return early. ParseItem flattens one standalone item string into a given context.
 */
using MelmeTro;
using System;

namespace FormulaEngine
{

    internal sealed class FeedParser : IFeedHandler
    {

        /// <summary>
        /// Stored in feedStyle as an int. NONE means no channel, feed or entry tag has been seen
        /// yet, so tag and root are still unset.
        /// </summary>
        private enum FeedStyle
        {
            NONE = -1,
            RSS = 1,
            ATOM = 2
        }

        /// <summary>
        /// Holds CDATA text from OnTextData, keyed by the open node's GetNamespaceUri value. It is
        /// emptied after each item is flattened.
        /// </summary>
        private ObjectTable vars = new ObjectTable();
        /// <summary>
        /// bStop, ecode and emessage form the latched stop state. Once any of them is set,
        /// ParseFeed and the item branch of HandleFeedElement do nothing more.
        /// </summary>
        private bool bStop = false;
        private string ecode = null;
        private string emessage = null;
        private string root;
        private FeedContext svcMgr;
        private string tag;
        private MarkupParser xmlScanner;
        private int feedStyle = (int)FeedStyle.NONE;
        public string NamespacePrefix = "rss:";
        /// <summary>
        /// A maxSize of -1 means no item limit. Otherwise items are refused once recordCount
        /// reaches maxSize.
        /// </summary>
        private long recordCount = 0, maxSize = -1;
        public bool IsEnabled = true;
        /// <summary>
        /// Holds the prefixes already met inside the current item. It is replaced at the start of
        /// each item, so RemovePendingValue runs at most once per prefix per item.
        /// </summary>
        private ObjectTable seenKeys = new ObjectTable();
        private NamespaceDeclaration nsParser = new NamespaceDeclaration();

        internal FeedParser()
        {
            this.svcMgr = null;
            xmlScanner = new MarkupParser(this, this);
            xmlScanner.SetBuildTree(true);
        }

        internal FeedParser(FeedContext svcMgr)
        {
            this.svcMgr = svcMgr;
            xmlScanner = new MarkupParser(this, this);
            xmlScanner.SetBuildTree(true);
        }

        /// <summary>
        /// A CodedException is not rethrown. It is latched as "rsb:parse" with the scanner's
        /// current line number, so callers must check GetErrorCode afterwards.
        /// </summary>
        public void ParseFeed(string str)
        {
            try
            {
                if ((maxSize != -1 && recordCount >= maxSize) || ecode != null || bStop)
                {
                    return;
                }
                xmlScanner.ParseString(str);
            }
            catch (CodedException e)
            {
                ecode = "rsb:parse";
                emessage = "Could not parse the incoming feed, error on line :" + xmlScanner.lineNumber + " Error: " + CodedException.GetExceptionMessage(e);
            }
        }

        /// <summary>
        /// Only the children of elem are flattened, each with an empty prefix. The text and
        /// attributes of elem itself are not added.
        /// </summary>
        public void ProcessItems(AttributeItem context, XmlNode elem)
        {

            ObjectList3 children = elem.GetChildren();
            for (int i = 0; i < children.CountItems(); i++)
            {
                XmlNode elt = (XmlNode)children.GetObject(i);
                addComponent("", context, elt);
            }
        }

        /// <summary>
        /// Parses with a separate MarkupParser that is not given this object, so the Atom switch
        /// for a bare entry root is made here directly. Any failure becomes an "rsb:feed_parser"
        /// RSBException, and the original detail is dropped.
        /// </summary>
        public void ParseItem(AttributeItem context, string str)
        {
            try
            {
                MarkupParser parser = new MarkupParser(null, new object());
                parser.SetBuildTree(true);
                parser.ParseString(str);
                XmlNode row = parser.ResolveXPathNode("/");
                // If the first element is an entry, then the feedStyle should be changed to Atom
                if (row.GetName().Equals("entry"))
                {
                    this.feedStyle = (int)FeedStyle.ATOM;
                    this.tag = "entry";
                    this.root = "";
                    this.NamespacePrefix = "atom:";
                }
                ProcessItems(context, row);
            }
            catch (Exception) {
                throw new RSBException("rsb:feed_parser", "RSSBus feed parser could not parse an item in the feed.");
            }

        }

        /// <summary>
        /// Flattens one element into context. With an empty pfx and an unprefixed name, the name is
        /// NamespacePrefix plus the GetNamespaceUri value: "rss:" with "link" gives "rss:link". Its
        /// attributes then become "rss:link@rel" and similar, its children are named under
        /// "rss:link_", and its own text is appended last as "rss:link". An RSBException abandons
        /// the rest of the element silently, and anything already appended stays.
        /// </summary>
        private void addComponent(string pfx, AttributeItem context, XmlNode elem)
        {

            try
            {
                bool firstTime = true;
                string extraPfx = "";
                bool bSpecialParentProps = true;
                bool bSubElem = true;

                string extName = "";

                int nsIndex = elem.GetName().IndexOf(":");

                if (pfx.Equals(""))
                {
                    if (nsIndex == -1) // No namespace followed by ":"
                    {
                        extName = NamespacePrefix + elem.GetNamespaceUri();
                    }
                    else // We had a prefix for this attribute
                    {
                        // A prefixed name is kept whole. Its prefix is registered on context with
                        // the node's GetNamespacePrefix value. The first time that prefix appears
                        // in the current item, RemovePendingValue is called with it.
                        extName = elem.GetName();
                        string extPfx = TextHelper.Slice(extName, 0, nsIndex);

                        context.AddNamespace(extPfx, elem.GetNamespacePrefix());
                        if (seenKeys.Lookup(extPfx) == null)
                        {
                            context.RemovePendingValue(extPfx);
                            seenKeys.Exchange(extPfx, "");
                        }
                    }
                }
                else
                {
                    // Nested elements skip the colon check. Their name is the parent's prefix,
                    // which ends in "_", plus their GetNamespaceUri value.
                    extName = pfx + elem.GetNamespaceUri();
                }

                // The text is read now but appended only after the attributes and children, so a
                // parent's own value lands after its descendants' values.
                string this_value = elem.textBuffer.Mz();

                extraPfx = extName + "_";

                // Atom content_properties contributes only its children, which are named with no
                // prefix at all. Its own attributes and text are dropped.
                if ((feedStyle == (int)FeedStyle.ATOM) && extName.Equals("atom:content_properties"))
                {
                    firstTime = false;
                    bSpecialParentProps = false;
                    extraPfx = "";
                }

                int i;
                // This first pass only detects Atom content typed application/xml. Such an element
                // drops its attributes and text but still adds its children under "atom:content_".
                for (i = 0; i < elem.attributes.CountItems(); i++)
                {
                    XmlAttribute2 at = (XmlAttribute2)elem.attributes.GetItem(i);
                    string key = at.localName;
                    string val = at.w;
                    if ((feedStyle == (int)FeedStyle.ATOM) && extName.Equals("atom:content") && key.Equals("type") && val.Equals("application/xml"))
                    {
                        firstTime = false;
                        bSpecialParentProps = false;
                    }
                }

                // The loop stops at once when the first pass disabled parent properties. Pairs
                // with a null name or value are skipped.
                for (i = 0; ((i < elem.attributes.CountItems()) && bSpecialParentProps); i++)
                {
                    XmlAttribute2 at = (XmlAttribute2)elem.attributes.GetItem(i);
                    string key = at.localName;
                    string val = at.w;
                    if (key == null || val == null)
                        continue;
                    context.AppendAttr(extName + "@" + key, val);
                }

                ObjectList3 children = elem.GetChildren();
                if ((children.CountItems() > 0) && (bSubElem))
                {
                    for (int j = 0; j < children.CountItems(); j++)
                    {
                        XmlNode celt = (XmlNode)children.GetObject(j);
                        addComponent(extraPfx, context, celt);
                    }
                }

                if (firstTime)
                {
                    context.AppendAttr(extName, this_value);
                }
            }
            catch (RSBException)
            {
            }
        }

        public void OnRawData(byte[] data)
        {
        }

        public void OnEntity(string name)
        {
        }

        /// <summary>
        /// Examines the scanner's open node. A node whose GetNamespaceUri value equals tag is an
        /// item: unless stopped, it is counted, flattened into svcMgr.CurrentOutput(), dispatched,
        /// and then cleared. Any other node either latches an error reported by the feed itself or,
        /// as a direct child of root, is added to svcMgr.CurrentItem(), with "info" going through
        /// rollup. The item test comes first, so items under root never reach the root branch.
        /// </summary>
        public void HandleFeedElement(string source, string location, string currentLocation, bool bUrl)
        {

            XmlNode doc = xmlScanner.openNode;
            AttributeItem context = svcMgr.CurrentOutput();

            string startPath = doc.GetNamespaceUri();
            string compName = doc.GetNamespacePrefix();

            // The Atom namespace is registered on every call once Atom is detected. An
            // RSBException from AddNamespace is ignored.
            if (feedStyle == (int)FeedStyle.ATOM)
            {
                try
                {
                    context.AddNamespace("atom", "http://www.w3.org/2005/Atom");
                }
                catch (RSBException)
                {
                }
            }

            if (startPath.Equals(tag))
            {
                seenKeys = new ObjectTable();
                if ((maxSize != -1 && recordCount >= maxSize) || ecode != null || bStop)
                {
                    return;
                }
                else
                {
                    recordCount++;
                }

                ObjectList3 items = doc.GetChildren();

                for (int i = 0; i < items.CountItems(); i++)
                {
                    XmlNode child_elem = (XmlNode)items.GetObject(i);

                    addComponent("", context, child_elem);

                }

                vars.Clear();
                // A BreakOutsideLoopException from the handler stops all later items. Any other
                // RSBException latches its code and message, which also stops them.
                try
                {
                    svcMgr.DispatchToHandler(context);
                }
                catch (BreakOutsideLoopException)
                {
                    bStop = true;
                }
                catch (RSBException ex)
                {
                    ecode = ex.GetCode();
                    emessage = ex.GetMessage();
                }
                try
                {
                    // Runs whether or not dispatch failed, so the shared output context never
                    // carries one item's attributes into the next.
                    context.ClearAttr("*");
                }
                catch (RSBException)
                {
                }
            }

            else
            {

                // An ecode or emessage element in FeedProvider.BaseNamespace sets the error state
                // directly. A non-null ecode then refuses every later item.
                if (TextHelper.EqualsIgnoreCase(startPath, "ecode") && TextHelper.EqualsIgnoreCase(compName, FeedProvider.BaseNamespace))
                {
                    ecode = doc.textBuffer.Mz();
                }

                else if (TextHelper.EqualsIgnoreCase(startPath, "emessage") && TextHelper.EqualsIgnoreCase(compName, FeedProvider.BaseNamespace))
                {
                    emessage = doc.textBuffer.Mz();
                }

                else if (doc.GetParent() != null && doc.GetParent().GetNamespaceUri().Equals(root))
                {
                    AttributeItem currentContext = svcMgr.CurrentItem();

                    if (doc.GetName().Equals("info"))
                    {
                        rollup(currentContext, doc);
                    }
                    else
                    {
                        addComponent("", currentContext, doc);
                    }
                }
            }
        }

        /// <summary>
        /// Copies each attribute of an info element to "info:operation@" plus its name on context,
        /// replacing earlier values. Each input, output or attr child then yields five properties
        /// with defaults. An input child with only name="id" gives "info:input@name"="id",
        /// description and default as "", "info:input@xs:type"="string" and
        /// "info:input@key"="false", all collected in props.
        /// </summary>
        private void rollup(AttributeItem context, XmlNode elem)
        {
            int i = 0;
            for (i = 0; i < elem.attributes.CountItems(); i++)
            {
                XmlAttribute2 r = (XmlAttribute2)elem.attributes.GetItem(i);

                string key = r.localName;
                string value = r.w;

                context.ReplaceAttr("info:operation@" + key, value);
            }

            ObjectList3 inputs = elem.GetChildren();

            for (i = 0; i < inputs.CountItems(); i++)
            {
                XmlNode input = (XmlNode)inputs.GetObject(i);

                if (input.GetNamespaceUri().Equals("input") || (input.GetNamespaceUri().Equals("output")) || (input.GetNamespaceUri().Equals("attr")))
                {
                    ObjectTable props = new ObjectTable();
                    string localName = "info:" + input.GetNamespaceUri();
                    getValue("name", input.attributes, "", props, localName);
                    getValue("description", input.attributes, "", props, localName);
                    getValue("default", input.attributes, "", props, localName);
                    getValue("xs:type", input.attributes, "string", props, localName);
                    getValue("key", input.attributes, "false", props, localName);

                    ArrayListCursor propsEnum = props.KeyList();
                    while (propsEnum.IsAtEnd())
                    {
                        string key = (string)propsEnum.NextItem();
                        string value = (string)props.Lookup(key);

                        context.AddAttrValue(key, value);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the value of the first attribute whose GetLocalName equals name, under localName
        /// + "@" + name. An index that reaches CountItems means no match broke the loop, so def is
        /// stored instead. An empty list therefore always yields def.
        /// </summary>
        private void getValue(string name, ObjectList3 v, string def, ObjectTable props, string localName)
        {
            int i = 0;

            for (i = 0; i < v.CountItems(); i++)
            {
                XmlAttribute2 p = (XmlAttribute2)v.GetObject(i);
                if (p.GetLocalName().Equals(name))
                {
                    props.Exchange(localName + "@" + name, p.GetValue());
                    break;
                }
            }
            if (i >= v.CountItems())
            {
                props.Exchange(localName + "@" + name, def);
            }
        }

        public void OnComment(string comment)
        {
        }

        public void OnProcessingInstruction(int number, string data)
        {
        }

        public void OnDocTypeStart(string name, string[] ids)
        {
        }

        public void OnCharacterEntity(string name)
        {
        }

        public void OnEndDocType(string name)
        {
        }

        public void OnCdataStart(string name)
        {
        }

        /// <summary>
        /// Only CDATA sections are kept, keyed by the open node. A second CDATA in the same node
        /// replaces the first.
        /// </summary>
        public void OnTextData(string kind, string value)
        {
            if (kind.Equals("CDATA"))
            {
                vars.Exchange(xmlScanner.openNode.GetNamespaceUri(), value);
            }
        }

        /// <summary>
        /// The style is decided once, by the first channel, feed or entry start tag, and later tags
        /// never change it. RSS sets items to "item" under "channel". An Atom feed uses "entry"
        /// under "feed". A bare entry leaves root empty. NamespacePrefix stays "rss:" unless Atom
        /// is found.
        /// </summary>
        public void OnStartElement(string prefix, string strTagName, string uri, bool empty)
        {

            if (feedStyle == (int)FeedStyle.NONE)
            {
                if (strTagName.Equals("channel"))
                {
                    feedStyle = (int)FeedStyle.RSS;
                    tag = "item";
                    root = "channel";
                }
                else if (strTagName.Equals("feed"))
                {
                    feedStyle = (int)FeedStyle.ATOM;
                    tag = "entry";
                    root = "feed";
                    NamespacePrefix = "atom:";
                }
                else if (strTagName.Equals("entry"))
                {
                    feedStyle = (int)FeedStyle.ATOM;
                    tag = "entry";
                    root = "";
                    NamespacePrefix = "atom:";
                }
            }
        }

        public void OnEndElement(string prefix, string strTagName)
        {
        }

        /// <summary>
        /// Null means no parse error, handler error or feed-reported ecode has been latched.
        /// </summary>
        public string GetErrorCode()
        {
            return ecode;
        }

        public string GetErrorMessage()
        {
            return emessage;
        }

    }
}
