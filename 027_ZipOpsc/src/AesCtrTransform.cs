/*
 * Generates an AES counter-mode keystream by encrypting a 16-byte little-endian counter with an
 * ECB encryptor, then XORs that keystream over caller data in place. The constructor builds the
 * encryptor from the key and sets the counter to 1. Each GetKeyStreamBlock call encrypts the
 * current counter and then advances it, so one instance must process its blocks in stream order.
 * Because XOR is its own inverse, the same calls both encrypt and decrypt.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace ZipOpsc
{
    sealed class AesCtrTransform
    {
        internal SymmetricAlgorithm algorithm = null;
        internal ICryptoTransform encryptor = null;
        internal byte[] counterBlock = new byte[16];
        internal int blockSize = 16;

        public AesCtrTransform(byte[] key)
        {
            algorithm = FenreNix.CryptoHelper.CreateAlgorithm("aes");
            FenreNix.CryptoHelper.SetMode(algorithm, CipherMode.ECB);

            encryptor = algorithm.CreateEncryptor(key, new byte[blockSize]);

            for (int i = 1; i < counterBlock.Length; i++)
                counterBlock[i] = 0;

            counterBlock[0] = 1;
        }

        public int GetBlockSize()
        {
            return blockSize;
        }

        void IncrementCounter()
        {
            // Byte 0 is least significant and the carry runs upward, so [255,0,...] becomes
            // [0,1,...]; the loop stops at the first byte that did not wrap.
            for (int i = 0; i < counterBlock.Length; i++)
            {
                counterBlock[i] = (byte)((counterBlock[i] + 1) & 255);
                if ((counterBlock[i] != 0))
                    break;
            }
        }

        public byte[] GetKeyStreamBlock()
        {
            byte[] block = new byte[counterBlock.Length];
            encryptor.TransformBlock(counterBlock, 0, 16, block, 0);

            this.IncrementCounter();

            return block;
        }

        public void Transform(byte[] data)
        {
            this.TransformRange(data, 0, data.Length);
        }

        public void TransformRange(byte[] data, int offset, int count)
        {
            // Only whole 16-byte blocks are accepted; a count of 0 passes and leaves data
            // unchanged.
            if ((count % blockSize) != 0)
                throw new IOException("EncryptData: Block size mismatch.");

            try
            {
                while ((count > 0))
                {
                    byte[] keyStream = this.GetKeyStreamBlock();
                    for (int i = 0; i < keyStream.Length; i++)
                        data[offset + i] ^= keyStream[i];
                    offset += blockSize;
                    count -= blockSize;
                }
            }
            catch (Exception)
            {
                // Any failure inside the loop, such as offset plus count running past the end of
                // the array, surfaces as this IOException.
                throw new IOException("EncryptData: Unable to encrypt data.");
            }
        }

        internal sealed class KeySchedule
        {
            internal uint[] encryptTable;
            internal uint[] decryptTable;

            internal KeySchedule()
            {
            }
        }
    }
}
