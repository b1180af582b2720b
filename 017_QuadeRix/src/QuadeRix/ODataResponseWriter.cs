using System;
using System.Globalization;
using MelmeTro;

namespace QuadeRix
{
    /// <summary>
    /// Defines the base behavior for all OData response formatters.
    /// </summary>
    internal abstract class ODataResponseWriter : IProgressHandler, IItemReporter
    {
        protected internal const string AtomNamespace = "http://www.w3.org/2005/Atom";
        protected internal const string DataServicesNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices";
        protected internal const string ODataDataNamespace = "http://docs.oasis-open.org/odata/ns/data";
        protected internal const string DataServicesMetadataNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";
        protected internal const string ODataMetadataNamespace = "http://docs.oasis-open.org/odata/ns/metadata";
        protected internal const string AppNamespace = "http://www.w3.org/2007/app";
        protected internal const string DataServicesSchemeNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices/scheme";
        protected internal const string ODataSchemeNamespace = "http://docs.oasis-open.org/odata/ns/scheme";

        protected internal const int ServerErrorStatus = 500;
        protected internal const int BadRequestStatus = 400;
        protected internal const int NoContentStatus = 204;
        protected internal const int OkStatus = 200;

        protected internal const string TitleAnnotation = "odata:title";
        protected internal const string ContainerAnnotation = "odata:container";

        protected internal const string DateTimeFormat = "yyyy-MM-dd'T'HH:mm:ss.ffffzzz";

        internal TextBuilder writer;

        /// <summary>
        /// The stream the response is written to. When not set, the context's stream is used.
        /// </summary>
        public InputStream outputStream = null;
        protected internal double maxVersion = VersionFour;
        protected internal string dataServiceVersion = "";
        protected internal TextBuilder textWriter = new TextBuilder();
        protected internal bool isBatch = false;
        protected internal bool isServerError = false;
        protected internal string containerName = "IxsaRen";
        protected internal string feedTitle = "";
        protected internal OperationInfo entityType = null;

        public static double VersionOne = 1.0;
        public static double VersionTwo = 2.0;
        public static double VersionThree = 3.0;
        public static double VersionFour = 4.0;

        protected internal static string EdmStringType = "Edm.String";
        protected internal static string EdmDateTimeType = "Edm.DateTime";
        protected internal static string EdmInt32Type = "Edm.Int32";
        protected internal static string EdmBooleanType = "Edm.Boolean";
        protected internal static string EdmDoubleType = "Edm.Double";
        protected internal static string EdmDecimalType = "Edm.Decimal";
        protected internal static string StringTypeName = "String";
        protected internal static string DateTimeOffsetTypeName = "DateTimeOffset";
        protected internal static string Int32TypeName = "Int32";
        protected internal static string BooleanTypeName = "Boolean";
        protected internal static string DoubleTypeName = "Double";
        protected internal static string DecimalTypeName = "Decimal";

        protected internal static string IndentString = "  ";
        protected internal static string DoubleIndent = IndentString + IndentString;
        protected internal static string TripleIndent = DoubleIndent + IndentString;
        protected internal static string QuadIndent = TripleIndent + IndentString;
        protected internal static string NewLineIndent = QuadIndent + IndentString;
        private static long EpochTicks = 621355968000000000L;

        protected ODataResponseWriter()
        {
        }

        /// <summary>
        /// Flushes the Output Stream and closes any open elements that might remain in a Stream-Mode 
        /// feed.
        /// </summary>
        /// <param name="context">The current context to flush.</param>
        public abstract void WriteEnd(ScriptContext context);
        
        /// <summary>
        /// Writes a single entry to the client.
        /// </summary>
        /// <param name="context">The context to use.</param>
        /// <param name="item">The item to write.</param>
        public abstract void AddItem(ScriptContext context, ChannelInfo item);

        /// <summary>
        /// Negotiates the protocol version, sets the response headers and resolves the feed title, 
        /// container and entity type for the response.
        /// </summary>
        /// <param name="context">The current context.</param>
        public virtual void ReadExNonRssFlag(ScriptContext context)
        {
            NegotiateVersion(context);

            if (context.LookupItem(HttpHeaderItem.HttpHeaderName) != null)
            {
                context.LookupItem(HttpHeaderItem.HttpHeaderName).SetAttr("Content-Type", GetContentType(context));

                if (FileUtils.IsNullOrEmpty(dataServiceVersion) || dataServiceVersion == "4.0")
                    context.LookupItem(HttpHeaderItem.HttpHeaderName).SetAttr("OData-Version", dataServiceVersion + ";");
                else
                    context.LookupItem(HttpHeaderItem.HttpHeaderName).SetAttr("DataServiceVersion", dataServiceVersion + ";");
            }

            ChannelInfo baseItem = context.PeekBaseItem();
            feedTitle = baseItem.GetAttr(TitleAnnotation);
            this.containerName = baseItem.GetAttr(ContainerAnnotation);

            if (context.Format.Validity.Depth() > 0)
            {
                HelpPageBase entity = (HelpPageBase)context.Format.Validity.Peek();
                if (entity != null)
                    entityType = entity.GetOperation();
            }
            else
            {
                string opName = baseItem.GetAttr("_opname", false);
                if (opName != null)
                    entityType = (OperationInfo)context.Format.Operations.Get(opName);
            }
        }
        
