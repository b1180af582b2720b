/*
 * Holds one ZipArchiveWriter in W.g and forwards every call to it unchanged, giving callers entry,
 * data, directory and restore operations through one object. The two constructors differ only in
 * the sink the writer is built on. The nested WriterState holds a single int field.
 */
namespace SyleNia
{
    internal sealed partial class ZipWriterFacade : IEncryptionSink
    {
        public void AddEntries(IZipEntry[] entries)
        {
            W.g.AddEntries(entries);
        }

        public void SetStreamFlag(bool value)
        {
            W.g.SetStreamFlag(value);
        }

        public void SetArchiveBytes(long value)
        {
            W.g.SetArchiveBytes(value);
        }

        public void SetEntryMode(int mode)
        {
            W.g.D(mode);
        }

        public void SetOutputFlag(bool value)
        {
            W.g.K.SetActive(value);
        }

        /// <summary>
        /// Only this form builds the writer on a ZipTargetStream, so Rollback and
        /// RestoreToMarkedPoint take effect only here.
        /// </summary>
        public ZipWriterFacade(FileWriter file, DeflateStreamBase compressor, string encoding)
        {
            W = new pJ.Y();
            ZipStreamBase writer = new ZipArchiveWriter(new ZipTargetStream(file), compressor, encoding);
            W.g = (ZipArchiveWriter)writer;
        }

        /// <summary>
        /// The BufferedWriter gets no block writer; on this form Rollback does nothing and
        /// RestoreToMarkedPoint throws "No restore point marked.".
        /// </summary>
        public ZipWriterFacade(ByteStream stream, DeflateStreamBase compressor, string encoding)
        {
            W = new pJ.Y();
            ZipStreamBase writer = new ZipArchiveWriter(new BufferedWriter(stream, null), compressor, encoding);
            W.g = (ZipArchiveWriter)writer;
        }

        public void WriteEntry(IZipEntry entry)
        {
            W.g.WriteEntryHeader(entry);
        }

        public void CloseEntry()
        {
            W.g.CloseEntry();
        }

        public void WriteBytes(byte[] buffer, int offset, int count)
        {
            W.g.Write(buffer, offset, count);
        }

        /// <summary>
        /// The cast keeps only the low 8 bits, and the byte then takes the same path as WriteBytes.
        /// </summary>
        public void WriteByte(int value)
        {
            byte[] buffer = new byte[1];
            buffer[0] = (byte) value;
            WriteBytes(buffer, 0, 1);
        }

        public void WriteCentralDirectory()
        {
            W.g.WriteCentralDirectory();
        }

        public void Close()
        {
            W.g.CloseStream();
        }

        public void SetEncodingName(string name)
        {
            W.g.SetEncodingName(name);
        }

        public void Rollback()
        {
            W.g.Rollback();
        }

        public void RestoreToMarkedPoint()
        {
            W.g.RestoreToMarkedPoint();
        }

        static ZipWriterFacade()
        {
            AsnResolverElement.RegisterResolver();
        }

        internal sealed class WriterState
        {
            internal int State;

            internal WriterState()
            {
            }
        }
    }
}
