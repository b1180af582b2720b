/*
 * Renders a static help page for the rsb:null keyword, which the page text describes as checking
 * that an attribute is absent, with an rsb:else example for missing file names. Exec may set an
 * X-Frame-Options header of SAMEORIGIN, then writes the HTML block and two marker strings, in that
 * order, through PrintElement.WriteOutput with the caller's ScriptContext. The class holds no
 * fields, so each Exec call depends only on that context and on what ContextFactory returns. For
 * IKeywordResolver it returns itself as root keyword and passes ExecRSB on to
 * HelpPageBase.ApplyContext.
 */
namespace MelmeTro.help.mft
{
  /// <summary>
  /// Sealed and without fields, so the same instance serves as help page and as its own keyword
  /// resolver.
  /// </summary>
  internal sealed class pg_RSBnull_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
  {
    /// <summary>
    /// No constructor logic; three nulls and "*" are forwarded to HelpPageBase.
    /// </summary>
    public pg_RSBnull_rst() : base(null, null, null,
      "*")
    {
    }

    /// <summary>
    /// The header has to be set before the first WriteOutput, since once body output has started it
    /// may no longer be sent. The BEGIN and END markers come last with no content between them.
    /// </summary>
    protected internal override void Exec(QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.IFileAccessor b;
      QuadeRix.IDirectoryWriter c;
      // With a non-null wrapper and depth 1 the header is set; at depth 2, or when CreateWrapper
      // returns null, it is not, and because && short-circuits, Depth() is not even called in the
      // null case. The body is written either way.
      if (((b = QuadeRix.ContextFactory.CreateWrapper()) != null) && ctxi.Format.Validity.Depth() <= 1)
      {
        // CreateResponse is reached only with a non-null wrapper, so it never runs on a null b.
        c = b.CreateResponse();
        // Limits framing of this page to same-origin pages through the standard X-Frame-Options
        // header.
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
            <h1>rsb:null</h1>





<p>The <a href=""pg_RSBnull.rst"">rsb:null</a> keyword checks that an attribute does not exist in the specified item. </p>

<p>
<h2>Parameters</h2>

<ul><li>item: The item to check. If not specified, the default output item is used.</li><li>attr: The name of the attribute to check.</li><li>action: The action to perform if the expression evaluates to true. Allowed values: break, continue.</li></ul>


<h2>Control Attributes</h2>

None


<h2>Example</h2>

Define missing title attributes.
<p /><pre><div class=""source""><pre><span class=""nt"">&lt;<span class=""rsbkey"">rsb:call</span></span> <span class=""na"">op=</span><span class=""rsbop"">""fileListDir""</span> <span class=""na"">output=</span><span class=""s"">""out""</span><span class=""nt"">></span>
  <span class=""nt"">&lt;<span class=""rsbkey"">rsb:null</span></span> <span class=""na"">attr=</span><span class=""rsbattr"">""filename""</span><span class=""nt"">></span>
    <span class=""nt"">&lt;<span class=""rsbkey"">rsb:set</span></span> <span class=""na"">attr=</span><span class=""rsbattr"">""title""</span> <span class=""na"">value=</span><span class=""s"">""Unnamed File""</span><span class=""nt"">/></span>
    <span class=""nt"">&lt;<span class=""rsbkey"">rsb:else</span>></span>
      <span class=""nt"">&lt;<span class=""rsbkey"">rsb:set</span></span> <span class=""na"">attr=</span><span class=""rsbattr"">""title""</span> <span class=""na"">value=</span><span class=""s"">""<span class=""rsbbrace"">\[</span><span class=""rsbattrf"">filename</span><span class=""rsbform""></span><span class=""rsbbrace"">]</span>""</span><span class=""nt"">/></span>
    <span class=""nt"">&lt;/<span class=""rsbkey"">rsb:else</span>></span>
  <span class=""nt"">&lt;/<span class=""rsbkey"">rsb:null</span>></span>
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
    /// The root keyword is this page itself, so callers get back the instance they asked.
    /// </summary>
    public QuadeRix.HelpPageBase GetRootKeyWord() 
    {
      
      
      // Return statement
      QuadeRix.HelpPageBase b = this;
      return b;
      
    }

    /// <summary>
    /// Does not write the page; ApplyContext receives this page and the context and does whatever
    /// the rsb call needs.
    /// </summary>
    public void ExecRSB(QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
    }

  }
}
