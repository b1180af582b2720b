/*
 * Signs and verifies with elliptic-curve keys and handles key import, export, CNG key blobs, point
 * encoding and shared-secret derivation. The curve is chosen by the index in KeyLength: 0–2 are
 * the NIST P-256/P-384/P-521 curves and 3–4 are Ed25519/Ed448. Edwards keys go through
 * EdwardsMath. For the NIST curves, useProvider selects one of two backends: Windows CNG through
 * the ncrypt P/Invokes, where the key is imported into a fresh provider handle for each operation,
 * or a managed path built on LargeInteger and BinaryFieldMath. All paths share the same state:
 * public X in KeyBytes, public Y in state.Data, the private scalar in privateKey, the curve object
 * in state.Owner, and Edwards keys in SignatureBytes/PublicKeyBytes. Call SetCurveType before the
 * first export, because a missing key is generated lazily at that point for whatever curve index
 * is set.
 */
namespace HttpOpsl {
    internal sealed class CngEcDsa : DsaAlgorithmBase {
        /// <summary>
        /// Private scalar for the NIST curves, as big-endian bytes. It is null for a public-only
        /// key, and SignHash refuses to sign in that case.
        /// </summary>
        private byte[] privateKey;
        /// <summary>
        /// Selects the CNG provider path (true, the default) or the managed LargeInteger path
        /// (false) for NIST-curve generation, signing and verification.
        /// </summary>
        private bool useProvider;
        private int reserved;
        /// <summary>
        /// Holds shared per-key state: Data is the public Y coordinate and Owner is the
        /// EcCurveState. IsClosed turns on the point check in ValidateKey and is passed to
        /// EdwardsMath.I on Edwards import. IsDirty routes SignHash and VerifyHash to the EdDSA
        /// methods and selects their flagged variants.
        /// </summary>
        private TextHolder2.HashState state;

