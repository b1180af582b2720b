/*
 * Sends mail over SMTP, either live to a server or by writing the same command stream into a queue
 * file that a later call replays. Public setters fill fields and the recipient list held in
 * settings.Owner. RunAction runs one operation at a time using settings.Count as a busy flag; it
 * connects when needed (TLS, EHLO or HELO, optional AUTH), runs the chosen command, and quits
 * again if the call had to connect. A send builds the header block, then issues the MAIL, SAML,
 * SOML or SEND verb, one RCPT TO per recipient, DATA, the headers, the body and a closing dot.
 * When settings.Source holds a file stream, SendCommandAndReadReply writes commands there instead
 * of awaiting replies; SendText uses this to produce .queued files, which SetFileName later
 * replays.
 */
using System;
using System.IO;

namespace SmtpOpsu
{
	/// <summary>
	/// Several base-class fields hold mail data here: lastCommand is the From value, currentHost
	/// the subject, pendingReply the custom headers and statusText the built header block.
	/// </summary>
	internal class MailSender : MessageSession
	{
		#region Fields
		private int maxHeaderLength;
		private bool stopOnCcErrors;
		private bool stopOnBccErrors;
		private string replyTo;
		/// <summary>
		/// bodyText and bodyBytes are two views of the body. SetBodyText nulls the bytes, and
		/// GetBodyBytes re-derives and caches them.
		/// </summary>
		private string bodyText;
		private string returnPath;
		private byte[] bodyBytes;
		private string dispositionNotificationTo;
		private int priority;
		private bool sendRset;
		private string messageIdAlgorithm;
		/// <summary>
		/// Count is the running action (0 when idle), Key the hello name, Source the queue output
		/// stream, IsValid the KeepQueue flag, Title and Value the Message-Id, Offset the
		/// importance and Owner the recipient list.
		/// </summary>
		private LimitedStream.HeaderInfo settings;

		internal bool requiresAuth;
		internal bool isQueued;
		internal bool isBusy;
		internal string lastReply;
		internal ExtendedArrayList ccList;
		internal ExtendedArrayList bccList;
		internal TextBuilder logBuilder;
		internal TextBuilder dataBuilder;
		internal string serverName;
		internal string queuePath;
		internal string userName;
		internal string password;
		/// <summary>
		/// SendMail streams this after the body, but only when it is readable and the base stream
		/// length is 0.
		/// </summary>
		internal StreamWrapper2 dataStream;
		#endregion

		public MailSender(object owner, object context) : base(owner, context)
		{
			settings = new LimitedStream.HeaderInfo();
			settings.Count = 0;
			maxHeaderLength = 72;
			isCompleted = true;
			isClosing = true;
			stopOnCcErrors = true;
			stopOnBccErrors = false;
			lastCommand = "";
			replyTo = "";
			currentHost = "";
			pendingReply = "";
			bodyText = "";
			settings.Key = "";
			serverBanner = "";
			userName = "";
			password = "";
			returnPath = "";
			settings.Source = null;
			settings.IsValid = false;
			bodyBytes = CodecBase.EmptyBytes;
			authMethod = "";
			dispositionNotificationTo = "";
			priority = 0;
			settings.Offset = 0;
			retryCount = 0;
			progressTracker = null;
			sessionId = "*";
			lastLine = "";
			settings.Title = "*";
			settings.Value = "";
			isAuthenticated = false;
			settings.Owner = new ExtendedArrayList();
			pendingCommands = new ExtendedArrayList();
			statusText = "";
			isEncrypted = true;
			sendRset = true;
			encodingName = "";
			messageIdAlgorithm = "SHA1";
			// Progress events fire only when the owner is this listener type. Otherwise
			// progressTracker stays null and every On* handler does nothing.
			if (owner is nsoftware.BribeNexS.RSBEventListener)
			{
				progressTracker = (nsoftware.BribeNexS.RSBEventListener) owner;
			}
			Initialize();
		}

		public override void Reset()
		{
			Initialize();
		}

		private void Initialize()
		{
			settings.Count = 0;
			maxHeaderLength = 72;
			isCompleted = true;
			isClosing = true;
			stopOnCcErrors = true;
			stopOnBccErrors = false;
			lastCommand = "";
			replyTo = "";
			currentHost = "";
			pendingReply = "";
			bodyText = "";
			settings.Key = "";
			serverBanner = "";
			userName = "";
			password = "";
			returnPath = "";
			settings.Source = null;
			settings.IsValid = false;
			bodyBytes = CodecBase.EmptyBytes;
			authMethod = "";
			dispositionNotificationTo = "";
			priority = 0;
			settings.Offset = 0;
			retryCount = 0;
			sessionId = "*";
			lastLine = "";
			settings.Title = "*";
			settings.Value = "";
			isAuthenticated = false;
			settings.Owner = new ExtendedArrayList();
			pendingCommands = new ExtendedArrayList();
			statusText = "";
			isEncrypted = true;
			sendRset = true;
			encodingName = "";
			messageIdAlgorithm = "SHA1";
			lineTerminator = CodecBase.CrLfBytes;
			try
			{
				// The buffer and port setters can throw SmtpException. Such failures are ignored,
				// so construction and Reset still finish with the remaining defaults.
				SetBufferSize(4096);
				SetRemotePort(25);
			}
			catch (SmtpException)
			{
			}
			ResetSettings();
			expectedState = 25;
		}

		public override void SetTransferMode(int mode)
		{
			// Value 6 matches the GSSAPI case of Connect's transferMode switch, and it also sets
			// extendedMode.
			if (mode == 6)
			{
				extendedMode = true;
			}
			base.SetTransferMode(mode);
		}

