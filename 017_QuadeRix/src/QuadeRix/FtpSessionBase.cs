using System;
using System.Collections;
using MelmeTro;

namespace QuadeRix {
	/// <summary>
	/// Base of the FTP port operations (FtpportOps): reads the port and profile settings, runs the
	/// operation on a ConnectionFacade2 session and keeps the session log. The directory entries
	/// of a listing arrive through IConnectionSink.AddFileEntry and are collected in FileList.
	/// </summary>
	public abstract class FtpSessionBase : IConnectionSink {
		protected internal string CommandName;
		protected internal string DisplayName;
		protected internal string RemoteFile;
		protected internal string PortId;
		protected internal bool UsesOwnOutput;
		protected internal bool IsListing;
		protected internal bool IsPortActive;
		protected internal bool IsAuto;
		protected internal bool IsFreeVersion;
		protected internal bool ExtraFlag;
		protected internal string ExtraText;
		protected internal long ByteCount;
		protected internal UntypedList FileList;
		protected internal ObjectTable UploadResults;
		protected internal ObjectTable Macros;
		protected internal FtpPort Settings;
		protected internal ConnectionProfile SslConfig;
		protected internal ConnectionFacade2 Client;
		protected internal RSBContext Context;
		protected internal TypedList<string> LogFiles;
		private ItemEventArgs.Snapshot logState;
		private string timeProbeFileName;
		private SslCertificateCommand sslOutputs = new SslCertificateCommand();

		protected internal abstract void RunOperation();

		protected internal virtual void OpenLog() {}

		protected internal virtual void WriteCustomOutput() {
			throw FtpHelper.CreateException(CommandName, "Unknown own output method.");
		}

		protected internal void ReportLogFile(string title, string path) {
			Context.PushItem(title + " log for " + path + ".", null);
		}

		protected internal virtual void RunSession(RSBContext context) {
			try {
				Context = context;
				PortId = context.GetInput("portid");
				IsAuto = FileUtils.ParseBool(context.GetInput("isauto"), false);
				IsFreeVersion = MelmeTro.PortOps.GetLicenseInfo.IsEnabled();
				Client = new ConnectionFacade2(this);
				Settings = new FtpPort(DbHelper.ReadDataPath(context), PortId);
				((PortBase2)Settings).Load();
				SslConfig = new ConnectionProfile(DbHelper.ReadDataPath(context));
				SslConfig.Load();
				// recursesubdirectories and usesimpledirlist of the port.
				IsPortActive = Settings.GetPortId();
				IsListing = Settings.UseSimpleDirList();
				FtpHelper.ApplySessionSettings(Client, SslConfig, Settings);
				Client.SetLogLevel(FtpHelper.GetSecurityMode(Settings));
				OpenLog();
				this.RunOperation();
			}
			catch (Exception ex) {
				RSBLogService logService = (RSBLogService)context.GetService("log.service");
				if (logService != null) {
					logService.LogError(ex);
				}
				throw FtpHelper.CreateException(CommandName, FileUtils.ExceptionMessage(ex));
			}
			finally {
				CompleteSession();
			}
		}

		protected internal virtual void CompleteSession() {
			Disconnect();
			CloseLogFile();
			if (UsesOwnOutput) {
				this.WriteCustomOutput();
			} else {
				ReportLogFile(DisplayName, RemoteFile);
			}
		}

		protected internal void ConnectToServer() {
			string host = Settings.GetReceiveFolder();
			int port = Settings.GetSettingsCursor();
			try {
				WriteLog("Logging on to " + host + " at port " + FileUtils.IntToString(port) + ".");
				Client.Resume();
				WriteLog("Successfully logged in to " + host + ".");
			}
			catch (Exception ex) {
				throw FtpHelper.CreateException(CommandName, "Error establishing connection to " + host + "\r\n\t" + FileUtils.ExceptionMessage(ex));
			}
			if (!IsFreeVersion) {
				ExecuteCommands(Settings.CmdAfterConnect(), "AfterConnect");
			}
		}

