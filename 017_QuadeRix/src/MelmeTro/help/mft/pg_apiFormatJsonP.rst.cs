/*
 * Serves a fixed help page that explains JSONP output: a request carrying the $callback query
 * parameter gets its JSON result wrapped in a call to the named function. Exec may first add a
 * framing header through the response wrapper from ContextFactory. It then writes one large HTML
 * block and two marker strings through PrintElement.WriteOutput, all against the same script
 * context. The page keeps no fields, so every run writes the same markup.
 */
namespace MelmeTro.help.mft
{
    using System.Web;
    
    
    
    using System.Data.SqlClient;
    
    using System.Data.Common;
    
    
    
    using QuadeRix;
    
    
    
    
    
    
    
    internal sealed class pg_apiformatjsonp_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
    {
        
        /// <summary>
        /// Passes three nulls and "*" to the HelpPageBase constructor; the page takes no arguments
        /// of its own, so every instance starts configured alike.
        /// </summary>
        public pg_apiformatjsonp_rst() : 
                base(null, null, null, "*")
        {
        }
        
        /// <summary>
        /// Nested holder of five assembly-visible fields; it has only an empty constructor, so the
        /// strings start as null and Position as 0 until a caller sets them.
        /// </summary>
        internal sealed class RequestOptions
        {
            
            internal string Alias;
            
            internal string Source;
            
            internal string Key;
            
            internal int Position;
            
            internal string Tag;
            
            internal RequestOptions()
            {
            }
        }
        
        protected internal override void Exec(QuadeRix.ScriptContext ctxi)
        {
            // The wrapper may be null, in which case the header step is skipped and the page is
            // still written.
            QuadeRix.IFileAccessor ve = QuadeRix.ContextFactory.CreateWrapper();
            // The null test comes first, so Depth() is called only when a wrapper exists; the
            // header is added only when the format's validity depth is at most 1.
            if (((ve != null) 
                        && (ctxi.Format.Validity.Depth() <= 1)))
            {
                QuadeRix.IDirectoryWriter hz = ve.CreateResponse();
                // SAMEORIGIN lets browsers show this page in a frame only when the framing page
                // has the same origin; this step runs before the first WriteOutput call.
                hz.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // The page body holds four stylesheet links and a two-column layout table whose left
            // column keeps at least 290px for an empty sizer. It then has the JSONP heading, the
            // explanation and a request/response pair in pre blocks, spacer tables, and five
            // script tags for the highlighter and the help script. Every asset path is relative,
            // so each resolves against the page's own URL.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" " +
                        "/>\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css" +
                        "\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" h" +
                        "ref=\"../lib/" +
                        "syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" i" +
                        "d=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" styl" +
                        "e=\"min-width:290px;\">        \r\n      <div id=\'whsizer\' style=\'width:280px;\'>\r\n            \r\n      <" +
                        "/div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div " +
                        "id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>JSONP</h1>\r\n\r\n\r\n\r\n" +
                        "\r\r\n<p>You can request the JSONP format by adding the query parameter \"$callback" +
                        "=myCallback\" where \"myCallback\" is the name of the function you would lik" +
                        "e to wrap the JSON result.  See the example request and response below.\r\n" +
                        "\r\n\r\r\n<h3>Request</h3>\r\r\n\r\n\r\n<br/><pre>http://localhost:8001/api.torratia/Ports?$" +
                        "callback=myCallback</pre>\r\n\r\n\r\r\n<h3>Response</h3>\r\r\n\r\n\r\n<br/><pre>myCallback(\r\n  " +
                        "{\r\n    \"@odata.context\": \"http://localhost:8032/api.torratia/$metadata#Ports\"," +
                        "\r\n    \"value\": \\[\r\n      {\r\n        \"PortId\": \"Value A\", \r\n        \"PortType\": \"AS2\"" +
                        "\r\n      },\r\n      ...\r\n    \\]\r\n  }\r\n);</pre></p>\r\r\n\r\n\r\n\r\n              </p>\r\n            " +
                        "  <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></tab" +
                        "le>\r\n            </div>\r\n          </div>\r\n                  <table sty" +
                        "le=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </t" +
                        "d>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scrip" +
                        "ts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighl" +
                        "ighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../l" +
                        "ib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"te" +
                        "xt/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>" +
                        "\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n" +
                        "", false, false), ctxi);
            // Both markers come after the body as separate elements with the same two flags, with
            // nothing written between them.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        }
        
        /// <summary>
        /// The root keyword is the page itself, so this lookup never yields null or another page.
        /// </summary>
        public QuadeRix.HelpPageBase GetRootKeyWord()
        {
            QuadeRix.HelpPageBase r = this;
            return r;
        }
        
        /// <summary>
        /// Hands this page and the caller's context to the static HelpPageBase.ApplyContext, which
        /// decides what happens next.
        /// </summary>
        public void ExecRSB(QuadeRix.ScriptContext ctxi)
        {
            QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
        }
    }
}
