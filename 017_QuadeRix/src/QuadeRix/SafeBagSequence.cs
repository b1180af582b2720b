namespace QuadeRix
{
	/// <summary>
	/// A SEQUENCE made of a header, a bag value and an optional trailing sequence.
	/// </summary>
	internal sealed class SafeBagSequence : Asn1Element
	{
		internal FieldInfoEncoder header = new FieldInfoEncoder();
		internal ContentInfo3 bagValue = new ContentInfo3();
		internal EnvelopedSequence attributes = new EnvelopedSequence();
		public SafeBagSequence()
		{
			this.Tag = 48;
		}

		public override void Write(BerCodec2 a)
		{
			BerCodec2 encoder = new BerCodec2();
			this.header.Write(encoder);
			this.bagValue.Write(encoder);
			// The optional part is emitted only when it was present on read or marked definite.
			if (this.attributes.IsDefinite())
			{
				this.attributes.Write(encoder);
			}
			encoder.SetTagValue(this.Tag);
			a.WriteRawBytes(encoder.BuildEncodedValue(), encoder.GetUseDefiniteLength(), encoder.GetWrittenCount(), encoder.GetUseIndefinite());
		}

		public override void Read(BerCodec2 a)
		{
			BerCodec2 reader = a.CreateChildReader();
			this.CheckClass(reader);
			this.header.Read(reader);
			this.bagValue.Read(reader);
			// The next tag is peeked. Only a SEQUENCE tag of 48 means the optional part is
			// present.
			if (reader.TryReadUnsignedByte() == 48)
			{
				this.attributes.SetDefiniteLength(true);
				this.attributes.Read(reader);
			}
			else
			{
				this.attributes.SetDefiniteLength(false);
			}
			reader.SkipEndOfContents();
		}
	}
}
