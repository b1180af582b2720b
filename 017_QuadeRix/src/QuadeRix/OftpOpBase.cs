using System;
using System.Collections;
using System.IO;
using System.Threading;
using MelmeTro;

namespace QuadeRix
{
	/// <summary>
	/// Base of the OFTP port operations (send, send end response, server): reads the OFTP profile,
	/// drives the OFTP client (MelmeTroClient3) for outgoing sessions, keeps the transfer records
	/// (OftpFile) of the files in flight, and writes the operation and transaction logs.
	/// Run calls InitializeVariables, ExecuteOperation and, always, ForwardReceivedFiles; Fail
	/// records the error code and ends the run with an RSBException.
	/// </summary>
	public abstract class OftpOpBase : IPublicRouteSink
	{
		/// <summary>Direction names used in the PI trail: 0 client, 1 server.</summary>
		protected internal static readonly string[] LogSideNames = new string[] { "Client", "Server" };

		protected internal string PartnerName = "";
		protected internal string AuxName = "";
		protected internal RSBContext BusContext;
		protected internal OftpSettings ClientSettings;
		protected internal OftpPort PartnerConfig;
		protected internal MelmeTroClient3 Client;
		protected internal OftpFileStore FileStore = OftpFileStore.Shared;
		/// <summary>Transfer record of each file of this run, by local path.</summary>
		protected internal ObjectTable ReceivedFileMap = new ObjectTable();
		/// <summary>Message of each file being sent, by local path.</summary>
		protected internal ObjectTable LocalFileMap = new ObjectTable();
		/// <summary>Log files to write the operation log to when the run ends.</summary>
		protected internal TypedList<string> OutgoingFileNames = new TypedList<string>();
		protected internal AsyncCaller AsyncWorker;
		protected internal bool AsyncSendEnabled = false;
		protected internal bool LoggingEnabled = true;
		protected internal bool LogDebug = false;
		protected internal bool IsLoggerReady = false;
		/// <summary>
		/// Set from GetLicenseInfo.IsEnabled, as FtpSessionBase does: true limits the operation to
		/// what the free version allows.
		/// </summary>
		protected internal bool HasFullLicense = false;
		protected internal string LogBaseName = "";
		protected internal int ErrorCode = 0;
		protected internal string LastError = "";
		private string logFile = null;
		private FileLogger logger = null;

		protected OftpOpBase()
		{
			AsyncWorker = new AsyncCaller(this);
		}

		/// <summary>A run whose variables fail to initialize ends there, with its log closed.</summary>
		public void Run(RSBContext context)
		{
			try
			{
				InitializeVariables(context);
			}
			catch (Exception)
			{
				if (logger != null)
				{
					logger.Close();
					logger = null;
				}
				throw;
			}
			try
			{
				ExecuteOperation();
			}
			finally
			{
				ForwardReceivedFiles();
			}
		}

		protected internal virtual void InitializeVariables(RSBContext context)
		{
			BusContext = context;
			HasFullLicense = MelmeTro.PortOps.GetLicenseInfo.IsEnabled();
			ClientSettings = new OftpSettings(DbHelper.ReadDataPath(context));
			((PortBase2)ClientSettings).Load();
			LoggingEnabled = ClientSettings.IsLoggingEnabled();
			LogDebug = ClientSettings.IsLogDebug();
		}

		protected internal abstract void ExecuteOperation();

		/// <summary>Ends the outgoing session, if one was opened, and closes the operation log.</summary>
		protected internal virtual void ForwardReceivedFiles()
		{
			if (Client != null)
			{
				try
				{
					Client.CloseSession();
				}
				catch (Exception ex)
				{
					LogWarning("Error logging off: " + FileUtils.ExceptionMessage(ex));
				}
				Client.Dispose();
				Client = null;
			}
			if (logger != null)
			{
				logger.Close();
				logger = null;
			}
		}

		protected internal virtual RSBContext GetContext()
		{
			return BusContext;
		}

		protected internal virtual RSBItem CreateItem2()
		{
			return GetContext().CreateItem() as RSBItem;
		}

