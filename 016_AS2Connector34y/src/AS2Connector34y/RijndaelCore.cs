/*
 * Implements the AES (Rijndael) block cipher with table lookups. The static constructor builds the
 * S-box and its inverse, four encryption and four decryption round tables, the round constants and
 * four tables for converting round keys. ExpandKey fills an encryption schedule and a matching
 * decryption schedule and returns the round count. EncryptBlock and DecryptBlock then transform
 * the first 16 bytes of a buffer in place, using those schedules and that count. Words are
 * big-endian, with the first byte in the top bits, and DecryptBlock needs the decryption schedule
 * because its inner round keys are pre-converted.
 */
namespace AS2Connector34y {
    internal sealed class RijndaelCore : AesCipher {
        private static uint[] Sbox;
        /// <summary>
        /// EncryptTable0 packs 2s, s, s, 3s from the top byte down, where s is the S-box output and
        /// the products are in GF(2^8). Tables 1 to 3 are the same word rotated right by 8, 16 and
        /// 24 bits, so one round column costs four lookups and four XORs.
        /// </summary>
        private static uint[] EncryptTable0;
        private static uint[] EncryptTable1;
        private static uint[] EncryptTable2;
        private static uint[] EncryptTable3;
        private static uint[] InverseSbox;
        /// <summary>
        /// DecryptTable0 packs 14t, 9t, 13t, 11t from the top byte down, for t = InverseSbox[x];
        /// tables 1 to 3 are its byte rotations.
        /// </summary>
        private static uint[] DecryptTable0;
        private static uint[] DecryptTable1;
        private static uint[] DecryptTable2;
        private static uint[] DecryptTable3;
        private static uint[] RoundConstants;
        /// <summary>
        /// KeyInverseTable[x] = DecryptTable[Sbox[x]], so the S-box cancels the inverse S-box
        /// inside DecryptTable and only the inverse column mixing remains; ExpandKey applies it to
        /// the middle round keys.
        /// </summary>
        private static uint[] KeyInverseTable0;
        private static uint[] KeyInverseTable1;
        private static uint[] KeyInverseTable2;
        private static uint[] KeyInverseTable3;

        /// <summary>
        /// Rotates right by one byte: 0x11223344 becomes 0x44112233.
        /// </summary>
        private static uint RotateRight8(uint value) {
            uint result = value << 24 | value >> 8;
            return result;
        }

        /// <summary>
        /// Doubles a byte in GF(2^8): shift left, keep 8 bits, and XOR 27 when the top bit was set.
        /// Example: 0x80 gives 0 ^ 27 = 27.
        /// </summary>
        private static uint XTime(uint value) {
            uint result = value << 1 & 255u ^ (uint)((value & 128u) != 0u ? 27 : 0);
            return result;
        }

        /// <summary>
        /// Multiplies by adding logarithms mod 255 and looking the sum up in powers; zero has no
        /// logarithm, so a zero factor returns 0 directly.
        /// </summary>
        private static uint GfMultiply(uint left, uint right, uint[] powers, uint[] logs) {
            uint result = (uint)(left != 0u && right != 0u ? (int)powers[(logs[left] + logs[right]) % 255u] : 0);
            return result;
        }

