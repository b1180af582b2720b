/*
 * Describes TLS cipher suites: each instance holds a suite's name, numeric id, key-exchange kind,
 * MAC kind and key length, and can build the symmetric cipher and MAC object for that suite. The
 * static suite fields register themselves during type initialization in three shared registries: a
 * lookup by id, a list of all suites and a list of default suites. ParseIds and SelectSuites read
 * those registries to turn a text setting or a list of offered ids into suites. Registered
 * instances act as shared templates, while FromId and Clone return fresh copies whose
 * InitializeCipher has already run, which SetKeyAndIv, Encrypt, Decrypt and ComputeHash need.
 */
using System.Security.Cryptography;

namespace QuadeRix {
	internal sealed class CipherSuite2 {
		private string name;
		private int id;
		private int keyExchange;
		private int macAlgorithm;
		private int keyLength;
		/// <summary>
		/// Per-instance crypto state: keyText holds the cipher name, algorithm the symmetric
		/// cipher, keyInfo the MAC object, salt the MAC key, and encryptor/decryptor the cached
		/// transforms.
		/// </summary>
		private SheetRelationships.CryptoContext context;
		/// <summary>
		/// These registries must be declared above the suite fields below, because static
		/// initializers run in text order and each suite constructor adds itself to them.
		/// </summary>
		private static ObjectTable suitesById = new ObjectTable();
		private static UntypedList defaultSuites = new UntypedList();
		private static UntypedList allSuites = new UntypedList();
		/// <summary>
		/// The MD5 pads are 48 bytes long and the SHA1 pads are 40. Each array repeats a single
		/// byte value, and GetInnerPad/GetOuterPad choose between the two sets by macAlgorithm.
		/// </summary>
		public static byte[] InnerPadMd5 = new byte[] {
			54, 54, 54, 54, 54, 54, 54, 54, 54, 54,
			54, 54, 54, 54, 54, 54, 54, 54, 54, 54,
			54, 54, 54, 54, 54, 54, 54, 54, 54, 54,
			54, 54, 54, 54, 54, 54, 54, 54, 54, 54,
			54, 54, 54, 54, 54, 54, 54, 54
		};
		public static byte[] InnerPadSha1 = new byte[] {
			54, 54, 54, 54, 54, 54, 54, 54, 54, 54,
			54, 54, 54, 54, 54, 54, 54, 54, 54, 54,
			54, 54, 54, 54, 54, 54, 54, 54, 54, 54,
			54, 54, 54, 54, 54, 54, 54, 54, 54, 54
		};
		public static byte[] OuterPadMd5 = new byte[] {
			92, 92, 92, 92, 92, 92, 92, 92, 92, 92,
			92, 92, 92, 92, 92, 92, 92, 92, 92, 92,
			92, 92, 92, 92, 92, 92, 92, 92, 92, 92,
			92, 92, 92, 92, 92, 92, 92, 92, 92, 92,
			92, 92, 92, 92, 92, 92, 92, 92
		};
		public static byte[] OuterPadSha1 = new byte[] {
			92, 92, 92, 92, 92, 92, 92, 92, 92, 92,
			92, 92, 92, 92, 92, 92, 92, 92, 92, 92,
			92, 92, 92, 92, 92, 92, 92, 92, 92, 92,
			92, 92, 92, 92, 92, 92, 92, 92, 92, 92
		};
		/// <summary>
		/// The constructor calls below pass these values as plain integers; for example, 7 is
		/// KeyDheRsa and 9 is KeyDhAnon.
		/// </summary>
		public const int KeyNone = 0;
		public const int KeyRsa = 1;
		public const int KeyRsaExport = 2;
		public const int KeyDh = 3;
		public const int KeyDhExport = 4;
		public const int KeyDheDss = 5;
		public const int KeyDheDssExport = 6;
		public const int KeyDheRsa = 7;
		public const int KeyDheRsaExport = 8;
		public const int KeyDhAnon = 9;
		public const int KeyDhAnonExport = 10;
		public const int CipherNull = 0;
		public const int CipherRc4 = 1;
		public const int CipherDes = 2;
		public const int Cipher3Des = 3;
		public const int CipherAes = 4;
		public const int CipherIdea = 5;
		/// <summary>
		/// The last argument is the key size in bits. The constructor stores it in bytes, so 256
		/// becomes keyLength 32, and every suite here passes macAlgorithm 2.
		/// </summary>
		internal static CipherSuite2 RsaWithAes256CbcSha = new CipherSuite2("TLS_RSA_WITH_AES_256_CBC_SHA", 53, 1, 2, "AES", 256);
		internal static CipherSuite2 DheRsaWithAes256CbcSha = new CipherSuite2("TLS_DHE_RSA_WITH_AES_256_CBC_SHA", 57, 7, 2, "AES", 256);
		internal static CipherSuite2 DheDssWithAes256CbcSha = new CipherSuite2("TLS_DHE_DSS_WITH_AES_256_CBC_SHA", 56, 5, 2, "AES", 256);
		internal static CipherSuite2 DhAnonWithAes256CbcSha = new CipherSuite2("TLS_DH_ANON_WITH_AES_256_CBC_SHA", 58, 9, 2, "AES", 256);
		internal static CipherSuite2 RsaWithAes128CbcSha = new CipherSuite2("TLS_RSA_WITH_AES_128_CBC_SHA", 47, 1, 2, "AES", 128);
		internal static CipherSuite2 DheRsaWithAes128CbcSha = new CipherSuite2("TLS_DHE_RSA_WITH_AES_128_CBC_SHA", 51, 7, 2, "AES", 128);
		internal static CipherSuite2 DheDssWithAes128CbcSha = new CipherSuite2("TLS_DHE_DSS_WITH_AES_128_CBC_SHA", 50, 5, 2, "AES", 128);
		internal static CipherSuite2 DhAnonWithAes128CbcSha = new CipherSuite2("TLS_DH_ANON_WITH_AES_128_CBC_SHA", 52, 9, 2, "AES", 128);
		internal static CipherSuite2 RsaWith3DesEdeCbcSha = new CipherSuite2("TLS_RSA_WITH_3DES_EDE_CBC_SHA", 10, 1, 2, "3DES", 192);
		internal static CipherSuite2 DheRsaWith3DesEdeCbcSha = new CipherSuite2("TLS_DHE_RSA_WITH_3DES_EDE_CBC_SHA", 22, 7, 2, "3DES", 192);
		internal static CipherSuite2 DheDssWith3DesEdeCbcSha = new CipherSuite2("TLS_DHE_DSS_WITH_3DES_EDE_CBC_SHA", 19, 5, 2, "3DES", 192);
		internal static CipherSuite2 DhAnonWith3DesEdeCbcSha = new CipherSuite2("TLS_DH_ANON_WITH_3DES_EDE_CBC_SHA", 27, 9, 2, "3DES", 192);
		internal static CipherSuite2 RsaWithDesCbcSha = new CipherSuite2("TLS_RSA_WITH_DES_CBC_SHA", 9, 1, 2, "DES", 64);
		internal static CipherSuite2 DheRsaWithDesCbcSha = new CipherSuite2("TLS_DHE_RSA_WITH_DES_CBC_SHA", 21, 7, 2, "DES", 64);
		internal static CipherSuite2 DheDssWithDesCbcSha = new CipherSuite2("TLS_DHE_DSS_WITH_DES_CBC_SHA", 18, 5, 2, "DES", 64);
		internal static CipherSuite2 DhAnonWithDesCbcSha = new CipherSuite2("TLS_DH_ANON_WITH_DES_CBC_SHA", 26, 9, 2, "DES", 64);
		internal static CipherSuite2 RsaExportWithDes40CbcSha = new CipherSuite2("TLS_RSA_EXPORT_WITH_DES40_CBC_SHA", 8, 2, 2, "DES", 40);
		internal static CipherSuite2 DhAnonExportWithDes40CbcSha = new CipherSuite2("TLS_DH_anon_EXPORT_WITH_DES40_CBC_SHA", 25, 10, 2, "DES", 40);
		internal static CipherSuite2 DheDssExportWithDes40CbcSha = new CipherSuite2("TLS_DHE_DSS_EXPORT_WITH_DES40_CBC_SHA", 17, 6, 2, "DES", 40);
		internal static CipherSuite2 DheRsaExportWithDes40CbcSha = new CipherSuite2("TLS_DHE_RSA_EXPORT_WITH_DES40_CBC_SHA", 20, 8, 2, "DES", 40);
		public CipherSuite2(string name, int id, int keyExchange, int macAlgorithm, string cipherName, int keySize) : this(name, id, keyExchange, macAlgorithm, cipherName, keySize, true) {
		}

