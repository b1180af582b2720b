/*
 * Writes OData results as an Atom XML feed, or as a single entry when the output options ask for
 * one, and serves as the base for the JSON writer. Initialize has to run first: it takes the query
 * options from the context and derives the HTTP method, current operation, title, base URI,
 * $select set, property mappings, key column and container. WriteEntry is then called per row, and
 * the first call writes the feed header; a header that throws turns the response into an error.
 * WriteFeed writes the footer, and writes the header first when no row came. Text collects in
 * output, and FlushResponse sends it to the stream in batches.
 */
using System;
using System.Globalization;
using MelmeTro;
using System.Data;

namespace FormulaEngine
{
    internal class ODataWriterBase : FeedWriterBase, IFeedHost
    {
        // standard DateTime format for ds
        public static string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss";
        //OData namespaces
        public static string AtomNamespace          = "http://www.w3.org/2005/Atom";
        public static string DataServicesNamespace  = "http://schemas.microsoft.com/ado/2007/08/dataservices";
        /// <summary>
        /// Written as the m prefix in WriteFeedHeader and as the error element's namespace in
        /// WriteError.
        /// </summary>
        public static string MetadataNamespace      = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";

        /// <summary>
        /// Query option keys read in Initialize for the feed title and the base link.
        /// </summary>
        private static string TitleKey = "odata:title";
        private static string LinkKey  = "odata:link";

        /// <summary>
        /// EDM names returned by GetEdmType and compared by the entry writers; an unrecognised
        /// declared type maps to an empty string instead.
        /// </summary>
        public static string EdmString      = "Edm.String";
        public static string EdmDateTime    = "Edm.DateTime";
        public static string EdmInt32       = "Edm.Int32";
        public static string EdmBoolean     = "Edm.Boolean";
        public static string EdmDouble      = "Edm.Double";

        private static string Indent = "  ";

        /// <summary>
        /// Set when the header is first attempted; every caller of BeginOutput checks it, so the
        /// header is tried at most once.
        /// </summary>
        private bool m_bOverrideOutput = false;
        /// <summary>
        /// Selects single-entry mode, which has no feed wrapper; WriteError also sets it so that no
        /// feed header is started afterwards.
        /// </summary>
        private bool m_bWriteFlagged=false;
        /// <summary>
        /// Set only when a second row arrives in single-entry mode; SetErrorStatus then passes 500
        /// rather than 400.
        /// </summary>
        private bool m_bItemsFound = false;
        /// <summary>
        /// Set when WriteFeedHeader threw; WriteEntry then drops every further row.
        /// </summary>
        private bool m_bHeaderFailed = false;
        
        /// <summary>
        /// When the header throws, output is truncated to drop the partial header text before the
        /// error body is written.
        /// </summary>
        private void BeginOutput(FeedContext poContext, AttributeItem poResult)
        {
            m_bOverrideOutput = true;
            try {
                 this.WriteFeedHeader(poContext, poResult);
            }
            catch(RSBException exp){
                output.Truncate(0);
                m_bHeaderFailed = true;
                this.SetErrorStatus(poContext, exp);
            }
        }

        /// <summary>
        /// Puts "(key)" into keyBuffer, using the key column's value, or entryIndex when there is
        /// no key column or the value is empty. Key 42 gives (42); a keyless third entry gives (3).
        /// Callers read keyBuffer straight afterwards for ids, links and the Location header.
        /// </summary>
        protected internal void WriteKeyPredicate(AttributeItem m_oResult)
        {
            keyBuffer.Truncate(0);

            //lock to the key passed from the client
            keyBuffer.Append("(");
            if (m_sKeyColumn != null && RequestHelpers.IsEmpty(m_oResult.GetValue(m_sKeyColumn)) == false)
                keyBuffer.Append(m_oResult.GetValue(m_sKeyColumn));
            else
                keyBuffer.Append(entryIndex.ToString());
            keyBuffer.Append(")");
        }

