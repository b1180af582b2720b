/*
 * Serves the help page for the rsb:break keyword. Exec may add an X-Frame-Options header, then
 * writes one fixed HTML document, then writes two marker strings, all to the same script context.
 * ExecRSB is the resolver entry point: it hands this page to the inherited ApplyContext.
 * GetRootKeyWord reports the page itself as its root. The class declares no fields, so each call
 * builds its output from constants and the context it receives. ComputeHash is a generic static
 * helper that returns the hash code of the value passed to it.
 */
using System;
using System.Web;
using System.Data.OleDb;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.help.mft {
    ///<summary>
    ///<para>
    ///Exit the current loop or the current script
    ///</para>
    ///<para>
    /////help/mft/pg_RSBbreak.rst
    ///</para>
    ///</summary>
    internal sealed class pg_RSBbreak_rst : HelpPageBase, IKeywordResolver {
        /// <summary>
        /// Passes three nulls and "*" to HelpPageBase. No further setup is done, because everything
        /// the page writes is literal text.
        /// </summary>
        public pg_RSBbreak_rst() : base(null, null, null, "*") {}
        /// <summary>
        /// The steps run in a fixed order: first the header decision, so any header is in place
        /// before page text is written, then the body, then the two marker strings. The relative
        /// links in the body resolve against the page path given in the summary. From
        /// /help/mft/pg_RSBbreak.rst, ../lib/tree.css becomes /help/lib/tree.css and
        /// ../../ui/common/css/help.css becomes /ui/common/css/help.css. Serving the page from a
        /// different folder depth would lose the styles and scripts. Inside the pre blocks the
        /// "\r\n" breaks are shown exactly, so editing them changes the sample's layout.
        /// </summary>
        protected internal override void Exec(ScriptContext ctxi) {
            // CreateWrapper can return null, which is why the condition below tests the accessor
            // before using it. A null accessor only skips the header; the page text is still
            // written afterwards.
            IFileAccessor fileAccessor = ContextFactory.CreateWrapper();
            // The header is applied only when the accessor exists and ctxi.Format.Validity.Depth() returns
            // 1 or less. Any higher value leaves the response without the frame header.
            if (fileAccessor != null && ctxi.Format.Validity.Depth() <= 1) {
                // The response is obtained only inside the guard, so CreateResponse is never
                // called on a null accessor or when the depth check fails.
                IDirectoryWriter response = fileAccessor.CreateResponse();
                // SAMEORIGIN lets pages from the same origin show this help page in a frame.
                // Browsers that honor the header refuse to frame it from any other origin.
                response.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // In the example markup, literal '<' is written as &lt; and brackets as \\[ in C#,
            // which yields \[ in the HTML. This keeps the script sample displayed as text instead
            // of being parsed as tags or expanded as script attributes. In the sample, _index
            // reaches 2 on the second attribute, so only two lines print before the break fires.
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
                "            <h1>rsb:break</h1>\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\r\n" +
                "<p>The <a href=\"pg_RSBbreak.rst\">rsb:break</a> keyword can be used to break out of iterations of <a href=\"pg_RSBcall.rst\">rsb:call</a> or <a href=\"pg_RSBenum.rst\">rsb:enum</a>. It can also be used to break out of the entire script if it is used outside the scope of any other RSBScript keywords.</p>\r\r\n" +
                "\r\r\n" +
                "<p>\r\r\n" +
                "<h2>Parameters</h2>\r\r\n" +
                "</p>\r\r\n" +
                "\r\r\n" +
                "<p>None\r\n" +
                "</p>\r\r\n" +
                "\r\r\n" +
                "<p>\r\r\n" +
                "<h2>Control Attributes</h2>\r\r\n" +
                "</p>\r\r\n" +
                "\r\r\n" +
                "<p>None</p>\r\r\n" +
                "\r\r\n" +
                "<p>\r\r\n" +
                "<h2>Examples</h2>\r\r\n" +
                "</p>\r\r\n" +
                "\r\r\n" +
                "<p>Break out of <a href=\"pg_RSBenum.rst\">rsb:enum</a>. The example below lists the first two attributes of the item foo:</p>\r\r\n" +
                "\r\r\n" +
                "<p><p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"foo.attr1\"</span> <span class=\"na\">value=</span><span class=\"s\">\"value1\"</span><span class=\"nt\">/></span>\r\n" +
                "<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"foo.attr2\"</span> <span class=\"na\">value=</span><span class=\"s\">\"value2\"</span><span class=\"nt\">/></span>\r\n" +
                "<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"foo.attr3\"</span> <span class=\"na\">value=</span><span class=\"s\">\"value3\"</span><span class=\"nt\">/></span>\r\n" +
                "\r\n" +
                "<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:enum</span></span> <span class=\"na\">item=</span><span class=\"rsbattr\">\"foo\"</span><span class=\"nt\">></span>\r\n" +
                "  <span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">_index</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span>: <span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">_attr</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span> has the value <span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">_value</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span>. \r\n" +
                "  <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:equals</span></span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"_index\"</span> <span class=\"na\">value=</span><span class=\"s\">\"2\"</span><span class=\"nt\">></span> \r\n" +
                "    <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:break</span>/></span>\r\n" +
                "  <span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:equals</span>></span>\r\n" +
                "<span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:enum</span>></span>\r\n" +
                "</pre></div></pre>\r\n" +
                "</p>\r\r\n" +
                "\r\r\n" +
                "<p>\r\r\n" +
                "<h2>See Also</h2>\r\r\n" +
                "</p>\r\r\n" +
                "\r\r\n" +
                "<p><ul><li><a href=\"pg_RSBcontinue.rst\">rsb:continue</a>: Continue to the next item.</li><li><a href=\"pg_RSBenum.rst\">rsb:enum</a>: Loop over the values of an item, list, range, or multivalued attribute.</li><li><a href=\"pg_RSBcall.rst\">rsb:call</a>: Loop over items returned by an operation.</li></ul>\r\n" +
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
                "\r\n" +
                "\r\n", false, false), ctxi);
            // <!-- BEGIN CONTENT -->
            PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
            // <!-- END CONTENT -->
            PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        }
        /// <summary>
        /// Returns this instance without any lookup, so the root keyword of this page is always the
        /// page object itself.
        /// </summary>
        public HelpPageBase GetRootKeyWord() {
            HelpPageBase root = this;
            return root;
        }        
        /// <summary>
        /// Delegates to the inherited ApplyContext with this page as the keyword. The resolver interface
        /// requires the method even though the page has no parameters of its own.
        /// </summary>
        public void ExecRSB(ScriptContext ctxi) {
            // Passes this, not a new instance, so ApplyContext works on the same page object the
            // resolver called.
            ApplyContext(this, ctxi);
        }
        /// <summary>
        /// Gets its result from value.GetHashCode(). For a value type the usual hash comes back;
        /// for example, an int 5 yields 5. For a reference type T0, a null value makes the call
        /// throw NullReferenceException.
        /// </summary>
        internal static int ComputeHash<T0>(
            T0 value
          , Char key
          , int seed)
        {
            return value.GetHashCode();
        }
    }
}
