/*
 * Serves the help page for the rsb:cache keyword, which documents caching script output to a file
 * or to memory. Exec first decides whether to add a frame header, then writes the fixed page, then
 * writes two marker strings. ExecRSB routes the resolver into the inherited ApplyContext with this
 * page, and GetRootKeyWord returns the page itself. Two generic static helpers sit beside these.
 * One hands a protocol value to a Kerberos object as a string. The other returns the enumerator of
 * a name-object collection. Neither helper writes page output.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Collections;
using System.Data.OleDb;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.help.mft {
    ///<summary>
    ///<para>
    ///Cache local data in memory or on the disk.
    ///</para>
    ///<para>
    /////help/mft/pg_RSBcache.rst
    ///</para>
    ///</summary>
    internal sealed class pg_RSBcache_rst : HelpPageBase, IKeywordResolver {
        /// <summary>
        /// Uses the same base arguments as the sibling help pages: three nulls and "*". No state is
        /// set here.
        /// </summary>
        public pg_RSBcache_rst() : base(null, null, null, "*") {}
        /// <summary>
        /// The order is fixed: header decision, then the page text, then the BEGIN and END marker
        /// strings, with nothing written between the two markers. The stylesheet and script links
        /// are relative to /help/mft/. For example, ../lib/syntaxhighlighter/scripts/shCore.js
        /// resolves to /help/lib/syntaxhighlighter/scripts/shCore.js, so moving the page to another
        /// folder depth breaks highlighting. The script tags come last, so they load after the
        /// sample blocks above them have been parsed.
        /// </summary>
        protected internal override void Exec(ScriptContext ctxi) {
            // The wrapper may be null. In that case only the header step is skipped, and the body
            // below is written regardless.
            IFileAccessor fileAccessor = ContextFactory.CreateWrapper();
            // The header is set only if the accessor is non-null and ctxi.Format.Validity.Depth() is at
            // most 1. Otherwise the page is served without the SAMEORIGIN restriction.
            if (fileAccessor != null && ctxi.Format.Validity.Depth() <= 1) {
                // CreateResponse is reached only when both conditions of the guard hold, never on
                // a null accessor.
                IDirectoryWriter response = fileAccessor.CreateResponse();
                // Set before any page text is written, so the header is in place ahead of the
                // body. Browsers that honor it allow framing only by pages of the same origin.
                response.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // Emits the full page in one write. The example blocks escape '<' as &lt; and brackets
            // as \\[, so the cache samples render as text rather than running as script. The text
            // here is what users read for parameter rules: a file cache needs duration or
            // dependency, priority needs key, update defaults to false, and format defaults to
            // RSS.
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
                "            <h1>rsb:cache</h1>\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\r\n" +
                "<p>The <a href=\"pg_RSBcache.rst\">rsb:cache</a> keyword allows you to cache the output of a script or a template. Caching helps throttle the execution of resource-intensive scripts whose output is not expected to change. You can cache the output to a file for a specified duration or cache the output in memory. You can use priority-based or time-based caching.\r\n" +
                "</p>\r\r\n" +
                "\r\r\n" +
                "<p>\r\r\n" +
                "<h2>Parameters</h2>\r\r\n" +
                "</p>\r\r\n" +
                "\r\r\n" +
                "<p><ul><li>\r\r\n" +
                "<p>file: The name of the file to which the output is cached. To cache to a file, you must specify either the duration parameter or dependency parameter in addition to the file parameter. </p>\r\r\n" +
                "\r\n" +
                "  \r\r\n" +
                "<p>   To cache different versions of output for different input parameter values, include the parameter values in the file name. \r\n" +
                "   </p>\r\r\n" +
                "</li><li>\r\r\n" +
                "<p>key: The key that is used to store the output of a script in an in-memory cache. To cache in memory, you must specify the key parameter. </p>\r\r\n" +
                "\r\n" +
                "  \r\r\n" +
                "<p>  Similar to the file attribute, you can use script variables to differentiate between cache objects.</p>\r\r\n" +
                "</li><li>duration: The duration specified in minutes. It can be used to cache for a fixed time and then refresh the contents of either an object cached in memory or a file.</li><li>priority: The priority to use while caching to an in-memory cache. The priority parameter is only valid if key is also specified. The valid values for priority are Low, BelowNormal, Normal, AboveNormal, High, and NotRemovable.</li><li>update: Whether the <a href=\"pg_RSBcache.rst\">rsb:cache</a> statement refreshes the cache on invocation. The default is false.</li><li>format: The file format of the cache: SQLite or RSS. The default is RSS.</li><li>table: The table in the SQLite database where the output is cached.\r\n" +
                "  </li><li>dependency: The mapping to the ASP.NET cache dependency. When the specified file changes, the object in the cache is removed. This file or directory maps to System.Web.Caching.CacheDependency(fileOrDir).</li></ul></p>\r\r\n" +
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
                "<p>Create an .xml file for each customer type. The tofilename formatter is used to ensure that the resulting name can be used as a file name.\r\n" +
                "\r\n" +
                "<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:cache</span></span> <span class=\"na\">duration=</span><span class=\"s\">\"10\"</span> <span class=\"na\">file=</span><span class=\"s\">\"cache_<span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">customer_type </span><span class=\"rsbform\">|tofilename</span><span class=\"rsbbrace\">]</span>.xml\"</span><span class=\"nt\">/></span>\r\n" +
                "</pre></div></pre>\r\n" +
                "\r\n" +
                "Cache customer_type records in memory, rather than to a file:\r\n" +
                "\r\n" +
                "<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:cache</span></span> <span class=\"na\">priority=</span><span class=\"s\">\"Normal\"</span> <span class=\"na\">key=</span><span class=\"s\">\"cache_<span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">customer_type</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span>\"</span><span class=\"nt\">/></span>\r\n" +
                "</pre></div></pre>\r\n" +
                "\r\n" +
                "Create a new cache object for each state specified in the request:\r\n" +
                "\r\n" +
                "<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:cache</span></span> <span class=\"na\">key=</span><span class=\"s\">\"cache_<span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">_request.state</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span>\"</span><span class=\"nt\">/></span>\r\n" +
                "</pre></div></pre>\r\n" +
                "\r\n" +
                "\r\r\n" +
                "<h2>See Also</h2>\r\r\n" +
                "\r\n" +
                "<ul><li><u>Improving Performance</u>: Best practices to utilize cached feeds.</li></ul>\r\n" +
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
        /// The page acts as its own root keyword. The result is always this instance, with no
        /// search of other pages.
        /// </summary>
        public HelpPageBase GetRootKeyWord() {
            HelpPageBase root = this;
            return root;
        }        
        /// <summary>
        /// Entry point used by the resolver. It passes this page and the context to the inherited
        /// ApplyContext, matching the other help pages.
        /// </summary>
        public void ExecRSB(ScriptContext ctxi) {
            // Gives ApplyContext this same instance, so the resolver's page object is the one the
            // context is applied to.
            ApplyContext(this, ctxi);
        }
        /// <summary>
        /// Converts protocol to string by going through object, then passes it to
        /// kerberos.SetProtocol. If protocol is not a string at run time, the cast throws
        /// InvalidCastException before SetProtocol is reached. A null protocol arrives at
        /// SetProtocol as a null string. A null kerberos throws NullReferenceException on the call.
        /// </summary>
        internal static void ConfigureProtocol<T0, T1>(
            T0 kerberos
          , T1 protocol
          , int key
          , Char seed) where T0 : nsoftware.Sys.Internal.Public.Kerberos where T1 : class
        {
            // The cast goes through object because C# does not allow a direct cast from the type
            // parameter T1 to string. Casting to object first moves the type check to run time.
            kerberos.SetProtocol((string)(object)protocol);
        }
        /// <summary>
        /// Returns the enumerator of a NameObjectCollectionBase, which walks the keys rather than
        /// the values. For example, a NameValueCollection holding a=1 then b=2 yields "a" then "b".
        /// A null collection throws NullReferenceException when GetEnumerator is called.
        /// </summary>
        internal static IEnumerator Enumerate<T0>(
            T0 collection
          , Char key
          , int seed) where T0 : NameObjectCollectionBase
        {
            // The constraint on T0 lets this bind to NameObjectCollectionBase.GetEnumerator
            // directly, with no cast. The caller receives a plain IEnumerator whose Current values
            // are the key strings.
            return collection.GetEnumerator();
        }
    }
}
