/*
 * Builds, signs and posts a RosettaNet-style message over the inherited HTTP session, using one
 * RnifMessage for the outgoing request and a second one in state.Source for the reply. Most public
 * getters and setters forward to the outgoing message. Header names and values collect in two
 * parallel lists until WriteHeaders turns them into an extra-header string. Configuration options
 * pass through ApplyConfigProperty, which reads or writes a value and defers unknown names to the
 * base class. Session events reach the owning BaseConnection only when the constructor's owner is
 * one. Certificates, version and response type must be set before WriteHeaders, because it reads
 * them at send time.
 */
using System;
using System.Collections;
using MelmeTro;
namespace QuadeRix {
   internal sealed class As2Message: ISoapClientEngine{
       internal sealed class StateHolder {
           internal ISessionCloseSink Session;
       }
      // The accepted, SSL client and server certificates and the cookies, as the wrapper calls them.
      public CertificateRecord GetExtendedCertificate() { return GetTrustedServerCertificate(); }
      public void SetExtendedCertificate(CertificateRecord certificate) { SetTrustedServerCertificate(certificate); }
      /// <summary>
      /// Fallback names map to the session's SSL client certificate. The Backup getter maps to the
      /// peer certificate and has no setter in this class.
      /// </summary>
      public CertificateRecord GetFallbackCertificate() { return GetSslClientCertificate(); }
      public void SetFallbackCertificate(CertificateRecord certificate) { SetSslClientCertificate(certificate); }
      public CertificateRecord GetBackupCertificate() { return GetPeerCertificate(); }
      public System.Collections.ArrayList GetCookieList() { return GetRequestCookies(); }
      private const int HandlingStandard = 0;
      private const int HandlingAs2 = 1;
      private const int HandlingRnif = 2;
/// <summary>
      /// Response type - Synchronous
      /// </summary> 
      private const int ResponseTypeSync = 0;
/// <summary>
      /// Response type - Asynchronous
      /// </summary> 
      private const int ResponseTypeAsync = 1;
      private const int RnifVersionTwo = 2;
      /// <summary>
      /// Holds 0 (sync) or 1 (async), which SetResponseType enforces. WriteHeaders sends "sync" for
      /// 0 and "async" otherwise. In version 1 it also decides whether the reply is parsed as a
      /// request as well.
      /// </summary>
      private int responseType;
      /// <summary>
      /// Holds 0 or 1 once set through SetRnifVersion; the constructor starts it at 1. Version 0
      /// sends only the agent content type. Any other value adds the x-RN headers, and only 1
      /// parses the reply.
      /// </summary>
      private int rnifVersion;
      /// <summary>
      /// Stays null unless the owner given to the constructor is a BaseConnection; every event
      /// handler checks it before forwarding.
      /// </summary>
      private BaseConnection ownerConnection;
      /// <summary>
      /// The outgoing message, built from the constructor's options; nearly every accessor in this
      /// class reads or writes it.
      /// </summary>
      private RnifMessage message;
      /// <summary>
      /// Never null after SetSessionToken, which maps null to an empty string.
      /// </summary>
      private string sessionToken = "";
      /// <summary>
      /// Used for signing in WriteHeaders only when useSignerCert is true; otherwise state.Settings
      /// is used.
      /// </summary>
      private CertificateRecord signerCertificate;
      private bool useSignerCert;
      /// <summary>
      /// Target holds header names parallel to base.Metadata's values. Source holds the reply
      /// message. Settings holds the certificate from SetCertificate.
      /// </summary>
      private YearFunction.CallState state;
/// <summary>
/// Fields are first cleared and then replaced: message and state.Source are each built from the
/// same options, so request and reply share configuration. The owner is captured last, after
/// Initialize.
/// </summary>
public As2Message(object owner, object options) : base (owner, options) {
   state = new YearFunction.CallState();
   this.responseType = 0;
   this.rnifVersion = 1;
   this.ownerConnection = null;
   this.state.Target = new ElementList();
   base.Metadata = new ElementList();
   this.message = null;
   this.state.Source = null;
   this.state.Settings = null;
   this.signerCertificate = null;
   base.PendingQueue = null;
   this.useSignerCert = false;
   this.message = new RnifMessage(options);
   this.state.Source = new RnifMessage(options);
   // Initialize resets the outgoing message. A ConnectionException from it is discarded, so
   // construction still completes.
   try {
      this.Initialize();
   } catch (ConnectionException) {
   }
   if (owner is BaseConnection) {
      this.ownerConnection = (BaseConnection)(owner);
   }
}
   /// <summary>
   /// Getters from here through GetRemoteAddress each forward to one accessor of the outgoing
   /// message and cast the result. The names on the two sides differ, so check the called accessor
   /// to know which value is read.
   /// </summary>
   public ElementList GetHeaderList() {
      object result;
      result = this.message.GetAttachments();
      return (ElementList)(result);
   }
   public string GetMessageId() {
      object result;
      result = this.message.GetBusinessAction();
      return (string)(result);
   }
   public int GetStatusCode() {
      int result;
      result = this.message.GetEncryptionType();
      return result;
   }
   public int GetResponseType() {
      int result;
      result = this.responseType;
      return result;
   }
   public int GetRnifVersion() {
      int result;
      result = this.rnifVersion;
      return result;
   }
   public string GetPartnerName() {
      object result;
      result = this.message.GetMimeBoundary();
      return (string)(result);
   }
   /// <summary>
   /// Returns the certificate stored by SetCertificate. WriteHeaders also signs with it when
   /// useSignerCert is false and hands it to the reply message as its signing certificate.
   /// </summary>
   public CertificateRecord GetCertificate() {
      object result;
      result = this.state.Settings;
      return (CertificateRecord)(result);
   }
   /// <summary>
   /// Returns whatever the message reports as its signing certificate. WriteHeaders overwrites that
   /// at the start of sending, so during reply handling this yields the certificate chosen there.
   /// </summary>
   public CertificateRecord GetRecipientCertificate() {
      object result;
      result = this.message.GetSigningCertificate();
      return (CertificateRecord)(result);
   }
   /// <summary>
   /// Returns the value stored in base.PendingQueue by SetLocalCertificate. WriteHeaders prefers it
   /// as the reply's decryption certificate.
   /// </summary>
   public CertificateRecord GetLocalCertificate() {
      object result;
      result = base.PendingQueue;
      return (CertificateRecord)(result);
   }
   public CertificateRecord GetSignerCertificate() {
      CertificateRecord result;
      result = this.signerCertificate;
      return result;
   }
   public string GetContentType() {
      object result;
      result = this.message.GetPreambleText();
      return (string)(result);
   }
   public string GetSubject() {
      object result;
      result = this.message.GetDeliveryText();
      return (string)(result);
   }
   public string GetFileName() {
      object result;
      result = this.message.GetServiceText();
      return (string)(result);
   }
   public string GetSenderId() {
      object result;
      result = this.message.GetPreambleHeader();
      return (string)(result);
   }
   public string GetDigestAlgorithm() {
      object result;
      result = this.message.GetServiceHeaderValue();
      return (string)(result);
   }
   public string GetEncryptionAlgorithm() {
      object result;
      result = this.message.GetServiceHeaderName();
      return (string)(result);
   }
   public string GetSignatureAlgorithm() {
      object result;
      result = this.message.GetServiceContentValue();
      return (string)(result);
   }
   public string GetContentTransferEncoding() {
      object result;
      result = this.message.GetDeliveryName();
      return (string)(result);
   }
   public string GetDispositionType() {
      object result;
      result = this.message.GetDeliveryId();
      return (string)(result);
   }
   public string GetCharset() {
      object result;
      result = this.message.GetDeliveryType();
      return (string)(result);
   }
   public string GetBoundary() {
      object result;
      result = this.message.GetServiceName();
      return (string)(result);
   }
   public string GetMimeVersion() {
      object result;
      result = this.message.GetServiceType();
      return (string)(result);
   }
   public bool IsSigningRequired() {
      bool result;
      result = this.message.HasServiceFlag();
      return result;
   }
   public string GetNotificationUrl() {
      object result;
      result = this.message.GetPreambleId();
      return (string)(result);
   }
   public string GetReceiptUrl() {
      object result;
      result = this.message.GetPreambleDate();
      return (string)(result);
   }
   public bool IsReceiptRequested() {
      bool result;
      result = this.message.IsPreambleFlag();
      return result;
   }
   public string GetAuthenticationScheme() {
      object result;
      result = this.message.GetPreambleSubject();
      return (string)(result);
   }
   public string GetUserName() {
      object result;
      result = this.message.GetPreambleSender();
      return (string)(result);
   }
   public string GetPassword() {
      object result;
      result = this.message.GetPreambleReceiver();
      return (string)(result);
   }
   public bool IsBase64Enabled() {
      bool result;
      result = this.message.IsPreambleActive();
      return result;
   }
   public string GetTransportHost() {
      object result;
      result = this.message.GetRecipientName();
      return (string)(result);
   }
   public string GetTransportPath() {
      object result;
      result = this.message.GetRecipientList();
      return (string)(result);
   }
   public string GetProcessCode() {
      object result;
      result = this.message.GetRecipientId();
      return (string)(result);
   }
   public string GetPartnerCode() {
      object result;
      result = this.message.GetSenderName();
      return (string)(result);
   }
   public bool IsCompressionEnabled() {
      bool result;
      result = this.message.IsRecipientFlag();
      return result;
   }
   public string GetDocumentType() {
      object result;
      result = this.message.GetSenderId();
      return (string)(result);
   }
   public string GetActionCode() {
      object result;
      result = this.message.GetSenderAddress();
      return (string)(result);
   }
   public string GetConversationId() {
      object result;
      result = this.message.GetSenderType();
      return (string)(result);
   }
   public string GetFromPartnerId() {
      object result;
      result = this.message.GetReceiverAddress();
      return (string)(result);
   }
   public string GetToPartnerId() {
      object result;
      result = this.message.GetReceiverId();
      return (string)(result);
   }
   public string GetServiceHeader() {
      object result;
      result = this.message.GetReceiverType();
      return (string)(result);
   }
   public int GetMaxRetries() {
      int result;
      result = this.message.GetAttachmentCount();
      return result;
   }
   public string GetPayloadFormat() {
      object result;
      result = this.message.GetMessageSubject();
      return (string)(result);
   }
   public string GetServiceCode() {
      object result;
      result = this.message.GetMessageBody();
      return (string)(result);
   }
   public string GetEndpointAddress() {
      object result;
      result = this.message.GetMessageHeader();
      return (string)(result);
   }
   public string GetRequestHeader() {
      object result;
      result = this.message.GetMessageFooter();
      return (string)(result);
   }
   public ElementList GetAttachmentList() {
      object result;
      result = this.message.GetAttachmentList();
      // Uses "as", so a result that is not an ElementList comes back as null, while the other
      // getters cast and would throw.
      return result as ElementList;
   }
   public bool IsTimeStamped() {
      bool result;
      result = this.message.IsMessageValid();
      return result;
   }
   public string GetHttpMethod() {
      object result;
      result = this.message.GetMessageVersion();
      return (string)(result);
   }
   public string GetMessageBoxId() {
      object result;
      result = this.message.GetMessageTimestamp();
      return (string)(result);
   }
   public string GetCustomHeader() {
      object result;
      result = this.message.GetMessageStatus();
      return (string)(result);
   }
   public string GetRemoteAddress() {
      object result;
      result = this.message.GetMessageOrigin();
      return (string)(result);
   }
   /// <summary>
   /// Setters forward to the outgoing message in the same way. A setter does not always write what
   /// the same-named getter reads: GetMessageId reads the business action, while SetPartnerName
   /// writes it.
   /// </summary>
   public void SetHeaderList(ElementList value) {
      this.message.SetAttachments(value);
   }
   public void SetPartnerName(string value) {
      this.message.SetBusinessAction(value);
   }
   public void SetRetryCount(int value) {
      this.message.SetEncryptionType(value);
   }
   public void SetResponseType(int value) {
      // Accepts only 0 and 1; for example, 2 or -1 throws ConnectionException 3004 and leaves the
      // stored value unchanged.
      bool valid = value >= 0 && (value < 2);
      if (!valid) {
         throw new ConnectionException(3004,"Invalid response type value.");
      }
      this.responseType = value;
   }
   public void SetRnifVersion(int value) {
      // Same 0 to 1 range as the response type. The value is also pushed to the message so its
      // version matches the one WriteHeaders branches on.
      bool valid = value >= 0 && (value < 2);
      if (!valid) {
         throw new ConnectionException(3004,"Invalid RNIF version value.");
      }
      this.rnifVersion = value;
      this.message.SetRnifVersion(value);
   }
   public void SetAuthenticationId(string value) {
      this.message.SetMimeBoundary(value);
   }
   public void SetSubject(string value) {
      // Sets the base session's target URL, which WriteHeaders posts to; GetSubject reads the
      // message's delivery text instead.
      this.SetTargetUrl(value);
   }
   public void SetCertificate(CertificateRecord value) {
      // Null is accepted and clears the certificate. A non-null certificate without a private key
      // throws 223, since it may be used for signing.
      bool valid = value == null || value.HasPrivateKey();
      if (!valid) {
         throw new ConnectionException(223,"Certificate must have a private key.");
      }
      this.state.Settings = value;
   }
   public void SetRecipientCertificate(CertificateRecord value) {
      // Adds the certificate to the message rather than replacing one; GetRecipientCertificate
      // reads the message's signing certificate, not this one.
      this.message.AddCertificate(value);
   }
   public void SetLocalCertificate(CertificateRecord value) {
      base.PendingQueue = value;
   }
   public void SetSignerCertificate(CertificateRecord value) {
      bool valid = value == null || value.HasPrivateKey();
      if (!valid) {
         throw new ConnectionException(223,"SignerCert must have a private key.");
      }
      this.signerCertificate = value;
   }
   public void SetFileName(string value) {
      this.message.SetPreambleText(value);
   }
   public void SetContentType(string value) {
      this.message.SetPreambleElementId(value);
   }
   public void SetCharset(string value) {
      this.message.SetPreambleVersionIdentifier(value);
   }
   public void SetDispositionType(string value) {
      this.message.SetDeliveryHeaderXml(value);
   }
   public string GetMessageBody() {
      object result;
      // Formats the message's raw content bytes as text through EdiHelpers; SetBoundary writes
      // those same bytes.
      result = EdiHelpers.FormatAsString<object>(this.message.GetContentBytes(), 'ř', 287);
      return (string)(result);
   }
   public void SetBoundary(string value) {
      // Encodes the string with the default encoding and stores the bytes as the message content,
      // which WriteHeaders later posts as the request body.
      this.message.SetContentBytes(EncodingHelper.EncodeDefault(value));
   }
   public void SetMimeVersion(string value) {
      this.message.SetDateTimeStamp(value);
   }
   public void SetReceiptUrl(string value) {
      this.message.SetDeliveryHeaderValue(value);
   }
   public void SetAuthenticationScheme(string value) {
      this.message.SetToPartnerId(value);
   }
   public void SetSubjectLine(string value) {
      this.message.SetDeliverySenderValue(value);
   }
   public void SetUserName(string value) {
      this.message.SetFromPartnerId(value);
   }
   public void SetPassword(string value) {
      this.message.SetTrackingIdentifier(value);
   }
   public void SetTransportHost(string value) {
      this.message.SetTemplatePath(value);
   }
   public void SetTransportPath(string value) {
      this.message.SetDirectory(value);
   }
   public void SetCompressionEnabled(bool value) {
      this.message.SetAffirmation(value);
   }
   public void SetProcessCode(string value) {
      this.message.SetPreambleDate(value);
   }
   public void SetPartnerCode(string value) {
      this.message.SetServiceVersion(value);
   }
   public void SetEncryptionEnabled(bool value) {
      this.message.SetPreambleActive(value);
   }
   public void SetActionCode(string value) {
      this.message.SetPreambleId(value);
   }
   public void SetConversationId(string value) {
      this.message.SetPreambleSender(value);
   }
   public void SetFromPartnerId(string value) {
      this.message.SetServiceAddress(value);
   }
   public void SetSignatureRequired(bool value) {
      this.message.SetServiceFlag(value);
   }
   public void SetToPartnerId(string value) {
      this.message.SetServiceName(value);
   }
   public void SetServiceHeader(string value) {
      this.message.SetServiceType(value);
   }
   public void SetServiceCode(string value) {
      this.message.SetRecipientName(value);
   }
   public void SetEndpointAddress(string value) {
      this.message.SetRecipientId(value);
   }
   public void SetTimeStamped(bool value) {
      this.message.SetRecipientFlag(value);
   }
   public void SetHttpMethod(string value) {
      this.message.SetSenderName(value);
   }
   public void SetMessageBoxId(string value) {
      this.message.SetSenderId(value);
   }
   public void SetCustomHeader(string value) {
      this.message.SetSenderAddress(value);
   }
   public void SetRemoteAddress(string value) {
      this.message.SetSenderType(value);
   }
   public void SetPayloadFormat(string value) {
      this.message.SetReceiverAddress(value);
   }
   public void SetDocumentType(string value) {
      this.message.SetReceiverId(value);
   }
   public void SetRetryInterval(int value) {
      this.message.SetAttachmentCount(value);
   }
   public void SetMessageDigestAlgorithm(string value) {
      this.message.SetMessageSubject(value);
   }
   public void SetEncryptionAlgorithm(string value) {
      this.message.SetMessageBody(value);
   }
   public void SetSignatureAlgorithm(string value) {
      this.message.SetMessageHeader(value);
   }
   public void SetContentTransferEncoding(string value) {
      this.message.SetMessageFooter(value);
   }
   public void SetAttachmentList(ElementList value) {
      this.message.SetAttachmentList(value);
   }
   public void SetReceiptRequested(bool value) {
      this.message.SetMessageValid(value);
   }
   public void SetDigestAlgorithm(string value) {
      this.message.SetMessageVersion(value);
   }
   public string GetSessionToken() {
      return this.sessionToken;
   }
   public void SetSessionToken(string value) {
      // Null becomes an empty string, so GetSessionToken never returns null.
      this.sessionToken = EncodingHelper.NullToEmptyString(value);
   }
   public void SetMessageId(string value) {
      this.message.SetMessageTimestamp(value);
   }
   public void SetNotificationUrl(string value) {
      this.message.SetMessageStatus(value);
   }
   public void SetRequestBody(string value) {
      this.message.SetMessageOrigin(value);
   }
   /// <summary>
   /// For each known option name, IsValueRequest() chooses between returning the current value as text and
   /// applying a new one. Applying returns the empty string. Names not listed here go to the base
   /// class.
   /// </summary>
   protected internal override string ApplyConfigProperty(OptionSet option) {
      object result;

      // Read-only option. A write skips this test and, matching nothing in the chain below, is
      // passed to the base class.
      if (option.Is("MessageDigest") && option.IsValueRequest()) {
         result = EncodingHelper.DecodeBytesToText(this.message.GetRawContent());
         return (string)(result);
      }
      if (option.Is("SignatureAlgorithm")) {
         if (option.IsValueRequest()) {
            result = this.message.GetHashAlgorithm();
            return (string)(result);
         }
         this.message.SetHashAlgorithm(option.AsString());
      } else if (option.Is("PrependMessageWithCRLF")) {
         // Both reads and writes are handed whole to the message's own option handler, and its
         // result is returned as is.
         result = this.message.ApplyConfigProperty(option);
         return (string)(result);
      } else if (option.Is("HTTPStatusLine") && option.IsValueRequest()) {
         result = this.GetStatusLine();
         return (string)(result);
      } else if (option.Is("ContentIdWithBrackets")) {
         if (option.IsValueRequest()) {
            // Boolean and integer values are turned into text through Profile.ToStringOf before
            // being returned.
            result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.message.IsDeliveryMode(), 581, 584);
            return (string)(result);
         }
         // The flag goes to both the outgoing and the reply message, so parsing the reply uses the
         // same setting as building the request.
         this.message.SetDeliveryMode(option.AsBool());
         this.state.Source.SetDeliveryMode(option.AsBool());
      } else if (option.Is("IncludePrologueAndDTD")) {
         if (option.IsValueRequest()) {
            // A read reports the message's HasValidHeader, while a write goes to SetSecureFlag.
            result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.message.HasValidHeader(), 434, 447);
            return (string)(result);
         }
         this.message.SetSecureFlag(option.AsBool());
      } else if (option.Is("FreeFormTextAttribute")) {
         if (option.IsValueRequest()) {
            result = PathAndCryptoSupport.JoinPaths<string, string>("", this.message.GetAttachmentPath(), 464, 503);
            return (string)(result);
         }
         this.message.SetMessageFile(option.AsString());
      } else if (option.Is("RequestHeaders")) {
         // RequestHeaders and RequestBody only answer reads. A write matches the branch, changes
         // nothing, returns an empty string and is not passed to the base class.
         if (option.IsValueRequest()) {
            result = this.message.GetAlgorithmName();
            return (string)(result);
         }
      } else if (option.Is("RequestBody")) {
         if (option.IsValueRequest()) {
            result = EncodingHelper.DecodeBytesToText(this.message.GetContentBytes());
            return (string)(result);
         }
      } else if (option.Is("AuthScheme")) {
         if (option.IsValueRequest()) {
            // Read and write go through the base session's request authentication scheme as an
            // integer.
            result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.GetRequestAuthScheme(), 363, 358);
            return (string)(result);
         }
         this.SetRequestAuthScheme(option.AsInt());
      } else if (option.Is("Password")) {
         if (option.IsValueRequest()) {
            result = this.GetRequestPassword();
            return (string)(result);
         }
         this.SetRequestPassword(option.AsString());
      } else if (option.Is("User")) {
         if (option.IsValueRequest()) {
            result = this.GetRequestUser();
            return (string)(result);
         }
         this.SetRequestUser(option.AsString());
      } else if (option.Is("ApplyBase64Encoding")) {
         if (option.IsValueRequest()) {
            result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.message.IsSigned(), 845, 832);
            return (string)(result);
         }
         this.message.SetSigned(option.AsBool());
      } else if (option.Is("GlobalProcessCode")) {
         if (option.IsValueRequest()) {
            result = this.message.GetMessageTitle();
            return (string)(result);
         }
         this.message.SetMessageTitle(option.AsString());
      } else if (option.Is("FromPartnerClassificationCode")) {
         if (option.IsValueRequest()) {
            result = this.message.GetDeliveryContent();
            return (string)(result);
         }
         this.message.SetFromPartnerClassification(option.AsString());
      } else if (option.Is("ToPartnerClassificationCode")) {
         if (option.IsValueRequest()) {
            result = this.message.GetAttachmentName();
            return (string)(result);
         }
         this.message.SetToPartnerClassification(option.AsString());
      } else if (option.Is("TransactionCode")) {
         if (option.IsValueRequest()) {
            result = this.message.GetAttachmentType();
            return (string)(result);
         }
         this.message.SetGlobalTransactionCode(option.AsString());
      } else if (option.Is("TransactionId")) {
         if (option.IsValueRequest()) {
            result = this.message.GetAttachmentId();
            return (string)(result);
         }
         this.message.SetTransactionInstanceId(option.AsString());
      } else if (option.Is("AllowDifferentContentType")) {
         if (option.IsValueRequest()) {
            // Applies only to the reply message in state.Source; the outgoing message is
            // untouched.
            result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.state.Source.GetSkipSignatureCheck(), 908, 897);
            return (string)(result);
         }
         this.state.Source.SetSkipSignatureCheck(option.AsBool());
      } else if (option.Is("UseSignerCert")) {
         if (option.IsValueRequest()) {
            result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.useSignerCert, 50, 63);
            return (string)(result);
         }
         // Decides in WriteHeaders whether signerCertificate or state.Settings signs the request.
         this.useSignerCert = option.AsBool();
      } else {
         return base.ApplyConfigProperty(option);
      }
      // Every applied write that reaches this point returns the empty string.
      return "";
   }
   /// <summary>
   /// Names live in state.Target and values in base.Metadata, paired by index. A -1 from the lookup
   /// in state.Target adds the name and the value to their lists through CollectState. Any other
   /// index only inserts the value into Metadata before that index, leaving the name list
   /// unchanged.
   /// </summary>
   public void AddHeader(string name,string value) {
      int index;

      index = ListIndexer.Y<object, System.Collections.ArrayList>(this.state.Target,name,464,'Ǝ');
      if (index == -1) {
         SessionHandler.CollectState<System.Collections.ArrayList,object>(this.state.Target,name,312,349);
         SessionHandler.CollectState<System.Collections.ArrayList,object>(base.Metadata,value,10,111);
      } else {
         base.Metadata.InsertBefore(value,index);
      }
   }
   /// <summary>
   /// Pairs Target[i] with Metadata[i] for each name index and writes "name: value" plus a newline.
   /// For example, x-RN-Version with RosettaNet/V02.00 gives "x-RN-Version: RosettaNet/V02.00" and
   /// a line break. Values past the name count are not emitted.
   /// </summary>
   private string BuildHeaderString() {
      TextBuffer3 buffer;
      int index;
      object[] parts;

      buffer = new TextBuffer3();
      for (index = 0; index < this.state.Target.GetCount(); index++) {
         parts = new object[4] {this.state.Target.GetAt(index),": ",base.Metadata.GetAt(index),SessionBase.NewLine};
         buffer.AppendString(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(parts,453,'Ɔ'));
      }
      return (string)(object)buffer.ToText();
   }
