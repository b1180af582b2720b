namespace QuadeRix
{
	/// <summary>
	/// One relative distinguished name: a SET of AlgorithmEnvelopeCodec attributes.
	/// </summary>
	internal sealed class RdnSequenceCodec : ConstructedValue
	{
		public RdnSequenceCodec()
		{
			this.tag = 49;
		}

		/// <summary>The attributes, as some callers name them.</summary>
		internal ElementList k
		{
			get { return this.Children; }
		}

		public override void WriteTo(BerCodec encoder)
		{
			BerCodec attributes = new BerCodec();
			for (int index = 0; index < this.Children.GetCount(); index++)
			{
				((BerElement)this.Children.GetItem(index)).WriteTo(attributes);
			}
			attributes.SetDepth(this.tag);
			encoder.WriteEncodedValue(attributes.BuildEncodedValue());
		}

		protected internal override BerElement CreateChild()
		{
			return new AlgorithmEnvelopeCodec();
		}
	}

	/// <summary>
	/// A distinguished name: a SEQUENCE of RdnSequenceCodec, as ParseKeyValueList builds it.
	/// </summary>
	internal sealed class RdnSetCodec : ConstructedValue
	{
		/// <summary>The relative distinguished names, as some callers name them.</summary>
		internal ElementList k
		{
			get { return this.Children; }
		}

		public RdnSetCodec()
		{
			this.tag = 48;
		}

		public override void WriteTo(BerCodec encoder)
		{
			BerCodec names = new BerCodec();
			for (int index = 0; index < this.Children.GetCount(); index++)
			{
				((BerElement)this.Children.GetItem(index)).WriteTo(names);
			}
			names.SetDepth(this.tag);
			encoder.WriteEncodedValue(names.BuildEncodedValue());
		}

		protected internal override BerElement CreateChild()
		{
			return new RdnSequenceCodec();
		}
	}
}