        [System.Runtime.InteropServices.DllImport("ncrypt.dll", EntryPoint = "NCryptOpenStorageProvider", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern uint NCryptOpenStorageProvider(out nint provider, string providerName, int flags);

        [System.Runtime.InteropServices.DllImport("ncrypt.dll", EntryPoint = "NCryptCreatePersistedKey", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern uint NCryptCreatePersistedKey(nint provider, out nint key, string algorithmId, string keyName, int legacyKeySpec, int flags);

        [System.Runtime.InteropServices.DllImport("ncrypt.dll", EntryPoint = "NCryptSetProperty", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern uint NCryptSetProperty(nint handle, string property, byte[] input, int inputLength, uint flags);

        [System.Runtime.InteropServices.DllImport("ncrypt.dll", EntryPoint = "NCryptFinalizeKey", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern uint NCryptFinalizeKey(nint key, int flags);

        [System.Runtime.InteropServices.DllImport("ncrypt.dll", EntryPoint = "NCryptExportKey", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern uint NCryptExportKey(nint key, nint exportKey, string blobType, nint parameterList, byte[] output, int outputLength, out int resultLength, int flags);

        [System.Runtime.InteropServices.DllImport("ncrypt.dll", EntryPoint = "NCryptSignHash", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern uint NCryptSignHash(nint key, nint paddingInfo, byte[] hash, int hashLength, byte[] signature, int signatureLength, out int resultLength, int flags);

        [System.Runtime.InteropServices.DllImport("ncrypt.dll", EntryPoint = "NCryptVerifySignature", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern uint NCryptVerifySignature(nint key, nint paddingInfo, byte[] hash, int hashLength, byte[] signature, int signatureLength, int flags);

        [System.Runtime.InteropServices.DllImport("ncrypt.dll", EntryPoint = "NCryptImportKey", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern uint NCryptImportKey(nint provider, nint importKey, string blobType, nint parameterList, out nint key, byte[] data, int dataLength, int flags);

        [System.Runtime.InteropServices.DllImport("ncrypt.dll", EntryPoint = "NCryptFreeObject", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern uint NCryptFreeObject(nint handle);

        /// <summary>
        /// Maps curve indices 0, 1 and 2 to the shared P-256, P-384 and P-521 instances. Any other
        /// index, including the Edwards indices 3 and 4, returns null.
        /// </summary>
        public static EcCurveState GetCurve(int curveIndex) {
            return curveIndex == 0 ? EcCurveState.Secp256r1 : curveIndex == 1 ? EcCurveState.Secp384r1 : curveIndex == 2 ? EcCurveState.Secp521r1 : null;
        }

        /// <summary>
        /// Finds a curve by comparing all six of its byte arrays against each named curve in turn,
        /// returning 0, 1 or 2 for the first full match and -1 otherwise. A curve that differs in
        /// even one array, such as the generator, maps to -1.
        /// </summary>
        public static int GetCurveIndex(EcCurveState curve) {
            return
            (BytesMatch(curve.Data, EcCurveState.Secp256r1.Data) && BytesMatch(curve.CurveA, EcCurveState.Secp256r1.CurveA) && BytesMatch(curve.CurveB, EcCurveState.Secp256r1.CurveB) && BytesMatch(curve.CurveP, EcCurveState.Secp256r1.CurveP) && BytesMatch(curve.CurveN, EcCurveState.Secp256r1.CurveN) && BytesMatch(curve.CurveG, EcCurveState.Secp256r1.CurveG)) ? 0 :
            (BytesMatch(curve.Data, EcCurveState.Secp384r1.Data) && BytesMatch(curve.CurveA, EcCurveState.Secp384r1.CurveA) && BytesMatch(curve.CurveB, EcCurveState.Secp384r1.CurveB) && BytesMatch(curve.CurveP, EcCurveState.Secp384r1.CurveP) && BytesMatch(curve.CurveN, EcCurveState.Secp384r1.CurveN) && BytesMatch(curve.CurveG, EcCurveState.Secp384r1.CurveG)) ? 1 :
            (BytesMatch(curve.Data, EcCurveState.Secp521r1.Data) && BytesMatch(curve.CurveA, EcCurveState.Secp521r1.CurveA) && BytesMatch(curve.CurveB, EcCurveState.Secp521r1.CurveB) && BytesMatch(curve.CurveP, EcCurveState.Secp521r1.CurveP) && BytesMatch(curve.CurveN, EcCurveState.Secp521r1.CurveN) && BytesMatch(curve.CurveG, EcCurveState.Secp521r1.CurveG)) ? 2 :
            -1;
        }

        /// <summary>
        /// Identical references match at once, and a single null fails. Otherwise the two arrays
        /// are compared with ByteBuffer.ContentEquals after each is passed through CryptoHelpers.u.
        /// </summary>
        private static bool BytesMatch(byte[] first, byte[] second) {
            if (first == second) {
                return true;
            }

            if (first == null || second == null) {
                return false;
            }

            return ByteBuffer.ContentEquals(CryptoHelpers.u(first), CryptoHelpers.u(second));
        }

        /// <summary>
        /// The OID comparison ignores case. The indices match CurveIndexToOid and
        /// GetCoordinateSize, so an OID converted to an index and back returns the same constant.
        /// Unknown OIDs give -1.
        /// </summary>
        public static int OidToCurveIndex(string oid) {
            return
            CertificateCodec.EqualsIgnoreCase(oid, OidNistP256) ? 0 :
            CertificateCodec.EqualsIgnoreCase(oid, OidNistP384) ? 1 :
            CertificateCodec.EqualsIgnoreCase(oid, OidNistP521) ? 2 :
            CertificateCodec.EqualsIgnoreCase(oid, OidEd25519) ? 3 :
            CertificateCodec.EqualsIgnoreCase(oid, OidEd448) ? 4 :
            -1;
        }

        /// <summary>
        /// Inverse of OidToCurveIndex. An out-of-range index returns an empty string rather than
        /// throwing.
        /// </summary>
        public static string CurveIndexToOid(int curveIndex) {
            return curveIndex == 0 ? OidNistP256 : curveIndex == 1 ? OidNistP384 : curveIndex == 2 ? OidNistP521 : curveIndex == 3 ? OidEd25519 : curveIndex == 4 ? OidEd448 : "";
        }

        /// <summary>
        /// Bytes per coordinate or Edwards key for each curve index, and -1 for unknown. P-521
        /// gives 66 because (521 + 7) / 8 = 66.
        /// </summary>
        public static int GetCoordinateSize(int curveIndex) {
            return curveIndex == 0 ? 32 : curveIndex == 1 ? 48 : curveIndex == 2 ? 66 : curveIndex == 3 ? 32 : curveIndex == 4 ? 57 : -1;
        }

        /// <summary>
        /// Produces an uncompressed point with layout 0x04, then X, then Y. With 32-byte
        /// coordinates the result is 65 bytes. Only the uncompressed form is supported, so passing
        /// compressed = true always throws.
        /// </summary>
        public static byte[] EncodePoint(bool compressed, byte[] x, byte[] y) {
            byte[] point = new byte[x.Length + y.Length + 1];

            if (compressed) {
                throw new HttpOpsException("Unsupported compressed point.");
            } else {
                point[0] = 4;
                CertificateUtilities.o<System.Array, System.Array>(x, 0, point, 1, x.Length, 809, '̠');
                CertificateUtilities.o<System.Array, System.Array>(y, 0, point, 1 + x.Length, y.Length, 500, 'ǽ');
                return point;
            }
        }

        /// <summary>
        /// Splits an uncompressed point into caller-allocated x and y arrays. Both must already be
        /// at least half the point length.
        /// </summary>
        public static void SplitPublicPoint(byte[] point, ref byte[] x, ref byte[] y) {
            int offset = 0;

            // One leading zero byte before the 0x04 tag is tolerated and skipped.
            if (point[0] == 0) {
                offset++;
            }

            if (point[offset] == 4) {
                // The size is derived from the full length, including any skipped zero byte. A
                // 65-byte point gives (65 − 1) / 2 = 32, and a 66-byte point with a leading zero
                // gives 65 / 2 = 32, so both split into 32-byte halves.
                int size = (point.Length - 1) / 2;
                CertificateUtilities.o<System.Array, System.Array>(point, offset + 1, x, 0, size, 691, 'ʺ');
                CertificateUtilities.o<System.Array, System.Array>(point, offset + 1 + size, y, 0, size, 621, 'ɤ');
            } else {
                throw new HttpOpsException("Unsupported compressed point.");
            }
        }

        /// <summary>
        /// Starts with no key material, curve index 0, the provider path, UseFips true
        /// (concatenated r||s signatures) and an empty EdDSA context in ParameterBytes.
        /// </summary>
        public CngEcDsa() {
            state = new TextHolder2.HashState();
            this.privateKey = null;
            base.KeyBytes = null;
            state.Data = null;
            state.Owner = null;
            base.UseFips = true;
            state.IsClosed = false;
            IsInitialized = false;
            state.Count = 0;
            reserved = 0;
            base.BlockLength = 0;
            Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            base.Rounds = 0;
            base.IsDirty = false;
            state.IsFinal = false;
            base.Iterations = 0;
            PublicKeyBytes = null;
            base.SignatureBytes = null;
            state.IsDirty = false;
            base.ParameterBytes = EmptyContext;
            base.KeyLength = 0;
            useProvider = true;
        }

        /// <summary>
        /// Switches between the CNG provider backend and the managed backend for later NIST-curve
        /// operations.
        /// </summary>
        public void SetPersistKey(bool enabled) {
            useProvider = enabled;
        }

        /// <summary>
        /// Sets UseFips. When true, signatures are plain r||s. When false, signatures are returned
        /// through SplitSignature or CryptoHelpers.a, and managed signing reduces a long hash
        /// modulo the order when IsInitialized is set.
        /// </summary>
        public void SetIncludePrivate(bool enabled) {
            base.UseFips = enabled;
        }

        /// <summary>
        /// Stores the curve index (0–4) in KeyLength. This index drives algorithm names, blob tags,
        /// coordinate sizes and the Edwards/NIST dispatch.
        /// </summary>
        public void SetCurveType(int curveType) {
            base.KeyLength = curveType;
        }

        /// <summary>
        /// Edwards indices are handed to ExportEdwardsParameters. For NIST curves, a key is
        /// generated first if no public X exists yet. The blob's Generator holds public X, Subgroup
        /// holds public Y, and Prime holds the private scalar, filled only when includePrivate is
        /// true.
        /// </summary>
        public override DsaKeyBlob ExportKeyData(bool includePrivate) {
            if (base.KeyLength == 3 || base.KeyLength == 4) {
                return ExportEdwardsParameters(includePrivate);
            }

            if (base.KeyBytes == null) {
                // The provider path creates a CNG key and reads it back through ImportCngBlob. The
                // managed path runs GenerateKeyPair and copies each blob field into this instance,
                // including the curve object from Seed.
                if (useProvider) {
                    this.GenerateWithProvider();
                } else {
                    var generated = new DsaKeyBlob();
                    generated.Version = base.KeyLength;
                    GenerateKeyPair(generated);
                    base.KeyBytes = generated.Generator;
                    state.Data = generated.Subgroup;
                    this.privateKey = generated.Prime;
                    state.Owner = generated.Seed;
                }
            }

            var parameters = new DsaKeyBlob();
            parameters.Version = base.KeyLength;
            parameters.Generator = base.KeyBytes;
            parameters.Subgroup = state.Data;

            if (includePrivate) {
                parameters.Prime = this.privateKey;
            }

            return parameters;
        }

        /// <summary>
        /// Edwards indices go to ImportEdwardsParameters. NIST keys need both coordinates, and the
        /// private scalar is optional.
        /// </summary>
        public override void ImportKeyData(DsaKeyBlob key) {
            if (base.KeyLength == 3 || base.KeyLength == 4) {
                this.ImportEdwardsParameters(key);
            } else {
                // Rejects a missing coordinate, or one for which BigNumber's X() returns 0, before
                // any field is changed, so a failed import leaves the existing key in place.
                if (key.Generator == null || new BigNumber(1, key.Generator).X() == 0 || key.Subgroup == null || new BigNumber(1, key.Subgroup).X() == 0) {
                    throw new System.Security.Cryptography.CryptographicException("Specified ECC parameters are invalid.");
                }

                base.KeyBytes = new byte[key.Generator.Length];
                CertificateUtilities.o<System.Array, System.Array>(key.Generator, 0, base.KeyBytes, 0, base.KeyBytes.Length, 819, '̺');
                state.Data = new byte[key.Subgroup.Length];
                CertificateUtilities.o<System.Array, System.Array>(key.Subgroup, 0, state.Data, 0, state.Data.Length, 993, 'Ϩ');

                // A blob without Prime clears any earlier private key. The instance then becomes
                // verify-only, and SignHash will throw.
                if (key.Prime != null) {
                    this.privateKey = new byte[key.Prime.Length];
                    CertificateUtilities.o<System.Array, System.Array>(key.Prime, 0, this.privateKey, 0, this.privateKey.Length, 125, 't');
                } else {
                    this.privateKey = null;
                }

                // The blob's Version replaces the curve index set earlier, and Seed becomes the
                // curve object that EnsureCurve later aligns to it.
                base.KeyLength = key.Version;
                state.Owner = key.Seed;
            }
        }

        /// <summary>
        /// Throws unless the curve index is 3 or 4.
        /// </summary>
        public DsaKeyBlob ExportEdwardsParameters(bool includePrivate) {
            if (base.KeyLength != 3 && base.KeyLength != 4) {
                throw new System.Security.Cryptography.CryptographicException("Invalid Curve.");
            }

            bool isEd25519 = base.KeyLength == 3;

            // If only PublicKeyBytes is held, SignatureBytes is derived from it through
            // EdwardsMath.T. If neither is held, a new pair of 32 bytes (index 3) or 57 bytes
            // (index 4) is filled by EdwardsMath.b or EdwardsMath.s.
            if (base.SignatureBytes == null && PublicKeyBytes != null) {
                base.SignatureBytes = EdwardsMath.T(PublicKeyBytes);
            } else if (base.SignatureBytes == null && PublicKeyBytes == null) {
                if (isEd25519) {
                    base.SignatureBytes = new byte[32];
                    PublicKeyBytes = new byte[32];
                    EdwardsMath.b(base.SignatureBytes, PublicKeyBytes);
                } else {
                    base.SignatureBytes = new byte[57];
                    PublicKeyBytes = new byte[57];
                    EdwardsMath.s(base.SignatureBytes, PublicKeyBytes);
                }
            }

            var parameters = new DsaKeyBlob();
            // The blob's PrivateKey slot always receives SignatureBytes. The PublicKey slot
            // receives PublicKeyBytes only when includePrivate is true.
            parameters.PrivateKey = base.SignatureBytes;

            if (includePrivate) {
                parameters.PublicKey = PublicKeyBytes;
            }

            return parameters;
        }

        /// <summary>
        /// EdwardsMath.I must accept the pair before anything is stored; state.IsClosed is passed
        /// along to it.
        /// </summary>
        public void ImportEdwardsParameters(DsaKeyBlob key) {
            if (!EdwardsMath.I(key.PrivateKey, key.PublicKey, state.IsClosed)) {
                throw new System.Security.Cryptography.CryptographicException("Specified EdDSA parameters are invalid.");
            }

            PublicKeyBytes = key.PublicKey;
            base.SignatureBytes = key.PrivateKey;

            // When only PublicKeyBytes arrives, SignatureBytes is filled from it through
            // EdwardsMath.T, the same derivation that export uses.
            if (PublicKeyBytes != null && base.SignatureBytes == null) {
                base.SignatureBytes = EdwardsMath.T(PublicKeyBytes);
            }

            // Infers the curve from the key length: 32 bytes selects index 3 and any other length
            // selects 4.
            base.KeyLength = base.SignatureBytes.Length == 32 ? 3 : 4;
        }

        /// <summary>
        /// Takes the EdDSA route only when state.IsDirty is set and the curve index is 3 or 4.
        /// Otherwise it requires a hash, both public coordinates and a private scalar, then
        /// dispatches on useProvider.
        /// </summary>
        public byte[] SignHash(byte[] hash) {
            if (state.IsDirty && IsEdwardsCurve()) {
                return SignEdDsa(hash);
            }

            if (hash == null) {
                throw new System.ArgumentNullException("rgbHash");
            }

            if (base.KeyBytes == null || state.Data == null) {
                throw new System.Security.Cryptography.CryptographicException("ECC parameters not set.");
            }

            if (this.privateKey == null) {
                throw new System.Security.Cryptography.CryptographicException("Cannot sign without a private key.");
            }

            return useProvider ? SignWithProvider(hash) : SignManaged(hash);
        }

        /// <summary>
        /// Uses the same EdDSA routing rule as SignHash. The NIST path needs a hash, a signature
        /// and both public coordinates, but no private key.
        /// </summary>
        public bool VerifyHash(byte[] hash, byte[] signature) {
            if (state.IsDirty && IsEdwardsCurve()) {
                return VerifyEdDsa(hash, signature);
            }

            if (hash == null) {
                throw new System.ArgumentNullException("rgbHash");
            }

            if (signature == null) {
                throw new System.ArgumentNullException("rgbSignature");
            }

            if (base.KeyBytes == null || state.Data == null) {
                throw new System.Security.Cryptography.CryptographicException("ECC parameters not set.");
            }

            // Both backends accept either signature form. The provider path first converts it with
            // JoinSignatureParts, and the managed path parses it itself.
            return useProvider ? this.VerifyWithProvider(hash, signature) : this.VerifyManaged(hash, signature);
        }

        /// <summary>
        /// Reads a CNG ECC key blob: an 8-byte header followed by X, Y and, for private blobs, D,
        /// all of equal size.
        /// </summary>
        public void ImportCngBlob(byte[] blob) {
            // The fourth header byte is the tag digit built in BuildKeyBlob. The ASCII code of an
            // even digit ('2', 0x32) marks a private blob, and an odd digit ('1', 0x31) marks a
            // public one.
            bool hasPrivate = blob[3] % 2 == 0;
            int parts = hasPrivate ? 3 : 2;
            // For example, a private P-256 blob is 8 + 3 × 32 = 104 bytes, giving size 32, and a
            // public P-384 blob is 8 + 2 × 48 = 104 bytes, giving size 48.
            int size = (blob.Length - 8) / parts;

            if (size < 32) {
                throw new HttpOpsException("Invalid CNGKey");
            }

            // Sizes 32, 48 and 66 set curve index 0, 1 or 2. Any other size of at least 32 keeps
            // the current index.
            base.KeyLength = size == 32 ? 0 : (size == 48 ? 1 : (size == 66 ? 2 : base.KeyLength));
            base.KeyBytes = new byte[size];
            state.Data = new byte[size];
            int offset = 8;
            CertificateUtilities.o<System.Array, System.Array>(blob, offset, base.KeyBytes, 0, base.KeyBytes.Length, 763, '˲');
            offset += size;
            CertificateUtilities.o<System.Array, System.Array>(blob, offset, state.Data, 0, state.Data.Length, 566, 'ȿ');

            // D follows Y at offset 8 + 2 × size. Public blobs leave privateKey unchanged.
            if (hasPrivate) {
                this.privateKey = new byte[size];
                offset += size;
                System.Array.Copy(blob, offset, this.privateKey, 0, this.privateKey.Length);
            }
        }

        /// <summary>
        /// Builds the blob that ImportIntoProvider hands to NCryptImportKey. The four-character tag
        /// is "EC" plus 'K' or 'S' plus a digit, followed by the coordinate size, then X, Y and
        /// optionally D, each padded to that size.
        /// </summary>
        private byte[] BuildKeyBlob(byte[] x, byte[] y, byte[] d, bool includePrivate, bool forKeyExchange) {
            var blob = new TextBuilder2();
            blob.Append("EC");
            blob.Append(forKeyExchange ? 'K' : 'S');
            int size = GetCoordinateSize(base.KeyLength);

            // Digits pair up per curve: odd for public and even for private, such as "ECS1"/"ECS2"
            // for index 0. The Edwards indices and unknown indices throw here.
            if (base.KeyLength == 0) {
                blob.Append(includePrivate ? "2" : "1");
            } else if (base.KeyLength == 1) {
                blob.Append(includePrivate ? "4" : "3");
            } else if (base.KeyLength == 2) {
                blob.Append(includePrivate ? "6" : "5");
            } else {
                throw new HttpOpsException(702, "Not supported curve.");
            }

            // CertificateCodec.EncodeLongLittleEndian writes the size into 4 bytes, completing the
            // 8-byte header that ImportCngBlob skips.
            blob.Append(CertificateCodec.EncodeLongLittleEndian(size, 4));
            blob.Append(PadToLength(x, size));
            blob.Append(PadToLength(y, size));

            if (includePrivate) {
                blob.Append(PadToLength(d, size));
            }

            byte[] result = blob.ToBytes();
            return result;
        }

        /// <summary>
        /// Fits a big-endian value to an exact width. Null or exact-width input is returned
        /// unchanged, and shorter input is left-padded with zero bytes.
        /// </summary>
        public static byte[] PadToLength(byte[] value, int length) {
            byte[] result;

            if (value == null || value.Length == length) {
                result = value;
            } else if (value.Length < length) {
                var buffer = new ByteBuffer();

                // For a 30-byte value and length 32, two zero bytes are appended before the value,
                // giving 32 bytes.
                while (buffer.Count() + value.Length < length) {
                    buffer.AppendByte(0);
                }

                buffer.AppendAll(value);
                result = buffer.ToArray();
            } else {
                // Longer input is passed through CryptoHelpers.u only while it still starts with a
                // zero byte and exceeds the length. A longer value with a nonzero first byte is
                // returned as is.
                while (value.Length > 0 && value[0] == 0 && value.Length > length) {
                    value = CryptoHelpers.u(value);
                }

                result = value;
            }

            return result;
        }

        /// <summary>
        /// Returns the CNG algorithm identifier for NIST indices 0–2 and an empty string for any
        /// other index.
        /// </summary>
        private string GetAlgorithmName() {
            return base.KeyLength == 0 ? EcdsaP256Name : base.KeyLength == 1 ? EcdsaP384Name : base.KeyLength == 2 ? EcdsaP521Name : "";
        }

        /// <summary>
        /// Opens the named storage provider only when the handle is still zero, so a handle that is
        /// already open is reused. Failures are raised through CheckStatus.
        /// </summary>
        private void OpenProvider(ref nint provider) {
            uint status = 0;

            if (provider.Equals(System.IntPtr.Zero)) {
                status = NCryptOpenStorageProvider(out provider, StorageProviderName, 0);

                if (status != 0) {
                    CheckStatus(status);
                }
            }
        }

        /// <summary>
        /// Turns a nonzero ncrypt status into an HttpOpsException. Four specific codes get readable
        /// messages.
        /// </summary>
        private void CheckStatus(uint status) {
            if (status == 0) {
                return;
            }

            if (status == 2148073510) {
                throw new HttpOpsException("Inner Error: The supplied handle is invalid.");
            }

            if (status == 2148073512 || status == 2148073513) {
                throw new HttpOpsException("Inner Error: The buffer supplied to a function was too small.");
            }

            if (status == 2148073511) {
                throw new HttpOpsException("Inner Error: The parameter is incorrect.");
            }

            // Any other status is reported in hexadecimal after "Inner Error: 0x".
            throw new HttpOpsException(FeedbackTransformBase.JoinParts<string, string>("Inner Error: 0x", RandomAccessFile.ToRadixString(status, 16, 369, 341), 'ɧ', 632));
        }

        /// <summary>
        /// Imports the full key pair into a new provider handle, signs the hash, and frees both
        /// handles in the finally block.
        /// </summary>
        private byte[] SignWithProvider(byte[] hash) {
            byte[] signature = null;
            nint provider = System.IntPtr.Zero;
            nint key = System.IntPtr.Zero;
            this.ImportIntoProvider(base.KeyBytes, state.Data, this.privateKey, true, false, ref key, ref provider);
            uint status = 0;
            int length = 0;

            try {
                // The first call passes no output buffer and only reports the required signature
                // length. The second call fills a buffer of exactly that length.
                status = NCryptSignHash(key, System.IntPtr.Zero, hash, hash.Length, null, 0, out length, 0);

                if (status != 0) {
                    CheckStatus(status);
                }

                signature = new byte[length];
                status = NCryptSignHash(key, System.IntPtr.Zero, hash, hash.Length, signature, signature.Length, out length, 0);

                if (status != 0) {
                    CheckStatus(status);
                }

                // CNG returns r||s. When UseFips is false, that result is reshaped through
                // SplitSignature.
                if (!base.UseFips) {
                    signature = SplitSignature(signature);
                }
            } finally {
                FreeHandle(ref provider);
                FreeHandle(ref key);
            }

            return signature;
        }

        /// <summary>
        /// Imports only the public coordinates. privateKey is passed in but ignored because
        /// includePrivate is false.
        /// </summary>
        private bool VerifyWithProvider(byte[] hash, byte[] signature) {
            signature = JoinSignatureParts(signature, base.KeyLength);
            nint provider = System.IntPtr.Zero;
            nint key = System.IntPtr.Zero;

            try {
                this.ImportIntoProvider(base.KeyBytes, state.Data, this.privateKey, false, false, ref key, ref provider);
                uint status = NCryptVerifySignature(key, System.IntPtr.Zero, hash, hash.Length, signature, signature.Length, 0);
                // Any nonzero status, including errors that are not mismatches, is reported as a
                // failed verification rather than thrown.
                return status == 0;
            } finally {
                FreeHandle(ref provider);
                FreeHandle(ref key);
            }
        }

        /// <summary>
        /// Creates a new CNG key for the current curve index, makes it exportable, and reads back
        /// X, Y and D through ImportCngBlob.
        /// </summary>
        private void GenerateWithProvider() {
            uint status = 0;
            nint provider = System.IntPtr.Zero;
            nint key = System.IntPtr.Zero;

            try {
                this.OpenProvider(ref provider);
                // A null key name is used for the key creation call. The algorithm name requires
                // index 0–2.
                status = NCryptCreatePersistedKey(provider, out key, GetAlgorithmName(), null, 0, 0);

                if (status != 0) {
                    CheckStatus(status);
                }

                byte[] policy = TripleDesCipher.ToBytes(ExportPolicy, 53, '?');
                // The export policy must be set before NCryptFinalizeKey, because the later export
                // depends on it. Its bytes come from ExportPolicy.
                status = NCryptSetProperty(key, "Export Policy", policy, policy.Length, 2147483648);

                if (status != 0) {
                    CheckStatus(status);
                }

                status = NCryptFinalizeKey(key, 0);

                if (status != 0) {
                    CheckStatus(status);
                    return;
                }

                int length = 0;
                // Uses the same two-call sizing pattern as signing: query the length, then export
                // into a buffer of that size.
                status = NCryptExportKey(key, System.IntPtr.Zero, "ECCPRIVATEBLOB", System.IntPtr.Zero, null, 0, out length, 0);

                if (status != 0) {
                    CheckStatus(status);
                }

                byte[] blob = new byte[length];
                status = NCryptExportKey(key, System.IntPtr.Zero, "ECCPRIVATEBLOB", System.IntPtr.Zero, blob, blob.Length, out length, 0);

                if (status != 0) {
                    CheckStatus(status);
                }

                // Sets KeyBytes, state.Data and privateKey, and the curve index from the
                // coordinate size, so ExportKeyData can read them next.
                ImportCngBlob(blob);
            } finally {
                FreeHandle(ref provider);
                FreeHandle(ref key);
            }
        }

        /// <summary>
        /// Opens the provider if needed and releases any key already held in the ref handle, so the
        /// handle holds only the newly imported key afterwards.
        /// </summary>
        private void ImportIntoProvider(byte[] x, byte[] y, byte[] d, bool includePrivate, bool forKeyExchange, ref nint key, ref nint provider) {
            byte[] blob = BuildKeyBlob(x, y, d, includePrivate, forKeyExchange);
            this.OpenProvider(ref provider);
            FreeHandle(ref key);

            uint status = NCryptImportKey(provider, System.IntPtr.Zero, includePrivate ? "ECCPRIVATEBLOB" : "ECCPUBLICBLOB", System.IntPtr.Zero, out key, blob, blob.Length, 0);

            if (status != 0) {
                CheckStatus(status);
            }
        }

        /// <summary>
        /// Resets the caller's variable to zero after NCryptFreeObject, so it no longer holds the
        /// released handle.
        /// </summary>
        private void FreeHandle(ref nint handle) {
            if (ElGamalBase.CompareHandles(handle, System.IntPtr.Zero, 'Š', 343)) {
                NCryptFreeObject(handle);
                handle = System.IntPtr.Zero;
            }
        }

        public override void FromXmlString(string xml) {
        }

        public override string ToXmlString(bool includePrivate) {
            return "";
        }

        public override string SignatureAlgorithm {
            get { return "ECDsa"; }
        }

        public override string KeyExchangeAlgorithm {
            get { return null; }
        }

        ~CngEcDsa() {
        }

        protected override void Dispose(bool disposing) {
        }

        /// <summary>
        /// Creates the curve object on first use and re-levels it when the curve index has changed
        /// since it was set.
        /// </summary>
        private void EnsureCurve() {
            if (state.Owner == null) {
                state.Owner = new EcCurveState();
            }

            if (state.Owner.GetLevel() != base.KeyLength) {
                state.Owner.SetLevel(base.KeyLength);
            }
        }

        /// <summary>
        /// Requires a valid curve. When state.IsClosed is set, it also requires ValidatePublicPoint
        /// to accept the stored scalar and coordinates.
        /// </summary>
        private void ValidateKey() {
            if (state.Owner == null || (!state.Owner.IsValid())) {
                throw new System.Security.Cryptography.CryptographicException("Invalid curve parameters");
            }

            if (state.IsClosed && !ValidatePublicPoint(state.Owner, this.privateKey, base.KeyBytes, state.Data)) {
                throw new System.Security.Cryptography.CryptographicException("The key is invalid");
            }
        }

        /// <summary>
        /// Fills the blob with a random key pair on the curve given by key.Version: Prime gets the
        /// scalar, Generator gets public X, Subgroup gets public Y, and Seed gets the curve, which
        /// is created if absent.
        /// </summary>
        private static void GenerateKeyPair(DsaKeyBlob key) {
            if (key.Seed == null) {
                key.Seed = new EcCurveState();
            }

            EcCurveState curve = key.Seed;

            if (curve.GetLevel() != key.Version) {
                curve.SetLevel(key.Version);
            }

            LargeInteger baseX = new LargeInteger();
            LargeInteger baseY = new LargeInteger();
            LargeInteger coeffA = new LargeInteger();
            LargeInteger coeffB = new LargeInteger();
            LargeInteger order = new LargeInteger();
            LargeInteger modulus = new LargeInteger();
            LargeInteger secret = new LargeInteger();
            LargeInteger publicX = new LargeInteger();
            LargeInteger publicY = new LargeInteger();
            LargeInteger random = new LargeInteger();

            // The modulus comes from Data and the order from CurveG. The base point coordinates
            // CurveP and CurveN, and the coefficients, are reduced modulo the modulus.
            LargeInteger.ReadBytes(curve.Data, 0, curve.Data.Length, modulus);
            LargeInteger.ReadBytes(curve.CurveG, 0, curve.CurveG.Length, order);

            EcCurveState.ReduceModulo(curve.CurveP, modulus, ref baseX);
            EcCurveState.ReduceModulo(curve.CurveN, modulus, ref baseY);
            EcCurveState.ReduceModulo(curve.CurveA, modulus, ref coeffA);
            EcCurveState.ReduceModulo(curve.CurveB, modulus, ref coeffB);

            // Draws as many random words as the order has and reduces them modulo the order. Zero
            // is redrawn, so the scalar falls in 1 to order − 1.
            do {
                LargeInteger.FillRandom(random, order.WordCount);
                LargeInteger.Modulo(random, order, ref secret);
            } while (LargeInteger.IsZero(secret));

            // Converts bits to bytes, rounding up: a 256-bit order gives (256 + 7) >> 3 = 32
            // bytes, and a 521-bit order gives 66.
            int secretLength = EcCurveState.GetBitLength(curve.CurveG) + 7 >> 3;
            int pointLength;

            // The curve's Mode selects between the ProcessQuad and ProcessInversionStep scalar
            // multiplications. Any other mode throws before the blob is filled.
            if (curve.Mode == 24577) {
                pointLength = EcCurveState.GetBitLength(curve.Data) + 7 >> 3;
                BinaryFieldMath.ProcessQuad(baseX, baseY, modulus, coeffA, secret, curve.CurveId, ref publicX, ref publicY);
            } else if (curve.Mode == 24578) {
                pointLength = EcCurveState.GetBitLength(curve.Data) + 7 - 1 >> 3;
                BinaryFieldMath.ProcessInversionStep(baseX, baseY, coeffA, coeffB, modulus, secret, curve.CurveId, ref publicX, ref publicY);
            } else {
                throw new System.Security.Cryptography.CryptographicException("Unsupported field");
            }

            key.Prime = BinaryFieldMath.ToBytesTrimmed(secret, secretLength);
            key.Generator = BinaryFieldMath.ToBytesTrimmed(publicX, pointLength);
            key.Subgroup = BinaryFieldMath.ToBytesTrimmed(publicY, pointLength);
        }

        /// <summary>
        /// Managed ECDSA signing. It loads the curve, checks that every input is present, converts
        /// the hash to an integer, draws a nonce, computes r and s, and returns them in the format
        /// selected by UseFips.
        /// </summary>
        private byte[] SignManaged(byte[] hash) {
            this.EnsureCurve();
            byte[] orderBytes = state.Owner.CurveG;
            byte[] modulusBytes = state.Owner.Data;
            byte[] secretBytes = this.privateKey;
            byte[] aBytes = state.Owner.CurveA;
            byte[] bBytes = state.Owner.CurveB;
            byte[] xBytes = state.Owner.CurveP;
            byte[] yBytes = state.Owner.CurveN;
            int curveId = state.Owner.CurveId;
            int fieldMode = state.Owner.Mode;

            // Each curve array and the private scalar must be non-null and non-empty. Otherwise
            // the method throws before any arithmetic.
            if (orderBytes == null || orderBytes.Length == 0 || modulusBytes == null || modulusBytes.Length == 0 || secretBytes == null || secretBytes.Length == 0 || aBytes == null || aBytes.Length == 0 || bBytes == null || bBytes.Length == 0 || xBytes == null || xBytes.Length == 0 || yBytes == null || yBytes.Length == 0) {
                throw new System.Security.Cryptography.CryptographicException("Bad key material.");
            }

            // Must run after EnsureCurve, because it reads state.Owner.
            this.ValidateKey();
            LargeInteger hashValue = new LargeInteger();
            LargeInteger baseX = new LargeInteger();
            LargeInteger baseY = new LargeInteger();
            LargeInteger coeffA = new LargeInteger();
            LargeInteger coeffB = new LargeInteger();
            LargeInteger order = new LargeInteger();
            LargeInteger modulus = new LargeInteger();
            LargeInteger secret = new LargeInteger();
            LargeInteger r = new LargeInteger();
            LargeInteger s = new LargeInteger();
            LargeInteger pointX = new LargeInteger();
            LargeInteger temp = new LargeInteger();
            LargeInteger nonce = new LargeInteger();
            LargeInteger nonceInverse = new LargeInteger();
            LargeInteger remainder = new LargeInteger();

            LargeInteger.ReadBytes(modulusBytes, 0, modulusBytes.Length, modulus);
            LargeInteger.ReadBytes(orderBytes, 0, orderBytes.Length, order);

            EcCurveState.ReduceModulo(xBytes, modulus, ref baseX);
            EcCurveState.ReduceModulo(yBytes, modulus, ref baseY);
            EcCurveState.ReduceModulo(aBytes, modulus, ref coeffA);
            EcCurveState.ReduceModulo(bBytes, modulus, ref coeffB);

            // Byte width of the order. It fixes the nonce size and the width of r and s in the
            // output.
            int length = LargeInteger.BitLength(order) + 7 >> 3;

            LargeInteger.ReadBytes(hash, 0, hash.Length, hashValue);
            LargeInteger.ReadBytes(secretBytes, 0, secretBytes.Length, secret);

            // When UseFips is false and IsInitialized is set, a hash larger than the order is
            // reduced modulo the order. Otherwise the excess low bits are shifted away.
            if (!base.UseFips && IsInitialized) {
                if (LargeInteger.IsGreater(hashValue, order)) {
                    LargeInteger.Modulo(hashValue, order, ref remainder);
                    LargeInteger.CopyFrom(ref hashValue, remainder);
                }
            } else {
                // For example, a 64-byte hash against a 256-bit order gives 512 − 256 = 256 bits,
                // so the hash is shifted right by 256. A hash no longer than the order is left
                // alone.
                int excessBits = (hash.Length << 3) - LargeInteger.BitLength(order);

                if (excessBits > 0) {
                    LargeInteger.ShiftRightBits(hashValue, excessBits);
                }
            }

            do {
                // (length + 3) >> 2 turns bytes into 32-bit words: a 32-byte order gives 8 words
                // and a 66-byte order gives 17.
                LargeInteger.FillRandom(nonce, length + 3 >> 2);
                LargeInteger.Modulo(nonce, order, ref remainder);

                // A nonce that reduces to zero is replaced by remainder plus one, so the nonce is
                // never zero.
                if (LargeInteger.IsZero(remainder)) {
                    LargeInteger.AddWord(remainder, 1u, nonce);
                } else {
                    LargeInteger.CopyFrom(ref nonce, remainder);
                }

                if (fieldMode == 24577) {
                    BinaryFieldMath.ProcessQuad(baseX, baseY, modulus, coeffA, nonce, curveId, ref pointX, ref temp);
                } else if (fieldMode == 24578) {
                    BinaryFieldMath.ProcessInversionStep(baseX, baseY, coeffA, coeffB, modulus, nonce, curveId, ref pointX, ref temp);
                } else {
                    throw new System.Security.Cryptography.CryptographicException("Unsupported field");
                }

                // r is the x coordinate of the nonce multiple, reduced modulo the order. A zero r
                // restarts the loop with a new nonce.
                LargeInteger.Modulo(pointX, order, ref r);
            } while (LargeInteger.IsZero(r));

            // ExtendedEuclid runs on the nonce and the order first. The secret is then combined
            // with r, the hash is added, the sum is combined with nonceInverse, and the result is
            // reduced modulo the order to give s. temp and pointX are reused as scratch, so
            // reordering these calls changes what they hold.
            LargeInteger.ExtendedEuclid(nonce, order, ref remainder, ref nonceInverse);
            LargeInteger.ModInverse(secret, r, ref temp);
            LargeInteger.Add(temp, hashValue, pointX);
            LargeInteger.ModInverse(pointX, nonceInverse, ref temp);
            LargeInteger.Modulo(temp, order, ref s);

            // Both halves are fixed to the order's byte width, so a concatenated P-256 signature
            // is always 64 bytes.
            byte[] rBytes = BinaryFieldMath.ToBytesTrimmed(r, length);
            byte[] sBytes = BinaryFieldMath.ToBytesTrimmed(s, length);

            // With UseFips set the result is r||s. Otherwise the halves are passed to
            // CryptoHelpers.a.
            if (base.UseFips) {
                byte[] joined = new byte[rBytes.Length + sBytes.Length];
                CertificateUtilities.o<System.Array, System.Array>(rBytes, 0, joined, 0, rBytes.Length, 1005, 'Ϥ');
                CertificateUtilities.o<System.Array, System.Array>(sBytes, 0, joined, rBytes.Length, sBytes.Length, 737, '˨');
                return joined;
            } else {
                return CryptoHelpers.a(rBytes, sBytes);
            }
        }

        /// <summary>
        /// Managed ECDSA verification. It parses r and s, range-checks them and the public
        /// coordinates, rebuilds a point from two scalar multiplications, and compares its x
        /// coordinate modulo the order with r.
        /// </summary>
        private bool VerifyManaged(byte[] hash, byte[] signature) {
            this.EnsureCurve();
            this.ValidateKey();
            var parts = new SspiContext();
            // When CryptoHelpers.k reports true, it has already filled r and s into the parts
            // buffers. Otherwise the signature is treated as raw concatenated halves.
            bool isEncoded = CryptoHelpers.k(signature, parts);

            if (!isEncoded) {
                // The first coordinate-size bytes are r and the rest are s. For P-256, a 64-byte
                // signature splits into 32 + 32.
                int size = GetCoordinateSize(base.KeyLength);
                parts.PrimaryBuffer = new byte[size];
                CertificateUtilities.o<System.Array, System.Array>(signature, 0, parts.PrimaryBuffer, 0, size, 66, 'K');
                int remaining = signature.Length - size;

                // A signature no longer than one coordinate has no s part, so it is rejected.
                if (remaining <= 0) {
                    return false;
                }

                parts.SecondaryBuffer = new byte[remaining];
                CertificateUtilities.o<System.Array, System.Array>(signature, size, parts.SecondaryBuffer, 0, remaining, 846, '͇');
            }

            byte[] orderBytes = state.Owner.CurveG;
            byte[] modulusBytes = state.Owner.Data;
            byte[] aBytes = state.Owner.CurveA;
            byte[] bBytes = state.Owner.CurveB;
            byte[] xBytes = state.Owner.CurveP;
            byte[] yBytes = state.Owner.CurveN;
            byte[] publicXBytes = base.KeyBytes;
            byte[] publicYBytes = state.Data;
            int curveId = state.Owner.CurveId;
            int fieldMode = state.Owner.Mode;

            if (orderBytes == null || orderBytes.Length == 0 || modulusBytes == null || modulusBytes.Length == 0 || aBytes == null || aBytes.Length == 0 || bBytes == null || bBytes.Length == 0 || xBytes == null || xBytes.Length == 0 || yBytes == null || yBytes.Length == 0 || publicXBytes == null || publicXBytes.Length == 0 || publicYBytes == null || publicYBytes.Length == 0) {
                throw new System.Security.Cryptography.CryptographicException("Bad key material.");
            }

            LargeInteger hashValue = new LargeInteger();
            LargeInteger baseX = new LargeInteger();
            LargeInteger baseY = new LargeInteger();
            LargeInteger coeffA = new LargeInteger();
            LargeInteger coeffB = new LargeInteger();
            LargeInteger order = new LargeInteger();
            LargeInteger modulus = new LargeInteger();
            LargeInteger publicX = new LargeInteger();
            LargeInteger publicY = new LargeInteger();
            LargeInteger r = new LargeInteger();
            LargeInteger s = new LargeInteger();
            LargeInteger sInverse = new LargeInteger();
            LargeInteger firstX = new LargeInteger();
            LargeInteger firstY = new LargeInteger();
            LargeInteger secondX = new LargeInteger();
            LargeInteger secondY = new LargeInteger();
            LargeInteger firstScalar = new LargeInteger();
            LargeInteger secondScalar = new LargeInteger();
            LargeInteger temp = new LargeInteger();

            LargeInteger.ReadBytes(modulusBytes, 0, modulusBytes.Length, modulus);
            LargeInteger.ReadBytes(orderBytes, 0, orderBytes.Length, order);

            EcCurveState.ReduceModulo(xBytes, modulus, ref baseX);
            EcCurveState.ReduceModulo(yBytes, modulus, ref baseY);
            EcCurveState.ReduceModulo(aBytes, modulus, ref coeffA);
            EcCurveState.ReduceModulo(bBytes, modulus, ref coeffB);

            // Public coordinates wider than the modulus in bytes are rejected before they are
            // reduced.
            int length = LargeInteger.BitLength(modulus) + 7 >> 3;

            if (publicXBytes.Length > length || publicYBytes.Length > length) {
                return false;
            }

            EcCurveState.ReduceModulo(publicXBytes, modulus, ref publicX);
            EcCurveState.ReduceModulo(publicYBytes, modulus, ref publicY);

            LargeInteger.ReadBytes(hash, 0, hash.Length, hashValue);
            LargeInteger.ReadBytes(parts.PrimaryBuffer, 0, parts.PrimaryBuffer.Length, r);
            LargeInteger.ReadBytes(parts.SecondaryBuffer, 0, parts.SecondaryBuffer.Length, s);

            // Mirrors the hash handling in signing, except that the choice depends on how the
            // signature was parsed (isEncoded), not on UseFips.
            if (!isEncoded && IsInitialized) {
                if (LargeInteger.IsGreater(hashValue, order)) {
                    LargeInteger.Modulo(hashValue, order, ref temp);
                    LargeInteger.CopyFrom(ref hashValue, temp);
                }
            } else {
                int excessBits = (hash.Length << 3) - LargeInteger.BitLength(order);

                if (excessBits > 0) {
                    LargeInteger.ShiftRightBits(hashValue, excessBits);
                }
            }

            // r or s of zero, or above the order, fails at once.
            if (LargeInteger.IsGreater(r, order) || LargeInteger.IsGreater(s, order) || LargeInteger.IsZero(r) || LargeInteger.IsZero(s)) {
                return false;
            }

            // sInverse comes from s and the order. Combining it with the hash and with r gives the
            // two scalars, each reduced modulo the order.
            LargeInteger.ExtendedEuclid(s, order, ref temp, ref sInverse);
            LargeInteger.ModInverse(sInverse, hashValue, ref temp);
            LargeInteger.Modulo(temp, order, ref firstScalar);
            LargeInteger.ModInverse(sInverse, r, ref temp);
            LargeInteger.Modulo(temp, order, ref secondScalar);

            // Multiplies the base point by the first scalar and the public point by the second,
            // then combines the two results. baseX and baseY are overwritten with the sum, so the
            // base point is no longer available below.
            if (fieldMode == 24577) {
                BinaryFieldMath.ProcessQuad(baseX, baseY, modulus, coeffA, firstScalar, curveId, ref firstX, ref firstY);
                BinaryFieldMath.ProcessQuad(publicX, publicY, modulus, coeffA, secondScalar, curveId, ref secondX, ref secondY);
                BinaryFieldMath.ProcessPairB(firstX, firstY, secondX, secondY, modulus, coeffA, curveId, ref baseX, ref baseY);
            } else if (fieldMode == 24578) {
                BinaryFieldMath.ProcessInversionStep(baseX, baseY, coeffA, coeffB, modulus, firstScalar, curveId, ref firstX, ref firstY);
                BinaryFieldMath.ProcessInversionStep(publicX, publicY, coeffA, coeffB, modulus, secondScalar, curveId, ref secondX, ref secondY);
                BinaryFieldMath.MultiplyPairA(firstX, firstY, secondX, secondY, coeffA, modulus, curveId, ref baseX, ref baseY);
            } else {
                throw new System.Security.Cryptography.CryptographicException("Unsupported field");
            }

            // A sum with no words in x is treated as a failed verification.
            if (baseX.WordCount == 0) {
                return false;
            }

            LargeInteger.Modulo(baseX, order, ref temp);
            return LargeInteger.IsEqual(temp, r);
        }

        /// <summary>
        /// Multiplies the peer's public point by the given scalar and returns the x coordinate as
        /// bytes at field width, for key agreement.
        /// </summary>
        public static byte[] ComputeSharedSecret(byte[] secretBytes, DsaKeyBlob publicKey, bool useCofactor) {
            // A blob without a curve object gets one created and leveled from its Version.
            if (publicKey.Seed == null) {
                publicKey.Seed = new EcCurveState();
                publicKey.Seed.SetLevel(publicKey.Version);
            }

            EcCurveState curve = publicKey.Seed;
            byte[] publicXBytes = publicKey.Generator;
            byte[] publicYBytes = publicKey.Subgroup;
            byte[] orderBytes = curve.CurveG;
            byte[] modulusBytes = curve.Data;
            byte[] aBytes = curve.CurveA;
            byte[] bBytes = curve.CurveB;
            int curveId = curve.CurveId;
            int fieldMode = curve.Mode;

            LargeInteger publicX = new LargeInteger();
            LargeInteger publicY = new LargeInteger();
            LargeInteger coeffA = new LargeInteger();
            LargeInteger coeffB = new LargeInteger();
            LargeInteger order = new LargeInteger();
            LargeInteger modulus = new LargeInteger();
            LargeInteger secret = new LargeInteger();
            LargeInteger sharedX = new LargeInteger();
            LargeInteger sharedY = new LargeInteger();

            // The peer coordinates and coefficients are read as given, without the modular
            // reduction used in signing.
            LargeInteger.ReadBytes(publicXBytes, 0, publicXBytes.Length, publicX);
            LargeInteger.ReadBytes(publicYBytes, 0, publicYBytes.Length, publicY);
            LargeInteger.ReadBytes(orderBytes, 0, orderBytes.Length, order);
            LargeInteger.ReadBytes(secretBytes, 0, secretBytes.Length, secret);
            LargeInteger.ReadBytes(modulusBytes, 0, modulusBytes.Length, modulus);
            LargeInteger.ReadBytes(aBytes, 0, aBytes.Length, coeffA);
            LargeInteger.ReadBytes(bBytes, 0, bBytes.Length, coeffB);

            // With useCofactor set and a curve Version above 1, the scalar is enlarged by
            // repeatedly adding the original value, with curve.Version as the loop bound.
            if (useCofactor && curve.Version > 1) {
                LargeInteger original = new LargeInteger();
                LargeInteger.CopyFrom(ref original, secret);

                for (int step = 2; step < curve.Version; step++) {
                    LargeInteger.Add(secret, original, secret);
                }
            }

            if (fieldMode == 24577) {
                BinaryFieldMath.ProcessQuad(publicX, publicY, modulus, coeffA, secret, curveId, ref sharedX, ref sharedY);
            } else if (fieldMode == 24578) {
                BinaryFieldMath.ProcessInversionStep(publicX, publicY, coeffA, coeffB, modulus, secret, curveId, ref sharedX, ref sharedY);
            } else {
                throw new System.Security.Cryptography.CryptographicException("Unsupported field");
            }

            // Serializes all words of x: 17 words give 68 bytes.
            int rawLength = sharedX.WordCount * 4;
            byte[] raw = BinaryFieldMath.ToBytesTrimmed(sharedX, rawLength);

            int fieldLength = curve.GetCounter();
            fieldLength = fieldLength + 7 >> 3;

            // Keeps the rightmost field-width bytes. For a 521-bit field, (521 + 7) >> 3 = 66, so
            // a 68-byte value loses its first 2 bytes.
            if (raw.Length > fieldLength) {
                byte[] trimmed = new byte[fieldLength];
                CertificateUtilities.o<System.Array, System.Array>(raw, raw.Length - fieldLength, trimmed, 0, fieldLength, 9, '\0');
                return trimmed;
            } else {
                return raw;
            }
        }

        /// <summary>
        /// EdDSA signing with the held key pair. The public and secret parts must both be present
        /// and of equal length: 32 bytes give a 64-byte signature and 57 bytes give a 114-byte
        /// signature.
        /// </summary>
        public byte[] SignEdDsa(byte[] message) {
            if (PublicKeyBytes == null || base.SignatureBytes == null || PublicKeyBytes.Length != base.SignatureBytes.Length) {
                throw new System.Security.Cryptography.CryptographicException("Bad key material.");
            }

            if (PublicKeyBytes.Length == 32) {
                byte[] signature = new byte[64];

                // state.IsDirty selects the flagged EdwardsMath routine. Otherwise an empty
                // ParameterBytes (the constructor default) selects the routine that takes no
                // context, and a non-empty one is passed along.
                if (state.IsDirty) {
                    EdwardsMath.a(message, 0, message.Length, true, base.ParameterBytes, base.SignatureBytes, PublicKeyBytes, signature);
                } else if (base.ParameterBytes == null || base.ParameterBytes.Length == 0) {
                    EdwardsMath.u(message, 0, message.Length, base.SignatureBytes, PublicKeyBytes, signature);
                } else {
                    EdwardsMath.E(message, 0, message.Length, base.ParameterBytes, base.SignatureBytes, PublicKeyBytes, signature);
                }

                return signature;
            } else if (PublicKeyBytes.Length == 57) {
                byte[] signature = new byte[114];

                if (state.IsDirty) {
                    EdwardsMath.H(message, 0, message.Length, true, base.ParameterBytes, base.SignatureBytes, PublicKeyBytes, signature);
                } else {
                    EdwardsMath.A(message, 0, message.Length, base.ParameterBytes, base.SignatureBytes, PublicKeyBytes, signature);
                }

                return signature;
            } else {
                throw new System.Security.Cryptography.CryptographicException("Bad key material.");
            }
        }

        /// <summary>
        /// The curve index and the stored key length must agree (3 with 32 bytes, 4 with 57 bytes),
        /// and the signature must be exactly twice the key length. Any mismatch returns false
        /// rather than throwing.
        /// </summary>
        public bool VerifyEdDsa(byte[] message, byte[] signature) {
            if (base.KeyLength == 3) {
                if (base.SignatureBytes == null || base.SignatureBytes.Length != 32) {
                    return false;
                }
            } else if (base.KeyLength == 4) {
                if (base.SignatureBytes == null || base.SignatureBytes.Length != 57) {
                    return false;
                }
            } else {
                return false;
            }

            if (base.SignatureBytes.Length == 32) {
                if (signature.Length != 64) {
                    return false;
                }

                // Follows the same IsDirty and context selection as SignEdDsa, so verifying needs
                // the same flag and ParameterBytes that were used for signing.
                if (state.IsDirty) {
                    return EdwardsMath.J(message, 0, message.Length, true, base.ParameterBytes, base.SignatureBytes, signature);
                } else if (base.ParameterBytes == null || base.ParameterBytes.Length == 0) {
                    return EdwardsMath.U(message, 0, message.Length, base.SignatureBytes, signature);
                } else {
                    return EdwardsMath.k(message, 0, message.Length, base.ParameterBytes, base.SignatureBytes, signature);
                }
            } else if (base.SignatureBytes.Length == 57) {
                if (signature.Length != 114) {
                    return false;
                }

                if (state.IsDirty) {
                    return EdwardsMath.P(message, 0, message.Length, true, base.ParameterBytes, base.SignatureBytes, signature);
                } else {
                    return EdwardsMath.j(message, 0, message.Length, base.ParameterBytes, base.SignatureBytes, signature);
                }
            }

            return false;
        }

        /// <summary>
        /// True only for curve indices 3 and 4.
        /// </summary>
        private bool IsEdwardsCurve() {
            return base.KeyLength == 4 || base.KeyLength == 3;
        }

        /// <summary>
        /// Produces the fixed-width r||s form used by CNG. When CryptoHelpers.k parses the
        /// signature, both parts are padded or trimmed to the coordinate size of curveIndex and
        /// concatenated. Otherwise the input is returned unchanged.
        /// </summary>
        protected static byte[] JoinSignatureParts(byte[] signature, int curveIndex) {
            var parts = new SspiContext();
            bool isEncoded = CryptoHelpers.k(signature, parts);

            if (isEncoded) {
                int size = GetCoordinateSize(curveIndex);
                parts.PrimaryBuffer = PadToLength(parts.PrimaryBuffer, size);
                parts.SecondaryBuffer = PadToLength(parts.SecondaryBuffer, size);
                byte[] joined = new byte[parts.PrimaryBuffer.Length + parts.SecondaryBuffer.Length];
                CertificateUtilities.o<System.Array, System.Array>(parts.PrimaryBuffer, 0, joined, 0, parts.PrimaryBuffer.Length, 883, 'ͺ');
                CertificateUtilities.o<System.Array, System.Array>(parts.SecondaryBuffer, 0, joined, parts.PrimaryBuffer.Length, parts.SecondaryBuffer.Length, 447, 'ƶ');
                return joined;
            } else {
                return signature;
            }
        }

        /// <summary>
        /// Cuts the signature into two equal halves and passes them to CryptoHelpers.a. For a
        /// 64-byte input each half is 32 bytes. With an odd length, the last byte is dropped.
        /// </summary>
        protected static byte[] SplitSignature(byte[] signature) {
            byte[] first = new byte[signature.Length / 2];
            byte[] second = new byte[first.Length];
            CertificateUtilities.o<System.Array, System.Array>(signature, 0, first, 0, first.Length, 1012, 'Ͻ');
            CertificateUtilities.o<System.Array, System.Array>(signature, first.Length, second, 0, second.Length, 610, 'ɫ');
            byte[] encoded = CryptoHelpers.a(first, second);
            return encoded;
        }

        /// <summary>
        /// Checks key material against a curve. Coordinates must be below the modulus and pass the
        /// curve check for the curve's Mode, the scalar must be below the order, and when all three
        /// are present the scalar times the base point must equal the given point.
        /// </summary>
        public static bool ValidatePublicPoint(EcCurveState curve, byte[] secretBytes, byte[] publicXBytes, byte[] publicYBytes) {
            int publicXLength = publicXBytes == null ? 0 : publicXBytes.Length;
            int publicYLength = publicYBytes == null ? 0 : publicYBytes.Length;
            int secretLength = secretBytes == null ? 0 : secretBytes.Length;

            // Without a scalar, both coordinates are needed. A scalar alone is still checked
            // against the order.
            if (secretLength == 0 && (publicXLength == 0 || publicYLength == 0)) {
                return false;
            }

            LargeInteger coeffA = new LargeInteger();
            LargeInteger coeffB = new LargeInteger();
            LargeInteger modulus = new LargeInteger();
            LargeInteger baseX = new LargeInteger();
            LargeInteger baseY = new LargeInteger();
            LargeInteger checkX = new LargeInteger();
            LargeInteger checkY = new LargeInteger();
            LargeInteger order = new LargeInteger();
            LargeInteger secret = new LargeInteger();
            LargeInteger pointX = new LargeInteger();
            LargeInteger pointY = new LargeInteger();

            LargeInteger.ReadBytes(curve.Data, 0, curve.Data.Length, modulus);
            LargeInteger.ReadBytes(curve.CurveG, 0, curve.CurveG.Length, order);

            EcCurveState.ReduceModulo(curve.CurveA, modulus, ref coeffA);
            EcCurveState.ReduceModulo(curve.CurveB, modulus, ref coeffB);
            EcCurveState.ReduceModulo(curve.CurveP, modulus, ref baseX);
            EcCurveState.ReduceModulo(curve.CurveN, modulus, ref baseY);

            if (publicXLength > 0) {
                EcCurveState.ReduceModulo(publicXBytes, modulus, ref pointX);
            }

            if (publicYLength > 0) {
                EcCurveState.ReduceModulo(publicYBytes, modulus, ref pointY);
            }

            if (secretLength > 0) {
                LargeInteger.ReadBytes(secretBytes, 0, secretBytes.Length, secret);
            }

            bool valid = false;

            if (publicXLength > 0 && publicYLength > 0) {
                if (curve.Mode == 24577) {
                    // The range check differs by Mode: CompareWords or CompareElements must report
                    // each coordinate as less than the modulus (-1).
                    valid = BinaryFieldMath.CompareWords(pointX, modulus, modulus) == -1 && BinaryFieldMath.CompareWords(pointY, modulus, modulus) == -1;
                } else {
                    valid = BinaryFieldMath.CompareElements(pointX, modulus, modulus) == -1 && BinaryFieldMath.CompareElements(pointY, modulus, modulus) == -1;
                }

                if (!valid) {
                    return false;
                }

                // Only a point already inside the field range reaches the curve check for its
                // Mode.
                if (curve.Mode == 24577) {
                    valid = BinaryFieldMath.IsEqualAfterOps(pointX, pointY, coeffA, coeffB, modulus, curve.CurveId);
                } else {
                    valid = BinaryFieldMath.IsEqualAfterSquare(pointX, pointY, coeffA, coeffB, modulus, curve.CurveId);
                }

                if (!valid) {
                    return false;
                }
            }

            if (secretLength > 0) {
                // A scalar equal to or above the order fails.
                valid = LargeInteger.IsGreater(order, secret);

                if (!valid) {
                    return false;
                }

                // Recomputes the public point from the scalar with the same scalar multiplication
                // that GenerateKeyPair uses, and compares both coordinates.
                if (publicXLength > 0 && publicYLength > 0) {
                    if (curve.Mode == 24577) {
                        BinaryFieldMath.ProcessQuad(baseX, baseY, modulus, coeffA, secret, curve.CurveId, ref checkX, ref checkY);
                        valid = BinaryFieldMath.CompareWords(pointX, checkX, modulus) == 0 && BinaryFieldMath.CompareWords(pointY, checkY, modulus) == 0;
                    } else {
                        BinaryFieldMath.ProcessInversionStep(baseX, baseY, coeffA, coeffB, modulus, secret, curve.CurveId, ref checkX, ref checkY);
                        valid = BinaryFieldMath.CompareElements(pointX, checkX, modulus) == 0 && BinaryFieldMath.CompareElements(pointY, checkY, modulus) == 0;
                    }
                }
            }

            return valid;
        }

        /// <summary>
        /// Public OID strings. The curve OIDs map to the indices used throughout through
        /// OidToCurveIndex and CurveIndexToOid.
        /// </summary>
        public static string OidEcPublicKey = "1.2.840.10045.2.1";
        public static string OidNistP256 = "1.2.840.10045.3.1.7";
        public static string OidNistP384 = "1.3.132.0.34";
        public static string OidNistP521 = "1.3.132.0.35";
        public static string OidEd25519 = "1.3.6.1.4.1.11591.15.1";
        public static string OidEd448 = "1.3.6.1.4.1.11591.15.2";
        public static string HashAlgorithmId = "HASH";
        public static string HmacAlgorithmId = "HMAC";
        public static string TlsPrfAlgorithmId = "TLS_PRF";
        public static string ConcatKdfAlgorithmId = "SP800_56A_CONCAT";
        public static int KdfModeNone = 0;
        public static int KdfModeHash = 1;
        public static int KdfModeHmac = 2;
        public static int KdfModeTlsPrf = 3;
        public static int KdfModeConcat = 4;
        public static int KdfModeSeventeen = 5;
        public static int KdfModeEight = 8;
        public static int KdfModeNine = 9;
        public static int KdfModeTen = 10;
        public static int KdfModeEleven = 11;
        public static int KdfModeTwelve = 12;
        /// <summary>
        /// CNG algorithm identifiers returned by GetAlgorithmName for curve indices 0–2.
        /// </summary>
        private static string EcdsaP256Name = "ECDSA_P256";
        private static string EcdsaP384Name = "ECDSA_P384";
        private static string EcdsaP521Name = "ECDSA_P521";
        /// <summary>
        /// Storage provider opened by OpenProvider for every CNG operation.
        /// </summary>
        private static string StorageProviderName = "Microsoft Software Key Storage Provider";
        /// <summary>
        /// Converted to bytes and set as the key's "Export Policy" property before finalizing in
        /// GenerateWithProvider.
        /// </summary>
        private static int ExportPolicy = 2;
        /// <summary>
        /// Default value of ParameterBytes. Its zero length selects the EdDSA routines that take no
        /// context.
        /// </summary>
        private static byte[] EmptyContext = new byte[0];
    }
}
