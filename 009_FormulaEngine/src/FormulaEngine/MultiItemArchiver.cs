/*
 * Runs an operation over a list of TarHeader items. GetArchivePath() processes every item and
 * ToArchiveSeparators(filter) processes a filtered subset; both call RunOperation. RunOperation
 * scans the items unless the previous run left state 1, calls BeginOperation, totals sizes, has
 * ProcessItems call ProcessItem for each item with Handler hooks before and after, then calls
 * EndOperation; a failure clears the items and rethrows. ItemSkipped is shared state where true
 * marks an item as selected. Filters are '|'-separated wildcard patterns. ExtractEntry keeps
 * output inside BaseDirectory.
 */
using System;
using System.IO;

namespace FormulaEngine
{
    internal abstract class MultiItemArchiver : ArchiveBase
    {
        /// <summary>
        /// When set, a pattern with a directory and a wildcard also matches files in subdirectories
        /// of that directory in MatchesFilter.
        /// </summary>
        protected internal bool ExpandDirectories;

        protected internal abstract void ProcessItem(int index);

        public abstract void PrepareItems();

        public abstract void ScanItems();

        protected internal abstract void BeginOperation();

        protected internal abstract void EndOperation();

        protected internal string BaseDirectory = "";
        /// <summary>
        /// Every element is treated as a TarHeader; AddItem appends blank ones.
        /// </summary>
        protected internal ObjectList2 Items = new ObjectList2();
        /// <summary>
        /// Grown when shorter than Items but never shrunk. True means the item is selected for
        /// processing.
        /// </summary>
        protected internal bool[] ItemSkipped = new bool[0];
        protected internal string TargetPath = "";
        /// <summary>
        /// Uses the same bits as ComputeFileFlags; an item whose GetUserId shares any bit with this
        /// is left out.
        /// </summary>
        protected internal int AttributeFilter = 0;
        /// <summary>
        /// When true, ProcessItems replaces each item's link name with its file-name part before
        /// processing it.
        /// </summary>
        private bool extractFilesOnly = false;

        public MultiItemArchiver(object owner) : base(owner)
        {
            PromptOnOverwrite = true;
            ExpandDirectories = true;
        }

        /// <summary>
        /// Checks busy first. Then it resets every item's cached time values through IsBusy(),
        /// completes any pending operation, and stores the path; an IOException is rethrown as a
        /// ProcessingException.
        /// </summary>
        public override void SetArchivePath(string path)
        {
            if (base.IsBusy())
            {
                this.ThrowError(125, "Component is busy.");
            }
            try
            {
                this.IsBusy();
                base.GetGuiAvailable();
                base.SetArchivePath(path);
            }
            catch (IOException error)
            {
                this.HandleError(error);
            }
        }

        /// <summary>
        /// Sets both cached time values of every item to -1.
        /// </summary>
        protected internal void IsBusy()
        {
            for (int i = 0; i < Items.ItemCount(); i++)
            {
                ((TarHeader)Items.GetAt(i)).SetModifiedTicks(-1L);
                ((TarHeader)Items.GetAt(i)).SetModifiedCache(-1L);
            }
        }

        public void SetTargetPath(string path)
        {
            if (base.IsBusy())
            {
                this.ThrowError(125, "Component is busy.");
            }
            this.TargetPath = path;
        }

        private void SetAttributeFilter(int filter)
        {
            if (base.IsBusy())
            {
                this.ThrowError(125, "Component is busy.");
            }
            AttributeFilter = filter;
        }

        /// <summary>
        /// First tries a numeric form through AttributeParser. If that fails, the letters H, S, A
        /// and R are looked for in any case, and other characters are ignored: "rh" gives 1 | 2 =
        /// 3.
        /// </summary>
        private void ParseAttributeFilter(string value)
        {
            try
            {
                int parsed = AttributeParser.Parse(value);
                this.SetAttributeFilter(parsed);
                return;
            }
            catch (Exception)
            {
            }
            int flags = 0;
            value = value.ToUpper();
            if (value.IndexOf('H') != -1)
            {
                flags |= 2;
            }
            if (value.IndexOf('S') != -1)
            {
                flags |= 4;
            }
            if (value.IndexOf('A') != -1)
            {
                flags |= 32;
            }
            if (value.IndexOf('R') != -1)
            {
                flags |= 1;
            }
            this.SetAttributeFilter(flags);
        }

