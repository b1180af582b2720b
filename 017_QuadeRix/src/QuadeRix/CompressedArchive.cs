/*
 * Compresses one file, stream or byte array into a gzip member, or into the LZW format when the
 * mode is 1. It can also append a gzip member to an existing archive file, and it decompresses
 * gzip archives one member at a time. The shared state in work holds the gzip reader that
 * OpenReader creates lazily, a member counter, the entry and target names, and a header timestamp.
 * headerRead makes PrepareSource parse each member header only once. ExtractEntries drives the
 * read loop: TryOpenStream, then PrepareSource, then DecompressEntry for each member.
 * OperationState is set to 2 while compressing, 3 while decompressing, and is reset by finally
 * blocks. SetArchivePath, SetInputData and FlushOutput drop the reader so that the next read
 * starts from the new source.
 */
using System;
using System.Security;
using System.Security.Permissions;
namespace QuadeRix
{
  /// <summary>
  /// Bridges the ArchiveOperation base (progress, events, error helpers) with gzip and LZW streams;
  /// as an IChunkWriter2 it receives compressed output chunks when streaming is enabled.
  /// </summary>
  internal sealed class CompressedArchive : ArchiveOperation, IChunkWriter2
  {
    /// <summary>
    /// Values accepted by SetMode; the code checks for 1 to route every operation to the LZW paths
    /// and treats anything else as gzip.
    /// </summary>
    internal const int DecompressMode = 0;
    internal const int CompressMode = 1;
    
    /// <summary>
    /// True once PrepareSource has read the current member's header; cleared when a new reader is
    /// opened, when the archive path changes and after each decompressed member, so the next
    /// member's header gets read.
    /// </summary>
    private bool headerRead;
    /// <summary>
    /// Output directory for decompression; StringToString adds a trailing separator when the given
    /// path lacks one.
    /// </summary>
    protected internal string sourceName;
    /// <summary>
    /// Data to compress when not null; when null, the file named by work.c is opened instead.
    /// </summary>
    private StreamWrapper inputStream;
    /// <summary>
    /// In-memory archive used by OpenReader only when there is no InputSource and no archive path;
    /// SetArchivePath clears it.
    /// </summary>
    private byte[] archiveData;
    /// <summary>
    /// Last array passed to SetPayload, kept so that GetPayload can return it.
    /// </summary>
    private byte[] payload;
    // The mode (DecompressMode or CompressMode), the file comment and whether the header is written.
    private int LastErrorCode;
    /// <summary>
    /// Exposed as the "FileComment" setting; PrepareSource fills it from the member header's file
    /// name and the compressors pass it to writer.SetFileName.
    /// </summary>
    private string ErrorMessage;
    /// <summary>
    /// Backs the "SuggestCompressedName" setting; when true, PrepareSource replaces an empty header
    /// comment with a suggested name.
    /// </summary>
    private bool IsCompleted;
    
    private MathUtil.WorkState work = new MathUtil.WorkState();
    
    /// <summary>
    /// Starts with gzip mode, no reader, empty names and an empty payload; the listener is adopted
    /// only if it implements IListSink, otherwise Listener keeps whatever the base set.
    /// </summary>
    public CompressedArchive(object listener, object owner) : base(owner)
    {
      work.b = 0;
      
      headerRead = false;
      work.N = null;
      sourceName = "";
      LastErrorCode = 0;
      inputStream = null;
      archiveData = null;
      payload = SessionBase.emptyBytes;
      IsCompleted = false;
      ErrorMessage = "";
      work.F = "";
      work.c = "";
      work.J = 0L;
      
      if(listener is IListSink)
      {
        Listener = (IListSink) listener;
      }
    }
    
    /// <summary>
    /// Called by GzipWriterStream only when this object was passed as its chunk writer (streaming
    /// enabled); it forwards each compressed chunk with the running input byte count.
    /// </summary>
    public void WriteChunk(byte[] data, int offset, int count)
    {
      ReportProgress(data, count, ArchivePath, BytesDone);
    }
    
    public string ThrowUnspecifiedError()
    {
      return work.F;
    }
    
    /// <summary>
    /// Refused with error 125 while an operation is delivering; the name is normalised before it is
    /// stored in work.F.
    /// </summary>
    public void SetEntryName(string value)
    {
      if(IsDeliveryMode())
      {
        ThrowError(125, "Component is busy.");
      }
      work.F = NormalizeEntryPath(value);
    }
    
