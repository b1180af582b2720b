/*
 * Presents a ZipArchiveWriter as a ByteStream. Each full constructor wraps the stream in a
 * BufferedWriter with the given block writer and builds the writer on top of it, and every other
 * member forwards to that writer. The call order is WriteEntry, WriteBytes, CloseEntry, and
 * finally Close; the parameterless constructor assigns no writer.
 */
namespace SyleNia
{
    internal sealed class ZipOutputStream : ByteStream, IEncryptionSink
    {
        protected internal ZipArchiveWriter writer;

        public ZipOutputStream() : base()
        {
        }

        public void SetArchiveBytes(long value)
        {
            writer.SetArchiveBytes(value);
        }

        public ZipOutputStream(ByteStream stream, DeflateStreamBase compressor, string encoding, IBlockWriter blockWriter) : base()
        {
            writer = new ZipArchiveWriter(new BufferedWriter(stream, blockWriter), compressor, encoding);
        }

        public ZipOutputStream(ByteStream stream, string encoding, IBlockWriter blockWriter) : base()
        {
            writer = new ZipArchiveWriter(new BufferedWriter(stream, blockWriter), encoding);
        }

        public void SetStreamFlag(bool value)
        {
            writer.SetStreamFlag(value);
        }

        public void SetEntryMode(int mode)
        {
            writer.D(mode);
        }

        /// <summary>
        /// On a ZipTargetStream this decides whether Close also calls target.D().
        /// </summary>
        public void SetOutputFlag(bool value)
        {
            writer.K.SetActive(value);
        }

        public void WriteEntry(IZipEntry entry)
        {
            writer.WriteEntryHeader(entry);
        }

        public void CloseEntry()
        {
            writer.CloseEntry();
        }

        public override void WriteBytes(byte[] buffer, int offset, int count)
        {
            writer.Write(buffer, offset, count);
        }

        /// <summary>
        /// The cast keeps only the low 8 bits, so 0x141 is written as 0x41.
        /// </summary>
        public override void WriteByte(int value)
        {
            byte[] buffer = new byte[1];
            buffer[0] = (byte)value;
            WriteBytes(buffer, 0, 1);
        }

        public void WriteCentralDirectory()
        {
            writer.WriteCentralDirectory();
        }

        /// <summary>
        /// Writes the central directory, then closes the output even if that fails.
        /// </summary>
        public override void Close()
        {
            writer.CloseStream();
        }

        public void SetEncodingName(string name)
        {
            writer.SetEncodingName(name);
        }

        static ZipOutputStream()
        {
            AsnResolverElement.RegisterResolver();
        }
    }
}
