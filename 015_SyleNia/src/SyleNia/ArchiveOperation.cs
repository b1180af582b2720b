/*
 * Builds and runs an archive job over a list of TarEntry items. AddFromList, AddPath, AddDirectory
 * and AddEntryTree walk the file system to fill Entries. ResetState and Run then decide for each
 * entry whether it takes part and add the sizes into pc, and ProcessEntries hands each chosen
 * entry to the abstract ProcessEntry. Entries are left out by two filters: the Attributes bit
 * mask, compared with each entry's flags, and "|"-separated path patterns in BaseFolder and in the
 * ExtractTo filter, matched by IsExcluded. SkipFlags carries each entry's choice from Run or
 * ResetState into ProcessEntries. Several setters and entry points first test base.N() and call Q
 * with code 125 and the busy message.
 */
namespace SyleNia {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Holds the entry list and filter state shared by concrete operations. Run calls
    /// PrepareEntries (only when o is not 1), then OnStart, then ProcessEntry for each entry, then
    /// OnComplete.
    /// </summary>
    internal abstract class ArchiveOperation : ArchiveBase {
        /// <summary>
        /// Folder prefix joined in front of output names in TryWriteFile. SetCurrentFolder adds ox
        /// when it is given a non-empty folder without a trailing separator.
        /// </summary>
        protected internal string CurrentFolder;
        /// <summary>
        /// List of TarEntry items, read back by casting each item. Index order is the order in
        /// which ProcessEntries handles them.
        /// </summary>
        protected internal ObjectList Entries;
        /// <summary>
        /// One slot per entry, indexed like Entries; true means the entry is processed in a
        /// selected run. The array only grows, so it may be longer than Entries, and the extra
        /// slots are never read.
        /// </summary>
        protected internal bool[] SkipFlags;
        /// <summary>
        /// "|"-separated patterns of paths to leave out. NeedsExtract tests probe paths against it
        /// with full resolution, and Run drops filter matches that also match it.
        /// </summary>
        protected internal string BaseFolder;
        /// <summary>
        /// Bit mask compared with each entry's flags; an entry sharing any bit is left out.
        /// ParseAttributes and BuildAttributeString map H, S, A and R to the bits 2, 4, 32 and 1.
        /// </summary>
        protected internal int Attributes;
        /// <summary>
        /// When true, AddDirectory descends into subfolders, AddPath recurses into a named folder,
        /// and IsExcluded lets wildcard patterns match inside subfolders of the pattern's folder.
        /// </summary>
        protected internal bool Recursive;
        protected internal static int BufferSize;

        /// <summary>
        /// Backing flag for IsIdle and SetBusy. When it is set, ProcessEntries rewrites each
        /// entry's probe path with KS before handing it to ProcessEntry.
        /// </summary>
        private FirewallSettings.AuthFlag busyState = new FirewallSettings.AuthFlag();
        internal bool Cancelled;
        internal string ArchiveComment;

        /// <summary>
        /// Handles one entry. ProcessEntries calls it for each entry that passes the skip and
        /// attribute tests; an SslChainException thrown here is reported through K, and the loop
        /// moves on.
        /// </summary>
        protected internal abstract void ProcessEntry(int index);
        public abstract void Begin();
        /// <summary>
        /// Called by Run before any sizes are totaled, but only when o is not 1.
        /// </summary>
        public abstract void PrepareEntries();
        /// <summary>
        /// Called by Run after PrepareEntries and before the size totals and the entry loop.
        /// </summary>
        protected internal abstract void OnStart();
        /// <summary>
        /// Called by Run only after ProcessEntries returns normally; an exception skips it and goes
        /// to the cleanup in Run's catch.
        /// </summary>
        protected internal abstract void OnComplete();

        /// <summary>
        /// Starts with an empty entry list and no filters. w is set to true, so GetFollowLinks
        /// reports true, and Recursive starts true; Reset restores both of these values.
        /// </summary>
        public ArchiveOperation(object owner) : base(owner) {
            CurrentFolder = "";
            Entries = new ObjectList();
            SkipFlags = new bool[0];
            BaseFolder = "";
            Attributes = 0;
            busyState.isSet = false;
            w = true;
            Recursive = true;
            return;
        }

        /// <summary>
        /// Clears sizes and offsets of all entries before base.OpenArchive runs, so values probed
        /// earlier are not reused. An IOException from any of these steps goes to D instead of
        /// propagating.
        /// </summary>
        public override void OpenArchive(string path) {
            SystemException error;

            if (base.N()) {
                Q(125, "Component is busy.");
            }
            try {
                RefreshEntries();
                P();
                base.OpenArchive(path);
            }
            catch (IOException ex) {
                error = ex;
                D(error as IOException);
            }
            return;
        }

