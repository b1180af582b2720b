namespace QuadeRix
{
    internal class ODataClient : ISoapClientEngine
    {
        public const int IndexErrorCode = 432;
        public const int NoServiceRootErrorCode = 901;
        public const int ServerErrorCode = 902;
        public const int MetadataErrorCode = 903;
        public const int FormatErrorCode = 905;
        public const int ReservedErrorCode = 906;
        public const int None = 0;
        public const int VerbGet = 1;
        public const int VerbPost = 2;
        public const string AtomNamespace = "http://www.w3.org/2005/Atom";
        public const string DataServicesNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices";
        public const string DataServicesMetadataNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";
        public const string DataServicesSchemeNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices/scheme";
        private string currentPath;
        private string skip;
        private int complexTypeIndex;
        private int entryIndex;
        private ElementList entries;
        private int nameAndEmailFormat;
        private XmlParser parser;
        private ElementList entitySets;
        private int totalCount;
        private string otherHeaders;
        private Fill.FillBuilder state;
        // The $filter of the query, under the name the code uses.
        private string bgl;

        /// <summary>
        /// Sets every field before InitializeState runs, because that method reads the lists and
        /// the parser. Events are forwarded only when the owner implements IConnectionWriter;
        /// otherwise notifications are dropped.
        /// </summary>
        public ODataClient(object owner, object context) : base(owner, context)
        {
            this.state = new Fill.FillBuilder();
            this.state.b = null;
            this.state.N = "";
            this.currentPath = "";
            this.state.F = "";
            this.bgl = "";
            this.state.c = "";
            this.state.J = "";
            this.skip = "";
            this.state.t = "";
            this.state.W = "";
            this.state.Y = 0;
            this.state.k = 0;
            this.state.u = 0;
            this.state.e = 0;
            this.complexTypeIndex = 0;
            this.state.S = new AtomFeed2();
            this.entryIndex = 0;
            this.entries = new ElementList();
            this.nameAndEmailFormat = 0;
            this.entitySets = new ElementList();
            this.state.Q = new ElementList();
            this.state.V = new ElementList();
            this.state.R = new AtomEntry();
            this.totalCount = 0;
            this.otherHeaders = "";
            this.state.a = true;
            if (owner is IConnectionWriter)
            {
                this.state.b = (IConnectionWriter) owner;
            }
            // The parser is owned by this client and is released in Dispose.
            this.parser = new XmlParser(null, context);
            this.InitializeState();
        }

        public override void DisposeManaged(bool disposing)
        {
            if (this.parser != null)
            {
                this.parser.Dispose();
            }
            base.DisposeManaged(disposing);
        }

        public void SetQuery(string value)
        {
            this.otherHeaders = TransferConnection.AddSignedElementId(value);
        }

        public string GetQuery()
        {
            return this.otherHeaders;
        }

        public int GetTotalCount()
        {
            return this.totalCount;
        }

        public bool IsEnabled()
        {
            return this.state.a;
        }

        public void SetEnabled(bool value)
        {
            this.state.a = value;
        }

        public void SetSkipToken(string value)
        {
            this.state.W = value;
        }

        public string GetSkipToken()
        {
            return this.state.W;
        }

        public AtomFeed2 GetFeedState()
        {
            return this.state.S;
        }

        public void SetFeedState(AtomFeed2 value)
        {
            this.state.S = value;
        }

        public string GetCurrentEntryId()
        {
            return this.GetCurrentEntry().GetId();
        }

        public void SetCurrentEntryValue(string value)
        {
            this.GetCurrentEntry().SetId(value);
        }

        public string GetFormattedName()
        {
            return (string) this.GetCurrentEntry().GetAuthor(this.nameAndEmailFormat);
        }

        public void SetFormattedName(string value)
        {
            this.GetCurrentEntry().SetAuthor(this.nameAndEmailFormat, value);
        }

        public int GetEntryCount()
        {
            return this.entries.GetCount();
        }

        public string GetEtag()
        {
            return this.GetCurrentEntry().GetContributorUri();
        }

        public void SetEtag(string value)
        {
            this.GetCurrentEntry().SetId2(value);
        }

        public int GetEntryIndex()
        {
            return this.entryIndex;
        }

        /// <summary>
        /// -1 is a reset value, not an index. It clears the entries and installs a new empty
        /// fallback entry. Any other value must fall within 0..count-1, or IndexErrorCode (432) is
        /// thrown.
        /// </summary>
        public void SetEntryIndex(int index)
        {
            if (index == -1)
            {
                this.entryIndex = 0;
                ListClearer.ClearList(this.entries, '0', 'c');
                this.state.R = new AtomEntry();
            }
            else
            {
                if (index < 0 || index >= this.GetEntryCount())
                {
                    throw new ConnectionException(432, "Invalid index (out of bounds).");
                }
                this.SelectEntry(index);
            }
        }

        /// <summary>
        /// Moving the selection also overwrites the current path with the selected entry's link. A
        /// later Create, Update or Delete then targets that entry.
        /// </summary>
        private void SelectEntry(int index)
        {
            this.entryIndex = index;
            this.currentPath = this.GetCurrentEntry().GetAuthorUri();
        }

        /// <summary>
        /// Out of range, or with no entries loaded, this returns the standalone entry in state.R,
        /// so entry accessors never get null.
        /// </summary>
        private AtomEntry GetCurrentEntry()
        {
            if (this.entryIndex >= 0 && this.entryIndex < this.GetEntryCount())
            {
                return (AtomEntry) this.entries.GetItem(this.entryIndex);
            }
            return this.state.R;
        }

        public ElementList GetCurrentEntryLinks()
        {
            return (ElementList) this.GetCurrentEntry().LoadLinks();
        }

        public ElementList GetCurrentEntryChildren()
        {
            return (ElementList) this.GetCurrentEntry().GetContributorEmail();
        }

        public string GetCurrentEntryType()
        {
            return this.GetCurrentEntry().GetSummary();
        }

        public void SetCurrentEntryLink(string value)
        {
            this.GetCurrentEntry().SetSummary(value);
        }

        public string GetCurrentEntryName()
        {
            return this.GetCurrentEntry().GetTitle();
        }

        public void SetCurrentEntryName(string value)
        {
            this.GetCurrentEntry().SetTitle(value);
        }

        public string GetCurrentEntryUri()
        {
            return this.GetCurrentEntry().GetUpdated();
        }

        public string GetCurrentEntryContent()
        {
            return (string) this.GetCurrentEntry().GetSerializedContent();
        }

        public void SetCurrentEntryContent(string value)
        {
            this.GetCurrentEntry().LoadXml(value);
        }

        public string GetExtraQuery()
        {
            return this.state.F;
        }

        public void SetExtraQuery(string value)
        {
            this.state.F = value;
        }

        public string GetFilter()
        {
            return this.bgl;
        }

        public void SetFilter(string value)
        {
            this.bgl = value;
        }

        public string GetOrderBy()
        {
            return this.state.c;
        }

        public void SetOrderBy(string value)
        {
            this.state.c = value;
        }

        public string GetSelect()
        {
            return this.state.J;
        }

        public void SetSelect(string value)
        {
            this.state.J = value;
        }

        public string GetSkip()
        {
            return this.skip;
        }

        public void SetSkip(string value)
        {
            this.skip = value;
        }

        public string GetTop()
        {
            return this.state.t;
        }

        public void SetTop(string value)
        {
            this.state.t = value;
        }

        public string GetCurrentPath()
        {
            return this.currentPath;
        }

        public void SetCurrentPath(string value)
        {
            this.currentPath = value;
        }

        /// <summary>
        /// Returns null when no entity type is selected or the index is out of range.
        /// </summary>
        public Association GetNavigationProperty()
        {
            if (this.state.e >= 0 && this.state.e < this.GetNavigationPropertyCount())
            {
                return (Association) this.GetEntityType().GetNavigationProperties().GetItem(this.state.e);
            }
            return null;
        }

        public int GetNavigationPropertyCount()
        {
            EntityElement entityType = this.GetEntityType();
            if (entityType == null)
            {
                return 0;
            }
            return entityType.GetNavigationProperties().GetCount();
        }

        public int GetNavigationPropertyIndex()
        {
            return this.state.e;
        }

        public void SetNavigationPropertyIndex(int index)
        {
            if (index < 0 || index >= this.GetNavigationPropertyCount())
            {
                throw new ConnectionException(432, "Invalid index (out of bounds).");
            }
            this.ApplyNavigationPropertyIndex(index);
        }

        private void ApplyNavigationPropertyIndex(int index)
        {
            this.state.e = index;
        }

        public EntityTypeReference GetEntitySet()
        {
            if (this.state.Y >= 0 && this.state.Y < this.GetEntitySetCount())
            {
                return (EntityTypeReference) this.entitySets.GetItem(this.state.Y);
            }
            return null;
        }

        /// <summary>
        /// Finds the type of the selected entity set by its namespace-qualified name. A set whose
        /// type is not among the parsed entity types raises MetadataErrorCode (903).
        /// </summary>
        private EntityElement GetEntityType()
        {
            EntityTypeReference entitySet = this.GetEntitySet();
            if (entitySet == null)
            {
                return null;
            }
            int index = this.FindIndex(this.state.Q, entitySet.GetLookupText(), true);
            if (index < 0)
            {
                throw new ConnectionException(903, "Cannot find entity type: " + entitySet.GetLookupText() + ".");
            }
            return (EntityElement) this.state.Q.GetItem(index);
        }

        public int GetEntitySetCount()
        {
            return this.entitySets.GetCount();
        }

        public int GetEntitySetIndex()
        {
            return this.state.Y;
        }

        public void SetEntitySetIndex(int index)
        {
            if (index < 0 || index >= this.GetEntitySetCount())
            {
                throw new ConnectionException(432, "Invalid index (out of bounds).");
            }
            this.ApplyEntitySetIndex(index);
        }

        /// <summary>
        /// Changing the entity set resets the property index and the navigation index to 0. It also
        /// raises one property notification for each property of the new type.
        /// </summary>
        private void ApplyEntitySetIndex(int index)
        {
            this.state.Y = index;
            this.ApplyPropertyIndex(0);
            EntityElement entityType = this.GetEntityType();
            if (entityType != null)
            {
                for (int i = 0; i < entityType.GetName().GetCount(); i++)
                {
                    EdmPropertyDefinition property = (EdmPropertyDefinition) this.GetEntityType().GetName().GetItem(i);
                    this.NotifyLinkChanged(property.GetDisplayName(), property.TypeName(), property.IsNullable());
                }
            }
            this.ApplyNavigationPropertyIndex(0);
        }

        public string[] GetKeyProperties()
        {
            EntityElement entityType = this.GetEntityType();
            if (entityType == null)
            {
                return null;
            }
            return (string[]) entityType.GetSummary();
        }

        /// <summary>
        /// Returns null when no entity type is selected or the index is out of range.
        /// </summary>
        public EdmPropertyDefinition GetProperty()
        {
            if (this.state.k >= 0 && this.state.k < this.GetPropertyCount())
            {
                return (EdmPropertyDefinition) this.GetEntityType().GetName().GetItem(this.state.k);
            }
            return null;
        }

        public int GetPropertyCount()
        {
            EntityElement entityType = this.GetEntityType();
            if (entityType == null)
            {
                return 0;
            }
            return entityType.GetName().GetCount();
        }

        public int GetPropertyIndex()
        {
            return this.state.k;
        }

        public void SetPropertyIndex(int index)
        {
            if (index < 0 || index >= this.GetPropertyCount())
            {
                throw new ConnectionException(432, "Invalid index (out of bounds).");
            }
            this.ApplyPropertyIndex(index);
        }

        /// <summary>
        /// An out-of-range index quietly becomes 0 without looking up a complex type. A valid index
        /// also finds the complex type named by the property's type, which is -1 when there is
        /// none, and resets its property index.
        /// </summary>
        private void ApplyPropertyIndex(int index)
        {
            if (index < 0 || index >= this.GetPropertyCount())
            {
                this.state.k = 0;
            }
            else
            {
                this.state.k = index;
                this.complexTypeIndex = this.FindIndex(this.state.V, this.GetProperty().TypeName(), true);
                this.ApplyComplexTypePropertyIndex(0);
            }
        }

        public StructuralElement GetComplexType()
        {
            if (this.complexTypeIndex >= 0 && this.complexTypeIndex < this.state.V.GetCount())
            {
                return (StructuralElement) this.state.V.GetItem(this.complexTypeIndex);
            }
            return null;
        }

        public EdmPropertyDefinition GetComplexTypeProperty()
        {
            StructuralElement complexType = this.GetComplexType();
            if (complexType == null)
            {
                return null;
            }
            if (this.state.u >= 0 && this.state.u < complexType.GetName().GetCount())
            {
                return (EdmPropertyDefinition) complexType.GetName().GetItem(this.state.u);
            }
            return null;
        }

        public int GetComplexTypePropertyCount()
        {
            StructuralElement complexType = this.GetComplexType();
            if (complexType == null)
            {
                return 0;
            }
            return complexType.GetName().GetCount();
        }

        public int GetComplexTypePropertyIndex()
        {
            return this.state.u;
        }

        public void SetComplexTypePropertyIndex(int index)
        {
            if (index < 0 || index >= this.GetComplexTypePropertyCount())
            {
                throw new ConnectionException(432, "Invalid index (out of bounds).");
            }
            this.ApplyComplexTypePropertyIndex(index);
        }

        private void ApplyComplexTypePropertyIndex(int index)
        {
            this.state.u = index;
        }

        public string GetServiceRootUri()
        {
            return this.state.N;
        }

        public void SetServiceRootUri(string value)
        {
            this.state.N = value;
        }

        public ElementList GetNamespaceList()
        {
            return (ElementList) this.parser.GetCurrentAttributes();
        }

        public ElementList GetElementList()
        {
            return this.parser.Ql() as ElementList;
        }

        public string GetNodeName()
        {
            return this.parser.GetNodeLocalName();
        }

        public string GetNodeValue()
        {
            return this.parser.GetNodeNamespace();
        }

        public string GetNodeText()
        {
            return this.parser.GetParentPrefix();
        }

        public string GetNodeNamespace()
        {
            return this.parser.GetLocalValue() as string;
        }

        public void AppendPathSegment(string path)
        {
            this.parser.ValidateXPath(path);
        }

        public string GetNodeAttribute()
        {
            return this.parser.GetNodeKey();
        }

        public string GetNodeContent()
        {
            return this.parser.GetNodeValue();
        }

        public string GetNodeInnerText()
        {
            return this.parser.GetNodeTextCache();
        }

        private int GetNameAndEmailFormat()
        {
            return this.nameAndEmailFormat;
        }

        /// <summary>
        /// Only 0, 1 and 2 are valid. Any other value throws FormatErrorCode (905), and the
        /// previous setting is kept.
        /// </summary>
        private void SetNameAndEmailFormat(int value)
        {
            if (value < 0 || value > 2)
            {
                throw new ConnectionException(FormatErrorCode, "NameAndEmailFormat must be between 0 and 2.");
            }
            this.nameAndEmailFormat = value;
        }

        /// <summary>
        /// Clears all metadata, entries, the feed, selection indexes and extra headers, and turns
        /// path encoding back on. Filter, order, select, skip, top, the skip token and the service
        /// root are not reset here.
        /// </summary>
        private void InitializeState()
        {
            ListClearer.ClearList(this.entitySets, '<', 'o');
            ListClearer.ClearList(this.state.Q, '\u0306', '\u0355');
            ListClearer.ClearList(this.state.V, 'ă', 'Ő');
            this.state.Y = 0;
            this.state.k = 0;
            this.state.u = 0;
            this.state.e = 0;
            this.complexTypeIndex = 0;
            this.otherHeaders = "";
            this.state.S = new AtomFeed2();
            this.state.R = new AtomEntry();
            this.entryIndex = 0;
            ListClearer.ClearList(this.entries, '\u0086', 'Õ');
            this.parser.ResetParser();
            this.totalCount = 0;
            this.state.a = true;
            this.ResetRequest();
        }

        internal static bool IsNullOrEmpty(string text)
        {
            return text == null || text.Length <= 0;
        }

        /// <summary>
        /// Returns false when either side is null or empty, so two empty strings are not treated as
        /// equal.
        /// </summary>
        internal static bool EqualsIgnoreCase(string first, string second)
        {
            if (IsNullOrEmpty(first) || IsNullOrEmpty(second))
            {
                return false;
            }
            return first.ToLower(MelmeTro.ExcelOps.Open.GetInvariantCulture('ȡ', 'ș')).Equals(second.ToLower(MelmeTro.ExcelOps.Open.GetInvariantCulture('Ȅ', 'ȼ')));
        }

        private string AppendPath(string basePath, string segment, bool encode)
        {
            if (IsNullOrEmpty(segment))
            {
                return basePath;
            }
            if (IsNullOrEmpty(basePath))
            {
                return segment;
            }
            if (encode)
            {
                segment = this.UrlEncode(segment, false);
            }
            return basePath + (basePath.EndsWith("/") ? "" : "/") + segment;
        }

        /// <summary>
        /// The first parameter starts with "?" and later ones with "&amp;". For example, "u" then
        /// "a=1" and "b=2" gives "u?a=1&amp;b=2".
        /// </summary>
        private string AppendQuery(string url, string parameter)
        {
            if (IsNullOrEmpty(parameter))
            {
                return url;
            }
            return url + (url.IndexOf("?") < 0 ? "?" : "&") + parameter;
        }

        private void SendRequest(int verb, string url, string body)
        {
            if (IsNullOrEmpty(body))
            {
                this.SendRequest(verb, url, SessionBase.emptyBytes);
            }
            else
            {
                this.SendRequest(verb, url, timeoutWaiter.EncodeString(body));
            }
        }

        /// <summary>
        /// Sends one request and turns its outcome into either parsed state or an exception. The
        /// transport error is held rather than thrown at once, so the response body can be read and
        /// the extra header text can be reset first.
        /// </summary>
        private void SendRequest(int verb, string url, byte[] body)
        {
            ConnectionException error = null;
            this.SetRedirectPolicy(1);
            this.SetTargetUrl(url);
            this.SetRequestPostData(body);
            if (this.GetQuery().Length > 0)
            {
                this.SetExtraHeaders(this.GetExtraHeaders() + this.GetQuery());
            }
            try
            {
                this.RunRequestAction(verb);
            }
            catch (ConnectionException ex)
            {
                error = ex;
            }
            // Clears the extra header text after every request, success or failure. An If-Match
            // line or query header added for one call therefore never carries over into the next
            // request.
            this.SetExtraHeaders("");
            byte[] response = this.GetReceivedBytes();
            string text;
            // Drops the leading Utf8Bom bytes before decoding. If they stay, the text no longer
            // starts at the root element.
            if (ByteBuffer5.StartsWith(response, Utf8Bom))
            {
                text = timeoutWaiter.SliceBytes(response, Utf8Bom.Length, response.Length - Utf8Bom.Length);
            }
            else
            {
                text = timeoutWaiter.DecodeBytes(response);
            }
            // When the body is empty, or the error code is 151 and the checked value contains a
            // "4", the original transport error is rethrown. Otherwise the body text becomes the
            // message of a ServerErrorCode (902) exception. An error body is never parsed as a
            // feed or entry.
            if (error != null)
            {
                if (IsNullOrEmpty(text) || (error.ReadErrorCode() == 151 && this.GetStatusCode(this.GetStatusLine()).Contains("4")))
                {
                    throw error;
                }
                throw new ConnectionException(ServerErrorCode, text);
            }
            // An empty success body, such as the reply to a DELETE, leaves the entries, feed and
            // metadata as they were.
            if (!IsNullOrEmpty(text))
            {
                this.ParseResponse(text);
            }
        }

        /// <summary>
        /// Chooses how to read the document from its root element name, compared
        /// case-insensitively. Any other root is ignored, and existing state is kept.
        /// </summary>
        private void ParseResponse(string text)
        {
            this.parser.ResetParser();
            this.parser.SetResolveOnSet(false);
            this.parser.SetBuildDom(true);
            this.parser.AppendString(text);
            this.parser.ValidateXPath("/");
            string rootName = this.parser.GetNodePrefix();
            if (EqualsIgnoreCase(rootName, "edmx"))
            {
                this.ParseMetadata();
            }
            else if (EqualsIgnoreCase(rootName, "feed"))
            {
                // Replaces all entries. Items are matched by local name, so entry, link and count
                // children are all found regardless of prefix.
                ListClearer.ClearList(this.entries, '\u0092', 'Á');
                this.parser.ValidateXPath("/feed");
                this.state.S.SetFeed(this.parser.rootNode);
                XmlNode node = (XmlNode) this.parser.rootNode.GetOsMajorVersion();
                int position = 0;
                while (node != null)
                {
                    if (EqualsIgnoreCase("entry", node.GetPrefix()))
                    {
                        // The XPath index is 1-based and counts only entries, e.g. the third entry
                        // read gets "/feed/entry[3]". The position counts every sibling, links
                        // included.
                        AtomEntry entry = new AtomEntry(node, this.parser.rootNode, position, "", "/feed/entry[" + (this.entries.GetCount() + 1) + "]");
                        SessionHandler.AddToList(this.entries, entry, 302, 331);
                        this.NotifyEntry(entry);
                    }
                    else if (EqualsIgnoreCase("link", node.GetPrefix()) && node.HasAttribute("rel", "next"))
                    {
                        for (int i = 0; i < node.children.GetCount(); i++)
                        {
                            PropertyEntry attribute = (PropertyEntry) node.children.GetItem(i);
                            if (EqualsIgnoreCase(attribute.GetKey(), "href"))
                            {
                                string href = attribute.GetContent();
                                // Keeps everything after "$skiptoken=" up to the end of the href.
                                // For example, "Orders?$skiptoken=7" gives "7", and any query
                                // parameters after the token are kept with it. Only the first href
                                // attribute of the link is examined.
                                int index = href.IndexOf("$skiptoken=");
                                if (index >= 0)
                                {
                                    index += "$skiptoken=".Length;
                                    this.state.W = EncodingHelper.Substring(href, index, href.Length);
                                }
                                break;
                            }
                        }
                    }
                    else if (EqualsIgnoreCase("count", node.GetPrefix()))
                    {
                        // An unreadable count is stored as 0 instead of failing the whole feed.
                        try
                        {
                            this.totalCount = EncodingHelper.ParseIntOrThrow(this.parser.GetNodeTextCache());
                        }
                        catch (System.Exception)
                        {
                            this.totalCount = 0;
                        }
                    }
                    position++;
                    node = (XmlNode) node.GetNextSibling();
                }
                // Runs even for an empty feed. The current path then comes from the fallback
                // entry.
                this.SelectEntry(0);
            }
            else if (EqualsIgnoreCase(rootName, "entry"))
            {
                ListClearer.ClearList(this.entries, 'Q', '\u0002');
                this.parser.ValidateXPath("/entry");
                AtomEntry entry = new AtomEntry(this.parser.rootNode, this.parser.rootNode, 0, "", "/entry");
                // An etag attribute on the entry element takes precedence. The response header is
                // used only when the attribute is absent or empty.
                string etag = this.parser.GetAttributeValueByName("etag");
                if (IsNullOrEmpty(etag))
                {
                    etag = this.FindEtagHeader();
                }
                if (!IsNullOrEmpty(etag))
                {
                    entry.SetId2(etag);
                }
                SessionHandler.AddToList(this.entries, entry, 435, 470);
                this.NotifyEntry(entry);
                this.SelectEntry(0);
            }
            else if (EqualsIgnoreCase(rootName, "error"))
            {
                // Builds "Code: X, Message: Y" from whichever parts are present. The exception is
                // thrown even when both parts are missing, with an empty message.
                string message = "";
                if (this.parser.ExistsNode("/error/code"))
                {
                    if (!IsNullOrEmpty(this.parser.GetNodeTextCache()))
                    {
                        message = message + "Code: " + this.parser.GetNodeTextCache();
                    }
                }
                if (this.parser.ExistsNode("/error/message"))
                {
                    if (!IsNullOrEmpty(this.parser.GetNodeTextCache()))
                    {
                        if (!IsNullOrEmpty(message))
                        {
                            message = message + ", ";
                        }
                        message = message + "Message: " + this.parser.GetNodeTextCache();
                    }
                }
                throw new ConnectionException(ServerErrorCode, message);
            }
        }

        /// <summary>
        /// Returns the first etag response header, compared case-insensitively, or "" when there is
        /// none.
        /// </summary>
        private string FindEtagHeader()
        {
            for (int i = 0; i < this.ResponseHeaderList.GetCount(); i++)
            {
                TextAccumulator2 header = (TextAccumulator2) this.ResponseHeaderList.GetAt(i);
                if (EqualsIgnoreCase(header.GetFrameworkLabel(), "etag"))
                {
                    return (string) header.GetBuffer();
                }
            }
            return "";
        }

        /// <summary>
        /// Rebuilds all schema lists from an edmx document and resets every selection index to 0.
        /// Associations are gathered in the first pass and resolved in a second pass, because a
        /// navigation property may refer to an association declared later or in another Schema.
        /// </summary>
        private void ParseMetadata()
        {
            ListClearer.ClearList(this.entitySets, '˝', 'ʎ');
            ListClearer.ClearList(this.state.Q, 'a', '2');
            ListClearer.ClearList(this.state.V, 'Ŝ', 'ď');
            ElementList associations = new ElementList();
            this.state.u = 0;
            this.state.e = 0;
            this.complexTypeIndex = 0;
            this.state.k = 0;
            this.state.Y = 0;
            this.parser.ValidateXPath("/Edmx/DataServices");
            // Schema and child positions are 1-based XPath indexes. The loop ends at the first
            // Schema position that does not exist.
            for (int schema = 1; this.parser.TryParseXPath("/Edmx/DataServices/Schema[" + schema + "]"); schema++)
            {
                string schemaNamespace = this.parser.GetAttributeValueByName("Namespace");
                int childCount = this.parser.GetNodeIndex();
                for (int child = 1; child <= childCount; child++)
                {
                    string childPath = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] { "/Edmx/DataServices/Schema[", schema, "]/[", child, "]" }, 47, 'l');
                    this.parser.ValidateXPath(childPath);
                    if (EqualsIgnoreCase(this.parser.GetNodePrefix(), "EntityContainer"))
                    {
                        for (int set = 1; this.parser.TryParseXPath(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] { childPath, "/EntitySet[", set, "]" }, 883, '\u0330')); set++)
                        {
                            EntityTypeReference entitySet = new EntityTypeReference(schemaNamespace, this.parser);
                            this.NotifyEntitySet(entitySet.GetDisplayName());
                            SessionHandler.AddToList(this.entitySets, entitySet, 478, 443);
                        }
                    }
                    else if (EqualsIgnoreCase(this.parser.GetNodePrefix(), "EntityType"))
                    {
                        SessionHandler.AddToList(this.state.Q, new EntityElement(schemaNamespace, this.parser), 201, 172);
                    }
                    else if (EqualsIgnoreCase(this.parser.GetNodePrefix(), "ComplexType"))
                    {
                        SessionHandler.AddToList(this.state.V, new StructuralElement(schemaNamespace, this.parser), 75, 46);
                    }
                    else if (EqualsIgnoreCase(this.parser.GetNodePrefix(), "Association"))
                    {
                        SessionHandler.AddToList(associations, new AssociationElement(schemaNamespace, this.parser), 1006, 907);
                    }
                }
            }
            // A navigation property whose relationship or either role is missing fails the whole
            // load with MetadataErrorCode (903). The lists are already partly filled at that
            // point.
            for (int i = 0; i < this.state.Q.GetCount(); i++)
            {
                EntityElement entityType = (EntityElement) this.state.Q.GetItem(i);
                for (int j = 0; j < entityType.GetNavigationProperties().GetCount(); j++)
                {
                    Association navigation = (Association) entityType.GetNavigationProperties().GetItem(j);
                    int index = this.FindIndex(associations, navigation.Origin(), true);
                    if (index < 0)
                    {
                        throw new ConnectionException(903, "Cannot find relationship: " + navigation.Origin() + ".");
                    }
                    AssociationElement association = (AssociationElement) associations.GetItem(index);
                    navigation.SetLongDescription(association.GetLongDescription());
                    navigation.SetSummary(association.GetSummary());
                    AssociationEnd fromEnd = association.FindEnd(navigation.GetFrameworkLabel());
                    if (fromEnd == null)
                    {
                        throw new ConnectionException(903, "Cannot find from role: " + navigation.GetFrameworkLabel() + ".");
                    }
                    navigation.SetDisplayName(fromEnd.GetLongDescription());
                    navigation.SetLongDescription(fromEnd.GetTypeName());
                    navigation.Multiplicity(fromEnd.GetMultiplicity());
                    navigation.StripNamespacePrefix(fromEnd.GetSummary());
                    if (fromEnd.GetDeleteAction() != 0)
                    {
                        navigation.Version2(fromEnd.GetDeleteAction());
                    }
                    AssociationEnd toEnd = association.FindEnd(navigation.Target2());
                    if (toEnd == null)
                    {
                        throw new ConnectionException(903, "Cannot find to role: " + navigation.Target2() + ".");
                    }
                    navigation.Comment4(toEnd.GetLongDescription());
                    navigation.Source3(toEnd.GetTypeName());
                    navigation.Ordinal4(toEnd.GetMultiplicity());
                    navigation.Direction(toEnd.GetSummary());
                    // A non-zero delete action on the to-end overwrites the one taken from the
                    // from-end, because both go through the same setter.
                    if (toEnd.GetDeleteAction() != 0)
                    {
                        navigation.Version2(toEnd.GetDeleteAction());
                    }
                }
            }
            // With no EntitySet in the metadata, the count is 0 and this throws IndexErrorCode
            // (432) after the lists are built.
            this.SetEntitySetIndex(0);
        }

        /// <summary>
        /// Matches case-insensitively. When qualified, the candidate is "Namespace.Name", e.g.
        /// "Model.Customer". Otherwise only the name is compared. A null or empty name always gives
        /// -1.
        /// </summary>
        private int FindIndex(ElementList list, string name, bool qualified)
        {
            if (IsNullOrEmpty(name))
            {
                return -1;
            }
            for (int i = 0; i < list.GetCount(); i++)
            {
                SchemaElement element = (SchemaElement) list.GetItem(i);
                if (EqualsIgnoreCase(name, (qualified ? element.GetName() + "." : "") + element.GetDisplayName()))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Maps an XPath to a loaded entry. "entry[n]/..." selects entry n counting from 1,
        /// "entry/..." selects the first entry (or the fallback when none are loaded), and a path
        /// with no slash selects the current entry. Anything else, a non-number, or n outside
        /// 1..count gives null.
        /// </summary>
        private AtomEntry FindEntry(string path)
        {
            if (IsNullOrEmpty(path))
            {
                return null;
            }
            path = TransferEventsBase.SubstringAt(path, 'ʛ', 640);
            int start = path.IndexOf("entry[");
            if (start >= 0)
            {
                // The first "]/" anywhere in the path ends the number. An earlier bracketed step
                // would therefore break the parse.
                int end = path.IndexOf("]/");
                if (end != -1)
                {
                    string number = EncodingHelper.Substring(path, start + 6, end);
                    int position = 0;
                    try
                    {
                        position = NumberParser.ParseIntValue(number, 895, 814);
                    }
                    catch (System.Exception)
                    {
                        return null;
                    }
                    if (position <= 0 || position > this.GetEntryCount())
                    {
                        return null;
                    }
                    return (AtomEntry) this.entries.GetItem(position - 1);
                }
            }
            else
            {
                if (path.IndexOf("entry/") >= 0)
                {
                    if (this.GetEntryCount() > 0)
                    {
                        return (AtomEntry) this.entries.GetItem(0);
                    }
                    return this.state.R;
                }
                if (path.IndexOf("/") == -1)
                {
                    return this.GetCurrentEntry();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the part of the path that starts at "content/properties/" (or at "properties/"
        /// when only that is present). A bare property name is prefixed with the properties path of
        /// the entry's first child, and the result is resolved again. With no children it returns
        /// "", which callers treat as an invalid XPath.
        /// </summary>
        private string ResolvePropertyPath(string path, AtomEntry entry)
        {
            if (IsNullOrEmpty(path))
            {
                return "";
            }
            int index = path.IndexOf("properties/");
            if (index >= 0)
            {
                if (path.IndexOf("content/properties/") >= 0)
                {
                    index = path.IndexOf("content/properties/");
                }
                return EncodingHelper.SubstringFrom(path, index);
            }
            string linkPath = null;
            if (entry != null && entry.GetContributorEmail().GetCount() != 0)
            {
                SchemaItem item = (SchemaItem) entry.GetContributorEmail().GetItem(0);
                linkPath = item.GetOsMajorVersion();
            }
            if (linkPath != null)
            {
                int position = linkPath.IndexOf("properties/");
                // 11 is the length of "properties/", so the prefix keeps the path up to and
                // including that segment.
                path = linkPath.Substring(0, position + 11) + path;
                return this.ResolvePropertyPath(path, entry);
            }
            return "";
        }

        /// <summary>
        /// Posts the current entry, usually the fallback entry after a reset, to the collection at
        /// the current path.
        /// </summary>
        public void CreateEntry()
        {
            AtomEntry entry = this.GetCurrentEntry();
            string url = this.state.N;
            url = this.AppendPath(url, this.currentPath, this.IsEnabled());
            url = this.AppendQuery(url, this.state.F);
            this.Qd("application/atom+xml");
            this.SendRequest(2, url, entry.ToAtomXml(this.parser.GetNamespaces(), false));
        }

        /// <summary>
        /// A null or empty method means GET. An unrecognised method keeps verb 1 but is still
        /// passed on as text. MERGE is sent with verb 5 and the method text is passed on as well.
        /// </summary>
        public void Send(string method, string url, string body)
        {
            int verb;
            if (IsNullOrEmpty(method))
            {
                method = "GET";
            }
            method = EnumParser.TrimText(method, 308, 317);
            verb = 1;
            if (EqualsIgnoreCase(method, "GET"))
            {
                verb = 1;
            }
            else if (EqualsIgnoreCase(method, "DELETE"))
            {
                verb = 6;
            }
            else if (EqualsIgnoreCase(method, "HEAD"))
            {
                verb = 3;
            }
            else if (EqualsIgnoreCase(method, "POST"))
            {
                verb = 2;
            }
            else if (EqualsIgnoreCase(method, "PUT"))
            {
                verb = 5;
            }
            else if (EqualsIgnoreCase(method, "MERGE"))
            {
                this.SetHttpVerb(method);
                verb = 5;
            }
            else
            {
                this.SetHttpVerb(method);
            }
            this.SendRequest(verb, url, body);
        }

        /// <summary>
        /// Sends the current entry's etag as If-Match unless the caller already supplied that
        /// header. The local entry is removed only after SendRequest returns without throwing.
        /// </summary>
        public void DeleteEntry()
        {
            if (!IsNullOrEmpty(this.GetEtag()) && !this.HasHeader("If-Match"))
            {
                this.SetExtraHeaders("If-Match:" + this.GetEtag() + SessionBase.NewLine + this.GetExtraHeaders());
            }
            string url = this.state.N;
            url = this.AppendPath(url, this.currentPath, this.IsEnabled());
            url = this.AppendQuery(url, this.state.F);
            this.SendRequest(6, url, "");
            this.entries.RemoveAtIndex(this.entryIndex);
            // Moves the selection to the new last entry. When the list becomes empty, the argument
            // is -1, which resets to a fresh fallback entry.
            if (this.entryIndex >= this.entries.GetCount())
            {
                this.SetEntryIndex(this.entries.GetCount() - 1);
            }
        }

        /// <summary>
        /// This is a plain substring test over all extra header text, so a header that merely
        /// contains the name also counts.
        /// </summary>
        private bool HasHeader(string name)
        {
            string headers = this.GetExtraHeaders() + this.otherHeaders;
            if (IsNullOrEmpty(headers))
            {
                return false;
            }
            headers = TransferEventsBase.SubstringAt(headers, 'Ȟ', 517);
            return headers.IndexOf(TransferEventsBase.SubstringAt(name, 'ˁ', 730)) >= 0;
        }

        /// <summary>
        /// Throws code 207 when the path selects no entry or has no properties part.
        /// </summary>
        public string GetPropertyValue(string path)
        {
            AtomEntry entry = this.FindEntry(path);
            string propertyPath = this.ResolvePropertyPath(path, entry);
            if (entry == null || IsNullOrEmpty(propertyPath))
            {
                throw new ConnectionException(207, "Invalid xPath, please check if xPath is correct.");
            }
            return entry.GetValue(propertyPath);
        }

        public void SetPropertyValue(string path, string value)
        {
            AtomEntry entry = this.FindEntry(path);
            string propertyPath = this.ResolvePropertyPath(path, entry);
            if (entry == null || IsNullOrEmpty(propertyPath))
            {
                throw new ConnectionException(207, "Invalid xPath, please check if xPath is correct.");
            }
            entry.SetAuthorFields(propertyPath, value);
        }

        /// <summary>
        /// Appends "$metadata" only when the root URI does not already contain it. The response
        /// fills the schema lists through ParseResponse.
        /// </summary>
        public void LoadMetadata()
        {
            if (IsNullOrEmpty(this.state.N))
            {
                throw new ConnectionException(901, "The ServiceRootURI must be set before get schema.");
            }
            string url = this.state.N;
            if (url.IndexOf("$metadata") < 0)
            {
                url = this.AppendPath(url, "$metadata", false);
            }
            this.SendRequest(1, url, "");
        }

        /// <summary>
        /// Options are appended in a fixed order: extra query, $filter, $orderby, $select, $skip,
        /// $top, $skiptoken. Each one is encoded and added only when it is non-empty. A skip token
        /// kept from the previous feed is sent again until it is cleared.
        /// </summary>
        public void ExecuteQuery()
        {
            if (IsNullOrEmpty(this.state.N))
            {
                throw new ConnectionException(901, "The ServiceRootURI must be set before do action.");
            }
            string url = this.state.N;
            url = this.AppendPath(url, this.currentPath, this.IsEnabled());
            url = this.AppendQuery(url, this.state.F);
            if (!IsNullOrEmpty(this.bgl))
            {
                url = this.AppendQuery(url, "$filter=" + this.UrlEncode(this.bgl, true));
            }
            if (!IsNullOrEmpty(this.state.c))
            {
                url = this.AppendQuery(url, "$orderby=" + this.UrlEncode(this.state.c, true));
            }
            if (!IsNullOrEmpty(this.state.J))
            {
                url = this.AppendQuery(url, "$select=" + this.UrlEncode(this.state.J, true));
            }
            if (!IsNullOrEmpty(this.skip))
            {
                url = this.AppendQuery(url, "$skip=" + this.UrlEncode(this.skip, true));
            }
            if (!IsNullOrEmpty(this.state.t))
            {
                url = this.AppendQuery(url, "$top=" + this.UrlEncode(this.state.t, true));
            }
            if (!IsNullOrEmpty(this.state.W))
            {
                url = this.AppendQuery(url, "$skiptoken=" + this.UrlEncode(this.state.W, true));
            }
            this.SendRequest(1, url, "");
        }

        public void ResetState()
        {
            this.InitializeState();
        }

        /// <summary>
        /// Matches the set name without a namespace, case-insensitively.
        /// </summary>
        public void SelectEntitySet(string name)
        {
            int index = this.FindIndex(this.entitySets, name, false);
            if (index < 0)
            {
                throw new ConnectionException(432, "Could not find schema entity: " + name + ".");
            }
            this.SetEntitySetIndex(index);
        }

        public void SelectProperty(string name)
        {
            EntityElement entityType = this.GetEntityType();
            if (entityType == null)
            {
                throw new ConnectionException(432, "Could not find schema property: " + name + ".");
            }
            int index = this.FindIndex(entityType.GetName(), name, false);
            if (index < 0)
            {
                throw new ConnectionException(432, "Could not find schema property: " + name + ".");
            }
            this.SetPropertyIndex(index);
        }

        public void SelectComplexType(string name)
        {
            int index = this.FindIndex(this.state.V, name, false);
            if (index < 0)
            {
                throw new ConnectionException(432, "Could not find schema complex type: " + name + ".");
            }
            // Sets the complex type directly, bypassing the property selection, and resets its
            // property index to 0.
            this.complexTypeIndex = index;
            this.SetComplexTypePropertyIndex(0);
        }

        /// <summary>
        /// Sends the current entry as Atom XML with verb 5. The etag becomes If-Match unless the
        /// caller already supplied that header.
        /// </summary>
        public void UpdateEntry()
        {
            AtomEntry entry = this.GetCurrentEntry();
            if (!IsNullOrEmpty(this.GetEtag()) && !this.HasHeader("If-Match"))
            {
                this.SetExtraHeaders("If-Match:" + this.GetEtag() + SessionBase.NewLine + this.GetExtraHeaders());
            }
            string url = this.state.N;
            url = this.AppendPath(url, this.currentPath, this.IsEnabled());
            url = this.AppendQuery(url, this.state.F);
            this.Qd("application/atom+xml");
            this.SendRequest(5, url, entry.ToAtomXml(this.parser.GetNamespaces(), false));
        }

        /// <summary>
        /// Rebuilds the element at the given path with the document's namespace declarations and
        /// the element's own attributes, sets the new value, and sends it with verb 5 as
        /// application/xml. The local value and etag are updated only after the request succeeds.
        /// </summary>
        public void WriteEntryXml(string path, string value)
        {
            this.parser.ValidateXPath(path);
            XmlNode node = (XmlNode) this.parser.currentNode;
            XmlStreamWriter writer = new XmlStreamWriter(null, ((SessionBase) this).syncObject);
            writer.AddSignedElementId(" ");
            writer.WriteDeclaration("1.0", true, true);
            writer.WriteStartElement(node.GetPrefix(), node.GetNamespace());
            for (int i = 0; i < this.parser.GetNamespaces().GetCount(); i++)
            {
                XmlAttribute namespaceDeclaration = (XmlAttribute) this.parser.GetNamespaces().GetItem(i);
                string name = "xmlns";
                if (!IsNullOrEmpty(namespaceDeclaration.GetName()))
                {
                    name = name + ":" + namespaceDeclaration.GetName();
                }
                writer.WriteAttributeString(name, "", namespaceDeclaration.GetValue());
            }
            for (int i = 0; i < node.children.GetCount(); i++)
            {
                PropertyEntry attribute = (PropertyEntry) node.children.GetAt(i);
                string name = attribute.GetPrefix();
                if (!IsNullOrEmpty(name))
                {
                    name = name + ":";
                }
                name = name + attribute.GetKey();
                writer.WriteAttributeString(name, attribute.GetValue(), attribute.GetContent());
            }
            writer.ParseInt(value);
            writer.ThrowPendingErrors();
            string url = this.state.N;
            url = this.AppendPath(url, this.currentPath, this.IsEnabled());
            url = this.AppendQuery(url, this.state.F);
            this.Qd("application/xml");
            if (!IsNullOrEmpty(this.GetEtag()) && !this.HasHeader("If-Match"))
            {
                this.SetExtraHeaders("If-Match:" + this.GetEtag() + SessionBase.NewLine + this.GetExtraHeaders());
            }
            this.SendRequest(5, url, writer.IsDeliveryMode());
            this.SetPropertyValue(path, value);
            // A new etag from the response headers replaces the stored one, so the next
            // conditional update does not fail on a stale value.
            string etag = this.FindEtagHeader();
            if (!IsNullOrEmpty(etag))
            {
                this.SetEtag(etag);
            }
        }

        public bool PathExists(string path)
        {
            return this.parser.HasAttribute(path);
        }

        /// <summary>
        /// Handles the options specific to this client. Every other option goes to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet option)
        {
            if (option.Is("TransferredHeaders"))
            {
                if (option.IsValueRequest())
                {
                    return this.GetResponseHeaderText();
                }
            }
            else if (option.Is("ReadFile") && !option.IsValueRequest())
            {
                // Reads the whole file in 16 KB blocks and parses it as if it were a service
                // response. An edmx, feed or entry file loads state exactly as a request would.
                ByteBuffer5 content = new ByteBuffer5();
                StreamWrapper stream = null;
                try
                {
                    try
                    {
                        stream = (StreamWrapper) (System.IO.Stream) new StreamWrapper((System.IO.Stream) new FileReadStream(option.AsString()));
                        byte[] buffer = new byte[16384];
                        int read;
                        while ((read = stream.ReadBlock(buffer, 0, buffer.Length)) > 0)
                        {
                            content.AppendRange(buffer, 0, read);
                        }
                    }
                    catch (System.IO.IOException)
                    {
                        throw new ConnectionException(SessionBase.CodeReadError, "Can't read file \"" + option.AsString() + "\".");
                    }
                }
                finally
                {
                    if (stream != null)
                    {
                        try
                        {
                            stream.Flush();
                        }
                        catch (System.IO.IOException)
                        {
                        }
                    }
                }
                this.ParseResponse(content.ToText());
            }
            else if (option.Is("NameAndEmailFormat"))
            {
                if (option.IsValueRequest())
                {
                    return "" + this.GetNameAndEmailFormat();
                }
                // Values outside 0..2 are rejected by the setter with FormatErrorCode (905).
                this.SetNameAndEmailFormat(option.AsInt());
            }
            else if (option.Is("Category"))
            {
                if (option.IsValueRequest())
                {
                    return this.GetCurrentEntry().GetOsMajorVersion();
                }
                this.GetCurrentEntry().SetCategoryTerm(option.AsString());
            }
            else if (option.Is("GenerateEntryXML") && option.IsValueRequest())
            {
                return EncodingHelper.DecodeBytesToText(this.GetCurrentEntry().ToAtomXml(this.parser.GetNamespaces(), true));
            }
            else if (option.Is("EncodeResourcePath"))
            {
                if (option.IsValueRequest())
                {
                    return "" + this.IsEnabled();
                }
                this.SetEnabled(option.AsBool());
            }
            else
            {
                return base.ApplyConfigProperty(option);
            }
            return "";
        }

        public virtual void NotifyEntitySet(string name)
        {
            if (this.state.b != null)
            {
                this.state.b.OnOpen(name);
            }
        }

        private void NotifyEntry(AtomEntry entry)
        {
            this.NotifyEntryAdded(entry.GetId(), entry.GetTitle(), entry.GetSummary(), entry.GetContributorUri());
        }

        public virtual void NotifyEntryAdded(string id, string title, string summary, string etag)
        {
            if (this.state.b != null)
            {
                this.state.b.OnFieldDefined(id, title, summary, etag);
            }
        }

        public virtual void NotifyLinkChanged(string name, string typeName, bool isNullable)
        {
            if (this.state.b != null)
            {
                this.state.b.OnFieldEncoding(name, typeName, isNullable);
            }
        }

        public override void OnError(int code, string description)
        {
            if (this.state.b != null)
            {
                this.state.b.OnStatus(code, description);
            }
        }

        /// <summary>
        /// The base handler runs before the owner is notified.
        /// </summary>
        public override void OnMessage(int code, string description)
        {
            base.OnMessage(code, description);
            if (this.state.b != null)
            {
                this.state.b.OnProperty(code, description);
            }
        }

        public override void OnHeader(string field, string value)
        {
            if (this.state.b != null)
            {
                this.state.b.OnKey(field, value);
            }
        }

        public override void OnSetCookie(string name, string value, string expires, string domain, string path, bool secure)
        {
            if (this.state.b != null)
            {
                this.state.b.OnSource(name, value, expires, domain, path, secure);
            }
        }

        /// <summary>
        /// Only direction 1 is forwarded. Other directions are ignored.
        /// </summary>
        public override void OnTransferStart(int direction)
        {
            if (direction == 1)
            {
                if (this.state.b != null)
                {
                    this.state.b.OnBegin(direction);
                }
            }
        }

        /// <summary>
        /// Only direction 1 is forwarded. Other directions are ignored.
        /// </summary>
        public override void OnTransfer(int direction, long bytesTransferred, int percentDone, byte[] data)
        {
            if (direction == 1)
            {
                if (this.state.b != null)
                {
                    this.state.b.OnWrite(direction, bytesTransferred, percentDone, data);
                }
            }
        }

        /// <summary>
        /// Only direction 1 is forwarded. Other directions are ignored.
        /// </summary>
        public override void OnFinished(int direction)
        {
            if (direction == 1)
            {
                if (this.state.b != null)
                {
                    this.state.b.OnEnd(direction);
                }
            }
        }

        public override void OnResult(int code, string text)
        {
            if (this.state.b != null)
            {
                this.state.b.OnValue(code, text);
            }
        }

        public override void OnStatus(string message, int level, string messageType)
        {
            if (this.state.b != null)
            {
                this.state.b.OnLog(message, level, messageType);
            }
        }

        private static byte[] Utf8Bom = new byte[] { 239, 187, 191 };
    }
}
