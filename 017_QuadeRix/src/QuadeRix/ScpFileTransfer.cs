/*
 * Runs SCP uploads and downloads over an SSH exec channel, acting as the scp sink (-t) when
 * uploading and reading from the scp source (-f) when downloading. Every public action goes
 * through PerformAction, which refuses to start while another action runs, connects first when
 * needed, dispatches to Upload or Download and then restores the previous action value. Both
 * directions open one exec channel, exchange text headers (T, C, D, E) and single status bytes,
 * and close the channel in a finally block. Channel bytes arrive in OnChannelData. While
 * ReceivingData is set they go to the current file; otherwise they go to responseBuffer, where
 * ReadResponse and DrainResponses parse them. Path, progress, error and completion events are
 * passed to the IDocumentSink when one is set.
 */
using System;
using System.Collections;
using System.IO;
using MelmeTro;

namespace QuadeRix
{
    /// <summary>
    /// Fields here are shared between the calling thread and the channel callbacks; currentAction
    /// and interrupted are read and written under syncObject.
    /// </summary>
    internal sealed class ScpFileTransfer : SshClientSession
    {
// -~-~-~-~-~-~-~-~-~-~-~- EVENT CONSTANTS -~-~-~-~-~-~-~-~-~-~-~-
        public const int ErrorUnknownFile = 1100;
        public const int ErrorPathNotSet = 1101;
        public const int ErrorNoOverwrite = 1102;
        public const int ErrorProtocol = 1103;
        public const int ErrorRemoteFailure = 1104;
        public const int ErrorFileTime = 1105;

// -~-~-~-~-~-~-~-~-~-~-~- PRIVATE AND PROTECTED MEMBERS -~-~-~-~-~-~-~-~-~-~-~-
        public const char PathSeparator = '/';
        /// <summary>
        /// Values of currentAction. Only ActionDownload and ActionUpload count as a running
        /// transfer in IsTransferActive. Passing ActionIdle to PerformAction means abort.
        /// </summary>
        private const int ActionIdle = 0;
        private const int ActionReset = 1;
        private const int ActionCheck = 2;
        private const int ActionDownload = 3;
        private const int ActionUpload = 4;

        /// <summary>
        /// One zero byte, sent as the SCP acknowledgement and go-ahead.
        /// </summary>
        private static byte[] nullByte;
        /// <summary>
        /// Separator of the local file system; remote paths are built with PathSeparator instead.
        /// </summary>
        private static char localSeparator;

        /// <summary>
        /// Caller-supplied streams replace LocalFile when set; the transfer flushes them but does
        /// not close them.
        /// </summary>
        private StreamWrapper downloadStream;
        private IDocumentSink sink;
        private string remoteFile;
        /// <summary>
        /// Set by AbortInternal and cleared when PerformAction starts a new action;
        /// CheckInterrupted turns it into ConnectionException 301.
        /// </summary>
        private bool interrupted;
        private string currentFileName;
        private string currentRemotePath;
        /// <summary>
        /// File bytes taken so far for the current C record. It is compared with currentFileSize,
        /// which is -1 when no file is in progress, to end the data phase.
        /// </summary>
        private long bytesReceived;
        /// <summary>
        /// Collects channel bytes outside the file-data phase until a complete status byte or line
        /// is found.
        /// </summary>
        private ByteBuffer5 responseBuffer;
        /// <summary>
        /// Divided by 20 in KeepAlive to get the number of WaitRemaining calls made before file
        /// data is sent.
        /// </summary>
        private int serverResponseWindow;
        private bool preserveFileTime;
        private ScpFileTransferState.ScpSettings scpState;
        private int currentAction;
        private StreamWrapper uploadStream;
        private StreamWrapper fileStream;
        private string remoteDirectory;
        private bool ignoreWarning;
        private long currentFileSize;
        /// <summary>
        /// Mode string for C records on upload, default 0600. A download overwrites it with each
        /// received file's mode.
        /// </summary>
        private string filePermissions;

        /// <summary>
        /// Sets every field to its idle default and keeps the first argument as the event sink when
        /// it is an IDocumentSink. Both buffer sizes are 262144 bytes, i.e. 256 KiB.
        /// </summary>
        public ScpFileTransfer(object aa, object ac) : base (aa, ac)
        {
            scpState = new ScpFileTransferState.ScpSettings();
            currentAction = ActionIdle;
            base.channel = null;
            downloadStream = null;
            fileStream = null;
            uploadStream = null;
            sink = null;
            remoteDirectory = "";
            this.remoteFile = "";
            scpState.LocalFile = "";
            interrupted = false;
            currentFileSize = -1L;
            scpState.LocalPath = ("");
            currentFileName = "";
            currentRemotePath = "";
            bytesReceived = 0L;
            filePermissions = "0600";
            scpState.Permissions = ("0700");
            scpState.Overwrite = false;
            scpState.ReceivingData = false;
            responseBuffer = new ByteBuffer5();
            scpState.Recursive = false;
            scpState.ChannelOpen = false;
            ignoreWarning = true;
            serverResponseWindow = 20;
            base.fileTime = 0;
            scpState.AccessTime = 0;
            preserveFileTime = false;
            
            if (aa is IDocumentSink) {
                sink = (IDocumentSink)aa;
            }

            SetAutoJapanese(true);
            SetPrintEnabled(true);
            ((SessionBase) this).SetCulture("UTF-8");
            SetBufferSize(262144);
            SetReceiveBufferSize(262144);
        }

        #region Overrides

        /// <summary>
        /// The sink is replaced only when the new object is an IDocumentSink; any other object
        /// leaves the earlier sink in place.
        /// </summary>
        public override void SetSettingsObject(object aa)
        {
			if (aa is IDocumentSink)
				sink = (IDocumentSink)aa;
			base.SetSettingsObject(aa);
        }

        #endregion

        /// <summary>
        /// PerformAction calls this with ActionReset to connect before other actions.
        /// </summary>
        public void RunAction2(int aa)
        {
            PerformAction(aa);
        }

        /// <summary>
        /// Returns currentAction, which is 0 while idle.
        /// </summary>
        public int GetSigningCertificate()
        {
            int aa = currentAction;
            return aa;
        }

        public bool HasValidHeader()
        {
            bool aa = (currentAction == ActionIdle);
            return aa;
        }

        /// <summary>
        /// LocalFile is the local file, directory or wildcard pattern that Upload and Download use;
        /// GenerateKeyParameters reads it back.
        /// </summary>
        public void GetConfigValue(String aa)
        {
            scpState.LocalFile = aa;
        }

