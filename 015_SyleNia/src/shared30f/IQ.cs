/*
 * Performs the forward half of a block-cipher transform on top of II, with subclasses supplying
 * x() to run the block function on K in place. The CBC, OFB and CFB methods load p into K at the
 * start and write K back to p at the end, so chaining continues across TransformBlock calls.
 * TransformFinalBlock pads ECB and CBC input to a whole block, runs it, and resets p from startIv
 * for the next message.
 */
using System;
using System.Security.Cryptography;

namespace shared30f {
   internal abstract partial class IQ : II {
      protected IQ(byte[] iv, int inputBlockSize, int outputBlockSize, CipherMode mode, PaddingMode padding) : base(iv, inputBlockSize, outputBlockSize, mode, padding) {
      }

      protected override void e(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
         while (count > 0) {
            GI.Q(input, inputOffset, K, 0, adi);
            inputOffset += adi;
            x();
            GI.Q(K, 0, output, outputOffset, adi);
            outputOffset += adi;
            count -= adi;
         }
      }

      /// <summary>
      /// K starts as p, and each input block is XORed into it before x(). The transformed K is both
      /// the output and the value the next block XORs into, which forms the CBC chain.
      /// </summary>
      protected override void c(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
         GI.Q(p, 0, K, 0, adi);
         while (count > 0) {
            for (int index = 0; index < adi; index++) {
               K[index] ^= input[inputOffset++];
            }

            x();
            GI.Q(K, 0, output, outputOffset, adi);
            outputOffset += adi;
            count -= adi;
         }

         GI.Q(K, 0, p, 0, adi);
      }

      protected override void x(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
         GI.Q(p, 0, K, 0, adi);
         while (count > 0) {
            x();
            int chunk = YK.r(count, adi, 945, 935);
            for (int index = 0; index < chunk; index++) {
               output[outputOffset++] = (byte)(K[index] ^ input[inputOffset++]);
               count--;
            }
         }

         GI.Q(K, 0, p, 0, adi);
      }

      /// <summary>
      /// The output byte itself is fed back into K, so the next x() runs on the bytes just
      /// produced.
      /// </summary>
      protected override void t(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
         GI.Q(p, 0, K, 0, adi);
         while (count > 0) {
            x();
            int chunk = YK.r(count, adi, 850, 836);
            for (int index = 0; index < chunk; index++) {
               byte value = (byte)(K[index] ^ input[inputOffset++]);
               K[index] = value;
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

         int remainder = inputCount % adi;
         bool streamMode = adk == CipherMode.CFB || adk == CipherMode.OFB;
         if (!streamMode) {
            if (remainder > 0 && adl == PaddingMode.None) {
               throw new Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");
            }

            if (adl != PaddingMode.None) {
               // Input that fills whole blocks still gets a full block of padding, except with
               // Zeros. With 8-byte blocks, 13 bytes take 3 pad bytes to reach 16, and 16 bytes
               // under PKCS7 take 8 bytes of value 8 to reach 24.
               int padLength = (remainder == 0 && adl == PaddingMode.Zeros) ? 0 : adi - remainder;
               if (padLength > 0) {
                  byte[] padded = new byte[inputCount + padLength];
                  GI.Q(inputBuffer, inputOffset, padded, 0, inputCount);
                  byte padByte = 0;
                  switch (adl) {
                     case PaddingMode.PKCS7:
                        padByte = (byte)padLength;
                        break;
                     case PaddingMode.Zeros:
                        padByte = 0;
                        break;
                  }

                  for (int index = inputCount; index < inputCount + padLength; index++) {
                     padded[index] = padByte;
                  }
                  // For these two modes the fill stays 0 from the switch and only the last byte
                  // holds the length. For example, 5 bytes in an 8-byte block end 00 00 03.
                  if (adl == PaddingMode.ANSIX923 || adl == PaddingMode.ISO10126) {
                     padded[inputCount + padLength - 1] = (byte)padLength;
                  }

                  inputBuffer = padded;
                  inputOffset = 0;
                  inputCount += padLength;
               }
            }
         }

         byte[] output = new byte[inputCount];
         TransformBlocks(inputBuffer, inputOffset, inputCount, output, 0);
         if (startIv != null) {
            Array.Copy(startIv, 0, p, 0, startIv.Length);
         }
         return output;
      }

      /// <summary>
      /// Returns the index of value within text, which must be a string, or -1 when it is absent.
      /// </summary>
      internal static int IndexOf<T0>(T0 text, char value, short seed, char check) where T0 : class {
         return ((string)(object)text).IndexOf(value);
      }
   }
}
