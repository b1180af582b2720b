/*
 * Renders a static help page that lists the built-in scripting operations, each table row linking
 * to that operation's own page, as HTML into a script context. Exec first decides whether to add a
 * framing header to the live response, then writes the page body and afterwards a begin/end
 * content marker pair, in that fixed order, through PrintElement.WriteOutput. GetRootKeyWord
 * returns the page itself and ExecRSB passes it with the context to HelpPageBase.ApplyContext, so
 * the page acts as its own keyword root. A static helper reads the HTTP method from a request
 * object.
 */
using System.Security;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using System.Web;
using System.Net.Sockets;
using nsoftware.Sys.Internal.Public;

using System.Windows.Forms;
using System.ComponentModel;
using System.Data.SqlClient;
using QuadeRix;

namespace MelmeTro.help.mft {
   /// <summary>
   /// The page carries its entire content as one string literal inside Exec, with no template or
   /// data file, so any change to the listed operations or their descriptions is an edit to that
   /// literal.
   /// </summary>
   internal sealed class pg_allops_rst: QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
      /// <summary>
      /// Passes three nulls and "*" to the base constructor, the same arguments the other help
      /// pages in this namespace use, so the page has no per-page settings of its own.
      /// </summary>
      public pg_allops_rst(): base(null, null, null, "*") {
      }
      
      protected override internal void Exec(QuadeRix.ScriptContext ctxi) {
         QuadeRix.IFileAccessor _serverResponse = QuadeRix.ContextFactory.CreateWrapper();
         // With a wrapper and a depth of 1, X_508 is false and the header is set; with a depth of
         // 2 it is true and the header is skipped. The null test comes first, and because ||
         // short-circuits, a null wrapper never reaches Depth and CreateResponse is never called
         // on null.
         var X_508 = _serverResponse == null || ctxi.Format.Validity.Depth() > 1;
         if (!X_508) {
            QuadeRix.IDirectoryWriter resp2 = _serverResponse.CreateResponse();
            // SAMEORIGIN asks browsers to allow this page in a frame only when the framing page
            // has the same origin.
            resp2.SetHeader("X-Frame-Options", "SAMEORIGIN");
         }      
         // The table's first row is hidden with display:none and has two empty cells, while the
         // header row and every operation row have three cells, the last one blank. Operation
         // links are bare relative file names, so each target page is looked up beside this one,
         // and the stylesheet and script paths climb into the shared help and ui folders.
         QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>Operations</h1>\r\n\r\n\r\n\r\n\r\r\n<p>You can write scripts, triggered by events, to automate message processing. You can invoke the built-in operations to automate many common tasks when processing, from file I/O to working directly with the protocol used by the port. Below are the available operations. Additionally, you can make calls to the API in the same way that you invoke the built-in operations. Use <a href=\"pg_RSBcall.rst\">rsb:call</a> to invoke an operation.\r\n<p /><center><table class='table'><tr style='display: none;'><td /><td /></tr><tr><td style=\"white-space:nowrap\"><b>Operation Name</b></td><td><b>Description</b></td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-filecopy.rst\">fileCopy</a></td><td>Copies a file or directory to the path specified.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-filecreate.rst\">fileCreate</a></td><td>Creates a text file, and optionally writes to it.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-filedelete.rst\">fileDelete</a></td><td>Deletes a file or directory.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-filelistdir.rst\">fileListDir</a></td><td>Lists the files and directories in the specified path.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-filemakedir.rst\">fileMakeDir</a></td><td>Creates the directory specified by the path.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-filemove.rst\">fileMove</a></td><td>Moves a file or directory to the path specified.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-fileread.rst\">fileRead</a></td><td>Reads a text file and pushes the data out.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-filereadline.rst\">fileReadLine</a></td><td>Reads a text file and pushes the data out.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-filereceive.rst\">fileReceive</a></td><td>Receives a file from the request.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-filewrite.rst\">fileWrite</a></td><td>Write encoded data to a file.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-sysexecute.rst\">sysExecute</a></td><td>Executes a program or command.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-appsendemail.rst\">appSendEmail</a></td><td>Sends notifications.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-excelclose.rst\">excelClose</a></td><td>Close an Excel connection.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-excelcreate.rst\">excelCreate</a></td><td>Create a new Excel worksheet and, optionally, populate it using the specified RSS feed.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-exceldelete.rst\">excelDelete</a></td><td>Delete the row by RowId in an Excel worksheet.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-excelget.rst\">excelGet</a></td><td>Queries the specified Excel worksheet.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-excelgetheader.rst\">excelGetHeader</a></td><td>Describe the specified Excel worksheet.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-excelinsert.rst\">excelInsert</a></td><td>Append a record to an Excel sheet.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-excellistsheets.rst\">excelListSheets</a></td><td>Lists the worksheets in a specified Excel workbook.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-excelopen.rst\">excelOpen</a></td><td>Create a new Excel worksheet and, optionally, populate it using the specified RSS feed.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-excelupdate.rst\">excelUpdate</a></td><td>Update cells in an Excel worksheet.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-xmlclose.rst\">xmlClose</a></td><td>End read or write an XML document. </td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-xmldomget.rst\">xmlDOMGet</a></td><td>Get values from an XML document.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-xmldomsearch.rst\">xmlDOMSearch</a></td><td>Loop from an XML document.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-xmlopen.rst\">xmlOpen</a></td><td>Begin read or write an XML document. </td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-xmlput.rst\">xmlPut</a></td><td>Puts values to an XML document. </td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-dbbegintransaction.rst\">dbBeginTransaction</a></td><td>Start a the transaction.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-dbcall.rst\">dbCall</a></td><td>Executes a stored procedure in the database.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-dbendtransaction.rst\">dbEndTransaction</a></td><td>Commit or rollback the transaction.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-dblistcolumns.rst\">dbListColumns</a></td><td>Lists the columns of a table or view.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-dblisttables.rst\">dbListTables</a></td><td>Lists the tables in the database.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-dblistviews.rst\">dbListViews</a></td><td>Lists the views in the database.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-dbnonquery.rst\">dbNonQuery</a></td><td>Executes a query against the database.</td><td>  </td></tr><tr><td style=\"white-space:nowrap\"><a href=\"pg_op-dbquery.rst\">dbQuery</a></td><td>Executes a query against the database.</td><td>    </td></tr></table></center><p /></p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
         // Both markers follow the body directly with nothing written between them, so the page
         // content does not sit inside them; keep this order if more output is added.
         QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi); 
         QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi); 
      }      
      
      /// <summary>
      /// Returns this page itself, so the resolver root for this page is always the page.
      /// </summary>
      public QuadeRix.HelpPageBase GetRootKeyWord()  
      {
         QuadeRix.HelpPageBase root = this;
         return root;
      }
      /// <summary>
      /// Delegates to the shared HelpPageBase.ApplyContext with this page and the given context,
      /// and adds no logic of its own.
      /// </summary>
      public void ExecRSB(QuadeRix.ScriptContext ctxi) {
         QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
      }

       /// <summary>
       /// Returns the HttpMethod of request after casting it to System.Web.HttpRequest with as; a
       /// request of any other class makes the cast yield null, and the property read then throws
       /// NullReferenceException, as it does for a null request.
       /// </summary>
       internal static string k<T0>(T0 request, int key1, int key2) where T0 : class
       {
           return (request as System.Web.HttpRequest).HttpMethod;
       }
   }
}
