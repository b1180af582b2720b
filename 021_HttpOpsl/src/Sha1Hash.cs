/*
 * Computes a 160-bit SHA-1 digest as a HashAlgorithm. HashCore fills a 64-byte buffer from the
 * input, counts the bits fed so far and calls ProcessBlock whenever the buffer is full.
 * ProcessBlock mixes the big-endian block into five chaining words over 80 rounds. HashFinal pads
 * once, putting the 64-bit bit count at the end of the last block, then emits the five words
 * big-endian as 20 bytes. The fields of RsaPrivateKey.Workspace serve as hash state: Words holds
 * the chaining values, Length the buffer fill, Carry the low bit count, Buffer the message
 * schedule and Negative the finalized flag.
 */
using System;
using System.Security.Cryptography;

namespace HttpOpsl
{
    internal sealed class Sha1Hash : HashAlgorithm
    {
        /// <summary>
        /// Block being filled; only bytes below workspace.Length belong to the current message
        /// block.
        /// </summary>
        private byte[] buffer;
        /// <summary>
        /// Upper 32 bits of the message length in bits; workspace.Carry holds the lower 32.
        /// </summary>
        private uint bitCountHigh;
        /// <summary>
        /// Only Words[0..4] carry chaining values, although 20 slots are allocated; Buffer needs
        /// all 80 slots for the schedule.
        /// </summary>
        private RsaPrivateKey.Workspace workspace;

