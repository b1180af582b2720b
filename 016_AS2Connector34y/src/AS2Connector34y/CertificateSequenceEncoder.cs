using System.IO;

namespace AS2Connector34y
{
	internal sealed class CertificateSequenceEncoder : Asn1Node
	{
		internal TbsCertificateEncoder TbsCertificate = new TbsCertificateEncoder();

		internal ExtensionsEncoder Extensions = new ExtensionsEncoder();

		public CertificateSequenceEncoder()
		{
			base.u = 0x30;
		}

		public override void Encode(DerCodec encoder)
		{
			object obj = new DerCodec();
			TbsCertificate.Encode((DerCodec)obj);
			Extensions.Encode((DerCodec)obj);
			((DerCodec)obj).SetMarker(u);
			encoder.WriteEncoded(((DerCodec)obj).EncodeResult());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			int result;
			offset = TbsCertificate.Decode(data, offset);
			if (!TbsCertificate.ahk)
			{
				result = offset;
			}
			else
			{
				offset = Extensions.Decode(data, offset);
				if (!Extensions.ahk)
				{
					result = offset;
				}
				else
				{
					offset = t(data, offset);
					result = offset;
				}
			}
			return result;
		}

		internal static long ReadStreamLength<T0>(T0 stream, short key, char salt) where T0 : System.IO.Stream
		{
			return stream.Position;
		}
	}
}
