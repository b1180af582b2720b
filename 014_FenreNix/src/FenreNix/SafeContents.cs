/*
 * Holds a SEQUENCE (tag 48) of ContentInfo bags. Encoding writes the items in list order and
 * throws error 222 at the first item of any other type. Decoding discards the current list, then
 * builds one ContentInfo per element until the reader is at its end, skipping each one's tag
 * check. A ContentInfo with an unknown OID ends the loop by throwing its exception.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace FenreNix {
	internal sealed class SafeContents : AsnElement {
		internal TrackedArrayList Items = new TrackedArrayList();

		public SafeContents() {
			Tag = 48;
		}

		public void AddItem(ContentInfo contentInfo) {
			CollectionHelper.K<ArrayList, object>(Items, contentInfo, 461, 446);
		}

		public override void EncodeTo(BerCodec codec) {
			BerCodec inner = new BerCodec();
			for (int i = 0; i < Items.CountItems(); i++) {
				if (!(Items.ValueAt(i) is ContentInfo)) {
					throw new CodecException(222, "Type validation error in SafeContents.");
				}
				((ContentInfo)Items.ValueAt(i)).EncodeTo(inner);
			}

			inner.SetCounter(Tag);
			codec.WriteChunk(inner.ToEncodedBytes(), inner.GetIsPrimary(), inner.GetWrittenCount(), inner.GetUseIndefinite());
		}

		public override void DecodeFrom(BerCodec codec) {
			BerCodec inner = codec.CloneReader();
			CheckExactTag(inner);
			Items = new TrackedArrayList();
			while (!inner.IsAtEnd()) {
				ContentInfo contentInfo = new ContentInfo();
				contentInfo.SetValidateTag(false);
				contentInfo.DecodeFrom(inner);
				CollectionHelper.K<ArrayList, object>(Items, contentInfo, 904, 1019);
			}

			inner.ConsumeEndOfContents();
		}

		internal static IntPtr AllocateBuffer(int size, short keyA, short keyB) {
			IntPtr result = IntPtr.Zero;
			if ((keyA ^ keyB) == 98) {
				// AllocHGlobal memory is unmanaged, so the caller owns the pointer and must
				// release it with Marshal.FreeHGlobal. If the gate fails, IntPtr.Zero is returned
				// and nothing is allocated.
				result = Marshal.AllocHGlobal(size);
			}

			return result;
		}

		internal static string TrimText<T0>(T0 text, char[] trimChars, short keyA, int keyB) where T0 : class {
			string result = null;
			if ((keyA ^ keyB) == 74) {
				result = ((string)(object)text).Trim(trimChars);
			}

			return result;
		}
	}
}
