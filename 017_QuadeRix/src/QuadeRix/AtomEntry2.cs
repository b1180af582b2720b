/*
 * Wraps one Atom entry's element tree and reads and writes its fields through short path strings,
 * where '/' separates nested child elements and an '@' suffix names an attribute on the last
 * element. GetValue, SetValue and RemoveValue walk Root by these paths: SetValue creates missing
 * elements and RemoveValue prunes elements left empty. Title, content, summary and rights also
 * carry a type attribute, which SetTypeAttribute keeps in step, and info holds a fallback kind for
 * each when the attribute is absent. The serialized text is cached in info.Label and rebuilt by
 * WriteEntry whenever Stale is set, while LoadXml replaces the tree from text and marks the cache
 * fresh.
 */
using System;

namespace QuadeRix
{
    internal class AtomEntry2 : EdiNodeBase
    {
        // Constants
        public const string AtomNamespace = "http://www.w3.org/2005/Atom/";
        /// <summary>
        /// Type kinds 0 to 3 are the values that ParseType returns and TypeToString writes back as
        /// text, html, xhtml and application/xml; GetTypeKind returns -1 instead when no type
        /// attribute exists.
        /// </summary>
        protected internal const int TypeText = 0;
        protected internal const int TypeHtml = 1;
        protected internal const int TypeXhtml = 2;
        protected internal const int TypeXml = 3;
        /// <summary>
        /// Path constants follow the GetValue syntax, so "author/email" is the email child of
        /// author and "link@href" is the href attribute of the link element.
        /// </summary>
        public const string AuthorEmail = "author/email";
        public const string AuthorName = "author/name";
        public const string AuthorUri = "author/uri";
        public const string CategoryLabel = "category@label";
        public const string CategoryScheme = "category@scheme";
        public const string CategoryTerm = "category@term";
        public const string Content = "content";
        public const string ContentType = "content@type";
        public const string ContributorEmail = "contributor/email";
        public const string ContributorName = "contributor/name";
        public const string ContributorUri = "contributor/uri";
        public const string Copyright = "copyright";
        public const string Created = "created";
        public const string Id = "id";
        public const string Issued = "issued";
        public const string LinkHref = "link@href";
        public const string LinkHreflang = "link@hreflang";
        public const string LinkLength = "link@length";
        public const string LinkRel = "link@rel";
        public const string LinkTitle = "link@title";
        public const string LinkType = "link@type";
        public const string Modified = "modified";
        public const string Published = "published";
        public const string Rights = "rights";
        public const string RightsType = "rights@type";
        public const string Source4 = "source";
        public const string Summary = "summary";
        public const string SummaryType = "summary@type";
        public const string Title4 = "title";
        public const string TitleType = "title@type";
        public const string Updated = "updated";

        // Fields
        public int Position2;
        /// <summary>
        /// Parent whose child nodes are the entry's elements; every path lookup starts here.
        /// </summary>
        protected internal XmlNode Root;
        private XmlNode feed;
        /// <summary>
        /// True when info.Label may not match the tree, so GetSerializedContent must rebuild the
        /// text; cleared after serialization and by LoadXml.
        /// </summary>
        public bool Stale;
        /// <summary>
        /// Written by WriteEntry as xmlns attributes on the opening entry tag.
        /// </summary>
        private ElementList namespaceDecls;
        /// <summary>
        /// Label caches the serialized text, and Offset, Length, Width and Height hold the fallback
        /// type kinds for content, rights, summary and title respectively.
        /// </summary>
        private LimitedStream.SourceInfo info;

        // Methods
        public AtomEntry2(string title)
            : this(title, "", "")
        {
        }

        public AtomEntry2(string title, string content)
            : this(title, content, "")
        {
        }

        /// <summary>
        /// Builds an empty entry through the four-argument constructor, then fills the fields; an
        /// empty argument goes through SetValue to RemoveValue, so it leaves no element behind.
        /// </summary>
        public AtomEntry2(string title, string content, string linkHref)
            : this(null, null, -1, "")
        {
            this.SetTitle(title);
            this.SetContent(content);
            this.SetLinkHref(linkHref);
        }

        public AtomEntry2()
            : this(null, null, -1, "")
        {
        }

