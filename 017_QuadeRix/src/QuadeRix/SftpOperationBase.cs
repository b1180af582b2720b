/*
 * Runs one SFTP port operation from start to finish, with subclasses supplying the RunOperation
 * step. RunWithContext loads port and connection settings into a new SftpConnection2, applies
 * host-key and authentication choices, and calls RunOperation. Its finally block runs
 * TransferFiles whether or not the run threw; TransferFiles disconnects, closes the session log,
 * copies it to per-message log paths, may delete it, and then writes the output. Subclass code
 * uses Connect, RunSftpCommands, ExpandMacros and ListFiles against the shared Client, Options and
 * Context fields, so RunWithContext must set these first. This instance is passed to the client it
 * creates; NotifyTransferState fills MatchedFiles, and the status and host-key handlers write to
 * the session log held in logState.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using MelmeTro;

namespace QuadeRix {
	public abstract class SftpOperationBase : IPublicDiagnosticsEvents {
		protected internal string OperationKey;
		protected internal string OperationTitle;
		protected internal String RemotePath;
		protected internal string PortId;
		protected internal bool UseOwnOutput;
		/// <summary>
		/// Defaults to true in the constructor and is overwritten in RunWithContext from
		/// GetLicenseInfo.IsEnabled(). While it is true, Connect skips the AfterConnect commands,
		/// and the same flag is passed to As2Connector.GetFilesReadyToSend.
		/// </summary>
		protected internal bool SkipAfterConnect;
		protected internal bool IsAborted;
		protected internal bool HasFinished;
		protected internal string SessionToken;
		/// <summary>
		/// Filled by NotifyTransferState and cleared at the start of ListFiles.
		/// </summary>
		protected internal UntypedList MatchedFiles;
		/// <summary>
		/// TransferFiles picks TransferResults for download keys and UploadResults for upload keys;
		/// a non-empty table keeps the session log when no per-message log paths were collected.
		/// </summary>
		protected internal ObjectTable TransferResults;
		protected internal ObjectTable UploadResults;
		protected internal bool IsListing;
		protected internal SftpSettings Options;
		protected internal ConnectionProfile KeyOptions;
		/// <summary>
		/// Looked up by trimmed name in ExpandMacros; SetDateMacros fills the date and time keys,
		/// and the DATETIME key also feeds %DATETIME:format% tokens.
		/// </summary>
		protected internal ObjectTable MacroValues;
		protected internal SftpConnection2 Client;
		protected internal RSBContext Context;
		protected internal string FilePattern;
		protected internal long TimeDiffTicks;
		protected internal bool UseCompression;
		private string lastErrorMessage;
		private string timeProbeFileName;
		/// <summary>
		/// Per-message log paths added by WriteTransactionLog; DeleteTransferLogs copies the
		/// finished session log to each of them.
		/// </summary>
		protected internal TypedList<string> LogFiles;
		/// <summary>
		/// Name is the session log's base name and Payload the open logger. IsEnabled is set when
		/// RunWithContext catches a failure. Ticks is the base that MeasureTimeDiff adds the
		/// server's created time to.
		/// </summary>
		private ItemEventArgs.Snapshot logState;

		protected internal abstract void RunOperation();
		/// <summary>
		/// TransferFiles calls this instead of PushFileLog when UseOwnOutput is set, so a subclass
		/// that sets that flag must override it; the base version throws.
		/// </summary>
		protected internal virtual void WriteOwnOutput() {
			throw ProxyConfiguration.CreateError(OperationKey, "Unknown own output method.");
		}
		/// <summary>
		/// With title Delete and path /in/a.txt, this pushes one item titled "Delete log for
		/// /in/a.txt." with null as its second argument.
		/// </summary>
		protected internal void PushFileLog(string title, string path) {
			Context.PushItem(title + " log for " + path + ".", null);
		}
		protected internal virtual void RunWithContext(RSBContext context) {
			Boolean isEmpty;
			try {
				Context = context;
				PortId = context.GetInput("portid");
				// This replaces the constructor default of true and decides whether Connect runs
				// the AfterConnect commands.
				SkipAfterConnect = MelmeTro.PortOps.GetLicenseInfo.IsEnabled();
				// configure the connection
				Client = new SftpConnection2(this);
				Options = new SftpSettings(DbHelper.ReadDataPath(context), PortId);
				((PortBase2)Options).Load();

				// SSH specific
				KeyOptions = new ConnectionProfile(DbHelper.ReadDataPath(context));
				KeyOptions.Load();
				// Settings reach the client as name=value strings. The FIPS flag is the negation
				// of AllowNonFipsAlgorithms, so allowing non-FIPS algorithms sends
				// UseFipsCompliantAPI=False.
				Client.ReadRemoteText("UseFipsCompliantAPI=" + (!KeyOptions.AllowNonFipsAlgorithms()));
				Client.ReadRemoteText("LogSSHPackets=" + Options.UnusedFlag());
				UseCompression = Options.RecurseSubDirectories();
				Client.SetAuthMethodCode(Options.DataDirectory());
				ProxyConfiguration.ApplyProxySettings(Client, KeyOptions, Options);
				// The banner, MAC algorithm and version values are each sent only when non-empty,
				// so an empty setting sends nothing to the client.
				isEmpty = FileUtils.IsNullOrEmpty(KeyOptions.LocalHost());
				if (isEmpty == false) {
					Client.SetServerBanner(KeyOptions.LocalHost());
				}
				isEmpty = FileUtils.IsNullOrEmpty(Options.Save());
				if (isEmpty == false) {
					Client.ReadRemoteText("SSHMacAlgorithms=" + Options.Save());
				}
				isEmpty = FileUtils.IsNullOrEmpty(Options.Load());
				if (isEmpty == false) {
					Client.SetServerVersion(Options.Load());
				}

				// The host key setting picks one of four handlings in order: a value matching "*"
				// accepts any server key; an existing file path is loaded as a certificate; text
				// matching CertificateHelper.MacAddressPattern is sent as the accepted
				// fingerprint; anything else is passed as US-ASCII certificate bytes. An empty
				// setting applies none of them.
				string serverHostKey = FileUtils.TrimOrEmpty(Options.GetPortId());
				isEmpty = FileUtils.IsNullOrEmpty(serverHostKey);
				if (isEmpty == false)
				{
					if (TextHelper2.Matches(serverHostKey, "*", 235, 220))
						Client.ReadRemoteText("SSHAcceptAnyServerHostKey=true");
					else
						if (FileUtils.FileExists(serverHostKey))
						{
							Client.SetCertificate(CertificateHelper.GetCertificateType(serverHostKey), serverHostKey, null, "");
						}
						else
							if (LicenseData.IsMatch<string, Regex>(CertificateHelper.MacAddressPattern, serverHostKey, 152, '\u00D3'))
							{
								Client.ReadRemoteText("SSHAcceptServerHostKeyFingerprint=" + serverHostKey);
							}
							else
							{
								Client.SetCertificateData(FileUtils.GetEncodedBytes(serverHostKey, "US-ASCII"));
							}
				}

				Client.SetTransferPath(Options.GetSettingsCursor());
				// Public-key and multiple-factor methods load the private key named by
				// ServerThumbprint. Password and multiple-factor methods apply GetSettings below,
				// so multiple-factor gets both.
				if (Client.GetAuthMethodCode() == ProxyConfiguration.AuthPublicKey || Client.GetAuthMethodCode() == ProxyConfiguration.AuthMultipleFactor)
				{
					LogMessage("Attempting to load private key for authentication.");
					Client.SetPublicKeyFile(CertificateHelper.GetCertificateType(Options.ServerThumbprint()), Options.ServerThumbprint(), Options.GetPendingInfoFolder(), "*");
					LogMessage("Private key loaded successfully.");
				}
				if (Client.GetAuthMethodCode() == ProxyConfiguration.AuthPassword || Client.GetAuthMethodCode() == ProxyConfiguration.AuthMultipleFactor) {
					// NotifyRecordUpdate uses the same GetSettings value to answer
					// keyboard-interactive prompts.
					Client.SetTransferMode(Options.GetSettings());
				}
				// The subclass step runs only after every client setting above is applied, because
				// Connect, called from it, relies on Options and Client.
				this.RunOperation();
			}
			catch (Exception ex)
			{
				// Marks the run as failed; TransferFiles reads this flag to rebuild upload error
				// records when no upload results exist.
				logState.IsEnabled = true;
				lastErrorMessage = FileUtils.ExceptionMessage(ex);
				// When the log service is absent, the error is only rethrown, wrapped with
				// OperationKey.
				RSBLogService logService = (RSBLogService)context.GetService("log.service");
				if (logService != null) {
					logService.LogError(ex);
				}
				throw ProxyConfiguration.CreateError(OperationKey, FileUtils.ExceptionMessage(ex));
			}
			finally {
				// Runs after both success and failure, so the session is closed and output written
				// even after an exception.
				TransferFiles();
			}
		}
		/// <summary>
		/// Finishes a run in a fixed order: disconnect, choose direction and result table from
		/// OperationKey, close the session log, copy it to per-message paths, delete it unless it
		/// is still needed, then write output.
		/// </summary>
		protected internal virtual void TransferFiles() {
			// close the channels (if they are open)
			Disconnect();
			String folder = "";
			int direction = 0;
			ObjectTable results = new ObjectTable();
			// download gives direction 2 and TransferResults; upload gives direction 1 and
			// UploadResults. Any other key, such as delete, keeps direction 0 and an empty table,
			// and the log helpers treat every direction except 1 as the received folder.
			if (TextHelper2.Matches(OperationKey, "download", 350, 361)) {
				folder = Options.GetReceivedSubfolder();
				direction = 2;
				results = TransferResults;
			} else if (TextHelper2.Matches(OperationKey, "upload", 987, 1004)) {
				folder = ((Port2)Options).GetSentSubfolder();
				direction = 1;
				results = UploadResults;

				// After a failed upload that recorded no results, each message ready to send from
				// the scanned files is marked as a send error, so it still gets a transaction log
				// entry.
				if (logState.IsEnabled && results.CountEntries() == 0)
				{
					// isauto is parsed with false as the fallback.
					Boolean isAuto = FileUtils.ParseBool(Context.GetInput("isauto"), false);
					string path = ((Port2)Options).GetSendFolder();			//the path the file is to be uploaded to
					string file = Context.GetInput("file");			//the name of the file to be uploaded
					// A specific file input narrows the scan to that path; an empty name or one
					// matching "*" scans the whole send folder.
					if (FileUtils.IsNullOrEmpty(file) == false && TextHelper2.Matches(file, "*", 170, 157) == false)
					{
						path = FileUtils.CombineRelativePath(path, file);
					}

					string[] files = (string[])FileUtils.ListFiles(path, true);
					if (files != null)
					{
						for (int fileIndex = 0; fileIndex < files.Length; fileIndex++)
						{
							TypedList<MimeMessage3> messages = (TypedList<MimeMessage3>)As2Connector.GetFilesReadyToSend(((Port2)Options).GetPortId(), files[fileIndex], Options.GetExcludedExtensions(), SkipAfterConnect);
							for (int messageIndex = 0; messageIndex < messages.CountItems(); messageIndex++)
							{
								MimeMessage3 message = (MimeMessage3)messages.PeekAt(messageIndex);
								// In automatic runs, a message that ShouldRetryDelivery rejects,
								// given the max attempts and the retry interval setting times 60,
								// is recorded as "continue" and left untouched.
								if (isAuto == true && !As2Connector.ShouldRetryDelivery(message, Options.GetAutomationMaxAttempts(), Options.GetAutomationRetryInterval() * 60, 1))
								{
									results.Set(message, "continue");
									continue;
								}

								// Otherwise the message gets an empty result entry and a process
								// result for this port. It is saved back to the send folder and
								// logged with direction 1 and status 3, which WriteTransactionLog
								// records as "Send Error" with a .err log path.
								results.Set(message, "");
								message.AddProcessResult(PortId, 1);
								message.SaveRaw(((Port2)Options).GetSendFolder());

								WriteTransactionLog(message.GetMessageId(), ((Port2)Options).GetSentSubfolder(), message, 1, 3);
							}
						}
					}
				}
			}
			// The logger is closed before DeleteTransferLogs copies the session log file and
			// DeleteSessionLog removes it.
			CloseLogFile();
			DeleteTransferLogs(direction);
			// The session log is kept only when there were results or debug logging and no
			// per-message copy was made. For example, 2 results and 0 LogFiles keep it, while 2
			// results and 2 LogFiles delete it after copying.
			if (!((results.CountEntries() != 0 || Options.IsLogDebug()) && LogFiles.CountItems() == 0)) {
				DeleteSessionLog(direction);
			}
			if (UseOwnOutput) {
				this.WriteOwnOutput();
			} else {
				PushFileLog(OperationTitle, RemotePath);
			}
		}

		/// <summary>
		/// Opens the session with the host, port and timeout from Options; any failure is wrapped
		/// with the client session id and OperationKey.
		/// </summary>
		protected internal void Connect()
		{
			string host;
			int port;
			try
			{
				host = Options.GetSentSubfolder();
				port = Options.RemotePort();
				Client.SetTimeoutSeconds(Options.Timeout());
				LogMessage("Logging on to " + host + " at port " + FileUtils.IntToString(port) + ".");
				Client.OpenRemote(host, port);
				LogMessage("Successfully logged in to " + host + ".");
			}
			catch (Exception ex)
			{
				throw ProxyConfiguration.CreateError(OperationKey, "Error establishing connection to " + Client.GetSessionId() + "\r\n\t" + FileUtils.ExceptionMessage(ex));
			}
			finally {
				// This sits in finally, so the AfterConnect commands are attempted after a failed
				// open as well as a successful one, unless SkipAfterConnect is set; their errors
				// are wrapped with OperationKey.
				if (SkipAfterConnect == false) {
					// run the AfterConnect commands
					try
					{
						RunSftpCommands(Options.CmdAfterConnect(), "AfterConnect");
					}
					catch (Exception ex) {
						throw ProxyConfiguration.CreateError(OperationKey, FileUtils.ExceptionMessage(ex));
					}
				}
			}

		}
		// log out of the SFTP server
		protected internal void Disconnect()
		{
			// Does nothing when RunWithContext failed before creating the client, so TransferFiles
			// can call it from any state.
			if (Client != null)
			{
				LogMessage("Logging off of " + Client.GetSessionId() + ".");
				Client.Reconnect();
				LogMessage("SFTP session complete.");
			}
		}
		// execute the sftp commands
		protected internal void RunSftpCommands(String commands, String stage)
		{
			// Null or empty command text does nothing. Each parsed line is an array whose first
			// entry is the command and whose later entries are arguments, each passed through
			// ExpandMacros.
			if (commands != null && commands.Length > 0)
			{
				LogMessage("Executing SFTP \"" + stage + "\" command(s).");
				CsvLineParser parser = new CsvLineParser(commands);
				IEnumerator lines = (IEnumerator)parser.GetEnumerator();
				// Saved so the working path is restored after the loop, whether commands changed
				// it with cd or stopped part way.
				string workingPath = (string)Client.GetWorkingPath();
				Exception failure = null;
				// Errors are logged and skipped until an "onerror fail" line appears. Any other
				// onerror argument turns that off again, and the setting affects only the lines
				// after it.
				Boolean failOnError = false;

				while (lines.MoveNext())
				{
					try {
						string[] parts = (string[])lines.Current;
						// A command that matches none of the branches below is ignored.
						string command = (string)TransferEventsBase.EncodeValue(parts[0], '\u0206', 541);
						LogMessage("Executing the command: " + FileUtils.JoinWithSeparator(" ", parts));
						if (TextHelper2.Matches(command, "onerror", 657, 678)) {
							if (TextHelper2.Matches((string)TransferEventsBase.EncodeValue(ExpandMacros(parts[1]), '|', 103), "fail", 959, 904)) {
								failOnError = true;
							} else {
								failOnError = false;
							}
						} else if (TextHelper2.Matches(command, "cd", 471, 480)) {
							Client.SetWorkingPath(ExpandMacros(parts[1]));
						} else if (TextHelper2.Matches(command, "mkdir", 98, 85)) {
							Client.Re(ExpandMacros(parts[1]));
						} else if (TextHelper2.Matches(command, "rn", 589, 634) || TextHelper2.Matches(command, "move", 511, 456)) {
							Client.SetHostName(ExpandMacros(parts[1]));
							Client.ChangeRemoteOwner(ExpandMacros(parts[2]));
						} else if (TextHelper2.Matches(command, "del", 642, 693) || TextHelper2.Matches(command, "rm", 308, 259)) {
							Client.DeleteRemote(ExpandMacros(parts[1]));
						} else if (TextHelper2.Matches(command, "rmdir", 418, 405)) {
							Client.RemoveRemote(ExpandMacros(parts[1]));
						}
					}
					catch (Exception ex) {
						// A line with too few arguments throws an index error and is handled like
						// any failed command. Example: after "onerror fail", a failing del stops
						// the loop, the working path is restored, and the error is thrown.
						Exception error = new Exception("Error executing FTP \"" + stage + "\"  command(s): " + ExceptionMessageReader.GetExceptionMessage(ex, 300, 383), ex);
						if (failOnError == false) {
							LogMessage(error.ToString());
							continue;
						}
						failure = error;
						break;
					}
				}
				Client.SetWorkingPath(workingPath);
				if (failure != null) {
					throw failure;
				}
			}
		}
		/// <summary>
		/// Replaces %name% tokens with MacroValues entries and wraps the whole result in double
		/// quotes. Example: with NAME set to f.txt, a%NAME%.bak becomes "af.txt.bak" and an unknown
		/// %X% stays %X%. Null or empty input returns an empty string without quotes.
		/// </summary>
		public string ExpandMacros(string text)
		{
			if (text == null || text.Length == 0)
			{
				return "";
			}
			TextBuilder result = new TextBuilder();
			TextBuilder macroName = new TextBuilder();
			bool inMacro = false;
			char[] chars = text.ToCharArray();
			int num = 0;
			while (num < chars.Length)
			{
				char c = chars[num];
				if (inMacro)
				{
					if (c == '%')
					{
						inMacro = false;
						string name = macroName.ToString();
						macroName.SetLength(0);
						if (MacroValues.ContainsKey(name.Trim()))
						{
							result.Append((string)MacroValues.Get(name.Trim()));
						}
						else if (TextHelper2.Matches(name.Trim(), "DATETIME:", 933, 925))
						{
							if (name.Length > 9)
							{
								string format = TextCodec.TailOfString(name, 9);
								string value = (string)MacroValues.Get("DATETIME");
								if (FileUtils.IsNullOrEmpty(value) == false)
								{
									FlexibleDateTime date = (FlexibleDateTime)FlexibleDateTime.TryParse(value);
									result.Append(date.FormatWith(format));
								}
							}
							else
							{
								throw new RSBException("fillMacros", "Invalid DateTime format.");
							}
						}
						else
						{
							result.Append("%" + name + "%");
						}
					}
					else
					{
						macroName.Append(c);
					}
				}
				else
				{
					if (c == '%')
					{
						inMacro = true;
					}
					else
					{
						result.Append(c);
					}
				}
				num++;
			}

			// An unclosed % at the end is put back along with the text after it, so a%X becomes
			// "a%X".
			if (inMacro)
			{
				result.Append('%');
			}
			if (macroName.Length > 0)
			{
				result.Append(macroName.ToString());
			}
			String quoted = "\"" + result.ToString() + "\"";
			return quoted;
		}
		/// <summary>
		/// Sets DATE, DATETIME, TIME, DATETIME.TZ and TIME.TZ from one parsed date; each is empty
		/// when the text is empty. DATETIME is stored in yyyy-MM-dd'T'HH:mm:ss form, which
		/// ExpandMacros parses again for %DATETIME:format%.
		/// </summary>
		protected internal void SetDateMacros(ObjectTable macros, string dateText) {
			object date = null;
			Boolean isEmpty = FileUtils.IsNullOrEmpty(dateText);
			if (isEmpty == false) {
				date = FlexibleDateTime.TryParse(dateText);
			}
			macros.Set("DATE", !(date is FlexibleDateTime) ? "" : ((FlexibleDateTime)date).FormatWith("yyyy-MM-dd"));
			macros.Set("DATETIME", date == null ? "" : ((FlexibleDateTime)date).FormatWith("yyyy-MM-dd'T'HH:mm:ss"));
			macros.Set("TIME", !(date is FlexibleDateTime) ? "" : ((FlexibleDateTime)date).FormatWith("HH:mm:ss"));
			macros.Set("DATETIME.TZ", !(date is FlexibleDateTime) ? "" : ((FlexibleDateTime)date).FormatWith("yyyy-MM-dd'T'HH:mm:ss zzz"));
			macros.Set("TIME.TZ", date == null ? "" : ((FlexibleDateTime)date).FormatWith("HH:mm:ss zzz"));
		}
		/// <summary>
		/// Returns true when the local file fails any given condition and false when all of them
		/// pass; empty time and size text return false. With compareNewer set, a missing local file
		/// returns true at once. Example: compareNewer, time 100, file 90 and offset 20 gives 110
		/// &gt;= 100, so the time check passes.
		/// </summary>
		protected internal Boolean CheckTimeCondition(String localFile, String timeText, String sizeText, Boolean compareNewer, long offsetTicks)
		{
			long timeTicks;
			long fileTicks;
			Boolean matches;
			if ((compareNewer == false || FileUtils.FileExists(localFile)) == false)
			{
				return true;
			}
			if (FileUtils.IsNullOrEmpty(timeText) == false)
			{
				FlexibleDateTime time = (FlexibleDateTime)FlexibleDateTime.ParseWithDefaultCulture(timeText, false);
				timeTicks = time.GetTicks();
				DateTime modified = DateParser.GetFileTime(localFile, '\u0325', '\u036C');
				fileTicks = MimeEnvelope.GetTicks(ref modified, 579, 602) + offsetTicks;
				if (compareNewer == false)
				{
					matches = fileTicks <= timeTicks;
					if (!matches)
					{
						return true;
					}
				}
				else
				{
					matches = fileTicks >= timeTicks;
					if (!matches)
					{
						return true;
					}
				}
			}
			if (FileUtils.IsNullOrEmpty(sizeText) == false)
			{
				// Size text that does not parse is compared as 0.
				matches = FileUtils.ParseFloatOrDefault(sizeText, 0f) == FileUtils.GetFileSizeSafe(localFile);
				if (!matches)
				{
					return true;
				}
			}

			return false;
		}

		// Calculate the time difference btw the server and the machine that is running agent.
		protected internal long MeasureTimeDiff(string localFolder) {
			string probePath;
			long localTicks, remoteTicks, diff;
			// The probe file, named by timeProbeFileName, sits in localFolder and is recreated
			// empty on each call.
			probePath = FileUtils.CombineRelativePath(localFolder, this.timeProbeFileName);

			try
			{
				// Upload an empty probe file, read its time on the server and remove it again
				// to calculate the time difference between the server and machine.
				this.Connect();
				if (FileUtils.FileExists(probePath)) {
					FileUtils.DeleteDirectory(probePath);
				}
				FileUtils.WriteText(Context, "", probePath);
				this.Client.SetHostName(this.timeProbeFileName);
				if (this.Client.IsOpen()) {
					this.Client.DeleteRemote(this.timeProbeFileName);
					this.LogMessage("Removing file '" + this.timeProbeFileName + "' from the server. This file is used to compare the file times.");
				}
				this.Client.SetCurrentDirectory(probePath);
				this.LogMessage("Creating 0 byte file '" + this.timeProbeFileName + "' on the server to inspect the time difference between the server and the local machine.");
				this.Client.CloseConnection();

				// get server and machine time
				localTicks = FlexibleDateTime.Create().GetTicks();
				// Server time is logState.Ticks plus 10000 ticks per unit of GetCreatedTime(). The
				// result is remote minus local, so remote 5000 and local 3000 give 2000, and a
				// server behind the local clock gives a negative value.
				FlexibleDateTime remoteTime = new FlexibleDateTime(logState.Ticks + this.Client.GetCreatedTime() * 10000L);
				remoteTicks = remoteTime.GetTicks();
				this.LogMessage("Removing '" + this.timeProbeFileName + "' file from remote server.");

				// delete the temp file from the server
				this.Client.DeleteRemote(this.timeProbeFileName);
				FileUtils.DeleteDirectory(probePath);
				this.LogMessage("LocalTimeTicks: " + localTicks + " RemoteTimeTicks: " + remoteTicks);
				this.LogMessage("TimeDiff: " + (remoteTicks - localTicks));
				diff = remoteTicks - localTicks;
			}
			catch (Exception ex)
			{
				// On any failure, the remote probe is removed if the session is open and the local
				// probe is deleted before the BusException carries the original message.
				if (this.Client.IsOpen()) {
					this.Client.DeleteRemote(this.timeProbeFileName);
				}
				FileUtils.DeleteDirectory(probePath);
				throw new BusException("Get time diff failed, the account doesn't have permission to delete file. Error Message: " + FileUtils.ExceptionMessage(ex));
			}

			return diff;
		}
		protected internal UntypedList ListFiles() {
			// After clearing, the list holds whatever NotifyTransferState adds, so the logged
			// count and the returned list reflect those entries, shaped by IsListing.
			MatchedFiles.Clear();

			this.Client.SetHostName(this.FilePattern);
			this.Client.ClearSession();

			this.LogMessage("Found " + FileUtils.IntToString(MatchedFiles.CountItems()) + " files and folders matching pattern " + FilePattern + ".");
			return MatchedFiles;
		}
		protected internal void CleanEmptyPath(String folder)
		{
			// Creates the folder only when both splits of its text on "*" are empty.
			string[] files = (string[])FileUtils.SplitStringStrict(folder, "*");
			string[] folders = (string[])FileUtils.SplitString(folder, "*");
			if (files.Length == 0 & folders.Length == 0) {
				FileUtils.CreateFolderRecursive(folder);
			}
		}

		protected internal virtual void LogMessage(string message)
		{
			try
			{
				// InitializeLog does nothing here; a subclass can override it to call
				// CreateLogFile.
				if (logState.Payload == null) {
					InitializeLog();
				}
				// An operation that keeps no log file (a listing) leaves it unset.
				if (logState.Payload != null) {
					logState.Payload.WriteEntry(message);
				}
			}
			catch (RSBException ex)
			{
				// A logging error goes to the log service if there is one, and the logger is
				// closed, so the next call tries InitializeLog again.
				RSBLogService logService = (RSBLogService)Context.GetService("log.service");
				if (logService != null) {
					logService.LogError(FileUtils.ExceptionMessage(ex));
				}
				CloseLogFile();
			}
		}
		protected internal virtual void InitializeLog() {}
		protected internal void CreateLogFile(Int32 direction) {
			string folder, logPath;
			// The name is the current time formatted with an empty pattern plus -sent for
			// direction 1 or -received otherwise. It is set before the try so the error text
			// includes it, and the delete, copy and transaction-log helpers rebuild the same path
			// from it, so they need the same direction.
			logState.Name = FlexibleDateTime.Create().FormatWith("") + (direction == 1 ? "-sent" : "-received");
			try
			{
				folder = direction == 1 ? ((Port2)Options).GetSentSubfolder() : Options.GetReceivedSubfolder();
				FileUtils.CreateDirectory(Context, folder);
				logPath = FileUtils.CombineRelativePath(folder, logState.Name) + ".log";
				logState.Payload = new FileLogger("SFTP", logPath);
			}
			catch (Exception) {
				throw new BusException("unable to create logfile" + logState.Name);
			}
		}
		protected internal void CloseLogFile()
		{
			if (logState.Payload != null)
			{
				// Errors from Close are ignored and leave Payload set; with no open logger this
				// does nothing.
				try
				{
					logState.Payload.Close();
					logState.Payload = null;
				}
				catch (Exception)
				{
				}
			}
		}
		protected internal void DeleteSessionLog(Int32 direction)
		{
			string folder, logPath;
			try
			{
				// Removes name.log from the folder chosen by direction when it exists; any failure
				// becomes a BusException naming the log.
				folder = direction == 1 ? ((Port2)Options).GetSentSubfolder() : Options.GetReceivedSubfolder();
				logPath = FileUtils.CombineRelativePath(folder, logState.Name) + ".log";
				if (FileUtils.FileExists(logPath))
				{
					FileUtils.DeleteDirectory(logPath);
				}
			}
			catch (Exception)
			{
				throw new BusException("Exception happens during delete log: " + logState.Name);
			}
		}
		protected internal void DeleteTransferLogs(Int32 direction)
		{
			string folder, logPath;
			Int32 index;
			try
			{
				folder = direction == 1 ? ((Port2)Options).GetSentSubfolder() : Options.GetReceivedSubfolder();
				logPath = FileUtils.CombineRelativePath(folder, logState.Name) + ".log";
				// Copies the session log to every path in LogFiles and deletes nothing; without a
				// session log file, no copies are made.
				if (FileUtils.FileExists(logPath))
				{
					for (index = 0; index < LogFiles.CountItems(); index++)
					{
						FileUtils.CopyFile(logPath, (string)LogFiles.PeekAt(index), true);
					}
				}
			}
			catch (Exception)
			{
				throw new BusException("Exception happens during delete log: " + logState.Name);
			}
		}
		protected internal void WriteTransactionLog(String messageId, String folder, MimeMessage3 message, Int32 direction, Int32 status)
		{
			try
			{
				// One transfer is recorded twice: as an item sent through the SetTransactionLogs
				// feed, and as a log path under folder/messageId added to LogFiles for
				// DeleteTransferLogs to fill.
				folder = FileUtils.CombineRelativePath(folder, messageId);
				FileUtils.EnsureDirectory(folder);
				try
				{
					RSBItem item = (RSBItem)Context.CreateItem();
					item.SetAttr("portid", ((Port2)Options).GetPortId());
					item.SetAttr("messageId", messageId);
					item.SetAttr("direction", direction == 1 ? "Send" : "Receive");
					item.SetAttr("filename", message.GetFileName());
					item.SetAttr("filepath", message.GetSourcePath());
					item.SetAttr("filesize", "" + message.GetDataLength());
					item.SetAttr("timestamp", "" + FlexibleDateTime.Create().FormatWith("yyyy-MM-dd'T'HH:mm:ss.fff"));
					// Sending maps 2 to Sent and 3 to Send Error; receiving maps 2 to Received, 1
					// to Receive Error and 3 to Receive Warning; any other status is Unknown.
					if (direction == 1)
					{
						if (status == 2)
						{
							item.SetAttr("status", "Sent");
						}
						else if (status == 3)
						{
							item.SetAttr("status", "Send Error");
						}
						else
						{
							item.SetAttr("status", "Unknown");
						}
					}
					else
					{
						if (status == 2)
						{
							item.SetAttr("status", "Received");
						}
						else if (status == 1)
						{
							item.SetAttr("status", "Receive Error");
						}
						else if (status == 3)
						{
							item.SetAttr("status", "Receive Warning");
						}
						else
						{
							item.SetAttr("status", "Unknown");
						}
					}
					Context.GetFeed(new MelmeTro.PortOps.SetTransactionLogs(), item);
				}
				catch (Exception ex)
				{
					((RSBLogService)Context.GetService("log.service")).LogError("Can't write send log: " + FileUtils.ExceptionMessage(ex));
				}
				// This still runs when the feed write failed. Direction 1 with status 3 and
				// direction 2 with status 1 get .err, so a send error for message M gives
				// folder/M/<log name>.err.
				string log_file_extension;
				log_file_extension = logState.Name;
				if ((direction == 1 && status == 3) || (direction == 2 && status == 1))
					log_file_extension += ".err";
				else
					log_file_extension += ".log";
				LogFiles.Add(FileUtils.CombineRelativePath(folder, log_file_extension));
			}
			catch (Exception ex)
			{
				((RSBLogService)Context.GetService("log.service")).LogError("Unable to create a PI trail log for file transfer: " + FileUtils.ExceptionMessage(ex));
			}
		}

		public void NotifyError(int code, string description) {
		}
		public void NotifyFileInfo(string name, int code, string description) {
		}
		public void NotifyTransferState(string path, string name, Boolean isDirectory, long size, string modified)
		{
			CacheRecord record;
			// In listing mode only the name is kept, and the ".", ".." and "/" checks apply to
			// path. Otherwise they apply to name, and the record stores path as Key, name as
			// Value, the directory flag as IsDirty, size as Timestamp and the modified text as
			// Label.
			if (IsListing)
			{
				if ((TextHelper2.Matches(".", path, 697, 654) || TextHelper2.Matches("..", path, 435, 388) || MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix(path, "/", 792, '\u0305')) == false)
				{
					record = new CacheRecord();
					record.Value = name;
					MatchedFiles.Add(record);
				}
			}
			else
			{
				if (TextHelper2.Matches(".", name, 285, 298) || TextHelper2.Matches("..", name, 832, 887) || MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix(name, "/", 83, 'N'))
				{
					return;
				}

				record = new CacheRecord();
				record.Key = path;
				record.Value = name;
				record.IsDirty = isDirectory;
				record.Timestamp = size;
				record.Label = modified;

				MatchedFiles.Add(record);
			}
		}
		public void NotifyWarning(int code, string description) {
		}
		public void NotifyMessage(int direction, string status, string text)
		{
		}
		public void NotifyDetailedEvent(int code, string first, string second, string third) {
		}
		public void NotifyRecordUpdate(string name, string instructions, string prompt, string[] responses, bool echo) {
			// Only for keyboard-interactive authentication, the first response is set to the same
			// GetSettings value used for password authentication; settings errors are logged, not
			// thrown.
			if (Client.GetAuthMethodCode() == ProxyConfiguration.AuthKeyboardInteractive) {
				try
				{
					LogMessage("SSH Keyboard Interactive: name=" + name + "; instructions=" + instructions + "; prompt=" + prompt);
					responses[0] = Options.GetSettings();
				}
				catch (RSBException ex)
				{
					((RSBLogService)Context.GetService("log.service")).LogError(ex);
				}
			}
		}
		/// <summary>
		/// Only logs the server key details and leaves accept unchanged; a subclass can override it
		/// to decide acceptance.
		/// </summary>
		public virtual void NotifyBinaryData(byte[] hostKey, String fingerprint, String keyAlgorithm, Boolean[] accept) {
			LogMessage("ServerAuthentication: fingerprint:" + fingerprint);
			LogMessage("ServerAuthentication: keyalgorithm:" + keyAlgorithm);
			LogMessage("ServerAuthentication: accept:" + accept[0]);
		}

		public void NotifyStatusText(string message) {
			LogMessage("SSH Status:" + message);
		}
		public void NotifyResultCode(int code, string first, string second) {
		}
		public void NotifyFullRecord(Int32 code, String first, String second, long size, Int32 count, Byte[] data, Boolean[] flags)
		{
		}

		public void NotifyNameList(String[] names) {
		}

		/// <summary>
		/// Sets defaults before RunWithContext runs: SkipAfterConnect starts true, and the probe
		/// file name and the logState.Ticks base are set for MeasureTimeDiff.
		/// </summary>
		protected SftpOperationBase() {
			OperationKey = "";
			OperationTitle = "";
			this.RemotePath = "";
			PortId = "";
			UseOwnOutput = false;
			SkipAfterConnect = true;
			IsAborted = false;
			HasFinished = false;
			SessionToken = "";
			MatchedFiles = new UntypedList();
			TransferResults = new ObjectTable();
			this.UploadResults = new ObjectTable();
			IsListing = false;
			MacroValues = new ObjectTable();
			Client = null;
			this.Context = null;
			FilePattern = "";
			TimeDiffTicks = 0;
			UseCompression = false;
			logState.Name = "";
			logState.Payload = null;
			logState.IsEnabled = false;
			lastErrorMessage = "";
			timeProbeFileName = ".melmetro";
			logState.Ticks = 621356256000000000L;
			LogFiles = new TypedList<string>();
		}

	}
}
