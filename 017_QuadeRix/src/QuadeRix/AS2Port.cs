namespace QuadeRix
{
	/// <summary>
	/// Port configuration type for AS2: the partner's MDN, resend, restart, CEM and In-Situ settings
	/// that As2portOps and the AS2 receiver read.
	/// </summary>
	public class AS2Port : PendingFoldersPort
	{
		// The settings the AS2 port's forms show, added empty when the port has none yet (the
		// getters below give their defaults for an empty value).
		private static readonly TypedTable<string, string> FormSettings = new TypedTable<string, string>();

		static AS2Port()
		{
			foreach (string key in ("as2identifier certificate connectiontimeout mdndeliverytype mdnrequested mdnsigned requireencryption requiresignature resendinterval resendmaxattempts signingcertificate sslcertificate url usecompression useencryption usesigning " +
				"alternateas2identifier alternatecertificate alternatecertificatepassword asyncmdntimeout enablereliability encryptionalgorithm extensionmap httpauthenticationtype httpcustomheader httpenablechunkencoding httppassword httpsubject httpuser invalidfilenamemdnaction invalidfilenamemdninterval logrequests messageid parsefdaextensions signaturealgorithm sslclientcertificate sslclientcertificatepassword sslclientusepersonal sslenabledprotocols useas2restart usehttpauthentication automationenabled").Split(' '))
				FormSettings.Put(key, "");
		}

		public AS2Port(string dataDirectory, string portId) : base(dataDirectory, portId)
		{
			SetPortType("AS2");
		}

		protected override void OnLoaded()
		{
			AddMissing(FormSettings);
			base.OnLoaded();
		}

		/// <summary>
		/// The AS2 port of a partner: the one whose AS2 identifier (its port id unless the
		/// identifier was renamed on import) is partnerId; null when there is none. The local
		/// identifier the message was addressed to does not select the port.
		/// </summary>
		public static AS2Port FindAs2Port(string dataDirectory, string partnerId, string localId)
		{
			TypedList<Port2> ports = Port2.ListPorts(dataDirectory, "AS2");
			for (int i = 0; i < ports.CountItems(); i++)
			{
				AS2Port port = ports.PeekAt(i) as AS2Port;
				if (port != null && FileUtils.EqualsIgnoreCase(FileUtils.DefaultIfEmpty(port.GetValue("as2identifier"), port.GetPortId()), partnerId))
				{
					return port;
				}
			}
			return null;
		}

		public bool IsMdnRequested()
		{
			return FileUtils.ParseBool(GetValue("mdnrequested"), true);
		}

		/// <summary>True unless the MDN is to come back asynchronously.</summary>
		public bool IsSyncMdnDelivery()
		{
			return !FileUtils.EqualsIgnoreCase(GetValue("mdndeliverytype"), "asynchronous");
		}

		/// <summary>The hours a message waits for its asynchronous MDN before it is resent.</summary>
		public int GetResendInterval()
		{
			return FileUtils.ParseIntOrDefault(GetValue("resendinterval"), 2);
		}

		public int GetResendMaxAttempts()
		{
			return FileUtils.ParseIntOrDefault(GetValue("resendmaxattempts"), 3);
		}

		/// <summary>File extension to MIME type mappings ("ext=type;..."), used for outgoing files.</summary>
		public string GetExtensionMap()
		{
			return FileUtils.DefaultIfEmpty(GetValue("extensionmap"), "");
		}

		/// <summary>The In-Situ test case this partner runs, or "".</summary>
		public string GetInsituTestCase()
		{
			return FileUtils.DefaultIfEmpty(GetValue("insitutestcase"), "");
		}

		/// <summary>The folder where interrupted transfers keep what a restart needs.</summary>
		public string GetRestartPath()
		{
			return FileUtils.CombineRelativePath(Port2.GetPortDirectory(DataDirectory(), GetPortId()), "Restart");
		}

		/// <summary>The folder where certificate exchange (CEM) requests are kept.</summary>
		public string GetCemDirectory()
		{
			return FileUtils.CombineRelativePath(Port2.GetPortDirectory(DataDirectory(), GetPortId()), "CEM");
		}
	}
}
