/*
 * Uploads files from a local send folder to a remote server, tests the connection, and provides
 * shared helpers for errors, security mode, session settings and transfer mode. SendFile.Exec
 * hands control to the base class's RunSession, and this file overrides RunOperation to do the
 * work. RunOperation resolves the local paths and the sync model, then calls verifyPath for each
 * comma-separated path. verifyPath uploads each ready file under a lock and records its status and
 * outputs, then recurses into subfolders for an active port. The errors and uploadedTotal fields
 * carry state across all those calls.
 */
using System;
using System.IO;
using System.Collections;
using System.Web;
using System.Web.Configuration;
using System.Management;
using System.ComponentModel;
using MelmeTro;

namespace MelmeTro
{
    namespace FtpportOps
    {
        public class SendFile : QuadeRix.FtpSessionBase, RSBOperation
        {
            /// <summary>
            /// Collects per-file failure text across every verifyPath call, including recursive
            /// ones. RunOperation throws once at its end if this is non-empty, and Exec checks it
            /// to decide whether it must run the after-send hook itself.
            /// </summary>
            private string errors = "";
            /// <summary>
            /// Starts as the send folder, may be extended by the relative file input, and is then
            /// split on commas into the paths to walk.
            /// </summary>
            private string localPath = "";
            /// <summary>
            /// Counts successful uploads across the recursion and is not reset by RunOperation.
            /// verifyPath therefore measures its own progress as a difference from a snapshot taken
            /// on entry.
            /// </summary>
            private int uploadedTotal = 0;
            /// <summary>
            /// CommandName becomes the code passed to FtpHelper.CreateException for every error
            /// this operation raises.
            /// </summary>
            public SendFile() { this.CommandName = "upload"; this.DisplayName = "Upload"; this.UsesOwnOutput = true; }
        
            /// <summary>
            /// Describes the inputs (portid required, file, isauto defaulting to false) and the
            /// messageid and result outputs pushed once per processed file.
            /// </summary>
            public string Info() {
                return "<rsb:info desc='Upload a file from the MelmeTro server to the remote SFTP server.'>" +
					"<input name=portid desc='Port ID' required=true />" +
					"<input name='file' desc='The file name.'>" +
					"<input name='isauto' desc='Is automation.' def='false'>" +
					"<output name='messageid'   desc='The message id for the transfer.' />" +
					"<output name='result'      desc='The result for the transfer.' />" +
					"</rsb:info>";
            }

