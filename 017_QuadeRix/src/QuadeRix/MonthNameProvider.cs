namespace QuadeRix
{
	internal partial class MonthNameProvider
	{
		internal static string SubstringOf<T0>(T0 text, int start, int length, int key1, int key2) where T0 : class
		{
			return ((string)(object)text).Substring(start, length);
		}

		/// <summary>RSA encryption with PKCS#1 v1.5 padding; the last two arguments are not used.</summary>
		internal static byte[] Q<T0>(T0 rsa, byte[] data, int key1, int key2) where T0 : System.Security.Cryptography.RSA
		{
			System.Security.Cryptography.RSACryptoServiceProvider provider = rsa as System.Security.Cryptography.RSACryptoServiceProvider;
			return provider != null ? provider.Encrypt(data, false) : rsa.EncryptValue(data);
		}
	}
}
