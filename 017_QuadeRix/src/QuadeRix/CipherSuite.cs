/*
 * Models cipher suites, each pairing a symmetric algorithm, an HMAC choice and a key-exchange
 * kind, and keeps a static registry of them. Every suite built in the static fields below is
 * stored by id in suitesById and, if its id passes a mask test, appended to suiteList in
 * declaration order. FindById, ResolveSuiteList and SelectSuite filter these registered prototypes
 * by name pattern, protocol version, certificate key kind and export or broken status. A working
 * instance comes from FindById's clone, which is already initialized. Its key, IV and MAC key must
 * then be set before GetEncryptor, GetDecryptor or ComputeHash are used.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>
	/// Registered instances act as prototypes. Per-use cipher, HMAC and transform state lives only
	/// in instances that have gone through Initialize, which CloneSuite does.
	/// </summary>
	internal sealed class CipherSuite
	{
		#region Public fields
	
		/// <summary>
		/// Exchange kinds stored in exchangeKind. RequiresRsa, RequiresDsa, IsAnonymous and
		/// IsBlockCipher each test a fixed subset of them, and kinds 0, 9 and 10 fall in neither
		/// Requires set.
		/// </summary>
		public const int ExchangeNone = 0;
	
		public const int ExchangeRsa = 1;
	
		public const int ExchangeDhe = 2;
	
		public const int ExchangeDheDss = 3;
	
		public const int ExchangeDhAnon = 4;
	
		public const int ExchangeStatic = 5;
	
		public const int ExchangeEphemeral = 6;
	
		public const int ExchangeFixed = 7;
	
		public const int ExchangeExport = 8;
	
		public const int ExchangeAnonymous = 9;
	
		public const int ExchangePsk = 10;
	
		/// <summary>
		/// These values also serve as hash kinds. The static suites pass them as hashKind, and
		/// CreateHmac, GetHashName and the pad getters switch on them.
		/// </summary>
		public const int VersionSsl3 = 0;
	
		public const int VersionTls10 = 1;
	
		public const int VersionTls11 = 2;
	
		public const int VersionTls12 = 3;
	
		public const int VersionTls13 = 4;
	
		public const int VersionDtls = 5;
	
		/// <summary>
		/// The static suites pass FlagDefault as flags and FlagLegacy as macLength, so each of them
		/// has recordFlags 1 and GetMacLength 12.
		/// </summary>
		public const int FlagLegacy = 12;
	
		public const int FlagDefault = 1;
	
		#endregion
		
		#region Private fields
	
		private int cipherId;
		/// <summary>
		/// One of the Exchange constants. GetExchangeName, the Requires checks and IsBlockCipher
		/// read it.
		/// </summary>
		private int exchangeKind;
		/// <summary>
		/// Returned by GetRecordFlags only for version 771.
		/// </summary>
		private int recordFlags;
		private string algorithmName;
		private HmacBase hmac;
		/// <summary>
		/// Holds the array passed to SetMacKey itself, not a copy. It stays null until SetMacKey
		/// runs.
		/// </summary>
		private byte[] macKey;
		private SymmetricAlgorithm cipher;
		/// <summary>
		/// Built lazily by GetDecryptor, while the matching encryptor is cached in state.Transform
		/// instead.
		/// </summary>
		private ICryptoTransform decryptor;
		/// <summary>
		/// Shared holder for several suite values: Text is the suite name, Position the hash kind,
		/// Length the MAC length and Offset keyBits/8. Transform caches the encryptor.
		/// </summary>
		private MelmeTro.help.mft.pg_startoftppartner_rst.TransformState state = new MelmeTro.help.mft.pg_startoftppartner_rst.TransformState();
	
		#endregion
	
		#region Constructors
	
		/// <summary>
		/// Registers the new suite. Only CloneSuite passes register as false, so clones never enter
		/// the registry.
		/// </summary>
		public CipherSuite(string name, int id, int exchange, int hashKind, string algorithm, int keyBits, int flags, int macLength) : this(name, id, exchange, hashKind, algorithm, keyBits, flags, macLength, true)
		{
		}
	
	    public CipherSuite(string name, int id, int exchange, int hashKind, string algorithm, int keyBits, int flags, int macLength, bool register)
		{
		    this.state.Text = name;
		    this.cipherId = id;
		    this.exchangeKind = exchange;
		    this.state.Position = hashKind;
		    this.recordFlags = flags;
		    this.state.Length = macLength;
		    this.algorithmName = algorithm;
		    // Stored as a byte count. For example, 256 becomes 32, and 40 becomes 5.
		    this.state.Offset = keyBits / 8;
		    if (register)
			{
			    // A later suite with the same id replaces the earlier one in suitesById.
			    NetworkHelper.SetDictionaryValue(CipherSuite.suitesById, id, this);
			    // Only ids with no bits set under this mask join suiteList. Every id defined below
			    // is under 256, so each of them passes.
			    if ((id & 16711680) == 0)
				{
				    SessionHandler.CollectState<ArrayList, object>(CipherSuite.suiteList, this, 166, 195);
				}
			}
		}
	    #endregion
	
	    #region Public Methods
	
	    /// <summary>
	    /// Must run before SetKeyAndIv, SetMacKey, the transform getters or the size getters, since
	    /// they all read cipher or hmac.
	    /// </summary>
	    public void Initialize()
		{
		    this.cipher = CryptoHelper.CreateSymmetricAlgorithm(this.algorithmName);
		    if (this.cipher == null)
			{
			    // An algorithm name the helper cannot resolve ends here, so CloneSuite and
			    // FindById propagate this exception.
			    throw new CryptographicException(TransferPump.ReplaceText<string, string, string>("Cipher Algorithm '", this.algorithmName, "' not supported", 'ʴ', 'ʿ'));
			}
		    CryptoHelper.SetMode(this.cipher, CipherMode.CBC);
		    CryptoHelper.SetPadding(this.cipher, PaddingMode.None);
		    // Chosen by hash kind. Any hash kind outside 1 to 3 leaves hmac null.
		    this.hmac = this.CreateHmac();
		}
	
	    public string GetName()
		{
		    return this.algorithmName;
		}
	
	    public int GetHashSize()
		{
		    // Divides the helper's value by 8. For example, 160 gives 20.
		    return CryptoHelper.GetHashSize(this.hmac)/8;
		}
	
	    public int GetCipherKeySize()
		{
		    return RsbPanel.GetBlockSize<SymmetricAlgorithm>(this.cipher, 682, '˅');
		}
	
	    public int GetIvLength()
		{
		    // Returns keyBits/8 from the constructor. For example, a 128-bit suite gives 16.
		    return this.state.Offset;
		}
	
	    public int GetEffectiveKeySize()
		{
		    // For suites where IsBlockCipher holds, the result is 8 when TextHelper2.Matches
		    // accepts the name against "DES", else 16. Otherwise it is keyBits/8. For example,
		    // RsaAes256Sha has kind 1, so it gives 32, and DheRsaExportDesSha has kind 8 with
		    // "DES", so it gives 8.
		    return this.IsBlockCipher() ? (TextHelper2.Matches<string, string>(this.algorithmName, "DES", 619, 604) ? 8 : 16) : this.GetIvLength();
		}
	
	    public int GetBlockByteSize()
		{
		    return this.GetCipherKeySize()/8;
		}
	
	    public int GetExchangeKind()
		{
		    return this.exchangeKind;
		}

	    public string GetExchangeName()
	    {
		    // Kinds 1 and 2 give "RSA", 3 and 4 give "DH", 5 to 8 give "DH Ephemeral", and 9 and
		    // 10 give "DH Anonymous". ExchangeNone and any other value give null.
		    switch (this.GetExchangeKind())
		    {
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
	    /// The IV comes first in the parameters but is applied after the key. Call this before the
	    /// first GetEncryptor or GetDecryptor, because those cache their transforms and are not
	    /// rebuilt here.
	    /// </summary>
	    public void SetKeyAndIv(byte[] iv, byte[] key)
		{
		    CryptoHelper.SetKey(this.cipher, key);
		    CryptoHelper.SetIV(this.cipher, iv);
		}
	
	    public void SetMacKey(byte[] key)
		{
		    CryptoHelper.SetHashKey(this.hmac, key);
		    this.macKey = key;
		}
	
	    public byte[] GetMacKey()
		{
			// Returns a fresh copy, so callers cannot change the stored key through it. This
			// throws NullReferenceException if SetMacKey has never run.
			var bytes = new byte[this.macKey.Length];
			Array.Copy(this.macKey, bytes, this.macKey.Length);
			return bytes;
		}
	
	    public bool IsWrapperCipher()
		{
		    // False before Initialize, since a null cipher is not a LongKeyCipher.
		    return this.cipher is LongKeyCipher;
		}
	
	    public ICryptoTransform GetEncryptor()
		{
		    // Created once per instance and then reused. A later change of key or IV does not
		    // reset this cache.
		    if (this.state.Transform == null)
			{
			    this.state.Transform = (ICryptoTransform) DirectoryEntry.CreateCryptoTransform<SymmetricAlgorithm>(this.cipher, 234, '¢');
			}
		    return (ICryptoTransform) this.state.Transform;
		}
	
	    public ICryptoTransform GetDecryptor()
		{
		    if (this.decryptor == null)
			{
			    this.decryptor = (ICryptoTransform) DirectoryEntry.CreateCryptoTransform<SymmetricAlgorithm>(this.cipher, 115, '4');
			}
		    return this.decryptor as ICryptoTransform;
		}
	
	    public byte[] GetClientPad()
		{
			// Hash kind 1, which CreateHmac maps to HmacMd5, takes the Long pad and every other
			// kind takes the Short pad. GetServerPad makes the same choice between its two arrays.
			return this.state.Position == VersionTls10 ? CipherSuite.InnerPadLong : CipherSuite.InnerPadShort;
		}
	
	    public byte[] GetServerPad()
		{
		    return this.state.Position == VersionTls10 ? CipherSuite.OuterPadLong : CipherSuite.OuterPadShort;
		}
	
	    public string GetHashName()
	    {
		    switch (this.state.Position)
		    {
		    case VersionTls10:
			    return "MD5";
		    case VersionTls11:
			    return "SHA1";
		    case VersionTls12:
			    return "SHA256";
		    default:
			    return null;
		    }
	    }
	
	    public byte[] ComputeHash(byte[] data)
		{
		    // The result is cast to byte[], so any other result type throws InvalidCastException.
		    object hash = HashComputer.C<HashAlgorithm>(this.hmac, data, 449, 404);
		    return (byte[]) hash;
		}
	
	    public byte[] EncryptBlock(byte[] data)
		{
		    ICryptoTransform encryptor = this.GetEncryptor();
		    // Works in place: output overwrites the caller's array from offset 0, and the same
		    // array is returned. DecryptBlock follows the same pattern with the cached decryptor.
		    encryptor.TransformBlock(data, 0, data.Length, data, 0);
		    return data;
		}
	
	    public byte[] DecryptBlock(byte[] data)
		{
		    ICryptoTransform transform = this.GetDecryptor();
		    transform.TransformBlock(data, 0, data.Length, data, 0);
		    return data;
		}
	
	    public int GetCipherId()
		{
		    return this.cipherId;
		}
	
	    public bool IsAnonymous()
		{
		    // Kinds 9 and 10. DhAnonExportDesSha passes the literal 10, so it counts here too.
		    return this.exchangeKind == ExchangeAnonymous || this.exchangeKind == ExchangePsk;
		}
	
	    public bool IsBroken()
		{
		    // Uses exact, case-sensitive string equality, so "3DES" does not match "DES". For
		    // example, RsaRc4Sha is true through RC4, Rsa3DesSha is false, and any hash kind 1
		    // suite is true through MD5.
		    return this.GetHashName() == "MD5" || this.algorithmName == "RC4" || this.algorithmName == "DES";
		}
	
	    public bool RequiresRsa()
		{
		    return this.exchangeKind == ExchangeRsa || this.exchangeKind == ExchangeDhe || this.exchangeKind == ExchangeDhAnon || this.exchangeKind == ExchangeFixed || this.exchangeKind == ExchangeExport;
		}
	
	    public bool RequiresDsa()
		{
		    return this.exchangeKind == ExchangeDheDss || this.exchangeKind == ExchangeStatic || this.exchangeKind == ExchangeEphemeral;
		}
	
	    public bool IsBlockCipher()
		{
		    // Among the suites defined here, this holds for exactly the four EXPORT ones: kinds 2,
		    // 8 and 6, plus DhAnonExportDesSha with kind 10. ResolveSuiteList and SelectSuite drop
		    // them unless allowExport is set.
		    return this.exchangeKind == ExchangeDhe || this.exchangeKind == ExchangeExport || this.exchangeKind == ExchangeEphemeral || this.exchangeKind == ExchangePsk;
		}
	
	    public bool MatchesName(string names)
		{
		    // True when any ';'-separated part matches the suite name under the same comparison
		    // FindByName uses. If no parts result, the answer is false.
		    string[] parts = (string[]) EncodingHelper.SplitTextSimple(names, ";", true);
		    for (int index = 0; index < parts.Length; index++)
			{
			    if (TextHelper2.Matches<string, string>(parts[index], this.state.Text, 156, 171))
				{
				    return true;
				}
			}
		    return false;
		}
	
	    public bool IsVersionSupported(int version)
		{
		    // Below 771, a suite with hash kind 3 is rejected and the others pass. At 771 or above
		    // every suite passes. For example, version 770 with RsaAes256Sha256 gives false.
		    return version < 771 ? this.state.Position != 3 : true;
		}
	
	    public int GetRecordFlags(int version)
		{
		    // Only an exact 771 returns the stored flags, and any other version, higher ones
		    // included, gives 0.
		    return version == 771 ? this.recordFlags : 0;
		}
	
	    public int GetMacLength()
		{
		    return this.state.Length;
		}
	    #endregion
	    #region Static Methods
	
	    /// <summary>
	    /// Returns ids rather than instances. A list without "*" keeps the caller's order and
	    /// repeats: each part resolves to the first registered suite matching it, and unknown or
	    /// version-unsupported names are skipped. A "*" anywhere in the list instead walks
	    /// suiteList in declaration order and also drops broken suites unless allowExport is set.
	    /// </summary>
	    public static int[] ResolveSuiteList(string names, int version, bool allowExport)
	    {
		    ArrayList suites = CipherSuite.suiteList;
		    if (ConnectionHandlerBase2.FindTextIndex<string, string>(names, "*", 673, 713) == -1)
		    {
			    string[] parts = (string[]) EncodingHelper.SplitTextSimple(names, ";", true);
			    suites = new ElementList();
			    for (int index = 0; index < parts.Length; index++)
			    {
				    CipherSuite suite = CipherSuite.FindByName(parts[index]);
				    if (suite != null && suite.IsVersionSupported(version))
				    {
					    SessionHandler.CollectState<ArrayList, object>(suites, suite, 592, 565);
				    }
			    }
		    }
		    else
		    {
			    suites = new ElementList();
			    for (int index = 0; index < CipherSuite.suiteList.GetCount(); index++)
			    {
				    CipherSuite suite = (CipherSuite) CipherSuite.suiteList.GetItem(index);
				    if (suite.IsVersionSupported(version) && (allowExport || !suite.IsBroken()))
				    {
					    SessionHandler.CollectState<ArrayList, object>(suites, suite, 592, 565);
				    }
			    }
		    }
		    // This second pass removes the export suites from either branch. Broken suites named
		    // explicitly survive. For example, "TLS_RSA_WITH_RC4_128_MD5" at 771 with allowExport
		    // false yields {4}, while "*" would drop it as broken.
		    if (!allowExport)
		    {
			    ElementList source = suites as ElementList;
			    suites = new ElementList();
			    for (int index = 0; index < source.GetCount(); index++)
			    {
				    CipherSuite suite = (CipherSuite) source.GetItem(index);
				    if (!suite.IsBlockCipher())
				    {
					    SessionHandler.CollectState<ArrayList, object>(suites, suite, 629, 528);
				    }
			    }
		    }
		    ElementList result = (ElementList) suites;
		    int[] ids = new int[result.GetCount()];
		    for (int index = 0; index < ids.Length; index++)
		    {
			    ids[index] = ((CipherSuite) result.GetItem(index)).cipherId;
		    }
		    return ids;
	    }

	    public static CipherSuite FindById(int id)
		{
		    CipherSuite suite = (CipherSuite) NetworkHelper.GetDictionaryValue(CipherSuite.suitesById, id);
		    // Returns an initialized clone so each caller gets its own cipher, HMAC and
		    // transforms. An unknown id gives null.
		    return suite == null ? null : suite.CloneSuite();
		}
	
	    /// <summary>
	    /// Returns the first id in the caller's order whose suite passes every filter, or null. The
	    /// result is the registered instance itself, not a clone as FindById gives.
	    /// </summary>
	    public static CipherSuite SelectSuite(int[] ids, CertificateRecord certificate, string names, bool excludeAnonymous, bool allowExport)
		{
		    bool anyName = ConnectionHandlerBase2.FindTextIndex<string, string>(names, "*", 707, 683) >= 0;
		    ArrayList matches = new ElementList();
		    for (int index = 0; index < ids.Length; index++)
			{
			    CipherSuite suite = (CipherSuite) NetworkHelper.GetDictionaryValue(CipherSuite.suitesById, ids[index]);
			    if (suite == null)
				{
				    continue;
				}
			    if (!allowExport && suite.IsBlockCipher())
				{
				    continue;
				}
			    if (!anyName && !suite.MatchesName(names))
				{
				    continue;
				}
			    if (anyName && !allowExport && suite.IsBroken())
				{
				    continue;
				}
			    // Anonymous suites are accepted only when excludeAnonymous is false. When it is
			    // true they fall through, and since kinds 9 and 10 meet neither Requires check,
			    // they are dropped below.
			    if (suite.IsAnonymous() && !excludeAnonymous)
				{
				    SessionHandler.CollectState<ArrayList, object>(matches, suite, 587, 558);
				    continue;
				}
			    // With no certificate, only the anonymous suites accepted above can match.
			    if (certificate == null)
				{
				    continue;
				}
			    // Key kind 1 pairs with the RSA-requiring kinds and key kind 2 with the
			    // DSA-requiring kinds. Any other key kind matches nothing here.
			    if (certificate.GetKeyKind() == 1 && suite.RequiresRsa())
				{
				    SessionHandler.CollectState<ArrayList, object>(matches, suite, 658, 759);
				}
			    else if (certificate.GetKeyKind() == 2 && suite.RequiresDsa())
				{
				    SessionHandler.CollectState<ArrayList, object>(matches, suite, 588, 553);
				}
			}
		    ElementList found = (ElementList) matches;
		    return found.GetCount() <= 0 ? null : (CipherSuite) found.GetItem(0);
		}
	
	    public override string ToString()
		{
		    return this.state.Text;
		}

	    public CipherSuite CloneSuite()
		{
		    // Offset*8 restores keyBits when it is a multiple of 8: 40 gives 5, then 40 again. A
		    // value like 44 would come back as 40. Passing register as false keeps the clone out
		    // of the registry.
		    CipherSuite copy = new CipherSuite(this.state.Text, this.cipherId, this.exchangeKind, this.state.Position, this.algorithmName, this.state.Offset*8, this.recordFlags, this.state.Length, false);
		    // The clone is initialized at once, so an unsupported algorithm name throws here
		    // rather than on first use.
		    copy.Initialize();
		    return copy;
		}
	
	    private HmacBase CreateHmac()
	    {
		    switch (this.state.Position)
		    {
		    case VersionTls10:
			    return new HmacMd5();
		    case VersionTls11:
			    return new HmacSha1();
		    case VersionTls12:
			    return new HmacSha256();
		    default:
			    return null;
		    }
	    }
 
	    /// <summary>
	    /// Linear scan in declaration order. The first suite whose name matches wins.
	    /// </summary>
	    private static CipherSuite FindByName(string name)
		{
		    for (int index = 0; index < CipherSuite.suiteList.GetCount(); index++)
			{
			    CipherSuite suite = (CipherSuite) CipherSuite.suiteList.GetItem(index);
			    if (TextHelper2.Matches<string, string>(name, suite.state.Text, 156, 171))
				{
				    return suite;
				}
			}
		    return null;
		}
	    #endregion
	
	    #region Static Fields
	
	    /// <summary>
	    /// Declared above the suite fields because C# runs static initializers in textual order.
	    /// Each suite constructor writes into these two collections, so they must already exist.
	    /// </summary>
	    private static Hashtable suitesById = new Hashtable();
	
	    private static ElementList suiteList = new ElementList();
	
	    public static byte[] InnerPadLong = new byte[]{54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54};
	
	    public static byte[] InnerPadShort = new byte[]{54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54};
	
	    public static byte[] OuterPadLong = new byte[]{92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92};
	
	    public static byte[] OuterPadShort = new byte[]{92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92};
	
	    /// <summary>
	    /// Each static suite registers itself on type initialization. Their order here sets
	    /// suiteList order, which ResolveSuiteList's "*" path and FindByName follow.
	    /// </summary>
	    internal static CipherSuite DheRsaAes256Sha256 = new CipherSuite("TLS_DHE_RSA_WITH_AES_256_CBC_SHA256", 107, ExchangeFixed, VersionTls12, "AES", 256, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite DheDssAes256Sha256 = new CipherSuite("TLS_DHE_DSS_WITH_AES_256_CBC_SHA256", 106, ExchangeStatic, VersionTls12, "AES", 256, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite DheRsaAes256Sha = new CipherSuite("TLS_DHE_RSA_WITH_AES_256_CBC_SHA", 57, ExchangeFixed, VersionTls11, "AES", 256, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite DheDssAes256Sha = new CipherSuite("TLS_DHE_DSS_WITH_AES_256_CBC_SHA", 56, ExchangeStatic, VersionTls11, "AES", 256, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite DheRsaAes128Sha256 = new CipherSuite("TLS_DHE_RSA_WITH_AES_128_CBC_SHA256", 103, ExchangeFixed, VersionTls12, "AES", 128, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite DheDssAes128Sha256 = new CipherSuite("TLS_DHE_DSS_WITH_AES_128_CBC_SHA256", 64, ExchangeStatic, VersionTls12, "AES", 128, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite DheRsaAes128Sha = new CipherSuite("TLS_DHE_RSA_WITH_AES_128_CBC_SHA", 51, ExchangeFixed, VersionTls11, "AES", 128, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite DheDssAes128Sha = new CipherSuite("TLS_DHE_DSS_WITH_AES_128_CBC_SHA", 50, ExchangeStatic, VersionTls11, "AES", 128, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite DheRsa3DesSha = new CipherSuite("TLS_DHE_RSA_WITH_3DES_EDE_CBC_SHA", 22, ExchangeFixed, VersionTls11, "3DES", 192, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite DheDss3DesSha = new CipherSuite("TLS_DHE_DSS_WITH_3DES_EDE_CBC_SHA", 19, ExchangeStatic, VersionTls11, "3DES", 192, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite DheRsaDesSha = new CipherSuite("TLS_DHE_RSA_WITH_DES_CBC_SHA", 21, ExchangeFixed, VersionTls11, "DES", 64, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite DheDssDesSha = new CipherSuite("TLS_DHE_DSS_WITH_DES_CBC_SHA", 18, ExchangeStatic, VersionTls11, "DES", 64, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite DheDssExportDesSha = new CipherSuite("TLS_DHE_DSS_EXPORT_WITH_DES40_CBC_SHA", 17, ExchangeEphemeral, VersionTls11, "DES", 40, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite DheRsaExportDesSha = new CipherSuite("TLS_DHE_RSA_EXPORT_WITH_DES40_CBC_SHA", 20, ExchangeExport, VersionTls11, "DES", 40, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite RsaAes256Sha256 = new CipherSuite("TLS_RSA_WITH_AES_256_CBC_SHA256", 61, ExchangeRsa, VersionTls12, "AES", 256, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite DhAnonAes256Sha256 = new CipherSuite("TLS_DH_ANON_WITH_AES_256_CBC_SHA256", 109, ExchangeAnonymous, VersionTls12, "AES", 256, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite RsaAes256Sha = new CipherSuite("TLS_RSA_WITH_AES_256_CBC_SHA", 53, ExchangeRsa, VersionTls11, "AES", 256, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite DhAnonAes256Sha = new CipherSuite("TLS_DH_ANON_WITH_AES_256_CBC_SHA", 58, ExchangeAnonymous, VersionTls11, "AES", 256, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite RsaAes128Sha256 = new CipherSuite("TLS_RSA_WITH_AES_128_CBC_SHA256", 60, ExchangeRsa, VersionTls12, "AES", 128, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite DhAnonAes128Sha256 = new CipherSuite("TLS_DH_ANON_WITH_AES_128_CBC_SHA256", 108, ExchangeAnonymous, VersionTls12, "AES", 128, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite RsaAes128Sha = new CipherSuite("TLS_RSA_WITH_AES_128_CBC_SHA", 47, ExchangeRsa, VersionTls11, "AES", 128, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite DhAnonAes128Sha = new CipherSuite("TLS_DH_ANON_WITH_AES_128_CBC_SHA", 52, ExchangeAnonymous, VersionTls11, "AES", 128, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite Rsa3DesSha = new CipherSuite("TLS_RSA_WITH_3DES_EDE_CBC_SHA", 10, ExchangeRsa, VersionTls11, "3DES", 192, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite DhAnon3DesSha = new CipherSuite("TLS_DH_ANON_WITH_3DES_EDE_CBC_SHA", 27, ExchangeAnonymous, VersionTls11, "3DES", 192, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite RsaDesSha = new CipherSuite("TLS_RSA_WITH_DES_CBC_SHA", 9, ExchangeRsa, VersionTls11, "DES", 64, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite DhAnonDesSha = new CipherSuite("TLS_DH_ANON_WITH_DES_CBC_SHA", 26, ExchangeAnonymous, VersionTls11, "DES", 64, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite RsaExportDesSha = new CipherSuite("TLS_RSA_EXPORT_WITH_DES40_CBC_SHA", 8, ExchangeDhe, VersionTls11, "DES", 40, FlagDefault, FlagLegacy);
	
	    /// <summary>
	    /// Passes the literal 10, the ExchangePsk value, so this suite counts as both anonymous and
	    /// export.
	    /// </summary>
	    internal static CipherSuite DhAnonExportDesSha = new CipherSuite("TLS_DH_anon_EXPORT_WITH_DES40_CBC_SHA", 25, 10, VersionTls11, "DES", 40, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite RsaRc4Md5 = new CipherSuite("TLS_RSA_WITH_RC4_128_MD5", 4, ExchangeRsa, VersionTls10, "RC4", 128, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite RsaRc4Sha = new CipherSuite("TLS_RSA_WITH_RC4_128_SHA", 5, ExchangeRsa, VersionTls11, "RC4", 128, FlagDefault, FlagLegacy);
	
	    internal static CipherSuite DhAnonRc4Md5 = new CipherSuite("TLS_DH_anon_WITH_RC4_128_MD5", 24, ExchangeAnonymous, VersionTls10, "RC4", 128, FlagDefault, FlagLegacy);
	
	    #endregion
	}
}
