using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace shared30l
{
	/// <summary>
	///  Internal Class Implementing PKI Cert Store
	/// </summary>
	internal sealed class CertificateStoreProvider : CryptoProviderBase, IArchive
	{
		private StringChecks	_cert		= null;

		private X509Store	_certStore	= null;

		private string		_fName		= CryptoProviderBase.emptyString;

		private string		_password	= CryptoProviderBase.emptyString;

		private byte[]		_salt		= CryptoProviderBase.emptyBytes;

		protected internal CertificateStoreProvider() : base(new object())
		{}

		/// <summary>
		///  Clean up
		/// </summary>
		public override void DisposeCore(bool checkState)
		{
			// The store is closed only when checkState is true.
			if (checkState)
				Flush();

			base.DisposeCore(checkState);
		}

		/// <summary>
		///  Open
		/// </summary>
		public void Send(int storeType, byte[] logicalStore, string password)
		{
			// Kept for Execute and Run, which protect the generated key with it.
			_password = password;

			// storeType 0 selects the current user's store and any other value the machine store;
			// the byte array is converted to the store name.
			_certStore = new X509Store(ArraySlicer.GetString(logicalStore), (storeType == 0 ? StoreLocation.CurrentUser : StoreLocation.LocalMachine));

			_certStore.Open(OpenFlags.ReadWrite);
		}

		/// <summary>
		///  Clean up
		/// </summary>
		public void Flush()
		{
			if (_certStore != null)
			{
				_certStore.Close();
				_certStore = null;
			}
		}

		/// <summary>
		///  Selects a certificate and reads its details
		/// </summary>
		public StringChecks OpenFile(string fName, byte[] password)
		{
			// _fName and _salt are kept because Rename and Fetch read them later, so OpenFile must
			// run before either.
			X509Certificate2 cert = null;
			_fName = fName;
			_salt = ArraySlicer.Copy(password);

			foreach (X509Certificate2 aCert in _certStore.Certificates)
			{
				bool ok = false;

				// The last matching certificate wins. An exact subject match or a matching
				// exported certificate can replace an earlier pick, but the partial subject test
				// applies only while nothing has been picked yet. An empty fName skips both name
				// tests, so only the password bytes can match.
				if (!ok && _fName.Length > 0 && _fName == aCert.Subject)
					ok = true;

				if (!ok && cert == null && _fName.Length > 0 && PemKeyFormatter.ContainsAlgorithm(_fName, aCert.Subject))
					ok = true;

				if (!ok && ArraySlicer.AreEqual(PemKeyFormatter.UnwrapKeyData(password), aCert.Export(X509ContentType.Cert)))
					ok = true;

				// If found then assign it
				if (ok)
					cert = aCert;
			}

			// A fresh empty result is returned when nothing matched, and it replaces any earlier
			// result held in _cert.
			_cert = new StringChecks();
			if (cert == null)
				return _cert;

			_cert.SetRawData(ArraySlicer.Copy(cert.RawData));
			_cert.SetValidFrom(FormatValidFrom(cert));
			_cert.SetValidTo  (FormatValidTo(cert));

			_cert.SetExtensions(GetExtensions(cert));

			_cert.SetIssuer(ReverseNameOrder(cert.Issuer));
			_cert.SetFriendlyName(GetFriendlyName(cert));
			_cert.SetHashAlgorithm(GetHashAlgorithmName(cert));
			_cert.SetKeySize(cert.PublicKey.Key.KeySize);
			_cert.SetHasPrivateKey(cert.HasPrivateKey);
			_cert.SetSignatureAlgorithm(GetSignatureAlgorithmName(cert));
			_cert.SetSubject(ReverseNameOrder(cert.Subject));

			_cert.SetMd5 (PemKeyFormatter.ComputeFingerprint("MD5",  cert.RawData));
			_cert.SetSha1(PemKeyFormatter.ComputeFingerprint("SHA1", cert.RawData));

			_cert.SetVersion(GetVersionText(cert));

			return _cert;
		}

		/// <summary>
		/// Reverses the order of the parts of a distinguished name
		/// </summary>
		private string ReverseNameOrder(string name)
		{
			// Splits on ", " and prepends each part, so "CN=a, O=b, C=c" becomes "C=c, O=b, CN=a".
			// Trailing commas are trimmed from each part, and an empty name yields "".
			string[] parts = name.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
			name = "";

			foreach (string part in parts)
			{
				string item;
				// The first part gets no separator because it ends up last.
				if (name.Length <= 0)
					item = part.Trim(new char[] { ',' });
				else
					item = String.Concat(part.Trim(new char[] { ',' }), ", ");

				name = String.Concat(item, name);
			}

			return name;
		}

		/// <summary>
		/// Removes the certificates whose Subject or Friendly Name equals certOwner from the X509Store
		/// </summary>
		/// <param name="certOwner">Member name that will match Subject or Friendly Name of the cert to delete</param>
		public void Unregister(string certOwner)
		{
			// Removes every certificate whose friendly name or subject equals certOwner, not just
			// the first.
			foreach (X509Certificate2 aCert in _certStore.Certificates)
			{
				if (certOwner == aCert.FriendlyName || certOwner == aCert.Subject)
					_certStore.Remove(aCert);
			}
		}

		/// <summary>
		/// Gets the certificate issue date
		/// </summary>
		/// <param name="cert">Certificate from which the issue date is extracted</param>
		/// <returns>Formated issue date</returns>
		protected internal string FormatValidFrom(X509Certificate2 cert)
		{
			// Formatted in the current culture, so month abbreviations depend on it.
			return cert.NotBefore.ToString("dd-MMM-yyyy HH:mm:ss");
		}

		/// <summary>
		/// Gets the certificate expiration date
		/// </summary>
		/// <param name="cert">Certificate from which the expiration date is extracted</param>
		/// <returns>Formated expiration date</returns>
		protected internal string FormatValidTo(X509Certificate2 cert)
		{
			return cert.NotAfter.ToString("dd-MMM-yyyy HH:mm:ss");
		}

		/// <summary>
		/// Gets the certificate extensions
		/// </summary>
		/// <param name="cert">Certificate from which the extensions are extracted</param>
		/// <returns>List of extensions</returns>
		protected internal StringList GetExtensions(X509Certificate2 cert)
		{
			StringList list = new StringList();
			foreach (X509Extension ext in cert.Extensions)
				list.Add(new Attribute(ext.Oid.Value, ext.RawData));
			return list;
		}

		/// <summary>
		/// Gets the certificate friendly name
		/// </summary>
		/// <param name="cert">Certificate from which the friendly name is extracted</param>
		/// <returns>Certificate friendly name</returns>
		protected internal string GetFriendlyName(X509Certificate2 cert)
		{
			// Falls back to the subject when the certificate has no friendly name, so the result
			// is never empty for a certificate with a subject.
			string name = (cert.FriendlyName.Length > 0) ? cert.FriendlyName : cert.Subject;
			return name;
		}

		/// <summary>
		///  Exports an X.509 certificate's private key
		/// </summary>
		/// <param name="certOwner">Cert owner to match subject name or friendly name</param>
		public string Combine(string certOwner, string password)
		{
			X509Certificate2 cert = null;
			// As in the other owner lookups, the last certificate matching by friendly name or
			// subject is used.
			foreach (X509Certificate2 aCert in _certStore.Certificates)
			{
				if (certOwner == aCert.FriendlyName || certOwner == aCert.Subject)
				{
					cert = aCert;
				}
			}

			if (cert != null)
			{
				if (cert.PrivateKey is RSA)
				{
					// ExportParameters(true) needs an exportable private key.
					RSAParameters key = ((RSA)cert.PrivateKey).ExportParameters(true);

					RsaPrivateKeySequence	aKey	= new RsaPrivateKeySequence();
					((Asn1Int)aKey.Version).IntValue	= 0;
					// BigNumber(1, ...) reads each big-endian array as a positive magnitude.
					aKey.Modulus.Value			= new BigNumber(1, key.Modulus   ).ToByteArray();
					aKey.PublicExponent.Value	= new BigNumber(1, key.Exponent  ).ToByteArray();
					aKey.PrivateExponent.Value	= new BigNumber(1, key.D         ).ToByteArray();
					aKey.Prime1.Value			= new BigNumber(1, key.P         ).ToByteArray();
					aKey.Prime2.Value			= new BigNumber(1, key.Q         ).ToByteArray();
					aKey.Exponent1.Value		= new BigNumber(1, key.DP        ).ToByteArray();
					aKey.Exponent2.Value		= new BigNumber(1, key.DQ        ).ToByteArray();
					aKey.Coefficient.Value		= new BigNumber(1, key.InverseQ  ).ToByteArray();
					aKey.OtherPrimes.Enabled	= false;

					CertInfoSequence aKeyInfo = new CertInfoSequence();
					((Asn1Int)aKeyInfo.Version).IntValue				= 0;
					aKeyInfo.Extensions.Header.Value					= ObjectIdentifiers.RsaEncryption;
					((Asn1OctetString)aKeyInfo.Signature).Bytes		= aKey.GetEncoded();
					aKeyInfo.Policy.Enabled								= false;

					return ArraySlicer.GetString(ArraySlicer.PemEncode(aKeyInfo.GetEncoded(), "RSA PRIVATE KEY"));

				}
				else if (cert.PrivateKey is DSA)
				{
					// Returns an empty string when nothing matches or the key is neither RSA nor
					// DSA.
					DSAParameters key = ((DSACryptoServiceProvider)cert.PrivateKey).ExportParameters(true);

					SecureChannel2	aAlg	= new SecureChannel2();
					aAlg.Header.Value		= new BigNumber(1, key.P).ToByteArray();
					aAlg.Body.Value			= new BigNumber(1, key.Q).ToByteArray();
					aAlg.Trailer.Value		= new BigNumber(1, key.G).ToByteArray();

					ReportHelpers	aKey	= new ReportHelpers();
					aKey.Value				= new BigNumber(1, key.X).ToByteArray();

					CertInfoSequence aKeyPair	= new CertInfoSequence();

					((Asn1Int)aKeyPair.Version).IntValue			= 0;
					aKeyPair.Extensions.Header.Value				= ObjectIdentifiers.DsaKey;
					aKeyPair.Extensions.Body.SetEnabled(true);
					aKeyPair.Extensions.Body						= aAlg;
					((Asn1OctetString)aKeyPair.Signature).Bytes	= aKey.GetEncoded();
					aKeyPair.Policy.Enabled							= false;

					return ArraySlicer.GetString(ArraySlicer.PemEncode(aKeyPair.GetEncoded(), "DSA PRIVATE KEY"));
				}
			}

			return CryptoProviderBase.emptyString;
		}

		/// <summary>
		///  Determines if cert has private key
		/// </summary>
		/// <param name="intent">Cert owner to match subject name or friendly name</param>
		public bool Exists(string intent)
		{
			X509Certificate2 cert = null;
			foreach (X509Certificate2 aCert in _certStore.Certificates)
			{
				if (intent == aCert.FriendlyName || intent == aCert.Subject)
				{
					cert = aCert;
				}
			}

			// False both when no certificate matches and when the match has no private key.
			if (cert != null)
				return cert.HasPrivateKey;

			return false;
		}

		/// <summary>
		///  Gets the cert key container for a certificate
		/// </summary>
		/// <param name="intent">Cert owner to match subject name or friendly name</param>
		public string ReadText(string intent)
		{
			X509Certificate2 cert = null;
			foreach (X509Certificate2 aCert in _certStore.Certificates)
			{
				if (intent == aCert.FriendlyName || intent == aCert.Subject)
				{
					cert = aCert;
				}
			}

			if (cert != null)
			{
				// Prefers the private key's container and uses the public key's only when there is
				// no private key.
				return ((ICspAsymmetricAlgorithm)(cert.HasPrivateKey ? cert.PrivateKey : cert.PublicKey.Key)).CspKeyContainerInfo.KeyContainerName;
			}

			return CryptoProviderBase.emptyString;
		}

		/// <summary>
		/// Exports the certificate's public key
		/// </summary>
		/// <param name="certOwner">Cert owner to match subject name</param>
		/// <param name="keyData">Public key value to match</param>
		public string Compose(string certOwner, byte[] keyData)
		{
			X509Certificate2 cert = null;
			foreach (X509Certificate2 aCert in _certStore.Certificates)
			{
				bool ok = false;

				// Same selection rules as OpenFile: an exact subject or key-value match can
				// override an earlier pick, a partial subject match cannot.
				if (!ok && certOwner == aCert.Subject)
					ok = true;

				if (!ok && cert == null && PemKeyFormatter.ContainsAlgorithm(certOwner, aCert.Subject))
					ok = true;

				if (!ok && ArraySlicer.AreEqual(keyData, aCert.PublicKey.EncodedKeyValue.RawData))
					ok = true;

				if (ok)
					cert = aCert;
			}

			if (cert != null)
			{
				if (cert.PublicKey.Oid.Value == ObjectIdentifiers.RsaEncryption)
				{
					byte[] pubKey = cert.GetPublicKey();

					// The extra leading zero byte is the unused-bits count that opens DER BIT
					// STRING content; the key bits follow from index 1.
					byte[] pubData = new byte[pubKey.Length + 1];
					Array.Copy(pubKey, 0, pubData, 1, pubKey.Length);

					PublicKeyInfo	pubBER = new PublicKeyInfo();
					pubBER.Algorithm.Header.Value	= ObjectIdentifiers.RsaEncryption;
					pubBER.PublicKeyBits.Bytes		= pubData;

					return ArraySlicer.GetString(ArraySlicer.PemEncode(pubBER.GetEncoded(), "RSA PUBLIC KEY"));

				}
				else if (cert.PublicKey.Oid.Value == ObjectIdentifiers.DsaKey)
				{
					Asn1Object pKey	= new Asn1Object();
					// 48 is the DER tag of a SEQUENCE, which holds the DSA domain parameters.
					pKey.SetTag(48);
					pKey.DecodeBytes(cert.PublicKey.EncodedParameters.RawData);
					byte[] pubKey	= cert.GetPublicKey();

					byte[] pubData	= new byte[pubKey.Length + 1];
					Array.Copy(pubKey, 0, pubData, 1, pubKey.Length);

					PublicKeyInfo pubBER		= new PublicKeyInfo();
					pubBER.Algorithm.Header.Value		= ObjectIdentifiers.DsaKey;
					pubBER.Algorithm.Body.Enabled		= true;
					pubBER.Algorithm.Body.Tag			= 48;
					pubBER.Algorithm.Body				= pKey;
					pubBER.PublicKeyBits.Bytes			= pubData;

					return ArraySlicer.GetString(ArraySlicer.PemEncode(pubBER.GetEncoded(), "DSA PUBLIC KEY"));
				}
			}

			// Returned when no certificate matches or its key is neither RSA nor DSA.
			return CryptoProviderBase.emptyString;
		}

		/// <summary>
		/// Determines the key algorithm name
		/// </summary>
		/// <param name="cert">Certificate to use when determining the key algorithm</param>
		protected internal string GetHashAlgorithmName(X509Certificate2 cert)
		{
			string algorithm = cert.GetKeyAlgorithm();
			string res;

			if (algorithm == ObjectIdentifiers.RsaEncryption)
				res = Certificate.ServerAuthOid;
			else if (algorithm == ObjectIdentifiers.DsaKey)
				res = Certificate.ClientAuthOid;
			else
				res = "";

			return res;
		}

		/// <summary>
		/// Determines the algorithm type
		/// </summary>
		/// <param name="cert">Certificate to use when determining the algorithm type</param>
		protected internal string GetSignatureAlgorithmName(X509Certificate2 cert)
		{
			// Unrecognised algorithms come back as their dotted OID string.
			string res;

			if (cert.SignatureAlgorithm.Value == ObjectIdentifiers.OiwSha1WithRsa)
				res = "sha1RSA";
			else if (cert.SignatureAlgorithm.Value == ObjectIdentifiers.Sha1WithRsa)
				res = "RSA_SHA1RSA";
			else if (cert.SignatureAlgorithm.Value.Equals(ObjectIdentifiers.DsaSignatureWithSha1))
				res = "DATA_STRUCTURE";
			else
				res = cert.SignatureAlgorithm.Value;

			return res;
		}

		/// <summary>
		/// Determines the certificate version
		/// </summary>
		/// <param name="cert">Certificate to use when determining the version</param>
		protected internal string GetVersionText(X509Certificate2 cert)
		{
			// Versions other than 1 to 3 give an empty string.
			switch (cert.Version)
			{
			case 1:	return "V1";
			case 2:	return "V2";
			case 3:	return "V3";
			default:
				return "";
			}
		}

		/// <summary>
		/// Passes every certificate of the store to a sink
		/// </summary>
		/// <param name="pemCert">Sink receiving the loaded certificates</param>
		public void Register(CertificateSink pemCert)
		{
			byte[] certBlob;
			Certificate thePkiCert;

			// Each certificate is passed to the sink PEM encoded, together with the details parsed
			// from that encoding.
			for (int i = 0; i < _certStore.Certificates.Count; i++)
			{
				certBlob	= ArraySlicer.PemEncode(_certStore.Certificates[i].RawData, "CERTIFICATE");
				thePkiCert	= new Certificate(certBlob);
				pemCert.Add(certBlob, thePkiCert.GetKeyPassword(), thePkiCert.GetIssuerName(), thePkiCert.GetSerialNumber(), thePkiCert.HasStoredData());
			}
		}

		/// <summary>
		/// Gets the private key of an x509 certificate
		/// </summary>
		/// <param name="certOwner">Cert owner to match subject name or friendly name</param>
		/// <param name="password">Password of the key</param>
		public PrivateKey Lookup(string certOwner, string password)
		{
			// Returns null when no certificate matches or its private key is neither RSA nor DSA.
			X509Certificate2 cert = null;
			foreach (X509Certificate2 aCert in _certStore.Certificates)
			{
				if (certOwner == aCert.FriendlyName || certOwner == aCert.Subject)
				{
					cert = aCert;
				}
			}

			if (cert != null)
			{
				if (cert.PrivateKey is RSA)
				{
					RSAParameters key = ((RSA)cert.PrivateKey).ExportParameters(true);

					KeyEntry entry = new RsaPrivateKeySpec(new BigNumber(1, key.Modulus), new BigNumber(1, key.Exponent), new BigNumber(1, key.D), new BigNumber(1, key.P), new BigNumber(1, key.Q), new BigNumber(1, key.DP), new BigNumber(1, key.DQ), new BigNumber(1, key.InverseQ));
					PrivateKeyProvider provider = PrivateKeyProvider.Create("RSA");
					return provider.CreateSigner(entry);
				}
				else if (cert.PrivateKey is DSA)
				{
					DSAParameters key = ((DSA)cert.PrivateKey).ExportParameters(true);

					KeyEntry entry = new DsaPrivateParams(new BigNumber(1, key.X), new BigNumber(1, key.P), new BigNumber(1, key.Q), new BigNumber(1, key.G));
					PrivateKeyProvider provider = PrivateKeyProvider.Create("DSA");
					return provider.CreateSigner(entry);
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the public key of an x509 certificate
		/// </summary>
		/// <param name="certOwner">Cert owner to match subject name</param>
		/// <param name="keyData">Public key value to match</param>
		public KeyExchange Load(string certOwner, byte[] keyData)
		{
			X509Certificate2 cert = null;
			foreach (X509Certificate2 aCert in _certStore.Certificates)
			{
				bool ok = false;

				if (!ok && certOwner == aCert.Subject)
					ok = true;

				if (!ok && cert == null && PemKeyFormatter.ContainsAlgorithm(certOwner, aCert.Subject))
					ok = true;

				if (!ok && ArraySlicer.AreEqual(keyData, aCert.PublicKey.EncodedKeyValue.RawData))
					ok = true;

				if (ok)
					cert = aCert;
			}

			if (cert != null)
			{
				// Only CSP-backed public keys are converted; any other key type yields null.
				if (cert.PublicKey.Key is RSACryptoServiceProvider)
				{
					RSAParameters key = ((RSACryptoServiceProvider)cert.PublicKey.Key).ExportParameters(false);

					BigNumber modulus	= new BigNumber(1, key.Modulus);
					BigNumber exponent	= new BigNumber(1, key.Exponent);
					KeyEntry entry = new CertificatePair(modulus, exponent);
					PrivateKeyProvider provider = PrivateKeyProvider.Create("RSA");
					return provider.CreateKeyExchange(entry);
				}
				else if (cert.PublicKey.Key is DSACryptoServiceProvider)
				{
					DSAParameters key = ((DSACryptoServiceProvider)cert.PublicKey.Key).ExportParameters(false);

					BigNumber y	= new BigNumber(1, key.Y);
					BigNumber p	= new BigNumber(1, key.P);
					BigNumber q	= new BigNumber(1, key.Q);
					BigNumber g	= new BigNumber(1, key.G);
					KeyEntry entry = new DsaKeySpec(y, p, q, g);
					PrivateKeyProvider provider = PrivateKeyProvider.Create("DSA");
					return provider.CreateKeyExchange(entry);
				}
			}

			return null;
		}

		public IntPtr GetHandle()
		{
			throw new ServiceException(702, "Functionality not available");
		}

		public void Release(IntPtr handle)
		{
			throw new ServiceException(702, "Functionality not available");
		}

		public int GetCount()
		{
			// Always -1; this provider reports no count.
			return -1;
		}

		/// <summary>
		/// Lists a certificate together with its issuer chain
		/// </summary>
		/// <param name="certOwner">Cert owner to match subject name or friendly name</param>
		public Certificate[] ListItems(string certOwner)
		{
			StringList list = new StringList();
			X509Certificate2 cert = null;
			foreach (X509Certificate2 aCert in _certStore.Certificates)
			{
				if (certOwner == aCert.FriendlyName || certOwner == aCert.Subject)
				{
					cert = aCert;
				}
			}

			if (cert != null)
			{
				byte[] certBlob = ArraySlicer.PemEncode(cert.RawData, "CERTIFICATE");
				list.Add(new Certificate(certBlob));
				AddIssuerChain(cert.Subject, cert.Issuer, list);
			}

			return (Certificate[])list.ToArray(typeof(Certificate));
		}

		/// <summary>
		/// Adds the issuers of a certificate found in the user and machine stores
		/// </summary>
		private void AddIssuerChain(string subject, string issuer, StringList chain)
		{
			// A self-signed certificate ends the chain.
			if (subject == issuer)
				return;

			CertificateSink sink = new CertificateSink(null, new object());

			// Current-user stores are searched before machine stores, and the first certificate
			// whose subject equals the issuer is taken.
			string[] userStores = ArraySlicer.Split(sink.GetUserStoreNames(), "\r\n", true, false);
			for (int i = 0; i < userStores.Length; i++)
			{
				X509Store store = new X509Store(userStores[i], StoreLocation.CurrentUser);
				store.Open(OpenFlags.ReadOnly);
				foreach (X509Certificate2 aCert in store.Certificates)
				{
					if (issuer == aCert.Subject)
					{
						byte[] certBlob = ArraySlicer.PemEncode(aCert.RawData, "CERTIFICATE");
						// Each store is closed before recursing, so no store stays open across
						// levels.
						store.Close();
						chain.Add(new Certificate(certBlob));
						AddIssuerChain(aCert.Subject, aCert.Issuer, chain);
						return;
					}
				}
				// When no store holds the issuer, the chain ends with what has been collected.
				store.Close();
			}

			string[] machineStores = ArraySlicer.Split(sink.GetMachineStoreNames(), "\r\n", true, false);
			for (int i = 0; i < machineStores.Length; i++)
			{
				X509Store store = new X509Store(machineStores[i], StoreLocation.LocalMachine);
				store.Open(OpenFlags.ReadOnly);
				foreach (X509Certificate2 aCert in store.Certificates)
				{
					if (issuer.Equals(aCert.Subject))
					{
						byte[] certBlob = ArraySlicer.PemEncode(aCert.RawData, "CERTIFICATE");
						store.Close();
						chain.Add(new Certificate(certBlob));
						AddIssuerChain(aCert.Subject, aCert.Issuer, chain);
						return;
					}
				}
				store.Close();
			}
		}

		/// <summary>
		///  Creates a cert/key and installs it in the store
		/// </summary>
		public void Execute(string subject, int keyType, int keySize, Certificate issuer, StringChecks info, StringList extensions, string format, int validity)
		{
			byte[] certBlob = PemKeyFormatter.BuildEncryptedKeyBlob(subject, keyType, _password, keySize, issuer, info, extensions, validity);
			X509Certificate2 cert;

			// An empty or null password is passed as null, so the PFX blob is opened without a
			// password.
			if ((_password ?? "").Length > 0)
				cert = new X509Certificate2(certBlob, _password, X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
			else
				cert = new X509Certificate2(certBlob, (string)null, X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);

			// Reopened here and closed afterwards, so the store is left closed when this returns.
			_certStore.Open(OpenFlags.ReadWrite);
			_certStore.Add(cert);

			// Clean-up
			_certStore.Close();
		}

		/// <summary>
		///  Exports the matching certs/keys to a file
		/// </summary>
		/// <param name="fileName">File to wich the certificate is exported</param>
		/// <param name="alt_password">Password of the exported file</param>
		public void Rename(string fileName, string alt_password)
		{
			_certStore.Open(OpenFlags.ReadWrite);
			X509Certificate2Collection matches = new X509Certificate2Collection();
			foreach (X509Certificate2 cert in _certStore.Certificates)
			{
				// "*" exports every certificate; otherwise the subject is matched against the name
				// given to the last OpenFile.
				if (_fName == "*" || PemKeyFormatter.ContainsAlgorithm(_fName, cert.Subject))
				{
					matches.Add(cert);
				}
			}

			// No file is written when nothing matches. An empty alt_password exports without a
			// password.
			if (matches.Count > 0)
				File.WriteAllBytes(fileName, matches.Export(X509ContentType.Pfx, (alt_password.Length == 0 ? null : alt_password)));

			// Clean-up
			_certStore.Close();
		}

		/// <summary>
		///  Installs a cert/key file
		/// </summary>
		/// <param name="fileName">File to be installed</param>
		/// <param name="password">Password of the file</param>
		public void Save(string fileName, string password, string format, int flags)
		{
			_certStore.Open(OpenFlags.ReadWrite);
			// Keys are persisted and exportable so Combine and Lookup can later export them.
			X509Certificate2 cert = new X509Certificate2(File.ReadAllBytes(fileName), (password.Length == 0 ? null : password), X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
			_certStore.Add(cert);
			_certStore.Close();
		}

		/// <summary>
		///  Creates a cert/key and installs it in the store
		/// </summary>
		public void Run(string subject, int keyType, int keySize, Certificate issuer, StringChecks info, StringList extensions, string format, int validity)
		{
			byte[] certBlob = PemKeyFormatter.BuildEncryptedKeyBlob(subject, keyType, _password, keySize, issuer, info, extensions, validity);
			X509Certificate2 cert;

			if ((_password ?? "").Length > 0)
				cert = new X509Certificate2(certBlob, _password, X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
			else
				cert = new X509Certificate2(certBlob, (string)null, X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);

			_certStore.Open(OpenFlags.ReadWrite);
			_certStore.Add(cert);

			// Clean-up
			_certStore.Close();
		}

		/// <summary>
		///  Issues a signed certificate for a certificate request
		/// </summary>
		/// <param name="request">Pem formatted certificate request</param>
		/// <param name="serialNumber">Serial number of the new certificate</param>
		/// <param name="validDays">Number of days the certificate is valid</param>
		public string Fetch(byte[] request, long serialNumber, int validDays)
		{
			byte[] requestBlob = ArraySlicer.PemDecode(request, "NEW CERTIFICATE REQUEST");
			CertificateChainBuilder csr = new CertificateChainBuilder();
			csr.DecodeBytes(requestBlob);

			Asn1Int version = new Asn1Int();
			// X.509 encodes version 3 as the integer 2.
			version.IntValue = 2;

			SignedAttributes newCert = new SignedAttributes();
			newCert.Tbs.Version.Content						= version;
			newCert.Tbs.SerialNumber.Value					= new BigNumber(1, ArraySlicer.FromInt64(serialNumber)).ToByteArray();
			newCert.Tbs.SignatureAlgorithm.Header.Value		= ObjectIdentifiers.Sha1WithRsa;
			// The issuer name comes from the fName passed to OpenFile, so OpenFile must run first.
			newCert.Tbs.Issuer.Names						= PemKeyFormatter.ParseAttributes(_fName);
			// NotBefore and NotAfter use separate clock reads, so the validity span can exceed
			// validDays by the time between them.
			newCert.Tbs.Validity.NotBefore.TimeText			= PemKeyFormatter.FormatUtcTime(DateTime.UtcNow);

			DateTime now = DateTime.UtcNow;
			newCert.Tbs.Validity.NotAfter.TimeText			= PemKeyFormatter.FormatUtcTime(now.AddDays(validDays));
			newCert.Tbs.Subject								= csr.Validator.Subject;
			newCert.Tbs.PublicKeyInfo.Algorithm.Header.Value	= ObjectIdentifiers.RsaEncryption;
			newCert.Tbs.PublicKeyInfo.PublicKeyBits			= csr.Validator.PublicKeyInfo.PublicKeyBits;
			newCert.Signature.Header.Value					= ObjectIdentifiers.Sha1WithRsa;

			// Both lookups rely on _cert and _salt from OpenFile; a null signer means no usable
			// private key, and no certificate is produced.
			IChunkSource signer		= (IChunkSource)Lookup(_cert.GetFriendlyName(), _password);
			IPayloadSource publicKey	= (IPayloadSource)Load(_fName, _salt);

			if (signer == null)
				return null;

			RSAParameters key = default(RSAParameters);
			// Public parts are filled first and then overwritten by the private key's values when
			// the signing certificate has one.
			if (Compose(_fName, _salt).Length > 0)
			{
				key.Modulus		= ToBytes(publicKey.GetHeader());
				key.Exponent	= ToBytes(publicKey.GetPayload());
			}

			if (Exists(_cert.GetFriendlyName()))
			{
				key.Modulus	= ToBytes(signer.GetHeader());
				key.D		= ToBytes(signer.GetChunk());

				// Only a signer exposing CRT parts supplies the exponent, primes and CRT values;
				// otherwise those fields stay unset.
				if (signer is ISegmentSource)
				{
					ISegmentSource parts = (ISegmentSource)signer;
					key.Exponent	= ToBytes(parts.GetHead());
					key.P			= ToBytes(parts.GetBody());
					key.Q			= ToBytes(parts.GetTail());
					key.DP			= ToBytes(parts.GetMeta());
					key.DQ			= ToBytes(parts.GetIndex());
					key.InverseQ	= ToBytes(parts.GetSpan());
				}
			}

			Pkcs1Rsa rsa = new Pkcs1Rsa();
			rsa.ImportParameters(key);
			byte[] signature = rsa.SignHash(newCert.Tbs.GetEncoded(), new Sha1Hasher());

			if (signature != null && signature.Length > 0)
			{
				// Prefixed with a zero unused-bits byte, as for the public key bits above.
				byte[] bits = new byte[signature.Length + 1];
				Array.Copy(signature, 0, bits, 1, signature.Length);
				newCert.Extras.Bytes = bits;
			}
			else
				newCert.Extras.Bytes = signature;

			return ArraySlicer.GetString(ArraySlicer.PemEncode(newCert.GetEncoded(), "CERTIFICATE"));
		}

		/// <summary>
		///  Links an existing key container to a cert and installs the cert
		/// </summary>
		/// <param name="pem">Pem formatted cert blob</param>
		/// <param name="containerName">Container for cert/key</param>
		/// <param name="providerName">Cryptographic Service Provider name</param>
		/// <param name="keyNo">Key number in the container</param>
		public void Store(byte[] pem, string containerName, string providerName, int keyNo)
		{
			CspKeyContainerInfo kInfo = new CspKeyContainerInfo(new CspParameters(1, providerName, containerName));
			// Without this check the RSACryptoServiceProvider constructor would create a new key
			// in a missing container instead of failing.
			if (!kInfo.Accessible)
				throw new ServiceException(221, "Could not find key: a key with that name does not exist.");

			CspParameters cspInfo = new CspParameters(1, providerName, containerName);
			cspInfo.KeyNumber = keyNo;

			RSACryptoServiceProvider kpInfo = new RSACryptoServiceProvider(cspInfo);
			byte[] certBlob = ArraySlicer.PemDecode(pem, "CERTIFICATE");
			X509Certificate2 cert = new X509Certificate2(certBlob);

			// Binds the existing container's key to the certificate before it is added, so the
			// store entry refers to that container.
			cert.PrivateKey = kpInfo;

			_certStore.Open(OpenFlags.ReadWrite);
			_certStore.Add(cert);

			// Clean-up
			_certStore.Close();
		}

		private static byte[] ToBytes(BigNumber value)
		{
			// Null passes through so unset key parts stay null in RSAParameters.
			if (value == null)
				return null;

			return value.ToByteArray();
		}
	}
}
