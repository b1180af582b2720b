/*
 * Computes the 128-bit MD4 digest as a HashAlgorithm. HashCore copies input into a 64-byte buffer
 * and hands each full block to ProcessBlock, which folds the block into four 32-bit state words.
 * HashFinal appends padding and the bit length, processes the last one or two blocks and emits the
 * state. cursor.attempts is the shared fill position in buffer, and ProcessBlock resets it to
 * zero. Initialize must set the state before hashing, because HashFinal leaves it zeroed.
 */
namespace SmtpOpsu
{
    using System;
    using System.Security.Cryptography;

    internal sealed class Digest128Algorithm : HashAlgorithm
    {
        /// <summary>
        /// The four chaining words a, b, c and d, updated by each block.
        /// </summary>
        private uint[] state;
        private byte[] buffer;
        private uint[] words;
        /// <summary>
        /// Total input length in bytes until HashFinal turns it into a bit count.
        /// </summary>
        private long count;
        private QueuedMessageFilter.RetryState cursor;

        public Digest128Algorithm()
        {
            cursor = new QueuedMessageFilter.RetryState();
            state = new uint[4];
            this.buffer = new byte[64];
            words = new uint[16];
            cursor.attempts = 0;
            count = 0L;
            this.HashSizeValue = 128;
            SetOfEncoder.InitializeHash<HashAlgorithm>(this, 626, 599);
        }

        public override void Initialize()
        {
            // Resets the fill position and length, then loads the standard MD4 starting words.
            cursor.attempts = 0;
            count = 0L;
            state[0] = 0x67452301;
            state[1] = 0xefcdab89;
            state[2] = 0x98badcfe;
            state[3] = 0x10325476;
        }

        protected override void HashCore(byte[] array, int offset, int length)
        {
            while (length > 0)
            {
                // The loop needs chunk never to run past the end of the 64-byte buffer, or
                // attempts would skip 64 and the block would never be processed.
                int chunk = ExtendedMailClient.ComputeMinimum(length, 64 - cursor.attempts, 288, 276);
                Array.Copy(array, offset, this.buffer, cursor.attempts, chunk);
                length -= chunk;
                offset += chunk;
                count += chunk;
                cursor.attempts += chunk;
                if (cursor.attempts == 64)
                {
                    ProcessBlock();
                }
            }
        }

        protected override byte[] HashFinal()
        {
            // The 0x80 marker always goes in; if it leaves more than 56 bytes used, the 8-byte
            // length cannot fit, so the block is zero-filled and processed and the length goes
            // into a fresh block. For example, 56 input bytes put the marker at 56, which forces
            // that extra block, while 55 bytes need none.
            buffer[cursor.attempts++] = 0x80;
            if (cursor.attempts > 56)
            {
                while (cursor.attempts < 64)
                {
                    buffer[cursor.attempts++] = 0;
                }
                ProcessBlock();
            }
            while (cursor.attempts < 56)
            {
                buffer[cursor.attempts++] = 0;
            }
            // Converts bytes to bits; 3 input bytes give 24, stored as byte 0x18 at position 56
            // with zeros after it.
            count *= 8L;
            // Two passes write the 64-bit count little-endian into bytes 56 to 63.
            while (cursor.attempts < 64)
            {
                buffer[cursor.attempts++] = (byte)(count & 0xff);
                buffer[cursor.attempts++] = (byte)(count >> 8);
                buffer[cursor.attempts++] = (byte)(count >> 16);
                buffer[cursor.attempts++] = (byte)(count >> 24);
                count >>= 32;
            }
            ProcessBlock();

            HashValue = new byte[16];
            int position = 0;
            for (int index = 0; index < 4; index++)
            {
                HashValue[position++] = (byte)(state[index] & 0xff);
                HashValue[position++] = (byte)(state[index] >> 8);
                HashValue[position++] = (byte)(state[index] >> 16);
                HashValue[position++] = (byte)(state[index] >> 24);
                // Clears each state word after it is copied out.
                state[index] = 0;
            }
            return HashValue;
        }

        private static uint RotateLeft(uint value, int bits)
        {
            return value << bits | value >> (32 - bits);
        }

        private static uint Select(uint x, uint y, uint z)
        {
            return x & y | ~x & z;
        }

        private static uint Majority(uint x, uint y, uint z)
        {
            return x & y | x & z | y & z;
        }

        private void ProcessBlock()
        {
            for (int index = 0, offset = 0; index < 16; index++, offset += 4)
            {
                // Reads the 64-byte block as sixteen little-endian 32-bit words.
                words[index] = (uint)buffer[offset]
                    | (uint)buffer[offset + 1] << 8
                    | (uint)buffer[offset + 2] << 16
                    | (uint)buffer[offset + 3] << 24;
            }

            uint a = state[0];
            uint b = state[1];
            uint c = state[2];
            uint d = state[3];

            // Round one takes the words in order, with shifts 3, 7, 11 and 19.
            for (int index = 0; index < 16; index += 4)
            {
                a = RotateLeft(a + Select(b, c, d) + words[index], 3);
                d = RotateLeft(d + Select(a, b, c) + words[index + 1], 7);
                c = RotateLeft(c + Select(d, a, b) + words[index + 2], 11);
                b = RotateLeft(b + Select(c, d, a) + words[index + 3], 19);
            }

            // Round two walks the words by column (0, 4, 8, 12, then 1, 5, 9, 13, and so on).
            for (int index = 0; index < 4; index++)
            {
                a = RotateLeft(a + Majority(b, c, d) + words[index] + 0x5a827999, 3);
                d = RotateLeft(d + Majority(a, b, c) + words[index + 4] + 0x5a827999, 5);
                c = RotateLeft(c + Majority(d, a, b) + words[index + 8] + 0x5a827999, 9);
                b = RotateLeft(b + Majority(c, d, a) + words[index + 12] + 0x5a827999, 13);
            }

            // Round three uses this order with offsets 8, 4 and 12, so words go 0, 8, 4, 12, 2,
            // 10, 6, 14, and so on.
            int[] order = { 0, 2, 1, 3 };
            foreach (int index in order)
            {
                a = RotateLeft(a + (b ^ c ^ d) + words[index] + 0x6ed9eba1, 3);
                d = RotateLeft(d + (a ^ b ^ c) + words[index + 8] + 0x6ed9eba1, 9);
                c = RotateLeft(c + (d ^ a ^ b) + words[index + 4] + 0x6ed9eba1, 11);
                b = RotateLeft(b + (c ^ d ^ a) + words[index + 12] + 0x6ed9eba1, 15);
            }

            // Adding the round results to the prior state chains this block to the earlier ones.
            state[0] += a;
            state[1] += b;
            state[2] += c;
            state[3] += d;
            cursor.attempts = 0;
        }
    }
}
