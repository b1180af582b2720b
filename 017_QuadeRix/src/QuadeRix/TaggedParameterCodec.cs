namespace QuadeRix
{
	/// <summary>
	/// An explicitly tagged element: the tag (160, context [0] constructed, unless given) wraps one
	/// inner element, which the caller picks before decoding with DecodeWith.
	/// </summary>
	internal sealed class TaggedParameterCodec : BerElement
	{
		/// <summary>The inner element.</summary>
		internal BerElement inner;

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
			get { return this.inner; }
			set { this.inner = value; }
		}

		internal BerElement Inner
		{
			get { return this.inner; }
			set { this.inner = value; }
		}

		public override void WriteTo(BerCodec encoder)
		{
			BerCodec inner = new BerCodec();
			this.inner.WriteTo(inner);
			inner.SetDepth(this.tag);
			encoder.WriteEncodedValue(inner.BuildEncodedValue());
		}

		/// <summary>Decodes with the given inner element; it returns where decoding stopped.</summary>
		internal int DecodeWith(byte[] buf, int pos, BerElement inner)
		{
			this.inner = inner;
			return this.Decode(buf, pos);
		}

		protected internal override int DecodeContent(byte[] buf, int pos)
		{
			if (this.inner == null)
			{
				this.inner = new NoValidationDecoder();
			}
			pos = this.inner.Decode(buf, pos);
			if (!this.inner.finished)
			{
				return pos;
			}
			return this.SkipEndOfContents(buf, pos);
		}
	}
}