    /// <summary>The filename to compress.</summary>
    public string IsOverwriteAllowed()
    {
      return work.c;
    }
    /// <summary>The filename to compress.</summary>
    public void SetTargetName(string value)
    {
      // Unlike the other setters, this blocks only when OperationState is 2, the value the
      // compress and append routines set while they run.
      if(OperationState == 2)
      {
        ThrowError(125, "Component is busy.");
      }
      work.c = base.StringToString(value);
    }
    
    /// <summary>
    /// After a header has been read, returns the reader's trailer value; otherwise returns the
    /// length of the file named by work.c, or -1 if it does not exist. The "FileDecompressedSize"
    /// setting reports this value.
    /// </summary>
    public long GetArchivePath()
    {
      if(headerRead && work.N != null)
      {
        return work.N.GetTrailerCrc();
      }
      else
      {
        FileWrapper file = new FileWrapper(IsOverwriteAllowed());
        if(file.Exists())
        {
          return file.Length;
        }
        else
        {
          return -1;
        }
      }
    }
    
    public int IsStreamingEnabled()
    {
      return LastErrorCode;
    }
    
    public void SetMode(int mode)
    {
      // Any value other than 0 or 1 is ignored silently and the previous mode stays.
      if(mode == 0 || mode == 1)
      {
        LastErrorCode = mode;
      }
    }
    
    /// <summary>
    /// Finishes any pending operation first, then wraps the array as the input stream, so the next
    /// compression reads from memory instead of the file named by work.c.
    /// </summary>
    public void SetPayload(byte[] data)
    {
      if(IsDeliveryMode())
      {
        ThrowError(125, "Component is busy.");
      }
      FinishOperation();
      
      ByteArrayStream stream = new ByteArrayStream(data);
      payload = data;
      SetInputStream(stream);
    }
    
    /// <summary>
    /// Never returns null; the empty shared array stands in for a missing payload.
    /// </summary>
    public byte[] GetPayload()
    {
      if(payload == null)
      {
        return SessionBase.emptyBytes;
      }
      else
      {
        return payload;
      }
    }
    
    /// <summary>Prepares for decompression.</summary>
    private void OpenReader()
    {
      if(work.N == null)
      {
        try
        {
          if(InputSource != null)
          {
            work.N = new GzipReaderStream(InputSource);
            // Whether the caller's stream is left open follows CloseStreamAfterExtract.
            work.N.SetLeaveOpen(CloseStreamAfterExtract);
          }
          else if(EncodeStream.GetStringLength<string>(ArchivePath, 493, 474) > 0)
          {
            work.N = new GzipReaderStream(new FileReadStream(ArchivePath));
          }
          else if(archiveData != null && archiveData.Length > 0)
          {
            work.N = new GzipReaderStream(new ByteArrayStream(archiveData));
          }
        }
        catch(System.IO.IOException ex)
        {
          try
          {
            if(work.N != null)
            {
              work.N.Flush();
            }
          }
          catch(System.IO.IOException) {}
          throw new ConnectionException(ex);
        }
        work.b = 0;
        headerRead = false;
      }
    }
    
    /// <summary>
    /// Swallows open failures and reports true only when a reader exists, is not closed and has
    /// data left; ExtractEntries uses it as its loop condition.
    /// </summary>
    public bool TryOpenStream()
    {
      try
      {
        OpenReader();
      }
      catch(ConnectionException) {}
      
      return work.N != null && !work.N.isClosed ? work.N.HasRemaining() : false;
    }
    
    /// <summary>
    /// Handles four keys: a value request returns the current setting as text, otherwise the value
    /// is stored and "" is returned. "FileDecompressedSize" is read-only: a set request for it
    /// falls through to the base class.
    /// </summary>
    protected internal override string ApplyConfigProperty(OptionSet setting)
    {
      if(setting.Is("writetoprogressevent"))
      {
        if(setting.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", base.IsStreamingEnabled(), 957, 944);
        }
        SetStreamingEnabled(setting.AsBool());
      }
      else if(setting.Is("FileComment"))
      {
        if(setting.IsValueRequest())
        {
          return ErrorMessage;
        }
        ErrorMessage = setting.AsRawText();
      }
      else if(setting.Is("FileDecompressedSize") && setting.IsValueRequest())
      {
        return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(GetArchivePath(), "", 409, 404);
      }
      else if(setting.Is("SuggestCompressedName"))
      {
        if(setting.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", IsCompleted, 363, 358);
        }
        IsCompleted = setting.AsBool();
      }
      else
      {
        return base.ApplyConfigProperty(setting);
      }
      return "";
    }
    
