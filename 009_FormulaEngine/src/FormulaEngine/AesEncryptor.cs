using System;
using System.Security.Cryptography;

namespace FormulaEngine {
    /// <summary>
    /// Encryption transform for the AES algorithm.
    /// </summary>
    internal sealed class AesEncryptor : BlockCipherBase {
        /// <summary>Expanded encryption key.</summary>
        private uint[] keySchedule = new uint[64];

        /// <summary>Number of rounds.</summary>
        private int rounds = 10;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="key">Encryption key.</param>
        /// <param name="iv">Initialization vector.</param>
        /// <param name="cipherMode">Cipher mode.</param>
        /// <param name="paddingMode">Padding mode.</param>
        internal AesEncryptor (byte[] key, byte[] iv, CipherMode cipherMode, PaddingMode paddingMode)
            : base (iv, 16, 16, cipherMode, paddingMode) {
            // ExpandKey always fills both schedules. Only the encryption schedule is kept here,
            // and the third array is scratch. 64 words is enough because a 32-byte key writes up
            // to index 63.
            rounds = ManagedAes.ExpandKey (key, keySchedule, new uint[64]);
            reusable = true;
            multipleBlocks = true;
        }

        /// <summary>
        /// AES encryption of the current block.
        /// </summary>
        protected override void EncryptBlock () {
            ManagedAes.EncryptBlocks (buffer, keySchedule, rounds);
        }
    }
    /// <summary>
    /// Decryption transform for the AES algorithm.
    /// </summary>
    internal sealed class AesDecryptor : BlockDecryptTransform {
        /// <summary>Expanded key.</summary>
        private uint[] keySchedule = new uint[64];

        /// <summary>Number of rounds.</summary>
        private int rounds = 10;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="key">Decryption key.</param>
        /// <param name="iv">Initialization vector.</param>
        /// <param name="cipherMode">Cipher mode.</param>
        /// <param name="paddingMode">Padding mode.</param>
        internal AesDecryptor (byte[] key, byte[] iv, CipherMode cipherMode, PaddingMode paddingMode)
            : base (iv, 16, 16, cipherMode, paddingMode) {
            // CFB and OFB decrypt by running the forward cipher, so they keep the encryption
            // schedule. Other modes keep the inverse schedule written to the third argument.
            if (mode == CipherMode.CFB || mode == CipherMode.OFB) {
                rounds = ManagedAes.ExpandKey (key, keySchedule, new uint[64]);
            } else {
                rounds = ManagedAes.ExpandKey (key, new uint[64], keySchedule);
            }
            reusable = true;
            multipleBlocks = true;
        }

        /// <summary>
        /// AES decryption of the current block.
        /// </summary>
        protected override void DecryptBlock () {
            // Must pick the same direction as the constructor, or the block runs with the wrong
            // schedule.
            if (mode == CipherMode.CFB || mode == CipherMode.OFB) {
                ManagedAes.EncryptBlocks (buffer, keySchedule, rounds);
            } else {
                ManagedAes.DecryptBlocks (buffer, keySchedule, rounds);
            }
        }
    }
    /// <summary>
    /// Implements the AES algorithm itself.
    /// </summary>
    internal sealed class ManagedAes : AesCipher {
        // Substitution box.
        private static uint[] sbox;

        // Round table for encryption.
        private static uint[] encTable0;

        // Round table for encryption.
        private static uint[] encTable1;

        // Round table for encryption.
        private static uint[] encTable2;

        // Round table for encryption.
        private static uint[] encTable3;

        // Inverse substitution box.
        private static uint[] invSbox;

        // Round table for decryption.
        private static uint[] decTable0;

        // Round table for decryption.
        private static uint[] decTable1;

        // Round table for decryption.
        private static uint[] decTable2;

        // Round table for decryption.
        private static uint[] decTable3;

        // Round constants used during expansion.
        private static uint[] roundConstants;

        // Table for building the decryption key schedule.
        private static uint[] keyTable0;

        // Table for building the decryption key schedule.
        private static uint[] keyTable1;

        // Table for building the decryption key schedule.
        private static uint[] keyTable2;

        // Table for building the decryption key schedule.
        private static uint[] keyTable3;

