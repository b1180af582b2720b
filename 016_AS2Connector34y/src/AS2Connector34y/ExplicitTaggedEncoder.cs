namespace AS2Connector34y
{
	internal sealed class ExplicitTaggedEncoder : Asn1Node
	{
		internal Asn1Node Inner = null;

		public ExplicitTaggedEncoder()
		{
			base.u = 0xA0;
		}

		public ExplicitTaggedEncoder(int tag)
		{
			base.u = tag;
		}

		public override void Encode(DerCodec encoder)
		{
			object obj = new DerCodec();
			Inner.Encode(obj as DerCodec);
			((DerCodec)obj).SetMarker(base.u);
			encoder.WriteEncoded((obj as DerCodec).EncodeResult());
		}

		public override int Decode(byte[] data, int offset)
		{
			int result;
			if (!ahk)
			{
				offset = base.Decode(data, offset);
				if (Inner == null)
				{
					Inner = new Asn1Node();
				}
				offset = Inner.Decode(data, offset);
				if (!Inner.ahk)
				{
					result = offset;
				}
				else
				{
					offset = t(data, offset);
					result = offset;
				}
			}
			else
			{
				result = offset;
			}
			return result;
		}

		public int DecodeWith(byte[] data, int offset, Asn1Node inner)
		{
			offset = base.Decode(data, offset);
			if (Inner == null)
			{
				Inner = inner;
			}
			offset = Inner.Decode(data, offset);
			int result;
			if (!Inner.ahk)
			{
				result = offset;
			}
			else
			{
				offset = t(data, offset);
				result = offset;
			}
			return result;
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			int result = offset;
			return result;
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct EncodedValue
		{
			internal byte[] Bytes;
			internal ushort Value;
		}
	}
}
