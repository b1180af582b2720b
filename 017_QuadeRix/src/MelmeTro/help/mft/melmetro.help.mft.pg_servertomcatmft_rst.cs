/*
 * Writes a fixed help article on installing the application into Tomcat: deploying the WAR,
 * granting the melmetro_admin role in tomcat-users.xml, and giving the servlet container's user
 * read/write access to the data directory. Exec first may set an X-Frame-Options header through
 * the factory's response writer, then writes the article and two empty markers. The class holds no
 * state, and its two public methods hand back or pass on the page itself.
 */
using QuadeRix;
namespace MelmeTro.help.mft
{
   internal sealed class pg_servertomcatmft_rst : HelpPageBase, IKeywordResolver
   {
      /// <summary>
      /// All configuration is fixed at construction: three null strings and "*" go to HelpPageBase,
      /// which alone decides their meaning.
      /// </summary>
      public pg_servertomcatmft_rst() : base((string) null, (string) null, (string) null, "*")
      {
      }

      /// <summary>
      /// The order matters: the header, when sent, goes out before any of the body writes below it.
      /// </summary>
      protected internal override void Exec(ScriptContext ctxi)
      {
         // The factory call takes no context, so the wrapper may be absent for reasons this class
         // cannot see.
         IFileAccessor fileAccessor = ContextFactory.CreateWrapper();
         // A null wrapper, or a Validity.Depth() value above 1, skips the header only; the article is still
         // written.
         if (fileAccessor != null && ctxi.Format.Validity.Depth() <= 1)
         {
            // The response writer comes from the wrapper only after the null check, so it is never
            // requested from a null wrapper.
            IDirectoryWriter writer = fileAccessor.CreateResponse();
            // SAMEORIGIN lets only same-origin pages frame this response in a browser.
            writer.SetHeader("X-Frame-Options", "SAMEORIGIN");
         }
         // The sample user line inside the pre block and the two data-directory paths are page
         // text only; nothing in this class reads, checks or applies them. Links and images are
         // relative to where the page is served.
         PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Configuration in Tomcat</h1>\r\n\r\n\r\n\r\n\r\r\n<p>You can follow these steps to install the application to Tomcat.\r\n\r\n\r\r\n<h2>Deploy the WAR</h2>\r\r\n</p>\r\r\n\r\r\n<p>You have several options for deploying a WAR to Tomcat. \r\n<ul><li>Copy the WAR file into the webapps folder.</li><li>Deploy the WAR from within the management console in Tomcat. The Tomcat documentation covers this method in more detail.</li></ul>\r\n\r\r\n<h2>Allow Tomcat Users to Access the MelmeTro Connect</h2>\r\r\n</p>\r\r\n\r\r\n<p>Assign the \"melmetro_admin\" role to the user you want to be the administrator of the application. If you are using the default \r\nuser realm for Tomcat, you can add these roles by editing the tomcat-users.xml file located here: \r\nCATALINA_BASE/conf/tomcat-users.xml. In the following example, the admin user has been given the necessary \r\nroles for administrative access to the application:\r\n\r\n<br/><pre><user name=\"admin\" password=\"admin\" roles=\"melmetro_admin,admin-gui,manager-gui,manager-status,manager-script,manager-jmx\" /></pre>\r\n\r\n\r\r\n<h2>Configure Data Directory Permissions</h2>\r\r\n</p>\r\r\n\r\r\n<p>Allow the user of the process running the Java servlet container read/write access to the data directory: \r\n<ul><li>Windows: C:\\ProgramData\\MelmeTro\\connect\\ \r\n  </li><li>Unix or Mac OS X: ~/melmetro/connect/</li></ul>\r\n</p>\r\r\n\r\r\n<p>Restart your Tomcat server for the changes to take effect.\r\n\r\nYou can now log in to the application.\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
         // The BEGIN and END markers are written one after the other, so they frame no content.
         PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
         PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
      }

      public HelpPageBase GetRootKeyWord()
      {
         // Returning this means the keyword root for this page is the page instance itself.
         return this;
      }

      public void ExecRSB(ScriptContext ctxi)
      {
         // Only forwards the page and context to the static helper; no header or body is produced
         // here.
         HelpPageBase.ApplyContext(this, ctxi);
      }
   }
}
