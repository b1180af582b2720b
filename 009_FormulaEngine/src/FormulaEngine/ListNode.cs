/*
 * Views a native list node laid out as a next pointer, two inline 16-byte name fields and a
 * trailing pointer-sized slot. TotalSize is 48 bytes with 8-byte pointers and 40 with 4-byte ones.
 * GetNext follows the chain and returns null at a zero pointer. The name getters return NameRecord
 * views into this node's own memory.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using nsoftware.Sys.Internal.Public;

namespace FormulaEngine
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class ListNode : NativeStruct
	{
		protected override int Size
		{
			get
			{
				return ListNode.TotalSize;
			}
		}

		internal ListNode(bool ownsMemory, IntPtr handle) : base(ownsMemory, handle)
		{
		}

		[SpecialName]
		internal ListNode GetNext()
		{
			return this.ToListNode(this.ReadIntPtr(ListNode.NextOffset));
		}

		[SpecialName]
		internal NameRecord GetFirstName()
		{
			return this.ReadNameRecordAt(ListNode.FirstNameOffset);
		}

		[SpecialName]
		internal NameRecord GetSecondName()
		{
			return this.ReadNameRecordAt(ListNode.SecondNameOffset);
		}

		internal static int NextOffset = 0;

		internal static int FirstNameOffset = ListNode.NextOffset + StructBase.PTR_SIZE;

		internal static int SecondNameOffset = ListNode.FirstNameOffset + NameRecord.EndOffset;

		internal static int TailOffset = ListNode.SecondNameOffset + NameRecord.EndOffset;

		internal static int TotalSize = ListNode.TailOffset + StructBase.PTR_SIZE;
	}
}
