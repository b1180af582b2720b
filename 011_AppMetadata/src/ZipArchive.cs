/*
 * Reads, writes and edits a ZIP archive. RunExtraction opens an ArchiveReader on an input stream,
 * a byte array or a path and loads one entry per header into dst. RunCompression chooses a writer
 * for the output and writes each flagged entry through UpdateEntry and WriteEntry. AppendToArchive
 * and RemoveEntries reopen the file as an ArchiveWriter, pass flag arrays to ArchiveHandler.NY and
 * then reload the entries. The state field is set to 1 while reading, 2 while writing and 0 when
 * done. Several methods declared with new hide base methods and return settings instead.
 */
namespace App.Metadata
{
    ///<summary>
    /// Reads, writes, appends to and deletes entries from ZIP archives.
    ///</summary>
    internal sealed class ZipArchive : ArchiveBatchBase, IBlockSink
    {
        #region private variables

        /// <summary>
        /// Holds either a reader or an ArchiveWriter, which is assignable here. RunExtraction and
        /// AppendToArchive replace it. FinishWriting and most archive operations dereference it, so
        /// they need it to be set first.
        /// </summary>
        protected internal ArchiveReader ArchiveHandler;

        /// <summary>
        /// When non-empty, RunExtraction reads from these bytes, and AppendToArchive and
        /// RemoveEntries refuse to run. SetArchivePath sets it back to null.
        /// </summary>
        private byte[] archiveData = null;
        protected internal string Comment = "";

        internal bool MarkAsText = false;

        internal bool StreamingEncryption = false;

        internal bool AesGenerateUniqueKeys = false;

        private bool ignoreVersion = false;

        private bool useFileModifiedByte = false;

        private bool inheritPermissions = false;

        /// <summary>
        /// A non-empty component password wins over the per-entry password, key flag and strength
        /// in WriteEntry. SetPassword also copies it to every entry.
        /// </summary>
        private string password = "";

        /// <summary>
        /// Read only by WriteEntry, and only when password is non-empty.
        /// </summary>
        private int encryptionStrength = 0;

        /// <summary>
        /// Returned by the IsProcessing method declared with new, and written first to every
        /// archive by RunCompression.
        /// </summary>
        private long startingOffset = 0L;

        /// <summary>
        /// The values 0, 1 and 2 choose the compressor in CreateCompressor and the value passed to
        /// cc in WriteEntry. Any other value gets a StoreCompressor and no cc call.
        /// </summary>
        private int compressionMethod = 0;

        /// <summary>
        /// Reaches PpmdCompressor through the GetArchivePath method declared with new.
        /// </summary>
        private int subAllocSize = 64;

        /// <summary>
        /// Reaches PpmdCompressor through the MarkAborted method declared with new.
        /// </summary>
        private int maximumModelOrder = 16;

        /// <summary>
        /// Passed to each Bzip2CompressStream that CreateCompressor creates.
        /// </summary>
        private int blockSize = 9;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public ZipArchive(object listener, object settings)
            : base(settings)
        {
            // A listener that does not implement IOptionsHandler is not stored.
            if (listener is IOptionsHandler)
            {
                progressListener = (IOptionsHandler)listener;
            }
        }

        /// <summary>
        /// Reports the progress of a written block.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        public void WriteBlock(byte[] buffer, int offset, int count)
        {
            // Reached when this instance is the IBlockSink of a streaming writer in
            // RunCompression. The block goes to ReportProgress together with the archive path and
            // the running processedBytes.
            this.ReportProgress(buffer, count, archivePath, processedBytes);
        }

        /// <summary>
        /// Sets the offset at which the archive starts.
        /// </summary>
        /// <param name="value"></param>
        public void SetStartingOffset(long value)
        {
            startingOffset = value;
        }

        /// <summary>
        /// Returns the offset at which the archive starts.
        /// </summary>
        /// <returns></returns>
        public new long IsProcessing()
        {
            // This method hides the base IsProcessing. Unqualified calls in this class get the
            // starting offset, while the busy check must go through base.IsProcessing().
            return startingOffset;
        }

        /// <summary>
        /// Returns whether file permissions are inherited.
        /// </summary>
        /// <returns></returns>
        public new bool GetAttributeString()
        {
            // Hides the base method and returns the inheritPermissions flag, which AppendToArchive
            // copies into its helper instance.
            return inheritPermissions;
        }

        /// <summary>
        /// Sets whether file permissions are inherited.
        /// </summary>
        /// <param name="value"></param>
        public void SetInheritPermissions(bool value)
        {
            inheritPermissions = value;
        }

        internal new bool GetGuiAvailable()
        {
            // Hides the base method and returns the aborted flag.
            return aborted;
        }

