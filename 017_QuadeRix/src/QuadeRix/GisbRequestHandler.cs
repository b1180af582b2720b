/*
 * Receives a GISB post over HTTP, pulls the form fields and EDI payload out of its
 * multipart/form-data body, runs the payload through PGP verification or decryption, and builds
 * the acknowledgement receipt that goes back to the sender. ExecuteRequest drives the whole
 * process: ProcessMessage reads the request (EnsureRequest and ReadRequest), splits and checks its
 * headers (ParseRequest), parses the form parts (ParseMimePayload), logs them, calls ProcessPgp,
 * and writes the payload to a stream or file. ExecuteRequest then calls FinalizeResponse in a
 * finally block, so a receipt is built even after a failure. The steps pass data to each other
 * through the public fields and domState. Status holds an EEDM code set by the check that failed,
 * or "ok", and the receipt reports it. SendResponse is a separate call that writes ResponseText as
 * HTTP headers and ResponseBytes as the body of the current HTTP response.
 */
using System;
using System.IO;
using MelmeTro;
using MelmeTro.XmlOps;
using MelmeTro.BeldeVio;
using System.Collections;
using System.Web;
using System.Security.Cryptography;

namespace QuadeRix {
    /// <summary>
    /// Holds the state of one request across the parsing, PGP and receipt steps. Callers can set
    /// RequestBytes and RequestMessage first, or let EnsureRequest read them from the current HTTP
    /// request. The instance is passed to RequestLog.OpenLogFile, and WriteTransactionId answers
    /// the "TransactionId" key for it.
    /// </summary>
    internal sealed class GisbRequestHandler : ExpectSession, IFileNameResolver
    {
        /// <summary>
        /// Decoded text of the "from" form part. ValidateFields sets Status to EEDM100 and throws
        /// when it is still empty after parsing.
        /// </summary>
        public string FromId;
        public string ToId;
        /// <summary>
        /// Receipt protocol version. ClearMessageState sets it to "1.4", a "version" part overrides
        /// it, and the receipt parts raise an empty or "1.4" value to "1.6". FinalizeResponse
        /// always sends the plain receipt for "1.4".
        /// </summary>
        public string Version;
        public string ServerName;
        /// <summary>
        /// Holds the decoded payload text in place of session data when the input format is
        /// "error".
        /// </summary>
        public string ResultData;
        /// <summary>
        /// Decoded "receipt-disposition-to" value. When it is empty, FinalizeResponse sends the
        /// plain receipt.
        /// </summary>
        public string ReceiptTo;
        /// <summary>
        /// Set to "pgp-signature" by CheckSecuritySelection. While it has that value,
        /// BuildHtmlAckResponse signs the report.
        /// </summary>
        public string SecuritySelection;
        public string ReceiptReportType;
        /// <summary>
        /// Written to the receipt as request-status. A failing check sets it to an EEDM code before
        /// throwing, and ProcessPgp sets it to "ok" only when no error occurred.
        /// </summary>
        public string Status;
        /// <summary>
        /// Collects progress lines from ReadRequest and ParseRequest. ResetState empties it.
        /// </summary>
        private string trace;
        public string TransactionId;
        /// <summary>
        /// Body that SendResponse writes. ClearMessageState sets it to null, so SendResponse throws
        /// 705 until a receipt builder fills it again.
        /// </summary>
        public byte[] ResponseBytes;
        /// <summary>
        /// Header lines that SendResponse parses and adds to the HTTP response one by one.
        /// </summary>
        public string ResponseText;
        /// <summary>
        /// True while RequestMessage and RequestBytes have not yet been split and checked. Both
        /// setters raise it. ParseRequest clears it after ParseHeaders and PreParse, and
        /// ReadRequest clears it because it captures headers and body separately.
        /// </summary>
        private bool headersPending;
        /// <summary>
        /// ProcessMessage calls ParseMimePayload only while this is true. In this class it is only
        /// ever set to true.
        /// </summary>
        private bool parseFields;
        public string SpareText;
        /// <summary>
        /// An empty value turns logging off: LogRequest then clears the log path, and every later
        /// log method returns early.
        /// </summary>
        public string LogDirectory;
        public string AuditPath;
        protected internal LogFile RequestLog;
        private byte[] spareBytes;
        /// <summary>
        /// Holds the input format, the file name of the data part and the payload after PGP
        /// processing. GetOsMajorVersion and GetDotNetLabelText select where ProcessMessage writes
        /// the data.
        /// </summary>
        private EdiSession session;
        /// <summary>
        /// Content-Type header of the request, stored by PreParse.
        /// </summary>
        private string contentType;
        /// <summary>
        /// Header text of the request. When it is empty, ParseHeaders treats RequestBytes as the
        /// whole raw message and splits it.
        /// </summary>
        protected internal string RequestMessage;
        protected internal byte[] RequestBytes;
        /// <summary>
        /// Set by the TimeCFormat option and written on the time-c line of the receipt.
        /// </summary>
        private string timeCFormat;
        private string timeCQualifier;
        /// <summary>
        /// Set by the LogFilename option. It starts as "%Timestamp%".
        /// </summary>
        private string logFilename;
        /// <summary>
        /// Shared parse state. Document lists the non-data form parts. Buffer holds the input-data
        /// bytes, which ProcessPgp replaces with the processed payload. Path and Prefix hold the
        /// content type and header text of the data part. Suffix holds the raw
        /// receipt-security-selection value. Name and Value are logged as Encryption and Signature.
        /// IsEnabled adds the .post copy of the request log. Cursor is handed to the PGP client by
        /// ResetState.
        /// </summary>
        private MelmeTro.XmlOps.DOMGet.DomGetState domState;
        // The PGP client that verifies and decrypts the request payload, and the
        // ContentTypeInPayload setting.
        private PgpClient A;
        /// <summary>
        /// When true, FinalizeResponse moves the Content-Type header line into the start of the
        /// response body and reports text/plain in the headers.
        /// </summary>
        private bool ayw;

