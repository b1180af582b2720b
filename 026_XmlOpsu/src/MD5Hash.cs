/*
 * Computes a 16-byte MD5 digest incrementally. HashCore adds the input length to a 64-bit bit
 * counter, tops up the 64-byte buffer, runs Transform on each complete block and keeps the
 * remainder buffered; the buffer position is derived from the counter rather than stored.
 * HashFinal encodes the counter, feeds the padding and the length back through HashCore so they
 * follow the same path as data, and encodes the state as the result. Encode and Decode convert
 * between uint words and little-endian bytes. Clone copies the running state so a partial hash can
 * be continued separately.
 */
using System;
using System.Security.Cryptography;  
using nsoftware.Sys;
using nsoftware.Sys.Internal;

namespace XmlOpsu {
    internal sealed class MD5Hash : HashAlgorithm, ICloneable {

        public MD5Hash() {
            HashSizeValue = 128;
            try {
                // Any exception from this call is discarded, so construction itself does not fail
                // because of it.
                DigestHelper.InitializeHash(this, 997, 949);
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Copies state, counter and buffer element by element into a fresh instance, so the copy
        /// and the original can take different further input independently.
        /// </summary>
        public object Clone() {
            MD5Hash md5 = new MD5Hash();
            for (int i = 0; i < state.Length; i++) {
                md5.state[i] = state[i];
            }
            for (int i = 0; i < bitCount.Length; i++) {
                md5.bitCount[i] = bitCount[i];
            }
            for (int i = 0; i < buffer.Length; i++) {
                md5.buffer[i] = buffer[i];
            }
            object h2 = md5;
            return h2;
        }

        public override void Initialize() {
            bitCount[0] = bitCount[1] = 0;
            state[0] = 0x67452301;
            state[1] = 0xefcdab89;
            state[2] = 0x98badcfe;
            state[3] = 0x10325476;
            for (int i = 0; i < buffer.Length; i++) {
                buffer[i] = 0;
            }
        }

        protected override void HashCore(byte[] data, int offset, int count) {
            int i;
            // Bytes already buffered = (bits so far / 8) mod 64; the & 0x3f also removes any sign
            // bits the int cast brings into the shift.
            int index = (int) this.bitCount[0] >> 3 & 0x3f;
            unchecked {
                // The low word adds the new bits modulo 2^32; if the sum is smaller than what was
                // added it wrapped around, so one is carried into the high word.
                if ((this.bitCount[0] += (uint)(count << 3)) < (uint)(count << 3)) {
                    this.bitCount[1]++;
                }	
            } 
            // count << 3 keeps only the low 32 bits of count * 8; the top three bits of that
            // product, count >> 29, go into the high word.
            this.bitCount[1] += (uint) (count >> 29);
            int partLength = 64 - index;
            // Enough input to complete the buffered block: fill and hash it, hash whole 64-byte
            // blocks straight from data, and buffer only what is left. E.g. index 10 and count
            // 150: 54 bytes fill the buffer, one block covers data bytes 54..117, and the last 32
            // bytes land at buffer[0..31].
            if (count >= partLength) {
                CryptoProvider.CopyArray(data, offset, buffer, index, partLength, 726, 693);
                this.Transform(buffer);
                // Full blocks are copied into this separate array because Transform decodes an
                // entire array from its start.
                byte[] block = new byte[64];
                for (i = partLength; i + 63 < count; i += 64) {
                    CryptoProvider.CopyArray(data, i + offset, block, 0, block.Length, 644, 743);
                    this.Transform(block);
                }
                index = 0;
            } else {
                // Too little to complete a block, count 0 included: everything is appended at
                // index with no Transform.
                i = 0;
            }
            Array.Copy(data, offset + i, buffer, index, count - i);
        }

        protected override byte[] HashFinal() {
            uint index, padLength;
            // The counter is encoded before padding because the HashCore calls below keep
            // advancing it.
            byte[] bits = this.Encode(bitCount);
            index = (uint) ((bitCount[0] >> 3) & 0x3f);
            // Pads so that index plus padding is 56 mod 64, leaving eight bytes for the length:
            // index 0 gives 56, index 56 gives 64, and index 60 gives 60, which spills into a
            // second block.
            padLength = (index < 56) ? (56 - index) : (120 - index);
            byte[] padding = new byte[padLength];
            padding[0] = 0x80;
            for (int i = 1; i < padLength; i++) {
                padding[i] = 0;
            }
            HashCore(padding, 0, padding.Length);
            // The 8 length bytes are the low word then the high word, each little-endian, which
            // completes the final block.
            HashCore(bits, 0, bits.Length);
            // The four state words, little-endian, form the 16-byte result; the state itself is
            // not cleared here.
            HashValue = this.Encode(state);
            byte[] h4 = HashValue;
            return h4;
        }
        private void Transform(byte[] block) {
            uint a = this.state[0];
            uint b = this.state[1];
            uint c = this.state[2];
            uint d = this.state[3];
            // Decode returns a new 16-word array only when block is exactly 64 bytes, which both
            // callers in HashCore ensure.
            uint[] words = this.Decode(block);
            // Round 1: function (b & c | ~b & d), words 0..15 in order, shifts 7, 12, 17, 22.
            // Every step adds function, word and constant, rotates, then adds the neighbouring
            // variable.
            a += (b & c | ~b & d) + words[0] + 0xd76aa478;
            a = a << 7 | a >> 25;
            a += b;
            d += (a & b | ~a & c) + words[1] + 0xe8c7b756;
            d = d << 12 | d >> 20;
            d += a;
            c += (d & a | ~d & b) + words[2] + 0x242070db;
            c = c << 17 | c >> 15;
            c += d;
            b += (c & d | ~c & a) + words[3] + 0xc1bdceee;
            b = b << 22 | b >> 10;
            b += c;
            a += (b & c | ~b & d) + words[4] + 0xf57c0faf;
            a = a << 7 | a >> 25;
            a += b;
            d += (a & b | ~a & c) + words[5] + 0x4787c62a;
            d = d << 12 | d >> 20;
            d += a;
            c += (d & a | ~d & b) + words[6] + 0xa8304613;
            c = c << 17 | c >> 15;
            c += d;
            b += (c & d | ~c & a) + words[7] + 0xfd469501;
            b = b << 22 | b >> 10;
            b += c;
            a += (b & c | ~b & d) + words[8] + 0x698098d8;
            a = a << 7 | a >> 25;
            a += b;
            d += (a & b | ~a & c) + words[9] + 0x8b44f7af;
            d = d << 12 | d >> 20;
            d += a;
            c += (d & a | ~d & b) + words[10] + 0xffff5bb1;
            c = c << 17 | c >> 15;
            c += d;
            b += (c & d | ~c & a) + words[11] + 0x895cd7be;
            b = b << 22 | b >> 10;
            b += c;
            a += (b & c | ~b & d) + words[12] + 0x6b901122;
            a = a << 7 | a >> 25;
            a += b;
            d += (a & b | ~a & c) + words[13] + 0xfd987193;
            d = d << 12 | d >> 20;
            d += a;
            c += (d & a | ~d & b) + words[14] + 0xa679438e;
            c = c << 17 | c >> 15;
            c += d;
            b += (c & d | ~c & a) + words[15] + 0x49b40821;
            b = b << 22 | b >> 10;
            b += c;
            // Round 2: function (b & d | c & ~d), word index 1 + 5i mod 16 (1, 6, 11, 0, ...),
            // shifts 5, 9, 14, 20.
            a += (b & d | c & ~d) + words[1] + 0xf61e2562;
            a = a << 5 | a >> 27;
            a += b;
            d += (a & c | b & ~c) + words[6] + 0xc040b340;
            d = d << 9 | d >> 23;
            d += a;
            c += (d & b | a & ~b) + words[11] + 0x265e5a51;
            c = c << 14 | c >> 18;
            c += d;
            b += (c & a | d & ~a) + words[0] + 0xe9b6c7aa;
            b = b << 20 | b >> 12;
            b += c;
            a += (b & d | c & ~d) + words[5] + 0xd62f105d;
            a = a << 5 | a >> 27;
            a += b;
            d += (a & c | b & ~c) + words[10] + 0x2441453;
            d = d << 9 | d >> 23;
            d += a;
            c += (d & b | a & ~b) + words[15] + 0xd8a1e681;
            c = c << 14 | c >> 18;
            c += d;
            b += (c & a | d & ~a) + words[4] + 0xe7d3fbc8;
            b = b << 20 | b >> 12;
            b += c;
            a += (b & d | c & ~d) + words[9] + 0x21e1cde6;
            a = a << 5 | a >> 27;
            a += b;
            d += (a & c | b & ~c) + words[14] + 0xc33707d6;
            d = d << 9 | d >> 23;
            d += a;
            c += (d & b | a & ~b) + words[3] + 0xf4d50d87;
            c = c << 14 | c >> 18;
            c += d;
            b += (c & a | d & ~a) + words[8] + 0x455a14ed;
            b = b << 20 | b >> 12;
            b += c;
            a += (b & d | c & ~d) + words[13] + 0xa9e3e905;
            a = a << 5 | a >> 27;
            a += b;
            d += (a & c | b & ~c) + words[2] + 0xfcefa3f8;
            d = d << 9 | d >> 23;
            d += a;
            c += (d & b | a & ~b) + words[7] + 0x676f02d9;
            c = c << 14 | c >> 18;
            c += d;
            b += (c & a | d & ~a) + words[12] + 0x8d2a4c8a;
            b = b << 20 | b >> 12;
            b += c;
            // Round 3: XOR function, word index 5 + 3i mod 16 (5, 8, 11, 14, ...), shifts 4, 11,
            // 16, 23.
            a += (b ^ c ^ d) + words[5] + 0xfffa3942;
            a = a << 4 | a >> 28;
            a += b;
            d += (a ^ b ^ c) + words[8] + 0x8771f681;
            d = d << 11 | d >> 21;
            d += a;
            c += (d ^ a ^ b) + words[11] + 0x6d9d6122;
            c = c << 16 | c >> 16;
            c += d;
            b += (c ^ d ^ a) + words[14] + 0xfde5380c;
            b = b << 23 | b >> 9;
            b += c;
            a += (b ^ c ^ d) + words[1] + 0xa4beea44;
            a = a << 4 | a >> 28;
            a += b;
            d += (a ^ b ^ c) + words[4] + 0x4bdecfa9;
            d = d << 11 | d >> 21;
            d += a;
            c += (d ^ a ^ b) + words[7] + 0xf6bb4b60;
            c = c << 16 | c >> 16;
            c += d;
            b += (c ^ d ^ a) + words[10] + 0xbebfbc70;
            b = b << 23 | b >> 9;
            b += c;
            a += (b ^ c ^ d) + words[13] + 0x289b7ec6;
            a = a << 4 | a >> 28;
            a += b;
            d += (a ^ b ^ c) + words[0] + 0xeaa127fa;
            d = d << 11 | d >> 21;
            d += a;
            c += (d ^ a ^ b) + words[3] + 0xd4ef3085;
            c = c << 16 | c >> 16;
            c += d;
            b += (c ^ d ^ a) + words[6] + 0x4881d05;
            b = b << 23 | b >> 9;
            b += c;
            a += (b ^ c ^ d) + words[9] + 0xd9d4d039;
            a = a << 4 | a >> 28;
            a += b;
            d += (a ^ b ^ c) + words[12] + 0xe6db99e5;
            d = d << 11 | d >> 21;
            d += a;
            c += (d ^ a ^ b) + words[15] + 0x1fa27cf8;
            c = c << 16 | c >> 16;
            c += d;
            b += (c ^ d ^ a) + words[2] + 0xc4ac5665;
            b = b << 23 | b >> 9;
            b += c;
            // Round 4: function c ^ (b | ~d), word index 7i mod 16 (0, 7, 14, 5, ...), shifts 6,
            // 10, 15, 21.
            a += (c ^ (b | ~d)) + words[0] + 0xf4292244;
            a = a << 6 | a >> 26;
            a += b;
            d += (b ^ (a | ~c)) + words[7] + 0x432aff97;
            d = d << 10 | d >> 22;
            d += a;
            c += (a ^ (d | ~b)) + words[14] + 0xab9423a7;
            c = c << 15 | c >> 17;
            c += d;
            b += (d ^ (c | ~a)) + words[5] + 0xfc93a039;
            b = b << 21 | b >> 11;
            b += c;
            a += (c ^ (b | ~d)) + words[12] + 0x655b59c3;
            a = a << 6 | a >> 26;
            a += b;
            d += (b ^ (a | ~c)) + words[3] + 0x8f0ccc92;
            d = d << 10 | d >> 22;
            d += a;
            c += (a ^ (d | ~b)) + words[10] + 0xffeff47d;
            c = c << 15 | c >> 17;
            c += d;
            b += (d ^ (c | ~a)) + words[1] + 0x85845dd1;
            b = b << 21 | b >> 11;
            b += c;
            a += (c ^ (b | ~d)) + words[8] + 0x6fa87e4f;
            a = a << 6 | a >> 26;
            a += b;
            d += (b ^ (a | ~c)) + words[15] + 0xfe2ce6e0;
            d = d << 10 | d >> 22;
            d += a;
            c += (a ^ (d | ~b)) + words[6] + 0xa3014314;
            c = c << 15 | c >> 17;
            c += d;
            b += (d ^ (c | ~a)) + words[13] + 0x4e0811a1;
            b = b << 21 | b >> 11;
            b += c;
            a += (c ^ (b | ~d)) + words[4] + 0xf7537e82;
            a = a << 6 | a >> 26;
            a += b;
            d += (b ^ (a | ~c)) + words[11] + 0xbd3af235;
            d = d << 10 | d >> 22;
            d += a;
            c += (a ^ (d | ~b)) + words[2] + 0x2ad7d2bb;
            c = c << 15 | c >> 17;
            c += d;
            b += (d ^ (c | ~a)) + words[9] + 0xeb86d391;
            b = b << 21 | b >> 11;
            b += c;
            // Adding into the old state modulo 2^32 chains this block onto the ones before it.
            state[0] += a;
            state[1] += b;
            state[2] += c;
            state[3] += d;
        }
        /// <summary>
        /// Writes each word as four bytes, lowest first; e.g. 0x12345678 becomes 78 56 34 12. Used
        /// for the length (2 words, 8 bytes) and the digest (4 words, 16 bytes).
        /// </summary>
        private byte[] Encode(uint[] values) {
            int length = values.Length * 4;
            byte[] output = new byte[length];
            uint i, j;
            i = 0;
            j = 0;
            for (; j < length; i++) {
                output[j++] = (byte) values[i];
                output[j++] = (byte) (values[i] >> 8);
                output[j++] = (byte) (values[i] >> 16);
                output[j++] = (byte) (values[i] >> 24);
            }
            byte[] h5 = output;
            return h5;
        }
        /// <summary>
        /// The inverse of Encode: every four bytes, lowest first, make one word; bytes beyond a
        /// multiple of four are ignored.
        /// </summary>
        private uint[] Decode(byte[] input) {
            int length = input.Length / 4;
            uint[] output = new uint[length];
            uint i, j;
            i = 0;
            j = 0;
            for (; i < length; i++) {
                output[i] = (uint) (input[j++] & 0xFF | (input[j++] << 8) & 0xFF00 | (input[j++] << 16) & 0xFF0000) | (uint) (input[j++] << 24) & 0xFF000000;
            }
            uint[] h6 = output;
            return h6;
        }
        internal static bool TryGetCertificateProperty(nint context, int propertyId, nint data, ref int dataLength, int key1, int key2) {
            return nsoftware.Sys.Internal.Public.WinSSL.CertGetCertificateContextProperty(context, propertyId, data, ref dataLength);
        }

        uint[] state = new uint[4];

        /// <summary>
        /// A 64-bit count of hashed bits split into two words, low word first; it also fixes the
        /// buffer position, so it must stay in step with the buffer contents.
        /// </summary>
        uint[] bitCount = new uint[2];

        /// <summary>
        /// Holds the unprocessed tail of the input at positions 0..index-1; later positions may
        /// hold stale bytes until overwritten.
        /// </summary>
        byte[] buffer = new byte[64];
    }
}
