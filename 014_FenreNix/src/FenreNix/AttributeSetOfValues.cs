namespace FenreNix
{
	/// <summary>
	/// The values of a PKCS #12 bag attribute: a SET OF elements of any type, kept in Items.
	/// </summary>
	internal sealed class AttributeSetOfValues : AsnElement
	{
		internal TrackedArrayList Items = new TrackedArrayList();

		public AttributeSetOfValues() {
			this.Tag = 49;
		}

		public void Add(AsnElement value) {
			CollectionHelper.Add<System.Collections.ArrayList, object>(this.Items, value, 0, 0);
		}

		public override void EncodeTo(BerCodec b) {
			BerCodec inner = new BerCodec();
			for (int i = 0; i < this.Items.CountItems(); ++i) {
				((AsnElement) this.Items.ValueAt(i)).EncodeTo(inner);
			}
			inner.SetCounter(this.Tag);
			b.WriteChunk(inner.ToEncodedBytes(), inner.GetIsPrimary(), inner.GetWrittenCount(), inner.GetUseIndefinite());
		}

		public override void DecodeFrom(BerCodec b) {
			BerCodec inner = (BerCodec) b.CloneReader();
			this.CheckExactTag(inner);
			this.Items = new TrackedArrayList();
			while (!inner.IsAtEnd()) {
				UncheckedTagDecoder value = new UncheckedTagDecoder();
				value.DecodeFrom(inner);
				CollectionHelper.Add<System.Collections.ArrayList, object>(this.Items, value, 0, 0);
			}
			inner.ConsumeEndOfContents();
		}

		internal static void AddAll<T0, T1>(T1 list, T0 values, int key1, int key2) where T0 : System.Collections.ICollection where T1 : System.Collections.ArrayList {
			list.AddRange(values);
		}
	}
}
