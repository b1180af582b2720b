/*
 * Renders the help page for the API metadata endpoint. It first takes the same-origin header step,
 * then includes the config and page-URL fragments and builds the endpoint URL in page.url. Next it
 * prints a description with request and response examples, and it ends by including the additional
 * formats fragment. The order matters: page.url is built from page.puburl, so the includes must
 * run before that tag, and page.url must be set before the print that reads it.
 */
using System;

using QuadeRix;


namespace MelmeTro.pub
{
    /** 
     * <summary>
     * Help page for the metadata endpoint of the API.
     * </summary>
     */
    internal sealed class api_metadata_rst : HelpPageBase,IKeywordResolver
    {
        internal sealed class ApiMetadataState {
            internal string Content, Description, Label, Name, Path, Title, Token;
            internal QuadeRix.IRowWriter2 Context;
            internal QuadeRix.StreamWrapper Format;
            internal int Index, ItemCount, Offset;
            internal bool IsEnabled, IsSecure;
            internal byte[] Payload;
            internal QuadeRix.ElementList Reader, Writer;
        }
        /**
         * <summary>
         * Constructor for type <c>api_metadata_rst</c>.
         * </summary>
         */
        public api_metadata_rst() : base(null, null, null, "*")
        {
        }
        /**
         * <summary>
         * Renders the help page for the metadata endpoint.
         * </summary>
         */
        protected internal override void Exec(ScriptContext ctxi)
        {
            IFileAccessor accessor;

            bool skipHeader;
            IDirectoryWriter response;
            IncludeHandler include;
            SetTag setTag;
            PrintElement print;
            accessor = ContextFactory.CreateWrapper();
            // The header is set only when CreateWrapper returned an accessor and the depth is 1 or
            // less.
            skipHeader = accessor == null || ctxi.Format.Validity.Depth() > 1;
            if (!skipHeader)
            {
                response = accessor.CreateResponse();
                response.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // Both includes run before page.url is built. They are the only steps here that can
            // set page.puburl before the next tag reads it.
            include = new IncludeHandler("~/includes/config.rst", null, I());
            IncludeHandler.ExecuteIncluded(include, ctxi);
            include = new IncludeHandler("~/includes/pageurl.rst", null, I());
            IncludeHandler.ExecuteIncluded(include, ctxi);
            // Example: a page.puburl ending in "/" yields ".../api.torratia/$metadata". The header and
            // both request examples all use this value.
            setTag = new SetTag(null, "page.url", "[page.puburl]api.torratia/$metadata", null, null);
            SetTag.Execute(setTag, ctxi);
            // page.url and app.companyshort are resolved when this prints. The "| tolower" pipe
            // applies only to the auth-token header name in the curl example, so the schema
            // namespace and container names keep their case.
            print = new PrintElement("\r\n\r\n <h3 class=\"title\">/api.torratia/$metadata</h3>\r\n  \r\n  <p id=\"api-desc\">The metadata endpoint for the API. This URL will list all the metadata for the available resources and actions for the API. The metadata contains column and type information for all resources as well as input and output information for actions.</p>\r\n  \r\n  <h4>HTTP GET (<small>[page.url]</small>)</h4>\r\n    \r\n  <div class=\"btn-group pull-right\">\r\n    <button type=\"button\" class=\"btn btn-default dropdown-toggle format-btn\" data-toggle=\"dropdown\">\r\n      JavaScript <span class=\"caret\"></span>\r\n    </button>\r\n    <ul class=\"dropdown-menu\" role=\"menu\">\r\n      <li><a href=\"#\" onclick=\"rsb.getJavascript();\">JavaScript</a></li>\r\n      <li><a href=\"#\" onclick=\"rsb.getCURL();\">CURL</a></li>\r\n    </ul>\r\n  </div>\r\n  \r\n  <h4>Example</h4>\r\n  <div class=\"ex-curl\">\r\n    <h5>Request:</h5>\r\n    <kbd>curl --header \"x-[app.companyshort | tolower]-authtoken: MY_AUTH_TOKEN\" \"[page.url]\"</kbd>\r\n  </div>\r\n  \r\n  <div class=\"ex-javascript\">\r\n    <h5>Request:</h5>\r\n<pre><code class=\"javascript\">$.get(\"[page.url]\", { \"@authtoken\": \"MY_AUTH_TOKEN\" }, function(data) {\r\n$(\"#result\").html(data);\r\n});</code></pre>\r\n    \r\n    <h5>Response:</h5>\r\n<pre><code class=\"xml\">&lt;edmx:Edmx Version=\"4.0\" xmlns:edmx=\"http://docs.oasis-open.org/odata/ns/edmx\"&gt;\r\n  &lt;edmx:DataServices&gt;\r\n    &lt;Schema Namespace=\"[app.companyshort]\" xmlns=\"http://docs.oasis-open.org/odata/ns/edm\"&gt;\r\n      &lt;EntityType Name=\"Table1\"&gt;\r\n        &lt;Key>\r\n          &lt;PropertyRef Name=\"Id\" /&gt;\r\n        &lt;/Key&gt;\r\n        &lt;Property Name=\"Id\" Type=\"Edm.String\" Nullable=\"false\" MaxLength=\"255\" /&gt;\r\n        &lt;Property Name=\"Name\" Type=\"Edm.String\" Nullable=\"true\" MaxLength=\"100\" /&gt;\r\n        &lt;Property Name=\"Balance\" Type=\"Edm.Double\" Nullable=\"true\"/&gt;\r\n        &lt;Property Name=\"IsActive\" Type=\"Edm.Boolean\"/&gt;\r\n        &lt;Property Name=\"Number\" Type=\"Edm.Int32\" Nullable=\"true\"/&gt;\r\n        &lt;Property Name=\"TimeModified\" Type=\"Edm.DateTimeOffset\" Nullable=\"true\"/&gt;\r\n      &lt;/EntityType&gt;\r\n      &lt;EntityType Name=\"Table2\"&gt;\r\n        &lt;Key&gt;\r\n          &lt;PropertyRef Name=\"Id\" /&gt;\r\n        &lt;/Key&gt;\r\n        &lt;Property Name=\"Id\" Type=\"Edm.String\" Nullable=\"false\" MaxLength=\"255\" /&gt;\r\n        &lt;Property Name=\"Info\" Type=\"Edm.String\" Nullable=\"true\" MaxLength=\"100\" /&gt;\r\n        &lt;Property Name=\"TimeModified\" Type=\"Edm.DateTimeOffset\" Nullable=\"true\"/&gt;\r\n      &lt;/EntityType&gt;\r\n      &lt;ComplexType Name=\"Action1Output\"&gt;\r\n        &lt;Property Name=\"OutParam1\" Type=\"Edm.String\"/&gt;\r\n        &lt;Property Name=\"OutParam3\" Type=\"Edm.Int32\"/&gt;\r\n        &lt;Property Name=\"OutParam3\" Type=\"Edm.Boolean\"/&gt;\r\n      &lt;/ComplexType&gt;\r\n      &lt;EntityContainer Name=\"[app.companyshort]\"&gt;\r\n        &lt;EntitySet Name=\"Table1\" EntityType=\"[app.companyshort].Table1\" /&gt;\r\n        &lt;EntitySet Name=\"Table2\" EntityType=\"[app.companyshort].Table2\" /&gt;\r\n        &lt;ActionImport Name=\"Action1\" ReturnType=\"Collection([app.companyshort].Action1Output)\"&gt;\r\n          &lt;Parameter Name=\"InParam1\" Type=\"Edm.String\" Mode=\"IN\" Nullable=\"false\" /&gt;\r\n          &lt;Parameter Name=\"InParam2\" Type=\"Edm.String\" Mode=\"IN\" Nullable=\"false\" /&gt;\r\n          &lt;Parameter Name=\"InParam3\" Type=\"Edm.Int32\" Mode=\"IN\" Nullable=\"false\" /&gt;\r\n        &lt;/ActionImport&gt;\r\n      &lt;/EntityContainer&gt;\r\n    &lt;/Schema&gt;\r\n  &lt;/edmx:DataServices&gt;\r\n&lt;/edmx:Edmx&gt;</code></pre>\r\n  </div>\r\n  ", false, false);
            PrintElement.WriteOutput(print, ctxi);
            // Included last, so the additional formats table follows the examples in the same
            // output.
            include = new IncludeHandler("~/includes/api-format.rst", null, I());
            IncludeHandler.ExecuteIncluded(include, ctxi);
        }

        /// <summary>
        /// Returns this instance as the root keyword.
        /// </summary>
        public HelpPageBase GetRootKeyWord()
        {
            HelpPageBase root;
            root = this;
            return root;
        }

        /// <summary>
        /// Hands this page and the caller's context to the base class.
        /// </summary>
        public void ExecRSB(ScriptContext ctxi)
        {
            HelpPageBase.ApplyContext(this, ctxi);
        }
    }

}