        /// <summary>
        /// Resets every field before applying the arguments, so the fallback type kinds all start
        /// at 0 (text).
        /// </summary>
        public AtomEntry2(XmlNode root, XmlNode feed, int position, string rawContent)
        {
            this.info.Offset = 0;
            this.info.Length = 0;
            this.info.Width = 0;
            this.info.Height = 0;
            this.Position2 = -1;
            this.Root = null;
            this.feed = null;
            this.Stale = true;
            this.info.Label = "";
            this.namespaceDecls = new ElementList();
            if (root == null)
            {
                // Without a supplied root, a fresh node named entry is built with no children, so
                // the entry starts empty.
                root = new XmlNode(feed, "", "entry", "", "entry", new ElementList(), new ElementList(), -1, -1);
            }
            this.Root = root;
            this.feed = feed;
            this.Position2 = position;
            // Non-empty raw text is taken as the current serialization, so GetSerializedContent
            // returns it unchanged until an edit sets Stale.
            if (rawContent.Length > 0)
            {
                this.Stale = false;
            }
            this.info.Label = rawContent;
        }

        public XmlNode GetRoot()
        {
            return this.Root;
        }

        public XmlNode GetFeed()
        {
            return (XmlNode)this.feed;
        }

        public void SetFeed(XmlNode feed)
        {
            this.feed = feed;
        }

        public void SetNamespaceDecls(ElementList decls)
        {
            this.namespaceDecls = decls;
        }

        /// <summary>
        /// Linear search of the node's children list for the first entry whose key equals name with
        /// ordinal, case-sensitive comparison; returns null when nothing matches.
        /// </summary>
        protected internal PropertyEntry FindAttribute(ElementList attributes, string name)
        {
            for (int index = 0; index < attributes.GetCount(); index++)
            {
                if (((PropertyEntry)attributes.GetAt(index)).GetKey() == name)
                {
                    return (PropertyEntry)attributes.GetAt(index);
                }
            }
            return null;
        }

        /// <summary>
        /// Expects a path of the form element@attribute with a single level under Root, and returns
        /// -1 when the element or its attribute is missing.
        /// </summary>
        public int GetTypeKind(string path)
        {
            XmlNode node = this.Root;
            string attributeName = EncodingHelper.SubstringFrom(path, path.IndexOf("@") + 1);
            path = EncodingHelper.Substring(path, 0, path.IndexOf("@"));
            node = (XmlNode)node.FindChild(path);
            if (node == null || FindAttribute(node.children, attributeName) == null)
            {
                return -1;
            }
            // A title carrying type="HTML" gives 1, because ParseType ignores case; an unknown
            // value such as "foo" gives 0.
            return this.ParseType(FindAttribute(node.children, attributeName).GetContent());
        }

        /// <summary>
        /// Walks Root one segment at a time and returns "" as soon as an element is missing. For
        /// "author/name" it descends author then name and returns its text; for "link@href" it
        /// returns the href attribute of link.
        /// </summary>
        public string GetValue(string path)
        {
            string[] parts = (string[])EncodingHelper.SplitTextDefault(path, "/");
            XmlNode node = this.Root;
            string attributeName = "";
            for (int index = 0; index < parts.Length; index++)
            {
                string part = parts[index];
                // Only an '@' after the first character splits off an attribute name, so a segment
                // starting with '@' is looked up whole as an element name.
                if (part.IndexOf("@") > 0)
                {
                    attributeName = EncodingHelper.SubstringFrom(part, part.IndexOf("@") + 1);
                    part = EncodingHelper.Substring(part, 0, part.IndexOf("@"));
                }
                node = (XmlNode)node.FindChild(part);
                if (node == null)
                {
                    return "";
                }
            }
            // An attribute path returns the attribute content and never the element text, and a
            // missing attribute also gives "".
            if (attributeName.Length > 0)
            {
                if (FindAttribute(node.children, attributeName) == null)
                {
                    return "";
                }
                return FindAttribute(node.children, attributeName).GetContent();
            }
            return node.GetTextContent();
        }

        /// <summary>
        /// Reads the AuthorEmail path, the email element under author.
        /// </summary>
        public string GetLookupText()
        {
            return GetValue(AuthorEmail);
        }

