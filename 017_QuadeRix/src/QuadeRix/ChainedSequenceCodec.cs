namespace QuadeRix
{
	/// <summary>
	/// Password-based encryption parameters: SEQUENCE { salt OCTET STRING (HeadCodec), iterations
	/// INTEGER (TailCodec) }.
	/// </summary>
	internal sealed class ChainedSequenceCodec : BerElement
	{
		internal OctetString2 HeadCodec = new OctetString2();
		internal IntegerDecoder TailCodec = new IntegerDecoder();

		public ChainedSequenceCodec()
		{
			this.tag = 48;
		}

		public override void WriteTo(BerCodec encoder)
		{
			BerCodec fields = new BerCodec();
			this.HeadCodec.WriteTo(fields);
			this.TailCodec.WriteTo(fields);
			fields.SetDepth(this.tag);
			encoder.WriteEncodedValue(fields.BuildEncodedValue());
		}

		protected internal override int DecodeContent(byte[] buf, int pos)
		{
			pos = this.HeadCodec.Decode(buf, pos);
			if (!this.HeadCodec.finished)
			{
				return pos;
			}
			pos = this.TailCodec.Decode(buf, pos);
			if (!this.TailCodec.finished)
			{
				return pos;
			}
			return this.SkipEndOfContents(buf, pos);
		}
	}
}
