using System.Security.Cryptography;

namespace SmtpOpsu
{
	/// <summary>
	/// ArrayZeroer's public key helpers that TlsSession calls: the hash of a name (MD5SHA1
	/// included), RSA encryption, decryption, signing and verification on PaddedRsa, DSA signing
	/// and verification on ManagedDsa.
	/// </summary>
	internal sealed partial class ArrayZeroer
	{
		/// <summary>
		/// The hash of a name, the TLS 1.0 MD5 and SHA-1 pair (MD5SHA1) among them.
		/// </summary>
		internal static HashAlgorithm CreateHash(string name)
		{
			return name == "MD5SHA1" ? new Md5Sha1Algorithm() : CreateHashAlgorithm(name);
		}

		private static PaddedRsa CreateRsa(RSAParameters key)
		{
			PaddedRsa rsa = new PaddedRsa();
			rsa.ImportParameters(key);
			return rsa;
		}

		/// <summary>
		/// RSA encryption under the key, PKCS#1 v1.5 or OAEP (SHA-1).
		/// </summary>
		internal static object RsaEncrypt(RSAParameters key, byte[] data, bool useOaep)
		{
			return CreateRsa(key).Encrypt(data, useOaep, null, "SHA1", "SHA1");
		}

		/// <summary>
		/// RSA decryption under the private key, PKCS#1 v1.5 or OAEP (SHA-1).
		/// </summary>
		internal static object RsaDecrypt(RSAParameters key, byte[] data, bool useOaep)
		{
			return CreateRsa(key).Decrypt(data, useOaep, null, "SHA1", "SHA1");
		}

		/// <summary>
		/// Whether the RSA signature (PKCS#1 v1.5 or PSS) of the data's hash verifies under the key.
		/// </summary>
		internal static bool RsaVerify(RSAParameters key, byte[] signature, byte[] data, string hashName, bool usePss, string mgfHashName, int saltLength)
		{
			return CreateRsa(key).CheckHashSignature(CreateHash(hashName).ComputeHash(data), hashName, signature, usePss, mgfHashName, saltLength, true);
		}

		/// <summary>
		/// The RSA signature (PKCS#1 v1.5 or PSS, salt as long as the hash) of the data's hash.
		/// </summary>
		internal static byte[] RsaSign(RSAParameters key, byte[] data, string hashName, bool usePss)
		{
			return CreateRsa(key).SignHashBytes(CreateHash(hashName).ComputeHash(data), hashName, usePss, hashName, -1);
		}

		/// <summary>
		/// The raw DSA signature (r followed by s) of the data's hash.
		/// </summary>
		internal static object DsaSign(DSAParameters key, byte[] data, string hashName)
		{
			ManagedDsa dsa = new ManagedDsa();
			dsa.ImportParameters(key);
			return dsa.CreateSignature(CreateHash(hashName).ComputeHash(data));
		}

		/// <summary>
		/// Whether the DSA signature (raw or DER) of the data's hash verifies under the key.
		/// </summary>
		internal static bool DsaVerify(DSAParameters key, byte[] signature, byte[] data, string hashName)
		{
			ManagedDsa dsa = new ManagedDsa();
			dsa.ImportParameters(key);
			return dsa.VerifySignature(CreateHash(hashName).ComputeHash(data), signature);
		}
	}
}
