/*
 * Reads, writes, appends to and deletes from archives whose source is a file name (wm), a seekable
 * input stream (we) or an in-memory byte array (options.L). Settings live partly in private fields
 * and partly in a shared SettingsStore.ArchiveOptions object, and ApplyOption maps named string
 * options onto both. ReadArchive opens an ArchiveReader and LoadEntries copies each EntryRecord
 * into the base entry list V. WriteArchive and AppendToArchive walk V and call CreateEntry for
 * each chosen entry, which sets up the record and then copies the source bytes into a writer. The
 * code sets vz to 1 around reads, 2 while writing or deleting, and 0 once a write ends, and it
 * polls wa to stop copy loops and to choose cleanup paths.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;


namespace shared30x
{
    /// <summary>
    /// Relies on ArchiveBase state throughout (V, wa, vz, wm, we, wd, wl, wk) and passes itself as
    /// the IArchiveProgress argument to StreamArchiveWriter when the base Y flag is set.
    /// </summary>
    internal class ArchiveFile : ArchiveBase, IArchiveProgress
    {
        #region Fields

        /// <summary>
        /// Holds the reader opened by ReadArchive, or the ArchiveWriter made by AppendToArchive,
        /// which can be stored here because ArchiveWriter is assignable to ArchiveReader.
        /// CloseArchive, BeginUpdate and CompleteRead dereference it without a null check.
        /// </summary>
        private ArchiveReader archive;
        /// <summary>
        /// From the code here: u holds the password, k the PPMd sub-allocation size, B the bzip2
        /// block size, E the ignoreversion flag given to ArchiveReader, Y the UseFileModifiedByte
        /// flag and L the bytes loaded by LoadArchiveBytes.
        /// </summary>
        private SettingsStore.ArchiveOptions options;
        private string comment;
        private bool markAsText;
        private bool streamingEncryption;
        private bool aesGenerateUniqueKeys;
        private bool inheritPermissions;
        /// <summary>
        /// Exposed through GetSize/SetSize and the StartingOffset option; WriteArchive passes it to
        /// saver.cX, and ResetState sets it back to 0.
        /// </summary>
        private long startingOffset;
        /// <summary>
        /// In CreateCompressor, 0 selects StoredCompressor, 1 PpmdCompressor and 2 Bzip2Compressor,
        /// and any other value falls back to StoredCompressor. In CreateEntry, values other than 0,
        /// 1 and 2 leave the record's method unset.
        /// </summary>
        private int compressionMethod;
        /// <summary>
        /// CreateEntry uses this in place of the per-entry encryption argument whenever an
        /// archive-wide password is present in options.u.
        /// </summary>
        private int compressionLevel;
        /// <summary>
        /// Passed to PpmdCompressor together with options.k; the constructor default is 16.
        /// </summary>
        private int maximumModelOrder;

        #endregion

        #region Settings

        /// <summary>
        /// Forwards the buffer and count, plus wm and the running byte total s, to h. CreateEntry
        /// makes the same h call with a null buffer after each block it reads for a
        /// FileArchiveWriter or ArchiveWriter.
        /// </summary>
        public void WriteChunk(byte[] buffer, int offset, int count)
        {
            h(buffer, count, wm, ((ComponentBase)this).s);
        }

        /// <summary>
        /// Only stores the value; it takes effect when WriteArchive hands it to saver.cX before any
        /// entry is written.
        /// </summary>
        public void SetSize(long value)
        {
            startingOffset = value;
        }

        public long GetSize()
        {
            return startingOffset;
        }

        public bool GetInheritPermissions()
        {
            return inheritPermissions;
        }

        public void SetInheritPermissions(bool value)
        {
            inheritPermissions = value;
        }

        /// <summary>
        /// Returns wa, the same flag the copy loops in CreateEntry and WriteArchive test before
        /// each step.
        /// </summary>
        internal bool IsCancelled()
        {
            return wa;
        }

        public string GetPassword()
        {
            return options.u;
        }

        /// <summary>
        /// A null value is stored as an empty string. The value is then pushed through J to every
        /// item currently in V. Items added later do not get it here; LoadEntries applies options.u
        /// to each item it creates.
        /// </summary>
        public virtual void SetPassword(string value)
        {
            options.u = value != null ? value : "";
            for (int i = 0; i < base.V.x(); i++)
            {
                ((EntryInfo)base.V.r(i)).J(options.u);
            }
        }

        public int GetCompressionMethod()
        {
            return this.compressionMethod;
        }

        public void SetCompressionMethod(int value)
        {
            this.compressionMethod = value;
        }

        public int GetSubAllocSize()
        {
            return options.k;
        }

        public void SetSubAllocSize(int value)
        {
            options.k = value;
        }

        public int GetMaximumModelOrder()
        {
            return this.maximumModelOrder;
        }

        public void SetMaximumModelOrder(int value)
        {
            this.maximumModelOrder = value;
        }

        public int GetCompressionLevel()
        {
            return this.compressionLevel;
        }

        public void SetCompressionLevel(int value)
        {
            this.compressionLevel = value;
        }

        public string GetComment()
        {
            return this.comment;
        }

        /// <summary>
        /// Turning null into "" means WriteArchive's saver.cV(comment) and AppendToArchive's
        /// cV(GetComment()) never receive null.
        /// </summary>
        public void SetComment(string value)
        {
            bool flag = value == null;
            if (flag)
            {
                value = "";
            }
            this.comment = value;
        }

        /// <summary>
        /// Uses "as", so the result is null when V is not an EntryList.
        /// </summary>
        public EntryList GetEntryList()
        {
            return base.V as EntryList;
        }

        /// <summary>
        /// LoadEntries calls this once per record and then addresses the new item by index i. The
        /// i-th call must therefore leave a FileEntryOptions at position i of V, which is also what
        /// the Files.* options cast to.
        /// </summary>
        protected internal override void AppendNewEntry()
        {
            ListHelper.p<object, ArrayList>(base.V, new FileEntryOptions(), 607, 566);
        }

        /// <summary>
        /// Has three outcomes, each tested with StringHelper.p against "". A zero-length array is
        /// returned for the empty case of password. CryptoUtil.Mn(password) is used when the base
        /// field c matches "". Otherwise CryptoUtil.Gv receives both password and c.
        /// ApplyEntryPassword passes the result to archive.U.
        /// </summary>
        private byte[] EncodePassword(string password)
        {
            if (StringHelper.p<string, string>(password, "", 123, 89))
            {
                return new byte[0];
            }
            if (StringHelper.p<string, string>(((ComponentBase)this).c, "", 303, 269))
            {
                return CryptoUtil.Mn(password);
            }
            return CryptoUtil.Gv(password, ((ComponentBase)this).c);
        }

        public void SetMarkAsText(bool value)
        {
            markAsText = value;
        }

        public bool GetMarkAsText()
        {
            return markAsText;
        }

        public void SetStreamingEncryptionEnabled(bool value)
        {
            streamingEncryption = value;
        }

        public bool IsStreamingEncryptionEnabled()
        {
            return streamingEncryption;
        }

        /// <summary>
        /// Like SetPassword, this pushes the flag through Q to every item already in V. CreateEntry
        /// reads the field only when an archive-wide password is set.
        /// </summary>
        public void SetAesGenerateUniqueKeys(bool value)
        {
            aesGenerateUniqueKeys = value;
            for (int i = 0; i < base.V.x(); i++)
            {
                ((EntryInfo)base.V.r(i)).Q(value);
            }
        }

        public bool GetAesGenerateUniqueKeys()
        {
            return aesGenerateUniqueKeys;
        }

        /// <summary>
        /// Clearing options.L matters because ReadArchive takes L over wm whenever L is non-empty.
        /// Without this, a file name set after LoadArchiveBytes would be ignored.
        /// </summary>
        public override void SetArchiveFile(string fileName)
        {
            base.SetArchiveFile(fileName);
            options.L = null;
        }

        /// <summary>
        /// Must not run while the component is busy; base.C and O run before the new bytes are
        /// stored. If data is empty, ReadArchive treats L as absent and falls to the wm branch,
        /// which this method has just set to "".
        /// </summary>
        public void LoadArchiveBytes(byte[] data)
        {
            if (base.k())
            {
                w(125, "Component is busy.");
            }

            try
            {
                base.C();
                ((ComponentBase)this).O();
                options.L = data;
                wm = "";
            }
            catch (System.IO.IOException e3)
            {
                this.L(e3);
            }
        }

        /// <summary>
        /// Hands data, offset and count to CryptoUtil.w and loads the array it returns through
        /// LoadArchiveBytes, including its busy check.
        /// </summary>
        public void LoadArchiveSegment(byte[] data, int offset, int count)
        {
            LoadArchiveBytes(CryptoUtil.w(data, offset, count));
        }

        /// <summary>
        /// Each branch matches a name through option.x. When option.O() is true, it returns the
        /// current value converted to a string. Otherwise it stores the new value, read as a bool
        /// through r, an int through d or a long through Q, as the setter parameter types show, and
        /// returns "". Names matched nowhere are passed to base.ApplyOption.
        /// </summary>
        protected internal override string ApplyOption(OptionReader option)
        {
            if (option.x("StartingOffset"))
            {
                if (option.O())
                    return (string)ObjectHelper.U<object, object>("", GetSize(), 526, 543);
                SetSize(option.Q());
            }
            else if (option.x("markastext"))
            {
                if (option.O())
                    return (string)ObjectHelper.U<object, object>("", GetMarkAsText(), 753, 736);
                SetMarkAsText(option.r());
            }
            else if (option.x("writetoprogressevent"))
            {
                if (option.O())
                    return (string)ObjectHelper.U<object, object>("", base.B(), 560, 545);
                // This flag belongs to the base class: it is read through B and set through P, not
                // through a field here.
                P(option.r());
            }
            else if (option.x("enablestreamingencryption"))
            {
                if (option.O())
                    return (string)ObjectHelper.U<object, object>("", IsStreamingEncryptionEnabled(), 283, 266);
                SetStreamingEncryptionEnabled(option.r());
            }
            else if (option.x("aesgenerateuniquekeys"))
            {
                if (option.O())
                    return (string)ObjectHelper.U<object, object>("", GetAesGenerateUniqueKeys(), 844, 861);
                SetAesGenerateUniqueKeys(option.r());
            }
            else if (option.x("ignoreversion"))
            {
                if (option.O())
                    return (string)ObjectHelper.U<object, object>("", options.E, 517, 532);
                // Stored in options.E, which ReadArchive passes to every ArchiveReader it
                // constructs, so it only affects archives read afterwards.
                options.E = option.r();
            }
            else if (option.x("Files.CompressionLevel"))
            {
                // The item at option.L() is cast to FileEntryOptions. Every item in V must
                // therefore be of that type, which AppendNewEntry ensures.
                if (option.O() && option.L() < base.V.x())
                    return (string)((FileEntryOptions)base.V.r(option.L())).F();
                ((FileEntryOptions)base.V.r(option.L())).v(option.d());
            }
            else if (option.x("Files.Salt"))
            {
                // The salt is read from the entry's Sj and passed through CryptoUtil.N and MU. A
                // new salt comes from option.e through Mr and v and is stored with ff. Both
                // directions pass 8 to CryptoUtil.
                if (option.O() && option.L() < base.V.x())
                    return (string)CryptoUtil.MU(CryptoUtil.N(8, (byte[])((FileEntryOptions)base.V.r(option.L())).Sj()));
                byte[] salt = CryptoUtil.v(8, CryptoUtil.Mr(option.e())) as byte[];
                ((FileEntryOptions)base.V.r(option.L())).ff(salt);
            }
            else if (option.x("UseFileModifiedByte"))
            {
                // CreateEntry checks options.Y for encrypted entries whose encryption value is 0.
                // When it is true, CreateEntry sets entry.v(true) instead of calling
                // ComputeChecksum, which avoids an extra full read of the source.
                if (option.O())
                    return (string)ObjectHelper.U<object, object>("", options.Y, 213, 196);
                options.Y = option.r();
            }
            else if (option.x("InheritPermissions"))
            {
                // Writes the field directly, with the same effect as SetInheritPermissions.
                if (option.O())
                    return (string)ObjectHelper.U<object, object>("", inheritPermissions, 1006, 1023);
                inheritPermissions = option.r();
            }
            else if (option.x("CompressionMethod"))
            {
                if (option.O())
                    return (string)ObjectHelper.U<object, object>("", GetCompressionMethod(), 570, 555);
                SetCompressionMethod(option.d());
            }
            else if (option.x("SubAllocSize"))
            {
                if (option.O())
                    return (string)ObjectHelper.U<object, object>("", GetSubAllocSize(), 110, 127);
                SetSubAllocSize(option.d());
            }
            else if (option.x("MaximumModelOrder"))
            {
                if (option.O())
                    return (string)ObjectHelper.U<object, object>("", GetMaximumModelOrder(), 1016, 1001);
                SetMaximumModelOrder(option.d());
            }
            else if (option.x("BlockSize"))
            {
                // Uses string.Concat rather than ObjectHelper.U. The value reaches Bzip2Compressor
                // in CreateCompressor; the default is 9.
                if (option.O())
                    return string.Concat("", options.B);
                options.B = option.d();
            }
            else
            {
                return base.ApplyOption(option);
            }
            return "";
        }

        #endregion

        #region Constructors

        /// <summary>
        /// lockingObject goes to the base constructor. The defaults are no password, stored method
        /// (0), sub-allocation 64, model order 16 and block size 9.
        /// </summary>
        public ArchiveFile(object callback, object lockingObject)
            : base(lockingObject)
        {
            options = new SettingsStore.ArchiveOptions();
            options.L = null;
            comment = "";
            markAsText = false;
            streamingEncryption = false;
            aesGenerateUniqueKeys = false;
            options.E = false;
            options.Y = false;
            inheritPermissions = false;
            options.u = "";
            compressionLevel = 0;
            startingOffset = 0L;
            compressionMethod = 0;
            options.k = 64;
            maximumModelOrder = 16;
            options.B = 9;

            // The callback is kept as base.M only when it implements IPasswordCallback.
            // AppendToArchive passes M on to its helper instance, and PromptForPassword depends on
            // it.
            if (callback is IPasswordCallback)
                base.M = (IPasswordCallback)callback;
        }

        #endregion

        #region Checksum Functions

        /// <summary>
        /// Reads the whole source in blocks of ComponentBase.wg, stopping when S returns -1, and
        /// feeds each block to a ChecksumCalculator. It returns the calculator's b() value.
        /// </summary>
        private long ComputeChecksum(string fileName, SeekableStream stream)
        {
            long entryCrc;

            byte[] buffer;
            int n;

            if (stream == null)
            {
                // With no stream, the file is opened here and closed with W once the loop ends, so
                // the caller's later copy opens it again.
                var input = new FileReadStream(fileName);
                buffer = new byte[ComponentBase.wg];
                n = 0;
                var crc32 = new ChecksumCalculator();
                while ((n = input.S(buffer, 0, ComponentBase.wg)) != -1)
                {
                    crc32.c(buffer, 0, n);
                }
                input.W();
                entryCrc = crc32.b();
            }
            else
            {
                // total counts every byte consumed; for example, reads of 4096 and 1000 bytes give
                // 5096.
                long total = 0L;

                buffer = new byte[ComponentBase.wg];
                n = 0;
                var crc32 = new ChecksumCalculator();
                while ((n = stream.S(buffer, 0, ComponentBase.wg)) != -1)
                {
                    total += n;
                    crc32.c(buffer, 0, n);
                }

                // The negated total, -5096 in that example, goes to stream.Y before the V check.
                // CreateEntry reads the same entryStream again after this method returns.
                stream.Y(-total);

                if (!stream.V())
                    throw new ArchiveException(106, "The input stream does not support seeking. Please use a stream that supports seeking.");

                entryCrc = crc32.b();
            }
            return entryCrc;
        }

        #endregion

        #region Private/internal methods

        /// <summary>
        /// Builds one EntryRecord, registers it with saver.cE, copies the source into saver.u block
        /// by block, and finishes with saver.co. It returns null if wa is set during the copy,
        /// without calling co. Callers must only use the result when wa is false.
        /// </summary>
        public EntryRecord CreateEntry(string archiveName, string fileToAdd, int level, string directoryPathInArchive, SeekableStream entryStream, long lastModified, ArchiveWriterBase saver, int encryption, string entryPassword, bool uniqueKeys, int entryCompression, byte[] salt)
        {
            // Selects the FileArchiveWriter or ArchiveWriter case, in which the copy loop calls h
            // after every block.
            bool isStreaming = saver is FileArchiveWriter || saver is ArchiveWriter;

            var entry = new EntryRecord(archiveName);

            // The lastModified argument is used only for stream sources; file sources take their
            // time from FileHelper(fileToAdd).O().
            if (entryStream != null)
            {
                entry.fx(lastModified);
            }
            else
            {
                entry.fx(new FileHelper(fileToAdd).O());
            }

            entry.fA(level);
            entry.fO(directoryPathInArchive);
            entry.fh(GetMarkAsText());
            // When Tj(fileToAdd) holds, the record gets method 0, value 10 and zero for B and L,
            // is registered, and is returned without any data being copied or encryption being
            // set.
            if (Tj(fileToAdd))
            {
                entry.p(0);
                entry.fv(10);
                entry.B(0L);
                entry.L(0L);
                saver.cE(entry);
                return entry;
            }

            // A negative level means "use the component default", so -1 becomes wk. A resulting 0
            // forces method 0 and value 10 whatever compressionMethod says.
            if (entryCompression < 0)
            {
                entryCompression = wk;
            }
            entry.r(entryCompression);

            if (entryCompression == 0)
            {
                entry.p(0);
                entry.fv(10);
            }
            else
            {
                // Methods 0, 1 and 2 map to record method values 8, 98 and 12. Only method 0
                // passes the level on, through saver.cn.
                switch (this.compressionMethod)
                {
                    case 0:
                        entry.p(8);
                        saver.cn(entryCompression);
                        break;

                    case 1:
                        entry.p(98);
                        break;

                    case 2:
                        entry.p(12);
                        break;
                }
            }

            // Encryption is set up unless both options.u and entryPassword match "". When
            // options.u matches "", the per-entry password, uniqueKeys and encryption arguments
            // are used. Otherwise options.u, aesGenerateUniqueKeys and compressionLevel take their
            // place.
            if (!(StringHelper.p<string, string>(options.u, "", 471, 501) && StringHelper.p<string, string>(entryPassword, "", 384, 418)))
            {
                entry.fk(((ComponentBase)this).c);
                entry.ff(StringHelper.p<string, string>(options.u, "", 38, 4) ? entryPassword : options.u);
                entry.x(true);
                entry.J(StringHelper.p<string, string>(options.u, "", 927, 957) ? uniqueKeys : aesGenerateUniqueKeys);
                entry.C(salt);
                encryption = StringHelper.p<string, string>(options.u, "", 348, 382) ? encryption : this.compressionLevel;
                // An encryption value of 0 needs a checksum before the data is written. It is
                // computed here by reading the source once in full, unless options.Y selects the
                // v(true) flag instead. Non-zero values go to entry.s.
                if (encryption == 0)
                {
                    if (!options.Y)
                        entry.O(this.ComputeChecksum(fileToAdd, entryStream));
                    else
                        entry.v(true);
                }
                else
                {
                    entry.s(encryption);
                }
            }

            // A stream longer than SizeLimits.aoy, or a file at fileToAdd larger than that, sets
            // k(true). This happens before cE, so the flag is in place when the record is
            // registered.
            if (entryStream != null && entryStream.X() > SizeLimits.aoy)
            {
                entry.k(true);
            }
            else if (!(new FileHelper(fileToAdd).b_ <= SizeLimits.aoy))
            {
                entry.k(true);
            }

            // cE must come before the first saver.u call and co after the last.
            saver.cE(entry);

            // A file source is opened only at this point. The finally block closes whichever
            // stream was used, even when a write throws.
            if (entryStream == null)
            {
                entryStream = new FileReadStream(fileToAdd);
            }

            var buffer = new byte[ComponentBase.wg];
            int n = 0;

            try
            {
                // The loop stops at end of data or at cancellation. The base counter s is not
                // reset here, so it accumulates across entries and h and WriteChunk receive a
                // running total for the whole archive.
                while ((n = entryStream.S(buffer, 0, ComponentBase.wg)) != -1 && !wa)
                {
                    ((ComponentBase)this).s += n;

                    if (isStreaming)
                    {
                        h(null, 0, wm, ((ComponentBase)this).s);
                    }

                    saver.u(buffer, 0, n);
                    this.q(0);
                }
            }
            finally
            {
                entryStream.W();
            }

            // Returning null before co leaves the entry unfinished. WriteEntry and AppendToArchive
            // check wa before using the result.
            if (wa)
            {
                return null;
            }

            saver.co();
            return entry;
        }

        /// <summary>
        /// skip starts as x(path, i), and j(i, skip) may change it through the one-element array,
        /// which works as an out parameter. If it stays false, the entry is written and the
        /// record's N, y and O values are copied back into item i.
        /// </summary>
        protected internal virtual void WriteEntry(int i, ArchiveWriterBase saver)
        {
            bool[] skip = new bool[1];
            skip[0] = this.x(((EntryInfo)base.V.O(i)).y(), i);
            j(i, skip);
            if (!skip[0])
            {
                // Only an item with no stream from Sb and for which Tj holds on its path gets p
                // set from C before the write.
                bool hasSource = ((EntryInfo)base.V.O(i)).Sb() != null || !Tj(((EntryInfo)base.V.O(i)).y());
                if (!hasSource)
                {
                    int m = this.C(new FileHelper(((EntryInfo)base.V.O(i)).y()), true);
                    ((EntryInfo)base.V.O(i)).p(m);
                }

                int n = ((EntryInfo)base.V.O(i)).w();
                EntryRecord e = CreateEntry(((EntryInfo)base.V.O(i)).r(), ((EntryInfo)base.V.O(i)).y(), n, ((EntryInfo)base.V.O(i)).x(),
                         ((EntryInfo)base.V.O(i)).Sb(), DateHelper.I(((EntryInfo)base.V.O(i)).e()),
                         saver, ((EntryInfo)base.V.O(i)).SC(), ((EntryInfo)base.V.O(i)).SV(), ((EntryInfo)base.V.r(i)).C(), ((EntryInfo)base.V.r(i)).F(), ((EntryInfo)base.V.r(i)).Sj());

                // Copying values back and calling k(i) are skipped on cancellation, because
                // CreateEntry may have returned null.
                if (!wa)
                {
                    ((EntryInfo)base.V.r(i)).L(e.N());
                    ((EntryInfo)base.V.O(i)).O(e.y());
                    ((EntryInfo)base.V.O(i)).x(e.O());
                    ((ComponentBase)this).k(i);
                }
            }
        }

        /// <summary>
        /// Scans V linearly and compares each item's r() with archiveName through StringHelper.p.
        /// AppendToArchive calls this once per candidate entry.
        /// </summary>
        public bool HasEntryNamed(string archiveName)
        {
            for (int i = 0; i < base.V.x(); i++)
            {
                if (StringHelper.p<string, string>(((EntryInfo)base.V.O(i)).r(), archiveName, 426, 392))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs a chain of checks before touching the file: busy state, then options.L, then we,
        /// then wm through PpmdCompressor.L, then FileHelper(wm).J(). Failing checks call w with
        /// code 121 or 119.
        /// </summary>
        public void AppendToArchive()
        {
            if (base.k())
            {
                w(125, "Component is busy.");
            }

            if (!(options.L == null || options.L.Length == 0))
                w(121, "Append not supported for in-memory archives.");
            else if (we != null)
                w(121, "Append not supported for streamed archives.");
            else if (PpmdCompressor.L<string>(wm, 632, 619) == 0)
                w(121, "Append not supported for in-memory archives.");
            else if (!new FileHelper(wm).J())
                w(119, "A valid archive filename must be specified.");

            bool thisSaveOperationFinished = false;
            try
            {
                try
                {
                    // zip1 is a separate instance that shares the password callback and archive
                    // file name. Its LoadEntries fills zip1.V from the existing archive, so
                    // existing names can be checked without replacing this.V.
                    ArchiveFile zip1 = new ArchiveFile(base.M, new object());

                    zip1.F(N());
                    zip1.SetArchiveFile(((ComponentBase)this).x());

                    if (base.k())
                        w(125, "Component is busy.");

                    // If vz is 1 and archive.N() is false, the open archive is closed before it is
                    // replaced. Both branches then open an ArchiveWriter on wm and load its
                    // existing entries into zip1.
                    if (vz == 1 && !archive.N())
                    {
                        this.CloseArchive();
                        archive = new ArchiveWriter(wm, CreateCompressor(), ((ComponentBase)this).c, base.M);
                        zip1.LoadEntries(archive);
                    }
                    else
                    {
                        vz = 1;
                        archive = new ArchiveWriter(wm, CreateCompressor(), ((ComponentBase)this).c, base.M);
                        zip1.LoadEntries(archive);
                    }

                    // An entry becomes a candidate only if base.p(i) is false, x(path, i) is false
                    // and its name is not already in the archive. Duplicate names are reported
                    // through Q with code 133 and are not added.
                    bool[] append = new bool[base.V.x()];
                    int n = 0;
                    for (int i = 0; i < base.V.x(); i++)
                    {
                        append[i] = false;
                        if (!base.p(i))
                        {
                            var e = (EntryInfo)base.V.O(i);

                            if (!this.x(e.y(), i))
                            {
                                if (!zip1.HasEntryNamed(e.r()))
                                {
                                    append[i] = true;
                                    n++;
                                }
                                else
                                {
                                    Q("File already exists in the archive.", 133, i, e.r());
                                }
                            }
                        }
                    }

                    // Nothing is written when n is 0. The file is then only closed and reread.
                    if (n > 0)
                    {
                        ((ArchiveWriter)archive).cV(GetComment());

                        // The current file size plus wl is compared with SizeLimits.aoy; exceeding
                        // it sets cj(true) on the writer.
                        if (!(new FileHelper(wm).b_ + wl <= SizeLimits.aoy)) ((ArchiveWriter)archive).cj(true);

                        // The entries already in the archive plus the new ones are compared with the
                        // 65534 limit.
                        if (!(zip1.V.x() + n <= 65534)) ((ArchiveWriter)archive).cj(true);

                        // For example, 65530 existing entries plus 5 new ones gives 65535, which
                        // is over the limit and sets cj(true). Each candidate can still be vetoed
                        // by j before CreateEntry, and new entries are given "" as their directory
                        // path.
                        vz = 2;
                        for (int j = 0; j < base.V.x(); j++)
                        {
                            if (append[j])
                            {
                                var skip = new bool[1];
                                this.j(j, skip);
                                if (skip[0])
                                {
                                    continue;
                                }

                                var e = (EntryInfo)base.V.O(j);

                                int n1 = e.w();
                                CreateEntry(e.r(), e.y(), n1, "",
                                            e.Sb(), DateHelper.I(e.e()),
                                            (ArchiveWriterBase)(ArchiveWriter)archive, e.SC(), e.SV(), e.C(),
                                            e.F(), e.Sj());

                                if (!wa) ((ComponentBase)this).k(j);
                            }
                        }

                        // A cancelled append ends with L on the writer; otherwise cD finishes it.
                        if (wa)
                        {
                            ((ArchiveWriter)archive).L();
                        }
                        else
                        {
                            ((ArchiveWriter)archive).cD();
                        }
                    }

                    // After a successful close, ReadArchive reloads V from the updated file. It is
                    // skipped on cancellation, and wa is cleared so the next operation starts
                    // uncancelled.
                    CloseArchive();
                    thisSaveOperationFinished = true;

                    vz = 0;
                    if (!wa)
                        ReadArchive();

                    wa = false;
                }
                catch (System.IO.IOException e3)
                {
                    this.L(e3);
                }
            }
            finally
            {
                // vz is reset unless it is 1, which ReadArchive sets. The archive is closed again
                // only when the normal path did not reach its own close, and errors from that
                // close go to L.
                if (vz != 1)
                    vz = 0;

                if (!thisSaveOperationFinished)
                {
                    try
                    {
                        CloseArchive();
                    }
                    catch (System.IO.IOException e4)
                    {
                        this.L(e4);
                    }
                }
            }
        }

        /// <summary>
        /// Refuses in-memory archives with code 122. ReadArchive runs first, so V and archive
        /// reflect the file. archive.B then starts the update, and the flags built below go to
        /// archive.r together with this as progress target.
        /// </summary>
        public void DeleteEntries(string fileSpec)
        {
            if (base.k())
            {
                w(125, "Component is busy.");
            }

            if (!(options.L == null || options.L.Length == 0))
            {
                w(122, "Delete not supported for in-memory archives.");
            }

            try
            {
                ReadArchive();

                archive.B();

                vz = 2;

                var removeThisEntry = new bool[base.V.x()];

                for (int i = 0; i < base.V.x(); i++)
                {
                    // An entry is removed only if its name matches fileSpec and does not match wo,
                    // so an entry that matches both is kept.
                    removeThisEntry[i] = this.C(((EntryInfo)base.V.O(i)).r(), fileSpec, false) && !this.C(((EntryInfo)base.V.O(i)).r(), wo, false);
                }

                archive.r(removeThisEntry, this);
                // Sets vz back to 1 and rereads, unless cancelled, so V no longer lists the
                // removed entries.
                vz = 1;

                if (!wa)
                {
                    ReadArchive();
                }

                wa = false;
            }
            catch (System.IO.IOException e3)
            {
                vz = 0;
                this.L(e3);
            }
        }

        /// <summary>
        /// Works like DeleteEntries, but also passes archive.h a list taken from each item's Sr(),
        /// or the item itself when Sr throws.
        /// </summary>
        public void DeleteEntriesFromList(string fileSpec)
        {
            if (base.k())
            {
                w(125, "Component is busy.");
            }

            if (!(options.L == null || options.L.Length == 0))
            {
                w(122, "Delete not supported for in-memory archives.");
            }

            try
            {
                // The list is collected before ReadArchive, because ReadArchive's LoadEntries puts
                // fresh FileEntryOptions items into V.
                var nodesToRemove = new EntryList();
                for (int i = 0; i < base.V.x(); i++)
                {
                    try
                    {
                        ListHelper.p<object, ArrayList>(nodesToRemove, ((EntryInfo)base.V.r(i)).Sr(), 643, 746);
                    }
                    catch (System.Exception)
                    {
                        ListHelper.p<object, ArrayList>(nodesToRemove, (EntryInfo)base.V.r(i), 611, 522);
                    }
                }

                ReadArchive();

                archive.B();

                vz = 2;

                var removeThisEntry = new bool[base.V.x()];

                for (int i = 0; i < base.V.x(); i++)
                {
                    removeThisEntry[i] = this.C(((EntryInfo)base.V.O(i)).r(), fileSpec, false) && !this.C(((EntryInfo)base.V.O(i)).r(), wo, false);
                }

                archive.h(removeThisEntry, nodesToRemove, this);
                vz = 1;

                if (!wa)
                {
                    ReadArchive();
                }

                wa = false;
            }
            catch (System.IO.IOException e3)
            {
                vz = 0;
                this.L(e3);
            }
        }


        /// <summary>
        /// ReadArchive takes we before any file name or in-memory bytes, and AppendToArchive
        /// refuses to run while it is set.
        /// </summary>
        public void SetInputStream(SeekableStream stream)
        {
            this.we = stream;
        }


        /// <summary>
        /// When wd is set, WriteArchive writes to it instead of wm, and calls saver.W afterwards
        /// only if the base flag wc is set.
        /// </summary>
        public void SetOutputStream(SeekableStream stream)
        {
            this.wd = stream;
        }

        /// <summary>
        /// Returns a new compressor on each call, built from the current settings. Unknown method
        /// values fall back to StoredCompressor, just like method 0.
        /// </summary>
        public Compressor CreateCompressor()
        {
            switch (this.compressionMethod)
            {
                case 0:
                    return new StoredCompressor();

                case 1:
                    return new PpmdCompressor(this.GetMaximumModelOrder(), this.GetSubAllocSize());

                case 2:
                    return new Bzip2Compressor(options.B);

                default:
                    return new StoredCompressor();
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns at once when l() is false. Otherwise it picks a writer, applies the offset,
        /// comment and limit flags, writes every item flagged in base.g, and ends with cD unless
        /// cancelled.
        /// </summary>
        public override void WriteArchive()
        {
            ArchiveWriterBase saver = null;
            try
            {
                if (!l())
                {
                    return;
                }

                vz = 2;
                // file is null when wm matches "".
                FileHelper file = StringHelper.p<string, string>(wm, "", 1003, 969) ? null : new FileHelper(wm);
                Compressor compressor = CreateCompressor();
                // With Y set, the writer gets this instance as progress target. The writer is
                // built over wd, a null stream or ByteTables(file). Without Y, wd gives a
                // StreamArchiveWriter with no progress target and a file gives a FileArchiveWriter
                // opened with "rw".
                if (((ComponentBase)this).Y && wd != null)
                {
                    saver = new StreamArchiveWriter(wd, compressor, ((ComponentBase)this).c, (IArchiveProgress)this);
                }
                else if (wd != null)
                {
                    saver = new StreamArchiveWriter(wd, compressor, ((ComponentBase)this).c, (IArchiveProgress)null);
                }
                else if (((ComponentBase)this).Y && file == null)
                {
                    saver = new StreamArchiveWriter((SeekableStream)null, compressor, ((ComponentBase)this).c, (IArchiveProgress)this);
                }
                else if (((ComponentBase)this).Y)
                {
                    saver = new StreamArchiveWriter((SeekableStream)new ByteTables(file), compressor, ((ComponentBase)this).c, (IArchiveProgress)this);
                }
                else
                {
                    saver = new FileArchiveWriter(new FileStreamOpener(file, "rw"), compressor, ((ComponentBase)this).c);
                }

                saver.cX(this.GetSize());
                saver.cf(true);
                saver.cV(comment);
                // Here the count test uses "< 65534", so exactly 65534 entries already sets
                // cj(true).
                if (!(wl <= SizeLimits.aoy))
                {
                    saver.cj(true);
                }
                if (!(base.V.x() < 65534))
                {
                    saver.cj(true);
                }

                // Applies when a password is set and output goes to a stream, either Y set or wd
                // present. In that case streamingEncryption must be enabled, otherwise w is called
                // with code 106.
                if (!(StringHelper.p<string, string>(options.u, "", 841, 875) || !((ComponentBase)this).Y && wd == null))
                {
                    if (!streamingEncryption)
                    {
                        w(106, "Streaming not supported while encrypting zip files.");
                    }
                }

                for (int i = 0; i < base.V.x(); i++)
                {
                    if (base.g[i] && !wa)
                    {
                        this.WriteEntry(i, saver);
                    }
                }

                if (!wa)
                {
                    saver.cD();
                }

                // saver.W runs unless a caller-supplied wd must stay open, which is the case when
                // wd is set and wc is false.
                if (!(wd != null && !wc))
                {
                    saver.W();
                }
            }
            catch (System.Exception e)
            {
                // Closing after a failure follows the same wd/wc rule and ignores errors, so the
                // original exception is the one handled below.
                try
                {
                    if (!(wd != null && !wc || saver == null))
                    {
                        saver.W();
                    }
                }
                catch (System.Exception)
                {
                }

                // IOExceptions go to L and ArchiveExceptions are rethrown unchanged. Any other
                // exception is wrapped in an ArchiveException with code ErrorCatalog.W and a
                // message built from its type name and text.
                vz = 0;
                if (e is System.IO.IOException)
                {
                    this.L((System.IO.IOException)e);
                }
                else
                {
                    if (e is ArchiveException)
                    {
                        throw;
                    }
                    string typeName = (string)BlockCipherTransform.GetMemberName<MemberInfo>(ExceptionHelper.W<System.Exception>(e, 586, 'ș'), 21, 'r');
                    string message = (string)StringJoiner.V<string, string, string, string>("Unknown exception type (", typeName, "): ", ArchiveException.p(e), 'Ò', 180);
                    throw new ArchiveException(ErrorCatalog.W, message);
                }
            }

            // After a cancelled write with no output stream, FileHelper(wm).a() is called with
            // errors ignored. ResetState then clears the password, comment, text flag and offset.
            vz = 0;
            if (wa)
            {
                try
                {
                    if (wd == null)
                        new FileHelper(wm).a();
                }
                catch (System.Exception)
                {
                }
                ResetState();
            }
        }

        /// <summary>
        /// For each of reader.u records, AppendNewEntry adds an item and item i is filled from
        /// record i. U is set to Sq() only when the record's SV() is true, otherwise 0. The archive
        /// comment is taken from reader.T afterwards.
        /// </summary>
        private void LoadEntries(ArchiveReader reader)
        {
            ListGuard.v<ArrayList>(base.V, 606, 577);

            for (int i = 0; i < reader.u; i++)
            {
                EntryRecord e = reader.r(i);
                AppendNewEntry();
                ((EntryInfo)base.V.O(i)).m(DateHelper.x(e.Sg()));
                ((EntryInfo)base.V.O(i)).A(TextNormalizer.b<string>(H(e.w()), '\u00A0', 'á', 'ư', 489));
                ((EntryInfo)base.V.O(i)).B(TextNormalizer.b<string>(A(e.w()), '\u00A0', 'á', 'ż', 293));
                ((EntryInfo)base.V.O(i)).O(e.y());
                ((EntryInfo)base.V.O(i)).x(e.O());
                ((EntryInfo)base.V.O(i)).p(e.SK());
                ((EntryInfo)base.V.O(i)).r(e.SD());
                ((EntryInfo)base.V.O(i)).J(options.u);
                ((EntryInfo)base.V.O(i)).C(e.L());
                ((EntryInfo)base.V.O(i)).L(e.N());
                ((EntryInfo)base.V.O(i)).U(e.SV() ? e.Sq() : 0);
            }

            this.comment = reader.T;
        }


        /// <summary>
        /// Closes any previous archive first. The source is chosen in this order: we, then wm when
        /// options.L is null or empty, then options.L. An empty wm is reported with code 119.
        /// </summary>
        public override void ReadArchive()
        {
            if (base.k())
            {
                w(125, "Component is busy.");
            }

            vz = 1;

            try
            {
                if (archive != null)
                {
                    this.CloseArchive();
                }

                if (we != null)
                {
                    archive = new ArchiveReader(we, ((ComponentBase)this).c, base.M, options.E);
                }
                else if (!(options.L != null && options.L.Length != 0))
                {
                    if (StringHelper.p<string, string>(wm, "", 456, 490))
                        w(119, "A valid archive filename must be specified.");

                    archive = new ArchiveReader(wm, ((ComponentBase)this).c, base.M, options.E);
                }
                else
                {
                    archive = new ArchiveReader(options.L, ((ComponentBase)this).c, base.M, options.E);
                }

                LoadEntries(archive);

                // archive.w runs only after every entry has been loaded.
                archive.w();
            }
            catch (Exception e)
            {
                // On any failure, ListGuard.v and base O run on V before the exception is passed
                // to L.
                ListGuard.v<ArrayList>(base.V, 381, 354);
                ((ComponentBase)this).O();
                this.L(e);
            }
        }


        /// <summary>
        /// Does nothing when the item's SV() matches "". Otherwise the encoded password bytes go to
        /// the open archive through U.
        /// </summary>
        protected internal override void ApplyEntryPassword(int index)
        {
            string password = ((EntryInfo)base.V.r(index)).SV();
            if (!StringHelper.p<string, string>(password, "", 439, 405))
            {
                archive.U(EncodePassword(password));
            }
        }


        /// <summary>
        /// Needs archive to be set, for example by ReadArchive.
        /// </summary>
        protected internal override void BeginUpdate()
        {
            archive.B();
        }

        protected internal override void CompleteRead()
        {
            archive.w();
        }

        /// <summary>
        /// Has no null check; ReleaseArchive is the checked form.
        /// </summary>
        protected internal void CloseArchive()
        {
            archive.a();
        }


        /// <summary>
        /// For example, a record whose SK() is 17 gives 17 &amp; 16 = 16, so it takes the first
        /// branch: a directory under wn is created with pt when the path is non-empty and the base
        /// V flag is set, and code 113 is used if pt returns false. Other records go through k,
        /// followed by b on the path under wn when k succeeds.
        /// </summary>
        protected internal override void ExtractEntry(int index)
        {
            try
            {
                EntryRecord record = archive.r(index);
                if ((record.SK() & 16) != 0)
                {
                    if (PpmdCompressor.L<string>(((EntryInfo)base.V.O(index)).y(), 371, 352) > 0 && ((ComponentBase)this).V)
                    {
                        string directory = (string)PathHelper.a<string, string>(wn, ((EntryInfo)base.V.O(index)).y(), 503, 'ƒ');
                        if (!new FileHelper(directory).J())
                        {
                            bool created = new FileHelper(directory).pt();
                            if (!created)
                            {
                                w(113, "Failed to create necessary directories.");
                            }
                        }
                    }
                }
                else
                {
                    bool extracted = this.k(((EntryInfo)base.V.O(index)).y(), ((EntryInfo)base.V.O(index)).r(), archive.k(index), archive.r(index).Sg(), index);
                    if (extracted && !wa && ((ComponentBase)this).V && !StringHelper.p<string, string>(((EntryInfo)base.V.O(index)).y(), "", 351, 381))
                    {
                        this.b(new FileHelper((string)PathHelper.a<string, string>(wn, ((EntryInfo)base.V.O(index)).y(), 899, 'Ϧ')), ((EntryInfo)base.V.O(index)).w());
                    }
                }
            }
            catch (System.IO.IOException e3)
            {
                this.L(e3);
            }
            catch (ArchiveException e4)
            {
                // On code 105, the user is prompted for a password. An empty answer rethrows the
                // original exception. Otherwise the password is stored on the item, applied to the
                // archive, and the extraction retried recursively, so each further 105 prompts
                // again.
                if (e4.L() == 105)
                {
                    string[] password = new string[1];
                    password[0] = "";
                    PromptForPassword(index, password);
                    if (PpmdCompressor.L<string>(password[0], 470, 453) == 0)
                    {
                        throw;
                    }
                    ((EntryInfo)base.V.r(index)).J(password[0]);
                    ApplyEntryPassword(index);
                    ExtractEntry(index);
                }
                else
                {
                    throw;
                }
            }
        }

        protected internal override void ReleaseArchive()
        {
            if (archive != null)
            {
                CloseArchive();
            }
        }


        /// <summary>
        /// After the base reset, SetPassword("") also pushes the empty password to every item still
        /// in V.
        /// </summary>
        public override void ResetState()
        {
            base.ResetState();

            this.SetPassword("");
            this.SetComment("");
            this.SetMarkAsText(false);
            this.startingOffset = 0L;
        }


        /// <summary>
        /// The callback writes its answer into password[0]. Without an IPasswordCallback the array
        /// keeps the caller's "", which makes ExtractEntry rethrow.
        /// </summary>
        public void PromptForPassword(int index, string[] password)
        {
            bool subscribesToPasswordPrompt = base.M != null && base.M is IPasswordCallback;
            if (subscribesToPasswordPrompt)
            {
                ((IPasswordCallback)(object)base.M).G(index, password);
            }
        }

        /// <summary>
        /// Sets LastWriteTime only when c XOR iField equals 61, and otherwise has no effect; for
        /// example, c = 'A' (65) and iField = 124 give 61.
        /// </summary>
        internal static void SetLastWriteTime<T0>(T0 entryOrDir, DateTime aDateTime, char c, int iField)
            where T0 : FileSystemInfo
        {
            if ((c ^ iField) == 61)
            {
                entryOrDir.LastWriteTime = aDateTime;
            }
        }

        #endregion

    }
}
