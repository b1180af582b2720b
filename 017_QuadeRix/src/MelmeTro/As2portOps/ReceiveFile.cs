using System;
using QuadeRix;
using MelmeTro.PortOps;

namespace MelmeTro.As2portOps
{
	/// <summary>
	/// Receives a file an AS2 partner posts to the partner endpoint (pub/Receive.rsb,
	/// as2connector/pub/ReceiveFile.rsb): the port is the one whose AS2 identifier is the AS2-From
	/// of the request; the AS2 receiver reads, decrypts and verifies the message, the payload is
	/// filed in the port's receive folder and the MDN goes back as the partner asked for it.
	/// </summary>
	public class ReceiveFile : ReceiveFileOpBase
	{
		public override string Info()
		{
			return "<rsb:info desc='Receive file from a partner'>" +
				"<input  name='as2identifier'    desc='The partner identifier.' required='true'/>" +
				"<input  name='as2from'          desc='The sender identifier.' required='true'/>" +
				"<input  name='as2to'            desc='The receiver identifier.' required='true'/>" +
				"<output name='result'           desc='The result for the transaction.' />" +
				"<output name='messageid'        desc='The message Id.'/>" +
				"</rsb:info>";
		}

		protected override void Setup(RSBContext context)
		{
			base.Setup(context);
			profileInfo = new As2Profile(profileName);
			portInfo = AS2Port.FindAs2Port(profileName, context.GetInput("as2identifier"), context.GetInput("as2to"));
			if (portInfo != null)
			{
				verboseLogging = portInfo.IsLogDebug();
				logPath = portInfo.GetLogFolder();
			}
		}

		protected override void ReceiveMessages()
		{
			As2Profile profile = (As2Profile)profileInfo;
			AS2Port port = (AS2Port)portInfo;
			MimeMessage3 message = new MimeMessage3(MimeMessage3.GenerateMessageId(port.GetPortId()));
			ConnectionWrapper4 receiver = new ConnectionWrapper4();
			string error = null;
			int status = 1;
			OpenLog(message);
			try
			{
				As2MessageBuilder.ValidateEdiRecipient(null, profile, port, licensed, context.GetInput("as2to"), context.GetInput("as2from"));
				receiver.Config("DetectDuplicates=True");
				receiver.Config("WarnOnMDNFailure=True");
				receiver.Config("GuiAvailable=false");
				receiver.SetResponseFileName(FileUtils.CombineRelativePath(port.GetReceivedSubfolder(), message.GetMessageId()));
				// The private certificate decrypts the message and signs the MDN; the partner's
				// signing certificate (else its encryption certificate) verifies the signature.
				if (!FileUtils.IsNullOrEmpty(profile.GetPrivateKeyPath()))
				{
					receiver.LoadCertificate(QuadeRix.CertificateHelper.GetCertificateType(profile.GetPrivateKeyPath()), profile.GetPrivateKeyPath(), profile.GetPrivateKeyPassword() ?? "", profile.GetPrivateKeySubject());
				}
				string signer = FileUtils.DefaultIfEmpty(port.GetValue("signingcertificate"), port.GetValue("certificate"));
				if (!FileUtils.IsNullOrEmpty(signer) && signer != "*")
				{
					signer = DbHelper.ResolvePath(port.DataDirectory(), signer);
					receiver.LoadCert3(QuadeRix.CertificateHelper.GetCertificateType(signer), signer, "", "*");
				}
				receiver.ParseRequest();
				WriteLog("Received message " + receiver.GetResultText1() + " from " + receiver.GetSessionId() + ".");
				message.SetFileName(LocalFileName(receiver.GetRequestField(), message.GetMessageId() + ".dat"));
				message.SetBodyBytes(receiver.GetRequestData());
				status = 2;
			}
			catch (Exception ex)
			{
				error = FileUtils.ExceptionMessage(ex);
				WriteError("Receive Error", ex);
			}
			finally
			{
				// The MDN reports the processing error, if any, to the partner: in the response, or
				// after a bare 200 when it is asked for asynchronously.
				try
				{
					receiver.ApplySettings("", "", error ?? "");
					receiver.SendMdnHttp();
					receiver.SendResponse();
				}
				catch (Exception ex)
				{
					if (status == 2)
						status = 3;
					WriteError("Send MDN Error", ex);
				}
				receiver.Dispose();
			}
			PushMessage(message, status, error, null);
		}

		/// <summary>A name given by the partner reduced to its last path segment.</summary>
		private static string LocalFileName(string name, string fallback)
		{
			string baseName = name == null ? "" : name.Substring(name.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
			return baseName.Length == 0 || baseName == "." || baseName == ".." || baseName.IndexOf(':') >= 0 ? fallback : baseName;
		}
	}
}
