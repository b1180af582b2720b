/*
 * Serves the help page for the rsb:setc keyword. Exec sets a SAMEORIGIN framing header when a
 * wrapper exists and the context's depth is at most one. It then writes a fixed HTML page and two
 * marker strings to the context, in that order. The page resolves as its own root keyword and
 * hands itself to HelpPageBase.ApplyContext when run as a resolver. ReadMatchAt is a static helper
 * that reads one entry from a regex match collection.
 */
using System;

namespace MelmeTro.help.mft
{
    using MelmeTro;

    using QuadeRix;

    /// <summary>
    /// Sealed page type that is also an IKeywordResolver, so the keyword machinery can both render
    /// it and ask it for its root.
    /// </summary>
    internal sealed class pg_RSBsetc_rst : HelpPageBase, IKeywordResolver
    {
		/// <summary>The match at an index of a collection; the last two arguments are not used.</summary>
		internal static System.Text.RegularExpressions.Match ReadMatchAt<T0>(T0 matches, int index, int key1, int key2) where T0 : class
		{
			// The argument is cast through object to MatchCollection, so the generic parameter can
			// be any class type. Another type makes the cast throw InvalidCastException. Indexing
			// counts from zero, and an index outside 0 to Count-1 throws
			// ArgumentOutOfRangeException.
			return ((System.Text.RegularExpressions.MatchCollection)(object)matches)[index];
		}

        /// <summary>
        /// Same base arguments as the other help pages: three nulls and "*".
        /// </summary>
        public pg_RSBsetc_rst()
            : base(null, null, null, "*")
        {
        }

        protected internal override void Exec(ScriptContext ctxi)
        {
            // The header needs a non-null wrapper and a depth of 1 or less; at depth 2 or more
            // only the body is written.
            IFileAccessor response = ContextFactory.CreateWrapper(); if (response != null && ctxi.Format.Validity.Depth() <= 1) { IDirectoryWriter head = response.CreateResponse(); head.SetHeader("X-Frame-Options", "SAMEORIGIN"); }
            // Fixed page text: the stylesheet links and layout table, the description of adding
            // static text without escaping brackets, the item, attr, value and copyfrom
            // parameters, and an XPath example whose bracket is shown escaped with a backslash.
            // The script tags come last, after the content they act on.
            PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>rsb:setc</h1>\r\n\r\n\r\n\r\n\r\r\n<p>The <a href=\"pg_RSBsetc.rst\">rsb:setc</a> keyword enables you to add static text without escaping the special characters in RSBScript, such as square brackets. While special characters can be escaped with a backslash, this keyword provides a shortcut. For example, this keyword can be used to easily set an XPath.\r\n\r\n\r\r\n<h2>Parameters</h2>\r\r\n</p>\r\r\n\r\r\n<p><ul><li>item: The item in which to set the attribute. If not specified, the default item is used.</li><li>attr: The name of the attribute.</li><li>value: The value to be assigned to the attribute. If this parameter is not provided, the entire body of the <a href=\"pg_RSBsetc.rst\">rsb:setc</a> keyword is used as the value. This is convenient for setting long or multiline values.</li><li>copyfrom: The attributes from the item specified in this parameter are copied to the item specified by the item parameter.</li></ul>\r\n\r\r\n<h2>Control Attributes</h2>\r\r\n</p>\r\r\n\r\r\n<p>None\r\n\r\n\r\r\n<h2>Examples</h2>\r\r\n</p>\r\r\n\r\r\n<p>Set an unescaped XPath:\r\n<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:setc</span></span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"xpath\"</span> <span class=\"na\">value=</span><span class=\"s\">\"/root/book<span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">1</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span>/@name\"</span> <span class=\"nt\">/></span>\r\n</pre></div></pre>\r\n\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
            // Written after the page body, so the begin and end markers follow the scripts in the
            // output.
            PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
            PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        }

        /// <summary>
        /// Returns the page itself; no other keyword is looked up.
        /// </summary>
        public HelpPageBase GetRootKeyWord()
        {
            HelpPageBase rootrule = this;


            return rootrule;
        }
        /// <summary>
        /// Delegates to the base class's static ApplyContext with this page and the given context.
        /// </summary>
        public void ExecRSB(QuadeRix.ScriptContext ctxi)
        {
            HelpPageBase.ApplyContext(this, ctxi);
        }

    }
}
