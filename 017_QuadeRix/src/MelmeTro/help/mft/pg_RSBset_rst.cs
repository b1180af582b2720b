/*
 * Serves the help page for the rsb:set keyword as one fixed block of HTML. Exec first sets an
 * X-Frame-Options header of SAMEORIGIN, but only when a wrapper is available and the context's
 * depth is at most one. It then writes the page body and two marker strings to the script context,
 * in that order. GetRootKeyWord and ExecRSB fill the IKeywordResolver role: the first returns the
 * page itself, and the second passes the page and context to HelpPageBase.ApplyContext.
 * ConsumeReader is a separate static helper that closes whatever reader it is handed.
 */
using System;

namespace MelmeTro.help.mft
{
    using MelmeTro;

    using QuadeRix;

    /// <summary>
    /// Sealed, so the page's output is fixed by this class alone; besides being a help page it can
    /// be reached as an IKeywordResolver.
    /// </summary>
    internal sealed class pg_RSBset_rst : HelpPageBase, IKeywordResolver
    {
        /// <summary>
        /// Passes three nulls and "*" to the base constructor; what those arguments select is
        /// decided by HelpPageBase.
        /// </summary>
        public pg_RSBset_rst()
            : base(null, null, null, "*")
        {
        }

        /// <summary>
        /// The header is set before any body text is written, since HTTP headers go out ahead of
        /// the body; the page text and the two markers follow in that order.
        /// </summary>
        protected internal override void Exec(ScriptContext ctxi)
        {
            // The header is set only when CreateWrapper returns a non-null wrapper and Depth()
            // returns 1 or less; a depth of 2, for example, writes the page with no header.
            // SAMEORIGIN tells browsers to show the page inside a frame only when the framing page
            // has the same origin.
            IFileAccessor response = ContextFactory.CreateWrapper(); if (response != null && ctxi.Format.Validity.Depth() <= 1) { IDirectoryWriter head = response.CreateResponse(); head.SetHeader("X-Frame-Options", "SAMEORIGIN"); }
            // The page is one constant string: stylesheet links, a two-column layout whose left
            // column holds an empty sizer, the description and the item, attr, value and copyfrom
            // parameters, an example, links to rsb:unset and rsb:setm, and script tags placed
            // after the content. Paths such as ../lib/ are relative, so they resolve against the
            // URL the page is served from.
            PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>rsb:set</h1>\r\n\r\n\r\n\r\n\r\r\n<p>The <a href=\"pg_RSBset.rst\">rsb:set</a> keyword sets a value in an attribute. If an attribute is set in an item that does not exist, the item is automatically created. </p>\r\r\n\r\r\n<p>There are two ways to set a value using <a href=\"pg_RSBset.rst\">rsb:set</a>. You can set the value parameter or, for large values that are multiline and complex, you can set the value using the scope of the keyword itself.</p>\r\r\n\r\r\n<p>\r\n\r\r\n<h2>Parameters</h2>\r\r\n\r\n<ul><li>item: The item parameter is used to specify the item in which the attribute is set. Specifying an item is not required. If an item is not specified, the default item is used.</li><li>attr: The name of the attribute. You can also specify the item using the dot notation (e.g., item.prefix:attr). Note that a complete attribute name has both a prefix and an attribute name, but the prefix is not required. </li><li>value: The value to be assigned to the attribute. If this parameter is not provided, the entire body of the <a href=\"pg_RSBset.rst\">rsb:set</a> keyword is used as the value. This is convenient for setting long or multiline values.</li><li>copyfrom: The attributes from the item specified in this parameter are copied to the item specified by the item parameter.</li></ul>\r\n\r\n\r\r\n<h2>Control Attributes</h2>\r\r\n\r\nNone\r\n\r\n\r\r\n<h2>Examples</h2>\r\r\n</p>\r\r\n\r\r\n<p>Use the scope of the keyword to set a value to the message attribute of the item named \"input\":\r\n<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> <span class=\"na\">item=</span><span class=\"rsbattr\">\"input\"</span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"message\"</span><span class=\"nt\">></span>\r\n  Dear <span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">name</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span>,\r\n  You have won a cruise trip to Hawaii.\r\n  Please confirm your acceptance by <span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">date</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span>.\r\n  Thanks, <span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">sales</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span>\r\n<span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:set</span>></span>\r\n</pre></div></pre>\r\n\r\r\n<h2>See Also</h2>\r\r\n\r\n<ul><li><a href=\"pg_RSBunset.rst\">rsb:unset</a>: Remove an attribute from an item.</li><li><a href=\"pg_RSBsetm.rst\">rsb:setm</a>: Set multiple attributes with only one keyword.</li></ul>\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
            // Both markers are written after the whole page, so in the output they sit after the
            // closing table and script tags, with nothing between them.
            PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
            PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        }

        /// <summary>
        /// Always returns this same instance, so the page acts as its own root keyword.
        /// </summary>
        public HelpPageBase GetRootKeyWord()
        {
            HelpPageBase rootrule = this;


            return rootrule;
        }
        /// <summary>
        /// Hands this page and the caller's context to the static ApplyContext on the base class;
        /// nothing is written here directly.
        /// </summary>
        public void ExecRSB(QuadeRix.ScriptContext ctxi)
        {
            HelpPageBase.ApplyContext(this, ctxi);
        }


        /// <summary>Closes a reader; the callers release theirs with it when they are done.</summary>
        internal static void ConsumeReader<T0>(T0 reader, int key1, int key2) where T0 : System.IO.TextReader
        {
            // T0 is constrained to TextReader, so Close binds without a cast and any TextReader
            // subclass can be passed in.
            reader.Close();
        }
    }
}
