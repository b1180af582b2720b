using System;
using System.IO;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.ScpportOps
{
	/// <summary>
	/// Downloads the files of the port's download directory that match its file mask from the
	/// remote SCP server into the port's receive folder, one message and one output item each.
	/// </summary>
	public partial class DownloadFile : ScpSessionBase, RSBOperation
	{
		private string errors = "";

		public DownloadFile()
		{
			OperationName = "download";
			HostName = "Download";
		}

		public string Info()
		{
			return "<rsb:info desc='Download files from the remote SCP server to the MelmeTro server.'><input name=portid desc='Port ID' required=true /><input name='isauto' desc='Is automation.' def='false'><output name='messageid'   desc='The message id for the transfer.' /><output name='result'      desc='The result for the transfer.' /></rsb:info>";
		}

		public void Exec(RSBContext context)
		{
			PortOps.GetLicenseInfo.RunWithEmptyBuffers(context);
			((RSBLogService)context.GetService("log.service")).Log("debug", "SCP download executing.");
			ScpSettings port = (ScpSettings)Port2.GetPort(DbHelper.ReadDataPath(context), context.GetInput("portid"));
			if (FileUtils.ParseBool(context.GetInput("isauto"), false) && !port.IsAutomationDownload())
			{
				throw new BusException("This partner profile does not support file downloads!");
			}
			try
			{
				ExecuteSession(context);
			}
			catch (Exception ex)
			{
				throw new BusException(FileUtils.ExceptionMessage(ex));
			}
		}

		protected internal override void EnsureLogOpen()
		{
			OpenLogFile(2);
		}

		protected internal override void RunTransfer()
		{
			string folder = Settings.GetReceiveFolder();
			FileUtils.CreateDirectory(Context, folder);
			// The session writes the matching files into a fresh temporary folder; each is then
			// received as a message of the port.
			string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(temp);
			try
			{
				OpenConnection();
				SshClient.SetLocaleName(Settings.GetDownloadDirectory());
				SshClient.SetSessionTag(Settings.GetDownloadFileMask());
				SshClient.SetLogin(temp);
				WriteLog("Downloading " + Settings.GetDownloadFileMask() + " ...");
				// Disconnect runs the session's download of RemotePath/RemoteFile to LocalFile.
				SshClient.Disconnect();
				foreach (string path in Directory.GetFiles(temp, "*", IsRecursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
				{
					string name = path.Substring(temp.Length + 1).Replace('\\', '/');
					string localName = As2Connector.SanitizeFileName(name);
					if (!FileUtils.IsNullOrEmpty(Settings.LocalFileScheme()))
					{
						localName = As2Connector.ExpandFileTemplate(Settings.LocalFileScheme(), name, Settings);
					}
					MimeMessage3 message = new MimeMessage3(MimeMessage3.GenerateMessageId(PortId));
					message.SetFileName(localName);
					int status = 0;
					string error = null;
					try
					{
						Stream content = message.GetContentStream();
						try
						{
							byte[] data = File.ReadAllBytes(path);
							content.Write(data, 0, data.Length);
						}
						finally
						{
							content.Close();
						}
						WriteLog(name + " was downloaded successfully.");
						status = 2;
					}
					catch (Exception ex)
					{
						status = 1;
						error = FileUtils.ExceptionMessage(ex);
						WriteLog(error);
						errors += "Error downloading file " + name + "\t" + error + "\r\n";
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
			finally
			{
				Directory.Delete(temp, true);
			}
			if (!FileUtils.IsNullOrEmpty(errors))
			{
				if (IsAutomatic && SecurityProfile.NotifyByEmail())
				{
					As2Connector.NotifyAdministrator(Context, SecurityProfile, "SCP Automation Failure: Download Failure.", "An attempt to download files from [" + PortId + "] failed: \r\n" + errors);
				}
				throw ProxySettings.CreateException(OperationName, "One or more files could not be received from [" + PortId + "]!\r\n\t" + errors);
			}
		}

		/// <summary>A file the session could not fetch (several files are being fetched) is noted and the rest go on.</summary>
		public override void OnRecordInserted(int d, string err, string lfile, string rfile, string rpath)
		{
			base.OnRecordInserted(d, err, lfile, rfile, rpath);
			errors += "Error downloading file " + rfile + "\t" + err + "\r\n";
		}
	}
}
