/*
 * Uploads local files to a remote SFTP server. Exec logs and calls Connect; Execute reads the sync
 * model and other settings, turns the configured local paths into an array, and for each one
 * optionally takes a lock, calls UploadPath and releases the lock. UploadPath gathers the local
 * files, logs on lazily, in Mirror mode deletes remote files missing locally, uploads each file
 * with before and after events, macros and an audit record, then may recurse into subfolders.
 * Per-file failures are appended to ConnectionId instead of thrown, and Execute turns any
 * collected text into one exception.
 */
using System;
using System.Collections;
using System.IO;

using MelmeTro;

namespace SFTPConnector10U {
    /// <summary>
    /// Uploads local files to the remote SFTP server.
    /// </summary>
    public class UploadOperation : SftpTransferBase, RSBOperation
    {
        /// <summary>
        /// Counts uploads across the whole instance, including recursive UploadPath calls; it is
        /// only read as a difference against the uploadedBefore snapshot, so its starting value
        /// does not affect the per-call limit.
        /// </summary>
        private int uploadedTotal = 0;

        /// <summary>
        /// This is a constructor
        /// </summary>
        public UploadOperation()
        {
            ActionName = "Upload";
            // TransferType becomes the exception code suffix, so errors raised here carry the code
            // "sftp:upload".
            TransferType = "upload";
            ConnectionId = "";
        }

        /// <summary>
        /// Describes the inputs and outputs of the operation.
        /// </summary>
        public string Info()
        {
            // Splices the shared server inputs and namespace from SftpHelpers ahead of the
            // firewall and path inputs specific to upload.
            return @"<rsb:info desc='Upload a file from the RSSBus server to the remote SFTP server.'>" + SftpHelpers.NamespaceXml + SftpHelpers.ServerInputsXml
                + @"<input name='firewall_server' desc='IP Address or host name of the firewall.' source='firewall_host' />"
                + @"<input name='firewall_port' desc='Port number of the firewall.' source='firewall_port' />"
                + @"<input name='firewall_user' desc='User ID used to authenticate with the firewall.' source='firewall_user' />"
                + @"<input name='firewall_password' desc='Password used to authenticate with the firewall.' source='firewall_password' />"
                + @"<input name='firewall_type' desc='The type of the firewall.' values='NONE,TUNNEL,SOCKS4,SOCKS5' source='firewall_type' default='NONE'/>"
                + @"<input name=localpaths desc='Specify one or more files or paths to be uploaded. Doesn&apos;t support file mask. Comma separate multiple entries (i.e. &apos;c:\temp, d:\temp&apos;).' required=true />"
                + @"<input name=remotepath desc='The destination path on the remote host.'/>"
                + @"<output name=log# desc='The server log for the SFTP session.' />"
                + @"</rsb:info>";
        }

        /// <summary>
        /// This is an instance exec method implementation
        /// </summary>
        /// <param name="context">RSBContext</param>
        /// <returns>void</returns>
        public void Exec(RSBContext context)
        {
            try {
                RSBLogService logService = (RSBLogService)context.GetService("log.service");
                logService.Log("debug", "SFTP upload executing.");

                Connect(context);

            }
            catch (RSBException e) {
                // Fire the AfterUpload event with the failure.
                if(StringHelper.Z(ConnectionId)) 
                     FireEvent(Settings.J(), "", false, false, StringHelper.Qx(e));
                // The failure event fires here only when ConnectionId is empty: a non-empty value
                // means UploadPath recorded per-file errors, and each of those already fired its
                // own failure event; either way the exception is rethrown to the caller.
                throw e;
            }
        }

        protected internal override void OnLogWriterNeeded() {
            CreateLogFile(1);
        }

