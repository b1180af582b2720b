using System;

namespace QuadeRix
{
	/// <summary>
	/// Public wrapper over one As2Sender2, the AS2 client the AS2 port operations drive: restarting
	/// a message, receiving and verifying an asynchronous MDN, and certificate exchange (CEM).
	/// Setters and operations turn a ConnectionException into a MelmeTroErrorException.
	/// </summary>
	public class EdiClient2 : IDisposable
	{
		private As2Sender2 sender;

		public EdiClient2()
		{
			sender = new As2Sender2(this, this);
		}

		/// <summary>The engine, for As2MessageBuilder to set up.</summary>
		internal As2Sender2 Engine
		{
			get { return sender; }
		}

		public void Dispose()
		{
			if (sender != null)
			{
				sender.Dispose();
				sender = null;
			}
		}

		/// <summary>Sets ("name=value") or reads ("name") a configuration setting of the engine.</summary>
		public string Config(string setting)
		{
			try
			{
				return ((SessionBase)sender).GetConfigValue(setting) as string;
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}

		public string GetAs2From()
		{
			return sender.GetAs2From();
		}

		public string GetAs2To()
		{
			return sender.GetAs2To();
		}

		public string GetMessageId()
		{
			return sender.GetOriginatorAddress();
		}

		public void SetMessageId(string value)
		{
			try
			{
				sender.SetMessageId(value);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}

		/// <summary>The restart name of the message, under which its restart files are kept.</summary>
		public string GetEtag()
		{
			return sender.GetMessageHeaders();
		}

		public void SetEtag(string value)
		{
			sender.SetMessageHeaders(value);
		}

		/// <summary>The folder the restart files of a message are kept in.</summary>
		public void SetRestartDirectory(string value)
		{
			sender.SetDataDir(value);
		}

		/// <summary>Sends the message kept under the restart name again, from where it stopped.</summary>
		public void Restart()
		{
			try
			{
				sender.SaveRestartInfo();
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}

		/// <summary>The log files of the last exchange, separated by "*".</summary>
		public string GetLogDirectory()
		{
			return sender.GetLogDirectory();
		}

		/// <summary>Sets the folder the log files of the exchange are written to.</summary>
		public void EL(string value)
		{
			sender.SetLogFileName(value);
		}

		/// <summary>The URL an asynchronous MDN is asked to be sent to; empty for a synchronous one.</summary>
		public string GetAsyncMdnUrl()
		{
			return sender.GetReceiptDeliveryOption();
		}

		/// <summary>The path of the file sent.</summary>
		public string GetFilePath()
		{
			return sender.GetOutgoingFile().GetDotNetLabelText();
		}

		/// <summary>The file to send and its content type (the engine's default when empty).</summary>
		public void SetFile(string path, string contentType)
		{
			sender.GetOutgoingFile().SetName(path);
			if (!FileUtils.IsNullOrEmpty(contentType))
			{
				sender.GetOutgoingFile().ParseMimeType(contentType);
			}
		}

		/// <summary>Adds a file sent as a further part of the message.</summary>
		public void AddAttachment(string path, string contentType)
		{
			sender.GetMimeParts().Add(new EdiDocument(path, contentType));
		}

		public void SetSubject(string value)
		{
			sender.SetSubject(value);
		}

		/// <summary>Posts the message; with a restart directory it can be restarted where it stopped.</summary>
		public void Post()
		{
			try
			{
				sender.ResumeOrSend();
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}

		/// <summary>Reads an asynchronous MDN from the HTTP request of the running call.</summary>
		public void wJ()
		{
			try
			{
				sender.ReadSamplePayload();
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}

		/// <summary>Verifies the asynchronous MDN read by wJ against the message it answers.</summary>
		public void wd()
		{
			try
			{
				sender.VerifyAsyncReceipt();
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}

		/// <summary>The certificates of a CEM request or response (CEMDetails).</summary>
		public int GetCertificateCount()
		{
			return sender.GetCemDetails().GetCount();
		}

		public void AddCertificate()
		{
			sender.GetCemDetails().Add(new CertificateRequest());
		}

		private CertificateRequest Certificate(int index)
		{
			return (CertificateRequest)sender.GetCemDetails().GetItem(index);
		}

		public void SetCertStore(int index, string value)
		{
			Certificate(index).SetStoreData(EncodingHelper.EncodeDefault(value));
		}

		public void SetCertStoreType(int index, int value)
		{
			Certificate(index).SetStoreType(value);
		}

		public void SetCertStorePassword(int index, string value)
		{
			Certificate(index).SetIssuerLabel(value);
		}

		public void SetCertSubject(int index, string value)
		{
			Certificate(index).SetThumbprintFilter(value);
		}

		public void SetCertIssuer(int index, string value)
		{
			Certificate(index).SetIssuerName(value);
		}

		public void SetCertUsage(int index, int value)
		{
			Certificate(index).SetUsage(value);
		}

		public void SetRespondByDate(int index, string value)
		{
			Certificate(index).SetRespondByDate(value);
		}

		public void SetResponseUrl(int index, string value)
		{
			Certificate(index).SetResponseUrl(value);
		}

		public void SetCertAccepted(int index, bool value)
		{
			Certificate(index).SetAccepted(value);
		}

		/// <summary>The headers of the MDN received (or built), empty when there is none.</summary>
		internal string GetMdnContent()
		{
			return sender.GetMdn() == null ? "" : sender.GetMdn().GetContent();
		}

		/// <summary>The body of the MDN received (or built), null when there is none.</summary>
		internal byte[] GetMdnBytes()
		{
			return sender.GetMdn() == null ? null : sender.GetMdn().GetBytes();
		}

		/// <summary>The content of the file sent when it was given as data rather than a path.</summary>
		internal byte[] GetFileData()
		{
			return sender.GetOutgoingFile().GetData();
		}

		/// <summary>The multipart body (CEM XML and certificates) of the last CEM request or response sent.</summary>
		public string GetMultipartMessage()
		{
			return sender.CemMultipartMessage;
		}

		/// <summary>Sends a CEM request with the certificates added, under the request id.</summary>
		public void SendRequest(string requestId)
		{
			try
			{
				sender.SendCemRequest(requestId);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}

		/// <summary>Answers the CEM request with the request id.</summary>
		public void SendResponse(string requestId)
		{
			try
			{
				sender.SendCemResponse(requestId);
			}
			catch (ConnectionException e)
			{
				throw new MelmeTroErrorException(e);
			}
		}
	}
}
