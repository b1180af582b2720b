/*
 * Produces the help page for the rsb:includec keyword as fixed HTML. Exec sets X-Frame-Options to
 * SAMEORIGIN when ContextFactory returns a wrapper and the validity depth is no more than 1. It
 * then writes the constant body and two trailing markers through PrintElement.WriteOutput. The
 * class resolves its root keyword to itself and passes itself to HelpPageBase.ApplyContext.
 */
namespace MelmeTro.help.mft {

  /// <summary>
  /// Same shape as the other help pages: sealed, internal, and free of fields.
  /// </summary>
  internal sealed class pg_RSBincludec_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
    
    /// <summary>
    /// Uses the same base constructor arguments as the sibling pages; HelpPageBase interprets them.
    /// </summary>
    public pg_RSBincludec_rst() : 
            base(null, null, null, "*") {
    }
    
    /// <summary>
    /// Follows the fixed order: header first when allowed, then the page, then the markers.
    /// </summary>
    protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
      QuadeRix.IFileAccessor hr0 = QuadeRix.ContextFactory.CreateWrapper();
      // Example: a wrapper with a depth of 0 gets the header, but a depth of 2 does not. A null
      // wrapper short-circuits before Depth() is called.
      if (((hr0 != null) 
                  && (ctxi.Format.Validity.Depth() <= 1))) {
        QuadeRix.IDirectoryWriter hr1 = hr0.CreateResponse();
        // Browsers that honour this header frame the page only from the same origin. It is set
        // before any body output.
        hr1.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }
      // The single constant body holds the layout table, the rsb:includec description, its one
      // file parameter, and an example that pairs rsb:cache with rsb:includec. The relative
      // stylesheet and script paths depend on where this page is served from.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n" +
                    "<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n" +
                    "<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n" +
                    "<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n" +
                    "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n" +
                    "  <tr id=\"whcontent\"> \r\n" +
                    "        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n" +
                    "      <div id='whsizer' style='width:280px;'>\r\n" +
                    "            \r\n" +
                    "      </div>\r\n" +
                    "    </td>\r\n" +
                    "        \r\n" +
                    "    <td > \r\n" +
                    "      <div id=whiframe>        \r\n" +
                    "                <div id=\"wrapper\">\r\n" +
                    "          <div id=\"content\">\r\n" +
                    "            <h1>rsb:includec</h1>\r\n\r\n\r\n\r\n\r\r\n" +
                    "<p>The <a href=\"pg_RSBincludec.rst\">rsb:includec</a> keyword is used to include the cached RSBScript of the " +
                    "specified file, if one exists in the cache. Otherwise, the original file is parsed. Like traditional includes " +
                    "in other programming languages, <a href=\"pg_RSBincludec.rst\">rsb:includec</a> is replaced by the contents of " +
                    "the file specified in the file parameter.</p>\r\r\n\r\r\n" +
                    "<p>\r\r\n<h2>Parameters</h2>\r\r\n\r\n" +
                    "<ul><li>file: The name of the file to be included.</li></ul>\r\n\r\n\r\r\n" +
                    "<h2>Control Attributes</h2>\r\r\n\r\n" +
                    "None\r\n\r\r\n" +
                    "<h2>Examples</h2>\r\r\n</p>\r\r\n\r\r\n" +
                    "<p>Import the cached CSS for a website's header: \r\n" +
                    "<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:cache</span></span> " +
                    "<span class=\"na\">file=</span><span class=\"s\">\"www/cache/ui/css/css.css\"</span> <span class=\"na\">dependency=</span>" +
                    "<span class=\"s\">\"~/ui/css/,~/ui/img/\"</span><span class=\"nt\">/></span>\r\n" +
                    "<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:includec</span></span> <span class=\"na\">file=</span>" +
                    "<span class=\"s\">\"~/ui/css/_header.css\"</span><span class=\"nt\">/></span>\r\n" +
                    "</pre></div></pre>\r\n" +
                    "</p>\r\r\n\r\n\r\n\r\n" +
                    "              </p>\r\n" +
                    "              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n" +
                    "            </div>\r\n" +
                    "          </div>\r\n" +
                    "                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n" +
                    "      </div>\r\n" +
                    "    </td>\r\n" +
                    "  </tr></table>\r\n\r\n" +
                    "<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n" +
                    "<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n" +
                    "<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n" +
                    "<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n" +
                    "<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n" +
                    "  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
      // Written after the full body, immediately followed by the end marker.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
    }
    
    /// <summary>
    /// Returns this instance as the root keyword.
    /// </summary>
    public QuadeRix.HelpPageBase GetRootKeyWord() {
      QuadeRix.HelpPageBase self = this;
      return self;
    }
    
    /// <summary>
    /// Delegates to HelpPageBase.ApplyContext with this page and ctxi.
    /// </summary>
    public void ExecRSB(QuadeRix.ScriptContext ctxi) {
      QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
    }
  }
}
