/*
 * Renders a static help page on application-level logs, explaining the Application error prefix,
 * the Access request prefix, and where the logs are shown and downloaded. Exec sets a same-origin
 * framing header only when not nested, then writes the page and two markers. The IKeywordResolver
 * members return and apply the page itself. A small helper returns a control's parent.
 */
using QuadeRix;

namespace MelmeTro.help.mft
{
internal sealed class pg_applogs_rst : HelpPageBase, IKeywordResolver
{
    public pg_applogs_rst() : base(null, null, null, "*") { }

    protected internal override void Exec(ScriptContext ctxi)
    {
        IFileAccessor accessor = ContextFactory.CreateWrapper();
        IDirectoryWriter response;
        // A missing accessor or a depth greater than one both count as nested, and nested output
        // gets no header of its own.
        bool nested = accessor == null || ctxi.Format.Validity.Depth() > 1;
        if (!nested)
        {
            response = accessor.CreateResponse();
            // Restricts framing to same-origin pages and is applied before the body is written.
            response.SetHeader("X-Frame-Options", "SAMEORIGIN");
        }
        // The page text sits in the right-hand cell of the layout table, between fixed stylesheet
        // links at the top and the syntax highlighter and help scripts at the bottom.
        PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Application Logs</h1>\r\n\r\n\r\n\r\n\r\r\n<p>Application-level logs consist of requests made to the application's resources and any errors that are encountered by the application. The general error log and the access log can help you troubleshoot configuration errors and problems when sending and receiving. </p>\r\r\n\r\r\n<p>Application errors are prefixed with <i>Application</i> and contain any error messages that may have been encountered by the application during transfers. Access logs are prefixed with <i>Access</i> and contain details of any HTTP requests that were processed by the application.</p>\r\r\n\r\r\n<p>Application and access logs are displayed in the Status section. The logs can be downloaded by clicking Download Log File and specifying the history.\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
        // The BEGIN and END markers are written back to back after the body.
        PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
        PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
    }

    public HelpPageBase GetRootKeyWord()
    {
        // Returns this instance unchanged as the root keyword.
        return this;
    }

    public void ExecRSB(ScriptContext ctxi)
    {
        // Hands this page and the context to HelpPageBase.ApplyContext without writing output
        // itself.
        HelpPageBase.ApplyContext(this, ctxi);
    }

    /// <summary>The control's parent, the target a link button inside it posts back to.</summary>
    internal static System.Web.UI.Control FindAncestorControl<T0>(T0 control, int key1, int key2) where T0 : System.Web.UI.Control
    {
        // Only one level is climbed: the result comes from Parent alone, and neither integer
        // argument changes it.
        return control.Parent;
    }

}}
