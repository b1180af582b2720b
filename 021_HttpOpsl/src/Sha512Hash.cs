/*
 * Computes a 512-bit digest as a HashAlgorithm that Sha384Hash extends. It follows the 32-bit
 * variant's flow on 64-bit words: 128-byte blocks, an 80-round compression and a 128-bit message
 * length split over two ulong counters. HashCore buffers one byte at a time and calls ProcessBlock
 * when 128 bytes are held. HashFinal pads once and writes hashState big-endian, cut to
 * HashSizeValue/8 bytes. A subclass supplies its size and starting words and copies state through
 * the protected CopyTo.
 */
using System;
using System.Security.Cryptography;

namespace HttpOpsl
{
    internal class Sha512Hash : HashAlgorithm
    {
        /// <summary>
        /// Eight 64-bit chaining words; protected so Sha384Hash can set its own starting values.
        /// </summary>
        protected ulong[] hashState;
        /// <summary>
        /// Bytes of buffer filled in the current block, from 0 to 128.
        /// </summary>
        private int bufferPosition;
        private byte[] buffer;
        private ulong bitCountHigh;
        /// <summary>
        /// Lower 64 bits of the message length in bits; bitCountHigh takes the carry when this
        /// wraps.
        /// </summary>
        private ulong bitCountLow;
        /// <summary>
        /// Set once HashFinal has padded, so later calls reuse hashState without padding again.
        /// </summary>
        private bool finalized;
        /// <summary>
        /// Once overflow.Enabled is true, HashCore takes no more input.
        /// </summary>
        private KeyDerivation.FlagHolder overflow;

