/*
 * Serves a fixed help page that explains RSS output, which is asked for by adding the @rss query
 * parameter. The example reply is an RSS 2.0 channel with one item carrying PortId and PortType.
 * On Exec the page may first set a header limiting framing to the same origin, through the wrapper
 * from ContextFactory. It then streams one HTML block and two marker strings through
 * PrintElement.WriteOutput with the same script context. GetRootKeyWord returns the page itself,
 * and ExecRSB hands it to HelpPageBase.ApplyContext. The class holds no fields, so every run
 * writes the same markup.
 */
namespace MelmeTro.help.mft
{
    using System.Web;
    
    
    
    using System.Data.SqlClient;
    
    using System.Data.Common;
    
    
    
    using QuadeRix;
    
    
    
    
    
    
    
    internal sealed class pg_apiformatrss_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
    {
        
        /// <summary>
        /// The base constructor gets three nulls and "*"; instances take no arguments and so are
        /// all alike.
        /// </summary>
        public pg_apiformatrss_rst() : 
                base(null, null, null, "*")
        {
        }
        
        protected internal override void Exec(QuadeRix.ScriptContext ctxi)
        {
            // A null wrapper only skips the header; the page is written either way.
            QuadeRix.IFileAccessor ve = QuadeRix.ContextFactory.CreateWrapper();
            // Depth() is reached only after the null test passes; the header goes out when the
            // depth is 1 or less, for example 0 or 1, and not for 2.
            if (((ve != null) 
                        && (ctxi.Format.Validity.Depth() <= 1)))
            {
                QuadeRix.IDirectoryWriter hz = ve.CreateResponse();
                // SAMEORIGIN makes browsers refuse to show the page inside a frame from another
                // origin; this runs before anything is written.
                hz.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // The full page as one literal: stylesheet links and a two-column table whose left
            // column has a 290px minimum and an empty sizer. It holds the RSS heading and text, a
            // request and an XML sample reply in pre blocks, spacer tables, and five script tags
            // for the syntax highlighter and the help script. Each path is relative, so it
            // resolves from the page's URL.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" " +
                        "/>\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css" +
                        "\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" h" +
                        "ref=\"../lib/" +
                        "syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" i" +
                        "d=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" styl" +
                        "e=\"min-width:290px;\">        \r\n      <div id=\'whsizer\' style=\'width:280px;\'>\r\n            \r\n      <" +
                        "/div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div " +
                        "id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>RSS</h1>\r\n\r\n\r\n\r\n" +
                        "\r\r\n<p>You can request the RSS format by adding the query parameter \"@rss\" to the" +
                        " request.  See the example request and response below.\r\n\r\n\r\r\n<h3>Request<" +
                        "/h3>\r\r\n\r\n\r\n<br/><pre>http://localhost:8001/api.torratia/Ports?@rss</pre>\r\n\r\n\r\r\n<h" +
                        "3>Response</h3>\r\r\n\r\n\r\n<br/><pre><rss xmlns:rsb=\"http://www.vendor.example/ns?BeldeVio/v" +
                        "2/\" xmlns:ls=\"http://www.microsoft.com/schemas/rss/core/2005\" xmlns:dc=\"http://p" +
                        "url.org/dc/elements/1.1/\" xmlns:x=\"http://www.vendor.example/ns?BeldeVio/v2/anonymous/" +
                        "\" xmlns:odata=\"http://www.vendor.example/ns?BeldeVio/v2/anonymous/\" xmlns:info=\"http:/" +
                        "/www.vendor.example/ns?BeldeVio/v2/anonymous/\" xmlns:data=\"http://www.vendor.example/ns?Rsb" +
                        "Ops/v2/anonymous/\" version=\"2.0\">\r\n  <channel>\r\n    <description>Retrieves and " +
                        "updates Ports information</description>\r\n    <generator>MelmeTro - http://www.v" +
                        "endor.example</generator>\r\n    <link>http://localhost:8032/api.torratia/Ports?@html</link>" +
                        "\r\n    <title>Ports</title>\r\n    <item xmlns:x=\"http://www.vendor.example/ns?BeldeVio/v2/anon" +
                        "ymous/\">\r\n      <x:PortId>Value A</x:PortId>\r\n      <x:PortType>AS2</x:PortType>" +
                        "\r\n    </item>\r\n  </channel>\r\n</rss></pre>\r\n</p>\r\r\n\r\n\r\n\r\n              </p>" +
                        "\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></" +
                        "tbody></table>\r\n            </div>\r\n          </div>\r\n                 " +
                        " <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>" +
                        "\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntax" +
                        "highlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"" +
                        "../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/jav" +
                        "ascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n" +
                        "<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp" +
                        ".js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  " +
                        "\r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
            // The markers follow the body as two separate elements with the same flags and nothing
            // between them.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        }
        
        /// <summary>
        /// Answers the keyword lookup with this page, so the result is never null.
        /// </summary>
        public QuadeRix.HelpPageBase GetRootKeyWord()
        {
            QuadeRix.HelpPageBase r = this;
            return r;
        }
        
        /// <summary>
        /// Passes this page and the context to the static HelpPageBase.ApplyContext, which decides
        /// the rest.
        /// </summary>
        public void ExecRSB(QuadeRix.ScriptContext ctxi)
        {
            QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
        }
    }
}
