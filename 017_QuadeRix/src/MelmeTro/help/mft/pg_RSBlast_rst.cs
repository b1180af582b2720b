/*
 * Renders the help page for rsb:last. The page explains that keywords in its scope run once after
 * the last item of an rsb:call or rsb:enum feed and not at all for an empty feed, and it gives a
 * table-building example and a link to rsb:first. Exec may first add a SAMEORIGIN frame header,
 * then writes the page literal and two marker strings to the script context. The other two methods
 * expose the same instance as a keyword resolver.
 */
namespace MelmeTro.help.mft
{
  internal sealed class pg_RSBlast_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
  {
    /// <summary>
    /// Same base arguments as the other pages here (three nulls and "*"); no state is set.
    /// </summary>
    public pg_RSBlast_rst() : base(null, null, null, "*")
    {
    }

    protected internal override void Exec(QuadeRix.ScriptContext ctxi)
    {
      // Add security headers https://www.owasp.org/index.php/List_of_useful_HTTP_headers
      QuadeRix.IFileAccessor accessor = QuadeRix.ContextFactory.CreateWrapper();

      // prevent framing in other sites
      bool flag = accessor != null && ctxi.Format.Validity.Depth() <= 1;
      // The header branch runs only when both conditions hold. A null accessor, or a depth of 2 or
      // more, skips it, and the body below is written either way.
      if (flag)
      {
        // This writer serves only the header; the page body goes through PrintElement.WriteOutput
        // and ctxi.
        QuadeRix.IDirectoryWriter writer = accessor.CreateResponse();
        // Calling SetHeader before the first WriteOutput keeps the header ahead of the body, as
        // HTTP requires.
        writer.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }
      
      // The example builds an HTML table. The rsb:first block opens the table and writes a header
      // row of attribute names via rsb:enum and _attr. Each item then adds a tr of _value cells,
      // and the rsb:last block closes the table. Brackets in the example come out as \[ because of
      // the \\[ escape in the C# text.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>rsb:last</h1>\r\n\r\n\r\n\r\n\r\r\n<p>RSBScript keywords within the scope of the <a href=\"pg_RSBlast.rst\">rsb:last</a> keyword will only be executed after the last item is encountered and only if there were items returned by <a href=\"pg_RSBcall.rst\">rsb:call</a> or <a href=\"pg_RSBenum.rst\">rsb:enum</a>.</p>\r\r\n\r\r\n<p>An <a href=\"pg_RSBlast.rst\">rsb:last</a> statement is executed only after the last item is processed; it maintains access to the last item in the feed. If the scope has no items, then neither <a href=\"pg_RSBfirst.rst\">rsb:first</a> nor <a href=\"pg_RSBlast.rst\">rsb:last</a> are executed.</p>\r\r\n\r\r\n<p>\r\r\n<h2>Parameters</h2>\r\r\n\r\nNone\r\n\r\n\r\r\n<h2>Control Attributes</h2>\r\r\n\r\nNone\r\n\r\n\r\r\n<h2>Examples</h2>\r\r\n</p>\r\r\n\r\r\n<p>Create an HTML table from a feed where each item is represented as a row:\r\n<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:call</span></span> <span class=\"na\">op=</span><span class=\"rsbop\">\"listCustomers\"</span><span class=\"nt\">></span>\r\n  <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:first</span>></span>\r\n    <span class=\"nt\">&lt;table></span>\r\n    <span class=\"nt\">&lt;thead></span>\r\n      <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:enum</span></span> <span class=\"na\">item=</span><span class=\"rsbattr\">\"customer\"</span><span class=\"nt\">></span>\r\n        <span class=\"nt\">&lt;td></span><span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">_attr</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span><span class=\"nt\">&lt;/td></span>\r\n      <span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:enum</span>></span>\r\n    <span class=\"nt\">&lt;/thead></span>\r\n  <span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:first</span>></span>\r\n  <span class=\"nt\">&lt;tr></span>\r\n    <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:enum</span></span> <span class=\"na\">item=</span><span class=\"rsbattr\">\"customer\"</span><span class=\"nt\">></span>\r\n      <span class=\"nt\">&lt;td></span><span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">_value</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span><span class=\"nt\">&lt;/td></span>\r\n    <span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:enum</span>></span>\r\n  <span class=\"nt\">&lt;/tr></span>\r\n  <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:last</span>></span>\r\n    <span class=\"nt\">&lt;/table></span>\r\n  <span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:last</span>></span>\r\n<span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:call</span>></span>\r\n</pre></div></pre>\r\n\r\n\r\r\n<h2>See Also</h2>\r\r\n\r\n<ul><li><a href=\"pg_RSBfirst.rst\">rsb:first</a>: Execute a code block only for the first iteration.</li></ul>\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
      // The BEGIN and END markers are written after the full body, one call after the other.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
    }

    public QuadeRix.HelpPageBase GetRootKeyWord()
    {
      // The page is its own root keyword, so the same instance comes back on every call.
      QuadeRix.HelpPageBase result = this;
      return result;
    }

    public void ExecRSB(QuadeRix.ScriptContext ctxi)
    {
      // Defers entirely to the static HelpPageBase.ApplyContext, passing this page and the
      // context.
      QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
    }
  }
}
