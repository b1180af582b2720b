/*
 * Abstract base for one SCP transfer run. ExecuteSession stores the RSB context, loads the port's
 * ScpSettings and the connection profile, and configures a SecureShellClient that reports its
 * events back to this object. It then hands control to the subclass's RunTransfer, which can use
 * OpenConnection, IsFileOutdated and WriteTransactionLog. Every event and step goes to a per-run
 * log through WriteLog, which opens the logger lazily via EnsureLogOpen. CleanupSession runs in a
 * finally block after each run: it disconnects, closes the log, and copies the log to each path in
 * FileList.
 */
using System;
using System.IO;
using MelmeTro;
using MelmeTro.PortOps;

namespace QuadeRix
{
	public abstract class ScpSessionBase : IPublicChunkSink
	{
		/// <summary>
		/// The constructor sets these to empty or false. Only PortId, IsAutomatic and LicenseValid
		/// are assigned here. OperationName prefixes every wrapped exception and, in
		/// CleanupSession, picks the sent or received log folder.
		/// </summary>
		protected internal string OperationName, HostName, UserName, PortId, ClientTag;
		protected internal bool LicenseValid, IsReady, IsAutomatic, HasError;
		protected internal ScpSettings Settings;
		protected internal ConnectionProfile SecurityProfile;
		protected internal SecureShellClient SshClient;
		protected internal RSBContext Context;
		protected internal string StatusText;
		protected internal long ByteCount;
		protected internal bool IsRecursive;
		/// <summary>
		/// Holds the open FileLogger in Context, which is null while no log is open, and a Done
		/// flag that is set when ExecuteSession fails.
		/// </summary>
		private MelmeTro.help.mft.pg_op_filecopy_rst.PendingCopy pendingCopy;
		/// <summary>
		/// Timestamp plus "-sent" or "-received", set by OpenLogFile. Until then it is empty, so
		/// the log paths built elsewhere end in just ".log".
		/// </summary>
		private string logName;
		/// <summary>
		/// Target paths that WriteFileList copies the finished log to. When it is non-empty,
		/// CleanupSession also deletes the original log.
		/// </summary>
		protected internal TypedList<string> FileList;
		protected internal UntypedList TransferOptions;
		protected internal ObjectTable ReportStore;

		/// <summary>
		/// Called last in ExecuteSession, after the client is fully configured. ExecuteSession does
		/// not call OpenConnection itself.
		/// </summary>
		protected internal abstract void RunTransfer();

		protected internal virtual void RaiseUnknownOutput()
		{
			throw ProxySettings.CreateException(OperationName, "Unknown own output method.");
		}

		protected internal void PushLogItem(string str, string rFile)
		{
			Context.PushItem(str + " log for " + rFile + ".", null);
		}

