using QuadeRix;
using System;
using System.Net.Mime;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace QuadeRix
{
    internal abstract class KeyAgreement
    {

		public const int LargeKeySize = 2048;

		public const string LargePrime = "FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AACAA68FFFFFFFFFFFFFFFF";

		public const string SmallPrime = "ADFD5C434D5AD94D0A7A5C58678D02AE6B1FE7887373951C5AD5C061B28B673E9B61883E77E148D214F2ACB0F753FDE39B33419D82B073F3E7A04D341A269C5B";

		protected internal BigIntegerValue Modulus = null;
		protected internal BigIntegerValue Exponent = null;
		protected internal BigIntegerValue PeerValue = null;
		protected internal BigIntegerValue SharedSecret = null;
		protected internal BigIntegerValue FirstResult = null;
        protected internal BigIntegerValue SecondResult = null;
        protected internal BigIntegerValue SpareValue = null;

		private MacData.MacState keyState = new MacData.MacState();


		private sealed class FirstExchange : KeyAgreement
		{
			public override byte[] GetPublicValue()
			{
				object a = FirstResult.ToByteArray();
				return (byte[])a;
			}

			public override void SetFirstResult(BigIntegerValue A_0)
			{
				FirstResult = A_0;
			}

			public override void SetSecondResult(BigIntegerValue A_0)
			{
				SecondResult = A_0;
			}

			public override void ComputeSharedSecret()
			{
				SharedSecret = SecondResult.ModPow(PeerValue, Modulus);
			}
		}

		private sealed class SecondExchange : KeyAgreement
		{
			public override byte[] GetPublicValue()
			{
				object a = SecondResult.ToByteArray();
				return a as byte[];
			}

			public override void SetFirstResult(BigIntegerValue A_0)
			{
				SecondResult = A_0;
			}

			public override void SetSecondResult(BigIntegerValue A_0)
			{
				FirstResult = A_0;
			}

			public override void ComputeSharedSecret()
			{
				SharedSecret = FirstResult.ModPow(PeerValue, Modulus);
			}
		}

		public byte[] GetExponent()
		{
		    object a = Exponent.ToByteArray();
			return (byte[])a;
		}

		public void SetExponent(byte[] A_0)
		{
			Exponent = new BigIntegerValue(A_0);
		}

		public byte[] GetModulus()
		{
		    System.Array a = Modulus.ToByteArray();
			return a as byte[];
		}

		public void SetModulus(byte[] A_0)
		{

			int num = A_0.Length * 8;
			keyState.Count = num;
			Modulus = new BigIntegerValue(1, A_0);
		}

		public void GenerateKey()
		{
			GenerateExponent(keyState.Count);
		}

		public void GenerateExponent(int A_0)
		{
			SetPeerValue(new BigIntegerValue(CryptoHelper2.GenerateRandomBytes(A_0 / 8)));
		}

		public void SetPeerValue(BigIntegerValue A_0)
		{
			PeerValue = A_0;
		    SetFirstResult(Exponent.ModPow(PeerValue, Modulus));
		}

		public void SetSecondResultBytes(byte[] A_0)
		{
			object A_ = new BigIntegerValue(1, A_0);
			SetSecondResult((BigIntegerValue)A_);
		}

		public void SelectGroup(bool A_0)
		{
			Exponent = new BigIntegerValue("2", 10);
			bool flag = !A_0;
			if (!flag)
			{
				Modulus = new BigIntegerValue("ADFD5C434D5AD94D0A7A5C58678D02AE6B1FE7887373951C5AD5C061B28B673E9B61883E77E148D214F2ACB0F753FDE39B33419D82B073F3E7A04D341A269C5B", 16);
				KeyAgreement keyAgreement = this;
				int b = 512;
				keyAgreement.keyState.Count = b;
			}
			else
			{
				Modulus = new BigIntegerValue("FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AACAA68FFFFFFFFFFFFFFFF", 16);
				KeyAgreement keyAgreement2 = this;
				int b = 2048;
				keyAgreement2.keyState.Count = b;
			}
			GenerateKey();
		}

        public byte[] GetSharedSecret()
        {
            if (SharedSecret == null)
            {
                ComputeSharedSecret();
            }
            return (byte[])SharedSecret.ToByteArray();
        }

		public int GetKeySize()
		{
			int y = keyState.Count;
			return y;
		}

		public static KeyAgreement CreateFirstExchange()
		{
			object a = new FirstExchange();
			return (KeyAgreement)a;
		}

		public static KeyAgreement CreateSecondExchange()
		{
			object a = new SecondExchange();
			return (KeyAgreement)a;

		}

		public abstract byte[] GetPublicValue();

        public abstract void SetFirstResult(BigIntegerValue A_0);

        public abstract void SetSecondResult(BigIntegerValue A_0);

        public abstract void ComputeSharedSecret();
    }
}
