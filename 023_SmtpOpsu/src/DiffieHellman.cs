namespace SmtpOpsu
{
	/// <summary>
	/// A key exchange of the TLS session: the local public value (GetFirstValueBytes), the peer's
	/// value (SetSecondValue, SetSecondValueBytes) and the shared secret they give; the ECDH
	/// exchange keeps its key pair in Arithmetic and the peer's coordinate length in KeySize.
	/// </summary>
	internal abstract class DiffieHellman
	{
		protected internal KeyData Arithmetic;

		protected internal int KeySize;

		protected internal int RequestedKeyBits;

		public abstract byte[] GetFirstValueBytes();

		public abstract byte[] GetSharedSecretPadded();

		public abstract void SetFirstValue(BigNum value);

		public abstract void SetSecondValue(BigNum value);

		public abstract void ComputeSharedSecret();

		public abstract void GenerateExponent(int value);

		public abstract byte[] GetSharedSecretRaw();

		public abstract byte[] GetSharedSecretNormalized();

		public abstract void SetSecondValueBytes(byte[] value);

		public int GetKeySize()
		{
			return KeySize;
		}
	}
}
