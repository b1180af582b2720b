using System;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.Channels
{
	/// <summary>
	/// The base of the S3 port operations (S3portOps): Initialize reads the port named by the portid
	/// input, the licence state and whether the run is an automation, opens a CloudConnection with the
	/// port's keys and the profile's proxy, then runs OnBeforeExecute and ExecuteCore. The session
	/// log goes to a file in the port's sent or received folder.
	/// </summary>
	public abstract class S3TransferBase
	{
		protected internal string OperationName;
		protected internal string DisplayName;
		protected internal string PortId;
		protected internal bool IsAutomation;
		protected internal bool IsLicensed;
		protected internal S3Profile PortSettings;
		protected internal CloudConnection ConnectionString;
		protected internal RSBContext Context;
		private ItemEventArgs.Snapshot logState;

		protected internal abstract void ExecuteCore();

		protected internal virtual void OnBeforeExecute()
		{
		}

		protected internal void Initialize(RSBContext context)
		{
			Context = context;
			PortId = context.GetInput("portid");
			IsAutomation = FileUtils.ParseBool(context.GetInput("isauto"), false);
			IsLicensed = MelmeTro.PortOps.GetLicenseInfo.IsEnabled();
			string dataDir = DbHelper.ReadDataPath(context);
			PortSettings = (S3Profile)Port2.GetPort(dataDir, PortId);
			if (PortSettings == null)
			{
				throw new RSBException(OperationName, "PortInfo can't be null.");
			}
			try
			{
				ConnectionString = new CloudConnection();
				ConnectionString.SetAccessKeyId(PortSettings.AccessKey());
				ConnectionString.SetSecretKey(PortSettings.SecretKey());
				S3Helpers.ConfigureProxy(ConnectionString, ConnectionProfile.GetProfile(dataDir, PortSettings.GetPortType()), PortSettings);
				OnBeforeExecute();
				ExecuteCore();
			}
			finally
			{
				CloseLogFile();
			}
		}

		protected internal void WriteLog(string message)
		{
			if (logState.Payload != null && !FileUtils.IsNullOrEmpty(message))
			{
				logState.Payload.WriteEntry(message);
			}
		}

		protected internal void CreateLogFile(int direction)
		{
			logState.Name = FlexibleDateTime.Create().FormatWith("") + (direction == 1 ? "-sent" : "-received");
			try
			{
				string folder = direction == 1 ? ((Port2)PortSettings).GetSentSubfolder() : ((Port2)PortSettings).GetReceivedSubfolder();
				FileUtils.CreateDirectory(Context, folder);
				logState.Payload = new FileLogger("S3", FileUtils.CombineRelativePath(folder, logState.Name) + ".log");
			}
			catch (Exception)
			{
				throw new BusException("unable to create logfile" + logState.Name);
			}
		}

		protected internal void CloseLogFile()
		{
			if (logState.Payload != null)
			{
				try
				{
					logState.Payload.Close();
				}
				catch (Exception)
				{
				}
				logState.Payload = null;
			}
		}

		/// <summary>Records the transfer of a message in the transaction log (direction 1 send, 2
		/// receive; status 2 done, 3 failed) with the session log copied into the trail folder.</summary>
		protected internal void WriteTrailLog(string folder, MimeMessage3 message, int direction, int status)
		{
			try
			{
				RSBItem item = (RSBItem)Context.CreateItem();
				item.SetAttr("portid", PortId);
				item.SetAttr("messageId", message.GetMessageId());
				item.SetAttr("direction", direction == 1 ? "Send" : "Receive");
				item.SetAttr("filename", message.GetFileName());
				item.SetAttr("filepath", message.GetSourcePath());
				item.SetAttr("filesize", "" + message.GetDataLength());
				item.SetAttr("timestamp", FlexibleDateTime.Create().FormatWith("yyyy-MM-dd'T'HH:mm:ss.fff"));
				item.SetAttr("status", status == 2 ? (direction == 1 ? "Sent" : "Received") : status == 3 ? (direction == 1 ? "Send Error" : "Receive Error") : "Unknown");
				Context.GetFeed(new MelmeTro.PortOps.SetTransactionLogs(), item);
			}
			catch (Exception ex)
			{
				((RSBLogService)Context.GetService("log.service")).LogError("Can't write transfer log: " + FileUtils.ExceptionMessage(ex));
			}
		}
	}
}
