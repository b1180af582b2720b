using System;

namespace AS2Connector34y
{
	internal sealed class CertificateSetEncoder : ComposedSegment
	{
		public CertificateSetEncoder()
		{
			base.u = 0x31;
		}

		public override void WriteSegment(DerCodec enc)
		{
			object obj = new DerCodec();
			int index = 0;
			while (index < items.Q())
			{
				if (!(items.D(index) is CertificateEncoder))
				{
					throw new ConnectorException2(222, "Type validation error in RDNSequence.");
				}
				((CertificateEncoder)items.D(index)).Encode(obj as DerCodec);
				index++;
			}
			((DerCodec)obj).SetMarker(base.u);
			enc.WriteEncoded((obj as DerCodec).EncodeResult());
		}

		protected internal override Asn1Node CreateSegment()
		{
			object obj = new CertificateEncoder();
			return obj as Asn1Node;
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct TagInfo
		{
			internal int Tag;
			internal string Label;
		}
	}
}
