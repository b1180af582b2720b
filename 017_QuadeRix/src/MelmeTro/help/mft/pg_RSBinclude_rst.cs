/*
 * Serves the help page for the rsb:include keyword. When run, it may first add an anti-framing
 * HTTP header, then writes one fixed block of HTML and two marker strings through the script
 * context it is given. The page keeps no state of its own, so every run emits the same markup, and
 * only the header step depends on the context.
 */
namespace MelmeTro.help.mft
{
  /// <summary>
  /// Implements both HelpPageBase and IKeywordResolver, so the object that Exec renders is also the
  /// one GetRootKeyWord hands back.
  /// </summary>
  internal sealed class pg_RSBinclude_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
  {
    /// <summary>
    /// Passes three nulls and "*" to the base constructor and sets no field, so the instance holds
    /// nothing beyond what the base keeps.
    /// </summary>
    public pg_RSBinclude_rst() : base(null, null, null, "*")
    {
    }

    protected internal override void Exec(QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.IFileAccessor accessor = QuadeRix.ContextFactory.CreateWrapper();
      // The && short-circuits, so Depth() is read only when CreateWrapper returned an object. The
      // header is added only when that depth is at most 1 (for example 0 or 1) and is skipped for
      // 2 or more.
      bool flag = accessor != null && ctxi.Format.Validity.Depth() <= 1;
      if (flag)
      {
        QuadeRix.IDirectoryWriter writer = accessor.CreateResponse();
        // SAMEORIGIN tells browsers to show this page inside a frame only when the framing page
        // has the same origin. It is set before any markup is written because HTTP headers go
        // ahead of the body.
        writer.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }
      // The stylesheet and script paths are relative, so they resolve against this page's own URL
      // and break if the page is served from another folder depth. The example code writes its
      // opening brackets as \[ because each \\[ in the C# text becomes \[ in the output.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>rsb:include</h1>\r\n\r\n\r\n\r\n\r\r\n<p>The <a href=\"pg_RSBinclude.rst\">rsb:include</a> keyword is used to include RSBScript from other files. Like traditional includes in other programming languages, <a href=\"pg_RSBinclude.rst\">rsb:include</a> is replaced by the contents of the file specified in the file parameter.</p>\r\r\n\r\r\n<p>\r\r\n<h2>Parameters</h2>\r\r\n\r\n<ul><li>file | document: The name of the file to be included. </li><li>language: The language the file was written in. \r\n  </li></ul>\r\n\r\r\n<h2>Control Attributes</h2>\r\r\n\r\nNone\r\n\r\r\n<h2>Examples</h2>\r\r\n</p>\r\r\n\r\r\n<p>Import certain attributes (companyname, copyright) in each script without duplication:\r\n<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:include</span></span> <span class=\"na\">file=</span><span class=\"s\">\"globals.rsb\"</span><span class=\"nt\">/></span> \r\n<span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">companyname</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span> \r\n<span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">copyright</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span> \r\n<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:call</span></span> <span class=\"err\">...</span><span class=\"nt\">></span>\r\n</pre></div></pre>\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
      // The BEGIN marker follows the whole page body rather than coming before it, and it gets the
      // same two false flags as the body element.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
    }

    public QuadeRix.HelpPageBase GetRootKeyWord()
    {
      QuadeRix.HelpPageBase result = this;
      return result;
    }

    public void ExecRSB(QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
    }
  }
}
