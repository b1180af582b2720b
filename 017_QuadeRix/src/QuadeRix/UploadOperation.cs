/*
 * Uploads local outgoing files to a remote server by calling script operations whose names arrive
 * as inputs (connect, upload, rename, delete, list). Exec takes a lock on the outgoing path and
 * builds the file list from a single file or a directory scan. In sync mode it first lists the
 * remote directory through the FireItem callback and prunes files that are already current. Each
 * remaining file is then uploaded with before and after commands, events and an optional rename.
 * Per-file errors are collected in state.Name and thrown together only after the lock is released.
 */
using System;
using System.Globalization;
using System.IO;
using MelmeTro;
using MelmeTro.help.mft;

namespace QuadeRix {
	/// <summary>
	/// Script operation that also serves as its own callback, so remote listing and upload results
	/// flow back into state.Source through FireItem.
	/// </summary>
	internal class UploadOperation : TransferHelper, RSBCallback
	{
		/// <summary>
		/// Source label passed to every RSBException this operation throws.
		/// </summary>
		private string operationName;
		/// <summary>
		/// Per-file marker: empty for a file being attempted, ContinueOption for one skipped by the
		/// retry policy.
		/// </summary>
		private ObjectTable fileStates;
		private ObjectTable properties;
		/// <summary>
		/// Set at the start of Exec so FireItem can create items; FireItem cannot be used before
		/// Exec has run.
		/// </summary>
		private RSBContext currentContext;
		/// <summary>
		/// Shared scratch state: Name accumulates per-file error text, Value holds the op:prefix
		/// used to qualify attribute names, and Source collects items received by FireItem.
		/// </summary>
		private pg_RSBdefault_rst.KeywordEntry state;
		
		/// <summary>
		/// Returns the static rsb:info XML that declares the operation's description and accepted
		/// inputs.
		/// </summary>
		public string Info()
		{
			object info = "<rsb:info desc='Upload files to the remote server.'>" + "<ns prefix='app' name='http://www.rssbus.com/ns?AppOps/v1/'/>" + "<input name='isauto' desc='If true, automation is enabled.'/>" + "<input name='propmgr:*' desc='Property manager inputs.'/>" + "<input name='op:connect' desc='Operation to connect.'/>" + "<input name='op:upload' desc='Operation to upload.'/>" + "<input name='op:renamefile' desc='Operation to rename after upload.'/>" + "<input name='op:disconnect' desc='Operation to disconnect.'/>" + "<input name='op:filename' desc='The filename attr for the ops.'/>" + "<input name='op:remotepath' desc='The remote path attr for the upload operation.' />" + "<input name='op:file' desc='The file to upload, if this value is unset, operation will upload all files.'/>" + "<input name='op:log' desc='The log text attr for the upload operation.' />" + "<input name='op:synctimecheck' desc='The attr name of file last modified time for sync.'/>" + "<input name='op:syncsizecheck' desc='The attr name of file size for sync.'/>" + "<input name='op:prefix' desc='The prefix for the operation.'/>" + "<input name='appprefix' desc='The prefix for the app.'/>" + "</rsb:info>";
			return (string)info;
		}
		
