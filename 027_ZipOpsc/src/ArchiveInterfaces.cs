/*
 * Declares the callback, sink, seeking and writer contracts used around archive processing, plus a
 * reader subclass that also serves as a record writer by handing its write, level, flag, flush and
 * reset calls straight to updateWriter. Before a new mode is applied, any pending central
 * directory offset is pushed to the reader, the entry context and the writer, then cleared.
 */
using System.IO;

namespace ZipOpsc
{
  internal interface IPositionSeeker
  {
    void SeekTo(long position, int origin);
  }

  internal interface IArchiveEvents
  {
    void FireBeginFile(int index, bool[] skip);
    void FireEndFile(int index);
    void FireError(string message, int code, int index, string fileName, bool[] ignore);
    void FireOverwrite(string[] fileNames, bool[] overwrite);
    void FireProgress(byte[] data, string fileName, long bytesProcessed, int percentDone);
  }

  internal interface IArchiveSink
  {
    void SetSkipAll(bool skipAll);
    void WriteData(byte[] buffer, int offset, int count);
    void SetBufferSize(int size);
    void Finish();
    void Reset();
    void SetPassword(string password);
    bool ShouldSkipEntry(string name);
    void Close();
    bool HasMoreEntries();
  }

  /// <summary>
  /// Has the same five members as IArchiveEvents, so one class can satisfy both interfaces with a
  /// single set of public methods.
  /// </summary>
  internal interface IArchiveNotifier
  {
    void FireBeginFile(int index, bool[] skip);
    void FireEndFile(int index);
    void FireError(string message, int code, int index, string fileName, bool[] ignore);
    void FireOverwrite(string[] fileNames, bool[] overwrite);
    void FireProgress(byte[] data, string fileName, long bytesProcessed, int percentDone);
  }

  internal interface IBufferWriter
  {
    void WriteBytes(byte[] buffer, int offset, int count);
  }

  internal interface IExtractCallbacks
  {
    void ReportProgress(byte[] data, string fileName, long bytesProcessed, int percentDone);
    void ConfirmOverwrite(string[] fileNames, bool[] overwrite);
    void ReportError(string message, int code, int index, string fileName, bool[] ignore);
    void NotifyBeginFile(int index, bool[] skip);
    void NotifyEndFile(int index);
  }

  internal interface IOffsetHandler
  {
    void SeekPosition(long position, int origin);
  }

  internal interface ILengthProvider
  {
    long GetLength();
  }

  internal interface IChainedWriter : IBufferWriter
  {
    void ChainWriter(IBufferWriter next);
  }

  /// <summary>
  /// Adds ReportNames to the extract callbacks; implementers must still provide all five inherited
  /// members.
  /// </summary>
  internal interface IExtendedCallbacks : IExtractCallbacks
  {
    void ReportNames(int index, string[] names);
  }

  /// <summary>
  /// Inherits archive reading and exposes IRecordWriter by delegation, so callers can treat one
  /// object as both reader and writer.
  /// </summary>
  internal sealed class ForwardingArchiveStream : ZipArchiveReader, IRecordWriter
  {
    public void SetMode(FenreNix.ZipEntryOptions2 entry)
    {
      // Zero means no offset is pending, so the block is skipped; resetting to 0L afterwards keeps
      // later SetMode calls from applying the same offset twice.
      if (CentralDirectoryOffset != 0L)
      {
        Reader.Y(CentralDirectoryOffset);
        entryContext.SetLength(CentralDirectoryOffset);
        updateWriter.WriteLong(CentralDirectoryOffset);
        updateWriter.S();
        CentralDirectoryOffset = 0L;
      }
      // The mode reaches updateWriter only after any pending offset has been written and S has
      // run.
      updateWriter.SetMode(entry);
    }

    public void SetFlag(bool flag)
    {
      updateWriter.SetFlag(flag);
    }

    public void SetEnabled(bool enabled)
    {
      updateWriter.SetEnabled(enabled);
    }

    public void WriteInt(int value)
    {
      updateWriter.WriteInt(value);
    }

    public void WriteBytes(byte[] buffer, int offset, int count)
    {
      updateWriter.WriteBytes(buffer, offset, count);
    }

    public void SetLevel(int level)
    {
      updateWriter.SetLevel(level);
    }

    public void Reset()
    {
      updateWriter.Reset();
    }

    public void Flush()
    {
      updateWriter.Flush();
    }

    public void WriteString(string value)
    {
      updateWriter.WriteString(value);
    }

    public void WriteLong(long value)
    {
      updateWriter.WriteLong(value);
    }

    public override void Close()
    {
      // The reader side closes first; if base.Close throws, updateWriter.Close is not reached.
      base.Close();
      updateWriter.Close();
    }

    /// <summary>
    /// The generic constraint lets this assign attributes to a FileInfo or a DirectoryInfo alike.
    /// </summary>
    internal static void ApplyAttributes<T>(T target, FileAttributes attributes, short key1, short key2) where T : FileSystemInfo
    {
      target.Attributes = attributes;
    }
  }
}
