/*
 * Writes a fixed HTML fragment that lists the extra output formats and the input that requests
 * each one. Before writing, it sets a same-origin framing header on the response. That header is
 * set only when a file accessor exists and the format validity depth is at most 1. The two
 * IKeywordResolver members return the page itself as the root and pass a context to the base
 * class.
 */
using QuadeRix;


namespace MelmeTro.includes
{
    /** 
     * <summary>
     * Help section listing the additional output formats of the API.
     * </summary>
     */
    internal sealed class api_format_rst : HelpPageBase, IKeywordResolver
    {
        /**
         * <summary>
         * Constructor for type <c>api_format_rst</c>.
         * </summary>
         */
        public api_format_rst() : base(null, null, null, "*")
        {
        }
        /**
         * <summary>
         * Renders the table of additional formats.
         * </summary>
         */
        protected internal override void Exec(ScriptContext ctxi)
        {
            IFileAccessor accessor;

            bool skipHeader;
            IDirectoryWriter response;
            PrintElement print;
            accessor = ContextFactory.CreateWrapper();
            // The header step is skipped in two cases: CreateWrapper returned null, so there is no
            // response object to write to, or the depth is 2 or more. A depth of exactly 1 still
            // gets the header.
            skipHeader = accessor == null || ctxi.Format.Validity.Depth() > 1;
            if (!skipHeader)
            {
                response = accessor.CreateResponse();
                // With SAMEORIGIN, browsers show this page inside a frame only when the framing
                // page has the same origin.
                response.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // The markup has no bracketed tokens, so its output does not depend on any tag set by
            // an earlier step or include.
            print = new PrintElement("<h4>Additional Formats</h4>\r\n\r\n<p>\r\n  In addition to the default JSON OData format that all API resources and actions support, the following Web service formats are supported in all APIs.  The Input column describes the additional inputs required to request the specific format.\r\n</p>\r\n\r\n<table class=\"table xxs-table api-table\">\r\n  <thead>\r\n    <tr>\r\n      <th>Format</th>\r\n      <th>Input</th>\r\n      <th>Description</th>\r\n    </tr>\r\n  </thead>\r\n  <tbody>\r\n    <tr>\r\n      <td><span class=\"svc svc-atom\"></span> OData (Atom)</td>\r\n      <td>$format=Atom</td>\r\n      <td>An alternative XML item encoding for OData.</td>\r\n    </tr>\r\n    <tr>\r\n      <td><span class=\"svc svc-jsonp\"></span> JSONP</td>\r\n      <td>$callback=MyCallback</td>\r\n      <td>Output is converted into JSONP format for use in browser scripts.</td>\r\n    </tr>\r\n    <tr>\r\n      <td><span class=\"svc svc-rss\"></span> RSS</td>\r\n      <td>@RSS</td>\r\n      <td>Normal XML RSS 2.0 encoding, automatically formatted by many browsers.</td>\r\n    </tr>\r\n    <tr>\r\n      <td><span class=\"svc svc-soap\"></span> SOAP</td>\r\n      <td>@WSDL</td>\r\n      <td>Another XML item encoding format similar to RSS.</td>\r\n    </tr>\r\n    <tr>\r\n      <td><span class=\"svc svc-html\"></span> HTML</td>\r\n      <td>@HTML</td>\r\n      <td>Output is formatted as a basic HTML table.</td>\r\n    </tr>\r\n    <tr>\r\n      <td><span class=\"svc svc-csv\"></span> CSV</td>\r\n      <td>@CSV</td>\r\n      <td>Output is converted into comma-separated values for loading into spreadsheets.</td>\r\n    </tr>\r\n    <tr>\r\n      <td><span class=\"svc svc-tsv\"></span> TSV</td>\r\n      <td>@TSV</td>\r\n      <td>Output is converted into tab-separated values for loading into spreadsheets.</td>\r\n    </tr>\r\n  </tbody>\r\n</table>\r\n", false, false);
            PrintElement.WriteOutput(print, ctxi);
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
        /// Hands this page and the caller's context unchanged to the base class.
        /// </summary>
        public void ExecRSB(ScriptContext ctxi)
        {
            HelpPageBase.ApplyContext(this, ctxi);
        }
    }
}
