/*
 * Encrypting half of the block-cipher transforms: a subclass supplies EncryptBlock, which
 * enciphers the shared buffer in place, and the four mode methods feed the input through that
 * buffer. TransformFinalBlock pads the input when the mode calls for it and hands it to
 * TransformByMode, which runs one of the mode methods; afterwards it copies startIv back into iv.
 * The CBC, OFB and CFB methods leave their last chaining block in iv, so iv is the state carried
 * from one call to the next until that reset.
 */
namespace FormulaEngine {
    internal abstract class BlockCipherBase : CipherTransformBase {
        /// <summary>
        /// Subclasses encipher buffer in place; every mode method below reads the result back out
        /// of buffer.
        /// </summary>
        protected abstract void EncryptBlock ();
        protected BlockCipherBase (byte[] iv, int blockSize, int feedbackSize, System.Security.Cryptography.CipherMode cipherMode, System.Security.Cryptography.PaddingMode paddingMode) : base (iv, blockSize, feedbackSize, cipherMode, paddingMode) {
        }
        /// <summary>
        /// Each pass consumes one whole block, so inputCount is expected to be a multiple of
        /// inputBlockSize; TransformFinalBlock pads to that or throws before calling here.
        /// </summary>
        protected override void TransformEcb (byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset) {
            while (inputCount > 0) {
                System.Array.Copy (input, inputOffset, buffer, 0, inputBlockSize);
                inputOffset += inputBlockSize;
                EncryptBlock ();
                System.Array.Copy (buffer, 0, output, outputOffset, inputBlockSize);
                outputOffset += inputBlockSize;
                inputCount  -= inputBlockSize;
            }
        }
        protected override void TransformCbc (byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset) {
            // Seeding buffer with iv makes the first XOR combine plaintext with the IV; after each
            // EncryptBlock the buffer holds that ciphertext block, into which the next plaintext
            // block is XORed.
            System.Array.Copy (iv, 0, buffer, 0, inputBlockSize);
            while (inputCount > 0) {
                for (int i = 0; i < inputBlockSize; i++) {
                    buffer[i] ^= input[inputOffset++];
                }
                EncryptBlock ();
                System.Array.Copy (buffer, 0, output, outputOffset, inputBlockSize);
                outputOffset += inputBlockSize;
                inputCount  -= inputBlockSize;
            }
            // Saving the last ciphertext block as iv lets a following call continue the same
            // chain.
            System.Array.Copy (buffer, 0, iv, 0, inputBlockSize);
        }
        protected override void TransformOfb (byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset) {
            // The keystream comes from re-enciphering buffer alone, never from the data, so a
            // short last block just uses the first count keystream bytes. Example: 20 bytes with
            // 16-byte blocks take two EncryptBlock calls and use 4 bytes of the second.
            System.Array.Copy (iv, 0, buffer, 0, inputBlockSize);
            while (inputCount > 0) {
                EncryptBlock ();
                int count = System.Math.Min (inputCount, inputBlockSize);
                for (int j = 0; j < count; j++) {
                    output[outputOffset++] = (byte) (buffer[j] ^ input[inputOffset++]);
                    inputCount--;
                }
            }
            System.Array.Copy (buffer, 0, iv, 0, inputBlockSize);
        }
        protected override void TransformCfb (byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset) {
            // Unlike OFB, each ciphertext byte is written back into buffer, so the next
            // EncryptBlock enciphers the previous ciphertext. After a short last block, the bytes
            // past count still hold keystream, and that mixed block is what is saved to iv.
            System.Array.Copy (iv, 0, buffer, 0, inputBlockSize);
            while (inputCount > 0) {
                EncryptBlock ();
                int count = System.Math.Min (inputCount, inputBlockSize);
                for (int j = 0; j < count; j++) {
                    byte value = (byte) (buffer[j] ^ input[inputOffset++]);
                    buffer[j] = value;
                    output[outputOffset++] = value;
                    inputCount--;
                }
            }
            System.Array.Copy (buffer, 0, iv, 0, inputBlockSize);
        }
        protected override void TransformLast (byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset) {
            // Buffer is reallocated to exactly inputCount bytes, so EncryptBlock here works on a
            // buffer of the message's own length rather than one block.
            if (buffer == null || buffer.Length != inputCount) {
                buffer = new byte[inputCount];
            }
            System.Array.Copy (input, inputOffset, buffer, 0, inputCount);
            EncryptBlock ();
            System.Array.Copy (buffer, 0, output, outputOffset, inputCount);
        }
        public override byte[] TransformFinalBlock (byte[] inputBuffer, int inputOffset, int inputCount) {
            if (inputOffset + inputCount > inputBuffer.Length) {
                throw new System.Exception ("Offset and length combination goes beyond bounds of array.");
            }
            // With finalized set, the data goes straight through TransformLast with no padding or
            // mode handling.
            if (finalized) {
                byte[] result = new byte[inputCount];
                TransformLast (inputBuffer, inputOffset, inputCount, result, 0);
                return result;
            } else {
                // Example with 16-byte blocks: 20 input bytes give remainder 4 and padLength 12,
                // so 32 bytes are encrypted. A remainder of 0 gives padLength 16, a whole extra
                // block, except with Zeros padding, which then adds nothing. CFB and OFB skip
                // padding and keep the input length.
                int remainder = inputCount % inputBlockSize;
                if (((mode != System.Security.Cryptography.CipherMode.CFB) && (mode != System.Security.Cryptography.CipherMode.OFB))) {
                    if (((remainder > 0) && (padding == System.Security.Cryptography.PaddingMode.None))) {
                        throw new System.Exception ("Length is not a multiple of InputBlockSize and Padding is set to None.");
                    }
                    if ((padding != System.Security.Cryptography.PaddingMode.None)) {
                        int padLength = ((remainder == 0) && (padding == System.Security.Cryptography.PaddingMode.Zeros)) ? 0 : (inputBlockSize - remainder);
                        if (padLength > 0) {
                            byte[] result = new byte[inputCount + padLength];
                            System.Array.Copy (inputBuffer, inputOffset, result, 0, inputCount);
                            byte padValue = (byte) 0;
                            switch (padding) {
                              case System.Security.Cryptography.PaddingMode.PKCS7:
                              case System.Security.Cryptography.PaddingMode.ANSIX923:
                              case System.Security.Cryptography.PaddingMode.ISO10126:
                                padValue = (byte) padLength;
                                break;
                              case System.Security.Cryptography.PaddingMode.Zeros:
                                padValue = (byte) 0;
                                break;
                            }
                            // Random bytes are drawn on every padded call, but only ISO10126 reads
                            // them.
                            byte[] randomBytes = CryptoHelper.GenerateRandomBytes (inputBlockSize);
                            // Only the last pad byte always gets padValue; ANSIX923 zeroes the
                            // others and ISO10126 fills them at random. Example, padLength 12
                            // after 20 bytes: PKCS7 writes twelve 0x0C bytes at 20..31, ANSIX923
                            // writes eleven zeros, then 0x0C at 31.
                            for (int i = inputCount; i < inputCount + padLength; i++) {
                                byte value = padValue;
                                if (((i < inputCount + padLength - 1) && (padding == System.Security.Cryptography.PaddingMode.ANSIX923))) {
                                    value = (byte) 0;
                                }
                                if (((i < inputCount + padLength - 1) && (padding == System.Security.Cryptography.PaddingMode.ISO10126))) {
                                    value = randomBytes[(i % inputBlockSize)];
                                }
                                result[i] = value;
                            }
                            inputBuffer = result;
                            inputOffset = 0;
                            inputCount += padLength;
                        }
                    }
                }
                byte[] output = new byte[inputCount];
                TransformByMode (inputBuffer, inputOffset, inputCount, output, 0);
                // Copying startIv back undoes the chaining value the mode methods left in iv, so
                // the next message starts from the starting IV; when startIv is null, iv keeps
                // that value.
                if (startIv != null) System.Array.Copy (startIv, 0, iv, 0, startIv.Length);
                return output;
            }
        }
    }
}