        /// <summary>
        /// Sets every field to its empty default. A BusComponent argument is also kept as
        /// domState.Cursor so that ResetState can rebuild the PGP client later.
        /// </summary>
        public GisbRequestHandler(Object component, Object context)
            : base(context)
        {
            this.domState = new MelmeTro.XmlOps.DOMGet.DomGetState();
            this.FromId = "";
            this.ToId = "";
            this.Version = "";
            this.ServerName = "";
            this.ResultData = "";
            this.ReceiptTo = "";
            this.SecuritySelection = "";
            this.ReceiptReportType = "";
            this.Status = "";
            this.trace = "";
            this.TransactionId = "";
            this.domState.Document = new ElementList();
            this.domState.Buffer = SessionBase.emptyBytes;
            this.ResponseBytes = SessionBase.emptyBytes;
            this.ResponseText = "";
            this.headersPending = true;
            this.parseFields = true;
            this.SpareText = "";
            this.LogDirectory = "";
            this.AuditPath = "";
            this.domState.IsEnabled = false;
            this.RequestLog = new LogFile();
            this.domState.Name = "";
            this.domState.Value = "";
            this.spareBytes = SessionBase.emptyBytes;
            this.domState.Path = "";
            this.domState.Prefix = "";
            this.domState.Suffix = "";
            this.session = new EdiSession();
            this.contentType = "";
            this.RequestMessage = "";
            this.RequestBytes = SessionBase.emptyBytes;
            this.domState.Cursor = null;
            this.A = null;
            this.timeCFormat = "yyyyMMddHHmmss";
            this.timeCQualifier = "";
            this.logFilename = "%Timestamp%";
            ayw = false;
            if (component is BusComponent)
            {
                this.domState.Cursor = (BusComponent)component;
            }
            this.A = new PgpClient(component, context);
        }

        #region Accessors

        /// <summary>
        /// Returns FromId, the value of the "from" part.
        /// </summary>
        public string GetAttachments()
        {

            return this.FromId;
        }

        public string GetToId()
        {

            return this.ToId;
        }

        /// <summary>
        /// Returns Version, the receipt protocol version.
        /// </summary>
        public string GetEncryptionType()
        {

            return this.Version;
        }

        /// <summary>
        /// Returns ResultData, which is filled only for payloads whose input format is "error".
        /// </summary>
        public string IsDeliveryMode()
        {

            return this.ResultData;
        }

        /// <summary>
        /// Returns domState.Name, the value that LogEdiData writes after "Encryption: ".
        /// </summary>
        public string HasValidHeader()
        {
            return this.domState.Name;
        }

        public EdiSession GetEdiMessage()
        {
            return this.session;
        }

        public string GetLogWriterText()
        {

            return this.RequestLog.GetPath();
        }

        /// <summary>
        /// Returns LogDirectory. An empty value turns logging off.
        /// </summary>
        public string GetResponseFileName()
        {

            return this.LogDirectory;
        }

        public void SetLogDirectory(string value)
        {
            this.LogDirectory = value;
        }

        /// <summary>
        /// Stores the value in AuditPath.
        /// </summary>
        public void SetCustomHeaderPrefix(string value)
        {
            this.AuditPath = value;
        }

        /// <summary>
        /// Returns ReceiptTo, the receipt-disposition-to value.
        /// </summary>
        public string GetSigningCertificate()
        {

            return this.ReceiptTo;
        }

        /// <summary>
        /// Returns the response body bytes that SendResponse writes.
        /// </summary>
        public byte[] GetSigningCertificate2()
        {

            return this.ResponseBytes;
        }

        public string GetResponseText()
        {

            return this.ResponseText;
        }

        public void SetResponseText(string value)
        {
            this.ResponseText = value;
        }

        /// <summary>
        /// Returns SecuritySelection, which is "pgp-signature" when a signed receipt was requested.
        /// </summary>
        public string GetHashAlgorithm()
        {

            return this.SecuritySelection;
        }

        public void SetSecuritySelection(string value)
        {
            this.SecuritySelection = value;
        }

        public string GetServerName()
        {

            return this.ServerName;
        }

        /// <summary>
        /// Stores the value in ServerName, which the receipt reports as server-id.
        /// </summary>
        public void AddSignedElementId(string value)
        {
            this.ServerName = value;
        }

        /// <summary>
        /// This method and the next few pass values straight through to the PGP client held in
        /// field A.
        /// </summary>
        public string GetPgpStatus()
        {

            return this.A.GetProviderPath();
        }

        public void WriteString(string value)
        {
            this.A.LoadProvider(value);
        }

        public void SetPgpKeyId(string value)
        {
            this.A.SetProviderTypeName(value);
        }

        public byte[] GetRequestBytes()
        {

            // Substitutes an empty array when RequestBytes has been set to null.
            return this.RequestBytes == null ? SessionBase.emptyBytes : this.RequestBytes;
        }

        /// <summary>
        /// Copies count bytes starting at offset and stores them through SetRequestBytes, so
        /// headersPending is raised as well.
        /// </summary>
        public void SetRequestBytesRange(byte[] data, int offset, int count)
        {
            this.SetRequestBytes(EncodingHelper.SliceBytes(data, offset, count));
        }

        /// <summary>
        /// Raising headersPending makes the next ParseRequest split and check the new data.
        /// </summary>
        public void SetRequestBytes(byte[] data)
        {
            this.headersPending = true;
            this.RequestBytes = data;
        }

        public string GetRequestMessage()
        {

            return this.RequestMessage;
        }

        /// <summary>
        /// Raising headersPending makes the next ParseRequest check the new headers. A non-empty
        /// value also stops ParseHeaders from splitting RequestBytes.
        /// </summary>
        public void SetRequestMessage(string value)
        {
            this.headersPending = true;
            this.RequestMessage = value;
        }

        public string GetReceiptReportType()
        {

            return this.ReceiptReportType;
        }

        public string GetStatus()
        {

            return this.Status;
        }

        public void SetStatus(string value)
        {

            this.Status = value;
        }

