/*
 * Serves the excelGet help page. Exec optionally adds an X-Frame-Options header through a wrapper
 * from ContextFactory, then writes a fixed HTML page followed by two marker strings through
 * PrintElement.WriteOutput. GetRootKeyWord returns the page itself, and ExecRSB passes the page to
 * ApplyContext, which ties it to the keyword machinery. Two static generic helpers sit alongside;
 * each casts its first argument through object to one concrete type and reads a single value from
 * it.
 */
using System.Web;
using QuadeRix;
namespace MelmeTro.help.mft{
internal sealed class pg_op_excelget_rst : HelpPageBase, IKeywordResolver {
		/// <summary>The step between legal key sizes; the last two arguments are not used.</summary>
		internal static int H<T0>(T0 sizes, int check1, int check2)
		{
			// Casting through object makes the cast checked at run time: an argument that is not a
			// KeySizes throws InvalidCastException, and a null one gives a null reference whose
			// SkipSize access throws NullReferenceException.
			return ((System.Security.Cryptography.KeySizes)(object)sizes).SkipSize;
		}

	public pg_op_excelget_rst() : base(null,null,null,"*") {
	}
	protected internal override void Exec(ScriptContext ctxi) {
		// A null result is expected here and only skips the header step.
		IFileAccessor accessor=ContextFactory.CreateWrapper();
		// The header step is skipped, but the output is not, when there is no wrapper or Validity.Depth()
		// exceeds 1.
		if(accessor!=null && ctxi.Format.Validity.Depth()<=1) {
			IDirectoryWriter writer=accessor.CreateResponse();
			writer.SetHeader("X-Frame-Options","SAMEORIGIN");
		}
		// The map:* entry documents a family of parameters; for example, map:MyValue set to C1
		// yields an attribute MyValue holding the value of cell C1. This page only describes that
		// mapping and performs none of it.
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
		"            <h1>excelGet</h1>\r\n\r\n\r\n\r\n\r\r\n" +
		"<p>Queries the specified Excel worksheet.</p>\r\r\n\r\r\n" +
		"<p>          \r\r\n" +
		"<h2>Required Parameters</h2>\r\r\n\r\n" +
		"          <ul><li><b>sheet</b>: The name of the Excel worksheet.\r\n" +
		"      </li></ul>\r\n" +
		"          \r\r\n" +
		"<h2>Optional Parameters</h2>\r\r\n\r\n" +
		"          <ul><li><b>version</b>: The version of Excel you are using.\r\n" +
		"   \r\n" +
		"              The allowed values are 'AUTO, 95, 97-2003, 2007'.\r\n" +
		"        The default value is 'AUTO'.\r\n" +
		"      </li><li><b>file</b>: The path to the Excel workbook.\r\n" +
		"      </li><li><b>handle</b>: The handle for the Excel file.\r\n" +
		"      </li><li><b>map:*</b>: This set of inputs contains a mapping of the attribute name and the name of the cell whose value is to be retrieved from the spreadsheet. For example, the attribute name map:MyValue which has a value of C1 will push an attribute named MyValue with the value found in the cell at C1 in the sheet. A range of cell names can also be specified to retrieve a range of cell values.\r\n" +
		"      </li></ul>\r\n" +
		"    \r\r\n" +
		"<h2>Output Attributes</h2>\r\r\n\r\n" +
		"    <ul><li><b>*</b>: Dependent on the content of the sheet and the query specified. If column headers are present they will be used to name the output attributes.\r\n" +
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
		// Both markers follow the closing script tags and enclose no content.
		PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->",false,false),ctxi);
		PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->",false,false),ctxi);
	}
	public HelpPageBase GetRootKeyWord() {
		HelpPageBase root=this;
		return root;
	}
	/// <summary>
	/// Runs the base ApplyContext with this page.
	/// </summary>
	public void ExecRSB(ScriptContext ctxi) {
		ApplyContext(this,ctxi);
	}

	internal static string FormatDateValue<T0>(ref System.DateTime date, T0 format, int key1, int key2) where T0 : class
	{
		// format must really be a string or the cast throws InvalidCastException, and a null
		// format falls back to DateTime's general format under the current culture. date is passed
		// by ref but never changed, and key1 and key2 play no part.
		return date.ToString((string)(object)format);
	}
}}
