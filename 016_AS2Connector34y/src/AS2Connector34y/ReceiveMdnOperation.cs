/*
 * Handles an asynchronous MDN that a partner posts back over HTTP for a message sent earlier. Exec
 * builds the self, partner and local settings objects, attaches an in-situ test log when the
 * partner has a test case, and then calls ProcessMdn. ProcessMdn checks the AS2 headers, derives
 * the message id through a protocol client, requires a matching pending-info file and then
 * verifies the receipt. Whether or not the receipt verifies, it moves that message's pending files
 * and answers 200. Failures are logged, answered with 400 if no reply went out, and rethrown,
 * while per-file events and the partner notification still run in the finally block.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using MelmeTro;

namespace AS2Connector34y
{
	public class ReceiveMdnOperation : ConnectorBase, RSBOperation
	{
		/// <summary>
		/// Set in ProcessMdn's finally block, so it holds the target state of the latest attempt
		/// even when that attempt failed.
		/// </summary>
		internal string lastMessageId = "";

		public string Info()
		{
			const string INFO = "<rsb:info desc='Receive MDN from a partner'><ns prefix='as2' name='http://www.rssbus.com/ns?As2Ops/v2/'/><input name='selffeed' desc='The self infomation feed.' required='true'/><input name='partnerfeed' desc='The trading partner feed.' required='true'/><input name='localsettingsfeed' desc='The local settings feed.' /><input name='mailfeed' desc='The send mail feed.' /><input  name='afterasyncmdnevent' desc='This event is fired after received a MDN.'/>\n</rsb:info>";
			return INFO;
		}

		/// <summary>
		/// Any failure is rethrown as a context exception whose code is StatusCode, which
		/// ProcessMdn sets to 901 for an unexpected MDN or to the client's error code. The in-situ
		/// log is written in the finally block whether or not the receive succeeded.
		/// </summary>
		public void Exec(RSBContext context)
		{
			PartnerStatus status = new PartnerStatus(context);
			InSituTestParser resultItem = null;
			Context = context;
			try {
				try {
					SelfFeedSettings self = new SelfFeedSettings(context);
					As2PartnerConfig partner = new As2PartnerConfig(context);
					LocalSettingsFeed settings = new LocalSettingsFeed(context);
					if (!FileHelper.IsEmpty(partner.InSituTestCase())) {
						string partnerName;
						// When no id input is given, the test log uses a fixed default partner
						// name.
						if (FileHelper.IsEmpty(context.GetInput("id"))) {
							partnerName = "RSSBus";
						} else {
							partnerName = ((string)context.GetInput("id"));
						}
						resultItem = new InSituTestParser(context, partnerName, self.InSituDirectory(), partner.InSituTestCase());
						AttachSink(resultItem);
					}
					ProcessMdn(Context, self, partner, status, settings);
				} catch (Exception e) {
					String detail = "[ReceiveMDN] ReceiveMDN Failed: " + FileHelper.GetFullExceptionMessage(e);
					throw ContextHelper.CreateException(FileHelper.IntToStr(StatusCode), (String)detail);
				}
			} finally {
				if (resultItem != null) {
					resultItem.AppendLog("Receive MDN finished.\r\n===================================================================================");
					resultItem.WriteInsituLog();
				}
			}
		}

		internal void ProcessMdn(RSBContext context, SelfFeedSettings self, As2PartnerConfig partner,
			PartnerStatus status, LocalSettingsFeed settings)
		{
			string outputErrorMessage = "";
			ProtocolClient client = null;
			HttpRequest httpRequest = As2Helper.GetHttpRequest(context);
			HttpResponse httpResponse = As2Helper.GetHttpResponse(context);
			string currentMessageId = "";
			bool verified = false;
			bool replySent = false;
			TypedArrayList<string> receivedFiles = null;

			try {
				try {
					string receivedAs2From = httpRequest.Headers["AS2-From"];
					string receivedAs2To = httpRequest.Headers["AS2-To"];

					As2SettingsBuilder.ValidateRecipient(this, self, partner, status, receivedAs2To, receivedAs2From);

					// The id is read only after Close. It comes from the EncodedMessageId alias
					// and, when that alias is empty, from the client's target state.
					client = As2SettingsBuilder.CreateSendClient(self, partner, status, settings);
					if (partner.AsyncMdnMessagePath() != null) {
						client.SetNotes(partner.AsyncMdnMessagePath());
					}
					client.Close();
					currentMessageId = client.ReadAlias("EncodedMessageId");
					currentMessageId = currentMessageId.Length > 0 ? currentMessageId : client.GetTargetState();

					// The id is joined into a path below the pending-info directory, so it must be
					// one plain file name: ".." or "a/b" is rejected with status 901. An empty id
					// passes this check.
					if (!FileHelper.IsEmpty(currentMessageId) && !IsSingleFileName(currentMessageId)) {
						StatusCode = 901;
						throw ContextHelper.CreateException("receivemdn", "The MDN received for the message Id " + client.GetTargetState() + " was not expected");
					}

					// A readable pending-info file for the id marks the MDN as expected; without
					// one the receive ends with status 901 before any verification.
					string messageFile = FileHelper.PathCombine(((PartnerConfigBase)partner).PendingInfoDirectory(), currentMessageId);
					if (!new ManagedFile(messageFile).IsAccessible()) {
						StatusCode = 901;
						throw ContextHelper.CreateException("receivemdn", "The MDN received for the message Id " + client.GetTargetState() + " was not expected");
					}

					try {
						client.Authenticate();
						verified = true;
					} catch (Exception e) {
						// A ClientException's own code replaces StatusCode, and every failure
						// becomes a plain exception for the outer handler to log and answer.
						if (e is ClientException) {
							StatusCode = ((ClientException)e).GetErrorCode();
						}
						outputErrorMessage = "[ReceiveMDN] Verify Receipt Failed: " + FileHelper.GetFullExceptionMessage(e);
						throw new Exception(outputErrorMessage);
					} finally {
						// Runs whether or not verification passed: the pending files are moved
						// with the verified flag and the sender still gets 200. Content-Length 8
						// is "200 OK" plus CRLF. Setting replySent keeps the outer handler from
						// writing a second, 400 reply.
						if (null != currentMessageId && (currentMessageId).Length > 0) {
							receivedFiles = getAsyncMdnReceivedItemFileList(context, verified, currentMessageId, partner, settings, status);
						}

						httpResponse.StatusCode = 200;
						httpResponse.AppendHeader("Content-Length", "8");
						httpResponse.Write("200 OK\r\n");
						httpResponse.Flush();
						replySent = true;
					}
				} catch (Exception e) {
					outputErrorMessage = "[ReceiveMDN] Receive Failed: " + FileHelper.GetFullExceptionMessage(e);
					// The organization-specific text replaces the generic one, and the error is
					// logged only when the partner has an organization name. Debug mode appends
					// inner-exception detail.
					if (!FileHelper.IsEmpty(((PartnerConfigBase)partner).OrganizationName())) {
						outputErrorMessage = "[ReceiveMDN - " + ((PartnerConfigBase)partner).OrganizationName() + "] ReceiveMDN Failed: " + FileHelper.GetFullExceptionMessage(e);
						if (settings.IsLogDebug()) {
							outputErrorMessage = outputErrorMessage + "\r\n" + FileHelper.GetFullInnerMessage(e);
							if (e.InnerException != null) {
								outputErrorMessage = outputErrorMessage + "\r\nInner Exception: " + FileHelper.GetFullExceptionMessage(e.InnerException) + FileHelper.GetFullInnerMessage(e.InnerException);
							}
						}
						if (!FileHelper.IsEmpty(partner.LogsDirectory())) {
							((RSBLogService)context.GetService("log.service")).LogError(outputErrorMessage);
						} else {
							LogError2(outputErrorMessage);
						}
					}

					if (!replySent) {
						httpResponse.StatusCode = 400;
						httpResponse.Write("ERROR: " + outputErrorMessage);
						httpResponse.Flush();
					}

					// Rethrown after the reply so Exec still reports the failure to its
					// caller.
					throw;
				}
			} finally {
				// Runs after success and failure alike: the client's debug info goes to Name, and
				// the partner is notified with the error text, which is empty on success.
				if (null != client) {
					lastMessageId = client.GetTargetState();
					Name = client.ReadAlias("DebugInfo");

					NotifyPartnerEvent(client, partner, outputErrorMessage);
				}
				if (null != receivedFiles) {
					// Each moved file raises the after-MDN event and then goes to one of two send
					// helpers, chosen by whether the receipt verified.
					foreach (string file in receivedFiles) {
						AfterRecvEvent(context, file, client, partner.DecodeTempDirectory(), verified, outputErrorMessage);

						if (verified)
							As2Helper.SendMessageWithOptions(partner.EmptyKeyTextA(), partner.EmptyKeyTextB(), client, file, partner, true);
						else
							As2Helper.SendMessageAndExecute(partner.EmptyKeyTextC(), partner.EmptyKeyTextD(), client, file, partner, true, outputErrorMessage);
					}
				}
			}

			// Reached only when nothing was thrown, so client is set here; one item is pushed
			// carrying both ids.
			context.SetOutput("encodedmessageid", client.ReadAlias("EncodedMessageId"));
			context.SetOutput("messageid", client.GetTargetState());

			context.PushItem();
		}

		/// <summary>
		/// Moves every pending file named "&lt;id&gt;.*" using the verified flag and returns the
		/// non-empty destination paths. With no match it writes an empty marker instead (id m1
		/// gives m1.rcv when verified or m1.fail when not), reprocesses the pending-info directory
		/// and returns null. Errors are only logged, so the caller's 200 reply still goes out.
		/// </summary>
		private TypedArrayList<string> getAsyncMdnReceivedItemFileList(RSBContext context, bool verified, string messageId,
			As2PartnerConfig partner, LocalSettingsFeed settings, PartnerStatus status)
		{
			try {
				Array fileArray = FileHelper.Split(partner.PendingDirectory(), messageId + ".*");
				if (((string[])(fileArray)).Length > 0) {
					TypedArrayList<string> result = new TypedArrayList<string>();
					for (int i = 0; i < ((string[])(fileArray)).Length; i++) {
						String resultFile = As2Helper.MoveFileToFolder(context, verified, ((string[])(fileArray))[i], partner.SentDirectory(), partner.LogsDirectory(), ((PartnerConfigBase)partner).OutboundDirectory(), ((PartnerConfigBase)partner).PendingInfoDirectory(), settings);
						if (!FileHelper.IsEmpty(resultFile)) {
							result.Add(resultFile);
						}
					}
					return result;
				} else {
					string statusFile = FileHelper.CombineFilePath(context, messageId + (verified ? ".rcv" : ".fail"), ((PartnerConfigBase)partner).PendingInfoDirectory());
					As2Helper.WriteAsciiFile(context, statusFile, "", false);
					As2Helper.ProcessPendingFiles(context, ((PartnerConfigBase)partner).PendingInfoDirectory(), partner.PendingDirectory(), partner.SentDirectory(), partner.LogsDirectory(), ((PartnerConfigBase)partner).OutboundDirectory(), settings);
				}
			} catch (Exception e) {
				LogError2(FileHelper.GetFullExceptionMessage(e));
			}
			return null;

		}

		private void AfterRecvEvent(RSBContext context, String file, ProtocolClient client, String partnerName, bool status, String errorMessage)
		{
			// Nothing is raised unless the afterasyncmdnevent input names a target. The item
			// carries both AS2 ids, both message ids, the file, and SUCCESS or FAIL.
			if (!FileHelper.IsEmpty(context.GetInput("afterasyncmdnevent"))) {
				RSBItem item = context.CreateItem();
				item.SetAttr("AS2To", client.GetAuthToken());
				item.SetAttr("AS2From", client.GetVersion());
				item.SetAttr("Organization", partnerName);
				item.SetAttr("FileName", file);
				item.SetAttr("MessageId", client.GetTargetState());
				item.SetAttr("EncodedMessageId", client.ReadAlias("EncodedMessageId"));
				item.SetAttr("Status", (status ? "SUCCESS" : "FAIL"));
				item.SetAttr("ErrorMessage", errorMessage);
				context.Call(context.GetInput("afterasyncmdnevent"), item);
			}
		}

		private static bool IsSingleFileName(string name)
		{
			// Returns true for a name with no invalid file-name characters, such as "m1.msg".
			// Returns false for ".", ".." or any name containing '/'.
			return name != "." && name != ".." && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
		}

		internal static byte[] ExtractPublicKey<T0>(T0 certificate, short seed, int key) where T0 : X509Certificate
		{
			return certificate.GetPublicKey();
		}

		internal static string GetFileNameWithoutExtension<T0>(T0 path, int seed, int key) where T0 : class
		{
			return Path.GetFileNameWithoutExtension(path as string);
		}

	}

}
