/*
 * Abstract factory keyed by algorithm name. CreatePrivateKey returns an RsaPrivateKey2 for "RSA",
 * a DsaKeyFactory for "DSA", and throws for any other name. Subclasses turn a KeySpec into key
 * info objects.
 */
namespace SFTPConnector10U
{
	
	internal abstract class PrivateKey
	{
		public abstract PublicKeyInfo CreateKey(KeySpec p_1);
		public abstract KeyInfoBase GetKeySpec(KeySpec p_1);
		protected string AlgorithmName = null;
		protected PrivateKey(string type)
		{
			AlgorithmName = type;
		}
		public static PrivateKey CreateForAlgorithm(string algo)
		{
			return CreatePrivateKey(algo, null);
		}
		/// <summary>
		/// The provider argument, not algo, is what reaches the subclass constructor and ends up in
		/// AlgorithmName; CreateForAlgorithm therefore leaves it null.
		/// </summary>
		public static PrivateKey CreatePrivateKey(string algo, string provider)
		{
			if (CodeLengthEncoder.AreStringsEqual<string, string>(algo, "RSA", 'σ', 1015))
				return new RsaPrivateKey2(provider);
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(algo, "DSA", 'Ɖ', 445))
				return new DsaKeyFactory(provider);
			else
				throw new System.Exception("Unknown private key algorithm: " + algo);
		}
	}
}
