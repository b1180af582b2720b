using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>Cipher call of CipherBase.WriteFeedbackSize; the last two arguments are not used.</summary>
	internal sealed class CipherPropertyWriter
	{
		internal static void l<T0>(T0 algorithm, int size, int check1, int check2) where T0 : SymmetricAlgorithm
		{
			algorithm.FeedbackSize = size;
		}
	}
}
