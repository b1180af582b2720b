/*
 * Builds and reads ebMS 3.0 Messaging headers for an abstract handler that keeps both its settings
 * and the last parsed message in fields. For sending, BuildSoapMessage writes an eb3:Messaging
 * block into a newly configured SoapSecurityEncoder: a UserMessage through BuildUserMessage, then
 * receipt, pull-request and error signals. For receiving, ReadMessage decodes the input through
 * messageProcessor and fills the fields from the header. ParseMessage then runs the duplicate,
 * signature and encryption checks and calls WriteMessageParts, which stores the payloads and
 * builds a receipt. ValidateReceipt compares a received receipt with the original message.
 * ParseState records how far this sequence has run, and ResetState returns most fields to their
 * constructor defaults.
 */
namespace QuadeRix {
using System;
using System.Collections;
using System.Net;

/// <summary>
/// Processes and generates ebMS 3.0 messages: user messages, pull requests, receipts and errors.
/// </summary>
internal abstract class EbmsMessageHandler : ISoapClientEngine, IFileNameResolver, IQueryCallbacks {
  //
  // constants
  //
  public const int LogLevelError = 0;
  /// <summary>
  /// Log drops any message whose level is above the configured level, so 2 is the most verbose
  /// setting. SetLogLevel accepts only these three values, and LogLevelName turns each into its
  /// bracketed tag.
  /// </summary>
  public const int LogLevelInfo = 1;
  public const int LogLevelDebug = 2;

  public const int ReceiptReplyNone = 2;

  public const int ReceiptReplyAsync = 1;

  public const int ReceiptReplySync = 0;

  public const int ContentModeDefault = 0;

  public const int ContentModeText = 1;

  public const int ContentModeXml = 2;

  public const int ContentModeBinary = 3;

  /// <summary>
  /// BuildUserMessage passes 4, the file mode, to SetContentMode for a payload given by file path
  /// that is not compressed.
  /// </summary>
  public const int ContentModeFile = 4;

  public const int ContentModeStream = 5;

  /// <summary>
  /// ParseSeverity and FormatSeverity convert between these values and the ebMS severity text.
  /// AddError always records its errors with 1.
  /// </summary>
  public const int SeverityWarning = 0;

  public const int SeverityFailure = 1;
  /// <summary>
  /// SetProfile accepts only these two values. Strict (1) turns on gzip and duplicate detection. It
  /// also drops RefToMessageId, writes an empty ConversationId and never places a payload in the
  /// SOAP body.
  /// </summary>
  public const int ProfileStandard = 0;

  public const int ProfileStrict = 1;
  /// <summary>
  /// The eb3 prefix is written literally into every element name below, bound to EbmsNamespace.
  /// </summary>
  public const string MessagingPrefix = "eb3";
  public const string EbmsNamespace = "http://docs.oasis-open.org/ebxml-msg/ebms/v3.0/ns/core/200704/";
  public const string EbbpPrefix = "ebbp";

  public const string EbbpNamespace = "http://docs.oasis-open.org/ebxml-bp/ebbp-signals-2.0";

  /// <summary>
  /// These values are bits that ParseUserMessage and ParseSignalMessage OR into BufferSize. For
  /// example, a message holding a UserMessage and a Receipt signal yields 2 | 4 = 6.
  /// </summary>
  public const int MessageTypeNone = 0;

  public const int MessageTypePullRequest = 1;

  public const int MessageTypeUserMessage = 2;

  public const int MessageTypeReceipt = 4;
  public const int MessageTypeError = 8;
  /// <summary>
  /// Directory where SaveOriginalMessage stores each sent message as "&lt;MessageId&gt;.msg" so a
  /// later asynchronous receipt can be checked. An empty value turns off saving, loading and
  /// deleting.
  /// </summary>
  private string asyncReceiptInfoDir;

  /// <summary>
  /// Placed after "@" in every message id and content id that NewMessageId and NewContentId
  /// generate.
  /// </summary>
  private string idRight;
  /// <summary>
  /// In ReadMessage, 0 makes a decode failure fatal, 1 tolerates it only when the root part text is
  /// "200 OK", and 2 always tolerates it. Mode 2 also stops WriteMessageParts from creating a
  /// receipt.
  /// </summary>
  protected internal int ProcessingMode;

  protected internal int Profile;

  protected internal string MessageId;

  protected internal string Timestamp;

  protected internal string RefToMessageId;

  /// <summary>
  /// True only after SetMessageId. While it is false, BuildUserMessage replaces MessageId with a
  /// fresh id, and UpdateMessageId may move the log files.
  /// </summary>
  protected internal bool messageIdSet;

  /// <summary>
  /// These signal ids and timestamps come either from a parsed SignalMessage or from the new ids
  /// that BuildSoapMessage generates.
  /// </summary>
  protected internal string PullMessageId;

  protected internal string PullTimestamp;

  protected internal string ReceiptMessageId;

  protected internal string ReceiptTimestamp;

  protected internal string ErrorMessageId;

  protected internal string ErrorTimestamp;

  /// <summary>
  /// The sent message that a receipt is checked against. It is set by SetPayload or loaded from
  /// asyncReceiptInfoDir inside ValidateReceipt.
  /// </summary>
  protected internal string OriginalMessage;

  protected internal string OriginalMessageId;

  /// <summary>
  /// Filled by ParseUserMessage. BuildUserMessage requires both a party id and a role in each of
  /// the two parties.
  /// </summary>
  protected internal PartyInfo FromParty;

  protected internal PartyInfo ToParty;

  protected internal string AgreementRef;

  protected internal string AgreementRefType;

  protected internal string AgreementRefPmode;

  protected internal string Service;

  protected internal string ServiceType;

  protected internal string Action;

  protected internal string ConversationId;

  protected internal string Mpc;

  protected internal ElementList MessageProperties;

  protected internal ElementList Payloads;

  protected internal ElementList Errors;

  /// <summary>
  /// After BuildReceipt or ProcessReceipt, its Action holds the receipt XML and SetService holds
  /// the referenced message id. ValidateReceipt reads both.
  /// </summary>
  protected internal ServiceAction Receipt;
  private CertificateRecord recipientCertificate;
  /// <summary>
  /// Set by ParseUserMessage and cleared by ClearReceivedState. WriteMessageParts writes payloads
  /// and creates a receipt only while it is true.
  /// </summary>
  private bool userMessageFound;
  /// <summary>
  /// GetResponseFileName returns this instead of the log directory once the logger has a path set.
  /// </summary>
  private string logFileName;
  protected internal LogFile logger;
  private int logLevel;

  /// <summary>
  /// Stays null when no input data was given. ReadMessage hands it to messageProcessor as the
  /// stream to decode.
  /// </summary>
  protected internal StreamWrapper inputStream;

  protected internal ElementList requestHeaders;

  /// <summary>
  /// These three flags are read and set only through ApplyConfigProperty in this class.
  /// </summary>
  protected internal bool BufferRequest;

  protected internal bool UseStatusCodeOnly;

  protected internal bool WarnOnReceiptFailure;

  /// <summary>
  /// Passed to SetRootElementId of the encoders and to BeginPart and TempBackedStream when building
  /// MIME parts.
  /// </summary>
  protected internal string TempPath;
  private bool requireSignature;
  private string tokenPassword;
  /// <summary>
  /// 0 means nothing has been read, 1 that ReadMessage parsed a header, 2 that ParseMessage ran its
  /// checks and 3 that a receipt exists. ParseMessage and CreateReceipt skip their work once the
  /// state is at or past their own level.
  /// </summary>
  protected internal int ParseState;
  /// <summary>
  /// Decodes and verifies incoming messages. Outgoing messages use the separate encoders that
  /// BuildSoapMessage creates.
  /// </summary>
  protected internal SoapSecurityEncoder messageProcessor;

  /// <summary>The compression format (0 none, 1 gzip).</summary>
  protected internal int ReconnectDelay;

  /// <summary>The certificates the payloads are encrypted for.</summary>
  protected internal ElementList Options;

  /// <summary>The WS-Security token password type.</summary>
  protected internal int MaxBatchSize;

  /// <summary>The message property that names the file of each payload.</summary>
  protected internal string Path;

  /// <summary>The kinds of message found in the last one parsed (MessageType* bits).</summary>
  protected internal int BufferSize;
  /// <summary>
  /// Holds several settings under unrelated member names. Host is the handler name and Password the
  /// data directory. UseSsl means compress XML payloads, Path holds the signing algorithm and
  /// Credentials the decryption certificate. Domain is the log file name and Label the log
  /// directory. Enabled means require encryption, Filter holds the token user and Verbose means use
  /// a nonce.
  /// </summary>
  private FtpClientWrapper.ConnectionOptions connectionOptions;
  #region Methods and constructors

  public EbmsMessageHandler(string name, object owner, object syncRoot) : base(owner, syncRoot)
  {
    // The defaults set here are 3DES encryption, SHA1 signing, log file name %Timestamp% and log
    // options "all" at level 1. Gzip of XML payloads and nonces are on, streams are closed after
    // processing, and duplicate detection is off.
    connectionOptions = new FtpClientWrapper.ConnectionOptions();
    connectionOptions.Host = "";
    asyncReceiptInfoDir = "";
    connectionOptions.Password = "";
    this.ReconnectDelay = 0;
    connectionOptions.UseSsl = true;
    base.Host = "3DES";
    base.IsReady = false;
    idRight = "nsoftware";
    this.ProcessingMode = 0;
    Profile = 0;
    MessageId = "";
    Timestamp = "";
    RefToMessageId = "";
    messageIdSet = false;
    PullMessageId = "";
    PullTimestamp = "";
    ReceiptMessageId = "";
    ReceiptTimestamp = "";
    ErrorMessageId = "";
    ErrorTimestamp = "";
    OriginalMessage = "";
    OriginalMessageId = "";
    FromParty = new PartyInfo(true);
    ToParty = new PartyInfo(false);
    AgreementRef = "";
    AgreementRefType = "";
    AgreementRefPmode = "";
    Service = "";
    ServiceType = "";
    Action = "";
    this.ConversationId = "";
    this.Mpc = "";
    MessageProperties = new ElementList();
    Payloads = new ElementList();
    Errors = new ElementList();
    Receipt = new ServiceAction();
    recipientCertificate = null;
    connectionOptions.Path = "SHA1";
    connectionOptions.Credentials = null;
    base.Queue = null;
    this.Options = new ElementList();
    userMessageFound = false;
    base.IsClosed = true;
    connectionOptions.Domain = "%Timestamp%";
    connectionOptions.Label = "";
    logFileName = "";
    Label = "all";
    logger = new LogFile();
    logLevel = 1;
    inputStream = null;
    connectionOptions.Data = SessionBase.emptyBytes;
    requestHeaders = new ElementList();
    BufferRequest = true;
    UseStatusCodeOnly = false;
    WarnOnReceiptFailure = false;
    TempPath = "";
    connectionOptions.Enabled = false;
    requireSignature = false;
    tokenPassword = "";
    MaxBatchSize = 0;
    connectionOptions.Filter = "";
    connectionOptions.Verbose = true;
    Path = "";
    BufferSize = 0;
    ParseState = 0;
    messageProcessor = null;
    // Set after the defaults so that Log can prefix every forwarded message with this name.
    connectionOptions.Host = name;
    // The logger is created earlier because the processor shares the same LogFile. Log
    // dereferences messageProcessor, so it cannot be called before this line.
    messageProcessor = new SoapSecurityEncoder(this, syncRoot);
    messageProcessor.SetMessageLogger(logger);
    ((ProxyClient)this).hasListener = true;
    this.SetHttpVersion("1.1");
    this.SetUserAgent("EDI Integrator Component - www.nsoftware.com");
    // Both buffers are 262144 bytes (256 KiB).
    this.SetReceiveBufferSize(262144);
    this.SetBufferSize(262144);
    Profile = 0;
  }

  public string SendAck() {
    // Label holds the log options. If Label is not a string, the result is null. The encoders
    // receive this value through SetBoundaryValue.
    object options = Label;
    return options as string;
  }

  public void SetLogOptions(string options) {
    Label = options;
  }

  public string GetLogFilename() {
    // The log file name template. UpdateMessageId looks in it for the %messageid% token.
    return connectionOptions.Domain;
  }

  public void SetLogFilename(string fileName) {
    connectionOptions.Domain = fileName;
  }

  public void SetAsyncReceiptInfoDir(string directory) {
    this.asyncReceiptInfoDir = directory;
  }

  public string GetAsyncReceiptInfoDir() {
    return this.asyncReceiptInfoDir;
  }

  public void SetMpc(string mpc) {
    this.Mpc = mpc;
  }

  public string ReceiveRequest() {
    // Returns the MPC that BuildUserMessage writes and that ParseUserMessage compares against.
    return this.Mpc;
  }

  public int GetCompressionFormat() {
    // The compression format is stored in ReconnectDelay. A value of 1 makes BuildUserMessage gzip
    // payloads.
    return this.ReconnectDelay;
  }

  public void SetCompressionFormat(int format) {
    this.ReconnectDelay = format;
  }
  
  /// <summary>
  /// The encryption algorithm to be used to encrypt the message.
  /// </summary>
  public string GetHeaderList() {
    // The encryption algorithm is kept in base.Host. BuildSoapMessage passes it on to
    // SetEncryptionAlgorithm.
    return base.Host;
  }

  public void SetEncryptionAlgorithm(string algorithm) {
    base.Host = algorithm;
  }

  public ElementList GetEncryptionCertificates() {
    // Returns the list instance itself, so callers add certificates to it directly.
    // BuildSoapMessage uses it only when the list is not empty.
    object certificates = this.Options;
    return (ElementList)certificates;
  }

  public CertificateRecord GetRecipientCertificate() {
    return this.recipientCertificate;
  }

  public void SetRecipientCertificate(CertificateRecord certificate) {
    this.recipientCertificate = certificate;
  }

  public string GetOriginalMessage() {
    return this.OriginalMessage;
  }

  public void SetPayload(string message) {
    // Stores the message as OriginalMessage. When the message has a UserMessage MessageId, that id
    // also becomes OriginalMessageId; otherwise the previous OriginalMessageId is kept.
    this.OriginalMessage = message;
    XmlParser parser = new XmlParser(null, GetSyncObject());
    parser.SetBuildDom(true);
    parser.AppendString(this.OriginalMessage);
    if (parser.ExistsNode("/Envelope/Header/Messaging/UserMessage/MessageInfo/MessageId")) {
      parser.ValidateXPath("/Envelope/Header/Messaging/UserMessage/MessageInfo/MessageId");
      this.SetOriginalMessageId(parser.GetNodeTextCache());
    }
  }
  
