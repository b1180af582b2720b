/*
 * Builds a GISB multipart/form-data POST that carries an EDI document, then checks the receipt the
 * server sends back. ExecuteTransmission drives the flow. PostDocument validates DataFrom, DataTo
 * and the data, loads the document from its stream or file when needed, and calls
 * BuildMultipartBody. BuildMultipartBody adds the form fields, has the PGP client sign and/or
 * encrypt the data in ApplyContentSecurity, and stores the result in MultipartBody. After DoPost,
 * the response headers and body become ReceiptPayload and ReceiptBytes, and ParseResponse verifies
 * a PGP-signed receipt and reads request-status and trans-id. The transfer event overrides log the
 * request and response when a log path is set and forward events to the owning component, while
 * ApplyConfigProperty exposes extra settings by name.
 */
using System;
using System.Collections;
namespace QuadeRix
{
    #region GisbSender

    /// <summary>
    /// 	<para>The GisbSender component is used to post EDI messages using the GISB protocol.</para>
    /// </summary>
    internal sealed class GisbSender : ISoapClientEngine, IFileNameResolver
    {

        #region Constants

        /// <summary>
        /// Default for ReceiptSecuritySelection. BuildMultipartBody sends it as the
        /// receipt-security-selection field only when the version is not 1.4 and ReceiptTo is
        /// non-empty.
        /// </summary>
        public const string SignedReceiptOptions = "signed-receipt-protocol=optional, pgp-signature; signed-receipt-micalg=optional, sha1, md5";
        /// <summary>
        /// Default for ReceiptReportType, which is sent as receipt-report-type together with
        /// receipt-disposition-to.
        /// </summary>
        public const string GisbAcknowledgementReceipt = "gisb-acknowledgement-receipt";
        #endregion

        #region Fields

        /// <summary>
        /// The EDI document to send. PostDocument and StreamDocumentData read its data, stream and
        /// label text, and its framework label sets the input-format field and may set the content
        /// type.
        /// </summary>
        public EdiSession Document;
        public string DataFrom;
        public string DataTo;
        /// <summary>
        /// Compared with "1.4" in several places. At 1.4 the version, receipt and
        /// receipt-security-selection fields are left out, and the first argument passed to
        /// SignMessage and EncryptMessage is false.
        /// </summary>
        public string Version;
        /// <summary>
        /// When non-empty it is sent as receipt-disposition-to. If ReceiptSecuritySelection is also
        /// non-empty, ParseResponse rejects a reply that is not multipart/signed.
        /// </summary>
        public string ReceiptTo;
        public string ReceiptReportType;
        public string ReceiptSecuritySelection;
        public string CertificateName;
        public string SignatureContentType;
        /// <summary>
        /// Holds the raw response body after DoPost. ParseResponse may strip leading header lines
        /// from it, replaces it with the verified content for signed receipts, and finally prefixes
        /// it with the MIME header text.
        /// </summary>
        public byte[] ReceiptBytes;
        public bool SignatureEnabled;
        public bool EncryptionEnabled;
        /// <summary>
        /// TransactionId and RequestStatus are both filled by ParseResponse from the trans-id and
        /// request-status attributes of the receipt text.
        /// </summary>
        public string TransactionId;
        public string RequestStatus;
        /// <summary>
        /// Log output is written only while Log.IsPathSet() is true, and PostDocument ties that to
        /// ResponseFileName being non-empty.
        /// </summary>
        protected internal LogFile Log;
        public string ResponseFileName;
        public string CustomHeaderPrefix;
        /// <summary>
        /// Response header text after DoPost. ParseResponse searches it for multipart/signed and
        /// may rewrite its Content-Type entry.
        /// </summary>
        public string ReceiptPayload;
        /// <summary>
        /// When true, OnFinished logs the whole response at once. When false, OnDataReceived logs
        /// body chunks as they arrive.
        /// </summary>
        private bool _extractResponse;
        /// <summary>
        /// Header names matched by index with the values in base.Config. FindHeaderIndex searches
        /// this list and ApplyRequestHeaders reads Config at the same index, so both lists must
        /// stay aligned.
        /// </summary>
        private ElementList _headerNames;
        public string ReceiptText;
        /// <summary>
        /// Gains one line for each ConnectionException caught in ExecuteTransmission. ResetState
        /// does not clear it.
        /// </summary>
        protected internal string ErrorLog;
        /// <summary>
        /// Set by the ContentType config key. When non-empty it overrides the content type that
        /// ApplyContentSecurity would otherwise choose.
        /// </summary>
        private string _contentType;
        private string _logFilename;
        /// <summary>
        /// When true and both SignatureEnabled and EncryptionEnabled are set, ApplyContentSecurity
        /// makes one EncryptMessage call with its second argument true instead of separate sign and
        /// encrypt calls.
        /// </summary>
        private bool _combineSignAndEncrypt;
        /// <summary>
        /// Receives the forwarded events. It stays null unless the constructor's parent is a
        /// ComponentBase, and while it is null the event overrides forward nothing.
        /// </summary>
        private ComponentBase _owner;
        /// <summary>
        /// Parallel name and value lists of pending form fields. They are null until
        /// BuildMultipartBody creates them, so AddFormField must not run before that.
        /// </summary>
        private ElementList _formParamNames;
        private ElementList _formParamValues;
        /// <summary>
        /// The finished multipart request body built by BuildMultipartBody, which
        /// ExecuteTransmission hands to DoPost.
        /// </summary>
        protected internal byte[] MultipartBody;
        /// <summary>
        /// Set by DontQuoteBoundary. It decides whether the boundary in the Content-Type header is
        /// quoted and is also passed to the PGP client and the MIME message.
        /// </summary>
        private bool _dontQuoteBoundary;
        /// <summary>
        /// Custom fields, each a DataValue whose lookup text is the field name and whose label text
        /// is the value. BuildMultipartBody appends them after the input-data part.
        /// </summary>
        private ElementList _headerList;
        /// <summary>
        /// Does the signing, encryption and receipt verification. Its payload and MIME header are
        /// set before each operation, and the output is read back through GetSigningCertificate and
        /// GetMimeHeader.
        /// </summary>
        private PgpClient _pgp;
        /// <summary>
        /// When true, ParseResponse looks for a Content-Type line at the start of the receipt body
        /// and moves it into ReceiptPayload.
        /// </summary>
        private bool _contentTypeInReceiptPayload;
        /// <summary>
        /// The three certificate fields are created on first access by their getters, so those
        /// getters never return null.
        /// </summary>
        private CertificateRecord _signingCert;
        private CertificateRecord _encryptionCert;
        private CertificateRecord _verifyCert;
        private string _subject = "";

