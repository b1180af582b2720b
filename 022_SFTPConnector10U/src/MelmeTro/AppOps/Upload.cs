/*
 * Uploads every stable file in a configured local directory, or one named file inside it, by
 * calling a configured upload operation once per file, with this object as the callback that
 * collects the results. A lock on the local path stops two runs from sending the same path. Each
 * file goes through a before-send script, a before event, the upload, an optional rename from a
 * temporary remote name or directory, an after-send script and an after event, and is then moved
 * to the sent directory. A failed file is logged, may be renamed with a ".failed.N" suffix, and
 * its error is collected; once the lock is released, the collected errors can trigger an email and
 * end the run with an exception.
 */
using System;
using System.IO;
using System.Net.Mail;

using MelmeTro.SqliteOps;

using SFTPConnector10X;

namespace MelmeTro.AppOps {
	public class Upload : Base, RSBOperation, RSBCallback {
		private string errors = "";

		private string op = "Upload";
		/// <summary>
		/// Each file seen in the loop is stored here, with CONTINUE when it was skipped by the
		/// retry rules and an empty string when an upload was attempted.
		/// </summary>
		private SyncHashtable attemptedFiles = new SyncHashtable();  //used to update do_not_resend file
		private SyncHashtable sourceMap      = new SyncHashtable();
		/// <summary>
		/// Filled by FireItem during the upload call and cleared before each file, so the first
		/// entry always belongs to the file that is currently being sent.
		/// </summary>
		private SyncLinkedList files          = new SyncLinkedList();
		/// <summary>
		/// Lines for the current file only; they are written out and cleared in the per-file
		/// finally block.
		/// </summary>
		private SyncLinkedList logLines       = new SyncLinkedList();

		private RSBContext rsbContext = null;

		public string Info() {
			string ret = @"<rsb:info desc='Upload files to the remote server.'>"
				+ NS
				+ @"<input name='isauto' desc='If true, automation is enabled.'/>"
				+ @"<input name='propmgr:*' desc='Property manager inputs.'/>"
				+ @"<input name='op:connect' desc='Operation to connect.'/>"
				+ @"<input name='op:upload' desc='Operation to upload.'/>"
				+ @"<input name='op:renamefile' desc='Operation to rename after upload.'/>"
				+ @"<input name='op:disconnect' desc='Operation to disconnect.'/>"
				+ @"<input name='op:filename' desc='The filename attr for the ops.'/>"
				+ @"<input name='op:remotepath' desc='The remote path attr for the upload operation.' />"
				+ @"<input name='op:file' desc='The file to upload, if this value is unset, operation will upload all files.'/>"
				+ @"<input name='op:log' desc='The log text attr for the upload operation.' />"
				+ @"<input name='appprefix' desc='The prefix for the app.'/>"
				+ @"<input name='mailfeed' desc='The feed to send email.'/>"
				+ @"</rsb:info>";  //$NON-NLS-1$
			return ret;
		}

