using System;

namespace AS2Connector34y
{
	internal sealed class RdnSequenceEncoder : ComposedSegment
	{
		internal static byte[] ScratchBuffer;

		public RdnSequenceEncoder()
		{
			base.u = 0x30;
		}

		public override void WriteSegment(DerCodec enc)
		{
			var memoryStream = new DerCodec();
			int index = 0;
			while (index < items.Q())
			{
				if (!(items.D(index) is RelativeDistinguishedNameEncoder))
				{
					throw new ConnectorException2(222, "Type validation error in RDNSequence.");
				}
				((RelativeDistinguishedNameEncoder)items.D(index)).WriteSegment(memoryStream as DerCodec);
				index++;
			}
			(memoryStream as DerCodec).SetMarker(u);
			enc.WriteEncoded((memoryStream as DerCodec).EncodeResult());
		}

		protected internal override Asn1Node CreateSegment()
		{
			object obj = new RelativeDistinguishedNameEncoder();
			return obj as Asn1Node;
		}
	}
}
