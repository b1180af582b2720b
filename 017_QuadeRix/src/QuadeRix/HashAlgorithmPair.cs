using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>
	/// The two inner hashes of DualDigest, which both see the same input.
	/// </summary>
	internal struct HashAlgorithmPair
	{
		internal HashAlgorithm FirstHash;
		internal HashAlgorithm SecondHash;
	}
}