        /// <summary>
        /// Returns domState.Value, the value that LogEdiData writes after "Signature: ".
        /// </summary>
        public string GetSignature()
        {
            return this.domState.Value;
        }

        public string GetTransactionId()
        {

            return this.TransactionId;
        }

        public void SetTransactionId(string value)
        {

            this.TransactionId = value;
        }

        /// <summary>
        /// Returns the list of form parts other than input-data that ParseMimePayload collected.
        /// </summary>
        public ElementList GetPayloadList()
        {

            return this.domState.Document;
        }

        public void SetPayloadList(ElementList list)
        {
            this.domState.Document = list;
        }

        public string GetLogFilename()
        {

            return this.logFilename;
        }

        public void SetLogFilename(string value)
        {
            this.logFilename = value;
        }

        public int GetPgpFlags()
        {

            return this.A.GetLogLevel();
        }

        public void SetPgpFlags(int flags)
        {
            this.A.SetLogLevel(flags);
        }

        /// <summary>
        /// Searches the collected form parts in order and returns the label text of the first one
        /// whose lookup text matches name. It returns "" when no part matches.
        /// </summary>
        public string FindPayloadContentByName(string name)
        {
            for (int index = 0; index < this.domState.Document.GetCount(); ++index)
            {
                DataValue item = ((DataValue)this.domState.Document.GetAt(index));
                if (TextHelper2.Matches<string, string>(item.GetLookupText(), name, 490, 477) == true)
                {
                    return item.GetDotNetLabelText();
                }
            }

            return "";
        }

        public void SetPgpParameter(string name, string value)
        {
            this.A.SetProviderParameter(name, value);
        }

        /// <summary>
        /// Appends TransactionId to buffer and returns true only for the "TransactionId" key. Any
        /// other key writes nothing and returns false.
        /// </summary>
        public bool WriteTransactionId(TextBuffer3 buffer, string key)
        {
            if (EncodingHelper.EqualsIgnoreCaseText(key, "TransactionId") == true)
            {
                buffer.AppendString(this.TransactionId);
            }
            else
            {
                return false;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Opens the log file and writes the raw request between BEGIN and END markers. Because it
        /// runs before ProcessPgp, the log holds the payload as it was received.
        /// </summary>
        private void LogRequest()
        {

            // Clearing the path makes LogEdiData, LogError and LogResponse skip all output.
            if (TextHelper2.Matches<string, string>(this.LogDirectory, "", 621, 602) == true)
            {
                this.RequestLog.ClearPath();
            }
            else
            {
                this.RequestLog.OpenLogFile(this);
                this.RequestLog.WriteText(".log", "\r\n---BEGIN REQUEST---\r\n");
                this.RequestLog.WriteText(".log", PathAndCryptoSupport.JoinPaths<string, string>(this.RequestMessage, SessionBase.NewLine, 916, 947));
                this.RequestLog.WriteBytes(".log", this.RequestBytes);
                // The .post file gets a second copy of the request only when domState.IsEnabled is
                // set.
                if (this.domState.IsEnabled == true)
                {
                    this.RequestLog.WriteText(".post", PathAndCryptoSupport.JoinPaths<string, string>(this.RequestMessage, SessionBase.NewLine, 980, 1011));
                    this.RequestLog.WriteBytes(".post", this.RequestBytes);
                }
                this.RequestLog.WriteText(".log", "\r\n---END REQUEST---\r\n");
            }
        }

        private void LogEdiData()
        {
            // Returns early when no log file was opened, for example when LogDirectory is empty.
            if (this.RequestLog.IsPathSet() == false)
            {
                return;
            }

            // The Signature and Encryption lines are written only for values that are neither null
            // nor empty.
            if (this.domState.Value != null && TextHelper2.Matches<string, string>(this.domState.Value, "", 863, 872) == false)
            {
                this.RequestLog.WriteText(".log", TransferPump.ReplaceText<string, string, string>("\r\nSignature: ", this.domState.Value, SessionBase.NewLine, '\u0345', '\u034E'));
            }

            if (this.domState.Name != null && TextHelper2.Matches<string, string>(this.domState.Name, "", 987, 1004) == false)
            {
                this.RequestLog.WriteText(".log", TransferPump.ReplaceText<string, string, string>("\r\nEncryption: ", this.domState.Name, SessionBase.NewLine, '\u013A', '\u0131'));
            }

            this.RequestLog.WriteText(".log", "\r\n---BEGIN EDI DATA---\r\n");
            byte[] data = this.session.GetData();

            // Large payloads are cut short in the .log file only. For a 2,500,000-byte payload,
            // the .log gets the first 10,000 bytes and a note that gives the full length of
            // 2500000.
            if (data.Length > 1000000)
            {
                byte[] head = new byte[10000];
                Array.Copy(data, 0, head, 0, head.Length);
                this.RequestLog.WriteBytes(".log", head);
                this.RequestLog.WriteText(".log", "\r\n\r\nEDI data truncated at " + head.Length + " bytes. Full length was " + data.Length + " bytes. Please see the .dat file for the full data.");
            }
            else
            {

                this.RequestLog.WriteBytes(".log", data);

            }
            // The .dat file always receives the complete payload, whatever its size.
            this.RequestLog.WriteBytes(".dat", data);
            this.RequestLog.WriteText(".log", "\r\n---END EDI DATA---\r\n");
        }

        /// <summary>
        /// Writes the same message to both the .err and the .log file, and only when a log path is
        /// set.
        /// </summary>
        private void LogError(string message)
        {
            if (this.RequestLog.IsPathSet() == false)
            {
                return;
            }
            this.RequestLog.WriteText(".err", "\r\nERROR: " + message + SessionBase.NewLine);
            this.RequestLog.WriteText(".log", "\r\nERROR: " + message + SessionBase.NewLine);
        }

        /// <summary>
        /// Writes the response headers and body between markers. SendResponse calls it before it
        /// checks that a response exists.
        /// </summary>
        private void LogResponse()
        {
            if (this.RequestLog.IsPathSet() == false)
            {
                return;
            }

            this.RequestLog.WriteText(".log", "\r\n---BEGIN RESPONSE---\r\n");
            this.RequestLog.WriteText(".log", PathAndCryptoSupport.JoinPaths<string, string>(this.ResponseText, SessionBase.NewLine, 455, 480));
            this.RequestLog.WriteBytes(".log", this.ResponseBytes);
            this.RequestLog.WriteText(".log", "\r\n---END RESPONSE---\r\n");
        }

        ////////////////////////////////////////////////////////////////////////////
        //
        // ReadRequest:
        //		This subroutine will simply retrieve the request.
        //
        public void ReadRequest()
        {
            // Takes the body bytes and header text from a new HttpMessageCapture. Because
            // headersPending is left false, a captured request goes straight to MIME parsing
            // without ParseHeaders or the multipart/form-data check in PreParse.
            HttpMessageCapture capture = new HttpMessageCapture();
            this.trace += "[GISBReceiver] Reading request.\r\n";


            this.headersPending = false;
            this.RequestBytes = capture.GetBodyBytes();
            this.RequestMessage = capture.GetHeaderText();
            this.trace += "[GISBReceiver] Finished reading request.\r\n";
        }

        ////////////////////////////////////////////////////////////////////////////
        //
        // GetHeader:
        //		This will retrieve the specified Multipurpose Internet Mail Extensions
        //		(MIME) header.
        //
        private string GetHeader(string name, bool isPost)
        {
            // Parses RequestMessage into header entries again on each call and returns the value
            // that SmimeMessage.FindHeaderValue finds for name.
            string value;
            ElementList headers = new ElementList();
            MessageParser2.ParseLines(headers, this.RequestMessage);

            value = SmimeMessage.FindHeaderValue(headers, name);
            return value;


        }

        ////////////////////////////////////////////////////////////////////////////
        //
        // PreParse:
        //		This checks that the request is a multipart/form-data post.
        //
        private void PreParse(bool isPost)
        {
            // Throws 703 unless the Content-Type header, after EncodeValue, matches
            // "multipart/form-data".
            this.contentType = GetHeader("Content-Type", isPost);
            if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(this.contentType, 'z', 97), "multipart/form-data", 368, 327) == false)
            {
                throw new ConnectionException(703, "Post does not appear to be a valid GISB post.");
            }
        }

