using System;
using QuadeRix;

namespace QuadeRix {
    abstract class SymmetricCipherBase : System.Security.Cryptography.SymmetricAlgorithm {

        public virtual int GetBlockSize() {

            int value = MelmeTro.SchedulerOps.Update.GetKeySize(this, '\u0383', 'ϰ');

            return value;
        }

        public virtual void SetBlockSize(int value) {

            MelmeTro.AppOps.SetAPIRequestLogs.ConfigureCipher(this, value, 'Ŷ', 289);

        }

        public virtual int GetFeedbackSize() {

            int value = RsbPanel.GetBlockSize(this, 237, '\u0082');

            return value;
        }

        public virtual void SetFeedbackSize(int value) {

            AlgorithmValidator.l(this, value, 227, 212);

        }

        public virtual int GetKeySize() {

            int value = Association.ComputeChecksum(this, 181, 131);

            return value;
        }

        public virtual void SetKeySize(int value) {

            CipherSetup.V(this, value, 403, 'Ǿ');

        }

        public virtual byte[] GetIVBytes() {
            System.Array value = MelmeTro.help.mft.pg_as4resend_rst.GetInitVector(this, 145, 195);

            return value as byte[];
        }

        public virtual void SetIVBytes(byte[] value) {
            // The value is cloned before assignment so the caller's array is not shared.
            this.IV = (byte[])SinkBase.CloneObject<System.Array>(value, 673, 'ʬ');
        }

        public virtual byte[] GetKeyBytes() {

            System.Array value = DatabaseFeed.GetSymmetricKey(this, 192, 'õ');

            return value as byte[];
        }

        public virtual void SetKeyBytes(byte[] value) {
            Key = (byte[])SinkBase.CloneObject<System.Array>(value, 442, 'Ʒ');
        }

    }
   
    class AesCipher2 : QuadeRix.SymmetricCipherBase {

        public AesCipher2() {

            AesCipher2 keyOwner = this;

            // Keys of 128, 192 or 256 bits are allowed. Only a 128-bit block is allowed, and the
            // transforms assume it by passing 16 bytes.
            keyOwner.LegalKeySizesValue = new System.Security.Cryptography.KeySizes[] {
                new System.Security.Cryptography.KeySizes(128, 256,64)

            };

            AesCipher2 blockOwner = this;

            blockOwner.LegalBlockSizesValue = new System.Security.Cryptography.KeySizes[] {
                new System.Security.Cryptography.KeySizes(128, 128,0)

            };

            this.BlockSizeValue = 128;
            this.FeedbackSizeValue = 128;
            // The defaults are a 256-bit key, CBC mode and no padding. Callers whose data is not
            // block-aligned must set Padding, or TransformFinalBlock throws.
            this.KeySizeValue = 256;
            this.ModeValue = System.Security.Cryptography.CipherMode.CBC;
            this.PaddingValue = System.Security.Cryptography.PaddingMode.None;
        }

        public override void GenerateKey() {
            SetKeyBytes(CryptoHelper2.GenerateRandomBytes(KeySizeValue / 8));
        }

        public override void GenerateIV() {
            // The IV length comes from the block size, one 128-bit block.
            SetIVBytes(CryptoHelper2.GenerateRandomBytes(BlockSizeValue / 8));
        }

        public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV) {
            return (System.Security.Cryptography.ICryptoTransform)new CipherDecryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
        }

