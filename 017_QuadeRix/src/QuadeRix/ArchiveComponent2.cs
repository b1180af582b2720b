/*
 * Builds, extends, prunes and extracts zip archives on top of ArchiveExtractBase, keeping settings
 * in its own fields and in the shared ReadState `state`. The `state` fields hold the codec
 * selector (count), the value CreateEntry uses as encryption method when an archive-wide password
 * is set (start), the data-descriptor switch (done) and in-memory archive bytes (buffer).
 * PrepareRun opens the archive from a stream, bytes or file into Archiver and fills Entries
 * through LoadEntries. Prepare picks a writer and sends each flagged entry through UpdateEntry and
 * CreateEntry. Append and the removal methods reload the entry list with PrepareRun once they
 * finish, and ProcessEntry extracts a single entry, asking the listener for a password on error
 * 105.
 */
using System;
using System.IO;

namespace QuadeRix
{
    internal partial class ArchiveComponent2 : ArchiveExtractBase, IByteWriter
    {
        public const int CompressionStored = 0;

        public const int CompressionFast = 1;

        public const int CompressionNormal = 2;

        public const int CompressionMaximum = 3;

        /// <summary>
        /// Codec ids 0 to 2 equal the state.count cases that CreateCodec and CreateEntry switch on.
        /// </summary>
        private const int CodecDeflate = 0;

        private const int CodecModel = 1;

        private const int CodecBlock = 2;

        /// <summary>
        /// Archive opened by PrepareRun; Append puts a FileBackedZipWriter here, and FlushArchive,
        /// Reload and Detach all act on it, so it must be set before those are called.
        /// </summary>
        protected internal ZipArchive3 Archiver;

        /// <summary>
        /// Archive comment: LoadEntries fills it from the opened archive and Prepare passes it to
        /// the writer.
        /// </summary>
        protected internal string Comment;

        /// <summary>
        /// Passed to ZipEntry.SetUtf8 for every entry CreateEntry builds; set through the
        /// "markastext" setting.
        /// </summary>
        internal bool TextMode;

        /// <summary>
        /// When an archive password is set and output is streamed, Prepare raises error 106 unless
        /// this is true.
        /// </summary>
        internal bool EncryptionEnabled;

        /// <summary>
        /// Copied to each entry's active flag, and used by CreateEntry in place of the per-entry
        /// flag when an archive password is set.
        /// </summary>
        internal bool UniqueKeys;

        /// <summary>
        /// Passed to every ZipArchive3 that PrepareRun opens.
        /// </summary>
        private bool ignoreVersion;

        /// <summary>
        /// Given to the writer via SetOffset in Prepare; ResetState returns it to 0.
        /// </summary>
        private long startOffset;

        /// <summary>
        /// First argument of PpmdCompressor in CreateCodec; the constructor sets 16.
        /// </summary>
        private int maxModelOrder;

        /// <summary>
        /// Argument of DeflateCompressor in CreateCodec; the constructor sets 9.
        /// </summary>
        private int blockSize;

        private PathNode.ReadState state;

        internal bool HasPendingChanges;

        /// <summary>
        /// IByteWriter callback: Prepare passes this component to CompressedStream when
        /// WriteToProgress is on, and the bytes go on to the progress event together with the
        /// archive name and running BytesWritten.
        /// </summary>
        public void WriteQuietly(byte[] buffer, int offset, int count)
        {
            FireProgress(buffer, count, ArchiveFile, BytesWritten);
        }

        public void SetStartOffset(long offset)
        {
            startOffset = offset;
        }

        public long GetStartOffset()
        {
            long offset = startOffset;
            return offset;
        }

        /// <summary>
        /// The inherit-permissions setting is kept in base.Initialized, the same field the
        /// "InheritPermissions" setting reads and writes.
        /// </summary>
        public bool GetInheritPermissions()
        {
            bool inherit = base.Initialized;
            return inherit;
        }

        public void SetInheritPermissions(bool inherit)
        {
            base.Initialized = inherit;
        }

        internal bool IsCancelled()
        {
            bool cancelled = Cancelled;
            return cancelled;
        }

        /// <summary>
        /// The archive-wide password is kept in base.DestinationPath; it is never null, since
        /// SetPassword and the constructor store "" in its place.
        /// </summary>
        public string GetPassword()
        {
            IComparable<string> password = base.DestinationPath;
            return password as string;
        }

        public virtual void SetPassword(string password)
        {
            // Null becomes "", so later comparisons with "" in CreateEntry and Prepare keep
            // working.
            base.DestinationPath = ((password != null) ? password : "");
            // Each entry's header group gets the new password; OnEntryStart reads it back to set
            // the archiver password before that entry is extracted.
            for (int index = 0; index < Entries.CountItems(); index++)
            {
                ((TarEntry)Entries.PeekAt(index)).SetHeaderGroup(base.DestinationPath);
            }
        }

        /// <summary>
        /// Returns state.count, the codec selector read by CreateCodec and CreateEntry, not a level
        /// passed to the writer.
        /// </summary>
        public int GetCompressionLevel()
        {
            int level = state.count;
            return level;
        }

        public void SetCompressionLevel(int level)
        {
            state.count = level;
        }

        /// <summary>
        /// The sub-allocation size is kept in OperationCode and goes to PpmdCompressor; the
        /// constructor sets 64.
        /// </summary>
        public int GetSubAllocSize()
        {
            int size = OperationCode;
            return size;
        }

        public void SetSubAllocSize(int size)
        {
            OperationCode = size;
        }

        public int GetMaxModelOrder()
        {
            int order = maxModelOrder;
            return order;
        }

        public void SetMaxModelOrder(int order)
        {
            maxModelOrder = order;
        }

        /// <summary>
        /// Returns state.start, which CreateEntry uses as the encryption method whenever an
        /// archive-wide password is set.
        /// </summary>
        public int GetDictionarySize()
        {
            int size = state.start;
            return size;
        }

