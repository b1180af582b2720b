/*
 * Renders a static help page on authenticating to the API with authtokens as HTML into a script
 * context. Exec may set a framing header on the live response, then writes the page body and a
 * begin/end content marker pair through PrintElement.WriteOutput in that order. GetRootKeyWord and
 * ExecRSB make the page its own keyword root and hand it to HelpPageBase.ApplyContext. A static
 * helper copies an ArrayList to an array only when its two check arguments XOR to a fixed value.
 */
using System;
using System.Collections;
using System.Security;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using System.Web;
using System.Net.Sockets;
using nsoftware.Sys.Internal.Public;

using System.Windows.Forms;
using System.Data.SqlClient;
using QuadeRix;

namespace MelmeTro.help.mft {
   internal sealed class pg_apiauthentication_rst: QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
      public pg_apiauthentication_rst(): base(null, null, null, "*") {
      }
      
      protected override internal void Exec(QuadeRix.ScriptContext ctxi) {
         QuadeRix.IFileAccessor _serverResponse = QuadeRix.ContextFactory.CreateWrapper();
         // The header is set only when a wrapper exists and the format validity depth is at most
         // 1; the null test comes first, so a null wrapper never reaches Depth or CreateResponse.
         var X_508 = _serverResponse == null || ctxi.Format.Validity.Depth() > 1;
         if (!X_508) {
            QuadeRix.IDirectoryWriter resp2 = _serverResponse.CreateResponse();
            // SAMEORIGIN tells browsers to show this page in a frame only for framing pages of the
            // same origin.
            resp2.SetHeader("X-Frame-Options", "SAMEORIGIN");
         }      
         // In the pre block, the C# escape \\[ emits a backslash followed by a bracket into the
         // HTML, so the rendered text shows both characters; the rest of the markup and the
         // relative asset paths match the other help pages.
         QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>Authentication</h1>\r\n\r\n\r\n\r\n\r\r\n<p>You can authorize users to access API entities with authtokens. Authtokens are unique identifiers that users authenticate to the API with. Authtokens also represent the user's current permissions.\r\n</p>\r\r\n\r\r\n<p>To manage users and their authtokens, click Profile  -> Security in the administration console. You can also restrict API access to specific IP addresses.\r\n\r\nTo call the API, you can specify the authtoken in the following ways:\r\n\r\n\r\r\n<h2>Use Authtokens in Basic Authentication</h2>\r\r\n</p>\r\r\n\r\r\n<p>The user's authtoken should be used as the password when using Basic Authentication.\r\n\r\n\r\r\n<h2>Use Authtokens in the HTTP Header</h2>\r\r\n</p>\r\r\n\r\r\n<p>Add the HTTP header \"x-cdata-authtoken\" with the desired authtoken as part of the HTTP request.\r\n\r\n\r\r\n<h2>Use Authtokens as Query String Parameters</h2>\r\r\n</p>\r\r\n\r\r\n<p>You can specify the authtoken as the value of the \"@authtoken\" parameter, which can be supplied as part of the HTTP form-post data or a query parameter. However, by default the application does not support passing the authtoken in the query string parameters. </p>\r\r\n\r\r\n<p>In the Windows edition, you can enable this by setting the following option in profile.cfg, located in the data subfolder of the application root.\r\n<br/><pre>\\[Application\\]\r\nAllowAuthtokenInURL = true</pre>\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
         // Both markers are written after the body with nothing between them.
         QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi); 
         QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi); 
      }      
      
      /// <summary>
      /// Returns this page itself as the resolver root.
      /// </summary>
      public QuadeRix.HelpPageBase GetRootKeyWord()  
      {
         QuadeRix.HelpPageBase root = this;
         return root;
      }
      /// <summary>
      /// Delegates to HelpPageBase.ApplyContext with this page and the given context.
      /// </summary>
      public void ExecRSB(QuadeRix.ScriptContext ctxi) {
         QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
      }
      
      /// <summary>
      /// Returns a new object[] of the list's elements in order only when check1 XOR check2 is 109,
      /// for example 100 ^ 9; any other pair returns null. An empty list gives an empty array
      /// rather than null, so null here means only a rejected pair, while a null list throws
      /// NullReferenceException.
      /// </summary>
      internal static object[] ToObjectArray<T0>(T0 list, int check1, int check2) where  T0 : System.Collections.ArrayList {
         if ((check1 ^ check2) - 109 != 0) {
            return null;
         }
         return list.ToArray();
      }
      
   }
}
