/*
 * Renders the HTML help page for the fileMove operation. Exec may add a framing header, then
 * writes the layout with its title, the source and destination parameter text, the closing markup
 * with scripts, and two content markers, each fragment going straight to the script context in
 * sequence. ExecRSB delegates to ApplyContext with this page, and GetRootKeyWord returns the page
 * itself.
 */
using System.Web;


using QuadeRix;

namespace MelmeTro.help.mft
{
	internal sealed class pg_op_filemove_rst : HelpPageBase, IKeywordResolver
	{
	/// <summary>
	/// HelpPageBase receives three nulls and "*"; the page adds no state, so output never varies
	/// between calls.
	/// </summary>
	public pg_op_filemove_rst() : base(null, null, null, "*")
		{
		}

	  protected internal override void Exec(ScriptContext ctxi)
	{
	  var ciax = ContextFactory.CreateWrapper();
      // SAMEORIGIN is only sent when a wrapper is available and the depth check returns 1 or less.
      // For example, a depth of 3 leaves the response without the header.
      if (!(ciax==null || ctxi.Format.Validity.Depth() > 1)) { var HHSX = ciax.CreateResponse(); HHSX.SetHeader("X-Frame-Options", "SAMEORIGIN"); }
// The first fragment leaves the table, cell and divs open for the description that follows;
// reordering these writes would break the page structure.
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
            <h1>fileMove</h1>



",false,false), ctxi);

// Lists source and destination as required and force as optional with default 'true'; the text is
// fixed and is not derived from the operation itself.
PrintElement.WriteOutput(new PrintElement(@"
<p>Moves a file or directory to the path specified.</p>

<p>          
<h2>Required Parameters</h2>

          <ul><li><b>source</b>: The source path to be moved.
      </li><li><b>destination</b>: The destination to be moved to.
      </li></ul>
          
<h2>Optional Parameters</h2>

          <ul><li><b>force</b>: If force is set to true, the operation will create missing directories.
   
              The allowed values are 'true, false'.
        The default value is 'true'.
      </li></ul>
    
<h2>Output Attributes</h2>

    <ul><li><b>file:source</b>: The full path of the source file.
  </li><li><b>file:destination</b>: The full path of the destination file.
    </li></ul> </p>


",false,false), ctxi);

// Ends the open elements, then pulls in the shared highlighter brushes and help.js for this page.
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

// The markers come after the closing fragment, so they surround no content.
PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->",false,false), ctxi);

PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->",false,false), ctxi);

	}
	/// <summary>
	/// Resolves the root keyword to this page, with no lookup involved.
	/// </summary>
	public HelpPageBase GetRootKeyWord() {  return this;	}
	/// <summary>
	/// Does not run Exec directly; ApplyContext receives the page and the context.
	/// </summary>
	public void ExecRSB(ScriptContext ctxi)
	{ ApplyContext(this, ctxi); return; }
	}
}
