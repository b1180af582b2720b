namespace HttpOpsl
{
	/// <summary>
	/// A BER INTEGER (tag 2): its contents are the big-endian two's complement bytes.
	/// </summary>
	internal class Asn1Tagged : AsnElement
	{
		public Asn1Tagged()
		{
			this.th = 2;
		}
	}
}
