/*
 * Manages a certificate store session. It holds key-generation and export settings, answers named
 * configuration properties, lists certificate stores and their certificates, and reports the trust
 * status of the current certificate's chain. Each listing method creates a fresh StringWriter in
 * listWriter. The log methods forward every entry to settings.h when one is set and also append a
 * tab-separated line, so each call returns the text written during that call.
 * GetTimeoutMilliseconds decides between native Windows calls and fallbacks: the registry, a
 * loader chosen by store type, system stores or CA bundle files. A static cache shared by all
 * instances keeps opened CA bundle stores by path and reuses each one while the file's last-write
 * ticks are unchanged.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace HttpOpsl {
  internal sealed class CertificateManager : ConfigurableBase {
    /// <summary>
    /// Created only by InitializeRuntime, so it stays null when the constructor is told to skip
    /// runtime setup. Keeping it in a field holds the delegate alive while native code may call it.
    /// </summary>
    private nsoftware.Sys.Internal.Public.WinSSL.StoreEnumCallbackDelegate storeEnumCallback;
    private StoreCertificate certificate;
    /// <summary>
    /// Starts at 1024 and is read and written through CertKeyLength. SetTimeoutMilliseconds is its
    /// setter.
    /// </summary>
    private int keyLength;
    /// <summary>
    /// The constructor sets 0, but ApplyDefaults then sets 65537, so a new instance holds 65537.
    /// </summary>
    private int publicExponent;
    /// <summary>
    /// Chooses the loader in CreateLoader. Reset puts it back to 0.
    /// </summary>
    private int storeType;
    private int validityOffset;
    private string csp;
    /// <summary>
    /// Store identifier bytes passed to the loader together with storeType and hostName; the
    /// default is the UTF-8 bytes of "MY".
    /// </summary>
    private byte[] storeData;
    /// <summary>
    /// Starts empty; it is only read back through the ExportedCert property.
    /// </summary>
    private byte[] exportedCert;
    /// <summary>
    /// The log methods write to whichever writer the latest listing call created.
    /// </summary>
    private System.IO.StringWriter listWriter;
    private string requestSubjectAltNames;
    public bool DisableNativeEnumeration;
    /// <summary>
    /// Carries the values behind CertValidityTime, CertComment, CertSignatureAlgorithm,
    /// CertificateOutputFormat and ExportFormat, plus the password. It also holds settings.h, the
    /// optional receiver of every log call.
    /// </summary>
    private Shake256Algorithm.StoreSettings settings;

    /// <summary>
    /// True only when UsePlatformSecurityApi is set and DisableNativeEnumeration is false. Store
    /// listing, loader choice and chain checks all branch on it.
    /// </summary>
    internal bool GetTimeoutMilliseconds() { return (UsePlatformSecurityApi && !DisableNativeEnumeration); }

    private void InitializeRuntime() {
      storeEnumCallback = new nsoftware.Sys.Internal.Public.WinSSL.StoreEnumCallbackDelegate(OnStoreEnumerated);
    }

    /// <summary>
    /// Passes false, so native enumeration stays enabled and the callback is created.
    /// </summary>
    internal CertificateManager(object chainItem, object creator) : this(chainItem, creator, false) {}

    /// <summary>
    /// After the fields are set, ApplyDefaults runs last and overrides publicExponent, retries (the
    /// key type), certificate, storeType, storeData, hostName and the password.
    /// </summary>
    internal CertificateManager(object chainItem, object creator, bool skipRuntimeInit) : base(creator) {
      settings = new Shake256Algorithm.StoreSettings();
      certificate = new StoreCertificate();
      outputStack = new BracketList();
      keyLength = 1024;
      // Backs ImportCertAction; it starts at 3.
      exitCode = 3;
      // Backs CertKeyType. ApplyDefaults changes this 0 to 1, so a fresh instance reports key type
      // 1.
      retries = 0;
      publicExponent = 0;
      storeType = 0;
      // ApplyDefaults never touches this value, so Reset keeps any validity time set later; the
      // default stays 365.
      settings.U = 365;
      validityOffset = 0;
      settings.G = "";
      prompt = "";
      settings.b = "";
      settings.L = "SHA256";
      hostName = "";
      settings.O = "";
      userName = "";
      csp = "Microsoft Base Cryptographic Provider v1.0";
      isBusy = false;
      storeData = CertificateCodec.EncodeUtf8("MY");
      exportedCert = EmptyBytes;
      settings.k = new string[1] { "PEM" };
      settings.Q = new string[1] { "PFX" };
      // A semicolon-separated list of CA bundle paths. BuildCertificateChain tries them in this
      // order on Unix.
      cipherName = "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem";
      listWriter = null;
      settings.h = null;
      requestSubjectAltNames = "";
      DisableNativeEnumeration = false;
      // Any other chainItem type is ignored, which leaves settings.h null so the log methods write
      // only to listWriter.
      if (chainItem is al) {
        settings.h = (al)chainItem;
      }
      // Skipping runtime setup also disables native enumeration, so the null callback is never
      // passed to native code.
      DisableNativeEnumeration = skipRuntimeInit;
      if (!skipRuntimeInit) InitializeRuntime();
      ApplyDefaults();
    }

    internal StoreCertificate GetCertificate() {
      return certificate;
    }

    /// <summary>
    /// A non-null certificate also replaces outputStack with its extension collection. Passing null
    /// keeps the previous outputStack.
    /// </summary>
    internal void SetCertificate(StoreCertificate newValue) {
      certificate = newValue;
      if (newValue != null) {
        outputStack = newValue.GetExtensionCollection();
      }
    }

    internal void SetStoreType(int newValue) {
      storeType = newValue;
    }

    /// <summary>
    /// newValue must not be null, because its Length is read before slicing.
    /// </summary>
    internal void SetStoreData(byte[] newValue) {
      CopyStoreData(newValue, 0, newValue.Length);
    }

    internal void CopyStoreData(byte[] newValue, int newValueOffset, int newValueLength) {
      storeData = CertificateCodec.Slice(newValue, newValueOffset, newValueLength);
    }

    /// <summary>
    /// Stored in hostName, which CreateLoader passes as the third argument to loader.W.
    /// </summary>
    internal void SetEncodingName(string newValue) {
      hostName = newValue;
    }

    internal int GetValidityTime() {
      return settings.U;
    }

    internal void SetValidityTime(int newValue) {
      settings.U = newValue;
    }

    internal int GetKeyLength() {
      return keyLength;
    }

    /// <summary>
    /// Stores the key length despite the method name; CertKeyLength uses it as its setter.
    /// </summary>
    internal void SetTimeoutMilliseconds(int newValue) {
      keyLength = newValue;
    }

    internal int GetKeyType() {
      return retries;
    }

    internal void SetKeyType(int newValue) {
      // Any value other than 1 or 2 throws error 202 and leaves the current key type unchanged;
      // for example, 3 is rejected.
      if (newValue != 2 && newValue != 1) {
        throw new HttpOpsException(202, "KeyType must be either 1 or 2.");
      }
      retries = newValue;
    }

    internal string GetCodePageFlag() {
      return csp;
    }

    internal void SetCsp(string newValue) {
      csp = newValue;
    }

    internal void SetPassword(string newValue) {
      // A null password is treated as empty before mode-8 text transform, so settings.b is never
      // built from null.
      if (newValue == null) {
        newValue = "";
      }
      settings.b = CertificateCodec.TransformStringFromText(8, newValue);
    }

    /// <summary>
    /// Sets the signature algorithm read by GetEncodingName, with null stored as "".
    /// </summary>
    internal void GetStringLength(string newValue) {
      settings.L = (newValue != null ? newValue : "");
    }

    internal string GetEncodingName() {
      return settings.L;
    }

    internal void SetCACertFilePaths(string newValue) {
      cipherName = newValue;
    }

    /// <summary>
    /// Branches are tested in order and the first name match wins. When request.R() is true a
    /// branch returns the current value as text; otherwise it stores the value and falls through to
    /// return "". Names that match nothing go to the base class.
    /// </summary>
    protected internal override string ApplyConfigProperty(ParameterSet request) {
      if (request.l("CertValidityTime")) {
        if (request.R()) {
          return GetValidityTime().ToString();
        }
        else {
          SetValidityTime(request.X());
        }
      }
      else if (request.l("CertValidityOffset")) {
        if (request.R()) {
          return validityOffset.ToString();
        }
        else {
          validityOffset = request.X();
        }
      }
      else if (request.l("CertKeyLength")) {
        if (request.R()) {
          return GetKeyLength().ToString();
        }
        else {
          SetTimeoutMilliseconds(request.X());
        }
      }
      else if (request.l("CSP")) {
        if (request.R()) {
          return GetCodePageFlag();
        }
        else {
          SetCsp(request.l());
        }
      }
      else if (request.l("CertKeyType")) {
        if (request.R()) {
          return GetKeyType().ToString();
        }
        else {
          SetKeyType(request.X());
        }
      }
      else if (request.l("CertFriendlyName")) {
        // This property has no write branch, so setting it does nothing. Reading it without a
        // certificate returns "".
        if (request.R() && certificate != null) {
          return certificate.GetIssuerName();
        }
      }
      else if (request.l("CertificateOutputFormat")) {
        if (request.R()) {
          // The formats are joined with "|" on read and split on "|" on write, so the default
          // reads back as "PEM".
          return CertificateCodec.JoinStrings(settings.k, "|");
        }
        else {
          settings.k = CertificateCodec.SplitStringTrimmed(request.l(), "|", true);
        }
      }
      else if (request.l("ExportFormat")) {
        if (request.R()) {
          return CertificateCodec.JoinStrings(settings.Q, "|");
        }
        else {
          settings.Q = CertificateCodec.SplitStringTrimmed(request.l(), "|", true);
        }
      }
      else if (request.l("CertComment")) {
        if (request.R()) {
          return settings.G;
        }
        else {
          settings.G = request.l();
        }
      }
      else if (request.l("ImportCertAction")) {
        if (request.R()) {
          return exitCode.ToString();
        }
        else {
          exitCode = request.X();
        }
      }
      else if (request.l("CertSignatureAlgorithm")) {
        if (request.R()) {
          return GetEncodingName();
        }
        else {
          GetStringLength(request.l());
        }
      }
      else if (request.l("ReplaceKey")) {
        if (request.R()) {
          return isBusy.ToString();
        }
        else {
          isBusy = request.k();
        }
      }
      else if (request.l("KeyFormat")) {
        if (request.R()) {
          // The value is kept on KeyConverter rather than in this instance's fields.
          return KeyConverter.ResultCounter.ToString();
        }
        else {
          KeyConverter.ResultCounter = request.X();
        }
      }
      else if (request.l("RequestSubjectAltNames")) {
        if (request.R()) {
          return requestSubjectAltNames;
        }
        else {
          requestSubjectAltNames = request.p();
        }
      }
      else if (request.l("CertUsageFlags")) {
        if (request.R()) {
          // Without a certificate a read returns "0" and a write is ignored.
          return certificate == null ? "0" : certificate.GetKeyUsageFlags().ToString();
        }
        else if (certificate != null) {
          // Writing is switched on just for this call. The finally block restores the earlier
          // AllowWrite state even if the setter throws.
          bool b = certificate.GetAllowWrite();
          try {
            certificate.SetAllowWrite(true);
            certificate.SetKeyUsageFlags(request.X());
          }
          finally {
            certificate.SetAllowWrite(b);
          }
        }
      }
      else if (request.l("CertUsage")) {
        if (request.R()) {
          return certificate == null ? "" : certificate.GetKeyUsageText();
        }
        else if (certificate != null) {
          bool b = certificate.GetAllowWrite();
          try {
            certificate.SetAllowWrite(true);
            certificate.SetKeyUsage(request.l());
          }
          finally {
            certificate.SetAllowWrite(b);
          }
        }
      }
      else if (request.l("SubjectAltNames")) {
        if (request.R()) {
          // Reads come from GetOsMajorVersion, while writes go to SetSubjectAltName.
          return certificate == null ? "" : certificate.GetOsMajorVersion();
        }
        else if (certificate != null) {
          bool b = certificate.GetAllowWrite();
          try {
            certificate.SetAllowWrite(true);
            certificate.SetSubjectAltName(request.l());
          }
          finally {
            certificate.SetAllowWrite(b);
          }
        }
      }
      else if (request.l("CertIsGenerated") && request.R()) {
        return (certificate != null && certificate.HasLoadedCertificate()).ToString();
      }
      else if (request.l("ExportedCert")) {
        // Has no read/write check, so a write also returns the text. Bytes that pass IsAsciiText
        // go through the mode-8 transform before they are decoded.
        return CertificateCodec.DecodeAsciiOrLatin1(CertificateCodec.IsAsciiText(exportedCert) ? CertificateCodec.TransformBytes(8, exportedCert) : exportedCert);
      }
      else if (request.l("CACertFilePaths")) {
        if (request.R()) {
          return cipherName;
        }
        else {
          cipherName = request.p();
        }
      }
      else {
        return base.ApplyConfigProperty(request);
      }
      // Reached after every write branch and after a CertFriendlyName read with no certificate.
      return "";
    }

    internal void Reset() {
      // Only the values set by ApplyDefaults are restored. Key length, validity time, CSP, formats
      // and CA paths keep their current values.
      ApplyDefaults();
    }

    private void ApplyDefaults() {
      userName = "";
      publicExponent = 65537;
      retries = 1;
      SetCertificate(null);
      storeType = 0;
      storeData = CertificateCodec.EncodeUtf8("MY");
      hostName = "";
      settings.O = "";
      prompt = "";
      DateTime timestamp = BlowfishTransform.GetTimestamp(2, 6);
      // The timestamp-derived number becomes the password through SetPassword, so it gets the same
      // text transform as a user-supplied password.
      SetPassword("" + AesCipher3.GcmDecryptor.ComputeTicks(ref timestamp, 435, 472));
    }

    internal string ListCurrentUserStores() {
      listWriter = new System.IO.StringWriter();
      // On the native path each store name reaches LogMessage through OnStoreEnumerated. Otherwise
      // the registry subkeys are listed.
      if (GetTimeoutMilliseconds()) {
        if (!IdeaEncryptor.EnumerateCertStores(0x00010000, IntPtr.Zero, IntPtr.Zero, storeEnumCallback, 981, 'Ρ')) {
          // Errors already recorded are raised first; only if none is pending does the generic
          // error 279 follow.
          ThrowPendingErrors();
          throw new HttpOpsException(279, string.Format("Error enumerating certificate stores: {0}", ContentInfoSet.FormatSystemError(431, 394)));
        }
      }
      else {
        EnumerateRegistryStores(Registry.CurrentUser);
      }
      return listWriter.ToString();
    }

    internal string ListLocalMachineStores() {
      listWriter = new System.IO.StringWriter();
      if (GetTimeoutMilliseconds()) {
        if (!IdeaEncryptor.EnumerateCertStores(0x00020000, IntPtr.Zero, IntPtr.Zero, storeEnumCallback, 698, 'ˎ')) {
          ThrowPendingErrors();
          throw new HttpOpsException(279, string.Format("Error enumerating certificate stores: {0}", ContentInfoSet.FormatSystemError(29, 56)));
        }
      }
      else {
        EnumerateRegistryStores(Registry.LocalMachine);
      }
      return listWriter.ToString();
    }

    private void EnumerateRegistryStores(RegistryKey root) {
      // If the key is missing, nothing is logged and the caller returns an empty string. Each
      // store name is logged with its first letter capitalized.
      RegistryKey rk = root.OpenSubKey("Software\\Microsoft\\SystemCertificates");
      if (rk == null)
        return;
      string[] stores = rk.GetSubKeyNames();
      for (int i = 0; i < stores.Length; i++) {
        LogMessage(CertificateCodec.CapitalizeFirst(stores[i]));
      }
    }

    internal string ListCertificates() {
      listWriter = new System.IO.StringWriter();
      ICertificateLoader loader = CreateLoader();
      try {
        // The parameterless IV in the finally block runs even when listing with this instance
        // throws.
        loader.IV(this);
      }
      finally {
        loader.IV();
      }
      return listWriter.ToString();
    }

    private ICertificateLoader CreateLoader() {
      ICertificateLoader loader = null;
      // The order matters. Types 11 and 12 always get the P7b loader, even when native enumeration
      // is on. Native enumeration then takes every other type. With native enumeration off, type 6
      // or higher gets CapiStoreHandler, and types 4 and 5 throw error 271.
      if (storeType == 11 || storeType == 12) {
        loader = new P7bCertificateLoader();
      }
      else if (GetTimeoutMilliseconds()) {
        loader = new PemStoreHandler();
      }
      else if (storeType == 0 || storeType == 1) {
        loader = new CertificateStore();
      }
      else if (storeType >= 6) {
        loader = new CapiStoreHandler();
      }
      else if (storeType == 3 || storeType == 2) {
        loader = new ErrorText();
      }
      else {
        throw new HttpOpsException(271, "Store type not supported.");
      }
      loader.W(storeType, storeData, hostName);
      return loader;
    }

    internal void GetChainStatus(ref int errorStatus, ref int infoStatus) {
      IntPtr chainContext = IntPtr.Zero;
      // The caller must have set a certificate. A zero native handle leaves both status values as
      // they were passed in.
      IntPtr handle = certificate.GetNativeHandle();
      if (handle != IntPtr.Zero) {
        try {
          try {
            chainContext = TaggedAlgorithmParameters.GetCertificateChain(handle, 977, 'τ');
            nsoftware.Sys.Internal.Public.CERT_TRUST_STATUS status = FeedbackEncryptor.ReadTrustStatus(chainContext, 18, 9);
            errorStatus = status.dwErrorStatus;
            infoStatus = status.dwInfoStatus;
          }
          catch (nsoftware.Sys.Internal.Public.NSSystemException ex) {
            // Native errors are rewrapped as error 274, keeping the original as the inner
            // exception.
            throw new HttpOpsException(ex, 274, ex.Message);
          }
        }
        finally {
          if (chainContext != IntPtr.Zero) {
            // The chain context is freed in the finally block, so it is released even when reading
            // the trust status fails.
            nsoftware.Sys.Internal.Public.WinSSL.CertFreeCertificateChain(chainContext);
          }
        }
      }
    }

    internal int VerifyChainBundles(byte[][] chains) {
      return RsaParametersKey.EvaluateClientTrust(chains, 42, 125);
    }

    internal bool UsesOpenSslProvider() {
      return FeedbackEncryptor.IsEnvironmentReady('°', 185);
    }

    internal string BuildCertificateChain() {
      if (certificate == null)
        throw new HttpOpsException(272, "A certificate must be specified prior to this operation.");
      listWriter = new System.IO.StringWriter();
      int errorStatus = 0;
      int infoStatus = 0;
      StoreCertificate[] chain = certificate.GetChain();
      if (GetTimeoutMilliseconds()) {
        GetChainStatus(ref errorStatus, ref infoStatus);
      }
      else {
        // The fallback assumes status 32 until a trusted match resets it to 0. If no check
        // succeeds, every certificate is logged with 32.
        errorStatus = 32;
        if (IsMono && (UsesOpenSslProvider() || Environment.OSVersion.Platform == PlatformID.Unix)) {
          if (UsesOpenSslProvider()) {
            byte[][] bundles = new byte[chain.Length][];
            for (int i = 0; i < chain.Length; i++) {
              bundles[i] = chain[i].GetRawCertBytes();
            }
            int result = VerifyChainBundles(bundles);
            // Results 1 and 4 both count as success and become 0. Any other result, for example 7,
            // is logged as it is.
            switch (result) {
            case 1:
            case 4:
              errorStatus = 0;
              break;
            default:
              errorStatus = result;
              break;
            }
          }
          else if (Environment.OSVersion.Platform == PlatformID.Unix) {
            // Missing files are skipped, and the file loop stops at the first bundle that yields a
            // match.
            if (cipherName != null) {
              string[] caFiles = cipherName.Split(new char[] { ';' });
              for (int fileIndex = 0; fileIndex < caFiles.Length; fileIndex++) {
                string path = caFiles[fileIndex];
                FileHandle fileInfo = new FileHandle(path);
                if (!fileInfo.Exists())
                  continue;
                CapiStoreHandler store = null;
                // The lock is needed because the cache is static and shared across instances. A
                // cached store is reused only if the file's last-write ticks match. Otherwise a
                // new store is opened and replaces the entry.
                lock (storeCache) {
                  if (storeCache.ContainsKey(path)) {
                    CachedStoreEntry cached = (CachedStoreEntry)storeCache[path];
                    if (cached.Hash == fileInfo.GetLastWriteTicks()) {
                      store = cached.Store;
                    }
                  }
                  if (store == null) {
                    store = new CapiStoreHandler();
                    store.W(6, CertificateCodec.EncodeWithDefaultCharset(path), null);
                    CachedStoreEntry entry = new CachedStoreEntry();
                    entry.Store = store;
                    entry.Hash = fileInfo.GetLastWriteTicks();
                    if (storeCache.ContainsKey(path)) {
                      storeCache[path] = entry;
                    }
                    else {
                      storeCache.Add(path, entry);
                    }
                  }
                }
                // Walks from the last chain element to the first. A certificate counts as trusted
                // if the store has one with the same subject and identical raw bytes, or one found
                // by key data whose signature verifies it.
                for (int i = chain.Length - 1; i >= 0; i--) {
                  StoreCertificate current = chain[i];
                  CertificateInfo bySubject = null;
                  try {
                    bySubject = store.P(current.GetSubject(), EmptyBytes) as CertificateInfo;
                  }
                  catch { }
                  if (bySubject != null && !string.IsNullOrEmpty(bySubject.xA()) && ByteBuffer.ContentEquals(current.GetRawCertBytes(), bySubject.p())) {
                    errorStatus = 0;
                    break;
                  }
                  CertificateInfo byIssuer = null;
                  try {
                    byIssuer = store.P(current.GetKeyData(), EmptyBytes) as CertificateInfo;
                  }
                  catch { }
                  if (byIssuer != null && !string.IsNullOrEmpty(byIssuer.xA()) && KeyConverter.VerifySignature(current.GetRawCertBytes(), byIssuer.p())) {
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
        }
        else {
          // Only the last chain element is checked, first against the Root store and then against
          // CA. The break still runs the finally block, so the open store is closed.
          StoreCertificate root = chain[chain.Length - 1];
          CertificateStore systemStore = new CertificateStore();
          string[] storeNames = new string[] { "Root", "CA" };
          for (int i = 0; i < storeNames.Length; i++) {
            systemStore.OpenStore(0, CertificateCodec.EncodeWithDefaultCharset(storeNames[i]), string.Empty);
            try {
              try {
                CertificateInfo bySubject = systemStore.FindCertificate(root.GetSubject(), EmptyBytes) as CertificateInfo;
                if (bySubject != null && !string.IsNullOrEmpty(bySubject.xA()) && ByteBuffer.ContentEquals(root.GetRawCertBytes(), bySubject.p())) {
                  errorStatus = 0;
                  break;
                }
                CertificateInfo byIssuer = systemStore.FindCertificate(root.GetKeyData(), EmptyBytes) as CertificateInfo;
                if (byIssuer != null && !string.IsNullOrEmpty(byIssuer.xA()) && KeyConverter.VerifySignature(root.GetRawCertBytes(), byIssuer.p())) {
                  errorStatus = 0;
                  break;
                }
              }
              catch { }
            }
            finally {
              systemStore.CloseStore();
            }
          }
        }
      }
      // Every chain element is logged with the same errorStatus and infoStatus.
      foreach (StoreCertificate item in chain) {
        LogCertificate(item.GetCertificateBytes(), item.GetSubject(), item.GetKeyData(), item.GetSignatureAlgorithm(), errorStatus, infoStatus);
      }
      return listWriter.ToString();
    }

    private bool OnStoreEnumerated(IntPtr pvSystemStore, uint dwFlags, IntPtr pStoreInfo, IntPtr pvReserved, IntPtr pvArg) {
      LogMessage(Marshal.PtrToStringUni(pvSystemStore));
      // Enumeration is told to continue only while no error has been recorded.
      return lastError == null;
    }

    internal void LogCertificate(byte[] cur, string subject, string issuer, string expirationDate, int valid, int keyUsage) {
      if (settings.h != null) {
        settings.h.a(cur, subject, issuer, expirationDate, valid, keyUsage);
      }
      // The last two values are written in hex; for example, errorStatus 32 appears as "20".
      listWriter.WriteLine("{0}\t{1}\t{2}\t{3:x}\t{4:x}", new object[] { subject, issuer, expirationDate, valid, keyUsage });
    }

    internal void LogKeyEntry(byte[] cur, string subject, string issuer, string expirationDate, bool cache) {
      if (settings.h != null) {
        settings.h.D(cur, subject, issuer, expirationDate, cache);
      }
      listWriter.WriteLine("{0}\t{1}\t{2}\t{3}", new object[] { subject, issuer, expirationDate, cache });
    }

    internal void LogEntry(string csp, int csplen, string alg, int xch) {
      if (settings.h != null) {
        settings.h.L(csp, csplen, alg, xch);
      }
      listWriter.WriteLine("{0}\t{1}\t{2}\t{3}", new object[] { csp, csplen, alg, xch });
    }

    public override void OnError(int certType, string cert) {
      // Errors are only forwarded to settings.h; nothing is written to listWriter.
      if (settings.h != null) {
        settings.h.m(certType, cert);
      }
    }

    internal void LogMessage(string securestore) {
      if (settings.h != null) {
        settings.h.IL(securestore);
      }
      // The string goes to settings.h when one is set, and always to the current listWriter.
      listWriter.WriteLine(securestore);
    }

    /// <summary>
    /// Shared by all instances and keyed by CA bundle path. Access goes through a lock in
    /// BuildCertificateChain.
    /// </summary>
    private static Hashtable storeCache = new Hashtable();
    private sealed class CachedStoreEntry {
      public CapiStoreHandler Store;
      /// <summary>
      /// Holds the file's last-write ticks, not a content hash. A changed timestamp makes the
      /// cached store stale.
      /// </summary>
      public long Hash;
    }
  }
}
