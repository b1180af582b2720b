using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>DES key checks: N tells a weak key, b a semi-weak one (parity bits ignored).</summary>
	internal static class ByteChecks
	{
		internal static bool N(byte[] key)
		{
			return DES.IsWeakKey(key);
		}

		internal static bool b(byte[] key)
		{
			return DES.IsSemiWeakKey(key);
		}
	}
}
