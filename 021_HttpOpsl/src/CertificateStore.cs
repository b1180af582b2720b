/*
 * Wraps an X509Store opened by OpenStore and answers lookups against it. Certificates are matched
 * by subject, friendly name, partial subject or encoded bytes, and their details, keys, issuer
 * chain or PFX form are returned. Most lookups scan the whole store and keep the last match.
 * OpenStore must run first: it opens the store and keeps userName as the password used later for
 * PKCS#12 import and key lookup. SearchCertificate, reached through FindCertificate, stores its
 * identity, encoded bytes and resulting CertificateInfo in the shared context, which ExportPfx and
 * CreateCertificateRequest read, so a search must come before them.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace HttpOpsl
{
#region ... ECPU
	//--------------------------------------------- HttpOps ----------------------------------------
	internal sealed class CertificateStore : ConfigurableBase, ICertificateLoader
	{
		/// <summary>
		/// Set from OpenStore's userName. ImportPfx and ImportEncrypted use it as the PKCS#12
		/// password, and CreateCertificateRequest passes it to GetPrivateKey.
		/// </summary>
		string					password;
		/// <summary>
		/// Shared between calls: SearchCertificate fills Subject, Encoded and Info, and ExportPfx
		/// and CreateCertificateRequest read them later.
		/// </summary>
		CertificationRequest.RequestContext	context;

		public override void ReleaseResources(bool d)
		{
			// The store is closed only when disposing; the base class release runs in both cases.
			if (d) CloseStore();
			base.ReleaseResources(d);
		}

		public void OpenStore(int loc, byte[] storeName, string userName)
		{
			password = userName;
			// loc 0 selects the current user's stores and any other value selects the local
			// machine's; DecodeTrimmedNull turns the name bytes into text.
			certificateStore = new X509Store(CertificateCodec.DecodeTrimmedNull(storeName),(loc == 0 ? StoreLocation.CurrentUser : StoreLocation.LocalMachine));
			// The store is opened read-write so that RemoveCertificate and the import methods can
			// change it.
			certificateStore.Open(OpenFlags.ReadWrite);
		}

		public void CloseStore()
		{
			// The null check and reset make repeated calls do nothing, for example an explicit
			// close followed by ReleaseResources.
			if (certificateStore != null)
			{
				certificateStore.Close();
				certificateStore = null;
			}
		}

		public CertificateInfo FindCertificate(String m, byte[] p)
		{
			// Empty subject and friendly name leave only the identity and encoded-bytes rules of
			// SearchCertificate to decide a match.
			return SearchCertificate(String.Empty, String.Empty, m, p);
		}

		public CertificateInfo FindCertificate(String m, String p)
		{
			// When m and p are both nonempty, only certificates whose subject and friendly name
			// both equal them exactly can match.
			return SearchCertificate(m, p, String.Empty, null);
		}

		/// <summary>
		/// Searches the store and populates the certificate information of the last matching certificate
		/// </summary>
		public CertificateInfo SearchCertificate(String subject, String friendlyName, String ident, byte[] encoded)
		{
			X509Certificate				cert = null;

			// Identity and encoded bytes are kept in context before the scan, even when nothing
			// matches, for later ExportPfx and CreateCertificateRequest calls.
			context.Subject = ident;
			context.Encoded = CertificateCodec.CopyOrEmptyBytes(encoded);

			// Every certificate is visited, so a later match replaces an earlier one, except for
			// the partial-match rule below.
			foreach (X509Certificate2 currCert in certificateStore.Certificates)
			{
				// Rules are tried in order for each certificate. When subject and friendly name
				// are both given, only an exact match on both counts and the other rules are
				// skipped. Otherwise the tests are, in order: an exact subject match on ident; a
				// partial ident match through ContainsUnquotedChars, only while nothing has
				// matched yet; then equality of the unwrapped encoded bytes with the certificate's
				// DER export.
				if ((subject.Length > 0) && (friendlyName.Length > 0))
				{
					if ((subject.Equals(currCert.Subject)) &&
						(friendlyName.Equals(currCert.FriendlyName)))
					{
						cert = currCert;
					}
				}
				else if ((ident.Length > 0) && (ident.Equals(currCert.Subject)))
				{
					cert = currCert;
				}
				else if ((cert == null) && (ident.Length > 0) &&
					KeyConverter.ContainsUnquotedChars(ident, currCert.Subject))
				{
					// A partial match never replaces an earlier match, but a later exact-subject
					// or byte match replaces a partial one.
					cert = currCert;
				}
				else if (CertificateCodec.BytesEqual(KeyConverter.UnwrapKeyBlob(encoded),
					currCert.Export(X509ContentType.Cert)))
				{
					cert = currCert;
				}
			}

			// A fresh CertificateInfo is stored in context on each call, so a failed search leaves
			// an empty one for later readers.
			context.Info = new CertificateInfo();
			if (cert == null) return context.Info;

			X509Certificate2			x509 = (X509Certificate2) cert;

			// The three thumbprints below are all computed over the same raw DER bytes that are
			// copied here.
			context.Info.SetEncoded(CertificateCodec.CopyOrEmptyBytes(x509.RawData));
			context.Info.SetEffectiveDate(FormatNotBefore(x509));
			context.Info.SetExpirationDate(FormatNotAfter(x509));
			context.Info.SetExtensions(GetExtensions(x509));
			context.Info.SetIssuer(FormatDN(x509.Issuer));
			// The display name is the friendly name, or the subject when the friendly name is
			// empty; the friendly name itself is stored unchanged further down.
			context.Info.SetDisplayName(GetFriendlyName(x509));
			context.Info.SetPublicKeyAlgorithm(GetKeyAlgorithm(x509));
			context.Info.SetPublicKeyLength(x509.PublicKey.Key.KeySize);
			context.Info.SetSerialNumber(x509.SerialNumber);
			context.Info.SetSignatureAlgorithm(GetSignatureAlgorithm(x509));
			context.Info.SetSubject(FormatDN(x509.Subject));
			context.Info.SetMD5Thumbprint(KeyConverter.ComputeHashHex("MD5", x509.RawData));
			context.Info.SetSHA1Thumbprint(KeyConverter.ComputeHashHex("SHA1", x509.RawData));
			context.Info.SetSHA256Thumbprint(KeyConverter.ComputeHashHex("SHA256", x509.RawData));
			context.Info.SetVersion(GetVersion(x509));
			context.Info.SetFriendlyName(x509.FriendlyName);

			return context.Info;
		}

		/// <summary>
		/// Formats distinguished name, can be Issuer or Subject
		/// </summary>
		/// <param name="dn">Distinguished name string to parse</param>
		/// <returns>Formatted distinguished name string with its parts in reverse order</returns>
		private string FormatDN(string dn)
		{
			string					retString = "";
			string[]				vals;

			// Example: "CN=a, O=b, C=US" splits into three parts and is rebuilt as "C=US, O=b,
			// CN=a". Splitting happens only on a comma followed by a space, and Trim removes
			// commas left at either end of a part.
			vals = dn.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string v in vals)
			{
				// Each part is put in front of the text built so far, with a separator only after
				// parts that are not the first, which reverses the order.
				retString = ((retString.Length <= 0) ? 
					v.Trim(',') : 
					v.Trim(',') + ", ") + retString;
			}

			return retString;
		}

		public void RemoveCertificate(string subject)
		{
			// Unlike the lookups, this removes every certificate whose friendly name or subject
			// equals the argument, not only the last one.
			foreach (X509Certificate2 currCert in certificateStore.Certificates)
			{
				if ((subject.Equals(currCert.FriendlyName)) ||
					(subject.Equals(currCert.Subject)))
				{
					certificateStore.Remove(currCert);
				}
			}
		}

		/// <summary>
		/// Convert the valid from date to a string
		/// </summary>
		/// <param name="x509">X509 cert object</param>
		/// <returns>Date string</returns>
		protected internal string FormatNotBefore(X509Certificate2 x509)
		{
			// The pattern gives a two-digit day, an abbreviated month name, a four-digit year and
			// a 24-hour time.
			return HttpDate.FormatWithOffset(x509.NotBefore, "dd-MMM-yyyy HH:mm:ss");
		}

		/// <summary>
		/// Convert the valid to date to a string
		/// </summary>
		/// <param name="x509">X509 cert object</param>
		/// <returns>Date string</returns>
		protected internal string FormatNotAfter(X509Certificate2 x509)
		{
			return HttpDate.FormatWithOffset(x509.NotAfter, "dd-MMM-yyyy HH:mm:ss");
		}

		protected internal BracketList GetExtensions(X509Certificate2 x509)
		{
			BracketList				retArray = new BracketList();

			// Adds one ContentBlob per extension, in the certificate's own order, holding its OID
			// string, raw DER value and critical flag. A certificate without extensions gives an
			// empty list.
			foreach (X509Extension xe in x509.Extensions)
			{
				retArray.Add(new ContentBlob(xe.Oid.Value, xe.RawData, xe.Critical));
			}
			return retArray;
		}

		protected internal string GetFriendlyName(X509Certificate2 x509)
		{ 
			string					retVal = (x509.FriendlyName.Length) > 0 ?
									x509.FriendlyName : x509.Subject;
			return retVal;
		}

		public string ExportPrivateKey(string name, string keyPassword)
		{
			X509Certificate2		cert = null;
			RSAParameters			keyParams;
			DSAParameters			dsaParams;
			PfxContent				tempVal;

			// The name may equal either the friendly name or the subject; the last matching
			// certificate wins.
			foreach (X509Certificate2 currCert in certificateStore.Certificates)
			{
				if ((name.Equals(currCert.FriendlyName)) ||
					(name.Equals(currCert.Subject)))
				{
					cert = currCert;
				}
			}

			if (cert != null)
			{
				if (cert.PrivateKey is RSA)
				{
					// The key is exported with its private parts and written into the encoder
					// fields in this order: modulus, public exponent, D, P, Q, DP, DQ, InverseQ,
					// with version 0.
					keyParams = ((RSA) cert.PrivateKey).ExportParameters(true);
					CertificateSequenceEncoder	keySeq = new CertificateSequenceEncoder();
					keySeq.versionEncoder.Value = 0;
					keySeq.serialEncoder.Bytes = new BigNumber(1, keyParams.Modulus).GetBytes();
					keySeq.issuerEncoder.Bytes = new BigNumber(1, keyParams.Exponent).GetBytes();
					keySeq.validityEncoder.Bytes = new BigNumber(1, keyParams.D).GetBytes();
					keySeq.subjectEncoder.Bytes = new BigNumber(1, keyParams.P).GetBytes();
					keySeq.publicKeyEncoder.Bytes = new BigNumber(1, keyParams.Q).GetBytes();
					keySeq.extensionsEncoder.Bytes = new BigNumber(1, keyParams.DP).GetBytes();
					keySeq.signatureEncoder.Bytes = new BigNumber(1, keyParams.DQ).GetBytes();
					keySeq.issuerUidEncoder.Bytes = new BigNumber(1, keyParams.InverseQ).GetBytes();
					keySeq.otherPrimeInfos.Present = false;
					tempVal = new PfxContent();
					tempVal.Certificates.Value = 0;
					// This is the RSA OID that GetKeyAlgorithm maps to "RSA_RSA". No encryption
					// block is included.
					tempVal.Keys.Identifier.Id = "1.2.840.113549.1.1.1";
					tempVal.Bags.Bytes = keySeq.Encode();
					tempVal.Encryption.Present = false;
					// The encoded structure goes through ReadPemSection with the "RSA PRIVATE KEY"
					// label, and the resulting bytes are returned as UTF-8 text.
					return CertificateCodec.DecodeUtf8(CertificateCodec.ReadPemSection(tempVal.Encode(),
						"RSA PRIVATE KEY"));
				}
				else if (cert.PrivateKey is DSA)
				{
					// For DSA, P, Q and G go into a three-field parameters sequence attached to
					// the key identifier, and the private value X alone becomes the bag content.
					dsaParams = ((DSA) cert.PrivateKey).ExportParameters(true);
					ThreeFieldEncoder		paramSeq = new ThreeFieldEncoder();
					paramSeq.firstFieldEncoder.Bytes = new BigNumber(1, dsaParams.P).GetBytes();
					paramSeq.secondFieldEncoder.Bytes = new BigNumber(1, dsaParams.Q).GetBytes();
					paramSeq.thirdFieldEncoder.Bytes = new BigNumber(1, dsaParams.G).GetBytes();
					StringEncoder			val = new StringEncoder();
					val.Bytes = new BigNumber(1, dsaParams.X).GetBytes();
					tempVal = new PfxContent();
					tempVal.Certificates.Value = 0;
					// This is the DSA OID that GetKeyAlgorithm maps to "X957_DSA".
					tempVal.Keys.Identifier.Id = "1.2.840.10040.4.1";
					tempVal.Keys.Parameters.SetPresent(true);
					tempVal.Keys.Parameters = paramSeq;
					tempVal.Bags.Bytes = val.Encode();
					tempVal.Encryption.Present = false;
					return CertificateCodec.DecodeUtf8(CertificateCodec.ReadPemSection(tempVal.Encode(),
						"DSA PRIVATE KEY"));
				}
			}
			// Returns an empty string when no certificate matches or when its private key is
			// neither RSA nor DSA.
			return "";
		}

		public bool HasPrivateKeyFor(string name)
		{
			X509Certificate			cert = null;

			foreach (X509Certificate2 currCert in certificateStore.Certificates)
			{
				if ((name.Equals(currCert.FriendlyName)) ||
					(name.Equals(currCert.Subject)))
				{
					cert = currCert;
				}
			}
			// Returns false both when no certificate matches and when the last match has no
			// private key.
			return (cert != null ? ((X509Certificate2) cert).HasPrivateKey : false);
		}

		public string GetKeyContainerName(String name)
		{
			X509Certificate			cert = null;

			foreach (X509Certificate2 currCert in certificateStore.Certificates)
			{
				if ((name.Equals(currCert.FriendlyName)) ||
					(name.Equals(currCert.Subject)))
				{
					cert = currCert;
				}
			}
			// Returns "" when no certificate matches or it has no private key. The cast fails if the
			// key is not held by a CSP.
			return (cert != null && ((X509Certificate2) cert).HasPrivateKey ? ((ICspAsymmetricAlgorithm) ((X509Certificate2) cert).PrivateKey).CspKeyContainerInfo.KeyContainerName : ""); 
		}

		public string ExportPublicKey(string subject, byte[] publicKey)
		{
			X509Certificate2		cert = null;
			byte[]					tempArray;
			byte[]					bits;
			SubjectPublicKeyInfo	keyInfo;

			// Matching follows SearchCertificate's identity rules: an exact subject match, a
			// partial match only before any other match, or equality of publicKey with the
			// certificate's encoded key value. The last match wins.
			foreach (X509Certificate2 currCert in certificateStore.Certificates)
			{
				if (subject.Equals(currCert.Subject))
				{
					cert = currCert;
				}
				else if ((cert == null) && KeyConverter.ContainsUnquotedChars(subject, currCert.Subject))
				{
					cert = currCert;
				}
				else if (CertificateCodec.BytesEqual(publicKey, currCert.PublicKey.EncodedKeyValue.RawData))
				{
					cert = currCert;
				}
			}

			if (cert != null)
			{
				if (cert.PublicKey.Oid.Value.Equals("1.2.840.113549.1.1.1"))
				{
					tempArray = cert.GetPublicKey();
					// The leading zero byte is the unused-bits count of a DER bit string. A
					// 270-byte key becomes 271 bytes, with the key starting at index 1.
					bits = new byte[tempArray.Length + 1];
					Array.Copy(tempArray, 0, bits, 1, tempArray.Length);
					keyInfo = new SubjectPublicKeyInfo();
					keyInfo.Algorithm.Identifier.Id = "1.2.840.113549.1.1.1";
					keyInfo.PublicKeyBits.Bytes = bits;
					return CertificateCodec.DecodeUtf8(CertificateCodec.ReadPemSection(keyInfo.Encode(),
						"RSA PUBLIC KEY"));
				}
				else if (cert.PublicKey.Oid.Value.Equals("1.2.840.10040.4.1"))
				{
					// The DSA parameters are decoded from the certificate as a tag-48 (SEQUENCE)
					// element and reused as the algorithm parameters of the output.
					AsnElement				dsaSeq = new AsnElement();
					dsaSeq.SetTag(48);
					dsaSeq.Decode(cert.PublicKey.EncodedParameters.RawData);
					tempArray = cert.GetPublicKey();
					bits = new byte[tempArray.Length + 1];
					Array.Copy(tempArray, 0, bits, 1, tempArray.Length);
					keyInfo = new SubjectPublicKeyInfo();
					keyInfo.Algorithm.Identifier.Id = "1.2.840.10040.4.1";
					keyInfo.Algorithm.Parameters.Present = true;
					keyInfo.Algorithm.Parameters.Tag = 48;
					keyInfo.Algorithm.Parameters = dsaSeq;
					keyInfo.PublicKeyBits.Bytes = bits;
					return CertificateCodec.DecodeUtf8(CertificateCodec.ReadPemSection(keyInfo.Encode(),
						"DSA PUBLIC KEY"));
				}
			}
			// Returns an empty string when nothing matches or the key algorithm is neither RSA nor
			// DSA.
			return "";
		}

		/// <summary>
		/// Retrieves the type of key algorithm paired with the specified certificate
		/// </summary>
		/// <param name="x509">X509 cert object</param>
		/// <returns>Algorithm string</returns>
		protected internal string GetKeyAlgorithm(X509Certificate2 x509)
		{
			// The certificate's key algorithm OID is mapped to this library's name; any other
			// algorithm yields "".
			string					keyAlg = x509.GetKeyAlgorithm();

			switch (keyAlg)
			{
				case "1.2.840.113549.1.1.1":
					return "RSA_RSA";
				case "1.2.840.10040.4.1":
					return "X957_DSA";
				default:
					break;
			}
			return "";
		}

		/// <summary>
		/// Retrieves the signature algorithm name from the specified certificate
		/// </summary>
		/// <param name="x509">X509 cert object</param>
		/// <returns>String value representing the signature algorithm of the certificate</returns>
		protected internal string GetSignatureAlgorithm(X509Certificate2 x509)
		{
			return KeyConverter.GetSignatureAlgorithmName(x509.SignatureAlgorithm.Value);
		}

		/// <summary>
		/// Determines the version of the certificate
		/// </summary>
		/// <param name="x509">X509 cert object</param>
		/// <returns>String value indicating the certificate version [V1,V2,V3]</returns>
		protected internal string GetVersion(X509Certificate2 x509)
		{
			// Versions 1 to 3 map to "V1" to "V3"; any other value gives "".
			switch (x509.Version)
			{
				case 1:
					return "V1";
				case 2:
					return "V2";
				case 3:
					return "V3";
				default:
					break;
			}
			return "";
		}

		public void ExportCertificates(CertificateManager manager)
		{
			// The count is read on each pass. Each certificate is put into PEM "CERTIFICATE" form,
			// parsed into a StoreCertificate and logged with its subject, key data, signature
			// algorithm and private-key flag.
			for (int certs = 0; certs < certificateStore.Certificates.Count; certs++)
			{
				/* Base64 encode the certificate data */
				byte[] tmpEncData = CertificateCodec.ReadPemSection(certificateStore.Certificates[certs].RawData,
					"CERTIFICATE");
				StoreCertificate storeCert = new StoreCertificate(tmpEncData);

				manager.LogKeyEntry(tmpEncData, storeCert.GetSubject(), storeCert.GetKeyData(),
					storeCert.GetSignatureAlgorithm(), storeCert.HasPrivateKey());
			}
		}

		/// <summary>
		/// Retrieves the private key of the certificate represented by the passed in name
		/// </summary>
		/// <param name="name">Name of the certificate to retrieve the key from. If we can't find a cert with that name, return null</param>
		/// <returns>Private key generated from the certificate key parameters</returns>
		public IPrivateKey GetPrivateKey(string name, string keyPassword)
		{
			X509Certificate2		cert = null;
			RSAParameters			keyParams;
			DSAParameters			dsaParams;

			// The last certificate whose friendly name or subject equals name is used.
			foreach (X509Certificate2 currCert in certificateStore.Certificates)
			{
				if ((name.Equals(currCert.FriendlyName)) ||
					(name.Equals(currCert.Subject)))
				{
					cert = currCert;
				}
			}

			if (cert != null)
			{
				if (cert.PrivateKey is RSA)
				{
					// Parameters are exported with their private parts and rebuilt as a CRT key
					// spec in the order modulus, public exponent, D, P, Q, DP, DQ, InverseQ; the
					// RSA KeyFactory then turns the spec into a key.
					keyParams = ((RSA) cert.PrivateKey).ExportParameters(true);
					RsaPrivateCrtKeySpec	spec = new RsaPrivateCrtKeySpec(new BigNumber(1, keyParams.Modulus), 
						new BigNumber(1, keyParams.Exponent),
						new BigNumber(1, keyParams.D), new BigNumber(1, keyParams.P),
						new BigNumber(1, keyParams.Q), new BigNumber(1, keyParams.DP),
						new BigNumber(1, keyParams.DQ), new BigNumber(1, keyParams.InverseQ));
					return (IPrivateKey) KeyFactory.ForAlgorithm("RSA").GeneratePrivate(spec);
				}
				else if (cert.PrivateKey is DSA)
				{
					dsaParams = ((DSA) cert.PrivateKey).ExportParameters(true);
					// The DSA spec takes the private value X first, then P, Q and G.
					DsaPrivateKeySpec		spec = new DsaPrivateKeySpec(new BigNumber(1, dsaParams.X), new BigNumber(1, dsaParams.P),
						new BigNumber(1, dsaParams.Q), new BigNumber(1, dsaParams.G));
					return (IPrivateKey) KeyFactory.ForAlgorithm("DSA").GeneratePrivate(spec);
				}
			}
			// Returns null when no certificate matches or its key is neither RSA nor DSA.
			return null;
		}
	
		public IPublicKey GetCryptoKey(string name, byte[] publicKey)
		{
			X509Certificate2			cert = null;
			RSAParameters				keyParams;
			DSAParameters				dsaParams;
		
			// Uses the same matching rules as ExportPublicKey, comparing publicKey with each
			// certificate's encoded key value.
			foreach (X509Certificate2 currCert in certificateStore.Certificates)
			{
				if (name.Equals(currCert.Subject))
				{
					cert = currCert;
				}
				else if ((cert == null) && KeyConverter.ContainsUnquotedChars(name, currCert.Subject))
				{
					cert = currCert;
				}
				else if (CertificateCodec.BytesEqual(publicKey, currCert.PublicKey.EncodedKeyValue.RawData))
				{
					cert = currCert;
				}
			}

			if (cert != null)
			{
				// Only keys exposed as RSACryptoServiceProvider or DSACryptoServiceProvider are
				// converted, and only their public parameters are exported; any other key object
				// gives null.
				if (cert.PublicKey.Key is RSACryptoServiceProvider)
				{
					keyParams =	((RSACryptoServiceProvider) cert.PublicKey.Key).ExportParameters(false);
					BigNumber						n = new BigNumber(1, keyParams.Modulus);
					BigNumber						e = new BigNumber(1, keyParams.Exponent);

					return (IPublicKey) KeyFactory.ForAlgorithm("RSA").GeneratePublic(new RsaPublicKeySpec(n, e));
				}
				else if (cert.PublicKey.Key is DSACryptoServiceProvider)
				{
					dsaParams = ((DSACryptoServiceProvider) cert.PublicKey.Key).ExportParameters(false);
					DsaPublicKeySpec				spec = new DsaPublicKeySpec(new BigNumber(1, dsaParams.Y),
						new BigNumber(1, dsaParams.P), new BigNumber(1, dsaParams.Q),
						new BigNumber(1, dsaParams.G));
					return (IPublicKey) KeyFactory.ForAlgorithm("DSA").GeneratePublic(spec);
				}
			}
			return null;
		}
	
		public IntPtr GetHandle()
		{
			// Always throws with code 702; no native handle is exposed.
			throw new HttpOpsException(702, "Functionality not available");
		}

		public void SetHandle(IntPtr certStoreHandle)
		{
			throw new HttpOpsException(702, "Functionality not available");
		}

		public int GetIndex()
		{
			// Always returns -1.
			int						procId = -1;

			return procId;
		}

		/// <summary>
		/// Builds the PEM encoded certificate chain of the named certificate
		/// </summary>
		/// <returns>An array of store certificate objects</returns>
		public StoreCertificate[] GetCertificateChain(string name)
		{
			// The list begins with the named certificate; countPEMs then appends its issuers from
			// the nearest one upward. When nothing matches, the result is an empty array.
			BracketList				tempArray = new BracketList();
			X509Certificate2		tempElem = null;
			byte[]					tempVal;

			foreach (X509Certificate2 currCert in certificateStore.Certificates)
			{
				if ((name.Equals(currCert.FriendlyName)) ||
					(name.Equals(currCert.Subject)))
				{
					tempElem = currCert;
				}
			}
			if (tempElem != null)
			{
				tempVal = CertificateCodec.ReadPemSection(tempElem.RawData, "CERTIFICATE");
				tempArray.Add(new StoreCertificate(tempVal));
				countPEMs(tempElem, tempArray);
			}

			return (StoreCertificate[]) tempArray.ToArray(typeof(StoreCertificate));
		}

		/// <summary>
		/// Adds the issuers of the certificate, found in the system stores, to the list
		/// </summary>
		/// <param name="cert">X509 certificate whose issuers are searched</param>
		/// <param name="arrList">Returned list of X509 certificates</param>
		private void countPEMs(X509Certificate2 cert, BracketList arrList)
		{
			string					certSubject = cert.Subject;
			string					certIssuer = cert.Issuer;
			byte[]					tempArray;

			// A self-signed certificate, whose subject equals its issuer, ends the chain.
			if (certSubject.Equals(certIssuer)) return;

			// The manager here is used only to list store names.
			CertificateManager		manager = new CertificateManager(null, new object());

			// Current-user stores are searched before local-machine ones. The first candidate
			// whose subject equals the issuer and which verifies the child's signature is added,
			// and the search continues upward from it.
			foreach (string s in CertificateCodec.SplitString(manager.ListCurrentUserStores(), "\r\n", true, false))
			{
				X509Store				parentStore = new X509Store(s, StoreLocation.CurrentUser);

				parentStore.Open(OpenFlags.ReadOnly);
				foreach (X509Certificate2 currCert in parentStore.Certificates)
				{
					if (certIssuer.Equals(currCert.Subject))
					{
						tempArray = CertificateCodec.ReadPemSection(currCert.RawData, "CERTIFICATE");
						// The store is closed before verification. If verification fails, scanning
						// goes on with the remaining certificates already enumerated from that
						// store.
						parentStore.Close();
						if (KeyConverter.VerifySignature(cert.RawData, tempArray))
						{
							arrList.Add(new StoreCertificate(tempArray));
							countPEMs(currCert, arrList);
							// Returning here stops all further searching once a verified issuer is
							// found, including the local-machine pass.
							return;
						}
					}
				}
				parentStore.Close();
			}
			// This loop is reached only when no current-user store yielded a verified issuer.
			foreach (string s in CertificateCodec.SplitString(manager.ListLocalMachineStores(), "\r\n", true, false))
			{
				X509Store				parentStore = new X509Store(s, StoreLocation.LocalMachine);

				parentStore.Open(OpenFlags.ReadOnly);
				foreach (X509Certificate2 currCert in parentStore.Certificates)
				{
					if (certIssuer.Equals(currCert.Subject))
					{
						tempArray = CertificateCodec.ReadPemSection(currCert.RawData, "CERTIFICATE");
						parentStore.Close();
						if (KeyConverter.VerifySignature(cert.RawData, tempArray))
						{
							arrList.Add(new StoreCertificate(tempArray));
							countPEMs(currCert, arrList);
							return;
						}
					}
				}
				parentStore.Close();
			}
		}

		public void ImportPfx(string subject, int serialNumber, int startTime, int endTime, StoreCertificate signer,
			CertificateInfo info, BracketList extensions, string keyName, int keyFlags, string signatureAlgorithm)
		{
			// The PKCS#12 blob is built from the given values, with the password field as its
			// password.
			byte[]					pfx = KeyConverter.ExportPkcs12(subject, serialNumber, password, startTime, endTime,
										signer, info, extensions, keyFlags, signatureAlgorithm);
			X509Certificate			newCert = null;

			// An empty password is passed to X509Certificate2 as null.
			if (password.Length > 0)
			{
				// The flags place the key in the machine key set, allow it to be exported later
				// and keep it persisted after this object is released.
				newCert = new X509Certificate2(pfx, password,
					X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | 
					X509KeyStorageFlags.PersistKeySet);
			}
			else
			{
				newCert = new X509Certificate2(pfx, (string) null,
					X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | 
					X509KeyStorageFlags.PersistKeySet);
			}
			// The store is reopened read-write for the add and closed again afterwards.
			certificateStore.Open(OpenFlags.ReadWrite);
			certificateStore.Add((X509Certificate2) newCert);
			certificateStore.Close();
		}

		public byte[] ExportPfx(string pfxPassword)
		{
			// EmptyBytes is returned when no certificate matches.
			byte[]					pfx = EmptyBytes;

			certificateStore.Open(OpenFlags.ReadWrite);
			foreach (X509Certificate2 currCert in certificateStore.Certificates)
			{
				// context.Subject comes from the last SearchCertificate. "*" selects every
				// certificate; otherwise a partial subject match is needed. The PFX of the last
				// selected certificate is returned.
				if (context.Subject.Equals("*") ||
					KeyConverter.ContainsUnquotedChars(context.Subject, currCert.Subject))
				{
					// An empty password is passed as null.
					pfx = currCert.Export(X509ContentType.Pfx, pfxPassword.Length == 0 ? null : pfxPassword);
				}
			}
			certificateStore.Close();
			return pfx;
		}

		public void ImportCertificate(string pfxFile, string pfxPassword, string userName, int keyNumber)
		{
			certificateStore.Open(OpenFlags.ReadWrite);

			// The whole file is read into memory and loaded with the same key flags as ImportPfx.
			X509Certificate			newCert = new X509Certificate2(
				File.ReadAllBytes(pfxFile), pfxPassword.Length == 0 ? null : pfxPassword,
				X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | 
				X509KeyStorageFlags.PersistKeySet);
			certificateStore.Add((X509Certificate2) newCert);
			certificateStore.Close();
		}

		public void ImportEncrypted(string subject, int serialNumber, int startTime, int endTime, StoreCertificate signer,
			CertificateInfo info, BracketList extensions, string keyName, int keyFlags, string signatureAlgorithm)
		{
			// Follows the same steps as ImportPfx.
			byte[]					pfx = KeyConverter.ExportPkcs12(subject, serialNumber, password, startTime, endTime,
										signer, info, extensions, keyFlags, signatureAlgorithm);
			X509Certificate			newCert = null;

			if (password.Length > 0)
			{
				newCert = new X509Certificate2(pfx, password,
					X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | 
					X509KeyStorageFlags.PersistKeySet);
			}
			else
			{
				newCert = new X509Certificate2(pfx, (string) null,
					X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | 
					X509KeyStorageFlags.PersistKeySet);
			}
			certificateStore.Open(OpenFlags.ReadWrite);
			certificateStore.Add((X509Certificate2) newCert);
			certificateStore.Close();
		}

		public string CreateCertificateRequest(byte[] pkcs, long serialNum, int startTime, int endTime, string signatureAlgorithm)
		{
			// The request is taken from its PEM "NEW CERTIFICATE REQUEST" block and decoded; its
			// subject, public key bits and attributes are reused below.
			byte[]					request = CertificateCodec.ExtractPemContent(pkcs, "NEW CERTIFICATE REQUEST");
			CompositeEncoder		csr = new CompositeEncoder();
			csr.Decode(request);
			AsnVersion				ver = new AsnVersion();
			// The value 2 is how X.509 encodes version 3.
			ver.Value = 2;
			CertificationRequest	cert = new CertificationRequest();
			cert.TbsCertificate.VersionField.Version = ver;
			cert.TbsCertificate.SerialNumber.Bytes = new BigNumber(1, CertificateCodec.EncodeInt64(serialNum)).GetBytes();
			cert.TbsCertificate.Signature.Identifier.Id = KeyConverter.GetSignatureOid(signatureAlgorithm);
			// The issuer is the subject of the certificate found by the last SearchCertificate, so
			// a search must come before this call.
			cert.TbsCertificate.Issuer.Names = KeyConverter.ParseDistinguishedName(context.Info.GetSubject());

			AsnTimeField			notBefore = cert.TbsCertificate.Validity.NotBefore;
			DateTime				now = DateTime.UtcNow;
			// Example: startTime 2 and endTime 30 give validity from 2 days after now until 32
			// days after now. UtcNow is read twice, so the two base times can differ slightly.
			notBefore.Time = KeyConverter.FormatAsn1Time(now.AddDays(startTime));
			AsnTimeField			notAfter = cert.TbsCertificate.Validity.NotAfter;
			now = DateTime.UtcNow;
			now = now.AddDays(startTime);
			notAfter.Time = KeyConverter.FormatAsn1Time(now.AddDays(endTime));

			cert.TbsCertificate.Subject = csr.algorithmEncoder.Subject;
			// The public key algorithm is always set to the RSA OID.
			cert.TbsCertificate.PublicKeyInfo.Algorithm.Identifier.Id = "1.2.840.113549.1.1.1";
			cert.TbsCertificate.PublicKeyInfo.PublicKeyBits = csr.algorithmEncoder.PublicKeyInfo.PublicKeyBits;
			cert.SignatureAlgorithm.Identifier.Id = cert.TbsCertificate.Signature.Identifier.Id;

			Asn1Collection			attributes = csr.algorithmEncoder.Attributes;
			// Extensions are added only when the request's attributes are a
			// SetOfAttributeValuesEncoder with at least one entry.
			if ((attributes is SetOfAttributeValuesEncoder) &&
				(((SetOfAttributeValuesEncoder) attributes).GetCount() > 0))
			{
				cert.TbsCertificate.Extensions.Present = true;
				Asn1Collection		extensions = KeyConverter.ParseAttributeSet((SetOfAttributeValuesEncoder) attributes);
				cert.TbsCertificate.Extensions.Bytes = ((ExtensionList) extensions).Encode();
			}

			// The private key is looked up by the Info identity, and the public key by the context
			// subject and encoded bytes. The method returns null only when both are missing.
			IPrivateKeyParameters	privateKey = (IPrivateKeyParameters) GetPrivateKey(context.Info.GetIdentity(), password);
			IRsaPublicKey			publicKey = (IRsaPublicKey) GetCryptoKey(context.Subject, context.Encoded);

			if ((privateKey == null) && (publicKey == null))
			{
				return null;
			}

			RSAParameters			rsaParams = new RSAParameters();

			// Public values are set first when ExportPublicKey finds a key. When the identity also
			// has a private key, its modulus and exponents replace them, so the private key takes
			// precedence.
			if (ExportPublicKey(context.Subject, context.Encoded).Length > 0)
			{
				rsaParams.Modulus = NormalizeBN(publicKey.GetModulus());
				rsaParams.Exponent = NormalizeBN(publicKey.GetPublicExponent());
			}
			if (HasPrivateKeyFor(context.Info.GetIdentity()))
			{
				rsaParams.Modulus = NormalizeBN(privateKey.GetModulus());
				rsaParams.D = NormalizeBN(privateKey.GetPrivateExponent());
				if (privateKey is IRsaPrivateCrtKey)
				{
					IRsaPrivateCrtKey	crtKey = (IRsaPrivateCrtKey) privateKey;
					rsaParams.Exponent = NormalizeBN(crtKey.GetPublicExponent());
					rsaParams.P = NormalizeBN(crtKey.GetPrimeP());
					rsaParams.Q = NormalizeBN(crtKey.GetPrimeQ());
					rsaParams.DP = NormalizeBN(crtKey.GetPrimeExponentP());
					rsaParams.DQ = NormalizeBN(crtKey.GetPrimeExponentQ());
					rsaParams.InverseQ = NormalizeBN(crtKey.GetCrtCoefficient());
				}
			}

			PaddedRsaProvider		rsa = new PaddedRsaProvider();
			rsa.ImportParameters(rsaParams);
			// The TbsCertificate encoding is signed with the hash algorithm that
			// CryptoProviderBase maps from signatureAlgorithm.
			byte[]					signature = rsa.SignHash(cert.TbsCertificate.Encode(),
										CryptoProviderBase.GetInstance().GetHashAlgorithm(signatureAlgorithm));

			// A zero byte, the unused-bits count, is put in front of a nonempty signature. An
			// empty signature is stored unchanged.
			if ((signature != null) && (signature.Length > 0))
			{
				byte[]				padded = new byte[signature.Length + 1];
				Array.Copy(signature, 0, padded, 1, signature.Length);
				cert.SignatureValue.Bytes = padded;
			}
			else
			{
				cert.SignatureValue.Bytes = signature;
			}
			// The whole certificate is encoded and returned as PEM "CERTIFICATE" text.
			return CertificateCodec.DecodeUtf8(CertificateCodec.ReadPemSection(cert.Encode(), "CERTIFICATE"));
		}

		/// <summary>
		/// Installs a certificate together with the key held in an existing key container
		/// </summary>
		/// <param name="cert">Base64 PEM encoded cert</param>
		/// <param name="containerName">Name of the key container</param>
		/// <param name="providerName">Cryptographic service provider holding the key container</param>
		/// <param name="keyNumber">Key number of the key to use</param>
		public void InstallKeyPair(byte[] cert, string containerName, string providerName, int keyNumber)
		{
			// ParseProvider returns the provider type and receives the name by ref, so the name
			// used afterwards is whatever it leaves there.
			uint					providerType = CryptoKeyHandle.ParseProvider(ref providerName);
			CspKeyContainerInfo		containerInfo = new CspKeyContainerInfo(
										new CspParameters((int) providerType, providerName, containerName));
			CspParameters			param;

			// Throws code 221 when the named container is not accessible.
			if (!containerInfo.Accessible)
			{
				throw new HttpOpsException(221, "Could not find key: a key with that name does not exist.");
			}
			param = new CspParameters((int) providerType, providerName, containerName);
			// KeyNumber selects which key in the container is used.
			param.KeyNumber = keyNumber;

			RSACryptoServiceProvider	rcsp = new RSACryptoServiceProvider(param);

			byte[]					target = CertificateCodec.ExtractPemContent(cert, "CERTIFICATE");
			X509Certificate2		newCert = new X509Certificate2(target);

			// The public keys are compared only when a container name is given, using the
			// certificate key cast to RSACryptoServiceProvider; a mismatch throws code 282.
			if (!CertificateCodec.IsNullOrEmpty(containerName))
			{
				if (!CertificateCodec.BytesEqual(((RSACryptoServiceProvider) newCert.PublicKey.Key).ExportCspBlob(false),
					rcsp.ExportCspBlob(false)))
				{
					throw new HttpOpsException(282, "The public key doesn't match!");
				}
			}

			// The key is attached before the add, so the stored certificate is linked to the
			// container's key.
			newCert.PrivateKey = rcsp;
			certificateStore.Open(OpenFlags.ReadWrite);
			certificateStore.Add(newCert);
			certificateStore.Close();
		}
	
		private static byte[] NormalizeBN(BigNumber bigElem)
		{
			// A null value passes through as null, so the matching RSAParameters field stays
			// unset.
			return bigElem != null ? bigElem.GetBytes() : null;
		}
	}

#endregion
}
