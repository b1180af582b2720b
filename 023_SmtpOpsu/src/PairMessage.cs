using System;
namespace SmtpOpsu
{
	
	internal sealed class PairMessage : AsnElement
	{
		
		internal BuilderCharReader LeftItem = new BuilderCharReader();
		
		internal BuilderCharReader RightItem = new BuilderCharReader();
		public PairMessage()
		{
			ExpectedTag = 48;
		}
		public override void Encode(Asn1Codec codec)
		{
			Asn1Codec inner = new Asn1Codec();
			LeftItem.Encode(inner);
			RightItem.Encode(inner);
			inner.SetIdentifier(ExpectedTag);
			codec.WriteEncoded(inner.BuildEncoding());
		}
		protected internal override int Decode(byte[] data, int offset)
		{
			offset = LeftItem.ReadFrom(data, offset);
			int result;
			bool ok = LeftItem.IsComplete;
			if (!ok)
			{
				result = offset;
			}
			else
			{
				offset = RightItem.ReadFrom(data, offset);
				ok = RightItem.IsComplete;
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
			return result;
		}
		internal sealed class IndexState
		{
			
			internal int Index;
			
			internal ICertificateStore Owner;
			
			internal bool IsEnd;
			internal IndexState()
			{
			}
		}
	}
}
