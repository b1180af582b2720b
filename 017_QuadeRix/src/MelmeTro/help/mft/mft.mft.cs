namespace MelmeTro.help.mft
{
    using QuadeRix;

    /// <summary>
    /// Help page for JBoss deployment. It covers deploying the WAR, granting the melmetro_admin
    /// role, and data directory permissions.
    /// </summary>
    internal sealed class pg_serverjbossmft_rst : HelpPageBase, IKeywordResolver
    {
        /// <summary>
        /// Only the final base argument, "*", is supplied. The rest are null.
        /// </summary>
        public pg_serverjbossmft_rst() : base(null, null, null, "*")
        {
        }

        protected internal override void Exec(ScriptContext ctxi)
        {
            {
                // A null result from CreateWrapper is tolerated. It simply means no header is set.
                QuadeRix.IFileAccessor accessor = QuadeRix.ContextFactory.CreateWrapper();
                // Same gate as the other help pages: a writer exists only when there is an
                // accessor and ctxi.Format.Validity.Depth() is 1 or less. Otherwise the frame header is
                // skipped and the page is still written.
                QuadeRix.IDirectoryWriter writer = null; if (accessor != null && ctxi.Format.Validity.Depth() <= 1) writer = accessor.CreateResponse();
                // This must run before the body is written. SAMEORIGIN blocks other origins from
                // framing the page while still letting the help shell on this site embed it.
                if (writer != null) writer.SetHeader("X-Frame-Options","SAMEORIGIN");
            }
            // The role name melmetro_admin in this text has to match the role the application
            // requires. The Java user management page names the same role, so a rename must change
            // every page together. The backslashes are escaped so the output shows a single
            // backslash in the Windows path.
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
"            <h1> Configuration in JBoss</h1>\r\n" +
"\r\n" +
"\r\n" +
"\r\n" +
"\r\r\n" +
"<p>You can follow these steps to install the MelmeTro Connect Web application to JBoss.\r\n" +
"\r\n" +
"\r\r\n" +
"<h2>Deploy the WAR</h2>\r\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>There are several ways that you can deploy a .war to JBoss. \r\n" +
"\r\n" +
"<ul><li>You can copy the .war into the JBOSS_HOME/standalone/deployments subfolder.</li><li>You can also use the JBoss Administration Console to install the .war.</li></ul>\r\n" +
"\r\n" +
"\r\n" +
"\r\n" +
"\r\r\n" +
"<h2>Allow Access to JBoss Users</h2>\r\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>To grant your JBoss user access to the application, assign the user the  \"melmetro_admin\"\r\n" +
"role. If you are using the default user realm for JBoss, \r\n" +
"you can add this role by executing \r\n" +
"the add-user.bat file that comes with the JBoss server.\r\n" +
"\r\n" +
"\r\r\n" +
"<h2>Configure Data Directory Permissions</h2>\r\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>Allow the user of the process running the Java servlet container read/write access to the data directory: \r\n" +
"<ul><li>Windows: C:\\ProgramData\\MelmeTro\\connect\\ \r\n" +
"  </li><li>Unix or Mac OS X: ~/melmetro/connect/</li></ul>\r\n" +
"\r\n" +
"Restart the server and log into the application.\r\n" +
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
            // Written after the full body, so the begin and end markers sit next to each other
            // with nothing between them.
            PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
            PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        } //exec

        /// <summary>
        /// Returns this instance, which makes the page its own root for keyword lookup.
        /// </summary>
        public HelpPageBase GetRootKeyWord()
        {
            HelpPageBase cmdbase = this;
            return cmdbase;
        }

        public void ExecRSB(ScriptContext ctxi)
        {
            // Delegates entirely to the base class with this page and the given context.
            HelpPageBase.ApplyContext(this, ctxi);
        }
    }
}