        /// <summary>
        /// Writes a single entry to the given archive writer.
        /// </summary>
        /// <param name="entryName"></param>
        /// <param name="fileName"></param>
        /// <param name="attributes"></param>
        /// <param name="extraInfo"></param>
        /// <param name="input"></param>
        /// <param name="modifiedTime"></param>
        /// <param name="writer"></param>
        /// <param name="strength"></param>
        /// <param name="entryPassword"></param>
        /// <param name="uniqueKeys"></param>
        /// <param name="level"></param>
        /// <param name="salt"></param>
        /// <returns>The written entry header, or null if the operation was aborted</returns>
        public EntryHeader WriteEntry(string entryName, string fileName, int attributes, string extraInfo, ArchiveStream input, long modifiedTime, IStreamWriter writer,
            int strength, string entryPassword, bool uniqueKeys, int level, byte[] salt)
        {
            // Progress is reported once per buffer only for these two writer types.
            // RunCompression's streaming writers get progress through WriteBlock instead.
            bool flag = writer is StreamArchiveWriter || writer is ArchiveWriter;
            EntryHeader objRec = new EntryHeader(entryName);
            byte[] array;
            int bytesRead;
            EntryHeader tmpReturnVal;
            if (input != null)
            {
                // A supplied stream takes its time from the argument; otherwise the time is read
                // from the file at fileName.
                objRec.ou(modifiedTime);
            }
            else
            {
                objRec.ou(new PathInfo(fileName).ck());
            }
            objRec.cD(attributes);
            objRec.cG(extraInfo);
            objRec.cr(this.GetMarkAsText());
            // Entries for which GetFileName is true get a header with cc(0), cb(10) and zero
            // values for cW and ca. Nothing else is written for them, and no level or password is
            // applied.
            if (this.GetFileName(fileName))
            {
                objRec.cc(0);
                objRec.cb(10);
                objRec.cW(0L);
                objRec.ca(0L);
                writer.WriteValue(objRec);
                return objRec;
            }
            // A negative level selects the component's compressionLevel; for example, -1 becomes
            // compressionLevel.
            if (level < 0)
            {
                level = compressionLevel;
            }
            objRec.co(level);
            // Level 0 gets the same cc and cb values as the early branch above, whatever
            // compressionMethod is.
            if (level == 0)
            {
                objRec.cc(0);
                objRec.cb(10);
            }
            else
            {
                // These cases must stay in step with CreateCompressor's switch. Only case 0 also
                // passes the level to the writer, and unknown methods set nothing.
                switch (compressionMethod)
                {
                    case 0:
                        {
                            objRec.cc(8);
                            writer.WriteInt32(level);
                            break;
                        }
                    case 1:
                        {
                            objRec.cc(98);
                            break;
                        }
                    case 2:
                        {
                            objRec.cc(12);
                            break;
                        }
                }
            }
            // Encryption applies when either password is non-empty. With password "" and
            // entryPassword "x", the entry uses "x" with the uniqueKeys and strength arguments.
            // With password "p", it uses "p" with AesGenerateUniqueKeys and encryptionStrength.
            if (!password.Equals("") || !entryPassword.Equals(""))
            {
                objRec.cp(encodingName);
                objRec.ce(password.Equals("") ? entryPassword : password);
                objRec.cH(true);
                objRec.cv(password.Equals("") ? uniqueKeys : this.AesGenerateUniqueKeys);
                objRec.cY(salt);
                strength = (password.Equals("") ? strength : encryptionStrength);
                // Strength 0 either calls cJ with a checksum computed by reading the whole input
                // in advance or, with useFileModifiedByte, calls ck(true) instead. A non-zero
                // strength goes to cf.
                if (strength == 0)
                {
                    if (!this.useFileModifiedByte)
                    {
                        objRec.cJ(this.ComputeCrc(fileName, input));
                    }
                    else
                    {
                        objRec.ck(true);
                    }
                }
                else
                {
                    objRec.cf(strength);
                }
            }
            // Sets cN(true) when the stream's Nb() or the file's cJ() exceeds Limits.q; the file
            // is checked only when the stream size does not exceed it.
            if (input != null && input.Nb() > Limits.q)
            {
                objRec.cN(true);
            }
            else if (new PathInfo(fileName).cJ() > Limits.q)
            {
                objRec.cN(true);
            }
            // The header is written before any data. A null input is then opened from fileName, so
            // the caller's stream and the file are read the same way.
            writer.WriteValue(objRec);
            if (input == null)
            {
                input = new FileReader(fileName);
            }
            array = new byte[ArchiveComponentBase.BufferSize];
            bytesRead = 0;
            try
            {
                // Each pass adds the bytes read to processedBytes, hands them to the writer and
                // calls WaitFor(0). The loop stops at -1 or as soon as aborted is set.
                while ((bytesRead = input.v(array, 0, ArchiveComponentBase.BufferSize)) != -1 && !aborted)
                {
                    processedBytes += bytesRead;
                    if (flag)
                    {
                        ReportProgress(null, 0, archivePath, processedBytes);
                    }
                    writer.WriteBytes(array, 0, bytesRead);
                    base.WaitFor(0);
                }
            }
            finally
            {
                // Runs for both caller-supplied and locally opened inputs, and also when the loop
                // throws.
                input.NZ();
            }
            // An aborted entry returns null without calling Flush. Callers test aborted rather
            // than the return value.
            if (aborted)
            {
                tmpReturnVal = null;
            }
            else
            {
                writer.Flush();
                tmpReturnVal = objRec;
            }
            return tmpReturnVal;
        }

        /// <summary>
        /// Builds a Crc32 over the input in chunks of ArchiveComponentBase.BufferSize. A file path
        /// is read through its own FileReader. A supplied stream is read to the end, after which NY
        /// gets the negated byte count, because WriteEntry reads the same stream again afterwards.
        /// For example, a 5000-byte stream leads to NY(-5000). If NG() then returns false, error
        /// 106 is thrown.
        /// </summary>
        private long ComputeCrc(string fileName, ArchiveStream input)
        {
            FileReader reader;
            byte[] array;
            int num;
            Crc32 crc;
            long tmpReturn;
            if (input == null)
            {
                reader = new FileReader(fileName);
                array = new byte[ArchiveComponentBase.BufferSize];
                num = 0;
                crc = new Crc32();
                while ((num = reader.v(array, 0, ArchiveComponentBase.BufferSize)) != -1)
                {
                    crc.Append(array, 0, num);
                }
                reader.NZ();
                tmpReturn = crc.GetChecksum();
            }
            else
            {
                long totalRead = 0L;
                array = new byte[ArchiveComponentBase.BufferSize];
                num = 0;
                crc = new Crc32();
                while ((num = input.v(array, 0, ArchiveComponentBase.BufferSize)) != -1)
                {
                    totalRead += (long)num;
                    crc.Append(array, 0, num);
                }
                input.NY(-totalRead);
                if (!input.NG())
                {
                    throw new ArchiveException(106, "The input stream does not support seeking. Please use a stream that supports seeking.");
                }
                tmpReturn = crc.GetChecksum();
            }
            return tmpReturn;
        }

