/*
 * Encodes and decodes a tag-48 element of three raw elements, Tag2, Length and Content2, written
 * and read in that order. Each one is written and decoded through its own WriteTo and Decode.
 */
using SFTPConnector10U;

namespace SFTPConnector10U
{
    internal sealed class TaggedValue : AsnElement
	{
		internal AsnRawElement Tag2 = new AsnRawElement();

		internal AsnRawElement Length = new AsnRawElement();

		internal AsnRawElement Content2 = new AsnRawElement();

		public TaggedValue()
		{
			this.Tag = 48;
		}

		public override void WriteTo(Asn1Reader output)
		{
			Asn1Reader content = new Asn1Reader();
			this.Tag2.WriteTo(content);
			this.Length.WriteTo(content);
			this.Content2.WriteTo(content);
			content.SetOffset(this.Tag);
			output.WriteEncoded(content.BuildEncoded());
		}

		/// <summary>
		/// If Length is incomplete, Content2 is not read and the offset after Length is returned.
		/// The end-of-content step follows only a complete Content2.
		/// </summary>
		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = this.Tag2.Decode(data, offset);
			int result;
			bool flag = this.Tag2.IsComplete;
			if (!flag)
			{
				result = offset;
			}
			else
			{
				offset = this.Length.Decode(data, offset);
				flag = this.Length.IsComplete;
				if (!flag)
				{
					result = offset;
				}
				else
				{
					offset = this.Content2.Decode(data, offset);
					flag = this.Content2.IsComplete;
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
	}
}
