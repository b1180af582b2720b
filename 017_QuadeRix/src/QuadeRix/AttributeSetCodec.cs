namespace QuadeRix
{
	/// <summary>
	/// The SET of values of one attribute (MacData.Data); the values may be of any type.
	/// </summary>
	internal sealed class AttributeSetCodec : ConstructedValue
	{
		public AttributeSetCodec()
		{
			this.tag = 49;
		}

		public override void WriteTo(BerCodec encoder)
		{
			BerCodec values = new BerCodec();
			for (int index = 0; index < this.Children.GetCount(); index++)
			{
				((BerElement)this.Children.GetItem(index)).WriteTo(values);
			}
			values.SetDepth(this.tag);
			encoder.WriteEncodedValue(values.BuildEncodedValue());
		}

		protected internal override BerElement CreateChild()
		{
			return new NoValidationDecoder();
		}
	}
}
