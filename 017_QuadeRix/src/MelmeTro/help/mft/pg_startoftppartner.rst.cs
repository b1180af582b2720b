/*
 * Renders the OFTP trading-partner setup help page as fixed HTML into a script context. Exec
 * first, when conditions allow, asks for a response object and sets an X-Frame-Options header on
 * it. It then writes the page body, and finally a begin marker and an end marker, in that order.
 * GetRootKeyWord returns the page itself, and ExecRSB hands the page and context to
 * HelpPageBase.ApplyContext, so the base class does that work. The nested TransformState type only
 * groups data and carries no behaviour of its own.
 */
using System;
using System.IO;
using System.Web;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Net.Sockets;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.help.mft {
    /// <summary>
    /// Sealed and internal, so the page cannot be subclassed or reached outside its assembly; it is
    /// both a HelpPageBase and an IKeywordResolver.
    /// </summary>
    sealed internal class pg_startoftppartner_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
    {
        /// <summary>
        /// Mutable holder with three integer fields, a string and an ICryptoTransform. It has no
        /// methods, so keeping Offset, Position and Length consistent falls to whoever fills it.
        /// </summary>
        internal sealed class TransformState {
            internal int Length, Offset, Position;
            internal string Text;
            internal System.Security.Cryptography.ICryptoTransform Transform;
        }
        /// <summary>
        /// Passes three nulls and the string "*" to the base constructor; the page sets up no state
        /// of its own.
        /// </summary>
        public pg_startoftppartner_rst(): base(null, null, null, "*")
        {
        }
        /// <summary>
        /// Runs the page as an optional header step followed by three writes to ctxi, whose order
        /// fixes the order of the output.
        /// </summary>
        protected internal override void Exec(QuadeRix.ScriptContext ctxi)
        {
            // The wrapper may be null; in that case the header step is skipped and only the HTML
            // is written.
            QuadeRix.IFileAccessor fileAccessor = QuadeRix.ContextFactory.CreateWrapper();
            QuadeRix.IDirectoryWriter response;
            // Both tests must pass. For example, a depth of 2 skips the header even when a wrapper
            // is present, while the body below is written either way. Because && stops at the null
            // check, Depth() is only called when a wrapper exists.
            if (fileAccessor != null && ctxi.Format.Validity.Depth() <= 1)
            {
                response = fileAccessor.CreateResponse();
                // SAMEORIGIN tells browsers to show this page inside a frame only when the framing
                // page has the same origin.
                response.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // One fixed string holds the whole page: relative links to the help stylesheets, a
            // two-column layout table with a fixed-width left column, the partner setup text, and
            // the script includes. The relative paths resolve against the page's own URL, so
            // moving the page changes what they load.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Partner Setup</h1>\r\n\r\n\r\n\r\n\r\r\n<p>In order to establish communications with your OFTP trading partners, you'll need to establish a profile for them so incoming and outgoing messages can be routed properly. You can configure new trading partner profiles in the Partners section in the administration console. Click the cogwheel button on the drop-down menu where partners are listed to add or delete a trading partner. \r\n Select a partner type of OFTP to add a new OFTP trading partner.</p>\r\r\n\r\r\n<p>Just as with the personal profile, many of the settings are optional and in most cases you will only configure a handful of fields for each trading partner. The following fields are required and can be configured on the Settings tab:\r\n\r\n<ul><li>Host Configuration</li><li>Connection Info</li><li>Trading Partner Certificates</li><li>Routing Partner</li></ul>\r\n</p>\r\r\n\r\r\n<p>\r\r\n<h2>Host Configuration</h2>\r\r\n</p>\r\r\n\r\r\n<p>This section contains the basic connection information you will need to establish a connection to your partner. </p>\r\r\n\r\r\n<p>The Identifier and Password are the Odette credentials of your partner that you will need when authenticating to your trading partner (in OFTP passwords for both parties are exchanged). </p>\r\r\n\r\r\n<p>The Version setting is used to determine what version of OFTP is used when connecting to the server. </p>\r\r\n\r\r\n<p><i>Note</i>: Versions of OFTP prior to 2.0 are missing the features that introduce data security and authentication to OFTP. Use caution when communicating with partners using earlier versions of OFTP. </p>\r\r\n\r\r\n<p>The Remote Host and Port are used when establishing the network connection to the server. Select Use SSL/TLS if you are connecting over a secure connection to your partner. The default port for plain-text connections in OFTP is 3305 and for SSL connections it is 6619.</p>\r\r\n\r\r\n<p>\r\r\n<h2>Connection Info</h2>\r\r\n</p>\r\r\n\r\r\n<p>The Virtual File Format is used to tell the server how the data that you are sending is structured.  </p>\r\r\n\r\r\n<p>Use Encrypt Outgoing Data and Sign Outgoing Data in OFTP 2.0 to secure transmissions to your trading partners and authenticate your identity, respectively. </p>\r\r\n\r\r\n<p>Use the Compression setting to compress outgoing transmissions when they are packaged. For compressible data, this can reduce transmission times. </p>\r\r\n\r\r\n<p>Use the Request Signed Receipt option to request that the receipts that are returned by the server (EERPs\\NERPs) are signed to authenticate the identity of the server in the response.</p>\r\r\n\r\r\n<p>\r\r\n<h2>Trading Partner Certificates</h2>\r\r\n</p>\r\r\n\r\r\n<p>Finally, one or more digital certificates should be configured for each trading partner. Trading partners must provide the certificates required for communication with their servers. MelmeTro Connect accepts X.509 public key certificates (files with .cer, .der, or .pem extensions). </p>\r\r\n\r\r\n<p>In the Encryption Certificate menu, you can select an existing certificate from disk to use for both encryption and signature verification purposes. In the SSL Server Certificate menu, you can specify the SSL Server certificate to authenticate with when connecting to your partner's server.</p>\r\r\n\r\r\n<p>\r\r\n<h2>Routing</h2>\r\r\n</p>\r\r\n\r\r\n<p>In OFTP, messages are frequently routed from one Odette identifier to another. This is often the case when one larger entity acts in the capacity of a clearing house for other smaller entities. </p>\r\r\n\r\r\n<p>In this section, you can specify another configured OFTP port to act as the routing partner for the partner currently being configured. When transmitting documents with this port, a connection will be established through the currently selected Routing Partner using its Host Configuration and routed to the Odette Identifier configured at the top of this port configuration. </p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
            // The two marker strings are written back to back after the page body, with nothing
            // between them.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        }
        /// <summary>
        /// Declared with new, so it hides the base member rather than overriding it. A call through
        /// a HelpPageBase reference reaches the base version, not this one.
        /// </summary>
        public new QuadeRix.HelpPageBase GetRootKeyWord()
        {
            return ((QuadeRix.HelpPageBase)(this));
        }
        /// <summary>
        /// Hands this page and the context to the base class's ApplyContext and does nothing else.
        /// </summary>
        public void ExecRSB(QuadeRix.ScriptContext ctxi)
        {
            QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
        }
    }
}
