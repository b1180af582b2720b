/*
 * Holds the shared state of a compressor: an input window that SetInput fills and ReadInputByte
 * drains one byte at a time, a Phase value, a BitStream in Codec and a TotalBytes counter.
 * MarkStarted sets Phase to 1 and MarkFinished sets it to 3. Subclasses implement ProcessBuffer.
 * IsInputExhausted, IsFlushComplete and IsReady each combine the window or Phase with Codec.cI().
 */
namespace App.Metadata
{
    /// <summary>
    /// Base class of the compressors that encode entry data.
    /// </summary>
    internal abstract class CompressionStream
    {
        internal byte[] WorkBuffer;
        internal int StateFlag;
        internal int Mode;
        internal byte[] InputBuffer;
        internal int InputOffset;
        internal int InputEnd;
        internal long TotalBytes;
        internal BitStream Codec;
        internal int Phase;

        public abstract int ProcessBuffer(byte[] buffer, int offset, int count);

        /// <summary>
        /// Codec must be non-null here, so a subclass assigns it before calling this method.
        /// </summary>
        public virtual void ResetState()
        {
            this.Phase = 0;
            TotalBytes = 0L;
            Codec.cS();
            StateFlag = 1;
            this.Mode = 1;
        }

        public long GetTotalBytes()
        {
            return TotalBytes;
        }

        public bool IsInputExhausted()
        {
            return this.InputOffset == this.InputEnd && Codec.cI();
        }

        public bool IsFlushComplete()
        {
            return this.Phase == 2 && Codec.cI();
        }

        public bool IsReady()
        {
            return this.Phase == 0 && Codec.cI();
        }

        /// <summary>
        /// Only this path adds the count returned by Codec.M to TotalBytes; CompressWithHeader does
        /// not.
        /// </summary>
        public int CompressInto(byte[] buffer, int offset, int count)
        {
            int written = Codec.M(buffer, offset, count);
            TotalBytes += written;
            return written;
        }

        public int CompressWithHeader(byte[] buffer, int offset, int count)
        {
            if (Codec.c > 0)
            {
                Codec.Na(0, 3);
                Codec.cM();
                Codec.Na(0, 16);
                Codec.Na(65535, 16);
            }
            return Codec.M(buffer, offset, count);
        }

        public void SetInput(byte[] buffer, int offset, int count)
        {
            this.InputBuffer = buffer;
            this.InputOffset = offset;
            // InputEnd is exclusive. For example, offset 10 and count 5 make bytes 10 to 14
            // readable and set InputEnd to 15.
            this.InputEnd = offset + count;
        }

        public void MarkStarted()
        {
            this.Phase = 1;
        }

        public void MarkFinished()
        {
            this.Phase = 3;
        }

        internal int ReadInputByte()
        {
            if (this.InputOffset >= this.InputEnd)
            {
                return -1;
            }
            // The mask keeps the result between 0 and 255, so -1 stays distinct as the end marker.
            return InputBuffer[InputOffset++] & 255;
        }

        protected CompressionStream()
        {
        }

        internal static short UnsetValue = -1;
    }
}