        /// <summary>
        /// Reset the state of all archive data.
        /// </summary>
        protected internal void RefreshEntries() {
            // Marks each entry's offset and known size as -1; with an empty list nothing changes.
            int index = 0;
            while (index < Entries.GetCount()) {
                ((TarEntry)Entries.GetItem(index)).SetOffset(-1);
                ((TarEntry)Entries.GetItem(index)).SetKnownSize(-1);
                index++;
            }
            return;
        }

        /// <summary>
        /// Set the value of the archive entry.
        /// </summary>
        public void SetEntryPath(int index, string path) {
            object error;
            // o is 3 only while ProcessEntries is looping, so renaming an entry during a run takes
            // the busy path through Q.
            if (!(base.o == 3)) {
            } else {
                Q(125, "Component is busy.");
            }
            try {
                // Unless o is 2, P runs and entry sizes and offsets are cleared first, as in
                // OpenArchive.
                if (base.o != 2) {
                    P();
                    RefreshEntries();
                }
                // Valid indexes run from 0 to count minus 1. With 3 entries, index 3 or -1 goes to
                // Q with code 117.
                if (index < 0 || index >= Entries.GetCount()) {
                    Q(117, "Index out of range.");
                }
                ((TarEntry)Entries.GetItem(index)).SetFullPath(KT(path));
            }
            catch (IOException ex) {
                error = ex;
                D(error as IOException);
            }
            return;
        }

        /// <summary>
        /// Sets the path to exclude.
        /// </summary>
        public void SetBaseFolder(string path) {
            if (base.N()) {
                Q(125, "Component is busy.");
            }
            // May hold several patterns joined by "|", since IsExcluded splits on that character.
            BaseFolder = path;
            return;
        }

        /// <summary>
        /// Gets the path to exclude.
        /// </summary>
        public string GetBaseFolder() {
            string path = BaseFolder;
            return path;
        }

        /// <summary>
        /// Private setter used by ParseAttributes and Reset; like the public setters, it first
        /// consults base.N().
        /// </summary>
        private void SetAttributes(int value) {
            if (base.N()) {
                Q(125, "Component is busy.");
            }
            Attributes = value;
            return;
        }

        /// <summary>
        /// Sets the individual file and folder attributes to the values that you want compressed with each file and folder. 
        /// </summary>
        private void ParseAttributes(string value) {
            int parsed;

            // A value that AgmTable.P parses is used whole as the mask; any exception from it
            // falls through to the letter parsing below.
            try {
                parsed = AgmTable.P(value);
                SetAttributes(parsed);
                return;
            }
            catch (System.Exception) {
            }
            // In letter form, value passes through EntryNameHelper.x and is searched with
            // SerializerList.FindIndex for H, S, A and R in any order. A value holding only H and
            // R gives 2 | 1 = 3; one with none of them gives 0.
            int flags = 0;
            string upper = EntryNameHelper.x<string>(value, 244, 203);
            if (SerializerList.FindIndex<string>(upper, 'H', 874, 865) != -1) {
                flags |= 2;
            }
            if (SerializerList.FindIndex<string>(upper, 'S', 141, 134) != -1) {
                flags |= 4;
            }
            if (SerializerList.FindIndex<string>(upper, 'A', 276, 287) != -1) {
                flags |= 32;
            }
            if (SerializerList.FindIndex<string>(upper, 'R', 287, 276) != -1) {
                flags |= 1;
            }
            SetAttributes(flags);
        }

        /// <summary>
        /// Gets a string containing the current attribute settings.
        /// </summary>
        public string BuildAttributeString() {
            // Tests the bits in the fixed order H, S, A, R. With Attributes 0 no branch runs and
            // the empty string is returned.
            IEnumerable<char> text = "";
            if ((Attributes & 2) == 2) {
                text = DsaKeyBase.JoinStrings<string, string>(text as string, "H", 613, '\u0251');
            }
            if ((Attributes & 4) == 4) {
                text = DsaKeyBase.JoinStrings<string, string>(text as string, "S", 695, '\u0283');
            }
            if ((Attributes & 32) == 32) {
                text = DsaKeyBase.JoinStrings<string, string>(text as string, "A", 628, '\u0240');
            }
            if ((Attributes & 1) == 1) {
                text = text as string + "R";
            }
            string result = text as string;
            return result;
        }

        /// <summary>
        /// Returns busyState, which the constructor clears and which SetBusy or the
        /// ExtractFilesOnly option sets.
        /// </summary>
        public bool IsIdle() {
            bool value = busyState.isSet;
            return value;
        }

        public void SetBusy(bool value) {
            busyState.isSet = value;
            return;
        }

