namespace AS2Connector34y
{
	internal sealed class CertificateEncoder : Asn1Node
	{
		internal TextLineEncoder TextLine = new TextLineEncoder();

		internal CertificateSequenceEncoder CertificateSequence = new CertificateSequenceEncoder();

		internal ProxyAwareEncoder Proxy = new ProxyAwareEncoder();

		internal SubjectPublicKeyEncoder SubjectKey = new SubjectPublicKeyEncoder();

		public CertificateEncoder()
		{
			base.u = 0x30;
		}

		public override void Encode(DerCodec encoder)
		{
			object obj = new DerCodec();
			TextLine.Encode((DerCodec)obj);
			CertificateSequence.Encode((DerCodec)obj);
			this.Proxy.Encode((DerCodec)obj);
			this.SubjectKey.Encode((DerCodec)obj);
			((DerCodec)obj).SetMarker(base.u);
			encoder.WriteEncoded((obj as DerCodec).EncodeResult());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = TextLine.Decode(data, offset);
			int result;
			if (!TextLine.ahk)
			{
				result = offset;
			}
			else
			{
				offset = CertificateSequence.Decode(data, offset);
				if (!CertificateSequence.ahk)
				{
					result = offset;
				}
				else
				{
					offset = this.Proxy.Decode(data, offset);
					if (!this.Proxy.ahk)
					{
						result = offset;
					}
					else
					{
						offset = this.SubjectKey.Decode(data, offset);
						if (!this.SubjectKey.ahk)
						{
							result = offset;
						}
						else
						{
							offset = t(data, offset);
							result = offset;
						}
					}
				}
			}
			return result;
		}
	}
}
