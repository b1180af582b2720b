/*
 * Writes the AS2 trading-partner setup help page into a script context as fixed HTML, covering the
 * partner's AS2 identifier, partner URL and certificates. Exec follows a set order: an optional
 * header step, then the page body, then a begin marker and an end marker. The header step needs
 * both a file-access wrapper and a shallow enough Validity depth. GetRootKeyWord returns the page
 * as a HelpPageBase, and ExecRSB passes the page and context to HelpPageBase.ApplyContext. The
 * class has no fields, so nothing is kept between calls, and every Exec writes the same HTML.
 */
using System;
using System.Web;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Net.Sockets;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.help.mft {
    /// <summary>
    /// Sealed and internal. As both a HelpPageBase and an IKeywordResolver, it can be handled
    /// through either type.
    /// </summary>
    sealed internal class pg_startpartner_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
    {
        /// <summary>
        /// Calls the base constructor with three nulls and "*"; the page has no fields to
        /// initialise.
        /// </summary>
        public pg_startpartner_rst(): base(null, null, null, "*")
        {
        }
        /// <summary>
        /// Everything written goes to the caller's ctxi. An exception from any write stops the
        /// later ones, so a failure in the body write leaves the markers unwritten.
        /// </summary>
        protected internal override void Exec(QuadeRix.ScriptContext ctxi)
        {
            // A null wrapper is allowed; it only turns off the header step.
            QuadeRix.IFileAccessor fileAccessor = QuadeRix.ContextFactory.CreateWrapper();
            // Assigned only inside the if block below, which is also the only place it is used.
            QuadeRix.IDirectoryWriter response;
            // With a wrapper, a depth of 0 or 1 sets the header and a depth of 2 or more skips it.
            // && ensures Depth() is only called when the wrapper is non-null.
            if (fileAccessor != null && ctxi.Format.Validity.Depth() <= 1)
            {
                response = fileAccessor.CreateResponse();
                // SAMEORIGIN is the X-Frame-Options value that allows the page to be framed only
                // by pages of the same origin.
                response.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // The literal carries the entire page. It holds relative links to help.css two levels
            // up and to the tree and syntax-highlighter styles under ../lib. It also holds a
            // layout table whose left cell has a 290-pixel minimum width around a 280-pixel sizer,
            // the AS2 setup text, and script includes placed after the content. Serving the page
            // at a different URL depth changes where these relative paths point.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Partner Setup</h1>\r\n\r\n\r\n\r\n\r\r\n<p>\t\t\t\tTypically, trading partners will provide the specific settings required to connect to their AS2 endpoints. In MelmeTro Connect, you use these settings to configure an AS2 port for that partner. You can configure new trading partner profiles in the Partners section in the administration console. Click the cogwheel button on the drop-down menu where partners are listed to add or delete a trading partner. \r\n In the resulting dialog, select AS2 in the Port Type menu and enter a unique identifier for the port.\r\n\t\t\t</p>\r\r\n\r\r\n<p>\t\r\n          To work with an existing port, select the port in the menu. \r\nAdditional port configuration can be configured through the Settings tab.  Just as with the personal profile, many of the settings are optional, and in most cases you will only configure a handful of fields for each trading partner: \r\n\r\n<ul><li>AS2 Identifier</li><li>Partner URL</li><li>Trading Partner Certificates</li></ul>\r\n</p>\r\r\n\r\r\n<p>\r\r\n<h2>AS2 Identifier</h2>\r\r\n</p>\r\r\n\r\r\n<p>Your trading partner will provide you with an AS2 Identifier, one part of an AS2 profile. This is the name that is used to identify your partner's organization in an AS2 transmission, just like your AS2 Identifier identifies your organization.</p>\r\r\n\r\r\n<p>When you send outgoing requests to your trading partner, the AS2 Identifier is used in the header of the request to indicate the recipient.</p>\r\r\n\r\r\n<p>The AS2 Identifier of the self-test profile is \"TestAS2\", which is the same value that was configured in the personal profile.  When outgoing requests are sent to this trading partner, a header in the request will indicate that the transmission is for \"TestAS2\". If you have changed the value of the AS2 Identifier in the wish to configure a new self-test profile, provide the same AS2 Identifier that you configured in the Profile->Settings section.\r\n</p>\r\r\n\r\r\n<p><i>Note</i>: This value is case sensitive, so when configuring new trading partners, be sure to check the capitalization is correct.\r\n</p>\r\r\n\r\r\n<p>\r\r\n<h2>Partner URL</h2>\r\r\n</p>\r\r\n\r\r\n<p>The Partner URL is where your trading partner receives AS2 transmissions. This value must be unique for each trading partner. </p>\r\r\n\r\r\n<p>When receiving a URL from your trading partner, test your partner's URL using a Web browser to quickly determine if the address is accessible. This is a good way to see if there are any network issues to be resolved before connectivity can take place.\r\n</p>\r\r\n\r\r\n<p>The self-test URL is nearly identical to your Receiving URL from the Profile selection.  The self-test URL is \"http://localhost:8001/pub/Receive.rsb\" and conforms to the URL scheme that you saw as the Receiving URL in your personal profile. Localhost is a loopback address that translates to the local machine, so you can use it in place of your public domain or IP address but only for requests that originate on the machine.\r\n            </p>\r\r\n\r\r\n<p>            In place of localhost, you can also use the public domain from the Profile -> Settings -> Public Domain field to reach the Receiving URL. This will route the request outside of your local network, and you can use this to check your network configuration settings to make sure the request can reach the application through your firewall.\r\n\t\t\t\t\t</p>\r\r\n\r\r\n<p>When receiving a URL from your trading partner, use a Web browser to test your partner's URL to quickly determine if the address is accessible. This\r\n\t\t\t\t\tis a good way to see if there are any network issues to be resolved before connectivity can take place.\r\n\t\t\t\t\t</p>\r\r\n\r\r\n<p>In some cases, your trading partner may send you more than one URL, a Receiving URL and a URL for receiving asynchronous MDNs. If this is the case, you only need \r\n\t\t\t\t\tto configure the Receiving URL; if a separate URL is needed to return MDNs to, it will be sent in the AS2 transmission and MelmeTro Connect will read it from there.\r\n          </p>\r\r\n\r\r\n<p> \r\n            <i>Note</i>: Even after you have changed your personal profile settings, the receiving URL for the application will not change unless you change the server to use a different port.\r\n\r\n\r\n\r\n</p>\r\r\n\r\r\n<p>\r\r\n<h2>Trading Partner Certificates</h2>\r\r\n</p>\r\r\n\r\r\n<p>Configure one or more digital certificates for each trading partner. Each trading partner will provide the certificates required for communication with his or her servers. MelmeTro Connect accepts X.509 public key certificates (files with .cer, .der, or .pem extensions). </p>\r\r\n\r\r\n<p>If your trading partner provides you with one certificate, simply configure it in the Encryption Certificate field, and it will be used for all purposes. Otherwise, check with your trading partner to see which purpose each certificate is used for. Often, if your partner has acquired a certificate from a commercial certificate authority, your partner will provide you with all the certificates in the certificate chain, in addition to the public key certificate. In this case, it is only necessary to configure the leaf certificate (the last one issued in the chain).</p>\r\r\n\r\r\n<p>In the Verification Certificate menu, you can specify an additional certificate to be used only for verifying signatures.</p>\r\r\n\r\r\n<p>There is only one certificate configured in the test profile, a \"test.cer\" file provided with the application, which corresponds to the \"test.pfx\" certificate that was configured in the personal profile. If you are reconfiguring your self-test profile and you used the certificate creation utility to create a certificate for your personal profile, select the public key certificate (.cer file) that was generated alongside your private key in the Encryption Certificate property.\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
            // Written after the body, so the begin marker follows all page markup.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
            // Closes the marker pair immediately, so the span between the two markers holds no
            // content.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        }
        /// <summary>
        /// Hides the base member with new rather than overriding it, so which version runs depends
        /// on the static type of the reference. This version returns the page cast to HelpPageBase.
        /// </summary>
        public new QuadeRix.HelpPageBase GetRootKeyWord()
        {
            return ((QuadeRix.HelpPageBase)(this));
        }
        /// <summary>
        /// Forwards to the static HelpPageBase.ApplyContext with this page and the given context;
        /// any work on the context happens there.
        /// </summary>
        public void ExecRSB(QuadeRix.ScriptContext ctxi)
        {
            QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
        }
    }
}
