/*
 * Plain structs declared for native interop, with their field order matching native memory
 * layouts. Several hold raw pointers and can be used only in unsafe code. Some nest inside others
 * by value or by pointer: NativeSizedBuffer embeds NativeArrayHolder, NativeWrappedBuffer embeds
 * NativeSizedBuffer, and NativeCertChainInfo points to NativeArrayHolder instances. The code here
 * allocates and frees nothing, so whoever fills a struct owns the memory its pointers refer to.
 */
using System;
using System.Runtime.InteropServices;

namespace App.Metadata
{
	/// <summary>
	/// Strings marked LPWStr are marshalled as pointers to null-terminated UTF-16 text, so
	/// reordering or retyping fields shifts every later offset.
	/// </summary>
	internal struct NativeInfoRecord
	{
		[MarshalAs(UnmanagedType.LPWStr)]
		public string Name;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string Title;
		public uint Type;
		public Guid Identifier;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string Subject;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string Issuer;
		public uint Kind;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string Url;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string Location;
	}

	/// <summary>
	/// Mixes marshalled framework types with raw pointers, so its size depends on the process's
	/// pointer width.
	/// </summary>
	internal unsafe struct NativeCertChainInfo
	{
		public int Count;
		public nsoftware.Sys.Internal.Public.CERT_CONTEXT* CertContext;
		public nsoftware.Sys.Internal.Public.CERT_TRUST_STATUS TrustStatus;
		public IntPtr Handle;
		public NativeArrayHolder* Chain;
		public NativeArrayHolder* Elements;
		public char* ErrorText;
	}

	internal struct NativeSizedBuffer
	{
		public uint Size;
		public NativeArrayHolder Buffer;
	}

	internal struct NativeHandleHolder
	{
		public IntPtr Handle;
	}

	internal unsafe struct NativeMemoryRef
	{
		public int Count;
		public int Capacity;
		/// <summary>
		/// An untyped pointer, so Count and Capacity carry no element size and callers must know
		/// what Data points to.
		/// </summary>
		public void* Data;
	}

	internal struct NativePointerPair
	{
		public IntPtr First;
		public IntPtr Second;
	}

	internal unsafe struct NativeCryptProperty
	{
		public int Version;
		public sbyte* Data;
		public char* Text;
		public int Flags;
		public int Length;
		public nsoftware.Sys.Internal.Public.CRYPT_BLOB Blob;
	}

	/// <summary>
	/// Size = 512 pads the struct to 512 bytes whatever its fields add up to, so fields can be
	/// added only while they still fit.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 512)]
	internal unsafe struct NativeFixedBuffer
	{
		public char* Start;
		public char* End;
		public uint Offset;
		public uint Extent;
		public uint Capacity;
		public void* Pointer;
		public uint Reserved;
	}

	internal unsafe struct NativeStringTable
	{
		public char* First;
		public int FirstLength;
		public char* Second;
		public int SecondLength;
		public char* Third;
		public int ThirdLength;
		public int Count;
	}

	/// <summary>
	/// Items is a pointer to pointers, paired with an unsigned Count; nothing here ties the two
	/// together.
	/// </summary>
	internal unsafe struct NativeArrayHolder
	{
		public uint Count;
		public sbyte** Items;
	}

	internal unsafe struct NativeAlgorithmInfo
	{
		internal int Version;
		internal int Flags;
		internal IntPtr Parameters;
		internal nsoftware.Sys.Internal.Public.CRYPT_ALGORITHM_IDENTIFIER Identifier;
		internal void* ParameterData;
		internal int Length;
		internal int Reserved;
	}

	internal struct NativeIntPair
	{
		internal int Low;
		internal int High;
	}

	internal unsafe struct NativeIndexedArray
	{
		internal int Count;
		internal int Capacity;
		internal int Length;
		internal void** Handles;
	}

	/// <summary>
	/// Holds NativeSizedBuffer by value, so its layout changes whenever that struct or
	/// NativeArrayHolder changes.
	/// </summary>
	internal struct NativeWrappedBuffer
	{
		public int Count;
		public NativeSizedBuffer Buffer;
	}

	internal unsafe struct NativeNamedString
	{
		public int Index;
		public uint Flags;
		public uint Length;
		public char* Name;
	}
}