        /// <summary>
        /// Runs before any static member is used, so ExpandKey and the block functions always see
        /// complete tables.
        /// </summary>
        static RijndaelCore() {
            Sbox = new uint[256];
            EncryptTable0 = new uint[256];
            EncryptTable1 = new uint[256];
            EncryptTable2 = new uint[256];
            EncryptTable3 = new uint[256];
            InverseSbox = new uint[256];
            DecryptTable0 = new uint[256];
            DecryptTable1 = new uint[256];
            DecryptTable2 = new uint[256];
            DecryptTable3 = new uint[256];
            RoundConstants = new uint[10];
            KeyInverseTable0 = new uint[256];
            KeyInverseTable1 = new uint[256];
            KeyInverseTable2 = new uint[256];
            KeyInverseTable3 = new uint[256];
            uint index, value, temp;
            uint[] powers = new uint[256];
            uint[] logs = new uint[256];
            // value ^= XTime(value) multiplies by 3, so powers[i] is 3^i and logs is its inverse.
            // 3 cycles through all 255 nonzero values, so at index 255 value is back at 1, and
            // logs[1] ends as 255, which the mod 255 treats as 0. logs[0] stays 0 and is never
            // used, because zero is handled separately.
            for (index = 0u, value = 1u; index < 256u; index++) {
                powers[index] = value;
                logs[value] = index;
                value ^= XTime(value);
            }
            // Gives 1, 2, 4, 8, 16, 32, 64, 128, then 27 and 54 once the doubling wraps, each held
            // in the top byte.
            for (index = 0u, value = 1u; index < 10u; index++) {
                RoundConstants[index] = value << 24;
                value = XTime(value);
            }
            // Zero has no multiplicative inverse, so its entry and the matching inverse entry are
            // set directly.
            Sbox[0] = 99u;
            InverseSbox[99] = 0u;
            for (index = 1u; index < 256u; index++) {
                // powers[255 - logs[index]] is the inverse of index; the four one-bit left
                // rotations XORed in, plus 99, form the affine step. Example: index 1 has inverse
                // 1, giving 1^2^4^8^16 = 31, and 31 ^ 99 = 124.
                value = powers[255u - logs[index]];
                temp = value;
                temp = (temp << 1 | temp >> 7) & 255u;
                value ^= temp;
                temp = (temp << 1 | temp >> 7) & 255u;
                value ^= temp;
                temp = (temp << 1 | temp >> 7) & 255u;
                value ^= temp;
                temp = (temp << 1 | temp >> 7) & 255u;
                value ^= temp ^ 99u;
                Sbox[index] = value;
                // Filling InverseSbox in the same loop keeps the two tables exact inverses.
                InverseSbox[value] = index;
            }
            for (index = 0u; index < 256u; index++) {
                value = Sbox[index];
                // temp is 2s, so value ^ temp in the low byte is 3s.
                temp = XTime(value);
                EncryptTable0[index] = value ^ temp ^ value << 8 ^ value << 16 ^ temp << 24;
                EncryptTable1[index] = RotateRight8(EncryptTable0[index]);
                EncryptTable2[index] = RotateRight8(EncryptTable1[index]);
                EncryptTable3[index] = RotateRight8(EncryptTable2[index]);
                temp = InverseSbox[index];
                DecryptTable0[index] = GfMultiply(11u, temp, powers, logs) ^ GfMultiply(13u, temp, powers, logs) << 8 ^ GfMultiply(9u, temp, powers, logs) << 16 ^ GfMultiply(14u, temp, powers, logs) << 24;
                DecryptTable1[index] = RotateRight8(DecryptTable0[index]);
                DecryptTable2[index] = RotateRight8(DecryptTable1[index]);
                DecryptTable3[index] = RotateRight8(DecryptTable2[index]);
            }
            // This is a separate pass because it needs Sbox and all DecryptTables complete.
            for (index = 0u; index < 256u; index++) {
                KeyInverseTable0[index] = DecryptTable0[Sbox[index]];
                KeyInverseTable1[index] = DecryptTable1[Sbox[index]];
                KeyInverseTable2[index] = DecryptTable2[Sbox[index]];
                KeyInverseTable3[index] = DecryptTable3[Sbox[index]];
            }
        }

        /// <summary>
        /// Big-endian packing: bytes 01 02 03 04 become 0x01020304; offset + 3 must lie inside
        /// data.
        /// </summary>
        private static uint ReadUInt32BigEndian(byte[] data, System.Int32 offset) {
            uint result = (uint)data[offset] << 24 & 4278190080u | (uint)data[offset + 1] << 16 & 16711680u | (uint)data[offset + 2] << 8 & 65280u | data[offset + 3] & 255u;
            return result;
        }

