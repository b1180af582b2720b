namespace FenreNix {
	/// <summary>
	/// The PKCS #12 MacData: the digest of the authenticated safe, the MAC salt and the iteration
	/// count, which is left out when it is marked absent (the default of 1).
	/// </summary>
	internal sealed class DecodeHelper : AsnElement {
		internal MacDigest DigestInfo = new MacDigest();
		internal DigestPacket MacSalt = new DigestPacket();
		internal IntegerElement Iterations = new IntegerElement();

		public DecodeHelper() {
			Tag = 48;
			Iterations.Value = 1;
		}

		public override void EncodeTo(BerCodec codec) {
			BerCodec inner = new BerCodec();
			DigestInfo.EncodeTo(inner);
			MacSalt.EncodeTo(inner);
			if (Iterations.IsDefiniteLength()) {
				Iterations.EncodeTo(inner);
			}
			inner.SetCounter(Tag);
			codec.WriteChunk(inner.ToEncodedBytes(), inner.GetIsPrimary(), inner.GetWrittenCount(), inner.GetUseIndefinite());
		}

		public override void DecodeFrom(BerCodec codec) {
			BerCodec inner = codec.CloneReader();
			CheckExactTag(inner);
			DigestInfo.DecodeFrom(inner);
			MacSalt.DecodeFrom(inner);
			Iterations.SetDefiniteLength(!inner.IsAtEnd());
			if (Iterations.IsDefiniteLength()) {
				Iterations.DecodeFrom(inner);
			}
			inner.ConsumeEndOfContents();
		}

		/// <summary>
		/// A DigestInfo: the digest algorithm and the digest.
		/// </summary>
		internal sealed class MacDigest : AsnElement {
			internal OptionalPartCodec Algorithm = new OptionalPartCodec();
			internal DigestPacket Digest = new DigestPacket();

			public MacDigest() {
				Tag = 48;
			}

			public override void EncodeTo(BerCodec codec) {
				BerCodec inner = new BerCodec();
				Algorithm.EncodeTo(inner);
				Digest.EncodeTo(inner);
				inner.SetCounter(Tag);
				codec.WriteChunk(inner.ToEncodedBytes(), inner.GetIsPrimary(), inner.GetWrittenCount(), inner.GetUseIndefinite());
			}

			public override void DecodeFrom(BerCodec codec) {
				BerCodec inner = codec.CloneReader();
				CheckExactTag(inner);
				Algorithm.DecodeFrom(inner);
				Digest.DecodeFrom(inner);
				inner.ConsumeEndOfContents();
			}
		}
	}
}
