/*
 * Sends queued files from a partner port's outgoing folder to a remote OFTP peer and reports one
 * result row per attempted file. InitializeVariables loads the port settings and fills the shared
 * files list, ExecuteOperation configures the client, logs on and sends each queued message, and
 * ForwardReceivedFiles does the failure bookkeeping, notification and log cleanup. The three
 * overrides share files, isAutomation, oftpFilePath and messageId, so InitializeVariables has to
 * run before the other two because they read files without a null check. Exec runs the license
 * lookup and then hands the context to the inherited Run.
 */
using System;
using System.Collections;
using System.IO;
using MelmeTro.PortOps;
using MelmeTro.BeldeVio;
using MelmeTro.includes;
using QuadeRix;

namespace MelmeTro.OftpportOps
{
  /// <summary>
  /// Bus operation: Info describes its inputs and outputs, and Exec is the entry point.
  /// </summary>
  public class SendFile : OftpOpBase, RSBOperation
  {
    /// <summary>
    /// True for automated runs. It limits which files are queued and lets MaxFilesToUpload cap how
    /// many are sent.
    /// </summary>
    private bool isAutomation = false;
    /// <summary>
    /// Messages chosen for upload. It stays null until InitializeVariables runs.
    /// </summary>
    private TypedList<MimeMessage3> files = null;
    /// <summary>
    /// When non-empty, the transfer attributes come from this recorded OFTP file instead of the
    /// port configuration.
    /// </summary>
    private string oftpFilePath = "";
    /// <summary>
    /// Id of the message being sent. It is written to the messageid output and to the transaction
    /// log.
    /// </summary>
    private string messageId = "";

    public SendFile()
    {
      this.PartnerName = "send";
      this.AuxName = "Send";
    }

    public string Info()
    {
      return "<rsb:info desc='Send files from the MelmeTro server to the remote OFTP server.'><input  name='portid'  desc='The port id.' required='true'/><input name=file desc='Specify one or more files or paths to be uploaded. Doesn&apos;t support file mask. Comma separate multiple entries (i.e. &apos;c:\\temp, d:\\temp&apos;).' required=true /><input  name='isauto' desc='Is automation.' def='false' /><output name='messageid'   desc='The message id for the transfer.' /><output name='result'      desc='The result for the transfer.' /></rsb:info>";
    }

    public void Exec(RSBContext context) {
      MelmeTro.PortOps.GetLicenseInfo.RunWithEmptyBuffers(context);
      this.Run(context);
    }

