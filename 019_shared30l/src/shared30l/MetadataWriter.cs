/*
 * Builds an EDMX metadata document that describes tables as entity types. The first Apply or Start
 * writes the edmx, DataServices and Schema openings. Each Apply that carries column data appends
 * one EntityType at once and adds an EntitySet line to entitySets. Start then writes an
 * EntityContainer holding all the collected EntitySet lines and closes every open element. Output
 * is flushed after each step, and Fail only sets a status and logs, writing no body.
 */
namespace shared30l
{
    internal sealed class MetadataWriter : IPhaseHandler, IApplier
    {
        private const int ServerErrorCode = 500;
        private const int BadRequestCode = 400;
        internal MelmeTro.RSBException lastException;
        /// <summary>
        /// Sets the Content-Type header when a headers item exists, and takes the container name
        /// from odata:container, falling back to ConfigKeys.DbName when that is missing or empty.
        /// The schema namespace wraps the container name as Internal…Schema, so "Shop" gives
        /// "InternalShopSchema", and the EntitySet references in Apply use the same form. The
        /// header is built in a local string and appended only at the end, so a failure leaves the
        /// buffer untouched.
        /// </summary>
        private void WriteHeader(QuerySession session)
        {
            started = true;
            string header = "";
            try
            {
                if (input == null)
                {
                    input = session.GetCurrentInput();
                }
                if (session.GetItem(HttpHeaderAttributes.HttpHeadersName) != null)
                {
                    session.GetItem(HttpHeaderAttributes.HttpHeadersName).SetAttr("Content-Type", "application/xml");
                }
                containerName = input.GetAttr("odata:container");
                if (!(containerName != null && StringChecks.GetLength(containerName, 537, 634) > 0))
                {
                    containerName = ConfigKeys.DbName;
                }
                header = CryptoParameters.ConcatStrings(header, "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>\r\n", 859, 836);
                header = MetadataSection.ConcatStrings(new string[] { header, "<edmx:Edmx Version=\"", EdmxVersion, "\" xmlns:edmx=\"", EdmxNamespace, "\">\r\n" }, 923, 1014);
                header = RandomSource.JoinParts(header, Indent, "<edmx:DataServices xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata\" m:DataServiceVersion=\"2.0\">\r\n", 545, 596);
                header = MetadataSection.ConcatStrings(new string[] { header, Indent2, "<Schema Namespace=\"Internal", WebUtils.HtmlEncode(containerName), "Schema\" xmlns:d=\"", DataServicesNamespace, "\" xmlns:m=\"", MetadataNamespace, "\" xmlns=\"", EdmNamespace, "\">\r\n" }, 329, 292);
                buffer.Append(header);
            }
            catch (MelmeTro.RSBException ex)
            {
                this.Fail(session, ex);
            }
        }
        /// <summary>
        /// Writes the header when no item came, so an empty result still yields a complete document
        /// with an empty container.
        /// </summary>
        public void Start(QuerySession session)
        {
            if (!started)
            {
                this.WriteHeader(session);
            }
            buffer.Append(MelmeTro.FileOps.Read.ConcatStrings(Indent3, "<EntityContainer Name=\"", WebUtils.HtmlEncode(containerName), "\" m:IsDefaultEntityContainer=\"true\">\r\n", 167, 162));
            buffer.Append(entitySets);
            buffer.Append(CryptoParameters.ConcatStrings(Indent3, "</EntityContainer>\r\n", 851, 844));
            buffer.Append(CryptoParameters.ConcatStrings(Indent2, "</Schema>\r\n", 997, 1018));
            buffer.Append(Indent + "</edmx:DataServices>\r\n</edmx:Edmx>\r\n");
            WriteOutput(session);
        }
        /// <summary>
        /// Sets status 500 when serverError is set and 400 otherwise, then logs the message;
        /// exceptions from either step are ignored.
        /// </summary>
        public void Fail(QuerySession session, MelmeTro.RSBException error)
        {
            IFeedNode node = RequestContextFactory.CreateRequestContext();
            try
            {
                if (serverError)
                {
                    node.GetMetadata().SetStatus(500, ServiceException.ExtractMessage(error, 261, 282));
                }
                else
                {
                    node.GetMetadata().SetStatus(400, ServiceException.ExtractMessage(error, 206, 209));
                }
                node.GetMetadata().Flush();
            }
            catch (System.Exception)
            {
            }
            try
            {
                session.userContext.Log(CryptoParameters.ConcatStrings("LOG: ", ServiceException.ExtractMessage(error, 675, 700), 497, 494), error);
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Maps a column data type to an Edm property by the prefix of the normalized type text.
        /// Types starting with datetime become Edm.DateTime, int becomes Edm.Int32 and bool becomes
        /// Edm.Boolean; anything else becomes a non-null Edm.String with MaxLength "Max". For
        /// example, "integer" also maps to Edm.Int32 and "varchar" maps to Edm.String. DateTime and
        /// Int32 are marked non-nullable, while Boolean gets no Nullable attribute.
        /// </summary>
        private string BuildProperty(string name, string dataType)
        {
            string maxLength = "Max";
            string property = RandomSource.JoinParts("\t<Property Name=\"", name, "\" Type=\"", 348, 297);
            string type = HttpFileService.NormalizePath(EncodedSettingsSequence.TransformText(dataType, 334, 314), 326, 356);
            if (HmacHelper.StartsWithPrefix(type, "datetime", 419, 430))
            {
                property = CryptoParameters.ConcatStrings(property, "Edm.DateTime\" Nullable=\"false\"", 397, 402);
            }
            else if (HmacHelper.StartsWithPrefix(type, "int", 89, 84))
            {
                property = CryptoParameters.ConcatStrings(property, "Edm.Int32\" Nullable=\"false\"", 132, 155);
            }
            else if (HmacHelper.StartsWithPrefix(type, "bool", 668, 657))
            {
                property = CryptoParameters.ConcatStrings(property, "Edm.Boolean\"", 486, 505);
            }
            else
            {
                property = property + "Edm.String\" Nullable=\"false\" MaxLength=\"" + maxLength + "\" ";
                property += "FixedLength=\"false\" ";
            }
            property += "/>\r\n";
            return property;
        }
        public void Finish(QuerySession session)
        {
        }
        /// <summary>
        /// Turns one table description into an EntityType. odata:cname lists the columns, and
        /// odata:iskey and odata:cdatatype are read at the same index, so those lists must be at
        /// least as long as the column list. Items without column names add nothing after the
        /// header. For columns [id, name], iskey [true, false] and types [int, string], the Key
        /// holds a PropertyRef for id, and the properties are id as Edm.Int32 and name as
        /// Edm.String.
        /// </summary>
        public void Apply(QuerySession session, ItemAttributes item)
        {
            if (!started)
            {
                this.WriteHeader(session);
            }
            StringList columns = item.GetValues("odata:cname", false);
            string table = WebUtils.HtmlEncode(item.GetAttr("odata:table"));
            string entityType = "";
            string keys = "";
            string properties = "";
            if (columns == null)
            {
                return;
            }
            // The EntitySet line is collected now but written only in Start, inside the
            // EntityContainer.
            this.entitySets = MetadataSection.ConcatStrings(new string[] { this.entitySets, Indent4, "<EntitySet Name=\"", table, "\" EntityType=\"Internal", WebUtils.HtmlEncode(containerName), "Schema.", table, "\" />\r\n" }, 1011, 926);
            for (int i = 0; i < columns.Count(); i++)
            {
                // Column names go through StripScheme and HTML encoding, and the result is used in
                // both the PropertyRef and the Property.
                string column = WebUtils.HtmlEncode(WebUtils.StripScheme((string)columns.GetAt(i)));
                string isKey = (string)item.GetValues("odata:iskey", false).ItemAt(i);
                string dataType = (string)item.GetValues("odata:cdatatype", false).ItemAt(i);
                // A column is part of the key only when its iskey value matches "true" after
                // TransformText.
                if (StringChecks.AreEqual(EncodedSettingsSequence.TransformText(isKey, 909, 1017), "true", 556, 591))
                {
                    keys = MetadataSection.ConcatStrings(new string[] { keys, Indent5, "<PropertyRef Name=\"", column, "\" />\r\n" }, 822, 859);
                }
                properties = CryptoParameters.ConcatStrings(properties, this.BuildProperty(column, dataType), 300, 307);
            }
            entityType = MelmeTro.FileOps.Read.ConcatStrings(Indent3, "<EntityType Name=\"", table, "\">\r\n", 362, 367);
            entityType = RandomSource.JoinParts(entityType, Indent4, "<Key>\r\n", 564, 577);
            entityType = CryptoParameters.ConcatStrings(entityType, keys, 503, 488);
            entityType = entityType + Indent4 + "</Key>\r\n";
            entityType += properties;
            entityType = entityType + Indent3 + "</EntityType>\r\n";
            buffer.Append(entityType);
            this.WriteOutput(session);
        }
        /// <summary>
        /// Writes the buffer to ResponseOutput, or to the session default scope when ResponseOutput
        /// is null, and resets the buffer only after a successful write. Any failure is wrapped in
        /// an RSBException.
        /// </summary>
        private void WriteOutput(QuerySession session)
        {
            try
            {
                byte[] data = null;
                ByteStream output = ResponseOutput;
                data = ArraySlicer.GetBytes(buffer.GetText());
                if (output == null && session.defaultScope != null)
                {
                    output = session.defaultScope;
                }
                if (output != null)
                {
                    output.WriteBytes(data);
                    output.Flush();
                }
                buffer = new OutputBuffer();
            }
            catch (System.Exception ex)
            {
                throw new MelmeTro.RSBException("rsb:ds_response", CryptoParameters.ConcatStrings("Unable to write an ATOM feed to the response stream.The write failed because of the following error.", ServiceException.DescribeException(ex), 237, 242));
            }
        }
        private OutputBuffer buffer = new OutputBuffer();
        private bool started = false;
        private bool serverError = false;
        public ByteStream ResponseOutput = null;
        private ItemAttributes input = null;
        /// <summary>
        /// Accumulates EntitySet lines across Apply calls until Start writes them.
        /// </summary>
        private string entitySets = "";
        private string containerName = "";
        internal string schemaName = "";
        public MetadataWriter()
        {
        }
        public static string AtomContentType = "application/atom+xml";
        private static string EdmxVersion = "1.0";
        private static string EdmxNamespace = "http://schemas.microsoft.com/ado/2007/06/edmx";
        private static string DataServicesNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices";
        private static string MetadataNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";
        private static string EdmNamespace = "http://schemas.microsoft.com/ado/2007/05/edm";
        private static string Indent = "  ";
        private static string Indent2 = CryptoParameters.ConcatStrings(Indent, Indent, 795, 772);
        private static string Indent3 = CryptoParameters.ConcatStrings(Indent2, Indent, 525, 530);
        private static string Indent4 = CryptoParameters.ConcatStrings(Indent3, Indent, 575, 544);
        private static string Indent5 = string.Concat(Indent4, Indent);
    }
}
