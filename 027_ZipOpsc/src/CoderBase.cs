/*
 * Holds coder state: an input slice read one byte at a time, a BitWriter for output, a running
 * byte count and a mode. A caller sets input with SetInput and switches mode with StartEncoding
 * (1) or FinishEncoding (3). It then calls the subclass's Encode and drains output through
 * ReadCounted or ReadAligned.
 */
namespace ZipOpsc
{
	
    internal abstract class CoderBase
    {
        internal static short NoValue = -1;
        internal byte[] buffer;
        internal int state;
        internal int phase;
        internal byte[] input;
        internal int inPos;
        internal int inEnd;
        internal long totalBytes;
        internal BitWriter bits;
        internal int mode;
		
        /// <summary>
        /// bits must already be assigned when Reset is called, because bits.Reset runs
        /// unconditionally.
        /// </summary>
        public virtual void Reset()
        {
            this.mode = 0;
            this.totalBytes = 0L;
            this.bits.Reset();
            this.state = 1;
            this.phase = 1;
		
		}
        public abstract int Encode(byte[] data, int offset, int count);
        public long GetTotalBytes()
        {
            long total = this.totalBytes;
            return total;
		
		}
        public bool IsInputEmpty()
        {
            bool empty = this.inPos == this.inEnd && this.bits.IsEmpty();
            return empty;
		
		}
        public bool IsFinishing()
        {
            bool finishing = this.mode == 2 && this.bits.IsEmpty();
            return finishing;
		
		}
        public bool IsStarted()
        {
            bool started = this.mode == 0 && this.bits.IsEmpty();
            return started;
		
		}
        public int ReadCounted(byte[] output, int offset, int count)
        {
            int read = this.bits.ReadBytes(output, offset, count);
            this.totalBytes += read;
            int result = read;
            return result;
		
		}
        /// <summary>
        /// Pending bits are first closed off with three zero bits, then a flush to a byte boundary,
        /// then a 16-bit 0 followed by its complement 65535. Unlike ReadCounted, this path leaves
        /// totalBytes unchanged.
        /// </summary>
        public int ReadAligned(byte[] output, int offset, int count)
        {
            int read;
            bool noPendingBits = this.bits.bitCount <= 0;
            if (!noPendingBits)
            {
                this.bits.WriteBits(0, 3);
                this.bits.FlushBits();
                this.bits.WriteBits(0, 16);
                this.bits.WriteBits(65535, 16);
            }
            read = this.bits.ReadBytes(output, offset, count);
            return read;
		
		}
        public void SetInput(byte[] data, int offset, int count)
        {
            this.input = data;
            this.inPos = offset;
            // inEnd is exclusive, so offset 10 with count 5 makes bytes 10 through 14 readable.
            this.inEnd = offset + count;
		
		}
        public void StartEncoding()
        {
            this.mode = 1;
		
		}
        public void FinishEncoding()
        {
            this.mode = 3;
		
		}
        /// <summary>
        /// Returns the next input byte as 0 to 255, or -1 once inPos reaches inEnd.
        /// </summary>
        internal int ReadByte()
        {
            int value;
            bool empty = this.inPos >= this.inEnd;
            if (!empty)
            {
                byte[] source = this.input;
                int position;
                this.inPos = (position = this.inPos) + 1;
                value = source[position] & 255;
            }
            else
            {
                value = -1;
            }
            return value;
		
		}
	}
}
