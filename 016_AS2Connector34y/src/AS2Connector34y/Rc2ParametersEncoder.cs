using System.IO;
using System.Collections;

namespace AS2Connector34y
{
	internal sealed class Rc2ParametersEncoder : Asn1Node
	{
		internal CipherBase Cipher = new CipherBase();

		internal DataEncoderBase Padding = new DataEncoderBase();

		public Rc2ParametersEncoder()
		{
			base.u = 0x30;
		}

		public void SetKeySize(int keySize)
		{
			switch (keySize)
			{
					case 40:
						Cipher.u = 160;
						break;
					case 64:
						Cipher.u = 120;
						break;
					case 128:
						Cipher.u = 58;
						break;
					default:
						throw new ConnectorException2(223, "Unsupported key size for RC2.");
			}
		}

		public int GetKeySize()
		{
			int keySize;
			switch (Cipher.u)
			{
					case 160:
						keySize = 40;
						break;
					case 120:
						keySize = 64;
						break;
					case 58:
						keySize = 128;
						break;
					default:
						throw new ConnectorException2(223, "Unsupported key size for RC2.");
			}
			return keySize;
		}

		public override void Encode(DerCodec encoder)
		{
			object obj = new DerCodec();
			Cipher.Encode((DerCodec)obj);
			Padding.Encode((DerCodec)obj);
			((DerCodec)obj).SetMarker(u);
			encoder.WriteEncoded((obj as DerCodec).EncodeResult());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			int result;
			offset = Cipher.Decode(data, offset);
			if (!Cipher.ahk)
			{
				result = offset;
			}
			else
			{
				offset = Padding.Decode(data, offset);
				if (!Padding.ahk)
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

		internal static void InsertItem<T0, T1>(T1 list, int index, T0 item, int key, int salt) where T1 : System.Collections.ArrayList
		{
			list.Insert(index, (object)item);
		}

		internal sealed class KeyState
		{
			internal LocalFileWriter Writer;
			internal EdiStream Stream;
			internal byte[] Data;
			internal string Name;
			internal Base64Decoder Decoder;
		}
	}
}
