/*
 * Compresses one input into a block-compressed output and reads entries one at a time out of an
 * archive, with both paths sharing one state object. Compression reads a stream set by SetStream
 * or SetSourceBytes, or else the file named by entryName, and writes through BlockState to
 * OutputSink or to a file at ArchivePath. Reading wraps InputSource or the ArchivePath file in a
 * ListOps held in state.Partner, and hands each entry to ProcessEntry under a name from
 * BuildEntryName. OperationState is 2 while compressing, 3 while reading an entry and 1
 * afterwards. A wildcard matcher, a content-type record, a zlib codec and an in-memory byte stream
 * follow.
 */
using System;
using System.IO;

namespace QuadeRix
{
    internal sealed class ArchiveCompressor : ArchiveOperation, IChunkWriter2
    {
        internal sealed class StateHolder {
            internal PpmdModel State;
        }
        /// <summary>
        /// Counts entries read from the current archive reader; EnsureArchiveStream and Reset set
        /// it back to 0. It is passed to QueryFlag and NotifyStatus, and BuildEntryName uses it as
        /// a numeric name prefix.
        /// </summary>
        private int entryCount = 0;
        /// <summary>
        /// Set by OpenArchive once the reader is prepared, and cleared in ExtractNext's finally
        /// block and by EnsureArchiveStream, so OpenArchive does its work once per entry.
        /// </summary>
        private bool archiveOpen = false;
        /// <summary>
        /// When true, entries after the first share one target name (BuildEntryName adds no count
        /// prefix), and ProcessEntry receives true as its last argument for them.
        /// </summary>
        private bool mergeExtractedData = false;
        /// <summary>
        /// For compression, this is the source file name used when no source stream is set. During
        /// ExtractNext it temporarily holds the built target name and is restored afterwards.
        /// </summary>
        private string entryName = "";
        /// <summary>
        /// Output directory for read entries; SetDirectoryPath keeps it ending in a separator when
        /// it is not empty.
        /// </summary>
        private string directoryPath = "";
        /// <summary>
        /// Shared request state. Id holds the BlockSize option (9 by default and after Reset),
        /// Session is the compression source, Partner is the archive reader, and Payload is the
        /// array last given to SetSourceBytes.
        /// </summary>
        private MelmeTro.help.mft.pg_op_dbbegintransaction_rst.RequestState state = new MelmeTro.help.mft.pg_op_dbbegintransaction_rst.RequestState() { Id = 9, Session = null, Partner = null, Payload = SessionBase.emptyBytes };

        public ArchiveCompressor(object listener, object owner) : base(owner)
        {
            // The listener is kept only when it implements IListSink; any other object is ignored.
            if (listener is IListSink)
                Listener = (IListSink)listener;
        }

        /// <summary>
        /// Each recognised option either returns its current value as text (a value request) or
        /// stores the new value and returns an empty string. Unknown option names are passed to the
        /// base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet options)
        {
            if (options.Is("writetoprogressevent"))
            {
                if (options.IsValueRequest())
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", IsStreamingEnabled(), 727, 730);
                else
                {
                    this.SetStreamingEnabled(options.AsBool());
                    return "";
                }
            }
            else if (options.Is("BlockSize"))
            {
                if (options.IsValueRequest())
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", state.Id, 315, 310);
                else
                {
                    // The block size is stored as given, without a range check; CompressCore
                    // passes it to BlockState when compression starts.
                    this.state.Id = options.AsInt();
                    return "";
                }
            }
            else if (options.Is("MergeExtractedData"))
            {
                if (options.IsValueRequest())
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", mergeExtractedData, 73, 68);
                else
                {
                    mergeExtractedData = options.AsBool();
                    return "";
                }
            }
            else
                return base.ApplyConfigProperty(options);
        }

        public string GetEntryName()
        { return entryName; }

        /// <summary>
        /// Refused while a compression is running (OperationState 2), because CompressCore reads
        /// entryName to open its source.
        /// </summary>
        public void WriteString(string value)
        {
            if (OperationState == 2)
                ThrowError(125, "Component is busy.");
            entryName = this.StringToString(value);
        }

