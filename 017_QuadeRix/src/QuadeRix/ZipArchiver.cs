/*
 * Reads, extracts, appends to, deletes from and writes zip archives, using the per-entry item list
 * and the progress and error plumbing inherited from ArchiveExtractorBase. Settings live in fields
 * and can be reached through getter/setter pairs or by name through ApplyConfigProperty. Reset2
 * opens a ZipArchive2 from a stream, an in-memory buffer or a file path, and LoadEntries mirrors
 * its entries into TarHeader items at the same indices, which ProcessItem and OnItemStarting rely
 * on during extraction. Prepare builds a writer in Updater and runs UpdateEntry and WriteEntryData
 * for each flagged item. Append and the delete methods reopen the archive through
 * ArchiveFileWriter or Reader and reload items afterwards. OperationState is shared across all of
 * these and is moved between 0, 1 and 2 around each operation.
 */
using MelmeTro;

using QuadeRix;

using System;

namespace QuadeRix
{
    /// <summary>
    /// Acts as IChunkWriter2 so that a ZipStream built in Prepare with this object can route
    /// written chunks to ReportProgress through WriteChunk.
    /// </summary>
    internal class ZipArchiver : ArchiveExtractorBase, IChunkWriter2
    {
        /// <summary>
        /// Only aa is stored, and only when it implements IListSink; ac goes to the base
        /// constructor. The defaults matter downstream: compressionMethod 0 makes CreateCompressor
        /// pick Deflate, the sub-allocator size of 64 and model order of 16 feed the PPMd encoder,
        /// and the block size of 9 feeds the method-2 encoder. CloseArchiveAfterCompress true makes
        /// each Prepare call finish the archive.
        /// </summary>
        public ZipArchiver(object aa, object ac) : base(ac)
        {
            readBuffer = null;
            Comment = "";
            MarkAsText = false;
            EnableStreamingEncryption = false;
            this.GenerateUniqueAesKeys = false;
            isSetupDone = false;
            initialized = false;
            inheritPermissions = false;
            comment = "";
            options.DictionarySize = 0;
            totalSize = 0L;
            compressionMethod = 0;
            options.SubAllocatorSize = 64;
            maxModelOrder = 16;
            blockSize = 9;
            options.CloseArchiveAfterCompress = true;
            streamState = ZipArchiver.StreamIdle;
            Updater = null;
            if (aa is IListSink)
            {
                Listener = (IListSink)aa;
            }
        }

        /// <summary>
        /// Set by Reset2 to a ZipArchive2 for reading and replaced by an ArchiveFileWriter inside
        /// Append. CloseArchive calls CancelUpdate on it but keeps the reference.
        /// </summary>
        protected internal ZipArchive2 Reader;
        /// <summary>
        /// Archive-level comment. Prepare hands it to Updater and Append hands it to
        /// ArchiveFileWriter. LoadEntries overwrites it with the comment read from the archive.
        /// </summary>
        protected internal string Comment;
        /// <summary>
        /// MarkAsText reaches each entry through SetUtf8 in WriteEntryData. GenerateUniqueAesKeys
        /// is pushed into every item by its setter and becomes the data-descriptor flag when the
        /// lowercase comment field is non-empty.
        /// </summary>
        internal bool MarkAsText, EnableStreamingEncryption, GenerateUniqueAesKeys;
        private bool inheritPermissions;
        /// <summary>
        /// compressionMethod selects both the compressor (CreateCompressor) and the entry version
        /// (WriteEntryData). streamState holds StreamIdle or StreamOpen and tells Prepare whether
        /// Updater must be built again.
        /// </summary>
        private int compressionMethod, maxModelOrder, blockSize, streamState;
        /// <summary>
        /// Writer built by Prepare. It survives between Prepare calls only while
        /// CloseArchiveAfterCompress is false, and is set back to null once the archive is
        /// finished.
        /// </summary>
        internal IAuthCredentialSink Updater;
        private ZipArchiverOptions.CompressSettings options = new ZipArchiverOptions.CompressSettings();
        internal bool Dirty;
        internal bool Aborted;
        internal bool Cancelled;

        /// <summary>
        /// Passes the buffer, the count ad, the archive path and the running BytesDone to
        /// ReportProgress; the offset ac is not forwarded.
        /// </summary>
        public void WriteChunk(byte[] aa, int ac, int ad)
        {
            ReportProgress(aa, ad, ArchivePath, BytesDone);
        }
        /// <summary>
        /// Stores totalSize, which Prepare passes to Updater.SetOffset as the starting offset and
        /// which the "StartingOffset" property reads and writes.
        /// </summary>
        public void SetTotalSize(long aa)
        {
            totalSize = aa;
        }
        /// <summary>
        /// Returns totalSize, the value set by SetTotalSize or the "StartingOffset" property.
        /// </summary>
        public long GetArchivePath()
        {
            return totalSize;
        }
        /// <summary>
        /// Returns inheritPermissions; Append copies this value into the temporary archiver it uses
        /// to read the existing entries.
        /// </summary>
        public bool GetSigningCertificate()
        {
            return inheritPermissions;
        }
        public void SetInheritPermissions(bool aa)
        {
            inheritPermissions = aa;
        }
        internal bool IsStopped()
        {
            return HasFailed;
        }
        public string GetName()
        {
            return comment;
        }
        /// <summary>
        /// Stores a non-null value in the lowercase comment field and copies it into the link name
        /// of every item already loaded. Items created later by AddItem do not get it from here;
        /// LoadEntries copies the same field into each item it loads. A non-empty value switches
        /// WriteEntryData to its encryption path and makes Prepare reject streaming unless
        /// EnableStreamingEncryption is set.
        /// </summary>
        public virtual void IsWildcardDirectory(string aa)
        {
            comment = aa == null ? "" : aa;
            for (int i = 0; i < items.GetCount(); i++)
            {
                ((TarHeader)items.GetItem(i)).SetLinkName(comment);
            }
        }
        public bool GetCloseArchiveAfterCompress()
        {
            return options.CloseArchiveAfterCompress;
        }
        public void SetCloseArchiveAfterCompress(bool aa)
        {
            this.options.CloseArchiveAfterCompress = aa;
        }
        /// <summary>
        /// Returns compressionMethod, which is also exposed as the "CompressionMethod" property.
        /// </summary>
        public int ThrowPendingErrors()
        {
            return compressionMethod;
        }
        /// <summary>
        /// Sets compressionMethod. 0, 1 and 2 pick Deflate, PPMd and the blockSize-based encoder in
        /// CreateCompressor; any other value falls back to Deflate there.
        /// </summary>
        public void NotifyStatus(int aa)
        {
            compressionMethod = aa;
        }
        /// <summary>
        /// Returns the sub-allocator size that CreateCompressor passes to PpmdEncodeStream.
        /// </summary>
        public int GetAttachments()
        {
            return options.SubAllocatorSize;
        }
        public void SetSubAllocSize(int aa)
        {
            this.options.SubAllocatorSize = aa;
        }
        /// <summary>
        /// Returns maxModelOrder, the first argument CreateCompressor passes to PpmdEncodeStream.
        /// </summary>
        public int GetRecursive()
        {
            return maxModelOrder;
        }
        public void SetMaximumModelOrder(int aa)
        {
            maxModelOrder = aa;
        }
        /// <summary>
        /// Returns options.DictionarySize. When the lowercase comment field is non-empty,
        /// WriteEntryData uses it as the encryption method in place of the per-item value.
        /// </summary>
        public int IsStreamingEnabled()
        {
            return options.DictionarySize;
        }
        public void SetDictionarySize(int aa)
        {
            this.options.DictionarySize = aa;
        }
        public string GetSigningCertificate2()
        {
            return Comment;
        }
        /// <summary>
        ///   Specifies an optional comment to add to the zip file when creating or compressing.
        /// </summary>
        public void SetComment(string aa)
        {
            // Null becomes "", so Comment never holds null after this setter.
            if (aa == null)
            {
                aa = "";
            }
            Comment = aa;
        }
        /// <summary>
        /// The as-cast yields null when items is not an ElementList.
        /// </summary>
        public ElementList ThrowUnspecifiedError()
        {
            return this.items as ElementList;
        }