        /// <summary>
        /// When neither a row nor single-entry mode has started output, the header is written here,
        /// so an empty result still forms a complete feed.
        /// </summary>
        public void WriteFeed(FeedContext poContext)
        {
            if (m_bOverrideOutput == false && m_bWriteFlagged == false) this.BeginOutput(poContext, null);
            this.WriteFeedFooter(poContext);
        }

        /// <summary>
        /// When the value returned by context.f().f() is below 400, it passes 500 to U if
        /// m_bItemsFound is set, and 400 otherwise. Any exception in that step is swallowed, so
        /// WriteError runs in every case.
        /// </summary>
        public void SetErrorStatus(FeedContext poContext, MelmeTro.RSBException e)
        {
            HttpContextInfo context = AppInfo.fU();

            if (context != null)
            {
                try
                {
                    if (context.f().f() < 400)
                    {
                        if (m_bItemsFound)
                            context.f().U(500);
                        else
                            context.f().U(400);
                    }
                }
                catch (Exception) { }
            }
            this.WriteError(poContext, e);
        }

        /// <summary>
        /// Besides the steps below, it reads the key column from odata:key with any prefix up to
        /// the first colon removed (d:Id gives Id) and the container from odata:container.
        /// </summary>
        public virtual void Initialize(FeedContext poContext)
        {
            // FormatAsEntry in the output options switches to single-entry mode.
            if (RequestHelpers.ContainsText(ConfigKeys.FormatAsEntry, poContext.OutputOptions))
                m_bWriteFlagged = true;
            // Query options already set are kept; otherwise the next context item is taken with
            // PopItem.
            if (queryOptions == null)
                queryOptions = poContext.PopItem();

            m_sHTTPMethod = queryOptions.GetValue(ConfigKeys.DataPrefix + "httpmethod");
            // The operation comes from the ScriptElement returned by OutputOptions.akn.Mz() when
            // akn.MS() is above zero. Otherwise it comes from looking up the _opname query option
            // through OutputOptions.ako.Mg.
            if( poContext.OutputOptions.akn.MS() > 0){
                ScriptElement poChain = (ScriptElement)poContext.OutputOptions.akn.Mz();
                if(poChain != null)
                    m_oCurrentOperation = poChain.GetOperation();
            }
            else{
                string sOpName = queryOptions.FindFirstValue("_opname", false);
                if (sOpName != null)
                    m_oCurrentOperation = (OperationInfo)poContext.OutputOptions.ako.Mg( sOpName );
            }

            if (queryOptions != null && queryOptions.GetValue( TitleKey ) != null)
            {
                feedTitle = queryOptions.GetValue(TitleKey);
                baseUri = queryOptions.GetValue(LinkKey);
                if (baseUri == null)
                {
                    baseUri = "";
                }
                // A base link containing ".torratia" is cut four characters after the start of
                // that text and a slash is added.
                int idxExt = baseUri.IndexOf(".torratia");
                if (idxExt > -1)
                    baseUri = baseUri.Substring(0, idxExt + 4) + "/";
            }

            // In single-entry mode no feed element carries these namespace attributes and
            // xml:base, so they are collected here for BuildEntry to place in the opening entry
            // tag.
            if (m_bWriteFlagged && m_oOutputBuffer != null)
            {
                m_oOutputBuffer.Append(" xmlns:d=\"http://schemas.microsoft.com/ado/2007/08/dataservices\"");
                m_oOutputBuffer.Append(" xmlns:m=\"").Append(AtomNamespace).Append("\"");
                m_oOutputBuffer.Append(" xmlns:georss=\"").Append(MetadataNamespace).Append("\"");
                m_oOutputBuffer.Append(" xmlns:info=\"").Append(FeedProvider.BaseNamespace).Append("\"");
                m_oOutputBuffer.Append(" xml:base=\"").Append(baseUri).Append("\"");
            }

            // get the querystring projections
            String selectString = queryOptions.FindFirstValue("odata:select", true);
            // Tokens are stored lower-cased as keys with their original spelling as values:
            // Name,Id gives name→Name and id→Id.
            if (!RequestHelpers.IsEmpty(selectString))
            {
                //tokenize the string
                String[] selectTokens = GeneralHelper.SplitByComma(selectString, true);
                for (int Index = 0; Index < selectTokens.Length; Index++)
                {
                    selectedProperties.Exchange(selectTokens[Index].ToLower(), selectTokens[Index]);
                }

            }

            // Each data attribute adds a mapping keyed by the lower-cased column name. param.D is
            // the column name, with param.I used when D is empty, and param.H is the declared type
            // that GetEdmType later maps.
            if (m_oCurrentOperation != null)
            {
                for (int i = 0; i < m_oCurrentOperation.dataAttributes.CountItems(); i++)
                {
                    ProviderState param = (ProviderState)m_oCurrentOperation.dataAttributes.GetItem(i);
                    string sColumnName = param.D;
                    // if the schemacolumnname is the default, just use the columnname
                    if (GeneralHelper.IsNullOrEmpty(sColumnName))
                        sColumnName = param.I;

                    string sRelType = param.H;
                    propertyMappings.Exchange(sColumnName.ToLower(), new ODataWriterBase.PropertyMapping(sColumnName, sRelType));
                }
            }

            // get the key column
            m_sKeyColumn = queryOptions.GetValue("odata:key");
            // trim OData namespaces
            if (m_sKeyColumn != null && m_sKeyColumn.IndexOf(":") > -1)
                m_sKeyColumn = m_sKeyColumn.Substring(m_sKeyColumn.IndexOf(":") + 1);

            // load the container property
            this.m_sContainerName = queryOptions.GetValue("odata:container");
        }

