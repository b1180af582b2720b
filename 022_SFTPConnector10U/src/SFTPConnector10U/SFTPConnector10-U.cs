/*
 * Provides three groups of cryptographic primitives: ElGamal encryption with PKCS#1 v1.5-style
 * block padding over BigNumber values, an HMAC engine for seven hash names, and IDEA cipher
 * wrappers. ElGamalCipher keeps the prime, generator, public value and private value in fields
 * that import, export, key generation, encryption and decryption all share, and export generates a
 * key pair when none is set. HmacBase builds inner and outer pads from the key, streams input
 * through a one-block buffer into the inner hash, and finishes by hashing the outer pad followed
 * by the inner result. The IDEA classes hold key and mode settings and create transforms that use
 * either the forward or the inverted 52-entry subkey schedule.
 */
using System;

namespace SFTPConnector10U {

    /// <summary>
    /// The inherited fields are used as a key set: ImportParameters stores P in s, G in d and X in
    /// p, and q records whether key sizes are enforced; d being null means no key is loaded.
    /// </summary>
    internal sealed class ElGamalCipher : AsymmetricAlgorithmBase {

        /// <summary>
        /// Data holds the public value Y; it is set by ImportParameters and GenerateKeys, and read
        /// by ExportParameters and EncryptBlock.
        /// </summary>
        private HttpFileReceiver.ReceiveBuffer2 publicValue;

        public ElGamalCipher()
            : this(false) {
        }

        /// <summary>
        /// Leaves every key component null, so encryption and decryption refuse to run until
        /// parameters are imported or exported.
        /// </summary>
        public ElGamalCipher(bool enforceKeySizes) {
            publicValue = new HttpFileReceiver.ReceiveBuffer2();
            s = null;
            d = null;
            publicValue.Data = null;
            p = null;
            q = false;
            q = enforceKeySizes;
            // Legal sizes run from 512 to 4096 bits in steps of 64; the default of 1024 also
            // controls how many bytes GenerateKeys and EncryptBlock work with.
            LegalKeySizesValue = new System.Security.Cryptography.KeySizes[] {
                new System.Security.Cryptography.KeySizes(512, 4096, 64)
            };
            KeySizeValue = 1024;
        }

        /// <summary>
        /// Ciphertext is a pair of byte arrays, so both key methods pass arrays of arrays straight
        /// to the block routines.
        /// </summary>
        public override byte[] DecryptKey(byte[][] data) {
            return this.DecryptBlock(data);
        }

        public override byte[][] EncryptKey(byte[] data) {
            return EncryptBlock(data);
        }

        /// <summary>
        /// Export generates a key pair on first use when d is null, so a fresh instance never
        /// exports empty parameters; X is added only on request.
        /// </summary>
        public override ElGamalKeyData ExportParameters(bool includePrivateParameters) {
            if (d == null) {
                this.GenerateKeys(true);
            }
            ElGamalKeyData parameters = new ElGamalKeyData();
            parameters.P = CryptoHelper.Q(s);
            parameters.G = CryptoHelper.Q(d);
            parameters.Y = CryptoHelper.Q(publicValue.Data);
            if (includePrivateParameters) {
                parameters.X = CryptoHelper.Q(p);
            }
            return parameters;
        }

        /// <summary>
        /// P, G and Y must all be present and prime.Q() must be nonzero; otherwise nothing is
        /// changed and an exception is thrown.
        /// </summary>
        public override void ImportParameters(ElGamalKeyData parameters) {
            BigNumber prime = null;
            bool valid = false;
            if (parameters.P != null) {
                prime = new BigNumber(1, parameters.P);
                valid = prime.Q() != 0 && parameters.G != null && parameters.Y != null;
            }
            if (!valid) {
                throw new System.Security.Cryptography.CryptographicException("Specified ElGamal parameters are invalid.");
            }
            // Enforcement applies only when the instance was built with enforceKeySizes true; in
            // that case a prime whose w() fails the CryptoHelper.i check is passed to
            // CryptoHelper.t.
            if (q && !CryptoHelper.i(LegalKeySizesValue, prime.w())) {
                CryptoHelper.t(LegalKeySizesValue);
            }
            KeySizeValue = prime.w();
            s = prime;
            d = new BigNumber(1, parameters.G);
            if (parameters.Y != null) {
                publicValue.Data = new BigNumber(1, parameters.Y);
            }
            // Importing without X clears any earlier private value, so DecryptBlock then reports
            // that no private key is available.
            if (parameters.X != null) {
                p = new BigNumber(1, parameters.X);
            } else {
                p = null;
            }
        }