        #endregion


        #region Constructors and Destructors

        public GisbSender(object parent, object container)
            : base(parent, container)
        {
            this.Document = new EdiSession();
            this.DataFrom = "";
            this.DataTo = "";
            // Default version. ResetState sets 1.4 instead, which changes which form fields are
            // sent and how the PGP calls are made.
            this.Version = "1.6";
            this.ReceiptTo = "";
            this.ReceiptReportType = GisbSender.GisbAcknowledgementReceipt;
            this.ReceiptSecuritySelection = GisbSender.SignedReceiptOptions;
            this.CertificateName = "";
            this.SignatureContentType = "";
            this.ReceiptBytes = SessionBase.emptyBytes;
            this.SignatureEnabled = false;
            this.EncryptionEnabled = false;
            this.TransactionId = "";
            this.RequestStatus = "";
            this.Log = new LogFile();
            this.ResponseFileName = "";
            this.CustomHeaderPrefix = "";
            this.ReceiptPayload = "";
            this._dontQuoteBoundary = false;
            base.AutoReconnect = false;
            base.IsDisposed = false;
            this._extractResponse = false;
            this._headerList = new ElementList();
            this._headerNames = new ElementList();
            base.Config = new ElementList();
            this.ReceiptText = "";
            this.ErrorLog = "";
            this._contentType = "";
            this._logFilename = "%Timestamp%-sent";
            this._contentTypeInReceiptPayload = false;
            this._combineSignAndEncrypt = false;
            base.Formatter = null;
            this._formParamNames = null;
            this._formParamValues = null;
            this.MultipartBody = null;
            // Created once here and kept across ResetState. The PGP-related config keys and
            // several setters change its settings.
            this._pgp = new PgpClient(parent, container);
            // Only a ComponentBase parent becomes the owner. Any other parent leaves _owner null,
            // and events are then not forwarded.
            if (parent is ComponentBase)
            {
                this._owner = (ComponentBase)parent;
            }
            this.hasListener = true;
            this.SetHttpVersion("1.1");
            this.SetUserAgent("EDI Integrator Component - www.component-vendor.example");
        }


        public void ResetState()
        {
            // Clears the base request state first, then restores the sender's own defaults below.
            base.ResetRequest();
            this.Document = new EdiSession();
            this.Document.ParseMimeType("X12");
            this.DataFrom = "";
            this.DataTo = "";
            // Unlike the constructor's 1.6, this sets 1.4. A later post therefore omits the
            // version, receipt and receipt-security-selection fields and takes the 1.4 path in
            // ApplyContentSecurity.
            this.Version = "1.4";
            this.ReceiptTo = "";
            this.ReceiptSecuritySelection = GisbSender.SignedReceiptOptions;
            this.ReceiptReportType = GisbSender.GisbAcknowledgementReceipt;
            this.CertificateName = "";
            // ReceiptBytes becomes a new empty array. RequestStatus, ErrorLog, ResponseFileName,
            // the content type and the PGP settings are not reset here.
            this.ReceiptBytes = new byte[0];
            this.SignatureContentType = "";
            this.ReceiptPayload = "";
            this.SignatureEnabled = false;
            this.EncryptionEnabled = false;
            this.TransactionId = "";
            this.ReceiptText = "";
            // Custom fields, header names and Config are all emptied, which keeps the name list
            // and Config aligned by index.
            ListClearer.ClearList<ArrayList>(this._headerList, '+', 'x');
            ListClearer.ClearList<ArrayList>(this._headerNames, 'ȃ', 'ɐ');
            base.Config.Clear();
        }


