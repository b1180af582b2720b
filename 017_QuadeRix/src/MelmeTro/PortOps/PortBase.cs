using System;
using QuadeRix;

namespace MelmeTro.PortOps
{
	/// <summary>
	/// What the send and receive operations of a port share: the port and its profile read from
	/// the inputs, the log service, and the per-message log file and transaction log. Direction 0
	/// is a send, 1 a receive.
	/// </summary>
	public abstract class PortBase
	{
		protected RSBContext context;
		protected string profileName;
		protected Port2 portInfo;
		protected ConnectionProfile profileInfo;
		protected RSBLogService logger;
		protected bool isAutomation;
		protected bool licensed;
		protected bool verboseLogging;
		protected string logPath;
		protected string logFileName;
		private FileLogger logWriter;

		/// <summary>
		/// Reads the data folder, the port named by the portid input and its profile, whether this
		/// run is an automation (isauto), and the port's log folder and debug setting.
		/// </summary>
		protected virtual void Setup(RSBContext context)
		{
			this.context = context;
			logger = context.GetService("log.service") as RSBLogService;
			profileName = DbHelper.ReadDataPath(context);
			licensed = GetLicenseInfo.IsEnabled();
			isAutomation = FileUtils.ParseBool(context.GetInput("isauto"), false);
			// A receive from a partner endpoint names no port: the operation finds it by the message.
			portInfo = FileUtils.IsNullOrEmpty(context.GetInput("portid")) ? null : Port2.GetPort(profileName, context.GetInput("portid"));
			if (portInfo != null)
			{
				profileInfo = ConnectionProfile.GetProfile(profileName, portInfo.GetPortType());
				verboseLogging = portInfo.IsLogDebug();
				logPath = portInfo.GetLogFolder();
			}
		}

		/// <summary>
		/// The log file of one message, less its extension: its message id in the log folder.
		/// </summary>
		protected virtual string ResolveLogFileName(MimeMessage3 message)
		{
			return FileUtils.CombineRelativePath(logPath, message.GetMessageId());
		}

		/// <summary>
		/// Starts the log file of one message, at ResolveLogFileName with the extension ".log".
		/// </summary>
		protected virtual void OpenLog(MimeMessage3 message)
		{
			CloseLog();
			string path = ResolveLogFileName(message) + ".log";
			logFileName = System.IO.Path.GetFileName(path);
			FileUtils.CreateFolderRecursive(System.IO.Path.GetDirectoryName(path));
			logWriter = new FileLogger(GetType().Name, path);
		}

		protected virtual void CloseLog()
		{
			if (logWriter != null)
			{
				logWriter.Close();
				logWriter = null;
			}
		}

		/// <summary>
		/// Writes to the open message log, and to the log service when the port logs debug output.
		/// </summary>
		protected void WriteLog(string message)
		{
			if (logWriter != null)
			{
				logWriter.WriteEntry(message);
			}
			if (verboseLogging && logger != null)
			{
				logger.Log("debug", message);
			}
		}

		protected void WriteError(string message, Exception error)
		{
			WriteLog(message + ": " + FileUtils.ExceptionMessage(error));
			if (verboseLogging)
			{
				WriteLog("Stack Trace: " + FileUtils.ExceptionText(error));
			}
			if (logger != null)
			{
				logger.LogError(message + ": " + FileUtils.ExceptionMessage(error));
			}
		}

		protected virtual string GetStatusText(int status, int direction)
		{
			if (direction == 0)
			{
				switch (status)
				{
					case 2: return "Sent";
					case 3: return "Send Error";
					case 5: return "Sending";
				}
			}
			else
			{
				switch (status)
				{
					case 2: return "Received";
					case 1: return "Receive Error";
					case 3: return "Receive Warning";
				}
			}
			return "Unknown";
		}

		/// <summary>
		/// Adds the message to the port's transaction log; a failure is only logged.
		/// </summary>
		protected void WriteTransactionLog(MimeMessage3 message, int status, int direction)
		{
			try
			{
				RSBItem item = context.CreateItem();
				item.SetAttr("portid", portInfo.GetPortId());
				item.SetAttr("messageId", message.GetMessageId());
				item.SetAttr("direction", direction == 0 ? "Send" : "Receive");
				item.SetAttr("filename", message.GetFileName());
				item.SetAttr("filepath", message.GetSourcePath());
				item.SetAttr("filesize", "" + message.GetDataLength());
				item.SetAttr("timestamp", FlexibleDateTime.Create().FormatWith("yyyy-MM-dd'T'HH:mm:ss.fff"));
				item.SetAttr("status", GetStatusText(status, direction));
				context.GetFeed(new SetTransactionLogs(), item);
			}
			catch (Exception ex)
			{
				if (logger != null)
				{
					logger.LogError("Can't write transaction log: " + FileUtils.ExceptionMessage(ex));
				}
			}
		}
	}
}
