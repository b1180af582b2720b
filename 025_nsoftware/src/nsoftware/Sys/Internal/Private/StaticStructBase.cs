using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace nsoftware.Sys.Internal.Private
{
	/// <summary>
	/// The unmanaged memory and the single-byte code page that StructBase works with.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal static class StaticStructBase
	{
		internal static readonly Encoding cp_latin1 = Encoding.GetEncoding(28591);

		/// <summary>
		/// A zero-filled block of size bytes, freed with FREE.
		/// </summary>
		internal static IntPtr MALLOC(int size)
		{
			IntPtr block = Marshal.AllocHGlobal(size);
			for (int i = 0; i < size; i++) Marshal.WriteByte(block, i, 0);
			return block;
		}

		internal static void FREE(ref IntPtr block)
		{
			if (block != IntPtr.Zero) Marshal.FreeHGlobal(block);
			block = IntPtr.Zero;
		}
	}
}
