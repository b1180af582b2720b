/*
 * Encodes and decodes a BER sequence with tag 48 (0x30) made of three BitStringDecoder members,
 * handled in the order First, Second, Third by both WriteTo and DecodeContent. WriteTo builds the
 * members into a fresh BerCodec and passes the finished value to the caller's codec. Two small
 * static helpers and a record type sit alongside.
 */
using System;
using System.Collections;

namespace QuadeRix
{
	internal sealed class AlgorithmSequence : BerElement
	{
		internal BitStringDecoder First = new BitStringDecoder();

		internal BitStringDecoder Second = new BitStringDecoder();

		internal BitStringDecoder Third = new BitStringDecoder();

		public AlgorithmSequence()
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
			// Each member starts at the offset the previous one returned. The first unfinished
			// member ends decoding with the offset reached so far, and later members are left
			// untouched.
			c = this.First.Decode(a, c);
			bool flag = !this.First.finished;
			int result;
			if (flag)
			{
				result = c;
			}
			else
			{
				c = this.Second.Decode(a, c);
				bool flag2 = !this.Second.finished;
				if (flag2)
				{
					result = c;
				}
				else
				{
					c = this.Third.Decode(a, c);
					bool flag3 = !this.Third.finished;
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

		internal static void RemoveItem<T0, T1>(T1 list, T0 value, char key1, char key2) where T1 : ArrayList
		{
			// ArrayList.Remove drops only the first equal element and does nothing if there is
			// none.
			list.Remove(value);
		}

		internal static AppDomain GetAppDomain(int key1, char key2)
		{
			return AppDomain.CurrentDomain;
		}

		internal sealed class NamedEntry
		{
			internal NamedEntry()
			{
			}

			internal int Index;

			internal string Label;

			internal Worksheet Item;
		}
	}
}
