namespace nsoftware.Sys.Internal.Public
{
	/// <summary>
	/// An RSA private key blob of the CryptoAPI read into its parts: the BLOBHEADER and RSAPUBKEY
	/// headers, then the key values in blob order.
	/// </summary>
	internal sealed class KEYBLOB
	{
		internal BLOBHEADER blobheader;
		internal RSAPUBKEY rsapubkey;
		internal byte[] modulus;
		internal byte[] prime1;
		internal byte[] prime2;
		internal byte[] exponent1;
		internal byte[] exponent2;
		internal byte[] coefficient;
		internal byte[] privateExponent;
	}
}
