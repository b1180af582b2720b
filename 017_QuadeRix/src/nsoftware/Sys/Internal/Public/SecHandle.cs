using System;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public
{
	/// <summary>
	/// An SSPI credential or security context handle (two pointer-sized words), handed by reference
	/// to the security functions and compared word by word.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal class SecHandle
	{
		internal IntPtr dwLower;
		internal IntPtr dwUpper;
	}
}
