/*
 * Keeps a list of TarEntry items and runs a per-entry pass over them, leaving the work itself to
 * subclasses through ProcessItem, Start, Finish and Reset. AddPaths fills the list: it splits
 * '|'-separated paths and walks them through AddPath, ScanDirectory and AddDirectory, skipping
 * canonical paths already present. RunExtraction marks entries in ItemSkipped, totals their sizes
 * in TotalSize and then lets ProcessEntries call ProcessItem for each marked entry between Start
 * and Finish. Compress fills the same flags and total from the exclusion rules in
 * ShouldExtractEntry. WriteFile joins entry paths onto OutputPath and rejects any target that
 * resolves outside it.
 */
namespace EltaFen
{
    internal abstract class ArchiveExtractor : ArchiveOperation
    {
        /// <summary>
        /// Set to true by the constructor and by SetQuiet. AddPath and ScanDirectory use it to
        /// decide whether to descend into subdirectories, and IsOutdated uses it to let wildcard
        /// patterns match in subdirectories.
        /// </summary>
        protected internal bool OverwriteExisting;
        internal bool IsModified;
        internal bool HasPendingChanges;
        internal int ProcessedCount;
        internal long TotalBytes;
        internal int RetryCount2;
        internal int BufferSize2;

        /// <summary>
        /// Processes the entry at the given index.
        /// </summary>
        protected internal abstract void ProcessItem(int index);

        public abstract void Initialize();

        public abstract void Reset();

        protected internal abstract void Start();

        protected internal abstract void Finish();

        protected internal string OutputPath = "";
        /// <summary>
        /// Every element is cast to TarEntry wherever it is read, so only TarEntry objects may be
        /// added; AddEntry appends them.
        /// </summary>
        protected internal ObjectList Entries = new ObjectList();
        /// <summary>
        /// One flag per entry, where true means the entry is selected for processing. The array is
        /// replaced when it is shorter than Entries but never shrunk, so it may be longer than the
        /// list.
        /// </summary>
        protected internal bool[] ItemSkipped = new bool[0];
        /// <summary>
        /// A '|'-separated list of patterns, checked by IsOutdated, that excludes entries from
        /// processing both in ShouldExtractEntry and in RunExtraction.
        /// </summary>
        protected internal string BaseFolder = "";
        /// <summary>
        /// A bit mask of entry types: an entry whose type shares any bit with it is excluded by
        /// ShouldExtractEntry and passed over by ProcessEntries.
        /// </summary>
        protected internal int OptionFlags = 0;
        /// <summary>
        /// When true, ProcessEntries replaces each entry's path with its file name before
        /// ProcessItem runs.
        /// </summary>
        private bool filesOnly = false;

        public ArchiveExtractor(object owner)
            : base(owner)
        {
            // These are the same defaults that ResetState restores through SetEnabled(true) and
            // SetQuiet(true).
            base.ShowProgress = true;
            OverwriteExisting = true;
        }

        public override void SetArchivePath(string path)
        {
            // Throughout this class the busy checks call base.PopMasterThread() and not the
            // PopMasterThread declared here, which only reports ShowProgress.
            if (base.PopMasterThread())
            {
                ThrowError(125, "Component is busy.");
            }
            try
            {
                // Cached group ids and data offsets on the entries are reset to -1 before the
                // archive path changes.
                GetStoredInt();
                base.UpdateElapsed();
                base.SetArchivePath(path);
            }
            catch (System.IO.IOException ex)
            {
                // Only IOException is wrapped here; error 125 from the busy check is thrown before
                // the try block.
                ThrowWrapped(ex);
            }
        }

        /// <summary>
        /// Clears the cached group id and data offset of every entry.
        /// </summary>
        protected internal void GetStoredInt()
        {
            // Sets group id and data offset to -1 on each entry; an empty list is a no-op.
            for (int i = 0; i < Entries.Size(); i++)
            {
                ((TarEntry)Entries.Get(i)).SetGroupId(-1L);
                ((TarEntry)Entries.Get(i)).SetDataOffset(-1L);
            }
        }

        /// <summary>
        /// Changes the name under which the entry at the given index is stored within the archive.
        /// </summary>
        public void SetEntryValue(int index, string name)
        {
            // This checks State 3, the value ProcessEntries holds while it runs, and not the base
            // busy check.
            if (State == 3)
            {
                ThrowError(125, "Component is busy.");
            }
            try
            {
                // When State is 2, the cached values and the base.UpdateElapsed call are left
                // untouched.
                if (State != 2)
                {
                    base.UpdateElapsed();
                    GetStoredInt();
                }
                // Valid indexes run from 0 to Entries.Size() - 1; any other value raises error 117
                // before any entry is touched.
                if (index < 0 || index >= Entries.Size())
                {
                    ThrowError(117, "Index out of range.");
                }
                ((TarEntry)Entries.Get(index)).SetName(StripDrive(name));
            }
            catch (System.IO.IOException ex)
            {
                ThrowWrapped(ex);
            }
        }

