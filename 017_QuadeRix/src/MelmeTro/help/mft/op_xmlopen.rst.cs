/*
 * Renders the xmlOpen help page. Exec may set an X-Frame-Options header, then writes a fixed
 * markup block and two marker comments, in that order, to the ScriptContext. GetRootKeyWord and
 * ExecRSB delegate to nothing beyond the page itself and HelpPageBase.ApplyContext. No state is
 * kept between calls.
 */
namespace MelmeTro.help.mft {
    using QuadeRix;
    
    
    /// <summary>
    /// Sealed and without fields, so Exec's output depends on the context only through the header
    /// check.
    /// </summary>
    internal sealed class pg_op_xmlopen_rst : HelpPageBase, IKeywordResolver {
        
        /// <summary>
        /// Passes three nulls and "*" to HelpPageBase.
        /// </summary>
        public pg_op_xmlopen_rst() : 
                base(null, null, null, "*") {
        }
        
        /// <summary>
        /// The header step precedes the body write, and the body is written either way.
        /// </summary>
        protected internal override void Exec(ScriptContext ctxi) {
            IFileAccessor ahnv = ContextFactory.CreateWrapper();
            // The header is set only when the accessor is non-null and Validity.Depth() is 0 or 1.
            // For example, a depth of 2 skips it, and a null accessor returns before Depth() is
            // called.
            if (((ahnv != null) 
                        && (ctxi.Format.Validity.Depth() <= 1))) {
                IDirectoryWriter ahnx = ahnv.CreateResponse();
                // SAMEORIGIN limits browser framing to pages of the same origin.
                ahnx.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // The literal documents xmlOpen. It lists uri and mode as required, with mode allowing
            // READ or WRITE and defaulting to READ. The outputs are handle and warning#. Its
            // relative links resolve against the page's URL.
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
                "            <h1>xmlOpen</h1>\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\r\n" +
                "<p>Begin read or write an XML document. </p>\r\r\n" +
                "\r\r\n" +
                "<p>          \r\r\n" +
                "<h2>Required Parameters</h2>\r\r\n" +
                "\r\n" +
                "          <ul><li><b>uri</b>: An XML file URI. \r\n" +
                "      </li><li><b>mode</b>: Indicates whether the file can be read or written.\r\n" +
                "             \r\n" +
                "\t\t          The allowed values are 'READ, WRITE'.\r\n" +
                "        The default value is 'READ'.\r\n" +
                "      </li></ul>\r\n" +
                "    \r\r\n" +
                "<h2>Output Attributes</h2>\r\r\n" +
                "\r\n" +
                "    <ul><li><b>handle</b>: The handle of the specified XML reader or writer.\r\n" +
                "  </li><li><b>warning#</b>: The warnings of the specified XML reader or writer.\r\n" +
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
            // The markers are written separately after the body, with no content between them.
            PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
            PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
        }
        
        /// <summary>
        /// Returns this instance, upcast, with no lookup.
        /// </summary>
        public HelpPageBase GetRootKeyWord() {
            HelpPageBase x = this;
            return x;
        }
        
        /// <summary>
        /// Writes nothing itself; the page and context go to HelpPageBase.ApplyContext.
        /// </summary>
        public void ExecRSB(ScriptContext ctxi) {
            HelpPageBase.ApplyContext(this, ctxi);
        }
    }
}
