/*
 * Streams rows as an XML feed whose root is in the Atom namespace and carries OData metadata
 * attributes, and writes OData error bodies as XML or JSON. The abstract base works out a protocol
 * version from settings and request headers, sets response headers, and picks the element name,
 * container name and output description in BeginWrite. AtomFeedWriter3 then turns each row passed
 * to WriteEntry into an element and closes the feed in FinishWriting. BeginWrite must come first,
 * because WriteEntryBody reads CurrentEntity, ElementName and DatabaseName, which BeginWrite fills
 * in. All text collects in the shared OutputBuffer until FlushResponse sends it to the response
 * stream and clears it.
 */
namespace EltaFen {
    using MelmeTro;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Security;
    using MelmeTro.FeedOps;
    using System.Web;
    
    
    
    /// <summary>
    /// Writes rows lazily: the XML prologue and root element are written with the first row, and
    /// the buffered text is flushed in batches instead of being held until the end.
    /// </summary>
    internal sealed class AtomFeedWriter3 : ODataWriterBase {
          /// <summary>
          /// Ends the feed by closing the root element, setting 204 when there is nothing to
          /// describe, and flushing whatever is still buffered.
          /// </summary>
          public override void FinishWriting(BusContext p) {
            // The footer is written only if a header was written, so a feed with no rows never
            // gets an unmatched closing tag.
            if ( IsStarted  == true ) {
                WriteFeedFooter();
            }
            // A null CurrentEntity, or an Outputs whose t() is 0, means no columns were described,
            // so the response is marked 204 instead of 200.
            if ((CurrentEntity == null) || (CurrentEntity.Outputs.t() == 0)) {
                SetStatusCode(204);
                // No content
            }
 this.FlushResponse(p);
        }
        /// <summary>
        /// Adds one row, writing the feed header first on the initial call so that the header
        /// always precedes the first element.
        /// </summary>
        public override void WriteEntry(BusContext p, FeedData dsr) {
            if ( IsStarted  == false ) {
                WriteFeedHeader();
                IsStarted  = true;
            }
            WriteEntryBody(dsr);
            EntryCount++;
            // The counter is reset after each flush, so the buffer is sent after every 151 rows:
            // the 151st row makes EntryCount 151, which exceeds 150, so the buffer is flushed and
            // the count returns to 0.
            if (EntryCount > 150) {
                this.FlushResponse(p);
                EntryCount = 0;
            }
        }
        /// <summary>
        /// Opens the document: the Atom namespace is the default namespace and the m prefix is
        /// bound to the version-dependent metadata namespace, which the m:type and m:null
        /// attributes of later rows rely on.
        /// </summary>
        protected internal void WriteFeedHeader() {
            OutputBuffer.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n");
            OutputBuffer.Append(("<" + ElementName + " xmlns=\"" + ODataWriterBase.AtomNamespace + "\" "));
            OutputBuffer.Append(("xmlns:m=\"" + GetMetadataNamespace() + "\" >\r\n"));
        }
        /// <summary>
        /// Writes one row as an element whose m:type combines the container and element names. For
        /// example, DatabaseName "Shop" and ElementName "Orders" give
        /// "InternalShopSchema.OrdersOutput".
        /// </summary>
        protected internal void WriteEntryBody(FeedData dsr) {
            object qt = ("\"Internal" + DatabaseName + "Schema." + ElementName + "Output\"");
            OutputBuffer.Append((ODataWriterBase.Indent + ("<element m:type=" + ((string)(qt) + ">\r\n"))));
            // The wildcard case applies when Outputs.t() is 1 and its single entry's Separator
            // equals "*". In that case the column names come from the row itself instead of from
            // the output description.
            if ((CurrentEntity.Outputs.t() == 1) && S3FileService.S3Location.StringEquals<string, string>(((FilterOptions)(CurrentEntity.Outputs.G(0))).Separator, "*", 370, 264)) {
                ObjectList qp = (ObjectList)dsr.a("*");
                int qQ = 0;
                for (int qN = 0; qN < qp.t(); qN++) {
                    IComparable<string> s = (string)qp.G(qN);
                    // Names that Matcher.R matches against "@type" are skipped, so they produce no
                    // child element.
                    if (Matcher.R<string, string>(((string)(s)), "@type", 559, 538)) {
                        continue;
                    }
                    System.Collections.Generic.IEnumerable<char> qq = dsr.o(s as string);
                    // A value that is not a string is written as a self-closing element with
                    // m:null="true", so the column still appears in the row.
                    if ((qq as string) != null) {
                        OutputBuffer.Append((ODataWriterBase.DoubleIndent + ("<" + ((string)(s)) + ">")));
                        OutputBuffer.Append(ValueConverter.Q((string)(qq)));
                        OutputBuffer.Append("</" + (s as string) + ">\r\n");
                    }
                    else {
                        OutputBuffer.Append((ODataWriterBase.DoubleIndent + ("<" + ((s as string) + " m:null=\"true\"/>\r\n"))));
                    }
                    ++qQ;
                }
            }
            else {
                // In the normal case each output entry's Separator is used both as the child
                // element name and as the key for looking up the value in the row.
                for (int iF = 0; iF < CurrentEntity.Outputs.t(); iF++) {
                    object ym = ((FilterOptions)(CurrentEntity.Outputs.G(iF)));
                    IComparable<string> s = ((FilterOptions)(ym)).Separator;
                    System.Collections.Generic.IEnumerable<char> qq = dsr.o((string)(s));
                    if ((qq as string) != null) {
                        OutputBuffer.Append((ODataWriterBase.DoubleIndent + ("<" + ((string)(s)) + ">")));
                        OutputBuffer.Append(ValueConverter.Q((string)(qq)));
                        OutputBuffer.Append((string)(ODataWriterBase.DoubleIndent + ("</" + ((s as string) + ">\r\n"))));
                    }
                    else {
                        OutputBuffer.Append(ODataWriterBase.DoubleIndent + "<" + (string)(s) + " m:null=\"true\"/>\r\n");
                    }
                }
            }
            OutputBuffer.Append((ODataWriterBase.Indent + "</element>\r\n"));
        }
        protected internal void WriteFeedFooter() {
            OutputBuffer.Append(("</" + ElementName + ">"));
        }
        /// <summary>
        /// Changes the status only while qj().Tj() is below 400, so an error status already set by
        /// HandleException is not replaced by 204 later.
        /// </summary>
        protected internal void SetStatusCode(int v) {
            object qt = SessionHost.W();
            if ((qt as Session) != null) {
                if ((qt as Session).qj().Tj() < 400) {
                    (qt as Session).qj().TN(v);
                }
            }
        }
        protected internal bool IsStarted = false;
        protected internal int EntryCount = 0;
        public AtomFeedWriter3() {
        }
        /// <summary>
        /// Holds either raw bytes or text. Nothing else in this class reads or writes it.
        /// </summary>
        internal sealed class PayloadHolder {
            internal byte[] Data;
            internal string Text;
            internal PayloadHolder() {
            }
        }
    }
    /// <summary>
    /// Shared machinery for the feed writers: version negotiation, namespace choice, response
    /// headers, buffered output with flushing, typed JSON properties and error bodies.
    /// </summary>
    internal abstract class ODataWriterBase : EntryCollection, FeedBase {
        protected internal const string AtomNamespace = "http://www.w3.org/2005/Atom";
        protected internal const string DataServicesNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices";
        protected internal const string ODataDataNamespace = "http://docs.oasis-open.org/odata/ns/data";
        protected internal const string DataServicesMetadataNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";
        protected internal const string ODataMetadataNamespace = "http://docs.oasis-open.org/odata/ns/metadata";
        protected internal const string AppNamespace = "http://www.w3.org/2007/app";
        protected internal const string DataServicesSchemeNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices/scheme";
        protected internal const string ODataSchemeNamespace = "http://docs.oasis-open.org/odata/ns/scheme";
        protected internal const int InternalServerErrorCode = 500;
        protected internal const int BadRequestCode = 400;
        protected internal const int NoContentCode = 204;
        protected internal const int OkCode = 200;
        protected internal const string TitleAnnotation = "odata:title";
        protected internal const string ContainerAnnotation = "odata:container";
        protected internal const string DateTimeOffsetFormat = "yyyy-MM-dd'T'HH:mm:ss.ffffzzz";
        public static double Version1 = 1D;
        public static double Version2 = 2D;
        public static double Version3 = 3D;
        public static double Version4 = 4D;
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
        protected internal static string Indent = "  ";
        protected internal static string DoubleIndent = (Indent + Indent);
        protected internal static string TripleIndent = (DoubleIndent + Indent);
        protected internal static string QuadrupleIndent = (TripleIndent + Indent);
        protected internal static string QuintupleIndent = (QuadrupleIndent + Indent);
        public StreamAdapter2 CurrentStream = null;
        /// <summary>
        /// Starts at version 4 and is replaced by NegotiateVersion. Every namespace getter and
        /// error format branches on this value.
        /// </summary>
        protected internal double ProtocolVersion = Version4;
        /// <summary>
        /// Set by NegotiateVersion to "1.0" through "4.0" and written into a response version
        /// header by BeginWrite.
        /// </summary>
        protected internal string DataServiceVersion = "";
        /// <summary>
        /// All output, including rows, footer and error bodies, builds up here until FlushResponse
        /// encodes it, writes it and empties it.
        /// </summary>
        protected internal TextBuffer OutputBuffer = new TextBuffer();
        protected internal bool HasContent = false;
        /// <summary>
        /// Chooses the status HandleException sets: 500 when true, 400 when false.
        /// </summary>
        protected internal bool UseErrorFallbackStatus = false;
        protected internal string DatabaseName = "IxsaRen";
        protected internal string ElementName = "";
        protected internal OperationInfo CurrentEntity = null;
        public abstract void FinishWriting(BusContext p);
        public abstract void WriteEntry(BusContext p, FeedData dsr);
        /// <summary>
        /// Prepares a response. The version is negotiated first because both the content type and
        /// the version header depend on it. Then the feed's names are read, and the output
        /// description is chosen from the options or from the "_opname" value.
        /// </summary>
        public virtual void BeginWrite(BusContext p) {
          NegotiateVersion(p);
            if (p.FindItem("") != null) {
                p.FindItem("").yO("Content-Type", GetContentType(p));
                // When DataServiceVersion is anything other than "4.0" and LogSettings.EX does not
                // hold for it, the older DataServiceVersion header is used. Version 4 responses
                // use the OData-Version header instead, and in both cases the value is joined with
                // ";".
                if (!LogSettings.EX(DataServiceVersion) && !S3FileService.S3Location.StringEquals<string, string>(DataServiceVersion, "4.0", 122, 0)) {
                    p.FindItem("").yO("DataServiceVersion", EventDispatcher.JoinPair<string, string>(DataServiceVersion, ";", 574, 634));
                }
                else {
                    p.FindItem("").yO("OData-Version", EventDispatcher.JoinPair<string, string>(DataServiceVersion, ";", 295, 355));
                }
            }
            object qn = p.PeekItem();
            ElementName = ((FeedData)(qn)).o("odata:title");
            DatabaseName = ((qn as FeedData)).o("odata:container");
            // When p.Options.I.Q() is above 0, the description comes from the TemplateResult's
            // v(). Otherwise it is looked up by the "_opname" value through p.Options.k.X. If
            // neither path yields one, CurrentEntity stays null.
            if (p.Options.I.Q() > 0) {
                ExecutableNode qQ = ((TemplateResult)(p.Options.I.m()));
                if ((qQ as TemplateResult) != null) {
                    CurrentEntity = ((qQ as TemplateResult).v());
                }
            }
            else {
                IComparable<string> qN = ((FeedData)(qn)).yC("_opname", false);
                if ((qN as string) != null) {
                    CurrentEntity = (OperationInfo)(p.Options.k.X(((string)(qN))));
                }
            }
        }
        /// <summary>
        /// Marks the response as failed and writes the error body. The status is only raised while
        /// qj().Tj() is below 400, and any failure while setting it is ignored so that the error
        /// body is still written.
        /// </summary>
        public virtual void HandleException(BusContext p, RSBException q) {
            object v = SessionHost.W();
            if ((v as Session) != null) {
                try {
                    if ((v as Session).qj().Tj() < 400) {
                        if (this.UseErrorFallbackStatus) {
                            (v as Session).qj().TN(500);
                        }
                        else {
                            (v as Session).qj().TN(400);
                        }
                    }
                }
                catch (System.Exception e) {
                }
            }
            this.WriteError(p, q);
        }
        /// <summary>
        /// This base always returns false, so GetContentType yields the Atom XML type and
        /// WriteError takes the XML branch unless a subclass overrides this.
        /// </summary>
        protected internal virtual bool IsJsonFormat() {
            bool j = false;
            return j;
        }
        protected internal virtual string GetContentType(BusContext p) {
            System.IComparable<string> s = (bool)IsJsonFormat() ? "application/json;charset=utf-8" : "application/atom+xml;charset=utf-8";
            return (s as string);
        }
        protected internal string GetMetadataNamespace() {
            // Versions up to 3 use the older data services namespaces, and anything above 3 uses
            // the OData ones. The same rule holds for the data and scheme namespaces below. For
            // example, 3.5 selects the OData metadata namespace.
            IComparable<string> c = (false == (bool)(this.ProtocolVersion <= Version3) ? ODataMetadataNamespace : DataServicesMetadataNamespace);
            return (c as string);
        }
        protected internal string GetDataNamespace() {
            IEquatable<string> m = false == this.ProtocolVersion <= Version3 ? ODataDataNamespace : DataServicesNamespace;
            return (m as string);
        }
        protected internal string GetSchemeNamespace() {
            IComparable<string> qQ = (false == (bool)(this.ProtocolVersion <= Version3) ? ODataSchemeNamespace : ODataWriterBase.DataServicesSchemeNamespace);
            return (qQ as string);
        }
        protected internal string GetImportElementName() {
            // Versions up to 3 name the import element FunctionImport, and later versions name it
            // ActionImport.
            System.Collections.Generic.IEnumerable<char> qQ = ((bool)(this.ProtocolVersion <= Version3) ? "FunctionImport" : "ActionImport");
            return (string)qQ;
        }
        /// <summary>
        /// Sends the buffered text to CurrentStream, or to the context's Source when no stream was
        /// assigned. An empty encoding produces only a flush, and the buffer is emptied even when
        /// neither stream is present.
        /// </summary>
        protected internal virtual void FlushResponse(BusContext ym) {
            try {
                object qt = CurrentStream;
                Array yF = CertificateCodec.EncodeAsciiBytes(AesCounter.FormatValue<object>(OutputBuffer, 682, 751));
                if ((qt as StreamAdapter2) == null && (ym as BusContext).Source != null) {
                    qt = (ym as BusContext).Source;
                }
                if ((qt as StreamAdapter2) != null) {
                    if (((yF as byte[]) != null) && ((yF as byte[]).Length > 0)) {
                        (qt as StreamAdapter2).Write((yF as byte[]));
                    }
                    (qt as StreamAdapter2).Flush();
                }
                OutputBuffer.SetLength(0);
            }
            catch (System.Exception qi) {
                // Any write failure is rethrown as an RSBException with code "rsb:ds_response",
                // and the cause's text is appended to the message.
                throw (new RSBException(("rsb:ds_response"), EventDispatcher.JoinPair<string, string>("Unable to write an ATOM feed to the response stream.The write failed because of the following error.", ArchiveException.k(qi), 578, 518)));
            }
        }
        /// <summary>
        /// Builds an error body in the negotiated format and flushes it. Failures here are
        /// swallowed, so reporting an error never raises a second exception.
        /// </summary>
        protected internal virtual void WriteError(BusContext p, RSBException q) {
            RSBException es = q;
            try {
                if (IsJsonFormat() == true) {
                    IComparable<string> ct = TextHelpers.EscapeJsonString(MelmeTro.FeedOps.Union.A<RSBException>(es, 667, 731));
                    IComparable<string> ce = TextHelpers.EscapeJsonString(ProxyChannel.GetErrorMessage<RSBException>(es, 438, 483));
                    OutputBuffer.Append("{\r\n");
                    // Version 3 wraps the error in "odata.error", and other versions use "error".
                    if (this.ProtocolVersion == Version3) {
                        OutputBuffer.Append("\"odata.error\": {\r\n");
                    }
                    else {
                        OutputBuffer.Append("\"error\": {\r\n");
                    }
                    WriteStringProperty("code", ((string)(ct)));
                    WriteSeparator();
                    // Version 4 writes the message as a plain string. Earlier versions nest it as
                    // an object with "lang" and "value". For example, version 2 gives "message": {
                    // "lang": "en-US", "value": "..." }.
                    if (this.ProtocolVersion >= Version4) {
                        WriteStringProperty("message", ((string)(ce)));
                    }
                    else {
                        OutputBuffer.Append("\"message\": {\r\n");
                        WriteStringProperty("lang", "en-US");
                        WriteSeparator();
                        WriteStringProperty("value", ((string)(ce)));
                        OutputBuffer.Append("\r\n}");
                    }
                    OutputBuffer.Append("\r\n}");
                    OutputBuffer.Append("\r\n}");
                }
                else {
                    // In the XML form the content type is replaced with plain application/xml, and
                    // the error element uses the version-dependent metadata namespace.
                    p.FindItem("").yO("Content-Type", "application/xml");
                    OutputBuffer.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n");
                    OutputBuffer.Append(AttributeEncoder.JoinText<string, string, string>("<error xmlns=\"", GetMetadataNamespace(), "\">\r\n", 'Μ', 970));
                    OutputBuffer.Append("<code>").Append(ValueConverter.Q(MelmeTro.FeedOps.Union.A<RSBException>(es, 544, 608))).Append("</code>\r\n");
                    OutputBuffer.Append("<message");
                    // Only versions up to 3 tag the message element with xml:lang.
                    if (this.ProtocolVersion <= Version3) {
                        OutputBuffer.Append(" xml:lang=\"en-US\"");
                    }
                    OutputBuffer.Append(">").Append(ValueConverter.Q(ProxyChannel.GetErrorMessage<RSBException>(es, 820, 865))).Append("</message>\r\n");
                    OutputBuffer.Append("</error>");
                }
                FlushResponse(p);
            }
            catch (System.Exception jx) {
            }
        }
        protected internal void WriteSeparator() {
            OutputBuffer.Append(", ");
        }
        protected internal void WriteStringProperty(string p, string q) {
            WriteTypedProperty(p, "string", q);
        }
        /// <summary>
        /// Appends one JSON property, formatting the value by type name: p is the name, q the type
        /// and r the value. The type is lower-cased, and it becomes "string" when ValueConverter.b
        /// holds for it. A null name writes nothing, and a null value writes the literal null.
        /// </summary>
        protected internal void WriteTypedProperty(string p, string q, string r) {
            if (ValueConverter.b(q)) {
                q = "string";
            }
            q = ObjectStack.ToLowerText<string>(q, 231, 218);
            if (p != null) {
                OutputBuffer.Append((("\"" + p) + "\": "));
                if (r == null) {
                    OutputBuffer.Append("null");
                }
                else {
                    // String and double values are escaped and quoted. Dates go through
                    // FormatValue for the current version and are then quoted. Integer kinds are
                    // written unquoted as given.
                    if (S3FileService.S3Location.StringEquals<string, string>(q, "string", 1017, 899) || S3FileService.S3Location.StringEquals<string, string>(q, "double", 291, 345)) {
                        OutputBuffer.Append((("\"" + TextHelpers.EscapeJsonString(r)) + "\""));
                    }
                    else {
                        if (S3FileService.S3Location.StringEquals<string, string>(q, "datetime", 130, 248) || S3FileService.S3Location.StringEquals<string, string>(q, "date", 398, 500)) {
                            OutputBuffer.Append(("\"" + (FormatValue(((string)(r)), this.ProtocolVersion)) + "\""));
                        }
                        else {
                            if (S3FileService.S3Location.StringEquals<string, string>(q, "int", 570, 576) || S3FileService.S3Location.StringEquals<string, string>(q, "int16", 773, 895) || S3FileService.S3Location.StringEquals<string, string>(q, "int32", 552, 594) || S3FileService.S3Location.StringEquals<string, string>(q, "int64", 773, 895) || S3FileService.S3Location.StringEquals<string, string>(q, "integer", 418, 472) || S3FileService.S3Location.StringEquals<string, string>(q, "long", 99, 25)) {
                                OutputBuffer.Append(r);
                            }
                            else {
                                if (S3FileService.S3Location.StringEquals<string, string>(q, "bool", 960, 954) || q.Equals("boolean")) {
                                    OutputBuffer.Append(TextHelpers.BoolToText(r));
                                }
                                else {
                                    // Decimal values are escaped but left without quotes.
                                    if (q.Equals("decimal")) {
                                        OutputBuffer.Append(TextHelpers.EscapeJsonString(r));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sets ProtocolVersion from the "odata:defaultversion" setting when present, then lets one
        /// request header override it, and finally derives the DataServiceVersion string.
        /// </summary>
        public void NegotiateVersion(BusContext p) {
            object pq = p.FindItem("");
            if (false == (bool)LogSettings.EX(p.PeekItem().yC("odata:defaultversion", true))) {
                this.ProtocolVersion = ParseVersion((string)(p.PeekItem().yC("odata:defaultversion", true)), Version4);
            }
            // Only the first header that is present counts, in the order OData-MaxVersion,
            // MaxDataServiceVersion, OData-Version, then DataServiceVersion. Each is parsed with
            // the current version as the fallback.
            if ((pq as FeedData) != null) {
                if (false == (bool)LogSettings.EX((pq as FeedData).o("OData-MaxVersion"))) {
                    this.ProtocolVersion = ParseVersion(((FeedData)(pq)).o("OData-MaxVersion"), this.ProtocolVersion);
                }
                else {
                    if (false == (bool)LogSettings.EX(((FeedData)(pq)).o("MaxDataServiceVersion"))) {
                        this.ProtocolVersion = ParseVersion((pq as FeedData).o("MaxDataServiceVersion"), this.ProtocolVersion);
                    }
                    else {
                        if (false == (bool)LogSettings.EX((pq as FeedData).o("OData-Version"))) {
                            this.ProtocolVersion = ParseVersion(((FeedData)(pq)).o("OData-Version"), this.ProtocolVersion);
                        }
                        else {
                            if (false == (bool)LogSettings.EX(((FeedData)(pq)).o("DataServiceVersion"))) {
                                this.ProtocolVersion = ParseVersion((pq as FeedData).o("DataServiceVersion"), this.ProtocolVersion);
                            }
                        }
                    }
                }
            }
            // The number is rounded down to a version label. For example, 3.5 becomes "3.0", 4
            // becomes "4.0", and anything below 2, such as 1.5, becomes "1.0".
            if ((bool)(this.ProtocolVersion >= Version4)) {
                DataServiceVersion = "4.0";
            }
            else {
                if ((bool)(this.ProtocolVersion >= Version3)) {
                    DataServiceVersion = "3.0";
                }
                else {
                    if ((bool)(this.ProtocolVersion >= Version2)) {
                        DataServiceVersion = "2.0";
                    }
                    else {
                        DataServiceVersion = "1.0";
                    }
                }
            }
        }
        /// <summary>
        /// Rewrites a date string for the given protocol version. Versions up to 2 use the
        /// \/Date(n)\/ form, versions from 3 are reparsed and reformatted, and a version between 2
        /// and 3 such as 2.5 returns the input unchanged.
        /// </summary>
        public static string FormatValue(string p, double ym) {
            if (ym <= Version2) {
                long qu = 0;
                try {
                    object ts = FeedDate.ParseLenient(p);
                    // Subtracts EpochTicks and divides by 10000, which turns 100-nanosecond ticks
                    // into milliseconds. For example, a value 10,000,000 ticks past EpochTicks
                    // gives \/Date(1000)\/. If parsing fails, qu stays 0 and the result is
                    // \/Date(0)\/.
                    qu = (((ts as FeedDate).GetTicks() - EpochTicks) / 10000);
                }
                catch (System.Exception qi) {
                }
                p = ("\\/Date(" + (qu + ")\\/"));
            }
            else {
                if (ym >= Version3) {
                    try {
                        // If parsing or formatting fails, p keeps its original text.
                        object ds = FeedDate.ParseInstance(p, false, MelmeTro.FeedOps.Sql.GetCulture(521, 600));
                        p = (ds as FeedDate).FormatWith("");
                    }
                    catch (System.Exception qr) {
                    }
                }
            }
            return (p as string);
        }
        /// <summary>
        /// Turns a version header into a number, with qz as the fallback. "1.0;NetFx", "2.0;NetFx"
        /// and "3.0;NetFx" all map to 3, "3.0;" maps to 3 and "2.0;" maps to 2. Any other value is
        /// handed with qz to LogSettings.qI.
        /// </summary>
        private double ParseVersion(string v, double qz) {
            if (S3FileService.S3Location.StringEquals<string, string>("1.0;NetFx", v, 346, 288) || S3FileService.S3Location.StringEquals<string, string>("2.0;NetFx", v, 515, 633) || S3FileService.S3Location.StringEquals<string, string>("3.0;NetFx", v, 605, 551)) {
                return 3;
            }
            if (S3FileService.S3Location.StringEquals<string, string>("3.0;", v, 260, 382)) {
                return 3;
            }
            else {
                if (S3FileService.S3Location.StringEquals<string, string>("2.0;", v, 999, 925)) {
                    return 2;
                }
                else {
                    return (LogSettings.qI(v, qz));
                }
            }
        }
        protected ODataWriterBase() {
        }
        /// <summary>
        /// Subtracted from parsed tick counts in FormatValue to measure time from this base point.
        /// </summary>
        private static long EpochTicks = 621355968000000000L;
    }
}
