/*
 * Serves the excelGetHeader help page. Exec first decides whether to add an X-Frame-Options:
 * SAMEORIGIN header, which needs both a non-null wrapper from ContextFactory and a format depth of
 * at most 1. It then writes one fixed HTML document and two marker strings, in that order, to the
 * ScriptContext through PrintElement.WriteOutput. GetRootKeyWord reports the page as its own root,
 * and ExecRSB runs the inherited ApplyContext on it. A static generic helper reads the entry-name
 * field from a RASENTRYNAME value.
 */
using System.Web;
using QuadeRix;
namespace MelmeTro.help.mft{
internal sealed class pg_op_excelgetheader_rst : HelpPageBase, IKeywordResolver {
	public pg_op_excelgetheader_rst() : base(null,null,null,"*") {
	}
	protected internal override void Exec(ScriptContext ctxi) {
		// CreateWrapper may yield null, which the condition below tolerates by skipping the
		// header.
		IFileAccessor accessor=ContextFactory.CreateWrapper();
		// When CreateWrapper returns null, or Validity.Depth() is above 1, no X-Frame-Options header is
		// sent, but the HTML is still written.
		if(accessor!=null && ctxi.Format.Validity.Depth()<=1) {
			// The writer is obtained from the wrapper only to set this one header, before any body
			// output.
			IDirectoryWriter writer=accessor.CreateResponse();
			writer.SetHeader("X-Frame-Options","SAMEORIGIN");
		}
		// Besides the shared parameters, this page documents headernames, typedetectionscheme and
		// rowScandepth, and it lists meta:row as an output. None of these names is read by this
		// class, so edits to the text change only what readers see.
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
		"            <h1>excelGetHeader</h1>\r\n\r\n\r\n\r\n\r\r\n" +
		"<p>Describe the specified Excel worksheet.</p>\r\r\n\r\r\n" +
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
		"      </li><li><b>headerlocation</b>: Location of the column headers.\r\n" +
		"        The default value is 'NONE'.\r\n" +
		"      </li><li><b>headernames</b>: Comma-delimited list of column or row headers that you want to use (i.e. firstName, lastName).\r\n" +
		"      </li><li><b>recalculate</b>: If true, recalculate the formulas and save the results before returning values.\r\n" +
		"        The default value is 'true'.\r\n" +
		"      </li><li><b>Ignorecalcerror</b>: If ignorecalcerror is set to True any errors that occur due to formula calculation will be ignored. If this happens the formula result may be unreliable but other data will be accurate.\r\n" +
		"        The default value is 'false'.\r\n" +
		"      </li><li><b>logfile</b>: The log file used to log any errors that occurred during the calculation.\r\n" +
		"      </li><li><b>typedetectionscheme</b>: The schema to detect the data type.\r\n" +
		"      </li><li><b>rowScandepth</b>: The row scan depth.\r\n" +
		"      </li></ul>\r\n" +
		"    \r\r\n" +
		"<h2>Output Attributes</h2>\r\r\n\r\n" +
		"    <ul><li><b>*</b>: Dependent on the content of the sheet and the range specified.\r\n" +
		"  </li><li><b>meta:row</b>: The index of the row in the Excel document.\r\n" +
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
		// These two markers are written as separate elements after the page body, leaving the
		// region between them empty.
		PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->",false,false),ctxi);
		PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->",false,false),ctxi);
	}
	public HelpPageBase GetRootKeyWord() {
		// Returns this instance, so the keyword root is always the page itself.
		HelpPageBase root=this;
		return root;
	}
	/// <summary>
	/// Hands the page and context to the base-class ApplyContext.
	/// </summary>
	public void ExecRSB(ScriptContext ctxi) {
		ApplyContext(this,ctxi);
	}
	/// <summary>
	/// The cast goes through object because T0 is only constrained to StructBase: anything that is
	/// not a RASENTRYNAME throws InvalidCastException, and a null entry throws
	/// NullReferenceException. key and seed are ignored, and the field is returned exactly as read.
	/// </summary>
	internal static string GetEntryName<T0>(T0 entry, int key, char seed) where T0 : nsoftware.Sys.Internal.Public.StructBase { return ((nsoftware.Sys.Internal.Public.RASENTRYNAME)(object)entry).szEntryName; }
}}
