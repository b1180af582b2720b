/*
 * Renders the fileWrite help page as fixed HTML. Exec first asks ContextFactory for a file
 * accessor. Only when one exists and the context's Validity depth is 0 or 1 does it set an
 * X-Frame-Options header on a response created from that accessor. It then writes the page body
 * and two marker comments to the same ScriptContext, in that order. No state is kept between
 * calls, so every Exec writes the same markup, and only the header decision depends on the
 * context. The nested RequestState and PendingResponse types are bare field holders with no
 * behaviour of their own.
 */
namespace MelmeTro.help.mft {
    using QuadeRix;
    
    
    /// <summary>
    /// Sealed, so this page's output can only be changed here. HelpPageBase runs it through the
    /// Exec override, and as an IKeywordResolver it resolves to itself.
    /// </summary>
    internal sealed class pg_op_filewrite_rst : HelpPageBase, IKeywordResolver {
        
        /// <summary>
        /// Passes three nulls and "*" to HelpPageBase. Nothing else is set up, so the instance has
        /// no fields of its own to initialise.
        /// </summary>
        public pg_op_filewrite_rst() : 
                base(null, null, null, "*") {
        }
        
        /// <summary>
        /// All output goes through PrintElement.WriteOutput with ctxi, so the caller's context
        /// decides where the markup lands. No request parameters are read.
        /// </summary>
        protected internal override void Exec(ScriptContext ctxi) {
            // The result may be null, and that case skips the header rather than failing. Because
            // && short-circuits, Depth() is never called on that path.
            IFileAccessor ahnv = ContextFactory.CreateWrapper();
            // The header is only set when the wrapper exists and Validity.Depth() is at most 1; both checks
            // must hold before CreateResponse is called.
            if (((ahnv != null) 
                        && (ctxi.Format.Validity.Depth() <= 1))) {
                IDirectoryWriter ahnx = ahnv.CreateResponse();
                // SAMEORIGIN asks browsers to show the page in a frame only when the framing page
                // has the same origin. For example, at Depth() 1 the header is sent, and at 2 it
                // is not.
                ahnx.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // One concatenated literal holds the stylesheet links, the layout table and the
            // fileWrite text. It lists file and data as required; force (default true), mode
            // (truncate or append, default truncate) and encoding as optional; and file:file and
            // file:cdate as outputs. The hrefs and srcs are relative, so they resolve against the
            // URL this page is served from.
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
                "            <h1>fileWrite</h1>\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\n" +
                "\r\r\n" +
                "<p>Write encoded data to a file.</p>\r\r\n" +
                "\r\r\n" +
                "<p>          \r\r\n" +
                "<h2>Required Parameters</h2>\r\r\n" +
                "\r\n" +
                "          <ul><li><b>file</b>: The name of the file.\r\n" +
                "      </li><li><b>data</b>: The data to be written to the file.\r\n" +
                "      </li></ul>\r\n" +
                "          \r\r\n" +
                "<h2>Optional Parameters</h2>\r\r\n" +
                "\r\n" +
                "          <ul><li><b>force</b>: If force is set to true, the operation will create missing directories.\r\n" +
                "   \r\n" +
                "              The allowed values are 'true, false'.\r\n" +
                "        The default value is 'true'.\r\n" +
                "      </li><li><b>mode</b>: The mode of writing.\r\n" +
                "   \r\n" +
                "              The allowed values are 'truncate, append'.\r\n" +
                "        The default value is 'truncate'.\r\n" +
                "      </li><li><b>encoding</b>: The encoding of the file. If none is specified the default encoding of the platform is used.\r\n" +
                "        The default value is 'UTF-8'.\r\n" +
                "      </li></ul>\r\n" +
                "    \r\r\n" +
                "<h2>Output Attributes</h2>\r\r\n" +
                "\r\n" +
                "    <ul><li><b>file:file</b>: The full path of the file written to.\r\n" +
                "  </li><li><b>file:cdate</b>: The modified date of the file.\r\n" +
                "    </li></ul> </p>\r\r\n" +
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
            // The begin and end markers are separate writes placed after the body with nothing
            // between them, so this page adds no content inside that region.
            PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
            PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
        }
        
        /// <summary>
        /// Returns this same instance upcast to HelpPageBase, with no lookup.
        /// </summary>
        public HelpPageBase GetRootKeyWord() {
            HelpPageBase x = this;
            return x;
        }
        
        /// <summary>
        /// Writes nothing itself: the page and the context are handed to HelpPageBase.ApplyContext.
        /// </summary>
        public void ExecRSB(ScriptContext ctxi) {
            HelpPageBase.ApplyContext(this, ctxi);
        }
        
        /// <summary>
        /// Has no constructor or initializers, so every field starts as null, 0 or false until a
        /// caller assigns it. Names starts as null, not as an empty array.
        /// </summary>
        internal sealed class RequestState {
            
            internal QuadeRix.StreamParser SourceReader;
            
            internal QuadeRix.StreamParser TargetWriter;
            
            internal QuadeRix.XmlParser Context;
            
            internal int RowCount;
            
            internal bool IsEnabled;
            
            internal bool IsVisible;
            
            internal QuadeRix.JabberId Options;
            
            internal string Path;
            
            internal string Content;
            
            internal string Label;
            
            internal bool IsReadOnly;
            
            internal string[] Names;
            
            internal QuadeRix.ElementList Head;
            
            internal QuadeRix.ElementList Body;
            
            internal QuadeRix.ElementList Footer;
            
            internal QuadeRix.TextBuffer3 Items;
            
            internal string Prefix;
            
            internal string Suffix;
            
            internal string Mode;
            
            internal QuadeRix.TextBuffer3 Extras;
            
            internal bool IsCompleted;
            
            internal int Position;
            
            internal bool IsEscaped;
            
            internal QuadeRix.DeflateCodec Formatter;
            
            internal string Encoding;
            
            internal QuadeRix.StreamWrapper ErrorHandler;
            
            internal QuadeRix.StreamWrapper Fallback;
            
            internal bool IsDirty;
            
            internal bool IsBusy;
            
            internal string Signature;
        }
        
        /// <summary>
        /// Response and Payload start as null and Length as 0. Nothing here ties Length to the size
        /// of Payload.
        /// </summary>
        internal sealed class PendingResponse {
            
            internal QuadeRix.IOutputSink2 Response;
            
            internal int Length;
            
            internal object Payload;
        }
    }
}
