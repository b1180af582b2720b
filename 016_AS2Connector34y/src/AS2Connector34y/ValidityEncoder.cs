namespace AS2Connector34y
{
	internal sealed class ValidityEncoder : Asn1Node
	{
		internal IndefiniteLengthEncoder Length;

		internal SerialNumberEncoder SerialNumber = new SerialNumberEncoder();

		internal DateTimeEncoder Time = new DateTimeEncoder();

		public ValidityEncoder()
		{
			base.u = 0x30;
			this.Length = new IndefiniteLengthEncoder();
			this.Length.G(0x80);
		}

		public ValidityEncoder(DataSink sink)
		{
			base.u = 0x30;
			this.Length = new IndefiniteLengthEncoder(sink);
			this.Length.G(160);
		}

		public override void Encode(DerCodec encoder)
		{
			object obj = new DerCodec();
			this.SerialNumber.Encode((DerCodec)obj);
			this.Time.Encode((DerCodec)obj);
			this.Length.Encode((DerCodec)obj);
			((DerCodec)obj).SetMarker(base.u);
			encoder.WriteEncoded((obj as DerCodec).EncodeResult());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = this.SerialNumber.Decode(data, offset);
			int result;
			if (!this.SerialNumber.ahk)
			{
				result = offset;
			}
			else
			{
				offset = this.Time.Decode(data, offset);
				if (!this.Time.ahk)
				{
					result = offset;
				}
				else
				{
					offset = this.Length.Decode(data, offset);
					if (!this.Length.ahk)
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
