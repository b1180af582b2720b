/*
 * Holds a SET (tag 0x31) of Pkcs12SafeBag items and encodes them into a local codec, then writes
 * the wrapped SET element to the caller's codec.
 */
namespace SmtpOpsu
{
	internal sealed class AttributeSet : FrameStream
	{
		public AttributeSet()
		{
			ExpectedTag = 49;
		}

		public override void Encode(Asn1Codec writer)
		{
			object codec = new Asn1Codec();
			int index = 0;
			while (index < Frames.GetSize())
			{
				// Any item of another type throws SmtpException 222 before anything reaches
				// writer.
				if (!(Frames.ItemAt(index) is Pkcs12SafeBag))
				{
					throw new SmtpException(222, "Type validation error in PKCS12AttrSet.");
				}
				((Pkcs12SafeBag)Frames.ItemAt(index)).Encode((Asn1Codec)codec);
				index++;
			}
			(codec as Asn1Codec).SetIdentifier(ExpectedTag);
			writer.WriteEncoded((codec as Asn1Codec).BuildEncoding());
		}

		protected internal override AsnElement CreateFrame()
		{
			object frame = new Pkcs12SafeBag();
			return frame as AsnElement;
		}
	}
}
