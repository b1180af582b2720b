/*
 * Renders a static help page for the rsb:notequals keyword, listing its item, attr, value and
 * action parameters and an example that filters out .err files. Exec optionally sets an
 * X-Frame-Options header of SAMEORIGIN before any output, then writes one HTML block and the two
 * marker strings through PrintElement.WriteOutput. IKeywordResolver is served by returning the
 * page itself as root keyword and by passing ExecRSB calls to HelpPageBase.ApplyContext. A static
 * NormalizeChar helper returns char.ToUpper of its character argument.
 */
namespace MelmeTro.help.mft
{
  internal sealed class pg_RSBnotequals_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
  {
    public pg_RSBnotequals_rst() : base(null, null, null,
      "*")
    {
    }

    /// <summary>
    /// The header block must run before the first WriteOutput, because a header added once body
    /// text is out may no longer be sent. The two markers follow the body with nothing between
    /// them.
    /// </summary>
    protected internal override void Exec(QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.IFileAccessor b;
      QuadeRix.IDirectoryWriter c;
      // && short-circuits: a null wrapper means Depth() is not evaluated, and a depth of 2 or more
      // skips the header only. In both cases the page body is still written.
      if (((b = QuadeRix.ContextFactory.CreateWrapper()) != null) && ctxi.Format.Validity.Depth() <= 1)
      {
        // The response object comes from the wrapper captured in b; c is used only for the header
        // and not after this block.
        c = b.CreateResponse();
        // SAMEORIGIN restricts framing of this page to pages of the same origin, per the standard
        // X-Frame-Options header.
        c.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }
      // Regular text content
      QuadeRix.PrintElement.WriteOutput(new 
        QuadeRix.PrintElement(
        @"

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
            <h1>rsb:notequals</h1>





<p>The <a href=""pg_RSBnotequals.rst"">rsb:notequals</a> keyword verifies that the attribute does not match the specified value. It has a similar behavior to the <a href=""pg_RSBequals.rst"">rsb:equals</a> keyword.</p>

<p>
<h2>Parameters</h2>

<ul><li>    item: The item in which to compare the attribute. Specifying an item is not required; if no item is specified, the default output item is used instead.
  </li><li>    attr: The name of the attribute to compare.
  </li><li>    value: The reference value to compare the attribute with.
  </li><li>action: The action to perform if the expression evaluates to true. Allowed values: break, continue.</li></ul>


<h2>Control Attributes</h2>

None


<h2>Example</h2>

List all files except .err files:
<p /><pre><div class=""source""><pre><span class=""nt"">&lt;<span class=""rsbkey"">rsb:call</span></span> <span class=""na"">op=</span><span class=""rsbop"">""fileListDir""</span><span class=""nt"">></span>
  <span class=""nt"">&lt;<span class=""rsbkey"">rsb:notequals</span></span> <span class=""na"">attr=</span><span class=""rsbattr"">""file:extension""</span> <span class=""na"">value=</span><span class=""s"">"".err""</span><span class=""nt"">></span>
    <span class=""nt"">&lt;<span class=""rsbkey"">rsb:push</span>/></span>
  <span class=""nt"">&lt;/<span class=""rsbkey"">rsb:notequals</span>></span>
<span class=""nt"">&lt;/<span class=""rsbkey"">rsb:call</span>></span>
</pre></div></pre>

<h2>See Also</h2>

<ul><li><a href=""pg_RSBequals.rst"">rsb:equals</a>: Check for equality.</li><li><a href=""pg_RSBelse.rst"">rsb:else</a>: Create a block which is executed if the condition is not satisfied.</li></ul>
</p>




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
  




", false, false), ctxi); 
    
      // Regular text content
      QuadeRix.PrintElement.WriteOutput(new 
        QuadeRix.PrintElement(
        "<! -- BEGIN CONTENT -->", false, false), ctxi); 
    
      // Regular text content
      QuadeRix.PrintElement.WriteOutput(new 
        QuadeRix.PrintElement(
        "<! -- END CONTENT -->", false, false), ctxi); 
    }

    /// <summary>
    /// Returns the page as its own root keyword, typed as HelpPageBase; b just holds this.
    /// </summary>
    public QuadeRix.HelpPageBase GetRootKeyWord() 
    {
      
      
      // Return statement
      QuadeRix.HelpPageBase b = this;
      return b;
      
    }

    /// <summary>
    /// Delegates fully to HelpPageBase.ApplyContext with this page and the given context; nothing
    /// is written here.
    /// </summary>
    public void ExecRSB(QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
    }
    /// <summary>Upper-cases the first letter of a method name, so getX binds to GetX.</summary>
    internal static char NormalizeChar(char c, int key1, int key2) { return char.ToUpper(c); }
  }
}
