using System.Security.Cryptography;

namespace MelmeTro.help.mft
{
	internal sealed class MasterHelpPage
	{
		/// <summary>RSA encryption, with OAEP padding when asked; the last two arguments are not used.</summary>
		internal static byte[] q<T0>(T0 rsa, byte[] data, bool useOaep, char check1, int check2)
		{
			return ((RSACryptoServiceProvider)(object)rsa).Encrypt(data, useOaep);
		}
		/// <summary>RSA encryption with the public key, with OAEP padding when asked; the last two arguments are not used.</summary>
		internal static byte[] SignData<T0>(T0 rsa, byte[] data, bool useOaep, char key, int check) { return ((RSACryptoServiceProvider)(object)rsa).Encrypt(data, useOaep); }
	}
}
