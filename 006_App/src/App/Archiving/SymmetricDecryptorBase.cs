/*
 * Shared decryption logic for block ciphers: subclasses supply ProcessBlock, which transforms the
 * ddd buffer in place. This class provides the ECB, CBC, OFB and CFB loops around it, with dde as
 * the chaining register. Chaining state carries over between calls, so the blocks of one message
 * must arrive in order. TransformFinalBlock checks the length, runs the last bytes, restores the
 * starting IV for the next message and strips padding.
 */
using System;
using System.Security.Cryptography;
namespace App.Archiving {
     internal abstract class SymmetricDecryptorBase: SymmetricTransformBase {
        // The starting IV, put back in dde after a final block so the next message starts the chain again.
        private byte[] startIv;
        
        protected SymmetricDecryptorBase(byte[] iv, int inputBlockSize, int outputBlockSize, CipherMode mode,
                     PaddingMode padding): base(iv, inputBlockSize, outputBlockSize, mode, padding) {
            // Cloned, so the in-place updates the loops make to dde leave it unchanged.
            startIv = (dde != null) ? (byte[])dde.Clone() : null;
        }
        
        protected abstract void ProcessBlock();
        
        /// <summary>
        /// Blocks are transformed independently; count must be a whole number of blocks.
        /// </summary>
        protected override void EcbTransformBlocks(byte[] input, int inputOffset, int count, byte[]
                                  output, int outputOffset) {
            while (count > 0) {
                Array.Copy(input, inputOffset, ddd, 0, ddb);
                inputOffset += ddb;
                ProcessBlock();
                Array.Copy(ddd, 0, output, outputOffset, ddb);
                outputOffset += ddb; 
                count -= ddb;
            }
        }
        
        /// <summary>
        /// Each plaintext block is the decrypted block XOR the previous ciphertext; dde starts as
        /// the IV.
        /// </summary>
        protected override void CbcDecryptBlocks(byte[] input, int inputOffset, int count, byte[] output,
                                  int outputOffset) {
            while (count > 0) {
                Array.Copy(input, inputOffset, ddd, 0, ddb);
                ProcessBlock();
                // dde[i] is used before it is replaced by the current ciphertext byte; reading the
                // input here also advances inputOffset.
                for (int i = 0; i < ddb; i++) {
                    ddd[i] ^= dde[i];
                    dde[i] = input[inputOffset++];
                }
                Array.Copy(ddd, 0, output, outputOffset, ddb);
                outputOffset += ddb; 
                count -= ddb;
            }
        }
        
        protected override void OfbTransformBlocks(byte[] input, int inputOffset, int count, byte[]
                                  output, int outputOffset) {
            // OFB w/ F size == I size
            Array.Copy(dde, 0, ddd, 0, ddb);
            // ddd starts as the register and each ProcessBlock makes the next keystream block. A
            // short last chunk uses only its front, so 20 bytes with ddb = 16 use 4 bytes of the
            // second block.
            while (count > 0) {
                ProcessBlock(); 
                int chunk = Math.Min(count, ddb);
                for (int i = 0; i < chunk; i++) {
                    output[outputOffset++] = (byte) (ddd[i] ^ input[inputOffset++]);
                    count--;
                }
            }
            // Saving ddd lets the keystream continue on the next call.
            Array.Copy(ddd, 0, dde, 0, ddb);
        }
        
        protected override void CfbTransformBlocks(byte[] input, int inputOffset, int count, byte[] output,
                                  int outputOffset) {
            // CFB w/ F size == I size
            Array.Copy(dde, 0, ddd, 0, ddb);
            // Unlike OFB, each ciphertext byte goes back into ddd, so the next keystream depends
            // on the previous ciphertext.
            while (count > 0) {
                ProcessBlock();
                int chunk = Math.Min(count, ddb);
                for (int i = 0; i < chunk; i++) {
                    // The plain byte must be computed before ddd[i] is overwritten.
                    byte plainByte = (byte) (ddd[i] ^ input[inputOffset]);
                    ddd[i] = input[inputOffset++];
                    output[outputOffset++] = plainByte;
                    count--;
                }
            }
            Array.Copy(ddd, 0, dde, 0, ddb);
        }
        
        protected override void TransformSingleBlock(byte[] input, int inputOffset, int count, byte[] output,
                                  int outputOffset) {
            // ddd is resized to count, so one call handles any length.
            if  ((ddd == null) || (ddd.Length != count)) ddd = new byte[count];
            Array.Copy(input, inputOffset, ddd, 0, count);
            ProcessBlock();
            Array.Copy(ddd, 0, output, outputOffset, count); 
        }
        
        public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount) {
            if ((inputOffset + inputCount) > inputBuffer.Length) {
                throw new Exception("Offset and length combination goes beyond bounds of array.");
            }
            // When ddh is set the bytes pass through TransformSingleBlock once, with no length
            // check, IV reset or padding removal.
            if (ddh) {
                byte[] tail = new byte[inputCount];
                TransformSingleBlock(inputBuffer, inputOffset, inputCount, tail, 0);
                return tail;
            }
            if ((ddf != CipherMode.CFB) && (ddf != CipherMode.OFB)) {
                if ((inputCount % ddb) != 0) {
                    throw new Exception("Length must be a multiple of InputBlockSize.");
                }
            }
            byte[] result = new byte[inputCount];
            A(inputBuffer, inputOffset, inputCount, result, 0);
            // Restoring the starting IV lets the same object decrypt another message.
            if (startIv != null) Array.Copy(startIv, 0, dde, 0, startIv.Length);
            if ((ddf != CipherMode.CFB) && (ddf != CipherMode.OFB)) {
                int padLength = 0; 
                switch (ddg) {
                    case PaddingMode.PKCS7: 
                    case PaddingMode.ANSIX923:
                    case PaddingMode.ISO10126:
                        // These schemes end with the pad length; 32 bytes ending in 0x05 drop 5
                        // and leave 27. Only that last byte is read.
                        padLength = result.Length > 0 ? result[result.Length - 1] : 0;
                        break;
                    case PaddingMode.Zeros:
                        // Every trailing zero byte is stripped, including zeros that belong to the
                        // plaintext.
                        while ((result.Length > padLength) && 
                               (result[result.Length - (1 + padLength)] == 0)) padLength++;
                        break;
                }
                // A length byte larger than the data, such as 0x20 at the end of 16 bytes, throws
                // here.
                if (padLength > result.Length) {
                    throw new CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
                }
                if (padLength > 0) {
                    byte[] trimmed = new byte[result.Length - padLength];
                    System.Array.Copy(result, 0, trimmed, 0, trimmed.Length);
                    result = trimmed;
                }    
            }    
            return result;
        }
    }
}
