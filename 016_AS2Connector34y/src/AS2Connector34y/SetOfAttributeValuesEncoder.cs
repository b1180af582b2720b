using System;
using System.Security.Cryptography;

namespace AS2Connector34y
{
	internal sealed class SetOfAttributeValuesEncoder : ComposedSegment
	{
		public SetOfAttributeValuesEncoder()
		{
			base.u = 0x31;
		}

		public override void WriteSegment(DerCodec enc)
		{
			var memoryStream = new DerCodec();
			int index = 0;
			while (index < items.Q())
			{
				if (!(items.D(index) is Asn1Node))
				{
					throw new ConnectorException2(222, "Type validation error in SetOfAttributeValues.");
				}
				((Asn1Node)items.D(index)).Encode(memoryStream);
				index++;
			}
			(memoryStream as DerCodec).SetMarker(u);
			enc.WriteEncoded((memoryStream as DerCodec).EncodeResult());
		}

		protected internal override Asn1Node CreateSegment()
		{
			object obj = new Asn1Node();
			return (Asn1Node)obj;
		}

		internal static void ImportDsaParameters<T0>(T0 dsa, System.Security.Cryptography.DSAParameters parameters, int key, char salt) where T0 : System.Security.Cryptography.DSA
		{
			dsa.ImportParameters(parameters);
		}
	}
}