		public void Exec(RSBContext ctx) {
			rsbContext = ctx;

			PropertyMgr      pm        = new PropertyMgr(ctx);
			logDebug = pm.GetPropertyAsBoolean(LOG_DEBUG, false);

			bool     auto      = Util.ToBool(ctx.GetInput(IS_AUTO), false);
			string   prefix    = ctx.GetInput("appprefix");  //$NON-NLS-1$

			// local path to work with
			string localPath = pm.GetProperty(UPLOAD_LOCAL_PATH); // directory to upload
			string fileName = ctx.GetInput("op:file");
			// A single file is resolved against the upload directory and rejected if it resolves
			// outside it, for example when the name is "../other.csv".
			if (!Util.IsNull(fileName)) {
				// if it is single file, use the file path
				string uploadDir = localPath;
				localPath = Util.CombinePath(localPath, fileName);
				if (!IsWithinDirectory(uploadDir, localPath)) {
					throw new RSBException(op, "The file [" + fileName + "] is not inside the upload directory.");  //$NON-NLS-1$ //$NON-NLS-2$
				}
			}

			string lockFile = "";

			try {
				// lock
				lockFile = ThreadSafeChecker.GetLock(ctx, pm.GetProperty(DIR_LOCKS), localPath);
				// An empty result means another run holds the lock or locking failed; the run
				// returns quietly instead of failing.
				if (lockFile == null || lockFile.Length <= 0) {
					var logService = (RSBLogService)ctx.GetService("log.service");
					if (logService != null) {
						logService.Log("debug", "[" + localPath + "] is sending already, so skip.");  //$NON-NLS-1$
					}
					return;
				}

				/* extract file names */
				var localFiles = new SyncLinkedList();
				var fi = new FileUtil(localPath);
				if (fi.Exists()) {
					if (fi.IsFile()) {
						localFiles.Add(fi.GetPath());
					} else if (fi.IsDirectory()) {
						// Subdirectories are skipped; only plain files directly inside the
						// directory are uploaded.
						string[] listing = Directory.GetFileSystemEntries(localPath);
						for (int i = 0; i < listing.Length; ++i) {
							if (File.Exists(listing[i])) localFiles.Add(listing[i]);
						}
					}
				}

				string logTag = ctx.GetInput("op:log");  //$NON-NLS-1$

				for (var i = 0; i < localFiles.Size(); ++i)
				{
					bool closeLog = false;
					var localFile = (string)localFiles.Get(i);
					// A file modified within the last 10 seconds may still be in the middle of
					// being written, so it is skipped and picked up on a later run.
					if (!IsFileStable(localFile, 10))
						continue;

					// The retry interval property is multiplied by 60 because ShouldAttempt adds
					// it as seconds.
					if (auto && !ShouldAttempt(ctx, localFile, pm.GetPropertyAsInt(MAX_ATTEMPTS), pm.GetPropertyAsInt(RETRY_INTERVAL) * 60)) {
						attemptedFiles.Update(localFile, CONTINUE);
						continue;
					}

					attemptedFiles.Update(localFile, "");

					try {
						// A file retried as "a.csv.failed.2" is uploaded under its original name
						// "a.csv".
						var fileFrom = generateSourceFileName(ctx, localFile);
						sourceMap.Update("SOURCEFILENAME", fileFrom);

						var tempRemotePath = pm.GetProperty(UPLOAD_REMOTE_PATH);
						var tempRemoteDir = tempRemotePath;
						var remoteFileTo = fileFrom;

						// temp file information
						var tempPath = pm.GetProperty(UPLOAD_TEMP_PATH);
						if (!Util.IsNull(tempPath)) {
							tempRemoteDir = tempPath;
						}

						// A temporary extension is normalised to start with a dot, so "part" and
						// ".part" both send "a.csv" as "a.csv.part".
						var tempExtension = pm.GetProperty(UPLOAD_TEMP_EXTENSION);
						if (!Util.IsNull(tempExtension)) {
							if (!tempExtension.StartsWith(".")) {
								tempExtension = "." + tempExtension;
							}
							remoteFileTo = remoteFileTo + tempExtension;
						}

						logLines.Add("Uploading " + fileFrom + " ...");

						this.files.Clear();

						pm.SetProperty(LOCAL_FILE, localFile);
						// The attribute names for the remote file name and path come from the
						// op:filename and op:remotepath inputs, so the upload operation reads
						// whichever names the caller chose.
						pm.SetProperty(ctx.GetInput("op:filename"), remoteFileTo);  //$NON-NLS-1$
						pm.SetProperty(ctx.GetInput("op:remotepath"), tempRemoteDir);  //$NON-NLS-1$

						RunScript(ctx, pm.GetProperty(BEFORE_SEND), pm.GetProperty(BEFORE_SEND_ARGS), pm); // run the before.send.sh file

						logEvent(ctx, prefix, pm.GetProperty(PROFILE_NAME), localFile, true, true, "");

						// upload
						ctx.Call(ctx.GetInput("op:upload"), pm.GetItem(), this, ctx.CreateItem(), null); //$NON-NLS-1$

						// fill the log with info
						if (!Util.IsNull(logTag)) {
							// Reads the log attribute from the first item that the upload returned
							// through FireItem; files was cleared before the call, so the item
							// belongs to this file.
							logLines.Add(((RSBItem)this.files.Get(0)).GetAttr(logTag));  //$NON-NLS-1$
						}
						logLines.Add(fileFrom + " uploaded successfully.");  //$NON-NLS-1$

						// now resend it as the original filename
						string renameCommand = ctx.GetInput("op:renamefile");  //$NON-NLS-1$
						if (renameCommand != null && renameCommand.Length > 0) {
							RSBItem inputItem = ctx.CreateItem();
							inputItem.SetAttr(ctx.GetInput("op:filename"), remoteFileTo);

							// If a temporary directory was used, the new name is the full path in
							// the real remote directory; otherwise only a temporary extension
							// needs undoing; when neither was used, no new name is set.
							if (!String.Equals(tempRemoteDir, tempRemotePath)) {
								inputItem.SetAttr("new" + ctx.GetInput("op:filename"), Util.CombinePath(tempRemotePath, fileFrom));  //$NON-NLS-1$ //$NON-NLS-2$
							} else if (!String.Equals(remoteFileTo, fileFrom)) {
								inputItem.SetAttr("new" + ctx.GetInput("op:filename"), fileFrom);  //$NON-NLS-1$ //$NON-NLS-2$
							}
							ctx.Call(renameCommand, inputItem, null, ctx.CreateItem(), null);
						}

						RunScript(ctx, pm.GetProperty(AFTER_SEND), pm.GetProperty(AFTER_SEND_ARGS), pm); // run the after.send.sh file

						logEvent(ctx, prefix, pm.GetProperty(PROFILE_NAME), localFile, false, true, "");
						MoveFileUnique(ctx, localFile, pm.GetProperty(DIR_SENT));
					} catch (Exception e) {
						// On failure the log file for this entry is closed and, in automatic mode,
						// the local file is renamed so ShouldAttempt can count the attempt next
						// time.
						closeLog = true;
						logEvent(ctx, prefix, pm.GetProperty(PROFILE_NAME), localFile, false, false, Util.ErrorToMessage(e));

						if (logDebug) {
							logLines.Add(Util.ErrorToMessage(e) + Util.GetStackTrace(e));
						} else {
							logLines.Add(Util.ErrorToMessage(e));
						}

						if (auto) {
							RenameFailedFile(ctx, localFile);
						}

						errors += "Error uploading file " + localFile + "\r\n\t" + Util.ErrorToMessage(e) + "\r\n";  //$NON-NLS-1$ //$NON-NLS-2$ //$NON-NLS-3$ //$NON-NLS-4$ //$NON-NLS-5$
					} finally {
						// Runs for success and failure alike, so each file gets its own log entry
						// and output item before the next file starts.
						WriteLog(ctx, logLines, Util.CombinePath(pm.GetProperty(DIR_LOGS), LOG_UPLOAD), localFile, closeLog);
						logLines.Clear();
						ctx.PushItem();  // push the saved log entry to outputs
					}
				}
			} catch (Exception e) {
				// Errors outside the per-file handling, such as a lock or listing failure, end the
				// whole run at once; the per-file errors are only reported after the lock is
				// released.
				logLines.Add(Util.ErrorToMessage(e));
				if (auto && pm.GetPropertyAsBoolean(EMAIL_ON_FAIL)) {
					SendEmail(ctx, "Automation Failure: Upload Failure.", "An attempt to upload files to " + pm.GetProperty(Base.PROFILE_NAME) + " failed: \r\n" + Util.ErrorToMessage(e));
				}
				throw new RSBException(op, "Error communicating with Server: " + Util.ErrorToMessage(e));  //$NON-NLS-1$
			} finally {
				try {
					// The lock is removed even when the run throws, so a failure does not block
					// later runs of the same path.
					if (lockFile != null && lockFile.Length > 0) {
						ThreadSafeChecker.DeleteLock(ctx, lockFile);
					}
				} catch (IOException e) {
					throw new RSBException(op, Util.ErrorToMessage(e));
				}
			}

			// Failures of single files do not stop the other files; they are reported together
			// here, after every file has been tried.
			if (!Util.IsNull(errors)) {
				if (auto && pm.GetPropertyAsBoolean(EMAIL_ON_FAIL)) {
					SendEmail(ctx, "Automation Failure: Upload Failure.", "An attempt to upload files to " + pm.GetProperty(Base.PROFILE_NAME) + " failed: \r\n" + errors);
				}
				throw new RSBException(op, "One or more files could not be transferred!\r\n\t" + errors);
			}
		}  //end Exec()

