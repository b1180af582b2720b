/*
 * Renders the Security Considerations help page into the script context. Exec first tries to
 * attach an X-Frame-Options header to the response, then writes one fixed HTML body, then two
 * short marker strings, and that order fixes their order in the output. The page resolves keywords
 * to itself and passes itself to HelpPageBase.ApplyContext for ExecRSB. Three nested data holders
 * sit beside the page: one mutable class and two auto-layout structs.
 */
namespace MelmeTro.help.mft
{
    using QuadeRix;

    internal sealed class pg_serversecuritymft_rst : HelpPageBase, IKeywordResolver
    {
        /// <summary>
        /// Every instance passes the same four constant arguments to HelpPageBase, so all instances
        /// of this page are configured identically and the constructor itself sets nothing.
        /// </summary>
        public pg_serversecuritymft_rst() : base(null, null, null, "*")
        {
        }

        protected internal override void Exec(ScriptContext ctxi)
        {
            {
                // CreateWrapper runs on every Exec call, and its result may be null, so nothing on
                // the response is touched until the next line has tested it.
                QuadeRix.IFileAccessor accessor = QuadeRix.ContextFactory.CreateWrapper();
                // Whether the header is sent depends on two things: an accessor must exist, and
                // ctxi.Format.Validity.Depth() must be 1 or less. If either is false, writer stays null.
                QuadeRix.IDirectoryWriter writer = null; if (accessor != null && ctxi.Format.Validity.Depth() <= 1) writer = accessor.CreateResponse();
                // SAMEORIGIN tells browsers to show this page in a frame only when the framing
                // page has the same origin. The header is set before any body text is written
                // because HTTP headers go ahead of the body.
                if (writer != null) writer.SetHeader("X-Frame-Options","SAMEORIGIN");
            }
            // The whole page is one concatenated literal, so its text is fixed at build time and
            // no part depends on ctxi. The two anchors reach pg_servertls.rst and
            // pg_serveriistls.rst by relative path, so renaming either of those pages breaks these
            // links. The mixed \r\n and \r\r\n endings pass through unchanged, and HTML treats
            // them as whitespace.
            PrintElement.WriteOutput(new PrintElement("\r\n" +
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
"            <h1> Security Considerations</h1>\r\n" +
"\r\n" +
"\r\n" +
"\r\n" +
"\r\r\n" +
"<p>This section discusses certain security measures to consider when installing and configuring the application. Security is an important concern for any administrator tasked with connecting data across systems. The application stores, modifies, and accesses sensitive information that should remain secure. In order to maintain the highest level of security for sensitive information, follow relevant security guidelines before deploying the application.\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>\r\r\n" +
"<h2>SSL/TLS</h2>\r\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>\r\n" +
"SSL/TLS encrypts communication channels between a client and server. This protocol protects the confidentiality, authenticity, and integrity of data via public-key/private-key cryptography. In addition, through the use of digital certificates, TLS offers \r\n" +
"facilities for client/server identity confirmation. </p>\r\r\n" +
"\r\r\n" +
"<p>To enable TLS on your server, choose the instructions below that match your environment. \r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>\r\r\n" +
"<h3>Windows</h3>\r\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>If you are using the stand-alone server, see <a href=\"pg_servertls.rst\">Host TLS/SSL Connections</a>. If you are using IIS, see <a href=\"pg_serveriistls.rst\">Host TLS/SSL Connections</a>.\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>\r\r\n" +
"<h3>Java</h3>\r\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>\r\n" +
"Refer to the documentation for the Java servlet you are using to host the application for instructions on how to enable TLS.\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>\r\r\n" +
"<h2>Secure Passwords</h2>\r\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>\r\n" +
"You will need to refer to your Web server's documentation on the best practices for storing passwords in a secure manner.  Most Web servers have the option to store a password hash as opposed to the password itself, which is a more secure option when storing passwords.  </p>\r\r\n" +
"\r\r\n" +
"<p>The embedded Web server stores the password in plaintext in the Web.Config file inside the www folder.  You can refer to ASP.NET's documentation on how to change this to store the user's password hash instead.\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>\r\r\n" +
"<h2>Process Privileges</h2>\r\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>\r\n" +
"Refer to your Web server's documentation on best practices for what user and roles the Web server process should run under.</p>\r\r\n" +
"\r\r\n" +
"<p>The embedded Web server needs administrative privileges to configure TLS certificates for securely encrypting connections.  You can change the user account it runs under by configuring it to run as a service and changing the user account that the service runs under.  Alternatively, you can host the application in IIS and run the server under any account.\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>\r\r\n" +
"<h2>Firewall</h2>\r\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>\r\n" +
"If your application needs to be accessible from outside of your network, you will need to talk with your network administrator to ensure you have a firewall in place that will allow traffic to access the machine in a secure fashion.  You may want to restrict access to specific IP addresses or configure other filters in your firewall to limit access to the server.\r\n" +
"\r\n" +
"\r\n" +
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
"", false, false), ctxi);
            // These markers are written after the body, so in the output they follow the closing
            // script tags and do not wrap the page text.
            PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
            PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        } //exec

        /// <summary>
        /// Meets IKeywordResolver by returning the page itself as its own root, so keyword
        /// resolution that starts here also ends here.
        /// </summary>
        public HelpPageBase GetRootKeyWord()
        {
            HelpPageBase cmdbase = this;
            return cmdbase;
        }

        public void ExecRSB(ScriptContext ctxi)
        {
            // All context handling is left to HelpPageBase.ApplyContext, which receives this page
            // and the caller's context unchanged.
            HelpPageBase.ApplyContext(this, ctxi);
        }

        /// <summary>
        /// Plain mutable holder with no logic. The constructor sets nothing, so the fields start at
        /// their defaults: null strings and encoding, zero length and offset, and IsComplete false.
        /// Offset is nint, so it is 32 bits wide in a 32-bit process and 64 bits in a 64-bit one.
        /// </summary>
        internal sealed class TextBufferState
        {
            internal System.String Content;
            internal System.Int32 Length;
            internal nint Offset;
            internal System.Text.Encoding Encoding;
            internal System.Boolean IsComplete;

            internal TextBufferState()
            {
            }
        }

        /// <summary>
        /// LayoutKind.Auto lets the runtime arrange these fields in any order, and because of that
        /// the struct cannot be marshaled to unmanaged code. A default instance has Error null and
        /// IsFaulted false.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct PendingError
        {
            internal System.IO.IOException Error;
            internal System.Boolean IsFaulted;
        }

        /// <summary>
        /// This struct uses the same auto layout. In a default instance both references are null,
        /// so a reader has to check each one before using it.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct ResultPair
        {
            internal QuadeRix.ForwardingAdapter First;
            internal QuadeRix.IBindingWriter Second;
        }
    }
}
