/*
 * Keeps an Atom feed as an XmlNode tree rooted at state.Decoder, and reads and writes its parts
 * through short path strings. In these paths "/" separates element names and "@" names an
 * attribute on the last element, as in "author/name" or "link@href". GetValue walks the tree and
 * returns "" for anything missing, while SetValue creates missing elements on the way down. An
 * empty value goes to RemoveValue, which also prunes ancestors left empty. The title, subtitle,
 * rights and content types are kept both as a type attribute in the tree and as a cached int, so a
 * type set before its element exists is still applied later. WriteContent writes the tree as
 * indented markup, with the root's non-entry children first and its entry children after.
 */
namespace QuadeRix {
    using System.Collections;

    internal sealed class AtomFeed2 : EdiNodeBase {
        /// <summary>
        /// Element name that WriteNodes compares, ignoring case, against each root child's name to
        /// split the output into feed metadata and entries.
        /// </summary>
        private const string EntryElement = "entry";

        /// <summary>
        /// Codes for the Atom text-construct kinds. TypeToString maps them to "text", "html" and
        /// "xhtml", and the cached type fields start at TypeText (0).
        /// </summary>
        private const int TypeText = 0;
        private const int TypeHtml = 1;
        private const int TypeXhtml = 2;
        /// <summary>
        /// Path constants for GetValue and SetValue. The part before "@" is the element path and
        /// the part after it is the attribute, so "category@term" addresses the term attribute of
        /// the category element directly under the root.
        /// </summary>
        public const string AuthorEmail = "author/email";
        public const string AuthorName = "author/name";
        public const string AuthorUri = "author/uri";
        public const string CategoryLabel = "category@label";
        public const string CategoryScheme = "category@scheme";
        public const string CategoryTerm = "category@term";
        public const string ContentType = "content@type";
        public const string ContributorEmail = "contributor/email";
        public const string ContributorName = "contributor/name";
        public const string ContributorUri = "contributor/uri";
        public const string Generator = "generator";
        public const string Icon = "icon";
        public const string Id = "id";
        public const string LinkHref = "link@href";
        public const string LinkHreflang = "link@hreflang";
        public const string LinkLength = "link@length";
        public const string LinkRel = "link@rel";
        public const string LinkTitle = "link@title";
        public const string LinkType = "link@type";
        public const string Logo = "logo";
        public const string Rights = "rights";
        public const string RightsType = "rights@type";
        public const string Subtitle = "subtitle";
        public const string SubtitleType = "subtitle@type";
        public const string Title6 = "title";
        public const string TitleType = "title@type";
        public const string Updated = "updated";
        /// <summary>
        /// Cached content type that GetContentType returns when the tree has no content@type
        /// attribute; SetContentType writes it.
        /// </summary>
        private int contentType;
        /// <summary>
        /// Same fallback cache, for the subtitle type.
        /// </summary>
        private int subtitleType;
        public bool IsModified;
        /// <summary>
        /// state.Decoder holds the root of the feed tree, and ReadOffset and WriteOffset serve as
        /// the cached rights and title types.
        /// </summary>
        private SocketConnectionBase.SessionState2 state;

        /// <summary>
        /// Starts with an empty root node whose value text is "feed", with every cached type at
        /// TypeText.
        /// </summary>
        public AtomFeed2() {
            this.state = new SocketConnectionBase.SessionState2();
            contentType = 0;
            this.state.ReadOffset = 0;
            subtitleType = 0;
            this.state.WriteOffset = 0;
            IsModified = false;
            this.state.Decoder = new XmlNode();
            this.state.Decoder.SetValueText("feed");
        }

        /// <summary>
        /// Replaces the whole tree but keeps the cached type ints, so getters fall back to them
        /// only where the new tree lacks a type attribute.
        /// </summary>
        public void SetFeed(XmlNode feed) {
            this.state.Decoder = feed;
        }

        public XmlNode GetFeed() {
            return this.state.Decoder;
        }

