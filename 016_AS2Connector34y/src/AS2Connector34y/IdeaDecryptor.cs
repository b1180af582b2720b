/*
 * Builds the decrypting transform over 8-byte blocks with a 52-entry key schedule. CFB and OFB run
 * the cipher forward in both directions, so they take the encryption schedule; other modes take
 * the decryption schedule.
 */
using System;
using System.Security.Cryptography;

namespace AS2Connector34y
{
   internal sealed class IdeaDecryptor : BlockCipherTransform
   {
      internal IdeaDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
          : base(iv, 8, 8, mode, padding)
      {
         this.ShortWords = new System.UInt16[52];
         if ((this.CipherModeValue == CipherMode.CFB) || (this.CipherModeValue == CipherMode.OFB))
         {
            IdeaCipher.ExpandKey(key, this.ShortWords);
         }
         else
         {
            IdeaCipher.ComputeDecryptKey(key, this.ShortWords);
         }
         ReuseAllowed = true;
         MultiBlockAllowed = true;
      }
      protected override void ProcessBlock()
      {
         IdeaCipher.ProcessBlock(this.Register, this.ShortWords);
      }
   }
}
