/*
 * Uploads the files waiting in a port's send folder to ARIS, one file at a time, and pushes one
 * output item per file. ExecuteCore chooses the folder, lists the files ready to send, and in
 * automation mode drops files that are not yet due. It then takes a lock on each file and calls
 * UploadFile. UploadFile files each message by the status GetStatus returns. Failures are stored
 * in the shared ErrorMessage, and ExecuteCore raises them as one RSBException after the loop.
 */
namespace MelmeTro.SellanexOps
{
	public class SendFile : QuadeRix.PortOperationBase, RSBOperation
	{
		public override string Info()
		{
			return "<rsb:info desc='Upload file(s) to ARIS.'><input name=PortId      desc='Port ID' required=true /><input name='File'      desc='The source file.' required=true /><input name='IsAuto'    desc='Is automation.' def='false' /><output name='Messageid'   desc='The message id for the transfer.' /><output name='Result'      desc='The result for the transfer.' /></rsb:info>";
		}

		/// <summary>
		/// Entry point for the RSB host, which hands the context to the inherited Execute.
		/// </summary>
		public void Exec(RSBContext context)
		{
			Execute(context);
		}

		protected internal override void ExecuteCore()
		{
			string folder = Port.GetSendFolder();
			string input = Context.GetInput("file");
			// Uses the whole send folder when the file input is empty or matches "*"; any other
			// input narrows the search to that path under the send folder.
			bool useFolder = QuadeRix.FileUtils.IsNullOrEmpty(input) || QuadeRix.TextHelper2.Matches(input, "*", 9, 62);
			if (!useFolder)
			{
				folder = QuadeRix.FileUtils.CombineRelativePath(folder, input);
			}
			QuadeRix.TypedList<QuadeRix.MimeMessage3> files = QuadeRix.As2Connector.GetFilesReadyToSend(PortId, folder, Port.GetExcludedExtensions(), IsLicensed);
			// Cleared before the loop so that only failures from this pass raise the exception
			// below; since UploadFile overwrites it on each failure, the last failure's text wins.
			ErrorMessage = null;
			for (int i = 0; i < files.CountItems(); i++)
			{
				QuadeRix.MimeMessage3 file = files.PeekAt(i);
				// Only automation runs apply this check and the retry check below; manual runs try
				// every listed file.
				if (IsAuto && !QuadeRix.As2Connector.IsTimedOut(file.GetSourcePath(), Port.GetSafeInterval()))
				{
					continue;
				}
				// The retry interval setting is scaled by 60 before it is passed, so a setting of
				// 5 becomes 300.
				if (IsAuto && !QuadeRix.As2Connector.ShouldRetryDelivery(file, 0, Port.GetAutomationRetryInterval() * 60, 1))
				{
					continue;
				}
				string lockFile = QuadeRix.FileLockHelper.ReadLockedFile(Context, Port.GetLockFolder(), file.GetSourcePath());
				// An empty lock path means the lock was not obtained, so the file is reported as
				// "sending" with its message id and is not uploaded.
				if (QuadeRix.FileUtils.IsNullOrEmpty(lockFile))
				{
					string text = QuadeRix.TransferPump.ReplaceText("[", file.GetSourcePath(), "] is translating already, so skip.", 'Ȼ', 'Ȱ');
					LogDebug(text);
					Context.SetOutput("result", "sending");
					Context.SetOutput("messageid", file.GetMessageId());
					Context.PushItem();
					continue;
				}
				// The finally block releases the lock whether or not the upload throws.
				try
				{
					WriteLog(QuadeRix.TransferPump.ReplaceText("Uploading file ", file.GetFileName(), " to ARIS.", 'Ϫ', 'ϡ'));
					UploadFile(file);
				}
				finally
				{
					if (!QuadeRix.FileUtils.IsNullOrEmpty(lockFile))
					{
						QuadeRix.FileLockHelper.ReleaseLock(Context, lockFile);
					}
				}
			}
			if (!QuadeRix.FileUtils.IsNullOrEmpty(ErrorMessage))
			{
				throw new RSBException("SendFile", ErrorMessage);
			}
		}

