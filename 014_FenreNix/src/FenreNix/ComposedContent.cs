/*
 * Encodes and decodes a SEQUENCE (tag 48) of three fixed members followed by an optional member
 * under context tag [0] (160). The Optional member's definite-length flag doubles as its presence
 * marker. The constructor clears it, so a new object leaves the member out. Decoding sets the flag
 * from whether the next byte is 160, and encoding writes the member only while the flag is set.
 */
using System;

namespace FenreNix {
	internal class ComposedContent : AsnElement {
		internal sealed class NameHolder {
			internal string Name;

			internal NameHolder() {
			}
		}

		internal ThreadSignaling Version = new ThreadSignaling();
		internal LookupTables Validity = new LookupTables();
		internal SequenceBase Algorithm = new SequenceBase();
		internal SetOfAttributeValues Optional = new SetOfAttributeValues();

		public ComposedContent() {
			Tag = 48;
			Optional.SetDefiniteLength(false);
			Optional.Tag = 160;
		}

		public override void EncodeTo(BerCodec codec) {
			BerCodec inner = new BerCodec();
			Version.EncodeTo(inner);
			Validity.EncodeTo(inner);
			Algorithm.EncodeTo(inner);
			if (Optional.IsDefiniteLength()) {
				Optional.SetTag(160);
				Optional.EncodeTo(inner);
			}

			inner.SetCounter(Tag);
			codec.WriteChunk(inner.ToEncodedBytes(), inner.GetIsPrimary(), inner.GetWrittenCount(), inner.GetUseIndefinite());
		}

		public override void DecodeFrom(BerCodec codec) {
			BerCodec inner = codec.CloneReader();
			CheckExactTag(inner);
			Version.DecodeFrom(inner);
			Validity.DecodeFrom(inner);
			Algorithm.DecodeFrom(inner);
			if (inner.TryReadByte() == 160) {
				Optional.SetDefiniteLength(true);
				Optional.DecodeFrom(inner);
			} else {
				Optional.SetDefiniteLength(false);
			}

			inner.ConsumeEndOfContents();
		}

		/// <summary>
		/// Returns the current AppDomain only when chA XOR intA equals 107 (for example 100 ^ 15);
		/// any other pair gives null.
		/// </summary>
		internal static AppDomain GetCurrentDomain(char chA, int intA) {
			AppDomain result = null;
			if ((chA ^ intA) == 107) {
				result = AppDomain.CurrentDomain;
			}

			return result;
		}
	}
}
