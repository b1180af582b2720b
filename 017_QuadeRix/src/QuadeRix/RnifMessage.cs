/*
 * Builds and parses RosettaNet (RNIF) business messages in one of two formats, chosen by
 * rnifVersion. Version 0 selects the 1.1 format: a binary frame with length prefixes around a
 * three-part MIME message, followed by an optional detached signature. Version 1 selects the 2.0
 * format: nested multipart/related MIME, with optional S/MIME encryption of the payload and
 * signing of the whole message. The class holds one preamble, one delivery header and one service
 * header object, plus the service content string; most accessors forward to one of them, and some
 * setters write to two so that either version sees the value. BuildRequest writes the result into
 * K (1.1) or httpBody (2.0). For 2.0, ParseResponse splits the HTTP body and loads x and the smime
 * streams, and ParseRequest then reads the payload from them, so the two must run in that order.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Runtime.InteropServices;

namespace QuadeRix {
  #pragma warning disable 1591

  /// <summary>
  /// Holds the message state between calls; the same instance is reused across messages by calling
  /// ResetState, which clears parts, certificates and parsed headers but keeps the version, mode,
  /// directory and template settings.
  /// </summary>
  internal sealed class RnifMessage : ExpectSession {
    /// <summary>
    /// Values accepted by SetEncryptionType: none, encrypt only the service content and
    /// attachments, or also encrypt the service header (the payload container).
    /// </summary>
    private const int EncryptNone = 0;
    private const int EncryptPayload = 1;
    private const int EncryptPayloadContainer = 2;
    private const int PartPreamble = 0;
    private const int PartDeliveryHeader = 1;
    private const int PartServiceHeader = 2;
    private const int PartServiceContent = 3;
    /// <summary>
    /// Prefixes passed to CreateContentId, so each RNIF 2.0 part gets a distinct Content-ID even
    /// when two IDs are made in the same millisecond.
    /// </summary>
    private const string PreambleIdPrefix = "preamble";
    private const string DeliveryHeaderIdPrefix = "delivery-header";
    private const string ServiceHeaderIdPrefix = "service-headers";
    private const string ServiceContentIdPrefix = "service-content";
    /// <summary>
    /// Multipart boundaries for the outer message, the encrypted inner payload and the HTTP body,
    /// set through SetContentType in BuildRnif20Message and BuildRnif11Message.
    /// </summary>
    private const string MessageBoundary = "boundary-IPWRNIF-Msg";
    private const string PayloadBoundary = "boundary-IPWRNIF-Payload";
    private const string HttpBodyBoundary = "boundary-IPWRNIF-HTTP-Body";
    /// <summary>
    /// The 2.0 part header blocks end with "Content-ID: ", so BuildRnif20Message appends the
    /// generated ID directly after them.
    /// </summary>
    private const string PreambleHeaders = "Content-Type: application/XML\r\nContent-Location: RN-Preamble\r\nContent-Description: RosettaNet-Preamble-Header\r\nContent-ID: ";
    private const string ServiceHeaderHeaders = "Content-Type: application/XML\r\nContent-Location: RN-Service-Header\r\nContent-Description: RosettaNet-Service-Header\r\nContent-ID: ";
    private const string ServiceContentHeaders = "Content-Type: application/XML\r\nContent-Location: RN-Service-Content\r\nContent-Description: RosettaNet-Service-Content\r\nContent-ID: ";
    private const string DeliveryHeaderHeaders = "Content-Type: application/XML\r\nContent-Location: RN-Delivery-Header\r\nContent-Description: RosettaNet-Delivery-Header\r\nContent-ID: ";
    /// <summary>
    /// The start parameter is left open; BuildRnif20Message appends the quoted Content-ID of the
    /// first inner part, which is either the service header or the service content.
    /// </summary>
    private const string PayloadMimeHeader = "Mime-Version: 1.0\r\nContent-Type: multipart/related;\r\n\ttype=\"application/XML\";\r\n\tboundary=\"boundary-IPWRNIF-Payload\";\r\n\tstart=";
    private const string MessageMimeHeader = "Mime-Version: 1.0\r\nContent-Type: multipart/related;\r\n\ttype=\"application/xml\";\r\n\tboundary=\"boundary-IPWRNIF-Msg\"\r\n";
    private const string HttpBodyMimeHeader = "Mime-Version: 1.0\r\nContent-Type: multipart/related; boundary=\"boundary-IPWRNIF-HTTP-Body\"; type=";
    /// <summary>
    /// The 1.1 part headers carry no Content-ID; parts are told apart by RNSubType and by their
    /// order: preamble, service header, then service content.
    /// </summary>
    private const string PreambleHeaders11 = "Content-Type: Application/XML; RNSubType=\"preamble-header\"\r\nContent-Description: Preamble of business message";
    private const string ServiceHeaderHeaders11 = "Content-Type: Application/XML; RNSubType=\"service-header\"\r\nContent-Description: Service headr of business message";
    private const string ServiceContentHeaders11 = "Content-Type: Application/XML; RNSubType=\"service-content\"\r\nContent-Description: Service content of business message";
    private const string Message11MimeHeader = "MIME-Version: 1.0\r\nContent-Type: Multipart/Related;\r\n\tboundary=\"boundary-IPWRNIF-Msg\";\r\n\ttype=\"Application/x-RosettaNet\"\r\nContent-Description: RosettaNet business message";
    private const string MessageDescription = "Content-Description: This is the RosettaNet Business Message.\r\n";
    private const string SignedMessageDescription = "Content-Description: This is a Signed RosettaNet Business Message.\r\n";
    private const string PayloadDescription = "Content-Description: This is the payload.\r\n";
    private const string PayloadContainerDescription = "Content-Description: This is the payload container.\r\n";

    /// <summary>
    /// deliveryHeader is written and read only in 2.0 paths, while preamble and serviceHeader are
    /// used by both versions.
    /// </summary>
    private DeliveryHeaderDocument deliveryHeader;
    private ServiceHeaderWriter serviceHeader;
    private SmimeMessage smime;
    /// <summary>
    /// Result of the last signing, verification or decryption by smime, returned by GetRawContent;
    /// it starts as an empty array.
    /// </summary>
    private byte[] smimeResult;
    /// <summary>
    /// Text of the service content part, set through SetBusinessAction and filled from the parsed
    /// message on receipt.
    /// </summary>
    private string serviceContent;
    /// <summary>
    /// directory and templatePath are joined and passed to the service header while attachments are
    /// parsed; their setters make sure each ends with a path separator.
    /// </summary>
    private string directory;
    private bool skipSignatureCheck;
    private PreambleDocument preamble;
    private MimeMessage httpBody;
    /// <summary>
    /// Set during ParseRnif20Message to x, or to a new handler holding the decrypted inner payload.
    /// </summary>
    private RnifRequestHandler payload;
    /// <summary>
    /// Range 0 to 2, enforced by SetEncryptionType; selects how BuildRnif20Message splits parts
    /// between the outer and encrypted inner message.
    /// </summary>
    private int encryptionType;
    private string templatePath;
    /// <summary>
    /// When true, Content-IDs of generated parts and attachments are wrapped in angle brackets.
    /// </summary>
    private bool deliveryMode;
    /// <summary>
    /// Set through the PrependMessageWithCRLF configuration setting and passed to
    /// httpBody.SetEncodeFlag before the 2.0 body is written.
    /// </summary>
    private bool prependCrlf;
    /// <summary>
    /// 0 selects RNIF 1.1 and 1 selects RNIF 2.0; GetRnifVersion validates it on every read.
    /// </summary>
    private int rnifVersion;

    #region Constructors
    /// <summary>
    /// Creates the header objects, the S/MIME helper and the two MIME containers, then calls
    /// ResetState. Exceptions from ResetState are swallowed, so construction never fails there.
    /// When ResetState succeeds, it overwrites encryptionType with 0.
    /// </summary>
    public RnifMessage(object owner) : base(owner) {
      preamble = null;
      deliveryHeader = null;
      serviceHeader = null;
      smime = null;
      httpBody = null;
      base.x = null;
      payload = null;
      smimeResult = SessionBase.emptyBytes;
      encryptionType = 2;
      serviceContent = "";
      templatePath = "";
      directory = "";
      deliveryMode = false;
      prependCrlf = false;
      rnifVersion = 1;
      base.K = SessionBase.emptyBytes;
      skipSignatureCheck = true;
      serviceHeader = new ServiceHeaderWriter(owner);
      deliveryHeader = new DeliveryHeaderDocument(owner);
      preamble = new PreambleDocument(owner);
      smime = new SmimeMessage(null, owner);
      // The S/MIME output must be multipart, which BuildRnif20Message relies on when it wraps
      // signed and encrypted output as MIME parts.
      smime.SetMimeMultipart(true);
      httpBody = new MimeMessage(null, owner);
      httpBody.SetPrintEnabled(true);
      base.x = new RnifRequestHandler(owner);
      base.x.SetPrintEnabled(true);
      try {
        ResetState();
      } catch (System.Exception) {
      }
    }
    #endregion Constructors
    #region Public Methods
    /// <summary>
    /// Returns the service header's attachment list, cast to ElementList; the list is the same one
    /// that BuildRnif20Message adds to the message and that ResetState clears.
    /// </summary>
    public ElementList GetAttachments() {
      System.Collections.ArrayList value = serviceHeader.GetAttachments();
      return (ElementList) (object) value;
    }
    public string GetBusinessAction() {
      string value = serviceContent;
      return value as string;
    }
    public int GetEncryptionType() {
      int value = encryptionType;
      return value;
    }
    public bool IsDeliveryMode() {
      bool value = deliveryMode;
      return value;
    }
    public void SetDeliveryMode(bool d) {
      deliveryMode = d;
    }
    /// <summary>
    /// Returns the preamble's boolean GetContent result; the string result of GetPreambleText comes
    /// from the RnifHeaderBase overload of GetContent.
    /// </summary>
    public bool HasValidHeader() {
      bool value = preamble.GetContent();
      return value;
    }
    /// <summary>
    /// Writes the same flag to all three header objects so they serialize consistently.
    /// </summary>
    public void SetSecureFlag(bool d) {
      preamble.SetDeclarationIncluded(d);
      serviceHeader.SetXmlDeclaration(d);
      deliveryHeader.SetCapturing(d);
    }
    /// <summary>
    /// Validates before returning, so every version-dependent getter and the Build and Parse entry
    /// points throw 3004 when rnifVersion is out of range.
    /// </summary>
    private int GetRnifVersion() {
      ValidateVersion();
      int value = rnifVersion;
      return value;
    }
    /// <summary>
    /// rnifVersion is assigned before validation, so an invalid value makes this call throw before
    /// the header objects are updated, and it stays stored, so later GetRnifVersion calls throw as
    /// well.
    /// </summary>
    public void SetRnifVersion(int d) {
      rnifVersion = d;
      ValidateVersion();
      preamble.SetVersion(d);
      serviceHeader.SetVersion(d);
      deliveryHeader.SetVersion(d);
    }
    public string GetMimeBoundary() {
      System.Collections.IEnumerable value = smime.GetEncryptionAlgorithm();
      return value as string;
    }
    /// <summary>
    /// Returns the first encryption recipient, or null when there is none; AddCertificate keeps at
    /// most one recipient in the list.
    /// </summary>
    public CertificateRecord GetSigningCertificate() {
      CertificateRecord certificate;
      if (smime.GetRecipients().GetCount() == 0)
        certificate = null;
      else
        certificate = (CertificateRecord) smime.GetRecipients().GetAt(0);
      return certificate;
    }
    /// <summary>
    /// BuildRnif20Message and BuildRnif11Message sign only when this returns a non-null
    /// certificate.
    /// </summary>
    public CertificateRecord GetSigningCertificate2() {
      System.IDisposable value = smime.GetSigningId();
      return (CertificateRecord) (object) value;
    }
    public CertificateRecord GetDecryptionCertificate() {
      IListReader value = smime.GetVerifiedSigner();
      return value as CertificateRecord;
    }
    public string GetHashAlgorithm() {
      System.Collections.IEnumerable value = smime.GetDigestAlgorithm();
      return value as string;
    }
    public bool IsSigned() {
      bool value = smime.GetApplyBase64();
      return value;
    }
    public void SetSigned(bool d) {
      smime.SetApplyBase64(d);
    }
    /// <summary>
    /// Falls back to the shared empty array when smimeResult is null, so callers never receive null
    /// here.
    /// </summary>
    public byte[] GetRawContent() {
      object value = smimeResult != null
             ? smimeResult
             : SessionBase.emptyBytes;
      return value as byte[];
    }
    public string GetPreambleText() {
      object value = ((RnifHeaderBase) preamble).GetContent();
      return value as string;
    }
    public string GetDeliveryText() {
      object value = preamble.GetAuthorityCode();
      return value as string;
    }
    public string GetServiceText() {
      System.IComparable value = preamble.GetVersionIdentifier();
      return value as string;
    }
    public string GetPreambleHeader() {
      System.IConvertible value = ((RnifHeaderBase) deliveryHeader).GetContent();
      return value as string;
    }
    /// <summary>
    /// Version 1 reads the delivery header and version 0 reads the preamble; the same split between
    /// the two header layouts is used by the other conditional getters below.
    /// </summary>
    public string GetServiceHeaderValue() {
      System.IEquatable<string> value = GetRnifVersion() == 1
             ? deliveryHeader.GetMessageDateTime()
             : (GetRnifVersion() == 0
                 ? preamble.GetTimeoutValue()
                 : "");
      return value as string;
    }
    public string GetServiceHeaderName() {
      System.IConvertible value = deliveryHeader.GetReceiverValue();
      return value as string;
    }
    public string GetServiceContentValue() {
      System.IComparable<string> value = GetRnifVersion() == 1
             ? deliveryHeader.GetContentBytes()
             : (GetRnifVersion() == 0
                 ? serviceHeader.GetToPartnerId()
                 : "");
      return value as string;
    }
    public string GetAttachmentName() {
      System.IComparable<string> value = serviceHeader.GetToPartnerClassification();
      return value as string;
    }
    public string GetAttachmentType() {
      System.IConvertible value = serviceHeader.GetGlobalTransactionCode();
      return value as string;
    }
    public string GetAttachmentId() {
      System.IComparable value = serviceHeader.GetTransactionInstanceId();
      return value as string;
    }
    public string GetDeliveryName() {
      System.IEquatable<string> value = deliveryHeader.GetTimeoutValue();
      return value as string;
    }
    public string GetDeliveryId() {
      System.IComparable<string> value = deliveryHeader.GetSenderDomain();
      return value as string;
    }
    public string GetDeliveryType() {
      System.ICloneable value = GetRnifVersion() == 1
             ? deliveryHeader.GetLocationId()
             : (GetRnifVersion() == 0
                 ? serviceHeader.GetFromPartnerId()
                 : "");
      return value as string;
    }
    public string GetDeliveryContent() {
      System.Collections.Generic.IEnumerable<char> value = serviceHeader.GetFromPartnerClassification();
      return value as string;
    }
    public string GetServiceName() {
      System.IEquatable<string> value = deliveryHeader.GetFreeFormText();
      return value as string;
    }
    public string GetServiceType() {
      object value = GetRnifVersion() == 1
             ? deliveryHeader.GetTrackingIdentifier()
             : (GetRnifVersion() == 0
                 ? serviceHeader.GetHeaderInstanceId()
                 : "");
      return value as string;
    }
    public bool HasServiceFlag() {
      bool value = deliveryHeader.HasAffirmation();
      return value;
    }
    public string GetPreambleId() {
      System.IComparable value = serviceHeader.GetContent();
      return value as string;
    }
    public bool IsPreambleFlag() {
      bool value = serviceHeader.HasAction();
      return value;
    }
    public string GetPreambleSubject() {
      System.IConvertible value = serviceHeader.GetActionCode();
      return value as string;
    }
    public string GetPreambleSender() {
      System.IConvertible value = serviceHeader.GetActionMessageStandard();
      return value as string;
    }
    public string GetPreambleReceiver() {
      System.IEquatable<string> value = serviceHeader.GetActionVersion();
      return value as string;
    }
    public string GetPreambleDate() {
      object value = serviceHeader.GetActivityIdentifier();
      return value as string;
    }
    public bool IsPreambleActive() {
      bool value = serviceHeader.HasSignal();
      return value;
    }
    public string GetRecipientName() {
      System.IConvertible value = serviceHeader.GetSignalCode();
      return value as string;
    }
    public string GetRecipientList() {
      System.Collections.IEnumerable value = serviceHeader.GetSignalVersion();
      return value as string;
    }
    public string GetRecipientId() {
      System.IEquatable<string> value = serviceHeader.GetSignatureAlgorithm();
      return value as string;
    }
    public string GetSenderName() {
      object value = serviceHeader.GetSigningCertificate();
      return value as string;
    }
    public bool IsRecipientFlag() {
      bool value = serviceHeader.IsResponse();
      return value;
    }
    public string GetSenderId() {
      System.ICloneable value = serviceHeader.GetResponseActionCode();
      return value as string;
    }
    public string GetSenderAddress() {
      System.IConvertible value = serviceHeader.GetMessageStandardText();
      return value as string;
    }
    public string GetSenderType() {
      System.IComparable value = serviceHeader.GetStandardVersion();
      return value as string;
    }
    public string GetReceiverAddress() {
      System.IConvertible value = serviceHeader.GetTrackingId();
      return value as string;
    }
    public string GetReceiverId() {
      System.IEquatable<string> value = serviceHeader.GetToRoleCode();
      return value as string;
    }
    public string GetReceiverType() {
      object value = serviceHeader.GetToServiceCode();
      return value as string;
    }
    /// <summary>
    /// Version 1 reads the service header's usage mode and version 0 reads the preamble's;
    /// SetAttachmentCount writes both.
    /// </summary>
    public int GetAttachmentCount() {
      int value = GetRnifVersion() == 1
             ? serviceHeader.GetUsageMode()
             : (GetRnifVersion() == 0
                 ? preamble.GetUsageMode()
                 : -1);
      return value;
    }
    public string GetMessageSubject() {
      object value = serviceHeader.GetPartnerDefinedPayloadId();
      return value as string;
    }
    public string GetMessageBody() {
      System.Collections.IEnumerable value = serviceHeader.GetPipCode();
      return value as string;
    }
    public string GetMessageHeader() {
      System.ICloneable value = serviceHeader.GetPipInstanceId();
      return value as string;
    }
    public string GetMessageFooter() {
      System.ICloneable value = serviceHeader.GetPipVersion();
      return value as string;
    }
    public string GetMessageTitle() {
      System.IComparable<string> value = serviceHeader.GetProcessCode();
      return value as string;
    }
    public ElementList GetAttachmentList() {
      object value = serviceHeader.GetQualityElements();
      return value as ElementList;
    }
    public bool IsMessageValid() {
      bool value = serviceHeader.IsKnownPartner();
      return value;
    }
    public string GetMessageVersion() {
      object value = serviceHeader.GetPartnerDomain();
      return value as string;
    }
    public string GetMessageTimestamp() {
      System.IComparable value = serviceHeader.GetPartnerIdentifier();
      return value as string;
    }
    public string GetMessageStatus() {
      System.Collections.Generic.IEnumerable<char> value = serviceHeader.GetLocationId();
      return value as string;
    }
    public string GetMessageOrigin() {
      System.IEquatable<string> value = serviceHeader.GetUniformResourceLocator();
      return value as string;
    }
    public void SetAttachments(ElementList d) {
      serviceHeader.SetAttachments(d);
    }
    #endregion Public Methods
    #region Private Methods
    /// <summary>
    /// Checks a 1-based index: with 3 attachments, 1 to 3 pass, while 0 and 4 throw error 202.
    /// </summary>
    private void CheckAttachmentIndex(int d) {
      object message;
      bool invalid = !(d >= 1 && d <= GetAttachments().GetCount());
      if (invalid) {
        message = "Attachment index must be in the range of 1 to AttachmentCount.";
        throw new ConnectionException(202, message as string);
      }
    }
    public void SetBusinessAction(string d) {
      serviceContent = d;
    }
    /// <summary>
    /// Only 0, 1 and 2 are accepted; for example, 3 throws 3004 and leaves the previous type in
    /// place.
    /// </summary>
    public void SetEncryptionType(int d) {
      bool invalid = !(d >= 0 && d <= 2);
      if (invalid)
        throw new ConnectionException(3004, "Invalid encryption type value.");
      encryptionType = d;
    }
    public void SetMimeBoundary(string d) {
      smime.SetEncryptionAlgorithm(d);
    }
    /// <summary>
    /// Clears the recipient list first, so each call replaces the recipient instead of adding one,
    /// and passing null leaves the list empty, as ResetState does.
    /// </summary>
    public void AddCertificate(CertificateRecord d) {
      ListClearer.ClearList<System.Collections.ArrayList>(smime.GetRecipients(), '\u0003', 'P');
      bool hasCertificate = d != null;
      if (hasCertificate)
        smime.GetRecipients().AddItem(d);
    }
    /// <summary>
    /// Null is allowed so the certificate can be cleared; a non-null certificate without a private
    /// key throws 223 and is not stored.
    /// </summary>
    public void SetSigningCertificate(CertificateRecord d) {
      bool invalid = !(d == null || d.HasPrivateKey());
      if (invalid)
        throw new ConnectionException(223, "Certificate must have a private key.");
      smime.SetSigningId(d);
    }
    public void SetDecryptionCertificate(CertificateRecord d) {
      smime.SetVerifiedSigner(d);
    }
    public void SetHashAlgorithm(string d) {
      smime.SetDigestAlgorithm(d);
    }
    public void SetPreambleText(string d) {
      preamble.GetAttributeValueNs(d, true);
    }
    public void SetPreambleElementId(string d) {
      preamble.AddSignedElementId(d);
    }
    public void SetPreambleVersionIdentifier(string d) {
      preamble.SetVersionIdentifier(d);
    }
    public void SetDeliveryHeaderXml(string d) {
      deliveryHeader.GetAttributeValueNs(d, true);
    }
    /// <summary>
    /// Version 0 returns the K bytes that BuildRnif11Message writes and ParseRnif11Message reads;
    /// version 1 returns the httpBody body.
    /// </summary>
    public byte[] GetContentBytes() {
      System.Array value = GetRnifVersion() == 0
             ? base.K
             : httpBody.GetBody();
      return value as byte[];
    }
    /// <summary>
    /// Stores input for ParseRequest in the place that version reads: K for 1.1, the httpBody body
    /// for 2.0.
    /// </summary>
    public void SetContentBytes(byte[] d) {
      bool isVersion11 = GetRnifVersion() == 0;
      if (isVersion11)
        base.K = d;
      else
        httpBody.SetBody(d);
    }
    public void ClearCertificates() {
      smime.VerifySignatureCore();
    }
    public void ResetSigner() {
      smime.GetSigningCertificate();
    }
    /// <summary>
    /// Only the 2.0 HTTP body has boundary text here, so version 0 returns an empty string, and
    /// SetAlgorithmName does nothing for version 0.
    /// </summary>
    public string GetAlgorithmName() {
      System.IComparable<string> value = GetRnifVersion() == 1
             ? httpBody.GetBoundaryText()
             : "";
      return value as string;
    }
    public void SetAlgorithmName(string d) {
      if (GetRnifVersion() == 1)
        httpBody.SetBoundaryText(d);
    }
    /// <summary>
    /// The time stamp goes to both the delivery header and the preamble so that either version's
    /// headers carry it.
    /// </summary>
    public void SetDateTimeStamp(string d) {
      deliveryHeader.SetCulture(d);
      preamble.SetDateTimeStamp(d);
    }
    public void SetDeliveryHeaderValue(string d) {
      deliveryHeader.GetConfigValue(d);
    }
    /// <summary>
    /// The partner ID is written to the delivery header and the service header, and the same
    /// applies to SetFromPartnerId and SetTrackingIdentifier.
    /// </summary>
    public void SetToPartnerId(string d) {
      deliveryHeader.GetAttributeValueOrNull(d);
      serviceHeader.SetToPartnerId(d);
    }
    public void SetToPartnerClassification(string d) {
      serviceHeader.SetToPartnerClassification(d);
    }
    public void SetGlobalTransactionCode(string d) {
      serviceHeader.SetGlobalTransactionCode(d);
    }
    public void SetTransactionInstanceId(string d) {
      serviceHeader.SetTransactionInstanceId(d);
    }
    public void SetDeliverySenderValue(string d) {
      deliveryHeader.SetSenderValue(d);
    }
    public void ReadDeliveryHeaderFile(string d) {
      deliveryHeader.ReadFile(d);
    }
    public void SetFromPartnerId(string d) {
      deliveryHeader.SetLocationId(d);
      serviceHeader.SetFromPartnerId(d);
    }
    public void SetFromPartnerClassification(string d) {
      serviceHeader.SetFromPartnerClassification(d);
    }
    public void AddDeliveryNamespace(string d) {
      deliveryHeader.AddNamespace(d);
    }
    public void SetTrackingIdentifier(string d) {
      deliveryHeader.SetTrackingIdentifier(d);
      serviceHeader.GetAttributeValueByName(d);
    }
    public void SetAffirmation(bool d) {
      deliveryHeader.SetAffirmation(d);
    }
    public void SetPreambleDate(string d) {
      serviceHeader.GetAttributeValueNs(d, true);
    }
    public void SetPreambleActive(bool d) {
      serviceHeader.SetActionEnabled(d);
    }
    public void SetPreambleId(string d) {
      serviceHeader.SetActionCode(d);
    }
    public void SetPreambleSender(string d) {
      serviceHeader.SetActionMessageStandard(d);
    }
    public void SetServiceAddress(string d) {
      serviceHeader.SetActionVersion(d);
    }
    public void SetServiceVersion(string d) {
      serviceHeader.SetActivityIdentifier(d);
    }
    public void SetServiceFlag(bool d) {
      serviceHeader.SetSignalEnabled(d);
    }
    public void SetServiceName(string d) {
      serviceHeader.SetSignalCode(d);
    }
    public void SetServiceType(string d) {
      serviceHeader.SetSignalVersion(d);
    }
    public void SetRecipientName(string d) {
      serviceHeader.SetPartnerRole(d);
    }
    public void SetRecipientId(string d) {
      serviceHeader.SetFromService(d);
    }
    public void SetRecipientFlag(bool d) {
      serviceHeader.SetResponse(d);
    }
    public void SetSenderName(string d) {
      serviceHeader.SetResponseAction(d);
    }
    public void SetSenderId(string d) {
      serviceHeader.StringToString(d);
    }
    public void SetSenderAddress(string d) {
      serviceHeader.SetStandardVersion(d);
    }
    public void SetSenderType(string d) {
      serviceHeader.SetTrackingId(d);
    }
    public void SetReceiverAddress(string d) {
      serviceHeader.SetToRole(d);
    }
    public void SetReceiverId(string d) {
      serviceHeader.SetToService(d);
    }
    /// <summary>
    /// Writes to both the service header and the preamble, the two sources that GetAttachmentCount
    /// reads depending on version.
    /// </summary>
    public void SetAttachmentCount(int d) {
      serviceHeader.SetUsageMode(d);
      preamble.SetUsageMode(d);
    }
    public void SetMessageSubject(string d) {
      serviceHeader.SetPartnerDefinedPayloadId(d);
    }
    public void SetMessageBody(string d) {
      serviceHeader.SetPipCode(d);
    }
    public void SetMessageHeader(string d) {
      serviceHeader.SetPipInstanceId(d);
    }
    public void SetMessageFooter(string d) {
      serviceHeader.SetPipVersion(d);
    }
    public void SetMessageTitle(string d) {
      serviceHeader.SetProcessCode(d);
    }
    public void SetAttachmentList(ElementList d) {
      serviceHeader.SetQualityElements(d);
    }
    public void SetMessageValid(bool d) {
      serviceHeader.SetKnownPartner(d);
    }
    public void SetMessageVersion(string d) {
      serviceHeader.SetPartnerDomain(d);
    }
    public void SetMessageTimestamp(string d) {
      serviceHeader.SetPartnerIdentifier(d);
    }
    public void SetMessageStatus(string d) {
      serviceHeader.SetLocationId(d);
    }
    public void SetMessageOrigin(string d) {
      serviceHeader.SetUniformResourceLocator(d);
    }
    public string GetAttachmentPath() {
      System.Collections.IEnumerable value = serviceHeader.GetFreeFormText();
      return value as string;
    }
    /// <summary>
    /// The value is given to both the delivery header's domain and the service header's namespace
    /// list.
    /// </summary>
    public void SetMessageFile(string d) {
      deliveryHeader.SetDomainValue(d);
      serviceHeader.AddNamespace(d);
    }
    /// <summary>
    /// Defaults to true in the constructor; ParseRnif20Response checks the outer content type for
    /// multipart/signed only when this is false.
    /// </summary>
    public bool GetSkipSignatureCheck() {
      bool value = skipSignatureCheck;
      return value;
    }
    public void SetSkipSignatureCheck(bool d) {
      skipSignatureCheck = d;
    }
    /// <summary>Builds a Content-ID for a MIME part of the message.</summary>
    private string CreateContentId(string d) {
      // The suffix is the current Unix time in milliseconds modulo 100000, a value from 0 to
      // 99999, formatted by FormatHexInt, so IDs created at different times differ while each
      // prefix keeps parts apart within one message.
      string suffix = EncodingHelper.FormatHexInt((int) (UtilityHelpers.CurrentUnixMillis() % 100000L)) as string;
      System.ICloneable contentId;
      // The two branches get the same prefix, marker and suffix, but only the delivery-mode branch
      // includes the angle brackets around them.
      if (deliveryMode)
        contentId = MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[]{"<", d, ".BribeNexRNIF.", suffix, ".cid>"}, 994, 989);
      else
        contentId = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(d, ".BribeNexRNIF.", suffix, ".cid", 'ë', 207);
      return contentId as string;
    }
    /// <summary>Validates the object's Version property to ensure that it is valid.</summary>
    private void ValidateVersion() {
      // Only 0 (RNIF 1.1) and 1 (RNIF 2.0) pass; any other value throws 3004.
      bool invalid = !(rnifVersion >= 0 && rnifVersion <= 1);
      if (invalid)
        throw new ConnectionException(3004, "Invalid RNIF version value.");
    }
    /// <summary>Serializes the RosettaNet object into a MIME document for 2.0 messages.</summary>
    private void BuildRnif20Message() {
      // Builds the outer message and its preamble and delivery header parts first; those two parts
      // are never encrypted, so a receiver can always read them as parts 0 and 1.
      MimeMessage message = new MimeMessage(null, syncObject);
      string serviceHeaderId = CreateContentId(ServiceHeaderIdPrefix);
      string serviceContentId = CreateContentId(ServiceContentIdPrefix);
      // Each part header is the fixed header block followed by a fresh Content-ID; only the
      // service header and service content IDs are kept, because one of them becomes the inner
      // start parameter.
      MimeEntity preamblePart = new MimeEntity(PathAndCryptoSupport.JoinPaths<string, string>(PreambleHeaders, CreateContentId(PreambleIdPrefix), 328, 367), 3, preamble.GetContentBytes());
      MimeEntity deliveryPart = new MimeEntity(PathAndCryptoSupport.JoinPaths<string, string>(DeliveryHeaderHeaders, CreateContentId(DeliveryHeaderIdPrefix), 285, 314), 3, ((RnifHeaderBase) deliveryHeader).GetContentBytes());
      MimeEntity serviceHeaderPart = new MimeEntity(PathAndCryptoSupport.JoinPaths<string, string>(ServiceHeaderHeaders, serviceHeaderId, 948, 915), 3, serviceHeader.GetContentBytes());
      MimeEntity serviceContentPart = new MimeEntity(PathAndCryptoSupport.JoinPaths<string, string>(ServiceContentHeaders, serviceContentId, 492, 459), 3, EncodingHelper.EncodeDefault(serviceContent));
      message.GetParts().AddItem(preamblePart);
      message.GetParts().AddItem(deliveryPart);
      string startId = "";
      string payloadDescription = "";
      MimeMessage payloadMessage = message;
      // With encryption on, the service content, the attachments and, with container encryption,
      // the service header go into a separate inner message. That message is encrypted and added
      // to the outer message as one part. Otherwise they are added straight after the preamble and
      // the delivery header.
      if (encryptionType != EncryptNone)
        payloadMessage = new MimeMessage(null, syncObject);
      // Worked split: type 0 puts service header, content and attachments in the outer message as
      // parts 2 onward; type 1 keeps the service header as outer part 2 and encrypts content plus
      // attachments, starting at the content; type 2 encrypts header, content and attachments,
      // starting at the header.
      if (encryptionType == EncryptPayloadContainer) {
        startId = serviceHeaderId;
        payloadDescription = PayloadContainerDescription;
      } else {
        startId = serviceContentId;
        payloadDescription = PayloadDescription;
      }
      (encryptionType == EncryptPayload ? message : payloadMessage).GetParts().AddItem(serviceHeaderPart);
      payloadMessage.GetParts().AddItem(serviceContentPart);
      ElementList attachments = GetAttachments();
      for (int index = 0; index < attachments.GetCount(); index++) {
        AttachmentMessage attachment = (AttachmentMessage) attachments.GetAt(index);
        // Attachment Content-IDs come from their display names, bracketed in delivery mode to
        // match the generated parts.
        if (deliveryMode)
          attachment.SetContentId(TransferPump.ReplaceText<string, string, string>("<", attachment.GetDisplayName(), ">", '@', 'K'));
        else
          attachment.SetContentId(attachment.GetDisplayName());
        // An attachment with no data in memory but a non-empty file name is loaded from that file
        // before it is added.
        if (attachment.GetData().Length == 0 && EncodeStream.GetStringLength<string>(attachment.GetFileName(), 204, 251) > 0)
          attachment.LoadSource(attachment.GetFileName(), true);
        payloadMessage.GetParts().AddItem(attachment);
      }
      if (encryptionType != EncryptNone) {
        // The inner payload is written out so its bytes can be fed to smime as the input stream to
        // encrypt.
        payloadMessage.SetContentType(PayloadBoundary);
        payloadMessage.WriteToStream();
        // The S/MIME content header is the payload MIME header with the quoted start ID appended,
        // so the decrypted payload names its first part.
        string payloadHeader = TransferPump.ReplaceText<string, string, string>(PayloadMimeHeader + "\"", startId, "\"", 'Ǿ', 'ǵ');
        ByteArrayStream input = new ByteArrayStream(payloadMessage.GetBody());
        MemoryBufferStream output = new MemoryBufferStream();
        smime.SetContentHeader(payloadHeader);
        smime.SetInputStream(input);
        smime.SetOutputStream(output);
        smime.EncryptWithOptions(false, false, true, 0);
        // The encrypted output becomes one more outer part, after the preamble, the delivery
        // header and, for type 1, the service header.
        MimeEntity encryptedPart = new MimeEntity(PathAndCryptoSupport.JoinPaths<string, string>(smime.JoinHeaders(), payloadDescription, 451, 484), 3, output.ToArray2());
        message.GetParts().AddItem(encryptedPart);
      }
      // The outer message must be written before signing, because signing and the unsigned branch
      // both read message.GetBody().
      message.SetContentType(MessageBoundary);
      message.WriteToStream();
      httpBody.WriteBuffer();
      httpBody.SetContentType(HttpBodyBoundary);
      httpBody.SetContentId("multipart/related");
      // With a signing certificate, the whole outer message is signed with the certificate chain
      // and wrapped as one multipart/signed part; smimeResult keeps the signing result for
      // GetRawContent.
      if (GetSigningCertificate2() != null) {
        smime.SetIncludeCertChain(true);
        ByteArrayStream input = new ByteArrayStream(message.GetBody());
        MemoryBufferStream output = new MemoryBufferStream();
        smime.SetContentHeader(MessageMimeHeader);
        smime.SetInputStream(input);
        smime.SetOutputStream(output);
        smime.EncryptWithOptions(false, true, false, 1);
        smimeResult = smime.GetResult();
        httpBody.GetParts().AddItem(new MimeEntity(PathAndCryptoSupport.JoinPaths<string, string>(smime.JoinHeaders(), SignedMessageDescription, 632, 607), 3, output.ToArray2()));
        // The HTTP body's type parameter names the kind of its single part, which
        // ParseRnif20Response later checks.
        httpBody.SetBoundaryText(HttpBodyMimeHeader + "\"multipart/signed\"");
      } else {
        // Without signing, the outer message bytes go into the HTTP body unchanged under a
        // multipart/related header.
        httpBody.GetParts().AddItem(new MimeEntity(MessageMimeHeader + MessageDescription, 3, message.GetBody()));
        httpBody.SetBoundaryText(HttpBodyMimeHeader + "\"multipart/related\"");
      }
      // Applies the PrependMessageWithCRLF setting just before the HTTP body is written.
      httpBody.SetEncodeFlag(prependCrlf);
      httpBody.WriteToStream();
    }
    /// <summary>Parses the RNIF 2.0 MIME document and populates the properties of the RosettaNet object.</summary>
    private void ParseRnif20Response(bool d) {
      // Parses httpBody before its content type is read; d turns on the strict content-type
      // checks.
      httpBody.GetHashAlgorithm();
      string contentType = httpBody.GetContentId() as string;
      if (d && !EncodingHelper.EqualsIgnoreCaseText(contentType, "multipart/related"))
        throw new ConnectionException(3005, "Unable to parse response: Invalid MIME content type header.");
      string fileName = httpBody.GetFileName() as string;
      // The HTTP body must carry at most one part, the business message, whether it is signed or
      // not.
      if (httpBody.GetParts().GetCount() > 1)
        throw new ConnectionException(3005, "Too many parts in MIME entity.");
      string partType = httpBody.GetPart(0).GetContentType() as string;
      // A signed part is opened one level: its headers and body are handed to smime for later
      // verification, and httpBody is replaced by that part and parsed again so part 0 becomes the
      // inner message.
      if (EncodingHelper.EqualsIgnoreCaseText(partType, "multipart/signed")) {
        // When signature checks are on, the outer header text must also mention multipart/signed,
        // or the response is rejected with 3005.
        if (!skipSignatureCheck && ConnectionHandlerBase2.FindTextIndex<string, string>(fileName, "multipart/signed", 1017, 913) < 0)
          throw new ConnectionException(3005, "Unable to parse response: Invalid MIME content type header.");
        smime.AddHeaderLine(httpBody.GetPart(0).GetHeadersText());
        ByteArrayStream input = new ByteArrayStream(httpBody.GetPart(0).GetBody());
        MemoryBufferStream output = new MemoryBufferStream();
        smime.SetInputStream(input);
        smime.SetOutputStream(output);
        httpBody.SetBoundaryText(httpBody.GetPart(0).GetHeadersText());
        httpBody.SetBody(httpBody.GetPart(0).GetBody());
        httpBody.GetHashAlgorithm();
      }
      // x receives the business message itself; its parts are indexed by ParseRnif20Message, with
      // preamble at 0 and delivery header at 1.
      base.x.SetBoundaryText(httpBody.GetPart(0).GetHeadersText());
      base.x.SetBody(httpBody.GetPart(0).GetBody());
      base.x.GetHashAlgorithm();
      contentType = base.x.GetContentId() as string;
      if (d) {
        if (!EncodingHelper.EqualsIgnoreCaseText(contentType, "multipart/related"))
          throw new ConnectionException(3005, "Unable to parse response: Invalid MIME content type header.");
        // In strict mode only, the preamble and delivery header are read here; without d they are
        // left as they were.
        preamble.GetAttributeValueNs(EncodingHelper.DecodeBytesToText(base.x.GetPart(0).GetBody()), false);
        deliveryHeader.GetAttributeValueNs(EncodingHelper.DecodeBytesToText(base.x.GetPart(1).GetBody()), false);
      }
    }
    /// <summary>Parses the content of an RNIF 2.0 message and populates the RosettaNet object.</summary>
    private void ParseRnif20Message() {
      // When the HTTP body was signed, the signature is verified first, using the streams
      // ParseRnif20Response gave to smime.
      string contentType = httpBody.GetContentId() as string;
      if (EncodingHelper.EqualsIgnoreCaseText(contentType, "multipart/signed"))
        smime.SignWithOptions(false, true);
      smimeResult = smime.GetResult();
      // Parts 0 and 1 are the preamble and delivery header, so the payload starts at index 2.
      int partIndex = 2;
      payload = (RnifRequestHandler) base.x;
      string serviceHeaderText = "";
      string partType = payload.GetPart(partIndex).GetContentType() as string;
      bool headerFound = false;
      // An XML part at index 2 is the service header in clear text, as in encryption types 0 and
      // 1.
      if (EncodingHelper.EqualsIgnoreCaseText(partType, "application/XML")) {
        serviceHeaderText = EncodingHelper.DecodeBytesToText(payload.GetPart(partIndex++).GetBody());
        partType = payload.GetPart(partIndex).GetContentType() as string;
        headerFound = true;
      }
      // An encrypted part is decrypted through smime into a new handler, and indexing restarts at
      // 0 inside it.
      if (EncodingHelper.EqualsIgnoreCaseText(partType, "application/pkcs7-mime")) {
        smime.AddHeaderLine(base.x.GetPart(partIndex).GetHeadersText());
        ByteArrayStream input = new ByteArrayStream(base.x.GetPart(partIndex).GetBody());
        MemoryBufferStream output = new MemoryBufferStream();
        smime.SetInputStream(input);
        smime.SetOutputStream(output);
        smime.SignWithOptions(true, false);
        payload = new RnifRequestHandler(syncObject);
        payload.SetHeaders(smime.GetHeaders());
        payload.SetBody(output.ToArray2());
        payload.GetHashAlgorithm();
        partIndex = 0;
        partType = payload.GetPart(partIndex).GetContentType() as string;
        // If no clear service header was found (encryption type 2), the first decrypted part must
        // be that header, or 3003 is thrown.
        if (!headerFound) {
          if (!EncodingHelper.EqualsIgnoreCaseText(partType, "application/XML"))
            throw new ConnectionException(3003, "Cannot find service header.");
          serviceHeaderText = EncodingHelper.DecodeBytesToText(payload.GetPart(partIndex++).GetBody());
        }
      }
      // Worked example: with type 0, content is part 3 and attachments follow; with type 1,
      // content is inner part 0; with type 2, content is inner part 1.
      if (!EncodingHelper.EqualsIgnoreCaseText(partType, "application/XML"))
        throw new ConnectionException(3005, "Unable to parse response: Invalid MIME content type header.");
      SetBusinessAction(EncodingHelper.DecodeBytesToText(payload.GetPart(partIndex++).GetBody()));
      try {
        // The service header reads its attachments from the remaining parts, starting at
        // partIndex, resolving files against the directory joined with the template path.
        serviceHeader.SetContext(payload, partIndex, PathAndCryptoSupport.JoinPaths<string, string>(directory, templatePath, 474, 498));
        serviceHeader.GetAttributeValueNs(serviceHeaderText, false);
      } finally {
        // Clears the context even when parsing throws, so the handler and index do not stay
        // attached to the service header.
        serviceHeader.SetContext(null, 0, "");
      }
    }
    /// <summary>Parses the RNIF 1.1 MIME document and populates the RosettaNet object.</summary>
    private void ParseRnif11Message() {
      // K must start with the same marker value that BuildRnif11Message writes in its first 4
      // bytes.
      if (!(base.K != null && base.K.Length >= 4 && EncodingHelper.ReadInt32At(base.K, 0) == 65792))
        throw new ConnectionException(3009, "Invalid version number.");
      if (base.K.Length < 8)
        throw new ConnectionException(3010, "Unable get content length: Bad RosettaNet Object format.");
      // Layout: marker at 0, content length at 4, content from 8, signature length at 8 plus the
      // content length, then the signature. For example, with content length 100, K needs at least
      // 108 bytes, and the signature length is read at offset 108.
      int contentLength = EncodingHelper.ReadInt32At(base.K, 4);
      if (base.K.Length < contentLength + 8)
        throw new ConnectionException(3010, "Invalid content length: Bad RosettaNet Object format.");
      string content = timeoutWaiter.SliceBytes(base.K, 8, contentLength) as string;
      // The content is MIME headers, then a blank line, then the body; the body starts 4
      // characters after the match.
      int headerEnd = ConnectionHandlerBase2.FindTextIndex<string, string>(content, "\r\n\r\n", 164, 204);
      if (headerEnd < 0)
        throw new ConnectionException(3005, "Cannot find mime header: Invalid MIME.");
      MimeMessage message = new MimeMessage(null, syncObject);
      message.SetBoundaryText(EncodingHelper.Substring(content, 0, headerEnd));
      message.SetBody(EncodingHelper.EncodeWithCharset(EncodingHelper.SubstringFrom(content, headerEnd + 4), timeoutWaiter.GetValue()));
      message.GetHashAlgorithm();
      // The 1.1 parts are fixed by position: preamble, service header, then service content.
      preamble.GetAttributeValueNs(timeoutWaiter.DecodeBytes(message.GetPart(0).GetBody()), false);
      serviceHeader.GetAttributeValueNs(timeoutWaiter.DecodeBytes(message.GetPart(1).GetBody()), false);
      SetBusinessAction(timeoutWaiter.DecodeBytes(message.GetPart(2).GetBody()));
      if (base.K.Length < contentLength + 12)
        throw new ConnectionException(3010, "Unable get signature length: Bad RosettaNet Object format.");
      int signatureLength = EncodingHelper.ReadInt32At(base.K, contentLength + 8);
      // Continuing the example, a signature length of 50 requires at least 162 bytes; a length of
      // 0 means the message is unsigned.
      if (base.K.Length < signatureLength + contentLength + 12)
        throw new ConnectionException(3010, "Invalid signature length: Bad RosettaNet Object format.");
      if (signatureLength > 0) {
        // The detached signature covers exactly the content bytes from offset 8.
        smime.VerifyDetached(EncodingHelper.SliceBytes(base.K, 8, contentLength), EncodingHelper.SliceBytes(base.K, contentLength + 12, signatureLength));
        smimeResult = smime.GetResult();
      }
    }
    /// <summary>Serializes the RosettaNet object into a MIME document for 1.1 messages.</summary>
    private void BuildRnif11Message() {
      // Writes the frame that ParseRnif11Message reads: marker, content length, header text and
      // body, then the signature length and signature.
      ByteBuffer5 buffer = new ByteBuffer5();
      MimeMessage message = new MimeMessage(null, syncObject);
      MimeEntity preamblePart = new MimeEntity(PreambleHeaders11, 3, preamble.GetContentBytes());
      MimeEntity serviceHeaderPart = new MimeEntity(ServiceHeaderHeaders11, 3, serviceHeader.GetContentBytes());
      MimeEntity serviceContentPart = new MimeEntity(ServiceContentHeaders11, 3, EncodingHelper.EncodeDefault(serviceContent));
      message.GetParts().AddItem(preamblePart);
      message.GetParts().AddItem(serviceHeaderPart);
      message.GetParts().AddItem(serviceContentPart);
      message.SetBoundaryText(Message11MimeHeader);
      message.SetContentType(MessageBoundary);
      message.WriteToStream();
      buffer.AppendPair(65792, 4);
      // The content length counts the header text plus the body bytes, which is exactly what the
      // next two appends write.
      buffer.AppendPair(EncodeStream.GetStringLength<string>(message.GetBoundaryText(), 568, 527) + message.GetBody().Length, 4);
      buffer.AppendText(message.GetBoundaryText());
      buffer.Append(message.GetBody());
      // The signature is made over the same header text and body bytes that were framed, so the
      // reader can verify the content slice as-is.
      if (GetSigningCertificate2() != null) {
        ByteBuffer5 signedContent = new ByteBuffer5();
        signedContent.AppendText(message.GetBoundaryText());
        signedContent.Append(message.GetBody());
        byte[] signature = smime.EncryptBytes(signedContent.ToArray());
        buffer.AppendPair(signature.Length, 4);
        buffer.Append(signature);
      } else {
        // A zero signature length tells ParseRnif11Message to skip verification.
        buffer.AppendPair(0, 4);
      }
      base.K = buffer.ToArray();
    }
    /// <summary>Applies a configuration setting.</summary>
    protected internal override string ApplyConfigProperty(OptionSet d) {
      // Reading the setting returns the current flag as text; writing it parses a boolean and
      // returns an empty string. Every other setting is passed to the base class.
      if (d.Is("PrependMessageWithCRLF")) {
        if (d.IsValueRequest())
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object) prependCrlf, 540, 529) as string;
        prependCrlf = d.AsBool();
        return "";
      }
      return base.ApplyConfigProperty(d) as string;
    }
    /// <summary>Serialize the RosettaNet object to a MIME document.</summary>
    public void BuildRequest() {
      // Dispatches on version; GetRnifVersion throws first if the version is invalid.
      if (GetRnifVersion() == 0)
        BuildRnif11Message();
      else if (GetRnifVersion() == 1)
        BuildRnif20Message();
    }
    /// <summary>Parse a MIME response document and populate the RosettaNet object.</summary>
    public void ParseResponse(bool d) {
      // RNIF 1.1 has no response envelope to split, so version 0 returns without doing anything.
      if (GetRnifVersion() == 0)
        return;
      if (GetRnifVersion() == 1)
        ParseRnif20Response(d);
    }
    /// <summary>Parses the content of the RosettaNet object.</summary>
    public void ParseRequest() {
      if (GetRnifVersion() == 0)
        ParseRnif11Message();
      else if (GetRnifVersion() == 1)
        ParseRnif20Message();
    }
    /// <summary>Sets the template path, appending a path separator when it is missing.</summary>
    public void SetTemplatePath(string d) {
      // Adds a backslash only when the path ends in neither "/" nor "\"; for example, "tmpl/" is
      // kept as it is.
      bool endsWithSeparator = d != null && (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(d, "/", 278, 'ċ') || MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(d, "\\", 736, '˽'));
      if (endsWithSeparator)
        templatePath = d;
      else
        templatePath = PathAndCryptoSupport.JoinPaths<string, string>(d, "\\", 679, 640) as string;
    }
    public string GetTemplatePath() {
      System.Collections.IEnumerable value = templatePath;
      return value as string;
    }
    /// <summary>Sets the directory, appending a path separator when it is missing.</summary>
    public void SetDirectory(string d) {
      // For example, "C:\\in" becomes "C:\\in\\"; a null value becomes just "\\" through string
      // concatenation.
      bool endsWithSeparator = d != null && (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(d, "/", 717, 'ː') || MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(d, "\\", 964, 'ϙ'));
      if (endsWithSeparator)
        directory = d;
      else
        directory = d + "\\";
    }
    public string GetDirectory() {
      System.Collections.Generic.IEnumerable<char> value = directory;
      return value as string;
    }
    /// <summary>Sets default values to RosettaNet object properties.</summary>
    public void ResetState() {
      // Sets encryption to none, empties both MIME containers and the S/MIME state, clears the
      // signing, decryption and recipient certificates, resets the three headers and empties the
      // attachment list; version, delivery mode, paths and the CRLF and signature-check flags are
      // left unchanged.
      SetEncryptionType(0);
      httpBody.ResetParts();
      base.x.ResetParts();
      smime.Reset();
      smime.SetContent(SessionBase.emptyBytes);
      this.SetSigningCertificate(null);
      this.SetDecryptionCertificate(null);
      AddCertificate(null);
      preamble.FinalizeParser();
      deliveryHeader.FinalizeParser();
      serviceHeader.FinalizeParser();
      ListClearer.ClearList<System.Collections.ArrayList>(serviceHeader.GetAttachments(), 'ò', '¡');
    }
    #endregion Private Methods
    #region Attributes
    [StructLayout(LayoutKind.Auto)]
    internal struct MessageParts {
      internal ElementList Items;
      internal ElementList ExtraItems;
      internal TextBuffer3 Buffer;
      internal string Name;
      internal string Value;
      internal string Type;
    }
    #endregion Attributes
  }

  #pragma warning restore 1591
}