		protected internal virtual void Call2(string operation, RSBItem item)
		{
			GetContext().Call(operation, item);
		}

		protected internal virtual void CallWithCallback(string operation, RSBItem item, RSBCallback callback)
		{
			GetContext().Call(operation, item, callback);
		}

		/// <summary>Records the error and ends the operation with it.</summary>
		protected internal void Fail(int code, string message)
		{
			ErrorCode = code;
			LastError = message;
			LogError4(message);
			throw new RSBException(AuxName, message);
		}

		/// <summary>
		/// Creates the client for a session from originator to destination, with the partner's
		/// host, port, password and certificates and the profile's own certificates.
		/// </summary>
		protected internal void ConfigureClient(string originator, string destination)
		{
			Client = new MelmeTroClient3(this);
			Client.SetGroupText(ClientSettings.GetSsid());
			Client.SetHostText(ClientSettings.GetPassword());
			Client.SetPasswordText(originator);
			Client.SetSessionHost(destination);
			Client.SetSessionDirectory(PartnerConfig.Ssid());
			Client.SetSessionText(PartnerConfig.Password());
			// The SSL switch also selects the default port, so the partner's port is set after it.
			Client.SetSecureBuffered(PartnerConfig.UseSsl());
			Client.SetRemoteHost(PartnerConfig.RemoteHost());
			Client.SetRemotePort(PartnerConfig.RemotePort());
			Client.SetVersionCode(PartnerConfig.Version());
			Client.SetSessionEnabled(PartnerConfig.SecureAuthentication());
			Client.SetDirectoryText(PartnerConfig.GetReceiveFolder());
			if (!FileUtils.IsNullOrEmpty(ClientSettings.PrivateCertificate()))
			{
				Client.ExecuteRecord(CertificateHelper.GetCertificateType(ClientSettings.PrivateCertificate()), ClientSettings.PrivateCertificate(), ClientSettings.PrivateCertificatePassword(), ClientSettings.PrivateCertificateSubject());
			}
			if (!FileUtils.IsNullOrEmpty(PartnerConfig.CertificatePath()))
			{
				Client.ExecuteAltRecord(CertificateHelper.GetCertificateType(PartnerConfig.CertificatePath()), PartnerConfig.CertificatePath(), "", "*");
			}
			LogInfo("Configure client:\r\n        Originator  : " + originator + "\r\n        Destination : " + destination + "\r\n        RemoteHost  : " + PartnerConfig.RemoteHost() + ":" + PartnerConfig.RemotePort());
		}

		/// <summary>Starts the OFTP session with the partner.</summary>
		protected internal void LogOn()
		{
			try
			{
				Client.AbortSession();
			}
			catch (Exception ex)
			{
				throw new RSBException("LogOn", "Unable to log on to " + PartnerConfig.RemoteHost() + ": " + FileUtils.ExceptionMessage(ex));
			}
			LogInfo("Logged on to " + PartnerConfig.RemoteHost() + ".");
		}

		/// <summary>The OFTP security level: 1 encrypted, 2 signed, 3 both.</summary>
		public static int GetEncodingCode(bool encrypt, bool sign)
		{
			return (encrypt ? 1 : 0) | (sign ? 2 : 0);
		}

		protected internal static string GetVersionName(int version)
		{
			switch (version)
			{
			case 0: return "1.2";
			case 1: return "1.3";
			case 2: return "1.4";
			default: return "2.0";
			}
		}

