using System;
using QuadeRix;
using MelmeTro;

namespace MelmeTro.S3portOps
{
	/// <summary>
	/// Scheduled job that runs an upload and then a download for each S3 port that has the matching
	/// automation flag set.
	/// </summary>
	public class AutomationService : RSBOperation
	{
		public string Info()
		{
			return "<rsb:info desc='Automatically transfer files.'>" + "</rsb:info>";
		}
		
		public void Exec(RSBContext context)
		{
			
			TypedList<Port2> portProfileList = Port2.ListPorts(DbHelper.ReadDataPath(context),"S3");
			
			foreach(Port2 pP in portProfileList)
			{
				if(FileUtils.ParseBool(((Port2)pP).GetValue("automationupload"), false))
				{
					// Each transfer is wrapped on its own, so a failure is logged and the
					// remaining ports and directions still run.
					try
					{
						RSBItem item1 = context.CreateItem();
						((RSBItem)item1).SetAttr("portId", ((Port2)pP).GetPortId());
						((RSBItem)item1).SetAttr("isauto", "TRUE");
						((RSBItem)item1).SetAttr("file", "*");
						
						// "*" selects everything in the send folder, and "isauto" applies the
						// profile's automation checks and retry limits.
						context.Call(new SendFile(),item1);
					}
					catch(Exception ex)
					{
						string strMessage = FileUtils.ExceptionMessage(ex);
						// For RSBException, the composed error text is put in brackets in front of
						// the message so the log keeps the error detail.
						if(ex is RSBException)
						{
							strMessage = "[" + ConnectionEventSink2.ComposeErrorText((RSBException)ex) + "] " + strMessage;
						}
						((RSBLogService)context.GetService("log.service")).LogError("Unable to send files to [" + ((Port2)pP).GetPortId() + "]: " + strMessage);
					}
					
				}
				if(FileUtils.ParseBool(((Port2)pP).GetValue("automationdownload"), false))
				{
					try
					{
						RSBItem item1 = context.CreateItem();
						((RSBItem)item1).SetAttr("portId", ((Port2)pP).GetPortId());
						((RSBItem)item1).SetAttr("isauto", "TRUE");
						context.Call(new DownloadFile(),item1);
					}
					catch(Exception ex)
					{
						string strMessage = FileUtils.ExceptionMessage(ex);
						if(ex is RSBException)
						{
							strMessage = "[" + ConnectionEventSink2.ComposeErrorText((RSBException)ex) + "] " + strMessage;
						}
						((RSBLogService)context.GetService("log.service")).LogError("Unable to download files from [" + ((Port2)pP).GetPortId() + "]: " + strMessage);
					}
				}
			}
		}

		internal static unsafe IntPtr GetPvBuffer(nsoftware.Sys.Internal.Public.SecBuffer buffer, int key1, int key2)
		{
			return (IntPtr)buffer.pvBuffer;
		}
	}
}
