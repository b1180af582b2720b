using System;
using System.Collections;
using System.IO;

namespace QuadeRix {

  internal abstract class ArchiveExtractorBase : ArchiveOperation {

    protected internal string BasePath;
    protected internal ElementList items;
    protected internal bool[] itemFailed;
    protected internal string destination;
    protected internal int flags;
    protected internal bool overwrite;
    protected internal bool HasPendingData;
    internal byte[] readBuffer;
    internal bool isSetupDone;
    internal bool initialized;
    internal string comment;
    internal long totalSize;
    internal bool isLocked;
    internal int retryCount;

    protected internal abstract void ProcessItem(int index);
    public abstract void Prepare();
    public abstract void Reset2();
    protected internal abstract void BeginOperation();
    protected internal abstract void EndOperation();

    public ArchiveExtractorBase(object owner) : base(owner) {
      BasePath = "";
      items = new ElementList();
      itemFailed = new bool[0];
      destination = "";
      flags = 0;
      HasPendingData = false;
      ShouldOverwrite = true;
      overwrite = true;
    }

    public override void SetArchivePath(string path) {
      // Changing the archive is refused while busy. Entry metadata is cleared before the archive
      // is switched.
      if (base.IsDeliveryMode()) {
        ThrowError(125, "Component is busy.");
      }

      try {
        this.IsDeliveryMode();
        base.FinishOperation();
        base.SetArchivePath(path);
      }
      catch (IOException ex) {
        ThrowWrappedError(ex);
      }
    }

    /// <summary>
    /// Setting mtime and stored length to -1 on every entry marks them as unknown after the archive
    /// changes.
    /// </summary>
    protected internal new void IsDeliveryMode() {
      for (int index = 0; index < items.GetCount(); index++) {
        ((TarHeader)items.GetAt(index)).SetMtime(-1L);
        ((TarHeader)items.GetAt(index)).SetStoredLength(-1L);
      }
    }

    public void SetItemName(int index, string name) {
      // State 3 means extraction is running. Any state other than 2 first finishes the pending
      // operation.
      if (OperationState == 3) {
        ThrowError(125, "Component is busy.");
      }

      try {
        if (OperationState != 2) {
          base.FinishOperation();
          this.IsDeliveryMode();
        }

        if (!(index >= 0 && index < items.GetCount())) {
          ThrowError(117, "Index out of range.");
        }

        ((TarHeader)items.GetAt(index)).SetFileName(NormalizeEntryPath(name));
      }
      catch (IOException ex) {
        ThrowWrappedError(ex);
      }
    }

    public void SetDestination(string value) {
      if (base.IsDeliveryMode()) {
        ThrowError(125, "Component is busy.");
      }

      destination = value;
    }

    public new string IsWriteToFileEnabled() {
      return destination;
    }

    private void SetFlags(int value) {
      if (base.IsDeliveryMode()) {
        ThrowError(125, "Component is busy.");
      }

      flags = value;
    }

    /// <summary>
    /// A numeric value is used as is. Otherwise the letters H, S, A and R set bits 2, 4, 32 and 1.
    /// Example: "HR" gives 3.
    /// </summary>
    private void ParseFlags(string text) {
      try {
        int value = IntParser.Parse(text);
        SetFlags(value);
        return;
      }
      catch (Exception) {
      }

      int parsed = 0;
      text = EnumParser.TrimText<string>(text, 899, 906);
      if (SocketSupport.IndexOfChar<string>(text, 'H', 333, 267) != -1) {
        parsed |= 2;
      }
      if (SocketSupport.IndexOfChar<string>(text, 'S', 515, 581) != -1) {
        parsed |= 4;
      }
      if (SocketSupport.IndexOfChar<string>(text, 'A', 93, 27) != -1) {
        parsed |= 32;
      }
      if (SocketSupport.IndexOfChar<string>(text, 'R', 304, 374) != -1) {
        parsed |= 1;
      }
      SetFlags(parsed);
    }