        public String GenerateKeyParameters()
        {
            String aa =  scpState.LocalFile;
            return aa;
        }

        /// <summary>
        /// GetRemoteVersion and AddSignedElementId read and write remoteDirectory, which is joined
        /// with remoteFile to form the remote path.
        /// </summary>
        public String GetRemoteVersion()
        {
            String aa = remoteDirectory;
            return aa;
        }

        public void AddSignedElementId(String aa)
        {
            remoteDirectory = aa;
        }

        public void SetRemoteFile(String aa)
        {
            this.remoteFile = aa;
        }

        public String GetHostKey()
        {
            String aa = this.remoteFile;
            return aa;
        }

        /// <summary>
        /// GetDefaultHost and SetReady read and write the Overwrite flag, which is checked before a
        /// download writes over an existing local file.
        /// </summary>
        public bool GetDefaultHost()
        {
            bool aa = scpState.Overwrite;
            return aa;
        }

        public void SetReady(bool aa)
        {
            scpState.Overwrite = aa;
        }

        public String GetSigningCertificate2()
        {
            String aa = filePermissions;
            return aa;
        }

        /// <summary>
        /// A null argument is stored as an empty string, so the C record is built from an empty
        /// mode rather than from null.
        /// </summary>
        public void ParseIntValue2(String aa)
        {
            if (aa == null) {
                filePermissions = "";
                return;
			}
            filePermissions = aa;
        }

        /// <summary>
        /// ActionCheck skips the automatic connect and has no case in the dispatch switch, so only
        /// BeginOperation and the closing steps run.
        /// </summary>
        public void GetState()
        {
            PerformAction(ActionCheck);
        }

        public void GetResponseText()
        {
            PerformAction(ActionDownload);
        }

        public void GetChannels()
        {
            PerformAction(ActionUpload);
        }

        /// <summary>
        /// ActionIdle makes PerformAction call AbortInternal instead of starting an action.
        /// </summary>
        public override void Abort()
        {
            PerformAction(ActionIdle);
        }

        /// <summary>
        /// Routed through PerformAction, so a reset is refused while another action runs.
        /// </summary>
        protected internal override void ResetSession()
        {
            PerformAction(ActionReset);
        }

        public void SetDownloadStream(StreamWrapper aa)
        {
            downloadStream = aa;
        }

        public void SetUploadStream(StreamWrapper aa)
        {
            uploadStream = aa;
        }

        /// <summary>
        /// On a value request, each recognised option returns its current value as text. Otherwise
        /// it stores the new value and returns an empty string. Unrecognised options go to the base
        /// class.
        /// </summary>
        protected internal override String ApplyConfigProperty(OptionSet aa)
        {
            if (aa.Is("RecursiveMode")) {
                if (aa.IsValueRequest()) {
                    return (String) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", scpState.Recursive, 604, 593);
                }
                scpState.Recursive = aa.AsBool();
                return "";
            }
            if (aa.Is("DirectoryPermissions")) {
                if (aa.IsValueRequest()) {
                    return scpState.Permissions;
                }
                scpState.Permissions = aa.AsString();
                return "";
            }
            if (aa.Is("IgnoreWarning")) {
                if (aa.IsValueRequest()) {
                    return (String) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", ignoreWarning, 974, 963);
                }
                ignoreWarning = aa.AsBool();
                return "";
            }
            if (aa.Is("ServerResponseWindow")) {
                if (aa.IsValueRequest()) {
                    return (String) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", serverResponseWindow, 716, 705);
                }
                serverResponseWindow = aa.AsInt();
                return "";
            }
            // Both time options are read-only: a set request fails these tests and falls through
            // to the base class.
            if (aa.Is("LastModifiedTime") && aa.IsValueRequest()) {
                return FormatTime(base.fileTime);
            }
            if (aa.Is("LastAccessedTime") && aa.IsValueRequest()) {
                return FormatTime(scpState.AccessTime);
            }
            if (aa.Is("PreserveFileTime")) {
                if (aa.IsValueRequest()) {
                    return (String) MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", preserveFileTime, 682, 679);
                }
                preserveFileTime = aa.AsBool();
                return "";
            }
            return base.ApplyConfigProperty(aa);
        }

        /// <summary>
        /// Only the first call after an action starts does anything, because interrupted stays true
        /// until PerformAction clears it.
        /// </summary>
        internal override void AbortInternal()
        {
            lock (((SessionBase) this).syncObject) {
                if (interrupted)
                    return;

                interrupted = true;

                if ((object) ((ExpectSession) this).HasValidHeader() == (object) NetworkHelper.CreateWorkerThread())
                    return;

                NetworkHelper.ReleaseObject(((SessionBase) this).syncObject);
            }

            // Waits outside the lock until PerformAction's finally block has restored
            // currentAction to a value that is neither download nor upload.
            while (IsTransferActive()) {
                WaitRemaining();
            }
        }

        private bool IsTransferActive()
        {
            bool aa;
            lock (((SessionBase) this).syncObject) {
                aa = currentAction == ActionDownload || currentAction == ActionUpload;
            }
            return aa;
        }

        /// <summary>
        /// Checked between upload blocks and while waiting for download data, so an abort ends the
        /// transfer at the next check.
        /// </summary>
        private void CheckInterrupted()
        {
            lock (((SessionBase) this).syncObject) {
                if (interrupted) {
                    throw new ConnectionException(301, "Interrupted.");
                }
            }
        }

        /// <summary>
        /// A serverResponseWindow of 60 gives three WaitRemaining calls. Integer division means any
        /// value under 20 gives none.
        /// </summary>
        private void KeepAlive()
        {
            // Perform keep-alives.
            for (int aa = 0; aa < (serverResponseWindow/20); aa++) {
                WaitRemaining();
            }
        }

        // Request Dispatcher

