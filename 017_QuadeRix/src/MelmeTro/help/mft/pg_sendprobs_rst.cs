/*
 * Renders the static help page on diagnosing failed sends: where send errors show up, the error
 * categories, the General Error, Specific Error and Tip fields, and retry behavior under
 * automation. Exec may first set an X-Frame-Options header on a response obtained from
 * ContextFactory.CreateWrapper. It then writes the page as one HTML literal followed by begin and
 * end marker strings, all into the ScriptContext it receives. GetRootKeyWord answers with the page
 * instance itself, and ExecRSB hands the page and context to HelpPageBase.ApplyContext. No fields
 * are declared, so the output depends only on the context and the wrapper factory.
 */
namespace MelmeTro.help.mft {
  using System.Configuration;
  using System.Windows.Forms;
  using System.Design;
  using QuadeRix;
  using System;
  using System.Security.Cryptography.X509Certificates;
  using System.Security.Cryptography;
  
  /// <summary>
  /// Internal and sealed, so only this assembly can use the page and nothing derives from it.
  /// </summary>
  internal sealed class pg_sendprobs_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
  {
    
    /// <summary>
    /// Passes three nulls and "*" to the base constructor and does nothing else.
    /// </summary>
    public pg_sendprobs_rst() : 
            base(null, null, null, "*")
    {
    }
    
