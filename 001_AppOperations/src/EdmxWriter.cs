/*
 * Builds an OData metadata (EDMX) document. The first write opens the Edmx, DataServices and
 * Schema elements. Each WriteEntityType call writes its EntityType at once and adds an EntitySet
 * line to entitySets. WriteDocument then writes the EntityContainer holding all the collected sets
 * and closes the document, so it must come after the last WriteEntityType. Each step flushes its
 * text to the stream.
 */
using System;

namespace App.Operations {
    internal sealed class EdmxWriter : FeedWriterBase, IFeedWriter {
        public static string ContentType = "application/atom+xml";

        private static string EdmxVersion = "1.0";

        private static string EdmxNamespace = "http://schemas.microsoft.com/ado/2007/06/edmx";

        private static string DataServicesNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices";

        private static string MetadataNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";

        private static string EdmNamespace = "http://schemas.microsoft.com/ado/2007/05/edm";

        /// <summary>
        /// Indent levels of two spaces each, so Indent5 is ten spaces.
        /// </summary>
        private static string Indent1 = "  ";

        private static string Indent2 = Indent1 + Indent1;

        private static string Indent3 = Indent2 + Indent1;

        private static string Indent4 = Indent3 + Indent1;

        private static string Indent5 = Indent4 + Indent1;

        private OutputBuilder buffer = new OutputBuilder();

        private bool headerWritten = false;

        /// <summary>
        /// Makes WriteError send status 500 instead of 400.
        /// </summary>
        private bool serverError = false;

        public StreamAdapter outputStream = null;

        private InfoElement feed = null;

        /// <summary>
        /// Collects EntitySet lines until WriteDocument places them inside the container.
        /// </summary>
        private string entitySets = "";

        private string containerName = "";

        internal string schemaPrefix = "";


        // Constructor.
        public EdmxWriter() {
        }


        /// <summary>
        /// Also sets the response Content-Type to application/xml. The container name comes from
        /// odata:container, or a constant when that is empty. The schema namespace is built from
        /// it, so container "Sales" gives "InternalSalesSchema". headerWritten is set first, so a
        /// failure routed to WriteError is not retried.
        /// </summary>
        private void WriteHeader(RequestContext context) {
            this.headerWritten = true;
            string title = "";
            try {
            // Produce the ODATA metadata file.
                if (this.feed == null) {
                    this.feed = context.sz();
                }
                if (context.sM(ContentHeaders.g) != null) {
                    context.sM(ContentHeaders.g).so("Content-Type", "application/xml");
                }
                this.containerName = this.feed.sV("odata:container");
                if ((this.containerName == null) || (this.containerName.Length <= 0)) {
                    this.containerName = Constants.nV;
                }
                title += "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>" + "\r\n";
                title += "<edmx:Edmx Version=\"" + EdmxVersion + "\" xmlns:edmx=\"" + EdmxNamespace + "\">\r\n";
                title += Indent1 + "<edmx:DataServices xmlns:m=\"" 
                         + "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata" 
                         + "\" m:DataServiceVersion=\"2.0\">\r\n";
                title += Indent2 + "<Schema Namespace=\"Internal" + this.containerName + "Schema\" xmlns:d=\"" + DataServicesNamespace + "\" xmlns:m=\"" + MetadataNamespace + "\" xmlns=\"" + EdmNamespace + "\">\r\n";
                this.buffer.sj(title);
            } catch (MelmeTro.RSBException ex) {
                this.WriteError(context, ex);
            }
        }