/// <summary>
/// Sends the request and, for version 1, parses the reply. The steps run in order: choose the
/// signing certificate, add version headers, build the message, take headers and body from it,
/// clear the reply message, post, then load and parse the reply.
/// </summary>
public void WriteHeaders() {
   // The certificate must be set before BuildRequest so the built message is signed with it.
   this.message.SetSigningCertificate(this.useSignerCert ? this.signerCertificate : this.state.Settings);
   if (this.rnifVersion == 0) {
      this.Qd("application/x-rosettanet-agent; version=1.0");
   } else {
      this.AddHeader("x-RN-Version","RosettaNet/V02.00");
      // Response type 0 gives "sync" and any other value gives "async".
      this.AddHeader("x-RN-Response-Type",this.responseType == 0 ? "sync" : "async");
   }
   // Runs before GetAlgorithmName and GetContentBytes are read, so the extra headers and post body
   // come from the freshly built message.
   this.message.BuildRequest();
   this.SetExtraHeaders(PathAndCryptoSupport.JoinPaths<string, string>(this.BuildHeaderString(),this.message.GetAlgorithmName(),751,712));
   this.SetRequestPostData(this.message.GetContentBytes());
   // Cleared before the post so the reply message holds only fields from this response.
   this.state.Source.ResetState();
   base.DoPost(this.GetTargetUrl());
   // Only version 1 loads the reply into state.Source. Under version 0 the caller reads the raw
   // reply through GetMessageBodyText and GetMessageBodyBytes.
   if (this.rnifVersion == 1) {
      this.state.Source.SetAlgorithmName(this.GetResponseHeaderText());
      this.state.Source.SetContentBytes(this.GetReceivedBytes());
      this.state.Source.SetSigningCertificate(this.state.Settings);
      // The local certificate wins when set. Otherwise GetRecipientCertificate is used, which here
      // returns the signing certificate chosen at the top of this method.
      if (base.PendingQueue != null) {
         this.state.Source.SetDecryptionCertificate(base.PendingQueue);
      } else {
         this.state.Source.SetDecryptionCertificate(this.GetRecipientCertificate());
      }
      // A sync reply is parsed as a response with true and then as a request. An async reply only
      // gets ParseResponse(false).
      if (this.responseType == 0) {
         this.state.Source.ParseResponse(true);
         this.state.Source.ParseRequest();
      } else {
         this.state.Source.ParseResponse(false);
      }
   }
}
/// <summary>
/// Returns the base session's response header text, the same text WriteHeaders gives the reply
/// message as its algorithm name.
/// </summary>
public string GetMessageBodyText() {
      object result;
      result = this.GetResponseHeaderText();
      return (string)(result);
   }
   public byte[] GetMessageBodyBytes() {
      // Returns the bytes the base session received; "as" yields null if that result is not a byte
      // array.
      object result;
      result = this.GetReceivedBytes();
      return result as byte[];
   }
   /// <summary>
   /// Called from the constructor; it sets hasListener and resets the outgoing message.
   /// </summary>
   public void Initialize() {
      this.hasListener = true;
      this.message.ResetState();
   }