    /// <summary>
    /// Loads the port named by portid, reads the optional inputs and builds the files queue from
    /// the comma-separated file input.
    /// </summary>
    protected internal override void InitializeVariables(RSBContext context) {
      base.InitializeVariables(context);
      this.PartnerConfig = new OftpPort(DbHelper.ReadDataPath(context), context.GetInput("portid"));
      if (this.PartnerConfig == null) throw new BusException("no such partner matched."); 
      this.PartnerConfig.Load();
      try { 
        // A missing or unparsable isauto value leaves isAutomation false, with only a warning.
        this.isAutomation = FileUtils.ParseBool(context.GetInput("isauto"), false); 
      }
      catch (Exception) {
        this.LogWarning("Failed to get 'isAutoSent' property value, treat it as 'false'."); 
      }
      try { 
        // oftpfilepath is optional, so any failure reading it keeps the empty default and the
        // normal port-driven send path.
        this.oftpFilePath = context.GetInput("oftpfilepath"); 
      }
      catch (Exception) {
      }
      try { 
        this.LogDebug = this.PartnerConfig.IsLogDebug(); 
      }
      catch (Exception) {
        this.LogWarning("Failed to get 'logDebug' value, treat it as 'false'"); 
      }
      this.CreateLogFile(1);
      this.LogInfo(this.GetBuildInfo());
      // A null or empty file input stops the operation with a BusException before anything is
      // queued.
      string[] localPaths = FileUtils.SplitByComma(context.GetInput("file"), true) as string[];
      if (localPaths == null || localPaths.Length == 0)
        throw new BusException("Invalid local paths.");
      this.files = new TypedList<MimeMessage3>();
      for (int index1 = 0; index1 < localPaths.Length; ++index1)
      {
        string path = localPaths[index1];
        // A path that matches "*" scans the send folder itself. Any other path is resolved
        // relative to the send folder.
        string folder = !TextHelper2.Matches<string, string>(path, "*", 118, 65) ? FileUtils.CombineRelativePath(this.PartnerConfig.GetSendFolder(), path) : this.PartnerConfig.GetSendFolder();
        TypedList<MimeMessage3> found = As2Connector.GetFilesReadyToSend(this.PartnerConfig.GetPortId(), folder, this.PartnerConfig.GetExcludedExtensions(), this.HasFullLicense) as TypedList<MimeMessage3>;
        for (int index2 = 0; index2 < found.CountItems(); ++index2)
        {
          MimeMessage3 message = found.PeekAt(index2);
          // Manual runs queue every ready file. Automation only queues files that carry a
          // Processed header or whose source file has passed the port's safe interval.
          if (!this.isAutomation || message.GetHeaderValues("Processed") != null || As2Connector.IsTimedOut(message.GetSourcePath(), this.PartnerConfig.GetSafeInterval()))
          {
            // For automation, ShouldRetryDelivery can still drop a file. The retry interval is
            // multiplied by 60, so a setting of 5 is passed as 300.
            if (this.isAutomation && !As2Connector.ShouldRetryDelivery(message, this.PartnerConfig.GetAutomationMaxAttempts(), this.PartnerConfig.GetAutomationRetryInterval() * 60, 1)) continue;
            SessionHandler.CollectState<ArrayList, object>(this.files, message, 749, 648);
          }
        }
      }
      this.LogInfo("Initialize operation variables successfully:\r\n        isAutoSent   : " + (object) this.isAutomation + "\r\n        oftpfilepath : " + this.oftpFilePath + "\r\n        localpathes  : " + context.GetInput("file"));
    }

    /// <summary>
    /// Asks the lock helper for a lock entry for path in the port's lock folder. An empty result is
    /// logged as a send already in progress and returned as null, so the caller skips that file.
    /// </summary>
    private string LockFile(string path) {
      string lockFile = FileLockHelper.ReadLockedFile(this.GetContext(), this.PartnerConfig.GetLockFolder(), path) as string;
      if (FileUtils.IsNullOrEmpty(lockFile))
      {
        base.LogError4(TransferPump.ReplaceText<string, string, string>("\"", path, "\" is sending already, so skip.", 'ɣ', 'ɨ'));
        return null;
      }
      return lockFile;
    }