        /// <summary>
        /// Every item is later cast to TarHeader, so items must only be added as TarHeader
        /// instances.
        /// </summary>
        protected internal override void AddItem()
        {
            items.Add(new TarHeader());
        }
        /// <summary>
        /// Turns a password string into bytes for Reader.SetPassword. An empty password gives an
        /// empty array; otherwise the default encoding is used when EncodingName is "", or the
        /// named charset when it is not.
        /// </summary>
        byte[] EncodePassword(string aa)
        {
            if (aa == "")
            {
                return new byte[0];
            }
            else
            {
                if (EncodingName == "")
                {
                    return EncodingHelper.EncodeDefault(aa);
                }
                else
                {
                    return EncodingHelper.EncodeWithCharset(aa, EncodingName);
                }
            }
        }
        public void SetMarkAsText(bool aa)
        {
            MarkAsText = aa;
        }
        public bool GetCompressionLevel()
        {
            return MarkAsText;
        }
        public void SetEnableStreamingEncryption(bool aa)
        {
            EnableStreamingEncryption = aa;
        }
        public bool GetHashAlgorithm()
        {
            return EnableStreamingEncryption;
        }
        /// <summary>
        /// Besides storing the flag, applies it to each item currently in the list through
        /// SetDirectory; items added afterwards are not updated.
        /// </summary>
        public void SetGenerateUniqueAesKeys(bool aa)
        {
            this.GenerateUniqueAesKeys = aa;
            for (int i = 0; i < this.items.GetCount(); i++)
            {
                ((TarHeader)this.items.GetItem(i)).SetDirectory(aa);
            }
        }
        public bool GetGenerateUniqueAesKeys()
        {
            return this.GenerateUniqueAesKeys;
        }
        /// <summary>
        /// Clears readBuffer so that Reset2, which prefers a non-empty buffer over the path, opens
        /// the newly given file.
        /// </summary>
        public override void SetArchivePath(string aa)
        {
            base.SetArchivePath(aa);
            readBuffer = null;
        }
        /// <summary>
        /// In-memory zip archive buffer - simply pass a copy of what you have as a zip archive to this property
        /// </summary>
        public void SetInMemoryArchive(byte[] aa)
        {
            // Refused with code 125 while the component is busy; any current operation is finished
            // before the buffer is installed.
            if (((ArchiveOperation)this).IsDeliveryMode())
            {
                ThrowError(125, "Component is busy.");
            }

            try
            {
                IsDeliveryMode();
                FinishOperation();

                // The array reference itself is stored. ArchivePath is cleared so that the path no
                // longer takes part in Reset2's source choice.
                readBuffer = aa;

                ArchivePath = "";
            }
            catch (System.IO.IOException ex)
            {
                ThrowWrappedError(ex);
            }
        }
        /// <summary>
        /// Routes through SetInMemoryArchive, so the busy check, the operation finish and the path
        /// clearing apply here too.
        /// </summary>
        public void LoadInMemoryArchive(byte[] aa, int ac, int ad)
        {
            this.SetInMemoryArchive(EncodingHelper.SliceBytes(aa, ac, ad));
        }
        public byte[] GetInMemoryArchive()
        {
            // Never returns null; an unset buffer gives SessionBase.emptyBytes.
            return readBuffer == null ? SessionBase.emptyBytes : readBuffer;
        }