        // Constructor.
        static ManagedAes () {
            // Tables are built once, before the class is first used. Each 32-bit entry carries one
            // byte result per lane.
            sbox = new uint[(1 << 8)];
            roundConstants = new uint[10];
            encTable0 = new uint[(1 << 8)];
            encTable1 = new uint[(1 << 8)];
            encTable2 = new uint[(1 << 8)];
            encTable3 = new uint[(1 << 8)];
            invSbox = new uint[(1 << 8)];
            decTable0 = new uint[(1 << 8)];
            decTable1 = new uint[(1 << 8)];
            decTable2 = new uint[(1 << 8)];
            decTable3 = new uint[(1 << 8)];
            keyTable0 = new uint[(1 << 8)];
            keyTable1 = new uint[(1 << 8)];
            keyTable2 = new uint[(1 << 8)];
            keyTable3 = new uint[(1 << 8)];
            uint i;
            uint value;
            uint temp;
            uint[] alog = new uint[(1 << 8)];
            uint[] log = new uint[(1 << 8)];
            // Start of code to populate Substitution lookup tables.
            for (i = 0, value = 1; i < (1 << 8); ++i) {
                alog[i] = value;
                log[value] = i;
                value ^= Xtime (value);
            }

            // Calculations for Round constants.
            for (i = 0, value = 1; i < 10; ++i) {
                // Round constants are successive doublings from 1, placed in the top byte so they
                // XOR into a key word's first byte.
                roundConstants[i] = value << 24;
                value = Xtime (value);
            }

            // We Start At 0x63, the sbox[0] lookup will have to be done manually.
            sbox[0] = 0x63;
            invSbox[0x63] = 0;

            for (i = 1; i < (1 << 8); ++i) {
                // alog[255 - log[i]] is the multiplicative inverse of i, since the exponents sum
                // to 255 and 3^255 is 1. The four rotate-and-XOR steps that follow, plus the
                // constant, form the affine step.
                value = alog[0xFF - log[i]];
                temp = value;
                temp = ((temp << 1) | (temp >> 7)) & 0xFF;
                value ^= temp;

                temp = ((temp << 1) | (temp >> 7)) & 0xFF;
                value ^= temp;

                temp = ((temp << 1) | (temp >> 7)) & 0xFF;
                value ^= temp;

                temp = ((temp << 1) | (temp >> 7)) & 0xFF;
                value = value ^ temp ^ 0x63;

                // Build sbox
                sbox[i] = value;
                invSbox[value] = i;
            }

            // Fill each entry in the trans box.
            for (i = 0; i < (1 << 8); ++i) {
                value = sbox[i];
                temp = Xtime (value);

                // Used for encrypting
                encTable0[i] = value ^ temp ^ (value << 8) ^ (value << 16) ^ (temp << 24);

                encTable1[i] = RotateRight8 (encTable0[i]);
                encTable2[i] = RotateRight8 (encTable1[i]);
                encTable3[i] = RotateRight8 (encTable2[i]);

                // For decrypting
                temp = invSbox[i];
                // Same packing for the inverse column mix, applied after inverse substitution.
                // Coefficients run 0xE, 0x9, 0xD, 0xB from top byte to low byte.
                decTable0[i] = Multiply (0xB, temp, alog, log) ^ (Multiply (0xD, temp, alog, log) <<
                    8) ^ (Multiply (0x9, temp, alog, log) << 16 ) ^
                    (Multiply (0xE, temp, alog, log) << 24);
                decTable1[i] = RotateRight8 (decTable0[i]);
                decTable2[i] = RotateRight8 (decTable1[i]);
                decTable3[i] = RotateRight8 (decTable2[i]);
            }

            // decTable already applies invSbox, so indexing it with sbox[i] cancels the
            // substitution and leaves only the inverse column mix of byte i. ExpandKey uses these
            // tables for the round keys.
            for (i = 0; i < (1 << 8); ++i) {
                keyTable0[i] = decTable0[sbox[i]];
                keyTable1[i] = decTable1[sbox[i]];
                keyTable2[i] = decTable2[sbox[i]];
                keyTable3[i] = decTable3[sbox[i]];
            }
            // End of code to populate Substitution lookup tables.
        }

