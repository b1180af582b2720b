/*
 * Holds the settings for generating, importing and exporting certificates (key length and type,
 * validity, signature algorithm, store name and password, output formats) and reads or writes them
 * by name through ApplyConfig. It lists system certificate stores, either through the native
 * CertEnumSystemStore callback or by reading registry subkeys, and runs store operations through
 * an ICertificateStore handler chosen from the store type in base.mode. Chain validation uses the
 * native chain status when platform APIs are enabled; otherwise it tries a Mono native check, CA
 * bundle files on Unix (cached across instances), or the registry Root and CA stores. Every result
 * line is written tab-separated to a StringWriter that the enumerate, run and validate operations
 * each create first, and is also forwarded to the log sink when the constructing client implements
 * ILogSink.
 */
using nsoftware.Sys.Internal.Public;
using System;
using System.Collections;
using System.IO;
using Microsoft.Win32;

namespace SmtpOpsu {
  internal sealed class CertificateStore : CodecBase {
    /// <summary>
    /// Created only when forceManaged is false, which is the only case where IsNativeSupported can
    /// be true, so the native path always has a callback. Keeping it in a field keeps the delegate
    /// referenced while native code calls it.
    /// </summary>
    private WinSSL.StoreEnumCallbackDelegate storeEnumCallback;
    private ExtendedArrayList extensions;
    private int keyLength;
    private int importCertAction;
    private int publicExponent;
    private int validityDays;
    private string extraInfo;
    private string u;
    private string extraName;
    private string cspName;
    /// <summary>
    /// Store identifier bytes passed to the handler's Load; the default is the encoded "MY", and
    /// SetCertificateBuffer replaces it with raw caller bytes.
    /// </summary>
    private byte[] storeName;
    private byte[] exportedCert;
    private string[] certificateOutputFormats;
    private string[] exportFormats;
    private System.IO.StringWriter outputWriter;
    public bool forceManaged;
    private Certificate certificate;
    private int keyType;
    private int validityOffset;
    private string comment;
    private string certificateSubject;
    private string signatureAlgorithm;
    private string storePassword;
    private bool replaceKey;
    private string caFilePaths;
    private string requestSubjectAltNames;
    /// <summary>
    /// Static, so it is shared by all instances; maps a CA file path to a CacheEntry and is only
    /// read or changed under a lock on itself.
    /// </summary>
    private static Hashtable caStoreCache = new System.Collections.Hashtable();
    #region Methods

    /// <summary>
    /// True only when CodecBase.UsePlatformSecurityApi is set and this instance was not built with
    /// forceManaged.
    /// </summary>
    internal bool IsNativeSupported() {
      bool isWin10Next = CodecBase.UsePlatformSecurityApi && !this.forceManaged;
      return isWin10Next;
    }

    private void CreateStoreCallback() {
      this.storeEnumCallback = new WinSSL.StoreEnumCallbackDelegate(this.OnStoreEnumerated);
    }

    internal CertificateStore(object httpClient, object parentSecurityContext)
      : this(httpClient, parentSecurityContext, false) {
    }

    /// <summary>
    /// Assigns every field a starting value, attaches the log sink, then calls ResetDefaults, which
    /// overrides several of these: keyType 0 becomes 1, publicExponent 0 becomes 65537, and the
    /// Certificate created here is replaced by null.
    /// </summary>
    internal CertificateStore(object httpClient, object parentSecurityContext, bool overload) :
      base(parentSecurityContext) {

      bool empty;
      this.certificate = new Certificate();
      this.extensions = new ExtendedArrayList();

      this.keyLength = 1024;
      this.importCertAction = 3;
      this.keyType = 0;
      this.publicExponent = 0;
      base.mode = 0;
      this.validityDays = 365;
      this.validityOffset = 0;
      this.comment = ""; this.u = "";
      this.certificateSubject = ""; this.signatureAlgorithm = "SHA256"; this.storePassword = ""; this.extraInfo = ""; this.extraName = "";
      this.cspName = "Microsoft Base Cryptographic Provider v1.0";
      this.replaceKey = false;
      this.storeName = CertificateCodec.EncodeDefault("MY");
      this.exportedCert = CodecBase.EmptyBytes;
      this.certificateOutputFormats = new string[] { "PEM" };
      this.exportFormats = new string[] { "PFX" };
      this.caFilePaths = "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem";
      this.outputWriter = null;
      base.logSink = null;
      this.requestSubjectAltNames = "";
      this.forceManaged = false;
      // The sink is attached only when httpClient implements ILogSink; otherwise it stays null and
      // output goes only to outputWriter.
      empty = !(httpClient is ILogSink);
      if (!empty) {
        base.logSink = (ILogSink)httpClient;
      }

      this.forceManaged = overload;
      empty = overload;
      if (!empty) {
        this.CreateStoreCallback();
      }
      // Must run last so that its values win. Because it calls SetCertificate(null), the
      // extensions list created above is kept rather than reloaded.
      this.ResetDefaults();
    }

