/*
 * Defines the two operations every key factory offers, building a public key or a private key from
 * a KeySpec, and picks a concrete factory by algorithm name. The one-argument GetInstance forwards
 * a null provider name. The provider name is kept in a protected field for subclasses.
 */
using System;

namespace SyleNia
{
	internal abstract class KeyAlgorithmFactory
	{
		public abstract PublicKey2 CreatePublicKey(KeySpec keySpec);

		public abstract IPrivateKey CreatePrivateKey(KeySpec keySpec);

		protected string provider = null;

		protected KeyAlgorithmFactory(string providerName)
		{
			provider = providerName;
		}

		public static KeyAlgorithmFactory GetInstance(string algorithm)
		{
			object factory = GetInstance(algorithm, null);
			return factory as KeyAlgorithmFactory;
		}

		public static KeyAlgorithmFactory GetInstance(string algorithm, string providerName)
		{
			object factory;
			// The first check that passes wins, so the "RSA" check is made before the "DSA" one.
			// The provider name, which may be null, goes to the chosen factory unchanged. If
			// neither check passes, a System.Exception naming the algorithm is thrown.
			if (OidMatcher.E<string, string>(algorithm, "RSA", 392, 489))
			{
				factory = new RsaKeyFactory(providerName);
			}
			else if (OidMatcher.E<string, string>(algorithm, "DSA", 627, 530))
			{
				factory = new DsaKeyFactory(providerName);
			}
			else
			{
				throw new Exception("Unknown private key algorithm: " + algorithm);
			}
			return factory as KeyAlgorithmFactory;
		}

		static KeyAlgorithmFactory()
		{
			AsnResolverElement.RegisterResolver();
		}
	}
}
