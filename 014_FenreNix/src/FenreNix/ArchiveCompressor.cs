/*
 * Base for archive components that turns files and byte sources into output files or progress
 * callbacks. It also maps file attributes to an integer bit mask and back, and converts paths
 * between the native separator and '/'. RunOperation checks the archive path and prepares it
 * through PrepareOutput and EnsureDirectory. WriteEntry copies one entry's bytes into a target
 * file and reports progress. Choices such as overwrite, confirmation and rename go through the
 * optional Callback; when there is no callback, each flag array keeps the default the caller put
 * in it. State values 2 and 3 count as busy, and setters refuse changes while busy.
 */
namespace FenreNix {
    using System;
    using System.IO;

    internal abstract class ArchiveCompressor : ExpectSession {
        /// <summary>
        /// Lifecycle values for State; only Running (2) and Finishing (3) count as busy in
        /// EnsureMasterThread.
        /// </summary>
        protected internal const int StateIdle = 0;
        protected internal const int StateStarting = 1;
        protected internal const int StateRunning = 2;
        protected internal const int StateFinishing = 3;
        /// <summary>
        /// Size of the copy buffer that WriteEntry allocates for each entry, so progress callbacks
        /// get at most this many bytes at a time.
        /// </summary>
        protected internal static int BufferSize = 4096;
        protected internal const char DirectorySeparator = '/';

        /// <summary>
        /// The platform's separator; NormalizePath and StripDrive convert between it and the '/'
        /// form.
        /// </summary>
        protected internal static char NativeSeparator = FileHandle.Separator;
        protected internal static bool UsesForwardSlash = NativeSeparator == '/' ? true : false;
        internal bool Pending;
        protected internal abstract void Process();

        /// <summary>
        /// Returns true while State is Running or Finishing, and the setters use it as a busy guard
        /// that throws code 125.
        /// </summary>
        protected internal bool EnsureMasterThread() {
            return ((State == 2) || (State == 3));
        }

        protected internal byte[] Offset = null;

        protected internal int State = StateIdle;
        protected internal string EncodingName = "";
        protected internal bool Aborted = false;
        protected internal bool DeleteOnAbort = true;
        protected internal bool CloseStreamAfterCompress = true;
        protected internal bool CloseStreamAfterExtract = true;
        protected internal bool WriteToFile = true;
        protected internal ByteSink Output = null;
        protected internal ByteSink InputStream = null;
        protected internal bool Solid = false;
        internal IChunkWriter Callback = null;
        protected internal bool OverwriteExisting = true;
        protected internal bool SilentMode = false;
        protected internal bool OverwriteReadOnlyFiles = false;
        protected internal int CompressionLevel = 4;
        protected internal bool Streaming = false;
        protected internal long BytesProcessed = 0;
        protected internal long TotalBytes = 0;
        protected internal string ArchivePath = "";

        /// <summary>
        /// Passes StateIdle, which is 0, to the base poll count.
        /// </summary>
        public ArchiveCompressor(object ad) : base(ad) {
            SetPollCount(StateIdle);
        }

        /// <summary>
        /// Uses the caller's flag for bit 16 instead of asking the handle.
        /// </summary>
        protected internal int ReadEntryAttributes(FileHandle ad, bool ae) {
            int af = ReadFileAttributes(ad, ae, true);
            return af;
        }

        /// <summary>
        /// Asks the handle itself, through IsFile, whether to set bit 16.
        /// </summary>
        protected internal int ReadAttributes(FileHandle ad) {
            int ae = ReadFileAttributes(ad, false, false);
            return ae;
        }

