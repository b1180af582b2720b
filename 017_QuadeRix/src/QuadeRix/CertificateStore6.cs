/*
 * Loads a certificate store held as PEM text, a raw certificate or an SSH public key into a list
 * of parsed X.509 certificates plus at most one key parser, then answers lookups over them.
 * OpenStore records the key name and format code and calls LoadStore, which may first read the
 * bytes from a file, then walks each PEM block and hands key blocks to CreateKeyParser; each later
 * key block replaces PrivateKey. GetCertificateInfo, GetPublicKeyInfo and ExportPublicKey pick a
 * certificate with the same loop over subject text and public key bytes. The remaining readers
 * turn certificate fields into display strings, and the import, PFX and handle methods throw.
 */
using System;
using System.Collections;
using System.Reflection;

using MelmeTro;

namespace QuadeRix {

  internal class CertificateStore6 : CipherRunner, IFileSessionWriter {

    #region Protected Members

    /// <summary>
    /// Set by LoadStore for each key block or SSH key; most lookups check it first and prefer the
    /// key over any certificate.
    /// </summary>
    protected internal KeyParserBase PrivateKey = null;
    /// <summary>
    /// Handed to every key reader that CreateKeyParser builds, so it must be set before OpenStore
    /// to have any effect.
    /// </summary>
    protected internal string Passphrase = "";
    /// <summary>
    /// Passed to CreateKeyParser as its password argument, which feeds Decrypt3Des; a non-empty
    /// value also makes an unlabelled PEM block count as PRIVATE rather than PUBLIC.
    /// </summary>
    protected internal string KeyName = "";
    /// <summary>
    /// Holds CertificateEntry objects whose i field is the parsed certificate; order is load order,
    /// which decides ties in the selection loops and the fallback in FindCertificates.
    /// </summary>
    protected internal UntypedList certificates = new UntypedList();
    /// <summary>
    /// Overwritten by GetCertificateInfo with the name it also passes to SetSubject.
    /// </summary>
    protected internal string fingerprint = "";
    /// <summary>
    /// Copy of the storeType given to OpenStore.
    /// </summary>
    protected internal int FormatCode = 0;
    /// <summary>
    /// Raw data of the last info object built by GetCertificateInfo.
    /// </summary>
    protected internal byte[] ResultBytes = new byte[]{};
    protected internal byte[] RawKey = new byte[]{};
    /// <summary>
    /// Whole PEM block, or SSH key data, of a public key; when non-empty, GetCertificateInfo
    /// reports only on this key and ignores the certificates.
    /// </summary>
    protected internal byte[] PublicKeyBytes = new byte[]{};

    protected internal CertificateStore6() : base(new object()) {}

    #endregion

    #region Public Members

    /// <summary>
    /// Null becomes empty; a value that TextHelper2.Matches pairs with "*" is cleared as well, so
    /// "*" means no passphrase.
    /// </summary>
    public void SetPassphrase(string value) {
      this.Passphrase = DataCodec.NullToEmpty(value);
      if(TextHelper2.Matches(this.Passphrase, "*", 204, 251)) this.Passphrase = "";
    }

    /// <summary>
    /// Recording KeyName before LoadStore is required, because LoadStore reads it to classify
    /// unlabelled blocks and to decrypt keys.
    /// </summary>
    public virtual void OpenStore(int storeType, byte[] storeData, string keyName) {
      this.KeyName = keyName;
      this.FormatCode = storeType;
      this.LoadStore(storeType, storeData);
    }

    public virtual void CloseStore() {}

    #endregion

    #region Private Methods

