/*
 * Serves a troubleshooting help page for inbound transfers that do not arrive. Exec first decides
 * whether to add a frame header, then writes one fixed HTML document, then writes two marker
 * strings. ExecRSB routes the resolver into the inherited ApplyContext with this page, and
 * GetRootKeyWord answers with the page itself. Unlike the keyword pages, this class has no static
 * helpers. Its constructor, Exec, GetRootKeyWord and ExecRSB make up the whole class.
 */
using System.Web;
using System.Data.OleDb;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.help.mft {
    ///<summary>
    ///<para>
    ///Troubleshooting why files aren't being delivered to you.
    ///</para>
    ///<para>
    /////help/mft/pg_recvprobs.rst
    ///</para>
    ///</summary>
    internal sealed class pg_recvprobs_rst : HelpPageBase, IKeywordResolver {
        /// <summary>
        /// Calls HelpPageBase with three nulls and "*", the same as the keyword help pages. All
        /// content comes from string constants, so nothing else is initialized.
        /// </summary>
        public pg_recvprobs_rst() : base(null, null, null, "*") {}
        /// <summary>
        /// The sequence is the same as in the other help pages: header decision first, so no page
        /// text precedes it, then the body, then the BEGIN and END marker strings. All of it is
        /// written through PrintElement.WriteOutput with the same ctxi, so the pieces appear in the
        /// response in that order.
        /// </summary>
        protected internal override void Exec(ScriptContext ctxi) {
            // CreateWrapper can yield null. The guard below checks for that before any response
            // object is requested, and a null result only removes the header.
            IFileAccessor fileAccessor = ContextFactory.CreateWrapper();
            // The header is set only when a wrapper exists and ctxi.Format.Validity.Depth() is at most 1.
            // For larger values it is skipped, and the page body is still emitted unchanged.
            if (fileAccessor != null && ctxi.Format.Validity.Depth() <= 1) {
                // Reached only when the accessor exists and the depth check passes. Otherwise no
                // response object is created here at all.
                IDirectoryWriter response = fileAccessor.CreateResponse();
                // The header is added ahead of the body writes. Browsers that honor SAMEORIGIN
                // allow the page in a frame only when the framing page shares its origin.
                response.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // The sections run backward from the furthest stage a transfer can reach. First, a
            // profile was matched: read the per-transmission .err and .log files. Next, no profile
            // was matched: check the daily error logs, often an AS2 identifier that differs even
            // only in letter case. Then, the request was received but not recognized: check the
            // access logs, often a URL not ending in ReceiveFile.rsb. Last, the request never
            // reached the server: check firewall and network. The opening paragraph tells readers
            // to work backward, so keep this order. The link pg_logs.rst resolves within
            // /help/mft/, and ../lib/help.js resolves to /help/lib/help.js.
            PrintElement.WriteOutput(new PrintElement(
                "\r\n" +
                "\r\n" +
                "<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n" +
                "<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n" +
                "<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n" +
                "<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n" +
                "\r\n" +
                "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n" +
                "  <tr id=\"whcontent\"> \r\n" +
                "        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n" +
                "      <div id='whsizer' style='width:280px;'>\r\n" +
                "            \r\n" +
                "      </div>\r\n" +
                "    </td>\r\n" +
                "        \r\n" +
                "    <td > \r\n" +
                "      <div id=whiframe>        \r\n" +
                "                <div id=\"wrapper\">\r\n" +
                "          <div id=\"content\">\r\n" +
                "            <h1> Problems When Receiving</h1>\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\r\n" +
                "<p>If your trading partner is sending files, but you are not receiving them, you can use the resources in this chapter to identify the cause and resolve the issue.</p>\r\r\n" +
                "\r\r\n" +
                "<p>When incoming transmissions are not received, the best approach is to begin by checking the different logs in the application to determine how far the request made it and check for any error messages. Since more log files will be generated the farther along the transmission got, you will want to check for logs from that particular trading partner in the application and work your way backward:\r\n" +
                "\r\n" +
                "\r\r\n" +
                "<h2>Incoming Request Was Received and a Matching Profile Was Found</h2>\r\r\n" +
                "</p>\r\r\n" +
                "\r\r\n" +
                "<p>A set of log files for the transmission is displayed in the Ports -> Receive section of MelmeTro Connect. Beside each attempted incoming file, you will see a Status column; failed receive attempts will display an error status in red. You can expand the entry to see the list of available log files for the transmission. The .err log file will contain the error message that was encountered; a .log file will contain the same information with more details. </p>\r\r\n" +
                "\r\r\n" +
                "<p>Usually, transmissions that make it this far and fail are the result of certificate configuration errors - either your trading partner is not using the correct certificate for you, or you do not have the right certificate for your trading partner.</p>\r\r\n" +
                "\r\r\n" +
                "<p>\r\r\n" +
                "<h2>Incoming Request Was Received, but No Matching Profile Was Found</h2>\r\r\n" +
                "</p>\r\r\n" +
                "\r\r\n" +
                "<p>You will find a matching error message in the application's general error logs, which contain daily error logs and access logs for MelmeTro Connect. If an error was encountered by the application, it will be logged into a daily error log. You can view application logs on the Status page. </p>\r\r\n" +
                "\r\r\n" +
                "<p>Most frequently, this kind of error occurs because either the AS2 identifier of the trading partner in the partner profile is mismatched against the value they are sending from, or your partner is sending to an AS2 identifier that does not match the value configured in the Profile section of the application. AS2 identifiers are case sensitive, so a mistake in the proper casing would produce this problem.</p>\r\r\n" +
                "\r\r\n" +
                "<p>\r\r\n" +
                "<h2>Incoming Request Was Received by the Server, but Was Not Recognizable</h2>\r\r\n" +
                "</p>\r\r\n" +
                "\r\r\n" +
                "<p>You will see an entry for the request in the server's access log. You can view server access logs on the Status page.</p>\r\r\n" +
                "\r\r\n" +
                "<p>If you are hosting MelmeTro Connect on the stand-alone Web server provided with the application on Windows, you can record additional server logs by right-clicking on the icon in the system tray and specifying the path to a log file in the Server Options menu. </p>\r\r\n" +
                "\r\r\n" +
                "<p>If you are hosting MelmeTro Connect in IIS, you can check the IIS access logs. In your access logs, you will see the IP address of incoming requests to the application, the resource that was requested, and the server status in the response.</p>\r\r\n" +
                "\r\r\n" +
                "<p>Most frequently, requests that make it this far and are not accepted by the application are directed to the wrong resource - for example, if your trading partner's request does not end in ReceiveFile.rsb, they will be directed to your login page rather than your receiving page.\r\n" +
                "\r\r\n" +
                "<h2>Request is Not Being Routed to Your Server</h2>\r\r\n" +
                "</p>\r\r\n" +
                "\r\r\n" +
                "<p>If the request is not being routed to your server, none of the above <a href=\"pg_logs.rst\">Logs</a> will contain any information. At this point, if you have a firewall enabled, you may wish to look for incoming traffic from your trading partner on your firewall, and if you are using any IP filtering on your firewall, make sure you are allowing traffic from your partner's IP address. A network sniffer may also prove useful in detecting any incoming traffic from your trading partner. If you see no activity on your network, make sure that the URL you have provided is accessible outside of your network. If you are able to access the URL that you have provided to your trading partners with a browser from outside of the local network, your trading partners should also be able to connect. </p>\r\r\n" +
                "\r\r\n" +
                "<p>It will also help to see the full error message that your trading partner is getting, since this can provide some clues as to what point in the transmission the connection is failing. While the level of detail provided in the error message will depend on your trading partner's solution, the error message often contains enough information to tell you what step the problem is failing at.\r\n" +
                "\r\r\n" +
                "<h2>Next Steps</h2>\r\r\n" +
                "</p>\r\r\n" +
                "\r\r\n" +
                "<p>If it is not clear from the error message(s) what is happening, please open a new forum question or email our support team at support@vendor.example with the details that you were able to gather.\r\n" +
                "</p>\r\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\n" +
                "              </p>\r\n" +
                "              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n" +
                "            </div>\r\n" +
                "          </div>\r\n" +
                "                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n" +
                "      </div>\r\n" +
                "    </td>\r\n" +
                "  </tr></table>\r\n" +
                "\r\n" +
                "<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n" +
                "<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n" +
                "<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n" +
                "<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n" +
                "<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n" +
                "  \r\n" +
                "\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\n", false, false), ctxi);
            // <!-- BEGIN CONTENT -->
            PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
            // <!-- END CONTENT -->
            PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        }
        /// <summary>
        /// Returns this instance unchanged. The page is its own root keyword and no other page is
        /// consulted.
        /// </summary>
        public HelpPageBase GetRootKeyWord() {
            HelpPageBase root = this;
            return root;
        }        
        /// <summary>
        /// This is the script-engine entry point. It hands this page and the context to the
        /// inherited ApplyContext, which is expected to reach Exec. Keep the signature the same as the sibling
        /// pages, because the resolver interface dispatches through it.
        /// </summary>
        public void ExecRSB(ScriptContext ctxi) {
            // Hands over this very instance, so ApplyContext operates on the page object the
            // resolver invoked rather than on a copy.
            ApplyContext(this, ctxi);
        }
    }
}
