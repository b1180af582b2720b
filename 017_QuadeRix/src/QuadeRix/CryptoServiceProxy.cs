using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Resources;
using MelmeTro;
namespace QuadeRix {
/// <summary>
/// Wraps one RnifHttpHandler and forwards each accessor to it. Methods that wrap their call turn a
/// ConnectionException into an MelmeTroErrorException. Methods with no try block let handler errors
/// through unchanged.
/// </summary>
public class CryptoServiceProxy : ProxyBase, System.IDisposable {
  /// <summary>
  /// These three values match the numbers that GetCryptoModeName and SetCryptoModeName convert: 0
  /// is NO_ENCRYPTION, 1 is ENCRYPT_SERVICE_CONTENT and 2 is ENCRYPT_PAYLOAD_CONTAINER.
  /// </summary>
  public const int NoEncryption = 0;
  public const int EncryptServiceContent = 1;
  public const int EncryptPayloadContainer = 2;
  /// <summary>
  /// These values match the environment names: 0 is TEST and 1 is PRODUCTION.
  /// </summary>
  public const int Test = 0;
  public const int Production = 1;
  /// <summary>
  /// These values match the names used by GetServiceModeName: 0 is SYNC and 1 is ASYNC.
  /// </summary>
  public const int Sync = 0;
  public const int Async = 1;
  public const int ModeOne = 0;
  public const int ModeTwo = 1;

  private RnifHttpHandler handler;
  private DispositionNotifier.ResultHolder options;

