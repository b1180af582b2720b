namespace QuadeRix
{
	/// <summary>
	/// A SEQUENCE of a version, an octet string and an optional INTEGER.
	/// </summary>
	internal sealed class EnvelopedSequence : Asn1Element
	{
		internal PolicyInformation version = new PolicyInformation();
		internal Asn1OctetString recipients = new Asn1OctetString();
		internal Asn1Integer optionalData = new Asn1Integer();
		public EnvelopedSequence()
		{
			this.Tag = 48;
		}

		public override void Write(BerCodec2 a)
		{
			BerCodec2 encoder = new BerCodec2();
			this.version.Write(encoder);
			this.recipients.Write(encoder);
			if (this.optionalData.IsDefinite())
			{
				this.optionalData.Write(encoder);
			}
			encoder.SetTagValue(this.Tag);
			a.WriteRawBytes(encoder.BuildEncodedValue(), encoder.GetUseDefiniteLength(), encoder.GetWrittenCount(), encoder.GetUseIndefinite());
		}

		public override void Read(BerCodec2 a)
		{
			BerCodec2 reader = a.CreateChildReader();
			this.CheckClass(reader);
			this.version.Read(reader);
			this.recipients.Read(reader);
			// Tag 2 is INTEGER, so any other tag leaves the optional value absent.
			if (reader.TryReadUnsignedByte() == 2)
			{
				this.optionalData.SetDefiniteLength(true);
				this.optionalData.Read(reader);
			}
			else
			{
				this.optionalData.SetDefiniteLength(false);
			}
			reader.SkipEndOfContents();
		}
	}
}
