/*
 * Writes a static help page on very large message settings, streaming and AS2 Restart into the
 * output of the given script context. Exec optionally sets an X-Frame-Options header, depending on
 * the wrapper from ContextFactory and on the format depth. It then writes the page markup followed
 * by the begin and end markers. The IKeywordResolver members return the page itself or pass it
 * with the context to HelpPageBase.ApplyContext.
 */
using System.Text;
using QuadeRix;

namespace MelmeTro.help.mft
{
  internal sealed  class pg_vlm_rst : QuadeRix.HelpPageBase,  QuadeRix.IKeywordResolver
  {
    /// <summary>
    /// Passes null for the first three base arguments and "*" for the fourth.
    /// </summary>
    public pg_vlm_rst(): base(null, null, null, "*") { }
    /// <summary>
    /// Output goes to ctxi in a fixed order: header step, page markup, begin marker, end marker.
    /// </summary>
    protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
// A new wrapper is requested on every call, and a null result only skips the header step.
QuadeRix.IFileAccessor rsbx = QuadeRix.ContextFactory.CreateWrapper();
// For example, a wrapper plus a Depth() of 1 sets the header, while a Depth() of 3 leaves the
// response untouched.
if ((rsbx != null) && (ctxi.Format.Validity.Depth()) <= 1)
            {
                QuadeRix.IDirectoryWriter response = rsbx.CreateResponse();
                // SAMEORIGIN lets browsers frame this page only from the same origin, and it is
                // set before any page text is written.
                response.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
// The 50 MB figure and the Partners->Advanced path are page text only: nothing in this method
// checks file sizes or reads partner settings. The script tags at the end load the syntax
// highlighter core, its XML, PowerShell and C# brushes, and then help.js.
QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(
"\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n" +
"<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n" +
"<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n" +
"<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n" +
"<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n" +
"        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n" +
"      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n" +
"    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n" +
"          <div id=\"content\">\r\n            <h1> VLM Support (Very Large Messages)</h1>\r\n\r\n\r\n\r\n\r\r\n" +
"<p>This section will describe settings that should be used when sending VLM (Very Large Messages). These features " +
"are recommended when sending or receiving files\r\nlarger than 50 MB, and can be enabled on a per trading partner " +
"basis in the <b>Partners->Advanced->Very Large Message Support (VLM)</b> section of the application. \r\n</p>\r\r\n" +
"\r\r\n<p>\r\r\n<h2>Streaming</h2>\r\r\n</p>\r\r\n\r\r\n<p>\r\nWhen streaming is enabled for a trading partner, MelmeTro " +
"Connect will send files using HTTP Chunked Transfer Encoding, which allows large files to be \r\nsent without using " +
"a lot of memory. When this feature is not enabled, the entire AS2 request is assembled in memory prior to " +
"transmission, which can increase the memory requirement significantly for larger transmissions.\r\n</p>\r\r\n\r\r\n" +
"<p><i>Note:</i> HTTP Chunking is an optional feature in AS2, and not all trading partners will support this " +
"feature. Check with your trading partner to make sure they support HTTP Chunking before enabling this option.\r\n" +
"\r\n</p>\r\r\n\r\r\n<p>\r\r\n<h2>AS2 Restart</h2>\r\r\n</p>\r\r\n\r\r\n<p>\r\nAS2 Restart is another optional profile in " +
"AS2 that is used in VLM transmissions. AS2 Restart is used to resume transfers of very large AS2 transmissions in " +
"the event that a transmission was interrupted before it could be completed. The standards for AS2 Restart and other " +
"AS2 profiles are published at \r\nthe Drummond Group website. \r\n</p>\r\r\n\r\r\n" +
"<p><i>Note</i>: Not all trading partners will support AS2 Restart, so check with your trading partner to see if " +
"their AS2 solution supports AS2 Restart before enabling \r\nthis option.  \r\n\r\n\r\n</p>\r\r\n\r\n\r\n\r\n" +
"              </p>\r\n" +
"              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n" +
"            </div>\r\n          </div>\r\n" +
"                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n" +
"      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n" +
"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n" +
"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n" +
"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n" +
"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n" +
"<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
// The markers follow the page back to back, so the output holds nothing between them.
QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(
"<! -- BEGIN CONTENT -->", false, false), ctxi);
QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(
"<! -- END CONTENT -->", false, false), ctxi);
    }
    /// <summary>
    /// Returns this instance, so the page serves as its own root keyword.
    /// </summary>
    public QuadeRix.HelpPageBase  GetRootKeyWord() { return this; }
    /// <summary>
    /// Hands this page and ctxi to HelpPageBase.ApplyContext without doing other work.
    /// </summary>
    public  void  ExecRSB(QuadeRix.ScriptContext ctxi) { QuadeRix.HelpPageBase.ApplyContext(this, ctxi); }
  }
}
