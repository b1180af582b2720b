/*
 * Computes a 16-byte MD4 digest incrementally. HashCore gathers input into a 64-byte buffer and
 * calls Transform each time it fills; Transform mixes one block into the four state words and
 * empties the buffer. HashFinal pads the last partial block with 0x80, zeros and the 64-bit bit
 * length, runs the final Transform calls and writes the state out little-endian. All three share
 * the state, buffer and counters, so Initialize has to run before the first block and again after
 * HashFinal, which zeroes the state.
 */
using System.Security.Cryptography;  
using nsoftware.Sys;
using nsoftware.Sys.Internal;


namespace XmlOpsu {
    internal sealed class MD4Hash : HashAlgorithm {

        public MD4Hash() {
            HashSizeValue = 128;
            DigestHelper.InitializeHash(this, 749, 701);
        }
        public override void Initialize() {
            // Only the counters and state need resetting; the buffer is not cleared because every
            // byte of a block is written before Transform reads it.
            byteCount = bufferLength = 0;
            state[0] = 0x67452301;
            state[1] = 0xEFCDAB89;
            state[2] = 0x98BADCFE;
            state[3] = 0x10325476;
        }

        protected override void HashCore(byte[] data, int offset, int count) {
            // Each pass copies at most the free space left in the buffer; e.g. 100 bytes into an
            // empty buffer go as 64 (one Transform) and then 36 that stay buffered.
            while (count > 0) {
                int length = HmacSha224.MinOf(count, 64 - bufferLength, 697, 671);
                CryptoProvider.CopyArray(data, offset, buffer, bufferLength, length, 14, 109);
                count -= length;
                offset += length;
                byteCount += length;
                bufferLength += length;
                // Transform resets bufferLength to 0, so between calls bufferLength stays in
                // 0..63.
                if (bufferLength == 64) {
                    this.Transform();
                }
            }
        }

        protected override byte[] HashFinal() {
            // bufferLength is below 64 here, because a full buffer is always transformed at once,
            // so the 0x80 marker always fits.
            buffer[bufferLength++] = 0x80;
            // If the marker leaves fewer than 8 free bytes there is no room for the length, so
            // this block is zero-filled and hashed and the length goes into a fresh block; e.g. 56
            // buffered bytes put the marker at 56 and need this extra block, while 55 do not.
            if (bufferLength > 56) {
                while (bufferLength < 64) {
                    buffer[bufferLength++] = 0;
                }
                this.Transform();
            }
            while (bufferLength < 56) {
                buffer[bufferLength++] = 0;
            }
            // From here on the count is in bits, not bytes.
            byteCount *= 8;
            // Runs exactly twice, writing the 64-bit count as eight little-endian bytes at
            // positions 56..63, low 32 bits first; e.g. a 3-byte message stores 24 (0x18) at
            // position 56 and zeros after it.
            while (bufferLength < 64) {
                buffer[bufferLength++] = (byte) (byteCount & 0xFF);
                buffer[bufferLength++] = (byte) (byteCount >> 8);
                buffer[bufferLength++] = (byte) (byteCount >> 16);
                buffer[bufferLength++] = (byte) (byteCount >> 24);
                byteCount >>= 32;
            }
            Transform();
            HashValue = new byte[16];
            for (int i = 0, p = 0; i < 4; i++) {
                HashValue[p++] = (byte) (state[i] & 0xFF);
                HashValue[p++] = (byte) (state[i] >> 8);
                HashValue[p++] = (byte) (state[i] >> 16);
                HashValue[p++] = (byte) (state[i] >> 24);
                state[i] = 0;
            }
            byte[] h0 = HashValue;
            return h0;
        }

