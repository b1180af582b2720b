/*
 * Wraps a Stream behind file-style calls, opened by path or FileWrapper in mode "r", "w" or "rw".
 * Reads report end of data as -1 rather than 0; ReadBytes sets this rule, and Read, ReadAtMost and
 * DotStuffedFileReader build on it. ReadLine reads byte by byte and decodes the collected bytes to
 * text. DotStuffedFileReader keeps its dot-stuffing progress in the pendingOffset and atLineStart
 * fields.
 */
using System;
using System.IO;

namespace QuadeRix
{
    internal class RandomAccessFile
    {
        private Stream stream;

        internal int pendingOffset;

        internal bool atLineStart;

        /// <summary>
        /// "r" opens an existing file read-only while others may still read and write it, and "rw"
        /// opens or creates a file for reading and writing. Any mode other than these and "w"
        /// throws IOException. An UnauthorizedAccessException is rethrown as an IOException with
        /// the same message.
        /// </summary>
        private void Open(string path, string mode)
        {
            try
            {
                if (TextHelper2.Matches<string, string>(mode, "r", 107, 92))
                {
                    this.stream = FileOpenerBase.OpenFileStream<string>(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 'u', 10);
                }
                else
                {
                    if (TextHelper2.Matches<string, string>(mode, "w", 1012, 963))
                    {
                        this.stream = FileTransfer.OpenFileStream<string>(path, 365, 333);
                    }
                    else if (TextHelper2.Matches<string, string>(mode, "rw", 540, 555))
                    {
                        this.stream = FileOpener2.OpenFile<string>(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, 289, 265);
                    }
                    else
                    {
                        throw new IOException("Invalid argument to RandomAccessFile constructor.");
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new IOException(ex.Message);
            }
        }

        internal RandomAccessFile()
        {
        }

        internal RandomAccessFile(FileWrapper file, string mode)
        {
            this.Open(file.GetPath(), mode);
        }

        internal RandomAccessFile(string path, string mode)
        {
            this.Open(path, mode);
        }

        public void Close()
        {
            IoHelper.CloseStream<Stream>(this.stream, '^', 85);
        }

        public long GetPosition()
        {
            long result = AtanFunction.StreamPosition<Stream>(this.stream, 528, 'ɹ');
            return result;
        }

        internal long Length
        {
            get
            {
                long result = MelmeTro.help.mft.pg_idocconnect_rst.GetStreamLength<Stream>(this.stream, 663, 'ʹ');
                return result;
            }
        }

        public int ReadByte()
        {
            int result = ConnectionEventsBase4.ReadDecoded<Stream>(this.stream, 827, '̆');
            return result;
        }

        public int Read(byte[] buffer)
        {
            int result = this.ReadBytes(buffer, 0, buffer.Length);
            return result;
        }

        /// <summary>
        /// A zero count returns 0 without touching the stream. Otherwise a read of 0 bytes, which
        /// for a Stream means no more data, is reported as -1.
        /// </summary>
        public virtual int ReadBytes(byte[] buffer, int index, int count)
        {
            int result;
            if (count == 0)
            {
                result = 0;
            }
            else
            {
                int read = MelmeTro.XmlOps.Put.ReadBlock<Stream>(this.stream, buffer, index, count, 'ȸ', 'ɶ');
                result = ((read == 0) ? -1 : read);
            }
            return result;
        }

        /// <summary>
        /// Reads until LF, CR or end of stream, and the line returned leaves out the terminator.
        /// After a CR the next byte is read so a CRLF pair is consumed whole. If that byte is
        /// neither LF nor end of stream, the position one before the current one is passed to
        /// BoundsHelper.x. At end of stream the bytes gathered so far are still decoded and
        /// returned.
        /// </summary>
        public virtual string ReadLine()
        {
            ByteBuffer5 line = new ByteBuffer5();
            int value = -1;
            while ((value = ConnectionEventsBase4.ReadDecoded<Stream>(this.stream, 471, 'Ǫ')) != -1)
            {
                if (value == 13)
                {
                    int next = ConnectionEventsBase4.ReadDecoded<Stream>(this.stream, 30, '#');
                    value = next;
                    if (!(next == 10 || value == -1))
                    {
                        Stream current = this.stream;
                        BoundsHelper.x<Stream>(current, AtanFunction.StreamPosition<Stream>(current, 951, 'Ϟ') - 1L, 'Ί', 951);
                    }
                    break;
                }
                if (value == 10)
                {
                    break;
                }
                line.AppendByte((byte)value);
            }
            string result = EncodingHelper.DecodeBytesToText(line.ToArray());
            return result;
        }

        /// <summary>
        /// Unlike ReadByte, which returns -1 at end of stream, this throws IOException, so any
        /// value it returns is a real byte.
        /// </summary>
        public byte ReadByteOrThrow()
        {
            int value = ConnectionEventsBase4.ReadDecoded<Stream>(this.stream, 891, '͆');
            if (value == -1)
            {
                throw new IOException("EOF");
            }
            byte result = (byte)value;
            return result;
        }

        public void Seek(long position)
        {
            ItemSequenceEncoder.SeekStream<Stream>(this.stream, position, SeekOrigin.Begin, 316, 282);
        }

        /// <summary>
        /// Calls SetStreamLength with position. A failure is ignored when the stream's length
        /// already equals position, and rethrown otherwise.
        /// </summary>
        public void SeekSafe(long position)
        {
            try
            {
                FileStreamProcessorBase.SetStreamLength<Stream>(this.stream, position, 1005, 1020);
            }
            catch (Exception)
            {
                if (MelmeTro.help.mft.pg_idocconnect_rst.GetStreamLength<Stream>(this.stream, 869, '͋') == position)
                {
                    return;
                }
                throw;
            }
        }

        public void WriteByte(int value)
        {
            // The cast keeps the low eight bits, so 300 is written as 44.
            Relationship.WriteByteToStream<Stream>(this.stream, (byte)value, 914, 914);
        }

        public void Write(byte[] buffer)
        {
            this.WriteRange(buffer, 0, buffer.Length);
        }

        public void WriteRange(byte[] buffer, int index, int count)
        {
            RsaPublicKeyDecoder.WriteToStream<Stream>(this.stream, buffer, index, count, 11, 62);
        }

        /// <summary>
        /// Reads up to count bytes into a scratch array and discards them, returning how many were
        /// read; a count below 1 and end of stream both give 0.
        /// </summary>
        public int ReadAtMost(int count)
        {
            int result;
            if (count < 1)
            {
                result = 0;
            }
            else
            {
                byte[] buffer = new byte[count];
                int read = this.ReadBytes(buffer, 0, count);
                result = ((read > 0) ? read : 0);
            }
            return result;
        }

        /// <summary>
        /// The console's output stream: standard output.
        /// </summary>
        internal static Stream CreateOutputStream(char tag1, char tag2)
        {
            return Console.OpenStandardOutput();
        }
    }
}
