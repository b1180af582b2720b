namespace SmtpOpsu
{
	/// <summary>
	/// PKCS#12 password-based encryption parameters: the salt octets and the iteration count.
	/// </summary>
	internal sealed class PairEncoder : AsnElement
	{
		internal KeyFrame Prefix = new KeyFrame();
		internal IntegerField Trailer = new IntegerField();

		public PairEncoder()
		{
			ExpectedTag = 48;
		}

		public override void Encode(Asn1Codec writer)
		{
			Asn1Codec inner = new Asn1Codec();
			Prefix.Encode(inner);
			Trailer.Encode(inner);
			inner.SetIdentifier(ExpectedTag);
			writer.WriteEncoded(inner.BuildEncoding());
		}

		protected internal override int Decode(byte[] data, int offset)
		{
			offset = Prefix.ReadFrom(data, offset);
			if (!Prefix.IsComplete)
			{
				return offset;
			}
			offset = Trailer.ReadFrom(data, offset);
			if (!Trailer.IsComplete)
			{
				return offset;
			}
			return SkipEndOfContent(data, offset);
		}
	}
}
