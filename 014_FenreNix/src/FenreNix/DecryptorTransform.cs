using System.Collections;
using System.Security.Cryptography;

namespace FenreNix
{
	/// <summary>
	/// The range removal of the trimmed lists, and the holder of the RSA key that a TLS context
	/// exports.
	/// </summary>
	internal static class DecryptorTransform
	{
		internal static void k<T0>(T0 list, int index, int count, int key1, char key2) where T0 : ArrayList
		{
			list.RemoveRange(index, count);
		}

		/// <summary>
		/// Parameters holds the exported RSA key.
		/// </summary>
		internal sealed class ExportedRsaKey
		{
			internal RSAParameters Parameters;
		}
	}
}
