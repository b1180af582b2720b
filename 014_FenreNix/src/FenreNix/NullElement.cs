/*
 * ASN.1 NULL element: tag 5 with zero-length contents on encode, while decoding reads the null and
 * checks the tag.
 */
using FenreNix;


namespace FenreNix
{
	sealed class NullElement : AsnElement
	{
		public NullElement() : base()
		{
			this.Tag = 5;
		}

		public override void EncodeTo(BerCodec codec)
		{
			codec.WriteTagWithZeroLength(this.Tag);
		}

		public override void DecodeFrom(BerCodec codec)
		{
			codec.ReadNull();
			this.CheckTagIgnoringConstructed(codec);
		}
	}
}
