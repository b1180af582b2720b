/*
 * OCTET STRING element (tag 4) whose content bytes are written unchanged; Ia5String reuses it with
 * another tag.
 */
using System.Runtime.CompilerServices;

namespace QuadeRix
{
	internal class OctetString2 : BerElement
	{
		public OctetString2()
		{
			this.tag = 4;
		}

		public OctetString2(byte[] value)
		{
			this.tag = 4;
			this.content = value;
		}

		public override void WriteTo(BerCodec encoder)
		{
			encoder.WriteBytesTagged(this.content, this.tag);
		}
	}
}