        public string GetAuthorName()
        {
            return GetValue("author/name");
        }

        public string GetAuthorUri()
        {
            return GetValue("author/uri");
        }

        public string GetCategoryLabel()
        {
            return GetValue("category@label");
        }

        /// <summary>
        /// Reads the scheme attribute of the category element.
        /// </summary>
        public string GetDotNetLabelText()
        {
            return GetValue("category@scheme");
        }

        /// <summary>
        /// Reads the term attribute of the category element.
        /// </summary>
        public string GetOsMajorVersion()
        {
            return GetValue(CategoryTerm);
        }

        /// <summary>
        /// Reads the text of the content element.
        /// </summary>
        public string GetFrameworkLabel()
        {
            return GetValue(Content);
        }

        /// <summary>
        /// An explicit content@type attribute wins; otherwise the kind last given to SetContentType
        /// (0 by default) is returned.
        /// </summary>
        public int GetContentType()
        {
            int kind = GetTypeKind("content@type");
            return (kind == -1) ? this.info.Offset : kind;
        }

        public string GetContributorEmail()
        {
            return GetValue("contributor/email");
        }

        public string GetContributorName()
        {
            return GetValue("contributor/name");
        }

        public string GetContributorUri()
        {
            return GetValue("contributor/uri");
        }

        public string GetCopyright()
        {
            return GetValue("copyright");
        }

        public string GetCreated()
        {
            return GetValue("created");
        }

        public string GetId()
        {
            return GetValue("id");
        }

        public string GetIssued()
        {
            return GetValue("issued");
        }

        public string GetLinkHref()
        {
            return GetValue("link@href");
        }

        public string GetLinkHreflang()
        {
            return GetValue("link@hreflang");
        }

        public string GetLinkLength()
        {
            return GetValue("link@length");
        }

        public string GetLinkRel()
        {
            return GetValue("link@rel");
        }

        public string GetLinkTitle()
        {
            return GetValue("link@title");
        }

        public string GetLinkType()
        {
            return GetValue("link@type");
        }

        public string GetModified()
        {
            return GetValue("modified");
        }

        public string GetPublished()
        {
            return GetValue("published");
        }

        public string GetRights()
        {
            return GetValue("rights");
        }

        /// <summary>
        /// Falls back to info.Length, the kind last given to SetRightsType.
        /// </summary>
        public int GetRightsType()
        {
            int kind = GetTypeKind("rights@type");
            return (kind == -1) ? this.info.Length : kind;
        }

        public string GetSource()
        {
            return GetValue("source");
        }

        public string GetSummary()
        {
            return GetValue("summary");
        }

        /// <summary>
        /// Falls back to info.Width, the kind last given to SetSummaryType.
        /// </summary>
        public int GetSummaryType()
        {
            int kind = GetTypeKind("summary@type");
            return (kind == -1) ? this.info.Width : kind;
        }

        public string GetTitle()
        {
            return GetValue("title");
        }

        /// <summary>
        /// Falls back to info.Height, the kind last given to SetTitleType.
        /// </summary>
        public int GetTitleType()
        {
            int kind = GetTypeKind("title@type");
            return (kind == -1) ? this.info.Height : kind;
        }

        public string GetUpdated()
        {
            return GetValue("updated");
        }

        public void SetAuthorEmail(string value)
        {
            this.SetValue(AuthorEmail, value);
        }

        public void SetAuthorName(string value)
        {
            this.SetValue("author/name", value);
        }

        public void SetAuthorUri(string value)
        {
            this.SetValue("author/uri", value);
        }

        public void SetCategoryLabel(string value)
        {
            this.SetValue("category@label", value);
        }

        public void SetCategoryScheme(string value)
        {
            this.SetValue("category@scheme", value);
        }

        public void SetCategoryTerm(string value)
        {
            this.SetValue(CategoryTerm, value);
        }

        /// <summary>
        /// After setting the text, the current type (attribute or fallback) is written back as an
        /// attribute. For example, SetContent("hi") on a new entry creates content with text hi and
        /// type="text"; an empty value removes the element instead.
        /// </summary>
        public void SetContent(string value)
        {
            this.SetValue("content", value);
            this.SetTypeAttribute("content@type", this.GetContentType(), value.Length == 0);
        }

