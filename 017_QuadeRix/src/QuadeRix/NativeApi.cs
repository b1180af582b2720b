using System;
using System.Runtime.InteropServices;

namespace QuadeRix
{
	/// <summary>
	/// Native declarations of the SAP RFC client (SapRfcNative, RfcServer): loading the RFC library
	/// and the structures its functions fill in.
	/// </summary>
	internal static class NativeApi
	{
		/// <summary>Adds a directory to the library search path (SetDllDirectory).</summary>
		[DllImport("kernel32.dll", EntryPoint = "SetDllDirectoryW", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern bool A(string directory);

		/// <summary>Loads a library; zero when it can't be loaded (LoadLibrary).</summary>
		[DllImport("kernel32.dll", EntryPoint = "LoadLibraryW", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern IntPtr P(string fileName);

		/// <summary>Releases a library handle from P (FreeLibrary).</summary>
		[DllImport("kernel32.dll", EntryPoint = "FreeLibrary", SetLastError = true)]
		internal static extern bool E(IntPtr handle);

		/// <summary>Error group of the NetWeaver library.</summary>
		internal enum NetErrorGroup
		{
			/// <summary>A failure outside the SAP system, on this side.</summary>
			A = 5
		}

		/// <summary>Error group of the classic library.</summary>
		internal enum ClassicErrorGroup
		{
			/// <summary>A failure outside the SAP system, on this side.</summary>
			k = 5
		}

		/// <summary>Direction of a parameter or table.</summary>
		internal enum ParamDirection
		{
			/// <summary>Both ways, as tables go.</summary>
			i = 3
		}

		/// <summary>Error of a NetWeaver call: code, group, key, message and the ABAP message fields.</summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct ErrorInfo
		{
			internal SapRfcNative.RfcReturnCode Code;
			internal NetErrorGroup Group;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
			internal char[] Key;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
			internal char[] Message;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 21)]
			internal char[] abapMsgClass;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
			internal char[] abapMsgType;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			internal char[] abapMsgNumber;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 51)]
			internal char[] abapMsgV1;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 51)]
			internal char[] abapMsgV2;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 51)]
			internal char[] abapMsgV3;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 51)]
			internal char[] abapMsgV4;
		}

		/// <summary>Error of a classic call: group, key and message.</summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		internal struct ClassicErrorInfo
		{
			internal ClassicErrorGroup Group;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
			internal string Key;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 513)]
			internal string Message;
		}

		/// <summary>One name and value of a connection or server registration.</summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct ConnectParam
		{
			[MarshalAs(UnmanagedType.LPWStr)]
			internal string Name;
			[MarshalAs(UnmanagedType.LPWStr)]
			internal string Value;
		}

		/// <summary>An incoming call of the classic library: function, transaction id and call kind.</summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		internal struct ClassicCallInfo
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 31)]
			internal char[] Function;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
			internal char[] TransactionId;
			internal char CallKind;
		}
			/// <summary>A parameter of a classic call: name, its length, type, length and buffer.</summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct ParamDesc
		{
			internal IntPtr name;
			internal uint nameLength;
			internal uint type;
			internal uint length;
			internal IntPtr Buffer;
		}

		/// <summary>A table of a classic call: name, its length, type, row length, table handle, mode, new-table flag.</summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct TableDesc
		{
			internal IntPtr Name;
			internal uint NameLength;
			internal uint Type;
			internal uint RowLength;
			internal IntPtr Handle;
			internal ParamDirection Mode;
			internal int NewTable;
		}

		/// <summary>A field description that the NetWeaver library fills in; the code reads none of it.</summary>
		[StructLayout(LayoutKind.Sequential, Size = 112)]
		internal struct FieldDesc
		{
		}

		/// <summary>A parameter description that the NetWeaver library fills in; the code reads none of it.</summary>
		[StructLayout(LayoutKind.Sequential, Size = 336)]
		internal struct FuncParamDesc
		{
		}

		/// <summary>Connection attributes that the NetWeaver library fills in; the code reads none of them.</summary>
		[StructLayout(LayoutKind.Sequential, Size = 1120)]
		internal struct NetAttributes
		{
		}

		/// <summary>Connection attributes that the classic library fills in; the code reads none of them.</summary>
		[StructLayout(LayoutKind.Sequential, Size = 560)]
		internal struct ClassicAttributes
		{
		}

		/// <summary>A byte string (XSTRING) of the classic library that it resizes in place.</summary>
		[StructLayout(LayoutKind.Sequential, Size = 16)]
		internal struct StructHandle
		{
		}
	}
}