		protected internal void Disconnect() {
			if (Client != null && Client.IsSessionOpen()) {
				WriteLog("Logging off of " + Settings.GetReceiveFolder() + ".");
				Client.Suspend();
				WriteLog("FTP session complete.");
			}
		}

		/// <summary>Runs the commands of a stage (cd, mkdir, rn/move, del/rm, rmdir, onerror), one
		/// line each. The working directory is restored afterwards.</summary>
		protected internal void ExecuteCommands(string commands, string stage) {
			if (commands == null || commands.Length == 0) {
				return;
			}
			WriteLog("Executing FTP \"" + stage + "\" command(s).");
			IEnumerator lines = (IEnumerator)new CsvLineParser(commands).GetEnumerator();
			string workingPath = Client.GetKeyPassphrase();
			Exception failure = null;
			bool failOnError = false;
			while (lines.MoveNext()) {
				try {
					string[] parts = (string[])lines.Current;
					string command = TransferEventsBase.EncodeValue(parts[0]);
					WriteLog("Executing the command: " + FileUtils.JoinWithSeparator(" ", parts));
					if (TextHelper2.Matches(command, "onerror", 657, 678)) {
						failOnError = TextHelper2.Matches(TransferEventsBase.EncodeValue(ExpandMacros(parts[1])), "fail", 959, 904);
					} else if (TextHelper2.Matches(command, "cd", 471, 480)) {
						Client.SetKeyPassphrase(ExpandMacros(parts[1]));
					} else if (TextHelper2.Matches(command, "mkdir", 98, 85)) {
						Client.Rename(ExpandMacros(parts[1]));
					} else if (TextHelper2.Matches(command, "rn", 589, 634) || TextHelper2.Matches(command, "move", 511, 456)) {
						Client.SetAccountPassword(ExpandMacros(parts[1]));
						Client.UploadFile(ExpandMacros(parts[2]));
					} else if (TextHelper2.Matches(command, "del", 642, 693) || TextHelper2.Matches(command, "rm", 308, 259)) {
						Client.ChangeDirectory(ExpandMacros(parts[1]));
					} else if (TextHelper2.Matches(command, "rmdir", 418, 405)) {
						Client.RemoveFile(ExpandMacros(parts[1]));
					}
				}
				catch (Exception ex) {
					Exception error = new Exception("Error executing FTP \"" + stage + "\"  command(s): " + ExceptionMessageReader.GetExceptionMessage(ex, 300, 383), ex);
					if (!failOnError) {
						WriteLog(error.ToString());
						continue;
					}
					failure = error;
					break;
				}
			}
			Client.SetKeyPassphrase(workingPath);
			if (failure != null) {
				throw failure;
			}
		}

		/// <summary>Replaces each %NAME% that Macros holds by its value.</summary>
		private string ExpandMacros(string text) {
			if (text == null) {
				return "";
			}
			foreach (DictionaryEntry macro in Macros) {
				text = text.Replace("%" + macro.Key + "%", (string)macro.Value);
			}
			return text;
		}

		protected internal void AddDateMacros(ObjectTable macros, string dateText) {
			FlexibleDateTime date = FileUtils.IsNullOrEmpty(dateText) ? null : FlexibleDateTime.TryParse(dateText) as FlexibleDateTime;
			macros.Set("DATE", date == null ? "" : date.FormatWith("yyyy-MM-dd"));
			macros.Set("DATETIME", date == null ? "" : date.FormatWith("yyyy-MM-dd'T'HH:mm:ss"));
			macros.Set("TIME", date == null ? "" : date.FormatWith("HH:mm:ss"));
		}

		/// <summary>Whether the local file differs from the remote one by the remote time (moved by
		/// the time difference to the server) or size: true means it is to be transferred.</summary>
		protected internal bool ShouldTransferFile(string localFile, string timeText, string sizeText, bool compareNewer, long offsetTicks) {
			if (compareNewer && !FileUtils.FileExists(localFile)) {
				return true;
			}
			if (!FileUtils.IsNullOrEmpty(timeText)) {
				long remoteTicks = ((FlexibleDateTime)FlexibleDateTime.ParseWithDefaultCulture(timeText, false)).GetTicks();
				DateTime modified = DateParser.GetFileTime(localFile, '\u0325', '\u036C');
				long localTicks = MimeEnvelope.GetTicks(ref modified, 579, 602) + offsetTicks;
				if (compareNewer ? localTicks < remoteTicks : localTicks > remoteTicks) {
					return true;
				}
			}
			if (!FileUtils.IsNullOrEmpty(sizeText) && FileUtils.ParseFloatOrDefault(sizeText, 0f) != FileUtils.GetFileSizeSafe(localFile)) {
				return true;
			}
			return false;
		}

