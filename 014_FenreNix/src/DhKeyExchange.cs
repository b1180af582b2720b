using System;
using System.Security.Cryptography;
using FenreNix;

internal abstract class DhKeyExchange {
	protected DhKeyExchange() {
	}
	
	public const int KeyBits = 2048;
	
	public const string Prime2048Hex = "FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AACAA68FFFFFFFFFFFFFFFF";
	
	public const string OrderHex = "ADFD5C434D5AD94D0A7A5C58678D02AE6B1FE7887373951C5AD5C061B28B673E9B61883E77E148D214F2ACB0F753FDE39B33419D82B073F3E7A04D341A269C5B";
	
	protected internal BigIntegerWrapper Prime = null;
	
	protected internal BigIntegerWrapper Generator = null;
	
	protected internal BigIntegerWrapper PublicValue = null;
	
	protected internal BigIntegerWrapper SharedSecret = null;
	
	protected internal BigIntegerWrapper LocalValue = null;
	
	protected internal BigIntegerWrapper RemoteValue = null;
	
	protected internal BigIntegerWrapper SpareValue = null;
	
	private SequenceOptionalCodec.VersionBox KeySize = new SequenceOptionalCodec.VersionBox();
	
	public abstract byte[] GetValueBytes();
	
	public abstract void SetPrimaryValue(BigIntegerWrapper p0);
	
	public abstract void SetSecondaryValue(BigIntegerWrapper p0);
	
	public abstract void ComputeSharedSecret();
	
	public byte[] GetGeneratorBytes() {
		System.Array c = Generator.ToByteArray();
		return ((byte[])(c));
	}
	
	public void SetGenerator(byte[] c) {
		Generator = new BigIntegerWrapper(c);
	}
	
	public byte[] GetModulusBytes() {
		object c = Prime.ToByteArray();
		return ((byte[])(c));
	}
	
	public void SetPrime(byte[] c) {
		DhKeyExchange f = this;
		int d = (c.Length * 8);
		f.KeySize.Value = d;
		Prime = new BigIntegerWrapper(1, c);
	}
	
	public void Regenerate() {
		this.GenerateRandom(this.KeySize.Value);
	}
	
	public void GenerateRandom(int c) {
		this.SetPublicValue(new BigIntegerWrapper(CryptoHelper.GetRandomBytes((c / 8))));
	}
	
	public void SetPublicValue(BigIntegerWrapper c) {
		PublicValue = c;
		SharedSecret = null;
		this.SetPrimaryValue(Generator.ModPow(PublicValue, Prime));
	}
	
	public void SetReceivedBytes(byte[] c) {
		if (Prime != null) {
			byte[] p = (byte[])((object)Prime.ToByteArray());
			byte[] pMinusOne = (byte[])p.Clone();
			for (int i = pMinusOne.Length - 1; i >= 0; i--) {
				if (pMinusOne[i] != 0) {
					pMinusOne[i]--;
					break;
				}
				pMinusOne[i] = 0xFF;
			}
			if (CompareMagnitude(c, new byte[] { 1 }) <= 0 || CompareMagnitude(c, pMinusOne) >= 0) {
				throw new CryptographicException("Received Diffie-Hellman value is out of range.");
			}
		}
		object d = new BigIntegerWrapper(1, c);
		SharedSecret = null;
		this.SetSecondaryValue(((BigIntegerWrapper)(d)));
	}
	
	private static int CompareMagnitude(byte[] a, byte[] b) {
		int i = 0;
		while (i < a.Length && a[i] == 0) i++;
		int j = 0;
		while (j < b.Length && b[j] == 0) j++;
		int la = a.Length - i;
		int lb = b.Length - j;
		if (la != lb) return la < lb ? -1 : 1;
		for (; i < a.Length; i++, j++) {
			if (a[i] != b[j]) return a[i] < b[j] ? -1 : 1;
		}
		return 0;
	}
	
	public void Configure(bool c) {
		Generator = new BigIntegerWrapper("2", 10);
		bool d = !(c);
		if (!(d)) {
			Prime = new BigIntegerWrapper(OrderHex, 16);
			DhKeyExchange k = this;
			int f = 512;
			k.KeySize.Value = f;
		}
		else {
			Prime = new BigIntegerWrapper(Prime2048Hex, 16);
			DhKeyExchange n = this;
			int j = KeyBits;
			n.KeySize.Value = j;
		}
		this.Regenerate();
	}
	
	public byte[] GetSharedSecret() {
		object c;
		bool d = !((SharedSecret == null));
		if (!(d)) {
			this.ComputeSharedSecret();
		}
		c = SharedSecret.ToByteArray();
		return (c as byte[]);
	}
	
	public int GetKeySize() {
		int c = KeySize.Value;
		return c;
	}
	
	public static DhKeyExchange CreateClient() {
		object c = new DhKeyExchange.ClientExchange();
		return (c as DhKeyExchange);
	}
	
	public static DhKeyExchange CreateServer() {
		object c = new DhKeyExchange.ServerExchange();
		return (c as DhKeyExchange);
	}
	
	private sealed class ClientExchange : DhKeyExchange {
		
		public override byte[] GetValueBytes() {
			System.Array c = LocalValue.ToByteArray();
			return (object)c as byte[];
		}
		
		public override void SetPrimaryValue(BigIntegerWrapper c) {
			LocalValue = c;
		}
		
		public override void SetSecondaryValue(BigIntegerWrapper c) {
			RemoteValue = c;
		}
		
		public override void ComputeSharedSecret() {
			SharedSecret = RemoteValue.ModPow(PublicValue, Prime);
		}
	}
	
	private sealed class ServerExchange : DhKeyExchange {
		
		public override byte[] GetValueBytes() {
			System.Array c = RemoteValue.ToByteArray();
			return ((byte[])(c));
		}
		
		public override void SetPrimaryValue(BigIntegerWrapper c) {
			RemoteValue = c;
		}
		
		public override void SetSecondaryValue(BigIntegerWrapper c) {
			LocalValue = c;
		}
		
		public override void ComputeSharedSecret() {
			SharedSecret = LocalValue.ModPow(PublicValue, Prime);
		}
	}

	internal static void q<T0>(T0 data, int index, int length, int key1, int key2) where T0 : class {
		System.Array.Reverse((System.Array) (object) data, index, length);
	}
}
