using System.Collections;

namespace FenreNix {
	/// <summary>
	/// The PKCS #12 AuthenticatedSafe: a sequence of content infos, each plain or encrypted data.
	/// </summary>
	internal sealed class AuthenticatedSafe : AsnElement {
		internal TrackedArrayList Items = new TrackedArrayList();
		// The name its readers use for the list.
		internal TrackedArrayList ContentInfos { get { return Items; } set { Items = value; } }

		public AuthenticatedSafe() {
			Tag = 48;
		}

		public override void EncodeTo(BerCodec codec) {
			BerCodec inner = new BerCodec();
			for (int i = 0; i < Items.CountItems(); i++) {
				if (!(Items.ValueAt(i) is ContentInfoHandler)) {
					throw new CodecException(222, "Type validation error in AuthenticatedSafe.");
				}
				((ContentInfoHandler)Items.ValueAt(i)).EncodeTo(inner);
			}

			inner.SetCounter(Tag);
			codec.WriteChunk(inner.ToEncodedBytes(), inner.GetIsPrimary(), inner.GetWrittenCount(), inner.GetUseIndefinite());
		}

		public override void DecodeFrom(BerCodec codec) {
			BerCodec inner = codec.CloneReader();
			CheckExactTag(inner);
			Items = new TrackedArrayList();
			while (!inner.IsAtEnd()) {
				ContentInfoHandler contentInfo = new ContentInfoHandler();
				contentInfo.DecodeFrom(inner);
				CollectionHelper.K<ArrayList, object>(Items, contentInfo, 904, 1019);
			}

			inner.ConsumeEndOfContents();
		}
	}
}
