using System;

namespace AS2Connector34y
{
	internal sealed class SetOfEncoder : ComposedSegment
	{
		public SetOfEncoder()
		{
			base.u = 0x31;
		}

		public override void WriteSegment(DerCodec enc)
		{
			var memoryStream = new DerCodec();
			int index = 0;
			while (index < items.Q())
			{
				if (!(items.D(index) is CompositeCodec))
				{
					throw new ConnectorException2(222, "Type validation error in SetOfAttributeValues.");
				}
				((CompositeCodec)items.D(index)).Encode((DerCodec)memoryStream);
				index++;
			}
			memoryStream.SetMarker(u);
			enc.WriteEncoded((memoryStream as DerCodec).EncodeResult());
		}

		protected internal override Asn1Node CreateSegment()
		{
			object obj = new CompositeCodec();
			return (Asn1Node)obj;
		}
	}
}
