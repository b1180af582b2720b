namespace QuadeRix
{
    /// <summary>
    /// Tee for logging: reads pass through to the source stream and every byte read is copied to
    /// the log stream. Flush flushes and closes the log, so the log file is complete once the
    /// message has been read; Close also closes the source when this wrapper owns it.
    /// </summary>
    internal sealed class LoggingTeeStream : StreamWrapper
    {
        private readonly StreamWrapper source;
        private readonly StreamWrapper log;
        private readonly bool ownsSource;
        private bool logClosed;

        public LoggingTeeStream(StreamWrapper source, StreamWrapper log) : this(source, log, false)
        {
        }

        public LoggingTeeStream(StreamWrapper source, StreamWrapper log, bool ownsSource) : base((System.IO.Stream)source)
        {
            this.source = source;
            this.log = log;
            this.ownsSource = ownsSource;
        }

        public override int GetAvailable()
        {
            return source.GetAvailable();
        }

        public override int ReadByte()
        {
            int value = source.ReadByte();
            if (value != -1 && !logClosed)
            {
                log.Write(value);
            }
            return value;
        }

        public override int ReadBlock(byte[] data, int start, int length)
        {
            int read = source.ReadBlock(data, start, length);
            if (read > 0 && !logClosed)
            {
                log.WriteBlock(data, start, read);
            }
            return read;
        }

        public override void Flush()
        {
            if (!logClosed)
            {
                logClosed = true;
                log.Flush();
                log.Close();
            }
        }

        public override void Close()
        {
            Flush();
            if (ownsSource)
            {
                source.Close();
            }
        }
    }
}