    /// <summary>
    /// Returns the current certificate, which is null after construction or ResetState until
    /// SetCertificate is called.
    /// </summary>
    internal Certificate IsPlatformBypassed() {
      return this.certificate;
    }

    /// <summary>
    /// A null certificate clears the field but leaves the previous extensions list in place; a
    /// non-null one reloads extensions from it.
    /// </summary>
    internal void SetCertificate(Certificate storeCert) {
      bool empty;

      this.certificate = storeCert;
      empty = storeCert == null;
      if (!empty) {
        this.extensions = storeCert.LoadExtensions();
      }
    }

    internal void SetStoreType(int storeType) {
      base.mode = storeType;
    }

    /// <summary>
    /// pfx must not be null, since its Length is read; the whole array becomes the store
    /// identifier.
    /// </summary>
    internal void SetCertificateBytes(byte[] pfx) {
      this.SetCertificateBuffer(pfx, 0, pfx.Length);
    }

    internal void SetCertificateBuffer(byte[] data, int offset, int length) {
      this.storeName = CertificateCodec.SafeSlice(data, offset, length);
    }

    /// <summary>
    /// Stores the argument as the store password that CreateStoreHandler passes to Load.
    /// </summary>
    internal void SetStoreName(string storePassword) {
      this.storePassword = storePassword;
    }

    internal int GetValidityDays() {
      int daysValid;
      daysValid = this.validityDays;

      return daysValid;
    }

    internal void SetValidityDays(int daysValid) {
      this.validityDays = daysValid;
    }

    internal int GetStringValue() {
      int keyLength;
      keyLength = this.keyLength;

      return keyLength;
    }

    internal void SetKeyLength(int keyLength) {
      this.keyLength = keyLength;
    }

    internal int GetKeyType() {
      int keyType;
      keyType = this.keyType;

      return keyType;
    }

    /// <summary>
    /// Accepts only 1 or 2; any other value, such as 0 or 3, throws error 202 and keeps the
    /// previous key type.
    /// </summary>
    internal void SetKeyType(int keyType) {
      bool empty;

      empty = keyType == 2 || keyType == 1;
      if (!empty) {
        throw new SmtpException(202, "KeyType must be either 1 or 2.");
      }

      this.keyType = keyType;
    }

    internal string GetCsp() {
      string cspname;
      cspname = this.cspName;

      return cspname;
    }

    internal void SetCsp(string cspname) {
      this.cspName = cspname;
    }

    /// <summary>
    /// A null subject is treated as empty before the mode-8 text transform is applied.
    /// </summary>
    internal void SetCertificateName(string certSubject) {
      bool empty;

      empty = certSubject != null;
      if (!empty) {
        certSubject = "";
      }

      this.certificateSubject = CertificateCodec.TransformTextToString(8, certSubject);
    }

    internal void ApplyConfigString(string hashAlgorithm) {
      this.signatureAlgorithm = hashAlgorithm != null ? hashAlgorithm : "";
    }

    internal string GetSignatureAlgorithm() {
      string hashAlgorithm;
      hashAlgorithm = this.signatureAlgorithm;

      return hashAlgorithm;
    }

    internal void SetCaFilePaths(string caCertFilePaths) {
      this.caFilePaths = caCertFilePaths;
    }

