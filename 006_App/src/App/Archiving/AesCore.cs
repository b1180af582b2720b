/*
 * Implements the AES block cipher on 16-byte blocks with 32-bit lookup tables that the static
 * constructor computes once from GF(2^8) arithmetic. ExpandKey turns a 16-, 24- or 32-byte key
 * into an encryption schedule and a matching decryption schedule, and returns the round count.
 * EncryptBlock and DecryptBlock then transform a block in place using one of those schedules and
 * that count. The tables are static and only read after construction, while each block call works
 * on its own local state arrays. Words are packed big-endian, with the first byte in the top bits.
 */
using System.Security.Cryptography;
namespace App.Archiving {
     internal sealed class AesCore: CipherCoreBase {
        /// <summary>
        /// Forward S-box, one byte per entry in the low 8 bits; the key schedule and the last
        /// encryption round use it directly.
        /// </summary>
        private static uint[] SBox;
        /// <summary>
        /// Te0..Te3 fuse SubBytes and MixColumns: Te0[b] packs (2·s, s, s, 3·s) for s = SBox[b],
        /// top byte first, and each later table is the one before it rotated right by 8 bits.
        /// </summary>
        private static uint[] Te0;
        
        private static uint[] Te1;
        
        private static uint[] Te2;
        
        private static uint[] Te3;
        
        /// <summary>
        /// Filled alongside SBox, so InvSBox[SBox[b]] equals b for every byte; the last decryption
        /// round uses it.
        /// </summary>
        private static uint[] InvSBox;
        
        /// <summary>
        /// Td0[b] packs (14·s, 9·s, 13·s, 11·s) for s = InvSBox[b], top byte first; Td1..Td3 are
        /// successive 8-bit right rotations.
        /// </summary>
        private static uint[] Td0;
        
        private static uint[] Td1;
        
        private static uint[] Td2;
        
        private static uint[] Td3;
        
        /// <summary>
        /// Entry i holds 2^i in GF(2^8) in the top byte (1, 2, 4, ..., 0x80, 0x1B, 0x36); ten
        /// entries cover the 10, 8 and 7 iterations of the three key-schedule loops.
        /// </summary>
        private static uint[] RoundConstants;
        
        /// <summary>
        /// KeyTd tables map b to Td[SBox[b]]; the S-box cancels, leaving only InvMixColumns, which
        /// ExpandKey applies to the middle decryption keys.
        /// </summary>
        private static uint[] KeyTd0;
        private static uint[] KeyTd1;
        private static uint[] KeyTd2;
        private static uint[] KeyTd3;
        /// <summary>
        /// Rotates a word right by one byte, e.g. 0xC66363A5 becomes 0xA5C66363.
        /// </summary>
        private static uint RotateRight8(uint 
                               value) {
            uint result = value << 24 | value >> 8;
            return result;
        }
        
        /// <summary>
        /// Doubles a byte in GF(2^8): shift left, keep 8 bits, XOR 27 if the top bit was set. So
        /// 0x57 gives 0xAE and 0x80 gives 0x1B.
        /// </summary>
        private static uint XTime(uint value) {
            uint result = value << 1 & 255 ^ (uint) ((value & 128)
                     != 0? 27: 0);
            return result;
        }
        
