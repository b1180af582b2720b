namespace HttpOpsl
{
	/// <summary>
	/// A BER value of any type: its tag is not checked on decode, and the tag decoded becomes its
	/// own.
	/// </summary>
	internal class Asn1Container : AsnElement
	{
		public Asn1Container()
		{
			this.CheckTagOnDecode = false;
		}

		public override int x(byte[] data, int offset)
		{
			offset = base.x(data, offset);
			if (this.a)
			{
				this.d();
			}
			return offset;
		}
	}
}
