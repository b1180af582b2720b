namespace QuadeRix
{
	/// <summary>
	/// Home of the state record of DsaSigner (DsaSigner.cs).
	/// </summary>
	internal sealed class StateHolder
	{
		/// <summary>
		/// DsaSigner's state: d the key, R the input hash, b the signature, v the certificate, o
		/// the DSA provider, n the hash-only mode, y the bytes left to read.
		/// </summary>
		internal struct SignerState
		{
			internal DsaKeyData d;
			internal TextBuffer2 b;
			internal TextBuffer2 R;
			internal CertificateRecord v;
			internal DsaProvider o;
			internal bool n;
			internal int y;
		}
	}
}