        /// <summary>
        /// Multiplies through the tables as exp[(log a + log b) mod 255]; zero has no logarithm, so
        /// a zero operand returns 0 before any lookup.
        /// </summary>
        private static uint GfMultiply(uint a, uint b, uint[] expTable, uint[] logTable) {
            uint result = (uint) ((a != 0) && (b 
                     != 0)? expTable[(logTable[a] + logTable[b]) % 255]: 0);
            return result;
        }
        /// <summary>
        /// Tables are built in dependency order: exp/log, round constants, S-boxes, round tables,
        /// then the key tables that read Td and SBox.
        /// </summary>
        static AesCore() {
            SBox = new uint[256];
            Te0 = new uint[256];
            Te1 = new uint[256];
            Te2 = new uint[256];
            Te3 = new uint[256];
            InvSBox = new uint[256];
            Td0 = new uint[256];
            Td1 = new uint[256];
            Td2 = new uint[256];
            Td3 = new uint[256];
            RoundConstants = new uint[10];
            KeyTd0 = new uint[256];
            KeyTd1 = new uint[256];
            KeyTd2 = new uint[256];
            KeyTd3 = new uint[256];
            uint i, x, t; 
            uint[] expTable = new uint[256];
            uint[] logTable = new uint[256];
            // x ^= XTime(x) multiplies by 3, which cycles through all 255 nonzero bytes. At i =
            // 255 x is 1 again, so logTable[1] ends as 255, which mod 255 acts as 0.
            for (i = 0, x = 1; i < 256; i++) {
                expTable[i] = x; 
                logTable[x] = i;
                x ^= XTime(x);
            }
            for (i = 0, x = 1; i < 10; i++) {
                RoundConstants[i] = x << 24;
                x = XTime(x);
            }
            // Zero has no inverse, so its entry is set here rather than by the loop.
            SBox[0] = 99;
            InvSBox[99] = 0;
            for (i = 1; i < 256; i++) {
                // The inverse of i is exp[255 - log i]; for i = 1 that is exp[0] = 1.
                x = expTable[(255 - logTable[i])];
                t = x;
                // Each step rotates t left one bit within the byte; the inverse XOR its four
                // rotations and 99 gives the S-box entry.
                t = ((t << 1) | (t >> 7)) & 255;
                x ^= t;
                t = ((t << 1) | (t >> 7)) & 255;
                x ^= t;
                t = ((t << 1) | (t >> 7)) & 255;
                x ^= t;
                t = ((t << 1) | (t >> 7)) & 255;
                x ^= t ^ 99;
                SBox[i] = x;
                InvSBox[x] = i;
            }
            for (i = 0; i < 256; i++) {
                x = SBox[i];
                // For i = 0: x = 0x63, t = 0xC6, so Te0[0] = 0xC66363A5, with the low byte 0x63 ^
                // 0xC6.
                t = XTime(x);
                Te0[i] = x ^ t ^ (x << 8) ^ (x << 16) ^ (t <<
                        24);
                Te1[i] = RotateRight8(Te0[i]);
                Te2[i] = RotateRight8(Te1[i]);
                Te3[i] = RotateRight8(Te2[i]);
                t = InvSBox[i];
                Td0[i] = GfMultiply(11, t, expTable, logTable) ^ (GfMultiply(13,
                        t, expTable, logTable) << 8) ^ (GfMultiply(9, 
                        t, expTable, logTable) << 16) ^ (GfMultiply(14,
                        t, expTable, logTable) << 24);
                Td1[i] = RotateRight8(Td0[i]);
                Td2[i] = RotateRight8(Td1[i]);
                Td3[i] = RotateRight8(Td2[i]);
            }
            for (i = 0; i < 256; i++) {
                KeyTd0[i] = Td0[SBox[i]];
                KeyTd1[i] = Td1[SBox[i]];
                KeyTd2[i] = Td2[SBox[i]];
                KeyTd3[i] = Td3[SBox[i]];
            }   
        }
        
