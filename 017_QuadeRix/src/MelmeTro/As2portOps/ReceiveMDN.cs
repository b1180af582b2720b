/*
 * Handles an asynchronous AS2 MDN that a partner posts back for a message sent earlier. Exec finds
 * the port from the as2identifier and as2to inputs, attaches an in-situ test log when the port
 * names a test case, and calls ProcessMdn. ProcessMdn validates the AS2 headers, builds an
 * EdiClient2 session, and checks that a pending-info file exists for the MDN's message id. It then
 * verifies the receipt and answers the HTTP request. The session's custom data names the original
 * message and its lock, which computeTransactionLockElseBlockThr uses to mark or move the matching
 * pending messages. Each matched message then runs the after-send hook and gets a transaction-log
 * entry.
 */
using System;
using System.IO;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using QuadeRix;
using MelmeTro;
using MelmeTro.api;

namespace MelmeTro.As2portOps
{
	/// <summary>
	/// SelectedIndex doubles as the error code: ProcessMdn sets it on failure, and Exec turns it
	/// into the code of the exception it throws.
	/// </summary>
	public class ReceiveMDN : PortOperation, RSBOperation
	{
		internal sealed class ParseBuffer {
			internal QuadeRix.TextBuffer2 E, k, V;
			internal int j, p;
			internal bool q;
		}
		/// <summary>
		/// Returns the operation's input schema, in which all three inputs are marked required.
		/// </summary>
		public string Info()
		{
			return ("<rsb:info desc='Receive MDN from a partner'>" +
"<input  name='as2identifier'    desc='The partner identifier.' required='true'/>\n" +
"<input  name='as2from'          desc='The sender identifier..' required='true'/>\n" +
"<input  name='as2to'            desc='The receiver identifier..' required='true'/>\n" +
"</rsb:info>");
		}

		public void Exec(RSBContext cx)
		{
			InSituTestRequestParser logParams = null;
			As2Profile profile = null;

			Context = cx;
			try
			{
				profile = new As2Profile(DbHelper.ReadDataPath(cx));
				// Both profile and port are read from the same data path; a null port aborts with
				// an RSBException, which the catch below rewraps like any other failure.
				AS2Port port = AS2Port.FindAs2Port(DbHelper.ReadDataPath(cx), cx.GetInput("as2identifier"), cx.GetInput("as2to"));
				if (port == null)
				{
					throw new RSBException("ReceiveMDN", "As2Identifier [" + cx.GetInput("as2identifier") + "] not exist.");
				}

				// In-situ test logging is enabled only when the port names a test case; the id
				// defaults to "MelmeTro".
				if (!FileUtils.IsNullOrEmpty(port.GetInsituTestCase()))
				{
					string id = cx.GetInput("id");
					if (FileUtils.IsNullOrEmpty(id))
						id = "MelmeTro";

					logParams = new InSituTestRequestParser(cx, id, profile.Load(), port.GetInsituTestCase());
					SetListener(logParams);
				}
				ProcessMdn(Context, profile, port);
			}
			catch (System.Exception ex)
			{
				// Every failure ends here, including an unknown port. The administrator is emailed
				// only when the profile loaded and enables notification, and the rethrown
				// exception carries SelectedIndex as its code, e.g. "901" for an unexpected MDN.
				string msg = "[ReceiveMDN] ReceiveMDN Failed: " + FileUtils.ExceptionMessage(ex);
				if (profile != null && profile.NotifyByEmail())
				{
					As2Connector.NotifyAdministrator(cx, profile, "AS2 Failure: ReceiveMDN Failure.", msg);
				}
				throw As2Helper.CreateException(FileUtils.IntToString(SelectedIndex), msg);
			}
			finally
			{
				// Runs on success and on failure, so an active in-situ log always gets its closing
				// separator and is written out.
				if (logParams != null)
				{
					logParams.AppendLog("Receive MDN finished.\r\n===================================================================================");
					logParams.WriteInSituLog();
				}
			}
		}