        /// <summary>
        /// Stores the kind as the fallback and writes the attribute only if a content element
        /// already exists; otherwise the kind applies when content is later set.
        /// </summary>
        public void SetContentType(int type)
        {
            this.info.Offset = type;
            this.SetTypeAttribute("content@type", type, false);
        }

        public void SetContributorEmail(string value)
        {
            this.SetValue("contributor/email", value);
        }

        public void SetContributorName(string value)
        {
            this.SetValue("contributor/name", value);
        }

        public void SetContributorUri(string value)
        {
            this.SetValue("contributor/uri", value);
        }

        public void SetCopyright(string value)
        {
            this.SetValue("copyright", value);
        }

        public void SetCreated(string value)
        {
            this.SetValue("created", value);
        }

        public void SetId(string value)
        {
            this.SetValue("id", value);
        }

        public void SetIssued(string value)
        {
            this.SetValue("issued", value);
        }

        public void SetLinkHref(string value)
        {
            this.SetValue("link@href", value);
        }

        public void SetLinkHreflang(string value)
        {
            this.SetValue("link@hreflang", value);
        }

        public void SetLinkLength(string value)
        {
            this.SetValue("link@length", value);
        }

        public void SetLinkRel(string value)
        {
            this.SetValue("link@rel", value);
        }

        public void SetLinkTitle(string value)
        {
            this.SetValue("link@title", value);
        }

        public void SetLinkType(string value)
        {
            this.SetValue("link@type", value);
        }

        public void SetModified(string value)
        {
            this.SetValue("modified", value);
        }

        public void SetPublished(string value)
        {
            this.SetValue("published", value);
        }

        /// <summary>
        /// Works like SetContent but for rights, and falls back to the rights kind.
        /// </summary>
        public void SetRights(string value)
        {
            this.SetValue("rights", value);
            this.SetTypeAttribute("rights@type", this.GetRightsType(), value.Length == 0);
        }

        public void SetRightsType(int type)
        {
            this.info.Length = type;
            this.SetTypeAttribute("rights@type", type, false);
        }

        public void SetSource(string value)
        {
            this.SetValue("source", value);
        }

        /// <summary>
        /// Works like SetContent but for summary, and falls back to the summary kind.
        /// </summary>
        public void SetSummary(string value)
        {
            this.SetValue("summary", value);
            this.SetTypeAttribute("summary@type", this.GetSummaryType(), value.Length == 0);
        }

        public void SetSummaryType(int type)
        {
            this.info.Width = type;
            this.SetTypeAttribute("summary@type", type, false);
        }

        /// <summary>
        /// Works like SetContent but for title, and falls back to the title kind.
        /// </summary>
        public void SetTitle(string value)
        {
            this.SetValue("title", value);
            this.SetTypeAttribute("title@type", this.GetTitleType(), value.Length == 0);
        }

        public void SetTitleType(int type)
        {
            this.info.Height = type;
            this.SetTypeAttribute("title@type", type, false);
        }

        public void SetUpdated(string value)
        {
            this.SetValue("updated", value);
        }

        /// <summary>
        /// Splits "element@attribute" and then creates or updates that attribute with the text form
        /// of type, for example 1 becomes "html". It never creates the element itself.
        /// </summary>
        private void SetTypeAttribute(string path, int type, bool removeElement)
        {
            XmlNode node = this.Root;
            string attributeName = "";
            attributeName = EncodingHelper.SubstringFrom(path, path.IndexOf("@") + 1);
            path = EncodingHelper.Substring(path, 0, path.IndexOf("@"));
            // With removeElement set the element is dropped from Root first, so the lookup below
            // normally finds nothing and no attribute is written.
            if (removeElement)
            {
                this.Root.RemoveChildByName(path);
            }
            if (node.FindChild(path) != null)
            {
                node = (XmlNode)node.FindChild(path);
            }
            else
            {
                // A missing element means nothing to tag, so the method returns without marking
                // Stale.
                return;
            }
            PropertyEntry entry = null;
            entry = this.FindAttribute(node.children, attributeName);
            if (entry == null)
            {
                entry = new PropertyEntry(attributeName, "", "", this.TypeToString(type));
                node.children.Add(entry);
            }
            else
            {
                entry.Content = this.TypeToString(type);
            }
            this.Stale = true;
        }

