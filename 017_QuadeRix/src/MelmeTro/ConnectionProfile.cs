/*
 * Runs an AS2 restart for one port and defines the configuration profiles that such operations
 * read. RestartFile.Exec checks licensing, then loads the port, the AS2 profile and the stored
 * message from the port's send folder. It takes a lock keyed by the etag and restarts the transfer
 * through EdiClient2. Once the restart is attempted, it records the send status and a
 * transaction-log item whether the restart succeeds or fails. ConnectionProfile wraps one settings
 * section: typed getters read values by lowercase key, MapKey turns those keys into stored names,
 * and the load and save hooks merge defaults or the shared Application section.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Web;
using System.Windows.Forms;
using System.Xml.Xsl;
using System.Management;
using QuadeRix;
namespace MelmeTro
{
	namespace As2portOps
	{
		/// <summary>
		/// Works as an RSB operation: Info describes the inputs, and Exec does the work and reports
		/// through the context's outputs and pushed item. Context and SelectedIndex are inherited.
		/// </summary>
		public class RestartFile : PortOperation, RSBOperation
		{
			/// <summary>
			/// These numeric codes go out as the "result" output and to
			/// As2Connector.ApplySendStatus, and the finally block turns them into status text, so
			/// changing a value changes what every reader sees.
			/// </summary>
			private const int StatusNotSent = 0;
			private const int StatusPendingMdn = 1;
			private const int StatusSent = 2;
			private const int StatusSendError = 3;

			/// <summary>
			/// Returns the send folder joined with the file name, but throws unless the resolved
			/// file lies inside that folder.
			/// </summary>
			private static string ResolveSendFilePath(string sendFolder, string fileName)
			{
				string path = FileUtils.CombineRelativePath(sendFolder, fileName);
				// An empty or null send folder means the process's current directory.
				string baseDir = Path.GetFullPath(string.IsNullOrEmpty(sendFolder) ? "." : sendFolder);
				// The trailing separator keeps a sibling folder from passing the prefix test:
				// without it, "C:\data\send2\x" would match base "C:\data\send".
				if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					baseDir += Path.DirectorySeparatorChar;
				}
				string fullPath = Path.GetFullPath(path);
				// For example, base "C:\data\send\" and file "..\x.txt" resolve to
				// "C:\data\x.txt", which fails the test and throws. The comparison ignores case.
				if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
				{
					throw new RSBException("RestartFile", "The restart file must be located in the send folder.");
				}
				// The combined path is returned, not the fully resolved one.
				return path;
			}

			/// <summary>
			/// Builds the operation's self-description as an XML string listing its three required
			/// inputs and its result output.
			/// </summary>
			public string Info()
			{
				string xml = "<rsb:info desc='Restart a session to a partner'>";
				xml += "<input name='portid' desc='The id of the port.' required='true'/>";
				xml += "<input name='etag' desc='The etag.' required='true'/>";
				xml += "<input name='filename' desc='The restart file name.' required='true'/>";
				xml += "<output name='result' desc='The result of the process.' /></rsb:info>";
				return xml;
			}
			public void Exec(RSBContext context)
			{
				// When GetLicenseInfo.IsEnabled returns true, the operation throws before it reads
				// any input or touches any state.
				bool isRestrictMode = MelmeTro.PortOps.GetLicenseInfo.IsEnabled();
				if (isRestrictMode)
				{
					throw new RSBException("RestartFile", "AS2 Restart only available in paid version.");
				}
				Context = context;
				object etag = context.GetInput("etag");
				object fileName = context.GetInput("filename");
				// Stays StatusNotSent until the inner try sets Sent or PendingMdn, or its catch
				// sets SendError. The finally block logs whichever value it holds.
				int status = StatusNotSent;
				string messageId = "";
				// Failures in these four statements, including the send-folder check, happen
				// outside both try blocks. They propagate without the logging and wrapping done by
				// the outer catch.
				As2Profile port = new As2Profile(DbHelper.ReadDataPath(context));
				AS2Port endpoint = (AS2Port)Port2.GetPort(DbHelper.ReadDataPath(context), context.GetInput("portid"));
				EdiClient2 prov = new EdiClient2();
				MimeMessage3 sendFile = MimeMessage3.LoadMessage(endpoint.GetPortId(), ResolveSendFilePath(endpoint.GetSendFolder(), (string)fileName));
				try
				{
					// Reads the lock file for this etag from the port's lock folder. An empty key
					// means no lock was obtained.
					string loogKey = FileLockHelper.ReadLockedFile(context, endpoint.GetLockFolder(), (string)etag);
					if (port.IsThreadSafe())
					{
						// With a thread-safe profile, an empty lock key means another run already
						// holds this etag, so this run gives up.
						if (FileUtils.IsNullOrEmpty(loogKey))
						{
							((RSBLogService)context.GetService("log.service")).Log("debug", "[" + etag + "] is sending already, so skip.");
							// This return comes before the inner try, so nothing is released, no
							// outputs are set and no send log is written.
							return;
						}
					}
					try
					{
						prov.Config("GuiAvailable=false");
						// A port-level MessageID value overrides the client's message id before
						// the restart.
						if (!FileUtils.IsNullOrEmpty(endpoint.GetValue("%MessageID%")))
						{
							prov.SetMessageId(endpoint.GetValue("%MessageID%"));
						}
						if (!FileUtils.IsNullOrEmpty(endpoint.GetRestartPath()))
						{
							prov.SetRestartDirectory(endpoint.GetRestartPath());
						}
						prov.SetEtag(etag as string);
						// Restart runs after the restart directory and etag are set, because it
						// reads them to resume the session.
						prov.Restart();
						// load custom params
						string customData = prov.Config("CustomData");
						// CustomData comes back from the client after the restart. When it is
						// missing, messageId stays "" and the message ids are left unchanged.
						if (customData != null)
						{
							Array arrCustomData = FileUtils.SplitByString(customData, FileUtils.ValueSeparator);
							if (arrCustomData != null && arrCustomData.Length > 0)
							{
								// The first field of the split CustomData becomes the message id
								// used for outputs and for the stored message.
								messageId = arrCustomData.GetValue(0) as string;
								object dictCustomDatas = FileUtils.SplitString(prov.GetLogDirectory(), "*");
								// The client's log directory string is split on "*" into file
								// paths. Those files are copied into the template path for this
								// message only when a lock key was obtained.
								if (dictCustomDatas is string[] && loogKey.Length > 0)
								{
									object messageId2Do = endpoint.GetValue(messageId);
									foreach (string dic in dictCustomDatas as string[])
									{
										FileUtils.CopyFileIfNewer(dic, FileUtils.ResolveTemplatePath(context, FileUtils.GetPathName(dic), (string)messageId2Do));
									}
								}
								// Makes sure the log directory exists before ApplySendStatus
								// writes into it in the finally block.
								FileUtils.CreateFolderRecursive(prov.GetLogDirectory());
								// The client's id becomes the port's setting named by messageId,
								// while the stored message keeps messageId itself.
								prov.SetMessageId(endpoint.GetValue(messageId));
								sendFile.SetMessageId(messageId);
							}
						}
						// A synchronous MDN, or no MDN at all, means the exchange finished with
						// this call. An asynchronous MDN leaves the message waiting for the
						// receipt.
						if (endpoint.IsSyncMdnDelivery() || !endpoint.IsMdnRequested())
						{
							status = StatusSent;
						}
						else
						{
							// NOTE: This means that a PendingMDN.
							status = StatusPendingMdn;
						}
						// Outputs are set before PushItem so that the pushed item carries them.
						context.SetOutput("messageid", messageId);
						context.SetOutput("as2messageid", prov.GetMessageId());
						context.SetOutput("result", FileUtils.IntToString(status));
						context.PushItem();
					}
					catch (Exception ex)
					{
						LogError2("[RestartFile] RestartFile Failed: " + FileUtils.ExceptionMessage(ex));
						// Sets SendError before rethrowing so the finally block records the
						// failure.
						status = StatusSendError;
						throw;
					}
					finally
					{
						// Releases the lock only when this run obtained one.
						if (!FileUtils.IsNullOrEmpty(loogKey))
						{
							FileLockHelper.ReleaseLock(context, loogKey);
						}
						// write the send log.
						As2Connector.ApplySendStatus(endpoint, sendFile, status, prov.GetLogDirectory());
						// Transaction-log failures are caught and only logged, so they never
						// replace an exception already in flight.
						try
						{
							// write attribution for rsbscript and the monitor.
							RSBItem item = context.CreateItem() as RSBItem;
							item.SetAttr("portid", endpoint.GetPortId());
							item.SetAttr("messageId", sendFile.GetMessageId());
							item.SetAttr("direction", "Send");
							item.SetAttr("filename", sendFile.GetFileName());
							item.SetAttr("filepath", sendFile.GetSourcePath());
							item.SetAttr("filesize", "" + sendFile.GetDataLength());
							// The timestamp is a local time with millisecond precision and no zone
							// offset.
							item.SetAttr("timestamp", "" + FlexibleDateTime.Create().FormatWith("yyyy-MM-dd'T'HH:mm:ss.fff"));
							item.SetAttr("etag", (prov == null) ? "" : prov.GetEtag());
							// Maps the status code to monitor text. Any value other than the three
							// known codes becomes "Unknown".
							if (status == StatusSent)
							{
								item.SetAttr("status", "Sent");
							}
							else
							{
								if (status == StatusSendError)
								{
									item.SetAttr("status", "Send Error");
								}
								else
								{
									if (status == StatusPendingMdn)
									{
										item.SetAttr("status", "Pending MDN");
									}
									else
									{
										item.SetAttr("status", "Unknown");
									}
								}
							}
							// Hands the item to the SetTransactionLogs operation, which records it
							// for scripts and the monitor.
							context.GetFeed(new PortOps.SetTransactionLogs() as RSBOperation, item);
						}
						catch (Exception ex)
						{
							((RSBLogService)context.GetService("log.service")).LogError("Can't write send log: " + FileUtils.ExceptionMessage(ex));
						}
					}
				}
				catch (Exception ex)
				{
					// With debug logging enabled on the port, the full exception text and any
					// inner exception are logged. Otherwise only the message is logged.
					if (endpoint.IsLogDebug())
					{
						((RSBLogService)context.GetService("log.service")).LogError(FileUtils.ExceptionMessage(ex) + FileUtils.ExceptionText(ex));
						if (ex.InnerException != null)
						{
							((RSBLogService)context.GetService("log.service")).LogError("Inner Exception: " + FileUtils.ExceptionMessage(ex.InnerException) + FileUtils.ExceptionText(ex.InnerException));
						}
					}
					else
					{
						((RSBLogService)context.GetService("log.service")).LogError(FileUtils.ExceptionMessage(ex));
					}
					// Every failure from the try leaves Exec as the exception from
					// As2Helper.CreateException, built from SelectedIndex and the original
					// message.
					throw As2Helper.CreateException(FileUtils.IntToString(SelectedIndex), FileUtils.ExceptionMessage(ex));
				}
			}
		}

	}
}
namespace QuadeRix
{
	using MelmeTro;
	/// <summary>
	/// Settings for one configuration section in profile.cfg under the data directory. Each getter
	/// reads a lowercase key and parses it with a fallback, so a missing or bad value never throws
	/// here.
	/// </summary>
	public class ConnectionProfile : PortBase2
	{
		// 公共属性和方法
		public int GetHeartbeatInterval()
		{
			// Falls back to 1 when the value is missing or not a number.
			return FileUtils.ParseIntOrDefault(GetValue("heartbeatinterval"), 1);
		}

		public bool NotifyByEmail()
		{
			return FileUtils.ParseBool(GetValue("notifyemail"), false);
		}

		public string SmtpServer()
		{
			return FileUtils.DefaultIfEmpty(GetValue("smtpserver"), "") as string;
		}

		public int SmtpPort()
		{
			// Falls back to 25 when the value is missing or not a number.
			return FileUtils.ParseIntOrDefault(GetValue("smtpport"), 25);
		}

		public string SmtpUser()
		{
			return FileUtils.DefaultIfEmpty(GetValue("smtpuser"), "") as string;
		}

		public string SmtpPassword()
		{
			return FileUtils.DefaultIfEmpty(GetValue("smtppassword"), "") as string;
		}

		public string SmtpSslMode()
		{
			return FileUtils.DefaultIfEmpty(GetValue("smtpsslmode"), "") as string;
		}

		public string NotifyEmailFrom()
		{
			return FileUtils.DefaultIfEmpty(GetValue("notifyemailfrom"), "") as string;
		}

		public string NotifyEmailTo()
		{
			return FileUtils.DefaultIfEmpty(GetValue("notifyemailto"), "") as string;
		}

		public string NotifyEmailSubject()
		{
			return FileUtils.DefaultIfEmpty(GetValue("notifyemailsubject"), "") as string;
		}

		public bool NotifyWindowsEvents()
		{
			return FileUtils.ParseBool(GetValue("notifywindowsevent"), false);
		}

		public string ProxyType()
		{
			return FileUtils.DefaultIfEmpty(GetValue("proxytype"), "") as string;
		}

		public string ProxyHost()
		{
			return FileUtils.DefaultIfEmpty(GetValue("proxyhost"), "") as string;
		}

		/// <summary>
		/// The caller supplies the fallback port, so each protocol can use its own default.
		/// </summary>
		public int ProxyPort(int defPort)
		{
			return FileUtils.ParseIntOrDefault(GetValue("proxyport"), defPort);
		}

		public string ProxyUser()
		{
			return FileUtils.DefaultIfEmpty(GetValue("proxyuser"), "") as string;
		}

		public string ProxyPassword()
		{
			return FileUtils.DefaultIfEmpty(GetValue("proxypassword"), "") as string;
		}

		public string ProxyAuthScheme()
		{
			return FileUtils.DefaultIfEmpty(GetValue("proxyauthscheme"), "") as string;
		}

		public bool AllowNonFipsAlgorithms()
		{
			// Defaults to true, unlike the other boolean settings, which default to false.
			return FileUtils.ParseBool(GetValue("allownonfipscompliantalgorithms"), true);
		}

		public string LocalHost()
		{
			// Has no fallback, so this can return null.
			return GetValue("localhost") as string;
		}

		public string AutoTaskType()
		{
			return FileUtils.DefaultIfEmpty(GetValue("autotasktype"), "") as string;
		}

		public int AutoTaskInterval()
		{
			return FileUtils.ParseIntOrDefault(GetValue("autotaskinterval"), 0);
		}

		/// <summary>
		/// Parses "hour:minute" into a two-element array that starts as {"01", "00"}. Each part
		/// replaces its default only when it is in range. For example, "7:05" gives {"7", "5"} with
		/// no zero padding, and "25:10" gives {"01", "10"}.
		/// </summary>
		public string[] AutoTaskTimes()
		{
			Array arr = new string[] {"01", "00"};
			string obj = GetValue("autotasktime");
			if (!FileUtils.IsNullOrEmpty(obj))
			{
				int i = obj.IndexOf(':');
				// Needs a colon with at least one character after it: "7:" or "700" keeps both
				// defaults.
				if (i > -1 && obj.Length > i + 1)
				{
					int sHour = FileUtils.ParseIntOrDefault(TextCodec.Substring(obj, 0, i), 1);
					int sMin = FileUtils.ParseIntOrDefault(TextCodec.TailOfString(obj, i + 1), 0);
					if (sHour >= 0 && sHour <= 23)
					{
						arr.SetValue("" + sHour, 0);
					}
					if (sMin >= 0 && sMin <= 59)
					{
						arr.SetValue("" + sMin, 1);
					}
				}
			}
			return arr as string[];
		}

		public bool UseManagedSecurityApi()
		{
			return FileUtils.ParseBool(GetValue("usemanagedsecurityapi"), false);
		}

		// 保护属性和方法
		protected override string GetConfigPath()
		{
			// All profile types share one file and are told apart by their section name.
			return FileUtils.CombineRelativePath(DataDirectory(), PROFILE_FILE);
		}

		/// <summary>
		/// Looks the key up in this class's map first and otherwise defers to the base class. Null
		/// or empty keys come back unchanged.
		/// </summary>
		protected override string MapKey(string key)
		{
			if (FileUtils.IsNullOrEmpty(key))
			{
				return key;
			}
			else
			{
				if (_keymaping.ContainsKey(key))
				{
					return _keymaping.Get(key);
				}
				else
				{
					return base.MapKey(key);
				}
			}
		}

		/// <summary>
		/// Plain ConnectionProfile objects always use the Application section. Subclasses override
		/// this to select their own section.
		/// </summary>
		protected override string GetSectionName()
		{
			return "Application";
		}

		/// <summary>
		/// Before saving, the Application section fills in missing defaults. Any other section
		/// drops each value that TextHelper2.Matches finds equal to the Application profile's
		/// value, so only values that differ get written.
		/// </summary>
		protected override void PrepareSave()
		{
			// check if other port type.
			string portType = GetSectionName();
			if (!FileUtils.IsNullOrEmpty(portType) && TextCodec.EqualsIgnoreCase(portType, "Application"))
			{
				// 默认设置应用参数
				AddMissing(DefaultSettings);
			}
			else
			{
				// Loads a separate Application profile to compare against. That profile's own
				// hooks take the Application branch, so this does not recurse.
				PortBase2 np = ConnectionProfile.GetProfile(DataDirectory(), "Application");

				Object o = (np as ConnectionProfile).GetSettingsCursor();

				while (((ListCursor)o).HasNext())
				{
					string k = (string)(((ListCursor)o).Next());

					if (TextHelper2.Matches(((ConnectionProfile)np).GetValue(k), this.GetValue(k), 40, 31))
					{
						RemoveValue(k);
					}
				}
			}

			// The base save preparation runs only after this section's values are trimmed or
			// filled.
			base.PrepareSave();
		}

		/// <summary>
		/// After a save, the Application section fills missing defaults again, and any other
		/// section pulls in the shared Application values.
		/// </summary>
		protected override void OnSaved()
		{
			string portType = GetSectionName();
			if (!FileUtils.IsNullOrEmpty(portType) && TextCodec.EqualsIgnoreCase(portType, "Application"))
			{
				// 默认设置应用参数
				AddMissing(DefaultSettings);
			}
			else
			{
				// 只用替换值为空的参数.
				PortBase2 np = ConnectionProfile.GetProfile(DataDirectory(), "Application");

				AddMissing((np as ConnectionProfile).GetSettings());
			}

			base.OnLoaded();
		}

		/// <summary>
		/// After loading, the Application section gains DefaultSettings for absent keys. Other
		/// sections take missing values from a freshly loaded Application profile.
		/// </summary>
		protected override void OnLoaded()
		{
			string portType = GetSectionName();
			if (!FileUtils.IsNullOrEmpty(portType) && TextCodec.EqualsIgnoreCase(portType, "Application"))
			{
				// 默认设置应用参数
				AddMissing(DefaultSettings);
			}
			else
			{
				// 只用替换值为空的参数.
				PortBase2 np = ConnectionProfile.GetProfile(DataDirectory(), "Application");

				AddMissing((np as ConnectionProfile).GetSettings());
			}

			base.OnLoaded();
		}

		#region 静态公共属性和方法
		/// <summary>
		/// Rejects a null or empty directory or type, then builds the matching profile subclass and
		/// loads it.
		/// </summary>
		public static ConnectionProfile GetProfile(string dataDir, string type)
		{
			if (FileUtils.IsNullOrEmpty(dataDir))
			{
				throw new RSBException("GetProfile", "Data Directory can't be null or empty.");
			}
			if (FileUtils.IsNullOrEmpty(type))
			{
				throw new RSBException("GetProfile", "Port Type can't be null or empty.");
			}

			// The constructor has already run Load once, so this call loads the profile a second
			// time. Through a ConnectionProfile reference it reaches the base Load, not
			// As2Profile's hiding method.
			PortBase2 np = ConnectionProfile.CreateProfile(dataDir, type);
			(np as ConnectionProfile).Load();

			return np as ConnectionProfile;
		}

		/// <summary>
		/// Returns eleven profiles in a fixed order with Application first. Types without a
		/// dedicated subclass come back as plain ConnectionProfile objects reading the Application
		/// section.
		/// </summary>
		public static TypedList<ConnectionProfile> GetAllProfiles(string dataDir)
		{
			TypedList<ConnectionProfile> profiles = new TypedList<ConnectionProfile>();

			profiles.Add(ConnectionProfile.GetProfile(dataDir, "Application"));
			profiles.Add(ConnectionProfile.GetProfile(dataDir, "AS2"));
			profiles.Add(ConnectionProfile.GetProfile(dataDir, "AS4"));
			profiles.Add(ConnectionProfile.GetProfile(dataDir, "SFTP"));
			profiles.Add(ConnectionProfile.GetProfile(dataDir, "FTP"));
			profiles.Add(ConnectionProfile.GetProfile(dataDir, "SCP"));
			profiles.Add(ConnectionProfile.GetProfile(dataDir, "S3"));
			profiles.Add(ConnectionProfile.GetProfile(dataDir, "OFTP"));
			profiles.Add(ConnectionProfile.GetProfile(dataDir, "X12"));
			profiles.Add(ConnectionProfile.GetProfile(dataDir, "Script"));
			profiles.Add(ConnectionProfile.GetProfile(dataDir, "RNIF"));

			return profiles;
		}

		/// <summary>
		/// Matches the type case-insensitively. AS2, AS4, OFTP and RNIF get their own classes, and
		/// anything else falls through to ConnectionProfile.
		/// </summary>
		private static ConnectionProfile CreateProfile(string dataDir, string ptype)
		{
			ConnectionProfile np;

			if (TextCodec.EqualsIgnoreCase(ptype, "AS2"))
			{
				np = new As2Profile(dataDir);
			}
			else
			{
				if (TextCodec.EqualsIgnoreCase(ptype, "AS4"))
				{
					np = new ConnectionSettings8(dataDir);
				}
				else
				{
					if (TextCodec.EqualsIgnoreCase(ptype, "OFTP"))
					{
						np = new OftpSettings(dataDir);
					}
					else
					{
						if (TextCodec.EqualsIgnoreCase(ptype, "RNIF"))
						{
							np = new RnifCertificateSettings(dataDir);
						}
						else
						{
							np = new ConnectionProfile(dataDir);
						}
					}
				}
			}

			return np;
		}
		#endregion

		// 构造器
		public ConnectionProfile(string dir)
			: base(dir)
		{
			// Loads as soon as the object is built, so subclass hooks run before a subclass
			// constructor body.
			Load();
		}

		// 静态属性和方法
		private const string PROFILE_FILE = "profile.cfg";
		/// <summary>
		/// Maps the lowercase keys used by the getters to the stored key names. MapKey consults it
		/// before the base mapping.
		/// </summary>
		private static TypedTable<string, string> _keymaping;
		/// <summary>
		/// Defaults that AddMissing applies to the Application section. Public and static, so a
		/// change here affects every later load.
		/// </summary>
		public static TypedTable<string, string> DefaultSettings;

		/// <summary>
		/// Fills both tables once per process, before any ConnectionProfile is used.
		/// </summary>
		static ConnectionProfile()
		{
			_keymaping = new TypedTable<string, string>();
			DefaultSettings = new TypedTable<string, string>();

			_keymaping.Put("archivefolder", "ArchiveFolder");
			_keymaping.Put("heartbeatinterval", "HeartbeatInterval");
			_keymaping.Put("proxyhost", "ProxyHost");
			_keymaping.Put("proxypassword", "ProxyPassword");
			_keymaping.Put("proxyport", "ProxyPort");
			_keymaping.Put("proxytype", "ProxyType");
			_keymaping.Put("proxyuser", "ProxyUser");
			_keymaping.Put("proxyauthscheme", "ProxyAuthscheme");
			_keymaping.Put("notifyemail", "NotifyEmail");
			_keymaping.Put("notifyemailfrom", "NotifyEmailFrom");
			_keymaping.Put("smtppassword", "SMTPPassword");
			_keymaping.Put("smtpport", "SMTPPort");
			_keymaping.Put("smtpserver", "SMTPServer");
			_keymaping.Put("smtpsslmode", "SMTPSSLMode");
			_keymaping.Put("notifyemailsubject", "NotifyEmailSubject");
			_keymaping.Put("notifyemailto", "NotifyEmailTo");
			_keymaping.Put("smtpuser", "SMTPUser");
			_keymaping.Put("notifystopstart", "NotifyStopStart");
			_keymaping.Put("notifywindowsevent", "NotifyWindowsEvent");
			_keymaping.Put("allownonfipscompliantalgorithms", "AllowNonFIPSCompliantAlgorithms");
			_keymaping.Put("localhost", "LocalHost");
			_keymaping.Put("autotasktype", "AutoTaskType");
			_keymaping.Put("autotaskinterval", "AutoTaskInterval");
			_keymaping.Put("usemanagedsecurityapi", "UseManagedSecurityAPI");

			DefaultSettings.Put("proxytype", "None");
			DefaultSettings.Put("proxyauthscheme", "none");
			DefaultSettings.Put("notifyemail", "false");
			DefaultSettings.Put("notifyemailsubject", "MelmeTro Connect");
			DefaultSettings.Put("notifystopstart", "false");
			DefaultSettings.Put("smtpport", "25");
			DefaultSettings.Put("heartbeatinterval", "1");
			DefaultSettings.Put("notifyemailfrom", "noreply@notify.example");
			DefaultSettings.Put("notifywindowsevent", "false");
			DefaultSettings.Put("smtpsslmode", "NONE");
			DefaultSettings.Put("allownonfipscompliantalgorithms", "true");
			DefaultSettings.Put("autotasktype", "Archive");
			DefaultSettings.Put("autotaskinterval", "30");
			DefaultSettings.Put("usemanagedsecurityapi", "false");

			#region Set Key Emptylable Default Value
			// Gives every mapped key without an explicit default an empty default, so AddMissing
			// creates each known key. For example, "proxyhost" gets "".
			object keys = FileUtils.CopyMap<string, string>(_keymaping);
			while (((ListCursor)keys).HasNext())
			{
				string key = (string)((ListCursor)keys).Next();
				if (!DefaultSettings.ContainsKey(key))
				{
					DefaultSettings.Put(key, "");
				}
			}
			#endregion
		}
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Settings in the AS2 section: identities, key paths with passwords and subjects, rollover
	/// keys, MDN addresses and thread limits.
	/// </summary>
	public class As2Profile : ConnectionProfile
	{
		#region 公共属性和方法
		/// <summary>
		/// Uses new, not override, so calls through a ConnectionProfile reference still reach the
		/// base member. Through an As2Profile reference this returns the AS2 identifier.
		/// </summary>
		public new string GetSettingsCursor()
		{
			// 返回AS2身份识别
			return FileUtils.DefaultIfEmpty(GetValue("as2identifier"), "") as string;
		}

		public new string Load()
		{
			return FileUtils.DefaultIfEmpty(GetValue("insitudirectory"), "") as string;
		}

		public string GetPrivateKeyPath()
		{
			// Key paths are resolved against the base data directory, because this class hides
			// DataDirectory with the public key path.
			return FileUtils.DefaultIfEmpty(DbHelper.ResolvePath(base.DataDirectory(), GetValue("privatekeypath")), "") as string;
		}

		public string GetPrivateKeyPassword()
		{
			return FileUtils.DefaultIfEmpty(GetValue("privatekeypassword"), "") as string;
		}

		public string GetPrivateKeySubject()
		{
			// An empty subject falls back to "*".
			return FileUtils.DefaultIfEmpty(GetValue("privatekeysubject"), "*") as string;
		}

		/// <summary>
		/// Hides the base DataDirectory. Through an As2Profile reference it returns the resolved
		/// public key path, not the data folder.
		/// </summary>
		public new string DataDirectory()
		{
			return FileUtils.DefaultIfEmpty(DbHelper.ResolvePath(base.DataDirectory(), GetValue("publickeypath")), "") as string;
		}

		public string GetSigningKeyPath()
		{
			return FileUtils.DefaultIfEmpty(DbHelper.ResolvePath(base.DataDirectory(), GetValue("signingkeypath")), "") as string;
		}

		public string GetSigningKeyPassword()
		{
			return FileUtils.DefaultIfEmpty(GetValue("signingkeypassword"), "") as string;
		}

		public string GetSigningKeySubject()
		{
			return FileUtils.DefaultIfEmpty(GetValue("signingkeysubject"), "*") as string;
		}

		public string GetRolloverPrivateKeyPath()
		{
			return FileUtils.DefaultIfEmpty(DbHelper.ResolvePath(base.DataDirectory(), GetValue("rolloverprivatekeypath")), "") as string;
		}

		public string GetRolloverPrivateKeyPassword()
		{
			return FileUtils.DefaultIfEmpty(GetValue("rolloverprivatekeypassword"), "") as string;
		}

		public string GetRolloverPrivateKeySubject()
		{
			return FileUtils.DefaultIfEmpty(GetValue("rolloverprivatekeysubject"), "*") as string;
		}

		public string GetRolloverPublicKeyPath()
		{
			return FileUtils.DefaultIfEmpty(DbHelper.ResolvePath(base.DataDirectory(), GetValue("rolloverpublickeypath")), "") as string;
		}

		public string GetRolloverSigningKeyPath()
		{
			return FileUtils.DefaultIfEmpty(DbHelper.ResolvePath(base.DataDirectory(), GetValue("rolloversigningkeypath")), "") as string;
		}

		public string GetRolloverSigningKeyPassword()
		{
			return FileUtils.DefaultIfEmpty(GetValue("rolloversigningkeypassword"), "") as string;
		}

		/// <summary>
		/// Hides the base Save. Through an As2Profile reference it returns the rollover signing key
		/// subject with a "*" fallback and does not save.
		/// </summary>
		public new string Save()
		{
			return FileUtils.DefaultIfEmpty(GetValue("rolloversigningkeysubject"), "*") as string;
		}

		public string GetAsynchronousMdnUrl()
		{
			return FileUtils.DefaultIfEmpty(GetValue("asynchronousmdnurl"), "") as string;
		}

		public string GetDefaultDomain()
		{
			// Reads the same "ThreadSafty" key that IsThreadSafe parses.
			return FileUtils.DefaultIfEmpty(GetValue("ThreadSafty"), "") as string;
		}

		public string GetReceiveCemUrl()
		{
			return FileUtils.DefaultIfEmpty(GetValue("receivecemurl"), "") as string;
		}

		public ObjectTable GetProfileHandle()
		{
			return null;
		}

		public bool IsThreadSafe()
		{
			// Defaults to true when the key is missing. RestartFile relies on this to decide
			// whether an empty lock key means another run holds it.
			return FileUtils.ParseBool(GetValue("ThreadSafty"), true);
		}

		public int GetMaxConcurrentThreads()
		{
			return FileUtils.ParseIntOrDefault(GetValue("maxconcurrentthreads"), 1);
		}

		public int GetMaxFilesPerPartnerPerThread()
		{
			return FileUtils.ParseIntOrDefault(GetValue("maxfilesperpartnerperthread"), 5);
		}

		public bool IsPublicProfileEnabled()
		{
			return true;
		}
		#endregion

		#region 保护属性和方法
		/// <summary>
		/// Checks the AS2 map first, then falls back to ConnectionProfile's map and the base
		/// mapping.
		/// </summary>
		protected override string MapKey(string key)
		{
			if (FileUtils.IsNullOrEmpty(key))
			{
				return key;
			}
			else
			{
				if (ConfigKeyMap.ContainsKey(key))
				{
					return ConfigKeyMap.Get(key);
				}
				else
				{
					return base.MapKey(key);
				}
			}
		}

		/// <summary>
		/// When a private key path is set, the stored subject is recomputed from that certificate
		/// file and its password. AS2 defaults then fill any gaps before the base logic removes
		/// values equal to the Application section's.
		/// </summary>
		protected override void PrepareSave()
		{
			if (!FileUtils.IsNullOrEmpty(GetValue("privatekeypath")))
			{
				// This path is joined with CombineRelativePath, while the getters use
				// DbHelper.ResolvePath.
				SetValue("privatekeysubject", CertificateHelper.GenerateCertificate(FileUtils.CombineRelativePath(base.DataDirectory(), GetValue("privatekeypath")), GetValue("privatekeypassword")));
			}

			AddMissing(As2DefaultSettings);

			base.PrepareSave();
		}

		/// <summary>
		/// AS2 defaults go in first, then the base hook adds missing values from the Application
		/// profile.
		/// </summary>
		protected override void OnLoaded()
		{
			AddMissing(As2DefaultSettings);

			base.OnLoaded();
		}

		/// <summary>
		/// Makes the inherited load and save hooks take their non-Application branch.
		/// </summary>
		protected override string GetSectionName()
		{
			return "AS2";
		}
		#endregion

		// 构造器
		public As2Profile(string dir)
			: base(dir)
		{
		}

		#region 静态属性和方法
		/// <summary>
		/// Maps the AS2 section's lowercase keys to stored key names. Keys not listed here go to
		/// the ConnectionProfile map.
		/// </summary>
		public static TypedTable<string,string> ConfigKeyMap;
		/// <summary>
		/// Defaults for the AS2 section, applied by OnLoaded and PrepareSave.
		/// </summary>
		public static TypedTable<string,string> As2DefaultSettings;

		static As2Profile()
		{
			ConfigKeyMap = new TypedTable<string, string>();
			As2DefaultSettings = new TypedTable<string, string>();

			ConfigKeyMap.Put("as2identifier", "AS2Identifier");
			ConfigKeyMap.Put("asynchronousmdnurl", "AsynchronousMDNURL");
			ConfigKeyMap.Put("privatekeypath", "PrivateKeyPath");
			ConfigKeyMap.Put("privatekeypassword", "PrivateKeyPassword");
			ConfigKeyMap.Put("privatekeysubject", "PrivateKeySubject");
			ConfigKeyMap.Put("publickeypath", "PublicKeyPath");
			ConfigKeyMap.Put("signingkeypath", "SigningKeyPath");
			ConfigKeyMap.Put("signingkeypassword", "SigningKeyPassword");
			ConfigKeyMap.Put("signingkeysubject", "SigningKeySubject");
			ConfigKeyMap.Put("enablepublicprofile", "EnablePublicProfile");
			ConfigKeyMap.Put("maxconcurrentthreads", "MaxConCurrentThreads");
			ConfigKeyMap.Put("maxfilesperpartnerperthread", "MaxFilesPerPartnerPerThread");
			ConfigKeyMap.Put("publicdomain", "PublicDomain");
			ConfigKeyMap.Put("rolloverprivatekeypath", "RolloverPrivateKeyPath");
			ConfigKeyMap.Put("rolloverprivatekeypassword", "RolloverPrivateKeyPassword");
			ConfigKeyMap.Put("rolloverprivatekeysubject", "RolloverPrivateKeySubject");
			ConfigKeyMap.Put("rolloverpublickeypath", "RolloverPublicKeyPath");
			ConfigKeyMap.Put("rolloversigningkeypath", "RolloverSigningKeyPath");
			ConfigKeyMap.Put("rolloversigningkeypassword", "RolloverSigningKeyPassword");
			ConfigKeyMap.Put("rolloversigningkeysubject", "RolloverSigningKeySubject");

			As2DefaultSettings.Put("maxconcurrentthreads", "1");
			As2DefaultSettings.Put("enablepublicprofile", "true");
			As2DefaultSettings.Put("maxfilesperpartnerperthread", "5");

			#region Set Key Emptylable Default Value
			// Every mapped AS2 key without an explicit default gets an empty default, so
			// AddMissing creates every known AS2 key.
			object keys = FileUtils.CopyMap<string, string>(ConfigKeyMap);
			while (((ListCursor)keys).HasNext())
			{
				string key = (string)((ListCursor)keys).Next();
				if (!As2DefaultSettings.ContainsKey(key))
				{
					As2DefaultSettings.Put(key, "");
				}
			}
			#endregion
		}
		#endregion
	}
}
