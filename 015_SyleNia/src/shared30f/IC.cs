/*
 * Performs the inverse half of a block-cipher transform on top of II. Subclasses supply N(), which
 * runs the block function on the working block K in place, and the four mode methods route data
 * through K and the chaining vector p. ECB and CBC work block by block, and CBC XORs each result
 * against p and then stores that input block as the next p. OFB and CFB make keystream by running
 * N() on K starting from p, then save K back to p so a later call carries on. TransformFinalBlock
 * runs the blocks, restores p from startIv and strips padding.
 */
using System;
using System.Security.Cryptography;

namespace shared30f {
   internal abstract partial class IC : II {
      protected IC(byte[] iv, int inputBlockSize, int outputBlockSize, CipherMode mode, PaddingMode padding) : base(iv, inputBlockSize, outputBlockSize, mode, padding) {
      }

      protected override void e(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
         while (count > 0) {
            GI.Q(input, inputOffset, K, 0, adi);
            inputOffset += adi;
            N();
            GI.Q(K, 0, output, outputOffset, adi);
            outputOffset += adi;
            count -= adi;
         }
      }

      /// <summary>
      /// Each result block is N(input) XOR p, and p then takes that input block so the next block
      /// can be undone. The input is copied into K first because the XOR loop still reads the old p
      /// before overwriting it.
      /// </summary>
      protected override void c(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
         while (count > 0) {
            GI.Q(input, inputOffset, K, 0, adi);
            N();
            for (int index = 0; index < adi; index++) {
               K[index] ^= p[index];
               p[index] = input[inputOffset++];
            }

            GI.Q(K, 0, output, outputOffset, adi);
            outputOffset += adi;
            count -= adi;
         }
      }

      /// <summary>
      /// The keystream block is refreshed by N() before every chunk. A call that ends mid-block
      /// therefore leaves unused keystream bytes that the next call does not reuse.
      /// </summary>
      protected override void x(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
         GI.Q(p, 0, K, 0, adi);
         while (count > 0) {
            N();
            int chunk = YK.r(count, adi, 889, 879);
            for (int index = 0; index < chunk; index++) {
               output[outputOffset++] = (byte)(K[index] ^ input[inputOffset++]);
               count--;
            }
         }

         GI.Q(K, 0, p, 0, adi);
      }

      /// <summary>
      /// Each input byte is written back into K in place of its keystream byte, so the next N()
      /// runs on the received bytes rather than on the output.
      /// </summary>
      protected override void t(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
         GI.Q(p, 0, K, 0, adi);
         while (count > 0) {
            N();
            int chunk = YK.r(count, adi, 672, 694);
            for (int index = 0; index < chunk; index++) {
               byte value = (byte)(K[index] ^ input[inputOffset]);
               K[index] = input[inputOffset++];
               output[outputOffset++] = value;
               count--;
            }
         }

         GI.Q(K, 0, p, 0, adi);
      }

      public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount) {
         if (inputOffset + inputCount > inputBuffer.Length) {
            throw new Exception("Offset and length combination goes beyond bounds of array.");
         }

         bool streamMode = adk == CipherMode.CFB || adk == CipherMode.OFB;
         if (!streamMode) {
            if (inputCount % adi != 0) {
               throw new Exception("Length must be a multiple of InputBlockSize.");
            }
         }

         byte[] output = new byte[inputCount];
         TransformBlocks(inputBuffer, inputOffset, inputCount, output, 0);
         if (startIv != null) {
            Array.Copy(startIv, 0, p, 0, startIv.Length);
         }
         if (!streamMode) {
            int padLength = 0;
            switch (adl) {
               case PaddingMode.PKCS7:
                  // Only the final byte is read. For 16 output bytes ending in 4, the last 4 are
                  // cut, leaving 12; a final 0 trims nothing.
                  padLength = output.Length > 0 ? output[output.Length - 1] : 0;
                  break;
               case PaddingMode.Zeros:
                  while (padLength < output.Length && output[output.Length - (1 + padLength)] == 0) {
                     padLength++;
                  }

                  break;
            }

            if (padLength > output.Length) {
               throw new CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
            }

            if (padLength > 0) {
               byte[] trimmed = new byte[output.Length - padLength];
               GI.Q(output, 0, trimmed, 0, trimmed.Length);
               output = trimmed;
            }
         }

         return output;
      }
   }
}
