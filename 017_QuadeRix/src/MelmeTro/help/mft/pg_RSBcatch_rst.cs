/*
 * Serves the help page for the rsb:catch keyword by writing fixed HTML into the script context's
 * output. Exec first asks ContextFactory for a wrapper. When one exists and the format's
 * Validity.Depth() allows it, Exec sets a frame-restricting response header. It then writes one
 * large body literal and two marker strings, each through PrintElement.WriteOutput with the same
 * ctxi. GetRootKeyWord and ExecRSB let the page act as an IKeywordResolver: the first hands back
 * the page itself, and the second passes the page and the context to HelpPageBase.ApplyContext. No
 * field is kept between calls, so each Exec starts from the same state.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Xml.Schema;
using System.Xml.XPath;
using QuadeRix;
namespace MelmeTro.help.mft{
/// <summary>
///  URL of Web Page: /help/pg_RSBcatch.rst
/// </summary>
internal sealed class pg_RSBcatch_rst : HelpPageBase, IKeywordResolver{
  /// <summary>
  /// Every instance passes the same fixed arguments to HelpPageBase: three nulls and "*". The page
  /// therefore has no per-instance configuration, and the sibling help pages use the identical
  /// call.
  /// </summary>
  public pg_RSBcatch_rst() : base(null, null, null, "*") {}
  /// <summary>
  /// Produces the whole page in three writes to ctxi, in a fixed order: the optional header, then
  /// the body, then the two marker strings. Nothing is returned, so the result exists only as
  /// output in the context. An exception from any WriteOutput call leaves the later writes undone.
  /// </summary>
  protected internal override void  Exec(ScriptContext ctxi)
  {
    // The wrapper is used only inside the guard below. When CreateWrapper yields null, the header
    // step is skipped, and the rest of the method never touches fileAccessor, so rendering carries
    // on unchanged.
    IFileAccessor fileAccessor = ContextFactory.CreateWrapper();
    // The header is set only when Validity.Depth() is at most 1. For larger values the page renders with no
    // frame restriction. Both conditions must hold, and the null test comes first so that it
    // short-circuits.
    if (fileAccessor != null && ctxi.Format.Validity.Depth() <= 1)
    {
      // A writer is obtained only to set the header. It is a local that goes out of scope at the
      // end of the block, and the body is written through ctxi rather than through this writer.
      IDirectoryWriter writer = fileAccessor.CreateResponse();
      // SAMEORIGIN is the standard X-Frame-Options value that lets browsers show the page inside a
      // frame only when the framing page has the same origin. For example, a page from another
      // host that embeds this URL in an iframe is refused the content.
      writer.SetHeader ("X-Frame-Options", "SAMEORIGIN");
    }
    // The body is one string literal. It holds the stylesheet links, the layout table with an
    // empty left column, and the rsb:catch text: the code parameter with * for all exceptions, the
    // _code, _desc and _details attributes, three examples and see-also links. It ends with the
    // script tags. The stylesheet and script paths are relative, so they resolve against the
    // page's own URL. Both flags passed with the literal are false, as on the sibling pages.
    PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>rsb:catch</h1>\r\n\r\n\r\n\r\n\r\r\n<p>The <a href=\"pg_RSBcatch.rst\">rsb:catch</a> keyword is used to create an exception-handling block in a script. In addition to <a href=\"pg_RSBtry.rst\">rsb:try</a>, you can contain an <a href=\"pg_RSBcatch.rst\">rsb:catch</a> block within any of the following keywords, the scope of which serves as an implicit <a href=\"pg_RSBtry.rst\">rsb:try</a> section:\r\n<ul><li><a href=\"pg_RSBcall.rst\">rsb:call</a></li><li><a href=\"pg_RSBrender.rst\">rsb:render</a></li><li><a href=\"pg_RSBscript.rst\">rsb:script</a></li></ul></p>\r\r\n\r\r\n<p>\r\r\n<h2>Parameters</h2>\r\r\n\r\n  <ul><li>      code: The code parameter allows you to selectively catch exceptions. To catch all exceptions, use the character *.\r\n        </li></ul>\r\n\r\r\n<h2>Control Attributes</h2>\r\r\n\r\n  <ul><li>      _code: The code of the caught exception.\r\n    </li><li>      _desc: A short description of the caught exception.\r\n    </li><li>      _details: More information about the exception, if available.\r\n    </li></ul>\r\n\r\n\r\r\n<h2>Examples</h2>\r\r\n</p>\r\r\n\r\r\n<p>Wrap a more user-friendly message around the error output from a batch file or shell command:\r\n<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:try</span>></span>\r\n<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:call</span></span> <span class=\"na\">op=</span><span class=\"rsbop\">\"sysExecute\"</span><span class=\"nt\">></span>\r\n  <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:check</span></span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"sys:error\"</span><span class=\"nt\">></span>\r\n    <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:throw</span></span> <span class=\"na\">code=</span><span class=\"s\">\"myerror\"</span> <span class=\"na\">description=</span><span class=\"s\">\"Batch file could not be executed\"</span> <span class=\"na\">details=</span><span class=\"s\">\"<span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">sys:error</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span>\"</span><span class=\"nt\">/></span>\r\n  <span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:check</span>></span>\r\n<span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:call</span>></span>\r\n<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:catch</span></span> <span class=\"na\">code=</span><span class=\"s\">\"*\"</span><span class=\"nt\">></span>\r\n  <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:call</span></span> <span class=\"na\">op=</span><span class=\"rsbop\">\"appSendEmail\"</span><span class=\"nt\">/></span>\r\n<span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:catch</span>></span>\r\n<span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:try</span>></span>\r\n</pre></div></pre>\r\nThrow and catch an exception.\r\nInside an <a href=\"pg_RSBcall.rst\">rsb:call</a>, an RSBException is thrown and caught. Inside the scope of the keyword, the rsb:ecode and rsb:emessage attributes are added to the current item and pushed out.\r\n<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:call</span></span> <span class=\"na\">op=</span><span class=\"rsbop\">\"...\"</span><span class=\"nt\">></span>\r\n  <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:throw</span></span> <span class=\"na\">code=</span><span class=\"s\">\"myerror\"</span> <span class=\"na\">description=</span><span class=\"s\">\"thedescription\"</span> <span class=\"na\">details=</span><span class=\"s\">\"Other Details.\"</span><span class=\"nt\">/></span>\r\n  <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:catch</span></span> <span class=\"na\">code=</span><span class=\"s\">\"myerror\"</span><span class=\"nt\">></span>\r\n    <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"<span class=\"rsbkey\">rsb:ecode</span>\"</span> <span class=\"na\">value=</span><span class=\"s\">\"<span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">_code</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span>\"</span><span class=\"nt\">/></span>\r\n    <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"<span class=\"rsbkey\">rsb:emessage</span>\"</span> <span class=\"na\">value=</span><span class=\"s\">\"<span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">_description</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span>: <span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">_details</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span>\"</span><span class=\"nt\">/></span>\r\n    <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:push</span>/></span>\r\n  <span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:catch</span>></span>\r\n<span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:call</span>></span>\r\n</pre></div></pre>\r\n\r\nCatch all exceptions:\r\n<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:catch</span></span> <span class=\"na\">code=</span><span class=\"s\">\"*\"</span><span class=\"nt\">></span>\r\n  An exception occurred. Code: <span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">_code</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span>, Message: <span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">_desc</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span>\r\n<span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:catch</span>></span>\r\n</pre></div></pre>\r\n\r\n\r\r\n<h2>See Also</h2>\r\r\n\r\n<ul><li><a href=\"pg_RSBtry.rst\">rsb:try</a>: Define a scope to catch exceptions.</li><li><a href=\"pg_RSBthrow.rst\">rsb:throw</a>: Force an exception.</li></ul>\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
    // The two marker strings come after the body rather than around it, and they are written back
    // to back with nothing between them.
    PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
    PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
  }

  /// <summary>
  /// Returns the page instance itself through a local of the base type, so the root keyword for
  /// this resolver is always this object and no new page is created.
  /// </summary>
  public HelpPageBase GetRootKeyWord()
  {
    HelpPageBase rsbcontrol = this;
    return rsbcontrol;
  }

  /// <summary>
  /// Does no rendering of its own: it hands this page and the context to HelpPageBase.ApplyContext,
  /// and Exec is not called from here directly.
  /// </summary>
  public void ExecRSB(ScriptContext ctxi)
  {
    HelpPageBase.ApplyContext(this, ctxi);
  }
}
}