        /// <summary>
        /// Sets the list of files that should not be processed.
        /// </summary>
        public void SetBaseFolder(string excluded)
        {
            // The value is kept exactly as given; it is only split on '|' later, inside
            // IsOutdated.
            if (base.PopMasterThread())
            {
                ThrowError(125, "Component is busy.");
            }
            BaseFolder = excluded;
        }

        /// <summary>
        /// Gets the list of files that should not be processed.
        /// </summary>
        public string GetMasterThread()
        {
            return BaseFolder;
        }

        private void SetOptionFlags(int flags)
        {
            if (base.PopMasterThread())
            {
                ThrowError(125, "Component is busy.");
            }
            OptionFlags = flags;
        }

        private void SetExcludedAttributes(string value)
        {
            try
            {
                // A numeric string is taken directly as the mask, so "12" gives 12. Any other text
                // makes the parse throw and falls through to the letter scan below.
                SetOptionFlags(ControlLookup.ParseInt(value));
            }
            catch (System.Exception)
            {
                // Each letter that appears adds one bit: H=2, S=4, A=32, R=1. For example "HR"
                // gives 2|1 = 3, and text containing none of the letters gives 0.
                int flags = 0;
                value = LockHolder.NormalizeAlgorithm<string>(value, 775, '͟');
                if (ItemFilter.IndexOfChar<string>(value, 'H', 560, 570) != -1)
                {
                    flags |= 2;
                }
                if (ItemFilter.IndexOfChar<string>(value, 'S', 747, 737) != -1)
                {
                    flags |= 4;
                }
                if (ItemFilter.IndexOfChar<string>(value, 'A', 767, 757) != -1)
                {
                    flags |= 32;
                }
                if (ItemFilter.IndexOfChar<string>(value, 'R', 309, 319) != -1)
                {
                    flags |= 1;
                }
                SetOptionFlags(flags);
            }
        }

        /// <summary>
        /// Gets the excluded attributes as a string of attribute letters.
        /// </summary>
        public string ThrowUnspecifiedError()
        {
            // Builds the letter form in the fixed order H, S, A, R. A mask of 3 gives "HR", and
            // bits other than 1, 2, 4 and 32 are not represented.
            string flags = "";
            if ((OptionFlags & 2) == 2)
            {
                flags = EventDispatcher.JoinPair<string, string>(flags, "H", 629, 561);
            }
            if ((OptionFlags & 4) == 4)
            {
                flags = EventDispatcher.JoinPair<string, string>(flags, "S", 157, 217);
            }
            if ((OptionFlags & 32) == 32)
            {
                flags = EventDispatcher.JoinPair<string, string>(flags, "A", 652, 712);
            }
            if ((OptionFlags & 1) == 1)
            {
                flags = flags + "R";
            }
            return flags;
        }

        /// <summary>
        /// Gets a value indicating whether the contents of an archive should be extracted without creating the original directory structure.
        /// </summary>
        public bool UpdateElapsed()
        {
            // Returns the files-only flag set by SetSynchronizeEvents, read by ProcessEntries and
            // by the "ExtractFilesOnly" setting.
            return filesOnly;
        }

        public void SetSynchronizeEvents(bool value)
        {
            filesOnly = value;
        }

        public void SetEnabled(bool value)
        {
            base.ShowProgress = value;
        }

        /// <summary>
        /// Reports base.ShowProgress, the value SetEnabled writes.
        /// </summary>
        public bool PopMasterThread()
        {
            return base.ShowProgress;
        }

        /// <summary>
        /// Sets OverwriteExisting, which also switches directory recursion in AddPath and
        /// ScanDirectory.
        /// </summary>
        public void SetQuiet(bool value)
        {
            if (base.PopMasterThread())
            {
                ThrowError(125, "Component is busy.");
            }
            OverwriteExisting = value;
        }

        public bool GetOverwrite()
        {
            return OverwriteExisting;
        }

        /// <summary>
        /// Sets the directory where files should be extracted to.
        /// </summary>
        public virtual void SetOutputPath(string directory)
        {
            // The separator test below looks at the argument as passed, not at the converted
            // value. "out" gains a trailing DirectorySeparator, while "" stays empty, so that
            // WriteFile joins entry paths as relative paths.
            OutputPath = ToArchivePath(directory);
            if (!(S3FileService.S3Location.StringEquals<string, string>(directory, "", 780, 886) || EndsWithSeparator(directory)))
            {
                OutputPath = OutputPath + ArchiveOperation.DirectorySeparator;
            }
        }

        public string GetStoredString()
        {
            return OutputPath;
        }

