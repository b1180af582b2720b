using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>
	/// An encrypted private key: SEQUENCE { encryption algorithm (FirstCodec), encrypted data
	/// OCTET STRING (SecondCodec) }. It also holds the RSA decryption calls of the crypto code.
	/// </summary>
	internal sealed class DerivedPairSequenceCodec : BerElement
	{
		internal SignatureCodec FirstCodec = new SignatureCodec();
		internal OctetString2 SecondCodec = new OctetString2();

		public DerivedPairSequenceCodec()
		{
			this.tag = 48;
		}

		public override void WriteTo(BerCodec encoder)
		{
			BerCodec fields = new BerCodec();
			this.FirstCodec.WriteTo(fields);
			this.SecondCodec.WriteTo(fields);
			fields.SetDepth(this.tag);
			encoder.WriteEncodedValue(fields.BuildEncodedValue());
		}

		protected internal override int DecodeContent(byte[] buf, int pos)
		{
			pos = this.FirstCodec.Decode(buf, pos);
			if (!this.FirstCodec.finished)
			{
				return pos;
			}
			pos = this.SecondCodec.Decode(buf, pos);
			if (!this.SecondCodec.finished)
			{
				return pos;
			}
			return this.SkipEndOfContents(buf, pos);
		}

		/// <summary>RSA decryption, with OAEP padding when asked; the last two arguments are not used.</summary>
		internal static byte[] p<T0>(T0 rsa, byte[] data, bool useOaep, char check1, int check2)
		{
			return ((RSACryptoServiceProvider)(object)rsa).Decrypt(data, useOaep);
		}

		internal static byte[] RecoverData<T0>(T0 rsa, byte[] data, bool useOaep, char check1, int check2)
		{
			return p(rsa, data, useOaep, check1, check2);
		}
	}
}