		/// <summary>
		/// Processes one MDN request end to end and sets the outputs messageid (the original
		/// message reference from custom data, empty if none) and as2messageid.
		/// </summary>
		internal void ProcessMdn(RSBContext cx, As2Profile profile, AS2Port port)
		{
			String errMsg = "";
			EdiClient2 receiveHandler = null;
			string as2To = "";
			bool isLicensed = MelmeTro.PortOps.GetLicenseInfo.IsEnabled();
			HttpRequest request = As2Connector.GetHttpRequest(cx) as HttpRequest;
			HttpResponse response = As2Connector.GetHttpResponse(cx) as HttpResponse;
			string messageRef = "";
			string mdnMessageId = "";
			bool bFileVerifyPassed = false;
			TypedList<MimeMessage3> messages = null;
			FileInfoWrapper pendingInfo = null;

			try
			{
				string as2From = request.Headers["AS2-From"];
				as2To = request.Headers["AS2-To"];

				// These header values come from the HTTP request itself, not from the operation
				// inputs Exec used to find the port.
				As2MessageBuilder.ValidateEdiRecipient(this, profile, port, isLicensed, as2To, as2From);

				receiveHandler = As2MessageBuilder.BuildSendSession(null, profile, port, isLicensed) as EdiClient2;
				if(null != port.GetPortType())
				{
					receiveHandler.EL(port.GetPortType());
				}
				receiveHandler.wJ();

				mdnMessageId = receiveHandler.GetMessageId();
				// A pending-info file named after the MDN's message id marks a sent message still
				// awaiting its receipt. It is deleted once the MDN has been answered, so a second
				// MDN for the same id is rejected with code 901.
				pendingInfo = new FileInfoWrapper(FileUtils.CombineRelativePath(port.GetPendingInfoFolder(), mdnMessageId));
				if(!pendingInfo.Exists())
				{
					SelectedIndex = 901;
					throw As2Helper.CreateException("receivemdn", "The MDN received for the message Id " + receiveHandler.GetMessageId() + " was not expected");
				}

				// bFileVerifyPassed becomes true only if receiveHandler.wd() returns. Any
				// exception is rethrown as a plain Exception once errMsg is set, and the code of a
				// MelmeTroErrorException is kept in SelectedIndex.
				try
				{
					receiveHandler.wd();
					bFileVerifyPassed = true;
				}
				catch (System.Exception exx)
				{
					if(exx is MelmeTroErrorException)
					{
						SelectedIndex = ((MelmeTroErrorException)exx).GetErrorCode();
					}

					errMsg = "[ReceiveMDN] Verify Receipt Failed: " + FileUtils.ExceptionMessage(exx);
					throw new System.Exception(errMsg);
				}
				finally
				{
					// Runs whether verification passed or failed, so the partner always gets 200
					// and the pending-info file is removed. CustomData holds the original message
					// reference first and, optionally, a lock name second, separated by
					// FileUtils.ValueSeparator; with only one value, the reference also serves as
					// the lock name.
					string customData = receiveHandler.Config("CustomData") as string;
					if(null != customData)
					{
						string[] refValues = FileUtils.SplitByString(customData, FileUtils.ValueSeparator);
						if(refValues != null && refValues.Length > 0)
						{
							messageRef = refValues[0];
							if(messageRef != null && messageRef.Length > 0)
							{
								if(FileUtils.FileExists(receiveHandler.GetLogDirectory()))
								{
									string[] files = FileUtils.SplitString(receiveHandler.GetLogDirectory(), "*") as string[];
									if(files != null && files.Length > 0)
									{
										// Log files are copied into a folder named after the
										// message reference under the async MDN folder, each only
										// when newer than the copy already there.
										string mdnFolder = FileUtils.CombineRelativePath(port.GetAsyncMdnFolder(), messageRef);
										FileUtils.EnsureDirectory(mdnFolder);
										foreach(string file in files)
										{
											FileUtils.CopyFileIfNewer(file, FileUtils.ResolveFirstExisting(FileUtils.GetPathName(file), mdnFolder));
										}
									}
									FileUtils.CreateFolderRecursive(receiveHandler.GetLogDirectory());
								}
								receiveHandler.EL(FileUtils.CombineRelativePath(port.GetAsyncMdnFolder(), messageRef));
								messages = computeTransactionLockElseBlockThr(cx, bFileVerifyPassed, messageRef, refValues.Length > 1 ? refValues[1] : messageRef, port);
							}
						}
					}

					// Content-Length 8 matches the body "200 OK\r\n": six visible characters plus
					// CR and LF.
					response.StatusCode = 200;
					response.AddHeader("Content-Length", "8");
					response.Write("200 OK\r\n");
					response.Flush();
					pendingInfo.Delete();
				}
			}
			catch (System.Exception ex)
			{
				// A non-empty errMsg means verification failed and the inner finally already sent
				// 200, so no second response is written. Otherwise, e.g. for an unexpected message
				// id, the partner gets 400 with the message. The detailed log entry is written
				// only when the port has a receive folder.
				if(FileUtils.IsNullOrEmpty(errMsg))
				{
					errMsg = "[ReceiveMDN] Receive Failed: " + FileUtils.ExceptionMessage(ex);
					if(!FileUtils.IsNullOrEmpty(port.GetReceiveFolder()))
					{
						errMsg = "[ReceiveMDN - " + port.GetReceiveFolder() + "] ReceiveMDN Failed: " + FileUtils.ExceptionMessage(ex);

						if(port.IsLogDebug())
						{
							errMsg += "\r\n" + FileUtils.ExceptionText(ex);
							if(null != ex.InnerException)
								errMsg += "\r\nInner Exception: " + FileUtils.ExceptionMessage(ex.InnerException) + FileUtils.ExceptionText(ex.InnerException);
						}
						if(!FileUtils.IsNullOrEmpty(((Port2)port).GetLogFolder()))
						{
							((RSBLogService)cx.GetService("log.service")).LogError(errMsg);
						}
						else
						{
							LogError2(errMsg);
						}
					}

					response.StatusCode = 400;
					response.Write("ERROR: " + errMsg);
					response.Flush();
				}
				throw;
			}
			finally
			{
				// These steps run even while an exception is being rethrown. Each is wrapped, so a
				// failure here is only logged and does not replace the original exception.
				if(null != receiveHandler)
				{
					try
					{
						messageId = receiveHandler.GetMessageId();
						Name = receiveHandler.Config("DebugInfo");
						NotifyDocumentPart(receiveHandler, port, errMsg);
					}
					catch (System.Exception ignoredException)
					{
						string message = "[OnProcessMDN Failed]: " + FileUtils.ExceptionMessage(ignoredException);
						if(port.IsLogDebug())
						{
							message += "\r\n" + FileUtils.ExceptionText(ignoredException);
							if(null != ignoredException.InnerException)
								message += "\r\nInner Exception: " + FileUtils.ExceptionMessage(ignoredException.InnerException) + FileUtils.ExceptionText(ignoredException.InnerException);
						}
						LogError2(message);
					}
				}

				// messages is non-null only when matching pending messages were found. Each one
				// gets the after-send hook, and one failing does not stop the rest.
				if(null != messages)
				{
					foreach(MimeMessage3 sentMessage in messages)
					{
						try
						{
							postProcessMDN(cx, port, sentMessage, receiveHandler, "");
						}
						catch (Exception ex)
						{
							((RSBLogService)cx.GetService("log.service")).Log("error", "AfterSend event execution failed: " + FileUtils.ExceptionMessage(ex));
						}
					}
				}

				try
				{
					// One item is reused for every message, and its per-message attributes are
					// overwritten before each SetTransactionLogs feed call; nothing is fed when
					// messages is null.
					RSBItem logItem = cx.CreateItem();
					logItem.SetAttr("portid", ((Port2)port).GetPortId());
					logItem.SetAttr("direction", "Send");
					logItem.SetAttr("etag", receiveHandler == null ? "" : receiveHandler.GetEtag());
					logItem.SetAttr("timestamp", "" + FlexibleDateTime.Create().FormatWith("yyyy-MM-dd'T'HH:mm:ss.fff"));
					// A verified receipt whose MDNDisposition starts with processed/Warning is
					// logged as "MDN Warning", any other verified one as "Sent", and an unverified
					// one as "MDN Error".
					if(bFileVerifyPassed)
					{
						string disposition = receiveHandler.Config("MDNDisposition");
						if(disposition != null && disposition.StartsWith("processed/Warning", StringComparison.Ordinal))
						{
							logItem.SetAttr("status", "MDN Warning");
						}
						else
						{
							logItem.SetAttr("status", "Sent");
						}
					}
					else
					{
						logItem.SetAttr("status", "MDN Error");
					}
					if(messages != null)
					{
						foreach(MimeMessage3 sentMessage in messages)
						{
							logItem.SetAttr("messageid", sentMessage.GetMessageId());
							logItem.SetAttr("filename", sentMessage.GetFileName());
							logItem.SetAttr("filepath", sentMessage.GetSourcePath());
							logItem.SetAttr("filesize", "" + sentMessage.GetDataLength());
							cx.GetFeed(new MelmeTro.PortOps.SetTransactionLogs(), logItem);
						}
					}
				}
				catch (Exception ex)
				{
					((RSBLogService)cx.GetService("log.service")).LogError("Can't write send log: " + FileUtils.ExceptionMessage(ex));
				}
			}

			// Reached only when no exception escaped, so receiveHandler has been built by this
			// point.
			cx.SetOutput("messageid", messageRef);
			cx.SetOutput("as2messageid", receiveHandler.GetMessageId());
			cx.PushItem();
		}

