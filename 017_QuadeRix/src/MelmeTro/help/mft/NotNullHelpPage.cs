/*
 * Renders a static help page for the rsb:notnull keyword, which the page text describes as
 * checking that an attribute has a value and as a synonym of rsb:exists. Exec is the output path:
 * it may first add an X-Frame-Options header of SAMEORIGIN, then writes one HTML block through
 * PrintElement.WriteOutput, followed by the two marker strings. The page keeps no state of its
 * own, and Exec works only from locals and the ScriptContext it is given. As an IKeywordResolver
 * the class reports itself as its root keyword and hands ExecRSB calls to
 * HelpPageBase.ApplyContext.
 */
namespace MelmeTro.help.mft
{
  internal sealed class pg_RSBnotnull_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
  {
    /// <summary>
    /// Takes no arguments, so the page can be created with a plain new. The three nulls and the "*"
    /// string are handed unchanged to HelpPageBase, and nothing else is set up here.
    /// </summary>
    public pg_RSBnotnull_rst() : base(null, null, null,
      "*")
    {
    }

    /// <summary>
    /// Sets the frame header when it applies, then writes the body, then the empty BEGIN and END
    /// content markers in that order. Moving the header after any WriteOutput call could leave
    /// it unsent once output has started.
    /// </summary>
    protected internal override void Exec(QuadeRix.ScriptContext ctxi)
    {
      // Both locals are declared outside the if; c is assigned only when the condition holds and
      // is not read after the block.
      QuadeRix.IFileAccessor b;
      QuadeRix.IDirectoryWriter c;
      // The wrapper is assigned and null-checked in one expression, and && short-circuits, so when
      // CreateWrapper returns null, Depth() is never called and no header is set, but the body
      // below is still written. The header is also skipped when the validity depth is 2 or more:
      // depth 0 or 1 gets the header and depth 2 does not.
      if (((b = QuadeRix.ContextFactory.CreateWrapper()) != null) && ctxi.Format.Validity.Depth() <= 1)
      {
        // SetHeader is called on the object returned here, so the header goes to the response that
        // CreateResponse yields for this wrapper.
        c = b.CreateResponse();
        // X-Frame-Options with SAMEORIGIN is the standard HTTP header that lets browsers show the
        // page inside a frame only when the framing page has the same origin.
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
            <h1>rsb:notnull</h1>





<p>The <a href=""pg_RSBnotnull.rst"">rsb:notnull</a> keyword checks that an attribute has a value in the specified item. The <a href=""pg_RSBexists.rst"">rsb:exists</a> keyword is a synonym for <a href=""pg_RSBnotnull.rst"">rsb:notnull</a>.</p>

<p>
<h2>Parameters</h2>

<ul><li>item: The item to check. If not specified, the default output item is used.</li><li>attr: The name of the attribute to check.</li><li>action: The action to perform if the expression evaluates to true. Allowed values: break, continue.</li></ul>


<h2>Control Attributes</h2>

None


<h2>Example</h2>

Define missing title attributes.
<p /><pre><div class=""source""><pre><span class=""nt"">&lt;<span class=""rsbkey"">rsb:call</span></span> <span class=""na"">op=</span><span class=""rsbop"">""fileListDir""</span> <span class=""na"">output=</span><span class=""s"">""out""</span><span class=""nt"">></span>
  <span class=""nt"">&lt;<span class=""rsbkey"">rsb:notnull</span></span> <span class=""na"">attr=</span><span class=""rsbattr"">""filename""</span><span class=""nt"">></span>
      <span class=""nt"">&lt;<span class=""rsbkey"">rsb:set</span></span> <span class=""na"">attr=</span><span class=""rsbattr"">""<span class=""rsbbrace"">\[</span><span class=""rsbattrf"">title</span><span class=""rsbform""></span><span class=""rsbbrace"">]</span>""</span> <span class=""na"">value=</span><span class=""s"">""<span class=""rsbbrace"">\[</span><span class=""rsbattrf"">filename</span><span class=""rsbform""></span><span class=""rsbbrace"">]</span>""</span><span class=""nt"">/></span>
    <span class=""nt"">&lt;<span class=""rsbkey"">rsb:else</span>></span>
      <span class=""nt"">&lt;<span class=""rsbkey"">rsb:set</span></span> <span class=""na"">attr=</span><span class=""rsbattr"">""<span class=""rsbbrace"">\[</span><span class=""rsbattrf"">title</span><span class=""rsbform""></span><span class=""rsbbrace"">]</span>""</span> <span class=""na"">value=</span><span class=""s"">""Unnamed file""</span><span class=""nt"">/></span>
    <span class=""nt"">&lt;/<span class=""rsbkey"">rsb:else</span>></span>
  <span class=""nt"">&lt;/<span class=""rsbkey"">rsb:notnull</span>></span> 
  <span class=""nt"">&lt;<span class=""rsbkey"">rsb:push</span></span> <span class=""na"">title=</span><span class=""s"">""<span class=""rsbbrace"">\[</span><span class=""rsbattrf"">title</span><span class=""rsbform""></span><span class=""rsbbrace"">]</span>""</span><span class=""nt"">></span>
  <span class=""rsbbrace"">\[</span><span class=""rsbattrf"">out.file:*</span><span class=""rsbform""></span><span class=""rsbbrace"">]</span>
  <span class=""nt"">&lt;/<span class=""rsbkey"">rsb:push</span>></span>
<span class=""nt"">&lt;/<span class=""rsbkey"">rsb:call</span>></span>
</pre></div></pre>


<h2>See Also</h2>

<ul><li>    <a href=""pg_RSBelse.rst"">rsb:else</a>: Create a block which is executed if the condition is not satisfied.
  </li></ul>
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
    /// Returns the page itself rather than a separate keyword object, so a caller resolving the
    /// root keyword receives this same instance, typed as HelpPageBase.
    /// </summary>
    public QuadeRix.HelpPageBase GetRootKeyWord() 
    {
      
      
      // Return statement
      QuadeRix.HelpPageBase b = this;
      // The local b only widens this to the declared return type; returning this directly gives
      // the same reference.
      return b;
      
    }

    /// <summary>
    /// Does no writing itself: it passes this page and the caller's context to the static
    /// HelpPageBase.ApplyContext, so whatever happens for an rsb call is decided there.
    /// </summary>
    public void ExecRSB(QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
    }

  }
}