        public override string KeyExchangeAlgorithm {
            get {
                return null;
            }
        }

        public override string SignatureAlgorithm {
            get {
                return "http://www.w3.org/2000/09/xmldsig#elgamal";
            }
        }

        ~ElGamalCipher() {
            Dispose(false);
        }

        protected override void Dispose(bool disposing) {
        }

        /// <summary>
        /// Reverses EncryptBlock: it rebuilds the padded block from the pair and p, then checks the
        /// padding and returns the bytes after the zero separator.
        /// </summary>
        private byte[] DecryptBlock(byte[][] data) {
            if (data == null) {
                throw new System.ArgumentNullException("rgb");
            }
            if (data.Length != 2) {
                throw new System.Security.Cryptography.CryptographicException("Invlid ElGamal data.");
            }
            if (d == null) {
                throw new System.Security.Cryptography.CryptographicException("ElGamal parameters not set.");
            }
            if (p == null) {
                throw new System.Security.Cryptography.CryptographicException("Cannot decrypt without a private key.");
            }
            // Rounds s.w() up to whole bytes, e.g. 1024 gives 128 and 1025 gives 129.
            int modulusLength = (s.w() + 7) / 8;
            BigNumber first = new BigNumber(1, data[0]);
            BigNumber second = new BigNumber(1, data[1]);
            // The first half is combined with p and s, and the result is combined with the second
            // half, to recover the padded block.
            BigNumber message = first.b(s.x(BigNumber.g).x(p), s);
            message = message.i(second).Q(s);
            byte[] padded = message.f();
            // A block longer than modulusLength cannot come from EncryptBlock, so it is rejected
            // before its bytes are inspected.
            if (padded.Length > modulusLength) {
                throw new System.Security.Cryptography.CryptographicException("Invalid cipher text length.");
            }
            // The leading byte may not exceed 2, which matches the 2 that EncryptBlock writes at
            // index 1 of its block.
            if (padded[0] > 2) {
                throw new System.Security.Cryptography.CryptographicException("Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.");
            }
            // The scan stops at the first zero after index 0; that zero marks the end of the
            // random filler.
            int index = 1;
            while (index < padded.Length && padded[index] != 0) {
                index++;
            }
            // A separator before index 9 means fewer than 8 filler bytes, the same minimum that
            // the 11-byte allowance in EncryptBlock leaves.
            if (index < 9) {
                throw new System.Security.Cryptography.CryptographicException("Inadequate amount of padding in encrypted message.");
            }
            if (index == padded.Length) {
                throw new System.Security.Cryptography.CryptographicException("No delimiter between padding and encrypted data found.");
            }
            // E.g. a 128-byte block whose separator sits at index 107 yields 128 - 107 - 1 = 20
            // message bytes.
            byte[] result = new byte[padded.Length - index - 1];
            MdnMessage.S<System.Array, System.Array>(padded, index + 1, result, 0, result.Length, 928, 952);
            return result;
        }

