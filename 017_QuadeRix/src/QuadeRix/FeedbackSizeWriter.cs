using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>Cipher call of CipherBase.WriteKeySize; the last two arguments are not used.</summary>
	internal sealed class FeedbackSizeWriter
	{
		internal static void V<T0>(T0 algorithm, int size, int check1, char check2) where T0 : SymmetricAlgorithm
		{
			algorithm.KeySize = size;
		}
	}
}
