/*
 * Produces the help page for the rsb:import keyword as fixed HTML, following the same steps as the
 * other help pages in this namespace. Exec may first add an X-Frame-Options header: it does so
 * only when ContextFactory returns a wrapper and the context's format validity depth is 0 or 1. It
 * then writes the constant body and two markers, in that order, to the output reached through
 * ctxi. Through IKeywordResolver, the class reports itself as its root keyword and forwards itself
 * and a context to HelpPageBase.ApplyContext. It holds no fields.
 */
namespace MelmeTro.help.mft {

  /// <summary>
  /// Internal and sealed; other code sees it only as a HelpPageBase or as an IKeywordResolver.
  /// </summary>
  internal sealed class pg_RSBimport_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
    
    /// <summary>
    /// Calls the base constructor with the same three nulls and "*" as the other help pages; their
    /// meaning lives in HelpPageBase.
    /// </summary>
    public pg_RSBimport_rst() : 
            base(null, null, null, "*") {
    }
    
    /// <summary>
    /// Builds the output for one request from ctxi alone. The header step has to run before the
    /// body is written so that it reaches the response ahead of any page text.
    /// </summary>
    protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
      // The wrapper comes from the factory with no input from ctxi. When it is null, the page is
      // still written, just without the extra header.
      QuadeRix.IFileAccessor hr0 = QuadeRix.ContextFactory.CreateWrapper();
      // The && evaluates left to right and stops early, so a null wrapper skips the Depth() call.
      // For a non-null wrapper, a depth of 1 sets the header, while a depth of 3 leaves it out.
      if (((hr0 != null) 
                  && (ctxi.Format.Validity.Depth() <= 1))) {
        // CreateResponse is called only when the header will be set, and the returned object is
        // used only on the next line.
        QuadeRix.IDirectoryWriter hr1 = hr0.CreateResponse();
        // With SAMEORIGIN, browsers that honour X-Frame-Options allow this page in a frame only
        // when the enclosing page comes from the same origin.
        hr1.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }
      // One constant string holds the entire page. It contains the stylesheet links, the layout
      // table, and the rsb:import text covering versioning, name simplification, the lib, ns and
      // prefix parameters, and two examples. The string ends with the script tags. Links to
      // pg_RSBimport.rst and the relative ../ paths resolve against this page's own URL. The
      // example markup is pre-escaped, with &lt; for <, so it displays as code rather than being
      // parsed.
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
                    "            <h1>rsb:import</h1>\r\n\r\n\r\n\r\n\r\r\n" +
                    "<p>The <a href=\"pg_RSBimport.rst\">rsb:import</a> keyword allows you to select the correct version of a library " +
                    "when more than one is available. Optionally, it also allows you to bind the specified version to a namespace prefix. </p>\r\r\n\r\r\n" +
                    "<p>You can use <a href=\"pg_RSBimport.rst\">rsb:import</a> to import a library from the Global Assembly Cache (GAC) " +
                    "or from outside the classpath. </p>\r\r\n\r\r\n" +
                    "<p>\r\r\n<h2>Connector Versioning</h2>\r\r\n</p>\r\r\n\r\r\n" +
                    "<p>The <a href=\"pg_RSBimport.rst\">rsb:import</a> keyword allows you to load multiple versions and then explicitly " +
                    "choose which version to use.</p>\r\r\n\r\r\n" +
                    "<p> \r\nFor the .NET edition, you can put connector and formatter assemblies into the GAC and use " +
                    "<a href=\"pg_RSBimport.rst\">rsb:import</a> to load the version you want in your scripts.</p>\r\r\n\r\r\n" +
                    "<p> \r\nFor the Java edition, you can put connector and formatter JAR files outside of the normal classpath " +
                    "(for example, in a subdirectory of your WEB-INF/lib folder), thus providing a way to keep multiple concurrent " +
                    "versions of the same JAR. The <a href=\"pg_RSBimport.rst\">rsb:import</a> keyword can then be used to select " +
                    "the JAR file to load.</p>\r\r\n\r\r\n" +
                    "<p> \r\n\r\r\n<h2>Name Simplification</h2>\r\r\n</p>\r\r\n\r\r\n" +
                    "<p>The <a href=\"pg_RSBimport.rst\">rsb:import</a> keyword can also help to simplify the name of an operation " +
                    "or formatter. For example, while custom formatters require the complete class name, you can use " +
                    "<a href=\"pg_RSBimport.rst\">rsb:import</a> to prefix the complete class name to a shorter name.</p>\r\r\n\r\r\n" +
                    "<p>\r\r\n<h2>Parameters</h2>\r\r\n\r\n" +
                    "<ul><li>    lib: The name of the library to import. In the .NET edition, this specifies the assembly name " +
                    "(preferably a fully qualified one). In the Java edition, this specifies the path to the JAR file.\r\n" +
                    "  </li><li>    ns: The namespace that the operation or formatter name will be bound to. The specified namespace " +
                    "will be given priority during the lookup. If not specified, the normal rules for finding the implementation " +
                    "class will be used.\r\n" +
                    "  </li><li>    prefix: The prefix to use to avoid name collisions when using operations or formatters that " +
                    "have the same name but are implemented in different libraries, different namespaces, or both. The ns attribute " +
                    "must be specified in addition to this parameter.\r\n" +
                    "  </li></ul>\r\n\r\n\r\r\n" +
                    "<h2>Control Attributes</h2>\r\r\n</p>\r\r\n\r\r\n" +
                    "<p>None\r\n\r\n\r\r\n" +
                    "<h2>Examples</h2>\r\r\n</p>\r\r\n\r\r\n" +
                    "<p>Load version 2.0 of a library:\r\n" +
                    "<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:import</span></span> " +
                    "<span class=\"na\">lib=</span><span class=\"s\">\"myops, Version=2.0.0.0\"</span> <span class=\"na\">ns=</span>" +
                    "<span class=\"s\">\"MyCompany.MyOps\"</span> <span class=\"na\">prefix=</span><span class=\"s\">\"my2\"</span>" +
                    "<span class=\"nt\">/></span>\r\n" +
                    "<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:call</span></span> <span class=\"na\">op=</span>" +
                    "<span class=\"rsbop\">\"my2.Operation\"</span> <span class=\"err\">...</span><span class=\"nt\">></span>\r\n" +
                    "</pre></div></pre>\r\n" +
                    "Apply a custom \"count\" formatter defined in CustomFormatters.jar:\r\n" +
                    "<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:import</span></span> " +
                    "<span class=\"na\">lib=</span><span class=\"s\">\"CustomFormatters.jar\"</span> <span class=\"na\">ns=</span>" +
                    "<span class=\"s\">\"com.mycompany.Formatters\"</span> <span class=\"na\">prefix=</span><span class=\"s\">\"cust\"</span>" +
                    "<span class=\"nt\">/></span>\r\n" +
                    "<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> <span class=\"na\">attr=</span>" +
                    "<span class=\"rsbattr\">\"size\"</span> <span class=\"na\">value=</span><span class=\"s\">\"" +
                    "<span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">elem.number </span><span class=\"rsbform\">| cust.count</span>" +
                    "<span class=\"rsbbrace\">]</span>\"</span><span class=\"nt\">/></span>\r\n" +
                    "</pre></div></pre>\r\n\t\t\r\n" +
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
      // The marker pair is written only after the full body, with no content between the two
      // markers.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
      // Last write of Exec; nothing follows the end marker.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
    }
    
    /// <summary>
    /// The root keyword of this page is the page itself. The local copy changes only the static
    /// type, not the object.
    /// </summary>
    public QuadeRix.HelpPageBase GetRootKeyWord() {
      QuadeRix.HelpPageBase self = this;
      return self;
    }
    
    /// <summary>
    /// Forwards to the static HelpPageBase.ApplyContext with this page and the given context; any
    /// effect comes from that method.
    /// </summary>
    public void ExecRSB(QuadeRix.ScriptContext ctxi) {
      QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
    }
  }
}
