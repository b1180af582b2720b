/*
 * Produces the help page on installing the MelmeTro Connect web application into WebLogic. It
 * covers the deployment wizard, the custom-roles choice, adding the melmetro_admin
 * application-scoped role, and data-directory permissions. Exec gets a wrapper from ContextFactory
 * and, when the check passes, sets X-Frame-Options through its response writer. It then writes the
 * page literal and the two marker strings through PrintElement.WriteOutput. Nothing is stored
 * between calls, so each Exec builds the same output apart from the header decision.
 */
using QuadeRix;
using System;

namespace MelmeTro.help.mft
{
   internal sealed class pg_serverweblogicmft_rst : HelpPageBase, IKeywordResolver
   {
      /// <summary>
      /// Parameterless, so the page can be created with no inputs. The three nulls and "*" are
      /// handed to HelpPageBase unchanged.
      /// </summary>
      public pg_serverweblogicmft_rst() : base((string) null, (string) null, (string) null, "*")
      {
      }

      /// <summary>
      /// The header step comes first and the body writes follow, so the header is in place before
      /// any markup is emitted.
      /// </summary>
      protected internal override void Exec(ScriptContext ctxi)
      {
         // The wrapper is requested without ctxi. A null return is expected and handled below by
         // leaving out the header.
         IFileAccessor fileAccessor = ContextFactory.CreateWrapper();
         // Both conditions are needed: the wrapper must not be null, and Validity.Depth() must be 1 or
         // less. If either check fails, only the header is skipped.
         if (fileAccessor != null && ctxi.Format.Validity.Depth() <= 1)
         {
            // Asked for only inside the guarded block, and used for a single header call.
            IDirectoryWriter writer = fileAccessor.CreateResponse();
            // A browser given SAMEORIGIN shows this response in a frame only when the frame's
            // parent shares its origin.
            writer.SetHeader("X-Frame-Options", "SAMEORIGIN");
         }
         // The whole article is one literal: shared stylesheet links, the layout table with its
         // empty 280px left sizer, the WebLogic steps, and the script tags at the end. Relative
         // paths such as ../lib and ../../ui are resolved against the page's own URL.
         PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Configuration in WebLogic</h1>\r\n\r\n\r\n\r\n\r\r\n<p>You can follow these steps to install the MelmeTro Connect Web application to WebLogic.\r\n\r\r\n<h2>Deploy the WAR</h2>\r\r\n</p>\r\r\n\r\r\n<p>Follow the steps below to use the deployment wizard in WebLogic to deploy the .war.\r\n<ol><li>Click Deployments and in the Deployments table click Install.</li><li>Enter the path to the .war and then select the .war from the list.</li><li>Select \"Install this deployment as an application\".</li><li>Select \"Custom Roles: Use roles \r\nthat are defined in the Administration Console; use policies that are defined in the deployment\r\ndescriptor.\" Selecting this option will allow you to manage the roles and users in \r\nWebLogic's administration console, while WebLogic will load the roles and policies defined in the application.</li></ol>\r\n\r\r\n<h2>Allow Access to WebLogic Users</h2>\r\r\n</p>\r\r\n\r\r\n<p>After deploying, allow WebLogic users to access the \r\napplication.\r\n<ol><li>In the WebLogic\r\nadministration console, click Deployments. In the Deployments table, click the name for the application. </li><li>Click Security -> Application Scope -> Roles -> New. </li><li>Add the \"melmetro_admin\" Web Application Scoped role and assign the role to a user or group who will administer the application.</li></ol>\r\n\r\r\n<h2>Configure Data Directory Permissions</h2>\r\r\n</p>\r\r\n\r\r\n<p>Allow the user of the process running the Java servlet container read/write access to the data directory: \r\n<ul><li>Windows: C:\\ProgramData\\MelmeTro\\connect\\ \r\n  </li><li>Unix or Mac OS X: ~/melmetro/connect/</li></ul>\r\nRestart the server and log into the application.\r\n\r\n\r\n\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
         // Written after the page, as its own output call, so the markers sit outside the article
         // markup.
         PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
         // Directly after BEGIN, which leaves the marked span empty; any content for it belongs
         // between these two writes.
         PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
      }

      public HelpPageBase GetRootKeyWord()
      {
         // The page serves as its own root keyword, with no other object involved.
         return this;
      }

      public void ExecRSB(ScriptContext ctxi)
      {
         // Delegates entirely to HelpPageBase.ApplyContext with this page and the given context;
         // this method itself writes nothing.
         HelpPageBase.ApplyContext(this, ctxi);
      }
   }
}
