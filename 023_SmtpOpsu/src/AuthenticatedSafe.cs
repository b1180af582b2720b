/*
 * Models a SEQUENCE of Version, Data and an optional trailing Mac, encoding and decoding them in
 * that fixed order; Mac is written and read only when its IsAllowEmpty flag is set.
 */
namespace SmtpOpsu
{
	internal sealed class AuthenticatedSafe : AsnElement
	{
		internal VersionNumber Version;

		internal ContentInfoDecoder Data;

		internal MacDataEncoder Mac;

		public AuthenticatedSafe()
		{
			Version = new VersionNumber();
			Data = new ContentInfoDecoder();
			Mac = new MacDataEncoder();
			base.HasTrailer = false;
			ExpectedTag = 48;
		}

		public override void Encode(Asn1Codec writer)
		{
			object codec = new Asn1Codec();
			Version.Encode((Asn1Codec)codec);
			Data.Encode((Asn1Codec)codec);
			bool flag = !Mac.IsAllowEmpty();
			if (!flag)
			{
				Mac.Encode(codec as Asn1Codec);
			}
			((Asn1Codec)codec).SetIdentifier(ExpectedTag);
			writer.WriteEncoded(((Asn1Codec)codec).BuildEncoding());
		}

		protected internal override int Decode(byte[] data, int offset)
		{
			offset = Version.ReadFrom(data, offset);
			int result;
			bool flag = Version.IsComplete;
			if (!flag)
			{
				result = offset;
			}
			else
			{
				offset = Data.ReadFrom(data, offset);
				flag = Data.IsComplete;
				if (!flag)
				{
					result = offset;
				}
				else
				{
					// HasTrailer records that the byte after Data was already peeked, so CheckMac
					// runs at most once per instance; with no bytes left and no earlier peek,
					// decoding stops here without skipping end-of-content.
					flag = base.HasTrailer;
					if (!flag)
					{
						flag = offset < data.Length;
						if (!flag)
						{
							return offset;
						}
						CheckMac(data, offset);
					}
					flag = !Mac.IsAllowEmpty();
					if (!flag)
					{
						offset = Mac.ReadFrom(data, offset);
					}
					offset = this.SkipEndOfContent(data, offset);
					result = offset;
				}
			}
			return result;
		}

		private void CheckMac(byte[] data, int offset)
		{
			// A next byte of 0x30, a SEQUENCE tag, is taken as the start of the Mac element.
			bool flag = !(ReadByte(data, offset) == 48);
			if (!flag)
			{
				Mac.SetAllowEmpty(true);
			}
			base.HasTrailer = true;
		}
	}
}