            public void Exec(RSBContext context)
            {
			    // Runs before the try, so an exception here bypasses the after-send handling
			    // below.
			    MelmeTro.PortOps.GetLicenseInfo.RunWithEmptyBuffers(context);
                try
                {
                    RSBLogService log = (RSBLogService)(context.GetService("log.service"));
                    log.Log("debug", "FTP upload executing.");
                    RunSession(context);
                }catch(RSBException ex)
                {
				    // An empty errors means the failure did not come from a per-file upload. Those
				    // uploads already ran the after-send hook in their own finally block. In this
				    // case the hook runs once here, with a freshly generated message id, so the
				    // failure is still reported.
				    if (QuadeRix.FileUtils.IsNullOrEmpty(errors)) {
				        QuadeRix.As2Connector.RunAfterSend(context, (QuadeRix.Port2)Settings, new QuadeRix.MimeMessage3(QuadeRix.MimeMessage3.GenerateMessageId(PortId)), QuadeRix.FileUtils.ExceptionMessage(ex));
				    }
                    throw ex;
                }
            }
            protected internal override void OpenLog() { CreateLogFile(1); }
            protected internal override void RunOperation() {
				// Cleared first so text from an earlier run on the same instance cannot trigger
				// the final throw.
				errors = "";
				localPath = Settings.GetSendFolder();
				string file = Context.GetInput("file");
				// If file is empty or matches "*", localPath stays the whole send folder.
				// Otherwise the relative file is checked and appended to it.
				if (!(QuadeRix.FileUtils.IsNullOrEmpty(file) || QuadeRix.TextHelper2.Matches<string, string>(file, "*", 97, 86)))
				{
					// Rejects rooted paths and any ".." segment before the input is combined with
					// the send folder.
					if (!IsWithinSendFolder(file))
					{
						throw QuadeRix.FtpHelper.CreateException(CommandName, "Invalid local paths.");
					}
					localPath = QuadeRix.FileUtils.CombineRelativePath(localPath, file);
				}
				this.RemoteFile = QuadeRix.PathAndCryptoSupport.JoinPaths<string, string>("upload ", localPath, 492, 459);
				ExtraText = Settings.UploadSyncModel();
				// The sync model is on unless the setting is empty or equals "None" ignoring case.
				// For example, "Mirror" gives true and "none" gives false.
				if (QuadeRix.EncodeStream.GetStringLength<string>(ExtraText, 158, 169) == 0 || QuadeRix.TextCodec.EqualsIgnoreCase(ExtraText, "None"))
				{
					ExtraFlag = false;
				}
				else
				{
					ExtraFlag = true;
				}
				// A simple listing cannot be combined with a sync model or an active port, so this
				// is checked before any connection is made.
				if ((ExtraFlag || this.IsPortActive) && this.IsListing)
				{
					throw QuadeRix.FtpHelper.CreateException(CommandName, "The setting UseSimpleDirList cannot be set to true when Sync Model or RecurseSubDirectories is turned on.");
				}
				string RemotePath = Settings.UploadDirectory();
				if (this.IsAuto && !Settings.AutomationUpload())
				{
					throw new QuadeRix.BusException("This partner profile does not support file uploads!");
				}
				// The trimmed transfermode input maps ASCII to 1, BINARY to 2 and anything else,
				// including empty, to 0.
				QuadeRix.FtpHelper.SetTransferMode(QuadeRix.FileUtils.TrimOrEmpty(Context.GetInput("transfermode")), this.Client);
				try
				{
					if (ExtraFlag)
					{
						// ByteCount is computed only under a sync model. It is later passed to
						// ShouldTransferFile to decide whether a file is skipped.
						ByteCount = GetTimeDifference(SslConfig.DataDirectory());
					}
					Object[] fl = QuadeRix.FileUtils.SplitByComma(localPath, true);
					if((fl as string[]) == null)
					{
						throw QuadeRix.FtpHelper.CreateException(CommandName, "Invalid local paths.");
					}
					for (int i = 0; i < ((string[])fl).Length; i++)
					{
						string LocalPath = ((string[])fl)[i];
						// In automation the cap comes from settings, otherwise -1 means uncapped.
						// Each comma-separated path receives the full cap on its own.
						int maxfiles = this.IsAuto ? Settings.MaxFilesToUpload() : -1;
						verifyPath(RemotePath, LocalPath, maxfiles);
					}
				}catch(Exception ex)
				{
					Object ace = ex;
					WriteLog(QuadeRix.FileUtils.ExceptionMessage(ace as Exception));
					if(this.IsAuto && SslConfig.NotifyByEmail())
					{
						QuadeRix.As2Connector.NotifyAdministrator(Context, SslConfig, "FTP Automation Failure: Upload Failure.", MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("An attempt to upload files to [", ((QuadeRix.Port2)Settings).GetPortId(), "] failed: \r\n", QuadeRix.FileUtils.ExceptionMessage(ace as Exception), 'ǃ', 487));
					}
					throw QuadeRix.FtpHelper.CreateException(CommandName, MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("Error sending to [", ((QuadeRix.Port2)Settings).GetPortId(), "]: ", QuadeRix.FileUtils.ExceptionMessage(ace as Exception), 'ƌ', 424));
				}
				// Per-file failures are raised only after every path has been tried, so one bad
				// file does not stop the others.
				if (!QuadeRix.FileUtils.IsNullOrEmpty(errors))
				{
					if(this.IsAuto && SslConfig.NotifyByEmail())
					{
						QuadeRix.As2Connector.NotifyAdministrator(Context, SslConfig, "FTP Automation Failure: Upload Failure.", MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("An attempt to upload files to [", ((QuadeRix.Port2)Settings).GetPortId(), "] failed: \r\n", errors, 'ʭ', 649));
					}
					throw QuadeRix.FtpHelper.CreateException(CommandName, "One or more files could not be sent to [" + ((QuadeRix.Port2)Settings).GetPortId() + "]!\r\n\t" + errors);
				}
            }