        /// <summary>
        /// Rotates 32-bit quantity by 8 bits.
        /// </summary>
        /// <param name="value">Value to rotate.</param>
        /// <returns>Rotated value.</returns>
        private static uint RotateRight8 (uint value) {
            uint result = (value << 24) | (value >> 8);
            return result;
        }

        /// <summary>
        /// Multiplies a byte by two in the AES field.
        /// </summary>
        /// <param name="value">Value to multiply.</param>
        /// <returns>Multiplied value.</returns>
        private static uint Xtime (uint value) {
            // Doubles a byte. When the top bit falls out, XOR with 0x1b keeps the result in the
            // field, so 0x80 becomes 0x1b.
            uint result = ((value << 1) & 0xff) ^ ((value & 0x80) != 0 ? (uint) 0x1b : (uint) 0);
            return result;
        }

        /// <summary>
        /// Multiplies two values in the AES field using logarithm tables.
        /// </summary>
        /// <param name="a">One of the values to multiply.</param>
        /// <param name="b">One of the values to multiply.</param>
        /// <param name="alog">Array containing exponential values.</param>
        /// <param name="log">Array containing logarithm values.</param>
        /// <returns>The product.</returns>
        private static uint Multiply (uint a, uint b, uint[] alog, uint[] log) {
            // Zero has no logarithm, so a zero factor yields 0. Otherwise the logarithms add
            // modulo 255.
            uint result = (uint) (a != 0 && b != 0 ? (int) alog[(int) ((log[(int) (a)] + log[(int) (b)]) % 255)] : 0);
            return result;
        }

        /// <summary>
        /// Rearranges bytes into 32-bit quantities.
        /// </summary>
        /// <param name="bytes">Byte array.</param>
        /// <param name="offset">Starting offset.</param>
        /// <returns>Byte array converted to 32-bit values.</returns>
        private static uint ReadWord (byte[] bytes, int offset) {
            // Big-endian: the first byte becomes the most significant.
            uint word = (((uint) bytes[offset] << 24) & 0xFF000000) |
                (((uint) bytes[offset + 1] << 16) & 0x00FF0000) |
                (((uint) bytes[offset + 2] <<  8) & 0x0000FF00) |
                (((uint) bytes[offset + 3]) & 0x000000FF);
            return word;
        }