        public void SendResponse()
        {
            object current;

            try
            {
                // A response can be sent only inside an ASP.NET request. Without
                // HttpContext.Current it throws 721.
                current = HttpContext.Current;
                if (current == null)
                {
                    throw new ConnectionException(721, "There is no HTTP environment in which to send a response.");
                }

                HttpContext context = (HttpContext)current;
                LogResponse();

                if (this.ResponseBytes == null)
                {
                    throw new ConnectionException(705, "There is no response to send.");
                }

                MessageParser2 parser = new MessageParser2();
                parser.SetText(this.ResponseText);
                parser.Parse();

                // Each header line in ResponseText becomes one response header. Content-Length is
                // then taken from the actual byte count.
                for (int index = 0; index < parser.Count(); ++index)
                {
                    context.Response.AddHeader(parser.GetName(index), parser.GetValue(index));
                }

                context.Response.AddHeader("Content-Length", "" + this.ResponseBytes.Length);
                context.Response.OutputStream.Write(this.ResponseBytes, 0, this.ResponseBytes.Length);
                context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                // Response.End finishes the HTTP response after the body is written and caching is
                // disabled.
                context.Response.End();

            }
            catch (System.Exception ex)
            {
                // Every failure is logged first. A ConnectionException is rethrown as it is, and
                // any other exception is wrapped as code 771 with its text.
                LogError(ConnectionException.GetExceptionText(ex));

                if (ex is ConnectionException)
                {
                    throw (ConnectionException)ex;
                }

                String message = "Exception: " + ConnectionException.GetExceptionText(ex);
                throw new ConnectionException(771, message);
            }
        }

        ////////////////////////////////////////////////////////////////////////////
        //
        // ParseHeaders:
        //		This subroutine will split the HTTP headers from the request
        //		body when no headers have been set.
        //
        private void ParseHeaders()
        {
            // Returns without change when header text is already present. Only an empty
            // RequestMessage means RequestBytes holds the full raw message.
            if (TextHelper2.Matches<string, string>(this.RequestMessage, "", 302, 281) == false)
            {
                return;
            }

            if (this.RequestBytes == null)
            {
                throw new ConnectionException(704, "No message to process.");
            }

            try
            {
                // HeaderSplitter separates the raw bytes into header text and body. Any failure
                // becomes SessionBase.CodeAborted with a message about missing or unparsable
                // headers.
                HeaderSplitter splitter = new HeaderSplitter(this.RequestBytes);
                this.RequestMessage = splitter.Headers;
                this.RequestBytes = splitter.Body;
            }
            catch (System.Exception)
            {
                throw new ConnectionException(SessionBase.CodeAborted, "Request does not contain headers, or the headers could not be parsed.");
            }

        }

        public void ParseRequest()
        {

            // Makes sure a request is present, then splits and checks its headers once. Clearing
            // headersPending lets ParseMimePayload call this again without splitting or checking a
            // second time.
            this.EnsureRequest();
            if (this.headersPending == true)
            {
                this.ParseHeaders();
                this.PreParse(false);
                this.headersPending = false;
            }
            this.trace += "[GISBReceiver] Finished parsing headers.\r\n";
        }

        private void EnsureRequest()
        {
            // Reads from the HTTP request only when no bytes were set. If the read also yields
            // nothing, it throws 704.
            if (this.RequestBytes == null || this.RequestBytes.Length == 0)
            {
                this.ReadRequest();
            }

            if (this.RequestBytes == null || this.RequestBytes.Length == 0)
            {
                throw new ConnectionException(704, "No request specified.");
            }

        }

