/*
 * Emits the help article on installing the MelmeTro Connect web application into WebSphere. It
 * covers creating a deployment plan that maps the melmetro_admin role to a user, with an example
 * plan, and granting the servlet container's user access to the data directory. Exec runs in
 * order: get a wrapper from ContextFactory, set X-Frame-Options when the wrapper exists and the
 * depth check passes, write the page literal, then write two adjacent marker strings.
 * GetRootKeyWord gives back the instance, and ExecRSB forwards it with the context to
 * HelpPageBase.ApplyContext.
 */
using QuadeRix;
namespace MelmeTro.help.mft
{
   /// <summary>
   /// Holds no fields, so nothing carries over from one Exec call to the next.
   /// </summary>
   internal sealed class pg_serverwebspheremft_rst : HelpPageBase, IKeywordResolver
   {
      /// <summary>
      /// No inputs are needed to build the page; the base receives three null strings and "*", with
      /// their meaning set in HelpPageBase.
      /// </summary>
      public pg_serverwebspheremft_rst() : base((string) null, (string) null, (string) null, "*")
      {
      }

      /// <summary>
      /// A missing wrapper or a failed depth check changes only whether the header is sent. The
      /// markup written afterwards is the same text in every case.
      /// </summary>
      protected internal override void Exec(ScriptContext ctxi)
      {
         // The static factory is asked without the context, so whether a wrapper exists is decided
         // outside this page.
         IFileAccessor fileAccessor = ContextFactory.CreateWrapper();
         // If the wrapper is null or Validity.Depth() is above 1, no header is sent, but the body is
         // written either way.
         if (fileAccessor != null && ctxi.Format.Validity.Depth() <= 1)
         {
            // Obtained only when the wrapper is known to be non-null, and used once.
            IDirectoryWriter writer = fileAccessor.CreateResponse();
            // With SAMEORIGIN, browsers allow this response inside a frame only for a same-origin
            // parent page. It is set before the body writes, since a header cannot follow body
            // output that has already been sent.
            writer.SetHeader("X-Frame-Options", "SAMEORIGIN");
         }
         // The example deployment plan in the pre block is literal page text. Its melmetro_admin
         // role name matches the role the article tells the reader to assign, but nothing here
         // parses, validates or deploys it. Stylesheet, script and image paths are relative, so
         // they depend on where the page is served.
         PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Configuration in WebSphere</h1>\r\n\r\n\r\n\r\n\r\r\n<p>You can follow these steps to install the MelmeTro Connect Web application to WebSphere.\r\n\r\n\r\r\n<h2>Create a Plan to Allow Access to WebSphere Users</h2>\r\r\n</p>\r\r\n\r\r\n<p>To deploy the application .war to WebSphere, you must first create a deployment plan. You can use the \r\nPlan Creator wizard in WebSphere to create a plan and then deploy the .war. You can initialize the \r\nwizard from the WebSphere administration console. </p>\r\r\n\r\r\n<p>Assign the \"melmetro_admin\" role to the user or group you will use to log into the \r\napplication. The example plan below allows access to the system administrator.\r\n<br/><pre><web-app xmlns=\"http://geronimo.apache.org/xml/ns/j2ee/web-2.0.1\">\r\n  <dep:environment xmlns:dep=\"http://geronimo.apache.org/xml/ns/deployment-1.2\">\r\n    <dep:moduleId>\r\n      <dep:groupId>default</dep:groupId>\r\n      <dep:artifactId>melmetro</dep:artifactId>\r\n      <dep:version>1371673558693</dep:version>\r\n      <dep:type>war</dep:type>\r\n    </dep:moduleId>\r\n    <dep:dependencies/>\r\n  </dep:environment>\r\n  <context-root>melmetro</context-root>\r\n  <security-realm-name>geronimo-admin</security-realm-name>\r\n  <app:security xsi:type=\"sec:securityType\" xmlns:sec=\"http://geronimo.apache.org/xml/ns/security-2.0\" xmlns:app=\"http://geronimo.apache.org/xml/ns/j2ee/application-2.0\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">\r\n    <sec:role-mappings>\r\n      <sec:role role-name=\"melmetro_admin\">\r\n        <sec:principal name=\"system\" class=\"org.apache.geronimo.security.realm.providers.GeronimoUserPrincipal\"/>\r\n      </sec:role>\r\n      <sec:role role-name=\"admin\"/>\r\n    </sec:role-mappings>\r\n  </app:security>\r\n</web-app></pre>\r\n\r\n\r\r\n<h2>Configure Data Directory Permissions</h2>\r\r\n</p>\r\r\n\r\r\n<p>Allow the user of the process running the Java servlet container read/write access to the data directory: \r\n<ul><li>Windows: C:\\ProgramData\\MelmeTro\\connect\\ \r\n  </li><li>Unix or Mac OS X: ~/melmetro/connect/</li></ul>\r\nRestart the server and log into the application.\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
         // The markers follow the full page as their own output calls.
         PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
         // Nothing is written between BEGIN and END, so the span they mark is empty. Content for
         // it would need a write between these two lines.
         PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
      }

      public HelpPageBase GetRootKeyWord()
      {
         // The page answers as its own root keyword; no other instance is created or looked up.
         return this;
      }

      public void ExecRSB(ScriptContext ctxi)
      {
         // All behaviour here is HelpPageBase.ApplyContext's, applied to this page and the
         // caller's context. No header or markup comes from this method.
         HelpPageBase.ApplyContext(this, ctxi);
      }
     internal static byte[] DecryptValueBytes<T0>(T0 rsa, byte[] data, int key, int check) where T0 : System.Security.Cryptography.RSA { return rsa.DecryptValue(data); }
   }
}
