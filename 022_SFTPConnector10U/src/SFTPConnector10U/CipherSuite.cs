/*
 * Describes a fixed set of TLS cipher suites and chooses among them. Each static instance records
 * a suite name, wire id, key-exchange kind, hash kind, cipher algorithm and key size. The
 * constructor enters each instance into two static tables: suitesById for lookup by id, and
 * registeredSuites for lookup by name and for listing. FilterSuites turns a semicolon-separated
 * name list into the ids to offer, and SelectSuites picks the first offered id that passes the
 * export, name-filter and certificate checks. Shared instances hold no cipher; FindBySuiteId
 * returns a Clone, which calls Initialize to build the cipher and HMAC, after which SetCipherState
 * and SetMacKey load key material for EncryptBlock, DecryptBlock and ComputeHash.
 */
using System.Collections;
using System.Security.Cryptography;

namespace SFTPConnector10U
{
    internal sealed class CipherSuite
    {
        /// <summary>
        /// Suite name such as TLS_RSA_WITH_AES_128_CBC_SHA; MatchesAlgorithm and FindByName compare
        /// filter entries against it, and ToString returns it.
        /// </summary>
        private string name;
        /// <summary>
        /// Key-exchange kind 1–10. GetKeyExchangeName groups the kinds as 1–2 RSA, 3–4 DH, 5–8 DH
        /// Ephemeral and 9–10 DH Anonymous, while IsExportGrade, IsAnonymous, RequiresRsaKey and
        /// RequiresDssKey test individual values.
        /// </summary>
        private int exchangeKind;
        /// <summary>
        /// Hash kind: 1 MD5, 2 SHA1, 3 SHA256, per GetHashName and CreateMac; kind 1 also selects
        /// the 48-byte pads.
        /// </summary>
        private int hashKind;
        /// <summary>
        /// Stored, returned by GetProtocolVersion and passed on by Clone; no selection logic in
        /// this class reads it.
        /// </summary>
        private int protocolVersion;
        /// <summary>
        /// Last key passed to SetMacKey, kept so GetMacKey can return it; null until then.
        /// </summary>
        private byte[] macKey;
        /// <summary>
        /// Null on the static instances; only Initialize sets it.
        /// </summary>
        private SymmetricAlgorithm cipher;
        /// <summary>
        /// Built on the first GetEncryptor call and reused afterwards; SetCipherState does not
        /// clear it.
        /// </summary>
        private ICryptoTransform encryptor;
        /// <summary>
        /// Overload that always registers the suite; every built-in constant below uses it.
        /// </summary>
        public CipherSuite(string suiteName, int suiteId, int kind, int hash, string algorithm, int keySizeBits, int effectiveLength, int version) : this(suiteName, suiteId, kind, hash, algorithm, keySizeBits, effectiveLength, version, true)
        {
        }
        /// <summary>
        /// The constructor stores suiteId in S, effectiveLength in T, algorithm in y and
        /// keySizeBits/8 in V; Initialize stores the MAC in X, and GetDecryptor caches its
        /// transform in n.
        /// </summary>
        private ParseDate.f state = new ParseDate.f();
        /// <summary>
        /// Every registered suite, keyed by wire id, including ids with bits set in 0xFF0000 that
        /// stay out of registeredSuites. It is declared before the suite constants because static
        /// initializers run in textual order and the constants' constructors write into it.
        /// </summary>
        private static Hashtable suitesById = new Hashtable();
        /// <summary>
        /// Registered suites whose id has none of those high bits set, kept in declaration order;
        /// FilterSuites returns this order for "*".
        /// </summary>
        private static ObjectList registeredSuites = new ObjectList();
        /// <summary>
        /// 48-byte array returned by GetInnerPad for hash kind 1; InnerPadShort is the 40-byte
        /// variant for every other kind, and the outer pads below follow the same split.
        /// </summary>
        public static byte[] InnerPad = new byte[]{54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54};
        public static byte[] InnerPadShort = new byte[]{54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54};
        public static byte[] OuterPad = new byte[]{92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92};
        public static byte[] OuterPadShort = new byte[]{92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92};
        /// <summary>
        /// Arguments are name, wire id, exchange kind, hash kind, cipher algorithm, key size in
        /// bits, effective length and protocol version; each constant registers itself through the
        /// constructor.
        /// </summary>
        internal static CipherSuite DheRsaAes256CbcSha256 = new CipherSuite("TLS_DHE_RSA_WITH_AES_256_CBC_SHA256", 107, 7, 3, "AES", 256, 1, 12);
        internal static CipherSuite DheDssAes256CbcSha256 = new CipherSuite("TLS_DHE_DSS_WITH_AES_256_CBC_SHA256", 106, 5, 3, "AES", 256, 1, 12);
        internal static CipherSuite DheRsaAes256CbcSha = new CipherSuite("TLS_DHE_RSA_WITH_AES_256_CBC_SHA", 57, 7, 2, "AES", 256, 1, 12);
        internal static CipherSuite DheDssAes256CbcSha = new CipherSuite("TLS_DHE_DSS_WITH_AES_256_CBC_SHA", 56, 5, 2, "AES", 256, 1, 12);
        internal static CipherSuite DheRsaAes128CbcSha256 = new CipherSuite("TLS_DHE_RSA_WITH_AES_128_CBC_SHA256", 103, 7, 3, "AES", 128, 1, 12);
        internal static CipherSuite DheDssAes128CbcSha256 = new CipherSuite("TLS_DHE_DSS_WITH_AES_128_CBC_SHA256", 64, 5, 3, "AES", 128, 1, 12);
        internal static CipherSuite DheRsaAes128CbcSha = new CipherSuite("TLS_DHE_RSA_WITH_AES_128_CBC_SHA", 51, 7, 2, "AES", 128, 1, 12);
        internal static CipherSuite DheDssAes128CbcSha = new CipherSuite("TLS_DHE_DSS_WITH_AES_128_CBC_SHA", 50, 5, 2, "AES", 128, 1, 12);
        internal static CipherSuite DheRsa3DesEdeCbcSha = new CipherSuite("TLS_DHE_RSA_WITH_3DES_EDE_CBC_SHA", 22, 7, 2, "3DES", 192, 1, 12);
        internal static CipherSuite DheDss3DesEdeCbcSha = new CipherSuite("TLS_DHE_DSS_WITH_3DES_EDE_CBC_SHA", 19, 5, 2, "3DES", 192, 1, 12);
        internal static CipherSuite DheRsaDesCbcSha = new CipherSuite("TLS_DHE_RSA_WITH_DES_CBC_SHA", 21, 7, 2, "DES", 64, 1, 12);
        internal static CipherSuite DheDssDesCbcSha = new CipherSuite("TLS_DHE_DSS_WITH_DES_CBC_SHA", 18, 5, 2, "DES", 64, 1, 12);
        internal static CipherSuite DheDssExportDes40CbcSha = new CipherSuite("TLS_DHE_DSS_EXPORT_WITH_DES40_CBC_SHA", 17, 6, 2, "DES", 40, 1, 12);
        internal static CipherSuite DheRsaExportDes40CbcSha = new CipherSuite("TLS_DHE_RSA_EXPORT_WITH_DES40_CBC_SHA", 20, 8, 2, "DES", 40, 1, 12);
        internal static CipherSuite RsaAes256CbcSha256 = new CipherSuite("TLS_RSA_WITH_AES_256_CBC_SHA256", 61, 1, 3, "AES", 256, 1, 12);
        internal static CipherSuite DhAnonAes256CbcSha256 = new CipherSuite("TLS_DH_ANON_WITH_AES_256_CBC_SHA256", 109, 9, 3, "AES", 256, 1, 12);
        internal static CipherSuite RsaAes256CbcSha = new CipherSuite("TLS_RSA_WITH_AES_256_CBC_SHA", 53, 1, 2, "AES", 256, 1, 12);
        internal static CipherSuite DhAnonAes256CbcSha = new CipherSuite("TLS_DH_ANON_WITH_AES_256_CBC_SHA", 58, 9, 2, "AES", 256, 1, 12);
        internal static CipherSuite RsaAes128CbcSha256 = new CipherSuite("TLS_RSA_WITH_AES_128_CBC_SHA256", 60, 1, 3, "AES", 128, 1, 12);
        internal static CipherSuite DhAnonAes128CbcSha256 = new CipherSuite("TLS_DH_ANON_WITH_AES_128_CBC_SHA256", 108, 9, 3, "AES", 128, 1, 12);
        internal static CipherSuite RsaAes128CbcSha = new CipherSuite("TLS_RSA_WITH_AES_128_CBC_SHA", 47, 1, 2, "AES", 128, 1, 12);
        internal static CipherSuite DhAnonAes128CbcSha = new CipherSuite("TLS_DH_ANON_WITH_AES_128_CBC_SHA", 52, 9, 2, "AES", 128, 1, 12);
        internal static CipherSuite Rsa3DesEdeCbcSha = new CipherSuite("TLS_RSA_WITH_3DES_EDE_CBC_SHA", 10, 1, 2, "3DES", 192, 1, 12);
        internal static CipherSuite DhAnon3DesEdeCbcSha = new CipherSuite("TLS_DH_ANON_WITH_3DES_EDE_CBC_SHA", 27, 9, 2, "3DES", 192, 1, 12);
        internal static CipherSuite RsaDesCbcSha = new CipherSuite("TLS_RSA_WITH_DES_CBC_SHA", 9, 1, 2, "DES", 64, 1, 12);
        internal static CipherSuite DhAnonDesCbcSha = new CipherSuite("TLS_DH_ANON_WITH_DES_CBC_SHA", 26, 9, 2, "DES", 64, 1, 12);
        internal static CipherSuite RsaExportDes40CbcSha = new CipherSuite("TLS_RSA_EXPORT_WITH_DES40_CBC_SHA", 8, 2, 2, "DES", 40, 1, 12);
        internal static CipherSuite DhAnonExportDes40CbcSha = new CipherSuite("TLS_DH_anon_EXPORT_WITH_DES40_CBC_SHA", 25, 10, 2, "DES", 40, 1, 12);
        internal static CipherSuite RsaRc4128Md5 = new CipherSuite("TLS_RSA_WITH_RC4_128_MD5", 4, 1, 1, "RC4", 128, 1, 12);
        internal static CipherSuite RsaRc4128Sha = new CipherSuite("TLS_RSA_WITH_RC4_128_SHA", 5, 1, 2, "RC4", 128, 1, 12);
        internal static CipherSuite DhAnonRc4128Md5 = new CipherSuite("TLS_DH_anon_WITH_RC4_128_MD5", 24, 9, 1, "RC4", 128, 1, 12);

