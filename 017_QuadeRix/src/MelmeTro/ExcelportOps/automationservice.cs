/*
 * Starts automated sending for each port listed under the data path for the Excel type whose
 * automationenabled setting parses true. For each such port it calls SendFile with file "*" and
 * isauto set. Failures are caught and logged per port, so one port's error does not stop the
 * remaining ports.
 */
using System;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.ExcelportOps
{
	public class AutomationService : RSBOperation
	{
		public string Info() => "<rsb:info desc='Automatically transfer files.'></rsb:info>";
		public void Exec(RSBContext context)
		{
			string input = DbHelper.ReadDataPath(context);
			object portListObj = Port2.ListPorts(input, ConfigKeys.ExcelType);
			foreach(Port2 port in (portListObj as QuadeRix.TypedList<Port2>) )
			{
				if (FileUtils.ParseBool(port.GetValue("automationenabled"), false) )
				{
					try
					{
						object item = context.CreateItem();
						(item as RSBItem).SetAttr("portId", port.GetPortId());
						(item as RSBItem).SetAttr("isauto", "TRUE");
						(item as RSBItem).SetAttr("file", "*");
						context.Call(new SendFile(), item as RSBItem);
					}
					catch (Exception e)
					{
						string msg = FileUtils.ExceptionMessage(e as Exception);
						// An RSBException gets a bracketed prefix built from the exception, placed
						// before the plain message text.
						if (e is RSBException )
              				msg = "[" + ConnectionEventSink2.ComposeErrorText<RSBException>((RSBException)e, 451, 461) + "] " + msg as string;
						RSBLogService log = (RSBLogService)context.GetService("log.service");
						(log as RSBLogService).LogError("Unable to send files to [" + port.GetPortId() + "]: " + msg as string);
					}
				}
			}
		}
	}
}
