/*
 * Renders the fixed help page for the excelOpen operation, next to a file-timestamp helper and a
 * small data struct. Exec works in two steps on every call. First it may add an X-Frame-Options
 * header through a response taken from the ContextFactory wrapper. Then it writes one constant
 * HTML block and two marker strings to the ScriptContext with PrintElement.WriteOutput.
 * GetRootKeyWord makes the page its own keyword root, and ExecRSB hands the page and the context
 * to HelpPageBase.ApplyContext.
 */
namespace MelmeTro.help.mft {
    using System;
    using System.IO;
    
    
    internal sealed class pg_op_excelopen_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
        public pg_op_excelopen_rst() : 
                base(null, null, null, "*") {
        }
        
        protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
            // The wrapper is the only way this method reaches the response. When CreateWrapper
            // returns null, the header step is skipped but the page is still written.
            QuadeRix.IFileAccessor ctx = QuadeRix.ContextFactory.CreateWrapper();
            // Both conditions must hold. For example, a non-null wrapper with Depth() of 0 or 1
            // gets the header, while Depth() of 2 or a null wrapper gets only the body.
            if (((ctx != null) 
                        && (ctxi.Format.Validity.Depth() <= 1))) {
                QuadeRix.IDirectoryWriter response = ctx.CreateResponse();
                // SAMEORIGIN tells browsers to show this page inside a frame only when the framing
                // page has the same origin. It is set before any markup is written.
                response.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // One constant string holds the stylesheets, the layout table, the excelOpen text and
            // the script tags. Every href and src is relative (../lib, ../../ui), so each resolves
            // against this page's URL and breaks if the page moves to another folder depth. The
            // scripts come last, so the elements above already exist when they run.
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
                        "            <h1>excelOpen</h1>\r\n\r\n\r\n\r\n\r\r\n" +
                        "<p>Create a new Excel worksheet and, optionally, populate it using the specified RSS feed.</p>\r\r\n\r\r\n" +
                        "<p>          \r\r\n" +
                        "<h2>Required Parameters</h2>\r\r\n\r\n" +
                        "          <ul><li><b>file</b>: The path to the Excel workbook.\r\n" +
                        "      </li></ul>\r\n" +
                        "          \r\r\n" +
                        "<h2>Optional Parameters</h2>\r\r\n\r\n" +
                        "          <ul><li><b>version</b>: The version of Excel you are using.\r\n" +
                        "   \r\n" +
                        "              The allowed values are 'AUTO, 95, 97-2003, 2007'.\r\n" +
                        "        The default value is 'AUTO'.\r\n" +
                        "      </li></ul>\r\n" +
                        "    \r\r\n" +
                        "<h2>Output Attributes</h2>\r\r\n\r\n" +
                        "    <ul><li><b>handle</b>: The handle which is used to execute other ops.\r\n" +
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
            // The BEGIN and END markers go out as two separate writes after the page, with nothing
            // written between them.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        }
        
        /// <summary>
        /// No lookup takes place: the resolver's root is this same instance.
        /// </summary>
        public QuadeRix.HelpPageBase GetRootKeyWord() {
            return this;
        }
        
        public void ExecRSB(QuadeRix.ScriptContext ctxi) {
            QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
        }
        
        /// <summary>
        /// path must be a string at run time, because the cast through object throws
        /// InvalidCastException otherwise; the class constraint only lets that cast compile.
        /// File.SetCreationTime reads creationTime as local time, unlike SetCreationTimeUtc.
        /// </summary>
        internal static void ApplyFileCreationTime<T0>(T0 path, System.DateTime creationTime, char seed, int key) where T0 : class {
            System.IO.File.SetCreationTime(((string)((object)(path))), creationTime);
        }
        
        /// <summary>
        /// LayoutKind.Auto lets the runtime order the fields freely, so the struct has no fixed
        /// memory layout for unmanaged code. As a value type it is copied on assignment, and a
        /// default instance has null strings and zero Width and Height.
        /// </summary>
        [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct ExcelOpenInfo {
            
            internal string Title;
            
            internal string Kind;
            
            internal string Path;
            
            internal int Width;
            
            internal int Height;
            
            internal string Label;
            
            internal string Note;
        }
    }
}
