/*
 * Encodes a BER sequence (tag 48) of a RecordCodec, a SignatureCodec and a BitString, written and
 * read in that fixed order.
 */
namespace QuadeRix
{
	internal sealed class ExtensionSequence : BerElement
	{
		internal RecordCodec First = new RecordCodec();

		internal SignatureCodec Second = new SignatureCodec();

		internal BitString Third = new BitString();

		public ExtensionSequence()
		{
			this.tag = 48;
		}

		public override void WriteTo(BerCodec a)
		{
			BerCodec Item = new BerCodec();
			this.First.WriteTo(Item);
			this.Second.WriteTo(Item);
			this.Third.WriteTo(Item);
			Item.SetDepth(this.tag);
			a.WriteEncodedValue(Item.BuildEncodedValue());
		}

		protected internal override int DecodeContent(byte[] a, int c)
		{
			// The three members are decoded in turn, each from the offset the previous one
			// returned. If any member is unfinished, the offset reached so far is returned and
			// SkipEndOfContents is not called.
			c = this.First.Decode(a, c);
			bool y = this.First.finished;
			int result;
			if (y)
			{
				c = this.Second.Decode(a, c);
				bool y2 = this.Second.finished;
				if (y2)
				{
					c = this.Third.Decode(a, c);
					bool y3 = this.Third.finished;
					if (y3)
					{
						c = this.SkipEndOfContents(a, c);
						result = c;
					}
					else
					{
						result = c;
					}
				}
				else
				{
					result = c;
				}
			}
			else
			{
				result = c;
			}
			return result;
		}
	}
}
