/*
 * Renders the xmlDOMGet help page. Exec may add an X-Frame-Options header, then writes a fixed
 * HTML block and two marker comments to the ScriptContext in that order. GetRootKeyWord resolves
 * the page to itself, and ExecRSB passes the page and context on to HelpPageBase.ApplyContext.
 * Because nothing is stored between calls, every Exec writes the same markup.
 */
namespace MelmeTro.help.mft {
    using QuadeRix;
    
    
    /// <summary>
    /// Sealed, with no fields, so the only per-call input is the ScriptContext given to Exec or
    /// ExecRSB.
    /// </summary>
    internal sealed class pg_op_xmldomget_rst : HelpPageBase, IKeywordResolver {
        
        /// <summary>
        /// Forwards three nulls and "*" to HelpPageBase, with no other setup.
        /// </summary>
        public pg_op_xmldomget_rst() : 
                base(null, null, null, "*") {
        }
        
        /// <summary>
        /// The header step runs before the body is written, and the body is written whether or not
        /// the header was set.
        /// </summary>
        protected internal override void Exec(ScriptContext ctxi) {
            IFileAccessor ahnv = ContextFactory.CreateWrapper();
            // Both conditions must hold: the accessor must be non-null and Validity.Depth() must
            // be at most 1. For example, a depth of 2, or a null accessor, skips the header; a
            // null accessor also stops before Depth() is called.
            if (((ahnv != null) 
                        && (ctxi.Format.Validity.Depth() <= 1))) {
                IDirectoryWriter ahnx = ahnv.CreateResponse();
                // SAMEORIGIN restricts browser framing of the page to pages of the same origin.
                ahnx.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // The literal documents xmlDOMGet. map:* pairs an attribute name with an XPath; for
            // example, map:item set to /rss/channel/item pushes an attribute item holding the
            // matched values. The optional inputs are uri, handle, repeatelement# and repeatmode
            // (ITEM or ARRAY, default ITEM), and * is the output. The relative links resolve
            // against the page's URL.
            PrintElement.WriteOutput(new PrintElement(
                "\r\n" +
                "\r\n" +
                "<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n" +
                "<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n" +
                "<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n" +
                "<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n" +
                "\r\n" +
                "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n" +
                "  <tr id=\"whcontent\"> \r\n" +
                "        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n" +
                "      <div id='whsizer' style='width:280px;'>\r\n" +
                "            \r\n" +
                "      </div>\r\n" +
                "    </td>\r\n" +
                "        \r\n" +
                "    <td > \r\n" +
                "      <div id=whiframe>        \r\n" +
                "                <div id=\"wrapper\">\r\n" +
                "          <div id=\"content\">\r\n" +
                "            <h1>xmlDOMGet</h1>\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\r\n" +
                "<p>Get values from an XML document.</p>\r\r\n" +
                "\r\r\n" +
                "<p>          \r\r\n" +
                "<h2>Required Parameters</h2>\r\r\n" +
                "\r\n" +
                "          <ul><li><b>map:*</b>: This set of inputs contains one or more mappings of an attribute name and an XPath that specifies the value or values to retrieve from the XML document. For example, the attribute name map:item that has a value of /rss/channel/item will push an attribute named item with the value or values of the items returned from the XPath.\r\n" +
                "      </li></ul>\r\n" +
                "          \r\r\n" +
                "<h2>Optional Parameters</h2>\r\r\n" +
                "\r\n" +
                "          <ul><li><b>uri</b>: An XML file URI. \r\n" +
                "      </li><li><b>handle</b>: The handle of the specified XML reader.\r\n" +
                "      </li><li><b>repeatelement#</b>: The XPath to an element that is repeated in the document (for example, /rss/channel/item).\r\n" +
                "      </li><li><b>repeatmode</b>: The push mode.\r\n" +
                "   \r\n" +
                "              The allowed values are 'ITEM, ARRAY'.\r\n" +
                "        The default value is 'ITEM'.\r\n" +
                "      </li></ul>\r\n" +
                "    \r\r\n" +
                "<h2>Output Attributes</h2>\r\r\n" +
                "\r\n" +
                "    <ul><li><b>*</b>: The elements and the attributes found within each item element.\r\n" +
                "    </li></ul> </p>\r\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\n" +
                "              </p>\r\n" +
                "              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n" +
                "            </div>\r\n" +
                "          </div>\r\n" +
                "                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n" +
                "      </div>\r\n" +
                "    </td>\r\n" +
                "  </tr></table>\r\n" +
                "\r\n" +
                "<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n" +
                "<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n" +
                "<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n" +
                "<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n" +
                "<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n" +
                "  \r\n" +
                "\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\n", false, false), ctxi);
            // The markers are written separately after the body, with nothing between them.
            PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
            PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
        }
        
        /// <summary>
        /// Returns this same instance, upcast, with no lookup.
        /// </summary>
        public HelpPageBase GetRootKeyWord() {
            HelpPageBase x = this;
            return x;
        }
        
        /// <summary>
        /// Writes nothing directly; all handling is left to HelpPageBase.ApplyContext.
        /// </summary>
        public void ExecRSB(ScriptContext ctxi) {
            HelpPageBase.ApplyContext(this, ctxi);
        }
    }
}