        /// <summary>
        /// Only the source stream changes; Payload keeps whatever SetSourceBytes stored last.
        /// </summary>
        public void SetStream(StreamWrapper stream)
        { this.state.Session = stream; }

        public override void SetArchivePath(string path)
        {
            base.SetArchivePath(path);
            // Drops the current archive reader, so the next read reopens from the new path.
            this.FlushOutput();
        }

        public void CompressBytes(byte[] data)
        {
            if (this.IsDeliveryMode())
                ThrowError(125, "Component is busy.");
            this.FinishOperation();
            SetInputBytes(data);
            ArchivePath = "";
        }

        /// <summary>
        /// Wraps the array in a ByteArrayStream as the compression source and keeps the array so
        /// GetSourceBytes can return it.
        /// </summary>
        public void SetSourceBytes(byte[] data)
        {
            if (this.IsDeliveryMode())
                ThrowError(125, "Component is busy.");
            this.FinishOperation();
            StreamWrapper stream = new ByteArrayStream(data);
            this.state.Payload = data;
            this.SetStream(stream);
        }

        public byte[] GetSourceBytes()
        {
            // A null payload is reported as an empty array, so callers never receive null.
            if (this.state.Payload == null)
                return SessionBase.emptyBytes;
            else
                return this.state.Payload;
        }

        public void SetInputStream(StreamWrapper stream)
        {
            InputSource = stream;
            // Dropping the old reader makes EnsureArchiveStream build a new one on this stream at
            // the next read.
            this.FlushOutput();
        }

        public void SetOutputStream(StreamWrapper stream)
        {
            OutputSink = stream;
        }

        public string GetDirectoryPath()
        { return directoryPath; }

        /// <summary>
        /// Examples: "out" becomes "out" plus SeparatorChar, "out/" and "out\\" are kept unchanged,
        /// and "" stays empty so entries are named without a directory.
        /// </summary>
        public void SetDirectoryPath(string path)
        {
            directoryPath = this.StringToString(path);
            if (!(path.Equals("") || EndsWithSeparator(path)))
                directoryPath = directoryPath + SeparatorChar;
        }

        /// <summary>
        /// Compresses without overwriting: CheckTargetFile lets CheckOutputFile decide on, and
        /// possibly replace, ArchivePath.
        /// </summary>
        public void Compress()
        {
            if (IsDeliveryMode())
                ThrowError(125, "Component is busy.");
            HasFailed = false;
            CompressCore(false);
        }

        /// <summary>
        /// Same as Compress, except CheckOutputFile is skipped, so an existing target file is
        /// opened with overwrite allowed.
        /// </summary>
        public void CompressWithOverwrite()
        {
            if (IsDeliveryMode())
                ThrowError(125, "Component is busy.");
            HasFailed = false;
            CompressCore(true);
        }

