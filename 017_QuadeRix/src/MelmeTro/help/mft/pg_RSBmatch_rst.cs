/*
 * Renders a static help page for the rsb:match keyword, covering its pattern, type and value
 * parameters and a regex example. Exec may first attach an X-Frame-Options header of SAMEORIGIN
 * and then writes a single HTML block followed by two marker strings, all through
 * PrintElement.WriteOutput with the same ScriptContext. The class also answers the
 * IKeywordResolver calls, naming itself as root keyword and routing ExecRSB to
 * HelpPageBase.ApplyContext. The nested HelpState type carries one WorkbookDocument field that
 * Exec does not touch.
 */
namespace MelmeTro.help.mft
{
  internal sealed class pg_RSBmatch_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
  {
    /// <summary>
    /// Parameterless; the three nulls and "*" go unchanged to HelpPageBase.
    /// </summary>
    public pg_RSBmatch_rst() : base(null, null, null,
      "*")
    {
    }

    /// <summary>
    /// Output order is fixed: optional header, page body, then the BEGIN marker and the END marker
    /// with nothing written between them, so the region they bound is empty.
    /// </summary>
    protected internal override void Exec(QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.IFileAccessor b;
      QuadeRix.IDirectoryWriter c;
      // Assignment and null check share one expression. Because && short-circuits, a null wrapper
      // skips both the Depth() call and the header, while a depth of 2 or more skips only the
      // header; in both cases the HTML below is still written.
      if (((b = QuadeRix.ContextFactory.CreateWrapper()) != null) && ctxi.Format.Validity.Depth() <= 1)
      {
        // The response has to exist before SetHeader is called. Headers apply only before the body
        // is written, so this block must stay ahead of the first WriteOutput call.
        c = b.CreateResponse();
        // SAMEORIGIN is the standard X-Frame-Options value under which browsers allow this page
        // inside a frame only on pages of the same origin.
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
            <h1>rsb:match</h1>





<p>The <a href=""pg_RSBmatch.rst"">rsb:match</a> keyword is similar to the <a href=""pg_RSBequals.rst"">rsb:equals</a> keyword; however, it permits complex matching rules.</p>

<p>
<h2>Parameters</h2>

<ul><li>pattern: The pattern to match.</li><li>
<p>type: The type of matches to find. The default value is ""exact"", which requires an exact match of the value. In this case <a href=""pg_RSBmatch.rst"">rsb:match</a> is identical to <a href=""pg_RSBequals.rst"">rsb:equals</a>. Other supported types are ""regex"", for regular expression matching, and ""glob"", which supports a simple expression model similar to the one used in file-name patterns, for example, *.txt.  
  </p>

  
<p>  The .NET edition of the application uses the .NET Framework version of regular expression matching. The Java edition uses Java regular expression constructs.</p>
</li><li>value: The value to match.</li></ul>


<h2>Control Attributes</h2>
</p>

<p>None


<h2>Examples</h2>
</p>

<p>Check for floating point numbers using a regex pattern. If the pattern is matched then the item will be pushed out.
<p /><pre><div class=""source""><pre><span class=""nt"">&lt;<span class=""rsbkey"">rsb:match</span></span> <span class=""na"">pattern=</span><span class=""s"">""\<span class=""rsbbrace"">\[</span><span class=""rsbattrf"">-+\</span><span class=""rsbform""></span><span class=""rsbbrace"">]</span>?\<span class=""rsbbrace"">\[</span><span class=""rsbattrf"">0-9\</span><span class=""rsbform""></span><span class=""rsbbrace"">]</span>*\.?\<span class=""rsbbrace"">\[</span><span class=""rsbattrf"">0-9\</span><span class=""rsbform""></span><span class=""rsbbrace"">]</span>*""</span> <span class=""na"">type=</span><span class=""s"">""regex""</span> <span class=""na"">value=</span><span class=""s"">""-3.14""</span><span class=""nt"">></span>
  <span class=""nt"">&lt;<span class=""rsbkey"">rsb:push</span>/></span>
<span class=""nt"">&lt;/<span class=""rsbkey"">rsb:match</span>></span>
</pre></div></pre>
</p>

<p>
<h2>See Also</h2>

<ul><li><a href=""pg_RSBselect.rst"">rsb:select</a>: Compare multiple values.</li></ul>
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
    /// Resolves the root keyword to this page itself, so the caller gets back the same instance it
    /// called, typed as HelpPageBase.
    /// </summary>
    public QuadeRix.HelpPageBase GetRootKeyWord() 
    {
      
      
      // Return statement
      QuadeRix.HelpPageBase b = this;
      return b;
      
    }

    /// <summary>
    /// Hands the page and the caller's context to the static ApplyContext and writes nothing
    /// itself.
    /// </summary>
    public void ExecRSB(QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
    }

    /// <summary>
    /// Holds the working workbook of a PropertyBridge.
    /// </summary>
    internal sealed class HelpState
    {
      /// <summary>
      /// Starts as null, since neither an initializer nor the constructor sets it, and any code
      /// that reads it has to allow for that.
      /// </summary>
      internal QuadeRix.WorkbookDocument Source;

      /// <summary>
      /// Internal and empty, so HelpState can only be created inside this assembly and comes out
      /// with Source still null.
      /// </summary>
      internal HelpState()
      {
      }
    }

  }
}
