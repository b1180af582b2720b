/*
 * Runs one automation pass over every SCP port found under the data path. For each port, SendFile
 * is called when automationupload parses true, and DownloadFile when automationdownload does. Both
 * flags default to false when missing or unparsable. Each call gets a new item with the port id
 * and isauto=TRUE. An exception from one port and direction is written to the log service and the
 * loop continues, so one failing port does not block the others.
 */
using System;
using System.Data;
using MelmeTro;
using MelmeTro.PortOps;
using QuadeRix;

namespace MelmeTro.ScpportOps
{
	public class AutomationService : RSBOperation
	{
		public string Info()
		{
			return "<rsb:info desc='Automatically transfer files.'></rsb:info>";
		}

		public void Exec(RSBContext c)
		{
			string dataPath = DbHelper.ReadDataPath(c);

			TypedList<Port2> ports = Port2.ListPorts(dataPath, "SCP");
				
			foreach (Port2 row in ports)
			{
				if (FileUtils.ParseBool(row.GetValue("automationupload"), false))
				{
					try
					{
						RSBItem item = c.CreateItem();
							
						item.SetAttr("portId", row.GetPortId());
						item.SetAttr("isauto", "TRUE");
						// The upload passes "*" as the file; the download item below carries no
						// file attribute.
						item.SetAttr("file", "*");

						c.Call(new SendFile(), item);
					}
					catch (Exception ex)
					{
						string description = FileUtils.ExceptionMessage(ex);

						// For an RSBException, the bracketed text from ComposeErrorText is put
						// before the message; other exceptions log only their message.
						if (ex is RSBException)
							description = "[" + ConnectionEventSink2.ComposeErrorText((RSBException)ex, 261, 267) + "] " + description;

						((RSBLogService)c.GetService("log.service")).LogError("Unable to send files to [" + row.GetPortId() + "]: " + description);
					}
				}

				if (FileUtils.ParseBool(row.GetValue("automationdownload"), false))
				{
					try
					{
						RSBItem item = c.CreateItem();

						item.SetAttr("portId", row.GetPortId());
						item.SetAttr("isauto", "TRUE");
												
						c.Call(new DownloadFile(), item);
					}
					catch (Exception ex)
					{
						string description = FileUtils.ExceptionMessage(ex);

						if (ex is RSBException)
							description = "[" + ConnectionEventSink2.ComposeErrorText((RSBException)ex, 308, 314) + "] " + description;

						((RSBLogService)c.GetService("log.service")).LogError("Unable to download files from [" + row.GetPortId() + "]: " + description);
					}
				}
			}
		}
	}
}
