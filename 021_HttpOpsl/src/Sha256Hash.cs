/*
 * Computes a 256-bit digest as a HashAlgorithm that Sha224Hash extends. HashCore copies input one
 * byte at a time into a 64-byte block held in scratch.Payload and advances a 64-bit bit count
 * split over two uint fields; it calls ProcessBlock when the block is full. ProcessBlock runs 64
 * rounds over the eight words of hashState. HashFinal pads once, then emits hashState big-endian,
 * cut to HashSizeValue/8 bytes. A subclass changes only the size and the starting words, reaching
 * the state through the protected hashState and CopyTo.
 */
using System;
using System.Security.Cryptography;

namespace HttpOpsl
{
    internal class Sha256Hash : HashAlgorithm
    {
        /// <summary>
        /// Eight chaining words; protected so Sha224Hash can load its own starting values.
        /// </summary>
        protected uint[] hashState;
        /// <summary>
        /// Number of bytes in scratch.Payload that belong to the current block, from 0 to 64.
        /// </summary>
        private int bufferPosition;
        private uint bitCountHigh;
        /// <summary>
        /// Lower 32 bits of the message length in bits, raised by 8 for each byte; bitCountHigh
        /// holds the upper 32.
        /// </summary>
        private uint bitCountLow;
        /// <summary>
        /// Set once HashFinal has padded, so later HashFinal calls skip padding until Initialize
        /// runs.
        /// </summary>
        private bool finalized;
        /// <summary>
        /// Payload holds the 64-byte block; once Flag is true, HashCore ignores further input.
        /// </summary>
        private IdeaEncryptor.ScratchState scratch;

