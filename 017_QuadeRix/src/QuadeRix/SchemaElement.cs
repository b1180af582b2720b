/*
 * Builds a schema model from XML read through XmlParser, and reads and writes Atom entries that
 * carry data-service properties. SchemaElement reads a name and documentation; StructuralElement
 * adds Property children, EntityElement adds key names and NavigationProperty children, and
 * AssociationElement reads two AssociationEnd children. Each constructor saves the parser's
 * current path, probes child paths with 1-based indices until TryParseXPath fails, then passes the
 * saved path to ValidateXPath, so nested constructors leave the parser on their caller's node.
 * AtomEntry lazily scans its children for links, edit link, etag and leaf properties, and
 * ToAtomXml writes them back as bytes.
 */
namespace QuadeRix
{
    using System;
    using System.Collections;
    using System.Data;
    using MelmeTro;

    internal abstract class SchemaElement : EdiNodeBase
    {
        public const int Capacity = 903;

        public const int KindNone = 0;

        public const int KindFirst = 1;

        public const int KindSecond = 2;

        public const int StateNone = 0;

        public const int StateActive = 1;

        /// <summary>
        /// First end of an association. Only AssociationElement sets it, from End[1], and FindEnd
        /// checks it before the second end.
        /// </summary>
        internal AssociationEnd FirstEnd;
        /// <summary>
        /// Role name of an association end. AssociationEnd fills it from the Role attribute, and
        /// GetFrameworkLabel returns it for FindEnd to match.
        /// </summary>
        internal string Role;
        internal string Label5;
        internal string Tag3;
        internal int Ordinal3;

        internal string Comment3;
        /// <summary>
        /// Namespace handed in by the creator, not the element's own Name. GetName returns it,
        /// subclasses pass it on to child elements, and StripNamespacePrefix removes it from
        /// qualified names.
        /// </summary>
        private string namespaceName = "";
        private string displayName = "";
        private string longDescription = "";
        private string summary = "";

        public SchemaElement()
        {
        }

        /// <summary>
        /// Reads the Name attribute and the optional Documentation/Summary and
        /// Documentation/LongDescription texts of the element the parser is on. Absent
        /// documentation leaves the empty-string defaults in place.
        /// </summary>
        public SchemaElement(string ns, XmlParser parser)
        {
            this.namespaceName = ns;
            this.displayName = parser.GetAttributeValueByName("Name");
            // Saved so every child probe is built from this element's path rather than from
            // wherever the previous probe left the parser.
            string path = parser.GetLocalValue();
            if (parser.TryParseXPath(path + "/Documentation/Summary"))
            {
                this.summary = parser.GetNodeTextCache();
            }

            if (parser.TryParseXPath(path + "/Documentation/LongDescription"))
            {
                this.longDescription = parser.GetNodeTextCache();
            }

            // Passing the saved path back after the documentation probes puts the parser on this
            // element again, which subclass constructors rely on when they call GetLocalValue
            // next.
            parser.ValidateXPath(path);
        }

        /// <summary>
        /// Returns the namespace passed to the constructor; the element's own name comes from
        /// GetDisplayName.
        /// </summary>
        public string GetName()
        {
            return this.namespaceName;
        }

        public string GetDisplayName()
        {
            return this.displayName;
        }

        public void SetDisplayName(string value)
        {
            this.displayName = value;
        }

        public string GetLongDescription()
        {
            return this.longDescription;
        }

        public void SetLongDescription(string value)
        {
            this.longDescription = value;
        }

        public string GetSummary()
        {
            return this.summary;
        }

        public void SetSummary(string value)
        {
            this.summary = value;
        }

        /// <summary>
        /// Removes the namespace part of a qualified name when TextHelper2.Matches reports a match
        /// against namespaceName. It drops the namespace length plus one more character for the
        /// separator: with namespace "Model", "Model.Order" loses its first six characters and
        /// becomes "Order". Null, empty or non-matching names are returned unchanged.
        /// </summary>
        protected internal string StripNamespacePrefix(string name)
        {
            if (ODataClient.IsNullOrEmpty(name) == false && TextHelper2.Matches<string, string>(name, this.namespaceName, 560, 520) == true)
            {
                name = EncodingHelper.SubstringFrom(name, EncodeStream.GetStringLength<string>(this.namespaceName, 28, 43) + 1);
            }

            return name;
        }
    }

    internal class StructuralElement : SchemaElement
    {
        /// <summary>
        /// Holds, in its h member, the ElementList of EdmPropertyDefinition objects built by the
        /// constructor; the hiding GetName returns that list.
        /// </summary>
        private CertificateBody.BorderHolder propertyHolder;
        /// <summary>
        /// Key property names, set only by EntityElement. The field stays null when an entity has
        /// no Key/PropertyRef children.
        /// </summary>
        internal string[] propertyNames;

