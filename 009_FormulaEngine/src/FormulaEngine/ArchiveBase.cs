/*
 * Provides the shared state and helpers for archive components: option fields, mapping of file
 * attributes to flag bits, preparation of output files, and the per-entry loop that copies a
 * source stream to disk while reporting progress. An OperationState of 2 or 3 counts as busy, and
 * setters that change paths or streaming then fail with code 125. Decisions that may be allowed to
 * continue go through ConfirmOverwrite, where the Handler's OnConfirm chooses between continuing
 * and throwing. Other failures become a ProcessingException through HandleError. Subclasses supply
 * CompleteOperation and may override ExtractArchive, UsesFileSystem and ProcessOption.
 */
using System;
using System.IO;

namespace FormulaEngine
{
    internal abstract class ArchiveBase : TimedRunner
    {
        /// <summary>
        /// Completes whatever operation is pending. GetGuiAvailable ignores an IOException from it,
        /// and HandleCancellation ignores any exception from it.
        /// </summary>
        protected internal abstract void CompleteOperation();

        /// <summary>
        /// Only states 2 and 3 are busy, so 0 (idle, set by GetGuiAvailable) and 1 (set after a
        /// processing loop) both let setters run.
        /// </summary>
        protected internal bool IsBusy()
        {
            return OperationState == 2 || OperationState == 3;
        }

        protected internal long StartOffset = 0L;
        /// <summary>
        /// 0 after GetGuiAvailable, 3 while a subclass loops over items, and 1 after that loop.
        /// </summary>
        protected internal int OperationState = 0;
        protected internal string EncodingName = "";
        /// <summary>
        /// Checked on every block of the copy loop in ExtractEntry; once set, data is still read
        /// but neither counted nor written.
        /// </summary>
        protected internal bool AbortRequested = false;
        protected internal bool DeleteOnAbort = true;
        protected internal bool CloseStreamAfterCompress = true;
        protected internal bool CloseStreamAfterExtract = true;
        protected internal bool WriteToFile = true;
        protected internal bool PreserveModifiedTime = true;
        protected internal StreamWrapper2 InputSource = null;
        protected internal StreamWrapper2 DefaultStream = null;
        /// <summary>
        /// When set, ExtractEntry compares the bytes it copied with the stream's remaining length
        /// taken before the copy.
        /// </summary>
        protected internal bool VerifyEofSize = false;
        internal ArchiveHandler Handler = null;
        protected internal bool PromptOnOverwrite = true;
        protected internal bool AutoConfirm = false;
        protected internal bool OverwriteReadOnlyFiles = false;
        /// <summary>
        /// SetCompressionLevel keeps this within 0..6; direct assignment is not clamped.
        /// </summary>
        protected internal int CompressionLevel = 4;
        protected internal bool StreamMode = false;
        protected internal long ProcessedBytes = 0L;
        /// <summary>
        /// Denominator of the percentage in ReportProgress; 0 means no percentage can be computed.
        /// </summary>
        protected internal long TotalSize = 0L;
        protected internal string ArchivePath = "";

        public ArchiveBase(object owner) : base(owner)
        {
            this.SetPhase(0);
        }

        /// <summary>
        /// Passes isDirectoryKnown as true, so the caller's isDirectory is used instead of asking
        /// the file system.
        /// </summary>
        protected internal int GetFileFlags(FileHandle file, bool isDirectory)
        {
            return this.ComputeFileFlags(file, isDirectory, true);
        }