		/// <summary>The time difference between the server and this machine, in ticks: an empty
		/// probe file is uploaded from the local folder, its time read on the server, and removed.</summary>
		protected internal long GetTimeDifference(string localFolder) {
			string probePath = FileUtils.CombineRelativePath(localFolder, timeProbeFileName);
			try {
				if (!Client.IsSessionOpen()) {
					ConnectToServer();
				}
				FileUtils.WriteText(Context, "", probePath);
				Client.SetAccountPassword(timeProbeFileName);
				if (Client.IsReady()) {
					Client.ChangeDirectory(timeProbeFileName);
				}
				WriteLog("Creating 0 byte file '" + timeProbeFileName + "' on the server to inspect the time difference between the server and the local machine.");
				Client.SetRemoteDirectory(probePath);
				Client.Rollback();
				Client.SetRemoteDirectory("");
				long localTicks = FlexibleDateTime.Create().GetTicks();
				Client.IsReady();
				long remoteTicks = ((FlexibleDateTime)FlexibleDateTime.ParseWithDefaultCulture(Client.GetStatusText(), false)).GetTicks();
				WriteLog("Removing '" + timeProbeFileName + "' file from remote server.");
				Client.ChangeDirectory(timeProbeFileName);
				FileUtils.DeleteDirectory(probePath);
				WriteLog("TimeDiff: " + (remoteTicks - localTicks));
				return remoteTicks - localTicks;
			}
			catch (Exception ex) {
				FileUtils.DeleteDirectory(probePath);
				throw new BusException("Get time diff failed, the account doesn't have permission to delete file. Error Message: " + FileUtils.ExceptionMessage(ex));
			}
		}

		/// <summary>Lists the current remote directory into FileList.</summary>
		protected internal UntypedList ListFiles() {
			FileList.Clear();
			Client.Skip();
			WriteLog("Found " + FileUtils.IntToString(FileList.CountItems()) + " files and folders.");
			return FileList;
		}

		/// <summary>Creates the local folder when it holds neither files nor folders.</summary>
		protected internal void EnsureDirectory(string folder) {
			string[] files = (string[])FileUtils.SplitStringStrict(folder, "*");
			string[] folders = (string[])FileUtils.SplitString(folder, "*");
			if (files.Length == 0 && folders.Length == 0) {
				FileUtils.CreateFolderRecursive(folder);
			}
		}

		protected internal virtual void WriteLog(string message) {
			try {
				if (logState.Payload != null) {
					logState.Payload.WriteEntry(message);
				}
			}
			catch (RSBException ex) {
				RSBLogService logService = (RSBLogService)Context.GetService("log.service");
				if (logService != null) {
					logService.LogError(FileUtils.ExceptionMessage(ex));
				}
				CloseLogFile();
			}
		}

		protected internal void CreateLogFile(int direction) {
			logState.Name = FlexibleDateTime.Create().FormatWith("") + (direction == 1 ? "-sent" : "-received");
			try {
				string folder = direction == 1 ? ((Port2)Settings).GetSentSubfolder() : ((Port2)Settings).GetReceivedSubfolder();
				FileUtils.CreateDirectory(Context, folder);
				logState.Payload = new FileLogger("FTP", FileUtils.CombineRelativePath(folder, logState.Name) + ".log");
			}
			catch (Exception) {
				throw new BusException("unable to create logfile" + logState.Name);
			}
		}

		protected internal void CloseLogFile() {
			if (logState.Payload != null) {
				try {
					logState.Payload.Close();
				}
				catch (Exception) {
				}
				logState.Payload = null;
			}
		}

