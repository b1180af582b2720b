using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace QuadeRix {
	/// <summary>
	/// Certificate operations on a Windows certificate store
	/// </summary>
	internal sealed class CertificateStore2 : SessionBase, IFileSession {
		// Details of the certificate found last
		private ConnectionSettings14 certificateInfo;

		// Open certificate store
		private X509Store store;

		// Lookup parameters of the last search, and the certificate it found
		private string lookupSubject;
		private byte[] lookupKeyData;
		private X509Certificate2 lookupFound;

		// The certificate ImportGenerated made last on this thread, with its private key: the
		// lookup that follows it finds this one, as the store may name its subject otherwise (a
		// value with "=" quoted) and keep it without its key (Mono's store does).
		[ThreadStatic] private static X509Certificate2 generated;

		// Store password
		private CDataMySqlProvider.ProviderInfo storePassword = new CDataMySqlProvider.ProviderInfo();

		public CertificateStore2() : base(new object())
		{
		}

		public override void DisposeManaged(bool disposing) {
			if (disposing) {
				// Close the cert store
				CloseStore();
			}
			base.DisposeManaged(disposing);
		}

		#region Methods
		/// <summary>
		/// Open certificate store
		/// </summary>
		public void OpenStore(int location, byte[] name, string password) {
			storePassword.Value = password;
			store = new X509Store(EncodingHelper.DecodeBytesToText(name), location == 0 ? StoreLocation.CurrentUser : StoreLocation.LocalMachine);
			store.Open(OpenFlags.ReadWrite);
		}

		/// <summary>
		/// Close certificate store
		/// </summary>
		public void CloseStore() {
			if (store != null) {
				store.Close();
				store = null;
			}
		}

		public ConnectionSettings14 Lookup(string subject, byte[] keyData) {
			return FindCertificate("", "", subject, keyData);
		}

		public ConnectionSettings14 Lookup(string issuer, string serialNumber) {
			return FindCertificate(issuer, serialNumber, "", null);
		}

		/// <summary>
		/// Retrieve certificate info
		/// </summary>
		/// <param name="issuer">Issuer name</param>
		/// <param name="serialNumber">Serial number</param>
		/// <param name="subject">Subject name</param>
		/// <param name="keyData">Certificate data</param>
		/// <returns>Certificate details</returns>
		public ConnectionSettings14 FindCertificate(string issuer, string serialNumber, string subject, byte[] keyData) {
			X509Certificate2 found = null;
			// The lookup subject and key data are saved so that ExportToFile and
			// CreateCertificateRequest later act on this same search.
			lookupSubject = subject;
			lookupKeyData = EncodingHelper.CopyBytes(keyData);

			foreach (X509Certificate2 cert in store.Certificates) {
				// When both issuer and serial number are given, only that exact pair is tested and
				// the subject and key checks are skipped for every certificate.
				if (issuer.Length > 0 && serialNumber.Length > 0) {
					if (issuer == cert.Issuer && serialNumber == cert.SerialNumber)
						found = cert;
				}
				else if (subject.Length > 0 && subject == cert.Subject) {
					found = cert;
				}
				else if (found == null && subject.Length > 0 && CryptoKeyCodec.IsInDnList(subject, cert.Subject)) {
					found = cert;
				}
				else if (EncodingHelper.BytesEqual(CryptoKeyCodec.DecryptPrivateKeyBlob(keyData), cert.Export(X509ContentType.Cert))) {
					found = cert;
				}
			}

			if (generated != null) {
				found = generated;
				generated = null;
			}
			lookupFound = found;

			// A fresh result object is always stored, so a failed search leaves an empty
			// certificateInfo rather than the previous one.
			certificateInfo = new ConnectionSettings14();
			if (found == null)
				return certificateInfo;

			// The hashes below are taken over the full DER certificate, so they equal the usual
			// MD5, SHA-1 and SHA-256 thumbprints.
			certificateInfo.SetData(EncodingHelper.CopyBytes(found.RawData));
			certificateInfo.SetLabel(FormatValidFrom(found));
			certificateInfo.SetUserName(FormatValidTo(found));
			certificateInfo.SetItems(GetExtensions(found));
			certificateInfo.SetTitle(ReverseNameOrder(found.Issuer));
			certificateInfo.SetOwner(GetFriendlyName(found));
			certificateInfo.SetNote(GetKeyAlgorithm(found));
			certificateInfo.SetSequence(found.PublicKey.Key.KeySize);
			certificateInfo.SetHost(found.SerialNumber);
			certificateInfo.SetPath(GetSignatureAlgorithm(found));
			certificateInfo.SetUser(ReverseNameOrder(found.Subject));
			certificateInfo.SetPassword(CryptoKeyCodec.ComputeHashHex("MD5", found.RawData));
			certificateInfo.SetDomain(CryptoKeyCodec.ComputeHashHex("SHA1", found.RawData));
			certificateInfo.SetHint(CryptoKeyCodec.ComputeHashHex("SHA256", found.RawData));
			certificateInfo.SetTag(GetVersion(found));
			certificateInfo.SetKey(found.FriendlyName);
			return certificateInfo;
		}

		/// <summary>
		/// Reverses the order of DN parts, for example "CN=a, O=b, C=c" becomes "C=c, O=b, CN=a".
		/// Parts are split only on comma followed by a space, and empty entries are dropped.
		/// </summary>
		private string ReverseNameOrder(string name) {
			string[] parts = name.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
			name = "";
			for (int index = 0; index < parts.Length; index++) {
				string part;
				// The first part kept is the last part of the output, so it gets no trailing
				// separator, and every later part is put in front with ", ".
				if (name.Length <= 0)
					part = parts[index].Trim(new char[] { ',' });
				else
					part = string.Concat(parts[index].Trim(new char[] { ',' }), ", ");
				name = string.Concat(part, name);
			}
			return name;
		}

		public void RemoveCertificate(string name) {
			// Every certificate whose friendly name or subject equals name is removed, not only
			// the first one found.
			foreach (X509Certificate2 cert in store.Certificates) {
				if (name == cert.FriendlyName || name == cert.Subject)
					store.Remove(cert);
			}
		}

		protected internal string FormatValidFrom(X509Certificate2 cert) {
			return DateTimeHelper.FormatNumericOffset(cert.NotBefore, "dd-MMM-yyyy HH:mm:ss");
		}

		protected internal string FormatValidTo(X509Certificate2 cert) {
			return DateTimeHelper.FormatNumericOffset(cert.NotAfter, "dd-MMM-yyyy HH:mm:ss");
		}

		protected internal ElementList GetExtensions(X509Certificate2 cert) {
			ElementList extensions = new ElementList();
			foreach (X509Extension ext in cert.Extensions) {
				extensions.Add(new BinaryPayload(ext.Oid.Value, ext.RawData, ext.Critical));
			}
			return extensions;
		}

		protected internal string GetFriendlyName(X509Certificate2 cert) {
			return cert.FriendlyName.Length > 0 ? cert.FriendlyName : cert.Subject;
		}

		/// <summary>
		/// When several certificates match name, the last one in store order is used. An empty
		/// string is returned when nothing matches or the key is neither RSA nor DSA.
		/// </summary>
		public string ExportPrivateKeyPem(string name, string password) {
			X509Certificate2 found = null;
			foreach (X509Certificate2 cert in store.Certificates) {
				if (name == cert.FriendlyName || name == cert.Subject)
					found = cert;
			}

			if (found != null) {
				if (found.PrivateKey is RSA) {
					RSAParameters rp = ((RSA)found.PrivateKey).ExportParameters(true);

					RsaPrivateKey2 rsaKey = new RsaPrivateKey2();
					rsaKey.Version.IntegerValue = 0;
					// BigNumber with sign 1 reads the parameter bytes as an unsigned magnitude, so
					// a set top bit does not turn the integer negative in the encoding.
					rsaKey.Modulus.content = new BigNumber(1, rp.Modulus).ToByteArray();
					rsaKey.PublicExponent.content = new BigNumber(1, rp.Exponent).ToByteArray();
					rsaKey.PrivateExponent.content = new BigNumber(1, rp.D).ToByteArray();
					rsaKey.Prime1.content = new BigNumber(1, rp.P).ToByteArray();
					rsaKey.Prime2.content = new BigNumber(1, rp.Q).ToByteArray();
					rsaKey.Exponent1.content = new BigNumber(1, rp.DP).ToByteArray();
					rsaKey.Exponent2.content = new BigNumber(1, rp.DQ).ToByteArray();
					rsaKey.Coefficient.content = new BigNumber(1, rp.InverseQ).ToByteArray();
					// With lengthKnown cleared, the optional otherPrimes field is left out, which
					// gives a two-prime RSA key structure.
					rsaKey.OtherPrimes.lengthKnown = false;

					EncryptedData pkey = new EncryptedData();
					pkey.Version.IntegerValue = 0;
					// 1.2.840.113549.1.1.1 is the rsaEncryption object identifier.
					pkey.Salt.ObjectId.Value = "1.2.840.113549.1.1.1";
					pkey.Content.content = rsaKey.Encode();
					pkey.Trailer.lengthKnown = false;

					return EncodingHelper.DecodeBytesToText(EncodingHelper.WrapWithLabel(pkey.Encode(), "RSA PRIVATE KEY"));
				}
				if (found.PrivateKey is DSA) {
					DSAParameters dp = ((DSACryptoServiceProvider)found.PrivateKey).ExportParameters(true);

					AlgorithmSequence dsaParam = new AlgorithmSequence();
					dsaParam.First.content = new BigNumber(1, dp.P).ToByteArray();
					dsaParam.Second.content = new BigNumber(1, dp.Q).ToByteArray();
					dsaParam.Third.content = new BigNumber(1, dp.G).ToByteArray();

					PatternMatcher dsaKey = new PatternMatcher();
					dsaKey.content = new BigNumber(1, dp.X).ToByteArray();

					EncryptedData pkey = new EncryptedData();
					pkey.Version.IntegerValue = 0;
					// 1.2.840.10040.4.1 is the DSA object identifier. The domain parameters p, q
					// and g go into the algorithm parameters and only x goes into the content.
					pkey.Salt.ObjectId.Value = "1.2.840.10040.4.1";
					pkey.Salt.Parameters.SetLengthKnown(true);
					pkey.Salt.Parameters = dsaParam;
					pkey.Content.content = ((BerElement)dsaKey).Encode();
					pkey.Trailer.lengthKnown = false;

					return EncodingHelper.DecodeBytesToText(EncodingHelper.WrapWithLabel(pkey.Encode(), "DSA PRIVATE KEY"));
				}
			}

			return "";
		}

		public bool HasPrivateKey(string name) {
			X509Certificate2 found = null;
			foreach (X509Certificate2 cert in store.Certificates) {
				if (name == cert.FriendlyName || name == cert.Subject)
					found = cert;
			}

			if (found != null)
				return found.HasPrivateKey;
			else
				return false;
		}

		public string GetKeyContainerName(string name) {
			X509Certificate2 found = null;
			foreach (X509Certificate2 cert in store.Certificates) {
				if (name == cert.FriendlyName || name == cert.Subject)
					found = cert;
			}

			if (found != null && found.HasPrivateKey)
				return ((ICspAsymmetricAlgorithm)found.PrivateKey).CspKeyContainerInfo.KeyContainerName;
			else
				return "";
		}

		/// <summary>
		/// Matching works the same way as in FindCertificate: an exact subject, then a partial DN
		/// only while nothing has been found, then the raw public key bytes. The last match wins.
		/// </summary>
		public string ExportPublicKeyPem(string subject, byte[] keyData) {
			X509Certificate2 found = null;
			foreach (X509Certificate2 cert in store.Certificates) {
				if (subject == cert.Subject) {
					found = cert;
				}
				else if (found == null && CryptoKeyCodec.IsInDnList(subject, cert.Subject)) {
					found = cert;
				}
				else if (EncodingHelper.BytesEqual(keyData, cert.PublicKey.EncodedKeyValue.RawData)) {
					found = cert;
				}
			}

			if (found != null) {
				if (found.PublicKey.Oid.Value == "1.2.840.113549.1.1.1") {
					byte[] keyBytes = found.GetPublicKey();
					// The key bytes are shifted one position to the right, which leaves a leading
					// zero byte. That byte is the unused-bits count of the BIT STRING.
					byte[] pemPubKey = new byte[keyBytes.Length + 1];
					Array.Copy(keyBytes, 0, pemPubKey, 1, keyBytes.Length);

					SubjectPublicKeyInfo keyInfo = new SubjectPublicKeyInfo();
					keyInfo.Algorithm.ObjectId.Value = "1.2.840.113549.1.1.1";
					keyInfo.PublicKeyBits.content = pemPubKey;

					return EncodingHelper.DecodeBytesToText(EncodingHelper.WrapWithLabel(keyInfo.Encode(), "RSA PUBLIC KEY"));
				}
				if (found.PublicKey.Oid.Value == "1.2.840.10040.4.1") {
					BerElement parameters = new BerElement();
					// 48 is the universal SEQUENCE tag, 0x30, for the Dss-Parms structure.
					parameters.SetTag(48);
					parameters.DecodeExact(found.PublicKey.EncodedParameters.RawData);

					byte[] keyBytes = found.GetPublicKey();
					byte[] pemPubKey = new byte[keyBytes.Length + 1];
					Array.Copy(keyBytes, 0, pemPubKey, 1, keyBytes.Length);

					SubjectPublicKeyInfo keyInfo = new SubjectPublicKeyInfo();
					keyInfo.Algorithm.ObjectId.Value = "1.2.840.10040.4.1";
					keyInfo.Algorithm.Parameters.lengthKnown = true;
					keyInfo.Algorithm.Parameters.tag = 48;
					keyInfo.Algorithm.Parameters = parameters;
					keyInfo.PublicKeyBits.content = pemPubKey;

					return EncodingHelper.DecodeBytesToText(EncodingHelper.WrapWithLabel(keyInfo.Encode(), "DSA PUBLIC KEY"));
				}
			}

			return "";
		}

		protected internal string GetKeyAlgorithm(X509Certificate2 cert) {
			string oid = cert.GetKeyAlgorithm();
			if (oid == "1.2.840.113549.1.1.1")
				return "RSA_RSA";
			else if (oid == "1.2.840.10040.4.1")
				return "X957_DSA";
			else return "";
		}

		protected internal string GetSignatureAlgorithm(X509Certificate2 cert) {
			if (cert.SignatureAlgorithm.Value == "1.3.14.3.2.29")
				return "sha1RSA";
			else if (cert.SignatureAlgorithm.Value == "1.2.840.113549.1.1.5")
				return "RSA_SHA1RSA";
			else if (cert.SignatureAlgorithm.Value.Equals("1.2.840.10040.4.3"))
				return "DATA_STRUCTURE";
			else
				return CryptoKeyCodec.MapOidToAlgorithmName(cert.SignatureAlgorithm.Value);
		}

		protected internal string GetVersion(X509Certificate2 cert) {
			// X509Certificate2.Version is 1-based, so 3 means an X.509 v3 certificate. Any value
			// outside 1 to 3 gives an empty string.
			switch (cert.Version)
			{
				case 1:
					return "V1";

				case 2:
					return "V2";

				case 3:
					return "V3";

				default:
					return "";
			}
		}

		public void ExportCertificates(CertificateStore target) {
			// Certificates are written out in store order, each wrapped as a PEM CERTIFICATE
			// block.
			for (int index = 0; index < store.Certificates.Count; index++) {
				byte[] pem = EncodingHelper.WrapWithLabel(store.Certificates[index].RawData, "CERTIFICATE");
				CertificateRecord record = new CertificateRecord(pem);
				target.WriteKeyLine(pem, record.GetSubjectName(), record.GetSerialNumber(), record.GetFriendlyName(), record.HasPrivateKey());
			}
		}

		public AsymmetricKey GetPrivateKey(string name, string password) {
			X509Certificate2 found = null;
			foreach (X509Certificate2 cert in store.Certificates) {
				if (name == cert.FriendlyName || name == cert.Subject)
					found = cert;
			}

			if (found != null) {
				if (found.PrivateKey is RSA) {
					RSAParameters rp = ((RSA)found.PrivateKey).ExportParameters(true);
					// The CSP parameter bytes are big-endian and unsigned, and BigNumber with sign
					// 1 reads them that way.
					RsaPrivateCrtKeySpec spec = new RsaPrivateCrtKeySpec(new BigNumber(1, rp.Modulus), new BigNumber(1, rp.Exponent), new BigNumber(1, rp.D), new BigNumber(1, rp.P), new BigNumber(1, rp.Q), new BigNumber(1, rp.DP), new BigNumber(1, rp.DQ), new BigNumber(1, rp.InverseQ));
					KeyFactory factory = KeyFactory.GetInstance("RSA");
					object key = factory.GeneratePrivate(spec);
					return (AsymmetricKey)key;
				}
				if (found.PrivateKey is DSA) {
					DSAParameters dp = ((DSA)found.PrivateKey).ExportParameters(true);
					DsaPrivateKeySpec spec = new DsaPrivateKeySpec(new BigNumber(1, dp.X), new BigNumber(1, dp.P), new BigNumber(1, dp.Q), new BigNumber(1, dp.G));
					KeyFactory factory = KeyFactory.GetInstance("DSA");
					object key = factory.GeneratePrivate(spec);
					return (AsymmetricKey)key;
				}
			}

			return null;
		}

		public CertificateResult GetPublicKey2(string subject, byte[] keyData) {
			X509Certificate2 found = null;
			foreach (X509Certificate2 cert in store.Certificates) {
				if (subject == cert.Subject) {
					found = cert;
				}
				else if (found == null && CryptoKeyCodec.IsInDnList(subject, cert.Subject)) {
					found = cert;
				}
				else if (EncodingHelper.BytesEqual(keyData, cert.PublicKey.EncodedKeyValue.RawData)) {
					found = cert;
				}
			}

			if (found != null) {
				if (found.PublicKey.Key is RSACryptoServiceProvider) {
					RSAParameters rp = ((RSACryptoServiceProvider)found.PublicKey.Key).ExportParameters(false);
					BigNumber modulus = new BigNumber(1, rp.Modulus);
					BigNumber exponent = new BigNumber(1, rp.Exponent);
					RsaPublicKeySpec spec = new RsaPublicKeySpec(modulus, exponent);
					KeyFactory factory = KeyFactory.GetInstance("RSA");
					object key = factory.GeneratePublic(spec);
					return (CertificateResult)key;
				}
				if (found.PublicKey.Key is DSACryptoServiceProvider) {
					DSAParameters dp = ((DSACryptoServiceProvider)found.PublicKey.Key).ExportParameters(false);
					BigNumber y = new BigNumber(1, dp.Y);
					BigNumber p = new BigNumber(1, dp.P);
					BigNumber q = new BigNumber(1, dp.Q);
					BigNumber g = new BigNumber(1, dp.G);
					DsaPublicKeySpec spec = new DsaPublicKeySpec(y, p, q, g);
					KeyFactory factory = KeyFactory.GetInstance("DSA");
					object key = factory.GeneratePublic(spec);
					return (CertificateResult)key;
				}
			}

			return null;
		}

		public IntPtr GetHandle() {
			throw new ConnectionException(CodeAborted, "Functionality not available");
		}

		public void SetHandle(IntPtr handle) {
			throw new ConnectionException(CodeAborted, "Functionality not available");
		}

		public int GetPosition() {
			return -1;
		}

		/// <summary>
		/// Returns the last matching certificate followed by its issuers up to a self-signed root.
		/// The array is empty when nothing matches.
		/// </summary>
		public CertificateRecord[] FindCertificates(string name) {
			ElementList list = new ElementList();
			X509Certificate2 found = null;
			foreach (X509Certificate2 cert in store.Certificates) {
				if (name == cert.FriendlyName || name == cert.Subject)
					found = cert;
			}

			if (found != null) {
				byte[] pem = EncodingHelper.WrapWithLabel(found.RawData, "CERTIFICATE");
				list.Add(new CertificateRecord(pem));
				AddIssuerChain(found, list);
			}
			return (CertificateRecord[])list.ToArray(typeof(CertificateRecord));
		}

		/// <summary>
		/// Add the issuers of a certificate found in the system stores
		/// </summary>
		private void AddIssuerChain(X509Certificate2 cert, ElementList list) {
			string subject = cert.Subject;
			string issuer = cert.Issuer;
			// A self-signed certificate has the same subject and issuer, which ends the recursion.
			if (subject == issuer)
				return;

			CertificateStore storeList = new CertificateStore(null, new object());

			string[] userStores = EncodingHelper.SplitText(storeList.EnumerateCurrentUserStores(), NewLine, true, false);
			for (int index = 0; index < userStores.Length; index++) {
				X509Store userStore = new X509Store(userStores[index], StoreLocation.CurrentUser);
				userStore.Open(OpenFlags.ReadOnly);
				// Current-user stores are searched before local-machine stores. The first
				// candidate whose subject equals the issuer and whose signature verifies is taken,
				// and the search recurses from that candidate.
				foreach (X509Certificate2 candidate in userStore.Certificates) {
					if (issuer == candidate.Subject) {
						byte[] pem = EncodingHelper.WrapWithLabel(candidate.RawData, "CERTIFICATE");
						// The store is closed before the signature is verified. If verification
						// fails, the loop goes on over the collection that was already retrieved.
						userStore.Close();
						if (CryptoKeyCodec.VerifySignature(cert.RawData, pem)) {
							list.Add(new CertificateRecord(pem));
							AddIssuerChain(candidate, list);
							return;
						}
					}
				}
				userStore.Close();
			}

			string[] machineStores = EncodingHelper.SplitText(storeList.EnumerateLocalMachineStores(), NewLine, true, false);
			for (int index = 0; index < machineStores.Length; index++) {
				X509Store machineStore = new X509Store(machineStores[index], StoreLocation.LocalMachine);
				machineStore.Open(OpenFlags.ReadOnly);
				foreach (X509Certificate2 candidate in machineStore.Certificates) {
					if (issuer == candidate.Subject) {
						byte[] pem = EncodingHelper.WrapWithLabel(candidate.RawData, "CERTIFICATE");
						machineStore.Close();
						if (CryptoKeyCodec.VerifySignature(cert.RawData, pem)) {
							list.Add(new CertificateRecord(pem));
							AddIssuerChain(candidate, list);
							return;
						}
					}
				}
				machineStore.Close();
			}
		}
		#endregion

		#region Get/Store Methods

		public void ImportGenerated(string subject, int keyLength, int validityDays, CertificateRecord issuer, ConnectionSettings14 settings, ElementList extensions, string usage, int serialNumber, string hashAlgorithm) {
			// The generated PKCS#12 is protected with the store password. That same password, or
			// null when the password is empty, is needed to load it.
			byte[] certArray = CryptoKeyCodec.CreatePkcs12(subject, keyLength, storePassword.Value, validityDays, issuer, settings, extensions, serialNumber, hashAlgorithm);
			X509Certificate2 certificate;
			if (storePassword.Value.Length > 0)
				certificate = new X509Certificate2(certArray, storePassword.Value, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
			else
				certificate = new X509Certificate2(certArray, (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

			// OpenStore already opened the store. It is opened again here and closed afterwards,
			// so later calls that use store depend on it being reopened.
			store.Open(OpenFlags.ReadWrite);
			store.Add(certificate);
			store.Close();
			generated = certificate;
		}

		/// <summary>
		/// Export the certificate the last lookup found to a PFX file
		/// </summary>
		public void ExportToFile(string path, string password) {
			if (lookupFound != null) {
				// An empty password is passed as null, which exports the PFX without a
				// password.
				File.WriteAllBytes(path, lookupFound.Export(X509ContentType.Pfx, password.Length == 0 ? null : password));
			}
		}

		/// <summary>
		/// Load a certificate from a file into the store
		/// </summary>
		public void ImportFromFile(string path, string password, string name, int flags) {
			store.Open(OpenFlags.ReadWrite);
			// The key is stored in the machine key set, kept after the process ends, and left
			// exportable, so the private key export methods can read it later.
			X509Certificate2 certificate = new X509Certificate2(File.ReadAllBytes(path), password.Length == 0 ? null : password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
			store.Add(certificate);
			store.Close();
		}

		public void ImportCertificate(string subject, int keyLength, int validityDays, CertificateRecord issuer, ConnectionSettings14 settings, ElementList extensions, string usage, int serialNumber, string hashAlgorithm) {
			byte[] certArray = CryptoKeyCodec.CreatePkcs12(subject, keyLength, storePassword.Value, validityDays, issuer, settings, extensions, serialNumber, hashAlgorithm);
			X509Certificate2 certificate;
			if (storePassword.Value.Length > 0)
				certificate = new X509Certificate2(certArray, storePassword.Value, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
			else
				certificate = new X509Certificate2(certArray, (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

			store.Open(OpenFlags.ReadWrite);
			store.Add(certificate);
			store.Close();
		}

		/// <summary>
		/// Issue a certificate for a certificate request, signed with the selected certificate
		/// </summary>
		public string CreateCertificateRequest(byte[] request, long serialNumber, int validityDays, string hashAlgorithm) {
			// The request is read from a PEM block with the label NEW CERTIFICATE REQUEST.
			byte[] requestData = EncodingHelper.ParsePemBlock(request, "NEW CERTIFICATE REQUEST");
			ExtensionSequence requestInfo = new ExtensionSequence();
			requestInfo.DecodeExact(requestData);

			IntegerDecoder version = new IntegerDecoder();
			// The Version field holds 2, which is the encoding of X.509 v3.
			version.IntegerValue = 2;

			ContentSequenceParser certificate = new ContentSequenceParser();
			certificate.SignedData.Version.Inner = version;
			// The serial number is stored as an unsigned big integer.
			certificate.SignedData.SerialNumber.content = new BigNumber(1, EncodingHelper.GetBytesInt64(serialNumber)).ToByteArray();
			certificate.SignedData.SignatureAlgorithm.ObjectId.Value = CertificateCodec.GetSignatureOid(hashAlgorithm);
			// The issuer name is the subject of the certificate the last lookup found, so
			// FindCertificate must run first to select the signing certificate.
			certificate.SignedData.Issuer.Inner = CryptoKeyCodec.ParseKeyValueList(lookupFound != null ? lookupFound.Subject : lookupSubject);
			certificate.SignedData.Validity.NotBefore.Value = CryptoKeyCodec.FormatAsn1Time(DateTime.Now);
			TimeValue notAfter = certificate.SignedData.Validity.NotAfter;
			DateTime now = DateTime.Now;
			notAfter.Value = CryptoKeyCodec.FormatAsn1Time(now.AddDays(validityDays));
			certificate.SignedData.Subject = requestInfo.First.Subject;
			certificate.SignedData.PublicKeyInfo.Algorithm.ObjectId.Value = "1.2.840.113549.1.1.1";
			certificate.SignedData.PublicKeyInfo.PublicKeyBits = requestInfo.First.PublicKeyInfo.PublicKeyBits;
			certificate.DigestAlgorithm.ObjectId.Value = CertificateCodec.GetSignatureOid(hashAlgorithm);

			ConstructedValue attributes = requestInfo.First.Attributes;
			if (attributes is PrivateKeyAttributes && ((PrivateKeyAttributes)attributes).GetChildCount() > 0) {
				certificate.SignedData.ExtensionsTag.lengthKnown = true;
				Extensions extensions = new Extensions();
				for (int index = 0; index < ((PrivateKeyAttributes)attributes).GetChildCount(); index++) {
					MacData attribute = (MacData)((PrivateKeyAttributes)attributes).GetChild(index);
					// Extension request attribute
					if (attribute.Version.Value == "1.2.840.113549.1.9.14") {
						BerElement value = (BerElement)attribute.Data.GetChild(0);
						BerCodec reader = new BerCodec(value.content);
						// Extensions are read one by one until reading at the next position
						// throws, which marks the end of the sequence.
						for (int position = 0; ; position++) {
							BerCodec entry;
							try {
								entry = reader.ReadNestedAt(position);
							} catch (Exception) {
								break;
							}
							string oid = entry.ReadOidStringAt(0);
							BerCodec extensionValue = entry.ReadNestedAt(1);
							Extension extension = new Extension();
							extension.Identifier.Value = oid;
							extension.Value.content = extensionValue.buffer;
							// The critical flag is left out, so every copied extension is encoded
							// as non-critical.
							extension.Critical.lengthKnown = false;
							extensions.AddChild(extension);
						}
					}
				}
				certificate.SignedData.ExtensionsTag.content = extensions.Encode();
			}

			// The signing key is chosen by the friendly name or subject that FindCertificate
			// recorded as owner.
			IRsaPrivateKeyParts privateKey = (IRsaPrivateKeyParts)(object)GetPrivateKey(certificateInfo.GetOwner(), storePassword.Value);
			IRsaPublicKeyParts publicKey = (IRsaPublicKeyParts)(object)GetPublicKey2(lookupSubject, lookupKeyData);
			if (privateKey == null)
				return null;

			RSAParameters rsaParams = default(RSAParameters);
			// The public key parameters are set first, and the private key values then overwrite
			// the modulus and add D and the CRT parameters.
			if (ExportPublicKeyPem(lookupSubject, lookupKeyData).Length > 0) {
				rsaParams.Modulus = ToBytes(publicKey.GetReader());
				rsaParams.Exponent = ToBytes(publicKey.GetPublicExponent());
			}
			if (HasPrivateKey(certificateInfo.GetOwner())) {
				rsaParams.Modulus = ToBytes(privateKey.GetReader());
				rsaParams.D = ToBytes(privateKey.GetPrivateExponent());
				if (privateKey is IRsaPrivateCrtKeyParts) {
					IRsaPrivateCrtKeyParts crtKey = (IRsaPrivateCrtKeyParts)privateKey;
					rsaParams.Exponent = ToBytes(crtKey.GetPublicExponent());
					rsaParams.P = ToBytes(crtKey.GetPrime1());
					rsaParams.Q = ToBytes(crtKey.GetPrime2());
					rsaParams.DP = ToBytes(crtKey.GetExponent1());
					rsaParams.DQ = ToBytes(crtKey.GetExponent2());
					rsaParams.InverseQ = ToBytes(crtKey.GetCoefficient());
				}
			}

			RSA rsa = new RsaOaepProvider();
			rsa.ImportParameters(rsaParams);
			byte[] signature = ((RsaOaepProvider)rsa).SignHash(certificate.SignedData.Encode(), CryptoProvider.GetActiveProvider().CreateHashAlgorithm(hashAlgorithm));
			// A zero byte (the unused-bits count) is added in front. An empty or null signature is
			// stored as it is.
			if (signature != null && signature.Length > 0) {
				byte[] padded = new byte[signature.Length + 1];
				UtilityHelpers.CopyArray(signature, 0, padded, 1, signature.Length);
				certificate.SignatureValue.content = padded;
			}
			else {
				certificate.SignatureValue.content = signature;
			}
			return EncodingHelper.DecodeBytesToText(EncodingHelper.WrapWithLabel(certificate.Encode(), "CERTIFICATE"));
		}

		/// <summary>
		/// Install a certificate together with an existing key container
		/// </summary>
		public void InstallCertificate(byte[] certificateData, string containerName, string providerName, int keyNumber) {
			// ProviderTypeFromName takes providerName by reference, so the same name that was
			// passed in is not necessarily the one used below.
			uint providerType = CryptoProviderHandle.ProviderTypeFromName(ref providerName);
			CspKeyContainerInfo containerInfo = new CspKeyContainerInfo(new CspParameters((int)providerType, providerName, containerName));
			// The container is checked before the RSA provider is built, because building that
			// provider with a name that does not exist would create a new key container.
			if (!containerInfo.Accessible) {
				string message = "Could not find key: a key with that name does not exist.";
				throw new ConnectionException(221, message);
			}
			CspParameters cspParams = new CspParameters((int)providerType, providerName, containerName);
			cspParams.KeyNumber = keyNumber;
			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(cspParams);
			byte[] certArray = EncodingHelper.ParsePemBlock(certificateData, "CERTIFICATE");
			X509Certificate2 certificate = new X509Certificate2(certArray);
			// The public keys are compared only when a container name is given.
			if (!EncodingHelper.IsNullOrEmpty(containerName)) {
				if (!EncodingHelper.BytesEqual((certificate.PublicKey.Key as RSACryptoServiceProvider).ExportCspBlob(false), rsa.ExportCspBlob(false)))
					throw new ConnectionException(282, "The public key doesn't match!");
			}
			certificate.PrivateKey = rsa;
			store.Open(OpenFlags.ReadWrite);
			store.Add(certificate);
			store.Close();
		}

		private static byte[] ToBytes(BigNumber value) {
			if (value == null)
				return null;
			return value.ToByteArray();
		}

		#endregion
	}
}