        /// <summary>
        /// Writes the entry at the given index to the archive and stores the
        /// resulting sizes and checksum in the entry.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="writer"></param>
        protected internal void UpdateEntry(int index, IStreamWriter writer)
        {
            // Two list accessors are used: the NZ result supplies the name, path and input, and
            // the cq result supplies the key flag, level and salt. sizes go back to the NZ entry.
            FileEntry3 entry = (FileEntry3)dst.NZ(index);
            // Starts from ValidateInputEntry's result, and NotifyEntryResult may change it through
            // the array. When the value is true, the entry is not written.
            bool[] skip = new bool[] { this.ValidateInputEntry(entry.cr(), index) };
            this.NotifyEntryResult(index, skip);
            if (!skip[0])
            {
                // For entries without a stream that pass GetFileName, the attribute flags are read
                // again from the path before the header is built.
                if (entry.ou() == null && this.GetFileName(entry.cr()))
                {
                    int attributeFlags = this.GetAttributeFlags(new PathInfo(entry.cr()), true);
                    entry.cN(attributeFlags);
                }
                FileEntry3 item = (FileEntry3)dst.cq(index);
                int attributes = entry.cS();
                EntryHeader header = this.WriteEntry(entry.cI(), entry.cr(), attributes, entry.ct(), entry.ou(), DosTime.NG(entry.cM()), writer,
                    entry.cb(), entry.cZ(), item.ce(), item.cD(), item.oq());
                // After an abort, header is null, so no results are copied back.
                if (!aborted)
                {
                    item.cW(header.ou());
                    entry.ck(header.oo());
                    entry.cL(header.oc());
                    this.NotifySetCompressionLevel(index);
                }
            }
        }

        /// <summary>
        /// This method returns true if an entry with the given name exists.
        /// </summary>
        /// <param name="entryName"></param>
        /// <returns>True if an entry has the given name</returns>
        public bool LastSeparatorIndex(string entryName)
        {
            // A linear, case-sensitive scan over dst. It returns false for an empty list.
            int i = 0;
            while (i < dst.cc())
            {
                if (((FileEntry3)dst.NZ(i)).cI().Equals(entryName))
                {
                    return true;
                }
                i++;
            }
            return false;
        }

