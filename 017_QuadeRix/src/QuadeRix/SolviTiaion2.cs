using System;
using nsoftware.Sys.Internal.Public;

namespace QuadeRix {
	/// <summary>
	/// Wraps a single ReadTableCommand held in a HandlerHolder. Every public member forwards to
	/// that handler or to one of its certificate or attribute objects. A ConnectionException from a
	/// setter or action is rethrown as ErrorCodeException2, so callers only see that one exception
	/// type from those paths.
	/// </summary>
	internal class SolviTiaion2 : ResultHandler, IClientSession, IDisposable {
		internal sealed class ConnectionState2 {
			internal TextBuffer2 buffer;
			internal int code;
			internal bool flag;
			internal EdiParserBase parser;
			internal SchemaRuleSet rules;
		}
  private IConnectionErrorSink eventSink;
  private CallbackBase.HandlerHolder holder = new CallbackBase.HandlerHolder();

  public SolviTiaion2()
      : this(null) {
  }

  /// <summary>
  /// The handler is created with this object passed twice, so it can raise its callbacks back
  /// through OnMessage, OnData, OnStatus and OnError. eventSink is stored before the handler is
  /// built, so a callback raised while the handler is being set up already reaches the listener.
  /// </summary>
  public SolviTiaion2(IConnectionErrorSink eventSink) {
    // The handler slot is cleared first. If construction throws, the slot stays null instead of
    // holding a half-built handler.
    holder.Handler = null;
    this.eventSink = eventSink;
    // Any ConnectionException during setup is swallowed. The object is then still created, but
    // with a null or partly configured handler. Later calls through holder.Handler will then fail
    // with NullReferenceException rather than ErrorCodeException2.
    try {
      holder.Handler = new ReadTableCommand(this, this);

      // These are the starting defaults: row limit 0, empty field, option and table name strings,
      // row skip 0, and a timeout of 60. They run in this order, so a failure part way through
      // leaves the earlier values applied and skips the rest.
      holder.Handler.SetRowLimit(0);
      holder.Handler.SetFields("");
      holder.Handler.SetOptions("");
      holder.Handler.SetRowSkip(0);
      holder.Handler.SetTableName("");
      holder.Handler.SetTimeout(60);
    }
    catch (ConnectionException) {}
  }

  /// <summary>
  /// Disposing twice is harmless, because the handler is nulled after its first Dispose. After
  /// Dispose, every member that reaches through holder.Handler throws NullReferenceException. None
  /// of them check for a disposed state.
  /// </summary>
  public void Dispose() {
    if (holder.Handler != null) {
      holder.Handler.Dispose();
      holder.Handler = null;
    }
  }

  /// <summary>
  /// Replaces the listener for all later callbacks. Passing null silences the callbacks, because
  /// each On* method checks for null before forwarding.
  /// </summary>
  public void SetListener(IConnectionErrorSink p) {
    eventSink = p;
  }

  public bool IsOpen() {
    // Getters do not wrap exceptions the way setters do. Whatever the handler throws here reaches
    // the caller unchanged.
    bool retval = holder.Handler.IsConnected();
    return retval;
  }

  /// <summary>
  /// Returns the handler's row limit. It is the same value that SetTimeout writes.
  /// </summary>
  public int GetStatus() {
    int retval = holder.Handler.GetRowLimit();
    return retval;
  }

