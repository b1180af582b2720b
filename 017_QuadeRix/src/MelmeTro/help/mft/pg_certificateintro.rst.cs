/*
 * Outputs the certificates help page, which describes the private key (PKCS#12) and public key
 * (X.509) certificates the AS2 port uses and the signing, decrypting, verifying and encrypting
 * they support. Exec follows the same order as its sibling pages: optional header, one literal
 * fragment, two empty markers. The class also nests a small record type and a static accessor that
 * reads the connection-state field from a RASCONNSTATUS value passed in as a generic argument.
 */
using QuadeRix;
namespace MelmeTro.help.mft {
    internal sealed class pg_certificateintro_rst : HelpPageBase, IKeywordResolver {
        /// <summary>
        /// Three null base arguments and "*" give this page the same base setup as the other help
        /// pages.
        /// </summary>
        public pg_certificateintro_rst() : base(null, null, null, "*") {
        }
        
        protected internal override void Exec(ScriptContext ctxi) {
            
            
            // The header step depends on a wrapper existing; without one the markup is still
            // written.
            IFileAccessor aHs = ContextFactory.CreateWrapper();
            if ((aHs != null)) {
                // A response is fetched and the header set only when Depth() is at most 1, so at
                // depth 2 the header step is skipped entirely.
                if ((ctxi.Format.Validity.Depth() <= 1)) {
                    IDirectoryWriter tx = aHs.CreateResponse();
                    // The SAMEORIGIN value keeps other origins from embedding this page in a
                    // frame.
                    tx.SetHeader("X-Frame-Options", "SAMEORIGIN");
                }
            }
            // Each certificate kind gets an h2 heading and a centered two-row table whose first
            // row is hidden and whose second row pairs an empty cell with a bold operation name.
            // Several paragraphs open before a heading or table, so the element nesting in this
            // markup is left to the browser to sort out.
            PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Certificates</h1>\r\n\r\n\r\n\r\n\r\r\n<p>The AS2 port makes use of both private key certificates and public key certificates. </p>\r\r\n\r\r\n<p>\r\r\n<h2>Private Key Certificates</h2>\r\r\n</p>\r\r\n\r\r\n<p>The AS2 port allows you to specify certificates in PKCS#12 format (a .pfx file or a .p12 file). \r\nPrivate key certificates are used to perform the two operations that only the holder of the private \r\nkey should be able to perform:\r\n\r\n<p /><center><table class='table'><tr style='display: none;'><td /><td /></tr><tr><td style=\"white-space:nowrap\">\t\t</td><td><b>Signing</b> data to provide proof of your identity.\r\n\t</td><td>  </td></tr><tr><td style=\"white-space:nowrap\">    </td><td><b>Decrypting</b> data that was intended for you.\r\n  </td><td></td></tr></table></center><p /></p>\r\r\n\r\r\n<p>\r\r\n<h2>Public Key Certificates</h2>\r\r\n</p>\r\r\n\r\r\n<p>Public key certificates are given to you by your trading partner. The AS2 port allows you to \r\nspecify public key certificates in X.509 format (a .cer or .der file). Public key certificates are\r\nused to work in reverse of the operations that require a private key. These operations include:\r\n\r\n<p /><center><table class='table'><tr style='display: none;'><td /><td /></tr><tr><td style=\"white-space:nowrap\">\t\t</td><td><b>Verifying</b> signatures created by your trading partner.\r\n\t</td><td>  </td></tr><tr><td style=\"white-space:nowrap\">    </td><td><b>Encrypting</b> data so that only your trading partner can read it.\r\n  </td><td></td></tr></table></center><p />\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
            // After the fragment come the begin and end markers, with nothing written between
            // them.
            PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
            PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        }
        
        public HelpPageBase GetRootKeyWord() {
            // This page serves as its own root keyword.
            HelpPageBase rK = this;
            return rK;
        }
        
        public void ExecRSB(ScriptContext ctxi) {
            // Control passes straight to the base class with this page and the context.
            HelpPageBase.ApplyContext(this, ctxi);
        }
        
        /// <summary>
        /// PageRecord holds a byte array, a long size and a text string as plain fields. Its empty
        /// constructor leaves them null, 0 and null until a caller assigns them directly, and
        /// nothing here keeps Size in step with the length of Bytes or Text.
        /// </summary>
        internal sealed class PageRecord {
            internal byte[] Bytes;
            internal long Size;
            internal string Text;
            internal PageRecord() {
            }
        }
        /// <summary>
        /// Casts status through object to RASCONNSTATUS and returns its rasconnstate field. The
        /// constraint only requires a StructBase-derived type, so passing any other StructBase type
        /// still compiles but throws InvalidCastException at run time.
        /// </summary>
        internal static nsoftware.Sys.Internal.Public.RASCONNSTATE GetConnState<T0>(T0 status, int key, int seed) where T0 : nsoftware.Sys.Internal.Public.StructBase { return ((nsoftware.Sys.Internal.Public.RASCONNSTATUS)(object)status).rasconnstate; }
    }
}
