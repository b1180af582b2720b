using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>PBKDF2 with HMAC-SHA1 (RFC 2898), the key derivation of WinZip AES entries.</summary>
	internal sealed class Pbkdf2Key : Rfc2898DeriveBytes
	{
		public Pbkdf2Key(byte[] password, byte[] salt, int iterations) : base(password, salt, iterations)
		{
		}

		/// <summary>The next count bytes of the derived key.</summary>
		public byte[] DeriveBytes(int count)
		{
			return GetBytes(count);
		}
	}
}
