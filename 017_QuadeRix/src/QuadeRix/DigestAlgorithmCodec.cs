namespace QuadeRix
{
	/// <summary>
	/// A PKCS #12 certificate bag: SEQUENCE { certId OBJECT IDENTIFIER (AlgorithmCodec), certValue
	/// [0] EXPLICIT (ParametersCodec) }. An X.509 certificate (certId 1.2.840.113549.1.9.22.1) is
	/// an OCTET STRING, read as an OptionalParameterCodec.
	/// </summary>
	internal sealed class DigestAlgorithmCodec : BerElement
	{
		internal ObjectIdentifierDecoder AlgorithmCodec = new ObjectIdentifierDecoder();
		internal TaggedParameterCodec ParametersCodec = new TaggedParameterCodec(160);

		public DigestAlgorithmCodec()
		{
			this.tag = 48;
		}

		public override void WriteTo(BerCodec encoder)
		{
			BerCodec fields = new BerCodec();
			this.AlgorithmCodec.WriteTo(fields);
			this.ParametersCodec.WriteTo(fields);
			fields.SetDepth(this.tag);
			encoder.WriteEncodedValue(fields.BuildEncodedValue());
		}

		protected internal override int DecodeContent(byte[] buf, int pos)
		{
			pos = this.AlgorithmCodec.Decode(buf, pos);
			if (!this.AlgorithmCodec.finished)
			{
				return pos;
			}
			pos = this.AlgorithmCodec.Oid == "1.2.840.113549.1.9.22.1"
				? this.ParametersCodec.DecodeWith(buf, pos, new OptionalParameterCodec())
				: this.ParametersCodec.Decode(buf, pos);
			if (!this.ParametersCodec.finished)
			{
				return pos;
			}
			return this.SkipEndOfContents(buf, pos);
		}
	}
}
