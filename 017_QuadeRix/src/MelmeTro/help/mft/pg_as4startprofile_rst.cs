/*
 * Serves a fixed help page on configuring the local AS4 profile. Its flow matches the partner page
 * beside it: Exec may set a frame header through a wrapper from ContextFactory, then writes one
 * HTML literal and two marker strings through PrintElement.WriteOutput. The IKeywordResolver
 * members report the page as its own root and forward to HelpPageBase.ApplyContext. No instance
 * fields exist, so behaviour depends only on the ScriptContext given to each call.
 */
namespace MelmeTro.help.mft
{
    using QuadeRix;

    /// <summary>
    /// Internal and sealed. It gets its rendering hook from HelpPageBase and its keyword members
    /// from IKeywordResolver.
    /// </summary>
    internal sealed class pg_as4startprofile_rst:HelpPageBase, IKeywordResolver
    {
        /// <summary>
        /// Hands three nulls and "*" to HelpPageBase. Nothing else is initialised, since the class
        /// keeps no state.
        /// </summary>
        public pg_as4startprofile_rst()
            :
            base(null, null, null, "*")
        {
        }

        /// <summary>
        /// Does the header step before any output, because response headers precede body text in
        /// HTTP.
        /// </summary>
        protected internal override void Exec(ScriptContext ctx)
        {
            // A null wrapper skips the header entirely but not the page. The && test checks part
            // first, so when part is null Depth() is never evaluated.
            IFileAccessor part = ContextFactory.CreateWrapper();
            // The header is applied only while Validity.Depth() is at most 1; above that the response
            // carries no framing restriction.
            if (part != null && ctx.Format.Validity.Depth() <= 1)
            {
                // The response writer lives only inside this block and serves only the single
                // SetHeader call.
                IDirectoryWriter h = part.CreateResponse();
                // SAMEORIGIN makes browsers refuse to show the page in a frame whose top document
                // comes from a different origin.
                h.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // Emits the Personal Profile Configuration page in one literal: four stylesheet links,
            // the layout table with an empty left sizer and the text in the right cell, and five
            // script tags. Links are relative to this page's URL, so ../../ui/common/css/help.css
            // climbs two folders before descending. Script order puts shCore.js ahead of its brush
            // files, and help.js comes last.
            PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Personal Profile Configuration</h1>\r\n\r\n\r\n\r\n\r\r\n<p>Your AS4 profile contains key pieces of information that are used to identify you with your trading partners. Click the Profile menu item to get started configuring your profile.</p>\r\r\n\r\r\n<p>The Profile selection shows all of the important configuration settings of the local application profile. All of the fields in this form are relevant to your side in an AS4 exchange (as opposed to your partner's side). While there are a number of settings available for configuration in both this selection and the Advanced tab, many of the settings are optional. This entry will only cover the ones you will need for most cases.  To get started, you will need to specify the following:\r\n\r\n<ul><li>Identifier\r\n  </li><li>Personal Certificate\r\n  </li><li>Public Domain\r\n  </li><li>Receive URL</li></ul></p>\r\r\n\r\r\n<p>\r\r\n<h2>Identifier</h2>\r\r\n</p>\r\r\n\r\r\n<p>Similar to an email address in an email exchange, this identifies the partner in an AS4 transmission.\r\n</p>\r\r\n\r\r\n<p>Set the AS4 Identifier to a value that has meaning to you \r\nor your organization, for example, your company name or department name. \r\nThe AS4 Identifier indicates who the transmissions are coming from: The value that you set here will be sent in the headers of AS4 transmissions that you initiate. \r\n</p>\r\r\n\r\r\n<p>The AS4 Identifier is one piece of information that you will give your trading partner when exchanging profile information. Your partners will use this value to load the settings for your profile so they can process your requests.\r\n</p>\r\r\n\r\r\n<p>\r\r\n<h2>Public Domain</h2>\r\r\n</p>\r\r\n\r\r\n<p>This is the public domain name or IP address where your server can be reached. The value that you specify here will be used in calculating\r\nthe URL that can be used to reach your AS4 endpoint.</p>\r\r\n\r\r\n<p>You will need to work with your network administrator to determine what value to provide here - this will be the domain name or IP address that can be used to reach this machine from outside of your local network. </p>\r\r\n\r\r\n<p>You will need to ensure that the value provided here can be reached from outside of your network by your trading partners - MelmeTro Connect is not capable of performing network configuration itself.\r\n</p>\r\r\n\r\r\n<p>\r\r\n<h2>Personal Certificate</h2>\r\r\n</p>\r\r\n\r\r\n<p>The private key certificate is used to sign outgoing messages to your trading partners and to decrypt incoming transmissions. The AS4 profile uses a private key certificate in PKCS#12 format (a .pfx or .p12 file). \r\n</p>\r\r\n\r\r\n<p>You can test your decryption and signing configuration with the private key certificate in the test profile, test.pfx, which is included in the installation package. Since this certificate is distributed with all downloads of this application, it is not secure, so you will want to replace the certificate with your own. You can use one of the following methods to select a certificate:\r\n<ul><li>Select Upload Certificate in  the Private Certificate menu to select an existing certificate from disk.</li><li>Create a new self-signed certificate by using the Create Certificate button. This will create both a new private key certificate and a public key certificate (.cer file) with the same name. </li></ul>\r\n\r\n\r\r\n<h2>Receiving URL</h2>\r\r\n</p>\r\r\n\r\r\n<p>This is the URL location where you will receive both push and pull AS4 transmissions.  This value will be generated for you based on the server that the application is running on and the Public Domain you have configured.\r\n</p>\r\r\n\r\r\n<p><i>Note</i>: This is not a value that you choose or one that is used in the application - instead, you would provide this to your trading partners as the address to connect to your solution. You may wish to test this URL with a browser from outside of your network to ensure that it is accessible (the response will contain XML, but you want to ensure that the browser does not encounter any errors).</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctx);
            // Both marker strings follow the page and sit side by side, so no content is written
            // between BEGIN and END here.
            PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctx);
            PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctx);
        }

        /// <summary>
        /// Yields the current instance as the root keyword; no lookup or other object is involved.
        /// </summary>
        public HelpPageBase GetRootKeyWord()
        {
            HelpPageBase lev = this;
            return (lev);
        }

        /// <summary>
        /// Leaves all work to HelpPageBase.ApplyContext with this page and the given context, and
        /// produces no output of its own.
        /// </summary>
        public void ExecRSB(ScriptContext ctx)
        {
            HelpPageBase.ApplyContext(this, ctx);
        }
        internal static void SetEntryPointer<T0>(T0 entry, System.IntPtr pointer, char key, int seed) where T0 : nsoftware.Sys.Internal.Public.StructBase { entry.Handle = pointer; }
    }
}
