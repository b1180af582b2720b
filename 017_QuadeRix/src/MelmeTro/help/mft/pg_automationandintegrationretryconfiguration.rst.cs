/*
 * Produces the retry configuration help page, which explains how failed automated messages are
 * retried, what the default interval and attempt limit are, and which fields change them. Exec
 * runs three steps in a fixed order: it conditionally sets a frame-restricting header, writes one
 * literal HTML block, and then writes two empty content markers. The page is its own root keyword,
 * and ExecRSB defers entirely to the base class.
 */
using QuadeRix;
namespace MelmeTro.help.mft {
    internal sealed class pg_automationandintegrationretryconfiguration_rst : HelpPageBase, IKeywordResolver {
        /// <summary>
        /// The constructor adds nothing of its own; all configuration comes from the constant base
        /// arguments.
        /// </summary>
        public pg_automationandintegrationretryconfiguration_rst() : base(null, null, null, "*") {
        }
        
        protected internal override void Exec(ScriptContext ctxi) {
            
            
            // The wrapper is requested on every call, and the null check keeps rendering going
            // when none is available.
            IFileAccessor aHs = ContextFactory.CreateWrapper();
            if ((aHs != null)) {
                // Depth() must be 1 or less for the header to be set, so nested contexts at depth
                // 2 and beyond render without touching the response.
                if ((ctxi.Format.Validity.Depth() <= 1)) {
                    IDirectoryWriter tx = aHs.CreateResponse();
                    // Only a page from the same origin may frame this output once the header is in
                    // place.
                    tx.SetHeader("X-Frame-Options", "SAMEORIGIN");
                }
            }
            // Besides the shared layout, the text states that failed files are retried every 60
            // minutes, at most 5 times by default, and names the Retry Interval and Maximum
            // Attempts fields. These numbers are literal text in the markup, not read from
            // settings, so any change to the real defaults must be made here by hand.
            PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Retry Configuration</h1>\r\n\r\n\r\n\r\n\r\r\n<p>When an error occurs during the automated processing of a message, the Retry settings in the Automation Settings section of the selected port's Settings page can be used to govern how the application will respond to transmission errors without user intervention.</p>\r\r\n\r\r\n<p>A Retry is triggered when a message is not processed successfully by a port.  Some error conditions may be transient, such as a server that is temporarily unavailable. In this case, it may be best to wait for a period of time and retry processing the message.  Some ports that do not experience transient errors may not have a retry option.  These ports will need user interaction before a failed message can process successfully and thus must manually be resent by the user.</p>\r\r\n\r\r\n<p>By default, MelmeTro Connect will attempt to retry processing a failed file every 60 minutes, up to a maximum of 5 times before considering the message a failure. You can configure the interval in minutes that the application will wait before reprocessing the file in the Retry Interval field. You can configure the maximum number of retries that the application will attempt in the Maximum Attempts field.\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
            // The markers follow the closing script tags because the fragment is written first.
            PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
            PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        }
        
        public HelpPageBase GetRootKeyWord() {
            // No other page is consulted: the resolver's root is this instance.
            HelpPageBase rK = this;
            return rK;
        }
        
        public void ExecRSB(ScriptContext ctxi) {
            // ExecRSB writes nothing itself and relies on ApplyContext for its effect.
            HelpPageBase.ApplyContext(this, ctxi);
        }
    }
}
