using System;
using System.IO;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.SftpportOps
{
	/// <summary>
	/// Uploads the files waiting in the port's send folder (or the one named by the file input) to
	/// the port's upload directory on the SFTP server, pushing one output item per file it tries.
	/// </summary>
	public partial class SendFile : SftpOperationBase, RSBOperation
	{
		private string errorText = "";
		private bool isAuto;

		public SendFile()
		{
			OperationKey = "upload";
			OperationTitle = "Upload";
			UseOwnOutput = true;
		}

		public string Info()
		{
			return "<rsb:info desc='Upload a file from the MelmeTro server to the remote SFTP server.'><input name=portid desc='Port ID' required=true /><input name='file' desc='The file name.'><input name='isauto' desc='Is automation.' def='false'><output name='messageid'   desc='The message id for the transfer.' /><output name='result'      desc='The result for the transfer.' /></rsb:info>";
		}

		public void Exec(RSBContext context)
		{
			MelmeTro.PortOps.GetLicenseInfo.RunWithEmptyBuffers(context);
			((RSBLogService)context.GetService("log.service")).Log("debug", "SFTP upload executing.");
			isAuto = FileUtils.ParseBool(context.GetInput("isauto"), false);
			try
			{
				RunWithContext(context);
			}
			catch (RSBException e)
			{
				// Per-file failures ran the after-send hook already; this covers a failure before any file.
				if (FileUtils.IsNullOrEmpty(errorText))
				{
					As2Connector.RunAfterSend(context, Options, new MimeMessage3(MimeMessage3.GenerateMessageId(PortId)), FileUtils.ExceptionMessage(e));
				}
				throw e;
			}
		}

		protected internal override void InitializeLog()
		{
			CreateLogFile(1);
		}

		protected internal override void WriteOwnOutput()
		{
		}

		protected internal override void RunOperation()
		{
			errorText = "";
			if (isAuto && !Options.AutomationUpload())
			{
				throw new BusException("This partner profile does not support file uploads!");
			}
			string sendFolder = ((Port2)Options).GetSendFolder();
			string file = Context.GetInput("file");
			// An empty input or "*" means the whole send folder; anything else must stay inside it.
			if (!FileUtils.IsNullOrEmpty(file) && file != "*")
			{
				if (Path.IsPathRooted(file) || Array.Exists(file.Split('/', '\\'), s => s.Trim() == ".."))
				{
					throw ProxyConfiguration.CreateError(OperationKey, "Invalid file [" + file + "].");
				}
				sendFolder = FileUtils.CombineRelativePath(sendFolder, file);
			}
			RemotePath = "upload " + sendFolder;
			TypedList<MimeMessage3> files = As2Connector.GetFilesReadyToSend(PortId, sendFolder, Options.GetExcludedExtensions(), SkipAfterConnect);
			int maxFiles = isAuto ? Options.MaxFilesToUpload() : -1;
			int sent = 0;
			for (int i = 0; i < files.CountItems() && (maxFiles <= 0 || sent != maxFiles); i++)
			{
				MimeMessage3 message = files.PeekAt(i);
				if (isAuto && !As2Connector.IsTimedOut(message.GetSourcePath(), Options.GetSafeInterval()))
				{
					continue;
				}
				if (isAuto && !As2Connector.ShouldRetryDelivery(message, Options.GetAutomationMaxAttempts(), Options.GetAutomationRetryInterval() * 60, 1))
				{
					UploadResults.Set(message, "continue");
					continue;
				}
				UploadResults.Set(message, "");
				// An empty lock result means another run holds the lock and is sending this file.
				string lockFile = FileLockHelper.ReadLockedFile(Context, Options.GetLockFolder(), message.GetSourcePath());
				if (FileUtils.IsNullOrEmpty(lockFile))
				{
					((RSBLogService)Context.GetService("log.service")).Log("debug", "[" + message.GetFileName() + "] is sending already, so skip.");
					Context.SetOutput("result", "sending");
					Context.PushItem();
					continue;
				}
				int status = 0;
				string error = "";
				try
				{
					if (!Client.IsConnected())
					{
						Connect();
					}
					MacroValues.Set("SOURCEFILENAME", message.GetFileName());
					MacroValues.Set("SOURCEFILENAMENOEXT", FileUtils.GetFileNameWithoutExtension(Context, message.GetFileName()));
					Client.SetWorkingPath(Options.UploadDirectory());
					Client.On(message.GetFileName());
					LogMessage(As2Connector.ExecuteBeforeSend(Context, Options, message));
					if (!SkipAfterConnect)
					{
						RunSftpCommands(Options.CmdBeforePut(), "BeforePut");
					}
					LogMessage("Uploading " + message.GetFileName() + " ...");
					Stream body = message.GetBodyStream();
					try
					{
						Client.UploadStream(body);
						// CloseConnection runs the session's upload of the stream to RemoteFile.
						Client.CloseConnection();
					}
					finally
					{
						body.Close();
					}
					status = 2;
					sent++;
					LogMessage(message.GetFileName() + " uploaded successfully.");
					if (!SkipAfterConnect)
					{
						RunSftpCommands(Options.CmdAfterPut(), "AfterPut");
					}
				}
				catch (Exception ex)
				{
					status = 3;
					error = FileUtils.ExceptionMessage(ex);
					LogMessage(error);
					errorText += "Error uploading file " + message.GetSourcePath() + "\r\n\t" + error + "\r\n";
				}
				finally
				{
					FileLockHelper.ReleaseLock(Context, lockFile);
					As2Connector.ApplySendStatus(Options, message, status, null);
					WriteTransactionLog(message.GetMessageId(), ((Port2)Options).GetSentSubfolder(), message, 1, status);
					LogMessage(As2Connector.RunAfterSend(Context, Options, message, error));
					Context.SetOutput("result", FileUtils.IntToString(status));
					Context.SetOutput("messageid", message.GetMessageId());
					Context.PushItem();
				}
			}
			if (!FileUtils.IsNullOrEmpty(errorText))
			{
				if (isAuto && KeyOptions.NotifyByEmail())
				{
					As2Connector.NotifyAdministrator(Context, KeyOptions, "SFTP Automation Failure: Upload Failure.", "An attempt to upload files to [" + PortId + "] failed: \r\n" + errorText);
				}
				throw ProxyConfiguration.CreateError(OperationKey, "One or more files could not be sent to [" + PortId + "]!\r\n\t" + errorText);
			}
		}
	}
}
