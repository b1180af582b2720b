/*
 * Serves the help page for the rsb:continue keyword. Exec may set a frame-restricting header, then
 * writes a fixed HTML body and two marker strings to the script context. The body describes
 * rsb:continue as moving to the next iteration of rsb:call or rsb:enum and lists no parameters or
 * control attributes. It gives two examples: one skips directory items from fileListDir, and one
 * skips enum entries whose _count is not 1. GetRootKeyWord and ExecRSB give the page its
 * IKeywordResolver behaviour by returning the page itself and by forwarding to
 * HelpPageBase.ApplyContext.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Xml.Schema;
using System.Xml.XPath;
using QuadeRix;
namespace MelmeTro.help.mft{
/// <summary>
///  URL of Web Page: /help/pg_RSBcontinue.rst
/// </summary>
internal sealed class pg_RSBcontinue_rst : HelpPageBase, IKeywordResolver{
  /// <summary>
  /// Passes the same fixed base arguments as the sibling pages: three nulls and "*".
  /// </summary>
  public pg_RSBcontinue_rst() : base(null, null, null, "*") {}
  /// <summary>
  /// Writes the optional header, then the body, then the markers, in that order, all to ctxi. In
  /// the body's enum example, foo.multiattr# is set twice, so its _count is 2 and rsb:continue
  /// skips it. foo.attr2 has _count 1, so it is the only entry printed, as the example's inline
  /// comment says.
  /// </summary>
  protected internal override void  Exec(ScriptContext ctxi)
  {
    // A null wrapper skips only the header. The body and the markers below are written either way,
    // because neither uses fileAccessor.
    IFileAccessor fileAccessor = ContextFactory.CreateWrapper();
    // The guard is identical across the help pages. If the Validity.Depth() threshold changes, update every
    // page so that their framing behaviour stays the same.
    if (fileAccessor != null && ctxi.Format.Validity.Depth() <= 1)
    {
      // CreateResponse is called at most once per Exec and only when the header is needed. The
      // writer is dropped at the end of the block.
      IDirectoryWriter writer = fileAccessor.CreateResponse();
      // SAMEORIGIN is the standard X-Frame-Options value: browsers then allow this page inside a
      // frame only when the framing page has the same origin.
      writer.SetHeader ("X-Frame-Options", "SAMEORIGIN");
    }
    // The body literal's example scripts are highlighted HTML markup: angle brackets are escaped
    // as &lt; and attribute references as \[...]. They are shown as text and never run. Edits must
    // keep that escaping, or the browser will parse the examples as tags.
    PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>rsb:continue</h1>\r\n\r\n\r\n\r\n\r\r\n<p>The <a href=\"pg_RSBcontinue.rst\">rsb:continue</a> keyword can be used to move to the next iterations of <a href=\"pg_RSBcall.rst\">rsb:call</a> or <a href=\"pg_RSBenum.rst\">rsb:enum</a>.</p>\r\r\n\r\r\n<p>\r\r\n<h2>Parameters</h2>\r\r\n\r\n\r\nNone\r\n\r\n\r\r\n<h2>Control Attributes</h2>\r\r\n\r\n\r\nNone\r\n\r\n\r\r\n<h2>Examples</h2>\r\r\n</p>\r\r\n\r\r\n<p>Produce a feed that lists only the files in a directory. The <a href=\"pg_RSBcontinue.rst\">rsb:continue</a> keyword is used to skip over items representing a directory.\r\n<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:call</span></span> <span class=\"na\">op=</span><span class=\"rsbop\">\"fileListDir\"</span><span class=\"nt\">></span>\r\n  <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:equals</span></span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"file:isdir\"</span> <span class=\"na\">value=</span><span class=\"s\">\"true\"</span><span class=\"nt\">></span>\r\n    <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:continue</span>/></span>\r\n  <span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:equals</span>></span>\r\n  <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:push</span>/></span>\r\n<span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:call</span>></span>\r\n</pre></div></pre>\r\n</p>\r\r\n\r\r\n<p>List the values of single-valued attributes. All multivalued attributes are skipped by using <a href=\"pg_RSBcontinue.rst\">rsb:continue</a>.\r\n<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"foo.multiattr#\"</span> <span class=\"na\">value=</span><span class=\"s\">\"value1\"</span><span class=\"nt\">/></span>\r\n<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"foo.multiattr#\"</span> <span class=\"na\">value=</span><span class=\"s\">\"value2\"</span><span class=\"nt\">/></span>\r\n<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"foo.attr2\"</span>      <span class=\"na\">value=</span><span class=\"s\">\"value3\"</span><span class=\"nt\">/></span>\r\n<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:enum</span></span> <span class=\"na\">item=</span><span class=\"rsbattr\">\"foo\"</span><span class=\"nt\">></span>\r\n  <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:notequals</span></span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"_count\"</span> <span class=\"na\">value=</span><span class=\"s\">\"1\"</span><span class=\"nt\">></span>\r\n    <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:continue</span>/></span>\r\n  <span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:notequals</span>></span>\r\n  <span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">_index</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span>: <span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">_attr</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span> has the value <span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">_value</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span> <span class=\"c\">&lt;!-- only evaluated for attr2 --></span>\r\n<span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:enum</span>></span>\r\n</pre></div></pre>\r\n</p>\r\r\n\r\r\n<p>\r\r\n<h2>See Also</h2>\r\r\n\r\n<ul><li><a href=\"pg_RSBbreak.rst\">rsb:break</a>: Break out of <a href=\"pg_RSBcall.rst\">rsb:call</a> or <a href=\"pg_RSBenum.rst\">rsb:enum</a> iterations.</li><li><a href=\"pg_RSBenum.rst\">rsb:enum</a>: Iterate over the values of an item, attribute, list, or range.</li><li><a href=\"pg_RSBcall.rst\">rsb:call</a>: Call scripts, operations, or feeds.</li></ul>\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
    // The markers are written after the body and back to back, so they mark an empty span rather
    // than enclosing the page content.
    PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
    PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
  }

  /// <summary>
  /// Returns the page instance itself through a base-typed local. The root keyword is therefore
  /// always this object, and no new page is created.
  /// </summary>
  public HelpPageBase GetRootKeyWord()
  {
    HelpPageBase rsbcontrol = this;
    return rsbcontrol;
  }

  /// <summary>
  /// Does no rendering of its own: it forwards this page and the context to
  /// HelpPageBase.ApplyContext, and Exec is not invoked from here directly.
  /// </summary>
  public void ExecRSB(ScriptContext ctxi)
  {
    HelpPageBase.ApplyContext(this, ctxi);
  }
}
}