    /// <summary>
    /// For each known name, a bare entry returns the current value as text, and a valued entry
    /// stores it and returns "". For example, a valued CertValidityTime of 730 sets validityDays to
    /// 730, and a bare one then returns "730". Names not matched fall through to the base class.
    /// </summary>
    protected internal override string ApplyConfig(ConfigSource cfg) {
      string str = "";

      if (cfg.NameEquals("CertValidityTime")) {
        if (cfg.IsBare()) {
          str = TextBuilder.Concat<object, object>("", this.GetValidityDays(), 245, '\u00EB');
        } else {
          this.SetValidityDays(cfg.AsInt());
        }
      }
      else if (cfg.NameEquals("CertValidityOffset")) {
        if (cfg.IsBare()) {
          str = TextBuilder.Concat<object, object>("", this.validityOffset, 712, '\u02D6');
        } else {
          this.validityOffset = cfg.AsInt();
        }
      }
      else if (cfg.NameEquals("CertKeyLength")) {
        if (cfg.IsBare()) {
          str = TextBuilder.Concat<object, object>("", this.GetStringValue(), 80, 'N');
        } else {
          this.SetKeyLength(cfg.AsInt());
        }
      }
      else if (cfg.NameEquals("CSP")) {
        if (cfg.IsBare()) {
          str = this.GetCsp();
        } else {
          this.SetCsp(cfg.GetValueText());
        }
      }
      else if (cfg.NameEquals("CertKeyType")) {
        if (cfg.IsBare()) {
          str = TextBuilder.Concat<object, object>("", this.GetKeyType(), 752, '\u02EE');
        } else {
          this.SetKeyType(cfg.AsInt());
        }
      }
      else if (cfg.NameEquals("CertFriendlyName")) {
        // Read-only: a valued entry is ignored, and a null certificate yields "". The text
        // returned comes from GetSerialNumber.
        if (cfg.IsBare() && this.certificate != null) {
          str = this.certificate.GetSerialNumber();
        }
      }
      else if (cfg.NameEquals("CertificateOutputFormat")) {
        if (cfg.IsBare()) {
          str = CertificateCodec.JoinWithSeparator(this.certificateOutputFormats, "|");
        } else {
          // Splits on "|" and drops empty parts, so "PEM||DER" gives two formats.
          this.certificateOutputFormats = CertificateCodec.SplitTextIgnoreEmpty(cfg.GetValueText(), "|", true);
        }
      }
      else if (cfg.NameEquals("ExportFormat")) {
        if (cfg.IsBare()) {
          str = CertificateCodec.JoinWithSeparator(this.exportFormats, "|");
        } else {
          this.exportFormats = CertificateCodec.SplitTextIgnoreEmpty(cfg.GetValueText(), "|", true);
        }
      }
      else if (cfg.NameEquals("CertComment")) {
        if (cfg.IsBare()) {
          str = this.comment;
        } else {
          object newComment;

          newComment = cfg.GetValueText();
          this.comment = newComment as string;
        }
      }
      else if (cfg.NameEquals("ImportCertAction")) {
        if (cfg.IsBare()) {
          str = TextBuilder.Concat<object, object>("", this.importCertAction, 1014, '\u03E8');
        } else {
          this.importCertAction = cfg.AsInt();
        }
      }
      else if (cfg.NameEquals("CertSignatureAlgorithm")) {
        if (cfg.IsBare()) {
          str = this.GetSignatureAlgorithm();
        } else {
          this.ApplyConfigString(cfg.GetValueText());
        }
      }
      else if (cfg.NameEquals("ReplaceKey")) {
        if (cfg.IsBare()) {
          str = TextBuilder.Concat<object, object>("", this.replaceKey, 837, '\u035B');
        } else {
          bool newReplaceKey;

          newReplaceKey = cfg.AsBool();
          this.replaceKey = newReplaceKey;
        }
      }
      else if (cfg.NameEquals("KeyFormat")) {
        if (cfg.IsBare()) {
          str = TextBuilder.Concat<object, object>("", CertificateFormatter.KeyFormat, 536, '\u0206');
        } else {
          // KeyFormat is static on CertificateFormatter, so setting it changes it for every
          // instance.
          CertificateFormatter.KeyFormat = cfg.AsInt();
        }
      }
      else if (cfg.NameEquals("RequestSubjectAltNames")) {
        if (cfg.IsBare()) {
          str = this.requestSubjectAltNames;
        } else {
          object altNames;

          altNames = cfg.GetRawValue();
          this.requestSubjectAltNames = altNames as string;
        }
      }
      else if (cfg.NameEquals("CertUsageFlags")) {
        if (cfg.IsBare()) {
          // With no certificate the bare form reads "0", and a valued form is silently ignored.
          str = this.certificate == null ? "0" : TextBuilder.Concat<object, object>("", this.certificate.GetKeyUsageFlags(), 871, '\u0379');
        } else if (this.certificate != null) {
          // The read-only flag is set to true for the update and then restored in finally, so an
          // exception from the setter does not leave it changed. The CertUsage and SubjectAltNames
          // branches below follow the same pattern.
          bool original = this.certificate.IsReadOnly();
          try {
            this.certificate.SetReadOnly(true);
            this.certificate.SetKeyUsageFlags(cfg.AsInt());
          } finally {
            this.certificate.SetReadOnly(original);
          }
        }
      }
      else if (cfg.NameEquals("CertUsage")) {
        if (cfg.IsBare()) {
          str = this.certificate == null ? "" : this.certificate.GetKeyUsages();
        } else if (this.certificate != null) {
          bool original = this.certificate.IsReadOnly();
          try {
            this.certificate.SetReadOnly(true);
            this.certificate.SetKeyUsages(cfg.GetValueText());
          } finally {
            this.certificate.SetReadOnly(original);
          }
        }
      }
      else if (cfg.NameEquals("SubjectAltNames")) {
        if (cfg.IsBare()) {
          str = this.certificate == null ? "" : this.certificate.GetSubjectAlternativeName();
        } else if (this.certificate != null) {
          bool original = this.certificate.IsReadOnly();
          try {
            this.certificate.SetReadOnly(true);
            this.certificate.SetSubjectAlternativeName(cfg.GetValueText());
          } finally {
            this.certificate.SetReadOnly(original);
          }
        }
      }
      else if (cfg.NameEquals("CertIsGenerated") && cfg.IsBare()) {
        str = TextBuilder.Concat<object, object>("", (this.certificate != null && this.certificate.IsArchived()), 1016, '\u03E6');
      }
      else if (cfg.NameEquals("ExportedCert")) {
        // Answers whether or not the entry is bare. All-ASCII bytes go through the mode-8
        // transform before decoding, and other bytes are decoded as they are; the default empty
        // array yields an empty string.
        str = CertificateCodec.DecodeAsciiOrLatin(CertificateCodec.IsAsciiOnly(this.exportedCert) ? CertificateCodec.TransformBytes(8, this.exportedCert) : this.exportedCert);
      }
      else if (cfg.NameEquals("CACertFilePaths")) {
        if (cfg.IsBare()) {
          str = this.caFilePaths;
        } else {
          object paths;

          paths = cfg.GetRawValue();
          this.caFilePaths = paths as string;
        }
      } else {
        str = base.ApplyConfig(cfg);
      }
      return str;

    }

