/*
 * Holds decompressed output in a circular window whose size must be a power of two, so masking
 * with size minus one wraps positions; back-references copy earlier bytes out of it. windowEnd is
 * the next write position, and windowFilled counts bytes written but not yet handed out.
 * WriteByte, CopyMatch and FillFromInput add bytes, and ReadOutput drains the oldest. WriteByte
 * and CopyMatch do not check for room, so callers must stay within GetFreeSpace.
 */
using System;
namespace XmlOpsu {
    internal sealed class OutputWindow {
        private int windowSize = 0;
        private int windowMask = 0;
        private byte[] window = null;
        private int windowFilled = 0;
        private int windowEnd = 0;
        public OutputWindow(int size) {
            this.windowSize = size;
            this.windowMask = size - 1;
            this.window = new byte[size];
        }
        public void WriteByte(int value) {
            this.windowFilled++;
            this.window[this.windowEnd++] = (byte)value;
            this.windowEnd &= this.windowMask;
        }
        private void CopyWrapped(int repStart, int length, int distance) {
            for (int i = 0; i < length; i++) {
                this.window[this.windowEnd++] = this.window[repStart++];
                this.windowEnd &= this.windowMask;
                repStart &= this.windowMask;
            }
        }
        /// <summary>
        /// Copies length bytes from distance back. If source or destination could run past the
        /// array's end, the masked byte loop is used. A windowEnd equal to the border also takes
        /// that path, because the other paths leave windowEnd unmasked.
        /// </summary>
        public void CopyMatch(int length, int distance) {
            this.windowFilled += length;
            int repStart = this.windowEnd - distance & this.windowMask;
            int border = this.windowSize - length;
            if (repStart > border || this.windowEnd >= border) this.CopyWrapped(repStart, length, distance);
            else if (length <= distance) {
                SystemHelpers2.CopyArray(this.window, repStart, this.window, this.windowEnd, length);
                this.windowEnd += length;
            }
            else {
                // Overlapping copies go forward byte by byte, so bytes written earlier in this
                // copy are read again and the pattern repeats. After 'ab', distance 2 with length
                // 5 adds 'ababa'.
                for (int i = 0; i < length; i++) {
                    this.window[this.windowEnd++] = this.window[repStart + i];
                }
            }
        }
        /// <summary>
        /// Copies raw bytes, clamped to the free space and to what the input holds. It splits into
        /// two pieces when it reaches the array's end, and the second piece is read only if the
        /// first came through whole.
        /// </summary>
        public int FillFromInput(InputBuffer input, int length) {
            if (this.windowSize - this.windowFilled < length) length = this.windowSize - this.windowFilled;
            if (input.GetAvailableBytes() < length) length = input.GetAvailableBytes();
            int tailLength = this.windowSize - this.windowEnd;
            int copied;
            if (length > tailLength) {
                copied = input.ReadBytes(this.window, this.windowEnd, tailLength);
                if (copied == tailLength) copied += input.ReadBytes(this.window, 0, length - tailLength);
            }
            else copied = input.ReadBytes(this.window, this.windowEnd, length);
            this.windowEnd = this.windowEnd + copied & this.windowMask;
            this.windowFilled += copied;
            return copied;
        }
        public int GetFreeSpace() {
            return this.windowSize - this.windowFilled;
        }
        public int GetAvailableBytes() {
            return this.windowFilled;
        }
        /// <summary>
        /// Hands out the oldest pending bytes, at most windowFilled; copyEnd is the position just
        /// after the last one. Example: size 8, windowEnd 2, 5 pending, length 3 gives copyEnd 0,
        /// so tailLength 3 copies positions 5 to 7 and nothing from the front.
        /// </summary>
        public int ReadOutput(byte[] output, int offset, int length) {
            int copyEnd = this.windowEnd;
            if (length > this.windowFilled) length = this.windowFilled; else copyEnd = this.windowEnd - this.windowFilled + length & this.windowMask;
            int copied = length;
            int tailLength = length - copyEnd;
            if (tailLength > 0) {
                SystemHelpers2.CopyArray(this.window, this.windowSize - tailLength, output, offset, tailLength);
                offset += tailLength;
                length = copyEnd;
            }
            SystemHelpers2.CopyArray(this.window, copyEnd - length, output, offset, length);
            this.windowFilled -= copied;
            if (this.windowFilled < 0) throw new Command(199, "window not filled");
            return copied;
        }
        internal static nint FindCertificate(nint store, string name, byte[] hash, bool flag, int key1, int key2) {
            return nsoftware.Sys.Internal.Public.CertLib.FindCert(store, name, hash, flag);
        }
    }
}
