using System.Text;

namespace FenreNix
{
    /// <summary>
    /// This class implements an output stream filter for writing compressed data in the GZIP file format.
    /// </summary>
    internal sealed class GzipWriter : CompressionOutputStream
    {
        /// <summary>
        /// Number of uncompressed bytes written.
        /// </summary>
        internal long TotalBytes = 0;
        /// <summary>
        /// Modification time (in seconds).
        /// </summary>
        internal long ModifiedSeconds = 0;
        private MatchIterator.ResultBox details = new MatchIterator.ResultBox();
        private string fileName = "";

        /// <summary>
        /// Sets modification time in the GZIP header.
        /// </summary>
        /// <param name="milliseconds">
        /// modification time (in milliseconds)
        /// </param>
        internal void SetModificationTime(long milliseconds)
        {
            // Integer division truncates toward zero, so 1999 ms gives 1 second and anything under
            // 1000 ms gives 0, which the header writer treats as unset.
            ModifiedSeconds = milliseconds / 1000L;
        }

        /// <summary>
        /// Sets the comment in the GZIP header.
        /// </summary>
        /// <param name="comment">The comment</param>
        public void SetComment(string comment)
        {
            details.text = comment;
        }

        /// <returns>
        /// the comment in the GZIP header
        /// </returns>
        public string GetComment()
        {
            return details.text;
        }

        /// <summary>
        /// Sets the original filename in the GZIP header.
        /// </summary>
        /// <param name="name">The original filename</param>
        public void SetFileName(string name)
        {
            fileName = name;
        }

        /// <returns>
        /// the original filename in the GZIP header
        /// </returns>
        public string GetFileName()
        {
            return fileName;
        }

        /// <summary>
        /// Creates an output stream filter over the specified output stream.
        /// </summary>
        /// <param name="sink">
        /// The output stream
        /// </param>
        /// <param name="name">
        /// Unused.
        /// </param>
        /// <param name="writer">
        /// The block writer
        /// </param>
        internal GzipWriter(ByteSink sink, string name, IBlockWriter writer)
        {
            details.text = "";
            details.info = new ChecksumState();
            RangeCoder = new BufferedTransport(sink, writer);
            Encoder = new DeflaterEngine(RangeCoder);
            HeaderWritten = false;
            TotalBytes = 0L;
        }

        public GzipWriter(ByteSink sink)
                    : this(sink, "", null)
        {
        }

        /// <summary>
        /// Writes GZIP member header.
        /// </summary>
        protected internal override void OnBeginWrite()
        {
            int flags = 0;
            // The two magic bytes must come first; every later header field is at a fixed offset
            // from them.
            RangeCoder.WriteSpan(Magic, 0, 2);
            RangeCoder.SetTimeout(8);
            if (ConfigurationRecord.GetHeaderIndex(details.text, 310, 316) > 0)
                flags |= 16;
            if (ConfigurationRecord.GetHeaderIndex(fileName, 296, 290) > 0)
                flags |= 8;
            RangeCoder.SetTimeout(flags);
            // A zero time is taken as not set, so the current time is filled in here; a caller
            // cannot record an explicit zero time.
            if (ModifiedSeconds == 0L)
            {
                var now = TripleDesCrypto.GetTimestamp('ŏ', 344);
                SetModificationTime(UnixTime.ToUnixTime(PacketBuffer.DateTimeToTicks(ref now, 439, 'Ƥ')));
            }

            // Only the low 32 bits of the seconds value fit in the header field, so later times
            // wrap.
            EncodeMatch((int)(ModifiedSeconds & 0xffffffffL));
            RangeCoder.SetTimeout(0);
            RangeCoder.SetTimeout(255);

            // The name is written only when its flag bit was set above; each null-terminated field
            // must match its flag or readers misparse the header.
            if (ConfigurationRecord.GetHeaderIndex(fileName, 411, 401) > 0)
            {
                byte[] nameBytes = PemConverter.EncodeDefault(fileName);
                RangeCoder.WriteSpan(nameBytes, 0, nameBytes.Length);
                RangeCoder.SetTimeout(0);
            }
            // The comment follows the name, as the flag order requires.
            if (ConfigurationRecord.GetHeaderIndex(details.text, 979, 985) > 0)
            {
                byte[] commentBytes = PemConverter.EncodeDefault(details.text);
                RangeCoder.WriteSpan(commentBytes, 0, commentBytes.Length);
                RangeCoder.SetTimeout(0);
            }
        }

        /// <summary>
        /// Writes array of bytes to the compressed output stream.  This method
        /// will block until all the bytes are written.
        /// </summary>
        /// <param name="buffer">
        /// the data to be written
        /// </param>
        /// <param name="offset">
        /// the start offset of the data
        /// </param>
        /// <param name="length">
        /// the length of the data
        /// </param>
        public override void Write(byte[] buffer, int offset, int length)
        {
            base.Write(buffer, offset, length);
            // The checksum is updated after the base write, over the same uncompressed bytes the
            // encoder received.
            details.info.Write(buffer, offset, length);
            // Counted in a long, but only the low 32 bits reach the trailer, so a 5 GiB input
            // records its size modulo 2^32.
            TotalBytes += length;
        }

        /// <summary>
        /// Writes GZIP member trailer: the checksum and the number of uncompressed bytes.
        /// </summary>
        protected internal override void OnEndWrite()
        {
            // The trailer holds the checksum first and the size second; readers depend on this
            // order.
            EncodeMatch((int)(details.info.GetLength() & 0xffffffffL));
            EncodeMatch((int)(TotalBytes & 0xffffffffL));
        }

        /// <summary>
        /// Shared by all instances and set once by the static constructor.
        /// </summary>
        static private byte[] Magic;

        static GzipWriter()
        {
            var bt = new byte[2];
            bt[0] = 31;
            bt[1] = 139;
            Magic = bt;
        }
    }
}
