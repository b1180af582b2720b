namespace QuadeRix
{
	/// <summary>
	/// Encrypted content: a sequence of the content type, the encryption algorithm and the
	/// encrypted bytes under the context tag [0], which may be absent.
	/// </summary>
	internal partial class PrivateKeyCodec : BerElement
	{
		internal ObjectIdentifierDecoder R = new ObjectIdentifierDecoder();
		internal SignatureCodec G = new SignatureCodec();
		internal OctetString2 d = new OctetString2();

		public PrivateKeyCodec()
		{
			this.tag = 48;
			this.d.tag = 128;
		}

		public override void WriteTo(BerCodec encoder)
		{
			BerCodec fields = new BerCodec();
			this.R.WriteTo(fields);
			this.G.WriteTo(fields);
			if (this.d.IsLengthKnown())
			{
				this.d.WriteTo(fields);
			}
			fields.SetDepth(this.tag);
			encoder.WriteEncodedValue(fields.BuildEncodedValue());
		}

		protected internal override int DecodeContent(byte[] buf, int pos)
		{
			if (!this.R.finished)
			{
				pos = this.R.Decode(buf, pos);
				if (!this.R.finished)
				{
					return pos;
				}
			}
			if (!this.G.finished)
			{
				pos = this.G.Decode(buf, pos);
				if (!this.G.finished)
				{
					return pos;
				}
				bool absent;
				if (this.indefinite)
				{
					if (pos + 1 >= buf.Length)
					{
						return pos;
					}
					absent = this.ReadByte(buf, pos) == 0 && this.ReadByte(buf, pos + 1) == 0;
				}
				else
				{
					absent = this.R.length + this.R.contentLength + this.G.length + this.G.contentLength >= this.contentLength;
				}
				if (absent)
				{
					this.d.SetLengthKnown(false);
				}
			}
			if (this.d.IsLengthKnown())
			{
				pos = this.d.Decode(buf, pos);
				if (!this.d.finished)
				{
					return pos;
				}
			}
			return this.SkipEndOfContents(buf, pos);
		}
	}
}
