/*
 * Renders the help page for the rsb:try keyword by writing a fixed block of HTML to the output of
 * the given script context. Exec first decides whether the page is at the top level: a wrapper
 * must come back from ContextFactory and the format's validity depth must be at most one. Only in
 * that case does it create a response and set X-Frame-Options to SAMEORIGIN. It then writes the
 * page markup and two marker strings, each through PrintElement.WriteOutput with the same context.
 * GetRootKeyWord hands back the page itself, and ExecRSB passes the page and context to
 * HelpPageBase.ApplyContext.
 */
namespace MelmeTro.help.mft {
using QuadeRix;

internal sealed class pg_RSBtry_rst : HelpPageBase, IKeywordResolver {

	/// <summary>Names a command parameter; the last two arguments are not used.</summary>
	internal static void BindParameter<T0, T1>(T1 parameter, T0 name, int check1, char check2) where T0 : class where T1 : System.Data.Common.DbParameter {
		parameter.ParameterName = (string)(object)name;
	}
	
	/// <summary>
	/// The base arguments are fixed as three nulls and the string "*", so every instance of this
	/// page is built the same way.
	/// </summary>
	public pg_RSBtry_rst () :
	base( null ,
	null  ,
	null , 
	 "*"  )

 {
	 

	}

	/// <summary>
	/// Nothing in the written markup depends on script attributes, so each call emits the same
	/// text; only the header step depends on ctxi.
	/// </summary>
	protected internal override void Exec( ScriptContext ctxi )  {

	// The wrapper may come back null, and the check below treats that as not being at the top
	// level.
	IFileAccessor _context = ContextFactory.CreateWrapper();
	IDirectoryWriter _responseHeaders = null;
	// A null wrapper short-circuits the ||, so Depth() is called only when a wrapper exists.
	// appRoot is true only for a depth of 1 or less; for example, a depth of 2 gives false and no
	// header is set.
	bool appRoot = (_context == null || ctxi.Format.Validity.Depth() > 1 ? false:true);
	if (appRoot){
		// This is reached only when appRoot is true, so _context is non-null here. SAMEORIGIN
		// tells browsers to allow framing of the response only by pages from the same origin.
		_responseHeaders = _context.CreateResponse();
		_responseHeaders.SetHeader ("X-Frame-Options", "SAMEORIGIN");
	} 

		// The whole body goes out as one element with both flags false: the stylesheets, the
		// layout table, the keyword text, the example and the script includes. Its links are
		// relative, so they resolve against the URL the page is served from.
		PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>rsb:try</h1>\r\n\r\n\r\n\r\n\r\r\n<p>The <a href=\"pg_RSBtry.rst\">rsb:try</a> and <a href=\"pg_RSBcatch.rst\">rsb:catch</a> keywords are used to create an exception-handling block in a script. If any keyword inside the <a href=\"pg_RSBtry.rst\">rsb:try</a> body throws an RSBException, the application will look for a matching <a href=\"pg_RSBcatch.rst\">rsb:catch</a> keyword inside the same scope and will execute the catch body.</p>\r\r\n\r\r\n<p>\r\r\n<h2>Parameters</h2>\r\r\n</p>\r\r\n\r\r\n<p>None\r\n\r\n\r\r\n<h2>Control Attributes</h2>\r\r\n</p>\r\r\n\r\r\n<p>None\r\n\r\r\n<h2>Example</h2>\r\r\n</p>\r\r\n\r\r\n<p>Throw and catch an exception. Inside the scope of the keyword, rsb:ecode and rsb:emessage attributes are added to the current item and pushed out.\r\n<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:call</span></span> <span class=\"na\">op=</span><span class=\"rsbop\">\"...\"</span><span class=\"nt\">></span>\r\n  <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:try</span>></span>\r\n    <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:throw</span></span> <span class=\"na\">code=</span><span class=\"s\">\"myerror\"</span> <span class=\"na\">description=</span><span class=\"s\">\"thedescription\"</span> <span class=\"na\">details=</span><span class=\"s\">\"Other Details.\"</span><span class=\"nt\">/></span>\r\n    <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:catch</span></span> <span class=\"na\">code=</span><span class=\"s\">\"myerror\"</span><span class=\"nt\">></span>\r\n      <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"<span class=\"rsbkey\">rsb:ecode</span>\"</span> <span class=\"na\">value=</span><span class=\"s\">\"<span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">_code</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span>\"</span><span class=\"nt\">/></span>\r\n      <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"<span class=\"rsbkey\">rsb:emessage</span>\"</span> <span class=\"na\">value=</span><span class=\"s\">\"<span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">_description</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span>: <span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">_details</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span>\"</span><span class=\"nt\">/></span>\r\n      <span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:push</span>/></span>\r\n    <span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:catch</span>></span>\r\n  <span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:try</span>></span>\r\n<span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:call</span>></span>\r\n</pre></div></pre></p>\r\r\n\r\r\n<p>\r\r\n<h2>See Also</h2>\r\r\n\r\n<ul><li><a href=\"pg_RSBcatch.rst\">rsb:catch</a>: Process thrown exceptions.</li><li><a href=\"pg_RSBthrow.rst\">rsb:throw</a>: Force an exception.</li></ul>\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi );
		
		// The begin and end markers are written after the body rather than around it, with nothing
		// between them.
		PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi );
		
		PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi );
		
	}
	
	/// <summary>
	/// Returns the instance itself through a local of the concrete type, widened to HelpPageBase,
	/// so the result is never null.
	/// </summary>
	public HelpPageBase GetRootKeyWord() {

		
		pg_RSBtry_rst ca = this;

		return ca;
	}	

	/// <summary>
	/// All work is handed to HelpPageBase.ApplyContext with this page and the context; this method
	/// does not call Exec itself.
	/// </summary>
	public void ExecRSB(ScriptContext ctxi){
		HelpPageBase.ApplyContext(this, ctxi);
		}

}
}
