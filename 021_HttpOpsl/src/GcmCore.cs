using System;
using System.Security.Cryptography;

using MelmeTro;

namespace HttpOpsl
{
    /// <summary>
    /// Galois/Counter Mode over AES, driven through a ReceiveState in a fixed order: Initialize,
    /// ProcessIv, ProcessAad, ProcessData, FinalizeTag. State.Length records the phase: 0 for the
    /// IV, 1 for AAD and 2 for data.
    /// </summary>
    sealed internal class GcmCore : GcmAes
    {
        public GcmCore()
        {
        }

        /// <summary>
        /// Initializes arrays and variables in Galois/Counter Mode.
        /// </summary>
        /// <param name="state">State variables.</param>
        internal static void Initialize(ReceiveState state) {
            state.Block = new Byte[16];
            state.Digest = new Byte[16];
            state.Key = new Byte[16];
            state.Salt = new Byte[16];
            state.Counter = 0;
            state.Length = 0;
            state.Initialized = true;
            state.BitCount = 0;
            state.TotalBits = 0;
            state.Blocks = new UInt64[16];
            state.Schedule = new UInt64[16];
            state.Output = null;
            state.Limit = -1;
            // The multiplication tables depend on the AES key already in state.Words and
            // state.Offset, so the key schedule must be set before Initialize runs.
            InitializeTables(state);
        }

        /// <summary>
        /// Builds 16-entry nibble tables for multiplying by H, the encryption of an all-zero block.
        /// Blocks holds the low 64 bits of each entry and Schedule the high 64 bits.
        /// </summary>
        private static void InitializeTables(ReceiveState state)
        {
            Byte[] block = new Byte[16];
            AesCore.EncryptBlock(block, state.Words, state.Offset);
            UInt64 upper = ReadUInt32(block, 0);
            UInt64 lower = ReadUInt32(block, 4);
            UInt64 hashHigh = (upper << 32) | lower;
            upper = ReadUInt32(block, 8);
            lower = ReadUInt32(block, 12);
            UInt64 hashLow = (upper << 32) | lower;            
            
            // Index 8 holds H itself, and each lower power of two holds H shifted one more bit.
            // Entries 4, 2 and 1 hold H/x, H/x^2 and H/x^3 in GCM's reflected bit order.
            state.Blocks[8] = hashLow;
            state.Schedule[8] = hashHigh;

            for (Int32 i = 4; i > 0; i >>= 1)
            {
                // The constant is 0xE1000000, so shifting it left 32 gives 0xE1 in the top byte.
                // When the bit shifted out was 1, the reduction polynomial is folded back into the
                // top.
                UInt64 carry = (hashLow & 1) * 3774873600;
                hashLow = (hashHigh << 63) | (hashLow >> 1);
                hashHigh = (hashHigh >> 1) ^ (carry << 32);
                state.Blocks[i] = hashLow;
                state.Schedule[i] = hashHigh;
            }

            // Fills every other index as the XOR of its power-of-two parts, because multiplication
            // by H is linear. For example, entry 6 equals entry 4 XOR entry 2.
            for (Int32 i = 2  ; i <= 8; i *= 2)
            {
                hashLow = state.Blocks[i];
                hashHigh = state.Schedule[i];
                for (Int32 j = 0; j < i; j++)
                {
                    state.Blocks[i + j] = hashLow ^ state.Blocks[j];
                    state.Schedule[i + j] = hashHigh ^ state.Schedule[j];
                }
            }
        }