		/// <summary>
		/// A bare setting (one without a value) is a read and returns the current value as text. A
		/// setting with a value writes it and returns an empty string. Unknown names go to the base
		/// class. Example: MaxHeaderLength reads as 72 after Initialize, and writing it with -5
		/// stores 0.
		/// </summary>
		protected internal override string ApplySetting(ConfigSource setting)
		{
			if (setting.NameEquals("KeepQueue"))
			{
				if (setting.IsBare())
				{
					return "" + settings.IsValid;
				}
				settings.IsValid = setting.AsBool();
			}
			else if (setting.NameEquals("MaxHeaderLength"))
			{
				if (setting.IsBare())
				{
					return "" + GetMaxHeaderLength();
				}
				SetMaxHeaderLength(setting.AsInt());
			}
			else if (setting.NameEquals("AllowEmptyTo"))
			{
				if (setting.IsBare())
				{
					return "" + GetAllowEmptyTo();
				}
				SetAllowEmptyTo(setting.AsBool());
			}
			else if (setting.NameEquals("Hello"))
			{
				if (setting.IsBare())
				{
					return "" + GetHelloName();
				}
				SetHelloName(setting.GetValueText());
			}
			else if (setting.NameEquals("StopOnBccErrors"))
			{
				if (setting.IsBare())
				{
					return "" + stopOnBccErrors;
				}
				stopOnBccErrors = setting.AsBool();
			}
			else if (setting.NameEquals("StopOnToErrors"))
			{
				if (setting.IsBare())
				{
					return "" + isClosing;
				}
				// isClosing is the stop flag for To recipients in SendMail's RCPT TO error rule.
				isClosing = setting.AsBool();
			}
			else if (setting.NameEquals("StopOnCcErrors"))
			{
				if (setting.IsBare())
				{
					return "" + stopOnCcErrors;
				}
				stopOnCcErrors = setting.AsBool();
			}
			else if (setting.NameEquals("OtherHeaders"))
			{
				if (setting.IsBare())
				{
					return GetHeaders();
				}
				SetHeaders(setting.GetValueText());
			}
			else if (setting.NameEquals("ReturnPath"))
			{
				if (setting.IsBare())
				{
					return GetReturnPath();
				}
				SetReturnPath(setting.GetValueText());
			}
			else if (setting.NameEquals("FoldHeaders"))
			{
				if (setting.IsBare())
				{
					return "" + isEncrypted;
				}
				// isEncrypted turns header folding on; when it is false, FormatHeader uses
				// int.MaxValue as the width.
				isEncrypted = setting.AsBool();
			}
			else if (setting.NameEquals("AuthorizationIdentity"))
			{
				if (setting.IsBare())
				{
					return "" + encodingName;
				}
				// encodingName is passed as the authorization identity to the PLAIN and XOAUTH2
				// responses in Connect.
				encodingName = setting.GetValueText();
			}
			else if (setting.NameEquals("MessageIdAlgorithm"))
			{
				if (setting.IsBare())
				{
					return messageIdAlgorithm;
				}
				messageIdAlgorithm = setting.GetValueText();
			}
			else if (setting.NameEquals("SendRSET"))
			{
				if (setting.IsBare())
				{
					return string.Concat("", sendRset);
				}
				sendRset = setting.AsBool();
			}
			else
			{
				return base.ApplySetting(setting);
			}
			return "";
		}

		#region Queue
		/// <summary>
		/// Action 2 runs QuitServer under the busy guard.
		/// </summary>
		public void ReadPending()
		{
			RunAction(2);
		}

		/// <summary>
		/// Sends each queued file found in queueDir over one connection. No connection is made when
		/// the filter finds no files. The finally block calls QuitServer whether or not an error
		/// occurred, then raises pending errors. An exception from one file stops the loop, so the
		/// files after it wait for a later call.
		/// </summary>
		public void SetFileName(string queueDir)
		{
			FileEntry directory = new FileEntry(queueDir);
			queueDir = directory.GetDisplayName();
			if (!directory.Exists())
			{
				throw new SmtpException(202, "Could not find QueueDir \"" + queueDir + "\".");
			}

			string[] queuedFiles = directory.ListEntries(new QueuedMessageFilter()) as string[];
			if (queuedFiles.Length == 0)
			{
				return;
			}

			try
			{
				Connect();
				for (int index = 0; index < queuedFiles.Length; index++)
				{
					FlushQueuedFile(queueDir, queuedFiles[index]);
				}
			}
			finally
			{
				QuitServer();
				((CodecBase) this).ThrowPendingErrors();
			}
		}

		/// <summary>
		/// Replays one queue file in the format SendText writes. The leading lines are SMTP
		/// commands up to and including the one ending in DATA, and the remaining bytes are message
		/// data sent as-is. The file is renamed to .sending first. In the finally block a finished
		/// send becomes .sent when KeepQueue is set, and an unfinished one becomes .failed.
		/// </summary>
		private void FlushQueuedFile(string queueDir, string fileName)
		{
			PrepareSession();
			FileEntry sendingFile = null;
			RandomAccessFile reader = null;

			if (!queueDir.EndsWith(FileEntry.GetSeparator()))
			{
				queueDir = queueDir + FileEntry.GetSeparator();
			}

			string queuedFile = queueDir + fileName;
			// basePath is the full path cut at its first '.'. Example: q/abc.queued gives q/abc,
			// and the state suffix replaces the extension.
			string basePath = CertificateCodec.SubstringRange(queuedFile, 0, queuedFile.IndexOf("."));
			bool sent = false;

			try
			{
				try
				{
					sendingFile = new FileEntry(queuedFile);
					if (!sendingFile.TryMoveTo(new FileEntry(basePath + ".sending")))
					{
						throw new SmtpException(306, "Could not create file \"" + basePath + ".sending\".");
					}

					sendingFile = new FileEntry(basePath + ".sending");
					reader = new RandomAccessFile(sendingFile.GetDisplayName(), "r");

					if (sendRset)
					{
						SendCommand("RSET");
					}

					string line = "";
					// The loop stops at an empty line or after the DATA command, whose 3xx reply
					// returns from the reply loop.
					while ((line = reader.ReadLine()).Length > 0)
					{
						SendCommand(line);
						if (line.EndsWith("DATA"))
						{
							break;
						}
					}

					// A buffer size of 0 means 65536-byte chunks. The data already contains the
					// closing dot line written during queueing, and the trailing SendCommand(null)
					// skips the outgoing trace and runs the reply loop.
					byte[] buffer = new byte[GetBufferSize() == 0 ? 65536 : GetBufferSize()];
					int numRead = 0;

					OnStatusChanged(0);

					while ((numRead = reader.Read(buffer, 0, buffer.Length)) > 0)
					{
						SendData(buffer, 0, numRead, 2);
					}

					OnCodeReceived(0);

					SendCommand(null);

					// This flag is set only after the final reply is accepted. Any exception
					// leaves it false, so the file is renamed to .failed.
					sent = true;
				}
				catch (IOException)
				{
					// A read error becomes SmtpException 305, after the finally block has handled
					// the file.
					throw new SmtpException(305, "Could not read file.");
				}
			}
			finally
			{
				try
				{
					if (reader != null)
					{
						reader.Close();
					}
				}
				catch (IOException)
				{
				}

				if (sent)
				{
					if (settings.IsValid)
					{
						if (!sendingFile.TryMoveTo(new FileEntry(basePath + ".sent")))
						{
							throw new SmtpException(306, "Could not create file \"" + basePath + ".sent\".");
						}
					}
					else
					{
						if (!sendingFile.TryCreate())
						{
							throw new SmtpException(304, "Could not delete file \"" + basePath + ".sending\".");
						}
					}
				}
				else
				{
					if (!sendingFile.TryMoveTo(new FileEntry(basePath + ".failed")))
					{
						throw new SmtpException(306, "Could not create file \"" + basePath + ".failed\".");
					}
				}
			}
		}

