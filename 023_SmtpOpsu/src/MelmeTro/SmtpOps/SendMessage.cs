/*
 * Sends one email from the inputs of an RSB operation call. Exec reads each input from the context
 * and passes it to an ExtendedMailClient through a fixed series of setter calls, then sends or
 * queues the message. After that it writes the messageid output and logs success. GetStartMode
 * turns the SSL settings into a start-mode code, and BuildHeaders joins paired header inputs into
 * one header block. The client calls back into FirePITrail with protocol traffic, which is written
 * to a log file depending on the verbosity input. Info describes the accepted inputs and outputs.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Security.Cryptography.X509Certificates;

using System.Web;
using MelmeTro;


namespace MelmeTro.SmtpOps
{
	public class SendMessage : Core, RSBOperation, SmtpOpsu.ISmtpHost, SmtpOpsu.ISmtpOperation
	{
		/// <summary>
		/// Builds the XML description of the operation: shared and login inputs, the message inputs
		/// (with to and subject marked required), and the messageid output.
		/// </summary>
		public string Info()
		{
			SmtpOpsu.TextBuilder info = new SmtpOpsu.TextBuilder();
			info.Append("<rsb:info desc='Sends an email message.'>");
			info.Append(SmtpOpsu.OpsNamespaceBuilder.BuildNamespaceXml("smtp"));
			info.Append(COMMON);
			info.Append(LOGIN);
			info.Append("<input name=header:name#            desc='The name for each custom header to pass with the request.' />" +
				"<input name=header:value#           desc='The value for each custom header to pass with the request.' />");
			info.Append("<input name=uidmode         desc='If true, will return the unique server ID for the email message.  If false, returns the id of the message over the lifetime of the connection.' default='FALSE' />");
			info.Append("<input name=from            desc='The email address of the sender.' />");
			info.Append("<input name=to              desc='A comma separated list of addresses for destinations.' required=true/>");
			info.Append("<input name=subject         desc='The subject of the mail message.' required=true/>");
			info.Append("<input name=text            desc='The text body of the message to be sent (automatically set if html input is specified).' default=''/>");
			info.Append("<input name=html            desc='The HTML body of the message to be sent.' default=''/>");
			info.Append("<input name=attachment#     desc='File(s) to attach to the message.' default=''/>");
			info.Append("<input name=attachmentname# desc='The attachment name(s).' default=''/>");
			info.Append("<input name=attachmentData# desc='Base64 encoded file data to attach to the message. (Must specify filename in attachment.)' default=''/>");
			info.Append("<input name=cc              desc='A comma separated list of addresses for the cc field.' />");
			info.Append("<input name=bcc             desc='A comma separated list of addresses for the bcc field.' />");
			info.Append("<input name=importance      desc='Importance of the mail message.' values='UNSPECIFIED,LOW,NORMAL,HIGH' default='UNSPECIFIED' />");
			info.Append("<input name=priority        desc='Priority of the mail message.' values='UNSPECIFIED,NONURGENT,NORMAL,URGENT' default='UNSPECIFIED' />");
			info.Append("<input name=sensitivity     desc='Sensitivity of the mail message.' values='UNSPECIFIED,PERSONAL,PRIVATE,COMPANYCONFIDENTIAL' default='UNSPECIFIED' />");
			info.Append("<input name=deliverynotification    desc='Email address to send a delivery notification to.' />");
			info.Append("<input name=readreceipt             desc='Email address to send a read receipt to.' />");
			info.Append("<input name=localhost       desc='The name of the local host or user-assigned IP interface through which connections are initiated or accepted. Potentially useful on servers with multiple network interfaces.' />");
			info.Append("<input name=useipv6         desc='Whether or not to use IPv6.' values='FALSE,TRUE' default='FALSE' />");
			info.Append("<input name=charset         desc='The charset of this message to send.' default='UTF-8' />");
			info.Append("<input name=queueDir        desc='The location on disk where the message will be written before sending.' />");
			info.Append("<output name=messageid      desc='The ID for the message as returned from the server.' />");
			info.Append("</rsb:info>");
			return SmtpOpsu.BagEntry.FormatValue<object>(info, 230, 227);
		}


		/// <summary>
		/// Configures the client step by step from the context inputs and throws SmtpOpsException2
		/// when no server is given or when neither html nor text is given. Both checks come before
		/// any attachment is loaded or the message is sent.
		/// </summary>
		public void Exec(RSBContext ctx)
		{
			// Must be set first, because GetStartMode (called just below) and FirePITrail both
			// read their inputs from Context.
			Context = ctx;
			SmtpOpsu.ExtendedMailClient client = null;
			try
			{
				client = new SmtpOpsu.ExtendedMailClient(this);
				client.SetLogLevel(GetStartMode());
				// smtpserver takes precedence, server is the fallback, and if both are empty the
				// operation fails before anything is sent.
				string server = Context.GetInput("smtpserver");

				if ((SmtpOpsu.PathHelper.IsNullOrEmpty(server)))
				{
					server = Context.GetInput("server");
				}

				if ((SmtpOpsu.PathHelper.IsNullOrEmpty(server)))
				{
					throw new SmtpOpsu.SmtpOpsException2("The attribute smtpserver is required by smtpSendMessage.");
				}

				client.SetReplyTo(server);
				// The smtpport input is parsed as a long and cast to int before it reaches the
				// client.
				client.SetBufferSize((int)SmtpOpsu.DesDecryptor.ParseLongValue<string>(ctx.GetInput("smtpport"), '\u03FF', 940));

				String localHost = ctx.GetInput("localhost");
				if ((!SmtpOpsu.PathHelper.IsNullOrEmpty(localHost)))
				{
					client.SetCharset(localHost);
				}

				String timeout = ctx.GetInput("timeout");
				if ((!SmtpOpsu.PathHelper.IsNullOrEmpty(timeout)))
				{
					client.SetProxyPort(SmtpOpsu.ParameterSequence.ParseInt<string>(timeout, 743, 751));
				}

				// Disable the temporary MIME message file.
				client.GetServerReply("UseTempFile=false");

				String recordFile = ctx.GetInput("recordtofile");
				if ((!SmtpOpsu.PathHelper.IsNullOrEmpty(recordFile)))
				{
					// The record file path is wrapped in double quotes inside the setting string.
					client.GetServerReply("RecordToFile=\"" + recordFile + "\"");
				}

				// The whole firewall block runs only when firewall_server is given. Submit is
				// called on the client before any firewall setting is applied.
				if ((!SmtpOpsu.PathHelper.IsNullOrEmpty(ctx.GetInput("firewall_server"))))
				{
					client.Submit();
					client.SetOptionText(ctx.GetInput("firewall_server"));
					String firewallPort = ctx.GetInput("firewall_port");
					if ((!SmtpOpsu.PathHelper.IsNullOrEmpty(firewallPort)))
					{
						client.SetPortNumber(SmtpOpsu.ParameterSequence.ParseInt<string>(firewallPort, 180, 188));
					}

					// The firewall password is considered only when a firewall user is given.
					if ((!SmtpOpsu.PathHelper.IsNullOrEmpty(ctx.GetInput("firewall_user"))))
					{
						client.SetAuthMethod(ctx.GetInput("firewall_user"));
						String password  = ctx.GetInput("firewall_password");
						if ((!SmtpOpsu.PathHelper.IsNullOrEmpty(password)))
						{
							client.SetSecurityMode(password);
						}
					}

					// Lowercased before matching: none maps to 0, tunnel to 1, socks4 to 2 and
					// socks5 to 3. Any other value leaves SetOptionInt uncalled.
					String firewallType = ctx.GetInput("firewall_type").ToLower();
					if (SmtpOpsu.NodeLocation.MatchesText<string, string>(firewallType, "none", 562, '\u020D'))
					{
						client.SetOptionInt(0);
					}
					else if (SmtpOpsu.NodeLocation.MatchesText<string, string>(firewallType, "tunnel", 28, '#'))
					{
						client.SetOptionInt(1);
					}
					else if (SmtpOpsu.NodeLocation.MatchesText<string, string>(firewallType, "socks4", 457, '\u01F6'))
					{
						client.SetOptionInt(2);
					}
					else if (SmtpOpsu.NodeLocation.MatchesText<string, string>(firewallType, "socks5", 626, '\u024D'))
					{
						client.SetOptionInt(3);
					}
				}

				// The useipv6 input is converted by ContentTypeEncoder.PathExists, and the result
				// is appended to the UseIPv6 setting string.
				client.GetServerReply("UseIPv6=" + SmtpOpsu.ContentTypeEncoder.PathExists<string>(ctx.GetInput("useipv6"), 545, 590));

                // Importance codes follow the order unspecified 0, high 1, normal 2, low 3, not
                // ascending severity. An unrecognised value makes no call.
                if (SmtpOpsu.NodeLocation.MatchesText<string, string>(ctx.GetInput("importance").ToLower(), "unspecified", 157, '\u00A2'))
                {
                    client.SetMaxRetries(0);
                }
                else if (SmtpOpsu.NodeLocation.MatchesText<string, string>(ctx.GetInput("importance").ToLower(), "high", 480, '\u01DF'))
                {
                    client.SetMaxRetries(1);
                }
                else if (SmtpOpsu.NodeLocation.MatchesText<string, string>(ctx.GetInput("importance").ToLower(), "normal", 188, '\u0083'))
                {
                    client.SetMaxRetries(2);
                }
                else if (SmtpOpsu.NodeLocation.MatchesText<string, string>(ctx.GetInput("importance").ToLower(), "low", 693, '\u028A'))
                {
                    client.SetMaxRetries(3);
                }

				// Priority codes are unspecified 0, normal 1, urgent 2, nonurgent 3. Other values
				// leave the priority unset.
				if ((SmtpOpsu.NodeLocation.MatchesText<string, string>(ctx.GetInput("priority").ToLower(), "unspecified", 815, '\u0310')))
				{
					client.SetPriority(0);
				}
				else if ((SmtpOpsu.NodeLocation.MatchesText<string, string>(ctx.GetInput("priority").ToLower(), "normal", 83, 'l')))
				{
					client.SetPriority(1);
				}
				else if ((SmtpOpsu.NodeLocation.MatchesText<string, string>(ctx.GetInput("priority").ToLower(), "urgent", 599, '\u0268')))
				{
					client.SetPriority(2);
				}
				else if ((SmtpOpsu.NodeLocation.MatchesText<string, string>(ctx.GetInput("priority").ToLower(), "nonurgent", 651, '\u02B4')))
				{
					client.SetPriority(3);
				}

				// Sensitivity codes are unspecified 0, personal 1, private 2, companyconfidential
				// 3. Other values make no call.
				if ((SmtpOpsu.NodeLocation.MatchesText<string, string>(ctx.GetInput("sensitivity").ToLower(), "unspecified", 67, '|')))
				{
					client.SetEncodingOption(0);
				}
				else if ((SmtpOpsu.NodeLocation.MatchesText<string, string>(ctx.GetInput("sensitivity").ToLower(), "personal", 947, '\u038C')))
				{
					client.SetEncodingOption(1);
				}
				else if ((SmtpOpsu.NodeLocation.MatchesText<string, string>(ctx.GetInput("sensitivity").ToLower(), "private", 603, '\u0264')))
				{
					client.SetEncodingOption(2);
				}
				else if ((SmtpOpsu.NodeLocation.MatchesText<string, string>(ctx.GetInput("sensitivity").ToLower(), "companyconfidential", 546, '\u021D')))
				{
					client.SetEncodingOption(3);
				}

				String deliveryNotification = ctx.GetInput("deliverynotification");
				if ((!SmtpOpsu.PathHelper.IsNullOrEmpty(deliveryNotification)))
				{
					client.SetHost(deliveryNotification);
				}

				// Unlike deliverynotification, the readreceipt input is passed on even when it is
				// empty.
				client.SetBody(ctx.GetInput("readreceipt"));

				// The password is considered only when a user is given, and a user without a
				// password is still passed on.
				if ((!SmtpOpsu.PathHelper.IsNullOrEmpty(ctx.GetInput("user"))))
				{
					client.SetProxyUser(ctx.GetInput("user"));
					String password  = ctx.GetInput("password");
					if ((!SmtpOpsu.PathHelper.IsNullOrEmpty(password)))
					{
						client.SetCcRecipient(password);
					}
				}

				// Names are compared ignoring case and map to the codes 0, 1, 2, 4, 6 and 7. Codes
				// 3 and 5 are never produced here, and an unknown name leaves the setting
				// unchanged.
				if ((!SmtpOpsu.PathHelper.IsNullOrEmpty(ctx.GetInput("authmechanism"))))
				{
					String authMechanism = ctx.GetInput("authmechanism");
					if ((SmtpOpsu.PathHelper.EqualsIgnoreCase(authMechanism, "UserPassword")))
					{
						client.SetTimeout(0);
					}
					else if ((SmtpOpsu.PathHelper.EqualsIgnoreCase(authMechanism, "CRAMMD5")))
					{
						client.SetTimeout(1);
					}
					else if ((SmtpOpsu.PathHelper.EqualsIgnoreCase(authMechanism, "NTLM")))
					{
						client.SetTimeout(2);
					}
					else if ((SmtpOpsu.PathHelper.EqualsIgnoreCase(authMechanism, "SASLPlain")))
					{
						client.SetTimeout(4);
					}
					else if ((SmtpOpsu.PathHelper.EqualsIgnoreCase(authMechanism, "Kerberos")))
					{
						client.SetTimeout(6);
					}
					else if ((SmtpOpsu.PathHelper.EqualsIgnoreCase(authMechanism, "XOAUTH2")))
					{
						client.SetTimeout(7);
					}
				}

				if ((!SmtpOpsu.PathHelper.IsNullOrEmpty(ctx.GetInput("authorizationidentity"))))
				{
					client.GetServerReply("AuthorizationIdentity=" + ctx.GetInput("authorizationidentity"));
				}

				if ((!SmtpOpsu.PathHelper.IsNullOrEmpty(ctx.GetInput("cc"))))
				{
					client.SetPassword(ctx.GetInput("cc"));
				}

				if ((!SmtpOpsu.PathHelper.IsNullOrEmpty(ctx.GetInput("bcc"))))
				{
					client.SetUserName(ctx.GetInput("bcc"));
				}

				// When from is empty, the user input is used as the sender address instead.
				if ((SmtpOpsu.PathHelper.IsNullOrEmpty(ctx.GetInput("from"))))
				{
					client.SetFromAddress(ctx.GetInput("user"));
				}
				else
				{
					client.SetFromAddress(ctx.GetInput("from"));
				}

				String to = ctx.GetInput("to");
				if ((!SmtpOpsu.PathHelper.IsNullOrEmpty(to)))
				{
					client.SetSignature(to);
				}

				String subject = ctx.GetInput("subject");
				if ((!SmtpOpsu.PathHelper.IsNullOrEmpty(subject)))
				{
					client.SetProxyHost(subject);
				}

				String charset = ctx.GetInput("charset");
				if ((!SmtpOpsu.PathHelper.IsNullOrEmpty(charset)))
				{
					client.GetServerReply("Charset=" + charset);
				}

				// OverrideFilename=True is set as soon as at least one attachmentname input
				// exists, whether or not every attachment has one.
				if ((ctx.GetInputCount("attachmentname") > 0))
				{
					client.GetServerReply("OverrideFilename=True");
				}

				// The custom header block from BuildHeaders is handed to the client in one call;
				// it is an empty string when no headers are given.
				client.SetRecipient(BuildHeaders(ctx));

				String text = ctx.GetInput("text");
				String html = ctx.GetInput("html");
				// html wins when both bodies are given. text is used only when html is empty, and
				// if both are empty the operation throws.
				if ((!SmtpOpsu.PathHelper.IsNullOrEmpty(html)))
				{
					client.SetSubject(html);
				}
				else if ((!SmtpOpsu.PathHelper.IsNullOrEmpty(text)))
				{
					client.SetContentType(text);
				}
				else
				{
					throw new SmtpOpsu.SmtpOpsException2("either html or text must be specified.");
				}

				// Attachments are paired by index. If attachmentdata at the same index is
				// non-empty, that entry is built from the base64 data instead of being read from a
				// file.
				for (int i = 0; i < ctx.GetInputCount("attachment"); i++)
				{
					SmtpOpsu.StreamWrapper attachmentStream = null;
					bool fromFile = true;
					String attachmentData = "";

					String attachment = ctx.GetInput("attachment", i);

					if ((!SmtpOpsu.PathHelper.IsNullOrEmpty(ctx.GetInput("attachmentdata", i))))
					{
						attachmentData = ctx.GetInput("attachmentdata", i);
						fromFile = false;
					}

					try
					{
						if ((fromFile))
						{
							// From a file, the display name is attachmentname[i] if given,
							// otherwise the file name taken from the attachment path. The path
							// itself is resolved through ctx.MapPath.
							client.AddHeader(SmtpOpsu.PathHelper.IfEmpty(ctx.GetInput("attachmentname", i), SmtpOpsu.PathHelper.GetFileName(attachment)), ctx.MapPath(attachment));
						}
						else
						{
							// From data, the base64 text is decoded and wrapped in a
							// DirectoryListing, and the attachment input is used as the name.
							attachmentStream = new SmtpOpsu.DirectoryListing(SmtpOpsu.PathHelper.FromBase64String(attachmentData));
							client.AddAttachment(attachment, attachmentStream);
						}
					}
					catch (System.Exception ex)
					{
						// Any failure while loading one attachment stops the operation, with the
						// full exception text carried in an RSBException.
						throw new RSBException("Error loading attachment", ex.ToString());
					}
				}

				// Without queueDir the client's Reset is called. With it, KeepQueue=True is set
				// and the directory is passed to both GetHeaderValue and SetLocalHost.
				String queueDir = Context.GetInput("queueDir");
				if ((SmtpOpsu.PathHelper.IsNullOrEmpty(queueDir)))
				{
					client.Reset();
				}
				else
				{
					client.GetServerReply("KeepQueue=True");
					client.GetHeaderValue(queueDir);
					client.SetLocalHost(queueDir);
				}

				// The value from GetLocalAddress is concatenated to an empty string to produce the
				// text of the messageid output. PushItem then emits the output item.
				ctx.SetOutput("messageid", "" + client.GetLocalAddress());
				ctx.PushItem();
				((RSBLogService)ctx.GetService("log.service")).Log("info", "Email to " + ctx.GetInput("to") + " with subject '" + ctx.GetInput("subject") + "' sent successfully.");

			}
			finally
			{
				// Runs on success and on every exception. Disconnect is called only when the
				// client was created and IsAuthenticated reports true.
				if (client != null && client.IsAuthenticated())
				{
					client.Disconnect();
				}
			}
		}


		/// <summary>
		/// Returns 2 for explicit, or for sslmode none when smtpport is 465 or 587; 1 for implicit;
		/// 3 for none on any other port or for a missing sslmode; and 0 for anything else. For
		/// example, NONE with port 587 gives 2, none with 25 gives 3, and an empty string gives 0.
		/// </summary>
		private int GetStartMode()
		{
			String sslMode = Context.GetInput("sslmode");
			String port = Context.GetInput("smtpport");

			if (SmtpOpsu.PathHelper.EqualsIgnoreCase(sslMode, "none") && !SmtpOpsu.PathHelper.IsNullOrEmpty(port) && (SmtpOpsu.NodeLocation.MatchesText<string, string>(port, "465", 639, '\u0240') || SmtpOpsu.NodeLocation.MatchesText<string, string>(port, "587", 522, '\u0235')))
			{
				return 2;
			}
			else if (sslMode != null)
			{
				if ((SmtpOpsu.NodeLocation.MatchesText<string, string>(sslMode.ToLower(), "explicit", 982, '\u03E9')))
				{
					return 2;
				}
				else if ((SmtpOpsu.NodeLocation.MatchesText<string, string>(sslMode.ToLower(), "implicit", 310, '\u0109')))
				{
					return 1;
				}
				else if ((sslMode.ToLower().Equals("none")))
				{
					return 3;
				}
			}
			else
			{
				return 3;
			}

			return 0;
		}



		/// <summary>
		/// Direction 0 marks client lines, 1 server lines and 2 status lines; any other direction
		/// gets no prefix. Nothing is logged when Context is null or when verbosity is below 2. At
		/// exactly 2 only status lines are written, and above 2 every line is written.
		/// </summary>
		public void FirePITrail(int direction, string message)
		{
			String prefix = "";
			if (direction == 0)
			{
				prefix = "SMTP Client: ";
			}
			else if (direction == 1)
			{
				prefix = "SMTP Server: ";
			}
			else if (direction == 2)
			{
				prefix = "SMTP Status: ";
			}

			try
			{
				if (Context != null)
				{
					String logFile = Context.GetInput("logfile");
					// A missing or unparsable verbosity becomes 0, which suppresses all logging.
					int verbosity = SmtpOpsu.PathHelper.ParseInt(Context.GetInput("verbosity"), 0);
					String connectionId = Context.GetInput("connectionid");

					if ((!SmtpOpsu.PathHelper.IsNullOrEmpty(connectionId)))
					{
						// With connection id abc, a client prefix becomes "[Connection: abc]\tSMTP
						// Client: ".
						prefix = SmtpOpsu.PathHelper.Format("[Connection: {0}]\t{1}", new string[] { connectionId, prefix });
					}

					SmtpOpsu.Logger logger = SmtpOpsu.Logger.GetInstance(logFile);

					// Client lines ending in LOGIN are replaced by a masked text before logging.
					if (direction == 0 && message.EndsWith("LOGIN"))
					{
						message = "LOGIN *****";
					}

					if ((logger != null) && ((verbosity == 2 && direction == 2) || verbosity > 2))
					{
						// Status lines are logged at level 2 and all others at level 3.
						logger.Log(direction == 2 ? 2 : 3, "{0}{1}", new string[] { prefix, message });
					}
				}
			}
			catch (System.Exception)
			{
			}
		}


		/// <summary>
		/// Uses the header:name and header:value input pairs described in Info.
		/// </summary>
		static String BuildHeaders(RSBContext ctx)
		{
			return BuildHeaders(ctx, "header:name", "header:value");
		}


		/// <summary>
		/// Throws when the two counts differ. Otherwise each pair adds "name: value\r\n"; for
		/// example, names X-A and X-B with values 1 and 2 give "X-A: 1\r\nX-B: 2\r\n", and zero
		/// pairs give an empty string.
		/// </summary>
		static String BuildHeaders(RSBContext ctx, String KeyName, String KeyValue)
		{
			String headers = "";
			int nameCount = ctx.GetInputCount(KeyName);
			int valueCount = ctx.GetInputCount(KeyValue);
			if (nameCount != valueCount)
			{
				throw new SmtpOpsu.SmtpOpsException2("You must provide the same number of parameters for " + KeyName + " and " + KeyValue + ".");
			}

			for (int i = 0; i < nameCount; i++)
			{
				headers += ctx.GetInput(KeyName, i) + ": " + ctx.GetInput(KeyValue, i) + "\r\n";
			}

			return headers;
		}

	}

}
