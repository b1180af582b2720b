/*
 * Serves the help page for the rsb:setm keyword. Exec may first set an X-Frame-Options header of
 * SAMEORIGIN. It then writes the fixed HTML page, followed by the begin and end marker strings. As
 * an IKeywordResolver, the page returns itself as root and passes itself with the context to
 * HelpPageBase.ApplyContext.
 */
using System;

namespace MelmeTro.help.mft
{
    using MelmeTro;

    using QuadeRix;

    /// <summary>
    /// Sealed page type that renders fixed help text and also serves as an IKeywordResolver.
    /// </summary>
    internal sealed class pg_RSBsetm_rst : HelpPageBase, IKeywordResolver
    {
        /// <summary>
        /// Base is built with three nulls and "*", like the sibling help pages.
        /// </summary>
        public pg_RSBsetm_rst()
            : base(null, null, null, "*")
        {
        }

        protected internal override void Exec(ScriptContext ctxi)
        {
            // Header setting is skipped when CreateWrapper returns null or Depth() exceeds 1;
            // otherwise CreateResponse supplies the object the header is set on.
            IFileAccessor response = ContextFactory.CreateWrapper(); if (response != null && ctxi.Format.Validity.Depth() <= 1) { IDirectoryWriter head = response.CreateResponse(); head.SetHeader("X-Frame-Options", "SAMEORIGIN"); }
            // The page describes setm as line-by-line sets, with the first equals sign splitting
            // name from value and quotes keeping leading spaces. Its example has one name = value
            // pair per line, and it links back to rsb:set. The relative ../lib/ and ../../ui/
            // paths depend on where the page is served.
            PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>rsb:setm</h1>\r\n\r\n\r\n\r\n\r\r\n<p>The <a href=\"pg_RSBsetm.rst\">rsb:setm</a> keyword is a shorthand for <a href=\"pg_RSBset.rst\">rsb:set</a> that can be used to perform multiple sets with just one keyword.</p>\r\r\n\r\r\n<p>Each line, separated by \\r\\n, is a separate set operation. Multiline values can be specified with three single quotes ('''), as in Python. </p>\r\r\n\r\r\n<p>The first equals sign (\"=\") separates the attribute name from the value. This means that attribute values can contain spaces. However, leading and trailing spaces are ignored. Quotes can be used to include leading or trailing spaces, as shown in the examples.\r\n\r\n\r\r\n<h2>Parameters</h2>\r\r\n\r\n<ul><li>item: The item in which the attributes are set. Specifying an item is not required. If an item is not specified, the default item is used.</li></ul>\r\n\r\n\r\r\n<h2>Control Attributes</h2>\r\r\n</p>\r\r\n\r\r\n<p>None\r\n\r\n\r\r\n<h2>Examples</h2>\r\r\n</p>\r\r\n\r\r\n<p>Use the scope of the keyword to set contact attributes:\r\n<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:setm</span>></span>\r\nname = ContactName \r\ncompany = ContactCompany\r\naddress = 600 Market Street\r\nincludespace = \" This string has a leading space\"\r\n<span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:setm</span>></span>\r\n</pre></div></pre>\r\n\r\n\r\r\n<h2>See Also</h2>\r\r\n\r\n<ul><li><a href=\"pg_RSBset.rst\">rsb:set</a>: Set attributes in an item.</li></ul>\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
            // The markers go out after the complete page, as two separate writes.
            PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
            PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        }

        /// <summary>
        /// Always yields this instance as the root keyword.
        /// </summary>
        public HelpPageBase GetRootKeyWord()
        {
            HelpPageBase rootrule = this;


            return rootrule;
        }
        /// <summary>
        /// Passes this page and the context to HelpPageBase.ApplyContext; any output from that path
        /// comes from the base class.
        /// </summary>
        public void ExecRSB(QuadeRix.ScriptContext ctxi)
        {
            HelpPageBase.ApplyContext(this, ctxi);
        }

    }
}