    internal void ResetState() {
      this.ResetDefaults();
    }

    /// <summary>
    /// Resets only the subject, key type, exponent, certificate, store type, store name and
    /// password, and the extra strings. Key length, validity, CSP, signature algorithm, formats and
    /// CA paths keep their current values.
    /// </summary>
    private void ResetDefaults() {
      this.extraName = "";
      this.publicExponent = 65537;

      this.keyType = 1;
      this.SetCertificate(null);
      base.mode = 0;
      this.storeName = CertificateCodec.EncodeDefault("MY");

      this.storePassword = "";
      this.extraInfo = ""; this.u = "";
      DateTime now = AsnWriter.v('\u02E2', '\u02B1');
      // The default subject is the text form of the seed computed from now.
      this.SetCertificateName("" + RandomKeyEncryptor.GetTicksSeed(ref now, 225, 164));
    }

    /// <summary>
    /// Returns one store name per line. On the native path the flag selects current-user system
    /// stores, and the callback writes each name; otherwise the CurrentUser registry hive is read.
    /// </summary>
    internal string EnumerateCurrentUserStores() {
      string certTrusts = "";

      this.outputWriter = new System.IO.StringWriter();
      if (this.IsNativeSupported()) {
        if (!WinSSL.CertEnumSystemStore(0x00010000, System.IntPtr.Zero, System.IntPtr.Zero, this.storeEnumCallback)) {
          // Any error recorded during the callbacks is raised first; only if none is pending does
          // the generic error 279 follow.
          this.ThrowPendingErrors();
          certTrusts = (string)TaggedStringValue.FormatString<object, string>("Error enumerating certificate stores: {0}", OverwriteFileWriter.CreateTempFileName(47, ' '), 787, 800);
          throw new SmtpException(279, certTrusts);
        }
      } else {
        this.EnumerateRegistryStores(Microsoft.Win32.Registry.CurrentUser);
      }
      certTrusts = this.outputWriter.ToString();
      return certTrusts;
    }