        /// <summary>
        /// Linear scan of an attribute list that returns the first PropertyEntry whose key matches
        /// name per TextHelper2.Matches, or null if none does. Callers use the result both for
        /// lookups and to choose between adding and updating.
        /// </summary>
        protected internal PropertyEntry FindAttribute(ElementList attributes, string name) {
            for (int i = 0; i < attributes.GetCount(); i++) {
                if (TextHelper2.Matches<string, string>(((PropertyEntry)attributes.GetAt(i)).GetKey(), name, 423, 400)) {
                    return (PropertyEntry)attributes.GetAt(i);
                }
            }
            return null;
        }

        /// <summary>
        /// Splits a path such as "subtitle@type" at its '@' into the element "subtitle" and the
        /// attribute "type", then looks the element up directly under the root and parses the
        /// attribute. A result of -1 means the element or attribute is absent and tells the caller
        /// to use its cached value.
        /// </summary>
        private int GetTypeValue(string path) {
            string attribute = EncodingHelper.SubstringFrom(path,
                ConnectionHandlerBase2.FindTextIndex<string, string>(path, "@", 1007, 903) + 1);
            path = EncodingHelper.Substring(path, 0,
                ConnectionHandlerBase2.FindTextIndex<string, string>(path, "@", 714, 674));
            XmlNode node = this.state.Decoder.FindChild(path);
            if (node != null && FindAttribute(node.children, attribute) != null) {
                return ParseType(FindAttribute(node.children, attribute).GetContent());
            }
            return -1;
        }

        /// <summary>
        /// Resolves a path one "/" segment at a time from the root. The attribute name, once split
        /// off, is read only after the loop, so it applies to the element reached by the last
        /// segment. Returns "" as soon as a segment finds no node, and also when a named attribute
        /// is absent. Example: "author/email" descends root → author → email and returns the email
        /// element's text.
        /// </summary>
        protected internal string GetValue(string path) {
            string[] parts = EncodingHelper.SplitTextDefault(path, "/");
            XmlNode node = this.state.Decoder;
            string attribute = "";
            for (int i = 0; i < parts.Length; i++) {
                string part = parts[i];
                // Only an '@' after the first character splits off an attribute; otherwise the
                // whole segment is taken as a child name.
                int at = ConnectionHandlerBase2.FindTextIndex<string, string>(part, "@", 385, 489);
                if (at > 0) {
                    // When the Substring before the '@' equals "[", the segment takes the indexed
                    // branch. It looks for a further '@' and, if one follows, splits there and
                    // selects the node through SelectNodeCore with the remaining "/" tokens.
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(
                            EncodingHelper.Substring(part, at - 1, at), "[", '̟', '̢')) {
                        if (EventSinkBase6.FindIndexOf<string, string>(part, "@", at + 1, 570, 'ɂ') > at) {
                            at = EventSinkBase6.FindIndexOf<string, string>(part, "@", at + 1, 840, '̰');
                            attribute = EncodingHelper.SubstringFrom(part, at + 1);
                            part = EncodingHelper.Substring(part, 0, at);
                            StringTokenizer2 tokens = new StringTokenizer2(part, "/");
                            if (tokens.HasMoreTokens() && node != null) {
                                node = node.SelectNodeCore(tokens, false);
                            }
                        }
                    } else {
                        // A plain "name@attr" segment: the element is looked up by name and the
                        // attribute is kept for use after the loop.
                        attribute = EncodingHelper.SubstringFrom(part, at + 1);
                        part = EncodingHelper.Substring(part, 0, at);
                        node = node.FindChild(part);
                    }
                } else {
                    node = node.FindChild(part);
                }

                // Any missing step ends the lookup with "", so callers never receive null.
                if (node == null) {
                    return "";
                }
            }

            // When an attribute is named, its content is returned; otherwise the element's own
            // text is.
            if (EncodeStream.GetStringLength<string>(attribute, 159, 168) > 0) {
                PropertyEntry entry = FindAttribute(node.children, attribute);
                if (entry == null) {
                    return "";
                }
                return entry.GetContent();
            }
            return node.GetTextContent();
        }

        public string GetAuthorEmail() {
            return GetValue(AuthorEmail);
        }

        public string GetAuthorName() {
            return GetValue("author/name");
        }