        /// <summary>
        /// Expands the key for AES encryption and decryption.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="words">Array receiving the encryption key schedule.</param>
        /// <param name="decryptionKeys">Array receiving the decryption key schedule.</param>
        /// <returns>Number of rounds.</returns>
        internal static int ExpandKey (byte[] key, uint[] words, uint[] decryptionKeys) {
            int i = 0;
            int w = 0;
            int k = 0;

            // Keys of 16, 24 or 32 bytes give 10, 12 or 14 rounds. Other lengths match no case in
            // either switch.
            int keyBits = key.Length * 8;
            int rounds = 10;

            switch (keyBits) {
                case (128): rounds = 10; break;
                case (192): rounds = 12; break;
                case (256): rounds = 14; break;
            }

            // Convert bytes to 32 bit values.
            for (i = 0; i < (keyBits >> 5); ++i) {
                words[i] = ReadWord (key, i * 4);
            }
            // Each case writes at least 4·(rounds+1) words: 44 for 128 bits, 54 for 192 (52 used)
            // and 64 for 256 (60 used). The first word of each group takes the previous word
            // rotated by one byte, substituted, and XORed with a round constant.
            switch (keyBits) {
                case (128):
                    for (i = 0, w = 0; i < 10; ++i, w += 4) {
                        words[w + 4] = words[w] ^ roundConstants[i] ^
                            ((uint) (sbox[(int) ((words[w + 3] >> 16) & 0xFF)] << 24)) ^
                            ((uint) (sbox[(int) ((words[w + 3] >> 8) & 0xFF)] << 16)) ^
                            ((uint) (sbox[(int) ((words[w + 3]) & 0xFF)] << 8)) ^
                            ((uint) (sbox[(int) ((words[w + 3] >> 24) & 0xFF)]));
                        words[w + 5] = words[w + 1] ^ words[w + 4];
                        words[w + 6] = words[w + 2] ^ words[w + 5];
                        words[w + 7] = words[w + 3] ^ words[w + 6];
                    }
                    break;
                case (192):
                    for (i = 0, w = 0; i < 8; ++i, w += 6) {
                        words[w + 6] = words[w] ^ roundConstants[i] ^
                            ((uint) (sbox[(int) ((words[w + 5] >> 16) & 0xFF)] << 24)) ^
                            ((uint) (sbox[(int) ((words[w + 5] >> 8) & 0xFF)] << 16)) ^
                            ((uint) (sbox[(int) ((words[w + 5]) & 0xFF)] << 8)) ^
                            ((uint) (sbox[(int) ((words[w + 5] >> 24) & 0xFF)]));
                        words[w + 7] = words[w + 1] ^ words[w + 6];
                        words[w + 8] = words[w + 2] ^ words[w + 7];
                        words[w + 9] = words[w + 3] ^ words[w + 8];
                        words[w + 10] = words[w + 4] ^ words[w + 9];
                        words[w + 11] = words[w + 5] ^ words[w + 10];
                    }
                    break;
                case (256):
                    for (i = 0, w = 0; i < 7; ++i, w += 8) {
                        words[w + 8] = words[w] ^ roundConstants[i] ^
                            ((uint) (sbox[(int) ((words[w + 7] >> 16) & 0xFF)] << 24)) ^
                            ((uint) (sbox[(int) ((words[w + 7] >> 8) & 0xFF)] << 16)) ^
                            ((uint) (sbox[(int) ((words[w + 7]) & 0xFF)] << 8)) ^
                            ((uint) (sbox[(int) ((words[w + 7] >> 24) & 0xFF)]));
                        words[w + 9] = words[w + 1] ^ words[w + 8];
                        words[w + 10] = words[w + 2] ^ words[w + 9];
                        words[w + 11] = words[w + 3] ^ words[w + 10];
                        // 256-bit keys also substitute the middle word of each group, with no
                        // rotation and no constant.
                        words[w + 12] = words[w + 4] ^
                            ((uint) (sbox[(int) ((words[w + 11] >> 24) & 0xFF)] << 24)) ^
                            ((uint) (sbox[(int) ((words[w + 11] >> 16) & 0xFF)] << 16)) ^
                            ((uint) (sbox[(int) ((words[w + 11] >> 8) & 0xFF)] << 8)) ^
                            ((uint) (sbox[(int) ((words[w + 11]) & 0xFF)]));
                        words[w + 13] = words[w + 5] ^ words[w + 12];
                        words[w + 14] = words[w + 6] ^ words[w + 13];
                        words[w + 15] = words[w + 7] ^ words[w + 14];
                    }
                    break;
            }

            // The last round key comes first in the decryption schedule.
            decryptionKeys[k++] = words[w++];
            decryptionKeys[k++] = words[w++];
            decryptionKeys[k++] = words[w++];
            decryptionKeys[k++] = words[w++];

            // Inner round keys in reverse order, with the inverse column mix applied.
            for (i = 1; i < rounds; i++) {
                // Copying moved w forward 4, so stepping back 8 reaches the previous round key.
                w -= 8;
                decryptionKeys[k++] = keyTable0[(int) ((words[w] >> 24) & 0x000000FF)]
                    ^ keyTable1[(int) ((words[w] >> 16) & 0x000000ff)]
                    ^ keyTable2[(int) ((words[w] >> 8) & 0x000000ff)]
                    ^ keyTable3[(int) ((words[w] & 0x000000ff))];
                ++w;

                decryptionKeys[k++] = keyTable0[(int) ((words[w] >> 24) & 0x000000FF)]
                    ^ keyTable1[(int) ((words[w] >> 16) & 0x000000ff)]
                    ^ keyTable2[(int) ((words[w] >> 8) & 0x000000ff)]
                    ^ keyTable3[(int) ((words[w] & 0x000000ff))];
                ++w;

                decryptionKeys[k++] = keyTable0[(int) ((words[w] >> 24) & 0x000000FF)]
                    ^ keyTable1[(int) ((words[w] >> 16) & 0x000000ff)]
                    ^ keyTable2[(int) ((words[w] >> 8) & 0x000000ff)]
                    ^ keyTable3[(int) ((words[w] & 0x000000ff))];
                ++w;

                decryptionKeys[k++] = keyTable0[(int) ((words[w] >> 24) & 0x000000FF)]
                    ^ keyTable1[(int) ((words[w] >> 16) & 0x000000ff)]
                    ^ keyTable2[(int) ((words[w] >> 8) & 0x000000ff)]
                    ^ keyTable3[(int) ((words[w] & 0x000000ff))];
                ++w;
            }
            // Round key 0 is copied unmixed, completing the reversed schedule of 4·(rounds+1)
            // words.
            w -= 8;
            decryptionKeys[k++] = words[w++];
            decryptionKeys[k++] = words[w++];
            decryptionKeys[k++] = words[w++];
            decryptionKeys[k++] = words[w++];
            return rounds;
        }

