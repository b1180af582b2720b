using System;
using System.Collections;
using System.IO;

namespace QuadeRix
{

  /// <summary>
  /// Wraps one As2Receiver and exposes its state as flat get/set methods. Setters, load and action
  /// methods catch ConnectionException and rethrow it as MelmeTroErrorException. Plain getters and
  /// the list add, delete and clear calls have no wrapper, so anything they throw reaches the
  /// caller unchanged. Every member reads holder.Target, so the object is unusable once Target is
  /// null.
  /// </summary>
  public class ConnectionWrapper4 : ConnectionBase, IClientSession, IDisposable
  {

    public const int DefaultMode = 0;

    public const int AltMode = 1;

    /// <summary>
    /// May be null. Every Forward method checks it and does nothing when it is null.
    /// </summary>
    private IPublicEventNotifier handler;

    /// <summary>
    /// The holder gives Dispose one place to clear the receiver. After that, every other member
    /// dereferences null.
    /// </summary>
    private ModFunction.Holder holder;

    /// <summary>
    /// Builds a session that has no event handler. Events raised before SetHandler is called are
    /// dropped.
    /// </summary>
    public ConnectionWrapper4() : this((IPublicEventNotifier)null)
    {
    }

    /// <summary>
    /// A ConnectionException from the receiver's setup is swallowed. If the As2Receiver constructor
    /// itself throws, Target stays null and every later call fails with NullReferenceException
    /// rather than MelmeTroErrorException. If one of the empty-string setters throws, the receiver
    /// is kept and the setters after it are skipped.
    /// </summary>
    public ConnectionWrapper4(IPublicEventNotifier notifier)
    {
      holder = new ModFunction.Holder();
      // Target is cleared before construction is attempted, so a failed construction never leaves
      // a stale receiver behind.
      holder.Target = null;
      handler = notifier;
      try
      {
        // The receiver gets this instance twice, once for each role it needs from it. Events it
        // raises come back through the Forward methods below.
        holder.Target = new As2Receiver(this, this);
        // Sets the value that SetLocalName writes to an empty string.
        holder.Target.SetIncomingDirectory("");
        // Sets the value that SetResponseFileName writes to an empty string.
        holder.Target.StringToString("");
        // Sets the value that SetSettingA writes to an empty string.
        holder.Target.SetRequestHeadersText("");
        // Sets the value that SetSettingB writes to an empty string.
        holder.Target.SetRestartDirectory("");
      }
      catch (ConnectionException)
      {
      }
    }

    /// <summary>
    /// Can be called more than once. The null check makes the second call a no-op. Any member other
    /// than Dispose fails after the first call, because Target is then null.
    /// </summary>
    public void Dispose()
    {
      if (holder.Target != null)
      {
        holder.Target.Dispose();
        holder.Target = null;
      }
    }

    /// <summary>
    /// Replaces the event target at any time. Passing null silences all Forward methods from then
    /// on.
    /// </summary>
    public void SetHandler(IPublicEventNotifier notifier)
    {
      handler = notifier;
    }

    public string GetSessionId()
    {
      return holder.Target.GetAs2From();
    }

    public string GetUserName()
    {
      return holder.Target.GetTimestamp() as string;
    }

    /// <summary>
    /// Counts the items in the UT list. That list is what the index-based accessors up to
    /// SetStreamValue read and write; valid indexes run from 0 to this count minus 1.
    /// </summary>
    public int GetItemCount()
    {
      return Pop3Connection.CountItems<ArrayList>(holder.Target.GetAttachmentParts(), 491, 'Ƨ');
    }

    /// <summary>
    /// The index is not checked here. An out-of-range index fails inside ListItemGetter.x, and that
    /// failure is not wrapped.
    /// </summary>
    public string GetStringItem(int index)
    {
      return ((EdiDocument)ListItemGetter.x<ArrayList>(holder.Target.GetAttachmentParts(), index, 'ϑ', 992)).GetContentType();
    }

