/*
 * Computes a 160-bit digest as a .NET HashAlgorithm, using a five-word chaining state that two
 * parallel lines of 80 steps each update. HashCore counts the bytes, fills a 64-byte buffer and
 * hands each full buffer to ProcessBuffer. ProcessBuffer unpacks the buffer into sixteen
 * little-endian words for ProcessBlock, which runs both lines and folds them into the state.
 * HashFinal pads the buffered tail, appends the bit length and compresses the last block or two.
 * It then writes the state out little-endian as 20 bytes. Clone copies the counters, buffer and
 * state, so a partial hash can be forked and finished twice.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;

namespace XmlOpsu
{
    /// <summary>
    /// Keeps its running state in the five fields below, so an instance can hash only one message
    /// at a time; Initialize resets them, and Clone duplicates them.
    /// </summary>
    internal sealed class Digest160 : HashAlgorithm, ICloneable
    {
        /// <summary>
        /// Counts how many times lengthLow has wrapped past 2^32 bytes; HashFinal shifts it left by
        /// 3 into the high word of the bit length.
        /// </summary>
        private int lengthHigh = 0;

        /// <summary>
        /// Total bytes hashed, modulo 2^32. Because 2^32 is a multiple of 64, its low six bits
        /// always equal the number of bytes waiting in buffer, and HashFinal relies on that instead
        /// of reading bufferLength.
        /// </summary>
        private long lengthLow = 0L;

        /// <summary>
        /// Number of bytes currently held in buffer; HashCore keeps it between 0 and 63 between
        /// calls.
        /// </summary>
        private int bufferLength = 0;

        /// <summary>
        /// Holds one 64-byte input block until enough data arrives to compress it.
        /// </summary>
        private byte[] buffer = new byte[64];

        /// <summary>
        /// The five 32-bit chaining words; ProcessBlock reads and replaces them, and HashFinal
        /// serializes them as the digest.
        /// </summary>
        private uint[] state = new uint[5];

        /// <summary>
        /// HashSizeValue of 160 makes HashFinal allocate 160 / 8 = 20 output bytes. Any exception
        /// thrown by DigestHelper.InitializeHash is caught and discarded, so construction itself
        /// does not fail from that call.
        /// </summary>
        public Digest160()
        {
            HashSizeValue = 160;
            try
            {
                DigestHelper.InitializeHash(this, 341, 261);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds a fresh instance through the constructor and then overwrites its counters, buffer
        /// and state. Hashing more data on the copy does not change this instance, because the
        /// arrays are copied element by element rather than shared.
        /// </summary>
        public object Clone()
        {
            Digest160 clone = new Digest160();
            clone.lengthHigh = lengthHigh;
            clone.lengthLow = lengthLow;
            clone.bufferLength = bufferLength;
            // Copies all 64 buffer bytes rather than only bufferLength, so any stale bytes beyond
            // the fill point are copied too; they are never read before being overwritten.
            for (int i = 0; i < buffer.Length; i++)
            {
                clone.buffer[i] = buffer[i];
            }
            for (int j = 0; j < state.Length; j++)
            {
                clone.state[j] = state[j];
            }
            return clone;
        }

        /// <summary>
        /// Resets the byte counts and empties the buffer, then loads the fixed starting values into
        /// the five chaining words. It must run before the first HashCore call of each message, or
        /// the previous message's state and length leak into the next digest.
        /// </summary>
        public override void Initialize()
        {
            bufferLength = 0;
            lengthHigh = 0;
            lengthLow = 0L;
            state[0] = 1732584193u;
            state[1] = 4023233417u;
            state[2] = 2562383102u;
            state[3] = 271733878u;
            state[4] = 3285377520u;
        }

        /// <summary>
        /// Pads and compresses the tail, then emits the state. The buffered byte count comes from
        /// lengthLow &amp; 63, for example 3 after hashing 67 bytes.
        /// </summary>
        protected override byte[] HashFinal()
        {
            uint[] block = new uint[16];
            // Packs the buffered bytes little-endian into words: byte i goes to word i >> 2 at bit
            // 8 * (i & 3). Byte 5 therefore lands in word 1, bits 8 to 15.
            for (int i = 0; i < ((int)lengthLow & 63); i++)
            {
                block[i >> 2] |= (uint)(buffer[i] & 255) << (8 * (i & 3));
            }
            // Appends the 0x80 padding byte directly after the data by setting bit 8k + 7 of the
            // word holding byte position n, where n = lengthLow & 63 and k = n & 3. With 3
            // buffered bytes this is word 0, bit 31; with 0 bytes it is word 0, bit 7.
            block[(int)lengthLow >> 2 & 15] |= (uint)(1 << 8 * ((int)lengthLow & 3) + 7);
            // Words 14 and 15 must hold the 64-bit length, so if the data plus the 0x80 byte reach
            // past byte 55 there is no room. That block is compressed as is, and a zeroed block is
            // used for the length. With 56 bytes buffered the padding byte is at 56, so a second
            // block is needed; with 55 it is not.
            bool flag = ((int)lengthLow & 63) > 55;
            if (flag)
            {
                ProcessBlock(block);
                block = new uint[16];
            }
            // Stores the message length in bits as two little-endian words: the low word is bytes
            // << 3, and the high word takes the top three bits of lengthLow plus lengthHigh << 3.
            // For 2^32 + 1 bytes, lengthHigh = 1 and lengthLow = 1, giving low 8 and high 8.
            block[14] = (uint)((int)lengthLow << 3);
            block[15] = (uint)((uint)lengthLow >> 29 | (uint)lengthHigh << 3);
            ProcessBlock(block);
            // Writes each chaining word least significant byte first at offsets 0, 4, 8, 12 and
            // 16, filling the 20-byte HashValue that is also returned.
            HashValue = new byte[HashSizeValue / 8];
            WriteUInt32(state[0], HashValue, 0);
            WriteUInt32(state[1], HashValue, 4);
            WriteUInt32(state[2], HashValue, 8);
            WriteUInt32(state[3], HashValue, 12);
            WriteUInt32(state[4], HashValue, 16);
            return HashValue;
        }

        /// <summary>
        /// Adds cbSize bytes from array starting at ibStart. The length counters are updated first,
        /// then whole 64-byte blocks are compressed as they fill, and any remainder stays in buffer
        /// for the next call or HashFinal.
        /// </summary>
        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            bool flag = array == null;
            if (flag)
            {
                throw new ArgumentNullException("data");
            }
            // Keeps lengthLow below 2^32 by carrying into lengthHigh. For example, lengthLow =
            // 4294967290 plus cbSize = 10 exceeds 4294967295, so lengthHigh grows by 1 and
            // lengthLow becomes 4294967300 - 4294967295 - 1 = 4.
            bool flag2 = lengthLow + cbSize > 4294967295L;
            if (flag2)
            {
                lengthHigh++;
                lengthLow = lengthLow + cbSize - 4294967295L - 1L;
            }
            else
            {
                lengthLow += cbSize;
            }
            // Loops while the input can fill the rest of the buffer. The counters are advanced by
            // 64 - bufferLength before bufferLength is cleared, so they use the amount just
            // copied. With bufferLength = 10 and cbSize = 100: 54 bytes are copied and compressed,
            // leaving cbSize = 46 and bufferLength = 0. The loop then stops, and 46 bytes are
            // kept.
            while (cbSize >= buffer.Length - bufferLength)
            {
                CryptoProvider.CopyArray(array, ibStart, buffer, bufferLength, buffer.Length - bufferLength, 414, 509);
                ProcessBuffer();
                cbSize -= buffer.Length - bufferLength;
                ibStart += buffer.Length - bufferLength;
                bufferLength = 0;
            }
            // Stores the leftover bytes, fewer than 64 - bufferLength, after those already
            // buffered; zero leftover skips the copy.
            bool flag3 = cbSize > 0;
            if (flag3)
            {
                CryptoProvider.CopyArray(array, ibStart, buffer, bufferLength, cbSize, 832, 803);
                bufferLength += cbSize;
            }
        }

        /// <summary>
        /// Converts the full 64-byte buffer into sixteen 32-bit words, each read little-endian from
        /// consecutive four-byte groups, and compresses them. It is only called when bufferLength
        /// has reached 64.
        /// </summary>
        private void ProcessBuffer()
        {
            uint[] block = new uint[16];
            int offset = 0;
            for (int j = 0; j < buffer.Length / 4; j++)
            {
                block[j] = ReadUInt32(buffer, offset);
                offset += 4;
            }
            ProcessBlock(block);
        }

        /// <summary>
        /// Compression function: runs a left line and a right line of five 16-step rounds over the
        /// same sixteen words. Each line starts from the current state and uses its own word order,
        /// shifts, round functions and constants. The two results are then mixed back into state.
        /// </summary>
        private void ProcessBlock(uint[] words)
        {
            // Left-line working copy of the chaining words; the right line gets its own copy
            // below, so the two lines never see each other's values until the final combine.
            uint al = state[0];
            uint bl = state[1];
            uint cl = state[2];
            uint dl = state[3];
            uint el = state[4];
            uint ar = state[0];
            uint br = state[1];
            uint cr = state[2];
            uint dr = state[3];
            uint er = state[4];
            uint[] array = null;
            // Every step passes the five variables rotated one place from the previous step, (a,
            // b, c, d, e) then (e, a, b, c, d), and writes the returned pair back to the first and
            // third. The third variable is the one rotated left by 10 inside the step. Left round
            // 1 takes the words in plain order 0 to 15.
            array = LeftStep1(al, bl, cl, dl, el, words[0], 11);
            al = array[0];
            cl = array[1];
            array = LeftStep1(el, al, bl, cl, dl, words[1], 14);
            el = array[0];
            bl = array[1];
            array = LeftStep1(dl, el, al, bl, cl, words[2], 15);
            dl = array[0];
            al = array[1];
            array = LeftStep1(cl, dl, el, al, bl, words[3], 12);
            cl = array[0];
            el = array[1];
            array = LeftStep1(bl, cl, dl, el, al, words[4], 5);
            bl = array[0];
            dl = array[1];
            array = LeftStep1(al, bl, cl, dl, el, words[5], 8);
            al = array[0];
            cl = array[1];
            array = LeftStep1(el, al, bl, cl, dl, words[6], 7);
            el = array[0];
            bl = array[1];
            array = LeftStep1(dl, el, al, bl, cl, words[7], 9);
            dl = array[0];
            al = array[1];
            array = LeftStep1(cl, dl, el, al, bl, words[8], 11);
            cl = array[0];
            el = array[1];
            array = LeftStep1(bl, cl, dl, el, al, words[9], 13);
            bl = array[0];
            dl = array[1];
            array = LeftStep1(al, bl, cl, dl, el, words[10], 14);
            al = array[0];
            cl = array[1];
            array = LeftStep1(el, al, bl, cl, dl, words[11], 15);
            el = array[0];
            bl = array[1];
            array = LeftStep1(dl, el, al, bl, cl, words[12], 6);
            dl = array[0];
            al = array[1];
            array = LeftStep1(cl, dl, el, al, bl, words[13], 7);
            cl = array[0];
            el = array[1];
            array = LeftStep1(bl, cl, dl, el, al, words[14], 9);
            bl = array[0];
            dl = array[1];
            array = LeftStep1(al, bl, cl, dl, el, words[15], 8);
            al = array[0];
            cl = array[1];
            // Left round 2 switches to LeftStep2 and a permuted word order (7, 4, 13, 1, ...) with
            // new shift amounts; the rotation of roles continues unbroken from the previous round.
            array = LeftStep2(el, al, bl, cl, dl, words[7], 7);
            el = array[0];
            bl = array[1];
            array = LeftStep2(dl, el, al, bl, cl, words[4], 6);
            dl = array[0];
            al = array[1];
            array = LeftStep2(cl, dl, el, al, bl, words[13], 8);
            cl = array[0];
            el = array[1];
            array = LeftStep2(bl, cl, dl, el, al, words[1], 13);
            bl = array[0];
            dl = array[1];
            array = LeftStep2(al, bl, cl, dl, el, words[10], 11);
            al = array[0];
            cl = array[1];
            array = LeftStep2(el, al, bl, cl, dl, words[6], 9);
            el = array[0];
            bl = array[1];
            array = LeftStep2(dl, el, al, bl, cl, words[15], 7);
            dl = array[0];
            al = array[1];
            array = LeftStep2(cl, dl, el, al, bl, words[3], 15);
            cl = array[0];
            el = array[1];
            array = LeftStep2(bl, cl, dl, el, al, words[12], 7);
            bl = array[0];
            dl = array[1];
            array = LeftStep2(al, bl, cl, dl, el, words[0], 12);
            al = array[0];
            cl = array[1];
            array = LeftStep2(el, al, bl, cl, dl, words[9], 15);
            el = array[0];
            bl = array[1];
            array = LeftStep2(dl, el, al, bl, cl, words[5], 9);
            dl = array[0];
            al = array[1];
            array = LeftStep2(cl, dl, el, al, bl, words[2], 11);
            cl = array[0];
            el = array[1];
            array = LeftStep2(bl, cl, dl, el, al, words[14], 7);
            bl = array[0];
            dl = array[1];
            array = LeftStep2(al, bl, cl, dl, el, words[11], 13);
            al = array[0];
            cl = array[1];
            array = LeftStep2(el, al, bl, cl, dl, words[8], 12);
            el = array[0];
            bl = array[1];
            // Left round 3 uses LeftStep3 with another word order beginning 3, 10, 14, 4.
            array = LeftStep3(dl, el, al, bl, cl, words[3], 11);
            dl = array[0];
            al = array[1];
            array = LeftStep3(cl, dl, el, al, bl, words[10], 13);
            cl = array[0];
            el = array[1];
            array = LeftStep3(bl, cl, dl, el, al, words[14], 6);
            bl = array[0];
            dl = array[1];
            array = LeftStep3(al, bl, cl, dl, el, words[4], 7);
            al = array[0];
            cl = array[1];
            array = LeftStep3(el, al, bl, cl, dl, words[9], 14);
            el = array[0];
            bl = array[1];
            array = LeftStep3(dl, el, al, bl, cl, words[15], 9);
            dl = array[0];
            al = array[1];
            array = LeftStep3(cl, dl, el, al, bl, words[8], 13);
            cl = array[0];
            el = array[1];
            array = LeftStep3(bl, cl, dl, el, al, words[1], 15);
            bl = array[0];
            dl = array[1];
            array = LeftStep3(al, bl, cl, dl, el, words[2], 14);
            al = array[0];
            cl = array[1];
            array = LeftStep3(el, al, bl, cl, dl, words[7], 8);
            el = array[0];
            bl = array[1];
            array = LeftStep3(dl, el, al, bl, cl, words[0], 13);
            dl = array[0];
            al = array[1];
            array = LeftStep3(cl, dl, el, al, bl, words[6], 6);
            cl = array[0];
            el = array[1];
            array = LeftStep3(bl, cl, dl, el, al, words[13], 5);
            bl = array[0];
            dl = array[1];
            array = LeftStep3(al, bl, cl, dl, el, words[11], 12);
            al = array[0];
            cl = array[1];
            array = LeftStep3(el, al, bl, cl, dl, words[5], 7);
            el = array[0];
            bl = array[1];
            array = LeftStep3(dl, el, al, bl, cl, words[12], 5);
            dl = array[0];
            al = array[1];
            // Left round 4 uses LeftStep4, beginning with words 1, 9, 11, 10.
            array = LeftStep4(cl, dl, el, al, bl, words[1], 11);
            cl = array[0];
            el = array[1];
            array = LeftStep4(bl, cl, dl, el, al, words[9], 12);
            bl = array[0];
            dl = array[1];
            array = LeftStep4(al, bl, cl, dl, el, words[11], 14);
            al = array[0];
            cl = array[1];
            array = LeftStep4(el, al, bl, cl, dl, words[10], 15);
            el = array[0];
            bl = array[1];
            array = LeftStep4(dl, el, al, bl, cl, words[0], 14);
            dl = array[0];
            al = array[1];
            array = LeftStep4(cl, dl, el, al, bl, words[8], 15);
            cl = array[0];
            el = array[1];
            array = LeftStep4(bl, cl, dl, el, al, words[12], 9);
            bl = array[0];
            dl = array[1];
            array = LeftStep4(al, bl, cl, dl, el, words[4], 8);
            al = array[0];
            cl = array[1];
            array = LeftStep4(el, al, bl, cl, dl, words[13], 9);
            el = array[0];
            bl = array[1];
            array = LeftStep4(dl, el, al, bl, cl, words[3], 14);
            dl = array[0];
            al = array[1];
            array = LeftStep4(cl, dl, el, al, bl, words[7], 5);
            cl = array[0];
            el = array[1];
            array = LeftStep4(bl, cl, dl, el, al, words[15], 6);
            bl = array[0];
            dl = array[1];
            array = LeftStep4(al, bl, cl, dl, el, words[14], 8);
            al = array[0];
            cl = array[1];
            array = LeftStep4(el, al, bl, cl, dl, words[5], 6);
            el = array[0];
            bl = array[1];
            array = LeftStep4(dl, el, al, bl, cl, words[6], 5);
            dl = array[0];
            al = array[1];
            array = LeftStep4(cl, dl, el, al, bl, words[2], 12);
            cl = array[0];
            el = array[1];
            // Left round 5 uses LeftStep5, beginning with words 4, 0, 5, 9; after it the left
            // line's five results are final.
            array = LeftStep5(bl, cl, dl, el, al, words[4], 9);
            bl = array[0];
            dl = array[1];
            array = LeftStep5(al, bl, cl, dl, el, words[0], 15);
            al = array[0];
            cl = array[1];
            array = LeftStep5(el, al, bl, cl, dl, words[5], 5);
            el = array[0];
            bl = array[1];
            array = LeftStep5(dl, el, al, bl, cl, words[9], 11);
            dl = array[0];
            al = array[1];
            array = LeftStep5(cl, dl, el, al, bl, words[7], 6);
            cl = array[0];
            el = array[1];
            array = LeftStep5(bl, cl, dl, el, al, words[12], 8);
            bl = array[0];
            dl = array[1];
            array = LeftStep5(al, bl, cl, dl, el, words[2], 13);
            al = array[0];
            cl = array[1];
            array = LeftStep5(el, al, bl, cl, dl, words[10], 12);
            el = array[0];
            bl = array[1];
            array = LeftStep5(dl, el, al, bl, cl, words[14], 5);
            dl = array[0];
            al = array[1];
            array = LeftStep5(cl, dl, el, al, bl, words[1], 12);
            cl = array[0];
            el = array[1];
            array = LeftStep5(bl, cl, dl, el, al, words[3], 13);
            bl = array[0];
            dl = array[1];
            array = LeftStep5(al, bl, cl, dl, el, words[8], 14);
            al = array[0];
            cl = array[1];
            array = LeftStep5(el, al, bl, cl, dl, words[11], 11);
            el = array[0];
            bl = array[1];
            array = LeftStep5(dl, el, al, bl, cl, words[6], 8);
            dl = array[0];
            al = array[1];
            array = LeftStep5(cl, dl, el, al, bl, words[15], 5);
            cl = array[0];
            el = array[1];
            array = LeftStep5(bl, cl, dl, el, al, words[13], 6);
            bl = array[0];
            dl = array[1];
            // Right round 1 starts from the untouched ar to er copies and uses RightStep1, whose
            // function is F5, with its own word order beginning 5, 14, 7, 0. The right line
            // applies the round functions in the reverse of the left line's order.
            array = RightStep1(ar, br, cr, dr, er, words[5], 8);
            ar = array[0];
            cr = array[1];
            array = RightStep1(er, ar, br, cr, dr, words[14], 9);
            er = array[0];
            br = array[1];
            array = RightStep1(dr, er, ar, br, cr, words[7], 9);
            dr = array[0];
            ar = array[1];
            array = RightStep1(cr, dr, er, ar, br, words[0], 11);
            cr = array[0];
            er = array[1];
            array = RightStep1(br, cr, dr, er, ar, words[9], 13);
            br = array[0];
            dr = array[1];
            array = RightStep1(ar, br, cr, dr, er, words[2], 15);
            ar = array[0];
            cr = array[1];
            array = RightStep1(er, ar, br, cr, dr, words[11], 15);
            er = array[0];
            br = array[1];
            array = RightStep1(dr, er, ar, br, cr, words[4], 5);
            dr = array[0];
            ar = array[1];
            array = RightStep1(cr, dr, er, ar, br, words[13], 7);
            cr = array[0];
            er = array[1];
            array = RightStep1(br, cr, dr, er, ar, words[6], 7);
            br = array[0];
            dr = array[1];
            array = RightStep1(ar, br, cr, dr, er, words[15], 8);
            ar = array[0];
            cr = array[1];
            array = RightStep1(er, ar, br, cr, dr, words[8], 11);
            er = array[0];
            br = array[1];
            array = RightStep1(dr, er, ar, br, cr, words[1], 14);
            dr = array[0];
            ar = array[1];
            array = RightStep1(cr, dr, er, ar, br, words[10], 14);
            cr = array[0];
            er = array[1];
            array = RightStep1(br, cr, dr, er, ar, words[3], 12);
            br = array[0];
            dr = array[1];
            array = RightStep1(ar, br, cr, dr, er, words[12], 6);
            ar = array[0];
            cr = array[1];
            // Right round 2 uses RightStep2 (F4), beginning with words 6, 11, 3, 7.
            array = RightStep2(er, ar, br, cr, dr, words[6], 9);
            er = array[0];
            br = array[1];
            array = RightStep2(dr, er, ar, br, cr, words[11], 13);
            dr = array[0];
            ar = array[1];
            array = RightStep2(cr, dr, er, ar, br, words[3], 15);
            cr = array[0];
            er = array[1];
            array = RightStep2(br, cr, dr, er, ar, words[7], 7);
            br = array[0];
            dr = array[1];
            array = RightStep2(ar, br, cr, dr, er, words[0], 12);
            ar = array[0];
            cr = array[1];
            array = RightStep2(er, ar, br, cr, dr, words[13], 8);
            er = array[0];
            br = array[1];
            array = RightStep2(dr, er, ar, br, cr, words[5], 9);
            dr = array[0];
            ar = array[1];
            array = RightStep2(cr, dr, er, ar, br, words[10], 11);
            cr = array[0];
            er = array[1];
            array = RightStep2(br, cr, dr, er, ar, words[14], 7);
            br = array[0];
            dr = array[1];
            array = RightStep2(ar, br, cr, dr, er, words[15], 7);
            ar = array[0];
            cr = array[1];
            array = RightStep2(er, ar, br, cr, dr, words[8], 12);
            er = array[0];
            br = array[1];
            array = RightStep2(dr, er, ar, br, cr, words[12], 7);
            dr = array[0];
            ar = array[1];
            array = RightStep2(cr, dr, er, ar, br, words[4], 6);
            cr = array[0];
            er = array[1];
            array = RightStep2(br, cr, dr, er, ar, words[9], 15);
            br = array[0];
            dr = array[1];
            array = RightStep2(ar, br, cr, dr, er, words[1], 13);
            ar = array[0];
            cr = array[1];
            array = RightStep2(er, ar, br, cr, dr, words[2], 11);
            er = array[0];
            br = array[1];
            // Right round 3 uses RightStep3 (F3), beginning with words 15, 5, 1, 3.
            array = RightStep3(dr, er, ar, br, cr, words[15], 9);
            dr = array[0];
            ar = array[1];
            array = RightStep3(cr, dr, er, ar, br, words[5], 7);
            cr = array[0];
            er = array[1];
            array = RightStep3(br, cr, dr, er, ar, words[1], 15);
            br = array[0];
            dr = array[1];
            array = RightStep3(ar, br, cr, dr, er, words[3], 11);
            ar = array[0];
            cr = array[1];
            array = RightStep3(er, ar, br, cr, dr, words[7], 8);
            er = array[0];
            br = array[1];
            array = RightStep3(dr, er, ar, br, cr, words[14], 6);
            dr = array[0];
            ar = array[1];
            array = RightStep3(cr, dr, er, ar, br, words[6], 6);
            cr = array[0];
            er = array[1];
            array = RightStep3(br, cr, dr, er, ar, words[9], 14);
            br = array[0];
            dr = array[1];
            array = RightStep3(ar, br, cr, dr, er, words[11], 12);
            ar = array[0];
            cr = array[1];
            array = RightStep3(er, ar, br, cr, dr, words[8], 13);
            er = array[0];
            br = array[1];
            array = RightStep3(dr, er, ar, br, cr, words[12], 5);
            dr = array[0];
            ar = array[1];
            array = RightStep3(cr, dr, er, ar, br, words[2], 14);
            cr = array[0];
            er = array[1];
            array = RightStep3(br, cr, dr, er, ar, words[10], 13);
            br = array[0];
            dr = array[1];
            array = RightStep3(ar, br, cr, dr, er, words[0], 13);
            ar = array[0];
            cr = array[1];
            array = RightStep3(er, ar, br, cr, dr, words[4], 7);
            er = array[0];
            br = array[1];
            array = RightStep3(dr, er, ar, br, cr, words[13], 5);
            dr = array[0];
            ar = array[1];
            // Right round 4 uses RightStep4 (F2), beginning with words 8, 6, 4, 1.
            array = RightStep4(cr, dr, er, ar, br, words[8], 15);
            cr = array[0];
            er = array[1];
            array = RightStep4(br, cr, dr, er, ar, words[6], 5);
            br = array[0];
            dr = array[1];
            array = RightStep4(ar, br, cr, dr, er, words[4], 8);
            ar = array[0];
            cr = array[1];
            array = RightStep4(er, ar, br, cr, dr, words[1], 11);
            er = array[0];
            br = array[1];
            array = RightStep4(dr, er, ar, br, cr, words[3], 14);
            dr = array[0];
            ar = array[1];
            array = RightStep4(cr, dr, er, ar, br, words[11], 14);
            cr = array[0];
            er = array[1];
            array = RightStep4(br, cr, dr, er, ar, words[15], 6);
            br = array[0];
            dr = array[1];
            array = RightStep4(ar, br, cr, dr, er, words[0], 14);
            ar = array[0];
            cr = array[1];
            array = RightStep4(er, ar, br, cr, dr, words[5], 6);
            er = array[0];
            br = array[1];
            array = RightStep4(dr, er, ar, br, cr, words[12], 9);
            dr = array[0];
            ar = array[1];
            array = RightStep4(cr, dr, er, ar, br, words[2], 12);
            cr = array[0];
            er = array[1];
            array = RightStep4(br, cr, dr, er, ar, words[13], 9);
            br = array[0];
            dr = array[1];
            array = RightStep4(ar, br, cr, dr, er, words[9], 12);
            ar = array[0];
            cr = array[1];
            array = RightStep4(er, ar, br, cr, dr, words[7], 5);
            er = array[0];
            br = array[1];
            array = RightStep4(dr, er, ar, br, cr, words[10], 15);
            dr = array[0];
            ar = array[1];
            array = RightStep4(cr, dr, er, ar, br, words[14], 8);
            cr = array[0];
            er = array[1];
            // Right round 5 uses RightStep5 (F1, no added constant), beginning with words 12, 15,
            // 10, 4.
            array = RightStep5(br, cr, dr, er, ar, words[12], 8);
            br = array[0];
            dr = array[1];
            array = RightStep5(ar, br, cr, dr, er, words[15], 5);
            ar = array[0];
            cr = array[1];
            array = RightStep5(er, ar, br, cr, dr, words[10], 12);
            er = array[0];
            br = array[1];
            array = RightStep5(dr, er, ar, br, cr, words[4], 9);
            dr = array[0];
            ar = array[1];
            array = RightStep5(cr, dr, er, ar, br, words[1], 12);
            cr = array[0];
            er = array[1];
            array = RightStep5(br, cr, dr, er, ar, words[5], 5);
            br = array[0];
            dr = array[1];
            array = RightStep5(ar, br, cr, dr, er, words[8], 14);
            ar = array[0];
            cr = array[1];
            array = RightStep5(er, ar, br, cr, dr, words[7], 6);
            er = array[0];
            br = array[1];
            array = RightStep5(dr, er, ar, br, cr, words[6], 8);
            dr = array[0];
            ar = array[1];
            array = RightStep5(cr, dr, er, ar, br, words[2], 13);
            cr = array[0];
            er = array[1];
            array = RightStep5(br, cr, dr, er, ar, words[13], 6);
            br = array[0];
            dr = array[1];
            array = RightStep5(ar, br, cr, dr, er, words[14], 5);
            ar = array[0];
            cr = array[1];
            array = RightStep5(er, ar, br, cr, dr, words[0], 15);
            er = array[0];
            br = array[1];
            array = RightStep5(dr, er, ar, br, cr, words[3], 13);
            dr = array[0];
            ar = array[1];
            array = RightStep5(cr, dr, er, ar, br, words[9], 11);
            cr = array[0];
            er = array[1];
            array = RightStep5(br, cr, dr, er, ar, words[11], 11);
            br = array[0];
            dr = array[1];
            // Combines each new chaining word from one old state word plus one left and one right
            // result, shifted one position. The new state[0] is built in dr first because it needs
            // the old state[1], which the next line overwrites. state[0] is read into state[4]
            // before it is finally replaced.
            dr += cl + state[1];
            state[1] = state[2] + dl + er;
            state[2] = state[3] + el + ar;
            state[3] = state[4] + al + br;
            state[4] = state[0] + bl + cr;
            state[0] = dr;
        }

        /// <summary>
        /// Assembles a word least significant byte first: bytes 01 02 03 04 at offset give
        /// 0x04030201. The masks keep each byte in its own eight bits.
        /// </summary>
        private static uint ReadUInt32(byte[] data, int offset)
        {
            uint num = (uint)data[offset + 3] << 24 & 4278190080u | (uint)data[offset + 2] << 16 & 16711680u | (uint)data[offset + 1] << 8 & 65280u | data[offset] & 255u;
            return num;
        }

        /// <summary>
        /// Inverse of ReadUInt32: writes the low byte at offset and the high byte at offset + 3, so
        /// 0x04030201 becomes 01 02 03 04.
        /// </summary>
        private static void WriteUInt32(uint value, byte[] data, int offset)
        {
            data[offset + 3] = (byte)(value >> 24 & 255u);
            data[offset + 2] = (byte)(value >> 16 & 255u);
            data[offset + 1] = (byte)(value >> 8 & 255u);
            data[offset] = (byte)(value & 255u);
        }

        /// <summary>
        /// Circular left shift of a 32-bit value; the shifts used here are 5 to 15, so both shift
        /// amounts stay between 1 and 31.
        /// </summary>
        private static uint RotateLeft(uint value, uint count)
        {
            uint num = value << (int)count | value >> 32 - (int)count;
            return num;
        }

        /// <summary>
        /// Bitwise parity of the three inputs; the first left round and last right round use it.
        /// </summary>
        private static uint F1(uint x, uint y, uint z)
        {
            uint num = x ^ y ^ z;
            return num;
        }

        /// <summary>
        /// Bitwise choice: each bit comes from y where x has a 1, and from z where x has a 0.
        /// </summary>
        private static uint F2(uint x, uint y, uint z)
        {
            uint num = (x & y) | (~x & z);
            return num;
        }

        /// <summary>
        /// Each result bit is 1 where x is set or y is clear, then flipped wherever z is set.
        /// </summary>
        private static uint F3(uint x, uint y, uint z)
        {
            uint num = (x | ~y) ^ z;
            return num;
        }

        /// <summary>
        /// Bitwise choice driven by z: each bit comes from x where z has a 1, and from y where z
        /// has a 0.
        /// </summary>
        private static uint F4(uint x, uint y, uint z)
        {
            uint num = (x & z) | (y & ~z);
            return num;
        }

        /// <summary>
        /// XORs x with the bits where y is set or z is clear; used in the last left round and the
        /// first right round.
        /// </summary>
        private static uint F5(uint x, uint y, uint z)
        {
            uint num = x ^ (y | ~z);
            return num;
        }

        /// <summary>
        /// One step: adds the mixing function of b, c, d and the message word to a, rotates by
        /// shift, then adds e. It returns the new a together with c rotated left by 10, as a
        /// two-element array that the caller unpacks into the matching variables. All ten step
        /// methods share this shape and differ only in function and constant.
        /// </summary>
        private static uint[] LeftStep1(uint a, uint b, uint c, uint d, uint e, uint word, uint shift)
        {
            a += F1(b, c, d) + word;
            a = RotateLeft(a, shift) + e;
            c = RotateLeft(c, 10);
            uint[] result;
            uint[] array = new uint[] { a, c };
            result = array;
            return result;
        }

        /// <summary>
        /// Same step shape as LeftStep1 but with F2 and an added round constant.
        /// </summary>
        private static uint[] LeftStep2(uint a, uint b, uint c, uint d, uint e, uint word, uint shift)
        {
            a += F2(b, c, d) + word + 1518500249u;
            a = RotateLeft(a, shift) + e;
            c = RotateLeft(c, 10);
            uint[] result;
            uint[] array = new uint[] { a, c };
            result = array;
            return result;
        }

        /// <summary>
        /// Same step shape with F3 and this round's constant.
        /// </summary>
        private static uint[] LeftStep3(uint a, uint b, uint c, uint d, uint e, uint word, uint shift)
        {
            a += F3(b, c, d) + word + 1859775393u;
            a = RotateLeft(a, shift) + e;
            c = RotateLeft(c, 10);
            uint[] result;
            uint[] array = new uint[] { a, c };
            result = array;
            return result;
        }

        /// <summary>
        /// Same step shape with F4 and this round's constant.
        /// </summary>
        private static uint[] LeftStep4(uint a, uint b, uint c, uint d, uint e, uint word, uint shift)
        {
            a += F4(b, c, d) + word + 2400959708u;
            a = RotateLeft(a, shift) + e;
            c = RotateLeft(c, 10);
            uint[] result;
            uint[] array = new uint[] { a, c };
            result = array;
            return result;
        }

        /// <summary>
        /// Same step shape with F5 and this round's constant; it is the final left round.
        /// </summary>
        private static uint[] LeftStep5(uint a, uint b, uint c, uint d, uint e, uint word, uint shift)
        {
            a += F5(b, c, d) + word + 2840853838u;
            a = RotateLeft(a, shift) + e;
            c = RotateLeft(c, 10);
            uint[] result;
            uint[] array = new uint[] { a, c };
            result = array;
            return result;
        }

        /// <summary>
        /// Last right round: F1 with no added constant, mirroring the first left round.
        /// </summary>
        private static uint[] RightStep5(uint a, uint b, uint c, uint d, uint e, uint word, uint shift)
        {
            a += F1(b, c, d) + word;
            a = RotateLeft(a, shift) + e;
            c = RotateLeft(c, 10);
            uint[] result;
            uint[] array = new uint[] { a, c };
            result = array;
            return result;
        }

        /// <summary>
        /// Fourth right round: F2 plus its own constant, distinct from the left line's F2 constant.
        /// </summary>
        private static uint[] RightStep4(uint a, uint b, uint c, uint d, uint e, uint word, uint shift)
        {
            a += F2(b, c, d) + word + 2053994217u;
            a = RotateLeft(a, shift) + e;
            c = RotateLeft(c, 10);
            uint[] result;
            uint[] array = new uint[] { a, c };
            result = array;
            return result;
        }

        /// <summary>
        /// Third right round: F3 plus its own constant.
        /// </summary>
        private static uint[] RightStep3(uint a, uint b, uint c, uint d, uint e, uint word, uint shift)
        {
            a += F3(b, c, d) + word + 1836072691u;
            a = RotateLeft(a, shift) + e;
            c = RotateLeft(c, 10);
            uint[] result;
            uint[] array = new uint[] { a, c };
            result = array;
            return result;
        }

        /// <summary>
        /// Second right round: F4 plus its own constant.
        /// </summary>
        private static uint[] RightStep2(uint a, uint b, uint c, uint d, uint e, uint word, uint shift)
        {
            a += F4(b, c, d) + word + 1548603684u;
            a = RotateLeft(a, shift) + e;
            c = RotateLeft(c, 10);
            uint[] result;
            uint[] array = new uint[] { a, c };
            result = array;
            return result;
        }

        /// <summary>
        /// First right round: F5 plus its own constant.
        /// </summary>
        private static uint[] RightStep1(uint a, uint b, uint c, uint d, uint e, uint word, uint shift)
        {
            a += F5(b, c, d) + word + 1352829926u;
            a = RotateLeft(a, shift) + e;
            c = RotateLeft(c, 10);
            uint[] result;
            uint[] array = new uint[] { a, c };
            result = array;
            return result;
        }

        /// <summary>
        /// Closes the stream once the loop ends, which happens when key2 XOR key1 equals 83; the
        /// loop body does nothing.
        /// </summary>
        internal static void CloseStream(Stream stream, int key1, int key2)
        {
            while ((key2 ^ key1) != 83)
            {
            }
            stream.Close();
        }

        /// <summary>
        /// Returns the Response carried by the WebException once key2 XOR key1 equals 26; the loop
        /// body does nothing.
        /// </summary>
        internal static WebResponse GetWebResponse(WebException exception, int key1, int key2)
        {
            while ((key2 ^ key1) != 26)
            {
            }
            return exception.Response;
        }
    }
}
