namespace SmtpOpsu
{
	internal sealed class TripleMessage : AsnElement
	{
		
		internal BuilderCharReader FirstItem = new BuilderCharReader();
		
		internal BuilderCharReader SecondItem = new BuilderCharReader();
		
		internal BuilderCharReader ThirdItem = new BuilderCharReader();
		public TripleMessage()
		{
			ExpectedTag = 48;
		}
		public override void Encode(Asn1Codec codec)
		{
			Asn1Codec inner = new Asn1Codec();
			FirstItem.Encode(inner);
			SecondItem.Encode(inner);
			ThirdItem.Encode(inner);
			inner.SetIdentifier(ExpectedTag);
			codec.WriteEncoded(inner.BuildEncoding());
		}
		protected internal override int Decode(byte[] data, int offset)
		{
			offset = FirstItem.ReadFrom(data, offset);
			int result;
			bool ok = FirstItem.IsComplete;
			if (!ok)
			{
				result = offset;
			}
			else
			{
				offset = SecondItem.ReadFrom(data, offset);
				ok = SecondItem.IsComplete;
				if (!ok)
				{
					result = offset;
				}
				else
				{
					offset = ThirdItem.ReadFrom(data, offset);
					ok = ThirdItem.IsComplete;
					if (!ok)
					{
						result = offset;
					}
					else
					{
						offset = this.SkipEndOfContent(data, offset);
						result = offset;
					}
				}
			}
			return result;
		}
	}
}