        public Sha1Hash()
        {
            workspace = new RsaPrivateKey.Workspace();
            workspace.Words = new uint[20];
            workspace.Length = 0;
            buffer = new byte[64];
            bitCountHigh = 0;
            workspace.Carry = 0;
            workspace.Negative = false;
            workspace.Buffer = new uint[80];
            HashSizeValue = 160;
            try
            {
                // Any exception from this call is discarded, so construction does not fail because
                // of it.
                HashInitializer.C<HashAlgorithm>(this, 961, 976);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds a fresh instance and copies all running state into it (chaining words, fill,
        /// buffer, both counts, flag and schedule), so the copy can keep hashing or finalize apart
        /// from this one.
        /// </summary>
        public object Clone()
        {
            HashAlgorithm copy = new Sha1Hash();
            for (int i = 0; i < 20; i++)
                ((Sha1Hash)copy).workspace.Words[i] = workspace.Words[i];
            ((Sha1Hash)copy).workspace.Length = workspace.Length;
            for (int i = 0; i < buffer.Length; i++)
                ((Sha1Hash)copy).buffer[i] = buffer[i];
            ((Sha1Hash)copy).bitCountHigh = bitCountHigh;
            ((Sha1Hash)copy).workspace.Carry = workspace.Carry;
            ((Sha1Hash)copy).workspace.Negative = workspace.Negative;
            for (int i = 0; i < workspace.Buffer.Length; i++)
                ((Sha1Hash)copy).workspace.Buffer[i] = workspace.Buffer[i];
            return copy as Sha1Hash;
        }

        /// <summary>
        /// Resets counts, fill and the finalized flag and loads the five starting chaining words;
        /// buffer bytes are left as they are because Length 0 marks them unused.
        /// </summary>
        public override void Initialize()
        {
            workspace.Carry = 0;
            bitCountHigh = 0;
            workspace.Length = 0;
            workspace.Words[0] = 0x67452301;
            workspace.Words[1] = 0xEFCDAB89;
            workspace.Words[2] = 0x98BADCFE;
            workspace.Words[3] = 0x10325476;
            workspace.Words[4] = 0xC3D2E1F0;
            workspace.Negative = false;
        }

        protected override byte[] HashFinal()
        {
            // Padding runs only once; after it Negative is true, so a repeated HashFinal call
            // without Initialize rebuilds the same digest from the unchanged Words.
            if (!workspace.Negative)
            {
                AddPadding();
                // Zeroes the block and the counts once padding has consumed them.
                for (int i = 0; i < 64; i++)
                    buffer[i] = 0;
                workspace.Carry = 0;
                bitCountHigh = 0;
                workspace.Negative = true;
            }
            HashValue = new byte[20];
            // Writes each word most significant byte first: byte i comes from word i/4 shifted
            // right by 8*(3 - i%4), so byte 5 is bits 23..16 of Words[1].
            for (int i = 0; i < 20; i++)
                HashValue[i] = (byte)((uint)(workspace.Words[i >> 2] >> 8 * (3 - (i & 3))));
            byte[] result = HashValue;
            return result;
        }

        protected override void HashCore(byte[] data, int offset, int count)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            // Each pass copies chunk bytes into buffer at position workspace.Length; offset, count
            // and Length all advance by chunk, and a full 64-byte buffer is compressed before the
            // next pass.
            while (count > 0)
            {
                int chunk = ClampHelper.L(count, 64 - workspace.Length, 362, 'Ĉ');
                NetworkHelpers.CopyBytes(data, offset, buffer, (int)workspace.Length, chunk);
                offset += chunk;
                count -= chunk;
                workspace.Length += chunk;
                // Adds the chunk's bits to the low count; an unsigned wrap shows up as a smaller
                // result. For example, Carry 0xFFFFFFF8 plus 16 gives 8, which is less than Carry,
                // so 1 is carried into bitCountHigh.
                uint newBitCount = workspace.Carry + (uint)(chunk * 8);
                if (newBitCount < workspace.Carry)
                {
                    bitCountHigh++;
                    // When the high word wraps as well, the loop ends before the low count is
                    // stored and before any more input is taken.
                    if (bitCountHigh == 0)
                    {
                        break;
                    }
                }
                workspace.Carry = newBitCount;
                if (workspace.Length == 64)
                {
                    ProcessBlock();
                }
            }
        }

        /// <summary>
        /// Compresses the 64 bytes in buffer into workspace.Words and resets Length to 0, so
        /// HashCore and AddPadding refill from the start.
        /// </summary>
        private void ProcessBlock()
        {
            uint[] w = workspace.Buffer;
            // Reads the block as 16 big-endian words; bytes 01 02 03 04 at the start give w[0] =
            // 0x01020304.
            for (int i = 0; i < 16; i++)
            {
                w[i] = (uint)(buffer[i * 4] << 24 & 0xFF000000);
                w[i] |= (uint)((uint)buffer[i * 4 + 1] << 16 & 0xFF0000);
                w[i] |= (uint)((uint)buffer[i * 4 + 2] << 8 & 0xFF00);
                w[i] |= (uint)(buffer[i * 4 + 3] & 0xFF);
            }
            uint temp;
            // Extends the schedule to 80 words, each the XOR of four earlier words rotated left by
            // 1.
            for (int i = 16; i < 80; i++)
            {
                temp = w[i - 3] ^ w[i - 8] ^ w[i - 14] ^ w[i - 16];
                w[i] = temp << 1 | temp >> 31;
            }
            uint a = workspace.Words[0];
            uint b = workspace.Words[1];
            uint c = workspace.Words[2];
            uint d = workspace.Words[3];
            uint e = workspace.Words[4];
            int round;
            // The four groups of 20 rounds differ only in how b, c and d are combined and in the
            // added constant. Each round rotates a left by 5 and b left by 30, then shifts the
            // five registers down by one.
            for (round = 0; round < 20; round++)
            {
                temp = (uint)((a << 5 | a >> 27) + (b & c | ~b & d) + e + w[round] + RoundConstants[0]);
                e = d; d = c; c = b << 30 | b >> 2; b = a; a = temp;
            }
            for (; round < 40; round++)
            {
                temp = (uint)((a << 5 | a >> 27) + (b ^ c ^ d) + e + w[round] + RoundConstants[1]);
                e = d; d = c; c = b << 30 | b >> 2; b = a; a = temp;
            }
            for (; round < 60; round++)
            {
                // Majority of b, c and d: each bit takes the value held by at least two of them.
                temp = (uint)((a << 5 | a >> 27) + (b & c | b & d | c & d) + e + w[round] + RoundConstants[2]);
                e = d; d = c; c = b << 30 | b >> 2; b = a; a = temp;
            }
            for (; round < 80; round++)
            {
                temp = (uint)((a << 5 | a >> 27) + (b ^ c ^ d) + e + w[round] + RoundConstants[3]);
                e = d; d = c; c = b << 30 | b >> 2; b = a; a = temp;
            }
            // Folds the round result into the chaining words; the additions wrap modulo 2^32.
            workspace.Words[0] += a;
            workspace.Words[1] += b;
            workspace.Words[2] += c;
            workspace.Words[3] += d;
            workspace.Words[4] += e;
            workspace.Length = 0;
        }

        /// <summary>
        /// Appends 0x80, then zeros, then the 64-bit big-endian bit count, so the message ends
        /// exactly on a block boundary.
        /// </summary>
        private void AddPadding()
        {
            // With more than 55 bytes buffered, the 0x80 byte and the 8 count bytes cannot both
            // fit. At Length 60, bytes 60..63 take 0x80 and zeros and that block is compressed;
            // then a second block of 56 zeros plus the count follows.
            if (workspace.Length > 55)
            {
                buffer[workspace.Length++] = 0x80;
                while (workspace.Length < 64)
                    buffer[workspace.Length++] = 0;
                ProcessBlock();
                while (workspace.Length < 56)
                    buffer[workspace.Length++] = 0;
            }
            else
            {
                // At Length 55, 0x80 lands at byte 55 and the count fills 56..63 with no zeros
                // between them.
                buffer[workspace.Length++] = 0x80;
                while (workspace.Length < 56)
                    buffer[workspace.Length++] = 0;
            }
            // High count word first, then the low word, each most significant byte first.
            buffer[56] = (byte)(bitCountHigh >> 24);
            buffer[57] = (byte)(bitCountHigh >> 16);
            buffer[58] = (byte)(bitCountHigh >> 8);
            buffer[59] = (byte)bitCountHigh;
            buffer[60] = (byte)(workspace.Carry >> 24);
            buffer[61] = (byte)(workspace.Carry >> 16);
            buffer[62] = (byte)(workspace.Carry >> 8);
            buffer[63] = (byte)workspace.Carry;
            ProcessBlock();
        }

        /// <summary>
        /// One additive constant for each group of 20 rounds.
        /// </summary>
        private static uint[] RoundConstants = { 0x5A827999, 0x6ED9EBA1, 0x8F1BBCDC, 0xCA62C1D6 };
    }
}
