namespace QuadeRix
{
    /// <summary>
    /// Writes into a TempBackedStream: each byte is appended to its memory buffer or its file.
    /// Flush and Close leave the store open; the TempBackedStream is closed by its Finish.
    /// </summary>
    internal sealed class AppendingStream : StreamWrapper
    {
        private readonly TempBackedStream owner;

        internal AppendingStream(TempBackedStream owner) : base((System.IO.Stream)null)
        {
            this.owner = owner;
        }

        public override void Write(int value)
        {
            owner.WriteByte(value);
        }

        public override void WriteBlock(byte[] data, int start, int length)
        {
            for (int i = start; i < start + length; i++)
            {
                owner.WriteByte(data[i]);
            }
        }

        public override void Flush()
        {
        }

        public override void Close()
        {
        }
    }
}