        /// <summary>
        /// Used to signal an error on the response, and to write that error to the output stream.
        /// </summary>
        /// <param name="context">The context to write to.</param>
        /// <param name="e">The exception that describes the error state.</param>
        public virtual void WriteError(ScriptContext context, RSBException e)
        {
            IFileAccessor accessor = ContextFactory.CreateWrapper() as IFileAccessor;
            if (accessor != null)
            {
                try 
                {
                    if (accessor.CreateResponse().GetStatusCode() < 400)
                    {
                        if (isServerError)
                            accessor.CreateResponse().SetStatusCode2(ServerErrorStatus);
                        else
                            accessor.CreateResponse().SetStatusCode2(BadRequestStatus);
                    }
                } catch (Exception) { }
            }

            WriteErrorBody(context, e);
        }

        /// <summary>
        /// Returns true or false if this formatter supports JSON output.
        /// </summary>
        /// <returns>True or false if this formatter supports JSON output.</returns>
        protected internal virtual bool UseJson()
        {
            return false;
        }

        /// <summary>
        /// Returns the OData response content type for this formatter.
        /// </summary>
        /// <param name="context">The current context.</param>
        /// <returns>The OData response type.</returns>
        protected internal virtual string GetContentType(ScriptContext context)
        {
            string tp = UseJson() ? "application/json;charset=utf-8" : "application/atom+xml;charset=utf-8";
            return tp;
        }

        /// <summary>
        /// Returns the OData Metadata namespace string for the given Protocol version
        /// </summary>
        protected internal string MetadataNamespace()
        {
            return this.maxVersion <= VersionThree ? DataServicesMetadataNamespace : ODataMetadataNamespace;
        }

        /// <summary>
        /// Returns the OData Data namespace string for the given Protocol version
        /// </summary>
        protected internal string DataNamespace()
        {
            return this.maxVersion <= VersionThree ? DataServicesNamespace : ODataDataNamespace;
        }

        /// <summary>
        /// Returns the OData Schema namespace string for the given Protocol version
        /// </summary>
        protected internal string SchemeNamespace()
        {
            return this.maxVersion <= VersionThree ? DataServicesSchemeNamespace : ODataSchemeNamespace;
        }

        /// <summary>
        /// Returns the OData Schema function string for the given Protocol version
        /// </summary>
        protected internal string ImportElementName()
        {
            return this.maxVersion <= VersionThree ? "FunctionImport" : "ActionImport";
        }

        /// <summary>
        /// Writes the buffered response to the output stream and clears the buffer.
        /// </summary>
        /// <param name="context">The current context.</param>
        protected internal virtual void FlushResponse(ScriptContext context)
        {
            try
            {
                object stream = outputStream;
                byte[] data = DataCodec.EncodeDefaultAlt(textWriter.ToString());

                if (stream == null && context.configSource != null)
                    stream = context.configSource;

                InputStream output = stream as InputStream;
                if (output != null)
                {
                    if (data != null && data.Length > 0)
                        output.Write(data);
                    output.Flush();
                }

                textWriter.SetLength(0);
            }
            catch (Exception ex)
            {
                throw new RSBException("rsb:ds_response", "Unable to write an ATOM feed to the response stream.The write failed because of the following error." + ProtocolException.GetMessage(ex));
            }
        }

        protected internal virtual void WriteErrorBody(ScriptContext context, RSBException e)
        {
            try
            {
                if (UseJson())
                {
                    string code = e.GetCode();
                    string message = e.Message;

                    textWriter.Append("{\r\n");
                    if (maxVersion == VersionThree)
                        textWriter.Append("\"odata.error\": {\r\n");
                    else
                        textWriter.Append("\"error\": {\r\n");

                    WriteProperty("code", code);
                    WriteSeparator();

                    if (maxVersion >= VersionFour)
                    {
                        WriteProperty("message", message);
                    }
                    else
                    {
                        textWriter.Append("\"message\": {\r\n");
                        WriteProperty("lang", "en-US");
                        WriteSeparator();
                        WriteProperty("value", message);
                        textWriter.Append("\r\n}");
                    }

                    textWriter.Append("\r\n}");
                    textWriter.Append("\r\n}");
                }
                else
                {
                    context.LookupItem(HttpHeaderItem.HttpHeaderName).SetAttr("Content-Type", "application/xml");

                    textWriter.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n");
                    textWriter.Append("<error xmlns=\"" + MetadataNamespace() + "\">\r\n");
                    textWriter.Append("<code>").Append(RsbUtilities.EscapeXml(e.GetCode())).Append("</code>\r\n");
                    textWriter.Append("<message");
                    if (this.maxVersion <= VersionThree)
                        textWriter.Append(" xml:lang=\"en-US\"");
                    textWriter.Append(">").Append(RsbUtilities.EscapeXml(e.Message)).Append("</message>\r\n");
                    textWriter.Append("</error>");
                }

                FlushResponse(context);
            }
            catch (Exception)
            {
            }
        }

