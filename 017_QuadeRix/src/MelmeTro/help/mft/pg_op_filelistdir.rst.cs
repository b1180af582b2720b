/*
 * Produces the help page for the fileListDir operation. Its text documents the path, mask, recurse
 * and fileordir inputs and nine file: output attributes. Exec sets a SAMEORIGIN framing header
 * only when a wrapper exists and the validity depth is at most 1. It then writes the fixed markup
 * and the BEGIN/END marker pair. Resolving the root keyword yields this same instance, and ExecRSB
 * forwards it to HelpPageBase.ApplyContext.
 */
namespace MelmeTro.help.mft {
    /// <summary>
    /// The page and its keyword resolver are one object: HelpPageBase supplies Exec, and
    /// IKeywordResolver supplies the root lookup.
    /// </summary>
    internal sealed class pg_op_filelistdir_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
        public pg_op_filelistdir_rst() : 
                base(null, null, null, "*") {
        }
        
        /// <summary>
        /// Each call writes the header, if any, then the body, then the markers; nothing here keeps
        /// track of earlier calls.
        /// </summary>
        protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
            // The response is reachable only through this wrapper, so a null result means no
            // header can be set.
            QuadeRix.IFileAccessor ctx = QuadeRix.ContextFactory.CreateWrapper();
            // Both tests gate the header. For example, a wrapper with Depth() of 1 gets it, while
            // Depth() of 2 leaves only the body.
            if (((ctx != null) 
                        && (ctxi.Format.Validity.Depth() <= 1))) {
                QuadeRix.IDirectoryWriter response = ctx.CreateResponse();
                // Tells browsers to allow framing of this page only by pages from the same origin.
                // It is set before any output.
                response.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // The fileListDir text lists one required parameter (path), three optional ones (mask,
            // recurse, fileordir) and nine output attributes from file:fullname to file:isdir.
            // Every href and src is relative, so moving the page to another folder depth breaks
            // its styles and scripts.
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
                        "            <h1>fileListDir</h1>\r\n\r\n\r\n\r\n\r\r\n" +
                        "<p>Lists the files and directories in the specified path.</p>\r\r\n\r\r\n" +
                        "<p>          \r\r\n" +
                        "<h2>Required Parameters</h2>\r\r\n\r\n" +
                        "          <ul><li><b>path</b>: The path whose directories and files will be listed.\r\n" +
                        "        The default value is '.'.\r\n" +
                        "      </li></ul>\r\n" +
                        "          \r\r\n" +
                        "<h2>Optional Parameters</h2>\r\r\n\r\n" +
                        "          <ul><li><b>mask</b>: The pattern that will be used for filtering the result entries.\r\n" +
                        "        The default value is '*'.\r\n" +
                        "      </li><li><b>recurse</b>: To list entries recursively.\r\n" +
                        "   \r\n" +
                        "              The allowed values are 'false, true'.\r\n" +
                        "        The default value is 'false'.\r\n" +
                        "      </li><li><b>fileordir</b>: To list only files or directories.\r\n" +
                        "   \r\n" +
                        "              The allowed values are 'all, files, dirs'.\r\n" +
                        "        The default value is 'all'.\r\n" +
                        "      </li></ul>\r\n" +
                        "    \r\r\n" +
                        "<h2>Output Attributes</h2>\r\r\n\r\n" +
                        "    <ul><li><b>file:fullname</b>: The full path of the file or directory in the current entry.\r\n" +
                        "  </li><li><b>file:name</b>: The name of the file or directory in the current entry.\r\n" +
                        "  </li><li><b>file:mtime</b>: The time at which the file or directory in the current entry was written to.\r\n" +
                        "  </li><li><b>file:ctime</b>: The time at which the file or directory in the current entry was created.\r\n" +
                        "  </li><li><b>file:atime</b>: The time at which the file or directory in the current entry was last read from or written to.\r\n" +
                        "  </li><li><b>file:attributes</b>: A list of attributes of the file or directory in the current entry.\r\n" +
                        "  </li><li><b>file:extension</b>: The extension of the entry.\r\n" +
                        "  </li><li><b>file:size</b>: The size of the file in bytes.\r\n" +
                        "  </li><li><b>file:isdir</b>: Whether the entry is a file or directory.\r\n" +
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
            // The two markers are separate writes placed after the whole page, with nothing
            // written between them.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        }
        
        /// <summary>
        /// No search is done; the root keyword is this instance.
        /// </summary>
        public QuadeRix.HelpPageBase GetRootKeyWord() {
            return this;
        }
        
        /// <summary>
        /// Delegates fully to HelpPageBase.ApplyContext, passing this page as the target and ctxi
        /// unchanged.
        /// </summary>
        public void ExecRSB(QuadeRix.ScriptContext ctxi) {
            QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
        }
    }
}