    /// <summary>
    /// Dropping the in-memory archive and the reader makes the next OpenReader open the new path;
    /// the finally block clears the reader even when flushing it fails.
    /// </summary>
    public override void SetArchivePath(string path)
    {
      base.SetArchivePath(path);
      archiveData = null;
      headerRead = false;
      
      if(work.N != null)
      {
        try
        {
          work.N.Flush();
        }
        catch(System.IO.IOException ex)
        {
          throw new ConnectionException(ex);
        }
        finally
        {
          work.N = null;
        }
      }
    }
    
    /// <summary>
    /// Refused while busy; pending work is finished before the byte array replaces the archive path
    /// as the extraction source.
    /// </summary>
    public void SetInputData(byte[] data)
    {
      if(IsDeliveryMode())
      {
        ThrowError(125, "Component is busy.");
      }
      FinishOperation();
      
      archiveData = data;
      ArchivePath = "";
    }
    
    /// <summary>
    /// Example: "out" gets ArchiveOperation.SeparatorChar appended, while "out/" or "out\\" is kept
    /// unchanged, as SetCulture reports a trailing separator.
    /// </summary>
    public void StringToString(string path)
    {
      sourceName = base.StringToString(path);
      
      if(!(TextHelper2.Matches<string, string>(path, "", 361, 350) || SetCulture(path)))
      {
        sourceName = string.Concat(sourceName, ArchiveOperation.SeparatorChar);
      }
    }
    
    public string GetSyncObject()
    {
      return sourceName;
    }
    
    /// <summary>
    /// Returns false for an empty path; otherwise returns true only if the last character is '/' or
    /// '\\', for example "C:\\data\\" gives true.
    /// </summary>
    protected internal bool SetCulture(string path)
    {
      if(EncodeStream.GetStringLength<string>(path, 711, 752) == 0)
      {
        return false;
      }
      char last = DotStuffedReader.CharAt<string>(path, EncodeStream.GetStringLength<string>(path, 350, 361) - 1, 'ɰ', 608);
      return last == '/' || last == '\\';
    }
    
    /// <summary>
    /// Converts the value that PrepareSource stored from the member header.
    /// </summary>
    public long GetOriginalSize()
    {
      return UnixTime.FromUnixMillis(work.J);
    }
    
    public void SetInputStream(StreamWrapper stream)
    {
      inputStream = stream;
    }
    
    public void SetSourceStream(StreamWrapper stream)
    {
      InputSource = stream;
    }
    
    public void SetOutputStream(StreamWrapper stream)
    {
      OutputSink = stream;
    }
    
