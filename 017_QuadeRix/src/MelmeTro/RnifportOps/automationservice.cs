/*
 * Triggers a send on every RNIF port that has automation enabled, building one request item per
 * port. Failures are caught per port, so one port's error is logged and the loop moves on to the
 * next port.
 */
using System;
using System.Collections;

namespace MelmeTro.RnifportOps
{
    public class AutomationService : RSBOperation
    {
        public void Exec(RSBContext context)
        {
            // The data path result is cast to string, so ReadDataPath must return a string at run
            // time; the port list is likewise cast to TypedList of Port2.
            IEnumerable enumerable = QuadeRix.DbHelper.ReadDataPath(context);
            QuadeRix.TypedList<QuadeRix.Port2> ports =
                (QuadeRix.TypedList<QuadeRix.Port2>)QuadeRix.Port2.ListPorts((string)enumerable, "RNIF");
            foreach (QuadeRix.Port2 port in ports)
            {
                // The automationenabled value is parsed with false as the fallback.
                bool flag = QuadeRix.FileUtils.ParseBool(port.GetValue("automationenabled"), false);
                if (flag)
                {
                    try
                    {
                        // The item asks SendFile for an automatic run over all files of this port,
                        // marked by isauto TRUE and file *.
                        object obj = context.CreateItem();
                        (obj as RSBItem).SetAttr("portId", port.GetPortId());
                        (obj as RSBItem).SetAttr("isauto", "TRUE");
                        (obj as RSBItem).SetAttr("file", "*");
                        context.Call(new SendFile(), (RSBItem)obj);
                    }
                    catch (Exception ex)
                    {
                        string message = QuadeRix.FileUtils.ExceptionMessage(ex);
                        // Only RSBException errors get the bracketed prefix from ComposeErrorText
                        // ahead of the message text.
                        bool flag2 = ex is RSBException;
                        if (flag2)
                        {
                            message = "[" + QuadeRix.ConnectionEventSink2.ComposeErrorText((RSBException)ex, 197, 203) + "] " +
                                         message;
                        }
                        ((RSBLogService)context.GetService("log.service")).LogError(
                            string.Concat("Unable to send files to [", port.GetPortId(), "]: ", message));
                    }
                }
            }
        }

        public string Info()
        {
            return "<rsb:info desc='Automatically transfer files.'></rsb:info>";
        }
    }
}