		/// <summary>
		/// When fInit is false, the instance is built without registering, which Clone relies on to
		/// avoid adding duplicate entries to the shared lists.
		/// </summary>
		public CipherSuite2(string name, int id, int keyExchange, int macAlgorithm, string cipherName, int keySize, bool fInit) {
			this.name = name;
			this.id = id;
			this.keyExchange = keyExchange;
			this.macAlgorithm = macAlgorithm;
			context.keyText = cipherName;
			this.keyLength = keySize / 8;
			if (!fInit) {
				return;
			}
			NetworkHelpers.SetValue(suitesById, id, this);
			SessionHandler.CollectState(allSuites, this, 510, 411);
			// A suite becomes a default only if bits 16 to 23 of its id are zero, it is neither
			// export-grade nor anonymous, and its key is longer than 8 bytes. For example, 3DES
			// (192 bits → 24 bytes) qualifies, while DES (64 → 8) and DES40 (40 → 5) do not.
			if ((id & 16711680) == 0 && !IsExportGrade() && !IsAnonymous() && keyLength > 8) {
				SessionHandler.CollectState(defaultSuites, this, 510, 411);
			}
		}

		/// <summary>
		/// Creates the cipher from its name, fixes it to CBC mode with padding turned off, and
		/// creates the MAC object. Within this class it runs only from Clone, so the registered
		/// template instances never get an algorithm.
		/// </summary>
		public void InitializeCipher() {
			context.algorithm = CryptoHelper2.CreateSymmetricAlgorithm(context.keyText) as SymmetricAlgorithm;
			if (context.algorithm == null) {
				throw new CryptographicException(TransferPump.ReplaceText("Cipher Algorithm '", context.keyText, "' not supported", 'ž', 'ŵ'));
			}
			CryptoHelper2.SetCipherMode(context.algorithm, CipherMode.CBC);
			CryptoHelper2.SetPaddingMode(context.algorithm, PaddingMode.None);
			context.keyInfo = CreateMac();
		}

