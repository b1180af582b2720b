/*
 * Element with tag 2 that writes its content bytes as given. Its Encode hides the base method and
 * returns the content wrapped in a BigNumber instead of encoded bytes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;

namespace QuadeRix
{
	internal class BitStringDecoder : BerElement
	{
		public new BigNumber Encode()
		{
			object value = new BigNumber(1, this.content);
			return (BigNumber)value;
		}

		public BitStringDecoder()
		{
			this.tag = 2;
		}

		public override void WriteTo(BerCodec encoder)
		{
			encoder.WriteBytesTagged(this.content, this.tag);
		}
	}
}