        /// <summary>
        /// This method appends the entries in the buffer to the existing archive.
        /// </summary>
        public void AppendToArchive()
        {
            // Only the first failing check in this chain is raised: a non-empty byte array, an
            // input stream, an empty path or a path for which cc() is false.
            if (base.IsProcessing())
            {
                base.ThrowError(125, "Component is busy.");
            }
            if (archiveData != null && archiveData.Length != 0)
            {
                base.ThrowError(121, "Append not supported for in-memory archives.");
            }
            else if (InputStream != null)
            {
                base.ThrowError(121, "Append not supported for streamed archives.");
            }
            else if (archivePath.Length == 0)
            {
                base.ThrowError(121, "Append not supported for in-memory archives.");
            }
            else if (!new PathInfo(archivePath).cc())
            {
                base.ThrowError(119, "A valid archive filename must be specified.");
            }
            bool flag = false;
            try
            {
                // A second instance that is used only to hold the entries already in the file, so
                // that dst keeps the entries waiting to be added.
                ZipArchive existing = new ZipArchive(this.progressListener, new object());
                existing.SetInheritPermissions(GetAttributeString());
                existing.SetRecurseSubdirectories(base.IsStreaming());
                existing.SetArchivePath(base.GetArchivePath());
                if (base.IsProcessing())
                {
                    base.ThrowError(125, "Component is busy.");
                }
                // Both branches reopen the writer and load entries; an open reader is closed first,
                // otherwise state is set to 1 first.
                if (state == 1 && !ArchiveHandler.F())
                {
                    this.FinishWriting();
                    ArchiveHandler = new ArchiveWriter(archivePath, CreateCompressor(), encodingName, progressListener);
                    existing.LoadEntries(ArchiveHandler);
                }
                else
                {
                    state = 1;
                    ArchiveHandler = new ArchiveWriter(archivePath, CreateCompressor(), encodingName, progressListener);
                    existing.LoadEntries(ArchiveHandler);
                }
                // toAdd is indexed like dst, and toReplace is indexed like the entries already in
                // the archive. totalBytes is reset here so that it covers only what this call
                // adds.
                bool[] toAdd = new bool[dst.cc()];
                bool[] toReplace = new bool[ArchiveHandler.dzi];
                bool replace = false;
                int count = 0;
                totalBytes = 0L;
                processedBytes = 0L;
                for (int i = 0; i < dst.cc(); i++)
                {
                    toAdd[i] = false;
                    // Entries for which NotifySetCompressionLevel or ValidateInputEntry returns
                    // true are skipped and keep toAdd false.
                    if (this.NotifySetCompressionLevel(i))
                    {
                        continue;
                    }
                    FileEntry3 entry = (FileEntry3)dst.NZ(i);
                    if (this.ValidateInputEntry(entry.cr(), i))
                    {
                        continue;
                    }
                    bool add = false;
                    // A new name is always added. For an existing name, QueryOverwrite can rename
                    // the entry through names[0] or change the overwrite flag, which starts from
                    // promptOnOverwrite.
                    if (!existing.LastSeparatorIndex(entry.cI()))
                    {
                        add = true;
                    }
                    else
                    {
                        string text = entry.cI();
                        string[] names = new string[]
                        {
                            text
                        };
                        bool[] overwrite = new bool[]
                        {
                            this.promptOnOverwrite
                        };
                        this.QueryOverwrite(names, overwrite);
                        bool renamed = !text.Equals(names[0]);
                        bool overwriteExisting = overwrite[0];
                        // Three outcomes are possible. With neither a rename nor an overwrite,
                        // error 133 is reported. A renamed entry is added under the new name. An
                        // overwrite marks the first existing entry with that name in toReplace.
                        if (!overwriteExisting && !renamed)
                        {
                            add = false;
                        }
                        else if (renamed)
                        {
                            add = true;
                            entry.cJ(names[0]);
                        }
                        else
                        {
                            add = true;
                            for (int j = 0; j < ArchiveHandler.dzi; j++)
                            {
                                if (text.Equals(ArchiveHandler.cY(j).cb()))
                                {
                                    toReplace[j] = true;
                                    break;
                                }
                            }
                            replace = true;
                        }
                    }
                    if (add)
                    {
                        toAdd[i] = true;
                        if (entry.ou() != null)
                        {
                            // The total uses the stream size when there is a stream and cG() when
                            // there is not.
                            this.totalBytes += entry.ou().Nb();
                        }
                        else
                        {
                            this.totalBytes += entry.cG();
                        }
                        count++;
                    }
                    else
                    {
                        this.ReportError("File already exists in the archive.", 133, i, entry.cI());
                    }
                }
                // NY receives the replace flags, the same call RemoveEntries makes with its
                // deletion flags. The handler is then finished and a new ArchiveWriter is opened
                // before any data is added.
                if (replace)
                {
                    this.state = 2;
                    ArchiveHandler.NY(toReplace, existing);
                    this.FinishWriting();
                    this.ArchiveHandler = new ArchiveWriter(this.archivePath, this.CreateCompressor(), this.encodingName, this.progressListener);
                    this.state = 1;
                }
                // Only when something is being added. A flag is written when the file size plus
                // totalBytes exceeds Limits.q, or when the entry count goes above 65534: for
                // example, 65530 existing entries plus 5 new ones give 65535.
                if (count > 0)
                {
                    ((ArchiveWriter)ArchiveHandler).WriteString(this.GetComment());
                    if (new PathInfo(archivePath).cJ() + totalBytes > Limits.q)
                    {
                        ((ArchiveWriter)ArchiveHandler).WriteBool(true);
                    }
                    if (ArchiveHandler.dzi + count > 65534)
                    {
                        ((ArchiveWriter)ArchiveHandler).WriteBool(true);
                    }
                    state = 2;
                    // A second pass in which NotifyEntryResult can still skip an entry. Each write
                    // goes through an ArchiveWriter, so WriteEntry reports progress per buffer.
                    for (int i = 0; i < dst.cc(); i++)
                    {
                        if (toAdd[i])
                        {
                            bool[] skip = new bool[1];
                            this.NotifyEntryResult(i, skip);
                            if (!skip[0])
                            {
                                FileEntry3 entry = (FileEntry3)dst.NZ(i);
                                int attributes = entry.cS();
                                this.WriteEntry(entry.cI(), entry.cr(), attributes, "", entry.ou(), DosTime.NG(entry.cM()), (ArchiveWriter)ArchiveHandler, entry.cb(), entry.cZ(), entry.ce(), entry.cD(), entry.oq());
                                if (!aborted)
                                {
                                    this.NotifySetCompressionLevel(i);
                                }
                            }
                        }
                    }
                    // An aborted append ends with cx() instead of Close().
                    if (aborted)
                    {
                        ((ArchiveWriter)ArchiveHandler).cx();
                    }
                    else
                    {
                        ((ArchiveWriter)ArchiveHandler).Close();
                    }
                }
                // flag marks success for the finally block. Unless aborted, RunExtraction reloads
                // dst from the updated file and leaves state at 1.
                this.FinishWriting();
                flag = true;
                this.state = 0;
                if (!aborted)
                {
                    this.RunExtraction();
                }
                this.aborted = false;
            }
            catch (System.IO.IOException original)
            {
                // Only IOException is handled here; other exceptions leave the method after the
                // finally block.
                HandleException(original);
            }
            finally
            {
                // A state of 1 left by RunExtraction is kept; any other state returns to 0. If the
                // method failed before completing, the handler is finished, and its IO errors are
                // routed the same way.
                if (state != 1)
                {
                    this.state = 0;
                }
                if (!flag)
                {
                    try
                    {
                        this.FinishWriting();
                    }
                    catch (System.IO.IOException tmpBlockException)
                    {
                        this.HandleException(tmpBlockException);
                    }
                }
            }
        }

