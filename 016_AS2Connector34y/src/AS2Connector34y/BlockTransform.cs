/*
 * Sets up a 64-bit-block, 128-bit-key symmetric algorithm in CBC mode with no padding, and hands
 * out IdeaEncryptor and IdeaDecryptor transforms built from the caller's key and IV plus this
 * instance's current mode and padding.
 */
using System.Security.Cryptography;

namespace AS2Connector34y
{
   internal class BlockTransform : AesAlgorithmBase
   {
      public BlockTransform()
      {
         // Minimum and maximum are equal with a zero step, so 128 bits is the only accepted key
         // size and 64 bits the only block size.
         this.LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 128, 0) };
         this.LegalBlockSizesValue = new KeySizes[] { new KeySizes(64, 64, 0) };
         this.BlockSizeValue = 64;
         this.FeedbackSizeValue = 64;
         this.KeySizeValue = 128;
         this.ModeValue = CipherMode.CBC;
         this.PaddingValue = PaddingMode.None;
      }
      public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
      {
         return (ICryptoTransform)(object)new IdeaDecryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
      }
      public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
      {
         return (ICryptoTransform)(object)new IdeaEncryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
      }
      public override void GenerateKey()
      {
         this.WriteKeyBytes(BitMath.c(KeySizeValue / 8));
      }
      public override void GenerateIV()
      {
         // BlockSizeValue / 8 gives 8 bytes, one block. GenerateKey gives 128 / 8 = 16 bytes.
         this.WriteIVBytes(BitMath.c(BlockSizeValue / 8));
      }
      public override void WriteKeyBytes(byte[] value)
      {
         base.WriteKeyBytes(value);
      }
      /// <summary>
      /// Both tag and flag are ignored.
      /// </summary>
      internal static System.Reflection.Assembly GetCurrentAssembly(int tag, int flag)
      {
         return (System.Reflection.Assembly.GetExecutingAssembly());
      }
   }
}
