namespace SmtpOpsu
{
	/// <summary>
	/// A PKCS#8 private key info: version, algorithm identifier, the private key octet string and
	/// the optional attributes in context tag 160.
	/// </summary>
	internal sealed partial class SettingsEncoder : AsnElement
	{
		internal IntegerField Identifier = new IntegerField();
		internal SignatureAlgorithm Parameters = new SignatureAlgorithm();
		internal KeyFrame Payload = new KeyFrame();
		internal AsnElement Padding = new AsnElement();

		public SettingsEncoder()
		{
			ExpectedTag = 48;
			Padding.ExpectedTag = 160;
			Padding.SetAllowEmpty(false);
		}

		public override void Encode(Asn1Codec writer)
		{
			Asn1Codec inner = new Asn1Codec();
			Identifier.Encode(inner);
			Parameters.Encode(inner);
			Payload.Encode(inner);
			if (Padding.IsAllowEmpty())
			{
				Padding.Encode(inner);
			}
			inner.SetIdentifier(ExpectedTag);
			writer.WriteEncoded(inner.BuildEncoding());
		}

		protected internal override int Decode(byte[] data, int offset)
		{
			int end = offset + ContentLength;
			offset = Identifier.ReadFrom(data, offset);
			if (!Identifier.IsComplete)
			{
				return offset;
			}
			offset = Parameters.ReadFrom(data, offset);
			if (!Parameters.IsComplete)
			{
				return offset;
			}
			offset = Payload.ReadFrom(data, offset);
			if (!Payload.IsComplete)
			{
				return offset;
			}
			if (IsIndefinite ? offset < data.Length && ReadByte(data, offset) == 160 : offset < end)
			{
				Padding.SetAllowEmpty(true);
				offset = Padding.ReadFrom(data, offset);
				if (!Padding.IsComplete)
				{
					return offset;
				}
			}
			return SkipEndOfContent(data, offset);
		}
	}
}
