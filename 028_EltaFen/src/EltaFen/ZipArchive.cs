/*
 * Manages a zip archive: it keeps archive-level settings (password, comment, compression method
 * and model parameters, starting offset and several flags), reads an archive's directory into the
 * Entries list, writes the listed entries into a new archive, extracts single entries, and deletes
 * or updates selected entries. Reset opens the underlying ZipArchive2 in zipFile from an output
 * stream, an in-memory byte array or the archive path, then fills Entries from it. Delete, update
 * and extraction rely on that zipFile, with Start, Finish and CloseArchive driving its Reopen,
 * BeginSession and EndSession calls. Settings can also be read or written by name through
 * ParseConfigProperty.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;

namespace EltaFen
{
  /// <summary>
  /// Represents a compressed archive.
  /// </summary>
  internal partial class ZipArchive : ArchiveExtractor, ParseTable
  {
    /// <summary>
    /// Forwards the data and total to ReportProgress together with the current archive path and the
    /// bytes processed so far; the offset argument takes no part.
    /// </summary>
    public void WriteBlock(byte[] data, int offset, int total)
    {
      this.ReportProgress(data, total, ArchivePath, BytesProcessed);
    }
    /// <summary>
    /// The starting offset is kept in TotalBytes. Initialize hands it to the writer through
    /// SetArchiveOffset, and the "StartingOffset" setting reads and writes it.
    /// </summary>
    public void SetStartingOffset(long value)
    {
      TotalBytes = value;
    }
    public long PopMasterThread()
    {
      long result = TotalBytes;
      return result;
    }
    /// <summary>
    /// Reads the HasPendingChanges flag, which the "InheritPermissions" setting also reads and
    /// writes directly.
    /// </summary>
    public bool GetWriteToFile()
    {
      bool result = HasPendingChanges;
      return result;
    }
    public void SetInheritPermissions(bool value)
    {
      HasPendingChanges = value;
    }
    /// <summary>
    /// Reports the Done flag, which Initialize, WriteEntry and the delete methods check to stop
    /// early.
    /// </summary>
    internal bool ThrowUnspecifiedError()
    {
      bool result = this.Done;
      return result;
    }
    public string GetPassword()
    {
      return this.options.Password;
    }
    /// <summary>
    /// A null value becomes an empty string. The value is stored as options.Password and copied as
    /// the prefix of every entry already in Entries; BeforeEntry later turns a non-empty prefix
    /// into the password of zipFile. Entries read by LoadEntries take this value as well.
    /// </summary>
    public virtual void SetBaseFolder(string value)
    {
      this.options.Password = (value == null) ? "" : value;
      for (int j = 0; j < this.Entries.GetCount(); j++)
        ((TarEntry)this.Entries.GetItem(j)).SetPrefix(this.options.Password);
    }
    /// <summary>
    /// Returns compressionMethod, which CreateCompressor uses to choose the compressor type.
    /// </summary>
    public int UpdateElapsed()
    {
      int result = this.compressionMethod;
      return result;
    }
    public void SetCompressionMethod(int value)
    {
      compressionMethod = value;
    }
    /// <summary>
    /// RetryCount2 defaults to 64. It is the second argument given to PpmdEncodingStream and is
    /// exposed as the "SubAllocSize" setting.
    /// </summary>
    public int GetCompressionLevel()
    {
      int result = RetryCount2;
      return result;
    }
    public void SetSubAllocSize(int value)
    {
      RetryCount2 = value;
    }
    /// <summary>
    /// BufferSize2 defaults to 16. It is the first argument given to PpmdEncodingStream and is
    /// exposed as the "MaximumModelOrder" setting.
    /// </summary>
    public int ResetSession()
    {
      int result = BufferSize2;
      return result;
    }
    public void SetMaximumModelOrder(int value)
    {
      BufferSize2 = value;
    }
    public int GetReadyState()
    {
      int result = ProcessedCount;
      return result;
    }
    public void SetProgressInterval(int value)
    {
      ProcessedCount = value;
    }
    public string GetUseMasterThread()
    {
      return this.comment;
    }
    /// <summary>
    /// A null comment is stored as an empty string. Initialize writes the comment into the new
    /// archive, and LoadEntries replaces it with the comment read from an existing archive.
    /// </summary>
    public void GetFileNameOnly(string value)
    {
      if (value == null)
        value = "";
      this.comment = value;
    }
    /// <summary>
    /// Uses the as operator, so the result is null when Entries is not an ObjectList.
    /// </summary>
    public ObjectList GetStoredInt()
    {
      return this.Entries as ObjectList;
    }
    /// <summary>
    /// Appends a fresh ZipFileRecord to the end of Entries. LoadEntries depends on this: after
    /// clearing the list, the j-th call creates the record at index j.
    /// </summary>
    protected internal override void AddEntry()
    {
      ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.Entries, new ZipFileRecord(), 149, 147);
    }
    /// <summary>
    /// Turns a string into bytes. An empty string gives an empty array; otherwise the Encoding name
    /// is used when it is set, and the default encoding when it is empty. BeforeEntry uses this to
    /// turn an entry's password into bytes.
    /// </summary>
    private byte[] EncodeText(string source)
    {
      object result;
      if (S3FileService.S3Location.StringEquals<string, string>(source, "", 449, 443))
      {
        result = new byte[0];
      }
      else
      {
        if (S3FileService.S3Location.StringEquals<string, string>(this.Encoding, "", 452, 446))
          result = CertificateCodec.EncodeDefaultBytes(source);
        else
          result = CertificateCodec.EncodeWithEncodingName(source, this.Encoding);
      }
      return (byte[])result;
    }
    public void SetEnabled(bool value)
    {
      markAsText = value;
    }
    public bool GetSynchronizeEvents()
    {
      bool result = markAsText;
      return result;
    }
    /// <summary>
    /// When this flag is false, Initialize refuses with error 106 to write a password-protected
    /// archive in streaming mode or to a caller-supplied Input stream.
    /// </summary>
    public void SetEnableStreamingEncryption(bool value)
    {
      enableStreamingEncryption = value;
    }
    public bool GetOverwrite()
    {
      bool result = enableStreamingEncryption;
      return result;
    }
    /// <summary>
    /// The flag is stored and also copied to every current entry. WriteEntry passes each entry's
    /// own copy to WriteArchiveEntry, so entries added later do not pick up a changed value.
    /// </summary>
    public void SetAesGenerateUniqueKeys(bool value)
    {
      aesGenerateUniqueKeys = value;
      for (int j = 0; j < this.Entries.GetCount(); j++)
        ((TarEntry)this.Entries.GetItem(j)).SetFileEntry(value);
    }
    public bool GetMasterThread()
    {
      bool result = aesGenerateUniqueKeys;
      return result;
    }
    /// <summary>
    /// Clearing archiveData makes Reset read from the new path instead of bytes loaded earlier,
    /// because Reset prefers non-empty archiveData over the path.
    /// </summary>
    public override void SetArchivePath(String value)
    {
      base.SetArchivePath(value);
      archiveData = null;
    }
    /// <summary>
    /// Sets the Archive property to an in-memory archive.
    /// </summary>
    public void LoadInMemoryArchive(byte[] value)
    {
      // Error 125 is raised when the ArchiveOperation busy check reports true, so archive data is
      // not swapped during a running operation.
      if (((ArchiveOperation)this).PopMasterThread())
      {
        this.ThrowError(125, "Component is busy.");
      }
      try
      {
        base.GetStoredInt();
        ((ArchiveOperation)this).UpdateElapsed();
        // The array is kept as given. Emptying the path leaves archiveData as the only source
        // Reset will use when no Output stream is set.
        this.archiveData = value;
        this.ArchivePath = "";
      }
      catch (IOException exception)
      {
        this.ThrowWrapped(exception);
      }
    }
    /// <summary>
    /// Sets the Archive property to an in-memory archive.
    /// </summary>
    public void LoadFromBuffer(byte[] data, int offset, int count)
    {
      // Passes the result of CopyBytesRange for the given offset and count to LoadInMemoryArchive,
      // so the same busy check and state changes apply.
      this.LoadInMemoryArchive(CertificateCodec.CopyBytesRange(data, offset, count));
    }
    /// <summary>
    /// Gets or sets an additional parameter that controls the corresponding property or method.
    /// </summary>
    protected internal override string ParseConfigProperty(SettingParser param)
    {
      // Each branch handles one setting name. When IsEnabled is true, the current value is
      // returned as text. Otherwise the value parsed from param is stored, and the method returns
      // an empty string at the end. Names not matched here go to the base class. The "Files."
      // settings use param.GetIndex() to pick an entry.
      if (param.MatchesName("StartingOffset"))
      {
        if (param.IsEnabled())
          return RandomAccessFile.ConcatStrings<object, object>("", this.PopMasterThread(), 'ʂ', 684);
        this.SetStartingOffset(param.GetInt64());
      }
      else if (param.MatchesName("markastext"))
      {
        if (param.IsEnabled())
          return RandomAccessFile.ConcatStrings<object, object>("", this.GetSynchronizeEvents(), 'ϒ', 1020);
        this.SetEnabled(param.GetBoolean());
      }
      else if (param.MatchesName("writetoprogressevent"))
      {
        if (param.IsEnabled())
          return RandomAccessFile.ConcatStrings<object, object>("", ((ArchiveOperation)this).GetReadyState(), 'W', 121);
        this.SetStreaming(param.GetBoolean());
      }
      else if (param.MatchesName("enablestreamingencryption"))
      {
        if (param.IsEnabled())
          return RandomAccessFile.ConcatStrings<object, object>("", this.GetOverwrite(), 'Ƴ', 413);
        this.SetEnableStreamingEncryption(param.GetBoolean());
      }
      else if (param.MatchesName("aesgenerateuniquekeys"))
      {
        if (param.IsEnabled())
          return RandomAccessFile.ConcatStrings<object, object>("", this.GetMasterThread(), 'ʝ', 691);
        this.SetAesGenerateUniqueKeys(param.GetBoolean());
      }
      else if (param.MatchesName("ignoreversion"))
      {
        if (param.IsEnabled())
          return RandomAccessFile.ConcatStrings<object, object>("", this.ignoreVersion, '̗', 825);
        this.ignoreVersion = param.GetBoolean();
      }
      else if (param.MatchesName("Files.CompressionLevel"))
      {
        // Reading is allowed only when the index is below the entry count. For index 3 with 5
        // entries, the value from GetUserId of record 3 is returned.
        if (param.IsEnabled() && param.GetIndex() < this.Entries.GetCount())
          return RandomAccessFile.ConcatStrings<object, object>("", ((ZipFileRecord)this.Entries.GetItem(param.GetIndex())).GetUserId(), 'ɒ', 636);
        ((ZipFileRecord)this.Entries.GetItem(param.GetIndex())).SetUserId(param.GetInt32());
      }
      else if (param.MatchesName("Files.Salt"))
      {
        // Reading applies TransformBytesDefault with 8 to the stored extra data and decodes the
        // result as text. Writing encodes the text and applies TransformBytes with 8 before
        // storing the bytes as extra data.
        if (param.IsEnabled() && param.GetIndex() < this.Entries.GetCount())
        {
          object salt = ((ZipFileRecord)this.Entries.GetItem(param.GetIndex())).GetExtraData();
          return CertificateCodec.DecodeAsciiOrLatin1(CertificateCodec.TransformBytesDefault(8, salt as byte[]));
        }
        object value = CertificateCodec.TransformBytes(8, CertificateCodec.EncodeAsciiOrLatin1Bytes(param.GetValueText()));
        ((ZipFileRecord)this.Entries.GetItem(param.GetIndex())).SetExtraData((byte[])value);
      }
      else if (param.MatchesName("UseFileModifiedByte"))
      {
        if (param.IsEnabled())
          return RandomAccessFile.ConcatStrings<object, object>("", this.IsModified, '\u009A', 180);
        this.IsModified = param.GetBoolean();
      }
      else if (param.MatchesName("InheritPermissions"))
      {
        if (param.IsEnabled())
          return RandomAccessFile.ConcatStrings<object, object>("", this.HasPendingChanges, 'ʕ', 733);
        this.HasPendingChanges = param.GetBoolean();
      }
      else if (param.MatchesName("CompressionMethod"))
      {
        if (param.IsEnabled())
          return RandomAccessFile.ConcatStrings<object, object>("", this.UpdateElapsed(), '\u0086', 168);
        this.SetCompressionMethod(param.GetInt32());
      }
      else if (param.MatchesName("SubAllocSize"))
      {
        if (param.IsEnabled())
          return RandomAccessFile.ConcatStrings<object, object>("", this.GetCompressionLevel(), 'Ĳ', 284);
        this.SetSubAllocSize(param.GetInt32());
      }
      else if (param.MatchesName("MaximumModelOrder"))
      {
        if (param.IsEnabled())
          return RandomAccessFile.ConcatStrings<object, object>("", this.ResetSession(), 'ʩ', 647);
        this.SetMaximumModelOrder(param.GetInt32());
      }
      else if (param.MatchesName("BlockSize"))
      {
        // Unlike the other branches, BlockSize is formatted with plain String.Concat. The value is
        // the one CreateCompressor passes to DeflateEncoder for method 2.
        if (param.IsEnabled())
          return String.Concat(String.Empty, this.options.BlockSize.ToString());
        this.options.BlockSize = param.GetInt32();
      }
      else
      {
        return base.ParseConfigProperty(param);
      }
      return String.Empty;
    }
    /// <summary>
    /// Sets every setting to its default: empty password and comment, all flags false, offset 0,
    /// compression method 0, and model values 64 and 16. The listener becomes Progress only when it
    /// is an ArchiveCallback; otherwise Progress keeps whatever the base constructor left.
    /// </summary>
    public ZipArchive(object listener, object owner)
      : base(owner)
    {
      options = new AttributeRegexBuilder.TextOptions();
      this.archiveData = null;
      this.comment = "";
      this.markAsText = false;
      this.enableStreamingEncryption = false;
      this.aesGenerateUniqueKeys = false;
      this.ignoreVersion = false;
      this.IsModified = false;
      this.HasPendingChanges = false;
      this.options.Password = "";
      this.ProcessedCount = 0;
      this.TotalBytes = 0L;
      this.compressionMethod = 0;
      this.RetryCount2 = 64;
      this.BufferSize2 = 16;
      this.options.BlockSize = 9;
      // PromptForPassword and Reset later use Progress, so a listener of any other type gets no
      // password prompts.
      if (listener is ArchiveCallback)
      {
        this.Progress = (ArchiveCallback)listener;
      }
    }
    /// <summary>Adds a single file to the archive.</summary>
    protected internal virtual void WriteEntry(int f, ZipWriter am)
    {
      // The validation result sits in a one-element array so NotifyItem receives it by reference
      // and can change it. When the element is true, the entry is not written.
      bool[] sfx;
      sfx = new bool[]{this.ValidateInputFile(((TarEntry)this.Entries.GetEntry(f)).GetEntryPath(), f)};
      this.NotifyItem(f, sfx);
      if (! sfx[0])
      {
        // A directory entry without a content stream gets its attribute bits read from disk and
        // stored as its entry type, so the written record carries the directory attributes.
        if (((TarEntry)this.Entries.GetEntry(f)).GetContentStream() == null && this.IsDirectory(((TarEntry)this.Entries.GetEntry(f)).GetEntryPath()))
        {
          int s;
          s = this.ReadAttributes(new EntryInfo(((TarEntry)this.Entries.GetEntry(f)).GetEntryPath()), true);
          ((TarEntry)this.Entries.GetEntry(f)).SetEntryType(s);
        }
        int stc;
        stc = ((TarEntry)this.Entries.GetEntry(f)).GetEntryType();
        object ae;
        ae = this.WriteArchiveEntry(((TarEntry)this.Entries.GetEntry(f)).GetName(), ((TarEntry)this.Entries.GetEntry(f)).GetEntryPath(), stc, ((TarEntry)this.Entries.GetEntry(f)).GetOwnerName(), ((TarEntry)this.Entries.GetEntry(f)).GetContentStream(), DosTimeConverter.ToDosTime(((TarEntry)this.Entries.GetEntry(f)).GetFileSize()), am, ((TarEntry)this.Entries.GetEntry(f)).GetKind(), ((TarEntry)this.Entries.GetEntry(f)).GetPrefix(), ((TarEntry)this.Entries.GetItem(f)).IsFileEntry(), ((TarEntry)this.Entries.GetItem(f)).GetUserId(), ((TarEntry)this.Entries.GetItem(f)).GetExtraData());
        // Unless the run was aborted, the entry's last-modified value, group id and data offset
        // are copied back from the written record, so Entries matches what was written.
        if (! this.Done)
        {
          ((TarEntry)this.Entries.GetItem(f)).SetLastModified((ae as ArchiveEntry).GetLastModified());
          ((TarEntry)this.Entries.GetEntry(f)).SetGroupId(((ArchiveEntry)ae).GetGroupId());
          ((TarEntry)this.Entries.GetEntry(f)).SetDataOffset((ae as ArchiveEntry).GetDataOffset());
          this.IntToString(f);
        }
      }
    }
    /// <summary>
    /// Linear search comparing each entry name with val; the first match returns true, and an empty
    /// list gives false.
    /// </summary>
    public bool ContainsEntry(string val)
    {
      for (int j = 0; j < this.Entries.GetCount(); j++)
        if (S3FileService.S3Location.StringEquals<string, string>(((TarEntry)this.Entries.GetEntry(j)).GetName(), val, 167, 221))
        {
          return true;
        }
      return false;
    }
    /// <summary>Delete a file from an archive.</summary>
    public void DeleteEntries(string bQ)
    {
      bool[] selected;
      if (((ArchiveOperation)this).PopMasterThread())
      {
        this.ThrowError(125, "Component is busy.");
      }
      if (this.archiveData != null && this.archiveData.Length > 0)
      {
        // Deletion rewrites the archive through zipFile, so it is refused with error 122 while
        // non-empty in-memory bytes are loaded.
        this.ThrowError(122, "Delete not supported for in-memory archives.");
      }
      try
      {
        // Reset re-reads the directory so Entries and zipFile match the archive on disk before the
        // selection is built; State 2 marks the operation as running.
        this.Reset();
        this.zipFile.Reopen();
        this.State = 2;
        selected = new bool[this.Entries.GetCount()];
        // An entry is selected when IsOutdated is true for bQ and false for BaseFolder. For
        // example, a name that matches bQ but also matches BaseFolder stays in the archive.
        for (int j = 0; j < this.Entries.GetCount(); j++)
          selected[j] = (this.IsOutdated(((TarEntry)this.Entries.GetEntry(j)).GetName(), bQ, false) && !this.IsOutdated(((TarEntry)this.Entries.GetEntry(j)).GetName(), this.BaseFolder, false));
        this.zipFile.DeleteEntries(selected, this);
        this.State = 1;
        // After a completed delete, Reset reloads Entries so indexes match the rewritten archive.
        // Done is cleared either way so the next operation starts fresh.
        if (! this.Done)
        {
          this.Reset();
        }
        this.Done = false;
      }
      catch (IOException exception)
      {
        // State falls back to 0 before the I/O error is wrapped, so a failed delete does not leave
        // the object marked as running.
        this.State = 0;
        this.ThrowWrapped(exception);
      }
    }
    /// <summary>Delete multiple files from an archive.</summary>
    public void RemoveEntriesFromList(string bQ)
    {
      bool[] selected;
      ObjectList list;
      if (((ArchiveOperation)this).PopMasterThread())
      {
        this.ThrowError(125, "Component is busy.");
      }
      if (this.archiveData != null && this.archiveData.Length > 0)
      {
        this.ThrowError(122, "Delete not supported for in-memory archives.");
      }
      try
      {
        list = new ObjectList();
        // Copies the current entries before Reset replaces them, so per-entry settings such as
        // password prefixes survive the reload. When Clone throws, the original object is added
        // instead, so the list always has one item per entry.
        for (int j = 0; j < this.Entries.GetCount(); j++)
        {
          try
          {
            ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(list, ((TarEntry)this.Entries.GetItem(j)).Clone(), 82, 84);
          }
          catch (Exception)
          {
            ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(list, (TarEntry)this.Entries.GetItem(j), 25, 31);
          }
        }
        this.Reset();
        this.zipFile.Reopen();
        this.State = 2;
        selected = new bool[this.Entries.GetCount()];
        for (int j = 0; j < this.Entries.GetCount(); j++)
          selected[j] = (this.IsOutdated(((TarEntry)this.Entries.GetEntry(j)).GetName(), bQ, false) && !this.IsOutdated(((TarEntry)this.Entries.GetEntry(j)).GetName(), this.BaseFolder, false));
        // Unlike DeleteEntries, the saved entry list goes to zipFile.Update along with the
        // selection flags.
        this.zipFile.Update(selected, list, this);
        this.State = 1;
        if (! this.Done)
        {
          this.Reset();
        }
        this.Done = false;
      }
      catch (IOException exception)
      {
        this.State = 0;
        this.ThrowWrapped(exception);
      }
    }
    /// <summary>
    /// Output is the stream Reset reads an archive from; it takes priority over both in-memory
    /// bytes and the archive path.
    /// </summary>
    public void SetReadStream(StreamAdapter2 value)
    {
      this.Output = value;
    }
    /// <summary>
    /// Input is the stream Initialize writes a new archive to instead of the archive path.
    /// </summary>
    public void SetWriteStream(StreamAdapter2 value)
    {
      this.Input = value;
    }
    /// <summary>
    /// Method 0 gives a DeflateCompressor, 1 a PpmdEncodingStream built from BufferSize2 and
    /// RetryCount2, and 2 a DeflateEncoder with the configured block size. Any other value, for
    /// example 7, falls back to a DeflateCompressor.
    /// </summary>
    public DeflaterBase CreateCompressor()
    {
      object compressor;
      switch (this.compressionMethod)
      {
        case 0:
          compressor = new DeflateCompressor();
          break;
        case 1:
          compressor = new PpmdEncodingStream(this.ResetSession(), this.GetCompressionLevel());
          break;
        case 2:
          compressor = new DeflateEncoder(this.options.BlockSize);
          break;
        default:
          compressor = new DeflateCompressor();
          break;
      }
      return compressor as DeflaterBase;
    }
    /// <summary>Compress files into an archive.</summary>
    public override void Initialize()
    {
      ZipWriter creator = null;
      DeflaterBase e;
      try
      {
        // When Compress returns false, nothing is written and State is not changed.
        if (! this.Compress())
        {
          return;
        }
        this.State = 2;
        EntryInfo source;
        source = S3FileService.S3Location.StringEquals<string, string>(this.ArchivePath, "", 7, 125) ? null : new EntryInfo(this.ArchivePath);
        e = this.CreateCompressor();
        // The writer depends on the targets. With Input set, a ZipWriterStream writes to it,
        // getting this object as its ParseTable only in streaming mode. Streaming without a path
        // gives a stream writer with no target. Streaming with a path wraps an ArchiveWriter on
        // the file. Otherwise a ZipWriterFacade opens the file for read and write.
        if (this.Streaming && this.Input != null)
        {
          creator = new ZipWriterStream(this.Input, e, this.Encoding, (ParseTable)this);
        }
        else if (this.Input != null)
        {
          creator = new ZipWriterStream(this.Input, e, this.Encoding, null);
        }
        else if (this.Streaming && source == null)
        {
          creator = new ZipWriterStream((StreamAdapter2)null, e, this.Encoding, (ParseTable)this);
        }
        else if (this.Streaming)
        {
          creator = new ZipWriterStream(new ArchiveWriter(source), e, this.Encoding, (ParseTable)this);
        }
        else
        {
          creator = new ZipWriterFacade(new RandomAccessFile(source, "rw"), e, this.Encoding);
        }
        creator.SetArchiveOffset(this.PopMasterThread());
        creator.SetCommitOnDispose(true);
        creator.SetComment(this.comment);
        // Zip64 is switched on when the total size passes the threshold or when there are at least
        // 65534 entries; 65533 entries under the size threshold keep the plain format.
        if (this.TotalSize > ZipConstants.Zip64ThresholdBytes)
        {
          creator.SetZip64(true);
        }
        if (this.Entries.GetCount() >= 65534)
        {
          creator.SetZip64(true);
        }
        if (! S3FileService.S3Location.StringEquals<string, string>(this.options.Password, "", 818, 840) && (this.Streaming || this.Input != null))
        {
          if (! this.enableStreamingEncryption)
          {
            this.ThrowError(106, "Streaming not supported while encrypting zip files.");
          }
        }
        // Entries whose ItemSkipped flag is true are written in index order. Once Done is set,
        // later entries are passed over.
        for (int j = 0; j < this.Entries.GetCount(); j++)
        {
          if (this.ItemSkipped[j] && !this.Done)
          {
            this.WriteEntry(j, creator);
          }
        }
        // Finish is skipped after an abort. The writer is closed unless it wraps a caller-supplied
        // Input stream that should stay open.
        if (! this.Done)
        {
          creator.Finish();
        }
        if (this.Input == null || this.CloseStreamAfterCompress)
        {
          creator.Close();
        }
      }
      catch (Exception exception)
      {
        // Errors while closing after a failure are swallowed so the original exception is the one
        // reported.
        try
        {
          if ((this.Input == null || this.CloseStreamAfterCompress) && creator != null)
          {
            creator.Close();
          }
        }
        catch (Exception)
        {
        }
        this.State = 0;
        // I/O errors are wrapped, ArchiveException passes through unchanged, and any other
        // exception becomes ArchiveException 700 whose message holds the exception's type name and
        // message.
        if (exception is IOException)
        {
          this.ThrowWrapped(exception);
        }
        else if (exception is ArchiveException)
        {
          throw;
        }
        else
        {
          string typeName;
          typeName = ProcessorFactory.GetMemberName<MemberInfo>(DiagnosticHelpers.GetExceptionType<Exception>(exception, 184, 196), 'Ȳ', 637);
          string message;
          message = MelmeTro.BeldeVio.AuthenticateUser.Concat<string, string, string, string>("Unknown exception type (", typeName, "): ", ArchiveException.GetMessage(exception), 268, 'ă');
          throw new ArchiveException(700, message);
        }
      }
      this.State = 0;
      // After an aborted run, the partly written file at the archive path is deleted when Output
      // is null, ignoring any error, and ResetState clears the settings.
      if (this.Done)
      {
        try
        {
          if (this.Output == null)
            new EntryInfo(this.ArchivePath).Delete();
        }
        catch (Exception)
        {
        }
        this.ResetState();
      }
    }
    private void LoadEntries(ZipArchive2 am)
    {
      // Entries is cleared first so each AddEntry call lands at index j and lines up with archive
      // entry j.
      PropertyBag.ClearItems<ArrayList>(this.Entries, 972, 1007);
      for (int j = 0; j < am.EntryCount; j++)
      {
        ArchiveEntry e;
        e = am.GetEntry(j);
        this.AddEntry();
        ((TarEntry)this.Entries.GetEntry(j)).SetFileSize(DosTimeConverter.FromDosTime(e.GetModifiedTime()));
        ((TarEntry)this.Entries.GetEntry(j)).SetName(SymmetricTransformBase.Normalize<string>(this.StripDrive(e.GetName()), '\u00A0', 'á', 'h', 70));
        ((TarEntry)this.Entries.GetEntry(j)).SetEntryPath(SymmetricTransformBase.Normalize<string>(base.ToArchivePath(e.GetName()), '\u00A0', 'á', '̮', 768));
        ((TarEntry)this.Entries.GetEntry(j)).SetGroupId(e.GetGroupId());
        ((TarEntry)this.Entries.GetEntry(j)).SetDataOffset(e.GetDataOffset());
        ((TarEntry)this.Entries.GetEntry(j)).SetEntryType(e.GetEntryType());
        ((TarEntry)this.Entries.GetEntry(j)).SetOwnerName(e.GetOwnerName());
        ((TarEntry)this.Entries.GetEntry(j)).SetPrefix(this.options.Password);
        ((TarEntry)this.Entries.GetEntry(j)).SetValid(e.IsValid());
        ((TarEntry)this.Entries.GetEntry(j)).SetLastModified(e.GetLastModified());
        ((TarEntry)this.Entries.GetEntry(j)).SetKind(e.HasKind() ? e.GetKind() : 0);
      }
      this.comment = am.Comment;
    }
    /// <summary>Read archive details into a file list.</summary>
    public override void Reset()
    {
      if (((ArchiveOperation)this).PopMasterThread())
      {
        this.ThrowError(125, "Component is busy.");
      }
      // State 1 marks the object as busy while the directory is read.
      this.State = 1;
      try
      {
        // A previously opened archive is closed first, so only one session is open at a time.
        if (this.zipFile != null)
        {
          this.CloseArchive();
        }
        // Sources are tried in order: the Output stream, non-empty archiveData, then the archive
        // path, which must not be empty or error 119 is raised.
        if (this.Output != null)
        {
          this.zipFile = new ZipArchive2(this.Output, this.Encoding, this.Progress, this.ignoreVersion);
        }
        else
        {
          if (this.archiveData == null || this.archiveData.Length == 0)
          {
            if (S3FileService.S3Location.StringEquals<string, string>(this.ArchivePath, "", 370, 264))
            {
              this.ThrowError(119, "A valid archive filename must be specified.");
            }
            this.zipFile = new ZipArchive2(this.ArchivePath, this.Encoding, this.Progress, this.ignoreVersion);
          }
          else
          {
            this.zipFile = new ZipArchive2(this.archiveData, this.Encoding, this.Progress, this.ignoreVersion);
          }
        }
        // Entries are filled before BeginSession, so a failure in either step reaches the handler
        // below.
        this.LoadEntries(this.zipFile);
        this.zipFile.BeginSession();
      }
      catch (Exception exception)
      {
        // On any failure, Entries is emptied so it never holds a partial listing of a broken
        // archive.
        PropertyBag.ClearItems<ArrayList>(this.Entries, 84, 119);
        ((ArchiveOperation)this).UpdateElapsed();
        this.ThrowWrapped(exception);
      }
    }
    protected internal override void BeforeEntry(int f)
    {
      object password;
      // An empty prefix leaves zipFile's password as it was; otherwise the entry's password is
      // encoded and set before the entry is read.
      password = ((TarEntry)this.Entries.GetItem(f)).GetPrefix();
      if (! S3FileService.S3Location.StringEquals<string, string>(password as string, "", 573, 583))
      {
        this.zipFile.SetPassword(this.EncodeText((string)password));
      }
    }
    protected internal override void Start()
    {
      this.zipFile.Reopen();
    }
    protected internal override void Finish()
    {
      this.zipFile.BeginSession();
    }
    protected internal void CloseArchive()
    {
      this.zipFile.EndSession();
    }
    /// <summary>
    /// Extracts a file from the archive.
    /// </summary>
    protected internal override void ProcessItem(int f)
    {
      try
      {
        ArchiveEntry entry;
        entry = this.zipFile.GetEntry(f);
        if ((entry.GetEntryType() & 16) != 0)
        {
          if (ConnectionBase.MeasureLength<string>(((TarEntry)this.Entries.GetEntry(f)).GetEntryPath(), 364, 'Ÿ') > 0 && this.WriteToFile)
          {
            string directory;
            directory = EventDispatcher.JoinPair<string, string>(this.OutputPath, ((TarEntry)this.Entries.GetEntry(f)).GetEntryPath(), 421, 481);
            if (! new EntryInfo(directory).Exists())
            {
              bool created;
              created = new EntryInfo(directory).MakeDirectories();
              if (! created)
              {
                this.ThrowError(113, "Failed to create necessary directories.");
              }
            }
          }
        }
        else
        {
          bool written;
          written = this.WriteFile(((TarEntry)this.Entries.GetEntry(f)).GetEntryPath(), ((TarEntry)this.Entries.GetEntry(f)).GetName(), this.zipFile.OpenEntry(f), this.zipFile.GetEntry(f).GetModifiedTime(), f);
          if (written && !this.Done && this.WriteToFile && !S3FileService.S3Location.StringEquals<string, string>(((TarEntry)this.Entries.GetEntry(f)).GetEntryPath(), "", 635, 513))
          {
            this.SetFileAttributes(new EntryInfo(EventDispatcher.JoinPair<string, string>(this.OutputPath, ((TarEntry)this.Entries.GetEntry(f)).GetEntryPath(), 159, 219)), ((TarEntry)this.Entries.GetEntry(f)).GetEntryType());
          }
        }
      }
      catch (IOException exception)
      {
        this.ThrowWrapped(exception);
      }
      catch (ArchiveException exception)
      {
        // Error 105 triggers a password prompt. An empty answer rethrows the error. Otherwise the
        // answer becomes the entry's prefix, BeforeEntry applies it, and the extraction repeats
        // recursively, so each further 105 prompts again.
        if (exception.GetCode() == 105)
        {
          string[] password;
          password = new string[]{""};
          this.PromptForPassword(f, password);
          if (ConnectionBase.MeasureLength<string>(password[0], 240, 'ä') == 0)
          {
            throw;
          }
          ((TarEntry)this.Entries.GetItem(f)).SetPrefix(password[0]);
          this.BeforeEntry(f);
          this.ProcessItem(f);
        }
        else
        {
          throw;
        }
      }
    }
    /// <summary>
    /// Ends the zipFile session when one is open; with no archive opened this does nothing.
    /// </summary>
    protected internal override void Process()
    {
      if (this.zipFile != null)
      {
        this.CloseArchive();
      }
    }
    /// <summary>Resets the object to its initial state.</summary>
    public override void ResetState()
    {
      // After the base reset, the password and comment become empty, the markAsText flag is
      // cleared and the starting offset returns to 0. Emptying the password also clears the prefix
      // of each remaining entry.
      base.ResetState();
      this.SetBaseFolder("");
      this.GetFileNameOnly("");
      this.SetEnabled(false);
      this.TotalBytes = 0L;
    }
    /// <summary>
    /// Requests a password for the given file.
    /// </summary>
    public void PromptForPassword(int file, string[] fileName)
    {
      // The callback writes its answer into element 0 of fileName. Without an ArchiveCallback, the
      // array keeps what the caller put there, which ProcessItem treats as no password.
      if (Progress != null && (Progress is ArchiveCallback))
      {
        ((ArchiveCallback)Progress).OnPasswordRequired(file, fileName);
      }
    }
  }
}