    /// <summary>
    /// Builds the letter form of the flags in the order H, S, A, R, the reverse of ParseFlags.
    /// </summary>
    public new string ThrowUnspecifiedError() {
      System.ICloneable hd = "";

      if ((flags & 2) == 2) {
        hd = PathAndCryptoSupport.JoinPaths<string, string>((string)hd, "H", 116, 83);
      }
      if ((flags & 4) == 4) {
        hd = PathAndCryptoSupport.JoinPaths<string, string>(hd as string, "S", 167, 128);
      }
      if ((flags & 32) == 32) {
        hd = PathAndCryptoSupport.JoinPaths<string, string>(hd as string, "A", 791, 816);
      }
      if ((flags & 1) == 1) {
        hd = (string)hd + "R";
      }

      return (string)hd;
    }

    public bool GetRecursive() {
      return HasPendingData;
    }

    public void SetRecursive(bool value) {
      HasPendingData = value;
    }

    public void SetCreateDirectories(bool value) {
      ShouldOverwrite = value;
    }

    public new bool FinishOperation() {
      return ShouldOverwrite;
    }

    public void SetOverwrite(bool value) {
      if (base.IsDeliveryMode()) {
        ThrowError(125, "Component is busy.");
      }

      overwrite = value;
    }

    public new bool GetCompressionLevel() {
      return overwrite;
    }

    public virtual void SetBasePath(string path) {
      BasePath = this.StringToString(path);
      // A trailing separator is added unless the path is empty or already ends in one, so joining
      // with an entry name gives a proper path.
      if (!(TextHelper2.Matches<string, string>(path, "", 910, 953) || WriteString(path))) {
        BasePath = string.Concat((object)BasePath, (object)ArchiveOperation.SeparatorChar);
      }
    }

    public new string IsOverwriteAllowed() {
      return BasePath;
    }