    /// <summary>
    /// Main gzip compression. Mode 1 goes to CompressUnix before the busy check. It stops early if
    /// RunOperation returns false or a listener asks to skip. It marks itself busy (2), streams the
    /// input through a GzipWriterStream, then optionally deletes a partial archive. Any exception
    /// flushes every stream best-effort and is rethrown by ThrowWrappedError.
    /// </summary>
    public void IsWriteToFileEnabled()
    {
      if(LastErrorCode == 1)
      {
        CompressUnix();
        return;
      }
      if(IsDeliveryMode())
      {
        ThrowError(125, "Component is busy.");
      }
      
      StreamWrapper output = OutputSink;
      GzipWriterStream writer = null;
      StreamWrapper input = inputStream;
      try
      {
        try
        {
          if(!RunOperation())
          {
            return;
          }
          // The self-compression check only runs when there is an archive path; with an input
          // stream, the source path compared is "".
          if(!TextHelper2.Matches<string, string>(ArchivePath, "", 479, 488))
          {
            string archiveFullPath = new FileWrapper(ArchivePath).GetPath();
            string sourceFullPath = input != null ? "" : new FileWrapper(work.c).GetPath();
            
            if(TextHelper2.Matches<string, string>(archiveFullPath, sourceFullPath, 809, 798))
            {
              ThrowError(112, "File cannot be compressed to itself.");
            }
          }
          
          // The one-element array acts as an out parameter for the listener; a true value cancels
          // before any output is created.
          bool[] skip = new bool[1];
          QueryFlag(0, skip);
          if(skip[0])
          {
            return;
          }
          
          // TotalSize is the source file length, or what the stream reports as available; a
          // failing stream yields 0 instead of aborting.
          if(input == null)
          {
            TotalSize = new FileWrapper(work.c).Length;
          }
          else
          {
            try
            {
              TotalSize = input.GetAvailable();
            }
            catch(System.Exception) { TotalSize = 0; }
          }
          
          OperationState = 2;
          
          if(output == null)
          {
            // With no sink and no archive path, output stays null.
            output = TextHelper2.Matches<string, string>(ArchivePath, "", 290, 277) ? null : new FileWriteStream(ArchivePath);
          }
          
          // Passing this as the chunk writer only when streaming routes compressed chunks through
          // WriteChunk.
          writer = new GzipWriterStream(output, EncodingName, StreamingEnabled ? this : null);
          if(input == null)
          {
            input = new FileReadStream(work.c);
          }
          
          if(TextHelper2.Matches<string, string>(work.F, "", 636, 587))
          {
            work.F = SuggestCompressedName();
          }
          
          writer.SetFileName(ErrorMessage);
          writer.SetComment(work.F);
          
          // Tests the field, not the local: the modification time is taken from the source file
          // only when no input stream was supplied.
          if(inputStream == null)
          {
            writer.SetModificationTime(new FileWrapper(work.c).LastModifiedMillis());
          }
          
          writer.ReserveSpace(CompressionLevel);
          byte[] buffer = new byte[ArchiveOperation.BufferSize];
          int read;
          // Stops at end of input or as soon as HasFailed is true, so an abort takes effect
          // between blocks.
          while((read = input.ReadBlock(buffer, 0, ArchiveOperation.BufferSize)) > 0 && !HasFailed)
          {
            BytesDone += read;
            // In streaming mode, progress is reported from WriteChunk with the compressed data, so
            // this call would duplicate it.
            if(!StreamingEnabled)
            {
              ReportProgress(null, 0, ArchivePath, BytesDone);
            }
            
            writer.WriteBlock(buffer, 0, read);
            OnSocketTimeout(0);
          }
          
          input.Flush();
          writer.Flush();
          
          // Equivalent to OutputSink == null || CloseStreamAfterCompress: a caller-supplied sink
          // is left untouched unless it should be closed.
          if(!(OutputSink != null && !CloseStreamAfterCompress))
          {
            output.Flush();
          }
          
          // With DeleteOnAbort, an aborted run removes the partial archive and clears the failure
          // flag, so the call ends normally.
          if(HasFailed && DeleteOnAbort)
          {
            new FileWrapper(ArchivePath).TryRemove();
            HasFailed = false;
          }
          
          OperationState = 1;
          NotifyStatus(0);
          OnSocketTimeout(0);
        }
        catch(System.Exception ex)
        {
          try
          {
            if(input != null)
            {
              input.Flush();
            }
            if(writer != null)
            {
              writer.Flush();
            }
            if(output != null)
            {
              output.Flush();
            }
            if(work.N != null)
            {
              work.N.Flush();
            }
          }
          catch(System.Exception) {}
          ThrowWrappedError(ex);
        }
      }
      finally
      {
        OperationState = 1;
      }
    }
    
