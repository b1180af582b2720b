/*
 * Renders a static help page that shows how API entities are read, created, updated and deleted
 * over HTTP, with example GET, POST, PUT and DELETE requests against a Ports collection and their
 * JSON replies. Exec first works out whether it is running at top level, and only then gets a
 * response object and sets a framing header. It then writes the whole page as one HTML block,
 * followed by two marker strings. GetRootKeyWord and ExecRSB satisfy IKeywordResolver by returning
 * the page itself and passing it to HelpPageBase.ApplyContext.
 */
using QuadeRix;

namespace MelmeTro.help.mft
{
internal sealed class pg_apiresources_rst : HelpPageBase, IKeywordResolver
{
    /// <summary>
    /// Passes null for the first three base arguments and "*" for the last, the same values that
    /// each help page in this folder uses.
    /// </summary>
    public pg_apiresources_rst() : base(null, null, null, "*") { }

    protected internal override void Exec(ScriptContext ctxi)
    {
        IFileAccessor accessor = ContextFactory.CreateWrapper();
        IDirectoryWriter response;
        // The page counts as nested when no accessor is available or when the format validity
        // depth is above one. For example, depth 1 with an accessor gives false and the header is
        // set, while depth 2 gives true and the header step is skipped.
        bool nested = accessor == null || ctxi.Format.Validity.Depth() > 1;
        if (!nested)
        {
            // Reached only when accessor is non-null, because a null accessor has already made
            // nested true.
            response = accessor.CreateResponse();
            // SAMEORIGIN tells browsers to allow this page inside a frame only when the framing
            // page has the same origin; it is set before any WriteOutput call.
            response.SetHeader("X-Frame-Options", "SAMEORIGIN");
        }
        // The whole page is one literal: stylesheet links resolved relative to the help folder, a
        // two-column layout table whose left cell holds an empty 280px sizer div, the Resources
        // content in the right cell, and script tags placed last so they load after the markup
        // above them.
        PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>Resources</h1>\r\n\r\n\r\n\r\n\r\r\n<p>Entities can be accessed using the following HTTP methods:\r\n\r\n\r\r\n<h3>GET</h3>\r\r\n</p>\r\r\n\r\r\n<p>An HTTP GET request can be used to retrieve an entity or a set of entities from the server. Below is an example request for an entire collection:\r\n<br/><pre>GET https://localhost:8032/api.torratia/Ports</pre>\r\n\r\n\r\nBelow is the corresponding response:\r\n<br/><pre>{\r\n  \"@odata.context\":\"http://localhost:8032/api.torratia/$metadata#Ports\",\r\n  \"value\":\\[\r\n  { \"PortId\": \"PortId_1\", \"PortId\": \"PortId_1\", \"PortType\": \"PortType_1\"},\r\n  { \"PortId\": \"PortId_2\", \"PortId\": \"PortId_2\", \"PortType\": \"PortType_2\"},\r\n  { \"PortId\": \"PortId_3\", \"PortId\": \"PortId_3\", \"PortType\": \"PortType_3\"}\r\n \\]\r\n} </pre>\r\n\r\r\n<h3>POST</h3>\r\r\n</p>\r\r\n\r\r\n<p>An HTTP POST request can be used to create a new entity. The request must contain the inputs required to create the entity.\r\nBelow is an example request:\r\n<br/><pre>POST https://localhost:8032/api.torratia/Ports\r\n{\r\n  \"PortId\": \"PortId_1\", \"PortType\": \"PortType_1\" \r\n}</pre>\r\nBelow is the corresponding response:\r\n<br/><pre>{\"@odata.context\":\"http://localhost:8032/api.torratia/$metadata#Ports\",\"value\":\\[{ \"PortId\": \"PortId_1\", \"PortType\": \"PortType_2\" }\\]}</pre>\r\n\r\r\n<h3>PUT</h3>\r\r\n</p>\r\r\n\r\r\n<p>An HTTP PUT request can be used to update an entity. The primary key is required. Below is an example request:\r\n<br/><pre>PUT http://localhost:8032/api.torratia/Ports('PortId_1') \r\n{\r\n  \"PortId\": \"PortId_1\", \"PortType\": \"PortType_1\"\r\n}</pre>\r\nBelow is the corresponding response:\r\n<br/><pre>{\"@odata.context\":\"http://localhost:8032/api.torratia/$metadata#Ports/$entity\",  \"PortId\": \"PortId_1\", \"PortId\": \"PortId_1\", \"PortType\": \"PortType_1\"}</pre>\r\n\r\r\n<h3>DELETE</h3>\r\r\n</p>\r\r\n\r\r\n<p>An HTTP DELETE request can be used to delete an entity. The primary key is reuqired. Below is an example request:\r\n<br/><pre>DELETE https://localhost:8032/api.torratia/Ports/('PortId_1')</pre>\r\nThe response is empty with a \"204 No Content\" HTTP status line.\r\n\r\n\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
        PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
        // The BEGIN and END markers are written one after the other, after the closing script
        // tags, with nothing between them.
        PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
    }

    public HelpPageBase GetRootKeyWord()
    {
        // Returns the page itself, so the resolver and the page are the same object.
        return this;
    }

    public void ExecRSB(ScriptContext ctxi)
    {
        // Hands this page and the caller's context to the static ApplyContext and writes no output
        // of its own.
        HelpPageBase.ApplyContext(this, ctxi);
    }

}}
