/*
 * Holds a native buffer of StoreSize bytes that IpHelperNative.GetPerAdapterInfo fills for one
 * index, and exposes the ListNode stored inline at FirstNodeOffset as a view into that same
 * buffer.
 */
using System.Runtime.CompilerServices;
using nsoftware.Sys.Internal.Public;

namespace FormulaEngine
{
	internal sealed class CertStoreHandle : NativeStruct
	{
		protected override int Size
		{
			get
			{
				return CertStoreHandle.StoreSize;
			}
		}

		/// <summary>
		/// The base constructor has already allocated StoreSize bytes. When the call returns 111,
		/// num holds the size it reported, so the buffer is grown to that size and the call is made
		/// once more. Any other nonzero result throws CSystemException.
		/// </summary>
		internal CertStoreHandle(int index)
		{
			int num = CertStoreHandle.StoreSize;
			int num2 = IpHelperNative.GetPerAdapterInfo(index, base.Handle, ref num);
			if (num2 == 111)
			{
				base.ReAlloc(num);
				num2 = IpHelperNative.GetPerAdapterInfo(index, base.Handle, ref num);
			}
			if (num2 != 0)
			{
				throw new CSystemException(num2);
			}
		}

		[SpecialName]
		internal ListNode GetFirstNode()
		{
			return base.ReadListNodeAt(CertStoreHandle.FirstNodeOffset);
		}

		/// <summary>
		/// Static initializers run in textual order and each offset builds on the one above it.
		/// With 8-byte pointers, FirstNodeOffset is 16 and StoreSize is 16 + 48 = 64.
		/// </summary>
		internal static int HeaderOffset = 0;

		internal static int FlagsOffset = CertStoreHandle.HeaderOffset + 4;

		internal static int ProviderOffset = CertStoreHandle.FlagsOffset + 4;

		internal static int FirstNodeOffset = CertStoreHandle.ProviderOffset + StructBase.PTR_SIZE;

		internal static int StoreSize = CertStoreHandle.FirstNodeOffset + ListNode.TotalSize;
	}
}