    /// <summary>
    /// LZW compression of the same source, without the busy check or skip query. Opening failures
    /// map to error 112 for the archive and 111 for the source, and a codec I/O failure maps to
    /// error 150. Both streams are flushed in the finally block, whatever the outcome.
    /// </summary>
    private void CompressUnix()
    {
      StreamWrapper output = OutputSink;
      if(output == null)
      {
        try
        {
          output = new FileWriteStream(ArchivePath);
        }
        catch(System.IO.IOException)
        {
          throw new ConnectionException(112, "Unable to write to specified archive file.");
        }
      }
      StreamWrapper input = inputStream;
      if(input == null)
      {
        try
        {
          input = new FileReadStream(work.c);
        }
        catch(System.IO.IOException)
        {
          throw new ConnectionException(111, TransferPump.ReplaceText<string, string, string>("File ", work.c, " not found.", 'ĸ', 'ĳ'));
        }
      }
      try
      {
        try
        {
          TotalSize = input.GetAvailable();
        }
        catch(System.Exception) { TotalSize = 0; }
        LzwCodec.Compress(input, output, Listener, TotalSize);
      }
      catch(System.IO.IOException ex)
      {
        throw new ConnectionException(150, ExceptionMessageReader.GetExceptionMessage<System.Exception>(ex, 168, 251));
      }
      finally
      {
        try
        {
          if(output != null)
          {
            output.Flush();
          }
          if(input != null)
          {
            input.Flush();
          }
        }
        catch(System.IO.IOException) {}
      }
    }
    
    /// <summary>
    /// Mode 1 runs one LZW decompression. Otherwise each gzip member is prepared and decompressed
    /// in turn until the reader has no data left.
    /// </summary>
    public void ExtractEntries()
    {
      ThrowPendingErrors();
      if(LastErrorCode == 1)
      {
        DecompressUnix();
      }
      else
      {
        OpenReader();
        ThrowPendingErrors();
        
        try
        {
          while(TryOpenStream())
          {
            PrepareSource();
            DecompressEntry();
          }
        }
        catch(ConnectionException ex)
        {
          // Error 102 after at least one member has been decoded (work.b > 0) is reported as
          // trailing garbage with code 154 instead of failing the whole extraction. The same error
          // on the first member is rethrown.
          if(work.b > 0 && ex.ReadErrorCode() == 102)
          {
            ReportFailure("Trailing garbage data detected.", 154, work.b, "");
          }
          else
          {
            throw;
          }
        }
        // The reader is flushed at the end but not cleared, so a later OpenReader reuses it.
        try
        {
          if(work.N != null)
          {
            work.N.Flush();
          }
        }
        catch(System.IO.IOException) {}
      }
    }
    
    /// <summary>
    /// Decompresses the current gzip member. It requires an input stream, archive path or in-memory
    /// data, and sets OperationState to 3 while running and to 0 in the finally block. A member
    /// skipped by the listener, or rejected by ProcessEntry, is still drained so that the reader
    /// ends up past it.
    /// </summary>
    public void DecompressEntry()
    {
      HasFailed = false;
      if(IsDeliveryMode())
      {
        ThrowError(125, "Component is busy.");
      }
      if(!(InputSource != null || !TextHelper2.Matches<string, string>(ArchivePath, "", 233, 222) || (archiveData != null && archiveData.Length > 0)))
      {
        ThrowError(119, "A valid archive stream or filename must be specified.");
      }
      if(LastErrorCode == 1)
      {
        DecompressUnix();
      }
      else
      {
        try
        {
          try
          {
            BytesDone = 0L;
            TotalSize = new FileWrapper(ArchivePath).Length;
            OpenReader();
            PrepareSource();
            
            OperationState = 3;
            bool[] skip = new bool[1];
            // The listener gets the zero-based member index in work.b and can skip that member.
            QueryFlag(work.b, skip);
            
            if(skip[0])
            {
              SkipEntry(work.N, 0);
            }
            else
            {
              if(!TextHelper2.Matches<string, string>(sourceName, "", 932, 915))
              {
                new FileWrapper(sourceName).TryCreateDirectory();
              }
              // With an output directory, the target is that directory joined with work.c;
              // otherwise it is work.c alone.
              string target = EncodeStream.GetStringLength<string>(sourceName, 395, 444) > 0 ? PathAndCryptoSupport.JoinPaths<string, string>(sourceName, work.c, SessionBase.CodeAborted, 665) : work.c;
              if(!ProcessEntry(target, work.F, work.N, work.N.SkipHeaderByte(), 0, false))
              {
                SkipEntry(work.N, 0);
              }
            }
            // Only a completed member has its footer checked. Example: the first member notifies
            // index 0 and leaves work.b at 1, and the cleared headerRead makes the next
            // PrepareSource parse the next header.
            if(!HasFailed)
            {
              work.N.VerifyFooter();
              work.N.RewindBuffer();
              int index = work.b;
              work.b = index + 1;
              NotifyStatus(index);
              OnSocketTimeout(0);
            }
            OperationState = 1;
            headerRead = false;
          }
          catch(System.Exception ex)
          {
            try
            {
              if(work.N != null)
              {
                work.N.Flush();
              }
            }
            catch(System.Exception) {}
            
            ThrowWrappedError(ex);
          }
        }
        finally
        {
          OperationState = 0;
        }
      }
    }
    