		public void Exec(RSBContext context)
		{
			currentContext = context;
			OperationArgs args = new OperationArgs(context);
			// Debug mode controls whether failures are logged with the full exception text or only
			// the message.
			IsActive = args.uua(LogDebugKey, false);
			bool isAuto = FileUtils.ParseBool(context.GetInput(IsAutoKey), false);
			string appPrefix = context.GetInput("appprefix");
			state.Value = context.GetInput("op:prefix");
			string remotePath = args.q(RemotePathUploadKey);
			string tempPath = args.q(TempPathKey);
			string localPath = args.q(DirOutgoingKey);
			string tempExtension = args.q(TempExtensionKey);
			string fileName = context.GetInput("op:file");
			bool syncMode = false;
			string syncModel = args.q(SyncUploadModelKey);
			// Sync mode is on only when a sync model is given and it is not ModeNone; an empty
			// model leaves it off.
			if (!(syncModel.Length <= 0 || TextCodec.EqualsIgnoreCase(syncModel, ModeNone)))
			{
				syncMode = true;
			}
			bool recurse = FileUtils.ParseBool(args.q(RecurseSubDirectoriesKey), false);
			string listOperation = context.GetInput("op:listdirectory");
			string fileNameAttr = context.GetInput("op:filename");
			string syncTimeAttr = context.GetInput("op:synctimecheck");
			string syncSizeAttr = context.GetInput("op:syncsizecheck");
			state.Value = context.GetInput("op:prefix");
			// With op:file set, only that one file under the outgoing directory is considered, not
			// the whole directory.
			if (!FileUtils.IsNullOrEmpty(fileName))
			{
				localPath = FileUtils.CombineRelativePath(localPath, fileName);
			}
			string lockFile = "";
			try
			{
				try
				{
					lockFile = FileLockHelper.ReadLockedFile(context, args.q(DirLocksKey), localPath);
					// A null or empty result means no lock was obtained, which is logged as the
					// path already being sent; the method returns without uploading or throwing.
					if (!(lockFile != null && lockFile.Length != 0))
					{
						RSBLogService log = context.GetService("log.service") as RSBLogService;
						if (log != null)
						{
							log.Log("debug", "[" + localPath + "] is sending already, so skip.");
						}
						return;
					}
					UntypedList files = new UntypedList();
					FileInfoWrapper source = new FileInfoWrapper(localPath);
					bool singleFile = false;
					if (source.Exists())
					{
						if (source.IsFile())
						{
							files.Add(source.GetPath());
							singleFile = true;
						}
						else if (source.IsDirectory())
						{
							// A directory expands to its file list, including subdirectories when
							// recurse is true; a missing path leaves the list empty.
							files = SplitPaths(localPath, recurse) as UntypedList;
						}
					}
					UntypedList deleteList = new UntypedList();
					// Sync comparison runs only for directory uploads in sync mode; a single
					// explicit file is always uploaded.
					bool skipSync = singleFile || !syncMode;
					if (!skipSync)
					{
						args.uuW(context.GetInput("op:remotepath"), remotePath);
						UploadFile(args, context);
						long now = FlexibleDateTime.Create().GetTicks();
						long lastSync = 0L;
						// The listing operation reports each remote entry through FireItem, which
						// fills state.Source.
						context.Call(listOperation, args.y(), this, context.CreateItem(), null);
						// Remote attributes come back qualified by the prefix, for example prefix
						// "ftp" turns "filename" into "ftp:filename".
						if (!FileUtils.IsNullOrEmpty(state.Value))
						{
							fileNameAttr = state.Value + ":" + fileNameAttr;
						}
						if (!FileUtils.IsNullOrEmpty(syncTimeAttr) && !FileUtils.IsNullOrEmpty(state.Value))
						{
							syncTimeAttr = state.Value + ":" + syncTimeAttr;
						}
						if (!FileUtils.IsNullOrEmpty(syncSizeAttr) && !FileUtils.IsNullOrEmpty(state.Value))
						{
							syncSizeAttr = state.Value + ":" + syncSizeAttr;
						}
						if (!(FileUtils.IsNullOrEmpty(fileNameAttr) || FileUtils.IsNullOrEmpty(syncTimeAttr)))
						{
							// The time-based step needs both the file name and time attributes;
							// its return value becomes lastSync for the comparisons below, and it
							// stays 0 otherwise.
							lastSync = DeleteSentFiles(args, context, state.Source, fileNameAttr, syncTimeAttr, now);
						}
						for (int i = 0; i < state.Source.CountItems(); i++)
						{
							RSBItem remoteItem = (RSBItem)state.Source.PeekAt(i);
							string remoteFile = remoteItem.GetAttr(fileNameAttr);
							string modified = "";
							string size = "";
							if (!FileUtils.IsNullOrEmpty(syncTimeAttr))
							{
								modified = remoteItem.GetAttr(syncTimeAttr);
							}
							if (!FileUtils.IsNullOrEmpty(syncSizeAttr))
							{
								size = remoteItem.GetAttr(syncSizeAttr);
							}
							bool notFound = true;
							string relativePath = CombinePath(remoteFile, args.q(RemotePathUploadKey));
							string localFile = FileUtils.CombineRelativePath(args.q(DirOutgoingKey), relativePath);
							for (int j = 0; j < files.CountItems(); j++)
							{
								string candidate = files.PeekAt(j) as string;
								// Matching is by substring, and only the first local path
								// containing the mapped remote name is checked.
								if (candidate.Contains(localFile))
								{
									if (!IsDownloadDue(candidate, modified, size, false, lastSync))
									{
										// A local file that does not need sending under
										// IsDownloadDue is removed from the upload list; removing
										// is safe here because the inner loop breaks right after.
										files.RemoveIndex(j);
									}
									notFound = false;
									break;
								}
							}
							// In mirror mode, a remote file with no local match is queued for
							// deletion once all uploads have run.
							if (notFound && TextCodec.EqualsIgnoreCase(syncModel, ModeMirror))
							{
								deleteList.Add(remoteFile);
							}
						}
					}
					string logAttr = context.GetInput("op:log");
					// Example: with 5 files, an automatic max of 2 uploads 2, while a max of 0 or
					// 9 falls back to all 5; manual runs and sync mode always take every file.
					int maxFiles = isAuto ? args.v(MaxFilesToUploadKey) : files.CountItems();
					if (syncMode || maxFiles < 1 || maxFiles > files.CountItems())
					{
						maxFiles = files.CountItems();
					}
					for (int i = 0; i < maxFiles; i++)
					{
						bool failed = false;
						string file = files.PeekAt(i) as string;
						// Files modified within the last 10 seconds are skipped for this run, and
						// they get no transfer log entry or pushed item.
						if (!IsFileStable(file, 10))
						{
							continue;
						}
						// The retry interval is configured in minutes and converted to seconds
						// here.
						if (isAuto && !CanRetry(context, file, args.v(MaxAttemptsKey), args.v(RetryIntervalKey) * 60))
						{
							fileStates.Set(file, ContinueOption);
							continue;
						}
						fileStates.Set(file, "");
						try
						{
							try
							{
								string sourceName = GetOriginalFileName(context, file);
								properties.Set("SOURCEFILENAME", sourceName);
								string uploadPath = remotePath;
								string uploadName = sourceName;
								// A temp path or extension makes the upload go to a staging name
								// first; for example "tmp" becomes ".tmp", so "a.csv" is sent as
								// "a.csv.tmp".
								if (!FileUtils.IsNullOrEmpty(tempPath))
								{
									uploadPath = tempPath;
								}
								if (!FileUtils.IsNullOrEmpty(tempExtension))
								{
									if (!tempExtension.Contains("."))
									{
										tempExtension = "." + tempExtension;
									}
									uploadName = uploadName + tempExtension;
								}
								LogMessage("Uploading " + sourceName + " ...");
								// Clearing the collected items means PeekAt(0) below reads the
								// upload operation's own result rather than leftover listing
								// items.
								state.Source.Clear();
								args.uuW(LocalFileKey, file);
								args.uuW(context.GetInput("op:filename"), uploadName);
								if (recurse)
								{
									string outgoingPrefix = args.q(DirOutgoingKey) + FileInfoWrapper.d;
									// The relative subdirectory is derived from the file path and
									// the outgoing prefix; when the file name itself contains that
									// result, nothing is appended to the remote path.
									string subDirectory = FileUtils.FirstNonEmpty(file, outgoingPrefix, "");
									string name = FileUtils.GetFileName3(context, file);
									if (name.Contains(subDirectory))
									{
										subDirectory = "";
									}
									else
									{
										subDirectory = FileUtils.FirstNonEmpty(subDirectory, FileInfoWrapper.d + name, "");
									}
									args.uuW(context.GetInput("op:remotepath"), FileUtils.CombineRelativePath(uploadPath, subDirectory));
								}
								else
								{
									args.uuW(context.GetInput("op:remotepath"), uploadPath);
								}
								RunProcess(context, args.q(CmdBeforeSendKey), args.q("CmdBeforeSendArgs"), args);
								FireUploadEvent(context, appPrefix, args.q(ProfileNameKey), file, true, true, "");
								context.Call(context.GetInput("op:upload"), args.y(), this, context.CreateItem(), null);
								if (!FileUtils.IsNullOrEmpty(logAttr))
								{
									LogMessage(((RSBItem)state.Source.PeekAt(0)).GetAttr(logAttr));
								}
								LogMessage(sourceName + " uploaded successfully.");
								string renameOperation = context.GetInput("op:renamefile");
								if (renameOperation != null && renameOperation.Length > 0)
								{
									RSBItem renameItem = context.CreateItem();
									renameItem.SetAttr(context.GetInput("op:filename"), uploadName);
									// A staging directory gets a new name under remotePath; in the
									// same directory, a new name is set only when uploadName does
									// not contain sourceName.
									if (!uploadPath.Contains(remotePath))
									{
										renameItem.SetAttr("new" + context.GetInput("op:filename"), FileUtils.CombineRelativePath(remotePath, sourceName));
									}
									else if (!uploadName.Contains(sourceName))
									{
										renameItem.SetAttr("new" + context.GetInput("op:filename"), sourceName);
									}
									context.Call(renameOperation, renameItem, null, context.CreateItem(), null);
								}
								RunProcess(context, args.q(CmdAfterSendKey), args.q("CmdAfterSendArgs"), args);
								FireUploadEvent(context, appPrefix, args.q(ProfileNameKey), file, false, true, "");
								// Outside sync mode, a sent file is handed on together with its
								// target path under the sent directory; in sync mode it stays in
								// place so later comparisons can see it.
								if (!syncMode)
								{
									string sentFile = FileUtils.FirstNonEmpty(file, args.q(DirOutgoingKey), args.q(DirSentKey));
									sentFile = FileUtils.NormalizePath(sentFile);
									MarkFailed(context, file, sentFile);
								}
							}
							catch (Exception ex)
							{
								failed = true;
								FireUploadEvent(context, appPrefix, args.q(ProfileNameKey), file, false, false, FileUtils.ExceptionMessage(ex));
								RunProcess(context, args.q(CmdAfterSendFailureKey), args.q(CmdAfterSendFailureArgsKey), args);
								if (IsActive)
								{
									LogMessage(FileUtils.ExceptionMessage(ex) + FileUtils.ExceptionText(ex));
								}
								else
								{
									LogMessage(FileUtils.ExceptionMessage(ex));
								}
								if (isAuto)
								{
									IncrementFailCount(context, file);
								}
								// The error is recorded and the loop moves on to the next file;
								// the combined text is thrown at the end of Exec.
								state.Name = string.Concat(new string[] { state.Name, "Error uploading file ", file, "\r\n\t", FileUtils.ExceptionMessage(ex), "\r\n" });
							}
						}
						finally
						{
							// Runs for every attempted file, whether it succeeded or failed: it
							// writes the transfer log, starts a new log buffer for the next file
							// and pushes one output item.
							OpenTransferLog(context, LogSink, FileUtils.CombineRelativePath(args.q(DirLogsKey), SentStatus), file, args.q(DirOutgoingKey), failed);
							LogSink = new System.Text.StringBuilder();
							context.PushItem();
						}
					}
					for (int i = 0; i < deleteList.CountItems(); i++)
					{
						args.uuW(context.GetInput("op:filename"), deleteList.PeekAt(i) as string);
						// Deletes are sent with no callback or result item, after all uploads have
						// finished.
						context.Call(context.GetInput("op:delete"), args.y(), null, null, null);
					}
				}
				catch (Exception ex)
				{
					LogMessage(FileUtils.ExceptionMessage(ex));
					// Errors outside the per-file handling, such as lock or listing failures, are
					// wrapped with the operation name.
					throw new RSBException(operationName, "Error communicating with Server: " + FileUtils.ExceptionMessage(ex));
				}
			}
			finally
			{
				try
				{
					// The lock is released whenever one was obtained, including after an
					// exception; a failing release replaces any exception already in flight.
					if (lockFile != null && lockFile.Length > 0)
					{
						FileLockHelper.ReleaseLock(context, lockFile);
					}
				}
				catch (IOException ex)
				{
					throw new RSBException(operationName, FileUtils.ExceptionMessage(ex));
				}
			}
			// Per-file failures are thrown only after the lock is released.
			if (!FileUtils.IsNullOrEmpty(state.Name))
			{
				throw new RSBException(operationName, "One or more files could not be transferred!\r\n\t" + state.Name);
			}
		}
		