        /// <summary>
        /// Handles named settings. On a value request, each branch returns the current value
        /// through string.Concat, so booleans come back as "True" or "False" and integers as
        /// decimal text. Otherwise the branch parses and stores the new value and falls through to
        /// return "". For example, a read of "BlockSize" right after construction returns "9".
        /// Unknown names go to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet aa)
        {
            if (aa.Is("StartingOffset"))
            {
                if (aa.IsValueRequest())
                {
                    return string.Concat("", GetArchivePath());
                }
                SetTotalSize(aa.AsLong());
            }
            else if (aa.Is("markastext"))
            {
                if (aa.IsValueRequest())
                {
                    return string.Concat("", this.GetCompressionLevel());
                }
                SetMarkAsText(aa.AsBool());
            }
            else if (aa.Is("writetoprogressevent"))
            {
                if (aa.IsValueRequest())
                {
                    // Reads and writes the base streaming flag, which Prepare uses to choose a
                    // ZipStream writer.
                    return string.Concat("", ((ArchiveOperation)this).IsStreamingEnabled());
                }
                this.SetStreamingEnabled(aa.AsBool());
            }
            else if (aa.Is("enablestreamingencryption"))
            {
                if (aa.IsValueRequest())
                {
                    return string.Concat("", GetHashAlgorithm());
                }
                SetEnableStreamingEncryption(aa.AsBool());
            }
            else if (aa.Is("aesgenerateuniquekeys"))
            {
                if (aa.IsValueRequest())
                {
                    return string.Concat("", this.GetGenerateUniqueAesKeys());
                }
                this.SetGenerateUniqueAesKeys(aa.AsBool());
            }
            else if (aa.Is("ignoreversion"))
            {
                if (aa.IsValueRequest())
                {
                    // Stored in isSetupDone, which Reset2 passes as the last argument to every
                    // ZipArchive2 it opens.
                    return string.Concat("", isSetupDone);
                }
                isSetupDone = aa.AsBool();
            }
            else if (aa.Is("Files.CompressionLevel"))
            {
                // Reads happen only for an index below the item count. The value stored through
                // SetOwnerId and read through GetOsMajorVersion is the one UpdateEntry and Append
                // pass as the compression level an to WriteEntryData, where a negative value falls
                // back to CompressionLevel.
                if (aa.IsValueRequest() && aa.AsIndex() < items.GetCount())
                {
                    return string.Concat("", ((TarHeader)items.GetItem(aa.AsIndex())).GetOsMajorVersion());
                }
                ((TarHeader)items.GetItem(aa.AsIndex())).SetOwnerId(aa.AsInt());
            }
            else if (aa.Is("Files.Salt"))
            {
                // The raw header is held as bytes. Reads pass it through ProcessWithMode(8, …) and
                // DecodePlatformText; writes pass the text through EncodePlatformText and
                // TransformWithKey(8, …). WriteEntryData receives this raw header as ao and stores
                // it with SetPasswordHash.
                if (aa.IsValueRequest() && aa.AsIndex() < items.GetCount())
                {
                    return EncodingHelper.DecodePlatformText(EncodingHelper.ProcessWithMode(8, (byte[])((TarHeader)items.GetItem(aa.AsIndex())).GetRawHeader()));
                }
                else
                {
                    ((TarHeader)items.GetItem(aa.AsIndex())).SetRawHeader(EncodingHelper.TransformWithKey(8, EncodingHelper.EncodePlatformText(aa.AsRawText())) as byte[]);
                }
            }
            else if (aa.Is("UseFileModifiedByte"))
            {
                if (aa.IsValueRequest())
                {
                    return string.Concat("", initialized);
                }
                // When set, WriteEntryData skips precomputing a CRC for encrypted entries whose
                // method is 0 and marks the entry locked instead.
                initialized = aa.AsBool();
            }
            else if (aa.Is("InheritPermissions"))
            {
                if (aa.IsValueRequest())
                {
                    return string.Concat("", inheritPermissions);
                }
                inheritPermissions = aa.AsBool();
            }
            else if (aa.Is("CompressionMethod"))
            {
                if (aa.IsValueRequest())
                {
                    return string.Concat("", ThrowPendingErrors());
                }
                NotifyStatus(aa.AsInt());
            }
            else if (aa.Is("SubAllocSize"))
            {
                if (aa.IsValueRequest())
                {
                    return string.Concat("", GetAttachments());
                }
                SetSubAllocSize(aa.AsInt());
            }
            else if (aa.Is("MaximumModelOrder"))
            {
                if (aa.IsValueRequest())
                {
                    return string.Concat("", GetRecursive());
                }
                SetMaximumModelOrder(aa.AsInt());
            }
            else if (aa.Is("BlockSize"))
            {
                if (aa.IsValueRequest())
                {
                    return string.Concat("", blockSize);
                }
                // Used only by CreateCompressor for compressionMethod 2.
                blockSize = aa.AsInt();
            }
            else if (aa.Is("CloseArchiveAfterCompress"))
            {
                if (aa.IsValueRequest())
                {
                    return string.Concat("", GetCloseArchiveAfterCompress());
                }
                this.SetCloseArchiveAfterCompress(aa.AsBool());
            }
            else
            {
                return base.ApplyConfigProperty(aa);
            }
            return "";
        }

