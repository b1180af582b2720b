using System.Security.Cryptography;

namespace SmtpOpsu
{
	internal sealed class BlowfishAlgorithm
	{
		internal static HashAlgorithm CreateHashByName<T0>(T0 a, int c, int d) where T0 : class
		{
			return HashAlgorithm.Create(a as string);
		}
	}
}
