/*
 * ASN.1 INTEGER element with tag 0x2 whose value is kept as an int, with K as another name for
 * Value.
 */
using FenreNix;


namespace FenreNix
{
	class IntegerElement : AsnElement
	{
		internal int Value = 0;
		internal int K { get { return Value; } set { Value = value; } }

		public IntegerElement() : base()
		{
			this.Tag = 0x2;
		}

		public override void EncodeTo(BerCodec codec)
		{
			codec.WriteSignedIntegerWithTag(this.Value, this.Tag);
		}

		public override void DecodeFrom(BerCodec codec)
		{
			Value = codec.ReadInteger();
			this.CheckTagIgnoringConstructed(codec);
		}
	}
}
