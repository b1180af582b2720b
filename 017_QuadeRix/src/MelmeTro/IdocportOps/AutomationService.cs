/*
 * Transfers files automatically. Exec loads the IDOC ports found under the data path. For each
 * port whose automationenabled setting parses as true, it calls SendFile with that port's id,
 * isauto set to TRUE and file set to the wildcard *.
 */
using System;
using MelmeTro;
using MelmeTro.BeldeVio;
using MelmeTro.RnifportOps;
using QuadeRix;

namespace MelmeTro.IdocportOps {
    public class AutomationService : RSBOperation {

        public string Info() {
            return "<rsb:info desc='Automatically transfer files.'></rsb:info>";
        }


        public void Exec(RSBContext ctx) {
            string name = DbHelper.ReadDataPath(ctx);
            TypedList<Port2> ports = Port2.ListPorts(name, "IDOC");
            foreach (Port2 npkg in ports){
                if (FileUtils.ParseBool(npkg.GetValue("automationenabled") , false)) {
                    try {
                        RSBItem item1 = (RSBItem)ctx.CreateItem();
                        item1.SetAttr("portId", (npkg.GetPortId()));
                        item1.SetAttr("isauto", "TRUE");
                        item1.SetAttr("file", "*");
                        ctx.Call(new SendFile(), item1);
                    } catch (Exception e) {
                        // A failure is logged per port and the loop continues, so one failing port
                        // does not stop sends for the others; for an RSBException the message is
                        // prefixed with its code in brackets.
                        String msg = FileUtils.ExceptionMessage(e);
                        if (e is RSBException) msg = "[" +((RSBException) e).GetCode() +"] "+msg;
                        ((RSBLogService)ctx.GetService("log.service")).LogError("Unable to send files to [" + npkg.GetPortId() + "]: "+ msg);
                    }
                }
            }

        }

        internal sealed class ExecutionState {
            internal bool AutomationFlag;

            internal Adler32Checksum Connection;
        }
    }
}