        public void SetDictionarySize(int size)
        {
            state.start = size;
        }

        public string GetComment()
        {
            IConvertible comment = Comment;
            return comment as string;
        }

        /// <summary>
        /// Null becomes "" so the comment passed to writers is never null.
        /// </summary>
        public void SetComment(string comment)
        {
            if (comment == null)
            {
                comment = "";
            }
            Comment = comment;
        }

        public UntypedList GetEntryList()
        {
            UntypedList entries = Entries as UntypedList;
            return entries;
        }

        /// <summary>
        /// LoadEntries depends on this appending exactly one entry, so that the new entry sits at
        /// the index being filled.
        /// </summary>
        protected internal override void AddEntry()
        {
            Entries.Add(new ArchiveFileEntry());
        }

        /// <summary>
        /// "" gives an empty array; otherwise the text is encoded with the default codec when
        /// CharsetName is "", or with the named charset.
        /// </summary>
        private byte[] EncodePassword(string password)
        {
            object result = ((password == "") ? ((object)new byte[0]) : ((CharsetName == "") ? ((object)DataCodec.EncodeDefault(password)) : ((object)DataCodec.EncodeWithName(password, CharsetName))));
            return result as byte[];
        }

        public void SetTextMode(bool textMode)
        {
            TextMode = textMode;
        }

        public bool GetTextMode()
        {
            bool textMode = TextMode;
            return textMode;
        }

        public void SetEncryptionEnabled(bool enabled)
        {
            EncryptionEnabled = enabled;
        }

        public bool IsEncryptionEnabled()
        {
            bool enabled = EncryptionEnabled;
            return enabled;
        }

        /// <summary>
        /// Pushes the flag onto every existing entry as well, so entries already loaded follow the
        /// new setting.
        /// </summary>
        public void SetUniqueKeys(bool uniqueKeys)
        {
            UniqueKeys = uniqueKeys;
            for (int index = 0; index < Entries.CountItems(); index++)
            {
                ((TarEntry)Entries.PeekAt(index)).SetActive(uniqueKeys);
            }
        }

        public bool GetUniqueKeys()
        {
            bool uniqueKeys = UniqueKeys;
            return uniqueKeys;
        }

        /// <summary>
        /// The in-memory bytes are dropped after extraction, so the next PrepareRun opens
        /// ArchiveFile (unless ArchiveInput is set) instead of stale data.
        /// </summary>
        public override void Extract(string fileName)
        {
            base.Extract(fileName);
            state.buffer = null;
        }

        /// <summary>
        /// Loads an archive held in memory: entries and archiver are reset, the bytes stored, and
        /// ArchiveFile cleared; PrepareRun then opens the buffer, since it is checked before the
        /// file name.
        /// </summary>
        public void SetArchiveBytes(byte[] data)
        {
            if (IsBusy())
            {
                ThrowError(125, "Component is busy.");
            }
            try
            {
                ResetEntries();
                ResetArchive();
                state.buffer = data;
                ArchiveFile = "";
            }
            catch (IOException e)
            {
                HandleException(e);
            }
        }

        /// <summary>
        /// Copies `count` bytes starting at `offset` and loads them as SetArchiveBytes does.
        /// </summary>
        public void LoadArchiveSegment(byte[] data, int offset, int count)
        {
            SetArchiveBytes(DataCodec.SliceBytes(data, offset, count));
        }

        /// <summary>
        /// Each matched key either answers a query as a string or applies the value and falls
        /// through to return ""; unknown keys go to the base class.
        /// </summary>
        protected internal override string ReadSettings(ConfigReader reader)
        {
            if (reader.Matches("StartingOffset"))
            {
                if (reader.IsQuery())
                {
                    return "" + GetStartOffset();
                }
                SetStartOffset(reader.GetLong());
            }
            else if (reader.Matches("markastext"))
            {
                if (reader.IsQuery())
                {
                    return "" + GetTextMode();
                }
                SetTextMode(reader.GetBool());
            }
            else if (reader.Matches("writetoprogressevent"))
            {
                if (reader.IsQuery())
                {
                    return "" + GetWriteToProgressEvent();
                }
                SetWriteToProgressEvent(reader.GetBool());
            }
            else if (reader.Matches("enablestreamingencryption"))
            {
                if (reader.IsQuery())
                {
                    return "" + IsEncryptionEnabled();
                }
                SetEncryptionEnabled(reader.GetBool());
            }
            else if (reader.Matches("aesgenerateuniquekeys"))
            {
                if (reader.IsQuery())
                {
                    return "" + GetUniqueKeys();
                }
                SetUniqueKeys(reader.GetBool());
            }
            else if (reader.Matches("ignoreversion"))
            {
                if (reader.IsQuery())
                {
                    return "" + ignoreVersion;
                }
                ignoreVersion = reader.GetBool();
            }
            else if (reader.Matches("Files.CompressionLevel"))
            {
                // Per-entry setting addressed by reader.GetIndex(); the query is answered only
                // when that index is below the entry count.
                if (reader.IsQuery() && reader.GetIndex() < Entries.CountItems())
                {
                    return "" + ((ArchiveFileEntry)Entries.PeekAt(reader.GetIndex())).GetHeaderMode();
                }
                ((ArchiveFileEntry)Entries.PeekAt(reader.GetIndex())).SetHeaderMode(reader.GetInt());
            }
            else if (reader.Matches("Files.Salt"))
            {
                if (reader.IsQuery() && reader.GetIndex() < Entries.CountItems())
                {
                    // Query path: the entry's header extra bytes go through TransformBytesRaw with
                    // argument 8 and are decoded as ASCII or Latin-1.
                    return DataCodec.DecodeAsciiOrLatin1(DataCodec.TransformBytesRaw(8, ((ArchiveFileEntry)Entries.PeekAt(reader.GetIndex())).GetHeaderExtra() as byte[]));
                }
                // Set path mirrors the query: the text is encoded as ASCII or Latin-1 and passed
                // through TransformBytes with the same argument 8 before being stored.
                byte[] salt = (byte[])DataCodec.TransformBytes(8, DataCodec.EncodeAsciiOrLatin1(reader.GetString()));
                ((ArchiveFileEntry)Entries.PeekAt(reader.GetIndex())).SetHeaderExtra(salt);
            }
            else if (reader.Matches("UseFileModifiedByte"))
            {
                if (reader.IsQuery())
                {
                    return "" + state.done;
                }
                // When true, CreateEntry marks unencrypted-method entries as using a data
                // descriptor instead of reading the input once in advance for a CRC.
                state.done = reader.GetBool();
            }
            else if (reader.Matches("InheritPermissions"))
            {
                if (reader.IsQuery())
                {
                    return "" + base.Initialized;
                }
                base.Initialized = reader.GetBool();
            }
            else if (reader.Matches("CompressionMethod"))
            {
                // "CompressionMethod" maps to the codec selector state.count: 0, 1 and 2 choose
                // the codecs in CreateCodec, and any other value falls back to DeflateEncoder.
                if (reader.IsQuery())
                {
                    return "" + GetCompressionLevel();
                }
                SetCompressionLevel(reader.GetInt());
            }
            else if (reader.Matches("SubAllocSize"))
            {
                if (reader.IsQuery())
                {
                    return "" + GetSubAllocSize();
                }
                SetSubAllocSize(reader.GetInt());
            }
            else if (reader.Matches("MaximumModelOrder"))
            {
                if (reader.IsQuery())
                {
                    return "" + GetMaxModelOrder();
                }
                SetMaxModelOrder(reader.GetInt());
            }
            else if (reader.Matches("BlockSize"))
            {
                if (reader.IsQuery())
                {
                    return "" + blockSize;
                }
                blockSize = reader.GetInt();
            }
            else
            {
                return base.ReadSettings(reader);
            }
            return "";
        }

