/*
 * Holds the state every parsed asymmetric key shares: the private key handle, the public key
 * context and a type code that subclasses set (1 for RSA, 2 for DSA). Subclasses get a key factory
 * through CreateProvider and store what it creates in these fields.
 */
namespace FenreNix
{
	internal abstract class AsymmetricKeyBase
	{
		protected internal KeyPairHandle KeyHandle = null;
		protected internal IPublicKey KeyContext = null;
		protected internal int KeyType = 0;
		protected AsymmetricKeyBase()
		{
		}

		public KeyPairHandle GetHandle() { return KeyHandle; }
		public IPublicKey GetContext() { return KeyContext; }
		public int GetKeyType() { return KeyType; }

		protected internal static KeyAlgorithm CreateProvider(string algorithm, string provider)
		{
			// The default factory for the algorithm is used when provider is null or
			// GetHeaderIndex returns zero or less for it; otherwise the factory is chosen by both
			// algorithm and provider.
			if (((provider == null) || !(ConfigurationRecord.GetHeaderIndex<string>(provider, 157, 151) > 0)))
			{
				return KeyAlgorithm.GetFactory(algorithm);
			}
			else
			{
				return KeyAlgorithm.SelectFactory(algorithm, provider);
			}
		}

		protected static byte[] ToByteArray(byte[] data)
		{
			DhKeyExchange.q<System.Array>(data, 0, data.Length, 270, 366);
			return data;
		}

		internal static int CompareValues<T0, T1>(T0 first, T1 second, System.StringComparison comparison, short check1, short check2) where T0 : class where T1 : class
		{
			return string.Compare((string)(object)first, (string)(object)second, comparison);
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct KeyBytes
		{
			internal byte[] Data;
		}
	}
}