    /// <summary>
    /// Reads to the end of the current member while updating BytesDone from the reader's total. The
    /// cast means the stream passed in must be a GzipReaderStream.
    /// </summary>
    private void SkipEntry(StreamWrapper stream, int start)
    {
      byte[] buffer = new byte[ArchiveOperation.BufferSize];
      
      while(stream.ReadBlock(buffer, 0, buffer.Length) > 0 && !HasFailed)
      {
        BytesDone = ((GzipReaderStream) stream).GetTotalRead();
        OnSocketTimeout(0);
      }
    }
    
    /// <summary>
    /// Fills in the entry names once per member. In mode 1 it only derives an output name. In gzip
    /// mode it parses the header through the reader. On an I/O failure the reader is discarded, so
    /// the next OpenReader starts over.
    /// </summary>
    public void PrepareSource()
    {
      if(IsDeliveryMode())
      {
        ThrowError(125, "Component is busy.");
      }
      if(!(InputSource != null || !TextHelper2.Matches<string, string>(ArchivePath, "", 342, 353) || (archiveData != null && archiveData.Length > 0)))
      {
        ThrowError(119, "A valid archive filename must be specified.");
      }
      try
      {
        if(!headerRead)
        {
          if(LastErrorCode == 1)
          {
            string name;
            if(TextHelper2.Matches<string, string>(ArchivePath, "", 175, 152))
            {
              // With neither an archive path nor in-memory data, it returns without setting
              // headerRead, so a later call tries again.
              if(!(archiveData != null && archiveData.Length > 0))
              {
                return;
              }
              name = "temp.uncompressed";
            }
            else
            {
              name = GetFileNamePart(ArchivePath);
              // Example: "report.Z" becomes "report"; a name without the ".Z" suffix is combined
              // with ".uncompressed" instead.
              if(MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(name, ".Z", 477, 'ǀ'))
              {
                name = EncodingHelper.Substring(name, 0, MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(name, ".Z", 385, 'Ǻ'));
              }
              else
              {
                name = PathAndCryptoSupport.JoinPaths<string, string>(name, ".uncompressed", 201, 238);
              }
            }
            work.F = name;
            work.c = name;
            
            headerRead = true;
            return;
          }
          
          OpenReader();
          if(TryOpenStream())
          {
            work.N.ToArray();
            work.N.ReadUInt32();
            // Header file name goes to ErrorMessage and header comment to work.F; the output name
            // in work.c is then derived from them by SuggestDecompressedName.
            ErrorMessage = work.N.GetFileName();
            work.F = work.N.GetComment();
            if(EncodingHelper.IsNullOrEmpty(work.F) && IsCompleted)
            {
              work.F = SuggestCompressedName();
            }
            work.c = SuggestDecompressedName();
            work.J = work.N.SkipHeaderByte();
          }
          
          headerRead = true;
        }
      }
      catch(System.IO.IOException ex)
      {
        try
        {
          if(work.N != null)
          {
            work.N.Flush();
          }
        }
        catch(System.IO.IOException) {}
        
        work.N = null;
        
        throw new ConnectionException(ex);
      }
    }
    
    /// <summary>Resets the component to a fresh state.</summary>
    public void Reset()
    {
      SetArchivePath("");
      SetOverwriteAllowed(false);
      SetStreamingEnabled(false);
      StringToString("");
      SetEncoding("");
      HasFailed = false;
      
      LastErrorCode = 0;
      inputStream = null;
      archiveData = null;
      payload = SessionBase.emptyBytes;
      ErrorMessage = "";
      work.c = ""; work.F = ""; work.J = 0;
    }
    