        /// <summary>
        /// This method deletes the archive entries that match the filter and are
        /// not excluded.
        /// </summary>
        /// <param name="filenameFilter"></param>
        public void RemoveEntries(string filenameFilter)
        {
            // Unlike AppendToArchive, this method checks only for the busy state and for a
            // non-empty byte array.
            if (base.IsProcessing())
            {
                base.ThrowError(125, "Component is busy.");
            }
            if (archiveData != null && archiveData.Length != 0)
            {
                base.ThrowError(122, "Delete not supported for in-memory archives.");
            }
            try
            {
                // The current entries are reloaded first, so that each index in the flag array
                // matches the handler's entry index.
                RunExtraction();
                ArchiveHandler.y();
                state = 2;
                bool[] mArchFilesToDelete = new bool[(0 + dst.cc())];
                for (var i = 0; i < dst.cc(); i++)
                {
                    // An entry is flagged when IsExcluded is true for filenameFilter and false for
                    // the component's own Filter.
                    mArchFilesToDelete[i] = ((IsExcluded(((FileEntry3)dst.NZ(i)).cI(), filenameFilter, false)))
                        && (!IsExcluded(((FileEntry3)dst.NZ(i)).cI(), base.Filter, false));
                }
                ArchiveHandler.NY(mArchFilesToDelete, this);
                // state goes back to 1 before the reload; if an exception occurs earlier, the
                // finally block turns the 2 into 0.
                state = 1;
                if (!aborted)
                {
                    this.RunExtraction();
                }
                aborted = false;
            }
            catch (System.IO.IOException original)
            {
                this.HandleException(original);
            }
            finally
            {
                if (state == 2)
                {
                    state = 0;
                }
            }
        }

        /// <summary>
        /// This method creates the compressor for the selected compression method.
        /// </summary>
        public CompressionStream CreateCompressor()
        {
            // Returns a new instance on every call, so each writer gets its own compressor built
            // from the current settings. Unknown values fall back to StoreCompressor.
            switch (compressionMethod)
            {
                case 0:
                    return new StoreCompressor();
                case 1:
                    return new PpmdCompressor(MarkAborted(), GetArchivePath());
                case 2:
                    return new Bzip2CompressStream(blockSize);
                default:
                    return new StoreCompressor();
            }
        }

        /// <summary>
        /// This method writes the entries in the buffer to the archive.
        /// </summary>
        public override void RunCompression()
        {
            IStreamWriter writer = null;
            try
            {
                // When TryBeginProcessing returns false, nothing is written and state is left
                // unchanged.
                if (!TryBeginProcessing())
                {
                    return;
                }
                state = 2;
                PathInfo file;
                if (!archivePath.Equals(""))
                {
                    file = new PathInfo(archivePath);
                }
                else
                {
                    file = null;
                }
                CompressionStream compressor = this.CreateCompressor();
                // The writer is chosen by the first branch that matches. An output stream with
                // streaming gets this instance as block sink. An output stream alone gets no sink.
                // Streaming with no path passes a null stream. Streaming with a path reads through
                // ConfigSource. Any other case opens the file for read and write.
                if (streamingEnabled && OutputStream != null)
                {
                    writer = new ExternalArchiveWriter(OutputStream, compressor, encodingName, (IBlockSink)this);
                }
                else if (OutputStream != null)
                {
                    writer = new ExternalArchiveWriter(OutputStream, compressor, encodingName, (IBlockSink)null);
                }
                else if (streamingEnabled && file == null)
                {
                    writer = new ExternalArchiveWriter((ArchiveStream)null, compressor, encodingName, (IBlockSink)this);
                }
                else if (streamingEnabled)
                {
                    writer = new ExternalArchiveWriter((ArchiveStream)new ConfigSource(file), compressor, encodingName, (IBlockSink)this);
                }
                else
                {
                    writer = new StreamArchiveWriter(new FileStreamWrapper(file, "rw"), compressor, encodingName);
                }
                // The archive starts with the starting offset, a flag and the comment. The size
                // flag follows when totalBytes exceeds Limits.q, and the count flag when dst holds
                // 65534 or more entries.
                writer.WriteInt64(IsProcessing());
                writer.WriteFlag(true);
                writer.WriteString(Comment);
                if (totalBytes > Limits.q)
                {
                    writer.WriteBool(true);
                }
                if (dst.cc() >= 65534)
                {
                    writer.WriteBool(true);
                }
                // Encryption with streaming or an output stream needs StreamingEncryption. This
                // check runs after the values above have been written.
                if (!password.Equals("") && (streamingEnabled || OutputStream != null) && !this.StreamingEncryption)
                {
                    base.ThrowError(106, "Streaming not supported while encrypting zip files.");
                }
                for (int i = 0; i < dst.cc(); i++)
                {
                    // Only entries whose skipFlags value is true are written, and writing stops
                    // once aborted is set.
                    if (skipFlags[i] && !aborted)
                    {
                        this.UpdateEntry(i, writer);
                    }
                }
                // Close runs only when not aborted. Finish also runs when the writer owns a file,
                // or when closeStreamAfterCompress allows the caller's stream to be closed.
                if (!aborted)
                {
                    writer.Close();
                }
                if (OutputStream == null || base.closeStreamAfterCompress)
                {
                    writer.Finish();
                }
            }
            catch (System.Exception original)
            {
                // Finish is attempted under the same condition as above, and any error it raises
                // is ignored so that the original exception reaches the caller.
                try
                {
                    if ((OutputStream == null || base.closeStreamAfterCompress) && writer != null)
                    {
                        writer.Finish();
                    }
                }
                catch (System.Exception)
                {
                }
                state = 0;
                // IOException goes to HandleException, an ArchiveException is rethrown, and any
                // other exception becomes error 700 with its type name.
                if (original is System.IO.IOException)
                {
                    this.HandleException((System.IO.IOException)original);
                }
                else
                {
                    if (original is ArchiveException)
                    {
                        throw (ArchiveException)original;
                    }
                    string text = original.GetType().Name;
                    string message = "Unknown exception type (" + text + "): " + ArchiveException.NS(original);
                    throw new ArchiveException(700, message);
                }
            }
            state = 0;
            // After an abort, co() is attempted on the archive path, ignoring any failure, and
            // ResetArchive clears the password, comment, text flag and offset.
            if (aborted)
            {
                try
                {
                    new PathInfo(archivePath).co();
                }
                catch (System.Exception)
                {
                }
                this.ResetArchive();
            }
        }

