/*
 * Serves the help page for the rsb:render keyword, written the same way as the other keyword help
 * pages. Exec decides from the response wrapper and the context's format depth whether to set an
 * X-Frame-Options header, then writes one fixed HTML block followed by a begin and an end content
 * marker, all into the same ScriptContext. GetRootKeyWord returns the page itself and ExecRSB
 * passes it to HelpPageBase.ApplyContext. A nested holder class carries a single byte array
 * reference.
 */
namespace MelmeTro.help.mft {
    using QuadeRix;

    /// <summary>
    /// Sealed, and keeps no state between calls, so one instance can render the page any number of
    /// times with the same output.
    /// </summary>
    internal sealed class pg_RSBrender_rst : HelpPageBase, IKeywordResolver {
        /// <summary>
        /// Base call uses three nulls and the "*" pattern; nothing else is set up.
        /// </summary>
        public pg_RSBrender_rst() : base(null, null, null, "*") {
        }

        protected internal override void Exec(ScriptContext ctxi) {
            // A null wrapper is the case with no response object, and it also decides the header
            // step below.
            IFileAccessor resp = ContextFactory.CreateWrapper();
            // Because of short-circuiting, Depth() is only read when a wrapper exists; for example
            // a depth of 1 sets the header and a depth of 3 does not.
            bool skipHeader = resp == null || ctxi.Format.Validity.Depth() > 1;
            if (!skipHeader) {
                // The response writer is fetched only in the branch that needs it, so a run that
                // skips the header never creates one.
                IDirectoryWriter hp = resp.CreateResponse();
                // With SAMEORIGIN, browsers refuse to frame this page from a different origin; the
                // header goes on before any page text is written.
                hp.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // Writes the full page as one string: help and syntax-highlighter stylesheets by
            // relative path, the layout table, the rsb:render description, the parameter list
            // (template, templateData, in, out, to, onerror), two highlighted examples, a See Also
            // list, and the highlighter scripts at the end. The relative href values only resolve
            // when the page is served from a folder where ../../ui and ../lib exist. In the second
            // example, each backslash pair before a bracket in the source becomes one backslash in
            // the HTML, so the shown script keeps its escaped brackets.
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
                "            <h1>rsb:render</h1>\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\r\n" +
                "<p>The <a href=\"pg_RSBrender.rst\">rsb:render</a> keyword allows you to render templates.</p>\r\r\n" +
                "\r\r\n" +
                "<p>\r\r\n" +
                "<h2>Parameters</h2>\r\r\n" +
                "\r\n" +
                "<ul><li>template: The .rst file to be evaluated.\r\n" +
                "  </li><li>templateData: The in-memory template to be evaluated.\r\n" +
                "  </li><li>in\\[put\\]: A comma-separated list of items to pass into the template. \r\n" +
                "  </li><li>out\\[put\\]: The resulting item or feed.\r\n" +
                "  </li><li>to: The attribute to push the result into. Note that you can also save the result by wrapping the <a href=\"pg_RSBrender.rst\">rsb:render</a> statement with a multiline <a href=\"pg_RSBset.rst\">rsb:set</a>.\r\n" +
                "  </li><li>onerror: The action to perform when an error is encountered in a template. Set onerror to \"clear\" to call and render a template only if there was no exception.</li></ul>\r\n" +
                "\r\r\n" +
                "<h2>Control Attributes</h2>\r\r\n" +
                "\r\n" +
                "None\r\n" +
                "\r\r\n" +
                "<h2>Examples</h2>\r\r\n" +
                "</p>\r\r\n" +
                "\r\r\n" +
                "<p>Catch an exception so that the main template can render the rest of the content:\r\n" +
                "<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;table</span> <span class=\"na\">border=</span><span class=\"s\">\"1\"</span><span class=\"nt\">></span>\r\n" +
                "  <span class=\"nt\">&lt;tr></span>\r\n" +
                "  <span class=\"nt\">&lt;td></span>\r\n" +
                "    <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:render</span></span> <span class=\"na\">template=</span><span class=\"s\">\"error.rst\"</span><span class=\"nt\">></span>\r\n" +
                "      <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:catch</span></span> <span class=\"na\">code=</span><span class=\"s\">\"*\"</span><span class=\"nt\">></span>\r\n" +
                "        <span class=\"nt\">&lt;a</span> <span class=\"na\">name=</span><span class=\"s\">\"caught\"</span><span class=\"nt\">></span>\r\n" +
                "        A problem was encountered with the template\r\n" +
                "        <span class=\"nt\">&lt;/a></span>\r\n" +
                "      <span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:catch</span>></span>\r\n" +
                "    <span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:render</span>></span>\r\n" +
                "    <span class=\"c\">&lt;!-- Ensure that tags are closed --></span>\r\n" +
                "  <span class=\"nt\">&lt;/td></span>\r\n" +
                "  <span class=\"nt\">&lt;/tr></span>\r\n" +
                "<span class=\"nt\">&lt;/table></span>\r\n" +
                "</pre></div></pre>\r\n" +
                "Render an in-memory template:\r\n" +
                "<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:setc</span></span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"a.t\"</span> <span class=\"na\">value=</span><span class=\"s\">\"this is <span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">name</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span>.\"</span><span class=\"nt\">/></span>\r\n" +
                "<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"i.name\"</span> <span class=\"na\">value=</span><span class=\"s\">\"a test\"</span> <span class=\"nt\">/></span>\r\n" +
                "<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> <span class=\"na\">item=</span><span class=\"rsbattr\">\"r\"</span> <span class=\"nt\">/></span>\r\n" +
                "<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:render</span></span> <span class=\"na\">templateData=</span><span class=\"s\">\"<span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">a.t</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span>\"</span> <span class=\"na\">in=</span><span class=\"s\">\"i\"</span> <span class=\"na\">to=</span><span class=\"s\">\"r.text\"</span> <span class=\"nt\">/></span>\r\n" +
                "<span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">r.text</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span>\r\n" +
                "</pre></div></pre>\r\n" +
                "\r\n" +
                "\r\r\n" +
                "<h2>See Also</h2>\r\r\n" +
                "\r\n" +
                "<ul><li><a href=\"pg_RSBcatch.rst\">rsb:catch</a>: Handle exceptions in RSBScript.</li><li><a href=\"pg_RSBfinally.rst\">rsb:finally</a>: Ensure that formatting is completed.</li></ul>\r\n" +
                "</p>\r\r\n" +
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
            // The two markers follow the page body in a fixed order, begin then end, with no
            // content between them.
            PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
            PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
        }

        /// <summary>
        /// Hands back the current instance typed as HelpPageBase, so the root keyword is this page.
        /// </summary>
        public HelpPageBase GetRootKeyWord() {
            HelpPageBase r = this;
            return r;
        }

        /// <summary>
        /// Applies the context to this page through the static base method; Exec is not called from
        /// here.
        /// </summary>
        public void ExecRSB(ScriptContext ctxi) {
            HelpPageBase.ApplyContext(this, ctxi);
        }

        /// <summary>
        /// Small nested holder for one byte array reference.
        /// </summary>
        internal sealed class ByteArrayHolder {
            /// <summary>
            /// Starts as null until some caller assigns an array; readers have to allow for that.
            /// </summary>
            internal byte[] Bytes;
            /// <summary>
            /// Empty constructor, so a new holder has Bytes null.
            /// </summary>
            internal ByteArrayHolder() {
            }
        }
    }
}
