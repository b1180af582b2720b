/*
 * Renders the HTML help page for the fileRead operation and declares three nested state holders.
 * Exec may set a framing header, then writes the opening layout with the title, the description of
 * file and encoding, the closing markup with scripts, and two content markers in that order.
 * ExecRSB routes through ApplyContext, and GetRootKeyWord returns the page. MatchState groups a
 * regex match collection with a range and a found flag; ParseState and WrapperState are
 * auto-layout structs carrying parse position data and a parser reference.
 */
using System;
using System.Web;

using System.Text.RegularExpressions;

using QuadeRix;

namespace MelmeTro.help.mft
{
	internal sealed class pg_op_fileread_rst : HelpPageBase, IKeywordResolver
	{
	/// <summary>
	/// Three nulls and "*" go to HelpPageBase; the class keeps no instance fields.
	/// </summary>
	public pg_op_fileread_rst() : base(null, null, null, "*")
		{
		}

	  protected internal override void Exec(ScriptContext ctxi)
	{
	  var ciax = ContextFactory.CreateWrapper();
      // The response is fetched and given SAMEORIGIN only if the wrapper is non-null and the depth
      // is no more than 1; e.g. depth 0 or 1 sets it, and depth 2 skips it.
      if (!(ciax==null || ctxi.Format.Validity.Depth() > 1)) { var HHSX = ciax.CreateResponse(); HHSX.SetHeader("X-Frame-Options", "SAMEORIGIN"); }
// Opens the elements that the third fragment closes, then prints the fileRead heading.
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
            <h1>fileRead</h1>



",false,false), ctxi);

// Documents the UTF-8 encoding default as static text only.
PrintElement.WriteOutput(new PrintElement(@"
<p>Reads a text file and pushes the data out.</p>

<p>          
<h2>Required Parameters</h2>

          <ul><li><b>file</b>: The name of the file to read.
      </li></ul>
          
<h2>Optional Parameters</h2>

          <ul><li><b>encoding</b>: The encoding of the file.
        The default value is 'UTF-8'.
      </li></ul>
    
<h2>Output Attributes</h2>

    <ul><li><b>file:data</b>: The file data.
    </li></ul> </p>


",false,false), ctxi);

// Must follow the description, because it closes the paragraph, divs and table opened earlier.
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

// Written last, after the scripts, with nothing between the two markers.
PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->",false,false), ctxi);

PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->",false,false), ctxi);

	}
	public HelpPageBase GetRootKeyWord() {  return this;	}
	/// <summary>
	/// Delegates to ApplyContext with this page rather than calling Exec.
	/// </summary>
	public void ExecRSB(ScriptContext ctxi)
	{ ApplyContext(this, ctxi); return; }
	/// <summary>
	/// Holds the matches from a regex run with a start and end index and a Found flag; all fields
	/// start at their defaults (null, 0, false) until set.
	/// </summary>
	internal sealed class MatchState
	{
	internal System.Text.RegularExpressions.MatchCollection Matches;
	internal int StartIndex, EndIndex;
	internal bool Found;internal MatchState(){}
	}
	/// <summary>
	/// Auto layout lets the runtime reorder these fields, so the struct has no fixed memory layout
	/// and cannot be marshaled to unmanaged code.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
	internal struct ParseState
	{
	/// <summary>
	/// Bundles the text being parsed, its source item, a buffer, the current position, an owning
	/// node and a depth, so they can be passed around together as one value.
	/// </summary>
	internal string Text;internal FormatItem Source;internal UntypedList Buffer;internal int Position;internal XPathNode Owner;internal int Depth;
	}
	/// <summary>
	/// Also auto layout; as a struct it is copied on assignment, so the Inner reference is shared
	/// while the wrapper itself is not.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
	internal struct WrapperState
	{
	internal FormatParser Inner;
	}
	}
}