        /// <summary>
        /// Uploads every configured local path.
        /// </summary>
        protected internal override void Execute() {
            // ConnectionId is cleared at the start of every run; UploadPath appends one block of
            // text per failed file, and a non-empty value after the loop raises the summary
            // exception.
            ConnectionId = "";
            ItemName = "upload " + Settings.GetLocalPaths();

            Client.u(true);
            // IsDisposed comes from the isauto input, defaulting to false; when true it enables
            // the partner-profile check, the per-path file limit from Proxy.u, the cleanup of a
            // failed source file and the automation failure notices.
            IsDisposed = StringHelper.C(Context.GetInput("isauto"), false);

            StatusText = Settings.SyncUploadModel();

            // ConnectionInitialized is false for a null, empty or "None" model, compared through
            // PemEncoding.EqualsIgnoreCase, and true otherwise; "Mirror" additionally enables
            // remote deletion in UploadPath, where that comparison is case-sensitive.
            if (StatusText == null || StatusText.Length == 0 || PemEncoding.EqualsIgnoreCase(StatusText, "None")) 
                ConnectionInitialized = false;
            else
                ConnectionInitialized = true;

            // The cast matters: IsUploadMode is called once through ConnectorBase and once through
            // the static type of Settings, and the profile is rejected when the first is true and
            // the second false. This throw sits before the try below, so it reaches the caller
            // unwrapped.
            if(IsDisposed && ((ConnectorBase)Settings).IsUploadMode() && !Settings.IsUploadMode())
                throw new SftpConnectorException("This partner profile does not support file uploads!");
            ConnectionId = "";

            // One remote path is shared by every local path in the loop; it becomes UploadPath's
            // remotePath.
            string folders = ((FtpConnectionSettings)Settings).GetRemotePath();

            ItemName = "upload " + Settings.GetLocalPaths();

            try {

                // TransferredBytes is set only when ConnectionInitialized is true, which is also
                // the only case where UploadPath passes it to CheckFileConditions.
                if(ConnectionInitialized)
                    this.TransferredBytes = base.MeasureTimeDifference(Crypto.x());

                // First convert to array
                string[] paths = StringHelper.Jt(Settings.GetLocalPaths(), true);

                // This exception is thrown inside the try, so the catch below rewraps it as "Error
                // sending to [...]: " followed by the original text.
                if(paths == null)
                    throw SftpHelpers.CreateException(TransferType, "Invalid local paths.");

                for(int index = 0; index < paths.Length; index++) {

                    string originPath = null;

                    // Outside upload mode originPath stays null, so no lock is taken or released
                    // for that path.
                    if(((ConnectorBase)Settings).IsUploadMode())
                        originPath = LockFileHelper.GetLockPath(Context, ((ITransferPaths)Settings).GetLocalPaths(), paths[index]);

                    if(Proxy.V() && Proxy.B()) {
                        // If the file is sending already, skip this run.
                        if(StringHelper.Z(originPath)) {
                            // The log service may be absent, so the skip is logged only when it
                            // resolves; the path is skipped either way.
                            RSBLogService s = (RSBLogService)Context.GetService("log.service");
                            if(s != null)
                                s.Log("debug", "[" + paths[index] + "] is sending already, so skip.");
            
                            continue;
                        }
                    }

                    try {

                        // -1 means no limit. A positive max stops the file loop after that many
                        // uploads; 0 fails the file loop's max > 0 test, so every file in the
                        // folder is tried, but it also fails the subfolder test, so no recursion
                        // happens.
                        int max = IsDisposed ? Proxy.u() : -1;
                
                        UploadPath(folders, paths[index], max);
                    }
                    finally {
                        // release the lock
                        if(Proxy.V() && Proxy.B()) {
                            // Released in finally under the same Proxy checks as acquisition, so a
                            // lock taken for a path is freed even when UploadPath throws.
                            if(!StringHelper.Z(originPath))
                                LockFileHelper.ReleaseLock(Context, originPath);
                        }
                    }
                }
            }
            catch(Exception e) {
                
                // Any exception from the path loop, such as from locking, listing or LogOn, is
                // logged, passed with a failure title to LocalizationLookup.C for automation runs
                // when Settings.Jn() holds, and rethrown as a single sftp:upload exception.
                WriteLog(StringHelper.Qx(e));

                // If it's an automation event, publish the failure event.
                if(IsDisposed && ((ConnectorBase)Settings).IsUploadMode() && Settings.Jn())
                    LocalizationLookup.C(Context, Proxy, "SFTP Automation Failure: Upload Failure.", "An attempt to upload files to [" + Settings.J() + "] failed: \r\n" + StringHelper.Qx(e));

                throw SftpHelpers.CreateException(TransferType, "Error sending to [" + Settings.J() + "]: " + StringHelper.Qx(e));
            }

            // If there are files that cannot be uploaded to the remote SFTP, report the failure
            if(!StringHelper.Z(ConnectionId)) {

                // If it's an automation event, publish the failure event.
                if(IsDisposed && ((ConnectorBase)Settings).IsUploadMode() && Settings.Jn())
                    LocalizationLookup.C(Context, Proxy, "SFTP Automation Failure: Upload Failure.", "An attempt to upload files to [" + Settings.J() + "] failed: \r\n" + ConnectionId);

                // Reached only when every path finished without throwing; the collected per-file
                // messages are joined into one exception, which is outside the try and so is not
                // rewrapped.
                throw SftpHelpers.CreateException(TransferType, "One or more files could not be sent to [" + Settings.J() + "]!\r\n\t" + ConnectionId);
            }
        }