		/// <summary>
		/// Queues the current message instead of sending it. With settings.Source set to a file
		/// stream, SendMessage skips Connect and RSET, and every command is written to the file
		/// with CRLF. The file is then moved to a .queued name.
		/// </summary>
		public string SendText(string queueDir)
		{
			FileEntry messageFile = FileEntry.FromDirectory(queueDir);
			string messagePath = messageFile.GetDisplayName();
			try
			{
				OpenQueueStream(messagePath);
				SendMessage();
			}
			finally
			{
				CloseQueueStream();
			}

			string baseName = CertificateCodec.SubstringRange(messagePath, 0, messagePath.IndexOf("."));
			int index = 0;

			// If the move fails, numbered names are tried, up to index 10000. Example for m.tmp:
			// m.queued first, then m_0.queued, then m_1.queued, because index is post-incremented.
			while (!messageFile.TryMoveTo(new FileEntry(baseName + ".queued")) && index < 10000)
			{
				baseName = string.Concat(CertificateCodec.SubstringRange(messagePath, 0, messagePath.IndexOf(".")), "_", index++);
			}

			return messageFile.GetDisplayName();
		}
		#endregion

		public virtual void SendMessage()
		{
			RunAction(3);
		}

		#region Commands
		/// <summary>
		/// Sends one line and traces both it and responseText, without the reply-code loop. It is
		/// used to end a failed XOAUTH2 exchange.
		/// </summary>
		private void SendRawLine(string line)
		{
			OnReply(0, line);
			SendCommand(line, "\r\n");
			OnReply(1, responseText);
		}

		internal void SendCommand(string command)
		{
			SendCommandAndReadReply(command, null);
		}

		/// <summary>
		/// With a stream (queue mode), the command plus CRLF is written to it and no reply is read;
		/// a write IOException becomes code 304. Without a stream, replies are read until a final
		/// one arrives. 1xx keeps reading, 3xx returns, and 2xx returns unless the fourth character
		/// is '-', which marks a multi-line continuation. Anything else, or an empty reply, throws
		/// 161. Example: 250-PIPELINING keeps reading and 250 OK returns.
		/// </summary>
		internal void SendCommandAndReadReply(string command, StreamWrapper2 stream)
		{
			// A null command skips the outgoing trace but still goes through the reply loop.
			if (command != null)
			{
				OnReply(0, command);
			}

			if (stream != null)
			{
				try
				{
					stream.Write(CertificateCodec.EncodeDefault(command + "\r\n"));
				}
				catch (IOException e)
				{
					throw new SmtpException(304, e.Message);
				}
				return;
			}

			SendCommand(command, "\r\n");
			while (true)
			{
				OnReply(1, responseText);
				int length = responseText.Length;
				bool hadError = false;
				if (length > 0)
				{
					switch (responseText[0])
					{
						case '1':
							break;
						case '2':
							// A bare three-character 2xx reply counts as final.
							if (length <= 3)
							{
								return;
							}
							// During the EXPN action (Count 5), the text after the code of each
							// 2xx line goes to SetSecureStream. As a result every line of a
							// multi-line EXPN reply raises the Expand event.
							if (settings.Count == 5)
							{
								SetSecureStream(CertificateCodec.SubstringFrom(responseText, 4));
							}
							if (responseText[3] != '-')
							{
								return;
							}
							break;
						case '3':
							return;
						default:
							hadError = true;
							break;
					}
				}
				else
				{
					hadError = true;
				}

				if (hadError)
				{
					throw new SmtpException(161, "SMTP protocol error. " + responseText + ".");
				}

				// Reached for 1xx replies and for '-' continuation lines; the loop then
				// re-examines responseText.
				WaitForResponse();
			}
		}

		/// <summary>
		/// When isCompleted is true, EHLO is tried and any exception falls back to HELO. When it is
		/// false, only HELO is sent.
		/// </summary>
		private void SendHello(string domainName)
		{
			if (isCompleted)
			{
				try
				{
					SendCommand("EHLO " + domainName);
				}
				catch (Exception)
				{
					SendCommand("HELO " + domainName);
				}
			}
			else
			{
				SendCommand("HELO " + domainName);
			}
		}

		private string ExtractAddress(string mailAddress)
		{
			int firstCharPos = mailAddress.IndexOf('<') + 1;

			int lastCharPos = mailAddress.IndexOf('>');

			if (lastCharPos == -1)
				lastCharPos = mailAddress.Length;

			if (lastCharPos - firstCharPos > 256)
			{
				lastCharPos = firstCharPos + 256;
			}

			return CertificateCodec.SubstringRange(mailAddress, firstCharPos, lastCharPos);
		}

