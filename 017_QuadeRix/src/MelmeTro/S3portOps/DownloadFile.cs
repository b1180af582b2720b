using System;
using System.IO;
using MelmeTro.Channels;
using QuadeRix;

namespace MelmeTro.S3portOps
{
	/// <summary>
	/// Downloads the objects of the port's bucket under its download directory that match its file
	/// mask into the port's receive folder, one message each.
	/// </summary>
	public class DownloadFile : S3TransferBase, RSBOperation
	{
		public DownloadFile()
		{
			OperationName = "download";
			DisplayName = "Download";
		}

		public string Info()
		{
			return "<rsb:info desc='Download files from the remote S3 bucket to the MelmeTro server.'><input name=portid desc='Port ID' required=true /><input name='isauto' desc='Is automation.' def='false'><output name='messageid'   desc='The message id for the transfer.' /><output name='result'      desc='The result for the transfer.' /></rsb:info>";
		}

		public void Exec(RSBContext context)
		{
			MelmeTro.PortOps.GetLicenseInfo.RunWithEmptyBuffers(context);
			((RSBLogService)context.GetService("log.service")).Log("debug", "S3 download executing.");
			S3Profile profile = (S3Profile)Port2.GetPort(DbHelper.ReadDataPath(context), context.GetInput("portid"));
			if (FileUtils.ParseBool(context.GetInput("isauto"), false) && !profile.AutomationDownload())
			{
				throw new BusException("This partner profile does not support file downloads!");
			}
			Initialize(context);
		}

		protected internal override void OnBeforeExecute()
		{
			CreateLogFile(2);
		}

		protected internal override void ExecuteCore()
		{
			// The download directory is a key prefix: no leading "/", one trailing "/".
			string prefix = FileUtils.FirstNonEmpty(PortSettings.GetSentSubfolder(), "\\", "/").TrimStart('/');
			if (prefix.Length > 0 && !prefix.EndsWith("/"))
			{
				prefix += "/";
			}
			string mask = PortSettings.GetSettings();
			string folder = ((Port2)PortSettings).GetReceiveFolder();
			FileUtils.CreateDirectory(Context, folder);
			ConnectionString.SetPrefix(prefix);
			ConnectionString.ListObjects();
			string errors = "";
			int count = ConnectionString.GetObjectListCount();
			for (int index = 0; index < count; index++)
			{
				string key = ConnectionString.GetObjectName(index);
				string name = key.Substring(Math.Min(prefix.Length, key.Length));
				// Folder entries are skipped, and objects of subfolders unless the port recurses.
				if (name.Length == 0 || name.EndsWith("/") || (!PortSettings.GetSendFolder() && name.IndexOf('/') >= 0))
				{
					continue;
				}
				if (!WildcardMatcher2.IsMatch(Path.GetFileName(name), mask))
				{
					continue;
				}
				string localName = As2Connector.SanitizeFileName(name);
				if (!FileUtils.IsNullOrEmpty(PortSettings.LocalFileScheme()))
				{
					localName = As2Connector.ExpandFileTemplate(PortSettings.LocalFileScheme(), name, (Port2)PortSettings);
				}
				MimeMessage3 message = new MimeMessage3(MimeMessage3.GenerateMessageId(PortId));
				message.SetFileName(localName);
				int status = 0;
				string error = null;
				string temp = Path.GetTempFileName();
				try
				{
					if (!PortSettings.OverwriteLocal() && FileUtils.FileExists(FileUtils.CombineRelativePath(folder, localName)))
					{
						throw new BusException("Can not download " + localName + ", it already exists in the download folder.");
					}
					WriteLog("Downloading " + key + " ...");
					ConnectionString.SetOverwrite(true);
					ConnectionString.SetLocalPath(temp);
					ConnectionString.GetObject(key);
					Stream content = message.GetContentStream();
					try
					{
						byte[] data = File.ReadAllBytes(temp);
						content.Write(data, 0, data.Length);
					}
					finally
					{
						content.Close();
					}
					WriteLog(key + " was downloaded successfully.");
					// The object is deleted only after it is safely received.
					if (PortSettings.GetSentFolder())
					{
						ConnectionString.DeleteObject(key);
						WriteLog(key + " was deleted successfully.");
					}
					status = 2;
				}
				catch (Exception ex)
				{
					status = 1;
					error = FileUtils.ExceptionMessage(ex);
					WriteLog(error);
					errors += "Error downloading file " + key + "\t" + error + "\r\n";
				}
				finally
				{
					FileUtils.DeleteFile(temp);
					As2Connector.ApplyReceiveStatus((Port2)PortSettings, message, status, null);
					WriteTrailLog(((Port2)PortSettings).GetReceivedSubfolder(), message, 2, status == 2 ? 2 : 3);
					WriteLog(As2Connector.RunAfterReceive(Context, (Port2)PortSettings, message, error));
					Context.SetOutput("result", FileUtils.IntToString(status));
					Context.SetOutput("messageid", message.GetMessageId());
					Context.PushItem();
				}
			}
			if (!FileUtils.IsNullOrEmpty(errors))
			{
				throw S3Helpers.CreateS3Exception(OperationName, "One or more files could not be received from [" + PortId + "]!\r\n\t" + errors);
			}
		}

		/// <summary>The progress of a ResolveCursor through a sequence rule.</summary>
		internal sealed class TransferState
		{
			internal TextBuffer2 Handler;
			internal int RetryCount;
			internal int Offset;
			internal int Length;
			internal StringPairMap SourceStream;
			internal StringPairMap TargetStream;
		}
	}
}
