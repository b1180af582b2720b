/*
 * Computes an MD4 digest through the HashAlgorithm hooks. HashCore gathers input into a 64-byte
 * buffer, and ProcessBlock decodes each full buffer into sixteen little-endian words and mixes
 * them into four 32-bit chaining values over three rounds of sixteen steps. HashFinal adds the
 * 0x80 marker, zero bytes and the 64-bit bit length, compresses the last one or two blocks, and
 * returns the chaining values as 16 little-endian bytes. Initialize sets the starting values that
 * the other methods then update.
 */
using System;
using System.Security.Cryptography;

namespace ZipOpsc {
    internal sealed class Md4Hash : HashAlgorithm {
        private byte[] buffer;
        /// <summary>
        /// Counts the bytes waiting in buffer, from 0 up to 64; ProcessBlock sets it back to 0.
        /// </summary>
        private int bufferCount;
        /// <summary>
        /// Total number of input bytes, converted to a bit count only in HashFinal.
        /// </summary>
        private Int64 byteCount;
        /// <summary>
        /// encryptTable holds the four 32-bit chaining values, and decryptTable holds the sixteen
        /// words of the block being compressed.
        /// </summary>
        private AesCtrTransform.KeySchedule state;
        public Md4Hash()
            : base() {
            this.state = new AesCtrTransform.KeySchedule();
            this.state.encryptTable = new UInt32[4];
            buffer = new byte[64];
            this.state.decryptTable = new UInt32[16];
            bufferCount = 0;
            byteCount = 0;
            HashSizeValue = 128;
            FileEntry.ResetHash(this, '̒', 797);
        }
        public override void Initialize() {
            // Restores the standard MD4 starting values and empties the buffer. HashFinal clears
            // the chaining values, so this call must come before another hash.
            byteCount = bufferCount = 0;
            this.state.encryptTable[0] = 1732584193;
            this.state.encryptTable[1] = 4023233417;
            this.state.encryptTable[2] = 2562383102;
            this.state.encryptTable[3] = 271733878;
        }
        protected override void HashCore(byte[] array, int offset, int count) {
            // Moves offset, the counts and bufferCount forward by each chunk, and compresses the
            // buffer whenever bufferCount reaches 64. A partial block waits for more input or for
            // HashFinal.
            while (count > 0) {
                int chunk = BlockMath.U(count, 64 - bufferCount, '˒', 'ʘ');
                BufferedReadStream.CopyRange(array, offset, buffer, bufferCount, chunk, 345, 349);
                count -= chunk;
                offset += chunk;
                byteCount += chunk;
                bufferCount += chunk;
                if (bufferCount == 64) {
                    this.ProcessBlock();
                }
            }
        }
        protected override byte[] HashFinal() {
            // Appends the 0x80 marker byte that starts the padding.
            buffer[bufferCount++] = 128;
            // The 8-byte length must sit at positions 56 to 63. With 60 bytes pending, the marker
            // makes 61, so the rest is zeroed and compressed and a fresh block of zeros carries
            // the length. With 55 bytes pending, the marker brings the count to exactly 56 and the
            // length fits.
            if (bufferCount > 56) {
                while (bufferCount < 64) {
                    buffer[bufferCount] = 0;
                    ++bufferCount;
                }
                this.ProcessBlock();
            }
            while (bufferCount < 56) {
                buffer[bufferCount] = 0;
                ++bufferCount;
            }
            // Converts bytes to bits, so 3 bytes gives 24.
            byteCount *= 8;
            // Runs twice, writing first the low and then the high 32 bits of the bit count,
            // little-endian.
            while (bufferCount < 64) {
                buffer[bufferCount++] = (byte)(byteCount & 255);
                buffer[bufferCount++] = (byte)(byteCount >> 8);
                buffer[bufferCount++] = (byte)(byteCount >> 16);
                buffer[bufferCount++] = (byte)(byteCount >> 24);
                byteCount = byteCount >> 32;
            }
            this.ProcessBlock();
            HashValue = new byte[16];
            int i = 0;
            int j = 0;
            while (i < 4) {
                // Each chaining value is written out little-endian and then cleared.
                HashValue[j++] = (byte)(this.state.encryptTable[i] & 255u);
                HashValue[j++] = (byte)(this.state.encryptTable[i] >> 8);
                HashValue[j++] = (byte)(this.state.encryptTable[i] >> 16);
                HashValue[j++] = (byte)(this.state.encryptTable[i] >> 24);
                this.state.encryptTable[i] = 0;
                ++i;
            }
            return HashValue;
        }
        private void ProcessBlock() {
            UInt32 a = this.state.encryptTable[0];
            UInt32 b = this.state.encryptTable[1];
            UInt32 c = this.state.encryptTable[2];
            UInt32 d = this.state.encryptTable[3];
            UInt32[] x = this.state.decryptTable;
            int i = 0;
            int j = 0;
            while (i < 16) {
                // Little-endian: bytes 01 02 03 04 give the word 0x04030201.
                x[i] = (UInt32)(buffer[j++] & 255 | buffer[j++] << 8 & 65280 | buffer[j++] << 16 & 16711680) | (UInt32)buffer[j++] << 24 & 4278190080u;
                ++i;
            }
            // Round 1 uses b & c | ~b & d, which takes each bit from c where b is 1 and from d
            // where b is 0. It reads words 0 to 15 in order and rotates left by 3, 7, 11 and 19 (x
            // << 3 | x >> 29 is a left rotation by 3). The additions must wrap modulo 2^32, so
            // this code must not run in a checked context.
            a += (b & c | ~b & d) + x[0];
            a = a << 3 | a >> 29;
            d += (a & b | ~a & c) + x[1];
            d = d << 7 | d >> 25;
            c += (d & a | ~d & b) + x[2];
            c = c << 11 | c >> 21;
            b += (c & d | ~c & a) + x[3];
            b = b << 19 | b >> 13;
            a += (b & c | ~b & d) + x[4];
            a = a << 3 | a >> 29;
            d += (a & b | ~a & c) + x[5];
            d = d << 7 | d >> 25;
            c += (d & a | ~d & b) + x[6];
            c = c << 11 | c >> 21;
            b += (c & d | ~c & a) + x[7];
            b = b << 19 | b >> 13;
            a += (b & c | ~b & d) + x[8];
            a = a << 3 | a >> 29;
            d += (a & b | ~a & c) + x[9];
            d = d << 7 | d >> 25;
            c += (d & a | ~d & b) + x[10];
            c = c << 11 | c >> 21;
            b += (c & d | ~c & a) + x[11];
            b = b << 19 | b >> 13;
            a += (b & c | ~b & d) + x[12];
            a = a << 3 | a >> 29;
            d += (a & b | ~a & c) + x[13];
            d = d << 7 | d >> 25;
            c += (d & a | ~d & b) + x[14];
            c = c << 11 | c >> 21;
            b += (c & d | ~c & a) + x[15];
            b = b << 19 | b >> 13;
            // Round 2 takes the bitwise majority of the three words plus a fixed constant. It
            // reads words down the columns (0, 4, 8, 12, then 1, 5, 9, 13, and so on) and rotates
            // by 3, 5, 9 and 13.
            a += (b & c | b & d | c & d) + x[0] + 1518500249u;
            a = a << 3 | a >> 29;
            d += (a & b | a & c | b & c) + x[4] + 1518500249u;
            d = d << 5 | d >> 27;
            c += (d & a | d & b | a & b) + x[8] + 1518500249u;
            c = c << 9 | c >> 23;
            b += (c & d | c & a | d & a) + x[12] + 1518500249u;
            b = b << 13 | b >> 19;
            a += (b & c | b & d | c & d) + x[1] + 1518500249u;
            a = a << 3 | a >> 29;
            d += (a & b | a & c | b & c) + x[5] + 1518500249u;
            d = d << 5 | d >> 27;
            c += (d & a | d & b | a & b) + x[9] + 1518500249u;
            c = c << 9 | c >> 23;
            b += (c & d | c & a | d & a) + x[13] + 1518500249u;
            b = b << 13 | b >> 19;
            a += (b & c | b & d | c & d) + x[2] + 1518500249u;
            a = a << 3 | a >> 29;
            d += (a & b | a & c | b & c) + x[6] + 1518500249u;
            d = d << 5 | d >> 27;
            c += (d & a | d & b | a & b) + x[10] + 1518500249u;
            c = c << 9 | c >> 23;
            b += (c & d | c & a | d & a) + x[14] + 1518500249u;
            b = b << 13 | b >> 19;
            a += (b & c | b & d | c & d) + x[3] + 1518500249u;
            a = a << 3 | a >> 29;
            d += (a & b | a & c | b & c) + x[7] + 1518500249u;
            d = d << 5 | d >> 27;
            c += (d & a | d & b | a & b) + x[11] + 1518500249u;
            c = c << 9 | c >> 23;
            b += (c & d | c & a | d & a) + x[15] + 1518500249u;
            b = b << 13 | b >> 19;
            // Round 3 XORs the three words and adds another constant. It reads words in the order
            // 0, 8, 4, 12, 2, 10, 6, 14, 1, 9, 5, 13, 3, 11, 7, 15 and rotates by 3, 9, 11 and 15.
            a += (b ^ c ^ d) + x[0] + 1859775393u;
            a = a << 3 | a >> 29;
            d += (a ^ b ^ c) + x[8] + 1859775393u;
            d = d << 9 | d >> 23;
            c += (d ^ a ^ b) + x[4] + 1859775393u;
            c = c << 11 | c >> 21;
            b += (c ^ d ^ a) + x[12] + 1859775393u;
            b = b << 15 | b >> 17;
            a += (b ^ c ^ d) + x[2] + 1859775393u;
            a = a << 3 | a >> 29;
            d += (a ^ b ^ c) + x[10] + 1859775393u;
            d = d << 9 | d >> 23;
            c += (d ^ a ^ b) + x[6] + 1859775393u;
            c = c << 11 | c >> 21;
            b += (c ^ d ^ a) + x[14] + 1859775393u;
            b = b << 15 | b >> 17;
            a += (b ^ c ^ d) + x[1] + 1859775393u;
            a = a << 3 | a >> 29;
            d += (a ^ b ^ c) + x[9] + 1859775393u;
            d = d << 9 | d >> 23;
            c += (d ^ a ^ b) + x[5] + 1859775393u;
            c = c << 11 | c >> 21;
            b += (c ^ d ^ a) + x[13] + 1859775393u;
            b = b << 15 | b >> 17;
            a += (b ^ c ^ d) + x[3] + 1859775393u;
            a = a << 3 | a >> 29;
            d += (a ^ b ^ c) + x[11] + 1859775393u;
            d = d << 9 | d >> 23;
            c += (d ^ a ^ b) + x[7] + 1859775393u;
            c = c << 11 | c >> 21;
            b += (c ^ d ^ a) + x[15] + 1859775393u;
            b = b << 15 | b >> 17;
            // The mixed words are added to the previous chaining values instead of replacing them,
            // which carries every earlier block into the result.
            this.state.encryptTable[0] += a;
            this.state.encryptTable[1] += b;
            this.state.encryptTable[2] += c;
            this.state.encryptTable[3] += d;
            // Marks the buffer empty for HashCore and HashFinal.
            bufferCount = 0;
        }
    }
}
