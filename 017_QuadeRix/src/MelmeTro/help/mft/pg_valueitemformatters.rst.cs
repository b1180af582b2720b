/*
 * Writes a static help page on value formatters and their pipe syntax into the output of the given
 * script context. Exec sets an X-Frame-Options header only when ContextFactory supplies a wrapper
 * and the format depth is small enough. It then writes the page markup and the two marker strings
 * in that order. GetRootKeyWord returns the page itself, and ExecRSB hands the page and the
 * context to HelpPageBase.ApplyContext.
 */
using QuadeRix;

namespace MelmeTro.help.mft
{
  internal sealed  class pg_valueitemformatters_rst : QuadeRix.HelpPageBase,  QuadeRix.IKeywordResolver
  {
      internal sealed class FormatterState {
          internal QuadeRix.IEventLogWriter Arguments;
          internal QuadeRix.NumberParser Formatter;
      }
    /// <summary>
    /// Passes null for the first three base arguments and "*" for the fourth, with no other setup.
    /// </summary>
    public pg_valueitemformatters_rst(): base(null, null, null, "*") { }
    /// <summary>
    /// Output goes to ctxi in a fixed order: the optional header, then the page, then the begin and
    /// end markers.
    /// </summary>
    protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
QuadeRix.IFileAccessor rsbx = QuadeRix.ContextFactory.CreateWrapper();
// With a wrapper present, a Depth() of 0 or 1 sets the header, while 2 or more skips it. A null
// wrapper also skips it. In every case the page below is still written.
if ((rsbx != null) && (ctxi.Format.Validity.Depth()) <= 1)
            {
                QuadeRix.IDirectoryWriter response = rsbx.CreateResponse();
                // SAMEORIGIN limits framing of this page to pages of the same origin, and it is
                // set before any page text is written.
                response.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
// In the source, "\\[" emits \[, so the general syntax shows on the page as \[ item.attribute |
// formatter(parameters) | ...\]. The entity &lt; makes the browser show a literal < at the start
// of the example rsb tags. The replace and endswith examples are page text and are not run here.
QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(
"\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n" +
"<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n" +
"<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n" +
"<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n" +
"<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n" +
"        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n" +
"      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n" +
"    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n" +
"          <div id=\"content\">\r\n            <h1>Value Formatters</h1>\r\n\r\n\r\n\r\n\r\r\n" +
"<p>Value formatters enable you to generate new values with specific formatting. You can use value formatters to " +
"perform string, date, and math operations on values.</p>\r\r\n\r\r\n<p></p>\r\r\n\r\r\n" +
"<p>The general format for invoking formatters is\r\n<br/><pre>\\[ item.attribute | <i>formatter</i>(<i>parameters</i>) " +
"| <i>formatter</i> (<i>parameters</i>) | ...\\]</pre>\r\nwhere <i>formatter</i> is the name of the formatter and " +
"<i>parameters</i> is an optional set of parameters to control formatter output. Formatter output can be provided as " +
"input to another formatter with the pipe character (\"|\").\r\n\r\r\n<h2>Examples</h2>\r\r\n</p>\r\r\n\r\r\n" +
"<p><p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> " +
"<span class=\"na\">attr=</span><span class=\"rsbattr\">\"input1.id\"</span> <span class=\"na\">value=</span>" +
"<span class=\"s\">\"<span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">myid </span>" +
"<span class=\"rsbform\">| replace('*', '-')</span><span class=\"rsbbrace\">]</span>\"</span>" +
"<span class=\"nt\">/></span>\r\n</pre></div></pre>\r\n" +
"In this snippet any \"*\" character in the myid attribute's value is replaced by \"-\", and the resulting value is " +
"assigned to input1.id. \r\n" +
"<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:call</span></span> " +
"<span class=\"na\">op=</span><span class=\"rsbop\">\"fileListDir\"</span><span class=\"nt\">></span>\r\n" +
"  <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:check</span></span> <span class=\"na\">attr=</span>" +
"<span class=\"rsbattr\">\"name\"</span> <span class=\"na\">value=</span>" +
"<span class=\"s\">\"\\[filename|tolower | endswith('.log')\"</span><span class=\"nt\">></span>\r\n" +
"    <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:push</span>/></span>\r\n" +
"  <span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:check</span>></span>\r\n" +
"<span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:call</span>></span>\r\n</pre></div></pre>\r\n" +
"Here, two value formatters are chained with the pipe (\"|\") character. In the example, only .log files are pushed " +
"from the operation.\r\n\r\n\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n" +
"              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n" +
"            </div>\r\n          </div>\r\n" +
"                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n" +
"      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n" +
"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n" +
"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n" +
"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n" +
"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n" +
"<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
// The markers are written after the page and back to back, so nothing appears between them in the
// output.
QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(
"<! -- BEGIN CONTENT -->", false, false), ctxi);
QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(
"<! -- END CONTENT -->", false, false), ctxi);
    }
    /// <summary>
    /// Returns this instance as the root keyword.
    /// </summary>
    public QuadeRix.HelpPageBase  GetRootKeyWord() { return this; }
    /// <summary>
    /// Passes this page and ctxi to HelpPageBase.ApplyContext; no other work is done here.
    /// </summary>
    public  void  ExecRSB(QuadeRix.ScriptContext ctxi) { QuadeRix.HelpPageBase.ApplyContext(this, ctxi); }
  }
}