        /// <summary>
        /// AES encryption of one block.
        /// </summary>
        /// <param name="block">Data to encrypt.</param>
        /// <param name="keys">Expanded key.</param>
        /// <param name="rounds">Number of rounds.</param>
        internal static void EncryptBlocks (byte[] block, uint[] keys, int rounds) {
            // The state is four big-endian column words. temp and state swap every round, so
            // nothing is allocated per round.
            uint[] state = new uint[4];
            uint[] temp = new uint[4];
            uint[] swap;

            int k = 0;
            int i = 0;
            int pos = 0;

            // Convert to 32-bit array.
            for (i = 0; i < 4; i++) {
                // Initial key addition uses the first four schedule words.
                state[i] = keys[k++]
                    ^ (((uint) block[pos++] << 24 & 0xff000000)
                    | ((uint) block[pos++] << 16 & 0x00ff0000)
                    | ((uint) block[pos++] << 8 & 0x0000ff00)
                    | ((uint) block[pos++] & 0xff));
            }

            // Go through the rounds.
            for (i = 1; i < rounds; i++) {
                temp[0] = keys[k++] ^ encTable0[state[0] >> 24 & 0xFF]
                    ^ encTable1[state[1] >> 16 & 0xFF]
                    ^ encTable2[state[2] >> 8 & 0xFF]
                    ^ encTable3[state[3] & 0xFF];

                // same
                temp[1] = keys[k++] ^ encTable0[state[1] >> 24 & 0xFF]
                    ^ encTable1[state[2] >> 16 & 0xFF]
                    ^ encTable2[state[3] >> 8 & 0xFF]
                    ^ encTable3[state[0] & 0xFF];

                // same
                temp[2] = keys[k++] ^ encTable0[state[2] >> 24 & 0xFF]
                    ^ encTable1[state[3] >> 16 & 0xFF]
                    ^ encTable2[state[0] >> 8 & 0xFF]
                    ^ encTable3[state[1] & 0xFF];

                // same
                temp[3] = keys[k++] ^ encTable0[state[3] >> 24 & 0xFF]
                    ^ encTable1[state[0] >> 16 & 0xFF]
                    ^ encTable2[state[1] >> 8 & 0xFF]
                    ^ encTable3[state[2] & 0xFF];

                swap = temp;
                temp = state;
                state = swap;
            }

            // The final round has no column mix, so raw sbox bytes are used. k ends at
            // 4·(rounds+1).
            temp[0] = keys[k++] ^ sbox[state[0] >> 24 & 0xFF] << 24 ^ sbox[state[1] >> 16 & 0xFF] << 16 ^ sbox[state[2] >> 8 & 0xFF] << 8 ^ sbox[state[3] & 0xFF];

            // same
            temp[1] = keys[k++] ^ sbox[state[1] >> 24 & 0xFF] << 24 ^ sbox[state[2] >> 16 & 0xFF] << 16 ^ sbox[state[3] >> 8 & 0xFF] << 8 ^ sbox[state[0] & 0xFF];

            // same
            temp[2] = keys[k++] ^ sbox[state[2] >> 24 & 0xFF] << 24 ^ sbox[state[3] >> 16 & 0xFF] << 16 ^ sbox[state[0] >> 8 & 0xFF] << 8 ^ sbox[state[1] & 0xFF];

            // same
            temp[3] = keys[k++] ^ sbox[state[3] >> 24 & 0xFF] << 24 ^ sbox[state[0] >> 16 & 0xFF] << 16 ^ sbox[state[1] >> 8 & 0xFF] << 8 ^ sbox[state[2] & 0xFF];

            // Convert to byte array.
            for (i = 0, pos = 0; i < 4; i++) {
                block[pos++] = (byte) (temp[i] >> 24); block[pos++] = (byte) (temp[i] >> 16);
                block[pos++] = (byte) (temp[i] >>	8); block[pos++] = (byte) (temp[i]);
            }
        }

