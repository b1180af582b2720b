using System;
using System.Collections;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;
namespace AS2Connector34y
{
	public class ProtocolClient : IExtendedSink, IStreamSink, IDisposable
	{
		private As2Sender sender;
		private ContentTypeAttribute.ValueHolder holder;
		public ProtocolClient() : this((IAdapter)null)
		{
		}
		public ProtocolClient(IAdapter eventTarget)
		{
			this.holder = new ContentTypeAttribute.ValueHolder();
			this.sender = null;
			this.holder.N = null;
			this.holder.N = eventTarget;
			try
			{
				this.sender = new As2Sender(this, this);
				this.sender.SetAs2From("");
				this.sender.SetAs2To("");
				this.sender.ParseMdn("");
				this.sender.SetCompressionFormat(0);
				this.sender.ApplySignerInfo("3DES");
				this.sender.SetRestartToken("");
				this.sender.SetLogFileName("");
				this.sender.SetAsyncMdnUrl("");
				this.sender.SetMdnOptions("signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional, sha1, md5");
				this.sender.SetMdnRecipient("");
				this.sender.ParseOriginalMic("");
				this.sender.SetRestartDir("");
				this.sender.SetSigningAlgorithm("sha1");
				this.sender.SetSubject("");
				this.sender.z(60);
				this.sender.Kn("");
				this.sender.BK("EDI Integrator Component - www.nsoftware.example");
			}
			catch (ConnectorException2)
			{
			}
		}
		public void Dispose()
		{
			if (this.sender != null)
			{
				this.sender.Dispose();
				this.sender = null;
			}
		}
		public string GetVersion()
		{
			return this.sender.GetAs2From() as string;
		}
		public void SetAuthToken(string value)
		{
			try
			{
				this.sender.SetAs2From(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public string GetAuthToken()
		{
			return this.sender.GetAs2To() as string;
		}
		public void SetRealm(string value)
		{
			try
			{
				this.sender.SetAs2To(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SetAccount(string value)
		{
			try
			{
				this.sender.ParseMdn(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void AddAttribute(string name, string value)
		{
			AdapterInfo.w<object, ArrayList>(this.sender.GetAttachments(), new MimeAttachment(name, value), 712, 699);
		}
		public int GetAttributeCount()
		{
			return SystemIPHlpAPI.CountListEntries<ArrayList>(this.sender.GetAttachments(), 454, 481);
		}
		public string GetAttributeName(int index)
		{
			return ((MimeAttachment)XxteaEncryptTransform.GetItemAt<ArrayList>(this.sender.GetAttachments(), index, '¸', 186)).P() as string;
		}
		public void RemoveAttribute(int value)
		{
			try
			{
				this.sender.SetCompressionFormat(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public byte[] GetBinaryValue()
		{
			return this.sender.GetPayload().y() as byte[];
		}
		public string GetStringValue()
		{
			return this.sender.GetPayload().n() as string;
		}
		public void SetStringValue(string value)
		{
			try
			{
				this.sender.GetPayload().C(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public string GetLabelText()
		{
			return this.sender.GetPayload().V() as string;
		}
		public void SetLabelText(string value)
		{
			try
			{
				this.sender.GetPayload().V(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SetDescription(string value)
		{
			try
			{
				this.sender.GetPayload().k(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SetIdentity(string value)
		{
			try
			{
				this.sender.ApplySignerInfo(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public string GetIdentity()
		{
			return this.sender.GetRestartToken() as string;
		}
		public void SetSubjectLine(string value)
		{
			try
			{
				this.sender.SetRestartToken(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SetIndex(int value)
		{
			try
			{
				this.sender.xE().b(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SetName(string value)
		{
			try
			{
				this.sender.xE().W(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SetTag(string value)
		{
			try
			{
				this.sender.xE().j(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SetRevision(int value)
		{
			try
			{
				this.sender.xE().e(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SetLocation(string value)
		{
			try
			{
				this.sender.xE().M(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SetCaption(string value)
		{
			try
			{
				this.sender.yU(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public string GetCaption()
		{
			return this.sender.GetLogFile() as string;
		}
		public void SetNotes(string value)
		{
			try
			{
				this.sender.SetLogFileName(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public string GetNotes()
		{
			return this.sender.GetLogPath() as string;
		}
		public string GetSource()
		{
			return this.sender.GetAsyncMdnUrl() as string;
		}
		public void SetSource(string value)
		{
			try
			{
				this.sender.SetAsyncMdnUrl(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SetTarget(string value)
		{
			try
			{
				this.sender.SetMdnOptions(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public byte[] GetTargetBytes()
		{
			return this.sender.GetReceipt().M() as byte[];
		}
		public string GetTargetName()
		{
			return this.sender.GetReceipt().b() as string;
		}
		public string GetTargetLabel()
		{
			return this.sender.GetReceipt().V() as string;
		}
		public string GetTargetId()
		{
			return this.sender.GetReceipt().F() as string;
		}
		public void SetTargetId(string value)
		{
			try
			{
				this.sender.SetMdnRecipient(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public string GetTargetState()
		{
			return this.sender.GetMessageId() as string;
		}
		public void SetTargetState(string value)
		{
			try
			{
				this.sender.SetMessageId(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void AddEntry(string host, int port, string user, string password)
		{
			try
			{
				this.sender.KX(new ProxyConfig(host, port, user, password));
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SetPriority(int value)
		{
			try
			{
				this.sender.G().r(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SetTemplate(string value)
		{
			try
			{
				this.sender.G().j(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SetFormat(string value)
		{
			try
			{
				this.sender.G().V(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SetContent(byte[] data)
		{
			try
			{
				this.sender.SetPrimaryReceiptCert(new Certificate(data != null ? (byte[])DeflateOutputStream.CloneValue<Array>(data, 'Ö', 244) : null));
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void AppendEntry(int storeType, string store, string password, string subject)
		{
			try
			{
				this.sender.SetPrimaryReceiptCert(new Certificate(storeType, store, password, subject));
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void Submit()
		{
			XmlNode.ClearList<ArrayList>(this.sender.GetMimeParts(), 679, 755);
		}
		public void AppendBytes(byte[] data)
		{
			this.sender.GetMimeParts().Add((object)new Certificate(data != null ? (byte[])DeflateOutputStream.CloneValue<Array>(data, 'Ţ', 320) : null));
		}
		public void AddItem(int storeType, string store, string password, string subject)
		{
			AdapterInfo.w<object, ArrayList>(this.sender.GetMimeParts(), new Certificate(storeType, store, password, subject), 275, 352);
		}
		public void SetEncoding(string value)
		{
			try
			{
				this.sender.SetRestartDir(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void InsertItem(int storeType, string store, string password, string subject)
		{
			try
			{
				this.sender.SetRolloverSigningCert(new Certificate(storeType, store, password, subject));
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SetMimeType(string value)
		{
			try
			{
				this.sender.SetSigningAlgorithm(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void UpdateItem(int storeType, string store, string password, string subject)
		{
			try
			{
				this.sender.SetSigningCert(new Certificate(storeType, store, password, subject));
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void AppendText(string encoded)
		{
			try
			{
				this.sender.SetSecondaryReceiptCert(new Certificate(encoded));
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void AppendPayload(byte[] data)
		{
			try
			{
				this.sender.SetSecondaryReceiptCert(new Certificate(data != null ? (byte[])DeflateOutputStream.CloneValue<Array>(data, '̴', 790) : null));
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SendItem(int storeType, string store, string password, string subject)
		{
			try
			{
				this.sender.SetSecondaryReceiptCert(new Certificate(storeType, store, password, subject));
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void DeliverItem(int storeType, string store, string password, string subject)
		{
			try
			{
				this.sender.ov(new Certificate(storeType, store, password, subject));
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SetHeader(string value)
		{
			try
			{
				this.sender.SetSubject(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SetLimit(int value)
		{
			try
			{
				this.sender.z(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SetFooter(string value)
		{
			try
			{
				this.sender.Kn(value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public string ReadAlias(string name)
		{
			string result;
			try
			{
				result = ((ComponentBase)this.sender).GetConfigValue(name) as string;
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
			return result;
		}
		public void Open()
		{
			try
			{
				this.sender.SendRequest();
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void Close()
		{
			try
			{
				this.sender.LoadMdnFromResource();
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void Connect()
		{
			try
			{
				this.sender.Reset();
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void Disconnect()
		{
			try
			{
				this.sender.ResumeTransmission();
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void SetCredentials(string name, string value)
		{
			try
			{
				this.sender.SetHeader(name, value);
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public void Authenticate()
		{
			try
			{
				this.sender.VerifyAsyncReceipt();
			}
			catch (ConnectorException2 ex)
			{
				throw new ClientException(ex);
			}
		}
		public virtual void NotifyIndexed(int code, string text)
		{
			if (this.holder.N != null)
			{
				this.holder.N.ReportProgress(code, text);
			}
		}
		public virtual void NotifyNumbered(int code, string text)
		{
			if (this.holder.N != null)
			{
				this.holder.N.ReportRetry(code, text);
			}
		}
		public virtual void NotifyCount(int count)
		{
			if (this.holder.N != null)
			{
				this.holder.N.ClearRetries(count);
			}
		}
		public virtual void NotifyLabel(int code, string text)
		{
			if (this.holder.N != null)
			{
				this.holder.N.NotifyStart(code, text);
			}
		}
		public virtual void NotifyPair(string first, string second)
		{
			if (this.holder.N != null)
			{
				this.holder.N.NotifyEnd(first, second);
			}
		}
		public virtual void NotifyDetails(string first, string second, string third, string fourth, string fifth, bool flag)
		{
			if (this.holder.N != null)
			{
				this.holder.N.Initialize(first, second, third, fourth, fifth, flag);
			}
		}
		public virtual void WriteFlaggedBytes(byte[] data, string first, string second, string third, bool[] flags)
		{
			if (this.holder.N != null)
			{
				this.holder.N.MarkReady(data, first, second, third, flags);
			}
		}
		public virtual void WriteText(string text)
		{
			if (this.holder.N != null)
			{
				this.holder.N.Reset(text);
			}
		}
		public virtual void NotifyStatus(int status)
		{
			if (this.holder.N != null)
			{
				this.holder.N.Cancel(status);
			}
		}
		public virtual void NotifyBlock(int direction, long bytesTransferred, int percentDone, byte[] data)
		{
			if (this.holder.N != null)
			{
				this.holder.N.Schedule(direction, bytesTransferred, percentDone, data);
			}
		}
		[StructLayout(LayoutKind.Auto)]
		internal struct Holder
		{
			internal SegmentArrayList Payload;
		}
	}
}
