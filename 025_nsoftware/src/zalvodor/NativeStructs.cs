using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;

namespace zalvodor
{
	/// <summary>
	/// CERT_CHAIN_CONTEXT: the trust status of the whole chain and the array of its simple chains.
	/// </summary>
	[StructLayout(LayoutKind.Sequential), EditorBrowsable(EditorBrowsableState.Never)]
	internal struct ChainContextPointer
	{
		public int cbSize;
		public CERT_TRUST_STATUS TrustStatus;
		public int cChain;
		public IntPtr rgpChain;
	}

	/// <summary>
	/// CERT_SIMPLE_CHAIN: its trust status and the array of its elements, leaf first.
	/// </summary>
	[StructLayout(LayoutKind.Sequential), EditorBrowsable(EditorBrowsableState.Never)]
	internal struct SimpleChain
	{
		public int cbSize;
		public CERT_TRUST_STATUS TrustStatus;
		public int cElement;
		public IntPtr rgpElement;
	}

	/// <summary>
	/// CERT_CHAIN_ELEMENT: the certificate of one link of a chain.
	/// </summary>
	[StructLayout(LayoutKind.Sequential), EditorBrowsable(EditorBrowsableState.Never)]
	internal struct ChainElement
	{
		public int cbSize;
		public IntPtr pCertContext;
		public CERT_TRUST_STATUS TrustStatus;
	}

	/// <summary>
	/// CERT_ENHKEY_USAGE: the count and array of the usage object identifiers (ANSI strings).
	/// </summary>
	[StructLayout(LayoutKind.Sequential), EditorBrowsable(EditorBrowsableState.Never)]
	internal struct KeyUsageBuffer
	{
		public int cUsageIdentifier;
		public IntPtr rgpszUsageIdentifier;
	}

	/// <summary>
	/// CRYPT_KEY_PROV_INFO as the certificate property returns it: the container (J) and provider
	/// (b) names, the provider type (B) and flags (N), with room for the strings that follow it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential), EditorBrowsable(EditorBrowsableState.Never)]
	internal unsafe struct PropertyBuffer
	{
		public char* J;
		public char* b;
		public uint B;
		public uint N;
		public uint cProvParam;
		public IntPtr rgProvParam;
		public uint dwKeySpec;
		public fixed byte Strings[480];
	}

	/// <summary>
	/// CRYPT_OID_INFO: an object identifier and its display name.
	/// </summary>
	[StructLayout(LayoutKind.Sequential), EditorBrowsable(EditorBrowsableState.Never)]
	internal struct OidInfo
	{
		public int cbSize;
		public IntPtr pszOID;
		public IntPtr pwszName;
		public int dwGroupId;
	}

	/// <summary>
	/// SecPkgContext_NativeNames: the client (sClientName) and server (sServerName) names of a Kerberos context.
	/// </summary>
	[StructLayout(LayoutKind.Sequential), EditorBrowsable(EditorBrowsableState.Never)]
	internal struct SecPkgContext_NativeNames
	{
		public IntPtr sClientName;
		public IntPtr sServerName;
	}

	/// <summary>
	/// SecPkgContext_Names: the user name (sUserName) of a context.
	/// </summary>
	[StructLayout(LayoutKind.Sequential), EditorBrowsable(EditorBrowsableState.Never)]
	internal struct SecPkgContext_Names
	{
		public IntPtr sUserName;
	}

	/// <summary>
	/// DOMAIN_CONTROLLER_INFO as DsGetDcName returns it: the controller name (DomainControllerName)
	/// and the DNS forest name (DnsForestName) are the fields read.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode), EditorBrowsable(EditorBrowsableState.Never)]
	internal struct DOMAIN_CONTROLLER_INFO
	{
		public string DomainControllerName;
		public string DomainControllerAddress;
		public int DomainControllerAddressType;
		public Guid DomainGuid;
		public string DomainName;
		public string DnsForestName;
		public int Flags;
		public string DcSiteName;
		public string ClientSiteName;
	}

	/// <summary>
	/// CRYPT_ENCRYPT_MESSAGE_PARA: size (x), encoding (M), provider (N), content algorithm (d),
	/// auxiliary algorithm data (es), flags (I) and inner content type (V).
	/// </summary>
	[StructLayout(LayoutKind.Sequential), EditorBrowsable(EditorBrowsableState.Never)]
	internal unsafe struct EncryptParams
	{
		public int x;
		public int M;
		public IntPtr N;
		public CRYPT_ALGORITHM_IDENTIFIER d;
		public void* es;
		public int I;
		public int V;
	}

	/// <summary>
	/// CMSG_RC2_AUX_INFO: its size (P) and the RC2 key length in bits (H).
	/// </summary>
	[StructLayout(LayoutKind.Sequential), EditorBrowsable(EditorBrowsableState.Never)]
	internal struct RecipientInfo
	{
		public int P;
		public int H;
	}

	/// <summary>
	/// CRYPT_DECRYPT_MESSAGE_PARA: size (B), encoding (Q), the count (w) and array (r) of the
	/// stores searched for the recipient's key.
	/// </summary>
	[StructLayout(LayoutKind.Sequential), EditorBrowsable(EditorBrowsableState.Never)]
	internal unsafe struct DecryptParams
	{
		public int B;
		public int Q;
		public int w;
		public void** r;
	}

	/// <summary>
	/// The security package a context negotiates with (Name).
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class CFLib
	{
		internal sealed class PackageInfo
		{
			internal string Name;
		}

		/// <summary>
		/// A zero-filled unmanaged block of size bytes.
		/// </summary>
		internal static IntPtr P(int size, int unused1, int unused2)
		{
			return nsoftware.Sys.Internal.Private.StaticStructBase.MALLOC(size);
		}
	}
}
