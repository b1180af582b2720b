using System;

namespace AS2Connector34y
{
	internal sealed class RelativeDistinguishedNameEncoder : ComposedSegment
	{
		public RelativeDistinguishedNameEncoder()
		{
			base.u = 0x31;
		}

		public override void WriteSegment(DerCodec enc)
		{
			var memoryStream = new DerCodec();
			int index = 0;
			while (index < items.Q())
			{
				if (!(items.D(index) is TrailerCodec))
				{
					throw new ConnectorException2(222, "Type validation error in RDNSequence.");
				}
				((TrailerCodec)items.D(index)).Encode(memoryStream as DerCodec);
				index++;
			}
			memoryStream.SetMarker(u);
			enc.WriteEncoded((memoryStream as DerCodec).EncodeResult());
		}

		protected internal override Asn1Node CreateSegment()
		{
			object obj = new TrailerCodec();
			return obj as Asn1Node;
		}
	}
}