		private ExtendedArrayList ParseRecipients(string headers)
		{
			ExtendedArrayList recipients = new ExtendedArrayList();
			MailHeaders.ParseHeaders(recipients, headers);
			return recipients;
		}
		#endregion

		#region Headers
		/// <summary>
		/// Builds the headers with resetHeaders false, so the Date and Message-Id already produced
		/// by SendMessageCommand are reused, not regenerated.
		/// </summary>
		public string GetMessageText()
		{
			BuildHeaders(false);
			return statusText;
		}

		/// <summary>
		/// With folding on, lines wrap at maxHeaderLength. With encodeSeparately, name and value
		/// reach EncodeHeader apart; this is used for address and Subject headers, while
		/// Content-Type, Date and Message-Id go as one string.
		/// </summary>
		private string FormatHeader(string name, string value, bool encodeSeparately)
		{
			int width = isEncrypted ? maxHeaderLength : int.MaxValue;
			if (encodeSeparately)
			{
				return ((CodecBase) this).SyncLock.EncodeHeader(name, value, width);
			}
			return ((CodecBase) this).SyncLock.EncodeHeader(name + value, width);
		}

		/// <summary>
		/// Code 7 applies to SHA1 and to any unknown name; md5 maps to 6 and sha256 to 15, compared
		/// case-insensitively. The generated id is normalized against the From value and wrapped in
		/// angle brackets.
		/// </summary>
		private string CreateMessageId()
		{
			int algorithm = 7;
			if (CertificateCodec.EqualsIgnoreCase("md5", messageIdAlgorithm))
			{
				algorithm = 6;
			}
			else if (CertificateCodec.EqualsIgnoreCase("sha256", messageIdAlgorithm))
			{
				algorithm = 15;
			}
			return "<" + AddressHelper.NormalizeAddress(AddressHelper.GenerateMessageId(this, algorithm), lastCommand) + ">";
		}

		/// <summary>
		/// Writes the header block into statusText and reparses its addresses into pendingCommands.
		/// Custom headers that start with CRLF replace the whole block, minus those two characters.
		/// Otherwise the order is To, From, Content-Type, Subject, Reply-To, Date, Message-Id, Cc,
		/// the receipt headers, Priority, Importance, Sensitivity, then the custom headers.
		/// </summary>
		public void BuildHeaders(bool resetHeaders)
		{
			if (GetHeaders().StartsWith("\r\n"))
			{
				statusText = GetHeaders().Substring(2);
				pendingCommands = ParseRecipients(statusText);
				return;
			}

			TextBuilder headers = new TextBuilder();

			string recipients = Disconnect();
			if (recipients.Length > 0)
			{
				headers.Append(FormatHeader("To: ", recipients, true) + "\r\n");
			}

			if (lastCommand.Length > 0)
			{
				headers.Append(FormatHeader("From: ", lastCommand, true) + "\r\n");
			}

			// Content-Type is added only when a charset is set and the custom headers have no
			// Content-Type at the start of a line. Example: in "X-A: 1", CRLF, "Content-Type:
			// text/html", the match is at 8 and the CRLF at 6; since 6 + 2 = 8, none is added.
			if (((CodecBase) this).SyncLock.GetSubtype().Length > 0)
			{
				int contentTypeLocation = GetHeaders().ToLower().IndexOf("content-type:");
				if (!(contentTypeLocation != -1 && (contentTypeLocation <= 0 || GetHeaders().LastIndexOf("\r\n", contentTypeLocation, StringComparison.Ordinal) + 2 == contentTypeLocation)))
				{
					headers.Append(FormatHeader("Content-Type: ", "text/plain; charset=" + ((CodecBase) this).SyncLock.GetSubtype(), false) + "\r\n");
				}
			}

			if (currentHost.Length > 0)
			{
				headers.Append(FormatHeader("Subject: ", currentHost, true) + "\r\n");
			}

			if (replyTo.Length > 0)
			{
				headers.Append(FormatHeader("Reply-To: ", replyTo, true) + "\r\n");
			}

			string theDate = "";
			// A sessionId ending in '*' means the date is automatic: a fresh date goes into
			// lastLine when resetHeaders is true, and the stored one is reused otherwise. Any
			// other sessionId is used literally.
			if (sessionId.EndsWith("*"))
			{
				if (resetHeaders)
				{
					lastLine = RfcDateTime.FormatDefault();
				}

				if (lastLine.Length > 0)
				{
					theDate = lastLine;
				}
			}
			else
			{
				theDate = sessionId;
			}

			if (theDate.Length > 0)
			{
				headers.Append(FormatHeader("Date: ", theDate, false) + "\r\n");
			}

			string theMessageId = "";
			// Message-Id uses the same scheme: a Title ending in '*' selects the generated id in
			// Value, and any other Title is the literal id.
			if (settings.Title.EndsWith("*"))
			{
				if (resetHeaders)
				{
					settings.Value = CreateMessageId();
				}

				if (settings.Value.Length > 0)
				{
					theMessageId = settings.Value;
				}
			}
			else
			{
				theMessageId = settings.Title;
			}

			if (theMessageId.Length > 0)
			{
				headers.Append(FormatHeader("Message-Id: ", theMessageId, false) + "\r\n");
			}

			string ccString = GetStreamLength();
			if (ccString.Length > 0)
			{
				headers.Append(FormatHeader("Cc: ", ccString, true) + "\r\n");
			}

			if (authMethod.Length > 0)
			{
				headers.Append("Return-Receipt-To: " + authMethod + "\r\n");
			}
			if (dispositionNotificationTo.Length > 0)
			{
				headers.Append("Disposition-Notification-To: " + dispositionNotificationTo + "\r\n");
			}

			// Values outside 1 to 3, including the default 0, add no Priority, Importance or
			// Sensitivity header.
			switch (priority)
			{
				case 1:
					headers.Append("Priority: Normal\r\n");
					break;
				case 2:
					headers.Append("Priority: Urgent\r\n");
					break;
				case 3:
					headers.Append("Priority: Non-Urgent\r\n");
					break;
			}

			switch (settings.Offset)
			{
				case 1:
					headers.Append("Importance: High\r\n");
					break;
				case 2:
					headers.Append("Importance: Normal\r\n");
					break;
				case 3:
					headers.Append("Importance: Low\r\n");
					break;
			}

			switch (retryCount)
			{
				case 1:
					headers.Append("Sensitivity: Personal\r\n");
					break;
				case 2:
					headers.Append("Sensitivity: Private\r\n");
					break;
				case 3:
					headers.Append("Sensitivity: Company-Confidential\r\n");
					break;
			}

			if (GetHeaders().Length > 0)
			{
				headers.Append(GetHeaders());
			}

			statusText = headers.ToString();
			pendingCommands = ParseRecipients(statusText);
		}
		#endregion

