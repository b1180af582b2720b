/*
 * Holds an elliptic-curve key as raw byte blocks: two public coordinate blocks in V and
 * publicY.data, an optional private block in G, and a curve index in t. A key comes in through c
 * from a PointerReader, or through ImportCngBlob from a CNG key blob. If m is called while no key
 * is held, GenerateKey asks Windows CNG (ncrypt.dll) for a new key on the curve that t selects,
 * exports it as an ECC private blob and passes that blob to ImportCngBlob. Every non-zero native
 * status goes through CheckResult, which throws SftpException2, and GenerateKey frees its native
 * handles before it returns.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace SFTPConnector10U {

        internal sealed class EccAlgorithm : kM {

            public static string EcPublicKeyOid = "1.2.840.10045.2.1";
            public static string P256CurveOid = "1.2.840.10045.3.1.7";
            public static string P384CurveOid = "1.3.132.0.34";
            public static string P521CurveOid = "1.3.132.0.35";

            public static string KdfHash = "HASH";
            public static string KdfHmac = "HMAC";
            public static string KdfTlsPrf = "TLS_PRF";

            /// <summary>
            /// Curve indices stored in t. GetAlgorithmId and ImportCngBlob map only 0, 1 and 2 to
            /// concrete curves.
            /// </summary>
            public static int CurveP256 = 0;
            public static int CurveP384 = 1;
            public static int CurveP521 = 2;
            public static int CurveType3 = 3;
            public static int CurveType4 = 4;
            public static int CngPlatform = 5;

            /// <summary>
            /// Algorithm identifiers passed to NCryptCreatePersistedKey, chosen by t in
            /// GetAlgorithmId.
            /// </summary>
            private static string P256AlgorithmId = "ECDSA_P256";
            private static string P384AlgorithmId = "ECDSA_P384";
            private static string P521AlgorithmId = "ECDSA_P521";

            private static string KeyStorageProviderName = "Microsoft Software Key Storage Provider";
            /// <summary>
            /// GenerateKey turns this into bytes with BitConverter and sets it as the key's Export
            /// Policy property before the key is finalized. It then exports the private blob.
            /// </summary>
            private static int ExportPolicyFlags = 2;

            /// <summary>
            /// Receives the second coordinate block; V receives the first.
            /// </summary>
            private CsvRecordParser.ByteBuffer publicY;

            public EccAlgorithm() {
                publicY = new CsvRecordParser.ByteBuffer();
                G = null;
                V = null;
                publicY.data = null;
                // With t at 0 (CurveP256), a key generated without an earlier import or c call is
                // a P-256 key.
                t = 0;
            }

            [DllImport("ncrypt.dll", CharSet = CharSet.Auto)]
            private static extern uint NCryptOpenStorageProvider(out IntPtr hProvider, string
                pszProviderName, int dwFlags);

            [DllImport("ncrypt.dll", CharSet = CharSet.Auto)]
            private static extern uint NCryptCreatePersistedKey(IntPtr hProvider, out IntPtr
                hKey, string pszAlgId, string pszKeyName, int dwLegacyKeySpec, int dwFlags);

            [DllImport("ncrypt.dll", CharSet = CharSet.Auto)]
            private static extern uint NCryptSetProperty(IntPtr hObject, string pszProperty,
                byte[] pbInput, int cbInput, uint dwFlags);

            [DllImport("ncrypt.dll", CharSet = CharSet.Auto)]
            private static extern uint NCryptFinalizeKey(IntPtr hKey, int dwFlags);

            [DllImport("ncrypt.dll", CharSet = CharSet.Auto)]
            private static extern uint NCryptExportKey(IntPtr hKey, IntPtr hExportKey, string
                pszBlobType, IntPtr pParameterList, byte[] pbOutput, int cbOutput, out int
                pcbResult, int dwFlags);

            [DllImport("ncrypt.dll", CharSet = CharSet.Auto)]
            private static extern uint NCryptFreeObject(IntPtr hObject);

            public override PointerReader m(bool includePrivate) {
                // Key generation is lazy: the first call with no public block held creates a key
                // on the current curve.
                if( V == null )
                    GenerateKey();
                PointerReader ret = new PointerReader();
                ret.ge = this.t;
                ret.Q = this.V;
                ret.B = publicY.data;
                // G is only copied when asked for. Even then it can be null if the key came from
                // public-only parameters or a public-only blob.
                if (includePrivate)
                    ret.C = this.G;
                return ret;
            }

            public override void c( PointerReader keyParams)
            {
                // Both coordinate blocks must be present and must not read as zero through
                // BigNumber. The private block is optional.
                if ((keyParams.Q == null) || (new BigNumber(1, keyParams.Q).Q() == 0) || (keyParams.B ==
                            null) || (new BigNumber(1, keyParams.B).Q() == 0))
                    throw new CryptographicException("Specified ECC parameters are invalid.");

                // Every block is copied into a new array, so later changes to the caller's arrays
                // do not reach this key.
                V = new byte[keyParams.Q.Length];
                Buffer.BlockCopy(keyParams.Q, 0, V, 0, V.Length);
                publicY.data = new byte[keyParams.B.Length];
                Buffer.BlockCopy(keyParams.B, 0, publicY.data, 0, publicY.data.Length);

                if (keyParams.C != null) {
                    this.G = new byte[keyParams.C.Length];
                    Buffer.BlockCopy(keyParams.C, 0, this.G, 0, this.G.Length);
                } else {
                    this.G = null;
                }
                this.t = keyParams.ge;
            }

            public void ImportCngBlob(byte[] blob) {
                // An even value in byte 3 means the blob is read as carrying a private block after
                // the two coordinates. The first 8 bytes are skipped as header.
                bool hasPrivate = (blob[3] % 2) == 0;
                int partCount = hasPrivate ? 3 : 2;
                // Example: a 104-byte blob with the private block gives (104 - 8) / 3 = 32, which
                // is P-256. A 72-byte public-only blob gives (72 - 8) / 2 = 32. A 206-byte private
                // blob gives 66, which is P-521.
                int partLength = (blob.Length - 8) / partCount;
                if (partLength < 32)
                    throw new SftpException2("Invalid CNGKey");

                // Any other length of 32 or more leaves t unchanged, but the blocks are still
                // copied at that length.
                this.t = partLength == 32 ? CurveP256 : (partLength == 48 ? CurveP384 : (partLength == 66 ? CurveP521 : this.t));
                V = new byte[partLength];
                publicY.data = new byte[partLength];
                // The blocks are laid out back to back after the header: first coordinate, second
                // coordinate, then the private block if there is one.
                int tmpOffset = 8;
                Buffer.BlockCopy(blob, tmpOffset, V, 0, V.Length);
                tmpOffset += partLength;
                Buffer.BlockCopy(blob, tmpOffset, publicY.data, 0, publicY.data.Length);
                if (hasPrivate) {
                    this.G = new byte[partLength];
                    tmpOffset += partLength;
                    Buffer.BlockCopy(blob, tmpOffset, this.G, 0, this.G.Length);
                } else {
                    this.G = null;
                }
            }

            private string GetAlgorithmId() {
                string a;
                if (this.t == 0)
                {
                    a = P256AlgorithmId;
                }
                else if (this.t == 1)
                {
                    a = P384AlgorithmId;
                }
                else if (this.t == 2)
                {
                    a = P521AlgorithmId;
                }
                else
                    a = "";
                return a;
            }

            private void OpenProvider(ref IntPtr hProvider) {
                uint v;
                // A handle that is already non-zero is kept, so an open provider is never
                // reopened.
                if (!hProvider.Equals(IntPtr.Zero))
                    return;
                v = NCryptOpenStorageProvider(out hProvider, KeyStorageProviderName, 0);
                if (v != 0)
                    CheckResult(v);
            }

            /// <summary>
            /// Zero means success and returns quietly. Each non-zero status throws, with a specific
            /// message for the listed codes and the hex value for all others.
            /// </summary>
            private void CheckResult(uint retVal) {
                if (retVal == 0) {
                    return;
                }
                else if (retVal == 0x80090026) {
                    throw new SftpException2("Inner Error: The supplied handle is invalid.");
                }
                else if (retVal == 0x80090028 || retVal == 0x80090029) {
                    throw new SftpException2("Inner Error: The buffer supplied to a function was too small.");
                }
                else if (retVal == 0x80090027) {
                    throw new SftpException2("Inner Error: The parameter is incorrect.");
                }
                else {
                    throw new SftpException2("Inner Error: " + String.Format("0x{0:X}", retVal));
                }
            }

            private void GenerateKey() {
                uint v = 0;
                IntPtr hp = IntPtr.Zero;
                IntPtr hKey = IntPtr.Zero;
                try {
                    this.OpenProvider(ref hp);
                    // A null key name creates an unnamed key. Because of that, the key only lives
                    // as long as its handle, which the finally block frees.
                    v = NCryptCreatePersistedKey(hp, out hKey, GetAlgorithmId(), null, 0, 0);
                    if (v != 0)
                        CheckResult(v);
                    byte[] dp = BitConverter.GetBytes(ExportPolicyFlags);
                    v = NCryptSetProperty(hKey, "Export Policy", dp, dp.Length, 0x80000000);
                    if (v != 0)
                        CheckResult(v);
                    v = NCryptFinalizeKey(hKey, 0);
                    if (v != 0) {
                        CheckResult(v);
                        return;
                    }
                    int dz = 0;
                    // The first export call passes no buffer, so CNG only reports the blob size in
                    // dz. The second call fills a buffer of that size.
                    v = NCryptExportKey(hKey, IntPtr.Zero, "ECCPRIVATEBLOB", IntPtr.Zero, null, 0, out dz, 0);
                    if (v != 0) {
                        CheckResult(v);
                    }
                    byte[] dc = new byte[dz];
                    v = NCryptExportKey(hKey, IntPtr.Zero, "ECCPRIVATEBLOB", IntPtr.Zero, dc, dc.Length, out dz, 0);
                    if (v != 0) {
                        CheckResult(v);
                    }
                    // The exported blob goes through the same parsing as an imported one, which
                    // sets the curve index and all three blocks.
                    ImportCngBlob(dc);
                } finally {
                    // Both handles are released on success and on any exception. FreeHandle skips
                    // handles that are still zero.
                    this.FreeHandle(ref hp);
                    this.FreeHandle(ref hKey);
                }
            }

            private void FreeHandle(ref IntPtr hp) {
                // The handle is reset to zero after it is freed, so a second call on the same
                // variable does nothing.
                if (IntPtr.Zero.ToInt64() != hp.ToInt64()) {
                    NCryptFreeObject(hp);
                    hp = IntPtr.Zero;
                }
            }

            public override void FromXmlString(string xmlString) {
            }

            public override string ToXmlString( bool includePrivateParameters ) {
                return "";
            }

            public override string SignatureAlgorithm {
                get { return "ECDsa"; }
            }

            public override string KeyExchangeAlgorithm {
                get { return null; }
            }

            ~EccAlgorithm() {
            }

            protected override void Dispose(bool disposing) {
            }
        }
}