    protected internal override string ApplyConfigProperty(OptionSet option) {
      System.ICloneable hd;

      if (option.HasName("excludedattributes")) {
        if (option.IsQuery()) {
          hd = PathAndCryptoSupport.JoinPaths<string, string>("", this.ThrowUnspecifiedError(), 311, 272);
        }
        else {
          ParseFlags(option.GetString());
          hd = "";
        }
      }
      else if (option.HasName("GuiAvailable")) {
        if (option.IsQuery()) {
          hd = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)IsGuiAvailable(), 318, 307);
        }
        else {
          SetExtendedFlag(option.GetBool());
          hd = "";
        }
      }
      else if (option.HasName("ExtractFilesOnly")) {
        if (option.IsQuery()) {
          hd = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)GetRecursive(), 411, 406);
        }
        else {
          SetRecursive(option.GetBool());
          hd = "";
        }
      }
      else {
        hd = base.ApplyConfigProperty(option);
      }

      return (string)hd;
    }

    protected internal bool ExtractFile(string path, string entryName, StreamWrapper stream, long modified, int attributes) {
      // With an empty path, or when writing to disk is off, the base path check is skipped and the
      // entry goes straight to ProcessEntry with the path as given.
      if (!(TextHelper2.Matches<string, string>(path, "", 872, 863) || !WriteToFile)) {
        path = PathAndCryptoSupport.JoinPaths<string, string>(this.BasePath, path, 340, 371);
        // Joined with BasePath, the path is resolved to a full path and must stay under it, so
        // entry names holding ".." or a rooted path are refused before anything is written.
        if (!IsBelowBasePath(path)) {
          throw new ConnectionException(112, TransferPump.ReplaceText<string, string, string>("Can't write file ", path, ": it lies outside of the base path.", '˼', '˷'));
        }
        base.EnsureParentDirectory(path);

        // FileExists only reports true when a directory is found at the path. A directory entry
        // (name ending in "/") then just has its time updated, while a file entry colliding with a
        // directory is an error.
        if (FileExists(path)) {
          if (!MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(entryName, "/", 470, 'ǋ')) {
            throw new ConnectionException(112, TransferPump.ReplaceText<string, string, string>("Can't write file ", path, ": a directory of that name already exists.", '˼', '˷'));
          }

          if (PreserveModifiedTime) {
            new FileWrapper(path).SetLastModified(modified);
          }

          // Directory entries that already exist skip ProcessEntry entirely and count as success.
          return true;
        }
      }

      try {
        return this.ProcessEntry(path, entryName, stream, modified, attributes, false);
      }
      catch (IOException ex) {
        ThrowWrappedError(ex);
      }

      return false;
    }

    /// <summary>
    /// Both sides go through Path.GetFullPath, so "." and ".." segments are collapsed before the
    /// prefix test. An empty BasePath means the current directory.
    /// </summary>
    private bool IsBelowBasePath(string path) {
      char[] separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
      // A separator is added after trimming so a base of "C:\out" does not accept "C:\outside\x":
      // the root becomes "C:\out\" and "C:\outside\x\" does not start with it.
      string root = Path.GetFullPath(string.IsNullOrEmpty(this.BasePath) ? "." : this.BasePath).TrimEnd(separators) + Path.DirectorySeparatorChar;
      string full = Path.GetFullPath(path).TrimEnd(separators) + Path.DirectorySeparatorChar;
      // Case is ignored, matching the file systems this targets. A path equal to the base itself
      // also passes, because both sides get the same trailing separator.
      return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    protected internal new bool IntToString(int index) {
      TarHeader item = (TarHeader)items.GetAt(index);

      if (TextHelper2.Matches<string, string>(item.GetPath(), "", 1020, 971)) {
        return false;
      }

      // An entry whose attribute bits intersect the excluded flags is skipped.
      if ((flags & item.GetLookupText()) != 0) {
        return true;
      }

      // The archive file itself is never added as one of its own entries.
      if (!TextHelper2.Matches<string, string>(ArchivePath, "", 477, 490)) {
        string itemPath = new FileWrapper(item.GetPath()).GetPath();
        string archiveFullPath = new FileWrapper(ArchivePath).GetPath();
        if (TextHelper2.Matches<string, string>(itemPath, archiveFullPath, 327, 368)) {
          return true;
        }
      }

      // Entries matching a destination pattern are skipped. The patterns are resolved to full
      // paths first.
      return NeedsUpdate(item.GetPath(), destination, true);
    }

    protected internal bool ValidateSource(string path, int index) {
      bool failed;
      TarHeader item = (TarHeader)items.GetAt(index);

      // A stream-backed entry has no source file, so it must have a name to store under.
      if (item.GetContentStream() != null) {
        if (EncodeStream.GetStringLength<string>(item.GetFileName(), 629, 578) == 0) {
          throw new ConnectionException(124, "Must specify a compressed name when using the InputStream functionality.");
        }

        failed = false;
      }
      else if (TextHelper2.Matches<string, string>(path, "", 879, 856)) {
        failed = true;
      }
      else if (new FileWrapper(path).IsDirectory()) {
        failed = false;
      }
      else {
        try {
          // Opening the file only checks it can be read. The failure is reported under this
          // entry's index and it is marked failed.
          StreamWrapper stream = new FileReadStream(path);
          (stream as FileReadStream).Flush();
        }
        catch (IOException) {
          ReportFailure("Could not open file for read.", 111, index, path);
          return true;
        }

        failed = false;
      }

      return failed;
    }

    protected internal new bool IsStreamingEnabled() {
      if (base.IsDeliveryMode()) {
        ThrowError(125, "Component is busy.");
      }

      base.FinishOperation();
      BytesDone = 0L;
      TotalSize = 0L;

      // The array only grows. Slots beyond the current count are left over and never read.
      if (itemFailed.Length < items.GetCount()) {
        itemFailed = new bool[items.GetCount()];
      }

      for (int index = 0; index < items.GetCount(); index++) {
        TarHeader item = (TarHeader)items.GetAt(index);
        // An entry with no stored name takes the file-name part of its source path.
        if (TextHelper2.Matches<string, string>(item.GetFileName(), "", 774, 817)) {
          item.SetFileName(GetFileNamePart(item.GetPath()));
        }

        bool skip = this.IntToString(index);
        // The inverted skip result is stored, so itemFailed is true for entries that will be
        // written.
        itemFailed[index] = !skip;
        if (!skip) {
          if (item.GetContentStream() != null) {
            // Streamed entries are sized from their stream length, file entries from the stored
            // length.
            TotalSize += MelmeTro.help.mft.pg_idocconnect_rst.GetStreamLength<System.IO.Stream>(item.GetContentStream().baseStream, 572, 'Ȓ');
          }
          else {
            TotalSize += item.GetStoredLength();
          }
        }
      }

      return true;
    }

    protected internal override bool RunOperation() {
      bool result;

      if (base.IsDeliveryMode()) {
        ThrowError(125, "Component is busy.");
      }

      base.FinishOperation();

      if (!base.RunOperation()) {
        result = false;
      }
      else {
        result = IsStreamingEnabled();
      }

      return result;
    }

    private void ExtractItems(bool filtered) {
      OperationState = 3;

      for (int index = 0; index < items.GetCount(); index++) {
        // HasFailed can be set while an entry is processed or reported, and it stops the loop
        // before the next entry.
        if (HasFailed) {
          break;
        }

        // A one-element array lets QueryFlag change the skip decision. It starts as "skip" when
        // filtering is on and the entry was not selected.
        bool[] decision = new bool[] { filtered && !itemFailed[index] };
        QueryFlag(index, decision);
        if (decision[0]) {
          continue;
        }

        TarHeader item = (TarHeader)items.GetAt(index);
        // Entries whose attribute bits intersect the excluded flags are never extracted, even if a
        // pattern selected them.
        if ((item.GetLookupText() & flags) != 0) {
          continue;
        }

        this.OnItemStarting(index);

        try {
          // Drops the folder part of the stored path so the entry is written by file name only.
          if (GetRecursive()) {
            item.SetPath(GetFileNamePart(item.GetPath()));
          }

          this.ProcessItem(index);
        }
        catch (ConnectionException ex) {
          // The state drops to 1 while the failure is reported and then goes back to 3, so a
          // handler called from ReportFailure does not see the component as busy. The loop then
          // continues with the next entry.
          OperationState = 1;
          ReportFailure(ex.Describe(), ex.ReadErrorCode(), index, item.GetPath());
          OperationState = 3;
        }

        NotifyStatus(index);
      }

      OperationState = 1;
    }

    protected internal virtual void OnItemStarting(int index) {
    }

    private void RunExtraction(bool filtered, string patterns) {
      if (base.IsDeliveryMode()) {
        ThrowError(125, "Component is busy.");
      }
      try {
        HasFailed = false;

        // State 1 means idle. Any other state is reset first so a new run does not inherit a
        // half-finished one.
        if (OperationState != 1) {
          Reset2();
        }

        BeginOperation();

        BytesDone = 0L;
        TotalSize = 0L;

        if (filtered) {
          if (itemFailed.Length < items.GetCount()) {
            itemFailed = new bool[items.GetCount()];
          }

          for (int index = 0; index < items.GetCount(); index++) {
            TarHeader item = (TarHeader)items.GetAt(index);
            // An entry is selected when it matches one of the patterns and none of the destination
            // patterns. Here itemFailed holds "selected", not failure, and ExtractItems reads it
            // that way.
            itemFailed[index] = NeedsUpdate(item.GetFileName(), patterns, false) && !NeedsUpdate(item.GetFileName(), destination, false);
            if (itemFailed[index]) {
              // Only selected entries count toward TotalSize, so progress is measured against the
              // filtered set.
              TotalSize = TotalSize + item.GetStoredLength();
            }
          }
        }
        else {
          for (int index = 0; index < items.GetCount(); index++) {
            TotalSize = TotalSize + ((TarHeader)items.GetAt(index)).GetStoredLength();
          }
        }

        ExtractItems(filtered);

        this.EndOperation();
      }
      catch (Exception ex) {
        // On any failure the entry list is cleared and the operation finished before the error is
        // rethrown, so a partly read list is never kept.
        ListClearer.ClearList<ArrayList>(items, '̙', '͊');
        base.FinishOperation();
        ThrowWrappedError(ex);
      }
    }

    public new virtual void GetArchivePath() {
      RunExtraction(false, "");
    }

    public virtual void ExtractMatching(string patterns) {
      RunExtraction(true, patterns);
    }

    /// <summary>
    /// When file is null it is built from path and isDirectory is read from disk, so the
    /// isDirectory argument passed in is ignored.
    /// </summary>
    protected internal void ExtractDirectory(string path, string entryName, ElementList list, FileWrapper file, bool isDirectory, bool recursive) {
      if (file == null) {
        file = new FileWrapper(path);
        isDirectory = file.IsDirectory();
      }

      string fullPath = file.GetPath();

      // The archive being written is never added as an entry of itself.
      if (!TextHelper2.Matches<string, string>(ArchivePath, "", 175, 152)) {
        string archiveFullPath = new FileWrapper(ArchivePath).GetPath();
        if (TextHelper2.Matches<string, string>(fullPath, archiveFullPath, 529, 550)) {
          return;
        }
      }

      // Paths already in the list are skipped, so repeating a file in a request adds it only once.
      if (NameTextHolder.ContainsValue<object, ArrayList>(list, fullPath, 'ͧ', 868)) {
        return;
      }

      // A directory with an empty entry name gets no entry of its own, but its children are still
      // visited when recursion is on.
      if (!(isDirectory && !(EncodeStream.GetStringLength<string>(entryName, 397, 442) > 0))) {
        this.AddItem();

        // Directory entries are stored with a trailing "/", which is how ExtractFile recognizes
        // them.
        if (isDirectory && !WriteString(entryName)) {
          entryName = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(entryName, (object)'/', 629, 632);
        }

        TarHeader last = (TarHeader)items.GetAt(items.GetCount() - 1);
        last.SetFileName(entryName);
        last.SetPath(path);
        int attributes = ComputeAttributeFlags(file, isDirectory);
        last.SetFlags(new IntParser(attributes).GetValue());
      }

      if (isDirectory && recursive) {
        object copy = file.Duplicate();
        string[] names = (copy as FileWrapper).GetFileNames() as string[];
        // A folder that cannot be listed adds nothing more and raises no error.
        if (names == null) {
          return;
        }

        for (int index = 0; index < names.Length; index++) {
          string childPath = PathAndCryptoSupport.JoinPaths<string, string>(EnsureTrailingSeparator(path), names[index], 469, 498);
          string childName = PathAndCryptoSupport.JoinPaths<string, string>(EnsureTrailingSeparator(entryName), names[index], 646, 673);
          // Children pass null so each one reads its own directory flag. Entry names use the
          // parent's name as their prefix.
          ExtractDirectory(childPath, childName, list, null, false, recursive);
        }
      }
    }

    protected internal virtual void AddItem() {
      SessionHandler.CollectState<ArrayList, object>(items, new TarHeader(), 966, 931);
    }

    private static string EnsureTrailingSeparator(string path) {
      string result;

      if (EncodeStream.GetStringLength<string>(path, 222, 233) == 0) {
        result = "";
      }
      else {
        char last = DotStuffedReader.CharAt<string>(path, EncodeStream.GetStringLength<string>(path, 884, 835) - 1, 'ɑ', 577);
        if (last != ArchiveOperation.SeparatorChar && last != '/') {
          result = string.Concat((object)path, (object)ArchiveOperation.SeparatorChar);
        }
        else {
          result = path;
        }
      }

      return result;
    }

    /// <summary>
    /// Walks one folder, adding names that match the wildcard. Subfolders are entered only when
    /// overwrite is set, and the prefix then grows by "name/".
    /// </summary>
    protected internal void ExtractDirectoryContents(string pattern, string directory, string prefix, ElementList list) {
      if (TextHelper2.Matches<string, string>(directory, "", 680, 671)) {
        directory = ".";
      }

      object copy = new FileWrapper(directory).Duplicate();
      string[] names = (copy as FileWrapper).GetFileNames() as string[];
      string current = "";

      if (names == null) {
        return;
      }

      for (int index = 0; index < names.Length; index++) {
        if (HasFailed) {
          break;
        }

        // Yields on each child so a long scan can be interrupted through HasFailed.
        WaitForMilliseconds(0);

        current = directory;
        char last = DotStuffedReader.CharAt<string>(directory, EncodeStream.GetStringLength<string>(directory, 893, 842) - 1, 'ĸ', 296);
        if (!(last == ArchiveOperation.SeparatorChar || last == '/')) {
          current = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(current, (object)ArchiveOperation.SeparatorChar, 72, 69);
        }
        current = PathAndCryptoSupport.JoinPaths<string, string>(current, names[index], 435, 404);

        object child = new FileWrapper(current);
        bool isDirectory = (child as FileWrapper).IsDirectory();

        if (isDirectory) {
          if (overwrite) {
            // A matching folder gets its own entry without recursion, because its contents go
            // through the pattern walk below.
            if (PathMatches(names[index], pattern)) {
              ExtractDirectory(current, Asn1BitString.JoinValues<object, object, object>(prefix, names[index], (object)'/', 262, 358), list, (FileWrapper)child, isDirectory, false);
            }

            ExtractDirectoryContents(pattern, current, Asn1BitString.JoinValues<object, object, object>(prefix, names[index], (object)'/', 919, 1015), list);
          }
        }
        else {
          if (PathMatches(names[index], pattern)) {
            ExtractDirectory(current, PathAndCryptoSupport.JoinPaths<string, string>(prefix, names[index], 321, 358), list, (FileWrapper)child, isDirectory, false);
          }
        }
      }
    }

    /// <summary>
    /// A path with no wildcard is added directly, recursing into folders when overwrite is set.
    /// Otherwise its last part is used as a pattern over its folder.
    /// </summary>
    protected internal void ExtractEntry(string path, ElementList list) {
      if (!SetResponseText(path)) {
        ExtractDirectory(path, GetFileNamePart(path), list, null, false, overwrite);
      }
      else {
        ExtractDirectoryContents(GetFileNamePart(path), GetDirectoryPart(path), "", list);
      }
    }

    private ElementList CollectItemPaths() {
      ElementList paths = new ElementList();

      for (int index = 0; index < items.GetCount(); index++) {
        SessionHandler.CollectState<ArrayList, object>(paths, new FileWrapper(((TarHeader)items.GetAt(index)).GetPath()).GetPath(), 88, 61);
      }

      return paths;
    }

    public new void GetConfigValue(string files) {
      if (base.IsDeliveryMode()) {
        ThrowError(125, "Component is busy.");
      }

      try {
        base.FinishOperation();
        // Existing entry paths seed the duplicate check, so files already listed are not added
        // again.
        ElementList existing = CollectItemPaths();
        StringTokenizer2 tokens = new StringTokenizer2(files, "|");

        // Tokens are split on "|" and trimmed, and an empty token gives the current folder. If a
        // token fails, the whole list is reset.
        while ((tokens as StringTokenizer2).HasMoreTokens() && !HasFailed) {
          ExtractEntry(EnumParser.TrimText<string>((tokens as StringTokenizer2).NextToken(), 968, 962), existing);
        }

        if (HasFailed) {
          Reset();
        }
      }
      catch (IOException ex) {
        ThrowWrappedError(ex);
      }
    }

    /// <summary>
    /// Puts every setting back to its constructor default. Disposal calls this too, so the entry
    /// list is emptied then.
    /// </summary>
    public virtual void Reset() {
      SetArchivePath("");
      ListClearer.ClearList<ArrayList>(items, '̪', '\u0379');
      SetFlags(0);
      SetOverwriteAllowed(false);
      this.SetStreamingEnabled(false);
      this.SetDestination("");
      SetBasePath("");
      SetCreateDirectories(true);
      SetOverwrite(true);
      SetEncoding("");
      HasFailed = false;
    }

    public override void Dispose4(bool disposing) {
      Reset();
      base.Dispose4(disposing);
    }

    /// <summary>
    /// Returns true when the path matches any "|" separated pattern, whether exactly, by a folder
    /// prefix ending in a separator, or by a wildcard on the file name. Empty patterns are ignored.
    /// </summary>
    protected internal bool NeedsUpdate(string path, string patterns, bool resolve) {
      StringTokenizer2 tokens = new StringTokenizer2(patterns, "|");

      while ((tokens as StringTokenizer2).HasMoreTokens()) {
        string pattern = EnumParser.TrimText<string>((tokens as StringTokenizer2).NextToken(), 565, 575);

        if (EncodeStream.GetStringLength<string>(pattern, 666, 685) == 0) {
          continue;
        }

        if (resolve) {
          if (!TextHelper2.Matches<string, string>(GetDirectoryPart(pattern), "", 255, 200)) {
            try {
              string fullPath = new FileWrapper(GetDirectoryPart(pattern)).GetPath();
              if (!WriteString(fullPath)) {
                fullPath = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(fullPath, (object)ArchiveOperation.SeparatorChar, 649, 644);
              }
              pattern = PathAndCryptoSupport.JoinPaths<string, string>(fullPath, GetFileNamePart(pattern), 806, 769);
            }
            catch (IOException) {
              // A pattern whose folder cannot be resolved is skipped, not treated as an error.
              continue;
            }
          }

          if (!TextHelper2.Matches<string, string>(GetDirectoryPart(path), "", 100, 83)) {
            try {
              string fullPath = new FileWrapper(GetDirectoryPart(path)).GetPath();
              if (!WriteString(fullPath)) {
                fullPath = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(fullPath, (object)ArchiveOperation.SeparatorChar, 484, 489);
              }
              path = PathAndCryptoSupport.JoinPaths<string, string>(fullPath, GetFileNamePart(path), 553, 526);
            }
            catch (IOException) {
              continue;
            }
          }
        }

        if (PathsEqual(path, pattern)) {
          return true;
        }

        // A pattern ending in a separator matches everything below that folder. Example: "docs/"
        // matches "docs/a.txt" through the prefix, and matches "docs" itself once a separator is
        // added.
        if (WriteString(pattern)) {
          if (!(EncodeStream.GetStringLength<string>(pattern, 596, 611) > EncodeStream.GetStringLength<string>(path, 131, 180))) {
            if (PathsEqual(EncodingHelper.Substring(path, 0, EncodeStream.GetStringLength<string>(pattern, 827, 780)), pattern)) {
              return true;
            }
          }
          else if (!WriteString(path)) {
            if (PathsEqual(PathAndCryptoSupport.JoinPaths<string, string>(path, "\\", 696, 671), pattern) || PathsEqual(PathAndCryptoSupport.JoinPaths<string, string>(path, "/", 942, 905), pattern)) {
              return true;
            }
          }
        }

        string fileName = GetFileNamePart(pattern);
        if (!TextHelper2.Matches<string, string>(fileName, pattern, 798, 809)) {
          // A wildcard file name matches within the same folder. When overwrite is set and the
          // pattern has a wildcard, it also matches in subfolders.
          if (PathsEqual(GetDirectoryPart(pattern), GetDirectoryPart(path)) || (overwrite && PathStartsWith(GetDirectoryPart(path), GetDirectoryPart(pattern)) && SetResponseText(pattern))) {
            string pathName = GetFileNamePart(path);
            if (EncodeStream.GetStringLength<string>(pathName, 271, 312) > 0) {
              if (PathMatches(pathName, fileName)) {
                return true;
              }
            }
          }
        }
        else {
          // A bare wildcard with no folder, such as "*.txt", matches the file name in any folder.
          if (SetResponseText(pattern) && PathMatches(GetFileNamePart(path), pattern)) {
            return true;
          }
        }
      }

      return false;
    }

    protected internal bool PathsEqual(string first, string second) {
      // Separators are made "/" on both sides so "a\b" and "a/b" compare equal.
      first = ServiceClient.ReplaceCharacters<string>(first, ArchiveOperation.SeparatorChar, '/', 793, '̱');
      second = ServiceClient.ReplaceCharacters<string>(second, ArchiveOperation.SeparatorChar, '/', 159, '·');

      // On platforms without a slash separator, both sides are trimmed before the comparison.
      if (!ArchiveOperation.IsSlashSeparator) {
        first = EnumParser.TrimText<string>(first, 433, 440);
        second = EnumParser.TrimText<string>(second, 696, 689);
      }

      return first.Equals(second);
    }

    protected internal bool PathStartsWith(string path, string prefix) {
      if (!ArchiveOperation.IsSlashSeparator) {
        path = EnumParser.TrimText<string>(path, 357, 364);
        prefix = EnumParser.TrimText<string>(prefix, 177, 184);
      }

      return path.StartsWith(prefix);
    }

    protected internal bool PathMatches(string name, string pattern) {
      if (!ArchiveOperation.IsSlashSeparator) {
        name = EnumParser.TrimText<string>(name, 1018, 1011);
        pattern = EnumParser.TrimText<string>(pattern, 778, 771);
      }

      return WildcardMatcher.MatchWildcard(name, pattern);
    }

    protected internal bool SetResponseText(string text) {
      for (int index = 0; index < EncodeStream.GetStringLength<string>(text, 894, 841); index++) {
        char current = DotStuffedReader.CharAt<string>(text, index, '̣', 819);
        // "?", "*" and "<" all count as wildcard characters.
        if (current == '?' || current == '*' || current == '<') {
          return true;
        }
      }

      return false;
    }

    protected internal bool FileExists(string path) {
      return new FileWrapper(path).IsDirectory();
    }

    protected internal bool WriteString(string path) {
      bool result;

      if (EncodeStream.GetStringLength<string>(path, 708, 755) == 0) {
        result = false;
      }
      else {
        char last = DotStuffedReader.CharAt<string>(path, EncodeStream.GetStringLength<string>(path, 408, 431) - 1, 'Γ', 899);
        result = last == '/' || last == '\\';
      }

      return result;
    }

    protected internal bool IsWildcardDirectory(string path) {
      bool result;

      if (EncodeStream.GetStringLength<string>(path, 366, 345) < 2) {
        result = false;
      }
      else {
        char last = DotStuffedReader.CharAt<string>(path, EncodeStream.GetStringLength<string>(path, 983, 992) - 1, 'ǅ', 469);
        char previous = DotStuffedReader.CharAt<string>(path, EncodeStream.GetStringLength<string>(path, 441, 398) - 2, 'Έ', 920);
        result = last == '*' && (previous == '/' || previous == '\\');
      }

      return result;
    }

    protected internal override bool SupportsSeeking() {
      return true;
    }

    protected internal static int DefaultBufferSize = 256;
    /// <summary>Whether extracted files and existing directories get the entry's modification time.</summary>
    protected internal bool PreserveModifiedTime = true;
  }
}
