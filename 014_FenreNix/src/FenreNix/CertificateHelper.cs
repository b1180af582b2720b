namespace FenreNix
{
	/// <summary>
	/// The version and hash helpers that this part's sessions and archive streams call.
	/// </summary>
	internal sealed class CertificateHelper
	{
		internal static int Co<T0>(T0 version, int key1, char key2) where T0 : class {
			return ((System.Version) (object) version).Minor;
		}

		/// <summary>
		/// Hashes the last block and finishes the hash, whose value Hash then holds.
		/// </summary>
		internal static byte[] HashBlock<T0>(T0 hash, byte[] buffer, int offset, int count, int key1, int key2) where T0 : System.Security.Cryptography.HashAlgorithm {
			return hash.TransformFinalBlock(buffer, offset, count);
		}
	}
}
