using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>
	/// The key of a keyed hash, as CryptoHelper2 reads it. The last two arguments are not used.
	/// </summary>
	internal static class FieldMetadata
	{
		internal static byte[] GetKeyBytes<T0>(T0 hash, int check1, int check2) where T0 : KeyedHashAlgorithm
		{
			return hash.Key;
		}
	}
}