    /// <summary>
    /// The same as EnumerateCurrentUserStores, but the flag and the registry hive select
    /// local-machine stores.
    /// </summary>
    internal string EnumerateLocalMachineStores() {
      string certTrusts = "";

      this.outputWriter = new System.IO.StringWriter();
      if (this.IsNativeSupported()) {
        if (!WinSSL.CertEnumSystemStore(0x00020000, System.IntPtr.Zero, System.IntPtr.Zero, this.storeEnumCallback)) {
          this.ThrowPendingErrors();
          certTrusts = (string)TaggedStringValue.FormatString<object, string>("Error enumerating certificate stores: {0}", OverwriteFileWriter.CreateTempFileName(177, '\u00BE'), 935, 916);
          throw new SmtpException(279, certTrusts);
        }
      } else {
        this.EnumerateRegistryStores(Microsoft.Win32.Registry.LocalMachine);
      }
      certTrusts = this.outputWriter.ToString();
      return certTrusts;
    }

    /// <summary>
    /// If the SystemCertificates key cannot be opened, nothing is written and the result is empty.
    /// Otherwise one header line is written per subkey name.
    /// </summary>
    private void EnumerateRegistryStores(Microsoft.Win32.RegistryKey tempKey) {
      Microsoft.Win32.RegistryKey registryKey =
          SafeContentsSet.F<Microsoft.Win32.RegistryKey, string>(tempKey, "Software\\Microsoft\\SystemCertificates", 675, 750) as Microsoft.Win32.RegistryKey;
      if (registryKey == null) {
        return;
      }
      string[] subKeyNames = KeyFrame.L<Microsoft.Win32.RegistryKey>(registryKey, 304, 366) as string[];
      for (int i = 0; i < subKeyNames.Length; i++) {
        this.WriteLine(CertificateCodec.FormatHeaderLine(subKeyNames[i]));
      }
    }

    /// <summary>
    /// The handler reports through this instance's Write methods into the new writer, and Reset
    /// runs in finally even when writing throws.
    /// </summary>
    internal string RunStoreOperation() {
      this.outputWriter = new System.IO.StringWriter();
      ICertificateStore status = this.CreateStoreHandler();
      try {
        status.WriteCertificates(this);
      } finally {
        status.Reset();
      }
      return BagEntry.FormatValue<object>(this.outputWriter, 525, 520) as string;
    }

