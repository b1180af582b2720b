/*
 * Computes a 160-bit RIPEMD-160 digest as a HashAlgorithm subclass, so callers drive it through
 * the base class's ComputeHash or TransformBlock, which hand each chunk to HashCore and call
 * HashFinal once at the end. HashCore adds each chunk to a byte count split into a high and a low
 * part and fills a 64-byte buffer. Each time the buffer fills, Update() unpacks it into sixteen
 * little-endian words and Update(uint[]) mixes them into the five-word chaining state. HashFinal
 * packs the leftover bytes, appends the padding marker and the bit length, runs one or two last
 * compressions and writes the state out as 20 bytes. Initialize resets the count, the buffer
 * position and the state, and Clone copies all of them so a partial hash can be finished
 * separately.
 */
using System;
using System.Security.Cryptography;

namespace App.Feeds
{
    /// <summary>
    /// All hashing progress lives in instance fields, so feeding two messages into one instance
    /// mixes them. Clone is the way to branch a running hash.
    /// </summary>
    internal sealed class Ripemd160Hasher : HashAlgorithm, ICloneable
    {
        /// <summary>
        /// Counts how many times the low byte count has wrapped past 0xFFFFFFFF. HashFinal shifts
        /// it left by 3 into the high word of the bit length.
        /// </summary>
        private int countHigh = 0;
        /// <summary>
        /// Holds the low 32 bits of the total bytes hashed since Initialize. It is kept in a long
        /// so HashCore can see the carry before wrapping. Its low six bits also give the number of
        /// bytes left in the buffer at HashFinal.
        /// </summary>
        private long count = 0;
        /// <summary>
        /// Fill level of the 64-byte buffer. It stays in 0..63 between HashCore calls, because a
        /// buffer that becomes full is compressed at once.
        /// </summary>
        private int bufferOffset = 0;

        /* fields */
        private byte[] buffer = new byte[64];
        /// <summary>
        /// The five 32-bit chaining words. Each block compression updates them, and HashFinal
        /// serializes them as the digest.
        /// </summary>
        private UInt32[] state = new UInt32[5];

