using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>
	/// An ECDSA key as CngEcdsaKey implements it: the private value (q) and the curve parameters
	/// exported and imported as a HashFinalizer.
	/// </summary>
	internal abstract class CngEcdsaBase : AsymmetricAlgorithm
	{
		/// <summary>The private value, big-endian; null for a public key.</summary>
		protected internal byte[] q;

		public abstract HashFinalizer ExportParameters(bool includePrivateParameters);

		public abstract void ImportParameters(HashFinalizer parameters);

		public abstract string AlgorithmName { get; }

		public abstract string KeyExchangeName { get; }

		public override string SignatureAlgorithm
		{
			get { return AlgorithmName; }
		}

		public override string KeyExchangeAlgorithm
		{
			get { return KeyExchangeName; }
		}
	}
}