        /// <summary>
        /// Bits are 1 read-only, 2 hidden, 4 system, 16 directory and 32 archive. These are the
        /// numeric values of the matching FileAttributes members, which is why SetFileFlags can
        /// cast the result back directly. A hidden, read-only file gives 2 | 1 = 3.
        /// </summary>
        protected internal int ComputeFileFlags(FileHandle file, bool isDirectory, bool isDirectoryKnown)
        {
            int flags = 0;
            if (!isDirectoryKnown)
            {
                // Asks the file only when the caller could not say whether it is a directory.
                isDirectory = file.IsDirectory();
            }
            if (isDirectory)
            {
                flags |= 16;
            }
            FileAttributes attributes = new FileInfo(file.FullName()).Attributes;
            if ((attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
            {
                flags |= 2;
            }
            if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                flags |= 1;
            }
            if ((attributes & FileAttributes.Archive) == FileAttributes.Archive)
            {
                flags |= 32;
            }
            if ((attributes & FileAttributes.System) == FileAttributes.System)
            {
                flags |= 4;
            }
            return flags;
        }

        protected internal void SetFileFlags(FileHandle file, int flags)
        {
            // The int is cast straight to FileAttributes, so every bit written here replaces all
            // of the file's attributes.
            new FileInfo(file.FullName()).Attributes = (FileAttributes)flags;
        }

        protected internal void ThrowError(int code, string message)
        {
            // Always throws, so code after a call to it runs only when the call is skipped.
            throw new ProcessingException(code, message);
        }

        /// <summary>
        /// Never returns normally: a ProcessingException is rethrown as is, and any other exception
        /// is wrapped in one.
        /// </summary>
        protected internal void HandleError(Exception error)
        {
            if (error is ProcessingException)
            {
                throw (ProcessingException)error;
            }
            throw new ProcessingException(error);
        }

        protected internal void ConfirmOverwrite(string message, int code, int index, string path)
        {
            // A one-element array acts as an in/out argument: the Handler may change it, and with
            // no Handler the result stays AutoConfirm.
            bool[] confirmed = new bool[] { AutoConfirm };
            this.ForwardConfirm(message, code, index, path, confirmed);
            // Not confirmed means the operation stops with the given code; confirmed means the
            // caller simply carries on.
            if (!confirmed[0])
            {
                throw new ProcessingException(code, message);
            }
        }

        /// <summary>
        /// Completes any operation that is not idle, ignoring an IOException from that, and then
        /// always marks the component idle.
        /// </summary>
        protected internal void GetGuiAvailable()
        {
            if (OperationState != 0)
            {
                try
                {
                    this.CompleteOperation();
                }
                catch (IOException)
                {
                }
            }
            OperationState = 0;
        }

        public override void HandleCancellation(bool cancel)
        {
            // Runs CompleteOperation only on a real cancel while dmn is false, and swallows any
            // failure so the base cancellation always runs.
            if (cancel && !dmn)
            {
                try
                {
                    this.CompleteOperation();
                }
                catch (Exception)
                {
                }
            }
            base.HandleCancellation(cancel);
        }

        public virtual void SetCompressionLevel(int level)
        {
            // Clamps the level to 0..6, for example 9 becomes 6 and -1 becomes 0.
            this.CompressionLevel = level;
            if (this.CompressionLevel < 0)
            {
                this.CompressionLevel = 0;
            }
            if (this.CompressionLevel > 6)
            {
                this.CompressionLevel = 6;
            }
        }

        public void SetAutoConfirm(bool value)
        {
            AutoConfirm = value;
        }

        public void SetStreaming(bool value)
        {
            // Streaming cannot change while an operation is running.
            if (this.IsBusy())
            {
                this.ThrowError(125, "Component is busy.");
            }
            StreamMode = value;
        }

        public bool IsStreaming()
        {
            return StreamMode;
        }

        protected internal void SetEncodingName(string name)
        {
            EncodingName = name;
        }

        public virtual void SetArchivePath(string path)
        {
            if (this.IsBusy())
            {
                this.ThrowError(125, "Component is busy.");
            }
            ArchivePath = path;
        }

        public string GetArchivePath()
        {
            return ArchivePath;
        }

        public virtual void Abort()
        {
            AbortRequested = true;
        }

        /// <summary>
        /// Decides whether paths[0] may be written, and may rename it through the Handler's
        /// OnPrepare. A missing file proceeds at once. For an existing file, the write goes ahead
        /// if the Handler changed the path or left the overwrite flag true; the flag starts as
        /// PromptOnOverwrite. A read-only target is unlocked and deleted only when
        /// OverwriteReadOnlyFiles is set. Finally the file is created empty to prove it can be
        /// written. Returns false when the entry should be skipped.
        /// </summary>
        internal bool PrepareOutputFile(string[] paths, int index)
        {
            bool proceed;
            string original = paths[0];
            FileHandle file = new FileHandle(paths[0]);
            if (!file.Exists())
            {
                proceed = true;
            }
            else
            {
                bool[] overwrite = new bool[] { PromptOnOverwrite };
                this.ForwardPrepare(paths, overwrite);
                // For example, an existing "a.txt" with the path left unchanged and the overwrite
                // flag set to false gives false, and nothing is written.
                proceed = !original.Equals(paths[0]) || overwrite[0];
            }
            // A new handle is needed because OnPrepare may have replaced paths[0] with another
            // path.
            file = new FileHandle(paths[0]);
            if (file.Exists() && proceed)
            {
                FileInfo info = new FileInfo(paths[0]);
                if ((info.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    if (OverwriteReadOnlyFiles)
                    {
                        // The read-only bit must be cleared first, or the delete could be refused.
                        info.Attributes &= ~FileAttributes.ReadOnly;
                        file.Delete();
                    }
                    else
                    {
                        // proceed is set before confirming: if the Handler confirms, the file is
                        // skipped instead of overwritten; otherwise ConfirmOverwrite throws code
                        // 112.
                        proceed = false;
                        this.ConfirmOverwrite("File " + paths[0] + " exists and is readonly.", 112, index, paths[0]);
                    }
                }
            }
            if (proceed)
            {
                try
                {
                    // Opening and closing truncates or creates the file, so write failures show up
                    // here before any data is copied.
                    FileWriteStream output = new FileWriteStream(paths[0]);
                    output.CloseStream();
                }
                catch (IOException error)
                {
                    this.ConfirmOverwrite("Unable to write file: " + ProcessingException.GetMessageText(error), 112, index, paths[0]);
                    // Reached only when the Handler confirmed, so this file is skipped and the
                    // operation continues.
                    return false;
                }
            }
            return proceed;
        }

        /// <summary>
        /// Resets the progress and abort state for a new run. An empty ArchivePath is accepted only
        /// when an InputSource or StreamMode provides somewhere for the output to go, and in that
        /// case nothing on disk is touched.
        /// </summary>
        protected internal virtual bool ExtractArchive()
        {
            if (this.IsBusy())
            {
                this.ThrowError(125, "Component is busy.");
            }
            ProcessedBytes = 0L;
            AbortRequested = false;
            if (ArchivePath.Equals(""))
            {
                if (InputSource == null && !StreamMode)
                {
                    this.ThrowError(119, "No output would be produced. Specify an archive or enable streaming.");
                }
                return true;
            }
            try
            {
                string[] paths = new string[] { ArchivePath };
                // The directory must exist before PrepareOutputFile probes the file by creating
                // it.
                this.CreateOutputDirectory(ArchivePath);
                bool prepared = this.PrepareOutputFile(paths, 0);
                // Keeps any rename chosen by the Handler as the archive path from now on.
                ArchivePath = paths[0];
                if (prepared)
                {
                    // Repeated because a renamed path may point into a directory that does not
                    // exist yet.
                    this.CreateOutputDirectory(ArchivePath);
                }
                return prepared;
            }
            catch (IOException error)
            {
                this.HandleError(error);
                return false;
            }
        }

        /// <summary>
        /// Works on the directory part only, so a bare file name creates nothing; failure to create
        /// raises code 113.
        /// </summary>
        protected internal void CreateOutputDirectory(string path)
        {
            string directory = this.GetDirectoryPart(path);
            if (directory != null && directory.Length != 0)
            {
                FileHandle handle = new FileHandle(directory);
                if (!handle.Exists() && !this.TryCreateDirectories(directory))
                {
                    this.ThrowError(113, "Failed to create necessary directories.");
                }
            }
        }

        /// <summary>
        /// Turns any failure into false, so CreateOutputDirectory can report a single error code.
        /// </summary>
        private bool TryCreateDirectories(string path)
        {
            try
            {
                string fullName = new FileHandle(path).FullName();
                Directory.CreateDirectory(Path.GetFullPath(fullName));
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies one entry from stream to path in BufferSize blocks, reporting progress per block.
        /// An empty path is allowed only in StreamMode, where the data goes only to the Handler. A
        /// target whose full path equals the archive's is refused. After the copy, the stream is
        /// closed (which may raise a CRC error), then the output is closed and either deleted after
        /// an abort or given the modified time.
        /// </summary>
        internal bool ExtractEntry(string path, string name, StreamWrapper2 stream, long modified, int index)
        {
            if (path.Equals("") && !StreamMode)
            {
                return false;
            }
            FileWriteStream output = null;
            if (!path.Equals("") && this.WriteToFile)
            {
                if (!ArchivePath.Equals("") && new FileHandle(path).FullName().Equals(new FileHandle(ArchivePath).FullName()))
                {
                    throw new IOException("Archive may not be overwritten when decompressing.");
                }
                string[] paths = new string[] { path };
                if (!this.PrepareOutputFile(paths, index))
                {
                    return false;
                }
                path = paths[0];
                output = new FileWriteStream(path);
            }
            try
            {
                byte[] buffer = new byte[BufferSize];
                int total = 0;
                int expected = 0;
                if (VerifyEofSize)
                {
                    // Captured before reading, because reading consumes what the stream reports as
                    // remaining.
                    expected = stream.GetRemainingLength();
                }
                int read;
                while ((read = stream.ReadBytes(buffer, 0, buffer.Length)) > 0)
                {
                    if (AbortRequested)
                    {
                        // Keeps reading without counting or writing, so the source is drained once
                        // an abort is requested.
                        continue;
                    }
                    // Streams that count their own input give the total directly, unless
                    // UsesFileSystem is true; otherwise the bytes of each block are added up.
                    if (stream is IStreamCounter && !this.UsesFileSystem())
                    {
                        ProcessedBytes = ((IStreamCounter)stream).GetTotalBytesRead();
                    }
                    else
                    {
                        ProcessedBytes += read;
                    }
                    // In StreamMode the Handler receives the block's bytes; otherwise it receives
                    // only the name and progress.
                    if (StreamMode)
                    {
                        this.ReportProgress(buffer, read, name, ProcessedBytes);
                    }
                    else
                    {
                        this.ReportProgress(null, 0, name, ProcessedBytes);
                    }
                    total += read;
                    if (output != null)
                    {
                        output.WriteBlock(buffer, 0, read);
                    }
                    this.WaitWithMessagePump(0);
                }
                // With no known total, the Handler gets a single final notice at 100 percent.
                if (TotalSize == 0L)
                {
                    this.ForwardEntry(null, name, 0L, 100);
                }
                if (VerifyEofSize && total != expected && !AbortRequested)
                {
                    // The flag starts false and AutoConfirm is not consulted, so without a Handler
                    // a size mismatch always throws code 156.
                    bool[] confirmed = new bool[1];
                    string message = "Unexpected EOF in archive.";
                    this.ForwardConfirm(message, 156, index, path, confirmed);
                    if (!confirmed[0])
                    {
                        this.ThrowError(156, message);
                    }
                }
            }
            catch (Exception error)
            {
                try
                {
                    // Closes the output before rethrowing, so the file handle is not left open.
                    if (output != null)
                    {
                        output.CloseStream();
                    }
                }
                catch (Exception)
                {
                }
                this.HandleError(error);
            }
            try
            {
                // Streams of these two types are left open here; for the others, closing is where
                // a checksum failure can be raised.
                if (!(stream is Crc32Verifier) && !(stream is PpmdDecoder))
                {
                    stream.CloseStream();
                }
            }
            catch (ProcessingException error)
            {
                try
                {
                    if (output != null)
                    {
                        output.CloseStream();
                    }
                }
                catch (Exception)
                {
                }
                // Only code 127, a checksum failure, can be confirmed away; any other close error
                // is rethrown.
                if (error.GetErrorCode() != 127)
                {
                    throw;
                }
                // After an abort the data is incomplete anyway, so no checksum confirmation is
                // asked for.
                if (!AbortRequested)
                {
                    this.ConfirmOverwrite("The CRC checksum is incorrect.", 127, index, path);
                }
            }
            // On this branch output was opened earlier, because the same condition guarded its
            // creation.
            if (!path.Equals("") && this.WriteToFile)
            {
                output.CloseStream();
                // A partly written file is removed when the copy was aborted and DeleteOnAbort is
                // set.
                if (AbortRequested && DeleteOnAbort)
                {
                    try
                    {
                        new FileHandle(path).Delete();
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (PreserveModifiedTime)
                {
                    try
                    {
                        // A false result or an exception both lead to a confirmation with code
                        // 128.
                        if (!new FileHandle(path).SetLastModifiedMillis(modified))
                        {
                            this.ConfirmOverwrite("Unable to set file date.", 128, index, path);
                        }
                    }
                    catch (Exception)
                    {
                        this.ConfirmOverwrite("Unable to set file date.", 128, index, path);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Each option name either returns its current value as text when the setting is a flag
        /// query (a bool becomes "True" or "False"), or stores the new value and returns "".
        /// Unknown names go to the base class.
        /// </summary>
        protected internal override string ProcessOption(KeyValueSetting setting)
        {
            if (setting.MatchesName("encoding"))
            {
                if (setting.IsFlag())
                {
                    return EncodingName;
                }
                this.SetEncodingName(setting.GetValue());
                return "";
            }
            if (setting.MatchesName("overwritereadonlyfiles"))
            {
                if (setting.IsFlag())
                {
                    return "" + OverwriteReadOnlyFiles;
                }
                OverwriteReadOnlyFiles = setting.AsBool();
                return "";
            }
            if (setting.MatchesName("DeleteOnAbort"))
            {
                if (setting.IsFlag())
                {
                    return "" + DeleteOnAbort;
                }
                DeleteOnAbort = setting.AsBool();
                return "";
            }
            if (setting.MatchesName("CloseStreamAfterCompress"))
            {
                if (setting.IsFlag())
                {
                    return "" + CloseStreamAfterCompress;
                }
                CloseStreamAfterCompress = setting.AsBool();
                return "";
            }
            if (setting.MatchesName("CloseStreamAfterExtract"))
            {
                if (setting.IsFlag())
                {
                    return "" + this.CloseStreamAfterExtract;
                }
                this.CloseStreamAfterExtract = setting.AsBool();
                return "";
            }
            if (setting.MatchesName("WriteToFile"))
            {
                if (setting.IsFlag())
                {
                    return "" + this.WriteToFile;
                }
                this.WriteToFile = setting.AsBool();
                return "";
            }
            if (setting.MatchesName("PreserveModifiedTime"))
            {
                if (setting.IsFlag())
                {
                    return "" + PreserveModifiedTime;
                }
                PreserveModifiedTime = setting.AsBool();
                return "";
            }
            return base.ProcessOption(setting);
        }

        /// <summary>
        /// The percentage is 100 * processed / TotalSize in long arithmetic: 2048 of 8192 bytes
        /// gives 25. When fewer bytes than the buffer holds were read, a trimmed copy is passed, so
        /// the Handler sees only valid bytes. When count is 0, data is passed as it is.
        /// </summary>
        public void ReportProgress(byte[] data, int count, string name, long processed)
        {
            long percent = 0L;
            if (TotalSize != 0L)
            {
                percent = 100L * processed / TotalSize;
            }
            if (count != 0 && count < data.Length)
            {
                byte[] part = new byte[count];
                SystemHelper.CopyIfAny(data, 0, part, 0, count);
                this.ForwardEntry(part, name, processed, (int)percent);
            }
            else
            {
                this.ForwardEntry(data, name, processed, (int)percent);
            }
        }

        /// <summary>
        /// Does nothing without a Handler; the Forward methods below work the same way, and their
        /// array arguments let the Handler write answers back.
        /// </summary>
        protected internal virtual void ForwardEntry(byte[] data, string name, long processed, int percent)
        {
            if (Handler != null)
            {
                Handler.OnEntry(data, name, processed, percent);
            }
        }

        public void ForwardPrepare(string[] paths, bool[] overwrite)
        {
            if (Handler != null)
            {
                Handler.OnPrepare(paths, overwrite);
            }
        }

        public void ForwardConfirm(string message, int code, int index, string path, bool[] confirmed)
        {
            if (Handler != null)
            {
                Handler.OnConfirm(message, code, index, path, confirmed);
            }
        }

        public void ForwardFileFlags(int index, bool[] skip)
        {
            if (Handler != null)
            {
                Handler.OnFileFlags(index, skip);
            }
        }

        public void ForwardCompressionLevel(int index)
        {
            if (Handler != null)
            {
                Handler.OnCompressionLevel(index);
            }
        }

        protected internal string ToNativeSeparators(string path)
        {
            // Turns archive-style '/' into the platform separator.
            return path.Replace('/', DirectorySeparator);
        }

        /// <summary>
        /// Removes everything up to and including the last colon, then uses '/'. On Windows,
        /// "C:\dir\f.txt" becomes "/dir/f.txt".
        /// </summary>
        protected internal string ToArchiveSeparators(string path)
        {
            int colon = path.LastIndexOf(':');
            if (colon != -1)
            {
                path = EncodingHelpers.SubstringFrom(path, colon + 1);
            }
            return path.Replace(DirectorySeparator, '/');
        }

        /// <summary>
        /// Examples: "/a" gives "/", "a" gives "", "C:\f" gives "C:\" (the separator is kept after
        /// a drive colon), and "dir/f" gives "dir".
        /// </summary>
        protected internal string GetDirectoryPart(string path)
        {
            int separator = this.GetLastSeparatorIndex(path);
            if (separator == 0)
            {
                return EncodingHelpers.SubstringRange(path, 0, 1);
            }
            if (separator == -1)
            {
                return "";
            }
            if (separator > 1 && path[separator - 1] == ':')
            {
                return EncodingHelpers.SubstringRange(path, 0, separator + 1);
            }
            return EncodingHelpers.SubstringRange(path, 0, separator);
        }

        /// <summary>
        /// Returns the whole path when it has no separator, so "f.txt" stays "f.txt".
        /// </summary>
        protected internal string GetFileNamePart(string path)
        {
            int separator = this.GetLastSeparatorIndex(path);
            if (separator == -1)
            {
                return path;
            }
            return EncodingHelpers.SubstringFrom(path, separator + 1);
        }

        /// <summary>
        /// Takes whichever of '\' and '/' comes last, so mixed separators are handled; returns -1
        /// if there is neither.
        /// </summary>
        protected internal int GetLastSeparatorIndex(string path)
        {
            int backslash = path.LastIndexOf('\\');
            int slash = path.LastIndexOf('/');
            if (backslash > slash)
            {
                slash = backslash;
            }
            return slash;
        }

        /// <summary>
        /// False here, so ExtractEntry prefers a stream's own byte count when the stream offers
        /// one.
        /// </summary>
        protected internal virtual bool UsesFileSystem()
        {
            return false;
        }

        /// <summary>
        /// Size of each block read and written in ExtractEntry.
        /// </summary>
        protected internal static int BufferSize = 4096;
        protected internal static char DirectorySeparator = FileHandle.Separator();
        /// <summary>
        /// When the native separator is '/', the path comparisons in derived classes are
        /// case-sensitive; otherwise they are not.
        /// </summary>
        protected internal static bool UsesForwardSlash = '/' == DirectorySeparator;
    }
}
