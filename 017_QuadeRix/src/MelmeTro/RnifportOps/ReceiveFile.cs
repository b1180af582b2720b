/*
 * Receives one partner message, given as a header string and base64 data, and stores it as a
 * message for this port, optionally answering with a receipt acknowledgment. Setup decodes the
 * input into the shared rnifMessage and resolves certSettings, portSettings and isSync. CanReceive
 * then uses these fields to pick the HTTP status and reject bad receiver or sender identities, and
 * ReceiveMessages routes the parsed message to ProcessSignal or ProcessAction, so Setup must run
 * first. An acknowledgment is either written back into rnifMessage and flushed (sync) or sent over
 * a new outbound connection after the HTTP response is closed (async), with this object as that
 * connection's event sink.
 */
using System;
using System.Web;
using System.IO;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.RnifportOps
{
    public class ReceiveFile : MelmeTro.PortOps.ReceiveFileOpBase, RSBOperation, QuadeRix.ClientOptions, QuadeRix.IPublicRouteNotifier
    {
        private const string AckDescription = "Receipt Acknowledgment";
        /// <summary>
        /// Holds one format slot; SendAckAsync and SendAckSync fill it with the DigestTemplate
        /// block when the port signs acknowledgments, and with an empty argument otherwise.
        /// </summary>
        private const string AckDocumentTemplate = "<?xml version=\"1.0\" encoding=\"utf-8\"?><!DOCTYPE ReceiptAcknowledgment SYSTEM \"AcknowledgmentOfReceipt_MS_V02_00.dtd\"><ReceiptAcknowledgment>{0}</ReceiptAcknowledgment>";
        private const string DigestTemplate = "<NonRepudiationInformation><OriginalMessageDigest>{0}</OriginalMessageDigest></NonRepudiationInformation>";

        public override string Info()
        {
            return "<rsb:info desc='Receive file from a partner'>" +
                "<input name='header' desc='The header string'/>" +
                "<input name='data' desc='The base64 encoded data'/>" +
                    "</rsb:info>";
        }

        /// <summary>
        /// Shared state for the whole request: Setup fills it, ReceiveMessages parses it, and
        /// SendAckSync rewrites its fields in place to form the reply.
        /// </summary>
        private QuadeRix.CryptoServiceProxy rnifMessage = new QuadeRix.CryptoServiceProxy();
        /// <summary>
        /// One-element array so its value can be shared by reference: it is handed to BuildSender,
        /// and OnBinaryDataReceived copies it into the accept flag of each callback.
        /// </summary>
        private bool[] acceptServerCert = new bool[1];
        private QuadeRix.RnifCertificateSettings certSettings = null;
        /// <summary>
        /// Stays null when no port matches the sender; CanReceive checks this before any later code
        /// dereferences it.
        /// </summary>
        private QuadeRix.RnifPortSettings portSettings = null;
        /// <summary>
        /// True only when non-empty data arrived; CanReceive uses it to choose between a normal
        /// receive and a 501 reply.
        /// </summary>
        private bool hasData = false;
        /// <summary>
        /// Set in Setup by matching the message's service mode name against "sync"; it decides
        /// between 200 and 202 and whether rejections get a 403.
        /// </summary>
        private bool isSync = false;

        protected override void Setup(RSBContext sp)
        {
            base.Setup(sp);

            if (verboseLogging)
            {
                // The proxy gets this object's configuration only when verbose logging is on.
                rnifMessage.SetConfiguration(this);
            }

            string data = sp.GetInput("data");

            // With no data there is nothing to decode, so the session is reset; ShutdownSession
            // below runs in both cases.
            if (!FileUtils.IsNullOrEmpty(data))
            {
                rnifMessage.SetServiceName(sp.GetInput("header"));
                rnifMessage.SetRawBytes(FileUtils.Base64DecodeStandard(data));

                hasData = true;
            }
            else
            {
                rnifMessage.ResetSession();
            }

            rnifMessage.ShutdownSession();

            isSync = TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(rnifMessage.GetServiceModeName(), '\u0295', 654), "sync", 50, 5);

            certSettings = new QuadeRix.RnifCertificateSettings(profileName);
            // The port is looked up by the sender's remark and owner fields, so an unknown sender
            // yields a null portSettings.
            portSettings = QuadeRix.RnifPortSettings.FindRnifPort(profileName, rnifMessage.GetSessionRemark(), rnifMessage.GetSessionOwner());
            // Publishes the resolved settings through the base class fields; ReceiveMessages later
            // reads portInfo for its debug-logging choice.
            profileInfo = certSettings;
            portInfo = portSettings;
        }

        public void OnErrorReceived(int statusCode, string description)
        {
            WriteLog("[firConnected] StatusCode: " + statusCode + " Description: " + description);
        }

        public void OnWarningReceived(int statusCode, string description)
        {
            WriteLog("[fireDisconnected] StatusCode: " + statusCode + " Description: " + description);
        }

        public void OnProgressChanged(int direction)
        {
            WriteLog("[fireEndTransfer] Direction : " + direction);
        }

        public void OnInfoReceived(int errorCode, string description)
        {
            WriteLog("[fireError] ErrorCode: " + errorCode + " Description: " + description);
        }

        public void OnRecordUpdated(string name, string value)
        {
        }

        public void OnFlagsUpdated(string name, bool[] flags)
        {
        }

        public void OnDocumentRetrieved(string first, string second, string third, string fourth, string fifth, bool flag)
        {
        }

        public void OnBinaryDataReceived(byte[] data, string first, string second, string third, bool[] accept)
        {
            // Accepts the peer's certificate only when the shared flag holds true; otherwise
            // accept is left as passed in.
            if (acceptServerCert[0])
            {
                accept[0] = true;
            }
        }

        public void OnStatusReceived(string status)
        {
            WriteLog("[fireSSLStatus] SSL:" + status);
        }

        public void OnCodeReceived(int direction)
        {
            WriteLog("[fireStartTransfer] Direction:" + direction);
        }

        public void OnPacketReceived(int direction, long bytesTransferred, int percentDone, byte[] data)
        {
            WriteLog("[fireTransfer] Direction: " + direction + " BytesTransferred: " + bytesTransferred + " PercentDone: " + percentDone);
        }

		protected override bool CanReceive(RSBContext sp)
		{
			// The response starts as 200 in sync mode and 202 in async mode; failures below may
			// overwrite it, but in async mode rejections keep 202 and only the false result
			// reports them.
			object torratia = As2Connector.GetHttpResponse(sp);
			bool recheck = true;

			if (isSync)
			{
				SetStatusCode(torratia as HttpResponse, 200);
			}
			else
			{
				SetStatusCode(torratia as HttpResponse, 202);
			}

			// The receiver's alias and note must match this profile's business identifier and data
			// directory; this check runs before the portSettings null check, and the third branch
			// relies on that order because it dereferences portSettings.
			if (!TextHelper2.Matches<string, string>(certSettings.GetBusinessIdentifier(), rnifMessage.GetSessionAlias(), 271, 312) ||
				!TextHelper2.Matches<string, string>(certSettings.DataDirectory(), rnifMessage.GetSessionNote(), 108, 91))
			{
				if (verboseLogging && logger != null)
				{
					logger.Log("debug", "Invalid ReceiverID [" + rnifMessage.GetSessionAlias() + "] or ReceiverLocation [" + rnifMessage.GetSessionNote() + "]");
				}

				if (isSync)
				{
					SetStatusCode(torratia as HttpResponse, 403);
				}

				recheck = false;
			}
			else if (portSettings == null)
			{
				if (verboseLogging && logger != null)
				{
					logger.Log("debug", "Unknown SenderID [" + rnifMessage.GetSessionRemark() + "] or SenderLocation [" + rnifMessage.GetSessionOwner() + "]");
				}

				if (isSync)
				{
					SetStatusCode(torratia as HttpResponse, 403);
				}

				recheck = false;
			}
			else if (!hasData && isSync && !portSettings.IsAutoSendAck())
			{
				SetStatusCode(torratia as HttpResponse, 501);

				if (verboseLogging && logger != null)
				{
					logger.Log("debug", "Received Synchronous Action, return HTTP 501 error.");
				}

				recheck = false;
			}

			return recheck;
		}

		protected override void ReceiveMessages()
		{
			// The message id is generated from the port id; portSettings is non-null here only if
			// CanReceive accepted the request.
			MimeMessage3 e = new MimeMessage3(MimeMessage3.GenerateMessageId(portSettings.GetPortId()));

			// BuildReceiver parses the raw bytes into the header and content fields read below,
			// and must run before CloseSession.
			MessageBuilder.BuildReceiver(rnifMessage, certSettings, portSettings, licensed);

			rnifMessage.CloseSession();

			// An incoming message whose service flag is set on a port that requires
			// acknowledgments is handled as a signal; everything else is stored as an action.
			if (rnifMessage.IsServiceActive() && portSettings.IsRequireAck())
			{
				ProcessSignal(e);
			}
			else
			{
				ProcessAction(e);
			}

			// Debug logging writes every header in full; otherwise only the lengths of the service
			// header and content are logged.
			if (portInfo.IsLogDebug())
			{
				WriteLog("Preamble Header: " + rnifMessage.GetSessionNickname());
				WriteLog("Delivery Header: " + rnifMessage.GetSessionLabel());
				WriteLog("Service Header: " + rnifMessage.GetServiceTitle());
				WriteLog("Service Content: " + rnifMessage.GetServiceLabel());
			}
			else
			{
				WriteLog("Service Header Length: " + rnifMessage.GetServiceTitle().Length);
				WriteLog("Service Content Length: " + rnifMessage.GetServiceLabel().Length);
			}

			// The request log is appended to a ".req" file beside the log file; a failure there is
			// logged at debug level and swallowed so the receive still succeeds.
			try
			{
				FileUtils.AppendText(rnifMessage.GetServiceName(), FileUtils.CombineRelativePath(logPath, FileUtils.GetFileNameWithoutExtension(logFileName) + ".req"));
				FileUtils.AppendText(FileUtils.BytesToUtf8(rnifMessage.GetRawBytes()), FileUtils.CombineRelativePath(logPath, FileUtils.GetFileNameWithoutExtension(logFileName) + ".req"));
			}
			catch (System.Exception e1)
			{
				if (logger != null)
				{
					logger.Log("debug", "Unable to write request log: " + FileUtils.ExceptionMessage(e1));
				}
			}
		}

		private void SendAckAsync()
		{
			MimeMessage3 prof = new MimeMessage3(MimeMessage3.GenerateMessageId(portSettings.GetPortId()));
			// Builds a separate outbound connection under a fresh message id; setting this object
			// as the event sink routes its callbacks to the handlers above.
			SolviTiaion ack = (SolviTiaion)MessageBuilder.BuildSender(prof.GetMessageId(), acceptServerCert, certSettings, portSettings, licensed);

			ack.SetEventSink(this);

			ack.WriteConnectionHeader(rnifMessage.GetServiceTitle());
			ack.WriteConnectionSecret(prof.GetMessageId());

			// The acknowledgment's fields are copied from the received message's root, session and
			// service values, taking the incoming message's place values in reverse order.
			ack.WriteConnectionLocation(rnifMessage.GetRootTitle());
			ack.WriteConnectionRegion(rnifMessage.GetRootNote());
			ack.WriteSessionDigest(rnifMessage.GetSessionTag());
			ack.WriteSessionCookie(rnifMessage.GetSessionHint());

			ack.WriteConnectionEnabled(true);
			ack.WriteConnectionToken(rnifMessage.GetSessionName());
			ack.WriteConnectionSource(rnifMessage.GetSessionGroup());
			ack.WriteConnectionOpen(true);

			ack.WriteConnectionFooter(AckDescription);
			ack.WriteConnectionQuery(rnifMessage.GetRootLabel());

			// When signed, the payload carries the received message's MessageDigest inside a
			// NonRepudiationInformation block; otherwise the acknowledgment body is left empty.
			if (portSettings.IsAckSigned())
			{
				ack.WriteConnectionPayload(FileUtils.TrimJoin(AckDocumentTemplate, new string[] {
					FileUtils.TrimJoin(DigestTemplate, new string[] { rnifMessage.ConvertText("MessageDigest") }) }));
			}
			else
			{
				ack.WriteConnectionPayload(FileUtils.TrimJoin(AckDocumentTemplate, new string[] { "" }));
			}

			ack.OpenConnection();

			try
			{
				// The outgoing request headers and body are appended to an ".ack" log file; write
				// failures are only logged.
				FileUtils.AppendText(ack.ResolveConnectionInfo("RequestHeaders"), FileUtils.CombineRelativePath(logPath, FileUtils.GetFileNameWithoutExtension(logFileName) + ".ack"));
				FileUtils.AppendText(ack.ResolveConnectionInfo("RequestBody"), FileUtils.CombineRelativePath(logPath, FileUtils.GetFileNameWithoutExtension(logFileName) + ".ack"));
			}
			catch (System.Exception e1)
			{
				if (logger != null)
				{
					logger.Log("debug", "Unable to write request log: " + FileUtils.ExceptionMessage(e1));
				}
			}
		}

        private void SendAckSync()
        {
            MimeMessage3 e = new MimeMessage3(MimeMessage3.GenerateMessageId(portSettings.GetPortId()));

            // All six values are read before any setter runs, because the setters below overwrite
            // the very fields being read.
            string sessionName = rnifMessage.GetSessionName();
            string sessionGroup = rnifMessage.GetSessionGroup();
            string rootTitle = rnifMessage.GetRootTitle();
            string rootNote = rnifMessage.GetRootNote();
            string sessionTag = rnifMessage.GetSessionTag();
            string sessionHint = rnifMessage.GetSessionHint();


            // The reply gets the fresh message id as its group, and the tag/title and hint/note
            // pairs swap places, e.g. an incoming title A with tag B becomes title B with tag A.
            rnifMessage.SetSessionGroup(e.GetMessageId());
            rnifMessage.SetSessionTag(rootTitle);
            rnifMessage.SetSessionHint(rootNote);
            rnifMessage.SetRootTitle(sessionTag);

            rnifMessage.SetRootNote(sessionHint);

            // SessionReady marks the message as a reply, which LogConfiguration reports as "Is
            // Reply"; the original name and group move to SessionValue and SessionKey, where
            // ProcessSignal reads the transaction id on the partner's side.
            rnifMessage.SetSessionReady(true);
            rnifMessage.SetSessionValue(sessionName);
            rnifMessage.SetSessionKey(sessionGroup);

			rnifMessage.SetServiceActive(true);

			rnifMessage.SetServiceSummary(AckDescription);

			rnifMessage.SetServiceIdentifier(rnifMessage.GetRootLabel());

            if (portSettings.IsAckSigned())
            {
				rnifMessage.SetServiceLabel(FileUtils.TrimJoin(AckDocumentTemplate, new string[] {
					FileUtils.TrimJoin(DigestTemplate, new string[] { rnifMessage.ConvertText("MessageDigest") }) }));
            }
            else
            {
                rnifMessage.SetServiceLabel(FileUtils.TrimJoin(AckDocumentTemplate, new string[] { "" }));
            }

            // Flushing writes the rewritten rnifMessage out as the response to this same HTTP
            // request, so no new connection is opened.
            rnifMessage.FlushSession();

            try
            {
                FileUtils.AppendText(rnifMessage.GetSessionNickname(), FileUtils.CombineRelativePath(logPath, FileUtils.GetFileNameWithoutExtension(logFileName) + ".ack"));
                FileUtils.AppendText(rnifMessage.GetSessionLabel(), FileUtils.CombineRelativePath(logPath, FileUtils.GetFileNameWithoutExtension(logFileName) + ".ack"));
                FileUtils.AppendText(rnifMessage.GetServiceTitle(), FileUtils.CombineRelativePath(logPath, FileUtils.GetFileNameWithoutExtension(logFileName) + ".ack"));
                FileUtils.AppendText(rnifMessage.GetServiceLabel(), FileUtils.CombineRelativePath(logPath, FileUtils.GetFileNameWithoutExtension(logFileName) + ".ack"));
            }
            catch (System.Exception e1)
            {
                if (logger != null)
                {
                    logger.Log("debug", "Unable to write request log: " + FileUtils.ExceptionMessage(e1));
                }
            }
        }

        private void ProcessAction(MimeMessage3 profile)
        {
            string docSpec = rnifMessage.GetServiceTitle();
            string content = rnifMessage.GetServiceLabel();
            // Status passed to PushMessage: 0 before the content is stored, 2 once stored, 3 when
            // the acknowledgment fails, and 1 when processing itself fails.
            int recount = 0;
            byte[] msg;
            System.IO.Stream save;

            try
            {
                this.LogConfiguration(rnifMessage);

                // The stored file is named from session origin and group, e.g. origin "3A4" with
                // group "M1" gives "3A4_M1.xml".
                profile.SetFileName(ConcatStrings<string, string, string, string>(rnifMessage.GetSessionOrigin(), "_", rnifMessage.GetSessionGroup(), ".xml", '\u027f', 603));

                msg = BuildAttachment(docSpec, content);

                save = profile.GetContentStream();

                try
                {
                    RsaPublicKeyDecoder.WriteToStream<System.IO.Stream>(save, msg, 0, msg.Length, 865, 852);
                }
                finally
                {
                    // The content stream is closed even when writing fails, before the outer catch
                    // handles the error.
                    if (save != null)
                    {
                        IoHelper.CloseStream<System.IO.Stream>(save, '\u018c', 391);
                    }
                }
				recount = 2;

                // An acknowledgment is sent only when the port auto-sends them and the incoming
                // message is not itself a service message, so an acknowledgment never answers
                // another.
                if (portSettings.IsAutoSendAck() && !rnifMessage.IsServiceActive())
                {
					try
					{
						if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(rnifMessage.GetServiceModeName(), '\u0126', 317), "sync", 862, 873))
						{
							SendAckSync();
						}
						else
						{
							// In async mode the HTTP response is flushed and closed first, so the
							// partner receives its 202 before the separate acknowledgment
							// connection is opened.
							object p = As2Connector.GetHttpResponse(this.context);

							(p as HttpResponse).Flush();
							(p as HttpResponse).Close();

							SendAckAsync();
						}

						WriteLog("Receipt Acknowledgment sent back.");
					}
					catch (System.Exception ex1)
					{
						// A failed acknowledgment does not abort the receive: the stored message
						// is still pushed, but with status 3.
						recount = 3;

						WriteLog("Send ACK Error: " + FileUtils.ExceptionMessage(ex1));

						if (portInfo.IsLogDebug())
						{
							WriteLog("StackTrace: " + FileUtils.ExceptionText(ex1));

							if (ExceptionHelper.H<System.Exception>(ex1, 417, 471) != null)
							{
								WriteLog("Inner Exception: " + FileUtils.ExceptionMessage(ExceptionHelper.H<System.Exception>(ex1, 77, 59)));
								WriteLog("Inner Exception StackTrace: " + FileUtils.ExceptionText(ExceptionHelper.H<System.Exception>(ex1, 1010, 900)));
							}
						}
					}
                }

                this.PushMessage(profile, recount, null, null);
            }
            catch (System.Exception ex)
            {
                // On failure the message is reset, pushed with status 1 and the error text, and
                // the exception is rethrown as an RSBException for the caller.
                recount = 1;

				if (profile != null)
				{
					profile.Reset();
				}

				this.PushMessage(profile, recount, FileUtils.ExceptionMessage(ex), null);

                throw new RSBException("receive", FileUtils.ExceptionMessage(ex), ex);
            }
        }

		private void ProcessSignal(MimeMessage3 e)
		{
			try
			{
				string docSpec = rnifMessage.GetServiceTitle();
				string content = rnifMessage.GetServiceLabel();

				// A reply carries the original transaction id in SessionKey, which becomes both a
				// folder name and a file name below.
				if (rnifMessage.IsSessionReady())
				{
					string transactionId = rnifMessage.GetSessionKey();

					// Rejects ".", ".." and any id containing characters invalid in a file name
					// before it is combined into a path.
					if (!IsPlainFileName(transactionId))
					{
						throw new RSBException("processSignal", "Invalid transaction ID [" + transactionId + "].");
					}

					string sentFolder = FileUtils.CombineRelativePath(portSettings.GetSentSubfolder(), transactionId);

					FileUtils.EnsureDirectory(sentFolder);

					// The acknowledgment is saved as "<id>.ack" inside a per-transaction folder
					// under the port's sent subfolder.
					FileUtils.WriteAllBytes(context, BuildAttachment(docSpec, content), FileUtils.CombineRelativePath(sentFolder, transactionId + ".ack"));

					SolviTiaion4 httpTransport = new SolviTiaion4();

					httpTransport.SetVisible(true);
					httpTransport.RemoveItem(content);

					// Only a content document with a ReceiptAcknowledgment root goes on to update
					// the pending transaction.
					if (httpTransport.PathExists("/ReceiptAcknowledgment"))
					{
						string waitingFolder = FileLockHelper.ReadLockedFile(this.context, portSettings.GetLockFolder(), transactionId);

						try
						{
							if (FileUtils.IsNullOrEmpty(waitingFolder))
							{
								((RSBLogService)context.GetService("log.service")).Log("debug", "Received MDN receipt for " + transactionId + ". But the transaction file is being processing. Waiting for finishing...");
							}

							int waited = 0;

							// Polls every 100 ms until the transaction's lock file can be read,
							// giving up after 60000 ms, that is 600 attempts.
							while (FileUtils.IsNullOrEmpty(waitingFolder))
							{
								CsvLineParser.Delay(100, 953, '\u03e4');

								waited += 100;

								if (waited >= 60000)
								{
									throw new RSBException("processSignal", "Unable to get the file lock.");
								}

								waitingFolder = FileLockHelper.ReadLockedFile(this.context, portSettings.GetLockFolder(), transactionId);
							}
						}
						finally
						{
							// The lock is released in finally so it is freed even when the wait
							// times out.
							FileLockHelper.ReleaseLock(this.context, waitingFolder);
						}

						// For ports whose send folder is "ASYNC" (any case), the pending .eml is
						// loaded, marked with send status 2, and logged.
						if (FileUtils.EqualsIgnoreCase(portSettings.GetSendFolder(), "ASYNC"))
						{
							MimeMessage3 pq = MimeMessage3.LoadMessage(portSettings.GetPortId(),
								FileUtils.CombineRelativePath(portSettings.GetPendingFolder(), transactionId + ".eml"));

							As2Connector.ApplySendStatus(portSettings, pq, 2, sentFolder);
							this.WriteTransactionLog(pq, 2, 0);
						}
					}
				}
				else
				{
					// A signal that is not a reply is stored like an action, but with "_Signal_"
					// between origin and group in its file name.
					e.SetFileName(ConcatStrings<string, string, string, string>(rnifMessage.GetSessionOrigin(), "_Signal_", rnifMessage.GetSessionGroup(), ".xml", '\u0259', 637));

					byte[] cc = this.BuildAttachment(docSpec, content);

					System.IO.Stream cc1 = e.GetContentStream();

					try
					{
						RsaPublicKeyDecoder.WriteToStream<System.IO.Stream>(cc1, cc, 0, cc.Length, 79, 122);
					}
					finally
					{
						if (cc1 != null)
						{
							IoHelper.CloseStream<System.IO.Stream>(cc1, '\u0002', 9);
						}
					}
					PushMessage(e, 2, null, null);
				}
			}
			catch (System.Exception ex1)
			{
				throw new RSBException("processSignal", FileUtils.ExceptionMessage(ex1), ex1);
			}
		}

        /// <summary>
        /// Returns true for a null or empty name; otherwise the name must not be "." or ".." and
        /// must contain no characters invalid in a file name.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return true;
            }

            return name != "." && name != ".." && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Assembles the bytes stored for a message: a PIP entry, then a ServiceHeaderXML section
        /// holding the XContents value of docSpec, and a ServiceContentXML section holding content;
        /// each section is skipped when its input is empty.
        /// </summary>
        private byte[] BuildAttachment(string docSpec, string content)
        {
            FtpClientWrapper msg = new FtpClientWrapper();

            msg.ListFiles("1.0", true, false);

            msg.StoreFile("PIP", "");

            if (!FileUtils.IsNullOrEmpty(docSpec))
            {
                msg.StoreFile("ServiceHeaderXML", "");

                SolviTiaion4 headerDocument = new SolviTiaion4();
                headerDocument.RemoveItem(docSpec);
                headerDocument.SetTarget("/");
                msg.MakeDirectory(EnumParser.ToText<string>(headerDocument.ResolveId("XContents"), 286, 276));
                msg.Flush();
            }

            if (!FileUtils.IsNullOrEmpty(content))
            {
                msg.StoreFile("ServiceContentXML", "");

                msg.MakeDirectory(content);

                msg.Flush();
            }

            msg.CloseConnection();

            return msg.ReadBytes();
        }

		/// <summary>
		/// Returns flat name/value pairs, so even indexes are names and odd indexes their values;
		/// null when no message is set.
		/// </summary>
		protected override string[] GetNotificationParams(MimeMessage3 b, int e)
		{
			return rnifMessage == null ? null : new string[]{
    			"PIPCode",
    			rnifMessage.GetSessionOrigin(),
    			"PIPInstanceID",
    			rnifMessage.GetSessionCaption(),
    			"PIPVersion",
    			rnifMessage.GetSessionMark(),
    			"MessageDigest",
    			rnifMessage.ConvertText("MessageDigest"),
			};
		}

        /// <summary>
        /// The callers cast with "as", so a response of another type arrives as null and the status
        /// is left unchanged.
        /// </summary>
        private void SetStatusCode(System.Web.HttpResponse response, int statusCode)
        {
            if (response != null)
            {
                As2Sender.SetStatusCode<System.Web.HttpResponse>(response, statusCode, 631, 'ɯ');
            }
        }

        /// <summary>
        /// Writes the message's version and reply flag as one configuration line in the log.
        /// </summary>
        private void LogConfiguration(QuadeRix.CryptoServiceProxy message)
        {
            object[] parts = new object[]{
						"Configuration: ",
						FileUtils.ValueSeparator,
						"Version: ",
                        message.GetRootLabel(),
						FileUtils.ValueSeparator,
						"Is Reply: ",
						message.IsSessionReady()};

            object fue = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(parts, 286, 'ŝ');

            WriteLog(fue as string);
        }

		internal static string[] SplitString<T0>(T0 text, char[] separators, char key, int seed) where T0 : class
		{
			return ((string)(object)text).Split(separators);
		}

		/// <summary>
		/// Joins the four values as strings in argument order; the key and seed arguments do not
		/// affect the result.
		/// </summary>
		internal static string ConcatStrings<T0, T1, T2, T3>(T2 first, T0 second, T3 third, T1 fourth, char key, int seed) where T0 : class where T1 : class where T2 : class where T3 : class
		{
			return (string)(object)first + (string)(object)second + (string)(object)third + (string)(object)fourth;
		}
		internal static bool GetCheckedState<T0>(T0 box, char key1, int key2) where T0 : System.Windows.Forms.CheckBox { return box.Checked; }
	}
}
