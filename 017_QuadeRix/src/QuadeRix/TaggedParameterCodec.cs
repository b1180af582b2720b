namespace QuadeRix
{
	/// <summary>
	/// An explicitly tagged element: the tag (160, context [0] constructed, unless given) wraps one
	/// inner element, which the caller picks before decoding with DecodeWith.
	/// </summary>
	internal sealed class TaggedParameterCodec : BerElement
	{
		/// <summary>The inner element.</summary>
		internal BerElement q;

		public TaggedParameterCodec() : this(160)
		{
		}

		public TaggedParameterCodec(int tag)
		{
			this.tag = tag;
		}

		/// <summary>The inner element, as some callers name it.</summary>
		internal BerElement InnerCodec
		{
			get { return this.q; }
			set { this.q = value; }
		}

		internal BerElement Inner
		{
			get { return this.q; }
			set { this.q = value; }
		}

		public override void WriteTo(BerCodec encoder)
		{
			BerCodec inner = new BerCodec();
			this.q.WriteTo(inner);
			inner.SetDepth(this.tag);
			encoder.WriteEncodedValue(inner.BuildEncodedValue());
		}

		/// <summary>Decodes with the given inner element; it returns where decoding stopped.</summary>
		internal int DecodeWith(byte[] buf, int pos, BerElement inner)
		{
			this.q = inner;
			return this.Decode(buf, pos);
		}

		protected internal override int DecodeContent(byte[] buf, int pos)
		{
			if (this.q == null)
			{
				this.q = new NoValidationDecoder();
			}
			pos = this.q.Decode(buf, pos);
			if (!this.q.finished)
			{
				return pos;
			}
			return this.SkipEndOfContents(buf, pos);
		}
	}
}