    /// <summary>
    /// Data is first decoded as text; store types 6 and 8, and type 10 when the text passes
    /// NetworkHelpers.IsValidAddress, treat that text as a location, and the bytes read from it
    /// replace the data. Each PEM block found is parsed; with no block, types 8 and 9 parse the
    /// bytes as one certificate and type 10 as an SSH public key, while any other type throws.
    /// </summary>
    private void LoadStore(int storeType, byte[] data) {
      string text = DataCodec.DecodeDefault(data);
      if(storeType == 6 || storeType == 8 || (storeType == 10 && NetworkHelpers.IsValidAddress(text))) {
        data = CertificateCodec.ReadFileBytes(text);
        text = DataCodec.DecodeDefault(data);
      }
      // Groups used below: 0 is the whole block, 3 the label, 5 the key type, 7 the kind, 8 the
      // header lines and 9 the body.
      MatchReader match = (MatchReader)CertificateCodec.PemBlockRegex.Match(text);
      if(match.HasRows()) {
        do {
          string block = match.GetGroupValue(0);
          string label = match.GetGroupValue(3);
          string keyType = match.GetGroupValue(5);
          string kind = match.GetGroupValue(7);
          string headers = match.GetGroupValue(8);
          string body = match.GetGroupValue(9);
          // A block with no label can't be typed from the text, so types 6 to 9 reject it; type 10
          // builds the key type from "SSH2 " and the kind, so CreateKeyParser can match values
          // such as "SSH2 PUBLIC".
          if(label == null || EncodeStream.GetStringLength(label, 417, 406) == 0) {
            switch(storeType) {
            case 6:
            case 7:
            case 8:
            case 9:
              throw new ProtocolException(271, "Cannot open certificate store: public key encoding method is unknown.");
            case 10:
              keyType = (string)PathAndCryptoSupport.JoinPaths("SSH2 ", kind, 20, 51);
              break;
            }
            // The kind is then forced by KeyName alone, whatever the block held: a non-empty
            // KeyName gives PRIVATE, otherwise PUBLIC.
            if(this.KeyName != null && EncodeStream.GetStringLength(this.KeyName, 335, 376) > 0) kind = "PRIVATE";
            else kind = "PUBLIC";
          }
          if(label != null && TextCodec.EqualsIgnoreCase(label, "CERTIFICATE")) {
            CertificateEntry entry = new CertificateEntry();
            // The body text goes through DataCodec.EncodeDefault and
            // CertificateCodec.NormalizeIntegerBytes before X509Certificate3.ReadFrom, so a parse
            // error here is thrown unwrapped and aborts the load.
            entry.i = this.ParseCertificate(CertificateCodec.NormalizeIntegerBytes(DataCodec.EncodeDefault(body)));
            SessionHandler.CollectState<ArrayList, object>(this.certificates, entry, 1012, 913);
          } else {
            // Only public blocks keep their full PEM text; GetCertificateInfo later re-matches it
            // to pick how to hash it.
            if(DataCodec.EqualsIgnoreCase(kind, "PUBLIC")) this.PublicKeyBytes = DataCodec.EncodeDefault(block);
            // Each key block replaces the parser from any earlier block, so with two keys in one
            // store only the last is kept.
            this.PrivateKey = CertificateStore6.CreateKeyParserFromText(body, this.KeyName, headers, kind, keyType, this.Passphrase);
          }
        } while(match.AdvanceMatch());
      } else if(storeType == 8 || storeType == 9) {
        // No PEM block was found, so the bytes, either as given or as read from the file, are
        // taken as a single certificate; a parse failure is rethrown with code 271.
        try {
          CertificateEntry entry = new CertificateEntry();
          entry.i = this.ParseCertificate(CertificateCodec.NormalizeIntegerBytes(data));
          SessionHandler.CollectState<ArrayList, object>(this.certificates, entry, 2, 103);
        }
        catch(ProtocolException ex) {
          throw new ProtocolException(ex, 271, "Invalid certificate.");
        }
      } else if(storeType == 10) {
        // If the SSH key regex matches, group 2 of the text replaces the data; otherwise the data
        // is used whole.
        match = (MatchReader)CertificateCodec.SshKeyRegex.Match(text);
        if(match.HasRows()) {
          text = match.GetGroupValue(2);
          data = DataCodec.EncodeDefault(text);
        }
        this.PublicKeyBytes = data;
        this.PrivateKey = CertificateStore6.CreateKeyParser(data, "", "", "PUBLIC", "SSH2 PUBLIC", this.Passphrase);
      } else {
        throw new ProtocolException(271, "Cannot open certificate store: could not read store data.");
      }
    }

    /// <summary>
    /// Returns a new certificate filled by ReadFrom; exceptions from ReadFrom pass through to the
    /// caller.
    /// </summary>
    private X509Certificate3 ParseCertificate(byte[] data) {
      X509Certificate3 certificate = new X509Certificate3();
      certificate.ReadFrom(data);
      return certificate;
    }

    /// <summary>
    /// Converts PEM body text to bytes with DataCodec.EncodeDefault and defers to CreateKeyParser
    /// with the same arguments.
    /// </summary>
    private static KeyParserBase CreateKeyParserFromText(string text, string password, string headers, string kind, string keyType, string passphrase) {
      KeyParserBase parser = CertificateStore6.CreateKeyParser(DataCodec.EncodeDefault(text), password, headers, kind, keyType, passphrase);
      return parser;
    }

