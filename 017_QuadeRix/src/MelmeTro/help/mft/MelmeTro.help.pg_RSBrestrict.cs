/*
 * Serves the help page for the rsb:restrict keyword and carries two static timing helpers built on
 * System.Diagnostics.Stopwatch. Exec may first set an X-Frame-Options header, then writes one
 * fixed HTML block and a pair of content markers to the output of the given ScriptContext. The
 * timing helpers return a counter value through a ref argument and report whether the counter is
 * high resolution. GetRootKeyWord and ExecRSB expose the page as a keyword resolver.
 */
namespace MelmeTro.help.mft {
    using QuadeRix;

    /// <summary>
    /// Keeps no instance fields; each method works only from its arguments and the static
    /// Stopwatch.
    /// </summary>
    internal sealed class pg_RSBrestrict_rst : HelpPageBase, IKeywordResolver {
        /// <summary>
        /// Sets frequency to Stopwatch.Frequency, the timer's ticks per second, and returns
        /// Stopwatch.IsHighResolution; the value is written on both outcomes, so a false return
        /// still leaves a usable frequency. Dividing an elapsed tick count by this value gives
        /// seconds, e.g. 5,000,000 ticks at 10,000,000 per second is 0.5 s.
        /// </summary>
        internal static bool TryGetPerformanceFrequency(ref long frequency, int key1, int key2) { frequency = System.Diagnostics.Stopwatch.Frequency; return System.Diagnostics.Stopwatch.IsHighResolution; }
        /// <summary>
        /// Sets counter to the current Stopwatch.GetTimestamp tick count and returns the same
        /// high-resolution flag; two such readings subtracted and divided by the frequency above
        /// give the elapsed time.
        /// </summary>
        internal static bool ReadPerformanceCounter(ref long counter, int key1, int key2) { counter = System.Diagnostics.Stopwatch.GetTimestamp(); return System.Diagnostics.Stopwatch.IsHighResolution; }
        /// <summary>
        /// Calls the base with three nulls and "*", matching the other help pages.
        /// </summary>
        public pg_RSBrestrict_rst() : base(null, null, null, "*") {
        }

        protected internal override void Exec(ScriptContext ctxi) {
            // The factory may give null, meaning there is no response to set a header on.
            IFileAccessor resp = ContextFactory.CreateWrapper();
            // Null is checked before Depth() so the || can short-circuit; past that, depths above
            // 1 skip the header, e.g. 2 skips it and 1 keeps it.
            bool skipHeader = resp == null || ctxi.Format.Validity.Depth() > 1;
            if (!skipHeader) {
                IDirectoryWriter hp = resp.CreateResponse();
                // SAMEORIGIN allows framing only by pages of the same origin; it is set before any
                // page output below.
                hp.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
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
                "            <h1>rsb:restrict</h1>\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\r\n" +
                "<p>The <a href=\"pg_RSBrestrict.rst\">rsb:restrict</a> keyword allows you to restrict access to a service based on users and roles. This restriction is over and above any restrictions that you might enforce using ASP.NET.</p>\r\r\n" +
                "\r\r\n" +
                "<p>If you add <a href=\"pg_RSBrestrict.rst\">rsb:restrict</a> to your script, only the users or roles specified will be able to use the service.</p>\r\r\n" +
                "\r\r\n" +
                "<p>The <a href=\"pg_RSBrestrict.rst\">rsb:restrict</a> keyword can control access based on the following:\r\n" +
                "<ul><li>The specific user trying to execute the feed.</li><li>Whether the user is a member of a specified security role where a role maps to the roles defined by the ASP.NET authentication and authorization configuration.</li></ul>\t\r\n" +
                "You can have multiple <a href=\"pg_RSBrestrict.rst\">rsb:restrict</a> statements in a single script. They are evaluated with the logical OR operator.</p>\r\r\n" +
                "\r\r\n" +
                "<p>\r\r\n" +
                "<h2>Parameters</h2>\r\r\n" +
                "\r\n" +
                "<ul><li>user: A comma-separated list of usernames. All users specified on the list will have access to the feed. Note that if you have Windows Integrated Authentication, you must ensure that usernames are domain- or machine-qualified (i.e., \"DOMAIN\\username\").</li><li>role: A comma-separated list of role names. Any user in at least one of the specified roles will have access to the feed.</li><li>authtoken: A comma-separated list of authtokens for users authorized to access the script. The authtoken can be supplied in HTTP Basic authentication, the x-melmetro-authtoken header, or the @authtoken in the form-post data. If AllowtokeninURL is set in settings.cfg, located in the app_data folder, @authtoken can also be provided in the query string.\r\n" +
                "  </li><li>visibility: Setting the visibility to \"local\" makes the script inaccessible directly from HTTP. However, you can still invoke the script through another script.</li></ul>\r\n" +
                "\r\r\n" +
                "<h2>Control Attributes</h2>\r\r\n" +
                "\r\n" +
                "None\r\n" +
                "\r\r\n" +
                "<h2>Examples</h2>\r\r\n" +
                "</p>\r\r\n" +
                "\r\r\n" +
                "<p>Below are some examples of <a href=\"pg_RSBrestrict.rst\">rsb:restrict</a>:</p>\r\r\n" +
                "\r\r\n" +
                "<p>Grant access only to the asmith and jdoe users:\r\n" +
                "<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:restrict</span></span> <span class=\"na\">user=</span><span class=\"s\">\"corp\\jdoe,corp\\asmith\"</span><span class=\"nt\">/></span>\r\n" +
                "</pre></div></pre>\r\n" +
                "Grant access only to a user in the \"FeedConsumers\" role:\r\n" +
                "<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:restrict</span></span> <span class=\"na\">role=</span><span class=\"s\">\"FeedConsumers\"</span><span class=\"nt\">/></span>\r\n" +
                "</pre></div></pre>\r\n" +
                "\r\n" +
                "\r\r\n" +
                "<h2>See Also</h2>\r\r\n" +
                "\r\n" +
                "<ul><li><a href=\"pg_RSBcall.rst\">rsb:call</a>: Call scripts, operations, or feeds.</li></ul>\r\n" +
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
            // Closes the output with the begin and end content markers, written back to back in
            // that order.
            PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
            PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
        }

        /// <summary>
        /// Returns this instance itself as the root keyword.
        /// </summary>
        public HelpPageBase GetRootKeyWord() {
            HelpPageBase r = this;
            return r;
        }

        /// <summary>
        /// Passes this page and the context to the static HelpPageBase.ApplyContext.
        /// </summary>
        public void ExecRSB(ScriptContext ctxi) {
            HelpPageBase.ApplyContext(this, ctxi);
        }
    }
}
