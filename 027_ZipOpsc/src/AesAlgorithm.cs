/*
 * Sets up a symmetric algorithm with 128-bit blocks, keys of 128, 192 or 256 bits, and defaults of
 * a 256-bit key, CBC and no padding. GenerateKey and GenerateIV fill the key and IV with random
 * bytes. CreateEncryptor passes the key, IV, mode and padding to an AesEncryptor, whose base
 * classes do the chaining and padding. CreateDecryptor passes the same values to an AesTransform.
 * The small static helpers each wrap one framework call.
 */
namespace ZipOpsc
{
    using System;
    using System.IO;
    using System.Security.Cryptography;

    internal class AesAlgorithm : SymmetricAlgorithmBase
    {
        public AesAlgorithm() : base()
        {
            // Legal key sizes run from 128 to 256 bits in 64-bit steps. The Key setter of
            // SymmetricAlgorithm therefore accepts only 16, 24 or 32 bytes, and the block size is
            // fixed at 128 bits.
            LegalKeySizesValue = new KeySizes[] {
                    new KeySizes(128, 256, 64) };
            LegalBlockSizesValue = new KeySizes[] {
                    new KeySizes(128, 128, 0) };
            BlockSizeValue = 128;
            FeedbackSizeValue = 128;
            KeySizeValue = 256;
            ModeValue = CipherMode.CBC;
            PaddingValue = PaddingMode.None;
        }

        public override void GenerateKey()
        {
            // KeySizeValue is in bits, so the default of 256 asks for 32 random bytes, and
            // WriteKey stores them.
            WriteKey(FenreNix.CryptoHelper.GetRandomBytes(KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            // The IV length comes from the block size, so it is 16 bytes.
            WriteIV(FenreNix.CryptoHelper.GetRandomBytes(BlockSizeValue / 8));
        }

        public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
        {
            return new AesTransform(
                key, iv, ModeValue, PaddingValue);
        }

        public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
        {
            return new AesEncryptor(
                key, iv, ModeValue, PaddingValue);
        }

        internal static void WriteBytesToStream<T0>(T0 stream, byte value, char first, char second) where T0 : Stream
        {
            stream.WriteByte(value);
        }

        internal static DateTime GetCurrentTime(char first, short second)
        {
            return DateTime.Now;
        }

        internal static int CompareStrings<T0, T1>(T0 first, T1 second, StringComparison comparison, char check, short checkValue) where T0 : class where T1 : class
        {
            // Both arguments are cast to string, so a non-string object throws
            // InvalidCastException, while null passes on to string.Compare.
            return string.Compare((string)(object)first, (string)(object)second, comparison);
        }
    }

}