        private void Transform() {
            uint a = state[0];
            uint b = state[1];
            uint c = state[2];
            uint d = state[3];
            // Loads the 64 buffered bytes as 16 little-endian words.
            for (int i = 0, j = 0; i < 16; i++) {
                block[i] = (uint) (buffer[j++] & 0xFF | (buffer[j++] << 8) & 0xFF00 | (buffer[j++] << 16) & 0xFF0000) | (uint) (buffer[j++] << 24) & 0xFF000000;
            }
            // Round 1: selection function (b & c | ~b & d), words 0..15 in order, shifts cycling
            // 3, 7, 11, 19, no added constant. Each x << n | x >> (32 - n) is a true rotation
            // because the values are uint.
            a += (b & c | ~b & d) + block[0];
            a = a << 3 | a >> 29;
            d += (a & b | ~a & c) + block[1];
            d = d << 7 | d >> 25;
            c += (d & a | ~d & b) + block[2];
            c = c << 11 | c >> 21;
            b += (c & d | ~c & a) + block[3];
            b = b << 19 | b >> 13;
            a += (b & c | ~b & d) + block[4];
            a = a << 3 | a >> 29;
            d += (a & b | ~a & c) + block[5];
            d = d << 7 | d >> 25;
            c += (d & a | ~d & b) + block[6];
            c = c << 11 | c >> 21;
            b += (c & d | ~c & a) + block[7];
            b = b << 19 | b >> 13;
            a += (b & c | ~b & d) + block[8];
            a = a << 3 | a >> 29;
            d += (a & b | ~a & c) + block[9];
            d = d << 7 | d >> 25;
            c += (d & a | ~d & b) + block[10];
            c = c << 11 | c >> 21;
            b += (c & d | ~c & a) + block[11];
            b = b << 19 | b >> 13;
            a += (b & c | ~b & d) + block[12];
            a = a << 3 | a >> 29;
            d += (a & b | ~a & c) + block[13];
            d = d << 7 | d >> 25;
            c += (d & a | ~d & b) + block[14];
            c = c << 11 | c >> 21;
            b += (c & d | ~c & a) + block[15];
            b = b << 19 | b >> 13;
            // Round 2: majority function, words taken by column (0, 4, 8, 12, 1, 5, ...), constant
            // 0x5A827999, shifts 3, 5, 9, 13.
            a += (b & c | b & d | c & d) + block[0] + 0x5A827999;
            a = a << 3 | a >> 29;
            d += (a & b | a & c | b & c) + block[4] + 0x5A827999;
            d = d << 5 | d >> 27;
            c += (d & a | d & b | a & b) + block[8] + 0x5A827999;
            c = c << 9 | c >> 23;
            b += (c & d | c & a | d & a) + block[12] + 0x5A827999;
            b = b << 13 | b >> 19;
            a += (b & c | b & d | c & d) + block[1] + 0x5A827999;
            a = a << 3 | a >> 29;
            d += (a & b | a & c | b & c) + block[5] + 0x5A827999;
            d = d << 5 | d >> 27;
            c += (d & a | d & b | a & b) + block[9] + 0x5A827999;
            c = c << 9 | c >> 23;
            b += (c & d | c & a | d & a) + block[13] + 0x5A827999;
            b = b << 13 | b >> 19;
            a += (b & c | b & d | c & d) + block[2] + 0x5A827999;
            a = a << 3 | a >> 29;
            d += (a & b | a & c | b & c) + block[6] + 0x5A827999;
            d = d << 5 | d >> 27;
            c += (d & a | d & b | a & b) + block[10] + 0x5A827999;
            c = c << 9 | c >> 23;
            b += (c & d | c & a | d & a) + block[14] + 0x5A827999;
            b = b << 13 | b >> 19;
            a += (b & c | b & d | c & d) + block[3] + 0x5A827999;
            a = a << 3 | a >> 29;
            d += (a & b | a & c | b & c) + block[7] + 0x5A827999;
            d = d << 5 | d >> 27;
            c += (d & a | d & b | a & b) + block[11] + 0x5A827999;
            c = c << 9 | c >> 23;
            b += (c & d | c & a | d & a) + block[15] + 0x5A827999;
            b = b << 13 | b >> 19;
            // Round 3: XOR of the three variables, words in order 0, 8, 4, 12, 2, 10, 6, 14 and
            // then the odd indices in the same pattern, constant 0x6ED9EBA1, shifts 3, 9, 11, 15.
            a += (b ^ c ^ d) + block[0] + 0x6ED9EBA1;
            a = a << 3 | a >> 29;
            d += (a ^ b ^ c) + block[8] + 0x6ED9EBA1;
            d = d << 9 | d >> 23;
            c += (d ^ a ^ b) + block[4] + 0x6ED9EBA1;
            c = c << 11 | c >> 21;
            b += (c ^ d ^ a) + block[12] + 0x6ED9EBA1;
            b = b << 15 | b >> 17;
            a += (b ^ c ^ d) + block[2] + 0x6ED9EBA1;
            a = a << 3 | a >> 29;
            d += (a ^ b ^ c) + block[10] + 0x6ED9EBA1;
            d = d << 9 | d >> 23;
            c += (d ^ a ^ b) + block[6] + 0x6ED9EBA1;
            c = c << 11 | c >> 21;
            b += (c ^ d ^ a) + block[14] + 0x6ED9EBA1;
            b = b << 15 | b >> 17;
            a += (b ^ c ^ d) + block[1] + 0x6ED9EBA1;
            a = a << 3 | a >> 29;
            d += (a ^ b ^ c) + block[9] + 0x6ED9EBA1;
            d = d << 9 | d >> 23;
            c += (d ^ a ^ b) + block[5] + 0x6ED9EBA1;
            c = c << 11 | c >> 21;
            b += (c ^ d ^ a) + block[13] + 0x6ED9EBA1;
            b = b << 15 | b >> 17;
            a += (b ^ c ^ d) + block[3] + 0x6ED9EBA1;
            a = a << 3 | a >> 29;
            d += (a ^ b ^ c) + block[11] + 0x6ED9EBA1;
            d = d << 9 | d >> 23;
            c += (d ^ a ^ b) + block[7] + 0x6ED9EBA1;
            c = c << 11 | c >> 21;
            b += (c ^ d ^ a) + block[15] + 0x6ED9EBA1;
            b = b << 15 | b >> 17;
            // Adding into the previous state modulo 2^32 chains this block onto all earlier ones.
            state[0] += a;
            state[1] += b;
            state[2] += c;
            state[3] += d;
            // Marks the buffer empty; HashCore and HashFinal both rely on this reset.
            bufferLength = 0;
        }
        uint[] state = new uint[4];

        byte[] buffer = new byte[64];

        /// <summary>
        /// Scratch array for the decoded words, reused by every Transform call.
        /// </summary>
        uint[] block = new uint[16];

        int bufferLength = 0;

        /// <summary>
        /// Counts bytes until HashFinal multiplies it by 8; as a long it is not limited to 32-bit
        /// sizes.
        /// </summary>
        long byteCount = 0;

    }
}
