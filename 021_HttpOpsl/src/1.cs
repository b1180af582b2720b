/*
 * Supplies a triple-DES style cipher with 16- or 24-byte keys and an AES-style cipher with 128-bit
 * blocks, each handing out transform objects that work on one block at a time through
 * ModeTransformBase. TripleDesCipher checks each 8-byte key part with ThrowIfWeakKey and builds a
 * DesEncryptor. That encryptor prepares three 32-word schedules from the key, and its ProcessBlock
 * passes the shared workBlock to BlockWordCodec.EncryptBlock. AesCipher defaults to CBC with no
 * padding and builds an AesEncryptor, which fills two word arrays from the key once so every later
 * ProcessBlock call reuses them.
 */
namespace HttpOpsl
{
    internal class TripleDesCipher : DesAlgorithm
    {
        public TripleDesCipher()
        {
            // Key sizes run from 128 to 192 bits in 64-bit steps, so only 16- and 24-byte keys are
            // legal, with 16 bytes as the default.
            LegalKeySizesValue = new System.Security.Cryptography.KeySizes[1] { new System.Security.Cryptography.KeySizes(128, 192, 64) };
            KeySizeValue = 128;
        }

        public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            System.IDisposable disp = new DesDecryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
            return (disp as System.Security.Cryptography.ICryptoTransform);
        }

