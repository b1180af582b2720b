/*
 * Describes TLS cipher suites and does the per-suite symmetric encryption, MAC and key-derivation
 * work. Static field initializers build a display-name table and construct one instance per
 * supported suite. Each constructor registers itself in an id-keyed Hashtable and an ordered list,
 * and that list's order is what FilterSuiteIds returns when given a wildcard. FindSuite hands out
 * unregistered copies on which Initialize has built the cipher and HMAC, so keys and cached
 * transforms set on a copy stay with that copy. Static helpers compute one-shot HMACs and a
 * chained-HMAC expansion used for labelled key derivation.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace HttpOpsl
{
    /// <summary>
    /// Instance fields hold the suite's names and its live crypto objects. The numeric suite
    /// parameters and the cached transforms sit in the per-instance state object, which the
    /// constructor fills.
    /// </summary>
    internal sealed class CipherSuite
    {
        /// <summary>
        /// Registered suite name, compared by ContainsName, FindByName and FindIndexByName and
        /// printed by ToString. Its case can differ from the display table's, for example
        /// TLS_DH_ANON_WITH_AES_128_CBC_SHA here against TLS_DH_anon_WITH_AES_128_CBC_SHA in
        /// suiteNames.
        /// </summary>
        private string name;
        /// <summary>
        /// Returned by GetPriority for version 771 and TLS 1.3 versions. The registrations pass 2
        /// for every SHA384 suite and 1 for all the others.
        /// </summary>
        private int prfKind;
        /// <summary>
        /// Algorithm name that Initialize hands to CryptoHelpers.w and GetName returns; GetIvSize
        /// also compares it with "DES".
        /// </summary>
        private string cipherName;
        /// <summary>
        /// HMAC chosen from the hash kind. It is null until Initialize runs, and it stays null
        /// afterwards for hash kinds that CreateHmac does not map.
        /// </summary>
        private HmacBase mac;
        /// <summary>
        /// Same array reference last passed to SetMacKey, handed back unchanged by GetSessionKey.
        /// </summary>
        private byte[] macKey;
        /// <summary>
        /// Symmetric algorithm built by Initialize. SetKeyAndIv and GetKey dereference it directly,
        /// so they need Initialize first; IsAead and IsRc4 simply report false while it is null.
        /// </summary>
        private SymmetricAlgorithm cipher;
        /// <summary>
        /// Lowest protocol version, as a wire value, for which the suite is offered. It is 768 by
        /// default, and the registrations use 769, 771 or 772 (0x0300 to 0x0304). FilterSuiteIds
        /// and SelectSuite compare against it.
        /// </summary>
        private int minVersion;

        /// <summary>
        /// Maps a wire id to its display string. The key is boxed as int, matching how the table
        /// was filled. A missing id gives null from the Hashtable and goes to the fallback:
        /// LookupName(0x1301) returns "TLS_AES_128_GCM_SHA256 (0x1301)", while LookupName(999)
        /// returns "Unknown (999)".
        /// </summary>
        internal static string LookupName(int id)
        {
            var name = (string)CipherSuite.suiteNames[id];
            if (CertificateCodec.IsNullOrEmpty(name))
            {
                name = "Unknown (" + id + ")";
            }
            return name;
        }

        /// <summary>
        /// Builds the id-to-display-name table used by LookupName; it takes no part in negotiation,
        /// which is driven by the constructor's registration. Two-byte ids fill the low 16 bits.
        /// The entries from 0x010080 upward use a third byte, which the constructor's 0xFF0000 mask
        /// keeps out of suiteList.
        /// </summary>
        internal static Hashtable BuildSuiteTable()
        {
            var table = new Hashtable
            {
                { 1, "TLS_RSA_WITH_NULL_MD5 (0x0001)" },
                { 2, "TLS_RSA_WITH_NULL_SHA (0x0002)" },
                { 3, "TLS_RSA_EXPORT_WITH_RC4_40_MD5 (0x0003)" },
                { 4, "TLS_RSA_WITH_RC4_128_MD5 (0x0004)" },
                { 5, "TLS_RSA_WITH_RC4_128_SHA (0x0005)" },
                { 6, "TLS_RSA_EXPORT_WITH_RC2_CBC_40_MD5 (0x0006)" },
                { 7, "TLS_RSA_WITH_IDEA_CBC_SHA (0x0007)" },
                { 8, "TLS_RSA_EXPORT_WITH_DES40_CBC_SHA (0x0008)" },
                { 9, "TLS_RSA_WITH_DES_CBC_SHA (0x0009)" },
                { 10, "TLS_RSA_WITH_3DES_EDE_CBC_SHA (0x000a)" },
                { 11, "TLS_DH_DSS_EXPORT_WITH_DES40_CBC_SHA (0x000b)" },
                { 12, "TLS_DH_DSS_WITH_DES_CBC_SHA (0x000c)" },
                { 13, "TLS_DH_DSS_WITH_3DES_EDE_CBC_SHA (0x000d)" },
                { 14, "TLS_DH_RSA_EXPORT_WITH_DES40_CBC_SHA (0x000e)" },
                { 15, "TLS_DH_RSA_WITH_DES_CBC_SHA (0x000f)" },
                { 16, "TLS_DH_RSA_WITH_3DES_EDE_CBC_SHA (0x0010)" },
                { 17, "TLS_DHE_DSS_EXPORT_WITH_DES40_CBC_SHA (0x0011)" },
                { 18, "TLS_DHE_DSS_WITH_DES_CBC_SHA (0x0012)" },
                { 19, "TLS_DHE_DSS_WITH_3DES_EDE_CBC_SHA (0x0013)" },
                { 20, "TLS_DHE_RSA_EXPORT_WITH_DES40_CBC_SHA (0x0014)" },
                { 21, "TLS_DHE_RSA_WITH_DES_CBC_SHA (0x0015)" },
                { 22, "TLS_DHE_RSA_WITH_3DES_EDE_CBC_SHA (0x0016)" },
                { 23, "TLS_DH_anon_EXPORT_WITH_RC4_40_MD5 (0x0017)" },
                { 24, "TLS_DH_anon_WITH_RC4_128_MD5 (0x0018)" },
                { 25, "TLS_DH_anon_EXPORT_WITH_DES40_CBC_SHA (0x0019)" },
                { 26, "TLS_DH_anon_WITH_DES_CBC_SHA (0x001a)" },
                { 27, "TLS_DH_anon_WITH_3DES_EDE_CBC_SHA (0x001b)" },
                { 28, "SSL_FORTEZZA_KEA_WITH_NULL_SHA (0x001c)" },
                { 29, "SSL_FORTEZZA_KEA_WITH_FORTEZZA_CBC_SHA (0x001d)" },
                { 30, "TLS_KRB5_WITH_DES_CBC_SHA (0x001e)" },
                { 31, "TLS_KRB5_WITH_3DES_EDE_CBC_SHA (0x001f)" },
                { 32, "TLS_KRB5_WITH_RC4_128_SHA (0x0020)" },
                { 33, "TLS_KRB5_WITH_IDEA_CBC_SHA (0x0021)" },
                { 34, "TLS_KRB5_WITH_DES_CBC_MD5 (0x0022)" },
                { 35, "TLS_KRB5_WITH_3DES_EDE_CBC_MD5 (0x0023)" },
                { 36, "TLS_KRB5_WITH_RC4_128_MD5 (0x0024)" },
                { 37, "TLS_KRB5_WITH_IDEA_CBC_MD5 (0x0025)" },
                { 38, "TLS_KRB5_EXPORT_WITH_DES_CBC_40_SHA (0x0026)" },
                { 39, "TLS_KRB5_EXPORT_WITH_RC2_CBC_40_SHA (0x0027)" },
                { 40, "TLS_KRB5_EXPORT_WITH_RC4_40_SHA (0x0028)" },
                { 41, "TLS_KRB5_EXPORT_WITH_DES_CBC_40_MD5 (0x0029)" },
                { 42, "TLS_KRB5_EXPORT_WITH_RC2_CBC_40_MD5 (0x002a)" },
                { 43, "TLS_KRB5_EXPORT_WITH_RC4_40_MD5 (0x002b)" },
                { 44, "TLS_PSK_WITH_NULL_SHA (0x002c)" },
                { 45, "TLS_DHE_PSK_WITH_NULL_SHA (0x002d)" },
                { 46, "TLS_RSA_PSK_WITH_NULL_SHA (0x002e)" },
                { 47, "TLS_RSA_WITH_AES_128_CBC_SHA (0x002f)" },
                { 48, "TLS_DH_DSS_WITH_AES_128_CBC_SHA (0x0030)" },
                { 49, "TLS_DH_RSA_WITH_AES_128_CBC_SHA (0x0031)" },
                { 50, "TLS_DHE_DSS_WITH_AES_128_CBC_SHA (0x0032)" },
                { 51, "TLS_DHE_RSA_WITH_AES_128_CBC_SHA (0x0033)" },
                { 52, "TLS_DH_anon_WITH_AES_128_CBC_SHA (0x0034)" },
                { 53, "TLS_RSA_WITH_AES_256_CBC_SHA (0x0035)" },
                { 54, "TLS_DH_DSS_WITH_AES_256_CBC_SHA (0x0036)" },
                { 55, "TLS_DH_RSA_WITH_AES_256_CBC_SHA (0x0037)" },
                { 56, "TLS_DHE_DSS_WITH_AES_256_CBC_SHA (0x0038)" },
                { 57, "TLS_DHE_RSA_WITH_AES_256_CBC_SHA (0x0039)" },
                { 58, "TLS_DH_anon_WITH_AES_256_CBC_SHA (0x003a)" },
                { 59, "TLS_RSA_WITH_NULL_SHA256 (0x003b)" },
                { 60, "TLS_RSA_WITH_AES_128_CBC_SHA256 (0x003c)" },
                { 61, "TLS_RSA_WITH_AES_256_CBC_SHA256 (0x003d)" },
                { 62, "TLS_DH_DSS_WITH_AES_128_CBC_SHA256 (0x003e)" },
                { 63, "TLS_DH_RSA_WITH_AES_128_CBC_SHA256 (0x003f)" },
                { 64, "TLS_DHE_DSS_WITH_AES_128_CBC_SHA256 (0x0040)" },
                { 65, "TLS_RSA_WITH_CAMELLIA_128_CBC_SHA (0x0041)" },
                { 66, "TLS_DH_DSS_WITH_CAMELLIA_128_CBC_SHA (0x0042)" },
                { 67, "TLS_DH_RSA_WITH_CAMELLIA_128_CBC_SHA (0x0043)" },
                { 68, "TLS_DHE_DSS_WITH_CAMELLIA_128_CBC_SHA (0x0044)" },
                { 69, "TLS_DHE_RSA_WITH_CAMELLIA_128_CBC_SHA (0x0045)" },
                { 70, "TLS_DH_anon_WITH_CAMELLIA_128_CBC_SHA (0x0046)" },
                { 96, "TLS_RSA_EXPORT1024_WITH_RC4_56_MD5 (0x0060)" },
                { 97, "TLS_RSA_EXPORT1024_WITH_RC2_CBC_56_MD5 (0x0061)" },
                { 98, "TLS_RSA_EXPORT1024_WITH_DES_CBC_SHA (0x0062)" },
                { 99, "TLS_DHE_DSS_EXPORT1024_WITH_DES_CBC_SHA (0x0063)" },
                { 100, "TLS_RSA_EXPORT1024_WITH_RC4_56_SHA (0x0064)" },
                { 101, "TLS_DHE_DSS_EXPORT1024_WITH_RC4_56_SHA (0x0065)" },
                { 102, "TLS_DHE_DSS_WITH_RC4_128_SHA (0x0066)" },
                { 103, "TLS_DHE_RSA_WITH_AES_128_CBC_SHA256 (0x0067)" },
                { 104, "TLS_DH_DSS_WITH_AES_256_CBC_SHA256 (0x0068)" },
                { 105, "TLS_DH_RSA_WITH_AES_256_CBC_SHA256 (0x0069)" },
                { 106, "TLS_DHE_DSS_WITH_AES_256_CBC_SHA256 (0x006a)" },
                { 107, "TLS_DHE_RSA_WITH_AES_256_CBC_SHA256 (0x006b)" },
                { 108, "TLS_DH_anon_WITH_AES_128_CBC_SHA256 (0x006c)" },
                { 109, "TLS_DH_anon_WITH_AES_256_CBC_SHA256 (0x006d)" },
                { 128, "TLS_GOSTR341094_WITH_28147_CNT_IMIT (0x0080)" },
                { 129, "TLS_GOSTR341001_WITH_28147_CNT_IMIT (0x0081)" },
                { 130, "TLS_GOSTR341094_WITH_NULL_GOSTR3411 (0x0082)" },
                { 131, "TLS_GOSTR341001_WITH_NULL_GOSTR3411 (0x0083)" },
                { 132, "TLS_RSA_WITH_CAMELLIA_256_CBC_SHA (0x0084)" },
                { 133, "TLS_DH_DSS_WITH_CAMELLIA_256_CBC_SHA (0x0085)" },
                { 134, "TLS_DH_RSA_WITH_CAMELLIA_256_CBC_SHA (0x0086)" },
                { 135, "TLS_DHE_DSS_WITH_CAMELLIA_256_CBC_SHA (0x0087)" },
                { 136, "TLS_DHE_RSA_WITH_CAMELLIA_256_CBC_SHA (0x0088)" },
                { 137, "TLS_DH_anon_WITH_CAMELLIA_256_CBC_SHA (0x0089)" },
                { 138, "TLS_PSK_WITH_RC4_128_SHA (0x008a)" },
                { 139, "TLS_PSK_WITH_3DES_EDE_CBC_SHA (0x008b)" },
                { 140, "TLS_PSK_WITH_AES_128_CBC_SHA (0x008c)" },
                { 141, "TLS_PSK_WITH_AES_256_CBC_SHA (0x008d)" },
                { 142, "TLS_DHE_PSK_WITH_RC4_128_SHA (0x008e)" },
                { 143, "TLS_DHE_PSK_WITH_3DES_EDE_CBC_SHA (0x008f)" },
                { 144, "TLS_DHE_PSK_WITH_AES_128_CBC_SHA (0x0090)" },
                { 145, "TLS_DHE_PSK_WITH_AES_256_CBC_SHA (0x0091)" },
                { 146, "TLS_RSA_PSK_WITH_RC4_128_SHA (0x0092)" },
                { 147, "TLS_RSA_PSK_WITH_3DES_EDE_CBC_SHA (0x0093)" },
                { 148, "TLS_RSA_PSK_WITH_AES_128_CBC_SHA (0x0094)" },
                { 149, "TLS_RSA_PSK_WITH_AES_256_CBC_SHA (0x0095)" },
                { 150, "TLS_RSA_WITH_SEED_CBC_SHA (0x0096)" },
                { 151, "TLS_DH_DSS_WITH_SEED_CBC_SHA (0x0097)" },
                { 152, "TLS_DH_RSA_WITH_SEED_CBC_SHA (0x0098)" },
                { 153, "TLS_DHE_DSS_WITH_SEED_CBC_SHA (0x0099)" },
                { 154, "TLS_DHE_RSA_WITH_SEED_CBC_SHA (0x009a)" },
                { 155, "TLS_DH_anon_WITH_SEED_CBC_SHA (0x009b)" },
                { 156, "TLS_RSA_WITH_AES_128_GCM_SHA256 (0x009c)" },
                { 157, "TLS_RSA_WITH_AES_256_GCM_SHA384 (0x009d)" },
                { 158, "TLS_DHE_RSA_WITH_AES_128_GCM_SHA256 (0x009e)" },
                { 159, "TLS_DHE_RSA_WITH_AES_256_GCM_SHA384 (0x009f)" },
                { 160, "TLS_DH_RSA_WITH_AES_128_GCM_SHA256 (0x00a0)" },
                { 161, "TLS_DH_RSA_WITH_AES_256_GCM_SHA384 (0x00a1)" },
                { 162, "TLS_DHE_DSS_WITH_AES_128_GCM_SHA256 (0x00a2)" },
                { 163, "TLS_DHE_DSS_WITH_AES_256_GCM_SHA384 (0x00a3)" },
                { 164, "TLS_DH_DSS_WITH_AES_128_GCM_SHA256 (0x00a4)" },
                { 165, "TLS_DH_DSS_WITH_AES_256_GCM_SHA384 (0x00a5)" },
                { 166, "TLS_DH_anon_WITH_AES_128_GCM_SHA256 (0x00a6)" },
                { 167, "TLS_DH_anon_WITH_AES_256_GCM_SHA384 (0x00a7)" },
                { 168, "TLS_PSK_WITH_AES_128_GCM_SHA256 (0x00a8)" },
                { 169, "TLS_PSK_WITH_AES_256_GCM_SHA384 (0x00a9)" },
                { 170, "TLS_DHE_PSK_WITH_AES_128_GCM_SHA256 (0x00aa)" },
                { 171, "TLS_DHE_PSK_WITH_AES_256_GCM_SHA384 (0x00ab)" },
                { 172, "TLS_RSA_PSK_WITH_AES_128_GCM_SHA256 (0x00ac)" },
                { 173, "TLS_RSA_PSK_WITH_AES_256_GCM_SHA384 (0x00ad)" },
                { 174, "TLS_PSK_WITH_AES_128_CBC_SHA256 (0x00ae)" },
                { 175, "TLS_PSK_WITH_AES_256_CBC_SHA384 (0x00af)" },
                { 176, "TLS_PSK_WITH_NULL_SHA256 (0x00b0)" },
                { 177, "TLS_PSK_WITH_NULL_SHA384 (0x00b1)" },
                { 178, "TLS_DHE_PSK_WITH_AES_128_CBC_SHA256 (0x00b2)" },
                { 179, "TLS_DHE_PSK_WITH_AES_256_CBC_SHA384 (0x00b3)" },
                { 180, "TLS_DHE_PSK_WITH_NULL_SHA256 (0x00b4)" },
                { 181, "TLS_DHE_PSK_WITH_NULL_SHA384 (0x00b5)" },
                { 182, "TLS_RSA_PSK_WITH_AES_128_CBC_SHA256 (0x00b6)" },
                { 183, "TLS_RSA_PSK_WITH_AES_256_CBC_SHA384 (0x00b7)" },
                { 184, "TLS_RSA_PSK_WITH_NULL_SHA256 (0x00b8)" },
                { 185, "TLS_RSA_PSK_WITH_NULL_SHA384 (0x00b9)" },
                { 186, "TLS_RSA_WITH_CAMELLIA_128_CBC_SHA256 (0x00ba)" },
                { 187, "TLS_DH_DSS_WITH_CAMELLIA_128_CBC_SHA256 (0x00bb)" },
                { 188, "TLS_DH_RSA_WITH_CAMELLIA_128_CBC_SHA256 (0x00bc)" },
                { 189, "TLS_DHE_DSS_WITH_CAMELLIA_128_CBC_SHA256 (0x00bd)" },
                { 190, "TLS_DHE_RSA_WITH_CAMELLIA_128_CBC_SHA256 (0x00be)" },
                { 191, "TLS_DH_anon_WITH_CAMELLIA_128_CBC_SHA256 (0x00bf)" },
                { 192, "TLS_RSA_WITH_CAMELLIA_256_CBC_SHA256 (0x00c0)" },
                { 193, "TLS_DH_DSS_WITH_CAMELLIA_256_CBC_SHA256 (0x00c1)" },
                { 194, "TLS_DH_RSA_WITH_CAMELLIA_256_CBC_SHA256 (0x00c2)" },
                { 195, "TLS_DHE_DSS_WITH_CAMELLIA_256_CBC_SHA256 (0x00c3)" },
                { 196, "TLS_DHE_RSA_WITH_CAMELLIA_256_CBC_SHA256 (0x00c4)" },
                { 197, "TLS_DH_anon_WITH_CAMELLIA_256_CBC_SHA256 (0x00c5)" },
                { 0xc001, "TLS_ECDH_ECDSA_WITH_NULL_SHA (0xc001)" },
                { 0xc002, "TLS_ECDH_ECDSA_WITH_RC4_128_SHA (0xc002)" },
                { 0xc003, "TLS_ECDH_ECDSA_WITH_3DES_EDE_CBC_SHA (0xc003)" },
                { 0xc004, "TLS_ECDH_ECDSA_WITH_AES_128_CBC_SHA (0xc004)" },
                { 0xc005, "TLS_ECDH_ECDSA_WITH_AES_256_CBC_SHA (0xc005)" },
                { 0xc006, "TLS_ECDHE_ECDSA_WITH_NULL_SHA (0xc006)" },
                { 0xc007, "TLS_ECDHE_ECDSA_WITH_RC4_128_SHA (0xc007)" },
                { 0xc008, "TLS_ECDHE_ECDSA_WITH_3DES_EDE_CBC_SHA (0xc008)" },
                { 0xc009, "TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA (0xc009)" },
                { 0xc00a, "TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA (0xc00a)" },
                { 0xc00b, "TLS_ECDH_RSA_WITH_NULL_SHA (0xc00b)" },
                { 0xc00c, "TLS_ECDH_RSA_WITH_RC4_128_SHA (0xc00c)" },
                { 0xc00d, "TLS_ECDH_RSA_WITH_3DES_EDE_CBC_SHA (0xc00d)" },
                { 0xc00e, "TLS_ECDH_RSA_WITH_AES_128_CBC_SHA (0xc00e)" },
                { 0xc00f, "TLS_ECDH_RSA_WITH_AES_256_CBC_SHA (0xc00f)" },
                { 0xc010, "TLS_ECDHE_RSA_WITH_NULL_SHA (0xc010)" },
                { 0xc011, "TLS_ECDHE_RSA_WITH_RC4_128_SHA (0xc011)" },
                { 0xc012, "TLS_ECDHE_RSA_WITH_3DES_EDE_CBC_SHA (0xc012)" },
                { 0xc013, "TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA (0xc013)" },
                { 0xc014, "TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA (0xc014)" },
                { 0xc015, "TLS_ECDH_anon_WITH_NULL_SHA (0xc015)" },
                { 0xc016, "TLS_ECDH_anon_WITH_RC4_128_SHA (0xc016)" },
                { 0xc017, "TLS_ECDH_anon_WITH_3DES_EDE_CBC_SHA (0xc017)" },
                { 0xc018, "TLS_ECDH_anon_WITH_AES_128_CBC_SHA (0xc018)" },
                { 0xc019, "TLS_ECDH_anon_WITH_AES_256_CBC_SHA (0xc019)" },
                { 0xc01a, "TLS_SRP_SHA_WITH_3DES_EDE_CBC_SHA (0xc01a)" },
                { 0xc01b, "TLS_SRP_SHA_RSA_WITH_3DES_EDE_CBC_SHA (0xc01b)" },
                { 0xc01c, "TLS_SRP_SHA_DSS_WITH_3DES_EDE_CBC_SHA (0xc01c)" },
                { 0xc01d, "TLS_SRP_SHA_WITH_AES_128_CBC_SHA (0xc01d)" },
                { 0xc01e, "TLS_SRP_SHA_RSA_WITH_AES_128_CBC_SHA (0xc01e)" },
                { 0xc01f, "TLS_SRP_SHA_DSS_WITH_AES_128_CBC_SHA (0xc01f)" },
                { 0xc020, "TLS_SRP_SHA_WITH_AES_256_CBC_SHA (0xc020)" },
                { 0xc021, "TLS_SRP_SHA_RSA_WITH_AES_256_CBC_SHA (0xc021)" },
                { 0xc022, "TLS_SRP_SHA_DSS_WITH_AES_256_CBC_SHA (0xc022)" },
                { 0xc023, "TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA256 (0xc023)" },
                { 0xc024, "TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA384 (0xc024)" },
                { 0xc025, "TLS_ECDH_ECDSA_WITH_AES_128_CBC_SHA256 (0xc025)" },
                { 0xc026, "TLS_ECDH_ECDSA_WITH_AES_256_CBC_SHA384 (0xc026)" },
                { 0xc027, "TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA256 (0xc027)" },
                { 0xc028, "TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA384 (0xc028)" },
                { 0xc029, "TLS_ECDH_RSA_WITH_AES_128_CBC_SHA256 (0xc029)" },
                { 0xc02a, "TLS_ECDH_RSA_WITH_AES_256_CBC_SHA384 (0xc02a)" },
                { 0xc02b, "TLS_ECDHE_ECDSA_WITH_AES_128_GCM_SHA256 (0xc02b)" },
                { 0xc02c, "TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384 (0xc02c)" },
                { 0xc02d, "TLS_ECDH_ECDSA_WITH_AES_128_GCM_SHA256 (0xc02d)" },
                { 0xc02e, "TLS_ECDH_ECDSA_WITH_AES_256_GCM_SHA384 (0xc02e)" },
                { 0xc02f, "TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256 (0xc02f)" },
                { 0xc030, "TLS_ECDHE_RSA_WITH_AES_256_GCM_SHA384 (0xc030)" },
                { 0xc031, "TLS_ECDH_RSA_WITH_AES_128_GCM_SHA256 (0xc031)" },
                { 0xc032, "TLS_ECDH_RSA_WITH_AES_256_GCM_SHA384 (0xc032)" },
                { 0xc033, "TLS_ECDHE_PSK_WITH_RC4_128_SHA (0xc033)" },
                { 0xc034, "TLS_ECDHE_PSK_WITH_3DES_EDE_CBC_SHA (0xc034)" },
                { 0xc035, "TLS_ECDHE_PSK_WITH_AES_128_CBC_SHA (0xc035)" },
                { 0xc036, "TLS_ECDHE_PSK_WITH_AES_256_CBC_SHA (0xc036)" },
                { 0xc037, "TLS_ECDHE_PSK_WITH_AES_128_CBC_SHA256 (0xc037)" },
                { 0xc038, "TLS_ECDHE_PSK_WITH_AES_256_CBC_SHA384 (0xc038)" },
                { 0xc039, "TLS_ECDHE_PSK_WITH_NULL_SHA (0xc039)" },
                { 0xc03a, "TLS_ECDHE_PSK_WITH_NULL_SHA256 (0xc03a)" },
                { 0xc03b, "TLS_ECDHE_PSK_WITH_NULL_SHA384 (0xc03b)" },
                { 0xc03c, "TLS_RSA_WITH_ARIA_128_CBC_SHA256 (0xc03c)" },
                { 0xc03d, "TLS_RSA_WITH_ARIA_256_CBC_SHA384 (0xc03d)" },
                { 0xc03e, "TLS_DH_DSS_WITH_ARIA_128_CBC_SHA256 (0xc03e)" },
                { 0xc03f, "TLS_DH_DSS_WITH_ARIA_256_CBC_SHA384 (0xc03f)" },
                { 0xc040, "TLS_DH_RSA_WITH_ARIA_128_CBC_SHA256 (0xc040)" },
                { 0xc041, "TLS_DH_RSA_WITH_ARIA_256_CBC_SHA384 (0xc041)" },
                { 0xc042, "TLS_DHE_DSS_WITH_ARIA_128_CBC_SHA256 (0xc042)" },
                { 0xc043, "TLS_DHE_DSS_WITH_ARIA_256_CBC_SHA384 (0xc043)" },
                { 0xc044, "TLS_DHE_RSA_WITH_ARIA_128_CBC_SHA256 (0xc044)" },
                { 0xc045, "TLS_DHE_RSA_WITH_ARIA_256_CBC_SHA384 (0xc045)" },
                { 0xc046, "TLS_DH_anon_WITH_ARIA_128_CBC_SHA256 (0xc046)" },
                { 0xc047, "TLS_DH_anon_WITH_ARIA_256_CBC_SHA384 (0xc047)" },
                { 0xc048, "TLS_ECDHE_ECDSA_WITH_ARIA_128_CBC_SHA256 (0xc048)" },
                { 0xc049, "TLS_ECDHE_ECDSA_WITH_ARIA_256_CBC_SHA384 (0xc049)" },
                { 0xc04a, "TLS_ECDH_ECDSA_WITH_ARIA_128_CBC_SHA256 (0xc04a)" },
                { 0xc04b, "TLS_ECDH_ECDSA_WITH_ARIA_256_CBC_SHA384 (0xc04b)" },
                { 0xc04c, "TLS_ECDHE_RSA_WITH_ARIA_128_CBC_SHA256 (0xc04c)" },
                { 0xc04d, "TLS_ECDHE_RSA_WITH_ARIA_256_CBC_SHA384 (0xc04d)" },
                { 0xc04e, "TLS_ECDH_RSA_WITH_ARIA_128_CBC_SHA256 (0xc04e)" },
                { 0xc04f, "TLS_ECDH_RSA_WITH_ARIA_256_CBC_SHA384 (0xc04f)" },
                { 0xc050, "TLS_RSA_WITH_ARIA_128_GCM_SHA256 (0xc050)" },
                { 0xc051, "TLS_RSA_WITH_ARIA_256_GCM_SHA384 (0xc051)" },
                { 0xc052, "TLS_DHE_RSA_WITH_ARIA_128_GCM_SHA256 (0xc052)" },
                { 0xc053, "TLS_DHE_RSA_WITH_ARIA_256_GCM_SHA384 (0xc053)" },
                { 0xc054, "TLS_DH_RSA_WITH_ARIA_128_GCM_SHA256 (0xc054)" },
                { 0xc055, "TLS_DH_RSA_WITH_ARIA_256_GCM_SHA384 (0xc055)" },
                { 0xc056, "TLS_DHE_DSS_WITH_ARIA_128_GCM_SHA256 (0xc056)" },
                { 0xc057, "TLS_DHE_DSS_WITH_ARIA_256_GCM_SHA384 (0xc057)" },
                { 0xc058, "TLS_DH_DSS_WITH_ARIA_128_GCM_SHA256 (0xc058)" },
                { 0xc059, "TLS_DH_DSS_WITH_ARIA_256_GCM_SHA384 (0xc059)" },
                { 0xc05a, "TLS_DH_anon_WITH_ARIA_128_GCM_SHA256 (0xc05a)" },
                { 0xc05b, "TLS_DH_anon_WITH_ARIA_256_GCM_SHA384 (0xc05b)" },
                { 0xc05c, "TLS_ECDHE_ECDSA_WITH_ARIA_128_GCM_SHA256 (0xc05c)" },
                { 0xc05d, "TLS_ECDHE_ECDSA_WITH_ARIA_256_GCM_SHA384 (0xc05d)" },
                { 0xc05e, "TLS_ECDH_ECDSA_WITH_ARIA_128_GCM_SHA256 (0xc05e)" },
                { 0xc05f, "TLS_ECDH_ECDSA_WITH_ARIA_256_GCM_SHA384 (0xc05f)" },
                { 0xc060, "TLS_ECDHE_RSA_WITH_ARIA_128_GCM_SHA256 (0xc060)" },
                { 0xc061, "TLS_ECDHE_RSA_WITH_ARIA_256_GCM_SHA384 (0xc061)" },
                { 0xc062, "TLS_ECDH_RSA_WITH_ARIA_128_GCM_SHA256 (0xc062)" },
                { 0xc063, "TLS_ECDH_RSA_WITH_ARIA_256_GCM_SHA384 (0xc063)" },
                { 0xc064, "TLS_PSK_WITH_ARIA_128_CBC_SHA256 (0xc064)" },
                { 0xc065, "TLS_PSK_WITH_ARIA_256_CBC_SHA384 (0xc065)" },
                { 0xc066, "TLS_DHE_PSK_WITH_ARIA_128_CBC_SHA256 (0xc066)" },
                { 0xc067, "TLS_DHE_PSK_WITH_ARIA_256_CBC_SHA384 (0xc067)" },
                { 0xc068, "TLS_RSA_PSK_WITH_ARIA_128_CBC_SHA256 (0xc068)" },
                { 0xc069, "TLS_RSA_PSK_WITH_ARIA_256_CBC_SHA384 (0xc069)" },
                { 0xc06a, "TLS_PSK_WITH_ARIA_128_GCM_SHA256 (0xc06a)" },
                { 0xc06b, "TLS_PSK_WITH_ARIA_256_GCM_SHA384 (0xc06b)" },
                { 0xc06c, "TLS_DHE_PSK_WITH_ARIA_128_GCM_SHA256 (0xc06c)" },
                { 0xc06d, "TLS_DHE_PSK_WITH_ARIA_256_GCM_SHA384 (0xc06d)" },
                { 0xc06e, "TLS_RSA_PSK_WITH_ARIA_128_GCM_SHA256 (0xc06e)" },
                { 0xc06f, "TLS_RSA_PSK_WITH_ARIA_256_GCM_SHA384 (0xc06f)" },
                { 0xc070, "TLS_ECDHE_PSK_WITH_ARIA_128_CBC_SHA256 (0xc070)" },
                { 0xc071, "TLS_ECDHE_PSK_WITH_ARIA_256_CBC_SHA384 (0xc071)" },
                { 0xc072, "TLS_ECDHE_ECDSA_WITH_CAMELLIA_128_CBC_SHA256 (0xc072)" },
                { 0xc073, "TLS_ECDHE_ECDSA_WITH_CAMELLIA_256_CBC_SHA384 (0xc073)" },
                { 0xc074, "TLS_ECDH_ECDSA_WITH_CAMELLIA_128_CBC_SHA256 (0xc074)" },
                { 0xc075, "TLS_ECDH_ECDSA_WITH_CAMELLIA_256_CBC_SHA384 (0xc075)" },
                { 0xc076, "TLS_ECDHE_RSA_WITH_CAMELLIA_128_CBC_SHA256 (0xc076)" },
                { 0xc077, "TLS_ECDHE_RSA_WITH_CAMELLIA_256_CBC_SHA384 (0xc077)" },
                { 0xc078, "TLS_ECDH_RSA_WITH_CAMELLIA_128_CBC_SHA256 (0xc078)" },
                { 0xc079, "TLS_ECDH_RSA_WITH_CAMELLIA_256_CBC_SHA384 (0xc079)" },
                { 0xc07a, "TLS_RSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc07a)" },
                { 0xc07b, "TLS_RSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc07b)" },
                { 0xc07c, "TLS_DHE_RSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc07c)" },
                { 0xc07d, "TLS_DHE_RSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc07d)" },
                { 0xc07e, "TLS_DH_RSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc07e)" },
                { 0xc07f, "TLS_DH_RSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc07f)" },
                { 0xc080, "TLS_DHE_DSS_WITH_CAMELLIA_128_GCM_SHA256 (0xc080)" },
                { 0xc081, "TLS_DHE_DSS_WITH_CAMELLIA_256_GCM_SHA384 (0xc081)" },
                { 0xc082, "TLS_DH_DSS_WITH_CAMELLIA_128_GCM_SHA256 (0xc082)" },
                { 0xc083, "TLS_DH_DSS_WITH_CAMELLIA_256_GCM_SHA384 (0xc083)" },
                { 0xc084, "TLS_DH_anon_WITH_CAMELLIA_128_GCM_SHA256 (0xc084)" },
                { 0xc085, "TLS_DH_anon_WITH_CAMELLIA_256_GCM_SHA384 (0xc085)" },
                { 0xc086, "TLS_ECDHE_ECDSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc086)" },
                { 0xc087, "TLS_ECDHE_ECDSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc087)" },
                { 0xc088, "TLS_ECDH_ECDSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc088)" },
                { 0xc089, "TLS_ECDH_ECDSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc089)" },
                { 0xc08a, "TLS_ECDHE_RSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc08a)" },
                { 0xc08b, "TLS_ECDHE_RSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc08b)" },
                { 0xc08c, "TLS_ECDH_RSA_WITH_CAMELLIA_128_GCM_SHA256 (0xc08c)" },
                { 0xc08d, "TLS_ECDH_RSA_WITH_CAMELLIA_256_GCM_SHA384 (0xc08d)" },
                { 0xc08e, "TLS_PSK_WITH_CAMELLIA_128_GCM_SHA256 (0xc08e)" },
                { 0xc08f, "TLS_PSK_WITH_CAMELLIA_256_GCM_SHA384 (0xc08f)" },
                { 0xc090, "TLS_DHE_PSK_WITH_CAMELLIA_128_GCM_SHA256 (0xc090)" },
                { 0xc091, "TLS_DHE_PSK_WITH_CAMELLIA_256_GCM_SHA384 (0xc091)" },
                { 0xc092, "TLS_RSA_PSK_WITH_CAMELLIA_128_GCM_SHA256 (0xc092)" },
                { 0xc093, "TLS_RSA_PSK_WITH_CAMELLIA_256_GCM_SHA384 (0xc093)" },
                { 0xc094, "TLS_PSK_WITH_CAMELLIA_128_CBC_SHA256 (0xc094)" },
                { 0xc095, "TLS_PSK_WITH_CAMELLIA_256_CBC_SHA384 (0xc095)" },
                { 0xc096, "TLS_DHE_PSK_WITH_CAMELLIA_128_CBC_SHA256 (0xc096)" },
                { 0xc097, "TLS_DHE_PSK_WITH_CAMELLIA_256_CBC_SHA384 (0xc097)" },
                { 0xc098, "TLS_RSA_PSK_WITH_CAMELLIA_128_CBC_SHA256 (0xc098)" },
                { 0xc099, "TLS_RSA_PSK_WITH_CAMELLIA_256_CBC_SHA384 (0xc099)" },
                { 0xc09a, "TLS_ECDHE_PSK_WITH_CAMELLIA_128_CBC_SHA256 (0xc09a)" },
                { 0xc09b, "TLS_ECDHE_PSK_WITH_CAMELLIA_256_CBC_SHA384 (0xc09b)" },
                { 0xc09c, "TLS_RSA_WITH_AES_128_CCM (0xc09c)" },
                { 0xc09d, "TLS_RSA_WITH_AES_256_CCM (0xc09d)" },
                { 0xc09e, "TLS_DHE_RSA_WITH_AES_128_CCM (0xc09e)" },
                { 0xc09f, "TLS_DHE_RSA_WITH_AES_256_CCM (0xc09f)" },
                { 0xc0a0, "TLS_RSA_WITH_AES_128_CCM_8 (0xc0a0)" },
                { 0xc0a1, "TLS_RSA_WITH_AES_256_CCM_8 (0xc0a1)" },
                { 0xc0a2, "TLS_DHE_RSA_WITH_AES_128_CCM_8 (0xc0a2)" },
                { 0xc0a3, "TLS_DHE_RSA_WITH_AES_256_CCM_8 (0xc0a3)" },
                { 0xc0a4, "TLS_PSK_WITH_AES_128_CCM (0xc0a4)" },
                { 0xc0a5, "TLS_PSK_WITH_AES_256_CCM (0xc0a5)" },
                { 0xc0a6, "TLS_DHE_PSK_WITH_AES_128_CCM (0xc0a6)" },
                { 0xc0a7, "TLS_DHE_PSK_WITH_AES_256_CCM (0xc0a7)" },
                { 0xc0a8, "TLS_PSK_WITH_AES_128_CCM_8 (0xc0a8)" },
                { 0xc0a9, "TLS_PSK_WITH_AES_256_CCM_8 (0xc0a9)" },
                { 0xc0aa, "TLS_PSK_DHE_WITH_AES_128_CCM_8 (0xc0aa)" },
                { 0xc0ab, "TLS_PSK_DHE_WITH_AES_256_CCM_8 (0xc0ab)" },
                { 0xc0ac, "TLS_ECDHE_ECDSA_WITH_AES_128_CCM (0xc0ac)" },
                { 0xc0ad, "TLS_ECDHE_ECDSA_WITH_AES_256_CCM (0xc0ad)" },
                { 0xc0ae, "TLS_ECDHE_ECDSA_WITH_AES_128_CCM_8 (0xc0ae)" },
                { 0xc0af, "TLS_ECDHE_ECDSA_WITH_AES_256_CCM_8 (0xc0af)" },
                { 0xcc13, "TLS_ECDHE_RSA_WITH_CHACHA20_POLY1305_SHA256 (0xcc13)" },
                { 0xcc14, "TLS_ECDHE_ECDSA_WITH_CHACHA20_POLY1305_SHA256 (0xcc14)" },
                { 0xcc15, "TLS_DHE_RSA_WITH_CHACHA20_POLY1305_SHA256 (0xcc15)" },
                { 0xfefe, "SSL_RSA_FIPS_WITH_DES_CBC_SHA (0xfefe)" },
                { 0xfeff, "SSL_RSA_FIPS_WITH_3DES_EDE_CBC_SHA (0xfeff)" },
                { 0xffe0, "SSL_RSA_FIPS_WITH_3DES_EDE_CBC_SHA (0xffe0)" },
                { 0xffe1, "SSL_RSA_FIPS_WITH_DES_CBC_SHA (0xffe1)" },
                { 0x010080, "SSL2_RC4_128_WITH_MD5 (0x010080)" },
                { 0x020080, "SSL2_RC4_128_EXPORT40_WITH_MD5 (0x020080)" },
                { 0x030080, "SSL2_RC2_128_CBC_WITH_MD5 (0x030080)" },
                { 0x040080, "SSL2_RC2_128_CBC_EXPORT40_WITH_MD5 (0x040080)" },
                { 0x050080, "SSL2_IDEA_128_CBC_WITH_MD5 (0x050080)" },
                { 0x060040, "SSL2_DES_64_CBC_WITH_MD5 (0x060040)" },
                { 0x0700c0, "SSL2_DES_192_EDE3_CBC_WITH_MD5 (0x0700c0)" },
                { 0x1301, "TLS_AES_128_GCM_SHA256 (0x1301)" },
                { 0x1302, "TLS_AES_256_GCM_SHA384 (0x1302)" },
                { 0x1303, "TLS_CHACHA20_POLY1305_SHA256 (0x1303)" },
                { 0x1304, "TLS_AES_256_GCM_SHA384 (0x1304)" },
                { 0x1305, "TLS_AES_128_GCM_SHA256 (0x1305)" },
            };

            return table;
        }

        /// <summary>
        /// Registers the suite with the default minimum version 768. Used by the CBC and RC4
        /// registrations below that give no version.
        /// </summary>
        public CipherSuite(string name, int id, int keyExchange, int hashKind, string cipherName, int keyBits, int prfKind, int verifyLength)
            : this(name, id, keyExchange, hashKind, cipherName, keyBits, prfKind, verifyLength, true)
        {
        }

        /// <summary>
        /// Supplies the default minimum version 768. CreateCopy comes through here with register
        /// false, so every copy carries 768, whatever minimum its template had.
        /// </summary>
        public CipherSuite(string name, int id, int keyExchange, int hashKind, string cipherName, int keyBits, int prfKind, int verifyLength, bool register)
            : this(name, id, keyExchange, hashKind, cipherName, keyBits, prfKind, verifyLength, 768, register)
        {
        }

        /// <summary>
        /// Created by an instance initializer, so it exists before any constructor body writes into
        /// it, and every instance, including each copy, gets its own.
        /// </summary>
        private LegacyKeyDecoder.CipherState state = new LegacyKeyDecoder.CipherState();

        /// <summary>
        /// Stores the parameters and, when register is true, publishes the instance. A later suite
        /// with the same id overwrites suitesById[id]. The suite joins suiteList only when its id
        /// fits in two bytes: id 0xc02f is listed, while an id such as 0x010080 would be findable
        /// by id but never listed.
        /// </summary>
        public CipherSuite(
            string name, int id, int keyExchange, int hashKind, string cipherName, int keyBits, int prfKind, int verifyLength, int minVersion,
            bool register)
        {
            this.name = name;

            this.state.f = id;
            this.state.M = keyExchange;
            this.state.y = hashKind;
            this.prfKind = prfKind;
            this.state.c = verifyLength;
            this.cipherName = cipherName;
            // Key length in bytes, by integer division: 128 gives 16, 192 gives 24, 256 gives 32,
            // and the 40-bit export suites get 5.
            this.state.E = keyBits / 8;
            this.minVersion = minVersion;
            if (register)
            {
                CipherSuite.suitesById[id] = this;
                // 16711680 is 0xFF0000, so only ids below 0x10000 reach suiteList, which feeds
                // FilterSuiteIds, FindByName and FindIndexByName.
                if ((id & 16711680) == 0)
                {
                    // Registration order becomes suiteList order, which is the textual order of
                    // the static suite fields below.
                    SequencePipeline.AddUnique<object, ArrayList>(CipherSuite.suiteList, this, 605, 'ɾ');
                }
            }
        }

        /// <summary>
        /// Builds this instance's cipher and HMAC, and must run before keys are set or data is
        /// transformed. CreateCopy calls it; the registered template instances are never
        /// initialized here.
        /// </summary>
        public void Initialize()
        {
            // CryptoHelpers.w receives the suite's algorithm name, such as "AES", "3DES", "DES",
            // "RC4", "AES-GCM" or "CHACHA20-POLY1305". A null result aborts with a
            // CryptographicException naming it, before mac is created.
            this.cipher = CryptoHelpers.w(this.cipherName);
            if (this.cipher == null)
            {
                throw new CryptographicException("Cipher Algorithm '" + this.cipherName +
                                                 "' not supported");
            }
            // Non-AEAD ciphers are switched to CBC with no padding, so callers of Encrypt and
            // Decrypt hand in data already padded to whole blocks. AEAD algorithms keep their own
            // mode.
            if (!IsAead())
            {
                this.cipher.Mode = CipherMode.CBC;
                this.cipher.Padding = PaddingMode.None;
            }
            // For any hash kind other than 1 to 4, mac stays null, and GetHashSize, SetMacKey and
            // ComputeMac then throw NullReferenceException.
            this.mac = CreateMacAlgorithm();
        }

        /// <summary>
        /// Returns the algorithm name, not the suite name that ToString prints.
        /// </summary>
        public string GetName()
        {
            return this.cipherName;
        }

        public int GetHashSize()
        {
            // HMAC output in bytes; a HashSize of 256 bits gives 32.
            var size = this.mac.HashSize / 8;
            return size;
        }

        /// <summary>
        /// Returns the value CryptoInfoReader.GetBlockSize reports for the cipher, not the key
        /// length, which comes from GetKeyLength. GetTagSize divides it by 8, so it is treated as a
        /// bit count.
        /// </summary>
        public int GetKeySize()
        {
            var size = CryptoInfoReader.GetBlockSize<SymmetricAlgorithm>(this.cipher, 495, 484);
            return size;
        }

        /// <summary>
        /// Key length in bytes, derived from keyBits in the constructor, for example 16 for a
        /// 128-bit suite.
        /// </summary>
        public int GetKeyLength()
        {
            var length = this.state.E;
            return length;
        }

        /// <summary>
        /// Suites with export codes 2, 6, 8 and 10 get a fixed size: 8 when the comparison of
        /// cipherName with "DES" holds, otherwise 16. All other suites reuse the key length in
        /// bytes, so an AES-256 suite gives 32.
        /// </summary>
        public int GetIvSize()
        {
            int size;
            if (IsFixedDhKeyExchange())
            {
                size = CharsetComparer.y<string, string>(this.cipherName, "DES", 'Π', 995) ? 8 : 16;
            }
            else
            {
                size = GetKeyLength();
            }

            return size;
        }

        public int GetTagSize()
        {
            int size;
            // 4865 to 4867 are 0x1301 to 0x1303, the three suites registered with minimum version
            // 772, which get 12. Other suites use the GetKeySize value divided by 8, so 128 gives
            // 16.
            if (this.state.f == 4865 || this.state.f == 4866 || this.state.f == 4867)
            {
                size = 12;
            }
            else
            {
                size = this.GetKeySize() / 8;
            }

            return size;
        }

        /// <summary>
        /// Key-exchange code from the constructor; GetAuthAlgorithm and the predicates further down
        /// interpret it.
        /// </summary>
        public int GetKeyExchange()
        {
            var keyExchange = this.state.M;
            return keyExchange;
        }

        /// <summary>
        /// Groups key-exchange codes into labels. In the registrations, 1 and 2 go with RSA suites;
        /// 3, 4, 13 and 14 with fixed DH and ECDH; 5 to 8, 11 and 12 with DHE and ECDHE; and 9, 10
        /// and 15 with anon suites. Code 0, used by the three 772 suites, falls to the default and
        /// yields null.
        /// </summary>
        public string GetAuthAlgorithm()
        {
            string algorithm;
            switch (GetKeyExchange())
            {
                case 1:
                case 2:
                    algorithm = "RSA";
                    break;

                case 3:
                case 4:
                case 13:
                case 14:
                    algorithm = "DH";
                    break;

                case 5:
                case 6:
                case 7:
                case 8:
                case 11:
                case 12:
                    algorithm = "DH Ephemeral";
                    break;

                case 9:
                case 10:
                case 15:
                    algorithm = "DH Anonymous";
                    break;

                default:
                    algorithm = null;
                    break;
            }

            return algorithm;
        }

        /// <summary>
        /// A null or empty iv leaves the cipher's current IV untouched, while the key is always
        /// replaced. The cipher must exist, so Initialize comes first.
        /// </summary>
        public void SetKeyAndIv(byte[] key, byte[] iv)
        {
            if (!(iv == null || iv.Length <= 0))
            {
                this.cipher.IV = iv;
            }

            this.cipher.Key = key;
        }

        public byte[] GetKey() => this.cipher.Key;

        /// <summary>
        /// Keys the HMAC and keeps the same array in macKey for GetSessionKey. Needs mac, so
        /// Initialize must have run.
        /// </summary>
        public void SetMacKey(byte[] key)
        {
            this.mac.Key = key;
            this.macKey = key;
        }

        /// <summary>
        /// Kept in state, separate from the cipher's IV; SetKeyAndIv neither reads nor writes it.
        /// </summary>
        public void SetIv(byte[] iv) => this.state.b = iv;

        public byte[] GetIv() => this.state.b;

        /// <summary>
        /// 16 for AEAD ciphers and 0 otherwise. GetTagSize computes a separate value by its own
        /// rule.
        /// </summary>
        public int GetAuthTagLength() => IsAead() ? 16 : 0;

        /// <summary>
        /// Returns whatever SetMacKey last stored, or null if it was never called.
        /// </summary>
        public byte[] GetSessionKey() => this.macKey;

        /// <summary>
        /// A type test on the live cipher, so it is false until Initialize has built one.
        /// </summary>
        public bool IsRc4() => this.cipher is CultureNameProvider;

        /// <summary>
        /// Also a type test, false while cipher is null. Initialize consults it only after
        /// assigning cipher, so the CBC setup sees the real algorithm.
        /// </summary>
        public bool IsAead() => this.cipher is AeadBase;

        /// <summary>
        /// Creates the transform on first use and caches it in state.j. Later calls return that
        /// same instance; nothing in this class clears the cache, so the first call fixes which
        /// transform is used.
        /// </summary>
        public ICryptoTransform GetDecryptor()
        {
            if (this.state.j == null)
            {
                this.state.j = (ICryptoTransform)ContextHandshake.CreateTransform<SymmetricAlgorithm>(this.cipher, '½', 194);
            }
            return (ICryptoTransform)this.state.j;
        }

        /// <summary>
        /// Same lazy caching as GetDecryptor, held in state.O. UpdateAuthData casts the result to
        /// FeedbackTransformBase, so for AEAD suites it must be of that type or the cast throws
        /// InvalidCastException.
        /// </summary>
        public ICryptoTransform GetEncryptor()
        {
            if (this.state.O == null)
            {
                this.state.O = (ICryptoTransform)IdeaEncryptor.CreateDecryptorFrom<SymmetricAlgorithm>(this.cipher, 'L', 12);
            }
            return (ICryptoTransform)this.state.O;
        }

        /// <summary>
        /// Hash kind 1 selects the 48-byte arrays and any other kind the 40-byte ones; the same
        /// rule applies to GetServerPad.
        /// </summary>
        public byte[] GetClientPad() => this.state.y == 1 ? CipherSuite.Md5InnerPad : CipherSuite.Sha1InnerPad;

        public byte[] GetServerPad() => this.state.y == 1 ? CipherSuite.Md5OuterPad : CipherSuite.Sha1OuterPad;

        /// <summary>
        /// Kind 5 has a name here even though CreateHmac builds no HMAC for it; unknown kinds give
        /// null.
        /// </summary>
        public string GetHashName()
        {
            string hashName;
            switch (this.state.y)
            {
                case 1: hashName = "MD5"; break;

                case 2: hashName = "SHA1"; break;

                case 3: hashName = "SHA256"; break;

                case 4: hashName = "SHA384"; break;

                case 5: hashName = "SHA512"; break;

                default: hashName = null; break;
            }
            return hashName;
        }

        public int GetHashKind() => this.state.y;

        /// <summary>
        /// One-shot HMAC over the whole array with the key last set through SetMacKey.
        /// </summary>
        public byte[] ComputeMac(byte[] data)
        {
            byte[] hash = this.mac.ComputeHash(data);
            return hash;
        }

        /// <summary>
        /// Affects only AEAD suites. A non-empty authData primes the encryptor's counter with key,
        /// iv and that data. A null or empty authData primes the decryptor with key and iv instead.
        /// Both branches pass the same 128 argument, and both casts throw InvalidCastException if
        /// the cached transforms have other types.
        /// </summary>
        public void UpdateAuthData(byte[] key, byte[] iv, byte[] authData)
        {
            if (!IsAead())
            {
                return;
            }

            if (!(authData == null || authData.Length <= 0))
            {
                var encryptor = (FeedbackTransformBase)this.GetEncryptor();
                encryptor.InitializeCounter(key, iv, authData, 128);
            }
            else
            {
                var decryptor = (ModeTransformBase)this.GetDecryptor();
                decryptor.PrepareCounter(key, iv, 128);
            }
        }

        /// <summary>
        /// Works in place: output starts as the caller's array, so TransformBlock overwrites the
        /// input. For AEAD ciphers, the output of an empty TransformFinalBlock and the value from
        /// the transform's b() are appended after the transformed bytes, making a new, longer
        /// array.
        /// </summary>
        public byte[] Decrypt(byte[] data)
        {
            ICryptoTransform transform = this.GetDecryptor();
            byte[] output = data;
            transform.TransformBlock(data, 0, data.Length, output, 0);
            if (IsAead())
            {
                // Flushing with an empty final block makes the transform emit whatever it still
                // holds; non-AEAD paths skip this and return the same array they received.
                byte[] final = transform.TransformFinalBlock(ConfigurableBase.EmptyBytes, 0, 0);
                output = TlsUtilities.ConcatThreeBytes(output, final,
                                                       ((IAuthenticatedTransform)transform).b());
            }

            return output;
        }

        /// <summary>
        /// Like Decrypt, it overwrites the caller's array. For AEAD ciphers, the output of an empty
        /// TransformFinalBlock is appended, so the result is longer than the input.
        /// </summary>
        public byte[] Encrypt(byte[] data)
        {
            ICryptoTransform transform = this.GetEncryptor();
            byte[] output = data;
            transform.TransformBlock(data, 0, data.Length, output, 0);
            if (IsAead())
            {
                byte[] final = transform.TransformFinalBlock(ConfigurableBase.EmptyBytes, 0, 0);
                output = TlsUtilities.ConcatBytes(output, final);
            }

            return output;
        }

        /// <summary>
        /// Wire id from the constructor, the same number used as the key in suitesById.
        /// </summary>
        public int GetSuiteId() => this.state.f;

        /// <summary>
        /// Codes 9, 10 and 15, which the registrations use only for anon-named suites.
        /// </summary>
        public bool IsAnonymous() => this.state.M == 9 || this.state.M == 10 || this.state.M == 15;

        /// <summary>
        /// Codes SelectSuite pairs with key algorithm 1: codes 1 and 2, plus the RSA-named fixed
        /// DH, DHE, ECDHE and ECDH codes 4, 7, 8, 12 and 14.
        /// </summary>
        public bool IsRsaKeyExchange() => this.state.M == 1 || this.state.M == 2 || this.state.M == 4 || this.state.M == 7 || this.state.M == 8 || this.state.M == 14 || this.state.M == 12;

        /// <summary>
        /// Codes 3, 5 and 6, the DSS-named fixed and ephemeral DH suites; SelectSuite pairs them
        /// with key algorithm 2.
        /// </summary>
        public bool IsDhKeyExchange() => this.state.M == 3 || this.state.M == 5 || this.state.M == 6;

        /// <summary>
        /// Codes 2, 6, 8 and 10 are exactly the EXPORT-named suites in the registrations. When
        /// allowExport is false, FilterSuiteIds and SelectSuite drop these, and GetIvSize gives
        /// them a fixed size.
        /// </summary>
        public bool IsFixedDhKeyExchange() => this.state.M == 2 || this.state.M == 8 || this.state.M == 6 || this.state.M == 10;

        /// <summary>
        /// Any elliptic-curve code from 11 to 15, ephemeral or fixed; SelectSuite requires this for
        /// key algorithm 3.
        /// </summary>
        public bool IsDiffieHellman() => this.IsEcdheKeyExchange() || this.IsEcdhFixed();

        /// <summary>
        /// Fixed ECDH codes 13 to 15. SelectSuite accepts these only when the certificate's curve
        /// is among the offered groups.
        /// </summary>
        public bool IsEcdhFixed() => this.state.M == 13 || this.state.M == 14 || this.state.M == 15;

        /// <summary>
        /// Ephemeral elliptic-curve codes 11 and 12, which need no curve match with the
        /// certificate.
        /// </summary>
        public bool IsEcdheKeyExchange() => this.state.M == 11 || this.state.M == 12;

        /// <summary>
        /// Splits the ';' list with trimming and looks for an exact match. Array.IndexOf uses
        /// string equality, which is case-sensitive, so "tls_rsa_with_aes_128_cbc_sha" would not
        /// match a registered upper-case name.
        /// </summary>
        public bool ContainsName(string names) =>
            Array.IndexOf(CertificateCodec.SplitStringTrimmed(names, ";", true), this.name) >= 0;

        /// <summary>
        /// Only version 771 and versions that TlsContext.IsTls13Version accepts yield prfKind,
        /// which is 1 or 2 in the registrations; every other version gets 0. The version is masked
        /// to 16 bits and cast to short before the test, so 772 passes through as 772.
        /// </summary>
        public int GetPriority(int version)
            => version != 771 && !TlsContext.IsTls13Version((short)(version & 0xFFFF)) ?
                       0 :
                       this.prfKind;

        /// <summary>
        /// Returns the constructor's verifyLength argument: 12 for every registration except the
        /// three 772 suites, which pass 0.
        /// </summary>
        public int GetMacCode() => this.state.c;

        /// <summary>
        /// Linear search of suiteList using CertificateCodec.EqualsIgnoreCase. It returns the
        /// matching suite's id rather than its position, so "TLS_RSA_WITH_AES_128_CBC_SHA" gives
        /// 47, and -1 when nothing matches. Suites that were never listed, such as copies or
        /// three-byte ids, are not found.
        /// </summary>
        public static int FindIndexByName(string name)
        {
            var index = 0;
            while (index < CipherSuite.suiteList.GetCount() &&
                   !CertificateCodec.EqualsIgnoreCase(((CipherSuite)CipherSuite.suiteList.GetItem(index)).name,
                                                      name))
            {
                index++;
            }

            // index reaches the count only when the loop ran past the last entry without a match.
            if (index < CipherSuite.suiteList.GetCount())
            {
                return ((CipherSuite)CipherSuite.suiteList.GetItem(index)).state.f;
            }
            return -1;
        }

        /// <summary>
        /// Turns a ';' list of names into ids, then narrows it. A "*" anywhere keeps every listed
        /// suite in registration order and ignores the names. Otherwise, the result follows the
        /// caller's name order and unknown names vanish. Export-coded suites go when allowExport is
        /// false. A final pass removes suites above maxVersion and, in mode 12288, those below 772.
        /// </summary>
        public static int[] FilterSuiteIds(string names, int maxVersion, bool allowExport, int mode)
        {
            var suites = new BracketList();

            // Starting set of every registered suite; it survives only when names contains "*".
            for (var i = 0; i < CipherSuite.suiteList.GetCount(); i++)
            {
                SequencePipeline.AddUnique<object, ArrayList>(suites, CipherSuite.suiteList.GetItem(i), 688, 'ʓ');
            }

            // A -1 from the "*" search means the set is rebuilt from the listed names alone,
            // replacing the full starting set.
            if (GcmAes.GcmEncryptor.FindSubstringIndex<string, string>(names, "*", 483, 384) == -1)
            {
                var parts = CertificateCodec.SplitStringTrimmed(names, ";", true);
                suites = new BracketList();

                for (var i = 0; i < parts.Length; i++)
                {
                    // FindByName gives the first listed suite that matches, or null for an
                    // unregistered name, which is then skipped.
                    var item = CipherSuite.FindByName(parts[i]);
                    if (item != null)
                    {
                        SequencePipeline.AddUnique<object, ArrayList>(suites, item, 944, 'Γ');
                    }
                }
            }

            // Filtering builds a fresh list rather than removing in place, so the surviving suites
            // keep their order.
            if (!allowExport)
            {
                var all = suites;
                suites = new BracketList();
                for (var i = 0; i < all.GetCount(); i++)
                {
                    var suite = (CipherSuite)all.GetItem(i);
                    if (!suite.IsFixedDhKeyExchange())
                    {
                        SequencePipeline.AddUnique<object, ArrayList>(suites, suite, 854, '͵');
                    }
                }
            }

            // Walks backwards so RemoveAt never shifts entries not yet visited. With maxVersion
            // 771, the three 772 suites go. Adding mode 12288 also removes every suite below 772,
            // so that combination yields an empty array.
            for (var i = suites.GetCount() - 1; i >= 0; --i)
            {
                var suite = (CipherSuite)suites.GetItem(i);
                if (suite.minVersion > maxVersion)
                {
                    suites.RemoveAt(i);
                    continue;
                }

                // Outside mode 12288, or for a suite at 772 or above, the suite stays.
                if (mode != 12288 ||
                    suite.minVersion >= 772)
                {
                    continue;
                }

                suites.RemoveAt(i);
            }

            // Ids come out in the order of the surviving list, which is the negotiation preference
            // order.
            var ids = new int[suites.GetCount()];
            for (var i = 0; i < ids.Length; i++)
            {
                ids[i] = ((CipherSuite)suites.GetItem(i)).state.f;
            }

            return ids;
        }

        /// <summary>
        /// Returns a fresh, initialized, unregistered copy of the suite registered under id, or
        /// null if none is registered. Callers can key and use the copy without touching the
        /// template in suitesById.
        /// </summary>
        public static CipherSuite FindSuite(int id)
        {
            var suite = (CipherSuite)CipherSuite.suitesById[id];
            CipherSuite copy;
            if (suite != null)
            {
                copy = suite.CreateCopy();
            }
            else
            {
                copy = null;
            }

            return copy;
        }

        /// <summary>
        /// Picks the first suite, in the peer's offered order, that passes every filter, so that
        /// order decides rather than suiteList. allowed is a ';' name list, or contains "*" to
        /// allow any. Anonymous suites qualify without a certificate; other suites need a
        /// certificate whose key algorithm fits their key exchange. Returns the registered template
        /// itself, which is uninitialized, unlike FindSuite's copies, or null when nothing fits.
        /// </summary>
        public static CipherSuite SelectSuite(int[] offered, StoreCertificate certificate, BracketList groups, string allowed,
                                              bool excludeAnonymous, bool allowExport, bool tls13)
        {
            var anyAllowed = GcmAes.GcmEncryptor.FindSubstringIndex<string, string>(allowed, "*", 856, 827) >= 0;
            var candidates = new BracketList();
            var curveIndex = -1;
            // For key algorithm 3, the key from KeyConverter.ExtractEcKey is mapped through
            // EcdhKeyExchange.ConvertEccToIndex. For any other certificate, curveIndex stays -1.
            if (certificate != null && certificate.GetKeyAlgorithm() == 3)
            {
                curveIndex = EcdhKeyExchange.ConvertEccToIndex(((DsaKeyBlob)KeyConverter.ExtractEcKey(certificate)).Version);
            }

            var hasEccGroup = false;
            var hasCertificateCurve = false;
            var g = 0;
            // Scans the peer's groups once. hasEccGroup is set if at.fi returns true for any
            // group, and hasCertificateCurve if any group equals curveIndex. A null groups list
            // leaves both false, which later rules out every key-algorithm-3 pairing.
            while (groups != null && g < groups.GetCount())
            {
                var group = (int)groups.GetItem(g);
                if (at.fi(group))
                {
                    hasEccGroup = true;
                }

                if (group == curveIndex)
                {
                    hasCertificateCurve = true;
                }

                g++;
            }

            for (var i = 0; i < offered.Length; i++)
            {
                // Ids this class never registered are skipped silently.
                var suite = (CipherSuite)CipherSuite.suitesById[offered[i]];
                if (suite == null)
                {
                    continue;
                }

                if (!allowExport && suite.IsFixedDhKeyExchange())
                {
                    continue;
                }

                // Without "*" in allowed, the suite's exact name must appear in the list; see
                // ContainsName.
                if (!anyAllowed && !suite.ContainsName(allowed))
                {
                    continue;
                }

                // Anonymous suites are taken at once when permitted. When excludeAnonymous is true
                // they fall through, and with the registrations below no later branch accepts
                // codes 9, 10 or 15.
                if (suite.IsAnonymous() && !excludeAnonymous)
                {
                    SequencePipeline.AddUnique<object, ArrayList>(candidates, suite, 207, 'ì');
                    continue;
                }

                // From here on, a certificate is required, so a null certificate admits only
                // anonymous suites.
                if (certificate == null)
                {
                    continue;
                }

                // With tls13, a 772 suite needs only a certificate, whatever its key algorithm.
                if (tls13 && suite.minVersion == 772)
                {
                    SequencePipeline.AddUnique<object, ArrayList>(candidates, suite, 1001, 'ϊ');
                    continue;
                }

                // Key algorithm 1 pairs with IsRsaKeyExchange codes, and key algorithm 2 with
                // IsDhKeyExchange codes.
                if (certificate.GetKeyAlgorithm() == 1 && suite.IsRsaKeyExchange())
                {
                    SequencePipeline.AddUnique<object, ArrayList>(candidates, suite, 43, '\u0008');
                    continue;
                }

                if (certificate.GetKeyAlgorithm() == 2 && suite.IsDhKeyExchange())
                {
                    SequencePipeline.AddUnique<object, ArrayList>(candidates, suite, 427, 'ƈ');
                    continue;
                }

                // Key algorithm 3 needs an elliptic-curve, non-anonymous suite and at least one
                // group that at.fi accepted.
                if (certificate.GetKeyAlgorithm() != 3 || !suite.IsDiffieHellman() || suite.IsAnonymous() || !hasEccGroup)
                {
                    continue;
                }

                // Fixed ECDH additionally needs the certificate's own curve among the groups;
                // ECDHE suites skip this check.
                if (suite.IsEcdhFixed() && !hasCertificateCurve)
                {
                    continue;
                }

                SequencePipeline.AddUnique<object, ArrayList>(candidates, suite, 664, 'ʻ');
            }

            // The first candidate wins because candidates keep the offered order; an empty list
            // gives null.
            var selected = candidates.GetCount() <= 0 ?
                               null :
                               (CipherSuite)candidates.GetItem(0);
            return selected;
        }

        /// <summary>
        /// Suite name followed by the id, formatted by CertificateCodec.EncodeLongWithFlag, inside
        /// " (0x...)".
        /// </summary>
        public override string ToString() => this.name + " (0x" + CertificateCodec.EncodeLongWithFlag((long)this.state.f, 2, false) + ")";

        /// <summary>
        /// Rebuilds the suite from its stored parameters with register false, so the copy never
        /// displaces the template in suitesById or suiteList, then initializes it. keyBits is
        /// recovered as state.E * 8, so 16 gives back 128 and 5 gives back 40. minVersion is not
        /// passed and falls back to 768.
        /// </summary>
        public CipherSuite CreateCopy()
        {
            var copy =
                new CipherSuite(this.name, this.state.f, this.state.M, this.state.y, this.cipherName, this.state.E * 8, this.prfKind,
                                this.state.c, false);
            copy.Initialize();
            return copy;
        }

        /// <summary>
        /// Wraps CreateHmac for this suite's hash kind; the result is null for kinds outside 1 to
        /// 4.
        /// </summary>
        public HmacBase CreateMacAlgorithm()
        {
            KeyedHashAlgorithm hmac = CipherSuite.CreateHmac(this.state.y);
            return (HmacBase)hmac;
        }

        /// <summary>
        /// Builds a new HMAC object on every call, for kinds 1 to 4 in the order of the MD5, SHA-1,
        /// SHA-256 and SHA-384 classes. Any other kind yields null: ComputeHash then throws
        /// NullReferenceException, while ComputePrf wraps the failure in HttpOpsException.
        /// </summary>
        private static HmacBase CreateHmac(int kind)
        {
            KeyedHashAlgorithm hmac;
            switch (kind)
            {
                case 1: hmac = new HmacMd5(); break;

                case 2: hmac = new HmacSha1(); break;

                case 3: hmac = new HmacSha256(); break;

                case 4: hmac = new HmacSha384(); break;

                default: hmac = null; break;
            }

            return hmac as HmacBase;
        }

        /// <summary>
        /// Returns the first suiteList entry whose name CharsetComparer.y matches, or null when
        /// none does.
        /// </summary>
        private static CipherSuite FindByName(string name)
        {
            var index = 0;
            while (index < CipherSuite.suiteList.GetCount())
            {
                var suite = (CipherSuite)CipherSuite.suiteList.GetItem(index);
                if (CharsetComparer.y<string, string>(name, suite.name, 'Ƈ', 452))
                {
                    return suite;
                }

                index++;
            }

            return null;
        }

        /// <summary>
        /// One-shot keyed hash with a fresh HMAC per call, so separate calls share no hashing
        /// state.
        /// </summary>
        public static byte[] ComputeHash(int kind, byte[] key, byte[] data)
        {
            HmacBase hmac = CipherSuite.CreateHmac(kind);
            hmac.SetKey(key);
            var hash = hmac.ComputeHash(data);
            return hash;
        }

        /// <summary>
        /// Expands secret into length bytes by chained HMAC blocks, T(n) = HMAC(secret, T(n-1) ||
        /// seed || n) with T(0) empty, the HKDF-Expand construction. Example with kind 3, whose
        /// blocks are 32 bytes, and length 42: iterations is 42, block 1 gives 32 bytes, block 2
        /// brings the total to 64, the loop breaks, and the first 42 bytes are returned.
        /// </summary>
        public static byte[] ComputePrf(int kind, byte[] secret, byte[] seed, int length)
        {
            byte[] result;
            try
            {
                HmacBase hmac = CipherSuite.CreateHmac(kind);
                var iterations = length;
                // iterations is at least max(length, hash size). That is always enough blocks,
                // since each block adds a whole hash's worth of bytes.
                if (hmac.HashSize / 8 > iterations)
                {
                    iterations = hmac.HashSize / 8;
                }
                // A length of zero or less becomes one hash size, because iterations already holds
                // the hash size in that case.
                if (length <= 0)
                {
                    length = iterations;
                }
                var output = new ByteBuffer();
                var previous = new byte[0];
                var counter = 1;
                while (counter <= iterations)
                {
                    // A new HMAC per block, keyed again with secret, so no hashing state carries
                    // from one block into the next.
                    hmac = CipherSuite.CreateHmac(kind);
                    hmac.SetKey(secret);
                    var block = new ByteBuffer(previous);
                    block.AppendAll(seed);
                    // Only the low byte of the counter is appended, 1 for the first block.
                    block.AppendByte((byte)(counter & 255));
                    byte[] digest = hmac.ComputeHash(block.ToArray());
                    output.AppendAll(digest);
                    // Stops as soon as the buffer holds length bytes, so no extra block is
                    // computed.
                    if (output.Count() >= length)
                    {
                        break;
                    }

                    previous = digest;
                    counter++;
                }

                // The last block can overshoot length; the slice trims the output to exactly
                // length bytes.
                result = output.Slice(0, length);
            }
            catch (Exception ex)
            {
                // Any failure, including a null HMAC for an unmapped kind, surfaces as
                // HttpOpsException wrapping the cause.
                throw new HttpOpsException(ex);
            }
            return result;
        }

        /// <summary>
        /// Builds the labelled seed: the output length as a 16-bit value, one length byte covering
        /// prefix plus label, the prefix and label bytes, then one length byte and the context.
        /// This matches the TLS 1.3 HkdfLabel layout. Example: length 32, a 6-byte prefix, a 3-byte
        /// label and an empty context give 2 + 1 + 9 + 1 + 0 = 13 bytes.
        /// </summary>
        public static byte[] BuildPrfSeed(byte[] label, int length, byte[] context, byte[] prefix)
        {
            var buffer = new PacketBuffer();
            buffer.WriteInt16(length);
            buffer.WriteIntAsByte(prefix.Length + label.Length);
            buffer.WriteBytes(prefix);
            buffer.WriteBytes(label);
            buffer.WriteIntAsByte(context.Length);
            buffer.WriteBytes(context);
            byte[] seed = buffer.ToArray();
            return seed;
        }

        /// <summary>
        /// The same length goes into the seed and bounds the expansion, so the requested size and
        /// the size bound into the seed always agree.
        /// </summary>
        public static byte[] ComputePrfWithSeed(int kind, byte[] secret, byte[] label, byte[] context, int length,
                                                byte[] prefix)
        {
            byte[] seed = CipherSuite.BuildPrfSeed(label, length, context, prefix);
            byte[] result = CipherSuite.ComputePrf(kind, secret, seed, length);
            return result;
        }

        /// <summary>
        /// The output length is the HMAC size for kind, for example 32 bytes when its HashSize is
        /// 256 bits. A throwaway HMAC is created only to read that size.
        /// </summary>
        public static byte[] ComputeVerifyData(int kind, byte[] secret, byte[] label, byte[] context, byte[] prefix)
        {
            byte[] result =
                CipherSuite.ComputePrfWithSeed(kind, secret, label, context,
                                               CipherSuite.CreateHmac(kind).HashSize / 8, prefix);
            return result;
        }

        /// <summary>
        /// Covers 0xc001 to 0xc019 and 0xc023 to 0xc032, which also include the fixed-ECDH and
        /// ECDH_anon ids in the name table. It leaves out 0xc01a to 0xc022 and everything from
        /// 0xc033 upward.
        /// </summary>
        public static bool IsEcdheSuiteId(int id) => id >= 49153 && id <= 49177 || id >= 49187 && id <= 49202;

        /// <summary>
        /// Returns true on the first entry inside those ranges, and false for an empty list.
        /// Entries must be boxed ints, or the cast throws InvalidCastException.
        /// </summary>
        public static bool ContainsEcdheSuite(BracketList ids)
        {
            var index = 0;
            while (index < ids.GetCount())
            {
                if (CipherSuite.IsEcdheSuiteId((int)ids.GetItem(index)))
                {
                    return true;
                }

                index++;
            }

            return false;
        }

        /// <summary>
        /// Static initializers run in textual order, so suitesById and suiteList must stay above
        /// the suite fields below. Every registering constructor writes into them, and moving them
        /// down would leave them null during registration.
        /// </summary>
        private static Hashtable suitesById = new Hashtable();
        private static BracketList suiteList = new BracketList();
        /// <summary>
        /// Built once during type initialization, for LookupName.
        /// </summary>
        private static Hashtable suiteNames = CipherSuite.BuildSuiteTable();
        /// <summary>
        /// 48 bytes, each 54 (0x36); GetClientPad returns it for hash kind 1.
        /// </summary>
        public static byte[] Md5InnerPad = { 54, 54, 54, 54, 54, 54, 54, 54,
                                             54, 54, 54, 54, 54, 54, 54, 54,
                                             54, 54, 54, 54, 54, 54, 54, 54,
                                             54, 54, 54, 54, 54, 54, 54, 54,
                                             54, 54, 54, 54, 54, 54, 54, 54,
                                             54, 54, 54, 54, 54, 54, 54, 54 };
        /// <summary>
        /// 40 bytes, each 54 (0x36); GetClientPad returns it for every hash kind other than 1.
        /// </summary>
        public static byte[] Sha1InnerPad = { 54, 54, 54, 54, 54, 54, 54, 54,
                                              54, 54, 54, 54, 54, 54, 54, 54,
                                              54, 54, 54, 54, 54, 54, 54, 54,
                                              54, 54, 54, 54, 54, 54, 54, 54,
                                              54, 54, 54, 54, 54, 54, 54, 54 };
        /// <summary>
        /// 48 bytes, each 92 (0x5C); GetServerPad returns it for hash kind 1.
        /// </summary>
        public static byte[] Md5OuterPad = { 92, 92, 92, 92, 92, 92, 92, 92,
                                             92, 92, 92, 92, 92, 92, 92, 92,
                                             92, 92, 92, 92, 92, 92, 92, 92,
                                             92, 92, 92, 92, 92, 92, 92, 92,
                                             92, 92, 92, 92, 92, 92, 92, 92,
                                             92, 92, 92, 92, 92, 92, 92, 92 };
        /// <summary>
        /// 40 bytes, each 92 (0x5C); GetServerPad returns it for every hash kind other than 1.
        /// </summary>
        public static byte[] Sha1OuterPad = { 92, 92, 92, 92, 92, 92, 92, 92,
                                              92, 92, 92, 92, 92, 92, 92, 92,
                                              92, 92, 92, 92, 92, 92, 92, 92,
                                              92, 92, 92, 92, 92, 92, 92, 92,
                                              92, 92, 92, 92, 92, 92, 92, 92 };
        /// <summary>
        /// The three suites with minimum version 772 use key-exchange code 0, so GetAuthAlgorithm
        /// gives null and no key-exchange predicate holds for them. SelectSuite admits them only
        /// through its tls13 branch. Declaration order from here on is suiteList order, which
        /// FilterSuiteIds returns for "*".
        /// </summary>
        internal static CipherSuite TlsAes128GcmSha256 = new CipherSuite(
            "TLS_AES_128_GCM_SHA256", 4865, 0, 3, "AES-GCM", 128, 1, 0, 772, true);
        internal static CipherSuite TlsAes256GcmSha384 = new CipherSuite(
            "TLS_AES_256_GCM_SHA384", 4866, 0, 4, "AES-GCM", 256, 2, 0, 772, true);
        internal static CipherSuite TlsChacha20Poly1305Sha256 = new CipherSuite(
            "TLS_CHACHA20_POLY1305_SHA256", 4867, 0, 3, "CHACHA20-POLY1305", 256, 1, 0, 772,
            true);
        /// <summary>
        /// DHE suites with SHA256 carry minimum version 771 and pass register explicitly through
        /// the ten-argument constructor.
        /// </summary>
        internal static CipherSuite TlsDheRsaWithAes256CbcSha256 = new CipherSuite(
            "TLS_DHE_RSA_WITH_AES_256_CBC_SHA256", 107, 7, 3, "AES", 256, 1, 12, 771, true);
        internal static CipherSuite TlsDheDssWithAes256CbcSha256 = new CipherSuite(
            "TLS_DHE_DSS_WITH_AES_256_CBC_SHA256", 106, 5, 3, "AES", 256, 1, 12, 771, true);
        /// <summary>
        /// Registrations without a version argument use the eight-argument constructor and get
        /// minimum version 768.
        /// </summary>
        internal static CipherSuite TlsDheRsaWithAes256CbcSha = new CipherSuite(
            "TLS_DHE_RSA_WITH_AES_256_CBC_SHA", 57, 7, 2, "AES", 256, 1, 12);
        internal static CipherSuite TlsDheDssWithAes256CbcSha =
            new CipherSuite("TLS_DHE_DSS_WITH_AES_256_CBC_SHA", 56, 5, 2, "AES", 256, 1,
                            12);
        internal static CipherSuite TlsDheRsaWithAes128CbcSha256 = new CipherSuite(
            "TLS_DHE_RSA_WITH_AES_128_CBC_SHA256", 103, 7, 3, "AES", 128, 1, 12, 771,
            true);
        internal static CipherSuite TlsDheDssWithAes128CbcSha256 = new CipherSuite(
            "TLS_DHE_DSS_WITH_AES_128_CBC_SHA256", 64, 5, 3, "AES", 128, 1, 12, 771, true);
        internal static CipherSuite TlsDheRsaWithAes128CbcSha =
            new CipherSuite("TLS_DHE_RSA_WITH_AES_128_CBC_SHA", 51, 7, 2, "AES", 128, 1,
                            12);
        internal static CipherSuite TlsDheDssWithAes128CbcSha =
            new CipherSuite("TLS_DHE_DSS_WITH_AES_128_CBC_SHA", 50, 5, 2, "AES", 128, 1,
                            12);
        /// <summary>
        /// 3DES suites pass 192 key bits, so GetKeyLength gives 24.
        /// </summary>
        internal static CipherSuite TlsDheRsaWith3desEdeCbcSha = new CipherSuite(
            "TLS_DHE_RSA_WITH_3DES_EDE_CBC_SHA", 22, 7, 2, "3DES", 192, 1, 12);
        internal static CipherSuite TlsDheDssWith3desEdeCbcSha = new CipherSuite(
            "TLS_DHE_DSS_WITH_3DES_EDE_CBC_SHA", 19, 5, 2, "3DES", 192, 1, 12);
        internal static CipherSuite TlsDheRsaWithDesCbcSha =
            new CipherSuite("TLS_DHE_RSA_WITH_DES_CBC_SHA", 21, 7, 2, "DES", 64, 1, 12);
        internal static CipherSuite TlsDheDssWithDesCbcSha =
            new CipherSuite("TLS_DHE_DSS_WITH_DES_CBC_SHA", 18, 5, 2, "DES", 64, 1, 12);
        /// <summary>
        /// Export DHE suites with codes 6 and 8 and 40-bit keys, so GetKeyLength gives 5;
        /// allowExport false removes them.
        /// </summary>
        internal static CipherSuite TlsDheDssExportWithDes40CbcSha = new CipherSuite(
            "TLS_DHE_DSS_EXPORT_WITH_DES40_CBC_SHA", 17, 6, 2, "DES", 40, 1, 12);
        internal static CipherSuite TlsDheRsaExportWithDes40CbcSha = new CipherSuite(
            "TLS_DHE_RSA_EXPORT_WITH_DES40_CBC_SHA", 20, 8, 2, "DES", 40, 1, 12);
        internal static CipherSuite TlsRsaWithAes256CbcSha256 = new CipherSuite(
            "TLS_RSA_WITH_AES_256_CBC_SHA256", 61, 1, 3, "AES", 256, 1, 12, 771, true);
        /// <summary>
        /// The name here is upper-case ANON while the display table spells it anon, so ContainsName
        /// needs this exact spelling.
        /// </summary>
        internal static CipherSuite TlsDhAnonWithAes256CbcSha256 = new CipherSuite(
            "TLS_DH_ANON_WITH_AES_256_CBC_SHA256", 109, 9, 3, "AES", 256, 1, 12, 771, true);
        internal static CipherSuite TlsRsaWithAes256CbcSha = new CipherSuite(
            "TLS_RSA_WITH_AES_256_CBC_SHA", 53, 1, 2, "AES", 256, 1, 12);
        internal static CipherSuite TlsDhAnonWithAes256CbcSha = new CipherSuite(
            "TLS_DH_ANON_WITH_AES_256_CBC_SHA", 58, 9, 2, "AES", 256, 1, 12);
        internal static CipherSuite TlsRsaWithAes128CbcSha256 = new CipherSuite(
            "TLS_RSA_WITH_AES_128_CBC_SHA256", 60, 1, 3, "AES", 128, 1, 12, 771, true);
        internal static CipherSuite TlsDhAnonWithAes128CbcSha256 = new CipherSuite(
            "TLS_DH_ANON_WITH_AES_128_CBC_SHA256", 108, 9, 3, "AES", 128, 1, 12, 771, true);
        internal static CipherSuite TlsRsaWithAes128CbcSha =
            new CipherSuite("TLS_RSA_WITH_AES_128_CBC_SHA", 47, 1, 2, "AES", 128, 1,
                            12);
        internal static CipherSuite TlsDhAnonWithAes128CbcSha =
            new CipherSuite("TLS_DH_ANON_WITH_AES_128_CBC_SHA", 52, 9, 2, "AES", 128, 1,
                            12);
        internal static CipherSuite TlsRsaWith3desEdeCbcSha = new CipherSuite(
            "TLS_RSA_WITH_3DES_EDE_CBC_SHA", 10, 1, 2, "3DES", 192, 1, 12);
        internal static CipherSuite TlsDhAnonWith3desEdeCbcSha = new CipherSuite(
            "TLS_DH_ANON_WITH_3DES_EDE_CBC_SHA", 27, 9, 2, "3DES", 192, 1, 12);
        internal static CipherSuite TlsRsaWithDesCbcSha =
            new CipherSuite("TLS_RSA_WITH_DES_CBC_SHA", 9, 1, 2, "DES", 64, 1, 12);
        internal static CipherSuite TlsDhAnonWithDesCbcSha =
            new CipherSuite("TLS_DH_ANON_WITH_DES_CBC_SHA", 26, 9, 2, "DES", 64, 1, 12);
        /// <summary>
        /// Export RSA suite with code 2, grouped under "RSA" by GetAuthAlgorithm and dropped when
        /// allowExport is false.
        /// </summary>
        internal static CipherSuite TlsRsaExportWithDes40CbcSha =
            new CipherSuite("TLS_RSA_EXPORT_WITH_DES40_CBC_SHA", 8, 2, 2, "DES", 40, 1,
                            12);
        internal static CipherSuite TlsDhAnonExportWithDes40CbcSha =
            new CipherSuite("TLS_DH_anon_EXPORT_WITH_DES40_CBC_SHA", 25, 10, 2, "DES",
                            40, 1, 12);
        /// <summary>
        /// RC4 suites. With hash kind 1, GetClientPad and GetServerPad pick the 48-byte pads.
        /// </summary>
        internal static CipherSuite TlsRsaWithRc4128Md5 = new CipherSuite(
            "TLS_RSA_WITH_RC4_128_MD5", 4, 1, 1, "RC4", 128, 1, 12);
        internal static CipherSuite TlsRsaWithRc4128Sha = new CipherSuite(
            "TLS_RSA_WITH_RC4_128_SHA", 5, 1, 2, "RC4", 128, 1, 12);
        internal static CipherSuite TlsDhAnonWithRc4128Md5 = new CipherSuite(
            "TLS_DH_anon_WITH_RC4_128_MD5", 24, 9, 1, "RC4", 128, 1, 12);
        /// <summary>
        /// AES-GCM suites. The SHA384 variants pass hash kind 4 and prf kind 2, and every one needs
        /// 771.
        /// </summary>
        internal static CipherSuite TlsRsaWithAes128GcmSha256 = new CipherSuite(
            "TLS_RSA_WITH_AES_128_GCM_SHA256", 156, 1, 3, "AES-GCM", 128, 1, 12, 771,
            true);
        internal static CipherSuite TlsRsaWithAes256GcmSha384 = new CipherSuite(
            "TLS_RSA_WITH_AES_256_GCM_SHA384", 157, 1, 4, "AES-GCM", 256, 2, 12, 771,
            true);
        internal static CipherSuite TlsDheRsaWithAes128GcmSha256 = new CipherSuite(
            "TLS_DHE_RSA_WITH_AES_128_GCM_SHA256", 158, 7, 3, "AES-GCM", 128, 1, 12, 771,
            true);
        internal static CipherSuite TlsDheRsaWithAes256GcmSha384 = new CipherSuite(
            "TLS_DHE_RSA_WITH_AES_256_GCM_SHA384", 159, 7, 4, "AES-GCM", 256, 2, 12,
            771, true);
        internal static CipherSuite TlsDhRsaWithAes128GcmSha256 = new CipherSuite(
            "TLS_DH_RSA_WITH_AES_128_GCM_SHA256", 160, 4, 3, "AES-GCM", 128, 1, 12, 771,
            true);
        internal static CipherSuite TlsDhRsaWithAes256GcmSha384 = new CipherSuite(
            "TLS_DH_RSA_WITH_AES_256_GCM_SHA384", 161, 4, 4, "AES-GCM", 256, 2, 12, 771,
            true);
        internal static CipherSuite TlsDheDssWithAes128GcmSha256 = new CipherSuite(
            "TLS_DHE_DSS_WITH_AES_128_GCM_SHA256", 162, 5, 3, "AES-GCM", 128, 1, 12, 771,
            true);
        internal static CipherSuite TlsDheDssWithAes256GcmSha384 = new CipherSuite(
            "TLS_DHE_DSS_WITH_AES_256_GCM_SHA384", 163, 5, 4, "AES-GCM", 256, 2, 12,
            771, true);
        internal static CipherSuite TlsDhDssWithAes128GcmSha256 = new CipherSuite(
            "TLS_DH_DSS_WITH_AES_128_GCM_SHA256", 164, 3, 3, "AES-GCM", 128, 1, 12, 771,
            true);
        internal static CipherSuite TlsDhDssWithAes256GcmSha384 = new CipherSuite(
            "TLS_DH_DSS_WITH_AES_256_GCM_SHA384", 165, 3, 4, "AES-GCM", 256, 2, 12, 771,
            true);
        internal static CipherSuite TlsDhAnonWithAes128GcmSha256 = new CipherSuite(
            "TLS_DH_anon_WITH_AES_128_GCM_SHA256", 166, 9, 3, "AES-GCM", 128, 1, 12, 771,
            true);
        internal static CipherSuite TlsDhAnonWithAes256GcmSha384 = new CipherSuite(
            "TLS_DH_anon_WITH_AES_256_GCM_SHA384", 167, 9, 4, "AES-GCM", 256, 2, 12, 771,
            true);
        /// <summary>
        /// Elliptic-curve suites with SHA-1 carry minimum version 769, and their ids lie in
        /// IsEcdheSuiteId's first range.
        /// </summary>
        internal static CipherSuite TlsEcdhEcdsaWith3desEdeCbcSha = new CipherSuite(
            "TLS_ECDH_ECDSA_WITH_3DES_EDE_CBC_SHA", 49155, 13, 2, "3DES", 192, 1, 12,
            769, true);
        internal static CipherSuite TlsEcdhEcdsaWithAes128CbcSha = new CipherSuite(
            "TLS_ECDH_ECDSA_WITH_AES_128_CBC_SHA", 49156, 13, 2, "AES", 128, 1, 12, 769,
            true);
        internal static CipherSuite TlsEcdhEcdsaWithAes256CbcSha = new CipherSuite(
            "TLS_ECDH_ECDSA_WITH_AES_256_CBC_SHA", 49157, 13, 2, "AES", 256, 1, 12, 769,
            true);
        internal static CipherSuite TlsEcdheEcdsaWith3desEdeCbcSha = new CipherSuite(
            "TLS_ECDHE_ECDSA_WITH_3DES_EDE_CBC_SHA", 49160, 11, 2, "3DES", 192, 1, 12,
            769, true);
        internal static CipherSuite TlsEcdheEcdsaWithAes128CbcSha = new CipherSuite(
            "TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA", 49161, 11, 2, "AES", 128, 1, 12, 769,
            true);
        internal static CipherSuite TlsEcdheEcdsaWithAes256CbcSha = new CipherSuite(
            "TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA", 49162, 11, 2, "AES", 256, 1, 12,
            769, true);
        internal static CipherSuite TlsEcdhRsaWith3desEdeCbcSha = new CipherSuite(
            "TLS_ECDH_RSA_WITH_3DES_EDE_CBC_SHA", 49165, 14, 2, "3DES", 192, 1, 12, 769,
            true);
        internal static CipherSuite TlsEcdhRsaWithAes128CbcSha = new CipherSuite(
            "TLS_ECDH_RSA_WITH_AES_128_CBC_SHA", 49166, 14, 2, "AES", 128, 1, 12, 769,
            true);
        internal static CipherSuite TlsEcdhRsaWithAes256CbcSha = new CipherSuite(
            "TLS_ECDH_RSA_WITH_AES_256_CBC_SHA", 49167, 14, 2, "AES", 256, 1, 12, 769,
            true);
        internal static CipherSuite TlsEcdheRsaWith3desEdeCbcSha = new CipherSuite(
            "TLS_ECDHE_RSA_WITH_3DES_EDE_CBC_SHA", 49170, 12, 2, "3DES", 192, 1, 12, 769,
            true);
        internal static CipherSuite TlsEcdheRsaWithAes128CbcSha = new CipherSuite(
            "TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA", 49171, 12, 2, "AES", 128, 1, 12, 769,
            true);
        internal static CipherSuite TlsEcdheRsaWithAes256CbcSha = new CipherSuite(
            "TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA", 49172, 12, 2, "AES", 256, 1, 12, 769,
            true);
        /// <summary>
        /// ECDH_anon suites with code 15 count as anonymous, so SelectSuite can take them without a
        /// certificate.
        /// </summary>
        internal static CipherSuite TlsEcdhAnonWith3desEdeCbcSha = new CipherSuite(
            "TLS_ECDH_ANON_WITH_3DES_EDE_CBC_SHA", 49175, 15, 2, "3DES", 192, 1, 12,
            769, true);
        internal static CipherSuite TlsEcdhAnonWithAes128CbcSha = new CipherSuite(
            "TLS_ECDH_ANON_WITH_AES_128_CBC_SHA", 49176, 15, 2, "AES", 128, 1, 12, 769,
            true);
        internal static CipherSuite TlsEcdhAnonWithAes256CbcSha = new CipherSuite(
            "TLS_ECDH_ANON_WITH_AES_256_CBC_SHA", 49177, 15, 2, "AES", 256, 1, 12, 769,
            true);
        /// <summary>
        /// Elliptic-curve suites with SHA256 and SHA384 need 771, and their ids lie in
        /// IsEcdheSuiteId's second range.
        /// </summary>
        internal static CipherSuite TlsEcdheEcdsaWithAes128CbcSha256 = new CipherSuite(
            "TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA256", 49187, 11, 3, "AES", 128, 1, 12,
            771, true);
        internal static CipherSuite TlsEcdheEcdsaWithAes256CbcSha384 = new CipherSuite(
            "TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA384", 49188, 11, 4, "AES", 256, 2, 12,
            771, true);
        internal static CipherSuite TlsEcdhEcdsaWithAes128CbcSha256 = new CipherSuite(
            "TLS_ECDH_ECDSA_WITH_AES_128_CBC_SHA256", 49189, 13, 3, "AES", 128, 1, 12, 771,
            true);
        internal static CipherSuite TlsEcdhEcdsaWithAes256CbcSha384 = new CipherSuite(
            "TLS_ECDH_ECDSA_WITH_AES_256_CBC_SHA384", 49190, 13, 4, "AES", 256, 2, 12,
            771, true);
        internal static CipherSuite TlsEcdheRsaWithAes128CbcSha256 = new CipherSuite(
            "TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA256", 49191, 12, 3, "AES", 128, 1, 12, 771,
            true);
        internal static CipherSuite TlsEcdheRsaWithAes256CbcSha384 = new CipherSuite(
            "TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA384", 49192, 12, 4, "AES", 256, 2, 12, 771,
            true);
        internal static CipherSuite TlsEcdhRsaWithAes128CbcSha256 = new CipherSuite(
            "TLS_ECDH_RSA_WITH_AES_128_CBC_SHA256", 49193, 14, 3, "AES", 128, 1, 12, 771,
            true);
        internal static CipherSuite TlsEcdhRsaWithAes256CbcSha384 = new CipherSuite(
            "TLS_ECDH_RSA_WITH_AES_256_CBC_SHA384", 49194, 14, 4, "AES", 256, 2, 12, 771,
            true);
        /// <summary>
        /// Elliptic-curve AES-GCM suites; they are AEAD, so Initialize keeps the algorithm's own
        /// mode and GetAuthTagLength gives 16.
        /// </summary>
        internal static CipherSuite TlsEcdheEcdsaWithAes128GcmSha256 = new CipherSuite(
            "TLS_ECDHE_ECDSA_WITH_AES_128_GCM_SHA256", 49195, 11, 3, "AES-GCM", 128, 1,
            12, 771, true);
        internal static CipherSuite TlsEcdheEcdsaWithAes256GcmSha384 = new CipherSuite(
            "TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384", 49196, 11, 4, "AES-GCM", 256, 2,
            12, 771, true);
        internal static CipherSuite TlsEcdhEcdsaWithAes128GcmSha256 = new CipherSuite(
            "TLS_ECDH_ECDSA_WITH_AES_128_GCM_SHA256", 49197, 13, 3, "AES-GCM", 128, 1, 12,
            771, true);
        internal static CipherSuite TlsEcdhEcdsaWithAes256GcmSha384 = new CipherSuite(
            "TLS_ECDH_ECDSA_WITH_AES_256_GCM_SHA384", 49198, 13, 4, "AES-GCM", 256, 2, 12,
            771, true);
        internal static CipherSuite TlsEcdheRsaWithAes128GcmSha256 = new CipherSuite(
            "TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256", 49199, 12, 3, "AES-GCM", 128, 1, 12,
            771, true);
        internal static CipherSuite TlsEcdheRsaWithAes256GcmSha384 = new CipherSuite(
            "TLS_ECDHE_RSA_WITH_AES_256_GCM_SHA384", 49200, 12, 4, "AES-GCM", 256, 2, 12,
            771, true);
        internal static CipherSuite TlsEcdhRsaWithAes128GcmSha256 = new CipherSuite(
            "TLS_ECDH_RSA_WITH_AES_128_GCM_SHA256", 49201, 14, 3, "AES-GCM", 128, 1, 12,
            771, true);
        internal static CipherSuite TlsEcdhRsaWithAes256GcmSha384 = new CipherSuite(
            "TLS_ECDH_RSA_WITH_AES_256_GCM_SHA384", 49202, 14, 4, "AES-GCM", 256, 2, 12,
            771, true);
    }
}