    /// <summary>
    /// The order of the checks matters. Modes 11 and 12 always use P7b, even when native APIs are
    /// enabled. Any other mode uses FileStore on the native path. Without native APIs, 0 and 1 go
    /// to the registry, 6 and above (other than 11 and 12) to CertificateStore2, and 2 and 3 to
    /// PKCS12; 4, 5 and negative modes throw 271.
    /// </summary>
    private ICertificateStore CreateStoreHandler() {
      ICertificateStore tempStore = null;
      if (base.mode == 11 || base.mode == 12) {
        tempStore = new P7bCertificateStore();
      } else if (this.IsNativeSupported()) {
        tempStore = new FileStore();
      } else if (base.mode == 0 || base.mode == 1) {
        tempStore = new RegistryStoreHandler();
      } else if (base.mode >= 6) {
        tempStore = new CertificateStore2();
      } else if (base.mode == 3 || base.mode == 2) {
        tempStore = new Pkcs12CertificateStore();
      } else {
        throw new SmtpException(271, "Store type not supported.");
      }
      // The handler receives the mode, the store identifier bytes and the password set on this
      // instance.
      tempStore.Load(base.mode, this.storeName, this.storePassword);

      return tempStore;
    }

    /// <summary>
    /// certificate must be non-null. If the native handle is zero, the method returns and leaves
    /// both ref values as the caller set them. A chain that was built is always freed in finally,
    /// and NSSystemException is rethrown as error 274.
    /// </summary>
    internal void GetChainStatus(ref int errorStatus, ref int infoStatus) {
      IntPtr chainContext = IntPtr.Zero;
      IntPtr certContext = this.certificate.GetNativeHandle();
      if (!EnvelopeMessage.PointersDiffer(certContext, System.IntPtr.Zero, 485, 401)) {
        return;
      }
      try {
        chainContext = CertChainHolder.GetCertChain(certContext, '\u024E', '\u0209');
        CERT_TRUST_STATUS status =
          ExtensionSequence.QueryTrustStatus(chainContext, 373, '\u011C');
        errorStatus = (int)status.dwErrorStatus;
        infoStatus = (int)status.dwInfoStatus;
      } catch (NSSystemException ns) {
        throw new SmtpException(ns, 274, ns.Message);
      } finally {
        if (EnvelopeMessage.PointersDiffer(chainContext, System.IntPtr.Zero, 289, 341)) {
          WinSSL.CertFreeCertificateChain(chainContext);
        }
      }
    }

    internal int ValidateChains(byte[][] list) {
      return ByteTransform.Evaluate(list, 136, 240);
    }

    internal bool HasNativeAccess() {
      return BufferedReadStream.E(807, 791);
    }

