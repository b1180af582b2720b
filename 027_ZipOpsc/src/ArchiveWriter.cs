/*
 * Provides a buffered byte writer that feeds a stream and an optional second writer, an exception
 * type that carries an error code, and two wrappers that drive zip and jar workers and pass on
 * their callbacks. ArchiveWriter gathers single bytes in a 1000-byte buffer and drains it before
 * every bulk write, flush, close or seek, so bytes reach the output in call order. When it writes
 * only to a seekable stream, it can record named positions, jump back to one and later return.
 * ArchiveWrapper and ArchiveFacade build their worker in the constructor, forward each call to it
 * and turn ZipException into ArchiveException.
 */
using FenreNix;
using System;
using System.Collections;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Web;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.IO;
using System.Resources;

namespace ZipOpsc {
using System;
using MelmeTro;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// Sends bytes to up to two targets, the ReadStream in state.Output and the optional IBufferWriter,
/// skipping whichever is null. Small writes are buffered, and bulk writes go straight through after
/// the buffer is drained.
/// </summary>
internal sealed class ArchiveWriter :
		IArchiveSink {
  /// <summary>
  /// Parallel to entryOffsets: the name at index i was recorded together with the stream position
  /// at index i, and SetPassword appends to both lists so the indexes stay aligned.
  /// </summary>
  internal ObjectList entryNames;
  internal ObjectList entryOffsets;
  /// <summary>
  /// Stream position saved by ShouldSkipEntry just before it seeks away; Close seeks back here. It
  /// starts at 0 if ShouldSkipEntry has not run.
  /// </summary>
  internal long basePosition;
  private IBufferWriter writer;
  /// <summary>
  /// Fixed at 1000 bytes; bufferedCount is the number of valid bytes at its start and never exceeds
  /// the buffer length.
  /// </summary>
  internal byte[] buffer;
  internal int bufferedCount;
  /// <summary>
  /// Held by value, so assignments such as state.isOpen change this writer's own copy.
  /// </summary>
  private ArchiveFacade.StreamState state;

  /// <summary>
  /// Sets the flag Reset reads to decide whether to close the output stream. It starts false, so
  /// the stream stays open unless this is called with true.
  /// </summary>
  public   void SetSkipAll (bool value) {
    ArchiveWriter self = this;

    bool isOpen = value;
    self.state.isOpen = isOpen;
  }
  public   ArchiveWriter (ReadStream output ,IBufferWriter writer) {
    this.entryNames = new ObjectList ();
    this.entryOffsets = new ObjectList ();
    this.basePosition = 0L;
    this.buffer = new byte[1000];
    this.bufferedCount = 0;

    bool isOpen = false;

    this.state.isOpen = isOpen;

    object stream = output;
    this.state.Output = (ReadStream)stream;

    this.writer = writer;
  }

  /// <summary>
  /// Drains any buffered bytes to each non-null target first, so they precede the new data, then
  /// writes data[offset..offset+count) to each target. Calling it with (null, 0, 0) only drains the
  /// buffer, and the other methods use it that way before flushing, closing or seeking.
  /// </summary>
  public   void WriteData (byte[] data,int offset, int count) {
      bool empty = this.bufferedCount == 0;
      if (!empty) {
	  empty = this.state.Output == null;
	  if (!empty) {
	      this.state.Output.WriteBytes (this.buffer, 0, this.bufferedCount);
	  }
	  empty = this.writer == null;
	  if (!empty) {
	      this.writer.WriteBytes (this.buffer, 0, this.bufferedCount);
	  }
	  // Reset even when both targets are null, so the buffered bytes are dropped rather than kept.
	  this.bufferedCount = 0;
      }
      empty = count == 0;
      if (!empty) {
	  empty = this.state.Output == null;
	  if (!empty) {
	      this.state.Output.WriteBytes (data, offset, count);
	  }
	  empty = this.writer == null;
	  if (!empty) {
	      this.writer.WriteBytes (data , offset, count);
	  }
      }
  }

  /// <summary>
  /// Appends one byte, the low 8 bits of value (0x1FF is stored as 0xFF). If the buffer is already
  /// full (1000 bytes), all of it goes to each target first and the count is reset to 0, so the
  /// store below always has room.
  /// </summary>
  public   void SetBufferSize (int value) {
      bool notFull = !(this.bufferedCount == this.buffer.Length);
      if (!notFull) {
	  notFull = this.state.Output == null;
	  if (!notFull) {
	      this.state.Output.WriteBytes (this.buffer, 0, this.buffer.Length);
	  }
	  notFull = this.writer == null;
	  if (!notFull) {
	      this.writer.WriteBytes (this.buffer, 0, this.buffer.Length);
	  }
	  this.bufferedCount = 0;
      }
      byte[] target = this.buffer;
      int position;
      this.bufferedCount = (position = this.bufferedCount) + 1;

      target[position] = (byte)value;
  }

  /// <summary>
  /// Drains the buffer, then flushes the output stream. The second writer is not flushed here.
  /// </summary>
  public   void Finish () {
    this.WriteData (null,0,0);

    bool noOutput = this.state.Output == null;
    if (!noOutput) {
      this.state.Output.Flush ();
    }
  }
  /// <summary>
  /// Drains the buffer, then closes the output only when SetSkipAll(true) was called. Otherwise the
  /// caller still owns the open stream.
  /// </summary>
  public   void Reset () {
    this.WriteData (null,0,0);

    bool skip = this.state.Output == null;
    if (!skip) {
      skip = !this.state.isOpen;
      if (!skip) {
	  this.state.Output.Close ();
      }
    }
  }
  /// <summary>
  /// Works only when writing to the stream alone. After the buffer is drained, the underlying
  /// stream position is exactly where the next byte will land, and that position is stored under
  /// the given name.
  /// </summary>
  public   void SetPassword (string name) {
      bool skip = this.state.Output == null || this.writer != null;
      if (!skip) {
	  this.WriteData (null,0,0);
	  ArchiveWrapper.AddToList<object,System.Collections.ArrayList>(this.entryNames,name,'ʻ','ʩ');
	  this.entryOffsets.Add (HmacSha256.GetStreamPosition<System.IO.Stream>(this.state.Output.baseStream,'ξ',921));
      }
  }
  /// <summary>
  /// Returns false without side effects unless there is no second writer and the output stream can
  /// seek. Otherwise it drains the buffer, saves the current position in basePosition, and seeks to
  /// the position recorded for name.
  /// </summary>
  public   bool ShouldSkipEntry (string name) {
    bool canSeek = this.writer == null && this.state.Output != null && BlowfishEcbTransform.IsStreamSeekable<System.IO.Stream>(this.state.Output.baseStream,177,189);
    if (!canSeek) {
      return false;
    }

    this.WriteData (null,0,0);

    this.basePosition = HmacSha256.GetStreamPosition<System.IO.Stream>(this.state.Output.baseStream,'Ð',247);

    // Searches from the newest entry backwards, so if a name was recorded twice the later position
    // wins.
    for (int index = this.entryNames.GetCount () - 1; index >= 0; --index) {
      bool matches = EncodingGuard.CompareStrings<string, string>((string)this.entryNames.GetValueAt (index),name,979,'Ϛ');
      if (matches) {
	  TarArchiver.SeekStream<System.IO.Stream>(this.state.Output.baseStream,(long)this.entryOffsets.GetValueAt (index),System.IO.SeekOrigin.Begin,423,'ƹ');

	  return true;
      }
    }

    return false;
  }
  /// <summary>
  /// Counterpart of ShouldSkipEntry: drains anything written at the earlier position, then seeks
  /// back to basePosition. It does nothing under the same conditions that make ShouldSkipEntry
  /// return false.
  /// </summary>
  public   void Close () {
    bool canSeek = this.writer == null && this.state.Output != null && BlowfishEcbTransform.IsStreamSeekable<System.IO.Stream>(this.state.Output.baseStream,878,866);
    if (!canSeek) {
      return;
    }

    this.WriteData (null,0,0);

    this.state.Output.baseStream.Seek (this.basePosition,System.IO.SeekOrigin.Begin);
  }
  /// <summary>
  /// Returns false exactly when the seek path of ShouldSkipEntry and Close is usable (no second
  /// writer, output set and seekable), and true otherwise.
  /// </summary>
  public   bool HasMoreEntries () {
    bool result;
    bool cannotSeek = this.writer != null || this.state.Output == null ||!BlowfishEcbTransform.IsStreamSeekable<System.IO.Stream>(this.state.Output.baseStream,69,73);
    if (!cannotSeek) {
	result = false;
    } else {
	result = true;
    }

    return result;
  }
}
/// <summary>
/// Carries an integer code taken from a wrapped ZipException, or -1 when none was supplied.
/// </summary>
internal class ArchiveException :
		SystemException {
  /// <summary>
  /// Adds the code to the serialized data after the base fields, under the key "code".
  /// </summary>
  [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
  public override  void GetObjectData(System.Runtime.Serialization.SerializationInfo info,System.Runtime.Serialization.StreamingContext context) {
    base.GetObjectData (info,context);

    DesDecryptor.F<System.Runtime.Serialization.SerializationInfo,string>(info,"code",this.code,117,111);
  }

  /// <summary>
  /// Replaces the error with a helper's result for as long as it is a ZipException. The loop ends
  /// at the first error that is not a ZipException, or at null.
  /// </summary>
  private static  System.Exception UnwrapInner (System.Exception error) {
    while (error != null && error is ZipException) {
      error = FileSink.h<System.Exception>(error,2,76);
    }
    return error;
  }

  private int code;

  public ArchiveException () : base() {
    this.code = -1;

    return;
  }
  internal ArchiveException (ZipException error) : this(error.FormattedMessage (),(System.Exception)error) {}

  /// <summary>
  /// The base gets the unwrapped inner exception, but the code is read from the ZipException passed
  /// in, before unwrapping.
  /// </summary>
  public ArchiveException (string message,System.Exception inner) : base(message,ArchiveException.UnwrapInner (inner)) {
    this.code = -1;

    bool notZipError = inner == null || !(inner is ZipException);
    if (!notZipError) {
	this.code = ((ZipException)inner).ErrorCode ();
    }
  }

  /// <summary>
  /// Returns null unless (key1 XOR key2) minus 16 is zero; otherwise it creates an instance of type
  /// through its parameterless constructor.
  /// </summary>
  internal static  object CreateInstance<T0>(T0 type,char key1,short key2) where T0:System.Type{
    if (((key1 ^ key2) - 16) != 0) {
      return null;
    }

    return System.Activator.CreateInstance (type);
  }
}
/// <summary>
/// Gives a zip worker a stream-based interface and passes the worker's callbacks on to an optional
/// IArchiveEvents listener.
/// </summary>
internal class ArchiveWrapper :
		IWriteSink, IExtractCallbacks, System.IDisposable {
  private IArchiveEvents events;
  private ArchiveWrapperHolders.GzipWorkerHolder context;

  public ArchiveWrapper ()
      : this((IArchiveEvents)null) {}

  /// <summary>
  /// Passes itself to the worker twice, so the worker's output and its event callbacks both come
  /// back through this object.
  /// </summary>
  public ArchiveWrapper (IArchiveEvents events)
      : base () {
    this.context = new ArchiveWrapperHolders.GzipWorkerHolder();

    this.context.Worker = null;
    this.events = null;

    this.events = events;

    // A ZipException thrown during setup is swallowed. The wrapper then stays usable with whatever
    // worker state was reached, and context.Worker may already be set.
    try {
      ArchiveWrapper self = this;
      ZipArchiveWorker worker = new ZipArchiveWorker(this,this);

      self.context.Worker = worker;

      this.context.Worker.ResetArchive ("");
      this.context.Worker.j (4);
      this.context.Worker.SetMode (0);
      this.context.Worker.SetOutputPath ("");
      this.context.Worker.SetTempPath ("");
      this.context.Worker.SetFileName ("");

    } catch (ZipException) {}

    return;
  }

  /// <summary>
  /// Safe to call more than once, because the worker reference is cleared after its first disposal.
  /// </summary>
  public void Dispose () {
    bool disposed = this.context.Worker == null;
    if (!disposed) {
        this.context.Worker.Dispose ();
	ArchiveWrapper self = this;

	self.context.Worker = null;
    }
  }

  public long GetLength () {
      long length = this.context.Worker.GetCompressedSize ();

      return length;
  }

  public void SetArchiveName (string name) {
    try {
      this.context.Worker.SetTempPath (name);
    } catch (ZipException error) {
      throw new ArchiveException(error);
    }
  }

  /// <summary>
  /// Returns the worker's GetFileName result when it is a string, and null otherwise.
  /// </summary>
  public string GetComment () {
      System.ICloneable comment = this.context.Worker.GetFileName ();

      return comment as string;
  }

  public void Commit () {
    try {
      this.context.Worker.Compress ();
    } catch (ZipException error) {
      throw new ArchiveException(error);
    }
  }

  public string GetValue (string name) {
    System.ICloneable value;

    try {
      value = this.context.Worker.y (name);
    }
    catch (ZipException error) {
      throw new ArchiveException(error);
    }

    return value as string;
  }

  public void Close () {
    try {
      this.context.Worker.Extract ();
    }
    catch (ZipException error) {
      throw new ArchiveException(error);
    }
  }

  public void Open () {
    try {
      this.context.Worker.PrepareFiles ();
    }
    catch (ZipException error) {
      throw new ArchiveException(error);
    }
  }

  public void LoadFrom (System.IO.Stream stream) {
    try {
      this.context.Worker.SetInputStream ((ReadStream)stream);
    } catch (ZipException error) {
      throw new ArchiveException(error);
    }
  }

  public void SaveTo (System.IO.Stream stream) {
    try {
      this.context.Worker.SetOutputStream ((ReadStream)stream);
    } catch (ZipException error) {
      throw new ArchiveException(error);
    }
  }

  public void WriteTo (System.IO.Stream stream) {
    try {
      this.context.Worker.SetStreamHandle ((ReadStream)stream);
    } catch (ZipException error) {
      throw new ArchiveException(error);
    }
  }

  /// <summary>
  /// Each callback does nothing when no listener was given, so flags such as skip or overwrite keep
  /// whatever values the worker set.
  /// </summary>
  public virtual void NotifyBeginFile (int index,bool[] skip) {
    bool noEvents = this.events == null;
    if (!noEvents) {
	this.events.FireBeginFile (index,skip);
    }
  }
  public virtual void NotifyEndFile (int index) {
    bool noEvents = this.events == null;
    if (!noEvents) {
	this.events.FireEndFile (index);
    }
  }

  public virtual void ReportError (string description,int errorCode,int index,string fileName, bool[] ignore) {
    bool noEvents = this.events == null;
    if (!noEvents) {
	this.events.FireError (description,errorCode,index,fileName,ignore);
    }
  }

  public virtual void ConfirmOverwrite (string[] fileNames,bool[] overwrite) {
    bool noEvents = this.events == null;
    if (!noEvents) {
	this.events.FireOverwrite (fileNames,overwrite);
    }
  }

  public virtual void ReportProgress (byte[] data,string fileName,long bytesProcessed , int percentDone) {
    bool noEvents = this.events == null;
    if (!noEvents) {
	this.events.FireProgress (data,fileName,bytesProcessed ,percentDone);
    }
  }

  /// <summary>
  /// Returns the index at which the item was placed, as ArrayList.Add does. The char arguments are
  /// not used.
  /// </summary>
  internal static  int AddToList<T0,T1>(T1 list,T0 item,char key1,char key2) where T1:System.Collections.ArrayList{
    return list.Add (item);
  }

  /// <summary>
  /// Returns value unchanged unless (key2 XOR key1) minus 21 is zero; only then does it compute
  /// value raised to exponent.
  /// </summary>
  internal static  double Power (double value,double exponent,char key1,short key2) {
    if (((key2 ^ key1) - 21) != 0) {
      return value;
    }

    return System.Math.Pow (value,exponent);
  }
}
}

namespace ZipOpsc {
/// <summary>
/// Same pattern as ArchiveWrapper over a jar worker, and it also exposes the worker's entry list by
/// index.
/// </summary>
internal class ArchiveFacade :
	IWriteSink, IExtractCallbacks, System.IDisposable {
  private IArchiveNotifier notifier;
  private AssemblyLoader.JarWorkerHolder context;

  public ArchiveFacade ()
      : this((IArchiveNotifier)null) {}

  /// <summary>
  /// Setup failures that raise ZipException are swallowed, so the facade may hold a partly
  /// configured worker.
  /// </summary>
  public ArchiveFacade (IArchiveNotifier notifier)
      : base () {
    this.context = new AssemblyLoader.JarWorkerHolder();

    this.context.Worker = null;
    this.notifier = null;

    this.notifier = notifier;

    try {
      ArchiveFacade self = this;
      JarArchiveWorker worker = new JarArchiveWorker(this,this);

      self.context.Worker = worker;

      this.context.Worker.Z ("");
      ((ArchiveCompressor)this.context.Worker).j (4);
      this.context.Worker.k ("");
      this.context.Worker.F ("");
      this.context.Worker.v ("");
      this.context.Worker.e (true);
      this.context.Worker.X (true);

    } catch (ZipException) {}

    return;
  }

  public void Dispose () {
    bool disposed = this.context.Worker == null;
    if (!disposed) {
	this.context.Worker.Dispose ();
	ArchiveFacade self = this;

	self.context.Worker = null;
    }
  }

  /// <summary>
  /// Appends to the worker's entry list, so the new entry's index equals the previous GetCount. The
  /// stream must be a ReadStream, or the cast throws InvalidCastException.
  /// </summary>
  public void AddEntry (string name,System.IO.Stream stream) {
      ArchiveWrapper.AddToList<object,System.Collections.ArrayList>(this.context.Worker.GetEntries (),new ZipEntryOptions (name,(ReadStream)stream),'Ǒ','ǃ');
  }

  public int GetCount () {
      int count = TeaCore2.GetListCount<System.Collections.ArrayList>(this.context.Worker.GetEntries (),'Ɯ',429);

      return count;
  }

  /// <summary>
  /// The index-based getters below read the ZipEntryOptions stored at index in the worker's entry
  /// list, in the order AddEntry added them.
  /// </summary>
  public long GetSize (int index) {
      long size = ((ZipEntryOptions)MatchEnumerator.GetItem<System.Collections.ArrayList>(this.context.Worker.GetEntries (),index,2,84)).A ();

      return size;
  }

  public long GetOffset (int index) {
      long offset = ((ZipEntryOptions)MatchEnumerator.GetItem<System.Collections.ArrayList>(this.context.Worker.GetEntries (),index,385,471)).R ();

      return offset;
  }

  public string GetName (int index) {
      System.Collections.IEnumerable name = ((ZipEntryOptions)MatchEnumerator.GetItem<System.Collections.ArrayList>(this.context.Worker.GetEntries (),index,282,332)).C ();

      return name as string;
  }

  public void SetName (int index,string name) {
    try {
      ((ZipEntryOptions)MatchEnumerator.GetItem<System.Collections.ArrayList>(this.context.Worker.GetEntries (),index,576,534)).R (name);
    }
    catch (ZipException error) {
      throw new ArchiveException(error);
    }
  }

  public long GetCrc (int index) {
      long crc = ((ZipEntryOptions)MatchEnumerator.GetItem<System.Collections.ArrayList>(this.context.Worker.GetEntries (),index,998,944)).B ();

      return crc;
  }

  public void SetComment (string comment) {
    try {
      this.context.Worker.v (comment);
    }
    catch (ZipException error) {
      throw new ArchiveException(error);
    }
  }

  public void Finish () {
    try {
      this.context.Worker.pK ();
    }
    catch (ZipException error) {
      throw new ArchiveException(error);
    }
  }

  public string ReadValue (string name) {
    System.ICloneable value;

    try {
      value = this.context.Worker.y (name);
    }
    catch (ZipException error) {
      throw new ArchiveException(error);
    }

    return value as string;
  }

  public void RunFilter (string filter) {
    try {
      this.context.Worker.C (filter);
    }
    catch (ZipException error) {
      throw new ArchiveException(error);
    }
  }

  public void Flush () {
    try {
      this.context.Worker.pJ ();
    }
    catch (ZipException error) {
      throw new ArchiveException(error);
    }
  }

  public void LoadFrom (System.IO.Stream stream) {
    try {
      this.context.Worker.w ((ReadStream)stream);
    }
    catch (ZipException error) {
      throw new ArchiveException(error);
    }
  }

  public void SaveTo (System.IO.Stream stream) {
    try {
      this.context.Worker.R ((ReadStream)stream);
    }
    catch (ZipException error) {
      throw new ArchiveException(error);
    }
  }

  public virtual void NotifyBeginFile (int index,bool[] skip) {
      bool noNotifier = this.notifier == null;
      if (!noNotifier) {
	  this.notifier.FireBeginFile(index,skip);
      }
  }

  public virtual void NotifyEndFile (int index) {
      bool noNotifier = this.notifier == null;
      if (!noNotifier) {
	  this.notifier.FireEndFile(index);
      }
  }

  public virtual void ReportError (string description,int errorCode,int index,string fileName, bool[] ignore ) {
      bool noNotifier = this.notifier == null;
      if (!noNotifier) {
	  this.notifier.FireError(description,errorCode,index,fileName,ignore);
      }
  }

  public virtual void ConfirmOverwrite (string[] fileNames,bool[] overwrite) {
      bool noNotifier = this.notifier == null;
      if (!noNotifier) {
	  this.notifier.FireOverwrite(fileNames,overwrite);
      }
  }

  public virtual void ReportProgress (byte[] data,string fileName,long bytesProcessed , int percentDone) {
      bool noNotifier = this.notifier == null;
      if (!noNotifier) {
	  this.notifier.FireProgress(data,fileName,bytesProcessed ,percentDone);
      }
  }

 /// <summary>
 /// Plain holder for a name, a data stream and a size; it has no behaviour of its own.
 /// </summary>
 internal sealed class EntryInfo {
  internal string entryName;
  internal ReadStream data;
  internal long size;

  internal EntryInfo () { }
}

    /// <summary>
    /// Auto layout lets the runtime choose the field order; nothing here depends on it.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    internal struct StreamState
    {
      internal ReadStream Output;
      internal bool isOpen;
    }
}
}

namespace ZipOpsc {
/// <summary>
/// Always passes an empty string as the first base argument. The second constructor builds its
/// message from inner through a helper and keeps inner as the inner exception.
/// </summary>
public class ArchiveMessageException :
	MelmeTro.RSBException {
  public ArchiveMessageException (string message)
      : base ("",message) {}

  public ArchiveMessageException (System.Exception inner)
      : base ("",Tea256Decryptor.GetExceptionMessage<System.Exception>(inner,483,482),inner) { }
}
}
