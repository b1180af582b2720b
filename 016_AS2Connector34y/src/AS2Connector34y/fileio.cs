/*
 * Splits written output across a series of files and reads such a series back as one stream. When
 * the path holds a run of '?' characters, that run is replaced by a counter that is zero-padded to
 * the run's width. RollingFileWriter counts the bytes written to the current file and opens the
 * next numbered file once that count reaches its size limit. FileReaderStream opens the next
 * numbered file whenever the current one reports a length of 0. Both keep the original pattern
 * path, so each numbered name is built again from it.
 */
namespace AS2Connector34y
{
    internal sealed class RollingFileWriter : EdiStream
    {
        /// <summary>
        /// The file currently being written; OpenNext closes it and replaces it on each rollover.
        /// </summary>
        internal EdiStream Inner;
        private bool overwrite;
        /// <summary>
        /// Bytes or values written to the current file only; OpenNext resets it to 0.
        /// </summary>
        private long written;
        /// <summary>
        /// Counter for the next numbered file name, starting at 0 and incremented after each
        /// numbered open.
        /// </summary>
        private int fileIndex;
        /// <summary>
        /// A limit of 0 disables rolling in every check below.
        /// </summary>
        private LookupTables.LongBox sizeLimit;

        public RollingFileWriter(string path, long maxSize, bool overwrite)
        {
            sizeLimit = new LookupTables.LongBox();
            this.Inner = null;
            this.overwrite = false;
            this.Label = "";
            long initial = 0L;
            sizeLimit.Value = initial;
            this.written = 0L;
            this.fileIndex = 0;
            // maxSize is kept only when the check on the path for "?" gives a positive value;
            // otherwise the limit stays 0 and the writer never rolls over.
            long limit = StringIndexer.b<string, string>(path, "?", 672, 647) > 0 ? maxSize : 0L;
            sizeLimit.Value = limit;
            // Label keeps the unformatted pattern so later rollovers can rebuild names from it.
            this.Label = path;
            this.overwrite = overwrite;
            // Opens the first file here, so Inner is set before any Write call.
            this.OpenNext(path);
        }

        private void OpenNext(string path)
        {
            try
            {
                // The previous file is closed before the next one is opened, so only one stays
                // open at a time.
                bool hasInner = this.Inner != null;
                if (hasInner)
                {
                    this.Inner.Close();
                }
            }
            catch (System.IO.IOException)
            {
                throw new ConnectorException2(304, MatchReader.JoinOrReplace<string, string, string>("Error closing file \"", path, "\".", 968, 904));
            }
            this.written = 0L;
            // Numbering needs both a positive limit and a '?' in the pattern; otherwise the path
            // is used as given.
            bool numbered = sizeLimit.Value > 0L && StringIndexer.b<string, string>(path, "?", 672, 647) > 0;
            if (numbered)
            {
                int start = StringIndexer.b<string, string>(path, "?", 1012, 979);
                int width = 0;
                int pos = start;
                // Counts how many consecutive '?' characters begin at start; that count is the
                // width of the counter.
                for (;;)
                {
                    bool inRange = pos < HashDeriveBytes.GetStringLength<string>(path, '\u0356', '\u0345');
                    if (!inRange)
                    {
                        break;
                    }
                    bool isMark = MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(path, pos, 'Ğ', 298) == '?';
                    if (isMark)
                    {
                        width++;
                    }
                    else
                    {
                        break;
                    }
                    pos++;
                }
                object number = RandomAccessFile.JoinStrings<object, object>("", (object)this.fileIndex, 'ȷ', 531);
                // Pads with leading zeros up to the width: with width 3 and fileIndex 7, "7"
                // becomes "07" and then "007". A number wider than the run, such as 1234 with
                // width 3, is left unpadded.
                for (;;)
                {
                    bool tooShort = width > HashDeriveBytes.GetStringLength<string>(number as string, 'ǘ', 'ǋ');
                    if (!tooShort)
                    {
                        break;
                    }
                    number = ContextHelper.JoinStrings<string, string>("0", (string)number, 'ɟ', 'Ȗ');
                }
                // Rebuilds the path as the text before the run, the padded number, and the text
                // after the run.
                path = MatchReader.JoinOrReplace<string, string, string>(CertificateCodec.SliceString(path, 0, start), number as string, CertificateCodec.SkipChars(path, start + width), 83, 19);
                this.fileIndex++;
            }
            bool fileExists = new SafeFile(path).Exists();
            // When Overwrite is false, an existing target fails with code 8 instead of being
            // replaced.
            bool refused = !this.overwrite && fileExists;
            if (refused)
            {
                throw new ConnectorException2(8, "File \"" + path + "\" exists and Overwrite is set to false.");
            }
            try
            {
                this.Inner = (EdiStream)(System.IO.Stream)new WrapperStream((System.IO.Stream)(EdiStream)new LocalFileWriter(path));
            }
            catch (System.IO.IOException)
            {
                throw new ConnectorException2(3, "Cannot create file \"" + path + "\".");
            }
        }
        /// <summary>
        /// Converts the text through the default encoding and passes the result on to another Write
        /// overload.
        /// </summary>
        public override void Write(string text)
        {
            this.Write(EdiSegmentState.A<System.Text.Encoding, string>(CertificateCodec.GetDefaultEncoding(), text, 813, '\u032C'));
        }