		#region Send Message
		/// <summary>
		/// Runs one mail transaction. It needs a From value, and at least one To recipient unless
		/// AllowEmptyTo is set. RSET goes only to a live server, never into a queue file. MAIL FROM
		/// uses ReturnPath when it is set, else From, reduced by ExtractAddress. Recipients with
		/// empty addresses are skipped.
		/// </summary>
		private void SendMail(string command)
		{
			if (lastCommand.Length == 0)
			{
				throw new SmtpException(164, "Please specify a sender (From).");
			}

			bool hasToRecipient = false;
			for (int i = 0; i < settings.Owner.GetSize(); i++)
			{
				if (GetRecipient(i).GetKind() == 0)
				{
					hasToRecipient = true;
					break;
				}
			}
			if (!hasToRecipient && !isAuthenticated)
			{
				throw new SmtpException(165, "Please specify a recepient (To).");
			}

			if (settings.Source == null)
			{
				if (sendRset)
				{
					SendCommand("RSET");
				}
			}

			SendCommandAndReadReply(command + " FROM: <" + ExtractAddress(returnPath.Length > 0 ? returnPath : lastCommand) + ">", settings.Source);

			for (int i = 0; i < settings.Owner.GetSize(); i++)
			{
				Item recipient = GetRecipient(i);
				if (recipient.GetAddress().Length == 0)
				{
					continue;
				}

				try
				{
					string options = recipient.GetOptions().Length > 0 ? " " + recipient.GetOptions() : "";

					SendCommandAndReadReply("RCPT TO: <" + recipient.GetAddress() + ">" + options, settings.Source);
				}
				catch (SmtpException e)
				{
					// Stops unless the failing recipient's kind has its flag off: To uses
					// isClosing, Cc uses stopOnCcErrors and Bcc uses stopOnBccErrors. With the
					// defaults, a rejected Bcc is only reported and the loop continues, while a
					// rejected To or Cc aborts the send.
					bool stop = (recipient.GetKind() != 0 || isClosing)
						&& (recipient.GetKind() != 1 || stopOnCcErrors)
						&& (recipient.GetKind() != 2 || stopOnBccErrors);
					if (stop)
					{
						throw;
					}

					ReportStatus(e);
				}
			}

			SendCommandAndReadReply("DATA", settings.Source);

			// Each generated header line already ends in CRLF, so this extra CRLF adds the empty
			// line between headers and body.
			SendEncodedText(GetMessageText() + "\r\n", settings.Source);

			byte[] body = GetBodyBytes();
			// base.GetStreamLength, not the Cc getter declared in this class, decides whether data
			// from filePath is sent.
			long streamLength = base.GetStreamLength();
			long totalMessageSize = streamLength + body.Length;

			bool indeterminateLength = streamLength == 0L && dataStream != null && dataStream.BaseStream != null && dataStream.BaseStream.CanRead;

			if (totalMessageSize != 0L || indeterminateLength)
			{
				// These counters feed the values reported by OnBlockData through
				// channels[0].Update.
				channels[0].ExpectedLength = totalMessageSize;
				bytesReceived = 0L;

				OnStatusChanged(0);

				ByteBuffer bodyBuffer = new ByteBuffer().Set(body);
				// The in-memory body passes through HeaderEncoder.DotStuff before it is written on
				// channel 2.
				WriteBytes(HeaderEncoder.DotStuff(bodyBuffer).ToArray(), 2, settings.Source);

				if (streamLength != 0L)
				{
					TransferFromPath(filePath, 2, 1, false, settings.Source);
				}

				if (indeterminateLength)
				{
					// Failures while streaming dataStream are swallowed, so the message is still
					// ended with CRLF and the dot.
					try
					{
						TransferFromStream(dataStream, 2, 1, false, settings.Source);
					}
					catch (Exception)
					{
					}
				}

				OnCodeReceived(0);
			}

			SendEncodedText("\r\n", settings.Source);
			// The dot line ends DATA. CRLF is appended by SendCommandAndReadReply, and on a live
			// connection the final reply is awaited.
			SendCommandAndReadReply(".", settings.Source);
		}
		#endregion

		/// <summary>
		/// Headers are rebuilt with a fresh Date and Message-Id before each send. The action code
		/// picks the verb: 3 MAIL, 7 SAML, 8 SOML, 9 SEND.
		/// </summary>
		private void SendMessageCommand(int action)
		{
			BuildHeaders(true);
			switch (action)
			{
				case 8:
					SendMail("SOML");
					break;
				case 7:
					SendMail("SAML");
					break;
				case 9:
					SendMail("SEND");
					break;
				case 3:
					SendMail("MAIL");
					break;
			}
		}

		private void SendExpand()
		{
			// EXPN and VRFY take the joined To addresses as their argument, encoded with
			// maxHeaderLength even when folding is off.
			SendCommand(((CodecBase) this).SyncLock.EncodeHeader("EXPN ", Disconnect(), maxHeaderLength));
		}

		private void SendVerify()
		{
			SendCommand(((CodecBase) this).SyncLock.EncodeHeader("VRFY ", Disconnect(), maxHeaderLength));
			// After VRFY, the recipient list holds a single item built from the server's reply
			// text.
			settings.Owner.Clear();
			settings.Owner.Add(new Item("", responseText, "", 0));
		}

