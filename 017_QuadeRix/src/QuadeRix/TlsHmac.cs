using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>
	/// The keyed hash of a TLS cipher suite's record MAC and of the TLS 1.0 PRF halves: the
	/// framework's HMAC over MD5 (HmacMd5Context) or SHA-1 (HmacContext).
	/// </summary>
	internal abstract class TlsHmac : KeyedHashAlgorithm
	{
		private readonly HMAC mac;

		protected TlsHmac(HMAC mac)
		{
			this.mac = mac;
			HashSizeValue = mac.HashSize;
		}

		public override byte[] Key
		{
			get { return mac.Key; }
			set { mac.Key = value; }
		}

		public override void Initialize()
		{
			mac.Initialize();
		}

		protected override void HashCore(byte[] data, int offset, int count)
		{
			mac.TransformBlock(data, offset, count, null, 0);
		}

		protected override byte[] HashFinal()
		{
			mac.TransformFinalBlock(new byte[0], 0, 0);
			return mac.Hash;
		}
	}

	/// <summary>HMAC-MD5.</summary>
	internal sealed class HmacMd5Context : TlsHmac
	{
		public HmacMd5Context() : base(new HMACMD5()) { }

		public HmacMd5Context(byte[] key) : base(new HMACMD5(key)) { }
	}

	/// <summary>HMAC-SHA1.</summary>
	internal sealed class HmacContext : TlsHmac
	{
		public HmacContext() : base(new HMACSHA1()) { }

		public HmacContext(byte[] key) : base(new HMACSHA1(key)) { }
	}
}
