/*
 * Wraps a .NET X509Store chosen by Load and answers certificate and key queries against it.
 * SearchCertificate picks one certificate by issuer and serial, by a subject field or by encoded
 * data, and copies its details into a new ConnectionSettings. It also keeps the subject, the data
 * and that result in shared fields, which RenameCertificate and EncryptData read later, so those
 * two need a search first. The other lookups match a name against two certificate fields. They
 * then export keys as PEM text or key objects, report private-key details, or collect an issuer
 * chain from the user and machine stores. Further methods add PKCS #12 or CSP-backed certificates
 * to the store, export matches to a PFX file, and build and sign a new PEM certificate from a PEM
 * certificate request.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MelmeTro.As2connectorOps;
using nsoftware.Sys.Internal.Public;

namespace AS2Connector34y
{
	/// <summary>
	/// Holds one store at a time in storeInfo. Every query dereferences storeInfo.Store and expects
	/// Load to have set it.
	/// </summary>
	internal sealed class CertificateStore2 : ComponentBase, ICertificateStore
	{
		/// <summary>
		/// Subject from the latest SearchCertificate. RenameCertificate filters by it, with "*"
		/// taking everything. EncryptData uses it for the issued name and for its key lookups.
		/// </summary>
		private string lastSubject;
		/// <summary>
		/// Encoded bytes from the latest SearchCertificate, passed as key data to FindKey and
		/// ExportPublicKey inside EncryptData.
		/// </summary>
		private byte[] lastEncoded;
		/// <summary>
		/// Shared state. Name receives the password given to Load and serves as the PKCS #12
		/// password in the import methods and as the key password in EncryptData. Store is the
		/// loaded store. Certificate is the result of the last SearchCertificate.
		/// </summary>
		private RsaKeyFactory.CertificateStoreInfo storeInfo;

		/// <summary>
		/// Drops the store before the base class cleans up; on the non-disposing path the store is
		/// left alone.
		/// </summary>
		public override void ReleaseResources(bool disposing)
		{
			if (disposing)
			{
				Reset();
			}
			base.ReleaseResources(disposing);
		}

		/// <summary>
		/// A location of 0 selects CurrentUser and any other value selects LocalMachine. The store
		/// name arrives as bytes and is turned into a string. The new store is then passed on with
		/// OpenFlags.ReadWrite before any query enumerates it.
		/// </summary>
		public void Load(int location, byte[] storeName, string password)
		{
			storeInfo.Name = password;
			storeInfo.Store = new X509Store(CertificateCodec.BytesToString(storeName),
				location == 0 ? StoreLocation.CurrentUser : StoreLocation.LocalMachine);
			BlowfishCipher.x<X509Store>(storeInfo.Store, OpenFlags.ReadWrite, 392, 511);
		}

		/// <summary>
		/// Clearing the field after handing the store to the helper makes a second Reset a no-op.
		/// </summary>
		public void Reset()
		{
			if (storeInfo.Store != null)
			{
				ObjectIdentifierElement.e<X509Store>(storeInfo.Store, 32, '\u0004');
				storeInfo.Store = null;
			}
		}

		/// <summary>
		/// Empty issuer and serial keep SearchCertificate out of its issuer-and-serial branch, so
		/// only the subject and data rules apply.
		/// </summary>
		public ConnectionSettings GetCertificateByData(string subject, byte[] encoded)
		{
			return SearchCertificate("", "", subject, encoded);
		}

		/// <summary>
		/// With both values non-empty, SearchCertificate compares only issuer plus serial number;
		/// subject and data are never tried.
		/// </summary>
		public ConnectionSettings GetCertificate(string issuer, string serialNumber)
		{
			return SearchCertificate(issuer, serialNumber, "", (byte[])null);
		}

		/// <summary>
		/// Scans every certificate and keeps the last one that matches, so later matches override
		/// earlier ones. When issuer and serialNumber are both non-empty, only an exact match of
		/// both counts, for every candidate. Otherwise an exact subject match wins, and a
		/// ContainsAllTokens match is taken only while nothing is found yet. A byte comparison with
		/// the decoded data comes last. Example: candidate A matching by tokens, then B matching
		/// exactly, ends with B. B then A also ends with B, because A's token branch needs found to
		/// be null.
		/// </summary>
		public ConnectionSettings SearchCertificate(string issuer, string serialNumber, string subject, byte[] encoded)
		{
			X509Certificate2 found = null;
			// The subject and data are stored before the scan, so RenameCertificate and
			// EncryptData see them even when nothing matches.
			lastSubject = subject;
			lastEncoded = CertificateCodec.CopyBytes(encoded);
			X509Certificate2Enumerator enumerator = (X509Certificate2Enumerator)MimeAttachment.EnumerateCertificates<X509Certificate2Collection>(
				Rc2Encryptor.M<X509Store>(storeInfo.Store, 107, '\''), 1007, 909);
			while (CICMPDLL.J<X509Certificate2Enumerator>(enumerator, 887, '̇'))
			{
				X509Certificate2 candidate = (X509Certificate2)PasswordRsaKey.C<X509Certificate2Enumerator>(enumerator, 317, 'Ĝ');
				if (HashDeriveBytes.GetStringLength<string>(issuer, 'ù', 'ê') > 0 && HashDeriveBytes.GetStringLength<string>(serialNumber, 'Ŕ', 'Ň') > 0)
				{
					if (ConnectorBase.AreEqual<string, string>(issuer, MatchReader.GetIssuer<X509Certificate>(candidate, 7, '%'), 299, 'Ē')
						&& ConnectorBase.AreEqual<string, string>(serialNumber, ContainerNode.GetSerialText<X509Certificate2>(candidate, 'ő', 352), 946, '\u038B'))
					{
						found = candidate;
					}
				}
				else if (HashDeriveBytes.GetStringLength<string>(subject, 'ʚ', 'ʉ') > 0
					&& ConnectorBase.AreEqual<string, string>(subject, ObjectHashtable.GetCertificateField<X509Certificate>(candidate, 'ŀ', 366), 797, '̤'))
				{
					found = candidate;
				}
				else if (found == null && HashDeriveBytes.GetStringLength<string>(subject, 'Ϋ', 'θ') > 0
					&& KeyConverter.ContainsAllTokens(subject, ObjectHashtable.GetCertificateField<X509Certificate>(candidate, 'ω', 999)))
				{
					found = candidate;
				}
				else if (CertificateCodec.BytesEqual(KeyConverter.DecodeKeyBlob(encoded), NumberHelper.v<X509Certificate>(candidate, X509ContentType.Cert, 11, 16)))
				{
					found = candidate;
				}
			}
			// Every call replaces the previous result with a fresh ConnectionSettings. When
			// nothing matched, it is returned empty rather than null, and EncryptData still reads
			// it through storeInfo.Certificate.
			storeInfo.Certificate = new ConnectionSettings();
			if (found != null)
			{
				storeInfo.Certificate.SetKeyBytes(CertificateCodec.CopyBytes(NetworkParameters.H<X509Certificate2>(found, 851, 818)));
				storeInfo.Certificate.SetTitle(FormatNotBefore(found));
				storeInfo.Certificate.V(FormatNotAfter(found));
				storeInfo.Certificate.SetAttributes(GetExtensions(found));
				storeInfo.Certificate.G(FormatDistinguishedName(MatchReader.GetIssuer<X509Certificate>(found, 35, '\u0001')));
				storeInfo.Certificate.H(GetFriendlyName(found));
				storeInfo.Certificate.y(GetKeyAlgorithm(found));
				storeInfo.Certificate.i(VVI.K<AsymmetricAlgorithm>(DataEncoderBase.e<PublicKey>(FirewallSettings.GetPublicKey<X509Certificate2>(found, 150, 222), 314, 302), 979, 'Ί'));
				storeInfo.Certificate.j(ContainerNode.GetSerialText<X509Certificate2>(found, '\u008C', 189));
				storeInfo.Certificate.k(GetSignatureAlgorithm(found));
				storeInfo.Certificate.P(FormatDistinguishedName(found.Subject));
				// The three fingerprints are computed over the certificate's full DER encoding
				// (RawData) with MD5, SHA-1 and SHA-256.
				storeInfo.Certificate.C(KeyConverter.ComputeFingerprint("MD5", found.RawData));
				storeInfo.Certificate.W(KeyConverter.ComputeFingerprint("SHA1", found.RawData));
				storeInfo.Certificate.e(KeyConverter.ComputeFingerprint("SHA256", found.RawData));
				storeInfo.Certificate.Mb(GetVersion(found));
				storeInfo.Certificate.Q(found.FriendlyName);
			}
			return storeInfo.Certificate;
		}

		/// <summary>
		/// Splits on ", ", trims stray commas from each part and prepends it to the result, which
		/// reverses the component order. Example: "CN=A, O=B, C=US" gives "CN=A", then "O=B, CN=A",
		/// then "C=US, O=B, CN=A". Only the first part placed, while the result is still empty,
		/// gets no trailing separator, so no ", " is left at the end.
		/// </summary>
		private string FormatDistinguishedName(string distinguishedName)
		{
			string[] parts = (string[])RijndaelTransform.SplitText<string>(distinguishedName, new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries, 'ȝ', 552);
			string result = "";
			for (int index = 0; index < parts.Length; index++)
			{
				string part;
				if (HashDeriveBytes.GetStringLength<string>(result, '\u0096', '\u0085') <= 0)
				{
					part = ErrorDescriber.DecodeTrimmed<string>(parts[index], new char[] { ',' }, 'Ϗ', 1004);
				}
				else
				{
					part = ContextHelper.JoinStrings<string, string>(ErrorDescriber.DecodeTrimmed<string>(parts[index], new char[] { ',' }, 'Ɏ', 621), ", ", 'M', '\u0004');
				}
				result = ContextHelper.JoinStrings<string, string>(part, result, 'ƌ', 'ǅ');
			}
			return result;
		}

		/// <summary>
		/// Removes from the loaded store every certificate whose value from either of the two name
		/// lookups equals name. Nothing is removed when none match.
		/// </summary>
		public void SetPassphrase(string name)
		{
			X509Certificate2Enumerator enumerator = (X509Certificate2Enumerator)MimeAttachment.EnumerateCertificates<X509Certificate2Collection>(
				Rc2Encryptor.M<X509Store>(storeInfo.Store, 845, '́'), 615, 517);
			while (enumerator.MoveNext())
			{
				X509Certificate2 candidate = (X509Certificate2)PasswordRsaKey.C<X509Certificate2Enumerator>(enumerator, 632, 'ə');
				if (ConnectorBase.AreEqual<string, string>(name, AppRunTasks.v<X509Certificate2>(candidate, 396, 399), 679, 'ʞ')
					|| ConnectorBase.AreEqual<string, string>(name, ObjectHashtable.GetCertificateField<X509Certificate>(candidate, 'ǰ', 478), 425, 'Ɛ'))
				{
					storeInfo.Store.Remove(candidate);
				}
			}
		}

		/// <summary>
		/// Formats the start date with the pattern "dd-MMM-yyyy HH:mm:ss" through
		/// HttpDate.FormatNumericZone; FormatNotAfter uses the same pattern for the expiry.
		/// </summary>
		protected internal string FormatNotBefore(X509Certificate2 certificate)
		{
			return HttpDate.FormatNumericZone(EdiWriter.GetNotBefore<X509Certificate2>(certificate, 'Ȥ', 577), "dd-MMM-yyyy HH:mm:ss");
		}

		protected internal string FormatNotAfter(X509Certificate2 certificate)
		{
			return HttpDate.FormatNumericZone(ResponseInfo.GetExpiry<X509Certificate2>(certificate, 746, 720), "dd-MMM-yyyy HH:mm:ss");
		}

		/// <summary>
		/// Turns each extension, in the certificate's own order, into a ContentPart holding its OID
		/// text, its raw encoded value and its critical flag. A certificate without extensions
		/// yields an empty list.
		/// </summary>
		protected internal SegmentArrayList GetExtensions(X509Certificate2 certificate)
		{
			SegmentArrayList extensions = new SegmentArrayList();
			X509ExtensionEnumerator enumerator = (X509ExtensionEnumerator)TaskInfo.P<X509ExtensionCollection>(
				SystemNTLM.GetExtensions<X509Certificate2>(certificate, 377, 288), 'Ƥ', 'Ǚ');
			while (enumerator.MoveNext())
			{
				X509Extension extension = (X509Extension)SchemaReader.h<X509ExtensionEnumerator>(enumerator, 558, 533);
				extensions.Add(new ContentPart(
					VL.d<Oid>(GetLicenseInfo.ExtractOid<AsnEncodedData>(extension, 117, 17), 'ñ', 180),
					RequestSettings.ExtractRawData<AsnEncodedData>(extension, 185, 206),
					extension.Critical));
			}
			return extensions;
		}

		/// <summary>
		/// Returns certificate.FriendlyName when the first lookup yields a non-empty string;
		/// otherwise it falls back to the field read by GetCertificateField.
		/// </summary>
		protected internal string GetFriendlyName(X509Certificate2 certificate)
		{
			return HashDeriveBytes.GetStringLength<string>(AppRunTasks.v<X509Certificate2>(certificate, 531, 528), 'ʇ', 'ʔ') > 0
				? certificate.FriendlyName
				: ObjectHashtable.GetCertificateField<X509Certificate>(certificate, '˘', 758);
		}

		/// <summary>
		/// Finds the last certificate whose name lookups equal name and exports its private key as
		/// PEM text. An empty string comes back when nothing matches or when the key is neither RSA
		/// nor DSA. Certificates added by the import methods here carry
		/// X509KeyStorageFlags.Exportable.
		/// </summary>
		public string ExportPrivateKey(string name, string password)
		{
			X509Certificate2 found = null;
			X509Certificate2Enumerator enumerator = (X509Certificate2Enumerator)MimeAttachment.EnumerateCertificates<X509Certificate2Collection>(
				Rc2Encryptor.M<X509Store>(storeInfo.Store, 590, 'Ȃ'), 887, 789);
			while (CICMPDLL.J<X509Certificate2Enumerator>(enumerator, 63, 'O'))
			{
				X509Certificate2 candidate = (X509Certificate2)PasswordRsaKey.C<X509Certificate2Enumerator>(enumerator, 230, 'Ç');
				if (ConnectorBase.AreEqual<string, string>(name, AppRunTasks.v<X509Certificate2>(candidate, 576, 579), 190, '\u0087')
					|| ConnectorBase.AreEqual<string, string>(name, ObjectHashtable.GetCertificateField<X509Certificate>(candidate, 'Ş', 368), 368, 'ŉ'))
				{
					found = candidate;
				}
			}
			if (found != null)
			{
				if (DsaAsn1Key.FromCertificate<X509Certificate2>(found, 'ʶ', 'ʣ') is RSA)
				{
					RSAParameters parameters = HmacMd5.P<RSA>((RSA)DsaAsn1Key.FromCertificate<X509Certificate2>(found, '̵', '̠'), true, 125, 112);
					CertificateSet privateKey = new CertificateSet();
					// After version 0, the eight integers are assigned in the PKCS #1
					// RSAPrivateKey order: modulus, public exponent, private exponent, the two
					// primes, the two CRT exponents and the coefficient.
					privateKey.version.u = 0;
					privateKey.issuerName.ahh = new IntegerEncoder(1, parameters.Modulus).F();
					privateKey.subjectName.ahh = new IntegerEncoder(1, parameters.Exponent).F();
					privateKey.extensions.ahh = new IntegerEncoder(1, parameters.D).F();
					privateKey.notBefore.ahh = new IntegerEncoder(1, parameters.P).F();
					privateKey.notAfter.ahh = new IntegerEncoder(1, parameters.Q).F();
					privateKey.publicKey.ahh = new IntegerEncoder(1, parameters.DP).F();
					privateKey.signature.ahh = new IntegerEncoder(1, parameters.DQ).F();
					privateKey.signer.ahh = new IntegerEncoder(1, parameters.InverseQ).F();
					privateKey.trailer.ahi = false;
					// The encoded RSA key becomes the payload of an outer structure with version 0
					// and the rsaEncryption OID, the PKCS #8 private-key-info layout, before PEM
					// armouring.
					SignerInfoCodec keyInfo = new SignerInfoCodec();
					keyInfo.Version.u = 0;
					keyInfo.Data.u.u = "1.2.840.113549.1.1.1";
					keyInfo.Extensions.ahh = privateKey.W();
					keyInfo.Flag.ahi = false;
					return CertificateCodec.BytesToString(CertificateCodec.EncodePem(keyInfo.W(), "RSA PRIVATE KEY"));
				}
				if (DsaAsn1Key.FromCertificate<X509Certificate2>(found, 'τ', 'ϑ') is DSA)
				{
					DSAParameters parameters = ContextHelper.ExportDsaParameters<DSA>((DSACryptoServiceProvider)DsaAsn1Key.FromCertificate<X509Certificate2>(found, '·', 'Β'), true, 363, 332);
					// The DSA domain parameters P, Q and G go into the algorithm parameters of the
					// outer structure. Only the private value X is encoded as the key payload,
					// under the id-dsa OID.
					PathSequence dsaParameters = new PathSequence();
					dsaParameters.nameField.ahh = new IntegerEncoder(1, parameters.P).F();
					dsaParameters.typeField.ahh = new IntegerEncoder(1, parameters.Q).F();
					dsaParameters.valueField.ahh = new IntegerEncoder(1, parameters.G).F();
					NullField privateValue = new NullField();
					privateValue.ahh = new IntegerEncoder(1, parameters.X).F();
					SignerInfoCodec keyInfo = new SignerInfoCodec();
					keyInfo.Version.u = 0;
					keyInfo.Data.u.u = "1.2.840.10040.4.1";
					keyInfo.Data.amz.F(true);
					keyInfo.Data.amz = dsaParameters;
					keyInfo.Extensions.ahh = privateValue.W();
					keyInfo.Flag.ahi = false;
					return CertificateCodec.BytesToString(CertificateCodec.EncodePem(keyInfo.W(), "DSA PRIVATE KEY"));
				}
			}
			return "";
		}

		/// <summary>
		/// Uses the same last-match name search as ExportPrivateKey and returns false when no
		/// certificate matches.
		/// </summary>
		public bool HasPrivateKey(string name)
		{
			X509Certificate2 found = null;
			X509Certificate2Enumerator enumerator = (X509Certificate2Enumerator)MimeAttachment.EnumerateCertificates<X509Certificate2Collection>(
				Rc2Encryptor.M<X509Store>(storeInfo.Store, 993, 'έ'), 339, 305);
			while (enumerator.MoveNext())
			{
				X509Certificate2 candidate = (X509Certificate2)PasswordRsaKey.C<X509Certificate2Enumerator>(enumerator, 507, 'ǚ');
				if (ConnectorBase.AreEqual<string, string>(name, AppRunTasks.v<X509Certificate2>(candidate, 709, 710), 852, 'ͭ')
					|| ConnectorBase.AreEqual<string, string>(name, ObjectHashtable.GetCertificateField<X509Certificate>(candidate, '÷', 217), 185, '\u0080'))
				{
					found = candidate;
				}
			}
			return found != null && found.HasPrivateKey;
		}

		/// <summary>
		/// Returns the CSP key container name of the last name match when it has a private key, and
		/// "" otherwise. The cast to ICspAsymmetricAlgorithm requires that key to come from a CSP
		/// provider.
		/// </summary>
		public string GetContainerName(string name)
		{
			X509Certificate2 found = null;
			X509Certificate2Enumerator enumerator = (X509Certificate2Enumerator)MimeAttachment.EnumerateCertificates<X509Certificate2Collection>(
				Rc2Encryptor.M<X509Store>(storeInfo.Store, 12, '@'), 843, 809);
			while (CICMPDLL.J<X509Certificate2Enumerator>(enumerator, 787, 'ͣ'))
			{
				X509Certificate2 candidate = (X509Certificate2)PasswordRsaKey.C<X509Certificate2Enumerator>(enumerator, 242, 'Ó');
				if (ConnectorBase.AreEqual<string, string>(name, AppRunTasks.v<X509Certificate2>(candidate, 241, 242), 642, 'ʻ')
					|| ConnectorBase.AreEqual<string, string>(name, ObjectHashtable.GetCertificateField<X509Certificate>(candidate, 'Ɖ', 423), 284, 'ĥ'))
				{
					found = candidate;
				}
			}
			return found != null && found.HasPrivateKey
				? ((ICspAsymmetricAlgorithm)found.PrivateKey).CspKeyContainerInfo.KeyContainerName
				: "";
		}

		/// <summary>
		/// Matches an exact subject field, then a token match while nothing is found yet, then byte
		/// equality of keyData with the encoded public key; the last match wins. Returns "" when
		/// nothing matches or when the key algorithm is neither RSA nor DSA.
		/// </summary>
		public string ExportPublicKey(string subject, byte[] keyData)
		{
			X509Certificate2 found = null;
			X509Certificate2Enumerator enumerator = (X509Certificate2Enumerator)MimeAttachment.EnumerateCertificates<X509Certificate2Collection>(
				Rc2Encryptor.M<X509Store>(storeInfo.Store, 998, 'Ϊ'), 813, 847);
			while (CICMPDLL.J<X509Certificate2Enumerator>(enumerator, 862, '̮'))
			{
				X509Certificate2 candidate = (X509Certificate2)PasswordRsaKey.C<X509Certificate2Enumerator>(enumerator, 706, 'ˣ');
				if (ConnectorBase.AreEqual<string, string>(subject, ObjectHashtable.GetCertificateField<X509Certificate>(candidate, '͚', 884), 863, 'ͦ'))
				{
					found = candidate;
				}
				else if (found == null && KeyConverter.ContainsAllTokens(subject, ObjectHashtable.GetCertificateField<X509Certificate>(candidate, 'ɧ', 585)))
				{
					found = candidate;
				}
				else if (CertificateCodec.BytesEqual(keyData, RequestSettings.ExtractRawData<AsnEncodedData>(
					RsaPrivateKey.w<PublicKey>(FirewallSettings.GetPublicKey<X509Certificate2>(candidate, 705, 649), 139, 218), 731, 684)))
				{
					found = candidate;
				}
			}
			if (found != null)
			{
				if (ConnectorBase.AreEqual<string, string>(VL.d<Oid>(XteaEncryptor.v<PublicKey>(FirewallSettings.GetPublicKey<X509Certificate2>(found, 859, 787), 183, 154), '˶', 691), "1.2.840.113549.1.1.1", 544, 'ș'))
				{
					byte[] publicKey = (byte[])ReceiveMdnOperation.ExtractPublicKey<X509Certificate>(found, 684, 657);
					// The key bytes are copied one position right into a zero-filled array, so the
					// first byte is the BIT STRING unused-bits count of 0. Example: a 270-byte key
					// becomes 271 bytes starting with 0x00.
					byte[] bitString = new byte[publicKey.Length + 1];
					GetTaskCommand.I<Array, Array>(publicKey, 0, bitString, 1, publicKey.Length, '˝', 'ˤ');
					SubjectPublicKeyInfo keyInfo = new SubjectPublicKeyInfo();
					keyInfo.Algorithm.u.u = "1.2.840.113549.1.1.1";
					keyInfo.PublicKeyBits.ahh = bitString;
					return CertificateCodec.BytesToString(CertificateCodec.EncodePem(keyInfo.W(), "RSA PUBLIC KEY"));
				}
				if (ConnectorBase.AreEqual<string, string>(VL.d<Oid>(XteaEncryptor.v<PublicKey>(FirewallSettings.GetPublicKey<X509Certificate2>(found, 287, 343), 399, 418), '`', 37), "1.2.840.10040.4.1", 56, '\u0001'))
				{
					// The DSA parameters are taken raw from the certificate. The value 48 (0x30)
					// is the DER SEQUENCE tag used for this parameter node in the algorithm
					// identifier.
					Asn1Node parameters = new Asn1Node();
					parameters.G(48);
					parameters.Q(FirewallSettings.GetPublicKey<X509Certificate2>(found, 902, 974).EncodedParameters.RawData);
					byte[] publicKey = found.GetPublicKey();
					byte[] bitString = new byte[publicKey.Length + 1];
					Array.Copy(publicKey, 0, bitString, 1, publicKey.Length);
					SubjectPublicKeyInfo keyInfo = new SubjectPublicKeyInfo();
					keyInfo.Algorithm.u.u = "1.2.840.10040.4.1";
					keyInfo.Algorithm.amz.ahi = true;
					keyInfo.Algorithm.amz.u = 48;
					keyInfo.Algorithm.amz = parameters;
					keyInfo.PublicKeyBits.ahh = bitString;
					return CertificateCodec.BytesToString(CertificateCodec.EncodePem(keyInfo.W(), "DSA PUBLIC KEY"));
				}
			}
			return "";
		}

		/// <summary>
		/// Maps the rsaEncryption and id-dsa OIDs to fixed labels; any other algorithm yields "".
		/// </summary>
		protected internal string GetKeyAlgorithm(X509Certificate2 certificate)
		{
			string algorithm = ObjectHashtable.GetCertificateField<X509Certificate>(certificate, 'Ų', 349);
			if (ConnectorBase.AreEqual<string, string>(algorithm, "1.2.840.113549.1.1.1", 288, 'ę'))
			{
				return "RSA_RSA";
			}
			if (ConnectorBase.AreEqual<string, string>(algorithm, "1.2.840.10040.4.1", 849, 'ͨ'))
			{
				return "X957_DSA";
			}
			return "";
		}

		/// <summary>
		/// Checks three OIDs in order and returns fixed labels for them; anything else goes through
		/// KeyConverter.OidToFriendlyName. The first two OIDs are the OIW and PKCS #1 identifiers
		/// for SHA-1 with RSA.
		/// </summary>
		protected internal string GetSignatureAlgorithm(X509Certificate2 certificate)
		{
			if (ConnectorBase.AreEqual<string, string>(VL.d<Oid>(Pkcs12AttributeSetCodec.GetSignatureAlgorithm<X509Certificate2>(certificate, 77, 39), 'ǟ', 410), "1.3.14.3.2.29", 227, 'Ú'))
			{
				return "sha1RSA";
			}
			if (ConnectorBase.AreEqual<string, string>(VL.d<Oid>(Pkcs12AttributeSetCodec.GetSignatureAlgorithm<X509Certificate2>(certificate, 515, 617), 'ƪ', 495), "1.2.840.113549.1.1.5", 218, 'ã'))
			{
				return "RSA_SHA1RSA";
			}
			if (Pkcs12AttributeSetCodec.GetSignatureAlgorithm<X509Certificate2>(certificate, 916, 1022).Value.Equals("1.2.840.10040.4.3"))
			{
				return "DATA_STRUCTURE";
			}
			return KeyConverter.OidToFriendlyName(certificate.SignatureAlgorithm.Value);
		}

		/// <summary>
		/// Maps version numbers 1 to 3 onto "V1" to "V3"; any other number gives "".
		/// </summary>
		protected internal string GetVersion(X509Certificate2 certificate)
		{
			switch (ItemCollector.GetCertificateVersion<X509Certificate2>(certificate, 'ŋ', 327))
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

		/// <summary>
		/// Re-encodes each certificate of the loaded store as PEM, in index order. It then reports
		/// each one to settings through LogCertificateFlags, with the friendly name, thumbprint,
		/// signature algorithm and private-key flag read back from the parsed Certificate.
		/// </summary>
		public void ExportChain(CertificateExportSettings settings)
		{
			for (int index = 0; index < storeInfo.Store.Certificates.Count; index++)
			{
				byte[] pem = CertificateCodec.EncodePem(NetworkParameters.H<X509Certificate2>(
					DeflaterCore.SelectCertificate<X509Certificate2Collection>(Rc2Encryptor.M<X509Store>(storeInfo.Store, 912, 'Ϝ'), index, 312, 'ę'), 856, 825), "CERTIFICATE");
				Certificate certificate = new Certificate(pem);
				settings.LogCertificateFlags(pem, certificate.GetFriendlyName(), certificate.GetThumbprint(), certificate.GetSignatureAlgorithm(), certificate.HasPrivateKey());
			}
		}

		/// <summary>
		/// Uses the same last-match name search as ExportPrivateKey but returns key objects built
		/// from the exported parameters. RSA gives a CRT private key from all eight values, and DSA
		/// gives a key from X, P, Q and G. Returns null when nothing matches or the algorithm is
		/// neither.
		/// </summary>
		public AsymmetricKey GetPrivateKey(string name, string password)
		{
			X509Certificate2 found = null;
			X509Certificate2Enumerator enumerator = (X509Certificate2Enumerator)MimeAttachment.EnumerateCertificates<X509Certificate2Collection>(
				Rc2Encryptor.M<X509Store>(storeInfo.Store, 964, 'Έ'), 870, 772);
			while (CICMPDLL.J<X509Certificate2Enumerator>(enumerator, 791, 'ͧ'))
			{
				X509Certificate2 candidate = (X509Certificate2)PasswordRsaKey.C<X509Certificate2Enumerator>(enumerator, 762, '˛');
				if (ConnectorBase.AreEqual<string, string>(name, AppRunTasks.v<X509Certificate2>(candidate, 509, 510), 267, 'Ĳ')
					|| ConnectorBase.AreEqual<string, string>(name, ObjectHashtable.GetCertificateField<X509Certificate>(candidate, 'ǉ', 487), 224, 'Ù'))
				{
					found = candidate;
				}
			}
			if (found != null)
			{
				if (DsaAsn1Key.FromCertificate<X509Certificate2>(found, 'Ç', 'Ò') is RSA)
				{
					RSAParameters parameters = HmacMd5.P<RSA>((RSA)DsaAsn1Key.FromCertificate<X509Certificate2>(found, '\u0090', '\u0085'), true, 720, 733);
					KeySpec spec = new RsaCrtPrivateKeySpec(new IntegerEncoder(1, parameters.Modulus), new IntegerEncoder(1, parameters.Exponent),
						new IntegerEncoder(1, parameters.D), new IntegerEncoder(1, parameters.P), new IntegerEncoder(1, parameters.Q),
						new IntegerEncoder(1, parameters.DP), new IntegerEncoder(1, parameters.DQ), new IntegerEncoder(1, parameters.InverseQ));
					return (AsymmetricKey)(object)KeyFactory.ForAlgorithm("RSA").GeneratePrivate(spec);
				}
				if (DsaAsn1Key.FromCertificate<X509Certificate2>(found, 'ϸ', 'ϭ') is DSA)
				{
					DSAParameters parameters = ((DSA)DsaAsn1Key.FromCertificate<X509Certificate2>(found, 'Ⱦ', 'ȫ')).ExportParameters(true);
					KeySpec spec = new DsaPrivateKeySpec(new IntegerEncoder(1, parameters.X), new IntegerEncoder(1, parameters.P),
						new IntegerEncoder(1, parameters.Q), new IntegerEncoder(1, parameters.G));
					return (AsymmetricKey)(object)KeyFactory.ForAlgorithm("DSA").GeneratePrivate(spec);
				}
			}
			return null;
		}

		/// <summary>
		/// Uses the same three matching rules as ExportPublicKey. It builds an RSA public key from
		/// modulus and exponent, or a DSA key from Y, P, Q and G, only when the key object is the
		/// matching CryptoServiceProvider type. Otherwise, or when nothing matches, it returns
		/// null.
		/// </summary>
		public IPublicKey FindKey(string subject, byte[] keyData)
		{
			X509Certificate2 found = null;
			X509Certificate2Enumerator enumerator = (X509Certificate2Enumerator)MimeAttachment.EnumerateCertificates<X509Certificate2Collection>(
				Rc2Encryptor.M<X509Store>(storeInfo.Store, 241, '½'), 977, 947);
			while (CICMPDLL.J<X509Certificate2Enumerator>(enumerator, 321, 'ı'))
			{
				X509Certificate2 candidate = (X509Certificate2)PasswordRsaKey.C<X509Certificate2Enumerator>(enumerator, 507, 'ǚ');
				if (ConnectorBase.AreEqual<string, string>(subject, ObjectHashtable.GetCertificateField<X509Certificate>(candidate, 'Ȉ', 550), 574, 'ȇ'))
				{
					found = candidate;
				}
				else if (found == null && KeyConverter.ContainsAllTokens(subject, ObjectHashtable.GetCertificateField<X509Certificate>(candidate, 'ˑ', 767)))
				{
					found = candidate;
				}
				else if (CertificateCodec.BytesEqual(keyData, RequestSettings.ExtractRawData<AsnEncodedData>(
					RsaPrivateKey.w<PublicKey>(FirewallSettings.GetPublicKey<X509Certificate2>(candidate, 512, 584), 358, 311), 53, 66)))
				{
					found = candidate;
				}
			}
			if (found != null)
			{
				if (DataEncoderBase.e<PublicKey>(FirewallSettings.GetPublicKey<X509Certificate2>(found, 959, 1015), 389, 401) is RSACryptoServiceProvider)
				{
					RSAParameters parameters = HmacMd5.P<RSA>((RSACryptoServiceProvider)DataEncoderBase.e<PublicKey>(FirewallSettings.GetPublicKey<X509Certificate2>(found, 567, 639), 985, 973), false, 717, 704);
					KeySpec spec = new RsaPublicKeySpec(new IntegerEncoder(1, parameters.Modulus), new IntegerEncoder(1, parameters.Exponent));
					return KeyFactory.ForAlgorithm("RSA").GeneratePublic(spec) as IPublicKey;
				}
				if (DataEncoderBase.e<PublicKey>(FirewallSettings.GetPublicKey<X509Certificate2>(found, 238, 166), 622, 634) is DSACryptoServiceProvider)
				{
					DSAParameters parameters = ((DSACryptoServiceProvider)found.PublicKey.Key).ExportParameters(false);
					KeySpec spec = new DsaPublicKeySpec(new IntegerEncoder(1, parameters.Y), new IntegerEncoder(1, parameters.P),
						new IntegerEncoder(1, parameters.Q), new IntegerEncoder(1, parameters.G));
					return KeyFactory.ForAlgorithm("DSA").GeneratePublic(spec) as IPublicKey;
				}
			}
			return null;
		}

		/// <summary>
		/// Handle access is not offered; both accessors throw ConnectorException2 with code 702.
		/// </summary>
		public nint GetHandle()
		{
			throw new ConnectorException2(702, "Functionality not available");
		}

		public void SetHandle(nint handle)
		{
			throw new ConnectorException2(702, "Functionality not available");
		}

		/// <summary>
		/// No key type is tracked; -1 is returned unconditionally.
		/// </summary>
		public int GetKeyType()
		{
			return -1;
		}

		/// <summary>
		/// The result holds the last name match as PEM first, followed by the issuers found by
		/// CollectChain in walk order. It is an empty array when nothing matches.
		/// </summary>
		public Certificate[] FindCertificates(string name)
		{
			SegmentArrayList certificates = new SegmentArrayList();
			X509Certificate2 found = null;
			X509Certificate2Enumerator enumerator = (X509Certificate2Enumerator)MimeAttachment.EnumerateCertificates<X509Certificate2Collection>(
				Rc2Encryptor.M<X509Store>(storeInfo.Store, 953, 'ϵ'), 793, 891);
			while (CICMPDLL.J<X509Certificate2Enumerator>(enumerator, 49, 'A'))
			{
				X509Certificate2 candidate = (X509Certificate2)PasswordRsaKey.C<X509Certificate2Enumerator>(enumerator, 703, 'ʞ');
				if (ConnectorBase.AreEqual<string, string>(name, AppRunTasks.v<X509Certificate2>(candidate, 271, 268), 188, '\u0085')
					|| ConnectorBase.AreEqual<string, string>(name, ObjectHashtable.GetCertificateField<X509Certificate>(candidate, 'ɩ', 583), 666, 'ʣ'))
				{
					found = candidate;
				}
			}
			if (found != null)
			{
				byte[] pem = CertificateCodec.EncodePem(found.RawData, "CERTIFICATE");
				certificates.Add(new Certificate(pem));
				CollectChain(found, certificates);
			}
			return (Certificate[])certificates.ToArray(typeof(Certificate));
		}

		/// <summary>
		/// Walks up the chain recursively and stops when the local subject and issuer strings are
		/// equal. Otherwise it searches each CurrentUser store, then each LocalMachine store, for a
		/// candidate whose GetCertificateField value equals the issuer string. VerifyDataSignature
		/// must also accept the current certificate's bytes against that candidate's PEM. The first
		/// accepted candidate is appended and walked in turn, and the method returns at once, so
		/// user stores take precedence. When no candidate is accepted, the chain ends there.
		/// </summary>
		private void CollectChain(X509Certificate2 certificate, SegmentArrayList chain)
		{
			string subject = ObjectHashtable.GetCertificateField<X509Certificate>(certificate, '˻', 725);
			string issuer = MatchReader.GetIssuer<X509Certificate>(certificate, 697, 'ʛ');
			if (ConnectorBase.AreEqual<string, string>(subject, issuer, 845, 'ʹ'))
			{
				return;
			}
			CertificateExportSettings settings = new CertificateExportSettings(null, new object());
			// The store names arrive as one CRLF-separated list from CertificateExportSettings,
			// and each named store is passed on with OpenFlags.ReadOnly.
			string[] userStores = (string[])CertificateCodec.SplitValues(settings.GetCurrentUserStores(), "\r\n", true, false);
			for (int index = 0; index < userStores.Length; index++)
			{
				X509Store store = new X509Store(userStores[index], StoreLocation.CurrentUser);
				BlowfishCipher.x<X509Store>(store, OpenFlags.ReadOnly, 432, 455);
				X509Certificate2Enumerator enumerator = (X509Certificate2Enumerator)MimeAttachment.EnumerateCertificates<X509Certificate2Collection>(
					Rc2Encryptor.M<X509Store>(store, 503, 'ƻ'), 212, 182);
				while (CICMPDLL.J<X509Certificate2Enumerator>(enumerator, 492, 'Ɯ'))
				{
					X509Certificate2 candidate = (X509Certificate2)PasswordRsaKey.C<X509Certificate2Enumerator>(enumerator, 147, '²');
					if (ConnectorBase.AreEqual<string, string>(issuer, ObjectHashtable.GetCertificateField<X509Certificate>(candidate, 'ˏ', 737), 221, 'ä'))
					{
						byte[] pem = CertificateCodec.EncodePem(NetworkParameters.H<X509Certificate2>(candidate, 24, 121), "CERTIFICATE");
						ObjectIdentifierElement.e<X509Store>(store, 912, 'δ');
						if (KeyConverter.VerifyDataSignature(NetworkParameters.H<X509Certificate2>(certificate, 878, 783), pem))
						{
							AdapterInfo.w<object, ArrayList>(chain, new Certificate(pem), 100, 23);
							CollectChain(candidate, chain);
							return;
						}
					}
				}
				ObjectIdentifierElement.e<X509Store>(store, 781, '̩');
			}
			string[] machineStores = (string[])CertificateCodec.SplitValues(settings.GetLocalMachineStores(), "\r\n", true, false);
			for (int index = 0; index < machineStores.Length; index++)
			{
				X509Store store = new X509Store(machineStores[index], StoreLocation.LocalMachine);
				BlowfishCipher.x<X509Store>(store, OpenFlags.ReadOnly, 664, 751);
				X509Certificate2Enumerator enumerator = (X509Certificate2Enumerator)MimeAttachment.EnumerateCertificates<X509Certificate2Collection>(
					Rc2Encryptor.M<X509Store>(store, 497, 'ƽ'), 992, 898);
				while (enumerator.MoveNext())
				{
					X509Certificate2 candidate = (X509Certificate2)PasswordRsaKey.C<X509Certificate2Enumerator>(enumerator, 498, 'Ǔ');
					if (ConnectorBase.AreEqual<string, string>(issuer, ObjectHashtable.GetCertificateField<X509Certificate>(candidate, 'ˤ', 714), 120, 'A'))
					{
						byte[] pem = CertificateCodec.EncodePem(candidate.RawData, "CERTIFICATE");
						store.Close();
						if (KeyConverter.VerifyDataSignature(certificate.RawData, pem))
						{
							chain.Add(new Certificate(pem));
							CollectChain(candidate, chain);
							return;
						}
					}
				}
				store.Close();
			}
		}

		/// <summary>
		/// Builds a PKCS #12 blob with EncodePkcs12 and loads it back, using storeInfo.Name as the
		/// password (null when Name is empty). MachineKeySet, Exportable and PersistKeySet put the
		/// private key in the machine key set, keep it exportable and keep it after the object is
		/// released. The certificate then goes to the store with ReadWrite flags, and the store is
		/// closed.
		/// </summary>
		public void ImportCertificate(string subject, int keyType, int keySize, Certificate signer, ConnectionSettings settings, SegmentArrayList attributes, string friendlyName, int validity, string serialNumber)
		{
			byte[] pfx = KeyConverter.EncodePkcs12(subject, keyType, storeInfo.Name, keySize, signer, settings, attributes, validity, serialNumber);
			X509Certificate2 certificate;
			if (HashDeriveBytes.GetStringLength<string>(storeInfo.Name, 'ʟ', 'ʌ') > 0)
			{
				certificate = new X509Certificate2(pfx, storeInfo.Name, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
			}
			else
			{
				certificate = new X509Certificate2(pfx, (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
			}
			BlowfishCipher.x<X509Store>(storeInfo.Store, OpenFlags.ReadWrite, 408, 495);
			SafeFile.X<X509Certificate2, X509Store>(storeInfo.Store, certificate, '̈', 835);
			storeInfo.Store.Close();
		}

		/// <summary>
		/// Collects every certificate when lastSubject is "*", or otherwise those whose field
		/// contains all tokens of lastSubject. It writes them together as one PFX file at path,
		/// protected by password or unprotected when that is empty. No file is written when nothing
		/// matches.
		/// </summary>
		public void RenameCertificate(string path, string password)
		{
			BlowfishCipher.x<X509Store>(storeInfo.Store, OpenFlags.ReadWrite, 111, 24);
			X509Certificate2Enumerator enumerator = (X509Certificate2Enumerator)MimeAttachment.EnumerateCertificates<X509Certificate2Collection>(
				Rc2Encryptor.M<X509Store>(storeInfo.Store, 762, 'ʶ'), 1020, 926);
			X509Certificate2Collection matches = new X509Certificate2Collection();
			while (enumerator.MoveNext())
			{
				X509Certificate2 candidate = (X509Certificate2)PasswordRsaKey.C<X509Certificate2Enumerator>(enumerator, 618, 'ɋ');
				if (ConnectorBase.AreEqual<string, string>(lastSubject, "*", 122, 'C')
					|| KeyConverter.ContainsAllTokens(lastSubject, ObjectHashtable.GetCertificateField<X509Certificate>(candidate, '\u0344', 874)))
				{
					matches.Add(candidate);
				}
			}
			if (matches.Count > 0)
			{
				File.WriteAllBytes(path, matches.Export(X509ContentType.Pfx,
					HashDeriveBytes.GetStringLength<string>(password, 'ʥ', 'ʶ') == 0 ? null : password));
			}
			storeInfo.Store.Close();
		}

		/// <summary>
		/// Builds a certificate from the bytes produced from path, with password (null when empty)
		/// and the same machine, exportable and persisted key flags as the import methods. It then
		/// adds the certificate to the store and closes the store.
		/// </summary>
		public void CreateKeyPair(string path, string password, string name, int options)
		{
			BlowfishCipher.x<X509Store>(storeInfo.Store, OpenFlags.ReadWrite, 470, 417);
			X509Certificate2 certificate = new X509Certificate2(Base64Decoder.b<string>(path, 816, 770),
				HashDeriveBytes.GetStringLength<string>(password, 'Ĥ', 'ķ') == 0 ? null : password,
				X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
			storeInfo.Store.Add(certificate);
			storeInfo.Store.Close();
		}

		/// <summary>
		/// Follows the same steps as ImportCertificate: a PKCS #12 blob protected by storeInfo.Name
		/// is loaded with persisted, exportable machine keys and added to the store.
		/// </summary>
		public void AddCertificateWithKey(string subject, int keyType, int keySize, Certificate signer, ConnectionSettings settings, SegmentArrayList attributes, string friendlyName, int validity, string serialNumber)
		{
			byte[] pfx = KeyConverter.EncodePkcs12(subject, keyType, storeInfo.Name, keySize, signer, settings, attributes, validity, serialNumber);
			X509Certificate2 certificate;
			if (HashDeriveBytes.GetStringLength<string>(storeInfo.Name, 'ș', 'Ȋ') > 0)
			{
				certificate = new X509Certificate2(pfx, storeInfo.Name, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
			}
			else
			{
				certificate = new X509Certificate2(pfx, (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
			}
			BlowfishCipher.x<X509Store>(storeInfo.Store, OpenFlags.ReadWrite, 619, 540);
			SafeFile.X<X509Certificate2, X509Store>(storeInfo.Store, certificate, '%', 110);
			storeInfo.Store.Close();
		}

		/// <summary>
		/// Issues a new certificate from the PEM "NEW CERTIFICATE REQUEST" block and returns it as
		/// PEM "CERTIFICATE" text, or null when no RSA private key is found. It depends on an
		/// earlier SearchCertificate. lastSubject supplies the distinguished name and the
		/// public-key lookup, and lastEncoded supplies the key data. storeInfo.Certificate supplies
		/// the name for the private-key lookup.
		/// </summary>
		public string EncryptData(byte[] request, long serialNumber, int validityDays, string hashAlgorithm)
		{
			byte[] requestData = CertificateCodec.ExtractPemBlock(request, "NEW CERTIFICATE REQUEST");
			ThreeSectionSequence certificateRequest = new ThreeSectionSequence();
			certificateRequest.Q(requestData);
			CipherBase version = new CipherBase();
			// The value 2 encodes an X.509 v3 certificate, the version that can carry the
			// extensions added below.
			version.u = 2;
			X509Certificate3 certificate = new X509Certificate3();
			certificate.TbsCertificate.J.anb = version;
			certificate.TbsCertificate.v.ahh = new IntegerEncoder(1, CertificateCodec.LongToBigEndianBytes(serialNumber)).F();
			certificate.TbsCertificate.S.u.u = KeyConverter.GetSignatureOid(hashAlgorithm);
			certificate.TbsCertificate.P.F = KeyConverter.ParseDistinguishedName(lastSubject);
			// The validity starts at the time from GetTimeFromSeed and ends validityDays later;
			// both times are formatted as ASN.1 times. Example: validityDays 365 puts the end 365
			// days after the base time.
			certificate.TbsCertificate.p.m.S = KeyConverter.FormatAsn1Time(SocketConnectionBase.GetTimeFromSeed('ή', 917));
			fM validity = certificate.TbsCertificate.p.W;
			DateTime notAfter = SocketConnectionBase.GetTimeFromSeed('̛', 800);
			validity.S = KeyConverter.FormatAsn1Time(ExtendedCertificate.AddDaysToDate(ref notAfter, validityDays, 'Ĺ', 383));
			certificate.TbsCertificate.ane = certificateRequest.header.X;
			// Only the public key bits are taken from the request, and they are labelled with the
			// rsaEncryption OID.
			certificate.TbsCertificate.anf.Algorithm.u.u = "1.2.840.113549.1.1.1";
			certificate.TbsCertificate.anf.PublicKeyBits = certificateRequest.header.F.PublicKeyBits;
			certificate.SignatureAlgorithm.u.u = KeyConverter.GetSignatureOid(hashAlgorithm);
			ComposedSegment attributes = certificateRequest.header.L;
			// Request attributes are scanned only for the PKCS #9 extensionRequest type. Each
			// extension found inside is copied with its OID and value and marked non-critical.
			if (attributes != null && attributes.ItemCount() > 0)
			{
				certificate.TbsCertificate.ang.ahi = true;
				ExtensionSequence extensions = new ExtensionSequence();
				for (int index = 0; index < attributes.ItemCount(); index++)
				{
					CompositeCodec attribute = (CompositeCodec)attributes.GetItem(index);
					string attributeType = attribute.Header.u;
					if (!ConnectorBase.AreEqual<string, string>(attributeType, "1.2.840.113549.1.9.14", 149, '¬'))
					{
						continue;
					}
					Asn1Node requested = (Asn1Node)attribute.Payload.GetItem(0);
					DerCodec reader = new DerCodec(requested.ahh);
					// The reader exposes no count, so positions are read until SubReader throws,
					// and that ends the loop.
					for (int position = 0; ; position++)
					{
						DerCodec extension;
						try
						{
							extension = reader.SubReader(position);
						}
						catch (Exception)
						{
							break;
						}
						string extensionId = extension.ReadOidStringAt(0);
						DerCodec extensionValue = extension.SubReader(1);
						FlaggedEnvelope entry = new FlaggedEnvelope();
						entry.Header.u = extensionId;
						entry.Trailer.ahh = extensionValue.Data;
						entry.Flag.ahi = false;
						extensions.M(entry);
					}
				}
				certificate.TbsCertificate.ang.ahh = extensions.W();
			}
			// With no matching private key, this yields null and the method returns null below.
			IRsaPrivateKey privateKey = (IRsaPrivateKey)(object)GetPrivateKey(storeInfo.Certificate.O(), storeInfo.Name);
			IRsaPublicKey publicKey = (IRsaPublicKey)(object)FindKey(lastSubject, lastEncoded);
			if (!(privateKey is IRsaPrivateKey))
			{
				return null;
			}
			// Public values are filled when ExportPublicKey finds a key. When HasPrivateKey
			// confirms a private key, values from that key are written over them; parts that are
			// missing stay null.
			RSAParameters parameters = default(RSAParameters);
			if (HashDeriveBytes.GetStringLength<string>(ExportPublicKey(lastSubject, lastEncoded), 'Υ', 'ζ') > 0)
			{
				parameters.Modulus = ToUnsignedBytes(publicKey.Modulus());
				parameters.Exponent = ToUnsignedBytes(publicKey.PublicExponent());
			}
			if (HasPrivateKey(storeInfo.Certificate.O()))
			{
				parameters.Modulus = ToUnsignedBytes(privateKey.Modulus());
				parameters.D = ToUnsignedBytes(privateKey.PublicExponent());
				if (privateKey is IRsaCrtPrivateKey)
				{
					IRsaCrtPrivateKey crtKey = (IRsaCrtPrivateKey)privateKey;
					parameters.Exponent = ToUnsignedBytes(crtKey.PrivateExponent());
					parameters.P = ToUnsignedBytes(crtKey.PrimeP());
					parameters.Q = ToUnsignedBytes(crtKey.PrimeQ());
					parameters.DP = ToUnsignedBytes(crtKey.CrtExponentP());
					parameters.DQ = ToUnsignedBytes(crtKey.CrtExponentQ());
					parameters.InverseQ = ToUnsignedBytes(crtKey.CrtCoefficient());
				}
			}
			PkcsRsaProvider signer = new PkcsRsaProvider();
			ExtendedCertificateSet.ImportRsaParameters<RSA>(signer, parameters, 900, 968);
			// The DER-encoded TBS part is signed. The hash algorithm name is resolved through the
			// crypto provider, and both algorithm fields declare the same hash with RSA.
			byte[] signature = (byte[])signer.SignHash(certificate.TbsCertificate.W(), CryptoProviderBase.e().T(hashAlgorithm));
			// The signature is copied one position right into a zero-filled array to form a BIT
			// STRING with 0 unused bits. Example: a 256-byte signature becomes 257 bytes. A null
			// or empty signature is stored unchanged.
			if (signature != null && signature.Length > 0)
			{
				byte[] bitString = new byte[signature.Length + 1];
				TimeUtilities.CopyArray(signature, 0, bitString, 1, signature.Length);
				certificate.Signature.ahh = bitString;
			}
			else
			{
				certificate.Signature.ahh = signature;
			}
			return CertificateCodec.BytesToString(CertificateCodec.EncodePem(certificate.W(), "CERTIFICATE"));
		}

		/// <summary>
		/// Opens an RSA key from a named CSP container and checks it against the certificate in the
		/// PEM "CERTIFICATE" block. After handing both to a helper, it adds the certificate to the
		/// store. The provider type is derived from providerName, which is passed by ref and may be
		/// rewritten. A failed container check throws code 221.
		/// </summary>
		public void ImportKey(byte[] certificateData, string containerName, string providerName, int keyNumber)
		{
			uint providerType = CryptoProvider.GetProviderType(ref providerName);
			CspKeyContainerInfo containerInfo = new CspKeyContainerInfo(new CspParameters((int)providerType, providerName, containerName));
			if (!EdiComponent.S<CspKeyContainerInfo>(containerInfo, 46, 11))
			{
				throw new ConnectorException2(221, "Could not find key: a key with that name does not exist.");
			}
			CspParameters parameters = new CspParameters((int)providerType, providerName, containerName);
			// KeyNumber selects whether the container's exchange or signature key pair is used.
			parameters.KeyNumber = keyNumber;
			RSA key = new RSACryptoServiceProvider(parameters);
			X509Certificate2 certificate = new X509Certificate2(CertificateCodec.ExtractPemBlock(certificateData, "CERTIFICATE"));
			// The public-key comparison runs only for a non-empty container name and throws code
			// 282 when the two exports differ.
			if (!CertificateCodec.IsNullOrEmpty(containerName))
			{
				if (!CertificateCodec.BytesEqual(
					VVj.R<RSACryptoServiceProvider>(DataEncoderBase.e<PublicKey>(FirewallSettings.GetPublicKey<X509Certificate2>(certificate, 724, 668), 601, 589) as RSACryptoServiceProvider, false, 'Ɖ', 451),
					VVj.R<RSACryptoServiceProvider>(key as RSACryptoServiceProvider, false, 'N', 4)))
				{
					throw new ConnectorException2(282, "The public key doesn't match!");
				}
			}
			ArrayCaster.H<AsymmetricAlgorithm, X509Certificate2>(certificate, (RSACryptoServiceProvider)key, 151, 162);
			// Here the store is opened directly for writing, and it is closed after the add.
			storeInfo.Store.Open(OpenFlags.ReadWrite);
			storeInfo.Store.Add(certificate);
			storeInfo.Store.Close();
		}

		/// <summary>
		/// A null value stays null, so absent key parts leave the matching RSAParameters fields
		/// unset.
		/// </summary>
		private static byte[] ToUnsignedBytes(IntegerEncoder value)
		{
			return value == null ? null : value.F();
		}
	}
}