		/// <summary>
		/// Clears per-message data: sender, subject, body, headers, receipt addresses, levels and
		/// all recipients. Credentials and the hello name are left alone. bodyBytes becomes null,
		/// so GetBodyBytes re-derives it from the empty bodyText.
		/// </summary>
		protected internal virtual void ResetSettings()
		{
			settings.Value = "";
			lastLine = "";
			returnPath = "";
			authMethod = "";
			dispositionNotificationTo = "";
			filePath = "";
			bodyText = "";
			bodyBytes = null;
			pendingReply = "";
			currentHost = "";
			replyTo = "";
			lastCommand = "";

			settings.Title = "*";
			sessionId = "*";

			priority = 0;
			settings.Offset = 0;
			retryCount = 0;

			settings.Owner.Clear();
		}

		internal override void UpdateState()
		{
			connectionState = 3;
		}

		#region Connection
		/// <summary>
		/// Returns at once if already connected. SSL mode 1, and mode 0 on a port other than 25 or
		/// 587, start TLS right away. Mode 2, and mode 0 on 25 or 587, read the greeting, send
		/// hello and STARTTLS, then start TLS; mode 3 stays plain. Hello is then sent, again after
		/// STARTTLS, and transferMode selects the AUTH mechanism.
		/// </summary>
		private void Connect()
		{
			if (IsConnected())
			{
				return;
			}

			string helloName = settings.Key;
			if (settings.Key.Length == 0)
			{
				helloName = NetHelper.GetDefaultString();
			}

			OnReply(2, "Connecting to mail server.");

			base.Disconnect();

			bool helloSent = false;

			try
			{
				int sslMode = GetSslMode();
				switch (sslMode)
				{
					case 0:
					case 2:
						if (sslMode == 0 && GetPort() != 25 && GetPort() != 587)
						{
							StartSsl();
							break;
						}

						SendCommand(null);

						helloSent = true;

						SendHello(helloName);

						SendCommand("STARTTLS");

						StartSsl();

						break;
					case 1:

						StartSsl();

						break;
					case 3:
						break;
				}

				if (!helloSent)
				{
					SendCommand(null);
				}

				SendHello(helloName);

				// This Base64 encoder without line breaks encodes the user name and password
				// replies for AUTH LOGIN.
				MailCodec encoder = new MailCodec(null, SyncObject);
				encoder.Action = 1;
				encoder.SetBase64LineBreak(false);

				switch (transferMode)
				{
					case 0:

						// LOGIN is skipped unless both the user name and the password are
						// non-empty.
						if (userName.Length > 0 && password.Length > 0)
						{
							SendCommand("AUTH LOGIN");

							encoder.SetPayload(CertificateCodec.EncodeDefault(userName));
							encoder.RunOperation(2);
							SendCommand(CertificateCodec.DecodeAsciiOrLatin(encoder.IsPlatformBypassed()));

							encoder.SetPayload(CertificateCodec.EncodeDefault(password));
							encoder.RunOperation(2);
							SendCommand(CertificateCodec.DecodeAsciiOrLatin(encoder.IsPlatformBypassed()));
						}

						break;

					case 1:

						SendCommand("AUTH CRAM-MD5");

						// The challenge is the reply text after the first space, so "334 xyz"
						// yields "xyz". ComputeDigestHex builds the answer from it and the
						// credentials.
						string challenge = CertificateCodec.SubstringFrom(responseText, responseText.IndexOf(" ") + 1);
						string cramResponse = CertificateCodec.DecodeAsciiOrLatin(ComputeDigestHex(CertificateCodec.EncodeDefault(challenge), userName, password));

						SendCommand(cramResponse);

						break;

					case 2:

						// NTLM takes two steps. The first token goes with AUTH; the second is
						// built from the server's reply starting at its first space.
						SendCommand("AUTH NTLM " + BuildAuthToken("NTLM", userName, password, GetDomain(), ""));

						SendCommand(BuildAuthToken("NTLM", userName, password, GetDomain(), CertificateCodec.SubstringFrom(responseText, responseText.IndexOf(" "))));
						break;

					case 6:

						object servicePrincipal = GetServicePrincipal();

						// Without a non-empty string principal, the service name defaults to SMTP/
						// followed by the domain.
						if (!(servicePrincipal is string && ((string) servicePrincipal).Length != 0))
						{
							servicePrincipal = "SMTP/" + GetDomain();
						}

						SendCommand("AUTH GSSAPI " + BuildAuthToken("Kerberos", userName, password, (string) servicePrincipal, ""));

						SendCommand(ProcessChallenge(CertificateCodec.SubstringFrom(responseText, responseText.IndexOf(" ") + 1), userName));

						break;

					case 7:

						XOAuth2Mechanism oauthEncoder = new XOAuth2Mechanism();
						oauthEncoder.SetVariant(1);
						SendCommand("AUTH XOAUTH2 " + oauthEncoder.BuildResponse(userName, password, encodingName));

						// A 334 reply here carries Base64 error details. They are decoded, an
						// empty line is sent to end the exchange, and error 161 is raised with the
						// details.
						if (responseText.StartsWith("334 "))
						{
							string errorDetails = CertificateCodec.SubstringFrom(responseText, 4);
							errorDetails = errorDetails.Trim();
							errorDetails = CertificateCodec.DecodeAsciiOrLatin(CertificateCodec.FromBase64String(errorDetails));
							SendRawLine("\r\n");
							throw new SmtpException(161, "SMTP protocol error.  Invalid SASL XOAUTH2 credentials. " + errorDetails + ".");
						}

						break;

					case 4:

						ChallengeAuth plainEncoder = new ChallengeAuth();
						plainEncoder.SetVariant(1);
						SendCommand("AUTH PLAIN " + plainEncoder.BuildResponse(userName, password, encodingName));

						break;
				}
			}
			catch (SmtpException)
			{
				// QuitServer swallows its own errors, so the original SmtpException is the one
				// that propagates.
				QuitServer();

				throw;
			}
		}

