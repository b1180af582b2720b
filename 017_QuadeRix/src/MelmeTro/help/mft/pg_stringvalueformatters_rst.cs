using System.Security.Cryptography;

namespace MelmeTro.help.mft
{
	/// <summary>
	/// A new SHA-1 hash, for the script engine's hashing utilities.
	/// </summary>
	internal static class pg_stringvalueformatters_rst
	{
		internal static object CreateSha1Hash(int key1, int key2)
		{
			return SHA1.Create();
		}
	}
}