            /// <summary>
            /// Uploads the ready files under LocalPath into RemotePath, then for an active port
            /// walks the subfolders. A maxfiles of zero or less leaves the loop uncapped, but only
            /// -1 lets the subfolder walk run uncapped. A top-level 0 therefore uploads everything
            /// here and skips the subfolders.
            /// </summary>
            private void verifyPath(string RemotePath, string LocalPath, int maxfiles)
            {
				QuadeRix.TypedList<QuadeRix.MimeMessage3> wb = (QuadeRix.TypedList<QuadeRix.MimeMessage3>)QuadeRix.As2Connector.GetFilesReadyToSend(PortId, LocalPath, Settings.GetExcludedExtensions(), this.IsFreeVersion);
				// With nothing ready, the method returns before connecting or stepping into
				// RemotePath, so the subfolders of such a folder are not visited either.
				if(wb.CountItems() == 0)
				{
					return;
				}
				bool wf = false;
				QuadeRix.FileInfoWrapper lup = new QuadeRix.FileInfoWrapper(LocalPath);
				// wf marks that LocalPath names a single file rather than a folder. This changes
				// both the remote path steps below and whether subfolders are walked.
				if(lup.IsFile())
				{
					wf = true;
				}
				// Connects early only for an active port or a sync model. Otherwise connecting
				// waits for the first file at the per-file check.
				if(!this.Client.IsSessionOpen())
				{
					if((this.IsPortActive || ExtraFlag))
					{
						ConnectToServer();
					}
				}
                try
                {
					// A MelmeTroErrorException from this call is ignored, so processing still goes
					// on to SetKeyPassphrase on the same path.
					if (this.IsPortActive && !QuadeRix.FileUtils.IsNullOrEmpty(RemotePath)) 
					{
						this.Client.Rename(RemotePath);
					}
				}catch(QuadeRix.MelmeTroErrorException ei)
				{
					Object ej = ei;
				}
				// Uses the same condition as the SetKeyPassphrase("..") at the end, so each call
				// level pairs this step with that one.
				if (!QuadeRix.FileUtils.IsNullOrEmpty(RemotePath))
				{
					this.Client.SetKeyPassphrase(RemotePath);
				}
                if (wf)
				{
					// For a single file, the normalized path, or the send folder if that is empty,
					// is split on FileInfoWrapper.d. Each non-empty segment gets Rename, with
					// MelmeTroErrorException ignored, then SetKeyPassphrase.
					System.String lrel = QuadeRix.FileUtils.NormalizePath(LocalPath);
					lrel = QuadeRix.FileUtils.FirstNonEmpty(lrel, Settings.GetSendFolder(), "");
					System.String[] rsubfls = QuadeRix.FileUtils.SplitByString(lrel, QuadeRix.FileInfoWrapper.d);
					for (int i = 0; i < rsubfls.Length; i++)
					{
						if(QuadeRix.FileUtils.IsNullOrEmpty(rsubfls[i]))
						{
							continue;
						}
                        try
						{
							this.Client.Rename(rsubfls[i]);
						} catch(QuadeRix.MelmeTroErrorException ei)
						{
						   Object ej = ei;
						}
                        this.Client.SetKeyPassphrase(rsubfls[i]);
					}
				}
                // Under Mirror for a folder, every remote non-directory entry whose name matches
                // no ready local file name is passed to ChangeDirectory. Local names are compared
                // after StripStatusSuffix.
                if (!wf && this.ExtraFlag && QuadeRix.TextHelper2.Matches<string, string>(ExtraText, "Mirror", 189, 138))
                {
                    QuadeRix.UntypedList fls = (QuadeRix.UntypedList)ListFiles();
                    for(int i=0; i<fls.CountItems(); i++)
                    {
                        bool inpath = false;
                        QuadeRix.DirectoryEntry file = (QuadeRix.DirectoryEntry)fls.PeekAt(i);
                        if(file.IsDirectory)
                        {
                            continue;
                        }
                        for(int m=0; m<wb.CountItems(); m++)
                        {
                            System.String lafl = QuadeRix.As2Connector.StripStatusSuffix(Context, wb.PeekAt(m).GetFileName());
                            if(QuadeRix.TextHelper2.Matches<string, string>(lafl, file.Name, 131, 180))
                            {
                                inpath = true;
                                break;
                            }
                        }
                        if(!inpath)
                        {
                            this.Client.ChangeDirectory(file.Name);
                        }
                    }
                }
                int files_sent = 0;
                // Snapshot of the shared counter, used when computing the allowance for
                // subfolders.
                int uploadedBefore = uploadedTotal;
				// Only successful uploads raise files_sent, so skipped or failed files do not use
				// up the cap. With maxfiles 3 and five ready files that all succeed, the loop ends
				// after the third.
				for (int i = 0; i < wb.CountItems() && (maxfiles <= 0 || files_sent != maxfiles); i++)
                {
					QuadeRix.MimeMessage3 portFile = wb.PeekAt(i);
					System.String tret = portFile.GetMessageId();
					System.String lpf = null;
					System.Object lpp = null;
					System.String err_desc = "";
					int rtval = 0;
					// In automation, a file that has not passed the safe interval is skipped
					// silently, with no status and no output item.
					if (this.IsAuto && !QuadeRix.As2Connector.IsTimedOut(portFile.GetSourcePath(), Settings.GetSafeInterval()))
					{
						continue;
					}
					// Files refused by ShouldRetryDelivery are marked "continue" in UploadResults
					// and skipped. The retry interval setting is multiplied by 60 before being
					// passed.
					if (this.IsAuto && !QuadeRix.As2Connector.ShouldRetryDelivery(portFile, Settings.GetAutomationMaxAttempts(), (Settings.GetAutomationRetryInterval() * 60), 1))
					{
						this.UploadResults.b(portFile, "continue");
						continue;
					}
					this.UploadResults.b(portFile, "");
					lpf = QuadeRix.FileLockHelper.ReadLockedFile(Context, Settings.GetLockFolder(), portFile.GetSourcePath());
					// An empty lock result means the file is being handled elsewhere. It is logged
					// if a log service exists, reported with result "sending", and skipped without
					// a status update.
					if (QuadeRix.FileUtils.IsNullOrEmpty(lpf))
					{
						System.String logstring = QuadeRix.TransferPump.ReplaceText<string, string, string>("[", portFile.GetSourcePath(), "] is translating already, so skip.", 'ʦ', 'ʭ');
						RSBLogService log = (RSBLogService)(Object)Context.GetService("log.service");
						if ((RSBLogService)log != (RSBLogService)null)
						{
							log.Log("Debug", logstring);
						}
                        Context.SetOutput("result", "sending");
                        Context.SetOutput("exmessage", logstring);
						Context.PushItem();
						continue;
					}
					try
					{
						System.String lsf = portFile.GetFileName();
						if (ExtraFlag)
						{
							this.Client.SetAccountPassword(lsf);
							// A continue here still runs the finally block below. It applies
							// status with rtval 0, writes the transaction log, releases the lock
							// and pushes an output item.
							if (this.Client.IsReady() && !ShouldTransferFile(portFile.GetSourcePath(), this.Client.GetStatusText(), QuadeRix.FileUtils.LongToString(this.Client.GetTotalBytes()), false, ByteCount))
							{
								continue;
							}
						}
						// Needed because the session may have been closed after the previous file
						// when single-transaction mode is off.
						if (!this.Client.IsSessionOpen())
						{
							ConnectToServer();
						}
						this.Macros.b("SOURCEFILENAME", lsf);
						this.Macros.b("SOURCEFILENAMENOEXT", QuadeRix.FileUtils.GetFileNameWithoutExtension(Context, lsf));
						object lfile = new System.IO.FileInfo(portFile.GetSourcePath());
						QuadeRix.FlexibleDateTime lf = new QuadeRix.FlexibleDateTime(QuadeRix.Atan2Function.FileTimestamp<System.IO.FileSystemInfo>((System.IO.FileInfo)lfile, 'ͻ', '̌'));
						AddDateMacros(this.Macros, lf.FormatWith("s"));
						System.String rpath = RemotePath;
						System.String rfilename = lsf;
						// Only the non-free version can stage uploads. A temp path replaces rpath
						// and prefixes the remote name, and a temp extension gets a leading "."
						// when it does not match "." before being appended.
						if (!this.IsFreeVersion)
						{
							System.String smpl = Settings.TempUploadPath();
							if (!QuadeRix.FileUtils.IsNullOrEmpty(smpl))
							{
								rpath = smpl;
								rfilename = QuadeRix.FileUtils.CombineRelativePath(smpl, rfilename);
							}
							string lupfilepath = Settings.TempUploadExtension();
							if (!QuadeRix.FileUtils.IsNullOrEmpty(lupfilepath))
							{
								if (!QuadeRix.TextHelper2.Matches<string, string>(lupfilepath, ".", 884, 844))
								{
									lupfilepath = QuadeRix.PathAndCryptoSupport.JoinPaths<string, string>(".", lupfilepath, 643, 676);
								}
								rfilename = QuadeRix.PathAndCryptoSupport.JoinPaths<string, string>(rfilename, lupfilepath, 72, 111);
							}
						}
						this.Client.SetAccountPassword(rfilename);
						this.WriteLog(QuadeRix.As2Connector.ExecuteBeforeSend(Context, (QuadeRix.Port2)Settings, portFile));
						if (!this.IsFreeVersion){
							ExecuteCommands(Settings.CmdBeforePut(), "BeforePut");
						}
						// The body stream is closed in the finally block even if the transfer
						// throws.
						lpp = portFile.GetBodyStream();
						try
						{
							this.Client.DownloadStream((System.IO.Stream)(QuadeRix.InputStream)lpp);
							this.WriteLog(QuadeRix.TransferPump.ReplaceText<string, string, string>("Uploading ", lsf, " ...", 'ˡ', '˪'));
							this.Client.Rollback();
						}
						finally
						{
							((QuadeRix.InputStream)lpp).CloseStream();
						}
						// rtval stays 0 for a sync skip, becomes 2 here on success and becomes 3
						// in the catch block. The same value goes to ApplySendStatus, the
						// transaction log and the result output.
						rtval = 2;
						files_sent++;
						uploadedTotal++;
						this.WriteLog(QuadeRix.PathAndCryptoSupport.JoinPaths<string, string>(lsf, " uploaded successfully.", 114, 85));
						if (!this.IsFreeVersion){
							ExecuteCommands(Settings.CmdAfterPut(), "AfterPut");
							// When staging changed the remote folder or name, UploadFile is called
							// with the plain file name after the AfterPut commands.
							if (!QuadeRix.TextHelper2.Matches<string, string>(rpath, RemotePath, 100, 83))
							{
								this.WriteLog(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { "Moving remote path from ", rpath, " to ", RemotePath, "..." }, 1002, 981));
								this.Client.UploadFile(lsf);
							} else if (!QuadeRix.TextHelper2.Matches<string, string>(rfilename, lsf, 937, 926))
							{
								this.WriteLog(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { "Moving remote file from ", rfilename, " to ", lsf, "..." }, 534, 553));
								this.Client.UploadFile(lsf);
							}
						}

					}catch(Exception ab)
					{
						Object ac2 = ab;
						rtval = 3;
						err_desc = QuadeRix.FileUtils.ExceptionMessage(ac2 as Exception);
						this.WriteLog(err_desc);
						this.errors = MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { this.errors, "Error uploading file ", portFile.GetSourcePath(), "\r\n\t", err_desc, "\r\n" }, 771, 828);
					} finally{
						QuadeRix.As2Connector.ApplySendStatus(Settings, portFile, rtval, null);
						WriteTransactionLog(tret, Settings.GetSentSubfolder(), portFile, 1, rtval);
						this.WriteLog(QuadeRix.As2Connector.RunAfterSend(Context, (QuadeRix.Port2)Settings, portFile, err_desc));
						if (!QuadeRix.FileUtils.IsNullOrEmpty(lpf))
						{
							QuadeRix.FileLockHelper.ReleaseLock(Context, lpf);
						}
                        Context.SetOutput("result", QuadeRix.FileUtils.IntToString(rtval));
			            Context.SetOutput("messageid", portFile.GetMessageId());
						Context.PushItem();
					}
					// Without single-transaction mode, each file gets its own connection, which is
					// reopened at the top of the next iteration.
					if (!Settings.UploadSingleTransaction())
					{
						Disconnect();
					}
				}
				// Subfolders are walked only for an active port, and only when this folder was not
				// already walked through wf and the cap is not used up. The remaining allowance
				// passed down is maxfiles minus the files sent from here and the subfolders walked
				// so far, for example 10 - 4 = 6.
				if (this.IsPortActive && !wf && (maxfiles == -1 || maxfiles > wb.CountItems()))
				{
					// These entries drive both the Mirror pruning and the recursion, so both use
					// the same list.
					System.String[] subdir = QuadeRix.FileUtils.SplitStringStrict(LocalPath, "*");

					if(this.ExtraFlag && QuadeRix.TextHelper2.Matches<string, string>(ExtraText, "Mirror", 107, 92))
					{
						// Under Mirror, each remote directory in FileList whose name matches no
						// local subfolder name is passed to RemoveRemoteDirectory before the
						// recursion runs.
						QuadeRix.UntypedList subfls = (QuadeRix.UntypedList)QuadeRix.CollectionFactory.M<ArrayList>(FileList, 823, '̌');
						for (int i = 0; i < subfls.CountItems(); i++)
						{
							QuadeRix.DirectoryEntry lf = (QuadeRix.DirectoryEntry)subfls.PeekAt(i);
							if(!lf.IsDirectory)
							{
								continue;
							}
							bool subinpath = false;
							for(int m=0; m<subdir.Length; m++)
							{
								System.String lpfl = QuadeRix.FileUtils.GetFileName3(Context, subdir[m]);
								if(QuadeRix.TextHelper2.Matches<string, string>(lpfl, lf.Name, 7, 48))
								{
									subinpath = true;
									break;
								}
							}
							if(!subinpath)
							{
								this.RemoveRemoteDirectory(lf.Name);
							}
						}
					}
					
					for (int i = 0; i < subdir.Length; i++)
					{
						System.String subd = subdir[i];
						System.String lsd = QuadeRix.FileUtils.GetFileName3(Context, subd);
                        // Falls back to FileInfoWrapper.d when the subfolder yields no name.
                        lsd = QuadeRix.FileUtils.FirstNonEmpty(lsd, QuadeRix.FileInfoWrapper.d, "");
						int remaining = (maxfiles == -1) ? maxfiles : (maxfiles - (uploadedTotal - uploadedBefore));
						if (maxfiles != -1 && remaining <= 0)
							break;
						// lsd becomes the child's RemotePath, so the child steps into it at its
						// own start and steps back with ".." at its end.
						verifyPath(lsd, subd, remaining);
						if (!this.ExtraFlag)
						{
							// EnsureDirectory runs only after the subfolder is processed and only
							// when no sync model is set.
							EnsureDirectory(subd);
						}
					}
				}
				if (!QuadeRix.FileUtils.IsNullOrEmpty(RemotePath))
				{
					this.Client.SetKeyPassphrase("..");
				}
            }
            protected internal override void WriteCustomOutput() {}
			/// <summary>
			/// Accepts only relative paths with no ".." segment. Both '/' and '\' count as
			/// separators and segments are trimmed. For example, "a/../b" and "a\ .. \b" return
			/// false, while "sub\x.txt" returns true.
			/// </summary>
			private static bool IsWithinSendFolder(string relativeFile)
			{
				if (Path.IsPathRooted(relativeFile))
				{
					return false;
				}
				foreach (string segment in relativeFile.Split(new char[] { '/', '\\' }))
				{
					if (segment.Trim() == "..")
					{
						return false;
					}
				}
				return true;
			}
			/// <summary>
			/// Works depth-first: steps into remoteDir, calls ChangeDirectory on every file entry,
			/// recurses into every directory entry, then steps out with ".." and calls RemoveFile
			/// on remoteDir. An empty name returns at once.
			/// </summary>
			private void RemoveRemoteDirectory(System.String remoteDir)
			{
				if (QuadeRix.FileUtils.IsNullOrEmpty(remoteDir))
				{
					return;
				}
				this.Client.SetKeyPassphrase(remoteDir);
				// The listing is read through FileList after this call rather than through its
				// return value.
				ListFiles();
				QuadeRix.UntypedList fl = (QuadeRix.UntypedList)QuadeRix.CollectionFactory.M<ArrayList>(FileList, 557, 'Ȗ');
				for (int i = 0; i < fl.CountItems(); i++)
				{
					QuadeRix.DirectoryEntry entry = (QuadeRix.DirectoryEntry)fl.PeekAt(i);
					if (!entry.IsDirectory)
					{
						this.Client.ChangeDirectory(entry.Name);
					}
				}
				for (int i = 0; i < fl.CountItems(); i++)
				{
					QuadeRix.DirectoryEntry entry = (QuadeRix.DirectoryEntry)fl.PeekAt(i);
					if(entry.IsDirectory)
					{
						RemoveRemoteDirectory(entry.Name);
					}
				}
				this.Client.SetKeyPassphrase("..");
				this.Client.RemoveFile(remoteDir);
			}
        }

        public class TestConnection : QuadeRix.FtpSessionBase, RSBOperation
        {
            public string Info() {
                return "<rsb:info desc='Test the connection to remote SFTP server.'>" +
					"<input name=portid desc='Port ID' required=true />" +
					"<output name='ErrorMessage' description='If an error occurred, this will contain the error message.'/>" +
					"</rsb:info>";
            }
            /// <summary>
            /// Never rethrows. Any failure is reported as one ErrorMessage output item and is
            /// logged when a log service exists.
            /// </summary>
            public void Exec(RSBContext context)
            {
                try
                {
                    RunSession(context);
                }catch(Exception ex)
                {
                     context.SetOutput("ErrorMessage", QuadeRix.FileUtils.ExceptionMessage(ex));
					 context.PushItem();
                    RSBLogService log = (RSBLogService)(context.GetService("log.service"));
                    if ((RSBLogService)log != (RSBLogService)null)
                    {
                        log.LogError(ex);
                    }
                }
            }
            /// <summary>
            /// Connecting is the whole test. Disconnecting and closing the log happen in
            /// CompleteSession.
            /// </summary>
            protected internal override void RunOperation() {
				if (!this.Client.IsSessionOpen())
				{
					ConnectToServer();
				}
            }
            protected internal override void CompleteSession() { Disconnect(); CloseLogFile(); }

            /// <summary>
            /// Empty override, so base-class log writes produce nothing for this operation.
            /// </summary>
            protected internal override void WriteLog(string message){}
        }
    }
}
namespace QuadeRix
{
	internal sealed class FtpHelper
	{
		public const String PortIdInput = "<input name=portid desc='Port ID' required=true />";
		public const String FtpProtocol = "ftp";
		public const String AutomaticSecurity = "AUTOMATIC";
		public const String ImplicitSecurity = "IMPLICIT";
		public const String ExplicitSecurity = "EXPLICIT";
		public const String NoneSecurity = "NONE";
		public const int SecurityModeNone = 0;
		public const int SecurityModeImplicit = 1;
		public const int SecurityModeExplicit = 2;
		public const int SecurityModeAutomatic = 3;
		public const String TimeoutInput = "timeout";
		public const String ServiceName = "ftp";
		public const String LicensedFeaturesOperation = "ftpGetLicensedFeatures";
		public const String SyncModelNone = "None";
		public const String SyncModelNormal = "Normal";
		public const String SyncModelMirror = "Mirror";
		/// <summary>
		/// The code is combined with "ftp:" before being given to RSBException, so CommandName
		/// "upload" becomes part of that code.
		/// </summary>
		public static MelmeTro.RSBException CreateException(System.String code, System.String message)
		{
			System.Exception ex = new MelmeTro.RSBException(PathAndCryptoSupport.JoinPaths<System.String, string>("ftp:", code, 355, 324), message);
			return (MelmeTro.RSBException)ex;
		}
		/// <summary>
		/// EXPLICIT gives 2 and IMPLICIT gives 1. Every other value, including NONE and empty,
		/// gives 3, so this method never returns SecurityModeNone.
		/// </summary>
		public static int GetSecurityMode(FtpPort port)
		{
			System.Object sslType = port.SslType();
			sslType = EnumParser.TrimText<string>((System.String)sslType, 181, 188);
			int mode;
			if (TextHelper2.Matches<string, string>(ExplicitSecurity, EnumParser.TrimText<string>((System.String)sslType, 539, 530), 60, 11))
			{
				mode = SecurityModeExplicit;
			}
			else
			{
				if (TextHelper2.Matches<string, string>(ImplicitSecurity, EnumParser.TrimText<string>((System.String)sslType, 426, 419), 625, 582))
				{
					mode = SecurityModeImplicit;
				}
				else
				{
					mode = SecurityModeAutomatic;
				}
			}
			return mode;
		}
		public static void ApplySessionSettings(ConnectionFacade2 client, ConnectionProfile profile, FtpPort port)
		{
			object f = port.SslUser();
			object e = port.SslPassword();
			// Defaults apply only when the user is empty. The user then becomes "anonymous", and
			// an empty password falls back first to the profile's NotifyEmailTo and then to a
			// fixed value.
			if (FileUtils.IsNullOrEmpty((System.String)f))
			{
				f = "anonymous";
				if (FileUtils.IsNullOrEmpty((System.String)e))
				{
					e = profile.NotifyEmailTo();
					if (FileUtils.IsNullOrEmpty((System.String)e))
					{
						e = "noreply@mailer.example";
					}
				}
			}
			client.SetLocale((System.String)f);
			client.SetAccountName((System.String)e);
			client.SetHostFingerprint(port.GetReceiveFolder());
			client.SetBinaryMode(!port.GetSettings());
			client.SetTimeout(port.GetSettingsCursor());
			client.SetKeepAliveInterval(port.Timeout());
			System.Object h = TransferEventsBase.EncodeValue<System.String>(profile.ProxyType(), 'ƶ', 429);
			System.Object i = profile.ProxyHost();
			System.Object j = profile.ProxyUser();
			System.Object k = profile.ProxyPassword();
			// Proxy settings are skipped when the type is empty or "none". tunnel sets type 1 with
			// default port 80, socks4 and socks5 set types 2 and 3 with default port 1080. Any
			// other value sets no type or port but still applies host and credentials.
			if (!(FileUtils.IsNullOrEmpty((System.String)h) || TextHelper2.Matches<string, string>("none", (System.String)h, 1003, 988)))
			{
				if (TextHelper2.Matches<string, string>("tunnel", (System.String)h, 410, 429))
				{
					client.SetProxyType(1);
					client.SetProxyPort(profile.ProxyPort(80));
				}
				else
				{
					if (TextHelper2.Matches<string, string>("socks4", (System.String)h, 952, 911))
					{
						client.SetProxyType(2);
						client.SetProxyPort(profile.ProxyPort(1080));
					}
					else
					{
						if (TextHelper2.Matches<string, string>("socks5", (System.String)h, 96, 87))
						{
							client.SetProxyType(3);
							client.SetProxyPort(profile.ProxyPort(1080));
						}
					}
				}
				client.SetProxyHost((System.String)i);
				client.SetProxyPassword((System.String)j);
				client.SetProxyUser((System.String)k);
			}
		}
		public static void SetTransferMode(System.String mode, ConnectionFacade2 client)
		{
			mode = EnumParser.TrimText<string>((System.String)mode, 690, 699);
			if (TextHelper2.Matches<string, string>("ASCII", (System.String)mode, 933, 914))
			{
				client.SetTransferMode(1);
			}
			else
			{
				if (TextHelper2.Matches<string, string>("BINARY", (System.String)mode, 722, 741))
				{
					client.SetTransferMode(2);
				}
				else
				{
					client.SetTransferMode(0);
				}
			}
		}
		/// <summary>
		/// Returns the code point as a string, which is a surrogate pair above U+FFFF.
		/// char.ConvertFromUtf32 throws ArgumentOutOfRangeException for surrogate values or values
		/// above U+10FFFF.
		/// </summary>
		internal static string ConvertCodePoint(int codePoint, int key1, char key2) { return char.ConvertFromUtf32(codePoint); }
	}
}
namespace MelmeTro.FtpportOps
{
    public class WebStart : RSBOperation
    {
        public string Info() {
			return "<rsb:info desc='Called when the Web application is started.'></rsb:info>";
		}
		/// <summary>
		/// Web start is a no-op, so the operation succeeds without outputs.
		/// </summary>
		public void Exec(RSBContext context) {}
        /// <summary>
        /// Auto layout lets the runtime order the two fields freely, which is allowed because the
        /// struct is not passed to native code as a fixed layout.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct ClientHost
        {
			internal QuadeRix.ProxyClient Client;
			internal QuadeRix.IStreamSink Sink;
		}
    }	
}
