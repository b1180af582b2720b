/*
 * Wraps one OftpSession2 behind a flat set of getters, setters and commands, and forwards the
 * session's callbacks to an optional listener. Most members read the session again on every call
 * and forward to it: directly, or through one of four certificate slots (CloseStreams,
 * GetTimeoutValue, GetTrustedCertificate, GetSslCertificate), the GetTrustedCertificates list, or
 * GetFirewallSettings. Each Name getter and setter converts between the session's integer codes
 * and fixed upper-case names; the key-store names are looked up in lazily built tables. The
 * constructor must run first to create the session and apply defaults, and after Dispose the
 * session field is null, so every other member that touches it throws NullReferenceException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MelmeTro.PortOps;

namespace QuadeRix {
  /// <summary>
  /// Wraps one OftpSession2 and passes itself to it as both callback arguments, so session events
  /// arrive through the Notify methods below. Setters and commands turn a ConnectionException into
  /// an MelmeTroErrorException, but most getters let session exceptions through unchanged.
  /// </summary>
  public class MelmeTroClient3 : SessionCallback, IClientSession, IDisposable {
    /// <summary>
    /// Encryption codes as GetEncryptionName reads them: 0 maps to "3DES" and 1 to "AES".
    /// SetEncryptionCode passes any int to the session without checking it against these two.
    /// </summary>
    public const int Cipher3Des = 0;
    public const int CipherAes = 1;
    /// <summary>
    /// Proxy codes as GetProxyName and SetProxyName translate them: 0 NONE, 1 TUNNEL, 2 SOCKS4, 3
    /// SOCKS5. SetProxyCode does not check the range, so other values reach SetFirewallType
    /// unchanged.
    /// </summary>
    public const int ProxyNone = 0;
    public const int ProxyTunnel = 1;
    public const int ProxySocks4 = 2;
    public const int ProxySocks5 = 3;
    /// <summary>
    /// Codes used by GetEncodingName and SetEncodingName: 0 NONE, 1 ENCRYPTED, 2 SIGNED, 3
    /// ENCRYPTED_AND_SIGNED. The raw value is read and written through the session's
    /// GetSecurityLevel and SetSecurityLevel.
    /// </summary>
    public const int SecurityNone = 0;
    public const int SecurityEncrypted = 1;
    public const int SecuritySigned = 2;
    public const int SecurityEncryptedAndSigned = 3;
    /// <summary>
    /// Codes used by GetFormatName and SetFormatName: 0 UNSTRUCTURED, 1 TEXT, 2 FIXED, 3 VARIABLE.
    /// They are stored through the session's GetRecordFormat and SetRecordFormat.
    /// </summary>
    public const int RecordUnstructured = 0;
    public const int RecordText = 1;
    public const int RecordFixed = 2;
    public const int RecordVariable = 3;
    /// <summary>
    /// The only wrapped session. It is assigned once in the constructor and set to null by Dispose.
    /// It also stays null if OftpSession2's own constructor throws ConnectionException. No member
    /// checks it for null except Dispose.
    /// </summary>
    private OftpSession2 session;
    /// <summary>
    /// Holds the listener that the Notify methods forward to. A null Value makes every Notify
    /// method return without doing anything.
    /// </summary>
    private MelmeTro.help.mft.pg_ftpsendreceive_rst.StateHolder sinkHolder;

    /// <summary>
    /// Chains to the sink constructor with null, so events are dropped until SetEventListener
    /// supplies a listener.
    /// </summary>
    public MelmeTroClient3() : this((IPublicRouteSink)null) {
    }

    /// <summary>
    /// Stores the sink first, so a listener is already in place by the time the session is built
    /// with this object as its callback target.
    /// </summary>
    public MelmeTroClient3(IPublicRouteSink sink) {
      // Clearing the field before the try means that, if OftpSession2's constructor throws,
      // session is left as null rather than holding a half-built object.
      this.session = null;
      this.sinkHolder.Value = sink;

      // A ConnectionException at any step ends the default sequence silently. Later defaults are
      // skipped and the object is still returned, so a caller sees no error from construction.
      try {
        // This object goes in as both constructor arguments, so it is the callback target in both
        // roles and session events come back through the Notify methods and the explicit
        // IClientSession members below.
        this.session = new OftpSession2(this, this);
        // ParseInt and StringToString are the same calls that SetHostText and SetPasswordText
        // make, so these two lines reset host and password to empty text.
        this.session.ParseInt("");
        this.session.StringToString("");
        // SetSsidCode is what SetGroupText calls. SetInputPath receives a relative directory
        // string and is what SetDirectoryText calls.
        this.session.SetSsidCode("");
        this.session.SetInputPath(".\\");
        // IntToString(0) is the call that SetTimeoutSeconds makes. SetOverwrite(false) is the call
        // behind SetSecureEnabled, so IsSecureEnabled's counterpart starts out false.
        this.session.IntToString(0);
        this.session.SetOverwrite(false);
        // These four empty-string defaults match SetSessionText, SetSessionHost,
        // SetSessionDirectory and SetSessionPath in that order.
        this.session.SetRemotePassword("");
        this.session.SetDestination("");
        this.session.SetRemoteSsid("");
        this.session.SetTempPath("");
        // SetTimeout(60) is the call behind SetSessionIndex. Both GetSessionIndex and
        // GetTimeoutSeconds read back through session.GetTimeoutSeconds.
        this.session.SetTimeout(60);
        // Protocol version 0 is the code that GetVersionName reports as "VER_12".
        this.session.SetProtocolVersion(0);
        // Empty user data is the same value SetVersionText would store, and GetVersionComparable
        // reads it back.
        this.session.SetUserData("");
      } catch (ConnectionException) {
      }
    }

    /// <summary>
    /// Releases the wrapped session once. The null check makes a second Dispose a no-op, but any
    /// later call to another member dereferences the null field and throws NullReferenceException
    /// outside any catch here.
    /// </summary>
    public void Dispose() {
      if (this.session != null) {
        this.session.Dispose();
        // Clearing the field after Dispose keeps a repeated Dispose from disposing the session
        // twice.
        this.session = null;
      }
    }

    /// <summary>
    /// Replaces the listener for all later callbacks. Passing null mutes the Notify methods. The
    /// session itself is not touched.
    /// </summary>
    public void SetEventListener(IPublicRouteSink sink) {
      this.sinkHolder.Value = sink;
    }

    /// <summary>
    /// Builds the name-to-code table for key-store types. Its 18 entries map each name to 0 through
    /// 17, the exact inverse of the switch in GetKeyStoreName and the other CodeName getters. The
    /// initial capacity equals the entry count. The dictionary uses the default string comparer,
    /// which is ordinal and case-sensitive, so a lookup matches only the exact upper-case spelling
    /// that EnumParser.Normalize returns. A new dictionary is built on every call; the callers
    /// cache it.
    /// </summary>
    private static Dictionary<string, int> CreateKeyStoreTable() {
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
      return table;
    }

    /// <summary>
    /// Replaces the primary slot with a new CertificateRecord built with no arguments. Afterwards
    /// the Primary getters read the result of session.CloseStreams.
    /// </summary>
    public void ExecuteDefault() {
      try {
        this.session.SetOutputStream(new CertificateRecord());
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Same as ExecuteDefault, except that the record is built from the one text argument.
    /// </summary>
    public void ExecuteText(string text) {
      try {
        this.session.SetOutputStream(new CertificateRecord(text));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Null stays null. A non-null array goes through SinkBase.CloneObject, and the result is cast
    /// to byte[] before the record receives it. An InvalidCastException from that cast is not a
    /// ConnectionException and passes through unwrapped.
    /// </summary>
    public void ExecuteBytes(byte[] data) {
      try {
        this.session.SetOutputStream(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 520, 'ȅ') : null));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The type code and three strings reach the CertificateRecord constructor in the order given.
    /// Only ConnectionException from SetOutputStream or the constructor is rewrapped.
    /// </summary>
    public void ExecuteRecord(int type, string first, string second, string third) {
      try {
        this.session.SetOutputStream(new CertificateRecord(type, first, second, third));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The third argument is bytes here. It follows the same null-or-CloneObject rule as
    /// ExecuteBytes before reaching the four-argument record constructor.
    /// </summary>
    public void ExecuteRecordBytes(int type, string first, string second, byte[] third) {
      try {
        this.session.SetOutputStream(new CertificateRecord(type, first, second, third != null ? (byte[])SinkBase.CloneObject<Array>(third, 832, '͍') : null));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The leading argument is bytes in this variant. Only that argument is passed through
    /// CloneObject; the two strings go in as given.
    /// </summary>
    public void ExecuteRecordLeadBytes(int type, byte[] first, string second, string third) {
      try {
        this.session.SetOutputStream(new CertificateRecord(type, first != null ? (byte[])SinkBase.CloneObject<Array>(first, 483, 'Ǯ') : null, second, third));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Both byte arguments are handled on their own: each is null-checked, each non-null one gets
    /// its own CloneObject call, and the middle string goes in unchanged.
    /// </summary>
    public void ExecuteRecordBothBytes(int type, byte[] first, string second, byte[] third) {
      try {
        this.session.SetOutputStream(new CertificateRecord(type, first != null ? (byte[])SinkBase.CloneObject<Array>(first, 797, '̐') : null, second, third != null ? (byte[])SinkBase.CloneObject<Array>(third, 683, 'ʦ') : null));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Every Primary getter calls session.CloseStreams again rather than caching the record. Its
    /// result therefore reflects whatever object the session returns at the moment of the call.
    /// None of the getters wrap exceptions.
    /// </summary>
    public string GetPrimaryText() {
      return this.session.CloseStreams().GetValidFromText();
    }

    /// <summary>
    /// Returns the primary record's GetExportData array exactly as the record hands it back.
    /// </summary>
    public byte[] GetPrimaryBytes() {
      return this.session.CloseStreams().GetExportData();
    }

    /// <summary>
    /// Loads new bytes into the existing primary record instead of replacing the slot. A null
    /// argument reaches LoadFromData as null, and a non-null one goes through CloneObject first.
    /// </summary>
    public void SetPrimaryBytes(byte[] value) {
      try {
        this.session.CloseStreams().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 415, 'ƒ') : null);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The array, offset and count go to EncodingHelper.SliceBytes with no bounds check here.
    /// Whatever SliceBytes throws for a bad range surfaces as-is unless it is a
    /// ConnectionException.
    /// </summary>
    public void SetPrimaryByteRange(byte[] value, int offset, int count) {
      try {
        this.session.CloseStreams().LoadFromData(EncodingHelper.SliceBytes(value, offset, count));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The string is turned into bytes by EncodingHelper.EncodeDefault and loaded as
    /// SetPrimaryBytes would load them. Encoding errors from that helper are wrapped only if they
    /// are ConnectionException.
    /// </summary>
    public void SetPrimaryText(string value) {
      try {
        this.session.CloseStreams().LoadFromData(EncodingHelper.EncodeDefault(value));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Reads the primary record's GetValidToText value. Like the other Primary getters it is not
    /// wrapped.
    /// </summary>
    public string GetPrimaryName() {
      return this.session.CloseStreams().GetValidToText();
    }

    public string GetPrimaryValue() {
      return this.session.CloseStreams().GetEnhancedKeyUsage();
    }

    /// <summary>
    /// Writes the primary record's enhanced key usage text, the value GetPrimaryValue reads back.
    /// </summary>
    public void SetPrimaryValueText(string value) {
      try {
        this.session.CloseStreams().SetEnhancedKeyUsage(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetPrimaryCloneText() {
      return this.session.CloseStreams().GetSshPublicKey();
    }

    public string GetPrimaryComparableText() {
      return this.session.CloseStreams().GetSerialNumber();
    }

    public string GetPrimaryObjectText() {
      return this.session.CloseStreams().GetTextData();
    }

    /// <summary>
    /// True when the primary record reports HasPrivateKey.
    /// </summary>
    public bool IsPrimaryEnabled() {
      return this.session.CloseStreams().HasPrivateKey();
    }

    public string GetPrimaryObject() {
      return this.session.CloseStreams().GetKeyContainer();
    }

    public string GetPrimaryGenericText() {
      return this.session.CloseStreams().GetCharData();
    }

    public string GetPrimaryLabel() {
      return this.session.CloseStreams().GetKeyAlgorithmName();
    }

    /// <summary>
    /// SetKeyAlgorithm takes the value read back through GetKeyAlgorithmName by GetPrimaryLabel.
    /// </summary>
    public void SetPrimaryLabel(string value) {
      try {
        this.session.CloseStreams().SetKeyAlgorithm(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetPrimaryNumber() {
      return this.session.CloseStreams().GetVersion();
    }

    public string GetPrimaryEnumerableText() {
      return this.session.CloseStreams().GetFriendlyName();
    }

    public string GetPrimaryObjectString() {
      return this.session.CloseStreams().GetSubjectSummary();
    }

    public byte[] GetPrimaryRawBytes() {
      return this.session.CloseStreams().GetStoreBytes();
    }

    /// <summary>
    /// Replaces the primary record's store data, which GetPrimaryRawBytes reads through
    /// GetStoreBytes. The argument follows the same null-or-CloneObject rule as the other byte
    /// setters.
    /// </summary>
    public void SetPrimaryRawBytes(byte[] value) {
      try {
        this.session.CloseStreams().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 697, 'ʴ') : null);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Same slicing path as SetPrimaryByteRange, but the sliced bytes go to SetStoreData instead of
    /// LoadFromData.
    /// </summary>
    public void SetPrimaryRawRange(byte[] value, int offset, int count) {
      try {
        this.session.CloseStreams().SetStoreData(EncodingHelper.SliceBytes(value, offset, count));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// EncodeDefault's bytes become store data. Contrast SetPrimaryPlainText, which passes the
    /// string itself to SetStorePath.
    /// </summary>
    public void SetPrimaryRawText(string value) {
      try {
        this.session.CloseStreams().SetStoreData(EncodingHelper.EncodeDefault(value));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetPrimaryEquatableValue() {
      return this.session.CloseStreams().GetDotNetLabelText();
    }

    /// <summary>
    /// Hands the string to SetStorePath without encoding it, unlike SetPrimaryRawText.
    /// </summary>
    public void SetPrimaryPlainText(string value) {
      try {
        this.session.CloseStreams().SetStorePath(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetKeyStoreCode() {
      // Returns the raw store-type code unwrapped. GetKeyStoreName calls this inside its try, so
      // there session ConnectionExceptions get wrapped too.
      return this.session.CloseStreams().GetStoreType();
    }

    /// <summary>
    /// Reverse of CreateKeyStoreTable for the primary slot. A code outside 0 to 17 throws, and the
    /// error surfaces as MelmeTroErrorException.
    /// </summary>
    public string GetKeyStoreName() {
      int value;
      try {
        value = this.GetKeyStoreCode();
        // Example: a stored code of 13 returns "SSHPUBLIC_KEY_FILE" and 10 returns
        // "SSHPUBLIC_KEY_BLOB". The names do not sit in file/blob pairs at every step, so the
        // order here must stay in step with CreateKeyStoreTable.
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
            // Asn1BitString.JoinValues builds the message from the prefix, the offending int and
            // the suffix. The ConnectionException is thrown inside the try, so the catch below
            // turns it into the wrapped error.
            throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 880, 784));
        }
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The code reaches SetStoreType unchecked. A value outside 0 to 17 is not rejected here, and
    /// what happens to it is up to the record.
    /// </summary>
    public void SetKeyStoreCode(int value) {
      try {
        this.session.CloseStreams().SetStoreType(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Converts a key-store name to its code and stores it through SetKeyStoreCode. Null, a null
    /// normalized result and an unknown name all end in a ConnectionException, which becomes
    /// MelmeTroErrorException.
    /// </summary>
    public void SetKeyStoreName(string value) {
      try {
        // Checked before normalizing so that a null input gets its own message instead of reaching
        // EnumParser.Normalize.
        if (value == null)
          throw new ConnectionException("The Enum string value can't be null.");
        // The normalized result is used for the lookup, but the error message quotes the caller's
        // original value.
        string name = EnumParser.Normalize<string>(value, 824, 817) as string;
        if (name != null) {
          // The table is built once on first use and kept in LookupTables.LookupTable103 for every
          // later call. The other three slots use their own tables, each built from the same
          // CreateKeyStoreTable content.
          if (LookupTables.LookupTable103 == null)
            LookupTables.LookupTable103 = CreateKeyStoreTable();
          int code;
          // Example: if Normalize returns "PFXBLOB", TryGetValue yields 3 and SetKeyStoreCode(3)
          // stores it. A name that is absent, such as one with different case, falls through to
          // the throw below.
          if (LookupTables.LookupTable103.TryGetValue(name, out code)) {
            this.SetKeyStoreCode(code);
            return;
          }
        }
        // Reached when Normalize returned a non-string or null, or when the name is not in the
        // table. TransferPump.FormatMessage joins the prefix, original value and suffix.
        throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'q', 'z'));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetPrimaryValueObject() {
      return this.session.CloseStreams().GetSubjectName();
    }

    /// <summary>
    /// Loads the primary record by subject through LoadBySubject. GetPrimaryValueObject reads the
    /// value back with GetSubjectName.
    /// </summary>
    public void SetPrimaryValueObject(string value) {
      try {
        this.session.CloseStreams().LoadBySubject(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetPrimaryDataObject() {
      return this.session.CloseStreams().GetSubjectAltNameText();
    }

    public string GetPrimaryComparableValue() {
      return this.session.CloseStreams().GetThumbprintText();
    }

    public string GetPrimaryCharSequence() {
      return this.session.CloseStreams().GetIssuerText();
    }

    public string GetPrimaryAltObject() {
      return this.session.CloseStreams().GetKeyUsageText();
    }

    /// <summary>
    /// Sets the primary record's key-usage text. GetPrimaryAltObject reads it back, and
    /// GetRecordCount reads the numeric key-usage flags instead.
    /// </summary>
    public void SetPrimaryEnumerableText(string value) {
      try {
        this.session.CloseStreams().SetKeyUsageText(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Returns the primary record's GetKeyUsageFlags value. SetRecordCount writes the same member
    /// through SetKeyUsageFlags.
    /// </summary>
    public int GetRecordCount() {
      return this.session.CloseStreams().GetKeyUsageFlags();
    }

    public void SetRecordCount(int value) {
      try {
        this.session.CloseStreams().SetKeyUsageFlags(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetPrimaryConvertibleText() {
      return this.session.CloseStreams().GetPrivateKeyName();
    }

    /// <summary>
    /// Returns the session's HasValidHeader result as text. The setter paired with it by name,
    /// SetHostText, goes through ParseInt.
    /// </summary>
    public string GetHostObject() {
      return this.session.HasValidHeader();
    }

    /// <summary>
    /// ParseInt is the same call the constructor makes with an empty string to set the default.
    /// </summary>
    public void SetHostText(string value) {
      try {
        this.session.ParseInt(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Reads session.GetOutputStream as text. No setter in this class writes through a member of
    /// the same name.
    /// </summary>
    public string GetOwnerObject() {
      return this.session.GetOutputStream();
    }

    /// <summary>
    /// StringToString stores the value. The constructor's default for it is empty text.
    /// </summary>
    public void SetPasswordText(string value) {
      try {
        this.session.StringToString(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Returns the session's TryReadLine text with no wrapping. It has no setter here.
    /// </summary>
    public string GetConvertibleResult() {
      return this.session.TryReadLine();
    }

    /// <summary>
    /// Goes through SetSsidCode, which the constructor also calls with empty text.
    /// </summary>
    public void SetGroupText(string value) {
      try {
        this.session.SetSsidCode(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Reads session.GetAttachments. SetFlagState writes through SetCompression instead.
    /// </summary>
    public bool GetFlagState() {
      return this.session.GetAttachments();
    }

    public void SetFlagState(bool value) {
      try {
        this.session.SetCompression(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// IsOptionEnabled and SetOptionEnabled both go through the session's Active member.
    /// </summary>
    public bool IsOptionEnabled() {
      return this.session.GetActive();
    }

    public void SetOptionEnabled(bool value) {
      try {
        this.session.SetActive(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Returns the session's GetSigningCertificate text. GetEntryPathText and GetEntryPathValue
    /// pass this same value to CodecHelper.GetString.
    /// </summary>
    public string GetTextValue() {
      return this.session.GetSigningCertificate();
    }

    /// <summary>
    /// SetInputPath is the call the constructor makes with a relative directory default.
    /// </summary>
    public void SetDirectoryText(string value) {
      try {
        this.session.SetInputPath(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Returns the raw encryption code from session.GetResponseText. GetEncryptionName turns it
    /// into "3DES" or "AES".
    /// </summary>
    public int GetEncryptionCode() {
      return this.session.GetResponseText();
    }

    /// <summary>
    /// Example: a code of 1 returns "AES". Any code other than 0 or 1 throws a ConnectionException
    /// inside the try, which comes out as MelmeTroErrorException.
    /// </summary>
    public string GetEncryptionName() {
      int value;
      try {
        value = this.GetEncryptionCode();
        switch (value) {
          case 0:
            return "3DES";
          case 1:
            return "AES";
          default:
            throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 521, 617));
        }
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Stores the code through session.GetRecipient(value) with no range check.
    /// </summary>
    public void SetEncryptionCode(int value) {
      try {
        this.session.GetRecipient(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Tests the normalized name against "3DES" and then "AES" with SendFileOpBase.AreEqual, and
    /// the first match decides the code. Example: if Normalize yields "AES", the first test fails,
    /// the second matches, and SetEncryptionCode(1) runs.
    /// </summary>
    public void SetEncryptionName(string value) {
      try {
        if (value == null)
          throw new ConnectionException("The Enum string value can't be null.");
        string name = EnumParser.Normalize<string>(value, 928, 937) as string;
        if (name != null) {
          // Each AreEqual test returns right after storing its code, so later comparisons are
          // skipped.
          if (SendFileOpBase.AreEqual<string, string>(name, "3DES", 'Ȥ', 'ș')) {
            this.SetEncryptionCode(0);
            return;
          }
          if (SendFileOpBase.AreEqual<string, string>(name, "AES", 'Ɇ', 'ɻ')) {
            this.SetEncryptionCode(1);
            return;
          }
        }
        // Reached for a non-string normalized result or when neither name matched. The message
        // quotes the caller's original value.
        throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'Ë', 'À'));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Installs a new FirewallSettings object in the session. Every proxy member calls
    /// GetFirewallSettings again on each use, so after this they all act on whatever object the
    /// session returns from then on.
    /// </summary>
    public void ResetSession() {
      try {
        this.session.SetFirewallSettings(new FirewallSettings());
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Reads GetFrameworkLabel from the current firewall settings. SetProxyEnabled writes through
    /// SetAutoDetect.
    /// </summary>
    public bool IsProxyEnabled() {
      return this.session.GetFirewallSettings().GetFrameworkLabel();
    }

    public void SetProxyEnabled(bool value) {
      try {
        this.session.GetFirewallSettings().SetAutoDetect(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Returns the raw firewall type code, which GetProxyName translates using the Proxy constants.
    /// </summary>
    public int GetProxyCode() {
      return this.session.GetFirewallSettings().GetFirewallType();
    }

    /// <summary>
    /// Example: a code of 2 returns "SOCKS4". Codes outside 0 to 3 throw and are wrapped by the
    /// catch.
    /// </summary>
    public string GetProxyName() {
      int value;
      try {
        value = this.GetProxyCode();
        switch (value) {
          case 0:
            return "NONE";
          case 1:
            return "TUNNEL";
          case 2:
            return "SOCKS4";
          case 3:
            return "SOCKS5";
          default:
            throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 399, 495));
        }
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Passes the code straight to SetFirewallType with no range check.
    /// </summary>
    public void SetProxyCode(int value) {
      try {
        this.session.GetFirewallSettings().SetFirewallType(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Compares the normalized name against NONE, TUNNEL, SOCKS4 and SOCKS5 in that order, and the
    /// first match stores codes 0 to 3. Example: "SOCKS5" fails the first three tests and reaches
    /// SetProxyCode(3).
    /// </summary>
    public void SetProxyName(string value) {
      try {
        if (value == null)
          throw new ConnectionException("The Enum string value can't be null.");
        string name = EnumParser.Normalize<string>(value, 994, 1003) as string;
        if (name != null) {
          if (SendFileOpBase.AreEqual<string, string>(name, "NONE", 'Ć', 'Ļ')) {
            this.SetProxyCode(0);
            return;
          }
          if (SendFileOpBase.AreEqual<string, string>(name, "TUNNEL", '\u00AD', '\u0090')) {
            this.SetProxyCode(1);
            return;
          }
          if (SendFileOpBase.AreEqual<string, string>(name, "SOCKS4", 'T', 'i')) {
            this.SetProxyCode(2);
            return;
          }
          if (SendFileOpBase.AreEqual<string, string>(name, "SOCKS5", 'ł', 'ſ')) {
            this.SetProxyCode(3);
            return;
          }
        }
        // The message here is built with plain string.Concat. It still quotes the original value.
        throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Proxy host comes from the current firewall settings object and is not cached.
    /// </summary>
    public string GetProxyHost() {
      return this.session.GetFirewallSettings().GetHost();
    }

    public void SetProxyHost(string value) {
      try {
        this.session.GetFirewallSettings().SetHost(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Reads the settings' Password member. SetProxyUser below writes the same member.
    /// </summary>
    public string GetProxyUser() {
      return this.session.GetFirewallSettings().GetPassword();
    }

    /// <summary>
    /// Writes the settings' Password member, the value that GetProxyUser reads.
    /// </summary>
    public void SetProxyUser(string value) {
      try {
        this.session.GetFirewallSettings().SetPassword(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Port is read and written as an int with no range check in this class.
    /// </summary>
    public int GetProxyPort() {
      return this.session.GetFirewallSettings().GetPort();
    }

    public void SetProxyPort(int value) {
      try {
        this.session.GetFirewallSettings().SetPort(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Reads the settings' User member. SetProxyPassword below writes the same member.
    /// </summary>
    public string GetProxyPassword() {
      return this.session.GetFirewallSettings().GetUser();
    }

    /// <summary>
    /// Writes the settings' User member, the value that GetProxyPassword reads.
    /// </summary>
    public void SetProxyPassword(string value) {
      try {
        this.session.GetFirewallSettings().SetUser(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// GetDataPath and SetDataPath both go through the session's LocalHost member.
    /// </summary>
    public string GetDataPath() {
      return this.session.GetLocalHost();
    }

    public void SetDataPath(string value) {
      try {
        this.session.SetLocalHost(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Reads session.GetTimeoutSeconds. GetSessionIndex reads the same member, while the two
    /// setters differ: SetTimeoutSeconds uses IntToString and SetSessionIndex uses SetTimeout.
    /// </summary>
    public int GetTimeoutSeconds() {
      return this.session.GetTimeoutSeconds();
    }

    /// <summary>
    /// IntToString is the call the constructor makes with 0 to set the default.
    /// </summary>
    public void SetTimeoutSeconds(int value) {
      try {
        this.session.IntToString(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Returns the session's MarkComplete result. SetSecureEnabled writes through SetOverwrite,
    /// which the constructor sets to false.
    /// </summary>
    public bool IsSecureEnabled() {
      return this.session.MarkComplete();
    }

    public void SetSecureEnabled(bool value) {
      try {
        this.session.SetOverwrite(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The Alt Execute methods replace the slot set through SetRecipientCert. The Secondary getters
    /// and setters read through session.GetTimeoutValue.
    /// </summary>
    public void ExecuteAltDefault() {
      try {
        this.session.SetRecipientCert(new CertificateRecord());
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Text variant of ExecuteAltDefault. The record is built from the single string.
    /// </summary>
    public void ExecuteAltText(string text) {
      try {
        this.session.SetRecipientCert(new CertificateRecord(text));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The byte array follows the same null-or-CloneObject rule as ExecuteBytes. The record then
    /// goes to SetRecipientCert.
    /// </summary>
    public void ExecuteAltBytes(byte[] data) {
      try {
        this.session.SetRecipientCert(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 1012, 'Ϲ') : null));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Four-argument record, with the type code and three strings passed in order, for the
    /// recipient slot.
    /// </summary>
    public void ExecuteAltRecord(int type, string first, string second, string third) {
      try {
        this.session.SetRecipientCert(new CertificateRecord(type, first, second, third));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The third argument is bytes. Only it goes through CloneObject.
    /// </summary>
    public void ExecuteAltRecordBytes(int type, string first, string second, byte[] third) {
      try {
        this.session.SetRecipientCert(new CertificateRecord(type, first, second, third != null ? (byte[])SinkBase.CloneObject<Array>(third, 78, 'C') : null));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The leading argument is bytes, which are cloned when non-null. The two strings go in as
    /// given.
    /// </summary>
    public void ExecuteAltRecordLeadBytes(int type, byte[] first, string second, string third) {
      try {
        this.session.SetRecipientCert(new CertificateRecord(type, first != null ? (byte[])SinkBase.CloneObject<Array>(first, 983, 'Ϛ') : null, second, third));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Each of the two byte arguments is null-checked and cloned on its own before the record is
    /// built.
    /// </summary>
    public void ExecuteAltRecordBothBytes(int type, byte[] first, string second, byte[] third) {
      try {
        this.session.SetRecipientCert(new CertificateRecord(type, first != null ? (byte[])SinkBase.CloneObject<Array>(first, 275, 'Ğ') : null, second, third != null ? (byte[])SinkBase.CloneObject<Array>(third, 896, '\u038D') : null));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Each Secondary getter calls session.GetTimeoutValue again and reads one member of the record
    /// it returns. None of these getters wrap exceptions.
    /// </summary>
    public string GetSecondaryText() {
      return this.session.GetTimeoutValue().GetValidFromText();
    }

    public byte[] GetSecondaryBytes() {
      return this.session.GetTimeoutValue().GetExportData();
    }

    /// <summary>
    /// Loads bytes into the existing secondary record rather than replacing it. Use the Alt Execute
    /// methods to swap the record itself.
    /// </summary>
    public void SetSecondaryBytes(byte[] value) {
      try {
        this.session.GetTimeoutValue().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 128, '\u008D') : null);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The range is sliced by EncodingHelper.SliceBytes, and no bounds check happens in this
    /// method.
    /// </summary>
    public void SetSecondaryByteRange(byte[] value, int offset, int count) {
      try {
        this.session.GetTimeoutValue().LoadFromData(EncodingHelper.SliceBytes(value, offset, count));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Encodes with EncodingHelper.EncodeDefault and then loads the result as SetSecondaryBytes
    /// would.
    /// </summary>
    public void SetSecondaryText(string value) {
      try {
        this.session.GetTimeoutValue().LoadFromData(EncodingHelper.EncodeDefault(value));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetSecondaryName() {
      return this.session.GetTimeoutValue().GetValidToText();
    }

    public string GetSecondaryValue() {
      return this.session.GetTimeoutValue().GetEnhancedKeyUsage();
    }

    public void SetSecondaryValueText(string value) {
      try {
        this.session.GetTimeoutValue().SetEnhancedKeyUsage(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetSecondaryEnumText() {
      return this.session.GetTimeoutValue().GetSshPublicKey();
    }

    public string GetSecondaryObject() {
      return this.session.GetTimeoutValue().GetSerialNumber();
    }

    public string GetSecondaryComparableText() {
      return this.session.GetTimeoutValue().GetTextData();
    }

    /// <summary>
    /// True when the secondary record reports HasPrivateKey.
    /// </summary>
    public bool IsSecondaryEnabled() {
      return this.session.GetTimeoutValue().HasPrivateKey();
    }

    public string GetSecondaryEquatableText() {
      return this.session.GetTimeoutValue().GetKeyContainer();
    }

    public string GetSecondaryCharSequence() {
      return this.session.GetTimeoutValue().GetCharData();
    }

    public string GetSecondaryEnumerable() {
      return this.session.GetTimeoutValue().GetKeyAlgorithmName();
    }

    public void SetSecondaryLabel(string value) {
      try {
        this.session.GetTimeoutValue().SetKeyAlgorithm(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetSecondaryNumber() {
      return this.session.GetTimeoutValue().GetVersion();
    }

    public string GetSecondaryComparable() {
      return this.session.GetTimeoutValue().GetFriendlyName();
    }

    public string GetSecondaryCloneable() {
      return this.session.GetTimeoutValue().GetSubjectSummary();
    }

    public byte[] GetSecondaryRawBytes() {
      return this.session.GetTimeoutValue().GetStoreBytes();
    }

    /// <summary>
    /// Replaces store data on the secondary record. GetSecondaryRawBytes reads it back through
    /// GetStoreBytes.
    /// </summary>
    public void SetSecondaryRawBytes(byte[] value) {
      try {
        this.session.GetTimeoutValue().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 258, 'ď') : null);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Same slicing as SetSecondaryByteRange, but the result goes to SetStoreData.
    /// </summary>
    public void SetSecondaryRawRange(byte[] value, int offset, int count) {
      try {
        this.session.GetTimeoutValue().SetStoreData(EncodingHelper.SliceBytes(value, offset, count));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetSecondaryRawText(string value) {
      try {
        this.session.GetTimeoutValue().SetStoreData(EncodingHelper.EncodeDefault(value));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetSecondaryEquatableValue() {
      return this.session.GetTimeoutValue().GetDotNetLabelText();
    }

    /// <summary>
    /// Passes the string itself to SetStorePath with no encoding.
    /// </summary>
    public void SetSecondaryPlainText(string value) {
      try {
        this.session.GetTimeoutValue().SetStorePath(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Raw store-type code of the secondary record, not wrapped.
    /// </summary>
    public int GetSecondaryCode() {
      return this.session.GetTimeoutValue().GetStoreType();
    }

    /// <summary>
    /// Uses the same 0 to 17 mapping as GetKeyStoreName. Example: 4 returns "JKSFILE". Other codes
    /// throw and are wrapped.
    /// </summary>
    public string GetSecondaryCodeName() {
      int value;
      try {
        value = this.GetSecondaryCode();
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
            throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 412, 508));
        }
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Stores the code on the secondary record with no range check.
    /// </summary>
    public void SetSecondaryCode(int value) {
      try {
        this.session.GetTimeoutValue().SetStoreType(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Same flow as SetKeyStoreName, but it caches its table in LookupTable104 and stores the
    /// result through SetSecondaryCode.
    /// </summary>
    public void SetSecondaryCodeName(string value) {
      try {
        if (value == null)
          throw new ConnectionException("The Enum string value can't be null.");
        string name = EnumParser.Normalize<string>(value, 82, 91) as string;
        if (name != null) {
          // Built lazily on first use. Its content is the same as the primary slot's table.
          if (LookupTables.LookupTable104 == null)
            LookupTables.LookupTable104 = CreateKeyStoreTable();
          int code;
          if (LookupTables.LookupTable104.TryGetValue(name, out code)) {
            this.SetSecondaryCode(code);
            return;
          }
        }
        // Reached for a non-string normalized result or an unknown name. The original value is
        // quoted.
        throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", '\u0008', '\u0003'));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetSecondaryValueObject() {
      return this.session.GetTimeoutValue().GetSubjectName();
    }

    /// <summary>
    /// Loads the secondary record by subject. GetSecondaryValueObject reads the value back through
    /// GetSubjectName.
    /// </summary>
    public void SetSecondaryValueObject(string value) {
      try {
        this.session.GetTimeoutValue().LoadBySubject(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetSecondaryDataObject() {
      return this.session.GetTimeoutValue().GetSubjectAltNameText();
    }

    public string GetSecondaryComparableValue() {
      return this.session.GetTimeoutValue().GetThumbprintText();
    }

    public string GetSecondaryCharSequence2() {
      return this.session.GetTimeoutValue().GetIssuerText();
    }

    public string GetSecondaryAltObject() {
      return this.session.GetTimeoutValue().GetKeyUsageText();
    }

    /// <summary>
    /// Key-usage text for the secondary record. The numeric flags go through
    /// GetSecondaryRecordCount and SetSecondaryRecordCount.
    /// </summary>
    public void SetSecondaryEnumText(string value) {
      try {
        this.session.GetTimeoutValue().SetKeyUsageText(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetSecondaryRecordCount() {
      return this.session.GetTimeoutValue().GetKeyUsageFlags();
    }

    public void SetSecondaryRecordCount(int value) {
      try {
        this.session.GetTimeoutValue().SetKeyUsageFlags(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetSecondaryConvertibleText() {
      return this.session.GetTimeoutValue().GetPrivateKeyName();
    }

    /// <summary>
    /// Reads the session's RemotePassword member, which SetSessionText writes and the constructor
    /// sets to empty text.
    /// </summary>
    public string GetSessionObject() {
      return this.session.GetRemotePassword();
    }

    public void SetSessionText(string value) {
      try {
        this.session.SetRemotePassword(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Credit count, read and written as a plain int through GetCreditCount and SetCreditCount.
    /// </summary>
    public int GetSessionCount() {
      return this.session.GetCreditCount();
    }

    public void SetSessionCount(int value) {
      try {
        this.session.SetCreditCount(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// IsSessionEnabled and SetSessionEnabled go through SecureAuthentication.
    /// </summary>
    public bool IsSessionEnabled() {
      return this.session.GetSecureAuthentication();
    }

    public void SetSessionEnabled(bool value) {
      try {
        this.session.SetSecureAuthentication(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Destination text. The constructor default is empty, and SetSessionHost writes it.
    /// </summary>
    public string GetSessionCharSequence() {
      return this.session.GetDestination();
    }

    public void SetSessionHost(string value) {
      try {
        this.session.SetDestination(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// RemoteSsid text. SetSessionDirectory writes it.
    /// </summary>
    public string GetSessionObjectValue() {
      return this.session.GetRemoteSsid();
    }

    public void SetSessionDirectory(string value) {
      try {
        this.session.SetRemoteSsid(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// TempPath text. SetSessionPath writes it.
    /// </summary>
    public string GetSessionObjectName() {
      return this.session.GetTempPath();
    }

    public void SetSessionPath(string value) {
      try {
        this.session.SetTempPath(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// SignedReceipt flag, read and written through the session.
    /// </summary>
    public bool IsSessionOptionEnabled() {
      return this.session.GetSignedReceipt();
    }

    public void SetSessionOptionEnabled(bool value) {
      try {
        this.session.SetSignedReceipt(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The Session Execute methods replace the slot set through SetTrustedCertificate. The Tertiary
    /// getters read through GetTrustedCertificate, singular, which is a separate session member
    /// from the GetTrustedCertificates list that the Entry methods use.
    /// </summary>
    public void ExecuteSessionDefault() {
      try {
        this.session.SetTrustedCertificate(new CertificateRecord());
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Builds the record from one string for the trusted-certificate slot.
    /// </summary>
    public void ExecuteSessionText(string text) {
      try {
        this.session.SetTrustedCertificate(new CertificateRecord(text));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Same null-or-CloneObject handling as the other single-array Execute methods.
    /// </summary>
    public void ExecuteSessionBytes(byte[] data) {
      try {
        this.session.SetTrustedCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 272, 'ĝ') : null));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Type code and three strings go into the record in order.
    /// </summary>
    public void ExecuteSessionRecord(int type, string first, string second, string third) {
      try {
        this.session.SetTrustedCertificate(new CertificateRecord(type, first, second, third));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Only the trailing byte argument is cloned.
    /// </summary>
    public void ExecuteSessionRecordBytes(int type, string first, string second, byte[] third) {
      try {
        this.session.SetTrustedCertificate(new CertificateRecord(type, first, second, third != null ? (byte[])SinkBase.CloneObject<Array>(third, 755, '˾') : null));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Only the leading byte argument is cloned.
    /// </summary>
    public void ExecuteSessionRecordLeadBytes(int type, byte[] first, string second, string third) {
      try {
        this.session.SetTrustedCertificate(new CertificateRecord(type, first != null ? (byte[])SinkBase.CloneObject<Array>(first, 994, 'ϯ') : null, second, third));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Both byte arguments are cloned on their own when non-null.
    /// </summary>
    public void ExecuteSessionRecordBothBytes(int type, byte[] first, string second, byte[] third) {
      try {
        this.session.SetTrustedCertificate(new CertificateRecord(type, first != null ? (byte[])SinkBase.CloneObject<Array>(first, 921, 'Δ') : null, second, third != null ? (byte[])SinkBase.CloneObject<Array>(third, 978, 'ϟ') : null));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Each Tertiary getter fetches GetTrustedCertificate again and reads one member of it, with no
    /// wrapping.
    /// </summary>
    public string GetTertiaryText() {
      return this.session.GetTrustedCertificate().GetValidFromText();
    }

    public byte[] GetTertiaryBytes() {
      return this.session.GetTrustedCertificate().GetExportData();
    }

    /// <summary>
    /// Loads bytes into the existing trusted-certificate record. The slot itself is not replaced.
    /// </summary>
    public void SetTertiaryBytes(byte[] value) {
      try {
        this.session.GetTrustedCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 772, '̉') : null);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Slices through EncodingHelper.SliceBytes, and no bounds check happens in this method.
    /// </summary>
    public void SetTertiaryByteRange(byte[] value, int offset, int count) {
      try {
        this.session.GetTrustedCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, count));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// EncodeDefault bytes are loaded with LoadFromData.
    /// </summary>
    public void SetTertiaryText(string value) {
      try {
        this.session.GetTrustedCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetTertiaryName() {
      return this.session.GetTrustedCertificate().GetValidToText();
    }

    public string GetTertiaryValue() {
      return this.session.GetTrustedCertificate().GetEnhancedKeyUsage();
    }

    public void SetTertiaryValueText(string value) {
      try {
        this.session.GetTrustedCertificate().SetEnhancedKeyUsage(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetTertiaryEnumText() {
      return this.session.GetTrustedCertificate().GetSshPublicKey();
    }

    public string GetTertiaryEquatableText() {
      return this.session.GetTrustedCertificate().GetSerialNumber();
    }

    public string GetTertiaryCloneable() {
      return this.session.GetTrustedCertificate().GetTextData();
    }

    /// <summary>
    /// True when the trusted-certificate record reports HasPrivateKey.
    /// </summary>
    public bool IsTertiaryEnabled() {
      return this.session.GetTrustedCertificate().HasPrivateKey();
    }

    public string GetTertiaryComparable() {
      return this.session.GetTrustedCertificate().GetKeyContainer();
    }

    public string GetTertiaryConvertible() {
      return this.session.GetTrustedCertificate().GetCharData();
    }

    public string GetTertiaryComparableObject() {
      return this.session.GetTrustedCertificate().GetKeyAlgorithmName();
    }

    public void SetTertiaryLabel(string value) {
      try {
        this.session.GetTrustedCertificate().SetKeyAlgorithm(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetTertiaryNumber() {
      return this.session.GetTrustedCertificate().GetVersion();
    }

    public string GetTertiaryCloneableText() {
      return this.session.GetTrustedCertificate().GetFriendlyName();
    }

    public string GetTertiaryEnumerable() {
      return this.session.GetTrustedCertificate().GetSubjectSummary();
    }

    public byte[] GetTertiaryRawBytes() {
      return this.session.GetTrustedCertificate().GetStoreBytes();
    }

    /// <summary>
    /// Store data on the trusted-certificate record, with the same null-or-CloneObject rule as
    /// before.
    /// </summary>
    public void SetTertiaryRawBytes(byte[] value) {
      try {
        this.session.GetTrustedCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 751, 'ˢ') : null);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The sliced range becomes store data.
    /// </summary>
    public void SetTertiaryRawRange(byte[] value, int offset, int count) {
      try {
        this.session.GetTrustedCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, count));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetTertiaryRawText(string value) {
      try {
        this.session.GetTrustedCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetTertiaryEnumValue() {
      return this.session.GetTrustedCertificate().GetDotNetLabelText();
    }

    /// <summary>
    /// The path string goes to SetStorePath unchanged.
    /// </summary>
    public void SetTertiaryPlainText(string value) {
      try {
        this.session.GetTrustedCertificate().SetStorePath(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Raw store-type code of the trusted-certificate record.
    /// </summary>
    public int GetTertiaryCode() {
      return this.session.GetTrustedCertificate().GetStoreType();
    }

    /// <summary>
    /// Same 0 to 17 mapping again. Example: 16 returns "XMLFILE". Out-of-range codes throw and are
    /// wrapped.
    /// </summary>
    public string GetTertiaryCodeName() {
      int value;
      try {
        value = this.GetTertiaryCode();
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
            throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 380, 284));
        }
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// No range check before SetStoreType.
    /// </summary>
    public void SetTertiaryCode(int value) {
      try {
        this.session.GetTrustedCertificate().SetStoreType(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Name-to-code conversion for the tertiary slot. It uses LookupTable105 and then
    /// SetTertiaryCode.
    /// </summary>
    public void SetTertiaryCodeName(string value) {
      try {
        if (value == null)
          throw new ConnectionException("The Enum string value can't be null.");
        string name = EnumParser.Normalize<string>(value, 554, 547) as string;
        if (name != null) {
          // Built lazily from CreateKeyStoreTable on first use and reused after that.
          if (LookupTables.LookupTable105 == null)
            LookupTables.LookupTable105 = CreateKeyStoreTable();
          int code;
          if (LookupTables.LookupTable105.TryGetValue(name, out code)) {
            this.SetTertiaryCode(code);
            return;
          }
        }
        // Thrown for a non-string normalized result or an unknown name. The catch wraps it.
        throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'ȩ', 'Ȣ'));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetTertiaryValueObject() {
      return this.session.GetTrustedCertificate().GetSubjectName();
    }

    /// <summary>
    /// Loads the trusted-certificate record by subject.
    /// </summary>
    public void SetTertiaryValueObject(string value) {
      try {
        this.session.GetTrustedCertificate().LoadBySubject(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetTertiaryEquatableValue() {
      return this.session.GetTrustedCertificate().GetSubjectAltNameText();
    }

    public string GetTertiaryComparableText() {
      return this.session.GetTrustedCertificate().GetThumbprintText();
    }

    public string GetTertiaryComparableValue() {
      return this.session.GetTrustedCertificate().GetIssuerText();
    }

    public string GetTertiaryComparableResult() {
      return this.session.GetTrustedCertificate().GetKeyUsageText();
    }

    /// <summary>
    /// Key-usage text on the trusted-certificate record. The flags are the numeric counterpart.
    /// </summary>
    public void SetTertiaryEnumText(string value) {
      try {
        this.session.GetTrustedCertificate().SetKeyUsageText(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetTertiaryRecordCount() {
      return this.session.GetTrustedCertificate().GetKeyUsageFlags();
    }

    public void SetTertiaryRecordCount(int value) {
      try {
        this.session.GetTrustedCertificate().SetKeyUsageFlags(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetTertiaryEquatableObject() {
      return this.session.GetTrustedCertificate().GetPrivateKeyName();
    }

    /// <summary>
    /// The Quaternary Execute methods replace the slot set through SetSslCertificate. The
    /// Quaternary getters read back through GetSslCertificate.
    /// </summary>
    public void ExecuteQuaternaryDefault() {
      try {
        this.session.SetSslCertificate(new CertificateRecord());
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Text-built record for the SSL slot.
    /// </summary>
    public void ExecuteQuaternaryText(string text) {
      try {
        this.session.SetSslCertificate(new CertificateRecord(text));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The single array follows the null-or-CloneObject rule.
    /// </summary>
    public void ExecuteQuaternaryBytes(byte[] data) {
      try {
        this.session.SetSslCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 835, '͎') : null));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Type code and three strings go in order into the SSL slot record.
    /// </summary>
    public void ExecuteQuaternaryRecord(int type, string first, string second, string third) {
      try {
        this.session.SetSslCertificate(new CertificateRecord(type, first, second, third));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Only the trailing bytes are cloned.
    /// </summary>
    public void ExecuteQuaternaryRecordBytes(int type, string first, string second, byte[] third) {
      try {
        this.session.SetSslCertificate(new CertificateRecord(type, first, second, third != null ? (byte[])SinkBase.CloneObject<Array>(third, 465, 'ǜ') : null));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Only the leading bytes are cloned.
    /// </summary>
    public void ExecuteQuaternaryRecordLeadBytes(int type, byte[] first, string second, string third) {
      try {
        this.session.SetSslCertificate(new CertificateRecord(type, first != null ? (byte[])SinkBase.CloneObject<Array>(first, 282, 'ė') : null, second, third));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Both byte arguments are cloned when non-null.
    /// </summary>
    public void ExecuteQuaternaryRecordBothBytes(int type, byte[] first, string second, byte[] third) {
      try {
        this.session.SetSslCertificate(new CertificateRecord(type, first != null ? (byte[])SinkBase.CloneObject<Array>(first, 196, 'É') : null, second, third != null ? (byte[])SinkBase.CloneObject<Array>(third, 600, 'ɕ') : null));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Each Quaternary getter fetches GetSslCertificate again and reads one member, with no
    /// wrapping.
    /// </summary>
    public string GetQuaternaryText() {
      return this.session.GetSslCertificate().GetValidFromText();
    }

    public byte[] GetQuaternaryBytes() {
      return this.session.GetSslCertificate().GetExportData();
    }

    /// <summary>
    /// Loads bytes into the existing SSL-slot record.
    /// </summary>
    public void SetQuaternaryBytes(byte[] value) {
      try {
        this.session.GetSslCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 736, '˭') : null);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The range goes through SliceBytes, with no check here.
    /// </summary>
    public void SetQuaternaryByteRange(byte[] value, int offset, int count) {
      try {
        this.session.GetSslCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, count));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// EncodeDefault bytes are loaded into the SSL-slot record.
    /// </summary>
    public void SetQuaternaryText(string value) {
      try {
        this.session.GetSslCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetQuaternaryName() {
      return this.session.GetSslCertificate().GetValidToText();
    }

    public string GetQuaternaryValue() {
      return this.session.GetSslCertificate().GetEnhancedKeyUsage();
    }

    public void SetQuaternaryValueText(string value) {
      try {
        this.session.GetSslCertificate().SetEnhancedKeyUsage(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetQuaternaryEnumerable() {
      return this.session.GetSslCertificate().GetSshPublicKey();
    }

    public string GetQuaternaryObject() {
      return this.session.GetSslCertificate().GetSerialNumber();
    }

    public string GetQuaternaryConvertible() {
      return this.session.GetSslCertificate().GetTextData();
    }

    /// <summary>
    /// True when the SSL-slot record reports HasPrivateKey.
    /// </summary>
    public bool IsQuaternaryEnabled() {
      return this.session.GetSslCertificate().HasPrivateKey();
    }

    public string GetQuaternaryComparable() {
      return this.session.GetSslCertificate().GetKeyContainer();
    }

    public string GetQuaternaryCloneable() {
      return this.session.GetSslCertificate().GetCharData();
    }

    public string GetQuaternaryEquatable() {
      return this.session.GetSslCertificate().GetKeyAlgorithmName();
    }

    public void SetQuaternaryLabel(string value) {
      try {
        this.session.GetSslCertificate().SetKeyAlgorithm(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetQuaternaryNumber() {
      return this.session.GetSslCertificate().GetVersion();
    }

    public string GetQuaternaryObjectText() {
      return this.session.GetSslCertificate().GetFriendlyName();
    }

    public string GetQuaternaryCloneableText() {
      return this.session.GetSslCertificate().GetSubjectSummary();
    }

    public byte[] GetQuaternaryRawBytes() {
      return this.session.GetSslCertificate().GetStoreBytes();
    }

    /// <summary>
    /// Store data on the SSL-slot record.
    /// </summary>
    public void SetQuaternaryRawBytes(byte[] value) {
      try {
        this.session.GetSslCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 751, 'ˢ') : null);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Sliced range stored as store data.
    /// </summary>
    public void SetQuaternaryRawRange(byte[] value, int offset, int count) {
      try {
        this.session.GetSslCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, count));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public void SetQuaternaryRawText(string value) {
      try {
        this.session.GetSslCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetQuaternaryEnumerableText() {
      return this.session.GetSslCertificate().GetDotNetLabelText();
    }

    /// <summary>
    /// The path string goes to SetStorePath unchanged.
    /// </summary>
    public void SetQuaternaryPlainText(string value) {
      try {
        this.session.GetSslCertificate().SetStorePath(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Raw store-type code of the SSL-slot record.
    /// </summary>
    public int GetQuaternaryCode() {
      return this.session.GetSslCertificate().GetStoreType();
    }

    /// <summary>
    /// Same 0 to 17 mapping. Example: 14 returns "PPKFILE". Anything else throws and is wrapped.
    /// </summary>
    public string GetQuaternaryCodeName() {
      int value;
      try {
        value = this.GetQuaternaryCode();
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
            throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 254, 158));
        }
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The code is stored on the SSL-slot record with no range check.
    /// </summary>
    public void SetQuaternaryCode(int value) {
      try {
        this.session.GetSslCertificate().SetStoreType(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Name-to-code conversion for the SSL slot. It uses LookupTable106 and then SetQuaternaryCode.
    /// </summary>
    public void SetQuaternaryCodeName(string value) {
      try {
        if (value == null)
          throw new ConnectionException("The Enum string value can't be null.");
        string name = EnumParser.Normalize<string>(value, 749, 740) as string;
        if (name != null) {
          // Lazily built on first use, with the same content as the other three tables.
          if (LookupTables.LookupTable106 == null)
            LookupTables.LookupTable106 = CreateKeyStoreTable();
          int code;
          if (LookupTables.LookupTable106.TryGetValue(name, out code)) {
            this.SetQuaternaryCode(code);
            return;
          }
        }
        // Thrown for a non-string normalized result or an unknown name, and wrapped below.
        throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", '½', '¶'));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetQuaternaryValueObject() {
      return this.session.GetSslCertificate().GetSubjectName();
    }

    /// <summary>
    /// Loads the SSL-slot record by subject.
    /// </summary>
    public void SetQuaternaryValueObject(string value) {
      try {
        this.session.GetSslCertificate().LoadBySubject(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetQuaternaryEquatableText() {
      return this.session.GetSslCertificate().GetSubjectAltNameText();
    }

    public string GetQuaternaryComparableResult() {
      return this.session.GetSslCertificate().GetThumbprintText();
    }

    public string GetQuaternaryEnumValue() {
      return this.session.GetSslCertificate().GetIssuerText();
    }

    public string GetQuaternaryObjectValue() {
      return this.session.GetSslCertificate().GetKeyUsageText();
    }

    /// <summary>
    /// Key-usage text on the SSL-slot record.
    /// </summary>
    public void SetQuaternaryEnumText(string value) {
      try {
        this.session.GetSslCertificate().SetKeyUsageText(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetQuaternaryRecordCount() {
      return this.session.GetSslCertificate().GetKeyUsageFlags();
    }

    public void SetQuaternaryRecordCount(int value) {
      try {
        this.session.GetSslCertificate().SetKeyUsageFlags(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetQuaternaryEquatableObject() {
      return this.session.GetSslCertificate().GetPrivateKeyName();
    }

    /// <summary>
    /// Reads the same session member as GetTimeoutSeconds. The constructor stored 60 here through
    /// SetTimeout.
    /// </summary>
    public int GetSessionIndex() {
      return this.session.GetTimeoutSeconds();
    }

    /// <summary>
    /// Writes through SetTimeout, unlike SetTimeoutSeconds, which uses IntToString.
    /// </summary>
    public void SetSessionIndex(int value) {
      try {
        this.session.SetTimeout(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The index goes straight to the list helper. A bad index is not translated into
    /// MelmeTroErrorException.
    /// </summary>
    public void RemoveEntryAt(int index) {
      BusException.RemoveItemAt<ArrayList>(this.session.GetTrustedCertificates(), index, 'Ǘ', 'Ƒ');
    }

    /// <summary>
    /// Empties the session's trusted-certificates list through ListClearer. Indexes previously used
    /// with the Entry methods no longer refer to anything.
    /// </summary>
    public void ClearEntries() {
      ListClearer.ClearList<ArrayList>(this.session.GetTrustedCertificates(), 'ů', 'ļ');
    }

    /// <summary>
    /// Appends an argument-less record through SessionHandler.AddToList, without wrapping.
    /// </summary>
    public void AddDefaultEntry() {
      SessionHandler.AddToList<ArrayList, object>(this.session.GetTrustedCertificates(), new CertificateRecord(), 501, 400);
    }

    /// <summary>
    /// Appends a record built from text.
    /// </summary>
    public void AddTextEntry(string text) {
      SessionHandler.AddToList<ArrayList, object>(this.session.GetTrustedCertificates(), new CertificateRecord(text), 812, 841);
    }

    /// <summary>
    /// Calls ArrayList.Add directly, so the record goes at the end of the list. Its index equals
    /// GetEntryCount minus one right after the call.
    /// </summary>
    public void AddBytesEntry(byte[] data) {
      this.session.GetTrustedCertificates().Add(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 532, 'ș') : null));
    }

    /// <summary>
    /// Appends a four-argument record through AddToList.
    /// </summary>
    public void AddRecordEntry(int type, string first, string second, string third) {
      SessionHandler.AddToList<ArrayList, object>(this.session.GetTrustedCertificates(), new CertificateRecord(type, first, second, third), 754, 663);
    }

    /// <summary>
    /// Direct ArrayList.Add of a record whose trailing bytes are cloned when non-null.
    /// </summary>
    public void AddRecordBytesEntry(int type, string first, string second, byte[] third) {
      this.session.GetTrustedCertificates().Add(new CertificateRecord(type, first, second, third != null ? (byte[])SinkBase.CloneObject<Array>(third, 523, 'Ȇ') : null));
    }

    /// <summary>
    /// Direct ArrayList.Add, with the leading bytes cloned when non-null.
    /// </summary>
    public void AddRecordLeadBytesEntry(int type, byte[] first, string second, string third) {
      this.session.GetTrustedCertificates().Add(new CertificateRecord(type, first != null ? (byte[])SinkBase.CloneObject<Array>(first, 521, 'Ȅ') : null, second, third));
    }

    /// <summary>
    /// Direct ArrayList.Add, with both byte arguments cloned on their own.
    /// </summary>
    public void AddRecordBothBytesEntry(int type, byte[] first, string second, byte[] third) {
      this.session.GetTrustedCertificates().Add(new CertificateRecord(type, first != null ? (byte[])SinkBase.CloneObject<Array>(first, 811, '̦') : null, second, third != null ? (byte[])SinkBase.CloneObject<Array>(third, 286, 'ē') : null));
    }

    /// <summary>
    /// Counts the list through Pop3Connection.CountItems each time. Valid indexes for the Entry
    /// members are 0 to this value minus one.
    /// </summary>
    public int GetEntryCount() {
      return Pop3Connection.CountItems<ArrayList>(this.session.GetTrustedCertificates(), 439, 'ǻ');
    }

    /// <summary>
    /// Each Entry getter fetches the list again, takes the item through ListItemGetter.GetItem and
    /// casts it to CertificateRecord. A bad index or a non-CertificateRecord element surfaces
    /// unwrapped.
    /// </summary>
    public string GetEntryText(int index) {
      return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'ǔ', 485)).GetValidFromText();
    }

    /// <summary>
    /// Returns the indexed entry's export bytes, with the same lookup and cast as GetEntryText.
    /// </summary>
    public byte[] GetEntryBytes(int index) {
      return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, '˖', 743)).GetExportData();
    }

    public string GetEntryPathText(int index) {
      try {
        // Decodes the exported bytes using the session's GetSigningCertificate value as the second
        // argument; decoding failures surface as MelmeTroErrorException.
        return CodecHelper.GetString(((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'h', 89)).GetExportData(), this.session.GetSigningCertificate());
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Entry setters wrap only ConnectionException. Errors from the index lookup or the cast that
    /// are of other types pass through unchanged.
    /// </summary>
    public void SetEntryBytes(int index, byte[] value) {
      try {
        ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'ø', 201)).LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 182, '»') : null);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Slices the range with SliceBytes and loads it into the indexed entry.
    /// </summary>
    public void SetEntryByteRange(int index, byte[] value, int offset, int count) {
      try {
        ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'ȶ', 519)).LoadFromData(EncodingHelper.SliceBytes(value, offset, count));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Encodes with EncodeDefault and loads the bytes into the indexed entry.
    /// </summary>
    public void SetEntryText(int index, string value) {
      try {
        ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'ˡ', 720)).LoadFromData(EncodingHelper.EncodeDefault(value));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetEntryName(int index) {
      return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'ù', 200)).GetValidToText();
    }

    public string GetEntryValue(int index) {
      return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'ʊ', 699)).GetEnhancedKeyUsage();
    }

    public void SetEntryValueText(int index, string value) {
      try {
        ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'ü', 205)).SetEnhancedKeyUsage(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetEntryCloneable(int index) {
      return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'ο', 910)).GetSshPublicKey();
    }

    public string GetEntryComparable(int index) {
      return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'ɬ', 605)).GetSerialNumber();
    }

    public string GetEntryCloneableText(int index) {
      return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'ɀ', 625)).GetTextData();
    }

    /// <summary>
    /// True when the indexed entry reports HasPrivateKey.
    /// </summary>
    public bool IsEntryEnabled(int index) {
      return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'ȼ', 525)).HasPrivateKey();
    }

    public string GetEntryEnumerable(int index) {
      return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'Ȣ', 531)).GetKeyContainer();
    }

    public string GetEntryObject(int index) {
      return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, '̳', 770)).GetCharData();
    }

    public string GetEntryEnumText(int index) {
      return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, '̓', 802)).GetKeyAlgorithmName();
    }

    public void SetEntryLabel(int index, string value) {
      try {
        ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'ʺ', 651)).SetKeyAlgorithm(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetEntryNumber(int index) {
      return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, '\u009F', 174)).GetVersion();
    }

    public string GetEntryObjectValue(int index) {
      return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'Ɛ', 417)).GetFriendlyName();
    }

    public string GetEntryObjectName(int index) {
      return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, '\u0003', 50)).GetSubjectSummary();
    }

    public byte[] GetEntryRawBytes(int index) {
      return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'ʷ', 646)).GetStoreBytes();
    }

    /// <summary>
    /// Like GetEntryPathText, but it decodes the entry's store bytes instead of its export bytes,
    /// still passing GetSigningCertificate as the second argument.
    /// </summary>
    public string GetEntryPathValue(int index) {
      try {
        return CodecHelper.GetString(((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'Ξ', 943)).GetStoreBytes(), this.session.GetSigningCertificate());
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Store data on the indexed entry, with non-null input cloned first.
    /// </summary>
    public void SetEntryRawBytes(int index, byte[] value) {
      try {
        ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'ɷ', 582)).SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 980, 'ϙ') : null);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The sliced range becomes the indexed entry's store data.
    /// </summary>
    public void SetEntryRawRange(int index, byte[] value, int offset, int count) {
      try {
        ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'ý', 204)).SetStoreData(EncodingHelper.SliceBytes(value, offset, count));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// EncodeDefault bytes become the indexed entry's store data.
    /// </summary>
    public void SetEntryRawText(int index, string value) {
      try {
        ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, '¶', 135)).SetStoreData(EncodingHelper.EncodeDefault(value));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetEntryComparableValue(int index) {
      return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'Ƅ', 437)).GetDotNetLabelText();
    }

    /// <summary>
    /// The path string goes to the indexed entry's SetStorePath.
    /// </summary>
    public void SetEntryPlainText(int index, string value) {
      try {
        ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'ß', 238)).SetStorePath(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Raw store-type code of the indexed entry. The entries have no name-based counterpart.
    /// </summary>
    public int GetEntryCode(int index) {
      return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'ø', 201)).GetStoreType();
    }

    /// <summary>
    /// Stores the code on the indexed entry with no range check.
    /// </summary>
    public void SetEntryCode(int index, int value) {
      try {
        ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'å', 212)).SetStoreType(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetEntryEquatableValue(int index) {
      return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'ɐ', 609)).GetSubjectName();
    }

    /// <summary>
    /// Calls LoadBySubject on the indexed entry. Unlike the slot CodeName setters, it does no
    /// name-to-code lookup.
    /// </summary>
    public void SetEntryCodeName(int index, string value) {
      try {
        ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'Ą', 309)).LoadBySubject(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetEntryEquatableText(int index) {
      return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'q', 64)).GetSubjectAltNameText();
    }

    public string GetEntryComparableText(int index) {
      return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'Ů', 351)).GetThumbprintText();
    }

    public string GetEntryTextValue(int index) {
      return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, '˻', 714)).GetIssuerText();
    }

    public string GetEntryCloneableValue(int index) {
      return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, '²', 131)).GetKeyUsageText();
    }

    /// <summary>
    /// Sets the indexed entry's key-usage text.
    /// </summary>
    public void SetEntryValueObject(int index, string value) {
      try {
        ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'ϋ', 1018)).SetKeyUsageText(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public int GetEntryRecordCount(int index) {
      return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'Ƣ', 403)).GetKeyUsageFlags();
    }

    /// <summary>
    /// Sets the indexed entry's numeric key-usage flags.
    /// </summary>
    public void SetEntryRecordCount(int index, int value) {
      try {
        ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, 'ª', 155)).SetKeyUsageFlags(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    public string GetEntryCharSequence(int index) {
      return ((CertificateRecord)ListItemGetter.GetItem<ArrayList>(this.session.GetTrustedCertificates(), index, '\u000E', 63)).GetPrivateKeyName();
    }

    /// <summary>
    /// Both members go through the session's UseSsl flag.
    /// </summary>
    public bool IsSecureBuffered() {
      return this.session.GetUseSsl();
    }

    public void SetSecureBuffered(bool value) {
      try {
        this.session.SetUseSsl(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Raw protocol version code. The constructor default is 0.
    /// </summary>
    public int GetVersionCode() {
      return this.session.GetProtocolVersion();
    }

    /// <summary>
    /// Example: code 3 returns "VER_20". Codes outside 0 to 3 throw and are wrapped.
    /// </summary>
    public string GetVersionName() {
      int value;
      try {
        value = this.GetVersionCode();
        switch (value) {
          case 0:
            return "VER_12";
          case 1:
            return "VER_13";
          case 2:
            return "VER_14";
          case 3:
            return "VER_20";
          default:
            throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 5, 101));
        }
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The code goes to SetProtocolVersion with no range check.
    /// </summary>
    public void SetVersionCode(int value) {
      try {
        this.session.SetProtocolVersion(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Checks the normalized name against VER_12, VER_13, VER_14 and VER_20 in order, and a match
    /// stores codes 0 to 3. Example: "VER_14" stores 2.
    /// </summary>
    public void SetVersionName(string value) {
      try {
        if (value == null)
          throw new ConnectionException("The Enum string value can't be null.");
        string name = EnumParser.Normalize<string>(value, 83, 90) as string;
        if (name != null) {
          if (SendFileOpBase.AreEqual<string, string>(name, "VER_12", 'ϼ', 'ρ')) {
            this.SetVersionCode(0);
            return;
          }
          if (SendFileOpBase.AreEqual<string, string>(name, "VER_13", 'ǯ', 'ǒ')) {
            this.SetVersionCode(1);
            return;
          }
          if (SendFileOpBase.AreEqual<string, string>(name, "VER_14", '˲', 'ˏ')) {
            this.SetVersionCode(2);
            return;
          }
          if (SendFileOpBase.AreEqual<string, string>(name, "VER_20", 'Έ', 'ε')) {
            this.SetVersionCode(3);
            return;
          }
        }
        throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Reads session.GetUserData. SetVersionText writes the same member.
    /// </summary>
    public string GetVersionComparable() {
      return this.session.GetUserData();
    }

    public void SetVersionText(string value) {
      try {
        this.session.SetUserData(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Raw record format code, named by GetFormatName using the Record constants.
    /// </summary>
    public int GetFormatCode() {
      return this.session.GetRecordFormat();
    }

    /// <summary>
    /// Example: code 2 returns "FIXED". Any other code outside 0 to 3 throws and is wrapped.
    /// </summary>
    public string GetFormatName() {
      int value;
      try {
        value = this.GetFormatCode();
        switch (value) {
          case 0:
            return "UNSTRUCTURED";
          case 1:
            return "TEXT";
          case 2:
            return "FIXED";
          case 3:
            return "VARIABLE";
          default:
            throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 239, 143));
        }
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The format code goes to SetRecordFormat unchecked.
    /// </summary>
    public void SetFormatCode(int value) {
      try {
        this.session.SetRecordFormat(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Order of tests: UNSTRUCTURED, TEXT, FIXED, VARIABLE, with the first match stored. Example:
    /// "TEXT" stores 1.
    /// </summary>
    public void SetFormatName(string value) {
      try {
        if (value == null)
          throw new ConnectionException("The Enum string value can't be null.");
        string name = EnumParser.Normalize<string>(value, 1016, 1009) as string;
        if (name != null) {
          if (SendFileOpBase.AreEqual<string, string>(name, "UNSTRUCTURED", '\u0382', 'ο')) {
            this.SetFormatCode(0);
            return;
          }
          if (SendFileOpBase.AreEqual<string, string>(name, "TEXT", '˅', '˸')) {
            this.SetFormatCode(1);
            return;
          }
          if (SendFileOpBase.AreEqual<string, string>(name, "FIXED", 'ͳ', '͎')) {
            this.SetFormatCode(2);
            return;
          }
          if (SendFileOpBase.AreEqual<string, string>(name, "VARIABLE", 'ʶ', 'ʋ')) {
            this.SetFormatCode(3);
            return;
          }
        }
        throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Raw security level from GetSecurityLevel, named through the Security constants.
    /// </summary>
    public int GetEncodingCode() {
      return this.session.GetSecurityLevel();
    }

    /// <summary>
    /// Example: code 3 returns "ENCRYPTED_AND_SIGNED". Unknown codes throw and are wrapped.
    /// </summary>
    public string GetEncodingName() {
      int value;
      try {
        value = this.GetEncodingCode();
        switch (value) {
          case 0:
            return "NONE";
          case 1:
            return "ENCRYPTED";
          case 2:
            return "SIGNED";
          case 3:
            return "ENCRYPTED_AND_SIGNED";
          default:
            throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 910, 1006));
        }
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The level is stored through SetSecurityLevel with no range check.
    /// </summary>
    public void SetEncodingCode(int value) {
      try {
        this.session.SetSecurityLevel(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Order of tests: NONE, ENCRYPTED, SIGNED, ENCRYPTED_AND_SIGNED. Example: "SIGNED" stores 2.
    /// </summary>
    public void SetEncodingName(string value) {
      try {
        if (value == null)
          throw new ConnectionException("The Enum string value can't be null.");
        string name = EnumParser.Normalize<string>(value, 442, 435) as string;
        if (name != null) {
          if (SendFileOpBase.AreEqual<string, string>(name, "NONE", '̠', '̝')) {
            this.SetEncodingCode(0);
            return;
          }
          if (SendFileOpBase.AreEqual<string, string>(name, "ENCRYPTED", '̊', '̷')) {
            this.SetEncodingCode(1);
            return;
          }
          if (SendFileOpBase.AreEqual<string, string>(name, "SIGNED", 'ǌ', 'Ǳ')) {
            this.SetEncodingCode(2);
            return;
          }
          if (SendFileOpBase.AreEqual<string, string>(name, "ENCRYPTED_AND_SIGNED", 'ę', 'Ĥ')) {
            this.SetEncodingCode(3);
            return;
          }
        }
        throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Reads session.GetRemoteHost. SetRemoteHost writes through SetHeaderText instead.
    /// </summary>
    public string GetRemoteHost() {
      return this.session.GetRemoteHost();
    }

    /// <summary>
    /// Writes through SetHeaderText. GetRemoteHost reads the session's GetRemoteHost member.
    /// </summary>
    public void SetRemoteHost(string value) {
      try {
        this.session.SetHeaderText(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The port is write-only in this class, and no getter reads it back.
    /// </summary>
    public void SetRemotePort(int value) {
      try {
        this.session.SetRemotePort(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Read-only, with no setter and no wrapping.
    /// </summary>
    public int GetMaxRecordSize() {
      return this.session.GetMaxRecordSize();
    }

    public string GetSendFileTime() {
      return this.session.GetSendFileTime();
    }

    public void SetSendFileTime(string value) {
      try {
        this.session.SetSendFileTime(value);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Looks up a named session value through GetConfigValue. ConnectionException is wrapped.
    /// </summary>
    public string ResolveText(string name) {
      try {
        return this.session.GetConfigValue(name);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Delegates to session.WaitShort and wraps its ConnectionException.
    /// </summary>
    public void ResetConnection() {
      try {
        this.session.WaitShort();
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Passes the name and index to SendCertificateExchange in that order.
    /// </summary>
    public void SetNamedIndex(string name, int index) {
      try {
        this.session.SendCertificateExchange(name, index);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Delegates to session.LoadTrustedCertificates.
    /// </summary>
    public void CommitSession() {
      try {
        this.session.LoadTrustedCertificates();
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Delegates to session.Abort.
    /// </summary>
    public void FlushSession() {
      try {
        this.session.Abort();
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Delegates to session.EndSession.
    /// </summary>
    public void CloseSession() {
      try {
        this.session.EndSession();
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Delegates to session.SendFileRequest.
    /// </summary>
    public void AbortSession() {
      try {
        this.session.SendFileRequest();
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Delegates to session.RunSendLoop.
    /// </summary>
    public void LockSession() {
      try {
        this.session.RunSendLoop();
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Delegates to session.ResetSession. This is unrelated to this class's ResetSession, which
    /// replaces the firewall settings.
    /// </summary>
    public void UnlockSession() {
      try {
        this.session.ResetSession();
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Passes all nine arguments to SendEndResponse in the same order. The int sits sixth.
    /// </summary>
    public void ConfigureFullSession(string first, string second, string third, string fourth, string fifth, int number, string sixth, string seventh, string eighth) {
      try {
        this.session.SendEndResponse(first, second, third, fourth, fifth, number, sixth, seventh, eighth);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Passes both strings to session.SendFile in order.
    /// </summary>
    public void ConfigureSession(string first, string second) {
      try {
        this.session.SendFile(first, second);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// The stream must actually be a StreamWrapper. Any other Stream makes the cast throw
    /// InvalidCastException, which is not wrapped.
    /// </summary>
    public void SetStream(Stream stream) {
      try {
        this.session.SetUploadStream((StreamWrapper)stream);
      } catch (ConnectionException ex) {
        throw new MelmeTroErrorException(ex);
      }
    }

    /// <summary>
    /// Every Notify method is public virtual, does nothing when no listener is set, and otherwise
    /// forwards its arguments in order. This one calls SetSessionKey.
    /// </summary>
    public virtual void NotifyMessage(string message, int level) {
      if (this.sinkHolder.Value != null) {
        this.sinkHolder.Value.SetSessionKey(message, level);
      }
    }

    /// <summary>
    /// Forwards all eleven arguments, including the values array and the trailing count, to
    /// WriteRecord.
    /// </summary>
    public virtual void NotifyProgress(string first, string second, string third, string fourth, string fifth, string sixth, int number, string seventh, string[] values, string eighth, int count) {
      if (this.sinkHolder.Value != null) {
        this.sinkHolder.Value.WriteRecord(first, second, third, fourth, fifth, sixth, number, seventh, values, eighth, count);
      }
    }

    /// <summary>
    /// Forwards the direction, four strings, size, one more string and the flags array to WriteRow.
    /// </summary>
    public virtual void NotifyTransfer(int direction, string first, string second, string third, string fourth, long size, string fifth, bool[] flags) {
      if (this.sinkHolder.Value != null) {
        this.sinkHolder.Value.WriteRow(direction, first, second, third, fourth, size, fifth, flags);
      }
    }

    /// <summary>
    /// Forwards the code and text to SetStatus.
    /// </summary>
    public virtual void NotifyItem(int code, string text) {
      if (this.sinkHolder.Value != null) {
        this.sinkHolder.Value.SetStatus(code, text);
      }
    }

    /// <summary>
    /// Forwards the direction, buffer, length and text to SendBuffer. The length is passed as given
    /// and is not checked against the array.
    /// </summary>
    public virtual void NotifyDataChunk(int direction, byte[] data, int length, string text) {
      if (this.sinkHolder.Value != null) {
        this.sinkHolder.Value.SendBuffer(direction, data, length, text);
      }
    }

    /// <summary>
    /// Forwards to SendPacket. The explicit IClientSession.J member below also routes here.
    /// </summary>
    public virtual void NotifyDataReceived(byte[] data, string first, string second, string third, bool[] flags) {
      if (this.sinkHolder.Value != null) {
        this.sinkHolder.Value.SendPacket(data, first, second, third, flags);
      }
    }

    /// <summary>
    /// Forwards to Log2. IClientSession.uN also routes here.
    /// </summary>
    public virtual void NotifyPathChanged(string path) {
      if (this.sinkHolder.Value != null) {
        this.sinkHolder.Value.Log2(path);
      }
    }

    /// <summary>
    /// Forwards the code, values array and four strings to SendList.
    /// </summary>
    public virtual void NotifyListing(int code, string[] values, string first, string second, string third, string fourth) {
      if (this.sinkHolder.Value != null) {
        this.sinkHolder.Value.SendList(code, values, first, second, third, fourth);
      }
    }

    /// <summary>
    /// Forwards the direction, four strings, size and data to WriteBlob.
    /// </summary>
    public virtual void NotifyTransferCompleted(int direction, string first, string second, string third, string fourth, long size, byte[] data) {
      if (this.sinkHolder.Value != null) {
        this.sinkHolder.Value.WriteBlob(direction, first, second, third, fourth, size, data);
      }
    }

      /// <summary>
      /// Explicit interface member, callable only through an IClientSession reference. It goes
      /// through the virtual NotifyDataReceived, so a subclass override of that method also changes
      /// this path.
      /// </summary>
      void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
      {
          NotifyDataReceived(certificate, subject, issuer, status, accept);
      }

      /// <summary>
      /// Explicit interface member that goes through the virtual NotifyPathChanged, so the message
      /// reaches the listener's Log2 or a subclass override.
      /// </summary>
      void IClientSession.uN(string message)
      {
          NotifyPathChanged(message);
      }
  }
}
