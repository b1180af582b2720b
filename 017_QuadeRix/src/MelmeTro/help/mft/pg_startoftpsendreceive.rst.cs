/*
 * Produces the OFTP send-and-receive help page as fixed HTML in a script context. Exec may first
 * create a response and set an X-Frame-Options header on it, then writes the body, then a begin
 * marker and an end marker. The page connects to the base help machinery through GetRootKeyWord,
 * which yields the page itself, and ExecRSB, which defers to HelpPageBase.ApplyContext. A static
 * helper separate from rendering tells the garbage collector to skip an object's finalizer.
 */
using System.Web;
using System.Security.Cryptography;
using System.Net.Sockets;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.help.mft {
    /// <summary>
    /// A sealed, internal help page type that also implements IKeywordResolver.
    /// </summary>
    sealed internal class pg_startoftpsendreceive_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
    {
        /// <summary>
        /// Calls GC.SuppressFinalize on target so the runtime will not run its finalizer. A null
        /// target throws ArgumentNullException, and an object without a finalizer is unaffected.
        /// </summary>
        internal static void ReleaseResource(object target, int key1, int key2) { System.GC.SuppressFinalize(target); }
        /// <summary>
        /// Hands the base constructor three nulls and "*", and adds nothing of its own.
        /// </summary>
        public pg_startoftpsendreceive_rst(): base(null, null, null, "*")
        {
        }
        /// <summary>
        /// The call order below fixes the output order: body first, then the two markers.
        /// </summary>
        protected internal override void Exec(QuadeRix.ScriptContext ctxi)
        {
            // When this returns null, header handling is skipped entirely, but the page body is
            // still written.
            QuadeRix.IFileAccessor fileAccessor = QuadeRix.ContextFactory.CreateWrapper();
            QuadeRix.IDirectoryWriter response;
            // && short-circuits, so Depth() runs only once a wrapper exists. With a wrapper and a
            // depth of 1 the header is set; with a depth of 2 it is not.
            if (fileAccessor != null && ctxi.Format.Validity.Depth() <= 1)
            {
                response = fileAccessor.CreateResponse();
                // SAMEORIGIN makes browsers refuse to render this page in a frame owned by a
                // different origin.
                response.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // The whole page is one literal: stylesheet links, a layout table whose left column
            // keeps at least 290 pixels, the send and receive instructions, and the script
            // includes at the end, after the content. The relative paths depend on where the page
            // is served from.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Send and Receive Files</h1>\r\n\r\n\r\n\r\n\r\r\n<p>After configuring your personal profile and a trading partner, you can begin to send and receive files securely over the Internet. The Send tab lists those files that are available to send to each partner. The Receive tab lists the files that have been received.  If you have not configured an OFTP partner, you can create a simple OFTP self-test profile as a reference using the same Odette credentials from your OFTP profile and using \"localhost\" as the Remote Host. </p>\r\r\n\r\r\n<p>Sending files and receiving files are two independent tasks that use different cryptography operations and rely on a different partner's server for connectivity. Outside of transmissions that you send to yourself, you will want to separately make sure that you are able to successfully send files to your trading partner and that you are able to successfully receive files from your trading partner.</p>\r\r\n\r\r\n<p>\r\r\n<h2>Send Documents and View Outgoing Documents</h2>\r\r\n</p>\r\r\n\r\r\n<p>On the Send tab, you can select and send documents to your trading partners. You can use the administration console to send documents or you can place outgoing files into the highlighted folder. This folder is determined automatically when the trading partner profile is first created, but the location of this folder is configurable in the paid version of the application in the Partners->Advanced section.</p>\r\r\n\r\r\n<p></p>\r\r\n\r\r\n<p>After you have configured and successfully sent documents to your trading partner through the administration console, you can configure the application so that outgoing files are sent automatically to this trading partner.</p>\r\r\n\r\r\n<p>When you first configure a new trading partner profile, you can use this selection to test the sending of new OFTP transmissions to your trading partner to make sure that your profiles are configured correctly and a connection can be established. To do this:\r\n<ol><li>Click the Create Test Files button to create a series of test files to be sent to the trading partner.</li><li>Select the check box beside one of the newly created files, and click the Send button to send the file.</li></ol></p>\r\r\n\r\r\n<p>After you have sent a file to your trading partner, you will see the status of the transmission above the table on the Receive tab. The table will also be updated to include log files that were generated for the transmission, whether successful or not. Each transmission can be expanded to show the generated log files. </p>\r\r\n\r\r\n<p><i>Note</i>: If you are using the test profile, you will also receive the file that you just sent. \r\n\r\r\n<h2>View Received Messages</h2>\r\r\n</p>\r\r\n\r\r\n<p>On the Receive tab, you can view any incoming messages that have been received from the selected trading partner. Any logs that are recorded for the transmission will be linked to the entry created for the file. You can expand the entry to display a list of the available logs for each transmission. Click the link for the file itself to download a copy of the file from the application.</p>\r\r\n\r\r\n<p>Ordinarily, your OFTP partners will initiate their own connections to your server. You can also configure your OFTP port so that when outgoing connections are established to your partner's OFTP server, the application checks to see if any files are available to be received. To enable this option, set the Ports->Advanced->Other Settings->Connect To Receive option to True. Files retrieved this way will also be logged in the Receive tab.</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
            // The two markers are written back to back after the body, so nothing appears between
            // them.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        }
        /// <summary>
        /// new hides the base member instead of overriding it. Through a HelpPageBase reference the
        /// base method runs instead of this one, which just returns the page.
        /// </summary>
        public new QuadeRix.HelpPageBase GetRootKeyWord()
        {
            return ((QuadeRix.HelpPageBase)(this));
        }
        /// <summary>
        /// Passes this page and the context on to HelpPageBase.ApplyContext without further work.
        /// </summary>
        public void ExecRSB(QuadeRix.ScriptContext ctxi)
        {
            QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
        }
    }
}