		public string GetCipherName() {
			return context.keyText;
		}

		/// <summary>
		/// Converts the MAC object's hash size from bits to bytes. It needs InitializeCipher to
		/// have run, and keyInfo is null when macAlgorithm is neither 1 nor 2.
		/// </summary>
		public int GetMacLength() {
			return CryptoHelper2.GetHashSize(context.keyInfo) / 8;
		}

		public int GetKeySize() {
			return RsbPanel.GetBlockSize(context.algorithm, 624, 'ȟ');
		}

		public int GetKeyLength() {
			return keyLength;
		}

		/// <summary>
		/// Non-export suites return keyLength. Export suites return 8 when the cipher name matches
		/// "DES" and 16 otherwise, so DES40 export suites get 8.
		/// </summary>
		public int GetIvLength() {
			if (!IsExportGrade()) {
				return keyLength;
			}
			if (!TextHelper2.Matches(context.keyText, "DES", 262, 305)) {
				return 16;
			}
			return 8;
		}

		/// <summary>
		/// Divides the bit count from GetKeySize by 8 to give bytes.
		/// </summary>
		public int GetBlockSize() {
			return GetKeySize() / 8;
		}

		public int GetKeyExchange() {
			return keyExchange;
		}

		public string GetKeyExchangeName() {
			// Each export variant maps to the same name as its base kind, and unknown values,
			// including KeyNone, give null.
			switch (GetKeyExchange()) {
			case 1:
			case 2:
				return "RSA";
			case 3:
			case 4:
				return "DH";
			case 5:
			case 6:
			case 7:
			case 8:
				return "DH Ephemeral";
			case 9:
			case 10:
				return "DH Anonymous";
			default:
				return null;
			}
		}

