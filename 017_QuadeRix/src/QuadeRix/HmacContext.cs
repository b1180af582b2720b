using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>HMAC-SHA1 ("hmacsha1"): the MAC of WinZip AES entries and of PKCS #12 files.</summary>
	internal sealed class HmacContext : HMACSHA1
	{
		public HmacContext()
		{
		}

		public HmacContext(byte[] key) : base(key)
		{
		}
	}
}