        /// <summary>
        /// Passes on the algorithm name a key's OID was found under (CertificateManager and
        /// CertificateStore list a key container's algorithm through it).
        /// </summary>
        internal static T0 ResolveValue<T0>(T0 name, int key1, int key2) where T0 : class
        {
            return name;
        }

        /// <summary>
        /// Hides SchemaElement.GetName, so through a StructuralElement reference GetName yields the
        /// property list. Code that needs the namespace must call base.GetName or cast to
        /// SchemaElement, as the constructors here do.
        /// </summary>
        public new ElementList GetName()
        {
            return this.propertyHolder.h as ElementList;
        }

        /// <summary>
        /// After the base constructor reads the name and documentation, this walks Property[1],
        /// Property[2] and so on until a probe fails, adding one EdmPropertyDefinition per child in
        /// document order.
        /// </summary>
        public StructuralElement(string ns, XmlParser parser)
            : base(ns, parser)
        {
            // The list must exist before the loop adds to it; it stays empty when the element has
            // no Property children.
            this.propertyHolder.h = new ElementList();
            string path = parser.GetLocalValue();
            int index = 1;
            while (parser.TryParseXPath(path + "/Property[" + index + "]"))
            {
                // base.GetName is used because this class's own GetName returns the list, not the
                // namespace string each property needs.
                SessionHandler.CollectState<ArrayList, object>(this.propertyHolder.h, new EdmPropertyDefinition(base.GetName(), parser), 997, 896);
                index++;
            }

            // Returns the parser to this element after the last failed probe, so EntityElement can
            // read further children from the same path.
            parser.ValidateXPath(path);
        }

        internal static bool u<T0>(T0 request, int key1, int key2) where T0 : class
        {
            return (request as System.Web.HttpRequest).IsSecureConnection;
        }
    }

    internal sealed class EntityElement : StructuralElement
    {
        private ElementList navigationProperties;

        /// <summary>
        /// Hides SchemaElement.GetSummary. On an EntityElement it returns the key property names,
        /// or null when there are none, instead of the documentation summary.
        /// </summary>
        public new string[] GetSummary()
        {
            return this.propertyNames;
        }

        public ElementList GetNavigationProperties()
        {
            return this.navigationProperties;
        }

        /// <summary>
        /// Reads key names first, then navigation properties, after the base constructors have
        /// already read the documentation and Property children.
        /// </summary>
        public EntityElement(string ns, XmlParser parser)
            : base(ns, parser)
        {
            this.propertyNames = null;
            this.navigationProperties = new ElementList();
            string path = parser.GetLocalValue();
            int index = 1;
            ElementList keys = new ElementList();
            // Collects the Name attribute of each Key/PropertyRef child in order, so the first key
            // in the XML becomes element 0 of propertyNames.
            while (parser.TryParseXPath(path + "/Key/PropertyRef[" + index + "]"))
            {
                SessionHandler.CollectState<ArrayList, object>(keys, parser.GetAttributeValueByName("Name"), 603, 574);
                index++;
            }

            // Copies the collected names into a fixed array. For example, two PropertyRef children
            // named A and B give {"A", "B"}.
            if (keys.GetCount() > 0)
            {
                this.propertyNames = new string[keys.GetCount()];
                int i = 0;
                while (i < keys.GetCount())
                {
                    this.propertyNames[i] = (string)keys.GetItem(i);
                    i++;
                }
            }

            // The index restarts at 1 because XPath positions are 1-based and this loop probes a
            // different child name.
            index = 1;
            while (parser.TryParseXPath(path + "/NavigationProperty[" + index + "]"))
            {
                // The cast selects SchemaElement.GetName, so each Association receives the
                // namespace string rather than the property list returned by
                // StructuralElement.GetName.
                SessionHandler.CollectState<ArrayList, object>(this.navigationProperties, new Association(((SchemaElement)this).GetName(), parser), 454, 419);
                index++;
            }

            parser.ValidateXPath(path);
        }
    }

    internal sealed class AssociationElement : SchemaElement
    {
        private AssociationEnd secondEnd;

