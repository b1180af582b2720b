using System.Collections;

namespace HttpOpsl
{
	/// <summary>
	/// A BER SEQUENCE OF or SET OF: its items are in x, and decoding makes each item through
	/// CreateChild.
	/// </summary>
	internal abstract class Asn1Collection : AsnElement
	{
		/// <summary>The items.</summary>
		internal ElementList x = new ElementList();

		/// <summary>The item being decoded while the data is still arriving.</summary>
		private AsnElement pending;

		/// <summary>A new, empty item of the collection's type.</summary>
		protected internal abstract AsnElement CreateChild();

		public override void Encode(BerReader output)
		{
			BerReader inner = new BerReader();
			for (int i = 0; i < this.x.G(); i++)
			{
				((AsnElement)this.x.N(i)).Encode(inner);
			}
			inner.SetLength(this.th);
			output.WriteEncodedChunk(inner.EncodeChunk());
		}

		protected internal override int Decode(byte[] data, int offset)
		{
			int end = this.tq ? data.Length : offset + this.D;
			if (!this.tq && end > data.Length)
			{
				return offset;
			}
			while (offset < end)
			{
				if (this.tq && offset + 1 < data.Length && data[offset] == 0 && data[offset + 1] == 0)
				{
					break;
				}
				if (this.pending == null)
				{
					this.pending = this.CreateChild();
				}
				offset = this.pending.x(data, offset);
				if (!this.pending.a)
				{
					return offset;
				}
				this.x.Add(this.pending);
				this.pending = null;
			}
			if (this.tq && offset + 1 >= data.Length)
			{
				return offset;
			}
			this.a = true;
			return this.j(data, offset);
		}

		/// <summary>The items of a collection.</summary>
		internal sealed class ElementList
		{
			private readonly ArrayList items = new ArrayList();

			/// <summary>The count of items.</summary>
			public int G()
			{
				return this.items.Count;
			}

			/// <summary>The item at the index.</summary>
			public object N(int index)
			{
				return this.items[index];
			}

			public void Add(object item)
			{
				this.items.Add(item);
			}
		}
	}
}
