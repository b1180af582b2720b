/*
 * Holds a SEQUENCE of ContentInfoDecoder items; Encode writes each into a local codec, then wraps
 * them all in one tag-0x30 element.
 */
namespace SmtpOpsu
{
	internal sealed class ContentInfoSet : FrameStream
	{
		public ContentInfoSet()
		{
			ExpectedTag = 48;
		}

		public override void Encode(Asn1Codec writer)
		{
			object codec = new Asn1Codec();
			int index = 0;
			while (index < Frames.GetSize())
			{
				// A wrong item type throws SmtpException 222, and the writer is untouched because
				// WriteEncoded runs only after the loop.
				if (!(Frames.ItemAt(index) is ContentInfoDecoder))
				{
					throw new SmtpException(222, "Type validation error in ContentInfos.");
				}
				((ContentInfoDecoder)Frames.ItemAt(index)).Encode((Asn1Codec)codec);
				index++;
			}
			(codec as Asn1Codec).SetIdentifier(ExpectedTag);
			writer.WriteEncoded((codec as Asn1Codec).BuildEncoding());
		}

		protected internal override AsnElement CreateFrame()
		{
			object frame = new ContentInfoDecoder();
			return (AsnElement)frame;
		}
	}
}