        /// <summary>
        /// Setting "" is the same as removing the path. Otherwise each missing segment is created
        /// in the Atom namespace, so "author/email" on an empty entry adds author, then email under
        /// it, and then sets the email text.
        /// </summary>
        public void SetValue(string path, string value)
        {
            if (value.Length == 0)
            {
                this.RemoveValue(path);
                return;
            }
            string[] parts = (string[])EncodingHelper.SplitTextDefault(path, "/");
            XmlNode node = this.Root;
            string attributeName = "";
            for (int index = 0; index < parts.Length; index++)
            {
                string part = parts[index];
                if (part.IndexOf("@") > 0)
                {
                    attributeName = EncodingHelper.SubstringFrom(part, part.IndexOf("@") + 1);
                    part = EncodingHelper.Substring(part, 0, part.IndexOf("@"));
                }
                if (node.FindChild(part) != null)
                {
                    node = (XmlNode)node.FindChild(part);
                    continue;
                }
                XmlNode child = new XmlNode();
                child.SetName("", part, "http://www.w3.org/2005/Atom/");
                node.AppendChild(child);
                // After appending, the child is found again by name so that node becomes the
                // element just added.
                node = (XmlNode)node.FindChild(part);
            }
            // An attribute path sets only the attribute on the last element and leaves its text
            // alone.
            if (attributeName.Length > 0)
            {
                PropertyEntry entry = null;
                entry = this.FindAttribute(node.children, attributeName);
                if (entry == null)
                {
                    entry = new PropertyEntry(attributeName, "", "", value);
                    node.children.Add(entry);
                }
                else
                {
                    entry.Content = value;
                }
            }
            else
            {
                node.SetTextContent(value);
                this.Stale = true;
            }
        }

        /// <summary>
        /// Returns with no change if any element on the path is missing, and also if a named
        /// attribute is absent.
        /// </summary>
        private void RemoveValue(string path)
        {
            string[] parts = (string[])EncodingHelper.SplitTextDefault(path, "/");
            XmlNode node = this.Root;
            string attributeName = "";
            for (int index = 0; index < parts.Length; index++)
            {
                string part = parts[index];
                if (part.IndexOf("@") > 0)
                {
                    attributeName = EncodingHelper.SubstringFrom(part, part.IndexOf("@") + 1);
                    part = EncodingHelper.Substring(part, 0, part.IndexOf("@"));
                }
                if (node.FindChild(part) != null)
                {
                    node = (XmlNode)node.FindChild(part);
                    continue;
                }
                return;
            }
            if (attributeName.Length > 0)
            {
                PropertyEntry entry = this.FindAttribute(node.children, attributeName);
                if (entry == null)
                {
                    return;
                }
                node.children.Remove(entry);
            }
            // Prunes upward at most one level per path segment, so it never goes above the top
            // element of the path. Each step stops at a node that still has child elements or has
            // any attribute other than type. For "author/name", name is removed and then author
            // too, if it has become empty.
            for (int index = parts.Length - 1; index >= 0; index--)
            {
                if ((node.GetDotNetLabelText() != 0) || ((node.children.GetCount() != 0) && !this.HasOnlyTypeAttributes(node.children)))
                {
                    break;
                }
                XmlNode emptyNode = node;
                node = (XmlNode)node.GetParent();
                node.RemoveChild(emptyNode);
            }
            this.Stale = true;
        }

        /// <summary>
        /// Returns true when every entry's key is "type", which includes an empty list.
        /// </summary>
        private bool HasOnlyTypeAttributes(ElementList attributes)
        {
            bool onlyType = true;
            for (int index = 0; index < attributes.GetCount(); index++)
            {
                if (((PropertyEntry)attributes.GetItem(index)).GetKey() != "type")
                {
                    onlyType = false;
                }
            }
            return onlyType;
        }

