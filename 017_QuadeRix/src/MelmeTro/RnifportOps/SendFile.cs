using System;
using System.IO;
using System.Xml;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.RnifportOps
{
	/// <summary>
	/// Sends the port's outgoing files to the RNIF partner as business actions. A file is a PIP
	/// package as the receive side stores one (a PIP root holding ServiceHeaderXML and
	/// ServiceContentXML); a file without that root is sent whole as the service content. When the
	/// partner answers asynchronously and an acknowledgment is required, the message waits in the
	/// pending folder until ReceiveFile matches the partner's receipt acknowledgment to it.
	/// </summary>
	public class SendFile : MelmeTro.PortOps.SendFileOpBase, IPublicRouteNotifier
	{
		private readonly bool[] acceptServerCert = new bool[1];

		protected override void Setup(RSBContext context)
		{
			base.Setup(context);
			profileInfo = new RnifCertificateSettings(profileName);
		}

		protected override int RunOperation(MimeMessage3 message, string[] attachments)
		{
			RnifPortSettings port = (RnifPortSettings)portInfo;
			string header = "";
			string content;
			Stream body = message.GetBodyStream();
			try
			{
				content = new StreamReader(body).ReadToEnd();
			}
			finally
			{
				body.Close();
			}
			XmlDocument package = new XmlDocument();
			try
			{
				package.LoadXml(content);
			}
			catch (XmlException)
			{
				package = null;
			}
			if (package != null && package.DocumentElement.Name == "PIP")
			{
				header = PartText(package.DocumentElement.SelectSingleNode("ServiceHeaderXML"));
				content = PartText(package.DocumentElement.SelectSingleNode("ServiceContentXML"));
			}
			SolviTiaion sender = MessageBuilder.BuildSender(message.GetMessageId(), acceptServerCert, (RnifCertificateSettings)profileInfo, port, licensed);
			sender.SetEventSink(this);
			sender.WriteConnectionHeader(header);
			sender.WriteConnectionPayload(content);
			WriteLog("Sending [" + message.GetFileName() + "] to " + port.GetUrl() + ".");
			// OpenConnection posts the message to the partner.
			sender.OpenConnection();
			WriteLog("Business action sent.");
			return FileUtils.EqualsIgnoreCase(port.GetSendFolder(), "ASYNC") && port.IsRequireAck() ? 1 : 2;
		}

		/// <summary>A part's XML, whether it is held as elements or as escaped text; empty when missing.</summary>
		private static string PartText(System.Xml.XmlNode part)
		{
			if (part == null)
			{
				return "";
			}
			return part.SelectSingleNode("*") != null ? part.InnerXml : part.InnerText;
		}

		public void OnErrorReceived(int statusCode, string description) { WriteLog("[firConnected] StatusCode: " + statusCode + " Description: " + description); }
		public void OnWarningReceived(int statusCode, string description) { WriteLog("[fireDisconnected] StatusCode: " + statusCode + " Description: " + description); }
		public void OnProgressChanged(int direction) { WriteLog("[fireEndTransfer] Direction : " + direction); }
		public void OnInfoReceived(int errorCode, string description) { WriteLog("[fireError] ErrorCode: " + errorCode + " Description: " + description); }
		public void OnRecordUpdated(string name, string value) { }
		public void OnFlagsUpdated(string name, bool[] flags) { }
		public void OnDocumentRetrieved(string first, string second, string third, string fourth, string fifth, bool flag) { }
		/// <summary>The server certificate is accepted only when the port's SSL server certificate is "*".</summary>
		public void OnBinaryDataReceived(byte[] data, string first, string second, string third, bool[] accept) { if (acceptServerCert[0]) accept[0] = true; }
		public void OnStatusReceived(string status) { WriteLog("[fireSSLStatus] SSL:" + status); }
		public void OnCodeReceived(int direction) { WriteLog("[fireStartTransfer] Direction:" + direction); }
		public void OnPacketReceived(int direction, long bytesTransferred, int percentDone, byte[] data) { WriteLog("[fireTransfer] Direction: " + direction + " BytesTransferred: " + bytesTransferred + " PercentDone: " + percentDone); }
	}
}
