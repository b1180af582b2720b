/*
 * Renders one static help page, an introduction to advanced port settings, as HTML into a script
 * context. Exec may first set a framing header on the live response, then writes the page body and
 * a pair of content markers, in that order, through PrintElement.WriteOutput. GetRootKeyWord and
 * ExecRSB make the page its own keyword root and pass it to the shared context logic. Three static
 * helpers forward to a hashtable lookup, a certificate enumerator and a time conversion, each only
 * when its two check arguments XOR to a fixed value.
 */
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
   internal sealed class pg_advintro_rst: QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
      public pg_advintro_rst(): base(null, null, null, "*") {
      }
      
      /// <summary>
      /// Returns table[key] only when check1 XOR check2 equals 107, otherwise null; for example
      /// check1 'd' (100) with check2 15 gives 100 ^ 15 = 107, so the lookup runs. A Hashtable
      /// indexer also yields null for a missing key, so a caller cannot tell a rejected pair from
      /// an absent entry.
      /// </summary>
      internal static object LookupHashtableItem<T0, T1>(T1 table, T0 key, char check1, short check2) where  T1 : System.Collections.Hashtable {
         if ((check1 ^ check2) - 107 != 0) {
            return null;
         }
         return table[key];
      }
      
      /// <summary>
      /// Same gate with 47 as the target: a space (32) XOR 15 gives 47 and returns the collection's
      /// enumerator, while any other pair returns null.
      /// </summary>
      internal static System.Security.Cryptography.X509Certificates.X509Certificate2Enumerator GetCertificateEnumerator<T0>(T0 certificates, char check1, short check2) where  T0 : System.Security.Cryptography.X509Certificates.X509Certificate2Collection {
         if ((check1 ^ check2) - 47 != 0) {
            return null;
         }
         return certificates.GetEnumerator();
      }

      protected override internal void Exec(QuadeRix.ScriptContext ctxi) {
         QuadeRix.IFileAccessor _serverResponse = QuadeRix.ContextFactory.CreateWrapper();
         // X_508 is true when there is no response wrapper or the format validity depth exceeds 1,
         // and either case skips the header; because || short-circuits, a null wrapper never
         // reaches Depth or CreateResponse.
         var X_508 = _serverResponse == null || ctxi.Format.Validity.Depth() > 1;
         if (!X_508) {
            QuadeRix.IDirectoryWriter resp2 = _serverResponse.CreateResponse();
            // SAMEORIGIN tells browsers to show this page inside a frame only when the framing
            // page has the same origin.
            resp2.SetHeader("X-Frame-Options", "SAMEORIGIN");
         }      
         // Stylesheet and script paths are relative, so they resolve against this page's own URL.
         QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Advanced</h1>\r\n\r\n\r\n\r\n\r\r\n<p>This section will discuss some additional features of the AS2 port configuration and provide instructions on how to configure the corresponding settings in the administration console. To access the application's administration console, begin by logging in to your application at <i>http://localhost:8001/</i> (this URL may change depending on the server that is configured to host MelmeTro Connect). \r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
         // Both markers are written after the body with nothing between them, so the page text
         // does not sit inside them.
         QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi); 
         QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi); 
      }      
      
      public QuadeRix.HelpPageBase GetRootKeyWord()  
      {
         QuadeRix.HelpPageBase root = this;
         return root;
      }
      public void ExecRSB(QuadeRix.ScriptContext ctxi) {
         QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
      }
      /// <summary>
      /// Calls SystemTimeToFileTime only when check2 XOR check1 is 103, for example 100 ^ 3; any
      /// other pair returns false without touching fileTime.
      /// </summary>
      internal static bool ConvertSystemTimeToFileTime(ref nsoftware.Sys.Internal.Public.SYSTEMTIME systemTime, ref nsoftware.Sys.Internal.Public.MYFILETIME fileTime, short check1, int check2) {
         if ((check2 ^ check1) - 103 != 0) {
            return false;
         }
         return nsoftware.Sys.Internal.Public.RtlLib.SystemTimeToFileTime(ref systemTime, ref fileTime);
      }
      
   }
}
