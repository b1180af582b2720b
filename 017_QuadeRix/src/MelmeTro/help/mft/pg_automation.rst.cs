/*
 * Renders the automation and integration help page as fixed HTML written into the script context.
 * Exec may first add a framing header to the response, then writes one large layout fragment, then
 * an empty pair of content markers, in that order. GetRootKeyWord and ExecRSB fulfil the keyword
 * resolver by returning the page itself and by passing the context to the base class.
 */
using QuadeRix;
namespace MelmeTro.help.mft {
    internal sealed class pg_automation_rst : HelpPageBase, IKeywordResolver {
        /// <summary>
        /// Every base argument is a constant, so all instances of this page are configured alike;
        /// only the last argument carries a value.
        /// </summary>
        public pg_automation_rst() : base(null, null, null, "*") {
        }
        
        protected internal override void Exec(ScriptContext ctxi) {
            
            
            // When the factory yields no wrapper, the header step is skipped and the page still
            // renders.
            IFileAccessor aHs = ContextFactory.CreateWrapper();
            if ((aHs != null)) {
                // Only at a Depth() of 1 or less is a response object requested; at depth 2 or
                // more the header is never set.
                if ((ctxi.Format.Validity.Depth() <= 1)) {
                    IDirectoryWriter tx = aHs.CreateResponse();
                    // SAMEORIGIN lets a browser show the page inside a frame only when the framing
                    // page shares its origin.
                    tx.SetHeader("X-Frame-Options", "SAMEORIGIN");
                }
            }
            // The fragment carries the stylesheet links, a two-column table whose left cell is an
            // empty 280px sizer, the heading and a single paragraph, and the closing script tags.
            // Because it is written first, the content markers below land after those scripts.
            PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>Automation and Integration</h1>\r\n\r\n\r\n\r\n\r\r\n<p>To more easily integrate with your business' processes, MelmeTro Connect has options that allow you to automatically send and receive files without manual interaction with the application. In addition, the application can be configured to trigger additional processing events such as moving a file, executing a script, or sending an email when files are received or sent by a port. \r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
            // Nothing is written between this marker and the closing one, so the marked region is
            // empty.
            PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
            PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        }
        
        /// <summary>
        /// The page is its own root keyword, so resolution never leaves this page.
        /// </summary>
        public HelpPageBase GetRootKeyWord() {
            HelpPageBase rK = this;
            return rK;
        }
        
        public void ExecRSB(ScriptContext ctxi) {
            HelpPageBase.ApplyContext(this, ctxi);
        }
    }
}