        /// <summary>
        /// After a header failure, rows are dropped here before any entry text is built.
        /// </summary>
        public void WriteEntry(FeedContext poContext, AttributeItem poInternalResult){
            if (m_bOverrideOutput == false && m_bWriteFlagged == false)
                 this.BeginOutput(poContext, poInternalResult);
            if (m_bHeaderFailed) return;
            this.WriteEntryContent(poContext, poInternalResult);
        }

        /// <summary>
        /// Matches the declared type ignoring case: null or string, date or datetime, int or
        /// integer, bool or boolean, and double. Anything else, including the empty text returned
        /// for an unmapped column, yields an empty string.
        /// </summary>
        protected internal string GetEdmType(string sColName)
        {
            string sEdmType = this.GetDeclaredType(sColName);
            if (sEdmType == null || sEdmType.ToLower().Equals("string"))
                return ODataWriterBase.EdmString;
            else if (sEdmType.ToLower().Equals("datetime") || sEdmType.ToLower().Equals("date"))
                return ODataWriterBase.EdmDateTime;
            else if (sEdmType.ToLower().Equals("int") || sEdmType.ToLower().Equals("integer"))
                return ODataWriterBase.EdmInt32;
            else if (sEdmType.ToLower().Equals("bool") || sEdmType.ToLower().Equals("boolean"))
                return ODataWriterBase.EdmBoolean;
            else if (sEdmType.ToLower().Equals("double"))
                return ODataWriterBase.EdmDouble;
            else
                return "";
        }

