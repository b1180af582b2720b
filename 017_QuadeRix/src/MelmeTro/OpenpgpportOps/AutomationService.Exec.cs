using System;
using MelmeTro;
using MelmeTro.BeldeVio;
using QuadeRix;

namespace MelmeTro.OpenpgpportOps {
    /// <summary>Sends the waiting files of every OpenPGP port whose automation is enabled.</summary>
    public partial class AutomationService : RSBOperation {

        public string Info() {
            return "<rsb:info desc='Automatically transfer files.'></rsb:info>";
        }

        public void Exec(RSBContext ctx) {
            TypedList<Port2> ports = Port2.ListPorts(DbHelper.ReadDataPath(ctx), "OpenPGP");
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
