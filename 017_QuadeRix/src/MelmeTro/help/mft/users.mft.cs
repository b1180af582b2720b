/*
 * Renders the Java User Management help page into the script context. Exec first tries to set an
 * X-Frame-Options header, then writes one fixed HTML body, then two marker strings, in that order.
 * The page also returns itself as its keyword root and passes itself to HelpPageBase.ApplyContext
 * for ExecRSB.
 */
namespace MelmeTro.help.mft
{
    using QuadeRix;

    internal sealed class pg_serverjavausersmft_rst : HelpPageBase, IKeywordResolver
    {
        /// <summary>
        /// The four base arguments are constants, so no per-instance state is set here.
        /// </summary>
        public pg_serverjavausersmft_rst() : base(null, null, null, "*")
        {
        }

        protected internal override void Exec(ScriptContext ctxi)
        {
            {
                // A new accessor is requested on every Exec, and it may be null, which the gate on
                // the next line checks.
                QuadeRix.IFileAccessor accessor = QuadeRix.ContextFactory.CreateWrapper();
                // The response writer is requested only when an accessor was created and
                // ctxi.Format.Validity.Depth() returns 1 or less. In every other case writer stays null and
                // no header is sent.
                QuadeRix.IDirectoryWriter writer = null; if (accessor != null && ctxi.Format.Validity.Depth() <= 1) writer = accessor.CreateResponse();
                // The header has to be set before the body is written, since HTTP sends headers
                // ahead of the body.
                if (writer != null) writer.SetHeader("X-Frame-Options","SAMEORIGIN");
            }
            // The melmetro_admin role named here is the same role that the Jetty and JBoss pages
            // tell readers to assign, so a rename has to change all three pages together. The text
            // does not depend on ctxi.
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
"            <h1> User Management</h1>\r\n" +
"\r\n" +
"\r\n" +
"\r\n" +
"\r\r\n" +
"<p>The Java version of the MelmeTro Connect Web application uses forms authentication.  \r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>In Java, the user roles and passwords are managed in the Java realm configuration for your Web server. You will need to refer to your Web server's documentation on how to configure a user's roles and password. The application requires the \"melmetro_admin\" role.  \r\n" +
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
            // Both markers come after the body, so they land after the closing script tags.
            PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
            PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        } //exec

        /// <summary>
        /// The page serves as its own keyword root.
        /// </summary>
        public HelpPageBase GetRootKeyWord()
        {
            HelpPageBase cmdbase = this;
            return cmdbase;
        }

        public void ExecRSB(ScriptContext ctxi)
        {
            // Context handling is left entirely to the base class.
            HelpPageBase.ApplyContext(this, ctxi);
        }
    }
}
