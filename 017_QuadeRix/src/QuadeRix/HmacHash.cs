using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;

namespace QuadeRix
{
	/// <summary>
	/// PBKDF2 (RFC 2898) over the HMAC that the algorithm name names ("hmacsha256" ...; SHA-1 when
	/// it names no other hash), on BouncyCastle.Cryptography: y sets the algorithm, L the length in
	/// bits, x the password, q the iteration count, b the salt, and v derives the key.
	/// </summary>
	internal sealed class HmacHash
	{
		private string algorithm = "hmacsha1";
		private int bits = 160;
		private byte[] password = new byte[0];
		private int iterations = 1;
		private byte[] salt = new byte[0];

		internal void SetAlgorithm(string value)
		{
			this.algorithm = value;
		}

		internal void SetKeyBits(int value)
		{
			this.bits = value;
		}

		internal void SetPassword(byte[] value)
		{
			this.password = value;
		}

		internal void SetIterations(int value)
		{
			this.iterations = value;
		}

		internal void SetSalt(byte[] value)
		{
			this.salt = value;
		}

		internal byte[] DeriveKey()
		{
			Pkcs5S2ParametersGenerator generator = new Pkcs5S2ParametersGenerator(CreateDigest(this.algorithm));
			generator.Init(this.password, this.salt ?? new byte[0], this.iterations);
			return ((KeyParameter)generator.GenerateDerivedMacParameters(this.bits)).GetKey();
		}

		private static IDigest CreateDigest(string name)
		{
			string key = (name ?? "").ToLowerInvariant().Replace("-", "");
			if (key.Contains("sha512"))
			{
				return new Sha512Digest();
			}
			if (key.Contains("sha384"))
			{
				return new Sha384Digest();
			}
			if (key.Contains("sha256"))
			{
				return new Sha256Digest();
			}
			if (key.Contains("sha224"))
			{
				return new Sha224Digest();
			}
			if (key.Contains("md5"))
			{
				return new MD5Digest();
			}
			return new Sha1Digest();
		}
	}
}