		/// <summary>
		/// Result codes: 0 initial, 1 pending ("Process"), 2 success, 3 failure; every path pushes
		/// one output item for the message.
		/// </summary>
		private void UploadFile(QuadeRix.MimeMessage3 message)
		{
			int result = 0;
			// Each message gets its own folder under the sent subfolder, named by its message id.
			string sentPath = QuadeRix.FileUtils.CombineRelativePath(Port.GetSentSubfolder(), message.GetMessageId());
			QuadeRix.FileUtils.EnsureDirectory(sentPath);
			string error = null;
			try
			{
				try
				{
					WriteLog(QuadeRix.As2Connector.ExecuteBeforeSend(Context, (QuadeRix.Port2)Port, message));
					WriteLog("Call NameConventionCheck");
					string validationKey = GetValidationKey(message);
					WriteLog(QuadeRix.PathAndCryptoSupport.JoinPaths("Call UploadData with the validationKey is: ", validationKey, 929, 902));
					string loadCode = GetLoadCode(message, validationKey);
					WriteLog(QuadeRix.PathAndCryptoSupport.JoinPaths("Call ElaborationStatus with the loadCode is: ", loadCode, 577, 614));
					string status = GetStatus(loadCode);
					WriteLog(QuadeRix.PathAndCryptoSupport.JoinPaths("The current status is: ", status, 758, 721));
					// Success keeps a raw copy in the per-message folder and a second copy in the
					// port's sent folder.
					if (QuadeRix.FileUtils.EqualsIgnoreCase(status, "Success"))
					{
						result = 2;
						message.AddProcessResult(PortId, 0);
						message.SaveRaw(sentPath);
						message.SaveWithOptions(((QuadeRix.Port2)Port).GetSentFolder(), false, false);
					}
					else if (QuadeRix.FileUtils.EqualsIgnoreCase(status, "Process"))
					{
						result = 1;
						message.AddProcessResult(PortId, 2);
						message.SaveRaw(((QuadeRix.Port2)Port).GetPendingFolder());
						// Stores the load code in a file named by the message id in the
						// pending-info folder.
						QuadeRix.FileUtils.WriteText(Context, loadCode, QuadeRix.FileUtils.CombineRelativePath(Port.GetPendingInfoFolder(), message.GetMessageId()), false);
						WriteTransactionLog(message, 1);
					}
					else
					{
						// Any other status is turned into an exception, which the catch below
						// handles like any other upload failure.
						throw new QuadeRix.BusException(QuadeRix.PathAndCryptoSupport.JoinPaths("Upload file failed with the status: ", status, 54, 17));
					}
					Context.SetOutput("result", QuadeRix.FileUtils.IntToString(result));
					Context.SetOutput("messageid", message.GetMessageId());
					Context.PushItem();
				}
				catch (System.Exception ex)
				{
					// Puts the message back into the send folder with process result 1, and emails
					// the administrator only in automation mode when the mail transport has
					// notification enabled.
					result = 3;
					error = QuadeRix.FileUtils.ExceptionMessage(ex);
					ErrorMessage = error;
					WriteLog(error);
					Context.SetOutput("result", "failed");
					Context.SetOutput("exmessage", error);
					Context.PushItem();
					message.AddProcessResult(PortId, 1);
					message.SaveRaw(Port.GetSendFolder());
					if (IsAuto && MailTransport.NotifyByEmail())
					{
						QuadeRix.As2Connector.NotifyAdministrator(Context, MailTransport, "ARIS Automation Failure: Upload Failure.", MelmeTro.RnifportOps.ReceiveFile.ConcatStrings("An attempt to upload files to [", PortId, "] failed: \r\n", error, '2', 22));
					}
				}
			}
			finally
			{
				// The after-send hook is skipped for pending messages; on success it runs with a
				// null error.
				if (1 != result)
				{
					WriteLog(QuadeRix.As2Connector.RunAfterSend(Context, (QuadeRix.Port2)Port, message, error));
				}
				WriteTransactionLog(message, result);
			}
		}

		private string GetValidationKey(QuadeRix.MimeMessage3 message)
		{
			return "validationKey";
		}

		private string GetLoadCode(QuadeRix.MimeMessage3 message, string validationKey)
		{
			return "loadCode";
		}

		private string GetStatus(string loadCode)
		{
			// Asks ElaborationStatus for the status of the load code, passing the operation's log
			// writer and the fixed scope "GLOBAL".
			return ElaborationStatus.FetchStatus(LogWriter, loadCode, "GLOBAL");
		}
	}
}