        /// <summary>
        /// w is the value GetFollowLinks reads; Reset sets it back to true.
        /// </summary>
        public void SetFollowLinks(bool value) {
            w = value;
            return;
        }

        public bool GetFollowLinks() {
            bool value = w;
            return value;
        }

        public void SetRecursive(bool value) {
            if (base.N()) {
                Q(125, "Component is busy.");
            }
            Recursive = value;
            return;
        }

        public bool IsRecursive() {
            bool value = Recursive;
            return value;
        }

        public virtual void SetCurrentFolder(string folder) {
            // The separator test below checks the original folder argument, while ox is appended
            // to the Kp result. An empty folder leaves whatever Kp returns, with no suffix.
            CurrentFolder = Kp(folder);
            if (!OidMatcher.E<string, string>(folder, "", 298, 331) && !EndsWithSeparator(folder)) {
                CurrentFolder = CurrentFolder + ox;
            }
            return;
        }

        public string GetCurrentFolder() {
            string folder = CurrentFolder;
            return folder;
        }

        /// <summary>
        /// Handles three option names and passes all others to base.ApplyOptions. For each name,
        /// option.Q() picks the branch: when true the current value is returned as text, otherwise
        /// the supplied value is applied and an empty string is returned.
        /// </summary>
        protected internal override String ApplyOptions(ExtractOptions option) {
            object result;
            // Reads or writes the Attributes mask in its letter form.
            if (option.Q("excludedattributes")) {
                if (option.Q()) {
                    result = DsaKeyBase.JoinStrings<string, string>("", BuildAttributeString(), 580, '\u0270');
                }
                else {
                    ParseAttributes(option.W());
                    result = "";
                }
            }
            else {
                // Reads through CH, or writes the value from option.IE() through U.
                if (option.Q("GuiAvailable")) {
                    if (option.Q()) {
                        result = "" + CH();
                    }
                    else {
                        this.U(option.IE());
                        result = "";
                    }
                }
                else {
                    // Reads IsIdle, or writes busyState through SetBusy.
                    if (option.Q("ExtractFilesOnly")) {
                        if (option.Q()) {
                            result = "" + IsIdle();
                        }
                        else {
                            SetBusy(option.IE());
                            result = "";
                        }
                    }
                    else {
                        result = base.ApplyOptions(option);
                    }
                }
            }
            return result as string;
        }

        /// <summary>
        /// Returns true without calling t when a folder already exists at the target and entryName
        /// marks a folder. Otherwise the result comes from t, or is false when t raises an
        /// IOException, which goes to D.
        /// </summary>
        protected internal bool TryWriteFile(String name, String entryName, ByteStream data, long lastWriteTime, int index) {
            bool updated;
            SystemException error;

            // The CurrentFolder join and the folder checks run only for a non-empty name when G is
            // true; otherwise name goes to t unchanged.
            if (name.Equals("") || !base.G) {
            }
            else {
                name = DsaKeyBase.JoinStrings<string, string>(CurrentFolder, name, 174, '\u009A');
                this.Kg(name);
                // An existing folder at the target name is an error unless entryName marks a
                // folder with a trailing "/". This exception is thrown outside the try, so it
                // reaches the caller rather than D.
                if (DirectoryExists(name)) {
                    if (!Rc4Stubs.EndsWithValue<string, string>(entryName, "/", 207, 145)) {
                        throw new SslChainException(112,
                                    WideKeyCipher.ConcatThree<string, string, string>("Can't write file ", name,
                                                                              ": a directory of that name already exists.",
                                                                              SessionBase.Code700, '\u02F3'));
                    }
                    // For a folder entry onto an existing folder, only the timestamp is applied.
                    // The result of TrySetLastWriteTime is not used, and true is returned either
                    // way.
                    updated = new FileHandle(name).TrySetLastWriteTime(lastWriteTime);
                    return true;
                }
            }
            try {
                return t(name, entryName, data, lastWriteTime, index);
            }
            catch (IOException ex) {
                error = ex;
                D(error as IOException);
            }
            return false;
        }

