/*
 * Renders the help page for the rsb:unset keyword, following the same sequence as the other pages
 * in this folder. Exec sets X-Frame-Options to SAMEORIGIN only when ContextFactory returns a
 * wrapper and the validity depth is at most one. It then writes one fixed HTML body and two marker
 * strings to the context. GetRootKeyWord returns the page itself, and ExecRSB defers to
 * HelpPageBase.ApplyContext.
 */
namespace MelmeTro.help.mft {
using QuadeRix;

internal sealed class pg_RSBunset_rst : HelpPageBase, IKeywordResolver {
	/// <summary>
	/// A plain holder for a ByteBuffer and a StringList reference, with no methods of its own; its
	/// fields start out null until something assigns them.
	/// </summary>
	internal sealed class UnsetPageState {
		internal QuadeRix.ByteBuffer Item;
		internal QuadeRix.StringList Output;
	}
	
	public pg_RSBunset_rst () :
	base( null ,
	null  ,
	null , 
	 "*"  )

 {
	 

	}

	protected internal override void Exec( ScriptContext ctxi )  {

	// A null wrapper here means no response is created and no header is set.
	IFileAccessor _context = ContextFactory.CreateWrapper();
	IDirectoryWriter _responseHeaders = null;
	// Depth() is evaluated only when the wrapper is non-null, because the null test short-circuits
	// the ||. For example, depth 1 gives true and depth 3 gives false.
	bool appRoot = (_context == null || ctxi.Format.Validity.Depth() > 1 ? false:true);
	if (appRoot){
		_responseHeaders = _context.CreateResponse();
		_responseHeaders.SetHeader ("X-Frame-Options", "SAMEORIGIN");
	} 

		// The body documents the item and attr parameters and a fileListDir example, all as
		// literal text. The page adds no attribute values of its own to the output, so the text is
		// identical on every call.
		PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>rsb:unset</h1>\r\n\r\n\r\n\r\n\r\r\n<p>The <a href=\"pg_RSBunset.rst\">rsb:unset</a> keyword is used to delete attributes from an item or delete the item itself. </p>\r\r\n\r\r\n<p>\r\r\n<h2>Parameters</h2>\r\r\n\r\n<ul><li>item: The item from which the attribute is to be removed. If you do not specify an item, the default output item is used. This parameter can also be used to remove an item.</li><li>attr: The attributes to delete from the item. You can use a glob mask to delete more than one parameter, for example, \"*.foo\". </li></ul>\r\n\r\r\n<h2>Control Attributes</h2>\r\r\n\r\nNone\r\n\r\r\n<h2>Examples</h2>\r\r\n</p>\r\r\n\r\r\n<p>Remove an attribute from an item before it is pushed out:\r\n<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:call</span></span> <span class=\"na\">op=</span><span class=\"rsbop\">\"fileListDir\"</span><span class=\"nt\">></span>\r\n  <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:unset</span></span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"file:size\"</span><span class=\"nt\">/></span>\r\n  <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:push</span>/></span>\r\n<span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:call</span>></span>\r\n</pre></div></pre>\r\n\r\n\r\r\n<h2>See Also</h2>\r\r\n\r\n<ul><li><a href=\"pg_RSBset.rst\">rsb:set</a>: Set attributes in an item.</li></ul>\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi );
		
		// The markers follow the body and enclose nothing.
		PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi );
		
		PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi );
		
	}
	
	/// <summary>
	/// The page acts as its own root keyword, so the result is always this instance.
	/// </summary>
	public HelpPageBase GetRootKeyWord() {

		
		pg_RSBunset_rst ca = this;

		return ca;
	}	

	/// <summary>
	/// Delegates entirely to HelpPageBase.ApplyContext, passing this page and the context
	/// unchanged.
	/// </summary>
	public void ExecRSB(ScriptContext ctxi){
		HelpPageBase.ApplyContext(this, ctxi);
		}

}
}