        public void Flush()
        {
            // Pending errors are raised both before and after the reader is created, so a failure
            // while opening is raised before any entry is read.
            this.ThrowPendingErrors();
            this.EnsureArchiveStream();
            this.ThrowPendingErrors();
            HasFailed = false;
            // Reads every remaining entry. Each pass opens the archive and lets SaveArchive read
            // one entry, and the loop ends when IsArchiveOpen reports false.
            while (IsArchiveOpen())
            {
                this.OpenArchive();
                SaveArchive();
            }
            try
            {
                // Errors from this last flush of the reader are swallowed.
                if (state.Partner != null)
                    state.Partner.Flush();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads exactly one entry. OperationState is then 0 if IsArchiveOpen still reports true
        /// and 1 otherwise; in the second case the reader is flushed, but the field still holds it.
        /// </summary>
        public void SaveArchive()
        {
            if (IsDeliveryMode())
                ThrowError(125, "Component is busy.");
            HasFailed = false;
            this.OpenArchive();
            ExtractNext();
            if (IsArchiveOpen())
                OperationState = 0;
            else
            {
                OperationState = 1;
                if (state.Partner != null)
                    state.Partner.Flush();
            }
        }

        public void Reset()
        {
            // Clearing the path also drops the reader through FlushOutput, before the counters and
            // state fields are reset.
            SetArchivePath("");
            SetOverwriteAllowed(false);
            this.SetStreamingEnabled(false);
            SetDirectoryPath("");
            SetEncoding("");
            HasFailed = false;
            archiveOpen = false;
            entryCount = 0;
            this.state.Session = null;
            entryName = "";
            this.state.Id = 9;
            this.state.Payload = SessionBase.emptyBytes;
        }

        /// <summary>
        /// The reader is cleared in the finally block even when its flush fails; the failure is
        /// rethrown as a ConnectionException.
        /// </summary>
        protected internal override void FlushOutput()
        {
            if (state.Partner != null)
            {
                try
                {
                    state.Partner.Flush();
                }
                catch (Exception ex)
                {
                    throw new ConnectionException(ex);
                }
                finally
                {
                    this.state.Partner = null;
                }
            }
        }

        /// <summary>
        /// Creating the reader may fail, but the ConnectionException is ignored here. The result is
        /// false whenever no reader exists, for example when neither InputSource nor ArchivePath is
        /// set.
        /// </summary>
        public bool IsArchiveOpen()
        {
            try
            {
                this.EnsureArchiveStream();
            }
            catch (ConnectionException)
            {
            }
            return state.Partner != null ? state.Partner.H() : false;
        }

        /// <summary>
        /// Requires either a stream or a file name. The guarded block runs only while archiveOpen
        /// is false, which ExtractNext restores after each entry.
        /// </summary>
        public void OpenArchive()
        {
            if (IsDeliveryMode())
                ThrowError(125, "Component is busy.");
            if (InputSource == null && ArchivePath.Equals(""))
                ThrowError(119, "A valid archive filename must be specified.");
            if (!archiveOpen)
            {
                try
                {
                    this.EnsureArchiveStream();
                    if (IsArchiveOpen())
                        state.Partner.b();
                    archiveOpen = true;
                }
                catch (ConnectionException e)
                {
                    // On failure the reader is flushed only when this class opened the file itself
                    // (no InputSource). It is then dropped so the next call starts over, and the
                    // error is rethrown.
                    if (state.Partner != null)
                    {
                        if (InputSource == null)
                            state.Partner.Flush();
                        this.state.Partner = null;
                    }
                    throw e;
                }
            }
        }

        /// <summary>
        /// IChunkWriter2 callback. CompressCore hands this object to BlockState only when streaming
        /// is enabled, and each chunk is reported with the archive path and the bytes read so far.
        /// </summary>
        public void WriteChunk(byte[] data, int offset, int count)
        {
            ReportProgress(data, count, this.ArchivePath, BytesDone);
        }

        /// <summary>
        /// Reads the source in BufferSize blocks, feeds them to BlockState, finishes the output and
        /// reports status. Any failure is wrapped and rethrown after best-effort cleanup.
        /// </summary>
        private void CompressCore(bool overwrite)
        {
            this.BytesDone = 0;
            StreamWrapper source = this.state.Session;
            StreamWrapper target = OutputSink;
            BlockState compressor = null;
            try
            {
                // One-element array used as an out flag for QueryFlag; when it comes back true,
                // compression ends before any file is checked or opened.
                bool[] skip = { false };
                this.QueryFlag(0, skip);
                if (skip[0])
                    return;
                this.CheckTargetFile(overwrite);
                if (source == null)
                    source = new FileReadStream(entryName);
                TotalSize = source.GetAvailable();
                OperationState = 2;
                if (target == null)
                {
                    // A file is opened only when no OutputSink was given and ArchivePath is set;
                    // otherwise target stays null.
                    target = (!ArchivePath.Equals("") ? new FileWriteStream(ArchivePath, overwrite) : null);
                }
                // With streaming on, compressed output is reported through WriteChunk; otherwise
                // the loop reports progress after each input block.
                compressor = new BlockState(target, state.Id, StreamingEnabled ? this : null);
                byte[] buffer = new byte[BufferSize];
                while (true)
                {
                    int read = source.ReadBlock(buffer, 0, BufferSize);
                    // The loop ends at end of input or as soon as HasFailed is set, so a failure
                    // stops further reading.
                    if (!(read > 0 && !HasFailed)) break;
                    this.BytesDone = this.BytesDone + read;
                    if (!StreamingEnabled)
                        this.ReportProgress(null, 0, this.ArchivePath, this.BytesDone);
                    compressor.Write(buffer, 0, read);
                    this.WaitForMilliseconds(0);
                }
                source.Flush();
                compressor.Finish();
                // The target is flushed if this method opened it, or if CloseStreamAfterCompress
                // asks for a caller-supplied OutputSink to be closed as well.
                if (OutputSink == null || CloseStreamAfterCompress)
                {
                    if (target != null)
                        target.Flush();
                }
                // An aborted run with DeleteOnAbort removes the partial output file and clears the
                // failure flag.
                if (HasFailed && DeleteOnAbort)
                {
                    new FileWrapper(ArchivePath).TryRemove();
                    HasFailed = false;
                }
                this.NotifyStatus(0);
                this.WaitForMilliseconds(0);
            }
            catch (Exception ex)
            {
                // Cleanup errors are swallowed so that ThrowWrappedError reports the original
                // exception.
                try
                {
                    if (source != null)
                        source.Flush();
                    if (target != null)
                        target.Flush();
                    if (compressor != null)
                        compressor.Finish();
                }
                catch (Exception)
                {
                }
                ThrowWrappedError(ex);
            }
            finally
            {
                // Runs on every exit, including the early return after a skip.
                OperationState = 1;
            }
        }

        /// <summary>
        /// Reads one archive entry. It builds the target name, asks QueryFlag whether to skip, and
        /// writes the entry through ProcessEntry or drains it.
        /// </summary>
        private void ExtractNext()
        {
            if (InputSource == null && ArchivePath.Equals(""))
                ThrowError(119, "A valid archive stream or filename must be specified.");
            // entryName holds the target name only for this entry; the finally block puts the
            // caller's value back.
            string savedEntryName = this.entryName;
            string targetName = this.BuildEntryName();
            entryName = targetName;
            try
            {
                this.BytesDone = 0;
                this.EnsureArchiveStream();
                TotalSize = state.Partner.o();
                if (this.IsArchiveOpen())
                    state.Partner.y(false);
                this.OperationState = 3;
                bool[] skip = { false };
                string requestedName = this.entryName;
                this.QueryFlag(entryCount, skip);
                // QueryFlag may change entryName; if the new value differs ignoring case, the
                // target name is rebuilt from it.
                if (!EncodingHelper.EqualsIgnoreCaseText(this.entryName, requestedName))
                    targetName = this.BuildEntryName();
                bool skipped = skip[0];
                // A skipped entry is still read to its end so the reader is positioned at the next
                // entry.
                if (skipped)
                    this.SkipRemaining();
                else
                {
                    // The timestamp passed to ProcessEntry is obtained here and converted to Unix
                    // milliseconds.
                    System.DateTime now = OpmlReader.GetTimestamp(955, 957);
                    long modified = UnixTime.ToUnixMillis(MimeEnvelope.GetTicks(ref now, 783, 790));
                    // The last argument is true only for the second and later entries when merging
                    // is on. If ProcessEntry returns false, the rest of the entry is drained.
                    if (!this.ProcessEntry(targetName, targetName, this.state.Partner, modified, 0, entryCount != 0 && mergeExtractedData))
                        this.SkipRemaining();
                }
                if (!HasFailed && !skipped)
                {
                    this.NotifyStatus(entryCount);
                    this.WaitForMilliseconds(0);
                }
                // Skipped entries are counted too, so they also advance the number prefixes of
                // later entries.
                entryCount++;
            }
            catch (Exception ex)
            {
                // After an error the reader is dropped; the next call rebuilds it, which also
                // resets entryCount to 0.
                try
                {
                    if (state.Partner != null)
                        state.Partner.Flush();
                    this.state.Partner = null;
                }
                catch (Exception)
                {
                }
                ThrowWrappedError(ex);
            }
            finally
            {
                entryName = savedEntryName;
                this.OperationState = 1;
                this.archiveOpen = false;
            }
        }

        /// <summary>
        /// Both '/' and '\\' count as separators, whatever the platform.
        /// </summary>
        private bool EndsWithSeparator(string path)
        {
            if (path.Length == 0)
                return false;
            else
            {
                char last = path[path.Length - 1];
                return (last == '/' || last == '\\');
            }
        }

        /// <summary>
        /// Applies only when writing to a file. Without overwrite, CheckOutputFile gets the path in
        /// a one-element array and may replace it. The result is stored back before comparison, so
        /// an existing file cannot be compressed onto itself.
        /// </summary>
        private void CheckTargetFile(bool overwrite)
        {
            if (!(ArchivePath.Equals("")))
            {
                if (!overwrite)
                {
                    string[] paths = new string[] { ArchivePath };
                    CheckOutputFile(paths, 0);
                    ArchivePath = paths[0];
                }
                string targetPath = new FileWrapper(ArchivePath).GetPath();
                // With a source stream there is no source file, so sourcePath is empty.
                string sourcePath = (state.Session == null) ? new FileWrapper(entryName).GetPath() : "";
                if (targetPath.Equals(sourcePath))
                    ThrowError(112, "File cannot be compressed to itself.");
            }
        }

        private void SkipRemaining()
        {
            if (state.Partner != null)
            {
                // Reads and discards bytes one at a time until the reader returns -1.
                while (state.Partner.ReadByte() != -1)
                { }
            }
        }

        /// <summary>
        /// Builds the reader only when none exists. InputSource takes precedence over ArchivePath,
        /// and the file case also passes the file length. With neither set, the field stays null.
        /// </summary>
        private void EnsureArchiveStream()
        {
            if (state.Partner == null)
            {
                try
                {
                    if (InputSource != null)
                    {
                        state.Partner = new ListOps(InputSource);
                        state.Partner.c(CloseStreamAfterExtract);
                    }
                    else if (ArchivePath.Length > 0)
                    {
                        FileWrapper file = new FileWrapper(ArchivePath);
                        state.Partner = new ListOps(new FileReadStream(ArchivePath), file.Length);
                    }
                }
                catch (System.IO.IOException ioError)
                {
                    // A partly built reader is flushed, ignoring errors, before the IOException is
                    // rethrown as a ConnectionException.
                    try
                    {
                        if (state.Partner != null)
                            state.Partner.Flush();
                    }
                    catch (Exception)
                    {
                    }
                    throw new ConnectionException(ioError);
                }
                // Any new attempt to build a reader restarts entry counting, even when neither
                // source was set.
                entryCount = 0;
                archiveOpen = false;
            }
        }

        /// <summary>
        /// Returns "" when both directory and entry name are empty. Otherwise the result is
        /// "noname" if nothing else remains. Example: directory "out/", no entry name, archive file
        /// part "data.bz2", entryCount 2 and no merge give "out/2_data" when the suffix test
        /// passes.
        /// </summary>
        private string BuildEntryName()
        {
            string name;
            if (directoryPath.Length == 0 && entryName.Length == 0)
                return "";
            else
            {
                name = "";
                if (directoryPath.Length > 0)
                {
                    // The output directory is prepared before its path is used as the name prefix.
                    this.EnsureParentDirectory(directoryPath);
                    name = directoryPath;
                }
                string folder = GetDirectoryPart(entryName);
                if (directoryPath.Length == 0 && entryName.Length > 0)
                    name = PathAndCryptoSupport.JoinPaths<string, string>(name, entryName, 832, 871);
                else
                {
                    // The entry name is used as the file part only when it has no directory part;
                    // otherwise the archive's file name is used.
                    bool useEntryName = folder.Length == 0 && entryName.Length > 0;
                    string fileName = GetFileNamePart(useEntryName ? entryName : ArchivePath);
                    if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(TransferEventsBase.EncodeValue<string>(fileName, 'Ʒ', 428), ".bz2", 379, 'Ŧ'))
                        fileName = EncodingHelper.Substring(fileName, 0, fileName.Length - 4);
                    // The number prefix keeps names distinct for later entries, unless merging is
                    // on or the entry name was used.
                    if (entryCount > 0 && !useEntryName && !mergeExtractedData)
                        name = name + "" + entryCount + "_";
                    name = name + fileName;
                }
                if (name.Length == 0)
                    name = "noname";
                return name;
            }
        }
    }

