/*
 * Serves the help page for the rsb:if keyword as fixed HTML. When Exec runs, it first asks
 * ContextFactory for a wrapper. If one comes back and the context's format validity depth is at
 * most 1, it adds an X-Frame-Options header to the response. It then writes one constant page body
 * through PrintElement.WriteOutput, followed by two marker strings. The class also acts as an
 * IKeywordResolver: it names itself as the root keyword and passes itself, with a context, to
 * HelpPageBase.ApplyContext. It declares no fields, so an instance carries no state from one call
 * to the next.
 */
namespace MelmeTro.help.mft {

  /// <summary>
  /// Sealed and internal, so the page is only reachable inside this assembly through HelpPageBase
  /// or IKeywordResolver. pg_RSBimport_rst and pg_RSBincludec_rst have the same members and the
  /// same steps; they differ only in the HTML they write.
  /// </summary>
  internal sealed class pg_RSBif_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
    
    /// <summary>
    /// Passes three nulls and "*" to the base constructor. What each argument selects is decided in
    /// HelpPageBase, and the other help pages pass the same four values.
    /// </summary>
    public pg_RSBif_rst() : 
            base(null, null, null, "*") {
    }
    
    /// <summary>
    /// Writes the whole response for this page in a fixed order: the optional header, then the
    /// body, then the two markers. ctxi supplies only the depth check and the target that
    /// WriteOutput writes to.
    /// </summary>
    protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
      // CreateWrapper takes nothing from ctxi, so its result depends on the factory alone. A null
      // result only skips the header step; the page body is still written.
      QuadeRix.IFileAccessor hr0 = QuadeRix.ContextFactory.CreateWrapper();
      // Both conditions must hold. With a wrapper and a depth of 0 or 1, the header is set; with a
      // wrapper and a depth of 2 or more, it is not. The null test comes first and &&
      // short-circuits, so Depth() is never called when there is no wrapper.
      if (((hr0 != null) 
                  && (ctxi.Format.Validity.Depth() <= 1))) {
        // The response object is obtained only inside this branch and is used for this one header.
        QuadeRix.IDirectoryWriter hr1 = hr0.CreateResponse();
        // SAMEORIGIN tells browsers that honour X-Frame-Options to show this page in a frame only
        // when the framing page has the same origin. The header is set before this method writes
        // any body text.
        hr1.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }
      // The body is a single constant string. It holds the stylesheet links, a layout table whose
      // left cell contains an empty sizer div, the rsb:if text with its parameters and examples,
      // and then the script tags. Every href and src is relative, so each resolves against the URL
      // this page is served from; serving the page from another directory depth changes where they
      // point. Angle brackets inside the examples are already written as &lt; so that they show as
      // text.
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
                    "            <h1>rsb:if</h1>\r\n\r\n\r\n\r\n\r\r\n" +
                    "<p>You can use the <a href=\"pg_RSBif.rst\">rsb:if</a> keyword to evaluate expressions " +
                    "that can contain items, attributes, and values. The scope of the keyword is executed " +
                    "if the specified expression evaluates to true.\r\n\r\n\r\r\n" +
                    "<h2>Parameters</h2>\r\r\n</p>\r\r\n\r\r\n" +
                    "<p><ul><li>exp: The expression to evaluate. You can make string, date, and numeric comparisons.</li>" +
                    "<li>attr: The name of the attribute to compare the value of. The value of an attribute can be checked " +
                    "for a matching value or for the values null or notnull.</li>" +
                    "<li>value: The value to compare with the value of the attribute specified by attr. </li>" +
                    "<li>item: The item that contains the attribute being compared.</li>" +
                    "<li>operator: The name of the operator to compare the operands specified by attr and value. " +
                    "Allowed values: null, notnull, hasvalue, equals, equalsignorecase, notequals, lessthan, and greaterthan. " +
                    "Default: notnull.</li>" +
                    "<li>action: The action to perform if the expression evaluates to true. Allowed values: break, continue.</li></ul>\r\n\r\n\r\r\n" +
                    "<h2>Control Attributes</h2>\r\r\n</p>\r\r\n\r\r\n" +
                    "<p>None\r\n\r\r\n" +
                    "<h2>Examples</h2>\r\r\n</p>\r\r\n\r\r\n" +
                    "<p>Evaluate a simple comparison of two values:\r\n" +
                    "<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:if</span></span> " +
                    "<span class=\"na\">exp=</span><span class=\"s\">\"<span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">attr</span>" +
                    "<span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span> == 10\"</span><span class=\"nt\">></span>\r\n" +
                    "</pre></div></pre>\r\n\r\n" +
                    "Evaluate the equality of a given value and the value of a given attribute:\r\n" +
                    "<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> " +
                    "<span class=\"na\">attr=</span><span class=\"rsbattr\">\"attr1\"</span> <span class=\"na\">value=</span>" +
                    "<span class=\"s\">\"value1\"</span><span class=\"nt\">/></span>\r\n" +
                    "<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> <span class=\"na\">attr=</span>" +
                    "<span class=\"rsbattr\">\"attr2\"</span> <span class=\"na\">value=</span><span class=\"s\">\"value2\"</span>" +
                    "<span class=\"nt\">/></span>\r\n" +
                    "<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:if</span></span> <span class=\"na\">attr=</span>" +
                    "<span class=\"rsbattr\">\"attr1\"</span> <span class=\"na\">value=</span><span class=\"s\">\"" +
                    "<span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">attr2</span><span class=\"rsbform\"></span>" +
                    "<span class=\"rsbbrace\">]</span>\"</span> <span class=\"na\">operator=</span><span class=\"s\">\"notequals\"</span>" +
                    "<span class=\"nt\">></span> <span class=\"c\">&lt;!-- Evaluates to true --></span>\r\n" +
                    "<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:else</span>></span>\r\n" +
                    "False\r\n" +
                    "<span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:else</span>></span>\r\n" +
                    "True\r\n" +
                    "<span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:if</span>></span>\r\n" +
                    "</pre></div></pre>\r\n\r\n" +
                    "Evaluate whether an attribute exists:\r\n" +
                    "<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> " +
                    "<span class=\"na\">attr=</span><span class=\"rsbattr\">\"exists\"</span> <span class=\"na\">value=</span>" +
                    "<span class=\"s\">\"true\"</span><span class=\"nt\">/></span>\r\n" +
                    "<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:if</span></span> <span class=\"na\">attr=</span>" +
                    "<span class=\"rsbattr\">\"exists\"</span><span class=\"nt\">></span> <span class=\"c\">&lt;!-- Evaluates to true --></span>\r\n" +
                    "<span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">exists</span><span class=\"rsbform\"></span>" +
                    "<span class=\"rsbbrace\">]</span>\r\n" +
                    "<span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:if</span>></span>\r\n" +
                    "</pre></div></pre>\r\n\r\n\r\r\n" +
                    "<h2>See Also</h2>\r\r\n</p>\r\r\n\r\r\n" +
                    "<p><ul><li><a href=\"pg_RSBexists.rst\">rsb:exists</a>: Check that an attribute has a value in the specified item.</li>" +
                    "<li><a href=\"pg_RSBequals.rst\">rsb:equals</a>: Create a block that is executed when equality is met.</li></ul>\r\n\r\n" +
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
      // The begin and end markers come after the whole page, including the script tags, and
      // nothing is written between them.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
      // The end marker is the last thing Exec writes.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
    }
    
    /// <summary>
    /// Returns this instance, so the page is its own root keyword; the local variable only gives
    /// the value the static type HelpPageBase.
    /// </summary>
    public QuadeRix.HelpPageBase GetRootKeyWord() {
      QuadeRix.HelpPageBase self = this;
      return self;
    }
    
    /// <summary>
    /// Hands this page and the caller's context to the static HelpPageBase.ApplyContext. Whatever
    /// that step does is decided there, not in this class.
    /// </summary>
    public void ExecRSB(QuadeRix.ScriptContext ctxi) {
      QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
    }
  }
}