        /// <summary>
        /// Returns true when the entry should be left out; ResetState stores the negation in
        /// SkipFlags. An entry with an empty probe path is never left out here.
        /// </summary>
        protected internal bool NeedsExtract(int index) {
            object sourcePath;
            object archivePath;

            if (OidMatcher.E<string, string>(((TarEntry)Entries.GetItem(index)).GetProbePath(), "", 885, 788)) {
                return false;
            }
            // Any shared bit excludes the entry: with Attributes 4 and entry flags 6, 4 & 6 = 4,
            // so it is left out.
            if ((Attributes & ((TarEntry)Entries.GetItem(index)).GetFlags()) != 0) {
                return true;
            }
            // When u is set, an entry whose resolved path equals the resolved u is left out.
            if (!OidMatcher.E<string, string>(u, "", 388, 485)) {
                sourcePath = new FileHandle(((TarEntry)Entries.GetItem(index)).GetProbePath()).RequirePath();
                archivePath = new FileHandle(u).RequirePath();
                if (OidMatcher.E<string, string>(sourcePath as string, archivePath as string, 673, 704)) {
                    return true;
                }
            }
            // Otherwise BaseFolder decides, with full path resolution of both sides.
            return IsExcluded(((TarEntry)Entries.GetItem(index)).GetProbePath(), BaseFolder, true);
        }