        /// <summary>
        /// For each of the three names, a true setting.IsEnabled() returns the current value as
        /// text; otherwise the setting's value is applied and an empty string is returned. Any
        /// other name goes to the base class.
        /// </summary>
        protected internal override string ParseConfigProperty(SettingParser setting)
        {
            if (setting.MatchesName("excludedattributes"))
            {
                if (setting.IsEnabled())
                {
                    return EventDispatcher.JoinPair<string, string>("", ThrowUnspecifiedError(), 704, 644);
                }
                SetExcludedAttributes(setting.GetValueText());
                return "";
            }
            if (setting.MatchesName("GuiAvailable"))
            {
                if (setting.IsEnabled())
                {
                    // The cast requires this instance to be an ExpectSession, otherwise
                    // InvalidCastException is thrown.
                    return RandomAccessFile.ConcatStrings<object, object>("", ((ExpectSession)this).GetReadyState(), 'Ϥ', 970);
                }
                SetFlagValue(setting.GetBoolean());
                return "";
            }
            if (setting.MatchesName("ExtractFilesOnly"))
            {
                if (setting.IsEnabled())
                {
                    return RandomAccessFile.ConcatStrings<object, object>("", UpdateElapsed(), 'ʑ', 703);
                }
                SetSynchronizeEvents(setting.GetBoolean());
                return "";
            }
            return base.ParseConfigProperty(setting);
        }