  /// <summary>
  /// Passes a typed null so this call resolves to the ClientOptions overload. It starts without
  /// options, which SetConfiguration can supply later.
  /// </summary>
  public CryptoServiceProxy():this ((ClientOptions)null) {
  }
  public CryptoServiceProxy(ClientOptions d) {
    // Set to null before the try so the field has a defined value if construction of the handler
    // throws.
    handler = null;
    options.Payload = d;
    try {
      // This object is passed twice to the handler.
      handler = new RnifHttpHandler(this, this);
      // Applies blank defaults to every header field before the host sets any value.
      handler.SetKeyName("");
      handler.SetSecure(false);
      handler.SetSender("");
      handler.SetSubject("");
      handler.SetNotes("");
      handler.SetTimestamp("");
      // The content type is the one default that is not blank. It starts as "3DES", and
      // GetSessionCode reports it until SetSessionCode replaces it.
      handler.SetContentType("3DES");
      handler.SetComments("");
      handler.SetContact("");
      handler.SetItemCount(0);
      handler.SetFromRole("");
      handler.SetActionCode("");
      handler.SetTransactionId("");
      handler.SetNonce("");
      handler.SetLocale("");
      handler.SetReference("");
      handler.SetSupplier("");
      handler.SetBuyer("");
      handler.SetDescription("");
      handler.SetCurrency("");
      handler.SetChannel("");
      handler.SetEnabled(false);
      handler.SetSegment("");
      handler.SetPriority("");
      handler.SetVersionLabel("");
      handler.SetRegion("");
      handler.SetLabel("");
      handler.SetCategory("");
      // This call takes the same path as SetSessionNickname, here with an empty string.
      handler.GetConfigValue("");
      handler.SetHasSignature(false);
      // The body starts as an empty array, not null, so GetRawBytes returns a zero-length array
      // before anything is set.
      handler.SetBodyBytes(new byte[0]);
      handler.SetRequestText("");
      handler.SetCompressed(false);
      handler.AddSignedElementId("");
      handler.SetAuthor("");
      handler.SetBillTo("");
      handler.SetValid(false);
      handler.SetShipTo("");
      handler.SetProcessCode("");
      handler.SetSignature("");
      handler.SetCountryCode("");
      handler.SetUnitCode("");
    } catch (ConnectionException) {
    }
  }
  /// <summary>
  /// Disposing twice is harmless: the second call sees null and does nothing. Any accessor used
  /// after Dispose dereferences a null handler.
  /// </summary>
  public void Dispose() {
    if (handler != null) {
      handler.Dispose();
      handler = null;
    }
  }
  /// <summary>
  /// Only replaces the stored options. The handler created in the constructor is kept.
  /// </summary>
  public void SetConfiguration(ClientOptions d) {
    options.Payload = d;
  }
  public string GetSessionName() {
    return handler.GetNotes();
  }
  public void SetSessionName(string value) {
    try {
      handler.SetKeyName(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public bool IsConnected() {
    return handler.IsSecure();
  }
  public void SetEnabled(bool value) {
    try {
      handler.SetSecure(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetDescription() {
    return handler.GetKeyName();
  }
  public void SetDescription(string value) {
    try {
      handler.SetSender(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetVersion() {
    return handler.GetSender();
  }
  public void SetHost(string value) {
    try {
      handler.SetSubject(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  /// <summary>
  /// This group works on the list that handler.GetSigningCertificate returns. Each entry is an
  /// AttachmentMessage, and the index is passed straight to the list helpers.
  /// </summary>
  public void ClearItemAt(int index) {
    // Not wrapped in try, so a failure while removing reaches the caller as is.
    BusException.RemoveItemAt<ArrayList>(handler.GetSigningCertificate(), index, '̵', 'ͳ');
  }
  public void ClearItems() {
    ListClearer.ClearList<ArrayList>(handler.GetSigningCertificate(), '\u0086', 'Õ');
  }
  /// <summary>
  /// Each Add method appends to the end of the list, so new entries take the index equal to the
  /// count before the call.
  /// </summary>
  public void AddEmptyItem() {
    SessionHandler.AddToList<ArrayList, object>(handler.GetSigningCertificate(), new AttachmentMessage(), 494, 395);
  }
  public void AddItem(string k) {
    SessionHandler.AddToList<ArrayList, object>(handler.GetSigningCertificate(), new AttachmentMessage(k), 1002, 911);
  }
  public void AddItemPair(string k, string j) {
    SessionHandler.AddToList<ArrayList, object>(handler.GetSigningCertificate(), new AttachmentMessage(k, j), 779, 878);
  }
  public void AddItemTriple(string k, string j, string i) {
    SessionHandler.AddToList<ArrayList, object>(handler.GetSigningCertificate(), new AttachmentMessage(k, j, i), 851, 822);
  }
  public void AddItemQuad(string k, string j, string i, string m) {
    SessionHandler.AddToList<ArrayList, object>(handler.GetSigningCertificate(), new AttachmentMessage(k, j, i, m), 888, 797);
  }
  public int CountItems() {
    return Pop3Connection.CountItems<ArrayList>(handler.GetSigningCertificate(), 549, 'ɩ');
  }
  /// <summary>
  /// Every per-item accessor casts the entry to AttachmentMessage. An entry of another type fails
  /// with InvalidCastException, which the ConnectionException catch does not convert.
  /// </summary>
  public byte[] GetItemBytes(int index) {
    return ((AttachmentMessage)ListItemGetter.GetItem<ArrayList>(handler.GetSigningCertificate(), index, 'ƕ', 420)).GetData();
  }
  public string GetItemText(int index) {
    try {
      // Decodes the stored bytes using the value from the handler's GetSigningCertificate, reached
      // through its SessionBase type.
      return CodecHelper.GetString(((AttachmentMessage)ListItemGetter.GetItem<ArrayList>(handler.GetSigningCertificate(), index, 'ó', 194)).GetData(), ((SessionBase)handler).GetSigningCertificate());
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void SetItemBytes(int index, byte[] value) {
    try {
      ((AttachmentMessage)ListItemGetter.GetItem<ArrayList>(handler.GetSigningCertificate(), index, 'Ϣ', 979)).SetData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 798, '̓') : null);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void SetItemByteRange(int index, byte[] value, int offset, int length) {
    try {
      ((AttachmentMessage)ListItemGetter.GetItem<ArrayList>(handler.GetSigningCertificate(), index, 'ˋ', 762)).SetData(EncodingHelper.SliceBytes(value, offset, length));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void SetItemText(int index, string value) {
    try {
      ((AttachmentMessage)ListItemGetter.GetItem<ArrayList>(handler.GetSigningCertificate(), index, 'ŉ', 376)).SetData(EncodingHelper.EncodeDefault(value));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetItemString(int index) {
    return ((AttachmentMessage)ListItemGetter.GetItem<ArrayList>(handler.GetSigningCertificate(), index, 'ș', 552)).GetMessageText();
  }
  public void SetItemValue(int index, string value) {
    try {
      ((AttachmentMessage)ListItemGetter.GetItem<ArrayList>(handler.GetSigningCertificate(), index, '˯', 734)).SetMessageText(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetItemSource(int index) {
    return ((AttachmentMessage)ListItemGetter.GetItem<ArrayList>(handler.GetSigningCertificate(), index, 'ŗ', 358)).GetFileName();
  }
  public void SetItemCaption(int index, string value) {
    try {
      ((AttachmentMessage)ListItemGetter.GetItem<ArrayList>(handler.GetSigningCertificate(), index, '\u0089', 184)).SetFileName(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetItemChars(int index) {
    return ((AttachmentMessage)ListItemGetter.GetItem<ArrayList>(handler.GetSigningCertificate(), index, '{', 74)).GetDisplayName();
  }
  public void SetItemLabel(int index, string value) {
    try {
      ((AttachmentMessage)ListItemGetter.GetItem<ArrayList>(handler.GetSigningCertificate(), index, '\u007F', 78)).SetBoundary(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public Stream GetItemStream(int index) {
    return (Stream)((AttachmentMessage)ListItemGetter.GetItem<ArrayList>(handler.GetSigningCertificate(), index, 'ń', 373)).GetAttachment();
  }
  public void SetItemStream(int index, Stream value) {
    try {
      ((AttachmentMessage)ListItemGetter.GetItem<ArrayList>(handler.GetSigningCertificate(), index, 'ʌ', 701)).SetAttachment((StreamWrapper)value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetItemKey(int index) {
    return ((AttachmentMessage)ListItemGetter.GetItem<ArrayList>(handler.GetSigningCertificate(), index, 'ů', 350)).GetContentName();
  }
  public void SetItemKey(int index, string value) {
    try {
      ((AttachmentMessage)ListItemGetter.GetItem<ArrayList>(handler.GetSigningCertificate(), index, 'ē', 290)).SetHeader(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public Stream GetItemData(int index) {
    return (Stream)((AttachmentMessage)ListItemGetter.GetItem<ArrayList>(handler.GetSigningCertificate(), index, 'Ó', 226)).GetStreamBody();
  }
  public void SetItemData(int index, Stream value) {
    // Uses the same list-helper arguments as GetItemStream.
    try {
      ((AttachmentMessage)ListItemGetter.GetItem<ArrayList>(handler.GetSigningCertificate(), index, 'ń', 373)).SetStreamBody((StreamWrapper)value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetCurrentName() {
    return handler.GetVersionLabel();
  }
  public void SetCurrentName(string value) {
    try {
      handler.SetNotes(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  /// <summary>
  /// Each AddEntry overload builds a new CertificateRecord and hands it to SetAttachment. The
  /// Primary accessors below then read and write the record the handler returns from
  /// GetAttachments.
  /// </summary>
  public void AddDefaultEntry() {
    try {
      handler.SetAttachment(new CertificateRecord());
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void AddEntry(string value) {
    try {
      handler.SetAttachment(new CertificateRecord(value));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void AddBytesEntry(byte[] value) {
    try {
      // The byte array is copied so the record does not share the caller's array.
      handler.SetAttachment(new CertificateRecord(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 278, 'ě') : null));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void AddFullEntry(int kind, string store, string password, string subject) {
    try {
      handler.SetAttachment(new CertificateRecord(kind, store, password, subject));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void AddEntryWithBytes(int kind, string store, string password, byte[] subject) {
    try {
      // Only non-null arrays are copied. A null subject is passed on as null.
      handler.SetAttachment(new CertificateRecord(kind, store, password, subject != null ? (byte[])SinkBase.CloneObject<System.Array>(subject, 459, 'ǆ') : null));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void AddEntryWithLeadBytes(int kind, byte[] store, string password, string subject) {
    try {
      handler.SetAttachment(new CertificateRecord(kind, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 326, 'ŋ') : null, password, subject));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void AddEntryWithBothBytes(int kind, byte[] store, string password, byte[] subject) {
    try {
      handler.SetAttachment(new CertificateRecord(kind, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 630, 'ɻ') : null, password, subject != null ? (byte[])SinkBase.CloneObject<System.Array>(subject, 285, 'Đ') : null));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetPrimaryValue() {
    return handler.GetAttachments().GetValidFromText();
  }
  public byte[] GetPrimaryBytes() {
    return handler.GetAttachments().GetExportData();
  }
  public void SetPrimaryBytes(byte[] value) {
    try {
      // Loading replaces the record's content with a copy of the caller's bytes.
      handler.GetAttachments().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 206, 'Ã') : null);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void SetPrimaryByteRange(byte[] value, int offset, int length) {
    try {
      handler.GetAttachments().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void SetPrimaryText(string value) {
    try {
      handler.GetAttachments().LoadFromData(EncodingHelper.EncodeDefault(value));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetPrimaryName() {
    return handler.GetAttachments().GetValidToText();
  }
  public string GetPrimaryLabel() {
    return handler.GetAttachments().GetEnhancedKeyUsage();
  }
  public void SetPrimaryLabel(string value) {
    try {
      handler.GetAttachments().SetEnhancedKeyUsage(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetPrimaryChars() {
    return handler.GetAttachments().GetSshPublicKey();
  }
  public string GetPrimaryCopy() {
    return handler.GetAttachments().GetSerialNumber();
  }
  public string GetPrimaryTag() {
    return handler.GetAttachments().GetTextData();
  }
  public bool IsPrimaryEnabled() {
    return handler.GetAttachments().HasPrivateKey();
  }
  public string GetPrimaryCode() {
    return handler.GetAttachments().GetKeyContainer();
  }
  public string GetPrimaryToken() {
    return handler.GetAttachments().GetCharData();
  }
  public string GetPrimaryAlias() {
    return handler.GetAttachments().GetKeyAlgorithmName();
  }
  public void SetPrimaryAlias(string value) {
    try {
      handler.GetAttachments().SetKeyAlgorithm(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public int CountPrimary() {
    return handler.GetAttachments().GetVersion();
  }
  public string GetPrimaryDescription() {
    return handler.GetAttachments().GetFriendlyName();
  }
  public string GetPrimaryNote() {
    return handler.GetAttachments().GetSubjectSummary();
  }
  public byte[] GetPrimaryArray() {
    return handler.GetAttachments().GetStoreBytes();
  }
  public void SetPrimaryArray(byte[] value) {
    try {
      handler.GetAttachments().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 40, '%') : null);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void SetPrimaryArrayRange(byte[] value, int offset, int length) {
    try {
      handler.GetAttachments().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void SetPrimaryString(string value) {
    try {
      handler.GetAttachments().SetStoreData(EncodingHelper.EncodeDefault(value));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetPrimaryTitle() {
    return handler.GetAttachments().GetDotNetLabelText();
  }
  public void SetPrimaryTitle(string value) {
    try {
      handler.GetAttachments().SetStorePath(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public int GetEncryptionKind() {
    return handler.GetAttachments().GetStoreType();
  }
  /// <summary>
  /// Maps the store type to its text name. The same 0–17 table is used for the Secondary and
  /// Tertiary records, and each SetKindName method is its exact reverse.
  /// </summary>
  public string GetEncryptionKindName() {
    try {
      int kind = GetEncryptionKind();
      switch (kind) {
        case 0: return "USER";
        case 1: return "MACHINE";
        case 2: return "PFXFILE";
        case 3: return "PFXBLOB";
        case 4: return "JKSFILE";
        case 5: return "JKSBLOB";
        case 6: return "PEMKEY_FILE";
        case 7: return "PEMKEY_BLOB";
        case 8: return "PUBLIC_KEY_FILE";
        case 9: return "PUBLIC_KEY_BLOB";
        case 10: return "SSHPUBLIC_KEY_BLOB";
        case 11: return "P7BFILE";
        case 12: return "P7BBLOB";
        case 13: return "SSHPUBLIC_KEY_FILE";
        case 14: return "PPKFILE";
        case 15: return "PPKBLOB";
        case 16: return "XMLFILE";
        case 17: return "XMLBLOB";
        default:
          // A store type outside 0–17 is reported as a ConnectionException, which the catch below
          // rethrows as MelmeTroErrorException.
          throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", kind, "' is invalid.", 490, 394));
      }
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void SetEncryptionKind(int value) {
    try {
      handler.GetAttachments().SetStoreType(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void SetEncryptionKindName(string value) {
    try {
      // Null is rejected explicitly, because the switch below would otherwise just fall through to
      // the generic "invalid" message.
      if (value == null) {
        throw new ConnectionException("The Enum string value can't be null.");
      }
      // The input is trimmed first, so " USER " matches. The switch compares exactly, so "user"
      // does not match.
      string text = EnumParser.TrimText<string>(value, 277, 284);
      switch (text) {
        case "USER": SetEncryptionKind(0); return;
        case "MACHINE": SetEncryptionKind(1); return;
        case "PFXFILE": SetEncryptionKind(2); return;
        case "PFXBLOB": SetEncryptionKind(3); return;
        case "JKSFILE": SetEncryptionKind(4); return;
        case "JKSBLOB": SetEncryptionKind(5); return;
        case "PEMKEY_FILE": SetEncryptionKind(6); return;
        case "PEMKEY_BLOB": SetEncryptionKind(7); return;
        case "PUBLIC_KEY_FILE": SetEncryptionKind(8); return;
        case "PUBLIC_KEY_BLOB": SetEncryptionKind(9); return;
        case "SSHPUBLIC_KEY_BLOB": SetEncryptionKind(10); return;
        case "P7BFILE": SetEncryptionKind(11); return;
        case "P7BBLOB": SetEncryptionKind(12); return;
        case "SSHPUBLIC_KEY_FILE": SetEncryptionKind(13); return;
        case "PPKFILE": SetEncryptionKind(14); return;
        case "PPKBLOB": SetEncryptionKind(15); return;
        case "XMLFILE": SetEncryptionKind(16); return;
        case "XMLBLOB": SetEncryptionKind(17); return;
      }
      // The message quotes the value as the caller gave it, not the trimmed text.
      throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", '\u0097', '\u009C'));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetPrimaryIdentifier() {
    return handler.GetAttachments().GetSubjectName();
  }
  public void SetPrimaryIdentifier(string value) {
    try {
      handler.GetAttachments().LoadBySubject(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetPrimaryOwner() {
    return handler.GetAttachments().GetSubjectAltNameText();
  }
  public string GetPrimaryRemark() {
    return handler.GetAttachments().GetThumbprintText();
  }
  public string GetPrimaryHint() {
    return handler.GetAttachments().GetIssuerText();
  }
  public string GetPrimaryOrigin() {
    return handler.GetAttachments().GetKeyUsageText();
  }
  public void SetPrimaryOrigin(string value) {
    try {
      handler.GetAttachments().SetKeyUsageText(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public int CountPrimaryEntries() {
    return handler.GetAttachments().GetKeyUsageFlags();
  }
  public void SetPrimaryEntryCount(int value) {
    try {
      handler.GetAttachments().SetKeyUsageFlags(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetPrimaryGroup() {
    return handler.GetAttachments().GetPrivateKeyName();
  }
  public string GetSessionLabel() {
    return handler.GetSignatureAlgorithm();
  }
  public void SetSessionLabel(string value) {
    try {
      handler.SetTimestamp(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSessionCode() {
    return handler.GetContentType();
  }
  public void SetSessionCode(string value) {
    try {
      handler.SetContentType(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public int GetCryptoMode() {
    return handler.GetRetryCount();
  }
  /// <summary>
  /// Converts the mode number to its name. Only 0, 1 and 2 have names, matching the encryption
  /// constants at the top of the class.
  /// </summary>
  public string GetCryptoModeName() {
    try {
      int mode = GetCryptoMode();
      switch (mode) {
        case 0: return "NO_ENCRYPTION";
        case 1: return "ENCRYPT_SERVICE_CONTENT";
        case 2: return "ENCRYPT_PAYLOAD_CONTAINER";
        default:
          throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", mode, "' is invalid.", 764, 668));
      }
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void SetCryptoMode(int value) {
    try {
      handler.SetRetryCount(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void SetCryptoModeName(string value) {
    try {
      if (value == null) {
        throw new ConnectionException("The Enum string value can't be null.");
      }
      string text = EnumParser.TrimText<string>(value, 455, 462);
      // If trimming returns null, the input is treated as invalid and no mode is set.
      if (text != null) {
        // Checks each name in turn and returns as soon as one matches. Only a value that matches
        // none of them reaches the throw below.
        if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "NO_ENCRYPTION", 'ǋ', 'Ƕ')) {
          SetCryptoMode(0);
          return;
        }
        if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "ENCRYPT_SERVICE_CONTENT", 'ȉ', 'ȴ')) {
          SetCryptoMode(1);
          return;
        }
        if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "ENCRYPT_PAYLOAD_CONTAINER", '\t', '4')) {
          SetCryptoMode(2);
          return;
        }
      }
      // The invalid value is quoted here without trimming.
      throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSessionTag() {
    return handler.GetSubject();
  }
  public void SetSessionTag(string value) {
    try {
      handler.SetComments(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSessionHint() {
    return handler.GetComments();
  }
  public void SetSessionHint(string value) {
    try {
      handler.SetContact(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public int GetEnvironment() {
    return handler.GetItemCount();
  }
  /// <summary>
  /// Only 0 and 1 have names. Any other stored number throws when its name is asked for, even
  /// though SetEnvironment accepted it.
  /// </summary>
  public string GetEnvironmentName() {
    try {
      int environment = GetEnvironment();
      switch (environment) {
        case 0: return "TEST";
        case 1: return "PRODUCTION";
        default:
          throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", environment, "' is invalid.", 532, 628));
      }
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void SetEnvironment(int value) {
    try {
      handler.SetItemCount(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  /// <summary>
  /// Parsed the same way as the crypto mode: null throws, the text is trimmed, and each known name
  /// is compared in turn.
  /// </summary>
  public void SetEnvironmentName(string value) {
    try {
      if (value == null) {
        throw new ConnectionException("The Enum string value can't be null.");
      }
      string text = EnumParser.TrimText<string>(value, 908, 901);
      if (text != null) {
        if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "TEST", 'ǜ', 'ǡ')) {
          SetEnvironment(0);
          return;
        }
        if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "PRODUCTION", 'ĭ', 'Đ')) {
          SetEnvironment(1);
          return;
        }
      }
      throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", '̖', '̝'));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSessionTitle() {
    return handler.ThrowPendingErrors();
  }
  public void SetSessionTitle(string value) {
    try {
      handler.SetFromRole(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSessionAlias() {
    return handler.GetHashAlgorithm();
  }
  public void SetSessionAlias(string value) {
    try {
      handler.SetActionCode(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSessionNote() {
    return handler.GetDigestValue();
  }
  public void SetSessionNote(string value) {
    try {
      handler.SetTransactionId(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSessionRemark() {
    return handler.GetLocale();
  }
  public void SetSessionRemark(string value) {
    try {
      handler.SetNonce(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSessionOwner() {
    return handler.GetReference();
  }
  public void SetSessionOwner(string value) {
    try {
      handler.SetLocale(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSessionGroup() {
    return handler.GetAuthor();
  }
  public void SetSessionGroup(string value) {
    try {
      handler.SetReference(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSessionValue() {
    return handler.GetContact();
  }
  public void SetSessionValue(string value) {
    try {
      handler.SetSupplier(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSessionText() {
    return handler.GetSupplier();
  }
  public void SetSessionText(string value) {
    try {
      handler.SetBuyer(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSessionChars() {
    return handler.GetBuyer();
  }
  public void SetSessionChars(string value) {
    try {
      handler.SetDescription(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSessionKey() {
    return handler.GetDescription();
  }
  public void SetSessionKey(string value) {
    try {
      handler.SetCurrency(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSessionToken() {
    return handler.GetChannel();
  }
  public void SetSessionToken(string value) {
    try {
      handler.SetChannel(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public bool IsSessionEnabled() {
    return handler.IsEnabled();
  }
  public void SetSessionEnabled(bool value) {
    try {
      handler.SetEnabled(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSessionIdentifier() {
    return handler.GetSegment();
  }
  public void SetSessionIdentifier(string value) {
    try {
      handler.SetSegment(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSessionCopy() {
    return handler.GetUnitCode();
  }
  public void SetSessionCopy(string value) {
    try {
      handler.SetPriority(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSessionSignature() {
    return handler.GetCategory();
  }
  public void SetSessionSignature(string value) {
    try {
      handler.SetVersionLabel(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSessionOrigin() {
    return handler.GetPriority();
  }
  public void SetSessionOrigin(string value) {
    try {
      handler.SetRegion(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSessionCaption() {
    return handler.GetRegion();
  }
  public void SetSessionCaption(string value) {
    try {
      handler.SetLabel(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSessionMark() {
    return handler.GetLabel();
  }
  public void SetSessionMark(string value) {
    try {
      handler.SetCategory(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSessionNickname() {
    return handler.GetTimeoutValue();
  }
  public void SetSessionNickname(string value) {
    try {
      handler.GetConfigValue(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  /// <summary>
  /// This group works on the handler's GetReceivedDocument list. Each entry is a ConnectionSettings
  /// object holding a value and a label.
  /// </summary>
  public void ResetFileItem(int index) {
    BusException.RemoveItemAt<ArrayList>(handler.GetReceivedDocument(), index, 'W', '\u0011');
  }
  public void ClearFileItems() {
    ListClearer.ClearList<ArrayList>(handler.GetReceivedDocument(), 'ƃ', 'ǐ');
  }
  public void AddFileItemEmpty() {
    SessionHandler.AddToList<ArrayList, object>(handler.GetReceivedDocument(), new ConnectionSettings(), 98, 7);
  }
  public void AddFileItemPair(string k, string j) {
    SessionHandler.AddToList<ArrayList, object>(handler.GetReceivedDocument(), new ConnectionSettings(k, j), 507, 414);
  }
  public int CountFileItems() {
    return Pop3Connection.CountItems<ArrayList>(handler.GetReceivedDocument(), 620, 'Ƞ');
  }
  public string GetFileItemValue(int index) {
    return ((ConnectionSettings)ListItemGetter.GetItem<ArrayList>(handler.GetReceivedDocument(), index, '̟', 814)).GetValue();
  }
  public void SetFileItemValue(int index, string value) {
    try {
      ((ConnectionSettings)ListItemGetter.GetItem<ArrayList>(handler.GetReceivedDocument(), index, 'Ë', 250)).SetValue(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetFileItemText(int index) {
    return ((ConnectionSettings)ListItemGetter.GetItem<ArrayList>(handler.GetReceivedDocument(), index, 'ζ', 903)).GetLabel();
  }
  public void SetFileItemText(int index, string value) {
    try {
      ((ConnectionSettings)ListItemGetter.GetItem<ArrayList>(handler.GetReceivedDocument(), index, '̀', 881)).SetLabel(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  /// <summary>
  /// Each AddFile overload replaces the handler's document record via SetDocumentPart. The
  /// Secondary accessors below act on handler.GetDocument.
  /// </summary>
  public void AddDefaultFile() {
    try {
      handler.SetDocumentPart(new CertificateRecord());
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void AddFile(string value) {
    try {
      handler.SetDocumentPart(new CertificateRecord(value));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void AddFileBytes(byte[] value) {
    try {
      handler.SetDocumentPart(new CertificateRecord(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 231, 'ê') : null));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void AddFileEntry(int kind, string store, string password, string subject) {
    try {
      handler.SetDocumentPart(new CertificateRecord(kind, store, password, subject));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void AddFileEntryBytes(int kind, string store, string password, byte[] subject) {
    try {
      handler.SetDocumentPart(new CertificateRecord(kind, store, password, subject != null ? (byte[])SinkBase.CloneObject<System.Array>(subject, 869, 'ͨ') : null));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void AddFileEntryLeadBytes(int kind, byte[] store, string password, string subject) {
    try {
      handler.SetDocumentPart(new CertificateRecord(kind, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 218, '×') : null, password, subject));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void AddFileEntryBothBytes(int kind, byte[] store, string password, byte[] subject) {
    try {
      handler.SetDocumentPart(new CertificateRecord(kind, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 790, '̛') : null, password, subject != null ? (byte[])SinkBase.CloneObject<System.Array>(subject, 454, 'ǋ') : null));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSecondaryValue() {
    return handler.GetDocument().GetValidFromText();
  }
  public byte[] GetSecondaryBytes() {
    return handler.GetDocument().GetExportData();
  }
  public void SetSecondaryBytes(byte[] value) {
    try {
      handler.GetDocument().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 572, 'ȱ') : null);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void SetSecondaryByteRange(byte[] value, int offset, int length) {
    try {
      handler.GetDocument().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void SetSecondaryText(string value) {
    try {
      handler.GetDocument().LoadFromData(EncodingHelper.EncodeDefault(value));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSecondaryChars() {
    return handler.GetDocument().GetValidToText();
  }
  public string GetSecondaryIdentity() {
    return handler.GetDocument().GetEnhancedKeyUsage();
  }
  public void SetSecondaryIdentity(string value) {
    try {
      handler.GetDocument().SetEnhancedKeyUsage(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSecondaryLabel() {
    return handler.GetDocument().GetSshPublicKey();
  }
  public string GetSecondaryCaption() {
    return handler.GetDocument().GetSerialNumber();
  }
  public string GetSecondaryCopy() {
    return handler.GetDocument().GetTextData();
  }
  public bool IsSecondaryEnabled() {
    return handler.GetDocument().HasPrivateKey();
  }
  public string GetSecondaryTag() {
    return handler.GetDocument().GetKeyContainer();
  }
  public string GetSecondaryCode() {
    return handler.GetDocument().GetCharData();
  }
  public string GetSecondaryToken() {
    return handler.GetDocument().GetKeyAlgorithmName();
  }
  public void SetSecondaryToken(string value) {
    try {
      handler.GetDocument().SetKeyAlgorithm(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public int CountSecondary() {
    return handler.GetDocument().GetVersion();
  }
  public string GetSecondaryNickname() {
    return handler.GetDocument().GetFriendlyName();
  }
  public string GetSecondaryRemark() {
    return handler.GetDocument().GetSubjectSummary();
  }
  public byte[] GetSecondaryArray() {
    return handler.GetDocument().GetStoreBytes();
  }
  public void SetSecondaryArray(byte[] value) {
    try {
      handler.GetDocument().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 428, 'ơ') : null);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void SetSecondaryArrayRange(byte[] value, int offset, int length) {
    try {
      handler.GetDocument().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void SetSecondaryString(string value) {
    try {
      handler.GetDocument().SetStoreData(EncodingHelper.EncodeDefault(value));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSecondaryTitle() {
    return handler.GetDocument().GetDotNetLabelText();
  }
  public void SetSecondaryTitle(string value) {
    try {
      handler.GetDocument().SetStorePath(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public int GetSecondaryKind() {
    return handler.GetDocument().GetStoreType();
  }
  /// <summary>
  /// Uses the same 0–17 store-type table as GetEncryptionKindName.
  /// </summary>
  public string GetSecondaryKindName() {
    try {
      int kind = GetSecondaryKind();
      switch (kind) {
        case 0: return "USER";
        case 1: return "MACHINE";
        case 2: return "PFXFILE";
        case 3: return "PFXBLOB";
        case 4: return "JKSFILE";
        case 5: return "JKSBLOB";
        case 6: return "PEMKEY_FILE";
        case 7: return "PEMKEY_BLOB";
        case 8: return "PUBLIC_KEY_FILE";
        case 9: return "PUBLIC_KEY_BLOB";
        case 10: return "SSHPUBLIC_KEY_BLOB";
        case 11: return "P7BFILE";
        case 12: return "P7BBLOB";
        case 13: return "SSHPUBLIC_KEY_FILE";
        case 14: return "PPKFILE";
        case 15: return "PPKBLOB";
        case 16: return "XMLFILE";
        case 17: return "XMLBLOB";
        default:
          throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", kind, "' is invalid.", 222, 190));
      }
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void SetSecondaryKind(int value) {
    try {
      handler.GetDocument().SetStoreType(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void SetSecondaryKindName(string value) {
    try {
      if (value == null) {
        throw new ConnectionException("The Enum string value can't be null.");
      }
      string text = EnumParser.TrimText<string>(value, 790, 799);
      switch (text) {
        case "USER": SetSecondaryKind(0); return;
        case "MACHINE": SetSecondaryKind(1); return;
        case "PFXFILE": SetSecondaryKind(2); return;
        case "PFXBLOB": SetSecondaryKind(3); return;
        case "JKSFILE": SetSecondaryKind(4); return;
        case "JKSBLOB": SetSecondaryKind(5); return;
        case "PEMKEY_FILE": SetSecondaryKind(6); return;
        case "PEMKEY_BLOB": SetSecondaryKind(7); return;
        case "PUBLIC_KEY_FILE": SetSecondaryKind(8); return;
        case "PUBLIC_KEY_BLOB": SetSecondaryKind(9); return;
        case "SSHPUBLIC_KEY_BLOB": SetSecondaryKind(10); return;
        case "P7BFILE": SetSecondaryKind(11); return;
        case "P7BBLOB": SetSecondaryKind(12); return;
        case "SSHPUBLIC_KEY_FILE": SetSecondaryKind(13); return;
        case "PPKFILE": SetSecondaryKind(14); return;
        case "PPKBLOB": SetSecondaryKind(15); return;
        case "XMLFILE": SetSecondaryKind(16); return;
        case "XMLBLOB": SetSecondaryKind(17); return;
      }
      throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'ϕ', 'Ϟ'));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSecondaryIdentifier() {
    return handler.GetDocument().GetSubjectName();
  }
  public void SetSecondaryIdentifier(string value) {
    try {
      handler.GetDocument().LoadBySubject(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSecondaryOwner() {
    return handler.GetDocument().GetSubjectAltNameText();
  }
  public string GetSecondaryHint() {
    return handler.GetDocument().GetThumbprintText();
  }
  public string GetSecondaryGroup() {
    return handler.GetDocument().GetIssuerText();
  }
  public string GetSecondaryNote() {
    return handler.GetDocument().GetKeyUsageText();
  }
  public void SetSecondaryRemark(string value) {
    try {
      handler.GetDocument().SetKeyUsageText(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public int CountSecondaryEntries() {
    return handler.GetDocument().GetKeyUsageFlags();
  }
  public void SetSecondaryEntryCount(int value) {
    try {
      handler.GetDocument().SetKeyUsageFlags(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetSecondaryDescription() {
    return handler.GetDocument().GetPrivateKeyName();
  }
  public bool IsSessionReady() {
    return handler.HasSignature();
  }
  public void SetSessionReady(bool value) {
    try {
      handler.SetHasSignature(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  /// <summary>
  /// Returns whatever the handler holds. Right after construction this is the empty array set
  /// there.
  /// </summary>
  public byte[] GetRawBytes() {
    return handler.GetBodyBytes();
  }
  public void SetRawBytes(byte[] value) {
    try {
      handler.SetBodyBytes(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void SetRawByteRange(byte[] value, int offset, int length) {
    try {
      handler.SetBodyBytes(EncodingHelper.SliceBytes(value, offset, length));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void SetRawText(string value) {
    try {
      handler.SetBodyBytes(EncodingHelper.EncodeDefault(value));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  /// <summary>
  /// This group works on the handler's GetRequestDocument list. Each entry is a TextAccumulator2.
  /// </summary>
  public void ResetServiceItem(int index) {
    BusException.RemoveItemAt<ArrayList>(handler.GetRequestDocument(), index, '͒', '̔');
  }
  public void ClearServiceItems() {
    ListClearer.ClearList<ArrayList>(handler.GetRequestDocument(), 'ʦ', '˵');
  }
  public void AddServiceItemEmpty() {
    SessionHandler.AddToList<ArrayList, object>(handler.GetRequestDocument(), new TextAccumulator2(), 225, 132);
  }
  public void AddServiceItemPair(string k, string j) {
    SessionHandler.AddToList<ArrayList, object>(handler.GetRequestDocument(), new TextAccumulator2(k, j), 45, 72);
  }
  public int CountServiceItems() {
    return Pop3Connection.CountItems<ArrayList>(handler.GetRequestDocument(), 385, 'Ǎ');
  }
  public string GetServiceItemValue(int index) {
    return ((TextAccumulator2)ListItemGetter.GetItem<ArrayList>(handler.GetRequestDocument(), index, 'ϳ', 962)).GetFrameworkLabel();
  }
  public void SetServiceItemValue(int index, string value) {
    try {
      ((TextAccumulator2)ListItemGetter.GetItem<ArrayList>(handler.GetRequestDocument(), index, 'Ή', 952)).SetText(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetServiceItemText(int index) {
    return ((TextAccumulator2)ListItemGetter.GetItem<ArrayList>(handler.GetRequestDocument(), index, 'ʒ', 675)).GetBuffer();
  }
  public void SetServiceItemText(int index, string value) {
    try {
      ((TextAccumulator2)ListItemGetter.GetItem<ArrayList>(handler.GetRequestDocument(), index, 'Ɇ', 631)).SetBuffer(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetServiceName() {
    return handler.GetRequestText();
  }
  public void SetServiceName(string value) {
    try {
      handler.SetRequestText(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  /// <summary>
  /// There is no setter here, so this value only changes through the handler, for example when it
  /// parses a message.
  /// </summary>
  public int GetServiceMode() {
    return handler.GetResponseType();
  }
  public string GetServiceModeName() {
    try {
      int mode = GetServiceMode();
      switch (mode) {
        case 0: return "SYNC";
        case 1: return "ASYNC";
        default:
          throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", mode, "' is invalid.", 75, 43));
      }
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public int GetServiceSpeed() {
    return handler.GetRnifVersion();
  }
  /// <summary>
  /// Maps the stored number to a version label: 0 gives "1" and 1 gives "2". Any other number
  /// throws.
  /// </summary>
  public string GetServiceSpeedName() {
    try {
      int speed = GetServiceSpeed();
      switch (speed) {
        case 0: return "1";
        case 1: return "2";
        default:
          throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", speed, "' is invalid.", 815, 847));
      }
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public bool IsServiceEnabled() {
    return handler.IsCompressed();
  }
  public void SetServiceEnabled(bool value) {
    try {
      handler.SetCompressed(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetServiceLabel() {
    return handler.GetDocumentId();
  }
  public void SetServiceLabel(string value) {
    try {
      handler.AddSignedElementId(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetServiceTitle() {
    return handler.GetServiceCode();
  }
  public void SetServiceTitle(string value) {
    try {
      handler.SetAuthor(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetServiceSummary() {
    return handler.GetBillTo();
  }
  public void SetServiceSummary(string value) {
    try {
      handler.SetBillTo(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public bool IsServiceActive() {
    return handler.IsValid();
  }
  public void SetServiceActive(bool value) {
    try {
      handler.SetValid(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetServiceIdentifier() {
    return handler.GetShipTo();
  }
  public void SetServiceIdentifier(string value) {
    try {
      handler.SetShipTo(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  /// <summary>
  /// Each AddRecord overload replaces the handler's payload record via SetPayload. The Tertiary
  /// accessors below act on handler.GetPayload.
  /// </summary>
  public void AddDefaultRecord() {
    try {
      handler.SetPayload(new CertificateRecord());
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void AddRecord(string value) {
    try {
      handler.SetPayload(new CertificateRecord(value));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void AddRecordBytes(byte[] value) {
    try {
      handler.SetPayload(new CertificateRecord(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 774, '̋') : null));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void AddRecordFull(int kind, string store, string password, string subject) {
    try {
      handler.SetPayload(new CertificateRecord(kind, store, password, subject));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void AddRecordWithBytes(int kind, string store, string password, byte[] subject) {
    try {
      handler.SetPayload(new CertificateRecord(kind, store, password, subject != null ? (byte[])SinkBase.CloneObject<System.Array>(subject, 909, '\u0380') : null));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void AddRecordLeadBytes(int kind, byte[] store, string password, string subject) {
    try {
      handler.SetPayload(new CertificateRecord(kind, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 3, '\u000E') : null, password, subject));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void AddRecordBothBytes(int kind, byte[] store, string password, byte[] subject) {
    try {
      handler.SetPayload(new CertificateRecord(kind, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 445, 'ư') : null, password, subject != null ? (byte[])SinkBase.CloneObject<System.Array>(subject, 306, 'Ŀ') : null));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetTertiaryValue() {
    return handler.GetPayload().GetValidFromText();
  }
  public byte[] GetTertiaryBytes() {
    return handler.GetPayload().GetExportData();
  }
  public void SetTertiaryBytes(byte[] value) {
    try {
      handler.GetPayload().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 838, '͋') : null);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void SetTertiaryByteRange(byte[] value, int offset, int length) {
    try {
      handler.GetPayload().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void SetTertiaryText(string value) {
    try {
      handler.GetPayload().LoadFromData(EncodingHelper.EncodeDefault(value));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetTertiaryName() {
    return handler.GetPayload().GetValidToText();
  }
  public string GetTertiaryLabel() {
    return handler.GetPayload().GetEnhancedKeyUsage();
  }
  public void SetTertiaryLabel(string value) {
    try {
      handler.GetPayload().SetEnhancedKeyUsage(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetTertiaryCaption() {
    return handler.GetPayload().GetSshPublicKey();
  }
  public string GetTertiaryCopy() {
    return handler.GetPayload().GetSerialNumber();
  }
  public string GetTertiaryTag() {
    return handler.GetPayload().GetTextData();
  }
  public bool IsTertiaryEnabled() {
    return handler.GetPayload().HasPrivateKey();
  }
  public string GetTertiaryCode() {
    return handler.GetPayload().GetKeyContainer();
  }
  public string GetTertiaryToken() {
    return handler.GetPayload().GetCharData();
  }
  public string GetTertiaryAlias() {
    return handler.GetPayload().GetKeyAlgorithmName();
  }
  public void SetTertiaryAlias(string value) {
    try {
      handler.GetPayload().SetKeyAlgorithm(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public int CountTertiary() {
    return handler.GetPayload().GetVersion();
  }
  public string GetTertiaryDescription() {
    return handler.GetPayload().GetFriendlyName();
  }
  public string GetTertiaryNote() {
    return handler.GetPayload().GetSubjectSummary();
  }
  public byte[] GetTertiaryArray() {
    return handler.GetPayload().GetStoreBytes();
  }
  public void SetTertiaryArray(byte[] value) {
    try {
      handler.GetPayload().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 361, 'Ť') : null);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void SetTertiaryArrayRange(byte[] value, int offset, int length) {
    try {
      handler.GetPayload().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void SetTertiaryString(string value) {
    try {
      handler.GetPayload().SetStoreData(EncodingHelper.EncodeDefault(value));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetTertiaryTitle() {
    return handler.GetPayload().GetDotNetLabelText();
  }
  public void SetTertiaryTitle(string value) {
    try {
      handler.GetPayload().SetStorePath(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public int GetTertiaryKind() {
    return handler.GetPayload().GetStoreType();
  }
  /// <summary>
  /// Uses the same 0–17 store-type table as the primary and secondary records.
  /// </summary>
  public string GetTertiaryKindName() {
    try {
      int kind = GetTertiaryKind();
      switch (kind) {
        case 0: return "USER";
        case 1: return "MACHINE";
        case 2: return "PFXFILE";
        case 3: return "PFXBLOB";
        case 4: return "JKSFILE";
        case 5: return "JKSBLOB";
        case 6: return "PEMKEY_FILE";
        case 7: return "PEMKEY_BLOB";
        case 8: return "PUBLIC_KEY_FILE";
        case 9: return "PUBLIC_KEY_BLOB";
        case 10: return "SSHPUBLIC_KEY_BLOB";
        case 11: return "P7BFILE";
        case 12: return "P7BBLOB";
        case 13: return "SSHPUBLIC_KEY_FILE";
        case 14: return "PPKFILE";
        case 15: return "PPKBLOB";
        case 16: return "XMLFILE";
        case 17: return "XMLBLOB";
        default:
          throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", kind, "' is invalid.", 842, 810));
      }
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void SetTertiaryKind(int value) {
    try {
      handler.GetPayload().SetStoreType(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void SetTertiaryKindName(string value) {
    try {
      if (value == null) {
        throw new ConnectionException("The Enum string value can't be null.");
      }
      string text = EnumParser.TrimText<string>(value, 0, 9);
      switch (text) {
        case "USER": SetTertiaryKind(0); return;
        case "MACHINE": SetTertiaryKind(1); return;
        case "PFXFILE": SetTertiaryKind(2); return;
        case "PFXBLOB": SetTertiaryKind(3); return;
        case "JKSFILE": SetTertiaryKind(4); return;
        case "JKSBLOB": SetTertiaryKind(5); return;
        case "PEMKEY_FILE": SetTertiaryKind(6); return;
        case "PEMKEY_BLOB": SetTertiaryKind(7); return;
        case "PUBLIC_KEY_FILE": SetTertiaryKind(8); return;
        case "PUBLIC_KEY_BLOB": SetTertiaryKind(9); return;
        case "SSHPUBLIC_KEY_BLOB": SetTertiaryKind(10); return;
        case "P7BFILE": SetTertiaryKind(11); return;
        case "P7BBLOB": SetTertiaryKind(12); return;
        case "SSHPUBLIC_KEY_FILE": SetTertiaryKind(13); return;
        case "PPKFILE": SetTertiaryKind(14); return;
        case "PPKBLOB": SetTertiaryKind(15); return;
        case "XMLFILE": SetTertiaryKind(16); return;
        case "XMLBLOB": SetTertiaryKind(17); return;
      }
      throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'Ǿ', 'ǵ'));
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetTertiaryIdentifier() {
    return handler.GetPayload().GetSubjectName();
  }
  public void SetTertiaryIdentifier(string value) {
    try {
      handler.GetPayload().LoadBySubject(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetTertiaryOwner() {
    return handler.GetPayload().GetSubjectAltNameText();
  }
  public string GetTertiaryRemark() {
    return handler.GetPayload().GetThumbprintText();
  }
  public string GetTertiaryHint() {
    return handler.GetPayload().GetIssuerText();
  }
  public string GetTertiaryOrigin() {
    return handler.GetPayload().GetKeyUsageText();
  }
  public void SetTertiaryOrigin(string value) {
    try {
      handler.GetPayload().SetKeyUsageText(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public int CountTertiaryEntries() {
    return handler.GetPayload().GetKeyUsageFlags();
  }
  public void SetTertiaryEntryCount(int value) {
    try {
      handler.GetPayload().SetKeyUsageFlags(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetTertiaryGroup() {
    return handler.GetPayload().GetPrivateKeyName();
  }
  public string GetRootIdentifier() {
    return handler.GetProcessCode();
  }
  public void SetRootIdentifier(string value) {
    try {
      handler.SetProcessCode(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetRootLabel() {
    return handler.GenerateKeyParameters();
  }
  public void SetRootLabel(string value) {
    try {
      handler.SetSignature(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetRootTitle() {
    return handler.GetCurrency();
  }
  public void SetRootTitle(string value) {
    try {
      handler.SetCountryCode(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string GetRootNote() {
    return handler.GetCountryCode();
  }
  public void SetRootNote(string value) {
    try {
      handler.SetUnitCode(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  /// <summary>
  /// Passes the value to GetConfigValue through the handler's SessionBase type and returns the
  /// result.
  /// </summary>
  public string ConvertText(string value) {
    try {
      return ((SessionBase)handler).GetConfigValue(value);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  /// <summary>
  /// These session methods each make one handler call that reads, parses or answers an HTTP
  /// message. What each one does is whatever the named handler method does, whatever the wrapper
  /// name says.
  /// </summary>
  public void ShutdownSession() {
    try {
      handler.ParseRequestHeaders();
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void CloseSession() {
    try {
      handler.LoadMessageDigest();
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void ResetSession() {
    try {
      handler.ReadRequestAndParse();
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public string FindSessionValue(string name) {
    try {
      return handler.GetRequestHeader(name);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void StartSession() {
    try {
      handler.ResetState();
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  public void FlushSession() {
    try {
      handler.SendHttpResponse();
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }
  /// <summary>
  /// The stream must be a StreamWrapper. Any other Stream fails the cast with InvalidCastException,
  /// which is not converted.
  /// </summary>
  public void SendStream(Stream stream) {
    try {
      handler.ReadBodyStream((StreamWrapper)stream);
    } catch (ConnectionException ex) {
      throw new MelmeTroErrorException(ex);
    }
  }

    internal static System.Security.Principal.IPrincipal f<T0>(T0 context, int key1, int key2) where T0 : class
    {
        return (context as System.Web.HttpContext).User;
    }
}
}
