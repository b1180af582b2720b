using System;
using System.Runtime.InteropServices;

namespace QuadeRix
{
	/// <summary>Holds the helper that reads an ANSI string of a given length from native memory.</summary>
	internal partial class ConnectorBase4
	{
		internal sealed class ChannelPair {
			internal FormatParser Primary, Secondary;
		}
		internal static string ReadAnsiString(IntPtr pointer, int length, int key1, char key2)
		{
			return Marshal.PtrToStringAnsi(pointer, length);
		}
	}
}