        /// <summary>
        /// Returns the result of CopyStream, or true when the target is an existing directory and
        /// the entry name ends with "/", in which case only the timestamp is set.
        /// </summary>
        protected internal bool WriteFile(string path, string entryName, StreamAdapter2 data, long lastModified, int attributes)
        {
            // Path joining and the output-directory check apply only when path is non-empty and
            // base.WriteToFile is set; in every other case path goes to CopyStream unchanged.
            if (!(S3FileService.S3Location.StringEquals<string, string>(path, "", 202, 176) || !base.WriteToFile))
            {
                path = EventDispatcher.JoinPair<string, string>(OutputPath, path, 72, 12);
                // With OutputPath "out/", a path of "../x" resolves outside out and raises error
                // 112 before any directory is created.
                if (!IsWithinOutputPath(path))
                {
                    throw new ArchiveException(112, AttributeEncoder.JoinText<string, string, string>("Can't write file ", path, ": the path lies outside the output directory.", 'Ə', 473));
                }
                EnsureParentDirectory(path);
                // An existing directory at the target is accepted only for an entry whose name
                // ends with "/", so a file entry can never replace a directory.
                if (IsDirectory(path))
                {
                    if (!Matcher.EndsWith<string, string>(entryName, "/", 528, 549))
                    {
                        throw new ArchiveException(112, AttributeEncoder.JoinText<string, string, string>("Can't write file ", path, ": a directory of that name already exists.", 'Ə', 473));
                    }
                    new EntryInfo(path).SetLastModified(lastModified);
                    return true;
                }
            }
            try
            {
                return CopyStream(path, entryName, data, lastModified, attributes);
            }
            catch (System.IO.IOException ex)
            {
                ThrowWrapped(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns true when path resolves to a location inside OutputPath or to OutputPath itself.
        /// Any exception while resolving the paths counts as outside.
        /// </summary>
        private bool IsWithinOutputPath(string path)
        {
            try
            {
                // An empty OutputPath means the current directory.
                string baseDir = System.IO.Path.GetFullPath(OutputPath.Length == 0 ? "." : OutputPath);
                if (!EndsWithSeparator(baseDir))
                {
                    // With the trailing separator, "C:\out\" is not a prefix of "C:\out2\a", so
                    // sibling folders that share the name's start do not pass the check.
                    baseDir = baseDir + System.IO.Path.DirectorySeparatorChar;
                }
                string fullPath = System.IO.Path.GetFullPath(path);
                // The second test accepts the output directory itself, whose full path lacks the
                // trailing separator.
                return this.StartsWithPath(fullPath, baseDir) || EqualsPath(fullPath + System.IO.Path.DirectorySeparatorChar, baseDir);
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// As Compress uses it, true means the entry is left out. An empty entry path is never
        /// excluded; a type bit shared with OptionFlags, the archive file itself or a match in
        /// BaseFolder excludes it.
        /// </summary>
        protected internal bool ShouldExtractEntry(int index)
        {
            TarEntry entry = (TarEntry)Entries.Get(index);
            if (S3FileService.S3Location.StringEquals<string, string>(entry.GetEntryPath(), "", 292, 350))
            {
                return false;
            }
            if ((OptionFlags & entry.GetEntryType()) != 0)
            {
                return true;
            }
            if (!S3FileService.S3Location.StringEquals<string, string>(ArchivePath, "", 396, 502))
            {
                // Both paths are compared in canonical form, so the archive is caught even when
                // the entry names it through a different relative path.
                string entryPath = new EntryInfo(entry.GetEntryPath()).GetCanonicalPath();
                string archivePath = new EntryInfo(ArchivePath).GetCanonicalPath();
                if (S3FileService.S3Location.StringEquals<string, string>(entryPath, archivePath, 578, 568))
                {
                    return true;
                }
            }
            return IsOutdated(entry.GetEntryPath(), BaseFolder, true);
        }

        /// <summary>
        /// Returns true for an empty path and for a file that cannot be opened, the latter after
        /// ConfirmOperation reports error 111. Returns false for directories, readable files and
        /// stream-backed entries.
        /// </summary>
        protected internal bool ValidateInputFile(string path, int index)
        {
            TarEntry entry = (TarEntry)Entries.Get(index);
            if (entry.GetContentStream() != null)
            {
                // A stream-backed entry has no file name to fall back on, so an empty stored name
                // raises error 124.
                if (ConnectionBase.MeasureLength<string>(entry.GetName(), 470, 'ǂ') == 0)
                {
                    throw new ArchiveException(124, "Must specify a compressed name when using the InputStream functionality.");
                }
                return false;
            }
            if (S3FileService.S3Location.StringEquals<string, string>(path, "", 508, 390))
            {
                return true;
            }
            if (new EntryInfo(path).IsDirectory())
            {
                return false;
            }
            try
            {
                // The file is opened and closed again at once, only to prove that it can be read.
                FileReaderStream stream = new FileReaderStream(path);
                stream.Close();
            }
            catch (System.IO.IOException)
            {
                ConfirmOperation("Could not open file for read.", 111, index, path);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ready the component to perform the specified operation.
        /// </summary>
        protected internal override bool Compress()
        {
            if (base.PopMasterThread())
            {
                ThrowError(125, "Component is busy.");
            }
            base.UpdateElapsed();
            // TotalSize is zeroed before base.Compress runs; when that returns false, the method
            // stops with the flags not updated.
            TotalSize = 0L;
            if (ItemSkipped.Length < Entries.Size())
            {
                ItemSkipped = new bool[Entries.Size()];
            }
            if (!base.Compress())
            {
                return false;
            }
            for (int i = 0; i < Entries.Size(); i++)
            {
                TarEntry entry = (TarEntry)Entries.Get(i);
                if (S3FileService.S3Location.StringEquals<string, string>(entry.GetName(), "", 672, 730))
                {
                    // An entry with no stored name gets the file-name part of its path.
                    entry.SetName(GetFileNameOnly(entry.GetEntryPath()));
                }
                bool excluded = ShouldExtractEntry(i);
                // The flag is inverted because ShouldExtractEntry returns true for excluded
                // entries and ItemSkipped holds true for selected ones.
                ItemSkipped[i] = !excluded;
                if (!excluded)
                {
                    if (entry.GetContentStream() != null)
                    {
                        // Stream-backed entries count their stream length instead of the
                        // compressed size.
                        TotalSize += entry.GetContentStream().Length();
                    }
                    else
                    {
                        TotalSize += entry.GetCompressedSize();
                    }
                }
            }
            return true;
        }

        private void ProcessEntries(bool selectedOnly)
        {
            // State 3 makes SetEntryValue report busy for the whole pass; State is 1 again once
            // the loop ends.
            State = 3;
            for (int i = 0; i < Entries.Size(); i++)
            {
                // When Done is set, the loop stops before the next entry, and RunExtraction still
                // calls Finish.
                if (base.Done)
                {
                    break;
                }
                // The flag sits in a one-element array so that NotifyItem can change it. With
                // selectedOnly false it starts as false, so every entry is offered.
                bool[] skip = new bool[] { selectedOnly && !ItemSkipped[i] };
                NotifyItem(i, skip);
                if (skip[0])
                {
                    continue;
                }
                if ((((TarEntry)Entries.Get(i)).GetEntryType() & OptionFlags) != 0)
                {
                    continue;
                }
                BeforeEntry(i);
                try
                {
                    // In files-only mode the entry's stored path is replaced before ProcessItem,
                    // and it stays replaced after the pass.
                    if (UpdateElapsed())
                    {
                        TarEntry entry = (TarEntry)Entries.Get(i);
                        entry.SetEntryPath(GetFileNameOnly(entry.GetEntryPath()));
                    }
                    ProcessItem(i);
                }
                catch (ArchiveException ex)
                {
                    // State drops to 1 while ConfirmOperation runs and returns to 3 afterwards. An
                    // ArchiveException therefore affects only its own entry, and the loop goes on.
                    State = 1;
                    ConfirmOperation(ex.GetMessageText(), ex.GetCode(), i, ((TarEntry)Entries.Get(i)).GetEntryPath());
                    State = 3;
                }
                IntToString(i);
            }
            State = 1;
        }

        /// <summary>
        /// A hook that runs just before ProcessItem for each entry that passed the skip checks; it
        /// does nothing here.
        /// </summary>
        protected internal virtual void BeforeEntry(int index)
        {
        }

        /// <summary>
        /// With selectedOnly true, an entry is processed only if its name matches filter and does
        /// not match BaseFolder; otherwise all entries are processed. TotalSize sums the compressed
        /// sizes of the entries taken.
        /// </summary>
        private void RunExtraction(bool selectedOnly, string filter)
        {
            if (base.PopMasterThread())
            {
                ThrowError(125, "Component is busy.");
            }
            try
            {
                base.Done = false;
                // Reset runs only when State is not 1, then Start always runs before counters are
                // zeroed and entries processed.
                if (State != 1)
                {
                    Reset();
                }
                Start();
                BytesProcessed = 0L;
                TotalSize = 0L;
                if (selectedOnly)
                {
                    if (ItemSkipped.Length < Entries.Size())
                    {
                        ItemSkipped = new bool[Entries.Size()];
                    }
                    for (int i = 0; i < Entries.Size(); i++)
                    {
                        string name = ((TarEntry)Entries.Get(i)).GetName();
                        // resolvePaths is false, so the names are matched as stored, without
                        // canonicalizing. For example, filter "docs/" selects "docs/a.txt", but
                        // not when BaseFolder also lists "docs/a.txt".
                        ItemSkipped[i] = IsOutdated(name, filter, false) && !IsOutdated(name, BaseFolder, false);
                        if (ItemSkipped[i])
                        {
                            TotalSize = TotalSize + ((TarEntry)Entries.Get(i)).GetCompressedSize();
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < Entries.Size(); i++)
                    {
                        TotalSize = TotalSize + ((TarEntry)Entries.Get(i)).GetCompressedSize();
                    }
                }
                ProcessEntries(selectedOnly);
                Finish();
            }
            catch (System.Exception ex)
            {
                // Any failure, including one raised by Start, Finish or ProcessItem, clears the
                // entry list before the exception is rethrown wrapped, and Finish is not called.
                PropertyBag.ClearItems<System.Collections.ArrayList>(Entries, 316, 287);
                base.UpdateElapsed();
                ThrowWrapped(ex);
            }
        }

        /// <summary>
        /// Processes all entries of the archive.
        /// </summary>
        public virtual void GetSyncRoot()
        {
            RunExtraction(false, "");
        }

        /// <summary>
        /// Processes the entries that match the given list of patterns.
        /// </summary>
        public virtual void ExtractTo(string filter)
        {
            RunExtraction(true, filter);
        }

        /// <summary>
        /// Adds a file to the archive to be archived.
        /// </summary>
        protected internal void AddDirectory(string path, string entryName, ObjectList existing, EntryInfo info, bool isDirectory, bool recurse)
        {
            // A null info makes the method build its own from path and recompute isDirectory, so
            // recursive calls pass null and false.
            if (info == null)
            {
                info = new EntryInfo(path);
                isDirectory = info.IsDirectory();
            }
            string canonicalPath = info.GetCanonicalPath();
            // The archive file itself is never added to the list.
            if (!S3FileService.S3Location.StringEquals<string, string>(ArchivePath, "", 202, 176))
            {
                string archivePath = new EntryInfo(ArchivePath).GetCanonicalPath();
                if (S3FileService.S3Location.StringEquals<string, string>(canonicalPath, archivePath, 878, 788))
                {
                    return;
                }
            }
            // existing holds the canonical paths of the entries present when AddPaths started; a
            // true result from ComputeFlag for this path stops the method here.
            if (EnumKeyword.ComputeFlag<object, System.Collections.ArrayList>(existing, canonicalPath, 440, 487))
            {
                return;
            }
            // Files always get an entry; a directory gets one only when it has a non-empty entry
            // name, so a root passed with an empty name is only walked.
            if (!isDirectory || ConnectionBase.MeasureLength<string>(entryName, 638, 'ɪ') > 0)
            {
                // The lines below configure the last element of Entries, so an AddEntry override
                // must append exactly one entry to the end.
                AddEntry();
                ((TarEntry)Entries.Get(Entries.Size() - 1)).SetName(entryName);
                ((TarEntry)Entries.Get(Entries.Size() - 1)).SetEntryPath(path);
                int attributes = ReadAttributes(info, isDirectory);
                ((TarEntry)Entries.Get(Entries.Size() - 1)).SetEntryType(new ControlLookup(attributes).IntValue());
            }
            if (isDirectory && recurse)
            {
                // A null listing, such as for an unreadable directory, ends the walk here.
                string[] children = info.GetAbsoluteFile().List();
                if (children == null)
                {
                    return;
                }
                for (int i = 0; i < children.Length; i++)
                {
                    // Both the disk path and the entry name get a separator before the child name,
                    // so directory "a" and child "b" give "a" + DirectorySeparator + "b".
                    string childPath = EventDispatcher.JoinPair<string, string>(AppendSeparator(path), children[i], 837, 769);
                    string childName = EventDispatcher.JoinPair<string, string>(AppendSeparator(entryName), children[i], 772, 832);
                    this.AddDirectory(childPath, childName, existing, null, false, recurse);
                }
            }
        }

        /// <summary>
        /// Adds a new entry to the list of entries.
        /// </summary>
        protected internal virtual void AddEntry()
        {
            ArchiveStreamService.StorageUri.AddEntry<System.Collections.ArrayList, object>(Entries, new TarEntry(), 406, 400);
        }

        /// <summary>
        /// "" stays "", a path already ending in DirectorySeparator or '/' is returned unchanged,
        /// and any other path gets DirectorySeparator appended.
        /// </summary>
        private static string AppendSeparator(string path)
        {
            if (ConnectionBase.MeasureLength<string>(path, 634, 'ɮ') == 0)
            {
                return "";
            }
            char last = CharAccessor.CharAt<string>(path, ConnectionBase.MeasureLength<string>(path, 493, 'ǹ') - 1, 'Ƌ', 448);
            if (last == ArchiveOperation.DirectorySeparator || last == '/')
            {
                return path;
            }
            return path + ArchiveOperation.DirectorySeparator;
        }

        /// <summary>
        /// Adds the files of a directory that match a pattern, and calls itself recursively for each subdirectory.
        /// </summary>
        protected internal void ScanDirectory(string pattern, string directory, string prefix, ObjectList existing)
        {
            // An empty directory becomes ".", which also keeps the last-character lookup below
            // from indexing an empty string.
            if (S3FileService.S3Location.StringEquals<string, string>(directory, "", 493, 407))
            {
                directory = ".";
            }
            string[] names = new EntryInfo(directory).GetAbsoluteFile().List();
            if (names == null)
            {
                return;
            }
            for (int i = 0; i < names.Length; i++)
            {
                // When Done is set, the scan stops between names and leaves the entries already
                // added.
                if (base.Done)
                {
                    return;
                }
                WaitFor(0);
                string fullPath = directory;
                char last = CharAccessor.CharAt<string>(directory, ConnectionBase.MeasureLength<string>(directory, 669, 'ʉ') - 1, '\u038B', 960);
                if (last != ArchiveOperation.DirectorySeparator && last != '/')
                {
                    fullPath = RandomAccessFile.ConcatStrings<object, object>(fullPath, ArchiveOperation.DirectorySeparator, 'ͳ', 861);
                }
                fullPath = EventDispatcher.JoinPair<string, string>(fullPath, names[i], 940, 1000);
                EntryInfo info = new EntryInfo(fullPath);
                bool isDirectory = info.IsDirectory();
                if (isDirectory)
                {
                    // Subdirectories are considered only when OverwriteExisting is true. A
                    // matching directory is added without recursion, because this method descends
                    // by itself with the prefix extended by the name and '/'.
                    if (OverwriteExisting)
                    {
                        if (MatchesPattern(names[i], pattern))
                        {
                            this.AddDirectory(fullPath, SystemHelpers.ConcatValues<object, object, object>(prefix, names[i], '/', 675, 708), existing, info, isDirectory, false);
                        }
                        this.ScanDirectory(pattern, fullPath, SystemHelpers.ConcatValues<object, object, object>(prefix, names[i], '/', 782, 873), existing);
                    }
                }
                else if (MatchesPattern(names[i], pattern))
                {
                    // A matching file's entry name is the accumulated prefix plus its own name, so
                    // "sub/" and "a.txt" give "sub/a.txt".
                    this.AddDirectory(fullPath, EventDispatcher.JoinPair<string, string>(prefix, names[i], 120, 60), existing, info, isDirectory, false);
                }
            }
        }

        /// <summary>
        /// Adds a file, or the files matching a wildcard path, to be archived.
        /// </summary>
        protected internal void AddPath(string path, ObjectList existing)
        {
            // A path without '?', '*' or '<' is added as a single file or directory tree under its
            // file name. A path with one of them is split, so that its file-name part is matched
            // against the files of its directory part.
            if (!this.IsValidName(path))
            {
                this.AddDirectory(path, this.GetFileNameOnly(path), existing, null, false, OverwriteExisting);
            }
            else
            {
                this.ScanDirectory(this.GetFileNameOnly(path), GetDirectory(path), "", existing);
            }
        }

        /// <summary>
        /// Collects the canonical path of every current entry, the list AddDirectory checks to
        /// avoid duplicates.
        /// </summary>
        private ObjectList CollectCanonicalPaths()
        {
            ObjectList paths = new ObjectList();
            for (int i = 0; i < Entries.Size(); i++)
            {
                ArchiveStreamService.StorageUri.AddEntry<System.Collections.ArrayList, object>(paths, new EntryInfo(((TarEntry)Entries.Get(i)).GetEntryPath()).GetCanonicalPath(), 381, 379);
            }
            return paths;
        }

        /// <summary>
        /// Adds the specified file(s), separated by '|'.
        /// </summary>
        public void AddPaths(string paths)
        {
            if (base.PopMasterThread())
            {
                ThrowError(125, "Component is busy.");
            }
            try
            {
                base.UpdateElapsed();
                ObjectList existing = CollectCanonicalPaths();
                // A value such as "a.txt | docs\*.md" gives two trimmed paths.
                StringTokenizer tokenizer = new StringTokenizer(paths, "|");
                while (tokenizer.HasMoreTokens() && !base.Done)
                {
                    AddPath(AssemblyNames.TrimValue<string>(tokenizer.NextToken(), 70, 61), existing);
                }
                // If Done is set during adding, the whole component is reset, which discards the
                // entries added so far.
                if (base.Done)
                {
                    ResetState();
                }
            }
            catch (System.IO.IOException ex)
            {
                ThrowWrapped(ex);
            }
        }

        /// <summary>
        /// Reinitialize component settings.
        /// </summary>
        public virtual void ResetState()
        {
            // Each setter called here performs its own busy check, so ResetState raises error 125
            // while base.PopMasterThread() reports busy.
            this.SetArchivePath("");
            PropertyBag.ClearItems<System.Collections.ArrayList>(Entries, 156, 191);
            SetOptionFlags(0);
            base.SetQuiet(false);
            this.SetStreaming(false);
            SetBaseFolder("");
            SetOutputPath("");
            this.SetEnabled(true);
            // Restores OverwriteExisting and ShowProgress to the constructor's values; Done is
            // cleared last.
            this.SetQuiet(true);
            this.AsString("");
            base.Done = false;
        }

        public override void Release(bool disposing)
        {
            // The settings and entry list are reset before the base class releases its own state.
            ResetState();
            base.Release(disposing);
        }

        /// <summary>
        /// Checks to see if a given file matches an entry in a '|'-separated list of files.
        /// </summary>
        protected internal bool IsOutdated(string name, string patterns, bool resolvePaths)
        {
            StringTokenizer tokenizer = new StringTokenizer(patterns, "|");
            while (tokenizer.HasMoreTokens())
            {
                string pattern = AssemblyNames.TrimValue<string>(tokenizer.NextToken(), 362, 273);
                if (ConnectionBase.MeasureLength<string>(pattern, 545, 'ȵ') == 0)
                {
                    continue;
                }
                // When resolvePaths is set, the directory parts of the pattern and of the name are
                // replaced by canonical paths. A pattern whose directory cannot be resolved, or a
                // name that cannot be resolved for it, moves on to the next pattern.
                if (resolvePaths)
                {
                    if (!S3FileService.S3Location.StringEquals<string, string>(GetDirectory(pattern), "", 913, 1003))
                    {
                        try
                        {
                            string directory = new EntryInfo(GetDirectory(pattern)).GetCanonicalPath();
                            if (!EndsWithSeparator(directory))
                            {
                                directory = RandomAccessFile.ConcatStrings<object, object>(directory, ArchiveOperation.DirectorySeparator, '_', 113);
                            }
                            pattern = EventDispatcher.JoinPair<string, string>(directory, this.GetFileNameOnly(pattern), 1020, 952);
                        }
                        catch (System.IO.IOException)
                        {
                            continue;
                        }
                    }
                    if (!S3FileService.S3Location.StringEquals<string, string>(GetDirectory(name), "", 414, 484))
                    {
                        try
                        {
                            string directory = new EntryInfo(GetDirectory(name)).GetCanonicalPath();
                            if (!EndsWithSeparator(directory))
                            {
                                directory = RandomAccessFile.ConcatStrings<object, object>(directory, ArchiveOperation.DirectorySeparator, 'ā', 303);
                            }
                            name = EventDispatcher.JoinPair<string, string>(directory, this.GetFileNameOnly(name), 178, 246);
                        }
                        catch (System.IO.IOException)
                        {
                            continue;
                        }
                    }
                }
                if (EqualsPath(name, pattern))
                {
                    return true;
                }
                // A pattern ending in a separator matches everything beneath it. Pattern "logs/"
                // (5 characters) matches "logs/a.txt" because its first 5 characters equal the
                // pattern, and the shorter "logs" matches once "/" is appended.
                if (EndsWithSeparator(pattern))
                {
                    if (ConnectionBase.MeasureLength<string>(pattern, 580, 'ɐ') <= ConnectionBase.MeasureLength<string>(name, 61, ')'))
                    {
                        if (EqualsPath(ByteConverter.SubstringRange(name, 0, ConnectionBase.MeasureLength<string>(pattern, 815, '̻')), pattern))
                        {
                            return true;
                        }
                    }
                    else if (!EndsWithSeparator(name))
                    {
                        if (EqualsPath(EventDispatcher.JoinPair<string, string>(name, "\\", 865, 805), pattern) || EqualsPath(EventDispatcher.JoinPair<string, string>(name, "/", 450, 390), pattern))
                        {
                            return true;
                        }
                    }
                }
                string patternName = this.GetFileNameOnly(pattern);
                // A pattern with a directory part matches wildcard names in that same directory,
                // or in its subdirectories when OverwriteExisting is set and the pattern holds a
                // wildcard.
                if (!S3FileService.S3Location.StringEquals<string, string>(patternName, pattern, 973, 951))
                {
                    if (EqualsPath(GetDirectory(pattern), GetDirectory(name)) || (OverwriteExisting && this.StartsWithPath(GetDirectory(name), GetDirectory(pattern)) && this.IsValidName(pattern)))
                    {
                        string fileName = this.GetFileNameOnly(name);
                        if (ConnectionBase.MeasureLength<string>(fileName, 95, 'K') > 0 && MatchesPattern(fileName, patternName))
                        {
                            return true;
                        }
                    }
                }
                else if (this.IsValidName(pattern) && MatchesPattern(this.GetFileNameOnly(name), pattern))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Compares two paths to see if they are equal.
        /// </summary>
        protected internal bool EqualsPath(string first, string second)
        {
            // When UsesSlash is false, both sides pass through NormalizeAlgorithm before the exact
            // comparison.
            if (!ArchiveOperation.UsesSlash)
            {
                first = LockHolder.NormalizeAlgorithm<string>(first, 820, 'ͬ');
                second = LockHolder.NormalizeAlgorithm<string>(second, 853, '̍');
            }
            return first.Equals(second);
        }

        protected internal bool StartsWithPath(string path, string prefix)
        {
            // The same normalization is applied as in EqualsPath before the prefix test.
            if (!ArchiveOperation.UsesSlash)
            {
                path = LockHolder.NormalizeAlgorithm<string>(path, 677, '˽');
                prefix = LockHolder.NormalizeAlgorithm<string>(prefix, 649, 'ˑ');
            }
            return path.StartsWith(prefix);
        }

        /// <summary>
        /// Matches a name against a wildcard pattern.
        /// </summary>
        protected internal bool MatchesPattern(string name, string pattern)
        {
            if (!ArchiveOperation.UsesSlash)
            {
                name = LockHolder.NormalizeAlgorithm<string>(name, 51, 'k');
                pattern = LockHolder.NormalizeAlgorithm<string>(pattern, 126, '&');
            }
            return WildcardMatcher2.MatchCore(name, pattern);
        }

        /// <summary>
        /// Checks to see if a path contains a wildcard character.
        /// </summary>
        protected internal bool IsValidName(string path)
        {
            for (int i = 0; i < ConnectionBase.MeasureLength<string>(path, 777, '̝'); i++)
            {
                char c = CharAccessor.CharAt<string>(path, i, '\u0379', 818);
                if (c == '?' || c == '*' || c == '<')
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks whether the path is an existing directory.
        /// </summary>
        protected internal bool IsDirectory(string path)
        {
            return new EntryInfo(path).IsDirectory();
        }

        /// <summary>
        /// Checks whether the path ends with a directory separator.
        /// </summary>
        protected internal bool EndsWithSeparator(string path)
        {
            // Both '/' and '\\' count as separators whatever the platform; an empty path gives
            // false.
            if (ConnectionBase.MeasureLength<string>(path, 385, 'ƕ') == 0)
            {
                return false;
            }
            char last = CharAccessor.CharAt<string>(path, ConnectionBase.MeasureLength<string>(path, 567, 'ȣ') - 1, '˼', 695);
            return last == '/' || last == '\\';
        }

        /// <summary>
        /// Checks whether the path ends with a separator followed by '*'.
        /// </summary>
        protected internal bool IsWildcardDirectory(string path)
        {
            if (ConnectionBase.MeasureLength<string>(path, 908, 'Θ') < 2)
            {
                return false;
            }
            char last = CharAccessor.CharAt<string>(path, ConnectionBase.MeasureLength<string>(path, 478, 'Ǌ') - 1, 'ϟ', 916);
            char previous = CharAccessor.CharAt<string>(path, ConnectionBase.MeasureLength<string>(path, 274, 'Ć') - 2, 'ͥ', 814);
            return last == '*' && (previous == '/' || previous == '\\');
        }

        protected internal static int DefaultBufferSize = 256;
    }
}
