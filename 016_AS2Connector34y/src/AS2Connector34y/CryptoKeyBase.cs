/*
 * Base for the RSA and DSA key classes. Subclasses fill KeyObject, VerifierObject and KeyBits, and
 * callers read them back through the getters. CreateAlgorithm supplies the KeyFactory that
 * subclasses use to build those objects.
 */
using System.IO;
namespace AS2Connector34y
{
	internal abstract class CryptoKeyBase
	{
		internal static int[] LookupTable;

		public abstract int GetKeySize();

		public AsymmetricKey GetKeyObject()
		{
			object a = this.KeyObject;
			// The type test returns null instead of throwing when KeyObject is unset or holds
			// another type.
			return (AsymmetricKey)((a is AsymmetricKey) ? a : null);
		}

		public IPublicKey GetVerifierObject()
		{
			object a = this.VerifierObject;
			return (IPublicKey)((a is IPublicKey) ? a : null);
		}

		public int GetKeyBits()
		{
			int a = this.KeyBits;
			return a;
		}

		protected internal static KeyFactory CreateAlgorithm(string a, string b)
		{
			object obj;
			// Subclasses pass their passPhrase as b. When it is null or GetStringLength gives
			// zero, the factory is chosen by the algorithm name alone.
			if (b != null && HashDeriveBytes.GetStringLength<string>(b, 'ϛ', 'ψ') > 0)
			{
				obj = KeyFactory.Create(a, b);
			}
			else
			{
				obj = KeyFactory.ForAlgorithm(a);
			}
			return (KeyFactory)obj;
		}

		protected internal AsymmetricKey KeyObject = null;

		protected internal IPublicKey VerifierObject = null;

		protected internal int KeyBits = 0;
	}
}