#region Events
   /// <summary>
   /// Each event handler below forwards to the owner connection when there is one; otherwise the
   /// event is dropped.
   /// </summary>
   public override void OnError(int code,string description) {
      if (this.ownerConnection != null) {
         this.ownerConnection.Ys(code,description);
      }
   }
   public override void OnClosed(int code,string description) {
      if (this.ownerConnection != null) {
         this.ownerConnection.YC(code,description);
      }
   }
   public override void OnRedirect(string location,bool[] accept) {
      if (this.ownerConnection != null) {
         this.ownerConnection.YM(location,accept);
      }
   }
   public override void OnSetCookie(string name,string value,string expires,string domain,string path,bool secure) {
      // Cookies are also dropped while the base session holds a lastError, so none are forwarded
      // after a failure.
      bool skip = this.ownerConnection == null || ((SessionBase)this).lastError != null;
      if (!skip) {
         this.ownerConnection.N(name,value,expires,domain,path,secure);
      }
   }
   public override void OnTransfer(int direction,long bytesTransferred,int percentDone,byte[] text) {
      if (this.ownerConnection != null) {
         this.ownerConnection.uC(direction,bytesTransferred,percentDone,text);
      }
   }
   public override void OnMessage(string text) {
      if (this.ownerConnection != null) {
         this.ownerConnection.uN(text);
      }
   }
   public override void OnReceive(byte[] certEncoded,string subject,string issuer,string status,bool[] accept) {
      if (this.ownerConnection != null) {
         this.ownerConnection.J(certEncoded,subject,issuer,status,accept);
      }
   }
   public override void OnResult(int code,string description) {
      if (this.ownerConnection != null) {
         this.ownerConnection.YN(code,description);
      }
   }
#endregion Events
}
}
