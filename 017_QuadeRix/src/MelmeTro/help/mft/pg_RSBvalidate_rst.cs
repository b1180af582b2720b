/*
 * Renders the help page for the rsb:validate keyword as static HTML written to the script context.
 * Exec creates a response and sets X-Frame-Options to SAMEORIGIN only when ContextFactory yields a
 * wrapper and the validity depth is one or less. It then emits the page body and two marker
 * strings in that order. GetRootKeyWord returns the page instance, and ExecRSB forwards the page
 * and context to HelpPageBase.ApplyContext.
 */
namespace MelmeTro.help.mft {
using QuadeRix;

internal sealed class pg_RSBvalidate_rst : HelpPageBase, IKeywordResolver {
	/// <summary>
	/// Holds a single FinallyElement reference, null until assigned; it has no behaviour of its
	/// own.
	/// </summary>
	internal sealed class ValidatePageState {
		internal QuadeRix.FinallyElement Owner;
	}
	
	public pg_RSBvalidate_rst () :
	base( null ,
	null  ,
	null , 
	 "*"  )

 {
	 

	}

	protected internal override void Exec( ScriptContext ctxi )  {

	// The wrapper is only used for the response header; the page output below goes through ctxi
	// whether or not the wrapper exists.
	IFileAccessor _context = ContextFactory.CreateWrapper();
	IDirectoryWriter _responseHeaders = null;
	// The header step requires a non-null wrapper and a depth no greater than 1. For example, a
	// null wrapper or a depth of 2 both skip the header.
	bool appRoot = (_context == null || ctxi.Format.Validity.Depth() > 1 ? false:true);
	if (appRoot){
		_responseHeaders = _context.CreateResponse();
		_responseHeaders.SetHeader ("X-Frame-Options", "SAMEORIGIN");
	} 

		// The body lists the item, attr, code and desc parameters and one _query.Id example as
		// fixed text written with both PrintElement flags false.
		PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>rsb:validate</h1>\r\n\r\n\r\n\r\n\r\r\n<p>You can use <a href=\"pg_RSBvalidate.rst\">rsb:validate</a> to throw an error if a required value is not provided.\r\n\r\r\n<h2>Parameters</h2>\r\r\n\r\n<ul><li>item: The item that contains the attribute to be validated. If not specified, the default item is used.</li><li>attr: The attribute to be validated. If the attribute does not exist, an error is thrown.</li><li>code: The error code to be thrown if validation fails. Default: \"rsb:validate\".</li><li>desc: The error description to be thrown if validation fails. By default a message is thrown that the specified attribute is required.</li></ul>\r\n\r\r\n<h2>Examples</h2>\r\r\n</p>\r\r\n\r\r\n<p>Throw a more specific message if the _query item does not contain the Id attribute:\r\n<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:validate</span></span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"_query.Id\"</span>   <span class=\"na\">desc=</span><span class=\"s\">\"The Id is required to delete.\"</span><span class=\"nt\">/></span>\r\n</pre></div></pre>\r\n\r\r\n<h2>See Also</h2>\r\r\n\r\n<ul><li><a href=\"pg_RSBthrow.rst\">rsb:throw</a>: Raise an error (exception) from within a script.</li></ul>\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi );
		
		// Both markers come after the full body, so they enclose no content.
		PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi );
		
		PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi );
		
	}
	
	/// <summary>
	/// Always returns this page itself as the root keyword.
	/// </summary>
	public HelpPageBase GetRootKeyWord() {

		
		pg_RSBvalidate_rst ca = this;

		return ca;
	}	

	/// <summary>
	/// Forwards this page and the context to HelpPageBase.ApplyContext and does nothing else.
	/// </summary>
	public void ExecRSB(ScriptContext ctxi){
		HelpPageBase.ApplyContext(this, ctxi);
		}
}
}