        /// <summary>
        /// Builds a fresh item with Host and Filename and fires either BeforeUpload or AfterUpload
        /// synchronously, the latter with Status SUCCESS or FAIL and with ErrorMessage when
        /// errMessage is not empty. Every exception, including the ones thrown here for a missing
        /// event service, is caught and logged, so a failing event does not stop an upload.
        /// errMessage must not be null: its Length would throw and the event would be lost to that
        /// catch.
        /// </summary>
        private void FireEvent(string host, string filename, bool before, bool success, string errMessage) {
            try {
                RSBItem item = Context.GetInputItem();
                item = Context.CreateItem();
                item.SetAttr("Host", host);
                item.SetAttr("Filename", filename);
                if(before) {
                    RSBEventService eventService = (RSBEventService)Context.GetService("event.service");
                    // After the cast, this test is false only for null; a service of another type
                    // would already have failed the cast, which the catch below also logs.
                    if(eventService is RSBEventService) {
                        eventService.FireEventSync("~/sftpconnector/events/BeforeUpload.rsb", item);
                    } else {
                        throw new RSBException("event", "Unable to load the event service.");
                    }
                } else {
                    item.SetAttr("Status", success ? "SUCCESS" : "FAIL");
                    if(errMessage.Length > 0) {
                        item.SetAttr("ErrorMessage", errMessage);
                    }
                    RSBEventService eventService = (RSBEventService)Context.GetService("event.service");
                    if(eventService is RSBEventService) {
                        eventService.FireEventSync("~/sftpconnector/events/AfterUpload.rsb", item);
                    } else {
                        throw new RSBException("event", "Unable to load the event service.");
                    }
                }
            }
            catch(Exception e)
            {
                RSBLogService logService = (RSBLogService)Context.GetService("log.service");
                if (logService is RSBLogService)
                {
                    logService.LogError(e);
                }
            }
        }

