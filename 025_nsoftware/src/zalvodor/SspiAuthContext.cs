/*
 * Wraps an SSPI security context for client authentication, along with a process-wide cache that
 * lets later contexts for the same user, domain and target reuse one credentials handle. A caller
 * sets the package name (Kerberos by default) and the credentials, then calls NegotiateToken. On
 * first use it runs InitializeContext, then steps the handshake through AcquireAndStep.
 * UpdateContextCache(true) puts the handle into the registry, and Dispose either releases that
 * cache entry or frees the object's own handles. The caching flag, lifetime and registry are
 * static and shared by every instance, and registry and entry state are only touched under locks.
 * The second namespace holds byte limits and field offsets for RAS structures.
 */
namespace zalvodor
{
	using System;
	using System.Runtime.InteropServices;
	using nsoftware.Sys.Internal.Public;
	
	/// <summary>
	/// Holds the package choice, target and client credentials for one context; the credentials
	/// handle may be borrowed from a shared cache entry instead of being owned.
	/// </summary>
	internal sealed class SspiAuthContext : ByteTable
	{
		private const uint dsGetDcName = 0U;
		private const uint DS_RETURN_DNS_NAME = 1073741824U;
		private const string KERBEROS = "Kerberos";
		private const string NTLM = "NTLM";
		
		[DllImport("Netapi32.dll", CharSet=CharSet.Unicode)]
		private static extern uint DsGetDcName(string UncServerName, string Domain, IntPtr DomainGuid, string SiteName, uint flags, out IntPtr pDomainControllerInfo);
		[DllImport("Netapi32.dll", CharSet=CharSet.Unicode)]
		private static extern int NetApiBufferFree(IntPtr handle);
		
		/// <summary>
		/// Only Name is used here: it is the package passed to the native setup calls, and it
		/// decides which attribute GetUserName queries.
		/// </summary>
		private CFLib.PackageInfo packageInfo;
		/// <summary>
		/// Static and false by default, so caching is opt-in for the whole process; while false,
		/// InitializeContext and UpdateContextCache never touch the registry.
		/// </summary>
		private static bool cachingEnabled = false;
		private static ContextRegistry contextRegistry = new ContextRegistry();
		/// <summary>
		/// In seconds; each new cache entry reads it once when built, so changing it affects only
		/// later entries. Example: with 3600, an entry created now expires one hour later.
		/// </summary>
		private static int cacheLifetime = 3600;
		public bool UsesKerberos()
		{
			// Compares the package name with Kerberos through StringsEqual; GetUserName branches
			// on this result.
			return SystemNTLM.StringsEqual(this.packageInfo.Name, KERBEROS, 976, 'ξ');
		}
		public void SetPackageName(string a)
		{
			this.packageInfo.Name = a;
		}
		public static void SetCachingEnabled(bool a)
		{
			cachingEnabled = a;
		}
		public static bool IsCachingEnabled()
		{
			return cachingEnabled;
		}
		public static void CloseAllContexts()
		{
			contextRegistry.CloseAll();
		}
		public static int GetCacheLifetime()
		{
			return cacheLifetime;
		}
		public static void SetCacheLifetime(int a)
		{
			cacheLifetime = a;
		}
		/// <summary>
		/// Calls DsGetDcName with no server or domain and the DNS-name flag, and returns
		/// DomainControllerName; a nonzero status becomes a SystemException with the code in hex
		/// and its message.
		/// </summary>
		public static string GetDomainControllerName(string[] a)
		{
			System.IntPtr ptr = System.IntPtr.Zero;
			uint num;
			try {
				num = DsGetDcName(null, null, System.IntPtr.Zero, null, DS_RETURN_DNS_NAME, out ptr);
				if (num != 0U)
				{
					string sOutArg = RtlLib.FormatString<object, string, object>("Could not query for the Domain Controller information ({0:X8}): {1}", (object) num, NativeMethods.FormatErrorMessage((int) num), 828, 784) as string;
					throw new SystemException(sOutArg);
				}
				DOMAIN_CONTROLLER_INFO mbz = (DOMAIN_CONTROLLER_INFO) Marshal.PtrToStructure(ptr, typeof(DOMAIN_CONTROLLER_INFO));
				// The optional array is an out slot: when it has at least one element, element 0
				// receives the field DnsForestName with backslashes trimmed, and a null or empty array is left
				// alone.
				if ((a != null) && (a.Length > 0))
				{
					a[0] = CSystemCrypto.TrimText(mbz.DnsForestName, new char[] { '\\' }, 865, 869);
				}
				return mbz.DomainControllerName;
			} finally {
				// The finally block runs on both the return and the throw, so the buffer from
				// DsGetDcName is released on every path.
				if (SystemNTLM.CompareHandles(ptr, System.IntPtr.Zero, 'ɯ', 529))
				{
					NetApiBufferFree(ptr);
				}
			}
			
		}
		
