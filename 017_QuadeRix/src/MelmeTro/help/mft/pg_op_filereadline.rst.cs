/*
 * Renders the HTML help page for the fileReadLine operation. Exec may set a framing header, then
 * writes the title layout, the text for file, separator and encoding with the line and data
 * outputs, the closing markup with scripts, and two content markers, in that order, to the script
 * context. ExecRSB routes through ApplyContext, and GetRootKeyWord returns the page.
 */
using System.Web;


using QuadeRix;

namespace MelmeTro.help.mft
{
	internal sealed class pg_op_filereadline_rst : HelpPageBase, IKeywordResolver
	{
	/// <summary>
	/// Hands three nulls and "*" to HelpPageBase; nothing is stored locally, so each render is the
	/// same.
	/// </summary>
	public pg_op_filereadline_rst() : base(null, null, null, "*")
		{
		}

	  protected internal override void Exec(ScriptContext ctxi)
	{
	  var ciax = ContextFactory.CreateWrapper();
      // Only a non-null wrapper with a depth of at most 1 gets SAMEORIGIN; at depth 2 the response
      // is left untouched.
      if (!(ciax==null || ctxi.Format.Validity.Depth() > 1)) { var HHSX = ciax.CreateResponse(); HHSX.SetHeader("X-Frame-Options", "SAMEORIGIN"); }
// Starts the table and nested divs and prints the fileReadLine heading; they stay open until the
// third write.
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
            <h1>fileReadLine</h1>



",false,false), ctxi);

// The opening sentence matches the fileRead page; only the separator parameter and the file:line
// output differ.
PrintElement.WriteOutput(new PrintElement(@"
<p>Reads a text file and pushes the data out.</p>

<p>          
<h2>Required Parameters</h2>

          <ul><li><b>file</b>: The name of the file to read.
      </li></ul>
          
<h2>Optional Parameters</h2>

          <ul><li><b>separator</b>: The separator of the file
        The default value is 'the newline character'.
      </li><li><b>encoding</b>: The encoding of the file.
        The default value is 'UTF-8'.
      </li></ul>
    
<h2>Output Attributes</h2>

    <ul><li><b>file:line</b>: The line number of the file.
  </li><li><b>file:data</b>: The file data.
    </li></ul> </p>


",false,false), ctxi);

// Closes the earlier elements, then loads the highlighter scripts and help.js.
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

// These markers follow all visible content and enclose nothing.
PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->",false,false), ctxi);

PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->",false,false), ctxi);

	}
	/// <summary>
	/// The root keyword for this resolver is the page itself.
	/// </summary>
	public HelpPageBase GetRootKeyWord() {  return this;	}
	/// <summary>
	/// Runs through ApplyContext with this page instead of invoking Exec directly.
	/// </summary>
	public void ExecRSB(ScriptContext ctxi)
	{ ApplyContext(this, ctxi); return; }
	}
}
