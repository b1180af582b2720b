/*
 * Exposes one ProfileManager through flat read and write methods covering its general settings,
 * three certificate slots (reached through the encryption, signing and SSL certificate accessors),
 * store-type names, and partner and setting operations. Every call goes through the shared state
 * object: Source holds the manager and Target holds the optional sink that the Notify methods
 * relay to. Setters and operations catch ConnectionException and rethrow it wrapped in
 * MelmeTroErrorException, while plain getters call straight through. Three name methods turn
 * store-type codes 0 to 17 into fixed names, and three parsers turn names back into codes using
 * lazily built static lookup tables. After Dispose, Source is null, so members that reach the
 * manager then dereference null.
 */
namespace QuadeRix {
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Wrapper over one ProfileManager: every setter forwards to it and turns a ConnectionException
  /// into MelmeTroErrorException, while the getters let errors from the manager pass through
  /// unwrapped. The class also acts as the manager's listener and relays its events to an optional
  /// IRouteTableSink.
  /// </summary>
  internal class SecureStoreClient : IPartnerListener, IDisposable {
    /// <summary>
    /// Shared by every member: Source is the ProfileManager all calls forward to, and Target is the
    /// sink the Notify methods relay to. Target is null when no sink was given. Source is null
    /// after Dispose or after the manager's own constructor failed.
    /// </summary>
    private SecretKeyPacket.SecretKeyState state;
    /// <summary>
    /// The cast makes the null argument bind to the IRouteTableSink overload, giving a client whose
    /// Notify methods do nothing until SetEventSink supplies a sink.
    /// </summary>
    public SecureStoreClient() : this((IRouteTableSink)null) {
    }
    public SecureStoreClient(IRouteTableSink sink) {
      // Each client creates its own state object, so two clients never share a manager or a sink
      // through it.
      state = new SecretKeyPacket.SecretKeyState();
      state.Source = null;
      state.Target = null;
      // Target is set before the manager exists, so any Notify callback the manager raises during
      // the setup calls below already reaches the sink.
      state.Target = sink;
      // A ConnectionException from the manager's constructor or from any setup call is swallowed,
      // so construction always completes. If the constructor failed, Source stays at the null set
      // above. If a setup call failed, the calls after it are skipped and those settings keep
      // whatever the manager already had.
      try {
        // The client itself is handed over as both constructor arguments, so the manager holds a
        // reference back to this object, which implements IPartnerListener.
        state.Source = new ProfileManager(this, this);
        // The setup pushes a fixed baseline through the same manager members the public setters
        // use: empty strings for the text values, false for compress, encrypt, sign, MDN request
        // and both require flags, and true for MDN signed and MDN synchronous.
        state.Source.SetAsyncMdnUrl("");
        state.Source.k(true);
        state.Source.ParseIntValue2("");
        state.Source.SetEmail("");
        state.Source.SetOptionCompress(false);
        state.Source.SetOptionEncrypt(false);
        state.Source.SetOptionSign(false);
        state.Source.SetOrganization("");
        state.Source.SetRequestMdn(false);
        state.Source.SetRequestMdnSigned(true);
        state.Source.SetRequestMdnSynchronous(true);
        state.Source.SetRequireEncrypt(false);
        state.Source.SetRequireSign(false);
        state.Source.SetUrl("");
      } catch (ConnectionException) {}
    }
    /// <summary>
    /// Disposes the manager and clears Source, so a second Dispose call is a no-op.
    /// </summary>
    public void Dispose() {
      if (state.Source != null) {
        state.Source.Dispose();
        state.Source = null;
      }
    }
    /// <summary>
    /// Replaces or clears the sink at any time. The Notify methods read Target on each call, so the
    /// change applies from the next event on, and passing null stops the relaying.
    /// </summary>
    public void SetEventSink(IRouteTableSink sink) {
      state.Target = sink;
    }
    /// <summary>
    /// Getters are not wrapped, so an error from the manager reaches the caller as its raw type,
    /// not MelmeTroErrorException.
    /// </summary>
    public string ReadText() {
      // Reads GetAsyncMdnUrl, the same manager value that SetPassword writes, so the two form a
      // pair despite their different names.
      return state.Source.GetAsyncMdnUrl();
    }
    public void SetPassword(string value) {
      try {
        // Writes the value that ReadText reads back; the constructor starts it as an empty string.
        state.Source.SetAsyncMdnUrl(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Reads GetCreateDirectories. No method in this class writes it, and SetActive writes a
    /// different manager member.
    /// </summary>
    public bool IsReady() {
      return state.Source.GetCreateDirectories();
    }
    public void SetActive(bool value) {
      try {
        // Forwards to the manager member k, which the constructor first calls with true.
        state.Source.k(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// This getter and the seven after it read manager values that this class exposes read-only:
    /// the data, deleted, incoming, logs, outgoing and pending directories, the pending info file
    /// and the sent directory.
    /// </summary>
    public string ReadAlias() {
      return state.Source.GetDataDir();
    }
    public void SetLabel(string value) {
      try {
        // The string goes to ParseIntValue2 unchanged; the constructor seeds this value with an
        // empty string.
        state.Source.ParseIntValue2(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public string ReadCode() {
      return state.Source.GetDeletedDir();
    }
    public string ReadVersion() {
      return state.Source.GetIncomingDir();
    }
    public string ReadName() {
      return state.Source.GetLogsDir();
    }
    public string ReadDescription() {
      return state.Source.GetOutgoingDir();
    }
    public string ReadPath() {
      return state.Source.GetPendingDir();
    }
    public string ReadUri() {
      return state.Source.GetPendingInfoFile();
    }
    public string ReadHost() {
      return state.Source.GetSentDir();
    }
    /// <summary>
    /// ReadTag and SetTitle both go through the manager's email value, which the constructor starts
    /// as an empty string.
    /// </summary>
    public string ReadTag() {
      return state.Source.GetEmail();
    }
    public void SetTitle(string value) {
      try {
        state.Source.SetEmail(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Replaces the encryption certificate with a CertificateRecord built by its no-argument
    /// constructor. The Secret getters and writers below then act on whatever GetEncryptionCert
    /// returns.
    /// </summary>
    public void AddEmptyEntry() {
      try {
        state.Source.SetEncryptionCert(new CertificateRecord());
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Builds the replacement record from one string, passed straight to the CertificateRecord
    /// constructor.
    /// </summary>
    public void AddEntryByName(string value) {
      try {
        state.Source.SetEncryptionCert(new CertificateRecord(value));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// A non-null array goes through SinkBase.CloneObject and is cast back to byte[] before it
    /// reaches the record. A null array skips that call and reaches the constructor as null.
    /// </summary>
    public void AddEntryBytes(byte[] data) {
      try {
        state.Source.SetEncryptionCert(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 3, '\u000E') : null));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Four-value overload. storeType uses the same numbering that ReadStoreLocationName
    /// translates, 0 to 17, but no range check happens here, so the record or the manager decides
    /// what an out-of-range code does.
    /// </summary>
    public void AddEntryFull(int storeType, string store, string password, string subject) {
      try {
        state.Source.SetEncryptionCert(new CertificateRecord(storeType, store, password, subject));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Same as AddEntryFull, except that the last argument is a byte array, which goes through
    /// CloneObject when it is non-null.
    /// </summary>
    public void AddEntryFullBytes(int storeType, string store, string password, byte[] subject) {
      try {
        state.Source.SetEncryptionCert(new CertificateRecord(storeType, store, password, subject != null ? (byte[])SinkBase.CloneObject<Array>(subject, 307, '\u013E') : null));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Here the store argument is the byte array, and only it goes through CloneObject; the
    /// password and subject strings pass unchanged.
    /// </summary>
    public void AddEntryKeyBytes(int storeType, byte[] store, string password, string subject) {
      try {
        state.Source.SetEncryptionCert(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 109, '`') : null, password, subject));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Each array goes through CloneObject on its own and only when non-null, so either one may be
    /// null while the other is supplied.
    /// </summary>
    public void AddEntryBothBytes(int storeType, byte[] store, string password, byte[] subject) {
      try {
        state.Source.SetEncryptionCert(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 575, '\u0232') : null, password, subject != null ? (byte[])SinkBase.CloneObject<Array>(subject, 772, '\u0309') : null));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Each getter on the encryption certificate fetches it from the manager anew, so after an Add
    /// method it reads whatever record the manager then returns.
    /// </summary>
    public string ReadSecretText() {
      return state.Source.GetEncryptionCert().GetValidFromText();
    }
    /// <summary>
    /// Returns the array from GetExportData as received; unlike incoming arrays, it is not passed
    /// through CloneObject here.
    /// </summary>
    public byte[] ReadSecretBytes() {
      return state.Source.GetEncryptionCert().GetExportData();
    }
    /// <summary>
    /// Loads bytes into the existing encryption certificate instead of installing a new record, as
    /// the AddEntry methods do.
    /// </summary>
    public void WriteSecretBytes(byte[] data) {
      try {
        state.Source.GetEncryptionCert().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 556, '\u0221') : null);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// data, offset and length go to EncodingHelper.SliceBytes without checks here, and its result
    /// is what LoadFromData receives. A ConnectionException from either call is wrapped.
    /// </summary>
    public void WriteSecretSegment(byte[] data, int offset, int length) {
      try {
        state.Source.GetEncryptionCert().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// EncodingHelper.EncodeDefault turns the string into bytes, which are then loaded as in
    /// WriteSecretBytes but without the CloneObject step.
    /// </summary>
    public void WriteSecretText(string value) {
      try {
        state.Source.GetEncryptionCert().LoadFromData(EncodingHelper.EncodeDefault(value));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// The valid-to text of the encryption certificate has no setter in this class.
    /// </summary>
    public string ReadSecretAlias() {
      return state.Source.GetEncryptionCert().GetValidToText();
    }
    public string ReadSecretDetail() {
      return state.Source.GetEncryptionCert().GetEnhancedKeyUsage();
    }
    /// <summary>
    /// Writes the enhanced key usage that ReadSecretDetail reads.
    /// </summary>
    public void SetSecretCode(string value) {
      try {
        state.Source.GetEncryptionCert().SetEnhancedKeyUsage(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public string ReadSecretSubject() {
      return state.Source.GetEncryptionCert().GetSshPublicKey();
    }
    public string ReadSecretIssuer() {
      return state.Source.GetEncryptionCert().GetSerialNumber();
    }
    public string ReadSecretSerial() {
      return state.Source.GetEncryptionCert().GetTextData();
    }
    public bool IsSecretExportable() {
      return state.Source.GetEncryptionCert().HasPrivateKey();
    }
    public string ReadSecretFormat() {
      return state.Source.GetEncryptionCert().GetKeyContainer();
    }
    public string ReadSecretAlgorithm() {
      return state.Source.GetEncryptionCert().GetCharData();
    }
    public string ReadSecretHash() {
      return state.Source.GetEncryptionCert().GetKeyAlgorithmName();
    }
    /// <summary>
    /// Writes through SetKeyAlgorithm, while the matching getter, ReadSecretHash, reads
    /// GetKeyAlgorithmName.
    /// </summary>
    public void SetSecretOwner(string value) {
      try {
        state.Source.GetEncryptionCert().SetKeyAlgorithm(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Returns GetVersion as an int; no method here writes it.
    /// </summary>
    public int ReadSecretLength() {
      return state.Source.GetEncryptionCert().GetVersion();
    }
    public string ReadSecretKeyName() {
      return state.Source.GetEncryptionCert().GetFriendlyName();
    }
    public string ReadSecretSignature() {
      return state.Source.GetEncryptionCert().GetSubjectSummary();
    }
    /// <summary>
    /// Reads GetStoreBytes. The three writers below use SetStoreData, a different member from the
    /// LoadFromData used by the WriteSecretBytes group.
    /// </summary>
    public byte[] ReadSecretRaw() {
      return state.Source.GetEncryptionCert().GetStoreBytes();
    }
    /// <summary>
    /// Unlike WriteSecretBytes, the bytes go to SetStoreData instead of LoadFromData; non-null
    /// input goes through CloneObject in the same way.
    /// </summary>
    public void WriteSecretBlock(byte[] data) {
      try {
        state.Source.GetEncryptionCert().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 483, '\u01EE') : null);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public void WriteSecretSpan(byte[] data, int offset, int length) {
      try {
        state.Source.GetEncryptionCert().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// EncodeDefault turns the string into bytes before SetStoreData receives them.
    /// </summary>
    public void WriteSecretLabel(string value) {
      try {
        state.Source.GetEncryptionCert().SetStoreData(EncodingHelper.EncodeDefault(value));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public string ReadSecretKind() {
      return state.Source.GetEncryptionCert().GetDotNetLabelText();
    }
    public void SetSecretScope(string value) {
      try {
        state.Source.GetEncryptionCert().SetStorePath(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Returns the raw integer code; ReadStoreLocationName turns the same value into its name.
    /// </summary>
    public int ReadStoreLocation() {
      return state.Source.GetEncryptionCert().GetStoreType();
    }
    /// <summary>
    /// Maps the encryption certificate's store type code to its name. Codes outside 0 to 17 throw a
    /// ConnectionException inside the try, so the caller receives it as MelmeTroErrorException.
    /// </summary>
    public string ReadStoreLocationName() {
      int storeType;
      try {
        storeType = ReadStoreLocation();
        // For example, a stored code of 3 returns "PFXBLOB" and 13 returns "SSHPUBLIC_KEY_FILE".
        // The order is not alphabetical, so this numbering must stay in step with the name table
        // in SetStoreLocationByName.
        switch (storeType) {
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
          throw new ConnectionException("The Enum value '" + storeType + "' is invalid.");
        }
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Passes the code straight to SetStoreType with no range check here; SetStoreLocationByName
    /// only calls it with 0 to 17.
    /// </summary>
    public void SetStoreLocation(int storeType) {
      try {
        state.Source.GetEncryptionCert().SetStoreType(storeType);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public void SetStoreLocationByName(string value) {
      try {
        // A null name is rejected before trimming. The ConnectionException is turned into
        // MelmeTroErrorException by the catch below, like every other ConnectionException in this
        // method.
        if (value == null) {
          throw new ConnectionException("The Enum string value can't be null.");
        }
        // The trimmed text, not the original value, is the lookup key, while the error message
        // below quotes the original value.
        string trimmed = EnumParser.TrimText<string>(value, 384, 393);
        // A null result from TrimText skips the lookup and falls through to the invalid-value
        // throw.
        if (trimmed != null) {
          // The table is built on first use and stored in the static LookupTables.LookupTable113,
          // so later calls on any instance reuse it. The signing and SSL parsers keep separate
          // tables, though all three hold the same 18 pairs.
          if (LookupTables.LookupTable113 == null) {
            // The default string comparer is ordinal and case-sensitive, so a lowercase name
            // matches only if TrimText changes its case.
            Dictionary<string, int> table = new Dictionary<string, int>(18);
            table.Add("USER", 0);
            table.Add("MACHINE", 1);
            table.Add("PFXFILE", 2);
            table.Add("PFXBLOB", 3);
            table.Add("JKSFILE", 4);
            table.Add("JKSBLOB", 5);
            table.Add("PEMKEY_FILE", 6);
            table.Add("PEMKEY_BLOB", 7);
            table.Add("PUBLIC_KEY_FILE", 8);
            table.Add("PUBLIC_KEY_BLOB", 9);
            table.Add("SSHPUBLIC_KEY_BLOB", 10);
            table.Add("P7BFILE", 11);
            table.Add("P7BBLOB", 12);
            table.Add("SSHPUBLIC_KEY_FILE", 13);
            table.Add("PPKFILE", 14);
            table.Add("PPKBLOB", 15);
            table.Add("XMLFILE", 16);
            table.Add("XMLBLOB", 17);
            LookupTables.LookupTable113 = table;
          }
          int index;
          // For example, if TrimText yields "JKSBLOB", TryGetValue sets index to 5,
          // SetStoreLocation(5) runs and the method returns.
          if (LookupTables.LookupTable113.TryGetValue(trimmed, out index)) {
            // Every table value from 0 to 17 has a case that returns. A value added to the table
            // without a matching case would fall through to the invalid-value throw.
            switch (index) {
            case 0:
              this.SetStoreLocation(0);
              return;
            case 1:
              this.SetStoreLocation(1);
              return;
            case 2:
              this.SetStoreLocation(2);
              return;
            case 3:
              this.SetStoreLocation(3);
              return;
            case 4:
              this.SetStoreLocation(4);
              return;
            case 5:
              this.SetStoreLocation(5);
              return;
            case 6:
              this.SetStoreLocation(6);
              return;
            case 7:
              this.SetStoreLocation(7);
              return;
            case 8:
              this.SetStoreLocation(8);
              return;
            case 9:
              this.SetStoreLocation(9);
              return;
            case 10:
              this.SetStoreLocation(10);
              return;
            case 11:
              this.SetStoreLocation(11);
              return;
            case 12:
              this.SetStoreLocation(12);
              return;
            case 13:
              this.SetStoreLocation(13);
              return;
            case 14:
              this.SetStoreLocation(14);
              return;
            case 15:
              this.SetStoreLocation(15);
              return;
            case 16:
              this.SetStoreLocation(16);
              return;
            case 17:
              this.SetStoreLocation(17);
              return;
            }
          }
        }
        // Reached for a null trimmed string or an unknown name. The message quotes the original,
        // untrimmed value.
        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// The getter reads GetSubjectName, while SetSecretPassphrase calls LoadBySubject on the
    /// encryption certificate; the pair goes through different members.
    /// </summary>
    public string ReadSecretPassphrase() {
      return state.Source.GetEncryptionCert().GetSubjectName();
    }
    public void SetSecretPassphrase(string value) {
      try {
        // LoadBySubject acts on the existing record returned by GetEncryptionCert instead of
        // installing a new one.
        state.Source.GetEncryptionCert().LoadBySubject(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public string ReadSecretNote() {
      return state.Source.GetEncryptionCert().GetSubjectAltNameText();
    }
    public string ReadSecretComment() {
      return state.Source.GetEncryptionCert().GetThumbprintText();
    }
    public string ReadSecretTicket() {
      return state.Source.GetEncryptionCert().GetIssuerText();
    }
    public string ReadSecretToken() {
      return state.Source.GetEncryptionCert().GetKeyUsageText();
    }
    /// <summary>
    /// Writes the key usage text that ReadSecretToken reads. The integer key usage flags of the
    /// same certificate go through ReadSecretCount and SetSecretCount.
    /// </summary>
    public void SetSecretLocator(string value) {
      try {
        state.Source.GetEncryptionCert().SetKeyUsageText(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public int ReadSecretCount() {
      return state.Source.GetEncryptionCert().GetKeyUsageFlags();
    }
    public void SetSecretCount(int value) {
      try {
        state.Source.GetEncryptionCert().SetKeyUsageFlags(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// This is the last encryption certificate member; the signing and SSL blocks below repeat the
    /// pattern through GetSigningCert and GetSslCert.
    /// </summary>
    public string ReadSecretPath() {
      return state.Source.GetEncryptionCert().GetPrivateKeyName();
    }
    /// <summary>
    /// The next pairs map onto manager flags: open is compress, locked is encrypt, read-only is
    /// sign, and remote, backed up, encrypted, shared and verified are request MDN, MDN signed, MDN
    /// synchronous, require encrypt and require sign.
    /// </summary>
    public bool IsStoreOpen() {
      return state.Source.GetOptionCompress();
    }
    public void SetStoreOpen(bool value) {
      try {
        state.Source.SetOptionCompress(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public bool IsStoreLocked() {
      return state.Source.GetOptionEncrypt();
    }
    public void SetStoreLocked(bool value) {
      try {
        state.Source.SetOptionEncrypt(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public bool IsStoreReadOnly() {
      return state.Source.GetOptionSign();
    }
    public void SetStoreReadOnly(bool value) {
      try {
        state.Source.SetOptionSign(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Reads and writes the organization value, which the constructor starts as an empty string.
    /// </summary>
    public string ReadStoreDescription() {
      return state.Source.GetOrganization();
    }
    public void SetStoreDescription(string value) {
      try {
        state.Source.SetOrganization(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Returns CountPartners, the partner count the manager reports; no method here writes it.
    /// </summary>
    public int ReadStoreVersion() {
      return state.Source.CountPartners();
    }
    public bool IsStoreRemote() {
      return state.Source.GetRequestMdn();
    }
    public void SetStoreRemote(bool value) {
      try {
        state.Source.SetRequestMdn(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Of the flags in this group, this one and IsStoreEncrypted are the two the constructor starts
    /// as true; the rest start false.
    /// </summary>
    public bool IsStoreBackedUp() {
      return state.Source.GetRequestMdnSigned();
    }
    public void SetStoreBackedUp(bool value) {
      try {
        state.Source.SetRequestMdnSigned(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public bool IsStoreEncrypted() {
      return state.Source.GetRequestMdnSynchronous();
    }
    public void SetStoreEncrypted(bool value) {
      try {
        state.Source.SetRequestMdnSynchronous(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public bool IsStoreShared() {
      return state.Source.GetRequireEncrypt();
    }
    public void SetStoreShared(bool value) {
      try {
        state.Source.SetRequireEncrypt(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public bool IsStoreVerified() {
      return state.Source.GetRequireSign();
    }
    public void SetStoreVerified(bool value) {
      try {
        state.Source.SetRequireSign(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// The signing certificate block mirrors the encryption block member for member, but every call
    /// goes through SetSigningCert and GetSigningCert.
    /// </summary>
    public void AddEmptyStore() {
      try {
        state.Source.SetSigningCert(new CertificateRecord());
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public void AddStoreByName(string value) {
      try {
        state.Source.SetSigningCert(new CertificateRecord(value));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Non-null input goes through CloneObject before the record is built, as in AddEntryBytes.
    /// </summary>
    public void AddStoreBytes(byte[] data) {
      try {
        state.Source.SetSigningCert(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 670, '\u0293') : null));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public void AddStoreFull(int storeType, string store, string password, string subject) {
      try {
        state.Source.SetSigningCert(new CertificateRecord(storeType, store, password, subject));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public void AddStoreFullBytes(int storeType, string store, string password, byte[] subject) {
      try {
        state.Source.SetSigningCert(new CertificateRecord(storeType, store, password, subject != null ? (byte[])SinkBase.CloneObject<Array>(subject, 239, '\u00E2') : null));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public void AddStoreKeyBytes(int storeType, byte[] store, string password, string subject) {
      try {
        state.Source.SetSigningCert(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 236, '\u00E1') : null, password, subject));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Each array is handled on its own, so a null store with a non-null subject still builds the
    /// record.
    /// </summary>
    public void AddStoreBothBytes(int storeType, byte[] store, string password, byte[] subject) {
      try {
        state.Source.SetSigningCert(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 155, '\u0096') : null, password, subject != null ? (byte[])SinkBase.CloneObject<Array>(subject, 30, '\u0013') : null));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public string ReadStoreSecretText() {
      return state.Source.GetSigningCert().GetValidFromText();
    }
    public byte[] ReadStoreSecretBytes() {
      return state.Source.GetSigningCert().GetExportData();
    }
    /// <summary>
    /// Loads into the current signing certificate instead of replacing it.
    /// </summary>
    public void WriteStoreSecretBytes(byte[] data) {
      try {
        state.Source.GetSigningCert().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 181, '\u00B8') : null);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// The slicing is done by EncodingHelper.SliceBytes with the caller's offset and length.
    /// </summary>
    public void WriteStoreSecretSpan(byte[] data, int offset, int length) {
      try {
        state.Source.GetSigningCert().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// The string passes through EncodeDefault before LoadFromData receives the bytes.
    /// </summary>
    public void WriteStoreSecretText(string value) {
      try {
        state.Source.GetSigningCert().LoadFromData(EncodingHelper.EncodeDefault(value));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public string ReadStoreSecretAlias() {
      return state.Source.GetSigningCert().GetValidToText();
    }
    public string ReadStoreSecretDetail() {
      return state.Source.GetSigningCert().GetEnhancedKeyUsage();
    }
    public void SetStoreSecretCode(string value) {
      try {
        state.Source.GetSigningCert().SetEnhancedKeyUsage(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public string ReadStoreSecretSubject() {
      return state.Source.GetSigningCert().GetSshPublicKey();
    }
    public string ReadStoreSecretIssuer() {
      return state.Source.GetSigningCert().GetSerialNumber();
    }
    public string ReadStoreSecretSerial() {
      return state.Source.GetSigningCert().GetTextData();
    }
    public bool IsStoreSecretExportable() {
      return state.Source.GetSigningCert().HasPrivateKey();
    }
    public string ReadStoreSecretFormat() {
      return state.Source.GetSigningCert().GetKeyContainer();
    }
    public string ReadStoreSecretAlgorithm() {
      return state.Source.GetSigningCert().GetCharData();
    }
    public string ReadStoreSecretHash() {
      return state.Source.GetSigningCert().GetKeyAlgorithmName();
    }
    /// <summary>
    /// Writes through SetKeyAlgorithm; ReadStoreSecretHash reads GetKeyAlgorithmName.
    /// </summary>
    public void SetStoreSecretOwner(string value) {
      try {
        state.Source.GetSigningCert().SetKeyAlgorithm(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public int ReadStoreSecretLength() {
      return state.Source.GetSigningCert().GetVersion();
    }
    public string ReadStoreSecretKeyName() {
      return state.Source.GetSigningCert().GetFriendlyName();
    }
    public string ReadStoreSecretSignature() {
      return state.Source.GetSigningCert().GetSubjectSummary();
    }
    public byte[] ReadStoreSecretRaw() {
      return state.Source.GetSigningCert().GetStoreBytes();
    }
    /// <summary>
    /// Sends the bytes to SetStoreData instead of LoadFromData, as WriteSecretBlock does for the
    /// encryption certificate.
    /// </summary>
    public void WriteStoreSecretBlock(byte[] data) {
      try {
        state.Source.GetSigningCert().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 795, '\u0316') : null);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public void WriteStoreSecretSegment(byte[] data, int offset, int length) {
      try {
        state.Source.GetSigningCert().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public void WriteStoreSecretLabel(string value) {
      try {
        state.Source.GetSigningCert().SetStoreData(EncodingHelper.EncodeDefault(value));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public string ReadStoreSecretKind() {
      return state.Source.GetSigningCert().GetDotNetLabelText();
    }
    public void SetStoreSecretScope(string value) {
      try {
        state.Source.GetSigningCert().SetStorePath(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Raw store type code of the signing certificate.
    /// </summary>
    public int ReadStoreLocationCode() {
      return state.Source.GetSigningCert().GetStoreType();
    }
    /// <summary>
    /// Same translation as ReadStoreLocationName, applied to the signing certificate: 0 returns
    /// "USER" and 17 returns "XMLBLOB". Any other code, or a ConnectionException raised while the
    /// code is read, surfaces as MelmeTroErrorException.
    /// </summary>
    public string ReadStoreLocationText() {
      int storeType;
      try {
        storeType = ReadStoreLocationCode();
        switch (storeType) {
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
          throw new ConnectionException("The Enum value '" + storeType + "' is invalid.");
        }
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// No range check here; SetStoreLocationFromText only passes 0 to 17.
    /// </summary>
    public void SetStoreLocationCode(int storeType) {
      try {
        state.Source.GetSigningCert().SetStoreType(storeType);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Parses a store type name for the signing certificate in the same steps as
    /// SetStoreLocationByName, but with its own static table, LookupTable114.
    /// </summary>
    public void SetStoreLocationFromText(string value) {
      try {
        if (value == null) {
          throw new ConnectionException("The Enum string value can't be null.");
        }
        // The trimmed text is the key; a null result skips straight to the invalid-value throw.
        string trimmed = EnumParser.TrimText<string>(value, 599, 606);
        if (trimmed != null) {
          if (LookupTables.LookupTable114 == null) {
            Dictionary<string, int> table = new Dictionary<string, int>(18);
            table.Add("USER", 0);
            table.Add("MACHINE", 1);
            table.Add("PFXFILE", 2);
            table.Add("PFXBLOB", 3);
            table.Add("JKSFILE", 4);
            table.Add("JKSBLOB", 5);
            table.Add("PEMKEY_FILE", 6);
            table.Add("PEMKEY_BLOB", 7);
            table.Add("PUBLIC_KEY_FILE", 8);
            table.Add("PUBLIC_KEY_BLOB", 9);
            table.Add("SSHPUBLIC_KEY_BLOB", 10);
            table.Add("P7BFILE", 11);
            table.Add("P7BBLOB", 12);
            table.Add("SSHPUBLIC_KEY_FILE", 13);
            table.Add("PPKFILE", 14);
            table.Add("PPKBLOB", 15);
            table.Add("XMLFILE", 16);
            table.Add("XMLBLOB", 17);
            LookupTables.LookupTable114 = table;
          }
          int index;
          // For example, "MACHINE" maps to 1 and calls SetStoreLocationCode(1). A name missing
          // from the table falls through to the throw below.
          if (LookupTables.LookupTable114.TryGetValue(trimmed, out index)) {
            switch (index) {
            case 0:
              SetStoreLocationCode(0);
              return;
            case 1:
              SetStoreLocationCode(1);
              return;
            case 2:
              SetStoreLocationCode(2);
              return;
            case 3:
              SetStoreLocationCode(3);
              return;
            case 4:
              SetStoreLocationCode(4);
              return;
            case 5:
              SetStoreLocationCode(5);
              return;
            case 6:
              SetStoreLocationCode(6);
              return;
            case 7:
              SetStoreLocationCode(7);
              return;
            case 8:
              SetStoreLocationCode(8);
              return;
            case 9:
              SetStoreLocationCode(9);
              return;
            case 10:
              SetStoreLocationCode(10);
              return;
            case 11:
              SetStoreLocationCode(11);
              return;
            case 12:
              SetStoreLocationCode(12);
              return;
            case 13:
              SetStoreLocationCode(13);
              return;
            case 14:
              SetStoreLocationCode(14);
              return;
            case 15:
              SetStoreLocationCode(15);
              return;
            case 16:
              SetStoreLocationCode(16);
              return;
            case 17:
              SetStoreLocationCode(17);
              return;
            }
          }
        }
        // The message quotes the untrimmed input.
        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public string ReadStoreSecretNote() {
      return state.Source.GetSigningCert().GetSubjectName();
    }
    /// <summary>
    /// Calls LoadBySubject on the existing signing record, while ReadStoreSecretNote reads a
    /// different member, GetSubjectName.
    /// </summary>
    public void SetStoreSecretNote(string value) {
      try {
        state.Source.GetSigningCert().LoadBySubject(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public string ReadStoreSecretComment() {
      return state.Source.GetSigningCert().GetSubjectAltNameText();
    }
    public string ReadStoreSecretTicket() {
      return state.Source.GetSigningCert().GetThumbprintText();
    }
    public string ReadStoreSecretToken() {
      return state.Source.GetSigningCert().GetIssuerText();
    }
    public string ReadStoreSecretLocator() {
      return state.Source.GetSigningCert().GetKeyUsageText();
    }
    /// <summary>
    /// Writes the key usage text that ReadStoreSecretLocator reads; the integer flags go through
    /// SetStoreSecretCountValue instead.
    /// </summary>
    public void SetStoreSecretLocator(string value) {
      try {
        state.Source.GetSigningCert().SetKeyUsageText(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public int ReadStoreSecretCount() {
      return state.Source.GetSigningCert().GetKeyUsageFlags();
    }
    public void SetStoreSecretCountValue(int value) {
      try {
        state.Source.GetSigningCert().SetKeyUsageFlags(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public string ReadStoreSecretPath() {
      return state.Source.GetSigningCert().GetPrivateKeyName();
    }
    /// <summary>
    /// The SSL certificate block repeats the same members through SetSslCert and GetSslCert.
    /// </summary>
    public void AddEmptySecret() {
      try {
        state.Source.SetSslCert(new CertificateRecord());
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public void AddSecretByName(string value) {
      try {
        state.Source.SetSslCert(new CertificateRecord(value));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// As with the other slots, a null array reaches the record constructor as null without calling
    /// CloneObject.
    /// </summary>
    public void AddSecretBytes(byte[] data) {
      try {
        state.Source.SetSslCert(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 658, '\u029F') : null));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public void AddSecretFull(int storeType, string store, string password, string subject) {
      try {
        state.Source.SetSslCert(new CertificateRecord(storeType, store, password, subject));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public void AddSecretFullBytes(int storeType, string store, string password, byte[] subject) {
      try {
        state.Source.SetSslCert(new CertificateRecord(storeType, store, password, subject != null ? (byte[])SinkBase.CloneObject<Array>(subject, 992, '\u03ED') : null));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public void AddSecretKeyBytes(int storeType, byte[] store, string password, string subject) {
      try {
        state.Source.SetSslCert(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 741, '\u02E8') : null, password, subject));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Each array is optional, independently of the other.
    /// </summary>
    public void AddSecretBothBytes(int storeType, byte[] store, string password, byte[] subject) {
      try {
        state.Source.SetSslCert(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 21, '\u0018') : null, password, subject != null ? (byte[])SinkBase.CloneObject<Array>(subject, 12, '\u0001') : null));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public string ReadSecretStoreText() {
      return state.Source.GetSslCert().GetValidFromText();
    }
    public byte[] ReadSecretStoreBytes() {
      return state.Source.GetSslCert().GetExportData();
    }
    /// <summary>
    /// Loads into the existing SSL record, while the AddSecret methods install a new one.
    /// </summary>
    public void WriteSecretStoreBytes(byte[] data) {
      try {
        state.Source.GetSslCert().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 612, '\u0269') : null);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Offset and length are not checked here; SliceBytes receives them as given.
    /// </summary>
    public void WriteSecretStoreSpan(byte[] data, int offset, int length) {
      try {
        state.Source.GetSslCert().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// EncodeDefault turns the string into the bytes that LoadFromData receives.
    /// </summary>
    public void WriteSecretStoreText(string value) {
      try {
        state.Source.GetSslCert().LoadFromData(EncodingHelper.EncodeDefault(value));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public string ReadSecretStoreAlias() {
      return state.Source.GetSslCert().GetValidToText();
    }
    public string ReadSecretStoreDetail() {
      return state.Source.GetSslCert().GetEnhancedKeyUsage();
    }
    public void SetSecretStoreCode(string value) {
      try {
        state.Source.GetSslCert().SetEnhancedKeyUsage(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public string ReadSecretStoreSubject() {
      return state.Source.GetSslCert().GetSshPublicKey();
    }
    public string ReadSecretStoreIssuer() {
      return state.Source.GetSslCert().GetSerialNumber();
    }
    public string ReadSecretStoreSerial() {
      return state.Source.GetSslCert().GetTextData();
    }
    public bool IsSecretStoreExportable() {
      return state.Source.GetSslCert().HasPrivateKey();
    }
    public string ReadSecretStoreFormat() {
      return state.Source.GetSslCert().GetKeyContainer();
    }
    public string ReadSecretStoreAlgorithm() {
      return state.Source.GetSslCert().GetCharData();
    }
    public string ReadSecretStoreHash() {
      return state.Source.GetSslCert().GetKeyAlgorithmName();
    }
    public void SetSecretStoreOwner(string value) {
      try {
        state.Source.GetSslCert().SetKeyAlgorithm(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public int ReadSecretStoreLength() {
      return state.Source.GetSslCert().GetVersion();
    }
    public string ReadSecretStoreKeyName() {
      return state.Source.GetSslCert().GetFriendlyName();
    }
    public string ReadSecretStoreSignature() {
      return state.Source.GetSslCert().GetSubjectSummary();
    }
    public byte[] ReadSecretStoreRaw() {
      return state.Source.GetSslCert().GetStoreBytes();
    }
    /// <summary>
    /// SetStoreData path for the SSL record, separate from the LoadFromData writers above.
    /// </summary>
    public void WriteSecretStoreBlock(byte[] data) {
      try {
        state.Source.GetSslCert().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 980, '\u03D9') : null);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public void WriteSecretStoreSegment(byte[] data, int offset, int length) {
      try {
        state.Source.GetSslCert().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public void WriteSecretStoreLabel(string value) {
      try {
        state.Source.GetSslCert().SetStoreData(EncodingHelper.EncodeDefault(value));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public string ReadSecretStoreKind() {
      return state.Source.GetSslCert().GetDotNetLabelText();
    }
    public void SetSecretStoreScope(string value) {
      try {
        state.Source.GetSslCert().SetStorePath(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public int ReadSecretStoreCode() {
      return state.Source.GetSslCert().GetStoreType();
    }
    /// <summary>
    /// Name lookup for the SSL certificate's store type; for example, code 7 returns "PEMKEY_BLOB".
    /// A code outside 0 to 17, or a ConnectionException while it is read, surfaces as
    /// MelmeTroErrorException.
    /// </summary>
    public string ReadSecretStoreModeText() {
      int storeType;
      try {
        storeType = ReadSecretStoreCode();
        switch (storeType) {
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
          throw new ConnectionException("The Enum value '" + storeType + "' is invalid.");
        }
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public void SetSecretStoreMode(int storeType) {
      try {
        state.Source.GetSslCert().SetStoreType(storeType);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// SSL counterpart of SetStoreLocationByName, with its own static table, LookupTable115, built
    /// on the first call.
    /// </summary>
    public void SetSecretStoreModeByName(string value) {
      try {
        if (value == null) {
          throw new ConnectionException("The Enum string value can't be null.");
        }
        string trimmed = EnumParser.TrimText<string>(value, 583, 590);
        if (trimmed != null) {
          if (LookupTables.LookupTable115 == null) {
            Dictionary<string, int> table = new Dictionary<string, int>(18);
            table.Add("USER", 0);
            table.Add("MACHINE", 1);
            table.Add("PFXFILE", 2);
            table.Add("PFXBLOB", 3);
            table.Add("JKSFILE", 4);
            table.Add("JKSBLOB", 5);
            table.Add("PEMKEY_FILE", 6);
            table.Add("PEMKEY_BLOB", 7);
            table.Add("PUBLIC_KEY_FILE", 8);
            table.Add("PUBLIC_KEY_BLOB", 9);
            table.Add("SSHPUBLIC_KEY_BLOB", 10);
            table.Add("P7BFILE", 11);
            table.Add("P7BBLOB", 12);
            table.Add("SSHPUBLIC_KEY_FILE", 13);
            table.Add("PPKFILE", 14);
            table.Add("PPKBLOB", 15);
            table.Add("XMLFILE", 16);
            table.Add("XMLBLOB", 17);
            LookupTables.LookupTable115 = table;
          }
          int index;
          // For example, "PPKFILE" yields 14 and calls SetSecretStoreMode(14).
          if (LookupTables.LookupTable115.TryGetValue(trimmed, out index)) {
            switch (index) {
            case 0:
              this.SetSecretStoreMode(0);
              return;
            case 1:
              this.SetSecretStoreMode(1);
              return;
            case 2:
              this.SetSecretStoreMode(2);
              return;
            case 3:
              this.SetSecretStoreMode(3);
              return;
            case 4:
              this.SetSecretStoreMode(4);
              return;
            case 5:
              this.SetSecretStoreMode(5);
              return;
            case 6:
              this.SetSecretStoreMode(6);
              return;
            case 7:
              this.SetSecretStoreMode(7);
              return;
            case 8:
              this.SetSecretStoreMode(8);
              return;
            case 9:
              this.SetSecretStoreMode(9);
              return;
            case 10:
              this.SetSecretStoreMode(10);
              return;
            case 11:
              this.SetSecretStoreMode(11);
              return;
            case 12:
              this.SetSecretStoreMode(12);
              return;
            case 13:
              this.SetSecretStoreMode(13);
              return;
            case 14:
              this.SetSecretStoreMode(14);
              return;
            case 15:
              this.SetSecretStoreMode(15);
              return;
            case 16:
              this.SetSecretStoreMode(16);
              return;
            case 17:
              this.SetSecretStoreMode(17);
              return;
            }
          }
        }
        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public string ReadSecretStoreNote() {
      return state.Source.GetSslCert().GetSubjectName();
    }
    /// <summary>
    /// Calls LoadBySubject on the existing SSL record.
    /// </summary>
    public void SetSecretStoreNote(string value) {
      try {
        state.Source.GetSslCert().LoadBySubject(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public string ReadSecretStoreComment() {
      return state.Source.GetSslCert().GetSubjectAltNameText();
    }
    public string ReadSecretStoreTicket() {
      return state.Source.GetSslCert().GetThumbprintText();
    }
    public string ReadSecretStoreToken() {
      return state.Source.GetSslCert().GetIssuerText();
    }
    public string ReadSecretStoreLocator() {
      return state.Source.GetSslCert().GetKeyUsageText();
    }
    /// <summary>
    /// Writes the key usage text that ReadSecretStoreLocator reads.
    /// </summary>
    public void SetSecretStoreTag(string value) {
      try {
        state.Source.GetSslCert().SetKeyUsageText(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public int ReadSecretStoreCount() {
      return state.Source.GetSslCert().GetKeyUsageFlags();
    }
    public void SetSecretStoreCount(int value) {
      try {
        state.Source.GetSslCert().SetKeyUsageFlags(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    public string ReadSecretStorePath() {
      return state.Source.GetSslCert().GetPrivateKeyName();
    }
    /// <summary>
    /// Reads and writes the manager URL, which the constructor starts as an empty string.
    /// </summary>
    public string ReadStoreCurrent() {
      return state.Source.GetUrl();
    }
    public void SetStoreCurrent(string value) {
      try {
        state.Source.SetUrl(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Reaches GetConfigValue through a cast to SessionBase. An InvalidCastException from that cast
    /// is not a ConnectionException, so it would pass through unwrapped.
    /// </summary>
    public string ResolveStoreHandle(string value) {
      string result;
      try {
        result = ((SessionBase)state.Source).GetConfigValue(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
      return result;
    }
    /// <summary>
    /// Forwards the text to LoadPartner and wraps any ConnectionException.
    /// </summary>
    public void SetStoreFromPath(string value) {
      try {
        state.Source.LoadPartner(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Unlike the plain getters, this lookup and ResolveStoreValue sit inside a try, so their
    /// ConnectionException failures arrive as MelmeTroErrorException.
    /// </summary>
    public string ResolveStoreText(string value) {
      string result;
      try {
        result = state.Source.GetSetting(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
      return result;
    }
    /// <summary>
    /// Returns the string that ExportProfile produces for the given argument.
    /// </summary>
    public string ResolveStoreValue(string value) {
      string result;
      try {
        result = state.Source.ExportProfile(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
      return result;
    }
    /// <summary>
    /// Calls ApplySslCertToPartners with no arguments, so it works with whatever the manager holds
    /// at that moment.
    /// </summary>
    public void OpenStore() {
      try {
        state.Source.ApplySslCertToPartners();
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Calls PushAllSettings with no arguments, so it works on the manager's current state.
    /// </summary>
    public void CloseStore() {
      try {
        state.Source.PushAllSettings();
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Passes the text to SelectPartnerForRead.
    /// </summary>
    public void ConnectStore(string value) {
      try {
        state.Source.SelectPartnerForRead(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Calls ResetProfile on the manager; the constructor's baseline calls are not repeated here.
    /// </summary>
    public void ResetStore() {
      try {
        state.Source.ResetProfile();
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Forwards the text to SavePartner.
    /// </summary>
    public void RemoveStore(string value) {
      try {
        state.Source.SavePartner(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Both strings go to SetSetting, and ResolveStoreText reads a value back through GetSetting.
    /// </summary>
    public void AddStoreMapping(string name, string value) {
      try {
        state.Source.SetSetting(name, value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }
    /// <summary>
    /// Each Notify method forwards one manager event to a sink member and does nothing while Target
    /// is null. They are virtual, so a subclass can intercept events. This one relays to
    /// ReservedSettingHook.
    /// </summary>
    public virtual void NotifyStatusChanged(int code, string message) {
      if (state.Target != null) {
        state.Target.ReservedSettingHook(code, message);
      }
    }
    /// <summary>
    /// Relays the name and value to the sink's RemovePartnerEntry member.
    /// </summary>
    public virtual void NotifyNameChanged(string name, string value) {
      if (state.Target != null) {
        state.Target.RemovePartnerEntry(name, value);
      }
    }
    /// <summary>
    /// Hands the values array to ReservedListHook as received.
    /// </summary>
    public virtual void NotifyListChanged(string name, string[] values) {
      if (state.Target != null) {
        state.Target.ReservedListHook(name, values);
      }
    }
    /// <summary>
    /// Relays the name and value to MapProfileSetting.
    /// </summary>
    public virtual void NotifyValueChanged(string name, string value) {
      if (state.Target != null) {
        state.Target.MapProfileSetting(name, value);
      }
    }
    /// <summary>
    /// Returns the AbsoluteUri property of the given Uri or subclass; a null uri throws
    /// NullReferenceException.
    /// </summary>
    internal static string ResolveAbsoluteUri<T0>(T0 uri, int key, short salt) where T0 : Uri {
      return uri.AbsoluteUri;
    }
  }
}
