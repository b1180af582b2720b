using System;
using System.Collections;
using System.IO;
using MelmeTro;
using MelmeTro.PortOps;
using MelmeTro.BeldeVio;
using QuadeRix;

namespace MelmeTro.As2portOps
{
	public class SendFile : RSBOperation
	{
		public string Info() {

			string str =
				"<rsb:info desc='Sends a file to a partner'>" +
				"<input name='portid' desc='The id of the port.' required='true'/>" +
				"<input name='file' desc='The file name.' required='true'/>" +
				"<input name='attachment#' desc='The attachment file.' />" +
				"<input name='isauto' desc='Determine the send type.' values='FALSE,TRUE' default='FALSE' />" +
				"<input name='allowrestart' desc='Determine if allow restart for the resend.' values='FALSE,TRUE' default='FALSE' />" +
				"<input name='beforesendevent' desc='This event is fired before sending a file.' />" +
				"<input name='aftersendevent' desc='This event is fired after sending a file.' />" +
				"<output name='result' desc='The result of the process.' />" +
				"<output name='messageid' desc='The message id of the transaction.' />" +
				"<output name='as2messageid' desc='The AS2 message id of the transaction.' />" +
				"<output name='excode' desc='The exception code.' />" +
				"<output name='exmessage' desc='The exception message.' />" +
				"<output name='exdetail' desc='The detail message.' />" +
				"</rsb:info>";

			return str;
		}

		public void Exec(RSBContext context) {
			MelmeTro.PortOps.GetLicenseInfo.RunWithEmptyBuffers(context);
			RSBLogService log = (RSBLogService)context.GetService("log.service");
			
			log.Log("debug", "AS2 executing send operation.");

			bool isTrial = MelmeTro.PortOps.GetLicenseInfo.IsEnabled();
			As2Profile profile = new As2Profile(DbHelper.ReadDataPath(context));
			AS2Port port = (AS2Port)Port2.GetPort(DbHelper.ReadDataPath(context), context.GetInput("portid"));
			
			InsertionSortList exceptionList = new InsertionSortList();
			InsertionSortList messageIdList = new InsertionSortList();
			InsertionSortList resultList = new InsertionSortList();
			InsertionSortList as2MessageIdList = new InsertionSortList();

			object fileInput = context.GetInput("file");
			bool isAuto = FileUtils.ParseBool(context.GetInput("isauto"), false);
			bool allowRestart = FileUtils.ParseBool(context.GetInput("allowrestart"), false);
	
			if(isTrial) allowRestart = false;

			if(isAuto) {
				MoveFile(context, profile, port);
			}

			if (TextHelper2.Matches<string, string>((string)fileInput, "*", 863, 872)) {
				fileInput = ((Port2)port).GetSendFolder();
			}
			else {
				if (!new FileInfoWrapper(fileInput as string).IsRooted()) {
					fileInput = FileUtils.CombineRelativePath(((Port2)port).GetSendFolder(), (string)fileInput);
				}
			}
			
			object files = null;
			int maxFiles = profile.GetMaxFilesPerPartnerPerThread();
			object fileList = As2Connector.GetFilesReadyToSend(((Port2)port).GetPortId(), (string)fileInput, port.GetExcludedExtensions(), isTrial);
			TypedList<MimeMessage3> filteredFileList = new TypedList<MimeMessage3>();

			for (int i = 0; i < ((TypedList<MimeMessage3>)fileList).CountItems(); i++) {
				files = ((TypedList<MimeMessage3>)fileList).PeekAt(i);
				
				if (!(isAuto && !CheckProcessed(files as MimeMessage3, port))) 
				{
					SessionHandler.CollectState<ArrayList, object>(filteredFileList, (MimeMessage3)files, 225, 132);
				}

				if (!FileUtils.IsNullOrEmpty(port.GetExtensionMap())) 
					((MimeMessage3)files).SetContentType(As2Connector.GetMimeType(((MimeMessage3)files).GetFileName(), port.GetExtensionMap()));
			}

			object connection = new object();
			WorkerPool pool = new WorkerPool(profile.GetMaxConcurrentThreads());

			try
			{
				for (int i = 0; i < filteredFileList.CountItems(); i++) {
					if (maxFiles != -1 && i >= maxFiles) break;

					files = filteredFileList.PeekAt(i);

					object sendingthread = new As2Sender(context, (MimeMessage3)files, isAuto, allowRestart, connection, isTrial, profile, port, exceptionList, messageIdList, as2MessageIdList, resultList);
					pool.Enqueue(sendingthread as As2Sender);
				}
			}
			finally
			{
				pool.StopAll();

				while (!pool.IsIdle()) 
				{
					try
					{
						CsvLineParser.Delay(100, 531, 'Ɏ');
					}
					catch (Exception) {}
				}

				for (int i = 0; i < as2MessageIdList.GetCount() && i < resultList.GetCount(); i++)
				{
					context.SetOutput("messageid", (string)messageIdList.GetItem(i));
					context.SetOutput("as2messageid", (string)as2MessageIdList.GetItem(i));
					context.SetOutput("result", (string)resultList.GetItem(i));
					context.PushItem();
				}

				if (exceptionList.GetCount() > 0) {
					string err = "";
					for (int pos = 0; pos < exceptionList.GetCount(); pos++) {
						RSBException e = (RSBException)exceptionList.GetItem(pos);

						err = err + TarArchiveComponent.GetExceptionMessage<RSBException>(e, 800, 809) + "\r\n";
						context.SetOutput("excode", ConnectionEventSink2.ComposeErrorText<RSBException>(e as RSBException, 732, 722));
						context.SetOutput("exmessage", TarArchiveComponent.GetExceptionMessage<RSBException>(e as RSBException, 10, 3));
						context.SetOutput("exdetail", ConnectionEventSink2.ComposeErrorText<RSBException>(e as RSBException, 755, 764));
						context.SetOutput("result", "failed");
						context.PushItem();
					}

					if(profile.NotifyByEmail())
						As2Connector.NotifyAdministrator(context, profile, "AS2 Failure: Send Failure.", err);

					throw new RSBException("as2:sendfile", "SendFile operation failed.", err);
				}
			}
		}
			
