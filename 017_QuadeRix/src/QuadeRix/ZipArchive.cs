/*
 * Wraps a PgpProcessor behind a flat API of getters, setters, list editors and operation calls,
 * and relays the processor's callbacks to an optional IQueueReader owner. The constructor builds
 * the processor with this object as both arguments and then applies a fixed set of starting
 * values. Setters and operation methods catch ConnectionException and rethrow it as
 * ResultCodeException, while most getters and the list add, remove, clear and count methods call
 * through with no try block. Four processor-owned ArrayLists are edited by index: a key list, a
 * header list of TextAccumulator2 items, a recipient list and a signer list, the last three
 * key-bearing lists holding PgpKey objects. The operation methods act on whatever settings and
 * lists the processor holds when they are called.
 */
using System;
namespace QuadeRix {
/// <summary>
/// Derives from ProcessEventSink; the virtual forwarders at the end relay callbacks to the owner,
/// and Dispose releases the processor that each instance creates for itself.
/// </summary>
internal class ZipArchive: ProcessEventSink, System.IDisposable {
/// <summary>
/// Chains to the main constructor with no owner, so nothing is forwarded until SetOwner supplies
/// one.
/// </summary>
public ZipArchive() : this((IQueueReader) null) { }
public ZipArchive(IQueueReader eventTarget) {
  // The holder is created first, so events.x can be read by SetOwner and the forwarders even if
  // building the processor fails below.
  events = new DotStuffedFileReader.ReaderHolder();
  // If the PgpProcessor constructor throws ConnectionException, the catch below leaves this field
  // null.
  processor = null;

  // The is test yields null for a null eventTarget, so events.x stays null in that case and every
  // forwarder skips its call.
  object tmpvar = eventTarget;
  events.x = ((tmpvar is IQueueReader) ? (IQueueReader) tmpvar : null);
  try {
   // This instance is passed for both constructor parameters, the same object serving as the
   // processor's sink in both places.
   processor = new PgpProcessor(this, this);
   // Starting values, by the setter that makes the same call: SetEncrypted, SetCompressed,
   // SetOverwrite and SetSigned get false, SetArchiveFormat gets zip, SetZipMethod AES128,
   // SetComment and SetPassword empty strings, SetSalt and SetKey empty arrays, and SetTempFile
   // SHA1.
   processor.j(false);
   processor.w(false);
   processor.v("zip");
   processor.D(false);
   processor.StringToString("AES128");
   processor.I("");
   processor.F(new byte[0]);
   processor.AddSignedElementId("");
   processor.L(new byte[0]);
   processor.y(false);
   processor.c("SHA1");
  } catch (ConnectionException) {}
 }
 /// <summary>
 /// Disposes the processor and nulls the field, so a second Dispose finds null and does nothing.
 /// </summary>
 public void Dispose() {
  if (processor != null) {
   processor.Dispose();
   processor = null;
  }
 }
 /// <summary>
 /// Replaces the event target; passing null stops all forwarding, since each forwarder checks
 /// events.x first.
 /// </summary>
 public void SetOwner(IQueueReader owner) {
  events.x = owner;
 }
 /// <summary>
 /// Reads straight from processor.GetTimeoutValue; unlike the setter, no exception translation
 /// happens here.
 /// </summary>
 public bool Encrypted() {
  bool ret = processor.GetTimeoutValue();
  return ret;
 }
 /// <summary>
 /// Setters share one shape: hand the value to the processor and rethrow any ConnectionException as
 /// a ResultCodeException built from it, so callers see a single exception type.
 /// </summary>
 public void SetEncrypted(bool value) {
  try {
   processor.j(value);
  } catch (ConnectionException ve) {
   ConnectionException error = ve;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Reads processor.IsClearSignedMode; SetCompressed writes through processor.w, which the
 /// constructor starts at false.
 /// </summary>
 public bool Compressed() {
  bool ret = processor.IsClearSignedMode();
  return ret;
 }
 public void SetCompressed(bool value) {
  try {
   processor.w(value);
  } catch (ConnectionException ve) {
   ConnectionException error = ve;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Casts the result of processor.GetDefaultAlgorithm to string; SetArchiveFormat writes through
 /// processor.v instead.
 /// </summary>
 public string GetArchiveFormat() {
  string ret = (string) processor.GetDefaultAlgorithm();
  return ret;
 }
 /// <summary>
 /// SetCompressionMethod also ends here, so both names change the same processor setting.
 /// </summary>
 public void SetArchiveFormat(string value) {
  try {
   processor.v(value);
  } catch (ConnectionException ve) {
   ConnectionException error = ve;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Reads processor.IsDetachedSignature; SetOverwrite writes through processor.D, which the
 /// constructor starts at false.
 /// </summary>
 public bool Overwrite() {
  bool ret = processor.IsDetachedSignature();
  return ret;
 }
 public void SetOverwrite(bool value) {
  try {
   processor.D(value);
  } catch (ConnectionException ve) {
   ConnectionException error = ve;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Reads processor.GetDefaultCompression; SetZipMethod writes through processor.StringToString,
 /// seeded with AES128 by the constructor.
 /// </summary>
 public string GetZipMethod() {
  string ret = (string) processor.GetDefaultCompression();
  return ret;
 }
 public void SetZipMethod(string value) {
  try {
   processor.StringToString(value);
  } catch (ConnectionException ve) {
   ConnectionException error = ve;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Reads processor.GetPublicKeyring; SetComment writes through processor.I, seeded with an empty
 /// string.
 /// </summary>
 public string GetComment() {
  string ret = (string) this.processor.GetPublicKeyring();
  return ret;
 }
 public void SetComment(string value) {
  try {
   processor.I(value);
  } catch (ConnectionException ve) {
   ConnectionException error = ve;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Reads processor.GetInputMessage, not the value passed to processor.F by SetSalt.
 /// </summary>
 public byte[] GetSalt() {
  byte[] ret = (byte[]) this.processor.GetInputMessage();
  return ret;
 }
 /// <summary>
 /// SetSalt, its slice overload and SetHashAlgorithm all end in processor.F, so whichever runs last
 /// decides what is stored there.
 /// </summary>
 public void SetSalt(byte[] value) {
  try {
   processor.F(value);
  } catch (ConnectionException ve) {
   ConnectionException error = ve;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Passes only the range that EncodingHelper.SliceBytes selects from data using offset and length.
 /// </summary>
 public void SetSalt(byte[] data, int offset, int length) {
  try {
   processor.F(EncodingHelper.SliceBytes(data, offset, length));
  } catch (ConnectionException ve) {
   ConnectionException error = ve;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Encodes text with EncodingHelper.EncodeDefault and stores the bytes through processor.F, the
 /// same target as SetSalt; SetSignatureAlgorithm calls this method.
 /// </summary>
 public void SetHashAlgorithm(string text) {
  try {
   processor.F(EncodingHelper.EncodeDefault(text));
  } catch (ConnectionException ve) {
   ConnectionException error = ve;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Removes the entry at index from the key list.
 /// </summary>
 public void RemoveKeyAt(int index) {
  // The key list is the one processor.GetSignatureAlgorithm returns; the AddKey and AddKeyData
  // overloads, AddDecryptionKey and AddSigningKey all add to it.
  BusException.RemoveItemAt<System.Collections.ArrayList> (this.processor.GetSignatureAlgorithm(), index, 'α', 'Ϸ');
 }
 /// <summary>
 /// Empties the same key list, so GetKeyCount returns zero afterwards unless the helper fails.
 /// </summary>
 public void ClearItems() {
  ListClearer.ClearList<System.Collections.ArrayList> (this.processor.GetSignatureAlgorithm(), 'ř', 'Ċ');
 }
 /// <summary>
 /// Wraps the text in a PgpKey and appends it through SessionHandler.CollectState.
 /// </summary>
 public void AddKey(string keyText) {
  SessionHandler.CollectState<System.Collections.ArrayList, object> (this.processor.GetSignatureAlgorithm(), new PgpKey(keyText), 788, 881);
 }
 /// <summary>
 /// Unlike the string overloads this appends with ArrayList.Add directly; a null array reaches the
 /// PgpKey constructor as null, otherwise it goes through SinkBase.CloneObject first.
 /// </summary>
 public void AddKeyData(byte[] data) {
  this.processor.GetSignatureAlgorithm().Add(new PgpKey((data == null) ? null : (byte[]) SinkBase.CloneObject<System.Array> (data, 842, '͇'))
  );
 }
 /// <summary>
 /// The two- and four-string overloads differ only in which PgpKey constructor builds the entry.
 /// </summary>
 public void AddKey(string first, string second) {
  SessionHandler.CollectState<System.Collections.ArrayList, object> (this.processor.GetSignatureAlgorithm(), new PgpKey(first, second), 327, 290);
 }
 public void AddKey(string first, string second, string third, string fourth) {
  SessionHandler.CollectState<System.Collections.ArrayList, object> (this.processor.GetSignatureAlgorithm(), new PgpKey(first, second, third, fourth), 863, 826);
 }
 /// <summary>
 /// Same as AddKeyData(byte[]) but also hands text to the PgpKey constructor.
 /// </summary>
 public void AddKeyData(byte[] data, string text) {
  this.processor.GetSignatureAlgorithm().Add(new PgpKey((data == null) ? null : (byte[]) SinkBase.CloneObject<System.Array> (data, 130, '\u008F'), text)
  );
 }
 /// <summary>
 /// Counts the key list through Pop3Connection.CountItems; the recipient and signer lists have
 /// their own counters.
 /// </summary>
 public int GetKeyCount() {
  int ret = Pop3Connection.CountItems<System.Collections.ArrayList> (this.processor.GetSignatureAlgorithm(), 789, '͙');
  return ret;
 }
 /// <summary>
 /// Indexed getters fetch the element with ListItemGetter.x and cast it to PgpKey; every add method
 /// in this class puts a PgpKey in this list, and index is passed to the helper unchanged.
 /// </summary>
 public string GetKeyPublicText(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetSignatureAlgorithm(), index, '̃', 818)).ExportPublicText();
  return ret;
 }
 /// <summary>
 /// Returns the key's GetSignatureBytes result as a byte array.
 /// </summary>
 public byte[] GetKeyBytes(int index) {
  byte[] ret = (byte[]) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetSignatureAlgorithm(), index, 'ɻ', 586)).GetSignatureBytes();
  return ret;
 }
 /// <summary>
 /// Turns the key's GetSignatureBytes into text with CodecHelper.GetString, passing the
 /// GetSigningCertificate value read through a SessionBase cast of processor; a ConnectionException
 /// there becomes ResultCodeException.
 /// </summary>
 public string GetKeyString(int index) {
  try {
   string ret = (string) CodecHelper.GetString(((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetSignatureAlgorithm(), index, 'ƣ', 402)).GetSignatureBytes(),((SessionBase) this.processor).GetSigningCertificate());
   return ret;
  } catch (ConnectionException ee) {
   ConnectionException error = ee;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Replaces the key's content through ImportAllBytes; null data is passed as null, otherwise it
 /// goes through SinkBase.CloneObject first.
 /// </summary>
 public void SetKeyBytes(int index, byte[] data) {
  try {
   ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetSignatureAlgorithm(), index, 'ĉ', 312)).ImportAllBytes((data == null) ? null : (byte[]) SinkBase.CloneObject<System.Array> (data, 942, 'Σ')
   );
  } catch (ConnectionException ee) {
   ConnectionException error = ee;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Imports only the range EncodingHelper.SliceBytes takes from data.
 /// </summary>
 public void SetKeyBytes(int index, byte[] data, int offset, int length) {
  try {
   ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetSignatureAlgorithm(), index, '\u0087', 182)).ImportAllBytes(EncodingHelper.SliceBytes(data, offset, length));
  } catch (ConnectionException ee) {
   ConnectionException error = ee;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Encodes text with EncodingHelper.EncodeDefault before importing, the same path SetHashAlgorithm
 /// uses for processor.F.
 /// </summary>
 public void SetKeyText(int index, string text) {
  try {
   ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetSignatureAlgorithm(), index, '͑', 864)).ImportAllBytes(EncodingHelper.EncodeDefault(text));
  } catch (ConnectionException ee) {
   ConnectionException error = ee;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// The getters from here to GetKeyFingerprint each read one property of the PgpKey at index and
 /// translate no exceptions.
 /// </summary>
 public string GetKeySecretText(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetSignatureAlgorithm(), index, '͡', 848)).GetSecretKeyText();
  return ret;
 }
 public string GetKeyIdText(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetSignatureAlgorithm(), index, 'ϑ', 992)).GetKeyIdText();
  return ret;
 }
 public string GetKeyHashText(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetSignatureAlgorithm(), index, 'Ŗ', 359)).GetHashText();
  return ret;
 }
 public string GetKeyOwnerText(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetSignatureAlgorithm(), index, '\u001E', 47)).GetOwnerText();
  return ret;
 }
 public string GetKeyIdentity(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetSignatureAlgorithm(), index, 'ś', 362)).GetKeyIdentity();
  return ret;
 }
 /// <summary>
 /// SetKeyPassphrase calls this with the same index, so both names change the same entry of the key
 /// list.
 /// </summary>
 public void SetKeyIdentity(int index, string value) {
  try {
   ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetSignatureAlgorithm(), index, '\t', 56)).SetKeyIdentity(value);
  } catch (ConnectionException ee) {
   ConnectionException error = ee;
   throw new ResultCodeException(error);
  }
 }
 public string GetKeyUserIds(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetSignatureAlgorithm(), index, 'Ι', 936)).GetUserIdListing();
  return ret;
 }
 public string GetKeyName(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetSignatureAlgorithm(), index, 'α', 896)).GetName();
  return ret;
 }
 /// <summary>
 /// Returns the int from the key's GetFrameworkLabel, unlike GetTextItemAt, which casts that
 /// method's header result to string.
 /// </summary>
 public int GetKeyLabel(int index) {
  int ret = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetSignatureAlgorithm(), index, 'ʟ', 686)).GetFrameworkLabel();
  return ret;
 }
 public bool KeyHasValidSignature(int index) {
  bool ret = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetSignatureAlgorithm(), index, '͠', 849)).HasValidSignature();
  return ret;
 }
 public string GetKeySignatures(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetSignatureAlgorithm(), index, '˪', 731)).GetSignatureListing();
  return ret;
 }
 public bool KeyHasSecretKey(int index) {
  bool ret = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetSignatureAlgorithm(), index, 'ȥ', 532)).HasSecretKey();
  return ret;
 }
 public string GetKeyTrustText(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetSignatureAlgorithm(), index, 'ο', 910)).GetTrustText();
  return ret;
 }
 public int GetKeyTrustLevel(int index) {
  int ret = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetSignatureAlgorithm(), index, 'ǰ', 449)).GetTrustLevel();
  return ret;
 }
 public string GetKeyFingerprint(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetSignatureAlgorithm(), index, 'ĉ', 312)).GetFingerprintHex();
  return ret;
 }
 /// <summary>
 /// Adds userId to the key at index through ImportUserId; a ConnectionException becomes
 /// ResultCodeException.
 /// </summary>
 public void ImportKeyUserId(int index, string userId) {
  try {
   ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetSignatureAlgorithm(), index, 'α', 896)).ImportUserId(userId);
  } catch (ConnectionException ee) {
   ConnectionException error = ee;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Header methods use the list from processor.GetSigningCertificate, whose entries are
 /// TextAccumulator2 objects rather than PgpKey.
 /// </summary>
 public void RemoveItemAt(int index) {
  BusException.RemoveItemAt<System.Collections.ArrayList> (this.processor.GetSigningCertificate(), index, 'ϼ', 'κ');
 }
 public void ClearItemsList() {
  ListClearer.ClearList<System.Collections.ArrayList> (this.processor.GetSigningCertificate(), 'ǚ', 'Ɖ');
 }
 /// <summary>
 /// Appends a TextAccumulator2 built with no arguments, unlike AddHeader, which supplies name and
 /// value.
 /// </summary>
 public void AddItemList() {
  SessionHandler.CollectState<System.Collections.ArrayList, object> (this.processor.GetSigningCertificate(), new TextAccumulator2(), 348, 313);
 }
 public void AddHeader(string name, string value) {
  SessionHandler.CollectState<System.Collections.ArrayList, object> (this.processor.GetSigningCertificate(), new TextAccumulator2(name, value), 451, 422);
 }
 /// <summary>
 /// Counts the header list only.
 /// </summary>
 public int GetHeaderCount() {
  int ret = Pop3Connection.CountItems<System.Collections.ArrayList> (this.processor.GetSigningCertificate(), 838, '̊');
  return ret;
 }
 /// <summary>
 /// Reads GetFrameworkLabel from the TextAccumulator2 at index and casts it to string.
 /// </summary>
 public string GetTextItemAt(int index) {
  string ret = (string) ((TextAccumulator2) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetSigningCertificate(), index, '˛', 746)).GetFrameworkLabel();
  return ret;
 }
 /// <summary>
 /// Writes through the entry's SetText; the getter pair reads GetFrameworkLabel.
 /// </summary>
 public void SetHeaderText(int index, string value) {
  try {
   ((TextAccumulator2) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetSigningCertificate(), index, 'ę', 296)).SetText(value);
  } catch (ConnectionException ee) {
   ConnectionException error = ee;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Buffer getter and setter use GetBuffer and SetBuffer on the same TextAccumulator2 entry.
 /// </summary>
 public string GetHeaderBuffer(int index) {
  string ret = (string) ((TextAccumulator2) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetSigningCertificate(), index, 'M', 124)).GetBuffer();
  return ret;
 }
 public void SetHeaderBuffer(int index, string value) {
  try {
   ((TextAccumulator2) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetSigningCertificate(), index, 'Ȟ', 559)).SetBuffer(value);
  } catch (ConnectionException ee) {
   ConnectionException error = ee;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Reads processor.GetOutputFileName; SetPassword writes through processor.AddSignedElementId,
 /// seeded with an empty string.
 /// </summary>
 public string GetPassword() {
  string ret = (string) this.processor.GetOutputFileName();
  return ret;
 }
 public void SetPassword(string value) {
  try {
   processor.AddSignedElementId(value);
  } catch (ConnectionException ve) {
   ConnectionException error = ve;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Reads processor.GetInputMessageBytes, not the value SetKey passes to processor.L.
 /// </summary>
 public byte[] GetKey() {
  byte[] ret = (byte[]) this.processor.GetInputMessageBytes();
  return ret;
 }
 /// <summary>
 /// SetKey, its slice overload and SetKeyString all store through processor.L, so the last call
 /// wins; the constructor starts it as an empty array.
 /// </summary>
 public void SetKey(byte[] value) {
  try {
   processor.L(value);
  } catch (ConnectionException ve) {
   ConnectionException error = ve;
   throw new ResultCodeException(error);
  }
 }
 public void SetKey(byte[] data, int offset, int length) {
  try {
   processor.L(EncodingHelper.SliceBytes(data, offset, length));
  } catch (ConnectionException ve) {
   ConnectionException error = ve;
   throw new ResultCodeException(error);
  }
 }
 public void SetKeyString(string text) {
  try {
   processor.L(EncodingHelper.EncodeDefault(text));
  } catch (ConnectionException ve) {
   ConnectionException error = ve;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Reads processor.IsOverwriteAllowed; SetSigned writes through processor.y, which the constructor
 /// starts at false.
 /// </summary>
 public bool Signed() {
  bool ret = processor.IsOverwriteAllowed();
  return ret;
 }
 public void SetSigned(bool value) {
  try {
   processor.y(value);
  } catch (ConnectionException ve) {
   ConnectionException error = ve;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Recipient methods mirror the key-list methods one for one but act on
 /// processor.GetRecipientList; AddRecipientKey feeds this list.
 /// </summary>
 public void RemoveRecipientAt(int index) {
  BusException.RemoveItemAt<System.Collections.ArrayList> (this.processor.GetRecipientList(), index, '͜', '̚');
 }
 /// <summary>
 /// Clears the recipient list.
 /// </summary>
 public void ClearRecipients() {
  ListClearer.ClearList<System.Collections.ArrayList> (this.processor.GetRecipientList(), '˞', 'ʍ');
 }
 /// <summary>
 /// Adds a PgpKey built from keyText to the recipient list through SessionHandler.CollectState.
 /// </summary>
 public void AddStringItem(string keyText) {
  SessionHandler.CollectState<System.Collections.ArrayList, object> (this.processor.GetRecipientList(), new PgpKey(keyText), 1011, 918);
 }
 /// <summary>
 /// Appends with ArrayList.Add directly; null data reaches PgpKey as null, other arrays pass
 /// through SinkBase.CloneObject.
 /// </summary>
 public void AddBytesItem(byte[] data) {
  this.processor.GetRecipientList().Add(new PgpKey((data == null) ? null : (byte[]) SinkBase.CloneObject<System.Array> (data, 522, 'ȇ'))
  );
 }
 /// <summary>
 /// AddRecipientKey calls this overload with a directory and user id.
 /// </summary>
 public void AddRecipient(string first, string second) {
  SessionHandler.CollectState<System.Collections.ArrayList, object> (this.processor.GetRecipientList(), new PgpKey(first, second), 462, 427);
 }
 public void AddRecipient(string first, string second, string third, string fourth) {
  SessionHandler.CollectState<System.Collections.ArrayList, object> (this.processor.GetRecipientList(), new PgpKey(first, second, third, fourth), 446, 475);
 }
 public void AddRecipientData(byte[] data, string text) {
  this.processor.GetRecipientList().Add(new PgpKey((data == null) ? null : (byte[]) SinkBase.CloneObject<System.Array> (data, 413, 'Ɛ'), text)
  );
 }
 /// <summary>
 /// Counts the recipient list, not the key or signer lists.
 /// </summary>
 public int CountItems() {
  int ret = Pop3Connection.CountItems<System.Collections.ArrayList> (this.processor.GetRecipientList(), 761, 'ʵ');
  return ret;
 }
 /// <summary>
 /// Each recipient getter casts the element at index to PgpKey, which holds because every recipient
 /// add method stores a PgpKey.
 /// </summary>
 public string GetRecipientPublicText(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetRecipientList(), index, '̅', 820)).ExportPublicText();
  return ret;
 }
 public byte[] GetRecipientBytes(int index) {
  byte[] ret = (byte[]) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetRecipientList(), index, 'Ǯ', 479)).GetSignatureBytes();
  return ret;
 }
 /// <summary>
 /// Same conversion as GetKeyString, applied to the recipient at index.
 /// </summary>
 public string GetRecipientString(int index) {
  try {
   string ret = (string) CodecHelper.GetString(((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetRecipientList(), index, 'ż', 333)).GetSignatureBytes(),((SessionBase) this.processor).GetSigningCertificate());
   return ret;
  } catch (ConnectionException ee) {
   ConnectionException error = ee;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Null data is passed to ImportAllBytes as null; other arrays go through SinkBase.CloneObject
 /// first.
 /// </summary>
 public void SetRecipientBytes(int index, byte[] data) {
  try {
   ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetRecipientList(), index, 'Ǉ', 502)).ImportAllBytes((data == null) ? null : (byte[]) SinkBase.CloneObject<System.Array> (data, 994, 'ϯ')
   );
  } catch (ConnectionException ee) {
   ConnectionException error = ee;
   throw new ResultCodeException(error);
  }
 }
 public void SetRecipientBytes(int index, byte[] data, int offset, int length) {
  try {
   ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetRecipientList(), index, 'ά', 925)).ImportAllBytes(EncodingHelper.SliceBytes(data, offset, length));
  } catch (ConnectionException ee) {
   ConnectionException error = ee;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Encodes text with EncodingHelper.EncodeDefault and imports the bytes into the recipient at
 /// index.
 /// </summary>
 public void SetRecipientText(int index, string text) {
  try {
   ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetRecipientList(), index, 'ϭ', 988)).ImportAllBytes(EncodingHelper.EncodeDefault(text));
  } catch (ConnectionException ee) {
   ConnectionException error = ee;
   throw new ResultCodeException(error);
  }
 }
 public string GetRecipientSecretText(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetRecipientList(), index, '^', 111)).GetSecretKeyText();
  return ret;
 }
 public string GetRecipientKeyIdText(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetRecipientList(), index, 'ř', 360)).GetKeyIdText();
  return ret;
 }
 public string GetRecipientHashText(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetRecipientList(), index, 't', 69)).GetHashText();
  return ret;
 }
 public string GetRecipientOwnerText(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetRecipientList(), index, 'ϩ', 984)).GetOwnerText();
  return ret;
 }
 public string GetRecipientIdentity(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetRecipientList(), index, 'ɝ', 620)).GetKeyIdentity();
  return ret;
 }
 /// <summary>
 /// Unlike the key list, no alias calls this for recipients.
 /// </summary>
 public void SetRecipientIdentity(int index, string value) {
  try {
   ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetRecipientList(), index, 'Ĺ', 264)).SetKeyIdentity(value);
  } catch (ConnectionException ee) {
   ConnectionException error = ee;
   throw new ResultCodeException(error);
  }
 }
 public string GetRecipientUserIds(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetRecipientList(), index, 'Ã', 242)).GetUserIdListing();
  return ret;
 }
 public string GetRecipientName(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetRecipientList(), index, 'Ĥ', 277)).GetName();
  return ret;
 }
 public int GetRecipientLabel(int index) {
  int ret = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetRecipientList(), index, 'ǹ', 456)).GetFrameworkLabel();
  return ret;
 }
 /// <summary>
 /// Reads HasValidSignature of the recipient at index without exception translation.
 /// </summary>
 public bool RecipientHasValidSignature(int index) {
  bool ret = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetRecipientList(), index, 'ˉ', 760)).HasValidSignature();
  return ret;
 }
 public string GetRecipientSignatures(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetRecipientList(), index, 'ǩ', 472)).GetSignatureListing();
  return ret;
 }
 public bool RecipientHasSecretKey(int index) {
  bool ret = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetRecipientList(), index, '\u0380', 945)).HasSecretKey();
  return ret;
 }
 public string GetRecipientTrustText(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetRecipientList(), index, 'ɒ', 611)).GetTrustText();
  return ret;
 }
 public int GetRecipientTrustLevel(int index) {
  int ret = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetRecipientList(), index, '˄', 757)).GetTrustLevel();
  return ret;
 }
 public string GetRecipientFingerprint(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetRecipientList(), index, '\u000B', 58)).GetFingerprintHex();
  return ret;
 }
 /// <summary>
 /// Adds userId to the recipient at index; a ConnectionException becomes ResultCodeException.
 /// </summary>
 public void ImportRecipientUserId(int index, string userId) {
  try {
   ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetRecipientList(), index, '\u0085', 180)).ImportUserId(userId);
  } catch (ConnectionException ee) {
   ConnectionException error = ee;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Signer methods act on processor.GetKeyList; AddSigningKey puts a key here as well as in the key
 /// list.
 /// </summary>
 public void RemoveSignerAt(int index) {
  BusException.RemoveItemAt<System.Collections.ArrayList> (this.processor.GetKeyList(), index, '˱', 'ʷ');
 }
 public void ClearSigners() {
  ListClearer.ClearList<System.Collections.ArrayList> (this.processor.GetKeyList(), 'Ś', 'ĉ');
 }
 /// <summary>
 /// Adds a PgpKey built from keyText through SessionHandler.CollectState.
 /// </summary>
 public void AddSigner(string keyText) {
  SessionHandler.CollectState<System.Collections.ArrayList, object> (this.processor.GetKeyList(), new PgpKey(keyText), 512, 613);
 }
 /// <summary>
 /// Direct ArrayList.Add; null data stays null, other arrays pass through SinkBase.CloneObject.
 /// </summary>
 public void AddSignerData(byte[] data) {
  this.processor.GetKeyList().Add(new PgpKey((data == null) ? null : (byte[]) SinkBase.CloneObject<System.Array> (data, 577, 'Ɍ'))
  );
 }
 public void AddSigner(string first, string second) {
  SessionHandler.CollectState<System.Collections.ArrayList, object> (this.processor.GetKeyList(), new PgpKey(first, second), 379, 286);
 }
 public void AddSigner(string first, string second, string third, string fourth) {
  SessionHandler.CollectState<System.Collections.ArrayList, object> (this.processor.GetKeyList(), new PgpKey(first, second, third, fourth), 933, 960);
 }
 public void AddSignerData(byte[] data, string text) {
  this.processor.GetKeyList().Add(new PgpKey((data == null) ? null : (byte[]) SinkBase.CloneObject<System.Array> (data, 422, 'ƫ'), text)
  );
 }
 /// <summary>
 /// Counts the signer list only.
 /// </summary>
 public int GetSignerCount() {
  int ret = Pop3Connection.CountItems<System.Collections.ArrayList> (this.processor.GetKeyList(), 209, '\u009D');
  return ret;
 }
 /// <summary>
 /// Signer getters cast the element at index to PgpKey, which every signer add method stores.
 /// </summary>
 public string GetSignerPublicText(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetKeyList(), index, 'Ƣ', 403)).ExportPublicText();
  return ret;
 }
 public byte[] GetSignerBytes(int index) {
  byte[] ret = (byte[]) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetKeyList(), index, 'Ō', 381)).GetSignatureBytes();
  return ret;
 }
 /// <summary>
 /// Same conversion as GetKeyString, applied to the signer at index.
 /// </summary>
 public string GetSignerString(int index) {
  try {
   string ret = (string) CodecHelper.GetString(((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetKeyList(), index, '̬', 797)).GetSignatureBytes(),((SessionBase) this.processor).GetSigningCertificate());
   return ret;
  } catch (ConnectionException ee) {
   ConnectionException error = ee;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Null data reaches ImportAllBytes as null; other arrays go through SinkBase.CloneObject first.
 /// </summary>
 public void SetSignerBytes(int index, byte[] data) {
  try {
   ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetKeyList(), index, 'º', 139)).ImportAllBytes((data == null) ? null : (byte[]) SinkBase.CloneObject<System.Array> (data, 2, '\u000F')
   );
  } catch (ConnectionException ee) {
   ConnectionException error = ee;
   throw new ResultCodeException(error);
  }
 }
 public void SetSignerBytes(int index, byte[] data, int offset, int length) {
  try {
   ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetKeyList(), index, '\u038D', 956)).ImportAllBytes(EncodingHelper.SliceBytes(data, offset, length));
  } catch (ConnectionException ee) {
   ConnectionException error = ee;
   throw new ResultCodeException(error);
  }
 }
 public void SetSignerText(int index, string text) {
  try {
   ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetKeyList(), index, 'Ǫ', 475)).ImportAllBytes(EncodingHelper.EncodeDefault(text));
  } catch (ConnectionException ee) {
   ConnectionException error = ee;
   throw new ResultCodeException(error);
  }
 }
 public string GetSignerSecretText(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetKeyList(), index, 'ϗ', 998)).GetSecretKeyText();
  return ret;
 }
 public string GetSignerKeyIdText(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetKeyList(), index, 'ǜ', 493)).GetKeyIdText();
  return ret;
 }
 public string GetSignerHashText(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetKeyList(), index, 'Ů', 351)).GetHashText();
  return ret;
 }
 public string GetSignerOwnerText(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetKeyList(), index, 'ť', 340)).GetOwnerText();
  return ret;
 }
 public string GetSignerIdentity(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetKeyList(), index, 'Ǭ', 477)).GetKeyIdentity();
  return ret;
 }
 /// <summary>
 /// Changes only the signer entry; the key-list entry added alongside it by AddSigningKey is a
 /// separate PgpKey.
 /// </summary>
 public void SetSignerIdentity(int index, string value) {
  try {
   ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetKeyList(), index, 'ɦ', 599)).SetKeyIdentity(value);
  } catch (ConnectionException ee) {
   ConnectionException error = ee;
   throw new ResultCodeException(error);
  }
 }
 public string GetSignerUserIds(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetKeyList(), index, 'İ', 257)).GetUserIdListing();
  return ret;
 }
 public string GetSignerName(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetKeyList(), index, 'ǰ', 449)).GetName();
  return ret;
 }
 public int GetSignerLabel(int index) {
  int ret = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetKeyList(), index, 'ä', 213)).GetFrameworkLabel();
  return ret;
 }
 /// <summary>
 /// Reads HasValidSignature of the signer at index without exception translation.
 /// </summary>
 public bool SignerHasValidSignature(int index) {
  bool ret = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetKeyList(), index, 'ɗ', 614)).HasValidSignature();
  return ret;
 }
 public string GetSignerSignatures(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetKeyList(), index, 'ũ', 344)).GetSignatureListing();
  return ret;
 }
 public bool SignerHasSecretKey(int index) {
  bool ret = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetKeyList(), index, 'Ǻ', 459)).HasSecretKey();
  return ret;
 }
 public string GetSignerTrustText(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetKeyList(), index, '̀', 881)).GetTrustText();
  return ret;
 }
 public int GetSignerTrustLevel(int index) {
  int ret = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetKeyList(), index, 'Ϥ', 981)).GetTrustLevel();
  return ret;
 }
 public string GetSignerFingerprint(int index) {
  string ret = (string) ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetKeyList(), index, 'Ƚ', 524)).GetFingerprintHex();
  return ret;
 }
 /// <summary>
 /// Adds userId to the signer at index; a ConnectionException becomes ResultCodeException.
 /// </summary>
 public void ImportSignerUserId(int index, string userId) {
  try {
   ((PgpKey) ListItemGetter.x<System.Collections.ArrayList> (this.processor.GetKeyList(), index, '͋', 890)).ImportUserId(userId);
  } catch (ConnectionException ee) {
   ConnectionException error = ee;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Reads processor.GetPassphraseHash; SetTempFile writes through processor.c, which the
 /// constructor seeds with SHA1.
 /// </summary>
 public string GetTempFile() {
  string ret = (string) this.processor.GetPassphraseHash();
  return ret;
 }
 public void SetTempFile(string value) {
  try {
   processor.c(value);
  } catch (ConnectionException ve) {
   ConnectionException error = ve;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Looks name up through processor.GetConfigValue; unlike the other plain getters it translates
 /// ConnectionException.
 /// </summary>
 public string ResolvePath(string name) {
  try {
   string ret = (string) this.processor.GetConfigValue(name);
   return ret;
  } catch (ConnectionException ve) {
   ConnectionException error = ve;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Starts decoding on the processor.
 /// </summary>
 public void SetModeDecodeStart() {
  try {
   processor.SetModeDecodeStart();
  } catch (ConnectionException ve) {
   ConnectionException error = ve;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Calls processor.SetModeEncodeStart; DecryptAndVerify runs this same call.
 /// </summary>
 public void Encode() {
  try {
   processor.SetModeEncodeStart();
  } catch (ConnectionException ve) {
   ConnectionException error = ve;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Calls processor.SetModeSignStart; Encrypt runs this same call.
 /// </summary>
 public void Sign() {
  try {
   processor.SetModeSignStart();
  } catch (ConnectionException ve) {
   ConnectionException error = ve;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Ends decoding, pairing with the start step in SetModeDecodeStart.
 /// </summary>
 public void Decode() {
  try {
   processor.SetModeDecodeEnd();
  } catch (ConnectionException ve) {
   ConnectionException error = ve;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Calls processor.SetModeEncodeOnly with the usual exception translation.
 /// </summary>
 public void EncodeOnly() {
  try {
   processor.SetModeEncodeOnly();
  } catch (ConnectionException ve) {
   ConnectionException error = ve;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// The Stream is handed to processor.wu through an explicit StreamWrapper cast; only a
 /// ConnectionException is translated into ResultCodeException.
 /// </summary>
 public void ReadFromStream(System.IO.Stream input) {
  try {
   processor.wu((StreamWrapper) input);
  } catch (ConnectionException ve) {
   ConnectionException error = ve;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Same shape as ReadFromStream, handing the cast output to processor.wK.
 /// </summary>
 public void WriteToStream(System.IO.Stream output) {
  try {
   processor.wK((StreamWrapper) output);
  } catch (ConnectionException ve) {
   ConnectionException error = ve;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Calls processor.SetModeEncrypt.
 /// </summary>
 public void Flush() {
  try {
   processor.SetModeEncrypt();
  } catch (ConnectionException ve) {
   ConnectionException error = ve;
   throw new ResultCodeException(error);
  }
 }
 /// <summary>
 /// Calls processor.SetModeCompress; it does not dispose the processor, which stays usable until
 /// Dispose.
 /// </summary>
 public void Close() {
  try {
   processor.SetModeCompress();
  } catch (ConnectionException ve) {
   ConnectionException error = ve;
   throw new ResultCodeException(error);
  }
 }
 // The operations under the names OpenpgpportOps.SendFile calls: the keys go to the processor's
 // key (sign and decrypt), recipient (encrypt) and signer (verify) lists; a signing key is put in
 // the key and signer lists, since SendFile adds the verification key with the same call.
 public void AddRecipientKey(string directory, string userId) { AddRecipient(directory, userId); }
 /// <summary>
 /// The directory and userId go to the two-string PgpKey constructor for the key list.
 /// </summary>
 public void AddDecryptionKey(string directory, string userId) { AddKey(directory, userId); }
 /// <summary>
 /// Two separate PgpKey objects are created, one per list, so later edits by index touch only one
 /// of them.
 /// </summary>
 public void AddSigningKey(string directory, string userId) { AddKey(directory, userId); AddSigner(directory, userId); }
 /// <summary>
 /// index addresses the key list, the one GetKeyCount counts, and the passphrase is stored with
 /// SetKeyIdentity.
 /// </summary>
 public void SetKeyPassphrase(int index, string passphrase) { SetKeyIdentity(index, passphrase); }
 /// <summary>
 /// Ends in processor.F through SetHashAlgorithm, so it also replaces whatever SetSalt stored.
 /// </summary>
 public void SetSignatureAlgorithm(string value) { SetHashAlgorithm(value); }
 /// <summary>
 /// Goes through processor.v, the call the constructor makes with zip.
 /// </summary>
 public void SetCompressionMethod(string value) { SetArchiveFormat(value); }
 /// <summary>
 /// Runs processor.SetModeSignStart through Sign.
 /// </summary>
 public void Encrypt() { Sign(); }
 /// <summary>
 /// Runs processor.SetModeEncodeStart through Encode.
 /// </summary>
 public void DecryptAndVerify() { Encode(); }
 /// <summary>
 /// Calls processor.SetModeVerify with the usual exception translation.
 /// </summary>
 public void Verify() {
  try {
   processor.SetModeVerify();
  } catch (ConnectionException ve) {
   ConnectionException error = ve;
   throw new ResultCodeException(error);
  }
 }
/// <summary>
/// Each forwarder passes its arguments unchanged to the matching Log method of events.x and does
/// nothing when no owner is set; being virtual, a subclass can override any of them.
/// </summary>
public virtual void O(int code, string message) {
if (events.x != null) events.x.LogCodedMessage(code, message);}

public virtual void ui(string first, string second, string[] values) {
if (events.x != null) events.x.LogPassphraseInfo(first, second, values);}

/// <summary>
/// The cancel array is passed by reference, so whatever the owner writes into it is visible to the
/// caller of K.
/// </summary>
public virtual void K(long amount, int current, int total, bool[] cancel) {
if (events.x != null) events.x.LogProgress(amount, current, total, cancel);}

public virtual void QN(string first, string second) {
if (events.x != null) events.x.LogKeyAlgorithm(first, second);}

public virtual void uu(string first, string second, string third) {
if (events.x != null) events.x.LogSigningInfo(first, second, third);}

public virtual void Yg(string message) {
if (events.x != null) events.x.LogMessage(message);}

public virtual void Ql(string text, int status) {
if (events.x != null) events.x.LogKeyStatus(text, status);}
/// <summary>
/// Created in the constructor, set to null by Dispose, and dereferenced by every wrapper method.
/// </summary>
PgpProcessor processor;
/// <summary>
/// The holder object is never replaced after construction; only its x field changes, through the
/// constructor and SetOwner.
/// </summary>
DotStuffedFileReader.ReaderHolder events;
}}