        private void PerformAction(int aa)
        {
            // Saved so the finally block can put it back. Once the busy check below passes, this
            // is normally ActionIdle.
            int ac = currentAction;

            lock (((SessionBase) this).syncObject) {
                // Interrupt any asynchronous thread.
                if (aa == ActionIdle) {
                    // An abort returns at once, without the busy check or BeginOperation.
                    AbortInternal();
                    return;
                }

                // Check if busy.
                if (currentAction != ActionIdle)
                    throw new ConnectionException(143, "Busy performing current action.");

				// Connect first unless resetting.
				if (aa != ActionReset && aa != ActionCheck && !IsSessionConnected()) {
					// Runs a nested ActionReset through PerformAction. The same thread re-enters
					// the syncObject lock, and currentAction is still idle, so the nested busy
					// check passes.
					RunAction2(ActionReset);
				}
                currentAction = aa;
                // Clearing an earlier interrupt keeps CheckInterrupted from failing the new action
                // at once.
                interrupted = false;
            }

            // -~-~- VALIDATION CODE ABOVE -~-~-
			// -~-~- EXECUTION CODE BELOW -~-~-

            BeginOperation();

            try {
                switch (aa) {
                    // Reset closes the SCP channel, resets the base session and then calls
                    // BeginOperation again.
                    case ActionReset:
                        CloseSessionChannel();
                        base.ResetSession();
                        BeginOperation();
                        break;
                    case ActionDownload:	// Start Download
                        Download();
                        break;
                    case ActionUpload:	// Start Upload
                        Upload();
                        break;
                }
            }
            catch (ConnectionException ai)
            {
                // Connection errors from the action go to SetError here; the finally block then
                // calls ThrowPendingErrors.
                SetError(ai);
            }
            finally {
                ((ProxyClient) this).ThrowPendingErrors();

                lock (((SessionBase) this).syncObject) {
                    // Restoring currentAction under the lock is also what ends the wait loop in
                    // AbortInternal.
                    currentAction = ac;
                    ((SessionBase) this).ThrowPendingErrors();
                }
            }
        }

        /// <summary>
        /// Any earlier channel is closed first, so only one exec channel exists; scpState.ChannelOpen marks
        /// the channel as live until end of data or close.
        /// </summary>
        private void StartScpCommand(String aa)
        {
            // Open session and issue command.
            CloseSessionChannel();
            base.channel = OpenChannel("session");
            // For example, flags '-t ' and the quoted path '"my dir/f.txt"' give the command line
            // 'scp -t "my dir/f.txt"'.
            String ac = "scp " + aa;
            LogMessage("SCP command: "+ac);
            StartChannelService(base.channel, "exec", ac);
            scpState.ChannelOpen = true;
            return;
        }

        /// <summary>
        /// Called from the finally blocks of Upload and Download, so the channel is closed even
        /// when the transfer throws.
        /// </summary>
        private void FinishScpCommand()
        {
            CloseSessionChannel();
            return;
        }

        /// <summary>
        /// Sends each entry of local directory ac under remote path ad. Plain files are sent only
        /// when PgpKeyStore.A accepts them with pattern aa. Subdirectories are sent only in
        /// recursive mode, wrapped in D and E records around a recursive call.
        /// </summary>
        private void UploadDirectory(String aa, String ac, String ad)
        {
            if (TextHelper2.Contains2(ac,"",318,265))
                ac = ".";
            Object ae = null;
            try {
                // If the directory cannot be opened, this is reported through ForwardError and
                // nothing is sent.
                ae = new FileWrapper(ac).Duplicate();
            } catch (IOException af) {
                String ah = "Cannot open LocalFile: "+ConnectionException.GetExceptionText(af);
                ForwardError(SessionBase.CodeRecordError, ah, ac, "", ad);
                return;
            }

            string[] ai = ((FileWrapper) ae).GetFileNames() as string[];

            if (ai == null) {
                return;
            }

            for (int aj = 0; aj < ai.Length; aj++) {
                string al = ai[aj];
				
				// Make sure a previous action was not interrupted before starting this upload.
				CheckInterrupted();
				WaitForMilliseconds(1);
				
                // AppendSeparator adds a separator only when one is missing. For example, 'data'
                // and 'a.txt' give 'data/a.txt' where the local separator is '/'.
                String an = AppendSeparator(ac, localSeparator) + al;
                String ao = AppendSeparator(ad, PathSeparator) + al;

                try {
                    FileWrapper ap = new FileWrapper(an);
                    if (ap.IsDirectory()) {
                        if (scpState.Recursive) {
                            string[] aq = new string[1];
                            aq[0] = scpState.Permissions;
                            // The mode travels in a one-element array and the D record reads aq[0]
                            // after ForwardPaths, so a value the sink writes there replaces
                            // scpState.Permissions.
                            ForwardPaths(0, an, "", ao, aq);
                            // For a subdirectory 'sub' with mode 0700 the record is 'D0700 0 sub'
                            // plus a newline; 'E' closes it after its contents.
                            String ar = "D" + aq[0] + " 0 " + QuoteIfNeeded(al) + "\n";
                            c(base.channel, EncodingHelper.EncodePlatformText(ar));
                            UploadDirectory(aa, an, ao);
                            ar = "E\n";
                            c(base.channel, EncodingHelper.EncodePlatformText(ar));
                            ForwardOperation(0, an, "", ao);
                        }
                    } else if (PgpKeyStore.A(al, aa, !(localSeparator == '/'))) {
                        UploadFile(an, ao);
                    }
                } catch (ConnectionException ex) {
                    // Code 1001 is the server-disconnected error, so it ends the whole walk. Any
                    // other error is reported for this entry and the loop moves on to the next
                    // one.
                    if (ex.ReadErrorCode() == 1001) {
                        throw ex;
                    }
                    ForwardError(ex.ReadErrorCode(), ex.Describe(), an, al, ad);
                }
            }
        }

        /// <summary>
        /// Checks that the file exists, opens it and loads its times for the T record. It then
        /// passes the file to SendFile with the remote name and directory split from ac. Close
        /// errors are ignored.
        /// </summary>
        private void UploadFile(String aa, String ac)
        {
            FileWrapper ad = new FileWrapper(aa);
            if (!ad.Exists()) {
                throw new ConnectionException(SessionBase.CodeReadError, "Could not open file \""+aa+"\".");
            }

            FileReadStream ae = null;
            try {
                ae = new FileReadStream(aa);
            } catch (IOException af) {
				String ah = "Cannot open LocalFile: "+ConnectionException.GetExceptionText(af);
				throw new ConnectionException(SessionBase.CodeRecordError, ah);
            }

            try {
                UpdateFileTimes(aa, true);
                SendFile(ae, aa, FileNameOf(ac), DirectoryOf(ac), ad.Length);
            } finally {
                try {
                    ae.Close();
                }catch (IOException) {
                }
            }
        }

