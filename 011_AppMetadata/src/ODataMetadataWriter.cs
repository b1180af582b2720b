/*
 * Produces an OData EDMX metadata document. The first call to WriteEntity or Finish writes the XML
 * declaration and opens the Edmx, DataServices and Schema elements. Each WriteEntity call emits
 * and flushes an EntityType for one item, while its EntitySet line is only collected. Finish then
 * writes all collected sets inside one EntityContainer and closes the open elements. Every
 * EntityType therefore precedes the container, and Finish must be the last call.
 */
namespace App.Metadata {
    internal sealed class ODataMetadataWriter: HandlerBase, IItemWriter {
        private TextBuilder builder = new TextBuilder();
        private bool started = false;
        /// <summary>
        /// Picks the status HandleError sets: 500 when true, 400 otherwise.
        /// </summary>
        private bool serverError = false;
        public OutputStreamWrapper OutputStream = null;
        private RsbItem metaItem = null;

        /// <summary>
        /// Accumulated EntitySet lines, one per table with columns, written only by Finish.
        /// </summary>
        private string entitySets = "";
        private string containerName = "";  // name of entity container.
        internal string label = "";

        public ODataMetadataWriter() {
        }

        public static string AtomContentType = "application/atom+xml";

        private static string EdmxVersion = "1.0";
        private static string EdmxNamespace = "http://schemas.microsoft.com/ado/2007/06/edmx";
        private static string DataServicesNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices";
        private static string MetadataNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";
        private static string EdmNamespace = "http://schemas.microsoft.com/ado/2007/05/edm";
        /// <summary>
        /// Each indentation level adds two spaces, so Indent5 is ten spaces.
        /// </summary>
        private static string Indent1 = "  ";
        private static string  Indent2 = Indent1 + Indent1;
        private static string  Indent3 = Indent2 + Indent1;
        private static string  Indent4 = Indent3 + Indent1;
        private static string  Indent5 = Indent4 + Indent1;

        private void WriteHeader(RequestContext context) {
            started = true;
            string header = "";
            try {
                bool skip = !(this.metaItem == null);
                if (!skip) {
                    this.metaItem = context.TopMetaItem();
                }
                // The Content-Type in the HTTP headers item is changed to application/xml only
                // when that item exists.
                skip = context.FindItem(HttpHeadersItem.HttpHeadersTempName) == null;
                if (!skip) {
                    context.FindItem(HttpHeadersItem.HttpHeadersTempName).SetAttribute("Content-Type", "application/xml");
                }
                // The container name falls back to ExportConstants.DefaultContainerName when
                // odata:container is null or empty. The schema namespace is built from it, so a
                // container Books gives InternalBooksSchema.
                this.containerName = this.metaItem.GetAttribute("odata:container");
                skip = this.containerName != null && this.containerName.Length > 0;
                if (!skip) {
                    this.containerName = ExportConstants.DefaultContainerName;
                }
                header = header + "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>\r\n";
                string previous = header;
                string[] parts = new string[6];
                parts[0] = previous;
                parts[1] = "<edmx:Edmx Version=\"";
                parts[2] = ODataMetadataWriter.EdmxVersion;
                parts[3] = "\" xmlns:edmx=\"";
                parts[4] = ODataMetadataWriter.EdmxNamespace;
                parts[5] = "\">\r\n";
                header = string.Concat (parts);
                header = header + ODataMetadataWriter.Indent1 + "<edmx:DataServices xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata\" m:DataServiceVersion=\"2.0\">\r\n";
                previous = header;
                parts = new string[11];
                parts[0] = previous;
                parts[1] = ODataMetadataWriter.Indent2;
                parts[2] = "<Schema Namespace=\"Internal";
                parts[3] = this.containerName;
                parts[4] = "Schema\" xmlns:d=\"";
                parts[5] = ODataMetadataWriter.DataServicesNamespace;
                parts[6] = "\" xmlns:m=\"";
                parts[7] = ODataMetadataWriter.MetadataNamespace;
                parts[8] = "\" xmlns=\"";
                parts[9] = ODataMetadataWriter.EdmNamespace;
                parts[10] = "\">\r\n";
                header = string.Concat (parts);
                this.builder.Append (header);
            } catch (MelmeTro.RSBException error) {
                this.HandleError (context, error);
            }
        }

        public void Finish(RequestContext context) {
            bool alreadyStarted = this.started;
            if (!alreadyStarted) {
                this.WriteHeader (context);
            }
            // The container holds every EntitySet collected by WriteEntity and is marked as the
            // default container.
            this.builder.Append (ODataMetadataWriter.Indent3 + "<EntityContainer Name=\"" + this.containerName + "\" m:IsDefaultEntityContainer=\"true\">\r\n" );
            this.builder.Append (this.entitySets);
            this.builder.Append (ODataMetadataWriter.Indent3 + "</EntityContainer>\r\n" );
            this.builder.Append (ODataMetadataWriter.Indent2 + "</Schema>\r\n");
            this.builder.Append (ODataMetadataWriter.Indent1 + "</edmx:DataServices>\r\n</edmx:Edmx>\r\n" );
            this.FlushOutput (context);
        }

        /// <summary>
        /// Sets 500 when serverError is true and 400 otherwise, but leaves an existing status of
        /// 400 or above untouched, then ends the response. Any exception here is swallowed, so
        /// handling an error does not throw.
        /// </summary>
        public void HandleError(RequestContext context, MelmeTro.RSBException error) {
            ServerPath server = AppContext.GetServerPath();
            try {
                bool hasStatus = server.GetResponse().GetStatusCode () >= 400;
                if (!hasStatus) {
                    bool clientError = !this.serverError;
                    if (!clientError) {
                        server.GetResponse ().SetStatus (500, error.GetMessage ());
                    } else {
                        server.GetResponse ().SetStatus (400, error.GetMessage ());
                    }
                }
                server.GetResponse ().End ();
            } catch (System.Exception) {}
        }