        /// <summary>
        /// Big-endian read: bytes 01 02 03 04 give 0x01020304; offset + 3 must be inside the array.
        /// </summary>
        private static uint ReadUInt32(byte[] data, int offset) {
            uint result = (uint)  data[offset] << 24 & 0xff000000 |
                     (uint)  data[offset + 1] << 16 & 0x00ff0000 |
                     (uint)  data[offset + 2] << 8 & 0x0000ff00 |
                     (uint)  data[offset + 3] & 0x000000ff;
            return result;
        }
        /// <summary>
        /// Returns 10, 12 or 14 rounds for 16-, 24- or 32-byte keys. Both arrays need 64 words,
        /// because the 192- and 256-bit loops write past the 4·(rounds+1) words the ciphers read,
        /// up to index 53 and 63.
        /// </summary>
        internal static int ExpandKey(byte[] key, uint[] encKeys, uint[] decKeys) {
            int i = 0, k = 0, d = 0, bits = key.Length * 8, rounds = 10;
            switch (bits) {
                case 128: rounds = 10; break;
                case 192: rounds = 12; break;
                case 256: rounds = 14; break;
            }
            // The key supplies the first 4, 6 or 8 words.
            for (i = 0; i < (bits >> 5);  i++) { 
                encKeys[i] = ReadUInt32(key, i * 4);
            }
            switch (bits) {
                case 128:
                    for (i = 0, k = 0; i < 10;  i++, k += 4) { 
                       // The previous word is rotated left one byte (note the 16, 8, 0, 24 index
                       // order) and substituted, then XORed with a round constant and the word one
                       // key-length back; the rest of the group chains by XOR.
                       encKeys[k + 4] = encKeys[k] ^ RoundConstants[i] ^ (SBox[(encKeys[k + 3] >> 16) & 0xff] << 24) ^
                                              (SBox[(encKeys[k + 3] >> 8) & 0xff] << 16) ^
                                              (SBox[encKeys[k + 3] & 0xff] << 8) ^
                                              (SBox[(encKeys[k + 3] >> 24) & 0xff]);
                       encKeys[k + 5] = encKeys[k + 1] ^ encKeys[k + 4];
                       encKeys[k + 6] = encKeys[k + 2] ^ encKeys[k + 5];
                       encKeys[k + 7] = encKeys[k + 3] ^ encKeys[k + 6];
                    }
                    break;
                case 192:
                    for (i = 0, k = 0; i < 8;  i++, k += 6) { 
                       encKeys[k + 6] = encKeys[k] ^ RoundConstants[i] ^ (SBox[(encKeys[k + 5] >> 16) & 0xff] << 24) ^
                                               (SBox[(encKeys[k + 5] >> 8) & 0xff] << 16) ^
                                               (SBox[encKeys[k + 5] & 0xff] << 8) ^
                                               (SBox[(encKeys[k + 5] >> 24) & 0xff]);
                       encKeys[k + 7] = encKeys[k + 1] ^ encKeys[k + 6];
                       encKeys[k + 8] = encKeys[k + 2] ^ encKeys[k + 7];
                       encKeys[k + 9] = encKeys[k + 3] ^ encKeys[k + 8];
                       encKeys[k + 10] = encKeys[k + 4] ^ encKeys[k + 9];
                       encKeys[k + 11] = encKeys[k + 5] ^ encKeys[k + 10];
                    }
                    break;
                case 256:
                    // k is still 0 from its declaration.
                    for (i = 0; i < 7;  i++, k += 8) {
                       encKeys[k + 8] = encKeys[k] ^ RoundConstants[i] ^ (SBox[(encKeys[k + 7] >> 16) & 0xff] << 24) ^
                                               (SBox[(encKeys[k + 7] >> 8) & 0xff] << 16) ^
                                               (SBox[encKeys[k + 7] & 0xff] << 8) ^
                                               (SBox[(encKeys[k + 7] >> 24) & 0xff]);
                       encKeys[k + 9] = encKeys[k + 1] ^ encKeys[k + 8];
                       encKeys[k + 10] = encKeys[k + 2] ^ encKeys[k + 9];
                       encKeys[k + 11] = encKeys[k + 3] ^ encKeys[k + 10];
                       // The 256-bit schedule substitutes the middle word of each group without
                       // rotation or a round constant.
                       encKeys[k + 12] = encKeys[k + 4] ^ (SBox[(encKeys[k + 11] >> 24) & 0xff] << 24) ^
                                               (SBox[(encKeys[k + 11] >> 16) & 0xff] << 16) ^
                                               (SBox[(encKeys[k + 11] >> 8) & 0xff] << 8) ^
                                               (SBox[encKeys[k + 11] & 0xff]);
                       encKeys[k + 13] = encKeys[k + 5] ^ encKeys[k + 12];
                       encKeys[k + 14] = encKeys[k + 6] ^ encKeys[k + 13];
                       encKeys[k + 15] = encKeys[k + 7] ^ encKeys[k + 14];
                    }
                    break;
            }
            // k is at the last round key (40, 48 or 56), so decryption starts with the final
            // encryption key and walks the schedule in reverse.
            decKeys[d++] = encKeys[k++]; 
            decKeys[d++] = encKeys[k++]; 
            decKeys[d++] = encKeys[k++]; 
            decKeys[d++] = encKeys[k++]; 
            // Each pass steps k back 8 after it advanced 4, so it reads the previous round key and
            // passes it through InvMixColumns. That lets DecryptBlock reuse the table-round
            // layout. For 128-bit keys it reads 36..39 first and 4..7 last.
            for (i = 1; i < rounds; i++) {
                k -= 8;
                decKeys[d++] = (KeyTd0[((encKeys[k] >> 24) & 0xff)] ^
                         KeyTd1[((encKeys[k] >> 16) & 0xff)] ^
                         KeyTd2[((encKeys[k] >> 8) & 0xff)] ^
                         KeyTd3[(encKeys[k] & 0xff)]);          
                k++;
                decKeys[d++] = (KeyTd0[((encKeys[k] >> 24) & 0xff)] ^
                         KeyTd1[((encKeys[k] >> 16) & 0xff)] ^
                         KeyTd2[((encKeys[k] >> 8) & 0xff)] ^
                         KeyTd3[(encKeys[k] & 0xff)]);          
                k++;
                decKeys[d++] = (KeyTd0[((encKeys[k] >> 24) & 0xff)] ^
                         KeyTd1[((encKeys[k] >> 16) & 0xff)] ^
                         KeyTd2[((encKeys[k] >> 8) & 0xff)] ^
                         KeyTd3[(encKeys[k] & 0xff)]);          
                k++;
                decKeys[d++] = (KeyTd0[((encKeys[k] >> 24) & 0xff)] ^
                         KeyTd1[((encKeys[k] >> 16) & 0xff)] ^
                         KeyTd2[((encKeys[k] >> 8) & 0xff)] ^
                         KeyTd3[(encKeys[k] & 0xff)]);          
                k++;
            }
            // This brings k to 0, so round key 0 is copied unmixed as the last decryption key.
            k -= 8;
            decKeys[d++] = encKeys[k++]; 
            decKeys[d++] = encKeys[k++]; 
            decKeys[d++] = encKeys[k++]; 
            decKeys[d++] = encKeys[k++]; 
            
            return rounds;
        }
    
