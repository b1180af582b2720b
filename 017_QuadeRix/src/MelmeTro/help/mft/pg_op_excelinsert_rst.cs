/*
 * Serves the excelInsert help page as fixed HTML. Exec takes a wrapper from ContextFactory and
 * sets X-Frame-Options: SAMEORIGIN on its response when the wrapper exists and the format depth is
 * 1 or less. It then writes the page and two markers through PrintElement.WriteOutput into the
 * caller's ScriptContext, and because the header is set before any output, the order of these
 * steps matters. GetRootKeyWord returns the page itself, and ExecRSB passes the page and context
 * on to the inherited ApplyContext; the class keeps no state between calls.
 */
using System.Web;
using QuadeRix;
namespace MelmeTro.help.mft{
internal sealed class pg_op_excelinsert_rst : HelpPageBase, IKeywordResolver {
	/// <summary>
	/// Every instance is built with the same fixed arguments, three nulls and "*"; how they are
	/// used is decided by the base class.
	/// </summary>
	public pg_op_excelinsert_rst() : base(null,null,null,"*") {
	}
	protected internal override void Exec(ScriptContext ctxi) {
		// accessor can be null; it is only dereferenced inside the guarded block below.
		IFileAccessor accessor=ContextFactory.CreateWrapper();
		// The header is written only when a wrapper is available and Validity.Depth() is 1 or less.
		// Otherwise the page is sent without it.
		if(accessor!=null && ctxi.Format.Validity.Depth()<=1) {
			// The response writer comes from the same wrapper checked above, and the header goes
			// on it ahead of the body so it can still be sent.
			IDirectoryWriter writer=accessor.CreateResponse();
			writer.SetHeader("X-Frame-Options","SAMEORIGIN");
		}
		// The cell#, value# and dataType# entries document numbered parameter families, and
		// allowformula says that a value beginning with = is taken as a formula. All of this is
		// reader-facing text that this class neither parses nor enforces. The relative ../lib and
		// ../../ui paths depend on the URL the page is served under.
		PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n" +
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
		"            <h1>excelInsert</h1>\r\n\r\n\r\n\r\n\r\r\n" +
		"<p>Append a record to an Excel sheet.</p>\r\r\n\r\r\n" +
		"<p>          \r\r\n" +
		"<h2>Required Parameters</h2>\r\r\n\r\n" +
		"          <ul><li><b>sheet</b>: The name of the Excel worksheet.\r\n" +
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
		"      </li><li><b>RowId</b>: The index of the row appended to the document.\r\n" +
		"      </li><li><b>dataType#</b>: The data types you want to set to the range.\r\n" +
		"      </li><li><b>allowformula</b>: If true, the cell value that starts with an equals sign (=) will be treated as formula.\r\n" +
		"        The default value is 'true'.\r\n" +
		"      </li><li><b>recalculate</b>: If true, the cell formulas that depend on the changed cells will be recalculated. If not, they will be calculated on the first opening in Excel.\r\n" +
		"        The default value is 'true'.\r\n" +
		"      </li><li><b>ignorecalcerror</b>: If IgnoreCalcError is set to True any errors that occur due to formula calculation will be ignored. If this happens the formula result may be unreliable but other data will be accurate.\r\n" +
		"        The default value is 'false'.\r\n" +
		"      </li><li><b>logfile</b>: The log file used to log any errors that occurred during the calculation.\r\n" +
		"      </li><li><b>CloseFile</b>: Indicates whether to close the file now or wait until the connection is closed.\r\n" +
		"      </li></ul>\r\n" +
		"    \r\r\n" +
		"<h2>Output Attributes</h2>\r\r\n\r\n" +
		"    <ul><li><b>sheet</b>: The name of the Excel worksheet updated.\r\n" +
		"  </li><li><b>RowId</b>: The index of the row appended to the document\r\n" +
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
		"  \r\n\r\n\r\n\r\n\r\n",false,false),ctxi);
		// The markers come after the script tags and wrap nothing, since no element is written
		// between the two calls.
		PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->",false,false),ctxi);
		PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->",false,false),ctxi);
	}
	public HelpPageBase GetRootKeyWord() {
		// The page acts as its own root keyword.
		HelpPageBase root=this;
		return root;
	}
	/// <summary>
	/// Delegates to the inherited ApplyContext with this page and the context.
	/// </summary>
	public void ExecRSB(ScriptContext ctxi) {
		ApplyContext(this,ctxi);
	}
}}
