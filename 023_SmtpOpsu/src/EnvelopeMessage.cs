using System;
namespace SmtpOpsu
{
	
	internal sealed class EnvelopeMessage : AsnElement
	{
		
		internal AuthMessage Header = new AuthMessage();
		
		internal SignatureAlgorithm Body = new SignatureAlgorithm();
		
		internal ValueFrame Footer = new ValueFrame();
		public EnvelopeMessage()
		{
			base.ExpectedTag = 48;
		}
		public override void Encode(Asn1Codec codec)
		{
			Asn1Codec inner = new Asn1Codec();
			Header.Encode(inner);
			Body.Encode(inner);
			Footer.Encode(inner);
			inner.SetIdentifier(base.ExpectedTag);
			codec.WriteEncoded(inner.BuildEncoding());
		}
		protected internal override int Decode(byte[] data, int offset)
		{
			offset = Header.ReadFrom(data, offset);
			int result;
			bool ok = Header.IsComplete;
			if (!ok)
			{
				result = offset;
			}
			else
			{
				offset = Body.ReadFrom(data, offset);
				ok = Body.IsComplete;
				if (!ok)
				{
					result = offset;
				}
				else
				{
					offset = Footer.ReadFrom(data, offset);
					ok = Footer.IsComplete;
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
		
		internal static bool PointersDiffer(IntPtr first, IntPtr second, int seed1, int seed2)
		{
			return first != second;
		}
	}
}