        /// <summary>
        /// Builds a modulus-sized block laid out as 0, 2, nonzero filler, 0 and then the data,
        /// turns it into a number and returns the pair (d.b(k, s), message combined with Y.b(k,
        /// s)).
        /// </summary>
        public byte[][] EncryptBlock(byte[] data) {
            if (data == null) {
                throw new System.ArgumentNullException("rgb");
            }
            if (d == null) {
                throw new System.Security.Cryptography.CryptographicException("ElGamal parameters not set.");
            }
            int modulusLength = (s.w() + 7) / 8;
            // Eleven bytes are reserved for the two header bytes, the separator and at least eight
            // filler bytes; a 1024-bit key allows at most 117 bytes of data.
            if (data.Length > modulusLength - 11) {
                throw new System.Security.Cryptography.CryptographicException("Message too long.");
            }
            // E.g. for 128 bytes and 20 bytes of data: filler goes in indexes 2 to 106 (105 bytes
            // from CryptoHelper.J), index 107 stays 0 and the data starts at 108.
            byte[] padded = new byte[modulusLength];
            padded[1] = 2;
            CryptoHelper.J(padded, 2, modulusLength - data.Length - 3);
            // Zero filler bytes become 1, so the first zero that DecryptBlock finds is the real
            // separator.
            for (int index = 2; index < modulusLength - data.Length - 1; index++) {
                if (padded[index] == 0) {
                    padded[index] = 1;
                }
            }
            MdnMessage.S<System.Array, System.Array>(data, 0, padded, modulusLength - data.Length, data.Length, 311, 303);
            BigNumber message = new BigNumber(1, padded);
            // A second draw replaces the first when by() gives a positive result against
            // s.x(BigNumber.g).
            BigNumber ephemeral = new BigNumber(1, CryptoHelper.F(KeySizeValue - 1));
            if (ephemeral.by(s.x(BigNumber.g)) > 0) {
                ephemeral = new BigNumber(1, CryptoHelper.F(KeySizeValue - 1));
            }
            byte[][] result = new byte[2][];
            // The first half depends only on d, s and the ephemeral value, so DecryptBlock can
            // rebuild the shared factor from it with p.
            result[0] = d.b(ephemeral, s).f();
            BigNumber shared = publicValue.Data.b(ephemeral, s);
            result[1] = message.i(shared).Q(s).f();
            return result;
        }

        /// <summary>
        /// Builds s, then a d that passes both Q() checks, then p, and finally Y = d.b(p, s); every
        /// draw uses SecureRandom.
        /// </summary>
        private void GenerateKeys(bool useFullSize) {
            System.Random random = new SecureRandom();
            // With useFullSize true, as ExportParameters passes, exponentBits is KeySizeValue - 1
            // (1023 for the default); otherwise it comes from GetExponentBits.
            int exponentBits = KeySizeValue - 1;
            if (!useFullSize) {
                exponentBits = this.GetExponentBits(KeySizeValue);
            }
            BigNumber subgroup = new BigNumber(exponentBits, 100, random);
            s = new BigNumber(KeySizeValue, 100, random);
            bool retry;
            // d is drawn again while either check value has Q() equal to 1, so the loop runs until
            // both checks differ from 1.
            do {
                d = new BigNumber(KeySizeValue / 2, random);
                BigNumber squareCheck = d.b(new BigNumber(2, random), s);
                BigNumber subgroupCheck = d.b(subgroup, s);
                retry = squareCheck.Q() == 1 || subgroupCheck.Q() == 1;
            } while (retry);
            // p is drawn again until its by() comparison against s.x(BigNumber.g) is negative.
            do {
                p = new BigNumber(KeySizeValue, random);
                retry = p.by(s.x(BigNumber.g)) >= 0;
            } while (retry);
            publicValue.Data = d.b(p, s);
        }

        /// <summary>
        /// Maps a key size to a bit count by stepping up a table, e.g. 1024 gives 165 and 2000
        /// gives 225.
        /// </summary>
        private int GetExponentBits(int keySize) {
            int bits;
            if (keySize <= 512) {
                bits = 119;
            } else if (keySize <= 768) {
                bits = 145;
            } else if (keySize <= 1024) {
                bits = 165;
            } else if (keySize <= 1280) {
                bits = 183;
            } else if (keySize <= 1536) {
                bits = 198;
            } else if (keySize <= 1792) {
                bits = 212;
            } else if (keySize <= 2048) {
                bits = 225;
            } else if (keySize <= 2304) {
                bits = 237;
            } else if (keySize <= 2560) {
                bits = 249;
            } else if (keySize <= 2816) {
                bits = 249;
            } else if (keySize <= 3072) {
                bits = 259;
            } else if (keySize <= 3328) {
                bits = 269;
            } else if (keySize <= 3584) {
                bits = 279;
            } else if (keySize <= 3840) {
                bits = 288;
            } else if (keySize <= 4096) {
                bits = 296;
            } else if (keySize <= 4352) {
                bits = 305;
            } else if (keySize <= 4608) {
                bits = 313;
            } else if (keySize <= 4864) {
                bits = 320;
            } else if (keySize <= 5120) {
                bits = 328;
            } else {
                // Above 5120 bits the count is computed instead, e.g. 6144 / 8 + 200 = 968.
                bits = keySize / 8 + 200;
            }
            return bits;
        }

