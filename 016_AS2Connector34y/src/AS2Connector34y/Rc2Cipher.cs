/*
 * Configures a cipher with 64-bit blocks and keys of 40 to 128 bits in 8-bit steps, whose defaults
 * are 128-bit keys, CBC mode and no padding. The Create methods pass the caller's key and IV, with
 * the current mode and padding, into new transform objects. The Generate methods fill the key and
 * IV with random bytes sized from the current settings. Two nested structs each wrap a single
 * state field.
 */
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace AS2Connector34y
{
    internal class Rc2Cipher : AesAlgorithmBase
    {
        public Rc2Cipher()
            : base()
        {
            // A 40-bit key is 5 bytes, and the default 128-bit key gives 16 random bytes from
            // GenerateKey.
            LegalKeySizesValue = new System.Security.Cryptography.KeySizes[] {
                                     new System.Security.Cryptography.KeySizes(40, 128, 8)};
            LegalBlockSizesValue = new System.Security.Cryptography.KeySizes[] {
                                       new KeySizes(64, 64, 0)};
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            KeySizeValue = 128;
            ModeValue = System.Security.Cryptography.CipherMode.CBC;
            PaddingValue = System.Security.Cryptography.PaddingMode.None;
        }

        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            var t = new ModeAwareTransform(rgbKey, rgbIV, ModeValue, PaddingValue);
            return t;
        }

        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            var t = new BlockDecryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
            return t;
        }

        public override void GenerateKey()
        {
            WriteKeyBytes(BitMath.GetRandomBytes(KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            WriteIVBytes(BitMath.GetRandomBytes(BlockSizeValue / 8));
        }

        public override void WriteKeyBytes(byte[] value)
        {
            base.WriteKeyBytes(value);
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct KeyState
        {
            internal CipherContext cipherState;
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct BlockState
        {
            internal CertificateExportSettings blockState;
        }
    }
}