		public SspiAuthContext()
		{
			// Starts with no handles or credentials and the Kerberos package; SetPackageName can
			// change the package before InitializeContext runs.
			this.packageInfo = new CFLib.PackageInfo();
			base.credentials = null;
			this.context = null;
			this.target = null;
			this.user = null;
			this.password = null;
			this.domain = null;
			this.cacheEntry = null;
			this.packageInfo.Name = KERBEROS;
		}
		// Clean up mess
		public override void Dispose()
		{
			// A cached context shares its credentials handle with the registry, so only the
			// context is deleted, the entry's reference is dropped and the field is unlinked;
			// without an entry, FreeHandles receives both handles by ref.
			if (this.cacheEntry != null) {
				if (this.context != null) {
					SecurityBase.DeleteSecurityContext(this.context);
					this.context = null;
				}
				this.cacheEntry.Release();
				this.cacheEntry = null;
				base.credentials = null;
			} else {
				ByteTable.FreeHandles(ref base.credentials, ref this.context);
			}
		}
		public void UpdateContextCache(bool a)
		{
			// With caching on, true turns an uncached context into a new entry that holds one
			// reference, is marked initialized and is added to the registry through RemoveContext,
			// so a later InitializeContext for the same key can reuse it; false marks an existing
			// entry uninitialized, so FindContext skips it.
			if (cachingEnabled) {
				if (this.cacheEntry == null && a) {
					this.cacheEntry = new ContextEntry(this.user, this.domain, this.target, base.credentials);
					this.cacheEntry.AddRef();
					this.cacheEntry.SetInitialized(true);
					contextRegistry.RemoveContext(this.cacheEntry);
				} else if (this.cacheEntry != null && !a) {
					this.cacheEntry.SetInitialized(false);
				}
			}
		}
		
		
		// Set client identification info
		public void SetCredentials(string a, string i, string j)
		{
			// The second parameter is stored as the domain and the third as the password.
			this.user = a;
			this.password = j;
			this.domain = i;
		}
		
		
		public void InitializeContext(string a, bool i)
		{
			// With caching on and no credentials yet, a valid registry entry for this user, domain
			// and target supplies the credentials handle and a fresh SecHandle, adds a reference
			// and returns early; otherwise ByteTable.m runs whenever either handle is still
			// missing.
			this.target = a;
			if (base.credentials == null) {
				if (cachingEnabled) {
					this.cacheEntry = contextRegistry.FindContext(this.user, this.domain, this.target);
					if (this.cacheEntry != null) {
						this.cacheEntry.AddRef();
						base.credentials = this.cacheEntry.GetCredentialsHandle();
						this.context = new SecHandle();
						return;
					}
				}
			}
			if (base.credentials == null || this.context == null) {
				ByteTable.m(a, this.packageInfo.Name, this.user, this.domain, this.password, i, ref base.credentials, ref this.context);
			}
		}
		// Get authenticated client username
		public string GetUserName()
		{
			// Gives an empty string when there is no context; Kerberos contexts read the native
			// client name, and other packages read the names attribute.
			object sOutArg;
			if (this.context == null)
			{
				sOutArg = "";
			}
			else if (this.UsesKerberos())
			{
				sOutArg = this.GetNativeUserName();
			}
			else
			{
				sOutArg = this.GetContextUserName();
			}
			return sOutArg as string;
		}
		// Check/retrieve token
		public IntPtr GetSecurityToken()
		{
			// Returns IntPtr.Zero when there is no context and throws on a nonzero status from
			// QuerySecurityContextToken; a returned token is meant for CloseToken.
			IntPtr hToken;
			int result;
			if (this.context == null)
			{
				return IntPtr.Zero;
			}
			hToken = IntPtr.Zero;
			result = SecurityBase.QuerySecurityContextToken(this.context, out hToken);
			if (result != 0)
			{
				throw new SystemException(RtlLib.FormatString<object, string, object>("Error consuming security token ({0:X8}): {1}", (object) result, NativeMethods.GetLastErrorMessage(), 297, 261) as string);
			}
			return hToken;
		}
		// Release an acquired token
		public void CloseToken(IntPtr a)
		{
			// When CompareHandles on the handle and IntPtr.Zero returns true, nothing is closed.
			if (SystemNTLM.CompareHandles(a, IntPtr.Zero, 'ʢ', 733)) return;
			SecurityBase.CloseHandle(a);
		}
		public bool NegotiateToken(string a, bool i, bool j, byte[] l, out byte[] w)
		{
			// The first call sets up both handles, with j used as InitializeContext's flag; then
			// AcquireAndStep gets the package name, target and input token l.
			w = null;
			if (base.credentials == null || this.context == null)
			{
				this.InitializeContext(a, j);
			}
			return AcquireAndStep(this.packageInfo.Name, a, i, l, j, ref base.credentials, ref this.context, out w);
		}
		public byte[] WrapMessage(byte[] a)
		{
			// Both WrapMessage and VerifyMessage pass 0 as the second argument to D and O.
			return D(a, 0U) as byte[];
		}
		public void VerifyMessage(byte[] a, byte[] i)
		{
			O(a, 0U, i);
		}
		// Find Domain Controller name
		public string QueryDomainController(string a)
		{
			// Tries the given server first and falls back to the local lookup that
			// GetDomainControllerName uses; only the second status is reported when both fail.
			IntPtr hdomainControllerInfo = IntPtr.Zero;
			uint num;
			try {
				num = DsGetDcName(a, null, System.IntPtr.Zero, null, DS_RETURN_DNS_NAME, out hdomainControllerInfo);
				if (num != 0U)
				{
					num = DsGetDcName(null, null, System.IntPtr.Zero, null, DS_RETURN_DNS_NAME, out hdomainControllerInfo);
				}
				if (num != 0U)
				{
					string sOutArg = RtlLib.FormatString<object, string, object>("Could not query for the Domain Controller information ({0:X8}): {1}", (object) num, NativeMethods.FormatErrorMessage((int) num), 582, 618) as string;
					throw new SystemException(sOutArg);
				}
				DOMAIN_CONTROLLER_INFO mbz = (DOMAIN_CONTROLLER_INFO) Marshal.PtrToStructure(hdomainControllerInfo, typeof(DOMAIN_CONTROLLER_INFO));
				return mbz.DomainControllerName;
			} finally {
				if (SystemNTLM.CompareHandles(hdomainControllerInfo, System.IntPtr.Zero, 'ʉ', 759)) {
					NetApiBufferFree(hdomainControllerInfo);
				}
			}
			
		}
		// Helper function
		private unsafe int QueryNativeNames(SecHandle a, uint i, ref SecPkgContext_NativeNames j)
		{
			// Pins the struct so the native call can write through its address; the pin lasts only
			// for that call.
			fixed (SecPkgContext_NativeNames* j_ptr = &j) {
				return SecurityBase.QueryContextAttributes(a, i, (void*)j_ptr);
			}
		}
		
		
		// Helper function
		private unsafe int QueryNames(SecHandle a, uint i, ref SecPkgContext_Names j)
		{
			fixed (SecPkgContext_Names* j_ptr = &j) {
				return SecurityBase.QueryContextAttributes(a, i, (void*)j_ptr);
			}
		}
		
		
		// Private helper functions
		private unsafe string GetNativeUserName()
		{
			// Queries attribute 13 into a native-names struct and copies sClientName as an ANSI
			// string. The finally block frees both name buffers after the copy, even on the early
			// return. Otherwise the result is an empty string.
			SecPkgContext_NativeNames mUJ = new SecPkgContext_NativeNames();
			int num = QueryNativeNames(context, 13U, ref mUJ);
			if (num != 0) {
				string sOutArg = RtlLib.FormatString<object, string, object>("Could not query for authenticated user name ({0:X8}): {1}", (object) num, NativeMethods.FormatErrorMessage(num), 890, 854) as string;
				throw new SystemException(sOutArg);
			}
			object result;
			try {
				if (SystemNTLM.CompareHandles(mUJ.sClientName, System.IntPtr.Zero, 'ó', 141))
				{
					return SystemIPHlpAPI.PtrToAnsiString(mUJ.sClientName, 630, 528) as string;
				}
			} finally {
				if (SystemNTLM.CompareHandles(mUJ.sClientName, System.IntPtr.Zero, '\u0006', 120))
				{
					SecurityBase.FreeContextBuffer(CSystemException.ToVoidPointer(ref mUJ.sClientName, 109, 81));
				}
				if (SystemNTLM.CompareHandles(mUJ.sServerName, System.IntPtr.Zero, 'ƥ', 475))
				{
					SecurityBase.FreeContextBuffer(mUJ.sServerName.ToPointer());
				}
			}
			result = "";
			return Convert.ToString(result);
		}
		