        public string GetAuthorUri() {
            return GetValue(AuthorUri);
        }

        public string GetCategoryLabel() {
            return GetValue("category@label");
        }

        public string GetCategoryScheme() {
            return GetValue("category@scheme");
        }

        /// <summary>
        /// Returns the category term attribute.
        /// </summary>
        public string GetOsMajorVersion() {
            return GetValue("category@term");
        }

        /// <summary>
        /// The type attribute in the tree takes precedence; the cached field is used only when
        /// GetTypeValue reports -1.
        /// </summary>
        public int GetContentType() {
            int type = GetTypeValue(ContentType);
            return type == -1 ? contentType : type;
        }

        /// <summary>
        /// Returns the contributor's email.
        /// </summary>
        public string GetLookupText() {
            return GetValue(ContributorEmail);
        }

        public string GetContributorName() {
            return GetValue(AtomFeed2.ContributorName);
        }

        public string GetContributorUri() {
            return GetValue(ContributorUri);
        }

        public string GetGenerator() {
            return GetValue(Generator);
        }

        public string GetIcon() {
            return GetValue("icon");
        }

        public string GetId() {
            return GetValue("id");
        }

        public string GetLinkHref() {
            return GetValue(AtomFeed2.LinkHref);
        }

        public string GetLinkHreflang() {
            return GetValue(LinkHreflang);
        }

        public string GetLinkLength() {
            return GetValue("link@length");
        }

        public string GetLinkRel() {
            return GetValue("link@rel");
        }

        public string GetLinkTitle() {
            return GetValue(LinkTitle);
        }

        public string GetLinkType() {
            return GetValue(LinkType);
        }

        public string GetLogo() {
            return GetValue("logo");
        }

        public string GetRights() {
            return GetValue("rights");
        }

        /// <summary>
        /// Falls back to state.ReadOffset, where SetRightsType caches the rights type.
        /// </summary>
        public int GetRightsType() {
            int type = GetTypeValue("rights@type");
            return type == -1 ? this.state.ReadOffset : type;
        }

        public string GetSubtitle() {
            return GetValue(Subtitle);
        }

        public int GetSubtitleType() {
            int type = GetTypeValue(SubtitleType);
            return type == -1 ? subtitleType : type;
        }

        public string GetTitle() {
            return GetValue(Title6);
        }

        /// <summary>
        /// Falls back to state.WriteOffset, where SetTitleType caches the title type.
        /// </summary>
        public int GetTitleType() {
            int type = GetTypeValue(AtomFeed2.TitleType);
            return type == -1 ? this.state.WriteOffset : type;
        }

        public string GetUpdated() {
            return GetValue(AtomFeed2.Updated);
        }

        public void SetAuthorEmail(string value) {
            SetValue(AuthorEmail, value);
        }

        public void SetAuthorName(string value) {
            SetValue("author/name", value);
        }

        public void SetAuthorUri(string value) {
            SetValue(AuthorUri, value);
        }

        public void SetCategoryLabel(string value) {
            SetValue("category@label", value);
        }

        public void SetCategoryScheme(string value) {
            SetValue("category@scheme", value);
        }

        public void SetCategoryTerm(string value) {
            SetValue("category@term", value);
        }

        /// <summary>
        /// The type is cached first because SetTypeAttribute writes nothing while the content
        /// element does not exist; GetContentType still reports the value in that case.
        /// </summary>
        public void SetContentType(int value) {
            contentType = value;
            SetTypeAttribute(ContentType, value, false);
        }

        public void SetContributorEmail(string value) {
            SetValue(ContributorEmail, value);
        }

        public void SetContributorName(string value) {
            SetValue(AtomFeed2.ContributorName, value);
        }

        public void SetContributorUri(string value) {
            SetValue(ContributorUri, value);
        }

        public void SetGenerator(string value) {
            SetValue(Generator, value);
        }

        public void SetIcon(string value) {
            SetValue("icon", value);
        }

        public void SetId(string value) {
            SetValue("id", value);
        }

        public void SetLinkHref(string value) {
            SetValue(AtomFeed2.LinkHref, value);
        }