        private void LoadEntries(ArchiveReader reader)
        {
            // dst is cleared and refilled in reader order, so index i in dst matches entry i of
            // the reader. WriteEntry, UpdateEntry and the replace search rely on this.
            dst.Clear();
            for (int i = 0; i < reader.dzi; i++)
            {
                EntryHeader header = reader.cY(i);
                this.AddEntry();
                FileEntry3 entry = (FileEntry3)dst.NZ(i);
                entry.co(DosTime.Nb(header.ox()));
                // Both the native and the archive form of the name get every U+00A0 replaced by
                // 'á'.
                entry.cJ(this.ToNativePath(header.cb()).Replace('\u00A0', 'á'));
                entry.cH(base.ToArchivePath(header.cb()).Replace('\u00A0', 'á'));
                entry.ck(header.oo());
                entry.cL(header.oc());
                entry.cN(header.oM());
                entry.cc(header.oD());
                // Every loaded entry receives the current component password.
                entry.cv(this.password);
                entry.cY(header.oJ());
                entry.cW(header.ou());
                // cf receives 0 unless header.oH() is true.
                entry.cf((!header.oH()) ? 0 : header.of());
            }
            this.Comment = reader.dzg;
        }

        /// <summary>
        /// This method opens the archive and reads its entries into the buffer.
        /// </summary>
        public override void RunExtraction()
        {
            // The source is chosen in this order: input stream, then a non-empty byte array, then
            // the archive path, which must not be empty. state is left at 1 on return.
            if (base.IsProcessing())
            {
                base.ThrowError(125, "Component is busy.");
            }
            state = 1;
            try
            {
                // Any previous handler is finished before it is replaced.
                if (ArchiveHandler != null)
                {
                    this.FinishWriting();
                }
                if (InputStream != null)
                {
                    ArchiveHandler = new ArchiveReader(InputStream, encodingName, progressListener, ignoreVersion);
                }
                else if (archiveData == null || archiveData.Length == 0)
                {
                    if (archivePath.Equals(""))
                    {
                        base.ThrowError(119, "A valid archive filename must be specified.");
                    }
                    ArchiveHandler = new ArchiveReader(archivePath, encodingName, progressListener, ignoreVersion);
                }
                else
                {
                    ArchiveHandler = new ArchiveReader(archiveData, encodingName, progressListener, ignoreVersion);
                }
                this.LoadEntries(ArchiveHandler);
                ArchiveHandler.s();
            }
            catch (System.Exception original)
            {
                // After any failure, dst is left empty before the exception is handled.
                dst.Clear();
                base.GetGuiAvailable();
                this.HandleException(original);
            }
        }

        /// <summary>
        /// This method updates the archive entry data fields for the provided index
        /// </summary>
        /// <param name="index"></param>
        protected internal sealed override void OnEntryStart(int index)
        {
            // Reads the entry's string through cZ, which the retry in WriteEntry sets through cv.
            // A non-empty value is encoded and handed to the handler.
            string text = ((FileEntry3)dst.cq(index)).cZ();
            if (!text.Equals(""))
            {
                ArchiveHandler.cW(this.EncodeText(text));
            }
        }

        protected internal sealed override void FinishEntries()
        {
            ArchiveHandler.y();
        }

        protected internal sealed override void CompleteBatch()
        {
            ArchiveHandler.s();
        }

        protected internal void FinishWriting()
        {
            ArchiveHandler.O();
        }

        private byte[] EncodeText(string text)
        {
            byte[] result;
            // An empty string gives an empty array; an empty encodingName uses Nr, and any other
            // name is passed to Nv.
            if (text.Equals(""))
            {
                result = new byte[0];
            }
            else if (this.encodingName.Equals(""))
            {
                result = PathUtility.Nr(text);
            }
            else
            {
                result = PathUtility.Nv(text, this.encodingName);
            }
            return result;
        }

