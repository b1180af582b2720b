/*
 * Encodes one BER sequence (tag 48) of three integers, Prime, Exponent and Coefficient, and
 * decodes them back in the same order. OtherPrimeInfos uses this type for its children.
 */
namespace QuadeRix
{
	internal sealed class OtherPrimeInfo : BerElement
	{
		internal IntegerDecoder Prime = new IntegerDecoder();

		internal IntegerDecoder Exponent = new IntegerDecoder();

		internal IntegerDecoder Coefficient = new IntegerDecoder();

		public OtherPrimeInfo()
		{
			this.tag = 48;
		}

		public override void WriteTo(BerCodec a)
		{
			BerCodec Item = new BerCodec();
			this.Prime.WriteTo(Item);
			this.Exponent.WriteTo(Item);
			this.Coefficient.WriteTo(Item);
			Item.SetDepth(this.tag);
			a.WriteEncodedValue(Item.BuildEncodedValue());
		}

		protected internal override int DecodeContent(byte[] a, int c)
		{
			// Each integer is read from where the previous one ended. The first unfinished one
			// returns the current offset without closing the sequence.
			c = this.Prime.Decode(a, c);
			bool flag = !this.Prime.finished;
			int result;
			if (flag)
			{
				result = c;
			}
			else
			{
				c = this.Exponent.Decode(a, c);
				bool flag2 = !this.Exponent.finished;
				if (flag2)
				{
					result = c;
				}
				else
				{
					c = this.Coefficient.Decode(a, c);
					bool flag3 = !this.Coefficient.finished;
					if (flag3)
					{
						result = c;
					}
					else
					{
						c = this.SkipEndOfContents(a, c);
						result = c;
					}
				}
			}
			return result;
		}
	}
}
