/*
 * Runs a Windows security-package session for one connection, can share authenticated handles
 * through a process-wide cache, and wraps raw SSPI and Schannel calls. KerberosSession takes
 * credentials through SetCredentials. EnsureContext then either borrows a matching CachedSession
 * from the static SessionRegistry, raising its reference count, or calls SessionBase2.H, and
 * AuthenticateToken, GetUserName and GetSecurityToken work from the resulting handles. Dispose
 * releases a borrowed session's reference or passes owned handles to SessionBase2.w. The registry
 * matches entries by a key built from domain, user and host and removes only unreferenced ones,
 * while CachedSession expires after the shared lifetime.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Web;
using nsoftware.Sys.Internal.Public;

namespace SFTPConnector10U
{
	/// <summary>
	/// Holds the handles abz and a plus domain, user name, password and host (fields aca, O,
	/// password and p); sessionState.Source is non-null only while a cached session is borrowed,
	/// and Dispose uses that to decide how to release the handles.
	/// </summary>
	internal sealed class KerberosSession : SessionBase2
	{
		/// <summary>
		/// On success DsGetDcName allocates a buffer in dcHandle that must be released with
		/// NetApiBufferFree, as both lookup methods do in their finally blocks.
		/// </summary>
		[DllImport("Netapi32.dll", EntryPoint = "DsGetDcName", CharSet = CharSet.Unicode)]
		private static extern uint DsGetDcName(string name, string site, IntPtr dcinfo, string name2, uint flags, out IntPtr dcHandle);

		[DllImport("Netapi32.dll", EntryPoint = "NetApiBufferFree", CharSet = CharSet.Unicode)]
		private static extern int NetApiBufferFree(IntPtr buffer);

		/// <summary>
		/// The comparison is ordinal and case-sensitive, so a package set as "kerberos" is not
		/// treated as Kerberos and GetUserName takes the GetContextName path.
		/// </summary>
		public bool IsKerberosPackage()
		{
			return string.Equals(this.packageName, "Kerberos");
		}

		public void SetPackageName(string securityPackage)
		{
			this.packageName = securityPackage;
		}

		/// <summary>
		/// Shared by every instance and read only in EnsureContext, so turning it off stops new
		/// lookups but leaves already borrowed sessions in place.
		/// </summary>
		public static void SetCacheEnabled(bool enabled)
		{
			KerberosSession.cacheEnabled = enabled;
		}

		public static bool IsCacheEnabled()
		{
			return KerberosSession.cacheEnabled;
		}

		/// <summary>
		/// Frees only entries with no outstanding references; sessions still borrowed by live
		/// instances survive until a later call.
		/// </summary>
		public static void ClearSessions()
		{
			KerberosSession.sessions.DisposeSessions();
		}

		public static int GetCacheLifetime()
		{
			return KerberosSession.cacheLifetime;
		}

		/// <summary>
		/// IsValid reads this value at each check, so changing it also shortens or extends sessions
		/// already cached.
		/// </summary>
		public static void SetCacheLifetime(int seconds)
		{
			KerberosSession.cacheLifetime = seconds;
		}

		/// <summary>
		/// Queries with a null computer name, meaning the local machine. When names has at least
		/// one slot, its first element receives ProviderName with leading and trailing backslashes
		/// trimmed, e.g. "\\DC01" becomes "DC01"; the PinPrompt field is returned. Any non-zero
		/// status throws SystemException with the status in hex.
		/// </summary>
		public static string GetDomainName(string[] names)
		{
			IntPtr intPtr = IntPtr.Zero;
			string result;
			try
			{
				uint num = KerberosSession.DsGetDcName(null, null, IntPtr.Zero, null, 1073741824U, out intPtr);
				if (num != 0U)
				{
					string message = string.Format("Could not query for the Domain Controller information ({0:X8}): {1}", num, WinNativeMethods.GetErrorMessage((int)num));
					throw new SystemException(message);
				}
				KeyProviderInfo keyProviderInfo = (KeyProviderInfo)Marshal.PtrToStructure(intPtr, typeof(KeyProviderInfo));
				if (names != null && names.Length > 0)
				{
					names[0] = keyProviderInfo.ProviderName.Trim(new char[]
					{
						'\\'
					});
				}
				result = keyProviderInfo.PinPrompt;
			}
			finally
			{
				// Runs on success and failure; intPtr stays zero if no buffer came back, and then
				// nothing is freed.
				if (!intPtr.Equals(IntPtr.Zero))
				{
					KerberosSession.NetApiBufferFree(intPtr);
				}
			}
			return result;
		}

		/// <summary>
		/// Starts with no handles, credentials or borrowed session, and with the package
		/// "Kerberos", so IsKerberosPackage is true until SetPackageName changes it.
		/// </summary>
		public KerberosSession()
		{
			this.sessionState = new GetTaskCommand.StateHolder();
			this.abz = null;
			this.a = null;
			this.p = null;
			this.aca = null;
			this.password = null;
			this.O = null;
			object obj = null;
			this.sessionState.Source = (CachedSession)obj;
			this.packageName = "Kerberos";
		}

		/// <summary>
		/// A borrowed session's context handle belongs to the cache, so only a is deleted, the
		/// reference released and abz cleared. An instance that built its own handles passes both
		/// to SessionBase2.w instead.
		/// </summary>
		public override void Dispose()
		{
			if (this.sessionState.Source != null)
			{
				if (this.a != null)
				{
					SecurityBase.DeleteSecurityContext(this.a);
					this.a = null;
				}
				this.sessionState.Source.ReleaseReference();
				this.sessionState.Source = null;
				this.abz = null;
				return;
			}
			SessionBase2.w(ref this.abz, ref this.a);
		}

		/// <summary>
		/// Only stores the values; they take effect at the next EnsureContext, which uses domain,
		/// user name and hostname as the cache key.
		/// </summary>
		public void SetCredentials(string domain, string username, string password)
		{
			this.aca = domain;
			this.password = password;
			this.O = username;
		}

		/// <summary>
		/// When abz is null and caching is on, a cached session for this domain, user and hostname
		/// is borrowed: its count is raised, abz comes from it and a becomes a fresh SecHandle.
		/// Otherwise, if either handle is missing, SessionBase2.H gets refs to both. With both
		/// handles set, only the stored hostname changes.
		/// </summary>
		public void EnsureContext(string hostname, bool useDPAPI)
		{
			this.p = hostname;
			if (this.abz == null && KerberosSession.cacheEnabled)
			{
				this.sessionState.Source = KerberosSession.sessions.FindSession(this.aca, this.O, this.p) as CachedSession;
				if (this.sessionState.Source != null)
				{
					this.sessionState.Source.AddReference();
					this.abz = this.sessionState.Source.GetContextHandle();
					this.a = new SecHandle();
					return;
				}
			}
			if (this.abz == null || this.a == null)
			{
				SessionBase2.H(hostname, this.packageName, this.aca, this.O, this.password, useDPAPI, ref this.abz, ref this.a);
			}
		}

		/// <summary>
		/// Returns "" before any context exists; either query path throws SystemException if the
		/// attribute query fails.
		/// </summary>
		public string GetUserName()
		{
			if (this.a == null)
			{
				return "";
			}
			if (this.IsKerberosPackage())
			{
				return this.GetNativeClientName();
			}
			return this.GetContextName();
		}

		/// <summary>
		/// Returns IntPtr.Zero without a context; otherwise the token handle belongs to the caller
		/// and must be released with CloseTokenHandle. A non-zero status throws with the last
		/// system error text.
		/// </summary>
		public IntPtr GetSecurityToken()
		{
			IntPtr zero = IntPtr.Zero;
			if (this.a == null)
			{
				return zero;
			}
			IntPtr result = IntPtr.Zero;
			int num = SecurityBase.QuerySecurityContextToken(this.a, out result);
			if (num != 0)
			{
				string message = string.Format("Error consuming security token ({0:X8}): {1}", num, WinNativeMethods.GetSystemErrorMessage());
				throw new SystemException(message);
			}
			return result;
		}

		/// <summary>
		/// Ignores the zero handle that GetSecurityToken returns without a context, so its result
		/// can always be passed here.
		/// </summary>
		public void CloseTokenHandle(IntPtr hToken)
		{
			if (hToken.Equals(IntPtr.Zero))
			{
				return;
			}
			SecurityBase.CloseHandle(hToken);
		}

		/// <summary>
		/// Creates the handles first if either is missing, then passes the package name, message
		/// and both handles by reference to q; response stays null unless q sets it.
		/// </summary>
		public bool AuthenticateToken(string hostname, bool isServerMode, bool useDPAPI, byte[] message, out byte[] response)
		{
			response = null;
			if (this.abz == null || this.a == null)
			{
				this.EnsureContext(hostname, useDPAPI);
			}
			return this.q(this.packageName, hostname, isServerMode, message, useDPAPI, ref this.abz, ref this.a, out response);
		}

		public byte[] ProcessBuffer(byte[] toEncrypt)
		{
			return this.P(toEncrypt, 0U) as byte[];
		}

		public void ProcessBufferInto(byte[] toDecrypt, byte[] encrypted)
		{
			this.w(toDecrypt, 0U, encrypted);
		}

		/// <summary>
		/// Tries the given host as computer name first and falls back to the local machine;
		/// SystemException is thrown only when both fail, carrying the second call's status.
		/// Returns the PinPrompt field.
		/// </summary>
		public string GetDomainControllerName(string host)
		{
			IntPtr intPtr = IntPtr.Zero;
			string result;
			try
			{
				uint num = KerberosSession.DsGetDcName(host, null, IntPtr.Zero, null, 1073741824U, out intPtr);
				if (num != 0U)
				{
					num = KerberosSession.DsGetDcName(null, null, IntPtr.Zero, null, 1073741824U, out intPtr);
				}
				if (num != 0U)
				{
					string message = string.Format("Could not query for the Domain Controller information ({0:X8}): {1}", num, WinNativeMethods.GetErrorMessage((int)num));
					throw new SystemException(message);
				}
				KeyProviderInfo keyProviderInfo = (KeyProviderInfo)Marshal.PtrToStructure(intPtr, typeof(KeyProviderInfo));
				result = keyProviderInfo.PinPrompt;
			}
			finally
			{
				if (!intPtr.Equals(IntPtr.Zero))
				{
					KerberosSession.NetApiBufferFree(intPtr);
				}
			}
			return result;
		}

		/// <summary>
		/// Both query helpers pin the caller's struct so QueryContextAttributes can write into it;
		/// the struct must match the layout that attribute expects.
		/// </summary>
		private unsafe int QueryNativeNames(SecHandle phContext, uint ulAttribute, ref HandlePair pBuffer)
		{
			int result;
			fixed (HandlePair* ptr = &pBuffer)
			{
				void* ptr2 = (void*)ptr;
				result = SecurityBase.QueryContextAttributes(phContext, ulAttribute, ptr2);
			}
			return result;
		}

		private unsafe int QueryNames(SecHandle phContext, uint ulAttribute, ref HandleRef pBuffer)
		{
			int result;
			fixed (HandleRef* ptr = &pBuffer)
			{
				void* ptr2 = (void*)ptr;
				result = SecurityBase.QueryContextAttributes(phContext, ulAttribute, ptr2);
			}
			return result;
		}

		/// <summary>
		/// Attribute 13 fills a two-pointer struct; the first holds the ANSI name, a null first
		/// pointer yields "", and both pointers are freed in finally even if reading the name
		/// fails.
		/// </summary>
		private unsafe string GetNativeClientName()
		{
			HandlePair handlePair = new HandlePair();
			int num = this.QueryNativeNames(this.a, 13U, ref handlePair);
			if (num != 0)
			{
				string message = string.Format("Could not query for authenticated user name ({0:X8}): {1}", num, WinNativeMethods.GetErrorMessage(num));
				throw new SystemException(message);
			}
			string result;
			try
			{
				if (!handlePair.First.Equals(IntPtr.Zero))
				{
					result = Marshal.PtrToStringAnsi(handlePair.First);
				}
				else
				{
					result = "";
				}
			}
			finally
			{
				if (!handlePair.First.Equals(IntPtr.Zero))
				{
					SecurityBase.FreeContextBuffer((void*)handlePair.First);
				}
				if (!handlePair.Second.Equals(IntPtr.Zero))
				{
					SecurityBase.FreeContextBuffer(handlePair.Second.ToPointer());
				}
			}
			return result;
		}

		/// <summary>
		/// Same pattern with attribute 1 and one pointer, freed after the ANSI string is copied.
		/// </summary>
		private unsafe string GetContextName()
		{
			HandleRef handleRef = new HandleRef();
			int num = this.QueryNames(this.a, 1U, ref handleRef);
			if (num != 0)
			{
				string message = string.Format("Could not query for authenticated user name ({0:X8}): {1}", num, WinNativeMethods.GetErrorMessage(num));
				throw new SystemException(message);
			}
			string result;
			try
			{
				if (!handleRef.Handle.Equals(IntPtr.Zero))
				{
					result = Marshal.PtrToStringAnsi(handleRef.Handle);
				}
				else
				{
					result = "";
				}
			}
			finally
			{
				if (!handleRef.Handle.Equals(IntPtr.Zero))
				{
					SecurityBase.FreeContextBuffer((void*)handleRef.Handle);
				}
			}
			return result;
		}

		private string password;

		private string packageName;

		/// <summary>
		/// Static state is shared by all instances and threads; caching stays off until
		/// SetCacheEnabled(true).
		/// </summary>
		private static bool cacheEnabled = false;

		private static SessionRegistry sessions = new SessionRegistry();

		/// <summary>
		/// Cache lifetime in seconds.
		/// </summary>
		private static int cacheLifetime = 3600;

		private GetTaskCommand.StateHolder sessionState;
	}

	/// <summary>
	/// Lookups and cleanup lock on the registry object itself.
	/// </summary>
	internal sealed class SessionRegistry
	{
		/// <summary>
		/// Returns the first entry whose key matches and whose IsValid is true, or null; expired
		/// entries are skipped, not removed. No reference is taken here, so a caller that keeps the
		/// session must call AddReference. EnsureContext passes its hostname as the third argument,
		/// so that becomes the key's last part.
		/// </summary>
		public CachedSession FindSession(string cacheName, string username, string password)
		{
			lock (this)
			{
				string key = CachedSession.BuildKey(cacheName, username, password);
				IEnumerator enumerator = this.sessionList.GetEnumerator();
				while (enumerator.MoveNext())
				{
					CachedSession session = (CachedSession)enumerator.Current;
					bool flag = string.Equals(key, session.GetKey()) && session.IsValid();
					if (flag)
					{
						CachedSession found = session;
						return found;
					}
				}
			}
			return null;
		}

		public void DisposeSessions()
		{
			lock (this)
			{
				// Walks from the end so RemoveAt does not shift entries still to be visited.
				for (int i = this.sessionList.Count - 1; i >= 0; i--)
				{
					CachedSession session = this.sessionList[i] as CachedSession;
					// An entry is dropped only when nobody holds a reference; entries that are
					// still in use stay cached, even after they expire.
					bool flag = !session.HasReferences();
					if (flag)
					{
						this.sessionList.RemoveAt(i);
						session.FreeCredentials();
					}
				}
			}
		}

		private ArrayList sessionList = new ArrayList();

		[StructLayout(LayoutKind.Auto)]
		internal struct SessionPair
		{
			internal BigNumber Handle;

			internal IStateActions Parameters;
		}
	}

	/// <summary>
	/// entry.Value is the reference count and entry.Name the key; syncRoot guards the count, the
	/// valid flag and the handle.
	/// </summary>
	internal sealed class CachedSession
	{
		public string GetKey()
		{
			return this.entry.Name as string;
		}

		public SecHandle GetContextHandle()
		{
			SecHandle result = this.credentialHandle as SecHandle;
			return result;
		}

		/// <summary>
		/// Returns the count after the increment, e.g. 0 becomes 1 for the first borrower.
		/// </summary>
		public int AddReference()
		{
			int result;
			lock (this.syncRoot)
			{
				this.entry.Value = this.entry.Value + 1;
				result = this.entry.Value;
			}
			return result;
		}

		/// <summary>
		/// The count is not checked, so a release without a matching add makes it negative, which
		/// HasReferences reports like zero.
		/// </summary>
		public void ReleaseReference()
		{
			lock (this.syncRoot)
			{
				this.entry.Value = this.entry.Value - 1;
			}
		}

		public bool HasReferences()
		{
			bool result;
			lock (this.syncRoot)
			{
				result = (this.entry.Value > 0);
			}
			return result;
		}

		/// <summary>
		/// E.g. created at 10:00:00 with a 3600-second lifetime, the entry is valid until just
		/// before 11:00:00 local time, unless FreeCredentials has cleared valid.
		/// </summary>
		public bool IsValid()
		{
			bool result;
			lock (this.syncRoot)
			{
				result = (this.valid && this.createdTime.AddSeconds((double)KerberosSession.GetCacheLifetime()) > DateTime.Now);
			}
			return result;
		}

		/// <summary>
		/// A null part counts as empty, so null and "" give the same key; ("CORP", "user1", "host")
		/// gives "4:CORP-5:user1-host", with no length prefix on the last part.
		/// </summary>
		public static string BuildKey(string cacheName, string username, string password)
		{
			// The key joins the three values with hyphens, the first two prefixed with their
			// lengths, so "a-b", "c", "d" and "a", "b-c", "d" give different keys.
			object result = (cacheName ?? "").Length + ":" + cacheName + "-" + (username ?? "").Length + ":" + username + "-" + password;
			return result as string;
		}

		/// <summary>
		/// A second call finds the handle null and does nothing; afterwards IsValid is false, so
		/// FindSession no longer returns the entry.
		/// </summary>
		public void FreeCredentials()
		{
			lock (this.syncRoot)
			{
				bool flag = this.credentialHandle != null;
				if (flag)
				{
					SecurityBase.FreeCredentialsHandle(this.credentialHandle);
					this.credentialHandle = null;
					this.valid = false;
				}
			}
		}

		private SecHandle credentialHandle;

		private bool valid;

		private DateTime createdTime;

		private object syncRoot;

		private RsaPrivateKey2.KeyEntry entry;

		internal sealed class RequestContext
		{
			internal HttpWorkerRequest worker;

			internal int index;
		}
	}

	/// <summary>
	/// Each helper pins the caller's SecBuffer or attribute struct only for the duration of its
	/// native call.
	/// </summary>
	internal sealed class SspiNative
	{
		/// <summary>
		/// Sends one four-byte buffer holding the value 1 through ApplyControlToken;
		/// stERRORBufferOut is left pointing at a local variable, so its pvBuffer must not be read
		/// after return. Returns the SSPI status.
		/// </summary>
		internal unsafe static int ApplyControlCode(ref SecBuffer stERRORBufferOut, ref SecHandle stRequestCredential)
		{
			SecBufferDesc secBufferDesc = default(SecBufferDesc);
			uint num = 1U;
			int result;
			fixed (SecBuffer* ptr = &stERRORBufferOut)
			{
				stERRORBufferOut.pvBuffer = (byte*)(&num);
				stERRORBufferOut.BufferType = 2U;
				stERRORBufferOut.cbBuffer = 4;
				secBufferDesc.cBuffers = 1U;
				secBufferDesc.pBuffers = ptr;
				secBufferDesc.ulVersion = 0U;
				int num2 = WinSSL.ApplyControlToken.Invoke(stRequestCredential, ref secBufferDesc);
				result = num2;
			}
			return result;
		}

		/// <summary>
		/// closeNotify picks between the two alert type values. Only when ApplyControlToken returns
		/// a non-negative status does one more step run with the same descriptor as output:
		/// AcceptSecurityContext in server mode, InitializeSecurityContext otherwise. The last
		/// call's status is returned.
		/// </summary>
		internal unsafe static int SendAlert(ref SecBuffer stSecurityBufferOut, SecHandle stAuthenticationID, SecHandle stRequestCredential, uint fContextReq, bool isServerMode, bool closeNotify, uint alertNumber)
		{
			SecBufferDesc secBufferDesc = default(SecBufferDesc);
			int result;
			fixed (SecBuffer* ptr = &stSecurityBufferOut)
			{
				SCHANNEL_ALERT_TOKEN schannel_ALERT_TOKEN = default(SCHANNEL_ALERT_TOKEN);
				schannel_ALERT_TOKEN.dwTokenType = 2U;
				schannel_ALERT_TOKEN.dwAlertType = (closeNotify ? 2U : 1U);
				schannel_ALERT_TOKEN.dwAlertNumber = alertNumber;
				stSecurityBufferOut.pvBuffer = (byte*)(&schannel_ALERT_TOKEN);
				stSecurityBufferOut.BufferType = 2U;
				stSecurityBufferOut.cbBuffer = sizeof(SCHANNEL_ALERT_TOKEN);
				secBufferDesc.cBuffers = 1U;
				secBufferDesc.pBuffers = ptr;
				secBufferDesc.ulVersion = 0U;
				int num = WinSSL.ApplyControlToken.Invoke(stRequestCredential, ref secBufferDesc);
				bool flag = num >= 0;
				if (flag)
				{
					uint num2 = 0U;
					ulong num3 = 0UL;
					bool flag2 = isServerMode;
					if (flag2)
					{
						num = SecurityBase.AcceptSecurityContext(stAuthenticationID, stRequestCredential, null, fContextReq, 16U, null, &secBufferDesc, ref num2, ref num3);
					}
					else
					{
						num = SecurityBase.InitializeSecurityContext(stAuthenticationID, stRequestCredential, null, fContextReq, 0U, 16U, null, 0U, null, &secBufferDesc, ref num2, ref num3);
					}
				}
				result = num;
			}
			return result;
		}

		/// <summary>
		/// A null phNewContext is still passed as the existing context, while a new SecHandle
		/// receives the output and is written back; the output buffer starts with no memory and
		/// zero size.
		/// </summary>
		private unsafe static int InitializeContext(SecHandle phCredential, string domain, uint ServerConnection, ref uint pfContextAttr, ref ulong ptsExpiry, ref SecHandle phNewContext, ref SecBuffer stSecurityBufferOut)
		{
			SecBufferDesc secBufferDesc = default(SecBufferDesc);
			stSecurityBufferOut.pvBuffer = null;
			stSecurityBufferOut.BufferType = 2U;
			stSecurityBufferOut.cbBuffer = 0;
			int result;
			fixed (SecBuffer* ptr = &stSecurityBufferOut)
			{
				secBufferDesc.cBuffers = 1U;
				secBufferDesc.pBuffers = ptr;
				secBufferDesc.ulVersion = 0U;
				object obj = (phNewContext == null) ? new SecHandle() : phNewContext;
				int num = SecurityBase.InitializeSecurityContext(phCredential, phNewContext, domain, ServerConnection, 0U, 16U, null, 0U, obj as SecHandle, &secBufferDesc, ref pfContextAttr, ref ptsExpiry);
				phNewContext = (obj as SecHandle);
				result = num;
			}
			return result;
		}

		internal unsafe static IntPtr GetBufferPointer(SecBuffer stSecurityBuffer)
		{
			return new IntPtr((void*)stSecurityBuffer.pvBuffer);
		}

		/// <summary>
		/// Goes through FreeContextBuffer, so use it only for buffers the security package
		/// allocated.
		/// </summary>
		internal unsafe static void FreeBuffer(SecBuffer stSecurityBuffer)
		{
			SecurityBase.FreeContextBuffer((void*)stSecurityBuffer.pvBuffer);
		}

		/// <summary>
		/// The handle goes to QueryContextAttributes as a context handle; the status is returned
		/// unchecked.
		/// </summary>
		internal unsafe static int QueryConnectionInfo(SecHandle phCredential, ref SecPkgContext_ConnectionInfo stConnectionInfo)
		{
			int result;
			fixed (SecPkgContext_ConnectionInfo* ptr = &stConnectionInfo)
			{
				void* ptr2 = (void*)ptr;
				int num = SecurityBase.QueryContextAttributes(phCredential, 90U, ptr2);
				result = num;
			}
			return result;
		}

		internal unsafe static int QueryStreamSizes(SecHandle phCredential, ref SecPkgContext_StreamSizes stStreamSizes)
		{
			int result;
			fixed (SecPkgContext_StreamSizes* ptr = &stStreamSizes)
			{
				void* ptr2 = (void*)ptr;
				int num = SecurityBase.QueryContextAttributes(phCredential, 4U, ptr2);
				result = num;
			}
			return result;
		}

		/// <summary>
		/// certificate is overwritten from the pinned pointer whatever the status, so check the
		/// returned status before using it.
		/// </summary>
		internal unsafe static int QueryRemoteCertificate(SecHandle phContextHandle, ref IntPtr certificate)
		{
			CERT_CONTEXT* value = (CERT_CONTEXT*)certificate.ToPointer();
			int num = SecurityBase.QueryContextAttributes(phContextHandle, 83U, (void*)(&value));
			certificate = new IntPtr((void*)value);
			return num;
		}
	}
}
