namespace QuadeRix
{
	/// <summary>
	/// Port configuration type for OFTP: the partner's SSID code and password, protocol version,
	/// certificates and certificate match patterns, and the outgoing file settings that
	/// OftpportOps read.
	/// </summary>
	public class OftpPort : Port2
	{
		// The settings the OFTP port's forms show, added empty when the port has none yet (the
		// getters below give their defaults for an empty value).
		private static readonly TypedTable<string, string> FormSettings = new TypedTable<string, string>();

		static OftpPort()
		{
			foreach (string key in ("alternatecert alternatecertpassword alternatepassword alternatessid authchallengecert authchallengecertmatchpattern automationenabled certificate certmatchpattern connecttoreceive encryptionalgorithm enforceprotocolversion filedescriptionmap maxfilestoupload maxrecordsize overwritelocal password port " +
				"receiptsigncert receiptsigncertmatchpattern remotehost requestsignedreceipt rollovercert rolloversigncert routingpartner secureauthentication signcert signcertmatchpattern ssid sslacceptcertmatchpattern sslcertificate sslclientcert sslclientcertpassword usecompression useencrypt usesign usessl version virtualfileformat virtualfilenamemap").Split(' '))
				FormSettings.Put(key, "");
		}

		public OftpPort(string dataDirectory, string portId) : base(dataDirectory, portId)
		{
			SetPortType("OFTP");
		}

		protected override void OnLoaded()
		{
			AddMissing(FormSettings);
			base.OnLoaded();
		}

		/// <summary>
		/// The OFTP port of the partner with this SSID code (its port id unless an "ssid" is set);
		/// null when there is none.
		/// </summary>
		public static new Port2 ListPorts(string dataDirectory, string ssidCode)
		{
			TypedList<Port2> ports = Port2.ListPorts(dataDirectory, "OFTP");
			for (int i = 0; i < ports.CountItems(); i++)
			{
				OftpPort port = ports.PeekAt(i) as OftpPort;
				if (port != null && FileUtils.EqualsIgnoreCase(port.Ssid(), ssidCode))
				{
					return port;
				}
			}
			return null;
		}

		/// <summary>The partner's SSID code.</summary>
		public string Ssid()
		{
			return FileUtils.DefaultIfEmpty(GetValue("ssid"), GetPortId());
		}

		/// <summary>The password the partner logs on with.</summary>
		public string Password()
		{
			return FileUtils.DefaultIfEmpty(GetValue("password"), "");
		}

		/// <summary>The SSID code this server answers this partner with, instead of the profile's.</summary>
		public string ServerSsidCode()
		{
			return FileUtils.DefaultIfEmpty(GetValue("alternatessid"), "");
		}

		/// <summary>The password this server answers this partner with, instead of the profile's.</summary>
		public string ServerPassword()
		{
			return FileUtils.DefaultIfEmpty(GetValue("alternatepassword"), "");
		}

		/// <summary>The protocol version code: 0 for 1.2, 1 for 1.3, 2 for 1.4 and 3 for 2.0.</summary>
		public int Version()
		{
			string version = FileUtils.DefaultIfEmpty(GetValue("version"), "2.0");
			if (version.Equals("1.2")) return 0;
			if (version.Equals("1.3")) return 1;
			if (version.Equals("1.4")) return 2;
			return 3;
		}

		/// <summary>Whether a partner on an older protocol version is refused.</summary>
		public bool EnforceVersion()
		{
			return FileUtils.ParseBool(GetValue("enforceprotocolversion"), false);
		}

		public bool IsDebugEnabled()
		{
			return IsLogDebug();
		}

		public bool OverwriteFiles()
		{
			return FileUtils.ParseBool(GetValue("overwritelocal"), false);
		}

		/// <summary>The partner's certificate, used for encryption and for every unset purpose.</summary>
		public string CertificatePath()
		{
			return ResolveCertificate("certificate");
		}

		public string AuthChallengeCertificatePath()
		{
			return ResolveCertificate("authchallengecert");
		}

		public string SignCertificatePath()
		{
			return ResolveCertificate("signcert");
		}

