/*
 * Renders a static help page listing typical server status codes for API entity requests, from 200
 * OK through 501 Not Implemented, each with a short description, in a two-column table. Exec sets
 * a same-origin framing header only when the page is served at top level, then writes the full
 * HTML body and two marker strings in that order. The IKeywordResolver members return the page
 * itself and pass it to HelpPageBase.ApplyContext.
 */
using QuadeRix;

namespace MelmeTro.help.mft
{
internal sealed class pg_apiresponses_rst : HelpPageBase, IKeywordResolver
{
    public pg_apiresponses_rst() : base(null, null, null, "*") { }

    protected internal override void Exec(ScriptContext ctxi)
    {
        IFileAccessor accessor = ContextFactory.CreateWrapper();
        IDirectoryWriter response;
        // True when ContextFactory returned no accessor or the validity depth is above one; with a
        // depth of 3 the page is treated as nested and no response header is touched.
        bool nested = accessor == null || ctxi.Format.Validity.Depth() > 1;
        if (!nested)
        {
            // The null case has already made nested true, so accessor is non-null here.
            response = accessor.CreateResponse();
            // The header restricts framing to same-origin pages and is applied before the body is
            // written.
            response.SetHeader("X-Frame-Options", "SAMEORIGIN");
        }
        // Emitted as a single literal. The status table sits inside the content div, and its first
        // row is hidden with display none, so the visible rows start at 200 OK.
        PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>Server Responses</h1>\r\n\r\n\r\n\r\n\r\r\n<p>Below is a list of typical server responses to API entities and descriptions of when to expect such responses.\r\n\r\n<p /><center><table class='table'><tr style='display: none;'><td /><td /></tr><tr><td style=\"white-space:nowrap\">200 OK</td><td>The request was processed by the server without error.</td></tr><tr><td style=\"white-space:nowrap\">201 Created</td><td>The request was successful and the specified entity was created by the server.</td></tr><tr><td style=\"white-space:nowrap\">204 No Content</td><td>A request returns this status if the requested entity has a null value or the service applies a return=minimal preference.</td></tr><tr><td style=\"white-space:nowrap\">400 Bad Request</td><td>The request was not understood or was missing required parameters.</td></tr><tr><td style=\"white-space:nowrap\">401 Unauthorized</td><td>The user was not authenticated or authorized to access this entity.</td></tr><tr><td style=\"white-space:nowrap\">403 Forbidden</td><td>Access is denied to this entity.</td></tr><tr><td style=\"white-space:nowrap\">404 Not Found</td><td>The entity does not exist.</td></tr><tr><td style=\"white-space:nowrap\">405 Method Not Allowed</td><td>The HTTP method specified is not allowed for this entity.</td></tr><tr><td style=\"white-space:nowrap\">501 Not Implemented</td><td>The server does not support the functionality required to fulfill the request. This response is returned when the server does not recognize the request method and is not capable of supporting it for any entity. </td></tr></table></center><p />\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
        // Both marker strings follow the closing script tags, so they land after the page body
        // with nothing written between them.
        PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
        PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
    }

    public HelpPageBase GetRootKeyWord()
    {
        // The page is its own root keyword; no other object is looked up.
        return this;
    }

    public void ExecRSB(ScriptContext ctxi)
    {
        // Delegates to the static ApplyContext with this page and the caller's context; nothing is
        // written here directly.
        HelpPageBase.ApplyContext(this, ctxi);
    }

}}