		private void logEvent(RSBContext ctx, string prefix, string connection, string filename, bool before, bool success, string errMessage) {
			try {
				// Events are fired only when an app prefix was given; any error while firing is
				// written to the log service and never stops the upload.
				if (prefix == null || prefix.Length == 0) return;

				var item = ctx.GetInputItem();
				item = ctx.CreateItem();
				item.SetAttr("Connection", connection);  //$NON-NLS-1$
				item.SetAttr("Filename", filename);  //$NON-NLS-1$
				if (before) {
					var es = (RSBEventService)ctx.GetService("event.service");
					if (es != null) {
						es.FireEventSync("~/" + prefix + "/events/BeforeUpload.rsb", item);  //$NON-NLS-1$ //$NON-NLS-2$
					} else {
						throw new RSBException("event", "Unable to load the event service.");  //$NON-NLS-1$
					}
				} else {
					// The after event carries SUCCESS or FAIL, and the error text only when one
					// was passed.
					item.SetAttr("Status", success ? "SUCCESS" : "FAIL");  //$NON-NLS-1$ //$NON-NLS-2$
					if (errMessage.Length > 0) {
						item.SetAttr("ErrorMessage", errMessage);  //$NON-NLS-1$
					}
					var es = (RSBEventService)ctx.GetService("event.service");
					if (es != null) {
						es.FireEventSync("~/" + prefix + "/events/AfterUpload.rsb", item);  //$NON-NLS-1$ //$NON-NLS-2$
					} else {
						throw new RSBException("event", "Unable to load the event service.");  //$NON-NLS-1$
					}
				}
			} catch(Exception e) {
				var logService = (RSBLogService)ctx.GetService("log.service");
				if (logService != null) {
					logService.LogError(e);
				}
			}
		}