    internal sealed class WildcardMatcher
    {
        /// <summary>
        /// These delimiters are static and not read-only, so changing them affects every match.
        /// </summary>
        static internal char NegationChar = '^';
        static internal char RangeOpenChar = '<';
        static internal char RangeCloseChar = '>';

        /// <summary>
        /// Matches case-sensitively, character by character. '*' tries each remaining suffix of the
        /// text by recursion. Example: "abc" against "a*c": at '*' the pair "bc"/"c" fails and
        /// "c"/"c" succeeds.
        /// </summary>
        internal static bool MatchWildcard(string text, string pattern)
        {
            int patternPos = 0, textPos = 0;
            while (true)
            {
                // Pattern used up: a match only if the text is used up too.
                if (pattern.Length == patternPos)
                    return (text.Length == textPos);
                else if (text.Length == textPos && pattern[patternPos] != '*')
                    return false;
                else if (pattern[patternPos] == '*')
                {
                    patternPos++;
                    // A trailing '*' matches whatever text is left.
                    if (pattern.Length == patternPos)
                        return true;
                    while (true)
                    {
                        // Each suffix from the current position is tried, ending with the empty
                        // suffix, so many stars in one pattern mean much backtracking.
                        if (MatchWildcard(EncodingHelper.SubstringFrom(text, textPos), EncodingHelper.SubstringFrom(pattern, patternPos)))
                            return true;
                        else if (text.Length == textPos)
                            return false;
                        textPos++;
                    }
                }
                else if (pattern[patternPos] == '?')
                {
                    // '?' consumes exactly one character; the check above ensures one is left.
                    patternPos++;
                    textPos++;
                }
                else if (pattern[patternPos] == RangeOpenChar)
                {
                    // Character set such as "<abc>" or "<a-z>". Ranges match in either direction,
                    // so "<z-a>" also accepts 'm'. Example: 'm' against "<a-z>": 'a' differs, '-'
                    // follows, and a <= m <= z ends the search.
                    patternPos++;
                    while (true)
                    {
                        if (pattern.Length == patternPos || pattern[patternPos] == RangeCloseChar)
                            return false;
                        else if (pattern[patternPos] == text[textPos])
                            break;
                        else if (patternPos + 1 < pattern.Length && pattern[patternPos + 1] == '-')
                        {
                            // A '-' with no character after it means the pattern ends early, so
                            // there is no match.
                            if (pattern.Length <= patternPos + 2)
                                return false;
                            char rangeEnd = pattern[patternPos + 2];
                            if (pattern[patternPos] <= text[textPos] && rangeEnd >= text[textPos])
                                break;
                            else if (pattern[patternPos] >= text[textPos] && rangeEnd <= text[textPos])
                                break;
                            else
                                patternPos += 2;
                        }
                        patternPos++;
                    }
                    // Moves to the closing delimiter. If it is missing, the position steps back so
                    // the increment below lands exactly at the pattern's end.
                    while (true)
                    {
                        if (pattern.Length == patternPos)
                        {
                            patternPos--;
                            break;
                        }
                        if (pattern[patternPos] == RangeCloseChar)
                            break;
                        patternPos++;
                    }
                    patternPos++;
                    textPos++;
                }
                else if (pattern[patternPos] != text[textPos])
                    return false;
                else
                {
                    patternPos++;
                    textPos++;
                }
            }
        }
    }