        /// <summary>
        /// Needs an encryption schedule of 4·(rounds+1) words and a block of at least 16 bytes.
        /// Middle rounds are table lookups; the last uses SBox alone because it has no MixColumns.
        /// </summary>
        internal static void EncryptBlock(byte[] block, uint[] keys, int rounds) {
            uint[] state = new uint[4];
            uint[] temp = new uint[4];
            uint[] swap;
            int keyIndex = 0, round = 0, pos = 0;
            // The block is loaded as four big-endian columns XORed with round key 0.
            for (round = 0; round < 4;  round++) {
                state[round] = keys[keyIndex++] ^ ((uint) ((block[pos++] << 24 & 0xff000000) |
                                        (block[pos++] << 16 & 0x00ff0000) |
                                        (block[pos++] << 8 &0x0000ff00)) |
                                         (uint) (block[pos++] & 0x000000ff));
            } 
            for (round = 1; round < rounds;  round++) {
                // Column c takes rows 0 to 3 from columns c, c+1, c+2 and c+3 (mod 4), which is
                // ShiftRows.
                temp[0] = keys[keyIndex++] ^ (Te0[(state[0] >> 24) & 0xff] ^ 
                                                 Te1[(state[1] >> 16) & 0xff] ^
                                                 Te2[(state[2] >> 8) & 0xff] ^
                                                 Te3[state[3] & 0xff]);
                temp[1] = keys[keyIndex++] ^ (Te0[(state[1] >> 24) & 0xff] ^ 
                                                 Te1[(state[2] >> 16) & 0xff] ^
                                                 Te2[(state[3] >> 8) & 0xff] ^
                                                 Te3[state[0] & 0xff]);
                temp[2] = keys[keyIndex++] ^ (Te0[(state[2] >> 24) & 0xff] ^ 
                                                 Te1[(state[3] >> 16) & 0xff] ^
                                                 Te2[(state[0] >> 8) & 0xff] ^
                                                 Te3[state[1] & 0xff]);
                temp[3] = keys[keyIndex++] ^ (Te0[(state[3] >> 24) & 0xff] ^ 
                                                 Te1[(state[0] >> 16) & 0xff] ^
                                                 Te2[(state[1] >> 8) & 0xff] ^
                                                 Te3[state[2] & 0xff]);
                // Swapping references makes temp the new state and recycles the old array as
                // scratch without copying.
                swap = temp; temp = state; state = swap;                              
            } 
            // Substituted bytes are shifted back into their own row position before the last round
            // key.
            temp[0] = keys[keyIndex++] ^ (SBox[(state[0] >> 24) & 0xff] << 24 ^
                                              SBox[(state[1]  >> 16) & 0xff] << 16 ^
                                              SBox[(state[2] >> 8) & 0xff] << 8 ^
                                              SBox[state[3] & 0xff]);
            temp[1] = keys[keyIndex++] ^ (SBox[(state[1] >> 24) & 0xff] << 24 ^
                                              SBox[(state[2]  >> 16) & 0xff] << 16 ^
                                              SBox[(state[3] >> 8) & 0xff] << 8 ^
                                              SBox[state[0] & 0xff]);
            temp[2] = keys[keyIndex++] ^ (SBox[(state[2] >> 24) & 0xff] << 24 ^
                                              SBox[(state[3]  >> 16) & 0xff] << 16 ^
                                              SBox[(state[0] >> 8) & 0xff] << 8 ^
                                              SBox[state[1] & 0xff]);
            temp[3] = keys[keyIndex++] ^ (SBox[(state[3] >> 24) & 0xff] << 24 ^
                                              SBox[(state[0]  >> 16) & 0xff] << 16 ^
                                              SBox[(state[1] >> 8) & 0xff] << 8 ^  
                                              SBox[state[2] & 0xff]);
            for (round = 0, pos = 0; round < 4;  round++) {
                block[pos++] = (byte) (temp[round] >> 24);
                block[pos++] = (byte) (temp[round] >> 16); 
                block[pos++] = (byte) (temp[round] >> 8); 
                block[pos++] = (byte) temp[round]; 
            }
        }
        