        public Sha256Hash()
        {
            scratch = new IdeaEncryptor.ScratchState();
            hashState = new uint[8];
            bufferPosition = 0;
            scratch.Payload = new byte[64];
            bitCountHigh = 0;
            bitCountLow = 0;
            finalized = false;
            scratch.Flag = false;
            HashSizeValue = 256;
            try
            {
                // Exceptions from this call are discarded.
                HashInitializer.C<HashAlgorithm>(this, 652, 669);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies every field of running state into target; target's hashState and Payload arrays
        /// must be at least as long as this instance's, which the constructor ensures for any
        /// instance of this class.
        /// </summary>
        protected void CopyTo(Sha256Hash target)
        {
            for (int i = 0; i < hashState.Length; i++)
                target.hashState[i] = hashState[i];
            target.bufferPosition = bufferPosition;
            for (int i = 0; i < scratch.Payload.Length; i++)
                target.scratch.Payload[i] = scratch.Payload[i];
            target.bitCountHigh = bitCountHigh;
            target.bitCountLow = bitCountLow;
            target.finalized = finalized;
            target.scratch.Flag = scratch.Flag;
        }

        /// <summary>
        /// Virtual so Sha224Hash can create an instance of its own type before copying.
        /// </summary>
        public virtual object Clone()
        {
            HashAlgorithm copy = new Sha256Hash();
            CopyTo(copy as Sha256Hash);
            return (Sha256Hash)copy;
        }

        /// <summary>
        /// Resets counts, fill and both flags and loads the eight starting words; Sha224Hash calls
        /// this first and then replaces the words.
        /// </summary>
        public override void Initialize()
        {
            bitCountLow = 0;
            bitCountHigh = 0;
            bufferPosition = 0;
            hashState[0] = 0x6A09E667;
            hashState[1] = 0xBB67AE85;
            hashState[2] = 0x3C6EF372;
            hashState[3] = 0xA54FF53A;
            hashState[4] = 0x510E527F;
            hashState[5] = 0x9B05688C;
            hashState[6] = 0x1F83D9AB;
            hashState[7] = 0x5BE0CD19;
            finalized = false;
            scratch.Flag = false;
        }

        /// <summary>
        /// Callers pass constant bit counts from 2 to 25. For example, RotateRight(0x00000001, 7)
        /// gives 0x02000000.
        /// </summary>
        private uint RotateRight(uint value, int bits)
        {
            uint result = value >> bits | value << 32 - bits;
            return result;
        }

        protected override byte[] HashFinal()
        {
            // Padding runs only on the first call after Initialize; the block and the counts are
            // cleared after it.
            if (!finalized)
            {
                AddPadding();
                for (int i = 0; i < scratch.Payload.Length; i++)
                    scratch.Payload[i] = 0;
                bitCountLow = 0;
                bitCountHigh = 0;
                finalized = true;
            }
            // The length follows HashSizeValue: 32 bytes here, 28 for Sha224Hash. Byte i is word
            // i/4 shifted right by 8*(3 - i%4), so byte 6 is bits 15..8 of hashState[1].
            HashValue = new byte[HashSizeValue / 8];
            for (int i = 0; i < HashValue.Length; i++)
                HashValue[i] = (byte)(hashState[i >> 2] >> ((3 - (i & 3)) << 3));
            byte[] result = HashValue;
            return result as byte[];
        }

        protected override void HashCore(byte[] data, int offset, int count)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            // Once Flag is set, any bytes still left in count are not hashed.
            while (count > 0 && !scratch.Flag)
            {
                count--;
                scratch.Payload[bufferPosition++] = data[offset++];
                // bitCountLow wraps to 0 after 2^29 bytes, and 1 is then carried into
                // bitCountHigh.
                bitCountLow += 8;
                if (bitCountLow == 0)
                {
                    bitCountHigh++;
                    // Flag is set only when the high word wraps as well.
                    if (bitCountHigh == 0)
                    {
                        scratch.Flag = true;
                    }
                }
                if (bufferPosition == 64)
                {
                    ProcessBlock();
                }
            }
        }

        /// <summary>
        /// Compresses scratch.Payload into hashState and resets bufferPosition to 0; w is allocated
        /// fresh for each block.
        /// </summary>
        private void ProcessBlock()
        {
            uint[] w = new uint[64];
            uint a, b, c, d, e, f, g, h, sigma0, sigma1, ch, maj, temp1, temp2;
            // Reads the block as 16 big-endian 32-bit words.
            for (int i = 0; i < 16; i++)
            {
                w[i] = (uint)(scratch.Payload[i * 4] << 24 & 0xFF000000);
                w[i] |= (uint)((uint)scratch.Payload[i * 4 + 1] << 16 & 0xFF0000);
                w[i] |= (uint)((uint)scratch.Payload[i * 4 + 2] << 8 & 0xFF00);
                w[i] |= (uint)(scratch.Payload[i * 4 + 3] & 0xFF);
            }
            // Extends the schedule to 64 words from w[i-16], w[i-7] and rotate/shift mixes of
            // w[i-15] and w[i-2]; all sums wrap modulo 2^32.
            for (int i = 16; i < 64; i++)
            {
                sigma0 = RotateRight(w[i - 15], 7) ^ RotateRight(w[i - 15], 18) ^ w[i - 15] >> 3;
                sigma1 = RotateRight(w[i - 2], 17) ^ RotateRight(w[i - 2], 19) ^ w[i - 2] >> 10;
                w[i] = w[i - 16] + sigma0 + w[i - 7] + sigma1;
            }
            a = hashState[0];
            b = hashState[1];
            c = hashState[2];
            d = hashState[3];
            e = hashState[4];
            f = hashState[5];
            g = hashState[6];
            h = hashState[7];
            // Each round builds temp1 from e, f, g and h, the round constant and w[i], and temp2
            // from a, b and c. The registers then shift down by one, with e taking d + temp1 and a
            // taking temp1 + temp2.
            for (int i = 0; i < 64; i++)
            {
                sigma0 = RotateRight(a, 2) ^ RotateRight(a, 13) ^ RotateRight(a, 22);
                maj = a & b ^ a & c ^ b & c;
                temp2 = sigma0 + maj;
                sigma1 = RotateRight(e, 6) ^ RotateRight(e, 11) ^ RotateRight(e, 25);
                ch = e & f ^ ~e & g;
                temp1 = h + sigma1 + ch + RoundConstants[i] + w[i];
                h = g;
                g = f;
                f = e;
                e = d + temp1;
                d = c;
                c = b;
                b = a;
                a = temp1 + temp2;
            }
            // Folds the round result into the chaining words modulo 2^32.
            hashState[0] += a;
            hashState[1] += b;
            hashState[2] += c;
            hashState[3] += d;
            hashState[4] += e;
            hashState[5] += f;
            hashState[6] += g;
            hashState[7] += h;
            bufferPosition = 0;
        }

        /// <summary>
        /// Same layout as the block: 0x80, zeros up to byte 56, then the high count word and the
        /// low count word, both big-endian.
        /// </summary>
        private void AddPadding()
        {
            // More than 55 buffered bytes leave fewer than 9 free. At 58, bytes 58..63 take the
            // marker and zeros and that block is compressed; a fresh block then gets 56 zeros and
            // the count.
            if (bufferPosition > 55)
            {
                scratch.Payload[bufferPosition++] = 128;
                while (bufferPosition < 64)
                    scratch.Payload[bufferPosition++] = 0;
                ProcessBlock();
                while (bufferPosition < 56)
                    scratch.Payload[bufferPosition++] = 0;
            }
            else
            {
                scratch.Payload[bufferPosition++] = 128;
                while (bufferPosition < 56)
                    scratch.Payload[bufferPosition++] = 0;
            }
            scratch.Payload[56] = (byte)(bitCountHigh >> 24);
            scratch.Payload[57] = (byte)(bitCountHigh >> 16);
            scratch.Payload[58] = (byte)(bitCountHigh >> 8);
            scratch.Payload[59] = (byte)bitCountHigh;
            scratch.Payload[60] = (byte)(bitCountLow >> 24);
            scratch.Payload[61] = (byte)(bitCountLow >> 16);
            scratch.Payload[62] = (byte)(bitCountLow >> 8);
            scratch.Payload[63] = (byte)bitCountLow;
            ProcessBlock();
        }

        /// <summary>
        /// 64 constants, one per round, indexed by the round number.
        /// </summary>
        public static uint[] RoundConstants = {
            0x428A2F98, 0x71374491, 0xB5C0FBCF, 0xE9B5DBA5, 0x3956C25B, 0x59F111F1, 0x923F82A4, 0xAB1C5ED5,
            0xD807AA98, 0x12835B01, 0x243185BE, 0x550C7DC3, 0x72BE5D74, 0x80DEB1FE, 0x9BDC06A7, 0xC19BF174,
            0xE49B69C1, 0xEFBE4786, 0x0FC19DC6, 0x240CA1CC, 0x2DE92C6F, 0x4A7484AA, 0x5CB0A9DC, 0x76F988DA,
            0x983E5152, 0xA831C66D, 0xB00327C8, 0xBF597FC7, 0xC6E00BF3, 0xD5A79147, 0x06CA6351, 0x14292967,
            0x27B70A85, 0x2E1B2138, 0x4D2C6DFC, 0x53380D13, 0x650A7354, 0x766A0ABB, 0x81C2C92E, 0x92722C85,
            0xA2BFE8A1, 0xA81A664B, 0xC24B8B70, 0xC76C51A3, 0xD192E819, 0xD6990624, 0xF40E3585, 0x106AA070,
            0x19A4C116, 0x1E376C08, 0x2748774C, 0x34B0BCB5, 0x391C0CB3, 0x4ED8AA4A, 0x5B9CCA4F, 0x682E6FF3,
            0x748F82EE, 0x78A5636F, 0x84C87814, 0x8CC70208, 0x90BEFFFA, 0xA4506CEB, 0xBEF9A3F7, 0xC67178F2
        };
    }
}