    /// <summary>
    /// One content-type mapping. Its element and attribute names match the Default/Override entries
    /// of the Open Packaging Conventions content-types part.
    /// </summary>
    internal sealed class ContentTypeEntry
    {
        public bool IsOverride;
        public string Key;
        public string ContentType;

        public ContentTypeEntry()
        {
        }

        public ContentTypeEntry(XmlNode node)
        {
            // The entry is an override when the node's value matches "Override".
            if (TextHelper2.Matches<string, string>(node.GetValueText(), "Override", 394, 445))
                IsOverride = true;
            // Both "Extension" and "PartName" are stored in Key, so whichever child comes later
            // wins; fields with no matching child stay null.
            for (int index = 0; index < node.children.F(); index++)
            {
                PropertyEntry entry = (PropertyEntry)node.children.k(index);
                if (TextHelper2.Matches<string, string>(entry.Key, "Extension", 179, 132) || TextHelper2.Matches<string, string>(entry.Key, "PartName", 984, 1007))
                    Key = entry.GetContent();
                else if (TextHelper2.Matches<string, string>(entry.Key, "ContentType", 1022, 969))
                    ContentType = entry.GetContent();
            }
        }

        public bool GetOverride()
        {
            return this.IsOverride;
        }

        public void SetOverride(bool value)
        {
            IsOverride = value;
        }

