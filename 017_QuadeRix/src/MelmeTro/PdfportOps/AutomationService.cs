/*
 * Starts an automatic transfer for each PDF port whose automationenabled value parses as true,
 * with a missing value counting as false. For each such port it calls SendFile with portId,
 * isauto=TRUE and file=*. A failure on one port is logged as an error and the loop moves to the
 * next port, and an RSBException message gets a composed bracketed prefix.
 */
using System;
using QuadeRix;
using MelmeTro;
using MelmeTro.BeldeVio;
namespace MelmeTro.PdfportOps {

public class AutomationService : RSBOperation {
   public string Info() {
      return "<rsb:info desc='Automatically transfer files.'></rsb:info>";
   }

   public void Exec(RSBContext context) {
      string pppp = DbHelper.ReadDataPath(context);   
      object ports =Port2.ListPorts(pppp,"PDF");
      foreach (Port2 pup in (ports as TypedList<Port2>)) {
         if (FileUtils.ParseBool(pup.GetValue("automationenabled"), false)) {
            try {
            RSBItem item = context.CreateItem();
            item.SetAttr("portId", pup.GetPortId());
            item.SetAttr("isauto", "TRUE");
            item.SetAttr("file", "*");
            context.Call(new SendFile(),item);
            } catch (Exception ex) {
               var fex = FileUtils.ExceptionMessage(ex);
               if (ex is RSBException) {
                  fex = "["+ConnectionEventSink2.ComposeErrorText((RSBException) ex,35,45)+"] "+fex; 
               }
               (context.GetService("log.service") as RSBLogService)
                  .LogError("Unable to send files to [" + pup.GetPortId() +"]: "+ fex);
            }
         }           
      }      
   }	
}


//===================================================================================
}
