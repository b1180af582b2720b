namespace QuadeRix
{
	/// <summary>
	/// A SEQUENCE of two fields read in order. Subclasses add no fields.
	/// </summary>
	internal class AttributeBase : Asn1Element
	{
		internal SequenceEncoder first = new SequenceEncoder();
		internal AttributeSetEncoder second = new AttributeSetEncoder();
		public AttributeBase()
		{
			this.Tag = 48;
		}

		public override void Write(BerCodec2 a)
		{
			BerCodec2 encoder = new BerCodec2();
			this.first.Write(encoder);
			this.second.Write(encoder);
			// Write sets the outer tag through BeginSequence instead of SetTagValue.
			encoder.BeginSequence();
			a.WriteRawBytes(encoder.BuildEncodedValue(), encoder.GetUseDefiniteLength(), encoder.GetWrittenCount(), encoder.GetUseIndefinite());
		}

		public override void Read(BerCodec2 a)
		{
			BerCodec2 reader = a.CreateChildReader();
			this.CheckClass(reader);
			this.first.Read(reader);
			this.second.Read(reader);
			reader.SkipEndOfContents();
		}
	}
}