        public string GetKey()
        {
            return this.Key;
        }

        public void SetKey(string value)
        {
            Key = value;
        }

        public string GetContentType()
        {
            return this.ContentType;
        }

        public void SetContentType(string value)
        {
            ContentType = value;
        }

        /// <summary>
        /// Copies the three fields into a new entry; the strings are shared, which is harmless
        /// because strings are immutable.
        /// </summary>
        public System.Object Clone()
        {
            System.Object copy = new ContentTypeEntry();
            ((ContentTypeEntry)copy).SetOverride(IsOverride);
            ((ContentTypeEntry)copy).SetKey(Key);
            ((ContentTypeEntry)copy).SetContentType(ContentType);
            return copy;
        }
    }

    internal sealed class DeflateCodec
    {
        private System.IO.MemoryStream outputBuffer = null;
        private ByteBufferStream inputStream = null;
        private ZlibOutputStream compressor = null;
        private ZlibInflateStream decompressor = null;
        /// <summary>
        /// Read only when the compressor is first created, so SetCompressionLevel affects only a
        /// codec that has not compressed yet.
        /// </summary>
        private int level = 4;

        public DeflateCodec()
        {
        }

        public byte[] Compress(byte[] data)
        {
            return CompressRange(data, 0, data.Length);
        }