		/// <summary>Whether a virtual file is an OFTP 2 certificate exchange command.</summary>
		protected internal static bool IsCertificateCommand(string virtualFileName)
		{
			return virtualFileName != null && virtualFileName.StartsWith("ODETTE_CERTIFICATE_", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>A free name beside path: name_1.ext, name_2.ext ...</summary>
		protected internal static string ResolveDuplicateName(string path)
		{
			string folder = Path.GetDirectoryName(path);
			string name = Path.GetFileNameWithoutExtension(path);
			string extension = Path.GetExtension(path);
			string candidate = path;
			for (int i = 1; FileUtils.FileExists(candidate); i++)
			{
				candidate = Path.Combine(folder, name + "_" + i + extension);
			}
			return candidate;
		}

		protected internal static void CopyFile(string source, string target)
		{
			FileUtils.CopyFile(source, target, true);
		}

		/// <summary>Sends a stored file on to the port of its destination.</summary>
		protected internal void SendFileOperation(string file, string portId, string oftpFilePath)
		{
			RSBItem item = CreateItem2();
			item.SetAttr("portid", portId);
			item.SetAttr("file", file);
			item.SetAttr("oftpfilepath", oftpFilePath);
			GetContext().Call(new MelmeTro.OftpportOps.SendFile(), item);
		}

		/// <summary>Forwards the end response of a routed file to the partner that sent the file.</summary>
		protected internal void ForwardEndResponse(OftpFile file)
		{
			RSBItem item = CreateItem2();
			item.SetAttr("virtualfilename", file.GetVirtualFileName());
			item.SetAttr("virtualfiledate", file.GetVirtualFileDate());
			item.SetAttr("destination", file.GetOriginator());
			item.SetAttr("originator", file.GetDestination());
			item.SetAttr("creator", file.GetResponseCreator());
			item.SetAttr("reasoncode", FileUtils.IntToString(file.GetReasonCode()));
			item.SetAttr("reasontext", file.GetResponseReasonText());
			item.SetAttr("filehash", file.GetResponseFileHash());
			item.SetAttr("signature", file.GetResponseSignature());
			GetContext().Call(new MelmeTro.OftpportOps.SendEndResponse(), item);
		}

		/// <summary>
		/// Writes a row of the transaction log for file (direction 1 send, 2 receive; status 2 done,
		/// 1 or 3 failed, 4 received and waiting for its response).
		/// </summary>
		protected internal void WriteTransactionLog(int direction, string portId, OftpFile file, int status, bool isResponse)
		{
			try
			{
				MimeMessage3 message = file.GetMessageFile();
				RSBItem item = CreateItem2();
				item.SetAttr("portid", portId);
				item.SetAttr("messageId", file.GetLogFolder());
				item.SetAttr("direction", direction == 1 ? "Send" : "Receive");
				item.SetAttr("filename", message.GetFileName());
				item.SetAttr("filepath", message.GetSourcePath());
				item.SetAttr("filesize", "" + message.GetDataLength());
				item.SetAttr("timestamp", FlexibleDateTime.Create().FormatWith("yyyy-MM-dd'T'HH:mm:ss.fff"));
				string text;
				if (direction == 1)
				{
					text = status == 2 ? "Sent" : status == 3 || status == 1 ? "Send Error" : "Pending";
				}
				else
				{
					text = status == 2 ? "Received" : status == 1 ? "Receive Error" : status == 4 ? "Pending" : "Receive Warning";
				}
				if (isResponse)
				{
					text = text + " (EERP)";
				}
				item.SetAttr("status", text);
				GetContext().GetFeed(new MelmeTro.PortOps.SetTransactionLogs(), item);
			}
			catch (Exception ex)
			{
				LogToService("error", "Can't write log: " + FileUtils.ExceptionMessage(ex));
			}
		}

		/// <summary>Creates the operation log in the sent (1) or received (2) log folder of the port.</summary>
		protected internal void CreateLogFile(int direction)
		{
			if (!LoggingEnabled || PartnerConfig == null)
			{
				return;
			}
			LogBaseName = FlexibleDateTime.Create().FormatWith("") + (direction == 1 ? "-sent" : "-received");
			string folder = direction == 1 ? ((Port2)PartnerConfig).GetSentSubfolder() : PartnerConfig.GetReceivedSubfolder();
			try
			{
				FileUtils.EnsureDirectory(folder);
				logFile = FileUtils.CombineRelativePath(folder, LogBaseName) + ".log";
				logger = new FileLogger("OFTP", logFile);
				IsLoggerReady = true;
			}
			catch (Exception ex)
			{
				LogToService("error", "(OFTP) Unable to create log file (" + FileUtils.ExceptionMessage(ex) + ").");
			}
		}

		/// <summary>
		/// The message id of a transfer (its record's log folder, or a new id without a record);
		/// the operation log is copied into that folder of folder when the run ends.
		/// </summary>
		protected internal string GetOutputLogFile(int direction, string folder, OftpFile file, bool isAutomation)
		{
			string messageId = file != null && !FileUtils.IsNullOrEmpty(file.GetLogFolder()) ? file.GetLogFolder() : MimeMessage3.GenerateMessageId("OFTP");
			string target = FileUtils.CombineRelativePath(folder, messageId);
			FileUtils.EnsureDirectory(target);
			string name = FileUtils.IsNullOrEmpty(LogBaseName) ? messageId : LogBaseName;
			bool failed = ErrorCode != 0 || (file != null && (file.GetStatus() == 3 && file.GetReasonCode() != 0));
			OutgoingFileNames.Add(FileUtils.CombineRelativePath(target, name + (failed ? ".err" : ".log")));
			return messageId;
		}

		/// <summary>Copies the operation log to every message's log folder.</summary>
		protected internal void ArchiveLogFiles(int direction)
		{
			if (logger != null)
			{
				logger.Close();
				logger = null;
			}
			if (logFile == null || !FileUtils.FileExists(logFile))
			{
				return;
			}
			for (int i = 0; i < OutgoingFileNames.CountItems(); i++)
			{
				try
				{
					FileUtils.CopyFile(logFile, OutgoingFileNames.PeekAt(i), true);
				}
				catch (Exception ex)
				{
					LogToService("error", "(OFTP) Unable to archive log file (" + FileUtils.ExceptionMessage(ex) + ").");
				}
			}
		}

		/// <summary>Removes the operation log once it is archived or nothing was sent.</summary>
		protected internal void DeleteLogFiles()
		{
			if (logFile != null)
			{
				FileUtils.DeleteDirectory(logFile);
				logFile = null;
			}
		}

		protected internal string GetBuildInfo()
		{
			return "MelmeTro OFTP " + AuxName + " (build " + typeof(OftpOpBase).Assembly.GetName().Version + ")";
		}

		protected internal void WriteToLogFile(string level, string message)
		{
			if (logger == null)
			{
				return;
			}
			try
			{
				logger.WriteEntry("[" + FlexibleDateTime.Create().FormatWith("yyyy-MM-dd HH:mm:ss.ffff") + "]" + level + "   " + message);
			}
			catch (Exception ex)
			{
				LogToService("error", "(OFTP) Unable to write log file (" + FileUtils.ExceptionMessage(ex) + ").");
				logger = null;
			}
		}

		/// <summary>Writes to the application log: level "error", "warning" or "info".</summary>
		protected internal void LogToService(string level, string message)
		{
			RSBContext context = BusContext;
			RSBLogService log = context == null ? null : context.GetService("log.service") as RSBLogService;
			if (log == null)
			{
				return;
			}
			if (level == "error")
			{
				log.LogError(message);
			}
			else
			{
				log.Log(level, message);
			}
		}

		protected internal void LogInfo(string message)
		{
			WriteToLogFile("[Info ]", "[" + PartnerName + "] " + message);
		}

		protected internal void LogDebug2(string message)
		{
			if (LogDebug)
			{
				WriteToLogFile("[Debug]", "[" + PartnerName + "] " + message);
			}
		}

		protected internal void LogWarning(string message)
		{
			WriteToLogFile("[Warn ]", "[" + PartnerName + "] " + message);
			LogToService("warning", "(OFTP) " + message);
		}

		protected internal void LogError4(string message)
		{
			WriteToLogFile("[Error]", "[" + PartnerName + "] " + message);
			LogToService("error", "(OFTP) " + message);
		}

		// Client events (IPublicRouteSink): the client passes the OFTP session's events here.

		/// <summary>A certificate file arrived in a certificate exchange.</summary>
		public virtual void SetSessionKey(string certificateFile, int requestType)
		{
			LogInfo("[Event:CertificateReceived] " + certificateFile);
		}

		/// <summary>An end response (EERP/NERP) for a file of this session.</summary>
		public virtual void WriteRecord(string virtualFileName, string virtualFileDate, string userData, string destination, string originator, string creator, int reasonCode, string reasonText, string[] fileHash, string signature, int responseType)
		{
			LogInfo("[Event:EndResponse] file name: " + virtualFileName + " datetime: " + virtualFileDate + " destination: " + destination + " originator: " + originator + " reason: " + reasonCode);
			OftpFile file = FileStore.FindByResponse(destination, originator, virtualFileName, virtualFileDate, 0);
			if (file == null)
			{
				return;
			}
			file.SetResponseCreator(creator);
			file.SetReasonCode(reasonCode);
			file.SetResponseReasonText(reasonText);
			file.SetResponseSignature(signature);
			file.SetResponseFileHash(fileHash != null && fileHash.Length > 0 ? fileHash[0] : "");
			file.SetStatus(3);
			file.Save();
			if (PartnerConfig != null)
			{
				As2Connector.ApplySendStatus(PartnerConfig, file.GetMessageFile(), reasonCode == 0 ? 2 : 3, FileUtils.CombineRelativePath(((Port2)PartnerConfig).GetSentSubfolder(), file.GetLogFolder()));
				WriteTransactionLog(1, PartnerConfig.GetPortId(), file, reasonCode == 0 ? 2 : 3, true);
			}
			file.Finish(PartnerConfig != null ? ((Port2)PartnerConfig).GetSentSubfolder() : null);
			FileStore.Release(file);
		}

		/// <summary>A file transfer ended; a sent file waits for its end response in the pending folder.</summary>
		public virtual void WriteRow(int direction, string virtualFileName, string virtualFileDate, string destination, string originator, long bytes, string fileHash, bool[] flags)
		{
			LogInfo("[Event:EndTransfer] " + virtualFileName + " (" + bytes + " bytes).");
			OftpFile file = FileStore.FindTransfer(originator, destination, virtualFileName, virtualFileDate, 0);
			if (file == null)
			{
				return;
			}
			file.SetFileHash(fileHash);
			file.SetStatus(2);
			file.Save();
		}

		public virtual void SetStatus(int code, string message)
		{
			LogInfo("[Event:Status] code: " + code + " description: " + message);
		}

		public virtual void SendBuffer(int direction, byte[] data, int length, string text)
		{
			if (direction >= 0 && direction < LogSideNames.Length)
			{
				LogDebug2("[Event:PITrail] [" + LogSideNames[direction] + "]: " + text);
			}
		}

		public virtual void SendPacket(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			LogInfo("[Event:SSLServerAuthentication] Subject: " + subject + " Issuer: " + issuer + " Status: " + status);
		}

		public virtual void Log2(string text)
		{
			LogDebug2("[Event:SSLStatus] " + text);
		}

		/// <summary>A file transfer starts: the record of a sent file is created from its message.</summary>
		public virtual void SendList(int direction, string[] localFiles, string virtualFileName, string virtualFileDate, string destination, string originator)
		{
			string localFile = localFiles != null && localFiles.Length > 0 ? localFiles[0] : "";
			LogInfo("[Event:StartTransfer] " + virtualFileName + " (" + localFile + ").");
			MimeMessage3 message = LocalFileMap.Get(localFile) as MimeMessage3;
			if (message == null || PartnerConfig == null)
			{
				return;
			}
			OftpFile file = FileStore.CreateFile(originator, destination, 0, PartnerConfig.GetPendingInfoFolder());
			file.SetMessageFile(message);
			file.SetVirtualFileName(virtualFileName);
			file.SetVirtualFileDate(virtualFileDate);
			file.SetFileFormat(Client.GetFormatCode());
			file.SetSignedReceipt(Client.IsSessionOptionEnabled());
			file.SetSecurityLevel(Client.GetEncodingCode());
			file.SetCompressed(Client.GetFlagState());
			file.SetEncryptionAlgorithm(Client.GetEncryptionCode());
			file.SetMaxRecordSize(Client.GetMaxRecordSize());
			file.SetFileDescription(Client.ResolveText("FileDescription"));
			file.SetStatus(1);
			file.ResetLogFolder();
			file.Save();
			ReceivedFileMap.Set(localFile, file);
		}

		public virtual void WriteBlob(int direction, string virtualFileName, string virtualFileDate, string destination, string originator, long bytes, byte[] data)
		{
			LogDebug2("[Event:Transfer] " + virtualFileName + " has transferred " + bytes + " bytes.");
		}

		/// <summary>Runs operations called with AsyncSendEnabled on a worker thread.</summary>
		protected internal sealed class AsyncCaller
		{
			private readonly OftpOpBase owner;

			public AsyncCaller(OftpOpBase owner)
			{
				this.owner = owner;
			}

			public void Enqueue(string operation, RSBItem item)
			{
				ThreadPool.QueueUserWorkItem(delegate
				{
					try
					{
						owner.Call2(operation, item);
					}
					catch (Exception ex)
					{
						owner.LogToService("error", "(OFTP) " + operation + ": " + FileUtils.ExceptionMessage(ex));
					}
				});
			}
		}

		/// <summary>
		/// The record of one OFTP transfer, kept as a name=value file (its OftpPath) in the port's
		/// pending info folder while the file waits for its end response. Direction 0 send,
		/// 1 receive; status 0 queued, 1 transferring, 2 transferred, 3 response received.
		/// </summary>
		public class OftpFile
		{
			private readonly Hashtable values = new Hashtable();
			private MimeMessage3 messageFile;

			private string Text(string name)
			{
				return values[name] as string ?? "";
			}

			private int Number(string name)
			{
				return FileUtils.ParseIntOrDefault(Text(name), 0);
			}

			private void Put(string name, object value)
			{
				values[name] = value == null ? "" : value.ToString();
			}

			public string GetOriginator() { return Text("Originator"); }
			public void SetOriginator(string value) { Put("Originator", value); }
			public string GetDestination() { return Text("Destination"); }
			public void SetDestination(string value) { Put("Destination", value); }
			public int GetDirection() { return Number("Direction"); }
			public void SetDirection(int value) { Put("Direction", value); }
			public int GetStatus() { return Number("Status"); }
			public void SetStatus(int value) { Put("Status", value); }
			public string GetVirtualFileName() { return Text("VirtualFileName"); }
			public void SetVirtualFileName(string value) { Put("VirtualFileName", value); }
			public string GetVirtualFileDate() { return Text("VirtualFileDate"); }
			public void SetVirtualFileDate(string value) { Put("VirtualFileDate", value); }
			public int GetFileFormat() { return Number("FileFormat"); }
			public void SetFileFormat(int value) { Put("FileFormat", value); }
			public bool IsSignedReceipt() { return FileUtils.ParseBool(Text("SignedReceipt"), false); }
			public void SetSignedReceipt(bool value) { Put("SignedReceipt", value); }
			public int GetSecurityLevel() { return Number("SecurityLevel"); }
			public void SetSecurityLevel(int value) { Put("SecurityLevel", value); }
			public bool IsCompressed() { return FileUtils.ParseBool(Text("Compressed"), false); }
			public void SetCompressed(bool value) { Put("Compressed", value); }
			public int GetEncryptionAlgorithm() { return Number("EncryptionAlgorithm"); }
			public void SetEncryptionAlgorithm(int value) { Put("EncryptionAlgorithm", value); }
			public int GetMaxRecordSize() { return Number("MaxRecordSize"); }
			public void SetMaxRecordSize(int value) { Put("MaxRecordSize", value); }
			public string GetFileDescription() { return Text("FileDescription"); }
			public void SetFileDescription(string value) { Put("FileDescription", value); }
			public string GetFileHash() { return Text("FileHash"); }
			public void SetFileHash(string value) { Put("FileHash", value); }
			public string GetLogFolder() { return Text("LogFolder"); }
			public void ResetLogFolder() { Put("LogFolder", MimeMessage3.GenerateMessageId("OFTP")); }
			public string GetResponseCreator() { return Text("ResponseCreator"); }
			public void SetResponseCreator(string value) { Put("ResponseCreator", value); }
			public int GetReasonCode() { return Number("ReasonCode"); }
			public void SetReasonCode(int value) { Put("ReasonCode", value); }
			public string GetResponseReasonText() { return Text("ResponseReasonText"); }
			public void SetResponseReasonText(string value) { Put("ResponseReasonText", value); }
			public string GetResponseSignature() { return Text("ResponseSignature"); }
			public void SetResponseSignature(string value) { Put("ResponseSignature", value); }
			public string GetResponseFileHash() { return Text("ResponseFileHash"); }
			public void SetResponseFileHash(string value) { Put("ResponseFileHash", value); }
			/// <summary>The folder the record file is kept in.</summary>
			public string GetFilePath() { return Text("FilePath"); }
			public void SetFilePath(string value) { Put("FilePath", value); }
			/// <summary>The record file itself; empty until it is first saved.</summary>
			public string GetOftpPath() { return Text("OftpPath"); }
			public void SetOftpPath(string value) { Put("OftpPath", value); }

			/// <summary>The message of the transferred file (its local file is the message's source).</summary>
			public MimeMessage3 GetMessageFile()
			{
				if (messageFile == null)
				{
					messageFile = new MimeMessage3(FileUtils.IsNullOrEmpty(GetLogFolder()) ? MimeMessage3.GenerateMessageId("OFTP") : GetLogFolder());
					messageFile.SetSourcePath(Text("MessageFile"));
				}
				return messageFile;
			}

			public void SetMessageFile(MimeMessage3 message)
			{
				messageFile = message;
				Put("MessageFile", message.GetSourcePath());
			}

			/// <summary>Writes the record file, in the record's folder, under a new name the first time.</summary>
			public void Save()
			{
				if (messageFile != null)
				{
					Put("MessageFile", messageFile.GetSourcePath());
				}
				if (FileUtils.IsNullOrEmpty(GetOftpPath()))
				{
					FileUtils.EnsureDirectory(GetFilePath());
					Put("OftpPath", FileUtils.CombineRelativePath(GetFilePath(), MimeMessage3.GenerateMessageId("OFTP") + ".oftp"));
				}
				StringWriter writer = new StringWriter();
				foreach (DictionaryEntry entry in values)
				{
					writer.Write(entry.Key + "=" + ((string)entry.Value).Replace("\r", "").Replace("\n", " ") + "\n");
				}
				File.WriteAllText(GetOftpPath(), writer.ToString());
			}

			public static OftpFile Load(string oftpPath)
			{
				OftpFile file = new OftpFile();
				foreach (string line in File.ReadAllLines(oftpPath))
				{
					int separator = line.IndexOf('=');
					if (separator > 0)
					{
						file.values[line.Substring(0, separator)] = line.Substring(separator + 1);
					}
				}
				file.Put("OftpPath", oftpPath);
				return file;
			}

			/// <summary>Marks the transfer failed and writes the error into its log folder.</summary>
			public void MarkFailed(string logFolder, string errorMessage)
			{
				SetReasonCode(GetReasonCode() == 0 ? 99 : GetReasonCode());
				SetResponseReasonText(errorMessage);
				FileUtils.EnsureDirectory(logFolder);
				FileUtils.AppendText(errorMessage + FileUtils.ValueSeparator, FileUtils.CombineRelativePath(logFolder, "error.log"));
				Save();
			}

			/// <summary>Ends the transfer: the record leaves the pending folder for the log folder.</summary>
			public void Finish(string logRoot)
			{
				if (FileUtils.IsNullOrEmpty(logRoot) || FileUtils.IsNullOrEmpty(GetOftpPath()) || !FileUtils.FileExists(GetOftpPath()))
				{
					return;
				}
				string folder = FileUtils.CombineRelativePath(logRoot, GetLogFolder());
				FileUtils.EnsureDirectory(folder);
				string target = FileUtils.CombineRelativePath(folder, Path.GetFileName(GetOftpPath()));
				FileUtils.CopyFile(GetOftpPath(), target, true);
				FileUtils.DeleteDirectory(GetOftpPath());
				Put("OftpPath", target);
			}

			/// <summary>Keeps a copy of the end response in the log folder of the other port.</summary>
			public void SaveResponse(string logRoot, bool overwrite)
			{
				string folder = FileUtils.CombineRelativePath(logRoot, GetLogFolder());
				FileUtils.EnsureDirectory(folder);
				string target = FileUtils.CombineRelativePath(folder, "response.oftp");
				if (overwrite || !FileUtils.FileExists(target))
				{
					File.WriteAllText(target, "Creator=" + GetResponseCreator() + "\nReasonCode=" + GetReasonCode() + "\nReasonText=" + GetResponseReasonText() + "\nFileHash=" + GetResponseFileHash() + "\nSignature=" + GetResponseSignature() + "\n");
				}
			}

			/// <summary>Notes a received certificate exchange in the log folder.</summary>
			public void WriteCertificateLog(string logRoot)
			{
				string folder = FileUtils.CombineRelativePath(logRoot, GetLogFolder());
				FileUtils.EnsureDirectory(folder);
				FileUtils.AppendText("Certificate exchange " + GetVirtualFileName() + " from " + GetOriginator() + ": " + GetMessageFile().GetSourcePath() + FileUtils.ValueSeparator, FileUtils.CombineRelativePath(folder, "certificate.log"));
			}
		}

		/// <summary>
		/// The records of the transfers in flight, shared by every OFTP operation of the process so
		/// that an end response arriving at the server finds the record its send created.
		/// </summary>
		public sealed class OftpFileStore
		{
			public static readonly OftpFileStore Shared = new OftpFileStore();
			private readonly ArrayList files = new ArrayList();

			public OftpFile CreateFile(string originator, string destination, int direction, string folder)
			{
				OftpFile file = new OftpFile();
				file.SetOriginator(originator);
				file.SetDestination(destination);
				file.SetDirection(direction);
				file.SetFilePath(folder);
				lock (files)
				{
					files.Add(file);
				}
				return file;
			}

			/// <summary>The record saved at oftpPath, kept in the store from now on.</summary>
			public OftpFile Load(string oftpPath)
			{
				lock (files)
				{
					foreach (OftpFile file in files)
					{
						if (string.Equals(file.GetOftpPath(), oftpPath))
						{
							return file;
						}
					}
					OftpFile loaded = OftpFile.Load(oftpPath);
					files.Add(loaded);
					return loaded;
				}
			}

			/// <summary>The record of the file from originator to destination with this name and date.</summary>
			public OftpFile FindTransfer(string originator, string destination, string virtualFileName, string virtualFileDate, int direction)
			{
				lock (files)
				{
					foreach (OftpFile file in files)
					{
						if (file.GetDirection() == direction && string.Equals(file.GetOriginator(), originator) && string.Equals(file.GetDestination(), destination)
							&& string.Equals(file.GetVirtualFileName(), virtualFileName) && string.Equals(file.GetVirtualFileDate(), virtualFileDate))
						{
							return file;
						}
					}
				}
				return null;
			}

			/// <summary>The record an end response from responder to requester answers.</summary>
			public OftpFile FindByResponse(string requester, string responder, string virtualFileName, string virtualFileDate, int direction)
			{
				return FindTransfer(requester, responder, virtualFileName, virtualFileDate, direction);
			}

			public void Release(OftpFile file)
			{
				lock (files)
				{
					files.Remove(file);
				}
			}

			/// <summary>Saves every record that has a record file.</summary>
			public void Flush()
			{
				lock (files)
				{
					foreach (OftpFile file in files)
					{
						if (!FileUtils.IsNullOrEmpty(file.GetOftpPath()))
						{
							file.Save();
						}
					}
				}
			}
		}

		/// <summary>Work a server session does after the partner disconnects (state 0 forward the end
		/// response, 1 forward a file, 2 send back certificates, 3 process a response).</summary>
		public sealed class ForwardTask
		{
			private int state;
			private readonly Hashtable attributes = new Hashtable();

			public int GetState() { return state; }
			public void SetState(int value) { state = value; }
			public object GetAttribute(string name) { return attributes[name]; }
			public void SetAttribute(string name, object value) { attributes[name] = value; }
		}
	}
}
