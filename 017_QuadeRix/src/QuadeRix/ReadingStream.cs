namespace QuadeRix
{
    /// <summary>
    /// Reads a TempBackedStream from its current read position; like StreamWrapper it returns
    /// -1 at the end of the data. Close leaves the store open.
    /// </summary>
    internal sealed class ReadingStream : StreamWrapper
    {
        private readonly TempBackedStream owner;

        internal ReadingStream(TempBackedStream owner) : base((System.IO.Stream)null)
        {
            this.owner = owner;
        }

        public override int ReadByte()
        {
            return owner.ReadByte();
        }

        public override int ReadBlock(byte[] data, int start, int length)
        {
            int count = 0;
            int value;
            while (count < length && (value = owner.ReadByte()) != -1)
            {
                data[start + count] = (byte)value;
                count++;
            }
            return count == 0 && length > 0 ? -1 : count;
        }

        public override void Flush()
        {
        }

        public override void Close()
        {
        }
    }
}
