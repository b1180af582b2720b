using System;
namespace SmtpOpsu
{
	
	internal sealed class PrimeInfoList : FrameStream
	{
		public PrimeInfoList()
		{
			ExpectedTag = 48;
		}
		public override void Encode(Asn1Codec codec)
		{
			Asn1Codec inner = new Asn1Codec();
			for (int index = 0; index < Frames.GetSize(); index++)
			{
				if (!(Frames.ItemAt(index) is PrimeInfo))
				{
					throw new SmtpException(222, "Type validation error in OtherPrimeInfos.");
				}
				((PrimeInfo)Frames.ItemAt(index)).Encode(inner);
			}
			inner.SetIdentifier(ExpectedTag);
			codec.WriteEncoded(inner.BuildEncoding());
		}
		
		protected internal override AsnElement CreateFrame()
		{
			return new PrimeInfo();
		}
	}
}