        /// <summary>
        /// For each known key, IsValueRequest() selects a read, which returns the current value as a string, or
        /// a write, which stores the value and returns "". Unknown keys go to the base class.
        /// Because of the final "as string" cast, a non-string result comes back as null.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet options)
        {
            object tmpObj;
            if (options.Is("DontQuoteBoundary"))
            {
                if (options.IsValueRequest())
                {
                    tmpObj = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this._dontQuoteBoundary, 110, 99);
                }
                else
                {
                    this._dontQuoteBoundary = options.AsBool();
                    // The flag is also passed to the PGP client, so the client's MIME output
                    // follows the same quoting choice as the multipart body.
                    this._pgp.SetQuoteBoundary(this._dontQuoteBoundary);
                    tmpObj = "";
                }

            }
            else if (options.Is("AllowBlankLineBeforeHeaders"))
            {
                if (options.IsValueRequest())
                {
                    tmpObj = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)base.AutoReconnect, 456, 453);
                }
                else
                {
                    // This key is stored in base.AutoReconnect and is also handed to the PGP
                    // client's BoolToString.
                    base.AutoReconnect = options.AsBool();
                    this._pgp.BoolToString(base.AutoReconnect);
                    tmpObj = "";
                }

            }
            else if (options.Is("DontFoldHeaders"))
            {
                if (options.IsValueRequest())
                {
                    tmpObj = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)base.IsDisposed, 990, 979);
                }
                else
                {
                    // Stored in base.IsDisposed, which BuildMultipartBody passes to
                    // SetPrintEnabled on the MIME message.
                    base.IsDisposed = options.AsBool();
                    tmpObj = "";
                }

            }
            else if (options.Is("ExtractResponse"))
            {
                if (options.IsValueRequest())
                {
                    tmpObj = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this._extractResponse, 997, 1000);
                }
                else
                {
                    // Chooses whether the response is logged whole in OnFinished or chunk by chunk
                    // in OnDataReceived.
                    this._extractResponse = options.AsBool();
                    tmpObj = "";
                }

            }
            else if (options.Is("ContentType"))
            {
                if (options.IsValueRequest())
                {
                    tmpObj = this._contentType;
                }
                else
                {
                    // Read with AsRawText rather than AsString. An empty value brings back the
                    // automatic type choice in ApplyContentSecurity.
                    this._contentType = options.AsRawText();
                    tmpObj = "";
                }

            }
            else if (options.Is("EncryptHeaders"))
            {
                if (options.IsValueRequest())
                {
                    // EncryptHeaders reads and writes the PGP client's armor setting, and the
                    // sender keeps no copy of its own.
                    tmpObj = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this._pgp.GetArmor(), 888, 885);
                }
                else
                {
                    this._pgp.SetArmor(options.AsBool());
                    tmpObj = "";
                }

            }
            else if (options.Is("AuthScheme"))
            {
                if (options.IsValueRequest())
                {
                    tmpObj = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.GetRequestAuthScheme(), 875, 870);
                }
                else
                {
                    // The scheme is passed on as an integer parsed by AsInt.
                    this.SetRequestAuthScheme(options.AsInt());
                    tmpObj = "";
                }

            }
            else if (options.Is("Password"))
            {
                if (options.IsValueRequest())
                {
                    tmpObj = this.GetRequestPassword();
                }
                else
                {
                    this.SetRequestPassword(options.AsString());
                    tmpObj = "";
                }

            }
            else if (options.Is("User"))
            {
                if (options.IsValueRequest())
                {
                    tmpObj = this.GetRequestUser();
                }
                else
                {
                    this.SetRequestUser(options.AsString());
                    tmpObj = "";
                }

            }
            else if (options.Is("LogFilename"))
            {
                if (options.IsValueRequest())
                {
                    tmpObj = this.GetLogFilename();
                }
                else
                {
                    this.SetLogFilename(options.AsString());
                    tmpObj = "";
                }

            }
            else if (options.Is("ContentTypeInReceiptPayload"))
            {
                if (options.IsValueRequest())
                {
                    tmpObj = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this._contentTypeInReceiptPayload, 248, 245);
                }
                else
                {
                    this._contentTypeInReceiptPayload = options.AsBool();
                    tmpObj = "";
                }

            }
            else if (options.Is("SignHeaders"))
            {
                if (options.IsValueRequest())
                {
                    tmpObj = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this._pgp.GetSignHeaders(), 457, 452);
                }
                else
                {
                    this._pgp.SetSignHeaders(options.AsBool());
                    tmpObj = "";
                }

            }
            else if (options.Is("VerifyHeaders"))
            {
                if (options.IsValueRequest())
                {
                    // VerifyHeaders is mapped to the PGP client's text mode.
                    tmpObj = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this._pgp.GetTextMode(), 540, 529);
                }
                else
                {
                    this._pgp.SetTextMode(options.AsBool());
                    tmpObj = "";
                }

            }
            else if (options.Is("PGPProviderType"))
            {
                if (options.IsValueRequest())
                {
                    tmpObj = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this._pgp.GetMode(), 805, 808);
                }
                else
                {
                    // PGPProviderType sets the PGP client mode from an integer.
                    this._pgp.SetMode(options.AsInt());
                    tmpObj = "";
                }

            }
            else if (options.Is("PGPCombineSignAndEncrypt"))
            {
                if (options.IsValueRequest())
                {
                    tmpObj = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this._combineSignAndEncrypt, 565, 568);
                }
                else
                {
                    // Takes effect only when signing and encryption are both enabled at post time.
                    this._combineSignAndEncrypt = options.AsBool();
                    tmpObj = "";
                }

            }
            else if (options.Is("ValidatePGPParams"))
            {
                if (options.IsValueRequest())
                {
                    // Reading this key calls ThrowPendingErrors on the PGP client and returns its
                    // result as text. Writing it sets the client's enabled flag.
                    tmpObj = string.Concat((object)"", (object)this._pgp.ThrowPendingErrors());
                }
                else
                {
                    this._pgp.SetEnabled(options.AsBool());
                    tmpObj = "";
                }

            }
            else
            {
                // Unknown keys go to the base class, and its result also passes through the final
                // cast.
                tmpObj = base.ApplyConfigProperty(options);
            }
            return tmpObj as string;
        }


        #endregion

        #region Public Properties

        /// <summary>
        /// 	<para>The From identifier of the message originator.</para>
        /// </summary>
        public string GetDataFrom()
        {
            return this.DataFrom;
        }

        /// <summary>
        /// 	<para>The From identifier of the message originator.</para>
        /// </summary>
        public void SetDataFrom(string value)
        {
            this.DataFrom = value;
        }

        /// <summary>
        /// 	<para>The To identifier of the message recipient.</para>
        /// </summary>
        public string GetDataTo()
        {
            return this.DataTo;
        }

        /// <summary>
        /// 	<para>The To identifier of the message recipient.</para>
        /// </summary>
        public void SetDataTo(string value)
        {
            this.DataTo = value;
        }

        public string GetPayload()
        {
            // Returns the PGP client's provider path. The as cast gives null when that value is
            // not a string.
            return this._pgp.GetProviderPath() as string;
        }

        public void SetSigningKey(string value)
        {
            // Forwards the value to the PGP client's LoadProvider.
            this._pgp.LoadProvider(value);
        }

        public void SetPassphrase(string value)
        {
            // Forwards the value to SetProviderTypeName on the PGP client.
            this._pgp.SetProviderTypeName(value);
        }

        /// <summary>
        /// 	<para>The EDI version that this message adheres to.</para>
        /// </summary>
        public string GetVersion()
        {
            return this.Version;
        }

        /// <summary>
        /// 	<para>The EDI version that this message adheres to.</para>
        /// </summary>
        public void SetVersion(string value)
        {
            this.Version = value;
        }

        /// <summary>
        /// 	<para>The EDI document to post.</para>
        /// </summary>
        public EdiSession GetDocument()
        {
            return this.Document;
        }

        /// <summary>
        /// 	<para>The EDI document to post.</para>
        /// </summary>
        public void SetDocument(EdiSession value)
        {
            this.Document = value;
        }

        public void AppendDocumentData(byte[] value, int offset, int size)
        {
            // Copies size bytes starting at offset into a new array before handing them to
            // Document.SetData, so later changes to the caller's array do not reach the document.
            // Example: offset 2 and size 3 copy indexes 2, 3 and 4.
            byte[] tmpValue = new byte[size];
            UtilityHelpers.CopyArray(value, offset, tmpValue, 0, size);
            this.Document.SetData(tmpValue);
        }

        /// <summary>
        /// 	<para>Determines if the message will be encrypted before it is posted.</para>
        /// </summary>
        public bool IsEncryptionEnabled()
        {
            return this.EncryptionEnabled;
        }

        /// <summary>
        /// 	<para>Determines if the message will be encrypted before it is posted.</para>
        /// </summary>
        public void SetEncryptionEnabled(bool value)
        {
            this.EncryptionEnabled = value;
        }

        /// <summary>
        /// 	<para>Determines if the message will be digitally signed before it is posted.</para>
        /// </summary>
        public bool GetSignatureEnabled()
        {
            return this.SignatureEnabled;
        }

        /// <summary>
        /// 	<para>Determines if the message will be digitally signed before it is posted.</para>
        /// </summary>
        public void SetSignatureEnabled(bool value)
        {
            this.SignatureEnabled = value;
        }

        public string GetLogText()
        {
            // Returns the log's path, not its contents.
            return this.Log.GetPath();
        }

        public string GetResponseFileName()
        {
            return this.ResponseFileName;
        }

        public void SetResponseFileName(string value)
        {
            this.ResponseFileName = value;
        }

        public void SetCustomHeaderPrefix(string value)
        {
            this.CustomHeaderPrefix = value;
        }

        public string GetCertificateName()
        {
            return this.CertificateName;
        }

        public void SetCertificateName(string value)
        {
            this.CertificateName = value;
        }

        public string GetReceiptSecuritySelection()
        {
            return this.ReceiptSecuritySelection;
        }

        public void SetReceiptSecuritySelection(string value)
        {
            this.ReceiptSecuritySelection = value;
        }

        public string GetReceiptTo()
        {
            return this.ReceiptTo;
        }

        public void SetReceiptTo(string value)
        {
            this.ReceiptTo = value;
        }

        public string GetReceiptReportType()
        {
            return this.ReceiptReportType;
        }

        public void SetReceiptReportType(string value)
        {
            this.ReceiptReportType = value;
        }

        /// <summary>
        /// 	<para>The TransactionID assigned by the receiver of the message.</para>
        /// </summary>
        public string GetTransactionId()
        {
            return this.TransactionId;
        }

        public string GetSignatureContentType()
        {
            return this.SignatureContentType;
        }

        public byte[] GetReceiptBytes()
        {
            return this.ReceiptBytes;
        }

        public string GetReceiptPayload()
        {
            return this.ReceiptPayload;
        }

        /// <summary>
        /// 	<para>The request status reported by the receiver of the message.</para>
        /// </summary>
        public string GetRequestStatus()
        {
            return this.RequestStatus;
        }

        public string GetReceiptText()
        {
            return this.ReceiptText;
        }

        public void SetReceiptText(string value)
        {
            this.ReceiptText = value;
        }

        public ElementList GetHeaderList()
        {
            return this._headerList;
        }

        public void SetHeaderList(ElementList value)
        {
            this._headerList = value;
        }

        public string GetLogFilename()
        {
            return this._logFilename;
        }

        public void SetLogFilename(string value)
        {
            this._logFilename = value;
        }

        public int GetHashAlgorithm()
        {
            // The hash algorithm getter and setter are backed by the PGP client's log level value.
            return this._pgp.GetLogLevel();
        }

        public void SetHashAlgorithm(int value)
        {
            this._pgp.SetLogLevel(value);
        }

        // The certificates, subject, user agent and cookies under the names the EdiClient wrapper calls.
        public CertificateRecord GetSigningCert()
        {
            return this._signingCert ?? (this._signingCert = new CertificateRecord());
        }

        public void SetSigningCert(CertificateRecord value)
        {
            this._signingCert = value;
        }

        public CertificateRecord GetEncryptionCert()
        {
            return this._encryptionCert ?? (this._encryptionCert = new CertificateRecord());
        }

        public void SetEncryptionCert(CertificateRecord value)
        {
            this._encryptionCert = value;
        }

        public CertificateRecord GetVerifyCert()
        {
            return this._verifyCert ?? (this._verifyCert = new CertificateRecord());
        }

        public string GetSubject()
        {
            return this._subject;
        }

        public void SetSubject(string value)
        {
            // A null value is stored as the empty string.
            this._subject = EncodingHelper.NullToEmptyString(value);
        }

        public string GetAgentName()
        {
            return this.GetUserAgent();
        }

        public void SetAgentName(string value)
        {
            this.SetUserAgent(value);
        }

        public ArrayList GetCookies()
        {
            // Returns the base request's cookie list.
            return this.GetRequestCookies();
        }

        /// <summary>
        /// Posts the document read from the given stream, keeping the document's standard and file name.
        /// </summary>
        public void PostStream(StreamWrapper stream)
        {
            // Emptying the data makes PostDocument read the given stream through
            // StreamDocumentData instead of posting the old bytes.
            this.Document.SetData(new byte[0]);
            this.Document.SetDocument(stream);
            this.ExecuteTransmission();
        }


        #endregion

        #region Public Methods and Protocol Event Handlers

        public void AddHeaderField(string name, string value)
        {
            // Headers added here go to the PGP client as provider parameters, not into _headerList
            // or _headerNames.
            this._pgp.SetProviderParameter(name, value);
        }


        public override void OnError(int code, string description)
        {
            // Each event override forwards to the owner only when one exists, and otherwise
            // ignores the event.
            if (this._owner != null)
            {
                this._owner.Of(code, description);
            }
        }


        public override void OnClosed(int code, string description)
        {
            if (this._owner != null)
            {
                this._owner.OV(code, description);
            }
        }


        public override void OnResult(int code, string description)
        {
            if (this._owner != null)
            {
                this._owner.OZ(code, description);
            }
        }


        public override void OnHeader(string headerName, string headerValue)
        {
            if (this._owner != null)
            {
                this._owner.Yi(headerName, headerValue);
            }
        }


        public override void OnMessage(string message)
        {
            if (this._owner != null)
            {
                this._owner.uN(message);
            }
        }


        public override void OnReceive(byte[] data, string first, string second, string third, bool[] flags)
        {
            if (this._owner != null)
            {
                ((IClientSession)this._owner).J(data, first, second, third, flags);
            }
        }


        public override void OnTransferStart(int direction)
        {
            // The base handler runs first, and logging follows.
            base.OnTransferStart(direction);
            if (this.Log.IsPathSet())
            {
                // Direction 0 is the outgoing request. The marker and the sent headers open the
                // request section, which OnFinished closes.
                if (direction == 0)
                {
                    // Log write failures are swallowed so that they cannot abort the transfer.
                    try
                    {
                        this.Log.WriteText(".log", "---BEGIN REQUEST---\r\n");
                        this.Log.WriteBytes(".log", SentHeaders);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }


        public override void OnFinished(int direction)
        {
            if (this.Log.IsPathSet())
            {
                try
                {
                    // For direction 0 the request section is closed and the response section
                    // opened. ExecuteTransmission later writes the END RESPONSE marker.
                    if (direction == 0)
                    {
                        this.Log.WriteText(".log", "\r\n---END REQUEST---\r\n---BEGIN RESPONSE---\r\n");
                    }
                    else if (this._extractResponse)
                    {
                        // With ExtractResponse on, the status line, headers and body are written
                        // here in one piece. With it off the body was already logged in
                        // OnDataReceived, so nothing is written here.
                        this.Log.WriteText(".log", this.GetStatusLine());
                        this.Log.WriteText(".log", SessionBase.NewLine);
                        this.Log.WriteText(".log", this.GetResponseHeaderText());
                        this.Log.WriteText(".log", SessionBase.NewLine);
                        this.Log.WriteBytes(".log", this.GetReceivedBytes());
                    }
                }
                catch (Exception)
                {
                }
            }
        }


        public override void OnTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
        {
            if (this._owner != null)
            {
                this._owner.uJ(direction, bytesTransferred, percentDone, text);
            }
        }


        /// <summary>
        /// The formatter gets the extra bytes from GetLineEnd() after the last chunk. The log gets the same
        /// bytes when ExtractResponse is off.
        /// </summary>
        public override void OnDataReceived(byte[] payload, bool isComplete)
        {
            if (base.Formatter != null)
            {
                base.Formatter.Append(payload);
                if (isComplete)
                {
                    base.Formatter.Append(this.GetLineEnd());
                }
            }
            // Skipped when ExtractResponse is on, because OnFinished logs the whole body then and
            // it would otherwise be written twice.
            if (!this._extractResponse)
            {
                if (this.Log.IsPathSet())
                {
                    try
                    {
                        this.Log.WriteBytes(".log", payload);
                        if (isComplete)
                        {
                            this.Log.WriteBytes(".log", this.GetLineEnd());
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // The base class still receives every chunk after it is logged.
            base.OnDataReceived(payload, isComplete);
        }


        public override void OnBlockReceived(int direction, byte[] payload)
        {
            // Every block is logged regardless of ExtractResponse, then passed to the base class.
            if (this.Log.IsPathSet())
            {
                try
                {
                    this.Log.WriteBytes(".log", payload);
                }
                catch (Exception)
                {
                }
            }
            base.OnBlockReceived(direction, payload);
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the index of the named header, or -1 when it is not present.
        /// </summary>
        public int FindHeaderIndex(string name)
        {
            // Case-insensitive linear scan where the first match wins, so with duplicate names the
            // later entries are never found. Example: names [Accept, from] with input "From"
            // return 1.
            int i = 0;
            for (; i < this._headerNames.GetCount(); i++)
            {
                if (EncodingHelper.EqualsIgnoreCaseText(name, (string)this._headerNames.GetAt(i)))
                {
                    return i;
                }
            }
            return -1;
        }


        /// <summary>
        /// Passes the values of some known headers on to the request.
        /// </summary>
        private void ApplyRequestHeaders()
        {
            int requestHeaderIndex;
            // Each of the four headers is looked up by name and its value taken from base.Config
            // at the same index. A header that is absent leaves the request setting unchanged.
            if ((-1) != (requestHeaderIndex = this.FindHeaderIndex("Accept")))
            {
                this.SetRequestAccept((string)base.Config.GetAt(requestHeaderIndex));
            }
            if ((-1) != (requestHeaderIndex = this.FindHeaderIndex("From")))
            {
                this.SetFrom((string)base.Config.GetAt(requestHeaderIndex));
            }
            if ((-1) != (requestHeaderIndex = this.FindHeaderIndex("Referer")))
            {
                this.SetRequestReferer((string)base.Config.GetAt(requestHeaderIndex));
            }
            if ((-1) != (requestHeaderIndex = this.FindHeaderIndex("Pragma")))
            {
                this.SetPragma((string)base.Config.GetAt(requestHeaderIndex));
            }
        }


        /// <summary>
        /// Writes the transaction id when the TransactionId field is asked for.
        /// </summary>
        public bool WriteTransactionId(TextBuffer3 buffer, string header)
        {
            // Matching is case-insensitive. For any other header nothing is appended and false is
            // returned.
            if (EncodingHelper.EqualsIgnoreCaseText(header, "TransactionId"))
            {
                buffer.AppendString(this.TransactionId);
            }
            else
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Logs the details of the outgoing transmission.
        /// </summary>
        private void LogTransmission()
        {
            // The destination line is written only when GetTargetUrl() is non-empty.
            if (!TextHelper2.Contains2<string, string>(this.GetTargetUrl(), "", 679, 656))
            {
                this.Log.WriteText(".log", TransferPump.FormatMessage<string, string, string>("OUTGOING TRANSMISSION TO ", this.GetTargetUrl(), SessionBase.NewLine, 'ȫ', 'Ƞ'));
            }
            // Originator, recipient and the sign and encrypt flags are always logged, even when
            // they are empty.
            this.Log.WriteText(".log", TransferPump.FormatMessage<string, string, string>("Originator: ", this.GetDataFrom(), SessionBase.NewLine, 'ɹ', 'ɲ'));
            this.Log.WriteText(".log", TransferPump.FormatMessage<string, string, string>("Recipient: ", this.GetDataTo(), SessionBase.NewLine, '\u001B', '\u0010'));
            this.Log.WriteText(".log", TransferPump.FormatMessage<string, string, string>("Signature: ", this.SignatureEnabled ? "on" : "off", SessionBase.NewLine, 'ɯ', 'ɤ'));
            this.Log.WriteText(".log", TransferPump.FormatMessage<string, string, string>("Encryption: ", this.EncryptionEnabled ? "on" : "off", SessionBase.NewLine, 'ǝ', 'ǖ'));
            // The receipt line is written only when ReceiptTo is non-empty.
            if (!TextHelper2.Contains2<string, string>(this.ReceiptTo, "", 625, 582))
            {
                this.Log.WriteText(".log", PathAndCryptoSupport.Concat2<string, string>("Receipt Requested to ", this.ReceiptTo, 696, 671));
            }
            this.Log.WriteText(".log", "\r\n---BEGIN EDI DATA---\r\n");
            byte[] tmpData = this.Document.GetData();
            // Data up to 1,000,000 bytes is logged whole.
            if (tmpData.Length <= 1000000)
            {
                this.Log.WriteBytes(".log", tmpData);
            }
            else
            {
                // Larger data is cut to its first 10,000 bytes. Example: a 2,500,000-byte document
                // logs 10,000 bytes followed by the note giving both lengths.
                byte[] tmpDataFile = new byte[10000];
                UtilityHelpers.CopyArray(tmpData, 0, tmpDataFile, 0, tmpDataFile.Length);
                this.Log.WriteBytes(".log", tmpDataFile);
                this.Log.WriteText(".log", "\r\n\r\nEDI data truncated at " + tmpDataFile.Length + " bytes. Full length was " + tmpData.Length + " bytes.");
            }
            this.Log.WriteText(".log", "\r\n---END EDI DATA---\r\n\r\n");
        }


        private void LogSuccess()
        {
            this.Log.WriteText(".log", "\r\nTransmission was successful.\r\n");
        }


        /// <summary>
        /// Reads the EDI document from its stream or file into memory.
        /// </summary>
        public void StreamDocumentData()
        {
            try
            {
                // Reads in 4096-byte chunks until Read returns 0 or less. Example: a 10,000-byte
                // file gives reads of 4096, 4096 and 1808 before the final 0.
                ByteBuffer5 tmpBuffer = new ByteBuffer5();
                byte[] readBuffer = new byte[4096];
                int readCount = 0;
                // A stream set on the document is used first. Otherwise the document's label text
                // is opened with FileReadStream.
                StreamWrapper input = (StreamWrapper)this.Document.GetDocument();
                if (input == null)
                {
                    input = new FileReadStream(this.Document.GetDotNetLabelText());
                }
                while (0 < (readCount = input.Read(readBuffer)))
                {
                    tmpBuffer.AppendRange(readBuffer, 0, readCount);
                }
                this.Document.SetData(tmpBuffer.ToArray());
                // Flush is called when the stream was opened here from the file, or when
                // closeStreamAfterTransfer is set. A caller's stream is otherwise left alone.
                if (!(this.Document.GetDocument() != null && !this.closeStreamAfterTransfer))
                {
                    input.Flush();
                }
            }
            catch (System.IO.IOException eX)
            {
                // I/O failures are rethrown as ConnectionException code 751. This runs inside
                // PostDocument, outside the try in ExecuteTransmission, so the failure is not
                // added to ErrorLog.
                throw new ConnectionException(751, ConnectionException.GetExceptionText(eX));
            }
        }


        /// <summary>
        /// Adds a name and value to the form parameters.
        /// </summary>
        private void AddFormField(string name, string value)
        {
            // The name and value go to parallel lists at the same index, and both lists must
            // already exist.
            SessionHandler.AddToList<ArrayList, object>(this._formParamNames, name, 944, 981);
            this._formParamValues.Add((object)value);
        }


        /// <summary>
        /// Sets the content type of the EDI data and signs or encrypts it as requested.
        /// </summary>
        private void ApplyContentSecurity()
        {
            // Content type order: the ContentType setting if non-empty, then application/edi-x12
            // when the framework label matches X12, and otherwise application/octet-stream.
            string contentType = "application/octet-stream";
            if (EncodeStream.GetLength<string>(this._contentType, 801, 790) > 0)
            {
                contentType = this._contentType;
            }
            else if (TextHelper2.Contains2<string, string>(this.Document.GetFrameworkLabel(), "X12", 111, 88))
            {
                contentType = "application/edi-x12";
            }
            // The PGP client receives the raw data and a Content-Type header line.
            // BuildMultipartBody reads the processed result back with GetSigningCertificate and
            // GetMimeHeader.
            this._pgp.SetPayload(this.Document.GetData());
            this._pgp.SetMimeHeader(TransferPump.FormatMessage<string, string, string>("Content-Type: ", contentType, SessionBase.NewLine, 'ȧ', 'Ȭ'));
            // With both flags and PGPCombineSignAndEncrypt set, one combined call is made.
            // Otherwise signing is requested before encryption, and each step runs only if its own
            // flag is set.
            if (this.SignatureEnabled && this.EncryptionEnabled && this._combineSignAndEncrypt)
            {
                // In all three PGP calls the first argument is false only when the version is 1.4.
                this._pgp.EncryptMessage(!TextHelper2.Contains2<string, string>(this.Version, "1.4", 646, 689), true);
            }
            else
            {
                if (this.SignatureEnabled)
                {
                    this._pgp.SignMessage(!TextHelper2.Contains2<string, string>(this.Version, "1.4", 941, 922));
                }
                if (this.EncryptionEnabled)
                {
                    this._pgp.EncryptMessage(!this.Version.Equals("1.4"), false);
                }
            }
        }


        /// <summary>
        /// Composes the multipart form data which will be sent.
        /// </summary>
        private void BuildMultipartBody()
        {
            int i;
            int count;

            // The encode flag, boundary quoting and the IsDisposed value are set on the MIME
            // writer before any part is added.
            MimeMessage multiPartForm = new MimeMessage(null, new object());
            multiPartForm.SetEncodeFlag(false);
            multiPartForm.SetDontQuoteBoundary(this._dontQuoteBoundary);
            multiPartForm.SetPrintEnabled(base.IsDisposed);
            // Fresh lists are created on each call. Fields are emitted in two batches: before the
            // input-data part and after it.
            this._formParamNames = new ElementList();
            this._formParamValues = new ElementList();
            this.AddFormField("from", this.DataFrom);
            this.AddFormField("to", this.DataTo);
            // At version 1.4 no version field is sent.
            if (!TextHelper2.Contains2<string, string>(this.Version, "1.4", 32, 23))
            {
                this.AddFormField("version", this.Version);
            }
            // The receipt fields are sent only for versions other than 1.4 with a non-empty
            // ReceiptTo, and the two always go in together.
            if (!TextHelper2.Contains2<string, string>(this.Version, "1.4", 19, 36))
            {
                if (!TextHelper2.Contains2<string, string>(this.ReceiptTo, "", 987, 1004))
                {
                    this.AddFormField("receipt-disposition-to", this.ReceiptTo);
                    this.AddFormField("receipt-report-type", this.ReceiptReportType);
                }
            }
            // input-format carries the document's framework label.
            this.AddFormField("input-format", this.Document.GetFrameworkLabel());
            count = this._formParamNames.GetCount();
            // Each field becomes its own part, with a form-data Content-Disposition line and the
            // value encoded by EncodeDefault. Example: the field from with value "SENDER" gives a
            // part headed name="from".
            for (i = 0; i < count; i++)
            {
                string tmpDispLine = TransferPump.FormatMessage<string, string, string>("Content-Disposition: form-data; name=\"", (string)this._formParamNames.GetItem(i), "\"\r\n", 'ô', 'ÿ');
                byte[] tmpParamBytes = EncodingHelper.EncodeDefault((string)this._formParamValues.GetItem(i));
                MimeEntity tmpParamField = new MimeEntity(tmpDispLine, 0, tmpParamBytes);
                multiPartForm.GetParts().AddItem(tmpParamField);
            }
            // Clearing the lists lets the second loop emit only the fields added after the data
            // part.
            ListClearer.ClearList<ArrayList>(this._formParamNames, 'ʾ', '˭');
            ListClearer.ClearList<ArrayList>(this._formParamValues, 'Q', '\u0002');
            // This must run before the data part is built, because that part's header and body
            // come from the PGP client state set here.
            this.ApplyContentSecurity();
            string dataFileName = this.Document.GetLookupText();
            // The data part's filename is the document's lookup text, or edi.dat when that is
            // empty. The PGP MIME header follows the disposition line.
            string tmpDispLine1 = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("Content-Disposition: form-data; name=\"input-data\"; filename=\"", EncodeStream.GetLength<string>(dataFileName, 153, 174) > 0 ? dataFileName : "edi.dat", "\"\r\n", this._pgp.GetMimeHeader(), '\'', 3);
            byte[] tmpData = this._pgp.GetSigningCertificate();
            MimeEntity tmpEDIDataField = new MimeEntity(tmpDispLine1, 0, tmpData);
            multiPartForm.GetParts().AddItem(tmpEDIDataField);
            // receipt-security-selection is sent only when the version is not 1.4, ReceiptTo is
            // non-empty and the selection is non-empty.
            if (!(TextHelper2.Contains2<string, string>(this.Version, "1.4", 703, 648) || TextHelper2.Contains2<string, string>(this.ReceiptTo, "", 473, 494) || !(EncodeStream.GetLength<string>(this.ReceiptSecuritySelection, 439, 384) > 0)))
            {
                this.AddFormField("receipt-security-selection", this.ReceiptSecuritySelection);
            }
            // Custom fields from _headerList follow, in list order.
            for (i = 0; i < this._headerList.GetCount(); i++)
            {
                DataValue tmpParam = (DataValue)this._headerList.GetAt(i);
                this.AddFormField(tmpParam.GetLookupText(), tmpParam.GetDotNetLabelText());
            }
            count = this._formParamNames.GetCount();
            for (i = 0; i < count; i++)
            {
                string tmpDispLine3 = TransferPump.FormatMessage<string, string, string>("Content-Disposition: form-data; name=\"", (string)this._formParamNames.GetItem(i), "\"\r\n", 'M', 'F');
                byte[] tmpParamBytes2 = EncodingHelper.EncodeDefault((string)this._formParamValues.GetItem(i));
                MimeEntity tmpParamField2 = new MimeEntity(tmpDispLine3, 0, tmpParamBytes2);
                multiPartForm.GetParts().AddItem(tmpParamField2);
            }
            // WriteToStream is called before the body and boundary are read back.
            multiPartForm.WriteToStream();
            this.MultipartBody = multiPartForm.GetBody();
            // The boundary value goes after boundary=, left bare when DontQuoteBoundary is set and
            // in quotes otherwise.
            if (this._dontQuoteBoundary)
            {
                this.SetExtraHeaders("Content-Type: multipart/form-data; boundary=" + multiPartForm.GetContentType());
            }
            else
            {
                this.SetExtraHeaders("Content-Type: multipart/form-data; boundary=\"" + multiPartForm.GetContentType() + "\"");
            }
        }


        public void PostDocument()
        {
            // A non-empty ResponseFileName turns logging on for this post. An empty one clears the
            // log path, which turns off every logged section.
            if (!TextHelper2.Contains2<string, string>(this.ResponseFileName, "", 601, 622))
            {
                this.Log.OpenLogFile(this);
            }
            else
            {
                this.Log.ClearPath();
            }
            // Both identifiers must be set, and these checks run before any data is read.
            if (TextHelper2.Contains2<string, string>(this.DataFrom, "", 445, 394))
            {
                throw new ConnectionException(651, "You must set DataFrom before posting.");
            }
            if (TextHelper2.Contains2<string, string>(this.DataTo, "", 116, 67))
            {
                throw new ConnectionException(651, "You must set DataTo before posting.");
            }
            // Data is read only when no bytes are held yet and either a stream or a non-empty
            // label text is present. Example: empty data, no stream and label text "out.edi" reads
            // that file, while empty data with neither present leaves the data empty and the next
            // check throws.
            if (!(this.Document.GetData().Length != 0 || this.Document.GetDocument() == null && TextHelper2.Contains2<string, string>(this.Document.GetDotNetLabelText(), "", 231, 208)))
            {
                this.StreamDocumentData();
            }
            if (this.Document.GetData().Length == 0)
            {
                throw new ConnectionException(651, "You must set GISBData before posting.");
            }
            // The post data is cleared and the start offset reset before the new body is built.
            // ExecuteTransmission supplies MultipartBody afterwards.
            this.SetRequestPostData(null);
            this.SetStartOffset(0L);
            this.ApplyRequestHeaders();
            this.BuildMultipartBody();
            // The summary is logged before DoPost, so it comes ahead of the request section that
            // OnTransferStart writes.
            if (this.Log.IsPathSet())
            {
                this.LogTransmission();
            }
        }


        /// <summary>
        /// Returns the value of the named attribute in the given text.
        /// </summary>
        private string GetAttribute(string text, string attribName)
        {
            // Positions found in loweredText are applied to the original text, so the two must
            // line up character for character.
            string loweredText = TransferEventsBase.SubstringAt<string>(text, 'Ȟ', 517);
            int attribStart = ConnectionHandlerBase2.IndexOf2<string, string>(loweredText, PathAndCryptoSupport.Concat2<string, string>(TransferEventsBase.SubstringAt<string>(attribName, 'Ǡ', 507), "=", 743, 704), 247, 159);
            int attribEnd;
            // A missing attribute or a missing '*' after it both give "".
            if ((-1) != attribStart)
            {
                // The value ends at the next '*', searched from the attribute's start.
                attribEnd = EventSinkBase6.FindIndexOf<string, string>(loweredText, "*", attribStart, 872, '̐');
                if ((-1) != attribEnd)
                {
                    // The value starts right after the name and '='. Example: in "trans-id=42*",
                    // attribStart is 0 and the name length is 8, so the slice runs from 9 to the
                    // '*' at 11.
                    return EncodingHelper.Substring(text, attribStart + 1 + attribName.ToLower().Length, attribEnd);
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }


        /// <summary>
        /// Verifies the receipt returned by the server and reads its status.
        /// </summary>
        public void ParseResponse()
        {
            // The receipt body may begin with header lines. The first Content-Type line found is
            // merged into ReceiptPayload and removed from the body, together with any lines before
            // it.
            if (this._contentTypeInReceiptPayload)
            {
                ByteBuffer5 receiptBuffer = new ByteBuffer5(this.ReceiptBytes);
                int lineEnd = receiptBuffer.FindInContent(SessionBase.crLfBytesFull);
                // The scan stops at an empty line (a CRLF at offset 0) or when the search returns
                // no positive offset. If no Content-Type line is seen, ReceiptBytes and
                // ReceiptPayload stay unchanged.
                while (lineEnd > 0)
                {
                    string headerLine = receiptBuffer.GetText(0, lineEnd);
                    string headerName = MessageParser2.ExtractName(headerLine);
                    headerName = TransferEventsBase.SubstringAt<string>(headerName, 'ç', 252);
                    if (TextHelper2.Contains2<string, string>(headerName, "content-type", 204, 251))
                    {
                        string headerValue = MessageParser2.NormalizeLines(MessageParser2.ExtractValue(headerLine));
                        ElementList headers = new ElementList();
                        // The existing headers are parsed from ReceiptPayload. An existing
                        // Content-Type entry takes the new value, otherwise a new entry is added,
                        // and the list is joined back.
                        MessageParser2.ParseLines(headers, this.ReceiptPayload);
                        TextAccumulator2 contentTypeEntry = MessageParser2.FindEntry(headers, "content-type") as TextAccumulator2;
                        if (contentTypeEntry != null)
                        {
                            contentTypeEntry.SetBuffer(headerValue);
                        }
                        else
                        {
                            SessionHandler.AddToList<ArrayList, object>(headers, new TextAccumulator2(headerName, headerValue), 506, 415);
                        }
                        this.ReceiptPayload = MessageParser2.JoinHeaders(headers);
                        // The body now starts after the Content-Type line's CRLF.
                        this.ReceiptBytes = receiptBuffer.GetFrom(lineEnd + SessionBase.crLfBytesFull.Length);
                        break;
                    }
                    // Moves past the current line and searches again.
                    receiptBuffer = new ByteBuffer5(receiptBuffer.GetFrom(lineEnd + SessionBase.crLfBytesFull.Length));
                    lineEnd = receiptBuffer.FindInContent(SessionBase.crLfBytesFull);
                }
            }
            string mimeHeader = this.ReceiptPayload;
            string loweredPayload = TransferEventsBase.SubstringAt<string>(this.ReceiptPayload, 'Ŝ', 327);
            // A multipart/signed receipt must use PGP. Any other protocol fails with code 733
            // before verification.
            if (ConnectionHandlerBase2.IndexOf2<string, string>(loweredPayload, "multipart/signed", 541, 629) != -1)
            {
                if (ConnectionHandlerBase2.IndexOf2<string, string>(loweredPayload, "pgp-signature", 877, 773) == -1)
                {
                    throw new ConnectionException(733, "The receipt was signed with a protocol other than PGP.");
                }
                this.SignatureContentType = "application/pgp-signature";
                // Verification uses the receipt body and headers. On success, the verified content
                // and its MIME header replace the body and header for the steps below.
                this._pgp.SetPayload(this.ReceiptBytes);
                this._pgp.SetMimeHeader(this.ReceiptPayload);
                if (!this._pgp.Verify())
                {
                    throw new ConnectionException(732, "The signature could not be validated.");
                }
                this.ReceiptBytes = this._pgp.GetSigningCertificate();
                mimeHeader = this._pgp.GetMimeHeader();
            }
            else if (!(TextHelper2.Contains2<string, string>(this.ReceiptTo, "", 199, 240) || TextHelper2.Contains2<string, string>(this.ReceiptSecuritySelection, "", 815, 792)))
            {
                // An unsigned receipt is rejected only when both ReceiptTo and
                // ReceiptSecuritySelection are non-empty, and this exception carries code 0.
                throw new ConnectionException(0, "A signed receipt was requested, but not provided.");
            }
            // The text is decoded before the header is prepended, so the attribute search sees
            // only the body.
            string receiptText = EncodingHelper.DecodeBytesToText(this.ReceiptBytes);
            // ReceiptBytes ends as the MIME header text followed by the body, and GetReceiptBytes
            // returns it in that form.
            this.ReceiptBytes = new ByteBuffer5().Append(EncodingHelper.EncodeDefault(mimeHeader)).Append(this.ReceiptBytes).ToArray();
            this.RequestStatus = this.GetAttribute(receiptText, "request-status");
            this.TransactionId = this.GetAttribute(receiptText, "trans-id");
            // The comparison is case-insensitive through ToLower. "OK" passes, while an empty
            // status from a missing attribute fails with code 662.
            if (!this.RequestStatus.ToLower().Equals("ok"))
            {
                throw new ConnectionException(662, "Bad request status reported by server: " + this.RequestStatus);
            }
        }


        public void ExecuteTransmission()
        {
            // PostDocument runs outside the try, so its validation errors propagate without
            // reaching ErrorLog or the failure log lines.
            this.PostDocument();
            try
            {
                // The prepared multipart body becomes the post data, and DoPost sends it to
                // GetTargetUrl().
                this.SetRequestPostData(this.MultipartBody);
                this.DoPost(this.GetTargetUrl());
                this.Log.WriteText(".log", "\r\n---END RESPONSE---\r\n");
                // The response headers and body are captured before ParseResponse, which reads and
                // rewrites them.
                this.ReceiptPayload = this.GetResponseHeaderText();
                this.ReceiptBytes = this.GetReceivedBytes();
                this.ParseResponse();
                if (this.Log.IsPathSet())
                {
                    this.LogSuccess();
                }
            }
            catch (ConnectionException eX)
            {
                // Only ConnectionException is handled here. Each failure adds a line to ErrorLog
                // and, with logging on, is written to the .log and .err outputs before being
                // rethrown.
                this.ErrorLog = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(this.ErrorLog, "[GISBSender] ERROR: ", eX.Describe(), SessionBase.NewLine, 'ϗ', 1011);
                if (this.Log.IsPathSet())
                {
                    this.Log.WriteText(".log", TransferPump.FormatMessage<string, string, string>("\r\n\r\nFAILURE: ", eX.Describe(), SessionBase.NewLine, 'Ξ', 'Ε'));
                    this.Log.WriteText(".err", TransferPump.FormatMessage<string, string, string>("FAILURE: ", eX.Describe(), SessionBase.NewLine, 'ō', 'ņ'));
                }
                throw eX;
            }
        }

        #endregion
    }
    #endregion
}
