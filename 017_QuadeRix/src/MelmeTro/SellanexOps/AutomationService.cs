using System;
using MelmeTro;
using MelmeTro.BeldeVio;
using QuadeRix;

namespace MelmeTro.SellanexOps {
    /// <summary>Sends the waiting files of every ARIS port whose automation is enabled.</summary>
    public class AutomationService : RSBOperation {

        public string Info() {
            return "<rsb:info desc='Automatically transfer files.'></rsb:info>";
        }

        public void Exec(RSBContext ctx) {
            TypedList<Port2> ports = Port2.ListPorts(DbHelper.ReadDataPath(ctx), "ARIS");
            foreach (Port2 port in ports) {
                if (FileUtils.ParseBool(port.GetValue("automationenabled"), false)) {
                    try {
                        RSBItem item = ctx.CreateItem();
                        item.SetAttr("portId", port.GetPortId());
                        item.SetAttr("isauto", "TRUE");
                        item.SetAttr("file", "*");
                        ctx.Call(new SendFile(), item);
                    } catch (Exception e) {
                        String msg = FileUtils.ExceptionMessage(e);
                        if (e is RSBException) msg = "[" + ((RSBException) e).GetCode() + "] " + msg;
                        ((RSBLogService)ctx.GetService("log.service")).LogError("Unable to send files to [" + port.GetPortId() + "]: " + msg);
                    }
                }
            }
        }
    }
}
