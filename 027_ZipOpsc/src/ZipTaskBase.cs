/*
 * Shared base for the archive tasks: it keeps the option fields, checks that a target file may be
 * written, copies entry data from a source stream to a file or to progress callbacks, and splits
 * and converts paths. Subclasses supply Process, which Finish and DisposeCore call. Initialize and
 * ExtractEntry both use PrepareTargetFile, which routes overwrite questions and errors through
 * ProgressHandler. Each callback wrapper does nothing when no handler is set, so flag arrays keep
 * their starting values. Failures go through Fail or RethrowAsArchiveError, so callers only ever
 * see a ZipException.
 */
using System.IO;
using System;

namespace ZipOpsc
{
    /// <summary>
    /// Abstract task built on SessionConfiguration. Setters that change ArchivePath or Streaming
    /// refuse to run while IsBusy is true, so an operation in progress keeps a consistent
    /// configuration.
    /// </summary>
    internal abstract class ZipTaskBase : SessionConfiguration
    {
        internal bool IsCompleted;
        public ZipTaskBase(object c) : base(c)
        {
            SetTimeoutValue(0);
        }
        /// <summary>
        /// Passes true for the third argument, so the caller's f is used as the directory flag and
        /// the entry is not asked again.
        /// </summary>
        protected internal int GetAttributes(FileEntry c, bool f)
        {
            int n = ComputeAttributes(c, f, true);
            return n;
        }
        /// <summary>
        /// Builds an attribute bit mask for the entry: 0x10 for a directory, 2 for hidden, 1 for
        /// read-only, 0x20 for archive and 4 for system. These match the numeric values of the
        /// matching FileAttributes flags, so SetAttributes can cast the mask back directly. For
        /// example, a hidden read-only file gives 2 | 1 = 3.
        /// </summary>
        protected internal int ComputeAttributes(FileEntry c, bool f, bool n)
        {
            int w = 0;
            FileAttributes @as;
            int by;
            // When n is false, the f argument is ignored and the entry's own IsDirectory result is
            // used instead.
            bool @do = n;
            if (!@do)
            {
                f = c.IsDirectory();
            }
            @do = !f;
            if (!@do)
            {
                w |= 0x10;
            }
            // The file-system attributes are read for every entry, directories included, and are
            // tested one flag at a time below.
            @as = BufferedReadStream.GetAttributes<FileSystemInfo>(new FileInfo(c.GetFullName()), '\x34', 60);
            @do = !(((@as & FileAttributes.Hidden) == FileAttributes.Hidden));
            if (!@do)
            {
                w |= 2;
            }
            @do = !(((@as & FileAttributes.ReadOnly) == FileAttributes.ReadOnly));
            if (!@do)
            {
                w |= 1;
            }
            @do = !(((@as & FileAttributes.Archive) == FileAttributes.Archive));
            if (!@do)
            {
                w |= 0x20;
            }
            @do = !(((@as & FileAttributes.System) == FileAttributes.System));
            if (!@do)
            {
                w |= 4;
            }
            by = w;
            return by;
        }
        /// <summary>
        /// Casts the integer mask straight to FileAttributes, so masks made by ComputeAttributes
        /// come back as the same flags.
        /// </summary>
        protected internal void SetAttributes(FileEntry c, int f)
        {
            FileAttributeWriter.v<FileSystemInfo>(new FileInfo(c.GetFullName()), (FileAttributes)f, 174, 190);
        }
        /// <summary>
        /// Never returns normally. Callers such as SetStreaming depend on this, because the
        /// assignment after their Fail call is skipped when the component is busy.
        /// </summary>
        protected internal void Fail(int c, string f)
        {
            OnFailure();
            throw new ZipException(c, f);
        }
        /// <summary>
        /// An existing ZipException is thrown again unchanged, keeping its error code. Any other
        /// exception is wrapped in a new ZipException, so callers need to catch only one exception
        /// type.
        /// </summary>
        protected internal void RethrowAsArchiveError(Exception c)
        {
            OnFailure();
            bool f = !(c is ZipException);
            if (!f)
            {
                throw (ZipException)c;
            }
            throw new ZipException(c);
        }
        /// <summary>
        /// Asks the handler whether to go on after a problem. The flag starts as OverwriteAllowed,
        /// and the handler may change it. If no handler is set and OverwriteAllowed is false, which
        /// is the default, the method throws a ZipException with code f and message c. Otherwise it
        /// returns, and the caller continues.
        /// </summary>
        protected internal void RequestConfirmation(string c, int f, int n, string w)
        {
            // A one-element array lets NotifyMessage hand the changed flag back to this method.
            object @as = new bool[1];
            ((bool[])@as)[0] = OverwriteAllowed;
            NotifyMessage(c, f, n, w, (bool[])@as);
            bool by = ((bool[])@as)[0];
            if (!by)
            {
                throw new ZipException(f, c);
            }
        }
        private void OnFailure()
        {
        }
        /// <summary>
        /// When State is not zero, runs Process once to complete the work. An IOException from
        /// Process is dropped, so finishing never throws one.
        /// </summary>
        protected internal void Finish()
        {
            object c;
            bool f = State == 0;
            if (!f)
            {
                try
                {
                    Process();
                }
                catch (IOException n)
                {
                    c = n;
                }
            }
            // State returns to 0 even if Process failed, so IsBusy is false afterwards.
            State = 0;
        }
        protected internal long Position = 0L;
        /// <summary>
        /// State 2 or 3 makes IsBusy true. Finish and DisposeCore decide from it and from other
        /// values whether Process runs.
        /// </summary>
        protected internal int State = 0;
        protected internal string EncodingName = "";
        /// <summary>
        /// Set by Cancel and cleared by Initialize. ExtractEntry checks it for each chunk and after
        /// the copy loop.
        /// </summary>
        protected internal bool IsCancelled2 = false;
        /// <summary>
        /// When true, a file whose extraction was cancelled is deleted instead of kept.
        /// </summary>
        protected internal bool DeleteOnAbort = true;
        protected internal bool CloseStreamAfterCompress = true;
        protected internal bool CloseStreamAfterExtract = true;
        /// <summary>
        /// When false, ExtractEntry writes no file and only reports the data.
        /// </summary>
        protected internal bool WriteToFile = true;
        protected internal bool PreserveModifiedTime = true;
        protected internal ReadStream OutputStream = null;
        protected internal ReadStream InputStream = null;
        /// <summary>
        /// When true, ExtractEntry compares the number of bytes copied with the count the source
        /// stream reports, and treats a mismatch as an unexpected end of file.
        /// </summary>
        protected internal bool TrackTotalSize = false;
        /// <summary>
        /// Target of the notification wrappers below. When it is null, every callback is skipped.
        /// </summary>
        internal IExtractCallbacks ProgressHandler = null;
        /// <summary>
        /// Starting value of the overwrite flag passed to QueryOverwrite. With no handler, existing
        /// files are overwritten while this is true.
        /// </summary>
        protected internal bool ConfirmOverwrite = true;
        /// <summary>
        /// Starting answer for RequestConfirmation. While false and with no handler, each
        /// confirmation request throws.
        /// </summary>
        protected internal bool OverwriteAllowed = false;
        /// <summary>
        /// Lets PrepareTargetFile clear the read-only flag and delete such a file instead of
        /// asking.
        /// </summary>
        protected internal bool OverwriteReadOnly = false;
        /// <summary>
        /// SetCompressionLevel keeps this within 0 to 6.
        /// </summary>
        protected internal int CompressionLevel = 4;
        protected internal bool Streaming = false;
        /// <summary>
        /// Running byte count that ExtractEntry reports as the progress position.
        /// </summary>
        protected internal long BytesWritten = 0L;
        /// <summary>
        /// Divisor for progress percentages. Zero turns off the percentage and makes ExtractEntry
        /// send one final 100% report instead.
        /// </summary>
        protected internal long TotalSize = 0L;
        /// <summary>
        /// An empty value means output goes to OutputStream or to streaming callbacks, not to an
        /// archive file.
        /// </summary>
        protected internal string ArchivePath = "";
        /// <summary>
        /// Only states 2 and 3 count as busy. Every other value, including the idle 0, allows
        /// configuration changes.
        /// </summary>
        protected internal bool IsBusy()
        {
            bool c = State == 2 || State == 3;
            return c;
        }
        protected internal abstract void Process();