        public void SetLinkHreflang(string value) {
            SetValue(LinkHreflang, value);
        }

        public void SetLinkLength(string value) {
            SetValue("link@length", value);
        }

        public void SetLinkRel(string value) {
            SetValue("link@rel", value);
        }

        public void SetLinkTitle(string value) {
            SetValue(LinkTitle, value);
        }

        public void SetLinkType(string value) {
            SetValue(LinkType, value);
        }

        public void SetLogo(string value) {
            SetValue("logo", value);
        }

        /// <summary>
        /// Writes the text, then re-applies the current rights type as an attribute. For an empty
        /// value, remove is true, which deletes the rights element even though its type attribute
        /// would stop RemoveValue from pruning it.
        /// </summary>
        public void SetRights(string value) {
            SetValue("rights", value);
            SetTypeAttribute("rights@type", GetRightsType(), EncodeStream.GetStringLength<string>(value, 451, 500) == 0);
        }

        public void SetRightsType(int value) {
            this.state.ReadOffset = value;
            SetTypeAttribute("rights@type", value, false);
        }

        /// <summary>
        /// Same pattern as SetRights, for the subtitle.
        /// </summary>
        public void SetSubtitle(string value) {
            SetValue(Subtitle, value);
            SetTypeAttribute(SubtitleType, GetSubtitleType(),
               EncodeStream.GetStringLength<string>(value, 906, 957) == 0);
        }

        public void SetSubtitleType(int value) {
            subtitleType = value;
            SetTypeAttribute(SubtitleType, value, false);
        }

        /// <summary>
        /// Same pattern, for the title. Example: SetTitleType(TypeHtml) on a feed without a title
        /// caches 1 in WriteOffset but writes no attribute. A later SetTitle("x") creates the title
        /// element, GetTitleType returns 1, and type="html" is added at that point.
        /// </summary>
        public void SetTitle(string value) {
            SetValue(Title6, value);
            SetTypeAttribute(AtomFeed2.TitleType, GetTitleType(), EncodeStream.GetStringLength<string>(value, 333, 378) == 0);
        }

        public void SetTitleType(int value) {
            this.state.WriteOffset = value;
            SetTypeAttribute(AtomFeed2.TitleType, value, false);
        }

        public void SetUpdated(string value) {
            SetValue(AtomFeed2.Updated, value);
        }

        /// <summary>
        /// Splits the path at '@' as GetTypeValue does, works only on elements directly under the
        /// root, and sets or adds the type attribute using TypeToString's text. With remove set,
        /// the element is deleted first, so the lookup that follows fails and nothing is written.
        /// </summary>
        private void SetTypeAttribute(string path, int type, bool remove) {
            XmlNode node = this.state.Decoder;
            string attribute = EncodingHelper.SubstringFrom(path,
                ConnectionHandlerBase2.FindTextIndex<string, string>(path, "@", 515, 619) + 1);
            path = EncodingHelper.Substring(path, 0,
                ConnectionHandlerBase2.FindTextIndex<string, string>(path, "@", 93, 53));

            if (remove && this.state.Decoder.FindChild(path) != null) {
                this.state.Decoder.RemoveChildByName(path);
            }

            // With no element there is nothing to mark; the cached type field holds the value
            // until the element appears.
            if (node.FindChild(path) == null) {
                return;
            }
            node = node.FindChild(path);

            PropertyEntry entry = FindAttribute(node.children, attribute);
            if (entry == null) {
                entry = new PropertyEntry(attribute, "", "", TypeToString(type));
                SessionHandler.CollectState<ArrayList, object>(node.children, entry, 304, 341);
            } else {
                entry.Content = TypeToString(type);
            }
        }

