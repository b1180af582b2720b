namespace AS2Connector34y
{
	internal sealed class IndefiniteLengthEncoder : DataEncoderBase
	{
		internal DataSink Source = null;

		internal int bytesRead = 0;

		public IndefiniteLengthEncoder()
		{
			u = 4;
		}

		public IndefiniteLengthEncoder(DataSink sink)
		{
			u = 4;
			this.Source = sink;
			this.bytesRead = 0;
		}

		public override void Encode(DerCodec encoder)
		{
			object obj;
			if (ahh.Length == 0)
			{
				obj = new DerCodec();
				((DerCodec)obj).SetDefinite(false);
				(obj as DerCodec).SetMarker(u | 32);
				encoder.WriteEncoded((obj as DerCodec).EncodeResult());
			}
			else
			{
				base.Encode(encoder);
			}
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			int result;
			if (d)
			{
				while (!ahk)
				{
					q = false;
					int position = P(data, offset);
					d = true;
					if (ahk)
					{
						break;
					}
					if (!q)
					{
						q = true;
						return offset;
					}
					if (ahk)
					{
						break;
					}
					if (ahj <= 0 || position + this.r >= data.Length)
					{
						return offset;
					}
					if (this.Source == null)
					{
						byte[] previous = CertificateCodec.CopyBytes(ahh);
						ahh = new byte[previous.Length + this.r];
						TimeUtilities.CopyArray(previous, 0, ahh, 0, previous.Length);
						TimeUtilities.CopyArray(data, position, ahh, previous.Length, this.r);
					}
					else
					{
						this.Source.K(data, position, this.r);
					}
					offset = position + this.r;
				}
			}
			else if (q && bytesRead == 0 && offset + this.r <= data.Length)
			{
				if ((ahj & 0x20) == 32)
				{
					int end = offset + this.r;
					while (!ahk && offset < end)
					{
						q = false;
						int position = P(data, offset);
						if (ahk || position > end)
						{
							break;
						}
						if (!q)
						{
							q = true;
							break;
						}
						if (ahj <= 0 || position + this.r > data.Length)
						{
							break;
						}
						if (this.Source == null)
						{
							byte[] previous = CertificateCodec.CopyBytes(ahh);
							ahh = new byte[previous.Length + this.r];
							TimeUtilities.CopyArray(previous, 0, ahh, 0, previous.Length);
							TimeUtilities.CopyArray(data, position, ahh, previous.Length, this.r);
						}
						else
						{
							this.Source.K(data, position, this.r);
						}
						offset = position + this.r;
					}
					ahk = true;
					return end;
				}
				if (this.Source == null)
				{
					ahh = CertificateCodec.SliceBytes(data, offset, this.r);
				}
				else
				{
					this.Source.K(data, offset, this.r);
				}
				offset += this.r;
			}
			else if (q && this.Source != null)
			{
				int count = MelmeTro.As2connectorOps.CheckLicense.MinOf(this.r - bytesRead, data.Length - offset, '\u0355', 865);
				this.Source.K(data, offset, count);
				offset += count;
				this.bytesRead += count;
				if (bytesRead < this.r)
				{
					return offset;
				}
			}
			else
			{
				return offset;
			}
			offset = this.t(data, offset);
			result = offset;
			return result;
		}
	}
}