        /// <summary>
        /// Creates the output buffer and compressor on first use, writes and closes the compressor,
        /// and copies the buffered bytes out. It then passes 0 to SetStreamLength on the buffer, so
        /// the next call's result does not contain this one's bytes.
        /// </summary>
        public byte[] CompressRange(byte[] data, int offset, int count)
        {
            try
            {
                if (outputBuffer == null)
                {
                    outputBuffer = new System.IO.MemoryStream();
                    compressor = new ZlibOutputStream((StreamWrapper)outputBuffer);
                    compressor.SetSinkFlag(true);
                    compressor.ReserveSpace(level);
                }
                compressor.WriteBlock(data, offset, count);
                compressor.Close();
                byte[] result = ScheduledTask2.ToBytes<System.IO.MemoryStream>(outputBuffer, 'ˤ', '˄');
                FileStreamProcessorBase.SetStreamLength<System.IO.Stream>(outputBuffer, 0L, 354, 371);
                return result;
            }
            catch (System.IO.IOException e)
            {
                throw new ConnectionException(e);
            }
        }

        /// <summary>
        /// Expects CompressRange to have run first, since it creates the compressor and buffer;
        /// returns whatever the buffer still holds.
        /// </summary>
        public byte[] Finish()
        {
            try
            {
                compressor.Flush();
            }
            catch (System.IO.IOException e)
            {
                throw new ConnectionException(e);
            }
            return ScheduledTask2.ToBytes<System.IO.MemoryStream>(outputBuffer, 'Ό', 'ά');
        }

        /// <summary>
        /// Appends the input, then reads decompressed data in 2000-byte chunks until ReadOutput
        /// returns 0 or less, and joins the chunks.
        /// </summary>
        public byte[] Decompress(byte[] data, int offset, int count)
        {
            SetInput(data, offset, count);
            byte[] chunk = new byte[2000];
            ByteBuffer5 result = new ByteBuffer5();
            int read;
            while ((read = ReadOutput(chunk, 0, chunk.Length)) > 0)
            {
                result.AppendRange(chunk, 0, read);
            }
            return result.ToArray();
        }