        /// <summary>
        /// Writes one file: an optional T record, a C record with mode, size and name, the content
        /// in blocks of up to 1024 bytes, and then a zero byte. It reads a server status after each
        /// header and after the content. af is both the size announced in the C record and the loop
        /// limit.
        /// </summary>
        private void SendFile(StreamWrapper aa, String ac, String ad, String ae, long af)
        {
            string[] ah = new string[1];
            ah[0] = filePermissions;
            ForwardPaths(0, ac, ad, ae, ah);

            if (preserveFileTime) {
                // With fileTime 100 and AccessTime 200 the record is 'T100 0 200 0' plus a
                // newline; the zero fields are the SCP microsecond parts.
                string aj = "T" + base.fileTime + " 0 " +
                    scpState.AccessTime + " 0" + "\n";
                c(base.channel, EncodingHelper.EncodePlatformText(aj));

                // A zero status byte yields an empty string, so any text here is a line sent
                // instead of an acknowledgement. Status bytes 1 and 2 already throw inside
                // ReadResponse.
                String ak = NextResponse();
                if (!IsEmpty(ak)) {
                    throw new ConnectionException(ErrorProtocol, "SCP protocol error. "+ak+".");
                }
            }

            // For example, mode 0600, 2048 bytes and name 'a b.txt' give 'C0600 2048 "a b.txt"'
            // plus a newline.
            String al = "C" + ah[0] + " " + af +
                " " + QuoteIfNeeded(ad) + "\n";
            c(base.channel, EncodingHelper.EncodePlatformText(al));

            // Extended check for NAK:
            String am = NextResponse();
            if (!IsEmpty(am)) {
                throw new ConnectionException(ErrorProtocol, "SCP protocol error. "+am+".");
            }

            try {
                long an = 0;

                KeepAlive();
                CheckTimeout(0);

                while (an < af) {
                    if (!IsSessionConnected()) {
                        string ao = "Encountered error while waiting for packet: server disconnected.";
                        throw new ConnectionException(1001, ao);
                    }

                    // Each round first consumes at most one buffered server message without
                    // blocking, so an error line sent mid-transfer throws here rather than after
                    // the whole file.
                    DrainResponses();
                    CheckInterrupted();
                    ((SessionBase) this).ThrowPendingErrors();

                    byte[] ap = new byte[1024];
                    int aq = aa.ReadBlock(ap, 0, ap.Length);
                    if (aq < 0) {
                        break;
                    }

                    q(base.channel, ap, 0, aq);
                    CheckTimeout(0);

                    an += aq;

                    // Runs whenever the total lands exactly on a multiple of 262144, for example
                    // after 256 full 1024-byte blocks.
                    if (an % 262144 == 0) {
                        WaitRemaining();
                    }

                    byte[] ar = EncodingHelper.SliceBytes(ap, 0, aq);
                    // The percentage is truncated: 1536 of 4096 bytes gives 37. A zero size gives
                    // -1.
                    int at = af != 0 ? (int) ((double) an / (double) af * 100) : -1;
                    ForwardProgress(0, ac, ad, ae, an, at, ar);
                }

                ForwardOperation(0, ac, ad, ae);

                c(base.channel, nullByte);

                NextResponse();
            } catch (IOException au) {
                String ax = "Cannot read file: "+ConnectionException.GetExceptionText(au);
                throw new ConnectionException(SessionBase.CodeReadError, ax);
            } catch (ConnectionException ay) {
                // Before rethrowing, a single ReadResponse pass consumes any status the server has
                // already sent.
                ReadResponse(true);
                throw ay;
            }
        }

        /// <summary>
        /// Requires a remote path and a local source, then builds the -t command and sends a
        /// stream, a single file or a directory walk. The channel is closed in the finally block
        /// whatever happens.
        /// </summary>
        private void Upload()
        {
            lock (((SessionBase) this).syncObject) {
                if (IsEmpty(this.remoteFile) && IsEmpty(remoteDirectory)) {
					throw new ConnectionException(ErrorPathNotSet, "You must set RemoteFile or RemotePath before attempting a download or upload.");
                }

				if (uploadStream == null && IsEmpty(scpState.LocalFile)) {
					throw new ConnectionException(ErrorPathNotSet, "You must set LocalFile or UploadStream before attempting to upload.");
				}

                String ac = AppendSeparator(remoteDirectory, PathSeparator) + this.remoteFile;
                bool ad = false;
                // With preserveFileTime and Recursive both true the flags are '-tpr '; with
                // neither they are '-t '.
                String ae = "-t" + ((preserveFileTime) ? "p" : "") +
                    ((scpState.Recursive) ? "r " : " ");

                try {
                    if (uploadStream != null) {
						StartScpCommand(ae + QuoteIfNeeded(ac));
						try {
                            long af = 0;
							try {
								// If the size cannot be read, the IOException leaves it at 0, and
								// 0 is announced in the C record.
								af = uploadStream.GetAvailable();
							} catch (IOException) {
							}
                            UpdateFileTimes("", true);
                            SendFile(uploadStream, "", FileNameOf(ac), DirectoryOf(ac), af);
                        } finally {
                            if (closeStreamAfterTransfer) {
                                try {
                                    uploadStream.Flush();
                                } catch (IOException) {
                                }
                            }
                        }
                    } else {
                        String ak = "";
                        String al = "*";

                        // Check for local directory
                        if (HasWildcard(scpState.LocalFile)) {
                            ad = true;
                            ak = DirectoryOf(scpState.LocalFile);
                            al = FileNameOf(scpState.LocalFile);
                        } else {
                            FileWrapper ai = new FileWrapper(scpState.LocalFile);
                            if (ai.IsDirectory()) {
                                ad = true;
                                ak = scpState.LocalFile;
                            }
                        }

                        if (ad) {
                            // In directory mode the last remote component is dropped ('up/x'
                            // becomes 'up'), and the command target ends with a separator.
                            ac = DirectoryOf(ac);
							StartScpCommand(ae + QuoteIfNeeded(AppendSeparator(ac, PathSeparator)));
							UploadDirectory(al, ak, ac);
						} else {
							StartScpCommand(ae + QuoteIfNeeded(ac));
							UploadFile(scpState.LocalFile, ac);
						}
					}
                } finally {
					FinishScpCommand();
                }
            }
        }