  /// <summary>
  /// Message Id of an existing message.
  /// </summary>
  public string GetOriginalMessageId() {
    return this.OriginalMessageId;
  }

  public void SetOriginalMessageId(string messageId) {
    this.OriginalMessageId = messageId;
  }

  public int GetProcessingMode() {
    return this.ProcessingMode;
  }

  public void SetProcessingMode(int mode) {
    this.ProcessingMode = mode;
  }
  
  /// <summary>
  /// Specifies the 'from' field in the ebXML header.
  /// </summary>
  public PartyInfo GetFromParty() {
    return this.FromParty;
  }

  public void SetFromParty(PartyInfo party) {
    this.FromParty = party;
  }
  
  /// <summary>
  /// Specifies the 'to' field in the ebXML header.
  /// </summary>
  public PartyInfo GetToParty() {
    return this.ToParty;
  }

  public void SetToParty(PartyInfo party) {
    this.ToParty = party;
  }

  public CertificateRecord GetDecryptionCertificate() {
    object certificate = this.connectionOptions.Credentials;
    return (CertificateRecord)certificate;
  }

  public void SetDecryptionCertificate(CertificateRecord certificate) {
    this.connectionOptions.Credentials = certificate;
  }
  
  /// <summary>
  /// The conversation Id to be included in the request.
  /// </summary>
  ///  
  /// <remarks>
  /// If left empty, the message Id is used.
  /// </remarks>
  public string GetConversationId() {
    return this.ConversationId;
  }

  public void SetConversationId(string conversationId) {
    this.ConversationId = conversationId;
  }
  
  /// <summary>
  /// The messaging profile (0 or 1).
  /// </summary>
  public void SetProfile(int profile) {
    // Any value other than 0 or 1 throws error 1219.
    if (profile != 0 && profile != 1) {
      throw new ConnectionException(1219, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("Invalid profile value: ", (object)profile, 583, 586));
    }
    Profile = profile;
    // Profile 1 also turns on gzip and DetectDuplicates (base.IsReady). Setting 0 later does not
    // turn either off.
    if (profile == 1) {
      this.SetCompressionFormat(1);
      base.IsReady = true;
    }
  }

  public int GetProfile() {
    return Profile;
  }

  public ElementList GetPayloads() {
    return this.Payloads;
  }

  public ElementList GetErrors() {
    return this.Errors;
  }
  
  /// <summary>
  /// The messageId of the request.
  /// </summary>
  public string GetMessageId() {
    return this.MessageId;
  }

  public void SetMessageId(string messageId) {
    // Marks the id as explicit, so BuildUserMessage keeps it and UpdateMessageId leaves the log
    // files in place.
    this.MessageId = messageId;
    this.messageIdSet = true;
  }

  public ElementList GetMessageProperties() {
    return this.MessageProperties;
  }

  public ServiceAction GetReceipt() {
    return this.Receipt;
  }

  public void SetReceipt(ServiceAction receipt) {
    this.Receipt = receipt;
  }

  public string GetService() {
    return this.Service;
  }

  public void SetService(string service) {
    this.Service = service;
  }

  public string GetServiceType() {
    return this.ServiceType;
  }

  public void SetServiceType(string serviceType) {
    this.ServiceType = serviceType;
  }

  public string GetAction() {
    return this.Action;
  }

  public void SetAction(string action) {
    this.Action = action;
  }
  
  /// <summary>
  /// Specifies the agreement used in the exchange of the message.
  /// </summary>
  public string GetAgreementRef() {
    return this.AgreementRef;
  }

  public void SetAgreementRef(string agreementRef) {
    this.AgreementRef = agreementRef;
  }

  public string GetAgreementType() {
    return this.AgreementRefType;
  }

  public void SetAgreementType(string agreementType) {
    this.AgreementRefType = agreementType;
  }

  public string GetPModeId() {
    return this.AgreementRefPmode;
  }

  public void SetPModeId(string pmodeId) {
    this.AgreementRefPmode = pmodeId;
  }
  
  /// <summary>
  /// The algorithm used to sign the request.
  /// </summary>
  /// 
  /// <remarks>
  /// The possible algorithms are:<sl><li><em>SHA1</em> (default)</li><li><em>SHA256</em></li><li><em>SHA384</em></li><li><em>SHA512</em></li><li><em>MD5</em></li><li><em>SHA224</em></li></sl>
  /// In addition to the names listed above, the OIDs can also be used. Their values are "1.3.14.3.2.26" for SHA1, "2.16.840.1.101.3.4.2.1" for SHA256, "2.16.840.1.101.3.4.2.2" for SHA384, "2.16.840.1.101.3.4.2.3" for SHA512, "1.2.840.113549.2.5" for MD5, and "2.16.840.1.101.3.4.2.4" for SHA224. 
  /// </remarks>
  public string GetSigningAlgorithm() {
    return connectionOptions.Path;
  }

  public void SetSigningAlgorithm(string algorithm) {
    // Null is treated like an empty string, and empty clears the algorithm.
    if (algorithm == null) {
      algorithm = "";
    }
    algorithm = TransferEventsBase.EncodeValue<string>(algorithm, '͝', 838);
    if (TextHelper2.Matches<string, string>(algorithm, "", 716, 763)) {
      connectionOptions.Path = "";
    } else if (TextHelper2.Matches<string, string>(algorithm, "sha1", 385, 438) || TextHelper2.Matches<string, string>(algorithm, "sha-1", 837, 882) || TextHelper2.Matches<string, string>(algorithm, "1.3.14.3.2.26", 59, 12)) {
      connectionOptions.Path = "sha1";
    } else if (TextHelper2.Matches<string, string>(algorithm, "md5", 644, 691) || TextHelper2.Matches<string, string>(algorithm, "1.2.840.113549.2.5", 1010, 965)) {
      connectionOptions.Path = "md5";
    } else if (TextHelper2.Matches<string, string>(algorithm, "sha-256", 451, 500) || TextHelper2.Matches<string, string>(algorithm, "sha256", 1012, 963) || TextHelper2.Matches<string, string>(algorithm, "2.16.840.1.101.3.4.2.1", 136, 191)) {
      connectionOptions.Path = "sha256";
    } else if (TextHelper2.Matches<string, string>(algorithm, "sha-384", 489, 478) || TextHelper2.Matches<string, string>(algorithm, "sha384", 802, 789) || TextHelper2.Matches<string, string>(algorithm, "2.16.840.1.101.3.4.2.2", 690, 645)) {
      connectionOptions.Path = "sha384";
    } else if (TextHelper2.Matches<string, string>(algorithm, "sha-512", 165, 146) || TextHelper2.Matches<string, string>(algorithm, "sha512", 243, 196) || TextHelper2.Matches<string, string>(algorithm, "2.16.840.1.101.3.4.2.3", 30, 41)) {
      connectionOptions.Path = "sha512";
    } else if (algorithm.Equals("sha-224") || algorithm.Equals("sha224") || algorithm.Equals("2.16.840.1.101.3.4.2.4")) {
      connectionOptions.Path = "sha224";
    } else {
      throw new ConnectionException(601, "Unsupported signature algorithm.");
    }
  }

  public void SetSignerCertificate(CertificateRecord certificate) {
    // The signer certificate is held in base.Queue and read back by GetSignerCertificate.
    base.Queue = certificate;
  }

  public CertificateRecord GetSignerCertificate() {
    return (CertificateRecord)(object)base.Queue;
  }

  public byte[] GetInputData() {
    // Returns connectionOptions.Data, which the constructor and ResetState set to the empty byte
    // array.
    object data = connectionOptions.Data;
    return (byte[])data;
  }

  public void SetInputData(byte[] data, int offset, int length) {
    // Copies length bytes starting at offset and hands the copy to the single-argument overload.
    this.SetInputData(EncodingHelper.SliceBytes(data, offset, length));
  }

  public void SetInputData(byte[] data) {
    // The old stream is dropped first, so null or empty data leaves inputStream null. Any other
    // data is wrapped in a ByteArrayStream.
    inputStream = null;
    data = data != null ? data : SessionBase.emptyBytes;
    if (data.Length > 0) {
      inputStream = new ByteArrayStream(data);
    }
  }

  public string GetRequestHeaders() {
    // Joins the stored headers back into text. ReadMessage passes this text to
    // ParseMultipartContent.
    return MessageParser2.JoinHeaders(requestHeaders);
  }

  public void SetRequestHeaders(string headers) {
    // Parses the header lines into requestHeaders. ClearUserMessage empties this list again.
    MessageParser2.ParseLines(requestHeaders, headers);
  }

  public int GetMessageType() {
    // Returns the MessageType bits of the last parsed message, kept in BufferSize.
    return this.BufferSize;
  }

  public void Reset() {
    this.ResetState();
  }

  public void CreateReceipt(string refToMessageId, string originalMessage) {
    // Without a signature header, BuildReceipt looks for a signature inside originalMessage
    // itself.
    this.CreateReceipt(refToMessageId, originalMessage, "");
  }

  public void CreateReceipt(string refToMessageId, string originalMessage, string signatureHeader) {
    // Once ParseState is 3, a repeated call only logs. ResetState puts the state back to 0.
    if (this.ParseState >= 3) {
      this.Log(2, "The receipt is already created and will not be re-created.");
    } else {
      this.Log(1, "Creating receipt.");
      // Fills Receipt before the state changes. If BuildReceipt throws, the state stays below 3
      // and a later call tries again.
      this.BuildReceipt(refToMessageId, originalMessage, signatureHeader);
      this.ParseState = 3;
      this.Log(1, "Finished creating receipt.");
    }
  }

  public void VerifyReceipt() {
    this.ValidateReceipt(this.Receipt);
  }

  protected internal void ValidateReceipt(ServiceAction receipt) {
    // No receipt XML means there is nothing to check, so the method returns without error.
    if (EncodingHelper.IsNullOrEmpty(receipt.GetAction())) {
      return;
    }
    // A receipt whose GetOsMajorVersion value is empty records and throws error 1214.
    if (EncodingHelper.IsNullOrEmpty(receipt.GetOsMajorVersion())) {
      this.AddError(1214);
      throw new ConnectionException(1214, "RefToMessageId of the receipt is empty.");
    }
    // When the original message or its id is missing, it is loaded from asyncReceiptInfoDir as
    // "<id>.msg". The id used is the receipt's GetOsMajorVersion value.
    if (EncodingHelper.IsNullOrEmpty(this.OriginalMessageId) || EncodingHelper.IsNullOrEmpty(this.OriginalMessage)) {
      if (!EncodingHelper.IsNullOrEmpty(this.asyncReceiptInfoDir)) {
        string refToMessageId = receipt.GetOsMajorVersion();
        if (!EncodingHelper.IsNullOrEmpty(refToMessageId)) {
          this.OriginalMessage = this.LoadOriginalMessage(refToMessageId);
          if (EncodingHelper.IsNullOrEmpty(this.OriginalMessage)) {
            this.Log(0, PathAndCryptoSupport.JoinPaths<string, string>("Original message was not found in the AsyncReceiptInfoDir: ", this.GetAsyncReceiptInfoDir(), 892, 859));
            this.AddError(1214);
            throw new ConnectionException(1214, "Original message was not found in the AsyncReceiptInfoDir.");
          }
          // Re-reads the MessageId from the loaded message's UserMessage, so the comparison below
          // uses the stored copy's own id.
          XmlParser original = new XmlParser(null, new object());
          original.SetBuildDom(true);
          original.AppendString(this.OriginalMessage);
          string userMessagePath = "/Envelope/Header/Messaging/UserMessage";
          if (original.ExistsNode(userMessagePath)) {
            XmlNode userMessage = original.FindNode(userMessagePath);
            this.OriginalMessageId = XmlSecurityHelper.FindElementText(userMessage, "MessageId", EbmsNamespace);
          }
        }
      }
      // Still missing after the fallback, for example because no directory is configured, so error
      // 1214 is thrown.
      if (EncodingHelper.IsNullOrEmpty(this.OriginalMessageId) || EncodingHelper.IsNullOrEmpty(this.OriginalMessage)) {
        this.AddError(1214);
        throw new ConnectionException(1214, "OriginalSOAPMessage is empty.");
      }
    }
    // The receipt must refer to the original id. For example, a receipt for "a@x" fails when
    // OriginalMessageId is "b@x".
    if (!TextHelper2.Matches<string, string>(this.OriginalMessageId, receipt.GetOsMajorVersion(), 269, 314)) {
      this.AddError(1214);
      throw new ConnectionException(1214, "The message Id in the receipt does not match the original message Id.");
    }
    XmlParser receiptParser = new XmlParser(this, ((SessionBase)this).syncObject);
    receiptParser.SetBuildDom(true);
    receiptParser.AppendString(receipt.GetAction());
    XmlParser originalParser = new XmlParser(this, ((SessionBase)this).syncObject);
    originalParser.SetBuildDom(true);
    originalParser.AppendString(this.OriginalMessage);
    // Signed receipt: every Reference in the original SignedInfo needs a MessagePartNRInformation
    // entry with the same URI and an equal DigestValue. For example, a Reference "#body" with
    // digest D needs a receipt entry "#body" with digest D.
    if (receiptParser.ExistsNode("/NonRepudiationInformation")) {
      XmlNode nonRepudiation = receiptParser.FindNode("/NonRepudiationInformation");
      XmlNode signedInfo = originalParser.FindNode("/Envelope/Header/Security/Signature/SignedInfo");
      // A non-repudiation receipt needs a signed original to compare digests against.
      if (signedInfo == null) {
        this.AddError(1214);
        throw new ConnectionException(1214, "The original message was not signed, but the receipt is signed.");
      }
      for (int i = 0; i < signedInfo.GetChildTotal(); i++) {
        XmlNode reference = (XmlNode)signedInfo.GetChildAt(i);
        if (!reference.MatchesName("Reference")) {
          continue;
        }
        string uri = this.GetAttribute(reference, "URI", true);
        bool found = false;
        for (int j = 0; j < nonRepudiation.GetChildTotal(); j++) {
          XmlNode partInfo = (XmlNode)nonRepudiation.GetChildAt(j);
          if (!partInfo.MatchesName("MessagePartNRInformation")) {
            continue;
          }
          XmlNode receiptReference = this.GetRequiredElement(partInfo, "Reference", true);
          string receiptUri = this.GetAttribute(receiptReference, "URI", true);
          if (TextHelper2.Matches<string, string>(uri, receiptUri, 32, 23)) {
            found = true;
            if (!TextHelper2.Matches<string, string>(this.GetElementText(reference, "DigestValue", true), this.GetElementText(receiptReference, "DigestValue", true), 267, 316)) {
              this.AddError(1214);
              throw new ConnectionException(1214, TransferPump.ReplaceText<string, string, string>("Receipt digest does not match (part ", uri, ").", '̤', '̯'));
            }
          }
        }
        // A URI from the original with no entry in the receipt fails just like a digest mismatch.
        if (!found) {
          this.AddError(1214);
          throw new ConnectionException(1214, TransferPump.ReplaceText<string, string, string>("Receipt digest does not match (part ", uri, ").", 'Ƞ', 'ȫ'));
        }
      }
    } else {
      // Unsigned receipt: its content must equal the original UserMessage text, either exactly or
      // after replacing each NewLine with "\n".
      XmlNode userMessage = this.GetRequiredElement(originalParser.FindNode("/Envelope/Header/Messaging"), "UserMessage", true);
      string receiptContent = receipt.GetAction();
      string userMessageText = originalParser.GetTextRange(userMessage.startOffset, userMessage.position);
      if (!TextHelper2.Matches<string, string>(receiptContent, userMessageText, 188, 139) && !receiptContent.Equals(TransferPump.ReplaceText<string, string, string>(userMessageText, SessionBase.NewLine, "\n", '͙', '͕'))) {
        this.AddError(1214);
        throw new ConnectionException(1214, "The UsserMessage in the receipt does not match the original message.");
      }
    }
    // Runs only after every check has passed, so a rejected receipt keeps its stored original for
    // another attempt.
    this.DeleteAsyncReceiptInfo(this.OriginalMessageId);
  }