        /// <summary>
        /// The bits match the numeric values of System.IO.FileAttributes (ReadOnly 1, Hidden 2,
        /// System 4, Directory 16, Archive 32), so SetFileAttributes can cast the mask straight
        /// back. For example, a hidden read-only entry with the flag off gives 2 | 1 = 3.
        /// </summary>
        protected internal int ReadFileAttributes(FileHandle ad, bool ae, bool af) {
            int ag = 0;
            FileAttributes ah;
            int ai;
            bool aj = af;
            // When af is false the passed ae is ignored and replaced by the handle's IsFile
            // result.
            if (!aj) {
                ae = ad.IsFile();
            }
            aj = !ae;
            if (!aj) {
                ag = ag | 16;
            }
            ah = IK.U(new FileInfo(ad.GetExistingPath()), 717, 749);
            aj = !((ah & FileAttributes.Hidden) == FileAttributes.Hidden);
            if (!aj) {
                ag = ag | 2;
            }
            aj = !((ah & FileAttributes.ReadOnly) == FileAttributes.ReadOnly);
            if (!aj) {
                ag = ag | 1;
            }
            aj = !((ah & FileAttributes.Archive) == FileAttributes.Archive);
            if (!aj) {
                ag = ag | 32;
            }
            aj = !((ah & FileAttributes.System) == FileAttributes.System);
            if (!aj) {
                ag = ag | 4;
            }
            ai = ag;
            return ai;
        }

        /// <summary>
        /// Casts the mask back to FileAttributes, so it expects the same bit layout that
        /// ReadFileAttributes produces.
        /// </summary>
        protected internal void SetFileAttributes(FileHandle ad, int ae) {
            EncodedStringPacket.SetAttributes(new FileInfo(ad.GetExistingPath()), ((FileAttributes)(ae)), 514, 'ɲ');
        }

        public bool GetWriteToFile() {
            bool ad = WriteToFile;
            return ad;
        }

        /// <summary>
        /// Despite its name, this sets WriteToFile, which WriteEntry reads to decide whether a
        /// target file is created at all.
        /// </summary>
        public void SetSynchronizeEvents(bool ad) {
            WriteToFile = ad;
        }

        /// <summary>
        /// Wraps the code and message in a CodecException after calling ResetState; it never
        /// returns normally.
        /// </summary>
        protected internal void ThrowError(int ad, string ae) {
            ResetState();
            throw new CodecException(ad, ae);
        }

        protected internal void GetCount() {
            ResetState();
            throw new CodecException(0, "Unspecified error.");
        }

        /// <summary>
        /// Keeps an existing CodecException as it is and wraps any other exception, so callers only
        /// ever see CodecException; it always throws.
        /// </summary>
        protected internal void RethrowError(Exception ad) {
            ResetState();
            if (ad is CodecException) {
                throw (CodecException)ad;
            } else {
                throw new CodecException(ad);
            }
        }

        /// <summary>
        /// Lets the callback decide whether to go on after a problem. The flag starts as
        /// SilentMode, so with no callback a silent component carries on and a non-silent one
        /// throws with code ae.
        /// </summary>
        protected internal void ConfirmOrThrow(string ad, int ae, int af, string ag) {
            object ah;
            bool[] ah_cast = new bool[1];
            ah_cast[0] = SilentMode;
            ah = ah_cast;
            Confirm(ad, ae, af, ag, ((bool[])(ah)));
            bool ai = ((bool[])(ah))[0];
            if (!ai) {
                throw new CodecException(ae, ad);
            }
        }

        private void ResetState() {
        }

        /// <summary>
        /// Runs Process only when an operation is in progress and drops IOExceptions from it, so
        /// State always ends up back at idle.
        /// </summary>
        protected internal void FinishOperation() {
            SystemException ad;
            if (!(State == StateIdle)) {
                try {
                    Process();
                } catch (IOException af) {
                    ad = af;
                    // eat it because we want to clean up quickly
                }
            }
            State = StateIdle;
        }

        /// <summary>
        /// Runs Process once before base disposal when disposing and not yet disposed; any
        /// exception from it is swallowed so that base.Release still runs.
        /// </summary>
        public override void Release(bool ad) {
            object ae;
            if (ad && !disposed) {
                try {
                    Process();
                } catch (Exception ah) {
                    ae = ah;
                    // not much we can do
                }
            }
            base.Release(ad);
        }