        /// <summary>
        /// Uploads the files of one local path into remotePath and, under DebugEnabled, recurses
        /// into local subfolders. max limits uploads, with -1 for none, and the count is shared
        /// with the recursion through uploadedTotal. Per-file errors are added to ConnectionId;
        /// errors outside the per-file try, such as from LogOn, ListFiles or folder deletion,
        /// propagate to Execute.
        /// </summary>
        private void UploadPath(string remotePath, string localSrcPath, int max)
        {
            bool isTree = false;
            ItemList localFiles = new ItemList();
            FileHandle localPathInfo = new FileHandle(localSrcPath);

            // When IsPathValid accepts localSrcPath, that one path is the only entry and isTree is
            // set, which later drives the per-segment Client.cb and Client.o calls and turns off
            // the mirror pass and recursion; otherwise each entry StringHelper.H returns for "*"
            // is added.
            if(localPathInfo.IsPathValid()) {
                localFiles.Add(localSrcPath);
                isTree = true;
            } else {
                string[] files = StringHelper.H(localSrcPath, "*");

                for(int j = 0; j < files.Length; j++)
                    localFiles.Add(files[j]);
            }

            // Log on only when there is something to do.
            if(!Client.M()) {
                // With Client.M() false and nothing to do (no DebugEnabled, no
                // ConnectionInitialized, no local files), the method returns before LogOn, which
                // also skips the subfolder pass; any other case logs on first.
                if(!DebugEnabled && !ConnectionInitialized && localFiles.CountItems() == 0)
                    return;
                LogOn();
            }

            // A CertException from Client.cb is swallowed, so the Client.o call below still runs
            // with the same remotePath; other exceptions propagate to Execute.
            try {
                if(DebugEnabled && !StringHelper.Z(remotePath))
                    // Create the remote path
                    Client.cb(remotePath);
            } catch(CertException) {}

            // Change the remote path to the right remote directory
            if(!StringHelper.Z(remotePath))
                Client.o(remotePath);

            // Create the local sub folders on the remote side first.
            if(isTree) {
                string localpath;
                string[] dirs = null;

                localpath = StringHelper.K(localSrcPath);
                localpath = StringHelper.n(localpath, Settings.i(), "");
                // Each non-empty piece of the split path gets Client.cb, with CertException
                // swallowed, and then Client.o before the next piece is handled, so the calls
                // follow the order of the path's pieces.
                dirs = StringHelper.JJ(localpath, FileHandle.GetSeparator());

                for(int j = 0; j < dirs.Length; j++)
                {
                    // skip empty entries.
                    if (StringHelper.Z(dirs[j])) {
                        continue;
                    }                        
                    // If the target folder doesn't exist, create it.
                    try
                    {
                        Client.cb(dirs[j]);
                    }
                    catch (CertException)
                    {
                    }
                    // Move to that folder so that we can upload files there in next section.
                    Client.o(dirs[j]);
                }
            }

            // Despite its name, localFolders holds RemoteFileInfo entries from ListFiles; the
            // mirror pass removes deleted entries from it so the sync check below no longer sees
            // them.
            ItemList localFolders = (ItemList)ListFiles();

            // In mirror mode, we need to delete remote files
            // if those ones don't exist on the local path.
            if(!isTree && ConnectionInitialized && "Mirror".Equals(StatusText))
            {
                // Delete those remote files which don't have the corresponding local files
                int i1 = 0;
                // The index is managed by hand so a removal does not skip an entry: with [A, B, C]
                // and B deleted at i1 = 1, i1 drops to 0 and then rises to 1, which now holds C.
                while(i1 < localFolders.CountItems()) 
                {
                    // Check if this file exists within local path
                    bool foundLocal = false;
                    RemoteFileInfo remoteFile = (RemoteFileInfo)localFolders.ValueAt(i1);

                    if(!remoteFile.IsDirectory)
                    {
                        for(int j1 = 0; j1 < localFiles.CountItems(); j1++)
                        {
                            // Names are compared with string.Equals, which is ordinal and
                            // case-sensitive, so a case difference counts as no match.
                            string s_tmp = LocalizationLookup.s(Context, localFiles.ValueAt(j1) as string);

                            if(string.Equals(s_tmp, remoteFile.Name))
                            {
                                foundLocal = true;
                                break;
                            }
                        }

                        // required to mirror remote one if not exists in source, 
                        if(!foundLocal)
                        {
                            Client.cR(remoteFile.Name);

                            localFolders.RemoveAtIndex(i1);
                            i1--;
                        }
                    }
                    
                    i1++;
                }
            }


            int count = 0;
            // count limits this folder's files against max, while the uploadedBefore snapshot
            // later tells how many uploads this call and its recursions made.
            int uploadedBefore = uploadedTotal;

            for(int i = 0; i < localFiles.CountItems(); i++)
            {
                // Check the max file exceeding
                if(max > 0 && count == max) {
                    break;
                }

                StreamWrapper source = null;
                string srcfile = null;

                string sourceFileInRemote = localFiles.ValueAt(i) as string;
                
                bool fileOpenError = false;
                string src = StringHelper.t(Context, sourceFileInRemote);

                src = LocalizationLookup.s(Context, src);

                bool IsCopy = true;

                // If it's mirror situation, copy only new or upadted one
                // If the same file exist, check if the file is updated or not.
                // If not, do not copy it agian.
                if(ConnectionInitialized)
                {
                    // A name match leads to a skip only when CheckFileConditions returns false; a
                    // true result leaves IsCopy set and the scan goes on, and directories are
                    // never compared.
                    int k = 0;
                    for(k = 0; k < localFolders.CountItems(); k++) {
                        RemoteFileInfo chosenFold = (RemoteFileInfo)localFolders.ValueAt(k);
                        if(chosenFold.IsDirectory)
                            continue;

                        if(string.Equals(StringHelper.t(Context, chosenFold.Name), src))
                        {
                            if (!CheckFileConditions(sourceFileInRemote, chosenFold.Path, StringHelper.r(chosenFold.Size), false, this.TransferredBytes))
                            {
                                // Do not copy it again.
                                IsCopy = false;
                                break;
                            }
                        }
                    }
                }

                if(!IsCopy)
                    continue;

                // Verify if the file meets the filter
                if (!LocalizationLookup.F(sourceFileInRemote, Settings.Jr()))
                    continue;

                // In automation upload runs, a file rejected by LocalizationLookup.j is passed to
                // UploadedFiles.B with LocalizationLookup.arg and is not sent or audited; every
                // other file is passed with an empty string and attempted.
                if (IsDisposed && ((ConnectorBase)Settings).IsUploadMode() && !LocalizationLookup.j(Context, sourceFileInRemote, Settings.JP(), Settings.JY())) {
                    UploadedFiles.B(sourceFileInRemote, LocalizationLookup.arg);
                } else {
                    UploadedFiles.B(sourceFileInRemote, "");

                    try {
                        // Checked for every file, not just once per folder, so LogOn is called
                        // again before any file for which Client.M() is false.
                        if(!Client.M())
                            LogOn();

                        source = (StreamWrapper)StringHelper.J(Context, sourceFileInRemote);
                        Client.cF(source);

                        srcfile = LocalizationLookup.s(Context, sourceFileInRemote);
                        // The three SOURCEFILENAME values and the date values from the local
                        // file's LastWriteTime, which FileInfo reports in local time, go to Macros
                        // before the BeforePut and AfterPut commands run.
                        Macros.B("SOURCEFILENAME", srcfile);
                        Macros.B("SOURCEFILENAMENOEXT", StringHelper.s(Context, srcfile));
                        Macros.B("SOURCEFILENAMEEXT", StringHelper.B(srcfile));

                        FileInfo info = new FileInfo(sourceFileInRemote);
                        DateHelper a1 = new DateHelper(info.LastWriteTime);
                        FillDateMacros(Macros, a1.t("s"));

                        string targetDir = remotePath;
                        string targetName = srcfile;
                        if(((ConnectorBase)Settings).IsUploadMode() && VerboseLogging) {
                            // In upload mode with VerboseLogging, a non-empty TempPath replaces
                            // targetDir; targetDir is only compared with remotePath at the rename
                            // step after the upload.
                            string target = Settings.TempPath();
                            if(!StringHelper.Z(target))
                                targetDir = target;

                            // The dot is added when missing, so "tmp" and ".tmp" both turn "a.txt"
                            // into "a.txt.tmp".
                            string tempExtension = Settings.TempExtension();
                            if(!StringHelper.Z(tempExtension)) {
                                if(!tempExtension.StartsWith("."))
                                    tempExtension = "." + tempExtension;
                                targetName = targetName + tempExtension;
                            }
                        }

                        Client.y(targetName);

                        if(((ConnectorBase)Settings).IsUploadMode() && VerboseLogging) {
                            LocalizationLookup.F(Settings.a(), Settings.D(), Client, StringHelper.t(Context, sourceFileInRemote), (ConnectorBase)Settings);
                            ExecuteCommands(Settings.BeforePut(), "BeforePut");
                        }

                        // Upload the file
                        FireEvent(Settings.J(), sourceFileInRemote, true, true, "");
                        WriteLog("Uploading " + srcfile + " ...");

                        // count and uploadedTotal rise only after Client.C() returns, so a failed
                        // file does not use up the max limit.
                        Client.C();
                        count += 1;
                        uploadedTotal += 1;
                        WriteLog(srcfile + " uploaded successfully.");

                        FireEvent(Settings.J(), sourceFileInRemote, false, true, "");

                        if(((ConnectorBase)Settings).IsUploadMode() && VerboseLogging) {
                            // After the AfterPut commands, a differing targetDir leads to
                            // Client.cm with remotePath joined to srcfile, or else a temp name
                            // leads to Client.cm(srcfile); with extension tmp and no TempPath,
                            // "a.txt.tmp" ends with Client.cm("a.txt").
                            ExecuteCommands(Settings.AfterPut(), "AfterPut");

                            // move the uploaded file to its final name or folder
                            if(!string.Equals(targetDir, remotePath))
                                Client.cm(StringHelper.i(remotePath, srcfile));
                            else if(!string.Equals(targetName, srcfile))
                                Client.cm(srcfile);

                            LocalizationLookup.F(((ITransferPaths)Settings).GetRemotePath(), ((ITransferPaths)Settings).GetHost(), Client, StringHelper.t(Context, sourceFileInRemote), (ConnectorBase)Settings);
                        }

                        if(((ConnectorBase)Settings).IsUploadMode() && !ConnectionInitialized) {
                            string fs = StringHelper.n(localSrcPath, Settings.i(), ((ITransferPaths)Settings).GetUser());

                            if(isTree)
                                fs = StringHelper.K(fs);

                            LocalizationLookup.C(Context, sourceFileInRemote, fs);
                        }
                    } catch (Exception e) {
                        // Any exception for this file is handled here so the loop continues with
                        // the next file; fileOpenError marks the audit entry as failed.
                        fileOpenError = true;

                        // Fire failure event.
                        FireEvent(Settings.J(), sourceFileInRemote, false, false, StringHelper.Qx(e));

                        if(((ConnectorBase)Settings).IsUploadMode() && VerboseLogging) {
                            LocalizationLookup.F(Settings.Z(), Settings.JL(), Client, StringHelper.t(Context, sourceFileInRemote), (ConnectorBase)Settings);
                        }

                        WriteLog(StringHelper.Qx(e));

                        if(IsDisposed && ((ConnectorBase)Settings).IsUploadMode()) {
                            if(source != null)
                                source.Close();

                            if(StringHelper.x(sourceFileInRemote)) {
                                LocalizationLookup.J(Context, Proxy, sourceFileInRemote);
                            }
                        }

                        // Each failure adds "Error uploading file a.txt", a newline and tab, the
                        // message and a newline; Execute throws once this text is non-empty.
                        ConnectionId += "Error uploading file " + sourceFileInRemote + "\r\n\t" + StringHelper.Qx(e) + "\r\n";
                    }
                    finally {
                        // Runs for every attempted file, success or failure, so each upload
                        // attempt leaves one audit record.
                        WriteTransferAudit(((ITransferPaths)Settings).GetPassword(), sourceFileInRemote, fileOpenError, Settings.i());
                    }
                }
            }

            // Subfolders are processed only under DebugEnabled for a non-isTree path and when max
            // is -1 or larger than the local file count: max 5 with 3 files recurses, max 3 with 3
            // files does not.
            if(DebugEnabled && !isTree && (max == -1 || max > localFiles.CountItems())) {
                String[] sourceAttrs = StringHelper.V(localSrcPath, "*");

                // In mirror mode, we need to delete subfolders on remote path
                // if those ones don't exist on the local path.
                if(ConnectionInitialized && "Mirror".Equals(StatusText))
                {
                    // Only directory entries are checked; a remote folder with no local entry of
                    // the same name (ordinal comparison) goes to DeleteRemoteFolder, and any
                    // exception from that propagates to Execute.
                    ItemList remoteFolders = (ItemList)av.T<ArrayList>(FileEntries, '3', '@');

                    for(int i1 = 0; i1 < remoteFolders.CountItems(); i1++)
                    {
                        RemoteFileInfo chosenDir = (RemoteFileInfo)remoteFolders.ValueAt(i1);
                        if(!chosenDir.IsDirectory)
                            continue;

                        bool foundLocal = false;

                        for(int j = 0; j < sourceAttrs.Length; j++)
                        {
                            string sourcePath = StringHelper.t(Context, sourceAttrs[j]);

                            if(string.Equals(sourcePath, chosenDir.Name))
                            {
                                foundLocal = true;
                                break;
                            }
                        }

                        // required to mirror remote one if not exists in source, 
                        if(!foundLocal)
                        {
                            DeleteRemoteFolder(chosenDir.Name);
                        }
                    }
                }
                
                for (int i = 0; i < sourceAttrs.Length; i ++) {
                    String sourceFileInRemote = sourceAttrs[i];
                    string sourcePath = StringHelper.t (Context, sourceFileInRemote);

                    String directory = StringHelper.n (sourcePath, FileHandle.GetSeparator (), "");

                    // remaining subtracts every upload since this call began, including those of
                    // earlier sibling recursions: max 10 with uploadedBefore 4 and uploadedTotal 7
                    // gives 7, and once it reaches 0 the loop stops.
                    int remaining = (max == - 1 ? max : max - (uploadedTotal - uploadedBefore));
                    if (max != - 1 && remaining <= 0)
                        break;
                    UploadPath (directory, sourceFileInRemote, remaining);
                    // CreateDirectory runs after the recursion returns, only when
                    // ConnectionInitialized is false and Settings.o() holds.
                    if (!ConnectionInitialized && Settings.o ()) {
                        CreateDirectory (sourceFileInRemote);
                    }
                }

                // Reset directory to original in case it was changed in the above for loop
                Client.o("..");
            }
        }

