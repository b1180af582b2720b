/*
 * Serves a fixed help page that explains the OData Atom output. It can be requested with the
 * $format=atom query parameter or an Accept header of application/xml, and the example reply is an
 * Atom feed holding one entry. Exec first may set a header that limits framing to the same origin,
 * using the response wrapper from ContextFactory. It then writes the page as one HTML block
 * followed by two marker strings. GetRootKeyWord answers keyword lookups with the page itself, and
 * ExecRSB passes the page on to HelpPageBase.ApplyContext. No fields are kept, so every run emits
 * identical markup.
 */
namespace MelmeTro.help.mft
{
    using System;
    
    
    using System.Web;
    
    
    
    using System.Data.SqlClient;
    
    using System.Data.Common;
    
    
    
    using QuadeRix;
    
    
    
    
    
    
    
    internal sealed class pg_apiformatodata_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
    {
        
        /// <summary>
        /// Three nulls and "*" go to the base constructor; nothing varies per instance.
        /// </summary>
        public pg_apiformatodata_rst() : 
                base(null, null, null, "*")
        {
        }
        
        protected internal override void Exec(QuadeRix.ScriptContext ctxi)
        {
            // CreateWrapper may return null; then no header is set, but the page body below is
            // still written.
            QuadeRix.IFileAccessor ve = QuadeRix.ContextFactory.CreateWrapper();
            // Because && short-circuits, Depth() runs only when a wrapper exists; depths of 1 or
            // less get the header, deeper ones do not.
            if (((ve != null) 
                        && (ctxi.Format.Validity.Depth() <= 1)))
            {
                QuadeRix.IDirectoryWriter hz = ve.CreateResponse();
                // The header is set on the response object from CreateResponse, and this happens
                // before any WriteOutput call in this method.
                hz.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // One literal holds the whole page: stylesheet links, a layout table with a left
            // column of at least 290px, the "OData (Atom)" heading and its text. The sample reply
            // is XML inside a pre block: a feed whose single entry carries PortId and PortType as
            // typed properties. After it come spacer tables and five script tags for the
            // highlighter brushes and the help script. All paths are relative to the page's URL.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" " +
                        "/>\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css" +
                        "\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" h" +
                        "ref=\"../lib/" +
                        "syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" i" +
                        "d=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" styl" +
                        "e=\"min-width:290px;\">        \r\n      <div id=\'whsizer\' style=\'width:280px;\'>\r\n            \r\n      <" +
                        "/div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div " +
                        "id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>OData (Atom)</h1>\r\n\r\n\r\n\r\n" +
                        "\r\r\n<p>You can request the OData Atom format by adding the query parameter \"$form" +
                        "at=atom\" or by adding the HTTP Accept header with the value \"application/xml" +
                        "\" to the request.  See the example request and response below.\r\n\r\n\r\r\n<h" +
                        "3>Request</h3>\r\r\n\r\n\r\n<br/><pre>http://localhost:8001/api.torratia/Ports?$format=atom" +
                        "</pre>\r\n\r\n\r\r\n<h3>Response</h3>\r\r\n\r\n\r\n<br/><pre><?xml version=\"1.0\" encoding=\"UTF" +
                        "-8\"?>\r\n<feed xmlns=\"http://www.w3.org/2005/Atom\" xml:base=\"http://localhost:" +
                        "8032/api.torratia/\" xmlns:m=\"http://docs.oasis-open.org/odata/ns/metadata\" xmlns:i" +
                        "nfo=\"http://www.vendor.example/ns?BeldeVio/v2/\" xmlns:d=\"http://docs.oasis-open.org/" +
                        "odata/ns/data\">\r\n  <title type=\"text\">Ports</title>\r\n  <id>http://localhost:8032" +
                        "/api.torratia/Ports/</id>\r\n  <updated>2015-04-23T18:36:20-04:00</updated>\r\n  <en" +
                        "try>\r\n  <title>Value A</title><id>http://localhost:8032/api.torratia/Ports(\'Value " +
                        "A\')</id>\r\n  <category term=\"EvdeFen.Ports\" scheme=\"http://docs.oasis-open.org/odata" +
                        "/ns/scheme\" />\r\n  <link rel=\"edit\" title=\"Ports\" href=\"Ports(\'Value A\')\"/>\r\n  <con" +
                        "tent type=\"application/xml\">\r\n    <m:properties>\r\n      <d:PortId m:type=\"Strin" +
                        "g\">Value A</d:PortId>\r\n      <d:PortType m:type=\"String\">AS2</d:PortType>\r\n " +
                        "   </m:properties>\r\n  </content>\r\n  </entry>\r\n</feed></pre>\r\n</p>\r\r\n\r\n\r\n\r\n        " +
                        "      </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;" +
                        "</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n       " +
                        "           <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n   " +
                        "   </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib" +
                        "/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript" +
                        "\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"" +
                        "text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></scr" +
                        "ipt>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrus" +
                        "hCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script" +
                        ">\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
            // The two marker strings follow the body as separate elements with the same flags and
            // enclose nothing.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        }
        
        /// <summary>
        /// Returns this page as its own root keyword, so a resolver never gets null here.
        /// </summary>
        public QuadeRix.HelpPageBase GetRootKeyWord()
        {
            QuadeRix.HelpPageBase r = this;
            return r;
        }
        
        /// <summary>
        /// Delegates to the static HelpPageBase.ApplyContext with this page and the given context;
        /// nothing else happens in this method.
        /// </summary>
        public void ExecRSB(QuadeRix.ScriptContext ctxi)
        {
            QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
        }
    }
}
