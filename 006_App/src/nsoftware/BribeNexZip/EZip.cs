/*
 * Wraps a ZipEngine that reports progress and file names back to this object, which relays them to
 * an optional IEZipEvents sink. The constructor applies fixed defaults: empty paths, filter and
 * password, compression level 4, overwrite mode 0, input validation, and kept directory names.
 * Callers fill the entry list with ClearEntries and AddEntry, then run engine operations through
 * Compress, Extract or RemoveEntry. ProviderExceptions from the wrapped engine calls become
 * BribeNexZipException.
 */
namespace nsoftware.BribeNexZip {
using System;
using App.Archiving;

  internal class EZip : INameReceiver, IDataReceiver, IDisposable{
	public EZip() : this((IEZipEvents)null) {
	}
    private ZipEngine engine = null;

    private IEZipEvents events = null;

    /// <summary>
    /// The sink may be null. Engine setup errors are swallowed here, so a failed setup leaves
    /// engine null and later calls throw NullReferenceException rather than BribeNexZipException.
    /// </summary>
    public EZip(IEZipEvents bribenexzip) {
      events = bribenexzip;
      try {
        // The engine is given this object as both its name receiver and its data receiver.
        engine = new ZipEngine(this, this);
        engine.SetArchivePath("");
        ((ArchiverBase)engine).SetCompressionLevel(4);
        engine.SetOverwriteMode(0);
        engine.SetFilterPattern("");
        engine.SetBasePath("");
        ((MultiFileArchiver)engine).SetValidateInput(true);
        engine.SetPassword("");
        ((MultiFileArchiver)engine).SetKeepDirectoryNames(true);
        engine.SetExtractDirectory("");
      }
      catch (ProviderException ex) {}
    }

    public void Dispose() {
      if (engine != null) {
        engine.Dispose();
        engine = null;
      }
    }

    public string GetStatus() {
      string str = ((ArchiverBase)engine).GetArchivePath();
      return str;
    }

    public void SetArchivePath(string value) {
      try {
        engine.SetArchivePath(value);
      }
      catch (ProviderException ex) {
        throw new BribeNexZipException(ex);
      }
    }

    public void ClearEntries() {
      // ClearEntries and AddEntry work on the engine's entry list directly, outside the
      // ProviderException wrapping used elsewhere.
      engine.GetEntries().Clear();
    }

    public void AddEntry(string str, System.IO.Stream value) {
      // The stream must be a ManagedStream, since any other Stream throws InvalidCastException;
      // null passes through as a null stream.
      engine.GetEntries().Add(new ZipEntry(str, (ManagedStream)value));
    }

    /// <summary>
    /// Toggles the same keep-directory-names flag that the constructor sets to true.
    /// </summary>
    public void SetOption(bool value) {
      try {
        ((MultiFileArchiver)engine).SetKeepDirectoryNames(value);
      }
      catch (ProviderException ex) {
        throw new BribeNexZipException(ex);
      }
    }

    public void Extract() {
      try {
        engine.ExtractAll();
      }
      catch (ProviderException ex) {
        throw new BribeNexZipException(ex);
      }
    }

    public string ReadEntry(string value) {
      try {
        return engine.ApplyConfigString(value);
      }
      catch (ProviderException ex) {
        throw new BribeNexZipException(ex);
      }
    }

    public void RemoveEntry(string value) {
      try {
        engine.DeleteFiles(value);
      }
      catch (ProviderException ex) {
        throw new BribeNexZipException(ex);
      }
    }

    public void SetBasePath(string value) {
      try {
        engine.StripVolumeName(value);
      }
      catch (ProviderException ex) {
        throw new BribeNexZipException(ex);
      }
    }

    public void Compress() {
      try {
        engine.ScanEntries();
      }
      catch (ProviderException ex) {
        throw new BribeNexZipException(ex);
      }
    }

    /// <summary>
    /// Callbacks relay unchanged to the sink when one exists. The same bool[] cancel array objects
    /// reach the sink, so any element it writes lands in the engine's own array.
    /// </summary>
    virtual public void OnRowFlags(int itemindex, bool[] changed) {
      if (events != null) events.OnEntryStart(itemindex, changed);
    }

    /// <summary>
    /// Names differ between the two sides: OnCount reaches the sink's OnEntryEnd, OnField reaches
    /// OnProgress, and OnRows reaches OnEntryBatch.
    /// </summary>
    virtual public void OnCount(int exceptionindex) {
      if (events != null) events.OnEntryEnd(exceptionindex);
    }

    virtual public void OnField(string filename, int exceptioncode, int bytesremaining, string description, bool[] cancel) {
      if (events != null) events.OnProgress(filename, exceptioncode, bytesremaining, description, cancel);
    }

    virtual public void OnRows(string[] changedfiles, bool[] cancel) {
      if (events != null) events.OnEntryBatch(changedfiles, cancel);
    }

    virtual public void OnNames(int exceptionindex, string[] ignorefiles) {
      if (events != null) events.OnEntryNames(exceptionindex, ignorefiles);
    }

    virtual public void OnData(byte[] databuffer, string currentfile, long bytesprocessed, int percentprocessed) {
      if (events != null) events.OnEntryData(databuffer, currentfile, bytesprocessed, percentprocessed);
    }
  }

}
