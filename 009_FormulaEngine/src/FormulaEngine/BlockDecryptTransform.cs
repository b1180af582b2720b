/*
 * Decrypting counterpart of BlockCipherBase: a subclass supplies DecryptBlock, which transforms
 * the shared buffer in place, and the mode methods chain blocks through it and through iv.
 * TransformFinalBlock checks the length, decrypts everything in one TransformByMode pass, resets
 * iv from startIv, then verifies and strips padding. In CFB and OFB the keystream has to match the
 * encrypting side, so the decryptors in this document run the forward cipher in DecryptBlock for
 * those modes.
 */
namespace FormulaEngine {
    internal abstract class BlockDecryptTransform : CipherTransformBase {
        protected abstract void DecryptBlock ();
        protected BlockDecryptTransform (byte[] iv, int blockSize, int feedbackSize, System.Security.Cryptography.CipherMode cipherMode, System.Security.Cryptography.PaddingMode paddingMode) : base (iv, blockSize, feedbackSize, cipherMode, paddingMode) {
        }
        protected override void TransformEcb (byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset) {
            while (inputCount > 0) {
                System.Array.Copy (input, inputOffset, buffer, 0, inputBlockSize);
                inputOffset += inputBlockSize;
                DecryptBlock ();
                System.Array.Copy (buffer, 0, output, outputOffset, inputBlockSize);
                outputOffset += inputBlockSize;
                inputCount -= inputBlockSize;
            }
        }
        /// <summary>
        /// There is no IV preload as in encryption: each ciphertext block is copied in and
        /// decrypted, then XORed with iv, which holds the previous ciphertext block, or the IV for
        /// the first one.
        /// </summary>
        protected override void TransformCbc (byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset) {
            while (inputCount > 0) {
                System.Array.Copy (input, inputOffset, buffer, 0, inputBlockSize);
                DecryptBlock ();
                for (int i = 0; i < inputBlockSize; i++) {
                    // The XOR must come before iv[i] is overwritten with this block's ciphertext
                    // byte, which becomes the chaining value for the next block and, after the
                    // loop, for the next call.
                    buffer[i] ^= iv[i];
                    iv[i] = input[inputOffset++];
                }
                System.Array.Copy (buffer, 0, output, outputOffset, inputBlockSize);
                outputOffset += inputBlockSize;
                inputCount -= inputBlockSize;
            }
        }
        protected override void TransformOfb (byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset) {
            // Same keystream generation as the encrypting OFB path: buffer is re-enciphered on its
            // own and XORed with the input.
            System.Array.Copy (iv, 0, buffer, 0, inputBlockSize);
            while (inputCount > 0) {
                DecryptBlock ();
                int count = System.Math.Min (inputCount, inputBlockSize);
                for (int j = 0; j < count; j++) {
                    output[outputOffset++] = (byte) (buffer[j] ^ input[inputOffset++]);
                    inputCount--;
                }
            }
            System.Array.Copy (buffer, 0, iv, 0, inputBlockSize);
        }
        protected override void TransformCfb (byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset) {
            System.Array.Copy (iv, 0, buffer, 0, inputBlockSize);
            while (inputCount > 0) {
                DecryptBlock ();
                int count = System.Math.Min (inputCount, inputBlockSize);
                for (int j = 0; j < count; j++) {
                    // The plain byte is taken before buffer[j] is replaced with the ciphertext
                    // byte, so the next keystream block comes from ciphertext, just as on the
                    // encrypting side.
                    byte value = (byte) (buffer[j] ^ input[inputOffset]);
                    buffer[j] = input[inputOffset++];
                    output[outputOffset++] = value;
                    inputCount--;
                }
            }
            System.Array.Copy (buffer, 0, iv, 0, inputBlockSize);
        }
        protected override void TransformLast (byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset) {
            // As on the encrypting side, buffer is resized to the message length and processed in
            // one DecryptBlock call with no mode or padding handling.
            if (buffer == null || buffer.Length != inputCount) {
                buffer = new byte[inputCount];
            }
            System.Array.Copy (input, inputOffset, buffer, 0, inputCount);
            DecryptBlock ();
            System.Array.Copy (buffer, 0, output, outputOffset, inputCount);
        }
        public override byte[] TransformFinalBlock (byte[] inputBuffer, int inputOffset, int inputCount) {
            if (inputOffset + inputCount > inputBuffer.Length) {
                throw new System.Exception ("Offset and length combination goes beyond bounds of array.");
            }
            if (finalized) {
                byte[] result = new byte[inputCount];
                TransformLast (inputBuffer, inputOffset, inputCount, result, 0);
                return result;
            }
            // Only block modes require whole blocks; CFB and OFB accept any length and carry no
            // padding.
            bool streamMode = (mode == System.Security.Cryptography.CipherMode.CFB) || (mode == System.Security.Cryptography.CipherMode.OFB);
            if (!streamMode && (inputCount % inputBlockSize != 0)) {
                throw new System.Exception ("Length must be a multiple of InputBlockSize.");
            }
            byte[] output = new byte[inputCount];
            TransformByMode (inputBuffer, inputOffset, inputCount, output, 0);
            if (startIv != null) System.Array.Copy (startIv, 0, iv, 0, startIv.Length);
            if (!streamMode) {
                int padLength = 0;
                switch (padding) {
                  case System.Security.Cryptography.PaddingMode.PKCS7:
                  case System.Security.Cryptography.PaddingMode.ANSIX923:
                  case System.Security.Cryptography.PaddingMode.ISO10126:
                    // The last decrypted byte gives the pad length, which must be 1 to
                    // inputBlockSize and fit in the output; anything else is reported as a wrong
                    // key or corrupt data.
                    padLength = output.Length > 0 ? output[output.Length - 1] : 0;
                    if (padLength == 0 || padLength > inputBlockSize || padLength > output.Length) {
                        throw new System.Security.Cryptography.CryptographicException ("Invalid padding. This may be an indication that the key is incorrect.");
                    }
                    // The loop checks every pad byte except the last: PKCS7 needs each to equal
                    // padLength, ANSIX923 needs zeros, ISO10126 accepts anything. Differences are
                    // ORed into mismatch instead of returning early. Example: 32 bytes ending 04
                    // 04 04 04 give padLength 4, check bytes 28 to 30 and trim to 28.
                    int mismatch = 0;
                    for (int i = output.Length - padLength; i < output.Length - 1; i++) {
                        if (padding == System.Security.Cryptography.PaddingMode.PKCS7) {
                            mismatch |= output[i] ^ padLength;
                        } else if (padding == System.Security.Cryptography.PaddingMode.ANSIX923) {
                            mismatch |= output[i];
                        }
                    }
                    if (mismatch != 0) {
                        throw new System.Security.Cryptography.CryptographicException ("Invalid padding. This may be an indication that the key is incorrect.");
                    }
                    break;
                  case System.Security.Cryptography.PaddingMode.Zeros:
                    // Every trailing zero byte is stripped, so plaintext that itself ends in zeros
                    // loses them, and an all-zero output shrinks to empty.
                    while (output.Length > padLength && output[output.Length - (1 + padLength)] == 0) {
                        padLength++;
                    }
                    break;
                }
                if (padLength > output.Length) {
                    throw new System.Security.Cryptography.CryptographicException ("Invalid padding. This may be an indication that the key is incorrect.");
                }
                // With PaddingMode.None padLength stays 0 and the output is returned untrimmed.
                if (padLength > 0) {
                    byte[] trimmed = new byte[output.Length - padLength];
                    System.Array.Copy (output, 0, trimmed, 0, trimmed.Length);
                    output = trimmed;
                }
            }
            return output;
        }
    }
}