		/// <summary>
		/// Raises BeforeUpload or AfterUpload event scripts under the app prefix; with no prefix it
		/// does nothing.
		/// </summary>
		private void FireUploadEvent(RSBContext context, string appPrefix, string connection, string fileName, bool before, bool success, string errorMessage)
		{
			try
			{
				if (appPrefix == null || appPrefix.Length == 0)
				{
					return;
				}
				RSBItem item = context.CreateItem();
				item.SetAttr("Connection", connection);
				item.SetAttr("Filename", fileName);
				if (before)
				{
					RSBEventService events = context.GetService("event.service") as RSBEventService;
					if (events == null)
					{
						throw new RSBException("event", "Unable to load the event service.");
					}
					events.FireEventSync("~/" + appPrefix + "/events/BeforeUpload.rsb", item);
				}
				else
				{
					item.SetAttr("Status", success ? "SUCCESS" : "FAIL");
					// ErrorMessage is added only for a non-empty message, so successful uploads
					// carry Status alone.
					if (errorMessage.Length > 0)
					{
						item.SetAttr("ErrorMessage", errorMessage);
					}
					RSBEventService events = context.GetService("event.service") as RSBEventService;
					if (events == null)
					{
						throw new RSBException("event", "Unable to load the event service.");
					}
					events.FireEventSync("~/" + appPrefix + "/events/AfterUpload.rsb", item);
				}
			}
			catch (Exception ex)
			{
				RSBLogService log = context.GetService("log.service") as RSBLogService;
				if (log != null)
				{
					log.LogError(ex);
				}
			}
		}
		
