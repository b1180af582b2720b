/*
 * Declares a certificate and key store. It saves and finds certificates by subject or key, loads
 * raw keys and certificate chains, exports public and private key text, imports passwords and key
 * blobs, loads store data, and resets. A native handle can be read and replaced through
 * GetNativeHandle and SetNativeHandle, and a comment can be set and then read back per name.
 */
using System;

namespace SmtpOpsu
{
	internal interface ICertificateStore
	{
		/// <summary>
		/// SaveCertificateAs takes exactly the same parameter list, in the same order, so callers
		/// can switch between the two without reordering arguments.
		/// </summary>
		void SaveCertificate(String storeName, int storeType, int keyType, int keyLength, Certificate certificate, MessageData data, ExtendedArrayList items, String subject, int validity, String password);

		void WriteCertificates(CertificateStore store);

		void SetComment(String comment);

		MessageData FindCertificateByKey(String storeName, byte[] key);

		MessageData FindCertificate(String storeName, String subject);

		byte[] LoadRawKey(String name);

		Certificate[] GetCertificateChain(String name);

		IntPtr GetNativeHandle();

		int GetKeyType();

		String ExportPrivateKeyText(String name, String password);

		bool HasPrivateKey(String name);

		String GetCommentText(String name);

		IPrivateKey GetKeyHandle(String name, String password);

		String ExportPublicKeyText(String name, byte[] key);

		IKeyHandle FindCertificateForKey(String name, byte[] key);

		void ImportPassword(String name, String user, String password, int flags);

		void ImportKeyBlob(byte[] blob, String name, String password, int flags);

		void SaveCertificateAs(String storeName, int storeType, int keyType, int keyLength, Certificate certificate, MessageData data, ExtendedArrayList items, String subject, int validity, String password);

		void Load(int storeType, byte[] data, String password);

		void Reset();

		void SetNativeHandle(IntPtr handle);

		String ExportEncrypted(byte[] data, Int64 serial, int keyType, int flags, String password);
	}
}