        /// <summary>
        /// GetDotNetLabelText on Root is used here as its child count, so an entry with no elements
        /// serializes to "".
        /// </summary>
        public string GetSerializedContent()
        {
            if ((this.Root != null) && (this.Root.GetDotNetLabelText() != 0))
            {
                // Rebuilds only when an edit marked the cache stale or there is no cached text;
                // otherwise it returns the raw text from the constructor or LoadXml as is.
                if (this.Stale || this.info.Label == null || this.info.Label.Length <= 0)
                {
                    ByteBuffer5 buffer = new ByteBuffer5();
                    this.WriteEntry(buffer);
                    this.info.Label = buffer.DecodeAll() as string;
                }
                this.Stale = false;
                return this.info.Label;
            }
            return "";
        }

        /// <summary>
        /// Parses the text with the Atom namespace as default and swaps in the parsed root. The
        /// cache becomes the given text exactly, not a reserialization.
        /// </summary>
        public virtual void LoadXml(string xml)
        {
            SessionBase parser = new XmlParser(this, new object());
            ((XmlParser)parser).SetDefaultNamespace("http://www.w3.org/2005/Atom/");
            ((XmlParser)parser).ParseFragment(xml, true, false);
            // When Position2 is above -1, feed must already be set, because the parsed root is
            // inserted into it at that index.
            if (this.Position2 > -1)
            {
                feed.InsertChildAt(((XmlParser)parser).rootNode, this.Position2);
            }
            this.Root = ((XmlParser)parser).rootNode;
            this.info.Label = xml;
            this.Stale = false;
        }

