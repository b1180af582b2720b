/*
 * Serves the help page for the rsb:push keyword as an executable script keyword. Exec may first
 * set an X-Frame-Options header on the response, then writes one fixed HTML block and two content
 * markers to the output of the given ScriptContext, in that order. GetRootKeyWord and ExecRSB let
 * the page act as a keyword resolver, and FindIssuerBlob is a static helper that forwards to the
 * certificate library.
 */
namespace MelmeTro.help.mft {
    using QuadeRix;

    /// <summary>
    /// Holds no fields of its own, so every call works only from the ScriptContext it is handed.
    /// </summary>
    internal sealed class pg_RSBpush_rst : HelpPageBase, IKeywordResolver {
        /// <summary>
        /// Passes three nulls and the pattern "*" to HelpPageBase; the body adds nothing further.
        /// </summary>
        public pg_RSBpush_rst() : base(null, null, null, "*") {
        }

        protected internal override void Exec(ScriptContext ctxi) {
            // The wrapper can come back null, which means there is no response to put a header on.
            IFileAccessor resp = ContextFactory.CreateWrapper();
            // The null test comes first, so with no wrapper the || short-circuits and Depth() is
            // never called; otherwise a depth of 2 or more skips the header, while 0 or 1 keeps
            // it.
            bool skipHeader = resp == null || ctxi.Format.Validity.Depth() > 1;
            if (!skipHeader) {
                IDirectoryWriter hp = resp.CreateResponse();
                // SAMEORIGIN tells browsers to show this page inside a frame only when the framing
                // page has the same origin; it is set here, before any of the page is written
                // below.
                hp.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // Writes the whole page in one piece: stylesheet links resolved relative to the page
            // URL, a two-column layout table with a 290px minimum left column, the rsb:push text,
            // parameters and example, and the script tags last so they load after the markup. Each
            // backslash pair before a bracket in the C# source comes out as a single backslash in
            // the HTML.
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
                "            <h1>rsb:push</h1>\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\r\n" +
                "<p>The <a href=\"pg_RSBpush.rst\">rsb:push</a> keyword pushes an item into the output feed of the script. If there are no <a href=\"pg_RSBpush.rst\">rsb:push</a> elements in your script, no output items will result from it.</p>\r\r\n" +
                "\r\r\n" +
                "<p>\r\r\n" +
                "<h2>Parameters</h2>\r\r\n" +
                "\r\n" +
                "<ul><li>item: The item to push into the feed. If not present, the item at the top of the stack will be pushed.</li><li>title: The title for the feed item.</li><li>desc\\[ription\\]: The description for the feed item. If none is provided, the scope of the <a href=\"pg_RSBpush.rst\">rsb:push</a> keyword will be used as the value of this attribute. The scope of the <a href=\"pg_RSBpush.rst\">rsb:push</a> keyword may contain other keywords, HTML tags, etc. Everything is evaluated as a template and is used to set the description.</li><li>enc\\[oding\\]: The encoding of the description. By default, the application pushes the description as escaped XML. You can choose to encode the description as CDATA to include unescaped XML by setting this parameter to \"cdata\". </li></ul>\r\n" +
                "\r\n" +
                "\r\r\n" +
                "<h2>Control Attributes</h2>\r\r\n" +
                "\r\n" +
                "None\r\n" +
                "\r\n" +
                "\r\r\n" +
                "<h2>Example</h2>\r\r\n" +
                "\r\n" +
                "Create a description for each item pushed out. The description is the text within the scope of the <a href=\"pg_RSBpush.rst\">rsb:push</a> keyword, shown below:\r\n" +
                "<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:call</span></span> <span class=\"na\">op=</span><span class=\"rsbop\">\"fileListDir?mask=*.log\"</span><span class=\"nt\">></span>\r\n" +
                "  <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:push</span>></span>\r\n" +
                "    The .log file contains details about the transmission, including any error messages.\r\n" +
                "  <span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:push</span>></span>\r\n" +
                "<span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:call</span>></span>\r\n" +
                "</pre></div></pre>\r\n" +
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
            // After the page body, writes the begin and end content markers back to back, with
            // nothing between them.
            PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
            PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
        }

        /// <summary>
        /// Returns this same page object as the root keyword; no new instance is made.
        /// </summary>
        public HelpPageBase GetRootKeyWord() {
            HelpPageBase r = this;
            return r;
        }

        /// <summary>
        /// Hands this page and the context to the static HelpPageBase.ApplyContext.
        /// </summary>
        public void ExecRSB(ScriptContext ctxi) {
            HelpPageBase.ApplyContext(this, ctxi);
        }

        /// <summary>
        /// Forwards the native issuer handle to CertMgrLib.GetIssuerBlob and returns the blob it
        /// gives back.
        /// </summary>
        internal static nsoftware.Sys.Internal.Public.CRYPT_BLOB FindIssuerBlob(System.IntPtr issuer, int key1, int key2)
        {
            return nsoftware.Sys.Internal.Public.CertMgrLib.GetIssuerBlob(issuer);
        }
    }
}
