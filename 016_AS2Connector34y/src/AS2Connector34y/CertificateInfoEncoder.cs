namespace AS2Connector34y
{
	internal sealed class CertificateInfoEncoder : Asn1Node
	{
		internal ValidityEncoder Validity;

		internal TextLineEncoder Issuer = new TextLineEncoder();

		internal CertificateSetEncoder Certificates = new CertificateSetEncoder();

		public CertificateInfoEncoder()
		{
			base.u = 0x30;
			this.Validity = new ValidityEncoder();
		}

		public CertificateInfoEncoder(DataSink sink)
		{
			base.u = 0x30;
			this.Validity = new ValidityEncoder(sink);
		}

		public override void Encode(DerCodec encoder)
		{
			object obj = new DerCodec();
			this.Issuer.Encode((DerCodec)obj);
			Certificates.WriteSegment(obj as DerCodec);
			this.Validity.Encode(obj as DerCodec);
			(obj as DerCodec).SetMarker(base.u);
			encoder.WriteEncoded((obj as DerCodec).EncodeResult());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = this.Issuer.Decode(data, offset);
			int result;
			if (!this.Issuer.ahk)
			{
				result = offset;
			}
			else
			{
				offset = Certificates.Decode(data, offset);
				if (!Certificates.ahk)
				{
					result = offset;
				}
				else
				{
					offset = this.Validity.Decode(data, offset);
					if (!this.Validity.ahk)
					{
						result = offset;
					}
					else
					{
						offset = this.t(data, offset);
						result = offset;
					}
				}
			}
			return result;
		}
	}
}
