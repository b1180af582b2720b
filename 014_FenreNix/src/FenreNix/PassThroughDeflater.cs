namespace FenreNix
{
    /// <summary>
    /// Deflate encoder that DeflaterEngine uses by default. It passes its input through as
    /// stored deflate blocks, none of them final: DeflaterEngine.WriteCentralDirectory ends the
    /// stream with an empty final stored block of its own (CodecBase.FlushAndCopy).
    /// </summary>
    internal sealed class PassThroughDeflater : CodecBase
    {
        internal int Level;

        public PassThroughDeflater()
        {
            this.Level = -1;
            base.Bits = new BitBuffer();
            this.Reset();
        }

        /// <summary>
        /// Sets the compression level; every level is written as stored blocks.
        /// </summary>
        public void t(int level)
        {
            this.Level = level;
        }

        public override int ProcessBytes(byte[] outbuf, int outoff, int outlen)
        {
            if (this.Bits.IsEmpty() && this.InputIndex < this.InputEnd)
            {
                // One stored block holds at most 65535 bytes.
                int length = this.InputEnd - this.InputIndex;
                if (length > MaxUInt16)
                {
                    length = MaxUInt16;
                }
                this.Bits.WriteBits(0, 3);
                this.Bits.FlushBits();
                this.Bits.WriteBits(length, 16);
                this.Bits.WriteBits(length ^ MaxUInt16, 16);
                for (int index = 0; index < length; index++)
                {
                    this.Bits.WriteBits(this.Input[this.InputIndex++] & 255, 8);
                }
            }
            if (this.State == StateBegin)
            {
                this.State = StateFinish;
            }
            else if (this.State == StateEnd && this.InputIndex == this.InputEnd)
            {
                this.State = StateIdle;
            }
            return this.CopyOut(outbuf, outoff, outlen);
        }
    }
}
