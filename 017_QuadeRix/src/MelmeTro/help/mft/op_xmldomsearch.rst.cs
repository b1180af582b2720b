/*
 * Renders the xmlDOMSearch help page as fixed markup. Exec may set an X-Frame-Options header
 * through a ContextFactory accessor. It then writes the page body and two marker comments, in that
 * order, to the given ScriptContext. The nested SearchState type holds a single field and has no
 * behaviour.
 */
namespace MelmeTro.help.mft {
    using QuadeRix;
    
    
    /// <summary>
    /// As an IKeywordResolver, it resolves to itself via GetRootKeyWord.
    /// </summary>
    internal sealed class pg_op_xmldomsearch_rst : HelpPageBase, IKeywordResolver {
        
        /// <summary>
        /// Forwards three nulls and "*" to HelpPageBase, with no other initialisation.
        /// </summary>
        public pg_op_xmldomsearch_rst() : 
                base(null, null, null, "*") {
        }
        
        /// <summary>
        /// The header decision is made before any markup is written. The body is written in every
        /// case.
        /// </summary>
        protected internal override void Exec(ScriptContext ctxi) {
            // If this is null, the && below returns false without calling Depth().
            IFileAccessor ahnv = ContextFactory.CreateWrapper();
            // The header is skipped when the wrapper is null or Validity.Depth() is greater than 1.
            if (((ahnv != null) 
                        && (ctxi.Format.Validity.Depth() <= 1))) {
                IDirectoryWriter ahnx = ahnv.CreateResponse();
                // SAMEORIGIN lets browsers frame the page only from the same origin. For example,
                // the header is set at depth 1 and not at depth 2.
                ahnx.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // The literal documents xmlDOMSearch, with xpath as required, uri and handle as
            // optional, and xpath as the output. The relative stylesheet and script paths resolve
            // against this page's URL.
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
                "            <h1>xmlDOMSearch</h1>\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\r\n" +
                "<p>Loop from an XML document.</p>\r\r\n" +
                "\r\r\n" +
                "<p>          \r\r\n" +
                "<h2>Required Parameters</h2>\r\r\n" +
                "\r\n" +
                "          <ul><li><b>xpath</b>: The XPath of the specified segment.\r\n" +
                "      </li></ul>\r\n" +
                "          \r\r\n" +
                "<h2>Optional Parameters</h2>\r\r\n" +
                "\r\n" +
                "          <ul><li><b>uri</b>: An XML file URI. \r\n" +
                "      </li><li><b>handle</b>: The handle of the specified XML reader.\r\n" +
                "      </li></ul>\r\n" +
                "    \r\r\n" +
                "<h2>Output Attributes</h2>\r\r\n" +
                "\r\n" +
                "    <ul><li><b>xpath</b>: The XPaths that match the specified input.\r\n" +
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
            // Both markers are written separately after the body, with nothing between them.
            PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
            PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
        }
        
        /// <summary>
        /// Returns this instance as a HelpPageBase, with no lookup.
        /// </summary>
        public HelpPageBase GetRootKeyWord() {
            HelpPageBase x = this;
            return x;
        }
        
        /// <summary>
        /// Leaves everything to HelpPageBase.ApplyContext and writes no markup here.
        /// </summary>
        public void ExecRSB(ScriptContext ctxi) {
            HelpPageBase.ApplyContext(this, ctxi);
        }
        
        /// <summary>
        /// Has no constructor, so SearchOptions starts as null until a caller assigns it.
        /// </summary>
        internal sealed class SearchState {
            
            internal QuadeRix.ObjectTable SearchOptions;
        }
    }
}
