using System.Security.Cryptography;

namespace QuadeRix
{
	internal partial class ConnectionHandler
	{
		/// <summary>
		/// The held asymmetric algorithm, and the key size used when a provider is built anew.
		/// </summary>
		internal sealed class KeyInfo2
		{
			internal AsymmetricAlgorithm Algorithm;
			internal int KeySize;
		}
	}
}