        /// <summary>
        /// Computes the CRC before the data is written, for encrypted entries that need it up
        /// front. Without a stream it reads the file at path aa in BufferSize blocks. With a stream
        /// it counts the bytes read and then moves back by that count, so WriteEntryData can read
        /// the same data again. For example, a 100000-byte stream ends with SeekTo(-100000).
        /// Reading stops when ReadBlock returns -1.
        /// </summary>
        private long ComputeCrc(string aa, StreamWrapper ac)
        {
            long result;
            if (ac == null)
            {
                FileReadStream fileStream = new FileReadStream(aa);
                byte[] bytes = new byte[ArchiveOperation.BufferSize];
                int num;
                Crc32 crc = new Crc32();
                while ((num = fileStream.ReadBlock(bytes, 0, ArchiveOperation.BufferSize)) != -1)
                {
                    crc.Qg(bytes, 0, num);
                }
                fileStream.Flush();
                result = crc.JR();
            }
            else
            {
                long num2 = 0L;
                byte[] bytes = new byte[ArchiveOperation.BufferSize];
                int num;
                Crc32 crc = new Crc32();
                while ((num = ac.ReadBlock(bytes, 0, ArchiveOperation.BufferSize)) != -1)
                {
                    num2 += (long)num;
                    crc.Qg(bytes, 0, num);
                }
                // The seek happens before EnsureDirectory is checked. When that check fails, error
                // 106 reports a stream that cannot seek.
                ac.SeekTo(-num2);
                if (!ac.EnsureDirectory())
                {
                    throw new ConnectionException(106, "The input stream does not support seeking. Please use a stream that supports seeking.");
                }
                result = crc.JR();
            }
            return result;
        }
        /// <summary>
        /// Writes one entry to ah: builds the ArchiveEntry, picks storage or a compression version,
        /// sets encryption fields, then copies the data from af or from the file at ac. ai is the
        /// encryption method, aj the per-item password, al the per-item data-descriptor flag, an
        /// the level and ao the password hash. It returns null when HasFailed is set during the
        /// copy; callers check HasFailed before using the result.
        /// </summary>
        public ArchiveEntry WriteEntryData(string aa, string ac, int ad, string ae, StreamWrapper af, long ag, IAuthCredentialSink ah, int ai, string aj, bool al, int an, byte[] ao)
        {
            // ZipStream writers created by Prepare get this object as their IChunkWriter2, whose
            // WriteChunk calls ReportProgress; only for these two writer types does the copy loop
            // below report progress itself.
            bool flag = ah is ZipWriterAdapter || ah is ArchiveFileWriter;
            ArchiveEntry entry = new ArchiveEntry(aa);
            // A stream source takes its time from ag; a file source takes the file's last-modified
            // time.
            if (af != null)
            {
                entry.SetLastWriteTicks(ag);
            }
            else
            {
                entry.SetLastWriteTicks(new FileWrapper(ac).LastModifiedMillis());
            }
            entry.SetFlags(ad);
            entry.SetComment(ae);
            entry.SetUtf8(this.GetCompressionLevel());
            // When FileExists(ac) is true, the entry is written with version 0, attributes 10 and
            // zero sizes. No data is copied and CloseEntry is not called.
            if (FileExists(ac))
            {
                entry.SetVersion(0);
                entry.SetAttributes(10);
                entry.SetCompressedSize(0L);
                entry.SetUncompressedSize(0L);
                ah.PutEntry(entry);
            }
            else
            {
                if (an < 0)
                {
                    an = CompressionLevel;
                }
                entry.SetCompressionLevel(an);
                // Level 0 uses the same version 0 and attributes 10 as the branch above. Otherwise
                // the version follows compressionMethod in the same order CreateCompressor uses: 0
                // gives 8 and passes the level to the writer, 1 gives 98, and 2 gives 12.
                if (an == 0)
                {
                    entry.SetVersion(0);
                    entry.SetAttributes(10);
                }
                else
                {
                    switch (compressionMethod)
                    {
                        case 0:
                            entry.SetVersion(8);
                            ah.SetCompressionLevel(an);
                            break;
                        case 1:
                            entry.SetVersion(98);
                            break;
                        case 2:
                            entry.SetVersion(12);
                            break;
                    }
                }
                // The encryption path runs when either the archive-wide lowercase comment or the
                // item's aj is non-empty. The archive-wide value wins for the raw name, the
                // data-descriptor flag and the method. For example, with comment "" and aj
                // non-empty, the item's al and ai are used. A method of 0 needs a CRC first unless
                // UseFileModifiedByte is on.
                if (comment != "" || aj != "")
                {
                    entry.SetPassword(EncodingName);
                    entry.SetRawName(comment == "" ? aj : comment);
                    entry.SetModified(true);
                    entry.SetDataDescriptor(comment == "" ? al : this.GenerateUniqueAesKeys);
                    entry.SetPasswordHash(ao);
                    ai = ((comment == "") ? ai : options.DictionarySize);
                    if (ai == 0)
                    {
                        if (!initialized)
                        {
                            entry.SetCrc(ComputeCrc(ac, af));
                        }
                        else
                        {
                            entry.SetLocked(true);
                        }
                    }
                    else
                    {
                        entry.ApplyEncryptionMethod(ai);
                    }
                }
                // Entries whose source exceeds ZipConstants.Zip64Threshold are sealed. The
                // stream's base length is tested when there is a stream, with the file length at
                // ac as the other test.
                if (af != null && af.baseStream.Length > ZipConstants.Zip64Threshold)
                {
                    entry.SetSealed(true);
                }
                else
                {
                    if (new FileWrapper(ac).Length > ZipConstants.Zip64Threshold)
                    {
                        entry.SetSealed(true);
                    }
                }
                // The entry header is put before any data is read, so the data that follows
                // belongs to it.
                ah.PutEntry(entry);
                if (af == null)
                {
                    af = new FileReadStream(ac);
                }
                byte[] buffer = new byte[ArchiveOperation.BufferSize];
                int num;
                try
                {
                    // Each block adds to BytesDone before it is written. The loop also stops early
                    // once HasFailed is set, so an interrupted item writes only part of its data.
                    while ((num = af.ReadBlock(buffer, 0, ArchiveOperation.BufferSize)) != -1 && !HasFailed)
                    {
                        this.BytesDone += (long)num;
                        if (flag)
                        {
                            this.ReportProgress(null, 0, this.ArchivePath, this.BytesDone);
                        }
                        ah.WriteBlock(buffer, 0, num);
                        OnSocketTimeout(0);
                    }
                }
                finally
                {
                    // The source is flushed even when the writer throws.
                    af.Flush();
                }
                // On failure, CloseEntry is skipped and null is returned.
                if (HasFailed)
                {
                    return null;
                }
                ah.CloseEntry();
            }
            return entry;
        }
        /// <summary>
        /// Writes item aa through ac. ValidateSource gives the first skip decision, and QueryFlag
        /// gets the one-element array so it can change that decision.
        /// </summary>
        protected internal virtual void UpdateEntry(int aa, IAuthCredentialSink ac)
        {
            bool[] skip = new bool[]
            {
                ValidateSource(((TarHeader)items.GetAt(aa)).GetPath(), aa)
            };
            QueryFlag(aa, skip);
            if (!skip[0])
            {
                // Items with no content stream take their flags from the file's current attributes
                // when FileExists holds for their path.
                if (((TarHeader)items.GetAt(aa)).GetContentStream() == null && FileExists(((TarHeader)items.GetAt(aa)).GetPath()))
                {
                    int num = ComputeAttributeFlags(new FileWrapper(((TarHeader)items.GetAt(aa)).GetPath()), true);
                    ((TarHeader)items.GetAt(aa)).SetFlags(num);
                }
                int flags = ((TarHeader)items.GetAt(aa)).GetLookupText();
                ArchiveEntry entry = WriteEntryData(((TarHeader)items.GetAt(aa)).GetFileName(), ((TarHeader)items.GetAt(aa)).GetPath(), flags, ((TarHeader)items.GetAt(aa)).GetUserName(), ((TarHeader)items.GetAt(aa)).GetContentStream(), UnixTime.ToUnixMillis(((TarHeader)items.GetAt(aa)).GetSize()), ac, ((TarHeader)items.GetAt(aa)).GetGroupId(), ((TarHeader)items.GetAt(aa)).GetLinkName(), ((TarHeader)items.GetItem(aa)).IsDirectory(), ((TarHeader)items.GetItem(aa)).GetOsMajorVersion(), ((TarHeader)items.GetItem(aa)).GetRawHeader());
                // After a successful write, the CRC and sizes go back into the item using the same
                // fields LoadEntries fills (offset for CRC, mtime for compressed size, stored
                // length for uncompressed size), and the item is marked active.
                if (!HasFailed)
                {
                    ((TarHeader)items.GetItem(aa)).SetOffset(entry.GetCrc());
                    ((TarHeader)items.GetAt(aa)).SetMtime(entry.GetCompressedSize());
                    ((TarHeader)items.GetAt(aa)).SetStoredLength(entry.GetUncompressedSize());
                    ((TarHeader)items.GetAt(aa)).SetActive(true);
                    base.NotifyStatus(aa);
                }
            }
        }