        /// <summary>
        /// With register false both tables are left untouched, so Clone's copies never overwrite
        /// the shared entry in suitesById.
        /// </summary>
        public CipherSuite(string suiteName, int suiteId, int kind, int hash, string algorithm, int keySizeBits, int effectiveLength, int version, bool register)
        {
            name = suiteName;
            bool skip;
            state.S = suiteId;
            exchangeKind = kind;
            hashKind = hash;
            state.T = effectiveLength;
            protocolVersion = version;
            state.y = algorithm;
            // Converts bits to bytes by integer division: 256 gives 32, 192 gives 24 and 40 gives
            // 5. Clone multiplies back by 8, which is exact for every built-in size.
            state.V = keySizeBits / 8;
            skip = !register;
            if (!skip)
            {
                MimeTypeTable.j(suitesById, suiteId, this);
                // Example: id 107 & 0xFF0000 is 0, so that suite is also listed; an id such as
                // 0x010080 would be reachable by id only.
                skip = (suiteId & 16711680) != 0;
                if (!skip)
                {
                    CipherDecryptor.AppendItem<ArrayList, object>(registeredSuites, this, 'ɘ', 'ɦ');
                }
            }
        }

        /// <summary>
        /// Must run before any cipher, MAC or transform method, because the constructor leaves
        /// cipher and the MAC unset. Clone calls it, so suites from FindBySuiteId are ready, but
        /// the static instances are not. An unknown algorithm name throws CryptographicException,
        /// and a hash kind outside 1–3 leaves the MAC null.
        /// </summary>
        public void Initialize()
        {
            // Create the cipher algorithm itself.
            cipher = CryptoHelper.r(this.state.y);
            var missing = cipher == null;
            if (missing)
            {
                throw new CryptographicException(StringJoiner2.K<string, string, string>("Cipher Algorithm '", this.state.y, "' not supported", 368, 356));
            }

            // Set the cipher mode.
            CryptoHelper.H(cipher, CipherMode.CBC);
            CryptoHelper.a(cipher, PaddingMode.None);

            // Create the hash algorithm.
            object mac = CreateMac();
            this.state.X = (HmacBase)mac;
        }
        public string GetAlgorithmName()
        {
            object algorithm = this.state.y;
            return algorithm as string;
        }
        public int GetHashLength()
        {
            var length = CryptoHelper.L(this.state.X) / 8;
            return length;
        }
        public int GetKeySizeBits()
        {
            // The value comes from MdnMessage.GetCipherBlockSize on cipher; GetKeyBytes divides it
            // by 8.
            var size = MdnMessage.GetCipherBlockSize<SymmetricAlgorithm>(cipher, 965, 988);
            // Returns the cipher's key size.
            return size;
        }
        public int GetKeyLength()
        {
            var length = this.state.V;
            return length;
        }