		public string ReceiptCertificatePath()
		{
			return ResolveCertificate("receiptsigncert");
		}

		/// <summary>The partner's rollover certificate.</summary>
		public string AsymmetricCertificatePath()
		{
			return ResolveCertificate("rollovercert");
		}

		/// <summary>The certificate of the partner's alternate (secondary) identity.</summary>
		public string SslCertificatePath()
		{
			return ResolveCertificate("alternatecert");
		}

		/// <summary>The pattern a presented SSL certificate must match to be accepted.</summary>
		public string SslCertificateFilter()
		{
			return FileUtils.DefaultIfEmpty(GetValue("sslacceptcertmatchpattern"), "");
		}

		public string SignCertificateFilter()
		{
			return FileUtils.DefaultIfEmpty(GetValue("signcertmatchpattern"), "");
		}

		public string ReceiptCertificateFilter()
		{
			return FileUtils.DefaultIfEmpty(GetValue("receiptsigncertmatchpattern"), "");
		}

		public string AuthCertificateFilter()
		{
			return FileUtils.DefaultIfEmpty(GetValue("authchallengecertmatchpattern"), "");
		}

		/// <summary>The partner's OFTP server host and port.</summary>
		public string RemoteHost()
		{
			return FileUtils.DefaultIfEmpty(GetValue("remotehost"), "");
		}

		public int RemotePort()
		{
			return FileUtils.ParseIntOrDefault(GetValue("port"), 3305);
		}

		public bool UseSsl()
		{
			return FileUtils.ParseBool(GetValue("usessl"), false);
		}

		public bool SecureAuthentication()
		{
			return FileUtils.ParseBool(GetValue("secureauthentication"), false);
		}

		public bool RequestSignedReceipt()
		{
			return FileUtils.ParseBool(GetValue("requestsignedreceipt"), false);
		}

		/// <summary>The record format of sent files: 0 unstructured, 1 text, 2 fixed, 3 variable.</summary>
		public int VirtualFileFormat()
		{
			string format = FileUtils.DefaultIfEmpty(GetValue("virtualfileformat"), "0");
			if (format.Equals("Text", System.StringComparison.OrdinalIgnoreCase)) return 1;
			if (format.Equals("Fixed", System.StringComparison.OrdinalIgnoreCase)) return 2;
			if (format.Equals("Variable", System.StringComparison.OrdinalIgnoreCase)) return 3;
			if (format.Equals("Unstructured", System.StringComparison.OrdinalIgnoreCase)) return 0;
			return FileUtils.ParseIntOrDefault(format, 0);
		}

		public bool UseEncrypt()
		{
			return FileUtils.ParseBool(GetValue("useencrypt"), false);
		}

		public bool UseSign()
		{
			return FileUtils.ParseBool(GetValue("usesign"), false);
		}

		public bool UseCompression()
		{
			return FileUtils.ParseBool(GetValue("usecompression"), false);
		}

		/// <summary>0 when unset.</summary>
		public int MaxRecordSize()
		{
			return FileUtils.ParseIntOrDefault(GetValue("maxrecordsize"), 0);
		}

		/// <summary>How many files one automated run sends; below 1 means all.</summary>
		public int MaxFilesToUpload()
		{
			return FileUtils.ParseIntOrDefault(GetValue("maxfilestoupload"), 0);
		}

		/// <summary>"pattern=description;..." mappings for the file description.</summary>
		public string FileDescriptionMap()
		{
			return FileUtils.DefaultIfEmpty(GetValue("filedescriptionmap"), "");
		}

		/// <summary>"pattern=name;..." mappings for the virtual file name.</summary>
		public string VirtualFileNameMap()
		{
			return FileUtils.DefaultIfEmpty(GetValue("virtualfilenamemap"), "");
		}

		private string ResolveCertificate(string key)
		{
			string certificate = FileUtils.DefaultIfEmpty(GetValue(key), "");
			if (FileUtils.IsNullOrEmpty(certificate))
			{
				return certificate;
			}
			return DbHelper.ResolvePath(DataDirectory(), certificate);
		}
	}
}
