namespace MelmeTro.help.mft
{
    using QuadeRix;

    /// <summary>
    /// Help page for Jetty deployment. It covers deploying the WAR, the melmetro_admin role, the
    /// MelmeTroRealm login service, and data directory permissions.
    /// </summary>
    internal sealed class pg_serverjettymft_rst : HelpPageBase, IKeywordResolver
    {
        /// <summary>
        /// As on the other pages, only "*" is passed to the base constructor. The remaining
        /// arguments are null.
        /// </summary>
        public pg_serverjettymft_rst() : base(null, null, null, "*")
        {
        }

        protected internal override void Exec(ScriptContext ctxi)
        {
            {
                // CreateWrapper can return null, which is why the condition on the next line
                // checks it first.
                QuadeRix.IFileAccessor accessor = QuadeRix.ContextFactory.CreateWrapper();
                // A writer is created only if the accessor is non-null and ctxi.Format.Validity.Depth()
                // returns at most 1. If either test fails, the header step is skipped without an
                // error.
                QuadeRix.IDirectoryWriter writer = null; if (accessor != null && ctxi.Format.Validity.Depth() <= 1) writer = accessor.CreateResponse();
                // SAMEORIGIN permits framing only by pages from this same origin. This runs before
                // any body output.
                if (writer != null) writer.SetHeader("X-Frame-Options","SAMEORIGIN");
            }
            // The realm name MelmeTroRealm and the role melmetro_admin shown here are what readers
            // will copy into their Jetty configuration. Editing either one in this text changes
            // the instructions users follow, so keep both in step with the other pages. The
            // realm.properties example line lists the password first and then the roles, as the
            // page explains. Angle brackets inside the pre block are emitted as raw markup, not
            // entities.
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
"            <h1> Configuration in Jetty</h1>\r\n" +
"\r\n" +
"\r\n" +
"\r\n" +
"\r\r\n" +
"<p>You can follow these steps to install the MelmeTro Connect Web application to Jetty.\r\n" +
"\r\r\n" +
"<h2>Deploy the WAR</h2>\r\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>Copy the .war into Jetty's webapps folder.\r\n" +
"\r\n" +
"\r\r\n" +
"<h2>Allow Access to Jetty Users</h2>\r\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>Before starting Jetty, allow Jetty users to access the application by assigning the \"melmetro_admin\" role. For example, you can add this role to the admin user by opening the file JETTY_HOME/etc/realm.properties.\r\n" +
"The properties for the user are composed of the password, followed by the user's roles. For example:\r\n" +
"\r\n" +
"<br/><pre>admin: test,server-administrator,content-administrator,admin,user,melmetro_admin</pre>\r\n" +
"\r\n" +
"\r\r\n" +
"<h2>Configure the Login Service for the Java Realm</h2>\r\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>You must also configure a login service for the application with the name \"MelmeTroRealm\". Below is a HashLoginService example:\r\n" +
"\r\n" +
"<br/><pre><Call name=\"addBean\">\r\n" +
"  <Arg>\r\n" +
"    <New class=\"org.eclipse.jetty.security.HashLoginService\">\r\n" +
"      <Set name=\"name\">MelmeTroRealm</Set>\r\n" +
"      <Set name=\"config\"><Property name=\"jetty.home\" default=\".\"/>/etc/realm.properties</Set>\r\n" +
"      <Set name=\"refreshInterval\">0</Set>\r\n" +
"    </New>\r\n" +
"  </Arg>\r\n" +
"</Call></pre>\r\n" +
"\r\n" +
"\r\r\n" +
"<h2>Configure Data Directory Permissions</h2>\r\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>Allow the user of the process running the Java servlet container read/write access to the data directory: \r\n" +
"<ul><li>Windows: C:\\ProgramData\\MelmeTro\\connect\\ \r\n" +
"  </li><li>Unix or Mac OS X: ~/melmetro/connect/</li></ul></p>\r\r\n" +
"\r\r\n" +
"<p>Restart the server and log into the application.\r\n" +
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
            // These markers are emitted after the body and scripts, so nothing appears between
            // them.
            PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
            PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        } //exec

        /// <summary>
        /// Resolves to this page itself.
        /// </summary>
        public HelpPageBase GetRootKeyWord()
        {
            HelpPageBase cmdbase = this;
            return cmdbase;
        }

        public void ExecRSB(ScriptContext ctxi)
        {
            // The context is applied by the shared base routine with no page-specific work.
            HelpPageBase.ApplyContext(this, ctxi);
        }
    }
}