        protected internal void WriteSeparator()
        {
            textWriter.Append(", ");
        }
        
        /// <summary>
        /// Writes the name and quoted value to the JSON document.
        /// </summary>
        /// <param name="attr">The name.</param>
        /// <param name="val">The value.</param>
        protected internal void WriteProperty(string attr, string val)
        {
            WritePropertyValue(attr, "string", val);
        }

        /// <summary>
        /// Writes the name and value pair to the JSON document.
        /// </summary>
        /// <param name="attr">The name.</param>
        /// <param name="type">The type.</param>
        /// <param name="val">The value.</param>
        protected internal void WritePropertyValue(string attr, string type, string val)
        {
            if (RsbUtilities.IsNullOrEmpty(type))
                type = "string";

            type = type.ToLower();
            
            if (attr != null)
            {
                textWriter.Append("\"").Append(attr).Append("\": ");
                if (val == null)
                {
                    textWriter.Append("null");
                }
                else if (type == "string" || type == "double")
                {
                    textWriter.Append("\"").Append(StringEscape.EscapeString(val)).Append("\"");
                }
                else if (type == "datetime" || type == "date")
                {
                    textWriter.Append("\"").Append(FormatValue(val, this.maxVersion)).Append("\"");
                }
                else if (
                type == "int" ||
                type == "int16" ||
                type == "int32" ||
                type == "int64" ||
                type == "integer" ||
                type == "long"
                )
                {
                    textWriter.Append(val);
                }
                else if (type == "bool" || type.Equals("boolean"))
                {
                    textWriter.Append(StringEscape.SafeBoolText(val));
                }
                else if (type.Equals("decimal"))
                {
                    textWriter.Append(StringEscape.EscapeString(val));
                }
            }
        }

        /// <summary>
        /// Determines the protocol version from the default version setting and the request headers.
        /// </summary>
        /// <param name="context">The current context.</param>
        public void NegotiateVersion(ScriptContext context)
        {
            ChannelInfo headers = context.LookupItem(HttpHeaderItem.HttpHeaderName) as ChannelInfo;

            if (!FileUtils.IsNullOrEmpty(context.PeekBaseItem().GetAttr("odata:defaultversion", true)))
                maxVersion = GetVersion(context.PeekBaseItem().GetAttr("odata:defaultversion", true), VersionFour);

            if (headers != null)
            {
                if (!FileUtils.IsNullOrEmpty(headers.GetAttr("OData-MaxVersion")))
                    maxVersion = GetVersion(headers.GetAttr("OData-MaxVersion"), maxVersion);
                else if (!FileUtils.IsNullOrEmpty(headers.GetAttr("MaxDataServiceVersion")))
                    maxVersion = GetVersion(headers.GetAttr("MaxDataServiceVersion"), maxVersion);
                else if (!FileUtils.IsNullOrEmpty(headers.GetAttr("OData-Version")))
                    maxVersion = GetVersion(headers.GetAttr("OData-Version"), maxVersion);
                else if (!FileUtils.IsNullOrEmpty(headers.GetAttr("DataServiceVersion")))
                    maxVersion = GetVersion(headers.GetAttr("DataServiceVersion"), maxVersion);
            }

            if (maxVersion >= VersionFour)
                dataServiceVersion = "4.0";
            else if (maxVersion >= VersionThree)
                dataServiceVersion = "3.0";
            else if (maxVersion >= VersionTwo)
                dataServiceVersion = "2.0";
            else
                dataServiceVersion = "1.0";
        }

        public static string FormatValue(string date, double version)
        {            
            if (version <= VersionTwo)
            {
                long millis = 0L;
                
                try {
                    FlexibleDateTime parsed = FlexibleDateTime.TryParse(date);
                    millis = (parsed.GetTicks() - EpochTicks) / 10000L;
                } catch (Exception) { }

                return "\\/Date(" + millis + ")\\/";
            }
            else if (version >= VersionThree)
            {
                try {
                    FlexibleDateTime ndate = FlexibleDateTime.ParseWithCulture(date, false, CultureInfo.InvariantCulture);
                    return ndate.FormatWith("");
                } catch (Exception) {
                    return date;
                }
            }

            return date;
        }
        
        double GetVersion(string version, double current)
        {
            if ("1.0;NetFx".Equals(version) || "2.0;NetFx".Equals(version) || "3.0;NetFx".Equals(version))
                return 3;
            else if ("3.0;".Equals(version))
                return 3;
            else if ("2.0;".Equals(version))
                return 2;

            return FileUtils.ParseDoubleOrDefault(version, current);
        }
    }
}
