/*
 * Describes the TLS cipher suites the program knows and does the record-level crypto for one
 * negotiated suite, and it also holds static key-derivation helpers. Each static suite field is
 * built through a constructor that, when register is true, files the instance into SuitesByCode
 * and, for codes below 0x10000, appends it to AllSuites. The declaration order of AllSuites
 * becomes the default preference order in GetSuiteCodes. Negotiation either picks a registry entry
 * from the client's offer (SelectSuite) or fetches a private prepared copy by code (FindSuite,
 * then Clone, then InitializeCipher). Keys then go in through SetKeyAndIv and SetHashKey, and
 * records pass through EncryptBlocks and DecryptBlocks on lazily cached transforms. PHash,
 * BuildPrfSeed, ComputePrf and ComputeTlsPrf derive bytes from a secret using fresh HMAC objects
 * and touch no instance state.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace SmtpOpsu
{
	/// <summary>
	/// Each instance pairs fixed suite parameters (name, key-exchange id, hash id, cipher name and
	/// the numbers kept in state) with per-connection crypto objects. The registered static
	/// instances therefore act as templates, and Clone gives a connection its own algorithm, HMAC
	/// and transforms.
	/// </summary>
	internal sealed class CipherSuite
	{
		/// <summary>
		/// Matched exactly by FindByName and ContainsName, matched ignoring case by FindCodeByName,
		/// and printed by ToString.
		/// </summary>
		private string name;
		/// <summary>
		/// Small id tested by IsAnonymous, IsRsaSigned, IsDssAuth, IsExport and the ECDH
		/// predicates. It is 0 for the three TLS 1.3 suites, which matches none of them and makes
		/// GetKeyExchangeName return null.
		/// </summary>
		private int keyExchange;
		/// <summary>
		/// Ids 1 to 4 select HMAC-MD5, SHA1, SHA256 and SHA384 in CreateHmac. Id 1 also selects the
		/// 48-byte pads in GetInnerPad and GetOuterPad.
		/// </summary>
		private int hashId;
		/// <summary>
		/// Passed to ArrayZeroer.CreateAlgorithm by InitializeCipher, and compared with "DES" when
		/// GetIvLength handles export suites.
		/// </summary>
		private string cipherName;
		/// <summary>
		/// Created on the first GetCachedTransform call and reused for every later record; the
		/// encryptor is kept separately in state.Transform.
		/// </summary>
		private ICryptoTransform decryptor;
		/// <summary>
		/// Only stored by SetMacKey and returned by GetMacKey. It is separate from the HMAC key
		/// that SetHashKey installs, and Clone does not carry it over.
		/// </summary>
		private byte[] macKey;
		/// <summary>
		/// The constructor keeps the suite code in BlockSize, key bytes in Padding, key strength in
		/// Rounds, MAC length in Mode and minimum version in Offset. InitializeCipher adds the
		/// algorithm and the HMAC (Header), SetHashKey adds Iv, and GetEncryptor adds Transform.
		/// </summary>
		private DsaPrivateKey.CipherState state = new DsaPrivateKey.CipherState();

		/// <summary>
		/// Keyed by boxed int codes, so a lookup with a long or short key finds nothing. This must
		/// be declared before the suite fields below: static initializers run in textual order, and
		/// each suite constructor writes into this table and into AllSuites, which would still be
		/// null if declared later.
		/// </summary>
		private static Hashtable SuitesByCode = new Hashtable();
		/// <summary>
		/// Filled in the declaration order of the suite fields. GetSuiteCodes with "*" returns
		/// codes in this order, so moving a field changes the default preference list.
		/// </summary>
		private static ExtendedArrayList AllSuites = new ExtendedArrayList();
		/// <summary>
		/// Display names for many more codes than have CipherSuite instances; read only by
		/// GetSuiteName.
		/// </summary>
		private static Hashtable SuiteNames = BuildNameTable();

		// SSL 3.0 MAC padding
		public static byte[] InnerPad = 
			{
				0x36,0x36,0x36,0x36,0x36,0x36,0x36,0x36,0x36,0x36,
				0x36,0x36,0x36,0x36,0x36,0x36,0x36,0x36,0x36,0x36,
				0x36,0x36,0x36,0x36,0x36,0x36,0x36,0x36,0x36,0x36,
				0x36,0x36,0x36,0x36,0x36,0x36,0x36,0x36,0x36,0x36,
				0x36,0x36,0x36,0x36,0x36,0x36,0x36,0x36
			};

		/// <summary>
		/// 40 bytes of 0x36, returned by GetInnerPad for every hash id except 1, which gets the
		/// 48-byte InnerPad.
		/// </summary>
		public static byte[] InnerPadShort = 
			{
				0x36,0x36,0x36,0x36,0x36,0x36,0x36,0x36,0x36,0x36,
				0x36,0x36,0x36,0x36,0x36,0x36,0x36,0x36,0x36,0x36,
				0x36,0x36,0x36,0x36,0x36,0x36,0x36,0x36,0x36,0x36,
				0x36,0x36,0x36,0x36,0x36,0x36,0x36,0x36,0x36,0x36
			};

		/// <summary>
		/// 48 bytes of 0x5c, paired with InnerPad for hash id 1 by GetOuterPad.
		/// </summary>
		public static byte[] OuterPad = 
			{
				0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,
				0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,
				0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,
				0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,
				0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c
			};

		/// <summary>
		/// 40 bytes of 0x5c, returned by GetOuterPad for any hash id other than 1.
		/// </summary>
		public static byte[] OuterPadShort = 
			{
				0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,
				0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,
				0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,
				0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c,0x5c
			};

		/// <summary>
		/// Declared first, so it is first in AllSuites and in the default GetSuiteCodes order. Its
		/// minimum version of 772 removes it whenever maxVersion is below 772, and
		/// GetImplicitIvLength gives 12 for codes 4865 to 4867.
		/// </summary>
		internal static CipherSuite TlsAes128GcmSha256 = 
			new CipherSuite(
			"TLS_AES_128_GCM_SHA256",
			4865, // 0x1301
			0, 
			3, 
			"AES-GCM", 
			128,
			1,
			0, 
			772,
			true
			);

		/// <summary>
		/// Hash id 4 selects HMAC-SHA384 here, and key strength 2 is what GetKeyStrength reports on
		/// qualifying versions.
		/// </summary>
		internal static CipherSuite TlsAes256GcmSha384 = 
			new CipherSuite(
			"TLS_AES_256_GCM_SHA384",
			4866, // 0x1302
			0, 
			4, 
			"AES-GCM", 
			256,
			2,
			0, 
			772,
			true
			);

		/// <summary>
		/// Key exchange 0 means SelectSuite only accepts this suite through its TLS 1.3 branch,
		/// which also needs a certificate.
		/// </summary>
		internal static CipherSuite TlsChacha20Poly1305Sha256 = 
			new CipherSuite(
			"TLS_CHACHA20_POLY1305_SHA256",
			4867, // 0x1303
			0, 
			3, 
			"CHACHA20-POLY1305", 
			256,
			1,
			0, 
			772,
			true
			);

		/// <summary>
		/// Arguments in order are name, code, key-exchange id, hash id, cipher name, key bits, key
		/// strength, MAC length, minimum version and register. A minimum of 771 makes GetSuiteCodes
		/// drop the suite when maxVersion is below 771.
		/// </summary>
		internal static CipherSuite TlsDheRsaWithAes256CbcSha256 =
			new CipherSuite("TLS_DHE_RSA_WITH_AES_256_CBC_SHA256", 107, 7, 3, "AES", 256, 1, 12, 771, true);

		internal static CipherSuite TlsDheDssWithAes256CbcSha256 =
			new CipherSuite("TLS_DHE_DSS_WITH_AES_256_CBC_SHA256", 106, 5, 3, "AES", 256, 1, 12, 771, true);

		/// <summary>
		/// The eight-argument form registers the suite with minimum version 768, so it survives any
		/// maxVersion of 768 or more.
		/// </summary>
		internal static CipherSuite TlsDheRsaWithAes256CbcSha =
			new CipherSuite("TLS_DHE_RSA_WITH_AES_256_CBC_SHA", 57, 7, 2, "AES", 256, 1, 12);

		internal static CipherSuite TlsDheDssWithAes256CbcSha =
			new CipherSuite("TLS_DHE_DSS_WITH_AES_256_CBC_SHA", 56, 5, 2, "AES", 256, 1, 12);

		internal static CipherSuite TlsDheRsaWithAes128CbcSha256 =
			new CipherSuite("TLS_DHE_RSA_WITH_AES_128_CBC_SHA256", 103, 7, 3, "AES", 128, 1, 12, 771, true);

		internal static CipherSuite TlsDheDssWithAes128CbcSha256 =
			new CipherSuite("TLS_DHE_DSS_WITH_AES_128_CBC_SHA256", 64, 5, 3, "AES", 128, 1, 12, 771, true);

		internal static CipherSuite TlsDheRsaWithAes128CbcSha =
			new CipherSuite("TLS_DHE_RSA_WITH_AES_128_CBC_SHA", 51, 7, 2, "AES", 128, 1, 12);

		internal static CipherSuite TlsDheDssWithAes128CbcSha =
			new CipherSuite("TLS_DHE_DSS_WITH_AES_128_CBC_SHA", 50, 5, 2, "AES", 128, 1, 12);

		internal static CipherSuite TlsDheRsaWith3desEdeCbcSha =
			new CipherSuite("TLS_DHE_RSA_WITH_3DES_EDE_CBC_SHA", 22, 7, 2, "3DES", 192, 1, 12);

		internal static CipherSuite TlsDheDssWith3desEdeCbcSha =
			new CipherSuite("TLS_DHE_DSS_WITH_3DES_EDE_CBC_SHA", 19, 5, 2, "3DES", 192, 1, 12);

		internal static CipherSuite TlsDheRsaWithDesCbcSha =
			new CipherSuite("TLS_DHE_RSA_WITH_DES_CBC_SHA", 21, 7, 2, "DES", 64, 1, 12);

		internal static CipherSuite TlsDheDssWithDesCbcSha =
			new CipherSuite("TLS_DHE_DSS_WITH_DES_CBC_SHA", 18, 5, 2, "DES", 64, 1, 12);

		/// <summary>
		/// Key exchange 6 makes IsExport and IsDssAuth both true. With cipher "DES", GetIvLength
		/// gives 8, and 40 key bits become 5 key bytes.
		/// </summary>
		internal static CipherSuite TlsDheDssExportWithDes40CbcSha =
			new CipherSuite("TLS_DHE_DSS_EXPORT_WITH_DES40_CBC_SHA", 17, 6, 2, "DES", 40, 1, 12);

		/// <summary>
		/// Key exchange 8 is both export and RSA-signed, and GetKeyExchangeName reports it as "DH
		/// Ephemeral".
		/// </summary>
		internal static CipherSuite TlsDheRsaExportWithDes40CbcSha =
			new CipherSuite("TLS_DHE_RSA_EXPORT_WITH_DES40_CBC_SHA", 20, 8, 2, "DES", 40, 1, 12);

		internal static CipherSuite TlsRsaWithAes256CbcSha256 =
			new CipherSuite("TLS_RSA_WITH_AES_256_CBC_SHA256", 61, 1, 3, "AES", 256, 1, 12, 771, true);

		/// <summary>
		/// Key exchange 9 is anonymous, so SelectSuite accepts it only when restrictAnonymous is
		/// false.
		/// </summary>
		internal static CipherSuite TlsDhAnonWithAes256CbcSha256 =
			new CipherSuite("TLS_DH_ANON_WITH_AES_256_CBC_SHA256", 109, 9, 3, "AES", 256, 1, 12, 771, true);

		internal static CipherSuite TlsRsaWithAes256CbcSha = 
			new CipherSuite("TLS_RSA_WITH_AES_256_CBC_SHA", 53, 1, 2, "AES", 256, 1, 12);

		internal static CipherSuite TlsDhAnonWithAes256CbcSha = 
			new CipherSuite("TLS_DH_ANON_WITH_AES_256_CBC_SHA", 58, 9, 2, "AES", 256, 1, 12);

		internal static CipherSuite TlsRsaWithAes128CbcSha256 =
			new CipherSuite("TLS_RSA_WITH_AES_128_CBC_SHA256", 60, 1, 3, "AES", 128, 1, 12, 771, true);

		internal static CipherSuite TlsDhAnonWithAes128CbcSha256 =
			new CipherSuite("TLS_DH_ANON_WITH_AES_128_CBC_SHA256", 108, 9, 3, "AES", 128, 1, 12, 771, true);

		internal static CipherSuite TlsRsaWithAes128CbcSha = 
			new CipherSuite("TLS_RSA_WITH_AES_128_CBC_SHA", 47, 1, 2, "AES", 128, 1, 12);

		internal static CipherSuite TlsDhAnonWithAes128CbcSha = 
			new CipherSuite("TLS_DH_ANON_WITH_AES_128_CBC_SHA", 52, 9, 2, "AES", 128, 1, 12);

		internal static CipherSuite TlsRsaWith3desEdeCbcSha = 
			new CipherSuite("TLS_RSA_WITH_3DES_EDE_CBC_SHA", 10, 1, 2, "3DES", 192, 1, 12);

		internal static CipherSuite TlsDhAnonWith3desEdeCbcSha = 
			new CipherSuite("TLS_DH_ANON_WITH_3DES_EDE_CBC_SHA", 27, 9, 2, "3DES", 192, 1, 12);

		internal static CipherSuite TlsRsaWithDesCbcSha = 
			new CipherSuite("TLS_RSA_WITH_DES_CBC_SHA", 9, 1, 2, "DES", 64, 1, 12);

		internal static CipherSuite TlsDhAnonWithDesCbcSha = 
			new CipherSuite("TLS_DH_ANON_WITH_DES_CBC_SHA", 26, 9, 2, "DES", 64, 1, 12);

		/// <summary>
		/// Key exchange 2 counts as RSA-signed and export, so SelectSuite drops it unless
		/// allowExport is set.
		/// </summary>
		internal static CipherSuite TlsRsaExportWithDes40CbcSha =
			new CipherSuite("TLS_RSA_EXPORT_WITH_DES40_CBC_SHA", 8, 2, 2, "DES", 40, 1, 12);

		/// <summary>
		/// Key exchange 10 is both anonymous and export, so SelectSuite needs allowExport true and
		/// restrictAnonymous false to pick it.
		/// </summary>
		internal static CipherSuite TlsDhAnonExportWithDes40CbcSha = 
			new CipherSuite("TLS_DH_anon_EXPORT_WITH_DES40_CBC_SHA", 25, 10, 2, "DES", 40, 1, 12);

		/// <summary>
		/// Hash id 1 gives HMAC-MD5 and the 48-byte SSL pads.
		/// </summary>
		internal static CipherSuite TlsRsaWithRc4128Md5 = 
			new CipherSuite("TLS_RSA_WITH_RC4_128_MD5", 4, 1, 1, "RC4", 128, 1, 12);

		internal static CipherSuite TlsRsaWithRc4128Sha = 
			new CipherSuite("TLS_RSA_WITH_RC4_128_SHA", 5, 1, 2, "RC4", 128, 1, 12);

		internal static CipherSuite TlsDhAnonWithRc4128Md5 = 
			new CipherSuite("TLS_DH_anon_WITH_RC4_128_MD5", 24, 9, 1, "RC4", 128, 1, 12);

		/// <summary>
		/// IsGcmMode checks the type of the algorithm object CreateAlgorithm returns for "AES-GCM",
		/// not this name.
		/// </summary>
		internal static CipherSuite TlsRsaWithAes128GcmSha256 =
			new CipherSuite("TLS_RSA_WITH_AES_128_GCM_SHA256", 156, 1, 3, "AES-GCM", 128, 1, 12, 771, true);

		internal static CipherSuite TlsRsaWithAes256GcmSha384 =
			new CipherSuite("TLS_RSA_WITH_AES_256_GCM_SHA384", 157, 1, 4, "AES-GCM", 256, 2, 12, 771, true);

		internal static CipherSuite TlsDheRsaWithAes128GcmSha256 =
			new CipherSuite("TLS_DHE_RSA_WITH_AES_128_GCM_SHA256", 158, 7, 3, "AES-GCM", 128, 1, 12, 771, true);

		internal static CipherSuite TlsDheRsaWithAes256GcmSha384 =
			new CipherSuite("TLS_DHE_RSA_WITH_AES_256_GCM_SHA384", 159, 7, 4, "AES-GCM", 256, 2, 12, 771, true);

		internal static CipherSuite TlsDhRsaWithAes128GcmSha256 =
			new CipherSuite("TLS_DH_RSA_WITH_AES_128_GCM_SHA256", 160, 4, 3, "AES-GCM", 128, 1, 12, 771, true);

		internal static CipherSuite TlsDhRsaWithAes256GcmSha384 =
			new CipherSuite("TLS_DH_RSA_WITH_AES_256_GCM_SHA384", 161, 4, 4, "AES-GCM", 256, 2, 12, 771, true);

		internal static CipherSuite TlsDheDssWithAes128GcmSha256 =
			new CipherSuite("TLS_DHE_DSS_WITH_AES_128_GCM_SHA256", 162, 5, 3, "AES-GCM", 128, 1, 12, 771, true);

		internal static CipherSuite TlsDheDssWithAes256GcmSha384 =
			new CipherSuite("TLS_DHE_DSS_WITH_AES_256_GCM_SHA384", 163, 5, 4, "AES-GCM", 256, 2, 12, 771, true);

		internal static CipherSuite TlsDhDssWithAes128GcmSha256 =
			new CipherSuite("TLS_DH_DSS_WITH_AES_128_GCM_SHA256", 164, 3, 3, "AES-GCM", 128, 1, 12, 771, true);

		internal static CipherSuite TlsDhDssWithAes256GcmSha384 =
			new CipherSuite("TLS_DH_DSS_WITH_AES_256_GCM_SHA384", 165, 3, 4, "AES-GCM", 256, 2, 12, 771, true);

		internal static CipherSuite TlsDhAnonWithAes128GcmSha256 =
			new CipherSuite("TLS_DH_anon_WITH_AES_128_GCM_SHA256", 166, 9, 3, "AES-GCM", 128, 1, 12, 771, true);

		internal static CipherSuite TlsDhAnonWithAes256GcmSha384 =
			new CipherSuite("TLS_DH_anon_WITH_AES_256_GCM_SHA384", 167, 9, 4, "AES-GCM", 256, 2, 12, 771, true);

		/// <summary>
		/// Minimum version 769. Key exchange 13 is static ECDH, so SelectSuite offers it for a
		/// key-algorithm-3 certificate only when the certificate's curve is among the client's
		/// curves.
		/// </summary>
		internal static CipherSuite TlsEcdhEcdsaWith3desEdeCbcSha =
			new CipherSuite("TLS_ECDH_ECDSA_WITH_3DES_EDE_CBC_SHA", 49155, 13, 2, "3DES", 192, 1, 12, 769, true);

		internal static CipherSuite TlsEcdhEcdsaWithAes128CbcSha =
			new CipherSuite("TLS_ECDH_ECDSA_WITH_AES_128_CBC_SHA", 49156, 13, 2, "AES", 128, 1, 12, 769, true);

		internal static CipherSuite TlsEcdhEcdsaWithAes256CbcSha =
			new CipherSuite("TLS_ECDH_ECDSA_WITH_AES_256_CBC_SHA", 49157, 13, 2, "AES", 256, 1, 12, 769, true);

		/// <summary>
		/// Key exchange 11 is ephemeral ECDH, which needs only one supported curve from the client,
		/// not the certificate's own curve.
		/// </summary>
		internal static CipherSuite TlsEcdheEcdsaWith3desEdeCbcSha =
			new CipherSuite("TLS_ECDHE_ECDSA_WITH_3DES_EDE_CBC_SHA", 49160, 11, 2, "3DES", 192, 1, 12, 769, true);

		internal static CipherSuite TlsEcdheEcdsaWithAes128CbcSha =
			new CipherSuite("TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA", 49161, 11, 2, "AES", 128, 1, 12, 769, true);

		internal static CipherSuite TlsEcdheEcdsaWithAes256CbcSha =
			new CipherSuite("TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA", 49162, 11, 2, "AES", 256, 1, 12, 769, true);

		/// <summary>
		/// Key exchange 14 is both static ECDH and RSA-signed, so a key-algorithm-1 certificate
		/// selects it through the RSA branch of SelectSuite without any curve check.
		/// </summary>
		internal static CipherSuite TlsEcdhRsaWith3desEdeCbcSha =
			new CipherSuite("TLS_ECDH_RSA_WITH_3DES_EDE_CBC_SHA", 49165, 14, 2, "3DES", 192, 1, 12, 769, true);

		internal static CipherSuite TlsEcdhRsaWithAes128CbcSha =
			new CipherSuite("TLS_ECDH_RSA_WITH_AES_128_CBC_SHA", 49166, 14, 2, "AES", 128, 1, 12, 769, true);

		internal static CipherSuite TlsEcdhRsaWithAes256CbcSha =
			new CipherSuite("TLS_ECDH_RSA_WITH_AES_256_CBC_SHA", 49167, 14, 2, "AES", 256, 1, 12, 769, true);

		/// <summary>
		/// Key exchange 12 is ephemeral ECDH and RSA-signed; GetKeyExchangeName calls it "DH
		/// Ephemeral".
		/// </summary>
		internal static CipherSuite TlsEcdheRsaWith3desEdeCbcSha =
			new CipherSuite("TLS_ECDHE_RSA_WITH_3DES_EDE_CBC_SHA", 49170, 12, 2, "3DES", 192, 1, 12, 769, true);

		internal static CipherSuite TlsEcdheRsaWithAes128CbcSha =
			new CipherSuite("TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA", 49171, 12, 2, "AES", 128, 1, 12, 769, true);

		internal static CipherSuite TlsEcdheRsaWithAes256CbcSha =
			new CipherSuite("TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA", 49172, 12, 2, "AES", 256, 1, 12, 769, true);

		/// <summary>
		/// Key exchange 15 is anonymous and static ECDH, and GetKeyExchangeName gives "DH
		/// Anonymous".
		/// </summary>
		internal static CipherSuite TlsEcdhAnonWith3desEdeCbcSha =
			new CipherSuite("TLS_ECDH_ANON_WITH_3DES_EDE_CBC_SHA", 49175, 15, 2, "3DES", 192, 1, 12, 769, true);

		internal static CipherSuite TlsEcdhAnonWithAes128CbcSha =
			new CipherSuite("TLS_ECDH_ANON_WITH_AES_128_CBC_SHA", 49176, 15, 2, "AES", 128, 1, 12, 769, true);

		internal static CipherSuite TlsEcdhAnonWithAes256CbcSha =
			new CipherSuite("TLS_ECDH_ANON_WITH_AES_256_CBC_SHA", 49177, 15, 2, "AES", 256, 1, 12, 769, true);

		/// <summary>
		/// Suites from here on need version 771, unlike the 769 minimum of the SHA1 ECDH suites
		/// above.
		/// </summary>
		internal static CipherSuite TlsEcdheEcdsaWithAes128CbcSha256 =
			new CipherSuite("TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA256", 49187, 11, 3, "AES", 128, 1, 12, 771, true);

		internal static CipherSuite TlsEcdheEcdsaWithAes256CbcSha384 =
			new CipherSuite("TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA384", 49188, 11, 4, "AES", 256, 2, 12, 771, true);

		internal static CipherSuite TlsEcdhEcdsaWithAes128CbcSha256 =
			new CipherSuite("TLS_ECDH_ECDSA_WITH_AES_128_CBC_SHA256", 49189, 13, 3, "AES", 128, 1, 12, 771, true);

		internal static CipherSuite TlsEcdhEcdsaWithAes256CbcSha384 =
			new CipherSuite("TLS_ECDH_ECDSA_WITH_AES_256_CBC_SHA384", 49190, 13, 4, "AES", 256, 2, 12, 771, true);

		internal static CipherSuite TlsEcdheRsaWithAes128CbcSha256 =
			new CipherSuite("TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA256", 49191, 12, 3, "AES", 128, 1, 12, 771, true);

		internal static CipherSuite TlsEcdheRsaWithAes256CbcSha384 =
			new CipherSuite("TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA384", 49192, 12, 4, "AES", 256, 2, 12, 771, true);

		internal static CipherSuite TlsEcdhRsaWithAes128CbcSha256 =
			new CipherSuite("TLS_ECDH_RSA_WITH_AES_128_CBC_SHA256", 49193, 14, 3, "AES", 128, 1, 12, 771, true);

		internal static CipherSuite TlsEcdhRsaWithAes256CbcSha384 =
			new CipherSuite("TLS_ECDH_RSA_WITH_AES_256_CBC_SHA384", 49194, 14, 4, "AES", 256, 2, 12, 771, true);

		internal static CipherSuite TlsEcdheEcdsaWithAes128GcmSha256 =
			new CipherSuite("TLS_ECDHE_ECDSA_WITH_AES_128_GCM_SHA256", 49195, 11, 3, "AES-GCM", 128, 1, 12, 771, true);

		internal static CipherSuite TlsEcdheEcdsaWithAes256GcmSha384 =
			new CipherSuite("TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384", 49196, 11, 4, "AES-GCM", 256, 2, 12, 771, true);

		internal static CipherSuite TlsEcdhEcdsaWithAes128GcmSha256 =
			new CipherSuite("TLS_ECDH_ECDSA_WITH_AES_128_GCM_SHA256", 49197, 13, 3, "AES-GCM", 128, 1, 12, 771, true);

		internal static CipherSuite TlsEcdhEcdsaWithAes256GcmSha384 =
			new CipherSuite("TLS_ECDH_ECDSA_WITH_AES_256_GCM_SHA384", 49198, 13, 4, "AES-GCM", 256, 2, 12, 771, true);

		internal static CipherSuite TlsEcdheRsaWithAes128GcmSha256 =
			new CipherSuite("TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256", 49199, 12, 3, "AES-GCM", 128, 1, 12, 771, true);

		internal static CipherSuite TlsEcdheRsaWithAes256GcmSha384 =
			new CipherSuite("TLS_ECDHE_RSA_WITH_AES_256_GCM_SHA384", 49200, 12, 4, "AES-GCM", 256, 2, 12, 771, true);

		internal static CipherSuite TlsEcdhRsaWithAes128GcmSha256 =
			new CipherSuite("TLS_ECDH_RSA_WITH_AES_128_GCM_SHA256", 49201, 14, 3, "AES-GCM", 128, 1, 12, 771, true);

		internal static CipherSuite TlsEcdhRsaWithAes256GcmSha384 =
			new CipherSuite("TLS_ECDH_RSA_WITH_AES_256_GCM_SHA384", 49202, 14, 4, "AES-GCM", 256, 2, 12, 771, true);

		/// <summary>
		/// Registers the suite with the default minimum version 768.
		/// </summary>
		public CipherSuite(string name, int code, int keyExchange, int hashId, string cipherName, int keyBits,
			int keyStrength, int macLength)
			: this(name, code, keyExchange, hashId, cipherName, keyBits, keyStrength, macLength, true)
		{
		}

		/// <summary>
		/// Also supplies minimum version 768 but lets the caller skip registration; Clone uses this
		/// form with register false.
		/// </summary>
		public CipherSuite(string name, int code, int keyExchange, int hashId, string cipherName, int keyBits,
			int keyStrength, int macLength, bool register)
			: this(name, code, keyExchange, hashId, cipherName, keyBits, keyStrength, macLength, 768, register)
		{
		}

		public CipherSuite(
			string name, 
			int code, 
			int keyExchange, 
			int hashId, 
			string cipherName, 
			int keyBits,
			int keyStrength, 
			int macLength,
			int minVersion,
			bool register)
		{
			this.name = name;
			this.state.BlockSize = code;
			this.keyExchange = keyExchange;
			this.hashId = hashId;
			this.state.Rounds = keyStrength;
			this.state.Mode = macLength;
			this.cipherName = cipherName;
			// Integer division: 256 bits give 32 bytes, 192 give 24 and 40 give 5. Clone
			// multiplies by 8 to rebuild keyBits.
			this.state.Padding = keyBits / 8;
			// Read by GetSuiteCodes and SelectSuite to filter suites by protocol version.
			this.state.Offset = minVersion;

			if (register)
			{
				// A second registration with the same code replaces the earlier entry in this
				// table, while AllSuites keeps both.
				SuitesByCode[code] = this;
				// Codes with bits in 0xFF0000, such as the three-byte 65664 (0x010080) listed in
				// BuildNameTable, stay findable by code but are kept out of AllSuites. As a
				// result, name lookups and GetSuiteCodes never return them.
				if ((code & 0xFF0000) == 0)
				{
					AllSuites.Add(this);
				}
			}
		}

		/// <summary>
		/// Hashtable returns null for a missing key. When CertificateCodec.IsEmptyText accepts the
		/// lookup result, the text becomes, for example, "Unknown (4870)" for 4870.
		/// </summary>
		internal static string GetSuiteName(int code)
		{
			string suiteName = (string)SuiteNames[code];
			if (CertificateCodec.IsEmptyText(suiteName))
			{
				suiteName = "Unknown (" + code + ")";
			}
			return suiteName;
		}

		/// <summary>
		/// Runs once from the SuiteNames initializer. Keys are int codes, including three-byte
		/// values above 0xFFFF, and each value already carries its hex code in parentheses.
		/// </summary>
		internal static Hashtable BuildNameTable()
		{
			Hashtable table = new Hashtable();
			table[1] = "TLS_RSA_WITH_NULL_MD5 (0x0001)";
			table[2] = "TLS_RSA_WITH_NULL_SHA (0x0002)";
			table[3] = "TLS_RSA_EXPORT_WITH_RC4_40_MD5 (0x0003)";
			table[4] = "TLS_RSA_WITH_RC4_128_MD5 (0x0004)";
			table[5] = "TLS_RSA_WITH_RC4_128_SHA (0x0005)";
			table[6] = "TLS_RSA_EXPORT_WITH_RC2_CBC_40_MD5 (0x0006)";
			table[7] = "TLS_RSA_WITH_IDEA_CBC_SHA (0x0007)";
			table[8] = "TLS_RSA_EXPORT_WITH_DES40_CBC_SHA (0x0008)";
			table[9] = "TLS_RSA_WITH_DES_CBC_SHA (0x0009)";
			table[10] = "TLS_RSA_WITH_3DES_EDE_CBC_SHA (0x000a)";
			table[11] = "TLS_DH_DSS_EXPORT_WITH_DES40_CBC_SHA (0x000b)";
			table[12] = "TLS_DH_DSS_WITH_DES_CBC_SHA (0x000c)";
			table[13] = "TLS_DH_DSS_WITH_3DES_EDE_CBC_SHA (0x000d)";
			table[14] = "TLS_DH_RSA_EXPORT_WITH_DES40_CBC_SHA (0x000e)";
			table[15] = "TLS_DH_RSA_WITH_DES_CBC_SHA (0x000f)";
			table[16] = "TLS_DH_RSA_WITH_3DES_EDE_CBC_SHA (0x0010)";
			table[17] = "TLS_DHE_DSS_EXPORT_WITH_DES40_CBC_SHA (0x0011)";
			table[18] = "TLS_DHE_DSS_WITH_DES_CBC_SHA (0x0012)";
			table[19] = "TLS_DHE_DSS_WITH_3DES_EDE_CBC_SHA (0x0013)";
			table[20] = "TLS_DHE_RSA_EXPORT_WITH_DES40_CBC_SHA (0x0014)";
			table[21] = "TLS_DHE_RSA_WITH_DES_CBC_SHA (0x0015)";
			table[22] = "TLS_DHE_RSA_WITH_3DES_EDE_CBC_SHA (0x0016)";
			table[23] = "TLS_DH_anon_EXPORT_WITH_RC4_40_MD5 (0x0017)";
			table[24] = "TLS_DH_anon_WITH_RC4_128_MD5 (0x0018)";
			table[25] = "TLS_DH_anon_EXPORT_WITH_DES40_CBC_SHA (0x0019)";
			table[26] = "TLS_DH_anon_WITH_DES_CBC_SHA (0x001a)";
			table[27] = "TLS_DH_anon_WITH_3DES_EDE_CBC_SHA (0x001b)";
			table[28] = "SSL_FORTEZZA_KEA_WITH_NULL_SHA (0x001c)";
			table[29] = "SSL_FORTEZZA_KEA_WITH_FORTEZZA_CBC_SHA (0x001d)";
			table[30] = "TLS_KRB5_WITH_DES_CBC_SHA (0x001e)";
			table[31] = "TLS_KRB5_WITH_3DES_EDE_CBC_SHA (0x001f)";
			table[32] = "TLS_KRB5_WITH_RC4_128_SHA (0x0020)";
			table[33] = "TLS_KRB5_WITH_IDEA_CBC_SHA (0x0021)";
			table[34] = "TLS_KRB5_WITH_DES_CBC_MD5 (0x0022)";
			table[35] = "TLS_KRB5_WITH_3DES_EDE_CBC_MD5 (0x0023)";
			table[36] = "TLS_KRB5_WITH_RC4_128_MD5 (0x0024)";
			table[37] = "TLS_KRB5_WITH_IDEA_CBC_MD5 (0x0025)";
			table[38] = "TLS_KRB5_EXPORT_WITH_DES_CBC_40_SHA (0x0026)";
			table[39] = "TLS_KRB5_EXPORT_WITH_RC2_CBC_40_SHA (0x0027)";
			table[40] = "TLS_KRB5_EXPORT_WITH_RC4_40_SHA (0x0028)";
			table[41] = "TLS_KRB5_EXPORT_WITH_DES_CBC_40_MD5 (0x0029)";
			table[42] = "TLS_KRB5_EXPORT_WITH_RC2_CBC_40_MD5 (0x002a)";
			table[43] = "TLS_KRB5_EXPORT_WITH_RC4_40_MD5 (0x002b)";
			table[44] = "TLS_PSK_WITH_NULL_SHA (0x002c)";
			table[45] = "TLS_DHE_PSK_WITH_NULL_SHA (0x002d)";
			table[46] = "TLS_RSA_PSK_WITH_NULL_SHA (0x002e)";
			table[47] = "TLS_RSA_WITH_AES_128_CBC_SHA (0x002f)";
			table[48] = "TLS_DH_DSS_WITH_AES_128_CBC_SHA (0x0030)";
			table[49] = "TLS_DH_RSA_WITH_AES_128_CBC_SHA (0x0031)";
			table[50] = "TLS_DHE_DSS_WITH_AES_128_CBC_SHA (0x0032)";
			table[51] = "TLS_DHE_RSA_WITH_AES_128_CBC_SHA (0x0033)";
			table[52] = "TLS_DH_anon_WITH_AES_128_CBC_SHA (0x0034)";
			table[53] = "TLS_RSA_WITH_AES_256_CBC_SHA (0x0035)";
			table[54] = "TLS_DH_DSS_WITH_AES_256_CBC_SHA (0x0036)";
			table[55] = "TLS_DH_RSA_WITH_AES_256_CBC_SHA (0x0037)";
			table[56] = "TLS_DHE_DSS_WITH_AES_256_CBC_SHA (0x0038)";
			table[57] = "TLS_DHE_RSA_WITH_AES_256_CBC_SHA (0x0039)";
			table[58] = "TLS_DH_anon_WITH_AES_256_CBC_SHA (0x003a)";
			table[59] = "TLS_RSA_WITH_NULL_SHA256 (0x003b)";
			table[60] = "TLS_RSA_WITH_AES_128_CBC_SHA256 (0x003c)";
			table[61] = "TLS_RSA_WITH_AES_256_CBC_SHA256 (0x003d)";
			table[62] = "TLS_DH_DSS_WITH_AES_128_CBC_SHA256 (0x003e)";
			table[63] = "TLS_DH_RSA_WITH_AES_128_CBC_SHA256 (0x003f)";
			table[64] = "TLS_DHE_DSS_WITH_AES_128_CBC_SHA256 (0x0040)";
			table[65] = "TLS_RSA_WITH_CAMELLIA_128_CBC_SHA (0x0041)";
			table[66] = "TLS_DH_DSS_WITH_CAMELLIA_128_CBC_SHA (0x0042)";
			table[67] = "TLS_DH_RSA_WITH_CAMELLIA_128_CBC_SHA (0x0043)";
			table[68] = "TLS_DHE_DSS_WITH_CAMELLIA_128_CBC_SHA (0x0044)";
			table[69] = "TLS_DHE_RSA_WITH_CAMELLIA_128_CBC_SHA (0x0045)";
			table[70] = "TLS_DH_anon_WITH_CAMELLIA_128_CBC_SHA (0x0046)";
			table[96] = "TLS_RSA_EXPORT1024_WITH_RC4_56_MD5 (0x0060)";
			table[97] = "TLS_RSA_EXPORT1024_WITH_RC2_CBC_56_MD5 (0x0061)";
			table[98] = "TLS_RSA_EXPORT1024_WITH_DES_CBC_SHA (0x0062)";
			table[99] = "TLS_DHE_DSS_EXPORT1024_WITH_DES_CBC_SHA (0x0063)";
			table[100] = "TLS_RSA_EXPORT1024_WITH_RC4_56_SHA (0x0064)";
			table[101] = "TLS_DHE_DSS_EXPORT1024_WITH_RC4_56_SHA (0x0065)";
			table[102] = "TLS_DHE_DSS_WITH_RC4_128_SHA (0x0066)";
			table[103] = "TLS_DHE_RSA_WITH_AES_128_CBC_SHA256 (0x0067)";
			table[104] = "TLS_DH_DSS_WITH_AES_256_CBC_SHA256 (0x0068)";
			table[105] = "TLS_DH_RSA_WITH_AES_256_CBC_SHA256 (0x0069)";
			table[106] = "TLS_DHE_DSS_WITH_AES_256_CBC_SHA256 (0x006a)";
			table[107] = "TLS_DHE_RSA_WITH_AES_256_CBC_SHA256 (0x006b)";
			table[108] = "TLS_DH_anon_WITH_AES_128_CBC_SHA256 (0x006c)";
			table[109] = "TLS_DH_anon_WITH_AES_256_CBC_SHA256 (0x006d)";
			table[128] = "TLS_GOSTR341094_WITH_28147_CNT_IMIT (0x0080)";
			table[129] = "TLS_GOSTR341001_WITH_28147_CNT_IMIT (0x0081)";
			table[130] = "TLS_GOSTR341094_WITH_NULL_GOSTR3411 (0x0082)";
			table[131] = "TLS_GOSTR341001_WITH_NULL_GOSTR3411 (0x0083)";
			table[132] = "TLS_RSA_WITH_CAMELLIA_256_CBC_SHA (0x0084)";
			table[133] = "TLS_DH_DSS_WITH_CAMELLIA_256_CBC_SHA (0x0085)";
			table[134] = "TLS_DH_RSA_WITH_CAMELLIA_256_CBC_SHA (0x0086)";
			table[135] = "TLS_DHE_DSS_WITH_CAMELLIA_256_CBC_SHA (0x0087)";
			table[136] = "TLS_DHE_RSA_WITH_CAMELLIA_256_CBC_SHA (0x0088)";
			table[137] = "TLS_DH_anon_WITH_CAMELLIA_256_CBC_SHA (0x0089)";
			table[138] = "TLS_PSK_WITH_RC4_128_SHA (0x008a)";
			table[139] = "TLS_PSK_WITH_3DES_EDE_CBC_SHA (0x008b)";
			table[140] = "TLS_PSK_WITH_AES_128_CBC_SHA (0x008c)";
			table[141] = "TLS_PSK_WITH_AES_256_CBC_SHA (0x008d)";
			table[142] = "TLS_DHE_PSK_WITH_RC4_128_SHA (0x008e)";
			table[143] = "TLS_DHE_PSK_WITH_3DES_EDE_CBC_SHA (0x008f)";
			table[144] = "TLS_DHE_PSK_WITH_AES_128_CBC_SHA (0x0090)";
			table[145] = "TLS_DHE_PSK_WITH_AES_256_CBC_SHA (0x0091)";
			table[146] = "TLS_RSA_PSK_WITH_RC4_128_SHA (0x0092)";
			table[147] = "TLS_RSA_PSK_WITH_3DES_EDE_CBC_SHA (0x0093)";
			table[148] = "TLS_RSA_PSK_WITH_AES_128_CBC_SHA (0x0094)";
			table[149] = "TLS_RSA_PSK_WITH_AES_256_CBC_SHA (0x0095)";
			table[150] = "TLS_RSA_WITH_SEED_CBC_SHA (0x0096)";
			table[151] = "TLS_DH_DSS_WITH_SEED_CBC_SHA (0x0097)";
			table[152] = "TLS_DH_RSA_WITH_SEED_CBC_SHA (0x0098)";
			table[153] = "TLS_DHE_DSS_WITH_SEED_CBC_SHA (0x0099)";
			table[154] = "TLS_DHE_RSA_WITH_SEED_CBC_SHA (0x009a)";
			table[155] = "TLS_DH_anon_WITH_SEED_CBC_SHA (0x009b)";
			table[156] = "TLS_RSA_WITH_AES_128_GCM_SHA256 (0x009c)";
			table[157] = "TLS_RSA_WITH_AES_256_GCM_SHA384 (0x009d)";
			table[158] = "TLS_DHE_RSA_WITH_AES_128_GCM_SHA256 (0x009e)";
			table[159] = "TLS_DHE_RSA_WITH_AES_256_GCM_SHA384 (0x009f)";
			table[160] = "TLS_DH_RSA_WITH_AES_128_GCM_SHA256 (0x00a0)";
			table[161] = "TLS_DH_RSA_WITH_AES_256_GCM_SHA384 (0x00a1)";
			table[162] = "TLS_DHE_DSS_WITH_AES_128_GCM_SHA256 (0x00a2)";
			table[163] = "TLS_DHE_DSS_WITH_AES_256_GCM_SHA384 (0x00a3)";
			table[164] = "TLS_DH_DSS_WITH_AES_128_GCM_SHA256 (0x00a4)";
			table[165] = "TLS_DH_DSS_WITH_AES_256_GCM_SHA384 (0x00a5)";
			table[166] = "TLS_DH_anon_WITH_AES_128_GCM_SHA256 (0x00a6)";
			table[167] = "TLS_DH_anon_WITH_AES_256_GCM_SHA384 (0x00a7)";
			table[168] = "TLS_PSK_WITH_AES_128_GCM_SHA256 (0x00a8)";
			table[169] = "TLS_PSK_WITH_AES_256_GCM_SHA384 (0x00a9)";
			table[170] = "TLS_DHE_PSK_WITH_AES_128_GCM_SHA256 (0x00aa)";
			table[171] = "TLS_DHE_PSK_WITH_AES_256_GCM_SHA384 (0x00ab)";
			table[172] = "TLS_RSA_PSK_WITH_AES_128_GCM_SHA256 (0x00ac)";
			table[173] = "TLS_RSA_PSK_WITH_AES_256_GCM_SHA384 (0x00ad)";
			table[174] = "TLS_PSK_WITH_AES_128_CBC_SHA256 (0x00ae)";
			table[175] = "TLS_PSK_WITH_AES_256_CBC_SHA384 (0x00af)";
			table[176] = "TLS_PSK_WITH_NULL_SHA256 (0x00b0)";
			table[177] = "TLS_PSK_WITH_NULL_SHA384 (0x00b1)";
			table[178] = "TLS_DHE_PSK_WITH_AES_128_CBC_SHA256 (0x00b2)";
			table[179] = "TLS_DHE_PSK_WITH_AES_256_CBC_SHA384 (0x00b3)";
			table[180] = "TLS_DHE_PSK_WITH_NULL_SHA256 (0x00b4)";
			table[181] = "TLS_DHE_PSK_WITH_NULL_SHA384 (0x00b5)";
			table[182] = "TLS_RSA_PSK_WITH_AES_128_CBC_SHA256 (0x00b6)";
			table[183] = "TLS_RSA_PSK_WITH_AES_256_CBC_SHA384 (0x00b7)";
			table[184] = "TLS_RSA_PSK_WITH_NULL_SHA256 (0x00b8)";
			table[185] = "TLS_RSA_PSK_WITH_NULL_SHA384 (0x00b9)";
			table[186] = "TLS_RSA_WITH_CAMELLIA_128_CBC_SHA256 (0x00ba)";
			table[187] = "TLS_DH_DSS_WITH_CAMELLIA_128_CBC_SHA256 (0x00bb)";
			table[188] = "TLS_DH_RSA_WITH_CAMELLIA_128_CBC_SHA256 (0x00bc)";
			table[189] = "TLS_DHE_DSS_WITH_CAMELLIA_128_CBC_SHA256 (0x00bd)";
			table[190] = "TLS_DHE_RSA_WITH_CAMELLIA_128_CBC_SHA256 (0x00be)";
			table[191] = "TLS_DH_anon_WITH_CAMELLIA_128_CBC_SHA256 (0x00bf)";
			table[192] = "TLS_RSA_WITH_CAMELLIA_256_CBC_SHA256 (0x00c0)";
			table[193] = "TLS_DH_DSS_WITH_CAMELLIA_256_CBC_SHA256 (0x00c1)";
			table[194] = "TLS_DH_RSA_WITH_CAMELLIA_256_CBC_SHA256 (0x00c2)";
			table[195] = "TLS_DHE_DSS_WITH_CAMELLIA_256_CBC_SHA256 (0x00c3)";
			table[196] = "TLS_DHE_RSA_WITH_CAMELLIA_256_CBC_SHA256 (0x00c4)";
			table[197] = "TLS_DH_anon_WITH_CAMELLIA_256_CBC_SHA256 (0x00c5)";
			table[49153] = "TLS_ECDH_ECDSA_WITH_NULL_SHA (0xc001)";
			table[49154] = "TLS_ECDH_ECDSA_WITH_RC4_128_SHA (0xc002)";
			table[49155] = "TLS_ECDH_ECDSA_WITH_3DES_EDE_CBC_SHA (0xc003)";
			table[49156] = "TLS_ECDH_ECDSA_WITH_AES_128_CBC_SHA (0xc004)";
			table[49157] = "TLS_ECDH_ECDSA_WITH_AES_256_CBC_SHA (0xc005)";
			table[49158] = "TLS_ECDHE_ECDSA_WITH_NULL_SHA (0xc006)";
			table[49159] = "TLS_ECDHE_ECDSA_WITH_RC4_128_SHA (0xc007)";
			table[49160] = "TLS_ECDHE_ECDSA_WITH_3DES_EDE_CBC_SHA (0xc008)";
			table[49161] = "TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA (0xc009)";
			table[49162] = "TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA (0xc00a)";
			table[49163] = "TLS_ECDH_RSA_WITH_NULL_SHA (0xc00b)";
			table[49164] = "TLS_ECDH_RSA_WITH_RC4_128_SHA (0xc00c)";
			table[49165] = "TLS_ECDH_RSA_WITH_3DES_EDE_CBC_SHA (0xc00d)";
			table[49166] = "TLS_ECDH_RSA_WITH_AES_128_CBC_SHA (0xc00e)";
			table[49167] = "TLS_ECDH_RSA_WITH_AES_256_CBC_SHA (0xc00f)";
			table[49168] = "TLS_ECDHE_RSA_WITH_NULL_SHA (0xc010)";
			table[49169] = "TLS_ECDHE_RSA_WITH_RC4_128_SHA (0xc011)";
			table[49170] = "TLS_ECDHE_RSA_WITH_3DES_EDE_CBC_SHA (0xc012)";
			table[49171] = "TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA (0xc013)";
			table[49172] = "TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA (0xc014)";
			table[49173] = "TLS_ECDH_anon_WITH_NULL_SHA (0xc015)";
			table[49174] = "TLS_ECDH_anon_WITH_RC4_128_SHA (0xc016)";
			table[49175] = "TLS_ECDH_anon_WITH_3DES_EDE_CBC_SHA (0xc017)";
			table[49176] = "TLS_ECDH_anon_WITH_AES_128_CBC_SHA (0xc018)";
			table[49177] = "TLS_ECDH_anon_WITH_AES_256_CBC_SHA (0xc019)";
			table[49178] = "TLS_SRP_SHA_WITH_3DES_EDE_CBC_SHA (0xc01a)";
			table[49179] = "TLS_SRP_SHA_RSA_WITH_3DES_EDE_CBC_SHA (0xc01b)";
			table[49180] = "TLS_SRP_SHA_DSS_WITH_3DES_EDE_CBC_SHA (0xc01c)";
			table[49181] = "TLS_SRP_SHA_WITH_AES_128_CBC_SHA (0xc01d)";
			table[49182] = "TLS_SRP_SHA_RSA_WITH_AES_128_CBC_SHA (0xc01e)";
			table[49183] = "TLS_SRP_SHA_DSS_WITH_AES_128_CBC_SHA (0xc01f)";
			table[49184] = "TLS_SRP_SHA_WITH_AES_256_CBC_SHA (0xc020)";
			table[49185] = "TLS_SRP_SHA_RSA_WITH_AES_256_CBC_SHA (0xc021)";
			table[49186] = "TLS_SRP_SHA_DSS_WITH_AES_256_CBC_SHA (0xc022)";
			table[49187] = "TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA256 (0xc023)";
			table[49188] = "TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA384 (0xc024)";
			table[49189] = "TLS_ECDH_ECDSA_WITH_AES_128_CBC_SHA256 (0xc025)";
			table[49190] = "TLS_ECDH_ECDSA_WITH_AES_256_CBC_SHA384 (0xc026)";
			table[49191] = "TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA256 (0xc027)";
			table[49192] = "TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA384 (0xc028)";
			table[49193] = "TLS_ECDH_RSA_WITH_AES_128_CBC_SHA256 (0xc029)";
			table[49194] = "TLS_ECDH_RSA_WITH_AES_256_CBC_SHA384 (0xc02a)";
			table[49195] = "TLS_ECDHE_ECDSA_WITH_AES_128_GCM_SHA256 (0xc02b)";
			table[49196] = "TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384 (0xc02c)";
			table[49197] = "TLS_ECDH_ECDSA_WITH_AES_128_GCM_SHA256 (0xc02d)";
			table[49198] = "TLS_ECDH_ECDSA_WITH_AES_256_GCM_SHA384 (0xc02e)";
			table[49199] = "TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256 (0xc02f)";
			table[49200] = "TLS_ECDHE_RSA_WITH_AES_256_GCM_SHA384 (0xc030)";
			table[49201] = "TLS_ECDH_RSA_WITH_AES_128_GCM_SHA256 (0xc031)";
			table[49202] = "TLS_ECDH_RSA_WITH_AES_256_GCM_SHA384 (0xc032)";
			table[49203] = "TLS_ECDHE_PSK_WITH_RC4_128_SHA (0xc033)";
			table[49204] = "TLS_ECDHE_PSK_WITH_3DES_EDE_CBC_SHA (0xc034)";
			table[49205] = "TLS_ECDHE_PSK_WITH_AES_128_CBC_SHA (0xc035)";
			table[49206] = "TLS_ECDHE_PSK_WITH_AES_256_CBC_SHA (0xc036)";
			table[49207] = "TLS_ECDHE_PSK_WITH_AES_128_CBC_SHA256 (0xc037)";
			table[49208] = "TLS_ECDHE_PSK_WITH_AES_256_CBC_SHA384 (0xc038)";
			table[49209] = "TLS_ECDHE_PSK_WITH_NULL_SHA (0xc039)";
			table[49210] = "TLS_ECDHE_PSK_WITH_NULL_SHA256 (0xc03a)";
			table[49211] = "TLS_ECDHE_PSK_WITH_NULL_SHA384 (0xc03b)";
			table[49212] = "TLS_RSA_WITH_ARIA_128_CBC_SHA256 (0xc03c)";
			table[49213] = "TLS_RSA_WITH_ARIA_256_CBC_SHA384 (0xc03d)";
			table[49214] = "TLS_DH_DSS_WITH_ARIA_128_CBC_SHA256 (0xc03e)";
			table[49215] = "TLS_DH_DSS_WITH_ARIA_256_CBC_SHA384 (0xc03f)";
			table[49216] = "TLS_DH_RSA_WITH_ARIA_128_CBC_SHA256 (0xc040)";
			table[49217] = "TLS_DH_RSA_WITH_ARIA_256_CBC_SHA384 (0xc041)";
			table[49218] = "TLS_DHE_DSS_WITH_ARIA_128_CBC_SHA256 (0xc042)";
			table[49219] = "TLS_DHE_DSS_WITH_ARIA_256_CBC_SHA384 (0xc043)";
			table[49220] = "TLS_DHE_RSA_WITH_ARIA_128_CBC_SHA256 (0xc044)";
			table[49221] = "TLS_DHE_RSA_WITH_ARIA_256_CBC_SHA384 (0xc045)";
			table[49222] = "TLS_DH_anon_WITH_ARIA_128_CBC_SHA256 (0xc046)";
			table[49223] = "TLS_DH_anon_WITH_ARIA_256_CBC_SHA384 (0xc047)";
			table[49224] = "TLS_ECDHE_ECDSA_WITH_ARIA_128_CBC_SHA256 (0xc048)";
			table[49225] = "TLS_ECDHE_ECDSA_WITH_ARIA_256_CBC_SHA384 (0xc049)";
			table[49226] = "TLS_ECDH_ECDSA_WITH_ARIA_128_CBC_SHA256 (0xc04a)";
			table[49227] = "TLS_ECDH_ECDSA_WITH_ARIA_256_CBC_SHA384 (0xc04b)";
			table[49228] = "TLS_ECDHE_RSA_WITH_ARIA_128_CBC_SHA256 (0xc04c)";
			table[49229] = "TLS_ECDHE_RSA_WITH_ARIA_256_CBC_SHA384 (0xc04d)";
			table[49230] = "TLS_ECDH_RSA_WITH_ARIA_128_CBC_SHA256 (0xc04e)";
			table[49231] = "TLS_ECDH_RSA_WITH_ARIA_256_CBC_SHA384 (0xc04f)";
			table[49232] = "TLS_RSA_WITH_ARIA_128_GCM_SHA256 (0xc050)";
			table[49233] = "TLS_RSA_WITH_ARIA_256_GCM_SHA384 (0xc051)";
			table[49234] = "TLS_DHE_RSA_WITH_ARIA_128_GCM_SHA256 (0xc052)";
			table[49235] = "TLS_DHE_RSA_WITH_ARIA_256_GCM_SHA384 (0xc053)";
			table[49236] = "TLS_DH_RSA_WITH_ARIA_128_GCM_SHA256 (0xc054)";
			table[49237] = "TLS_DH_RSA_WITH_ARIA_256_GCM_SHA384 (0xc055)";
			table[49238] = "TLS_DHE_DSS_WITH_ARIA_128_GCM_SHA256 (0xc056)";
			table[49239] = "TLS_DHE_DSS_WITH_ARIA_256_GCM_SHA384 (0xc057)";
			table[49240] = "TLS_DH_DSS_WITH_ARIA_128_GCM_SHA256 (0xc058)";
			table[49241] = "TLS_DH_DSS_WITH_ARIA_256_GCM_SHA384 (0xc059)";
			table[49242] = "TLS_DH_anon_WITH_ARIA_128_GCM_SHA256 (0xc05a)";
			table[49243] = "TLS_DH_anon_WITH_ARIA_256_GCM_SHA384 (0xc05b)";
			table[49244] = "TLS_ECDHE_ECDSA_WITH_ARIA_128_GCM_SHA256 (0xc05c)";
			table[49245] = "TLS_ECDHE_ECDSA_WITH_ARIA_256_GCM_SHA384 (0xc05d)";
			table[49246] = "TLS_ECDH_ECDSA_WITH_ARIA_128_GCM_SHA256 (0xc05e)";
			table[49247] = "TLS_ECDH_ECDSA_WITH_ARIA_256_GCM_SHA384 (0xc05f)";
			table[49248] = "TLS_ECDHE_RSA_WITH_ARIA_128_GCM_SHA256 (0xc060)";
			table[49249] = "TLS_ECDHE_RSA_WITH_ARIA_256_GCM_SHA384 (0xc061)";
			table[49250] = "TLS_ECDH_RSA_WITH_ARIA_128_GCM_SHA256 (0xc062)";
			table[49251] = "TLS_ECDH_RSA_WITH_ARIA_256_GCM_SHA384 (0xc063)";
			table[49252] = "TLS_PSK_WITH_ARIA_128_CBC_SHA256 (0xc064)";
			table[49253] = "TLS_PSK_WITH_ARIA_256_CBC_SHA384 (0xc065)";
			table[49254] = "TLS_DHE_PSK_WITH_ARIA_128_CBC_SHA256 (0xc066)";
			table[49255] = "TLS_DHE_PSK_WITH_ARIA_256_CBC_SHA384 (0xc067)";
			table[49256] = "TLS_RSA_PSK_WITH_ARIA_128_CBC_SHA256 (0xc068)";
			table[49257] = "TLS_RSA_PSK_WITH_ARIA_256_CBC_SHA384 (0xc069)";
			table[49258] = "TLS_PSK_WITH_ARIA_128_GCM_SHA256 (0xc06a)";
			table[49259] = "TLS_PSK_WITH_ARIA_256_GCM_SHA384 (0xc06b)";
			table[49260] = "TLS_DHE_PSK_WITH_ARIA_128_GCM_SHA256 (0xc06c)";
			table[49261] = "TLS_DHE_PSK_WITH_ARIA_256_GCM_SHA384 (0xc06d)";
			table[49262] = "TLS_RSA_PSK_WITH_ARIA_128_GCM_SHA256 (0xc06e)";
			table[49263] = "TLS_RSA_PSK_WITH_ARIA_256_GCM_SHA384 (0xc06f)";
			table[49264] = "TLS_ECDHE_PSK_WITH_ARIA_128_CBC_SHA256 (0xc070)";
			table[49265] = "TLS_ECDHE_PSK_WITH_ARIA_256_CBC_SHA384 (0xc071)";
			table[49266] = "TLS_ECDHE_ECDSA_WITH_CAMELLIA_128_CBC_SHA256 (0xc072)";
			table[49267] = "TLS_ECDHE_ECDSA_WITH_CAMELLIA_256_CBC_SHA384 (0xc073)";
			table[49268] = "TLS_ECDH_ECDSA_WITH_CAMELLIA_128_CBC_SHA256 (0xc074)";
			table[49269] = "TLS_ECDH_ECDSA_WITH_CAMELLIA_256_CBC_SHA384 (0xc075)";
			table[49270] = "TLS_ECDHE_RSA_WITH_CAMELLIA_128_CBC_SHA256 (0xc076)";
			table[49271] = "TLS_ECDHE_RSA_WITH_CAMELLIA_256_CBC_SHA384 (0xc077)";
			table[49272] = "TLS_ECDH_RSA_WITH_CAMELLIA_128_CBC_SHA256 (0xc078)";
			table[49273] = "TLS_ECDH_RSA_WITH_CAMELLIA_256_CBC_SHA384 (0xc079)";
			table[49274] = "TLS_RSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc07a)";
			table[49275] = "TLS_RSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc07b)";
			table[49276] = "TLS_DHE_RSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc07c)";
			table[49277] = "TLS_DHE_RSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc07d)";
			table[49278] = "TLS_DH_RSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc07e)";
			table[49279] = "TLS_DH_RSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc07f)";
			table[49280] = "TLS_DHE_DSS_WITH_CAMELLIA_128_GCM_SHA256 (0xc080)";
			table[49281] = "TLS_DHE_DSS_WITH_CAMELLIA_256_GCM_SHA384 (0xc081)";
			table[49282] = "TLS_DH_DSS_WITH_CAMELLIA_128_GCM_SHA256 (0xc082)";
			table[49283] = "TLS_DH_DSS_WITH_CAMELLIA_256_GCM_SHA384 (0xc083)";
			table[49284] = "TLS_DH_anon_WITH_CAMELLIA_128_GCM_SHA256 (0xc084)";
			table[49285] = "TLS_DH_anon_WITH_CAMELLIA_256_GCM_SHA384 (0xc085)";
			table[49286] = "TLS_ECDHE_ECDSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc086)";
			table[49287] = "TLS_ECDHE_ECDSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc087)";
			table[49288] = "TLS_ECDH_ECDSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc088)";
			table[49289] = "TLS_ECDH_ECDSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc089)";
			table[49290] = "TLS_ECDHE_RSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc08a)";
			table[49291] = "TLS_ECDHE_RSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc08b)";
			table[49292] = "TLS_ECDH_RSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc08c)";
			table[49293] = "TLS_ECDH_RSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc08d)";
			table[49294] = "TLS_PSK_WITH_CAMELLIA_128_GCM_SHA256 (0xc08e)";
			table[49295] = "TLS_PSK_WITH_CAMELLIA_256_GCM_SHA384 (0xc08f)";
			table[49296] = "TLS_DHE_PSK_WITH_CAMELLIA_128_GCM_SHA256 (0xc090)";
			table[49297] = "TLS_DHE_PSK_WITH_CAMELLIA_256_GCM_SHA384 (0xc091)";
			table[49298] = "TLS_RSA_PSK_WITH_CAMELLIA_128_GCM_SHA256 (0xc092)";
			table[49299] = "TLS_RSA_PSK_WITH_CAMELLIA_256_GCM_SHA384 (0xc093)";
			table[49300] = "TLS_PSK_WITH_CAMELLIA_128_CBC_SHA256 (0xc094)";
			table[49301] = "TLS_PSK_WITH_CAMELLIA_256_CBC_SHA384 (0xc095)";
			table[49302] = "TLS_DHE_PSK_WITH_CAMELLIA_128_CBC_SHA256 (0xc096)";
			table[49303] = "TLS_DHE_PSK_WITH_CAMELLIA_256_CBC_SHA384 (0xc097)";
			table[49304] = "TLS_RSA_PSK_WITH_CAMELLIA_128_CBC_SHA256 (0xc098)";
			table[49305] = "TLS_RSA_PSK_WITH_CAMELLIA_256_CBC_SHA384 (0xc099)";
			table[49306] = "TLS_ECDHE_PSK_WITH_CAMELLIA_128_CBC_SHA256 (0xc09a)";
			table[49307] = "TLS_ECDHE_PSK_WITH_CAMELLIA_256_CBC_SHA384 (0xc09b)";
			table[49308] = "TLS_RSA_WITH_AES_128_CCM (0xc09c)";
			table[49309] = "TLS_RSA_WITH_AES_256_CCM (0xc09d)";
			table[49310] = "TLS_DHE_RSA_WITH_AES_128_CCM (0xc09e)";
			table[49311] = "TLS_DHE_RSA_WITH_AES_256_CCM (0xc09f)";
			table[49312] = "TLS_RSA_WITH_AES_128_CCM_8 (0xc0a0)";
			table[49313] = "TLS_RSA_WITH_AES_256_CCM_8 (0xc0a1)";
			table[49314] = "TLS_DHE_RSA_WITH_AES_128_CCM_8 (0xc0a2)";
			table[49315] = "TLS_DHE_RSA_WITH_AES_256_CCM_8 (0xc0a3)";
			table[49316] = "TLS_PSK_WITH_AES_128_CCM (0xc0a4)";
			table[49317] = "TLS_PSK_WITH_AES_256_CCM (0xc0a5)";
			table[49318] = "TLS_DHE_PSK_WITH_AES_128_CCM (0xc0a6)";
			table[49319] = "TLS_DHE_PSK_WITH_AES_256_CCM (0xc0a7)";
			table[49320] = "TLS_PSK_WITH_AES_128_CCM_8 (0xc0a8)";
			table[49321] = "TLS_PSK_WITH_AES_256_CCM_8 (0xc0a9)";
			table[49322] = "TLS_PSK_DHE_WITH_AES_128_CCM_8 (0xc0aa)";
			table[49323] = "TLS_PSK_DHE_WITH_AES_256_CCM_8 (0xc0ab)";
			table[49324] = "TLS_ECDHE_ECDSA_WITH_AES_128_CCM (0xc0ac)";
			table[49325] = "TLS_ECDHE_ECDSA_WITH_AES_256_CCM (0xc0ad)";
			table[49326] = "TLS_ECDHE_ECDSA_WITH_AES_128_CCM_8 (0xc0ae)";
			table[49327] = "TLS_ECDHE_ECDSA_WITH_AES_256_CCM_8 (0xc0af)";
			table[52243] = "TLS_ECDHE_RSA_WITH_CHACHA20_POLY1305_SHA256 (0xcc13)";
			table[52244] = "TLS_ECDHE_ECDSA_WITH_CHACHA20_POLY1305_SHA256 (0xcc14)";
			table[52245] = "TLS_DHE_RSA_WITH_CHACHA20_POLY1305_SHA256 (0xcc15)";
			table[65278] = "SSL_RSA_FIPS_WITH_DES_CBC_SHA (0xfefe)";
			table[65279] = "SSL_RSA_FIPS_WITH_3DES_EDE_CBC_SHA (0xfeff)";
			table[65504] = "SSL_RSA_FIPS_WITH_3DES_EDE_CBC_SHA (0xffe0)";
			table[65505] = "SSL_RSA_FIPS_WITH_DES_CBC_SHA (0xffe1)";
			// Keys above 0xFFFF; a suite constructed with one of these codes would not join
			// AllSuites because of the constructor's mask test.
			table[65664] = "SSL2_RC4_128_WITH_MD5 (0x010080)";
			table[131200] = "SSL2_RC4_128_EXPORT40_WITH_MD5 (0x020080)";
			table[196736] = "SSL2_RC2_128_CBC_WITH_MD5 (0x030080)";
			table[262272] = "SSL2_RC2_128_CBC_EXPORT40_WITH_MD5 (0x040080)";
			table[327808] = "SSL2_IDEA_128_CBC_WITH_MD5 (0x050080)";
			table[393280] = "SSL2_DES_64_CBC_WITH_MD5 (0x060040)";
			table[458944] = "SSL2_DES_192_EDE3_CBC_WITH_MD5 (0x0700c0)";
			// Codes 4865 to 4867 also have CipherSuite instances above, while 4868 and 4869 exist
			// only as names here.
			table[4865] = "TLS_AES_128_GCM_SHA256 (0x1301)";
			table[4866] = "TLS_AES_256_GCM_SHA384 (0x1302)";
			table[4867] = "TLS_CHACHA20_POLY1305_SHA256 (0x1303)";
			table[4868] = "TLS_AES_256_GCM_SHA384 (0x1304)";
			table[4869] = "TLS_AES_128_GCM_SHA256 (0x1305)";
			return table;
		}

		/// <summary>
		/// Must run before anything that reads state.Algorithm or state.Header, such as
		/// GetBlockSize, IsGcmMode, the transforms and ComputeHash. Clone calls it, but
		/// construction does not, so registry instances stay unprepared until someone calls it.
		/// </summary>
		public void InitializeCipher()
		{
			CipherSuite currentCipherSuite = this;

			// The as-cast yields null for a result that is not a SymmetricAlgorithm, so both an
			// unknown name and a wrong type end in the exception below.
			currentCipherSuite.state.Algorithm = ArrayZeroer.CreateAlgorithm(cipherName) as SymmetricAlgorithm;
			if (currentCipherSuite.state.Algorithm == null)
				throw new CryptographicException("Cipher Algorithm '" + cipherName + "' not supported");

			// AEAD algorithms keep their own mode. CBC ones get PaddingMode.None, so any padding
			// must already be in the buffers given to EncryptBlocks and DecryptBlocks.
			if (!IsGcmMode())
				{
				ArrayZeroer.SetMode(currentCipherSuite.state.Algorithm, CipherMode.CBC);
				ArrayZeroer.SetPadding(currentCipherSuite.state.Algorithm, PaddingMode.None);
				}

			// A hash id outside 1 to 4 gives null here, leaving state.Header null; ComputeHash
			// would then throw NullReferenceException.
			KeyedHashAlgorithm hmac = this.GetKeyedHash();
			currentCipherSuite.state.Header = (HmacBase)hmac;
		}

		public string GetCipherName()
		{
			return (cipherName);
		}

		/// <summary>
		/// Divides ArrayZeroer.X of the suite's HMAC by 8; needs InitializeCipher first.
		/// </summary>
		public int GetHashLength()
		{
			return(ArrayZeroer.X(state.Header)/8);
		}

		/// <summary>
		/// SymmetricAlgorithm.BlockSize is in bits, 128 for AES and 64 for DES or 3DES, and
		/// GetImplicitIvLength divides it by 8.
		/// </summary>
		public int GetBlockSize()
		{
			return state.Algorithm.BlockSize;
		}

		/// <summary>
		/// Bytes, not bits: 16 for an AES-128 suite, 24 for 3DES and 5 for DES40.
		/// </summary>
		public int GetKeyBytes()
		{
			return(state.Padding);
		}

		/// <summary>
		/// Export suites get 8 for DES and 16 otherwise; other suites get GetKeyBytes. For example,
		/// TLS_RSA_EXPORT_WITH_DES40_CBC_SHA gives 8 and TLS_RSA_WITH_AES_128_CBC_SHA gives 16.
		/// </summary>
		public int GetIvLength()
		{
			int val;
			if (IsExport())
				{
				val = string.Equals(cipherName, "DES") ? 8 : 16;
				}
			else
				{
				val = GetKeyBytes();
				}
			return (val);
		}

		public int GetImplicitIvLength()
		{
			int val;
			// The TLS 1.3 codes short-circuit to 12 without touching the algorithm. Any other
			// suite needs InitializeCipher, and for example gives 16 for AES-CBC or 8 for 3DES.
			if (state.BlockSize == 4865 || state.BlockSize == 4866 || state.BlockSize == 4867)
				val = 12;
			else 
				val = GetBlockSize()/8;
			return (val);
		}

		public int GetKeyExchange()
		{
			return(keyExchange);
		}
		
		/// <summary>
		/// Key exchange 0, used by the TLS 1.3 suites, falls to default and returns null, so
		/// display code must handle null.
		/// </summary>
		public string GetKeyExchangeName()
		{
			String desc;
			switch(GetKeyExchange())
				{
				case 1:
				case 2:
					desc = "RSA";
					break;
				case 3:
				case 4:
				case 13:
				case 14:
					desc = "DH";
					break;
				case 5:
				case 6:
				case 7:
				case 8:
				case 11:
				case 12:
					desc = "DH Ephemeral";
					break;
				case 9:
				case 10:
				case 15:
					desc = "DH Anonymous";
					break;
				default:
					desc = null;
					break;
				}
			return (desc);
		}

		/// <summary>
		/// The IV is applied only when it is non-null and non-empty, so a null IV leaves the one
		/// already on the algorithm in place; the key is always applied. Transforms are created
		/// from the algorithm on first use and then cached, not rebuilt here.
		/// </summary>
		public void SetKeyAndIv(byte [] key, byte [] iv)
		{
			if ((iv != null) && iv.Length > 0)
				ArrayZeroer.SetCipherIV(state.Algorithm, iv);
			ArrayZeroer.SetCipherKey(state.Algorithm, key);
		}

		/// <summary>
		/// Delegates to ArrayZeroer for the current algorithm, which exists only after
		/// InitializeCipher.
		/// </summary>
		public byte [] GenerateKey()
		{
			return ArrayZeroer.GenerateKey(state.Algorithm);
		}

		/// <summary>
		/// Installs the key on the HMAC in state.Header and keeps the array itself in state.Iv for
		/// GetHashKey. Since the reference is stored, later changes to the caller's array show
		/// through GetHashKey.
		/// </summary>
		public void SetHashKey(byte [] key)
		{
			ArrayZeroer.SetHmacKey(state.Header, key);
			state.Iv = key;
		}

		public void SetMacKey(byte [] key)
		{
			this.macKey = key;
		}

		public byte [] GetMacKey()
		{
			return macKey;
		}

		/// <summary>
		/// 16 when the algorithm is an AeadAlgorithm and 0 otherwise, so it depends on
		/// InitializeCipher having run.
		/// </summary>
		public int GetExplicitIvLength()
		{
			int val;
			val = IsGcmMode() ? 16 : 0;
			return(val);
		}

		public byte [] GetHashKey()
		{
			return state.Iv;
		}

		public bool UsesCustomMode()
		{
			return (state.Algorithm is LegacyCipherAlgorithm);
		}

		/// <summary>
		/// A type test on the algorithm object that decides the AEAD paths in InitializeCipher,
		/// SetAdditionalData, EncryptBlocks and DecryptBlocks.
		/// </summary>
		public bool IsGcmMode()
		{
			return (state.Algorithm is AeadAlgorithm);
		}

		/// <summary>
		/// Created once per instance and kept in state.Transform, so every record and
		/// SetAdditionalData use the same encryptor object.
		/// </summary>
		public ICryptoTransform GetEncryptor()
		{
			if (state.Transform == null)
			{
				state.Transform = state.Algorithm.CreateEncryptor();
			}
			return state.Transform;
		}

		/// <summary>
		/// Decryptor counterpart of GetEncryptor, cached in the decryptor field rather than in
		/// state.
		/// </summary>
		public ICryptoTransform GetCachedTransform()
		{
			if (decryptor == null)
				{
				decryptor = state.Algorithm.CreateDecryptor();
				}
			return decryptor;
		}

		/// <summary>
		/// Hash id 1 gets the 48-byte pad and every other id the 40-byte pad. The arrays are shared
		/// statics, so callers must not write into the result.
		/// </summary>
		public byte [] GetInnerPad()
		{
			byte [] pad;
			if (hashId == 1)
				{
				pad = InnerPad;
				}
			else
				{
				pad = InnerPadShort;
				}
			return (pad);
		}

		public byte [] GetOuterPad()
		{
			byte [] pad;
			if (hashId == 1)
				{
				pad = OuterPad;
				}
			else
				{
				pad = OuterPadShort;
				}
			return (pad);
		}

		public string GetHashName()
		{
			string desc;
			switch (hashId)
				{
				case 1:
					desc = "MD5";
					break;
				case 2:
					desc = "SHA1";
					break;
				case 3:
					desc = "SHA256";
					break;
				case 4:
					desc = "SHA384";
					break;
				case 5:
					desc = "SHA512";
					break;
				default:
					desc = null;
					break;
				}

			return (desc);
		}

		public int GetHashId()
		{
			return (hashId);
		}

		/// <summary>
		/// Uses the suite's HMAC from InitializeCipher, keyed by SetHashKey; it throws if hashId
		/// gave no HMAC.
		/// </summary>
		public byte [] ComputeHash(byte [] data)
		{
			return state.Header.ComputeHash(data);
		}

		/// <summary>
		/// Does nothing for non-AEAD suites. A non-empty tag prepares the cached decryptor with the
		/// data, nonce and tag; otherwise the encryptor is prepared. Both calls pass 128 as the
		/// last argument. The casts throw InvalidCastException if the transforms are not of these
		/// base types. It reaches the same cached objects that EncryptBlocks and DecryptBlocks use.
		/// </summary>
		public void SetAdditionalData(byte [] additionalData, byte [] nonce, byte [] tag)
		{
			if (!IsGcmMode())
				return;
			if ((tag != null) && (tag.Length > 0))
				{
				DecryptTransformBase decrypt = (DecryptTransformBase)GetCachedTransform();
				decrypt.OnInitialize(additionalData, nonce, tag, 128);
				}
			else
				{
				EncryptTransformBase encrypt = (EncryptTransformBase)GetEncryptor();
				encrypt.OnInitialize(additionalData, nonce, 128);
				}
		}

		public byte [] EncryptBlocks(byte [] buffer)
		{
			ICryptoTransform encryptor = GetEncryptor();
			byte [] currentBuffer = buffer;
			// Output goes into the same array as input, so the caller's buffer is overwritten. In
			// CBC mode that same array is returned as the ciphertext.
			encryptor.TransformBlock(buffer, 0, buffer.Length, currentBuffer, 0);
			if (IsGcmMode())
				{
				// An empty final call flushes the AEAD transform. The result is the ciphertext,
				// then whatever the final call returned, then the tag from TagProvider, joined by
				// TlsHelpers.Concat.
				byte [] finalBlock = encryptor.TransformFinalBlock(CodecBase.EmptyBytes, 0, 0);
				currentBuffer = TlsHelpers.Concat(currentBuffer, finalBlock, ((TagProvider)encryptor).GetTag());
				}
			return currentBuffer;
		}

		/// <summary>
		/// Decrypts in place like EncryptBlocks. In AEAD mode only the final-call output is
		/// appended, with no tag, the tag having been given through SetAdditionalData.
		/// </summary>
		public byte [] DecryptBlocks(byte [] buffer)
		{
			ICryptoTransform transform = GetCachedTransform();
			byte [] currentBuffer = buffer;
			transform.TransformBlock(buffer, 0, buffer.Length, currentBuffer, 0);
			if (IsGcmMode())
			{
				byte [] finalBlock = transform.TransformFinalBlock(CodecBase.EmptyBytes, 0, 0);
				currentBuffer = TlsHelpers.Concat(currentBuffer, finalBlock);
			}
			return currentBuffer;
		}

		/// <summary>
		/// The suite's wire code, kept in state.BlockSize by the constructor.
		/// </summary>
		public int GetCode()
		{
			return state.BlockSize;
		}

		public bool IsAnonymous()
		{
			// Ids 9, 10 and 15, that is DH_anon, DH_anon export and ECDH_anon in the fields above.
			return keyExchange == 9 || keyExchange == 10 || keyExchange == 15;
		}

		public bool IsRsaSigned()
		{
			// Covers plain RSA, RSA export, DH_RSA, DHE_RSA, DHE_RSA export, ECDH_RSA and
			// ECDHE_RSA; SelectSuite pairs it with certificate key algorithm 1.
			return keyExchange == 1 || keyExchange == 2 || keyExchange == 4 || keyExchange == 7
				|| keyExchange == 8 || keyExchange == 14 || keyExchange == 12;
		}

		public bool IsDssAuth()
		{
			// Ids 3, 5 and 6, paired by SelectSuite with certificate key algorithm 2.
			return keyExchange == 3 || keyExchange == 5 || keyExchange == 6;
		}

		public bool IsExport()
		{
			// Ids 2, 8, 6 and 10; used by GetIvLength and by the allowExport filters in
			// GetSuiteCodes and SelectSuite.
			return keyExchange == 2 || keyExchange == 8 || keyExchange == 6 || keyExchange == 10;
		}

		public bool IsEcdh()
		{
			return IsEphemeralEcdh() || IsStaticEcdh();
		}

		public bool IsStaticEcdh()
		{
			return keyExchange == 13 || keyExchange == 14 || keyExchange == 15;
		}

		public bool IsEphemeralEcdh()
		{
			return keyExchange == 11 || keyExchange == 12;
		}

		/// <summary>
		/// Splits on ";" and compares each piece exactly and case-sensitively with name. For
		/// example, "TLS_RSA_WITH_AES_128_CBC_SHA;TLS_RSA_WITH_RC4_128_SHA" matches both of those
		/// suites, but lowercase forms do not.
		/// </summary>
		public bool ContainsName(string names)
		{
			return Array.IndexOf(CertificateCodec.SplitTextIgnoreEmpty(names, ";", true), name) >= 0;
		}

		public int GetKeyStrength(int version)
		{
			int val;
			// The version is cut to its low 16 bits before the draft check. For
			// TLS_RSA_WITH_AES_256_GCM_SHA384, version 771 gives 2 and version 769 gives 0.
			if (version == 771 || TlsSession.IsTls13DraftVersion((short)(version & 0xFFFF)))
				val = state.Rounds;
			else
				val = 0;
			return(val);
		}

		/// <summary>
		/// Returns the macLength argument, which is 12 for every suite declared here except the
		/// three TLS 1.3 ones, which have 0.
		/// </summary>
		public int GetMacLength()
		{
			return state.Mode;
		}

		/// <summary>
		/// Case-insensitive, first match in AllSuites order, and -1 when no registered suite has
		/// the name; FindByName, by contrast, is case-sensitive.
		/// </summary>
		public static int FindCodeByName(string suiteName)
		{
			for (int x = 0; x < AllSuites.GetSize(); x++)
			{
				CipherSuite cs = (CipherSuite)AllSuites.ItemAt(x);
				if (CertificateCodec.EqualsIgnoreCase(cs.name, suiteName))
				{
					return cs.state.BlockSize;
				}
			}
			return -1;
		}

		/// <summary>
		/// Builds the list of codes to offer. It starts from every registered suite, narrows it to
		/// the configured names, drops export suites unless allowed, and then applies the version
		/// limits. A null cipherSuite throws at IndexOf.
		/// </summary>
		public static int[] GetSuiteCodes(string cipherSuite, int maxVersion, bool allowExport, int protocol)
		{
			ExtendedArrayList list = new ExtendedArrayList();
			for (int x = 0; x < AllSuites.GetSize(); x++)
			{
				list.Add(AllSuites.ItemAt(x));
			}

			// Without "*", the configured names fix both set and order; for example,
			// "TLS_RSA_WITH_AES_128_CBC_SHA;TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256" yields those
			// two in that order. Unknown or differently cased names are dropped silently, and a
			// repeated name appears twice. A "*" anywhere selects all suites.
			if (cipherSuite.IndexOf("*") == -1)
			{
				string[] names = CertificateCodec.SplitTextIgnoreEmpty(cipherSuite, ";", true);
				list = new ExtendedArrayList();
				for (int i = 0; i < names.Length; i++)
				{
					CipherSuite cs = FindByName(names[i]);
					if (cs != null)
					{
						list.Add(cs);
					}
				}
			}

			if (!allowExport)
			{
				ExtendedArrayList source = list;
				list = new ExtendedArrayList();
				for (int i = 0; i < source.GetSize(); i++)
				{
					CipherSuite cs = (CipherSuite)source.ItemAt(i);
					if (!cs.IsExport())
					{
						list.Add(cs);
					}
				}
			}

			// Walks backwards so RemoveAtIndex does not shift items not yet visited. maxVersion
			// 771 drops the three 772 suites, and 769 also drops the 771 ones. When protocol is
			// 12288, only suites with minimum 772 remain.
			for (int i = list.GetSize() - 1; i >= 0; i--)
			{
				CipherSuite cs = (CipherSuite)list.ItemAt(i);
				if (cs.state.Offset > maxVersion)
				{
					list.RemoveAtIndex(i);
				}
				else if (protocol == 12288 && cs.state.Offset < 772)
				{
					list.RemoveAtIndex(i);
				}
			}

			int[] codes = new int[list.GetSize()];
			for (int x = 0; x < codes.Length; x++)
			{
				codes[x] = ((CipherSuite)list.ItemAt(x)).state.BlockSize;
			}
			return codes;
		}

		/// <summary>
		/// Returns an initialized Clone, so each caller gets its own algorithm, HMAC and transforms
		/// and the registry entry is not used for records. Returns null for an unregistered code,
		/// and InitializeCipher may throw CryptographicException.
		/// </summary>
		public static CipherSuite FindSuite(int code)
		{
			CipherSuite cs = (CipherSuite)SuitesByCode[code];
			return cs != null ? cs.Clone() : null;
		}

		/// <summary>
		/// Picks the first code in the client's offer that passes the export, name and key-type
		/// checks, so the client's order decides. With no certificate, only anonymous suites can be
		/// chosen. A null allowed or offered throws.
		/// </summary>
		public static CipherSuite SelectSuite(int[] offered, Certificate certificate, ExtendedArrayList curves,
			string allowed, bool restrictAnonymous, bool allowExport, bool tls13)
		{
			bool anyName = allowed.IndexOf("*") >= 0;
			ExtendedArrayList list = new ExtendedArrayList();
			int certificateCurve = -1;
			// Only certificates with key algorithm 3 get a curve id. It stays -1 otherwise, so
			// certificateCurveOffered only matters for that key type.
			if (certificate != null && certificate.GetKeyAlgorithmId() == 3)
			{
				certificateCurve = EcdhKeyExchange.ToInternalCurveId(((KeyData)CertificateKeyFactory.GetKeyData(certificate)).version);
			}

			bool supportedCurve = false;
			bool certificateCurveOffered = false;
			// A null curves list skips this loop, leaving supportedCurve false, so no ECDH suite
			// is chosen for a key-algorithm-3 certificate.
			for (int i = 0; curves != null && i < curves.GetSize(); i++)
			{
				int curve = (int)curves.ItemAt(i);
				if (SuiteCodeValidator.IsSupported(curve))
					supportedCurve = true;
				if (curve == certificateCurve)
					certificateCurveOffered = true;
			}

			for (int i = 0; i < offered.Length; i++)
			{
				CipherSuite cs = (CipherSuite)SuitesByCode[offered[i]];
				if (cs == null)
					continue;
				if (!allowExport && cs.IsExport())
					continue;
				if (!anyName && !cs.ContainsName(allowed))
					continue;

				// Anonymous suites are added when restrictAnonymous is false. When it is true,
				// they fall to the certificate branch, where none of the tests accepts ids 9, 10
				// or 15.
				if (cs.IsAnonymous() && !restrictAnonymous)
				{
					list.Add(cs);
				}
				else if (certificate != null)
				{
					// With tls13 set, any suite with minimum 772 is accepted whatever the
					// certificate's key type, but only when a certificate is present.
					if (tls13 && cs.state.Offset == 772)
					{
						list.Add(cs);
					}
					else if (certificate.GetKeyAlgorithmId() == 1 && cs.IsRsaSigned())
					{
						list.Add(cs);
					}
					else if (certificate.GetKeyAlgorithmId() == 2 && cs.IsDssAuth())
					{
						list.Add(cs);
					}
					else if (certificate.GetKeyAlgorithmId() == 3 && cs.IsEcdh() && !cs.IsAnonymous() && supportedCurve)
					{
						// Static ECDH needs the certificate's own curve among the client's curves,
						// while ephemeral ECDH is accepted once any supported curve was offered.
						if (!(cs.IsStaticEcdh() && !certificateCurveOffered))
						{
							list.Add(cs);
						}
					}
				}
			}

			// Returns the shared registry instance, not a Clone, so InitializeCipher has not run
			// on it; FindSuite with its GetCode gives a prepared copy.
			return list.GetSize() > 0 
				? (CipherSuite)list.ItemAt(0) 
				: null;
		}

		public override string ToString()
		{
			// Formats the code with CertificateCodec.LongToBase64Option(code, 2, false) after "0x"
			// and appends it to the name in parentheses.
			return name + " (0x" + CertificateCodec.LongToBase64Option((long)state.BlockSize, 2, false) + ")";
		}

		/// <summary>
		/// register false keeps the copy out of SuitesByCode and AllSuites; registering it would
		/// replace the template and add a duplicate to AllSuites. Padding times 8 rebuilds key
		/// bits, for example 32 to 256. The MAC key, HMAC key and cached transforms are not carried
		/// over.
		/// </summary>
		public CipherSuite Clone()
		{
			CipherSuite clone = new CipherSuite(
				name, state.BlockSize, 
				keyExchange, hashId, cipherName, state.Padding * 8, state.Rounds,
				state.Mode, false);
			clone.InitializeCipher();
			return(clone);
		}

		public HmacBase GetKeyedHash()
		{
			return CreateHmac(hashId);
		}

		/// <summary>
		/// Ids 1 to 4 map to MD5, SHA1, SHA256 and SHA384 HMACs; any other id yields null, which
		/// callers then dereference.
		/// </summary>
		private static HmacBase CreateHmac(int hashId)
		{
			KeyedHashAlgorithm hmac;
			switch (hashId)
				{
				case 1:
					hmac = new HmacMd5();
					break;
				case 2:
					hmac = new HmacSha1();
					break;
				case 3:
					hmac = new HmacSha256();
					break;
				case 4:
					hmac = new HmacSha384();
					break;
				default:
					hmac = null;
					break;
				}
			return (HmacBase)hmac;
		}

		/// <summary>
		/// Exact, case-sensitive match over AllSuites, returning the shared instance; used by
		/// GetSuiteCodes for configured names.
		/// </summary>
		private static CipherSuite FindByName(string suiteName)
		{
			for (int x = 0; x < AllSuites.GetSize(); x++)
			{
				CipherSuite cs = (CipherSuite)AllSuites.ItemAt(x);
				if (string.Equals(suiteName, cs.name))
				{
					return cs;
				}
			}
			return null;
		}

		/// <summary>
		/// Builds a fresh HMAC per call, so concurrent callers share no state. An id outside 1 to 4
		/// makes SetKey throw NullReferenceException.
		/// </summary>
		public static byte [] ComputeHmac(int hashId, byte [] key, byte [] data)
		{
			HmacBase hmac = CreateHmac(hashId);
			hmac.SetKey(key);
			return hmac.ComputeHash(data);
		}

		/// <summary>
		/// Expands secret and seed to length bytes. Each block is HMAC(secret, previous block,
		/// seed, counter byte), with the counter starting at 1 and the first previous block empty,
		/// which is the HKDF-Expand layout. Blocks are chained until enough bytes exist, then the
		/// output is trimmed.
		/// </summary>
		public static byte [] PHash(
			int hashId, 
			byte [] secret, 
			byte [] seed, 
			int length)	
		{
			byte [] output;
			try
				{
				HmacBase hmac = CreateHmac(hashId);
				int rounds = length;
				// The loop bound is the larger of length and ArrayZeroer.X(hmac) / 8. Each block
				// adds at least one byte, so the early break ends the loop first.
				if (ArrayZeroer.X(hmac) / 8 > rounds)
					{
					rounds = ArrayZeroer.X(hmac) / 8;
					}
				// A zero or negative length is replaced by that bound, so the caller then receives
				// rounds bytes rather than an empty array.
				if (length <= 0)
					{
					length = rounds;
					}

				ByteBuffer result = new ByteBuffer();
				byte [] previous = new byte[0];
				for (int count = 1; count <= rounds; count++)
					{
					// A new HMAC per block, keyed with the secret, keeps nothing from the previous
					// ComputeHash call.
					hmac = CreateHmac(hashId);
					hmac.SetKey(secret);

					ByteBuffer input = new ByteBuffer(previous);
					input.Append(seed);
					// The counter is cut to one byte, so a request needing more than 255 blocks
					// would reuse counter values.
					input.Append((byte)(count & 0xff));

					byte [] block = hmac.ComputeHash(input.ToArray());
					result.Append(block);

					// With length 40 and 32-byte blocks, block 1 gives 32 bytes, block 2 brings
					// the total to 64, the loop stops, and Slice keeps the first 40.
					if (result.Count() >= length)
						{
						break;
						}

					previous = block;
					}
				output = result.Slice(0, length);
				}
			catch (Exception exception)
				{
				// Failures inside, such as a null HMAC from an unsupported hash id, reach the
				// caller as SmtpException.
				throw new SmtpException(exception);
				}
			return output;
		}

		/// <summary>
		/// Writes the length, then one count byte for prefix plus label, the prefix, the label, one
		/// count byte for the context and the context, as in the TLS 1.3 HkdfLabel structure. For
		/// example, a 6-byte prefix and the 3-byte label "key" give a count byte of 9. All three
		/// arrays must be non-null.
		/// </summary>
		public static byte [] BuildPrfSeed(
			byte [] label,
			int length,
			byte [] context,
			byte [] prefix)
		{
			PacketBuffer buffer = new PacketBuffer();
			buffer.WriteInt16Value(length);
			buffer.WriteByteFromInt(prefix.Length + label.Length);
			buffer.WriteBytes(prefix);
			buffer.WriteBytes(label);
			buffer.WriteByteFromInt(context.Length);
			buffer.WriteBytes(context);
			return buffer.ToArray();
		}

		public static byte [] ComputePrf(
			int hashId,
			byte [] secret,
			byte [] label,
			byte [] context,
			int length,
			byte [] prefix)
		{
			// The same length is written into the seed and bounds the PHash output, so the two
			// always agree.
			byte [] seed = BuildPrfSeed(label, length, context, prefix);
			return PHash(hashId, secret, seed, length);
		}

		public static byte [] ComputeTlsPrf(
			int hashId,
			byte [] secret,
			byte [] label,
			byte [] context,
			byte [] prefix)
		{
			// The output length is ArrayZeroer.X of a fresh HMAC for hashId, divided by 8.
			return ComputePrf(
				hashId,
				secret,
				label,
				context,
				ArrayZeroer.X(CreateHmac(hashId)) / 8,
				prefix);
		}

		// ECC cipher suites as specified in RFC 4492
		public static bool IsEcdhCode(int code)
		{
			// Covers 0xc001 to 0xc019 and 0xc023 to 0xc032. The SRP codes 49178 to 49186 between
			// them return false, as does 49180.
			return code >= 49153 && code <= 49177 || code >= 49187 && code <= 49202;
		}

		/// <summary>
		/// True as soon as one code matches. Items must be boxed ints, or the cast throws
		/// InvalidCastException; an empty list gives false.
		/// </summary>
		public static bool ContainsEcdhSuite(ExtendedArrayList codes)
		{
			for (int i = 0; i < codes.GetSize(); i++)
			{
				if (IsEcdhCode((int)codes.ItemAt(i)))
				{
					return true;
				}
			}
			return false;
		}
	}
}
