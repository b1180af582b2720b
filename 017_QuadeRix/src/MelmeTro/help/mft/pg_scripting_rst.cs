/*
 * Renders the static help page that introduces the scripting language and its terms: attributes,
 * items, feeds, operations and keywords. Exec may first set an X-Frame-Options header on a
 * response from ContextFactory.CreateWrapper, then writes one HTML literal and two marker strings
 * into the ScriptContext. The class keeps no fields. GetRootKeyWord returns the instance, and
 * ExecRSB forwards it with the context to HelpPageBase.ApplyContext.
 */
namespace MelmeTro.help.mft {
  using System.Windows.Forms;
  using System.Design;
  using QuadeRix;
  using System;
  using System.Security.Cryptography.X509Certificates;
  using System.Security.Cryptography;
  
  internal sealed class pg_scripting_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
  {
    
    public pg_scripting_rst() : 
            base(null, null, null, "*")
    {
    }
    
    /// <summary>
    /// Checks the header first, then makes three WriteOutput calls on the same ctxi. The header
    /// branch reads ctxi.Format only when the wrapper is non-null, because &amp;&amp;
    /// short-circuits.
    /// </summary>
    protected internal override void Exec(QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.IFileAccessor res = QuadeRix.ContextFactory.CreateWrapper();
      // A null wrapper, or ctxi.Format.Validity.Depth() above 1, leaves the header unset. Rendering
      // continues regardless.
      if ((!(res == null) 
                  && (ctxi.Format.Validity.Depth() <= 1))) {
        // The writer is fetched only on the guarded path and then given SAMEORIGIN, which permits
        // framing only by pages of the same origin.
        QuadeRix.IDirectoryWriter cookie = res.CreateResponse();
        cookie.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }
      // Besides the shared layout, this literal carries two relative anchors to other help pages,
      // which the browser resolves against this page's folder, so renaming or moving those pages
      // breaks the links. The example inside pre keeps its line breaks as written. Its double
      // quotes are escaped as \" in C#, so edits there must keep both the escapes and the \r\n
      // sequences.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<l" +
                  "ink rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet" +
                  "\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"s" +
                  "tylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n" +
                  "\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n " +
                  "       <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n " +
                  "     <div id=\'whsizer\' style=\'width:280px;\'>\r\n            \r\n      </div>\r\n    </td>\r\n    " +
                  "    \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapp" +
                  "er\">\r\n          <div id=\"content\">\r\n            <h1>Scripting</h1>\r\n\r\n\r\n\r\n\r" +
                  "\r\n<p>MelmeTro has its own XML-based language called RSBScript that you can use to write custom processing logic with the Script port and in events. " +
                  "RSBScript hides the complexity of processing EDI messages and integrating with back-end systems. " +
                  "MelmeTro Connect includes complete <a href=\"pg_exevents.rst\">Example Scripts</a> for sending emails, executing batch files, working with files, and more. " +
                  "You can insert these examples into your scripts and events from the admin console. </p>\r\r\n\r\r\n" +
                  "<p>However, RSBScript is also a high-level programming language that enables you to control almost every aspect of data access and processing.\r\n\r\n\r\n" +
                  "You use keywords, attributes, items, operations, and feeds to write scripts:\r\n" +
                  "<ul><li><b>Attribute</b>: The name part of a name-value pair, as in attribute=\"address\", value=\"123 Pleasant Lane\".</li>" +
                  "<li><b>Item</b>: A related group of attribute-value pairs that describe an input or output. For example:\r\n" +
                  "<br/><pre>Attribute=\"name\" value=\"Bob\"\r\nAttribute=\"address\" value=\"123 Pleasant Lane\"\r\nAttribute=\"phone\" value=\"123-4567\"</pre></li>" +
                  "<li><b>Feed</b>: A list of items: for example, a list of customers with their addresses and phone numbers.</li>" +
                  "<li><b>Operation</b>: A generic name for methods that accept items as input and produce feeds as output.  </li>" +
                  "<li><b>Keyword</b>: An RSBScript statement, like <a href=\"pg_RSBset.rst\">rsb:set</a>.</li></ul>\r\n" +
                  "RSBScript includes many keywords that allow you to do the following:\r\n" +
                  "<ul><li>Describe script inputs and outputs.</li><li>Use high-level programming constructs such as if/else statements and case statements to control execution flow.</li>" +
                  "<li>Call operations and define your own. </li><li>Create and modify items, the inputs to an operation, and feeds, the operation\'s result.</li>" +
                  "<li>Process the feed resulting from an operation call by iterating through its items.</li></ul>\r\n</p>\r\r\n\r\n\r\n\r\n" +
                  "              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp" +
                  ";</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n         " +
                  "         <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r" +
                  "\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighte" +
                  "r/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhigh" +
                  "lighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/sy" +
                  "ntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript" +
                  "\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"tex" +
                  "t/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
      // The markers come after the page and its scripts, one element each, with nothing between
      // them.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
    }
    
    /// <summary>
    /// Returns this, making the page its own root keyword.
    /// </summary>
    public QuadeRix.HelpPageBase GetRootKeyWord()
    {
      QuadeRix.HelpPageBase result = this;
      return result;
    }
    
    /// <summary>
    /// Passes this page and ctxi to HelpPageBase.ApplyContext; Exec is not called directly here.
    /// </summary>
    public void ExecRSB(QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
    }
  }
}