    /// <summary>
    /// Runs in a fixed order so the header decision precedes all body output: wrapper lookup,
    /// optional header, page body, begin marker, end marker. When the wrapper is null, the
    /// &amp;&amp; stops before ctxi.Format is read, but ctxi is still passed to all three
    /// WriteOutput calls.
    /// </summary>
    protected internal override void Exec(QuadeRix.ScriptContext ctxi)
    {
      // A static factory supplies the wrapper, independent of ctxi. A null return is a handled
      // case, not an error.
      QuadeRix.IFileAccessor res = QuadeRix.ContextFactory.CreateWrapper();
      // Both conditions must hold for the header to be set: a non-null wrapper and
      // ctxi.Format.Validity.Depth() of 1 or less. Otherwise only the body is written.
      if ((!(res == null) 
                  && (ctxi.Format.Validity.Depth() <= 1))) {
        // The writer is requested only on the guarded path, so CreateResponse never runs when
        // Depth() is above 1.
        QuadeRix.IDirectoryWriter cookie = res.CreateResponse();
        // SAMEORIGIN is the standard X-Frame-Options value that lets browsers show the page in a
        // frame only when the framing page shares its origin.
        cookie.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }
      // The category table starts with a row hidden by display:none, followed by four rows for
      // Configuration, Connectivity, MDN Parsing and MDN. Each of those rows has a blank nowrap
      // cell, the bold name, the description and a trailing blank cell, so a new category should
      // copy one row with all four cells to keep the columns aligned. Single quotes in the literal
      // are written as \' and double quotes as \", both valid in a regular C# string. The relative
      // stylesheet and script paths resolve against this page's URL, as in the sibling pages.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<l" +
                  "ink rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet" +
                  "\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"s" +
                  "tylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n" +
                  "\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n " +
                  "       <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n " +
                  "     <div id=\'whsizer\' style=\'width:280px;\'>\r\n            \r\n      </div>\r\n    </td>\r\n    " +
                  "    \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapp" +
                  "er\">\r\n          <div id=\"content\">\r\n            <h1> Problems When Sending</h1>\r\n\r\n\r\n" +
                  "\r\n" +
                  "\r\r\n<p>Transmissions that the application fails to send will be displayed in a table in the <b>Partners->Send</b> section of the administration console, under an entry with a status of <i>Send Error</i>. \r\n</p>\r\r\n\r\r\n" +
                  "<p>\r\r\n<h2>Sending Through the Administration Console</h2>\r\r\n</p>\r\r\n\r\r\n" +
                  "<p>If you attempt to send a file from the administration console and an error is encountered, in addition to the entry in the table, you will see a table that displays details of the error that was encountered. " +
                  "This table contains the following details:\r\n</p>\r\r\n\r\r\n" +
                  "<p>\r\r\n<h3>Category</h3>\r\r\n</p>\r\r\n\r\r\n" +
                  "<p>The errors are categorized to help give you a general idea of where in the transmission the problem occurred. The following categories can appear.\r\n" +
                  "<p /><center><table class=\'table\'><tr style=\'display: none;\'><td /><td /></tr>" +
                  "<tr><td style=\"white-space:nowrap\">    </td><td><b>Configuration</b>\r\n  \t</td>" +
                  "<td>Configuration errors occur before MelmeTro Connect is able to attempt to send the transmission over the network to the trading partner. " +
                  "Errors in this category should be resolved locally before proceeding, and these will not involve the trading partner. " +
                  "Errors in this category may indicate that required fields in the profile are not set, or are set to unrecognized locations, or that a file or folder cannot be accessed.\r\n\t</td><td>  </td></tr>" +
                  "<tr><td style=\"white-space:nowrap\">    </td><td><b>Connectivity</b>\r\n\t\t</td>" +
                  "<td>Connectivity errors indicate a failure to reach the trading partner\'s server and obtain a <i>200 OK</i> HTTP status response indicating a successful transfer. " +
                  "Errors in this category will be retried on a scheduled basis if automation is enabled, and are often transient. " +
                  "This error could also indicate network configuration issues on one or both sides of the transfer. \r\n\t</td><td>\t</td></tr>" +
                  "<tr><td style=\"white-space:nowrap\">\t\t</td><td><b>MDN Parsing</b>\r\n\t\t</td>" +
                  "<td>Errors in this category indicate that the response from the trading partner could not be interpreted as a MDN. " +
                  "This is often an indication that the response from the trading partner is an error other than an MDN, or that the MDN was malformed. " +
                  "An investigation of the server response will provide more details on this error. \r\n\t</td><td>\t</td></tr>" +
                  "<tr><td style=\"white-space:nowrap\">\t\t</td><td><b>MDN</b>\r\n\t\t</td>" +
                  "<td>Errors in this category are actually errors that were encountered by your trading partner, and have been reported in the MDN receipt. " +
                  "This is often an indication that there is a mismatched element in the profile. " +
                  "Errors that are reported here should be interpreted from the perspective of the trading partner.\r\n\t</td><td></td></tr></table></center><p />\r\n</p>\r\r\n\r\r\n" +
                  "<p>\r\r\n<h3>General Error</h3>\r\r\n</p>\r\r\n\r\r\n" +
                  "<p>The error displayed here is the error raised by the application. This often includes information about what layer of the process the error was raised from.\r\n</p>\r\r\n\r\r\n" +
                  "<p>\r\r\n<h3>Specific Error</h3>\r\r\n</p>\r\r\n\r\r\n" +
                  "<p>This error may contain additional details. Notably, when <b>MDN</b> category errors are encountered, MelmeTro Connect will return the human-readable portion of the MDN receipt here to provide additional details from the perspective of the trading partner. \r\n\r\n\r\r\n" +
                  "<h3>Tip</h3>\r\r\n</p>\r\r\n\r\r\n" +
                  "<p>MelmeTro Connect will include tips from the MelmeTro support team for commonly encountered errors to provide practical advice for common error situations to help you troubleshoot the application immediately.\r\n\r\n</p>\r\r\n\r\r\n" +
                  "<p>\r\r\n<h2>Errors During Automation</h2>\r\r\n</p>\r\r\n\r\r\n" +
                  "<p>Before enabling automation in the administration console, test sending in the administration console and troubleshoot any errors that are encountered as they appear. " +
                  "When you attempt to send to your trading partner and an error is encountered, the administration console will create a new entry in the Send table with a status of Send Error. " +
                  "When automation is enabled, send errors are not as easy to troubleshoot: The application will automatically attempt to resend files until it reaches the maximum retry count or until it receives the 200 OK status, indicating that the server has received the transmission.\r\n</p>\r\r\n\r\n\r\n\r\n" +
                  "              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp" +
                  ";</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n         " +
                  "         <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r" +
                  "\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighte" +
                  "r/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhigh" +
                  "lighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/sy" +
                  "ntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript" +
                  "\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"tex" +
                  "t/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
      // Each marker is a separate PrintElement written after the closing script tags, with nothing
      // between them.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
    }
    
    /// <summary>
    /// Returns this instance, so the page resolves as its own root keyword.
    /// </summary>
    public QuadeRix.HelpPageBase GetRootKeyWord()
    {
      QuadeRix.HelpPageBase result = this;
      return result;
    }
    
    /// <summary>
    /// Forwards this page and ctxi to HelpPageBase.ApplyContext; Exec is not called directly here.
    /// </summary>
    public void ExecRSB(QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
    }
  }
}