		/// <summary>
		/// QUIT and Close run in separate try blocks, so a failed QUIT still closes the connection.
		/// </summary>
		private void QuitServer()
		{
			if (IsConnected())
			{
				try
				{
					OnReply(2, "Forcing disconnection from SMTP server.");

					SendCommand("QUIT");
				}
				catch (Exception)
				{
				}

				try
				{
					Close(false);
				}
				catch (Exception)
				{
				}
			}
		}

		internal void PrepareSession()
		{
			FinishSending();
		}

		/// <summary>
		/// Action 0 only raises the interrupt. A call made while another action is running gets
		/// error 166. The other codes are 1 connect, 2 quit, 3, 7, 8 and 9 send, 4 reset, 5 EXPN, 6
		/// VRFY, and 10 connect and send the command stored in serverBanner.
		/// </summary>
		protected internal void RunAction(int action)
		{
			if (action == 0)
			{
				ThrowInterrupted();
				return;
			}

			lock (SyncObject)
			{
				if (settings.Count != 0)
				{
					throw new SmtpException(166, "Busy performing current action.");
				}

				PrepareSession();

				settings.Count = action;
			}

			// Action 1 counts as connected, so a plain connect is not undone in finally. A send
			// that had to connect is quit afterwards.
			bool wasConnected = IsConnected() || action == 1;

			try
			{
				switch (action)
				{
					case 3:
					case 7:
					case 8:
					case 9:
						// In queue mode settings.Source is set, so no server connection is made.
						if (settings.Source == null)
						{
							Connect();
						}

						SendMessageCommand(action);

						break;
					case 1:
						Connect();
						break;
					case 2:
						QuitServer();
						break;
					case 4:
						ResetSettings();
						break;
					case 5:
						Connect();
						SendExpand();
						break;
					case 6:
						Connect();
						SendVerify();
						break;
					case 10:
						Connect();
						if (serverBanner.Length > 0)
						{
							SendCommand(serverBanner);
						}
						break;
				}
			}
			finally
			{
				// The pending error is read before QuitServer runs.
				object error = PendingError;
				if (!wasConnected)
				{
					QuitServer();
				}

				lock (SyncObject)
				{
					try
					{
						SmtpException smtpError = error as SmtpException;
						if (smtpError != null)
						{
							// Error 201 also closes the connection before it is rethrown. Count
							// returns to 0 whatever happens.
							if (smtpError.GetErrorCode() == 201)
							{
								Close(false);
							}

							throw smtpError;
						}
					}
					finally
					{
						settings.Count = 0;
					}
				}

				((CodecBase) this).ThrowPendingErrors();
			}
		}
		#endregion

		#region Recipients
		/// <summary>
		/// Access is range-checked, and a null slot inside the range is filled with a new Item, so
		/// callers never get null.
		/// </summary>
		public Item GetRecipient(int index)
		{
			EnsureRecipient(index);
			return (Item) settings.Owner.GetAt(index);
		}

		internal void EnsureRecipient(int index)
		{
			if (index < 0 || index >= settings.Owner.GetSize())
			{
				throw new SmtpException(202, "Invalid MessageRecipientIndex");
			}

			if (settings.Owner.GetAt(index) == null)
			{
				settings.Owner.PlaceAt(new Item(), index);
			}
		}
		#endregion

		#region Properties
		public void SetUserName(string value)
		{
			userName = value != null ? value : "";
		}

		public void SetPassword(string value)
		{
			password = value != null ? value : "";
		}

		public void SetSender(string value)
		{
			// Calls the base class's SetReturnPath explicitly, rather than the one declared here,
			// which sets returnPath.
			base.SetReturnPath(value);
		}

		public void SetPort(int port)
		{
			SetRemotePort(port);
		}

		public void SetFrom(string value)
		{
			// The From value feeds the From header, the MAIL FROM fallback and the Message-Id
			// normalization.
			lastCommand = value != null ? value : "";
		}

		public void SetTo(string value)
		{
			// Recipients share one list tagged by kind: 0 To, 1 Cc, 2 Bcc. Each setter passes the
			// list, the value and its kind to AddressParser.RemoveMatching.
			AddressParser.RemoveMatching(settings.Owner, value != null ? value : "", 0);
		}

		/// <summary>
		/// Returns the kind-0 (To) addresses joined by AddressParser; used by BuildHeaders, EXPN
		/// and VRFY.
		/// </summary>
		public string Disconnect()
		{
			return AddressParser.JoinValues(settings.Owner, 0);
		}

		public void SetCc(string value)
		{
			AddressParser.RemoveMatching(settings.Owner, value != null ? value : "", 1);
		}

		/// <summary>
		/// Returns the kind-1 (Cc) addresses joined, for the Cc header.
		/// </summary>
		public string GetStreamLength()
		{
			return AddressParser.JoinValues(settings.Owner, 1);
		}

		public void SetBcc(string value)
		{
			AddressParser.RemoveMatching(settings.Owner, value != null ? value : "", 2);
		}

		public string GetReturnPath()
		{
			return returnPath;
		}

		public void SetReturnPath(string value)
		{
			returnPath = CertificateCodec.NullToEmpty(value);
		}

		public void SetReplyTo(string value)
		{
			replyTo = value != null ? value : "";
		}

		public void SetSubject(string value)
		{
			currentHost = value != null ? value : "";
		}

		public virtual string GetHeaders()
		{
			return pendingReply;
		}

		public void SetHeaders(string value)
		{
			SetHeadersRaw(value);
		}

		protected internal void SetHeadersRaw(string value)
		{
			// BuildHeaders treats stored text that starts with CRLF as the complete header block.
			pendingReply = MessageSession.GetHeaderBlock(value);
		}

		/// <summary>
		/// Converts bodyText with the charset encoder on first use and caches the result. A
		/// conversion error yields empty bytes instead of an exception.
		/// </summary>
		public byte[] GetBodyBytes()
		{
			if (bodyBytes == null)
			{
				try
				{
					bodyBytes = ((CodecBase) this).SyncLock.GetBytes(bodyText);
				}
				catch (SmtpException)
				{
					bodyBytes = CodecBase.EmptyBytes;
				}
			}
			return bodyBytes;
		}

