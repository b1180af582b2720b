namespace QuadeRix
{
	/// <summary>
	/// A SEQUENCE of three fields plus an optional [0] element with tag 160.
	/// </summary>
	internal class BagAttributesSequence : Asn1Element
	{
		internal FieldInfoEncoder header = new FieldInfoEncoder();
		internal FileOpener2 localAttributes = new FileOpener2();
		internal ProviderInfo extraAttributes = new ProviderInfo();
		internal ExtensionSetEncoder defaultValue = new ExtensionSetEncoder();
		public BagAttributesSequence()
		{
			this.Tag = 48;
			// The optional element starts absent, so a new instance writes it only after it is set
			// definite.
			this.defaultValue.SetDefiniteLength(false);
			this.defaultValue.Tag = 160;
		}

		public override void Write(BerCodec2 a)
		{
			BerCodec2 encoder = new BerCodec2();
			this.header.Write(encoder);
			this.localAttributes.Write(encoder);
			this.extraAttributes.Write(encoder);
			if (this.defaultValue.IsDefinite())
			{
				this.defaultValue.SetTag(160);
				this.defaultValue.Write(encoder);
			}
			encoder.SetTagValue(this.Tag);
			a.WriteRawBytes(encoder.BuildEncodedValue(), encoder.GetUseDefiniteLength(), encoder.GetWrittenCount(), encoder.GetUseIndefinite());
		}

		public override void Read(BerCodec2 a)
		{
			BerCodec2 reader = a.CreateChildReader();
			this.CheckClass(reader);
			this.header.Read(reader);
			this.localAttributes.Read(reader);
			this.extraAttributes.Read(reader);
			// Tag 160 is context [0], and only that tag marks the optional element as present.
			if (reader.TryReadUnsignedByte() == 160)
			{
				this.defaultValue.SetDefiniteLength(true);
				this.defaultValue.Read(reader);
			}
			else
			{
				this.defaultValue.SetDefiniteLength(false);
			}
			reader.SkipEndOfContents();
		}
	}
}