        /// <summary>
        /// Delete all remote child files and folders of a given folder and then
        /// delete the folder itself.
        /// </summary>
        private void DeleteRemoteFolder(string folder) {
            if(StringHelper.Z(folder))
                return;

            // Go in to the folder.
            Client.o(folder);

            // Its return value is discarded; the entries used below are read from FileEntries
            // after this call.
            ListFiles();

            // One listing serves both passes: non-directories go to Client.cR first, then each
            // directory recurses, so a folder's contents are handled before its own name reaches
            // Client.cN after Client.o("..").
            ItemList fl = (ItemList)av.T<ArrayList>(FileEntries, 'ƴ', 'Ǉ');

            // Delete files first
            for(int a = 0; a < fl.CountItems(); a++) {
                RemoteFileInfo obj = (RemoteFileInfo)fl.ValueAt(a);

                if(!obj.IsDirectory)
                    Client.cR(obj.Name);
            }

            for(int j = 0; j < fl.CountItems(); j++) {
                RemoteFileInfo file = (RemoteFileInfo)fl.ValueAt(j);
                
                if(file.IsDirectory) {
                    DeleteRemoteFolder(file.Name);
                }
            }

            Client.o("..");
            // Nothing here catches exceptions, so a failure at any depth abandons the rest of the
            // tree and propagates through UploadPath to Execute's catch.
            Client.cN(folder);
        }
    }
}