    /// <summary>
    /// Picks a key reader from the key type and kind, decrypting first where needed, and throws
    /// code 271 when no reader fits. Header lines are scanned for DEK-Info, whose value is split at
    /// commas: the first part is the cipher name and the second, after DataCodec.TransformBytes, is
    /// the IV. A header "DEK-Info: NAME,VALUE" gives cipherName "NAME" and an IV built from
    /// "VALUE"; without the header both stay null.
    /// </summary>
    private static KeyParserBase CreateKeyParser(byte[] data, string password, string headers, string kind, string keyType, string passphrase) {
      object iv = null;
      string cipherName = null;
      bool isPrivate = kind != null && TextCodec.EqualsIgnoreCase(kind, "PRIVATE");
      KeyParserBase parser = null;
      if(headers != null && EncodeStream.GetStringLength(headers, 803, 788) > 0) {
        MatchReader header = (MatchReader)CertificateCodec.PemHeaderRegex.Match(headers);
        if(header.HasRows()) {
          do {
            string name = header.GetGroupValue(1);
            string value = header.GetGroupValue(2);
            if(value != null && EncodeStream.GetStringLength(value, 468, 483) > 0) {
              value = (string)EnumParser.TrimText<string>(value, 819, 825);
              if(TextCodec.EqualsIgnoreCase(name, "DEK-Info")) {
                object parts = DataCodec.SplitStringChecked(value, ",", true);
                cipherName = ((string[])parts)[0];
                iv = DataCodec.TransformBytes(8, DataCodec.EncodeDefault(((string[])parts)[1]));
              }
            }
          } while(header.AdvanceMatch());
        }
      }
      // Normalized once here, so each branch below sees the same bytes.
      data = CertificateCodec.NormalizeIntegerBytes(data);
      // SSH2 encrypted private keys begin with a fixed 32-bit marker; a mismatch throws code 271
      // naming the key type. After it come a length, a key format string, a cipher name and the
      // encrypted payload, read in that order.
      if(TextCodec.EqualsIgnoreCase(keyType, "SSH2 ENCRYPTED PRIVATE")) {
        PacketBuffer3 packet = new PacketBuffer3(data);
        if(packet.ReadInt32() != 1064303083) {
          string message = (string)TransferPump.ReplaceText("Cannot open certificate store: invalid header in \"", keyType, "\" data.", 'ó', 'ø');
          throw new ProtocolException(271, message);
        }
        int totalLength = packet.ReadInt32();
        string keyFormat = packet.ReadString();
        cipherName = packet.ReadString();
        data = packet.ReadLengthPrefixedBytes();
        // Decrypted with the password argument, KeyName from LoadStore, and the cipher named
        // inside the packet, with no IV; the key format string then selects the RSA or DSA reader,
        // and other formats leave parser null.
        data = CertificateCodec.Decrypt3Des(data, password, cipherName, null, true);
        keyFormat = (string)TransferEventsBase.EncodeValue(keyFormat, 'ͷ', 876);
        if(TextHelper2.Matches(keyFormat, "if-modn{sign{rsa", 951, 911)) parser = new RsaPrivateKeyReader(data, passphrase);
        else if(TextHelper2.Matches(keyFormat, "dl-modp{sign{dsa", 227, 219)) parser = new DsaPrivateKeyReader2(data, passphrase);
      } else if(TextCodec.EqualsIgnoreCase(keyType, "SSH2 PUBLIC")) {
        // An SSH public key starts with its algorithm name; a read failure is rethrown with a hint
        // to check the PEM encoding. The packet goes on to the reader positioned after that name.
        PacketBuffer3 packet = new PacketBuffer3(data);
        string algorithm = "";
        try {
          algorithm = packet.ReadString();
        }
        catch(ProtocolException ex) {
          string message = "Cannot open certificate store: unknown key structure. Please verify that the PEM data is correctly encoded.";
          throw new ProtocolException(ex, 271, message);
        }
        if(TextCodec.EqualsIgnoreCase(algorithm, "ssh-rsa")) parser = new RsaPublicKeyReader2(packet, passphrase);
        else if(TextCodec.EqualsIgnoreCase(algorithm, "ssh-dss")) parser = new DsaPublicKeyReader2(packet, passphrase);
        else {
          string message = "Cannot open certificate store: unrecognized SSH public key algorithm.";
          throw new ProtocolException(271, message);
        }
      } else if(isPrivate) {
        // Traditional PEM private keys are decrypted with the DEK-Info cipher and IV, both null
        // when no such header was found, and then read as RSA or DSA by the key type.
        data = CertificateCodec.Decrypt3Des(data, password, cipherName, (byte[])iv, false);
        if(TextCodec.EqualsIgnoreCase(keyType, "RSA PRIVATE")) parser = new RsaPrivateKeyDecoder(data, passphrase);
        else if(TextCodec.EqualsIgnoreCase(keyType, "DSA PRIVATE")) parser = new DsaPrivateKeyDecoder(data, passphrase);
      } else if(TextCodec.EqualsIgnoreCase(keyType, "RSA PUBLIC")) parser = new RsaPublicKeyDecoder(data, passphrase);
      else if(TextCodec.EqualsIgnoreCase(keyType, "DSA PUBLIC")) parser = new DsaPublicKeyDecoder(data, passphrase);
      // Reached when no branch matched, for example an RSA PUBLIC block of a kind forced to
      // PRIVATE, or an SSH2 private format other than RSA or DSA.
      if(parser == null) {
        string message = "Cannot open certificate store: the private key format is unknown.";
        throw new ProtocolException(271, message);
      }
      return parser;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Selects a certificate, then fills a CertificateInfo2 from the loaded public key if there is
    /// one, else from the selected certificate, and keeps the raw data in ResultBytes. In the loop
    /// a "*" subject picks each entry in turn, so the last wins; an exact match with GetIssuerName
    /// replaces any earlier pick; a partial match counts only while nothing is picked; a byte match
    /// with key stops the loop at once.
    /// </summary>
    public virtual CertificateInfo2 GetCertificateInfo(string subject, byte[] key) {
      CertificateEntry found = null;
      for(int index = 0; index < this.certificates.CountItems(); ++index) {
        CertificateEntry entry = (CertificateEntry)this.certificates.PeekAt(index);
        string issuer = this.GetIssuerName(entry.i);
        if(TextHelper2.Matches(subject, "*", 542, 553)) {
          found = entry;
        } else if(DataCodec.EqualsIgnoreCase(issuer, subject)) {
          found = entry;
        } else if(found == null && ConnectionHandlerBase2.FindTextIndex(TransferEventsBase.EncodeValue(issuer, '`', 123), TransferEventsBase.EncodeValue(subject, 'Ȫ', 561), 978, 954) > -1) {
          found = entry;
        }
        if(DataCodec.BytesEqual(key, this.GetPublicKeyBytes(entry.i))) { found = entry; break; }
      }
      CertificateInfo2 info = new CertificateInfo2();
      // LoadStore assigns PrivateKey right after PublicKeyBytes, so its key type here gives the
      // algorithm name: 1 for RSA_RSA, 2 for X957_DSA.
      if(this.PublicKeyBytes != null && this.PublicKeyBytes.Length > 0) {
        info.SetRawData(this.PublicKeyBytes);
        if(this.PrivateKey.GetKeyType() == 1) info.SetKeyAlgorithm("RSA_RSA");
        else if(this.PrivateKey.GetKeyType() == 2) info.SetKeyAlgorithm("X957_DSA");
        byte[] keyData = new byte[]{};
        // Stored PEM text is unwrapped through ReadPrivateKeyInfo, while other data is only
        // normalized; the MD5 and SHA1 thumbprints are taken over the result.
        MatchReader match = (MatchReader)CertificateCodec.PemBlockRegex.Match(DataCodec.DecodeAsciiOrLatin1(this.PublicKeyBytes));
        if(!match.HasRows()) keyData = CertificateCodec.NormalizeIntegerBytes(this.PublicKeyBytes);
        else keyData = (byte[])CertificateCodec.ReadPrivateKeyInfo(this.PublicKeyBytes);
        info.SetMd5Thumbprint(CertificateCodec.ComputeHashString("MD5", keyData));
        info.SetSha1Thumbprint(CertificateCodec.ComputeHashString("SHA1", keyData));
      } else if(found != null) {
        // The result of GetIssuerName is kept in fingerprint and reported as the subject, and
        // GetSubjectName is reported as the issuer.
        this.fingerprint = this.GetIssuerName(found.i);
        byte[] keyData = this.GetPublicKeyBytes(found.i);
        info.SetRawData(keyData);
        info.SetNotBefore(this.GetNotBefore(found.i));
        info.SetNotAfter(this.GetNotAfter(found.i));
        info.SetExtensions(this.GetExtensions(found.i));
        info.SetIssuer(this.GetSubjectName(found.i));
        info.SetFriendlyName(found.h);
        info.SetKeyAlgorithm(this.GetSignatureAlgorithmName(found.i));
        info.SetKeySize(this.GetKeySize(found.i));
        info.SetSerialNumber(this.GetSerialNumber(found.i));
        info.SetSignatureAlgorithm(this.GetSignatureAlgorithm(found.i));
        info.SetSubject(this.fingerprint);
        info.SetMd5Thumbprint(CertificateCodec.ComputeHashString("MD5", keyData));
        info.SetSha1Thumbprint(CertificateCodec.ComputeHashString("SHA1", keyData));
        info.SetVersion(this.GetVersion(found.i));
      } else if(this.PrivateKey == null) throw new ProtocolException(272, "Cannot find specified certificate.");
      this.ResultBytes = info.GetRawData();
      return info;
    }

    public virtual void DeleteCertificate(string subject) {
      throw new ProtocolException(ProviderBase.ErrorProtocol, "Not implemented.");
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Returns a copy of the certificate's encoding, the same bytes the lookups compare with the
    /// key argument.
    /// </summary>
    protected internal byte[] GetPublicKeyBytes(X509Certificate3 certificate) {
      object data = DataCodec.CopyBytes(certificate.Encode2());
      return data as byte[];
    }

    protected internal string GetNotBefore(X509Certificate3 certificate) {
      // The validity text is parsed as a local date and formatted as day-month-year with a 24-hour
      // time; NotAfter below does the same.
      DateTime date = RssDate.ParseLocalDate(certificate.ExtendedCertificateField.CertificateField.Validity.NotBefore.Text);
      string text = RssDate.FormatDate(date, "dd-MMM-yyyy HH:mm:ss");
      return text;
    }

    protected internal string GetNotAfter(X509Certificate3 certificate) {
      DateTime date = RssDate.ParseLocalDate(certificate.ExtendedCertificateField.CertificateField.Validity.NotAfter.Text);
      string text = RssDate.FormatDate(date, "dd-MMM-yyyy HH:mm:ss");
      return text;
    }

    /// <summary>
    /// Returns an empty list unless the extensions field has a definite length; otherwise each
    /// parsed extension becomes a BinaryPayload2 of its OID and extra bytes.
    /// </summary>
    protected internal UntypedList GetExtensions(X509Certificate3 certificate) {
      UntypedList extensions = new UntypedList();
      if(certificate.ExtendedCertificateField.CertificateField.Extensions.DefiniteLength) {
        CertificateList list = new CertificateList();
        list.ReadFrom(certificate.ExtendedCertificateField.CertificateField.Extensions.Content);
        for(int index = 0; index < list.Items.CountItems(); ++index) {
          KeyUsageExtension extension = (KeyUsageExtension)list.Items.PeekAt(index);
          SessionHandler.CollectState<ArrayList, object>(extensions, new BinaryPayload2(extension.Usages.Oid, extension.Extra.Bytes), 27, 126);
        }
      }
      return extensions;
    }

    /// <summary>
    /// Joins every attribute of every RDN of the subject as "name=value" pairs separated by ", ".
    /// Tag 30 (BMPString) values are decoded as UTF-16BE, values holding a comma are wrapped in
    /// quotes, and OIDs that GetOidName knows are replaced by their names; if they map to CN and O,
    /// attributes "a,b" and "x" give CN="a,b", O=x.
    /// </summary>
    protected internal string GetSubjectName(X509Certificate3 certificate) {
      UntypedList names = (UntypedList)certificate.ExtendedCertificateField.CertificateField.Subject.Value.Entries;
      string result = "";
      for(int index = 0; index < names.CountItems(); ++index) {
        RdnSequenceEncoder rdn = (RdnSequenceEncoder)names.PeekAt(index);
        UntypedList entries = (UntypedList)rdn.Entries;
        for(int position = 0; position < entries.CountItems(); ++position) {
          SubjectNameEncoder attribute = (SubjectNameEncoder)entries.PeekAt(position);
          string name = attribute.Header.Oid;
          string value = "";
          if(attribute.Footer.Tag == 30) value = DataCodec.DecodeWithEncodingName(attribute.Footer.Content, "UTF-16BE");
          else value = DataCodec.DecodeDefault(attribute.Footer.Content);
          if(SocketSupport.IndexOfChar(value, ',', 330, 268) > -1) value = TransferPump.ReplaceText("\"", value, "\"", 'ì', 'ç');
          if(CertificateCodec.GetOidName(name) != null) name = CertificateCodec.GetOidName(name);
          string previous = result;
          string[] parts = new string[]{previous, EncodeStream.GetStringLength(result, 327, 368) > 0 ? ", " : "", name, "=", value};
          result = (string)MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 353, 350);
        }
      }
      return result;
    }

    /// <summary>
    /// Wraps the subject public key encoding in an RSA or DSA PUBLIC KEY PEM block by its algorithm
    /// OID; other algorithms are returned as the unwrapped bytes decoded as text.
    /// </summary>
    protected internal static string GetPublicKeyPem(X509Certificate3 certificate) {
      byte[] keyData = (byte[])certificate.ExtendedCertificateField.CertificateField.SubjectPublicKeyInfo.Encode2();
      string oid = certificate.ExtendedCertificateField.CertificateField.SubjectPublicKeyInfo.Algorithm.ObjectId.Oid;
      if(TextHelper2.Matches(oid, "1.2.840.113549.1.1.1", 410, 429))
        keyData = DataCodec.WrapPem(keyData, "RSA PUBLIC KEY");
      else if(TextHelper2.Matches(oid, "1.2.840.10040.4.1", 689, 646))
        keyData = DataCodec.WrapPem(keyData, "DSA PUBLIC KEY");
      string text = DataCodec.DecodeDefault(keyData);
      return text;
    }

    /// <summary>
    /// Maps the rsaEncryption and DSA key OIDs to the names used across this class, and any other
    /// OID to an empty string.
    /// </summary>
    protected internal string GetSignatureAlgorithmName(X509Certificate3 certificate) {
      string oid = certificate.ExtendedCertificateField.CertificateField.SubjectPublicKeyInfo.Algorithm.ObjectId.Oid;
      string algorithm;
      if(TextHelper2.Matches(oid, "1.2.840.113549.1.1.1", 556, 539))
        algorithm = "RSA_RSA";
      else if(TextHelper2.Matches(oid, "1.2.840.10040.4.1", 204, 251))
        algorithm = "X957_DSA";
      else
        algorithm = "";
      return algorithm;
    }

    /// <summary>
    /// RSA keys are sized by their modulus and keys held as Asn1BigInteger by that integer; any
    /// other key gives 0.
    /// </summary>
    protected internal int GetKeySize(X509Certificate3 certificate) {
      object keyData = certificate.ExtendedCertificateField.CertificateField.SubjectPublicKeyInfo.PublicKeyCodec;
      int size;
      if(keyData is RsaPublicKeyInfo)
        size = this.GetRoundedBitLength(((RsaPublicKeyInfo)keyData).ModulusField.Magnitude);
      else if(keyData is Asn1BigInteger)
        size = this.GetRoundedBitLength(((Asn1BigInteger)keyData).Magnitude);
      else
        size = 0;
      return size;
    }

    /// <summary>
    /// Rounds the bit length up to whole bytes: 1023 bits gives (1023 + 7) / 8 * 8 = 1024, 2048
    /// stays 2048, and 1 gives 8.
    /// </summary>
    private int GetRoundedBitLength(byte[] value) {
      int bits = new BigIntegerValue(value).BitLength();
      int rounded = (bits + 7) / 8 * 8;
      return rounded;
    }

    /// <summary>
    /// Formats the serial as hex of a positive integer, then pads it on the left with "0" to two
    /// digits per serial byte, so a leading zero byte is kept: bytes 00 12 give "12", padded to
    /// "0012".
    /// </summary>
    protected internal string GetSerialNumber(X509Certificate3 certificate) {
      byte[] serial = certificate.ExtendedCertificateField.CertificateField.SerialNumber.Magnitude;
      string result = (string)EnumParser.TrimText<string>(new BigIntegerValue(1, serial).ToString(16), 806, 815);
      for(int index = EncodeStream.GetStringLength(result, 435, 388); index < serial.Length * 2; ++index) {
        result = (string)PathAndCryptoSupport.JoinPaths("0", result, 747, 716);
      }
      return result;
    }

    /// <summary>
    /// The OIW and PKCS#1 SHA-1 with RSA OIDs each get a fixed name, and an unlisted OID is
    /// returned unchanged.
    /// </summary>
    protected internal string GetSignatureAlgorithm(X509Certificate3 certificate) {
      string oid = certificate.ExtendedCertificateField.AlgorithmField.ObjectId.Oid;
      string algorithm;
      if(TextHelper2.Matches(oid, "1.3.14.3.2.29", 92, 107))
        algorithm = "sha1RSA";
      else if(TextHelper2.Matches(oid, "1.2.840.113549.1.1.5", 417, 406))
        algorithm = "RSA_SHA1RSA";
      else if(TextHelper2.Matches(oid, "1.2.840.10040.4.3", 366, 345))
        algorithm = "DATA_STRUCTURE";
      else
        algorithm = oid;
      return algorithm;
    }

    /// <summary>
    /// Builds the issuer string with the same rules as GetSubjectName, so the two results can be
    /// compared when walking a chain.
    /// </summary>
    protected internal string GetIssuerName(X509Certificate3 certificate) {
      UntypedList names = (UntypedList)certificate.ExtendedCertificateField.CertificateField.Issuer.Value.Entries;
      string result = "";
      for(int index = 0; index < names.CountItems(); ++index) {
        RdnSequenceEncoder rdn = (RdnSequenceEncoder)names.PeekAt(index);
        UntypedList entries = (UntypedList)rdn.Entries;
        for(int position = 0; position < entries.CountItems(); ++position) {
          SubjectNameEncoder attribute = (SubjectNameEncoder)entries.PeekAt(position);
          string name = attribute.Header.Oid;
          string value = "";
          if(attribute.Footer.Tag == 30) value = DataCodec.DecodeWithEncodingName(attribute.Footer.Content, "UTF-16BE");
          else value = DataCodec.DecodeDefault(attribute.Footer.Content);
          if(SocketSupport.IndexOfChar(value, ',', 555, 621) > -1) value = TransferPump.ReplaceText("\"", value, "\"", 'ˉ', '˂');
          if(CertificateCodec.GetOidName(name) != null) name = CertificateCodec.GetOidName(name);
          string previous = result;
          string[] parts = new string[]{previous, EncodeStream.GetStringLength(result, 376, 335) > 0 ? ", " : "", name, "=", value};
          result = (string)MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 39, 24);
        }
      }
      return result;
    }