        /// <summary>
        /// Reads exactly two End children. The parser is moved to End[1] and then End[2], each
        /// AssociationEnd is built from the node it is on, and the parser then returns to the
        /// association's own path.
        /// </summary>
        public AssociationElement(string ns, XmlParser parser)
            : base(ns, parser)
        {
            string path = parser.GetLocalValue();
            parser.ValidateXPath(path + "/End[1]");
            // GetName here resolves to SchemaElement.GetName, so both ends get the association's
            // namespace.
            this.FirstEnd = new AssociationEnd(this.GetName(), parser);
            parser.ValidateXPath(path + "/End[2]");
            this.secondEnd = new AssociationEnd(this.GetName(), parser);
            parser.ValidateXPath(path);
        }

        /// <summary>
        /// Matches role against the Role values of the two ends, ignoring case. The first end wins
        /// when both share the role, and null is returned when neither matches.
        /// </summary>
        public AssociationEnd FindEnd(string role)
        {
            AssociationEnd result;
            if (ODataClient.EqualsIgnoreCase(role, this.FirstEnd.GetFrameworkLabel()) == true)
            {
                result = this.FirstEnd;
            }
            else if (ODataClient.EqualsIgnoreCase(role, this.secondEnd.GetFrameworkLabel()) == true)
            {
                result = this.secondEnd;
            }
            else
            {
                result = null;
            }

            return result;
        }
    }

    internal sealed class AssociationEnd : SchemaElement
    {
        internal static System.DateTime AddMonths(ref System.DateTime time, int years, char key1, int key2)
        {
            // ExcelDate.AddYears adds whole years through this helper.
            return time.AddYears(years);
        }

        /// <summary>
        /// Type attribute as written in the XML, possibly namespace-qualified; GetTypeName strips
        /// the prefix.
        /// </summary>
        private string typeName;
        /// <summary>
        /// 1 for Multiplicity "1", 2 for "*", and 0 for anything else.
        /// </summary>
        private int multiplicity;
        /// <summary>
        /// 1 when an OnDelete child has Action Cascade, otherwise 0.
        /// </summary>
        private int deleteAction;

        public string GetFrameworkLabel()
        {
            return this.Role;
        }

        public string GetTypeName()
        {
            return this.StripNamespacePrefix(this.typeName);
        }

        public int GetMultiplicity()
        {
            return this.multiplicity;
        }

        public int GetDeleteAction()
        {
            return this.deleteAction;
        }

        /// <summary>
        /// Reads Role, Type and Multiplicity from the End node the parser is on. It then checks for
        /// an OnDelete child before returning the parser to the End node.
        /// </summary>
        public AssociationEnd(string ns, XmlParser parser)
            : base(ns, parser)
        {
            this.Role = "";
            this.typeName = "";
            this.multiplicity = 0;
            this.deleteAction = 0;
            string path = parser.GetLocalValue();
            this.Role = parser.GetAttributeValueByName("Role");
            this.typeName = parser.GetAttributeValueByName("Type");
            string multiplicityText = parser.GetAttributeValueByName("Multiplicity");
            // Multiplicity is compared ignoring case. For example, "*" gives 2, while "0..1" or a
            // missing attribute falls to 0.
            if (ODataClient.EqualsIgnoreCase(multiplicityText, "1") == true)
            {
                this.multiplicity = 1;
            }
            else if (ODataClient.EqualsIgnoreCase(multiplicityText, "*") == true)
            {
                this.multiplicity = 2;
            }
            else
            {
                this.multiplicity = 0;
            }

            // An End without OnDelete keeps deleteAction 0, and so does any action text other than
            // Cascade.
            if (parser.TryParseXPath(parser.GetLocalValue() + "/OnDelete") == true)
            {
                string action = parser.GetAttributeValueByName("Action");
                if (ODataClient.EqualsIgnoreCase(action, "Cascade") == true)
                {
                    this.deleteAction = 1;
                }
                else
                {
                    this.deleteAction = 0;
                }
            }

            // Needed because the OnDelete probe may have moved the parser to the child node.
            parser.ValidateXPath(path);
        }

        internal sealed class ParseState
        {
            internal TextBuffer2 Start;
            internal int Depth;
            internal bool IsOpen;
            internal bool IsClosed;
            internal TextBuffer2 Target;
            internal TextBuffer2 Parent;
            internal Segment Owner;
            internal PathNode Source;
            internal IParseListener Result;

            internal ParseState()
            {
            }
        }
    }

    internal sealed class AtomEntry : AtomEntry2
    {
        /// <summary>
        /// Used as storage for two AtomEntry caches: HomeDirectoryPath holds the entry's etag and
        /// KeyRing the list of SchemaItem properties. Null in either means that value has not been
        /// loaded yet.
        /// </summary>
        private MelmeTro.OpenpgpportOps.ImportPGPKey.ImportContext context;
        /// <summary>
        /// AtomLink objects for links whose rel matches the schemas namespace; null until LoadLinks
        /// runs.
        /// </summary>
        private ElementList links;
        /// <summary>
        /// href of the edit link; null until GetAuthorUri or LoadLinks has looked for it.
        /// </summary>
        private string editLink;
        /// <summary>
        /// Prefix placed before every property path built in CollectProperties.
        /// </summary>
        private string basePath;

