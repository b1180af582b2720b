namespace QuadeRix
{
	/// <summary>
	/// Home of the state record of DsaSigner (DsaSigner.cs).
	/// </summary>
	internal sealed class StateHolder
	{
		/// <summary>
		/// DsaSigner's state: the key, the input hash, the signature, the certificate, the DSA
		/// provider, the hash-only mode and the bytes left to read.
		/// </summary>
		internal struct SignerState
		{
			internal DsaKeyData key;
			internal TextBuffer2 signature;
			internal TextBuffer2 inputHash;
			internal CertificateRecord certificate;
			internal DsaProvider provider;
			internal bool hashOnly;
			internal int bytesLeft;
		}
	}
}
