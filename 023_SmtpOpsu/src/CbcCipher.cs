/*
 * Presents a stream transform as a SymmetricAlgorithm with a 256-bit key and a 512-bit block. Each
 * encryptor or decryptor it creates gets the key, the IV, the mode, the padding and Position.
 * Those transforms then hand the key, the IV and Position to a ChaCha20Core.
 */
using System;
using System.Security.Cryptography;

namespace SmtpOpsu
{
    internal sealed class CbcCipher : SymmetricCipherBase
    {
        public CbcCipher()
        {
            // Position starts at 0 and is passed unchanged to every transform created here.
            Position = 0L;
            // KeySizes(256, 256, 0) admits 256-bit keys and nothing else; bh is reused below for
            // the block sizes.
            object bh = new KeySizes[]
            {
                new KeySizes(256, 256, 0)
            };
            LegalKeySizesValue = (KeySizes[])bh;
            bh = new KeySizes[]
            {
                new KeySizes(512, 512, 0)
            };
            LegalBlockSizesValue = (KeySizes[])bh;
            // 512 bits is 64 bytes, which matches the 64 that both transforms pass to their base
            // classes.
            BlockSizeValue = 512;
            FeedbackSizeValue = 512;
            KeySizeValue = 256;
            ModeValue = CipherMode.CBC;
            PaddingValue = PaddingMode.None;
        }

        public override byte[] IV
        {
            get
            {
                return GetIV();
            }
            set
            {
                SetIV(value);
            }
        }

        public override void SetIV(byte[] rgbIV)
        {
            // GetIV returns this stored array directly, without copying it again.
            IVValue = (byte[])DsaComponentsKey.CloneValue<Array>(rgbIV, 779, 845);
        }

        public override byte[] GetIV()
        {
            return IVValue;
        }

        public override void GenerateKey()
        {
            // 256 / 8 gives a 32-byte random key.
            SetKey(ArrayZeroer.GetRandomBytes(KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            // A generated IV is 64 bytes, one full block.
            SetIV(ArrayZeroer.GetRandomBytes(BlockSizeValue / 8));
        }

        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new CbcDecryptor(rgbKey, rgbIV, ModeValue, PaddingValue, Position);
        }

        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new CbcEncryptor(rgbKey, rgbIV, ModeValue, PaddingValue, Position);
        }
    }
}