		/** Returns true if the path resolves to the given directory or a location below it. */
		private static bool IsWithinDirectory(string baseDir, string path) {
			// Both paths are made absolute and end with a separator before comparing, so "/up"
			// does not match "/upload/x" and the base directory itself counts as inside; case is
			// ignored.
			string sep = Path.DirectorySeparatorChar.ToString();
			string root = Path.GetFullPath(Util.IsNull(baseDir) ? "." : baseDir);  //$NON-NLS-1$
			if (!root.EndsWith(sep)) root += sep;
			string full = Path.GetFullPath(path) + sep;
			return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		/** Returns true if the file exists and has not been modified for the given number of seconds. */
		private static bool IsFileStable(string file, int seconds) {
			var fi = new FileUtil(file);
			if (fi.Exists() && fi.IsFile()) {
				// The file counts as stable once its last modification time plus the given seconds
				// is no later than now.
				DateTime readyAt = Util.AddSeconds(new DateTime(TimeUtil.ToTicks(fi.LastModified())), seconds);
				if (readyAt.CompareTo(Util.Now()) <= 0) {
					return true;
				}
			}
			return false;
		}

		/** Returns true if we should attempt to resend it. */
		static Boolean ShouldAttempt(RSBContext ctx, string file, int maxFails, int retryInterval) {
			try {
				string failName = Util.GetFileName(ctx, file);
				// Files without the ".failed." marker are always attempted; for marked files the
				// fail count is read from the last extension, "a.csv.failed.3" giving 3.
				int index = failName.IndexOf(".failed.");  //$NON-NLS-1$
				if (index == -1) return true;
				int failCount = Util.ToInt(Util.GetExtension(failName).Substring(1), 1);
				// A maxFails of 0 disables the limit; with maxFails 3, "a.csv.failed.3" is never
				// attempted again.
				if (maxFails != 0 && failCount >= maxFails) return false;
				var fi = new FileUtil(file);
				if (fi.Exists() && fi.IsFile()) {
					DateTime retryAt = Util.AddSeconds(new DateTime(TimeUtil.ToTicks(fi.LastModified())), retryInterval);
					if (retryAt.CompareTo(Util.Now()) <= 0) {
						DateTime now = Util.Now();
						// Touching the file sets the start of the next retry interval to now, in
						// case this attempt fails as well.
						fi.SetLastModified(TimeUtil.ToMillis(now.Ticks));
						return true;
					}
				}
			} catch (Exception) {
			}
			// Reached when the interval has not yet passed, the file is gone, or any step above
			// threw.
			return false;
		}

		static string generateSourceFileName(RSBContext ctx, string file) {
			file = Util.GetFileName(ctx, file);
			int index = file.IndexOf(".failed.");  //$NON-NLS-1$
			if (index != -1) {
				return StrUtil.Substring(file, 0, index);
			}
			return file;
		}

		/** Mark the file as having failed, and return the current fail number. */
		public static int RenameFailedFile(RSBContext ctx, string fileName) {
			int failCount = 1;
			try {
				string failName = Util.GetFileName(ctx, fileName);
				int index = failName.IndexOf(".failed.");  //$NON-NLS-1$
				// The first failure appends ".failed.1"; later failures replace the numeric
				// extension, so "a.csv.failed.1" becomes "a.csv.failed.2".
				if (index == -1) {
					Util.RenameFile(fileName, Util.CombinePath(Util.GetDirectoryName(fileName), failName + ".failed.1"));
					return 1;
				}
				// increment existing fail count
				failCount = Util.ToInt(Util.GetExtension(fileName).Substring(1), 1);
				failCount++;
				Util.RenameFile(fileName, Util.CombinePath(Util.GetDirectoryName(fileName), Util.GetFileNameWithoutExtension(ctx, failName) + "." + failCount));
				return failCount;
			} catch (Exception e) {
				var logService = (RSBLogService)ctx.GetService("log.service");
				logService.LogError("Unable to mark a file as failed: " + Util.ErrorToMessage(e) + "\r\n\t" + fileName + " is unchanged.");  //$NON-NLS-1$ //$NON-NLS-2$ //$NON-NLS-3$ //$NON-NLS-4$
				return failCount;
			}
		}

		public void FireItem(RSBItem item) {
			// Stores a copy of each item that the upload operation reports, for Exec to read after
			// the call returns.
			var fireitem = rsbContext.CreateItem();
			fireitem.CopyFrom(item);
			files.Add(fireitem);
		}
	}
}
