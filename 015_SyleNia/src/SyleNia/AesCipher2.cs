/*
 * Sets up a SymmetricCore that declares 128- and 192-bit keys as legal, hands encryption to
 * HashComputer and decryption to Guard with the current mode and padding, and passes each 8-byte
 * key segment to D.
 */
using System.Security.Cryptography;

namespace SyleNia
{
    internal class AesCipher2 : SymmetricCore
    {
        public AesCipher2()
        {
            LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 192, 64) };
            KeySizeValue = 128;
        }

        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new Guard(rgbKey, rgbIV, ModeValue, PaddingValue);
        }

        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return new HashComputer(rgbKey, rgbIV, ModeValue, PaddingValue);
        }

        public override void SetKey(byte[] key)
        {
            // base.SetKey must fill KeyValue first. D then runs at offsets 0 and 8, and also at 16
            // when the key is 24 bytes long.
            base.SetKey(key);
            SymmetricCore.D(KeyValue, 0);
            SymmetricCore.D(KeyValue, 8);
            if (KeyValue.Length == 24)
            {
                SymmetricCore.D(KeyValue, 16);
            }
        }
    }
}