		/// <summary>
		/// Decodes the cached bytes with the configured subtype, falling back to DecodeAsciiOrLatin
		/// on error. Without bytes, bodyText is returned as is.
		/// </summary>
		public string GetBodyText()
		{
			string text;
			if (bodyBytes != null)
			{
				try
				{
					text = CertificateCodec.DecodeTextOrThrow(bodyBytes, ((CodecBase) this).SyncLock.GetSubtype());
				}
				catch (SmtpException)
				{
					text = CertificateCodec.DecodeAsciiOrLatin(bodyBytes);
				}
			}
			else
			{
				text = bodyText;
			}
			return text;
		}

		public void SetBodyText(string value)
		{
			bodyText = value != null ? value : "";
			bodyBytes = null;
		}

		public string GetHelloName()
		{
			return settings.Key;
		}

		public void SetHelloName(string value)
		{
			settings.Key = value != null ? value : "";
		}

		/// <summary>
		/// AllowEmptyTo is kept in isAuthenticated; SendMail reads it to allow a send without a To
		/// recipient.
		/// </summary>
		public bool GetAllowEmptyTo()
		{
			return isAuthenticated;
		}

		public void SetAllowEmptyTo(bool value)
		{
			isAuthenticated = value;
		}

		public int GetMaxHeaderLength()
		{
			return maxHeaderLength;
		}

		public void SetMaxHeaderLength(int value)
		{
			maxHeaderLength = value > 0 ? value : 0;
		}

		/// <summary>
		/// Closes any earlier queue stream first, then points settings.Source at a buffered file
		/// writer; open errors become code 303.
		/// </summary>
		private void OpenQueueStream(string path)
		{
			lock (SyncObject)
			{
				try
				{
					CloseQueueStream();
					settings.Source = new BufferedWriteStream(new FileWriteStream(path));
				}
				catch (IOException e)
				{
					throw new SmtpException(303, e.Message);
				}
			}
		}

		/// <summary>
		/// Flush errors are ignored, and Source is cleared either way, so later sends go to the
		/// server again.
		/// </summary>
		private void CloseQueueStream()
		{
			lock (SyncObject)
			{
				if (settings.Source != null)
				{
					try
					{
						settings.Source.Flush();
					}
					catch (IOException)
					{
					}
					finally
					{
						settings.Source = null;
					}
				}
			}
		}

		/// <summary>
		/// Priority, sensitivity and importance take 1 to 3, which BuildHeaders maps to header
		/// text; for example, importance 1 adds Importance: High.
		/// </summary>
		public void SetPriority(int value)
		{
			priority = value;
		}

		public void SetSensitivity(int value)
		{
			retryCount = value;
		}

		public void SetReturnReceipt(string value)
		{
			authMethod = CertificateCodec.NullToEmpty(value);
		}

		public void SetImportance(int value)
		{
			settings.Offset = value;
		}

		/// <summary>
		/// Returns the generated id when the id is automatic and one exists; otherwise returns
		/// Title, which is "*" until an id is set.
		/// </summary>
		public string GetMessageId()
		{
			if (settings.Title.EndsWith("*") && settings.Value.Length > 0)
			{
				return settings.Value;
			}
			return settings.Title;
		}

		public void SetDispositionNotification(string value)
		{
			dispositionNotificationTo = CertificateCodec.NullToEmpty(value);
		}
		#endregion

		#region Events
		/// <summary>
		/// Each handler below forwards to progressTracker only when the owner supplied one;
		/// otherwise the event is dropped.
		/// </summary>
		public override void OnTrace(string eventName, int statusCode, string description, string extra)
		{
			if (progressTracker != null)
			{
				progressTracker.FireConnectionStatus(eventName, statusCode, description);
			}
		}

		/// <summary>
		/// A nonzero status is reported as error 162 through ReportStatus rather than thrown.
		/// </summary>
		public override void OnConnected(int statusCode, string description)
		{
			if (statusCode == 0)
			{
				OnReply(2, "Connected.");
			}
			else
			{
				ReportStatus(new SmtpException(162, "Error communicating with server."));
			}
		}

		public override void OnDisconnected(int statusCode, string description)
		{
			if (statusCode == 0)
			{
				OnReply(2, "Disconnected.");
			}
			else
			{
				ReportStatus(new SmtpException(162, "Error communicating with server."));
			}
		}

		public override void OnStatusChanged(int direction)
		{
			if (progressTracker != null)
			{
				progressTracker.FireStartTransfer(direction);
			}
		}

		public override void OnBlockData(int direction, long bytesTransferred, byte[] text)
		{
			if (progressTracker != null)
			{
				// The value from channels[direction].Update is also passed, using the counters
				// SendMail resets before the body.
				progressTracker.FireTransfer(direction, bytesTransferred, channels[direction].Update(bytesTransferred));
			}
		}

		public override void OnCodeReceived(int direction)
		{
			if (progressTracker != null)
			{
				progressTracker.FireEndTransfer(direction);
			}
		}

		public override void OnLine(int errorCode, string description)
		{
			if (progressTracker != null)
			{
				progressTracker.FireError(errorCode, description);
			}
		}

		public override void OnReply(int direction, string message)
		{
			if (progressTracker != null)
			{
				progressTracker.FirePITrail(direction, message);
			}
		}

		/// <summary>
		/// Called for each 2xx line during EXPN; raises the Expand event with the text after the
		/// reply code.
		/// </summary>
		public virtual void SetSecureStream(string response)
		{
			if (progressTracker != null)
			{
				progressTracker.FireExpand(response);
			}
		}
		#endregion

		#region Protocol Specific Constants
		/// <summary>
		/// ASCII bytes of the SMTP reply codes 220 (service ready) and 250 (OK).
		/// </summary>
		protected internal static byte[] ServiceReadyCode = CertificateCodec.EncodeAscii("220");
		protected internal static byte[] OkCode = CertificateCodec.EncodeAscii("250");
		protected internal static byte[] EmptyLine = CertificateCodec.EncodeAscii("");
		#endregion
	}
}
