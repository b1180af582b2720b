using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public
{
	/// <summary>
	/// The SSPI entry points of secur32.dll and the buffer constants their callers pass. They exist
	/// only on Windows; callers reach them only there.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class SecurityBase
	{
		internal const int SEC_E_OK = 0;
		internal const uint SECBUFFER_VERSION = 0;
		internal const uint SECBUFFER_DATA = 1;
		internal const uint SECBUFFER_TOKEN = 2;
		internal const uint SECBUFFER_PADDING = 9;
		internal const uint SECBUFFER_STREAM = 10;
		internal const uint SECPKG_ATTR_NAMES = 1;
		internal const uint SECURITY_NATIVE_DREP = 16;
		internal const uint DS_RETURN_DNS_NAME = 1073741824U;

		/// <summary>
		/// A cached credentials entry: its Key, its Expiry and how many holders use it (RefCount).
		/// </summary>
		internal sealed class CredentialsCacheEntry
		{
			internal string Key;
			internal DateTime Expiry;
			internal int RefCount;
		}

		[DllImport("secur32.dll")]
		internal static extern unsafe int AcquireCredentialsHandle(string pszPrincipal, string pszPackage, uint fCredentialUse, void* pvLogonId, void* pAuthData, uint pGetKeyFn, uint pvGetKeyArgument, SecHandle phCredential, void* ptsExpiry);

		[DllImport("secur32.dll")]
		internal static extern unsafe int InitializeSecurityContext(SecHandle phCredential, SecHandle phContext, string pszTargetName, uint fContextReq, uint Reserved1, uint TargetDataRep, SecBufferDesc* pInput, uint Reserved2, SecHandle phNewContext, SecBufferDesc* pOutput, ref uint pfContextAttr, ref ulong ptsExpiry);

		[DllImport("secur32.dll")]
		internal static extern unsafe int AcceptSecurityContext(SecHandle phCredential, SecHandle phContext, SecBufferDesc* pInput, uint fContextReq, uint TargetDataRep, SecHandle phNewContext, SecBufferDesc* pOutput, ref uint pfContextAttr, ref ulong ptsExpiry);

		[DllImport("secur32.dll")]
		internal static extern int DeleteSecurityContext(SecHandle phContext);

		[DllImport("secur32.dll")]
		internal static extern int FreeCredentialsHandle(SecHandle phCredential);

		[DllImport("secur32.dll")]
		internal static extern unsafe int FreeContextBuffer(void* pvContextBuffer);

		[DllImport("secur32.dll")]
		internal static extern unsafe int QueryContextAttributes(SecHandle phContext, uint ulAttribute, void* pBuffer);

		[DllImport("secur32.dll")]
		internal static extern int QuerySecurityContextToken(SecHandle phContext, out IntPtr phToken);

		[DllImport("secur32.dll")]
		internal static extern unsafe int EncryptMessage(SecHandle phContext, uint fQOP, SecBufferDesc* pMessage, uint MessageSeqNo);

		[DllImport("secur32.dll")]
		internal static extern unsafe int DecryptMessage(SecHandle phContext, SecBufferDesc* pMessage, uint MessageSeqNo, ref uint pfQOP);

		[DllImport("secur32.dll")]
		internal static extern unsafe int MakeSignature(SecHandle phContext, uint fQOP, SecBufferDesc* pMessage, uint MessageSeqNo);

		[DllImport("secur32.dll")]
		internal static extern unsafe int VerifySignature(SecHandle phContext, SecBufferDesc* pMessage, uint MessageSeqNo, ref uint pfQOP);

		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern bool CloseHandle(IntPtr hObject);

		internal static int p(Type type, int unused1, int unused2)
		{
			return Marshal.SizeOf(type);
		}

		internal static Version s<T0>(T0 system, int unused1, char unused2)
		{
			return ((OperatingSystem) (object) system).Version;
		}
	}
}