    /// <summary>
    /// Runs in three phases with separate Fail codes: 2 for client setup, 3 for log-on and 4 for an
    /// error escaping the send loop. Per-file failures are collected and reported together as code
    /// 5 at the end.
    /// </summary>
    protected internal override void ExecuteOperation() {
      string recordedFileName = "";
      RSBContext context = this.GetContext();
      try {
        // An automated run with nothing queued returns before connecting. A manual run with an
        // empty queue still goes on to log on.
        if (this.isAutomation && this.files.CountItems() == 0)
        {
          this.LogInfo(TransferPump.ReplaceText<string, string, string>("There are no files in the outgoing folder: ", this.PartnerConfig.GetSendFolder(), ", operation will stop.", 'ǥ', 'Ǯ'));
          return;
        }
        // Replays a recorded transfer: originator, destination and file attributes are copied from
        // the stored record. Its virtual file name is then reused for every message in the loop.
        if (!FileUtils.IsNullOrEmpty(this.oftpFilePath)) {
          OftpOpBase.OftpFile recorded = this.FileStore.Load(this.oftpFilePath);
          this.ConfigureClient(recorded.GetOriginator(), recorded.GetDestination());
          this.Client.SetSessionOptionEnabled(recorded.IsSignedReceipt());
          this.Client.SetSendFileTime(recorded.GetVirtualFileDate());
          this.Client.SetFormatCode(recorded.GetFileFormat());
          this.Client.SetEncodingCode(recorded.GetSecurityLevel());
          this.Client.SetFlagState(recorded.IsCompressed());
          this.Client.SetEncryptionCode(recorded.GetEncryptionAlgorithm());
          this.Client.SetTimeoutSeconds(recorded.GetMaxRecordSize());
          this.Client.ResolveText(PathAndCryptoSupport.JoinPaths<string, string>("FileDescription=", recorded.GetFileDescription(), 871, 832));
          recordedFileName = recorded.GetVirtualFileName();
          this.LogInfo(TransferPump.ReplaceText<string, string, string>("Begin forwarding the file, the recorded file is '", recorded.GetOftpPath(), "'.", '̔', '̟'));
        }
        else {
          // Without a recorded file, the originator comes from the client settings and the
          // destination and attributes come from the port configuration.
          this.ConfigureClient(this.ClientSettings.GetSsid(), this.PartnerConfig.Ssid());
          this.Client.SetSessionOptionEnabled(this.PartnerConfig.RequestSignedReceipt());
          this.Client.SetFormatCode(this.PartnerConfig.VirtualFileFormat());
          this.Client.SetEncodingCode(OftpOpBase.GetEncodingCode(this.PartnerConfig.UseEncrypt(), this.PartnerConfig.UseSign()));
          this.Client.SetFlagState(this.PartnerConfig.UseCompression());
          this.Client.SetVersionCode(this.PartnerConfig.Version());
          // A configured MaxRecordSize of 0 falls back to 128.
          if (this.PartnerConfig.MaxRecordSize() == 0) {
            this.Client.SetTimeoutSeconds(128);
          }
          else
            this.Client.SetTimeoutSeconds(this.PartnerConfig.MaxRecordSize());
        }
      }
      catch (Exception ex) {
        this.Fail(2, FileUtils.ExceptionMessage(ex));
      }
      try { 
        this.LogOn(); 
      }
      catch (RSBException ex) {
        this.Fail(3, FileUtils.ExceptionMessage(ex)); 
      }
      // Automation sends at most MaxFilesToUpload files, but a value below 1 or above the queue
      // size means the whole queue. With 10 queued, a limit of 3 sends 3, while 0 or 20 sends all
      // 10.
      int count = this.isAutomation ? this.PartnerConfig.MaxFilesToUpload() : this.files.CountItems();
      if (count < 1 || count > this.files.CountItems()) 
        count = this.files.CountItems();
      string errors = "";
      try {
        for (int index = 0; index < count; ++index) {
          int result = 0;
          MimeMessage3 message = this.files.PeekAt(index);
          // A file whose lock can't be taken is skipped entirely, so no result row is pushed for
          // it.
          string lockFile = this.LockFile(message.GetSourcePath());
          string sourcePath = message.GetSourcePath();
          if (lockFile == null) continue;
          // On the port-driven path, the description and the send time (now, in
          // ReceivedDateFormat) are set for each file. A recorded transfer keeps the values set
          // earlier.
          if (FileUtils.IsNullOrEmpty(this.oftpFilePath)) {
            this.SetFileDescription(message.GetSourcePath(), this.PartnerConfig.FileDescriptionMap());
            this.Client.SetSendFileTime(FlexibleDateTime.Create().FormatWith(OftpConstants.ReceivedDateFormat));
          }
          try {
            string virtualFileName = "";
            // A recorded virtual file name takes precedence. Otherwise the port's name map is
            // applied to the message's file name.
            if (EncodeStream.GetStringLength<string>(recordedFileName, 162, 149) == 0)
            {
              virtualFileName = this.GetVirtualFileName(message.GetFileName(), this.PartnerConfig.VirtualFileNameMap());
            }
            else
              virtualFileName = recordedFileName;
            try { 
              this.LogDebug2(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[5]
              {
                (object) "Sending ",
                (object) message,
                (object) " to ",
                (object) this.Client.GetRemoteHost(),
                (object) "..."
              }, 14, 'M'));
              // The before-send event runs first. Its failure is rethrown by RunEvent, so the file
              // is counted as failed and never sent.
              this.RunEvent(null, message, "", true);
              this.LogInfo(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[22]
              {
                (object) "Use 'send' operation to send file:\r\n        Originator           : ",
                (object) this.Client.GetOwnerObject(),
                (object) "\r\n        Destination          : ",
                (object) this.Client.GetSessionCharSequence(),
                (object) "\r\n        VirtualFileName      : ",
                (object) virtualFileName,
                (object) "\r\n        VirtualFileDate      : ",
                (object) this.Client.GetSendFileTime(),
                (object) "\r\n        VirtualFileFormat    : ",
                (object) this.Client.GetFormatCode(),
                (object) "\r\n        SignedReceipt        : ",
                (object) this.Client.IsSessionOptionEnabled(),
                (object) "\r\n        SecurityLevel        : ",
                (object) this.Client.GetEncodingCode(),
                (object) "\r\n        Compress             : ",
                (object) this.Client.GetFlagState(),
                (object) "\r\n        EncryptionAlgorithm  : ",
                (object) this.Client.GetEncryptionCode(),
                (object) "\r\n        MaxRecordSize        : ",
                (object) this.Client.GetMaxRecordSize(),
                (object) "\r\n        FileDescription      : ",
                (object) this.Client.ResolveText("FileDescription")
              }, 611, 'Ƞ'));
              this.messageId = message.GetMessageId();
              Stream stream = message.GetBodyStream() as Stream;
              // The LocalFileMap entry is keyed by the source path, which is also the key used for
              // ReceivedFileMap lookups below. The stream is closed in the finally block even if
              // ConfigureSession throws.
              try {
                this.Client.SetStream(stream);
                this.LocalFileMap.Set(sourcePath, message);
                this.Client.ConfigureSession(message.GetSourcePath(), virtualFileName);
              }
              finally {
                IoHelper.CloseStream<Stream>(stream, '̦', 813);
              }
              // A response recorded for this source path with a nonzero reason code turns the send
              // into a failure, whose text combines the code and the reason.
              OftpOpBase.OftpFile response = this.ReceivedFileMap.k(sourcePath) as OftpOpBase.OftpFile;
              if (response != null && response.GetReasonCode() != 0)
                throw new RSBException("OFTPSendFile", Asn1BitString.JoinValues<object, object, object>(response.GetReasonCode(), ": ", response.GetResponseReasonText(), 72, 40));
              // Result codes pushed to the output are 2 for sent, 3 for failed, and 0 when the
              // exception came before this point.
              result = 2;
              this.RunEvent(this.messageId, message, "", false);
              this.LogDebug2(PathAndCryptoSupport.JoinPaths<string, string>(message.GetFileName(), " sent successfully.", 970, 1005));
            }
            catch (Exception ex) {
              result = 3;
              // Looks up a stored transfer with the same originator, destination, virtual name and
              // send time. Its status decides which of the steps below apply.
              OftpOpBase.OftpFile stored = this.FileStore.FindTransfer(this.Client.GetOwnerObject(), this.Client.GetSessionCharSequence(), virtualFileName, this.Client.GetSendFileTime(), 0);
              // Unless the response for this path has status 3, a failed process result is
              // recorded and the message is saved back to the send folder. A missing response also
              // takes this branch.
              if ((this.ReceivedFileMap.k(sourcePath) as OftpOpBase.OftpFile)?.GetStatus() != 3) {
                message.AddProcessResult(this.PartnerConfig.GetPortId(), 1);
                message.SaveRaw(this.PartnerConfig.GetSendFolder());
              }
              this.RunEvent(this.messageId, message, FileUtils.ExceptionMessage(ex), false);
              if (stored != null && stored.GetStatus() == 2)
              {
                // The old path is captured before Save so the log line can show where the file
                // moved from and to.
                string oldPath = message.GetSourcePath();
                stored.Save();
                this.LogInfo(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[5]{ "The file has been moved from '", oldPath, "' to '", message.GetSourcePath(), "'." }, 928, 927));
              }
              this.LogDebug2(FileUtils.ExceptionMessage(ex));
              // Errors accumulate across files, so one failure doesn't stop the remaining uploads.
              errors = MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[6]{ errors, "Error uploading file ", message.GetFileName(), "\r\n\t", FileUtils.ExceptionMessage(ex), "\r\n" }, 864, 863);
              // A Send Error transaction record is written only when no stored transfer exists or
              // its status is 0 or 1. If writing that log fails, the error goes to the log service
              // and is not rethrown.
              if (stored == null || stored.GetStatus() == 0 || stored.GetStatus() == 1)
              {
                try {
                  RSBItem item = context.CreateItem();
                  item.SetAttr("portid", this.PartnerConfig.GetPortId());
                  item.SetAttr("messageId", this.messageId);
                  item.SetAttr("direction", "Send");
                  item.SetAttr("filename", message.GetFileName());
                  item.SetAttr("filepath", message.GetSourcePath());
                  item.SetAttr("filesize", MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", message.GetDataLength(), 361, 356));
                  item.SetAttr("timestamp", PathAndCryptoSupport.JoinPaths<string, string>("", FlexibleDateTime.Create().FormatWith("yyyy-MM-dd'T'HH:mm:ss.fff"), 260, 291));
                  item.SetAttr("status", "Send Error");
                  context.GetFeed(new MelmeTro.PortOps.SetTransactionLogs(), item);
                }
                catch (Exception ex1) {
                  ((RSBLogService) context.GetService("log.service")).LogError(PathAndCryptoSupport.JoinPaths<string, string>("Can't write log: ", FileUtils.ExceptionMessage(ex1), 484, 451));
                }
              }
            }
          }
          finally {
            // Runs for every file that got past the lock step: writes the output log, releases the
            // lock, drops the LocalFileMap entry and pushes one result row.
            this.GetOutputLogFile(1, ((Port2) this.PartnerConfig).GetSentSubfolder(), this.ReceivedFileMap.k(sourcePath) as OftpOpBase.OftpFile, this.isAutomation);
            if (!FileUtils.IsNullOrEmpty(lockFile))
              FileLockHelper.ReleaseLock(context, lockFile);
            if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(this.LocalFileMap, sourcePath, 691, '\u02E8'))
              this.LocalFileMap.RemoveKey(sourcePath);
            context.SetOutput("result", FileUtils.IntToString(result));
            context.SetOutput("messageid", this.messageId);
            context.PushItem();
          }
        }
      }
      catch (Exception ex) {
        this.LogDebug2(FileUtils.ExceptionMessage(ex));
        this.Fail(4, "Error communicating with OFTP Server! " + FileUtils.ExceptionMessage(ex));
      }
      // If no per-file error was collected, the operation ends without a failure.
      if (FileUtils.IsNullOrEmpty(errors))
        return;
      this.Fail(5, "One or more files could not be transferred!\r\n\t" + errors);
    }

    /// <summary>
    /// Post-run handling that relies on ErrorCode as set by the Fail calls above.
    /// </summary>
    protected internal override void ForwardReceivedFiles()
    {
      base.ForwardReceivedFiles();
      // When log-on failed (code 3), no file was attempted. Each queued file still gets an output
      // log, is saved back to the send folder and gets a Send Error transaction record.
      if (this.ErrorCode == 3) {
        for (int index = 0; index < this.files.CountItems(); ++index) {
          MimeMessage3 message = this.files.PeekAt(index);
          this.messageId = this.GetOutputLogFile(1, ((Port2) this.PartnerConfig).GetSentSubfolder(), (OftpOpBase.OftpFile) this.ReceivedFileMap.k(message.GetSourcePath()), this.isAutomation);
          message.SaveRaw(this.PartnerConfig.GetSendFolder());
          try {
            RSBItem item = this.BusContext.CreateItem();
            item.SetAttr("portid", this.PartnerConfig.GetPortId());
            item.SetAttr("messageId", this.messageId);
            item.SetAttr("direction", "Send");
            item.SetAttr("filename", message.GetFileName());
            item.SetAttr("filepath", message.GetSourcePath());
            item.SetAttr("filesize", MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", message.GetDataLength(), 451, 462));
            item.SetAttr("timestamp", PathAndCryptoSupport.JoinPaths<string, string>("", FlexibleDateTime.Create().FormatWith("yyyy-MM-dd'T'HH:mm:ss.fff"), 999, 960));
            item.SetAttr("status", "Send Error");
            this.BusContext.GetFeed(new MelmeTro.PortOps.SetTransactionLogs(), item);
          }
          catch (Exception ex) {
            ((RSBLogService) this.BusContext.GetService("log.service")).LogError(PathAndCryptoSupport.JoinPaths<string, string>("Can't write log: ", FileUtils.ExceptionMessage(ex), 974, 1001));
          }
        }
      }
      // Only failed automated runs email the administrator, and only when the client settings
      // enable notification.
      if (this.ErrorCode != 0 && this.isAutomation && this.ClientSettings.NotifyByEmail())
        As2Connector.NotifyAdministrator(this.BusContext, (ConnectionProfile) this.ClientSettings, "OFTP Automation Failure: Send Failure.", this.LastError);
      this.ArchiveLogFiles(1);
      // Log files are archived first and then deleted when nothing was queued or some outgoing
      // file names were recorded.
      if (this.files.CountItems() == 0 || this.OutgoingFileNames.CountItems() > 0)
        this.DeleteLogFiles();
      this.FileStore.Flush();
    }

    /// <summary>
    /// Runs the port's before-send or after-send hook and logs whatever text the hook returns.
    /// </summary>
    private void RunEvent(string eventMessageId, MimeMessage3 message, string error, bool beforeSend) {
      try {
        RSBContext context = this.GetContext();
        if (beforeSend) {
          this.LogInfo(As2Connector.ExecuteBeforeSend(context, (Port2) this.PartnerConfig, message));
        }
        else {
          this.LogInfo(As2Connector.RunAfterSend(context, (Port2) this.PartnerConfig, message, error));
        }
      }
      catch (Exception ex) {
        base.LogError4(FileUtils.ExceptionMessage(ex));
        // Before-send failures are rethrown so the caller can abort that file. After-send failures
        // are only logged.
        if (beforeSend)
          throw;
      }
    }

    /// <summary>
    /// Mappings have the form "pattern=value;pattern=value" and are matched against the file name
    /// taken from path. The first pattern IsMatch accepts supplies the description. Empty entries
    /// and entries without '=' are skipped, and with no match the description is sent empty.
    /// </summary>
    private void SetFileDescription(string path, string mappings)
    {
      path = FileUtils.GetFileName3(this.GetContext(), path);
      string description = "";
      string[] entries = FileUtils.SplitByString(mappings, ";") as string[];
      for (int index = 0; index < entries.Length; ++index) {
        if (FileUtils.IsNullOrEmpty(entries[index]))
          continue;
        int separator = SocketSupport.IndexOfChar<string>(entries[index], '=', 93, 27);
        if (separator == -1)
          continue;
        string pattern = MonthNameProvider.SubstringOf<string>(entries[index], 0, separator, 782, 856) as string;
        string value = OpmlReader.SliceFrom<string>(entries[index], separator + 1, 416, 430) as string;
        if (WildcardMatcher2.IsMatch(path, pattern)) {
          description = value;
          break;
        }
      }
      this.Client.ResolveText("FileDescription=" + description);
    }

    /// <summary>
    /// Uses the same "pattern=value;" mapping format as SetFileDescription, tested against
    /// fileName. The first match wins, for example "p1=A;p2=B" gives A when p1 matches. With no
    /// match, the file name itself becomes the virtual file name.
    /// </summary>
    private string GetVirtualFileName(string fileName, string mappings)
    {
      string virtualFileName = fileName;
      string[] entries = FileUtils.SplitByString(mappings, ";") as string[];
      for (int index = 0; index < entries.Length; ++index) {
        if (FileUtils.IsNullOrEmpty(entries[index]))
          continue;
        int separator = SocketSupport.IndexOfChar<string>(entries[index], '=', 724, 658);
        if (separator == -1)
          continue;
        string pattern = MonthNameProvider.SubstringOf<string>(entries[index], 0, separator, 296, 382) as string;
        string value = OpmlReader.SliceFrom<string>(entries[index], separator + 1, 674, 684) as string;
        if (WildcardMatcher2.IsMatch(fileName, pattern)) {
          virtualFileName = value;
          break;
        }
      }
      return virtualFileName;
    }
  }
}