        /// <summary>
        /// Adapts RandomNumberGenerator to the System.Random interface that BigNumber construction
        /// takes, so every sample comes from the cryptographic generator.
        /// </summary>
        private sealed class SecureRandom : System.Random {
            private readonly System.Security.Cryptography.RandomNumberGenerator generator = System.Security.Cryptography.RandomNumberGenerator.Create();

            protected override double Sample() {
                byte[] bytes = new byte[8];
                generator.GetBytes(bytes);
                // 64 random bits shifted right by 11 leave 53, the precision of a double; dividing
                // by 2^53 gives a value in [0, 1).
                return (System.BitConverter.ToUInt64(bytes, 0) >> 11) / (double)(1UL << 53);
            }

            public override int Next() {
                // Because Sample is below 1, the result ranges from 0 to int.MaxValue - 1.
                return (int)(Sample() * int.MaxValue);
            }

            public override int Next(int minValue, int maxValue) {
                // The range is computed in long so that it cannot overflow, e.g. int.MinValue to
                // int.MaxValue gives 2^32 - 1.
                long range = (long)maxValue - minValue;
                return (int)(minValue + (long)(Sample() * range));
            }

            public override void NextBytes(byte[] buffer) {
                generator.GetBytes(buffer);
            }
        }
    }

    /// <summary>
    /// Carries the ElGamal components as raw byte arrays: P, G and public Y are always filled on
    /// export, and X only when private parameters are requested.
    /// </summary>
    internal sealed class ElGamalKeyData {
        public byte[] P = null;
        public byte[] G = null;
        public byte[] Y = null;
        public byte[] X = null;
        public ElGamalKeyData() {
        }
        internal sealed class KeyMetadata {
            internal bool IsValid;
            internal string Label;
            internal long Length;
            internal KeyMetadata() {
            }
        }
    }

    /// <summary>
    /// Two hash objects are kept: innerHash for the keyed inner pass and state.Hasher for the outer
    /// pass; state.Ready marks that the inner pass has started.
    /// </summary>
    internal abstract class HmacBase : System.Security.Cryptography.KeyedHashAlgorithm {
        private System.Security.Cryptography.HashAlgorithm innerHash;
        private string hashName;
        private byte[] innerPad;
        private byte[] outerPad;
        private byte[] buffer;
        private int bufferCount;
        private ObjectStack.HashState state;

        /// <summary>
        /// Order matters: SetBlockSize sizes the pads, SetHashAlgorithm creates innerHash, and only
        /// then can SetKey hash long keys and fill the pads.
        /// </summary>
        protected HmacBase(string algorithm, byte[] key) {
            state = new ObjectStack.HashState();
            state.Ready = false;
            this.innerHash = null;
            state.Hasher = null;
            buffer = null;
            bufferCount = 0;
            SetBlockSize(algorithm);
            this.SetHashAlgorithm(algorithm);
            SetKey(key);
        }

        /// <summary>
        /// SHA-384 and SHA-512 use 128-byte blocks and the others use 64; any other name throws
        /// before the pads are reallocated.
        /// </summary>
        public void SetBlockSize(string algorithm) {
            if (PemCodec.EqualsIgnoreCase(algorithm, "SHA1")) {
                blockSize = 64;
            } else if (PemCodec.EqualsIgnoreCase(algorithm, "SHA224")) {
                blockSize = 64;
            } else if (PemCodec.EqualsIgnoreCase(algorithm, "SHA256")) {
                blockSize = 64;
            } else if (PemCodec.EqualsIgnoreCase(algorithm, "SHA384")) {
                blockSize = 128;
            } else if (PemCodec.EqualsIgnoreCase(algorithm, "SHA512")) {
                blockSize = 128;
            } else if (PemCodec.EqualsIgnoreCase(algorithm, "MD5")) {
                blockSize = 64;
            } else if (PemCodec.EqualsIgnoreCase(algorithm, "RIPEMD160")) {
                blockSize = 64;
            } else {
                throw new System.Security.Cryptography.CryptographicException("Keyed hash algorithm " + algorithm + " is not supported.");
            }
            // New pads start as zeros, so SetKey must run after any change of block size.
            this.innerPad = new byte[blockSize];
            outerPad = new byte[blockSize];
        }

