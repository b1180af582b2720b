/*
 * Supplies the encryption and decryption sides of the modes BlockCipherTransform dispatches to:
 * ECB, CBC, full-block OFB and CFB, OFB8, and CBC ciphertext stealing. TransformFinalBlock adds
 * padding when encrypting and strips it when decrypting. Each mode keeps its chaining value in iv
 * between calls. TransformFinalBlock copies initialIv back into iv so the transform can start a
 * new message. AesDecryptor supplies the AES block function and picks a key schedule by mode,
 * since CFB and OFB run the forward cipher in both directions.
 */
using System;
using System.Security.Cryptography;

namespace QuadeRix {
    internal abstract partial class EncryptionModeTransform : BlockCipherTransform
    {
        /// <summary>
        /// initialIv is a second copy of the starting IV, taken from the base's clone.
        /// TransformFinalBlock uses it to reset iv after chaining has changed it.
        /// </summary>
        protected EncryptionModeTransform(byte[] rgbIV, int iBlockSize, int iFeedbackSize, System.Security.Cryptography.CipherMode m, System.Security.Cryptography.PaddingMode p) : base(rgbIV, iBlockSize, iFeedbackSize, m, p) { initialIv = iv != null ? (byte[]) iv.Clone() : null; }
        protected byte[] initialIv;
        /// <summary>
        /// len must be a multiple of blockLength; TransformBlock trims the input and
        /// TransformFinalBlock pads or rejects it to make that hold. Each block is encrypted on its
        /// own.
        /// </summary>
        protected override void TransformEcbBlocks(byte[] i, int inofs, int len, byte[] o, int outofs) {
            while (len > 0) {
                Array.Copy(i, inofs, workBlock, 0, blockLength);
                inofs += blockLength;
                EncryptBlock();
                Array.Copy(workBlock, 0, o, outofs, blockLength);
                outofs += blockLength;
                len -= blockLength;
            }
        }
        protected override void TransformCbcBlocks(byte[] i, int inofs, int len, byte[] o, int outofs) {
            // workBlock starts as the chaining value. Each plaintext block is XORed into it and
            // encrypted, so the ciphertext left in workBlock chains into the next block.
            Array.Copy(iv, 0, workBlock, 0, blockLength);
            while (len > 0) {
                for (int j = 0; j<blockLength; j++) {
                    workBlock[j] = (byte) (workBlock[j]^i[inofs++]);
                }
                EncryptBlock();
                Array.Copy(workBlock, 0, o, outofs, blockLength);
                outofs += blockLength;
                len -= blockLength;
            }
            // Saving the last ciphertext block into iv lets the next call continue the same chain.
            Array.Copy(workBlock, 0, iv, 0, blockLength);
        }
        protected override void TransformOfbBlocks(byte[] i, int inofs, int l, byte[] o, int ofs) {
            Array.Copy(iv, 0, workBlock, 0, blockLength);
            while(l > 0) {
                EncryptBlock();
                // The keystream is the IV encrypted repeatedly and does not depend on the data, so
                // a final partial block uses only the first minLen keystream bytes.
                int minLen = Math.Min(l, blockLength);
                for(int j = 0; j<minLen; j++) {
                    o[ofs++] = (byte) (workBlock[j]^i[inofs++]);
                }
                l -= minLen;
                }        
            Array.Copy(workBlock, 0, iv, 0, blockLength);
        }
        protected override void TransformOfb8Blocks(byte[] i, int inofs, int l, byte[] o, int ofs) {
            Array.Copy(iv, 0, workBlock, 0, blockLength);
            byte[] temp = new byte[blockLength];
            while (l > 0) {
                // Each output byte costs one block encryption. The register is saved in temp and
                // encrypted, and its first byte is XORed with one input byte. The register then
                // shifts left one byte with that keystream byte appended.
                Array.Copy(workBlock, 0, temp, 0, blockLength);
                EncryptBlock();
                o[ofs++] = (byte) (workBlock[0]^i[inofs++]);
                l--;
                // This must precede the next copy, which overwrites workBlock[0]: a register
                // r0..r15 with keystream byte k becomes r1..r15,k.
                workBlock[blockLength -1] = workBlock[0];
                Array.Copy(temp, 1, workBlock, 0, blockLength-1); 
            }
            Array.Copy(workBlock, 0, iv, 0, blockLength);
        }
        protected override void TransformCfbBlocks(byte[] i, int inofs, int l, byte[] o, int ofs) {
            Array.Copy(iv, 0, workBlock, 0, blockLength);
            while(l > 0) {
                EncryptBlock();
                int minLen = Math.Min(l, blockLength);
                for (int j = 0; j<minLen; j++) {
                    // The ciphertext byte is written back into workBlock, so after a full block
                    // the register holds that ciphertext. The next EncryptBlock turns it into the
                    // next keystream block.
                    byte current = (byte) (workBlock[j]^i[inofs++]);
                    workBlock[j]=current;
                    o[ofs++]=current;
                }
                l -= minLen;
                }        
            Array.Copy(workBlock, 0, iv, 0, blockLength);
        }
        protected override void TransformPassThrough(byte[] inputBuffer, int inputOffset, int count, byte[] outputBuffer, int outputOffset) {
            // workBlock is resized to the whole input so the subclass's EncryptBlock sees all of
            // it at once, and it keeps that size afterwards.
            if (workBlock == null || workBlock.Length != count)
                workBlock = new byte[count];
            Array.Copy(inputBuffer, inputOffset, workBlock, 0, count);
            EncryptBlock();
            Array.Copy(workBlock, 0, outputBuffer, outputOffset, count);
        }
        protected override byte[] TransformCiphertextStealing(byte[] j, int pos, int count) {
            // The output has room for the bytes held from earlier calls as well as the new input.
            byte[] dataOut = new byte[this.pendingCount + count];
            int decLen = ProcessWithPending(j, pos, count, dataOut , 0);
            // At least one full block plus one byte must be held, so 16 or fewer bytes in total
            // cannot be stolen from.
            if (this.pendingCount <= blockLength) {
                throw new Exception("CTS require the plaintext to be longer than one block.");
            }
            byte[] ivn = new byte[blockLength];
            // Encrypting the first held block also moves iv to its ciphertext, so the zero-padded
            // last block is chained from ivn.
            TransformCbcBlocks(pendingBuffer, 0, blockLength, ivn, 0);
            // The partial last plaintext block is zero-filled to a full block before it is
            // encrypted.
            for (int k=pendingCount; k<pendingBuffer.Length; k++) {
                pendingBuffer[k]=0;
            }                
            byte[] lastBlock = new byte[blockLength];
            TransformCbcBlocks(pendingBuffer, blockLength, blockLength, lastBlock, 0);
            // The output is the earlier ciphertext, then the full final block, then the head of
            // ivn cut to the partial block's length. With 40 bytes in total, this gives 16 + 16 +
            // 8 bytes.
            byte[] tmp = new byte[decLen + this.pendingCount];
            Array.Copy(dataOut, 0, tmp, 0, decLen);
            Array.Copy(lastBlock, 0, tmp, decLen, lastBlock.Length);
            Array.Copy(ivn, 0, tmp, decLen + lastBlock.Length, this.pendingCount - blockLength);
            byte[] resultBuffer = tmp;
            return resultBuffer;
        }
        public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount) {
            if ((inputOffset+inputCount)>inputBuffer.Length)
                throw new Exception("Offset and length combination goes beyond bounds of array.");
            byte[] result;
            if (this.bypassEngine) {
                byte[] resultBuffer = new byte[inputCount];
                TransformPassThrough(inputBuffer, inputOffset, inputCount, resultBuffer, 0);
                result = resultBuffer;
            }
            else if (this.mode == CipherMode.CTS) {
                result = TransformCiphertextStealing(inputBuffer, inputOffset, inputCount);
            }
            else {
                // fb is the length of the trailing partial block; 20 bytes with 16-byte blocks
                // give fb 4.
                int fb = inputCount % blockLength;
                if (mode != CipherMode.CFB && mode != CipherMode.OFB) {
                    if (fb > 0 && padding == PaddingMode.None) {
                        throw new Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");
                    }
                    if (padding != PaddingMode.None) {
                        // When fb is 0 the pad is a whole extra block, so padded input always
                        // grows, except with Zeros padding, which then adds nothing.
                        int padLength = (fb == 0 && padding == PaddingMode.Zeros) ? 0 : blockLength - fb;
                        if (padLength > 0) {
                            byte[] dat = new byte[inputCount + padLength];
                            Array.Copy(inputBuffer, inputOffset, dat, 0, inputCount);
                            byte pad = 0;
                            switch (padding) {
                                case PaddingMode.PKCS7:
                                case PaddingMode.ANSIX923:
                                // PKCS7, ANSIX923 and ISO10126 all end with a byte equal to the
                                // pad length. For 20 input bytes, padLength is 12, the last byte
                                // is 12 and the result is 32 bytes.
                                case PaddingMode.ISO10126: pad = (byte) padLength; break;
                                case PaddingMode.Zeros: pad = 0; break;
                                }
                            byte[] b = CryptoHelper.GenerateRandomBytes(blockLength);
                            for(int i = inputCount; i<inputCount+padLength; i++) {
                                byte toStore = pad;
                                // Only the final pad byte holds the length. Before it, ANSIX923
                                // writes zeros, ISO10126 writes the random bytes from b, and PKCS7
                                // repeats the length.
                                if (i < (inputCount + padLength - 1)) {
                                    if (padding == PaddingMode.ANSIX923)
                                        toStore = 0;
                                    if (padding == PaddingMode.ISO10126)
                                        toStore = b[i % blockLength];
                                }
                                dat[i] = toStore;
                            }
                            // The padded copy replaces the caller's buffer, so the offset resets
                            // to 0 and the count includes the pad.
                            inputBuffer = dat;
                            inputOffset = 0; 
                            inputCount += padLength;
                        }
                    }
                }
                byte[] resultBuffer = new byte[inputCount];
                ProcessByMode(inputBuffer, inputOffset, inputCount, resultBuffer, 0);
                result = resultBuffer;
            }
            // Clearing pendingCount and restoring iv makes the next message start from the
            // original IV.
            pendingCount = 0;
            if (initialIv != null)
                Array.Copy(initialIv, 0, iv, 0, initialIv.Length);
            return result;
        }
    }
    internal sealed partial class AesDecryptor : DecryptionModeTransform
    {
        internal AesDecryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode m, System.Security.Cryptography.PaddingMode p) : base(iv, 16, 16, m, p)
        {
            this.keyState = new DirectoryEntry.KeyState();
            this.keyState.Words = new uint[64];
            rounds = 10;
            // CFB and OFB decrypt by running the cipher forward. For them, Words takes the
            // schedule ExpandKey writes through its second argument, the one AesEncryptor uses
            // with EncryptBlock. Other modes take the schedule written through the third argument,
            // for DecryptBlock.
            bool co = this.mode == CipherMode.CFB || this.mode == CipherMode.OFB;
            if (co)
            {
                rounds = QuadeRix.RijndaelCore.ExpandKey(key, this.keyState.Words, new uint[64]);
            }
            else
            {
                rounds = QuadeRix.RijndaelCore.ExpandKey(key, new uint[64], this.keyState.Words);
            }
            reusable = true;
            multiBlock = true;
        }
        protected override void DecryptBlock()
        {
            // This is the same mode test as in the constructor, so the block function always
            // matches the schedule held in Words.
            bool co = this.mode == CipherMode.CFB || this.mode == CipherMode.OFB;
            if (co)
            {
                QuadeRix.RijndaelCore.EncryptBlock(workBlock, this.keyState.Words, rounds);
            }
            else
            {
                QuadeRix.RijndaelCore.DecryptBlock(workBlock, this.keyState.Words, rounds);
            }
        }
    }
    internal abstract partial class DecryptionModeTransform : BlockCipherTransform
    {
        protected DecryptionModeTransform(byte[] rgbIV, int iBlockSize, int iFeedbackSize, System.Security.Cryptography.CipherMode m, System.Security.Cryptography.PaddingMode p) : base(rgbIV, iBlockSize, iFeedbackSize, m, p) { initialIv = iv != null ? (byte[]) iv.Clone() : null; }
        protected byte[] initialIv;
        protected override void TransformEcbBlocks(byte[] input, int inofs, int len, byte[] output, int outofs) {
            while(len > 0) {
                Array.Copy(input, inofs, workBlock, 0, blockLength);
                inofs += blockLength;
                DecryptBlock();
                Array.Copy(workBlock, 0, output, outofs, blockLength);
                outofs += blockLength;
                len -= blockLength;
                }
        }
        protected override void TransformCbcBlocks(byte[] input, int inofs, int len, byte[] output, int outofs) {
            while(len > 0) {
                // Each block is decrypted and then XORed with the previous ciphertext block, which
                // is held in iv.
                Array.Copy(input, inofs, workBlock, 0, blockLength);
                DecryptBlock();
                for (int j = 0; j < blockLength; j++) {
                    workBlock[j] = (byte) (workBlock[j] ^ iv[j]);
                    }
                // iv is updated from the input before the output is written. Decrypting in place,
                // with one array as both input and output, therefore still keeps the ciphertext,
                // not the plaintext, as the next chaining value.
                Array.Copy(input, inofs, iv, 0, blockLength);
                Array.Copy(workBlock, 0, output, outofs, blockLength);
                inofs += blockLength;
                outofs += blockLength;
                len -= blockLength;
                }
        }
        protected override void TransformOfbBlocks(byte[] i, int inofs, int len, byte[] o, int ofs) {
            Array.Copy(iv, 0, workBlock, 0, blockLength);
            while(len > 0) {
                // In OFB, DecryptBlock runs the forward cipher, so this produces the same
                // keystream as the encryption side.
                DecryptBlock();
                int minLen = Math.Min(len, blockLength);
                for (int j = 0; j < minLen; j++) {
                    o[ofs++] = (byte) (workBlock[j]^i[inofs++]);
                    }
                len -= minLen;
                }
            Array.Copy(workBlock, 0, iv, 0, blockLength);
        }
        protected override void TransformOfb8Blocks(byte[] i, int inofs, int len, byte[] o, int ofs) {
            Array.Copy(iv, 0, workBlock, 0, blockLength);
            byte[] temp = new byte[blockLength];
            while(len > 0) {
                Array.Copy(workBlock, 0, temp, 0, blockLength);
                DecryptBlock();
                o[ofs++] = (byte) (workBlock[0]^i[inofs++]);
                len--;
                workBlock[blockLength - 1] = workBlock[0];
                Array.Copy(temp, 1, workBlock, 0, blockLength - 1);
                }
            Array.Copy(workBlock, 0, iv, 0, blockLength);
        }
        protected override void TransformCfbBlocks(byte[] i, int inofs, int len, byte[] o, int ofs) {
            Array.Copy(iv, 0, workBlock, 0, blockLength);
            while(len > 0) {
                DecryptBlock();
                int minLen = Math.Min(len, blockLength);
                for (int j = 0; j < minLen; j++) {
                    // The output byte is computed before the register slot is overwritten with the
                    // ciphertext byte, because the XOR needs the keystream byte. The register thus
                    // fills with ciphertext, as on the encryption side.
                    byte current = (byte) (workBlock[j]^i[inofs]);
                    workBlock[j]=i[inofs++];
                    o[ofs++]=current;
                    }
                len -= minLen;
                }
            Array.Copy(workBlock, 0, iv, 0, blockLength);
        }
        protected override void TransformPassThrough(byte[] inputBuffer, int inputOffset, int count, byte[] outputBuffer, int outputOffset) {
            if (workBlock == null || workBlock.Length != count)
                workBlock=new byte[count];
            Array.Copy(inputBuffer, inputOffset, workBlock, 0, count);
            DecryptBlock();
            Array.Copy(workBlock, 0, outputBuffer, outputOffset, count);
        }
        protected override byte[] TransformCiphertextStealing(byte[] j, int pos, int count) {
            byte[] dataOut = new byte[count];
            int decLen = ProcessWithPending(j,pos,count, dataOut , 0);
            if (this.pendingCount <= blockLength) {
                throw new Exception("CTS require the cipher text to be longer than one block.");
            }
            byte[] ivn = new byte[blockLength];
            // The chaining value from before the last two blocks is saved here and restored for
            // the second-to-last block.
            Array.Copy(iv, 0, ivn, 0, blockLength);
            // With pendingCount 24 and 16-byte blocks, the 8-byte partial ciphertext, zero-padded,
            // becomes iv. Decrypting the full held block then puts the last 8 plaintext bytes
            // first. The remaining positions, XORed with zero, keep the 8 stolen ciphertext bytes.
            Array.Copy(pendingBuffer, blockLength, iv, 0, this.pendingCount - blockLength);
            for (int k=this.pendingCount - blockLength; k<blockLength; k++) {
                iv[k]=0;
            }                
            byte[] lastBlock = new byte[blockLength];
            TransformCbcBlocks(pendingBuffer, 0, blockLength, lastBlock, 0);
            Array.Copy(ivn, 0, iv, 0, blockLength);
            byte[] temp = new byte[blockLength];
            // The partial ciphertext plus the stolen bytes rebuilds the second-to-last ciphertext
            // block, which is then decrypted under the restored iv.
            Array.Copy(pendingBuffer, blockLength, temp, 0, this.pendingCount-blockLength);
            Array.Copy(lastBlock, this.pendingCount - blockLength, temp, this.pendingCount - blockLength, 2 * blockLength - this.pendingCount); 
            byte[] lastEnc = new byte[blockLength];
            TransformCbcBlocks(temp, 0, blockLength, lastEnc , 0);
            // The output is the earlier plaintext, then the second-to-last plaintext block, then
            // the partial last block: decLen + pendingCount bytes in all.
            byte[] result = new byte[decLen + this.pendingCount];
            Array.Copy(dataOut, result, decLen);
            Array.Copy(lastEnc, 0, result, decLen, lastEnc.Length);
            Array.Copy(lastBlock, 0, result, decLen + lastEnc.Length, this.pendingCount-blockLength);
            byte[] resultBuffer = result; 
            return resultBuffer;
        }
        public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount) {
            if ((inputOffset+inputCount)>inputBuffer.Length)
                throw new Exception("Offset and length combination goes beyond bounds of array.");
            byte[] result;
            if (this.bypassEngine) {
                byte[] resultBuffer = new byte[inputCount];
                TransformPassThrough(inputBuffer, inputOffset, inputCount, resultBuffer, 0);
                result = resultBuffer;
            }
            else if (this.mode == CipherMode.CTS) {
                result = TransformCiphertextStealing(inputBuffer, inputOffset, inputCount);
            }
            else {
                // CFB and OFB may end mid-block; every other mode must receive whole blocks here.
                if (mode != CipherMode.CFB && mode != CipherMode.OFB && (inputCount % blockLength) != 0) {
                    throw new Exception("Length must be a multiple of InputBlockSize.");
                }
                byte[] resultBuffer = new byte[inputCount];
                ProcessByMode(inputBuffer, inputOffset, inputCount, resultBuffer, 0);
                // iv is reset before the padding is examined, so a padding error still leaves the
                // transform ready for a new message.
                if (initialIv != null)
                    Array.Copy(initialIv, 0, iv, 0, initialIv.Length);
                if (mode != CipherMode.CFB && mode != CipherMode.OFB) {
                    int padLength = 0;
                    switch (padding) {
                        case PaddingMode.PKCS7:
                        case PaddingMode.ANSIX923:
                        case PaddingMode.ISO10126:
                            // The last byte is taken as the pad length, and only that byte is
                            // read: 32 decrypted bytes ending in 12 yield 20 bytes.
                            padLength = resultBuffer.Length > 0 ? resultBuffer[resultBuffer.Length-1] : 0;
                            break; 
                        case PaddingMode.Zeros:
                            // Zeros padding strips every trailing zero byte, so plaintext that
                            // itself ends in zeros loses those bytes too, and an all-zero result
                            // becomes empty.
                            while(resultBuffer.Length>padLength && resultBuffer[resultBuffer.Length-(1+padLength)]==0)
                                padLength++;
                            break; 
                        default:
                            break;
                        }
                    // A pad length larger than the data, such as one produced by a wrong key, is
                    // rejected with CryptographicException.
                    if (padLength > resultBuffer.Length) {
                        throw new CryptographicException("Invalid padding. " +
                        "This may be an indication that the key is incorrect.");
                    }
                    if (padLength > 0) {
                        byte[] dataOut = new byte[resultBuffer.Length - padLength];
                        Array.Copy(resultBuffer, 0, dataOut, 0, dataOut.Length);
                        resultBuffer = dataOut;
                    }
                }
                result = resultBuffer;
            }
            return result;
        }
    }
}
