//Using directives
using System;

using nsoftware.BribeNexZip;

namespace nsoftware.BribeNexZip {
  /// <summary>
  /// Facade over ZipArchive. It forwards progress and status callbacks to the optional IEZipEvents
  /// handler, which may be null. Each call rewraps ProcessingException as BribeNexZipException,
  /// keeping the error code.
  /// </summary>
  internal class EZip : FormulaEngine.Mee, ArchiveHandler, System.IDisposable {
    public EZip() : this ((IEZipEvents) null) {}
    FormulaEngine.ZipArchive archive = null;
    IEZipEvents events = null;

    /// <summary>
    /// Sets up the archive with its defaults. A ProcessingException during setup is swallowed, so
    /// construction succeeds with whatever settings were applied before it; if the ZipArchive
    /// constructor itself throws, archive stays null.
    /// </summary>
    public EZip(IEZipEvents handler) {
      this.events = handler;
      try {
        archive = new FormulaEngine.ZipArchive(this, this);
        archive.SetArchivePath("");
        archive.SetCompressionLevel(4);
        archive.SetDefaultCompressionLevel(0);
        archive.SetTargetPath("");
        archive.SetBaseDirectory("");
        archive.SetPromptOnOverwrite(true);
        archive.SetPassword("");
        archive.SetExpandDirectories(true);
        archive.SetComment("");
      } catch (FormulaEngine.ProcessingException) {
      }
    }

    /// <summary>
    /// Clearing archive makes a second Dispose do nothing.
    /// </summary>
    public void Dispose() {
      if (archive != null) {
        archive.Dispose();
        archive = null;
      }
    }

    public string GetDescription() {
      return archive.GetArchivePath();
    }

    public void SetOutputFile(string newValue) {
      try {
        archive.SetArchivePath(newValue);
      } catch(FormulaEngine.ProcessingException exc) {
        throw new nsoftware.BribeNexZip.BribeNexZipException(exc);
      }
    }
    /// <summary>
    /// Not wrapped in a try block, so exceptions from the entry list pass through without being
    /// rewrapped.
    /// </summary>
    public void ClearEntries() {
      archive.GetEntries().Clear();
    }
    public void AddStreamEntry(string archiveName, System.IO.Stream sStream) {
      // sStream must actually be a StreamWrapper2; any other Stream type fails the cast with
      // InvalidCastException, which is not rewrapped.
      archive.GetEntries().Add(new FormulaEngine.EncryptedFileEntry(archiveName, (FormulaEngine.StreamWrapper2)sStream));
    }
    public void SetOption(bool newValue) {
      try {
        archive.SetExpandDirectories(newValue);
      } catch(FormulaEngine.ProcessingException exc) {
        throw new nsoftware.BribeNexZip.BribeNexZipException(exc);
      }
    }
    /// <summary>
    /// Forwards to archive.Append; failures come back as BribeNexZipException carrying the original
    /// error code.
    /// </summary>
    public void Process() {
      try {
        archive.Append();
      } catch(FormulaEngine.ProcessingException exc) {
        throw new nsoftware.BribeNexZip.BribeNexZipException(exc);
      }
    }
    public string GetSetting(string comment) {
      try {
        return archive.fB(comment);
      } catch(FormulaEngine.ProcessingException exc) {
        throw new nsoftware.BribeNexZip.BribeNexZipException(exc);
      }
    }
    public void SetPassword(string encryptionPassword) { 
      try {
        archive.Delete(encryptionPassword);
      } catch(FormulaEngine.ProcessingException exc) {
        throw new nsoftware.BribeNexZip.BribeNexZipException(exc);
      }
    }
    public void SetCharset(string decryptionPassword) { 
      try {
        archive.ToArchiveSeparators(decryptionPassword);
      } catch(FormulaEngine.ProcessingException exc) {
        throw new nsoftware.BribeNexZip.BribeNexZipException(exc);
      }
    }
    public void Save() { 
      try {
        archive.ScanItems();
      } catch(FormulaEngine.ProcessingException exc) {
        throw new nsoftware.BribeNexZip.BribeNexZipException(exc);
      }
    }

    /// <summary>
    /// Each notifier does nothing without a handler. The bool arrays are passed as the same
    /// references, so values a handler stores in them reach the archive code that supplied them.
    /// </summary>
    public virtual void NotifyEntryStatus(int index, bool[] recurse) {
      if (events != null) {
        events.EntryStatus(index, recurse);
      }
    }
    public virtual void NotifyProgress(int index) {
      if (events != null) {
        events.EntryCompleted(index);
      }
    }
    public virtual void NotifyFileInfo(string archiveName, int current, int total, string fileDateTime, bool[] overwrite) {
      if (events != null) {
        events.FileProgress(archiveName, current, total, fileDateTime, overwrite);
      }
    }
    public virtual void NotifyFileList(string[] fileNames, bool[] abort) {
      if (events != null) {
        events.ExtractStatus(fileNames, abort);
      }
    }
    public virtual void NotifyEntryError(int code, string[] names) {
      if (events != null) {
        events.EntryNames(code, names);
      }
    }
    /// <summary>
    /// The data array, offset and length are passed on unchanged, so the handler sees the same
    /// range the archive reported.
    /// </summary>
    public virtual void NotifyData(byte[] data, string archiveName, long offset, int length) {
      if (events != null) {
        events.DataBlock(data, archiveName, offset, length);
      }
    }

  }

}