        /// <summary>
        /// Writes all buffered output as UTF-8 to outputStream, or to the context's ResponseStream
        /// when that is null, then truncates the buffer; with no stream at all the text is dropped.
        /// Failures are rethrown as RSBException rsb:ds_response.
        /// </summary>
        protected internal void FlushResponse(FeedContext context)
        {
            try
            {
                byte[] m_oByteFeedArray = null;

                StreamWrapper3 oStream = outputStream;
                m_oByteFeedArray = TextConverter.StringToUtf8Bytes(output.Text());

                if (oStream != null || (context.ResponseStream != null))
                {
                    if (oStream == null)
                        oStream = context.ResponseStream;

                    if (oStream != null)
                    {
                        oStream.Write(m_oByteFeedArray);
                        oStream.Flush();
                    }
                }
                output.Truncate(0);
            }
            catch (Exception ex)
            {
                throw new RSBException("rsb:ds_response", "Unable to write an ATOM feed to the response stream." +
                                "The write failed because of the following error." + CodedException.GetExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Only for POST (ignoring case), and only when the context has an HTTP headers item, does
        /// it set the Location header and statuscode 201. Location is base URI + feed title + key
        /// predicate, so svc/ + Orders + (5) gives svc/Orders(5). statuscode goes on the response
        /// variables item.
        /// </summary>
        protected internal void SetLocationHeader(FeedContext poContext, string sSearchNew)
        {
            if (m_sHTTPMethod != null && TextHelper.EqualsIgnoreCase(m_sHTTPMethod, "post"))
            {
                if (poContext.GetItem(HttpHeadersItem.HttpHeadersLabel) != null)
                {
                    poContext.GetItem(HttpHeadersItem.HttpHeadersLabel).SetAttr("Location", baseUri + feedTitle + sSearchNew);
                    poContext.GetItem(ResponseVariables.Name).SetAttr("statuscode", "201" );
                }
            }
        }
        /// <summary>
        /// Create the XML for an Exception thrown while processing an OData request.
        /// </summary>
        protected internal virtual void WriteError(FeedContext context, RSBException exp)
        {
            // Sets an XML content type and writes an error element with the code and message
            // escaped, then flushes. Switching to single-entry mode afterwards keeps later writes
            // from starting a feed. Any exception is swallowed, so this never throws to its
            // caller.
            try {
                context.GetItem(HttpHeadersItem.HttpHeadersLabel).SetAttr("Content-Type", "application/xml");
                output.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n");
                output.Append("<error xmlns=\"" + MetadataNamespace + "\">\r\n");
                output.Append("<code>" + RequestHelpers.EscapeXmlText(exp.GetCode()) + "</code>\r\n");
                output.Append("<message>" + RequestHelpers.EscapeXmlText(exp.GetMessage()) + "</message>\r\n");
                output.Append("</error>");
                this.FlushResponse(context);
                m_bWriteFlagged = true; //stop rest of odata processing if you get an error
            }
            catch(Exception){  /* no place to go*/}
            
        }

        // writes the start of the feed
        protected internal virtual void WriteFeedHeader(FeedContext context, AttributeItem poResult)
        {
            // The feed id is base URI + title + "/". updated uses atom:updated when given,
            // otherwise the current timestamp. The operation's BuildInfoXml output and a self link
            // follow, plus m:count when odata:count is set. The feed element stays open until
            // WriteFeedFooter closes it.
            output.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n");
            output.Append("<feed xmlns=\"" + ODataWriterBase.AtomNamespace + "\" ");
            output.Append("xml:base=\"" + baseUri + "\" ");
            output.Append("xmlns:m=\"" + MetadataNamespace + "\" ");
            output.Append("xmlns:info=\"" + FeedProvider.BaseNamespace + "\" ");
            output.Append("xmlns:d=\"http://schemas.microsoft.com/ado/2007/08/dataservices\"");
            output.Append(">\r\n");
            output.Append(ODataWriterBase.Indent + "<title type=\"text\">");
            output.Append(feedTitle);
            output.Append("</title>\r\n");
            output.Append(Indent + "<id>");
            output.Append(baseUri);
            output.Append(feedTitle);
            output.Append("/</id>\r\n");
            output.Append(Indent + "<updated>");
            if (queryOptions.FindFirstValue("atom:updated", true) == null)
            {
                output.Append(RequestHelpers.GetTimestamp());
            }
            else
            {
                output.Append(queryOptions.FindFirstValue("atom:updated", true));
            }
            output.Append("</updated>\r\n");
            if (m_oCurrentOperation != null)
                output.Append(m_oCurrentOperation.BuildInfoXml());

            output.Append(Indent + "<link rel=\"self\" title=\"" + feedTitle + "\" href=\"" + feedTitle + "\" />\r\n");

            String sCount = queryOptions.FindFirstValue("odata:count", true);
            if (RequestHelpers.IsEmpty(sCount) == false)
                output.Append(Indent + "<m:count>"  + sCount + "</m:count>");
        }

        // add the result to the feed.
        protected internal virtual void WriteEntryContent(FeedContext context, AttributeItem poResult)
        {
            // entryIndex counts every row, including a rejected second row in single-entry mode.
            entryIndex++;
            if (m_bWriteFlagged == true)
            {
                // Single-entry mode holds the first entry, with its own XML declaration, in
                // m_sKeyedOutput until the footer. A second row sets m_bItemsFound and throws.
                if (m_bIsKeyQ == false)
                {
                    m_sKeyedOutput = "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>";
                    m_sKeyedOutput += this.BuildEntry(context, poResult);
                    m_bIsKeyQ = true;
                }
                else
                {
                    m_bItemsFound = true;
                    throw new RSBException("rsb:dataservices", "Multiple entries found for key-based query.");
                }
            }
            else
            {
                output.Append(this.BuildEntry(context, poResult));
                entriesBuffered += 1;

                // The batch flush happens on the 151st buffered entry, then the count starts again
                // from zero.
                if (entriesBuffered > 150)
                {
                    this.FlushResponse(context);
                    entriesBuffered = 0;
                }
            }
        }


        /// <summary>
        /// Normal mode takes the next context item with PopItem to read odata:nexturl, writes a
        /// next link with &amp; escaped as &amp;amp;, closes the feed and flushes. Single-entry
        /// mode writes the held entry, or nothing when no row came.
        /// </summary>
        protected internal virtual void WriteFeedFooter(FeedContext context)
        {
            if (m_bWriteFlagged == false)
            {
                String sNextURL = context.PopItem().GetValue("odata:nexturl");
                if (sNextURL != null)
                {
                    output.Append("<link rel=\"next\" href=\"").Append(sNextURL.Replace("&", "&amp;")).Append("\" />\r\n");
                }
                output.Append("</feed>\r\n");
                this.FlushResponse(context);
            }else{
                if(m_bIsKeyQ == true)
                {
                    output.Append(m_sKeyedOutput);
                    this.FlushResponse(context);
                }
            }
        }

        /// <summary>
        /// Builds one entry in the reused m_oOutLine buffer and returns its text. The key predicate
        /// serves as the title and ends the id and edit link. When a container is set, a category
        /// names InternalContainerSchema.Title. Mapped columns missing from the row are set to
        /// empty first, so they come out as null properties.
        /// </summary>
        private string BuildEntry(FeedContext context, AttributeItem poResult)
        {
            m_oOutLine.Truncate(0);
            this.WriteKeyPredicate(poResult);

            if (m_bWriteFlagged)
            {
                m_oOutLine.Append("<entry");
                m_oOutLine.Append(m_oOutputBuffer.Text());
                m_oOutLine.Append(">\n");
            }
            else
            {
                m_oOutLine.Append("<entry>\n");
                this.SetLocationHeader(context, keyBuffer.Text());
            }

            // metadata
            m_oOutLine.Append("<title>").Append(RequestHelpers.EscapeXmlText(keyBuffer.Text())).Append("</title>");
            m_oOutLine.Append("<id>").Append(RequestHelpers.EscapeXmlText(baseUri+ feedTitle + keyBuffer.Text())).Append("</id>");            
            if (m_sContainerName != null && m_sContainerName.Length > 0)
            {
                m_oOutLine.Append("<category term=\"Internal" + m_sContainerName + "Schema." + feedTitle+"\" scheme=\"http://schemas.microsoft.com/ado/2007/08/dataservices/scheme\" />");
            }
            m_oOutLine.Append("<link rel=\"edit\" title=\"" + feedTitle + "\" href=\"" + feedTitle + keyBuffer.Text() + "\"/>");
            m_oOutLine.Append("<content type=\"application/xml\">\n" )
                      .Append("\t\t<m:properties>\n");

            // find and set all relationship values with empty strings so they are not queried on
            ArrayListCursor poRSEnumerator = propertyMappings.KeyList();
            while (poRSEnumerator.IsAtEnd())
            {
                string sKey = (string)poRSEnumerator.NextItem();
                if (selectedProperties.CountEntries() > 0 && !selectedProperties.ContainsKey(sKey))
                    continue;

                // relationship value
                if (poResult.CountValues(sKey) == 0)
                    poResult.SetAttr(sKey, "");
            }

            // Each column must have a mapping and, when $select is used, be among the selected
            // names; the property name written is the mapped spelling.
            ObjectList3 oColumns;
            oColumns = poResult.ListAttributeNames(null, false);
            // sort the items.
            oColumns.Sort();

            for (int j = 0; j < oColumns.CountItems(); j++)
            {
                string sFieldName = (string)oColumns.GetObject(j);

                if (!this.HasPropertyMapping(sFieldName) || ((selectedProperties.CountEntries() > 0 && !selectedProperties.ContainsKey(sFieldName))))
                    continue;

                string sValue = poResult.GetValue(sFieldName);

                string sType = this.GetEdmType(sFieldName);
                sFieldName = this.GetColumnName(sFieldName);
                //write the name and type
                m_oOutLine.Append("<d:").Append(sFieldName);
                // With a known type, an empty value gets m:null="true", dates are reparsed in the
                // current culture and rewritten with DateTimeFormat, and booleans become true or
                // false. Id typed Edm.Int32 with value 5 gives <d:Id m:type="Edm.Int32">5</d:Id>;
                // empty, it gives <d:Id m:type="Edm.Int32" m:null="true"/>. With an empty type,
                // the value is written without m:type.
                if (!RequestHelpers.IsEmpty(sType))
                {
                    m_oOutLine.Append(" m:type=\"").Append(sType).Append("\"");
                    // write nulls
                    if (RequestHelpers.IsEmpty(sValue))
                    {
                        m_oOutLine.Append(" m:null=\"true\"");
                    }
                    else if (sType.Equals(ODataWriterBase.EdmDateTime))
                    {
                        FlexibleDateTime oDate = FlexibleDateTime.ParseFlexible(sValue, false, CultureInfo.CurrentCulture);
                        sValue = oDate.Format(DateTimeFormat );
                    }
                    else if (sType.Equals(ODataWriterBase.EdmBoolean))
                    {
                        sValue = GeneralHelper.ParseBoolOr(sValue, false) ? "true" : "false";
                    }
                }

                // don't write the close tag if there is nothing to close
                if (RequestHelpers.IsEmpty(sValue))
                    m_oOutLine.Append("/>");
                else
                    m_oOutLine.Append(">").Append(RequestHelpers.EscapeXmlText(sValue)).Append("</d:").Append(sFieldName).Append(">");
            }
            m_oOutLine.Append("\t\t</m:properties>\n");
            m_oOutLine.Append("</content>\n");
            m_oOutLine.Append("</entry>");
            string sOutput = m_oOutLine.Text();
            return sOutput;
        }

        /// <summary>
        /// Looks the name up as given among the mapping keys, which Initialize stores lower-cased;
        /// an empty name is never mapped.
        /// </summary>
        protected internal bool HasPropertyMapping(string colName)
        {
            if (RequestHelpers.IsEmpty(colName))
                return false;

            return propertyMappings.ContainsKey(colName);
        }

        /// <summary>
        /// Returns the mapping's column spelling, so key orderid gives OrderId; an unmapped name
        /// gives an empty string.
        /// </summary>
        protected internal string GetColumnName(string colName)
        {
            if (RequestHelpers.IsEmpty(colName) || propertyMappings.ContainsKey(colName) == false)
                return "";

            ODataWriterBase.PropertyMapping oValue = (ODataWriterBase.PropertyMapping)propertyMappings.Lookup(colName);
            return oValue.ColumnName;
        }

        /// <summary>
        /// Returns the declared type text for GetEdmType, or an empty string when unmapped. A
        /// mapping's own type may still be null, which GetEdmType treats as Edm.String.
        /// </summary>
        protected internal string GetDeclaredType(string colName)
        {
            if (RequestHelpers.IsEmpty(colName) || propertyMappings.ContainsKey(colName) == false)
                return "";

            ODataWriterBase.PropertyMapping oValue = (ODataWriterBase.PropertyMapping)propertyMappings.Lookup(colName);
            return oValue.DeclaredType;
        }

        /// <summary>
        /// Pairs a column's spelling with its declared type; instances live in propertyMappings
        /// under the lower-cased name.
        /// </summary>
        protected internal sealed class PropertyMapping
        {
            public string ColumnName;
            public string DeclaredType;
            
            public PropertyMapping(string sCollName, string sRelType)
            {
                ColumnName = sCollName;
                DeclaredType = sRelType;
            }
        }

        /// <summary>
        /// Shared buffer: subclasses append to it and FlushResponse empties it after each write.
        /// </summary>
        protected internal TextBuilder output = new TextBuilder();

        /// <summary>
        /// Set once single-entry mode has captured its entry in m_sKeyedOutput.
        /// </summary>
        private bool m_bIsKeyQ = false;
        private String m_sKeyedOutput = "";
 
        /// <summary>
        /// Taken from the context by Initialize. It supplies the title, link, key, select, count,
        /// callback, container and updated values.
        /// </summary>
        protected internal AttributeItem queryOptions = null;

        /// <summary>
        /// When set, output goes here instead of the context's ResponseStream.
        /// </summary>
        public StreamWrapper3 outputStream = null;


        /// <summary>
        /// URL to the current execution.  This will be passed back in the Location header.
        /// </summary>
        protected internal String baseUri = "";
        /// <summary>
        /// Collection name to be used in the atom feed.
        /// </summary>
        protected internal String feedTitle = "";

        /// <summary>
        /// Its data attributes define the property mappings, and its BuildInfoXml output goes into
        /// the feed header.
        /// </summary>
        private OperationInfo m_oCurrentOperation = null;

        private string m_sHTTPMethod = null;

        /// <summary>
        /// $select projections, lower-cased token to original spelling; when empty, every mapped
        /// column is written.
        /// </summary>
        protected internal ObjectTable selectedProperties = new ObjectTable();

        /// <summary>
        /// Reused for each entry built by BuildEntry; truncated at the start of every build.
        /// </summary>
        private TextBuilder m_oOutLine = new TextBuilder();
        /// <summary>
        /// Namespace attributes that Initialize collects for the opening tag in single-entry mode.
        /// </summary>
        private TextBuilder m_oOutputBuffer = new TextBuilder();

        /// <summary>
        /// Rebuilt by WriteKeyPredicate for each entry as "(key)".
        /// </summary>
        protected internal TextBuilder keyBuffer = new TextBuilder(); //used for metadata & external referening 
        protected internal ObjectTable propertyMappings = new ObjectTable(); // maintains datatypes
        private string m_sKeyColumn = null;
        /// <summary>
        /// Entries buffered since the last batch flush.
        /// </summary>
        protected internal int entriesBuffered = 0;
        /// <summary>
        /// When non-empty, each XML entry gets a category element built from it.
        /// </summary>
        private String m_sContainerName = "";
        /// <summary>
        /// used for atom numbering
        /// </summary>
        protected internal int entryIndex = 0;
    }
}
