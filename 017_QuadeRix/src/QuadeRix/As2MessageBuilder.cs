namespace QuadeRix
{
	/// <summary>
	/// Builds the AS2 client (EdiClient2) of a trading port from the profile and the port, and checks
	/// the AS2 identifiers of an incoming message.
	/// </summary>
	internal static class As2MessageBuilder
	{
		/// <summary>
		/// The AS2 client that sends to (or takes an asynchronous MDN from) the trading port. SSL
		/// URLs, the alternate identity and certificate, the rollover certificate, the partner's
		/// algorithms, restart, chunking, local host, proxy and HTTP authentication need a licence
		/// (isFree false). The logs of the exchange go to the folder of messageId in the port's sent
		/// folder, or of the AS2 message id when none is given.
		/// </summary>
		public static EdiClient2 BuildSendSession(string messageId, As2Profile profile, AS2Port port, bool isFree)
		{
			EdiClient2 client = new EdiClient2();
			As2Sender2 sender = client.Engine;
			client.Config("AllowMDNWarnings=true");
			client.Config("UseFIPSCompliantAPI=" + !profile.AllowNonFipsAlgorithms());
			client.Config("GuiAvailable=false");
			string alternateId = port.GetValue("alternateas2identifier");
			sender.SetAs2From(!isFree && !FileUtils.IsNullOrEmpty(alternateId) ? alternateId : FileUtils.DefaultIfEmpty(profile.GetValue("as2identifier"), ""));
			sender.SetAs2To(FileUtils.DefaultIfEmpty(port.GetValue("as2identifier"), port.GetPortId()));
			if (IsOn(port, "usesigning", false))
			{
				// The port's alternate certificate, else the profile's signing certificate, else its
				// private certificate signs.
				string alternate = PortFile(port, "alternatecertificate");
				if (!isFree && !FileUtils.IsNullOrEmpty(alternate))
					sender.SetSigningCert(Certificate(alternate, port.GetValue("alternatecertificatepassword"), "*"));
				else if (!FileUtils.IsNullOrEmpty(profile.GetSigningKeyPath()))
					sender.SetSigningCert(Certificate(profile.GetSigningKeyPath(), profile.GetSigningKeyPassword(), profile.GetSigningKeySubject()));
				else
					sender.SetSigningCert(Certificate(profile.GetPrivateKeyPath(), profile.GetPrivateKeyPassword(), profile.GetPrivateKeySubject()));
				if (!isFree && !FileUtils.IsNullOrEmpty(profile.GetRolloverPrivateKeyPath()))
					sender.SetRolloverSigningCert(Certificate(profile.GetRolloverPrivateKeyPath(), profile.GetRolloverPrivateKeyPassword(), profile.GetRolloverPrivateKeySubject()));
			}
			string url = FileUtils.DefaultIfEmpty(port.GetValue("url"), "");
			if (isFree && url.ToUpperInvariant().StartsWith("HTTPS:"))
			{
				throw As2Helper.CreateException("SendFile", "This partner uses SSL, which is not available in the free version. Purchase a license to send files to this partner.");
			}
			sender.SetUrl(url);
			if (IsOn(port, "useencryption", false))
			{
				string certificate = PortFile(port, "certificate");
				if (!FileUtils.IsNullOrEmpty(certificate) && certificate != "*")
				{
					ElementList recipients = sender.GetCustomHeaders();
					recipients.Clear();
					recipients.Add(PublicCertificate(certificate));
				}
				sender.SetPayload(isFree ? "3DES" : FileUtils.DefaultIfEmpty(port.GetValue("encryptionalgorithm"), "3DES"));
			}
			else
			{
				sender.SetPayload("");
			}
			if (IsOn(port, "usecompression", false))
			{
				sender.SetCompressionFormat(1);
			}
			sender.SetTimeout(FileUtils.ParseIntOrDefault(port.GetValue("connectiontimeout"), 60));
			// "*" accepts any server certificate and "TRUSTED" those the system trusts.
			string sslCertificate = PortFile(port, "sslcertificate");
			if (!FileUtils.IsNullOrEmpty(sslCertificate) && sslCertificate != "*" && !FileUtils.EqualsIgnoreCase(sslCertificate, "TRUSTED"))
			{
				sender.SetSslAcceptCertificate(PublicCertificate(sslCertificate));
			}
			client.Config("AcceptAnyServerCert=" + (sslCertificate == "*"));
			if (!FileUtils.IsNullOrEmpty(port.GetPendingInfoFolder()))
			{
				sender.SetAsyncInfoDir(port.GetPendingInfoFolder());
			}
			client.EL(FileUtils.CombineRelativePath(port.GetSentSubfolder(), FileUtils.IsNullOrEmpty(messageId) ? "%MessageID%" : messageId));
			if (!isFree && IsOn(port, "useas2restart", false) && !FileUtils.IsNullOrEmpty(port.GetRestartPath()))
			{
				client.SetEtag("");
				client.SetRestartDirectory(port.GetRestartPath());
			}
			if (!isFree)
			{
				bool chunked = IsOn(port, "httpenablechunkencoding", false);
				client.Config("UseChunkedEncoding=" + chunked);
				client.Config("ChunkSize=0x10000");
				if (chunked && !IsOn(port, "logrequests", false))
				{
					client.Config("LogOptions=status|errors|mdn");
				}
				if (!FileUtils.IsNullOrEmpty(port.GetValue("signaturealgorithm")))
				{
					sender.SetMicAlgorithm(port.GetValue("signaturealgorithm"));
				}
			}
			else
			{
				client.Config("UseChunkedEncoding=false");
			}
			client.Config("AS2Version=" + FileUtils.DefaultIfEmpty(port.GetValue("as2version"), "1.2"));
			if (port.IsMdnRequested())
			{
				sender.SetMdnTo(FileUtils.DefaultIfEmpty(profile.GetValue("email"), "request-mdn@none.org"));
				if (!port.IsSyncMdnDelivery())
				{
					if (FileUtils.IsNullOrEmpty(profile.GetAsynchronousMdnUrl()))
					{
						throw As2Helper.CreateException("SendFile", "Asynchronous MDN URL can't be null when you want MDN to be delivered asynchronously");
					}
					sender.SetReceiptDeliveryOption(profile.GetAsynchronousMdnUrl());
				}
				if (!IsOn(port, "mdnsigned", true))
				{
					sender.SetMdnOptions("");
				}
				else
				{
					if (!FileUtils.IsNullOrEmpty(port.GetValue("mdnoptions")))
					{
						sender.SetMdnOptions(port.GetValue("mdnoptions"));
					}
					// A signed MDN is verified with the partner's signing certificate, or with its
					// encryption certificate when it has none.
					string signer = FileUtils.DefaultIfEmpty(PortFile(port, "signingcertificate"), PortFile(port, "certificate"));
					if (!FileUtils.IsNullOrEmpty(signer) && signer != "*")
					{
						sender.SetReceiptSigner(PublicCertificate(signer));
					}
				}
			}
			// A message id domain is sent as "@domain".
			string domain = port.GetValue("messageid");
			if (!FileUtils.IsNullOrEmpty(domain))
			{
				sender.SetMessageId(domain.StartsWith("@") ? domain : "@" + domain);
			}
			if (port.IsLogDebug())
			{
				client.Config("LogDebug=True");
			}
			string protocols = port.GetValue("sslenabledprotocols");
			if (!FileUtils.IsNullOrEmpty(protocols))
			{
				int enabled = 0;
				foreach (string protocol in protocols.ToLowerInvariant().Split(','))
				{
					switch (protocol.Trim())
					{
						case "sslv2": enabled |= 12; break;
						case "sslv3": enabled |= 48; break;
						case "tlsv1.0": enabled |= 192; break;
						case "tlsv1.1": enabled |= 768; break;
						case "tlsv1.2": enabled |= 3072; break;
					}
				}
				client.Config("SSLEnabledProtocols=" + enabled);
			}
			if (!FileUtils.IsNullOrEmpty(port.GetValue("sslenabledciphersuites")))
			{
				client.Config("SSLEnabledCipherSuites=" + port.GetValue("sslenabledciphersuites"));
			}
			if (!FileUtils.IsNullOrEmpty(profile.GetValue("usemanagedsecurityapi")))
			{
				client.Config("UseManagedSecurityAPI=" + profile.GetValue("usemanagedsecurityapi"));
			}
			if (!isFree)
			{
				if (!FileUtils.IsNullOrEmpty(profile.GetValue("localhost")))
				{
					sender.SetLocalHost(profile.GetValue("localhost"));
				}
				ApplyProxy(sender, profile);
				// The SSL client certificate is the profile's private certificate when the port
				// says so, else the port's own.
				if (IsOn(port, "sslclientusepersonal", false))
				{
					if (!FileUtils.IsNullOrEmpty(profile.GetPrivateKeyPath()))
						sender.SetSslCertificate(Certificate(profile.GetPrivateKeyPath(), profile.GetPrivateKeyPassword(), profile.GetPrivateKeySubject()));
				}
				else if (!FileUtils.IsNullOrEmpty(PortFile(port, "sslclientcertificate")))
				{
					sender.SetSslCertificate(Certificate(PortFile(port, "sslclientcertificate"), port.GetValue("sslclientcertificatepassword"), "*"));
				}
				if (IsOn(port, "usehttpauthentication", false))
				{
					client.Config(FileUtils.EqualsIgnoreCase(port.GetValue("httpauthenticationtype"), "digest") ? "AuthScheme=1" : "AuthScheme=0");
					client.Config("User=" + port.GetValue("httpuser"));
					client.Config("Password=" + port.GetValue("httppassword"));
				}
			}
			client.Config("HashLogNames=true");
			return client;
		}

		/// <summary>
		/// An HTTP proxy goes in the proxy settings (port 80 by default; auth scheme basic 0, digest 1,
		/// proprietary 2, none 3, ntlm 4), a tunnel or SOCKS proxy in the firewall settings (port 80
		/// for a tunnel, 1080 for SOCKS). No type or "none" sets nothing.
		/// </summary>
		private static void ApplyProxy(As2Sender2 sender, As2Profile profile)
		{
			string type = FileUtils.DefaultIfEmpty(profile.ProxyType(), "").ToLowerInvariant();
			if (type.Length == 0 || type == "none")
			{
				return;
			}
			if (type == "http")
			{
				int scheme = System.Array.IndexOf(new string[] { "basic", "digest", "proprietary", "none", "ntlm" }, FileUtils.DefaultIfEmpty(profile.ProxyAuthScheme(), "").ToLowerInvariant());
				sender.SetProxy(new ProxySettings2(profile.ProxyHost(), profile.ProxyPort(80), profile.ProxyUser(), profile.ProxyPassword(), scheme < 0 ? 0 : scheme, true));
				return;
			}
			FirewallSettings firewall = new FirewallSettings();
			if (type == "tunnel")
			{
				firewall.SetFirewallType(1);
				firewall.SetPort(profile.ProxyPort(80));
			}
			else if (type == "socks4" || type == "socks5")
			{
				firewall.SetFirewallType(type == "socks4" ? 2 : 3);
				firewall.SetPort(profile.ProxyPort(1080));
			}
			firewall.SetHost(profile.ProxyHost());
			firewall.SetUser(profile.ProxyUser());
			firewall.SetPassword(profile.ProxyPassword());
			sender.SetFirewall(firewall);
		}

		private static bool IsOn(AS2Port port, string key, bool value)
		{
			return FileUtils.ParseBool(port.GetValue(key), value);
		}

		/// <summary>A certificate setting of the port, relative to the data folder; "*" as it is.</summary>
		private static string PortFile(AS2Port port, string key)
		{
			string value = FileUtils.DefaultIfEmpty(port.GetValue(key), "");
			return FileUtils.IsNullOrEmpty(value) || value == "*" || FileUtils.EqualsIgnoreCase(value, "TRUSTED") ? value : DbHelper.ResolvePath(port.DataDirectory(), value);
		}

		private static CertificateRecord Certificate(string path, string password, string subject)
		{
			return new CertificateRecord(CertificateHelper.GetCertificateType(path), path, password ?? "", subject);
		}

		/// <summary>A public certificate: a file when one is there, else the certificate text itself.</summary>
		private static CertificateRecord PublicCertificate(string value)
		{
			return FileUtils.FileExists(value) ? Certificate(value, "", "*") : new CertificateRecord(System.Text.Encoding.ASCII.GetBytes(value));
		}

		/// <summary>
		/// Accepts a message only when the receiver id contains the local id and the sender id
		/// contains the port's AS2 identifier or its name. The local id is the profile's AS2
		/// identifier, or the port's alternate one (a paid setting) when it is set; otherwise the
		/// operation's error code is set to 999 and the call fails.
		/// </summary>
		public static void ValidateEdiRecipient(PortOperation operation, As2Profile profile, AS2Port port, bool isFree, string receiverId, string senderId)
		{
			string localId = FileUtils.DefaultIfEmpty(profile.GetValue("as2identifier"), "");
			if (!isFree && !FileUtils.IsNullOrEmpty(port.GetValue("alternateas2identifier")))
			{
				localId = port.GetValue("alternateas2identifier");
			}
			string partnerId = FileUtils.DefaultIfEmpty(port.GetValue("as2identifier"), "");
			receiverId = receiverId ?? "";
			senderId = senderId ?? "";
			if (!(receiverId.IndexOf(localId) >= 0 && (senderId.IndexOf(port.GetPortId()) >= 0 || senderId.IndexOf(partnerId) >= 0)))
			{
				if (operation != null)
				{
					operation.SelectedIndex = 999;
				}
				throw As2Helper.CreateException("receivefile", string.Format("The EDI message is meant for {0}. [{1}]", receiverId, localId));
			}
		}
	}
}