        /// <summary>
        /// For export suites the length is fixed at 8 bytes for DES and 16 otherwise, whatever the
        /// nominal size. Example: DheRsaExportDes40CbcSha (kind 8, "DES", V = 5) gives 8, while
        /// RsaAes128CbcSha (kind 1) falls through to GetKeyLength and gives 16.
        /// </summary>
        public int GetDesAwareKeyLength()
        {
            int length;
            bool notExport = !IsExportGrade();
            if (!notExport)
            {
                length = CodeLengthEncoder.AreStringsEqual<string, string>(this.state.y, "DES", 'Ǘ', 483) ? 8 : 16;
            }
            else
            {
                length = GetKeyLength();
            }
            return length;
        }
        public int GetKeyBytes()
        {
            var length = GetKeySizeBits() / 8;
            // Returns the size in bytes of the cipher key.
            return length;
        }
        public int GetExchangeKind()
        {
            var kind = exchangeKind;
            return kind;
        }
        public string GetKeyExchangeName()
        {
            object exchangeName;
            switch (GetExchangeKind())
            {
                case 1:
                case 2:
                    exchangeName = "RSA";
                    break;
                case 3:
                case 4:
                    exchangeName = "DH";
                    break;
                case 5:
                case 6:
                case 7:
                case 8:
                    exchangeName = "DH Ephemeral";
                    break;
                case 9:
                case 10:
                    exchangeName = "DH Anonymous";
                    break;
                default:
                    // Kinds outside 1–10 have no name and give null.
                    exchangeName = null;
                    break;
            }
            return exchangeName as string;
        }
        /// <summary>
        /// Passes second to CryptoHelper.T first and then first to CryptoHelper.W. It does not
        /// reset the cached encryptor or decryptor, so call it before either is first built.
        /// </summary>
        public void SetCipherState(byte[] first, byte[] second)
        {
            CryptoHelper.T(cipher, second);
            CryptoHelper.W(cipher, first);
        }
        /// <summary>
        /// Keys the MAC built by Initialize, so Initialize must have run first; the key is also
        /// kept for GetMacKey.
        /// </summary>
        public void SetMacKey(byte[] key)
        {
            // Set the HMAC key.
            CryptoHelper.v((KeyedHashAlgorithm)this.state.X, key);
            macKey = key;
        }
        public byte[] GetMacKey()
        {
            return macKey;
        }
        /// <summary>
        /// True only when Initialize produced a LegacySymmetricCipher; false before Initialize,
        /// while cipher is null.
        /// </summary>
        public bool IsAuthenticated()
        {
            var legacy = (object)cipher is LegacySymmetricCipher;
            return legacy;
        }
        public ICryptoTransform GetEncryptor()
        {
            bool created = !(this.encryptor == null);
            if (!created)
            {
                this.encryptor = WrappedStream.CreateCryptoTransform<SymmetricAlgorithm>(cipher, 140, 205);
            }
            return this.encryptor;
        }
        /// <summary>
        /// Same lazy caching as GetEncryptor, but the transform is held in state n instead of a
        /// field of this class.
        /// </summary>
        public ICryptoTransform GetDecryptor()
        {
            bool created = !(this.state.n == null);
            if (!created)
            {
                object transform = CipherFactory.t<SymmetricAlgorithm>(cipher, 'ʏ', 715);
                this.state.n = transform as ICryptoTransform;
            }
            return this.state.n as ICryptoTransform;
        }
        /// <summary>
        /// Hash kind 1 gets the 48-byte arrays and every other kind the 40-byte ones. The arrays
        /// are shared statics used by all instances, so callers must not write into them.
        /// </summary>
        public byte[] GetInnerPad()
        {
            byte[] pad;
            bool notMd5 = !(hashKind == 1);
            if (!notMd5)
            {
                pad = InnerPad;
            }
            else
            {
                pad = InnerPadShort;
            }
            return pad;
        }
        public byte[] GetOuterPad()
        {
            byte[] pad;
            bool notMd5 = !(hashKind == 1);
            if (!notMd5)
            {
                pad = OuterPad;
            }
            else
            {
                pad = OuterPadShort;
            }
            return pad;
        }
        public string GetHashName()
        {
            string hashName;
            switch (hashKind)
            {
                case 1:
                    hashName = "MD5";
                    break;
                case 2:
                    hashName = "SHA1";
                    break;
                case 3:
                    hashName = "SHA256";
                    break;
                default:
                    hashName = null;
                    break;
            }
            return hashName;
        }
        /// <summary>
        /// Hashes data with the MAC built by Initialize and keyed by SetMacKey.
        /// </summary>
        public byte[] ComputeHash(byte[] data)
        {
            byte[] hash = HostConfig.ComputeHash<HashAlgorithm>(this.state.X, data, 869, 824) as byte[];
            return hash;
        }
        /// <summary>
        /// Transforms in place: data is overwritten and the same array is returned. The one cached
        /// encryptor serves every call on this instance.
        /// </summary>
        public byte[] EncryptBlock(byte[] data)
        {
            ICryptoTransform transform = this.GetEncryptor();
            transform.TransformBlock(data, 0, data.Length, data, 0);
            return data;
        }
        public byte[] DecryptBlock(byte[] data)
        {
            ICryptoTransform transform = GetDecryptor();
            transform.TransformBlock(data, 0, data.Length, data, 0);
            return data;
        }
        public int GetWireId()
        {
            var id = this.state.S;
            return id;
        }
        public bool IsAnonymous()
        {
            var result = exchangeKind == 9 || exchangeKind == 10;
            return result;
        }
        /// <summary>
        /// Kind 4, named "DH", counts as RSA-keyed, while kind 3, also "DH", counts as DSS-keyed
        /// below. The anonymous kinds 9 and 10 need neither key, so they never pass the certificate
        /// branch of SelectSuites.
        /// </summary>
        public bool RequiresRsaKey()
        {
            var result = exchangeKind == 1 || exchangeKind == 2 || exchangeKind == 4 || exchangeKind == 7 || exchangeKind == 8;
            return result;
        }
        public bool RequiresDssKey()
        {
            var result = exchangeKind == 3 || exchangeKind == 5 || exchangeKind == 6;
            return result;
        }
        /// <summary>
        /// Export kinds are 2, 6, 8 and 10, which are exactly the EXPORT suites among the
        /// constants.
        /// </summary>
        public bool IsExportGrade()
        {
            var result = exchangeKind == 2 || exchangeKind == 8 || exchangeKind == 6 || exchangeKind == 10;
            return result;
        }
        /// <summary>
        /// True when any ';'-separated entry of filter matches name, using the same comparison as
        /// FindByName.
        /// </summary>
        public bool MatchesAlgorithm(string filter)
        {
            string[] parts = (string[])PemCodec.SplitTextTrimmed(filter, ";", true);
            for (int i = 0; i < parts.Length; i++)
            {
                if (CodeLengthEncoder.AreStringsEqual<string, string>(parts[i], name, 'ŕ', 353))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Versions below 771 reject hash kind 3 suites and accept all others; 771 and above accept
        /// every suite. Example: version 770 gives false for DheRsaAes256CbcSha256 and true for
        /// DheRsaAes256CbcSha.
        /// </summary>
        public bool IsCompatibleVersion(int version)
        {
            bool compatible;
            bool modern = version >= 771;
            if (!modern)
            {
                compatible = !(hashKind == 3);
            }
            else
            {
                compatible = true;
            }
            return compatible;
        }
        /// <summary>
        /// Only version 771 exactly gets the stored effective length (1 for every built-in suite);
        /// any other version, higher or lower, gives 0.
        /// </summary>
        public int GetEffectiveLength(int version)
        {
            int length;
            bool notTls12 = !(version == 771);
            if (!notTls12)
            {
                length = this.state.T;
            }
            else
            {
                length = 0;
            }
            return length;
        }
        public int GetProtocolVersion()
        {
            var version = protocolVersion;
            return version;
        }
        /// <summary>
        /// Returns wire ids in registration order when names contains "*", otherwise in the order
        /// the names are listed. Names not found among the registered suites, or failing
        /// IsCompatibleVersion, are dropped, and a name listed twice appears twice. Example:
        /// "TLS_RSA_WITH_RC4_128_SHA;TLS_RSA_EXPORT_WITH_DES40_CBC_SHA" with version 771 and
        /// allowExport false keeps ids 5 and 8 at first, then the export pass drops 8, giving {5}.
        /// </summary>
        public static int[] FilterSuites(string names, int version, bool allowExport)
        {
            ObjectList selected = registeredSuites;
            // A "*" anywhere in names, not only as a whole entry, selects every registered suite.
            bool matchAll = !(TextSearchHelper.FindTextIndex<string, string>(names, "*", 245, 159) == -1);
            if (!matchAll)
            {
                string[] parts = (string[])PemCodec.SplitTextTrimmed(names, ";", true);
                selected = new ObjectList();
                for (int i = 0; i < parts.Length; i++)
                {
                    CipherSuite suite = FindByName(parts[i]);
                    if (suite != null && suite.IsCompatibleVersion(version))
                    {
                        CipherDecryptor.AppendItem<ArrayList, object>(selected, suite, '\u031F', '\u0321');
                    }
                }
            }
            else
            {
                selected = new ObjectList();
                for (int i = 0; i < registeredSuites.GetCount(); i++)
                {
                    CipherSuite suite = (CipherSuite)registeredSuites.GetElementAt(i);
                    if (suite.IsCompatibleVersion(version))
                    {
                        CipherDecryptor.AppendItem<ArrayList, object>(selected, suite, '\u031F', '\u0321');
                    }
                }
            }
            // Filtering builds a new list rather than editing in place; both earlier branches
            // already produced fresh lists, so registeredSuites itself is never changed.
            if (!allowExport)
            {
                ObjectList all = selected;
                selected = new ObjectList();
                for (int i = 0; i < all.GetCount(); i++)
                {
                    CipherSuite suite = (CipherSuite)all.GetElementAt(i);
                    if (!suite.IsExportGrade())
                    {
                        CipherDecryptor.AppendItem<ArrayList, object>(selected, suite, 'ɚ', 'ɤ');
                    }
                }
            }
            int[] ids = new int[selected.GetCount()];
            for (int i = 0; i < ids.Length; i++)
            {
                ids[i] = ((CipherSuite)selected.GetElementAt(i)).state.S;
            }
            return ids;
        }

        /// <summary>
        /// Returns a fresh initialized copy rather than the shared instance, so each caller gets
        /// its own cipher, MAC and transform state; unknown ids give null. Suites with high id bits
        /// are found here even though FilterSuites never lists them.
        /// </summary>
        public static CipherSuite FindBySuiteId(int suiteId)
        {
            CipherSuite suite = (CipherSuite)MimeTypeTable.D(suitesById, suiteId);
            CipherSuite copy;
            bool missing = suite == null;
            if (!missing)
            {
                copy = suite.Clone();
            }
            else
            {
                copy = null;
            }
            return copy;
        }

        /// <summary>
        /// Picks the first entry of suiteIds, in the caller's order, that is known by id, passes
        /// the export rule, matches algorithmFilter unless it contains "*", and fits the
        /// certificate rule; returns null if none does. Unlike FindBySuiteId, it returns the
        /// shared, uninitialized instance. Example: ids {24, 5}, filter "*", no certificate,
        /// requireCertificate false returns DhAnonRc4128Md5; with requireCertificate true both ids
        /// fail and the result is null.
        /// </summary>
        public static CipherSuite SelectSuites(int[] suiteIds, Certificate certificate, string algorithmFilter, bool requireCertificate, bool allowExport)
        {
            bool matchAll = TextSearchHelper.FindTextIndex<string, string>(algorithmFilter, "*", 60, 86) >= 0;
            ObjectList candidates = new ObjectList();
            for (int i = 0; i < suiteIds.Length; i++)
            {
                CipherSuite suite = (CipherSuite)MimeTypeTable.D(suitesById, suiteIds[i]);
                if (suite == null)
                {
                    continue;
                }
                if (!(allowExport || !suite.IsExportGrade()))
                {
                    continue;
                }
                if (!(matchAll || suite.MatchesAlgorithm(algorithmFilter)))
                {
                    continue;
                }
                // Anonymous suites skip the certificate check unless requireCertificate forces it,
                // in which case they need an RSA or DSS match that they can never satisfy.
                bool needsCertificate = !suite.IsAnonymous() || requireCertificate;
                if (!needsCertificate)
                {
                    CipherDecryptor.AppendItem<ArrayList, object>(candidates, suite, 'Å', 'û');
                }
                else if (certificate != null)
                {
                    // Key algorithm code 1 pairs with RSA-keyed kinds and code 2 with DSS-keyed
                    // kinds; any other code, or a null certificate, excludes every non-anonymous
                    // suite.
                    if (certificate.GetKeyAlgorithmCode() == 1 && suite.RequiresRsaKey())
                    {
                        CipherDecryptor.AppendItem<ArrayList, object>(candidates, suite, '\u000C', '2');
                    }
                    else if (certificate.GetKeyAlgorithmCode() == 2 && suite.RequiresDssKey())
                    {
                        CipherDecryptor.AppendItem<ArrayList, object>(candidates, suite, ']', 'c');
                    }
                }
            }
            CipherSuite selected;
            bool found = candidates.GetCount() > 0;
            if (!found)
            {
                selected = null;
            }
            else
            {
                selected = (CipherSuite)candidates.GetElementAt(0);
            }
            return selected;
        }

        public override string ToString()
        {
            return name;
        }
        /// <summary>
        /// Passes register false so the copy stays out of both tables, rebuilds keySizeBits as V
        /// times 8, and initializes the copy before returning it.
        /// </summary>
        public CipherSuite Clone()
        {
            CipherSuite copy = new CipherSuite(name, this.state.S, exchangeKind, hashKind, this.state.y, this.state.V * 8, this.state.T, protocolVersion, false);
            copy.Initialize();
            return copy;
        }
        /// <summary>
        /// Hash kinds other than 1–3 give null.
        /// </summary>
        private HmacBase CreateMac()
        {
            KeyedHashAlgorithm mac;
            switch (hashKind)
            {
                case 1:
                    mac = new HmacMd5();
                    break;
                case 2:
                    mac = new HmacSha1();
                    break;
                case 3:
                    mac = new HmacSha256();
                    break;
                default:
                    mac = null;
                    break;
            }
            return (object)mac as HmacBase;
        }

        /// <summary>
        /// Linear search over registeredSuites that returns the first suite whose name matches, so
        /// suites kept only in suitesById can't be found by name.
        /// </summary>
        private static CipherSuite FindByName(string suiteName)
        {
            for (int i = 0; i < registeredSuites.GetCount(); i++)
            {
                CipherSuite suite = (CipherSuite)registeredSuites.GetElementAt(i);
                if (CodeLengthEncoder.AreStringsEqual<string, string>(suiteName, suite.name, 'ŕ', 353))
                {
                    return suite;
                }
            }
            return null;
        }
    }
}
