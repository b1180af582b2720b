/*
 * Downloads files from a remote SFTP port into a local receive folder, one remote directory at a
 * time. Exec decides whether an automated run is due and loads an optional on-disk cache of files
 * already downloaded, then runs the shared operation pipeline. In that pipeline, RunOperation
 * builds the list of remote paths and calls DownloadPath for each one; DownloadPath lists,
 * filters, transfers and optionally deletes files, and recurses into directory entries. Per-file
 * failures are collected in errorText instead of being thrown, so the remaining files still
 * transfer and the whole run fails at the end. TransferFiles writes the updated cache back in the
 * same tab-separated form that LoadFileCache reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MelmeTro;
using MelmeTro.PortOps;
using QuadeRix;

namespace MelmeTro.SftpportOps {
  public class DownloadFile : SftpOperationBase, RSBOperation {
    /// <summary>
    /// Holds one line per failed file during a run (see the catch in DownloadPath). RunOperation
    /// clears it at the start and throws if it is non-empty at the end, and Exec runs the
    /// after-receive hook itself only while it is still empty.
    /// </summary>
    private String errorText = "";
    /// <summary>
    /// Copied from DeleteDownloaded at the start of RunOperation; when true, each remote file is
    /// deleted right after a successful transfer.
    /// </summary>
    private bool deleteAfterDownload = false;
    /// <summary>
    /// Counts files for which a transfer was attempted, across all paths; zero after every path has
    /// been processed triggers the warning row.
    /// </summary>
    private int downloadCount = 0;
    /// <summary>
    /// Maps a remote name to the CacheRecord of a file already downloaded; null when no cache file
    /// is configured, which disables both the skip check in DownloadPath and the cache write in
    /// TransferFiles.
    /// </summary>
    private TypedTable<String, CacheRecord> fileCache = null;

    public DownloadFile() {
      base.OperationKey = "download";
      OperationTitle = "Download";
      UseOwnOutput = true;
    }

    /// <summary>
    /// The file input is read only for manual runs; automated runs take the pattern from the port's
    /// download mask.
    /// </summary>
    public String Info() {
      String str = "<rsb:info desc='Download a file from the remote SFTP server to the MelmeTro server.'>" +
          "<input name=portid desc='Port ID' required=true />" +
                  "<input name='isauto' desc='Is automation.' def='false'/>" +  
                  "<input name=file desc='The file to be downloaded.' />" +
          "<output name=log# desc='The server log for the SFTP session.' />" +
        "</rsb:info>";

      return str;
    }

    /* Exec and helper methods */
    public void Exec(RSBContext context) {
      GetLicenseInfo.RunWithEmptyBuffers(context);

      // Port settings are read fresh from the data path on each execution, keyed by the portid
      // input.
      Port2 port = (SftpSettings)Port2.GetPort(DbHelper.ReadDataPath(context), context.GetInput("portid"));
      RSBLogService log = (RSBLogService)context.GetService("log.service");
      log.Log("debug", "SFTP download executing.");

      bool isauto = FileUtils.ParseBool(context.GetInput("isauto"), false);
      // Automated runs are skipped while the last download time, adjusted by the configured
      // interval, still compares later than now; any error while computing this is swallowed, so
      // the download goes ahead.
      if (isauto) {
        try {         
          FlexibleDateTime metadataStream = ((SftpSettings)port).LastDownloadTimestamp();
          metadataStream.SetHour(((SftpSettings)port).AutomationDownloadInterval());
          if (metadataStream.CompareValue(FlexibleDateTime.Create()) > 0) {
            log.Log("debug", "Skipping SFTP download.");
            return;
          }
        } catch (Exception unused) {
        }
      } else {
        Object input = context.GetInput("file");
        if (!FileUtils.IsNullOrEmpty(input as string)) {
          // A non-empty file input replaces FilePattern; RunOperation falls back to the port's
          // mask only when FilePattern is still empty.
          this.FilePattern = (String)input;
        }
      }

      // Loaded before the run so that DownloadPath can skip unchanged files and TransferFiles can
      // persist new ones.
      this.LoadFileCache((SftpSettings)port);

      try {
        this.RunWithContext(context);
      } catch (RSBException e) {
        // An empty errorText means RunOperation recorded no error text for this failure, so the
        // after-receive hook runs here with a fresh message id and the exception text before the
        // exception is rethrown.
        if (FileUtils.IsNullOrEmpty(errorText)) {
          As2Connector.RunAfterReceive(context, Options, new MimeMessage3(MimeMessage3.GenerateMessageId(PortId)), FileUtils.ExceptionMessage(e));
        }
        throw e;
      } finally {
        // Automated runs stamp the current time as the last download even when the run failed, so
        // a failing run still waits a full interval; a skipped run returns before this point and
        // leaves the stamp unchanged.
        if (isauto) {
          ((SftpSettings)port).SetLastDownloadTimestamp(FlexibleDateTime.Create());
          ((PortBase2)(SftpSettings)port).Save();
        }
      }
    }

    protected internal override void InitializeLog() {
      this.CreateLogFile(2);
    }

    protected internal override void RunOperation() {
      this.SessionToken = this.Options.DownloadSyncMode();
      // The sync flag is set when the configured sync mode passes the length check and is not None
      // (case-insensitive); it turns on the local comparison in DownloadPath and forbids multiple
      // download paths.
      this.IsAborted = EncodeStream.GetStringLength<string>(this.SessionToken, 252, 203) != 0 && !TextCodec.EqualsIgnoreCase(this.SessionToken, "None");
      if (this.IsAborted) {
        // The measured time difference is later passed to CheckTimeCondition when deciding whether
        // a matched remote file should be downloaded again.
        this.TimeDiffTicks = this.MeasureTimeDiff(this.KeyOptions.DataDirectory());
      }
      // Cleared per run so that errors from an earlier run on the same instance do not leak into
      // this result.
      errorText = "";

      if (FileUtils.IsNullOrEmpty(this.FilePattern)) {
        this.FilePattern = this.Options.DownloadFileMask();
      }

      // Local target for every path; in sync mode DownloadPath also treats it as a '*'-separated
      // list of local paths.
      Object downloadDir = this.Options.GetReceiveFolder();
      this.RemotePath = "download " + this.Options.DownloadFileMask();
      this.deleteAfterDownload = this.Options.DeleteDownloaded();

      List<string> downloadPaths = new List<string>();

      try {
        // An unset download directory gives a single empty path, for which DownloadPath stays in
        // the current remote working directory.
        if (FileUtils.IsNullOrEmpty(this.Options.DownloadDirectory())) {
          downloadPaths.Add("");
        } else {
          // A comma-separated directory setting yields one path per entry; entries that are empty
          // after the per-entry conversion are dropped.
          String[] array = FileUtils.SplitByString((object)this.Options.DownloadDirectory() as string, ",");
          if (array != null) {
            for (int i2 = 0; i2 < array.Length; i2++) {
              array[i2] = EnumParser.I<String>(array[i2], 755, 761);
              if (FileUtils.IsNullOrEmpty(array[i2])) {
                continue;
              }
              downloadPaths.Add((String)array[i2]);
            }
          }
        }
        // Thrown inside the try, so this error also passes through the catch below and is
        // rewrapped as a receive error.
        if (downloadPaths.Count > 1 && this.IsAborted) {
          throw ProxyConfiguration.CreateError(OperationKey, "The specified synchronization settings for this connection does not support multiple download paths.");
        }

        // For each items in downloadPaths, download all files.
        for (int i = 0; i < downloadPaths.Count; i++) {
          DownloadPath((string)downloadPaths[i], (String)downloadDir);
        }

        // When no file was attempted on any path the run still succeeds, but a single output row
        // with the result warning is pushed.
        if (downloadCount <= 0) {
          if (this.Options.IsLogDebug()) {
            ((RSBLogService)Context.GetService("log.service")).Log("warning", "The connection was successful, but no matching files were detected.");
          }
          Context.SetOutput("result", "warning");
          Context.SetOutput("message", "The connection was successful, but no matching files were detected.");
          Context.PushItem();
        }

      } catch (Exception e) {
        errorText = FileUtils.ExceptionMessage(e);
        this.LogMessage(errorText);
        // Administrator mail is sent only when HasFinished is set and the port has email
        // notification enabled.
        if (this.HasFinished && this.KeyOptions.NotifyByEmail()) {
          As2Connector.NotifyAdministrator(Context, KeyOptions, "SFTP Automation Failure: Download Failure.", "An attempt to download files from [" + PortId + "] failed: \r\n" + errorText);
        }
        throw ProxyConfiguration.CreateError(OperationKey, "Error receiving from [" + PortId + "]: " + errorText);
      }

      // Reached only when every path completed but individual files failed; the message lists each
      // failed file on its own line.
      if (!FileUtils.IsNullOrEmpty(this.errorText)) {
        if (this.HasFinished && this.KeyOptions.NotifyByEmail()) {
          As2Connector.NotifyAdministrator(Context, KeyOptions, "SFTP Automation Failure: Download Failure.", "An attempt to download files from [" + PortId + "] failed: \r\n" + this.errorText);
        }
        throw ProxyConfiguration.CreateError(OperationKey, "One or more files could not be received from [" + PortId + "]!\r\n\t" + this.errorText);
      }
    }

    private void DownloadPath(string path, string dp) {
      // The local folder is created before connecting, so it exists even when the listing turns
      // out empty.
      FileUtils.CreateDirectory(Context, dp);

      // Connects only when needed, so recursive calls for subdirectories reuse the open session.
      if (!Client.IsConnected()) {
        this.Connect();
      }

      if (!FileUtils.IsNullOrEmpty(path)) {
        Client.SetWorkingPath(path);
      }

      // Holds the remote listing as CacheRecord entries; any entry removed from it below is not
      // downloaded.
      object metadata = this.ListFiles();
      List<string> items = new List<string>();

      // Get downloaded file, and remove from directory entries.
      if (this.IsAborted) {
        for (int i2 = 0; i2 < ((UntypedList)metadata).CountItems(); i2++) {
          CacheRecord t1 = (CacheRecord)((UntypedList)metadata).PeekAt(i2);
          if (!((CacheRecord)t1).IsDirty) {
            Client.On(((CacheRecord)t1).Value);
          }
        }

        // In sync mode each local path in dp (split on '*') is matched by file name against the
        // non-directory remote entries; a match whose CheckTimeCondition fails is removed from the
        // listing so it is not downloaded again.
        string[] sourceFiles = FileUtils.SplitString(dp, "*");
        for (int i3 = 0; i3 < sourceFiles.Length; i3++) {
          bool flag = true;
          object obj = (sourceFiles as string[])[i3];
          String a2 = FileUtils.GetFileName3(Context, obj as string);
          for (int i = 0; i < ((UntypedList)metadata).CountItems(); i++) {
            CacheRecord t1 = (CacheRecord)((UntypedList)metadata).PeekAt(i);
            if (!((CacheRecord)t1).IsDirty) {
              if (TextHelper2.Matches<string, string>(a2, ((CacheRecord)t1).Value, 125, 74)) {
                // Items that should be retained
                flag = false;
                if (!this.CheckTimeCondition(obj as string, t1.Label, FileUtils.LongToString(t1.Timestamp), true, this.TimeDiffTicks)) {
                  ((UntypedList)metadata).RemoveIndex(i);
                }
                break;
              }
            }
          }
          // A local path with no remote counterpart is queued for deletion only in Mirror mode.
          if (flag && TextCodec.EqualsIgnoreCase(SessionToken, "Mirror")) {
            items.Add((String)obj);
          }
        }
      }

      // Download the remaining file entries.
      for (int i = 0; i < ((UntypedList)metadata).CountItems(); i++) {
        String text = MimeMessage3.GenerateMessageId(PortId);
        CacheRecord t2 = (CacheRecord)((UntypedList)metadata).PeekAt(i);
        if (((CacheRecord)t2).IsDirty) {
          continue;
        } else if (this.fileCache != null && SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(this.fileCache, t2.Value, 116, '/')) {
          CacheRecord t3 = (CacheRecord)this.fileCache.Get(t2.Value);
          if (t3.Timestamp == t2.Timestamp && TextHelper2.Matches<string, string>(t3.Label, t2.Label, 350, 361)) {
            this.LogMessage("File [" + t2.Value + "] was downloaded already, so skip.");
            continue;
          }
        }

        String remoteFilePath = t2.Value;
        MimeMessage3 message = new MimeMessage3(text);
        message.SetFileName(remoteFilePath);
        // Counted before the transfer is tried, so a run in which every file fails still avoids
        // the no-files warning.
        this.downloadCount++;
        this.MacroValues.b("SOURCEFILENAME", remoteFilePath);
        this.MacroValues.b("SOURCEFILENAMENOEXT", FileUtils.GetFileNameWithoutExtension(Context, remoteFilePath));
        this.SetDateMacros(MacroValues, ((CacheRecord)t2).Label);
        // The local name defaults to the sanitized remote name, and the LocalFileScheme template
        // replaces it when the template is set and commands are not skipped.
        var localFile = As2Connector.SanitizeFileName(remoteFilePath);

        int status = 0;
        Object t1 = null;
        Object errorMessage = null;
        try {
          if (!this.SkipAfterConnect) {
            this.RunSftpCommands(Options.CmdBeforeGet(), "BeforeGet");

            if (!FileUtils.IsNullOrEmpty(this.Options.LocalFileScheme())) {
              localFile = As2Connector.ExpandFileTemplate(this.Options.LocalFileScheme(), remoteFilePath, (Port2)this.Options);
            }
          }

          this.LogMessage("Downloading " + remoteFilePath + " to " + dp + "...");

          // Without overwrite, an existing local file fails only this file, because the catch
          // below handles it; in sync mode the check is bypassed.
          if (!this.Options.OverwriteLocal() && FileUtils.FileExists(FileUtils.CombineRelativePath(dp, localFile)) && !this.IsAborted) {
            throw ProxyConfiguration.CreateError(OperationKey, "Can not download " + localFile + ", it is already exists in download folder.");
          }

          message.SetFileName(localFile);
          // The transfer writes into the message's content stream, which the finally block closes
          // whether the transfer succeeds or not.
          t1 = (InputStream)message.GetContentStream();
          try {
            Client.DownloadStream((System.IO.Stream)(InputStream)t1);
            Client.On(remoteFilePath);
            Client.bn();
          } finally {
            ((InputStream)t1).CloseStream();
          }

          this.LogMessage(remoteFilePath + " was downloaded successfully.");
          if (this.deleteAfterDownload) {
            this.LogMessage("Deleting " + remoteFilePath + "...");
            this.Client.DeleteRemote(remoteFilePath);
            this.LogMessage(remoteFilePath + " was deleted successfully.");
          }

          // The cache entry is replaced with the freshly listed record, so its timestamp and label
          // drive the skip check on the next run.
          if (this.fileCache != null) {
            if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(this.fileCache, t2.Value, 185, '\u00E2')) {
              this.fileCache.RemoveAndGet(t2.Value);
            }
            this.fileCache.Put(((CacheRecord)t2).Value, (CacheRecord)t2);
          }

          // Success is marked before the AfterGet commands run; if they throw, the catch resets
          // status to 1 even though the file was already received, deleted if configured, and
          // cached.
          status = 2;
          if (!this.SkipAfterConnect) {
            this.RunSftpCommands(Options.CmdAfterGet(), "AfterGet");
          }

        } catch (Exception ex) {
          status = 1;
          errorMessage = FileUtils.ExceptionMessage(ex as Exception);
          this.LogMessage((String)errorMessage);
          if (t1 != null) {
            ((InputStream)t1).CloseStream();
          }
          // The error is appended rather than thrown, so the loop continues with the next file and
          // RunOperation fails the run afterwards. For example, a failed a.txt adds "Error
          // downloading file a.txt", a tab, the message and CRLF.
          this.errorText += "Error downloading file " + remoteFilePath + "\t" + errorMessage + "\r\n";
        } finally {
          // By this point status is 2 on success or 1 on failure; the transfer result is recorded
          // only for 2, while the status, the transaction log and the after-receive hook run in
          // both cases.
          As2Connector.ApplyReceiveStatus((Port2)this.Options, message, status, null);
          if (status == 2) {
            TransferResults.b(message.GetSourcePath(), "");
          }
          this.WriteTransactionLog(text, this.Options.GetReceivedSubfolder(), message, 2, status);
          this.LogMessage(As2Connector.RunAfterReceive(this.Context, this.Options, message, errorMessage as string));
        }
      }
      // Mirror removed items
      if (this.IsAborted && TextHelper2.Matches<string, string>(this.SessionToken, "Mirror", 751, 728)) {
        string[] source = FileUtils.SplitStringStrict(dp, "*");
        for (int i3 = 0; i3 < source.Length; i3++) {
          bool flag3 = false;
          string source2 = FileUtils.GetFileName3(Context, source[i3]);
          for (int i = 0; i < this.MatchedFiles.CountItems(); i++) {
            var t1 = (CacheRecord)this.MatchedFiles.PeekAt(i);
            if (((CacheRecord)t1).IsDirty && TextHelper2.Matches<string, string>(((CacheRecord)t1).Value, source2, 570, 525)) {
              flag3 = true;
              break;
            }
          }
          if (!flag3) {
            FileUtils.CreateFolderRecursive(((string[])source)[i3]);
          }
        }
        for (int i = 0; i < items.Count; i++) {
          FileUtils.DeleteDirectory(items[i]);
        }
      }
      // With UseCompression set, each directory entry is downloaded recursively into a same-named
      // local subfolder of dp. Afterwards the working path moves back up one level, so the next
      // sibling resolves from the parent.
      if (this.UseCompression) {
        UntypedList list = (UntypedList)CollectionFactory.M<ArrayList>(this.MatchedFiles, 472, '\u01E3');
        for (int i = 0; i < list.CountItems(); i++) {
          Object t1 = (CacheRecord)list.PeekAt(i);
          if (((CacheRecord)t1).IsDirty) {
            String src = FileUtils.CombineRelativePath(dp, ((CacheRecord)t1).Value);
            DownloadPath(((CacheRecord)t1).Value, src);
            Client.SetWorkingPath("..");
          }
        }
      }
    }

    /// <summary>
    /// After the base transfer step the cache file is rewritten from scratch: the old file is
    /// removed, then one tab-separated line of name, timestamp and label is written per cached
    /// entry, which is the form LoadFileCache parses back.
    /// </summary>
    protected internal override void TransferFiles() {
      base.TransferFiles();
      if (this.fileCache != null) {
        if (FileUtils.FileExists(this.Options.DownloadCacheFile())) {
          FileUtils.DeleteDirectory(this.Options.DownloadCacheFile());
        }
        Object t1 = null;
        try {
          t1 = new StreamWriter(this.Options.DownloadCacheFile());
          Object enumerator = FileUtils.CopyMap<string, CacheRecord>(this.fileCache);
          while (((ListCursor)enumerator).HasNext()) {
            object objc = (string)((ListCursor)enumerator).Next();
            var filemetadata = (CacheRecord)this.fileCache.Get((string)objc as string);
            JsonServiceDocumentWriter.WriteText<string, TextWriter>((StreamWriter)t1, FileUtils.TrimJoin("{0}\t{1}\t{2}" + FileUtils.ValueSeparator, new string[] { ((CacheRecord)filemetadata).Value, FileUtils.LongToString(((CacheRecord)filemetadata).Timestamp), ((CacheRecord)filemetadata).Label }), '\u01E2', '\u0194');
          }
        } catch (System.IO.IOException e) {
          // Write failures surface as an RSBException, while errors raised when closing the writer
          // are ignored.
          throw new RSBException("execFinal", FileUtils.ExceptionMessage((System.IO.IOException)(object)e), e);
        } finally {
          if (t1 as StreamWriter != null) {
            try {
              WriteException.CloseWriter<TextWriter>((StreamWriter)t1, '\u03B2', 905);
            } catch (System.IO.IOException unused) {
            }
          }
        }
      }
    }

    /// <summary>
    /// Builds a cache only when a cache file is configured; a configured but missing file gives an
    /// empty cache. Reading stops at the first empty line, lines with fewer than three tab fields
    /// are ignored, and an unparsable timestamp becomes -1. For example, "a.txt\tabc\tx" gives
    /// Value a.txt, Timestamp -1 and Label x.
    /// </summary>
    private void LoadFileCache(SftpSettings port) {
      if (!FileUtils.IsNullOrEmpty(port.DownloadCacheFile())) {
        this.fileCache = new TypedTable<string, CacheRecord>();
        if (FileUtils.FileExists(port.DownloadCacheFile())) {
          object t1 = null;
          try {
            t1 = new StreamReader(port.DownloadCacheFile());
            Object objc = As2Settings.ReadLineValue<TextReader>((StreamReader)t1, 122, ';');
            while (!FileUtils.IsNullOrEmpty(objc as string)) {
              Object line = objc;
              object objc2 = (FileUtils.SplitByString((string)line, "\t"));
              if ((objc2 is string[]) && ((string[])objc2).Length > 2) {
                Object filemetadata = new CacheRecord();
                ((CacheRecord)(filemetadata)).Value = ((string[])(object)objc2)[0];
                ((CacheRecord)(filemetadata)).Timestamp = FileUtils.ParseLongOrDefault((string)((string[])objc2)[1], -1);
                ((CacheRecord)(filemetadata)).Label = ((string[])(object)objc2)[2];
                this.fileCache.Put((((CacheRecord)(filemetadata)).Value), (CacheRecord)filemetadata);
              }
              objc = As2Settings.ReadLineValue<TextReader>((StreamReader)t1, 958, '\u03FF');
            }
          } catch (System.IO.IOException e) {
            throw new RSBException("initFileMetadataCache", FileUtils.ExceptionMessage((System.IO.IOException)e), e);
          } finally {
            if (t1 as StreamReader != null) {
              try {
                MelmeTro.help.mft.pg_RSBset_rst.ConsumeReader<TextReader>((StreamReader)t1, 487, 466);
              } catch (System.IO.IOException unused) {
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Produces no output of its own; the only row this operation pushes is the no-files warning in
    /// RunOperation.
    /// </summary>
    protected internal override void WriteOwnOutput() {
    }
  }
}
