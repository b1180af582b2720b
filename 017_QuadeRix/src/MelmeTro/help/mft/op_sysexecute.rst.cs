/*
 * Renders the sysExecute help page as fixed HTML. Exec may set an X-Frame-Options header through
 * an accessor from ContextFactory. It then writes one markup block followed by two marker comments
 * to the given ScriptContext. The page keeps no state between calls, so repeated Execs write
 * identical markup.
 */
namespace MelmeTro.help.mft {
    using QuadeRix;
    
    
    /// <summary>
    /// As an IKeywordResolver, the page resolves to itself through GetRootKeyWord.
    /// </summary>
    internal sealed class pg_op_sysexecute_rst : HelpPageBase, IKeywordResolver {
        
        /// <summary>
        /// Passes three nulls and "*" to HelpPageBase. The page needs no further setup.
        /// </summary>
        public pg_op_sysexecute_rst() : 
                base(null, null, null, "*") {
        }
        
        /// <summary>
        /// Every write goes to ctxi. The header decision must come first so that it is made before
        /// any markup is written in this method.
        /// </summary>
        protected internal override void Exec(ScriptContext ctxi) {
            // The header below is set only on this accessor's response, and a null accessor leaves
            // Depth() uncalled.
            IFileAccessor ahnv = ContextFactory.CreateWrapper();
            // No header is set when the wrapper is null or Validity.Depth() is above 1; the page is written
            // in either case.
            if (((ahnv != null) 
                        && (ctxi.Format.Validity.Depth() <= 1))) {
                IDirectoryWriter ahnx = ahnv.CreateResponse();
                // With SAMEORIGIN, browsers allow framing only from the same origin. For example,
                // a context at Depth() 0 or 1 gets the header.
                ahnx.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // The single literal documents sysExecute. It lists name as required, and arguments,
            // directory (default '.') and timeout as optional. The timeout is in seconds, defaults
            // to 60, and -1 means no timeout. The outputs are sys:output and sys:error. The
            // relative hrefs and srcs resolve against this page's URL.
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
                "            <h1>sysExecute</h1>\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\r\n" +
                "<p>Executes a program or command.</p>\r\r\n" +
                "\r\r\n" +
                "<p>          \r\r\n" +
                "<h2>Required Parameters</h2>\r\r\n" +
                "\r\n" +
                "          <ul><li><b>name</b>: The name of the command or program to execute.\r\n" +
                "      </li></ul>\r\n" +
                "          \r\r\n" +
                "<h2>Optional Parameters</h2>\r\r\n" +
                "\r\n" +
                "          <ul><li><b>arguments</b>: The command line arguments for the command or program.\r\n" +
                "      </li><li><b>directory</b>: The directory to start the command or program in.\r\n" +
                "        The default value is '.'.\r\n" +
                "      </li><li><b>timeout</b>: The maximum amount of time (in seconds) to wait for the command or program.  Use -1 to indicate no timeout.\r\n" +
                "        The default value is '60'.\r\n" +
                "      </li></ul>\r\n" +
                "    \r\r\n" +
                "<h2>Output Attributes</h2>\r\r\n" +
                "\r\n" +
                "    <ul><li><b>sys:output</b>: The output of the command or program.\r\n" +
                "  </li><li><b>sys:error</b>: The error output, if any, of the command or program.\r\n" +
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
            // The two markers follow the body as separate writes, with no content written between
            // them.
            PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
            PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
        }
        
        /// <summary>
        /// Returns this instance as a HelpPageBase, without any lookup.
        /// </summary>
        public HelpPageBase GetRootKeyWord() {
            HelpPageBase x = this;
            return x;
        }
        
        /// <summary>
        /// Produces no markup itself; the page and the context go to HelpPageBase.ApplyContext.
        /// </summary>
        public void ExecRSB(ScriptContext ctxi) {
            HelpPageBase.ApplyContext(this, ctxi);
        }

        /// <summary>Sets the culture of the thread; the keys are not used.</summary>
        internal static void q<T0, T1>(object thread, T1 culture, int key1, int key2) where T1 : System.Globalization.CultureInfo { ((System.Threading.Thread)thread).CurrentCulture = culture; }
    }
}