        /// <summary>
        /// Processes the initialization vector.
        /// </summary>
        /// <param name="state">State variables.</param>
        /// <param name="data">Initialization vector data.</param>
        public static void ProcessIv(ReceiveState state, byte[] data)
        {
            // The IV can only be fed before AAD or data has started.
            if (state.Length != 0)
            {
                throw new CryptographicException("Invalid call.");
            }

            if (state.Counter < 0 || state.Counter >= 16)
            {
                throw new CryptographicException("Invalid arguments.");
            }

            if (data == null)
            {
                data = new byte[0];
            }

            // Only an IV of exactly 12 bytes uses the direct counter form. A longer IV clears
            // Initialized so ProcessAad hashes it with GHASH instead.
            if ((data.Length + state.Counter) > 0xc)
            {
                state.Initialized = false;
            }

            Int32 k = 0;
            Int32 offset = 0;
            // When no partial block is pending, whole 16-byte blocks are absorbed directly. The
            // remaining bytes are buffered in Salt, with Counter as the fill position. BitCount
            // counts IV bits, 128 per block.
            if (state.Counter == 0)
            {
                Int32 m;
                for (k = 0; k < (data.Length & ~(16 - 1)); k += 16)
                {
                    for (m = 0; m < 16; m++)
                    {
                        state.Block[m] ^= data[k + m];
                    }
                    MultiplyH(state, state.Block);
                    state.BitCount += 0x80;
                }

                offset += k;
            }

            for (; k < data.Length; k++)
            {
                state.Salt[state.Counter] = data[offset];
                offset++;
                state.Counter++;
                if (state.Counter == 16)
                {
                    for (Int32 m = 0; m < 16; m++)
                    {
                        state.Block[m] ^= state.Salt[m];
                    }
                    MultiplyH(state, state.Block);
                    state.Counter = 0;
                    state.BitCount += 0x80;
                }
            }
        }

        /// <summary>
        /// The first call closes the IV phase and derives the initial counter block J0 in Digest,
        /// saving a copy in Key for the tag mask. Later calls only absorb more AAD, so AAD may
        /// arrive in pieces.
        /// </summary>
        public static void ProcessAad(ReceiveState state, byte[] data)
        {
            if (state.Counter > 16 || state.Counter < 0)
            {
                throw new CryptographicException("Invalid arguments.");
            }

            if (state.Length == 0)
            {
                // A 12-byte IV gives J0 as IV followed by 00 00 00 01. Any other length is GHASHed
                // with the pending bytes zero-padded, followed by a length block of 64 zero bits
                // and the IV bit length.
                if (state.Initialized && state.Counter == 12)
                {
                    Array.Copy(state.Salt, 0, state.Digest, 0, 12);
                    state.Digest[0xc] = 0;
                    state.Digest[0xd] = 0;
                    state.Digest[0xe] = 0;
                    state.Digest[0xf] = 1;
                }
                else
                {
                    Int32 k;
                    for (k = 0; k < state.Counter; k++)
                    {
                        state.Block[k] ^= state.Salt[k];
                    }
                    if (state.Counter > 0)
                    {
                        state.BitCount += (UInt64)(state.Counter * 8);
                        MultiplyH(state, state.Block);
                    }
                    for (k = 0; k < 8; k++)
                    {
                        state.Salt[k] = 0;
                    }
                    WriteUInt32((UInt32)(state.BitCount >> 32), state.Salt, 8);
                    WriteUInt32((UInt32)state.BitCount, state.Salt, 12);
                    for (k = 0; k < 16; k++)
                    {
                        state.Block[k] ^= state.Salt[k];
                    }
                    MultiplyH(state, state.Block);
                    Array.Copy(state.Block, 0, state.Digest, 0, 16);
                    // Block is reset so that GHASH over the AAD starts from zero, separate from
                    // the IV hash.
                    state.Block = new Byte[16];
                }

                Array.Copy(state.Digest, 0, state.Key, 0, 16);
                state.Salt = new Byte[16];
                state.Counter = 0;
                // BitCount is reused from here on to count AAD bits for the final length block.
                state.BitCount = 0;
                state.Length = 1;
            }

            if (state.Length != 1 || state.Counter >= 16)
            {
                throw new CryptographicException("Invalid arguments.");
            }

            if (data == null)
            {
                data = new byte[0];
            }

            Int32 index = 0;
            Int32 offset = 0;
            if (state.Counter == 0)
            {
                Int32 k;
                for (index = 0; index < (data.Length & ~(16 - 1)); index += 16)
                {
                    for (k = 0; k < 16; k++)
                    {
                        state.Block[k] ^= data[index + k];
                    }
                    MultiplyH(state, state.Block);
                    state.BitCount += 0x80;
                }
                offset += index;
            }
            for (; index < data.Length; index++)
            {
                // A partial AAD block is XORed straight into Block. Here Counter is the number of
                // bytes pending there.
                state.Block[state.Counter] ^= data[offset];
                offset++;
                state.Counter++;
                if (state.Counter == 16)
                {
                    MultiplyH(state, state.Block);
                    state.Counter = 0;
                    state.BitCount += 0x80;
                }
            }
        }

