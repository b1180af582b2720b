/*
 * Base ICryptoTransform for the block-cipher classes. It keeps the block sizes, mode and padding,
 * the working block K and the chaining vector p, and dispatches to the per-mode methods e, c, x
 * and t that IC and IQ override. TransformBlock trims non-stream input to whole blocks before
 * dispatching; TransformFinalBlock is left to the subclasses.
 */
using System;
using System.Security.Cryptography;

namespace shared30f {
   internal abstract partial class II : ICryptoTransform, IDisposable {
      public virtual bool GetCanReuseTransform() {
         bool result = F;
         return result;
      }

      public virtual bool GetCanTransformMultipleBlocks() {
         bool result = k;
         return result;
      }

      public virtual int GetInputBlockSize() {
         int result = adi;
         return result;
      }

      public virtual int GetOutputBlockSize() {
         int result = adj;
         return result;
      }

      public virtual bool CanReuseTransform {
         get {
            bool result = GetCanReuseTransform();
            return result;
         }
      }

      public virtual bool CanTransformMultipleBlocks {
         get {
            bool result = GetCanTransformMultipleBlocks();
            return result;
         }
      }

      public virtual int InputBlockSize {
         get {
            int result = GetInputBlockSize();
            return result;
         }
      }

      public virtual int OutputBlockSize {
         get {
            int result = GetOutputBlockSize();
            return result;
         }
      }

      /// <summary>
      /// Only sets the disposed flag adm; calling it again changes nothing.
      /// </summary>
      protected virtual void Dispose(bool disposing) {
         bool notDisposed = !adm;
         if (notDisposed) {
            adm = true;
         }
      }

      ~II() {
         Dispose(false);
      }

      public void Dispose() {
         Dispose(true);
      }

      // The starting IV, put back in p after a final block so the next message starts the chain again.
      protected byte[] startIv;

      protected II(byte[] iv, int inputBlockSize, int outputBlockSize, CipherMode mode, PaddingMode padding) {
         F = false;
         k = false;
         adi = 0;
         adj = 0;
         K = null;
         p = null;
         adk = CipherMode.ECB;
         adl = PaddingMode.None;
         adm = false;
         adi = inputBlockSize;
         adj = outputBlockSize;
         adk = mode;
         adl = padding;
         // p is the chaining vector the mode methods read and update. startIv is a separate clone,
         // so those updates never change the value restored after a final block, and both stay
         // null without an IV.
         p = iv != null ? (byte[])YY.o<Array>(iv, 'q', 29) : null;
         startIv = p != null ? (byte[])p.Clone() : null;
         // K holds one input block and is the buffer every block function works on in place.
         K = new byte[adi];
      }

      public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) {
         int result;
         bool inBounds = inputOffset + inputCount <= inputBuffer.Length;
         if (!inBounds) {
            throw new Exception("Input offset and length combination goes beyond bounds of array.");
         }

         // The output check uses the count before block rounding, so the output buffer must fit
         // all inputCount bytes even when fewer are written.
         inBounds = outputOffset + inputCount <= outputBuffer.Length;
         if (!inBounds) {
            throw new Exception("Output offset and length combination goes beyond bounds of array.");
         }

         bool streamMode = adk == CipherMode.CFB || adk == CipherMode.OFB;
         if (!streamMode) {
            // For ECB and CBC the count drops to whole blocks. For example, 20 bytes with 8-byte
            // blocks becomes 16, and the 4 leftover bytes are neither read nor reported.
            inputCount = inputCount / adi * adi;
         }

         result = TransformBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
         return result;
      }

      public int TransformBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
         int result;
         if (adk == CipherMode.ECB) {
            e(input, inputOffset, count, output, outputOffset);
         } else if (adk == CipherMode.CBC) {
            c(input, inputOffset, count, output, outputOffset);
         } else if (adk == CipherMode.OFB) {
            x(input, inputOffset, count, output, outputOffset);
         } else if (adk == CipherMode.CFB) {
            t(input, inputOffset, count, output, outputOffset);
         }

         // The count handed in is returned as the bytes written. A mode other than the four tested
         // runs no method but still returns count.
         result = count;
         return result;
      }
   }
}