        /// <summary>
        /// After the -f command and an initial zero byte, each pass of the outer loop reads one
        /// header and handles it as a time record, end of directory, start of directory or file. In
        /// multi-file mode many per-entry errors are forwarded to the sink and skipped; in
        /// single-file mode they are thrown.
        /// </summary>
        private void Download()
        {
            lock (((SessionBase) this).syncObject) {
                if (downloadStream == null && IsEmpty(scpState.LocalFile)) {
					throw new ConnectionException(ErrorPathNotSet, "You must set LocalFile or DownloadStream before attempting to download.");
				}

                if (IsEmpty(this.remoteFile) && IsEmpty(remoteDirectory))
                {
					throw new ConnectionException(ErrorPathNotSet, "You must set RemoteFile or RemotePath before attempting a download or upload.");
				}

                String ac = AppendSeparator(remoteDirectory, PathSeparator) + this.remoteFile;
                string ad = "-f" + ((preserveFileTime) ? "p" : "") + ((scpState.Recursive) ? "r " : " ");
                // Multi-file mode is on when Recursive is set or the remote path holds a wildcard.
                bool ae = scpState.Recursive || HasWildcard(ac);

                StartScpCommand(ad + QuoteIfNeeded(ac));
                ReportOrThrow(((SessionBase) this).lastError, "", "", "", false);

                // Sending the '\0'
                c(base.channel, nullByte);

                try {
                    // Stack of remote directory names from D records. An E record pops the last
                    // one, so the joined paths follow the server's nesting.
                    ElementList af = new ElementList();

                    while (IsSessionConnected() && scpState.ChannelOpen) {
                        // Per-entry state is cleared before each header so the previous file's
                        // values do not reach this entry's events.
                        scpState.LocalPath = "";
                        currentFileName = "";
                        currentRemotePath = "";
                        currentFileSize = -1L;
                        scpState.ReceivingData = false;
                        bytesReceived = 0;
                        ((SessionBase) this).lastError = null;

                        String i = "";
                        // Zero status bytes give empty strings, so the loop reads until a real
                        // header arrives or the channel closes. A status-1 error is forwarded only
                        // when ignoreWarning is set and the download is in multi-file mode.
                        while (IsEmpty(i) && scpState.ChannelOpen) {
                            try {
                                i = NextResponse();
                            } catch (ConnectionException aj) {
                                ReportOrThrow(aj, "", "", "", ignoreWarning && (ae) && (aj.ReadErrorCode() == ErrorRemoteFailure));
                            }
                        }

                        // Once the channel has closed, one final pass picks up a status still in
                        // the buffer, then the loop ends.
                        if (!scpState.ChannelOpen)
                        {
                            try {
                                ReadResponse(true);
                            } catch (ConnectionException ki) {
                                ReportOrThrow(ki, "", "", "", ignoreWarning && (ae) && (ki.ReadErrorCode() == ErrorRemoteFailure));
                            }

                            break;
                        }

                        ReportOrThrow(((SessionBase) this).lastError, "", "", "", false);

						// Drops the first character and reads the tokens in order, skipping empty
						// tokens and ignoring parse failures. For 'T100 0 200 0', fileTime becomes
						// 100, the next token '0' leaves AccessTime at 0, 200 becomes AccessTime,
						// and the last token stops the loop.
						if (TextHelper2.Contains2(i, "T", 159, 167))
                        {
                            StringTokenizer2 an = new StringTokenizer2(EncodingHelper.SubstringFrom(i, 1), " ", false);
                            base.fileTime = 0;
                            scpState.AccessTime = 0;
                            while (an.HasMoreTokens())
                            {
                                string ao = an.NextToken();
                                if (EncodeStream.GetLength(EnumParser.TrimText(ao, 805, 815), 202, 253) == 0) {
                                    continue;
                                }

                                try {
                                    if (base.fileTime == 0) {
                                        base.fileTime = NumberParser.ParseIntValue(ao, 721, 640);
                                    } else if (scpState.AccessTime == 0){
                                        scpState.AccessTime = NumberParser.ParseIntValue(ao, 19, 66);
                                    } else {
                                        break;
                                    }
                                } catch (Exception) {
                                }
                            }
                            c(base.channel, nullByte);
                            continue;
                        }

                        // Paths are built while the stack still holds the directory being closed;
                        // then the name is popped and the record acknowledged.
                        if (TextHelper2.Contains2(i, "E", 916, 940))
                        {
                            currentRemotePath = JoinDirectories(DirectoryOf(ac), af, PathSeparator);
                            scpState.LocalPath = JoinDirectories(scpState.LocalFile, af, localSeparator);
                            ForwardOperation(1, scpState.LocalPath, "", currentRemotePath);
                            af.RemoveAtIndex(af.GetCount() - 1);
                            c(base.channel, nullByte);
                            continue;
                        }

                        // The mode runs from after the record letter to the first space, then
                        // comes a decimal size, then the name. 'C0644 1024 a.txt' gives mode 0644,
                        // size 1024 and name a.txt.
                        string ar = EnumParser.TrimText(i, 56, 50);
                        int at = SocketSupport.IndexOfChar(ar, ' ', 65, 7);
                        string au = EncodingHelper.Substring(ar, 1, at);
                        ar = EncodingHelper.SubstringFrom(ar, at + 1);

                        int av = SocketSupport.IndexOfChar(ar, ' ', 924, 986);
                        long aw = EncodingHelper.ParseLongWithBase(EncodingHelper.Substring(ar, 0, av), 10);
                        string ax = EncodingHelper.SubstringFrom(ar, av + 1);

                        // Names that are empty, '.' or '..', or that contain '/', '\' or the local
                        // separator are refused, so each accepted name is a single path component.
                        // In multi-file mode the refusal is reported and a status-1 line is sent
                        // back; otherwise it is thrown.
                        if (!IsSingleEntryName(ax))
                        {
                            String bk = "SCP protocol error. Invalid file name: " + ax;
                            ReportOrThrow(new ConnectionException(ErrorProtocol, bk), "", "", "", ae);
                            SendWarning(bk);
                            continue;
                        }

                        // A directory record pushes the name, stores its mode in
                        // scpState.Permissions and creates the local subdirectory before
                        // acknowledging.
                        if (TextHelper2.Contains2(i, "D", 864, 856))
                        {
                            SessionHandler.AddToList<ArrayList, object>(af, ax, 932, 961);
                            currentRemotePath = JoinDirectories(DirectoryOf(ac), af, PathSeparator);
                            scpState.LocalPath = JoinDirectories(scpState.LocalFile, af, localSeparator);

                            scpState.Permissions = au;
                            ForwardPaths(1, scpState.LocalPath, "", currentRemotePath, new string[] { au });
							
							FileWrapper ay = new FileWrapper(scpState.LocalPath);        // Create its subdirectory
                            ay.TryCreateDirectory();
							c(base.channel, nullByte);
                            continue;
                        }

                        // Any other record letter is a protocol error. Because false is passed,
                        // ReportOrThrow throws it.
                        if (!TextHelper2.Contains2(i, "C", 199, 255))
                        {
                            String bd = "SCP protocol error. "+EncodingHelper.SubstringFrom(i, 1);
							ReportOrThrow(new ConnectionException(ErrorProtocol, bd), "", "", "", false);
                            continue;
						}

						currentRemotePath = JoinDirectories(DirectoryOf(ac), af, PathSeparator);
                        currentFileName = ax;

                        bool bb = false;

                        // In single-file mode the target is LocalFile itself unless it names an
                        // existing directory. In that case, as in multi-file mode, the file goes
                        // inside it under the received name.
                        if (!ae)
                        {
                            scpState.LocalPath = scpState.LocalFile;
                            bb = new FileWrapper(scpState.LocalPath).IsDirectory();
                        }

                        if (ae || bb)
                        {
                            scpState.LocalPath = JoinDirectories(scpState.LocalFile, af, localSeparator) + currentFileName;
                        }

                        ForwardPaths(1, scpState.LocalPath, currentFileName, currentRemotePath, new string[] { au });
                        currentFileSize = aw;
                        filePermissions = au;

                        // Make sure a previous action was not interrupted before continuing.
                        CheckInterrupted();

                        // If user haven't suplied an output stream, do a local saving.
                        bool be = false;
                        // A caller's downloadStream receives every file. Otherwise a local file is
                        // created for each entry, and be records that this method must close it.
                        fileStream = downloadStream;

                        if (fileStream == null)
                        {
                            FileWrapper bg = new FileWrapper(scpState.LocalPath);
                            if (bg.Exists() && !scpState.Overwrite)
                            {
                                // Local file exists and we don't want to overwrite it.
                                String bh = "Cannot download file: LocalFile exists and Overwrite is set to false.";
                                ReportOrThrow(new ConnectionException(ErrorNoOverwrite, bh), scpState.LocalPath, currentFileName, currentRemotePath, ae);
                                SendWarning(bh);
                                continue;
                            }

                            try {
                                fileStream = new FileWriteStream(scpState.LocalPath, !scpState.Overwrite);
                            } catch (IOException kv) {
                                String kx = "Cannot create file: "+ConnectionException.GetExceptionText(kv);
                                ReportOrThrow(new ConnectionException(306, kx), "", "", "", ae);
                                SendWarning(kx);
                                continue;
                            }
                            be = true;
                        }

                        try {
                            try {
                                // ReceivingData is set before the go-ahead byte, so OnChannelData
                                // already routes the first data frame to fileStream.
                                scpState.ReceivingData = true;
                                c(base.channel, nullByte);

                                // Waits until OnChannelData has taken currentFileSize bytes or
                                // stored a write error. A disconnect throws 1001 and an interrupt
                                // throws 301.
                                while(scpState.ReceivingData && ((SessionBase) this).lastError == null)
                                {
                                    WaitRemaining();

                                    if (!IsSessionConnected()) {
                                        string bj = "Encountered error while waiting for packet: server disconnected.";
                                        throw new ConnectionException(1001, bj);
                                    }

                                    CheckInterrupted();

                                    // In multi-file mode a stored error is forwarded and ends the
                                    // wait; in single-file mode it is thrown.
                                    if (ReportOrThrow(((SessionBase) this).lastError, scpState.LocalPath, currentFileName, currentRemotePath, ae)) {
                                        break;
                                    }
                                }

                                c(base.channel, nullByte);
                                ForwardOperation(1, scpState.LocalPath, currentFileName, currentRemotePath);
                            } catch (ConnectionException kt) {
                                ((SessionBase) this).lastError = kt;
                            }
                        }
                        finally {
                            // The output is flushed in every case; only streams opened here are
                            // closed, and ignored IO errors do not stop the loop.
                            scpState.ReceivingData = false;
                            if (fileStream != null) {
                                try {
                                    fileStream.Flush();
                                }catch (IOException) {
                                }

                                if (be) {
                                    try {
                                        fileStream.Close();
                                    } catch (IOException) {
                                    }
                                }
                                fileStream = null;
                            }
                        }

                        // Applies the T record's modification time when preserveFileTime is on;
                        // this also runs after a failed file.
                        UpdateFileTimes(scpState.LocalPath, false);

                        // Do we fail?
                        if (((SessionBase) this).lastError != null && (!ae || ((SessionBase) this).lastError.ReadErrorCode() == 201)) {
                            throw ((SessionBase) this).lastError;
                        }
                    } // Closing file download loop...

                    if (downloadStream != null && closeStreamAfterTransfer) {
                        try {
                            downloadStream.Flush();
                        }catch (IOException) {
                        }
                    }
                } finally {
                    FinishScpCommand();
                }
            }
        }