        /// <summary>
        /// Runs Process once when c is true and fn is false. It drops any exception, so disposal
        /// always reaches the base class.
        /// </summary>
        public override void DisposeCore(bool c)
        {
            object f;
            bool n = !c || fn;
            if (!n)
            {
                try
                {
                    Process();
                }
                catch (Exception @as)
                {
                    f = @as;
                }
            }
            base.DisposeCore(c);
        }
        /// <summary>
        /// Clamps the level into 0 to 6. For example, -3 is stored as 0 and 9 is stored as 6.
        /// </summary>
        public virtual void SetCompressionLevel(int c)
        {
            CompressionLevel = c;
            bool f = CompressionLevel >= 0;
            if (!f)
            {
                CompressionLevel = 0;
            }
            f = CompressionLevel <= 6;
            if (!f)
            {
                CompressionLevel = 6;
            }
        }
        public void SetOverwriteAllowed(bool c)
        {
            OverwriteAllowed = c;
        }
        /// <summary>
        /// Fails with code 125 while busy, so the mode cannot change partway through an operation.
        /// </summary>
        public void SetStreaming(bool c)
        {
            bool f = !this.IsBusy();
            if (!f)
            {
                this.Fail(125, "Component is busy.");
            }
            Streaming = c;
        }
        public bool IsStreaming()
        {
            bool c = Streaming;
            return c;
        }
        protected internal void SetEncodingName(string c)
        {
            EncodingName = c;
        }
        /// <summary>
        /// Virtual, so subclasses can check the path further. The busy check and code 125 are the
        /// same as in SetStreaming.
        /// </summary>
        public virtual void SetArchivePath(string c)
        {
            bool f = !this.IsBusy();
            if (!f)
            {
                this.Fail(125, "Component is busy.");
            }
            ArchivePath = c;
        }
        public string GetArchivePath()
        {
            object f = ArchivePath;
            return (string)f;
        }
        /// <summary>
        /// Only raises the flag. The work stops at the next point where IsCancelled2 is checked,
        /// not at once.
        /// </summary>
        public virtual void Cancel()
        {
            IsCancelled2 = true;
        }
        /// <summary>
        /// Decides whether the file at c[0] may be written, and returns true if so. c is a
        /// one-element array so the overwrite handler can replace the path, and the caller reads
        /// c[0] back. A read-only file is deleted when OverwriteReadOnly is true. Otherwise
        /// RequestConfirmation is used, and this method then returns false. The target is also
        /// opened through ConstantTableC as a test. If that raises an IOException, it is reported
        /// with code 112 and the method returns false.
        /// </summary>
        internal bool PrepareTargetFile(string[] c, int f)
        {
            bool n = false;
            object w = c[0];
            object @as = new FileEntry(c[0]);
            object by;
            FileSystemInfo @do;
            object hj;
            SystemException hn;
            bool ht;
            // A file that does not exist can be written without asking.
            bool @in = ((FileEntry)@as).Exists();
            if (!@in)
            {
                n = true;
            }
            else
            {
                by = new bool[1];
                ((bool[])by)[0] = ConfirmOverwrite;
                // The handler may rename the target or change the flag. With no handler, the flag
                // stays at ConfirmOverwrite.
                this.QueryOverwrite(c, (bool[])by);
                // Writing goes ahead when CompareStrings does not match the new path to the
                // original one, or when the handler left the flag true.
                n = !EncodingGuard.CompareStrings<string, string>((string)w, c[0], 957, '\u03b4') || ((bool[])by)[0];
            }
            @as = new FileEntry(c[0]);
            // The existence test is repeated because c[0] may now name a different file.
            @in = !(((FileEntry)@as).Exists() && n);
            if (!@in)
            {
                @do = new FileInfo(c[0]);
                @in = !((StringTokenizer.GetAttributes<FileSystemInfo>(@do, 680, 680) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly);
                if (!@in)
                {
                    @in = !OverwriteReadOnly;
                    if (!@in)
                    {
                        // The read-only flag is cleared first, then the file is removed, so it can
                        // be created again below.
                        ForwardingArchiveStream.ApplyAttributes<FileSystemInfo>(@do, StringTokenizer.GetAttributes<FileSystemInfo>(@do, 506, 506) & ~FileAttributes.ReadOnly, 586, 632);
                        ((FileEntry)@as).TryRemove();
                    }
                    else
                    {
                        // n is cleared before asking. Even if the handler lets execution continue,
                        // this file is skipped rather than overwritten.
                        n = false;
                        RequestConfirmation(EncodingGuard.ConcatStrings<string, string, string>("File ", c[0], " exists and is readonly.", 222, 141), 112, f, c[0]);
                    }
                }
            }
            @in = !n;
            if (!@in)
            {
                // ConstantTableC is constructed on the path and r is called on it, which is where
                // an IOException would show that the target cannot be written.
                try
                {
                    hj = new ConstantTableC(c[0]);
                    ((ConstantTableC)hj).r();
                }
                catch (IOException ke)
                {
                    hn = ke;
                    // Reported with code 112. If the handler lets execution continue, the method
                    // returns false and the file is skipped.
                    RequestConfirmation(PathHelper.F<string, string>("Unable to write file: ", ZipException.GetMessage(hn), 757, 658), 112, f, c[0]);
                    ht = false;
                    return ht;
                }
            }
            ht = n;
            return ht;
        }
        /// <summary>
        /// Starts an operation. It fails if busy, then resets BytesWritten and the cancel flag.
        /// Without an archive path, it needs either OutputStream or Streaming, and it returns true.
        /// With a path, it checks the target through PrepareTargetFile and returns that result. Any
        /// IOException is turned into a ZipException.
        /// </summary>
        protected internal virtual bool Initialize()
        {
            Array c;
            bool f;
            object n;
            bool w;
            bool @as = !this.IsBusy();
            if (!@as)
            {
                this.Fail(125, "Component is busy.");
            }
            BytesWritten = 0L;
            IsCancelled2 = false;
            // CompareStrings with an empty string picks the branch that writes no archive file.
            @as = !EncodingGuard.CompareStrings<string, string>(ArchivePath, "", 565, '\u023c');
            if (!@as)
            {
                @as = !(OutputStream == null);
                if (!@as)
                {
                    @as = Streaming;
                    if (!@as)
                    {
                        // Code 119 stops an operation whose output would be thrown away.
                        this.Fail(119, "No output would be produced. Specify an archive or enable streaming.");
                    }
                }
                w = true;
            }
            else
            {
                try
                {
                    c = new string[1];
                    ((string[])c)[0] = ArchivePath;
                    // The directory is created before PrepareTargetFile checks the file, so the
                    // test open can succeed on a new path.
                    EnsureDirectory(ArchivePath);
                    f = PrepareTargetFile((string[])c, 0);
                    // The path is stored back because the overwrite handler may have replaced it.
                    // If the new path is accepted, its directory is then created as well.
                    ArchivePath = ((string[])c)[0];
                    @as = !f;
                    if (!@as)
                    {
                        EnsureDirectory(ArchivePath);
                    }
                    w = f;
                }
                catch (IOException by)
                {
                    n = by;
                    RethrowAsArchiveError(n as IOException);
                    w = false;
                }
            }
            return w;
        }
        /// <summary>
        /// Creates the directory part of path c if it is missing, and fails with code 113 if
        /// creating it fails. Nothing is done when GetDirectory gives something other than a string
        /// or the check on it returns zero.
        /// </summary>
        protected internal void EnsureDirectory(string c)
        {
            System.IEquatable<string> f = GetDirectory(c);
            object n;
            bool w;
            bool @as = (object)f is string && Bzip2Decoder.l<string>((string)f, 424, 507) != 0;
            if (!@as)
            {
            }
            else
            {
                n = new FileEntry((string)f);
                @as = ((FileEntry)n).Exists();
                if (!@as)
                {
                    w = CreateDirectories((string)f);
                    @as = w;
                    if (!@as)
                    {
                        this.Fail(113, "Failed to create necessary directories.");
                    }
                }
            }
        }
        /// <summary>
        /// Reports failure as false instead of throwing, so EnsureDirectory can report it with its
        /// own code.
        /// </summary>
        private bool CreateDirectories(string c)
        {
            System.IEquatable<string> f;
            object n;
            bool w;
            try
            {
                f = new FileEntry(c).GetFullName();
                ZipSaveOperation.CreateDirectory<string>(PathCharHelper.G<string>((string)f, '\u0332', 888), 404, 442);
                w = true;
            }
            catch (Exception @as)
            {
                n = @as;
                w = false;
            }
            return w;
        }
        internal bool ExtractEntry(string c, string f, ReadStream n, long w, int @as)
        {
            bool lw;
            // An empty target with Streaming off gives nothing to write to, so the entry is
            // skipped and false is returned.
            if (EncodingGuard.CompareStrings<string, string>(c, "", 102, '\x006f'))
            {
                lw = Streaming;
            }
            else
            {
                lw = true;
            }
            ReadStream by;
            Array @do;
            object hj;
            int hn, ht, @in;
            Array ka;
            System.IComparable kc;
            System.Runtime.InteropServices._Exception ke;
            object kk, kn;
            System.Runtime.Serialization.ISerializable kp;
            bool lc;
            System.Runtime.InteropServices._Exception lh;
            bool li;
            bool ll = lw;
            if (!ll)
            {
                li = false;
            }
            else
            {
                by = null;
                bool on;
                // A file is written only when c is not empty and WriteToFile is true.
                if (!EncodingGuard.CompareStrings<string, string>(c, "", 321, '\u0148'))
                {
                    on = !WriteToFile;
                }
                else
                {
                    on = true;
                }
                ll = on;
                if (!ll)
                {
                    ll = EncodingGuard.CompareStrings<string, string>(ArchivePath, "", 230, '\x00ef');
                    if (!ll)
                    {
                        // Stops extraction from replacing the archive being read, by comparing
                        // full paths.
                        ll = !EncodingGuard.CompareStrings<string, string>(new FileEntry(c).GetFullName(), new FileEntry(ArchivePath).GetFullName(), 1012, '\u03fd');
                        if (!ll)
                        {
                            throw new IOException("Archive may not be overwritten when decompressing.");
                        }
                    }
                    @do = new string[1];
                    ((string[])@do)[0] = c;
                    // The handler may rename the target or decline it. If declined, false is
                    // returned before any output is opened.
                    ll = PrepareTargetFile((string[])@do, @as);
                    if (!ll)
                    {
                        li = false;
                        return li;
                    }
                    c = ((string[])@do)[0];
                    by = new ConstantTableC(c);
                }
                try
                {
                    hj = new byte[BufferSize];
                    ht = 0;
                    @in = 0;
                    // The expected byte count is fetched only when TrackTotalSize is set, and is
                    // checked after the loop.
                    ll = !TrackTotalSize;
                    if (!ll)
                    {
                        @in = n.f();
                    }
                    while (true)
                    {
                        // The loop ends when a read returns zero or a negative value.
                        int pb = n.a((byte[])hj, 0, ((byte[])hj).Length);
                        hn = pb;
                        ll = pb > 0;
                        if (!ll)
                        {
                            break;
                        }
                        // After a cancel, reads continue but each chunk is neither written nor
                        // reported.
                        ll = !IsCancelled2;
                        if (!ll)
                        {
                        }
                        else
                        {
                            bool @or;
                            // A source that implements ILengthProvider sets the position from
                            // GetLength while SupportsStreaming is false, which is its value in
                            // this class. Other sources add each chunk's length; for example, 4096
                            // and then 1000 bytes give 5096.
                            if (n is ILengthProvider)
                            {
                                @or = SupportsStreaming();
                            }
                            else
                            {
                                @or = true;
                            }
                            ll = @or;
                            if (!ll)
                            {
                                BytesWritten = ((ILengthProvider)n).GetLength();
                            }
                            else
                            {
                                BytesWritten = BytesWritten + hn;
                            }
                            // Chunk bytes go to the handler only in streaming mode. Otherwise it
                            // gets just the name and position.
                            ll = !Streaming;
                            if (!ll)
                            {
                                ReportChunk((byte[])hj, hn, f, BytesWritten);
                            }
                            else
                            {
                                ReportChunk(null, 0, f, BytesWritten);
                            }
                            ht = ht + hn;
                            ll = (by as ConstantTableC) == null;
                            if (!ll)
                            {
                                (by as ConstantTableC).K((byte[])hj, 0, hn);
                            }
                            // Called once for every chunk that is processed.
                            WaitWithTimeout(0);
                        }
                    }
                    // With no total size, per-chunk percentages are 0, so a single 100% report
                    // marks the entry as done.
                    ll = !(TotalSize == 0L);
                    if (!ll)
                    {
                        NotifyProgress(null, f, 0L, 100);
                    }
                    bool pc;
                    // A short read is ignored when cancelled, because the copy stopped on purpose.
                    if (TrackTotalSize && ht != @in)
                    {
                        pc = IsCancelled2;
                    }
                    else
                    {
                        pc = true;
                    }
                    ll = pc;
                    if (!ll)
                    {
                        // The flag starts false, so unless the handler sets it, Fail throws code
                        // 156. That exception is caught just below and thrown again unchanged.
                        object ls = new bool[1];
                        ka = (bool[])ls;
                        kc = "Unexpected EOF in archive.";
                        NotifyMessage((string)kc, 156, @as, c, (bool[])ka);
                        ll = ((bool[])ka)[0];
                        if (!ll)
                        {
                            this.Fail(156, (string)kc);
                        }
                    }
                }
                catch (Exception pf)
                {
                    // The output is closed before the error is passed on. Errors from closing are
                    // dropped so they do not hide the first error.
                    ke = pf;
                    try
                    {
                        ll = (by as ConstantTableC) == null;
                        if (!ll)
                        {
                            (by as ConstantTableC).r();
                        }
                    }
                    catch (Exception pg)
                    {
                        kk = pg;
                    }
                    RethrowAsArchiveError(ke as Exception);
                }
                try
                {
                    bool ph;
                    // The source is not closed here when it is a GzipInputStream or an
                    // IStreamWrapper.
                    if (!(n is GzipInputStream) && !(n is IStreamWrapper))
                    {
                        ph = false;
                    }
                    else
                    {
                        ph = true;
                    }
                    ll = ph;
                    if (!ll)
                    {
                        n.r();
                    }
                }
                catch (ZipException pi)
                {
                    kn = pi;
                    try
                    {
                        ll = (by as ConstantTableC) == null;
                        if (!ll)
                        {
                            (by as ConstantTableC).r();
                        }
                    }
                    catch (Exception pj)
                    {
                        kk = pj;
                    }
                    // Only code 127 is handled. After a cancel it is dropped, and otherwise it
                    // goes to the handler. Any other code is thrown again after the output is
                    // closed.
                    ll = !((kn as ZipException).ErrorCode() == 127);
                    if (!ll)
                    {
                        ll = IsCancelled2;
                        if (!ll)
                        {
                            RequestConfirmation("The CRC checksum is incorrect.", 127, @as, c);
                        }
                    }
                    else
                    {
                        throw kn as ZipException;
                    }
                }
                bool pk;
                // This final step applies only when a file was written: the output is closed, then
                // the file is either deleted or given its date.
                if (!EncodingGuard.CompareStrings<string, string>(c, "", 782, '\u0307'))
                {
                    pk = !WriteToFile;
                }
                else
                {
                    pk = true;
                }
                ll = pk;
                if (!ll)
                {
                    (by as ConstantTableC).r();
                    bool pl;
                    if (IsCancelled2)
                    {
                        // A cancelled entry is deleted only when DeleteOnAbort is set. Errors from
                        // deleting are ignored.
                        pl = !DeleteOnAbort;
                    }
                    else
                    {
                        pl = true;
                    }
                    ll = pl;
                    if (!ll)
                    {
                        try
                        {
                            new FileEntry(c).TryRemove();
                        }
                        catch (Exception pn)
                        {
                            kp = pn;
                        }
                    }
                    else
                    {
                        ll = !PreserveModifiedTime;
                        if (!ll)
                        {
                            try
                            {
                                // A false result and an exception are both reported with code 128,
                                // so the handler decides whether a date failure stops the
                                // operation.
                                lc = new FileEntry(c).TrySetModifiedTime(w);
                                ll = lc;
                                if (!ll)
                                {
                                    RequestConfirmation("Unable to set file date.", 128, @as, c);
                                }
                            }
                            catch (Exception pq)
                            {
                                lh = pq;
                                RequestConfirmation("Unable to set file date.", 128, @as, c);
                            }
                        }
                    }
                }
                li = true;
            }
            return li;
        }
        /// <summary>
        /// Handles named settings. When IsFlag is true, it returns the current value as text.
        /// Otherwise it stores the given value and returns an empty string. Names not matched here
        /// pass to the base class, so subclasses and the base share one settings route.
        /// </summary>
        protected internal override string ApplyConfigProperty(ConfigPropertyReader c)
        {
            System.Collections.Generic.IEnumerable<char> f;
            bool n = !c.MatchesName("encoding");
            if (!n)
            {
                n = !c.IsFlag();
                if (!n)
                {
                    f = EncodingName;
                }
                else
                {
                    SetEncodingName(c.Value());
                    f = "";
                }
            }
            else
            {
                n = !c.MatchesName("overwritereadonlyfiles");
                if (!n)
                {
                    n = !c.IsFlag();
                    if (!n)
                    {
                        f = TripleTeaEncryptor.ConcatPair<object, object>("", OverwriteReadOnly, 285, 323);
                    }
                    else
                    {
                        OverwriteReadOnly = c.AsBool();
                        f = "";
                    }
                }
                else
                {
                    n = !c.MatchesName("DeleteOnAbort");
                    if (!n)
                    {
                        n = !c.IsFlag();
                        if (!n)
                        {
                            f = TripleTeaEncryptor.ConcatPair<object, object>("", DeleteOnAbort, 180, 234);
                        }
                        else
                        {
                            DeleteOnAbort = c.AsBool();
                            f = "";
                        }
                    }
                    else
                    {
                        n = !c.MatchesName("CloseStreamAfterCompress");
                        if (!n)
                        {
                            n = !c.IsFlag();
                            if (!n)
                            {
                                f = TripleTeaEncryptor.ConcatPair<object, object>("", CloseStreamAfterCompress, 135, 217);
                            }
                            else
                            {
                                CloseStreamAfterCompress = c.AsBool();
                                f = "";
                            }
                        }
                        else
                        {
                            n = !c.MatchesName("CloseStreamAfterExtract");
                            if (!n)
                            {
                                n = !c.IsFlag();
                                if (!n)
                                {
                                    f = TripleTeaEncryptor.ConcatPair<object, object>("", CloseStreamAfterExtract, 387, 477);
                                }
                                else
                                {
                                    CloseStreamAfterExtract = c.AsBool();
                                    f = "";
                                }
                            }
                            else
                            {
                                n = !c.MatchesName("WriteToFile");
                                if (!n)
                                {
                                    n = !c.IsFlag();
                                    if (!n)
                                    {
                                        f = TripleTeaEncryptor.ConcatPair<object, object>("", WriteToFile, 435, 493);
                                    }
                                    else
                                    {
                                        WriteToFile = c.AsBool();
                                        f = "";
                                    }
                                }
                                else
                                {
                                    n = !c.MatchesName("PreserveModifiedTime");
                                    if (!n)
                                    {
                                        n = !c.IsFlag();
                                        if (!n)
                                        {
                                            f = TripleTeaEncryptor.ConcatPair<object, object>("", PreserveModifiedTime, 49, 111);
                                        }
                                        else
                                        {
                                            PreserveModifiedTime = c.AsBool();
                                            f = "";
                                        }
                                    }
                                    else
                                    {
                                        // Unmatched names fall through to SessionConfiguration.
                                        f = base.ApplyConfigProperty(c);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return (string)f;
        }
        /// <summary>
        /// Sends a progress report for f bytes of buffer c at position w. The percentage is 100 × w
        /// / TotalSize, or 0 when TotalSize is zero. For example, position 4096 out of 8192 gives
        /// 50.
        /// </summary>
        public void ReportChunk(byte[] c, int f, string n, long w)
        {
            long @as = 0L;
            Array by;
            bool @do = TotalSize == 0L;
            if (!@do)
            {
                @as = 100L * w / TotalSize;
            }
            // The f == 0 test comes first, so a null buffer with length 0 never reaches c.Length.
            // When f is smaller than the buffer, only the first f bytes are copied out. For
            // example, 1000 bytes of a 4096-byte buffer give a new 1000-byte array.
            @do = f == 0 || !(f < c.Length);
            if (!@do)
            {
                by = new byte[f];
                ZipUtilities.CopyBlock(c, 0, by, 0, f);
                NotifyProgress(by as byte[], n, w, (int)@as);
            }
            else
            {
                NotifyProgress(c, n, w, (int)@as);
            }
        }
        /// <summary>
        /// Virtual, so subclasses can send progress somewhere else. With no handler, the report is
        /// dropped.
        /// </summary>
        protected internal virtual void NotifyProgress(byte[] c, string f, long n, int w)
        {
            bool @as = ProgressHandler == null;
            if (!@as)
            {
                ProgressHandler.ReportProgress(c, f, n, w);
            }
        }
        /// <summary>
        /// With no handler, c and f are not changed, so callers go on with their starting values.
        /// </summary>
        public void QueryOverwrite(string[] c, bool[] f)
        {
            bool n = ProgressHandler == null;
            if (!n)
            {
                ProgressHandler.ConfirmOverwrite(c, f);
            }
        }
        public void NotifyMessage(string c, int f, int n, string w, bool[] @as)
        {
            bool by = ProgressHandler == null;
            if (!by)
            {
                ProgressHandler.ReportError(c, f, n, w, @as);
            }
        }
        /// <summary>
        /// Passes to the handler's NotifyBeginFile. The f array lets the handler send a value back.
        /// </summary>
        public void CheckProgress(int c, bool[] f)
        {
            bool n = ProgressHandler == null;
            if (!n)
            {
                ProgressHandler.NotifyBeginFile(c, f);
            }
        }
        /// <summary>
        /// Passes to the handler's NotifyEndFile, using index c.
        /// </summary>
        public void SetProgressMode(int c)
        {
            bool f = ProgressHandler == null;
            if (!f)
            {
                ProgressHandler.NotifyEndFile(c);
            }
        }
        /// <summary>
        /// Passes c to ReplaceText with '/' and DirectorySeparator and returns the result. No other
        /// part of the string is removed.
        /// </summary>
        protected internal string GetFirstSegment(string c)
        {
            System.Collections.IEnumerable f = EncodingGuard.ReplaceText<string>(c, '/', DirectorySeparator, '\x0025', 53);
            return f as string;
        }
        /// <summary>
        /// Drops everything up to and including the last ':', then passes the rest to ReplaceText
        /// with DirectorySeparator and '/'.
        /// </summary>
        protected internal string GetFileName(string c)
        {
            int f = BlockCipher.LastIndexOfChar<string>(c, ':', '\u037b', 857);
            System.IEquatable<string> n;
            bool w = f == -1;
            if (!w)
            {
                c = PemEncoding.SkipChars(c, f + 1);
            }
            n = EncodingGuard.ReplaceText<string>(c, DirectorySeparator, '/', '\u024c', 604);
            return (string)n;
        }
        /// <summary>
        /// Returns the part of c before the last separator of either kind. A separator at index 0
        /// gives just the first character, such as "/". With no separator, the result is "". When a
        /// ':' comes just before the separator, the separator is kept, so "C:\a.txt" gives "C:\".
        /// Otherwise "dir/sub/a.txt" gives "dir/sub".
        /// </summary>
        protected internal string GetDirectory(string c)
        {
            int f = LastSeparatorIndex(c);
            object n;
            bool w = !(f == 0);
            if (!w)
            {
                n = PemEncoding.SubstringRange(c, 0, 1);
            }
            else
            {
                w = !(f == -1);
                if (!w)
                {
                    n = "";
                }
                else
                {
                    w = !(f > 1 && XteaEncryptor.GetCharAt<string>(c, f - 1, 160, 234) == ':');
                    if (!w)
                    {
                        n = PemEncoding.SubstringRange(c, 0, f + 1);
                    }
                    else
                    {
                        n = PemEncoding.SubstringRange(c, 0, f);
                    }
                }
            }
            return n as string;
        }
        /// <summary>
        /// Returns the text after the last separator, or the whole string when there is none. For
        /// example, "dir/a.txt" gives "a.txt".
        /// </summary>
        protected internal string GetFileNamePart(string c)
        {
            int f = LastSeparatorIndex(c);
            System.Collections.IEnumerable n;
            bool w = !(f == -1);
            if (!w)
            {
                n = c;
            }
            else
            {
                n = PemEncoding.SkipChars(c, f + 1);
            }
            return n as string;
        }
        /// <summary>
        /// Takes the later of the last '\' and the last '/', so mixed paths split correctly. For
        /// example, "a/b\c" gives 3, and a path with neither gives -1.
        /// </summary>
        protected internal int LastSeparatorIndex(string c)
        {
            int f = BlockCipher.LastIndexOfChar<string>(c, '\\', '\x0142', 352);
            int n = BlockCipher.LastIndexOfChar<string>(c, '/', '\x0189', 427);
            int w;
            bool @as = !(f > n);
            if (!@as)
            {
                n = f;
            }
            w = n;
            return w;
        }
        /// <summary>
        /// Length of the copy buffer that ExtractEntry allocates for each entry.
        /// </summary>
        protected internal static int BufferSize = 4096;
        /// <summary>
        /// Read once, when the class is first used.
        /// </summary>
        protected internal static char DirectorySeparator = FileEntry.GetSeparatorChar();
        protected internal static bool IsSlashSeparator = '/' == DirectorySeparator;
        /// <summary>
        /// Returns false here, so ExtractEntry takes positions from ILengthProvider sources.
        /// Subclasses can override it to count chunk lengths instead.
        /// </summary>
        protected internal virtual bool SupportsStreaming()
        {
            bool c = false;
            return c;
        }
    }
}
