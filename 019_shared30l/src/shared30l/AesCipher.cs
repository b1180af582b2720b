/*
 * Builds encryptors and decryptors from Block64CipherE and Block64CipherF, using the inherited
 * mode and padding, and accepts only 128-bit or 192-bit keys. SetKey stores the key through the
 * base class and then checks it in 8-byte segments.
 */
using System.Security.Cryptography;
using System.Web.SessionState;

namespace shared30l
{
	internal class AesCipher : DesCipher {
		public AesCipher()
		{
			// KeySizes(128,192,64) admits exactly 128 and 192 bits, which are 16-byte and 24-byte
			// keys, with 128 as the default.
			this.LegalKeySizesValue = new KeySizes[]{new KeySizes(128,192,64)};
			this.KeySizeValue = 128;
		}
        public override ICryptoTransform CreateDecryptor(byte[] rgbKey,byte[] rgbIV)
        {
			ICryptoTransform transform = new Block64CipherF(rgbKey, rgbIV, base.ModeValue, base.PaddingValue);
            return transform;
        }
        public override ICryptoTransform CreateEncryptor(byte[] rgbKey,byte[] rgbIV)
        {
            ICryptoTransform transform = new Block64CipherE(rgbKey, rgbIV, base.ModeValue, base.PaddingValue);
            return transform;
        }
		public override void SetKey(byte[] key) {
            base.SetKey(key);
            // The segments at offsets 0 and 8 are checked for every key; a third segment at 16
            // exists only in a 24-byte key.
            DesCipher.ValidateKey(base.KeyValue, 0); DesCipher.ValidateKey(base.KeyValue, 8);
            if(base.KeyValue.Length==24) DesCipher.ValidateKey(base.KeyValue,16);
		}
	}
}
