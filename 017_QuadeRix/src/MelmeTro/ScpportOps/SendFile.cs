using System;
using System.IO;
using MelmeTro;
using QuadeRix;
namespace MelmeTro.ScpportOps
{
	/// <summary>
	/// Sends the waiting files in one port's send folder to the remote SCP server, pushing one
	/// output item per file it handles.
	/// </summary>
	public class SendFile : ScpSessionBase, RSBOperation
	{
		public SendFile()
		{
			OperationName = "upload";
			HostName = "Upload";
		}

		public string Info()
		{
			return "<rsb:info desc='Upload a file from the MelmeTro server to the remote SCP server.'>" + "<input name=portid desc='Port ID' required=true />" + "<input name='file' desc='The file name.' required='true'>" + "<input name='isauto' desc='Is automation.' def='false'>" + "<output name='messageid'   desc='The message id for the transfer.' />" + "<output name='result'      desc='The result for the transfer.' />" + "</rsb:info>";
		}

		public void Exec(RSBContext context)
		{
			PortOps.GetLicenseInfo.RunWithEmptyBuffers(context);
			RSBLogService logService = (RSBLogService)context.GetService("log.service");
			logService.Log("debug", "SCP upload executing.");
			ScpSettings objPartnerProfile = (ScpSettings)Port2.GetPort(DbHelper.ReadDataPath(context), context.GetInput("portid"));
			bool isauto = FileUtils.ParseBool(context.GetInput("isauto"), false);
			// Automated runs are refused for profiles without automation upload. Manual runs skip
			// this check.
			if (isauto && !objPartnerProfile.IsAutomationUpload())
			{
				throw new BusException("This partner profile does not support file uploads!");
			}
			try
			{
				// Any failure reaches the caller as a BusException that carries only the message
				// text.
				ExecuteSession(context);
			}
			catch (Exception ex)
			{
				throw new BusException(FileUtils.ExceptionMessage(ex));
			}
		}

		protected internal override void EnsureLogOpen()
		{
			OpenLogFile(1);
		}

		protected internal override void RunTransfer()
		{
			string sendFolder = Settings.GetSendFolder();
			string fileFilter = Context.GetInput("file");
			// An empty filter or "*" means the whole send folder. Any other value narrows the
			// search to a path relative to that folder.
			if (!FileUtils.IsNullOrEmpty(fileFilter) && fileFilter != "*")
			{
				// Rejects rooted paths, any colon and any dot-only segment such as "..", so the
				// combined path cannot leave the send folder.
				if (!IsWithinFolder(fileFilter))
				{
					throw new BusException("The file [" + fileFilter + "] must be inside the send folder.");
				}
				sendFolder = FileUtils.CombineRelativePath(sendFolder, fileFilter);
			}
			TypedList<MimeMessage3> files = As2Connector.GetFilesReadyToSend(PortId, sendFolder, Settings.GetExcludedExtensions(), LicenseValid);
			int maxFiles = Settings.GetMaxFilesToUpload();
			int uploaded = 0;
			string errorMessage = null;
			int index = 0;
			while (index < files.CountItems())
			{
				// A limit of zero or less means no limit. Only successful uploads count, so failed
				// files don't use up the quota.
				if (maxFiles > 0 && uploaded == maxFiles)
				{
					break;
				}
				MimeMessage3 message = files.PeekAt(index);
				// In automatic mode, a file whose source has not been untouched for the safe
				// interval is passed over until a later run.
				if (IsAutomatic && !As2Connector.IsTimedOut(message.GetSourcePath(), Settings.GetSafeInterval()))
				{
				}
				else
				{
					// The retry interval setting is in minutes; for example, 5 becomes 300 seconds
					// here.
					if (IsAutomatic && !As2Connector.ShouldRetryDelivery(message, Settings.GetAutomationMaxAttempts(), Settings.GetAutomationRetryInterval() * 60, 1))
					{
						index++;
						continue;
					}
					string lockFile = FileLockHelper.ReadLockedFile(Context, Settings.GetLockFolder(), message.GetFileName());
					// An empty lock result means another run holds this file. It is reported as
					// "sending" and not uploaded again.
					if (FileUtils.IsNullOrEmpty(lockFile))
					{
						RSBLogService logService = (RSBLogService)Context.GetService("log.service");
						if (logService != null)
						{
							logService.Log("debug", "[" + message.GetFileName() + "] is sending already, so skip.");
						}
						Context.SetOutput("result", "sending");
						Context.PushItem();
					}
					else
					{
						string uploadDirectory = Settings.GetUploadDirectory();
						string messageId = message.GetMessageId();
						string error = "";
						// Stays 0 until the upload succeeds (2) or fails (3). The finally block
						// records whichever value holds.
						int status = 0;
						try
						{
							if (!SshClient.IsOpen())
							{
								OpenConnection();
							}
							SshClient.SetLocaleName(uploadDirectory);
							SshClient.SetSessionTag(message.GetFileName());
							SshClient.SetLocale(Settings.GetUploadFilePermissions());
							SshClient.SetKeepAliveEnabled(true);
							WriteLog(As2Connector.ExecuteBeforeSend(Context, Settings, message));
							WriteLog("Uploading " + message.GetFileName() + " ...");
							// The body stream is closed even when the upload throws.
							object stream = message.GetBodyStream();
							try
							{
								SshClient.ReadStream(stream as Stream);
								SshClient.Reconnect();
							}
							finally
							{
								(stream as Stream).Close();
							}
							status = 2;
							uploaded++;
							WriteLog(message.GetFileName() + " uploaded successfully.");
						}
						catch (Exception ex)
						{
							status = 3;
							error = FileUtils.ExceptionMessage(ex);
							WriteLog(error);
							if (IsAutomatic && SecurityProfile.NotifyByEmail())
							{
								As2Connector.NotifyAdministrator(Context, SecurityProfile, "SCP Automation Failure: Upload Failure.", "An attempt to upload files to [" + PortId + "] failed: \r\n" + error);
							}
							// Only the most recent failure's text is kept. The loop goes on with
							// the remaining files and throws once after all of them.
							errorMessage = "Error sending to [" + PortId + "]: " + error;
						}
						finally
						{
							// This block runs for every attempted file: it releases the lock,
							// records the status, writes the transaction log, runs the after-send
							// hook and pushes one item.
							if (!FileUtils.IsNullOrEmpty(lockFile))
							{
								FileLockHelper.ReleaseLock(Context, lockFile);
							}
							As2Connector.ApplySendStatus(Settings, message, status, null);
							WriteTransactionLog(messageId, ((Port2)Settings).GetSentSubfolder(), message, 1, status);
							WriteLog(As2Connector.RunAfterSend(Context, Settings, message, error));
							Context.SetOutput("result", FileUtils.IntToString(status));
							Context.SetOutput("messageid", message.GetMessageId());
							Context.PushItem();
						}
					}
				}
				index++;
			}
			if (!FileUtils.IsNullOrEmpty(errorMessage))
			{
				throw ProxySettings.CreateException(OperationName, errorMessage);
			}
		}

		private static bool IsWithinFolder(string relativePath)
		{
			if (Path.IsPathRooted(relativePath) || relativePath.IndexOf(':') >= 0)
			{
				return false;
			}
			foreach (string part in relativePath.Split('/', '\\'))
			{
				if (part.Contains("..") && part.Trim().Trim('.').Length == 0)
				{
					return false;
				}
			}
			return true;
		}
	}
}