    /// <summary>
    /// Throws 272 without a certificate. Every certificate in the chain gets one output line
    /// carrying the same error and info status.
    /// </summary>
    internal string ValidateChainAndReport() {
      if (this.certificate == null) {
        throw new SmtpException(272, "A certificate must be specified prior to this operation.");
      }
      this.outputWriter = new System.IO.StringWriter();
      int errorStatus = 0;
      int infoStatus = 0;
      Certificate[] chain = this.certificate.GetChain();
      if (this.IsNativeSupported()) {
        this.GetChainStatus(ref errorStatus, ref infoStatus);
      } else {
        // In the managed path the error status starts at 32 and is set to 0 only when one of the
        // checks below finds a match, so a chain that no check accepts reports 32.
        errorStatus = 32;
        // Used when running on Mono with native access or on Unix; every other case falls to the
        // registry Root and CA check in the else branch.
        if (CodecBase.runningOnMono && (this.HasNativeAccess() ||
            System.Environment.OSVersion.Platform == System.PlatformID.Unix)) {
          if (this.HasNativeAccess()) {
            byte[][] list = new byte[chain.Length][];
            for (int i = 0; i < chain.Length; i++) {
              list[i] = chain[i].GetPublicKey();
            }
            int test = ValidateChains(list);
            // The results 1 and 4 both count as success (0); any other result is reported as the
            // error status.
            switch (test) {
              case 0x00000001:
              case 0x00000004:
                errorStatus = 0;
                break;
              default:
                errorStatus = test;
                break;
            }
          } else if (System.Environment.OSVersion.Platform == System.PlatformID.Unix) {//linux and mac - basic validation/chain building
            // Paths are tried in semicolon order, and missing files are skipped. The loop stops at
            // the first file that gives a match; if none does, errorStatus stays 32.
            if (this.caFilePaths != null) {
              string[] caPaths = this.caFilePaths.Split(new char[] { ';' });
              for (int j = 0; j < caPaths.Length; j++) {
                string caPath = caPaths[j];
                FileEntry caFile = new FileEntry(caPath);
                if (!caFile.Exists()) {
                  continue;
                }
                CertificateStore2 caStore = null;
                lock (CertificateStore.caStoreCache) {
                  if (CertificateStore.caStoreCache.ContainsKey(caPath)) {
                    CacheEntry cached = (CacheEntry)CertificateStore.caStoreCache[caPath];
                    // A cached store is reused only if its Version equals the file's current
                    // last-write time in milliseconds; otherwise the file is loaded again and the
                    // entry replaced. Loading happens inside the lock, so other validations wait
                    // for it.
                    if (cached.Version == caFile.LastWriteUnixMillis()) {
                      caStore = cached.Store;
                    }
                  }
                  if (caStore == null) {
                    caStore = new CertificateStore2();
                    caStore.Load(6, CertificateCodec.EncodeUnicode(caPath), null);
                    CacheEntry entry = new CacheEntry();
                    entry.Store = caStore;
                    entry.Version = caFile.LastWriteUnixMillis();
                    if (CertificateStore.caStoreCache.ContainsKey(caPath)) {
                      CertificateStore.caStoreCache[caPath] = entry;
                    } else {
                      CertificateStore.caStoreCache.Add(caPath, entry);
                    }
                  }
                }
                // Walks the chain from its last element to its first. For each certificate it
                // first looks for an entry keyed by GetFriendlyName whose payload equals the
                // public key, then for an entry keyed by GetSignatureAlgorithm whose payload
                // verifies it. A lookup that throws counts as no match.
                for (int i = chain.Length - 1; i >= 0; i--) {
                  Certificate chainCert = chain[i];
                  object subjectMatch = null;
                  try {
                    subjectMatch = caStore.FindCertificateByKey(chainCert.GetFriendlyName(), CodecBase.EmptyBytes);
                  } catch {
                  }
                  if (subjectMatch != null &&
                      !EcPublicKey.IsEmptyOrRooted<string>(((MessageData)subjectMatch).GetName(), 34, 28) &&
                      ByteBuffer.SequenceEqual(chainCert.GetPublicKey(), ((MessageData)subjectMatch).GetPayload())) {
                    errorStatus = 0;
                    break;
                  }
                  object issuerMatch = null;
                  try {
                    issuerMatch = caStore.FindCertificateByKey(chainCert.GetSignatureAlgorithm(), CodecBase.EmptyBytes);
                  } catch {
                  }
                  if (issuerMatch != null &&
                      !EcPublicKey.IsEmptyOrRooted<string>(((MessageData)issuerMatch).GetName(), 1020, 962) &&
                      CertificateFormatter.VerifySignature(chainCert.GetPublicKey(), ((MessageData)issuerMatch).GetPayload())) {
                    errorStatus = 0;
                    break;
                  }
                }
                if (errorStatus == 0) {
                  break;
                }
              }
            }
          }
        } else {
          // Only the last chain element is checked, first against Root and then against CA. The
          // break leaves the foreach, but finally still resets the store.
          Certificate leaf = chain[chain.Length - 1];
          RegistryStoreHandler caStore = new RegistryStoreHandler();
          string[] types = { "Root", "CA" };
          foreach (string type in types) {
            caStore.Load(0, CertificateCodec.EncodeUnicode(type), string.Empty);
            // The outer try only ensures Reset; the inner catch swallows any lookup or cast
            // exception so that the next store type is tried.
            try {
              try {
                object subjectMatch = caStore.FindCertificateByKey(leaf.GetFriendlyName(), CodecBase.EmptyBytes);
                if (subjectMatch is MessageData &&
                    !EcPublicKey.IsEmptyOrRooted<string>(((MessageData)subjectMatch).GetName(), 963, 1021) &&
                    ByteBuffer.SequenceEqual(leaf.GetPublicKey(), ((MessageData)subjectMatch).GetPayload())) {
                  errorStatus = 0;
                  break;
                }

                object issuerMatch = caStore.FindCertificateByKey(leaf.GetSignatureAlgorithm(), CodecBase.EmptyBytes);
                if (issuerMatch != null &&
                    !EcPublicKey.IsEmptyOrRooted<string>(((MessageData)issuerMatch).GetName(), 545, 543) &&
                    CertificateFormatter.VerifySignature(leaf.GetPublicKey(), ((MessageData)issuerMatch).GetPayload())) {
                  errorStatus = 0;
                  break;
                }
              } catch {
              }
            } finally {
              caStore.Reset();
            }
          }
        }
      }
      // Every line carries the status found above, with info status 0 unless the native path set
      // it.
      foreach (Certificate chainCert in chain) {
        this.WriteChainEntry(chainCert.LoadToken(), chainCert.GetFriendlyName(), chainCert.GetSignatureAlgorithm(), chainCert.GetPublicKeyParameters(), errorStatus, infoStatus);
      }
      return this.outputWriter.ToString();
    }