        public int GetCompressionLevel() {
            int ad = CompressionLevel;
            return ad;
        }

        public void j(int ad) { SetCompressionLevel(ad); }

        /// <summary>
        /// Clamps to the range 0..6, for example 9 becomes 6 and -3 becomes 0.
        /// </summary>
        public void SetCompressionLevel(int ad) {
            CompressionLevel = ad;
            if (CompressionLevel < 0) {
                CompressionLevel = 0;
            }
            if (CompressionLevel > 6) {
                CompressionLevel = 6;
            }
        }

        /// <summary>
        /// Returns SilentMode, not a lock object.
        /// </summary>
        public bool GetSyncRoot() {
            bool ad = SilentMode;
            return ad;
        }

        public void SetSilentMode(bool ad) {
            SilentMode = ad;
        }

        /// <summary>
        /// Sets Streaming; refused with code 125 while busy.
        /// </summary>
        public void BoolToString(bool ad) {
            if (EnsureMasterThread()) {
                ThrowError(125, "Component is busy.");
            }
            Streaming = ad;
        }

        public bool IsStreaming() {
            bool ad = Streaming;
            return ad;
        }

        protected internal void SetEncodingName(string ad) {
            EncodingName = ad;
        }

        /// <summary>
        /// Refused with code 125 while busy, so the path cannot change under a running operation.
        /// </summary>
        public virtual void SetArchivePath(string ad) {
            if (EnsureMasterThread()) {
                ThrowError(125, "Component is busy.");
            }
            ArchivePath = ad;
        }

        public string GetArchivePath() {
            System.ICloneable ad = ArchivePath;
            return ((string)(ad));
        }

        public virtual void Abort() {
            Aborted = true;
        }