        /// <summary>
        /// Linear scan with ordinal, case-sensitive string equality on item file names.
        /// </summary>
        public bool ContainsEntry(string aa)
        {
            for (int i = 0; i < this.items.GetCount(); i++)
            {
                if (((TarHeader)this.items.GetAt(i)).GetFileName() == aa)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Appends inactive items to an existing archive file. It fails with 121 when the archive
        /// comes from a non-empty in-memory buffer, an input stream or an empty path, and with 119
        /// when the file does not exist.
        /// </summary>
        public void Append()
        {
            if (((ArchiveOperation)this).IsDeliveryMode())
            {
                ThrowError(125, "Component is busy.");
            }
            if (readBuffer != null && readBuffer.Length != 0)
            {
                ThrowError(121, "Append not supported for in-memory archives.");
            }
            else
            {
                if (InputSource != null)
                {
                    ThrowError(121, "Append not supported for streamed archives.");
                }
                else
                {
                    if (this.ArchivePath.Length == 0)
                    {
                        ThrowError(121, "Append not supported for in-memory archives.");
                    }
                    else
                    {
                        if (!new FileWrapper(ArchivePath).Exists())
                        {
                            ThrowError(119, "A valid archive filename must be specified.");
                        }
                    }
                }
            }
            bool flag = false;
            try
            {
                try
                {
                    // A separate ZipArchiver is used only to load the entries already in the file,
                    // so name collisions can be found without touching this object's items.
                    ZipArchiver existing = new ZipArchiver(Listener, new object());
                    existing.SetInheritPermissions(this.GetSigningCertificate());
                    existing.SetOverwrite(base.GetCompressionLevel());
                    existing.SetArchivePath(((ArchiveOperation)this).GetArchivePath());
                    if (((ArchiveOperation)this).IsDeliveryMode())
                    {
                        ThrowError(125, "Component is busy.");
                    }
                    // When a read session is already open with no pending changes, it is closed
                    // first. Either way Reader becomes an ArchiveFileWriter on the same path with
                    // a fresh compressor, and the existing entries are loaded from it.
                    if (OperationState == 1 && !this.Reader.HasPendingChanges())
                    {
                        CloseArchive();
                        this.Reader = new ArchiveFileWriter(this.ArchivePath, this.CreateCompressor(), EncodingName, Listener);
                        existing.LoadEntries(this.Reader);
                    }
                    else
                    {
                        OperationState = 1;
                        this.Reader = new ArchiveFileWriter(this.ArchivePath, this.CreateCompressor(), EncodingName, Listener);
                        existing.LoadEntries(this.Reader);
                    }
                    // flagsUsed is indexed by item and marks what will be written. replaced is
                    // indexed by the Reader's entries and marks old entries to drop.
                    bool[] flagsUsed = new bool[this.items.GetCount()];
                    bool[] replaced = new bool[this.Reader.EntryCount];
                    bool hasReplacements = false;
                    int count = 0;
                    TotalSize = 0L;
                    BytesDone = 0L;
                    for (int i = 0; i < this.items.GetCount(); i++)
                    {
                        flagsUsed[i] = false;
                        // Items for which IntToString(i) is true are skipped. Active items, which
                        // are already in the archive, and items rejected by ValidateSource are
                        // skipped as well.
                        if (!base.IntToString(i))
                        {
                            TarHeader header = (TarHeader)this.items.GetAt(i);
                            if (!header.IsActive() && !ValidateSource(header.GetPath(), i))
                            {
                                bool add = false;
                                // A name not yet present is added. On a clash, QueryOverwrite may
                                // rename the item, which adds it under the new name, or confirm
                                // overwrite starting from ShouldOverwrite, which adds it and marks
                                // only the first old entry with that name for removal. Otherwise
                                // the item is reported with code 133.
                                if (!existing.ContainsEntry(header.GetFileName()))
                                {
                                    add = true;
                                }
                                else
                                {
                                    string text = header.GetFileName();
                                    string[] names = new string[]
                                    {
                                        text
                                    };
                                    bool[] decisions = new bool[]
                                    {
                                        ShouldOverwrite
                                    };
                                    this.QueryOverwrite(names, decisions);
                                    bool renamed = text != names[0];
                                    bool overwrite = decisions[0];
                                    if (renamed)
                                    {
                                        add = true;
                                        header.SetFileName(names[0]);
                                    }
                                    else
                                    {
                                        if (overwrite)
                                        {
                                            add = true;
                                            for (int j = 0; j < this.Reader.EntryCount; j++)
                                            {
                                                if (text == this.Reader.GetEntry(j).GetFileName())
                                                {
                                                    replaced[j] = true;
                                                    break;
                                                }
                                            }
                                            hasReplacements = true;
                                        }
                                    }
                                }
                                if (add)
                                {
                                    flagsUsed[i] = true;
                                    if (header.GetContentStream() != null)
                                    {
                                        // TotalSize sums the new data (stream length or stored
                                        // length) for the Zip64 test below.
                                        this.TotalSize += header.GetContentStream().baseStream.Length;
                                    }
                                    else
                                    {
                                        this.TotalSize += header.GetStoredLength();
                                    }
                                    count++;
                                }
                                else
                                {
                                    ReportFailure("File already exists in the archive.", 133, i, header.GetFileName());
                                }
                            }
                        }
                    }
                    // Marked old entries are removed before appending. The writer is then reopened
                    // so new entries go into the rewritten file.
                    if (hasReplacements)
                    {
                        OperationState = 2;
                        Reader.RemoveEntries(replaced, existing);
                        CloseArchive();
                        this.Reader = new ArchiveFileWriter(this.ArchivePath, this.CreateCompressor(), EncodingName, Listener);
                        OperationState = 1;
                    }
                    if (count > 0)
                    {
                        ((ArchiveFileWriter)this.Reader).SetComment(GetSigningCertificate2());
                        if (new FileWrapper(ArchivePath).Length + TotalSize > ZipConstants.Zip64Threshold)
                        {
                            ((ArchiveFileWriter)this.Reader).SetZip64(true);
                        }
                        // Zip64 is also forced by entry count; for example, 65000 existing entries
                        // plus 600 new ones gives 65600, which is above 65534.
                        if (existing.items.GetCount() + count > 65534)
                        {
                            ((ArchiveFileWriter)this.Reader).SetZip64(true);
                        }
                        OperationState = 2;
                        for (int i = 0; i < this.items.GetCount(); i++)
                        {
                            if (flagsUsed[i])
                            {
                                bool[] skip = new bool[1];
                                QueryFlag(i, skip);
                                if (!skip[0])
                                {
                                    TarHeader header = (TarHeader)items.GetAt(i);
                                    int flags = header.GetLookupText();
                                    // Entries written by Append get "" as their entry comment
                                    // rather than the item's user name, unlike UpdateEntry.
                                    WriteEntryData(header.GetFileName(), header.GetPath(), flags, "", header.GetContentStream(), UnixTime.ToUnixMillis(header.GetSize()), (ArchiveFileWriter)Reader, header.GetGroupId(), header.GetLinkName(), header.IsDirectory(), header.GetOsMajorVersion(), header.GetRawHeader());
                                    if (!HasFailed)
                                    {
                                        header.SetActive(true);
                                        base.NotifyStatus(i);
                                    }
                                }
                            }
                        }
                        // A failure during the writes rolls the archive back; otherwise the
                        // archive is finished.
                        if (HasFailed)
                        {
                            ((ArchiveFileWriter)this.Reader).RollbackRestore();
                        }
                        else
                        {
                            ((ArchiveFileWriter)this.Reader).FinishArchive();
                        }
                    }
                    CloseArchive();
                    // flag records the normal close so the finally block does not close again. On
                    // success, Reset2 reloads items from the updated file. HasFailed is cleared
                    // either way so the next operation starts clean.
                    flag = true;
                    OperationState = 0;
                    if (!HasFailed)
                    {
                        Reset2();
                    }
                    HasFailed = false;
                }
                catch (System.IO.IOException ex)
                {
                    ThrowWrappedError(ex);
                }
            }
            finally
            {
                // Any state other than 1 returns to 0. If an exception skipped the normal close,
                // the archive is closed here, and I/O errors are wrapped.
                if (OperationState != 1)
                {
                    OperationState = 0;
                }
                if (!flag)
                {
                    try
                    {
                        CloseArchive();
                    }
                    catch (System.IO.IOException ex)
                    {
                        ThrowWrappedError(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Reopens the archive, then removes each item for which NeedsUpdate(name, aa, false) is
        /// true and NeedsUpdate(name, destination, false) is false. Refused with 125 when busy and
        /// with 122 for in-memory archives.
        /// </summary>
        public void DeleteEntries(string aa)
        {
            if (((ArchiveOperation)this).IsDeliveryMode())
            {
                ThrowError(125, "Component is busy.");
            }
            if (readBuffer != null && readBuffer.Length != 0)
            {
                ThrowError(122, "Delete not supported for in-memory archives.");
            }
            try
            {
                Reset2();
                Reader.Refresh();
                this.OperationState = 2;
                bool[] flagsToDelete = new bool[this.items.GetCount()];
                for (int i = 0; i < this.items.GetCount(); i++)
                {
                    flagsToDelete[i] = this.NeedsUpdate(((TarHeader)items.GetAt(i)).GetFileName(), aa, false) && !this.NeedsUpdate(((TarHeader)items.GetAt(i)).GetFileName(), this.destination, false);
                }
                // State moves from 2 back to 1 after removal. A success reloads the items. An I/O
                // error sets state 0, and the finally block clears a state left at 2 by other
                // exceptions.
                Reader.RemoveEntries(flagsToDelete, this);
                this.OperationState = 1;
                if (!this.HasFailed)
                {
                    this.Reset2();
                }
                this.HasFailed = false;
            }
            catch (System.IO.IOException ex)
            {
                this.OperationState = 0;
                ThrowWrappedError(ex);
            }
            finally
            {
                if (this.OperationState == 2)
                {
                    this.OperationState = 0;
                }
            }
        }
        /// <summary>
        /// Same selection as DeleteEntries, but a copy of the items is taken before Reset2 replaces
        /// them and is passed to Reader.UpdateEntries. When Clone throws, the original item object
        /// is stored in the copy instead.
        /// </summary>
        public void DeleteEntriesBackup(string aa)
        {
            if (((ArchiveOperation)this).IsDeliveryMode())
            {
                ThrowError(125, "Component is busy.");
            }
            if (readBuffer != null && readBuffer.Length != 0)
            {
                ThrowError(122, "Delete not supported for in-memory archives.");
            }
            try
            {
                ElementList backup = new ElementList();
                for (int i = 0; i < this.items.GetCount(); i++)
                {
                    try
                    {
                        backup.Add(((TarHeader)this.items.GetItem(i)).Clone());
                    }
                    catch (System.Exception)
                    {
                        backup.Add((TarHeader)this.items.GetItem(i));
                    }
                }
                Reset2();
                Reader.Refresh();
                this.OperationState = 2;
                bool[] flagsToDelete = new bool[this.items.GetCount()];
                for (int i = 0; i < this.items.GetCount(); i++)
                {
                    flagsToDelete[i] = this.NeedsUpdate(((TarHeader)items.GetAt(i)).GetFileName(), aa, false) && !this.NeedsUpdate(((TarHeader)items.GetAt(i)).GetFileName(), this.destination, false);
                }
                Reader.UpdateEntries(flagsToDelete, backup, this);
                this.OperationState = 1;
                if (!this.HasFailed)
                {
                    this.Reset2();
                }
                this.HasFailed = false;
            }
            catch (System.IO.IOException ex)
            {
                this.OperationState = 0;
                ThrowWrappedError(ex);
            }
            finally
            {
                if (this.OperationState == 2)
                {
                    this.OperationState = 0;
                }
            }
        }
        /// <summary>
        /// A non-null InputSource takes priority in Reset2 and makes Append refuse to run.
        /// </summary>
        public void SetDataStream(StreamWrapper aa)
        {
            InputSource = aa;
        }
        public StreamWrapper GetDataStream()
        {
            return this.InputSource;
        }
        /// <summary>
        /// When set, Prepare writes through a ZipStream to this sink instead of a file.
        /// </summary>
        public void SetOutputStream(StreamWrapper aa)
        {
            OutputSink = aa;
        }
        /// <summary>
        /// Each writer created in Prepare or Append gets its own new compressor from here. Values
        /// other than 1 and 2 give Deflate.
        /// </summary>
        public CompressionStreamBase CreateCompressor()
        {
            switch (compressionMethod)
            {
                case 0:
                    return new DeflateEncoder() as CompressionStreamBase;
                case 1:
                    return (new PpmdEncodeStream(GetRecursive(), GetAttachments()) as CompressionStreamBase);
                case 2:
                    return (new EncodeStream(blockSize) as CompressionStreamBase);
                default:
                    return new DeflateEncoder() as CompressionStreamBase;
            }
        }

        /// <summary>
        /// Compresses flagged items. From StreamIdle it builds and configures Updater, then writes
        /// items, then finishes the archive if CloseArchiveAfterCompress is set. When RunOperation
        /// returns false, nothing happens.
        /// </summary>
        public override void Prepare()
        {
            try
            {
                if (streamState == ZipArchiver.StreamIdle)
                {
                    if (!RunOperation())
                    {
                        return;
                    }
                    OperationState = 2;
                    FileWrapper archiveFile;
                    if (this.ArchivePath != "")
                    {
                        archiveFile = new FileWrapper(ArchivePath);
                    }
                    else
                    {
                        archiveFile = null;
                    }
                    CompressionStreamBase compressor = CreateCompressor();
                    // Writer choice: streaming with a sink gives a ZipStream to the sink that
                    // reports chunks. A sink without streaming gives a ZipStream without progress
                    // callbacks. Streaming with no path gives a ZipStream with a null stream.
                    // Streaming with a path gives a ZipStream over the file. Otherwise a
                    // ZipWriterAdapter opens the file read-write.
                    if (StreamingEnabled && OutputSink != null)
                    {
                        this.Updater = new ZipStream(OutputSink, compressor, EncodingName, this);
                    }
                    else
                    {
                        if (OutputSink != null)
                        {
                            this.Updater = new ZipStream(OutputSink, compressor, EncodingName, (IChunkWriter2)null);
                        }
                        else
                        {
                            if (StreamingEnabled && archiveFile == null)
                            {
                                this.Updater = new ZipStream((StreamWrapper)null, compressor, EncodingName, this);
                            }
                            else
                            {
                                if (StreamingEnabled)
                                {
                                    this.Updater = new ZipStream(new FileWriteStream(archiveFile), compressor, EncodingName, this);
                                }
                                else
                                {
                                    this.Updater = new ZipWriterAdapter(new RandomAccessFile(archiveFile, "rw"), compressor, EncodingName);
                                }
                            }
                        }
                    }
                    // totalSize is the starting offset, set by SetTotalSize or "StartingOffset".
                    Updater.SetOffset(this.GetArchivePath());
                    Updater.SetDirectWrite(true);
                    Updater.SetComment(Comment);
                    if (TotalSize > ZipConstants.Zip64Threshold)
                    {
                        Updater.SetZip64(true);
                    }
                    // 65534 or more items forces Zip64, as does total data above the threshold.
                    if (items.GetCount() >= 65534)
                    {
                        Updater.SetZip64(true);
                    }
                    // Encryption with a non-empty lowercase comment is refused for streamed or
                    // sink output unless EnableStreamingEncryption is set.
                    if (comment != "" && (StreamingEnabled || OutputSink != null) && !this.EnableStreamingEncryption)
                    {
                        ThrowError(106, "Streaming not supported while encrypting zip files.");
                    }
                    // Keeping the writer open makes later Prepare calls skip setup and add entries
                    // to the same Updater.
                    if (!GetCloseArchiveAfterCompress())
                    {
                        streamState = ZipArchiver.StreamOpen;
                    }
                }
                else
                {
                    base.IsStreamingEnabled();
                }
                // Only items whose itemFailed flag is set are written, and the loop stops writing
                // once HasFailed is set.
                for (int i = 0; i < this.items.GetCount(); i++)
                {
                    if (itemFailed[i] && !(this.HasFailed))
                    {
                        this.UpdateEntry(i, Updater);
                    }
                }
                if (GetCloseArchiveAfterCompress())
                {
                    if (!this.HasFailed)
                    {
                        this.Updater.FinishArchive();
                    }
                    // A caller-supplied sink is flushed only when CloseStreamAfterCompress is set;
                    // file output is always flushed.
                    if (OutputSink == null || CloseStreamAfterCompress)
                    {
                        this.Updater.Flush();
                    }
                    this.Updater = null;
                    this.streamState = ZipArchiver.StreamIdle;
                }
            }
            catch (System.Exception ex)
            {
                // On any exception the stream state returns to idle and a best-effort flush runs
                // with its own errors ignored. I/O errors are wrapped, ConnectionException is
                // rethrown, and anything else becomes a ConnectionException with
                // SessionBase.CodeProtocol and the exception type name in the message.
                streamState = ZipArchiver.StreamIdle;
                try
                {
                    if ((OutputSink == null || CloseStreamAfterCompress) && Updater != null)
                    {
                        this.Updater.Flush();
                    }
                }
                catch (System.Exception)
                {
                }
                OperationState = 0;
                if (ex is System.IO.IOException)
                {
                    ThrowWrappedError((System.IO.IOException)ex);
                }
                else
                {
                    if (ex is ConnectionException)
                    {
                        throw ((ConnectionException)ex);
                    }
                    string typeName = ex.GetType().Name;
                    string message = "Unknown exception type (" + typeName + "): " + ConnectionException.GetExceptionText(ex);
                    throw new ConnectionException(SessionBase.CodeProtocol, message);
                }
            }
            OperationState = 0;
            // A failed compression tries to delete the archive file, ignoring errors, and then
            // resets all settings.
            if (this.HasFailed)
            {
                try
                {
                    new FileWrapper(this.ArchivePath).TryRemove();
                }
                catch (Exception)
                {
                }
                Reset();
            }
        }

        /// <summary>
        /// Rebuilds items from aa with one TarHeader per entry at the same index, which ProcessItem
        /// relies on when it calls Reader.GetEntry(aa). Every loaded item is marked active, so
        /// Append treats it as already present. The item takes the archive-wide lowercase comment
        /// as its link name, and its type code holds the encryption strength or 0.
        /// </summary>
        private void LoadEntries(ZipArchive2 aa)
        {
            this.items.Clear();
            for (int i = 0; i < aa.EntryCount; i++)
            {
                ArchiveEntry entry = aa.GetEntry(i);
                this.AddItem();
                ((TarHeader)this.items.GetAt(i)).SetSize(UnixTime.FromUnixMillis(entry.GetLastWriteTime()));
                ((TarHeader)this.items.GetAt(i)).SetFileName(NormalizeEntryPath(entry.GetFileName()).Replace('\u00A0', 'á'));
                ((TarHeader)this.items.GetAt(i)).SetPath(this.StringToString(entry.GetFileName()).Replace('\u00A0', 'á'));
                ((TarHeader)this.items.GetAt(i)).SetMtime(entry.GetCompressedSize());
                ((TarHeader)this.items.GetAt(i)).SetStoredLength(entry.GetUncompressedSize());
                ((TarHeader)this.items.GetAt(i)).SetFlags(entry.GetFlags());
                ((TarHeader)this.items.GetAt(i)).SetUserName(entry.GetComment());
                ((TarHeader)this.items.GetAt(i)).SetLinkName(comment);
                ((TarHeader)this.items.GetAt(i)).SetMarked(entry.IsModified());
                ((TarHeader)this.items.GetAt(i)).SetOffset(entry.GetCrc());
                ((TarHeader)this.items.GetAt(i)).SetTypeCode(entry.IsAnyEncrypted() ? entry.GetEncryptionStrength() : 0);
                ((TarHeader)this.items.GetAt(i)).SetActive(true);
            }
            Comment = aa.Comment;
        }

        /// <summary>
        /// Reopens the archive for reading. The source is InputSource if set, otherwise a non-empty
        /// readBuffer, otherwise ArchivePath, which fails with 119 when empty. Any failure clears
        /// the items, finishes the operation and wraps the error.
        /// </summary>
        public override void Reset2()
        {
            if (((ArchiveOperation)this).IsDeliveryMode())
            {
                ThrowError(125, "Component is busy.");
            }
            OperationState = 1;
            try
            {
                if (Reader != null)
                {
                    CloseArchive();
                }
                if (InputSource != null)
                {
                    Reader = new ZipArchive2(InputSource, EncodingName, Listener, isSetupDone);
                }
                else
                {
                    if (readBuffer == null || readBuffer.Length == 0)
                    {
                        if (this.ArchivePath == "")
                        {
                            ThrowError(119, "A valid archive filename must be specified.");
                        }
                        Reader = new ZipArchive2(ArchivePath, EncodingName, Listener, isSetupDone);
                    }
                    else
                    {
                        Reader = new ZipArchive2(readBuffer, EncodingName, Listener, isSetupDone);
                    }
                }
                this.LoadEntries(Reader);
                // The update session is opened only after the entries have been copied into items.
                Reader.BeginUpdate();
            }
            catch (Exception ex)
            {
                this.items.Clear();
                this.FinishOperation();
                this.ThrowWrappedError(ex);
            }
        }

        /// <summary>
        /// Sets the password for the file at the given index.  Enables support for per-file passwords.
        /// </summary>
        protected internal override void OnItemStarting(int aa)
        {
            // An empty link name leaves whatever password Reader already has.
            string text = ((TarHeader)items.GetItem(aa)).GetLinkName();
            if (text != "")
            {
                this.Reader.SetPassword(this.EncodePassword(text));
            }
        }

        protected internal override void BeginOperation()
        {
            // Paired with EndOperation, which reopens the update session with BeginUpdate.
            this.Reader.Refresh();
        }

        protected internal override void EndOperation()
        {
            this.Reader.BeginUpdate();
        }
        protected internal void CloseArchive()
        {
            if (Reader != null)
            {
                Reader.CancelUpdate();
            }
        }

        /// <summary>
        /// Extracts the file at the given index.  Enables support for per-file passwords.
        /// </summary>
        protected internal override void ProcessItem(int aa)
        {
            try
            {
                ArchiveEntry item = Reader.GetEntry(aa);
                if ((item.GetFlags() & 16) == 0)
                {
                    if (!ExtractFile(((TarHeader)items.GetAt(aa)).GetPath(), ((TarHeader)items.GetAt(aa)).GetFileName(), Reader.OpenEntryStream(aa), Reader.GetEntry(aa).GetLastWriteTime(), aa))
                    {
                        return;
                    }
                    if (HasFailed)
                    {
                        return;
                    }
                    if (!WriteToFile)
                    {
                        return;
                    }
                    if (((TarHeader)items.GetAt(aa)).GetPath() == "")
                    {
                        return;
                    }
                    ApplyAttributes(new FileWrapper(BasePath + ((TarHeader)items.GetAt(aa)).GetPath()), ((TarHeader)items.GetAt(aa)).GetLookupText());
                    return;
                }
                else
                {
                    string path = ((TarHeader)items.GetAt(aa)).GetPath();
                    if (path.Length > 0 && WriteToFile)
                    {
                        string dirpath = BasePath + path;
                        if (!new FileWrapper(dirpath).Exists())
                        {
                            if (!new FileWrapper(dirpath).TryCreateDirectory())
                            {
                                this.ThrowError(113, "Failed to create necessary directories.");
                            }
                        }
                    }
                }
            }
            catch (System.IO.IOException ex)
            {
                ThrowWrappedError(ex);
            }
            catch (ConnectionException ex)
            {
                // Code 105 asks the listener for a value through NotifyEntryName. An empty answer
                // rethrows. Otherwise the value becomes the item's link name, OnItemStarting gives
                // it to Reader as a password, and extraction is retried. Each further 105 asks
                // again.
                if (ex.ReadErrorCode() == 105)
                {
                    string[] names = new string[]
                    {
                        ""
                    };
                    NotifyEntryName(aa, names);
                    if (names[0].Length == 0)
                    {
                        throw ex;
                    }
                    ((TarHeader)items.GetItem(aa)).SetLinkName(names[0]);
                    OnItemStarting(aa);
                    ProcessItem(aa);
                }
                else
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Ends the Reader's update session if a reader exists.
        /// </summary>
        protected internal override void FlushOutput()
        {
            if (Reader != null)
            {
                CloseArchive();
            }
        }

        /// <summary>
        /// Also clears the lowercase comment field in every remaining item, empties Comment, turns
        /// MarkAsText off, zeroes the starting offset and returns the stream state to idle.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            IsWildcardDirectory("");
            this.SetComment("");
            this.SetMarkAsText(false);
            totalSize = 0L;
            streamState = StreamIdle;
        }
        public void NotifyEntryName(int aa, string[] ac)
        {
            // Without an IListSink listener, ac is left unchanged, so ProcessItem sees "" and
            // rethrows.
            if (Listener != null && Listener is IListSink)
            {
                ((IListSink)Listener).OnFilesListed(aa, ac);
            }
        }

        /// <summary>
        /// Values held in streamState; StreamOpen means Updater is kept between Prepare calls.
        /// </summary>
        private static int StreamIdle = 0;
        private static int StreamOpen = 1;
        /// <summary>
        /// Values of compressionMethod, matching the cases in CreateCompressor and WriteEntryData.
        /// </summary>
        private const int MethodDeflate = 0;
        private const int MethodPpmd = 1;
        private const int MethodBzip2 = 2;
        public const int ModeNone = 0;
        public const int ModeFast = 1;
        public const int ModeNormal = 2;
        public const int ModeMaximum = 3;
        /// <summary>Interrupts the operation in progress (Abort).</summary>
        public void ud() { Interrupt(); }
    }
}