        internal AtomEntry()
        {
            this.context = new MelmeTro.OpenpgpportOps.ImportPGPKey.ImportContext();
            this.context.KeyRing = null;
            this.links = null;
            this.editLink = null;
            this.context.HomeDirectoryPath = null;
            this.basePath = null;
        }

        /// <summary>
        /// Starts with every cache null, so the first reader parses the XML handed to the base
        /// constructor; basePath is then taken from the argument.
        /// </summary>
        internal AtomEntry(XmlNode feed, XmlNode root, int contentType, string content, string basePath)
            : base(feed, root, contentType, content)
        {
            this.context = new MelmeTro.OpenpgpportOps.ImportPGPKey.ImportContext();
            this.context.KeyRing = null;
            this.links = null;
            this.editLink = null;
            this.context.HomeDirectoryPath = null;
            this.basePath = null;
            this.basePath = basePath;
        }

        /// <summary>
        /// Returns the etag found on an edit or edit-media link. The field is set to an empty
        /// string before LoadLinks runs, which marks it as looked up, so an entry with no etag
        /// returns "" and later calls skip this branch.
        /// </summary>
        public new string GetContributorUri()
        {
            if (this.context.HomeDirectoryPath == null)
            {
                this.context.HomeDirectoryPath = "";
                this.LoadLinks();
            }

            return this.context.HomeDirectoryPath;
        }

        /// <summary>
        /// Replaces the cached etag. LoadLinks only fills the etag when it is null or empty, so a
        /// non-empty value set here is kept.
        /// </summary>
        public void SetId2(string value)
        {
            this.context.HomeDirectoryPath = value;
        }

        /// <summary>
        /// Returns the edit link's href, or "" when the entry has none; the empty string set first
        /// stops this branch from running again.
        /// </summary>
        public new string GetAuthorUri()
        {
            if (this.editLink == null)
            {
                this.editLink = "";
                this.LoadLinks();
            }

            return this.editLink;
        }

        /// <summary>
        /// Clears the property and link caches so they are rebuilt from the newly loaded XML on
        /// next access.
        /// </summary>
        public override void LoadXml(string xml)
        {
            base.LoadXml(xml);
            this.context.KeyRing = null;
            this.links = null;
        }