  /// <summary>
  /// Writes the row limit, not the handler's timeout. The handler's timeout is set through
  /// SetBufferLimit.
  /// </summary>
  public void SetTimeout(int p) {
    try {
      holder.Handler.SetRowLimit(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetServerName() {
    string retval = holder.Handler.GetAttachments();
    return retval;
  }

  /// <summary>
  /// Writes the field list read back by the handler. GetServerName reads a different handler value,
  /// GetAttachments, so a set-then-get round trip is not expected to return the same string.
  /// </summary>
  public void SetServerName(string p) {
    try {
      holder.Handler.SetFields(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetUserName() {
    string retval = holder.Handler.GetOptions();
    return retval;
  }

  public void SetUserName(string p) {
    try {
      holder.Handler.SetOptions(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  /// <summary>
  /// The channel members index into the list returned by HasValidHeader. The list is fetched again
  /// on every call, so an index that was valid for GetChannelCount may not be valid later if the
  /// list changes in between. An out-of-range index throws from the list indexer and is not
  /// wrapped.
  /// </summary>
  public int GetChannelCount() {
    int retval = holder.Handler.HasValidHeader().Count;
    return retval;
  }

  public int GetChannelFlags(int index) {
    // Each element is cast to DbColumn. An element of another type throws InvalidCastException,
    // which is not caught here.
    int retval = ((DbColumn)holder.Handler.HasValidHeader()[index]).GetColumnType();
    return retval;
  }

  public int GetChannelSize(int index) {
    int retval = ((DbColumn)holder.Handler.HasValidHeader()[index]).GetMaxLength();
    return retval;
  }

  public string GetChannelName(int index) {
    string retval = ((DbColumn)holder.Handler.HasValidHeader()[index]).GetName();
    return retval;
  }

  public int GetChannelTimeout(int index) {
    int retval = ((DbColumn)holder.Handler.HasValidHeader()[index]).GetIndex();
    return retval;
  }

  public void SetChannelOption(int index, int p) {
    try {
      ((DbColumn)holder.Handler.HasValidHeader()[index]).SetIndex(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public byte[] GetChannelData(int index) {
    byte[] retval = ((DbColumn)holder.Handler.HasValidHeader()[index]).GetData();
    return retval;
  }

  public string GetChannelText(int index) {
    string retval;
    try {
      // The column bytes are decoded to text using the handler's signing certificate object as the
      // second argument to CodecHelper.GetString. This runs inside the try, so a
      // ConnectionException raised while decoding is wrapped.
      retval = CodecHelper.GetString(((DbColumn)holder.Handler.HasValidHeader()[index]).GetData(), ((SessionBase)holder.Handler).GetSigningCertificate());
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
    return retval;
  }

  public void SetChannelData(int index, byte[] p) {
    try {
      ((DbColumn)holder.Handler.HasValidHeader()[index]).SetRawBytes(p != null ? (byte[])p.Clone() : null);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetChannelRange(int index, byte[] p, int startPos, int length) {
    try {
      ((DbColumn)holder.Handler.HasValidHeader()[index]).SetRawBytes(EncodingHelper.SliceBytes(p, startPos, length));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetChannelText(int index, string p) {
    try {
      ((DbColumn)holder.Handler.HasValidHeader()[index]).SetRawBytes(EncodingHelper.EncodeDefault(p));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public int GetBufferCount() {
    int retval = holder.Handler.GetExportParams();
    return retval;
  }

  public byte[] GetBufferData() {
    byte[] retval = holder.Handler.GetTimeoutValue();
    return retval;
  }

  public int GetBufferSize() {
    int retval = holder.Handler.GetHashAlgorithm();
    return retval;
  }

  /// <summary>
  /// Sets the handler's row index. GetBufferSize reads a different value, so a set-then-get round
  /// trip is not expected to match.
  /// </summary>
  public void SetBufferSize(int p) {
    try {
      holder.Handler.SetRowIndex(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public int GetPendingCount() {
    int retval = holder.Handler.GetRowSkip();
    return retval;
  }

  /// <summary>
  /// Writes the row skip, which GetPendingCount reads back. The constructor sets it to 0 by
  /// default.
  /// </summary>
  public void SetPendingLimit(int p) {
    try {
      holder.Handler.SetRowSkip(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  /// <summary>
  /// The Host, Server, State, Session and Client getters cast the handler to RfcConnection and read
  /// its system attributes. If the handler is not an RfcConnection, the cast throws
  /// InvalidCastException, and this is not wrapped.
  /// </summary>
  public string GetHostName() {
    string retval = ((RfcConnection)holder.Handler).GetSystemAttributes().GetDestination();
    return retval;
  }

  public string GetHostAddress() {
    string retval = ((RfcConnection)holder.Handler).GetSystemAttributes().GetOwnHost();
    return retval;
  }

  public string GetHostLabel() {
    string retval = ((RfcConnection)holder.Handler).GetSystemAttributes().GetPartnerHost();
    return retval;
  }

  public string GetHostAlias() {
    string retval = ((RfcConnection)holder.Handler).GetSystemAttributes().GetSystemNumber();
    return retval;
  }

  public string GetHostDomain() {
    string retval = ((RfcConnection)holder.Handler).GetSystemAttributes().GetSystemId();
    return retval;
  }

  public string GetHostPath() {
    string retval = ((RfcConnection)holder.Handler).GetSystemAttributes().GetClient();
    return retval;
  }

  public string GetHostRealm() {
    string retval = ((RfcConnection)holder.Handler).GetSystemAttributes().GetUser();
    return retval;
  }

  public string GetHostTag() {
    string retval = ((RfcConnection)holder.Handler).GetSystemAttributes().GetLanguage();
    return retval;
  }

  public int GetServerTypeCode() {
    int retval = ((RfcConnection)holder.Handler).GetSystemAttributes().GetPartnerType();
    return retval;
  }

  /// <summary>
  /// Converts the numeric code into its name. Only codes 0 to 5 are known. Any other code raises a
  /// ConnectionException, which is wrapped as ErrorCodeException2, instead of returning a fallback
  /// name.
  /// </summary>
  public string GetServerType() {
    try {
      int value = GetServerTypeCode();
      switch (value) {
        case 0:
        return "UNKNOWN";

        case 1:
        return "R2SERVER";

        case 2:
        return "R3SERVER";

        case 3:
        return "EXTERNAL";

        case 4:
        return "REGISTERED_EXTERNAL";

        case 5:
        return "SHM";

        default:
        throw new ConnectionException("The Enum value '" + value + "' is invalid.");
      }
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetServerHost() {
    string retval = ((RfcConnection)holder.Handler).GetSystemAttributes().GetIsoLanguage();
    return retval;
  }

  public int GetServerPort() {
    int retval = ((RfcConnection)holder.Handler).GetSystemAttributes().GetCodepage();
    return retval;
  }

  public string GetServerRoot() {
    string retval = ((RfcConnection)holder.Handler).GetSystemAttributes().GetPartnerCodepage();
    return retval;
  }

  public string GetServerAlias() {
    string retval = ((RfcConnection)holder.Handler).GetSystemAttributes().GetRelease();
    return retval;
  }

  public int GetStateCode() {
    int retval = ((RfcConnection)holder.Handler).GetSystemAttributes().GetRfcType();
    return retval;
  }

  /// <summary>
  /// Uses the same code-to-name table as GetServerType, applied to GetStateCode. Its case 4 returns
  /// the string exactly as written. Callers that compare against this string must use that exact
  /// spelling.
  /// </summary>
  public string GetState() {
    try {
      int value = GetStateCode();
      switch (value) {
        case 0:
        return "UNKNOWN";

        case 1:
        return "R2SERVER";

        case 2:
        return "R3SERVER";

        case 3:
        return "EXTERNAL";

        case 4:
        return "REGESTERED_EXTERNAL";

        case 5:
        return "SHM";

        default:
        throw new ConnectionException("The Enum value '" + value + "' is invalid.");
      }
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetSessionName() {
    string retval = ((RfcConnection)holder.Handler).GetSystemAttributes().GetPartnerRelease();
    return retval;
  }

  public int GetSessionCode() {
    int retval = ((RfcConnection)holder.Handler).GetSystemAttributes().GetPasswordState();
    return retval;
  }

  /// <summary>
  /// Only session codes 0 to 3 are mapped. Any other value throws ErrorCodeException2.
  /// </summary>
  public string GetSessionState() {
    try {
      int value = GetSessionCode();
      switch (value) {
        case 0:
        return "STATE_UNKNOWN";

        case 1:
        return "STATE_OK";

        case 2:
        return "STATE_EXPIRED";

        case 3:
        return "STATE_CANT_BE_CHANGED";

        default:
        throw new ConnectionException("The Enum value '" + value + "' is invalid.");
      }
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetSessionKey() {
    string retval = ((RfcConnection)holder.Handler).GetSystemAttributes().GetKernelRelease();
    return retval;
  }

  public int GetClientCode() {
    int retval = ((RfcConnection)holder.Handler).GetSystemAttributes().GetRfcRole();
    return retval;
  }

  /// <summary>
  /// Only client codes 0 to 2 are mapped. Any other value throws ErrorCodeException2.
  /// </summary>
  public string GetClientType() {
    try {
      int value = GetClientCode();
      switch (value) {
        case 0:
        return "UNKNOWN";

        case 1:
        return "CLIENT";

        case 2:
        return "SERVER";

        default:
        throw new ConnectionException("The Enum value '" + value + "' is invalid.");
      }
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetClientName() {
    string retval = ((RfcConnection)holder.Handler).GetSystemAttributes().GetConversationId();
    return retval;
  }

  public int GetClientLevel() {
    int retval = ((RfcConnection)holder.Handler).GetSystemAttributes().GetTraceLevel();
    return retval;
  }

  public bool IsClientActive() {
    bool retval = ((RfcConnection)holder.Handler).GetSystemAttributes().GetTrace();
    return retval;
  }

  public string GetClientLabel() {
    string retval = ((RfcConnection)holder.Handler).GetSystemAttributes().GetProgramName();
    return retval;
  }

  /// <summary>
  /// Installs default ConnectionSettings2 on the handler. Despite the method name, no connection is
  /// opened here.
  /// </summary>
  public void Connect() {
    try {
      holder.Handler.SetSettings(new ConnectionSettings2());
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  /// <summary>
  /// Installs ConnectionSettings2 built from the four arguments. They are passed in order:
  /// configuration string, password, parent, and configuration file path.
  /// </summary>
  public void ConnectWithCredentials(string configurationString, string password, string parent, string configurationFilePath) {
    try {
      holder.Handler.SetSettings(new ConnectionSettings2(configurationString, password, parent, configurationFilePath));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  /// <summary>
  /// The Auth members work on the settings object returned by LoadLibraryPath, so the getters and
  /// setters act on whatever settings were most recently installed by Connect or
  /// ConnectWithCredentials.
  /// </summary>
  public string GetAuthUser() {
    string retval = holder.Handler.LoadLibraryPath().GetClient();
    return retval;
  }

  public void SetAuthUser(string p) {
    try {
      holder.Handler.LoadLibraryPath().SetClient(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public int GetAuthCode() {
    int retval = holder.Handler.LoadLibraryPath().GetConnectionType();
    return retval;
  }

  /// <summary>
  /// Maps codes 0 to 4 to their names. Any other value throws ErrorCodeException2. SetAuthMethod
  /// uses the same numbering, so the two must be changed together.
  /// </summary>
  public string GetAuthMethod() {
    try {
      int value = GetAuthCode();
      switch (value) {
        case 0:
        return "NET_WEAVER";

        case 1:
        return "CLASSIC";

        case 2:
        return "CLASSIC_UNICODE";

        case 3:
        return "SOAP";

        case 4:
        return "JAVA_CONNECTOR";

        default:
        throw new ConnectionException("The Enum value '" + value + "' is invalid.");
      }
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetAuthCode(int p) {
    try {
      holder.Handler.LoadLibraryPath().SetConnectionType(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  /// <summary>
  /// A null string is rejected before parsing. After EnumParser.TrimText, the value must match one
  /// of the names exactly, including case. Any other value throws ErrorCodeException2 and leaves
  /// the current code unchanged.
  /// </summary>
  public void SetAuthMethod(string p) {
    try {
      if (p == null) {
        throw new ConnectionException("The Enum string value can't be null.");
      }
      // Each matched name goes through SetAuthCode. An exception from that call is already an
      // ErrorCodeException2 and passes through the outer catch unchanged.
      switch (EnumParser.TrimText(p, 325, 332)) {
        case "NET_WEAVER":
        SetAuthCode(0);
        break;

        case "CLASSIC":
        SetAuthCode(1);
        break;

        case "CLASSIC_UNICODE":
        SetAuthCode(2);
        break;

        case "SOAP":
        SetAuthCode(3);
        break;

        case "JAVA_CONNECTOR":
        SetAuthCode(4);
        break;

        default:
        throw new ConnectionException("The Enum string value '" + p + "' is invalid.");
      }
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetAuthToken() {
    string retval = holder.Handler.LoadLibraryPath().GetDestination();
    return retval;
  }

  public void SetAuthToken(string p) {
    try {
      holder.Handler.LoadLibraryPath().SetDestination(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  /// <summary>
  /// This getter and SetAuthPassword act on different settings members: GetFrameworkLabel versus
  /// SetGatewayHost. A value written through the setter is not necessarily what this getter
  /// returns.
  /// </summary>
  public string GetAuthPassword() {
    string retval = holder.Handler.LoadLibraryPath().GetFrameworkLabel();
    return retval;
  }

  public void SetAuthPassword(string p) {
    try {
      holder.Handler.LoadLibraryPath().SetGatewayHost(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetAuthDomain() {
    string retval = holder.Handler.LoadLibraryPath().GetGatewayService();
    return retval;
  }

  public void SetAuthDomain(string p) {
    try {
      holder.Handler.LoadLibraryPath().SetGatewayService(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetAuthRealm() {
    string retval = holder.Handler.LoadLibraryPath().GetLookupText();
    return retval;
  }

  /// <summary>
  /// Writes the application server host. GetAuthRealm reads GetLookupText, so the two do not form a
  /// round trip.
  /// </summary>
  public void SetAuthRealm(string p) {
    try {
      holder.Handler.LoadLibraryPath().SetAppServerHost(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetAuthScope() {
    string retval = holder.Handler.LoadLibraryPath().GetLanguage();
    return retval;
  }

  public void SetAuthScope(string p) {
    try {
      holder.Handler.LoadLibraryPath().SetLanguage(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetAuthKey() {
    string retval = holder.Handler.LoadLibraryPath().GetPassword();
    return retval;
  }

  public void SetAuthKey(string p) {
    try {
      holder.Handler.LoadLibraryPath().SetPassword(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetAuthSecret() {
    string retval = holder.Handler.LoadLibraryPath().GetAuxiliaryText();
    return retval;
  }

  public void SetAuthSecret(string p) {
    try {
      holder.Handler.LoadLibraryPath().SetAuxiliaryText(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public int GetAuthLevel() {
    int retval = holder.Handler.LoadLibraryPath().GetSystemNumber();
    return retval;
  }

  public void SetAuthLevel(int p) {
    try {
      holder.Handler.LoadLibraryPath().SetSystemNumber(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetAuthIssuer() {
    string retval = holder.Handler.LoadLibraryPath().GetUser();
    return retval;
  }

  public void SetAuthIssuer(string p) {
    try {
      holder.Handler.LoadLibraryPath().SetUser(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  /// <summary>
  /// Installs an empty CertificateRecord through SetFunction. The Remote members act on the
  /// handler's GetEncryptionType object, so they reflect the record installed here only if the
  /// handler connects the two.
  /// </summary>
  public void Reset() {
    try {
      holder.Handler.SetFunction(new CertificateRecord());
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetValue(string p) {
    try {
      holder.Handler.SetFunction(new CertificateRecord(p));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetData(byte[] p) {
    try {
      // The byte arrays in this group of setters are cloned before being handed to
      // CertificateRecord, so later changes by the caller do not affect it. Null stays null.
      holder.Handler.SetFunction(new CertificateRecord(p != null ? (byte[])p.Clone() : null));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  /// <summary>
  /// storeType uses the same numbering as GetKeyStoreType: 0 is USER through 17 is XMLBLOB. store
  /// is a store name, and subject selects the certificate within it.
  /// </summary>
  public void SetRecord(int storeType, string store, string password, string subject) {
    try {
      holder.Handler.SetFunction(new CertificateRecord(storeType, store, password, subject));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetRecordWithData(int storeType, string store, string password, byte[] encoded) {
    try {
      holder.Handler.SetFunction(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])encoded.Clone() : null));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetRecordBytes(int storeType, byte[] store, string password, string subject) {
    try {
      holder.Handler.SetFunction(new CertificateRecord(storeType, store != null ? (byte[])store.Clone() : null, password, subject));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetRecordBlob(int storeType, byte[] store, string password, byte[] encoded) {
    try {
      holder.Handler.SetFunction(new CertificateRecord(storeType, store != null ? (byte[])store.Clone() : null, password, encoded != null ? (byte[])encoded.Clone() : null));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetRemoteName() {
    string retval = holder.Handler.GetEncryptionType().GetValidFromText();
    return retval;
  }

  public byte[] GetRemoteData() {
    byte[] retval = holder.Handler.GetEncryptionType().GetExportData();
    return retval;
  }

  public void SetRemoteData(byte[] p) {
    try {
      // Loads certificate data into the existing encryption-type object in place. It does not
      // replace the object.
      holder.Handler.GetEncryptionType().LoadFromData(p != null ? (byte[])p.Clone() : null);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetRemoteRange(byte[] p, int startPos, int length) {
    try {
      holder.Handler.GetEncryptionType().LoadFromData(EncodingHelper.SliceBytes(p, startPos, length));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetRemoteText(string p) {
    try {
      holder.Handler.GetEncryptionType().LoadFromData(EncodingHelper.EncodeDefault(p));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetRemoteAddress() {
    string retval = holder.Handler.GetEncryptionType().GetValidToText();
    return retval;
  }

  public string GetRemoteLabel() {
    string retval = holder.Handler.GetEncryptionType().GetEnhancedKeyUsage();
    return retval;
  }

  public void SetRemoteLabel(string p) {
    try {
      holder.Handler.GetEncryptionType().SetEnhancedKeyUsage(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetRemoteAlias() {
    string retval = holder.Handler.GetEncryptionType().GetSshPublicKey();
    return retval;
  }

  public string GetRemoteTag() {
    string retval = holder.Handler.GetEncryptionType().GetSerialNumber();
    return retval;
  }

  public string GetRemotePath() {
    string retval = holder.Handler.GetEncryptionType().GetTextData();
    return retval;
  }

  public bool IsRemoteActive() {
    bool retval = holder.Handler.GetEncryptionType().HasPrivateKey();
    return retval;
  }

  public string GetRemoteHost() {
    string retval = holder.Handler.GetEncryptionType().GetKeyContainer();
    return retval;
  }

  public string GetRemoteDomain() {
    string retval = holder.Handler.GetEncryptionType().GetCharData();
    return retval;
  }

  public string GetRemoteRealm() {
    string retval = holder.Handler.GetEncryptionType().GetKeyAlgorithmName();
    return retval;
  }

  public void SetRemoteKey(string p) {
    try {
      holder.Handler.GetEncryptionType().SetKeyAlgorithm(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public int GetRemoteCount() {
    int retval = holder.Handler.GetEncryptionType().GetVersion();
    return retval;
  }

  public string GetRemoteSecret() {
    string retval = holder.Handler.GetEncryptionType().GetFriendlyName();
    return retval;
  }

  public string GetRemoteIssuer() {
    string retval = holder.Handler.GetEncryptionType().GetSubjectSummary();
    return retval;
  }

  public byte[] GetRemoteBytes() {
    byte[] retval = holder.Handler.GetEncryptionType().GetStoreBytes();
    return retval;
  }

  public void SetRemoteBytes(byte[] p) {
    try {
      holder.Handler.GetEncryptionType().SetStoreData(p != null ? (byte[])p.Clone() : null);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetRemoteBlockRange(byte[] p, int startPos, int length) {
    try {
      holder.Handler.GetEncryptionType().SetStoreData(EncodingHelper.SliceBytes(p, startPos, length));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetRemoteBlock(string p) {
    try {
      holder.Handler.GetEncryptionType().SetStoreData(EncodingHelper.EncodeDefault(p));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetRemoteToken() {
    string retval = holder.Handler.GetEncryptionType().GetDotNetLabelText();
    return retval;
  }

  public void SetRemoteToken(string p) {
    try {
      holder.Handler.GetEncryptionType().SetStorePath(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public int GetKeyStoreCode() {
    int retval = holder.Handler.GetEncryptionType().GetStoreType();
    return retval;
  }

  /// <summary>
  /// Covers store codes 0 to 17. The same table is repeated in GetKeyStoreRemoteType,
  /// GetKeyStoreRemoteTypeValue and the three string setters, so a new store type has to be added
  /// in all six places.
  /// </summary>
  public string GetKeyStoreType() {
    try {
      int value = GetKeyStoreCode();
      switch (value) {
        case 0:
        return "USER";

        case 1:
        return "MACHINE";

        case 2:
        return "PFXFILE";

        case 3:
        return "PFXBLOB";

        case 4:
        return "JKSFILE";

        case 5:
        return "JKSBLOB";

        case 6:
        return "PEMKEY_FILE";

        case 7:
        return "PEMKEY_BLOB";

        case 8:
        return "PUBLIC_KEY_FILE";

        case 9:
        return "PUBLIC_KEY_BLOB";

        case 10:
        return "SSHPUBLIC_KEY_BLOB";

        case 11:
        return "P7BFILE";

        case 12:
        return "P7BBLOB";

        case 13:
        return "SSHPUBLIC_KEY_FILE";

        case 14:
        return "PPKFILE";

        case 15:
        return "PPKBLOB";

        case 16:
        return "XMLFILE";

        case 17:
        return "XMLBLOB";

        default:
        throw new ConnectionException("The Enum value '" + value + "' is invalid.");
      }
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetKeyStoreCode(int p) {
    try {
      holder.Handler.GetEncryptionType().SetStoreType(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  /// <summary>
  /// A null string is rejected. The trimmed value must match a name exactly, or ErrorCodeException2
  /// is thrown and the store type is left as it was.
  /// </summary>
  public void SetKeyStoreType(string p) {
    try {
      if (p == null) {
        throw new ConnectionException("The Enum string value can't be null.");
      }
      switch (EnumParser.TrimText(p, 244, 253)) {
        case "USER":
        SetKeyStoreCode(0);
        break;

        case "MACHINE":
        SetKeyStoreCode(1);
        break;

        case "PFXFILE":
        SetKeyStoreCode(2);
        break;

        case "PFXBLOB":
        SetKeyStoreCode(3);
        break;

        case "JKSFILE":
        SetKeyStoreCode(4);
        break;

        case "JKSBLOB":
        SetKeyStoreCode(5);
        break;

        case "PEMKEY_FILE":
        SetKeyStoreCode(6);
        break;

        case "PEMKEY_BLOB":
        SetKeyStoreCode(7);
        break;

        case "PUBLIC_KEY_FILE":
        SetKeyStoreCode(8);
        break;

        case "PUBLIC_KEY_BLOB":
        SetKeyStoreCode(9);
        break;

        case "SSHPUBLIC_KEY_BLOB":
        SetKeyStoreCode(10);
        break;

        case "P7BFILE":
        SetKeyStoreCode(11);
        break;

        case "P7BBLOB":
        SetKeyStoreCode(12);
        break;

        case "SSHPUBLIC_KEY_FILE":
        SetKeyStoreCode(13);
        break;

        case "PPKFILE":
        SetKeyStoreCode(14);
        break;

        case "PPKBLOB":
        SetKeyStoreCode(15);
        break;

        case "XMLFILE":
        SetKeyStoreCode(16);
        break;

        case "XMLBLOB":
        SetKeyStoreCode(17);
        break;

        default:
        throw new ConnectionException("The Enum string value '" + p + "' is invalid.");
      }
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetKeyStoreData() {
    string retval = holder.Handler.GetEncryptionType().GetSubjectName();
    return retval;
  }

  public void SetKeyStoreData(string p) {
    try {
      holder.Handler.GetEncryptionType().LoadBySubject(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetKeyStoreName() {
    string retval = holder.Handler.GetEncryptionType().GetSubjectAltNameText();
    return retval;
  }

  public string GetKeyStorePath() {
    string retval = holder.Handler.GetEncryptionType().GetThumbprintText();
    return retval;
  }

  public string GetKeyStoreAlias() {
    string retval = holder.Handler.GetEncryptionType().GetIssuerText();
    return retval;
  }

  public string GetKeyStoreLabel() {
    string retval = holder.Handler.GetEncryptionType().GetKeyUsageText();
    return retval;
  }

  public void SetKeyStoreLabel(string p) {
    try {
      holder.Handler.GetEncryptionType().SetKeyUsageText(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public int GetKeyStoreCount() {
    int retval = holder.Handler.GetEncryptionType().GetKeyUsageFlags();
    return retval;
  }

  public void SetKeyStoreCount(int p) {
    try {
      holder.Handler.GetEncryptionType().SetKeyUsageFlags(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetKeyStoreRoot() {
    string retval = holder.Handler.GetEncryptionType().GetPrivateKeyName();
    return retval;
  }

  /// <summary>
  /// Installs an empty record through SetCurrentFunction, which is separate from the SetFunction
  /// path used by Reset and the SetRecord methods.
  /// </summary>
  public void ResetKeyStore() {
    try {
      holder.Handler.SetCurrentFunction(new CertificateRecord());
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetKeyStoreValue(string p) {
    try {
      holder.Handler.SetCurrentFunction(new CertificateRecord(p));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetKeyStoreBytes(byte[] p) {
    try {
      holder.Handler.SetCurrentFunction(new CertificateRecord(p != null ? (byte[])p.Clone() : null));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetKeyStoreRecord(int storeType, string store, string password, string subject) {
    try {
      holder.Handler.SetCurrentFunction(new CertificateRecord(storeType, store, password, subject));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetKeyStoreRecordData(int storeType, string store, string password, byte[] encoded) {
    try {
      holder.Handler.SetCurrentFunction(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])encoded.Clone() : null));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetKeyStoreRecordBytes(int storeType, byte[] store, string password, string subject) {
    try {
      holder.Handler.SetCurrentFunction(new CertificateRecord(storeType, store != null ? (byte[])store.Clone() : null, password, subject));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetKeyStoreRecordBlob(int storeType, byte[] store, string password, byte[] encoded) {
    try {
      holder.Handler.SetCurrentFunction(new CertificateRecord(storeType, store != null ? (byte[])store.Clone() : null, password, encoded != null ? (byte[])encoded.Clone() : null));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  /// <summary>
  /// The KeyStoreRemote members without a suffix cast the handler to RfcConnection2 and use its
  /// GetAttachments object. A handler of any other type throws InvalidCastException, which is not
  /// wrapped.
  /// </summary>
  public string GetKeyStoreRemoteName() {
    string retval = ((RfcConnection2)holder.Handler).GetAttachments().GetValidFromText();
    return retval;
  }

  public byte[] GetKeyStoreRemoteData() {
    byte[] retval = ((RfcConnection2)holder.Handler).GetAttachments().GetExportData();
    return retval;
  }

  public void SetKeyStoreRemoteData(byte[] p) {
    try {
      ((RfcConnection2)holder.Handler).GetAttachments().LoadFromData(p != null ? (byte[])p.Clone() : null);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetKeyStoreRemoteRange(byte[] p, int startPos, int length) {
    try {
      ((RfcConnection2)holder.Handler).GetAttachments().LoadFromData(EncodingHelper.SliceBytes(p, startPos, length));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetKeyStoreRemoteText(string p) {
    try {
      ((RfcConnection2)holder.Handler).GetAttachments().LoadFromData(EncodingHelper.EncodeDefault(p));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetKeyStoreRemoteAddress() {
    string retval = ((RfcConnection2)holder.Handler).GetAttachments().GetValidToText();
    return retval;
  }

  public string GetKeyStoreRemoteLabel() {
    string retval = ((RfcConnection2)holder.Handler).GetAttachments().GetEnhancedKeyUsage();
    return retval;
  }

  public void SetKeyStoreRemoteLabel(string p) {
    try {
      ((RfcConnection2)holder.Handler).GetAttachments().SetEnhancedKeyUsage(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetKeyStoreRemoteAlias() {
    string retval = ((RfcConnection2)holder.Handler).GetAttachments().GetSshPublicKey();
    return retval;
  }

  public string GetKeyStoreRemoteTag() {
    string retval = ((RfcConnection2)holder.Handler).GetAttachments().GetSerialNumber();
    return retval;
  }

  public string GetKeyStoreRemotePath() {
    string retval = ((RfcConnection2)holder.Handler).GetAttachments().GetTextData();
    return retval;
  }

  public bool IsKeyStoreRemoteActive() {
    bool retval = ((RfcConnection2)holder.Handler).GetAttachments().HasPrivateKey();
    return retval;
  }

  public string GetKeyStoreRemoteHost() {
    string retval = ((RfcConnection2)holder.Handler).GetAttachments().GetKeyContainer();
    return retval;
  }

  public string GetKeyStoreRemoteDomain() {
    string retval = ((RfcConnection2)holder.Handler).GetAttachments().GetCharData();
    return retval;
  }

  public string GetKeyStoreRemoteRealm() {
    string retval = ((RfcConnection2)holder.Handler).GetAttachments().GetKeyAlgorithmName();
    return retval;
  }

  public void SetKeyStoreRemoteKey(string p) {
    try {
      ((RfcConnection2)holder.Handler).GetAttachments().SetKeyAlgorithm(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public int GetKeyStoreRemoteCount() {
    int retval = ((RfcConnection2)holder.Handler).GetAttachments().GetVersion();
    return retval;
  }

  public string GetKeyStoreRemoteSecret() {
    string retval = ((RfcConnection2)holder.Handler).GetAttachments().GetFriendlyName();
    return retval;
  }

  public string GetKeyStoreRemoteIssuer() {
    string retval = ((RfcConnection2)holder.Handler).GetAttachments().GetSubjectSummary();
    return retval;
  }

  public byte[] GetKeyStoreRemoteBytes() {
    byte[] retval = ((RfcConnection2)holder.Handler).GetAttachments().GetStoreBytes();
    return retval;
  }

  public void SetKeyStoreRemoteBytesValue(byte[] p) {
    try {
      ((RfcConnection2)holder.Handler).GetAttachments().SetStoreData(p != null ? (byte[])p.Clone() : null);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetKeyStoreRemoteBlockRange(byte[] p, int startPos, int length) {
    try {
      ((RfcConnection2)holder.Handler).GetAttachments().SetStoreData(EncodingHelper.SliceBytes(p, startPos, length));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetKeyStoreRemoteBlock(string p) {
    try {
      ((RfcConnection2)holder.Handler).GetAttachments().SetStoreData(EncodingHelper.EncodeDefault(p));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetKeyStoreRemoteToken() {
    string retval = ((RfcConnection2)holder.Handler).GetAttachments().GetDotNetLabelText();
    return retval;
  }

  public void SetKeyStoreRemoteTokenValue(string p) {
    try {
      ((RfcConnection2)holder.Handler).GetAttachments().SetStorePath(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public int GetKeyStoreRemoteCode() {
    int retval = ((RfcConnection2)holder.Handler).GetAttachments().GetStoreType();
    return retval;
  }

  public string GetKeyStoreRemoteType() {
    try {
      int value = GetKeyStoreRemoteCode();
      switch (value) {
        case 0:
        return "USER";

        case 1:
        return "MACHINE";

        case 2:
        return "PFXFILE";

        case 3:
        return "PFXBLOB";

        case 4:
        return "JKSFILE";

        case 5:
        return "JKSBLOB";

        case 6:
        return "PEMKEY_FILE";

        case 7:
        return "PEMKEY_BLOB";

        case 8:
        return "PUBLIC_KEY_FILE";

        case 9:
        return "PUBLIC_KEY_BLOB";

        case 10:
        return "SSHPUBLIC_KEY_BLOB";

        case 11:
        return "P7BFILE";

        case 12:
        return "P7BBLOB";

        case 13:
        return "SSHPUBLIC_KEY_FILE";

        case 14:
        return "PPKFILE";

        case 15:
        return "PPKBLOB";

        case 16:
        return "XMLFILE";

        case 17:
        return "XMLBLOB";

        default:
        throw new ConnectionException("The Enum value '" + value + "' is invalid.");
      }
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetKeyStoreRemoteCode(int p) {
    try {
      ((RfcConnection2)holder.Handler).GetAttachments().SetStoreType(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetKeyStoreRemoteType(string p) {
    try {
      if (p == null) {
        throw new ConnectionException("The Enum string value can't be null.");
      }
      switch (EnumParser.TrimText(p, 887, 894)) {
        case "USER":
        SetKeyStoreRemoteCode(0);
        break;

        case "MACHINE":
        SetKeyStoreRemoteCode(1);
        break;

        case "PFXFILE":
        SetKeyStoreRemoteCode(2);
        break;

        case "PFXBLOB":
        SetKeyStoreRemoteCode(3);
        break;

        case "JKSFILE":
        SetKeyStoreRemoteCode(4);
        break;

        case "JKSBLOB":
        SetKeyStoreRemoteCode(5);
        break;

        case "PEMKEY_FILE":
        SetKeyStoreRemoteCode(6);
        break;

        case "PEMKEY_BLOB":
        SetKeyStoreRemoteCode(7);
        break;

        case "PUBLIC_KEY_FILE":
        SetKeyStoreRemoteCode(8);
        break;

        case "PUBLIC_KEY_BLOB":
        SetKeyStoreRemoteCode(9);
        break;

        case "SSHPUBLIC_KEY_BLOB":
        SetKeyStoreRemoteCode(10);
        break;

        case "P7BFILE":
        SetKeyStoreRemoteCode(11);
        break;

        case "P7BBLOB":
        SetKeyStoreRemoteCode(12);
        break;

        case "SSHPUBLIC_KEY_FILE":
        SetKeyStoreRemoteCode(13);
        break;

        case "PPKFILE":
        SetKeyStoreRemoteCode(14);
        break;

        case "PPKBLOB":
        SetKeyStoreRemoteCode(15);
        break;

        case "XMLFILE":
        SetKeyStoreRemoteCode(16);
        break;

        case "XMLBLOB":
        SetKeyStoreRemoteCode(17);
        break;

        default:
        throw new ConnectionException("The Enum string value '" + p + "' is invalid.");
      }
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetKeyStoreRemoteName2() {
    string retval = ((RfcConnection2)holder.Handler).GetAttachments().GetSubjectName();
    return retval;
  }

  public void SetKeyStoreRemoteName(string p) {
    try {
      ((RfcConnection2)holder.Handler).GetAttachments().LoadBySubject(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetKeyStoreRemotePath2() {
    string retval = ((RfcConnection2)holder.Handler).GetAttachments().GetSubjectAltNameText();
    return retval;
  }

  public string GetKeyStoreRemoteAliasName() {
    string retval = ((RfcConnection2)holder.Handler).GetAttachments().GetThumbprintText();
    return retval;
  }

  public string GetKeyStoreRemoteLabelName() {
    string retval = ((RfcConnection2)holder.Handler).GetAttachments().GetIssuerText();
    return retval;
  }

  public string GetKeyStoreRemoteRoot() {
    string retval = ((RfcConnection2)holder.Handler).GetAttachments().GetKeyUsageText();
    return retval;
  }

  public void SetKeyStoreRemoteRoot(string p) {
    try {
      ((RfcConnection2)holder.Handler).GetAttachments().SetKeyUsageText(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public int GetKeyStoreRemoteCountValue() {
    int retval = ((RfcConnection2)holder.Handler).GetAttachments().GetKeyUsageFlags();
    return retval;
  }

  public void SetKeyStoreRemoteCountValue(int p) {
    try {
      ((RfcConnection2)holder.Handler).GetAttachments().SetKeyUsageFlags(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetKeyStoreRemoteRootValue() {
    string retval = ((RfcConnection2)holder.Handler).GetAttachments().GetPrivateKeyName();
    return retval;
  }

  /// <summary>
  /// This group, named KeyStoreRemote with a Value, Data or Text suffix, acts on the
  /// signing-certificate object. That is the same object GetChannelText passes to CodecHelper.
  /// Changing it can therefore change how column text is decoded.
  /// </summary>
  public string GetKeyStoreRemoteDataName() {
    string retval = holder.Handler.GetSigningCertificate().GetValidFromText();
    return retval;
  }

  public byte[] GetKeyStoreRemoteBytesValue() {
    byte[] retval = holder.Handler.GetSigningCertificate().GetExportData();
    return retval;
  }

  public void SetKeyStoreRemoteDataValue(byte[] p) {
    try {
      holder.Handler.GetSigningCertificate().LoadFromData(p != null ? (byte[])p.Clone() : null);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetKeyStoreRemoteRangeValue(byte[] p, int startPos, int length) {
    try {
      holder.Handler.GetSigningCertificate().LoadFromData(EncodingHelper.SliceBytes(p, startPos, length));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetKeyStoreRemoteTextValue(string p) {
    try {
      holder.Handler.GetSigningCertificate().LoadFromData(EncodingHelper.EncodeDefault(p));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetKeyStoreRemoteAddressValue() {
    string retval = holder.Handler.GetSigningCertificate().GetValidToText();
    return retval;
  }

  public string GetKeyStoreRemoteLabelValue() {
    string retval = holder.Handler.GetSigningCertificate().GetEnhancedKeyUsage();
    return retval;
  }

  public void SetKeyStoreRemoteLabelValue(string p) {
    try {
      holder.Handler.GetSigningCertificate().SetEnhancedKeyUsage(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetKeyStoreRemoteAliasValue() {
    string retval = holder.Handler.GetSigningCertificate().GetSshPublicKey();
    return retval;
  }

  public string GetKeyStoreRemoteTagValue() {
    string retval = holder.Handler.GetSigningCertificate().GetSerialNumber();
    return retval;
  }

  public string GetKeyStoreRemotePathValue() {
    string retval = holder.Handler.GetSigningCertificate().GetTextData();
    return retval;
  }

  public bool IsKeyStoreRemoteActiveValue() {
    bool retval = holder.Handler.GetSigningCertificate().HasPrivateKey();
    return retval;
  }

  public string GetKeyStoreRemoteHostValue() {
    string retval = holder.Handler.GetSigningCertificate().GetKeyContainer();
    return retval;
  }

  public string GetKeyStoreRemoteDomainValue() {
    string retval = holder.Handler.GetSigningCertificate().GetCharData();
    return retval;
  }

  public string GetKeyStoreRemoteRealmValue() {
    string retval = holder.Handler.GetSigningCertificate().GetKeyAlgorithmName();
    return retval;
  }

  public void SetKeyStoreRemoteKeyValue(string p) {
    try {
      holder.Handler.GetSigningCertificate().SetKeyAlgorithm(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public int GetKeyStoreRemoteCountKey() {
    int retval = holder.Handler.GetSigningCertificate().GetVersion();
    return retval;
  }

  public string GetKeyStoreRemoteSecretValue() {
    string retval = holder.Handler.GetSigningCertificate().GetFriendlyName();
    return retval;
  }

  public string GetKeyStoreRemoteIssuerValue() {
    string retval = holder.Handler.GetSigningCertificate().GetSubjectSummary();
    return retval;
  }

  public byte[] GetKeyStoreRemoteBytesData() {
    byte[] retval = holder.Handler.GetSigningCertificate().GetStoreBytes();
    return retval;
  }

  public void SetKeyStoreRemoteBytesData(byte[] p) {
    try {
      holder.Handler.GetSigningCertificate().SetStoreData(p != null ? (byte[])p.Clone() : null);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetKeyStoreRemoteBlockData(byte[] p, int startPos, int length) {
    try {
      holder.Handler.GetSigningCertificate().SetStoreData(EncodingHelper.SliceBytes(p, startPos, length));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetKeyStoreRemoteBlockText(string p) {
    try {
      holder.Handler.GetSigningCertificate().SetStoreData(EncodingHelper.EncodeDefault(p));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetKeyStoreRemoteTokenValue() {
    string retval = holder.Handler.GetSigningCertificate().GetDotNetLabelText();
    return retval;
  }

  public void SetKeyStoreRemoteTokenText(string p) {
    try {
      holder.Handler.GetSigningCertificate().SetStorePath(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public int GetKeyStoreRemoteCodeValue() {
    int retval = holder.Handler.GetSigningCertificate().GetStoreType();
    return retval;
  }

  public string GetKeyStoreRemoteTypeValue() {
    try {
      int value = GetKeyStoreRemoteCodeValue();
      switch (value) {
        case 0:
        return "USER";

        case 1:
        return "MACHINE";

        case 2:
        return "PFXFILE";

        case 3:
        return "PFXBLOB";

        case 4:
        return "JKSFILE";

        case 5:
        return "JKSBLOB";

        case 6:
        return "PEMKEY_FILE";

        case 7:
        return "PEMKEY_BLOB";

        case 8:
        return "PUBLIC_KEY_FILE";

        case 9:
        return "PUBLIC_KEY_BLOB";

        case 10:
        return "SSHPUBLIC_KEY_BLOB";

        case 11:
        return "P7BFILE";

        case 12:
        return "P7BBLOB";

        case 13:
        return "SSHPUBLIC_KEY_FILE";

        case 14:
        return "PPKFILE";

        case 15:
        return "PPKBLOB";

        case 16:
        return "XMLFILE";

        case 17:
        return "XMLBLOB";

        default:
        throw new ConnectionException("The Enum value '" + value + "' is invalid.");
      }
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetKeyStoreRemoteCodeValue(int p) {
    try {
      holder.Handler.GetSigningCertificate().SetStoreType(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetKeyStoreRemoteTypeValue(string p) {
    try {
      if (p == null) {
        throw new ConnectionException("The Enum string value can't be null.");
      }
      // Validation and mapping work the same as in SetKeyStoreType. Only the arguments passed to
      // TrimText differ.
      switch (EnumParser.TrimText(p, 271, 262)) {
        case "USER":
        SetKeyStoreRemoteCodeValue(0);
        break;

        case "MACHINE":
        SetKeyStoreRemoteCodeValue(1);
        break;

        case "PFXFILE":
        SetKeyStoreRemoteCodeValue(2);
        break;

        case "PFXBLOB":
        SetKeyStoreRemoteCodeValue(3);
        break;

        case "JKSFILE":
        SetKeyStoreRemoteCodeValue(4);
        break;

        case "JKSBLOB":
        SetKeyStoreRemoteCodeValue(5);
        break;

        case "PEMKEY_FILE":
        SetKeyStoreRemoteCodeValue(6);
        break;

        case "PEMKEY_BLOB":
        SetKeyStoreRemoteCodeValue(7);
        break;

        case "PUBLIC_KEY_FILE":
        SetKeyStoreRemoteCodeValue(8);
        break;

        case "PUBLIC_KEY_BLOB":
        SetKeyStoreRemoteCodeValue(9);
        break;

        case "SSHPUBLIC_KEY_BLOB":
        SetKeyStoreRemoteCodeValue(10);
        break;

        case "P7BFILE":
        SetKeyStoreRemoteCodeValue(11);
        break;

        case "P7BBLOB":
        SetKeyStoreRemoteCodeValue(12);
        break;

        case "SSHPUBLIC_KEY_FILE":
        SetKeyStoreRemoteCodeValue(13);
        break;

        case "PPKFILE":
        SetKeyStoreRemoteCodeValue(14);
        break;

        case "PPKBLOB":
        SetKeyStoreRemoteCodeValue(15);
        break;

        case "XMLFILE":
        SetKeyStoreRemoteCodeValue(16);
        break;

        case "XMLBLOB":
        SetKeyStoreRemoteCodeValue(17);
        break;

        default:
        throw new ConnectionException("The Enum string value '" + p + "' is invalid.");
      }
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetKeyStoreRemoteNameValue() {
    string retval = holder.Handler.GetSigningCertificate().GetSubjectName();
    return retval;
  }

  public void SetKeyStoreRemoteNameValue(string p) {
    try {
      holder.Handler.GetSigningCertificate().LoadBySubject(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetKeyStoreRemotePathValueText() {
    string retval = holder.Handler.GetSigningCertificate().GetSubjectAltNameText();
    return retval;
  }

  public string GetKeyStoreRemoteAliasText() {
    string retval = holder.Handler.GetSigningCertificate().GetThumbprintText();
    return retval;
  }

  public string GetKeyStoreRemoteLabelText() {
    string retval = holder.Handler.GetSigningCertificate().GetIssuerText();
    return retval;
  }

  public string GetKeyStoreRemoteRootText() {
    string retval = holder.Handler.GetSigningCertificate().GetKeyUsageText();
    return retval;
  }

  public void SetKeyStoreRemoteRootValue(string p) {
    try {
      holder.Handler.GetSigningCertificate().SetKeyUsageText(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public int GetKeyStoreRemoteCountText() {
    int retval = holder.Handler.GetSigningCertificate().GetKeyUsageFlags();
    return retval;
  }

  public void SetKeyStoreRemoteCountText(int p) {
    try {
      holder.Handler.GetSigningCertificate().SetKeyUsageFlags(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetKeyStoreRemoteAddressText() {
    string retval = holder.Handler.GetSigningCertificate().GetPrivateKeyName();
    return retval;
  }

  /// <summary>
  /// The Value-suffixed channel members index into GetCurrentTable, not HasValidHeader. The
  /// indexing, casting and exception rules are the same as for the first set of channel members.
  /// </summary>
  public int GetChannelCountValue() {
    int retval = holder.Handler.GetCurrentTable().Count;
    return retval;
  }

  public int GetChannelFlagsValue(int index) {
    int retval = ((DbColumn)holder.Handler.GetCurrentTable()[index]).GetColumnType();
    return retval;
  }

  public int GetChannelSizeValue(int index) {
    int retval = ((DbColumn)holder.Handler.GetCurrentTable()[index]).GetMaxLength();
    return retval;
  }

  public string GetChannelNameValue(int index) {
    string retval = ((DbColumn)holder.Handler.GetCurrentTable()[index]).GetName();
    return retval;
  }

  public int GetChannelTimeoutValue(int index) {
    int retval = ((DbColumn)holder.Handler.GetCurrentTable()[index]).GetIndex();
    return retval;
  }

  public void SetChannelOptionValue(int index, int p) {
    try {
      ((DbColumn)holder.Handler.GetCurrentTable()[index]).SetIndex(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public byte[] GetChannelDataValue(int index) {
    byte[] retval = ((DbColumn)holder.Handler.GetCurrentTable()[index]).GetData();
    return retval;
  }

  public string GetChannelTextValue(int index) {
    string retval;
    try {
      retval = CodecHelper.GetString(((DbColumn)holder.Handler.GetCurrentTable()[index]).GetData(), ((SessionBase)holder.Handler).GetSigningCertificate());
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
    return retval;
  }

  public void SetChannelDataValue(int index, byte[] p) {
    try {
      ((DbColumn)holder.Handler.GetCurrentTable()[index]).SetRawBytes(p != null ? (byte[])p.Clone() : null);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetChannelRangeValue(int index, byte[] p, int startPos, int length) {
    try {
      ((DbColumn)holder.Handler.GetCurrentTable()[index]).SetRawBytes(EncodingHelper.SliceBytes(p, startPos, length));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void SetChannelTextValue(int index, string p) {
    try {
      ((DbColumn)holder.Handler.GetCurrentTable()[index]).SetRawBytes(EncodingHelper.EncodeDefault(p));
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public string GetBufferText() {
    string retval = holder.Handler.GetImportParams();
    return retval;
  }

  public void SetBufferText(string p) {
    try {
      holder.Handler.SetTableName(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public int GetBufferLimit() {
    // Reads GetCurrentTable through an RfcConnection2 cast as an int. This is a different member
    // from the list returned by the uncast handler.
    int retval = ((RfcConnection2)holder.Handler).GetCurrentTable();
    return retval;
  }

  /// <summary>
  /// Sets the handler's timeout, which the constructor set to 60 by default.
  /// </summary>
  public void SetBufferLimit(int p) {
    try {
      holder.Handler.SetTimeout(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  /// <summary>
  /// Passes the name to the handler's AbortCall, which runs immediately. It is an action, not a
  /// stored property.
  /// </summary>
  public void SetBufferName(string p) {
    try {
      holder.Handler.AbortCall(p);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  /// <summary>
  /// Disconnects the handler. A ConnectionException raised while disconnecting is wrapped.
  /// </summary>
  public void ResetBuffer() {
    try {
      holder.Handler.Disconnect();
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  /// <summary>
  /// Looks up a configuration value by name on the handler. The handler decides what happens for
  /// unknown names.
  /// </summary>
  public string ReadBuffer(string name) {
    string retval;
    try {
      retval = holder.Handler.GetConfigValue(name);
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
    return retval;
  }

  public void FlushBuffer() {
    try {
      holder.Handler.WaitShort();
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  /// <summary>
  /// Runs the handler's FetchAttributes. This refreshes what the system-attribute getters read, and
  /// does not close anything.
  /// </summary>
  public void CloseSession() {
    try {
      holder.Handler.FetchAttributes();
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  public void AbortSession() {
    try {
      holder.Handler.Abort();
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  /// <summary>
  /// Runs the handler's Connect. This is where the connection is actually opened, using the
  /// settings installed earlier by Connect or ConnectWithCredentials on this class.
  /// </summary>
  public void CommitSession() {
    try {
      holder.Handler.Connect();
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  /// <summary>
  /// Runs the handler's QueryFieldInfo, which fills the column details read by the channel members.
  /// </summary>
  public void RollbackSession() {
    try {
      holder.Handler.QueryFieldInfo();
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  /// <summary>
  /// Runs the handler's ReadTable, which uses the table name, fields, options, row skip and row
  /// limit set beforehand.
  /// </summary>
  public void StartSession() {
    try {
      holder.Handler.ReadTable();
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  /// <summary>
  /// Runs the handler's Reset, which acts on the handler's own state.
  /// </summary>
  public void StopSession() {
    try {
      holder.Handler.Reset();
    }
    catch (ConnectionException ex) {
      throw new ErrorCodeException2(ex);
    }
  }

  /// <summary>
  /// The callbacks run on whatever thread the handler raises them from. eventSink is read without
  /// locking, so a concurrent SetListener may or may not be seen by a callback already in progress.
  /// </summary>
  public virtual void OnMessage(int code, string message) {
    if (eventSink != null) {
      eventSink.HandleStatus(code, message);
    }
  }

  public virtual void OnData(byte[] data, string remapPath, string localPath, string contentId, bool[] isPart) {
    if (eventSink != null) {
      eventSink.HandleData(data, remapPath, localPath, contentId, isPart);
    }
  }

  /// <summary>
  /// The handler's status callback is forwarded to the listener as a warning.
  /// </summary>
  public virtual void OnStatus(string message) {
    if (eventSink != null) {
      eventSink.HandleWarning(message);
    }
  }

  /// <summary>
  /// The handler's error callback is forwarded to the listener as a completion.
  /// </summary>
  public virtual void OnError(string message) {
    if (eventSink != null) {
      eventSink.HandleCompletion(message);
    }
  }

  /// <summary>
  /// Forwards to SystemCrypto.CryptVerifyMessageSignature. The marker and seed arguments are not
  /// used.
  /// </summary>
  internal static bool VerifyMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA verifyParameter, uint signerIndex, byte[] signedData, byte[] decodedData, int decodedLength, IntPtr signerCertificate, char marker, int seed) {
    return SystemCrypto.CryptVerifyMessageSignature(ref verifyParameter, signerIndex, signedData, decodedData, decodedLength, signerCertificate);
  }

	void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
	{
		OnData(certificate, subject, issuer, status, accept);
	}

	void IClientSession.uN(string message)
	{
		OnStatus(message);
	}
}
}
