/*
 * Holds a SET (tag 49) of OrdinalComparer attributes. Encoding writes the list items in order and
 * throws error 222 at the first item of any other type. Decoding replaces the whole list, then
 * reads attributes until the reader reports its end, with tag checking turned off for each
 * attribute.
 */
using System;
using System.Collections;
using System.Net;

namespace FenreNix {
	internal sealed class Pkcs12AttributeSet : AsnElement {
		internal TrackedArrayList Attributes = new TrackedArrayList();

		public Pkcs12AttributeSet() {
			Tag = 49;
		}

		public void AddAttribute(OrdinalComparer attribute) {
			CollectionHelper.K<ArrayList, object>(Attributes, attribute, 238, 157);
		}

		public override void EncodeTo(BerCodec codec) {
			BerCodec inner = new BerCodec();
			for (int i = 0; i < Attributes.CountItems(); i++) {
				if (!(Attributes.ValueAt(i) is OrdinalComparer)) {
					throw new CodecException(222, "Type validation error in PKCS12AttrSet.");
				}

				((OrdinalComparer)Attributes.ValueAt(i)).EncodeTo(inner);
			}

			inner.SetCounter(Tag);
			codec.WriteChunk(inner.ToEncodedBytes(), inner.GetIsPrimary(), inner.GetWrittenCount(), inner.GetUseIndefinite());
		}

		public override void DecodeFrom(BerCodec codec) {
			BerCodec inner = codec.CloneReader();
			CheckExactTag(inner);
			Attributes = new TrackedArrayList();
			while (!inner.IsAtEnd()) {
				OrdinalComparer attribute = new OrdinalComparer();
				attribute.SetValidateTag(false);
				attribute.DecodeFrom(inner);
				CollectionHelper.K<ArrayList, object>(Attributes, attribute, 699, 712);
			}

			inner.ConsumeEndOfContents();
		}

		internal static bool ContainsText<T0, T1>(T1 strA, T0 strB, char chA, char chB) where T0 : class where T1 : class {
			bool result = false;
			// Picks the test by how far chA XOR chB lies above 113: 113 gives substring search,
			// 114 equality (for example chA ^ chB = 114 compares with ==), 115 inequality, and any
			// other value false. Note that strA has the second type parameter, T1.
			switch ((chA ^ chB) - 113) {
				case 0:
					result = ((string)(object)strA).Contains((string)(object)strB);
					break;
				case 1:
					result = (string)(object)strA == (string)(object)strB;
					break;
				case 2:
					result = (string)(object)strA != (string)(object)strB;
					break;
			}

			return result;
		}

		internal static void InsertAt<T0, T1>(T0 arrayList, int index, T1 value, int keyA, char keyB) where T0 : ArrayList {
			if ((keyA ^ keyB) == 3) {
				// This replaces the element at index rather than inserting one. The ArrayList
				// indexer throws ArgumentOutOfRangeException for an index outside the current
				// count.
				arrayList[index] = value;
			}
		}

		internal static bool HandlesDiffer(IntPtr intptrA, IntPtr intptrB, short shA, char chA) {
			bool result = true;
			if ((shA ^ chA) == 10) {
				result = intptrA != intptrB;
			}

			return result;
		}

		internal static long GetAddressValue<T0>(T0 iPAddress, short shA, int intA) where T0 : IPAddress {
			long result = 11L;
			if ((shA ^ intA) == 49) {
				result = iPAddress.Address;
			}

			return result;
		}
	}
}
