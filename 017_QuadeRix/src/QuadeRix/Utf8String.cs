/*
 * UTF8String element (tag 12) whose content bytes are written unchanged.
 */
using System.Runtime.CompilerServices;

namespace QuadeRix
{
	internal sealed class Utf8String : BerElement
	{
		public Utf8String()
		{
			this.tag = 12;
		}

		public Utf8String(byte[] value)
		{
			this.tag = 12;
			this.content = value;
		}

		public override void WriteTo(BerCodec encoder)
		{
			encoder.WriteBytesTagged(this.content, this.tag);
		}
	}
}
