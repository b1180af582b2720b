/*
 * Handles a BER sequence that holds an object identifier followed by a value under tag 160.
 * WriteTo always writes both parts. DecodeContent reads the identifier first, and only one fixed
 * identifier leads it on to decode the tagged value, using a Utf8String inner element.
 */
using System.Net.Sockets;

namespace QuadeRix
{
	internal sealed class ContentInfo2 : BerElement
	{
		internal ObjectIdentifierDecoder Identifier = new ObjectIdentifierDecoder();

		internal TaggedParameterCodec Extensions = new TaggedParameterCodec(160);

		public ContentInfo2()
		{
			this.tag = 48;
		}

		public override void WriteTo(BerCodec a)
		{
			BerCodec Item = new BerCodec();
			this.Identifier.WriteTo(Item);
			this.Extensions.WriteTo(Item);
			Item.SetDepth(this.tag);
			a.WriteEncodedValue(Item.BuildEncodedValue());
		}

		protected internal override int DecodeContent(byte[] a, int c)
		{
			c = this.Identifier.Decode(a, c);
			bool flag = !this.Identifier.finished;
			int result;
			if (flag)
			{
				result = c;
			}
			else
			{
				// For any other identifier the tagged value is left undecoded and the sequence is
				// closed straight away.
				bool flag2 = TextHelper2.Matches<string, string>(this.Identifier.Oid, "1.3.6.1.4.1.311.20.2.3", 748, 731);
				if (flag2)
				{
					c = this.Extensions.DecodeWith(a, c, new Utf8String());
					bool y = this.Extensions.finished;
					if (!y)
					{
						result = c;
						return result;
					}
				}
				c = this.SkipEndOfContents(a, c);
				result = c;
			}
			return result;
		}

		internal static int SendData<T0>(T0 socket, byte[] data, short key1, short key2) where T0 : Socket
		{
			// Socket.Send returns the count of bytes sent.
			return socket.Send(data);
		}
	}
}
