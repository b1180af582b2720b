/*
 * Sets up a 64-bit block cipher with variable-length keys, generating random keys and IVs and
 * building a separate transform type for each direction.
 */
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Data.Common;
using System.Runtime.Versioning;

using MelmeTro;

namespace EltaFen {
  internal class BlockCipher64 : SymmetricCipherBase {
    public BlockCipher64() {
      // Keys may be 8 to 128 bits in 8-bit steps, and the default below is 64.
      LegalKeySizesValue = new KeySizes[] { new KeySizes(8, 128, 8) };
      LegalBlockSizesValue = new KeySizes[] { new KeySizes(64, 64, 0) };
      BlockSizeValue = 64;
      FeedbackSizeValue = 64;
      KeySizeValue = 64;
      ModeValue = CipherMode.CBC;
      PaddingValue = PaddingMode.None;
    }

    public override void GenerateKey() {
      // The key length follows the current key size, so the default 64-bit key draws 8 bytes.
      WriteKey(KeyUtility.GenerateEntropy(KeySizeValue / 8));
    }

    public override void GenerateIV() {
      // IV length follows the block size, 64 bits, giving 8 bytes.
      WriteIV(KeyUtility.GenerateEntropy(BlockSizeValue / 8));
    }

    public override ICryptoTransform CreateDecryptor(byte[] rgbKey,
      byte[] rgbIV) {
        // Mode and padding are read when the transform is created, so later changes do not affect
        // it.
        object trans = new DesFeedbackTransform (rgbKey, rgbIV, ModeValue, PaddingValue);
      return trans as ICryptoTransform;
    }

    public override ICryptoTransform CreateEncryptor(byte[] rgbKey, 
      byte[] rgbIV) {
        object trans = new DesBlockTransform (rgbKey, rgbIV, ModeValue, PaddingValue);
      return (ICryptoTransform)trans;
    }
  }
}
