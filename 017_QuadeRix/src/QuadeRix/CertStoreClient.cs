/*
 * Wraps one CertificateStore, held in _rsscore.b, behind flat read, write and action methods, and
 * relays the store's callbacks to an optional IChunkedWriter listener. Some calls act on the store
 * itself: its data, store password, store type and named operations. Others act on the certificate
 * object that GetCertificate returns, and a third group edits the collection returned by
 * GetSigningCertificate. Most methods that change state or run an operation catch
 * ConnectionException and rethrow it wrapped in BusConnectException. The certificate-level writers
 * clone byte arrays before handing them on. Store events arrive through the explicit
 * CertificateSource members at the end and pass through overridable Forward methods to the
 * listener.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Net.Mail;
using System.Web;
using System.Text;
using System.Timers;
using System.Net.Sockets;


#pragma warning disable

namespace QuadeRix {
  /// <summary>
  /// Gives empty virtual bodies for the IChunkedWriter callbacks, so a listener subclass overrides
  /// only the events it cares about; CertStoreClient reaches these callbacks through its Forward
  /// methods.
  /// </summary>
  internal abstract class ListenerBase : IChunkedWriter  {

    virtual public void OnBlobRecord(byte[] data, string name, string text, string value, int start, int length) {}
    virtual public void OnBlobFlagRecord(byte[] data, string name, string text, string value, bool flag) {}
    virtual public void OnIdRecord(int id, string text) {}
    virtual public void OnNamedRecord(string name, int id, string text, int count) {}
    virtual public void OnTextRecord(string text) {}
  }

  /// <summary>
  /// CertificateSource is implemented explicitly, so the store's callback members stay off the
  /// class's public surface; the client owns the store and releases it in Dispose.
  /// </summary>
  internal class CertStoreClient : CertificateSource, System.IDisposable {

    /// <summary>
    /// Receiver for forwarded store events. It may be null, in which case each Forward method does
    /// nothing, and SetListener can replace it at any time.
    /// </summary>
    private IChunkedWriter _listener;
    /// <summary>
    /// Its b field holds the wrapped store and is dereferenced by nearly every member. It is null
    /// before the store is created and again after Dispose, and calls made while it is null throw
    /// NullReferenceException.
    /// </summary>
    private HashKeySetter.KeyStoreHolder _rsscore;

    /// <summary>
    /// Chains to the main constructor with no listener; one can be attached later with SetListener.
    /// </summary>
    public CertStoreClient() : this((IChunkedWriter)null) {}

    public CertStoreClient(IChunkedWriter listener) : base() {
      _rsscore = new HashKeySetter.KeyStoreHolder();

      _rsscore.b = null as CertificateStore;

      this._listener = listener;

      // The store receives this client as both constructor arguments. It is then given initial
      // data (the string "MY" encoded by EncodeDefault), a store password and store type 0, which
      // ReadRawKindName reports as "USER". A ConnectionException from any of these steps is caught
      // and not rethrown, so construction completes with whatever was set before the throw.
      try {
        _rsscore.b = new CertificateStore(this, this);
        _rsscore.b.SetData((EncodingHelper.EncodeDefault("MY")));
        _rsscore.b.SetStorePassword("");
        _rsscore.b.SetStoreType(0);
    
      } catch (ConnectionException ex) {
      }
    }

    
    /// <summary>
    /// Disposes the store and clears the field, so a second Dispose does nothing. Any other member
    /// called afterwards dereferences null.
    /// </summary>
    public void Dispose() {
      if (_rsscore.b != null) {
        _rsscore.b.Dispose();
        _rsscore.b = null;
      }
      
    }
    
    
    /// <summary>
    /// Takes effect for the next forwarded event. Passing null stops forwarding because each
    /// Forward method checks the field at call time.
    /// </summary>
    public void SetListener(IChunkedWriter listener) {
      this._listener = listener;
    }
    
    
    /// <summary>
    /// Each Add method builds a CertificateRecord from its arguments and passes it to the store's
    /// SetCertificate; only the constructor overload differs. A ConnectionException is rethrown as
    /// BusConnectException, the pattern the try blocks below follow.
    /// </summary>
    public void AddEmptyRecord() {
      try {
        _rsscore.b.SetCertificate(new CertificateRecord());
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    public void AddTextRecord(string text) {
      try {
        _rsscore.b.SetCertificate(new CertificateRecord(text));
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    /// <summary>
    /// The array is cloned, so later changes to the caller's array do not reach the record; null
    /// passes through as null.
    /// </summary>
    public void AddBlobRecord(byte[] data) {
      try {
        _rsscore.b.SetCertificate(new CertificateRecord((data != null ? (byte[]) data.Clone() : null)));
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    public void AddIdRecord(int kind, string first, string second, string third) {
      try {
        _rsscore.b.SetCertificate(new CertificateRecord(kind, first, second, third));
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    public void AddIdBlobRecord(int kind, string first, string second, byte[] data) {
      try {
        _rsscore.b.SetCertificate(new CertificateRecord(kind, first, second, (data != null ? (byte[]) data.Clone() : null)));
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    /// <summary>
    /// The argument order differs from AddIdBlobRecord: the array comes second and the two strings
    /// follow it, which selects a different CertificateRecord overload.
    /// </summary>
    public void AddBlobIdRecord(int kind, byte[] data, string first, string second) {
      try {
        _rsscore.b.SetCertificate(new CertificateRecord(kind, (data != null ? (byte[]) data.Clone() : null), first, second));
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    /// <summary>
    /// Both arrays are cloned independently, and either may be null.
    /// </summary>
    public void AddDoubleBlobRecord(int kind, byte[] data, string text, byte[] extra) {
      try {
        _rsscore.b.SetCertificate(new CertificateRecord(kind, (data != null ? (byte[]) data.Clone() : null), text, (extra != null ? (byte[]) extra.Clone() : null)));
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    
    /// <summary>
    /// The read methods query the object returned by GetCertificate on every call and have no try
    /// block, so any exception from the store reaches the caller unwrapped.
    /// </summary>
    public string ReadFirstText() {
      var value = _rsscore.b.GetCertificate().GetValidFromText();
      return (string) value;
    }

    public byte[] ReadFirstBlob() {
      var value = _rsscore.b.GetCertificate().GetExportData();
      return (byte[]) value;
    }

    /// <summary>
    /// WriteBlobValue, WriteBlobSlice and WriteTextValue all feed LoadFromData. The first passes a
    /// cloned array, the second the range chosen by SliceBytes, and the third the text encoded with
    /// EncodeDefault.
    /// </summary>
    public void WriteBlobValue(byte[] data) {
      try {
        _rsscore.b.GetCertificate().LoadFromData((data != null ? (byte[]) data.Clone() : null));
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    /// <summary>
    /// offset and length go to EncodingHelper.SliceBytes without any check in this method.
    /// </summary>
    public void WriteBlobSlice(byte[] data, int offset, int length) {
      try {
        _rsscore.b.GetCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    public void WriteTextValue(string text) {
      try {
        _rsscore.b.GetCertificate().LoadFromData(EncodingHelper.EncodeDefault(text));
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    
    public string ReadSecondText() {
      var value = _rsscore.b.GetCertificate().GetValidToText();
      return (string) value;
    }

    
    /// <summary>
    /// ReadTextAlt and WriteTextAlt are the read and write pair for the certificate's enhanced key
    /// usage text.
    /// </summary>
    public string ReadTextAlt() {
      var value = _rsscore.b.GetCertificate().GetEnhancedKeyUsage();
      return (string) value;
    }

    public void WriteTextAlt(string text) {
      try {
        _rsscore.b.GetCertificate().SetEnhancedKeyUsage(text);
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    
    public string ReadComparableText() {
      var value = _rsscore.b.GetCertificate().GetSshPublicKey();
      return (string) value;
    }

    
  /// <summary>
  /// Using "as" returns null instead of throwing when the value is not a string; the readers that
  /// use a direct cast would throw InvalidCastException instead.
  /// </summary>
  public string ReadObjectText() {
    var value = _rsscore.b.GetCertificate().GetSerialNumber();
    return (value as System.String);
    }

    public string ReadCloneableText() {
      var value = _rsscore.b.GetCertificate().GetTextData();
      return (string) value;
    }
    
    /// <summary>
    /// Returns the result of HasPrivateKey unchanged.
    /// </summary>
    public bool ReadFlag() {var value = _rsscore.b.GetCertificate().HasPrivateKey();return value;}
    
    public string ReadConvertibleText() {
      var value = _rsscore.b.GetCertificate().GetKeyContainer();
      return (string) value;
    }

    public string ReadComparableGenericText() {
      var value = _rsscore.b.GetCertificate().GetCharData();
      return (value as System.String);
    }
    
    public string ReadEquatableText() {
      var value = _rsscore.b.GetCertificate().GetKeyAlgorithmName();
      return (value as System.String);
    }
    
    /// <summary>
    /// Sets the certificate's key algorithm through SetKeyAlgorithm. Its read counterpart is
    /// ReadEquatableText, not ReadSecondText.
    /// </summary>
    public void WriteSecondText(string text) {
      try {
        _rsscore.b.GetCertificate().SetKeyAlgorithm(text);
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    public int ReadNumber() {
      var value = _rsscore.b.GetCertificate().GetVersion();
      return value;
    }

    
    public string ReadConvertibleKeyText() {
      var value = _rsscore.b.GetCertificate().GetFriendlyName();
      return (string) value;
    }

    public string ReadObjectKeyText() {
      var value = _rsscore.b.GetCertificate().GetSubjectSummary();
      return (string) value;
    }

    /// <summary>
    /// ReadKeyBlob, WriteKeyBlob, WriteKeyBlobSlice and WriteKeyText act on the certificate's store
    /// data. The Raw methods further down act on the store-level data instead.
    /// </summary>
    public byte[] ReadKeyBlob() {
      var value = _rsscore.b.GetCertificate().GetStoreBytes();
      return (byte[]) value;
    }

    public void WriteKeyBlob(byte[] data) {
      try {
        _rsscore.b.GetCertificate().SetStoreData((data != null ? (byte[]) data.Clone() : null));
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    public void WriteKeyBlobSlice(byte[] data, int offset, int length) {
      try {
        _rsscore.b.GetCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    public void WriteKeyText(string text) {
      try {
        _rsscore.b.GetCertificate().SetStoreData(EncodingHelper.EncodeDefault(text));
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    
    public string ReadCloneableKeyText() {
      var value = _rsscore.b.GetCertificate().GetDotNetLabelText();
      return (value as System.String);
    }

    /// <summary>
    /// Sets the certificate's store path.
    /// </summary>
    public void WriteStoreName(string path) {
      try {
        _rsscore.b.GetCertificate().SetStorePath(path);
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    /// <summary>
    /// This is the certificate-level store type. ReadRawKind reads the store's own type, which the
    /// constructor sets.
    /// </summary>
    public int ReadStoreKind() {
      var value = _rsscore.b.GetCertificate().GetStoreType();
      return value;
    }

    
    /// <summary>
    /// Maps the certificate's store type, 0 to 17, to its name, which is the table
    /// WriteStoreKindByName uses in reverse. For example, 3 yields "PFXBLOB". Any other number,
    /// such as 18, raises ConnectionException inside the try, and the catch below rethrows it as
    /// BusConnectException.
    /// </summary>
    public string ReadStoreKindName() {
      
      int kind = 0;

      try
  {  
      
      kind = ReadStoreKind();
      switch (kind) {
        case 0 : 
          return "USER";
        
        case 1 : 
          return "MACHINE";
        
        case 2 : 
          return "PFXFILE";
        
        case 3 : 
          return "PFXBLOB";
        
        case 4 : 
          return "JKSFILE";
        
        case 5 : 
          return "JKSBLOB";
        
        case 6 : 
          return "PEMKEY_FILE";
        
        case 7 : 
          return "PEMKEY_BLOB";
        
        case 8 : 
          return "PUBLIC_KEY_FILE";
        
        case 9 : 
          return "PUBLIC_KEY_BLOB";
        
        case 10 : 
          return "SSHPUBLIC_KEY_BLOB";
        
        case 11 : 
          return "P7BFILE";
        
        case 12 : 
          return "P7BBLOB";
        
        case 13 : 
          return "SSHPUBLIC_KEY_FILE";
        
        case 14 : 
          return "PPKFILE";
        
        case 15 : 
          return "PPKBLOB";
        
        case 16 : 
          return "XMLFILE";
        
        case 17 : 
          return "XMLBLOB";
        
        default:
          throw new ConnectionException("The Enum value '" + kind + "' is invalid.");
      }}
      catch (ConnectionException e) {
        throw new BusConnectException(e);
      }

    }
    /// <summary>
    /// The number is passed on without a range check in this method, so ReadStoreKindName is where
    /// an unknown value is rejected.
    /// </summary>
    public void WriteStoreKind(int kind) {
      try {
        _rsscore.b.GetCertificate().SetStoreType(kind);
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    /// <summary>
    /// Parses a store-type name into its number and stores it through WriteStoreKind. Surrounding
    /// whitespace is trimmed, but matching is case-sensitive because the dictionary uses the
    /// default string comparer: " PFXFILE " sets 2, while "pfxfile" is rejected. The error message
    /// quotes the untrimmed input.
    /// </summary>
    public void WriteStoreKindByName(string kind) {
      
      try {
        // A null input becomes a ConnectionException, so it is reported through the same wrapping
        // path as an unknown name.
        if (kind == null) {
          throw new ConnectionException("The Enum string value can't be null.");
        }
        
        string trimmed = kind.Trim();
        if (trimmed != null) {
      // The name table is built on first use and kept in LookupTables.LookupTable193, so it is
      // reused while that member is non-null. Its entries must stay in step with the switch in
      // ReadStoreKindName.
      if (LookupTables.LookupTable193 == null) {

        System.Collections.Generic.Dictionary<System.String, System.Int32> map = new System.Collections.Generic.Dictionary<System.String, System.Int32>(8);
        {
          map.Add("USER", 0);
          map.Add("MACHINE", 1);
          map.Add("PFXFILE", 2);
          map.Add("PFXBLOB", 3);
          map.Add("JKSFILE", 4);
          map.Add("JKSBLOB", 5);
          map.Add("PEMKEY_FILE", 6);
          map.Add("PEMKEY_BLOB", 7);
          map.Add("PUBLIC_KEY_FILE", 8);
          map.Add("PUBLIC_KEY_BLOB", 9);
          map.Add("SSHPUBLIC_KEY_BLOB", 10);
          map.Add("P7BFILE", 11);
          map.Add("P7BBLOB", 12);
          map.Add("SSHPUBLIC_KEY_FILE", 13);
          map.Add("PPKFILE", 14);
          map.Add("PPKBLOB", 15);
          map.Add("XMLFILE", 16);
          map.Add("XMLBLOB", 17);
        }
        LookupTables.LookupTable193 = map;
      }
      int index;
      // Every value added above lies in 0 to 17 and has its own case below. The default case
      // throws for any other value found in the table.
      if (LookupTables.LookupTable193.TryGetValue(trimmed, out index)) {
        switch (index) {
        case 0 : 
          WriteStoreKind(0);
          break;
        
        case 1 : 
          WriteStoreKind(1);
          break;
        
        case 2 : 
          WriteStoreKind(2);
          break;
        
        case 3 : 
          WriteStoreKind(3);
          break;
        
        case 4 : 
          WriteStoreKind(4);
          break;
        
        case 5 : 
          WriteStoreKind(5);
          break;
        
        case 6 : 
          WriteStoreKind(6);
          break;
        
        case 7 : 
          WriteStoreKind(7);
          break;
        
        case 8 : 
          WriteStoreKind(8);
          break;
        
        case 9 : 
          WriteStoreKind(9);
          break;
        
        case 10 : 
          WriteStoreKind(10);
          break;
        
        case 11 : 
          WriteStoreKind(11);
          break;
        
        case 12 : 
          WriteStoreKind(12);
          break;
        
        case 13 : 
          WriteStoreKind(13);
          break;
        
        case 14 : 
          WriteStoreKind(14);
          break;
        
        case 15 : 
          WriteStoreKind(15);
          break;
        
        case 16 : 
          WriteStoreKind(16);
          break;
        
        case 17 : 
          WriteStoreKind(17);
          break;
        
        default:
          throw new ConnectionException("The Enum string value '" + kind + "' is invalid.");
      }
      } else {
        throw new ConnectionException("The Enum string value '" + kind + "' is invalid.");
      }
      }
        else {
          throw new ConnectionException("The Enum string value '" + kind + "' is invalid.");
        }

      }
      catch (ConnectionException e) {
        throw new BusConnectException(e);
      }
    }
    
    
    public string ReadEquatableKeyText() {
      var value = _rsscore.b.GetCertificate().GetSubjectName();
      return (value as System.String);
    }

    /// <summary>
    /// Loads the certificate by subject through LoadBySubject, passing the text unchanged.
    /// </summary>
    public void WriteKeyValue(string subject) {
      try {
        _rsscore.b.GetCertificate().LoadBySubject(subject);
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    
    public string ReadEnumerableText() {
      var value = _rsscore.b.GetCertificate().GetSubjectAltNameText();
      return (string) value;
    }

    
    public string ReadComparableKeyText() {
      var value = _rsscore.b.GetCertificate().GetThumbprintText();
      return (string) value;
    }

    public string ReadComparableTextB() {
      var value = _rsscore.b.GetCertificate().GetIssuerText();
      return (value as System.String);
    }


public string ReadEquatableTextB() {
      var value = _rsscore.b.GetCertificate().GetKeyUsageText();
      return (string) value;
    }
    

    /// <summary>
    /// Sets the certificate's key usage text. ReadLocationNumber and WriteLocationNumber handle the
    /// numeric key usage flags instead.
    /// </summary>
    public void WriteLocation(string text) {
      try {
        _rsscore.b.GetCertificate().SetKeyUsageText(text);
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    public int ReadLocationNumber() {
      var value = _rsscore.b.GetCertificate().GetKeyUsageFlags();
      return value;
    }

    public void WriteLocationNumber(int flags) {
      try {
        _rsscore.b.GetCertificate().SetKeyUsageFlags(flags);
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    
    public string ReadConvertibleLocation() {
      var value = _rsscore.b.GetCertificate().GetPrivateKeyName();
      return (value as System.String);
    }

    /// <summary>
    /// The entry methods work on the collection returned by GetSigningCertificate, whose items are
    /// BinaryPayload objects. These methods have no try block, so their exceptions are not turned
    /// into BusConnectException.
    /// </summary>
    public void RemoveEntryAt(int index) {
      _rsscore.b.GetSigningCertificate().RemoveAt(index);
    }

    public void ClearEntries() {
      _rsscore.b.GetSigningCertificate().Clear();
    }

    /// <summary>
    /// The data is cloned before it is stored in the new BinaryPayload, and null stays null.
    /// </summary>
    public void AddEntry(string name, byte[] data, bool flag) {
      _rsscore.b.GetSigningCertificate().Add(new BinaryPayload(name, (data != null ? (byte[]) data.Clone() : null), flag));
    }

    public int CountEntries() {
      var count = _rsscore.b.GetSigningCertificate().Count;
      return count;
    }

    
    /// <summary>
    /// Each indexed read casts the item to BinaryPayload. ReadEntryFlag reads the payload's boolean
    /// through GetLookupText.
    /// </summary>
    public bool ReadEntryFlag(int index) {
      var value = ((BinaryPayload) _rsscore.b.GetSigningCertificate()[index]).GetLookupText();
      return value;
    }

    public string ReadEntryText(int index) {
      var value = ((BinaryPayload) _rsscore.b.GetSigningCertificate()[index]).GetName();
      return (string) value;
    }

    public byte[] ReadEntryBlob(int index) {
      var value = ((BinaryPayload) _rsscore.b.GetSigningCertificate()[index]).GetData();
      return (byte[]) value;
    }

    
    /// <summary>
    /// Decodes the entry's data bytes to text with CodecHelper.GetString. The second argument is
    /// the result of GetSigningCertificate called on the store cast to SessionBase, and that cast
    /// throws InvalidCastException if the store is not a SessionBase. Only ConnectionException is
    /// wrapped.
    /// </summary>
    public string ReadEntryDisplayText(int index) {
      
      try {
        var value = CodecHelper.GetString(((BinaryPayload) _rsscore.b.GetSigningCertificate()[index]).GetData(), ((SessionBase)_rsscore.b).GetSigningCertificate());
        return (string) value;}
      catch (ConnectionException e) {
        throw new BusConnectException(e);
      }
    }

    /// <summary>
    /// The Raw methods act on the store object itself through the same setters the constructor
    /// uses, not on the certificate from GetCertificate.
    /// </summary>
    public byte[] ReadRawBlob() {
      var value = _rsscore.b.GetData();
      return value as System.Byte[];
    }

    /// <summary>
    /// The caller's array is passed as is, without the Clone that the certificate-level writers
    /// apply.
    /// </summary>
    public void WriteRawBlob(byte[] data) {
      try {
        _rsscore.b.SetData(data);
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    public void WriteRawBlobSlice(byte[] data, int offset, int length) {
      try {
        _rsscore.b.SetData(EncodingHelper.SliceBytes(data, offset, length));
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    public void WriteRawText(string text) {
      try {
        _rsscore.b.SetData(EncodingHelper.EncodeDefault(text));
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    
    /// <summary>
    /// ReadRawText returns the store password, and WriteRawName sets it.
    /// </summary>
    public string ReadRawText() {
      var value = _rsscore.b.GetStorePassword();
      return (string) value;
    }

    public void WriteRawName(string password) {
      try {
        _rsscore.b.SetStorePassword(password);
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    public int ReadRawKind() {
      var value = _rsscore.b.GetStoreType();
      return value;
    }

    
    /// <summary>
    /// Uses the same 0 to 17 name table as ReadStoreKindName, applied to the store's own type. A
    /// freshly built client therefore reports "USER" until the type is changed.
    /// </summary>
    public string ReadRawKindName() {
      
      int kind = 0;

      try
  {  
      
      kind = ReadRawKind();
      switch (kind) {
        case 0 : 
          return "USER";
        
        case 1 : 
          return "MACHINE";
        
        case 2 : 
          return "PFXFILE";
        
        case 3 : 
          return "PFXBLOB";
        
        case 4 : 
          return "JKSFILE";
        
        case 5 : 
          return "JKSBLOB";
        
        case 6 : 
          return "PEMKEY_FILE";
        
        case 7 : 
          return "PEMKEY_BLOB";
        
        case 8 : 
          return "PUBLIC_KEY_FILE";
        
        case 9 : 
          return "PUBLIC_KEY_BLOB";
        
        case 10 : 
          return "SSHPUBLIC_KEY_BLOB";
        
        case 11 : 
          return "P7BFILE";
        
        case 12 : 
          return "P7BBLOB";
        
        case 13 : 
          return "SSHPUBLIC_KEY_FILE";
        
        case 14 : 
          return "PPKFILE";
        
        case 15 : 
          return "PPKBLOB";
        
        case 16 : 
          return "XMLFILE";
        
        case 17 : 
          return "XMLBLOB";
        
        default:
          throw new ConnectionException("The Enum value '" + kind + "' is invalid.");
      }}
      catch (ConnectionException e) {
        throw new BusConnectException(e);
      }

    }
    public void WriteRawKind(int kind) {
      try {
        _rsscore.b.SetStoreType(kind);
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    /// <summary>
    /// Uses the same trimmed, case-sensitive parsing as WriteStoreKindByName but has its own cached
    /// table, LookupTable194, and writes through WriteRawKind. Both tables must list the same names
    /// and numbers.
    /// </summary>
    public void WriteRawKindByName(string kind) {
      
      try {
        if (kind == null) {
          throw new ConnectionException("The Enum string value can't be null.");
        }
        string trimmed;
        if ((kind.Trim()) is string) {
          trimmed = kind.Trim();
      if (LookupTables.LookupTable194 == null) {
      	
      	System.Collections.Generic.Dictionary<System.String, System.Int32> map = new System.Collections.Generic.Dictionary<System.String, System.Int32>(8);
      	{
      		map.Add("USER",0);
      		map.Add("MACHINE",1);
      		map.Add("PFXFILE",2);
      		map.Add("PFXBLOB",3);
      		map.Add("JKSFILE",4);
      		map.Add("JKSBLOB",5);
      		map.Add("PEMKEY_FILE",6);
      		map.Add("PEMKEY_BLOB",7);
      		map.Add("PUBLIC_KEY_FILE",8);
      		map.Add("PUBLIC_KEY_BLOB",9);
      		map.Add("SSHPUBLIC_KEY_BLOB",10);
      		map.Add("P7BFILE",11);
      		map.Add("P7BBLOB",12);
      		map.Add("SSHPUBLIC_KEY_FILE",13);
      		map.Add("PPKFILE",14);
      		map.Add("PPKBLOB",15);
      		map.Add("XMLFILE",16);
      		map.Add("XMLBLOB",17);
      	}
      	LookupTables.LookupTable194 = map;
      }
      int index;
      if (LookupTables.LookupTable194.TryGetValue(trimmed, out index)) { 
      	switch (index) {
	          case 0 : 
	            WriteRawKind(0);
	            break;
	          
	          case 1 : 
	            WriteRawKind(1);
	            break;
	          
	          case 2 : 
	            WriteRawKind(2);
	            break;
	          
	          case 3 : 
	            WriteRawKind(3);
	            break;
	          
	          case 4 : 
	            WriteRawKind(4);
	            break;
	          
	          case 5 : 
	            WriteRawKind(5);
	            break;
	          
	          case 6 : 
	            WriteRawKind(6);
	            break;
	          
	          case 7 : 
	            WriteRawKind(7);
	            break;
	          
	          case 8 : 
	            WriteRawKind(8);
	            break;
	          
	          case 9 : 
	            WriteRawKind(9);
	            break;
	          
	          case 10 : 
	            WriteRawKind(10);
	            break;
	          
	          case 11 : 
	            WriteRawKind(11);
	            break;
	          
	          case 12 : 
	            WriteRawKind(12);
	            break;
	          
	          case 13 : 
	            WriteRawKind(13);
	            break;
	          
	          case 14 : 
	            WriteRawKind(14);
	            break;
	          
	          case 15 : 
	            WriteRawKind(15);
	            break;
	          
	          case 16 : 
	            WriteRawKind(16);
	            break;
	          
	          case 17 : 
	            WriteRawKind(17);
	            break;
	          
	          default:
	            throw new ConnectionException("The Enum string value '" + kind + "' is invalid.");
	      }
	      } else {
	        throw new ConnectionException("The Enum string value '" + kind + "' is invalid.");
	      }
	      }
        else {
          throw new ConnectionException("The Enum string value '" + kind + "' is invalid.");
        }

      }
      catch (ConnectionException e) {
        throw new BusConnectException(e);
      }
    }
    
    
    public string ReadNamedText(string name) {
      
      try {
        // Reads the store's configuration value by name and returns it as a string, or null if
        // it is not a string.
        var result = _rsscore.b.GetConfigValue(name);
        return (result as System.String);}
      catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    /// <summary>
    /// Each method from here through ReadBlobText passes its arguments unchanged to the single
    /// store operation in its body and wraps ConnectionException. The called operation, not the
    /// wrapper's name, decides the effect; OpenStore, for instance, runs DeleteKeyContainer.
    /// </summary>
    public void WriteNamedNumber(string name, int value) {
      try {
        _rsscore.b.CreateCertificate(name, value);
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    public void DeleteEntry(string name) {
      try {
        _rsscore.b.CreateKeyContainer(name);
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    public void ResetStore() {
      try {
        _rsscore.b.ClearCertificate();
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    public void OpenStore(string name) {
      try {
        _rsscore.b.DeleteKeyContainer(name);
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    public void WriteTwoTexts(string first, string second) {
      try {
        _rsscore.b.RenameCertificate(first, second);
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    /// <summary>
    /// Returns the result of CreateCertificateRequest, or null when that result is not a string.
    /// </summary>
    public string ReadPairText(string first, string second) {
      
      try {
        var result = _rsscore.b.CreateCertificateRequest(first, second);
        return (result as System.String);}
      catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    public void WriteTripleText(string first, string second, string third) {
      try {
        _rsscore.b.ImportCertificateData(first, second, third);
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    public void WriteBlobWithName(byte[] data, string name) {
      try {
        _rsscore.b.ImportCertificateBytes(data, name);
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    public void WriteNamedCount(string name, int count) {
      try {
        _rsscore.b.CreateCertificateFromStore(name, count);
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    /// <summary>
    /// The direct cast makes a non-string result throw InvalidCastException. That exception is not
    /// caught, because only ConnectionException is handled here.
    /// </summary>
    public string ReadPrimaryText() {
      
      try {
        var result = _rsscore.b.EnumerateCurrentUserStores();
        return (string) result;}
      catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    public string ReadSecondaryText() {
      
      try {
        var result = _rsscore.b.GetProviderParams();
        return (result as System.String);}
      catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    public string ReadTertiaryText() {
      
      try {
        var result = _rsscore.b.EnumerateLocalMachineStores();
        return (result as System.String);}
      catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    public string ReadQuaternaryText() {
      
      try {
        var result = _rsscore.b.GetStoreListing();
        return (result as System.String);}
      catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    public void DeleteNamed(string name) {
      try {
        _rsscore.b.LoadCertificate(name);
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    /// <summary>
    /// Calls Reset on the store but keeps the object, so the client stays usable; Dispose, by
    /// contrast, releases the store and clears the field.
    /// </summary>
    public void ReleaseHandle() {
      try {
        _rsscore.b.Reset();
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    public void RemoveEntryByName(string name) {
      try {
        _rsscore.b.ExportCertificate(name);
      } catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    public string ReadFinalText() {
      
      try {
        var result = _rsscore.b.GetCertificateChainStatus();
        return (string) result;}
      catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }

    /// <summary>
    /// The data array is passed without cloning, and length is widened to long to match
    /// ExportEncrypted.
    /// </summary>
    public string ReadBlobText(byte[] data, int length) {
      
      try {
        var result = _rsscore.b.ExportEncrypted(data, (long)length);
        return (string) result;}
      catch (ConnectionException e) {
        throw new BusConnectException((ConnectionException) e);
      }
    }
    /// <summary>
    /// The Forward methods are virtual, so a subclass can intercept events before the listener sees
    /// them. Each method calls the listener only when it is non-null and otherwise drops the event.
    /// </summary>
    public virtual void ForwardBlobRecord(byte[] data, string name, string text, string value, int start, int length) {if(_listener != null) {_listener.OnBlobRecord(data, name, text, value, start, length);}}
    public virtual void ForwardBlobFlagRecord(byte[] data, string name, string text, string value, bool flag) {if(_listener != null) {_listener.OnBlobFlagRecord(data, name, text, value, flag);}}
    public virtual void ForwardIdRecord(int id, string text) {if(_listener != null) {_listener.OnIdRecord(id, text);}}
    public virtual void ForwardNamedRecord(string name, int id, string text, int count) {if(_listener != null) {_listener.OnNamedRecord(name, id, text, count);}}
    public virtual void ForwardTextRecord(string text) {if(_listener != null) {_listener.OnTextRecord(text);}}
    /// <summary>
    /// The store reports events through these explicit members, and each one forwards its arguments
    /// by position. For example, i's errorStatus and infoStatus reach the listener as start and
    /// length.
    /// </summary>
    void CertificateSource.i(byte[] data, string subject, string issuer, string friendlyName, int errorStatus, int infoStatus) { ForwardBlobRecord(data, subject, issuer, friendlyName, errorStatus, infoStatus); }
    void CertificateSource.d(byte[] data, string subject, string issuer, string friendlyName, bool hasPrivateKey) { ForwardBlobFlagRecord(data, subject, issuer, friendlyName, hasPrivateKey); }
    /// <summary>
    /// keySpec and keyLength arrive at the listener as the id and count parameters of
    /// OnNamedRecord.
    /// </summary>
    void CertificateSource.u(string containerName, int keySpec, string algorithm, int keyLength) { ForwardNamedRecord(containerName, keySpec, algorithm, keyLength); }
    void CertificateSource.Q(int code, string message) { ForwardIdRecord(code, message); }
    void CertificateSource.x(string line) { ForwardTextRecord(line); }
  }

}