        private string GetParameterValue(string name, string text)
        {
            // Extracts a quoted parameter value. For name "name" and text 'form-data;
            // name="from"', the match starts at 11, valueStart is 11 + 4 + 2 = 17, the closing
            // quote is at 21, and the result is "from". It returns "" when either the opening or
            // the closing text is missing.
            int start = ConnectionHandlerBase2.FindTextIndex<string, string>(text, PathAndCryptoSupport.JoinPaths<string, string>(name, "=\"", 279, 304), 985, 945);
            if (start == -1)
            {
                return "";
            }

            int valueStart = start + EncodeStream.GetStringLength<string>(name, 391, 432) + 2;
            int end = EventSinkBase6.FindIndexOf<string, string>(text, "\"", valueStart, 698, '\u02C2');
            if (end == -1)
            {
                return "";
            }

            return EncodingHelper.Substring(text, valueStart, end);
        }

        /// <summary>
        /// Returns the handler to its starting state so that it can take another request. It
        /// replaces the log file, the EDI session and the PGP client, so any PGP settings made
        /// earlier are lost. logFilename and the ContentTypeInPayload flag keep their values.
        /// </summary>
        public void ResetState()
        {
            FromId = "";
            ToId = "";
            Version = "";
            ServerName = "";
            ResultData = "";
            ReceiptTo = "";
            SecuritySelection = "";
            ReceiptReportType = "";
            Status = "";
            trace = "";
            TransactionId = "";
            this.domState.Document = new ElementList();
            this.domState.Buffer = SessionBase.emptyBytes;
            this.ResponseBytes = SessionBase.emptyBytes;
            ResponseText = "";
            headersPending = true;
            parseFields = true;
            SpareText = "";
            LogDirectory = "";
            AuditPath = "";
            this.domState.IsEnabled = false;
            this.RequestLog = new LogFile();
            this.domState.Name = "";
            this.domState.Value = "";
            this.spareBytes = SessionBase.emptyBytes;
            this.domState.Path = "";
            this.domState.Prefix = "";
            this.domState.Suffix = "";
            this.session = new EdiSession();
            this.contentType = "";
            this.RequestMessage = "";
            this.RequestBytes = SessionBase.emptyBytes;
            this.A = null;
            this.timeCFormat = "yyyyMMddHHmmss";
            timeCQualifier = "";
            // The new PGP client is built from the stored BusComponent cursor and this session's
            // syncObject.
            this.A = new PgpClient(domState.Cursor, this.syncObject);
        }

        /// <summary>
        /// Clears the results of any earlier message before the form parts are parsed. It also sets
        /// the default version and draws a new transaction id for the receipt.
        /// </summary>
        private void ClearMessageState()
        {
            this.ResponseBytes = null;
            ResponseText = "";
            ResultData = "";
            this.domState.Name = "";
            this.domState.Value = "";
            FromId = "";
            ToId = "";
            ResultData = "";
            this.domState.Buffer = null;
            SecuritySelection = "";
            ListClearer.ClearList<System.Collections.ArrayList>(domState.Document, '\u00E3', '\u00B0');
            // "1.4" is the default version until a "version" part or a receipt part changes it.
            Version = "1.4";

            TransactionId = GenerateTransactionId();
        }

        private void CheckSecuritySelection()
        {
            // An empty selection leaves SecuritySelection unchanged. A non-empty one must contain
            // "pgp-signature" after EncodeValue; otherwise Status becomes EEDM113 and error 663 is
            // thrown.
            if (TextHelper2.Matches<string, string>(domState.Suffix, "", 1011, 964) == false)
            {
                string selection = TransferEventsBase.EncodeValue<string>(domState.Suffix, '\u0166', 381);
                if (ConnectionHandlerBase2.FindTextIndex<string, string>(selection, "pgp-signature", 16, 120) == -1)
                {
                    Status = "EEDM113: Invalid \"receipt-security-selection\"";
                    String message = "Did not understand receipt-security-selection in request: " + domState.Suffix;
                    throw new ConnectionException(663, message);
                }

                SecuritySelection = "pgp-signature";
            }
        }

        /// <summary>
        /// Checks the required fields in a fixed order: from, to, input format, then data. Only the
        /// first missing one is reported, with its own EEDM code and error 651.
        /// </summary>
        private void ValidateFields()
        {
            if (TextHelper2.Matches<string, string>(FromId, "", 845, 890) == true)
            {

                Status = "EEDM100: Missing \"from\" Common Code Identifier code";
                throw new ConnectionException(651, "From field not specified in message.");
            }

            if (TextHelper2.Matches<string, string>(ToId, "", 990, 1001) == true)
            {

                Status = "EEDM101: Missing \"to\" Common Code Identifier";
                throw new ConnectionException(651, "To field not specified in message.");
            }

            if (TextHelper2.Matches<string, string>(this.session.GetFrameworkLabel(), "", 709, 754) == true)
            {

                Status = "EEDM102: Missing input format";
                throw new ConnectionException(651, "Input format field not specified in message.");
            }

            if (domState.Buffer == null || domState.Buffer.Length == 0)
            {

                Status = "EEDM103: Missing data file";
                throw new ConnectionException(651, "Input data field not specified in message.");
            }
        }


