namespace AS2Connector34y
{
	internal class ConditionalEncoder : Asn1Node
	{
		internal PrimitiveEncoderBase Header = new PrimitiveEncoderBase();

		public Asn1Node Optional = new Asn1Node();

		private bool segmentProcessed = false;

		public ConditionalEncoder()
		{
			base.u = 0x30;
			Optional.D(false);
			Optional.F(true);
		}

		public override void Encode(DerCodec encoder)
		{
			var memoryStream = new DerCodec();
			Header.Encode((DerCodec)memoryStream);
			if (Optional.Q())
			{
				Optional.Encode((DerCodec)memoryStream);
			}
			(memoryStream as DerCodec).SetMarker(base.u);
			encoder.WriteEncoded((memoryStream as DerCodec).EncodeResult());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = Header.Decode(data, offset);
			int result;
			if (!Header.ahk || (d && offset + 1 >= data.Length))
			{
				result = offset;
			}
			else
			{
				if (!segmentProcessed)
				{
					ProcessSegment(Header.H + Header.r, data, offset);
				}
				if (Optional.Q())
				{
					offset = Optional.Decode(data, offset);
					if (!Optional.ahk)
					{
						result = offset;
						return result;
					}
					Optional.b();
				}
				offset = t(data, offset);
				result = offset;
			}
			return result;
		}

		protected internal void ProcessSegment(int end, byte[] data, int offset)
		{
			if (d)
			{
				if (this.V(data, offset) == 0 && this.V(data, offset + 1) == 0)
				{
					Optional.F(false);
				}
			}
			else if (end >= this.r)
			{
				Optional.F(false);
			}
			segmentProcessed = true;
		}

		internal static void SetSecurityProtocol(System.Net.SecurityProtocolType protocol, int key, int salt)
		{
			System.Net.ServicePointManager.SecurityProtocol = protocol;
		}

		internal static void ApplySocketOption<T0>(T0 socket, System.Net.Sockets.SocketOptionLevel level, System.Net.Sockets.SocketOptionName name, bool value, int key, char salt) where T0 : System.Net.Sockets.Socket
		{
			socket.SetSocketOption(level, name, value);
		}
	}
}
