using System;
using QuadeRix;
using MelmeTro;
namespace MelmeTro.As4portOps {

/// <summary>
/// Scheduled job that sends the files waiting in the send folder of each AS4 port whose
/// automation is enabled.
/// </summary>
public class AutomationService : RSBOperation {
   public string Info() {
      return "<rsb:info desc='Automatically transfer files.'></rsb:info>";
   }

   public void Exec(RSBContext context) {
      TypedList<Port2> ports = Port2.ListPorts(DbHelper.ReadDataPath(context), "AS4");
      foreach (Port2 port in ports) {
         if (FileUtils.ParseBool(port.GetValue("automationenabled"), false)) {
            // A failure on one port is logged and the remaining ports still run.
            try {
               RSBItem item = context.CreateItem();
               item.SetAttr("portId", port.GetPortId());
               item.SetAttr("isauto", "TRUE");
               item.SetAttr("file", "*");
               context.Call(new SendFile(), item);
            } catch (Exception ex) {
               string message = FileUtils.ExceptionMessage(ex);
               if (ex is RSBException) {
                  message = "[" + ConnectionEventSink2.ComposeErrorText((RSBException) ex, 35, 45) + "] " + message;
               }
               (context.GetService("log.service") as RSBLogService)
                  .LogError("Unable to send files to [" + port.GetPortId() + "]: " + message);
            }
         }
      }
   }
}
}