        public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV) {
            return new CipherEncryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
        }
        internal sealed class LogState {
            internal MelmeTro.RSBLogService logService;
            internal string logName;
            internal TypedList<string> logQueue;
        }
    }

    abstract class CipherTransformBase : IDisposable, System.Security.Cryptography.ICryptoTransform {
        protected bool reusable;
        protected bool multiBlock;
        protected int blockSize;
        protected int feedbackSize;
        protected byte[] registerBlock;
        protected byte[] ivBlock;
        protected byte[] startIv;
        protected System.Security.Cryptography.CipherMode mode;
        protected System.Security.Cryptography.PaddingMode padding;
        private PdfDocument.PdfFlags disposeState = new PdfDocument.PdfFlags();

        protected CipherTransformBase(byte[] iv, int inputBlockSize, int outputBlockSize, System.Security.Cryptography.CipherMode cipherMode, System.Security.Cryptography.PaddingMode paddingMode) {

            disposeState.enabled = false;

            reusable = false;
            multiBlock = false;
            blockSize = 0;
            feedbackSize = 0;
            registerBlock = null;
            ivBlock = null;
            mode = System.Security.Cryptography.CipherMode.ECB;
            padding = System.Security.Cryptography.PaddingMode.None;

            blockSize = inputBlockSize;
            feedbackSize = outputBlockSize;
            mode = cipherMode;
            padding = paddingMode;
            // The IV is cloned so that later chaining updates to ivBlock do not change the
            // caller's array. A null IV leaves ivBlock null, and only ECB works without one.
            ivBlock = iv != null ? (byte[])SinkBase.CloneObject<System.Array>(iv, 767, '˲') : null;
            startIv = iv != null ? (byte[])iv.Clone() : null;

            registerBlock = new byte[blockSize];
        }

        public virtual bool IsReusable() {

            bool result = reusable;

            return result;
        }

        public virtual bool IsMultiBlock() {

            bool result = multiBlock;

            return result;
        }

        public virtual int GetInputBlockSize() {

            int result = blockSize;

            return result;
        }

        public virtual int GetFeedbackSize() {

            int result = feedbackSize;

            return result;
        }

        public virtual bool CanReuseTransform => IsReusable();

        public virtual bool CanTransformMultipleBlocks => IsMultiBlock();

        public virtual int InputBlockSize => GetInputBlockSize();

        public virtual int OutputBlockSize => GetFeedbackSize();

        protected virtual void ReleaseResources(bool disposing) {

            // This only sets a flag once; nothing else is released, so the finalizer has no
            // further work.
            if (disposeState.enabled) return;

            CipherTransformBase transform = this;

            transform.disposeState.enabled = true;
        }

        ~CipherTransformBase() {
            ReleaseResources(false);
        }

        public void Dispose() {
            ReleaseResources(true);
        }

        public abstract byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount);

        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) {
            // Only the upper bound is checked. The output check uses inputCount because every mode
            // writes exactly as many bytes as it reads.
            if (inputOffset + inputCount > inputBuffer.Length) throw new System.Exception("Input offset and length combination goes beyond bounds of array.");
            if (outputOffset + inputCount > outputBuffer.Length) throw new System.Exception("Output offset and length combination goes beyond bounds of array.");
            // only CFB and OFB modes process a partial block
            if (mode != System.Security.Cryptography.CipherMode.CFB && mode != System.Security.Cryptography.CipherMode.OFB) inputCount = (inputCount / blockSize) * blockSize;
            int processed = TransformBlocksByMode(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
            return processed;
        }

        public int TransformBlocksByMode(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) {
            if (mode == System.Security.Cryptography.CipherMode.ECB) TransformEcb(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
            else if (mode == System.Security.Cryptography.CipherMode.CBC) TransformCbc(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
            else if (mode == System.Security.Cryptography.CipherMode.OFB) TransformOfb(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
            else if (mode == System.Security.Cryptography.CipherMode.CFB) TransformCfb(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
            int processed = inputCount;
            return processed;
        }

        protected abstract void TransformEcb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);

        protected abstract void TransformCbc(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);

        protected abstract void TransformOfb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);

        protected abstract void TransformCfb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);

        internal static string GetUriScheme<T0>(T0 uri, char key, int salt) where T0 : Uri {
            return uri.Scheme;
        }

        internal static bool IsEnumType<T0>(T0 type, short key, int salt) where T0 : Type {
            return type.IsEnum;
        }
    }

    abstract class WordBlockTransform : QuadeRix.CipherTransformBase {

        internal uint[] roundKeys;
        internal int rounds;

        internal uint[] keyBufferA = null;
        internal uint[] keyBufferB;
        internal uint[] keyBufferC = null;

        protected WordBlockTransform(byte[] iv, int inputBlockSize, int outputBlockSize, System.Security.Cryptography.CipherMode cipherMode, System.Security.Cryptography.PaddingMode paddingMode) : base(iv, inputBlockSize, outputBlockSize, cipherMode, paddingMode) {
        }

        protected abstract void EncryptBlock();

        protected override void TransformEcb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
            while (count > 0) {

                Array.Copy(input, inputOffset, registerBlock, 0, blockSize);
                inputOffset += blockSize;

                EncryptBlock();

                Array.Copy(registerBlock, 0, output, outputOffset, blockSize);
                outputOffset += blockSize;

                count -= blockSize;
            }
        }

        protected override void TransformCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
            // CBC encryption starts from ivBlock, and the last ciphertext block is written back
            // afterwards, so a later call continues the same chain until TransformFinalBlock.
            Array.Copy(ivBlock, 0, registerBlock, 0, blockSize);
            while (count > 0) {
                for (int i = 0; i < blockSize; i++) registerBlock[i] ^= input[inputOffset++];

                EncryptBlock();

                Array.Copy(registerBlock, 0, output, outputOffset, blockSize);
                outputOffset += blockSize;

                count -= blockSize;
            }
            // Keeps the last ciphertext block as the IV for the next call. With count zero this
            // copies the unchanged IV back.
            Array.Copy(registerBlock, 0, ivBlock, 0, blockSize);
        }

        protected override void TransformOfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {

            // OFB chains the register through repeated encryption only. The input never enters it,
            // so encryption and decryption produce the same keystream.
            Array.Copy(ivBlock, 0, registerBlock, 0, blockSize);
            while (count > 0) {

                EncryptBlock();

                // A short final chunk uses only the first bytes of the keystream block. Because
                // the register is saved below, a following call restarts from a fresh block and
                // the unused keystream bytes are dropped.
                int chunk = MathHelper.ComputeMinimum(count, blockSize, 997, 995);
                for (int i = 0; i < chunk; i++) {
                    output[outputOffset++] = (byte)(registerBlock[i] ^ input[inputOffset++]);
                    count--;
                }
            }

            Array.Copy(registerBlock, 0, ivBlock, 0, blockSize);
        }

        protected override void TransformCfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {

            Array.Copy(ivBlock, 0, registerBlock, 0, blockSize);
            while (count > 0) {

                EncryptBlock();

                int chunk = MathHelper.ComputeMinimum(count, blockSize, 796, 794);
                for (int i = 0; i < chunk; i++) {

                    // In CFB encryption the fresh ciphertext byte goes back into the register, so
                    // the next EncryptBlock works on ciphertext. The decryptor copies input bytes
                    // for the same reason.
                    byte cipherByte = (byte)(registerBlock[i] ^ input[inputOffset++]);
                    registerBlock[i] = cipherByte;

                    output[outputOffset++] = cipherByte;
                    count--;

                }
            }

            Array.Copy(registerBlock, 0, ivBlock, 0, blockSize);
        }

        public override byte[] TransformFinalBlock(byte[] input, int offset, int count) {
            if (offset + count > input.Length) throw new System.Exception("Offset and length combination goes beyond bounds of array.");

            // Example: 20 bytes with a 16-byte block leave a remainder of 4. PKCS7 then appends 12
            // bytes of value 12, giving 32 bytes.
            int remainder = count % blockSize;

            if (mode != System.Security.Cryptography.CipherMode.CFB && mode != System.Security.Cryptography.CipherMode.OFB) {
                // if it's a partial block with padding set to none then throw exception
                if (remainder > 0 && padding == System.Security.Cryptography.PaddingMode.None) throw new System.Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");

                // Pad final block to create complete block for encrypting and decrypting
                if (padding != System.Security.Cryptography.PaddingMode.None) {
                    // work out number of padding bytes
                    int padCount = (remainder == 0 && padding == System.Security.Cryptography.PaddingMode.Zeros) ? 0 : blockSize - remainder;

                    // padCount is between 1 and blockSize here, except 0 for Zeros padding on
                    // whole blocks.
                    if (padCount > 0) {
                        byte[] padded = new byte[count + padCount];
                        Array.Copy(input, offset, padded, 0, count);

                        // if pkcs7 pad number of padding bytes
                        byte padValue = 0;
                        switch (padding) {
                            case System.Security.Cryptography.PaddingMode.PKCS7: {
                                    padValue = (byte)padCount;
                                    break;
                                }
                            case System.Security.Cryptography.PaddingMode.Zeros: {
                                    padValue = 0;
                                    break;
                                }
                        }

                        for (int i = count; i < count + padCount; i++) padded[i] = padValue;
                        if (padding == System.Security.Cryptography.PaddingMode.ANSIX923 || padding == System.Security.Cryptography.PaddingMode.ISO10126)
                        {
                            padded[count + padCount - 1] = (byte)padCount;
                        }

                        // start reading from padded buffer
                        input = padded;

                        // update offset to point to the start of the padded buffer
                        offset = 0;

                        count = count + padCount;
                    }
                }
            }

            // Sized from the padded count, so with padding the output is longer than the input.
            byte[] outputBuffer = new byte[count];

            // process the whole padded input buffer
            TransformBlocksByMode(input, offset, count, outputBuffer, 0);
            if (startIv != null) Array.Copy(startIv, 0, ivBlock, 0, startIv.Length);

            // if there was no padding mode then the input buffer will be returned unpadded

            return outputBuffer;
        }

        internal static void SetSortedListEntry<T0, T1, T2>(T1 list, T0 key, T2 value, char seed, int salt) where T1 : System.Collections.SortedList
        {
            list[key] = value;
        }
    }
    class CipherEncryptor : WordBlockTransform {

        internal CipherEncryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode cipherMode, System.Security.Cryptography.PaddingMode paddingMode) : base(iv, 16, 16, cipherMode, paddingMode) {
            // Room for 64 round-key words; the second schedule buffer is discarded by the
            // encryptor.
            roundKeys = new uint[64];

            this.rounds = 10;

            // The key schedule returns the round count it used, which replaces the default 10. Per
            // this class, the key may be 128 to 256 bits in 64-bit steps.
            rounds = RijndaelCore.ExpandKey(key, roundKeys, new uint[64]);

            reusable = true;
            multiBlock = true;
        }

        protected override void EncryptBlock() {
            RijndaelCore.EncryptBlock(registerBlock, roundKeys, rounds);
        }

    }

    abstract class CipherDecryptorBase : QuadeRix.CipherTransformBase {

        internal uint[] workKeys;

        protected CipherDecryptorBase(byte[] iv, int inputBlockSize, int outputBlockSize, System.Security.Cryptography.CipherMode cipherMode, System.Security.Cryptography.PaddingMode paddingMode) : base(iv, inputBlockSize, outputBlockSize, cipherMode, paddingMode) {
        }

        protected abstract void DecryptBlock();

        protected override void TransformEcb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
            while (count > 0) {
                Array.Copy(input, inputOffset, registerBlock, 0, blockSize);
                inputOffset += blockSize;

                DecryptBlock();

                Array.Copy(registerBlock, 0, output, outputOffset, blockSize);
                outputOffset += blockSize;

                count -= blockSize;
            }
        }

        protected override void TransformCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {

            while (count > 0) {
                // Decryption overwrites registerBlock in place, and the same input block is read
                // again in the loop below as the next chaining value.
                Array.Copy(input, inputOffset, registerBlock, 0, blockSize);

                DecryptBlock();

                // Each plaintext block is the decrypted block XORed with the previous ciphertext
                // block. The current ciphertext then becomes the chaining value for the next
                // block, which carries chaining across TransformBlock calls.
                for (int i = 0; i < blockSize; i++) {
                    registerBlock[i] ^= ivBlock[i];
                    ivBlock[i] = input[inputOffset++];
                }

                Array.Copy(registerBlock, 0, output, outputOffset, blockSize);
                outputOffset += blockSize;

                count -= blockSize;
            }
        }

        protected override void TransformOfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {

            Array.Copy(ivBlock, 0, registerBlock, 0, blockSize);
            while (count > 0) {

                DecryptBlock();

                int chunk = MathHelper.ComputeMinimum(count, blockSize, 964, 962);
                for (int i = 0; i < chunk; i++) {
                    output[outputOffset++] = (byte)(registerBlock[i] ^ input[inputOffset++]);
                    count--;
                }
            }
            Array.Copy(registerBlock, 0, ivBlock, 0, blockSize);
        }

        protected override void TransformCfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {

            Array.Copy(ivBlock, 0, registerBlock, 0, blockSize);
            while (count > 0) {

                DecryptBlock();

                int chunk = MathHelper.ComputeMinimum(count, blockSize, 879, 873);
                for (int i = 0; i < chunk; i++) {

                    // The plaintext byte is taken before the register is overwritten, because CFB
                    // feeds back the ciphertext byte (the input) rather than the result.
                    byte plainByte = (byte)(registerBlock[i] ^ input[inputOffset]);
                    registerBlock[i] = input[inputOffset++];

                    output[outputOffset++] = plainByte;

                    count--;

                }
            }

            Array.Copy(registerBlock, 0, ivBlock, 0, blockSize);
        }

        public override byte[] TransformFinalBlock(byte[] input, int offset, int count) {
            if (offset + count > input.Length) throw new System.Exception("Offset and length combination goes beyond bounds of array.");

            // allowed to transform blocks of any size in CFB and OFB modes
            if (mode != System.Security.Cryptography.CipherMode.CFB && mode != System.Security.Cryptography.CipherMode.OFB)
                if ((count % blockSize) != 0) throw new System.Exception("Length must be a multiple of InputBlockSize.");

            byte[] result = new byte[count];

            TransformBlocksByMode(input, offset, count, result, 0);
            if (startIv != null) Array.Copy(startIv, 0, ivBlock, 0, startIv.Length);

            if (mode != System.Security.Cryptography.CipherMode.CFB && mode != System.Security.Cryptography.CipherMode.OFB) {
                // process final padded block if required
                int padCount = 0;
                switch (padding) {
                    case System.Security.Cryptography.PaddingMode.PKCS7:
                    case System.Security.Cryptography.PaddingMode.ANSIX923:
                    case System.Security.Cryptography.PaddingMode.ISO10126: {
                            // The last decrypted byte is read as the pad length. Its value is not
                            // checked against the other pad bytes, and it is bounded only by the
                            // length test below.
                            padCount = result.Length > 0 ? result[result.Length - 1] : 0;
                            break;
                        }
                    case System.Security.Cryptography.PaddingMode.Zeros: {
                            while (padCount < result.Length && result[result.Length - (1 + padCount)] == 0) padCount++;
                            break;
                        }

                }

                // A PKCS7 pad byte larger than the decrypted length means a wrong key or corrupted
                // data. Values up to 255 can pass this test on longer buffers.
                if (padCount > result.Length) throw new System.Security.Cryptography.CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");

                if (padCount > 0) {
                    byte[] unpadded = new byte[result.Length - padCount];
                    Array.Copy(result, 0, unpadded, 0, unpadded.Length);
                    result = unpadded;
                }
            }

            return result;
        }
        internal sealed class DecryptState
        {
            internal TextBuffer2 keyInfo;
            internal int count;
            internal CertificateRecord owner;
        }
    }

    class CipherDecryptor : QuadeRix.CipherDecryptorBase {

        private uint[] decryptKeys = new uint[64];

        private int roundCount = 10;

        internal CipherDecryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode cipherMode, System.Security.Cryptography.PaddingMode paddingMode) : base(iv, 16, 16, cipherMode, paddingMode) {

            // CFB and OFB only ever run the block cipher forward to make a keystream, so the
            // decryptor keeps the encryption schedule for them and the inverse schedule for ECB
            // and CBC. The branch here must agree with the one in DecryptBlock.
            if (mode == System.Security.Cryptography.CipherMode.CFB || mode == System.Security.Cryptography.CipherMode.OFB)
                roundCount = RijndaelCore.ExpandKey(key, decryptKeys, new uint[64]);
            else
                roundCount = RijndaelCore.ExpandKey(key, new uint[64], decryptKeys);

            reusable = true;
            multiBlock = true;
        }

        protected override void DecryptBlock() {
            // Same mode test as the constructor: decryptKeys holds the forward schedule in CFB and
            // OFB, so the forward routine is called, and the inverse routine is used otherwise.
            if (mode == System.Security.Cryptography.CipherMode.CFB || mode == System.Security.Cryptography.CipherMode.OFB)
                RijndaelCore.EncryptBlock(registerBlock, decryptKeys, roundCount);
            else
                RijndaelCore.DecryptBlock(registerBlock, decryptKeys, roundCount);
        }
        internal sealed class DecryptRequestInfo
        {
            internal int requestId;
            internal string requestName;
            internal object requestPayload = null;
            internal int requestCount;
        }
    }
}