        public void WriteDocument(RequestContext context) {
            if (!this.headerWritten) {
                this.WriteHeader(context);
            }
            this.buffer.sj(Indent3 + "<EntityContainer Name=\"" + this.containerName + "\" m:IsDefaultEntityContainer=\"true\">\r\n");
            this.buffer.sj(this.entitySets);
            this.buffer.sj(Indent3 + "</EntityContainer>\r\n");
            this.buffer.sj(Indent2 + "</Schema>\r\n");
            this.buffer.sj(Indent1 + "</edmx:DataServices>\r\n</edmx:Edmx>\r\n");
            this.FlushOutput(context);
        }
        /// <summary>
        /// The status is changed only when it is still below 400, and no error text is written to
        /// the body. A null response or any other exception ends in the empty catch.
        /// </summary>
        public void WriteError(RequestContext context, MelmeTro.RSBException error) {
            ResponseContext response = HostRegistry.ns();
            try {
                if (response.n().n() < 400) {
                    if (this.serverError) {
                        response.n().n(500, error.GetMessage());
                    } else {
                        response.n().n(400, error.GetMessage());
                    }
                }
                response.n().g();
            } catch (System.Exception) {
            }
        }
        /// <summary>
        /// The type is chosen by prefix: datetime, int, double or bool; anything else becomes a
        /// string with MaxLength Max. Key columns are not nullable. For example, ("Id", "integer",
        /// "TRUE") gives Edm.Int32 with Nullable="false". Booleans get no Nullable attribute.
        /// </summary>
        private string BuildProperty(string name, string dataType, string isKey) {
            string maxLength = "Max";
            string nullable = "true";
            if (isKey.ToLower().Equals("true")) {
                nullable = "false";
            }
            String property = "\t<Property Name=\"" + name + "\" Type=\"";
            String type = dataType.ToLower().Trim();
            if (type.StartsWith("datetime")) {
                property = property + "Edm.DateTime\" Nullable=\"" + nullable + "\"";
            } else if (type.StartsWith("int")) {
                property = property + "Edm.Int32\" Nullable=\"" + nullable + "\"";
            } else if (type.StartsWith("double")) {
                property = property + "Edm.Double\" Nullable=\"" + nullable + "\"";
            } else if ((type.StartsWith("bool")) || (type.StartsWith("boolean"))) {
                property = property + "Edm.Boolean\"";
            } else {
                property = property + "Edm.String\" Nullable=\"" + nullable + "\" MaxLength=\"" + maxLength + "\" ";
                property = property + "FixedLength=\"false\" ";
            }
            property = property + "/>\r\n";
            return property;
        }

        public void Finish(RequestContext context) {
        }


        /// <summary>
        /// Reads odata:cname together with the odata:iskey and odata:cdatatype lists, pairing them
        /// by the same index i, so those lists need at least as many entries as there are columns.
        /// An item with no columns writes nothing.
        /// </summary>
        public void WriteEntityType(RequestContext context, InfoElement item) {
            if (!this.headerWritten) {
                this.WriteHeader(context);
            }
            ObjectList columns = item.sj("odata:cname", false);
            String table = item.sV("odata:table");
            string properties = "";
            String keys = "";
            string title = "";
            if (columns == null) {
                return;
            }
            // Add the entities.
            this.entitySets += Indent4 + "<EntitySet Name=\"" + table + "\" EntityType=\"Internal" + this.containerName + "Schema." + table + "\" />\r\n";
            for (int i = 0; i < columns.ItemCount(); i++) {
                string column = WebHelpers.StripSchemePrefix((string)columns.ItemAt(i));
                string isKey = ((string)item.sj("odata:iskey", false).GetAt(i));
                string dataType = ((string)item.sj("odata:cdatatype", false).GetAt(i));
                if (isKey.ToLower().Equals("true")) {
                    keys += Indent5 + "<PropertyRef Name=\"" + column + "\" />\r\n";
                }
                properties += this.BuildProperty(column, dataType, isKey);
            }
            title = Indent3 + "<EntityType Name=\"" + table + "\">\r\n";
            title = title + Indent4 + "<Key>\r\n";
            title += keys;
            title = title + Indent4 + "</Key>\r\n";
            title += properties;
            title = title + Indent3 + "</EntityType>\r\n";
            this.buffer.sj(title);
            this.FlushOutput(context);
        }

        /// <summary>
        /// Works the same as the Atom writer's flush, except that failures use the rsb:ds_response
        /// code.
        /// </summary>
        private void FlushOutput(RequestContext context) {
            try {
                byte[] buf = null;
                StreamAdapter outS = this.outputStream;
                buf = ByteConverter.su(this.buffer.ng());
                if ((outS == null) && (context.asy != null)) {
                    outS = context.asy;
                }
                if (outS != null) {
                    outS.Write(buf);
                    outS.Flush();
                }
                this.buffer = new OutputBuilder();
            } catch (System.Exception e) {
                throw new MelmeTro.RSBException("rsb:ds_response", "Unable to write an ATOM feed to the response stream." +
                                              "The write failed because of the following error." +
                                              ExceptionFormatter.sM(e));
            }
        }
    }
}