        /// <summary>
        /// Splits the form-data body into parts and copies each known field into the handler state.
        /// Every part name is put through EncodeValue before it is compared.
        /// </summary>
        public void ParseMimePayload()
        {
            ParseRequest();
            ClearMessageState();
            ExpectSession mime = new MimeMessage(null, new object());
            ((MimeMessage)mime).SetBoundaryText(RequestMessage);
            ((MimeMessage)mime).SetBody(RequestBytes);
            ((MimeMessage)mime).GetHashAlgorithm();

            for (int index = 0; index < ((MimeMessage)mime).GetParts().GetCount(); ++index)
            {

                // The part name is the name="..." parameter of its Content-Disposition parameters.
                string name = GetParameterValue("name", (string)((MimeMessage)mime).GetPart(index).GetDispositionParameters());
                name = TransferEventsBase.EncodeValue<string>(name, '\u0172', 361);

                object content = ((MimeMessage)mime).GetPart(index).GetBody();

                // Every part except input-data, including from, to and version, is added to
                // domState.Document, which FindPayloadContentByName searches.
                if (TextHelper2.Matches<string, string>(name, "input-data", 70, 113) == false)
                {
                    SessionHandler.CollectState<System.Collections.ArrayList, object>(domState.Document, new EdiSession(name, EncodingHelper.DecodeBytesToText((byte[])content)), 478, 443);
                }

                if (TextHelper2.Matches<string, string>(name, "from", 751, 728) == true)
                {
                    FromId = EncodingHelper.DecodeBytesToText((byte[])content);
                }

                if (TextHelper2.Matches<string, string>(name, "to", 31, 40) == true)
                {
                    ToId = EncodingHelper.DecodeBytesToText((byte[])content);
                }

                if (TextHelper2.Matches<string, string>(name, "input-format", 693, 642) == true)
                {
                    session.ParseMimeType(EncodingHelper.DecodeBytesToText((byte[])content));
                }

                // The data part keeps its raw bytes, content type and header text. ProcessPgp
                // later uses the header text to recognise signed or encrypted content.
                if (TextHelper2.Matches<string, string>(name, "input-data", 810, 797) == true)
                {
                    this.domState.Buffer = (byte[])content;
                    this.domState.Path = ((MimeMessage)mime).GetPart(index).GetContentType();
                    this.domState.Prefix = ((MimeMessage)mime).GetPart(index).GetHeadersText();
                    session.SetFileName(((MimeMessage)mime).GetPart(index).GetFileName());
                }

                if (TextHelper2.Matches<string, string>(name, "version", 326, 369) == true)
                {
                    Version = EncodingHelper.DecodeBytesToText((byte[])content);
                }

                // A receipt-disposition-to or receipt-report-type part raises an empty or "1.4"
                // version to "1.6". A "version" part that comes later in the body still overrides
                // that value.
                if (TextHelper2.Matches<string, string>(name, "receipt-disposition-to", 76, 123) == true)
                {
                    if (EncodeStream.GetStringLength<string>(Version, 478, 489) == 0 || TextHelper2.Matches<string, string>(Version, "1.4", 552, 543) == true)
                    {
                        Version = "1.6";
                    }

                    ReceiptTo = EncodingHelper.DecodeBytesToText((byte[])content);
                }

                if (TextHelper2.Matches<string, string>(name, "receipt-report-type", 156, 171) == true)
                {
                    if (EncodeStream.GetStringLength<string>(Version, 136, 191) == 0 || TextHelper2.Matches<string, string>(Version, "1.4", 1001, 990) == true)
                    {
                        Version = "1.6";
                    }

                    ReceiptReportType = EncodingHelper.DecodeBytesToText((byte[])content);
                }

                if (TextHelper2.Matches<string, string>(name, "receipt-security-selection", 980, 995) == true)
                {
                    domState.Suffix = EncodingHelper.DecodeBytesToText((byte[])content);
                }

                // Runs after every part, so an unsupported selection fails the request as soon as
                // it has been read.
                CheckSecuritySelection();

                // Only synchronous receipts are supported. A receipt-delivery-option part throws
                // 771.
                if (name.Equals("receipt-delivery-option") == true)
                {
                    String message = "An asynchronous receipt was requested. This software only supports the sending of synchronous receipts";
                    throw new ConnectionException(771, message);
                }
            }

            // Runs once all parts are read, so the order of parts in the body does not affect the
            // required-field check.
            ValidateFields();
        }

        /// <summary>
        /// Passes the data part's header and bytes to the PGP client and stores the processed bytes
        /// back in domState.Buffer and the session. A verify or decrypt failure sets Status and is
        /// rethrown only after the data has been stored.
        /// </summary>
        private void ProcessPgp()
        {
            System.Exception error = null;

            A.Reset();
            A.SetMimeHeader(this.domState.Prefix);
            A.SetPayload(this.domState.Buffer);

            bool handled = false;
            // Reads the client's MIME header again on each pass, verifying while it names
            // multipart/signed and decrypting while it names multipart/encrypted. The loop ends
            // only through a break: on a failure, or when the header names neither type.
            while (true)
            {
                string mimeType = TransferEventsBase.EncodeValue<string>(A.GetMimeHeader(), '\u03DC', 967);
                if (ConnectionHandlerBase2.FindTextIndex<string, string>(mimeType, "multipart/signed", 854, 830) != -1)
                {
                    handled = true;
                    if (A.Verify() == false)
                    {
                        Status = "EEDM604: The signature could not be verified.";

                        error = new ConnectionException(732, "The signature could not be validated.");
                        break;
                    }
                }
                else if (ConnectionHandlerBase2.FindTextIndex<string, string>(mimeType, "multipart/encrypted", 579, 555) != -1)
                {
                    handled = true;
                    try
                    {
                        A.Decrypt();
                    }
                    catch (ConnectionException ex)
                    {

                        Status = "EEDM699: Decryption Error";

                        error = ex;
                        break;
                    }
                }
                else
                {
                    // When the first header is neither signed nor encrypted, one decrypt is still
                    // tried, and a ConnectionException from it is ignored.
                    if (handled == false)
                    {
                        try
                        {
                            A.Decrypt();
                        }
                        catch (ConnectionException)
                        {

                        }
                    }
                    break;
                }
            }

            domState.Buffer = (byte[])A.GetSigningCertificate();


            // When the input format is "error", the payload is kept as text in ResultData and not
            // stored as session data.
            if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(session.GetFrameworkLabel(), '\u02D5', 718), "error", 834, 885) == true)
            {
                ResultData = EncodingHelper.DecodeBytesToText(domState.Buffer);
            }
            else
            {

                session.SetData(domState.Buffer);
            }