    /// <summary>
    /// The item is fetched before the try, inside the same statement. Only ConnectionException is
    /// converted; other errors, such as a wrong item type in the cast, propagate as they are.
    /// </summary>
    public void SetStringItem(int index, string value)
    {
      try
      {
        ((EdiDocument)ListItemGetter.x<ArrayList>(holder.Target.GetAttachmentParts(), index, 'ʝ', 684)).SetContentType(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public byte[] GetBinaryItem(int index)
    {
      return (byte[])((EdiDocument)ListItemGetter.x<ArrayList>(holder.Target.GetAttachmentParts(), index, 'ľ', 271)).GetBytes();
    }

    /// <summary>
    /// Decodes the item's bytes using the receiver's signing certificate. With no certificate
    /// loaded, the result depends on CodecHelper.GetString.
    /// </summary>
    public string GetEncodedItem(int index)
    {
      try
      {
        return CodecHelper.GetString(((EdiDocument)ListItemGetter.x<ArrayList>(holder.Target.GetAttachmentParts(), index, '\u0002', 51)).GetBytes(), ((SessionBase)holder.Target).GetSigningCertificate());
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// A non-null array goes through SinkBase.CloneObject before it is stored. A null array is
    /// passed on as null, so the item's bytes can be cleared this way.
    /// </summary>
    public void SetBinaryItem(int index, byte[] value)
    {
      try
      {
        ((EdiDocument)ListItemGetter.x<ArrayList>(holder.Target.GetAttachmentParts(), index, 'ɡ', 592)).SetBytes(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 688, 'ʽ') : null);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Only the bytes from offset to offset plus length are stored. For example, offset 2 and
    /// length 3 on a 10-byte array stores bytes 2, 3 and 4. Bounds are enforced by
    /// EncodingHelper.SliceBytes. Unlike SetBinaryItem, the result does not go through CloneObject.
    /// </summary>
    public void SetBinaryRange(int index, byte[] value, int offset, int length)
    {
      try
      {
        ((EdiDocument)ListItemGetter.x<ArrayList>(holder.Target.GetAttachmentParts(), index, '̃', 818)).SetBytes(EncodingHelper.SliceBytes(value, offset, length));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The string is turned into bytes with EncodingHelper.EncodeDefault before it is stored.
    /// Reading it back through GetBinaryItem returns those bytes, not the string.
    /// </summary>
    public void SetTextItem(int index, string value)
    {
      try
      {
        ((EdiDocument)ListItemGetter.x<ArrayList>(holder.Target.GetAttachmentParts(), index, 'B', 115)).SetBytes(EncodingHelper.EncodeDefault(value));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetNameItem(int index)
    {
      return ((EdiDocument)ListItemGetter.x<ArrayList>(holder.Target.GetAttachmentParts(), index, 'Ȏ', 575)).GetFileName();
    }

    public void SetNameItem(int index, string value)
    {
      try
      {
        ((EdiDocument)ListItemGetter.x<ArrayList>(holder.Target.GetAttachmentParts(), index, 'ʰ', 641)).SetFileName(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCharSequence(int index)
    {
      return ((EdiDocument)ListItemGetter.x<ArrayList>(holder.Target.GetAttachmentParts(), index, 'Ã', 242)).GetHeadersText();
    }

    public void SetCharSequence(int index, string value)
    {
      try
      {
        ((EdiDocument)ListItemGetter.x<ArrayList>(holder.Target.GetAttachmentParts(), index, 'Ĥ', 277)).SetHeadersFromText(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The result is cast to Stream. If the stored value is not a Stream, the cast throws
    /// InvalidCastException, which is not wrapped.
    /// </summary>
    public Stream GetStreamItem(int index)
    {
      return (Stream)((EdiDocument)ListItemGetter.x<ArrayList>(holder.Target.GetAttachmentParts(), index, '\u038B', 954)).GetContentId();
    }

    /// <summary>
    /// The cast to StreamWrapper runs inside the try but is not caught. A plain Stream that is not
    /// a StreamWrapper fails with InvalidCastException, not MelmeTroErrorException.
    /// </summary>
    public void SetStreamItem(int index, Stream value)
    {
      try
      {
        ((EdiDocument)ListItemGetter.x<ArrayList>(holder.Target.GetAttachmentParts(), index, 'ŭ', 348)).SetFile((StreamWrapper)value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCharItem(int index)
    {
      return ((EdiDocument)ListItemGetter.x<ArrayList>(holder.Target.GetAttachmentParts(), index, 'ǧ', 470)).GetFrameworkLabel();
    }

    public void SetCharItem(int index, string value)
    {
      try
      {
        ((EdiDocument)ListItemGetter.x<ArrayList>(holder.Target.GetAttachmentParts(), index, '¶', 135)).SetName(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public Stream GetStreamValue(int index)
    {
      return (Stream)((EdiDocument)ListItemGetter.x<ArrayList>(holder.Target.GetAttachmentParts(), index, 'ϐ', 993)).TryGetFile();
    }

    /// <summary>
    /// Same StreamWrapper precondition as SetStreamItem.
    /// </summary>
    public void SetStreamValue(int index, Stream value)
    {
      try
      {
        ((EdiDocument)ListItemGetter.x<ArrayList>(holder.Target.GetAttachmentParts(), index, '\u0006', 55)).AddFile((StreamWrapper)value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Removes from the UB list, which holds certificate requests, not from the UT list that
    /// GetItemCount counts.
    /// </summary>
    public void DeleteItemAt(int index)
    {
      BusException.RemoveItemAt<ArrayList>(holder.Target.GetCemCertificates(), index, ':', '|');
    }

    /// <summary>
    /// Clears the UB certificate-request list. The UT items are left untouched.
    /// </summary>
    public void ClearItems()
    {
      ListClearer.ClearList<ArrayList>(holder.Target.GetCemCertificates(), 'Ă', 'ő');
    }

    /// <summary>
    /// Appends one empty CertificateRequest to the UB list. Its new index equals GetBlockCount
    /// minus 1 after this call.
    /// </summary>
    public void AddNewItem()
    {
      SessionHandler.CollectState<ArrayList, object>(holder.Target.GetCemCertificates(), new CertificateRequest(), 498, 407);
    }

    /// <summary>
    /// Counts the UB list. Valid indexes for the CertRequest and flag/tag accessors run from 0 to
    /// this count minus 1.
    /// </summary>
    public int GetBlockCount()
    {
      return Pop3Connection.CountItems<ArrayList>(holder.Target.GetCemCertificates(), 288, 'Ŭ');
    }

    public bool GetFlagItem(int index)
    {
      return ((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, '¢', 147)).IsAccepted();
    }

    public void SetFlagItem(int index, bool value)
    {
      try
      {
        ((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, '®', 159)).SetAccepted(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetTagItem(int index)
    {
      return (string)((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, 'ʓ', 674)).ContentId();
    }

    public void SetTagItem(int index, string value)
    {
      try
      {
        ((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, '\u0095', 164)).SetContentId(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCertRequestIssuerName(int index)
    {
      return ((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, '.', 31)).IssuerName() as string;
    }

    public void SetCertRequestIssuerName(int index, string value)
    {
      try
      {
        ((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, '̫', 794)).SetIssuerName(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCertRequestSerialNumber(int index)
    {
      return ((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, '΄', 949)).GetOsMajorVersion() as string;
    }

    public void SetCertRequestSerialNumber(int index, string value)
    {
      try
      {
        ((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, 'O', 126)).SetSerialNumber(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Returns the stored bytes as held by the request. Nothing here copies them on the way out.
    /// </summary>
    public byte[] GetCertRequestStoreData(int index)
    {
      return (byte[])((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, '\u0379', 840)).StoreData();
    }

    /// <summary>
    /// Decodes with the receiver's signing certificate, like GetEncodedItem does.
    /// </summary>
    public string GetCertRequestStoreDataText(int index)
    {
      try
      {
        return CodecHelper.GetString(((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, 'Ƅ', 437)).StoreData(), ((SessionBase)holder.Target).GetSigningCertificate());
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// A non-null array is passed through CloneObject; null clears the data.
    /// </summary>
    public void SetCertRequestStoreData(int index, byte[] value)
    {
      try
      {
        ((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, 'Ř', 361)).SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 683, 'ʦ') : null);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Stores only the slice from offset to offset plus length. For example, offset 0 and length 4
    /// keeps the first four bytes.
    /// </summary>
    public void SetCertRequestStoreDataRange(int index, byte[] value, int offset, int length)
    {
      try
      {
        ((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, 'ǵ', 452)).SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The text is encoded with EncodingHelper.EncodeDefault before it is stored.
    /// </summary>
    public void SetCertRequestStoreDataText(int index, string value)
    {
      try
      {
        ((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, 'ͤ', 853)).SetStoreData(EncodingHelper.EncodeDefault(value));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCertRequestIssuerLabel(int index)
    {
      return (string)((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, '\u001D', 44)).IssuerLabel();
    }

    public void SetCertRequestIssuerLabel(int index, string value)
    {
      try
      {
        ((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, '\u0090', 161)).SetIssuerLabel(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetCertRequestStoreType(int index)
    {
      return ((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, '˷', 710)).StoreType();
    }

    public void SetCertRequestStoreType(int index, int value)
    {
      try
      {
        ((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, 'Α', 928)).SetStoreType(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCertRequestThumbprintFilter(int index)
    {
      return ((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, '̫', 794)).ThumbprintFilter() as string;
    }

    public void SetCertRequestThumbprintFilter(int index, string value)
    {
      try
      {
        ((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, 'Ŕ', 357)).SetThumbprintFilter(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetCertRequestUsage(int index)
    {
      return ((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, 'Q', 96)).Usage();
    }

    public void SetCertRequestUsage(int index, int value)
    {
      try
      {
        ((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, 'Ƒ', 416)).SetUsage(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCertRequestRejectionReason(int index)
    {
      return (string)((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, 'd', 85)).ReasonForRejection();
    }

    public void SetCertRequestRejectionReason(int index, string value)
    {
      try
      {
        ((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, 'Ʒ', 390)).SetReasonForRejection(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCertRequestRespondByDate(int index)
    {
      return ((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, 'ɨ', 601)).RespondByDate() as string;
    }

    public void SetCertRequestRespondByDate(int index, string value)
    {
      try
      {
        ((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, 'Ÿ', 329)).SetRespondByDate(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCertRequestResponseUrl(int index)
    {
      return ((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, '\u009D', 172)).ResponseUrl();
    }

    public void SetCertRequestResponseUrl(int index, string value)
    {
      try
      {
        ((CertificateRequest)ListItemGetter.x<ArrayList>(holder.Target.GetCemCertificates(), index, 'ͥ', 852)).SetResponseUrl(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Installs an empty CertificateRecord through S, replacing whatever record S held before.
    /// </summary>
    public void OpenSession()
    {
      try
      {
        holder.Target.SetCertificate(new CertificateRecord());
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Builds the record from an encoded string and installs it through S. Parsing errors surface
    /// as MelmeTroErrorException.
    /// </summary>
    public void OpenSessionNamed(string encoded)
    {
      try
      {
        holder.Target.SetCertificate(new CertificateRecord(encoded));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// A non-null array is cloned before the record is built; a null array is passed to the record
    /// constructor as null.
    /// </summary>
    public void OpenSessionBytes(byte[] encoded)
    {
      try
      {
        holder.Target.SetCertificate(new CertificateRecord(encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 98, 'o') : null));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Each LoadCertificate overload pairs storeType with a store given as a path or name (string)
    /// or as raw store bytes, plus a subject string or encoded certificate bytes. Byte arguments
    /// are cloned when they are not null. The storeType codes are the ones that
    /// GetCertificateStoreTypeName maps.
    /// </summary>
    public void LoadCertificate(int storeType, string store, string password, string subject)
    {
      try
      {
        holder.Target.SetCertificate(new CertificateRecord(storeType, store, password, subject));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCertificate(int storeType, string store, string password, byte[] encoded)
    {
      try
      {
        holder.Target.SetCertificate(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 918, 'Λ') : null));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCertificate(int storeType, byte[] store, string password, string subject)
    {
      try
      {
        holder.Target.SetCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 57, '4') : null, password, subject));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCertificate(int storeType, byte[] store, string password, byte[] encoded)
    {
      try
      {
        holder.Target.SetCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 115, '~') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 1017, 'ϴ') : null));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// This and the getters and setters below, up to GetCertificatePrivateKeyName, work on the
    /// record returned by GetAttachments.
    /// </summary>
    public string GetPrimaryText()
    {
      return holder.Target.GetAttachments().GetValidFromText();
    }

    public byte[] GetPrimaryBytes()
    {
      return (byte[])holder.Target.GetAttachments().GetExportData();
    }

    /// <summary>
    /// LoadFromData replaces the certificate's content with the given bytes. Despite the name,
    /// nothing is appended.
    /// </summary>
    public void AppendBytes(byte[] value)
    {
      try
      {
        holder.Target.GetAttachments().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 688, 'ʽ') : null);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Loads only the slice from offset to offset plus length.
    /// </summary>
    public void SetCertificateEncodedRange(byte[] value, int offset, int length)
    {
      try
      {
        holder.Target.GetAttachments().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The text is encoded with EncodingHelper.EncodeDefault, then loaded like raw bytes.
    /// </summary>
    public void AppendText(string value)
    {
      try
      {
        holder.Target.GetAttachments().LoadFromData(EncodingHelper.EncodeDefault(value));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetSecondaryText()
    {
      return holder.Target.GetAttachments().GetValidToText();
    }

    public string GetCertificateEnhancedKeyUsage()
    {
      return holder.Target.GetAttachments().GetEnhancedKeyUsage();
    }

    public void SetCertificateEnhancedKeyUsage(string value)
    {
      try
      {
        holder.Target.GetAttachments().SetEnhancedKeyUsage(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCertificateSshPublicKey()
    {
      return holder.Target.GetAttachments().GetSshPublicKey();
    }

    public string GetCertificateSerialNumber()
    {
      return holder.Target.GetAttachments().GetSerialNumber();
    }

    public string GetCertificateTextData()
    {
      return holder.Target.GetAttachments().GetTextData();
    }

    public bool CertificateHasPrivateKey()
    {
      return holder.Target.GetAttachments().HasPrivateKey();
    }

    public string GetCertificateKeyContainer()
    {
      return holder.Target.GetAttachments().GetKeyContainer();
    }

    public string GetCertificateCharData()
    {
      return holder.Target.GetAttachments().GetCharData();
    }

    public string GetCertificateKeyAlgorithm()
    {
      return holder.Target.GetAttachments().GetKeyAlgorithmName();
    }

    public void SetCertificateKeyAlgorithm(string value)
    {
      try
      {
        holder.Target.GetAttachments().SetKeyAlgorithm(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetCertificateVersion()
    {
      return holder.Target.GetAttachments().GetVersion();
    }

    public string GetCertificateFriendlyName()
    {
      return holder.Target.GetAttachments().GetFriendlyName();
    }

    public string GetCertificateSubjectSummary()
    {
      return holder.Target.GetAttachments().GetSubjectSummary();
    }

    public byte[] GetCertificateStoreBytes()
    {
      return (byte[])holder.Target.GetAttachments().GetStoreBytes();
    }

    public void SetCertificateStoreBytes(byte[] value)
    {
      try
      {
        holder.Target.GetAttachments().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 507, 'Ƕ') : null);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetCertificateStoreBytesRange(byte[] value, int offset, int length)
    {
      try
      {
        holder.Target.GetAttachments().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetCertificateStoreText(string value)
    {
      try
      {
        holder.Target.GetAttachments().SetStoreData(EncodingHelper.EncodeDefault(value));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCertificateStorePath()
    {
      return holder.Target.GetAttachments().GetDotNetLabelText();
    }

    public void SetCertificateStorePath(string value)
    {
      try
      {
        holder.Target.GetAttachments().SetStorePath(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetCertificateStoreType()
    {
      return holder.Target.GetAttachments().GetStoreType();
    }

    /// <summary>
    /// Maps the numeric store type to its name, covering 0 to 17 only. For example, 3 gives
    /// "PFXBLOB". Any other value throws and comes back wrapped as MelmeTroErrorException.
    /// SetCertificateStoreTypeName must keep the same table so a name round-trips to the same
    /// number.
    /// </summary>
    public string GetCertificateStoreTypeName()
    {
      try
      {
        int storeType = GetCertificateStoreType();
        switch (storeType)
        {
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
          // The invalid value is included in the message so the caller can see what the record
          // held.
          default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", storeType, "' is invalid.", 143, 239));
        }
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetCertificateStoreType(int value)
    {
      try
      {
        holder.Target.GetAttachments().SetStoreType(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The reverse of GetCertificateStoreTypeName. Null is rejected up front, because the switch
    /// below cannot tell null apart from a missing case. The name is passed through
    /// EnumParser.TrimText before matching, and matching is exact on the listed spellings.
    /// </summary>
    public void SetCertificateStoreTypeName(string value)
    {
      try
      {
        if (value == null)
        {
          throw new ConnectionException("The Enum string value can't be null.");
        }
        switch (EnumParser.TrimText<string>(value, 359, 366) as string)
        {
          case "USER": SetCertificateStoreType(0); return;
          case "MACHINE": SetCertificateStoreType(1); return;
          case "PFXFILE": SetCertificateStoreType(2); return;
          case "PFXBLOB": SetCertificateStoreType(3); return;
          case "JKSFILE": SetCertificateStoreType(4); return;
          case "JKSBLOB": SetCertificateStoreType(5); return;
          case "PEMKEY_FILE": SetCertificateStoreType(6); return;
          case "PEMKEY_BLOB": SetCertificateStoreType(7); return;
          case "PUBLIC_KEY_FILE": SetCertificateStoreType(8); return;
          case "PUBLIC_KEY_BLOB": SetCertificateStoreType(9); return;
          case "SSHPUBLIC_KEY_BLOB": SetCertificateStoreType(10); return;
          case "P7BFILE": SetCertificateStoreType(11); return;
          case "P7BBLOB": SetCertificateStoreType(12); return;
          case "SSHPUBLIC_KEY_FILE": SetCertificateStoreType(13); return;
          case "PPKFILE": SetCertificateStoreType(14); return;
          case "PPKBLOB": SetCertificateStoreType(15); return;
          case "XMLFILE": SetCertificateStoreType(16); return;
          case "XMLBLOB": SetCertificateStoreType(17); return;
        }
        // Reached for any name that matched no case. The message quotes the caller's original
        // value, not the trimmed one.
        throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'ǌ', 'Ǉ'));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCertificateSubject()
    {
      return holder.Target.GetAttachments().GetSubjectName();
    }

    /// <summary>
    /// Despite the setter name, this calls LoadBySubject, so it selects a certificate by subject
    /// rather than just overwriting a text field.
    /// </summary>
    public void SetCertificateSubject(string value)
    {
      try
      {
        holder.Target.GetAttachments().LoadBySubject(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCertificateSubjectAltNames()
    {
      return holder.Target.GetAttachments().GetSubjectAltNameText();
    }

    public string GetCertificateThumbprint()
    {
      return holder.Target.GetAttachments().GetThumbprintText();
    }

    public string GetCertificateIssuer()
    {
      return holder.Target.GetAttachments().GetIssuerText();
    }

    public string GetCertificateUsage()
    {
      return holder.Target.GetAttachments().GetKeyUsageText();
    }

    public void SetCertificateUsage(string value)
    {
      try
      {
        holder.Target.GetAttachments().SetKeyUsageText(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetCertificateUsageFlags()
    {
      return holder.Target.GetAttachments().GetKeyUsageFlags();
    }

    public void SetCertificateUsageFlags(int value)
    {
      try
      {
        holder.Target.GetAttachments().SetKeyUsageFlags(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCertificatePrivateKeyName()
    {
      return holder.Target.GetAttachments().GetPrivateKeyName();
    }

    public int GetCompressionFormat()
    {
      return holder.Target.GenerateKeyParameters();
    }

    /// <summary>
    /// Only 0 ("NONE") and 1 ("ZLIB") are mapped. Any other format code throws and comes back
    /// wrapped.
    /// </summary>
    public string GetCompressionFormatName()
    {
      try
      {
        int format = GetCompressionFormat();
        switch (format)
        {
          case 0: return "NONE";
          case 1: return "ZLIB";
          default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", format, "' is invalid.", 642, 738));
        }
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public byte[] GetRequestData()
    {
      return (byte[])holder.Target.GetSignatureAlgorithm().GetData();
    }

    /// <summary>
    /// A non-null array is cloned before it is handed to F; null is passed through.
    /// </summary>
    public void SetRequestData(byte[] value)
    {
      try
      {
        holder.Target.GetSignatureAlgorithm().SetData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 984, 'ϕ') : null);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Passes only the slice from offset to offset plus length to F.
    /// </summary>
    public void SetRequestDataRange(byte[] value, int offset, int length)
    {
      try
      {
        holder.Target.GetSignatureAlgorithm().SetData(EncodingHelper.SliceBytes(value, offset, length));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetRequestDataText(string value)
    {
      try
      {
        holder.Target.GetSignatureAlgorithm().SetData(EncodingHelper.EncodeDefault(value));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetRequestHeaders()
    {
      return holder.Target.GetSignatureAlgorithm().GetFrameworkLabel();
    }

    public void SetRequestHeaders(string value)
    {
      try
      {
        holder.Target.GetSignatureAlgorithm().ParseMimeType(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetRequestField()
    {
      return (string)holder.Target.GetSignatureAlgorithm().GetDotNetLabelText();
    }

    public void SetRequestField(string value)
    {
      try
      {
        holder.Target.GetSignatureAlgorithm().SetName(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public Stream GetRequestInputStream()
    {
      return (Stream)holder.Target.GetSignatureAlgorithm().GetDocument();
    }

    /// <summary>
    /// Requires a StreamWrapper. Any other Stream fails the cast with InvalidCastException, which
    /// is not wrapped.
    /// </summary>
    public void SetRequestInputStream(Stream value)
    {
      try
      {
        holder.Target.GetSignatureAlgorithm().SetDocument((StreamWrapper)value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetRequestPath()
    {
      return (string)holder.Target.GetSignatureAlgorithm().GetLookupText();
    }

    public void SetRequestPath(string value)
    {
      try
      {
        holder.Target.GetSignatureAlgorithm().SetFileName(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public Stream GetRequestOutputStream()
    {
      return (Stream)holder.Target.GetSignatureAlgorithm().GetOsMajorVersion();
    }

    /// <summary>
    /// Same StreamWrapper precondition as SetRequestInputStream.
    /// </summary>
    public void SetRequestOutputStream(Stream value)
    {
      try
      {
        holder.Target.GetSignatureAlgorithm().SetAttachment((StreamWrapper)value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Replaces all firewall settings with a new default FirewallSettings. Host, port, user,
    /// password, type and auto-detect set earlier are all discarded.
    /// </summary>
    public void ResetFirewall()
    {
      try
      {
        holder.Target.SetFirewall(new FirewallSettings());
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public bool GetFirewallAutoDetect()
    {
      return holder.Target.GetFirewall().GetFrameworkLabel();
    }

    public void SetFirewallAutoDetect(bool value)
    {
      try
      {
        holder.Target.GetFirewall().SetAutoDetect(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetFirewallType()
    {
      return holder.Target.GetFirewall().GetFirewallType();
    }

    /// <summary>
    /// Maps 0 to "NONE", 1 to "TUNNEL", 2 to "SOCKS4" and 3 to "SOCKS5". Any other value throws and
    /// comes back wrapped.
    /// </summary>
    public string GetFirewallTypeName()
    {
      try
      {
        int firewallType = GetFirewallType();
        switch (firewallType)
        {
          case 0: return "NONE";
          case 1: return "TUNNEL";
          case 2: return "SOCKS4";
          case 3: return "SOCKS5";
          default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", firewallType, "' is invalid.", 190, 222));
        }
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetFirewallType(int value)
    {
      try
      {
        holder.Target.GetFirewall().SetFirewallType(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Null is rejected first. A null result from TrimText skips every comparison and falls through
    /// to the invalid-value error.
    /// </summary>
    public void SetFirewallTypeName(string value)
    {
      try
      {
        if (value == null)
        {
          throw new ConnectionException("The Enum string value can't be null.");
        }
        string name = EnumParser.TrimText<string>(value, 438, 447) as string;
        if (name != null)
        {
          // Each comparison goes through SendFileOpBase.AreEqual rather than a switch. The numbers
          // assigned must stay in step with GetFirewallTypeName.
          if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "NONE", '̊', '̷'))
          {
            SetFirewallType(0);
            return;
          }
          if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "TUNNEL", '̂', '̿'))
          {
            SetFirewallType(1);
            return;
          }
          if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "SOCKS4", 'ϱ', 'ό'))
          {
            SetFirewallType(2);
            return;
          }
          if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "SOCKS5", 'Ý', 'à'))
          {
            SetFirewallType(3);
            return;
          }
        }
        // Built with string.Concat and quotes the caller's untrimmed value.
        throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetFirewallHost()
    {
      return holder.Target.GetFirewall().GetHost();
    }

    public void SetFirewallHost(string value)
    {
      try
      {
        holder.Target.GetFirewall().SetHost(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetFirewallPassword()
    {
      return holder.Target.GetFirewall().GetPassword();
    }

    public void SetFirewallPassword(string value)
    {
      try
      {
        holder.Target.GetFirewall().SetPassword(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetFirewallPort()
    {
      return holder.Target.GetFirewall().GetPort();
    }

    public void SetFirewallPort(int value)
    {
      try
      {
        holder.Target.GetFirewall().SetPort(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetFirewallUser()
    {
      return holder.Target.GetFirewall().GetUser();
    }

    public void SetFirewallUser(string value)
    {
      try
      {
        holder.Target.GetFirewall().SetUser(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetLocalName()
    {
      return (string)holder.Target.GetIncomingDirectory();
    }

    /// <summary>
    /// Uses the same setter the constructor calls with an empty string.
    /// </summary>
    public void SetLocalName(string value)
    {
      try
      {
        holder.Target.SetIncomingDirectory(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetRemoteName()
    {
      return holder.Target.GetRemoteName();
    }

    public void SetRemoteName(string value)
    {
      try
      {
        holder.Target.SetRemoteName(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetResponseFileName()
    {
      return holder.Target.GetResponseFileName();
    }

    /// <summary>
    /// Uses the same setter the constructor calls with an empty string. The getter reads
    /// GetResponseFileName.
    /// </summary>
    public void SetResponseFileName(string value)
    {
      try
      {
        holder.Target.StringToString(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetHashAlgorithm()
    {
      return (string)holder.Target.GetHashAlgorithm();
    }

    /// <summary>
    /// Replaces the current MdnReport with an empty one. The values read through Un afterwards come
    /// from that empty report.
    /// </summary>
    public void ResetMdnReport()
    {
      try
      {
        holder.Target.SetReceipt(new MdnReport());
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Builds a report from the given headers and content. Non-null content is cloned and null is
    /// passed as null.
    /// </summary>
    public void LoadMdnReport(string headers, byte[] content)
    {
      try
      {
        holder.Target.SetReceipt(new MdnReport(headers, content != null ? (byte[])SinkBase.CloneObject<Array>(content, 887, 'ͺ') : null));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public byte[] GetMdnReportBytes()
    {
      return (byte[])holder.Target.GetReceipt().GetBytes();
    }

    public string GetMdnReportContent()
    {
      return (string)holder.Target.GetReceipt().GetContent();
    }

    public string GetMdnReportNotification()
    {
      return holder.Target.GetReceipt().GetNotification() as string;
    }

    public string GetMdnReportTextBody()
    {
      return holder.Target.GetReceipt().GetTextBody();
    }

    public string GetMdnReportReceivedMic()
    {
      return holder.Target.GetReceipt().GetReceivedMic() as string;
    }

    public string GetMdnReportProtocol()
    {
      return holder.Target.GetReceipt().GetProtocol() as string;
    }

    public string GetResultText1()
    {
      return holder.Target.GetMessageId() as string;
    }

    public string GetResultText2()
    {
      return holder.Target.GetReceiptDeliveryOption();
    }

    public string GetResultText3()
    {
      return (string)holder.Target.GetReceivedMic();
    }

    public byte[] GetRawData()
    {
      return (byte[])holder.Target.GetRequestData();
    }

    /// <summary>
    /// Passes the caller's array to xl as it is, without the CloneObject step the other byte
    /// setters use.
    /// </summary>
    public void SetRawData(byte[] value)
    {
      try
      {
        holder.Target.SetRequestData(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Passes only the slice from offset to offset plus length to xl.
    /// </summary>
    public void SetRawDataRange(byte[] value, int offset, int length)
    {
      try
      {
        holder.Target.SetRequestData(EncodingHelper.SliceBytes(value, offset, length));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The text is encoded with EncodingHelper.EncodeDefault before it is passed to xl.
    /// </summary>
    public void SetRawDataText(string value)
    {
      try
      {
        holder.Target.SetRequestData(EncodingHelper.EncodeDefault(value));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Works on the Uk list of TextAccumulator2 name/value fields. The index must lie between 0 and
    /// GetFieldCount minus 1; errors are not wrapped.
    /// </summary>
    public void RemoveFieldAt(int index)
    {
      BusException.RemoveItemAt<ArrayList>(holder.Target.GetRequestHeaders(), index, '˄', 'ʂ');
    }

    public void ClearFields()
    {
      ListClearer.ClearList<ArrayList>(holder.Target.GetRequestHeaders(), 'Ë', '\u0098');
    }

    /// <summary>
    /// Appends an empty field. Use the overload with name and value to fill it in one step.
    /// </summary>
    public void AddField()
    {
      SessionHandler.CollectState<ArrayList, object>(holder.Target.GetRequestHeaders(), new TextAccumulator2(), 831, 858);
    }

    public void AddField(string name, string value)
    {
      SessionHandler.CollectState<ArrayList, object>(holder.Target.GetRequestHeaders(), new TextAccumulator2(name, value), 270, 363);
    }

    public int GetFieldCount()
    {
      return Pop3Connection.CountItems<ArrayList>(holder.Target.GetRequestHeaders(), 234, '¦');
    }

    public string GetFieldName(int index)
    {
      // The name is read through GetFrameworkLabel and written through SetText; the value lives in
      // the buffer.
      return ((TextAccumulator2)ListItemGetter.x<ArrayList>(holder.Target.GetRequestHeaders(), index, 'Ȧ', 535)).GetFrameworkLabel();
    }

    public void SetFieldName(int index, string value)
    {
      try
      {
        ((TextAccumulator2)ListItemGetter.x<ArrayList>(holder.Target.GetRequestHeaders(), index, '\u009D', 172)).SetText(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetFieldValue(int index)
    {
      return ((TextAccumulator2)ListItemGetter.x<ArrayList>(holder.Target.GetRequestHeaders(), index, 'Î', 255)).GetBuffer() as string;
    }

    public void SetFieldValue(int index, string value)
    {
      try
      {
        ((TextAccumulator2)ListItemGetter.x<ArrayList>(holder.Target.GetRequestHeaders(), index, '̑', 800)).SetBuffer(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetSettingA()
    {
      return holder.Target.GetRequestHeadersText();
    }

    /// <summary>
    /// Uses the same setter the constructor calls with an empty string.
    /// </summary>
    public void SetSettingA(string value)
    {
      try
      {
        holder.Target.SetRequestHeadersText(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetSettingB()
    {
      return holder.Target.GetRestartDirectory();
    }

    /// <summary>
    /// Uses the same setter the constructor calls with an empty string.
    /// </summary>
    public void SetSettingB(string value)
    {
      try
      {
        holder.Target.SetRestartDirectory(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The Cert2 group installs records through v and reads them through GetBody. Cert3 uses xB and
    /// Uc, Cert4 uses xR and fn, and Cert5 uses m and H. Within each group, the overloads follow
    /// the same cloning and slicing rules as LoadCertificate.
    /// </summary>
    public void ResetCert2()
    {
      try
      {
        holder.Target.SetRolloverCertificate(new CertificateRecord());
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCert2(string encoded)
    {
      try
      {
        holder.Target.SetRolloverCertificate(new CertificateRecord(encoded));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCert2(byte[] encoded)
    {
      try
      {
        holder.Target.SetRolloverCertificate(new CertificateRecord(encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 73, 'D') : null));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCert2(int storeType, string store, string password, string subject)
    {
      try
      {
        holder.Target.SetRolloverCertificate(new CertificateRecord(storeType, store, password, subject));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCert2(int storeType, string store, string password, byte[] encoded)
    {
      try
      {
        holder.Target.SetRolloverCertificate(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 219, 'Ö') : null));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCert2(int storeType, byte[] store, string password, string subject)
    {
      try
      {
        holder.Target.SetRolloverCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 556, 'ȡ') : null, password, subject));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCert2(int storeType, byte[] store, string password, byte[] encoded)
    {
      try
      {
        holder.Target.SetRolloverCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 693, 'ʸ') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 654, 'ʃ') : null));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert2ValidFrom()
    {
      return holder.Target.GetBody().GetValidFromText();
    }

    public byte[] GetCert2Encoded()
    {
      return (byte[])holder.Target.GetBody().GetExportData();
    }

    public void SetCert2Encoded(byte[] value)
    {
      try
      {
        holder.Target.GetBody().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 30, '\u0013') : null);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetCert2EncodedRange(byte[] value, int offset, int length)
    {
      try
      {
        holder.Target.GetBody().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetCert2EncodedText(string value)
    {
      try
      {
        holder.Target.GetBody().LoadFromData(EncodingHelper.EncodeDefault(value));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert2ValidTo()
    {
      return holder.Target.GetBody().GetValidToText();
    }

    public string GetCert2EnhancedKeyUsage()
    {
      return holder.Target.GetBody().GetEnhancedKeyUsage();
    }

    public void SetCert2EnhancedKeyUsage(string value)
    {
      try
      {
        holder.Target.GetBody().SetEnhancedKeyUsage(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert2SshPublicKey()
    {
      return holder.Target.GetBody().GetSshPublicKey();
    }

    public string GetCert2SerialNumber()
    {
      return holder.Target.GetBody().GetSerialNumber();
    }

    public string GetCert2TextData()
    {
      return holder.Target.GetBody().GetTextData();
    }

    public bool Cert2HasPrivateKey()
    {
      return holder.Target.GetBody().HasPrivateKey();
    }

    public string GetCert2KeyContainer()
    {
      return holder.Target.GetBody().GetKeyContainer();
    }

    public string GetCert2CharData()
    {
      return holder.Target.GetBody().GetCharData();
    }

    public string GetCert2KeyAlgorithm()
    {
      return holder.Target.GetBody().GetKeyAlgorithmName();
    }

    public void SetCert2KeyAlgorithm(string value)
    {
      try
      {
        holder.Target.GetBody().SetKeyAlgorithm(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetCert2Version()
    {
      return holder.Target.GetBody().GetVersion();
    }

    public string GetCert2FriendlyName()
    {
      return holder.Target.GetBody().GetFriendlyName();
    }

    public string GetCert2SubjectSummary()
    {
      return holder.Target.GetBody().GetSubjectSummary();
    }

    public byte[] GetCert2StoreBytes()
    {
      return (byte[])holder.Target.GetBody().GetStoreBytes();
    }

    public void SetCert2StoreBytes(byte[] value)
    {
      try
      {
        holder.Target.GetBody().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 1004, 'ϡ') : null);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetCert2StoreBytesRange(byte[] value, int offset, int length)
    {
      try
      {
        holder.Target.GetBody().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetCert2StoreText(string value)
    {
      try
      {
        holder.Target.GetBody().SetStoreData(EncodingHelper.EncodeDefault(value));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert2StorePath()
    {
      return holder.Target.GetBody().GetDotNetLabelText();
    }

    public void SetCert2StorePath(string value)
    {
      try
      {
        holder.Target.GetBody().SetStorePath(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetCert2StoreType()
    {
      return holder.Target.GetBody().GetStoreType();
    }

    /// <summary>
    /// Same 0 to 17 table as GetCertificateStoreTypeName. Keep the copies identical.
    /// </summary>
    public string GetCert2StoreTypeName()
    {
      try
      {
        int storeType = GetCert2StoreType();
        switch (storeType)
        {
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
          default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", storeType, "' is invalid.", 995, 899));
        }
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetCert2StoreType(int value)
    {
      try
      {
        holder.Target.GetBody().SetStoreType(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Same parsing rules as SetCertificateStoreTypeName: null is rejected, the value is trimmed,
    /// and the match is exact.
    /// </summary>
    public void SetCert2StoreTypeName(string value)
    {
      try
      {
        if (value == null)
        {
          throw new ConnectionException("The Enum string value can't be null.");
        }
        switch (EnumParser.TrimText<string>(value, 323, 330) as string)
        {
          case "USER": SetCert2StoreType(0); return;
          case "MACHINE": SetCert2StoreType(1); return;
          case "PFXFILE": SetCert2StoreType(2); return;
          case "PFXBLOB": SetCert2StoreType(3); return;
          case "JKSFILE": SetCert2StoreType(4); return;
          case "JKSBLOB": SetCert2StoreType(5); return;
          case "PEMKEY_FILE": SetCert2StoreType(6); return;
          case "PEMKEY_BLOB": SetCert2StoreType(7); return;
          case "PUBLIC_KEY_FILE": SetCert2StoreType(8); return;
          case "PUBLIC_KEY_BLOB": SetCert2StoreType(9); return;
          case "SSHPUBLIC_KEY_BLOB": SetCert2StoreType(10); return;
          case "P7BFILE": SetCert2StoreType(11); return;
          case "P7BBLOB": SetCert2StoreType(12); return;
          case "SSHPUBLIC_KEY_FILE": SetCert2StoreType(13); return;
          case "PPKFILE": SetCert2StoreType(14); return;
          case "PPKBLOB": SetCert2StoreType(15); return;
          case "XMLFILE": SetCert2StoreType(16); return;
          case "XMLBLOB": SetCert2StoreType(17); return;
        }
        throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'ä', 'ï'));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert2Subject()
    {
      return holder.Target.GetBody().GetSubjectName();
    }

    public void SetCert2Subject(string value)
    {
      try
      {
        holder.Target.GetBody().LoadBySubject(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert2SubjectAltNames()
    {
      return holder.Target.GetBody().GetSubjectAltNameText();
    }

    public string GetCert2Thumbprint()
    {
      return holder.Target.GetBody().GetThumbprintText();
    }

    public string GetCert2Issuer()
    {
      return holder.Target.GetBody().GetIssuerText();
    }

    public string GetCert2Usage()
    {
      return holder.Target.GetBody().GetKeyUsageText();
    }

    public void SetCert2Usage(string value)
    {
      try
      {
        holder.Target.GetBody().SetKeyUsageText(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetCert2UsageFlags()
    {
      return holder.Target.GetBody().GetKeyUsageFlags();
    }

    public void SetCert2UsageFlags(int value)
    {
      try
      {
        holder.Target.GetBody().SetKeyUsageFlags(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert2PrivateKeyName()
    {
      return holder.Target.GetBody().GetPrivateKeyName();
    }

    public int GetStatusCode()
    {
      return holder.Target.GetProcessingFlags();
    }

    public void ResetCert3()
    {
      try
      {
        holder.Target.SetSignerCert(new CertificateRecord());
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCert3(string encoded)
    {
      try
      {
        holder.Target.SetSignerCert(new CertificateRecord(encoded));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCert3(byte[] encoded)
    {
      try
      {
        holder.Target.SetSignerCert(new CertificateRecord(encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 690, 'ʿ') : null));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCert3(int storeType, string store, string password, string subject)
    {
      try
      {
        holder.Target.SetSignerCert(new CertificateRecord(storeType, store, password, subject));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCert3(int storeType, string store, string password, byte[] encoded)
    {
      try
      {
        holder.Target.SetSignerCert(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 837, '͈') : null));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCert3(int storeType, byte[] store, string password, string subject)
    {
      try
      {
        holder.Target.SetSignerCert(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 361, 'Ť') : null, password, subject));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCert3(int storeType, byte[] store, string password, byte[] encoded)
    {
      try
      {
        holder.Target.SetSignerCert(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 910, '\u0383') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 801, '̬') : null));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert3ValidFrom()
    {
      return holder.Target.GetSignerCert().GetValidFromText();
    }

    public byte[] GetCert3Encoded()
    {
      return (byte[])holder.Target.GetSignerCert().GetExportData();
    }

    public void SetCert3Encoded(byte[] value)
    {
      try
      {
        holder.Target.GetSignerCert().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 299, 'Ħ') : null);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetCert3EncodedRange(byte[] value, int offset, int length)
    {
      try
      {
        holder.Target.GetSignerCert().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetCert3EncodedText(string value)
    {
      try
      {
        holder.Target.GetSignerCert().LoadFromData(EncodingHelper.EncodeDefault(value));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert3ValidTo()
    {
      return holder.Target.GetSignerCert().GetValidToText();
    }

    public string GetCert3EnhancedKeyUsage()
    {
      return holder.Target.GetSignerCert().GetEnhancedKeyUsage();
    }

    public void SetCert3EnhancedKeyUsage(string value)
    {
      try
      {
        holder.Target.GetSignerCert().SetEnhancedKeyUsage(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert3SshPublicKey()
    {
      return holder.Target.GetSignerCert().GetSshPublicKey();
    }

    public string GetCert3SerialNumber()
    {
      return holder.Target.GetSignerCert().GetSerialNumber();
    }

    public string GetCert3TextData()
    {
      return holder.Target.GetSignerCert().GetTextData();
    }

    public bool Cert3HasPrivateKey()
    {
      return holder.Target.GetSignerCert().HasPrivateKey();
    }

    public string GetCert3KeyContainer()
    {
      return holder.Target.GetSignerCert().GetKeyContainer();
    }

    public string GetCert3CharData()
    {
      return holder.Target.GetSignerCert().GetCharData();
    }

    public string GetCert3KeyAlgorithm()
    {
      return holder.Target.GetSignerCert().GetKeyAlgorithmName();
    }

    public void SetCert3KeyAlgorithm(string value)
    {
      try
      {
        holder.Target.GetSignerCert().SetKeyAlgorithm(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetCert3Version()
    {
      return holder.Target.GetSignerCert().GetVersion();
    }

    public string GetCert3FriendlyName()
    {
      return holder.Target.GetSignerCert().GetFriendlyName();
    }

    public string GetCert3SubjectSummary()
    {
      return holder.Target.GetSignerCert().GetSubjectSummary();
    }

    public byte[] GetCert3StoreBytes()
    {
      return (byte[])holder.Target.GetSignerCert().GetStoreBytes();
    }

    public void SetCert3StoreBytes(byte[] value)
    {
      try
      {
        holder.Target.GetSignerCert().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 270, 'ă') : null);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetCert3StoreBytesRange(byte[] value, int offset, int length)
    {
      try
      {
        holder.Target.GetSignerCert().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetCert3StoreText(string value)
    {
      try
      {
        holder.Target.GetSignerCert().SetStoreData(EncodingHelper.EncodeDefault(value));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert3StorePath()
    {
      return holder.Target.GetSignerCert().GetDotNetLabelText();
    }

    public void SetCert3StorePath(string value)
    {
      try
      {
        holder.Target.GetSignerCert().SetStorePath(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetCert3StoreType()
    {
      return holder.Target.GetSignerCert().GetStoreType();
    }

    /// <summary>
    /// Same 0 to 17 table as the other store-type name getters.
    /// </summary>
    public string GetCert3StoreTypeName()
    {
      try
      {
        int storeType = GetCert3StoreType();
        switch (storeType)
        {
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
          default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", storeType, "' is invalid.", 851, 819));
        }
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetCert3StoreType(int value)
    {
      try
      {
        holder.Target.GetSignerCert().SetStoreType(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Same parsing rules as SetCertificateStoreTypeName.
    /// </summary>
    public void SetCert3StoreTypeName(string value)
    {
      try
      {
        if (value == null)
        {
          throw new ConnectionException("The Enum string value can't be null.");
        }
        switch (EnumParser.TrimText<string>(value, 159, 150) as string)
        {
          case "USER": SetCert3StoreType(0); return;
          case "MACHINE": SetCert3StoreType(1); return;
          case "PFXFILE": SetCert3StoreType(2); return;
          case "PFXBLOB": SetCert3StoreType(3); return;
          case "JKSFILE": SetCert3StoreType(4); return;
          case "JKSBLOB": SetCert3StoreType(5); return;
          case "PEMKEY_FILE": SetCert3StoreType(6); return;
          case "PEMKEY_BLOB": SetCert3StoreType(7); return;
          case "PUBLIC_KEY_FILE": SetCert3StoreType(8); return;
          case "PUBLIC_KEY_BLOB": SetCert3StoreType(9); return;
          case "SSHPUBLIC_KEY_BLOB": SetCert3StoreType(10); return;
          case "P7BFILE": SetCert3StoreType(11); return;
          case "P7BBLOB": SetCert3StoreType(12); return;
          case "SSHPUBLIC_KEY_FILE": SetCert3StoreType(13); return;
          case "PPKFILE": SetCert3StoreType(14); return;
          case "PPKBLOB": SetCert3StoreType(15); return;
          case "XMLFILE": SetCert3StoreType(16); return;
          case "XMLBLOB": SetCert3StoreType(17); return;
        }
        throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'ʒ', 'ʙ'));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert3Subject()
    {
      return holder.Target.GetSignerCert().GetSubjectName();
    }

    public void SetCert3Subject(string value)
    {
      try
      {
        holder.Target.GetSignerCert().LoadBySubject(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert3SubjectAltNames()
    {
      return holder.Target.GetSignerCert().GetSubjectAltNameText();
    }

    public string GetCert3Thumbprint()
    {
      return holder.Target.GetSignerCert().GetThumbprintText();
    }

    public string GetCert3Issuer()
    {
      return holder.Target.GetSignerCert().GetIssuerText();
    }

    public string GetCert3Usage()
    {
      return holder.Target.GetSignerCert().GetKeyUsageText();
    }

    public void SetCert3Usage(string value)
    {
      try
      {
        holder.Target.GetSignerCert().SetKeyUsageText(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetCert3UsageFlags()
    {
      return holder.Target.GetSignerCert().GetKeyUsageFlags();
    }

    public void SetCert3UsageFlags(int value)
    {
      try
      {
        holder.Target.GetSignerCert().SetKeyUsageFlags(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert3PrivateKeyName()
    {
      return holder.Target.GetSignerCert().GetPrivateKeyName();
    }

    public void ResetCert4()
    {
      try
      {
        holder.Target.SetSslAcceptServerCert(new CertificateRecord());
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCert4(string encoded)
    {
      try
      {
        holder.Target.SetSslAcceptServerCert(new CertificateRecord(encoded));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCert4(byte[] encoded)
    {
      try
      {
        holder.Target.SetSslAcceptServerCert(new CertificateRecord(encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 601, 'ɔ') : null));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCert4(int storeType, string store, string password, string subject)
    {
      try
      {
        holder.Target.SetSslAcceptServerCert(new CertificateRecord(storeType, store, password, subject));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCert4(int storeType, string store, string password, byte[] encoded)
    {
      try
      {
        holder.Target.SetSslAcceptServerCert(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 293, 'Ĩ') : null));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCert4(int storeType, byte[] store, string password, string subject)
    {
      try
      {
        holder.Target.SetSslAcceptServerCert(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 491, 'Ǧ') : null, password, subject));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCert4(int storeType, byte[] store, string password, byte[] encoded)
    {
      try
      {
        holder.Target.SetSslAcceptServerCert(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 392, 'ƅ') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 512, 'ȍ') : null));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert4ValidFrom()
    {
      return holder.Target.GetSslAcceptServerCert().GetValidFromText();
    }

    public byte[] GetCert4Encoded()
    {
      return (byte[])holder.Target.GetSslAcceptServerCert().GetExportData();
    }

    public void SetCert4Encoded(byte[] value)
    {
      try
      {
        holder.Target.GetSslAcceptServerCert().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 538, 'ȗ') : null);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetCert4EncodedRange(byte[] value, int offset, int length)
    {
      try
      {
        holder.Target.GetSslAcceptServerCert().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetCert4EncodedText(string value)
    {
      try
      {
        holder.Target.GetSslAcceptServerCert().LoadFromData(EncodingHelper.EncodeDefault(value));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert4ValidTo()
    {
      return holder.Target.GetSslAcceptServerCert().GetValidToText();
    }

    public string GetCert4EnhancedKeyUsage()
    {
      return holder.Target.GetSslAcceptServerCert().GetEnhancedKeyUsage();
    }

    public void SetCert4EnhancedKeyUsage(string value)
    {
      try
      {
        holder.Target.GetSslAcceptServerCert().SetEnhancedKeyUsage(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert4SshPublicKey()
    {
      return holder.Target.GetSslAcceptServerCert().GetSshPublicKey();
    }

    public string GetCert4SerialNumber()
    {
      return holder.Target.GetSslAcceptServerCert().GetSerialNumber();
    }

    public string GetCert4TextData()
    {
      return holder.Target.GetSslAcceptServerCert().GetTextData();
    }

    public bool Cert4HasPrivateKey()
    {
      return holder.Target.GetSslAcceptServerCert().HasPrivateKey();
    }

    public string GetCert4KeyContainer()
    {
      return holder.Target.GetSslAcceptServerCert().GetKeyContainer();
    }

    public string GetCert4CharData()
    {
      return holder.Target.GetSslAcceptServerCert().GetCharData();
    }

    public string GetCert4KeyAlgorithm()
    {
      return holder.Target.GetSslAcceptServerCert().GetKeyAlgorithmName();
    }

    public void SetCert4KeyAlgorithm(string value)
    {
      try
      {
        holder.Target.GetSslAcceptServerCert().SetKeyAlgorithm(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetCert4Version()
    {
      return holder.Target.GetSslAcceptServerCert().GetVersion();
    }

    public string GetCert4FriendlyName()
    {
      return holder.Target.GetSslAcceptServerCert().GetFriendlyName();
    }

    public string GetCert4SubjectSummary()
    {
      return holder.Target.GetSslAcceptServerCert().GetSubjectSummary();
    }

    public byte[] GetCert4StoreBytes()
    {
      return (byte[])holder.Target.GetSslAcceptServerCert().GetStoreBytes();
    }

    public void SetCert4StoreBytes(byte[] value)
    {
      try
      {
        holder.Target.GetSslAcceptServerCert().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 717, 'ˀ') : null);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetCert4StoreBytesRange(byte[] value, int offset, int length)
    {
      try
      {
        holder.Target.GetSslAcceptServerCert().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetCert4StoreText(string value)
    {
      try
      {
        holder.Target.GetSslAcceptServerCert().SetStoreData(EncodingHelper.EncodeDefault(value));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert4StorePath()
    {
      return holder.Target.GetSslAcceptServerCert().GetDotNetLabelText();
    }

    public void SetCert4StorePath(string value)
    {
      try
      {
        holder.Target.GetSslAcceptServerCert().SetStorePath(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetCert4StoreType()
    {
      return holder.Target.GetSslAcceptServerCert().GetStoreType();
    }

    /// <summary>
    /// Same 0 to 17 table as the other store-type name getters.
    /// </summary>
    public string GetCert4StoreTypeName()
    {
      try
      {
        int storeType = GetCert4StoreType();
        switch (storeType)
        {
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
          default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", storeType, "' is invalid.", 290, 322));
        }
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetCert4StoreType(int value)
    {
      try
      {
        holder.Target.GetSslAcceptServerCert().SetStoreType(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Same parsing rules as SetCertificateStoreTypeName.
    /// </summary>
    public void SetCert4StoreTypeName(string value)
    {
      try
      {
        if (value == null)
        {
          throw new ConnectionException("The Enum string value can't be null.");
        }
        switch (EnumParser.TrimText<string>(value, 654, 647) as string)
        {
          case "USER": SetCert4StoreType(0); return;
          case "MACHINE": SetCert4StoreType(1); return;
          case "PFXFILE": SetCert4StoreType(2); return;
          case "PFXBLOB": SetCert4StoreType(3); return;
          case "JKSFILE": SetCert4StoreType(4); return;
          case "JKSBLOB": SetCert4StoreType(5); return;
          case "PEMKEY_FILE": SetCert4StoreType(6); return;
          case "PEMKEY_BLOB": SetCert4StoreType(7); return;
          case "PUBLIC_KEY_FILE": SetCert4StoreType(8); return;
          case "PUBLIC_KEY_BLOB": SetCert4StoreType(9); return;
          case "SSHPUBLIC_KEY_BLOB": SetCert4StoreType(10); return;
          case "P7BFILE": SetCert4StoreType(11); return;
          case "P7BBLOB": SetCert4StoreType(12); return;
          case "SSHPUBLIC_KEY_FILE": SetCert4StoreType(13); return;
          case "PPKFILE": SetCert4StoreType(14); return;
          case "PPKBLOB": SetCert4StoreType(15); return;
          case "XMLFILE": SetCert4StoreType(16); return;
          case "XMLBLOB": SetCert4StoreType(17); return;
        }
        throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", '͎', 'ͅ'));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert4Subject()
    {
      return holder.Target.GetSslAcceptServerCert().GetSubjectName();
    }

    public void SetCert4Subject(string value)
    {
      try
      {
        holder.Target.GetSslAcceptServerCert().LoadBySubject(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert4SubjectAltNames()
    {
      return holder.Target.GetSslAcceptServerCert().GetSubjectAltNameText();
    }

    public string GetCert4Thumbprint()
    {
      return holder.Target.GetSslAcceptServerCert().GetThumbprintText();
    }

    public string GetCert4Issuer()
    {
      return holder.Target.GetSslAcceptServerCert().GetIssuerText();
    }

    public string GetCert4Usage()
    {
      return holder.Target.GetSslAcceptServerCert().GetKeyUsageText();
    }

    public void SetCert4Usage(string value)
    {
      try
      {
        holder.Target.GetSslAcceptServerCert().SetKeyUsageText(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetCert4UsageFlags()
    {
      return holder.Target.GetSslAcceptServerCert().GetKeyUsageFlags();
    }

    public void SetCert4UsageFlags(int value)
    {
      try
      {
        holder.Target.GetSslAcceptServerCert().SetKeyUsageFlags(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert4PrivateKeyName()
    {
      return holder.Target.GetSslAcceptServerCert().GetPrivateKeyName();
    }

    public void ResetCert5()
    {
      try
      {
        holder.Target.SetSslCert(new CertificateRecord());
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCert5(string encoded)
    {
      try
      {
        holder.Target.SetSslCert(new CertificateRecord(encoded));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCert5(byte[] encoded)
    {
      try
      {
        holder.Target.SetSslCert(new CertificateRecord(encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 588, 'Ɂ') : null));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCert5(int storeType, string store, string password, string subject)
    {
      try
      {
        holder.Target.SetSslCert(new CertificateRecord(storeType, store, password, subject));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCert5(int storeType, string store, string password, byte[] encoded)
    {
      try
      {
        holder.Target.SetSslCert(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 859, '͖') : null));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCert5(int storeType, byte[] store, string password, string subject)
    {
      try
      {
        holder.Target.SetSslCert(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 481, 'Ǭ') : null, password, subject));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void LoadCert5(int storeType, byte[] store, string password, byte[] encoded)
    {
      try
      {
        holder.Target.SetSslCert(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 745, 'ˤ') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 69, 'H') : null));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert5ValidFrom()
    {
      return holder.Target.GetSslCert().GetValidFromText();
    }

    public byte[] GetCert5Encoded()
    {
      return (byte[])holder.Target.GetSslCert().GetExportData();
    }

    public void SetCert5Encoded(byte[] value)
    {
      try
      {
        holder.Target.GetSslCert().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 146, '\u009F') : null);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetCert5EncodedRange(byte[] value, int offset, int length)
    {
      try
      {
        holder.Target.GetSslCert().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetCert5EncodedText(string value)
    {
      try
      {
        holder.Target.GetSslCert().LoadFromData(EncodingHelper.EncodeDefault(value));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert5ValidTo()
    {
      return holder.Target.GetSslCert().GetValidToText();
    }

    public string GetCert5EnhancedKeyUsage()
    {
      return holder.Target.GetSslCert().GetEnhancedKeyUsage();
    }

    public void SetCert5EnhancedKeyUsage(string value)
    {
      try
      {
        holder.Target.GetSslCert().SetEnhancedKeyUsage(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert5SshPublicKey()
    {
      return holder.Target.GetSslCert().GetSshPublicKey();
    }

    public string GetCert5SerialNumber()
    {
      return holder.Target.GetSslCert().GetSerialNumber();
    }

    public string GetCert5TextData()
    {
      return holder.Target.GetSslCert().GetTextData();
    }

    public bool Cert5HasPrivateKey()
    {
      return holder.Target.GetSslCert().HasPrivateKey();
    }

    public string GetCert5KeyContainer()
    {
      return holder.Target.GetSslCert().GetKeyContainer();
    }

    public string GetCert5CharData()
    {
      return holder.Target.GetSslCert().GetCharData();
    }

    public string GetCert5KeyAlgorithm()
    {
      return holder.Target.GetSslCert().GetKeyAlgorithmName();
    }

    public void SetCert5KeyAlgorithm(string value)
    {
      try
      {
        holder.Target.GetSslCert().SetKeyAlgorithm(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetCert5Version()
    {
      return holder.Target.GetSslCert().GetVersion();
    }

    public string GetCert5FriendlyName()
    {
      return holder.Target.GetSslCert().GetFriendlyName();
    }

    public string GetCert5SubjectSummary()
    {
      return holder.Target.GetSslCert().GetSubjectSummary();
    }

    public byte[] GetCert5StoreBytes()
    {
      return (byte[])holder.Target.GetSslCert().GetStoreBytes();
    }

    public void SetCert5StoreBytes(byte[] value)
    {
      try
      {
        holder.Target.GetSslCert().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 928, 'έ') : null);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetCert5StoreBytesRange(byte[] value, int offset, int length)
    {
      try
      {
        holder.Target.GetSslCert().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetCert5StoreText(string value)
    {
      try
      {
        holder.Target.GetSslCert().SetStoreData(EncodingHelper.EncodeDefault(value));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert5StorePath()
    {
      return holder.Target.GetSslCert().GetDotNetLabelText();
    }

    public void SetCert5StorePath(string value)
    {
      try
      {
        holder.Target.GetSslCert().SetStorePath(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetCert5StoreType()
    {
      return holder.Target.GetSslCert().GetStoreType();
    }

    /// <summary>
    /// Same 0 to 17 table as the other store-type name getters.
    /// </summary>
    public string GetCert5StoreTypeName()
    {
      try
      {
        int storeType = GetCert5StoreType();
        switch (storeType)
        {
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
          default: throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", storeType, "' is invalid.", 972, 940));
        }
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetCert5StoreType(int value)
    {
      try
      {
        holder.Target.GetSslCert().SetStoreType(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Same parsing rules as SetCertificateStoreTypeName.
    /// </summary>
    public void SetCert5StoreTypeName(string value)
    {
      try
      {
        if (value == null)
        {
          throw new ConnectionException("The Enum string value can't be null.");
        }
        switch (EnumParser.TrimText<string>(value, 320, 329) as string)
        {
          case "USER": SetCert5StoreType(0); return;
          case "MACHINE": SetCert5StoreType(1); return;
          case "PFXFILE": SetCert5StoreType(2); return;
          case "PFXBLOB": SetCert5StoreType(3); return;
          case "JKSFILE": SetCert5StoreType(4); return;
          case "JKSBLOB": SetCert5StoreType(5); return;
          case "PEMKEY_FILE": SetCert5StoreType(6); return;
          case "PEMKEY_BLOB": SetCert5StoreType(7); return;
          case "PUBLIC_KEY_FILE": SetCert5StoreType(8); return;
          case "PUBLIC_KEY_BLOB": SetCert5StoreType(9); return;
          case "SSHPUBLIC_KEY_BLOB": SetCert5StoreType(10); return;
          case "P7BFILE": SetCert5StoreType(11); return;
          case "P7BBLOB": SetCert5StoreType(12); return;
          case "SSHPUBLIC_KEY_FILE": SetCert5StoreType(13); return;
          case "PPKFILE": SetCert5StoreType(14); return;
          case "PPKBLOB": SetCert5StoreType(15); return;
          case "XMLFILE": SetCert5StoreType(16); return;
          case "XMLBLOB": SetCert5StoreType(17); return;
        }
        throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", '\u009F', '\u0094'));
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert5Subject()
    {
      return holder.Target.GetSslCert().GetSubjectName();
    }

    public void SetCert5Subject(string value)
    {
      try
      {
        holder.Target.GetSslCert().LoadBySubject(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert5SubjectAltNames()
    {
      return holder.Target.GetSslCert().GetSubjectAltNameText();
    }

    public string GetCert5Thumbprint()
    {
      return holder.Target.GetSslCert().GetThumbprintText();
    }

    public string GetCert5Issuer()
    {
      return holder.Target.GetSslCert().GetIssuerText();
    }

    public string GetCert5Usage()
    {
      return holder.Target.GetSslCert().GetKeyUsageText();
    }

    public void SetCert5Usage(string value)
    {
      try
      {
        holder.Target.GetSslCert().SetKeyUsageText(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetCert5UsageFlags()
    {
      return holder.Target.GetSslCert().GetKeyUsageFlags();
    }

    public void SetCert5UsageFlags(int value)
    {
      try
      {
        holder.Target.GetSslCert().SetKeyUsageFlags(value);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetCert5PrivateKeyName()
    {
      return holder.Target.GetSslCert().GetPrivateKeyName();
    }

    public void SendMdnHttp()
    {
      try
      {
        holder.Target.SendMdnHttp();
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Returns null when the receiver's value is not a string, because of the "as" cast.
    /// </summary>
    public string Config(string setting)
    {
      try
      {
        return holder.Target.GetConfigValue(setting) as string;
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void ApplySettings(string first, string second, string third)
    {
      try
      {
        holder.Target.CreateReceipt(first, second, third);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void ParseRequest()
    {
      try
      {
        holder.Target.ParseRequest();
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void ResetState()
    {
      try
      {
        holder.Target.ResetState();
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void ProcessRequest()
    {
      try
      {
        holder.Target.ProcessRequest();
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void Prepare()
    {
      try
      {
        holder.Target.Prepare();
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void InitializeProtocol()
    {
      try
      {
        holder.Target.InitializeProtocol();
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The data array is handed to b as it is, without cloning.
    /// </summary>
    public void SubmitData(string first, byte[] data, string second)
    {
      try
      {
        holder.Target.SendAsyncMdn(first, data, second);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SendResponse()
    {
      try
      {
        holder.Target.SendResponse();
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Requires a StreamWrapper. Any other Stream throws InvalidCastException, which is not
    /// wrapped.
    /// </summary>
    public void ReadRequest(Stream input)
    {
      try
      {
        holder.Target.SetRequestStream((StreamWrapper)input);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void ReadRequest(string input)
    {
      try
      {
        holder.Target.ImportProfile(input);
      }
      catch (ConnectionException ex)
      {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The Forward methods are what the receiver calls back into. Each passes its arguments
    /// unchanged to the matching handler event, or drops them when no handler is set. They are
    /// virtual, so a subclass can intercept events without a handler.
    /// </summary>
    public virtual void ForwardOu(string first, string second)
    {
      if (handler != null)
      {
        handler.OnStatusChanged(first, second);
      }
    }

    public virtual void ForwardOQ(string first, string second)
    {
      if (handler != null)
      {
        handler.OnNotificationReceived(first, second);
      }
    }

    /// <summary>
    /// The flags array is passed by reference, so a handler that changes it changes the caller's
    /// array.
    /// </summary>
    public virtual void ForwardUs(string first, string second, bool[] flags)
    {
      if (handler != null)
      {
        handler.OnFlagsUpdated(first, second, flags);
      }
    }

    public virtual void ForwardQZ(int code, string description)
    {
      if (handler != null)
      {
        handler.OnErrorReported(code, description);
      }
    }

    public virtual void ForwardUC(string first, string second, string third)
    {
      if (handler != null)
      {
        handler.OnTopicPublished(first, second, third);
      }
    }

    public virtual void ForwardOi(string first, string second)
    {
      if (handler != null)
      {
        handler.OnMessageReceived(first, second);
      }
    }

    /// <summary>
    /// The data and flags arrays are passed on without copying.
    /// </summary>
    public virtual void ForwardJ(byte[] data, string first, string second, string third, bool[] flags)
    {
      if (handler != null)
      {
        handler.OnPayloadReceived(data, first, second, third, flags);
      }
    }

    public virtual void ForwardUN(string text)
    {
      if (handler != null)
      {
        handler.OnDisconnected(text);
      }
    }

      internal static byte ReadByteAt(System.IntPtr pointer, int offset, int key1, int key2)
      {
          return System.Runtime.InteropServices.Marshal.ReadByte(pointer, offset);
      }

      void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
      {
          ForwardJ(certificate, subject, issuer, status, accept);
      }

      void IClientSession.uN(string message)
      {
          ForwardUN(message);
      }
  }
}
