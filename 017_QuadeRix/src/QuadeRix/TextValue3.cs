/*
 * PrintableString element (tag 19) holding Text. WriteTo encodes Text with
 * EncodingHelper.EncodeDefault, and decoding rebuilds Text from the content bytes.
 */
using System.Runtime.CompilerServices;

namespace QuadeRix
{
	internal sealed class TextValue3 : BerElement
	{
		public TextValue3()
		{
			this.tag = 19;
		}

		public TextValue3(string value)
		{
			this.tag = 19;
			this.Text = value;
		}

		public override void WriteTo(BerCodec encoder)
		{
			encoder.WriteBytesTagged(EncodingHelper.EncodeDefault(this.Text), this.tag);
		}

		protected internal override void OnDecoded()
		{
			this.Text = EncodingHelper.DecodeBytesToText(this.content);
		}

		internal string Text = "";
	}
}