  protected internal override string ApplyConfigProperty(OptionSet option) {
    // A value request returns the current setting as text. Setting a value returns the empty
    // string. Names not handled here go to the base class.
    object value = "";
    if (option.Is("BufferRequest")) {
      if (option.IsValueRequest()) {
        value = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.BufferRequest, 807, 810);
      } else {
        this.BufferRequest = option.AsBool();
      }
    } else if (option.Is("UseStatusCodeOnly")) {
      if (option.IsValueRequest()) {
        value = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.UseStatusCodeOnly, ProxyClient.MaskLow, 781);
      } else {
        this.UseStatusCodeOnly = option.AsBool();
      }
    } else if (option.Is("WarnOnReceiptFailure")) {
      if (option.IsValueRequest()) {
        value = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.WarnOnReceiptFailure, 744, 741);
      } else {
        this.WarnOnReceiptFailure = option.AsBool();
      }
    } else if (option.Is("TempPath")) {
      if (option.IsValueRequest()) {
        value = PathAndCryptoSupport.JoinPaths<string, string>("", this.TempPath, 730, 765);
      } else {
        this.TempPath = option.AsRawText();
      }
    } else if (option.Is("LogOptions")) {
      if (option.IsValueRequest()) {
        value = this.SendAck();
      } else {
        this.SetLogOptions(TransferEventsBase.EncodeValue<string>(option.AsRawText(), 'Ǳ', 490));
      }
    } else if (option.Is("PullMessageId")) {
      // PullMessageId and MessageType can only be read; a set request for either is ignored.
      if (option.IsValueRequest()) {
        value = this.GetPullMessageId();
      }
    } else if (option.Is("CompressXmlPayloads")) {
      if (option.IsValueRequest()) {
        value = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.GetCompressXmlPayloads(), 608, 621);
      } else {
        this.SetCompressXmlPayloads(option.AsBool());
      }
    } else if (option.Is("DetectDuplicates")) {
      if (option.IsValueRequest()) {
        // DetectDuplicates is stored in base.IsReady.
        value = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)base.IsReady, 921, 916);
      } else {
        base.IsReady = option.AsBool();
      }
    } else if (option.Is("CloseStreamAfterProcessing")) {
      if (option.IsValueRequest()) {
        value = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)base.IsClosed, 985, 980);
      } else {
        base.IsClosed = option.AsBool();
      }
    } else if (option.Is("IdRight")) {
      if (option.IsValueRequest()) {
        value = PathAndCryptoSupport.JoinPaths<string, string>("", this.idRight, 863, 888);
      } else {
        this.idRight = option.AsRawText();
      }
    } else if (option.Is("LogLevel")) {
      if (option.IsValueRequest()) {
        value = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.logLevel, 840, 837);
      } else {
        // Passes through SetLogLevel, so a value outside 0 to 2 throws error 1223.
        this.SetLogLevel(option.AsInt());
      }
    } else if (option.Is("RequireEncryption")) {
      if (option.IsValueRequest()) {
        value = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.connectionOptions.Enabled, 982, 987);
      } else {
        this.SetRequireEncryption(option.AsBool());
      }
    } else if (option.Is("RequireSignature")) {
      if (option.IsValueRequest()) {
        value = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.requireSignature, 311, 314);
      } else {
        this.SetRequireSignature(option.AsBool());
      }
    } else if (option.Is("UseNonce")) {
      if (option.IsValueRequest()) {
        value = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.connectionOptions.Verbose, 864, 877);
      } else {
        this.SetUseNonce(option.AsBool());
      }
    } else if (option.Is("FilenameProperty")) {
      if (option.IsValueRequest()) {
        value = PathAndCryptoSupport.JoinPaths<string, string>("", this.Path, 103, 64);
      } else {
        this.Path = option.AsString();
      }
    } else if (option.Is("MessageType")) {
      if (option.IsValueRequest()) {
        value = this.BufferSize.ToString();
      }
    } else {
      value = base.ApplyConfigProperty(option);
    }
    return value as string;
  }
  
  /// <summary>
  /// Writes the payloads of the parsed user message to their target streams and creates the receipt.
  /// </summary>
  protected internal virtual void WriteMessageParts() {
    // Nothing is written unless a UserMessage was parsed. Each payload gets a target stream, and
    // the handler closes only the streams it created itself.
    for (int index = 0; userMessageFound && index < this.Payloads.GetCount(); index++) {
      EdiAttachment payload = (EdiAttachment)this.Payloads.GetItem(index);
      // Remembered so the modified flag can be restored after SetRawValue and SetContent below.
      bool modified = payload.IsModified();
      bool ownsStream = false;
      // A target stream supplied by the caller is used as is and never flushed by the handler.
      object output = payload.GetSecurity();
      try {
        try {
          // With a data directory set, a unique file name is derived from the payload's file name,
          // with "edi.data" as the fallback. Its directory is created and the file is written.
          if ((StreamWrapper)output == null && !EncodingHelper.IsNullOrEmpty(this.GetDataDirectory())) {
            string fileName = As2Receiver.GetUniqueFileName(connectionOptions.Password, payload.GetFileName(), "edi.data") as string;
            payload.SetRawValue(fileName);
            FileWrapper file = new FileWrapper(fileName);
            file.TryCreateDirectory();
            output = new FileWriteStream(fileName);
            ownsStream = true;
          }
          bool inMemory = false;
          // With neither a caller stream nor a data directory, the payload is collected in memory
          // and stored with SetContent at the end.
          if ((StreamWrapper)output == null) {
            output = new MemoryBufferStream();
            ownsStream = true;
            inMemory = true;
          }
          string href = payload.GetEncoding();
          // An empty href or "#" means the payload is the SOAP body text.
          if (EncodingHelper.IsNullOrEmpty(href) || TextHelper2.Matches<string, string>(href, "#", 780, 820)) {
            TextBuffer2 body = new TextBuffer2();
            this.messageProcessor.CopyBodyText(body);
            ((StreamWrapper)output).Write(body.ToArray());
          } else if (TextHelper2.Matches<string, string>(href, "cid:", 455, 511)) {
            // "cid:" refers to a MIME part. The four-character prefix is cut off to get the part
            // id.
            MimeAttachment part = (MimeAttachment)this.messageProcessor.FindPart(EncodingHelper.SubstringFrom(href, 4));
            TextBuffer2 contentType = new TextBuffer2();
            part.CopyContentType(contentType);
            object source = part.GetOsMajorVersion();
            // A CompressionType that differs from the part's content type means the data is
            // compressed. Only "application/gzip" is unwrapped; any other type throws error 1220.
            if (!EncodingHelper.EqualsIgnoreCaseText(payload.GetBody(), contentType.GetText())) {
              if (EncodingHelper.EqualsIgnoreCaseText(payload.GetBody(), "application/gzip")) {
                GzipReaderStream gzip = new GzipReaderStream(source as StreamWrapper);
                gzip.ToArray();
                source = gzip;
              } else {
                throw new ConnectionException(1220, PathAndCryptoSupport.JoinPaths<string, string>("Unsupported compression type: ", payload.GetBody(), 435, 404));
              }
            }
            // Copies the part in 4096-byte blocks until Read returns zero or less.
            byte[] buffer = new byte[4096];
            while (true) {
              int read = ((StreamWrapper)source).Read(buffer);
              if (read <= 0) {
                break;
              }
              ((StreamWrapper)output).WriteBlock(buffer, 0, read);
            }
          } else {
            // An href that is none of the three forms above throws error 1204.
            throw new ConnectionException(1204, PathAndCryptoSupport.JoinPaths<string, string>("Invalid part href: ", href, 97, 70));
          }
          if (inMemory) {
            payload.SetContent(((MemoryBufferStream)output).ToArray2());
          }
          payload.SetModified(modified);
        } catch (System.IO.IOException ex) {
          this.Log(0, PathAndCryptoSupport.JoinPaths<string, string>("Error writing to stream: ", ConnectionException.GetExceptionText(ex), 368, 343));
          throw new ConnectionException(774, PathAndCryptoSupport.JoinPaths<string, string>("Error writing to stream: ", ConnectionException.GetExceptionText(ex), 200, 239));
        }
      } finally {
        // Flushes only the file or memory streams created above, even when the write failed.
        if (ownsStream && (StreamWrapper)output != null) {
          try {
            ((StreamWrapper)output).Flush();
          } catch (System.IO.IOException ex) {
            this.Log(0, PathAndCryptoSupport.JoinPaths<string, string>("Error closing stream: ", ConnectionException.GetExceptionText(ex), 476, 507));
          }
        }
      }
    }
    // With DetectDuplicates on, an id file is created for each known id. A non-zero result from
    // CheckMessageIdFile is logged and does not stop processing.
    if (base.IsReady) {
      if (!EncodingHelper.IsNullOrEmpty(this.MessageId)) {
        if (this.CheckMessageIdFile(true, "messageId", this.messageProcessor.GetRootPartText()) != 0) {
          this.Log(0, PathAndCryptoSupport.JoinPaths<string, string>("Creation of message id file failed for:", this.MessageId, 793, 830));
        }
      }
      if (!EncodingHelper.IsNullOrEmpty(this.PullMessageId)) {
        if (this.CheckMessageIdFile(true, "pullMessageId", this.messageProcessor.GetRootPartText()) != 0) {
          this.Log(0, PathAndCryptoSupport.JoinPaths<string, string>("Creation of message id file failed for:", this.PullMessageId, 433, 406));
        }
      }
      if (!EncodingHelper.IsNullOrEmpty(this.ReceiptMessageId)) {
        if (this.CheckMessageIdFile(true, "receiptMessageId", this.messageProcessor.GetRootPartText()) != 0) {
          this.Log(0, PathAndCryptoSupport.JoinPaths<string, string>("Creation of message id file failed for:", this.ReceiptMessageId, 919, 944));
        }
      }
    }
    // A receipt is created only for a parsed UserMessage, only when ProcessingMode is not 2, and
    // only when Receipt is null or IsComplete2 is true.
    if (userMessageFound && this.ProcessingMode != 2 && (this.Receipt == null || this.Receipt.IsComplete2())) {
      TextBuffer2 header = new TextBuffer2();
      this.messageProcessor.CopySignedIds(header);
      TextBuffer2 signature = new TextBuffer2();
      this.messageProcessor.CopySignatureText(signature);
      // The signed header is wrapped in Envelope and Header elements so that the XPaths in
      // BuildReceipt match it.
      this.CreateReceipt(this.MessageId, TransferPump.ReplaceText<string, string, string>("<Envelope><Header>", header.GetText(), "</Header></Envelope>", '˻', '˰'), signature.GetText());
    }
    // Every collected error, received or added, is logged at level 0.
    for (int index = 0; index < this.Errors.GetCount(); index++) {
      this.Log(0, this.Errors.GetItem(index).ToString());
    }
  }

  protected internal virtual void ClearReceivedState() {
    // Clears what the previous message's signals left behind, so that errors and receipts do not
    // carry over into the next parse.
    this.ReceiptMessageId = "";
    this.ReceiptTimestamp = "";
    this.ErrorMessageId = "";
    this.ErrorTimestamp = "";
    ListClearer.ClearList<ArrayList>(this.Errors, 'Ͷ', '̥');
    this.Receipt.Clear();
    userMessageFound = false;
  }

  protected internal void RaiseReceiveErrors(string refToMessageId) {
    // Returns without action when there are no errors.
    if (this.Errors == null || this.Errors.GetCount() <= 0) {
      return;
    }
    string message = "";
    for (int index = 0; index < this.Errors.GetCount(); index++) {
      ErrorDetail error = (ErrorDetail)this.Errors.GetItem(index);
      // Each error is reported through OnResult with code 1213 and logged, whether or not it goes
      // into the exception text.
      object text = EdiHelpers.FormatAsString<object>(error, 'Ą', 322);
      this.OnResult(1213, (string)text);
      this.Log(0, PathAndCryptoSupport.JoinPaths<string, string>("Receive error: ", (string)text, 846, 873));
      // For example, with refToMessageId "A" and errors referring to "A" and "B", only the first
      // enters the message. A single error always enters it.
      if (EncodingHelper.IsNullOrEmpty(refToMessageId) || TextHelper2.Matches<string, string>(refToMessageId, error.GetReference(), 502, 449) || this.Errors.GetCount() == 1) {
        if (!EncodingHelper.IsNullOrEmpty(message)) {
          message = PathAndCryptoSupport.JoinPaths<string, string>(message, SessionBase.NewLine, 111, 72);
        }
        message = PathAndCryptoSupport.JoinPaths<string, string>(message, (string)text, 805, 770);
      }
    }
    if (!EncodingHelper.IsNullOrEmpty(message)) {
      // Throws only when at least one error was selected, joining the selected errors with
      // NewLine.
      throw new ConnectionException(1213, message);
    }
  }

  protected internal virtual void ResetState() {
    // Resets the message data and most options. Certificates, the signing algorithm, log
    // directory, log file name, log options, IdRight and the encryption certificate list keep
    // their values.
    base.ResetAll();
    this.ParseState = 0;
    this.inputStream = null;
    this.connectionOptions.Data = SessionBase.emptyBytes;
    this.MessageId = "";
    this.messageIdSet = false;
    this.Timestamp = "";
    this.RefToMessageId = "";
    this.FromParty.GetOsMajorVersion();
    this.ToParty.GetOsMajorVersion();
    this.AgreementRef = "";
    this.AgreementRefType = "";
    this.AgreementRefPmode = "";
    this.Service = "";
    this.ServiceType = "";
    this.Action = "";
    this.ConversationId = "";
    ListClearer.ClearList<ArrayList>(this.MessageProperties, 'Ŷ', 'ĥ');
    ListClearer.ClearList<ArrayList>(this.Payloads, 'ɜ', 'ȏ');
    this.PullMessageId = "";
    this.PullTimestamp = "";
    this.ReceiptMessageId = "";
    this.ReceiptTimestamp = "";
    this.ErrorMessageId = "";
    this.ErrorTimestamp = "";
    this.TempPath = "";
    this.Profile = 0;
    ListClearer.ClearList<ArrayList>(this.Errors, 'ɴ', 'ȧ');
    this.Receipt.Clear();
    // Also clears the processor's security state, so a later ReadMessage starts without leftover
    // signatures or decrypted parts.
    this.messageProcessor.ResetSecurityState();
    this.ProcessingMode = 0;
    this.ReconnectDelay = 0;
    base.Host = "3DES";
    this.OriginalMessage = "";
    this.OriginalMessageId = "";
    this.Mpc = "";
    this.asyncReceiptInfoDir = "";
    this.connectionOptions.Password = "";
    this.connectionOptions.UseSsl = true;
    base.IsReady = false;
    base.IsClosed = true;
    this.logLevel = 1;
    this.connectionOptions.Enabled = false;
    this.requireSignature = false;
    this.tokenPassword = "";
    this.MaxBatchSize = 0;
    this.connectionOptions.Filter = "";
    this.connectionOptions.Verbose = true;
    this.Path = "";
    this.BufferSize = 0;
  }

  /// <summary>
  /// The caller passes the signal contents. An empty receipt or pull-request string omits that
  /// signal. The handler's messageProcessor is not touched.
  /// </summary>
  protected internal SoapSecurityEncoder BuildSoapMessage(string refToMessageId, string receiptRefToMessageId, string receiptContent, string pullRequestContent, bool includeUserMessage) {
    XmlStreamWriter writer = new XmlStreamWriter(this, ((SessionBase)this).syncObject);
    writer.StringToString("");
    writer.AddSignedElementId("");
    writer.WriteStartElement("eb3:Messaging", EbmsNamespace);
    // The value from GetTimestamp becomes the wsu:Id of Messaging, and the same value is later
    // registered as the element to encrypt.
    string messagingId = XmlSecurityHelper.GetTimestamp();
    writer.WriteAttributeString("wsu:Id", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd", messagingId);
    string soapPrefix = "soapenv";
    int soapVersion = 2;
    string soapNamespace = "http://www.w3.org/2003/05/soap-envelope";
    // The header is marked mustUnderstand under the SOAP 1.2 envelope namespace, matching the
    // soapVersion 2 given to the encoder.
    writer.WriteAttributeString(PathAndCryptoSupport.JoinPaths<string, string>(soapPrefix, ":mustUnderstand", 26, 61), soapNamespace, "true");
    // A new encoder receives every signing, encryption, token and logging setting the handler
    // holds.
    SoapSecurityEncoder encoder = new SoapSecurityEncoder(this, ((SessionBase)this).syncObject);
    encoder.SetMessageLogger(this.logger);
    encoder.SetBoundaryValue(this.SendAck());
    encoder.SetLogLevel(this.GetLogLevel());
    encoder.SetRootElementId(this.TempPath);
    encoder.SetSoapPrefix(soapPrefix);
    encoder.SetSoapVersion(soapVersion);
    encoder.SetRecipientCertificate(this.GetRecipientCertificate());
    encoder.SetSignatureAlgorithm(this.GetSigningAlgorithm());
    encoder.SetDecryptionCertificate(this.GetDecryptionCertificate());
    encoder.SetSigningCertificate(this.GetSignerCertificate());
    encoder.SetEncryptionAlgorithm(this.GetHeaderList());
    if (this.Options != null && this.Options.GetCount() > 0) {
      encoder.SetEncryptionCertificates(this.Options);
    }
    // A password is required only when a token user is set.
    encoder.SetPasswordRequired(!EncodingHelper.IsNullOrEmpty(this.GetTokenUser()));
    encoder.SetUsername(this.GetTokenUser());
    encoder.SetPassword(this.GetTokenPassword());
    encoder.SetPasswordTypeIndex(this.GetTokenPasswordType());
    encoder.SetUseNonce(this.GetUseNonce());
    if (includeUserMessage) {
      // Any failure while building the UserMessage is logged and rethrown as error 1206 with the
      // original text.
      try {
        this.BuildUserMessage(writer, encoder, refToMessageId);
      } catch (System.Exception ex) {
        string message = PathAndCryptoSupport.JoinPaths<string, string>("Could not build user message: ", ConnectionException.GetExceptionText(ex), 302, 265);
        this.Log(0, message);
        throw new ConnectionException(1206, message);
      }
    }
    if (!EncodingHelper.IsNullOrEmpty(receiptContent)) {
      // A receipt signal gets a fresh message id and timestamp, which are stored in
      // ReceiptMessageId and ReceiptTimestamp.
      this.ReceiptMessageId = this.NewMessageId();
      this.ReceiptTimestamp = this.NewTimestamp();
      this.WriteSignalMessage(writer, receiptContent, this.ReceiptMessageId, this.ReceiptTimestamp, receiptRefToMessageId, false);
    }
    if (!EncodingHelper.IsNullOrEmpty(pullRequestContent)) {
      this.PullMessageId = this.NewMessageId();
      this.PullTimestamp = this.NewTimestamp();
      this.WriteSignalMessage(writer, pullRequestContent, this.PullMessageId, this.PullTimestamp, "", false);
    }
    // Errors parsed from incoming signals are disabled by ParseSignalMessage, so only errors added
    // locally remain to be sent.
    this.RemoveEmptyErrors();
    if (this.Errors.GetCount() > 0) {
      this.ErrorMessageId = this.NewMessageId();
      this.ErrorTimestamp = this.NewTimestamp();
      string errorReference = "";
      // RefToMessageId is set only when there is exactly one error. With several errors, each one
      // carries its own reference.
      if (this.Errors.GetCount() == 1) {
        errorReference = ((ErrorDetail)this.Errors.GetItem(0)).GetReference();
      }
      this.WriteSignalMessage(writer, "", this.ErrorMessageId, this.ErrorTimestamp, errorReference, true);
    }
    writer.CloseAllElements();
    // The finished Messaging XML is added as a signed id, so the encoder signs it along with the
    // body.
    string messaging = EncodingHelper.DecodeAsciiText(writer.IsDeliveryMode());
    encoder.AddSignedId(messaging);
    encoder.AddEncryptedElementId(messagingId);
    return encoder;
  }
  
  /// <summary>
  /// Reads the incoming message and parses its ebMS header.
  /// </summary>
  protected internal void ReadMessage() {
    // The processor is reset and given the current log settings and multipart headers before it
    // decodes the stream.
    this.messageProcessor.ResetSecurityState();
    this.messageProcessor.SetBoundaryValue(this.SendAck());
    this.messageProcessor.SetLogLevel(this.GetLogLevel());
    this.messageProcessor.ParseMultipartContent(this.GetRequestHeaders());
    this.messageProcessor.SetInputStream(this.inputStream);
    this.Log(2, "Csoapsa: Starting to read message.");
    try {
      this.messageProcessor.DecodeIncomingMessage();
    } catch (System.Exception) {
      // How decode failures are handled depends on ProcessingMode, as described at the field. A
      // tolerated failure is logged and parsing continues with whatever header was decoded.
      bool fail = true;
      if (this.ProcessingMode == 2) {
        fail = false;
      } else if (this.ProcessingMode == 1) {
        fail = !EncodingHelper.EqualsIgnoreCaseText(this.messageProcessor.GetRootPartText(), "200 OK");
      }
      this.Log(0, "Invalid eb message (Unexpected data).");
      if (fail) {
        this.AddError(1201);
        throw new ConnectionException(1201, "Invalid eb message (Unexpected data).");
      }
    }
    TextBuffer2 header = new TextBuffer2();
    this.messageProcessor.CopySignedIds(header);
    // An empty header leaves every field and ParseState untouched.
    if (header.GetLength() > 0) {
      // Clears the previous receipt and error data before the new signals are parsed.
      this.ClearReceivedState();
      XmlParser parser = new XmlParser(this, ((SessionBase)this).syncObject);
      parser.SetBuildDom(true);
      // The header is wrapped in a Header element so that "/Header/Messaging" can be found.
      parser.AppendString(TransferPump.ReplaceText<string, string, string>("<Header>", header.GetText(), "</Header>", 'Ξ', 'Ε'));
      if (!parser.ExistsNode("/Header/Messaging")) {
        throw new ConnectionException(1201, "There is no ebXML Messaging element.");
      }
      parser.ValidateXPath("/Header/Messaging");
      ElementList children = (ElementList)parser.Ql();
      // Only UserMessage and SignalMessage children are handled; all others are skipped.
      for (int index = 0; index < children.GetCount(); index++) {
        XmlNode child = (XmlNode)children.GetItem(index);
        if (child.MatchesName("UserMessage")) {
          this.ParseUserMessage(parser, child);
        } else if (child.MatchesName("SignalMessage")) {
          this.ParseSignalMessage(parser, child);
        }
      }
      this.ParseState = 1;
    }
  }
  
  /// <summary>
  /// Parses the incoming message.
  /// </summary>
  /// 
  /// <remarks>
  /// In addition to parsing the incoming message payload, this method also checks for duplicates.
  /// </remarks>
  protected internal void ParseMessage() {
    // A second call after a successful parse only logs.
    if (this.ParseState >= 2) {
      this.Log(2, "The request is already parsed and will not be re-parsed.");
    } else {
      if (base.IsReady) {
        // Duplicate detection needs a log directory, since the id files are kept there. Without
        // one, error 1218 is recorded and thrown.
        if (EncodingHelper.IsNullOrEmpty(this.GetResponseFileName())) {
          string message = "LogDirectory must be set if DetectDuplicates is enabled.";
          this.Log(0, message);
          this.AddError(1218);
          throw new ConnectionException(1218, message);
        }
        if (!EncodingHelper.IsNullOrEmpty(this.MessageId)) {
          // A result of 1 means the id file already exists. A duplicate is only logged and parsing
          // goes on.
          if (this.CheckMessageIdFile(false, "messageId", this.messageProcessor.GetRootPartText()) == 1) {
            this.Log(0, PathAndCryptoSupport.JoinPaths<string, string>("Duplicate message detected with Id: ", this.MessageId, 279, 304));
          }
        }
        if (!EncodingHelper.IsNullOrEmpty(this.PullMessageId)) {
          if (this.CheckMessageIdFile(false, "pullMessageId", this.messageProcessor.GetRootPartText()) == 1) {
            this.Log(0, PathAndCryptoSupport.JoinPaths<string, string>("Duplicate message detected with Id: ", this.PullMessageId, 985, 1022));
          }
        }
        if (!EncodingHelper.IsNullOrEmpty(this.ReceiptMessageId)) {
          if (this.CheckMessageIdFile(false, "receiptMessageId", this.messageProcessor.GetRootPartText()) == 1) {
            this.Log(0, PathAndCryptoSupport.JoinPaths<string, string>("Duplicate message detected with Id: ", this.ReceiptMessageId, 391, 416));
          }
        }
      }
      this.Log(1, "Parsing eb message.");
      this.messageProcessor.SetRootElementId(this.TempPath);
      this.messageProcessor.SetDecryptionCertificate(this.GetDecryptionCertificate());
      this.messageProcessor.SetSigningCertificate(this.GetSignerCertificate());
      try {
        // A security failure is recorded as an ebMS error through its code before it is rethrown.
        this.messageProcessor.ProcessSecurityHeaders();
      } catch (ConnectionException ex) {
        this.AddError(ex.ReadErrorCode());
        throw;
      }
      if (this.requireSignature && !this.messageProcessor.HasSignature()) {
        string message = "RequireSignature is set to 'True', but the message is not signed.";
        this.Log(0, message);
        this.AddError(1239);
        throw new ConnectionException(1239, message);
      }
      // Encryption is required only for messages with the UserMessage bit (2). Bare signals pass
      // even with RequireEncryption on.
      if ((this.GetMessageType() & 2) == 2) {
        if (this.connectionOptions.Enabled && !this.messageProcessor.HasDecryptedParts()) {
          string message = "RequireEncryption is set to 'True', but the message is not encrypted.";
          this.Log(0, message);
          this.AddError(1240);
          throw new ConnectionException(1240, message);
        }
      }
      // Set before the payloads are written, so a failed write is not retried by a later call.
      this.ParseState = 2;
      try {
        this.WriteMessageParts();
      } catch (ConnectionException ex) {
        this.AddError(ex.ReadErrorCode());
        throw;
      }
      this.Log(1, "Finished parsing eb message.");
    }
  }

  protected internal void StartLogging() {
    // A non-empty log directory opens the log file and passes the log options and level to the
    // processor. Otherwise the logger path stays cleared.
    this.logger.ClearPath();
    if (!TextHelper2.Matches<string, string>(connectionOptions.Label, "", 244, 195)) {
      this.logger.OpenLogFile(this);
      this.logger.SetEnabled(true);
      this.messageProcessor.SetBoundaryValue(this.SendAck());
      this.messageProcessor.SetLogLevel(this.GetLogLevel());
    } else {
      this.logger.ClearPath();
    }
  }

  private void ParseUserMessage(XmlParser parser, XmlNode userMessage) {
    // A null node is ignored. Otherwise the earlier UserMessage fields are cleared and the
    // UserMessage bit is set.
    if (userMessage == null) {
      return;
    }
    this.ClearUserMessage();
    userMessageFound = true;
    this.Log(2, "Found UserMessage element.");
    this.BufferSize |= 2;
    // An MPC mismatch is only logged, and the received MPC then replaces the configured one.
    if (!EncodingHelper.IsNullOrEmpty(this.Mpc)) {
      string mpc = this.GetAttribute(userMessage, "mpc", true);
      if (!EncodingHelper.EqualsIgnoreCaseText(this.Mpc, mpc)) {
        string message = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("The MPC in the response does not match the MPC in the request: expected: ", this.Mpc, ", but was: ", mpc, 'Ȱ', 532);
        this.Log(0, message);
        this.SetMpc(mpc);
      }
    }
    for (int index = 0; index < userMessage.GetChildTotal(); index++) {
      XmlNode child = (XmlNode)userMessage.GetChildAt(index);
      if (child.MatchesName("MessageInfo")) {
        this.Log(2, "Found MessageInfo element.");
        string messageId = this.GetElementText(child, "MessageId", true);
        // Marked as not explicit, so UpdateMessageId may relocate the log files to the new id.
        this.messageIdSet = false;
        this.UpdateMessageId(messageId);
        this.Timestamp = this.GetElementText(child, "Timestamp", true);
        this.RefToMessageId = this.GetElementText(child, "RefToMessageId", false);
        this.Log(2, MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("\tMessageId: ", this.MessageId, ", Timestamp: ", this.Timestamp, 'ϧ', 963));
        if (!EncodingHelper.IsNullOrEmpty(this.RefToMessageId)) {
          this.Log(2, PathAndCryptoSupport.JoinPaths<string, string>("\tRefToMessageId: ", this.RefToMessageId, 877, 842));
        }
      } else if (child.MatchesName("PartyInfo")) {
        this.Log(2, "Found PartyInfo element.");
        // From and To, each with PartyId and Role, are required. Type is optional.
        XmlNode from = this.GetRequiredElement(child, "From", true);
        this.Log(2, "Found From element in PartyInfo.");
        this.FromParty.SetPartyId(this.GetElementText(from, "PartyId", true));
        this.FromParty.SetRole(this.GetElementText(from, "Role", true));
        this.FromParty.SetPartyType(this.GetAttribute(from, "Type", false));
        string[] parts = new string[6];
        parts[0] = "\tPartyId: ";
        parts[1] = this.FromParty.GetLookupText();
        parts[2] = ", Role: ";
        parts[3] = this.FromParty.GetFrameworkLabel();
        parts[4] = ", @type: ";
        parts[5] = this.FromParty.GetDotNetLabelText();
        this.Log(2, MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 246, 201));
        XmlNode to = this.GetRequiredElement(child, "To", true);
        this.Log(2, "Found To element in PartyInfo.");
        this.ToParty.SetPartyId(this.GetElementText(to, "PartyId", true));
        this.ToParty.SetRole(this.GetElementText(to, "Role", true));
        this.ToParty.SetPartyType(this.GetAttribute(to, "Type", false));
        parts = new string[6];
        parts[0] = "\tPartyId: ";
        parts[1] = this.ToParty.GetLookupText();
        parts[2] = ", Role: ";
        parts[3] = this.ToParty.GetFrameworkLabel();
        parts[4] = ", @type: ";
        parts[5] = this.ToParty.GetDotNetLabelText();
        this.Log(2, MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 903, 952));
      } else if (child.MatchesName("CollaborationInfo")) {
        this.Log(2, "Found CollaborationInfo element.");
        // AgreementRef is optional. Service, Action and ConversationId are required and throw
        // error 1201 when missing.
        XmlNode agreementRef = this.GetRequiredElement(child, "AgreementRef", false);
        if (agreementRef != null) {
          this.Log(2, "Found AgreementRef element.");
          this.AgreementRef = agreementRef.GetTextContent();
          this.AgreementRefType = this.GetAttribute(agreementRef, "type", false);
          this.AgreementRefPmode = this.GetAttribute(agreementRef, "pmode", false);
          string[] parts = new string[6];
          parts[0] = "\tAgreementRef: ";
          parts[1] = this.AgreementRef;
          parts[2] = ", @type: ";
          parts[3] = this.AgreementRefType;
          parts[4] = ", @pmode: ";
          parts[5] = this.AgreementRefPmode;
          this.Log(2, MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 143, 176));
        }
        XmlNode service = this.GetRequiredElement(child, "Service", true);
        this.Log(2, "Found Service element.");
        this.Service = service.GetTextContent();
        this.ServiceType = this.GetAttribute(service, "type", false);
        this.Log(2, MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("\tService: ", this.Service, ", @type: ", this.ServiceType, '̱', 789));
        this.Action = this.GetElementText(child, "Action", true);
        this.Log(2, "Found Action element.");
        this.Log(2, PathAndCryptoSupport.JoinPaths<string, string>("\tAction: ", this.Action, 513, 550));
        this.ConversationId = this.GetElementText(child, "ConversationId", true);
        this.Log(2, "Found ConversationId element.");
        this.Log(2, PathAndCryptoSupport.JoinPaths<string, string>("\tConversationId: ", this.ConversationId, 601, 638));
      } else if (child.MatchesName("MessageProperties")) {
        this.Log(2, "Found MessageProperties element.");
        for (int propertyIndex = 0; propertyIndex < child.GetChildTotal(); propertyIndex++) {
          XmlNode property = (XmlNode)child.GetChildAt(propertyIndex);
          if (property.MatchesName("Property")) {
            this.Log(2, "Found Property element.");
            MessageProperty messageProperty = new MessageProperty(this.GetAttribute(property, "name", true), property.GetTextContent(), this.GetAttribute(property, "type", false));
            SessionHandler.CollectState<ArrayList, object>(this.MessageProperties, messageProperty, 855, 818);
            string[] parts = new string[6];
            parts[0] = "\tName: ";
            parts[1] = messageProperty.GetName();
            parts[2] = ", Value: ";
            parts[3] = messageProperty.GetLookupText();
            parts[4] = ", @type: ";
            parts[5] = messageProperty.GetNamespace();
            this.Log(2, MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 765, 706));
          }
        }
      } else if (child.MatchesName("PayloadInfo")) {
        this.Log(2, "Found PayloadInfo element.");
        for (int partIndex = 0; partIndex < child.GetChildTotal(); partIndex++) {
          XmlNode partInfo = (XmlNode)child.GetChildAt(partIndex);
          if (!partInfo.MatchesName("PartInfo")) {
            continue;
          }
          this.Log(2, "Found PartInfo element.");
          EdiAttachment payload = new EdiAttachment();
          // The href may be missing; an empty href means the SOAP body.
          string href = this.GetAttribute(partInfo, "href", false);
          payload.SetEncoding(href);
          SessionHandler.CollectState<ArrayList, object>(this.Payloads, payload, 176, 213);
          bool mimeTypeFound = false;
          bool fileNameFound = false;
          XmlNode partProperties = this.GetRequiredElement(partInfo, "PartProperties", false);
          if (partProperties != null) {
            this.Log(2, "Found PartProperties element.");
            for (int propertyIndex = 0; propertyIndex < partProperties.GetChildTotal(); propertyIndex++) {
              XmlNode property = (XmlNode)partProperties.GetChildAt(propertyIndex);
              if (!property.MatchesName("Property")) {
                continue;
              }
              this.Log(2, "Found Property element.");
              string propertyName = this.GetAttribute(property, "name", true);
              string propertyValue = property.GetTextContent();
              this.Log(2, MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("\tName: ", propertyName, ", Value: ", propertyValue, 'ϗ', 1011));
              // MimeType, CompressionType and the configured filename property go into dedicated
              // payload fields. Every other property is kept in the payload's own list.
              if (EdiHelpers.AreEquivalent(propertyName, "MimeType")) {
                payload.SetContentType(propertyValue);
                mimeTypeFound = true;
              } else if (EdiHelpers.AreEquivalent(propertyName, "CompressionType")) {
                payload.SetBody(propertyValue);
              } else if (EdiHelpers.AreEquivalent(propertyName, this.Path)) {
                payload.ParseHeaderValue(propertyValue);
                payload.SetContentId(propertyValue);
                fileNameFound = true;
              } else {
                payload.AddProperty(new MessageProperty(propertyName, propertyValue));
              }
            }
          }
          MimeAttachment part = null;
          // Finds the MIME part that holds the data, so its headers can supply values the
          // PartProperties left out.
          if (EncodingHelper.IsNullOrEmpty(href) || TextHelper2.Matches<string, string>(href, "#", 381, 325)) {
            part = (MimeAttachment)this.messageProcessor.GetSoapDocumentPart();
          } else if (TextHelper2.Matches<string, string>(payload.GetEncoding(), "cid:", 16, 40)) {
            part = (MimeAttachment)this.messageProcessor.FindPart(OpmlReader.SliceFrom<string>(payload.GetEncoding(), 4, 338, 348));
          }
          if (part != null) {
            if (!mimeTypeFound) {
              TextBuffer2 contentType = new TextBuffer2();
              part.CopyContentType(contentType);
              if (contentType.GetLength() > 0) {
                payload.SetContentType(contentType.GetText());
              }
            }
            // The file name comes from the part's content name, or from its file-name header when
            // the content name is empty.
            if (!fileNameFound) {
              TextBuffer2 contentName = new TextBuffer2();
              part.CopyContentName(contentName);
              TextBuffer2 fileName = new TextBuffer2();
              part.CopyFileNameHeader(fileName);
              if (contentName.GetLength() <= 0) {
                contentName = fileName;
              }
              if (contentName.GetLength() > 0) {
                payload.SetFileName(contentName.GetText());
                payload.SetContentId(fileName.GetText());
                payload.SetRawValue(fileName.GetText());
              }
            }
          }
          // Marked unmodified so that BuildUserMessage, which skips unmodified payloads, does not
          // send received payloads again.
          payload.SetModified(false);
        }
      } else {
        this.Log(2, "Unknown element " + child.GetPrefix());
      }
    }
  }

  private void ParsePullRequest(XmlParser parser, XmlNode pullRequest) {
    // Attributes are stored among the node's children. The first "mpc" entry becomes the MPC.
    for (int index = 0; index < pullRequest.children.GetCount(); index++) {
      PropertyEntry attribute = (PropertyEntry)pullRequest.children.GetItem(index);
      if (attribute.MatchesKey("mpc")) {
        this.Mpc = attribute.GetContent();
        break;
      }
    }
  }

  protected internal virtual ServiceAction ProcessReceipt(XmlParser parser, XmlNode receipt) {
    // Stores the parser's text for the receipt node as the receipt XML, which ValidateReceipt
    // parses again later.
    this.Receipt.Clear();
    this.Receipt.SetAction(parser.GetTextRange(receipt.endOffset, receipt.version));
    return this.Receipt;
  }

  private ErrorDetail ParseError(XmlNode errorNode) {
    // errorCode and severity are required attributes; the other fields default to empty.
    ErrorDetail error = new ErrorDetail();
    error.SetProtocol(this.GetAttribute(errorNode, "origin", false));
    error.SetCategory(this.GetAttribute(errorNode, "category", false));
    error.SetErrorCode(this.GetAttribute(errorNode, "errorCode", true));
    error.SetSeverity(EbmsMessageHandler.ParseSeverity(this.GetAttribute(errorNode, "severity", true)));
    error.SetReference(this.GetAttribute(errorNode, "refToMessageInError", false));
    error.SetDescription(this.GetElementText(errorNode, "Description", false));
    error.SetOrigin(this.GetElementText(errorNode, "ErrorDetail", false));
    error.SetShortDescription(this.GetAttribute(errorNode, "shortDescription", false));
    return error;
  }

  /// <summary>
  /// Maps an internal error code to an ebMS error. For example, 1239 becomes EBMS:0103
  /// PolicyNoncompliance, 1214 becomes EBMS:0302 InvalidReceipt and unknown codes become EBMS:0004
  /// Other. Only code 1242 refers to PullMessageId.
  /// </summary>
  private void AddError(int code) {
    string errorCode = "";
    string origin = "";
    string shortDescription = "";
    string reference = "";
    string category = "Communication";
    // Added errors always have failure severity and an empty origin.
    int severity = 1;
    if (code == 1225 || code == 1201 || code == 1226 || code == 1231 || code == 1232) {
      errorCode = "EBMS:0009";
      shortDescription = "InvalidHeader";
      category = "Unpackaging";
      reference = this.GetMessageId();
    } else if (code == 1242) {
      errorCode = "EBMS:0101";
      shortDescription = "FailedAuthentication";
      category = "Processing";
      reference = this.GetPullMessageId();
    } else if (code == 1230 || code == 1227 || code == 1229) {
      errorCode = "EBMS:0101";
      shortDescription = "FailedAuthentication";
      category = "Processing";
      reference = this.GetMessageId();
    } else if (code == 1238 || code == 1236) {
      errorCode = "EBMS:0102";
      shortDescription = "FailedDecryption";
      category = "Processing";
      reference = this.GetMessageId();
    } else if (code == 1220) {
      errorCode = "EBMS:0303";
      shortDescription = "DecompressionFailure";
      category = "Communication";
      reference = this.GetMessageId();
    } else if (code == 1239 || code == 1240) {
      errorCode = "EBMS:0103";
      shortDescription = "PolicyNoncompliance";
      category = "Processing";
      reference = this.GetMessageId();
    } else if (code == 1214 || code == 1240) {
      errorCode = "EBMS:0302";
      shortDescription = "InvalidReceipt";
      category = "Communication";
      reference = this.GetMessageId();
    } else {
      errorCode = "EBMS:0004";
      shortDescription = "Other";
      category = "Content";
      reference = this.GetMessageId();
    }
    ErrorDetail error = new ErrorDetail(errorCode, severity, origin, shortDescription);
    error.SetReference(reference);
    error.SetCategory(category);
    SessionHandler.CollectState<ArrayList, object>(this.Errors, error, 845, 808);
  }

  private void WriteError(XmlStreamWriter writer, ErrorDetail error) {
    // Only errorCode and severity are always written. The other attributes and elements appear
    // only when not empty.
    writer.WriteStartElement("eb3:Error", EbmsNamespace);
    writer.WriteAttributeString("errorCode", "", error.GetOsMajorVersion());
    writer.WriteAttributeString("severity", "", EbmsMessageHandler.FormatSeverity(error.GetSeverity()));
    if (!EncodingHelper.IsNullOrEmpty(error.GetProtocol())) {
      writer.WriteAttributeString("origin", "", error.GetProtocol());
    }
    if (!EncodingHelper.IsNullOrEmpty(error.GetCategory())) {
      writer.WriteAttributeString("category", "", error.GetCategory());
    }
    if (!EncodingHelper.IsNullOrEmpty(error.GetReference())) {
      writer.WriteAttributeString("refToMessageInError", "", error.GetReference());
    }
    if (!EncodingHelper.IsNullOrEmpty(error.GetShortDescription())) {
      writer.WriteAttributeString("shortDescription", "", error.GetShortDescription());
    }
    if (!EncodingHelper.IsNullOrEmpty(error.GetDescription())) {
      writer.WriteElementString("eb3:Description", EbmsNamespace, error.GetDescription());
    }
    if (!EncodingHelper.IsNullOrEmpty(error.GetOrigin())) {
      writer.WriteElementString("eb3:ErrorDetail", EbmsNamespace, error.GetOrigin());
    }
    writer.ThrowPendingErrors();
  }

  private void WriteSignalMessage(XmlStreamWriter writer, string content, string messageId, string timestamp, string refToMessageId, bool writeErrors) {
    // Writes nothing when there is neither content nor any error.
    if (EncodingHelper.IsNullOrEmpty(content) && this.Errors.GetCount() == 0) {
      return;
    }
    writer.WriteStartElement("eb3:SignalMessage", EbmsNamespace);
    writer.WriteStartElement("eb3:MessageInfo", EbmsNamespace);
    writer.WriteElementString("eb3:Timestamp", EbmsNamespace, timestamp);
    writer.WriteElementString("eb3:MessageId", EbmsNamespace, messageId);
    if (!EncodingHelper.IsNullOrEmpty(refToMessageId)) {
      writer.WriteElementString("eb3:RefToMessageId", EbmsNamespace, refToMessageId);
    }
    writer.ThrowPendingErrors();
    // For error signals each Error is written. Otherwise the content string is inserted as raw
    // XML.
    if (writeErrors) {
      for (int index = 0; index < this.Errors.GetCount(); index++) {
        this.WriteError(writer, (ErrorDetail)this.Errors.GetItem(index));
      }
    } else {
      writer.WriteRaw(content);
    }
    writer.ThrowPendingErrors();
  }

  private void BuildUserMessage(XmlStreamWriter writer, SoapSecurityEncoder encoder, string refToMessageId) {
    this.Log(1, "Started building user message.");
    // With no payloads, no UserMessage element is written at all, even when the caller asked for
    // one.
    if (this.Payloads == null || this.Payloads.GetCount() <= 0) {
      return;
    }
    // Both parties, Service and Action must be set, or error 1210 is thrown.
    if (this.FromParty == null || EncodingHelper.IsNullOrEmpty(this.FromParty.GetLookupText()) || EncodingHelper.IsNullOrEmpty(this.FromParty.GetFrameworkLabel())) {
      throw new ConnectionException(1210, "Id and Role of AS4From are required.");
    }
    if (this.ToParty == null || EncodingHelper.IsNullOrEmpty(this.ToParty.GetLookupText()) || EncodingHelper.IsNullOrEmpty(this.ToParty.GetFrameworkLabel())) {
      throw new ConnectionException(1210, "Id and Role of AS4To are required.");
    }
    if (EncodingHelper.IsNullOrEmpty(this.Service)) {
      throw new ConnectionException(1210, "Service is required.");
    }
    if (EncodingHelper.IsNullOrEmpty(this.Action)) {
      throw new ConnectionException(1210, "ServiceAction is required.");
    }
    writer.WriteStartElement("eb3:UserMessage", EbmsNamespace);
    if (!EncodingHelper.IsNullOrEmpty(this.Mpc)) {
      writer.WriteAttributeString("mpc", "", this.Mpc);
    }
    // A parsed or empty id is replaced with a fresh one, since only SetMessageId marks an id as
    // explicit.
    if (EncodingHelper.IsNullOrEmpty(this.MessageId) || !this.messageIdSet) {
      string messageId = this.NewMessageId();
      this.UpdateMessageId(messageId);
    }
    this.Log(2, PathAndCryptoSupport.JoinPaths<string, string>("Building UserMessage at id: ", this.MessageId, 990, 1017));
    this.Log(2, "Building MessageInfo element.");
    writer.WriteStartElement("eb3:MessageInfo", EbmsNamespace);
    writer.WriteElementString("eb3:Timestamp", EbmsNamespace, this.NewTimestamp());
    writer.WriteElementString("eb3:MessageId", EbmsNamespace, this.MessageId);
    // Profile 1 omits RefToMessageId.
    if (this.Profile != 1) {
      if (!EncodingHelper.IsNullOrEmpty(refToMessageId)) {
        writer.WriteElementString("eb3:RefToMessageId", EbmsNamespace, refToMessageId);
      }
    }
    this.Log(2, PathAndCryptoSupport.JoinPaths<string, string>("Building UserMessage with RefToMessageId: ", refToMessageId, 709, 738));
    writer.ThrowPendingErrors();
    this.Log(2, "Building PartyInfo element.");
    writer.WriteStartElement("eb3:PartyInfo", EbmsNamespace);
    writer.WriteStartElement("eb3:From", EbmsNamespace);
    writer.WriteStartElement("eb3:PartyId", EbmsNamespace);
    if (!EncodingHelper.IsNullOrEmpty(this.FromParty.GetDotNetLabelText())) {
      writer.WriteAttributeString("eb3:type", EbmsNamespace, this.FromParty.GetDotNetLabelText());
    }
    writer.ParseInt(this.FromParty.GetLookupText());
    writer.ThrowPendingErrors();
    writer.WriteElementString("eb3:Role", EbmsNamespace, this.FromParty.GetFrameworkLabel());
    writer.ThrowPendingErrors();
    writer.WriteStartElement("eb3:To", EbmsNamespace);
    writer.WriteStartElement("eb3:PartyId", EbmsNamespace);
    if (!EncodingHelper.IsNullOrEmpty(this.ToParty.GetDotNetLabelText())) {
      writer.WriteAttributeString("eb3:type", EbmsNamespace, this.ToParty.GetDotNetLabelText());
    }
    writer.ParseInt(this.ToParty.GetLookupText());
    writer.ThrowPendingErrors();
    writer.WriteElementString("eb3:Role", EbmsNamespace, this.ToParty.GetFrameworkLabel());
    writer.ThrowPendingErrors();
    writer.ThrowPendingErrors();
    this.Log(2, "Building CollaborationInfo element.");
    writer.WriteStartElement("eb3:CollaborationInfo", EbmsNamespace);
    if (!EncodingHelper.IsNullOrEmpty(this.AgreementRef)) {
      writer.WriteStartElement("eb3:AgreementRef", EbmsNamespace);
      if (!EncodingHelper.IsNullOrEmpty(this.AgreementRefType)) {
        writer.WriteAttributeString("eb3:type", EbmsNamespace, this.AgreementRefType);
      }
      if (!EncodingHelper.IsNullOrEmpty(this.AgreementRefPmode)) {
        writer.WriteAttributeString("eb3:pmode", EbmsNamespace, this.AgreementRefPmode);
      }
      writer.ParseInt(this.AgreementRef);
      writer.ThrowPendingErrors();
    }
    writer.WriteStartElement("eb3:Service", EbmsNamespace);
    if (!EncodingHelper.IsNullOrEmpty(this.ServiceType)) {
      writer.WriteAttributeString("type", "", this.ServiceType);
    }
    writer.ParseInt(this.Service);
    writer.ThrowPendingErrors();
    writer.WriteElementString("eb3:Action", EbmsNamespace, this.Action);
    // Profile 1 writes an empty ConversationId. Otherwise ConversationId is used, with MessageId
    // as the fallback.
    if (this.Profile == 1) {
      writer.WriteElementString("eb3:ConversationId", EbmsNamespace, "");
    } else {
      writer.WriteElementString("eb3:ConversationId", EbmsNamespace, EncodingHelper.IsNullOrEmpty(this.ConversationId) ? this.MessageId : this.ConversationId);
    }
    writer.ThrowPendingErrors();
    if (this.MessageProperties != null && this.MessageProperties.GetCount() > 0) {
      this.Log(2, "Building MessageProperties element.");
      writer.WriteStartElement("eb3:MessageProperties", EbmsNamespace);
      for (int index = 0; index < this.MessageProperties.GetCount(); index++) {
        MessageProperty property = (MessageProperty)this.MessageProperties.GetItem(index);
        writer.WriteStartElement("eb3:Property", EbmsNamespace);
        writer.WriteAttributeString("eb3:name", EbmsNamespace, property.GetName());
        if (!EncodingHelper.IsNullOrEmpty(property.GetNamespace())) {
          writer.WriteAttributeString("eb3:type", EbmsNamespace, property.GetNamespace());
        }
        writer.ParseInt(property.GetLookupText());
        writer.ThrowPendingErrors();
      }
      writer.ThrowPendingErrors();
    }
    this.Log(2, "Building PayloadInfo element.");
    writer.WriteStartElement("eb3:PayloadInfo", EbmsNamespace);
    EdiAttachment bodyPayload = null;
    // Outside profile 1, the first modified payload that is XML and has no content id is put in
    // the SOAP body. The other payloads get new content ids.
    bool noBodyPayload = this.Profile == 1;
    for (int index = 0; index < this.Payloads.GetCount(); index++) {
      EdiAttachment payload = (EdiAttachment)this.Payloads.GetItem(index);
      if (!payload.IsModified()) {
        continue;
      }
      if (EncodingHelper.IsNullOrEmpty(payload.GetEncoding())) {
        if (!noBodyPayload && bodyPayload == null && MimeAttachment.IsXmlContentType(payload.GetDotNetLabelText())) {
          payload.SetEncoding("");
          bodyPayload = payload;
        } else {
          payload.SetEncoding(this.NewContentId());
        }
      }
      writer.WriteStartElement("eb3:PartInfo", EbmsNamespace);
      if (!EncodingHelper.IsNullOrEmpty(payload.GetEncoding())) {
        writer.WriteAttributeString("href", "", PathAndCryptoSupport.JoinPaths<string, string>("cid:", payload.GetEncoding(), 361, 334));
      }
      writer.WriteStartElement("eb3:PartProperties", EbmsNamespace);
      ArrayList properties = new ElementList();
      // With format 1, payloads are gzipped unless they are XML and CompressXmlPayloads is off.
      // For example, with that option off a text/xml payload stays plain while a binary one is
      // compressed.
      if (this.GetCompressionFormat() == 1) {
        if (!MimeAttachment.IsXmlContentType(payload.GetDotNetLabelText()) || connectionOptions.UseSsl) {
          SessionHandler.CollectState<ArrayList, object>(properties, new MessageProperty("CompressionType", "application/gzip"), 70, 35);
          payload.SetStored(true);
          payload.SetBody("application/gzip");
        }
      }
      if (!EncodingHelper.IsNullOrEmpty(payload.GetDotNetLabelText())) {
        SessionHandler.CollectState<ArrayList, object>(properties, new MessageProperty("MimeType", payload.GetDotNetLabelText()), 478, 443);
      }
      // Properties are written in this order: CompressionType, MimeType, the payload's own
      // properties and then the filename property.
      if (payload.GetPropertyCount() > 0) {
        ((ElementList)properties).AddRange(payload.GetProperties());
      }
      for (int propertyIndex = 0; propertyIndex < ((ElementList)properties).GetCount(); propertyIndex++) {
        MessageProperty property = (MessageProperty)((ElementList)properties).GetItem(propertyIndex);
        writer.WriteStartElement("eb3:Property", EbmsNamespace);
        writer.WriteAttributeString("name", "", property.GetName());
        writer.ParseInt(property.GetLookupText());
        writer.ThrowPendingErrors();
      }
      if (!EncodingHelper.IsNullOrEmpty(this.Path)) {
        writer.WriteStartElement("eb3:Property", EbmsNamespace);
        writer.WriteAttributeString("name", "", this.Path);
        writer.ParseInt(payload.GetFileName());
        writer.ThrowPendingErrors();
      }
      writer.ThrowPendingErrors();
      writer.ThrowPendingErrors();
    }
    writer.ThrowPendingErrors();
    writer.ThrowPendingErrors();
    this.Log(2, "UserMessage XML is ready. Starting to build SOAP message");
    // The second pass builds a MIME part for each modified payload, in the same order as the
    // PartInfo entries.
    for (int index = 0; index < this.Payloads.GetCount(); index++) {
      EdiAttachment payload = (EdiAttachment)this.Payloads.GetItem(index);
      if (!payload.IsModified()) {
        continue;
      }
      MimeAttachment part = null;
      object input = null;
      bool ownsInput = false;
      if (!EncodingHelper.IsNullOrEmpty(payload.GetRawValue())) {
        // A file to compress is opened here. The handler owns that stream and closes it after
        // compressing.
        if (payload.IsStored()) {
          part = new MimeAttachment();
          part.BeginPart(this.TempPath);
          ownsInput = true;
          try {
            input = new FileReadStream(payload.GetRawValue());
          } catch (System.IO.FileNotFoundException) {
            this.Log(0, "Error opening file to compress.");
            throw new ConnectionException(1221, PathAndCryptoSupport.JoinPaths<string, string>("Input file not found: ", payload.GetRawValue(), 751, 712));
          }
        } else {
          // An uncompressed file payload is streamed from its path by the part itself in file
          // mode. When there is no content id, a GetTimestamp value is used.
          part = new MimeAttachment(payload.GetRawValue());
          part.BeginPart(this.TempPath);
          part.SetContentMode(4);
          string contentId = payload.GetEncoding();
          if (EncodingHelper.IsNullOrEmpty(contentId)) {
            contentId = XmlSecurityHelper.GetTimestamp();
          }
          part.SetContentId(contentId);
        }
      } else {
        part = new MimeAttachment();
        part.BeginPart(this.TempPath);
        // Data that is not a file comes from the payload's stream or, when there is no stream,
        // from its byte content. Failing to set content throws error 1224.
        input = payload.GetHeader();
        if ((StreamWrapper)input != null) {
          part.SetPendingFile((StreamWrapper)input);
        } else {
          try {
            part.WriteBytes(payload.GetContent());
          } catch (ConnectionException) {
            throw new ConnectionException(1224, Asn1BitString.JoinValues<object, object, object>("Error setting content for data at index ", (object)index, " .", 31, 127));
          }
        }
      }
      part.SetCloseEnabled(base.IsClosed);
      part.SetContentId(payload.GetEncoding());
      part.SetContentType(payload.GetDotNetLabelText());
      // The part is flagged whenever encryption certificates are configured.
      part.SetTransformed(this.Options.GetCount() > 0);
      // The body payload's text becomes the encoder's body and the part becomes the SOAP document
      // part instead of an attachment.
      if ((object)payload == (object)bodyPayload) {
        TextBuffer2 body = new TextBuffer2();
        part.WriteBody(body);
        encoder.AddBodyText(body.GetText());
        if (ownsInput && (StreamWrapper)input != null) {
          try {
            ((StreamWrapper)input).Flush();
          } catch (System.IO.IOException) {
            this.Log(0, "Error closing file stream.");
          }
        }
        encoder.SetSoapDocumentPart(part);
      } else {
        part.SetContentName(payload.GetFileName());
        part.SetFileNameHeader(payload.GetFileName());
        // Compressed data is gzipped in 4096-byte blocks into a temporary stream. That stream is
        // rewound and becomes the part's output, typed by the compression type.
        if (payload.IsStored()) {
          TempBackedStream compressed = new TempBackedStream(this.TempPath, "");
          if ((StreamWrapper)input == null) {
            input = new ByteArrayStream(payload.GetContent());
          }
          GzipWriterStream gzip = new GzipWriterStream(compressed.CreateReader());
          try {
            try {
              byte[] buffer = new byte[4096];
              while (true) {
                int read = ((StreamWrapper)input).Read(buffer);
                if (read <= 0) {
                  gzip.Flush();
                  break;
                }
                gzip.WriteBlock(buffer, 0, read);
              }
            } catch (System.IO.IOException) {
              this.Log(0, "Error compressing file.");
              throw new ConnectionException(1222, "Error compressing file.");
            }
          } finally {
            if (ownsInput && (StreamWrapper)input != null) {
              try {
                ((StreamWrapper)input).Flush();
              } catch (System.IO.IOException) {
                this.Log(0, "Error closing file stream.");
              }
            }
          }
          compressed.Rewind();
          // When streams are to be closed after processing, the original pending file is closed;
          // otherwise it is just detached.
          if (base.IsClosed) {
            part.ClosePendingFile();
          } else {
            part.SetPendingFile(null);
          }
          part.SetOutputStream(compressed);
          part.SetContentType(payload.GetBody());
        }
        encoder.GetAllParts().Add(part);
      }
    }
    this.Log(1, "Finished building user message.");
  }

  private void BuildReceipt(string refToMessageId, string originalMessage, string signatureHeader) {
    // The referenced id is stored with SetService. The receipt XML ends up in Action.
    this.Receipt.Clear();
    this.Receipt.SetService(refToMessageId);
    XmlStreamWriter writer = new XmlStreamWriter(this, ((SessionBase)this).syncObject);
    writer.StringToString("");
    writer.AddSignedElementId("");
    writer.WriteStartElement("eb3:Receipt", EbmsNamespace);
    XmlParser parser = new XmlParser(this, ((SessionBase)this).syncObject);
    parser.SetBuildDom(true);
    XmlNode reference = null;
    // A given signature header is searched first. If it has no Reference, the original message is
    // parsed instead, and its UserMessage is quoted.
    if (!EncodingHelper.IsNullOrEmpty(signatureHeader)) {
      parser.AppendString(signatureHeader);
      reference = parser.FindNode("/Security/Signature/SignedInfo/Reference");
      if (reference == null) {
        parser.FinalizeParser();
        parser.SetBuildDom(true);
        parser.AppendString(originalMessage);
      }
    } else {
      parser.AppendString(originalMessage);
      reference = parser.FindNode("/Envelope/Header/Security/Signature/SignedInfo/Reference");
    }
    // Signed case: each Reference element is copied unchanged into its own
    // MessagePartNRInformation. ValidateReceipt on the other side compares these entries.
    if (reference != null) {
      writer.WriteStartElement("ebbp:NonRepudiationInformation", EbbpNamespace);
      XmlNode signedInfo = (XmlNode)reference.GetParent();
      for (int index = 0; index < signedInfo.GetChildTotal(); index++) {
        XmlNode child = (XmlNode)signedInfo.GetChildAt(index);
        if (child.MatchesName("Reference")) {
          writer.WriteStartElement("ebbp:MessagePartNRInformation", EbbpNamespace);
          writer.WriteRaw(parser.GetTextRange(child.startOffset, child.position));
          writer.ThrowPendingErrors();
        }
      }
      writer.ThrowPendingErrors();
    } else {
      XmlNode userMessage = parser.FindNode("/Envelope/Header/Messaging/UserMessage");
      // Without a signature, the original must contain a UserMessage, or error 1205 is thrown.
      if (userMessage == null) {
        this.Log(0, "Unknown orginal message.");
        throw new ConnectionException(1205, "Unknown original message.");
      }
      writer.WriteRaw(parser.GetTextRange(userMessage.startOffset, userMessage.position));
    }
    writer.CloseAllElements();
    this.Receipt.SetAction(EncodingHelper.DecodeAsciiText(writer.IsDeliveryMode()));
  }

  private int CheckMessageIdFile(bool create, string idName, string content) {
    // Returns 1 when the id file exists and 0 when it was just created. It returns 2 in every
    // other case, including exceptions and a lookup without create.
    try {
      string directory = EnumParser.TrimText<string>(this.GetResponseFileName(), 703, 693);
      // A trailing separator is removed. For example, "logs/" becomes "logs", and the path becomes
      // "logs" plus the separator plus the id text.
      if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(directory, "\\", 823, '̪') || MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(directory, "/", 347, 'ņ')) {
        directory = EncodingHelper.Substring(directory, 0, EncodeStream.GetStringLength<string>(directory, 76, 123) - 1);
      }
      TextBuffer3 path = new TextBuffer3();
      path.AppendString(PathAndCryptoSupport.JoinPaths<string, string>(directory, FileWrapper.DirectorySeparator, 478, 505));
      // WriteTransactionId adds the id part. For names it does not produce, the result is 2.
      if (this.WriteTransactionId(path, idName)) {
        FileWrapper file = new FileWrapper(path.ToText());
        if (file.Exists()) {
          return 1;
        }
        if (create && file.TryCreateNewFile()) {
          StreamWrapper stream = null;
          try {
            // The file is created first. It is filled only when content is not empty, and on a
            // write failure it is removed again.
            if (content != null && EncodeStream.GetStringLength<string>(content, 552, 543) > 0) {
              stream = new FileWriteStream(file);
              stream.Write(EncodingHelper.EncodeAsciiText(file.GetName()));
              stream.Close();
              stream.Flush();
              stream = null;
            }
          } catch (System.Exception) {
            if (stream != null) {
              stream.Flush();
            }
            file.TryRemove();
            return 2;
          }
          return 0;
        }
      }
    } catch (System.Exception) {
    }
    return 2;
  }

  private string NewContentId() {
    // Joins the GetTimestamp value, "@" and IdRight.
    return TransferPump.ReplaceText<string, string, string>(XmlSecurityHelper.GetTimestamp(), "@", this.GetIdRight(), '\u009C', '\u0097');
  }

  private string NewMessageId() {
    return TransferPump.ReplaceText<string, string, string>(XmlSecurityHelper.GetTimestamp(), "@", this.GetIdRight(), '\u0088', '\u0083');
  }

  private string NewTimestamp() {
    return XmlSecurityHelper.GetConfigValue();
  }

  private void UpdateMessageId(string messageId) {
    // Nothing happens when the id is unchanged or there is no logger.
    if (TextHelper2.Matches<string, string>(messageId, this.MessageId, 1001, 990) || this.logger == null) {
      return;
    }
    this.MessageId = messageId;
    // The log files move only when the log directory or file name contains %messageid% and the id
    // was not set explicitly.
    if (!Extensions.MatchesValue<string, string>(TransferEventsBase.EncodeValue<string>(this.connectionOptions.Label, 'Ϗ', 980), "%messageid%", 976, 967) && !Extensions.MatchesValue<string, string>(TransferEventsBase.EncodeValue<string>(this.connectionOptions.Domain, '͍', 854), "%messageid%", 596, 579)) {
      return;
    }
    if (this.messageIdSet) {
      return;
    }
    string oldDirectory = this.GetResponseFileName();
    string oldLogPath = this.GetLogPath();
    // The log file is reopened so its path picks up the new id.
    this.logger.ClearPath();
    this.logger.OpenLogFile(this);
    if (!TextHelper2.Matches<string, string>(oldLogPath, this.GetLogPath(), 718, 761)) {
      FileWrapper newLog = new FileWrapper(this.GetLogPath());
      string newName = newLog.GetName();
      FileWrapper oldFolder = new FileWrapper(oldDirectory);
      FileWrapper[] files = (FileWrapper[])oldFolder.GetChildFiles();
      // Every file in the old directory is copied under the new log name, keeping its extension.
      // For example, "old.log" and "old.xml" become "new.log" and "new.xml". The old folder is
      // removed if the directory changed.
      for (int index = 0; index < files.Length; index++) {
        string fileName = files[index].GetName();
        string extension = EncodingHelper.SubstringFrom(fileName, SocketSupport.IndexOfChar<string>(fileName, '.', 834, 772));
        FileWrapper target = new FileWrapper(this.GetResponseFileName(), PathAndCryptoSupport.JoinPaths<string, string>(newName, extension, 628, 595));
        if (!TextHelper2.Matches<string, string>(target.GetName(), fileName, 494, 473)) {
          if (target.Exists()) {
            target.TryRemove();
          }
          files[index].TryCopyTo(target);
        }
      }
      if (!this.GetResponseFileName().Equals(oldDirectory)) {
        oldFolder.TryRemove();
      }
    }
  }

  private void ParseSignalMessage(XmlParser parser, XmlNode signalMessage) {
    if (signalMessage == null) {
      return;
    }
    this.Log(2, "Found SignalMessage element.");
    string messageId = "";
    string timestamp = "";
    string refToMessageId = "";
    bool isError = false;
    bool isPullRequest = false;
    // Starts from the current Receipt, so a signal without a Receipt child still stores its
    // reference there.
    ServiceAction receipt = this.Receipt;
    for (int index = 0; index < signalMessage.GetChildTotal(); index++) {
      XmlNode child = (XmlNode)signalMessage.GetChildAt(index);
      if (child.MatchesName("MessageInfo")) {
        this.Log(2, "Found MessageInfo element.");
        messageId = this.GetElementText(child, "MessageId", true);
        timestamp = this.GetElementText(child, "Timestamp", true);
        refToMessageId = this.GetElementText(child, "RefToMessageId", false);
        this.Log(2, MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("\tMessageId: ", messageId, ", Timestamp: ", timestamp, 'ũ', 333));
        if (!EncodingHelper.IsNullOrEmpty(refToMessageId)) {
          this.Log(2, PathAndCryptoSupport.JoinPaths<string, string>("\tRefToMessageId: ", refToMessageId, 925, 954));
        }
      } else if (child.MatchesName("Error")) {
        this.BufferSize |= 8;
        isError = true;
        this.Log(2, "Found Error element.");
        ErrorDetail error = this.ParseError(child);
        // The error first takes the signal's RefToMessageId. Its own refToMessageInError attribute
        // overrides it when present.
        error.SetReference(refToMessageId);
        string errorReference = this.GetAttribute(child, "refToMessageInError", false);
        if (!EncodingHelper.IsNullOrEmpty(errorReference)) {
          error.SetReference(errorReference);
        }
        SessionHandler.CollectState<ArrayList, object>(this.Errors, error, 280, 381);
        // Disabled so that RemoveEmptyErrors keeps received errors out of outgoing error signals.
        error.SetEnabled(false);
        string[] parts = new string[6];
        parts[0] = "\t@errorCode: ";
        parts[1] = error.GetOsMajorVersion();
        parts[2] = ", @severity: ";
        parts[3] = EbmsMessageHandler.FormatSeverity(error.GetSeverity());
        parts[4] = ", Description: ";
        parts[5] = error.GetDescription();
        this.Log(2, MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 93, 98));
      } else if (child.MatchesName("PullRequest")) {
        this.BufferSize |= 1;
        isPullRequest = true;
        this.ParsePullRequest(parser, child);
      } else if (child.MatchesName("Receipt")) {
        this.BufferSize |= 4;
        receipt = this.ProcessReceipt(parser, child);
      } else {
        this.Log(2, PathAndCryptoSupport.JoinPaths<string, string>("Unknown element ", child.GetPrefix(), 117, 82));
      }
    }
    // The signal's id and timestamp go to the error fields when an Error was seen, then to the
    // pull fields, and otherwise to the receipt fields.
    if (isError) {
      this.ErrorMessageId = messageId;
      this.ErrorTimestamp = timestamp;
    } else if (isPullRequest) {
      this.PullMessageId = messageId;
      this.PullTimestamp = timestamp;
    } else {
      this.ReceiptMessageId = messageId;
      this.ReceiptTimestamp = timestamp;
      receipt.SetService(refToMessageId);
    }
  }

  private void ClearUserMessage() {
    // Also empties requestHeaders, so the headers of a previous message are not reused.
    this.MessageId = "";
    this.Timestamp = "";
    this.RefToMessageId = "";
    this.FromParty.GetOsMajorVersion();
    this.ToParty.GetOsMajorVersion();
    this.AgreementRef = "";
    this.AgreementRefType = "";
    this.AgreementRefPmode = "";
    this.Service = "";
    this.ServiceType = "";
    this.Action = "";
    this.ConversationId = "";
    ListClearer.ClearList<ArrayList>(this.MessageProperties, 'Ɉ', 'ț');
    ListClearer.ClearList<ArrayList>(this.Payloads, 'ú', '©');
    this.requestHeaders.Clear();
  }

  private void SaveAsyncReceiptInfo(string fileName, string content) {
    // Does nothing when no directory is set. A missing directory is created.
    if (EncodingHelper.IsNullOrEmpty(this.asyncReceiptInfoDir)) {
      return;
    }
    FileWrapper directory = new FileWrapper(this.asyncReceiptInfoDir);
    if (!directory.IsDirectory()) {
      directory.TryCreateDirectory();
    }
    // A file name that would resolve outside the directory throws error 1215.
    if (!EbmsMessageHandler.IsInsideDirectory(directory.GetPath(), fileName)) {
      this.Log(0, "Error saving data to AsyncReceiptInfoDir.");
      throw new ConnectionException(1215, "Error saving data to AsyncReceiptInfoDir.");
    }
    FileWrapper file = new FileWrapper(directory.GetPath(), fileName);
    StreamWrapper stream = null;
    try {
      try {
        // Overwrites any earlier file for the same id. I/O failures become error 1215.
        stream = new FileWriteStream(file, false);
        stream.Write(EncodingHelper.EncodeAsciiText(content));
        stream.Close();
        stream.Flush();
      } catch (System.IO.FileNotFoundException) {
        this.Log(0, "Error saving data to AsyncReceiptInfoDir (File not found).");
        throw new ConnectionException(1215, "Error saving data to AsyncReceiptInfoDir (File not found).");
      } catch (System.IO.IOException) {
        this.Log(0, "Error saving data to AsyncReceiptInfoDir.");
        throw new ConnectionException(1215, "Error saving data to AsyncReceiptInfoDir.");
      }
    } finally {
      if (stream != null) {
        try {
          stream.Flush();
        } catch (System.IO.IOException) {
        }
      }
    }
  }

  private string ReadAsyncReceiptInfo(string fileName) {
    // Returns an empty string when no directory is set, the directory is missing, the name
    // resolves outside it or IsReadOnly reports false for the file.
    if (EncodingHelper.IsNullOrEmpty(this.asyncReceiptInfoDir)) {
      return "";
    }
    FileWrapper directory = new FileWrapper(this.asyncReceiptInfoDir);
    if (!directory.IsDirectory()) {
      return "";
    }
    if (!EbmsMessageHandler.IsInsideDirectory(directory.GetPath(), fileName)) {
      return "";
    }
    FileWrapper file = new FileWrapper(directory.GetPath(), fileName);
    if (!file.IsReadOnly()) {
      return "";
    }
    FileReadStream stream = null;
    try {
      stream = new FileReadStream(file);
      byte[] buffer = new byte[4096];
      TextBuffer2 text = new TextBuffer2();
      // Reads 4096-byte blocks while the stream reports available bytes. Read failures become
      // error 1216.
      while (stream.GetAvailable() > 0) {
        int read = stream.Read(buffer);
        if (read <= 0) {
          break;
        }
        text.F(buffer, read);
      }
      return text.GetText();
    } catch (System.IO.FileNotFoundException) {
      this.Log(0, "Error reading data from AsyncReceiptInfoDir (File not found).");
      throw new ConnectionException(1216, "Error reading data from AsyncReceiptInfoDir (File not found).");
    } catch (System.IO.IOException) {
      this.Log(0, "Error reading data from AsyncReceiptInfoDir.");
      throw new ConnectionException(1216, "Error reading data from AsyncReceiptInfoDir.");
    } finally {
      if (stream != null) {
        try {
          stream.Flush();
        } catch (System.IO.IOException) {
        }
      }
    }
  }

  private string LoadOriginalMessage(string messageId) {
    // Uses the same "<id>.msg" naming as SaveOriginalMessage and DeleteAsyncReceiptInfo.
    return this.ReadAsyncReceiptInfo(PathAndCryptoSupport.JoinPaths<string, string>(messageId, ".msg", 9, 46));
  }

  private void DeleteAsyncReceiptInfo(string messageId) {
    // Returns silently under the same conditions as ReadAsyncReceiptInfo.
    string fileName = PathAndCryptoSupport.JoinPaths<string, string>(messageId, ".msg", 978, 1013);
    if (EncodingHelper.IsNullOrEmpty(this.asyncReceiptInfoDir)) {
      return;
    }
    FileWrapper directory = new FileWrapper(this.asyncReceiptInfoDir);
    if (!directory.IsDirectory()) {
      return;
    }
    if (!EbmsMessageHandler.IsInsideDirectory(directory.GetPath(), fileName)) {
      return;
    }
    FileWrapper file = new FileWrapper(directory.GetPath(), fileName);
    if (!file.IsReadOnly()) {
      return;
    }
    file.TryRemove();
  }

  private static bool IsInsideDirectory(string directoryPath, string fileName) {
    // Both paths are resolved to full form before comparing. For example, with base "/in/",
    // "a.msg" passes, while "../a.msg" resolves to "/a.msg" and fails.
    try {
      string basePath = System.IO.Path.GetFullPath(directoryPath);
      string separator = System.IO.Path.DirectorySeparatorChar.ToString();
      if (!basePath.EndsWith(separator)) {
        basePath += separator;
      }
      string filePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, fileName));
      // The comparison ignores case. A name that resolves to the directory itself, such as an
      // empty string, fails the length test, and any exception also fails.
      return filePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) && filePath.Length > basePath.Length;
    } catch (System.Exception) {
      return false;
    }
  }

  protected internal void RemoveEmptyErrors() {
    // Walks backwards so that removals do not shift the indexes still to be visited.
    for (int index = this.Errors.GetCount() - 1; index >= 0; index--) {
      if (!((ErrorDetail)this.Errors.GetItem(index)).IsEnabled()) {
        AlgorithmSequence.RemoveItem<object, ArrayList>(this.Errors, (object)index, '¬', '\u008E');
      }
    }
  }

  protected internal void SaveOriginalMessage(string message) {
    // Saves nothing when no directory is set or the message has no UserMessage. Otherwise the file
    // is named after the message's MessageId.
    if (EncodingHelper.IsNullOrEmpty(this.GetAsyncReceiptInfoDir())) {
      return;
    }
    XmlParser parser = new XmlParser(null, new object());
    parser.SetBuildDom(true);
    parser.AppendString(message);
    string userMessagePath = "/Envelope/Header/Messaging/UserMessage";
    if (parser.ExistsNode(userMessagePath)) {
      XmlNode userMessage = parser.FindNode(userMessagePath);
      string messageId = XmlSecurityHelper.FindElementText(userMessage, "MessageId", EbmsNamespace);
      this.SaveAsyncReceiptInfo(PathAndCryptoSupport.JoinPaths<string, string>(messageId, ".msg", 874, 845), message);
    }
  }

  protected internal void Log(int level, string message) {
    // Messages above the configured level are dropped before any output.
    if (level > this.GetLogLevel()) {
      return;
    }
    // Writes a "[LEVEL]message" line with the ".log" extension, only when a logger exists and the
    // processor reports the "log" category enabled.
    if (this.logger != null && this.messageProcessor.IsLogCategoryEnabled("log")) {
      LogFile log = this.logger;
      string extension = ".log";
      string[] parts = new string[5];
      parts[0] = "[";
      parts[1] = EbmsMessageHandler.LogLevelName(level);
      parts[2] = "]";
      parts[3] = message;
      parts[4] = SessionBase.NewLine;
      log.WriteText(extension, MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 759, 712));
    }
    // Every message at or below the level also goes to CancelQuery, prefixed with the handler name
    // in brackets. Subclasses may override it.
    this.CancelQuery(EbmsMessageHandler.LogLevelName(level), MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("[", this.connectionOptions.Host, "]", message, '\u0006', 34));
  }

  protected internal string GetElementText(XmlNode parent, string name, bool required) {
    // An optional element that is missing yields an empty string.
    XmlNode element = this.GetRequiredElement(parent, name, required);
    return element != null ? element.GetTextContent() : "";
  }

  protected internal XmlNode GetRequiredElement(XmlNode parent, string name, bool required) {
    // A missing required element throws error 1201. A missing optional one returns null.
    object element = parent.FindChild(name);
    if ((XmlNode)element == null && required) {
      throw new ConnectionException(1201, TransferPump.ReplaceText<string, string, string>("The ", name, " element is REQUIRED.", '0', ';'));
    }
    return (XmlNode)element;
  }

  protected internal string GetAttribute(XmlNode element, string name, bool required) {
    // Attributes are looked up among the element's children, and the first key match wins. A
    // missing required attribute throws error 1201; a missing optional one yields "".
    PropertyEntry attribute = null;
    for (int index = 0; index < element.children.GetCount(); index++) {
      if (((PropertyEntry)element.children.GetAt(index)).MatchesKey(name)) {
        attribute = (PropertyEntry)element.children.GetAt(index);
        break;
      }
    }
    if (attribute == null && required) {
      throw new ConnectionException(1201, TransferPump.ReplaceText<string, string, string>("The ", name, " attribute is REQUIRED.", 'ʻ', 'ʰ'));
    }
    return attribute == null ? "" : attribute.GetContent();
  }
  
  /// <summary>
  /// Converts logging levels to strings
  /// </summary>
  public static string LogLevelName(int level) {
    string name;
    switch (level) {
    case 2:
      name = "DEBUG";
      break;
    case 1:
      name = "INFO";
      break;
    case 0:
      name = "ERROR";
      break;
    default:
      name = "";
      break;
    }
    return name;
  }
  
  /// <summary>
  /// Converts strings to ebXML error levels
  /// </summary>
  public static int ParseSeverity(string severity) {
    // Unrecognized or empty severity text falls back to 0 (warning).
    int level;
    if (EdiHelpers.AreEquivalent(severity, "warning")) {
      level = 0;
    } else if (EdiHelpers.AreEquivalent(severity, "failure")) {
      level = 1;
    } else {
      level = 0;
    }
    return level;
  }
  
  /// <summary>
  /// Converts ebXML error levels to their corresponding strings.
  /// </summary>
  public static string FormatSeverity(int severity) {
    string name;
    switch (severity) {
    case 0:
      name = "WARNING";
      break;
    case 1:
      name = "FAILURE";
      break;
    default:
      name = "";
      break;
    }
    return name;
  }

  /// <summary>
  /// This does nothing here. Log calls it with every message that passes the level filter.
  /// </summary>
  public virtual void CancelQuery(string level, string message) {
  }

  public virtual void ExecuteQuery(string name, string type, string key, string value) {
    // Copies the handler's current decryption certificate into messageProcessor when the callback
    // is invoked.
    this.messageProcessor.SetDecryptionCertificate(this.GetDecryptionCertificate());
  }

  public virtual void BeginQuery(string name, string type, string value) {
    // Copies the handler's current signer certificate into messageProcessor when the callback is
    // invoked.
    this.messageProcessor.SetSigningCertificate(this.GetSignerCertificate());
  }

  public virtual void BindParameters(string name, string[] values, string type, bool[] flags) {
  }

  public virtual void SetOption(int code, string value) {
  }

  public void SetLogDirectory(string directory) {
    // The log directory is stored in connectionOptions.Label. StartLogging opens a log only when
    // it is not empty.
    this.connectionOptions.Label = directory;
  }

  public string GetResponseFileName() {
    string fileName;
    // Returns the custom file name once the logger has a path, and the log directory before that.
    // Duplicate detection and log relocation use the result as a directory.
    if (this.logger.IsPathSet()) {
      fileName = this.logFileName;
    } else {
      fileName = this.connectionOptions.Label;
    }
    return fileName;
  }

  public void SetCustomHeaderPrefix(string fileName) {
    this.logFileName = fileName;
  }

  public string GetLogPath() {
    return this.logger.GetPath();
  }

  public virtual bool WriteTransactionId(TextBuffer3 buffer, string name) {
    // Only a name equal to "MessageId", ignoring case, yields an id, so other names return false.
    // An empty MessageId is first replaced by a new generated id.
    string id = null;
    if (EncodingHelper.EqualsIgnoreCaseText(name, "MessageId")) {
      if (EncodingHelper.IsNullOrEmpty(this.MessageId)) {
        this.MessageId = this.NewMessageId();
      }
      id = this.MessageId;
    }
    if (EncodingHelper.IsNullOrEmpty(id)) {
      return false;
    }
    int start = 0;
    // Enclosing angle brackets are removed. For example, "<abc@h>" becomes "abc@h" and is appended
    // as "{" plus the encoded text plus "}".
    if (EncodeStream.GetStringLength<string>(id, 570, 525) > 0 && DotStuffedReader.CharAt<string>(id, 0, 'Ç', 215) == '<') {
      start++;
    }
    int end = EncodeStream.GetStringLength<string>(id, 31, 40);
    if (DotStuffedReader.CharAt<string>(id, end - 1, 'ƶ', 422) == '>') {
      end--;
    }
    id = EncodingHelper.Substring(id, start, end);
    buffer.AppendString("{" + ProfileManager.EncodePartnerName(id) + "}");
    return true;
  }

  public string GetDataDirectory() {
    // The data directory is kept in connectionOptions.Password. WriteMessageParts writes payload
    // files there.
    return connectionOptions.Password;
  }

  public void SetDataDirectory(string directory) {
    this.connectionOptions.Password = directory;
  }

  public string GetPullMessageId() {
    return this.PullMessageId;
  }

  public void SetPullMessageId(string messageId) {
    this.PullMessageId = messageId;
  }

  public bool GetCompressXmlPayloads() {
    // The CompressXmlPayloads setting is kept in connectionOptions.UseSsl and is on by default.
    return connectionOptions.UseSsl;
  }

  public void SetCompressXmlPayloads(bool compress) {
    this.connectionOptions.UseSsl = compress;
  }

  public bool GetCloseStreamAfterProcessing() {
    return base.IsClosed;
  }

  public void SetCloseStreamAfterProcessing(bool close) {
    base.IsClosed = close;
  }

  public string GetIdRight() {
    return this.idRight;
  }

  public void SetIdRight(string idRight) {
    this.idRight = idRight;
  }

  public int GetLogLevel() {
    return this.logLevel;
  }

  public void SetLogLevel(int level) {
    // Values outside 0 to 2 throw error 1223 and leave the level unchanged.
    if (level < 0 || level > 2) {
      throw new ConnectionException(1223, "Only 0, 1 or 2 is valid for log level.");
    }
    this.logLevel = level;
  }

  public bool GetRequireEncryption() {
    return connectionOptions.Enabled;
  }

  public void SetRequireEncryption(bool require) {
    this.connectionOptions.Enabled = require;
  }

  public bool GetRequireSignature() {
    return this.requireSignature;
  }

  public void SetRequireSignature(bool require) {
    this.requireSignature = require;
  }

  public void SetTokenPassword(string password) {
    this.tokenPassword = password;
  }

  public string GetTokenPassword() {
    return this.tokenPassword;
  }

  public void SetTokenPasswordType(int type) {
    // The token password type is kept in MaxBatchSize and passed to SetPasswordTypeIndex.
    this.MaxBatchSize = type;
  }

  public int GetTokenPasswordType() {
    return this.MaxBatchSize;
  }

  public void SetTokenUser(string user) {
    // The token user is kept in connectionOptions.Filter. A non-empty user makes BuildSoapMessage
    // require a password.
    this.connectionOptions.Filter = user;
  }

  public string GetTokenUser() {
    return connectionOptions.Filter;
  }

  public bool GetUseNonce() {
    // The UseNonce setting is kept in connectionOptions.Verbose and is on by default.
    return connectionOptions.Verbose;
  }

  public void SetUseNonce(bool useNonce) {
    this.connectionOptions.Verbose = useNonce;
  }

  internal static void SetUserAgent<TRequest, TValue>(TRequest request, TValue userAgent, char seed1, char seed2) where TRequest : HttpWebRequest where TValue : class
  {
    // A userAgent that is not a string sets UserAgent to null.
    request.UserAgent = userAgent as string;
  }

  #endregion

  internal sealed class ParserContext {
    internal TextBuffer2 Text;
    internal bool Flag;
    internal int[] Indexes;
    internal TextBuffer2 Buffer;
    internal bool Enabled;
    internal EdiWriter2 Definition;
    internal NodeCursor Cursor;
    internal CursorFactory Factory;
    internal ParserContext() {
    }
  }

  internal sealed class LookupContext {
    internal TypedTable<string, string> Table;
    internal XmlStreamParser Parser;
    internal LookupContext() {
    }
  }


    internal sealed class OperationInfoState
    {
        internal XmlStreamParser Parser;
        internal TypedTable<string, string> CompileOptions;
    }
}
}
