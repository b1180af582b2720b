/*
 * Renders the HTML help page for the fileMakeDir operation. Exec may first set a framing header on
 * the response, then writes five fixed fragments to the script context in a set order: layout and
 * title, parameter description, closing markup with scripts, and two content markers. ExecRSB
 * sends the page through ApplyContext instead of calling Exec itself, and GetRootKeyWord hands
 * back the page as its own root. A small generic helper reports whether a stream can seek.
 */
using System.Web;


using QuadeRix;

namespace MelmeTro.help.mft
{
	internal sealed class pg_op_filemakedir_rst : HelpPageBase, IKeywordResolver
	{
	/// <summary>
	/// Passes three nulls and "*" to HelpPageBase; the page keeps no fields of its own, so every
	/// Exec call writes identical markup.
	/// </summary>
	public pg_op_filemakedir_rst() : base(null, null, null, "*")
		{
		}

	  protected internal override void Exec(ScriptContext ctxi)
	{
	  var ciax = ContextFactory.CreateWrapper();
      // The header is written only when a wrapper exists and the validity depth is at most 1. At
      // depth 1 the response gets SAMEORIGIN, so browsers show the page in a frame only from the
      // same origin; at depth 2, or with a null wrapper, no header is set.
      if (!(ciax==null || ctxi.Format.Validity.Depth() > 1)) { var HHSX = ciax.CreateResponse(); HHSX.SetHeader("X-Frame-Options", "SAMEORIGIN"); }
// Opens the layout table, the content cell and the wrapper divs, then prints the h1 title; the
// closing fragment below ends these elements, so the writes must keep this order.
PrintElement.WriteOutput(new PrintElement(@"

<link rel=""stylesheet"" type=""text/css"" href=""../../ui/common/css/help.css"" />
<link rel=""stylesheet"" type=""text/css"" href=""../lib/tree.css"" />
<link rel=""stylesheet"" type=""text/css"" href=""../lib/syntaxhighlighter/styles/shCore.css"" />
<link rel=""stylesheet"" type=""text/css"" href=""../lib/syntaxhighlighter/styles/shThemeDefault.css"" />

<table border=""0"" cellpadding=""0"" cellspacing=""0"" id=""whlayout"">
  <tr id=""whcontent""> 
        <td height=""100%"" id=whleftcol width=""1%"" style=""min-width:290px;"">        
      <div id='whsizer' style='width:280px;'>
            
      </div>
    </td>
        
    <td > 
      <div id=whiframe>        
                <div id=""wrapper"">
          <div id=""content"">
            <h1>fileMakeDir</h1>



",false,false), ctxi);

// Parameter text is static HTML; changing the operation's real parameters or defaults does not
// update it.
PrintElement.WriteOutput(new PrintElement(@"
<p>Creates the directory specified by the path.</p>

<p>          
<h2>Required Parameters</h2>

          <ul><li><b>path</b>: The path of the directory to be created.
      </li></ul>
          
<h2>Optional Parameters</h2>

          <ul><li><b>force</b>: If force is set to true, the operation will create missing directories.
   
              The allowed values are 'true, false'.
        The default value is 'true'.
      </li></ul>
    
<h2>Output Attributes</h2>

    <ul><li><b>file:path</b>: The directory created.
  </li><li><b>file:cdate</b>: The create date of the directory.
    </li></ul> </p>


",false,false), ctxi);

// Closes what the first fragment opened, then loads the highlighter and help scripts after the
// page body.
PrintElement.WriteOutput(new PrintElement(@"
              </p>
              <table style=""width:450px;""><tbody><tr><td>&nbsp;</td></tr></tbody></table>
            </div>
          </div>
                  <table style=""width:450px;""><tr><td>&nbsp;</td></tr></table>
      </div>
    </td>
  </tr></table>

<script type=""text/javascript"" src=""../lib/syntaxhighlighter/scripts/shCore.js""></script> 
<script type=""text/javascript"" src=""../lib/syntaxhighlighter/scripts/shBrushXml.js""></script>
<script type=""text/javascript"" src=""../lib/syntaxhighlighter/scripts/shBrushPowerShell.js""></script>
<script type=""text/javascript"" src=""../lib/syntaxhighlighter/scripts/shBrushCSharp.js""></script>
<script type=""text/javascript"" src=""../lib/help.js""></script>
  




",false,false), ctxi);

// Both markers are written after the closing markup and scripts, so nothing is printed between
// them.
PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->",false,false), ctxi);

PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->",false,false), ctxi);

	}
	/// <summary>
	/// The page is its own root keyword.
	/// </summary>
	public HelpPageBase GetRootKeyWord() {  return this;	}
	public void ExecRSB(ScriptContext ctxi)
	{ ApplyContext(this, ctxi); return; }

		/// <summary>
		/// Returns only stream.CanSeek; a null stream throws when the property is read.
		/// </summary>
		internal static bool IsStreamSeekable<T0>(T0 stream, int key1, int key2) where T0 : System.IO.Stream
		{
			return stream.CanSeek;
		}
	}
}