        /// <summary>
        /// Sets every default before use: no password, empty comment, selector 0, offset 0,
        /// sub-allocation 64, model order 16, block size 9.
        /// </summary>
        public ArchiveComponent2(object listener, object owner)
            : base(owner)
        {
            state = new PathNode.ReadState();
            state.buffer = null;
            Comment = "";
            TextMode = false;
            EncryptionEnabled = false;
            UniqueKeys = false;
            ignoreVersion = false;
            state.done = false;
            base.Initialized = false;
            base.DestinationPath = "";
            state.start = 0;
            startOffset = 0L;
            state.count = 0;
            OperationCode = 64;
            maxModelOrder = 16;
            blockSize = 9;
            // The listener is kept only if it implements IIntArrayHandler; otherwise Listener
            // stays as the base class leaves it, and ReportEntryProblem does nothing.
            if (listener is IIntArrayHandler)
            {
                Listener = (IIntArrayHandler)listener;
            }
        }

        /// <summary>
        /// Returns the CRC-32 of the entry's data, taken from the file at `path` when no stream is
        /// given and from `source` otherwise.
        /// </summary>
        private long ComputeCrc(string path, InputStream source)
        {
            if (source == null)
            {
                FileReader reader = new FileReader(path);
                byte[] buffer = new byte[BaseComponent.DefaultBufferSize];
                int read = 0;
                Crc32Calculator crc = new Crc32Calculator();
                while ((read = reader.Read(buffer, 0, BaseComponent.DefaultBufferSize)) != -1)
                {
                    crc.Update(buffer, 0, read);
                }
                reader.Close();
                return crc.GetValue();
            }
            // The stream is read to its end while the bytes are counted, then moved back by that
            // count so CreateEntry can read the same data again; for example reads of 4096, 4096
            // and 100 bytes give total 8292 and Seek(-8292).
            long total = 0L;
            byte[] streamBuffer = new byte[BaseComponent.DefaultBufferSize];
            int count = 0;
            Crc32Calculator streamCrc = new Crc32Calculator();
            while ((count = source.Read(streamBuffer, 0, BaseComponent.DefaultBufferSize)) != -1)
            {
                total += count;
                streamCrc.Update(streamBuffer, 0, count);
            }
            source.Seek(-total);
            if (!source.CanSeek())
            {
                // A stream that cannot seek cannot be read twice, so it is rejected with error
                // 106.
                throw new ProtocolException(106, "The input stream does not support seeking. Please use a stream that supports seeking.");
            }
            return streamCrc.GetValue();
        }

