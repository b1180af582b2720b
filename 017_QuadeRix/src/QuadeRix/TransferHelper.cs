/*
 * Gives file transfer operations shared helpers and the names of their settings. It reads
 * data-directory and task XML files into items, moves failed files aside and writes transfer logs.
 * It also runs commands around transfers, decides whether a remote file needs downloading and
 * handles an empty marker file on the remote side. Command text passes through ExpandTokens or
 * ExpandNameTokens, which substitute %token% values through QuoteIfNeeded and end with
 * ExpandDateFormat. Instance methods share LogSink, and the marker methods call whatever
 * operations the op:upload and op:delete inputs name.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;
using MelmeTro;

namespace QuadeRix{
	internal class TransferHelper{
		public const string AppNamespaceXml = "<ns prefix='app' name='http://www.melmetro.com/ns?AppOps/v1/'/>";
		public const string DataDirKey = "DataDir";
		public const string CmdAfterRecvKey = "CmdAfterRecv";
		public const string CmdAfterRecvArgsKey = "CmdAfterRecvArgs";
		public const string CmdAfterRecvFailureKey = "CmdAfterRecvFailure";
		public const string CmdAfterRecvFailureArgsKey = "CmdAfterRecvfailureArgs";
		public const string CmdAfterSendKey = "CmdAfterSend";
		public const string CmdAfterSendArgsKey = "CmdAfterSendArgs";
		public const string CmdAfterSendFailureKey = "CmdAfterSendfailure";
		public const string CmdAfterSendFailureArgsKey = "CmdAfterSendfailureArgs";
		public const string CmdBeforeSendKey = "CmdBeforeSend";
		public const string CmdBeforeSendArgsKey = "CmdBeforeSendArgs";
		public const string ContinueOption = "continue";
		public const string DeleteOption = "Delete";
		public const string FileMaskKey = "FileMask";
		public const string DirIncomingKey = "DirIncoming";
		public const string OverwriteDownloadKey = "OverwriteDownload";
		public const string RemotePathDownloadKey = "RemotePathDownload";
		public const string TempDownloadExtensionKey = "TempDownloadExtension";
		public const string TempDownloadPathKey = "TempDownloadPath";
		public const string DirLocksKey = "DirLocks";
		public const string DirSentKey = "DirSent";
		public const string DirLogsKey = "DirLogs";
		public const string IsAutoKey = "IsAuto";
		public const string LastPollKey = "LastPoll";
		public const string LocalFileKey = "LocalFile";
		public const string LocalFileSchemeKey = "LocalFileScheme";
		public const string MaxAttemptsKey = "MaxAttempts";
		public const string PollIntervalKey = "PollInterval";
		public const string ProfileNameKey = "ProfileName";
		public const string RetryIntervalKey = "RetryInterval";
		public const string DirOutgoingKey = "DirOutgoing";
		public const string RemotePathUploadKey = "RemotePathUpload";
		public const string TempExtensionKey = "TempExtension";
		public const string TempPathKey = "TempPath";
		public const string MaxFilesToUploadKey = "MaxFilesToUpload";
		public const string OrgnameKey = "Orgname";
		public const string HostKey = "Host";
		public const string LogDebugKey = "LogDebug";
		public const string SyncDownloadModelKey = "SyncDownloadModel";
		public const string SyncUploadModelKey = "SyncUploadModel";
		public const string RecurseSubDirectoriesKey = "RecurseSubDirectories";
		/// <summary>
		/// Stamp used for log file names in OpenTransferLog, running from the year down to
		/// ten-thousandths of a second.
		/// </summary>
		public const string TimestampFormat = "yyyy-MM-dd-HH-mm-ss-ffff";
		public const string SentStatus = "Sent";
		public const string ReceivedStatus = "Received";
		public const string EmptyString = "";
		public const string ModeNone = "none";
		public const string ModeNormal = "normal";
		public const string ModeMirror = "mirror";
		public const string MelmetroExtension = ".melmetro";
		internal ObjectTable Lookup;
		internal UntypedList Items;
		internal string ProfileKey;
		internal RSBItem ActiveItem;
		protected internal void LogMessage(string message){
			// Each entry is the current time in sortable "s" format inside brackets, then the
			// message and FileUtils.ValueSeparator, appended to LogSink.
			this.LogSink.Append(String.Concat(new string[]{"[", FlexibleDateTime.Create().FormatWith("s"), "] ", message, FileUtils.ValueSeparator}));
		}
		public void SetWarningOutput(RSBContext context, string warning){
			context.SetOutput("warning#", warning);
		}
		public RSBItem BuildDataDirItem(RSBContext context, string name, string path){
			RSBItem item;
			item = context.CreateItem() as RSBItem;
			string text;
			// The file is read whole and decoded as UTF-8 before parsing; datadir holds the
			// normalized path, not the file's contents.
			text = FileUtils.BytesToUtf8(FileUtils.ReadAllBytes(context, path));
			item.SetAttr("datadir", FileUtils.NormalizePath(path));
			RssXmlNavigator navigator;
			navigator = new RssXmlNavigator(context, text);
			navigator.SetCurrentPath("/");
			ObjectTable counts;
			counts = new ObjectTable();
			int count;
			count = navigator.GetCount();
			// The children of the first root element are read in order by 1-based index, with the
			// count taken at the root.
			for (int index = 1; index <= count; index++)
			{
				navigator.SetCurrentPath("/[1]/[" + index + "]");
				string attrName;
				attrName = navigator.GetCurrentName();
				string attrValue;
				attrValue = navigator.GetCurrentText();
				int position;
				position = 0;
				// Repeated element names are stored at rising positions: two Host children set
				// Host at 0 and then at 1, and counts keeps the last position used for each name.
				if (counts.ContainsKey(attrName))
				{
					position = (int)counts.Get(attrName) + 1;
				}
				item.SetAttr(attrName, attrValue, position);
				counts.Set(attrName, position);
			}
			return item;
		}
		public static ObjectTable LoadItemMap(RSBContext context, string xpath, string path){
			string text;
			text = FileUtils.BytesToUtf8(FileUtils.ReadAllBytes(context, path));
			RssXmlNavigator navigator;
			navigator = new RssXmlNavigator(context, text);
			ObjectTable map;
			map = new ObjectTable();
			// When the xpath is absent, the map comes back empty instead of failing.
			if (navigator.HasXPathFilter(xpath))
			{
				navigator.SetCurrentPath(xpath);
				int count;
				count = navigator.GetCount();
				for (int index = 1; index <= count; index++)
				{
					string itemPath;
					// Each child is addressed by 1-based index; xpath "/tasks" gives
					// "/tasks/[1]/". Its XML is parsed into a ScheduledTask2 stored under the
					// element name.
					itemPath = String.Concat(new object[]{xpath, "/[", index, "]/"});
					navigator.SetCurrentPath(itemPath);
					string itemName;
					itemName = navigator.GetCurrentName();
					ScheduledTask2 task;
					task = new ScheduledTask2();
					task.ParseXml(context, navigator.GetXml(itemPath));
					map.Set(itemName, task);
				}
			}
			return map;
		}
		public static void MarkFailed(RSBContext context, string fileName, string failedDir){
			// The failed directory is created first so the copy below has a target folder.
			FileUtils.CreateDirectory(context, failedDir);
			string target;
			// A ".failed." suffix is cut off, so "a.txt.failed.2" is copied as "a.txt". IndexOf
			// must be above 0, so a name starting with ".failed." is kept whole.
			target = (fileName.IndexOf(".failed.") > 0) ? TextCodec.Substring(fileName, 0, fileName.IndexOf(".failed.")) : fileName;
			target = FileUtils.ResolveTemplatePath(context, target, failedDir);
			FileUtils.CopyFileIfNewer(fileName, target);
		}
		public static void OpenTransferLog(RSBContext context, System.Text.StringBuilder log, string logDir, string fileName, string prefix, bool isError){
			try{
				string logName = FileUtils.DateToFormattedString(FileUtils.GetUtcNow(), TransferHelper.TimestampFormat);
				// An empty file name falls back to prefix, then to the empty string.
				fileName = FileUtils.FirstNonEmpty(fileName, prefix, "");
				string separator = Path.DirectorySeparatorChar.ToString();
				// A file name that is only the separator becomes empty before it is reported as
				// realfilename.
				if (fileName == separator)
				{
					fileName = TextCodec.TailOfString(fileName, 1);
				}
				context.SetOutput("realfilename#", fileName);
				// For building the log name, an empty file name is replaced by the separator.
				fileName = FileUtils.FirstNonEmpty(fileName, separator, ".");
				logName = logName.Replace(".", fileName);
				// Error logs end in .err and the others in .log, placed under logDir.
				logName = logName + (isError ? ".err" : ".log");
				logName = FileUtils.CombineRelativePath(logDir, logName);
				StreamWriter writer = new StreamWriter(((RSBFileService)FileUtils.GetFileService(context)).Open(logName, "w", true), RsaKeyBase2.GetEncoding(623, 'ȝ'));
				// The finally block disposes the writer, closing the file even if Write throws.
				try{
					writer.Write(log.ToString());
				}
				finally{
					if (writer != null)
					{
						((IDisposable)writer).Dispose();
					}
				}
				// logfile is reported only after a successful write. Any failure in this method
				// goes to the log service instead of being thrown, so logging cannot fail the
				// transfer.
				context.SetOutput("logfile#", logName);
			} catch(Exception exc){
				(((RSBLogService)context.GetService("log.service"))).LogError("Unable to create a log for file transfer: " + FileUtils.ExceptionMessage(exc));
			}
		}
		public static void RunProcess(RSBContext context, string command, string arguments, OperationArgs args){
			// Tokens are expanded before the command is checked, so expansion runs even when no
			// command is set.
			arguments = ExpandTokens(arguments, args, context);
			if(!FileUtils.IsNullOrEmpty(command))
			{
				try{
					Process process;
					process = new Process();
					process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					FileInfo commandFile;
					commandFile = new FileInfo(command);
					// The command runs from its own folder; a bare command name resolves against
					// the current directory through FileInfo.
					process.StartInfo.WorkingDirectory = commandFile.Directory.FullName;
					if(!((arguments == null || arguments == "")))
					{
						process.StartInfo.Arguments = arguments;
					}
					process.StartInfo.CreateNoWindow = true;
					process.StartInfo.FileName = command;
					process.StartInfo.UseShellExecute = false;
					// Start returns without waiting for the process to end, and its exit code is
					// not looked at.
					process.Start();
				} catch(Exception exc){
					// Any start failure is rethrown as a plain Exception naming the command and
					// the original message.
					throw new Exception(FileUtils.TrimJoin("{0} could not be run: {1}", new string[]{command, FileUtils.ExceptionMessage(exc)}));
				}
			}
		}
		public static string ExpandTokens(string text, OperationArgs args, RSBContext context){
			string return_v;
			if(FileUtils.IsNullOrEmpty(text))
			{
				return_v = text;
			}
			else{
				// Each token is substituted through ReplaceFirst with a value passed through
				// QuoteIfNeeded; a %dateformat:...% token is handled last.
				text = FileUtils.ReplaceFirst(text, "%host%", QuoteIfNeeded(args.q(TransferHelper.HostKey)));
				text = FileUtils.ReplaceFirst(text, "%filename%", QuoteIfNeeded(args.q(context.GetInput("op:filename"))));
				text = FileUtils.ReplaceFirst(text, "%connection%", QuoteIfNeeded(args.q(TransferHelper.OrgnameKey)));
				// %shortdate% and %longdate% both take the current UTC time.
				text = FileUtils.ReplaceFirst(text, "%shortdate%", QuoteIfNeeded(FileUtils.DateToIsoString(FileUtils.GetUtcNow())));
				text = FileUtils.ReplaceFirst(text, "%longdate%", QuoteIfNeeded(FileUtils.DateToLongString(FileUtils.GetUtcNow())));
				return_v = ExpandDateFormat(text);
			}
			return return_v;
		}
		public static string ExpandNameTokens(string text, string fileName, RSBContext context){
			string return_v;
			if(FileUtils.IsNullOrEmpty(text))
			{
				return_v = text;
			}
			else{
				text = FileUtils.ReplaceFirst(text, "%name%", QuoteIfNeeded(FileUtils.GetFileNameWithoutExtension(context, fileName)));
				text = FileUtils.ReplaceFirst(text, "%ext%", QuoteIfNeeded(FileUtils.ToStringOrEmpty(fileName)));
				return_v = ExpandDateFormat(text);
			}
			return return_v;
		}
		protected internal static string ExpandDateFormat(string text){
			Regex regex;
			// The capture is greedy and runs to the last '%' in the text;
			// "log_%dateformat:yyyyMMdd%.txt" captures "yyyyMMdd".
			regex = new Regex(@"%dateformat:(.+)%");
			Match match;
			match = regex.Match(text);
			string return_v;
			if(match.Success)
			{
				// Only the first match is formatted, but String.Replace swaps every copy of that
				// exact matched text.
				return_v = text.Replace(match.Value, FileUtils.FormatDate(OpmlReader.GetTimestamp(298, 300), match.Groups[1].Value));
			}
			else{
				return_v = text;
			}
			return return_v;
		}
		static string QuoteIfNeeded(string value){
			string return_v;
			if(value == null)
			{
				value = "";
			}
			// Null, empty, or values with a space, '<' or '>' are wrapped in double quotes: my
			// file becomes "my file", and null becomes a bare pair of quotes.
			if(value.IndexOf(" ") >= 0 || value.IndexOf("<") >= 0 || value.IndexOf(">") >= 0 || value.Length == 0)
			{
				value = "\"" + value + "\"";
			}
			return_v = value;
			return return_v;
		}
		protected internal bool IsDownloadDue(string localPath, string remoteDate, string remoteSize, bool newerOnly, long offset){
			// With newerOnly set, a missing local file is due before any dates are compared.
			if(newerOnly && !FileUtils.FileExists(localPath))
			{
				return true;
			}
			if(!FileUtils.IsNullOrEmpty(remoteDate))
			{
				FlexibleDateTime remoteTime;
				remoteTime = FlexibleDateTime.ParseWithDefaultCulture(remoteDate, false);
				DateTime localTime = File.GetLastWriteTime(localPath);
				long localTicks;
				// offset shifts the local time before the comparison. Local ticks of 1000 with an
				// offset of 50 become 1050, which is due against a remote 1100 when newerOnly is
				// set, because the local copy is older.
				localTicks = localTime.Ticks + offset;
				long remoteTicks;
				remoteTicks = remoteTime.GetTicks();
				if(newerOnly)
				{
					if(localTicks < remoteTicks)
					{
						return true;
					}
				}
				else{
					// Without newerOnly the test is reversed: the file is due when the local copy
					// is newer than the remote one.
					if(localTicks > remoteTicks)
					{
						return true;
					}
				}
			}
			if(!FileUtils.IsNullOrEmpty(remoteSize))
			{
				// A size that does not parse counts as 0, so it differs from any non-empty local
				// file and makes the download due.
				if(FileUtils.ParseFloatOrDefault(remoteSize, 0f) != FileUtils.GetFileSizeSafe(localPath))
				{
					return true;
				}
			}
			// Reached only when neither the date test nor the size test fired.
			return false;
		}
		protected internal void UploadFile(OperationArgs args, RSBContext context){
			// Marker upload: an empty ".melmetro" file is written to the data directory, uploaded,
			// then removed locally, and any stale copy is cleared first so the upload starts from
			// an empty file.
			args.uuW(context.GetInput("op:filename"), TransferHelper.MelmetroExtension);
			string markerPath;
			// The marker sits in the DataDir folder, and its name is the extension alone.
			markerPath = FileUtils.CombineRelativePath(args.q(TransferHelper.DataDirKey), TransferHelper.MelmetroExtension);
			if(FileUtils.FileExists(markerPath))
			{
				FileUtils.DeleteDirectory(markerPath);
			}
			FileUtils.WriteText(context, "", markerPath);
			args.uuW(TransferHelper.LocalFileKey, markerPath);
			// The upload runs as the operation named by op:upload, with the arguments set just
			// above.
			context.Call(context.GetInput("op:upload"), args.y());
			FileUtils.DeleteDirectory(markerPath);
		}
		/// <summary>
		/// Deletes only the first ".melmetro" marker found in items, removes it from the list and
		/// returns its time minus offset; returns 0 when none is found.
		/// </summary>
		protected internal long DeleteSentFiles(OperationArgs args, RSBContext context, UntypedList items, string pathAttr, string dateAttr, long offset){
			// The loop returns at the first marker, so removing item i never shifts an index still
			// to be visited.
			for(int i = 0; i < items.CountItems(); i++)
			{
				string path;
				path = ((RSBItem)items.PeekAt(i)).GetAttr(pathAttr);
				string fileName;
				fileName = FileUtils.GetFileName3(context, path);
				// A file counts as a marker only when its whole name equals the extension; a name
				// with anything before the extension does not match.
				if(fileName == TransferHelper.MelmetroExtension)
				{
					string dateText;
					dateText = ((RSBItem)items.PeekAt(i)).GetAttr(dateAttr);
					long ticks;
					ticks = FlexibleDateTime.ParseWithDefaultCulture(dateText, false).GetTicks();
					args.uuW(context.GetInput("op:filename"), path);
					context.Call(context.GetInput("op:delete"), args.y());
					items.RemoveIndex(i);
					// A marker dated at 5000 ticks with an offset of 200 returns 4800.
					return ticks - offset;
				}
			}
			return 0L;
		}
		protected internal UntypedList SplitPaths(string directory, bool recursive){
			UntypedList result;
			result = new UntypedList();
			string[] values;
			// Only the files of this directory are listed here, and Directory.GetFiles throws if
			// the directory does not exist.
			values = Directory.GetFiles(directory);
			for(int i = 0; i < values.Length; i++)
			{
				if(FileModeCheck.l(values[i], 856, 851))
				{
					result.Add(values[i]);
				}
			}
			if(recursive)
			{
				string[] values2;
				values2 = Directory.GetDirectories(directory);
				for(int i = 0; i < values2.Length; i++)
				{
					// Subdirectory results come after the directory's own files, depth first.
					result.AppendAll(this.SplitPaths(values2[i], recursive));
				}
			}
			return result;
		}
		protected internal string CombinePath(string path, string prefix){
			string return_v;
			if(!FileUtils.IsNullOrEmpty(prefix))
			{
				// String.Replace drops every occurrence of prefix, not just a leading one; prefix
				// "/in" turns "/in/a/b.txt" into "/a/b.txt".
				path = path.Replace(prefix, "");
			}
			if(path == "/" || path == "\\")
			{
				// A path left as a single slash becomes empty.
				path = TextCodec.TailOfString(path, 1);
			}
			// Both kinds of slash become the platform separator, so "/a/b.txt" becomes "\a\b.txt"
			// on Windows.
			path = path.Replace("/", Path.DirectorySeparatorChar.ToString());
			path = path.Replace("\\", Path.DirectorySeparatorChar.ToString());
			return_v = path;
			return return_v;
		}
		public string TasksFolder = "Tasks";
		public string SettingsFolder = "Settings";
		public bool IsActive = false;
		/// <summary>
		/// Filled by LogMessage; OpenTransferLog writes whichever StringBuilder it is handed.
		/// </summary>
		protected internal System.Text.StringBuilder LogSink = new System.Text.StringBuilder();
		protected internal static char[] KeyChars = new char[]{'K', 'E', 'Y', '_', 'P', 'L', 'A', 'C', 'E', 'H', 'O', 'L', 'D', 'E', 'R'};
	}
}
