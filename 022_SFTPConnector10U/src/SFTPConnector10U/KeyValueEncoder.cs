/*
 * Encodes and decodes a tag-48 element of two raw elements, Identifier then Value. WriteTo puts
 * them in that order into a fresh Asn1Reader, whose result is built with this element's tag.
 * DecodeContent reads them back in the same order and stops at the first incomplete one.
 */
using SFTPConnector10U;

namespace SFTPConnector10U
{
    internal sealed class KeyValueEncoder : AsnElement
	{
		internal AsnRawElement Identifier = new AsnRawElement();

		internal AsnRawElement Value = new AsnRawElement();

		public KeyValueEncoder()
		{
			this.Tag = 48;
		}

		public override void WriteTo(Asn1Reader output)
		{
			Asn1Reader content = new Asn1Reader();
			this.Identifier.WriteTo(content);
			this.Value.WriteTo(content);
			content.SetOffset(this.Tag);
			output.WriteEncoded(content.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = this.Identifier.Decode(data, offset);
			int result;
			bool flag = this.Identifier.IsComplete;
			if (!flag)
			{
				result = offset;
			}
			else
			{
				offset = this.Value.Decode(data, offset);
				flag = this.Value.IsComplete;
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
			return result;
		}

		/// <summary>
		/// Joins parts with string.Concat, so null entries count as empty text.
		/// </summary>
		internal static string JoinStrings(string[] parts, char key1, char key2)
		{
			return string.Concat(parts);
		}
	}
}