        /// <summary>
        /// Writes one entry through `writer` and returns its ZipEntry, or null if the copy was
        /// cancelled; an archive-wide password, when set, wins over the per-entry password,
        /// unique-keys flag and encryption value passed in.
        /// </summary>
        public ZipEntry CreateEntry(string entryName, string path, int flags, string comment, InputStream source, long ticks, IWriteBuffer writer, int encryption, string password, bool uniqueKeys, int level, byte[] salt)
        {
            // Only these two writer types get progress events from the copy loop below; the
            // CompressedStream writers are given the IByteWriter in Prepare instead.
            bool reportProgress = writer is ZipWriterAdapter2 || writer is FileBackedZipWriter;
            ZipEntry entry = new ZipEntry(entryName);
            // A supplied stream has no file time, so the caller's ticks are used; otherwise the
            // file's last-modified time is.
            if (source != null)
            {
                entry.SetDosTimeFromTicks(ticks);
            }
            else
            {
                entry.SetDosTimeFromTicks(new FileInfoWrapper(path).GetLastModified());
            }
            entry.SetFlags(flags);
            entry.SetComment(comment);
            entry.SetUtf8(GetTextMode());
            // Directories are written as a header only: mode 0, level 10, offset and ticks 0, and
            // no data or CloseEntry call.
            if (IsDirectory(path))
            {
                entry.SetFileMode(0);
                entry.SetCompressionLevel(10);
                entry.SetLocalOffset(0L);
                entry.SetTicks(0L);
                writer.BeginEntry(entry);
            }
            else
            {
                // A negative level means "use DefaultLevel"; level 0 stores the data with mode 0
                // and level 10, whatever state.count is.
                if (level < 0)
                {
                    level = DefaultLevel;
                }
                entry.SetBufferSize(level);
                if (level == 0)
                {
                    entry.SetFileMode(0);
                    entry.SetCompressionLevel(10);
                }
                else
                {
                    // The same selector that picks the codec in CreateCodec picks the method code
                    // here; writer.SetLevel is called only for case 0, and other selector values
                    // leave the mode unset.
                    switch (state.count)
                    {
                        case 0:
                            entry.SetFileMode(8);
                            writer.SetLevel(level);
                            break;
                        case 1:
                            entry.SetFileMode(98);
                            break;
                        case 2:
                            entry.SetFileMode(12);
                            break;
                    }
                }
                // Encryption applies unless both the archive password and the entry password are
                // empty; for example archive "" with entry "x" uses "x" and the caller's
                // uniqueKeys and encryption.
                if (!(base.DestinationPath == "" && password == ""))
                {
                    entry.SetPassword(CharsetName);
                    entry.SetPath((base.DestinationPath == "") ? password : base.DestinationPath);
                    entry.SetStreamed(true);
                    entry.SetExtracted((base.DestinationPath == "") ? uniqueKeys : UniqueKeys);
                    entry.SetVerifier(salt);
                    encryption = ((base.DestinationPath == "") ? encryption : state.start);
                    // With encryption value 0 the CRC must be known before the header: it is
                    // computed in a first pass, or, when state.done is true, the entry is flagged
                    // to carry a data descriptor.
                    if (encryption == 0)
                    {
                        if (!state.done)
                        {
                            entry.SetSize(ComputeCrc(path, source));
                        }
                        else
                        {
                            entry.SetHasDataDescriptor(true);
                        }
                    }
                    else
                    {
                        entry.SetEncryptionMethod(encryption);
                    }
                }
                // Inputs larger than ZipConstants2.Zip64SizeThreshold get the SetEncrypted flag;
                // the stream length is checked first and the file length at `path` otherwise.
                if (source != null && source.GetLength() > ZipConstants2.Zip64SizeThreshold)
                {
                    entry.SetEncrypted(true);
                }
                else if (new FileInfoWrapper(path).Length > ZipConstants2.Zip64SizeThreshold)
                {
                    entry.SetEncrypted(true);
                }
                writer.BeginEntry(entry);
                // Files without a supplied stream are opened here; the finally below closes
                // whichever stream is used, including one owned by the caller.
                if (source == null)
                {
                    source = new FileReader(path);
                }
                byte[] buffer = new byte[BaseComponent.DefaultBufferSize];
                int read;
                try
                {
                    // The copy stops at end of stream or as soon as Cancelled is set, updating
                    // BytesWritten and yielding through RaiseIdle after each block.
                    while ((read = source.Read(buffer, 0, BaseComponent.DefaultBufferSize)) != -1 && !Cancelled)
                    {
                        BytesWritten += read;
                        if (reportProgress)
                        {
                            FireProgress(null, 0, ArchiveFile, BytesWritten);
                        }
                        writer.WriteBytes(buffer, 0, read);
                        RaiseIdle(0);
                    }
                }
                finally
                {
                    source.Close();
                }
                // A cancelled copy leaves the entry unclosed and returns null, so callers must
                // check Cancelled before using the result.
                if (Cancelled)
                {
                    return null;
                }
                writer.CloseEntry();
            }
            return entry;
        }

