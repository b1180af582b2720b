/*
 * Holds object identifiers in dotted-decimal form as string constants, grouped by the arc they
 * fall under; the static constructor only registers the resolver, like every other class in these
 * files.
 */
namespace SyleNia
{
	internal sealed class ObjectIdentifiers
	{
		public ObjectIdentifiers()
		{
		}

		static ObjectIdentifiers()
		{
			AsnResolverElement.RegisterResolver();
		}

		/// <summary>
		/// Identifiers under 1.2.840.10040.4, the DSA key and signature arc.
		/// </summary>
		public const string DsaKeyAlgorithm = "1.2.840.10040.4.1";

		public const string DsaSignatureAlgorithm = "1.2.840.10040.4.3";

		/// <summary>
		/// PKCS #1 arc 1.2.840.113549.1.1: the RSA key type and the RSA signature algorithms that
		/// pair RSA with a digest.
		/// </summary>
		public const string RsaEncryption = "1.2.840.113549.1.1.1";

		public const string Md2WithRsa = "1.2.840.113549.1.1.2";

		public const string Md5WithRsa = "1.2.840.113549.1.1.4";

		public const string Sha1WithRsa = "1.2.840.113549.1.1.5";

		public const string Sha256WithRsa = "1.2.840.113549.1.1.11";

		public const string Sha384WithRsa = "1.2.840.113549.1.1.12";

		public const string Sha512WithRsa = "1.2.840.113549.1.1.13";

		public const string Sha224WithRsa = "1.2.840.113549.1.1.14";

		/// <summary>
		/// PKCS #7 content-type arc 1.2.840.113549.1.7.
		/// </summary>
		public const string PkcsData = "1.2.840.113549.1.7.1";

		public const string PkcsEncryptedData = "1.2.840.113549.1.7.3";

		public const string PkcsSignedData = "1.2.840.113549.1.7.2";

		public const string PkcsEncryptedContent = "1.2.840.113549.1.7.6";

		/// <summary>
		/// PKCS #9 attribute arc 1.2.840.113549.1.9, including the deeper 1.9.16 and 1.9.22
		/// branches below.
		/// </summary>
		public const string UnstructuredName = "1.2.840.113549.1.9.2";

		public const string ContentTypeAttribute = "1.2.840.113549.1.9.3";

		public const string MessageDigestAttribute = "1.2.840.113549.1.9.4";

		public const string SigningTimeAttribute = "1.2.840.113549.1.9.5";

		public const string SmimeCapabilities = "1.2.840.113549.1.9.8";

		public const string SigningCertificate = "1.2.840.113549.1.9.16.1.9";

		public const string SmimeAlgorithm = "1.2.840.113549.1.9.16.3.8";

		public const string FriendlyName = "1.2.840.113549.1.9.20";

		public const string LocalKeyId = "1.2.840.113549.1.9.21";

		public const string X509CertificateAttribute = "1.2.840.113549.1.9.22.1";

		/// <summary>
		/// PKCS #12 password-based encryption arc 1.2.840.113549.1.12.1.
		/// </summary>
		public const string PbeSha1Rc4_128 = "1.2.840.113549.1.12.1.1";

		public const string PbeSha1Rc4_40 = "1.2.840.113549.1.12.1.2";

		public const string PbeSha1TripleDes168 = "1.2.840.113549.1.12.1.3";

		public const string PbeSha1TripleDes112 = "1.2.840.113549.1.12.1.4";

		public const string PbeSha1Rc2_128 = "1.2.840.113549.1.12.1.5";

		public const string PbeSha1Rc2_40 = "1.2.840.113549.1.12.1.6";

		/// <summary>
		/// PKCS #12 bag-type arc 1.2.840.113549.1.12.10.1.
		/// </summary>
		public const string Pkcs12KeyBag = "1.2.840.113549.1.12.10.1.1";

		public const string Pkcs12ShroudedKeyBag = "1.2.840.113549.1.12.10.1.2";

		public const string Pkcs12CertBag = "1.2.840.113549.1.12.10.1.3";

		/// <summary>
		/// The digest and encryption algorithm arcs 1.2.840.113549.2 and 1.2.840.113549.3 follow.
		/// </summary>
		public const string HmacMd5 = "1.2.840.113549.2.5";

		public const string Rc2Cbc = "1.2.840.113549.3.2";

		public const string Rc4 = "1.2.840.113549.3.4";

		public const string TripleDesCbc = "1.2.840.113549.3.7";

		public const string LocalKeySetId = "1.3.6.1.4.1.311.17.1";

		/// <summary>
		/// OIW arc 1.3.14.3.2, holding the DES, SHA-1 and OIW signature identifiers.
		/// </summary>
		public const string DesCbc = "1.3.14.3.2.7";

		public const string Sha1 = "1.3.14.3.2.26";

		public const string Sha1WithRsaOiw = "1.3.14.3.2.29";

		/// <summary>
		/// Aes holds the bare AES arc, and each of the three AES constants below extends it by one
		/// more component.
		/// </summary>
		public const string Aes = "2.16.840.1.101.3.4.1";

		public const string Aes128Ecb = "2.16.840.1.101.3.4.1.2";

		public const string Aes192Cbc = "2.16.840.1.101.3.4.1.22";

		public const string Aes256Cbc = "2.16.840.1.101.3.4.1.42";

		/// <summary>
		/// X.500 attribute types under 2.5.4, used as the type part of name components.
		/// </summary>
		public const string CommonName = "2.5.4.3";

		public const string SerialNumberAttribute = "2.5.4.5";

		public const string CountryName = "2.5.4.6";

		public const string LocalityName = "2.5.4.7";

		public const string StateOrProvinceName = "2.5.4.8";

		public const string StreetAddress = "2.5.4.9";

		public const string OrganizationName = "2.5.4.10";

		public const string OrganizationalUnitName = "2.5.4.11";

		public const string TitleAttribute = "2.5.4.12";

		public const string PostalCodeAttribute = "2.5.4.17";

		/// <summary>
		/// Directory attributes under 0.9.2342.19200300.100.1; EmailAddress, placed among them,
		/// sits under the PKCS #9 arc instead.
		/// </summary>
		public const string UserId = "0.9.2342.19200300.100.1.1";

		public const string Mail = "0.9.2342.19200300.100.1.3";

		public const string EmailAddress = "1.2.840.113549.1.9.1";

		public const string DomainComponent = "0.9.2342.19200300.100.1.25";

		/// <summary>
		/// X.509 certificate extension identifiers under 2.5.29.
		/// </summary>
		public const string KeyUsageExtension = "2.5.29.15";

		public const string SubjectAltNameExtension = "2.5.29.17";

		public const string BasicConstraintsExtension = "2.5.29.19";

		public const string AuthorityKeyIdentifierExtension = "2.5.29.35";

		public const string ExtendedKeyUsageExtension = "2.5.29.37";
	}
}
