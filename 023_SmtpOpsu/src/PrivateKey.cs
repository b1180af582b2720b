/*
 * Abstract base of the key factories. CreateFromAlgorithm compares the name with RSA, DSA and EC
 * through NodeLocation.MatchesText, in that order, returns the first matching factory built with
 * the provider string, and throws for any other name. Each factory turns IKeyParameters into a
 * public or private key.
 */
using System;

namespace SmtpOpsu
{
	internal abstract class PrivateKey
	{
		protected PrivateKey(string type)
		{
			this.algorithm = type;
		}

		public static PrivateKey CreateFromName(string name)
		{
			return PrivateKey.CreateFromAlgorithm(name, null);
		}

		public static PrivateKey CreateFromAlgorithm(string name, string provider)
		{
			if (NodeLocation.MatchesText<string, string>(name, "RSA", 53, '\n'))
			{
				return new RsaKeyFactory(provider);
			}
			if (NodeLocation.MatchesText<string, string>(name, "DSA", 529, 'Ȯ'))
			{
				return new DsaKeyFactory(provider);
			}
			if (NodeLocation.MatchesText<string, string>(name, "EC", 615, 'ɘ'))
			{
				return new EcKeyFactory(provider);
			}
			throw new Exception("Unknown private key algorithm: " + name);
		}

		public abstract IKeyHandle CreatePublicKey(IKeyParameters p0);

		public abstract IPrivateKey CreatePrivateKey(IKeyParameters p0);

		protected string algorithm = null;
	}
}
