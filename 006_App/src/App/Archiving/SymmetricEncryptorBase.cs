/*
 * Shared encryption logic for block ciphers: subclasses supply ProcessBlock on the ddd buffer, and
 * this class provides the ECB, CBC, OFB and CFB loops with dde as the chaining register.
 * TransformFinalBlock pads block modes, runs the bytes and restores the starting IV, so the next
 * message begins with it. The decryption base undoes this padding, so both sides must use the same
 * mode and padding.
 */
using System;
using System.Security.Cryptography;
namespace App.Archiving {
    internal abstract class SymmetricEncryptorBase: SymmetricTransformBase {
        // The starting IV, put back in dde after a final block so the next message starts the chain again.
        private byte[] startIv;
        
        
        protected SymmetricEncryptorBase(byte[] iv, int inputBlockSize, int outputBlockSize, CipherMode mode,
                           PaddingMode padding): base(iv, inputBlockSize, outputBlockSize, mode, padding) {
            // A clone, so the loops updating dde in place do not change it.
            startIv = (dde != null) ? (byte[])dde.Clone() : null;
        }
        
        protected abstract void ProcessBlock();
        
        protected override void EcbTransformBlocks(byte[] input, int inputOffset, int count, byte[]
                                  output, int outputOffset) {
            // ECB
            while (count > 0) {
                // With no chaining, equal plaintext blocks give equal ciphertext blocks; count
                // must be a whole number of blocks.
                Array.Copy(input, inputOffset, ddd, 0, ddb);
                inputOffset += ddb;
                ProcessBlock();
                Array.Copy(ddd, 0, output, outputOffset, ddb);
                outputOffset += ddb; 
                count -= ddb;
            }   
        }
        
        protected override void CbcEncryptBlocks(byte[] input, int inputOffset, int count, byte[] output,
                                  int outputOffset) {
            // ddd starts as the IV. After ProcessBlock it holds the ciphertext, which is exactly
            // what the next block is XORed with, so no copy is needed between blocks.
            Array.Copy(dde, 0, ddd, 0, ddb);
            while (count > 0) {
                for (int i = 0; i < ddb; i++) {
                    ddd[i] ^= input[inputOffset++];
                }
                ProcessBlock();
                
                Array.Copy(ddd, 0, output, outputOffset, ddb);
                outputOffset += ddb; 
                count -= ddb;
            }
            // Keeping the last ciphertext in dde continues the chain on the next call.
            Array.Copy(ddd, 0, dde, 0, ddb);
        }
        
        protected override void OfbTransformBlocks(byte[] input, int inputOffset, int count, byte[]
                                  output, int outputOffset) {
            // OFB w/ F size == I size
            Array.Copy(dde, 0, ddd, 0, ddb);
            // The register only runs forward and the input is XORed with it, so this loop matches
            // the decryption one byte for byte.
            while (count > 0) {
                ProcessBlock();
                int chunk = Math.Min(count, ddb);
                for (int i = 0; i < chunk; i++) {
                    output[outputOffset++] = (byte) (ddd[i] ^ input[inputOffset++]);
                    count--;
                }
            }
            Array.Copy(ddd, 0, dde, 0, ddb);
        }
        
        protected override void CfbTransformBlocks(byte[] input, int inputOffset, int count, byte[] output,
                                  int outputOffset) {
            // CFB w/ F size == I size
            Array.Copy(dde, 0, ddd, 0, ddb);
            // Each ciphertext byte replaces its keystream byte in ddd, so the next ProcessBlock
            // encrypts the previous ciphertext block.
            while (count > 0) {
                ProcessBlock();
                int chunk = Math.Min(count, ddb);
                for (int i = 0; i < chunk; i++) {
                    byte cipherByte = (byte) (ddd[i] ^ input[inputOffset++]);
                    ddd[i] = cipherByte;
                    output[outputOffset++] = cipherByte;
                    count--;
                }
            }
            Array.Copy(ddd, 0, dde, 0, ddb);
        }
        
        protected override void TransformSingleBlock(byte[] input, int inputOffset, int count, byte[] output,
                                  int outputOffset) {
            // ddd is resized to count, so a single ProcessBlock covers the input.
            if  ((ddd == null) || (ddd.Length != count)) ddd = new byte[count];
            Array.Copy(input, inputOffset, ddd, 0, count);
            ProcessBlock();
            Array.Copy(ddd, 0, output, outputOffset, count); 
        }
        
        public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount) {
            
            if ((inputOffset + inputCount) > inputBuffer.Length) {
                throw new Exception("Offset and length combination goes beyond bounds of array.");
            }
            // When ddh is set the input goes through TransformSingleBlock alone, with no padding
            // and no IV reset.
            if (ddh) {
                byte[] tail = new byte[inputCount];
                TransformSingleBlock(inputBuffer, inputOffset, inputCount, tail, 0);
                return tail;
            }
            // This is how many bytes fill the last partial block; 21 bytes with ddb = 16 leave 5.
            int remainder = inputCount % ddb;
            // Not used for CFB or OFB
            if ((ddf != CipherMode.CFB) && (ddf != CipherMode.OFB)) {
                // A block mode cannot encrypt a partial block without padding.
                if ((remainder > 0) && (ddg == PaddingMode.None)) {
                    throw new Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");
                }
                
                if (ddg != PaddingMode.None) {
                    // When remainder is 0, padLength equals ddb, so a full extra block of padding
                    // is added even to aligned input (Zeros padding adds none). The decryptor
                    // depends on this, because it always strips at least one pad byte. For example,
                    // with ddb = 16 and 16 input bytes, the result is 32 bytes.
                    int padLength = ((remainder == 0) && (ddg == PaddingMode.Zeros)) ? 0 : ddb - remainder;
                    if (padLength > 0) {
                        byte[] padded = new byte[inputCount + padLength];
                        System.Array.Copy(inputBuffer, inputOffset, padded, 0, inputCount);
                        // Continuing the example, padLength is 11. PKCS7 writes eleven 0x0B bytes,
                        // and ANSIX923 ten zeros then 0x0B. ISO10126 writes ten randomPad bytes
                        // then 0x0B, and Zeros writes eleven zeros.
                        byte padValue = 0;
                        switch (ddg) {
                            case PaddingMode.PKCS7:
                            case PaddingMode.ANSIX923:
                            case PaddingMode.ISO10126:
                                padValue = (byte) padLength;
                                break;
                            case PaddingMode.Zeros:
                                padValue = 0;
                                break;
                        }
                        byte[] randomPad = RandomBytes.jA(ddb);
                        for (int i = inputCount; i < inputCount + padLength; i++) {
                            byte value = padValue;
                            // Only the final pad byte carries the length for ANSIX923 and
                            // ISO10126.
                            if (i < (inputCount + padLength - 1)) {
                                if (ddg == PaddingMode.ANSIX923) value = 0;        
                                if (ddg == PaddingMode.ISO10126) value = randomPad[i % ddb];
                            }
                            padded[i] = value;     
                        }
                        // The padded copy stands in for the caller's buffer from here on, so the
                        // caller's array is left as it was.
                        inputBuffer = padded;
                        inputOffset = 0;
                        inputCount = inputCount + padLength;
                    }
                }    
            }
            byte[] result = new byte[inputCount];
            A(inputBuffer, inputOffset, inputCount, result, 0);
            // Restoring the starting IV lets this encryptor start the next message with the same
            // IV.
            if (startIv != null) Array.Copy(startIv, 0, dde, 0, startIv.Length);
            return result;
        }
    }
}