		/// <summary>
		/// Move the file to outgoing directory from waiting one for resend.
		/// </summary>
		private void MoveFile(
			RSBContext context,
			As2Profile profile,
			AS2Port port) {
			
			try {
				FileInfoWrapper dir = new FileInfoWrapper(((Port2)port).GetPendingFolder());
				if (dir.Exists() && dir.IsDirectory()) {
					
					bool isNeedAlert = false;

					object fileList = MimeMessage3.ListMessages(((Port2)port).GetPortId(), ((Port2)port).GetPendingFolder());

					for (int i = 0; i < ((TypedList<MimeMessage3>)fileList).CountItems(); i++) {
						bool isMove = false;

						object info = ((TypedList<MimeMessage3>)fileList).PeekAt(i);
						object timeStamp = (info as MimeMessage3).GetLastProcessResult();
						if(MimeMessage3.ParseProcessResultType((string) timeStamp) == 2) {
							string[] strlist = FileUtils.SplitByString(timeStamp as string, false, ";");
							
							if(strlist.Length > 2) {
								FlexibleDateTime rDateTime = FlexibleDateTime.TryParse(strlist[2]);
								rDateTime.SetHour(port.GetResendInterval());

								isMove = rDateTime.CompareValue(FlexibleDateTime.Create()) <= 0;
							}
						}

						if (isMove) {
							isNeedAlert = true;
							(info as MimeMessage3).AddProcessResult(((Port2)port).GetPortId(), 3);
							((MimeMessage3)info).SaveRaw(((Port2)port).GetSendFolder());

							if(FileUtils.FileExists(FileUtils.CombineRelativePath(port.GetPendingInfoFolder(), (info as MimeMessage3).GetMessageId()))) {
								FileUtils.DeleteDirectory(FileUtils.CombineRelativePath(port.GetPendingInfoFolder(), (info as MimeMessage3).GetMessageId()));
							}

							((RSBLogService)context.GetService("log.service")).LogError("The file " + (info as MimeMessage3).GetFileName() + " has exceeded its resend interval while waiting for an asynchronous MDN receipt and is being moved back to the outgoing directory to be resent.");

							if (!FileUtils.IsNullOrEmpty(port.GetInsituTestCase())) {
								object tt = ((MimeMessage3)info).GetProcessResults(3);
								int ttt = (tt==null) ? 1 : (((TypedList<string>)tt).CountItems() + 1);
								if(ttt >= port.GetResendMaxAttempts())
								{
									InSituTestRequestParser log1 = new InSituTestRequestParser(context, FileUtils.IsNullOrEmpty(context.GetInput("id")) ? "MelmeTro" : context.GetInput("id"), profile.Load(), port.GetInsituTestCase());
									log1.SendInstructionFile((EdiClient2)null, "Retries exhausted, moving file '" + ((MimeMessage3)info).GetSourcePath() + "' back to payload directory.", log1.GetSendInstruction().Value, false);

									FileUtils.CopyFileIfNewer(((MimeMessage3)info).GetSourcePath(), FileUtils.CombineRelativePath(profile.Load(), "payload"));

								}
							}

							try {
								RSBItem item = context.CreateItem();
								item.SetAttr("portid", ((Port2)port).GetPortId());
								item.SetAttr("messageId", ((MimeMessage3)info).GetMessageId());
								item.SetAttr("direction", "Send");
								item.SetAttr("filename", ((MimeMessage3)info).GetFileName());
								item.SetAttr("filepath", ((MimeMessage3)info).GetSourcePath());
								item.SetAttr("filesize", MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)((MimeMessage3)info).GetDataLength(), 108, 97));
								item.SetAttr("timestamp", "" + FlexibleDateTime.Create().FormatWith("yyyy-MM-dd'T'HH:mm:ss.fff") + "");
								item.SetAttr("etag", "");
								item.SetAttr("status", "Send Error");
								context.GetFeed(new MelmeTro.PortOps.SetTransactionLogs(), item);
							}
							catch (Exception e) {
								((RSBLogService)context.GetService("log.service")).LogError(e);
							}

						}
					}

					if (isNeedAlert && profile.NotifyByEmail()) {
						As2Connector.NotifyAdministrator(context, profile, "AS2 Failure: MDN Timeout.", "Some files have exceeded their resend interval while waiting for an asynchronous MDN receipt and is being moved back to the outgoing directory to be resent.");
					}
				}
				else {
					throw new RSBException("sendfile", "The pending files could not be moved: The directory was not found.");
				}
			}
			catch (Exception e) {
				((RSBLogService)context.GetService("log.service")).LogError(e);
			}

		}


		/// <summary>
		/// Check whether the file is processed or not.
		/// </summary>
		private bool CheckProcessed(MimeMessage3 info, AS2Port port) {
			
			object processed = info.GetHeaderValues("Processed");
			int counter = 0;
			int resendTimes = 0;

			if (processed is TypedList<string> && ((TypedList<string>)processed).CountItems() > 0) {
				for (int i = ((TypedList<string>)processed).CountItems() - 1; i >= 0; i--) {
					object log = (processed as TypedList<string>).PeekAt(i);

					int status = MimeMessage3.ParseProcessResultType((log as string));
					if(status == 3) { // ARF_STATUS_SEND_ERROR
						resendTimes++;
						counter=0;
					} else if(status == 1) { // ARF_STATUS_PENDING	
						counter++;
					}

					if (counter >= port.GetAutomationMaxAttempts() || resendTimes >= port.GetResendMaxAttempts()) {
						return false;
					}
				}
				object tt = (processed as TypedList<string>).Pop();
				if(MimeMessage3.ParseProcessResultType(tt as string)==1)
				{
					string[] parts = FileUtils.SplitByString(tt as string, false, ";");
					if (parts.Length > 2)
					{
						FlexibleDateTime rDateTime = FlexibleDateTime.TryParse(parts[2]);
						rDateTime.SetSecond(port.GetAutomationRetryInterval()*60);

						return rDateTime.CompareValue(FlexibleDateTime.Create()) <= 0;
					}
				}
			} else {
				return As2Connector.IsTimedOut(info.GetSourcePath(), port.GetSafeInterval());
			}

			return true;
		}
	}
}
