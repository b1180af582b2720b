/*
 * Serves the help page on enabling automation for a port, built the same way as the other help
 * pages: an optional X-Frame-Options header, one literal HTML fragment, then two empty content
 * markers, all written through the script context. It also carries a static helper that turns a
 * virtual path into a physical one through the ASP.NET server utility object.
 */
using QuadeRix;
namespace MelmeTro.help.mft {
    internal sealed class pg_automationandintegrationenablingautomation_rst : HelpPageBase, IKeywordResolver {
        /// <summary>
        /// The base receives three nulls and a single "*", matching the sibling help pages.
        /// </summary>
        public pg_automationandintegrationenablingautomation_rst() : base(null, null, null, "*") {
        }
        
        protected internal override void Exec(ScriptContext ctxi) {
            
            
            // A null wrapper means no response object can be reached, so the page renders without
            // the header.
            IFileAccessor aHs = ContextFactory.CreateWrapper();
            if ((aHs != null)) {
                // The depth test limits the header to contexts at depth 0 or 1; deeper ones write
                // markup only.
                if ((ctxi.Format.Validity.Depth() <= 1)) {
                    IDirectoryWriter tx = aHs.CreateResponse();
                    // With SAMEORIGIN, browsers refuse to display the page in a frame served from
                    // another origin.
                    tx.SetHeader("X-Frame-Options", "SAMEORIGIN");
                }
            }
            // Two paragraphs sit between the heading and the footer: one on the per-minute polling
            // once automation is on, one advising that it stay off until a message has been
            // processed by hand. The surrounding layout table and script links match the other
            // help pages.
            PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Enabling Automation</h1>\r\n\r\n\r\n\r\n\r\r\n<p>When automation is turned on, a port will automatically process files which are created in the folders it is configured to monitor.  Automation can be turned on for in the Automation Settings section of the selected port's Settings page. When the  Enable Automation option is checked for a port, MelmeTro Connect will poll for new files to be processed by that port.  The application will poll this folder every minute for new files to process. </p>\r\r\n\r\r\n<p>It is recommended that when you first set up a new port, you do not turn this setting on until you have successfully processed a message with this port in order to troubleshoot any issues that may arise through the administration console. Once you can process messages without any errors, you can enable the automated processing of messages in your port.\r\n\r\n\r\n\r\n\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
            // The begin and end markers are written back to back after the fragment, with no
            // content between them.
            PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
            PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        }
        
        public HelpPageBase GetRootKeyWord() {
            // Returning this makes the page the root of its own keyword lookup.
            HelpPageBase rK = this;
            return rK;
        }
        
        public void ExecRSB(ScriptContext ctxi) {
            // The base class applies the context to this page; no markup is written here.
            HelpPageBase.ApplyContext(this, ctxi);
        }

        /// <summary>
        /// Casts server to HttpServerUtility and path to string, then returns what MapPath gives
        /// for that virtual path. If server is not an HttpServerUtility, the as-cast yields null
        /// and the call throws NullReferenceException. The type parameters only need to be classes,
        /// so the mismatch shows up at run time, not at compile time.
        /// </summary>
        internal static string I<T0, T1>(T1 server, T0 path, int key1, int key2) where T0 : class where T1 : class
        {
            return (server as System.Web.HttpServerUtility).MapPath(path as string);
        }
    }
}
