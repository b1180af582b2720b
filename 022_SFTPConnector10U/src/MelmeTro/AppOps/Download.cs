/*
 * Runs one download pass. In automatic mode it first checks whether the poll interval has passed.
 * It then connects, lists the remote directory and handles each listed file: the file is
 * downloaded to a temporary name, optionally deleted on the server, moved into the download
 * folder, followed by an after-receive script and an event, and then written to its own log.
 * Operations started through ctx.Call report their results through FireItem into tmpLogs, which is
 * cleared before each call and read afterwards. localFiles collects the log messages for the
 * current file and is emptied after each WriteLog. A failure on one file is added to codeValue and
 * the loop moves on; the collected failures are thrown together at the end.
 */
using System;
using MelmeTro;

namespace MelmeTro.AppOps
{
    public class Download : Base, RSBOperation, RSBCallback
    {
        /// <summary>
        /// Collects one error line for each failed file. If it is not empty after the loop, Exec
        /// throws.
        /// </summary>
        private string codeValue = "";
        private string interfaceName = "Download";
        /// <summary>
        /// Holds log messages, not files. It is written out and cleared after each file.
        /// </summary>
        private SynchronizedList localFiles = new SynchronizedList();
        private StringDictionary localFilenames = new StringDictionary();
        private StringDictionary sourceInfo = new StringDictionary();
        /// <summary>
        /// Items reported by the most recent called operation, copied in by FireItem.
        /// </summary>
        private SynchronizedList tmpLogs = new SynchronizedList();
        /// <summary>
        /// Set at the start of Exec so that FireItem can create items.
        /// </summary>
        private RSBContext context = null;

        /// <summary>
        /// Describes the accepted inputs as rsb:info markup, with Base.NS placed right after the
        /// opening tag.
        /// </summary>
        public string Info()
        {
            string outStr = "<rsb:info desc='Download files from the remote server.'>" + Base.NS +
                            "<input name='isauto' desc='If true, automation is enabled.'/>" +
                            "<input name='propmgr:*' desc='Property manager inputs.'/>" +
                            "<input name='op:connect' desc='Operation to connect.'/>" +
                            "<input name='op:listdirectory' desc='Operation to list directory.'/>" +
                            "<input name='op:download' desc='Operation to download.'/>" +
                            "<input name='op:delete' desc='Operation to delete file.'/>" +
                            "<input name='op:disconnect' desc='Operation to disconnect.'/>" +
                            "<input name='op:filename' desc='The filename attr for the ops.'/>" +
                            "<input name='op:remotepath' desc='The remote path attr for the download operation.' />" +
                            "<input name='op:prefix' desc='The prefix for the operation.'/>" +
                            "<input name='appprefix' desc='The prefix for the app.'/>" + "</rsb:info>";

            return outStr;
        }