        /// <summary>
        /// With encrypt set, input is read and output written. Otherwise output holds the
        /// ciphertext and input receives the plaintext. GHASH always runs over output, which is the
        /// ciphertext either way. Output must be at least as long as input.
        /// </summary>
        public static void ProcessData(ReceiveState state, byte[] input, Byte[] output, Boolean encrypt)
        {
            if (state.Counter > 16 || state.Counter < 0)
            {
                throw new CryptographicException("Invalid arguments.");
            }

            if (state.Length == 1)
            {
                // The first data call pads and hashes any trailing AAD. It then moves J0 to J0+1
                // and encrypts it into Salt as the first keystream block, because J0 itself is
                // kept for the tag.
                if (state.Counter > 0)
                {
                    state.BitCount += (UInt64)(8 * state.Counter);
                    MultiplyH(state, state.Block);
                }
                IncrementCounter(state);
                Array.Copy(state.Digest, 0, state.Salt, 0, 16);
                AesCore.EncryptBlock(state.Salt, state.Words, state.Offset);
                state.Counter = 0;
                state.Length = 2;
            }

            if (state.Length != 2)
            {
                throw new CryptographicException("Invalid arguments.");
            }

            if (input == null)
            {
                input = new byte[0];
            }

            Int32 k = 0;

            if (state.Counter == 0)
            {
                Int32 m;
                if (encrypt)
                {
                    for (k = 0; k < (input.Length & ~(16 - 1)); k += 16)
                    {
                        for (m = 0; m < 16; m += 1)
                        {
                            output[k + m] = (Byte)(input[k + m] ^ state.Salt[m]);
                            state.Block[m] ^= output[k + m];
                        }
                        state.TotalBits += 0x80;
                        MultiplyH(state, state.Block);
                        IncrementCounter(state);
                        Array.Copy(state.Digest, 0, state.Salt, 0, 16);
                        AesCore.EncryptBlock(state.Salt, state.Words, state.Offset);
                    }
                }
                else
                {
                    for (k = 0; k < (input.Length & ~(16 - 1)); k += 16)
                    {
                        for (m = 0; m < 16; m++)
                        {
                            state.Block[m] ^= output[k + m];
                            input[k + m] = (Byte)(output[k + m] ^ state.Salt[m]);
                        }
                        state.TotalBits += 0x80;
                        MultiplyH(state, state.Block);
                        IncrementCounter(state);
                        Array.Copy(state.Digest, 0, state.Salt, 0, 16);
                        AesCore.EncryptBlock(state.Salt, state.Words, state.Offset);
                    }
                }
            }

            for (; k < input.Length; k++)
            {
                // A new keystream block is made only when the next byte needs one. A block used up
                // exactly at the end of a call stays unhashed until the next call or FinalizeTag.
                if (state.Counter == 16)
                {
                    state.TotalBits += 0x80;
                    MultiplyH(state, state.Block);
                    IncrementCounter(state);
                    Array.Copy(state.Digest, 0, state.Salt, 0, 16);
                    AesCore.EncryptBlock(state.Salt, state.Words, state.Offset);
                    state.Counter = 0;
                }

                if (encrypt)
                {
                    output[k] = (Byte)(input[k] ^ state.Salt[state.Counter]);
                }
                else
                {
                    input[k] = (Byte)(output[k] ^ state.Salt[state.Counter]);
                }
                state.Block[state.Counter++] ^= output[k];
            }
        }