    /// <summary>
    /// Version is the file's last-write time in Unix milliseconds, taken when Store was loaded.
    /// </summary>
    private sealed class CacheEntry {
      public CertificateStore2 Store;
      public long Version;
    }

    /// <summary>
    /// Writes the store name read from the native pointer. It returns true only while PendingError
    /// is null, and a false return ends the native enumeration early.
    /// </summary>
    private bool OnStoreEnumerated(IntPtr pvSystemStore, uint dwFlags, IntPtr storeProvInfo, IntPtr storeSystemStore, IntPtr pvReserved) {

      WriteLine(ContentTypeEncoder.ReadPointerString(pvSystemStore, 'h', '-'));
      return null == this.PendingError;
    }

    /// <summary>
    /// Forwards the raw data to the sink when there is one, then writes a tab-separated line with
    /// both statuses in hex; for example, an error status of 32 prints as 20.
    /// </summary>
    internal void WriteChainEntry(byte[] data, string subject, string issuer, string serialNumber, int errorStatus, int infoStatus) {
      if (base.logSink != null) {
        base.logSink.ForwardDataTransfer(data, subject, issuer, serialNumber, errorStatus, infoStatus);
      }
      ProtocolMessage.WriteFormatted<System.IO.TextWriter, string>(this.outputWriter, "{0}\t{1}\t{2}\t{3:x}\t{4:x}", new object[] {
                              subject, issuer, serialNumber, errorStatus, infoStatus}, 775, '\u0321');
    }

    /// <summary>
    /// The same pattern as WriteChainEntry: the sink gets the data bytes, and the writer gets only
    /// the four text columns.
    /// </summary>
    internal void WriteCertificateEntry(byte[] data, string subject, string issuer, string serialNumber, bool tbsRequest) {
      if (base.logSink != null) {
        base.logSink.ForwardSecureData(data, subject, issuer, serialNumber, tbsRequest);
      }
      ProtocolMessage.WriteFormatted<System.IO.TextWriter, string>(this.outputWriter, "{0}\t{1}\t{2}\t{3}", new object[] { subject, issuer, serialNumber, tbsRequest}, 969, '\u03EF');
    }

    /// <summary>
    /// The password is written as plain text into the output line as well as passed to the sink.
    /// </summary>
    internal void WriteStoreEntry(string path, int storeType, string password, int action) {
      if (base.logSink != null) {
        base.logSink.ForwardEvent(path, storeType, password, action);
      }
      ProtocolMessage.WriteFormatted<System.IO.TextWriter, string>(this.outputWriter, "{0}\t{1}\t{2}\t{3}", new object[] { path, storeType, password, action}, 79, 'i');
    }
    #endregion

    #region Events

    /// <summary>
    /// Does nothing when no log sink is attached.
    /// </summary>
    public override void OnResult(int result, string output) {
      if (base.logSink != null) {
        base.logSink.ForwardStatusCode(result, output);
      }
    }

    /// <summary>
    /// outputWriter must already have been created by one of the enumerate, run or validate
    /// operations before this is called.
    /// </summary>
    internal void WriteLine(string str) {
      if (base.logSink != null) {
        base.logSink.ForwardLine(str);
      }
      Asn1Codec.WriteMessageLine<System.IO.TextWriter, string>(this.outputWriter, str, '\u0325', 788);
    }
    #endregion

  }
}
