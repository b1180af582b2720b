/*
 * Runs the automatic SFTP transfers for the ports that Port2.ListPorts returns for the data path.
 * For each port, Exec calls a SendFile operation when the port's automationupload setting is true
 * and a DownloadFile operation when automationdownload is true, passing the port ID and an isauto
 * flag. Each call has its own try/catch, so a failure in one port or direction is logged and the
 * loop moves on to the rest.
 */
using System;
using System.Collections;
using QuadeRix;
using MelmeTro;

namespace MelmeTro.SftpportOps {
    public class AutomationService : RSBOperation {
        public string Info() {
            return "<rsb:info desc='Automatically transfer files.'></rsb:info>";
        }

        public void Exec(RSBContext context) {
            String dataPath=DbHelper.ReadDataPath(context);
            object ports=Port2.ListPorts(dataPath as string, "SFTP");
            IEnumerator portEnumerator=(IEnumerator)(object)MySqlKeys.GetItemEnumerator<System.Collections.ArrayList>(ports as TypedList<Port2>, 844, 796);
            try
            {
                while (portEnumerator.MoveNext())
                {
                    Port2 port=(Port2)portEnumerator.Current;
                    // ParseBool is given false as the default, so a port transfers only when its
                    // flag is explicitly true.
                    if(FileUtils.ParseBool(port.GetValue("automationupload"), false))
                        {
                        try
                        {
                            var item=context.CreateItem();
                            (item as RSBItem).SetAttr("portId", port.GetPortId());
                            (item as RSBItem).SetAttr("isauto", "TRUE");
                            (item as RSBItem).SetAttr("file", "*");
                            // The upload item carries portId, isauto TRUE and file "*"; the
                            // download item below carries no file attribute.
                            context.Call((RSBOperation)new SendFile(), (RSBItem)item);
                        }
                        catch(Exception ex)
                        {
                            string message=FileUtils.ExceptionMessage(ex);
                            // An RSBException gets the text from ComposeErrorText, in square
                            // brackets, placed before its message.
                            if(ex is RSBException)
                                {
                                message=MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("[", ConnectionEventSink2.ComposeErrorText<RSBException>((RSBException)ex, 729, 727), "] ", message, 'ʏ', 683);
                            }

                            ((RSBLogService)context.GetService("log.service")).LogError(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("Unable to send files to [", port.GetPortId(), "]: ", message, '̣', 775));
                        }
                    }

                    if(FileUtils.ParseBool(port.GetValue("automationdownload"), false))
                        {
                        try
                        {
                            var item=context.CreateItem();
                            (item as RSBItem).SetAttr("portId", port.GetPortId());
                            (item as RSBItem).SetAttr("isauto", "TRUE");
                            context.Call((RSBOperation)new DownloadFile(), (RSBItem)item);
                        }
                        catch(Exception ex)
                        {
                            string message=FileUtils.ExceptionMessage(ex);
                            if(ex is RSBException)
                                {
                                message=MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("[", ConnectionEventSink2.ComposeErrorText<RSBException>((RSBException)ex, 84, 90), "] ", message, 'ķ', 275);
                            }

                            ((RSBLogService)context.GetService("log.service")).LogError(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("Unable to download files from [", port.GetPortId(), "]: ", message, 'ċ', 303));
                        }
                    }
                }
            }
            finally
            {
                // Runs even when the loop throws outside the per-call handlers, and disposes the
                // enumerator only if it implements IDisposable.
                IDisposable disposable=portEnumerator as IDisposable;
                if(disposable != null)
                    {
                    disposable.Dispose();
                }
            }
        }
    }
}