        public void Exec(RSBContext ctx)
        {
            context = ctx;
            PropertyMgr propertyMgr = new PropertyMgr(ctx);
            logDebug = propertyMgr.GetPropertyAsBoolean(Base.LOG_DEBUG, false);

            string isAutoStr = ctx.GetInput(Base.IS_AUTO);

            bool isAuto = IOUtility.ToBool(isAutoStr, false);

            // The next poll is LAST_POLL plus POLL_INTERVAL minutes, with a default of 60. With an
            // interval of 60, a last poll at 10:00 and the time now 10:30, the next poll is 11:00,
            // which is later than now, so the pass returns without doing anything. A missing
            // LAST_POLL defaults to now minus the interval, so the pass runs. Errors in this check
            // are ignored and the pass goes ahead.
            if (isAuto)
            {
                try
                {
                    int pollInterval = propertyMgr.GetPropertyAsInt(Base.POLL_INTERVAL, 60);
                    DateTime lastPoll = IOUtility.ToDateTime(propertyMgr.GetProperty(Base.LAST_POLL), IOUtility.Now().AddMinutes(-pollInterval));
                    DateTime nextPoll = lastPoll.AddMinutes(pollInterval);
                    if (nextPoll.CompareTo(IOUtility.Now()) > 0)
                        return;
                }
                catch (Exception)
                {
                }
            }

            string appLogFeed = ctx.GetInput("appprefix");
            string opPrefix = ctx.GetInput("op:prefix");
            string downloadPath = propertyMgr.GetProperty(Base.DOWNLOAD_LOCAL_PATH);

            try
            {
                string opConnect = ctx.GetInput("op:connect");
                // Connects only when an op:connect operation is named. Passing this as the
                // callback routes the operation's items to FireItem.
                if (opConnect != null && opConnect.Length > 0)
                {
                    this.localFiles.Add("Connecting to the server.");
                    this.tmpLogs.Clear();
                    ctx.Call(ctx.GetInput("op:connect"), propertyMgr.GetItem(), this, ctx.CreateItem(), null);
                    this.localFiles.Add("Connected to the server successfully.");
                }

                SynchronizedList serverFiles = new SynchronizedList();
                string remotePath = propertyMgr.GetProperty(Base.DOWNLOAD_REMOTE_PATH);
                string filter = propertyMgr.GetProperty(Base.DOWNLOAD_FILE_MASK);

                // Stores the remote path under the property name given by op:remotepath, so that
                // the listing operation receives it through propertyMgr.GetItem().
                propertyMgr.SetProperty(ctx.GetInput("op:remotepath"), remotePath);

                //get a list of files in the remote directory
                this.localFiles.Add("Listing files in directory.");
                this.tmpLogs.Clear();
                ctx.Call(ctx.GetInput("op:listdirectory"), propertyMgr.GetItem(), this, ctx.CreateItem(), null);
                // The listing items carry the name under the op:filename attribute, prefixed when
                // op:prefix is set: prefix "p" gives "p:filename".
                string filenameOP = ctx.GetInput("op:filename");
                if (!IOUtility.IsNullOrEmpty(opPrefix))
                    filenameOP = opPrefix + ":" + filenameOP;

                for (int i = 0; i < this.tmpLogs.GetSize(); i++)
                    serverFiles.Add(((RSBItem)tmpLogs.GetItem(i)).GetAttr(filenameOP));
                this.localFiles.Add("Found " + IOUtility.ToString(serverFiles.GetSize()) + " files matching pattern " + filter + " in " + remotePath + ".");

                string logOP = ctx.GetInput("op:log");

                for (int j1 = 0; j1 < serverFiles.GetSize(); j1++)
                {
                    bool hasError = false;
                    string sourceFileName = Convert.ToString(serverFiles.GetItem(j1));
                    this.localFilenames.AddObject(sourceFileName, "");
                    this.sourceInfo.AddObject("SOURCEFILENAME", sourceFileName);

                    string updatedSourceFileName = sourceFileName;

                    // The download goes first to DOWNLOAD_TEMP_PATH if that is set, otherwise to
                    // the download folder. A temp extension added to the name keeps the temporary
                    // file apart from the final one.
                    string tempDestinationFile = downloadPath;
                    string fileNameWithoutExt = IOUtility.GetFileName(ctx, updatedSourceFileName);

                    try
                    {
                        // LOCAL_FILE_SCHEME decides the final local name by expanding %name%,
                        // %ext% and %dateformat:...% from the remote name.
                        if (!IOUtility.IsNullOrEmpty(propertyMgr.GetProperty(Base.LOCAL_FILE_SCHEME)))
                            updatedSourceFileName = EvalMacros(propertyMgr.GetProperty(Base.LOCAL_FILE_SCHEME), sourceFileName, ctx);

                        this.localFiles.Add("Downloading " + sourceFileName + " to " + downloadPath + "...");

                        string tempPath = propertyMgr.GetProperty(Base.DOWNLOAD_TEMP_PATH);
                        if (!IOUtility.IsNullOrEmpty(tempPath))
                            tempDestinationFile = tempPath;

                        string tempExt = propertyMgr.GetProperty(Base.DOWNLOAD_TEMP_EXTENSION);
                        if (!IOUtility.IsNullOrEmpty(tempExt))
                        {
                            // A missing dot is added, so "tmp" turns "a.txt" into "a.txt.tmp".
                            if (!tempExt.StartsWith("."))
                                tempExt = "." + tempExt;
                            fileNameWithoutExt = fileNameWithoutExt + tempExt;
                        }

                        tempDestinationFile = IOUtility.AppendFile(tempDestinationFile, fileNameWithoutExt);

                        // Unless DOWNLOAD_OVERWRITE is true, the file fails if either the
                        // temporary target or the final target already exists. The throw is caught
                        // per file, so the other files still run.
                        if (!(propertyMgr.GetPropertyAsBoolean(Base.DOWNLOAD_OVERWRITE)
                            || (!IOUtility.FileExists(tempDestinationFile)
                                && !IOUtility.FileExists(IOUtility.AppendFile(downloadPath, IOUtility.GetFileName(ctx, updatedSourceFileName))))))
                            throw new RSBException(interfaceName, "Can not download " + updatedSourceFileName + ", it already exists in download folder.");

                        // Cleared so that item 0 after the call is the download operation's own
                        // result, which the op:log line reads.
                        this.tmpLogs.Clear();

                        propertyMgr.SetProperty(Base.LOCAL_FILE, tempDestinationFile);
                        // This property is not reset, so the delete operation below receives the
                        // same remote name.
                        propertyMgr.SetProperty(ctx.GetInput("op:filename"), sourceFileName);

                        ctx.Call(ctx.GetInput("op:download"), propertyMgr.GetItem(), this, ctx.CreateItem(), null);

                        if (!IOUtility.IsNullOrEmpty(logOP))
                            this.localFiles.Add(((RSBItem)tmpLogs.GetItem(0)).GetAttr(logOP));

                        this.localFiles.Add(sourceFileName + " was downloaded successfully.");

                        // The remote copy is deleted only after the download and its log line have
                        // succeeded.
                        if (propertyMgr.GetPropertyAsBoolean(Base.DELETE_AFTER_DOWNLOAD))
                        {
                            this.localFiles.Add("Deleting " + sourceFileName + "...");
                            this.tmpLogs.Clear();
                            ctx.Call(ctx.GetInput("op:delete"), propertyMgr.GetItem(), this, ctx.CreateItem(), null);
                            this.localFiles.Add(sourceFileName + " was deleted successfully.");
                        }

                        //Rename to removed tmp extension
                        updatedSourceFileName = IOUtility.AppendFile(downloadPath, IOUtility.GetFileName(ctx, updatedSourceFileName));
                        // The move happens only when a temporary name or path was used. An
                        // existing final file is deleted first, which can only be reached when
                        // overwrite is enabled.
                        if (!tempDestinationFile.Equals(updatedSourceFileName))
                        {
                            if (IOUtility.FileExists(updatedSourceFileName))
                                IOUtility.DeleteFile(updatedSourceFileName);

                            IOUtility.MoveFile(tempDestinationFile, updatedSourceFileName);
                        }

                        // Runs after the file is in its final place. A script failure counts as a
                        // failed file.
                        RunScript(ctx, propertyMgr.GetProperty(Base.AFTER_RECV), propertyMgr.GetProperty(Base.AFTER_RECV_ARGS), propertyMgr);
                        FireEvent(ctx, appLogFeed, propertyMgr.GetProperty(Base.PROFILE_NAME), updatedSourceFileName, true, "");

                    }
                    catch (Exception e)
                    {
                        hasError = true;
                        FireEvent(ctx, appLogFeed, propertyMgr.GetProperty(Base.PROFILE_NAME), updatedSourceFileName, false, IOUtility.GetErrorMessage(e));
                        if (logDebug)
                        {
                            this.localFiles.Add(IOUtility.GetErrorMessage(e) + IOUtility.GetStackTrace(e));
                        }
                        else
                        {
                            this.localFiles.Add(IOUtility.GetErrorMessage(e));
                        }
                        this.codeValue = this.codeValue + "Error downloading file " + sourceFileName + "\t" + IOUtility.GetErrorMessage(e) + "\r\n";
                    }
                    finally
                    {
                        // Each file gets its own log under DIR_LOGS/Download, named after
                        // updatedSourceFileName. Because localFiles is cleared only here, the
                        // connect and listing messages end up in the first file's log.
                        WriteLog(ctx, this.localFiles, IOUtility.AppendFile(propertyMgr.GetProperty(Base.DIR_LOGS), Base.LOG_DOWNLOAD),
                        updatedSourceFileName, hasError);
                        this.localFiles.Clear();

                        // Pushes one output item for each listed file, whether it succeeded or
                        // failed.
                        ctx.PushItem();
                    }
                }

                string opDisconnect = ctx.GetInput("op:disconnect");
                if (opDisconnect != null && opDisconnect.Length > 0)
                {
                    localFiles.Add("Disconnecting from the server.");
                    tmpLogs.Clear();
                    ctx.Call(ctx.GetInput("op:disconnect"), propertyMgr.GetItem(), this, ctx.CreateItem(), null);
                    localFiles.Add("Disconnected from the server.");
                }

            }
            catch (Exception e1)
            {
                localFiles.Add(IOUtility.GetErrorMessage(e1));
                throw new RSBException(interfaceName, "Error communicating with Server! "
                                                    + IOUtility.GetErrorMessage(e1));
            }

            if (!IOUtility.IsNullOrEmpty(codeValue))
                throw new RSBException(interfaceName, "One or more files could not be transferrred!\r\n\t" + codeValue);
        }