        /// <summary>
        /// Decides whether the path in ad[0] may be written. The array lets the callback replace
        /// the path, and the caller reads ad[0] back afterwards. Returns false when the entry
        /// should be skipped.
        /// </summary>
        internal bool PrepareOutput(string[] ad, int ae) {
            bool af = false;
            // Keeps the original path so that a rename by the callback can be detected.
            System.IConvertible ag = ad[0];
            object ah = new FileHandle(ad[0]);
            if (!(((FileHandle)(ah)).Exists())) {
                af = true;
            } else {
                System.Array ai;
                ai = new bool[1];
                ((bool[])(ai))[0] = OverwriteExisting;
                // The flag starts as OverwriteExisting; the callback may change it or rename the
                // target.
                QueryOverwrite(ad, ((bool[])(ai)));
                // A changed path counts as permission to go on even if the flag is false, since
                // the new name is checked again below.
                af = ((string)(ag) != ad[0]) || ((bool[])(ai))[0];
            }
            ah = new FileHandle(ad[0]);
            // Re-checks the possibly renamed path, because the rename may point at another
            // existing file.
            if (((FileHandle)(ah)).Exists() && af) {
                object aj;
                aj = new FileInfo(ad[0]);
                if ((((FileInfo)(aj)).Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
                    // Clears the read-only bit and deletes the file so it can be recreated.
                    if (OverwriteReadOnlyFiles) {
                        FileInfo ak;
                        ak = ((FileInfo)(aj));
                        AttributeWriter.v(ak.FullName, EntryContext.d(ak.FullName, 'ƴ', 'Ɔ') & ~FileAttributes.ReadOnly, '̿', 880);
                        ((FileHandle)(ah)).TryDelete();
                    } else {
                        // Without permission the entry is skipped; ConfirmOrThrow either accepts
                        // the skip or throws code 112.
                        af = false;
                        object al;
                        al = RsaRawKey.ConcatStrings("File ", ad[0], " exists and is readonly.", 'ϗ', 972);
                        ConfirmOrThrow(((string)(al)), 112, ae, ad[0]);
                    }
                }
            }
            // Opening and closing a writer checks that the path can be written before any data is
            // copied. A failure is offered to the callback with code 112 and then skipped.
            if (af) {
                try {
                    object an;
                    an = new ByteWriter(ad[0]);
                    ((ByteWriter)(an)).Close();
                } catch (IOException av) {
                    object aq;
                    aq = MessageFormat.x("Unable to write file: ", CodecException.GetMessage(av), 'ƪ', 'ƾ');
                    ConfirmOrThrow(((string)(aq)), 112, ae, ad[0]);
                    return false;
                }
            }
            return af;
        }

        /// <summary>
        /// Prepares a new operation: guards against a busy component, resets the byte counter and
        /// abort flag, and checks the archive target. Returns whether the operation should go
        /// ahead.
        /// </summary>
        protected internal virtual bool RunOperation() {
            bool ae;
            SystemException af;
            bool ag;
            if (EnsureMasterThread()) {
                ThrowError(125, "Component is busy.");
            }
            BytesProcessed = 0L;
            Aborted = false;
            // With no archive path, output must go to the Output sink or to streaming callbacks;
            // otherwise code 119 is thrown because nothing would be produced.
            if (ArchivePath == "") {
                if (Output == null) {
                    if (Streaming == false) {
                        ThrowError(119, "No output would be produced. Specify an archive or enable streaming.");
                    }
                }
                ag = true;
            } else {
                try {
                    {
                        // PrepareOutput may rename the target, so the path goes in a one-element
                        // array and is written back to ArchivePath.
                        object ah;
                        ah = new string[1];
                        ((string[])(ah))[0] = ArchivePath;
                        EnsureDirectory(ArchivePath);
                        ae = PrepareOutput(((string[])(ah)), 0);
                        ArchivePath = ((string[])(ah))[0];
                    }
                    // Runs again because a renamed path may live in a directory that does not
                    // exist yet.
                    if (ae) {
                        EnsureDirectory(ArchivePath);
                    }
                    ag = ae;
                } catch (IOException ai) {
                    af = ai;
                    RethrowError(((Exception)(af)));
                    ag = false;
                }
            }
            return ag;
        }

        /// <summary>
        /// Creates the parent directory of path ad when it is missing, and throws code 113 if that
        /// fails.
        /// </summary>
        protected internal void EnsureDirectory(string ad) {
            System.IComparable ae = GetDirectory(ad);
            object af;
            bool ag;
            // Nothing is created when GetDirectory yields null or the length check returns 0, as
            // for a bare file name with no separator.
            if (((string)(ae)) == null || ConfigurationRecord.GetHeaderIndex(((string)(ae)), 300, 294) == 0) {
                return;
            }
            af = new FileHandle(((string)(ae)));
            if (((FileHandle)(af)).Exists() == false) {
                ag = CreateDirectories(((string)(ae)));
                if (ag == false) {
                    ThrowError(113, "Failed to create necessary directories.");
                }
            }
        }

        /// <summary>
        /// Reports any exception as false so that EnsureDirectory can turn it into error 113.
        /// </summary>
        private bool CreateDirectories(string ad) {
            System.ICloneable ae;
            try {
                ae = new FileHandle(ad).GetExistingPath();
                SignerInfoHandler.CreateDirectoryInfo(IntStack.ResolveFullPath(((string)(ae)), 62, 'u'), 653, 'ʱ');
            } catch (Exception) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies one entry from source af. ad is the target path, ae the entry name passed to
        /// progress callbacks, ag the last-write ticks and ah the value passed to callbacks.
        /// Returns false when there is nothing to write or the target was declined, and true
        /// otherwise.
        /// </summary>
        internal bool WriteEntry(string ad, string ae, ByteSink af, long ag, int ah) {
            bool ee;
            // With no target path the entry is processed only when streaming, because otherwise
            // its bytes would go nowhere.
            if (ad == "") {
                ee = Streaming;
            } else {
                ee = true;
            }
            ByteWriter ei;
            byte[] ek;
            int en;
            int eo, ep;
            bool hb;
            if (!ee) {
                hb = false;
            } else {
                ei = null;
                bool hg;
                // No file is written when there is no path or WriteToFile is off; the data then
                // only reaches progress callbacks.
                if (ad != "") {
                    hg = !WriteToFile;
                } else {
                    hg = true;
                }
                if (!hg) {
                    if (ArchivePath != "") {
                        // Compares resolved paths so that extracting an entry cannot overwrite the
                        // archive it came from.
                        if ((new FileHandle(ad).GetExistingPath() == new FileHandle(ArchivePath).GetExistingPath())) {
                            throw new IOException("Archive may not be overwritten when decompressing.");
                        }
                    }
                    string[] ej = new string[1];
                    ej[0] = ad;
                    hg = PrepareOutput(ej, ah);
                    if (!hg) {
                        return false;
                    }
                    // Uses the path as PrepareOutput left it, which may be a new name chosen by
                    // the callback.
                    ad = ej[0];
                    ei = new ByteWriter(ad);
                }
                try {
                    ek = new byte[BufferSize];
                    en = 0;
                    eo = 0;
                    // In solid mode the byte count available before reading is taken as the
                    // expected size, and it is checked against the total actually read after the
                    // loop.
                    if (Solid) {
                        eo = af.Available();
                    }
                    ep = af.Read(ek, 0, ek.Length);
                    // After an abort the loop keeps reading until the source is empty but discards
                    // the data, so the source is drained without reporting or writing.
                    while (ep > 0) {
                        if (!Aborted) {
                            // A source that implements IClock supplies its own position; other
                            // sources add up the chunk sizes.
                            if ((af is IClock)) {
                                BytesProcessed = ((IClock)(af)).ReadTicks();
                            } else {
                                BytesProcessed = BytesProcessed + ep;
                            }
                            // Only streaming passes the bytes themselves; otherwise progress gets
                            // null data with length 0.
                            if (Streaming) {
                                ReportProgress(ek, ep, ae, BytesProcessed);
                            } else {
                                ReportProgress(((byte[])(null)), 0, ae, BytesProcessed);
                            }
                            en = en + ep;
                            if (ei != null) {
                                ei.Write(ek, 0, ep);
                            }
                            WaitTimeout(StateIdle);
                        }
                        ep = af.Read(ek, 0, ek.Length);
                    }
                    // With an unknown total, the percentage is always 0 during the copy, so a
                    // single 100% report is sent at the end.
                    if (TotalBytes == 0L) {
                        OnProgress(null, ae, 0L, 100);
                    }

                    // A short or long read in solid mode goes to the callback with code 156. The
                    // flag starts false, so without a callback this throws.
                    if (!Aborted && Solid && en != eo) {
                        bool[] eq = new bool[1];
                        string es = "Unexpected EOF in archive.";
                        Confirm(es, 156, ah, ad, eq);
                        if (!eq[0]) {
                            ThrowError(156, es);
                        }
                    }
                } catch (Exception ev) {
                    // Closes the target quietly before rethrowing, so the file handle is released
                    // whatever the error.
                    try {
                        if (ei != null) {
                            ei.Close();
                        }
                    } catch (Exception) {
                    }
                    RethrowError(ev);
                }

                try {
                    // IClock sources are left open; closing other sources can raise the CRC check.
                    if (!(af is IClock)) {
                        af.Close();
                    }
                } catch (CodecException fy) {
                    try {
                        if (ei != null) {
                            ei.Close();
                        }
                    } catch (Exception) {
                    }
                    // Code 127 is a CRC mismatch and can be accepted through the callback unless
                    // the copy was aborted; any other codec error is rethrown.
                    if (fy.GetCode() == 127) {
                        if (!Aborted) {
                            ConfirmOrThrow("The CRC checksum is incorrect.", 127, ah, ad);
                        }
                    } else {
                        throw fy;
                    }
                }
                bool gj;
                if (ad != "") {
                    gj = !WriteToFile;
                } else {
                    gj = true;
                }
                // Finishes the file only when one was opened above.
                if (!gj) {
                    ei.Close();
                    bool gk;
                    // An aborted entry is deleted only when DeleteOnAbort is set; otherwise the
                    // partial file is kept and dated like a complete one.
                    if (Aborted) {
                        gk = !DeleteOnAbort;
                    } else {
                        gk = true;
                    }
                    if (!gk) {
                        try {
                            new FileHandle(ad).TryDelete();
                        } catch (Exception) {
                        }
                    } else {
                        // Sets the file's last-write time to ag; a false result or an exception is
                        // offered to the callback with code 128.
                        try {
                            bool gm;
                            gm = new FileHandle(ad).SetLastWriteTicks(ag);
                            if (!gm) {
                                ConfirmOrThrow("Unable to set file date.", 128, ah, ad);
                            }
                        } catch (Exception) {
                            ConfirmOrThrow("Unable to set file date.", 128, ah, ad);
                        }
                    }
                }
                hb = true;
            }
            return hb;
        }

        /// <summary>
        /// Handles the named options. When GetFlag is true it reads the current value back as text;
        /// otherwise it sets the value from the entry and returns "". Unknown names go to the base
        /// class.
        /// </summary>
        protected internal override string GetConfigValue(ConfigEntry ad) {
            System.IEquatable<string> ae;
            object af;
            if (ad.Matches("encoding")) {
                if (ad.GetFlag()) {
                    ae = EncodingName;
                } else {
                    SetEncodingName(ad.GetValueChars());
                    ae = "";
                }
            } else if (ad.Matches("overwritereadonlyfiles")) {
                if (ad.GetFlag()) {
                    af = OverwriteReadOnlyFiles;
                    ae = EntryContext.j("", af, 252, 209);
                } else {
                    OverwriteReadOnlyFiles = ad.ParseBool();
                    ae = "";
                }
            } else if (ad.Matches("DeleteOnAbort")) {
                if (ad.GetFlag()) {
                    af = DeleteOnAbort;
                    ae = EntryContext.j("", af, 302, 259);
                } else {
                    DeleteOnAbort = ad.ParseBool();
                    ae = "";
                }
            } else if (ad.Matches("CloseStreamAfterCompress")) {
                if (ad.GetFlag()) {
                    af = CloseStreamAfterCompress;
                    ae = EntryContext.j("", af, 761, 724);
                } else {
                    CloseStreamAfterCompress = ad.ParseBool();
                    ae = "";
                }
            } else if (ad.Matches("WriteToFile")) {
                if (ad.GetFlag()) {
                    af = WriteToFile;
                    ae = EntryContext.j("", af, 880, 861);
                } else {
                    WriteToFile = ad.ParseBool();
                    ae = "";
                }
            } else {
                ae = base.GetConfigValue(ad);
            }
            return ((string)(ae));
        }


        /// <summary>
        /// Percent is 100 * ag / TotalBytes, or 0 when the total is unknown; for example 2048 of
        /// 8192 bytes gives 25.
        /// </summary>
        public void ReportProgress(byte[] ad, int ae, string af, long ag) {
            long ah = 0L;
            if (TotalBytes != 0L) {
                ah = (100 * ag / TotalBytes);
            }
            // A partly filled buffer, such as a last chunk of 1000 bytes in a 4096-byte buffer, is
            // copied so the callback gets exactly ae bytes. A null buffer with length 0 is passed
            // on as it is.
            if (ae != 0 && ae < ad.Length) {
                object ai;
                ai = new byte[ae];
                ByteHelper.CopyArray(ad, 0, ((byte[])(ai)), 0, ae);
                OnProgress(((byte[])(ai)), af, ag, ((int)(ah)));
            } else {
                OnProgress(ad, af, ag, ((int)(ah)));
            }
        }

        /// <summary>
        /// Virtual so subclasses can replace the default, which forwards to Callback when one is
        /// set and otherwise does nothing.
        /// </summary>
        protected internal virtual void OnProgress(byte[] ad, string ae, long af, int ag) {
            if (!(Callback == null)) {
                Callback.WriteRecord(ad, ae, af, ag);
            }
        }

        /// <summary>
        /// The callback may change both the path in ad[0] and the overwrite flag; with no callback
        /// both stay as given.
        /// </summary>
        public void QueryOverwrite(string[] ad, bool[] ae) {
            if (!(Callback == null)) {
                Callback.WriteBatch(ad, ae);
            }
        }

        /// <summary>
        /// The callback sets ah[0] to choose whether to go on; with no callback it keeps the
        /// caller's initial value.
        /// </summary>
        public void Confirm(string ad, int ae, int af, string ag, bool[] ah) {
            if (!(Callback == null)) {
                Callback.WriteFields(ad, ae, af, ag, ah);
            }
        }

        public void ReportFailure(int ad, bool[] ae) {
            if (!(Callback == null)) {
                Callback.WriteFlags(ad, ae);
            }
        }

        public void NotifyStage(int ad) {
            if (!(Callback == null)) {
                Callback.Seek(ad);
            }
        }

        /// <summary>
        /// Turns an archive-style '/' path into the native form.
        /// </summary>
        protected internal string NormalizePath(string ad) {
            System.Collections.IEnumerable ae = Adler32Checksum.ReplaceText(ad, '/', NativeSeparator, 793, 851);
            return ((string)(ae));
        }

        /// <summary>
        /// Drops everything up to and including a drive colon, then converts native separators to
        /// '/'. For example "C:\dir\a.txt" on a '\' platform becomes "/dir/a.txt".
        /// </summary>
        protected internal string StripDrive(string ad) {
            int ae = CertificateStore4.FindCharIndex(ad, ':', 'v', '\u007F');
            System.IEquatable<string> af;
            if (!(ae == -1)) {
                ad = TextConverter.TailOf(ad, ae + 1);
            }
            af = Adler32Checksum.ReplaceText(ad, NativeSeparator, '/', 875, 801);
            return ((string)(af));
        }

        /// <summary>
        /// Returns the directory part of the path: the root character when the separator is first,
        /// "" when there is none, and the text before the separator otherwise.
        /// </summary>
        protected internal string GetDirectory(string ad) {
            int ae = FindLastSeparator(ad);
            System.ICloneable af;
            if (ae == 0) {
                af = TextConverter.Substring(ad, 0, 1);
            } else if (ae == -1) {
                af = "";
            } else if (ae > 1 && (ad[(ae - 1)] == ':')) {
                af = TextConverter.Substring(ad, 0, (ae + 1));
            } else {
                af = TextConverter.Substring(ad, 0, ae);
            }
            return ((string)(af));
        }

        /// <summary>
        /// Returns the text after the separator found by FindLastSeparator, or the whole string
        /// when there is none.
        /// </summary>
        protected internal string GetFileNameOnly(string ad) {
            int ae = FindLastSeparator(ad);
            System.ICloneable af;
            if (ae == -1) {
                af = ad;
            } else {
                af = TextConverter.TailOf(ad, ae + 1);
            }
            return ((string)(af));
        }

        /// <summary>
        /// Accepts both '\' and '/' and takes the larger of the two positions, so mixed separators
        /// work. The result is -1 when neither is found.
        /// </summary>
        protected internal int FindLastSeparator(string ad) {
            int ae = CertificateStore4.FindCharIndex(ad, '\\', '˙', 'ː');
            int af = CertificateStore4.FindCharIndex(ad, '/', 'ˀ', 'ˉ');
            int ag;
            if (ae > af) {
                af = ae;
            }
            ag = af;
            return ag;
        }
    }
}