        /// <summary>
        /// Both passes get separate instances of the same algorithm, and HashValue is sized to the
        /// digest, e.g. 32 bytes for 256 bits.
        /// </summary>
        public void SetHashAlgorithm(string algorithm) {
            hashName = algorithm;
            this.innerHash = CreateHashAlgorithm(hashName);
            state.Hasher = CreateHashAlgorithm(hashName);
            state.Ready = false;
            HashSizeValue = CryptoHelper.L(state.Hasher);
            HashValue = new byte[HashSizeValue / 8];
        }

        /// <summary>
        /// The as cast yields null when the transform is not a HashAlgorithm.
        /// </summary>
        protected virtual System.Security.Cryptography.HashAlgorithm CreateHashAlgorithm(string algorithm) {
            System.Security.Cryptography.ICryptoTransform transform = CryptoHelper.v(algorithm);
            return transform as System.Security.Cryptography.HashAlgorithm;
        }

        public override byte[] Key {
            get {
                return base.Key;
            }
            // The setter goes through SetKey, so the pads are always rebuilt and the Ready check
            // applies.
            set {
                SetKey(value);
            }
        }

        /// <summary>
        /// Rebuilds both pads from the key; this is refused after hashing starts, until Initialize
        /// clears state.Ready.
        /// </summary>
        public void SetKey(byte[] key) {
            if (state.Ready) {
                throw new System.Security.Cryptography.CryptographicException("Cannot set key once hashing has begun.");
            }
            // A null key becomes an empty key, which leaves the pads as the bare pad constants.
            if (key == null) {
                KeyValue = new byte[0];
            } else {
                // Keys longer than one block are replaced by the result of HostConfig.ComputeHash
                // on innerHash, which brings them under the block size as HMAC requires.
                if (key.Length > blockSize) {
                    KeyValue = HostConfig.ComputeHash<System.Security.Cryptography.HashAlgorithm>(this.innerHash, key, 677, 760);
                } else {
                    KeyValue = (byte[])XteaDecryptor.CloneValue<System.Array>(key, 191, 'Ø');
                }
            }
            // Zeroing first means any pad byte that the following MdnMessage.S calls leave
            // untouched is 0 before the XOR loop.
            for (int index = 0; index < blockSize; index++) {
                this.innerPad[index] = (outerPad[index] = (byte)0);
            }
            MdnMessage.S<System.Array, System.Array>(KeyValue, 0, this.innerPad, 0, KeyValue.Length, 242, 234);
            MdnMessage.S<System.Array, System.Array>(KeyValue, 0, outerPad, 0, KeyValue.Length, 678, 702);
            // 0x36 and 0x5C are the standard HMAC inner and outer pad bytes; e.g. with a 20-byte
            // key and 64-byte block, bytes 20 to 63 end up as plain 0x36 or 0x5C.
            for (int index = 0; index < blockSize; index++) {
                this.innerPad[index] ^= 54;
                outerPad[index] ^= 92;
            }
        }

        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Clearing Ready makes the next HashCore feed the inner pad again, and dropping
        /// bufferCount discards partly filled block data.
        /// </summary>
        public override void Initialize() {
            state.Ready = false;
            bufferCount = 0;
            SftpConnectorException.InitializeHash<System.Security.Cryptography.HashAlgorithm>(this.innerHash, 'ɦ', 571);
            state.Hasher.Initialize();
        }

