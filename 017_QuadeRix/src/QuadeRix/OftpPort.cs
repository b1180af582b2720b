namespace QuadeRix
{
	/// <summary>
	/// Port configuration type for OFTP: the partner's SSID code and password, protocol version,
	/// certificates and certificate match patterns, and the outgoing file settings that
	/// OftpportOps read.
	/// </summary>
	public class OftpPort : Port2
	{
		public OftpPort(string dataDirectory, string portId) : base(dataDirectory, portId)
		{
			SetPortType("OFTP");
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