        /// <summary>
        /// AES decryption of one block.
        /// </summary>
        /// <param name="block">Data to decrypt.</param>
        /// <param name="keys">Expanded key.</param>
        /// <param name="rounds">Number of rounds.</param>
        internal static void DecryptBlocks (byte[] block, uint[] keys, int rounds) {
            uint[] state = new uint[4];
            uint[] temp = new uint[4];
            uint[] swap;

            int k = 0;
            int i = 0;
            int pos = 0;

            // convert to 32 bit array
            for (i = 0; i < 4; i++) {
                state[i] = keys[k++]
                    ^ (((uint) block[pos++] << 24 & 0xff000000)
                    | ((uint) block[pos++] << 16 & 0x00ff0000)
                    | ((uint) block[pos++] <<  8 & 0x0000ff00)
                    | ((uint) block[pos++] & 0xff));
            }

            // go through the rounds
            for (i = 1; i < rounds; i++) {
                // The inverse row shift takes bytes from columns to the left, hence the state[3],
                // state[2], state[1] order.
                temp[0] = keys[k++] ^ decTable0[state[0] >> 24 & 0xFF]
                    ^ decTable1[state[3] >> 16 & 0xFF]
                    ^ decTable2[state[2] >> 8 & 0xFF]
                    ^ decTable3[state[1] & 0xFF];

                temp[1] = keys[k++] ^ decTable0[state[1] >> 24 & 0xFF]
                    ^ decTable1[state[0] >> 16 & 0xFF]
                    ^ decTable2[state[3] >> 8 & 0xFF]
                    ^ decTable3[state[2] & 0xFF];

                temp[2] = keys[k++] ^ decTable0[state[2] >> 24 & 0xFF]
                    ^ decTable1[state[1] >> 16 & 0xFF]
                    ^ decTable2[state[0] >> 8 & 0xFF]
                    ^ decTable3[state[3] & 0xFF];

                temp[3] = keys[k++] ^ decTable0[state[3] >> 24 & 0xFF]
                    ^ decTable1[state[2] >> 16 & 0xFF]
                    ^ decTable2[state[1] >> 8 & 0xFF]
                    ^ decTable3[state[0] & 0xFF];

                swap = temp;
                temp = state;
                state = swap;
            }

            // The final round has no inverse column mix, so only invSbox is applied, with the same
            // column order.
            temp[0] = keys[k++] ^ invSbox[state[0] >> 24 & 0xFF] << 24 ^ invSbox[state[3] >> 16 & 0xFF] << 16 ^ invSbox[state[2] >> 8 & 0xFF] << 8 ^ invSbox[state[1] & 0xFF];

            // Run it through the SBox
            temp[1] = keys[k++] ^ invSbox[state[1] >> 24 & 0xFF] << 24 ^ invSbox[state[0] >> 16 & 0xFF] << 16 ^ invSbox[state[3] >> 8 & 0xFF] << 8 ^ invSbox[state[2] & 0xFF];

            // same
            temp[2] = keys[k++] ^ invSbox[state[2] >> 24 & 0xFF] << 24 ^ invSbox[state[1] >> 16 & 0xFF] << 16 ^ invSbox[state[0] >> 8 & 0xFF] << 8 ^ invSbox[state[3] & 0xFF];

            // same
            temp[3] = keys[k++] ^ invSbox[state[3] >> 24 & 0xFF] << 24 ^ invSbox[state[2] >> 16 & 0xFF] << 16 ^ invSbox[state[1] >> 8 & 0xFF] << 8 ^ invSbox[state[0] & 0xFF];

            // Convert to byte array.
            for (i = 0, pos = 0; i < 4; i++) {
                block[pos++] = (byte) (temp[i] >> 24); block[pos++] = (byte) (temp[i] >> 16);
                block[pos++] = (byte) (temp[i] >> 8); block[pos++] = (byte) (temp[i]);
            }
        }
    }
}
