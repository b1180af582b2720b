namespace QuadeRix {
	/// <summary>
	/// Collects together OIDs related to public key cryptography.
	/// </summary>
    internal sealed class AlgorithmOids
    {
        /// <summary>
        /// Object identifier for RSA encryption in AlgorithmIdentifier.
        /// </summary>
        internal const string RsaOid = "1.2.840.113549.1.1.1";
        /// <summary>
        /// Object identifier for DSA in AlgorithmIdentifier.
        /// </summary>
        internal const string DsaOid = "1.2.840.10040.4.1";
    }
}