        /// <summary>
        /// Writes the expanded schedule into encryptKeys, and into decryptKeys the same round keys
        /// in reverse order, with the inner ones converted by KeyInverseTable. Returns 10, 12 or 14
        /// rounds for 16, 24 or 32 byte keys. The 32-byte case writes up to index 63, so both
        /// arrays need 64 words.
        /// </summary>
        internal static System.Int32 ExpandKey(byte[] key, uint[] encryptKeys, uint[] decryptKeys) {
            System.Int32 round = 0;
            System.Int32 word = 0;
            System.Int32 output = 0;
            System.Int32 keyBits = key.Length * 8;
            System.Int32 rounds = 10;
            switch (keyBits) {
                case 128:
                rounds = 10;
                break;
                case 192:
                rounds = 12;
                break;
                case 256:
                rounds = 14;
                break;
            }
            // keyBits >> 5 is the key length in words: 4, 6 or 8.
            for (round = 0; round < keyBits >> 5; round++) {
                encryptKeys[round] = ReadUInt32BigEndian(key, round * 4);
            }
            switch (keyBits) {
                case 128:
                for (round = 0, word = 0; round < 10; round++, word += 4) {
                    // The group's first word takes the previous word rotated left one byte, passes
                    // it through Sbox, and XORs in the round constant and the word one group back;
                    // the other words chain by XOR. Ten groups of four write words 4..43, and word
                    // ends at 40.
                    encryptKeys[word + 4] = encryptKeys[word] ^ RoundConstants[round] ^ Sbox[encryptKeys[word + 3] >> 16 & 255u] << 24 ^ Sbox[encryptKeys[word + 3] >> 8 & 255u] << 16 ^ Sbox[encryptKeys[word + 3] & 255u] << 8 ^ Sbox[encryptKeys[word + 3] >> 24 & 255u];
                    encryptKeys[word + 5] = encryptKeys[word + 1] ^ encryptKeys[word + 4];
                    encryptKeys[word + 6] = encryptKeys[word + 2] ^ encryptKeys[word + 5];
                    encryptKeys[word + 7] = encryptKeys[word + 3] ^ encryptKeys[word + 6];
                }
                break;
                case 192:
                // Eight groups of six write words 6..53; 12 rounds use only up to word 51, and
                // word ends at 48, the start of the last round key.
                for (round = 0, word = 0; round < 8; round++, word += 6) {
                    encryptKeys[word + 6] = encryptKeys[word] ^ RoundConstants[round] ^ Sbox[encryptKeys[word + 5] >> 16 & 255u] << 24 ^ Sbox[encryptKeys[word + 5] >> 8 & 255u] << 16 ^ Sbox[encryptKeys[word + 5] & 255u] << 8 ^ Sbox[encryptKeys[word + 5] >> 24 & 255u];
                    encryptKeys[word + 7] = encryptKeys[word + 1] ^ encryptKeys[word + 6];
                    encryptKeys[word + 8] = encryptKeys[word + 2] ^ encryptKeys[word + 7];
                    encryptKeys[word + 9] = encryptKeys[word + 3] ^ encryptKeys[word + 8];
                    encryptKeys[word + 10] = encryptKeys[word + 4] ^ encryptKeys[word + 9];
                    encryptKeys[word + 11] = encryptKeys[word + 5] ^ encryptKeys[word + 10];
                }
                break;
                case 256:
                // Seven groups of eight write words 8..63, and word ends at 56, the last round
                // key.
                for (round = 0; round < 7; round++, word += 8) {
                    encryptKeys[word + 8] = encryptKeys[word] ^ RoundConstants[round] ^ Sbox[encryptKeys[word + 7] >> 16 & 255u] << 24 ^ Sbox[encryptKeys[word + 7] >> 8 & 255u] << 16 ^ Sbox[encryptKeys[word + 7] & 255u] << 8 ^ Sbox[encryptKeys[word + 7] >> 24 & 255u];
                    encryptKeys[word + 9] = encryptKeys[word + 1] ^ encryptKeys[word + 8];
                    encryptKeys[word + 10] = encryptKeys[word + 2] ^ encryptKeys[word + 9];
                    encryptKeys[word + 11] = encryptKeys[word + 3] ^ encryptKeys[word + 10];
                    // The 32-byte schedule adds a substitution with no rotation and no round
                    // constant in the middle of each group.
                    encryptKeys[word + 12] = encryptKeys[word + 4] ^ Sbox[encryptKeys[word + 11] >> 24 & 255u] << 24 ^ Sbox[encryptKeys[word + 11] >> 16 & 255u] << 16 ^ Sbox[encryptKeys[word + 11] >> 8 & 255u] << 8 ^ Sbox[encryptKeys[word + 11] & 255u];
                    encryptKeys[word + 13] = encryptKeys[word + 5] ^ encryptKeys[word + 12];
                    encryptKeys[word + 14] = encryptKeys[word + 6] ^ encryptKeys[word + 13];
                    encryptKeys[word + 15] = encryptKeys[word + 7] ^ encryptKeys[word + 14];
                }
                break;
            }
            // word points at the last round key, which becomes the first decryption key unchanged.
            decryptKeys[output++] = encryptKeys[word++];
            decryptKeys[output++] = encryptKeys[word++];
            decryptKeys[output++] = encryptKeys[word++];
            decryptKeys[output++] = encryptKeys[word++];
            // Each pass steps back 8 words: 4 to undo the previous copy's advance and 4 to reach
            // the previous round key. With 10 rounds this covers words 36 down to 4, each
            // converted so DecryptBlock can use the table form.
            for (round = 1; round < rounds; round++) {
                word -= 8;
                decryptKeys[output++] = KeyInverseTable0[encryptKeys[word] >> 24 & 255u] ^ KeyInverseTable1[encryptKeys[word] >> 16 & 255u] ^ KeyInverseTable2[encryptKeys[word] >> 8 & 255u] ^ KeyInverseTable3[encryptKeys[word] & 255u];
                word++;
                decryptKeys[output++] = KeyInverseTable0[encryptKeys[word] >> 24 & 255u] ^ KeyInverseTable1[encryptKeys[word] >> 16 & 255u] ^ KeyInverseTable2[encryptKeys[word] >> 8 & 255u] ^ KeyInverseTable3[encryptKeys[word] & 255u];
                word++;
                decryptKeys[output++] = KeyInverseTable0[encryptKeys[word] >> 24 & 255u] ^ KeyInverseTable1[encryptKeys[word] >> 16 & 255u] ^ KeyInverseTable2[encryptKeys[word] >> 8 & 255u] ^ KeyInverseTable3[encryptKeys[word] & 255u];
                word++;
                decryptKeys[output++] = KeyInverseTable0[encryptKeys[word] >> 24 & 255u] ^ KeyInverseTable1[encryptKeys[word] >> 16 & 255u] ^ KeyInverseTable2[encryptKeys[word] >> 8 & 255u] ^ KeyInverseTable3[encryptKeys[word] & 255u];
                word++;
            }
            // Key words 0..3 end the decryption schedule unchanged, just as the last round key
            // began it.
            word -= 8;
            decryptKeys[output++] = encryptKeys[word++];
            decryptKeys[output++] = encryptKeys[word++];
            decryptKeys[output++] = encryptKeys[word++];
            decryptKeys[output++] = encryptKeys[word++];
            return rounds;
        }