        /// <summary>
        /// The first call copies the slice into a new ByteBufferStream and builds the inflate
        /// stream with CRC checking. Later calls append to the same buffer, so compressed data may
        /// arrive split over several calls.
        /// </summary>
        public void SetInput(byte[] data, int offset, int count)
        {
            try
            {
                if (inputStream == null)
                {
                    inputStream = new ByteBufferStream(EncodingHelper.SliceBytes(data, offset, count));
                    decompressor = new ZlibInflateStream(inputStream);
                    decompressor.SetLeaveOpen(true);
                    decompressor.SetVerifyCrc(true);
                }
                else
                    inputStream.WriteBlock(data, offset, count);
            }
            catch (System.IO.IOException e)
            {
                throw new ConnectionException(e);
            }
        }

        /// <summary>
        /// Requires SetInput to have been called, since that creates the decompressor.
        /// </summary>
        public int ReadOutput(byte[] buffer, int offset, int count)
        {
            try
            {
                return decompressor.ReadBlock(buffer, offset, count);
            }
            catch (System.IO.IOException e)
            {
                throw new ConnectionException(e);
            }
        }

        /// <summary>
        /// Flushes whichever of the two streams exists.
        /// </summary>
        public void Flush()
        {
            try
            {
                if (compressor != null)
                    compressor.Flush();
                if (decompressor != null)
                    decompressor.Flush();
            }
            catch (System.IO.IOException e)
            {
                throw new ConnectionException(e);
            }
        }

        public void SetCompressionLevel(int value)
        {
            level = value;
        }
    }

    internal sealed class ByteBufferStream : StreamWrapper
    {
        /// <summary>
        /// Index of the next byte to read; writes append after the buffer's end and do not move it.
        /// </summary>
        internal int Position = 0;
        internal byte[] buffer3 = null;

        public ByteBufferStream(byte[] data)
        {
            buffer3 = data;
        }

        public byte[] GetBuffer()
        {
            return buffer3;
        }

        public override void Write(byte[] data)
        {
            WriteBlock(data, 0, data.Length);
        }

        public override void WriteBlock(byte[] data, int offset, int count)
        {
            // Grows the buffer to exactly fit the write appended after the existing bytes,
            // keeping those bytes at their positions.
            int end = buffer3.Length;
            // This test holds for every write with a positive count, so the array is reallocated
            // each time. Example: 10 stored bytes plus a 5-byte write give a 15-byte array with
            // the new bytes at indexes 10 to 14.
            if (count + end > buffer3.Length)
            {
                byte[] previous = new byte[buffer3.Length];
                UtilityHelpers.CopyArray(buffer3, 0, previous, 0, buffer3.Length);
                buffer3 = new byte[count + end];
                UtilityHelpers.CopyArray(previous, 0, buffer3, 0, previous.Length);
            }
            UtilityHelpers.CopyArray(data, offset, buffer3, end, count);
        }

        public override int ReadByte()
        {
            // Once more than 65536 bytes have been consumed, the unread tail is copied to a new
            // array and Position goes back to 0. Example: length 70000 and Position 65537 leave a
            // 4463-byte array.
            if (Position > 65536)
            {
                byte[] remaining = new byte[buffer3.Length - Position];
                UtilityHelpers.CopyArray(buffer3, Position, remaining, 0, buffer3.Length - Position);
                buffer3 = remaining;
                Position = 0;
            }
            if (Position >= buffer3.Length)
                return -1;
            // Returns 0 to 255, leaving -1 free to mean end of data.
            return buffer3[Position++] & 255;
        }

        public override int Read(byte[] data)
        {
            return ReadBlock(data, 0, data.Length);
        }

        /// <summary>
        /// Copies byte by byte until count bytes are read or the data runs out, and returns the
        /// number read, possibly 0. With a null array the bytes are consumed without being stored.
        /// </summary>
        public override int ReadBlock(byte[] data, int offset, int count)
        {
            int total = 0;
            while (total < count)
            {
                int value = ReadByte();
                if (value == -1)
                    break;
                if (data != null)
                    data[offset + total] = (byte)value;
                total++;
            }
            return total;
        }
    }
}