        /// <summary>
        /// An empty value (length 0) means removal. Otherwise each segment is resolved or created,
        /// so the final element exists before its text or attribute is set.
        /// </summary>
        public void SetValue(string path, string value) {
            if (EncodeStream.GetStringLength<string>(value, 116, 67) == 0) {
                RemoveValue(path);
                return;
            }

            string[] parts = EncodingHelper.SplitTextDefault(path, "/");
            XmlNode node = this.state.Decoder;
            string attribute = "";
            for (int i = 0; i < parts.Length; i++) {
                string part = parts[i];
                // As in GetValue, an '@' after the first character splits off the attribute; later
                // segments without '@' leave the earlier attribute name in place.
                if (ConnectionHandlerBase2.FindTextIndex<string, string>(part, "@", 167, 207) > 0) {
                    attribute = EncodingHelper.SubstringFrom(part,
                        ConnectionHandlerBase2.FindTextIndex<string, string>(part, "@", 791, 895) + 1);
                    part = EncodingHelper.Substring(part, 0,
                        ConnectionHandlerBase2.FindTextIndex<string, string>(part, "@", 910, 998));
                }

                // FindOrCreateChild returns the existing child for a plain name, or null if it is
                // missing. For a "name[n]" segment it finds or creates the n-th match.
                if (FindOrCreateChild(part, node) != null) {
                    node = FindOrCreateChild(part, node);
                } else {
                    // A new plain element gets the Atom namespace and is fetched back by name
                    // after AppendChild.
                    XmlNode child = new XmlNode();
                    child.SetName("", part, "http://www.w3.org/2005/Atom/");
                    node.AppendChild(child);
                    node = node.FindChild(part);
                }
            }

            // An existing attribute is overwritten in place, so repeated sets add no duplicates.
            if (EncodeStream.GetStringLength<string>(attribute, 311, 256) > 0) {
                PropertyEntry entry = FindAttribute(node.children, attribute);
                if (entry == null) {
                    entry = new PropertyEntry(attribute, "", "", value);
                    node.children.Add(entry);
                } else {
                    entry.Content = value;
                }
            } else {
                node.SetTextContent(value);
            }
        }

        /// <summary>
        /// Walks the path without creating anything; a missing element means the value is already
        /// absent.
        /// </summary>
        private void RemoveValue(string path) {
            string[] parts = EncodingHelper.SplitTextDefault(path, "/");
            XmlNode node = this.state.Decoder;
            string attribute = "";
            for (int i = 0; i < parts.Length; i++) {
                string part = parts[i];
                if (ConnectionHandlerBase2.FindTextIndex<string, string>(part, "@", 307, 347) > 0) {
                    attribute = EncodingHelper.SubstringFrom(part,
                        ConnectionHandlerBase2.FindTextIndex<string, string>(part, "@", 406, 510) + 1);
                    part = EncodingHelper.Substring(part, 0,
                        ConnectionHandlerBase2.FindTextIndex<string, string>(part, "@", 872, 768));
                }

                if (node.FindChild(part) == null) {
                    return;
                }
                node = node.FindChild(part);
            }

            // Removes only the named attribute. The element stays unless the pruning loop below
            // removes it.
            if (EncodeStream.GetStringLength<string>(attribute, 340, 355) > 0) {
                PropertyEntry entry = FindAttribute(node.children, attribute);
                if (entry == null) {
                    return;
                }
                AlgorithmSequence.RemoveItem<object, ArrayList>(node.children, entry, 'ǩ', 'ǋ');
            }

            // Walks back up at most parts.Length levels, detaching each node that has neither
            // child elements (GetDotNetLabelText) nor entries in children, so the root is never
            // reached. Example: removing "author/name" when author holds only name removes name,
            // then author, and stops after two steps. A text leaf has no children, so removing a
            // text value drops its whole element.
            for (int i = parts.Length - 1; i >= 0; i--) {
                if (node.GetDotNetLabelText() != 0 || node.children.GetCount() != 0) {
                    return;
                }
                XmlNode child = node;
                node = node.GetParent();
                node.RemoveChild(child);
            }
        }

