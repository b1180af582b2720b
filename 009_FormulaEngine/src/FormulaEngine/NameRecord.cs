/*
 * Views a 16-byte inline text field. ReadName returns the ANSI text up to the first zero byte, or
 * all 16 bytes when there is no zero.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using nsoftware.Sys.Internal.Public;

namespace FormulaEngine
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class NameRecord : NativeStruct
	{
		protected override int Size
		{
			get
			{
				return NameRecord.EndOffset;
			}
		}

		internal NameRecord(bool ownsMemory, IntPtr handle) : base(ownsMemory, handle)
		{
		}

		[SpecialName]
		internal string ReadName()
		{
			return base.ReadCString(NameRecord.StartOffset, NameRecord.EndOffset - NameRecord.StartOffset);
		}

		internal static int StartOffset = 0;

		internal static int EndOffset = NameRecord.StartOffset + 16;
	}
}
