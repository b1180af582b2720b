namespace FenreNix
{
	/// <summary>
	/// An X.500 name: a SEQUENCE OF relative distinguished names, kept in H in their order.
	/// </summary>
	internal sealed class RdnSequenceName : AsnElement
	{
		internal TrackedArrayList RelativeNames = new TrackedArrayList();

		public RdnSequenceName() {
			this.Tag = 48;
		}

		public void Add(RelativeDistinguishedName name) {
			CollectionHelper.Add<System.Collections.ArrayList, object>(this.RelativeNames, name, 0, 0);
		}

		public override void EncodeTo(BerCodec b) {
			BerCodec inner = new BerCodec();
			for (int i = 0; i < this.RelativeNames.CountItems(); ++i) {
				((RelativeDistinguishedName) this.RelativeNames.ValueAt(i)).EncodeTo(inner);
			}
			inner.SetCounter(this.Tag);
			b.WriteChunk(inner.ToEncodedBytes(), inner.GetIsPrimary(), inner.GetWrittenCount(), inner.GetUseIndefinite());
		}

		public override void DecodeFrom(BerCodec b) {
			BerCodec inner = (BerCodec) b.CloneReader();
			this.CheckExactTag(inner);
			this.RelativeNames = new TrackedArrayList();
			while (!inner.IsAtEnd()) {
				RelativeDistinguishedName name = new RelativeDistinguishedName();
				name.DecodeFrom(inner);
				CollectionHelper.Add<System.Collections.ArrayList, object>(this.RelativeNames, name, 0, 0);
			}
			inner.ConsumeEndOfContents();
		}

		internal static System.Type GetExceptionType<T0>(T0 exception, char key1, int key2) where T0 : System.Exception {
			return exception.GetType();
		}
	}

	/// <summary>
	/// One relative distinguished name: a SET OF attribute type and value pairs, kept in Items.
	/// </summary>
	internal sealed class RelativeDistinguishedName : AsnElement
	{
		internal static int EncryptData<T0>(byte[] buffer, int headerSize, int trailerSize, int count, T0 context, char key1, char key2) where T0 : nsoftware.Sys.Internal.Public.SecHandle {
			return nsoftware.Sys.Internal.Public.SSLSockFilter.Encrypt(buffer, headerSize, trailerSize, count, context);
		}

		internal TrackedArrayList Items = new TrackedArrayList();

		public RelativeDistinguishedName() {
			this.Tag = 49;
		}

		public void Add(AttributeTypeAndValue attribute) {
			CollectionHelper.Add<System.Collections.ArrayList, object>(this.Items, attribute, 0, 0);
		}

		public override void EncodeTo(BerCodec b) {
			BerCodec inner = new BerCodec();
			for (int i = 0; i < this.Items.CountItems(); ++i) {
				((AttributeTypeAndValue) this.Items.ValueAt(i)).EncodeTo(inner);
			}
			inner.SetCounter(this.Tag);
			b.WriteChunk(inner.ToEncodedBytes(), inner.GetIsPrimary(), inner.GetWrittenCount(), inner.GetUseIndefinite());
		}

		public override void DecodeFrom(BerCodec b) {
			BerCodec inner = (BerCodec) b.CloneReader();
			this.CheckExactTag(inner);
			this.Items = new TrackedArrayList();
			while (!inner.IsAtEnd()) {
				AttributeTypeAndValue attribute = new AttributeTypeAndValue();
				attribute.DecodeFrom(inner);
				CollectionHelper.Add<System.Collections.ArrayList, object>(this.Items, attribute, 0, 0);
			}
			inner.ConsumeEndOfContents();
		}
	}

	/// <summary>
	/// An attribute of a name: its type (Encoder, an object identifier) and its value
	/// (ValueEncoder, a string of any type).
	/// </summary>
	internal sealed class AttributeTypeAndValue : AsnElement
	{
		internal StringPacket Encoder = new StringPacket();

		internal UncheckedTagDecoder ValueEncoder = new UncheckedTagDecoder();

		public AttributeTypeAndValue() {
			this.Tag = 48;
		}

		public override void EncodeTo(BerCodec b) {
			BerCodec inner = new BerCodec();
			this.Encoder.EncodeTo(inner);
			this.ValueEncoder.EncodeTo(inner);
			inner.SetCounter(this.Tag);
			b.WriteChunk(inner.ToEncodedBytes(), inner.GetIsPrimary(), inner.GetWrittenCount(), inner.GetUseIndefinite());
		}

		public override void DecodeFrom(BerCodec b) {
			BerCodec inner = (BerCodec) b.CloneReader();
			this.CheckExactTag(inner);
			this.Encoder.DecodeFrom(inner);
			this.ValueEncoder.DecodeFrom(inner);
			inner.ConsumeEndOfContents();
		}
	}
}