        /// <summary>
        /// Does nothing when appLogFeed is empty. Otherwise it fires
        /// "~/&lt;appLogFeed&gt;/events/AfterDownload.rsb" synchronously with the connection, the
        /// file name, the status and any error. Every failure is logged and swallowed, so an event
        /// failure never changes the file's result.
        /// </summary>
        private void FireEvent(RSBContext ctx, string appLogFeed, string connection, string filename, bool isSuccess, string errMsg)
        {
            try
            {
                if (appLogFeed == null || appLogFeed.Length <= 0)
                    return;

                RSBItem inputItem = ctx.GetInputItem();
                inputItem = ctx.CreateItem();

                inputItem.SetAttr("Connection", connection);
                inputItem.SetAttr("Filename", filename);
                inputItem.SetAttr("Status", isSuccess ? "SUCCESS" : "FAIL");
                if (!IOUtility.IsNullOrEmpty(errMsg))
                    inputItem.SetAttr("ErrorMessage", errMsg);

                RSBEventService events = (RSBEventService)ctx.GetService("event.service");
                if (events != null)
                {
                    events.FireEventSync("~/" + appLogFeed + "/events/AfterDownload.rsb", inputItem);
                }
                else
                {
                    throw new RSBException("event", "Unable to load the event service.");
                }
            }
            catch (Exception e2)
            {
                RSBLogService logService = (RSBLogService)ctx.GetService("log.service");
                if (logService != null)
                {
                    logService.LogError(e2);
                }
            }
        }

        /// <summary>
        /// Callback for each item a called operation produces. It keeps a copy made with CopyFrom
        /// in a new context item rather than the passed item. It needs Exec to have set context
        /// first.
        /// </summary>
        public void FireItem(RSBItem item)
        {
            RSBItem copyItem = context.CreateItem();
            copyItem.CopyFrom(item);

            this.tmpLogs.Add(copyItem);
        }
    }
}