        public static void FinalizeTag(ReceiveState state, Byte[] tag)
        {
            if (state.Counter > 16 || state.Counter < 0)
            {
                throw new CryptographicException("Invalid arguments.");
            }

            if (state.Length != 2)
            {
                throw new CryptographicException("Invalid arguments.");
            }

            // Hashes the last partial ciphertext block. The length block then carries the AAD bit
            // count in the high 64 bits and the ciphertext bit count in the low 64 bits.
            if (state.Counter > 0)
            {
                state.TotalBits += (UInt64)(8 * state.Counter);
                MultiplyH(state, state.Block);
            }

            WriteUInt32((UInt32)(state.BitCount >> 32), state.Salt, 0);
            WriteUInt32((UInt32)state.BitCount, state.Salt, 4);
            WriteUInt32((UInt32)(state.TotalBits >> 32), state.Salt, 8);
            WriteUInt32((UInt32)state.TotalBits, state.Salt, 12);
            for (Int32 k = 0; k < 16; k++)
            {
                state.Block[k] ^= state.Salt[k];
            }

            MultiplyH(state, state.Block);
            // The tag is the GHASH result XORed with E(K, J0), and may be cut short to tag.Length.
            // Resetting Length to 0 lets the state take a new IV.
            Array.Copy(state.Key, 0, state.Salt, 0, 16);
            AesCore.EncryptBlock(state.Salt, state.Words, state.Offset);
            for (Int32 k = 0; k < 16 && k < tag.Length; k++)
            {
                tag[k] = (Byte)(state.Salt[k] ^ state.Block[k]);
            }
            state.Length = 0;
        }
        
         /// <summary>
         /// Reads a big-endian 32-bit value. For example, the bytes 01 02 03 04 give 0x01020304.
         /// </summary>
         static UInt64 ReadUInt32(byte[] buffer, Int32 offset) {
            UInt64 x1 = ((UInt64)(buffer[offset] << 24) & 0xff000000) |
                (((UInt64)buffer[offset + 1] << 16) & 0xff0000) |
                (((UInt64)buffer[offset + 2] << 8) & 0xff00) |
                ((UInt64)buffer[offset + 3] & 0xff);

            return x1;
        }

        static void WriteUInt32(UInt32 value, byte[] buffer, int offset) {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        /// <summary>
        /// Multiplies block by H in GF(2^128) in place, four bits at a time using the nibble
        /// tables. It goes from the last byte to the first, low nibble then high nibble. Each 4-bit
        /// shift is reduced through ReductionTable.
        /// </summary>
        static void MultiplyH(ReceiveState state, byte[] block) {
            byte lowNibble = (byte)(block[15] & 0xf);

            UInt64 low = state.Blocks[lowNibble];
            UInt64 high = state.Schedule[lowNibble];
            UInt32 remainder;
            byte highNibble;

            for (Int32 i = 15; i >= 0; i--) {
                lowNibble = (byte)(block[i] & 0xf);
                highNibble = (byte)((block[i] & 0xff) >> 4);
                if (i != 15) {
                    remainder = (UInt32)(low & 0xf);
                    low = (high << 60) | (low >> 4);
                    high >>= 4;
                    high ^= ReductionTable[remainder] << 48;
                    low ^= state.Blocks[lowNibble];
                    high ^= state.Schedule[lowNibble];
                }
                remainder = (UInt32)(low & 0xf);
                low = (high << 60) | (low >> 4);
                high >>= 4;
                high ^= ReductionTable[remainder] << 48;
                
                low ^= state.Blocks[highNibble];
                high ^= state.Schedule[highNibble];
            }

            WriteUInt32((UInt32)(high >> 32), block, 0);
            WriteUInt32((UInt32)high, block, 4);
            WriteUInt32((UInt32)(low >> 32), block, 8);
            WriteUInt32((UInt32)low, block, 12);
        }

        /// <summary>
        /// Increments only the low 32 bits of the counter block, bytes 12 to 15, as a big-endian
        /// value that wraps. Limit is -1 by default, so the block cap stays off until a positive
        /// limit is set.
        /// </summary>
        static private void IncrementCounter(ReceiveState state)
        {
            if (state.Limit == 0)
            {
                throw new CryptographicException("Too many blocks.");
            }
            state.Limit--;

            for (Int32 i = 15; i >= 12; i--)
            {
                if ((++state.Digest[i] & 0xff) != 0)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Reduction terms for the four bits shifted out of the low end. They are placed in the top
        /// 16 bits of high, for example index 8 gives 0xE100.
        /// </summary>
        static UInt64[] ReductionTable = new UInt64[]
        {
            0, 0x1c20, 0x3840, 0x2460,
            0x7080, 0x6ca0, 0x48c0, 0x54e0,
            0xe100, 0xfd20, 0xd940, 0xc560,
            0x9180, 0x8da0, 0xa9c0, 0xb5e0
        };
    }
}
