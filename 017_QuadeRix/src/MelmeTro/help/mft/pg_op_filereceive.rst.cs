/*
 * Renders the HTML help page for the fileReceive operation. Exec may set a framing header, then
 * writes the title layout, the description of File, Data, Encoding and ReadFromRequest, the
 * closing markup with scripts, and two content markers, each straight to the script context in
 * sequence. ExecRSB passes the page to ApplyContext, and GetRootKeyWord returns it.
 */
using System.IO;
using System.Text;
using System.Web;


using QuadeRix;

namespace MelmeTro.help.mft
{
	internal sealed class pg_op_filereceive_rst : HelpPageBase, IKeywordResolver
	{
	/// <summary>
	/// Three nulls and "*" go to HelpPageBase; the page holds no per-instance data.
	/// </summary>
	public pg_op_filereceive_rst() : base(null, null, null, "*")
		{
		}

	  protected internal override void Exec(ScriptContext ctxi)
	{
	  var ciax = ContextFactory.CreateWrapper();
      // SAMEORIGIN is added only with a non-null wrapper and a validity depth of 1 or less; a
      // depth of 2 or a missing wrapper sends no header, so framing is left to the browser
      // default.
      if (!(ciax==null || ctxi.Format.Validity.Depth() > 1)) { var HHSX = ciax.CreateResponse(); HHSX.SetHeader("X-Frame-Options", "SAMEORIGIN"); }
// Opens the layout and content containers and prints the fileReceive title; the later closing
// fragment depends on this order.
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
            <h1>fileReceive</h1>



",false,false), ctxi);

// States that Data must be the last form field and that ReadFromRequest defaults to 'false'; these
// are fixed text and are not checked here.
PrintElement.WriteOutput(new PrintElement(@"
<p>Receives a file from the request.</p>

<p>          
<h2>Required Parameters</h2>

          <ul><li><b>File</b>: The name of the file being received.
      </li></ul>
          
<h2>Optional Parameters</h2>

          <ul><li><b>Data</b>: The file contents.  This input must be the last field in the form.
      </li><li><b>Encoding</b>: The transfer encoding of the data.
   
              The allowed values are 'None, Base64'.
      </li><li><b>ReadFromRequest</b>: When set to true, the file contents will be read directly from the body contents of the HTTP Post.
   
              The allowed values are 'true, false'.
        The default value is 'false'.
      </li></ul>
    
<h2>Output Attributes</h2>

    <ul><li><b>file:File</b>: The full path of the file written.
    </li></ul> </p>


",false,false), ctxi);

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

// Written after the closing markup, so the two markers sit together at the end with nothing
// between them.
PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->",false,false), ctxi);

PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->",false,false), ctxi);

	}
	public HelpPageBase GetRootKeyWord() {  return this;	}
	/// <summary>
	/// Goes through ApplyContext with this page rather than calling Exec.
	/// </summary>
	public void ExecRSB(ScriptContext ctxi)
	{ ApplyContext(this, ctxi); return; }
	}
}