    /// <summary>
    /// The stored integer is one less than the X.509 version: 0, 1 and 2 give V1, V2 and V3, and
    /// anything else gives an empty string.
    /// </summary>
    protected internal string GetVersion(X509Certificate3 certificate) {
      string version;
      switch(((Asn1Integer)certificate.ExtendedCertificateField.CertificateField.Version.Inner).Value) {
      case 0:
        version = "V1";
        break;
      case 1:
        version = "V2";
        break;
      case 2:
        version = "V3";
        break;
      default:
        version = "";
        break;
      }
      return version;
    }

    /// <summary>
    /// Both arguments are ignored; the result is the loaded key's parameters, or null when no key
    /// was loaded.
    /// </summary>
    public virtual IPrivateKey GetPrivateKeyInfo(string subject, string password) {
      object key;
      if(this.PrivateKey != null) key = this.PrivateKey.GetKeyParameters();
      else key = null;
      return (IPrivateKey)key;
    }

    /// <summary>
    /// A loaded key wins; otherwise a certificate is chosen with the same loop as
    /// GetCertificateInfo, comparing GetIssuerName with the subject directly, and turned into a key
    /// object.
    /// </summary>
    public virtual ICertificate GetPublicKeyInfo(string subject, byte[] key) {
      object result;
      if(this.PrivateKey != null) result = this.PrivateKey.GetKeyHandle();
      else {
        CertificateEntry found = null;
        for(int index = 0; index < this.certificates.CountItems(); ++index) {
          CertificateEntry entry = (CertificateEntry)this.certificates.PeekAt(index);
          if(TextHelper2.Matches(subject, "*", 562, 517)) {
            found = entry;
          } else if(TextHelper2.Matches(this.GetIssuerName(entry.i), subject, 553, 542)) {
            found = entry;
          } else if(found == null && ConnectionHandlerBase2.FindTextIndex(this.GetIssuerName(entry.i), subject, 722, 698) > -1) {
            found = entry;
          }
          if(DataCodec.BytesEqual(key, this.GetPublicKeyBytes(entry.i))) { found = entry; break; }
        }
        result = this.CreateKeyObject(found.i);
      }
      return (ICertificate)result;
    }

