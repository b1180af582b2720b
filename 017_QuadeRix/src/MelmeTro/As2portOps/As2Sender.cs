using System;
using QuadeRix;

namespace MelmeTro.As2portOps
{
	/// <summary>
	/// Sends one file of an AS2 port on a WorkerPool thread (after 016's FileSender): takes the
	/// file's lock, builds the client with As2MessageBuilder, posts the file with the "attachment"
	/// inputs, files it by the outcome (sent, or pending until its asynchronous MDN comes) and adds
	/// the outcome to the shared lists. The inputs and the lists are touched only under syncRoot.
	/// Whether a send can be restarted is the port's restart setting (As2MessageBuilder), so
	/// allowRestart is not read here.
	/// </summary>
	internal sealed class As2Sender : IDisposableSink
	{
		private const int StatusPendingMdn = 1;
		private const int StatusSent = 2;
		private const int StatusSendError = 3;

		private RSBContext context;
		private MimeMessage3 message;
		private bool isAuto;
		private object syncRoot;
		private bool isTrial;
		private As2Profile profile;
		private AS2Port port;
		private InsertionSortList exceptions;
		private InsertionSortList messageIds;
		private InsertionSortList as2MessageIds;
		private InsertionSortList results;

		public As2Sender(RSBContext context, MimeMessage3 message, bool isAuto, bool allowRestart, object syncRoot, bool isTrial, As2Profile profile, AS2Port port,
			InsertionSortList exceptions, InsertionSortList messageIds, InsertionSortList as2MessageIds, InsertionSortList results)
		{
			this.context = context;
			this.message = message;
			this.isAuto = isAuto;
			this.syncRoot = syncRoot;
			this.isTrial = isTrial;
			this.profile = profile;
			this.port = port;
			this.exceptions = exceptions;
			this.messageIds = messageIds;
			this.as2MessageIds = as2MessageIds;
			this.results = results;
		}

		public void Send()
		{
			string[] attachments;
			string lockFile;
			RSBLogService log;
			lock (syncRoot)
			{
				log = (RSBLogService)context.GetService("log.service");
				// An automation leaves a file alone until it is older than the safe interval.
				if (isAuto && !As2Connector.IsTimedOut(message.GetSourcePath(), port.GetSafeInterval()))
				{
					return;
				}
				lockFile = FileLockHelper.ReadLockedFile(context, port.GetLockFolder(), message.GetSourcePath());
				if (FileUtils.IsNullOrEmpty(lockFile))
				{
					log.Log("debug", "[" + message.GetFileName() + "] is sending already, so skip.");
					return;
				}
				attachments = new string[context.GetInputCount("attachment")];
				for (int i = 0; i < attachments.Length; i++)
				{
					attachments[i] = FileUtils.CombineRelativePath(((Port2)port).GetSendFolder(), context.GetInput("attachment", i));
				}
			}
			EdiClient2 client = null;
			int status = StatusSendError;
			string error = null;
			try
			{
				client = As2MessageBuilder.BuildSendSession(message.GetMessageId(), profile, port, isTrial);
				// The MDN that comes later names the transaction and the lock it waits for.
				client.Config("CustomData=" + message.GetMessageId() + FileUtils.ValueSeparator + message.GetSourcePath());
				client.SetFile(message.GetSourcePath(), message.GetContentType());
				for (int i = 0; i < attachments.Length; i++)
				{
					client.AddAttachment(attachments[i], As2Connector.GetMimeType(attachments[i], port.GetExtensionMap()));
				}
				if (!FileUtils.IsNullOrEmpty(port.GetValue("httpsubject")))
				{
					client.SetSubject(As2Connector.ExpandSubjectTemplate(port.GetValue("httpsubject"), client, message.GetSourcePath(), port));
				}
				lock (syncRoot)
				{
					log.Log("debug", As2Connector.ExecuteBeforeSend(context, port, message));
				}
				client.Post();
				status = port.IsSyncMdnDelivery() || !port.IsMdnRequested() ? StatusSent : StatusPendingMdn;
			}
			catch (Exception ex)
			{
				error = FileUtils.ExceptionMessage(ex);
				lock (syncRoot)
				{
					exceptions.Add(new RSBException("as2:sendfile", "Error sending file [" + message.GetFileName() + "] to [" + port.GetPortId() + "]: " + error));
				}
			}
			finally
			{
				lock (syncRoot)
				{
					FileLockHelper.ReleaseLock(context, lockFile);
					As2Connector.ApplySendStatus(port, message, status, client == null ? null : client.GetLogDirectory());
					WriteTransactionLog(client, status);
					log.Log("debug", As2Connector.RunAfterSend(context, port, message, error));
					messageIds.Add(message.GetMessageId());
					as2MessageIds.Add(client == null ? "" : client.GetMessageId());
					results.Add(FileUtils.IntToString(status));
				}
				if (client != null)
				{
					client.Dispose();
				}
			}
		}

		private void WriteTransactionLog(EdiClient2 client, int status)
		{
			try
			{
				RSBItem item = context.CreateItem();
				item.SetAttr("portid", port.GetPortId());
				item.SetAttr("messageId", message.GetMessageId());
				item.SetAttr("direction", "Send");
				item.SetAttr("filename", message.GetFileName());
				item.SetAttr("filepath", message.GetSourcePath());
				item.SetAttr("filesize", "" + message.GetDataLength());
				item.SetAttr("timestamp", FlexibleDateTime.Create().FormatWith("yyyy-MM-dd'T'HH:mm:ss.fff"));
				item.SetAttr("etag", client == null ? "" : client.GetEtag());
				item.SetAttr("status", status == StatusSent ? "Sent" : status == StatusPendingMdn ? "Pending MDN" : "Send Error");
				context.GetFeed(new MelmeTro.PortOps.SetTransactionLogs(), item);
			}
			catch (Exception ex)
			{
				((RSBLogService)context.GetService("log.service")).LogError("Can't write send log: " + FileUtils.ExceptionMessage(ex));
			}
		}
	}
}
