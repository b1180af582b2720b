/*
 * Produces an AES counter-mode keystream by encrypting a 16-byte counter block with AES in ECB
 * mode and XORing the result into caller data, so the same calls both encrypt and decrypt. The
 * counter starts at 1 in byte 0 and advances after each block. Every call to NextKeystreamBlock,
 * ApplyKeystreamBlock or ApplyKeystreamRange therefore uses up keystream in order, and data must
 * be passed in stream order.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace QuadeRix
{
    internal sealed class AesCtrKeystream
    {
        internal SymmetricAlgorithm Algorithm = null;
        internal ICryptoTransform Transform = null;
        /// <summary>
        /// Little-endian counter, with byte 0 the least significant byte.
        /// </summary>
        internal byte[] CounterBlock = new byte[16];
        internal int BlockSize = 16;

        public AesCtrKeystream(byte[] key)
        {
            Algorithm = CryptoHelper.CreateSymmetricAlgorithm("aes");
            CryptoHelper.SetMode(Algorithm, CipherMode.ECB);
            Transform = BlockDigest128.CreateTransform<SymmetricAlgorithm>(Algorithm, key, new byte[this.BlockSize], 'f', 116);
            for (int index = 1; index < CounterBlock.Length; index++)
            {
                CounterBlock[index] = 0;
            }
            CounterBlock[0] = 1;
        }

        public int GetBlockSize()
        {
            int blockSize = this.BlockSize;
            return blockSize;
        }

        /// <summary>
        /// Adds one with carry: {255, 0, ...} becomes {0, 1, ...}. The loop stops at the first byte
        /// that did not wrap to zero, and a counter of all 255 wraps to all zeros.
        /// </summary>
        private void IncrementCounter()
{
int index = 0;
for (; index < CounterBlock.Length; index++)
{
CounterBlock[index] = (byte)(CounterBlock[index] + 1 & 255);
if (CounterBlock[index] != 0)
{
break;
}
}
}

        public byte[] NextKeystreamBlock()
        {
            object block = new byte[CounterBlock.Length];
            // Runs before IncrementCounter so this block is made from the current counter value.
            Transform.TransformBlock(CounterBlock, 0, 16, block as byte[], 0);
            IncrementCounter();
            object result = block as byte[];

            return (byte[])result;
        }

        public void ApplyKeystreamBlock(byte[] data)
        {
            if (data.Length != CounterBlock.Length)
            {
                throw new IOException("Wrong data size for AES encryption.");
            }
            try
            {
                object keystream = this.NextKeystreamBlock();

                for (int index = 0; index < data.Length; index++)
                {
                    data[index] ^= ((byte[])keystream)[index];
                }

                return;
            }
            catch (Exception)
            {
                throw new IOException("Unable to get keystream block.");
            }
        }

        public void ApplyKeystream(byte[] data)
        {
            this.ApplyKeystreamRange(data, 0, data.Length);
        }

        public void ApplyKeystreamRange(byte[] data, int offset, int count)
        {
            // Takes whole blocks only: count 48 uses three keystream blocks, count 20 throws and
            // count 0 does nothing. Any failure inside, such as an index past the array end, is
            // rethrown as IOException.
            if (count % this.BlockSize != 0)
            {
                throw new IOException("EncryptData: Block size mismatch.");
            }
            try
            {
                while (count > 0)
                {
                    object keystream = this.NextKeystreamBlock();

                    for (int index = 0; index < ((byte[])keystream).Length; index++)
                    {
                        data[offset + index] ^= (keystream as byte[])[index];
                    }
                    offset += this.BlockSize;
                    count -= this.BlockSize;
                }
                return;
            }
            catch (Exception)
            {
                throw new IOException("EncryptData: Unable to encrypt data.");
            }
        }
    }
}
