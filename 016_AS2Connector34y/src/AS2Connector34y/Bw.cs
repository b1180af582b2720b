/*
 * Keeps SSPI security contexts for one authentication session, answers domain-controller lookups
 * through DsGetDcName, and shares credential handles across instances through a static cache.
 * KerberosAuthenticator takes a package name (default "Kerberos"), a password, a user and a
 * domain. InitializeContext then either borrows a valid CredentialEntry from the cache or passes
 * the settings to Bj.f. GenerateToken always runs InitializeContext first when either handle is
 * missing. CredentialCache2 locks on itself while scanning its list, and each CredentialEntry
 * keeps a locked reference count that decides when RemoveExpired may free its handle. SspiNative
 * pins caller buffers so the SSPI calls can read and write them in place.
 */
using System;
using System.Collections;
using System.Threading;
using System.Runtime.InteropServices;
namespace AS2Connector34y
{
 using nsoftware;
 using nsoftware.Sys;
 using nsoftware.Sys.Internal.Public;
 /// <summary>
 /// Each instance holds one credentials handle and one context handle (base.j). When the
 /// credentials come from the cache, state.Header holds the borrowed entry, and that decides how
 /// Dispose cleans up.
 /// </summary>
 internal sealed class KerberosAuthenticator : Bj
 {
  [DllImport("Netapi32.dll", CharSet=CharSet.Unicode)]
  private static extern uint DsGetDcName(string computerName, string domainName, IntPtr domainGuid, string siteName, uint flags, out IntPtr domainControllerInfo);
  [DllImport("Netapi32.dll", CharSet=CharSet.Unicode)]
  private static extern int NetApiBufferFree(IntPtr buffer);
  /// <summary>
  /// These three statics are shared by every instance in the process. Caching stays off until
  /// SetCacheEnabled(true), and SetCacheTimeout stores any value without a range check.
  /// </summary>
  private static bool cacheEnabled = false;
  private static CredentialCache2 cache = new CredentialCache2();
  private static int cacheTimeout = 3600;
  private SecHandle credentialsHandle;
  private string targetName;
  private SSLSockFilter.PendingBuffer state;
  public bool UsesKerberos()
  {
   bool r = MelmeTro.As2connectorOps.DummyClass.CompareStrings<string, string>(state.Text, "Kerberos", 'ʤ', 748);
   return r;
  }
  public void SetPackageName(string packageName)
  {
   state.Text = packageName;
  }
  public static void SetCacheEnabled(bool enabled)
  {
   cacheEnabled = enabled;
  }
  public static bool IsCacheEnabled()
  {
   return cacheEnabled;
  }
  public static void ExpireCredentials()
  {
   cache.RemoveExpired();
  }
  public static int GetCacheTimeout()
  {
   return cacheTimeout;
  }
  public static void SetCacheTimeout(int timeout)
  {
   cacheTimeout = timeout;
  }
  /// <summary>
  /// ForestName works as an optional out slot: only element 0 is written, and only when the array
  /// is non-null and non-empty. The returned string comes from the Manufacturer field of the native
  /// structure. The native buffer is freed in the finally block, whether the method returns or
  /// throws.
  /// </summary>
  public static string FindDomainController(string[] ForestName)
  {
   IntPtr buffer = IntPtr.Zero;
   string s = null;
   try {
    uint rc = DsGetDcName(null, null, IntPtr.Zero, null, 0x40000000, out buffer);
    if (rc != 0) {
     throw new System.SystemException(string.Format("Could not query for the Domain Controller information ({0:X8}): {1}", rc, NativeInterop.FormatErrorMessage((int)rc)));
    }
    NativeFileInfo info = (NativeFileInfo)Marshal.PtrToStructure(buffer, typeof(NativeFileInfo));
    if (ForestName != null && ForestName.Length > 0) {
     ForestName[0] = ErrorDescriber.DecodeTrimmed<string>(info.Description, new char[]{'\\'}, 'ϔ', 1015);
    }
    s = info.Manufacturer;
   } finally {
    if (buffer != IntPtr.Zero) {
     NetApiBufferFree(buffer);
    }
   }
   return s;
  }
  /// <summary>
  /// Every handle and credential field starts as null, so the first InitializeContext or
  /// GenerateToken call sets them up.
  /// </summary>
  public KerberosAuthenticator() : base()
  {
   credentialsHandle = null;
   base.j = null;
   targetName = null;
   base.q = null;
   base.N = null;
   base.X = null;
   state.Header = null;
   state.Text = "Kerberos";
  }
  /// <summary>
  /// A borrowed cache entry still owns its credentials handle, so this branch only deletes the
  /// context and drops one reference, then forgets the handle without freeing it. RemoveExpired
  /// frees the handle later, once no references remain. Handles that were not borrowed go to Bj.V
  /// instead.
  /// </summary>
  public override void Dispose()
  {
   if (state.Header != null) {
    if (base.j != null) {
     nsoftware.Sys.Internal.Public.SecurityBase.DeleteSecurityContext(base.j);
     base.j = null;
    }
    state.Header.Release();
    state.Header = null;
    credentialsHandle = null;
   }
   else
    Bj.V(ref credentialsHandle, ref base.j);
  }
  public void SetCredentials(string strPassword, string strDomain, string strUserName)
  {
   base.q = strPassword;
   base.N = strUserName;
   base.X = strDomain;
  }
  /// <summary>
  /// The cache is checked only when no credentials handle exists yet. The lookup key is built from
  /// the stored password, the domain and Name, so a different target name misses the cache.
  /// </summary>
  public void InitializeContext(string Name, bool bRequireDelegation)
  {
   this.targetName = Name;
   if (credentialsHandle == null && cacheEnabled) {
    this.state.Header = cache.FindCredential(base.q, base.X, this.targetName);
    // A hit adds a reference before copying the handle, so RemoveExpired will not free the handle
    // while this instance uses it. A new empty SecHandle becomes the context, and Bj.f is skipped.
    if (state.Header != null) {
     state.Header.AddReference();
     credentialsHandle = state.Header.GetHandle();
     base.j = new SecHandle();
     return;
    }
   }
   // Bj.f also runs when credentials exist but the context is null, for example after a borrowed
   // entry's context was cleared.
   if (credentialsHandle == null || base.j == null) {
    Bj.f(Name, state.Text, base.q, base.X, base.N, bRequireDelegation, ref credentialsHandle, ref base.j);
   }
  }
  /// <summary>
  /// With no context this returns "". Otherwise the package name picks which attribute query
  /// supplies the name: the identity query for Kerberos and the names query for any other package.
  /// </summary>
  public string GetUserName()
  {
   if (base.j == null)
    return "";
   else if (this.UsesKerberos())
    return this.GetKerberosUserName();
   else
    return this.GetPackageUserName();
  }
  /// <summary>
  /// Returns IntPtr.Zero before a context exists and throws on any nonzero status. A nonzero token
  /// should be passed to CloseToken once it is no longer needed.
  /// </summary>
  public IntPtr GetSecurityToken()
  {
   if (base.j == null)
    return IntPtr.Zero;
   IntPtr token = IntPtr.Zero;
   int result = SecurityBase.QuerySecurityContextToken(base.j, out token);
   if (result != 0) {
    throw new System.SystemException(string.Format("Error consuming security token ({0:X8}): {1}", result, NativeInterop.GetLastErrorText()));
   }
   return token;
  }
  public void CloseToken(IntPtr token)
  {
   if (token != IntPtr.Zero) {
    SecurityBase.CloseHandle(token);
   }
  }
  /// <summary>
  /// Pinning the caller's struct lets QueryContextAttributes write its output straight into the
  /// variable passed by ref. QueryNames does the same for its own struct type.
  /// </summary>
  unsafe private int QueryIdentity(SecHandle context, uint attribute, ref IntPtrPair identity)
  {
   fixed (IntPtrPair* sip = &identity)
   {
    int result = SecurityBase.QueryContextAttributes(context, attribute, (void*)sip);
    return result;
   }
  }
  unsafe private int QueryNames(SecHandle context, uint attribute, ref NativeHandleHolder names)
  {
   fixed (NativeHandleHolder* sip = &names)
   {
    int result = SecurityBase.QueryContextAttributes(context, attribute, (void*)sip);
    return result;
   }
  }
  /// <summary>
  /// Both pointers returned by the query are released in the finally block, even after the string
  /// has been copied or if the copy throws. The method returns "" when the first pointer is zero.
  /// </summary>
  unsafe private string GetKerberosUserName()
  {
   IntPtrPair authIdentity;
   authIdentity = new IntPtrPair();
   int result = QueryIdentity(base.j, 13, ref authIdentity);
   if (result != 0) {
    throw new System.SystemException(string.Format("Could not query for authenticated user name ({0:X8}): {1}", result, NativeInterop.FormatErrorMessage(result)));
   }
   try {
    if (authIdentity.First != IntPtr.Zero)
    {
     string strResult = LicenseChecker.PtrToAnsiString(authIdentity.First, 'İ', 299);
     return strResult;
    }
   }
   finally {
    if (authIdentity.First != IntPtr.Zero) {
     SecurityBase.FreeContextBuffer(SchemaNode2.GetPointer(ref authIdentity.First, 551, 581));
    }
    if ((System.IntPtr)authIdentity.Second != IntPtr.Zero) {
     SecurityBase.FreeContextBuffer(((System.IntPtr)authIdentity.Second).ToPointer());
    }
   }
   return "";
  }
  /// <summary>
  /// Only one pointer comes back here, and it is freed in the finally block whether or not a name
  /// was read.
  /// </summary>
  unsafe private string GetPackageUserName()
  {
   NativeHandleHolder names;
   names = new NativeHandleHolder();
   int result = QueryNames(base.j, 1, ref names);
   if (result != 0) {
    throw new System.SystemException(string.Format("Could not query for authenticated user name ({0:X8}): {1}", result, NativeInterop.FormatErrorMessage(result)));
   }
   try {
    if (names.Handle != IntPtr.Zero)
    {
     string strResult = LicenseChecker.PtrToAnsiString(names.Handle, '8', 35);
     return strResult;
    }
   }
   finally {
    if (names.Handle != IntPtr.Zero) {
     SecurityBase.FreeContextBuffer(SchemaNode2.GetPointer(ref names.Handle, 353, 259));
    }
   }
   return "";
  }
  /// <summary>
  /// requestBuffOut is set to null first, so a caller always gets a defined value even if setup
  /// throws. InitializeContext runs only when a handle is missing, so later rounds of the exchange
  /// reuse the same credentials and context.
  /// </summary>
  public bool GenerateToken(string hostname, bool bIsServer, bool bRequireDelegation, byte[] reply, out byte[] requestBuffOut)
  {
   requestBuffOut = null;
   if (credentialsHandle == null || base.j == null) {
    this.InitializeContext(hostname, bRequireDelegation);
   }
   return v(state.Text, hostname, bIsServer, reply, bRequireDelegation, ref credentialsHandle, ref base.j, out requestBuffOut);
  }
  /// <summary>
  /// The "as" cast turns any result from e that is not a byte array into null rather than an
  /// exception.
  /// </summary>
  public byte[] EncryptMessage(byte[] buffIn)
  {
   object vv = this.e(buffIn, 0u);
   return (vv as byte[]);
  }
  public void VerifyMessage(byte[] buffIn, byte[] buffOut)
  {
   this.g(buffIn, 0u, buffOut);
  }
  /// <summary>
  /// Domain goes in as the first DsGetDcName argument. If that call fails, the lookup is retried
  /// with every argument null, and only a second failure throws. The result is the Manufacturer
  /// field, as in FindDomainController.
  /// </summary>
  public string FindDomainControllerForDomain(string Domain)
  {
   IntPtr buffer = IntPtr.Zero;
   uint rc = 0;
   try {
    rc = DsGetDcName(Domain, null, IntPtr.Zero, null, 0x40000000, out buffer);
    if (rc != 0) {
     rc = DsGetDcName(null, null, IntPtr.Zero, null, 0x40000000, out buffer);
    }
    if (rc != 0) {
     throw new System.SystemException(string.Format("Could not query for the Domain Controller information ({0:X8}): {1}", rc, NativeInterop.FormatErrorMessage((int)rc)));
    }
    NativeFileInfo info = (NativeFileInfo)Marshal.PtrToStructure(buffer, typeof(NativeFileInfo));
    return info.Manufacturer;
   } finally {
    if (buffer != IntPtr.Zero) {
     NetApiBufferFree(buffer);
    }
   }
  }
 }
 /// <summary>
 /// The entry list is read and changed only while the cache instance is locked, so lookups and
 /// removals from different threads do not overlap.
 /// </summary>
 internal sealed class CredentialCache2
 {
  private DsaTwoReaderKey.ItemList entries;
  /// <summary>
  /// Returns the first entry whose name matches the key and that IsValid accepts, or null. The
  /// reference count is not changed here, so the caller must call AddReference on the returned
  /// entry.
  /// </summary>
  public CredentialEntry FindCredential(string first, string second, string third)
  {
   Monitor.Enter(this);
   try {
    string key = CredentialEntry.BuildKey(first, second, third);
    foreach (CredentialEntry entry in this.entries.Items) {
     if (MelmeTro.As2connectorOps.DummyClass.CompareStrings<string, string>(key, entry.GetName(), '˵', 701) && entry.IsValid()) {
      return entry;
     }
    }
   } finally {
    Monitor.Exit(this);
   }
   return null;
  }
  public void RemoveExpired()
  {
   CredentialCache2 testRes = this;
   Monitor.Enter(this);
   try {
    // Walking backwards keeps RemoveAt from shifting entries that have not been visited yet. Each
    // removed entry's handle is freed only after it has left the list.
    for (int i = this.entries.Items.Count - 1; i >= 0; i--) {
     CredentialEntry entry = (CredentialEntry)this.entries.Items[i];
     // An entry is removed when it has no holders left. An entry that is still held stays until
     // a later pass finds it unused.
     if (!entry.IsInUse()) {
      this.entries.Items.RemoveAt(i);
      entry.FreeCredentials();
     }
    }
   } finally {
    Monitor.Exit(testRes);
   }
  }
  public CredentialCache2() : base()
  {
   this.entries = new DsaTwoReaderKey.ItemList();
   this.entries.Items = new ArrayList();
  }
 }
 /// <summary>
 /// The reference count, the expiry check and the handle release all lock syncRoot, so counting and
 /// freeing do not interleave.
 /// </summary>
 internal sealed class CredentialEntry
 {
  private bool hasCredentials;
  private DateTime expiration;
  private object syncRoot;
  private CertStore.dm data;
  public string GetName()
  {
   return this.data.x;
  }
  public SecHandle GetHandle()
  {
   return this.data.J;
  }
  /// <summary>
  /// Returns the count after the increment, so the first holder of an entry gets 1.
  /// </summary>
  public int AddReference()
  {
   object syncObject = this.syncRoot;
   int result;
   Monitor.Enter(syncObject);
   try {
    int count = this.data.o + 1;
    this.data.o = count;
    result = count;
   }
   finally {
    Monitor.Exit(syncObject);
   }
   return result;
  }
  public void Release()
  {
   object syncObject = this.syncRoot;
   Monitor.Enter(syncObject);
   try {
    this.data.o--;
   }
   finally {
    Monitor.Exit(syncObject);
   }
  }
  public bool IsInUse()
  {
   object syncObject = this.syncRoot;
   bool result;
   Monitor.Enter(syncObject);
   try {
    result = this.data.o > 0;
   } finally {
    Monitor.Exit(syncObject);
   }
   return result;
  }
  /// <summary>
  /// True only while hasCredentials is set and DotUnstuffStream.IsAfter reports the expiration as
  /// after SSLSockFilter's current time. An entry whose credentials have been freed therefore never
  /// matches in FindCredential.
  /// </summary>
  public bool IsValid()
  {
   object syncObject = this.syncRoot;
   bool result;
   Monitor.Enter(syncObject);
   try {
    result = hasCredentials && DotUnstuffStream.IsAfter(this.expiration, SSLSockFilter.GetCurrentTime(427, 436), 749, '˫');
   } finally {
    Monitor.Exit(syncObject);
   }
   return result;
  }
  /// <summary>
  /// A null first or second part counts as length 0 and joins as empty text. So (null, "d", "t")
  /// gives "0:-1:d-t", the same key as ("", "d", "t").
  /// </summary>
  public static string BuildKey(string first, string second, string third)
  {
   // With "p", "d" and "t" the key is "1:p-1:d-t". The first two parts are prefixed with their
   // lengths, so parts that contain '-' cannot give the same key for different inputs.
   return (first ?? "").Length + ":" + first + "-" + (second ?? "").Length + ":" + second + "-" + third;
  }
  /// <summary>
  /// Calling this again does nothing, because the handle is nulled on the first call. Clearing
  /// hasCredentials also makes IsValid false from then on.
  /// </summary>
  public void FreeCredentials()
  {
   object syncObject = this.syncRoot;
   Monitor.Enter(syncObject);
   try {
    if (this.data.J != null) {
     SecurityBase.FreeCredentialsHandle(this.data.J);
     this.data.J = null;
     hasCredentials = false;
    }
   }
   finally {
    Monitor.Exit(syncObject);
   }
  }
  internal sealed class EntryData
  {
   internal string Name;
   internal SegmentArrayList Items;
   internal EntryData() : base()
   {
   }
  }
 }
 internal sealed class SspiNative
 {
  unsafe internal static int ApplyTokenFlag(ref SecBuffer buffer, ref SecHandle context)
  {
   SecBufferDesc pBuffers;
   pBuffers = new SecBufferDesc();
   uint flags = 1;
   fixed (SecBuffer* buffersArray = &buffer)
   {
    // pvBuffer points at the local flags value, so the buffer describes 4 bytes that stay valid
    // only during this call.
    buffer.pvBuffer = (byte*)(&flags);
    buffer.BufferType = 2;
    buffer.cbBuffer = 4;
    pBuffers.cBuffers = 1;
    pBuffers.pBuffers = buffersArray;
    pBuffers.ulVersion = 0;
    int result = WinSSL.ApplyControlToken(context, ref pBuffers);
    return result;
   }
  }
  unsafe internal static int ContinueHandshake(ref SecBuffer buffer, SecHandle credentials, SecHandle context, uint contextRequirements, bool isServer, bool isFatal, uint alertNumber)
  {
   SecBufferDesc pBuffers;
   pBuffers = new SecBufferDesc();
   fixed (SecBuffer* buffersArray = &buffer)
   {
    SCHANNEL_ALERT_TOKEN Alert;
    Alert = new SCHANNEL_ALERT_TOKEN();
    Alert.dwTokenType = 2;
    // The alert type is 2 when isFatal is set and 1 otherwise. dwAlertNumber passes through
    // unchanged.
    Alert.dwAlertType = (uint)(isFatal ? 2 : 1);
    Alert.dwAlertNumber = alertNumber;
    buffer.pvBuffer = (byte*)(&Alert);
    buffer.BufferType = 2;
    buffer.cbBuffer = sizeof(SCHANNEL_ALERT_TOKEN);
    pBuffers.cBuffers = 1;
    pBuffers.pBuffers = buffersArray;
    pBuffers.ulVersion = 0;
    int sc = WinSSL.ApplyControlToken(context, ref pBuffers);
    // A negative status from ApplyControlToken is returned at once, and the follow-up context call
    // is skipped.
    if (sc < 0)
    {
     return sc;
    }
    uint contextAttr = 0;
    ulong expiry = 0;
    // The same buffer descriptor goes to AcceptSecurityContext on the server side and to
    // InitializeSecurityContext on the client side. Only the resulting status is returned.
    if (isServer) {
     sc = SecurityBase.AcceptSecurityContext(credentials, context, null, contextRequirements, 16, null, &pBuffers, ref contextAttr, ref expiry);
    }
    else {
     sc = SecurityBase.InitializeSecurityContext(credentials, context, null, contextRequirements, 0, 16, null, 0, null, &pBuffers, ref contextAttr, ref expiry);
    }
    return sc;
   }
  }
  unsafe internal static int InitializeSecurityToken(SecHandle credentials, string targetName, uint contextRequirements, ref uint contextAttributes, ref ulong expiry, ref SecHandle context, ref SecBuffer outBuffer)
  {
   SecBufferDesc bufferDesc;
   bufferDesc = new SecBufferDesc();
   // The output buffer is reset to an empty token buffer before the call, so nothing from a
   // previous round is passed back in.
   outBuffer.pvBuffer = null;
   outBuffer.BufferType = 2;
   outBuffer.cbBuffer = 0;
   fixed (SecBuffer* buffersArray = &outBuffer)
   {
    bufferDesc.cBuffers = 1;
    bufferDesc.pBuffers = buffersArray;
    bufferDesc.ulVersion = 0;
    // With a null context, a new SecHandle is passed as the output context and then returned
    // through the ref parameter. An existing context is passed both as the current context and as
    // the output.
    object newContext = context == null ? new SecHandle() : context;
    int sc = SecurityBase.InitializeSecurityContext(credentials, context, targetName, contextRequirements, 0, 16, null, 0, (SecHandle)newContext, &bufferDesc, ref contextAttributes, ref expiry);
    context = newContext as SecHandle;
    return sc;
   }
  }
  unsafe internal static IntPtr GetBufferPointer(SecBuffer buffer)
  {
   IntPtr result = new IntPtr((void*)buffer.pvBuffer);
   return result;
  }
  unsafe internal static void FreeBuffer(SecBuffer buffer)
  {
   SecurityBase.FreeContextBuffer(buffer.pvBuffer);
  }
  unsafe internal static int QueryConnectionInfo(SecHandle context, ref SecPkgContext_ConnectionInfo connectionInfo)
  {
   fixed (SecPkgContext_ConnectionInfo* sip = &connectionInfo)
   {
    int result = SecurityBase.QueryContextAttributes(context, 90, (void*)sip);
    return result;
   }
  }
  unsafe internal static int QueryStreamSizes(SecHandle context, ref SecPkgContext_StreamSizes streamSizes)
  {
   fixed (SecPkgContext_StreamSizes* sip = &streamSizes)
   {
    int result = SecurityBase.QueryContextAttributes(context, 4, (void*)sip);
    return result;
   }
  }
  /// <summary>
  /// The local pointer starts from the caller's value. QueryContextAttributes may overwrite it
  /// through its address, and the result is copied back into certificate whatever status comes
  /// back.
  /// </summary>
  unsafe internal static int QueryRemoteCertificate(SecHandle context, ref IntPtr certificate)
  {
   CERT_CONTEXT* certContext = (CERT_CONTEXT*)CSystemCrypto.ToCertContextPointer(certificate, 'Ȧ', 523);
   int sc = SecurityBase.QueryContextAttributes(context, 83, (void*)(&certContext));
   certificate = new IntPtr((void*)certContext);
   return sc;
  }
  /// <summary>
  /// Both arguments are cast to string, so any other type throws InvalidCastException. The search
  /// starts at startIndex and uses the String.IndexOf overload that compares with the current
  /// culture.
  /// </summary>
  internal static int IndexOfText<T0, T1>(T0 text, T1 value, int startIndex, char h, short l) where T0 : class where T1 : class
  {
   return ((string)(object)text).IndexOf((string)(object)value, startIndex);
  }
  /// <summary>
  /// Returns a negative, zero or positive value. ignoreCase decides whether letter case counts, and
  /// a null string sorts before any non-null string.
  /// </summary>
  internal static int CompareText<T0, T1>(T0 first, T1 second, bool ignoreCase, int h, int l) where T0 : class where T1 : class
  {
   return string.Compare((string)(object)first, (string)(object)second, ignoreCase);
  }
  internal sealed class Holder
  {
   internal object Value;
   internal Holder()
   {
   }
  }
 }
}
