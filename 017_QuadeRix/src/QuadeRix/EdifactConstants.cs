using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>
	/// RSA verification of a hash with the named hash algorithm, as CryptoHelper2 and RsaAlgorithm
	/// call it. The last two arguments are not used.
	/// </summary>
	internal static class EdifactConstants
	{
		internal static bool H<T0, T1>(T0 rsa, byte[] hash, T1 hashName, byte[] signature, int check1, int check2)
		{
			return ((RSACryptoServiceProvider)(object)rsa).VerifyHash(hash, (string)(object)hashName, signature);
		}
	}
}