        /// <summary>
        /// Input is gathered in a one-block buffer and sent to innerHash only as whole blocks.
        /// </summary>
        protected override void HashCore(byte[] array, int offset, int count) {
            // The inner pad is sent once per message, before any data; setting Ready also locks
            // the key.
            if (!state.Ready) {
                SftpConnectorException.InitializeHash<System.Security.Cryptography.HashAlgorithm>(this.innerHash, 'ɝ', 512);
                StreamBuffer.TransformHash<System.Security.Cryptography.HashAlgorithm>(this.innerHash, this.innerPad, 0, blockSize, this.innerPad, 0, '@', '4');
                buffer = new byte[blockSize];
                state.Ready = true;
            }
            int processed;
            // E.g. with a 64-byte block, bufferCount 50 and 30 new bytes: 14 fill and flush the
            // buffer, and the other 16 leave bufferCount at 16.
            for (processed = 0; processed < count;) {
                int chunk = MelmeTro.SftpconnectorOps.Util.GetMinimum(buffer.Length - bufferCount, count - processed, 894, '̾');
                MdnMessage.S<System.Array, System.Array>(array, offset + processed, buffer, bufferCount, chunk, 209, 201);
                bufferCount += chunk;
                processed += chunk;
                if (bufferCount == buffer.Length) {
                    StreamBuffer.TransformHash<System.Security.Cryptography.HashAlgorithm>(this.innerHash, buffer, 0, buffer.Length, buffer, 0, 'ͬ', '̘');
                    bufferCount = 0;
                }
            }
        }

        /// <summary>
        /// Produces the outer hash over outerPad followed by the inner result.
        /// </summary>
        protected override byte[] HashFinal() {
            // An empty message still needs the inner-pad step and the buffer, so an empty HashCore
            // call runs that setup.
            if (!state.Ready) {
                HashCore(new byte[0], 0, 0);
            }
            // The leftover bufferCount bytes finish the inner pass, and bufferCount is reset so
            // that they are not counted twice.
            HashBlockFinalizer.e<System.Security.Cryptography.HashAlgorithm>(this.innerHash, buffer, 0, bufferCount, 1021, '\u0382');
            bufferCount = 0;
            byte[] innerResult = (byte[])CryptoHelper.Y(this.innerHash);
            SftpConnectorException.InitializeHash<System.Security.Cryptography.HashAlgorithm>(state.Hasher, '΄', 985);
            // state.Hasher is restarted here, so the outer pass never carries over state from an
            // earlier message.
            StreamBuffer.TransformHash<System.Security.Cryptography.HashAlgorithm>(state.Hasher, outerPad, 0, blockSize, outerPad, 0, 'ʜ', '˨');
            HashBlockFinalizer.e<System.Security.Cryptography.HashAlgorithm>(state.Hasher, innerResult, 0, innerResult.Length, 242, '\u008D');
            // Only HashSizeValue / 8 bytes are copied into HashValue, the array sized in
            // SetHashAlgorithm.
            System.Array.Copy((System.Array)CryptoHelper.Y(state.Hasher), 0, (System.Array)HashValue, 0, HashSizeValue / 8);
            return HashValue;
        }

        /// <summary>
        /// The initializer runs before any constructor body, so the value that SetBlockSize sets in
        /// the constructor replaces this default.
        /// </summary>
        private int blockSize = 64;
    }

    /// <summary>
    /// Each subclass fixes one hash name; the parameterless form passes a null key, which SetKey
    /// turns into an empty key.
    /// </summary>
    internal sealed class HmacMd5 : HmacBase {
        public HmacMd5() : this(null) {
        }

        public HmacMd5(byte[] key)
            : base("MD5", key) {
        }
    }

    internal sealed class HmacRipemd160 : HmacBase {
        public HmacRipemd160() : this((byte[])null) {
        }

        public HmacRipemd160(byte[] key) : base("RIPEMD160", key) {
        }
    }

    internal sealed class HmacSha1 : HmacBase {
        public HmacSha1() : this(null) {
        }

        public HmacSha1(byte[] key) : base("SHA1", key) {
        }
    }

    internal sealed class HmacSha224 : HmacBase {
        public HmacSha224() : this(null) {
        }

        public HmacSha224(byte[] key) : base("SHA224", key) {
        }
    }

    internal sealed class HmacSha256 : HmacBase {
        public HmacSha256() : this(null) {
        }

        public HmacSha256(byte[] key) : base("SHA256", key) {
        }
    }

    internal sealed class HmacSha384 : HmacBase {
        public HmacSha384() : this(null) {
        }

