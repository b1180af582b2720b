/*
 * Produces the help page for the fileCreate operation. On each Exec it first may restrict framing
 * of the response to the same origin. It then writes a constant HTML page and two marker lines to
 * the ScriptContext through PrintElement.WriteOutput. The class also acts as its own keyword
 * resolver, and ExecRSB passes it to HelpPageBase.ApplyContext.
 */
namespace MelmeTro.help.mft {
    /// <summary>
    /// As a HelpPageBase it supplies Exec, and as an IKeywordResolver it returns itself as the
    /// root.
    /// </summary>
    internal sealed class pg_op_filecreate_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
        public pg_op_filecreate_rst() : 
                base(null, null, null, "*") {
        }
        
        /// <summary>
        /// Writes the header, if any, before the body, so the framing rule is in place ahead of the
        /// markup.
        /// </summary>
        protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
            // A null wrapper is allowed: the check below then skips the header, and the body is
            // still written.
            QuadeRix.IFileAccessor ctx = QuadeRix.ContextFactory.CreateWrapper();
            // With a wrapper present, Depth() values of 1 or below add the header; for example, 2
            // or more do not.
            if (((ctx != null) 
                        && (ctxi.Format.Validity.Depth() <= 1))) {
                QuadeRix.IDirectoryWriter response = ctx.CreateResponse();
                // SAMEORIGIN lets only pages from the same origin embed this help page in a frame.
                response.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // The fileCreate text lists one required parameter (file), four optional ones (force,
            // data, mode, encoding) and two output attributes. Stylesheets and scripts load from
            // paths relative to this page's URL, with the scripts placed after the content.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n" +
                        "<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n" +
                        "<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n" +
                        "<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n" +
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
                        "            <h1>fileCreate</h1>\r\n\r\n\r\n\r\n\r\r\n" +
                        "<p>Creates a text file, and optionally writes to it.</p>\r\r\n\r\r\n" +
                        "<p>          \r\r\n" +
                        "<h2>Required Parameters</h2>\r\r\n\r\n" +
                        "          <ul><li><b>file</b>: The name of the file to be created.\r\n" +
                        "      </li></ul>\r\n" +
                        "          \r\r\n" +
                        "<h2>Optional Parameters</h2>\r\r\n\r\n" +
                        "          <ul><li><b>force</b>: If force is set to true, the operation will create missing directories.\r\n" +
                        "   \r\n" +
                        "              The allowed values are 'true, false'.\r\n" +
                        "        The default value is 'true'.\r\n" +
                        "      </li><li><b>data</b>: The data to be written in the file.\r\n" +
                        "      </li><li><b>mode</b>: The mode of writing.\r\n" +
                        "   \r\n" +
                        "              The allowed values are 'truncate, append'.\r\n" +
                        "        The default value is 'truncate'.\r\n" +
                        "      </li><li><b>encoding</b>: The encoding of the file.\r\n" +
                        "        The default value is 'UTF-8'.\r\n" +
                        "      </li></ul>\r\n" +
                        "    \r\r\n" +
                        "<h2>Output Attributes</h2>\r\r\n\r\n" +
                        "    <ul><li><b>file:file</b>: The full path of the file created.\r\n" +
                        "  </li><li><b>file:cdate</b>: The creation date of the file.\r\n" +
                        "    </li></ul> </p>\r\r\n\r\n\r\n\r\n" +
                        "              </p>\r\n" +
                        "              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n" +
                        "            </div>\r\n" +
                        "          </div>\r\n" +
                        "                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n" +
                        "      </div>\r\n" +
                        "    </td>\r\n" +
                        "  </tr></table>\r\n\r\n" +
                        "<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n" +
                        "<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n" +
                        "<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n" +
                        "<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n" +
                        "<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n" +
                        "  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
            // The BEGIN and END markers are written back to back after the page, so nothing lies
            // between them.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        }
        
        /// <summary>
        /// Returns the page itself, so no separate resolver object exists.
        /// </summary>
        public QuadeRix.HelpPageBase GetRootKeyWord() {
            return this;
        }
        
        /// <summary>
        /// Passes this page and ctxi to HelpPageBase.ApplyContext, which does all of the work.
        /// </summary>
        public void ExecRSB(QuadeRix.ScriptContext ctxi) {
            QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
        }
    }
}
