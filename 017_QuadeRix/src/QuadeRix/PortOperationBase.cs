using System;
using System.Collections;
using MelmeTro;

namespace QuadeRix
{
	/// <summary>
	/// The base of a port operation run through Execute: the port named by the portid input, its
	/// profile for mail notices, whether the run is an automation and the licence state are read
	/// first, then ExecuteCore does the work. Messages go to the log service.
	/// </summary>
	public abstract class PortOperationBase
	{
		protected internal RSBContext Context;
		protected internal string PortId;
		protected internal Port2 Port;
		protected internal ConnectionProfile MailTransport;
		protected internal bool IsAuto;
		protected internal bool IsLicensed;
		protected internal string ErrorMessage;
		protected internal RSBLogService LogWriter;

		public abstract string Info();

		protected internal abstract void ExecuteCore();

		protected internal void Execute(RSBContext context)
		{
			MelmeTro.PortOps.GetLicenseInfo.RunWithEmptyBuffers(context);
			Context = context;
			LogWriter = context.GetService("log.service") as RSBLogService;
			IsLicensed = MelmeTro.PortOps.GetLicenseInfo.IsEnabled();
			IsAuto = FileUtils.ParseBool(context.GetInput("isauto"), false);
			PortId = context.GetInput("portid");
			string dataDir = DbHelper.ReadDataPath(context);
			Port = Port2.GetPort(dataDir, PortId);
			if (Port == null)
			{
				throw new RSBException(GetType().Name, "PortInfo can't be null.");
			}
			MailTransport = ConnectionProfile.GetProfile(dataDir, Port.GetPortType());
			ExecuteCore();
		}

		protected internal void LogDebug(string message)
		{
			if (LogWriter != null)
			{
				LogWriter.Log("debug", message);
			}
		}

		protected internal void WriteLog(string message)
		{
			if (LogWriter != null && !FileUtils.IsNullOrEmpty(message))
			{
				LogWriter.Log("info", message);
			}
		}

		/// <summary>
		/// Adds the sent message to the port's transaction log: 2 sent, 1 pending, 3 send error.
		/// A failure is only logged.
		/// </summary>
		protected internal void WriteTransactionLog(MimeMessage3 message, int status)
		{
			try
			{
				RSBItem item = Context.CreateItem();
				item.SetAttr("portid", PortId);
				item.SetAttr("messageId", message.GetMessageId());
				item.SetAttr("direction", "Send");
				item.SetAttr("filename", message.GetFileName());
				item.SetAttr("filepath", message.GetSourcePath());
				item.SetAttr("filesize", "" + message.GetDataLength());
				item.SetAttr("timestamp", FlexibleDateTime.Create().FormatWith("yyyy-MM-dd'T'HH:mm:ss.fff"));
				item.SetAttr("status", status == 2 ? "Sent" : status == 1 ? "Pending" : status == 3 ? "Send Error" : "Unknown");
				Context.GetFeed(new MelmeTro.PortOps.SetTransactionLogs(), item);
			}
			catch (Exception ex)
			{
				if (LogWriter != null)
				{
					LogWriter.LogError("Can't write send log: " + FileUtils.ExceptionMessage(ex));
				}
			}
		}

		internal static int CountEntries<T0>(T0 table, int key1, int key2) where T0 : Hashtable
		{
			return table.Count;
		}

		internal static bool TryCreateUri<T0>(T0 text, UriKind kind, ref Uri uri, int key1, int key2) where T0 : class
		{
			return Uri.TryCreate(text as string, kind, out uri);
		}
	}
}
