/*
 * Serves one fixed help page on setting up an AS4 trading partner. Exec first asks ContextFactory
 * for a wrapper and, when one exists and the depth check passes, sets an X-Frame-Options header on
 * a response it creates from that wrapper. It then writes the whole page as one HTML literal,
 * followed by two marker strings, all through PrintElement.WriteOutput with the same
 * ScriptContext. GetRootKeyWord and ExecRSB make up the IKeywordResolver side: the first reports
 * the page itself as root, and the second hands the page and context to HelpPageBase.ApplyContext.
 * The class declares no fields, so each call works only from the context passed in.
 */
namespace MelmeTro.help.mft
{
    using System;
    using QuadeRix;

    /// <summary>
    /// Sealed and internal, so only code in this assembly creates it. It plugs into HelpPageBase
    /// through the Exec override and into IKeywordResolver through the two public methods at the
    /// end.
    /// </summary>
    internal sealed class pg_as4startpartner_rst:HelpPageBase, IKeywordResolver
    {
        internal static long MixValue(int key1, int key2) { return System.Environment.TickCount; }
        /// <summary>
        /// Passes three null arguments and "*" to the base constructor. The page holds no state of
        /// its own, so the body is empty.
        /// </summary>
        public pg_as4startpartner_rst()
            :
            base(null, null, null, "*")
        {
        }