        /// <summary>
        /// Returns true when the entry should be dropped: an empty path, or a file that
        /// FileStreamWrapper cannot open. Entries with a source object skip the disk checks but
        /// must have a full path, and folders pass.
        /// </summary>
        protected internal bool ValidateSource(string path, int index) {
            ByteStream stream;
            SystemException error;

            if (((TarEntry)Entries.GetItem(index)).GetSource() != null) {
                if (((TarEntry)Entries.GetItem(index)).GetFullPath().Length == 0) {
                    throw new SslChainException(124, "Must specify a compressed name when using the InputStream functionality.");
                }
                return false;
            }
            else {
                if (OidMatcher.E<string, string>(path, "", 857, 824)) {
                    return true;
                }
            }
            if (new FileHandle(path).IsDirectory()) {
                return false;
            }
            try {
                // Opening the file and calling b is the readability test; an IOException is
                // reported through K with code 111.
                stream = new FileStreamWrapper(path);
                ((FileStreamWrapper)stream).b();
            }
            catch (IOException ex) {
                error = ex;
                K("Could not open file for read.", 111, index, path);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Recomputes SkipFlags and the pc total for a full pass. Returns false without touching
        /// entries when base.ResetState returns false.
        /// </summary>
        protected internal override bool ResetState() {
            int index;
            bool excluded, result;
            if (base.N()) {
                Q(125, "Component is busy.");
            }
            P();
            pc = 0L;
            // SkipFlags is reallocated only when it is too short. A longer array is reused, and
            // only its first count slots are rewritten.
            if (SkipFlags.Length < Entries.GetCount()) {
                SkipFlags = new bool[Entries.GetCount()];
            }
            if (!(base.ResetState())) {
                return false;
            }
            index = 0;
            while (index < Entries.GetCount()) {
                // An entry with no full path gets one derived from its probe path through KS
                // before the exclusion test.
                if (OidMatcher.E<string, string>(((TarEntry)Entries.GetItem(index)).GetFullPath(), "", 4, 101)) {
                    ((TarEntry)Entries.GetItem(index)).SetFullPath(KS(((TarEntry)Entries.GetItem(index)).GetProbePath()));
                }
                excluded = NeedsExtract(index);
                SkipFlags[index] = !excluded;
                if (!excluded) {
                    // For each included entry, pc grows by the source's r() when a source object
                    // is attached, or else by the known size. Two included files of 100 and 250
                    // give pc = 350.
                    if (((TarEntry)Entries.GetItem(index)).GetSource() != null) {
                        pc = pc + ((TarEntry)Entries.GetItem(index)).GetSource().r();
                    }
                    else {
                        pc = pc + ((TarEntry)Entries.GetItem(index)).GetKnownSize();
                    }
                }
                index++;
            }
            result = true;
            return result;
        }

        /// <summary>
        /// Walks Entries in order with o set to 3, stops early once op is true, and sets o back to
        /// 1 at the end. Only Run calls it.
        /// </summary>
        private void ProcessEntries(bool selectedOnly) {
            base.o = 3;
            int index = 0;
            while (index < Entries.GetCount()) {
                if (op) {
                    break;
                }
                // skip is a one-element array so that T can change the decision. It starts true
                // only in a selected run, for entries whose SkipFlags slot is false.
                bool[] skip = new bool[1];
                skip[0] = selectedOnly && !SkipFlags[index];
                T(index, skip);
                // Entries whose flags share a bit with Attributes are passed over even when T
                // cleared skip. Ki runs only for entries that went to ProcessEntry.
                if (!skip[0] && (((TarEntry)Entries.GetItem(index)).GetFlags() & Attributes) == 0) {
                    OnEntryStart(index);
                    try {
                        // When busyState is set, the probe path is replaced with its KS form
                        // before ProcessEntry sees it.
                        if (IsIdle()) {
                            ((TarEntry)Entries.GetItem(index)).SetProbePath(KS(((TarEntry)Entries.GetItem(index)).GetProbePath()));
                        }
                        ProcessEntry(index);
                    }
                    catch (SslChainException ex) {
                        // o is 1 during the K call and 3 again afterward, so the loop goes on to
                        // the next entry after a failed one.
                        base.o = 1;
                        K(ex.GetDetail(), ex.GetCode(), index, ((TarEntry)Entries.GetItem(index)).GetProbePath());
                        base.o = 3;
                    }
                    Ki(index);
                }
                index++;
            }
            base.o = 1;
            return;
        }

        protected internal virtual void OnEntryStart(int index) {
        }

        /// <summary>
        /// Shared body of Extract and ExtractTo; selectedOnly limits processing to the entries that
        /// filter picks.
        /// </summary>
        private void Run(bool selectedOnly, String filter) {
            int index;
            object error;

            if (base.N()) {
                Q(125, "Component is busy.");
            }
            try {
                // op is cleared here so that an earlier stop request does not end this run at
                // once.
                op = false;
                if (base.o != 1) {
                    PrepareEntries();
                }
                OnStart();
                L = 0L;
                pc = 0L;
                if (selectedOnly) {
                    if (SkipFlags.Length < Entries.GetCount()) {
                        SkipFlags = new bool[Entries.GetCount()];
                    }
                    index = 0;
                    while (index < Entries.GetCount()) {
                        // An entry is selected when its full path matches filter and does not
                        // match BaseFolder, with both tests done without path resolution. Only the
                        // sizes of selected entries go into pc.
                        SkipFlags[index] = IsExcluded(((TarEntry)Entries.GetItem(index)).GetFullPath(), filter, false) && !IsExcluded(((TarEntry)Entries.GetItem(index)).GetFullPath(), BaseFolder, false);
                        if (SkipFlags[index]) {
                            pc = pc + ((TarEntry)Entries.GetItem(index)).GetKnownSize();
                        }
                        index++;
                    }
                }
                else {
                    // A full run counts the known size of every entry, whatever its attributes or
                    // exclusion state.
                    index = 0;
                    while (index < Entries.GetCount()) {
                        pc = pc + ((TarEntry)Entries.GetItem(index)).GetKnownSize();
                        index++;
                    }
                }
                ProcessEntries(selectedOnly);
                OnComplete();
            }
            catch (System.Exception ex) {
                // Any failure clears Entries through PathNode.ResetList, calls P and hands the
                // exception to D. OnComplete is not called, and the list has to be built again.
                error = ex;
                PathNode.ResetList<System.Collections.ArrayList>(Entries, 501, 415);
                P();
                D(error as System.Exception);
            }
        }

        /// <summary>
        /// Processes every entry that the Attributes mask does not leave out.
        /// </summary>
        public virtual void Extract() {
            Run(false, "");
        }

        /// <summary>
        /// filter is a "|"-separated pattern list compared with each entry's full path; entries
        /// that also match BaseFolder are left out.
        /// </summary>
        public virtual void ExtractTo(string filter) {
            Run(true, filter);
        }

        /// <summary>
        /// Adds one path and, for a folder with recurse set, everything under it. A null file makes
        /// it probe the path itself and ignore the isDirectory argument. Paths that resolve to u,
        /// or that the ProjectInstaller.a check finds in existing, are not added.
        /// </summary>
        protected internal void AddEntryTree(string path, string entryName, ObjectList existing, FileHandle file, bool isDirectory, bool recurse) {
            object fullPath;
            object archivePath;

            if (file == null) {
                file = new FileHandle(path);
                isDirectory = file.IsDirectory();
            }
            fullPath = file.RequirePath();
            if (!OidMatcher.E<string, string>(u, "", 829, 860)) {
                archivePath = new FileHandle(u).RequirePath();
                if (OidMatcher.E<string, string>(fullPath as string, archivePath as string, 562, 595)) {
                    return;
                }
            }
            if (ZalroRex.ProjectInstaller.a<System.Collections.ArrayList, object>(existing, (string)fullPath, 118, 23)) {
                return;
            }
            // A folder with an empty entry name is not added itself, but its children still are,
            // so a nameless folder yields entries only for its contents.
            if (!isDirectory || entryName.Length > 0) {
                AddNewEntry();
                ((TarEntry)Entries.GetItem(Entries.GetCount() - 1)).SetFullPath(entryName);
                ((TarEntry)Entries.GetItem(Entries.GetCount() - 1)).SetProbePath(path);
                // Entry flags come from W for the file, passed through AgmTable's m; these are the
                // flags later tested against Attributes.
                int fileAttributes = W(file, isDirectory);
                ((TarEntry)Entries.GetItem(Entries.GetCount() - 1)).SetFlags(new AgmTable(fileAttributes).m());
            }
            if (isDirectory && recurse) {
                object copy = file.Duplicate();
                object fileList = ((FileHandle)copy).GetEntryNames();
                // A folder whose listing comes back null adds nothing under it.
                if ((string[])fileList == null) {
                    return;
                }
                int i = 0;
                while (i < ((string[])fileList).Length) {
                    // Child paths and names are built on AppendSeparator, so an empty entryName
                    // gives bare child names. Each child is probed again because null is passed
                    // for file.
                    IEquatable<string> childPath = DsaKeyBase.JoinStrings<string, string>(AppendSeparator(path), ((string[])fileList)[i], 523, '\u023F');
                    IConvertible childName = DsaKeyBase.JoinStrings<string, string>(AppendSeparator(entryName), ((string[])fileList)[i], 600, '\u026C');
                    AddEntryTree((object)childPath as string, (string)childName, existing, null, false, recurse);
                    i++;
                }
            }
        }

        /// <summary>
        /// New entries go at the end; AddEntryTree relies on this when it fills in the last item.
        /// </summary>
        protected internal virtual void AddNewEntry() {
            Md5HmacKey.AppendToList<System.Collections.ArrayList, object>(Entries, new TarEntry(), 448, 485);
        }

        /// <summary>
        /// An empty path gives an empty result, not a lone separator. "dir/" is returned as is, and
        /// "dir" gets ox appended.
        /// </summary>
        private static String AppendSeparator(String path) {
            char last;
            IConvertible result;

            if (path.Length == 0) {
                result = "";
            }
            else {
                last = CharAt.K<string>(path, path.Length - 1, 337, '\u0139');
                if (last == ox || last == '/') {
                    result = path;
                }
                else {
                    result = "" + path + ox;
                }
            }
            return result as string;
        }

        /// <summary>
        /// Adds the names in folder that PathMatches accepts for pattern, building entry names from
        /// entryPrefix. An empty folder means "." and a null listing adds nothing. Stops before the
        /// next name once op is true.
        /// </summary>
        protected internal void AddDirectory(string pattern, string folder, string entryPrefix, ObjectList existing) {
            object handle;
            object names;
            IConvertible prefix;
            int index;

            if (OidMatcher.E<string, string>(folder, "", 941, 972)) {
                folder = ".";
            }
            handle = new FileHandle(folder).Duplicate();
            names = ((FileHandle)handle).GetEntryNames();
            prefix = "";
            if ((string[])names == null) {
                return;
            }
            index = 0;
            while (index < ((string[])names).Length) {
                if (op) {
                    break;
                }
                X(0);
                prefix = folder;
                // Reads the last character of folder, which is never empty here because of the "."
                // default.
                char last = CharAt.K<string>(folder, folder.Length - 1, 981, '\u03BD');
                if (last != ox && last != '/') {
                    prefix = "" + prefix + ox;
                }
                IEquatable<string> fullPath = DsaKeyBase.JoinStrings<string, string>(prefix as string, ((string[])names)[index], 124, 'H');
                object file = new FileHandle((string)fullPath);
                bool isDirectory = (file as FileHandle).IsDirectory();
                // Subfolders are skipped entirely when Recursive is false, even when their names
                // match. When it is true, a matching folder gets its own entry with a trailing
                // "/", and every subfolder is walked whether it matched or not, so the pattern
                // still reaches files in nested folders.
                if (isDirectory) {
                    if (Recursive) {
                        if (PathMatches((names as string[])[index], pattern)) {
                            AddEntryTree((string)fullPath, entryPrefix + (names as string[])[index] + '/', existing, file as FileHandle, isDirectory, false);
                        }
                        AddDirectory(pattern, (string)fullPath, entryPrefix + (names as string[])[index] + '/', existing);
                    }
                }
                else {
                    if (PathMatches(((string[])names)[index], pattern)) {
                        AddEntryTree((string)fullPath, DsaKeyBase.JoinStrings<string, string>(entryPrefix, (names as string[])[index], 375, '\u0143'), existing, (FileHandle)file, isDirectory, false);
                    }
                }
                index++;
            }
        }

        /// <summary>
        /// Add files to the component.
        /// </summary>
        protected internal void AddPath(string path, ObjectList existing) {
            // A path without ?, * or < goes to AddEntryTree with Recursive. A path with any of
            // them is split into a KS pattern and a Kc folder, which AddDirectory scans from an
            // empty prefix.
            if (!HasWildcards(path)) {
                AddEntryTree(path, KS(path), existing, null, false, Recursive);
            }
            else {
                AddDirectory(KS(path), Kc(path), "", existing);
            }
        }

        private ObjectList CollectSourcePaths() {
            // Resolved paths of the current entries, given to AddPath as existing so that
            // AddEntryTree's check can see what is already listed.
            ObjectList paths = new ObjectList();
            int index = 0;
            while (index < Entries.GetCount()) {
                Md5HmacKey.AppendToList<System.Collections.ArrayList, object>(paths, new FileHandle(((TarEntry)Entries.GetItem(index)).GetProbePath()).RequirePath(), 38, 3);
                index++;
            }
            return paths as ObjectList;
        }

        /// <summary>
        /// paths is a "|"-separated list; each token goes through ToStringValue.f and then AddPath.
        /// If op is set during the loop, the remaining tokens are dropped and Reset clears the
        /// whole list, including entries present before this call.
        /// </summary>
        public void AddFromList(string paths) {
            object existing;
            object tokens;
            object error;

            if (base.N()) {
                Q(125, "Component is busy.");
            }
            try {
                P();
                existing = CollectSourcePaths();
                tokens = new StringTokenizer(paths, "|");
                while ((tokens as StringTokenizer).HasMoreTokens() && !op) {
                    AddPath(ToStringValue.f<string>((tokens as StringTokenizer).NextToken(), '\u0316', 790), existing as ObjectList);
                }
                if (op) {
                    Reset();
                }
            }
            catch (IOException ex) {
                error = ex;
                D(error as IOException);
            }
            return;
        }

        /// <summary>
        /// Clear the list of files to compress.
        /// </summary>
        public virtual void Reset() {
            // OpenArchive runs first, so its busy check and entry refresh happen before the list
            // is emptied. Attributes, BaseFolder, follow links and Recursive then return to their
            // constructor values, and op is cleared.
            OpenArchive("");
            PathNode.ResetList<System.Collections.ArrayList>(Entries, 143, 229);
            SetAttributes(0);
            A(false);
            N(false);
            SetBaseFolder("");
            SetCurrentFolder("");
            SetFollowLinks(true);
            SetRecursive(true);
            Z("");
            op = false;
            return;
        }

        public override void ResetAll(bool value) {
            // The local settings are reset before base.ResetAll sees value.
            Reset();
            base.ResetAll(value);
            return;
        }

        /// <summary>
        /// Returns true as soon as one "|"-separated pattern in filter matches path; empty tokens
        /// are skipped, and an empty filter gives false. Each pattern is tried as an exact path, as
        /// a folder prefix and as a wildcard on the name part.
        /// </summary>
        protected internal bool IsExcluded(String path, String filter, bool resolveFull) {
            object tokens;
            SystemException error;
            IEnumerable<char> folder, name;

            tokens = new StringTokenizer(filter, "|");
            while ((tokens as StringTokenizer).HasMoreTokens()) {
                IEquatable<string> pattern = ToStringValue.f<string>((tokens as StringTokenizer).NextToken(), '\u0174', 372);
                if ((pattern as string).Length == 0) {
                    continue;
                }
                // With resolveFull, the Kc folder parts of pattern and path are resolved through
                // FileHandle.RequirePath, given a trailing ox if needed, and rejoined with their
                // KS parts. An IOException while resolving skips this pattern, so an unresolvable
                // pattern never matches.
                if (resolveFull) {
                    if (!OidMatcher.E<string, string>(Kc((string)pattern), "", 673, 704)) {
                        try {
                            folder = new FileHandle(Kc((string)pattern)).RequirePath();
                            if (!EndsWithSeparator((object)folder as string)) {
                                folder = Deflate64Inflater.D<object, object>((string)folder, "" + ox, 119, 109);
                            }
                            pattern = DsaKeyBase.JoinStrings<string, string>((object)folder as string, KS((string)pattern), 606, '\u026A');
                        }
                        catch (IOException ex) {
                            error = ex;
                            continue;
                        }
                    }
                    if (!OidMatcher.E<string, string>(Kc(path), "", 792, 889)) {
                        try {
                            folder = new FileHandle(Kc(path)).RequirePath();
                            if (!EndsWithSeparator((object)folder as string)) {
                                folder = Deflate64Inflater.D<object, object>((string)folder, "" + ox, 98, 120);
                            }
                            path = DsaKeyBase.JoinStrings<string, string>((string)folder, KS(path), 589, '\u0279');
                        }
                        catch (IOException ex) {
                            error = ex;
                            continue;
                        }
                    }
                }
                if (PathEquals(path, (string)pattern)) {
                    return true;
                }
                // For a pattern ending in / or \, the first pattern-length part of path, taken
                // with TextCodec.Slice, is compared with the pattern. When the pattern is longer
                // than path, path is tried with "\" and with "/" added, so dir can match dir/.
                if (EndsWithSeparator((object)pattern as string)) {
                    if ((pattern as string).Length <= path.Length) {
                        if (PathEquals(TextCodec.Slice(path, 0, (pattern as string).Length), (object)pattern as string)) {
                            return true;
                        }
                    }
                    else {
                        if (!EndsWithSeparator(path)) {
                            if (PathEquals(DsaKeyBase.JoinStrings<string, string>(path, "\\", 291, '\u0117'), (object)pattern as string) || PathEquals(DsaKeyBase.JoinStrings<string, string>(path, "/", 20, ' '), (object)pattern as string)) {
                                return true;
                            }
                        }
                    }
                }
                object patternName = KS((string)pattern);
                // When KS changes the pattern, the pattern has a folder part. Its name part is
                // matched with wildcards only if the folders are equal, or if Recursive is on, the
                // pattern has wildcards and path's folder starts with the pattern's folder. A path
                // whose KS part is empty does not match here.
                if (!OidMatcher.E<string, string>(patternName as string, (string)pattern, 95, 62)) {
                    if (PathEquals(Kc(pattern as string), Kc(path)) || (Recursive && PathStartsWith(Kc(path), Kc((string)pattern)) && HasWildcards((object)pattern as string))) {
                        name = KS(path);
                        if ((name as string).Length > 0) {
                            if (PathMatches((string)name, (string)patternName)) {
                                return true;
                            }
                        }
                    }
                }
                else {
                    // A pattern with no folder part matches only when it holds a wildcard, and it
                    // is tested against the KS part of path alone.
                    if (HasWildcards((object)pattern as string) && PathMatches(KS(path), (object)pattern as string)) {
                        return true;
                    }
                }
            }
            return false;
        }

        protected internal bool PathEquals(string first, string second) {
            bool result;
            // When S is false, both strings pass through EntryNameHelper.x before an ordinal
            // Equals; when true, they are compared as given. PathStartsWith and PathMatches follow
            // the same rule.
            if (!S) {
                first = EntryNameHelper.x<string>(first, 670, 673);
                second = EntryNameHelper.x<string>(second, 235, 212);
            }
            result = first.Equals(second);
            return result;
        }

        protected internal bool PathStartsWith(string path, string prefix) {
            bool result;
            if (!S) {
                path = EntryNameHelper.x<string>(path, 129, 190);
                prefix = EntryNameHelper.x<string>(prefix, 679, 664);
            }
            result = path.StartsWith(prefix);
            return result;
        }

        /// <summary>
        /// Matches a wildcard pattern against an input string.
        /// </summary>
        protected internal bool PathMatches(string text, string pattern) {
            bool result;
            if (!S) {
                text = EntryNameHelper.x<string>(text, 376, 327);
                pattern = EntryNameHelper.x<string>(pattern, 776, 823);
            }
            result = WildcardMatcher2.MatchWildcard(text, pattern);
            return result;
        }

        protected internal bool HasWildcards(string path) {
            // Counts <, as well as ? and *, as a wildcard: *.txt and a?c return true, while
            // plain/name returns false.
            int index = 0;
            while (index < path.Length) {
                char current = CharAt.K<string>(path, index, 191, '\u00D7');
                if (current == '?' || current == '*' || current == '<') {
                    return true;
                }
                index++;
            }
            return false;
        }

        protected internal bool DirectoryExists(String path) {
            bool result;

            // Used by TryWriteFile to detect a folder already at the target name.
            result = (new FileHandle(path)).IsDirectory();
            return result;
        }

        /// <summary>
        /// Returns true if the specified path is a directory path.
        /// </summary>
        protected internal bool EndsWithSeparator(string path) {
            char last;
            // Accepts both / and \ regardless of ox: "a/" and "a\" return true, while "a" and ""
            // return false.
            if (path.Length == 0) {
                return false;
            }
            last = CharAt.K<string>(path, path.Length - 1, 64, '(');
            return last == '/' || last == '\\';
        }

        protected internal bool IsRecursivePattern(string path) {
            if (path.Length < 2) {
                return false;
            }

            char minus1Char = CharAt.K<string>(path, path.Length - 1, 35, 'K');
            char minus2Char = CharAt.K<string>(path, path.Length - 2, 213, '\u00BD');

            return (minus1Char == '*') && ((minus2Char == '/') || (minus2Char == '\\'));
        }

        /// <summary>
        /// Runs once before first use of the type: AsnResolverElement.RegisterResolver is called,
        /// then BufferSize is set to 256.
        /// </summary>
        static ArchiveOperation() {
            AsnResolverElement.RegisterResolver();
            BufferSize = 256;
        }
    }
}