    /// <summary>
    /// Builds a signature key from the certificate's public key: RSA from modulus and exponent, DSA
    /// from the public value plus three values read from the algorithm parameters. Any failure
    /// throws code 280, and other key kinds return null.
    /// </summary>
    protected internal ICertificate CreateKeyObject(X509Certificate3 certificate) {
      IEntryBytes key;
      if(certificate == null) return null;
      else {
        key = null;
        object keyData = certificate.ExtendedCertificateField.CertificateField.SubjectPublicKeyInfo.PublicKeyCodec;
        try {
          if(keyData is RsaPublicKeyInfo) {
            AsymmetricKey2 factory = (AsymmetricKey2)AsymmetricKey2.Create("RSA");
            BigIntegerValue modulus = new BigIntegerValue(1, ((RsaPublicKeyInfo)keyData).ModulusField.Magnitude);
            BigIntegerValue exponent = new BigIntegerValue(1, ((RsaPublicKeyInfo)keyData).ExponentField.Magnitude);
            key = (IEntryBytes)factory.CreateSignature(new KeyPair(modulus, exponent));
          } else if(keyData is Asn1BigInteger) {
            // The Algorithm, Parameters and PublicKey magnitudes of the parsed PublicKeyInfo are
            // used, in that order, as prime, subPrime and generator.
            PublicKeyInfo parameters = new PublicKeyInfo();
            parameters.ReadFrom(certificate.ExtendedCertificateField.CertificateField.SubjectPublicKeyInfo.Algorithm.Parameters.Encode2());
            BigIntegerValue publicValue = new BigIntegerValue(1, ((Asn1BigInteger)keyData).Magnitude);
            BigIntegerValue prime = new BigIntegerValue(1, parameters.Algorithm.Magnitude);
            BigIntegerValue subPrime = new BigIntegerValue(1, parameters.Parameters.Magnitude);
            BigIntegerValue generator = new BigIntegerValue(1, parameters.PublicKey.Magnitude);
            DsaPublicKeySpec2 spec = new DsaPublicKeySpec2(publicValue, prime, subPrime, generator);
            AsymmetricKey2 factory = (AsymmetricKey2)AsymmetricKey2.Create("DSA");
            key = (IEntryBytes)factory.CreateSignature(spec);
          }
        }
        catch(Exception) {
          throw new ProtocolException(280, "Could not validate key data.");
        }
        return (ICertificate)(object)key;
      }
    }