        public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            System.IDisposable disp = new DesEncryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
            return (System.Security.Cryptography.ICryptoTransform)disp;
        }

        /// <summary>
        /// The base call stores the key first, so the checks read KeyValue as stored. Offsets 0 and
        /// 8 are always checked, and offset 16 only for a 24-byte key, since a 16-byte key has no
        /// third part.
        /// </summary>
        public override void SetKeyBytes(byte[] value)
        {
            base.SetKeyBytes(value);
            ThrowIfWeakKey(KeyValue, 0);
            ThrowIfWeakKey(KeyValue, 8);

            if (KeyValue.Length == 24)
            {
                ThrowIfWeakKey(KeyValue, 16);
            }
        }
    }

    internal sealed class DesEncryptor : ModeTransformBase
    {
        internal DesEncryptor(byte[] rgbKey, byte[] rgbIV, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding)
         : base(rgbIV, 8, 8, mode, padding)
        {
            SaltWords = new uint[32];
            ChainWords = new uint[32];
            ShiftWords = new uint[32];

            // The first and second 8-byte key parts, at offsets 0 and 8, go to WordCodec.c with
            // SaltWords and ChainWords as targets.
            WordCodec.c(rgbKey, 0, SaltWords);
            WordCodec.c(rgbKey, 8, ChainWords);

            // A 24-byte key gives the third part its own schedule. A 16-byte key reuses SaltWords
            // as the third schedule, so blocks use the first, second, then first schedule again.
            if (rgbKey.Length == 24)
            {
                ShiftWords = new uint[32];
                WordCodec.c(rgbKey, 16, ShiftWords);
            }
            else
            {
                ShiftWords = SaltWords;
            }

            isReusable = true;
            canTransformMultipleBlocks = true;
        }

        protected override void ProcessBlock()
        {
            // Works in place on the first 8 bytes of workBlock, passing the schedules in the order
            // set up in the constructor.
            BlockWordCodec.EncryptBlock(workBlock, SaltWords, ChainWords, ShiftWords);
        }
    }

    internal sealed class BlockWordCodec : TripleDesCipher
    {
        /// <summary>
        /// Reads the first 8 bytes of b as two little-endian words and applies WordCodec.u with
        /// dK1, Q with dK2 and u with dK3. It then writes the words back to the same 8 bytes in the
        /// same order, leaving later bytes untouched. For example, bytes 01 02 03 04 pack into
        /// 0x04030201 and unpack back to 01 02 03 04.
        /// </summary>
        internal static void EncryptBlock(byte[] b, uint[] dK1, uint[] dK2, uint[] dK3)
        {
            uint[] newData = new uint[2];
            int i = 0;
            int pos = 0;
            for (; (i < 2); ++i)
            {
                // Each mask keeps a shifted byte in its own 8-bit lane of the word.
                newData[i] = (uint)((b[pos++] & 255) | ((b[pos++] << 8) & 65280) | ((b[pos++] << 16) & 16711680) | ((b[pos++] << 24) & 4278190080));
            }

            WordCodec.u(newData, dK1);
            WordCodec.Q(newData, dK2);
            WordCodec.u(newData, dK3);

            i = 0;
            pos = 0;
            for (; (i < 2); ++i)
            {
                b[pos++] = (byte)(newData[i]);
                b[pos++] = (byte)(newData[i] >> 8);
                b[pos++] = (byte)(newData[i] >> 16);
                b[pos++] = (byte)(newData[i] >> 24);
            }
        }

        /// <summary>
        /// Takes the schedules in reverse order, dK3, dK2, dK1, with Q and u swapped relative to
        /// EncryptBlock. Packing and unpacking are the same as there.
        /// </summary>
        internal static void DecryptBlock(byte[] b, uint[] dK1, uint[] dK2, uint[] dK3)
        {
            uint[] newData = new uint[2];
            int i = 0;
            int pos = 0;
            for (; (i < 2); ++i)
            {
                newData[i] = (uint)((b[pos++] & 255) | ((b[pos++] << 8) & 65280) | ((b[pos++] << 16) & 16711680) | ((b[pos++] << 24) & 4278190080));
            }

            WordCodec.Q(newData, dK3);
            WordCodec.u(newData, dK2);
            WordCodec.Q(newData, dK1);

            i = 0;
            pos = 0;
            for (; (i < 2); ++i)
            {
                b[pos++] = (byte)(newData[i]);
                b[pos++] = (byte)(newData[i] >> 8);
                b[pos++] = (byte)(newData[i] >> 16);
                b[pos++] = (byte)(newData[i] >> 24);
            }
        }
    }

    internal class AesCipher : CipherBase
    {
        public AesCipher()
        {
            // Key sizes may be any multiple of 8 bits from 128 to 256, and the block size is fixed
            // at 128 bits.
            LegalKeySizesValue = new System.Security.Cryptography.KeySizes[1] { new System.Security.Cryptography.KeySizes(128, 256, 8) };
            LegalBlockSizesValue = new System.Security.Cryptography.KeySizes[1] { new System.Security.Cryptography.KeySizes(128, 128, 0) };
            BlockSizeValue = 128;
            FeedbackSizeValue = 128;
            KeySizeValue = 256;

            ModeValue = System.Security.Cryptography.CipherMode.CBC;
            // The mode and padding in effect when CreateEncryptor or CreateDecryptor is called are
            // the ones passed to the transform.
            PaddingValue = System.Security.Cryptography.PaddingMode.None;
        }

        public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            System.IDisposable disp = new AesDecryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
            return (System.Security.Cryptography.ICryptoTransform)(disp);
        }

        public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            System.IDisposable disp = new AesEncryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
            return (disp as System.Security.Cryptography.ICryptoTransform);
        }

        public override void GenerateKey()
        {
            // The byte count follows the current key size, so the default 256 bits gives 256 / 8 =
            // 32 bytes, stored through SetKeyBytes.
            byte[] bytes = CryptoHelpers.Q(KeySizeValue / 8);
            SetKeyBytes(bytes);
        }

        public override void GenerateIV()
        {
            // The IV length follows the block size, 128 / 8 = 16 bytes.
            byte[] bytes = CryptoHelpers.Q(BlockSizeValue / 8);
            SetIvBytes(bytes);
        }

        public override void SetKeyBytes(byte[] value)
        {
            base.SetKeyBytes(value);
        }
    }

    internal sealed class AesEncryptor : ModeTransformBase
    {
        private KeyFactory.WordBuffer subKeyBuffer;

        internal AesEncryptor(byte[] rgbKey, byte[] rgbIV, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding)
         : base(rgbIV, 16, 16, mode, padding)
        {
            // The key goes to AesKeyExpander.h together with both arrays once per encryptor, so
            // this work is not repeated for each block.
            BufferWords = new uint[40];
            subKeyBuffer.Words = new uint[1024];

            AesKeyExpander.h(rgbKey, BufferWords, subKeyBuffer.Words);
            isReusable = true;
            canTransformMultipleBlocks = true;
        }

        protected override void ProcessBlock()
        {
            // Handles workBlock in place, using the arrays prepared in the constructor.
            AesKeyExpander.G(workBlock, BufferWords, subKeyBuffer.Words);
        }
    }
}
