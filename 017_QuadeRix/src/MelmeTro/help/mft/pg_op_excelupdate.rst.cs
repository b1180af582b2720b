/*
 * Renders the fixed help page for the excelUpdate operation and also holds a generic DSA signature
 * check. Exec first may add a same-origin framing header through a response from the
 * ContextFactory wrapper. It then writes a constant HTML document and two marker strings to the
 * ScriptContext. GetRootKeyWord and ExecRSB make the page its own keyword root and pass it to
 * HelpPageBase.ApplyContext. The signature check is static and shares no state with the page.
 */
namespace MelmeTro.help.mft {
    /// <summary>
    /// Derives from HelpPageBase for the Exec hook and implements IKeywordResolver, so one object
    /// serves as both the page body and its own keyword root.
    /// </summary>
    internal sealed class pg_op_excelupdate_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
		/// <summary>Verifies a DSA signature of a hash; the last two arguments are not used.</summary>
		internal static bool a<T0, T1>(T0 dsa, byte[] hash, T1 hashName, byte[] signature, int check1, int check2)
		{
			// Both casts go through object so the generic arguments can convert. At run time dsa
			// must be a DSACryptoServiceProvider and hashName a string, or InvalidCastException is
			// thrown before any check runs. VerifyHash returns false rather than throwing when the
			// signature does not match hash under the key held by dsa. hashName names the hash
			// algorithm that produced hash, and a null hash or signature raises
			// ArgumentNullException.
			return ((System.Security.Cryptography.DSACryptoServiceProvider)(object)dsa).VerifyHash(hash, (string)(object)hashName, signature);
		}

        public pg_op_excelupdate_rst() : 
                base(null, null, null, "*") {
        }
        
        /// <summary>
        /// Writes the whole page into ctxi. Nothing stops a second call, which hands the same
        /// markup to WriteOutput again.
        /// </summary>
        protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
            // This wrapper supplies the response for the header. A null result only skips the
            // header; the page body below is written either way.
            QuadeRix.IFileAccessor ctx = QuadeRix.ContextFactory.CreateWrapper();
            // The header needs both a wrapper and a validity depth of at most 1. For example,
            // Depth() returning 3 leaves the response without the header.
            if (((ctx != null) 
                        && (ctxi.Format.Validity.Depth() <= 1))) {
                QuadeRix.IDirectoryWriter response = ctx.CreateResponse();
                // Limits framing of the page to same-origin parents. It is set before the first
                // WriteOutput call in this method.
                response.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // The excelUpdate text lists four required parameters, nine optional ones and three
            // output attributes. Stylesheet and script paths are relative to this page's URL, and
            // the script tags follow the content so the elements they work on are already parsed.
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
                        "            <h1>excelUpdate</h1>\r\n\r\n\r\n\r\n\r\r\n" +
                        "<p>Update cells in an Excel worksheet.</p>\r\r\n\r\r\n" +
                        "<p>          \r\r\n" +
                        "<h2>Required Parameters</h2>\r\r\n\r\n" +
                        "          <ul><li><b>sheet</b>: The name of the Excel worksheet.\r\n" +
                        "      </li><li><b>RowId</b>: The index of the row updated to the document.\r\n" +
                        "      </li><li><b>cell#</b>: The cells you want to update.\r\n" +
                        "      </li><li><b>value#</b>: The values you want to set to the range.\r\n" +
                        "      </li></ul>\r\n" +
                        "          \r\r\n" +
                        "<h2>Optional Parameters</h2>\r\r\n\r\n" +
                        "          <ul><li><b>version</b>: The version of Excel you are using.\r\n" +
                        "   \r\n" +
                        "              The allowed values are 'AUTO, 95, 97-2003, 2007'.\r\n" +
                        "        The default value is 'AUTO'.\r\n" +
                        "      </li><li><b>file</b>: The path to the Excel workbook.\r\n" +
                        "      </li><li><b>handle</b>: The handle for the Excel file.\r\n" +
                        "      </li><li><b>headerlocation</b>: Location of the column headers.\r\n" +
                        "        The default value is 'NONE'.\r\n" +
                        "      </li><li><b>allowformula</b>: If true, the cell value that starts with the equals sign (=) will be treated as formula.\r\n" +
                        "        The default value is 'true'.\r\n" +
                        "      </li><li><b>recalculate</b>: If true, the cell formulas that depend on the changed cells will be recalculated. If not, they will be calculated on the first opening in Excel.\r\n" +
                        "        The default value is 'true'.\r\n" +
                        "      </li><li><b>Ignorecalcerror</b>: If IgnoreCalcError is set to True any errors that occur due to formula calculation will be ignored. If this happens the formula result may be unreliable but other data will be accurate.\r\n" +
                        "        The default value is 'false'.\r\n" +
                        "      </li><li><b>logfile</b>: The log file used to log any errors that occurred during the calculation.\r\n" +
                        "      </li><li><b>CloseFile</b>: Indicates whether to close the file now or wait until the connection is closed.\r\n" +
                        "      </li></ul>\r\n" +
                        "    \r\r\n" +
                        "<h2>Output Attributes</h2>\r\r\n\r\n" +
                        "    <ul><li><b>file</b>: The name of the Excel workbook updated.\r\n" +
                        "  </li><li><b>sheet</b>: The name of the Excel worksheet updated.\r\n" +
                        "  </li><li><b>range</b>: The cell range updated.\r\n" +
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
            // The marker pair is written after the page as two separate outputs, and the span
            // between them stays empty.
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
            QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        }
        
        /// <summary>
        /// Resolving the root keyword needs no search, because the page returns itself.
        /// </summary>
        public QuadeRix.HelpPageBase GetRootKeyWord() {
            return this;
        }
        
        /// <summary>
        /// Any effect on ctxi comes from HelpPageBase.ApplyContext, which receives this page as its
        /// target.
        /// </summary>
        public void ExecRSB(QuadeRix.ScriptContext ctxi) {
            QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
        }
    }
}