        /// <summary>
        /// Writes entry `index` during Prepare and stores the written entry's size, local offset
        /// and ticks back into the list.
        /// </summary>
        protected internal virtual void UpdateEntry(int index, IWriteBuffer writer)
        {
            // The skip flag starts from CheckEntryInput and is passed as a one-element array so
            // OnBeforeEntry can change it.
            bool[] skip = new bool[1] { CheckEntryInput(((TarEntry)Entries.GetAt(index)).GetPath(), index) };
            OnBeforeEntry(index, skip);
            if (skip[0])
            {
                return;
            }
            // Directory entries without a stream get their file-system attributes read now and
            // stored as attempts, which CreateEntry then uses as the entry flags.
            if (((TarEntry)Entries.GetAt(index)).GetSource() == null && IsDirectory(((TarEntry)Entries.GetAt(index)).GetPath()))
            {
                int attributes = ReadAttributes(new FileInfoWrapper(((TarEntry)Entries.GetAt(index)).GetPath()), true);
                ((TarEntry)Entries.GetAt(index)).SetAttempts(attributes);
            }
            int attempts = ((TarEntry)Entries.GetAt(index)).GetAttempts();
            // Entry fields go to CreateEntry as follows: header name as entry name, name as
            // comment, size converted with ToUnixMillis as ticks, state as encryption, header
            // group as password, active flag as unique keys, header mode as level and header extra
            // as salt.
            ZipEntry created = CreateEntry(((TarEntry)Entries.GetAt(index)).GetHeaderName(), ((TarEntry)Entries.GetAt(index)).GetPath(), attempts, ((TarEntry)Entries.GetAt(index)).GetName(), ((TarEntry)Entries.GetAt(index)).GetSource(), UnixTime.ToUnixMillis(((TarEntry)Entries.GetAt(index)).GetSize()), writer, ((TarEntry)Entries.GetAt(index)).GetState(), ((TarEntry)Entries.GetAt(index)).GetHeaderGroup(), ((TarEntry)Entries.PeekAt(index)).GetActive(), ((TarEntry)Entries.PeekAt(index)).GetHeaderMode(), ((TarEntry)Entries.PeekAt(index)).GetHeaderExtra());
            // `created` is null after cancellation, so results are copied only when the copy
            // finished.
            if (!Cancelled)
            {
                ((TarEntry)Entries.PeekAt(index)).SetOffset(created.GetSize());
                ((TarEntry)Entries.GetAt(index)).SetHeaderPosition(created.GetLocalOffset());
                ((TarEntry)Entries.GetAt(index)).SetDefaultSize(created.GetTicks());
                OnEntryDone(index);
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on header names, scanning every entry.
        /// </summary>
        public bool ContainsEntry(string name)
        {
            for (int index = 0; index < Entries.CountItems(); index++)
            {
                if (((TarEntry)Entries.GetAt(index)).GetHeaderName() == name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the listed entries to an existing archive file, skipping names the archive already
        /// holds; in-memory, streamed, unnamed and missing archives are rejected first.
        /// </summary>
        public void Append()
        {
            if (IsBusy())
            {
                ThrowError(125, "Component is busy.");
            }
            if (state.buffer != null && state.buffer.Length != 0)
            {
                ThrowError(121, "Append not supported for in-memory archives.");
            }
            else if (ArchiveInput != null)
            {
                ThrowError(121, "Append not supported for streamed archives.");
            }
            else if (ArchiveFile.Length == 0)
            {
                ThrowError(121, "Append not supported for in-memory archives.");
            }
            else if (!new FileInfoWrapper(ArchiveFile).Exists())
            {
                ThrowError(119, "A valid archive filename must be specified.");
            }
            bool flushed = false;
            try
            {
                try
                {
                    // A second component reads the existing archive, so this component's own entry
                    // list stays as the list of files to add.
                    ArchiveComponent2 existing = new ArchiveComponent2(Listener, new object());
                    existing.SetRecurseSubfolders(GetRecurseSubfolders());
                    existing.Extract(GetArchiveFile());
                    if (IsBusy())
                    {
                        ThrowError(125, "Component is busy.");
                    }
                    bool reopen;
                    // The writer is rebuilt after a flush only when Phase is 1 and the archiver
                    // reports no change; in every other case Phase is set to 1 first, and both
                    // ways existing is filled from the new writer.
                    if (Phase != 1)
                    {
                        reopen = true;
                    }
                    else
                    {
                        reopen = Archiver.HasChanged();
                    }
                    if (!reopen)
                    {
                        FlushArchive();
                        Archiver = new FileBackedZipWriter(ArchiveFile, CreateCodec(), CharsetName, Listener);
                        existing.LoadEntries(Archiver);
                    }
                    else
                    {
                        Phase = 1;
                        Archiver = new FileBackedZipWriter(ArchiveFile, CreateCodec(), CharsetName, Listener);
                        existing.LoadEntries(Archiver);
                    }
                    // An entry is selected when ShouldExtractEntry and CheckEntryInput both return
                    // false and its name is new to the archive; a name already present raises
                    // warning 133 instead.
                    bool[] selected = new bool[Entries.CountItems()];
                    int selectedCount = 0;
                    for (int index = 0; index < Entries.CountItems(); index++)
                    {
                        selected[index] = false;
                        if (ShouldExtractEntry(index))
                        {
                            continue;
                        }
                        TarEntry entry = (TarEntry)Entries.GetAt(index);
                        if (!CheckEntryInput(entry.GetPath(), index))
                        {
                            if (!existing.ContainsEntry(entry.GetHeaderName()))
                            {
                                selected[index] = true;
                                selectedCount++;
                            }
                            else
                            {
                                ReportWarning("File already exists in the archive.", 133, index, entry.GetHeaderName());
                            }
                        }
                    }
                    if (selectedCount > 0)
                    {
                        FileBackedZipWriter writer = (FileBackedZipWriter)Archiver;
                        writer.SetComment(GetComment());
                        // The combined size or entry count beyond the limits turns on SetTrackCrc;
                        // for example 65000 existing plus 600 new entries is 65600, above 65534.
                        if (new FileInfoWrapper(ArchiveFile).Length + TotalBytes > ZipConstants2.Zip64SizeThreshold)
                        {
                            writer.SetTrackCrc(true);
                        }
                        if (existing.Entries.CountItems() + Entries.CountItems() > 65534)
                        {
                            writer.SetTrackCrc(true);
                        }
                        Phase = 2;
                        for (int index = 0; index < Entries.CountItems(); index++)
                        {
                            if (!selected[index])
                            {
                                continue;
                            }
                            // Unlike UpdateEntry, the skip flag starts false here and every added
                            // entry gets an empty comment.
                            bool[] skip = new bool[1];
                            OnBeforeEntry(index, skip);
                            if (skip[0])
                            {
                                continue;
                            }
                            TarEntry entry = (TarEntry)Entries.GetAt(index);
                            int attempts = entry.GetAttempts();
                            CreateEntry(entry.GetHeaderName(), entry.GetPath(), attempts, "", entry.GetSource(), UnixTime.ToUnixMillis(entry.GetSize()), writer, entry.GetState(), entry.GetHeaderGroup(), entry.GetActive(), entry.GetHeaderMode(), entry.GetHeaderExtra());
                            if (!Cancelled)
                            {
                                OnEntryDone(index);
                            }
                        }
                        // A cancelled run only completes the current entry; FinishArchive is
                        // called only when all selected entries were written.
                        if (Cancelled)
                        {
                            writer.CompleteEntry();
                        }
                        else
                        {
                            writer.FinishArchive();
                        }
                    }
                    // After writing, the archive is flushed and, unless cancelled, reopened with
                    // PrepareRun so Entries lists the whole updated archive.
                    FlushArchive();
                    flushed = true;
                    Phase = 0;
                    if (!Cancelled)
                    {
                        PrepareRun();
                    }
                    Cancelled = false;
                }
                catch (IOException e)
                {
                    HandleException(e);
                }
            }
            finally
            {
                // Cleanup for every exit: Phase returns to 0 unless it is 1, and the archive is
                // flushed if the main path did not get that far.
                if (Phase != 1)
                {
                    Phase = 0;
                }
                if (!flushed)
                {
                    try
                    {
                        FlushArchive();
                    }
                    catch (IOException e2)
                    {
                        HandleException(e2);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes from the archive file the entries whose names match `pattern`, except those that
        /// also match SourcePath, then reloads the list.
        /// </summary>
        public void RemoveEntries(string pattern)
        {
            if (IsBusy())
            {
                ThrowError(125, "Component is busy.");
            }
            if (state.buffer != null && state.buffer.Length != 0)
            {
                ThrowError(122, "Delete not supported for in-memory archives.");
            }
            try
            {
                // PrepareRun reloads Entries first, so the removal flags below are sized and
                // indexed against the archive as it is now.
                PrepareRun();
                Archiver.Reload();
                Phase = 2;
                bool[] remove = new bool[Entries.CountItems()];
                for (int index = 0; index < Entries.CountItems(); index++)
                {
                    remove[index] = ShouldOverwriteFile(((TarEntry)Entries.GetAt(index)).GetHeaderName(), pattern, false) && !ShouldOverwriteFile(((TarEntry)Entries.GetAt(index)).GetHeaderName(), base.SourcePath, false);
                }
                // The component passes itself as the callback object for the removal pass.
                Archiver.RemoveEntries(remove, this);
                Phase = 1;
                if (!Cancelled)
                {
                    PrepareRun();
                }
                Cancelled = false;
            }
            catch (IOException e)
            {
                // On failure Phase is cleared before the error is reported; the finally clears a
                // Phase left at 2 on any other exit.
                Phase = 0;
                HandleException(e);
            }
            finally
            {
                if (Phase == 2)
                {
                    Phase = 0;
                }
            }
        }

        /// <summary>
        /// Same selection as RemoveEntries, but passes copies of the entries as they were before
        /// the reload to Archiver.UpdateEntries.
        /// </summary>
        public void RemoveEntriesFromList(string pattern)
        {
            if (IsBusy())
            {
                ThrowError(125, "Component is busy.");
            }
            if (state.buffer != null && state.buffer.Length != 0)
            {
                ThrowError(122, "Delete not supported for in-memory archives.");
            }
            try
            {
                // The snapshot is taken before PrepareRun, which clears and refills Entries; an
                // entry whose Clone throws is added as the same object.
                UntypedList originals = new UntypedList();
                for (int index = 0; index < Entries.CountItems(); index++)
                {
                    try
                    {
                        originals.Add(((TarEntry)Entries.PeekAt(index)).Clone());
                    }
                    catch (Exception)
                    {
                        originals.Add((TarEntry)Entries.PeekAt(index));
                    }
                }
                PrepareRun();
                Archiver.Reload();
                Phase = 2;
                bool[] remove = new bool[Entries.CountItems()];
                for (int index = 0; index < Entries.CountItems(); index++)
                {
                    remove[index] = ShouldOverwriteFile(((TarEntry)Entries.GetAt(index)).GetHeaderName(), pattern, false) && !ShouldOverwriteFile(((TarEntry)Entries.GetAt(index)).GetHeaderName(), base.SourcePath, false);
                }
                Archiver.UpdateEntries(remove, originals, this);
                Phase = 1;
                if (!Cancelled)
                {
                    PrepareRun();
                }
                Cancelled = false;
            }
            catch (IOException e)
            {
                Phase = 0;
                HandleException(e);
            }
            finally
            {
                if (Phase == 2)
                {
                    Phase = 0;
                }
            }
        }

        /// <summary>
        /// ArchiveInput is checked before in-memory bytes and the file name in PrepareRun.
        /// </summary>
        public void SetInputStream(InputStream stream)
        {
            ArchiveInput = stream;
        }

        /// <summary>
        /// Prepare writes to this stream when set, and closes it only when CloseOutput is true.
        /// </summary>
        public void SetOutputStream(InputStream stream)
        {
            ArchiveOutput = stream;
        }

        /// <summary>
        /// Selector 0 gives DeflateEncoder, 1 PpmdCompressor with the model order and
        /// sub-allocation size, 2 DeflateCompressor with blockSize, and any other value
        /// DeflateEncoder.
        /// </summary>
        public CompressorBase CreateCodec()
        {
            object codec;
            switch (state.count)
            {
                case 0:
                    codec = new DeflateEncoder();
                    break;
                case 1:
                    codec = new PpmdCompressor(GetMaxModelOrder(), GetSubAllocSize());
                    break;
                case 2:
                    codec = new DeflateCompressor(blockSize);
                    break;
                default:
                    codec = new DeflateEncoder();
                    break;
            }
            return codec as CompressorBase;
        }

        /// <summary>
        /// Writes a new archive from the flagged entries; on cancellation the partly written file
        /// is deleted and settings are reset.
        /// </summary>
        public override void Prepare()
        {
            IWriteBuffer writer = null;
            try
            {
                // When PrepareEntries returns false nothing is written and Phase is left
                // unchanged.
                if (!PrepareEntries())
                {
                    return;
                }
                Phase = 2;
                FileInfoWrapper file = ((ArchiveFile != "") ? new FileInfoWrapper(ArchiveFile) : null);
                CompressorBase codec = CreateCodec();
                // Writer choice: an output stream is used when set, with progress only if
                // WriteToProgress; without one, WriteToProgress sends data to progress alone when
                // there is no file name or to an ArchiveWriter2 over the file, and otherwise a
                // ZipWriterAdapter2 writes the file opened "rw".
                if (base.WriteToProgress && ArchiveOutput != null)
                {
                    writer = new CompressedStream(ArchiveOutput, codec, CharsetName, (IByteWriter)this);
                }
                else if (ArchiveOutput != null)
                {
                    writer = new CompressedStream(ArchiveOutput, codec, CharsetName, (IByteWriter)null);
                }
                else if (base.WriteToProgress && file == null)
                {
                    writer = new CompressedStream((InputStream)null, codec, CharsetName, (IByteWriter)this);
                }
                else if (base.WriteToProgress)
                {
                    writer = new CompressedStream((InputStream)new ArchiveWriter2(file), codec, CharsetName, (IByteWriter)this);
                }
                else
                {
                    writer = new ZipWriterAdapter2(new DataFile(file, "rw"), codec, CharsetName);
                }
                writer.SetOffset(GetStartOffset());
                writer.SetIgnoreStreamEnd(true);
                writer.SetComment(Comment);
                // A large total size, or 65534 entries or more, turns on SetTrackCrc before any
                // entry is written.
                if (TotalBytes > ZipConstants2.Zip64SizeThreshold)
                {
                    writer.SetTrackCrc(true);
                }
                if (Entries.CountItems() >= 65534)
                {
                    writer.SetTrackCrc(true);
                }
                // With a password and streamed output, writing goes on only when EncryptionEnabled
                // is set; otherwise error 106 is raised.
                if (base.DestinationPath != "" && (base.WriteToProgress || ArchiveOutput != null))
                {
                    if (!EncryptionEnabled)
                    {
                        ThrowError(106, "Streaming not supported while encrypting zip files.");
                    }
                }
                for (int index = 0; index < Entries.CountItems(); index++)
                {
                    if (EntryFlags[index] && !Cancelled)
                    {
                        UpdateEntry(index, writer);
                    }
                }
                if (!Cancelled)
                {
                    writer.FinishArchive();
                }
                // A caller's output stream stays open unless CloseOutput is true; writers over
                // files are always closed.
                if (ArchiveOutput == null || CloseOutput)
                {
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                // On failure the writer is closed by the same rule and close errors are ignored so
                // the original error is the one reported.
                try
                {
                    if ((ArchiveOutput == null || CloseOutput) && writer != null)
                    {
                        writer.Close();
                    }
                }
                catch (Exception)
                {
                }
                Phase = 0;
                // I/O errors go to HandleException, ProtocolExceptions are rethrown as they are,
                // and any other exception is wrapped in a ProtocolException with
                // ErrorDataTruncated and the type name.
                if (ex is IOException)
                {
                    HandleException(ex);
                }
                else
                {
                    if (ex is ProtocolException)
                    {
                        throw;
                    }
                    string typeName = ex.GetType().Name;
                    throw new ProtocolException(ProviderBase.ErrorDataTruncated, "Unknown exception type (" + typeName + "): " + ProtocolException.GetMessage(ex));
                }
            }
            Phase = 0;
            // Only file output is deleted on cancel; a caller's stream is left as it is, and
            // delete errors are ignored.
            if (Cancelled)
            {
                try
                {
                    if (ArchiveOutput == null)
                        new FileInfoWrapper(ArchiveFile).Delete();
                }
                catch (Exception)
                {
                }
                ResetState();
            }
        }

        /// <summary>
        /// Rebuilds Entries from the archive's entries in order, one ArchiveFileEntry per zip
        /// entry, then takes the archive comment.
        /// </summary>
        private void LoadEntries(ZipArchive3 archive)
        {
            Entries.Clear();
            for (int index = 0; index < archive.EntryCount; index++)
            {
                // Times are converted with FromUnixMillis, the inverse of the ToUnixMillis call in
                // UpdateEntry, and backslashes in names and paths become "/".
                ZipEntry zipEntry = archive.GetEntry(index) as ZipEntry;
                AddEntry();
                ((TarEntry)Entries.GetAt(index)).SetSize(UnixTime.FromUnixMillis(zipEntry.GetLastModified()));
                ((TarEntry)Entries.GetAt(index)).SetHeaderName(ToEntryName(zipEntry.GetName()).Replace("\\", "/"));
                ((TarEntry)Entries.GetAt(index)).SetPath(ToLocalPath(zipEntry.GetName()).Replace("\\", "/"));
                ((TarEntry)Entries.GetAt(index)).SetHeaderPosition(zipEntry.GetLocalOffset());
                ((TarEntry)Entries.GetAt(index)).SetDefaultSize(zipEntry.GetTicks());
                ((TarEntry)Entries.GetAt(index)).SetAttempts(zipEntry.GetFlags());
                ((TarEntry)Entries.GetAt(index)).SetName(zipEntry.GetComment());
                ((TarEntry)Entries.GetAt(index)).SetHeaderGroup(base.DestinationPath);
                ((TarEntry)Entries.GetAt(index)).SetReadOnly(zipEntry.IsStreamed());
                ((TarEntry)Entries.GetAt(index)).SetOffset(zipEntry.GetSize());
                ((TarEntry)Entries.GetAt(index)).SetState(zipEntry.RequiresPassword() ? zipEntry.GetEncryptionMethod() : 0);
            }
            // Runs after the loop, so an archive with no entries still replaces Comment.
            Comment = archive.Comment;
        }

        /// <summary>
        /// Opens the current archive source and reloads Entries from it, setting Phase to 1.
        /// </summary>
        public override void PrepareRun()
        {
            if (IsBusy())
            {
                ThrowError(125, "Component is busy.");
            }
            Phase = 1;
            try
            {
                // A previous archiver is flushed before being replaced.
                if (Archiver != null)
                {
                    FlushArchive();
                }
                // Source precedence: ArchiveInput, then non-empty in-memory bytes, then
                // ArchiveFile, which must not be "" (error 119).
                if (ArchiveInput != null)
                {
                    Archiver = new ZipArchive3(ArchiveInput, CharsetName, Listener, ignoreVersion);
                }
                else if (state.buffer != null && state.buffer.Length != 0)
                {
                    Archiver = new ZipArchive3(state.buffer, CharsetName, Listener, ignoreVersion);
                }
                else
                {
                    if (ArchiveFile == "")
                    {
                        ThrowError(119, "A valid archive filename must be specified.");
                    }
                    Archiver = new ZipArchive3(ArchiveFile, CharsetName, Listener, ignoreVersion);
                }
                LoadEntries(Archiver);
                // The archiver is detached once the entries are read; OnBeforeRun reattaches it
                // with Reload before extraction.
                Archiver.Detach();
            }
            catch (Exception ex)
            {
                // Any failure leaves an empty entry list and a reset archive before the error is
                // handled.
                Entries.Clear();
                ResetArchive();
                HandleException(ex);
            }
        }

        /// <summary>
        /// Before entry `index` is extracted, its stored password, if not "", is encoded with
        /// EncodePassword and set on the archiver; an empty one leaves the previous password in
        /// place.
        /// </summary>
        protected internal override void OnEntryStart(int index)
        {
            string password = ((TarEntry)Entries.PeekAt(index)).GetHeaderGroup();
            if (password != "")
            {
                Archiver.SetPassword(EncodePassword(password));
            }
        }

        /// <summary>
        /// Reload and Detach bracket an extraction run, matching the Detach at the end of
        /// PrepareRun.
        /// </summary>
        protected internal override void OnBeforeRun()
        {
            Archiver.Reload();
        }

        protected internal override void OnAfterRun()
        {
            Archiver.Detach();
        }

        protected internal void FlushArchive()
        {
            Archiver.Reset();
        }

        /// <summary>
        /// Extracts entry `index`: directory entries only create the folder, and files go through
        /// ExtractFile and then get their stored attributes applied.
        /// </summary>
        protected internal override void ProcessEntry(int index)
        {
            try
            {
                ZipEntry zipEntry = Archiver.GetEntry(index) as ZipEntry;
                // Entries whose flags have bit 0x10 set are treated as directories, and the folder
                // is made only when writing to disk and the path is not empty.
                if ((zipEntry.GetFlags() & 0x10) != 0)
                {
                    if (((TarEntry)Entries.GetAt(index)).GetPath().Length > 0 && WriteToDisk)
                    {
                        string directory = base.CurrentPath + ((TarEntry)Entries.GetAt(index)).GetPath();
                        // The joined path must stay inside CurrentPath; a path such as "..\x" that
                        // resolves outside is refused with error 113.
                        if (!IsWithinFolder(base.CurrentPath, directory))
                        {
                            ThrowError(113, "Failed to create necessary directories.");
                        }
                        if (!new FileInfoWrapper(directory).Exists())
                        {
                            if (!new FileInfoWrapper(directory).MakeDirectories())
                            {
                                ThrowError(113, "Failed to create necessary directories.");
                            }
                        }
                    }
                }
                else if (ExtractFile(((TarEntry)Entries.GetAt(index)).GetPath(), ((TarEntry)Entries.GetAt(index)).GetHeaderName(), Archiver.OpenEntry(index), Archiver.GetEntry(index).GetLastModified(), index) && !Cancelled && WriteToDisk && ((TarEntry)Entries.GetAt(index)).GetPath() != "")
                {
                    ApplyAttributes(new FileInfoWrapper(base.CurrentPath + ((TarEntry)Entries.GetAt(index)).GetPath()), ((TarEntry)Entries.GetAt(index)).GetAttempts());
                }
            }
            catch (IOException e)
            {
                HandleException(e);
            }
            catch (ProtocolException e2)
            {
                // Error 105 asks the listener for a password through a one-element array; an empty
                // answer rethrows, and any other answer is stored on the entry, set on the
                // archiver and the entry retried, repeating until it succeeds or the listener
                // returns "".
                if (e2.GetErrorCode() == 105)
                {
                    string[] password = new string[1];
                    password[0] = "";
                    ReportEntryProblem(index, password);
                    if (password[0].Length == 0)
                    {
                        throw;
                    }
                    ((TarEntry)Entries.PeekAt(index)).SetHeaderGroup(password[0]);
                    OnEntryStart(index);
                    ProcessEntry(index);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Resolves both paths to full form and checks that `path` is `baseFolder` or lies below
        /// it, ignoring case; null or empty stands for ".".
        /// </summary>
        private static bool IsWithinFolder(string baseFolder, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            string full = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
            string trimmedRoot = root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string trimmedFull = full.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // Trailing separators are trimmed so "C:\out\" and "C:\out" compare equal.
            if (string.Equals(trimmedFull, trimmedRoot, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            // The separator after the root keeps siblings out: with root "C:\out", "C:\out\a\b"
            // passes but "C:\outside\x" fails.
            return full.StartsWith(trimmedRoot + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        protected internal override void ReleaseWriter()
        {
            if (Archiver != null)
            {
                FlushArchive();
            }
        }

        /// <summary>
        /// SetPassword("") also clears the password stored on each entry, besides clearing the
        /// component's own field.
        /// </summary>
        public override void ResetState()
        {
            base.ResetState();
            SetPassword("");
            SetComment("");
            SetTextMode(false);
            startOffset = 0L;
        }

        /// <summary>
        /// The listener may write a password into values[0]; without an IIntArrayHandler listener
        /// the array is left unchanged, so ProcessEntry rethrows.
        /// </summary>
        public void ReportEntryProblem(int index, string[] values)
        {
            if (Listener != null && Listener is IIntArrayHandler)
            {
                ((IIntArrayHandler)Listener).HandleEntryProblem(index, values);
            }
        }
    }
}
