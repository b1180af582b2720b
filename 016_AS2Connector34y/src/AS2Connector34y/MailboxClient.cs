using System;
using System.Collections;
using nsoftware.Sys.Internal.Public;
namespace AS2Connector34y
{
	public class MailboxClient : IMetadataSink, IStreamSink, IDisposable
	{
		private IConnector eventTarget;
		private EndOfSequenceException.ParserContext context;
		public MailboxClient() : this((IConnector)null)
		{
		}
		public MailboxClient(IConnector eventTarget)
		{
			this.context = new EndOfSequenceException.ParserContext();
			this.context.Handle = null;
			this.eventTarget = null;
			this.eventTarget = eventTarget;
			try
			{
				ContextBase receiver = new As2Receiver(this, this);
				this.context.Handle = receiver as As2Receiver;
				this.context.Handle.SetWorkDir("");
				this.context.Handle.SetMdnUrl("");
				this.context.Handle.SetHeadersFromText("");
				this.context.Handle.BH("");
			}
			catch (ConnectorException2)
			{
			}
		}
		public void Dispose()
		{
			if (this.context.Handle != null)
			{
				this.context.Handle.Dispose();
				this.context.Handle = null;
			}
		}
		public string GetUserName()
		{
			return this.context.Handle.GetAs2From() as string;
		}
		public string GetPassword()
		{
			return this.context.Handle.GetAbsoluteTimeout() as string;
		}
		public int GetMessageCount()
		{
			return SystemIPHlpAPI.CountListEntries<ArrayList>(this.context.Handle.GetPayloadParts(), 167, 128);
		}
		public string GetMessageBody(int index)
		{
			return ((MimeAttachment)XxteaEncryptTransform.GetItemAt<ArrayList>(this.context.Handle.GetPayloadParts(), index, '˸', 762)).P() as string;
		}
		public int GetReceivedCount()
		{
			return SystemIPHlpAPI.CountListEntries<ArrayList>(this.context.Handle.GetCertificateList(), 378, 349);
		}
		public bool IsMessageFlagged(int index)
		{
			return ((TrustMessage)XxteaEncryptTransform.GetItemAt<ArrayList>(this.context.Handle.GetCertificateList(), index, '͋', 841)).IsAccepted();
		}
		public string GetMessageHeader(int index)
		{
			string result;
			try
			{
				result = TextLookup.DecodeText(((TrustMessage)XxteaEncryptTransform.GetItemAt<ArrayList>(this.context.Handle.GetCertificateList(), index, 'ơ', 419)).GetStoreBytes(), ((ComponentBase)this.context.Handle).GetText()) as string;
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
			return result;
		}
		public string GetMessageId(int index)
		{
			return ((TrustMessage)XxteaEncryptTransform.GetItemAt<ArrayList>(this.context.Handle.GetCertificateList(), index, 'Ȥ', 550)).GetReasonForRejection() as string;
		}
		public void AddRecord(int storeType, string store, string password, string subject)
		{
			try
			{
				this.context.Handle.SetSigningCertificate(new Certificate(storeType, store, password, subject));
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public int GetState()
		{
			return this.context.Handle.GetCompressionType();
		}
		public byte[] GetRawData()
		{
			return this.context.Handle.GetUICulture().y() as byte[];
		}
		public string GetLabel()
		{
			return this.context.Handle.GetUICulture().V() as string;
		}
		public void DeleteMessage(int value)
		{
			try
			{
				this.context.Handle.GetCertificateTrust().b(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SetHost(string value)
		{
			try
			{
				this.context.Handle.GetCertificateTrust().W(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SetUser(string value)
		{
			try
			{
				this.context.Handle.GetCertificateTrust().j(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SetPort(int value)
		{
			try
			{
				this.context.Handle.GetCertificateTrust().e(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SetServerPassword(string value)
		{
			try
			{
				this.context.Handle.GetCertificateTrust().M(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public string GetServer()
		{
			return this.context.Handle.GetCulture() as string;
		}
		public void SetDirectory(string value)
		{
			try
			{
				this.context.Handle.SetWorkDir(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SetFolder(string value)
		{
			try
			{
				this.context.Handle.V(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public string GetTimestamp()
		{
			return this.context.Handle.GetLogFile() as string;
		}
		public void SetTitle(string value)
		{
			try
			{
				this.context.Handle.SetMdnUrl(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public string GetSubject()
		{
			return this.context.Handle.GetLogPath() as string;
		}
		public byte[] GetAttachment()
		{
			return this.context.Handle.GetReceipt().M() as byte[];
		}
		public string GetContentType()
		{
			return this.context.Handle.GetMessageId() as string;
		}
		public string GetCharset()
		{
			return this.context.Handle.GetReceiptDeliveryOption() as string;
		}
		public int GetEntryCount()
		{
			return SystemIPHlpAPI.CountListEntries<ArrayList>(this.context.Handle.GetHeaders(), 482, 453);
		}
		public string GetEntryName(int index)
		{
			return ((NameValue)XxteaEncryptTransform.GetItemAt<ArrayList>(this.context.Handle.GetHeaders(), index, 'ŋ', 329)).GetName() as string;
		}
		public string GetEntryValue(int index)
		{
			return ((NameValue)XxteaEncryptTransform.GetItemAt<ArrayList>(this.context.Handle.GetHeaders(), index, 'm', 111)).GetCharsetName() as string;
		}
		public void SetSender(string value)
		{
			try
			{
				this.context.Handle.BH(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void InsertRecord(int storeType, string store, string password, string subject)
		{
			try
			{
				this.context.Handle.SetRolloverCertificate(new Certificate(storeType, store, password, subject));
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public int GetFlags()
		{
			return this.context.Handle.GetProcessingFlags();
		}
		public void SetPayload(byte[] data)
		{
			try
			{
				this.context.Handle.AddSignerCertificates(new Certificate(data != null ? (byte[])DeflateOutputStream.CloneValue<Array>(data, 'ǡ', 451) : null));
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void UpdateRecord(int storeType, string store, string password, string subject)
		{
			try
			{
				this.context.Handle.AddSignerCertificates(new Certificate(storeType, store, password, subject));
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SetSignature(byte[] data)
		{
			try
			{
				this.context.Handle.By(new Certificate(data != null ? (byte[])DeflateOutputStream.CloneValue<Array>(data, 'Ť', 326) : null));
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void ApplyRecord(int storeType, string store, string password, string subject)
		{
			try
			{
				this.context.Handle.By(new Certificate(storeType, store, password, subject));
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SendRecord(int storeType, string store, string password, string subject)
		{
			try
			{
				this.context.Handle.SetSslCertificate(new Certificate(storeType, store, password, subject));
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void ClearBuffer()
		{
			try
			{
				this.context.Handle.SendAcknowledgement();
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public string ReadText(string name)
		{
			string result;
			try
			{
				result = ((ComponentBase)this.context.Handle).GetConfigValue(name) as string;
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
			return result;
		}
		public void StoreValue(string first, string second, string third)
		{
			try
			{
				this.context.Handle.SendMdn(first, second, third);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void Reconnect()
		{
			try
			{
				this.context.Handle.ParseRequest();
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void Flush()
		{
			try
			{
				this.context.Handle.ReceiveAndStore();
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void Commit()
		{
			try
			{
				this.context.Handle.ReadHttpRequest();
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void Rollback()
		{
			try
			{
				this.context.Handle.SendResponse();
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public virtual void MetadataText(string first, string second)
		{
			if (this.eventTarget != null)
			{
				this.eventTarget.ReportSuccess(first, second);
			}
		}
		public virtual void MetadataLabel(string first, string second)
		{
			if (this.eventTarget != null)
			{
				this.eventTarget.ReportFailure(first, second);
			}
		}
		public virtual void MetadataRecord(string first, string second, bool[] flags)
		{
			if (this.eventTarget != null)
			{
				this.eventTarget.CheckPending(first, second, flags);
			}
		}
		public virtual void MetadataIndexed(int code, string text)
		{
			if (this.eventTarget != null)
			{
				this.eventTarget.NotifyStart(code, text);
			}
		}
		public virtual void MetadataTriple(string first, string second, string third)
		{
			if (this.eventTarget != null)
			{
				this.eventTarget.Log(first, second, third);
			}
		}
		public virtual void MetadataPair(string first, string second)
		{
			if (this.eventTarget != null)
			{
				this.eventTarget.Archive(first, second);
			}
		}
		public virtual void WriteFlaggedBytes(byte[] data, string first, string second, string third, bool[] flags)
		{
			if (this.eventTarget != null)
			{
				this.eventTarget.MarkReady(data, first, second, third, flags);
			}
		}
		public virtual void WriteText(string text)
		{
			if (this.eventTarget != null)
			{
				this.eventTarget.Reset(text);
			}
		}
	}
}
