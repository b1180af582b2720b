using System;
using MelmeTro;

namespace QuadeRix
{
	/// <summary>
	/// The settings of an SCP port: the SSH server, user and keys, the algorithms, the upload folder
	/// and the automation switches, each read from the port's stored values.
	/// </summary>
	public class ScpSettings : Port2
	{
		// The settings the SCP port's forms show, added empty when the port has none yet (the
		// getters below give their defaults for an empty value).
		private static readonly TypedTable<string, string> FormSettings = new TypedTable<string, string>();

		static ScpSettings()
		{
			foreach (string key in "automationdownload automationupload deletecommand downloaddirectory downloadfilemask localfilescheme maxfilestoupload recursesubdirectories remotehost remoteport sshauthmode sshclientcert sshclientcertpassword sshencryptionalgorithms sshmacalgorithms sshpassword sshservercert sshuser timeout uploaddirectory uploadfilepermissions".Split(' '))
				FormSettings.Put(key, "");
		}

		public ScpSettings(string dataPath, string portId) : base(dataPath, portId)
		{
			SetPortType("SCP");
		}

		protected override void OnLoaded()
		{
			AddMissing(FormSettings);
			base.OnLoaded();
		}

		public string GetRemoteHost()
		{
			return FileUtils.DefaultIfEmpty(GetValue("remotehost"), "");
		}

		public int GetRemotePort()
		{
			return FileUtils.ParseIntOrDefault(GetValue("remoteport"), 22);
		}

		public int GetTimeout()
		{
			return FileUtils.ParseIntOrDefault(GetValue("timeout"), 60);
		}

		/// <summary>The SSH authentication mode as a ProxyConfiguration auth constant.</summary>
		public int GetAuthMode()
		{
			string authMode = FileUtils.DefaultIfEmpty(GetValue("sshauthmode"), "Password");
			if (TextCodec.EqualsIgnoreCase(authMode, "none"))
			{
				return ProxyConfiguration.AuthNone;
			}
			else if (TextCodec.EqualsIgnoreCase(authMode, "password"))
			{
				return ProxyConfiguration.AuthPassword;
			}
			else if (TextCodec.EqualsIgnoreCase(authMode, "keyboardinteractive"))
			{
				return ProxyConfiguration.AuthKeyboardInteractive;
			}
			else if (TextCodec.EqualsIgnoreCase(authMode, "publickey"))
			{
				return ProxyConfiguration.AuthPublicKey;
			}
			else if (TextCodec.EqualsIgnoreCase(authMode, "MultipleFactor"))
			{
				return ProxyConfiguration.AuthMultipleFactor;
			}
			throw new MelmeTro.RSBException("getAuthMode", "Unknown Auth Mode [" + authMode + "]");
		}

		public string GetUser()
		{
			return FileUtils.DefaultIfEmpty(GetValue("sshuser"), "");
		}

		/// <summary>The SSH password.</summary>
		public string GetSettings()
		{
			return FileUtils.DefaultIfEmpty(GetValue("sshpassword"), "");
		}

		public string GetClientCertPath()
		{
			return FileUtils.DefaultIfEmpty(GetValue("sshclientcert"), "");
		}

		/// <summary>The password of the client certificate.</summary>
		public string DataDirectory()
		{
			return FileUtils.DefaultIfEmpty(GetValue("sshclientcertpassword"), "");
		}

		public string GetServerCert()
		{
			return FileUtils.DefaultIfEmpty(GetValue("sshservercert"), "");
		}

		public string GetMacAlgorithms()
		{
			return FileUtils.DefaultIfEmpty(GetValue("sshmacalgorithms"), "");
		}

		/// <summary>The SSH encryption algorithms.</summary>
		public new string GetPendingFolder()
		{
			return FileUtils.DefaultIfEmpty(GetValue("sshencryptionalgorithms"), "");
		}

		/// <summary>Whether subdirectories are copied recursively.</summary>
		public new bool GetSentSubfolder()
		{
			return FileUtils.ParseBool(GetValue("recursesubdirectories"), false);
		}

		public bool IsLogSshPackets()
		{
			return FileUtils.ParseBool(GetValue("logsshpackets"), false);
		}

		public bool IsSendEofBeforeCloseChannel()
		{
			return FileUtils.ParseBool(GetValue("sendeofbeforeclosechannel"), false);
		}

		public bool IsLogDebug()
		{
			return FileUtils.ParseBool(GetValue("logdebug"), false);
		}

		public string GetUploadDirectory()
		{
			return FileUtils.DefaultIfEmpty(GetValue("uploaddirectory"), "");
		}

		public string GetUploadFilePermissions()
		{
			return FileUtils.DefaultIfEmpty(GetValue("uploadfilepermissions"), "");
		}

		public int GetMaxFilesToUpload()
		{
			return FileUtils.ParseIntOrDefault(GetValue("maxfilestoupload"), -1);
		}

		public bool IsAutomationUpload()
		{
			return FileUtils.ParseBool(GetValue("automationupload"), false);
		}

		public bool IsAutomationDownload()
		{
			return FileUtils.ParseBool(GetValue("automationdownload"), false);
		}

		public string GetDownloadDirectory()
		{
			return FileUtils.DefaultIfEmpty(GetValue("downloaddirectory"), "");
		}

		public string GetDownloadFileMask()
		{
			return FileUtils.DefaultIfEmpty(GetValue("downloadfilemask"), "*");
		}

		public string LocalFileScheme()
		{
			return FileUtils.DefaultIfEmpty(GetValue("localfilescheme"), "");
		}
	}
}