        /// <summary>
        /// Runs in two phases: an optional header step, then output. The header step runs before
        /// any HTML is written, which matches the HTTP order of headers ahead of the body.
        /// </summary>
        protected internal override void Exec(ScriptContext ctx)
        {
            // CreateWrapper may return null, as the check below allows for. With no wrapper there
            // is no response to add a header to, so the page is still written but without
            // X-Frame-Options. For example, when part is null and Depth() would return 0, the
            // header is still skipped, because && stops at the null test and Depth() is never
            // called.
            IFileAccessor part = ContextFactory.CreateWrapper();
            // The header is added only when a wrapper exists and Validity.Depth() returns 1 or less. For
            // any larger value the body goes out unprotected against framing, so changing the
            // bound changes which responses carry the header.
            if (part != null && ctx.Format.Validity.Depth() <= 1)
            {
                // The writer returned by CreateResponse is used only for this one header and is
                // not kept after the block.
                IDirectoryWriter h = part.CreateResponse();
                // With SAMEORIGIN, browsers render this page inside a frame only when the framing
                // page has the same origin, so pages from other origins cannot embed it.
                h.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // Writes the entire page as a single literal: stylesheet links, then a two-column
            // layout table whose left cell holds an empty sizer div and whose right cell holds the
            // Partner Setup text, then script tags. Every href and src is relative, so each
            // resolves against the URL this page is served from; ../lib/tree.css, for example,
            // points one folder above the page's own. The scripts list shCore.js before the XML,
            // PowerShell and C# brush files, with help.js last, and browsers run them in that
            // order.
            PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Partner Setup</h1>\r\n\r\n\r\n\r\n\r\r\n<p>\t\t\t\tTypically, trading partners will provide the specific settings required to connect to their AS4 endpoints. In MelmeTro Connect you use these settings to configure an AS4 port for that partner. You can configure new trading partner profiles in the Partners section in the administration console. Click the cogwheel button on the drop-down menu where partners are listed to add or delete a trading partner. \r\n In the resulting dialog, select AS4 in the Port Type menu and enter a unique identifier for the port.\r\n\t\t\t</p>\r\r\n\r\r\n<p>\t\r\n          To work with an existing port, select the port in the menu. \r\nAdditional port configuration can be configured through the Settings tab.  Just as with the personal profile, many of the settings are optional, and in most cases you will only configure a handful of fields for each trading partner: \r\n\r\n<ul><li>Identifier</li><li>Partner URL</li><li>Connection Info</li><li>Receipt</li><li>Trading Partner Certificates</li><li>Business Agreement Details</li><li>Automation Settings</li></ul>\r\n</p>\r\r\n\r\r\n<p>\r\r\n<h2>Identifier</h2>\r\r\n</p>\r\r\n\r\r\n<p>Your trading partner will provide you with an Identifier, one part of their profile. This is the name that is used to identify your partner's organization in an AS4 transmission, just like your Identifier identifies your organization.</p>\r\r\n\r\r\n<p>When you send outgoing requests to your trading partner, the Identifier is used in the header of the request to indicate the recipient.</p>\r\r\n\r\r\n<p><i>Note</i>: This value is case sensitive, so when configuring new trading partners, be sure to check the capitalization is correct.\r\n</p>\r\r\n\r\r\n<p>\r\r\n<h2>Partner URL</h2>\r\r\n</p>\r\r\n\r\r\n<p>The Partner URL is where your trading partner receives AS4 transmissions. This value must be unique for each trading partner. </p>\r\r\n\r\r\n<p>When receiving a URL from your trading partner, test your partner's URL using a Web browser to quickly determine if the address is accessible. This is a good way to see if there are any network issues to be resolved before connectivity can take place.</p>\r\r\n\r\r\n<p>In some cases your trading partner may send you more than one URL if they provide separate URLs for pushing AS4 transmissions, pulling AS4 transmissions, and returning asynchronous MDN receipts. If this is the case, the additional URLs can be configured in the Advanced tab. </p>\r\r\n\r\r\n<p> \r\n\r\r\n<h2>Connection Info</h2>\r\r\n</p>\r\r\n\r\r\n<p>By default messages that are transmitted over AS4 are signed and encrypted to ensure that both confidentiality and authentication aspects of the protocol are met. It is recommended that you do not adjust these values unless the connection to your partner provides other mechanisms for connection security and authentication. </p>\r\r\n\r\r\n<p>The Message Partition Channel is used to specify a channel where communications will take place in the AS4 session, in much the same way that a remote folder in a secure FTP connection can specify a partner that will receive the files.</p>\r\r\n\r\r\n<p>\r\r\n<h2>Receipt</h2>\r\r\n</p>\r\r\n\r\r\n<p>Requesting a receipt fulfills the nonrepudiation goal of AS4, and it is not recommended that you disable the option to request a receipt for transmissions. Synchronous delivery of receipts is the default option for AS4 messages that are pushed to your partner, and the receipt will be returned in the response to the transmission. Asynchronous receipts may be requested for larger transmissions where it may not be feasible to leave the network connection alive for the receipt to be returned. </p>\r\r\n\r\r\n<p>\r\r\n<h2>Trading Partner Certificates</h2>\r\r\n</p>\r\r\n\r\r\n<p>Configure one or more digital certificates for each trading partner. Each trading partner will provide the certificates required for communication with his or her servers. MelmeTro Connect accepts X.509 public key certificates (files with .cer, .der, or .pem extensions). </p>\r\r\n\r\r\n<p>If your trading partner provides you with one certificate, simply configure it in the Encryption Certificate field, and it will be used for all purposes. Otherwise, check with your trading partner to see which purpose each certificate is used for. Often, if your partner has acquired a certificate from a commercial certificate authority, your partner will provide you with all the certificates in the certificate chain, in addition to the public key certificate. In this case it is only necessary to configure the leaf certificate (the last one issued in the chain).</p>\r\r\n\r\r\n<p>In the Verification Certificate menu, you can specify an additional certificate to be used only for verifying signatures.</p>\r\r\n\r\r\n<p>\r\r\n<h2>Business Agreement Details</h2>\r\r\n</p>\r\r\n\r\r\n<p>In the Business Agreement Details, additional headers can be sent with the transferred document to provide additional details specific to the transmission being sent. For values that will remain consistent across each document that you transmit, provide the values to be sent with your AS4 transmissions in the field here.</p>\r\r\n\r\r\n<p>Additionally, Business Agreement Details specific to each document transferred can be conveyed. When incoming files are detected in .eml message format, transmission details that are specified in the headers of the document will be set for that specific message. For example, an .eml containing the following contents:</p>\r\r\n\r\r\n<p><br/><pre>Agreement: Hasenpfeffer\r\nFilename: test.txt\r\n\r\nThis is a test.</pre> </p>\r\r\n\r\r\n<p>A value of \"Hasenpfeffer\" will be set for the Agreement on that transmission, overriding the port configuration, if present. </p>\r\r\n\r\r\n<p>\r\r\n<h2>Automation Settings</h2>\r\r\n</p>\r\r\n\r\r\n<p>AS4 supports both the Push and Pull of AS4 messages. </p>\r\r\n\r\r\n<p>When the \"Send files placed in the send directory using Push requests\" option is checked, files that are detected in the Send directory for the port will be sent to this partner via Push requests to their URL.</p>\r\r\n\r\r\n<p>When the \"Receive files from this partner using Pull requests\" option is checked, the application will issue Pull requests to the partner's URL at the interval defined by the Pull Interval in minutes. \r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctx);
            // The BEGIN and END markers are written after the page literal and next to each other,
            // so this method emits nothing between them. Each goes out through its own WriteOutput
            // call, with the same context and flag values as the page.
            PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctx);
            PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctx);
        }

        /// <summary>
        /// Returns this same instance, typed as HelpPageBase. The page is its own root keyword, so
        /// resolving the root from here never leads to another object.
        /// </summary>
        public HelpPageBase GetRootKeyWord()
        {
            HelpPageBase lev = this;
            return (lev);
        }

        /// <summary>
        /// Fills the other IKeywordResolver member by passing this page and the context to
        /// HelpPageBase.ApplyContext. Unlike Exec, it writes no HTML and sets no header itself.
        /// </summary>
        public void ExecRSB(ScriptContext ctx)
        {
            HelpPageBase.ApplyContext(this, ctx);
        }
    }
}
