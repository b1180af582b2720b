namespace QuadeRix
{
	/// <summary>
	/// Port configuration type for RNIF: the partner's business identifier and location, URL,
	/// certificates and acknowledgement settings that RnifportOps and MessageBuilder read.
	/// </summary>
	public class RnifPortSettings : Port2
	{
		// The settings the RNIF port's form shows, added when the port has none yet: empty, or
		// "true" where the getters below give true for an empty value (so the form's check boxes
		// show, and save, what the port does).
		private static readonly TypedTable<string, string> FormSettings = new TypedTable<string, string>();

		static RnifPortSettings()
		{
			foreach (string key in "ackdeliverytype automationenabled businessidentifier businesslocation connectiontimeout encryptioncertificate encryptiontype requireencryption resendinterval resendmaxattempts rnifversion sslservercertificate url verificationcertificate".Split(' '))
				FormSettings.Put(key, "");
			foreach (string key in "acksigned autosendack issigndata requireack requiresignature".Split(' '))
				FormSettings.Put(key, "true");
		}

		public RnifPortSettings(string dataDirectory, string portId) : base(dataDirectory, portId)
		{
			SetPortType("RNIF");
		}

		protected override void OnLoaded()
		{
			AddMissing(FormSettings);
			base.OnLoaded();
		}

		/// <summary>
		/// The RNIF port of the partner with this business identifier (and this location, when both
		/// the port and the message name one); null when there is none.
		/// </summary>
		public static RnifPortSettings FindRnifPort(string dataDirectory, string businessIdentifier, string businessLocation)
		{
			TypedList<Port2> ports = Port2.ListPorts(dataDirectory, "RNIF");
			for (int i = 0; i < ports.CountItems(); i++)
			{
				RnifPortSettings port = ports.PeekAt(i) as RnifPortSettings;
				if (port == null || !FileUtils.EqualsIgnoreCase(port.GetBusinessIdentifier(), businessIdentifier))
				{
					continue;
				}
				if (FileUtils.IsNullOrEmpty(port.GetBusinessLocation()) || FileUtils.IsNullOrEmpty(businessLocation) || FileUtils.EqualsIgnoreCase(port.GetBusinessLocation(), businessLocation))
				{
					return port;
				}
			}
			return null;
		}

		public string GetBusinessIdentifier()
		{
			return FileUtils.DefaultIfEmpty(GetValue("businessidentifier"), "");
		}

		public string GetBusinessLocation()
		{
			return FileUtils.DefaultIfEmpty(GetValue("businesslocation"), "");
		}

		public string GetUrl()
		{
			return FileUtils.DefaultIfEmpty(GetValue("url"), "");
		}

		/// <summary>"1.1" or "2.0".</summary>
		public string GetRnifVersion()
		{
			return FileUtils.DefaultIfEmpty(GetValue("rnifversion"), "2.0");
		}

		public string GetEncryptionCertificate()
		{
			return ResolveCertificate("encryptioncertificate");
		}

		public string GetVerificationCertificate()
		{
			return ResolveCertificate("verificationcertificate");
		}

		public bool IsSignData()
		{
			return FileUtils.ParseBool(GetValue("issigndata"), true);
		}

		public bool RequireEncryption()
		{
			return FileUtils.ParseBool(GetValue("requireencryption"), false);
		}

		public bool IsRequireAck()
		{
			return FileUtils.ParseBool(GetValue("requireack"), true);
		}

		public bool IsAckSigned()
		{
			return FileUtils.ParseBool(GetValue("acksigned"), true);
		}

		public bool IsAutoSendAck()
		{
			return FileUtils.ParseBool(GetValue("autosendack"), true);
		}

		/// <summary>Whether messages from the partner must be signed.</summary>
		public bool IsRequireSignature()
		{
			return FileUtils.ParseBool(GetValue("requiresignature"), true);
		}

		/// <summary>"SYNC" or "ASYNC", the partner's response mode (an RNIF port has no send folder).</summary>
		public new string GetSendFolder()
		{
			return FileUtils.DefaultIfEmpty(GetValue("ackdeliverytype"), "SYNC");
		}

		/// <summary>0 no encryption, 1 the service content, 2 the payload container too.</summary>
		public int GetEncryptionLevel()
		{
			return FileUtils.ParseIntOrDefault(GetValue("encryptiontype"), RequireEncryption() ? 1 : 0);
		}

		/// <summary>Seconds to wait for the partner.</summary>
		public int GetTimeout()
		{
			return FileUtils.ParseIntOrDefault(GetValue("connectiontimeout"), 60);
		}

		/// <summary>The partner's TLS server certificate ("*" accepts any).</summary>
		public string GetSslServerCertificate()
		{
			return ResolveCertificate("sslservercertificate");
		}

		private string ResolveCertificate(string key)
		{
			string certificate = FileUtils.DefaultIfEmpty(GetValue(key), "");
			if (FileUtils.IsNullOrEmpty(certificate) || certificate.Equals("*"))
			{
				return certificate;
			}
			return DbHelper.ResolvePath(DataDirectory(), certificate);
		}
	}
}