        /// <summary>
        /// part 0 joins name and email as "name &lt;email&gt;", leaving out either piece that is
        /// null or empty. Name N and email E give "N &lt;E&gt;", email alone gives " &lt;E&gt;",
        /// and neither gives "". part 1 returns the name, part 2 the email, and any other value
        /// returns "".
        /// </summary>
        public string GetAuthor(int part)
        {
            if (part == 0)
            {
                string result = "";
                string name = this.GetAuthorName();
                string email = this.GetLookupText();
                if (ODataClient.IsNullOrEmpty(name) == false)
                {
                    result = result + name;
                }

                if (ODataClient.IsNullOrEmpty(email) == false)
                {
                    result = result + " <";
                    result = result + email;
                    result = result + ">";
                }

                return result;
            }
            else if (part == 1)
            {
                return this.GetAuthorName();
            }
            else if (part == 2)
            {
                return this.GetLookupText();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Inverse of GetAuthor: part 0 splits combined text, part 1 sets only the name, part 2
        /// only the email, and any other value changes nothing.
        /// </summary>
        public void SetAuthor(int part, string value)
        {
            if (part == 0)
            {
                int start = ConnectionHandlerBase2.FindTextIndex<string, string>(value, " <", 778, 866);
                int end = ConnectionHandlerBase2.FindTextIndex<string, string>(value, ">", 26, 114);
                // Unless both " <" and ">" are found, the whole value becomes the name and the
                // email is cleared; "N" alone gives name N and email "".
                if (-1 == start || -1 == end)
                {
                    this.SetAuthorName(value);
                    this.SetAuthorEmail("");
                }
                else
                {
                    // The name is everything before " <". The email starts two characters later,
                    // just past " <", with the ">" position passed as the other bound; for "N
                    // <E>", start is 1 and end is 4.
                    this.SetAuthorName(EncodingHelper.Substring(value, 0, start));
                    this.SetAuthorEmail(EncodingHelper.Substring(value, start + 2, end));
                }
            }
            else if (part == 1)
            {
                this.SetAuthorName(value);
            }
            else if (part == 2)
            {
                this.SetAuthorEmail(value);
            }
        }

        /// <summary>
        /// Scans the root's children once and looks only at link elements. Links whose rel matches
        /// the schemas namespace become AtomLink entries, an edit link sets editLink, and edit or
        /// edit-media links may supply the etag. Later calls return the cached list until LoadXml
        /// clears it.
        /// </summary>
        public ElementList LoadLinks()
        {
            if (this.links == null)
            {
                this.links = new ElementList();
                // With no root, the cached list stays empty and editLink and the etag are
                // untouched.
                if (this.Root != null)
                {
                    XmlNode node = this.Root.GetOsMajorVersion();
                    while (node != null)
                    {
                        if (ODataClient.EqualsIgnoreCase("link", node.GetValueText()) == true)
                        {
                            string rel = this.GetAttribute(node, "rel");
                            string href = this.GetAttribute(node, "href");
                            if (rel != null)
                            {
                                // The rel tests run in this order, and only the first matching
                                // branch applies to a given link.
                                if (TextHelper2.Matches<string, string>(rel, "http://schemas.microsoft.com", 691, 651) == true)
                                {
                                    SessionHandler.CollectState<ArrayList, object>(this.links, new AtomLink(this.GetAttribute(node, Title4), href, rel), 744, 653);
                                }
                                else if (TextHelper2.Matches<string, string>(rel, "edit", 292, 275) == true)
                                {
                                    this.editLink = href;
                                    // Only the first non-empty etag is stored. An etag already
                                    // held, including one set through SetId2, is not replaced.
                                    if (ODataClient.IsNullOrEmpty(this.GetAttribute(node, "etag")) == false && ODataClient.IsNullOrEmpty(this.context.HomeDirectoryPath) == true)
                                    {
                                        this.context.HomeDirectoryPath = this.GetAttribute(node, "etag");
                                    }
                                }
                                else if (TextHelper2.Matches<string, string>(rel, "edit-media", 373, 322) == true)
                                {
                                    if (ODataClient.IsNullOrEmpty(this.GetAttribute(node, "etag")) == false && ODataClient.IsNullOrEmpty(this.context.HomeDirectoryPath) == true)
                                    {
                                        this.context.HomeDirectoryPath = this.GetAttribute(node, "etag");
                                    }
                                }
                            }
                        }

                        node = node.GetNextSibling();
                    }
                }
            }

            return this.links;
        }

        /// <summary>
        /// Writes the entry as an Atom XML document and returns the writer's bytes. Elements come
        /// out in a fixed order: id if present, title, summary if present, author, links when
        /// includeLinks is true, category when a type name exists, then content holding the nested
        /// properties.
        /// </summary>
        public byte[] ToAtomXml(ElementList namespaces, bool includeLinks)
        {
            XmlStreamWriter writer = new XmlStreamWriter(null, new object());
            writer.AddSignedElementId(" ");
            if (namespaces == null)
            {
                namespaces = new ElementList();
            }

            // A null or empty list is filled with three standard namespaces: Atom with no prefix,
            // data services as d, and metadata as m. A list passed in empty is modified in place.
            if (namespaces.GetCount() <= 0)
            {
                SessionHandler.CollectState<ArrayList, object>(namespaces, new XmlAttribute("http://www.w3.org/2005/Atom", ""), 965, 928);
                SessionHandler.CollectState<ArrayList, object>(namespaces, new XmlAttribute("http://schemas.microsoft.com/ado/2007/08/dataservices", "d"), 44, 73);
                SessionHandler.CollectState<ArrayList, object>(namespaces, new XmlAttribute("http://schemas.microsoft.com/ado/2007/08/dataservices/metadata", "m"), 979, 950);
            }

            string atomPrefix = "";
            string dataPrefix = "";
            string metadataPrefix = "";
            writer.WriteDeclaration("1.0", true, true);
            // A root with no namespace is given the Atom namespace before the root element is
            // written; this changes Root itself.
            if (ODataClient.IsNullOrEmpty(this.Root.GetNamespace()) == true)
            {
                this.Root.SetNamespace("http://www.w3.org/2005/Atom");
            }

            writer.WriteStartElement(this.Root.GetPrefix(), this.Root.GetNamespace());
            // Declares each namespace on the root and records the prefix bound to each of the
            // three known URIs. A namespace with an empty name is written as plain xmlns.
            int index = 0;
            while (index < namespaces.GetCount())
            {
                XmlAttribute ns = (XmlAttribute)namespaces.GetItem(index);
                string attributeName = "xmlns";
                if (ODataClient.IsNullOrEmpty(ns.GetName()) == false)
                {
                    attributeName = attributeName + ":" + ns.GetName();
                }

                writer.WriteAttributeString(attributeName, "", ns.GetValue());
                if (ODataClient.EqualsIgnoreCase(ns.GetValue(), "http://www.w3.org/2005/Atom") == true)
                {
                    atomPrefix = ns.GetName();
                }
                else if (ODataClient.EqualsIgnoreCase(ns.GetValue(), "http://schemas.microsoft.com/ado/2007/08/dataservices") == true)
                {
                    dataPrefix = ns.GetName();
                }
                else if (ODataClient.EqualsIgnoreCase(ns.GetValue(), "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata") == true)
                {
                    metadataPrefix = ns.GetName();
                }

                index++;
            }

            // Non-empty prefixes get a colon so element names can be built by concatenation:
            // prefix d becomes "d:" and d:Name is written, while an empty prefix leaves names
            // unqualified.
            if (ODataClient.IsNullOrEmpty(atomPrefix) == false)
            {
                atomPrefix = atomPrefix + ":";
            }

            if (ODataClient.IsNullOrEmpty(dataPrefix) == false)
            {
                dataPrefix = dataPrefix + ":";
            }

            if (ODataClient.IsNullOrEmpty(metadataPrefix) == false)
            {
                metadataPrefix = metadataPrefix + ":";
            }

            string text = this.GetId();
            if (ODataClient.IsNullOrEmpty(text) == false)
            {
                writer.WriteElementString(atomPrefix + "id", "http://www.w3.org/2005/Atom", text);
            }

            writer.WriteStartElement(atomPrefix + Title4, "http://www.w3.org/2005/Atom");
            writer.WriteAttributeString("type", "http://www.w3.org/2005/Atom", "text");
            writer.ParseInt(this.GetTitle());
            // Each WriteStartElement in this method is matched by a later ThrowPendingErrors call;
            // for the title, that call comes right after the text.
            writer.ThrowPendingErrors();
            text = this.GetSummary();
            if (ODataClient.IsNullOrEmpty(text) == false)
            {
                writer.WriteStartElement(atomPrefix + AtomEntry2.Summary, "http://www.w3.org/2005/Atom");
                writer.WriteAttributeString("type", "http://www.w3.org/2005/Atom", "text");
                writer.ParseInt(text);
                writer.ThrowPendingErrors();
            }

            text = this.GetLookupText();
            writer.WriteStartElement(atomPrefix + "author", "http://www.w3.org/2005/Atom");
            writer.WriteElementString(atomPrefix + "name", "http://www.w3.org/2005/Atom", this.GetAuthorName());
            if (ODataClient.IsNullOrEmpty(text) == false)
            {
                writer.WriteElementString(atomPrefix + "email", "http://www.w3.org/2005/Atom", text);
            }

            writer.ThrowPendingErrors();
            // LoadLinks is called first because links is null until scanned. Every link is written
            // with the entry content type, whatever its original type attribute was.
            if (includeLinks == true)
            {
                this.LoadLinks();
                index = 0;
                while (index < this.links.GetCount())
                {
                    AtomLink link = (AtomLink)this.links.GetItem(index);
                    writer.WriteStartElement(atomPrefix + "link", "http://www.w3.org/2005/Atom");
                    writer.WriteAttributeString("rel", "http://www.w3.org/2005/Atom", link.GetRel());
                    writer.WriteAttributeString(Title4, "http://www.w3.org/2005/Atom", link.GetTitle());
                    writer.WriteAttributeString("href", "http://www.w3.org/2005/Atom", link.GetHref());
                    writer.WriteAttributeString("type", "http://www.w3.org/2005/Atom", "application/atom+xml;type=entry");
                    writer.ThrowPendingErrors();
                    index++;
                }
            }

            // The category term is the value of GetOsMajorVersion, and the scheme is the data
            // services scheme URI. The category is left out when that value is empty.
            text = this.GetOsMajorVersion();
            if (ODataClient.IsNullOrEmpty(text) == false)
            {
                writer.WriteStartElement(atomPrefix + "category", "http://www.w3.org/2005/Atom");
                writer.WriteAttributeString("term", "http://www.w3.org/2005/Atom", text);
                writer.WriteAttributeString("scheme", "http://www.w3.org/2005/Atom", "http://schemas.microsoft.com/ado/2007/08/dataservices/scheme");
                writer.ThrowPendingErrors();
            }

            writer.WriteStartElement(atomPrefix + AtomEntry2.Content, "http://www.w3.org/2005/Atom");
            writer.WriteAttributeString("type", "http://www.w3.org/2005/Atom", "application/xml");
            writer.WriteStartElement(metadataPrefix + "properties", "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata");
            // Called only to fill context.KeyRing from the XML before it is read below.
            this.GetContributorEmail();
            if (this.context.KeyRing.GetCount() > 0)
            {
                // Sorting happens on the cached list itself, so its order stays changed after this
                // call.
                this.SortProperties(this.context.KeyRing);
                ElementList openElements = new ElementList();
                index = 0;
                while (index < this.context.KeyRing.GetCount())
                {
                    SchemaItem item = (SchemaItem)this.context.KeyRing.GetItem(index);
                    // Opens the element path for this property, reusing parents still open from
                    // the previous property. The leaf stays open, so the attributes and text
                    // written below go to it.
                    this.OpenPropertyElements(writer, dataPrefix, item.GetDotNetLabelText(), openElements);
                    if (ODataClient.IsNullOrEmpty(item.Tag5()) == false)
                    {
                        writer.WriteAttributeString(metadataPrefix + "type", "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata", item.Tag5());
                    }

                    // A null property gets m:null="true" and no text; otherwise its
                    // GetFrameworkLabel text is written as content.
                    if (item.IsActive() == true)
                    {
                        writer.WriteAttributeString(metadataPrefix + "null", "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata", "true");
                    }
                    else
                    {
                        writer.ParseInt(item.GetFrameworkLabel());
                    }

                    index++;
                }

                // Closes whatever elements remain open after the last property, one
                // ThrowPendingErrors call per recorded name.
                while (openElements.GetCount() > 0)
                {
                    writer.ThrowPendingErrors();
                    openElements.RemoveAtIndex(openElements.GetCount() - 1);
                }
            }

            // These three calls match the properties, content and root elements opened above.
            writer.ThrowPendingErrors();
            writer.ThrowPendingErrors();
            writer.ThrowPendingErrors();
            return writer.IsDeliveryMode();
        }

        /// <summary>
        /// Makes the open element stack match the "/"-separated segments of name. It keeps the
        /// longest common prefix (compared ignoring case), closes deeper elements, and opens the
        /// remaining segments in the data services namespace. With Address and City open,
        /// "Address/Zip" keeps Address, closes City and opens Zip, leaving [Address, Zip].
        /// </summary>
        private void OpenPropertyElements(XmlStreamWriter writer, string prefix, string name, ElementList openElements)
        {
            // An empty name would leave no element to write the value into, so it is rejected with
            // code 906.
            if (ODataClient.IsNullOrEmpty(name) == true)
            {
                throw new ConnectionException(906, "Name cannot be empty.");
            }

            string[] parts = EncodingHelper.SplitTextDefault(name, "/");
            int depth = 0;
            while (depth < openElements.GetCount() && depth < parts.Length)
            {
                if (ODataClient.EqualsIgnoreCase(parts[depth], (string)openElements.GetItem(depth)) == false)
                {
                    break;
                }

                depth++;
            }

            // Closes from the innermost end, so elements close in the reverse order of their
            // opening.
            while (openElements.GetCount() > depth)
            {
                writer.ThrowPendingErrors();
                openElements.RemoveAtIndex(openElements.GetCount() - 1);
            }

            while (depth < parts.Length)
            {
                writer.WriteStartElement(prefix + parts[depth], "http://schemas.microsoft.com/ado/2007/08/dataservices");
                SessionHandler.CollectState<ArrayList, object>(openElements, parts[depth], 462, 427);
                depth++;
            }
        }

        /// <summary>
        /// Bubble sort by GetDotNetLabelText. Each pass runs from the end down to index pass and
        /// moves an item one place earlier when WebEnd.LastIndexOfValue returns a negative value
        /// against its predecessor. Lists of zero or one item are left as they are.
        /// </summary>
        private void SortProperties(ElementList items)
        {
            if (items != null && items.GetCount() > 1)
            {
                int last = items.GetCount() - 1;
                int pass = 0;
                while (pass < last)
                {
                    bool swapped = false;
                    int index = last;
                    while (index > pass)
                    {
                        string current = ((SchemaItem)items.GetItem(index)).GetDotNetLabelText();
                        string previous = ((SchemaItem)items.GetItem(index - 1)).GetDotNetLabelText();
                        if (MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(current, previous, 490, 'Ɩ') < 0)
                        {
                            object item = items.GetItem(index);
                            items.RemoveAtIndex(index);
                            items.InsertItem(item, index - 1);
                            swapped = true;
                        }

                        index--;
                    }

                    // A pass with no swap means later passes would move nothing, so sorting stops
                    // early.
                    if (!swapped)
                    {
                        break;
                    }

                    pass++;
                }
            }
        }

        /// <summary>
        /// Sets the value, then drops the cached property list so the next GetContributorEmail
        /// parses the changed XML.
        /// </summary>
        public void SetAuthorFields(string name, string value)
        {
            this.SetValue(name, value);
            this.context.KeyRing = null;
        }

        /// <summary>
        /// Builds context.KeyRing once, from the first child that is either a content element (when
        /// GetContentType returns 3) or a properties element. The path root recorded for items
        /// differs between the two cases. Returns null when there is no root, and an empty list
        /// when neither child is found.
        /// </summary>
        public new ElementList GetContributorEmail()
        {
            if (this.context.KeyRing == null && this.Root != null)
            {
                this.context.KeyRing = new ElementList();
                if (this.Root != null)
                {
                    XmlNode node = this.Root.GetOsMajorVersion();
                    while (node != null)
                    {
                        // A content element whose content type is not 3 is skipped, and scanning
                        // goes on to later siblings.
                        if (ODataClient.EqualsIgnoreCase(AtomEntry2.Content, node.GetValueText()) == true && this.GetContentType() == 3)
                        {
                            this.CollectProperties(node.FindChild("properties"), "", "/content/properties/");
                            break;
                        }
                        else if (ODataClient.EqualsIgnoreCase("properties", node.GetValueText()) == true)
                        {
                            this.CollectProperties(node, "", "/properties/");
                            break;
                        }

                        node = node.GetNextSibling();
                    }
                }
            }

            return this.context.KeyRing;
        }

        /// <summary>
        /// Walks the children of parent depth-first. An element with children adds its name to the
        /// prefix and recurses; a leaf becomes one SchemaItem, so Address containing City yields an
        /// item named "Address/City". A null parent, as when content has no properties child, adds
        /// nothing.
        /// </summary>
        private void CollectProperties(XmlNode parent, string prefix, string pathRoot)
        {
            if (parent == null)
            {
                return;
            }

            // Adds the separator only once, so a prefix already ending in "/" is not doubled.
            if (ODataClient.IsNullOrEmpty(prefix) == false && MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(prefix, "/", 329, 'Ŕ') == false)
            {
                prefix = prefix + "/";
            }

            XmlNode node = parent.GetOsMajorVersion();
            while (node != null)
            {
                if (node.GetChildTotal() > 0)
                {
                    this.CollectProperties(node, prefix + node.GetValueText(), pathRoot);
                }
                else
                {
                    SchemaItem item = new SchemaItem();
                    item.Title5(prefix + node.GetValueText());
                    item.Tag4(this.GetAttribute(node, "type"));
                    item.IsActive(ODataClient.EqualsIgnoreCase(this.GetAttribute(node, "null"), "true"));
                    item.Description4(node.GetTextContent());
                    item.Name8(this.FormatAttributes(node));
                    // The item path is built by ConcatStrings from basePath, pathRoot, the prefix
                    // and the node name; for example, pathRoot "/properties/" with prefix
                    // "Address/" and node City.
                    item.Path(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(this.basePath, pathRoot, prefix, node.GetValueText(), 'ɐ', 628));
                    SessionHandler.CollectState<ArrayList, object>(this.context.KeyRing, item, 808, 845);
                }

                node = node.GetNextSibling();
            }
        }

        /// <summary>
        /// Looks up name among node.children and returns the entry's content, or "" when nothing is
        /// found or the match is not a PropertyEntry.
        /// </summary>
        private string GetAttribute(XmlNode node, string name)
        {
            object attribute = this.FindAttribute(node.children, name);
            if (attribute is PropertyEntry == false)
            {
                return "";
            }

            return ((PropertyEntry)attribute).GetContent();
        }

        /// <summary>
        /// Renders every entry in node.children as key="content" followed by a space, then applies
        /// TrimText. For example, type and null entries give type="Edm.Int32" null="true". Every
        /// child entry is cast to PropertyEntry.
        /// </summary>
        private string FormatAttributes(XmlNode node)
        {
            string result = "";
            int index = 0;
            while (index < node.children.GetCount())
            {
                PropertyEntry attribute = (PropertyEntry)node.children.GetAt(index);
                result = result + attribute.GetKey() + "=\"" + attribute.GetContent() + "\" ";
                index++;
            }

            return EnumParser.TrimText<string>(result, 124, 118);
        }
    }
}
