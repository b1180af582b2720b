namespace MelmeTro.SftpportOps
{
    using QuadeRix;

    /// <summary>
    /// TestConnectionPort performs a test connection.
    /// </summary>
    public class TestConnection : SftpOperationBase, RSBOperation
    {
        string privateThumbprint = null;

        public string Info()
        {
            return "<rsb:info desc='Test the connection to remote SFTP server.'>" +
                        "<input name=portid desc='Port ID' required=true />" +
                        "<output name='ErrorMessage' description='If an error occurred, this will contain the error message.'/>" +
                    "</rsb:info>";
        }

        public void Exec(RSBContext context)
        {
            try
            {
                RunWithContext(context);
            }
            catch (System.Exception e)
            {
                context.SetOutput("ErrorMessage", FileUtils.ExceptionMessage(e));
                context.SetOutput("Thumbprint", this.privateThumbprint);

                context.PushItem();

                RSBLogService logService = (RSBLogService)context.GetService("log.service");
                if (logService != null)
                    logService.LogError(e);
            }
        }

        protected override internal void RunOperation()
        {
            if (!this.Client.IsConnected())
                this.Connect();
        }

        protected override internal void TransferFiles()
        {
            this.Disconnect();
            this.CloseLogFile();
        }

        protected override internal void LogMessage(string portid)
        {
        }

        public override void NotifyBinaryData(byte[] rsbRequest, string thumbPrint, string request, bool[] msgResponse)
        {
            base.NotifyBinaryData(rsbRequest, thumbPrint, request, msgResponse);

            if (msgResponse[0] == false)
            {
                this.privateThumbprint = thumbPrint;
            }
        }
    }
}