        /// <summary>
        /// Narrows the value to int, so only its int part reaches the file.
        /// </summary>
        public override void Write(long value)
        {
            this.Write((int)value);
        }

        public override void Write(char value)
        {
            this.Write((int)value);
        }

        public override void Write(byte[] buffer)
        {
            this.WriteBytes(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Splits the buffer into chunks so that no write crosses the size limit, and rolls over
        /// between chunks.
        /// </summary>
        public override void WriteBytes(byte[] buffer, int offset, int count)
        {
            bool isNull = buffer == null;
            if (isNull)
            {
                throw new System.NullReferenceException();
            }
            // The offset + count >= 0 term also rejects sums that overflow int.
            bool inRange = offset >= 0 && offset <= buffer.Length && count >= 0 && offset + count <= buffer.Length && offset + count >= 0;
            if (!inRange)
            {
                throw new System.Exception();
            }
            bool isEmpty = count == 0;
            if (!isEmpty)
            {
                do
                {
                    int chunk = count;
                    bool limited = this.sizeLimit.Value > 0L;
                    if (limited)
                    {
                        // The chunk is derived from the remaining count and the room left in the
                        // current file (limit minus written).
                        chunk = (int)CredentialHandle.u(count, this.sizeLimit.Value - this.written, 242, 191);
                    }
                    this.Inner.WriteBytes(buffer, offset, chunk);
                    offset += chunk;
                    count -= chunk;
                    this.written += chunk;
                    // Rolls over as soon as the limit is reached, so the next chunk, or a later
                    // Write, goes to the new file.
                    bool full = this.sizeLimit.Value > 0L && this.written >= this.sizeLimit.Value;
                    if (full)
                    {
                        // Passes Label, not a formatted name, so OpenNext applies the incremented
                        // fileIndex to the pattern.
                        this.OpenNext(this.Label);
                    }
                }
                while (count > 0);
            }
        }

        public override void Flush()
        {
            this.Inner.Flush();
        }

        public override void Close()
        {
            this.Inner.Close();
        }

        public override void Write(int value)
        {
            // Checks the limit before writing, so a file filled by an earlier WriteBytes or Write
            // is switched first.
            bool full = this.sizeLimit.Value > 0L && this.written >= this.sizeLimit.Value;
            if (full)
            {
                this.OpenNext(this.Label);
            }
            try
            {
                this.Inner.Write(value);
            }
            catch (System.IO.IOException)
            {
                throw new ConnectorException2(3, MatchReader.JoinOrReplace<string, string, string>("Cannot create file \"", this.Label, "\".", 900, 964));
            }
            // Each call counts as one unit toward the limit, whatever its value.
            this.written++;
        }

        /// <summary>
        /// Returns the number for the next file; after the first numbered file is opened this is
        /// already 1.
        /// </summary>
        public int GetFileIndex()
        {
            int index = this.fileIndex;
            return index;
        }
    }

    internal sealed class FileReaderStream : EdiStream
    {
        /// <summary>
        /// True while a numbered series is being read; once cleared, no further file is opened.
        /// </summary>
        private bool isSequence;
        private int fileNumber;
        /// <summary>
        /// Name holds the pattern path and Session the stream of the file currently open.
        /// </summary>
        private nsoftware.Sys.Internal.Public.SSLSockFilter.SessionState state;

        public FileReaderStream(string path)
        {
            this.state = new nsoftware.Sys.Internal.Public.SSLSockFilter.SessionState();
            System.IComparable<string> empty = "";
            this.state.Name = (string)(object)empty;
            this.isSequence = false;
            this.fileNumber = 0;
            object name = path;
            // Name keeps the pattern unchanged; OpenFile formats only its local copy.
            this.state.Name = (string)name;
            this.OpenFile(path);
        }
        private void OpenFile(string path)
        {
            try
            {
                bool hasSession = this.state.Session != null;
                if (hasSession)
                {
                    this.state.Session.Close();
                }
            }
            catch (System.IO.IOException)
            {
                throw new ConnectorException2(304, MatchReader.JoinOrReplace<string, string, string>("Error closing file \"", path, "\".", 766, 702));
            }
            // Unlike the writer, reading treats any '?' pattern as a series, with no size
            // condition.
            bool numbered = StringIndexer.b<string, string>(path, "?", 916, 947) > 0;
            if (numbered)
            {
                this.isSequence = true;
                int start = StringIndexer.b<string, string>(path, "?", 926, 953);
                int width = 0;
                int pos = start;
                for (;;)
                {
                    bool inRange = pos < HashDeriveBytes.GetStringLength<string>(path, '\u0339', '\u032A');
                    if (!inRange)
                    {
                        break;
                    }
                    bool isMark = MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(path, pos, 'ę', 301) == '?';
                    if (isMark)
                    {
                        width++;
                    }
                    else
                    {
                        break;
                    }
                    pos++;
                }
                // Builds the zero-padded number the same way as the writer, starting from 0.
                object number = RandomAccessFile.JoinStrings<object, object>("", (object)this.fileNumber, '\u009D', 185);
                for (;;)
                {
                    bool tooShort = width > HashDeriveBytes.GetStringLength<string>(number as string, '˘', 'ˋ');
                    if (!tooShort)
                    {
                        break;
                    }
                    number = ContextHelper.JoinStrings<string, string>("0", (string)number, '\u009F', 'Ö');
                }
                path = MatchReader.JoinOrReplace<string, string, string>(CertificateCodec.SliceString(path, 0, start), (string)number, CertificateCodec.SkipChars(path, start + width), 860, 796);
                this.fileNumber++;
            }
            bool fileExists = new SafeFile(path).Exists();
            // Only the first file of a series, or an unnumbered file, must exist; after that
            // fileNumber is above 1 and a missing file is left to the open below.
            bool missing = this.fileNumber <= 1 && !fileExists;
            if (missing)
            {
                throw new ConnectorException2(4, MatchReader.JoinOrReplace<string, string, string>("File \"", path, "\" does not exist.", 126, 62));
            }
            try
            {
                this.state.Session = (EdiStream)(System.IO.Stream)new CharTable((System.IO.Stream)(EdiStream)new FileBackedStream(path));
            }
            catch (System.IO.IOException)
            {
                // If a later file in the series fails to open, the series ends: Session becomes
                // null and numbering steps back, so GetFileNumber counts only the files opened.
                // Clearing isSequence stops ReadByte and ComputeLength from calling through the
                // null Session.
                bool inSequence = this.fileNumber > 1;
                if (inSequence)
                {
                    this.state.Session = null;
                    this.isSequence = false;
                    this.fileNumber--;
                }
                else
                {
                    throw new ConnectorException2(4, "Cannot open file \"" + path + "\" for reading.");
                }
            }
        }

        public override int ReadByte()
        {
            // An empty current file triggers the next file before reading, so reads continue
            // across file boundaries.
            bool advance = this.isSequence && this.ComputeLength() == 0;
            if (advance)
            {
                this.OpenFile(this.state.Name);
            }
            // Returns -1 once the series has ended or no file is open.
            int value = (this.state.Session != null) ? this.state.Session.ReadByte() : -1;
            return value;
        }

        public override int FillBuffer(byte[] buffer)
        {
            int read = this.ReadBytes(buffer, 0, buffer.Length);
            return read;
        }

        /// <summary>
        /// Reads one byte at a time through ReadByte, so a single call may span two files of the
        /// series.
        /// </summary>
        public override int ReadBytes(byte[] buffer, int offset, int count)
        {
            bool isNull = buffer == null;
            if (isNull)
            {
                throw new System.NullReferenceException();
            }
            bool inRange = offset >= 0 && offset <= buffer.Length && count >= 0 && offset + count <= buffer.Length && offset + count >= 0;
            if (!inRange)
            {
                throw new System.Exception();
            }
            bool isEmpty = count == 0;
            int result;
            if (isEmpty)
            {
                result = 0;
            }
            else
            {
                int value = this.ReadByte();
                bool atEnd = value == -1;
                // -1 is returned only when not even the first byte is available.
                if (atEnd)
                {
                    result = -1;
                }
                else
                {
                    buffer[offset] = (byte)value;
                    int read = 1;
                    try
                    {
                        for (;;)
                        {
                            bool done = read >= count;
                            if (done)
                            {
                                break;
                            }
                            value = this.ReadByte();
                            bool ended = value == -1;
                            if (ended)
                            {
                                break;
                            }
                            bool hasBuffer = buffer != null;
                            if (hasBuffer)
                            {
                                buffer[offset + read] = (byte)value;
                            }
                            read++;
                        }
                    }
                    catch (System.IO.IOException)
                    {
                    }
                    result = read;
                }
            }
            return result;
        }

        public override long Seek(long offset)
        {
            long position = this.state.Session.Seek(offset);
            return position;
        }

        public override int ComputeLength()
        {
            // Advances when the current file reports length 0, the same rule ReadByte uses.
            bool advance = this.isSequence && this.state.Session.ComputeLength() == 0;
            if (advance)
            {
                this.OpenFile(this.state.Name);
            }
            // Reports 0 once the series has ended and no Session is open.
            int length = (this.state.Session != null) ? this.state.Session.ComputeLength() : 0;
            return length;
        }

        public override void Close()
        {
            bool hasSession = this.state.Session != null;
            if (hasSession)
            {
                this.state.Session.Close();
            }
        }

        public override bool IsReadable()
        {
            bool readable = this.state.Session.IsReadable();
            return readable;
        }

        /// <summary>
        /// Returns the number for the next file, which after opening file 0 is 1.
        /// </summary>
        public int GetFileNumber()
        {
            int number = this.fileNumber;
            return number;
        }
    }
}