        /// <summary>
        /// Inverse of the letter form, always in the order H, S, A, R, so 3 gives "HR".
        /// </summary>
        public string GetAttributeFilterString()
        {
            string result = "";
            if ((AttributeFilter & 2) == 2)
            {
                result += "H";
            }
            if ((AttributeFilter & 4) == 4)
            {
                result += "S";
            }
            if ((AttributeFilter & 32) == 32)
            {
                result += "A";
            }
            if ((AttributeFilter & 1) == 1)
            {
                result += "R";
            }
            return result;
        }

        public bool GetGuiAvailable()
        {
            return extractFilesOnly;
        }

        public void SetStreaming(bool value)
        {
            extractFilesOnly = value;
        }

        public void SetPromptOnOverwrite(bool value)
        {
            PromptOnOverwrite = value;
        }

        public void SetExpandDirectories(bool value)
        {
            if (base.IsBusy())
            {
                this.ThrowError(125, "Component is busy.");
            }
            ExpandDirectories = value;
        }

        public bool IsStreaming()
        {
            return ExpandDirectories;
        }

        /// <summary>
        /// Converts to native separators and adds a trailing one for a non-empty value; on Windows,
        /// "out" becomes "out\". The trailing check looks at the unconverted argument.
        /// </summary>
        public virtual void SetBaseDirectory(string directory)
        {
            this.BaseDirectory = this.ToNativeSeparators(directory);
            if (!directory.Equals("") && !this.GetLastSeparatorIndex(directory))
            {
                this.BaseDirectory = this.BaseDirectory + DirectorySeparator;
            }
        }

        protected internal override string ProcessOption(KeyValueSetting setting)
        {
            if (setting.MatchesName("excludedattributes"))
            {
                if (setting.IsFlag())
                {
                    return this.GetAttributeFilterString() ?? "";
                }
                this.ParseAttributeFilter(setting.GetRawValue());
                return "";
            }
            // This option reads the getter inherited from TimedRunner, not this class's
            // GetGuiAvailable, which returns extractFilesOnly.
            if (setting.MatchesName("GuiAvailable"))
            {
                if (setting.IsFlag())
                {
                    return "" + ((TimedRunner)this).GetGuiAvailable();
                }
                this.SetGuiAvailable(setting.AsBool());
                return "";
            }
            if (setting.MatchesName("ExtractFilesOnly"))
            {
                if (setting.IsFlag())
                {
                    return "" + this.GetGuiAvailable();
                }
                this.SetStreaming(setting.AsBool());
                return "";
            }
            return base.ProcessOption(setting);
        }

        /// <summary>
        /// Prefixes BaseDirectory, refuses targets outside it with code 112, and creates the
        /// missing directories. When the target already exists as a directory, the entry must be a
        /// directory entry (a name ending in "/"); it then only gets its modified time and the
        /// stream is never read.
        /// </summary>
        protected internal bool ExtractEntry(string path, string name, StreamWrapper2 stream, long modified, int index)
        {
            if (!path.Equals("") && this.WriteToFile)
            {
                path = this.BaseDirectory + path;
                if (!this.IsWithinBaseDirectory(path))
                {
                    throw new ProcessingException(112, "Can't write file " + path + ": the path lies outside the base directory.");
                }
                this.CreateOutputDirectory(path);
                if (this.GetFileNamePart(path))
                {
                    if (!name.EndsWith("/"))
                    {
                        throw new ProcessingException(112, "Can't write file " + path + ": a directory of that name already exists.");
                    }
                    if (PreserveModifiedTime)
                    {
                        new FileHandle(path).SetLastModifiedMillis(modified);
                    }
                    return true;
                }
            }
            try
            {
                return base.ExtractEntry(path, name, stream, modified, index);
            }
            catch (IOException error)
            {
                this.HandleError(error);
                return false;
            }
        }

