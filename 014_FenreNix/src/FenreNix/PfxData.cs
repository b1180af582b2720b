namespace FenreNix {
	/// <summary>
	/// The PKCS #12 PFX: version, the authenticated safe as a content info, and the MAC data when
	/// present.
	/// </summary>
	internal sealed class PfxData : AsnElement {
		internal IntegerElement Version = new IntegerElement();
		internal ContentInfoHandler AuthSafe = new ContentInfoHandler();
		internal DecodeHelper MacData = new DecodeHelper();

		public PfxData() {
			Tag = 48;
		}

		public override void EncodeTo(BerCodec codec) {
			BerCodec inner = new BerCodec();
			Version.EncodeTo(inner);
			AuthSafe.EncodeTo(inner);
			if (MacData.IsDefiniteLength()) {
				MacData.EncodeTo(inner);
			}
			inner.SetCounter(Tag);
			codec.WriteChunk(inner.ToEncodedBytes(), inner.GetIsPrimary(), inner.GetWrittenCount(), inner.GetUseIndefinite());
		}

		public override void DecodeFrom(BerCodec codec) {
			BerCodec inner = codec.CloneReader();
			CheckExactTag(inner);
			Version.DecodeFrom(inner);
			AuthSafe.DecodeFrom(inner);
			MacData.SetDefiniteLength(!inner.IsAtEnd());
			if (MacData.IsDefiniteLength()) {
				MacData.DecodeFrom(inner);
			}
			inner.ConsumeEndOfContents();
		}
	}
}