        /// <summary>
        /// Close errors are swallowed and the field is cleared in every case, so StartScpCommand
        /// always starts from a null channel.
        /// </summary>
        private void CloseSessionChannel()
        {
            try {
                try {
                    if (base.channel != null) {
                        CloseChannel(base.channel);
                    }
                }catch (Exception) {
                }
            }
            finally {
                base.channel = null;
            }
        }

        /// <summary>
        /// Builds an SCP status line: byte 1, the message text and the line-feed bytes.
        /// </summary>
        private void SendWarning(String aa)
        {
			ByteBuffer5 ac = new ByteBuffer5();
			ac.AppendByte(1);
			ac.AppendText(aa);
			ac.Append(SessionBase.lfBytes);
			c(base.channel, ac.ToArray());
        }

        private String NextResponse()
        {
			String aa = ReadResponse(false);
			return aa;
        }

		// Waits for the next server response when using the SCP copy protocol.
		private String ReadResponse(bool caa)
		{
			// Loops while the channel is open, or exactly once when caa is true. A zero byte gives
			// an empty string. Byte 1 or 2 with a complete line throws ErrorRemoteFailure or
			// ErrorProtocol carrying the text. Any other complete line is returned without its
			// line feed.
			String cab = "";
			while (scpState.ChannelOpen || caa) {
				lock (((SessionBase) this).syncObject) {
					WaitRemaining();

					// Incomplete data stays in the buffer, and the next round's WaitRemaining
					// collects more bytes.
					if (responseBuffer.Length() > 0) {
                        int cac = -1;
						if (responseBuffer.ByteAt(0) == 0) {
							responseBuffer.RemoveRange(0, 1);
							break;
						}
						// Error or Warning.
                        if ((responseBuffer.ByteAt(0) == 1) || (responseBuffer.ByteAt(0) == 2)) {
							cac = responseBuffer.FindInContent(SessionBase.lfBytes);

							if (cac > 0) {
                                string cad = EncodingHelper.DecodePlatformText(responseBuffer.GetRange(1, cac));
                                int cae = (responseBuffer.ByteAt(0) == 1) ? ErrorRemoteFailure : ErrorProtocol;
                                // The whole error line, including its line feed, is removed before
                                // throwing, so the next read starts at the following message.
                                responseBuffer.RemoveRange(0, cac + 1);
								throw new ConnectionException(cae, cad);
							}
						} else {
							// Normal response.
							cac = responseBuffer.FindInContent(SessionBase.lfBytes);

							if (cac > 0) {
								// SCP header (C, T, E) or custom response.
								cab = EncodingHelper.DecodePlatformText(responseBuffer.GetRange(0, cac));
								responseBuffer.RemoveRange(0, cac + 1);
								break;
							}
						}
					}

					// Not enough data collected yet (continue in loop).
				}

				if (caa)
					return cab;

				// If the session drops while the channel still counts as open, the wait ends with
				// code 1001.
				if (!IsSessionConnected()) {
					string cag = "Encountered error while waiting for packet: server disconnected.";
					throw new ConnectionException(1001, cag);
				}
			}

			// An empty result is returned here when the channel closes before any response
			// arrives.
			return cab;
		}

