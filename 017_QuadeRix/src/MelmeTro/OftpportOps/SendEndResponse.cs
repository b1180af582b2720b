/*
 * Sends an OFTP end response to a remote partner as a scripted operation, and Exec hands the
 * context straight to the inherited Run. InitializeVariables copies the nine response inputs from
 * the context into private fields and rejects an empty originator or destination. ExecuteOperation
 * reads only those fields, so it relies on InitializeVariables having run first on the same
 * instance. It then configures the client for the originator/destination pair, logs on and passes
 * the whole response to Client.ConfigureFullSession.
 */
using System;

namespace MelmeTro.OftpportOps
{
    public class SendEndResponse : QuadeRix.OftpOpBase, RSBOperation
    {
        /// <summary>
        /// Each response field starts as empty text, or 0 for the reason code, until
        /// InitializeVariables overwrites it from the context inputs.
        /// </summary>
        private string mVirtualfilename = "";
        private string mVirtualfiledate = "";
        private string mDestination = "";
        private string mOriginator = "";
        private string mCreator = "";
        private int mReasoncode = 0;
        private string mReasontext = "";
        private string mFilehash = "";
        private string mSignature = "";

        public SendEndResponse()
        {
            PartnerName = "sendEndResponse";
            AuxName = "SendEndResponse";
        }

        /// <summary>
        /// Returns the operation description as one concatenated XML string: the firewall inputs,
        /// the nine response inputs read in InitializeVariables and the log output.
        /// </summary>
        public string Info()
        {
            return ("<rsb:info desc='Send Response Message from the MelmeTro server to the remote OFTP server.'>" +

                       QuadeRix.OftpConstants.OftpNamespaceXml +

                      "<input name='firewall_server' desc='IP Address or host name of the firewall.' source='firewall_host' />" +
                      "<input name='firewall_port' desc='Port number of the firewall.' source='firewall_port' />" +
                      "<input name='firewall_user' desc='User ID used to authenticate with the firewall.' source='firewall_user' />" +
                      "<input name='firewall_password' desc='Password used to authenticate with the firewall.' source='firewall_password' />" +
                      "<input name='firewall_type' desc='The type of the firewall.' values='NONE,TUNNEL,SOCKS4,SOCKS5' source='firewall_type' default='NONE'/>" +

                       "<input name=virtualfilename desc='OFTP virtual file name of response.'/>" +
                       "<input name=virtualfiledate desc='OFTP virtual file time stamp of response.'/>" +
                       "<input name=destination     desc='Destination of response.'/>" +
                       "<input name=originator      desc='Originator of response.'/>" +
                       "<input name=creator         desc='Response message creator.'/>" +
                       "<input name=reasoncode      desc='Response reason code.'/>" +
                       "<input name=reasontext      desc='The text to describe reason code.'/>" +
                       "<input name=filehash        desc='File hash value of transferred file.'/>" +
                       "<input name=signature       desc='Signature text of transferred file.'/>" +
                      "<output name=log# desc='The server log for the OFTP session.' />" +

                    "</rsb:info>");

        }

        /// <summary>
        /// Entry point for the operation interface; all the work happens in the inherited Run,
        /// which receives the context unchanged.
        /// </summary>
        public void Exec(RSBContext ctx)
        {
            Run(ctx);
        }

        protected internal override void InitializeVariables(RSBContext ctx)
        {
            base.InitializeVariables(ctx);

            mVirtualfilename = ctx.GetInput("virtualfilename");
            mVirtualfiledate = ctx.GetInput("virtualfiledate");
            mDestination = ctx.GetInput("destination");
            mOriginator = ctx.GetInput("originator");
            mCreator = ctx.GetInput("creator");
            // The reason code is the only numeric input, and 0 is handed to the parser as its
            // fallback value.
            mReasoncode = QuadeRix.FileUtils.ParseIntOrDefault(ctx.GetInput("reasoncode"), 0);
            mReasontext = ctx.GetInput("reasontext");
            mFilehash = ctx.GetInput("filehash");
            mSignature = ctx.GetInput("signature");

            // This check runs only after every input has been copied, and it covers only
            // originator and destination. Any other field may stay empty and is passed on as it
            // is. Both are needed because ExecuteOperation builds the client from exactly this
            // pair.
            if (QuadeRix.FileUtils.IsNullOrEmpty(mOriginator) || QuadeRix.FileUtils.IsNullOrEmpty(mDestination))
            {
                Fail(2, "Destination and originator can not be empty.");
            }
        }

        protected internal override void ExecuteOperation()
        {
            // The three stages run in a fixed order, and each stage passes its failure to Fail
            // with its own code. Client setup uses 2, the same code as the empty
            // originator/destination check; logon uses 3 and session setup uses 8.
            try
            {
                ConfigureClient(mOriginator, mDestination);
            }
            catch (Exception ex)
            {
                Fail(2, QuadeRix.FileUtils.ExceptionMessage(ex));
            }

            try
            {
                LogOn();
            }
            catch (RSBException ex)
            {
                Fail(3, QuadeRix.FileUtils.ExceptionMessage(ex));
            }

            try
            {
                // Arguments follow the order of the inputs declared in Info, with the destination
                // before the originator, unlike ConfigureClient above.
                Client.ConfigureFullSession(mVirtualfilename, mVirtualfiledate, mDestination, mOriginator, mCreator, mReasoncode, mReasontext, mFilehash, mSignature);
            }
            catch (Exception e)
            {
                Fail(8, QuadeRix.FileUtils.ExceptionMessage(e));
            }
        }

        protected internal override void ForwardReceivedFiles()
        {
            base.ForwardReceivedFiles();
        }

        internal static void D<T0, T1>(T0 response, T1 cookie, int key1, int key2) where T0 : class where T1 : class
        {
            (response as System.Web.HttpResponse).SetCookie(cookie as System.Web.HttpCookie);
        }

        /// <summary>The bytes in Base64 (the feed guid of a hash); the last two arguments are not used.</summary>
        internal static string EncodeData(byte[] data, char key1, int key2)
        {
            return System.Convert.ToBase64String(data);
        }
    }
}
