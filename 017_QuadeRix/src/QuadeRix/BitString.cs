/*
 * BIT STRING element with tag 3, whose content bytes go through the codec's raw bit-string writer.
 */
using System.Runtime.CompilerServices;

namespace QuadeRix
{
	internal sealed class BitString : BerElement
	{
		public BitString()
		{
			this.tag = 3;
		}

		public BitString(byte[] value)
		{
			this.tag = 3;
			this.content = value;
		}

		public override void WriteTo(BerCodec encoder)
		{
			encoder.WriteBitStringRaw(this.content, this.tag);
		}
	}
}