        /// <summary>
        /// Extracts the entry at the given index.
        /// </summary>
        /// <param name="index"></param>
        protected sealed internal override void WriteEntry(int index)
        {
            try
            {
                string targetPath = ((FileEntry3)dst.NZ(index)).cr();
                // When writing to disk, a non-empty path that resolves outside BaseDirectory
                // raises an IOException, which HandleException below receives.
                if (base.writeToFile && targetPath.Length > 0 && !this.IsInsideBaseDirectory(targetPath))
                {
                    throw new System.IO.IOException("The entry path lies outside the extraction folder: " + targetPath);
                }
                EntryHeader header = ArchiveHandler.cY(index);
                // Entries whose oM() has bit 16 set produce only a directory under BaseDirectory,
                // created through cf when cc() is false. Error 113 is raised if that fails.
                if ((header.oM() & 16) != 0)
                {
                    if (((FileEntry3)dst.NZ(index)).cr().Length > 0 && base.writeToFile)
                    {
                        string directory = base.BaseDirectory + ((FileEntry3)dst.NZ(index)).cr();
                        if (!new PathInfo(directory).cc())
                        {
                            if (!new PathInfo(directory).cf())
                            {
                                base.ThrowError(113, "Failed to create necessary directories.");
                            }
                        }
                    }
                }
                else
                {
                    bool flag = ProcessEntry(((FileEntry3)dst.NZ(index)).cr(), ((FileEntry3)dst.NZ(index)).cI(), ArchiveHandler.cp(index), ArchiveHandler.cY(index).ox(), index);
                    // File attributes are applied only after ProcessEntry returns true, the entry
                    // was not aborted, and the entry has a target path.
                    if (flag && !aborted)
                    {
                        if (base.writeToFile && !((FileEntry3)dst.NZ(index)).cr().Equals(""))
                        {
                            this.SetFileAttributes(new PathInfo(base.BaseDirectory + ((FileEntry3)dst.NZ(index)).cr()), ((FileEntry3)dst.NZ(index)).cS());
                        }
                    }
                }
            }
            catch (System.IO.IOException original)
            {
                this.HandleException(original);
            }
            catch (ArchiveException original2)
            {
                // For error 105, the listener receives the index and an array starting at
                // Defaults.dkk. An empty reply rethrows the exception. Otherwise the reply is
                // stored through cv, OnEntryStart runs and the extraction is retried recursively,
                // so each further 105 asks the listener again.
                if (original2.cu() == 105)
                {
                    string[] array = new string[] { Defaults.dkk };
                    this.ReportError(index, array);
                    if (array[0].Length == 0)
                    {
                        throw original2;
                    }
                    ((FileEntry3)dst.cq(index)).cv(array[0]);
                    this.OnEntryStart(index);
                    this.WriteEntry(index);
                }
                else
                {
                    throw original2;
                }
            }
        }

        /// <summary>
        /// Resolves the base directory, or the current directory when the base is empty, to a full
        /// path ending in a separator. It then resolves baseDir + relativePath. With base "/out/",
        /// "a/b.txt" gives "/out/a/b.txt" and is accepted, while "../x" gives "/x" and is rejected.
        /// The base directory itself also counts as inside. Comparisons are ordinal and ignore
        /// case.
        /// </summary>
        private bool IsInsideBaseDirectory(string relativePath)
        {
            string baseDir = base.BaseDirectory ?? "";
            string separator = System.IO.Path.DirectorySeparatorChar.ToString();
            string root = System.IO.Path.GetFullPath(baseDir.Length == 0 ? "." : baseDir);
            if (!root.EndsWith(separator))
            {
                root += separator;
            }
            string full = System.IO.Path.GetFullPath(baseDir + relativePath);
            return full.StartsWith(root, System.StringComparison.OrdinalIgnoreCase)
                || (full + separator).Equals(root, System.StringComparison.OrdinalIgnoreCase);
        }

        protected sealed internal override void CloseArchive()
        {
            // FinishWriting dereferences ArchiveHandler, so a component that was never opened
            // skips it.
            if (ArchiveHandler != null)
            {
                this.FinishWriting();
            }
        }

        public override void ResetArchive()
        {
            base.ResetArchive();

            // The setters are used so that the empty password also reaches each entry in dst.
            SetPassword("");
            SetComment("");
            SetMarkAsText(false);
            startingOffset = 0L;
        }

        #region Center Processors

        /// <summary>
        /// This method passes the given values to the listener's option handler.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="values"></param>
        public void ReportError(int index, string[] values)
        {
            if (progressListener != null && progressListener is IOptionsHandler)
            {
                ((IOptionsHandler)progressListener).SetOptions(index, values);
            }
        }