        /// <summary>
        /// The first loop loads four big-endian columns and XORs round key 0. Each of the rounds -
        /// 1 middle rounds does substitution, row shift and column mixing through the four tables,
        /// and the final round uses Sbox alone. keys and rounds must come from ExpandKey's
        /// encryptKeys and return value; 4 * (rounds + 1) key words are read.
        /// </summary>
        internal static void EncryptBlock(byte[] block, uint[] keys, System.Int32 rounds) {
            uint[] state = new uint[4];
            uint[] next = new uint[4];
            uint[] swap;
            System.Int32 keyIndex = 0;
            System.Int32 column = 0;
            System.Int32 offset = 0;
            for (column = 0; column < 4; column++) {
                state[column] = keys[keyIndex++] ^ ((uint)(block[offset++] << 24 & -16777216 | block[offset++] << 16 & 16711680 | block[offset++] << 8 & 65280) | block[offset++] & 255u);
            }
            for (System.Int32 round = 1; round < rounds; round++) {
                // Taking bits 24, 16, 8 and 0 from columns c, c+1, c+2 and c+3 (mod 4) performs
                // the row shift.
                next[0] = keys[keyIndex++] ^ EncryptTable0[state[0] >> 24 & 255u] ^ EncryptTable1[state[1] >> 16 & 255u] ^ EncryptTable2[state[2] >> 8 & 255u] ^ EncryptTable3[state[3] & 255u];
                next[1] = keys[keyIndex++] ^ EncryptTable0[state[1] >> 24 & 255u] ^ EncryptTable1[state[2] >> 16 & 255u] ^ EncryptTable2[state[3] >> 8 & 255u] ^ EncryptTable3[state[0] & 255u];
                next[2] = keys[keyIndex++] ^ EncryptTable0[state[2] >> 24 & 255u] ^ EncryptTable1[state[3] >> 16 & 255u] ^ EncryptTable2[state[0] >> 8 & 255u] ^ EncryptTable3[state[1] & 255u];
                next[3] = keys[keyIndex++] ^ EncryptTable0[state[3] >> 24 & 255u] ^ EncryptTable1[state[0] >> 16 & 255u] ^ EncryptTable2[state[1] >> 8 & 255u] ^ EncryptTable3[state[2] & 255u];
                // Swapping references avoids copying; after the loop, state holds the last middle
                // round's output.
                swap = next;
                next = state;
                state = swap;
            }
            // The last round has no column mixing, so shifted Sbox bytes replace the table
            // lookups.
            next[0] = keys[keyIndex++] ^ Sbox[state[0] >> 24 & 255u] << 24 ^ Sbox[state[1] >> 16 & 255u] << 16 ^ Sbox[state[2] >> 8 & 255u] << 8 ^ Sbox[state[3] & 255u];
            next[1] = keys[keyIndex++] ^ Sbox[state[1] >> 24 & 255u] << 24 ^ Sbox[state[2] >> 16 & 255u] << 16 ^ Sbox[state[3] >> 8 & 255u] << 8 ^ Sbox[state[0] & 255u];
            next[2] = keys[keyIndex++] ^ Sbox[state[2] >> 24 & 255u] << 24 ^ Sbox[state[3] >> 16 & 255u] << 16 ^ Sbox[state[0] >> 8 & 255u] << 8 ^ Sbox[state[1] & 255u];
            next[3] = keys[keyIndex++] ^ Sbox[state[3] >> 24 & 255u] << 24 ^ Sbox[state[0] >> 16 & 255u] << 16 ^ Sbox[state[1] >> 8 & 255u] << 8 ^ Sbox[state[2] & 255u];
            offset = 0;
            for (column = 0; column < 4; column++) {
                block[offset++] = (byte)(next[column] >> 24);
                block[offset++] = (byte)(next[column] >> 16);
                block[offset++] = (byte)(next[column] >> 8);
                block[offset++] = (byte)next[column];
            }
        }

