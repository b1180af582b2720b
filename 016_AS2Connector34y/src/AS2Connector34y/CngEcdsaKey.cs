/*
 * Manages an elliptic-curve signing key through Windows CNG (ncrypt.dll) behind the connector's
 * asymmetric key base type. The key material is held in three arrays: the public X and Y
 * coordinates and the optional private value in KeyData. KeyLength selects the curve, with 0, 1
 * and 2 standing for P-256, P-384 and P-521. GetKeyState creates a new key on first use when no X
 * coordinate is held, by exporting a private blob from CNG and parsing it with ImportPrivateBlob.
 * SetKeyState instead loads a state supplied by the caller. Native handles exist only inside
 * GenerateKey and are released in its finally block.
 */
using System;
using System.Security.Cryptography;

namespace AS2Connector34y
{
    internal sealed class CngEcdsaKey : AsymmetricKeyBase
	{
        /// <summary>
        /// Public X coordinate; null means no key has been loaded or generated yet, and GetKeyState
        /// uses that to decide whether to create one.
        /// </summary>
        private byte[] publicX;
        /// <summary>
        /// Only the KeyBytes of this holder are used here, as storage for the public Y coordinate.
        /// </summary>
        private XxteaCipher.KeyHolder publicY;
        [System.Runtime.InteropServices.DllImport("ncrypt.dll", EntryPoint = "NCryptOpenStorageProvider", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern uint NCryptOpenStorageProvider(
            out IntPtr p0,
            string p1,
            int p2
        );
        [System.Runtime.InteropServices.DllImport("ncrypt.dll", EntryPoint = "NCryptCreatePersistedKey", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern uint NCryptCreatePersistedKey(
            IntPtr p0,
            out IntPtr p1,
            string p2,
            string p3,
            int p4,
            int p5
        );
        [System.Runtime.InteropServices.DllImport("ncrypt.dll", EntryPoint = "NCryptSetProperty", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern uint NCryptSetProperty(
            IntPtr p0,
            string p1,
            byte[] p2,
            int p3,
            uint p4
        );
        [System.Runtime.InteropServices.DllImport("ncrypt.dll", EntryPoint = "NCryptFinalizeKey", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern uint NCryptFinalizeKey(
            IntPtr p0,
            int p1
        );
        [System.Runtime.InteropServices.DllImport("ncrypt.dll", EntryPoint = "NCryptExportKey", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern uint NCryptExportKey(
            IntPtr p0,
            IntPtr p1,
            string p2,
            IntPtr p3,
            byte[] p4,
            int p5,
            out int p6,
            int p7
        );
        [System.Runtime.InteropServices.DllImport("ncrypt.dll", EntryPoint = "NCryptFreeObject", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern uint NCryptFreeObject(
            IntPtr p0
        );

        public CngEcdsaKey()
        {
            // The holder must be created before its KeyBytes is cleared on the following lines, or
            // that assignment would dereference null.
            this.publicY = new XxteaCipher.KeyHolder();
            this.KeyData = null;
            this.publicX = null;
            this.publicY.KeyBytes = null;
            // KeyLength 0 maps to ECDSA_P256 in GetAlgorithmName, so a fresh instance generates a
            // P-256 key unless a state or blob sets another size first.
            this.KeyLength = 0;
        }
        /// <summary>
        /// When d is true, the returned state also carries the private bytes; otherwise MainBytes
        /// is left unset and only size and coordinates are exposed.
        /// </summary>
        public override KeyState GetKeyState(bool d)
        {
            object obj11;
            bool flag3 = !(this.publicX == null);
            if (!flag3)
            {
                // Lazy creation: the first call on an empty instance runs GenerateKey, which fills
                // publicX, publicY and KeyData through ImportPrivateBlob.
                this.GenerateKey();
            }
            object obj23 = new KeyState();
            ((obj23 as KeyState)).Size = this.KeyLength;
            ((KeyState)obj23).WorkBytes = this.publicX;
            ((KeyState)obj23).SaltBytes = this.publicY.KeyBytes;
            flag3 = !d;
            if (!flag3)
            {
                ((KeyState)obj23).MainBytes = this.KeyData;
            }
            obj11 = ((KeyState)obj23);
            return (obj11 as KeyState);

        }
        public override void SetKeyState(KeyState d)
        {
            // Both coordinates must be present and pass the IntegerEncoder check; a missing
            // private part is allowed, which makes the key public-only.
            bool flag = d.WorkBytes != null && new IntegerEncoder(1, d.WorkBytes).Q() != 0 && (d.SaltBytes != null && new IntegerEncoder(1, d.SaltBytes).Q() != 0);
            if (!flag)
            {
                throw new CryptographicException("Specified ECC parameters are invalid.");
            }
            // New arrays are allocated for X, Y and the private part, so this instance keeps its
            // own buffers rather than the caller's arrays.
            this.publicX = new byte[d.WorkBytes.Length];
            GetTaskCommand.I<Array, Array>(d.WorkBytes, 0, this.publicX, 0, this.publicX.Length, '\u0359', '\u0360');
            CngEcdsaKey fff = this;
            Array array1 = new byte[d.SaltBytes.Length];
            fff.publicY.KeyBytes = (byte[])array1;
            GetTaskCommand.I<Array, Array>(d.SaltBytes, 0, this.publicY.KeyBytes, 0, this.publicY.KeyBytes.Length, '\u00F7', '\u00CE');
            flag = d.MainBytes == null;
            if (!flag)
            {
                this.KeyData = new byte[d.MainBytes.Length];
                GetTaskCommand.I<Array, Array>(d.MainBytes, 0, this.KeyData, 0, this.KeyData.Length, '\u02CD', '\u02F4');
            }
            else
            {
                this.KeyData = null;
            }
            // Size is taken as given and is not checked against the coordinate lengths.
            this.KeyLength = d.Size;
        }
        /// <summary>
        /// Expects an 8-byte header followed by equal-length fields: X and Y, then the private
        /// value when byte 3 of the header is even.
        /// </summary>
        public void ImportPrivateBlob(byte[] d)
        {
            bool flag = d[3] % 2 == 0;
            int num = flag ? 3 : 2;
            // Field length comes from the blob size. For example, 104 bytes with an even byte 3
            // gives (104 - 8) / 3 = 32, and 72 bytes with an odd byte 3 gives (72 - 8) / 2 = 32.
            int num1 = (d.Length - 8) / num;
            bool flag2 = num1 >= 32;
            if (!flag2)
            {
                throw new ConnectorException2("Invalid CNGKey");
            }
            // Lengths of 32, 48 and 66 select sizes 0, 1 and 2. Any other length of at least 32
            // leaves KeyLength unchanged while the arrays still take that length.
            this.KeyLength = num1 == 32 ? 0 : (num1 == 48 ? 1 : (num1 == 66 ? 2 : this.KeyLength));
            this.publicX = new byte[num1];
            CngEcdsaKey asd = this;
            object objA = new byte[num1];
            asd.publicY.KeyBytes = (objA as byte[]);
            int num2 = 8;
            GetTaskCommand.I<Array, Array>(d, num2, this.publicX, 0, this.publicX.Length, '\u0334', '\u030D');
            // The offset advances past X so that Y is read from 8 + num1; the private value, when
            // present, starts at 8 + 2 * num1.
            num2 += num1;
            GetTaskCommand.I<Array, Array>(d, num2, this.publicY.KeyBytes, 0, this.publicY.KeyBytes.Length, '\u01E6', '\u01DF');
            // A two-part blob clears KeyData.
            bool flag3 = !flag;
            if (!flag3)
            {
                this.KeyData = new byte[num1];
                num2 += num1;
                Array.Copy(d, num2, this.KeyData, 0, this.KeyData.Length);
            }
            else
            {
                this.KeyData = null;
            }
        }
        /// <summary>
        /// Returns an empty string for any KeyLength other than 0, 1 or 2, and that empty name is
        /// passed straight to NCryptCreatePersistedKey.
        /// </summary>
        private string GetAlgorithmName()
        {
            object result;
            bool flag = this.KeyLength == 0;
            if (!flag)
            {
                bool flag2 = this.KeyLength == 1;
                if (!flag2)
                {
                    bool flag3 = this.KeyLength == 2;
                    if (!flag3)
                    {
                        result = "";
                    }
                    else
                    {
                        result = CngEcdsaKey.P521AlgorithmName;
                    }
                }
                else
                {
                    result = CngEcdsaKey.P384AlgorithmName;
                }
            }
            else
            {
                result = CngEcdsaKey.P256AlgorithmName;
            }
            return (string)result;
        }
        /// <summary>
        /// Opens the provider only when the handle is still zero, so an already-open handle is
        /// reused rather than leaked.
        /// </summary>
        private void OpenProvider(ref IntPtr d)
        {
            uint num = 0u;
            bool flag = !(d == IntPtr.Zero);
            if (!flag)
            {
                num = CngEcdsaKey.NCryptOpenStorageProvider(out d, CngEcdsaKey.StorageProviderName, 0);
                flag = num == 0u;
                if (!flag)
                {
                    this.CheckStatus(num);
                }
            }
        }
        /// <summary>
        /// Returns quietly only on status 0. Three known codes get specific messages, and any other
        /// nonzero code throws with its value in base 16, so every call to this method after a
        /// failure ends GenerateKey.
        /// </summary>
        private void CheckStatus(uint d)
        {
            bool flag = d == 0u;
            if (!flag)
            {
                bool flag2 = d == 2148073510u;
                if (!flag2)
                {
                    bool flag3 = d == 2148073512u || d == 2148073513u;
                    if (!flag3)
                    {
                        bool flag4 = d == 2148073511u;
                        if (!flag4)
                        {
                            throw new ConnectorException2(ContextHelper.JoinStrings<string, string>("Inner Error: 0x", NodeFactory.ToBaseString(d, 16, 491, '\u01FB'), '\u0104', '\u014D'));
                        }
                        throw new ConnectorException2("Inner Error: The parameter is incorrect.");
                    }
                    throw new ConnectorException2("Inner Error: The buffer supplied to a function was too small.");
                }
                throw new ConnectorException2("Inner Error: The supplied handle is invalid.");
            }
        }
        /// <summary>
        /// Order matters: open provider, create key with no key name, set its export policy,
        /// finalize, then export. The property has to be set before NCryptFinalizeKey.
        /// </summary>
        private void GenerateKey()
        {
            uint num = 0u;
            IntPtr zero = IntPtr.Zero;
            IntPtr zero2 = IntPtr.Zero;
            try
            {
                this.OpenProvider(ref zero);
                num = CngEcdsaKey.NCryptCreatePersistedKey(zero, out zero2, this.GetAlgorithmName(), null, 0, 0);
                bool flag = num != 0u;
                if (!flag)
                {
                    object objA = FileSender.DecodeBytes(CngEcdsaKey.ExportPolicyValue, 183, 240);
                    num = CngEcdsaKey.NCryptSetProperty(zero2, "Export Policy", (objA as byte[]), (objA as byte[]).Length, 2147483648u);
                    flag = num != 0u;
                    if (!flag)
                    {
                        num = CngEcdsaKey.NCryptFinalizeKey(zero2, 0);
                        flag = num != 0u;
                        if (flag)
                        {
                            this.CheckStatus(num);
                        }
                        else
                        {
                            int num2 = 0;
                            // First export call passes a null buffer only to learn the required
                            // size in num2.
                            num = CngEcdsaKey.NCryptExportKey(zero2, IntPtr.Zero, "ECCPRIVATEBLOB", IntPtr.Zero, null, 0, out num2, 0);
                            flag = num != 0u;
                            if (!flag)
                            {
                                object objB = new byte[num2];
                                // Second call fills a buffer of that size. If it fails,
                                // CheckStatus throws, so ImportPrivateBlob never sees a partial
                                // buffer.
                                num = CngEcdsaKey.NCryptExportKey(zero2, IntPtr.Zero, "ECCPRIVATEBLOB", IntPtr.Zero, (objB as byte[]), (objB as byte[]).Length, out num2, 0);
                                flag = num != 0u;
                                if (flag)
                                {
                                    this.CheckStatus(num);
                                }
                                this.ImportPrivateBlob((byte[])objB);
                            }
                            else
                            {
                                this.CheckStatus(num);
                            }
                        }
                    }
                    else
                    {
                        this.CheckStatus(num);
                    }
                    // Reached on every path where key creation succeeded; the CheckStatus call
                    // below runs only when NCryptCreatePersistedKey fails.
                    return;
                }
                this.CheckStatus(num);


            }
            finally
            {
                // Both handles are released even when CheckStatus throws, so a failed generation
                // leaves no native objects open.
                this.FreeHandle(ref zero);
                this.FreeHandle(ref zero2);
            }
        }
        private void FreeHandle(ref IntPtr d)
        {
            bool flag = Keccak256.CompareHandles(d, IntPtr.Zero, '\u00C4', '\u00BE');
            bool flag15 = !flag;
            if (!flag15)
            {
                CngEcdsaKey.NCryptFreeObject(d);
                // Clearing the caller's variable after freeing keeps a later FreeHandle call on
                // the same variable from passing a released handle to NCryptFreeObject again.
                d = IntPtr.Zero;
            }
        }
        public override void FromXmlString(string d)
        {
        }
        public override string ToXmlString(bool d)
        {
            object obj17;
            object obj;
            object obj20 = "";
            obj = obj20;
            obj17 = ((string)obj);
            return (obj17 as string);

        }
        public override string SignatureAlgorithm
        {
            get
            {
                object obj = "ECDsa";
                return (obj as string);

            }
        }
        public override string KeyExchangeAlgorithm
        {
            get
            {
                object obj = null;
                return (obj as string);

            }
        }
        ~CngEcdsaKey()
        {
        }
        protected override void Dispose(bool d)
        {
        }
        /// <summary>
        /// Standard object identifiers: id-ecPublicKey, followed by the named curves P-256, P-384
        /// and P-521.
        /// </summary>
        public static string EcPublicKeyOid = "1.2.840.10045.2.1";
        public static string P256CurveOid = "1.2.840.10045.3.1.7";
        public static string P384CurveOid = "1.3.132.0.34";
        public static string P521CurveOid = "1.3.132.0.35";
        public static string KdfHash = "HASH";
        public static string KdfHmac = "HMAC";
        public static string KdfTlsPrf = "TLS_PRF";
        public static int KdfHashAlgorithm = 0;
        public static int KdfSecretPrepend = 1;
        public static int KdfSecretAppend = 2;
        public static int KdfHmacKey = 3;
        public static int KdfTlsPrfLabel = 4;
        public static int KdfTlsPrfSeed = 5;
        private static string P256AlgorithmName = "ECDSA_P256";
        private static string P384AlgorithmName = "ECDSA_P384";
        private static string P521AlgorithmName = "ECDSA_P521";
        /// <summary>
        /// Provider opened by OpenProvider for every key generation.
        /// </summary>
        private static string StorageProviderName = "Microsoft Software Key Storage Provider";
        /// <summary>
        /// Passed through FileSender.DecodeBytes to build the value of the "Export Policy" property
        /// in GenerateKey.
        /// </summary>
        private static int ExportPolicyValue = 2;
    }
}