        /// <summary>
        /// Non-blocking counterpart of ReadResponse used between upload blocks. It removes at most
        /// one buffered item, throws for a complete error line, discards a complete normal line and
        /// leaves partial data for a later call.
        /// </summary>
        private void DrainResponses()
        {
            if (responseBuffer.Length() > 0) {
                int aa = -1;
                if (responseBuffer.ByteAt(0) == 0) {
                    responseBuffer.RemoveRange(0, 1);
                    return;
                }

                // Error or Warning.
                if (responseBuffer.ByteAt(0) == 1 || responseBuffer.ByteAt(0) == 2) {
                    aa = responseBuffer.FindInContent(SessionBase.lfBytes);

                    if (aa > 0) {
                        string ac = EncodingHelper.DecodePlatformText(responseBuffer.GetRange(1, aa));
                        int ad = (responseBuffer.ByteAt(0) == 1) ? ErrorRemoteFailure : ErrorProtocol;
                        responseBuffer.RemoveRange(0, aa + 1);
                        throw new ConnectionException(ad, ac);
                    }
                    return;
                }

                // Normal response.
                aa = responseBuffer.FindInContent(SessionBase.lfBytes);

                if (aa > 0) {
                    responseBuffer.RemoveRange(0, aa + 1);
                }
            }
        }

        /// <summary>
        /// Returns false when there is no error. With af true the error is forwarded to the sink
        /// with the given paths and true is returned; with af false it is thrown.
        /// </summary>
        private bool ReportOrThrow(ConnectionException aa, string ac, string ad, string ae, bool af)
        {
            bool ag;
            if (aa != null) {
                if (af)
                    ForwardError(aa.ReadErrorCode(), aa.Describe(), ac, ad, ae);
                else
                    throw aa;
                ag = true;
            }
            else {
                ag = false;
            }
            return ag;
        }

        /// <summary>
        /// Seconds are multiplied by 1000 for DateTimeHelper (90 becomes 90000 ms) and formatted
        /// month first with a 24-hour clock.
        /// </summary>
        private String FormatTime(int aa)
        {
            String ac = (new DateTimeHelper(aa*1000L).FormatTimestamp("MM/dd/yyyy HH:mm:ss"));
            return ac;
        }

        /// <summary>
        /// With ac true (upload) it fills fileTime and AccessTime for the T record. Both are 0
        /// unless preserveFileTime is on; then both take the file's modification time in seconds,
        /// or the current time when the file is missing. With ac false (download) only fileTime is
        /// applied, as the local modification time.
        /// </summary>
        private void UpdateFileTimes(String aa, bool ac)
        {
            if (ac) {
                scpState.AccessTime = 0;
                base.fileTime = 0;

                if (preserveFileTime) {
					if (new FileWrapper(aa).Exists()) {
                        FileWrapper ad = new FileWrapper(aa);
                        base.fileTime = (int) (ad.LastModifiedMillis() / 1000L);
                        scpState.AccessTime = base.fileTime;
                    } else {
                        base.fileTime = (int) (new DateTimeHelper().GetUnixMilliseconds()/1000L);
                        scpState.AccessTime = base.fileTime;
                    }
                }
				return;
            }

            try{
                if (preserveFileTime) {
                    long af = base.fileTime*1000L;
                    new FileWrapper(aa).SetLastModified(af);
                }
            }catch (Exception) {
                // A failure is reported as ErrorFileTime through OnResult and does not stop the
                // transfer.
                OnResult(ErrorFileTime, "Failed to set the file time.(file:" + aa + ")");
            }
        }

        /// <summary>
        /// Frames arriving outside a download's data phase, including during uploads, are queued in
        /// responseBuffer for the readers; empty frames are dropped.
        /// </summary>
        protected internal override void OnChannelData(SshChannel aa, PacketBuffer2 ac)
        {
            byte[] ad = ac.ReadFrame();

            // Only while scpState.ReceivingData is true are incoming bytes treated as file content; it is set
            // just before the go-ahead byte is sent for a C header and cleared once currentFileSize bytes have
            // arrived or a write fails.
            if (currentAction == ActionDownload && scpState.ReceivingData) {
                try{
					// Clamp each chunk to the bytes still owed for this file, so trailing status
					// bytes sent after the data in the same packet are never written into the
					// file; e.g. currentFileSize 1000, bytesReceived 900 and a 300-byte frame keeps only 100
					// bytes.
					int ae = (int) System.Math.Min(currentFileSize - bytesReceived, ad.Length);

					// Adjust download progress.
					bytesReceived += ae;

					// Local file saving.
					if (fileStream != null) {
                        fileStream.WriteBlock(ad, 0, ae);
                    }
					
					ad = EncodingHelper.SliceBytes(ad, 0, ae);

					// For example, 250 of 1000 bytes gives 25; a zero-size file gives -1.
					int af = currentFileSize != 0 ? (int) ((double) bytesReceived / (double) currentFileSize * 100) : -1;
					ForwardProgress(1, scpState.LocalPath, currentFileName, currentRemotePath, bytesReceived, af, ad);

					// Stream complete?
					if (bytesReceived >= currentFileSize) {
                        scpState.ReceivingData = false;
					}
                }catch (IOException ag) {
					// A write failure is stored in lastError and ends the data phase, so
					// Download's wait loop sees it on its next round.
					String ai = "Cannot write LocalFile: "+ConnectionException.GetExceptionText(ag);
					((SessionBase) this).lastError = new ConnectionException(304, ai);
					scpState.ReceivingData = false;
				}
			} else {
				if (ad.Length > 0) {
                    responseBuffer.Append(ad);
                }
            }
        }