        /// <summary>
        /// Takes the decryption schedule from ExpandKey, so its middle keys are already mixed. Rows
        /// shift the other way: column c reads columns c, c+3, c+2, c+1.
        /// </summary>
        internal static void DecryptBlock(byte[] block, uint[] keys, int rounds) {
            uint[] state = new uint[4];
            uint[] temp = new uint[4];
            uint[] swap;
            int keyIndex = 0, round = 0, pos = 0;
            for (round = 0; round < 4;  round++) {
                state[round] = keys[keyIndex++] ^ ((uint) ((block[pos++] << 24 & 0xff000000) |
                                        (block[pos++] << 16 & 0x00ff0000) |
                                        (block[pos++] << 8 &0x0000ff00)) |
                                         (uint) (block[pos++] & 0x000000ff));
            } 
            for (round = 1; round < rounds;  round++) {
                temp[0] = keys[keyIndex++] ^ (Td0[(state[0] >> 24) & 0xff] ^ 
                                                 Td1[(state[3] >> 16) & 0xff] ^
                                                 Td2[(state[2] >> 8) & 0xff] ^
                                                 Td3[state[1] & 0xff]);
                temp[1] = keys[keyIndex++] ^ (Td0[(state[1] >> 24) & 0xff] ^ 
                                                 Td1[(state[0] >> 16) & 0xff] ^
                                                 Td2[(state[3] >> 8) & 0xff] ^
                                                 Td3[state[2] & 0xff]);
                temp[2] = keys[keyIndex++] ^ (Td0[(state[2] >> 24) & 0xff] ^ 
                                                 Td1[(state[1] >> 16) & 0xff] ^
                                                 Td2[(state[0] >> 8) & 0xff] ^
                                                 Td3[state[3] & 0xff]);
                temp[3] = keys[keyIndex++] ^ (Td0[(state[3] >> 24) & 0xff] ^ 
                                                 Td1[(state[2] >> 16) & 0xff] ^
                                                 Td2[(state[1] >> 8) & 0xff] ^
                                                 Td3[state[0] & 0xff]);
                swap = temp; temp = state; state = swap;                              
            } 
            // No InvMixColumns here, matching the unmixed final words of the schedule.
            temp[0] = keys[keyIndex++] ^ (InvSBox[(state[0] >> 24) & 0xff] << 24 ^
                                              InvSBox[(state[3]  >> 16) & 0xff] << 16 ^
                                              InvSBox[(state[2] >> 8) & 0xff] << 8 ^
                                              InvSBox[state[1] & 0xff]);
            temp[1] = keys[keyIndex++] ^ (InvSBox[(state[1] >> 24) & 0xff] << 24 ^
                                              InvSBox[(state[0]  >> 16) & 0xff] << 16 ^
                                              InvSBox[(state[3] >> 8) & 0xff] << 8 ^
                                              InvSBox[state[2] & 0xff]);
            temp[2] = keys[keyIndex++] ^ (InvSBox[(state[2] >> 24) & 0xff] << 24 ^
                                              InvSBox[(state[1]  >> 16) & 0xff] << 16 ^
                                              InvSBox[(state[0] >> 8) & 0xff] << 8 ^
                                              InvSBox[state[3] & 0xff]);
            temp[3] = keys[keyIndex++] ^ (InvSBox[(state[3] >> 24) & 0xff] << 24 ^
                                              InvSBox[(state[2]  >> 16) & 0xff] << 16 ^
                                              InvSBox[(state[1] >> 8) & 0xff] << 8 ^  
                                              InvSBox[state[0] & 0xff]);
            for (round = 0, pos = 0; round < 4;  round++) {
                block[pos++] = (byte) (temp[round] >> 24);
                block[pos++] = (byte) (temp[round] >> 16); 
                block[pos++] = (byte) (temp[round] >> 8); 
                block[pos++] = (byte) temp[round]; 
            }
        }
    }
}
