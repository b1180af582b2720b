using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>
	/// Hash calls of the crypto code: the hash of a whole buffer. The last two arguments are not used.
	/// </summary>
	internal class HashComputer
	{
		internal static byte[] C<T0>(T0 algorithm, byte[] data, int check1, int check2)
		{
			return ((HashAlgorithm)(object)algorithm).ComputeHash(data);
		}

		internal static byte[] Compute<T0>(T0 algorithm, byte[] data, int check1, int check2)
		{
			return C(algorithm, data, check1, check2);
		}

		internal static byte[] ComputeHash<T0>(T0 algorithm, byte[] data, int check1, int check2)
		{
			return C(algorithm, data, check1, check2);
		}
	}
}