        /// <summary>
        /// For a segment like "entry[3]", takes the name before '[' and the number after it, then
        /// counts matching children in order and returns the third. If fewer exist, empty elements
        /// with no namespace are appended until there are three, and the last one is returned.
        /// Example: with one entry present, occurrence ends at 2, so the loop appends two entries.
        /// </summary>
        private XmlNode FindOrCreateChild(string name, XmlNode parent) {
            if (ConnectionHandlerBase2.FindTextIndex<string, string>(name, "[", 764, 660) > -1) {
                string elementName = EncodingHelper.Substring(name, 0,
                    ConnectionHandlerBase2.FindTextIndex<string, string>(name, "[", 1020, 916));
                int occurrence = 1;
                int wanted = NumberParser.ParseIntValue<string>(
                    EncodingHelper.Substring(name,
                        ConnectionHandlerBase2.FindTextIndex<string, string>(name, "[", 477, 437) + 1,
                        EncodeStream.GetStringLength<string>(name, 327, 368) - 1), 629, 548);
                bool found = false;
                for (int i = 0; i < parent.GetDotNetLabelText(); i++) {
                    XmlNode child = parent.GetChildAt(i);
                    if (child.MatchesName(elementName)) {
                        if (occurrence == wanted) {
                            found = true;
                            parent = child;
                            break;
                        }
                        occurrence++;
                    }
                }

                if (!found) {
                    XmlNode created = null;
                    for (; occurrence <= wanted; occurrence++) {
                        created = new XmlNode();
                        created.SetName("", elementName, "");
                        parent.AppendChild(created);
                    }
                    parent = created;
                }
            } else {
                // Plain names are only looked up, so a null result tells SetValue to create the
                // element itself.
                parent = parent.FindChild(name);
            }

            return parent;
        }

        /// <summary>
        /// Two passes over the same tree. The first writes everything at root level except entry
        /// elements, and the second writes only the entries, so entries always follow the feed's
        /// own elements.
        /// </summary>
        public void WriteContent(ByteBuffer5 output) {
            WriteNodes(this.state.Decoder, output, "\t", false);
            WriteNodes(this.state.Decoder, output, "\t", true);
        }

        /// <summary>
        /// Filtering by the entries flag applies only to direct children of the root; deeper levels
        /// write every child. Each element starts on a new line at the current indent, and its
        /// attributes are written in list order.
        /// </summary>
        private void WriteNodes(XmlNode parent, ByteBuffer5 output, string indent, bool entries) {
            for (int i = 0; i < parent.GetDotNetLabelText(); i++) {
                XmlNode child = parent.GetChildAt(i);
                bool isRoot = (object)parent == (object)this.state.Decoder;
                bool isEntry = EncodingHelper.EqualsIgnoreCaseText(EntryElement, child.GetPrefix());
                if (isRoot && !entries && isEntry) {
                    continue;
                }
                if (isRoot && entries && !isEntry) {
                    continue;
                }

                output.AppendText(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(
                    "\r\n", indent, "<", child.GetPrefix(), '͋', 879));
                for (int j = 0; j < child.children.GetCount(); j++) {
                    PropertyEntry attribute = (PropertyEntry)child.children.GetAt(j);
                    // For an attribute with a prefix, the name is built by ReplaceText from the
                    // prefix, ":" and the key; without a prefix the key is used alone.
                    string attributeName = EncodeStream.GetStringLength<string>(attribute.GetPrefix(), 774, 817) > 0
                        ? TransferPump.ReplaceText<string, string, string>(attribute.GetPrefix(), ":", attribute.GetKey(), 'Ȓ', 'ș')
                        : attribute.GetKey();
                    string[] pieces = new string[] { " ", attributeName, "=\"", attribute.GetContent(), "\"" };
                    output.AppendText(MelmeTro.ScpportOps.DownloadFile.JoinStrings(pieces, 885, 842));
                }

                // An element with no child elements and no text closes itself with "/>", even when
                // it carries attributes.
                if (child.GetDotNetLabelText() == 0 &&
                    EncodeStream.GetStringLength<string>(child.GetTextContent(), 175, 152) == 0) {
                    output.AppendText("/>");
                } else {
                    output.AppendText(">");
                    // Child elements are written one tab deeper, with the closing tag on its own
                    // line. Text-only elements keep their text and closing tag on the same line.
                    if (child.GetDotNetLabelText() > 0) {
                        WriteNodes(child, output,
                            PathAndCryptoSupport.JoinPaths<string, string>(indent, "\t", 529, 566), entries);
                        string[] closing = new string[] { "\r\n", indent, "</", child.GetPrefix(), ">" };
                        output.AppendText(MelmeTro.ScpportOps.DownloadFile.JoinStrings(closing, 859, 868));
                    } else if (EncodeStream.GetStringLength<string>(child.GetTextContent(), 397, 442) > 0) {
                        WriteElementText(child, output);
                        output.AppendText("</" + child.GetPrefix() + ">");
                    }
                }
            }
        }

