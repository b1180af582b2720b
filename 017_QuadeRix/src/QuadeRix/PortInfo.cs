namespace QuadeRix
{
	/// <summary>
	/// Port configuration type for AS4: the partner's identifier, roles, URLs, certificates and
	/// the ebMS message settings that As4portOps send and pull with.
	/// </summary>
	public class PortInfo : PendingFoldersPort
	{
		// The settings the AS4 port's forms show, added empty when the port has none yet (the
		// getters below give their defaults for an empty value).
		private static readonly TypedTable<string, string> FormSettings = new TypedTable<string, string>();

		static PortInfo()
		{
			foreach (string key in "identifier initiatorrole logrequests pullurl receipturl responderrole tokenpassword tokenpasswordtype tokenuser url usecompression useencryption usereceipt usesigning".Split(' '))
				FormSettings.Put(key, "");
		}

		public PortInfo(string dataDirectory, string portId) : base(dataDirectory, portId)
		{
			SetPortType("AS4");
		}

		protected override void OnLoaded()
		{
			AddMissing(FormSettings);
			base.OnLoaded();
		}

		/// <summary>The partner's party id.</summary>
		public string Identifier()
		{
			return FileUtils.DefaultIfEmpty(GetValue("identifier"), "");
		}

		/// <summary>The URL user messages are posted to.</summary>
		public string Url()
		{
			return FileUtils.DefaultIfEmpty(GetValue("url"), "");
		}

		/// <summary>The URL pull requests are posted to; empty means Url.</summary>
		public string PullUrl()
		{
			return FileUtils.DefaultIfEmpty(GetValue("pullurl"), "");
		}

		public string InitiatorRole()
		{
			return FileUtils.DefaultIfEmpty(GetValue("initiatorrole"), "");
		}

		public string ResponderRole()
		{
			return FileUtils.DefaultIfEmpty(GetValue("responderrole"), "");
		}

		public string TokenUser()
		{
			return FileUtils.DefaultIfEmpty(GetValue("tokenuser"), "");
		}

		public string TokenPassword()
		{
			return FileUtils.DefaultIfEmpty(GetValue("tokenpassword"), "");
		}

		/// <summary>The token password type: 1 for a plain text password, else 0 (digest).</summary>
		public int TokenPasswordType()
		{
			string type = FileUtils.DefaultIfEmpty(GetValue("tokenpasswordtype"), "");
			return FileUtils.EqualsIgnoreCase(type, "PasswordText") || FileUtils.EqualsIgnoreCase(type, "1") ? 1 : 0;
		}

		/// <summary>The partner certificate outgoing payloads are encrypted with.</summary>
		public string EncryptionCertificate()
		{
			return ResolveCertificate("encryptioncertificate");
		}

		/// <summary>The partner certificate incoming signatures are verified with.</summary>
		public string VerificationCertificate()
		{
			return ResolveCertificate("verificationcertificate");
		}

		/// <summary>The server certificate accepted for SSL; "*" accepts any.</summary>
		public string SslServerCertificate()
		{
			return ResolveCertificate("sslservercertificate");
		}

		public bool UseSigning()
		{
			return FileUtils.ParseBool(GetValue("usesigning"), false);
		}

		public bool UseEncryption()
		{
			return FileUtils.ParseBool(GetValue("useencryption"), false);
		}

		public bool UseCompression()
		{
			return FileUtils.ParseBool(GetValue("usecompression"), false);
		}

		public bool RequireSignature()
		{
			return FileUtils.ParseBool(GetValue("requiresignature"), false);
		}

		public bool RequireEncryption()
		{
			return FileUtils.ParseBool(GetValue("requireencryption"), false);
		}

		public bool UseReceipt()
		{
			return FileUtils.ParseBool(GetValue("usereceipt"), true);
		}

		/// <summary>"synchronous" or "asynchronous".</summary>
		public string ReceiptDeliveryMode()
		{
			return FileUtils.DefaultIfEmpty(GetValue("receiptdeliverymode"), "synchronous");
		}

		/// <summary>The messaging profile; "ENTSOG" selects that profile.</summary>
		public string BusinessProfile()
		{
			return FileUtils.DefaultIfEmpty(GetValue("businessprofile"), "");
		}

		public string Service()
		{
			return FileUtils.DefaultIfEmpty(GetValue("service"), "");
		}

		public string ServiceType()
		{
			return FileUtils.DefaultIfEmpty(GetValue("servicetype"), "");
		}

		public string ServiceAction()
		{
			return FileUtils.DefaultIfEmpty(GetValue("serviceaction"), "");
		}

		public string ConversationId()
		{
			return FileUtils.DefaultIfEmpty(GetValue("conversationid"), "");
		}

		/// <summary>The message partition channels pulled from, comma separated.</summary>
		public string Mpc()
		{
			return FileUtils.DefaultIfEmpty(GetValue("mpc"), "");
		}

		/// <summary>The minutes between two automated pulls.</summary>
		public int PullInterval()
		{
			return FileUtils.ParseIntOrDefault(GetValue("pullinterval"), 1);
		}

		/// <summary>When the last automated pull ran; the beginning of time when never.</summary>
		public FlexibleDateTime LastPullTimestamp()
		{
			string timestamp = GetValue("lastpulltimestamp");
			if (!FileUtils.IsNullOrEmpty(timestamp))
			{
				return FlexibleDateTime.TryParse(timestamp);
			}
			return new FlexibleDateTime(0L);
		}

		public void SetLastPullTimestamp(FlexibleDateTime timestamp)
		{
			SetValue("lastpulltimestamp", EdiHelpers.FormatAsString<object>(timestamp, 'Ì', 138));
		}

		/// <summary>The hours a message waits for its asynchronous receipt before it is resent.</summary>
		public int ResendInterval()
		{
			return FileUtils.ParseIntOrDefault(GetValue("resendinterval"), 2);
		}

		public int ResendMaxAttempts()
		{
			return FileUtils.ParseIntOrDefault(GetValue("resendmaxattempts"), 3);
		}

		public bool LogRequests()
		{
			return FileUtils.ParseBool(GetValue("logrequests"), true);
		}

		/// <summary>The partner's signing algorithm, which the send and the pull hand to the client.</summary>
		public new string GetSettingsCursor()
		{
			return FileUtils.DefaultIfEmpty(GetValue("signaturealgorithm"), "sha256");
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
