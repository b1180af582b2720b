namespace QuadeRix
{
	/// <summary>
	/// A SEQUENCE of an octet string followed by an INTEGER.
	/// </summary>
	internal sealed class TaggedSequence : Asn1Element
	{
		internal Asn1OctetString header = new Asn1OctetString();
		internal Asn1Integer body = new Asn1Integer();
		public TaggedSequence()
		{
			this.Tag = 48;
		}

		public override void Write(BerCodec2 a)
		{
			BerCodec2 encoder = new BerCodec2();
			this.header.Write(encoder);
			this.body.Write(encoder);
			encoder.SetTagValue(this.Tag);
			a.WriteRawBytes(encoder.BuildEncodedValue(), encoder.GetUseDefiniteLength(), encoder.GetWrittenCount(), encoder.GetUseIndefinite());
		}

		public override void Read(BerCodec2 a)
		{
			BerCodec2 reader = a.CreateChildReader();
			this.CheckClass(reader);
			this.header.Read(reader);
			this.body.Read(reader);
			reader.SkipEndOfContents();
		}

		internal static nsoftware.Sys.Internal.Public.servent GetServiceEntry<T0>(int a, T0 c, int d, short f) where T0 : class
		{
			// The default struct is returned unless d XOR f equals 5.
			if ((d ^ f) - 5 != 0)
			{
				return default(nsoftware.Sys.Internal.Public.servent);
			}
			return zalvodor.ServiceLookup.FindServiceByPort(a, (string)(object)c);
		}
	}
}
