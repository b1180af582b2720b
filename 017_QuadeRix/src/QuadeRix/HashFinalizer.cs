using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>
	/// Elliptic-curve key parameters that CngEcdsaKey exports and imports: curve (h), public point
	/// X (q) and Y (D), private value (H). It also holds the call that reads a hash value after its
	/// final block.
	/// </summary>
	internal sealed class HashFinalizer
	{
		internal int h;
		internal byte[] q;
		internal byte[] D;
		internal byte[] H;

		/// <summary>The hash value; the last two arguments are not used.</summary>
		internal static byte[] i<T0>(T0 algorithm, char check1, char check2)
		{
			return ((HashAlgorithm)(object)algorithm).Hash;
		}

		internal static byte[] GetHash<T0>(T0 algorithm, char check1, char check2)
		{
			return i(algorithm, check1, check2);
		}
	}
}