		private unsafe string GetContextUserName()
		{
			// Same pattern as GetNativeUserName, with attribute 1 and sUserName; only that one
			// buffer is freed.
			SecPkgContext_Names mUb = new SecPkgContext_Names();
			int num = QueryNames(context, 1U, ref mUb);
			if (num != 0) {
				string sOutArg = RtlLib.FormatString<object, string, object>("Could not query for authenticated user name ({0:X8}): {1}", (object) num, NativeMethods.FormatErrorMessage(num), 98, 78) as string;
				throw new SystemException(sOutArg);
			}
			object result;
			try {
				if (SystemNTLM.CompareHandles(mUb.sUserName, System.IntPtr.Zero, '(', 86))
				{
					return SystemIPHlpAPI.PtrToAnsiString(mUb.sUserName, 110, 8) as string;
				}
			} finally {
				if (SystemNTLM.CompareHandles(mUb.sUserName, System.IntPtr.Zero, 'ɟ', 545))
				{
					SecurityBase.FreeContextBuffer(CSystemException.ToVoidPointer(ref mUb.sUserName, 161, 157));
				}
			}
			result = "";
			return Convert.ToString(result);
		}
	}
	
	/// <summary>
	/// Process-wide list of cache entries; every add, lookup and sweep locks on the registry
	/// instance.
	/// </summary>
	internal sealed class ContextRegistry
	{
		internal static unsafe IntPtr PointerToHandle(void* pointer, char unused1, int unused2)
		{
			// Wraps a raw pointer in an IntPtr; the char and int parameters are ignored.
			return new IntPtr(pointer);
		}
		internal static int CompareInstance(string first, string second, char unused1, int unused2)
		{
			// Returns string.Compare of the two strings; the extra parameters are ignored.
			return string.Compare(first, second);
		}
		private System.Collections.ArrayList entries = new System.Collections.ArrayList();
		public void RemoveContext(ContextEntry a)
		{
			// Adds the entry under the lock without checking for duplicates, so two entries may
			// share a key.
			lock (this) {
				this.entries.Add((object) a);
			}
		}
		public ContextEntry FindContext(string a, string c, string d)
		{
			// Builds the key the same way ContextEntry does and returns the first entry whose name
			// matches and which IsValid accepts; returns null when none does.
			lock (this) {
				string u = ContextEntry.BuildKey(a, c, d);
				foreach (System.Object item in this.entries) {
					ContextEntry entry = (ContextEntry) item;
					if (SystemNTLM.StringsEqual(u, entry.GetName(), 211, '½') && entry.IsValid()) {
						return entry;
					}
				}
				return null;
			}
		}
		public void CloseAll()
		{
			lock (this) {
				// Walks backward so RemoveAt does not shift entries that have not been visited
				// yet.
				for (int d = this.entries.Count - 1; d >= 0; d--) {
					ContextEntry a = (ContextEntry) this.entries[d];
					// Referenced entries are kept, even expired or uninitialized ones; unreferenced
					// ones are removed and their credentials freed.
					if (!a.IsInUse()) {
						this.entries.RemoveAt(d);
						a.FreeCredentials();
					}
				}
			}
		}
	}
	/// <summary>
	/// A cached credentials handle with a key, an expiry and a reference count; syncRoot guards the
	/// count, the flag and the handle.
	/// </summary>
	internal sealed class ContextEntry
	{
		private bool initialized;
		private SecHandle credentialsHandle;
		private object syncRoot;
		private SecurityBase.CredentialsCacheEntry info;
		public ContextEntry(string a, string c, string d, SecHandle g)
		{
			this.info = new SecurityBase.CredentialsCacheEntry();
			this.syncRoot = new object();
			System.DateTime i;
			string j = ContextEntry.BuildKey(a, c, d);
			this.info.Key = j;
			this.credentialsHandle = g;
			this.initialized = false;
			// Expiry is the creation time plus the cache lifetime in seconds.
			i = CAPIBlob.GetCurrentTime('ϋ', 'ϟ');
			System.DateTime l = CIPHLPDLL.AddSecondsToDate(ref i, SspiAuthContext.GetCacheLifetime(), '\u0383', 'Ρ');
			this.info.Expiry = l;
		}
		public string GetName()
		{
			object a = this.info.Key;
			return a as string;
		}
		public SecHandle GetCredentialsHandle()
		{
			object a = this.credentialsHandle;
			return (SecHandle) a;
		}
		public int AddRef()
		{
			// Increments under the lock and returns the new count.
			lock (this.syncRoot) {
				ContextEntry d = this;
				int c;
				c = this.info.RefCount = (this.info.RefCount + 1);
				d.info.RefCount = c;
				return c;
			}
		}
		public void Release()
		{
			// Only decrements the count; unused entries are dropped later by CloseAll.
			lock (this.syncRoot) {
				ContextEntry g = this;
				int c;
				c = (g.info.RefCount - 1);
				g.info.RefCount = c;
			}
		}
		public bool IsInUse()
		{
			lock (this.syncRoot) {
				return (this.info.RefCount > 0);
			}
		}
		public bool IsValid()
		{
			// True only when the entry is initialized and the call e on the expiry and the current
			// time returns true.
			lock (this.syncRoot) {
				return this.initialized && SMIMECryptProv.e(this.info.Expiry, CAPIBlob.GetCurrentTime('ʭ', 'ʹ'), 261, 'đ');
			}
		}
		public void SetInitialized(bool a)
		{
			lock (this.syncRoot) {
				this.initialized = a;
			}
		}
		/// <summary>
		/// Joins the three parts with '-', prefixing the first two with their lengths so that
		/// parts containing '-' cannot give the same key as other parts.
		/// </summary>
		public static string BuildKey(string a, string c, string d)
		{
			// Example: user "ab", domain "x-y", target "t" gives "2:ab-3:x-y-t". A null user or
			// domain adds no text but still contributes its length 0, for example "0:-".
			System.Collections.Generic.IEnumerable<char> u = (a ?? "").Length + ":" + a + "-" + (c ?? "").Length + ":" + c + "-" + d;
			return u as string;
		}
		public void FreeCredentials()
		{
			// The handle is freed only once: it is set to null and the entry marked uninitialized,
			// so repeat calls do nothing and FindContext skips the entry.
			lock (this.syncRoot) {
				if (this.credentialsHandle != null) {
					SecurityBase.FreeCredentialsHandle(this.credentialsHandle);
					this.credentialsHandle = null;
					this.initialized = false;
				}
			}
		}
	}
}
namespace nsoftware.Sys.Internal.Public
{
	using System;
	using System.ComponentModel;
	using System.Runtime.InteropServices;
	
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class RasBase : StructBase
	{
		/// <summary>
		/// Each limit is a character count multiplied by StructBase.CHAR_WIDTH to give a byte
		/// length; for example, with a CHAR_WIDTH of 2, RAS_MaxPath would be 520.
		/// </summary>
		protected static int RAS_MaxDeviceType = 16 * StructBase.CHAR_WIDTH;
		
		protected static int RAS_MaxPhoneNumber = 128 * StructBase.CHAR_WIDTH;
		
		protected static int RAS_MaxIpAddress = 15 * StructBase.CHAR_WIDTH;
		
		protected static int RAS_MaxIpxAddress = 21 * StructBase.CHAR_WIDTH;
		
		protected static int RAS_MaxEntryName = 256 * StructBase.CHAR_WIDTH;
		
		protected static int RAS_MaxDeviceName = 128 * StructBase.CHAR_WIDTH;
		
		protected static int RAS_MaxCallbackNumber = 128 * StructBase.CHAR_WIDTH;
		
		protected static int RAS_MaxAreaCode = 10 * StructBase.CHAR_WIDTH;
		
		protected static int RAS_MaxPadType = 32 * StructBase.CHAR_WIDTH;
		
		protected static int RAS_MaxPath = 260 * StructBase.CHAR_WIDTH;
		
		protected static int RAS_MaxX25Address = 200 * StructBase.CHAR_WIDTH;
		
		protected static int RAS_MaxFacilities = 200 * StructBase.CHAR_WIDTH;
		
		protected static int RAS_MaxUserData = 200 * StructBase.CHAR_WIDTH;
		
		protected static int RAS_MaxReplyMessage = 1024 * StructBase.CHAR_WIDTH;
		
		protected static int RAS_MaxDnsSuffix = 256 * StructBase.CHAR_WIDTH;
		
		protected static int UNLEN = 256 * StructBase.CHAR_WIDTH;
		
		protected static int PWLEN = 256 * StructBase.CHAR_WIDTH;
		
		protected static int DNLEN = 15 * StructBase.CHAR_WIDTH;
		
		protected static int TERM = StructBase.CHAR_WIDTH;
		
		/// <summary>
		/// Passes true and whether the OS platform is Win32Windows to StructBase.
		/// </summary>
		internal RasBase() : base(true, StructBase.osPlatform == System.PlatformID.Win32Windows)
		{
		}
	}
	
	
	
	
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class RASEAPINFO : RasBase
	{
  protected override int Size {
    // Reports the computed structSize.
    get => structSize;
  }
  /// <summary>
  /// Byte offsets: the size field is at 0 and the pointer at 4, so structSize is 4 plus PTR_SIZE,
  /// for example 12 with 8-byte pointers.
  /// </summary>
  internal static int posSizeofEapInfo = 0;

  internal static int posPBEapInfo = posSizeofEapInfo + 4;

  internal static int structSize = posPBEapInfo + StructBase.PTR_SIZE;
	}
}
