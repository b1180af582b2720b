/*
 * Holds dotted-decimal object identifier strings for the algorithms, content types, attributes,
 * PKCS #12 bag types and certificate extensions that the ASN.1 classes compare against. The values
 * are plain static strings. A check such as ContentTypeAttribute's test against
 * X509CertificateCert therefore compares text, and changing any digit changes which encodings are
 * accepted.
 */
namespace shared30l {
	internal sealed class ObjectIdentifiers
	{
		public ObjectIdentifiers() : base()
		{
		}
		/// <summary>
		/// 1.2.840.10040.4 is the X9.57 arc, where .1 is the DSA key algorithm and .3 is DSA with
		/// SHA-1.
		/// </summary>
		public static string DsaKey = "1.2.840.10040.4.1";

		public static string DsaSignatureWithSha1 = "1.2.840.10040.4.3";

		/// <summary>
		/// 1.2.840.113549.1.1 holds the PKCS #1 RSA identifiers. The last arc selects the variant:
		/// 1 for plain encryption, 2 for MD2, 4 for MD5 and 5 for SHA-1.
		/// </summary>
		public static string RsaEncryption = "1.2.840.113549.1.1.1";

		public static string Md2WithRsa = "1.2.840.113549.1.1.2";

		public static string Md5WithRsa = "1.2.840.113549.1.1.4";

		public static string Sha1WithRsa = "1.2.840.113549.1.1.5";

		/// <summary>
		/// PKCS #7 content types sit under 1.2.840.113549.1.7: data is 1, signedData 2,
		/// envelopedData 3 and encryptedData 6. The fields list them as 1, 3, 2, 6.
		/// </summary>
		public static string PkcsData = "1.2.840.113549.1.7.1";

		public static string EnvelopedData = "1.2.840.113549.1.7.3";

		public static string SignedData = "1.2.840.113549.1.7.2";

		public static string EncryptedData = "1.2.840.113549.1.7.6";

		/// <summary>
		/// Values under 1.2.840.113549.1.9 are PKCS #9 attribute types, and because they are
		/// matched as exact strings only the trailing arcs tell them apart.
		/// </summary>
		public static string ContentTypeAttributeOid = "1.2.840.113549.1.9.2";

		public static string MessageDigestAttribute = "1.2.840.113549.1.9.3";

		public static string MessageDigestOid = "1.2.840.113549.1.9.4";

		public static string SigningTime = "1.2.840.113549.1.9.5";

		public static string Pkcs9Attribute8 = "1.2.840.113549.1.9.8";

		public static string SmimeAttributeOne = "1.2.840.113549.1.9.16.1.9";

		public static string SmimeEsSigning = "1.2.840.113549.1.9.16.3.8";

		public static string FriendlyName = "1.2.840.113549.1.9.20";

		public static string LocalKeyId = "1.2.840.113549.1.9.21";

		/// <summary>
		/// 1.2.840.113549.1.9.22.1 is the PKCS #12 certificate type for an X.509 certificate
		/// carried in an octet string. It is the only value ContentTypeAttribute accepts.
		/// </summary>
		public static string X509CertificateCert = "1.2.840.113549.1.9.22.1";

		/// <summary>
		/// The PKCS #12 password-based encryption schemes are 1.2.840.113549.1.12.1.1 to .6. Each
		/// pairs a SHA-1 derived key with one cipher and key length.
		/// </summary>
		public static string PbeSha1Rc4_128 = "1.2.840.113549.1.12.1.1";

		public static string PbeSha1Rc4_40 = "1.2.840.113549.1.12.1.2";

		public static string PbeSha1TripleDes3Key = "1.2.840.113549.1.12.1.3";

		public static string PbeSha1TripleDes2Key = "1.2.840.113549.1.12.1.4";

		public static string PbeSha1Rc2_128 = "1.2.840.113549.1.12.1.5";

		public static string PbeSha1Rc2_40 = "1.2.840.113549.1.12.1.6";
		//SafeBags
		public static string KeyBagOid = "1.2.840.113549.1.12.10.1.1";

		public static string PkcsShroudedKeyBag = "1.2.840.113549.1.12.10.1.2";

		public static string CertBagOid = "1.2.840.113549.1.12.10.1.3";
		//AlgorithmIDS
		public static string Md5Digest = "1.2.840.113549.2.5";

		/// <summary>
		/// Cipher identifiers under 1.2.840.113549.3 are 2 for RC2-CBC, 4 for RC4 and 7 for
		/// triple-DES CBC.
		/// </summary>
		public static string Rc2Cbc = "1.2.840.113549.3.2";

		public static string Rc4Cipher = "1.2.840.113549.3.4";

		public static string TripleDesCbc = "1.2.840.113549.3.7";

		public static string MicrosoftLocalKeySet = "1.3.6.1.4.1.311.17.1";

		/// <summary>
		/// The 1.3.14.3.2 arc uses 7 for DES-CBC, 26 for SHA-1 and 29 for SHA-1 with RSA.
		/// </summary>
		public static string DesCbc = "1.3.14.3.2.7";

		public static string Sha1Digest = "1.3.14.3.2.26";

		public static string OiwSha1WithRsa = "1.3.14.3.2.29";

		/// <summary>
		/// The AES arc names AES in general. Its sub-arcs 2, 22 and 42 are CBC mode with 128, 192
		/// and 256-bit keys.
		/// </summary>
		public static string AesAlgorithm = "2.16.840.1.101.3.4.1";

		public static string Aes128Cbc = "2.16.840.1.101.3.4.1.2";

		public static string Aes192Cbc = "2.16.840.1.101.3.4.1.22";

		public static string Aes256Cbc = "2.16.840.1.101.3.4.1.42";
		//Attributes
		public static string CommonName = "2.5.4.3";

		/// <summary>
		/// X.500 attribute types under 2.5.4 appear in distinguished names, and the last arc picks
		/// the attribute.
		/// </summary>
		public static string SerialNumber = "2.5.4.5";

		public static string CountryName = "2.5.4.6";

		public static string LocalityName = "2.5.4.7";

		public static string StateOrProvinceName = "2.5.4.8";

		public static string StreetAddress = "2.5.4.9";

		public static string OrganizationName = "2.5.4.10";

		public static string OrganizationalUnitName = "2.5.4.11";

		public static string TitleAttribute = "2.5.4.12";

		public static string PostalCode = "2.5.4.17";

		/// <summary>
		/// Under 0.9.2342.19200300.100.1, arc 1 is the user id, 3 the mailbox and 25 the domain
		/// component.
		/// </summary>
		public static string UserId = "0.9.2342.19200300.100.1.1";

		public static string Rfc822Mailbox = "0.9.2342.19200300.100.1.3";

		public static string EmailAddress = "1.2.840.113549.1.9.1";

		public static string DomainComponent = "0.9.2342.19200300.100.1.25";
		//Extensions
		public static string KeyUsageExtension = "2.5.29.15";

		/// <summary>
		/// Certificate extensions under 2.5.29 are 15 key usage, 17 subject alternative name, 19
		/// basic constraints, 35 authority key identifier and 37 extended key usage.
		/// </summary>
		public static string SubjectAltNameExtension = "2.5.29.17";

		public static string BasicConstraintsExtension = "2.5.29.19";

		public static string AuthorityKeyIdExtension = "2.5.29.35";

		public static string ExtendedKeyUsageExtension = "2.5.29.37";
	}

}
