namespace QuadeRix
{
	/// <summary>
	/// A SEQUENCE of a header followed by an octet string body.
	/// </summary>
	internal class TwoFieldSequence : Asn1Element
	{
		internal EmptyExtension header = new EmptyExtension();
		internal Asn1OctetString body = new Asn1OctetString();
		public TwoFieldSequence()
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

		internal static int GetHeight(ref System.Drawing.Size a, int b, int c)
		{
			// When the key check fails, b itself is returned instead of a height.
			if ((b ^ c) - 16 != 0)
			{
				return b;
			}
			return a.Height;
		}

		internal sealed class SequenceState
		{
			internal int index;
			internal ByteBuffer5 owner;
			internal IStreamReceiver parent;
			internal SequenceState()
			{
			}
		}
	}
}