    /// <summary>
    /// Unlike the other lookups this prefers a chosen certificate over the loaded key, and falls
    /// back to the key's handle only when none was chosen. The encoding is wrapped in an RSA or DSA
    /// PUBLIC KEY PEM block by algorithm; an unnamed algorithm leaves it bare.
    /// </summary>
    public virtual string ExportPublicKey(string subject, byte[] key) {
      CertificateEntry found = null;
      for(int index = 0; index < this.certificates.CountItems(); ++index) {
        CertificateEntry entry = (CertificateEntry)this.certificates.PeekAt(index);
        if(TextHelper2.Matches(subject, "*", 165, 146))
          found = entry;
        else if(TextHelper2.Matches(this.GetIssuerName(entry.i), subject, 63, 8))
          found = entry;
        else if(found == null && ConnectionHandlerBase2.FindTextIndex(this.GetIssuerName(entry.i), subject, 199, 175) > -1)
          found = entry;
        if(DataCodec.BytesEqual(key, this.GetPublicKeyBytes(entry.i))) { found = entry; break; }
      }
      byte[] encoded = new byte[]{};
      IEntryBytes publicKey = null;
      string algorithm = "";
      if(found != null && found.i != null) {
        publicKey = (IEntryBytes)this.CreateKeyObject(found.i);
        algorithm = this.GetSignatureAlgorithmName(found.i);
      } else if(this.PrivateKey != null) {
        publicKey = (IEntryBytes)this.PrivateKey.GetKeyHandle();
        if(this.PrivateKey.GetKeyType() == 1) algorithm = "RSA_RSA";
        else if(this.PrivateKey.GetKeyType() == 2) algorithm = "X957_DSA";
      }
      if(publicKey as ICertificate != null) encoded = (byte[])((ICertificate)(object)publicKey).GetEncoded();
      if(TextHelper2.Matches(algorithm, "RSA_RSA", 897, 950))
        encoded = DataCodec.WrapPem(encoded, "RSA PUBLIC KEY");
      else if(TextHelper2.Matches(algorithm, "X957_DSA", 936, 927))
        encoded = DataCodec.WrapPem(encoded, "DSA PUBLIC KEY");
      string text = DataCodec.DecodeDefault(encoded);
      return text;
    }