		/// <summary>
		/// The IV comes first and the key second, which is the reverse of the order used by the
		/// underlying setters.
		/// </summary>
		public void SetKeyAndIv(byte[] iv, byte[] key) {
			CryptoHelper2.SetKey(context.algorithm, key);
			CryptoHelper2.SetIV(context.algorithm, iv);
		}

		/// <summary>
		/// The key is also kept in context.salt so that GetMacKey can return the same array later.
		/// </summary>
		public void SetMacKey(byte[] key) {
			CryptoHelper2.SetKeyedHashKey(context.keyInfo, key);
			context.salt = key;
		}

		public byte[] GetMacKey() {
			return context.salt as byte[];
		}

		/// <summary>
		/// The transform is built from context.algorithm on the first call and cached, so every
		/// later call returns that same object.
		/// </summary>
		public ICryptoTransform GetEncryptor() {
			if (context.encryptor == null) {
				context.encryptor = DirectoryEntry.CreateCryptoTransform(context.algorithm, 764, 'ʴ') as ICryptoTransform;
			}
			return context.encryptor;
		}

		public ICryptoTransform GetDecryptor() {
			if (context.decryptor == null) {
				context.decryptor = DirectoryEntry.CreateCryptoTransform(context.algorithm, 633, 'Ⱦ') as ICryptoTransform;
			}
			return context.decryptor;
		}

		/// <summary>
		/// Only macAlgorithm 1 selects the MD5 pad; any other value, including 3, falls through to
		/// the SHA1 pad.
		/// </summary>
		public byte[] GetInnerPad() {
			if (macAlgorithm != 1) {
				return InnerPadSha1;
			}
			return InnerPadMd5;
		}

		public byte[] GetOuterPad() {
			if (macAlgorithm != 1) {
				return OuterPadSha1;
			}
			return OuterPadMd5;
		}

		public string GetHashName() {
			switch (macAlgorithm) {
			case 1:
				return "MD5";
			case 2:
				return "SHA1";
			case 3:
				return "SHA256";
			default:
				return null;
			}
		}

		public byte[] ComputeHash(byte[] text) {
			return HashComputer.C(context.keyInfo, text, 444, 489) as byte[];
		}

		/// <summary>
		/// The output is written over the input array, so the caller's array is overwritten and
		/// then returned. Because padding is turned off, d must hold whole cipher blocks.
		/// </summary>
		public byte[] Encrypt(byte[] d) {
			byte[] result = d;
			GetEncryptor().TransformBlock(d, 0, d.Length, result, 0);
			return result;
		}

		public byte[] Decrypt(byte[] d) {
			byte[] result = d;
			GetDecryptor().TransformBlock(d, 0, d.Length, result, 0);
			return result;
		}

		public int GetId() {
			return id;
		}

		public bool IsAnonymous() {
			return keyExchange == 9 || keyExchange == 10;
		}

		public bool IsRsa() {
			return keyExchange == 1 || keyExchange == 2 || keyExchange == 4 || keyExchange == 7 || keyExchange == 8;
		}

		public bool IsDhEphemeral() {
			return keyExchange == 3 || keyExchange == 5 || keyExchange == 6;
		}

		/// <summary>
		/// The constructor's default filter and GetIvLength both depend on this test.
		/// </summary>
		public bool IsExportGrade() {
			return keyExchange == 2 || keyExchange == 8 || keyExchange == 6 || keyExchange == 10;
		}

		public bool MatchesName(string suites) {
			return ConnectionHandlerBase2.FindTextIndex(suites, EnumParser.I(EdiHelpers.FormatAsString(this, 'σ', 901), 737, 744), 317, 341) >= 0;
		}