        /// <summary>
        /// Uses the equivalent inverse cipher: with the converted decryptKeys, each middle round is
        /// DecryptTable lookups followed by a key XOR, the same shape as encryption. Given
        /// encryptKeys instead, it does not produce the plaintext.
        /// </summary>
        internal static void DecryptBlock(byte[] block, uint[] keys, System.Int32 rounds) {
            uint[] state = new uint[4];
            uint[] next = new uint[4];
            uint[] swap;
            System.Int32 keyIndex = 0;
            System.Int32 column = 0;
            System.Int32 offset = 0;
            for (column = 0; column < 4; column++) {
                state[column] = keys[keyIndex++] ^ ((uint)(block[offset++] << 24 & -16777216 | block[offset++] << 16 & 16711680 | block[offset++] << 8 & 65280) | block[offset++] & 255u);
            }
            for (System.Int32 round = 1; round < rounds; round++) {
                // Columns are taken as c, c+3, c+2, c+1, the reverse direction, to undo the row
                // shift.
                next[0] = keys[keyIndex++] ^ DecryptTable0[state[0] >> 24 & 255u] ^ DecryptTable1[state[3] >> 16 & 255u] ^ DecryptTable2[state[2] >> 8 & 255u] ^ DecryptTable3[state[1] & 255u];
                next[1] = keys[keyIndex++] ^ DecryptTable0[state[1] >> 24 & 255u] ^ DecryptTable1[state[0] >> 16 & 255u] ^ DecryptTable2[state[3] >> 8 & 255u] ^ DecryptTable3[state[2] & 255u];
                next[2] = keys[keyIndex++] ^ DecryptTable0[state[2] >> 24 & 255u] ^ DecryptTable1[state[1] >> 16 & 255u] ^ DecryptTable2[state[0] >> 8 & 255u] ^ DecryptTable3[state[3] & 255u];
                next[3] = keys[keyIndex++] ^ DecryptTable0[state[3] >> 24 & 255u] ^ DecryptTable1[state[2] >> 16 & 255u] ^ DecryptTable2[state[1] >> 8 & 255u] ^ DecryptTable3[state[0] & 255u];
                swap = next;
                next = state;
                state = swap;
            }
            next[0] = keys[keyIndex++] ^ InverseSbox[state[0] >> 24 & 255u] << 24 ^ InverseSbox[state[3] >> 16 & 255u] << 16 ^ InverseSbox[state[2] >> 8 & 255u] << 8 ^ InverseSbox[state[1] & 255u];
            next[1] = keys[keyIndex++] ^ InverseSbox[state[1] >> 24 & 255u] << 24 ^ InverseSbox[state[0] >> 16 & 255u] << 16 ^ InverseSbox[state[3] >> 8 & 255u] << 8 ^ InverseSbox[state[2] & 255u];
            next[2] = keys[keyIndex++] ^ InverseSbox[state[2] >> 24 & 255u] << 24 ^ InverseSbox[state[1] >> 16 & 255u] << 16 ^ InverseSbox[state[0] >> 8 & 255u] << 8 ^ InverseSbox[state[3] & 255u];
            next[3] = keys[keyIndex++] ^ InverseSbox[state[3] >> 24 & 255u] << 24 ^ InverseSbox[state[2] >> 16 & 255u] << 16 ^ InverseSbox[state[1] >> 8 & 255u] << 8 ^ InverseSbox[state[0] & 255u];
            offset = 0;
            for (column = 0; column < 4; column++) {
                block[offset++] = (byte)(next[column] >> 24);
                block[offset++] = (byte)(next[column] >> 16);
                block[offset++] = (byte)(next[column] >> 8);
                block[offset++] = (byte)next[column];
            }
        }
    }
}