    /// <summary>
    /// Returns the loaded key's encoding wrapped in PEM by key type, or null when no key is loaded
    /// or any step throws; both arguments are ignored.
    /// </summary>
    public virtual string ExportPrivateKey(string subject, string password) {
      object keyParameters;
      byte[] encoded;
      int keyType;
      try {
        if(this.PrivateKey == null) return null;
        keyParameters = this.PrivateKey.GetKeyParameters();
        encoded = new byte[]{};
        if(keyParameters as IPrivateKey != null) encoded = (byte[])((IPrivateKey)keyParameters).GetEncoded();
        keyType = this.GetSlotIndex();
        switch(keyType) {
        case 1:
          encoded = DataCodec.WrapPem(encoded, "RSA PRIVATE KEY");
          break;
        case 2:
          encoded = DataCodec.WrapPem(encoded, "DSA PRIVATE KEY");
          break;
        }
        return DataCodec.DecodeDefault(encoded);
      } catch(Exception) {
        return null;
      }
    }

    /// <summary>
    /// Reports whether a loaded key yields parameters, turning any exception into false.
    /// </summary>
    public virtual bool HasPrivateKey(string subject) {
      try {
        if(this.PrivateKey == null) return false;
        return this.PrivateKey.GetKeyParameters() != null;
      }
      catch(Exception) {
        return false;
      }
    }

    public virtual string GetKeyContainerName(string subject) {
      string name = "";
      return name;
    }

    /// <summary>
    /// Returns the loaded key's type when there is one; with no key, -1 when certificates were
    /// loaded and 0 when the store is empty.
    /// </summary>
    public virtual int GetSlotIndex() {
      int keyType;
      if(this.PrivateKey == null) {
        if(this.certificates.CountItems() > 0) keyType = -1;
        else keyType = 0;
      } else keyType = this.PrivateKey.GetKeyType();
      return keyType;
    }

