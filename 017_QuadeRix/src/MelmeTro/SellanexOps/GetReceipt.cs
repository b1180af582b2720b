using QuadeRix;

namespace MelmeTro.SellanexOps
{
	/// <summary>
	/// Asks ARIS how far the loads of a port's pending uploads are (SendFile keeps each load code
	/// in the PendingInfo folder under the message id): a load reported done ("Success") is filed
	/// as sent, one still in process stays pending, any other status sends the file back to the
	/// Send folder as failed. One item a pending upload.
	/// </summary>
	public class GetReceipt : PortOperationBase, RSBOperation
	{
		public override string Info()
		{
			return "<rsb:info desc='Get receipt from ARIS.'><input name=PortId      desc='Port ID' required=true /><output name='Messageid'   desc='The message id for the transfer.' /><output name='Result'      desc='The result for the transfer.' /></rsb:info>";
		}

		public void Exec(RSBContext context)
		{
			Execute(context);
		}

		protected internal override void ExecuteCore()
		{
			TypedList<MimeMessage3> pending = MimeMessage3.ListMessages(PortId, Port.GetPendingFolder());
			for (int i = 0; i < pending.CountItems(); i++)
			{
				MimeMessage3 message = pending.PeekAt(i);
				string info = FileUtils.CombineRelativePath(Port.GetPendingInfoFolder(), message.GetMessageId());
				if (!FileUtils.FileExists(info))
				{
					continue;
				}
				string status = ElaborationStatus.FetchStatus(LogWriter, FileUtils.ReadAllText(info).Trim(), "GLOBAL");
				WriteLog("The current status of " + message.GetFileName() + " is: " + status);
				int result = 1;
				if (FileUtils.EqualsIgnoreCase(status, "Success"))
				{
					result = 2;
					message.AddProcessResult(PortId, 0);
					message.SaveRaw(FileUtils.CombineRelativePath(Port.GetSentSubfolder(), message.GetMessageId()));
					message.SaveWithOptions(Port.GetSentFolder(), false, false);
				}
				else if (!FileUtils.EqualsIgnoreCase(status, "Process"))
				{
					result = 3;
					message.AddProcessResult(PortId, 1);
					message.SaveRaw(Port.GetSendFolder());
				}
				if (result != 1)
				{
					FileUtils.DeleteDirectory(info);
					WriteTransactionLog(message, result);
				}
				Context.SetOutput("result", FileUtils.IntToString(result));
				Context.SetOutput("messageid", message.GetMessageId());
				Context.PushItem();
			}
		}
	}
}