        public Sha512Hash()
        {
            overflow = new KeyDerivation.FlagHolder();
            hashState = new ulong[8];
            bufferPosition = 0;
            buffer = new byte[128];
            bitCountHigh = 0;
            bitCountLow = 0;
            finalized = false;
            overflow.Enabled = false;
            HashSizeValue = 512;
            try
            {
                // Exceptions from this call are discarded.
                HashInitializer.C<HashAlgorithm>(this, 637, 620);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies all running state into target, whose arrays the constructor sizes the same as
        /// this instance's.
        /// </summary>
        protected void CopyTo(Sha512Hash target)
        {
            for (int i = 0; i < hashState.Length; i++)
                target.hashState[i] = hashState[i];
            target.bufferPosition = bufferPosition;
            for (int i = 0; i < buffer.Length; i++)
                target.buffer[i] = buffer[i];
            target.bitCountHigh = bitCountHigh;
            target.bitCountLow = bitCountLow;
            target.finalized = finalized;
            target.overflow.Enabled = overflow.Enabled;
        }

        /// <summary>
        /// Virtual so Sha384Hash can return its own type; here a plain Sha512Hash receives the
        /// copied state.
        /// </summary>
        public virtual object Clone()
        {
            Sha512Hash copy = new Sha512Hash();
            CopyTo(copy as Sha512Hash);
            return (Sha512Hash)copy;
        }

        /// <summary>
        /// Resets counts, fill and both flags and loads the eight 64-bit starting words; Sha384Hash
        /// calls this and then overwrites them.
        /// </summary>
        public override void Initialize()
        {
            bitCountLow = 0;
            bitCountHigh = 0;
            bufferPosition = 0;
            hashState[0] = 0x6A09E667F3BCC908;
            hashState[1] = 0xBB67AE8584CAA73B;
            hashState[2] = 0x3C6EF372FE94F82B;
            hashState[3] = 0xA54FF53A5F1D36F1;
            hashState[4] = 0x510E527FADE682D1;
            hashState[5] = 0x9B05688C2B3E6C1F;
            hashState[6] = 0x1F83D9ABFB41BD6B;
            hashState[7] = 0x5BE0CD19137E2179;
            finalized = false;
            overflow.Enabled = false;
        }

        /// <summary>
        /// Callers pass constant bit counts from 1 to 61. For example, RotateRight(1, 1) gives
        /// 0x8000000000000000.
        /// </summary>
        private ulong RotateRight(ulong value, int bits)
        {
            ulong result = value >> bits | value << 64 - bits;
            return result;
        }

        protected override byte[] HashFinal()
        {
            // Padding runs only on the first call after Initialize; the block and counts are
            // cleared afterwards.
            if (!finalized)
            {
                AddPadding();
                for (int i = 0; i < buffer.Length; i++)
                    buffer[i] = 0;
                bitCountLow = 0;
                bitCountHigh = 0;
                finalized = true;
            }
            // The output is 64 bytes here and 48 for Sha384Hash. Byte i is word i/8 shifted right
            // by 8*(7 - i%8), so byte 9 is bits 55..48 of hashState[1].
            HashValue = new byte[HashSizeValue / 8];
            for (int i = 0; i < HashValue.Length; i++)
                HashValue[i] = (byte)(hashState[i >> 3] >> ((7 - (i & 7)) << 3));
            byte[] result = HashValue;
            return result as byte[];
        }

        protected override void HashCore(byte[] data, int offset, int count)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            // Once overflow.Enabled is set, any bytes still left in count are not hashed.
            while (count > 0 && !overflow.Enabled)
            {
                count--;
                buffer[bufferPosition++] = data[offset++];
                // The low count is a ulong, so it wraps only after 2^61 bytes, carrying 1 into
                // bitCountHigh.
                bitCountLow += 8;
                if (bitCountLow == 0)
                {
                    bitCountHigh++;
                    if (bitCountHigh == 0)
                    {
                        overflow.Enabled = true;
                    }
                }
                if (bufferPosition == 128)
                {
                    ProcessBlock();
                }
            }
        }

        /// <summary>
        /// Compresses buffer into hashState and resets bufferPosition to 0; w is allocated fresh
        /// for each block.
        /// </summary>
        private void ProcessBlock()
        {
            ulong[] w = new ulong[80];
            ulong a, b, c, d, e, f, g, h, sigma0, sigma1, ch, maj, temp1, temp2;
            // Reads 16 big-endian 64-bit words; w[0] takes buffer[0] as its top byte and buffer[7]
            // as its bottom byte.
            for (int i = 0; i < 16; i++)
            {
                w[i] = (ulong)buffer[i * 8] << 56 & 0xFF00000000000000UL;
                w[i] |= (ulong)buffer[i * 8 + 1] << 48 & 0xFF000000000000UL;
                w[i] |= (ulong)buffer[i * 8 + 2] << 40 & 0xFF0000000000UL;
                w[i] |= (ulong)buffer[i * 8 + 3] << 32 & 0xFF00000000UL;
                // These shifts are done in int, so a byte of 0x80 or more shifted by 24 gives a
                // negative int that sign-extends when widened; the mask removes those extended
                // bits and keeps only the intended byte.
                w[i] |= (ulong)(buffer[i * 8 + 4] << 24) & 0xFF000000UL;
                w[i] |= (ulong)(buffer[i * 8 + 5] << 16) & 0xFF0000UL;
                w[i] |= (ulong)(buffer[i * 8 + 6] << 8) & 0xFF00UL;
                w[i] |= buffer[i * 8 + 7] & 0xFFUL;
            }
            // Extends the schedule to 80 words from w[i-16], w[i-7] and rotate/shift mixes of
            // w[i-15] and w[i-2]; all sums wrap modulo 2^64.
            for (int i = 16; i < 80; i++)
            {
                sigma0 = RotateRight(w[i - 15], 1) ^ RotateRight(w[i - 15], 8) ^ w[i - 15] >> 7;
                sigma1 = RotateRight(w[i - 2], 19) ^ RotateRight(w[i - 2], 61) ^ w[i - 2] >> 6;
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
            // 80 rounds with the same register shift as the 32-bit variant, using 64-bit rotations
            // and one constant per round.
            for (int i = 0; i < 80; i++)
            {
                sigma0 = RotateRight(a, 28) ^ RotateRight(a, 34) ^ RotateRight(a, 39);
                maj = a & b ^ a & c ^ b & c;
                temp2 = sigma0 + maj;
                sigma1 = RotateRight(e, 14) ^ RotateRight(e, 18) ^ RotateRight(e, 41);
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
            // Folds the round result into the chaining words modulo 2^64.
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
        /// Writes 0x80, zeros up to byte 112, then the 128-bit count, high word first and each word
        /// most significant byte first, and compresses the result.
        /// </summary>
        private void AddPadding()
        {
            // More than 111 bytes leave fewer than 17 free for the marker and the 16 count bytes.
            // At 120, bytes 120..127 take 0x80 and zeros and that block is compressed; a new block
            // then gets 112 zeros before the count.
            if (bufferPosition > 111)
            {
                buffer[bufferPosition++] = 128;
                while (bufferPosition < 128)
                    buffer[bufferPosition++] = 0;
                ProcessBlock();
                while (bufferPosition < 112)
                    buffer[bufferPosition++] = 0;
            }
            else
            {
                buffer[bufferPosition++] = 128;
                while (bufferPosition < 112)
                    buffer[bufferPosition++] = 0;
            }
            buffer[112] = (byte)(bitCountHigh >> 56);
            buffer[113] = (byte)(bitCountHigh >> 48);
            buffer[114] = (byte)(bitCountHigh >> 40);
            buffer[115] = (byte)(bitCountHigh >> 32);
            buffer[116] = (byte)(bitCountHigh >> 24);
            buffer[117] = (byte)(bitCountHigh >> 16);
            buffer[118] = (byte)(bitCountHigh >> 8);
            buffer[119] = (byte)bitCountHigh;
            buffer[120] = (byte)(bitCountLow >> 56);
            buffer[121] = (byte)(bitCountLow >> 48);
            buffer[122] = (byte)(bitCountLow >> 40);
            buffer[123] = (byte)(bitCountLow >> 32);
            buffer[124] = (byte)(bitCountLow >> 24);
            buffer[125] = (byte)(bitCountLow >> 16);
            buffer[126] = (byte)(bitCountLow >> 8);
            buffer[127] = (byte)bitCountLow;
            ProcessBlock();
        }

        /// <summary>
        /// 80 constants, one per round, indexed by the round number.
        /// </summary>
        public static ulong[] RoundConstants = {
            0x428A2F98D728AE22, 0x7137449123EF65CD, 0xB5C0FBCFEC4D3B2F, 0xE9B5DBA58189DBBC,
            0x3956C25BF348B538, 0x59F111F1B605D019, 0x923F82A4AF194F9B, 0xAB1C5ED5DA6D8118,
            0xD807AA98A3030242, 0x12835B0145706FBE, 0x243185BE4EE4B28C, 0x550C7DC3D5FFB4E2,
            0x72BE5D74F27B896F, 0x80DEB1FE3B1696B1, 0x9BDC06A725C71235, 0xC19BF174CF692694,
            0xE49B69C19EF14AD2, 0xEFBE4786384F25E3, 0x0FC19DC68B8CD5B5, 0x240CA1CC77AC9C65,
            0x2DE92C6F592B0275, 0x4A7484AA6EA6E483, 0x5CB0A9DCBD41FBD4, 0x76F988DA831153B5,
            0x983E5152EE66DFAB, 0xA831C66D2DB43210, 0xB00327C898FB213F, 0xBF597FC7BEEF0EE4,
            0xC6E00BF33DA88FC2, 0xD5A79147930AA725, 0x06CA6351E003826F, 0x142929670A0E6E70,
            0x27B70A8546D22FFC, 0x2E1B21385C26C926, 0x4D2C6DFC5AC42AED, 0x53380D139D95B3DF,
            0x650A73548BAF63DE, 0x766A0ABB3C77B2A8, 0x81C2C92E47EDAEE6, 0x92722C851482353B,
            0xA2BFE8A14CF10364, 0xA81A664BBC423001, 0xC24B8B70D0F89791, 0xC76C51A30654BE30,
            0xD192E819D6EF5218, 0xD69906245565A910, 0xF40E35855771202A, 0x106AA07032BBD1B8,
            0x19A4C116B8D2D0C8, 0x1E376C085141AB53, 0x2748774CDF8EEB99, 0x34B0BCB5E19B48A8,
            0x391C0CB3C5C95A63, 0x4ED8AA4AE3418ACB, 0x5B9CCA4F7763E373, 0x682E6FF3D6B2B8A3,
            0x748F82EE5DEFB2FC, 0x78A5636F43172F60, 0x84C87814A1F0AB72, 0x8CC702081A6439EC,
            0x90BEFFFA23631E28, 0xA4506CEBDE82BDE9, 0xBEF9A3F7B2C67915, 0xC67178F2E372532B,
            0xCA273ECEEA26619C, 0xD186B8C721C0C207, 0xEADA7DD6CDE0EB1E, 0xF57D4F7FEE6ED178,
            0x06F067AA72176FBA, 0x0A637DC5A2C898A6, 0x113F9804BEF90DAE, 0x1B710B35131C471B,
            0x28DB77F523047D84, 0x32CAAB7B40C72493, 0x3C9EBE0A15C9BEBC, 0x431D67C49C100D4C,
            0x4CC5D4BECB3E42B6, 0x597F299CFC657E2A, 0x5FCB6FAB3AD6FAEC, 0x6C44198C4A475817
        };
    }
}
