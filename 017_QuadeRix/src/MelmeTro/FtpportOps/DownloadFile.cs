using System;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.FtpportOps
{
	/// <summary>
	/// Downloads the files of the port's download directory that match its file mask from the FTP
	/// server into the port's receive folder, one message and one output item each, and deletes
	/// them on the server afterwards when the port asks for it.
	/// </summary>
	public class DownloadFile : FtpSessionBase, RSBOperation
	{
		private string errors = "";

		public DownloadFile() { this.CommandName = "download"; this.DisplayName = "Download"; this.UsesOwnOutput = true; }

		public string Info()
		{
			return "<rsb:info desc='Download files from the remote FTP server to the MelmeTro server.'><input name=portid desc='Port ID' required=true /><input name='isauto' desc='Is automation.' def='false'><output name='messageid'   desc='The message id for the transfer.' /><output name='result'      desc='The result for the transfer.' /></rsb:info>";
		}

		public void Exec(RSBContext context)
		{
			MelmeTro.PortOps.GetLicenseInfo.RunWithEmptyBuffers(context);
			((RSBLogService)context.GetService("log.service")).Log("debug", "FTP download executing.");
			try
			{
				RunSession(context);
			}
			catch (RSBException ex)
			{
				// Per-file failures ran the after-receive hook already; this covers a failure before any file.
				if (FileUtils.IsNullOrEmpty(errors))
				{
					As2Connector.RunAfterReceive(context, Settings, new MimeMessage3(MimeMessage3.GenerateMessageId(PortId)), FileUtils.ExceptionMessage(ex));
				}
				throw ex;
			}
		}

		protected internal override void OpenLog() { CreateLogFile(2); }

		protected internal override void WriteCustomOutput() { }

		protected internal override void RunOperation()
		{
			errors = "";
			if (this.IsAuto && !Settings.AutomationDownload())
			{
				throw new BusException("This partner profile does not support file downloads!");
			}
			string mask = FileUtils.DefaultIfEmpty(Settings.DownloadFileMask(), "*");
			string folder = ((Port2)Settings).GetReceiveFolder();
			this.RemoteFile = "download " + mask;
			FileUtils.CreateDirectory(Context, folder);
			try
			{
				ConnectToServer();
				if (!FileUtils.IsNullOrEmpty(Settings.DownloadDirectory()))
				{
					Client.SetKeyPassphrase(Settings.DownloadDirectory());
				}
				Client.SetAccountPassword("");
				UntypedList entries = (UntypedList)CollectionFactory.M<System.Collections.ArrayList>(ListFiles(), 472, '\u01E3');
				for (int i = 0; i < entries.CountItems(); i++)
				{
					DirectoryEntry entry = (DirectoryEntry)entries.PeekAt(i);
					if (entry.IsDirectory || !WildcardMatcher2.IsMatch(entry.Name, mask))
					{
						continue;
					}
					DownloadOne(entry.Name, folder);
				}
			}
			catch (Exception ex)
			{
				WriteLog(FileUtils.ExceptionMessage(ex));
				if (this.IsAuto && SslConfig.NotifyByEmail())
				{
					As2Connector.NotifyAdministrator(Context, SslConfig, "FTP Automation Failure: Download Failure.", "An attempt to download files from [" + PortId + "] failed: \r\n" + FileUtils.ExceptionMessage(ex));
				}
				throw FtpHelper.CreateException(CommandName, "Error receiving from [" + PortId + "]: " + FileUtils.ExceptionMessage(ex));
			}
			// Per-file failures are collected, so every file is tried before the run fails once.
			if (!FileUtils.IsNullOrEmpty(errors))
			{
				if (this.IsAuto && SslConfig.NotifyByEmail())
				{
					As2Connector.NotifyAdministrator(Context, SslConfig, "FTP Automation Failure: Download Failure.", "An attempt to download files from [" + PortId + "] failed: \r\n" + errors);
				}
				throw FtpHelper.CreateException(CommandName, "One or more files could not be received from [" + PortId + "]!\r\n\t" + errors);
			}
		}

		private void DownloadOne(string remoteName, string folder)
		{
			MimeMessage3 message = new MimeMessage3(MimeMessage3.GenerateMessageId(PortId));
			string localName = As2Connector.SanitizeFileName(remoteName);
			int status = 0;
			string error = null;
			try
			{
				this.Macros.b("SOURCEFILENAME", remoteName);
				this.Macros.b("SOURCEFILENAMENOEXT", FileUtils.GetFileNameWithoutExtension(Context, remoteName));
				if (!this.IsFreeVersion)
				{
					ExecuteCommands(Settings.CmdBeforeGet(), "BeforeGet");
					if (!FileUtils.IsNullOrEmpty(Settings.LocalFileScheme()))
					{
						localName = As2Connector.ExpandFileTemplate(Settings.LocalFileScheme(), remoteName, Settings);
					}
				}
				if (!Settings.OverwriteLocal() && FileUtils.FileExists(FileUtils.CombineRelativePath(folder, localName)))
				{
					throw new BusException("Can not download " + localName + ", it already exists in the download folder.");
				}
				message.SetFileName(localName);
				WriteLog("Downloading " + remoteName + " to " + folder + "...");
				System.IO.Stream content = message.GetContentStream();
				try
				{
					// UploadStream sets the stream the download is written to; Flush runs the download (RETR).
					Client.SetAccountPassword(remoteName);
					Client.UploadStream(content);
					Client.Flush();
				}
				finally
				{
					content.Close();
				}
				WriteLog(remoteName + " was downloaded successfully.");
				// The remote file is deleted (DELE) only after a successful transfer.
				if (Settings.DeleteDownloaded())
				{
					WriteLog("Deleting " + remoteName + "...");
					Client.ChangeDirectory(remoteName);
					WriteLog(remoteName + " was deleted successfully.");
				}
				status = 2;
				if (!this.IsFreeVersion)
				{
					ExecuteCommands(Settings.CmdAfterGet(), "AfterGet");
				}
			}
			catch (Exception ex)
			{
				status = 1;
				error = FileUtils.ExceptionMessage(ex);
				WriteLog(error);
				errors += "Error downloading file " + remoteName + "\t" + error + "\r\n";
			}
			finally
			{
				As2Connector.ApplyReceiveStatus(Settings, message, status, null);
				WriteTransactionLog(message.GetMessageId(), Settings.GetReceivedSubfolder(), message, 2, status);
				WriteLog(As2Connector.RunAfterReceive(Context, Settings, message, error));
				Context.SetOutput("result", FileUtils.IntToString(status));
				Context.SetOutput("messageid", message.GetMessageId());
				Context.PushItem();
			}
		}
	}
}
