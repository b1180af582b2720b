/*
 * Groups named integer codes with two interop helpers: ReadInt32At reads a 32-bit value from
 * unmanaged memory at pointer plus offset, ignoring j and m, and CharBuffer pairs a char array
 * with a length.
 */
using System.Runtime.InteropServices;

namespace EltaFen
{
	internal sealed class ProtocolConstants
	{
		internal const int Code143 = 143;

		internal const int Code191 = 191;

		internal const int Code192 = 192;

		internal const int Code193 = 193;

		internal const int Code194 = 194;

		internal const int Code195 = 195;

		internal const int Code196 = 196;

		internal const int Code197 = 197;

		internal const int Code198 = 198;

		internal const int Code199 = 199;

		internal const int Code220 = 220;

		internal const int Code221 = 221;

		internal const int Code222 = 222;

		internal const int Code223 = 223;

		internal const int Code228 = 228;

		internal const int Code432 = 432;

		internal const int Code501 = 501;

		internal const int Code201 = 201;

		internal const int Code202 = 202;

		internal const int Code203 = 203;

		internal const int Code204 = 204;

		internal const int Code0 = 0;

		internal const int Code1 = 1;

		internal const int Code2 = 2;

		internal const int Code3 = 3;

		internal const int Code4 = 4;

		internal const int Code5 = 5;

		internal const int Code6 = 6;

		internal const int Code7 = 7;

		internal const int Code8 = 8;

		public ProtocolConstants()
		{
		}

		internal static int ReadInt32At(nint pointer, int offset, int j, short m)
		{
			return Marshal.ReadInt32(pointer, offset);
		}

		/// <summary>
		/// LayoutKind.Auto lets the runtime reorder these fields, so the struct cannot be marshaled
		/// to unmanaged code. Length is stored apart from Chars and need not match the array size.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct CharBuffer
		{
			internal char[] Chars;

			internal int Length;
		}
	}
}
