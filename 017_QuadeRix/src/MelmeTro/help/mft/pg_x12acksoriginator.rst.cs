/*
 * Writes a static help page on requesting and routing X12 acknowledgements into the output of the
 * given script context. Exec may set an X-Frame-Options header first, when ContextFactory returns
 * a wrapper and the format depth is 1 or less. It then writes the page markup and the two marker
 * strings in that order. GetRootKeyWord and ExecRSB let the page act as its own keyword resolver
 * and pass it with the context to HelpPageBase.ApplyContext.
 */
using QuadeRix;

namespace MelmeTro.help.mft
{
  internal sealed  class pg_x12acksoriginator_rst : QuadeRix.HelpPageBase,  QuadeRix.IKeywordResolver
  {
    /// <summary>
    /// Passes null for the first three base arguments and "*" for the fourth.
    /// </summary>
    public pg_x12acksoriginator_rst(): base(null, null, null, "*") { }
    /// <summary>
    /// Output goes to ctxi in a fixed order: the optional header, the page markup, then the begin
    /// and end markers.
    /// </summary>
    protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
QuadeRix.IFileAccessor rsbx = QuadeRix.ContextFactory.CreateWrapper();
// Both parts must hold for the header step: a null wrapper or a Depth() of 2 or more skips it. In
// either case the page is still written.
if ((rsbx != null) && (ctxi.Format.Validity.Depth()) <= 1)
            {
                QuadeRix.IDirectoryWriter response = rsbx.CreateResponse();
                // SAMEORIGIN restricts framing of this page to the same origin, and it is set
                // before any page text is written.
                response.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
// The diagram src "img/x12-ack-receive.png" is relative, so the browser looks for it in an img
// folder beside this page's URL. It is drawn at a fixed 640 by 408 pixels. The TA1 Expected,
// Functional ACK Expected and Route ACKs to Port settings are page text only; this method reads
// none of them.
QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(
"\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n" +
"<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n" +
"<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n" +
"<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n" +
"<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n" +
"        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n" +
"      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n" +
"    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n" +
"          <div id=\"content\">\r\n            <h1> Message Originator</h1>\r\n\r\n\r\n\r\n\r\r\n" +
"<p>\r\r\n<h2>Requesting Acknowledgements</h2>\r\r\n\r\n\r\nXML->X12 ports can be configured so that both interchange " +
"and functional acknowledgements can be requested for an interchange. Select the TA1 Expected and Functional ACK " +
"Expected checkboxes in the Settings tab of the port to direct the port to maintain a Pending ACK status for the " +
"transmission until the appropriate acknowledgements have been returned and processed.\r\n</p>\r\r\n\r\r\n" +
"<p><br /><center><img src=\"img/x12-ack-receive.png\" height=408 width=640/></center></p>\r\r\n\r\r\n" +
"<p>\r\nThe above sketch shows a complete message exchange from the standpoint of the message originator. An " +
"X12->XML port generates the document to be exchanged <b>(1)</b> and holds it in a Pending ACK state. The trading " +
"partner processes the transmission in their business logic and creates acknowledgements in accordance with the " +
"configured exchange parameters and the bidirectional agreement between parties <b>(2)</b>. When the " +
"acknowledgements are returned, they are parsed with and X12->XML port and routed to the original XML->X12 port to " +
"resolve the status of the transfer <b>(3)</b>.\r\n</p>\r\r\n\r\r\n<p>\r\n\r\r\n<h2>Processing Acknowledgements</h2>\r\r\n" +
"</p>\r\r\n\r\r\n<p>When interchange and functional X12 acknowledgements are received at an X12->XML port, the port " +
"can be configured to automatically route any detected acknowledgements to the XML->X12 port that first generated " +
"the transmission: Select the XML->X12 port in the Route ACKs to Port menu in the settings for the X12->XML port.\r\n" +
" </p>\r\r\n\r\r\n<p>The configured XML->X12 port will then pair the acknowledgements to the original message and " +
"resolve the matching message. \r\n\r\n\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n" +
"              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n" +
"            </div>\r\n          </div>\r\n" +
"                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n" +
"      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n" +
"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n" +
"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n" +
"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n" +
"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n" +
"<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
// The markers are written after the page and one directly after the other, so no text sits between
// them.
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
    /// Passes this page and ctxi on to HelpPageBase.ApplyContext and does nothing else.
    /// </summary>
    public  void  ExecRSB(QuadeRix.ScriptContext ctxi) { QuadeRix.HelpPageBase.ApplyContext(this, ctxi); }
  }
}