        /// <summary>
        /// Without a type attribute, the text is written unchanged. For text and html types it is
        /// escaped without touching quotes, and for xhtml it is written raw.
        /// </summary>
        private void WriteElementText(XmlNode element, ByteBuffer5 output) {
            PropertyEntry typeAttribute = FindAttribute(element.children, "type");
            if (typeAttribute == null) {
                output.AppendText(element.GetTextContent());
                return;
            }

            switch (ParseType(typeAttribute.GetContent())) {
                case TypeText:
                case TypeHtml:
                    output.AppendText(EscapeXml(element.GetTextContent(), false));
                    return;
                case TypeXhtml:
                    string text = element.GetTextContent();
                    // The text counts as wrapped when it contains "div" and the first '>' found is
                    // not before that "div". Otherwise the opening XHTML div, the text and the
                    // closing tag are passed to ReplaceText.
                    bool wrapped =
                        ConnectionHandlerBase2.FindTextIndex<string, string>(text, "div", 632, 528) >= 0 &&
                        ConnectionHandlerBase2.FindTextIndex<string, string>(text, ">", 469, 445) >=
                        ConnectionHandlerBase2.FindTextIndex<string, string>(text, "div", 646, 750);
                    if (!wrapped) {
                        text = TransferPump.ReplaceText<string, string, string>(
                            "<div xmlns=\"http://www.w3.org/1999/xhtml\">", text, "</div>", 'φ', 'ύ');
                    }
                    output.AppendText(text);
                    return;
            }

            // Type values outside the three codes fall through and the raw text is written.
            output.AppendText(element.GetTextContent());
        }

        /// <summary>
        /// Replaces &lt;, &gt; and &amp; with entities, and " only when escapeQuotes is set; all
        /// other characters are copied. Example: a&lt;b&amp;"c" with escapeQuotes false becomes
        /// a&amp;lt;b&amp;amp;"c".
        /// </summary>
        private static string EscapeXml(string text, bool escapeQuotes) {
            TextBuffer3 result = new TextBuffer3();
            for (int i = 0; i < EncodeStream.GetStringLength<string>(text, 884, 835); i++) {
                char c = DotStuffedReader.CharAt<string>(text, i, 'Þ', 206);
                switch (c) {
                    case '<':
                        result.AppendString("&lt;");
                        break;
                    case '>':
                        result.AppendString("&gt;");
                        break;
                    case '&':
                        result.AppendString("&amp;");
                        break;
                    case '"':
                        if (escapeQuotes) {
                            result.AppendString("&quot;");
                        } else {
                            result.AppendChar(c);
                        }
                        break;
                    default:
                        result.AppendChar(c);
                        break;
                }
            }

            return result.ToText();
        }

        /// <summary>
        /// Any code other than the three type constants yields an empty string, and that empty
        /// string is still written as the attribute value.
        /// </summary>
        private string TypeToString(int type) {
            switch (type) {
                case TypeText:
                    return "text";
                case TypeHtml:
                    return "html";
                case TypeXhtml:
                    return "xhtml";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Maps attribute text to a type code; text that matches neither comparison gives TypeText.
        /// </summary>
        private int ParseType(string type) {
            if (EncodingHelper.EqualsIgnoreCaseText(type, "")) {
                return TypeHtml;
            }
            if (EncodingHelper.EqualsIgnoreCaseText(type, "")) {
                return TypeXhtml;
            }
            return TypeText;
        }

        /// <summary>
        /// Makes a shallow copy: fields are copied by value, so reference fields still point at the
        /// same objects as the original's.
        /// </summary>
        public override object Clone() {
            return MemberwiseClone();
        }
    }
}