        // XXX   A D V A N C E D   P R I V A T E   M E T H O D S   X X X

        private static bool IsEmpty(String aa)
        {
			// Null and zero-length strings both count as empty.
			bool ac = (aa == null) || (EncodeStream.GetLength(aa,372,323) <= 0);
			return ac;
		}

        private static bool IsSingleEntryName(String aa)
        {
            if (IsEmpty(aa) || aa == "." || aa == "..")
                return false;
            return aa.IndexOf('/') < 0 && aa.IndexOf('\\') < 0 && aa.IndexOf(localSeparator) < 0;
        }

        /// <summary>
        /// Starts from aa with a trailing separator and adds each stacked directory name using
        /// separator ad.
        /// </summary>
        private static String JoinDirectories(String aa, ElementList ac, char ad)
        {
            aa = AppendSeparator(aa, ad);
            for (int ae = 0; ae < ac.GetCount(); ae++) {
				aa = Asn1BitString.JoinValues<object, object, object>(aa, (string) ac.GetItem(ae), ad, 648, 744);
            }
            return aa;
        }

        /// <summary>
        /// Empty input stays empty, so a missing directory adds no leading separator. 'up' gives
        /// 'up/' with '/', while a path already ending in '/' or the local separator is returned
        /// unchanged.
        /// </summary>
        private static String AppendSeparator(String aa, char ac)
        {
            if (IsEmpty(aa))
                return "";
            char ad = aa[EncodeStream.GetLength(aa,887,832)-1];
            if ((ad == localSeparator) || (ad == '/'))
                return aa;
            return aa+(ac);
        }

        /// <summary>
        /// Quotes text that contains a space or backslash and is not already quoted at both ends,
        /// so 'my file' becomes '"my file"'.
        /// </summary>
        private static String QuoteIfNeeded(String aa)
        {
            if (IsEmpty(aa))
                return aa;
            if ((aa[0] == '"') &&
                (aa[EncodeStream.GetLength(aa,243,196)-1] == '"')) {

                return aa;
            }

            if ((SocketSupport.IndexOfChar(aa,' ',297,367) >= 0) ||
                (SocketSupport.IndexOfChar(aa,'\\',698,764) >= 0))
                return "\""+aa+"\"";
			
			return aa;
        }

        /// <summary>
        /// '?', '*' and '&lt;' all count as wildcard characters.
        /// </summary>
        public static bool HasWildcard(String aa)
        {
            int ac;
            for (ac = 0; ac < EncodeStream.GetLength(aa,724,739); ac++) {
                char ad = aa[ac];
                if (ad == '?')
                    return true;
                if (ad == '*')
                    return true;
                if (ad == '<')
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Takes the later of the last backslash and the last slash, so either separator counts;
        /// DirectoryOf treats -1 as no separator.
        /// </summary>
        private static int LastSeparatorIndex(String aa)
        {
            int ac = OpeningParenToken.FindLastIndex(aa,'\\',482,'Ʀ');
            int ad = OpeningParenToken.FindLastIndex(aa,'/',300,'Ũ');
            if (ac > ad)
                ad = ac;
			return ad;
		}

        /// <summary>
        /// '/x' gives '/', 'C:/x' keeps the separator after the drive and gives 'C:/', 'a/b' gives
        /// 'a', and 'b' gives an empty string.
        /// </summary>
        private static String DirectoryOf(String aa)
        {
            int ac = LastSeparatorIndex(aa);
            if (ac == 0)
                return EncodingHelper.Substring(aa,0,ac+1);
            if (ac == -1)
                return "";
            if ((ac > 1) && (aa[ac-1] == ':'))
                return EncodingHelper.Substring(aa,0,ac+1);
            return EncodingHelper.Substring(aa,0,ac);
        }

        /// <summary>
        /// 'up/a.txt' gives 'a.txt'; a path with no separator is returned whole.
        /// </summary>
        private static String FileNameOf(String aa)
        {
            int ac = LastSeparatorIndex(aa);
            if (ac == -1)
                return aa;
            return EncodingHelper.SubstringFrom(aa,ac+1);
        }

        protected internal override void OnChannelEof(SshChannel aa)
        {
			// End of data or channel close ends the wait loops that test scpState.ChannelOpen.
			scpState.ChannelOpen = false;
			return;
        }

        protected internal override void OnChannelClosed(SshChannel aa)
        {
			// Like end of data, closing the channel stops ReadResponse and the Download loop.
			scpState.ChannelOpen = false;
			return;
        }

        #region OverloadedSignaling

        /// <summary>
        /// Each event method passes its arguments to a sink method when a sink is set and does
        /// nothing otherwise.
        /// </summary>
        public override void OnError(int aa, String ac)
        {
            if (sink != null)
                sink.RaiseStatusChanged(aa, ac);
        }

        public override void OnMessageReceived(String aa, int ac, String ad, String ae)
        {
            if (sink != null)
                sink.RaiseAuthPrompt(aa, ac, ad);
        }

        public override void OnClosed(int aa, String ac)
        {
            if (sink != null)
                sink.RaiseDataReceived(aa, ac);
        }

        public void ForwardOperation(int aa, String ac, String ad, String ae)
        {
            if (sink != null)
                sink.RaiseHostKeyReceived(aa, ac, ad, ae);
        }

        /// <summary>
        /// Reports through ForwardError with empty path arguments.
        /// </summary>
        public override void OnResult(int aa, String ac)
        {
            ForwardError(aa, ac, "", "", "");
        }

        // Protocol specific events.

        // Upload/Download events.
        public void ForwardError(int aa, String ac, String ad, String ae, String af)
        {
            if (sink != null)
                sink.RaiseServerBanner(aa, ac, ad, ae, af);
        }

        // Permission events.
        public void ForwardPaths(int aa, String ac, String ad, String ae, String[] af)
        {
			if (sink != null)
				sink.RaiseOptionsChanged(aa, ac, ad, ae, af);
        }

        // Progress Events
        public void ForwardProgress(int aa, String ac, String ad, String ae, long af, int ag, byte[] caa)
        {
            if (sink != null)
                sink.RaiseTransferProgress(aa, ac, ad, ae, af, ag, caa);
        }

        #endregion

        // XXX   S T A T I C   P R I V A T E   M E T H O D S   X X X

        static ScpFileTransfer()
        {
			// A new one-byte array holds zero, which is the value the SCP acknowledgement needs.
			byte[] aa = new Byte[1];
			nullByte = aa;
            localSeparator = FileWrapper.SeparatorChar;
        }
    }
}
