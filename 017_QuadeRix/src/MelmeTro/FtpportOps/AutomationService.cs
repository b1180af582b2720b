namespace MelmeTro.FtpportOps
{
    using QuadeRix;

    /// <summary>
    /// AutomationService transfers files.
    /// </summary>
    public class AutomationService : RSBOperation
    {
        public string Info()
        {
            return "<rsb:info desc='Automatically transfer files.'>" +
                    "</rsb:info>";
        }

        public void Exec(RSBContext context)
        {
            RSBLogService logService;
            string portType = DbHelper.ReadDataPath(context);
            object connections = Port2.ListPorts(portType as string, "FTP");

            foreach (Port2 connection in connections as TypedList<Port2>)
            {
                if (FileUtils.ParseBool(connection.GetValue("automationupload"), false))
                {
                    try
                    {
                        RSBItem request = (RSBItem)context.CreateItem();
                        request.SetAttr("portId", connection.GetPortId());
                        request.SetAttr("isauto", "TRUE");
                        request.SetAttr("file", "*");
                        context.Call((RSBOperation)new SendFile(), request);
                    }
                    catch (System.Exception e)
                    {
                        string message = FileUtils.ExceptionMessage(e);
                        if (e is MelmeTro.RSBException)
                            message = "[" + ConnectionEventSink2.ComposeErrorText<RSBException>((RSBException)e, 457, 455) + "] " + message;

                        logService = (RSBLogService)context.GetService("log.service");
                        logService.LogError("Unable to send files to [" + connection.GetPortId() + "]: " + message);
                    }
                }
                if (FileUtils.ParseBool(connection.GetValue("automationdownload"), false))
                {
                    try
                    {
                        RSBItem request = (RSBItem)context.CreateItem();
                        request.SetAttr("portId", connection.GetPortId());
                        request.SetAttr("isauto", "TRUE");
                        context.Call((RSBOperation)new DownloadFile(), request);
                    }
                    catch (System.Exception e)
                    {
                        string message = FileUtils.ExceptionMessage(e);
                        if (e is MelmeTro.RSBException)
                            message = "[" + ConnectionEventSink2.ComposeErrorText<RSBException>((RSBException)e, 274, 284) + "] " + message;

                        logService = (RSBLogService)context.GetService("log.service");
                        logService.LogError("Unable to download files from [" + connection.GetPortId() + "]: " + message);
                    }
                }
            }
        }
    }
}
