/*
 * Writes the OFTP personal-profile help page, covering Odette credentials and server settings, as
 * fixed HTML into a script context. Exec runs three steps in order: an optional X-Frame-Options
 * header, the page body, then a pair of content markers. A static helper reads a socket option
 * directly from a Socket and has no part in the page output.
 */
using System.Web;
using System.Security.Cryptography;
using System.Net.Sockets;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.help.mft {
    /// <summary>
    /// Cannot be derived from; it combines the HelpPageBase page type with the IKeywordResolver
    /// interface.
    /// </summary>
    sealed internal class pg_startoftpprofile_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
    {
        /// <summary>
        /// The base constructor gets three null arguments and "*"; nothing else is initialised.
        /// </summary>
        public pg_startoftpprofile_rst(): base(null, null, null, "*")
        {
        }
        protected internal override void Exec(QuadeRix.ScriptContext ctxi)
        {
            // A null wrapper means no response object is created, and the page is written without
            // the header.
            QuadeRix.IFileAccessor fileAccessor = QuadeRix.ContextFactory.CreateWrapper();
            QuadeRix.IDirectoryWriter response;
            // The header is set only when a wrapper exists and Depth() reports 1 or less, negative
            // values included. A depth of 3, say, leaves the header off.
            if (fileAccessor != null && ctxi.Format.Validity.Depth() <= 1)
            {
                response = fileAccessor.CreateResponse();
                // SAMEORIGIN lets browsers frame the page only from the same origin.
                response.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // Relative stylesheet and script paths in this markup resolve from the page's URL:
            // help.css sits two levels up, and the rest sit one level up under lib.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Personal Profile Configuration</h1>\r\n\r\n\r\n\r\n\r\r\n<p>If you are using MelmeTro Connect for OFTP transfers, you will want to configure an OFTP profile for yourself. This will contain both the details used to configure your OFTP identity for your trading partners and for the configuration of your own OFTP2 server. </p>\r\r\n\r\r\n<p>The OFTP Profile tab shows the important configuration settings of your OFTP profile and OFTP server. To get started, you will need to specify the following:\r\n\r\n<ul><li>Odette Credentials\r\n  </li><li>Server Settings</li></ul>\r\n</p>\r\r\n\r\r\n<p>\r\r\n<h2>Odette Credentials</h2>\r\r\n</p>\r\r\n\r\r\n<p>The Odette Identifier and Password are issued in conjunction with one another. You can either generate your own values here, or you can register a profile with Odette thorough their OSCAR service (http://oscar.odette.org). These credentials will be associated with your identity in Odette transactions. </p>\r\r\n\r\r\n<p>\r\r\n<h2>Server Settings</h2>\r\r\n</p>\r\r\n\r\r\n<p>The Data Decryption Certificate is used in OFTP 2.0 to decrypt incoming transmissions from your partners and sign outgoing messages to them. MelmeTro Connect uses a private key certificate in PKCS#12 format (a .pfx or .p12 file) and requires that a Certificate Password be provided for the certificate. You can use the Create Certificate button to generate your own certificate here or you can obtain a certificate through Odette through their Odette CA (https://www.odette.org/services/odette-ca). </p>\r\r\n\r\r\n<p>If you plan to receive incoming OFTP transfers from your trading partner, you'll need to specify a Port that you will receive incoming connections on. The default port for OFTP communications over SSL is 6619 (for plain-text connections, it is 3305). </p>\r\r\n\r\r\n<p>Set the Use SSL\\TLS checkbox to configure the OFTP server so that it requires SSL connections from connecting applications. If this is done, you will need to configure the SSL Private Key Certificate to a certificate in .pfx file format and the Certificate Password to the certificate's corresponding password to use for hosting SSL communications. </p>\r\r\n\r\r\n<p></p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
            // The begin and end markers follow the body directly and enclose no content.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        }
        /// <summary>
        /// Uses new, so the method hides the base member. Only callers holding this exact type see
        /// this version, which returns the page itself.
        /// </summary>
        public new QuadeRix.HelpPageBase GetRootKeyWord()
        {
            return ((QuadeRix.HelpPageBase)(this));
        }
        /// <summary>
        /// All work is delegated to HelpPageBase.ApplyContext with this page and the context.
        /// </summary>
        public void ExecRSB(QuadeRix.ScriptContext ctxi)
        {
            QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
        }

        /// <summary>
        /// Returns socket.GetSocketOption(level, name) as a boxed object. A null socket throws
        /// NullReferenceException, and an option the socket does not support raises
        /// SocketException.
        /// </summary>
        internal static object ReadSocketOption(System.Net.Sockets.Socket socket, System.Net.Sockets.SocketOptionLevel level, System.Net.Sockets.SocketOptionName name, int key1, int key2)
        {
            return socket.GetSocketOption(level, name);
        }
    }
}
