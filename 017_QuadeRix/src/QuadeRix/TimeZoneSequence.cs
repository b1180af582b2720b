/*
 * Encodes and decodes a BER sequence (tag 48) of two BitStringDecoder members, Start then End, and
 * also gives access to the current time zone.
 */
using System;

namespace QuadeRix
{
	internal sealed class TimeZoneSequence : BerElement
	{
		internal BitStringDecoder Start = new BitStringDecoder();

		internal BitStringDecoder End = new BitStringDecoder();

		public TimeZoneSequence()
		{
			this.tag = 48;
		}

		public override void WriteTo(BerCodec a)
		{
			BerCodec Item = new BerCodec();
			this.Start.WriteTo(Item);
			this.End.WriteTo(Item);
			Item.SetDepth(this.tag);
			a.WriteEncodedValue(Item.BuildEncodedValue());
		}

		protected internal override int DecodeContent(byte[] a, int c)
		{
			// End is read only after Start finishes. An unfinished member returns the offset
			// reached without closing the sequence.
			c = this.Start.Decode(a, c);
			bool flag = !this.Start.finished;
			int result;
			if (flag)
			{
				result = c;
			}
			else
			{
				c = this.End.Decode(a, c);
				bool flag2 = !this.End.finished;
				if (flag2)
				{
					result = c;
				}
				else
				{
					c = this.SkipEndOfContents(a, c);
					result = c;
				}
			}
			return result;
		}

		internal static TimeZone GetTimeZone(char key1, char key2)
		{
			// TimeZone.CurrentTimeZone is the local time zone of the machine running the code.
			return TimeZone.CurrentTimeZone;
		}
	}
}