    /// <summary>
    /// Prefers work.c. Otherwise, if the archive path is longer than four characters and ends in
    /// ".gz", the name is the path minus the extension, as in "logs/app.log.gz" giving "app.log".
    /// Otherwise the name is the archive path joined with ".zipped". Only the file-name part is
    /// returned.
    /// </summary>
    private string SuggestCompressedName()
    {
      string name = PathAndCryptoSupport.JoinPaths<string, string>(ArchivePath, ".zipped", 730, 765);
      if(!TextHelper2.Matches<string, string>(work.c, "", 853, 866))
      {
        name = work.c;
      }
      else if(EncodeStream.GetStringLength<string>(ArchivePath, 270, 313) > 4)
      {
        string extension = TransferEventsBase.EncodeValue<string>(ArchivePath, '`', 123) as string;
        if(MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(extension, ".gz", 318, 'ģ'))
        {
          name = EncodingHelper.Substring(ArchivePath, 0, ArchivePath.Length - 3);
        }
      }
      return GetFileNamePart(name);
    }
    
    /// <summary>
    /// Prefers the header comment in work.F. Otherwise a ".gz" archive loses its extension and
    /// later members get their index, as in "a.tar.gz" giving "a.tar" for member 0 and "a.tar.2"
    /// for member 2. Otherwise the default joins the archive path, the index and ".unzipped".
    /// </summary>
    private string SuggestDecompressedName()
    {
      string name = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] { ArchivePath, ".", work.b, ".unzipped" }, 514, 'Ɂ');
      if(!TextHelper2.Matches<string, string>(work.F, "", 106, 93))
      {
        name = work.F;
      }
      else if(EncodeStream.GetStringLength<string>(ArchivePath, 672, 663) > 4)
      {
        string extension = TransferEventsBase.EncodeValue<string>(ArchivePath, 'Ĵ', SessionBase.CodeRecordError) as string;
        if(MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(extension, ".gz", 121, 'd'))
        {
          name = EncodingHelper.Substring(ArchivePath, 0, EncodeStream.GetStringLength<string>(ArchivePath, 361, 350) - 3) + (work.b > 0 ? string.Concat(".", work.b) : "");
        }
      }
      return GetFileNamePart(name);
    }
    
    /// <summary>
    /// LZW decompression, reading only from the archive path or in-memory data, never from
    /// InputSource. Names are prepared unless OperationState is 1, and the output goes to work.c
    /// inside the output directory. Any I/O failure while opening is reported as error 119.
    /// </summary>
    private void DecompressUnix()
    {
      if(IsDeliveryMode())
      {
        ThrowError(125, "Component is busy.");
      }
      if(!(!TextHelper2.Matches<string, string>(ArchivePath, "", 9, 62) || (archiveData != null && archiveData.Length > 0)))
      {
        ThrowError(119, "A valid archive filename must be specified.");
      }
      if(OperationState != 1)
      {
        PrepareSource();
      }
      StreamWrapper input = null;
      StreamWrapper output = null;
      try
      {
        if(!TextHelper2.Matches<string, string>(ArchivePath, "", 862, 873))
        {
          input = new FileReadStream(ArchivePath);
        }
        else
        {
          input = new ByteArrayStream(archiveData);
        }
        output = new FileWriteStream(PathAndCryptoSupport.JoinPaths<string, string>(sourceName, work.c, 217, 254));
      }
      catch(System.IO.IOException)
      {
        throw new ConnectionException(119, TransferPump.ReplaceText<string, string, string>("Archive file ", ArchivePath, " was not found.", 'ʹ', 'ʲ'));
      }
      try
      {
        try
        {
          TotalSize = input.GetAvailable();
        }
        catch(System.Exception) { TotalSize = 0; }
        LzwCodec.Decompress(input, output, Listener, TotalSize);
      }
      catch(System.IO.IOException ex)
      {
        throw new ConnectionException(ex);
      }
      finally
      {
        try
        {
          if(input != null)
          {
            input.Flush();
          }
          if(output != null)
          {
            output.Flush();
          }
        }
        catch(System.IO.IOException) {}
      }
    }
    
    /// <summary>
    /// Adds a new gzip member after the existing content of the archive file. It rejects mode 1,
    /// in-memory archives and an empty path before the busy check. The skip query runs before any
    /// stream is opened, and the rest follows IsWriteToFileEnabled.
    /// </summary>
    public void AppendToArchive()
    {
      if(LastErrorCode == 1)
      {
        throw new ConnectionException(SessionBase.CodeAborted, "Append is not supported by the UnixCompress compression method.");
      }
      if(archiveData != null && archiveData.Length != 0)
      {
        ThrowError(121, "Append not supported for in-memory archives.");
      }
      if(EncodeStream.GetStringLength<string>(ArchivePath, 329, 382) == 0)
      {
        ThrowError(119, "A valid archive filename must be specified.");
      }
      
      if(IsDeliveryMode())
      {
        ThrowError(125, "Component is busy.");
      }
      bool[] skip = new bool[1];
      QueryFlag(0, skip);
      if(skip[0])
      {
        return;
      }
      
      StreamWrapper output = null;
      GzipWriterStream writer = null;
      StreamWrapper input = inputStream;
      try
      {
        try
        {
          BytesDone = 0L;
          
          if(!TextHelper2.Matches<string, string>(ArchivePath, "", 391, 432))
          {
            string archiveFullPath = new FileWrapper(ArchivePath).GetPath();
            string sourceFullPath = input != null ? "" : new FileWrapper(work.c).GetPath();
            if(TextHelper2.Matches<string, string>(archiveFullPath, sourceFullPath, 523, 572))
            {
              ThrowError(112, "File cannot be compressed to itself.");
            }
          }
          
          if(input == null)
          {
            TotalSize = new FileWrapper(work.c).Length;
          }
          else
          {
            try
            {
              TotalSize = input.GetAvailable();
            }
            catch(System.Exception) { TotalSize = 0; }
          }
          
          OperationState = 2;
          
          // The second argument opens the archive for appending, so the existing members stay
          // ahead of the new one.
          output = TextHelper2.Matches<string, string>(ArchivePath, "", 779, 828) ? null : new FileWriteStream(ArchivePath, true);
          writer = new GzipWriterStream(output, EncodingName, StreamingEnabled ? this : null);
          if(input == null)
          {
            input = new FileReadStream(work.c);
          }
          
          if(TextHelper2.Matches<string, string>(work.F, "", 906, 957))
          {
            work.F = SuggestCompressedName();
          }
          
          writer.SetFileName(ErrorMessage);
          writer.SetComment(work.F);
          if(inputStream == null)
          {
            writer.SetModificationTime(new FileWrapper(work.c).LastModifiedMillis());
          }
          writer.ReserveSpace(CompressionLevel);
          byte[] buffer = new byte[ArchiveOperation.BufferSize];
          int read;
          while((read = input.ReadBlock(buffer, 0, ArchiveOperation.BufferSize)) > 0 && !HasFailed)
          {
            BytesDone = BytesDone + read;
            if(!StreamingEnabled)
            {
              ReportProgress(null, 0, ArchivePath, BytesDone);
            }
            
            writer.WriteBlock(buffer, 0, read);
            OnSocketTimeout(0);
          }
          
          input.Flush();
          writer.Flush();
          // Unlike the compress routine, the output is always flushed here, since it is a file
          // this method opened itself.
          output.Flush();
          
          if(HasFailed && DeleteOnAbort)
          {
            new FileWrapper(ArchivePath).TryRemove();
            HasFailed = false;
          }
          
          OperationState = 1;
          NotifyStatus(0);
        }
        catch(System.Exception ex)
        {
          try
          {
            if(input != null)
            {
              input.Flush();
            }
            if(writer != null)
            {
              writer.Flush();
            }
            if(output != null)
            {
              output.Flush();
            }
            if(work.N != null)
            {
              work.N.Flush();
            }
          }
          catch(System.Exception) {}
          ThrowWrappedError(ex);
        }
      }
      finally
      {
        OperationState = 1;
      }
    }
    
    /// <summary>
    /// Releases the reader so that the next operation reopens its source; the reference is cleared
    /// even if flushing fails, and the failure is wrapped as a ConnectionException.
    /// </summary>
    protected internal override void FlushOutput()
    {
      if(work.N != null)
      {
        try
        {
          work.N.Flush();
        }
        catch(System.Exception ex)
        {
          throw new ConnectionException(ex);
        }
        finally
        {
          work.N = null;
        }
      }
    }
      internal static System.IntPtr ToNativeHandle<T0>(T0 structure, int key, int seed) where T0 : nsoftware.Sys.Internal.Public.StructBase { return structure; }
  }
}
