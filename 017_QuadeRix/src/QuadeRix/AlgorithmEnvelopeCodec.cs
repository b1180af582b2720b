namespace QuadeRix
{
	/// <summary>
	/// One attribute of a distinguished name: SEQUENCE { type OID, value of any string type }.
	/// </summary>
	internal sealed class AlgorithmEnvelopeCodec : BerElement
	{
		internal ObjectIdentifierDecoder IdentifierCodec = new ObjectIdentifierDecoder();
		internal NoValidationDecoder ContentCodec = new NoValidationDecoder();

		public AlgorithmEnvelopeCodec()
		{
			this.tag = 48;
		}

		public override void WriteTo(BerCodec encoder)
		{
			BerCodec fields = new BerCodec();
			this.IdentifierCodec.WriteTo(fields);
			this.ContentCodec.WriteTo(fields);
			fields.SetDepth(this.tag);
			encoder.WriteEncodedValue(fields.BuildEncodedValue());
		}

		protected internal override int DecodeContent(byte[] buf, int pos)
		{
			pos = this.IdentifierCodec.Decode(buf, pos);
			if (!this.IdentifierCodec.finished)
			{
				return pos;
			}
			pos = this.ContentCodec.Decode(buf, pos);
			if (!this.ContentCodec.finished)
			{
				return pos;
			}
			return this.SkipEndOfContents(buf, pos);
		}
	}
}
