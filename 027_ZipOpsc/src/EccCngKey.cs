/*
 * Holds an elliptic-curve key as two equal-length public parts plus an optional private part,
 * which come either from caller-supplied parameters (ApplyKey) or from a fresh key made through
 * the Windows CNG ncrypt.dll API. CreateKeyData generates lazily: when no public part is set yet,
 * it runs GenerateKey. GenerateKey opens the software key storage provider, creates and finalizes
 * a key for the curve chosen by keyLength, exports it as an ECCPRIVATEBLOB and passes the bytes to
 * ImportBlob for slicing. keyLength holds a curve id, not a bit length: 0, 1 and 2 select P-256,
 * P-384 and P-521. Nonzero native status codes become ZipException through ThrowOnError.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace ZipOpsc
{
    internal sealed class EccCngKey : DsaKeyBase
    {
        public override string SignatureAlgorithm
        {
            get
            {
                return "ECDsa";
            }
        }

        public override string KeyExchangeAlgorithm
        {
            get
            {
                return null;
            }
        }

        public static string EcPublicKeyOid = "1.2.840.10045.2.1";

        public static string P256CurveOid = "1.2.840.10045.3.1.7";

        public static string P384CurveOid = "1.3.132.0.34";

        public static string P521CurveOid = "1.3.132.0.35";

        public static string KdfHash = "HASH";

        public static string KdfHmac = "HMAC";

        public static string KdfTlsPrf = "TLS_PRF";

        /// <summary>
        /// Curve ids stored in keyLength; GetAlgorithmName and ImportBlob recognise only 0 to 2, so
        /// ids 3 to 5 give an empty algorithm name.
        /// </summary>
        public static int CurveIdP256 = 0;

        public static int CurveIdP384 = 1;

        public static int CurveIdP521 = 2;

        public static int CurveIdCustom = 3;

        public static int CurveIdReserved4 = 4;

        public static int CurveIdReserved5 = 5;

        /// <summary>
        /// CNG algorithm names passed to NCryptCreatePersistedKey, chosen by GetAlgorithmName from
        /// the curve id.
        /// </summary>
        private static string AlgorithmP256 = "ECDSA_P256";

        private static string AlgorithmP384 = "ECDSA_P384";

        private static string AlgorithmP521 = "ECDSA_P521";

        private static string StorageProviderName = "Microsoft Software Key Storage Provider";

        private static int AllowPlaintextExport = 2;

        /// <summary>
        /// Private part of the key; Bytes is null when the key holds only the public parts.
        /// </summary>
        private MemoryStreamReader.ByteBlock privateKey;

        /// <summary>
        /// Starts empty with curve id 0, so a first CreateKeyData call generates a P-256 key.
        /// </summary>
        public EccCngKey()
        {
            this.privateKey.Bytes = null;
            this.keyBytes = null;
            this.keyData = null;
            this.keyLength = 0;
        }

        public override VersionFormatter CreateKeyData(bool includePrivate)
        {
            // A null first public part means no key has been applied or imported yet, so one is
            // generated on first use; later calls return the same material.
            if (this.keyBytes == null)
            {
                this.GenerateKey();
            }

            var result = new VersionFormatter();
            result.length = this.keyLength;
            result.checksum = this.keyBytes;
            result.tag = this.keyData;
            // The private part is returned only on request; otherwise buffer is left unset.
            if (includePrivate)
            {
                result.buffer = this.privateKey.Bytes;
            }

            return result;
        }

        public override void ApplyKey(VersionFormatter parameters)
        {
            // Rejects the parameters when either public part is null or when c() on the BigInteger
            // built from it gives 0; the private part is not checked.
            if (parameters.checksum == null || new BigInteger(1, parameters.checksum).c() == 0 || (parameters.tag == null || new BigInteger(1, parameters.tag).c() == 0))
            {
                throw new System.Security.Cryptography.CryptographicException("Specified ECC parameters are invalid.");
            }

            // Each part gets its own freshly allocated array of matching length, filled through
            // BufferedReadStream.K.
            this.keyBytes = new byte[parameters.checksum.Length];
            BufferedReadStream.K<Array, Array>(parameters.checksum, 0, this.keyBytes, 0, this.keyBytes.Length, 21, 17);
            this.keyData = new byte[parameters.tag.Length];
            BufferedReadStream.K<Array, Array>(parameters.tag, 0, this.keyData, 0, this.keyData.Length, 912, 916);
            // A null buffer clears any earlier private part, leaving a public-only key.
            if (parameters.buffer != null)
            {
                this.privateKey.Bytes = new byte[parameters.buffer.Length];
                BufferedReadStream.K<Array, Array>(parameters.buffer, 0, this.privateKey.Bytes, 0, this.privateKey.Bytes.Length, 818, 822);
            }
            else
            {
                this.privateKey.Bytes = null;
            }

            // The curve id is taken as given, without a range check.
            this.keyLength = parameters.length;
        }

        public void ImportBlob(byte[] blob)
        {
            // The parity of the fourth header byte decides the layout: even means three parts
            // follow the 8-byte header, odd means two. A blob shorter than 4 bytes fails on this
            // index.
            bool hasPrivate = blob[3] % 2 == 0;
            int partCount = hasPrivate ? 3 : 2;
            // Example: a 104-byte blob with an even flag gives (104 - 8) / 3 = 32 bytes per part,
            // so the id becomes CurveIdP256. Lengths 48 and 66 map to P-384 and P-521, and any
            // other length of at least 32 keeps the current id.
            int partLength = (blob.Length - 8) / partCount;
            // Under 32 bytes per part is rejected, which includes a header-only blob and any blob
            // shorter than the header.
            if (partLength < 32)
            {
                throw new ZipException("Invalid CNGKey");
            }

            this.keyLength = partLength == 32 ? CurveIdP256 : (partLength == 48 ? CurveIdP384 : (partLength == 66 ? CurveIdP521 : this.keyLength));
            this.keyBytes = new byte[partLength];
            this.keyData = new byte[partLength];
            // Parts sit back to back after the 8-byte header: first public part, second public
            // part, then the private part.
            int offset = 8;
            BufferedReadStream.K<Array, Array>(blob, offset, this.keyBytes, 0, this.keyBytes.Length, 183, 179);
            offset += partLength;
            BufferedReadStream.K<Array, Array>(blob, offset, this.keyData, 0, this.keyData.Length, 838, 834);
            if (hasPrivate)
            {
                this.privateKey.Bytes = new byte[partLength];
                offset += partLength;
                Array.Copy(blob, offset, this.privateKey.Bytes, 0, this.privateKey.Bytes.Length);
            }
            else
            {
                this.privateKey.Bytes = null;
            }
        }

        public override void FromXmlString(string xml)
        {
        }

        public override string ToXmlString(bool includePrivate)
        {
            return "";
        }

        private string GetAlgorithmName()
        {
            if (this.keyLength == 0)
            {
                return AlgorithmP256;
            }

            if (this.keyLength == 1)
            {
                return AlgorithmP384;
            }

            if (this.keyLength == 2)
            {
                return AlgorithmP521;
            }

            return "";
        }

        private void OpenProvider(ref IntPtr provider)
        {
            uint status = 0u;
            // An already open handle is reused; only a zero handle causes a provider to be opened.
            if (!provider.Equals(IntPtr.Zero))
            {
                return;
            }

            status = EccCngKey.NCryptOpenStorageProvider(out provider, StorageProviderName, 0);
            if (status != 0u)
            {
                this.ThrowOnError(status);
            }
        }

        private void ThrowOnError(uint status)
        {
            if (status == 0u)
            {
                return;
            }

            // Three specific native codes get their own messages, and two of them share the
            // buffer-too-small message.
            if (status == 2148073510u)
            {
                throw new ZipException("Inner Error: The supplied handle is invalid.");
            }

            if (status == 2148073512u || status == 2148073513u)
            {
                throw new ZipException("Inner Error: The buffer supplied to a function was too small.");
            }

            if (status == 2148073511u)
            {
                throw new ZipException("Inner Error: The parameter is incorrect.");
            }

            // Any other nonzero code ends in a generic message built from a prefix and the status
            // formatted by BuilderHelper.b.
            throw new ZipException(PathHelper.F<string, string>("Inner Error: 0x", BuilderHelper.b(status, 16, '3', 69), 909, 1002));
        }

        private void GenerateKey()
        {
            uint status = 0u;
            IntPtr provider = IntPtr.Zero;
            IntPtr key = IntPtr.Zero;
            try
            {
                this.OpenProvider(ref provider);
                // The algorithm follows the current curve id; an id outside 0 to 2 is passed on as
                // an empty name.
                status = EccCngKey.NCryptCreatePersistedKey(provider, out key, this.GetAlgorithmName(), null, 0, 0);
                if (status != 0u)
                {
                    this.ThrowOnError(status);
                }

                // The export policy is set after creation and before finalization. Its value comes
                // from AllowPlaintextExport, converted by ForwardingStream.GetInt32Bytes, so that
                // the private blob can be exported below.
                byte[] policy = ForwardingStream.GetInt32Bytes(AllowPlaintextExport, 1008, 981);
                status = EccCngKey.NCryptSetProperty(key, "Export Policy", policy, policy.Length, 2147483648u);
                if (status != 0u)
                {
                    this.ThrowOnError(status);
                }

                status = EccCngKey.NCryptFinalizeKey(key, 0);
                if (status != 0u)
                {
                    this.ThrowOnError(status);
                    return;
                }

                // Export runs twice: first with no buffer, so the provider reports the needed size
                // in blobSize, then into an array of that size.
                int blobSize = 0;
                status = EccCngKey.NCryptExportKey(key, IntPtr.Zero, "ECCPRIVATEBLOB", IntPtr.Zero, null, 0, out blobSize, 0);
                if (status != 0u)
                {
                    this.ThrowOnError(status);
                }

                byte[] blob = new byte[blobSize];
                status = EccCngKey.NCryptExportKey(key, IntPtr.Zero, "ECCPRIVATEBLOB", IntPtr.Zero, blob, blob.Length, out blobSize, 0);
                if (status != 0u)
                {
                    this.ThrowOnError(status);
                }

                // ImportBlob sets both public parts, the private part and the curve id from the
                // exported bytes.
                this.ImportBlob(blob);
            }
            finally
            {
                // Both handles are freed whether or not a step threw; FreeHandle skips handles
                // that are still zero, so a failure before opening leaves nothing to free.
                this.FreeHandle(ref provider);
                this.FreeHandle(ref key);
            }
        }

        private void FreeHandle(ref IntPtr handle)
        {
            if (AesTransform.IsPointerDifferent(handle, IntPtr.Zero, 337, 295))
            {
                EccCngKey.NCryptFreeObject(handle);
                // Resetting the handle to zero keeps a second FreeHandle call on the same variable
                // from freeing it again.
                handle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// P/Invoke declarations for ncrypt.dll; each returns a status where 0 means success, and
        /// callers pass any nonzero status to ThrowOnError.
        /// </summary>
        [DllImport("ncrypt.dll", EntryPoint = "NCryptOpenStorageProvider", CharSet = CharSet.Auto)]
        private static extern uint NCryptOpenStorageProvider(out IntPtr p0, string p1, int p2);

        [DllImport("ncrypt.dll", EntryPoint = "NCryptCreatePersistedKey", CharSet = CharSet.Auto)]
        private static extern uint NCryptCreatePersistedKey(IntPtr p0, out IntPtr p1, string p2, string p3, int p4, int p5);

        [DllImport("ncrypt.dll", EntryPoint = "NCryptSetProperty", CharSet = CharSet.Auto)]
        private static extern uint NCryptSetProperty(IntPtr p0, string p1, byte[] p2, int p3, uint p4);

        [DllImport("ncrypt.dll", EntryPoint = "NCryptFinalizeKey", CharSet = CharSet.Auto)]
        private static extern uint NCryptFinalizeKey(IntPtr p0, int p1);

        [DllImport("ncrypt.dll", EntryPoint = "NCryptExportKey", CharSet = CharSet.Auto)]
        private static extern uint NCryptExportKey(IntPtr p0, IntPtr p1, string p2, IntPtr p3, byte[] p4, int p5, out int p6, int p7);

        [DllImport("ncrypt.dll", EntryPoint = "NCryptFreeObject", CharSet = CharSet.Auto)]
        private static extern uint NCryptFreeObject(IntPtr p0);

        ~EccCngKey()
        {
        }

        protected override void Dispose(bool disposing)
        {
        }
    }
}
