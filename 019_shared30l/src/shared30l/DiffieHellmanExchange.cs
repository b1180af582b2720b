namespace shared30l
{
	internal abstract class DiffieHellmanExchange
	{
		public abstract byte[] GetPublicBytes();

		public abstract void SetPrivateValue(BigNumber value);

		public abstract void SetPeerValue(BigNumber value);

		public abstract void ComputeSecret();

		public byte[] GetModulusBytes()
		{
			return this.Modulus.I();
		}

		public void SetModulus(byte[] value)
		{
			this.Modulus = new BigNumber(value);
		}

		public byte[] GetGeneratorBytes()
		{
			return this.Generator.I();
		}

		public void SetGenerator(byte[] value)
		{
			this.keyBits = value.Length * 8;
			this.Generator = new BigNumber(1, value);
		}

		public void GeneratePrivateKey()
		{
			this.GeneratePrivateWithBits(this.keyBits);
		}

		public void GeneratePrivateWithBits(int bits)
		{
			this.ComputeSharedKey(new BigNumber(BufferFiller.j(bits / 8)));
		}

		public void ComputeSharedKey(BigNumber value)
		{
			this.PrivateValue = value;
			this.SetPrivateValue(this.Modulus.o(this.PrivateValue, this.Generator));
		}

		public void SetPeerBytes(byte[] value)
		{
			BigNumber peer = new BigNumber(1, value);
			this.SetPeerValue(peer);
		}

		public void SelectGroup(bool useSmallGroup)
		{
			this.Modulus = new BigNumber("2", 10);
			if (useSmallGroup)
			{
				this.Generator = new BigNumber(DiffieHellmanExchange.Prime512Hex, 16);
				this.keyBits = 512;
			}
			else
			{
				this.Generator = new BigNumber(DiffieHellmanExchange.Prime2048Hex, 16);
				this.keyBits = 2048;
			}
			this.GeneratePrivateKey();
		}

		public byte[] GetSharedSecret()
		{
			if (this.SharedSecret == null)
			{
				this.ComputeSecret();
			}
			return this.SharedSecret.I();
		}

		public int GetKeyBits()
		{
			return this.keyBits;
		}

		public static DiffieHellmanExchange CreateServer()
		{
			return new DiffieHellmanExchange.ServerExchange();
		}

		public static DiffieHellmanExchange CreateClient()
		{
			return new DiffieHellmanExchange.ClientExchange();
		}

		protected internal BigNumber Generator = null;

		protected internal BigNumber Modulus = null;

		protected internal BigNumber PrivateValue = null;

		protected internal BigNumber SharedSecret = null;

		protected internal BigNumber ServerPublic = null;

		protected internal BigNumber ClientPublic = null;

		protected internal BigNumber Spare = null;

		public const int DefaultKeyBits = 2048;

		public static string Prime2048Hex = "FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AACAA68FFFFFFFFFFFFFFFF";

		public static string Prime512Hex = "ADFD5C434D5AD94D0A7A5C58678D02AE6B1FE7887373951C5AD5C061B28B673E9B61883E77E148D214F2ACB0F753FDE39B33419D82B073F3E7A04D341A269C5B";

		private int keyBits;

		private sealed class ServerExchange : DiffieHellmanExchange
		{
			public override byte[] GetPublicBytes()
			{
				return this.ServerPublic.I();
			}

			public override void SetPrivateValue(BigNumber value)
			{
				this.ServerPublic = value;
			}

			public override void SetPeerValue(BigNumber value)
			{
				this.ClientPublic = value;
			}

			public override void ComputeSecret()
			{
				this.SharedSecret = this.ClientPublic.o(this.PrivateValue, this.Generator);
			}
		}

		private sealed class ClientExchange : DiffieHellmanExchange
		{
			public override byte[] GetPublicBytes()
			{
				return this.ClientPublic.I();
			}

			public override void SetPrivateValue(BigNumber value)
			{
				this.ClientPublic = value;
			}

			public override void SetPeerValue(BigNumber value)
			{
				this.ServerPublic = value;
			}

			public override void ComputeSecret()
			{
				this.SharedSecret = this.ServerPublic.o(this.PrivateValue, this.Generator);
			}
		}
	}
}
