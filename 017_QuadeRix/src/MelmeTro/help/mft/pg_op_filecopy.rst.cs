/*
 * Renders the fixed help page for the fileCopy operation and nests two mutable holder classes
 * inside the page. Exec may add a same-origin framing header, then writes one constant HTML block
 * and a pair of marker strings into the ScriptContext. The page resolves to itself as root keyword
 * and passes ExecRSB on to HelpPageBase.ApplyContext. FileCopyState and PendingCopy have only
 * fields and empty constructors, so every value starts at its default.
 */
namespace MelmeTro.help.mft {
    using System;
    
    
    internal sealed class pg_op_filecopy_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
        public pg_op_filecopy_rst() : 
                base(null, null, null, "*") {
        }
        
        /// <summary>
        /// Runs the header step and then the markup step on each call, always in that order.
        /// </summary>
        protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
            QuadeRix.IFileAccessor ctx = QuadeRix.ContextFactory.CreateWrapper();
            // The header is skipped unless CreateWrapper returned a wrapper and Depth() is 1 or
            // less. A depth of 2 still writes the full page, just without the header.
            if (((ctx != null) 
                        && (ctxi.Format.Validity.Depth() <= 1))) {
                QuadeRix.IDirectoryWriter response = ctx.CreateResponse();
                // Browsers then refuse to show this page inside a frame from a different origin.
                response.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // The fileCopy text documents two required parameters (source, destination), three
            // optional ones (force, mask, recurse) and two file: output attributes. All asset
            // links are relative, so the page must stay at the same folder depth for styles and
            // scripts to load.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n" +
                        "<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n" +
                        "<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n" +
                        "<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n" +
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
                        "            <h1>fileCopy</h1>\r\n\r\n\r\n\r\n\r\r\n" +
                        "<p>Copies a file or directory to the path specified.</p>\r\r\n\r\r\n" +
                        "<p>          \r\r\n" +
                        "<h2>Required Parameters</h2>\r\r\n\r\n" +
                        "          <ul><li><b>source</b>: The name of the file to be copied.\r\n" +
                        "      </li><li><b>destination</b>: The name of the file after copying.\r\n" +
                        "      </li></ul>\r\n" +
                        "          \r\r\n" +
                        "<h2>Optional Parameters</h2>\r\r\n\r\n" +
                        "          <ul><li><b>force</b>: If force is set to true, the operation will create missing directories.\r\n" +
                        "   \r\n" +
                        "              The allowed values are 'true, false'.\r\n" +
                        "        The default value is 'true'.\r\n" +
                        "      </li><li><b>mask</b>: The pattern that will be used to select the entries to be copied.\r\n" +
                        "        The default value is '*'.\r\n" +
                        "      </li><li><b>recurse</b>: Recursively copy files and directories. In this case the destination is assumed to be a directory.\r\n" +
                        "   \r\n" +
                        "              The allowed values are 'false, true'.\r\n" +
                        "        The default value is 'false'.\r\n" +
                        "      </li></ul>\r\n" +
                        "    \r\r\n" +
                        "<h2>Output Attributes</h2>\r\r\n\r\n" +
                        "    <ul><li><b>file:source</b>: The full path of the source file.\r\n" +
                        "  </li><li><b>file:destination</b>: The full path of the destination file.\r\n" +
                        "    </li></ul> </p>\r\r\n\r\n\r\n\r\n" +
                        "              </p>\r\n" +
                        "              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n" +
                        "            </div>\r\n" +
                        "          </div>\r\n" +
                        "                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n" +
                        "      </div>\r\n" +
                        "    </td>\r\n" +
                        "  </tr></table>\r\n\r\n" +
                        "<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n" +
                        "<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n" +
                        "<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n" +
                        "<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n" +
                        "<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n" +
                        "  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
            // The BEGIN and END markers follow the page as separate writes, with no content
            // between them.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        }
        
        /// <summary>
        /// The keyword resolver's root is this page object itself.
        /// </summary>
        public QuadeRix.HelpPageBase GetRootKeyWord() {
            return this;
        }
        
        public void ExecRSB(QuadeRix.ScriptContext ctxi) {
            QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
        }
        
        /// <summary>
        /// A sealed reference type, so holders share one instance instead of copying it. The empty
        /// constructor leaves the ints and longs at 0, the bools false, and the strings and Entry
        /// null until set.
        /// </summary>
        internal sealed class FileCopyState {
            
            internal int RetryCount;
            
            internal int Offset;
            
            /// <summary>
            /// TotalBytes and BytesCopied are long, so counts above int.MaxValue (2,147,483,647)
            /// fit, while Offset, Index and Limit stay int.
            /// </summary>
            internal long TotalBytes;
            
            internal int Depth;
            
            internal bool IsRecursive;
            
            internal long BytesCopied;
            
            internal string SourcePath;
            
            internal string DestinationPath;
            
            internal QuadeRix.ByteBuffer5 Entry;
            
            internal string Mask;
            
            internal bool Overwrite;
            
            internal bool Verbose;
            
            internal int Index;
            
            internal int Limit;
            
            internal string Label;
            
            internal string OutputName;
            
            internal string WorkingPath;
            
            internal bool IsDirectory;
            
            internal bool Completed;
            
            internal FileCopyState() {
            }
        }
        
        /// <summary>
        /// Pairs a FileLogger with a completion flag. Both start as null and false, because the
        /// constructor assigns nothing.
        /// </summary>
        internal sealed class PendingCopy {
            
            internal QuadeRix.FileLogger Context;
            
            /// <summary>
            /// Stays false until some code sets it; nothing in this class changes it.
            /// </summary>
            internal bool Done;
            
            internal PendingCopy() {
            }
        }
    }
}