        /// <summary>
        /// An empty base means the current directory. A trailing separator is added, so a base of
        /// "out" does not accept "out2\f". Any exception while resolving counts as outside.
        /// </summary>
        private bool IsWithinBaseDirectory(string path)
        {
            try
            {
                string root = Path.GetFullPath(this.BaseDirectory.Length == 0 ? "." : this.BaseDirectory);
                if (!this.GetLastSeparatorIndex(root))
                {
                    root = root + DirectorySeparator;
                }
                string full = Path.GetFullPath(path);
                return this.PathStartsWith(full, root);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true when the item must be excluded: its attribute bits hit AttributeFilter, it
        /// is the archive file itself, or its link name matches TargetPath with full-path
        /// resolution. An item with an empty link name is never excluded here.
        /// </summary>
        protected internal bool ForwardCompressionLevel(int index)
        {
            TarHeader item = (TarHeader)Items.GetAt(index);
            if (item.GetLinkName().Equals(""))
            {
                return false;
            }
            if ((AttributeFilter & item.GetUserId()) != 0)
            {
                return true;
            }
            if (!ArchivePath.Equals(""))
            {
                string itemPath = new FileHandle(item.GetLinkName()).FullName();
                string archivePath = new FileHandle(ArchivePath).FullName();
                if (itemPath.Equals(archivePath))
                {
                    return true;
                }
            }
            return this.MatchesFilter(item.GetLinkName(), this.TargetPath, true);
        }

        /// <summary>
        /// Returns false for items that supply their own stream (these must have a compressed name,
        /// otherwise code 124), for directories, and for files that open for reading. It returns
        /// true for an empty path, or after the Handler confirms an unreadable file; without that
        /// confirmation, code 111 is thrown.
        /// </summary>
        protected internal bool CheckInputFile(string path, int index)
        {
            TarHeader item = (TarHeader)Items.GetAt(index);
            if (item.ResolveSource() != null)
            {
                if (item.GetFileName().Length == 0)
                {
                    throw new ProcessingException(124, "Must specify a compressed name when using the InputStream functionality.");
                }
                return false;
            }
            if (path.Equals(""))
            {
                return true;
            }
            if (new FileHandle(path).IsDirectory())
            {
                return false;
            }
            try
            {
                FileReadStream input = new FileReadStream(path);
                input.CloseStream();
            }
            catch (IOException)
            {
                this.ConfirmOverwrite("Could not open file for read.", 111, index, path);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Completes pending work, resets the total, grows ItemSkipped and lets the base prepare
        /// the archive file. Each item then gets a default name from its link name, and its
        /// selection is stored as the inverse of the exclusion test. Selected items add their
        /// source stream's remaining length, or the value of GetModifiedTime() for file-based
        /// items, to TotalSize.
        /// </summary>
        protected internal override bool ExtractArchive()
        {
            if (base.IsBusy())
            {
                this.ThrowError(125, "Component is busy.");
            }
            base.GetGuiAvailable();
            TotalSize = 0L;
            if (ItemSkipped.Length < Items.ItemCount())
            {
                ItemSkipped = new bool[Items.ItemCount()];
            }
            if (!base.ExtractArchive())
            {
                return false;
            }
            for (int i = 0; i < Items.ItemCount(); i++)
            {
                TarHeader item = (TarHeader)Items.GetAt(i);
                if (item.GetFileName().Equals(""))
                {
                    item.SetFileName(base.GetFileNamePart(item.GetLinkName()));
                }
                bool skip = this.ForwardCompressionLevel(i);
                ItemSkipped[i] = !skip;
                if (!skip)
                {
                    if (item.ResolveSource() != null)
                    {
                        TotalSize += item.ResolveSource().GetRemainingLength();
                    }
                    else
                    {
                        TotalSize += item.GetModifiedTime();
                    }
                }
            }
            return true;
        }

        private void ProcessItems(bool selective)
        {
            // State 3 makes the busy checks refuse changes while the loop runs.
            OperationState = 3;
            for (int i = 0; i < Items.ItemCount(); i++)
            {
                if (AbortRequested)
                {
                    break;
                }
                // In selective mode, items not selected start out as skipped. The Handler's
                // OnFileFlags may flip the flag either way.
                bool[] skip = new bool[] { selective && !ItemSkipped[i] };
                this.ForwardFileFlags(i, skip);
                if (skip[0])
                {
                    continue;
                }
                TarHeader item = (TarHeader)Items.GetAt(i);
                if ((item.GetUserId() & AttributeFilter) != 0)
                {
                    continue;
                }
                // Hook for subclasses, called only for items that pass both skip checks.
                this.BeforeItem(i);
                try
                {
                    if (this.GetGuiAvailable())
                    {
                        item.SetLinkName(base.GetFileNamePart(item.GetLinkName()));
                    }
                    this.ProcessItem(i);
                }
                catch (ProcessingException error)
                {
                    // State 1 while the Handler is asked, so it sees a component that is not busy.
                    // Confirming moves on to the next item; otherwise the exception ends the loop
                    // and reaches RunOperation.
                    OperationState = 1;
                    this.ConfirmOverwrite(error.GetMessage(), error.GetErrorCode(), i, item.GetLinkName());
                    OperationState = 3;
                }
                // Called for every item that reached BeforeItem, including ones whose error was
                // confirmed.
                base.ForwardCompressionLevel(i);
            }
            // State 1 also records that the items are already scanned, so the next RunOperation
            // skips ScanItems.
            OperationState = 1;
        }

        protected internal virtual void BeforeItem(int index)
        {
        }

        /// <summary>
        /// selective chooses between the filtered subset and every item; filter is ignored when
        /// selective is false.
        /// </summary>
        private void RunOperation(bool selective, string filter)
        {
            if (base.IsBusy())
            {
                this.ThrowError(125, "Component is busy.");
            }
            try
            {
                AbortRequested = false;
                if (OperationState != 1)
                {
                    this.ScanItems();
                }
                this.BeginOperation();
                ProcessedBytes = 0L;
                TotalSize = 0L;
                if (selective)
                {
                    if (ItemSkipped.Length < Items.ItemCount())
                    {
                        ItemSkipped = new bool[Items.ItemCount()];
                    }
                    for (int i = 0; i < Items.ItemCount(); i++)
                    {
                        TarHeader item = (TarHeader)Items.GetAt(i);
                        // Selected when the name matches filter but not TargetPath. For example,
                        // filter "*.txt" and TargetPath "tmp*" select "a.txt" but not "tmp1.txt".
                        ItemSkipped[i] = this.MatchesFilter(item.GetFileName(), filter, false)
                            && !this.MatchesFilter(item.GetFileName(), this.TargetPath, false);
                        if (ItemSkipped[i])
                        {
                            TotalSize = TotalSize + item.GetModifiedTime();
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < Items.ItemCount(); i++)
                    {
                        TotalSize = TotalSize + ((TarHeader)Items.GetAt(i)).GetModifiedTime();
                    }
                }
                this.ProcessItems(selective);
                this.EndOperation();
            }
            catch (Exception error)
            {
                // After any failure the item list is dropped and the state returns to idle, so the
                // next run scans again.
                Items.Clear();
                base.GetGuiAvailable();
                this.HandleError(error);
            }
        }

        public virtual void GetArchivePath()
        {
            this.RunOperation(false, "");
        }

        public virtual void ToArchiveSeparators(string filter)
        {
            this.RunOperation(true, filter);
        }

        protected internal virtual void AddItem()
        {
            Items.Add(new TarHeader());
        }

        /// <summary>
        /// SetArchivePath("") runs first and, like the other setters, throws code 125 while busy,
        /// so Reset cannot run during an operation. base.SetStreaming clears StreamMode, not
        /// extractFilesOnly.
        /// </summary>
        public virtual void Reset()
        {
            this.SetArchivePath("");
            Items.Clear();
            this.SetAttributeFilter(0);
            this.SetAutoConfirm(false);
            base.SetStreaming(false);
            this.SetTargetPath("");
            this.SetBaseDirectory("");
            this.SetPromptOnOverwrite(true);
            this.SetExpandDirectories(true);
            this.SetEncodingName("");
            AbortRequested = false;
        }

        public override void HandleCancellation(bool cancel)
        {
            // Resets before the base cancellation, so the settings return to their defaults first.
            this.Reset();
            base.HandleCancellation(cancel);
        }

        /// <summary>
        /// Tries each trimmed, non-empty '|'-separated pattern in turn and returns true on the
        /// first hit. With resolveFullPaths, the directory parts of pattern and path are made
        /// absolute, and an IOException skips that pattern. Plain "a.txt" matches only by equality,
        /// so it does not match "sub/a.txt", while "*.txt" does.
        /// </summary>
        protected internal bool MatchesFilter(string path, string filter, bool resolveFullPaths)
        {
            Tokenizer tokens = new Tokenizer(filter, "|");
            while (tokens.HasMoreTokens())
            {
                string pattern = tokens.NextToken().Trim();
                if (pattern.Length == 0)
                {
                    continue;
                }
                if (resolveFullPaths)
                {
                    if (!base.GetDirectoryPart(pattern).Equals(""))
                    {
                        try
                        {
                            string directory = new FileHandle(base.GetDirectoryPart(pattern)).FullName();
                            if (!this.GetLastSeparatorIndex(directory))
                            {
                                directory = directory + DirectorySeparator;
                            }
                            pattern = directory + base.GetFileNamePart(pattern);
                        }
                        catch (IOException)
                        {
                            continue;
                        }
                    }
                    if (!base.GetDirectoryPart(path).Equals(""))
                    {
                        try
                        {
                            string directory = new FileHandle(base.GetDirectoryPart(path)).FullName();
                            if (!this.GetLastSeparatorIndex(directory))
                            {
                                directory = directory + DirectorySeparator;
                            }
                            path = directory + base.GetFileNamePart(path);
                        }
                        catch (IOException)
                        {
                            continue;
                        }
                    }
                }
                if (this.PathsEqual(path, pattern))
                {
                    return true;
                }
                // A pattern ending in a separator names a directory and matches everything below
                // it: "docs/" matches "docs/a.txt".
                if (this.GetLastSeparatorIndex(pattern))
                {
                    if (pattern.Length <= path.Length)
                    {
                        if (this.PathsEqual(EncodingHelpers.SubstringRange(path, 0, pattern.Length), pattern))
                        {
                            return true;
                        }
                    }
                    else if (!this.GetLastSeparatorIndex(path))
                    {
                        if (this.PathsEqual(path + "\\", pattern) || this.PathsEqual(path + "/", pattern))
                        {
                            return true;
                        }
                    }
                }
                string patternName = base.GetFileNamePart(pattern);
                if (!patternName.Equals(pattern))
                {
                    if (this.PathsEqual(base.GetDirectoryPart(pattern), base.GetDirectoryPart(path))
                        || (ExpandDirectories
                            && this.PathStartsWith(base.GetDirectoryPart(path), base.GetDirectoryPart(pattern))
                            && this.GetDirectoryPart(pattern)))
                    {
                        string pathName = base.GetFileNamePart(path);
                        if (pathName.Length > 0 && this.PathMatchesWildcard(pathName, patternName))
                        {
                            return true;
                        }
                    }
                }
                else if (this.GetDirectoryPart(pattern) && this.PathMatchesWildcard(base.GetFileNamePart(path), pattern))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps the native separator to '/' before comparing, and compares case-insensitively
        /// unless the native separator is '/'.
        /// </summary>
        protected internal bool PathsEqual(string first, string second)
        {
            first = first.Replace(DirectorySeparator, '/');
            second = second.Replace(DirectorySeparator, '/');
            if (!UsesForwardSlash)
            {
                first = first.ToUpper();
                second = second.ToUpper();
            }
            return first.Equals(second);
        }

        /// <summary>
        /// Folds case like PathsEqual but does not convert separators.
        /// </summary>
        protected internal bool PathStartsWith(string path, string prefix)
        {
            if (!UsesForwardSlash)
            {
                path = path.ToUpper();
                prefix = prefix.ToUpper();
            }
            return path.StartsWith(prefix);
        }

        protected internal bool PathMatchesWildcard(string path, string pattern)
        {
            if (!UsesForwardSlash)
            {
                path = path.ToUpper();
                pattern = pattern.ToUpper();
            }
            return WildcardMatcher.IsMatch(path, pattern);
        }

        /// <summary>
        /// True when the text contains '?', '*' or '&lt;'.
        /// </summary>
        protected internal bool GetDirectoryPart(string pattern)
        {
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                if (c == '?' || c == '*' || c == '<')
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only for a path that exists as a directory.
        /// </summary>
        protected internal bool GetFileNamePart(string path)
        {
            return new FileHandle(path).IsDirectory();
        }

        /// <summary>
        /// True when the last character is '/' or '\'; an empty string gives false.
        /// </summary>
        protected internal bool GetLastSeparatorIndex(string path)
        {
            if (path.Length == 0)
            {
                return false;
            }
            char last = path[path.Length - 1];
            return last == '/' || last == '\\';
        }

        protected internal override bool UsesFileSystem()
        {
            // True, so ExtractEntry counts progress by adding up the bytes of each block.
            return true;
        }

        protected internal static int ItemBufferSize = 256;
    }
}
