using System;
using QuadeRix;

namespace HttpOpsl
{
	/// <summary>
	/// The RSA signer HashComputer runs for RSA-SHA1 (HttpOperation.cs's ConfigSession, ported onto 017's
	/// RsaCryptoProcessor and CertificateRecord, with the members HashComputer calls): the text to sign,
	/// the hash (0 SHA-1, 2 SHA-256), the signing certificate's store, store type name, store password and
	/// subject; Commit signs and GetKeyBytes gives the signature. Errors come as MelmeTroException.
	/// </summary>
	internal class ConfigSession : IDisposable
	{
		private static readonly string[] StoreTypes = { "USER", "MACHINE", "PFXFILE", "PFXBLOB", "JKSFILE", "JKSBLOB",
			"PEMKEY_FILE", "PEMKEY_BLOB", "PUBLIC_KEY_FILE", "PUBLIC_KEY_BLOB", "SSHPUBLIC_KEY_BLOB", "P7BFILE", "P7BBLOB",
			"SSHPUBLIC_KEY_FILE", "PPKFILE", "PPKBLOB", "XMLFILE", "XMLBLOB" };

		private RsaCryptoProcessor rsa;

		public ConfigSession()
		{
			try
			{
				rsa = new RsaCryptoProcessor(null, new object());
				rsa.SetHashAlgorithmId(2);
			}
			catch (ConnectionException)
			{
			}
		}

		public void Dispose()
		{
			if (rsa != null)
			{
				rsa.Dispose();
				rsa = null;
			}
		}

		private static void Run(Action action)
		{
			try
			{
				action();
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroException(e);
			}
		}

		/// <summary>A new empty certificate: call first, the store settings below go into it.</summary>
		public void Reset() { Run(() => rsa.SetCertificate(new CertificateRecord())); }

		/// <summary>The certificate store (its name, path or blob).</summary>
		public void SetKeyName(string x) { Run(() => rsa.GetCertificate().SetStoreData(QuadeRix.EncodingHelper.EncodeDefault(x))); }

		public void SetPassword(string x) { Run(() => rsa.GetCertificate().SetStorePath(x)); }

		/// <summary>The store type by name (USER, PFXFILE, PEMKEY_FILE ...), case-insensitive.</summary>
		public void SetKeyFormat(string x)
		{
			if (x == null)
				throw new MelmeTroException("The Enum string value can't be null.");
			int type = Array.IndexOf(StoreTypes, x.ToUpperInvariant());
			if (type < 0)
				throw new MelmeTroException("The Enum string value '" + x + "' is invalid.");
			Run(() => rsa.GetCertificate().SetStoreType(type));
		}

		/// <summary>The subject of the certificate to load ("*" the first).</summary>
		public void SetKeyPath(string x) { Run(() => rsa.GetCertificate().LoadBySubject(x)); }

		public void SetMode(int x) { rsa.SetHashAlgorithmId(x); }

		public void SetKeyValue(string x) { Run(() => rsa.SetData(QuadeRix.EncodingHelper.EncodeWithCharset(x, rsa.GetSigningCertificate()))); }

		public void Commit() { Run(() => rsa.Sign()); }

		public byte[] GetKeyBytes() { return rsa.GetSignature(); }
	}
}