        public HmacSha384(byte[] key) : base("SHA384", key) {
        }
    }

    internal sealed class HmacSha512 : HmacBase {
        public HmacSha512() : this(null) {
        }

        public HmacSha512(byte[] key) : base("SHA512", key) {
        }
    }

    /// <summary>
    /// Defaults to a 128-bit key, a 64-bit block, CBC mode and no padding.
    /// </summary>
    internal class IdeaCipher2 : SymmetricCipherBase {
        public IdeaCipher2() {
            this.LegalKeySizesValue = new System.Security.Cryptography.KeySizes[1] {
                new System.Security.Cryptography.KeySizes(128, 128, 0)
            };
            LegalBlockSizesValue = new System.Security.Cryptography.KeySizes[1] {
                new System.Security.Cryptography.KeySizes(64, 64, 0)
            };
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            KeySizeValue = 128;
            ModeValue = System.Security.Cryptography.CipherMode.CBC;
            PaddingValue = System.Security.Cryptography.PaddingMode.None;
        }

        /// <summary>
        /// Mode and padding are passed as values when the transform is created, so later changes to
        /// this object do not affect transforms already made.
        /// </summary>
        public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] key, byte[] iv) {
            System.IDisposable decryptor = new IdeaDecryptor(key, iv, ModeValue, PaddingValue);
            return decryptor as System.Security.Cryptography.ICryptoTransform;
        }

        public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] key, byte[] iv) {
            System.IDisposable encryptor = new IdeaEncryptor(key, iv, ModeValue, PaddingValue);
            return encryptor as System.Security.Cryptography.ICryptoTransform;
        }

        /// <summary>
        /// Asks CryptoHelper.F for KeySizeValue / 8 bytes, 16 for the fixed 128-bit key.
        /// </summary>
        public override void GenerateKey() {
            this.SetKey(CryptoHelper.F(this.KeySizeValue / 8));
        }

        public override void GenerateIV() {
            // The IV length is taken from the block size, 64 bits, i.e. one block.
            this.SetIv(CryptoHelper.F(this.BlockSizeValue / 8));
        }

        public override void SetKey(byte[] key) {
            base.SetKey(key);
        }

        /// <summary>
        /// Auto layout lets the runtime order these fields in memory as it chooses.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct CipherState {
            internal object Owner;
            internal object Context;
            internal byte[] Buffer;
            internal TlsConnection Primary;
            internal TlsConnection Secondary;
            internal int Offset;
            internal PacketBuffer Result;
            internal Certificate Source;
            internal CacheEntry Target;
            internal bool IsComplete;
            internal CacheManager Mode;
            internal int Count;
            internal bool HasValue;
            internal long Position;
            internal ILineSink Tag;
        }
    }

    internal sealed class IdeaEncryptor : CipherModeTransform {
        internal IdeaEncryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding)
            : base(iv, 8, 8, mode, padding) {
            // IDEA uses 52 16-bit subkeys; ExpandKey builds the forward schedule from the key.
            sBox = new ushort[52];
            IdeaCipher.ExpandKey(key, sBox);
            isReusable = true;
            supportsMultiBlock = true;
        }

        /// <summary>
        /// Each block runs over feedbackRegister in place with the forward schedule.
        /// </summary>
        protected override void EncryptBlock() {
            IdeaCipher.CryptBlock(feedbackRegister, sBox);
        }
    }

    internal sealed class IdeaDecryptor : CipherTransformBase {
        internal IdeaDecryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 8, 8, mode, padding) {
            this.Tags = new ushort[52];
            // CFB and OFB only ever run the cipher forward on the feedback register, even when
            // decrypting, so they need the forward schedule; other modes need the inverted one.
            if (cipherMode == System.Security.Cryptography.CipherMode.CFB || cipherMode == System.Security.Cryptography.CipherMode.OFB) {
                IdeaCipher.ExpandKey(key, this.Tags);
            } else {
                IdeaCipher.InvertKey(key, this.Tags);
            }
            isReusable = true;
            supportsMultiBlock = true;
        }

        protected override void ProcessBlock() {
            IdeaCipher.CryptBlock(feedbackRegister, this.Tags);
        }
    }
}
