/*
 * Serves the help page for the rsb:throw keyword. When a wrapper is present and the depth is at
 * most one, Exec sets a SAMEORIGIN framing header. It then writes the page and the two markers to
 * the context. The resolver methods return the page as its own root and forward it with the
 * context to HelpPageBase.ApplyContext.
 */
using System;

namespace MelmeTro.help.mft
{
    using MelmeTro;

    using QuadeRix;

    /// <summary>
    /// Sealed help page that is also an IKeywordResolver.
    /// </summary>
    internal sealed class pg_RSBthrow_rst : HelpPageBase, IKeywordResolver
    {
        /// <summary>
        /// Base constructor gets three nulls and "*", as in the other pages here.
        /// </summary>
        public pg_RSBthrow_rst()
            : base(null, null, null, "*")
        {
        }

        protected internal override void Exec(ScriptContext ctxi)
        {
            // Both checks must pass for the header to be set: a non-null wrapper and a depth of 1
            // or less.
            IFileAccessor response = ContextFactory.CreateWrapper(); if (response != null && ctxi.Format.Validity.Depth() <= 1) { IDirectoryWriter head = response.CreateResponse(); head.SetHeader("X-Frame-Options", "SAMEORIGIN"); }
            // The page lists code as the required parameter, with desc and details optional; the
            // brackets in desc\[ription\] are written escaped with backslashes. It gives one
            // example and links to rsb:try and rsb:catch.
            PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>rsb:throw</h1>\r\n\r\n\r\n\r\n\r\r\n<p>The <a href=\"pg_RSBthrow.rst\">rsb:throw</a> keyword is used to raise an error (exception) from within a script.</p>\r\r\n\r\r\n<p>\r\r\n<h2>Parameters</h2>\r\r\n\r\n<ul><li>code: A string value used to identify the source or meaning of the exception. This parameter is required.</li><li>desc\\[ription\\]: An optional parameter that specifies a short message describing the error condition.</li><li>details: An optional parameter that can specify additional data useful to diagnose the error condition.</li></ul>\r\n\r\r\n<h2>Control Attributes</h2>\r\r\n</p>\r\r\n\r\r\n<p>None\r\n\r\n\r\r\n<h2>Example</h2>\r\r\n</p>\r\r\n\r\r\n<p>The example below explicitly defines both the error code and description:\r\n<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:throw</span></span> <span class=\"na\">code=</span><span class=\"s\">\"myerror\"</span> <span class=\"na\">desc=</span><span class=\"s\">\"thedescription\"</span> <span class=\"nt\">/></span>\r\n</pre></div></pre>\r\n\r\r\n<h2>See Also</h2>\r\r\n\r\n<ul><li><a href=\"pg_RSBtry.rst\">rsb:try</a>: Define a scope for catching exceptions.</li><li><a href=\"pg_RSBcatch.rst\">rsb:catch</a>: Catch thrown exceptions and define exception processing.</li></ul>\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
            // The begin and end markers come after the page body, with nothing between them.
            PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
            PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        }

        /// <summary>
        /// The root keyword is this page itself.
        /// </summary>
        public HelpPageBase GetRootKeyWord()
        {
            HelpPageBase rootrule = this;


            return rootrule;
        }
        /// <summary>
        /// Forwards this page and the caller's context to the base class's static ApplyContext.
        /// </summary>
        public void ExecRSB(QuadeRix.ScriptContext ctxi)
        {
            HelpPageBase.ApplyContext(this, ctxi);
        }

    }
}