		/// <summary>
		/// True only when the path is an existing file whose last-modified time plus the given
		/// seconds is not later than now in UTC; for example, a file modified at 12:00:00 becomes
		/// ready at 12:00:10.
		/// </summary>
		private static bool IsFileStable(string path, int seconds)
		{
			FileInfoWrapper info = new FileInfoWrapper(path);
			if (info.Exists() && info.IsFile())
			{
				DateTime ready = FileUtils.AddSeconds(new DateTime(UnixTime.FromUnixMillis(info.GetLastModified())), seconds);
				if (ready.CompareTo(FileUtils.GetUtcNow()) <= 0)
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Files without a ".failed." marker may always be retried; marked files are limited by
		/// maxAttempts, where 0 means unlimited, and by the retry interval.
		/// </summary>
		private static bool CanRetry(RSBContext context, string path, int maxAttempts, int intervalSeconds)
		{
			try
			{
				string name = FileUtils.GetFileName3(context, path);
				int index = name.IndexOf(".failed.");
				if (index == -1)
				{
					return true;
				}
				int attempts = FileUtils.ParseIntOrDefault(FileUtils.ToStringOrEmpty(name).Substring(1), 1);
				if (!(maxAttempts == 0 || attempts < maxAttempts))
				{
					return false;
				}
				FileInfoWrapper info = new FileInfoWrapper(path);
				if (info.Exists() && info.IsFile())
				{
					DateTime nextAttempt = FileUtils.AddSeconds(new DateTime(UnixTime.FromUnixMillis(info.GetLastModified())), intervalSeconds);
					if (nextAttempt.CompareTo(FileUtils.GetUtcNow()) <= 0)
					{
						DateTime now = FileUtils.GetUtcNow();
						// Touching the file restarts its interval, so the next retry waits another
						// full period.
						info.SetLastModified(UnixTime.ToUnixMillis(now.Ticks));
						return true;
					}
				}
			}
			catch (Exception)
			{
			}
			return false;
		}
		
		/// <summary>
		/// Strips a failure marker from the name, for example "data.csv.failed.2" gives "data.csv",
		/// so the remote name matches the original file.
		/// </summary>
		private static string GetOriginalFileName(RSBContext context, string path)
		{
			path = FileUtils.GetFileName3(context, path);
			int index = path.IndexOf(".failed.");
			return (index != -1) ? TextCodec.Substring(path, 0, index) : path;
		}
		
		/// <summary>
		/// A first failure copies the file to name + ".failed.1" and returns 1; a file that already
		/// has a marker gets a higher number appended.
		/// </summary>
		public static int IncrementFailCount(RSBContext context, string path)
		{
			int count = 1;
			try
			{
				string name = FileUtils.GetFileName3(context, path);
				int index = name.IndexOf(".failed.");
				if (index == -1)
				{
					FileUtils.CopyFileIfNewer(path, FileUtils.CombineRelativePath(FileUtils.NormalizePath(path), name + ".failed.1"));
					return 1;
				}
				count = FileUtils.ParseIntOrDefault(FileUtils.ToStringOrEmpty(path).Substring(1), 1);
				count++;
				FileUtils.CopyFileIfNewer(path, FileUtils.CombineRelativePath(FileUtils.NormalizePath(path), string.Concat(FileUtils.GetFileNameWithoutExtension(context, name), ".", count)));
				return count;
			}
			catch (Exception ex)
			{
				RSBLogService log = (RSBLogService)context.GetService("log.service");
				string[] message = new string[5];
				message[0] = "Unable to mark a file as failed: ";
				message[1] = FileUtils.ExceptionMessage(ex);
				message[2] = "\r\n\t";
				message[3] = path;
				message[4] = " is unchanged.";
				log.LogError(string.Concat(message));
				return count;
			}
		}
		
		/// <summary>
		/// Callback for context.Call; it stores a copy made from the current context rather than
		/// the passed item.
		/// </summary>
		public void FireItem(RSBItem item)
		{
			RSBItem copy = currentContext.CreateItem();
			copy.CopyFrom(item);
			state.Source.Add(copy);
		}
		
		/// <summary>
		/// Starts with empty error text, an empty prefix and an empty result list.
		/// </summary>
		public UploadOperation()
		{
			state.Name = "";
			operationName = "Upload";
			state.Value = "";
			fileStates = new ObjectTable();
			properties = new ObjectTable();
			state.Source = new UntypedList();
			currentContext = null;
		}
		
		/// <summary>
		/// Forwards the store handle and flags to CertCloseStore; the last two parameters are
		/// unused.
		/// </summary>
		internal static bool CloseCertStore(IntPtr store, int flags, int h, short t)
		{
			return nsoftware.Sys.Internal.Public.WinSSL.CertCloseStore(store, flags);
		}
	}
}


namespace MelmeTro.core {
	/// <summary>
	/// Script operation that closes the kept-alive HTTP connections matching a connection id.
	/// </summary>
	internal class CloseHttpConnection : RSBOperation
	{
		/// <summary>
		/// Declares one required input, connectionid.
		/// </summary>
		public string Info()
		{
			object info = "<rsb:info desc='Close the alive http connections.'><input name='connectionid' desc='The connection id.' required='true' /></rsb:info>";
			return info as string;
		}
		
		public void Exec(RSBContext context)
		{
			// Passes the id to RssHttpClient.ReleaseConnectionsByPrefix.
			QuadeRix.RssHttpClient.ReleaseConnectionsByPrefix(context.GetInput("connectionid"));
		}
		
		public CloseHttpConnection()
		{
		}
		
		/// <summary>
		/// Casts value and format with as; a type other than string gives null, and ParseExact then
		/// throws ArgumentNullException; the two char parameters are unused.
		/// </summary>
		internal static DateTime ParseDate<T0, T1, T2>(T1 value, T0 format, T2 provider, DateTimeStyles styles, char e, char f) where T0 : class where T1 : class where T2 : IFormatProvider
		{
			return DateTime.ParseExact(value as string, format as string, provider, styles);
		}
	}
}