		/// <summary>
		/// Waits for the transaction lock named lockName, then lists pending messages whose names
		/// start with messageId plus a dot. The file ending in messageId.eml gets send status 2
		/// when the receipt verified (isReceiving), or 3 otherwise. Every other match is renamed
		/// and saved to the sent folder, or to the send folder when unverified. Returns the
		/// matches; returns null when none match or anything fails, and failures are only logged.
		/// </summary>
		private TypedList<MimeMessage3> computeTransactionLockElseBlockThr(RSBContext cx, bool isReceiving, string messageId, string lockName, AS2Port port)
		{
			try
			{
				string lockPath = FileLockHelper.ReadLockedFile(cx, port.GetLockFolder(), lockName);
				try
				{
					// An empty lockPath means the lock is not yet available. The loop retries
					// every 100 ms and gives up after 600 tries, when elapseMils reaches 60000,
					// with an RSBException that the outer catch turns into a logged error and a
					// null result.
					if(FileUtils.IsNullOrEmpty(lockPath))
					{
						((RSBLogService)cx.GetService("log.service")).Log("debug", "Received MDN receipt for " + messageId + ". But the transaction file is being processing. Waiting for finishing...");
					}
					int elapseMils = 0;
					while(FileUtils.IsNullOrEmpty(lockPath))
					{
						Thread.Sleep(100);
						elapseMils += 100;
						if(elapseMils >= 60000) //60 second
						{
							throw new RSBException("ProcessPending", "Unable to get the file lock.");
						}
						lockPath = FileLockHelper.ReadLockedFile(cx, port.GetLockFolder(), lockName);
					}
				}
				finally
				{
					FileLockHelper.ReleaseLock(cx, lockPath);
				}

				TypedList<MimeMessage3> msgContext = MimeMessage3.ListMessagesMatching(((Port2)port).GetPortId(), ((Port2)port).GetPendingFolder(), messageId + ".*");

				if(msgContext.CountItems() > 0)
				{
					TypedList<MimeMessage3> newInfo = new TypedList<MimeMessage3>();
					string targetFolder = isReceiving ? port.GetSentFolder() : ((Port2)port).GetSendFolder();

					for(int i = 0; i < msgContext.CountItems(); i++)
					{
						MimeMessage3 newMsgCtxt = msgContext.PeekAt(i);
						string curMsgId = FileUtils.GetPathName(newMsgCtxt.GetSourcePath());
						if(curMsgId.EndsWith(messageId + ".eml"))
						{
							As2Connector.ApplySendStatus(port, newMsgCtxt, isReceiving ? 2 : 3, null);
						}
						else
						{
							curMsgId = FileUtils.FirstNonEmpty(curMsgId, messageId + ".", "");
							newMsgCtxt.SetFileName(curMsgId);
							newMsgCtxt.SaveWithRawOption(targetFolder, false);
						}
						newInfo.Add(newMsgCtxt);
					}
					return newInfo;
				}

				// When no pending messages match, a path built from messageId plus .rcv (verified)
				// or .fail (unverified) in the pending-info folder is passed with empty text to
				// SendTextContent, and null is returned.
				string errFile = FileUtils.ResolveTemplatePath(cx, messageId + (isReceiving ? ".rcv" : ".fail"), port.GetPendingInfoFolder());
				As2Connector.SendTextContent(cx, errFile, "", false);
			}
			catch (Exception ex)
			{
				LogError2(FileUtils.ExceptionMessage(ex));
			}
			return null;
		}

		public string GetMessageId()
		{
			return this.messageId;
		}

		/// <summary>
		/// Builds the name/value pairs IsSynchronous, As2MessageId and OriginalFilename for the
		/// after-send hook; without an MDN session, the hook gets null arguments.
		/// </summary>
		private void postProcessMDN(RSBContext cx, AS2Port port, MimeMessage3 message, EdiClient2 mdn, string errMsg)
		{
			string[] logParams = null;

			if (null != mdn)
			{
				logParams = new string[6];
				logParams[0] = "IsSynchronous";
				// The MDN counts as synchronous when GetAsyncMdnUrl() is empty.
				logParams[1] = FileUtils.BoolToString(FileUtils.IsNullOrEmpty(mdn.GetAsyncMdnUrl()));
				logParams[2] = "As2MessageId";
				logParams[3] = mdn.GetMessageId();
				logParams[4] = "OriginalFilename";
				logParams[5] = message.GetFileName();
			}

			As2Connector.RunAfterSendWithArgs(cx, port, message, errMsg, logParams);
		}
		/// <summary>
		/// Filled from the session in ProcessMdn's finally and returned by GetMessageId; stays
		/// empty if no session was built.
		/// </summary>
		internal string messageId = "";
	}

}