        /// <summary>
        /// Sets the 160-bit output size before resetting, because HashFinal sizes its result as
        /// HashSizeValue / 8 = 20 bytes.
        /// </summary>
        public Ripemd160Hasher()
        {
            this.HashSizeValue = 160;
            try
            {
                Initialize();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds a fresh instance, then copies the counters, the buffered partial block and the
        /// chaining words element by element. The copy therefore owns its own arrays, and further
        /// input to either object leaves the other unchanged. This lets a caller hash a shared
        /// prefix once and then finish several continuations.
        /// </summary>
        public object Clone()
        {
            Ripemd160Hasher hasher = new Ripemd160Hasher();
            hasher.countHigh = this.countHigh;
            hasher.count = this.count;
            hasher.bufferOffset = this.bufferOffset;
            for (int i = 0; i < this.buffer.Length; i++)
            {
                hasher.buffer[i] = this.buffer[i];
            }
            for (int i = 0; i < this.state.Length; i++)
            {
                hasher.state[i] = this.state[i];
            }
            return hasher;
        }

        /// <summary>
        /// Restores the empty-message state: no bytes counted, an empty buffer and the five fixed
        /// starting words. Old bytes left in the buffer do no harm, because only positions below
        /// bufferOffset (or count &amp; 0x3F) are ever read before being overwritten.
        /// </summary>
        public override void Initialize()
        {
            this.bufferOffset = 0;

            this.countHigh = 0;
            this.count = 0;

            this.state[0] = 0x67452301;
            this.state[1] = 0xefcdab89;
            this.state[2] = 0x98badcfe;
            this.state[3] = 0x10325476;
            this.state[4] = 0xc3d2e1f0;
        }

        protected override byte[] HashFinal()
        {
            // Words of the last block. They start at zero, so every position not written below
            // acts as zero padding.
            uint[] x = new uint[16];

            int i = 0;
            // Packs the leftover count & 0x3F bytes little-endian, with byte i going into word i/4
            // at bit 8*(i%4). This equals bufferOffset because wrapping count at 2^32 keeps its
            // value modulo 64.
            for (i = 0; i < (this.count & 0x3F); i++)
            {
                x[i >> 2] |= ((uint)this.buffer[i] & 0xFF) << ((i & 3) << 3);
            }
            // Sets the top bit of the byte just after the data, which appends a 0x80 byte. For
            // count = 3 this targets word 0 with shift 3*8+7 = 31, so x[0] gains 0x80000000 above
            // data bytes 0..2.
            x[(this.count >> 2) & 15] |= ((uint)1) << (int)(((this.count & 3) << 3) + 7);

            // If more than 55 bytes are used, the marker sits at byte 56 or later and the last
            // eight bytes can't hold the length. In that case this block is compressed on its own,
            // and a second, zeroed block carries the length.
            if ((this.count & 0x3F) > 55)
            {
                Update(x);
                /* 记得将x清零 */
                x = new uint[16];
            }

            // Stores the message length in bits as a 64-bit little-endian value across words 14
            // and 15. The low word is count*8 truncated to 32 bits. The high word takes the top
            // three bits of count plus countHigh*8. For count = 0x20000000 this gives x[14] = 0
            // and x[15] = 1.
            x[14] = (uint)(this.count << 3);
            x[15] = (uint)((uint)this.count >> 29 | (uint)this.countHigh << 3);
            Update(x);

            // Writes the five state words little-endian in order. The 20-byte result is both
            // stored in HashValue and returned.
            this.HashValue = new byte[this.HashSizeValue / 8];
            UNI_BYTE(this.state[0], this.HashValue, 0);
            UNI_BYTE(this.state[1], this.HashValue, 4);
            UNI_BYTE(this.state[2], this.HashValue, 8);
            UNI_BYTE(this.state[3], this.HashValue, 12);
            UNI_BYTE(this.state[4], this.HashValue, 16);

            return this.HashValue;
        }

        /// <summary>
        /// Adds the chunk data[offset .. offset+length) to the running count, compresses every
        /// 64-byte block as soon as it is complete, and keeps the remainder buffered for the next
        /// call or for HashFinal.
        /// </summary>
        protected override void HashCore(byte[] data, int offset, int length)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            // Update the count
            if (this.count + length > 0xFFFFFFFF)
            {
                // Carries into the high counter, and the low part keeps the sum minus 2^32. For
                // count = 0xFFFFFFF0 and length = 0x20, countHigh rises by one and count becomes
                // 0x10.
                this.countHigh++;
                this.count = this.count + length - 0xFFFFFFFF - 1;
            }
            else
                this.count += length;

            // Runs while the input can fill the rest of the buffer, including an exact fit.
            // Example: with bufferOffset 10 and length 100, it copies 54 bytes, compresses, and
            // leaves length 46 with offset advanced by 54. The loop then stops and those 46 bytes
            // are buffered.
            while (length >= (this.buffer.Length - this.bufferOffset))
            {
                System.Array.Copy(data, offset, this.buffer, this.bufferOffset, this.buffer.Length - this.bufferOffset);
                Update();
                // Both adjustments use the old bufferOffset, so they must stay before the reset to
                // 0 two lines down.
                length -= (this.buffer.Length - this.bufferOffset);
                offset += (this.buffer.Length - this.bufferOffset);
                this.bufferOffset = 0;
            }

            //Copy the remaining input data
            if (length > 0)
            {
                // The remainder is smaller than the free space, so it waits in the buffer for more
                // input or for HashFinal.
                System.Array.Copy(data, offset, this.buffer, this.bufferOffset, length);
                this.bufferOffset += length;
            }
        }

        /* 这个函数把待处理的缓冲区按照DWORD的方式拆分为X数组 */
        private void Update()
        {
            // Decodes the full 64-byte buffer into sixteen little-endian words and compresses
            // them. It is only reached when the buffer has just become full.
            uint[] x = new uint[16];

            int c = 0;
            for (int i = 0; i < (this.buffer.Length / 4); i++)
            {
                x[i] = (ByteToUint(this.buffer, c));
                c += 4;
            }

            Update(x);
        }

        /* 从64字节的数组缓冲区开始对X的迭代，更新中途哈希值state */
        private void Update(uint[] X)
        {
            // Working copy for the left line of steps.
            uint a = this.state[0];
            uint b = this.state[1];
            uint c = this.state[2];
            uint d = this.state[3];
            uint e = this.state[4];

            // Working copy for the right line of steps, starting from the same values. The two
            // lines run independently and meet only in the final combination.
            uint aa = this.state[0];
            uint bb = this.state[1];
            uint cc = this.state[2];
            uint dd = this.state[3];
            uint ee = this.state[4];

            // Each step helper returns two values: the new value of its first argument and its
            // third argument rotated left by 10. The caller writes them back to whichever
            // variables it passed in those places, so the roles of a..e rotate from step to step.
            uint[] t = null;

            // First left group of 16 steps: F1 with no added constant, reading the message words
            // in natural order.
            t = FF(a, b, c, d, e, X[0], 11U);
            a = t[0];
            c = t[1];
            t = FF(e, a, b, c, d, X[1], 14U);
            e = t[0];
            b = t[1];
            t = FF(d, e, a, b, c, X[2], 15U);
            d = t[0];
            a = t[1];
            t = FF(c, d, e, a, b, X[3], 12U);
            c = t[0];
            e = t[1];
            t = FF(b, c, d, e, a, X[4], 5U);
            b = t[0];
            d = t[1];
            t = FF(a, b, c, d, e, X[5], 8U);
            a = t[0];
            c = t[1];
            t = FF(e, a, b, c, d, X[6], 7U);
            e = t[0];
            b = t[1];
            t = FF(d, e, a, b, c, X[7], 9U);
            d = t[0];
            a = t[1];
            t = FF(c, d, e, a, b, X[8], 11U);
            c = t[0];
            e = t[1];
            t = FF(b, c, d, e, a, X[9], 13U);
            b = t[0];
            d = t[1];
            t = FF(a, b, c, d, e, X[10], 14U);
            a = t[0];
            c = t[1];
            t = FF(e, a, b, c, d, X[11], 15U);
            e = t[0];
            b = t[1];
            t = FF(d, e, a, b, c, X[12], 6U);
            d = t[0];
            a = t[1];
            t = FF(c, d, e, a, b, X[13], 7U);
            c = t[0];
            e = t[1];
            t = FF(b, c, d, e, a, X[14], 9U);
            b = t[0];
            d = t[1];
            t = FF(a, b, c, d, e, X[15], 8U);
            a = t[0];
            c = t[1];

            // Second left group: F2 with its own constant. Every group reads each of the sixteen
            // words exactly once, but in its own order and with its own shift list.
            t = GG(e, a, b, c, d, X[7], 7U);
            e = t[0];
            b = t[1];
            t = GG(d, e, a, b, c, X[4], 6U);
            d = t[0];
            a = t[1];
            t = GG(c, d, e, a, b, X[13], 8U);
            c = t[0];
            e = t[1];
            t = GG(b, c, d, e, a, X[1], 13U);
            b = t[0];
            d = t[1];
            t = GG(a, b, c, d, e, X[10], 11U);
            a = t[0];
            c = t[1];
            t = GG(e, a, b, c, d, X[6], 9U);
            e = t[0];
            b = t[1];
            t = GG(d, e, a, b, c, X[15], 7U);
            d = t[0];
            a = t[1];
            t = GG(c, d, e, a, b, X[3], 15U);
            c = t[0];
            e = t[1];
            t = GG(b, c, d, e, a, X[12], 7U);
            b = t[0];
            d = t[1];
            t = GG(a, b, c, d, e, X[0], 12U);
            a = t[0];
            c = t[1];
            t = GG(e, a, b, c, d, X[9], 15U);
            e = t[0];
            b = t[1];
            t = GG(d, e, a, b, c, X[5], 9U);
            d = t[0];
            a = t[1];
            t = GG(c, d, e, a, b, X[2], 11U);
            c = t[0];
            e = t[1];
            t = GG(b, c, d, e, a, X[14], 7U);
            b = t[0];
            d = t[1];
            t = GG(a, b, c, d, e, X[11], 13U);
            a = t[0];
            c = t[1];
            t = GG(e, a, b, c, d, X[8], 12U);
            e = t[0];
            b = t[1];

            // Third left group, using F3.
            t = HH(d, e, a, b, c, X[3], 11U);
            d = t[0];
            a = t[1];
            t = HH(c, d, e, a, b, X[10], 13U);
            c = t[0];
            e = t[1];
            t = HH(b, c, d, e, a, X[14], 6U);
            b = t[0];
            d = t[1];
            t = HH(a, b, c, d, e, X[4], 7U);
            a = t[0];
            c = t[1];
            t = HH(e, a, b, c, d, X[9], 14U);
            e = t[0];
            b = t[1];
            t = HH(d, e, a, b, c, X[15], 9U);
            d = t[0];
            a = t[1];
            t = HH(c, d, e, a, b, X[8], 13U);
            c = t[0];
            e = t[1];
            t = HH(b, c, d, e, a, X[1], 15U);
            b = t[0];
            d = t[1];
            t = HH(a, b, c, d, e, X[2], 14U);
            a = t[0];
            c = t[1];
            t = HH(e, a, b, c, d, X[7], 8U);
            e = t[0];
            b = t[1];
            t = HH(d, e, a, b, c, X[0], 13U);
            d = t[0];
            a = t[1];
            t = HH(c, d, e, a, b, X[6], 6U);
            c = t[0];
            e = t[1];
            t = HH(b, c, d, e, a, X[13], 5U);
            b = t[0];
            d = t[1];
            t = HH(a, b, c, d, e, X[11], 12U);
            a = t[0];
            c = t[1];
            t = HH(e, a, b, c, d, X[5], 7U);
            e = t[0];
            b = t[1];
            t = HH(d, e, a, b, c, X[12], 5U);
            d = t[0];
            a = t[1];

            // Fourth left group, using F4.
            t = II(c, d, e, a, b, X[1], 11U);
            c = t[0];
            e = t[1];
            t = II(b, c, d, e, a, X[9], 12U);
            b = t[0];
            d = t[1];
            t = II(a, b, c, d, e, X[11], 14U);
            a = t[0];
            c = t[1];
            t = II(e, a, b, c, d, X[10], 15U);
            e = t[0];
            b = t[1];
            t = II(d, e, a, b, c, X[0], 14U);
            d = t[0];
            a = t[1];
            t = II(c, d, e, a, b, X[8], 15U);
            c = t[0];
            e = t[1];
            t = II(b, c, d, e, a, X[12], 9U);
            b = t[0];
            d = t[1];
            t = II(a, b, c, d, e, X[4], 8U);
            a = t[0];
            c = t[1];
            t = II(e, a, b, c, d, X[13], 9U);
            e = t[0];
            b = t[1];
            t = II(d, e, a, b, c, X[3], 14U);
            d = t[0];
            a = t[1];
            t = II(c, d, e, a, b, X[7], 5U);
            c = t[0];
            e = t[1];
            t = II(b, c, d, e, a, X[15], 6U);
            b = t[0];
            d = t[1];
            t = II(a, b, c, d, e, X[14], 8U);
            a = t[0];
            c = t[1];
            t = II(e, a, b, c, d, X[5], 6U);
            e = t[0];
            b = t[1];
            t = II(d, e, a, b, c, X[6], 5U);
            d = t[0];
            a = t[1];
            t = II(c, d, e, a, b, X[2], 12U);
            c = t[0];
            e = t[1];

            // Fifth left group, using F5, which completes the 80 left-line steps.
            t = JJ(b, c, d, e, a, X[4], 9U);
            b = t[0];
            d = t[1];
            t = JJ(a, b, c, d, e, X[0], 15U);
            a = t[0];
            c = t[1];
            t = JJ(e, a, b, c, d, X[5], 5U);
            e = t[0];
            b = t[1];
            t = JJ(d, e, a, b, c, X[9], 11U);
            d = t[0];
            a = t[1];
            t = JJ(c, d, e, a, b, X[7], 6U);
            c = t[0];
            e = t[1];
            t = JJ(b, c, d, e, a, X[12], 8U);
            b = t[0];
            d = t[1];
            t = JJ(a, b, c, d, e, X[2], 13U);
            a = t[0];
            c = t[1];
            t = JJ(e, a, b, c, d, X[10], 12U);
            e = t[0];
            b = t[1];
            t = JJ(d, e, a, b, c, X[14], 5U);
            d = t[0];
            a = t[1];
            t = JJ(c, d, e, a, b, X[1], 12U);
            c = t[0];
            e = t[1];
            t = JJ(b, c, d, e, a, X[3], 13U);
            b = t[0];
            d = t[1];
            t = JJ(a, b, c, d, e, X[8], 14U);
            a = t[0];
            c = t[1];
            t = JJ(e, a, b, c, d, X[11], 11U);
            e = t[0];
            b = t[1];
            t = JJ(d, e, a, b, c, X[6], 8U);
            d = t[0];
            a = t[1];
            t = JJ(c, d, e, a, b, X[15], 5U);
            c = t[0];
            e = t[1];
            t = JJ(b, c, d, e, a, X[13], 6U);
            b = t[0];
            d = t[1];

            // The right line uses the same step shape, but its groups go from F5 down to F1, each
            // with a different constant, word order and shift list than the matching left group.
            t = JJJ(aa, bb, cc, dd, ee, X[5], 8U);
            aa = t[0];
            cc = t[1];
            t = JJJ(ee, aa, bb, cc, dd, X[14], 9U);
            ee = t[0];
            bb = t[1];
            t = JJJ(dd, ee, aa, bb, cc, X[7], 9U);
            dd = t[0];
            aa = t[1];
            t = JJJ(cc, dd, ee, aa, bb, X[0], 11U);
            cc = t[0];
            ee = t[1];
            t = JJJ(bb, cc, dd, ee, aa, X[9], 13U);
            bb = t[0];
            dd = t[1];
            t = JJJ(aa, bb, cc, dd, ee, X[2], 15U);
            aa = t[0];
            cc = t[1];
            t = JJJ(ee, aa, bb, cc, dd, X[11], 15U);
            ee = t[0];
            bb = t[1];
            t = JJJ(dd, ee, aa, bb, cc, X[4], 5U);
            dd = t[0];
            aa = t[1];
            t = JJJ(cc, dd, ee, aa, bb, X[13], 7U);
            cc = t[0];
            ee = t[1];
            t = JJJ(bb, cc, dd, ee, aa, X[6], 7U);
            bb = t[0];
            dd = t[1];
            t = JJJ(aa, bb, cc, dd, ee, X[15], 8U);
            aa = t[0];
            cc = t[1];
            t = JJJ(ee, aa, bb, cc, dd, X[8], 11U);
            ee = t[0];
            bb = t[1];
            t = JJJ(dd, ee, aa, bb, cc, X[1], 14U);
            dd = t[0];
            aa = t[1];
            t = JJJ(cc, dd, ee, aa, bb, X[10], 14U);
            cc = t[0];
            ee = t[1];
            t = JJJ(bb, cc, dd, ee, aa, X[3], 12U);
            bb = t[0];
            dd = t[1];
            t = JJJ(aa, bb, cc, dd, ee, X[12], 6U);
            aa = t[0];
            cc = t[1];

            t = III(ee, aa, bb, cc, dd, X[6], 9U);
            ee = t[0];
            bb = t[1];
            t = III(dd, ee, aa, bb, cc, X[11], 13U);
            dd = t[0];
            aa = t[1];
            t = III(cc, dd, ee, aa, bb, X[3], 15U);
            cc = t[0];
            ee = t[1];
            t = III(bb, cc, dd, ee, aa, X[7], 7U);
            bb = t[0];
            dd = t[1];
            t = III(aa, bb, cc, dd, ee, X[0], 12U);
            aa = t[0];
            cc = t[1];
            t = III(ee, aa, bb, cc, dd, X[13], 8U);
            ee = t[0];
            bb = t[1];
            t = III(dd, ee, aa, bb, cc, X[5], 9U);
            dd = t[0];
            aa = t[1];
            t = III(cc, dd, ee, aa, bb, X[10], 11U);
            cc = t[0];
            ee = t[1];
            t = III(bb, cc, dd, ee, aa, X[14], 7U);
            bb = t[0];
            dd = t[1];
            t = III(aa, bb, cc, dd, ee, X[15], 7U);
            aa = t[0];
            cc = t[1];
            t = III(ee, aa, bb, cc, dd, X[8], 12U);
            ee = t[0];
            bb = t[1];
            t = III(dd, ee, aa, bb, cc, X[12], 7U);
            dd = t[0];
            aa = t[1];
            t = III(cc, dd, ee, aa, bb, X[4], 6U);
            cc = t[0];
            ee = t[1];
            t = III(bb, cc, dd, ee, aa, X[9], 15U);
            bb = t[0];
            dd = t[1];
            t = III(aa, bb, cc, dd, ee, X[1], 13U);
            aa = t[0];
            cc = t[1];
            t = III(ee, aa, bb, cc, dd, X[2], 11U);
            ee = t[0];
            bb = t[1];

            t = HHH(dd, ee, aa, bb, cc, X[15], 9U);
            dd = t[0];
            aa = t[1];
            t = HHH(cc, dd, ee, aa, bb, X[5], 7U);
            cc = t[0];
            ee = t[1];
            t = HHH(bb, cc, dd, ee, aa, X[1], 15U);
            bb = t[0];
            dd = t[1];
            t = HHH(aa, bb, cc, dd, ee, X[3], 11U);
            aa = t[0];
            cc = t[1];
            t = HHH(ee, aa, bb, cc, dd, X[7], 8U);
            ee = t[0];
            bb = t[1];
            t = HHH(dd, ee, aa, bb, cc, X[14], 6U);
            dd = t[0];
            aa = t[1];
            t = HHH(cc, dd, ee, aa, bb, X[6], 6U);
            cc = t[0];
            ee = t[1];
            t = HHH(bb, cc, dd, ee, aa, X[9], 14U);
            bb = t[0];
            dd = t[1];
            t = HHH(aa, bb, cc, dd, ee, X[11], 12U);
            aa = t[0];
            cc = t[1];
            t = HHH(ee, aa, bb, cc, dd, X[8], 13U);
            ee = t[0];
            bb = t[1];
            t = HHH(dd, ee, aa, bb, cc, X[12], 5U);
            dd = t[0];
            aa = t[1];
            t = HHH(cc, dd, ee, aa, bb, X[2], 14U);
            cc = t[0];
            ee = t[1];
            t = HHH(bb, cc, dd, ee, aa, X[10], 13U);
            bb = t[0];
            dd = t[1];
            t = HHH(aa, bb, cc, dd, ee, X[0], 13U);
            aa = t[0];
            cc = t[1];
            t = HHH(ee, aa, bb, cc, dd, X[4], 7U);
            ee = t[0];
            bb = t[1];
            t = HHH(dd, ee, aa, bb, cc, X[13], 5U);
            dd = t[0];
            aa = t[1];

            t = GGG(cc, dd, ee, aa, bb, X[8], 15U);
            cc = t[0];
            ee = t[1];
            t = GGG(bb, cc, dd, ee, aa, X[6], 5U);
            bb = t[0];
            dd = t[1];
            t = GGG(aa, bb, cc, dd, ee, X[4], 8U);
            aa = t[0];
            cc = t[1];
            t = GGG(ee, aa, bb, cc, dd, X[1], 11U);
            ee = t[0];
            bb = t[1];
            t = GGG(dd, ee, aa, bb, cc, X[3], 14U);
            dd = t[0];
            aa = t[1];
            t = GGG(cc, dd, ee, aa, bb, X[11], 14U);
            cc = t[0];
            ee = t[1];
            t = GGG(bb, cc, dd, ee, aa, X[15], 6U);
            bb = t[0];
            dd = t[1];
            t = GGG(aa, bb, cc, dd, ee, X[0], 14U);
            aa = t[0];
            cc = t[1];
            t = GGG(ee, aa, bb, cc, dd, X[5], 6U);
            ee = t[0];
            bb = t[1];
            t = GGG(dd, ee, aa, bb, cc, X[12], 9U);
            dd = t[0];
            aa = t[1];
            t = GGG(cc, dd, ee, aa, bb, X[2], 12U);
            cc = t[0];
            ee = t[1];
            t = GGG(bb, cc, dd, ee, aa, X[13], 9U);
            bb = t[0];
            dd = t[1];
            t = GGG(aa, bb, cc, dd, ee, X[9], 12U);
            aa = t[0];
            cc = t[1];
            t = GGG(ee, aa, bb, cc, dd, X[7], 5U);
            ee = t[0];
            bb = t[1];
            t = GGG(dd, ee, aa, bb, cc, X[10], 15U);
            dd = t[0];
            aa = t[1];
            t = GGG(cc, dd, ee, aa, bb, X[14], 8U);
            cc = t[0];
            ee = t[1];

            t = FFF(bb, cc, dd, ee, aa, X[12], 8U);
            bb = t[0];
            dd = t[1];
            t = FFF(aa, bb, cc, dd, ee, X[15], 5U);
            aa = t[0];
            cc = t[1];
            t = FFF(ee, aa, bb, cc, dd, X[10], 12U);
            ee = t[0];
            bb = t[1];
            t = FFF(dd, ee, aa, bb, cc, X[4], 9U);
            dd = t[0];
            aa = t[1];
            t = FFF(cc, dd, ee, aa, bb, X[1], 12U);
            cc = t[0];
            ee = t[1];
            t = FFF(bb, cc, dd, ee, aa, X[5], 5U);
            bb = t[0];
            dd = t[1];
            t = FFF(aa, bb, cc, dd, ee, X[8], 14U);
            aa = t[0];
            cc = t[1];
            t = FFF(ee, aa, bb, cc, dd, X[7], 6U);
            ee = t[0];
            bb = t[1];
            t = FFF(dd, ee, aa, bb, cc, X[6], 8U);
            dd = t[0];
            aa = t[1];
            t = FFF(cc, dd, ee, aa, bb, X[2], 13U);
            cc = t[0];
            ee = t[1];
            t = FFF(bb, cc, dd, ee, aa, X[13], 6U);
            bb = t[0];
            dd = t[1];
            t = FFF(aa, bb, cc, dd, ee, X[14], 5U);
            aa = t[0];
            cc = t[1];
            t = FFF(ee, aa, bb, cc, dd, X[0], 15U);
            ee = t[0];
            bb = t[1];
            t = FFF(dd, ee, aa, bb, cc, X[3], 13U);
            dd = t[0];
            aa = t[1];
            t = FFF(cc, dd, ee, aa, bb, X[9], 11U);
            cc = t[0];
            ee = t[1];
            t = FFF(bb, cc, dd, ee, aa, X[11], 11U);
            bb = t[0];
            dd = t[1];

            // Cross-combines the two lines: each new word is one old state word plus one left-line
            // word plus one right-line word. The new state[0] is built in dd first because the old
            // state[0] is still needed for state[4]. Assigning it earlier would feed the new value
            // into that last sum.
            dd += c + this.state[1];
            this.state[1] = this.state[2] + d + ee;
            this.state[2] = this.state[3] + e + aa;
            this.state[3] = this.state[4] + a + bb;
            this.state[4] = this.state[0] + b + cc;
            this.state[0] = dd;
        }

        /* 把字节数组b的第c个开始的4个字节按照小端次序（Intel风格）转换为uint */
        static uint ByteToUint(byte[] b, int c)
        {
            // Treats b[c] as the lowest byte, so bytes 01 02 03 04 give 0x04030201. Callers must
            // keep c+3 inside b.
            uint n = (((uint)b[c + 3] << 24) & 0xff000000) | (((uint)b[c + 2] << 16) & 0x00ff0000) | (((uint)b[c + 1] << 8) & 0x0000ff00) | (((uint)b[c + 0]) & 0x000000ff);
            return n;
        }
        /* 把uint按照小端次序写入缓冲区b的第offset个位置 */
        static void UNI_BYTE(uint n, byte[] b, int offset)
        {
            // Inverse of ByteToUint: 0x04030201 becomes bytes 01 02 03 04 at offset..offset+3. The
            // target needs room for four bytes from offset.
            b[offset + 3] = (byte)((n >> 24) & 0xff);
            b[offset + 2] = (byte)((n >> 16) & 0xff);
            b[offset + 1] = (byte)((n >> 8) & 0xff);
            b[offset + 0] = (byte)((n >> 0) & 0xff);
        }

        static uint RotateLeft(uint value, uint bits)
        {
            // The shifts used here are 5..15 and 10, so both shift counts stay within 1..31. The
            // bits pushed out on the left come back in on the right.
            uint t = (value << (int)bits) | (value >> (int)(32 - bits));
            return t;
        }

        static uint F1(uint x, uint y, uint z)
        {
            // Bitwise parity of the three inputs. It is used by the first left group and the last
            // right group.
            uint r = x ^ y ^ z;
            return r;
        }
        static uint F2(uint x, uint y, uint z)
        {
            // For each bit, takes y where x is 1 and z where x is 0.
            uint r = (x & y) | (~x & z);
            return r;
        }
        static uint F3(uint x, uint y, uint z)
        {
            uint r = (x | ~y) ^ z;
            return r;
        }
        static uint F4(uint x, uint y, uint z)
        {
            // For each bit, takes x where z is 1 and y where z is 0.
            uint r = (x & z) | (y & ~z);
            return r;
        }
        static uint F5(uint x, uint y, uint z)
        {
            uint r = x ^ (y | ~z);
            return r;
        }

        static uint[] FF(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
        {
            // All ten helpers share this step shape. Add the boolean function of b, c, d and the
            // message word to a, rotate by s, then add e. Separately, rotate c left by 10. FF and
            // FFF add no constant, while the other eight each add their own fixed one.
            a += F1(b, c, d) + x;
            a = RotateLeft(a, s) + e;
            c = RotateLeft(c, 10);
            uint[] z = new uint[2] { a, c };
            return z;
        }
        static uint[] GG(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
        {
            // Left-line step with F2, used for the second left group.
            a = a + F2(b, c, d) + x + 0x5a827999;
            a = RotateLeft(a, s) + e;
            c = RotateLeft(c, 10);
            uint[] z = new uint[2] { a, c };
            return z;
        }
        static uint[] HH(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
        {
            // Left-line step with F3, used for the third left group.
            a = a + F3(b, c, d) + x + 0x6ed9eba1;
            a = RotateLeft(a, s) + e;
            c = RotateLeft(c, 10);
            uint[] z = new uint[2] { a, c };
            return z;
        }
        static uint[] II(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
        {
            // Left-line step with F4, used for the fourth left group.
            a = a + F4(b, c, d) + x + 0x8f1bbcdc;
            a = RotateLeft(a, s) + e;
            c = RotateLeft(c, 10);
            uint[] z = new uint[2] { a, c };
            return z;
        }
        static uint[] JJ(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
        {
            // Left-line step with F5, used for the last left group.
            a = a + F5(b, c, d) + x + 0xa953fd4e;
            a = RotateLeft(a, s) + e;
            c = RotateLeft(c, 10);
            uint[] z = new uint[2] { a, c };
            return z;
        }
        static uint[] FFF(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
        {
            // Same as FF, used for the right line's last group.
            a += F1(b, c, d) + x;
            a = RotateLeft(a, s) + e;
            c = RotateLeft(c, 10);
            uint[] z = new uint[2] { a, c };
            return z;
        }
        static uint[] GGG(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
        {
            // Right-line step with F2 and a constant different from GG's, used for the fourth
            // right group.
            a = a + F2(b, c, d) + x + 0x7a6d76e9;
            a = RotateLeft(a, s) + e;
            c = RotateLeft(c, 10);
            uint[] z = new uint[2] { a, c };
            return z;
        }
        static uint[] HHH(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
        {
            // Right-line step with F3 and its own constant, used for the middle right group.
            a = a + F3(b, c, d) + x + 0x6d703ef3;
            a = RotateLeft(a, s) + e;
            c = RotateLeft(c, 10);
            uint[] z = new uint[2] { a, c };
            return z;
        }
        static uint[] III(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
        {
            // Right-line step with F4 and its own constant, used for the second right group.
            a = a + F4(b, c, d) + x + 0x5c4dd124;
            a = RotateLeft(a, s) + e;
            c = RotateLeft(c, 10);
            uint[] z = new uint[2] { a, c };
            return z;
        }
        static uint[] JJJ(uint a, uint b, uint c, uint d, uint e, uint x, uint s)
        {
            // Right-line step with F5 and its own constant, used for the right line's first group.
            a = a + F5(b, c, d) + x + 0x50a28be6;
            a = RotateLeft(a, s) + e;
            c = RotateLeft(c, 10);
            uint[] z = new uint[2] { a, c };
            return z;
        }
    }
}