		protected internal virtual void ExecuteSession(RSBContext c)
		{
			try
			{
				Context = c;
				PortId = c.GetInput("portid");
				LicenseValid = GetLicenseInfo.IsEnabled();
				IsAutomatic = FileUtils.ParseBool(c.GetInput("isauto"), false);
				// The client gets this object as its sink, so the On* callbacks below receive its
				// events.
				SshClient = new SecureShellClient(this);
				// The port lookup is cast to ScpSettings. A lookup result of another type throws
				// here, and the catch below reports it wrapped with OperationName.
				this.Settings = (ScpSettings)Port2.GetPort(DbHelper.ReadDataPath(c), c.GetInput("portid"));
				SecurityProfile = new ConnectionProfile(DbHelper.ReadDataPath(c));

				ProxySettings.ConfigureProxy(SshClient, SecurityProfile, this.Settings);
				// Options go to the client as name=value text. FIPS mode is the inverse of
				// AllowNonFipsAlgorithms.
				SshClient.ReadTerminalText("UseFipsCompliantAPI=" + !SecurityProfile.AllowNonFipsAlgorithms());
				SshClient.ReadTerminalText("LogSSHPackets=" + this.Settings.IsLogSshPackets());
				SshClient.ReadTerminalText("SendEOFBeforeCloseChannel=" + this.Settings.IsSendEofBeforeCloseChannel());
				SshClient.ReadTerminalText("LogDebug=" + this.Settings.IsLogDebug());
				// The assignment inside the expression stores the GetSentSubfolder value in
				// IsRecursive and sends the same value to the client.
				SshClient.ReadTerminalText("RecursiveMode=" + (IsRecursive = this.Settings.GetSentSubfolder()));
				SshClient.SetAuthMethod(this.Settings.GetAuthMode());
				SshClient.SetTerminalType(this.Settings.GetUser());
				// A private key is loaded for Socks5Type or TunnelType, and SetTerminalName is
				// called below for Socks4Type or TunnelType, so TunnelType gets both.
				if (SshClient.GetAuthMethod() == ProxySettings.Socks5Type || SshClient.GetAuthMethod() == ProxySettings.TunnelType)
				{
					WriteLog("Attempting to load private key for authentication.");
					SshClient.SendAuthHeader(CertificateHelper.GetCertificateType(this.Settings.GetClientCertPath()), this.Settings.GetClientCertPath(), this.Settings.DataDirectory(), "*");
					WriteLog("Private key loaded successfully.");
				}
				if (SshClient.GetAuthMethod() == ProxySettings.Socks4Type || SshClient.GetAuthMethod() == ProxySettings.TunnelType)
				{
					SshClient.SetTerminalName(this.Settings.GetSettings());
				}
                
				// The server key value is tried in order: "*" accepts any host key, an existing
				// file is loaded as a key, a value matching MacAddressPattern is passed as a
				// fingerprint, and anything else is sent as US-ASCII bytes. An empty value skips
				// all of these.
				string sshServerFingerprint = FileUtils.TrimOrEmpty(this.Settings.GetServerCert());

				if (!FileUtils.IsNullOrEmpty(sshServerFingerprint))
				{
					if (TextHelper2.Matches(sshServerFingerprint, "*", 781, 826))
					{
						SshClient.ReadTerminalText("SSHAcceptAnyServerHostKey=true");
					}
					else if (FileUtils.FileExists(sshServerFingerprint))
					{
						SshClient.SendHeaderMessage(CertificateHelper.GetCertificateType(sshServerFingerprint), sshServerFingerprint, null, "");
					}
					else if (CertificateHelper.MacAddressPattern.IsMatch(sshServerFingerprint))
					{
						SshClient.ReadTerminalText("SSHAcceptServerHostKeyFingerprint=" + sshServerFingerprint);
					}
					else
					{
						SshClient.SendMessageBytes(FileUtils.GetEncodedBytes(sshServerFingerprint, "US-ASCII"));
					}
				}

				if (!FileUtils.IsNullOrEmpty(this.Settings.GetMacAlgorithms()))
				{
					SshClient.ReadTerminalText("SSHMacAlgorithms=" + this.Settings.GetMacAlgorithms());
				}

				if (!FileUtils.IsNullOrEmpty(this.Settings.GetPendingFolder()))
				{
					SshClient.SetHostKeyAlgorithm(this.Settings.GetPendingFolder());
				}

				string userKnownHosts = SecurityProfile.LocalHost();

				if (!FileUtils.IsNullOrEmpty(userKnownHosts))
				{
					SshClient.SetHostName(userKnownHosts);
				}

				// The timeout is applied again before RunTransfer; OpenConnection also sets it
				// before connecting.
				this.SshClient.SetTerminalHeight(this.Settings.GetTimeout());
				RunTransfer();
			}
			catch (Exception ex)
			{
				// On failure the error goes to the session log and, if a log service exists, to
				// the service log. It is then rethrown as an OperationName exception, and the
				// finally block still runs CleanupSession.
				this.pendingCopy.Done = true;
				WriteLog(FileUtils.ExceptionMessage(ex));

				RSBLogService logService = (RSBLogService)c.GetService("log.service");

				if (logService != null)
				{
					logService.LogError(ex);
				}

				throw ProxySettings.CreateException(OperationName, FileUtils.ExceptionMessage(ex));
			}
			finally
			{
				CleanupSession();
			}
		}
		/// <summary>
		/// CloseConnection runs before CloseLogFile so that its log-off lines reach the still-open
		/// log. Direction 2 (received folder) is chosen when OperationName matches "download",
		/// otherwise 1 (sent folder). The original log is deleted only after it has been copied to
		/// at least one FileList path.
		/// </summary>
		protected internal virtual void CleanupSession()
		{
			CloseConnection();
			CloseLogFile();
			int i = TextHelper2.Matches(OperationName, "download", 916, 931) ? 2 : 1;
			WriteFileList(i);
			if (FileList.CountItems() > 0)
			{
				DeleteLogFile(i);
			}
		}
		/// <summary>
		/// host stays null in the error text if GetRemoteHost itself throws. Any failure while
		/// connecting is rethrown with the host name and the cause.
		/// </summary>
		protected internal void OpenConnection()
		{
			string host = null;
			int port = 0;

			try
			{
				host = this.Settings.GetRemoteHost();
				port = this.Settings.GetRemotePort();
				this.SshClient.SetTerminalHeight(this.Settings.GetTimeout());
				WriteLog("Logging on to " + host + " at port " + FileUtils.IntToString(port) + ".");
				this.SshClient.SendLine(host, port);
				WriteLog("Successfully logged in to " + host + ".");
			}
			catch (Exception ex)
			{
				throw ProxySettings.CreateException(OperationName, "Error establishing connection to " + host + "\r\n\t" + FileUtils.ExceptionMessage(ex));
			}
		}
		/// <summary>
		/// Does nothing when no client was created. Otherwise it logs, resets the channel and logs
		/// completion.
		/// </summary>
		protected internal void CloseConnection()
		{
			if (this.SshClient != null)
			{
				WriteLog("Logging off of " + this.Settings.GetRemoteHost() + ".");
				this.SshClient.ResetChannel();
				WriteLog("SCP session complete.");
			}
		}
		/// <summary>
		/// Returns true at the first test that holds. With newerThan set and no local file, the
		/// result is true. Otherwise minSize is parsed as a date, and the file's last-write ticks
		/// plus modDelayMillis must fall on the right side of it: below it when newerThan is set,
		/// above it when not. Then maxSize, parsed as a float, must equal the file size. For
		/// example, maxSize "100" with a 120-byte file returns true. If neither value is given, the
		/// result is false.
		/// </summary>
		protected internal bool IsFileOutdated(string file, string minSize, string maxSize, bool newerThan, long modDelayMillis)
		{
			bool func;
			if (!(!newerThan || FileUtils.FileExists(file)))
			{
				func = true;
			}
			else
			{
				if (!FileUtils.IsNullOrEmpty(minSize))
				{
					FlexibleDateTime size = FlexibleDateTime.ParseWithDefaultCulture(minSize, false);
					long minimumSize = size.GetTicks();
					DateTime loc = File.GetLastWriteTime(file);
					long time = MimeEnvelope.GetTicks(ref loc, 660, 653) + modDelayMillis;
					if (newerThan)
					{
						if (time < minimumSize)
						{
							func = true;
							return func;
						}
					}
					else if (time > minimumSize)
					{
						func = true;
						return func;
					}
				}

				if (!FileUtils.IsNullOrEmpty(maxSize))
				{
					if (!(FileUtils.ParseFloatOrDefault(maxSize, 0f) == FileUtils.GetFileSizeSafe(file)))
					{
						func = true;
						return func;
					}
				}

				func = false;
			}
			return func;
		}
		/// <summary>
		/// When no logger is open, EnsureLogOpen is tried first. If it leaves Context null, as the
		/// empty base hook does, WriteEntry fails. That failure and any other are reported to the
		/// log service, and the logger is closed instead of the error being passed to the caller.
		/// </summary>
		protected internal virtual void WriteLog(string str)
		{
			try
			{
				if (this.pendingCopy.Context == null)
				{
					EnsureLogOpen();
				}

				this.pendingCopy.Context.WriteEntry(str);
			}
			catch (Exception ex)
			{
				RSBLogService logService = (RSBLogService)this.Context.GetService("log.service");

				if (logService != null)
				{
					logService.LogError("(SCP) Unable to write log file (" + FileUtils.ExceptionMessage(ex) + " ).");
				}

				CloseLogFile();
			}
		}
		/// <summary>
		/// Empty hook that WriteLog calls when no log is open. A subclass can open one here, for
		/// example with OpenLogFile.
		/// </summary>
		protected internal virtual void EnsureLogOpen()
		{
		}
		/// <summary>
		/// d == 1 selects the sent subfolder and "-sent"; any other value selects the received
		/// subfolder and "-received". The folder is created before the FileLogger opens
		/// folder/logName.log. Any failure becomes a BusException naming the log.
		/// </summary>
		protected internal void OpenLogFile(int d)
		{
			this.logName = (FlexibleDateTime.Create().FormatWith("")) + (d == 1 ? "-sent": "-received");

			try
			{
				string logdir = d == 1 ? ((Port2)this.Settings).GetSentSubfolder() : this.Settings.GetReceivedSubfolder();
				FileUtils.CreateDirectory(Context, logdir);
				this.pendingCopy.Context = new FileLogger("SCP", FileUtils.CombineRelativePath(logdir, this.logName) + ".log");
			}
			catch (Exception ex)
			{
				throw new BusException("unable to create logfile" + this.logName);
			}
		}
		/// <summary>
		/// Errors on close are ignored, and the reference is cleared in finally so that the next
		/// WriteLog goes through EnsureLogOpen again.
		/// </summary>
		protected internal void CloseLogFile()
		{
			if (this.pendingCopy.Context != null)
			{
				try
				{
					this.pendingCopy.Context.Close();
				}
				catch (Exception ex)
				{
				}
				finally
				{
					this.pendingCopy.Context = null;
				}
			}
		}
		/// <summary>
		/// Builds the same folder/logName.log path as OpenLogFile for direction d and removes that
		/// file if it exists.
		/// </summary>
		protected internal void DeleteLogFile(int d)
		{
			try
			{
				string logFile = FileUtils.CombineRelativePath(d == 1 ? ((Port2)this.Settings).GetSentSubfolder() : this.Settings.GetReceivedSubfolder(), this.logName) + ".log";
				if (FileUtils.FileExists(logFile))
				{
					FileUtils.DeleteDirectory(logFile);
				}
			}
			catch (Exception ex)
			{
				throw new BusException("Exception happens during delete log: " + this.logName);
			}
		}
		/// <summary>
		/// Copies the log, with overwrite, to each FileList path. Nothing is copied when the log
		/// file does not exist.
		/// </summary>
		protected internal void WriteFileList(int d)
		{
			try
			{
				string filename = FileUtils.CombineRelativePath(d == 1 ? ((Port2)this.Settings).GetSentSubfolder() : this.Settings.GetReceivedSubfolder(), this.logName) + ".log";
				if (FileUtils.FileExists(filename))
				{
					for (int i = 0; i < this.FileList.CountItems(); i++)
					{
						FileUtils.CopyFile(filename, this.FileList.PeekAt(i), true);
					}
				}
			}
			catch (Exception ex)
			{
				throw new BusException("Exception happens during delete log: " + this.logName);
			}
		}
		/// <summary>
		/// Creates the folder path/uniqueid and submits a transaction record through
		/// SetTransactionLogs. If the record fails, the error is logged and the log copy below
		/// still runs.
		/// </summary>
		protected internal void WriteTransactionLog(string uniqueid, string path, MimeMessage3 file, int direction, int status)
		{
			try
			{
				path = FileUtils.CombineRelativePath(path, uniqueid);
				FileUtils.EnsureDirectory(path);

				object item;

				try
				{
					item = this.Context.CreateItem();
					((RSBItem)item).SetAttr("portid", this.Settings.GetPortId());
					((RSBItem)item).SetAttr("messageId", uniqueid);
					((RSBItem)item).SetAttr("direction", direction == 1 ? "Send" : "Receive");
					((RSBItem)item).SetAttr("filename", file.GetFileName());
					((RSBItem)item).SetAttr("filepath", file.GetSourcePath());
					((RSBItem)item).SetAttr("filesize", "" + file.GetDataLength());
					((RSBItem)item).SetAttr("timestamp", "" + FlexibleDateTime.Create().FormatWith("yyyy-MM-dd'T'HH:mm:ss.fff"));
					// Send (direction 1) maps status 2 to Sent and 3 to Send Error. Receive maps 2
					// to Received, 1 to Receive Error and 3 to Receive Warning. Any other status
					// gives Unknown.
					if (direction == 1)
					{
						if (status == 2)
						{
							((RSBItem)item).SetAttr("status", "Sent");
						}
						else if (status == 3)
						{
							((RSBItem)item).SetAttr("status", "Send Error");
						}
						else
						{
							((RSBItem)item).SetAttr("status", "Unknown");
						}
					}
					else
					{
						if (status == 2)
						{
							((RSBItem)item).SetAttr("status", "Received");
						}
						else if (status == 1)
						{
							((RSBItem)item).SetAttr("status", "Receive Error");
						}
						else if (status == 3)
						{
							((RSBItem)item).SetAttr("status", "Receive Warning");
						}
						else
						{
							((RSBItem)item).SetAttr("status", "Unknown");
						}
					}

					this.Context.GetFeed(new SetTransactionLogs(), (RSBItem)item);
				}
				catch (Exception ex)
				{
					((RSBLogService)this.Context.GetService("log.service")).LogError("Can't write send log: " + FileUtils.ExceptionMessage(ex));
				}

				// The extension is ".err" only for send status 3 or direction 2 with status 1. For
				// example, direction 1 with status 3 gives logName.err, and direction 2 with
				// status 3 gives logName.log.
				string name = this.logName + (direction == 1 && status == 3 || direction == 2 && status == 1 ? ".err" : ".log");
				SessionHandler.CollectState(this.FileList, FileUtils.CombineRelativePath(path, name), 280, 381);
			}
			catch (Exception ex)
			{
				((RSBLogService)this.Context.GetService("log.service")).LogError("Unable to create a PI trail log for file transfer: " + FileUtils.ExceptionMessage(ex));
			}
		}
		/// <summary>
		/// Each client event callback only writes its codes and text to the session log.
		/// </summary>
		public void OnStatusChanged(int code, string desc)
		{
			WriteLog("Connect: code:" + code + " desc:" + desc);
		}
		public void OnMessageReceived(string host, int st, string desc)
		{
			WriteLog("Connection Status: code:" + st + " desc:" + desc);
		}
		public void OnErrorReported(int d, string desc)
		{
			WriteLog("Disconnect: code:" + d + " desc:" + desc);
		}
		public virtual void OnRecordUpdated(int d, string lfile, string rfile, string rpath)
		{
			WriteLog("EndTransfer: LocalFile: " + lfile);
			WriteLog("EndTransfer: RemoteFile: " + rfile);
			WriteLog("EndTransfer: RemotePath: " + rpath);
		}
		public virtual void OnRecordInserted(int d, string err, string lfile, string rfile, string rpath)
		{
			WriteLog("Transaction error.");
			WriteLog("Error: " + err);
			WriteLog("LocalFile: " + lfile);
			WriteLog("RemoteFile: " + rfile);
		}
		/// <summary>
		/// List and search results are ignored.
		/// </summary>
		public void OnListReceived(string[] files)
		{
		}
		public void OnSearchResult(string rpath, string pattern, string lpath, string[] files, bool isdir)
		{
		}
		public virtual void OnBinaryReceived(byte[] serverkeys, string fingerprint, string keyalg, bool[] accept)
		{
			WriteLog("ServerAuthentication: fingerprint:" + fingerprint);
			WriteLog("ServerAuthentication: keyalgorithm:" + keyalg);
			// accept[0] is only read, so the host key decision is left as the client set it.
			WriteLog("ServerAuthentication: accept:" + accept[0]);
		}
		public void OnWarning(string msg)
		{
			WriteLog("SSHStatus: " + msg);
		}
		public virtual void OnBatchResult(int d, string lfile, string rfile, string rpath, string[] options)
		{
			WriteLog("StartTransfer: File " + lfile);
		}
		public virtual void OnFileChunk(int d, string lfile, string rfile, string lpath, long tbytes, int per, byte[] decrsa)
		{
			WriteLog("Transferred " + FileUtils.LongToString(tbytes) + " bytes, completed " + FileUtils.IntToString(per) + "%.");
		}
		/// <summary>
		/// pendingCopy is created first because later lines set its Context and Done fields.
		/// </summary>
		protected ScpSessionBase()
		{
			pendingCopy = new MelmeTro.help.mft.pg_op_filecopy_rst.PendingCopy();
			OperationName = "";
			HostName = "";
			UserName = "";
			PortId = "";
			LicenseValid = false;
			IsReady = false;
			IsAutomatic = false;
			ClientTag = "";
			TransferOptions = new UntypedList();
			HasError = false;
			ReportStore = new ObjectTable();
			SshClient = null;
			Context = null;
			StatusText = "";
			ByteCount = 0L;
			IsRecursive = false;
			pendingCopy.Context = null;
			logName = "";
			pendingCopy.Done = false;
			FileList = new TypedList<string>();
		}
	}
}
