/*
 * Serves the excelListSheets help page. Exec sets X-Frame-Options: SAMEORIGIN through a wrapper
 * from ContextFactory when one exists and the format depth is at most 1. It then writes the fixed
 * page and two marker strings to the ScriptContext via PrintElement.WriteOutput, while
 * GetRootKeyWord and ExecRSB link the page to the keyword machinery through itself.
 */
using System.Web;
using QuadeRix;
namespace MelmeTro.help.mft{
internal sealed class pg_op_excellistsheets_rst : HelpPageBase, IKeywordResolver {
	/// <summary>
	/// The base receives three nulls and "*", the same arguments every page class here passes.
	/// </summary>
	public pg_op_excellistsheets_rst() : base(null,null,null,"*") {
	}
	protected internal override void Exec(ScriptContext ctxi) {
		IFileAccessor accessor=ContextFactory.CreateWrapper();
		// Both conditions must hold for the header: a null wrapper, or a Validity.Depth() above 1
		// (for example 2), skips the header but not the page output below.
		if(accessor!=null && ctxi.Format.Validity.Depth()<=1) {
			IDirectoryWriter writer=accessor.CreateResponse();
			writer.SetHeader("X-Frame-Options","SAMEORIGIN");
		}
		// Unlike the other Excel pages here, this one lists no required parameters. It also
		// documents that returned sheet names end with $ and that other operations do not need it,
		// but the class itself does nothing with that rule.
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
		"            <h1>excelListSheets</h1>\r\n\r\n\r\n\r\n\r\r\n" +
		"<p>Lists the worksheets in a specified Excel workbook.</p>\r\r\n\r\r\n" +
		"<p>          \r\r\n" +
		"<h2>Optional Parameters</h2>\r\r\n\r\n" +
		"          <ul><li><b>version</b>: The version of Excel you are using.\r\n" +
		"   \r\n" +
		"              The allowed values are 'AUTO, 95, 97-2003, 2007'.\r\n" +
		"        The default value is 'AUTO'.\r\n" +
		"      </li><li><b>file</b>: The path to the Excel workbook.\r\n" +
		"      </li><li><b>handle</b>: The handle for the Excel file.\r\n" +
		"      </li></ul>\r\n" +
		"    \r\r\n" +
		"<h2>Output Attributes</h2>\r\r\n\r\n" +
		"    <ul><li><b>sheet</b>: The name of the Excel worksheet. Note that the name ends with $. This is not required when specifying worksheet names to other operations.\r\n" +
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
		// The begin and end markers are emitted back to back, so the marked region is empty.
		PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->",false,false),ctxi);
		PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->",false,false),ctxi);
	}
	public HelpPageBase GetRootKeyWord() {
		// Returns this instance as the root keyword.
		HelpPageBase root=this;
		return root;
	}
	/// <summary>
	/// Calls the base ApplyContext for this page.
	/// </summary>
	public void ExecRSB(ScriptContext ctxi) {
		ApplyContext(this,ctxi);
	}
}}