		/// <summary>
		/// If str contains '*', the default list is used as is. Otherwise str is split on ";" and
		/// each name is looked up, and unknown names are dropped. For example,
		/// "TLS_RSA_WITH_AES_128_CBC_SHA;X" yields [47], and the result keeps the input order.
		/// </summary>
		public static int[] ParseIds(string str) {
			UntypedList suites = defaultSuites;
			if (SocketSupport.IndexOfChar(str, '*', 631, 561) == -1) {
				string[] array = DataCodec.SplitStringChecked(str, ";", true);
				suites = new UntypedList();
				for (int i = 0; i < array.Length; i++) {
					CipherSuite2 suite = FindByName(array[i]);
					if (suite != null) {
						SessionHandler.CollectState(suites, suite, 629, 528);
					}
				}
			}
			int[] array2 = new int[suites.CountItems()];
			for (int i = 0; i < array2.Length; i++) {
				array2[i] = ((CipherSuite2)suites.PeekAt(i)).id;
			}
			return array2;
		}

		/// <summary>
		/// Returns a fresh initialized copy of the registered suite, or null when the id is
		/// unknown, so callers never share cipher state through the template.
		/// </summary>
		public static CipherSuite2 FromId(int ordinal) {
			CipherSuite2 suite = NetworkHelpers.GetValue(suitesById, ordinal) as CipherSuite2;
			return suite?.Clone();
		}

		/// <summary>
		/// Walks the ordinals in the given order and returns the first suite that passes the
		/// filters, so the caller's order decides preference. The returned object is the registered
		/// instance itself, not a clone.
		/// </summary>
		public static CipherSuite2 SelectSuites(int[] ordinals, Certificate publicKey, string text, bool excludeAnonymous) {
			bool matchAll = SocketSupport.IndexOfChar(text, '*', 16, 86) >= 0;
			UntypedList candidates = new UntypedList();
			for (int i = 0; i < ordinals.Length; i++) {
				CipherSuite2 suite = NetworkHelpers.GetValue(suitesById, ordinals[i]) as CipherSuite2;
				if (suite == null) {
					continue;
				}
				if (!matchAll && !suite.MatchesName(text)) {
					continue;
				}
				// A '*' setting skips any suite whose key is 8 bytes or shorter, which removes DES
				// and the export suites.
				if (matchAll && suite.keyLength <= 8) {
					continue;
				}
				// Anonymous suites are accepted without a certificate only when excludeAnonymous
				// is false; when it is true, they fall through to the certificate checks below.
				if (suite.IsAnonymous() && !excludeAnonymous) {
					SessionHandler.CollectState(candidates, suite, 425, 460);
				} else if (publicKey != null) {
					// Key usage 1 admits suites that pass IsRsa, and key usage 2 admits suites
					// that pass IsDhEphemeral. With no certificate, only anonymous suites can be
					// chosen.
					if (publicKey.GetKeyUsage() == 1 && suite.IsRsa()) {
						SessionHandler.CollectState(candidates, suite, 271, 362);
					} else if (publicKey.GetKeyUsage() == 2 && suite.IsDhEphemeral()) {
						SessionHandler.CollectState(candidates, suite, 283, 382);
					}
				}
			}
			if (candidates.CountItems() > 0) {
				return (CipherSuite2)candidates.PeekAt(0);
			}
			return null;
		}

		public override string ToString() {
			return name;
		}

		/// <summary>
		/// The bit size is rebuilt as keyLength * 8 because the constructor divides by 8 again; for
		/// example, 5 bytes → 40 → 5.
		/// </summary>
		public CipherSuite2 Clone() {
			CipherSuite2 obj = new CipherSuite2(name, id, keyExchange, macAlgorithm, context.keyText, keyLength * 8, false);
			obj.InitializeCipher();
			return obj;
		}

		/// <summary>
		/// Returns null for any macAlgorithm other than 1 or 2, including 3, which GetHashName maps
		/// to SHA256.
		/// </summary>
		private TlsHmac CreateMac() {
			switch (macAlgorithm) {
			case 1:
				return new HmacMd5Context();
			case 2:
				return new HmacContext();
			default:
				return null;
			}
		}

		/// <summary>
		/// Scans allSuites in registration order and returns the first name that matches, or null
		/// when none does.
		/// </summary>
		private static CipherSuite2 FindByName(string suiteName) {
			for (int i = 0; i < allSuites.CountItems(); i++) {
				CipherSuite2 suite = allSuites.PeekAt(i) as CipherSuite2;
				if (TextHelper2.Matches(suiteName, suite.name, 315, 268)) {
					return suite;
				}
			}
			return null;
		}
	}
}
