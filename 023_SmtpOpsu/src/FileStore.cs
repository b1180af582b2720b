using System;

namespace SmtpOpsu
{
	/// <summary>
	/// The store handler taken when the platform security API is in use (CodecBase.UsePlatformSecurityApi,
	/// on Windows): the system stores (types 0, 1) open through X509Store (RegistryStoreHandler),
	/// PKCS#12 files (types 2, 3) and the other file types (6 and up) through the managed handlers;
	/// every call goes to the handler of the type loaded.
	/// </summary>
	internal sealed class FileStore : ICertificateStore
	{
		/// <summary>The RSA key PaddedRsa holds: modulus, private exponent, Q, InverseQ, DQ, and whether the key size is checked.</summary>
		internal struct KeyParts
		{
			internal BigNum modulus;
			internal BigNum privateExponent;
			internal BigNum primeQ;
			internal BigNum inverseQ;
			internal BigNum exponentQ;
			internal bool checkKeySize;
		}

		private ICertificateStore inner = new RegistryStoreHandler();

		public void Load(int storeType, byte[] data, string password)
		{
			inner = storeType == 0 || storeType == 1 ? (ICertificateStore)new RegistryStoreHandler()
				: storeType == 2 || storeType == 3 ? new Pkcs12CertificateStore()
				: storeType >= 6 ? new CertificateStore2() : null;
			if (inner == null)
			{
				throw new SmtpException(271, "Store type not supported.");
			}
			inner.Load(storeType, data, password);
		}

		public void SaveCertificate(string storeName, int storeType, int keyType, int keyLength, Certificate certificate, MessageData data, ExtendedArrayList items, string subject, int validity, string password) { inner.SaveCertificate(storeName, storeType, keyType, keyLength, certificate, data, items, subject, validity, password); }
		public void SaveCertificateAs(string storeName, int storeType, int keyType, int keyLength, Certificate certificate, MessageData data, ExtendedArrayList items, string subject, int validity, string password) { inner.SaveCertificateAs(storeName, storeType, keyType, keyLength, certificate, data, items, subject, validity, password); }
		public void WriteCertificates(CertificateStore store) { inner.WriteCertificates(store); }
		public void SetComment(string comment) { inner.SetComment(comment); }
		public MessageData FindCertificateByKey(string storeName, byte[] key) { return inner.FindCertificateByKey(storeName, key); }
		public MessageData FindCertificate(string storeName, string subject) { return inner.FindCertificate(storeName, subject); }
		public byte[] LoadRawKey(string name) { return inner.LoadRawKey(name); }
		public Certificate[] GetCertificateChain(string name) { return inner.GetCertificateChain(name); }
		public IntPtr GetNativeHandle() { return inner.GetNativeHandle(); }
		public int GetKeyType() { return inner.GetKeyType(); }
		public string ExportPrivateKeyText(string name, string password) { return inner.ExportPrivateKeyText(name, password); }
		public bool HasPrivateKey(string name) { return inner.HasPrivateKey(name); }
		public string GetCommentText(string name) { return inner.GetCommentText(name); }
		public IPrivateKey GetKeyHandle(string name, string password) { return inner.GetKeyHandle(name, password); }
		public string ExportPublicKeyText(string name, byte[] key) { return inner.ExportPublicKeyText(name, key); }
		public IKeyHandle FindCertificateForKey(string name, byte[] key) { return inner.FindCertificateForKey(name, key); }
		public void ImportPassword(string name, string user, string password, int flags) { inner.ImportPassword(name, user, password, flags); }
		public void ImportKeyBlob(byte[] blob, string name, string password, int flags) { inner.ImportKeyBlob(blob, name, password, flags); }
		public void Reset() { inner.Reset(); }
		public void SetNativeHandle(IntPtr handle) { inner.SetNativeHandle(handle); }
		public string ExportEncrypted(byte[] data, long serial, int keyType, int flags, string password) { return inner.ExportEncrypted(data, serial, keyType, flags, password); }
	}
}