        /// <summary>
        /// Writes the entry with CRLF line breaks and tab indents. A standalone entry gets an XML
        /// declaration, while one inside a feed is indented one tab and has none.
        /// </summary>
        public void WriteEntry(ByteBuffer5 buffer)
        {
            string indent = "";
            if (this.feed != null)
            {
                indent = "\t";
            }
            else
            {
                buffer.AppendText("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            }
            buffer.AppendText("\r\n" + indent + "<entry");
            for (int index = 0; index < this.namespaceDecls.GetCount(); index++)
            {
                XmlAttribute decl = (XmlAttribute)this.namespaceDecls.GetItem(index);
                buffer.AppendText(" xmlns");
                // A declaration named xmlns becomes the default namespace xmlns="..."; any other
                // name becomes xmlns:name="...".
                if (decl.GetName() != "xmlns")
                {
                    buffer.AppendText(":");
                    buffer.AppendText(decl.GetName());
                }
                buffer.AppendText("=\"");
                buffer.AppendText(decl.GetValue());
                buffer.AppendText("\"");
            }
            buffer.AppendText(">");
            this.WriteChildren(this.Root, buffer, indent + "\t");
            buffer.AppendText("\r\n" + indent + "</entry>");
        }

        /// <summary>
        /// Writes each child element and its attributes recursively, indenting one tab deeper per
        /// level.
        /// </summary>
        private void WriteChildren(XmlNode parent, ByteBuffer5 buffer, string indent)
        {
            // GetDotNetLabelText is used as the child count here, which bounds the GetChildAt
            // loop.
            for (int index = 0; index < parent.GetDotNetLabelText(); index++)
            {
                XmlNode child = (XmlNode)parent.GetChildAt(index);
                // child.GetPrefix() is what gets written as the tag name, in both the opening and
                // the closing tag.
                buffer.AppendText("\r\n" + indent + "<" + child.GetPrefix());
                for (int attributeIndex = 0; attributeIndex < child.children.GetCount(); attributeIndex++)
                {
                    PropertyEntry attribute = (PropertyEntry)child.children.GetAt(attributeIndex);
                    string attributeName = (attribute.GetPrefix().Length > 0) ? (attribute.GetPrefix() + ":" + attribute.GetKey()) : attribute.GetKey();
                    buffer.AppendText(" " + attributeName + "=\"" + attribute.GetContent() + "\"");
                }
                // An element with no child elements and empty text is written as self-closing, for
                // example <link href="x"/>.
                if ((child.GetDotNetLabelText() == 0) && (child.GetTextContent() == String.Empty))
                {
                    buffer.AppendText("/>");
                }
                else
                {
                    buffer.AppendText(">");
                    // A leaf puts its text and closing tag on the same line; an element with
                    // children closes on its own indented line after the recursion.
                    if (child.GetDotNetLabelText() <= 0)
                    {
                        if (child.GetTextContent() != String.Empty)
                        {
                            this.WriteTextValue(child, buffer);
                            buffer.AppendText("</" + child.GetPrefix() + ">");
                        }
                        continue;
                    }
                    this.WriteChildren(child, buffer, indent + "\t");
                    buffer.AppendText("\r\n" + indent + "</" + child.GetPrefix() + ">");
                }
            }
        }

        /// <summary>
        /// The type attribute decides the text form: text and html are entity-escaped, xhtml is
        /// wrapped in a div if needed, and application/xml or a missing type is written raw.
        /// </summary>
        private void WriteTextValue(XmlNode node, ByteBuffer5 buffer)
        {
            string value;
            if (this.FindAttribute(node.children, "type") == null)
            {
                buffer.AppendText(node.GetTextContent());
                return;
            }
            value = this.FindAttribute(node.children, "type").GetContent();
            switch (this.ParseType(value))
            {
                case 0:
                case 1:
                    buffer.AppendText(EscapeText(node.GetTextContent(), false));
                    return;

                case 2:
                    value = node.GetTextContent();
                    // The text is wrapped unless a "div" appears before the first '>'. So
                    // "<div>x</div>" is kept as is (the '>' at index 4 follows the div at 1),
                    // while "<p>div</p>" is wrapped (the '>' at 2 precedes the div at 3).
                    if ((value.IndexOf("div") < 0) || (value.IndexOf(">") < value.IndexOf("div")))
                    {
                        value = "<div xmlns=\"http://www.w3.org/1999/xhtml\">" + value + "</div>";
                    }
                    buffer.AppendText(value);
                    return;

                case 3:
                    buffer.AppendText(node.GetTextContent());
                    return;
            }
            buffer.AppendText(node.GetTextContent());
        }

        /// <summary>
        /// Replaces &lt;, &gt; and &amp; with entities, and double quotes only when escapeQuotes is
        /// set. With false, a&lt;b &amp; "c" becomes a&amp;lt;b &amp;amp; "c".
        /// </summary>
        private static string EscapeText(string text, bool escapeQuotes)
        {
            TextBuffer3 buffer = new TextBuffer3();
            for (int index = 0; index < text.Length; index++)
            {
                char ch = text[index];
                switch (ch)
                {
                    case '<':
                        buffer.AppendString("&lt;");
                        continue;

                    case '>':
                        buffer.AppendString("&gt;");
                        continue;

                    case '&':
                        buffer.AppendString("&amp;");
                        continue;

                    case '"':
                        if (!escapeQuotes)
                        {
                            buffer.AppendChar(ch);
                            continue;
                        }
                        buffer.AppendString("&quot;");
                        continue;
                }
                buffer.AppendChar(ch);
            }
            return buffer.ToText();
        }

        /// <summary>
        /// This is the reverse of ParseType for kinds 0 to 3; any other number gives "", which is
        /// still written as the attribute value.
        /// </summary>
        private string TypeToString(int type)
        {
            switch (type)
            {
                case 0: return "text";
                case 1: return "html";
                case 2: return "xhtml";
                case 3: return "application/xml";
                default: return "";
            }
        }

        /// <summary>
        /// Matches are case-insensitive, and anything unrecognized, including "text" and "", maps
        /// to 0.
        /// </summary>
        private int ParseType(string type)
        {
            if (EncodingHelper.EqualsIgnoreCaseText(type, "html"))
            {
                return 1;
            }
            if (EncodingHelper.EqualsIgnoreCaseText(type, "xhtml"))
            {
                return 2;
            }
            if (EncodingHelper.EqualsIgnoreCaseText(type, "application/xml"))
            {
                return 3;
            }
            return 0;
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares Root, feed and namespaceDecls with the
        /// original, and edits through either show in both.
        /// </summary>
        public override object Clone()
        {
            object copy = this.MemberwiseClone();
            return copy;
        }

        /// <summary>
        /// Returns the reader's column value for name, cast to string; key1 and key2 do not take
        /// part in the lookup.
        /// </summary>
        internal static object ReadField<T0, T1>(T1 reader, T0 name, int key1, int key2) where T0 : class where T1 : System.Data.Common.DbDataReader
        {
            return reader[name as string];
        }
    }
}
