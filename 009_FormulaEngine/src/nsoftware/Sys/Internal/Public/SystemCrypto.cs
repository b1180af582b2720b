/*
 * Defines structs that mirror the Windows CryptoAPI certificate, blob and message-parameter
 * structures so they can be exchanged with native code. Certificate data is reached through
 * pointers: a certificate context points at a CERT_INFO, which holds the serial number, issuer,
 * subject and public key as blobs and points to an array of extensions. Because native code reads
 * these fields by position, their order and sizes must not change. Pointer fields require unsafe
 * code, and most types are hidden from editor browsing.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace nsoftware.Sys.Internal.Public
{
	////////////////////////////////////////////////////////////////////
	// Structs
	////////////////////////////////////////////////////////////////////

	[StructLayout(LayoutKind.Sequential), EditorBrowsable(EditorBrowsableState.Never)]
	internal struct CERT_CHAIN_POLICY_STATUS
	{
		[MarshalAs(UnmanagedType.U4)]
		public int cbSize;
		[MarshalAs(UnmanagedType.U4)]
		public uint dwError;
		[MarshalAs(UnmanagedType.U4)]
		public uint lChainIndex;
		[MarshalAs(UnmanagedType.U4)]
		public uint lElementIndex;
		
		unsafe public void* pvExtraPolicyStatus;
	}

	/// <summary>
	/// Has no StructLayout attribute, but C# structs default to sequential layout, so the fields
	/// are still laid out in declaration order.
	/// </summary>
	internal struct CERT_CONTEXT
	{
		public int dwCertEncodingType;
		unsafe public byte* pbCertEncoded;
		public uint cbCertEncoded;

		unsafe public CERT_INFO* pCertInfo;
		unsafe public void* hCertStore;
	}

	[StructLayout(LayoutKind.Sequential), EditorBrowsable(EditorBrowsableState.Never)]
	internal struct CERT_EXTENSION
	{
		[MarshalAs(UnmanagedType.LPStr)]
		unsafe public byte* pszObjId;	// Assume that this is ASCII
		[MarshalAs(UnmanagedType.Bool)]
		public bool fCritical;
        public CRYPT_BLOB Value;
	}

	[StructLayout(LayoutKind.Sequential), EditorBrowsable(EditorBrowsableState.Never)]
	internal struct CERT_INFO
	{
		public uint dwVersion; /* returned as true version - 1 */
		[MarshalAs(UnmanagedType.Struct)]
		public CRYPT_BLOB SerialNumber;
		[MarshalAs(UnmanagedType.Struct)]
		public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
		[MarshalAs(UnmanagedType.Struct)]
		public CRYPT_BLOB Issuer;
		[MarshalAs(UnmanagedType.Struct)]
		public MYFILETIME NotBefore;
		[MarshalAs(UnmanagedType.Struct)]
		public MYFILETIME NotAfter;
		[MarshalAs(UnmanagedType.Struct)]
		public CRYPT_BLOB Subject;
		[MarshalAs(UnmanagedType.Struct)]
		public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;
		[MarshalAs(UnmanagedType.Struct)]
		public CRYPT_BIT_BLOB IssuerUniqueId;
		[MarshalAs(UnmanagedType.Struct)]
		public CRYPT_BIT_BLOB SubjectUniqueId;
		[MarshalAs(UnmanagedType.U4)]
		public uint cExtension;
		/// <summary>
		/// Points to cExtension consecutive CERT_EXTENSION entries, so the count and the pointer
		/// must be read together.
		/// </summary>
		unsafe public CERT_EXTENSION* rgExtension;
	}

	[StructLayout(LayoutKind.Sequential), EditorBrowsable(EditorBrowsableState.Never)]
	internal struct CERT_PUBLIC_KEY_INFO
	{
		[MarshalAs(UnmanagedType.Struct)]
		public CRYPT_ALGORITHM_IDENTIFIER Algorithm;
		[MarshalAs(UnmanagedType.Struct)]
		public CRYPT_BIT_BLOB PublicKey;
	}

	[StructLayout(LayoutKind.Sequential), EditorBrowsable(EditorBrowsableState.Never)]
	internal struct CERT_REQUEST_INFO
	{
		public int dwVersion;
		[MarshalAs(UnmanagedType.Struct)]
		public CRYPT_BLOB Subject;
		[MarshalAs(UnmanagedType.Struct)]
		public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;
		public int cAttribute; 
		/// <summary>
		/// An untyped pointer to cAttribute attribute entries; it has to be cast before any entry
		/// can be read.
		/// </summary>
		unsafe public void* rgAttribute;
	}

	/// <summary>
	/// Also relies on the default sequential layout of C# structs, which gives two 32-bit fields in
	/// declaration order.
	/// </summary>
	internal struct CERT_TRUST_STATUS
	{
		[MarshalAs(UnmanagedType.U4)]
		public int dwErrorStatus;
		[MarshalAs(UnmanagedType.U4)]
		public int dwInfoStatus;
	}

	[StructLayout(LayoutKind.Sequential), EditorBrowsable(EditorBrowsableState.Never)]
	internal struct CRYPT_ALGORITHM_IDENTIFIER
	{
		[MarshalAs(UnmanagedType.LPStr)]
		unsafe public byte* pszObjId;
		[MarshalAs(UnmanagedType.Struct)]
		public CRYPT_BLOB Parameters;
	}

	//BLOBHERADER structure
	[StructLayout(LayoutKind.Sequential), EditorBrowsable(EditorBrowsableState.Never)]
	internal struct BLOBHEADER
	{
		/// <summary>
		/// Sequential layout puts bType at offset 0, bVersion at 1, reserved at 2 and aiKeyAlg at
		/// 4, for 8 bytes in all.
		/// </summary>
		internal byte bType;
		internal byte bVersion;
		internal short reserved;
		internal int aiKeyAlg;
	}

	////////////////////////////////////////////////////////////////////
	// From CertAPI

	[StructLayout(LayoutKind.Sequential), EditorBrowsable(EditorBrowsableState.Never)]
	internal struct CRYPT_BIT_BLOB
	{
		[MarshalAs(UnmanagedType.U4)]
		public int cbData;
		unsafe public byte* pbData;
		/// <summary>
		/// Counts the unused bits in the last byte of pbData, so the bit length is cbData * 8 -
		/// cUnusedBits; for example, 3 bytes with 4 unused bits give 20 bits.
		/// </summary>
		[MarshalAs(UnmanagedType.U4)]
		public int cUnusedBits;
	}

	[StructLayout(LayoutKind.Sequential), EditorBrowsable(EditorBrowsableState.Never)]
	internal struct CRYPT_BLOB
	{
		/// <summary>
		/// Gives the number of bytes found at pbData.
		/// </summary>
		[MarshalAs(UnmanagedType.U4)]
		public int cbData;
		[MarshalAs(UnmanagedType.LPArray)]
		public IntPtr pbData;
	}

	internal struct CRYPT_SIGN_MESSAGE_PARA
	{
		[MarshalAs(UnmanagedType.I4)]
		public int cbSize;
		[MarshalAs(UnmanagedType.I4)]
		public int dwMsgEncodingType;
		unsafe public CERT_CONTEXT* pSigningCert;
		[MarshalAs(UnmanagedType.Struct)]
		public CRYPT_ALGORITHM_IDENTIFIER HashAlgorithm;
		unsafe public void* pvHashAuxInfo;
		[MarshalAs(UnmanagedType.I4)]
		public int cMsgCert;
		/// <summary>
		/// Points to an array of cMsgCert certificate-context pointers; the count and the array
		/// must agree.
		/// </summary>
		unsafe public CERT_CONTEXT** rgpMsgCert;
		[MarshalAs(UnmanagedType.I4)]
		public int cMsgCrl;
		unsafe public void** rgpMsgCrl;
		[MarshalAs(UnmanagedType.I4)]
		public int cAuthAttr;
		unsafe public void* rgAuthAttr;
		[MarshalAs(UnmanagedType.I4)]
		public int cUnauthAttr;
		unsafe public void* rgUnauthAttr;
		[MarshalAs(UnmanagedType.I4)]
		public int dwFlags;
		[MarshalAs(UnmanagedType.I4)]
		public int dwInnerContentType;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct CRYPT_VERIFY_MESSAGE_PARA
	{
		[MarshalAs(UnmanagedType.I4)]
		public int cbSize;
		[MarshalAs(UnmanagedType.I4)]
		public int dwMsgAndCertEncodingType;
		public IntPtr hCryptProv;
		/// <summary>
		/// A delegate marshalled as a native function pointer, so the delegate must stay referenced
		/// for as long as native code may call it.
		/// </summary>
		public SystemCrypto.CryptGetSignerCertificateCallbackDelegate pfnGetSignerCertificate;
		public IntPtr pvGetArg;
	}

	[StructLayout(LayoutKind.Sequential), EditorBrowsable(EditorBrowsableState.Never)]
	internal struct LUID 
	{
		/// <summary>
		/// Both halves are private, so managed code can only pass a LUID value through and cannot
		/// read its parts.
		/// </summary>
		int LowPart;
		int HighPart;
	}

	[StructLayout(LayoutKind.Sequential), EditorBrowsable(EditorBrowsableState.Never)]
	internal struct MYFILETIME
	{
		/// <summary>
		/// The low and high halves of one 64-bit value, combined as ((ulong)dwHighDateTime &lt;&lt;
		/// 32) | dwLowDateTime; for example, high 1 and low 0 give 4294967296.
		/// </summary>
		public uint dwLowDateTime;
		public uint dwHighDateTime;
	}

	/// <summary>
	/// Relies on the default sequential layout, so Data1, Data2, Data3 and Data8 follow each other
	/// in that order.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct GUID
	{
		[MarshalAs(UnmanagedType.U4)]
	     public int Data1;
	     [MarshalAs(UnmanagedType.U2)]
	     public short Data2;
	     [MarshalAs(UnmanagedType.U2)]
	     public short Data3;
		 public GUIDData Data8; //unsigned char Data4[ 8 ]; 
	};

	[StructLayout(LayoutKind.Sequential), EditorBrowsable(EditorBrowsableState.Never)]
	internal struct GUIDData
	{
		/// <summary>
		/// Eight separate byte fields keep all eight bytes inline inside the struct; reordering
		/// them would change the GUID's byte order.
		/// </summary>
		public byte head;
		public byte byte1;
		public byte byte2;
		public byte byte3;
		public byte byte4;
		public byte byte5;
		public byte byte6;
		public byte byte7;
	}
}