    /// <summary>
    /// Picks the last entry whose h field matches the name, or the first entry when none does, then
    /// builds a chain from it as PEM certificates: the chosen one first, then its issuers in order.
    /// An empty store gives an empty array.
    /// </summary>
    public virtual Certificate[] FindCertificates(string name) {
      UntypedList chain = new UntypedList();
      Asn1GenericElement selected = null;
      for(int index = 0; index < this.certificates.CountItems(); ++index) {
        CertificateEntry entry = (CertificateEntry)this.certificates.PeekAt(index);
        if(TextHelper2.Matches(entry.h, name, 847, 888)) selected = entry.i;
      }
      if(!(selected is X509Certificate3) && this.certificates.CountItems() > 0) selected = ((CertificateEntry)this.certificates.PeekAt(0)).i;
      if(selected as X509Certificate3 != null) {
        SessionHandler.CollectState<ArrayList, object>(chain, new Certificate(DataCodec.WrapPem(this.GetPublicKeyBytes((X509Certificate3)selected), "CERTIFICATE")), 183, 210);
        this.AddIssuerChain(this.GetIssuerName((X509Certificate3)selected), this.GetSubjectName((X509Certificate3)selected), chain);
      }
      Certificate[] result = (Certificate[])chain.ToArray(typeof(Certificate));
      return result;
    }

    /// <summary>
    /// Stops at a self-issued certificate, one whose issuer equals its subject; otherwise it adds
    /// the first entry whose subject equals the issuer and recurses from there, so the chain ends
    /// when no issuer is found.
    /// </summary>
    private void AddIssuerChain(string issuerName, string subjectName, UntypedList chain) {
      if(TextHelper2.Matches(issuerName, subjectName, 356, 339)) return;
      for(int index = 0; index < this.certificates.CountItems(); ++index) {
        CertificateEntry entry = (CertificateEntry)this.certificates.PeekAt(index);
        string entryName = this.GetSubjectName(entry.i);
        if(TextHelper2.Matches(issuerName, entryName, 656, 679)) {
          SessionHandler.CollectState<ArrayList, object>(chain, new Certificate(DataCodec.WrapPem(this.GetPublicKeyBytes(entry.i), "CERTIFICATE")), 353, 260);
          this.AddIssuerChain(this.GetIssuerName(entry.i), this.GetSubjectName(entry.i), chain);
          break;
        }
      }
    }

    /// <summary>
    /// Passes each loaded certificate to the manager in load order as PEM with its issuer, subject
    /// and serial number.
    /// </summary>
    public virtual void ExportChain(CertificateManager manager) {
      for(int index = 0; index < this.certificates.CountItems(); ++index) {
        Asn1GenericElement element = ((CertificateEntry)this.certificates.PeekAt(index)).i;
        manager.LogKeyEntry(DataCodec.WrapPem(this.GetPublicKeyBytes((X509Certificate3)element), "CERTIFICATE"), this.GetIssuerName((X509Certificate3)element), this.GetSubjectName((X509Certificate3)element), this.GetSerialNumber((X509Certificate3)element), false);
      }
    }

    public virtual void ImportCertificate(string r, int z, int aa, Certificate ac, CertificateInfo2 ad, UntypedList ae, string af, int ag, string ah) {
      throw new ProtocolException(ProviderBase.ErrorProtocol, "Functionality not available");
    }

    public virtual void ExportPfx(string r, string z) {
      throw new ProtocolException(ProviderBase.ErrorProtocol, "Functionality not available");
    }

    public virtual void ImportPfxFile(string r, string z, string aa, int ac) {
      throw new ProtocolException(ProviderBase.ErrorProtocol, "Functionality not available");
    }

    public virtual void ImportWithKeyContainer(byte[] r, string z, string aa, int ac) {
      throw new ProtocolException(ProviderBase.ErrorProtocol, "Functionality not available");
    }

    public virtual void ImportRawCertificate(string r, int z, int aa, Certificate ac, CertificateInfo2 ad, UntypedList ae, string af, int ag, string ah) {
      throw new ProtocolException(ProviderBase.ErrorProtocol, "Functionality not available");
    }

    public virtual string CreateCertificateRequest(byte[] r, long z, int aa) {
      throw new ProtocolException(ProviderBase.ErrorProtocol, "Functionality not available");
    }

    public virtual IntPtr GetHandle() {
      throw new ProtocolException(ProviderBase.ErrorProtocol, "Functionality not available");
    }

    public virtual void SetHandle(IntPtr r) {
      throw new ProtocolException(ProviderBase.ErrorProtocol, "Functionality not available");
    }

    /// <summary>
    /// A T0 that isn't a string reaches Convert.FromBase64String as null, which throws
    /// ArgumentNullException.
    /// </summary>
    internal static byte[] DecodeBase64<T0>(T0 text, int seed, char key) where T0 : class {
      return Convert.FromBase64String(text as string);
    }

    internal static AssemblyName GetAssemblyName<T0>(T0 assembly, short seed, char key) where T0 : Assembly {
      return assembly.GetName();
    }

    #endregion

    internal sealed class StoreEntry {
      internal long Timestamp;

      internal NHA Value;
    }
  }
}
