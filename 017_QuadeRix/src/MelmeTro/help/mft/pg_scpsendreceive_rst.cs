/*
 * Renders the static help page on uploading and downloading files over an SCP port. Exec may first
 * set an X-Frame-Options header on a response from ContextFactory.CreateWrapper, then writes one
 * HTML literal and two marker strings to the ScriptContext. GetRootKeyWord returns the page
 * itself, and ExecRSB hands the page and context to HelpPageBase.ApplyContext. Two nested data
 * classes, TransferRecord and RecordHolder, are declared inside the page class.
 */
namespace MelmeTro.help.mft {
  using System.IO;
  using System.Windows.Forms;
  using System.Design;
  using QuadeRix;
  using System;
  using System.Security.Cryptography.X509Certificates;
  using System.Security.Cryptography;
  
  internal sealed class pg_scpsendreceive_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
  {
    
    public pg_scpsendreceive_rst() : 
            base(null, null, null, "*")
    {
    }
    
    /// <summary>
    /// Runs in a fixed order: header decision, page body, begin marker, end marker. The &amp;&amp;
    /// short-circuits, so ctxi.Format is read only when the wrapper is non-null, while ctxi goes to
    /// every WriteOutput call.
    /// </summary>
    protected internal override void Exec(QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.IFileAccessor res = QuadeRix.ContextFactory.CreateWrapper();
      // The header is skipped when the wrapper is null or when ctxi.Format.Validity.Depth() is above 1. The
      // page body is written either way.
      if ((!(res == null) 
                  && (ctxi.Format.Validity.Depth() <= 1))) {
        // CreateResponse is reached only on the guarded path, so no writer is requested when the
        // header is skipped.
        QuadeRix.IDirectoryWriter cookie = res.CreateResponse();
        // SAMEORIGIN lets browsers frame the page only from a page of the same origin, and the
        // header is set before any body output.
        cookie.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }
      // Only the h1 and the help text between it and the spacer tables differ from the sibling
      // pages in this folder; the layout table, stylesheet links and closing scripts match theirs.
      // The relative stylesheet and script paths resolve against this page's URL, so the page must
      // sit at the same folder depth as its siblings.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<l" +
                  "ink rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet" +
                  "\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"s" +
                  "tylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n" +
                  "\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n " +
                  "       <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n " +
                  "     <div id=\'whsizer\' style=\'width:280px;\'>\r\n            \r\n      </div>\r\n    </td>\r\n    " +
                  "    \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapp" +
                  "er\">\r\n          <div id=\"content\">\r\n            <h1> Upload and Download Files</h1>\r" +
                  "\n\r\n\r\n\r\n" +
                  "\r\r\n<p>After configuring the port for your trading partner, you can begin to upload and download files securely over the Internet.\r\n</p>\r\r\n\r\r\n" +
                  "<p>\r\r\n<h2>View Downloaded Files</h2>\r\r\n</p>\r\r\n\r\r\n" +
                  "<p>On the Receive tab, you can view any files that have been downloaded from this server. Any logs that are recorded for the transmission will be linked to the entry created for the file. " +
                  "You can expand the entry to display a list of the available logs for each transmission. </p>\r\r\n\r\r\n" +
                  "<p>\r\r\n<h2>Upload and View Outgoing Files</h2>\r\r\n</p>\r\r\n\r\r\n" +
                  "<p>On the Send tab, you can select and upload files to your trading partners. You can use the administration console to upload files or place outgoing files into the highlighted folder.</p>\r\r\n\r\r\n" +
                  "<p>This folder is determined automatically when the trading partner port is first created, but the location of this folder is configurable in the paid version of the application in the Partners/Ports->Advanced section of the application.</p>\r\r\n\r\r\n" +
                  "<p>After you have manually uploaded files to the SCP server through the administration console, you can configure the application so that outgoing files are uploaded automatically to this trading partner.</p>\r\r\n\r\r\n" +
                  "<p>When you first configure a new trading partner port, you can use this selection to test uploads to the SCP server to make sure that your profile is configured  correctly and a connection can be established. To do this:\r\n" +
                  "<ol><li>Click the Create Test Files button to create a series of test files to be uploaded to the server.</li><li>Click the checkbox beside one of the newly created files.</li><li>Click the Send button to upload the file.</li></ol>\r\n</p>\r\r\n\r\n\r\n\r\n" +
                  "              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp" +
                  ";</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n         " +
                  "         <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r" +
                  "\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighte" +
                  "r/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhigh" +
                  "lighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/sy" +
                  "ntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript" +
                  "\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"tex" +
                  "t/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
      // The markers come after the closing script tags, each in its own PrintElement, with nothing
      // between them.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
    }
    
    /// <summary>
    /// Resolves to this very instance, so the keyword and the page are one object.
    /// </summary>
    public QuadeRix.HelpPageBase GetRootKeyWord()
    {
      QuadeRix.HelpPageBase result = this;
      return result;
    }
    
    /// <summary>
    /// Hands this page and ctxi to HelpPageBase.ApplyContext without calling Exec directly.
    /// </summary>
    public void ExecRSB(QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
    }
    
    /// <summary>
    /// A flat record of six strings and three ints, all internal fields. The parameterless
    /// constructor assigns nothing, so a new instance starts with every string null and Weight,
    /// Index and Total at 0; callers must set each field they rely on.
    /// </summary>
    internal sealed class TransferRecord {
      internal string Key;
      
      internal string Value;
      
      internal string Label;
      
      internal string Path;
      
      internal string Tag;
      
      internal string Query;
      
      internal int Weight;
      
      internal int Index;
      
      internal int Total;
      
      internal TransferRecord() {
      }
    }
    
    /// <summary>
    /// Holds a single ISessionLogSink reference in Target. It stays null after construction until a
    /// caller assigns it, because the constructor sets nothing.
    /// </summary>
    internal sealed class RecordHolder {
      internal QuadeRix.ISessionLogSink Target;
      
      internal RecordHolder() {
      }
    }
  }
}
