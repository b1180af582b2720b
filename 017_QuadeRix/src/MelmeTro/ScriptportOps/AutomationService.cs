using System;
using QuadeRix;
using MelmeTro;
namespace MelmeTro.ScriptportOps {

/// <summary>
/// Scheduled job for the script ports: runs the script on the files placed in the send folder
/// (automationsend) and on the receive schedule (automationreceive).
/// </summary>
public class AutomationService : RSBOperation {
   public string Info() {
      return "<rsb:info desc='Automatically transfer files.'></rsb:info>";
   }

   public void Exec(RSBContext context) {
      TypedList<Port2> ports = Port2.ListPorts(DbHelper.ReadDataPath(context), "Script");
      foreach (Port2 port in ports) {
         if (FileUtils.ParseBool(port.GetValue(ScriptSettings.AutomationSendKey), false)) {
            Run(context, port, new SendFile(), "*", "Unable to send files to [");
         }
         if (FileUtils.ParseBool(port.GetValue(ScriptSettings.AutomationReceiveKey), false)) {
            Run(context, port, new ReceiveFile(), null, "Unable to receive files from [");
         }
      }
   }

   // Each call is wrapped on its own, so a failure is logged and the remaining ports still run.
   private static void Run(RSBContext context, Port2 port, RSBOperation operation, string file, string failure) {
      try {
         RSBItem item = context.CreateItem();
         item.SetAttr("portId", port.GetPortId());
         item.SetAttr("isauto", "TRUE");
         if (file != null) {
            item.SetAttr("file", file);
         }
         context.Call(operation, item);
      } catch (Exception ex) {
         string message = FileUtils.ExceptionMessage(ex);
         if (ex is RSBException) {
            message = "[" + ConnectionEventSink2.ComposeErrorText((RSBException) ex, 35, 45) + "] " + message;
         }
         (context.GetService("log.service") as RSBLogService)
            .LogError(failure + port.GetPortId() + "]: " + message);
      }
   }
}
}