        /// <summary>
        /// Maps a column type by its lowercased, trimmed prefix: datetime to Edm.DateTime, int to
        /// Edm.Int32 (so integer and int64 also give Edm.Int32), double to Edm.Double, and bool to
        /// Edm.Boolean with no Nullable attribute. Anything else becomes an unbounded,
        /// variable-length Edm.String. A key column, where isKey is true in any letter case, is not
        /// nullable. For example, id with Integer and TRUE yields a tab and Property Name="id"
        /// Type="Edm.Int32" Nullable="false" with a closing slash.
        /// </summary>
        private string BuildProperty(string name, string dataType, string isKey) {
            string maxLength = "Max";
            string nullable = "true";
            bool notKey = !isKey.ToLower ().Equals ("true");
            if (!notKey) {
                nullable = "false";
            }
            string property;
            property = "\t<Property Name=\"" + name + "\" Type=\"";
            string type = dataType.ToLower ().Trim ();
            bool other = !type.StartsWith ("datetime");
            if (!other) {
                property = property + "Edm.DateTime\" Nullable=\"" + nullable + "\"";
            } else {
                other = !type.StartsWith ("int");
                if (!other) {
                    property = property + "Edm.Int32\" Nullable=\"" + nullable + "\"";
                } else {
                    other = !type.StartsWith ("double");
                    if (!other) {
                        property = property + "Edm.Double\" Nullable=\"" + nullable + "\"";
                    } else {
                        other = !type.StartsWith ("bool") && !type.StartsWith ("boolean");
                        if (!other) {
                            property += "Edm.Boolean\"";
                        } else {
                            string previous = property;
                            string[] parts = new string[6];
                            parts[0] = previous;
                            parts[1] = "Edm.String\" Nullable=\"";
                            parts[2] = nullable;
                            parts[3] = "\" MaxLength=\"";
                            parts[4] = maxLength;
                            parts[5] = "\" ";
                            property = string.Concat(parts);
                            property += "FixedLength=\"false\" ";
                        }
                    }
                }
            }
            property += "/>\r\n";
            string result = property;
            return result;
        }

        public void Prepare(RequestContext context) {
        }

        /// <summary>
        /// Column names come from odata:cname, and the key flag and type at the same index come
        /// from odata:iskey and odata:cdatatype. All three lists must line up, with the latter two
        /// at least as long as the first. An item without odata:cname produces neither an
        /// EntityType nor an EntitySet.
        /// </summary>
        public void WriteEntity(RequestContext context, RsbItem item) {
            bool alreadyStarted = this.started;
            if (!alreadyStarted) {
                this.WriteHeader (context);
            }
            ObjectList columns = item.GetValues ("odata:cname", false);
            string table = item.GetAttribute ("odata:table");
            string entityType = "";
            string keys = "";
            string properties = "";
            if (columns != null) {
                // The EntitySet names its entity type through the schema namespace built in
                // WriteHeader, e.g. InternalBooksSchema.Orders for table Orders.
                this.entitySets = string.Concat(new string[]
                {
                this.entitySets,
                ODataMetadataWriter.Indent4,
                "<EntitySet Name=\"",
                table,
                "\" EntityType=\"Internal",
                this.containerName,
                "Schema.",
                table,
                "\" />\r\n"
                });
                int index = 0;
                while (index < columns.GetCount ()) {
                    string name = WebUtils.StripPrefix ((string)columns.GetItem (index));
                    string isKey = (string)item.GetValues ("odata:iskey", false).GetAt (index);
                    string dataType = (string)item.GetValues ("odata:cdatatype", false).GetAt (index);
                    bool notKey = !isKey.ToLower ().Equals ("true");
                    // Every key column adds a PropertyRef, so two key columns make a composite
                    // key; with none, the Key element is written empty.
                    if (!notKey) {
                        keys = string.Concat(new string[]
                        {
                        keys, 
                        ODataMetadataWriter.Indent5, 
                        "<PropertyRef Name=\"", 
                        name, 
                        "\" />\r\n"
                        });
                    }
                    properties += this.BuildProperty (name, dataType, isKey);
                    index++;
                }
                entityType = ODataMetadataWriter.Indent3 + "<EntityType Name=\"" + table + "\">\r\n";
                entityType = entityType + ODataMetadataWriter.Indent4 + "<Key>\r\n";
                entityType += keys;
                entityType = entityType + ODataMetadataWriter.Indent4 + "</Key>\r\n";
                entityType += properties;
                entityType = entityType + ODataMetadataWriter.Indent3 + "</EntityType>\r\n";
                this.builder.Append (entityType);
                this.FlushOutput (context);
            }
        }

        /// <summary>
        /// Output goes to the OutputStream field when set and to the context's response stream
        /// otherwise, and is dropped when both are null. Failures are rethrown as an RSBException
        /// with code rsb:ds_response.
        /// </summary>
        private void FlushOutput(RequestContext context) {
            try {
                OutputStreamWrapper stream = this.OutputStream;
                byte[] buffer = NameMatcher.EncodeOutput (this.builder.ToBytes ());
                bool keepStream = stream != null || context.responseStream == null;
                if (!keepStream) {
                    stream = context.responseStream;
                }
                if (stream != null) {
                    stream.Write (buffer);
                    stream.Flush ();
                }
                this.builder = new TextBuilder ();
            } catch (System.Exception ex) {
                throw new MelmeTro.RSBException ("rsb:ds_response", "Unable to write an ATOM feed to the response stream.The write failed because of the following error." + ExceptionFormatter.Format (ex));
            }
        }
    }
}