            if (error == null)
            {
                Status = "ok";
            }
            else
            {
                throw error;
            }
        }

        /// <summary>
        /// Carries out the receive steps in order: read, split headers, parse form fields, log,
        /// PGP, log the payload, write the output. Only a ConnectionException is logged and
        /// rethrown here; any other exception passes up unchanged.
        /// </summary>
        public void ProcessMessage()
        {
            System.Exception error = null;

            try
            {
                EnsureRequest();
                if (this.headersPending == true)
                {
                    ParseRequest();
                }
                if (parseFields == true)
                {
                    ParseMimePayload();
                }
                LogRequest();
                ProcessPgp();
                LogEdiData();
                // The payload is written only when the session provides an output stream or a file
                // name. The stream takes precedence, and the file name is used only when there is
                // no stream.
                if (session.GetOsMajorVersion() != null || EncodeStream.GetStringLength<string>(session.GetDotNetLabelText(), 628, 579) > 0)
                {
                    StreamWrapper output = session.GetOsMajorVersion();
                    try
                    {
                        if (output == null)
                        {
                            output = new FileWriteStream(session.GetDotNetLabelText());
                        }

                        output.Write(session.GetData());
                    }
                    catch (System.IO.IOException ex)
                    {
                        // An IOException while writing becomes ConnectionException 751. A flush
                        // error is ignored.
                        throw new ConnectionException(751, ConnectionException.GetExceptionText(ex));
                    }
                    finally
                    {
                        if (output != null)
                        {
                            try
                            {
                                output.Flush();
                            }
                            catch (System.IO.IOException)
                            {
                            }
                        }
                        // The session data is dropped after every write attempt, whether or not it
                        // succeeded.
                        session.SetData(null);
                    }
                }
            }
            catch (ConnectionException ex)
            {
                LogError(ConnectionException.GetExceptionText(ex));
                error = ex;
            }
            if (error != null)
            {
                throw error;
            }
        }

        /// <summary>
        /// Starts with a digit from 1 to 9, so the id never begins with zero, and then adds
        /// fourteen digits from 0 to 9, each passed with the id built so far to Profile.ToStringOf.
        /// </summary>
        private string GenerateTransactionId()
        {
            object id = "";

            Random random = new Random();
            id = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((string)id, (object)(random.Next(0x9) + 1), 16, 29);

            for (int index = 1; index < 15; index++)
            {
                id = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((string)id, (object)random.Next(0xA), 59, 54);
            }

            return (string)id;

        }

        private void SetDefaultServerName()
        {
            this.ServerName = "Default Server";
        }

        /// <summary>
        /// Builds the receipt body as "key=value*" lines in this order: time-c, time-c-qualifier if
        /// one is set, request-status, server-id and trans-id. An empty ServerName is replaced with
        /// "Default Server" first.
        /// </summary>
        private string BuildReceiptText()
        {

            object text;

            if (TextHelper2.Matches<string, string>(this.ServerName, "", 211, 228) == true)
            {
                SetDefaultServerName();
            }


            text = "";
            text = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>((string)text, "time-c=", LogFile.OrEmpty(this.timeCFormat), "*\r\n", '\u036A', 846);
            if (this.timeCQualifier != null && EncodeStream.GetStringLength<string>(this.timeCQualifier, 531, 548) > 0)
            {
                text = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>((string)text, "time-c-qualifier=", this.timeCQualifier, "*\r\n", '\u00AA', 142);
            }
            text = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>((string)text, "request-status=", this.Status, "*\r\n", '\u034E', 874);
            text = (string)(text) + "server-id=" + this.GetServerName() + "*\r\n";
            text = (string)(text) + "trans-id=" + this.GetTransactionId() + "*\r\n";

            String result = text as String;
            return result;

        }

        /// <summary>
        /// Wraps the receipt text in &lt;html&gt; lines and stores it as ResponseBytes.
        /// ResponseText is not changed, so SendResponse adds whatever headers it already holds.
        /// </summary>
        public void BuildPlainAckResponse()
        {
            object text = "<html>\r\n";
            text = PathAndCryptoSupport.JoinPaths<string, string>((string)text, BuildReceiptText(), 712, 751);
            text = PathAndCryptoSupport.JoinPaths<string, string>((string)text, "</html>\r\n", 34, 5);
            this.ResponseBytes = EncodingHelper.EncodeDefault((string)text);
        }


        /// <summary>
        /// Builds a multipart/report with an HTML part and a plain-text part that both carry the
        /// receipt text. It signs the report when a PGP signature was requested.
        /// </summary>
        public void BuildHtmlAckResponse()
        {
            MimeMessage report = new MimeMessage(null, this);


            MimeEntity htmlPart = new MimeEntity();
            htmlPart.SetContentType("text/html");

            string html = "<HTML><HEAD><TITLE>Acknowledgement Receipt ";
            // The title depends on the first character of Status. "EEDM604: ..." gives "Error", a
            // leading 'W' gives "Warning", and "ok" or anything else gives "Success".
            switch (DotStuffedReader.CharAt<string>(Status, 0, '0', 32))
            {
                case 'E':
                    {
                        html = PathAndCryptoSupport.JoinPaths<string, string>(html, "Error", 699, 668);
                        break;
                    }
                case 'W':
                    {
                        html = PathAndCryptoSupport.JoinPaths<string, string>(html, "Warning", 570, 541);
                        break;
                    }

                default:
                    {
                        html = PathAndCryptoSupport.JoinPaths<string, string>(html, "Success", 199, 224);
                        break;
                    }
            }

            html = PathAndCryptoSupport.JoinPaths<string, string>(html, "</TITLE></HEAD> <BODY><P>\r\n\r\n", 31, 56);
            html = PathAndCryptoSupport.JoinPaths<string, string>(html, BuildReceiptText(), 438, 401);
            html = PathAndCryptoSupport.JoinPaths<string, string>(html, "\r\n</P> </BODY></HTML>\r\n", 185, 158);

            htmlPart.SetBody(EncodingHelper.EncodeDefault(html));
            // Clearing the parts first makes sure the report holds exactly the HTML part and the
            // text part added below.
            ListClearer.ClearList<System.Collections.ArrayList>(report.GetParts(), '\u034B', '\u0318');
            report.GetParts().AddItem(htmlPart);

            MimeEntity textPart = new MimeEntity();
            textPart.SetContentType("text/plain");
            textPart.SetBody(EncodingHelper.EncodeDefault(BuildReceiptText()));
            report.GetParts().AddItem(textPart);


            report.SetContentId("multipart/report");
            report.SetFileName("report-type=gisb-acknowledgement-receipt");


            // The report is written out before GetBody and GetBoundaryText are read for the
            // response.
            report.WriteToStream();


            // The signed output and its MIME header from the PGP client replace the plain report
            // body and headers.
            if (TextHelper2.Matches<string, string>(SecuritySelection, "pgp-signature", 127, 72) == true)
            {
                this.A.Reset();
                this.A.SetPayload(report.GetBody());
                this.A.SetMimeHeader(report.GetBoundaryText());
                this.A.SignMessage(true);
                this.ResponseBytes = this.A.GetSigningCertificate();
                ResponseText = this.A.GetMimeHeader();
            }
            else
            {
                this.ResponseBytes = report.GetBody();
                ResponseText = report.GetBoundaryText();
            }
        }

        /// <summary>
        /// Selects the receipt format. Version "1.4", an empty ReceiptTo, or any report type other
        /// than gisb-acknowledgement-receipt each produce the plain receipt. Only a non-1.4 request
        /// that names a disposition target and that report type gets the HTML multipart report.
        /// </summary>
        public void FinalizeResponse()
        {
            if (TextHelper2.Matches<string, string>(Version, "1.4", 155, 172) == true)
            {
                BuildPlainAckResponse();
            }
            else
            {
                if (TextHelper2.Matches<string, string>(ReceiptTo, "", 80, 103) == true)
                {
                    BuildPlainAckResponse();
                }
                else
                {
                    if (TextHelper2.Matches<string, string>(ReceiptReportType, "gisb-acknowledgement-receipt", 890, 845) == false)
                    {
                        BuildPlainAckResponse();
                    }
                    else
                    {
                        BuildHtmlAckResponse();
                    }
                }
            }

            // With ContentTypeInPayload set, the body becomes the Content-Type header line, built
            // from its name, ": " and its value, then two CRLF pairs, then the original body. The
            // header itself is changed to text/plain. When no content-type header exists, nothing
            // changes.
            if (ayw == true)
            {
                ElementList headers = new ElementList();
                MessageParser2.ParseLines(headers, ResponseText);
                TextAccumulator2 contentTypeHeader = MessageParser2.FindEntry(headers, "content-type") as TextAccumulator2;

                if (!(contentTypeHeader == null))
                {
                    ByteBuffer5 body = new ByteBuffer5(TransferPump.ReplaceText<string, string, string>(contentTypeHeader.GetFrameworkLabel(), ": ", contentTypeHeader.GetBuffer(), '\u02F9', '\u02F2'));

                    body.Append(SessionBase.crLfBytes).Append(SessionBase.crLfBytes);
                    body.Append(this.ResponseBytes);
                    this.ResponseBytes = body.ToArray();

                    contentTypeHeader.SetBuffer("text/plain");

                    ResponseText = MessageParser2.JoinHeaders(headers);
                }
            }
        }

        /// <summary>
        /// Runs ProcessMessage and then always runs FinalizeResponse, so a receipt that carries the
        /// error Status is still built. An error from the message step takes precedence. A
        /// FinalizeResponse error is reported only when there was none before, and any
        /// non-ConnectionException is wrapped as code 801.
        /// </summary>
        public void ExecuteRequest()
        {
            System.Exception error = null;
            try
            {
                ProcessMessage();
            }
            catch (ConnectionException ex)
            {
                error = ex;
            }
            finally
            {
                try
                {
                    FinalizeResponse();
                }
                catch (System.Exception ex)
                {
                    if (error == null)
                    {
                        if (ex is ConnectionException)
                        {
                            error = (ConnectionException)ex;
                        }
                        else
                        {
                            error = new ConnectionException(801, ConnectionException.GetExceptionText(ex));
                        }
                    }
                }
            }

            if (error != null)
            {
                throw error;
            }
        }

        /// <summary>
        /// Each known option returns its current value when it is read, or stores the new value and
        /// returns "" when it is set. VerifyHeaders, PGPProviderType and ValidatePGPParams act on
        /// the PGP client, and unknown options go to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet option)
        {
            if (option.Is("TimeCFormat"))
            {
                if (option.IsValueRequest())
                {
                    return this.timeCFormat;
                }
                this.timeCFormat = option.AsString();
            }
            else if (option.Is("TimeCQualifier"))
            {
                if (option.IsValueRequest())
                {
                    return this.timeCQualifier;
                }
                this.timeCQualifier = option.AsString();
            }
            else if (option.Is("LogFilename"))
            {
                if (option.IsValueRequest())
                {
                    return GetLogFilename();
                }
                SetLogFilename(option.AsString());
            }
            else if (option.Is("ContentTypeInPayload"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)ayw, 589, 576);
                }
                ayw = option.AsBool();
            }
            else if (option.Is("VerifyHeaders"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.A.GetTextMode(), 474, 471);
                }
                this.A.SetTextMode(option.AsBool());
            }
            else if (option.Is("PGPProviderType"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.A.GetMode(), 945, 956);
                }
                this.A.SetMode(option.AsInt());
            }
            else if (option.Is("ValidatePGPParams"))
            {
                // Reading this option reports the result of ThrowPendingErrors(), while setting it
                // calls SetEnabled.
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.A.ThrowPendingErrors(), 589, 576);
                }
                this.A.SetEnabled(option.AsBool());
            }
            else
            {
                return base.ApplyConfigProperty(option);
            }
            return "";
        }

        internal sealed class RsaKeyHolder
        {
            internal RSAParameters RsaParameters;

            internal RsaKeyHolder()
            {
            }
        }


        /// <summary>
        /// Returns the Day of time, from 1 to 31. time is only read, and key1 and key2 do not
        /// affect the result.
        /// </summary>
        internal static int GetDayOfMonth(ref System.DateTime time, int key1, int key2)
        {
            return time.Day;
        }
    }
}
