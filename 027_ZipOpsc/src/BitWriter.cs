/*
 * Packs bit fields into a growable byte window, least-significant bit first, and lets callers
 * drain the finished bytes. WriteBits stores two bytes whenever sixteen or more bits are pending,
 * and FlushBits writes out a final partial field. ReadBytes copies the bytes from readPos up to
 * writePos, and once both meet it rewinds them to zero.
 */
namespace ZipOpsc
{
    using System.Runtime.InteropServices;
	
    internal sealed class BitWriter
    {
        protected internal byte[] window;
        internal int readPos;
        internal int writePos;
        internal int bitBuffer;
        internal int bitCount;
        internal int limit;
        public BitWriter() : base()
        {
            // limit leaves 20 bytes of headroom below the end of the window, which is the same
            // margin GrowBuffer restores. This keeps the two-byte store in WriteBits inside the
            // array.
            this.window = new byte[33068];
            this.limit = 33048;
		
		}
        /// <summary>
        /// Drops buffered bytes and the pending bit count, but the window keeps whatever size it
        /// has grown to.
        /// </summary>
        public void Reset()
        {
            this.readPos = 0;
            this.writePos = 0;
            this.bitCount = 0;
		
		}
        /// <summary>
        /// All existing bytes are copied, so readPos and writePos stay valid. For example, a
        /// 33068-byte window becomes 66136 bytes with a limit of 66116.
        /// </summary>
        public void GrowBuffer()
        {
            System.Array grown;
            grown = new byte[this.window.Length * 2];
            ZipUtilities.CopyBlock(this.window, 0, (byte[])grown, 0, this.window.Length);
            this.window = (byte[])grown;
            this.limit = this.window.Length - 20;
		
		}
        /// <summary>
        /// Writes one byte if any bits are pending and a second byte if more than eight are, so at
        /// most sixteen pending bits reach the window. The method grows the window only when it is
        /// completely full.
        /// </summary>
        public void FlushBits()
        {
            bool flag = this.writePos == this.window.Length;
            if (flag)
            {
                this.GrowBuffer();
            }
            flag = this.bitCount <= 0;
            int position;
            if (!flag)
            {
                byte[] target = this.window;
                this.writePos = (position = this.writePos) + 1;
                target[position] = (byte)this.bitBuffer;
            }
            flag = this.bitCount <= 8;
            if (!flag)
            {
                byte[] target = this.window;
                this.writePos = (position = this.writePos) + 1;
                target[position] = (byte)(this.bitBuffer >> 8);
            }
            this.bitBuffer = 0;
            this.bitCount = 0;
		
		}
        /// <summary>
        /// value is ORed in above the bits already held, so it must fit in count bits. For example,
        /// with 5 bits pending, WriteBits(0x7FF, 11) brings the total to 16, stores both bytes and
        /// leaves 0 bits pending.
        /// </summary>
        public void WriteBits(int value, int count)
        {
            this.bitBuffer = this.bitBuffer | value << (this.bitCount & 31);
            this.bitCount = this.bitCount + count;
            bool flag = this.bitCount < 16;
            if (!flag)
            {
                flag = this.writePos <= this.limit;
                if (!flag)
                {
                    this.GrowBuffer();
                }
                byte[] target = this.window;
                int position;
                this.writePos = (position = this.writePos) + 1;
                target[position] = (byte)this.bitBuffer;
                byte[] next = this.window;
                this.writePos = (position = this.writePos) + 1;
                next[position] = (byte)(this.bitBuffer >> 8);
                this.bitBuffer >>= 16;
                this.bitCount -= 16;
            }
		
		}
        public bool IsEmpty()
        {
            bool empty = this.writePos == 0;
            return empty;
		
		}
        [StructLayout(LayoutKind.Auto)]
        internal struct Slot
        {
            internal SlotPayload payload;
		}
        /// <summary>
        /// If eight or more bits are pending, one whole byte is moved into the window first. The
        /// copy length comes from BlockMath.U applied to the requested count and the unread byte
        /// count, and that length is what the method returns.
        /// </summary>
        public int ReadBytes(byte[] output, int offset, int count)
        {
            int result;
            bool flag = this.bitCount < 8;
            if (!flag)
            {
                byte[] target = this.window;
                int position;
                this.writePos = (position = this.writePos) + 1;
                target[position] = (byte)this.bitBuffer;
                this.bitBuffer >>= 8;
                this.bitCount -= 8;
            }
            count = BlockMath.U(count, this.writePos - this.readPos, 'ʗ', '˝');
            ZipUtilities.CopyBlock(this.window, this.readPos, output, offset, count);
            this.readPos += count;
            flag = this.readPos == this.writePos;
            if (flag)
            {
                this.readPos = this.writePos = 0;
            }
            result = count;
            return result;
		
		}
        internal static System.Text.RegularExpressions.Match FindMatch<T0>(T0 matches, int index, char key, int salt) where T0 : System.Text.RegularExpressions.MatchCollection
        {
            return matches[index];
		}
        internal static byte[] ComputeHashBytes<T0>(T0 algorithm, byte[] data, char key, int salt) where T0 : System.Security.Cryptography.HashAlgorithm
        {
            return algorithm.ComputeHash(data);
		}
	}
}
