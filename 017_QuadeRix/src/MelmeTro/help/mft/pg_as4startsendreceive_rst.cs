/*
 * Serves a fixed help page on sending and receiving files over AS4. Exec optionally sets a
 * same-origin framing header through a wrapper from ContextFactory, then writes the page as one
 * HTML literal and two marker strings via PrintElement.WriteOutput. GetRootKeyWord names the page
 * as its own root, and ExecRSB forwards to HelpPageBase.ApplyContext. There are no instance
 * fields, so every call acts only on the context it receives.
 */
namespace MelmeTro.help.mft
{
    using QuadeRix;

    /// <summary>
    /// Internal, sealed page class joining HelpPageBase rendering with the IKeywordResolver members
    /// below.
    /// </summary>
    internal sealed class pg_as4startsendreceive_rst:HelpPageBase, IKeywordResolver
    {
        /// <summary>
        /// Passes three nulls and "*" to the base constructor and sets up nothing else.
        /// </summary>
        public pg_as4startsendreceive_rst()
            :
            base(null, null, null, "*")
        {
        }

        /// <summary>
        /// Sets the header, when allowed, before writing any HTML, keeping the HTTP order of
        /// headers before body.
        /// </summary>
        protected internal override void Exec(ScriptContext ctx)
        {
            // When CreateWrapper yields null, the && test stops at once: no header is set, Depth()
            // is not called, and the page is still written in full.
            IFileAccessor part = ContextFactory.CreateWrapper();
            // The frame header is sent only when Validity.Depth() is 1 or less.
            if (part != null && ctx.Format.Validity.Depth() <= 1)
            {
                // A response writer is created only when a header is to be set, and it is dropped
                // after that call.
                IDirectoryWriter h = part.CreateResponse();
                // Limits framing to pages of the same origin; browsers block embedding from any
                // other origin.
                h.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // Writes the Send and Receive Files page as one literal: relative stylesheet links,
            // the two-cell layout table holding the page text, and script tags that load shCore.js
            // before the XML, PowerShell and C# brushes, with help.js last. Relative paths resolve
            // against this page's URL.
            PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Send and Receive Files</h1>\r\n\r\n\r\n\r\n\r\r\n<p>After configuring your personal profile and a trading partner, you can begin to send and receive files securely over the Internet. The Send tab lists those files that are available to push to each partner. The Receive tab lists the files that have been pulled or sent by your partner. </p>\r\r\n\r\r\n<p>\r\r\n<h2>Send Documents and View Outgoing Documents</h2>\r\r\n</p>\r\r\n\r\r\n<p>On the Send tab you can select and send documents to your trading partners. After successfully sending documents to your trading  partners, you can configure the application so that files placed in the outgoing folder are sent automatically to this trading partner.</p>\r\r\n\r\r\n<p>The outgoing folder is highlighted on the Send tab. This folder is determined automatically when the trading partner profile is first created, but the location of this folder is configurable in the paid version of the application in the Partners -> Advanced section. </p>\r\r\n\r\r\n<p>When you first configure a new trading partner profile, you can use the Send selection to test the sending of new AS4 transmissions to your trading partner to make sure that your profiles are configured correctly and a connection can be established. To do this:\r\n<ol><li>Click Create Test Files to create a series of test files to be sent to the trading partner.</li><li>Select one of the newly created files and then click Send.</li></ol>\r\n\t\t\t\t</p>\r\r\n\r\r\n<p>After you have sent a file to your trading partner, you will see the status of the transmission above the table. If the transmission was successful,\r\n                the status will be displayed in green; otherwise, you will see an error message in red containing the details of the transmission. The table will also be updated\r\n                to include log files for the transmission. \r\n                </p>\r\r\n\r\r\n<p>Expand the entry for the sent file to view the log files associated with the transmission. Select the link for the file itself to download a copy of the file from the application.</p>\r\r\n\r\r\n<p>                </p>\r\r\n\r\r\n<p>If you are using the self-test profile, you will also receive the file that you just sent. Select the Receive tab to view\r\n                    the received file. \r\n\r\r\n<h2>View Received Messages</h2>\r\r\n</p>\r\r\n\r\r\n<p>On the Receive tab, you can view any incoming messages that have been received from the selected trading partner. You can expand the entry to display a list of the available logs for each transmission. </p>\r\r\n\r\r\n<p>\r\r\n<h2>Exchange Messages</h2>\r\r\n</p>\r\r\n\r\r\n<p>Files that you send and receive are handled independently.  Making sure that you are able to successfully send\r\n                files to your trading partner and that you are able to successfully receive files from your trading partner are two separate tasks. </p>\r\r\n\r\r\n<p></p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctx);
            // The two markers follow the page back to back, so this method writes nothing between
            // BEGIN and END.
            PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctx);
            PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctx);
        }

        /// <summary>
        /// Returns this page as its own root keyword, typed as HelpPageBase.
        /// </summary>
        public HelpPageBase GetRootKeyWord()
        {
            HelpPageBase lev = this;
            return (lev);
        }

        /// <summary>
        /// Forwards this page and the context to HelpPageBase.ApplyContext; it writes no HTML
        /// itself.
        /// </summary>
        public void ExecRSB(ScriptContext ctx)
        {
            HelpPageBase.ApplyContext(this, ctx);
        }
    }
}