		/// <summary>Records the transfer of a file in the transaction log (direction 1 send, 2
		/// receive; status 2 done, 3 failed) and remembers the trail log of the message.</summary>
		protected internal void WriteTransactionLog(string messageId, string folder, MimeMessage3 message, int direction, int status) {
			try {
				folder = FileUtils.CombineRelativePath(folder, messageId);
				FileUtils.EnsureDirectory(folder);
				try {
					RSBItem item = (RSBItem)Context.CreateItem();
					item.SetAttr("portid", ((Port2)Settings).GetPortId());
					item.SetAttr("messageId", messageId);
					item.SetAttr("direction", direction == 1 ? "Send" : "Receive");
					item.SetAttr("filename", message.GetFileName());
					item.SetAttr("filepath", message.GetSourcePath());
					item.SetAttr("filesize", "" + message.GetDataLength());
					item.SetAttr("timestamp", "" + FlexibleDateTime.Create().FormatWith("yyyy-MM-dd'T'HH:mm:ss.fff"));
					if (direction == 1) {
						item.SetAttr("status", status == 2 ? "Sent" : status == 3 ? "Send Error" : "Unknown");
					} else {
						item.SetAttr("status", status == 2 ? "Received" : status == 1 ? "Receive Error" : status == 3 ? "Receive Warning" : "Unknown");
					}
					Context.GetFeed(new MelmeTro.PortOps.SetTransactionLogs(), item);
				}
				catch (Exception ex) {
					((RSBLogService)Context.GetService("log.service")).LogError("Can't write send log: " + FileUtils.ExceptionMessage(ex));
				}
				bool failed = (direction == 1 && status == 3) || (direction == 2 && status == 1);
				LogFiles.Add(FileUtils.CombineRelativePath(folder, logState.Name + (failed ? ".err" : ".log")));
			}
			catch (Exception ex) {
				((RSBLogService)Context.GetService("log.service")).LogError("Unable to create a PI trail log for file transfer: " + FileUtils.ExceptionMessage(ex));
			}
		}

		public void OnMessage(string name, int code, string text) {
		}

		/// <summary>One entry of a listing: the raw line, the file name, whether it is a
		/// directory, its size and time. "." and ".." are left out.</summary>
		public void AddFileEntry(string name, string path, bool isDirectory, long size, string text) {
			if (TextHelper2.Matches(".", path, 697, 654) || TextHelper2.Matches("..", path, 435, 388)) {
				return;
			}
			DirectoryEntry entry = new DirectoryEntry();
			entry.Guid = name;
			entry.Name = path;
			entry.IsDirectory = isDirectory;
			entry.Size = size;
			entry.Modified = text;
			FileList.Add(entry);
		}

		public void OnProgress(int percent) {
		}

		public void OnStatus(int code, string text) {
		}

		public void LogProtocolLine(int code, string text) {
			WriteLog(text);
		}

		/// <summary>A server certificate is accepted at once when the port's sslservercert is "*".</summary>
		public void ValidateCertificate(byte[] data, string name, string type, string info, bool[] flags) {
			if (Settings.Load() == "*") {
				flags[0] = true;
			}
			WriteLog("SSL server certificate: " + name + "; accepted: " + flags[0]);
			sslOutputs.CertificateData = data;
		}

		public void LogSslMessage(string text) {
			WriteLog("SSL Status: " + text);
			sslOutputs.AddSslStatus(text);
		}

		/// <summary>The server certificate's details (ssl:*) and the SSL status lines, as the other operations return them.</summary>
		protected internal void SetSslOutputs() {
			sslOutputs.Context = Context;
			sslOutputs.SetSslOutputs();
		}

		public void OnAlert(int code) {
		}

		public void OnDataReceived(int code, long offset, int length, byte[] data) {
		}

		protected FtpSessionBase() {
			CommandName = "";
			DisplayName = "";
			RemoteFile = "";
			PortId = "";
			ExtraText = "";
			FileList = new UntypedList();
			UploadResults = new ObjectTable();
			Macros = new ObjectTable();
			LogFiles = new TypedList<string>();
			logState.Name = "";
			logState.Payload = null;
			timeProbeFileName = ".melmetro";
		}
	}
}
