/*
 * Sends files automatically for every X12 and EDIFACT port that has automation enabled. For each
 * such port it calls SendFile with the wildcard "*" and the automatic flag set. A failure on one
 * port is logged and does not stop the others.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using QuadeRix;

namespace MelmeTro.EdiOps
{
    public class AutomationService : RSBOperation
    {
        public string Info()
        {
            return "<rsb:info desc='Automatically transfer files.'>" +
                "</rsb:info>";
        }

        public void Exec(RSBContext context)
        {
            // The X12 ports are processed before the EDIFACT ports, in two separate passes.
            PullAll(context, "X12");
            PullAll(context, "EDIFACT");
        }

        private void PullAll(RSBContext context, string portType)
        {
            string dataPath = DbHelper.ReadDataPath(context);
            // Every port of the given type is loaded from the data path that the context reads.
            TypedList<Port2> ports = Port2.ListPorts(dataPath, portType) as TypedList<Port2>;
            IEnumerator portSettingss = ports.GetEnumerator();
            try
            {
                while (portSettingss.MoveNext())
                {
                    Port2 port = (Port2)portSettingss.Current;

                    // A missing or unparsable automationenabled value counts as false, so the port
                    // is skipped.
                    if (FileUtils.ParseBool(port.GetValue("automationenabled"), false))
                    {
                        try
                        {
                            RSBItem item = context.CreateItem();
                            item.SetAttr("portId", port.GetPortId());
                            // The "TRUE" flag marks the call as automatic, and "*" asks SendFile
                            // to take all files.
                            item.SetAttr("isauto", "TRUE");
                            item.SetAttr("file", "*");

                            context.Call(new PortOps.SendFile(), item);
                        }
                        catch (Exception ex)
                        {
                            string msgData = FileUtils.ExceptionMessage(ex);
                            // For RSBException the composed error text is put in brackets before
                            // the plain message. Example: "[<composed>] <message>".
                            if (ex is RSBException)
                            {
                                msgData = "[" + ConnectionEventSink2.ComposeErrorText((RSBException)ex) + "] " + msgData;
                            }
                            ((RSBLogService)context.GetService("log.service")).LogError("Unable to send files to [" + port.GetPortId() + "]: " + msgData);
                        }
                    }
                }
            }
            finally
            {
                // The enumerator is disposed only if it implements IDisposable, and this runs even
                // when an exception escapes the loop.
                IDisposable ID = portSettingss as IDisposable;
                if (ID != null)
                {
                    ID.Dispose();
                }
            }
        }
    }
}