        /// <summary>
        /// Reads or writes the named setting.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        protected internal sealed override string ReadSetting(OptionReader reader)
        {
            string result;
            // Each setting follows one pattern: when cN() is true, the current value is returned
            // as text; otherwise the value is stored and Defaults.dkk is returned. Names not
            // listed here go to the base class.
            if (reader.NS("StartingOffset"))
            {
                if (reader.cN())
                {
                    // Here IsProcessing is the method declared with new, so it returns
                    // startingOffset.
                    result = "" + IsProcessing();
                }
                else
                {
                    SetStartingOffset(reader.cW());
                    result = Defaults.dkk;
                }
            }
            else if (reader.NS("markastext"))
            {
                if (reader.cN())
                {
                    result = "" + GetMarkAsText();
                }
                else
                {
                    this.SetMarkAsText(reader.ck());
                    result = Defaults.dkk;
                }
            }
            else if (reader.NS("writetoprogressevent"))
            {
                if (reader.cN())
                {
                    // The cast selects the base IsStreaming, because the unqualified name in this
                    // class returns compressionMethod.
                    result = "" + ((ArchiveComponentBase)this).IsStreaming();
                }
                else
                {
                    SetStreaming(reader.ck());
                    result = Defaults.dkk;
                }
            }
            else if (reader.NS("enablestreamingencryption"))
            {
                if (reader.cN())
                {
                    result = "" + GetStreamingEncryption();
                }
                else
                {
                    SetStreamingEncryption(reader.ck());
                    result = Defaults.dkk;
                }
            }
            else if (reader.NS("aesgenerateuniquekeys"))
            {
                if (reader.cN())
                {
                    result = "" + GetAesGenerateUniqueKeys();
                }
                else
                {
                    this.SetAesGenerateUniqueKeys(reader.ck());
                    result = Defaults.dkk;
                }
            }
            else if (reader.NS("ignoreversion"))
            {
                if (reader.cN())
                {
                    result = "" + ignoreVersion;
                }
                else
                {
                    ignoreVersion = reader.ck();
                    result = Defaults.dkk;
                }
            }
            else if (reader.NS("Files.CompressionLevel"))
            {
                // The read branch needs an index below dst.cc(); every other case takes the write
                // branch.
                if (reader.cN() && reader.cu() < dst.cc())
                {
                    result = "" + ((ZipEntry)dst.cq(reader.cu())).cD();
                }
                else
                {
                    ((ZipEntry)dst.cq(reader.cu())).ca(reader.ca());
                    result = Defaults.dkk;
                }
            }
            else if (reader.NS("Files.Salt"))
            {
                if (reader.cN() && reader.cu() < dst.cc())
                {
                    byte[] array = ((ZipEntry)dst.cq(reader.cu())).oq();
                    result = PathUtility.ND(PathUtility.No(8, array));
                }
                else
                {
                    byte[] value = PathUtility.Nc(8, PathUtility.NG(reader.cJ()));
                    ((ZipEntry)dst.cq(reader.cu())).ce(value);
                    result = Defaults.dkk;
                }
            }
            else if (reader.NS("UseFileModifiedByte"))
            {
                if (reader.cN())
                {
                    result = "" + useFileModifiedByte;
                }
                else
                {
                    useFileModifiedByte = reader.ck();
                    result = Defaults.dkk;
                }
            }
            else if (reader.NS("InheritPermissions"))
            {
                if (reader.cN())
                {
                    result = "" + inheritPermissions;
                }
                else
                {
                    inheritPermissions = reader.ck();
                    result = Defaults.dkk;
                }
            }
            else if (reader.NS("CompressionMethod"))
            {
                if (reader.cN())
                {
                    // IsStreaming, GetArchivePath and MarkAborted declared with new return
                    // compressionMethod, subAllocSize and maximumModelOrder in these three
                    // settings.
                    result = "" + IsStreaming();
                }
                else
                {
                    SetCompressionMethod(reader.ca());
                    result = Defaults.dkk;
                }
            }
            else if (reader.NS("SubAllocSize"))
            {
                if (reader.cN())
                {
                    result = "" + GetArchivePath();
                }
                else
                {
                    SetSubAllocSize(reader.ca());
                    result = Defaults.dkk;
                }
            }
            else if (reader.NS("MaximumModelOrder"))
            {
                if (reader.cN())
                {
                    result = "" + MarkAborted();
                }
                else
                {
                    SetMaximumModelOrder(reader.ca());
                    result = Defaults.dkk;
                }
            }
            else if (reader.NS("BlockSize"))
            {
                if (reader.cN())
                {
                    result = "" + blockSize;
                }
                else
                {
                    // A new block size affects only compressors created by later CreateCompressor
                    // calls.
                    blockSize = reader.ca();
                    result = Defaults.dkk;
                }
            }
            else
            {
                result = base.ReadSetting(reader);
            }
            return result;
        }

        /// <summary>
        /// This method sets the password and applies it to all entries in the buffer
        /// </summary>
        /// <param name="value"></param>
        public void SetPassword(string value)
        {
            // A null value is stored as Defaults.dkk, and the stored value is copied to every
            // entry in dst.
            password = ((value != null) ? value : Defaults.dkk);
            for (int i = 0; i < dst.cc(); i++)
            {
                ((FileEntry3)dst.cq(i)).cv(password);
            }
        }

        /// <summary>
        /// Hides the base IsStreaming; here it returns the compression method instead.
        /// </summary>
        public new int IsStreaming()
        {
            return compressionMethod;
        }

        public void SetCompressionMethod(int value)
        {
            compressionMethod = value;
        }

        /// <summary>
        /// Hides the base GetArchivePath and returns subAllocSize; base.GetArchivePath() still
        /// gives the path.
        /// </summary>
        public new int GetArchivePath()
        {
            return subAllocSize;
        }

        public void SetSubAllocSize(int value)
        {
            subAllocSize = value;
        }

        /// <summary>
        /// Hides the base MarkAborted and returns maximumModelOrder.
        /// </summary>
        public new int MarkAborted()
        {
            return maximumModelOrder;
        }

        public void SetMaximumModelOrder(int value)
        {
            maximumModelOrder = value;
        }

        public void SetEncryptionStrength(int value)
        {
            encryptionStrength = value;
        }

        public string GetComment()
        {
            return Comment;
        }

        public void SetComment(string value)
        {
            // A null comment is stored as "", so WriteString never receives null.
            if (value == null)
            {
                value = "";
            }
            Comment = value;
        }

        public EntryList GetEntries()
        {
            return dst;
        }

        protected internal override void AddEntry()
        {
            // Adds ZipEntry objects, so the FileEntry3 and ZipEntry casts elsewhere in this class
            // succeed on entries created here.
            dst.Add(new ZipEntry());
        }

        public void SetMarkAsText(bool value)
        {
            MarkAsText = value;
        }

        public bool GetMarkAsText()
        {
            return MarkAsText;
        }

        public void SetStreamingEncryption(bool value)
        {
            StreamingEncryption = value;
        }

        public bool GetStreamingEncryption()
        {
            return StreamingEncryption;
        }

        public void SetAesGenerateUniqueKeys(bool value)
        {
            // The flag is also copied to each entry in dst through cu.
            AesGenerateUniqueKeys = value;
            for (int i = 0; i < dst.cc(); i++)
            {
                ((FileEntry3)dst.cq(i)).cu(value);
            }
        }

        public bool GetAesGenerateUniqueKeys()
        {
            return AesGenerateUniqueKeys;
        }

        public sealed override void SetArchivePath(string value)
        {
            base.SetArchivePath(value);
            // A new path drops any byte array, so later reads use the path unless an input stream
            // is set.
            archiveData = null;
        }

        #endregion
    }
}
