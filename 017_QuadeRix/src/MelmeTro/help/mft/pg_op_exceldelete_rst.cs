/*
 * Serves the help page for the excelDelete operation as one fixed block of HTML. Exec asks
 * ContextFactory for a wrapper and, when the wrapper exists and the format depth allows, sends an
 * X-Frame-Options: SAMEORIGIN header through the wrapper's response writer. It then writes the
 * page and two marker strings through PrintElement.WriteOutput into the same ScriptContext, and
 * the header step comes first so it precedes the body. GetRootKeyWord names the page itself as its
 * root, and ExecRSB hands page and context to the inherited ApplyContext. The class keeps no
 * fields, so one instance can serve any number of calls.
 */
using System.Web;
using QuadeRix;
namespace MelmeTro.help.mft{
internal sealed class pg_op_exceldelete_rst : HelpPageBase, IKeywordResolver {
	public pg_op_exceldelete_rst() : base(null,null,null,"*") {
	}
	protected internal override void Exec(ScriptContext ctxi) {
		// CreateWrapper is allowed to return null here; the test below is the only guard, so
		// accessor must not be used outside that block.
		IFileAccessor accessor=ContextFactory.CreateWrapper();
		// The header is only set when a wrapper exists and Validity.Depth() is at most 1. In every other
		// case the page is still written, just without the framing restriction.
		if(accessor!=null && ctxi.Format.Validity.Depth()<=1) {
			// SAMEORIGIN tells browsers to show this page inside a frame only when the framing
			// page has the same origin, and it is set before any HTML is written below.
			IDirectoryWriter writer=accessor.CreateResponse();
			writer.SetHeader("X-Frame-Options","SAMEORIGIN");
		}
		// The page text is documentation only: nothing in this class reads or checks sheet, RowId
		// or count, so changing the listed names or defaults here changes no behavior. The
		// stylesheet and script paths are relative, so they resolve against the URL the page is
		// served from.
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
		"            <h1>excelDelete</h1>\r\n\r\n\r\n\r\n\r\r\n" +
		"<p>Delete the row by RowId in an Excel worksheet.</p>\r\r\n\r\r\n" +
		"<p>          \r\r\n" +
		"<h2>Required Parameters</h2>\r\r\n\r\n" +
		"          <ul><li><b>sheet</b>: The name of the Excel worksheet.\r\n" +
		"      </li><li><b>RowId</b>: The start row index to be deleted from the document. Starts from 1.\r\n" +
		"      </li><li><b>count</b>: The count of rows to be deleted from the document.\r\n" +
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
		// The begin and end markers go out as two separate elements after the script tags, with
		// nothing written between them.
		PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->",false,false),ctxi);
		PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->",false,false),ctxi);
	}
	public HelpPageBase GetRootKeyWord() {
		// The page is its own root keyword, so no lookup or parent chain is involved.
		HelpPageBase root=this;
		return root;
	}
	/// <summary>
	/// Delegates to the inherited ApplyContext, passing this page and the current context.
	/// </summary>
	public void ExecRSB(ScriptContext ctxi) {
		ApplyContext(this,ctxi);
	}
}}
