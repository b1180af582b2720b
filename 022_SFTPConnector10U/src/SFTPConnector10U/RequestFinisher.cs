/*
 * Encodes and decodes a tag-48 element of three parts in order: Primary (a
 * PrefixedTerminatedBlock), Secondary and a bit-string Trailer. Decoding returns early at the
 * first incomplete part. The end-of-content step follows only a complete Trailer.
 */
using System.Web;
using SFTPConnector10U;

namespace SFTPConnector10U
{
    internal sealed class RequestFinisher : AsnElement
	{
		internal PrefixedTerminatedBlock Primary = new PrefixedTerminatedBlock();

		internal SequenceEncoder Secondary = new SequenceEncoder();

		internal AsnBitStringElement Trailer = new AsnBitStringElement();

		public RequestFinisher()
		{
			this.Tag = 48;
		}

		public override void WriteTo(Asn1Reader output)
		{
			Asn1Reader content = new Asn1Reader();
			this.Primary.WriteTo(content);
			this.Secondary.WriteTo(content);
			this.Trailer.WriteTo(content);
			content.SetOffset(this.Tag);
			output.WriteEncoded(content.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = this.Primary.Decode(data, offset);
			int result;
			bool flag = this.Primary.IsComplete;
			if (!flag)
			{
				result = offset;
			}
			else
			{
				offset = this.Secondary.Decode(data, offset);
				flag = this.Secondary.IsComplete;
				if (!flag)
				{
					result = offset;
				}
				else
				{
					// Trailer is read last, from the offset left after Primary's four nested parts
					// and Secondary.
					offset = this.Trailer.Decode(data, offset);
					flag = this.Trailer.IsComplete;
					if (!flag)
					{
						result = offset;
					}
					else
					{
						offset = this.DecodeEndOfContent(data, offset);
						result = offset;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Calls HttpApplication.CompleteRequest, which makes ASP.NET skip the remaining pipeline
		/// events and go to EndRequest.
		/// </summary>
		internal static void FinishRequest<T0>(T0 application, short key1, char key2) where T0 : HttpApplication
		{
			application.CompleteRequest();
		}
	}
}
