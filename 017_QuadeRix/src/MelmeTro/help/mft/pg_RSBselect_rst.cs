/*
 * Produces the rsb:select help page, following the same steps as its sibling pages
 * pg_RSBscript_rst and pg_rsbscriptreferencekeywordreference_rst. Exec sets an optional
 * X-Frame-Options header, writes one verbatim HTML element, and then writes two marker elements.
 * The header step runs only when ContextFactory returns a wrapper and the context passes the depth
 * test noted in Exec. GetRootKeyWord returns the page object, and ExecRSB forwards the page and
 * the context to HelpPageBase.ApplyContext. Because the class holds no state, the output of Exec
 * never varies between calls.
 */
using melmetro = QuadeRix;

namespace MelmeTro.help.mft
{
	/// <summary>
	/// Holds no fields, so nothing carries over between calls; the page content is fixed in code.
	/// </summary>
	internal sealed class pg_RSBselect_rst : melmetro.HelpPageBase, melmetro.IKeywordResolver
	{
		/// <summary>
		/// The base receives three nulls and "*"; this constructor adds no setup of its own.
		/// </summary>
		public pg_RSBselect_rst() : base (null, null, null, "*")
		{
		}
		
		/// <summary>
		/// Output order is header, then page, then markers. The header step must stay first so that
		/// it is set before any page content is written.
		/// </summary>
		protected internal override void Exec(melmetro.ScriptContext ctxi)
		{
			// The wrapper is fetched fresh on each call, and a null wrapper only skips the header
			// step.
			melmetro.IFileAccessor wb = melmetro.ContextFactory.CreateWrapper();
			// The header is added only when the wrapper is non-null and Validity.Depth() returns 1 or less.
			if (wb != null && ctxi.Format.Validity.Depth() <= 1) {
			melmetro.IDirectoryWriter response;
			response = wb.CreateResponse();
			// SAMEORIGIN restricts framing of this page to documents from the same origin.
			response.SetHeader("X-Frame-Options","SAMEORIGIN");
			}
			// Quotes inside the verbatim HTML are doubled, and example markup uses &lt; so it
			// displays as text. The cross-links to pg_RSBcase.rst and pg_RSBdefault.rst are
			// relative, so they resolve only against this page's own URL. When editing the sample,
			// keep each <span> balanced so the code block still renders. The scripts load at the
			// end, so the markup above exists before they run.
			melmetro.PrintElement.WriteOutput(new melmetro.PrintElement(@"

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
            <h1>rsb:select</h1>




<p>The <a href=""pg_RSBselect.rst"">rsb:select</a> keyword is similar to a switch-case block in other programming languages and can be used to create complex conditional statements. The body of <a href=""pg_RSBselect.rst"">rsb:select</a> can contain one or more <a href=""pg_RSBcase.rst"">rsb:case</a> keywords and one <a href=""pg_RSBdefault.rst"">rsb:default</a> keyword. </p>

<p>The value in <a href=""pg_RSBselect.rst"">rsb:select</a> is matched with those specified in <a href=""pg_RSBcase.rst"">rsb:case</a>. The body of the <a href=""pg_RSBcase.rst"">rsb:case</a> statement contains the keywords and statements to be executed if the value specified matches the value in the <a href=""pg_RSBselect.rst"">rsb:select</a> keyword.</p>

<p>The body of the <a href=""pg_RSBdefault.rst"">rsb:default</a> statement will be executed only if none of the <a href=""pg_RSBcase.rst"">rsb:case</a> statements result in a match. The <a href=""pg_RSBdefault.rst"">rsb:default</a> keyword has no parameters and can appear only once in an <a href=""pg_RSBselect.rst"">rsb:select</a>. </p>

<p>
<h2>Parameters</h2>

<ul><li>value: The value to compare with those specified in <a href=""pg_RSBcase.rst"">rsb:case</a> statements.
  </li><li>attr: The attribute whose value is compared with values specified in <a href=""pg_RSBcase.rst"">rsb:case</a> statements.</li></ul>

<h2>Control Attributes</h2>
</p>

<p>None

<h2>Examples</h2>
</p>

<p>Set the icon depending on the company name. The <a href=""pg_RSBcase.rst"">rsb:case</a> elements match ""CompanyA"" and ""CompanyB"" in the company_name attribute, and, if any occurrences are found, take the action associated with that case.
<p /><pre><div class=""source""><pre><span class=""nt"">&lt;<span class=""rsbkey"">rsb:select</span></span> <span class=""na"">value=</span><span class=""s"">""<span class=""rsbbrace"">\[</span><span class=""rsbattrf"">company_name</span><span class=""rsbform""></span><span class=""rsbbrace"">]</span>""</span><span class=""nt"">></span>
  <span class=""nt"">&lt;<span class=""rsbkey"">rsb:case</span></span> <span class=""na"">value=</span><span class=""s"">""CompanyA""</span><span class=""nt"">></span>
    <span class=""nt"">&lt;img</span> <span class=""na"">src=</span><span class=""s"">""http://www.companya.com/favicon.ico""</span> <span class=""nt"">/></span>
  <span class=""nt"">&lt;/<span class=""rsbkey"">rsb:case</span>></span>
  <span class=""nt"">&lt;<span class=""rsbkey"">rsb:case</span></span> <span class=""na"">value=</span><span class=""s"">""CompanyB""</span><span class=""nt"">></span>
    <span class=""nt"">&lt;img</span> <span class=""na"">src=</span><span class=""s"">""http://www.companyb.com/favicon.ico""</span> <span class=""nt"">/></span>
  <span class=""nt"">&lt;/<span class=""rsbkey"">rsb:case</span>></span>
  <span class=""nt"">&lt;<span class=""rsbkey"">rsb:default</span>></span>
    <span class=""nt"">&lt;img</span> <span class=""na"">src=</span><span class=""s"">""http://www.myhosting.com/generic.ico""</span><span class=""nt"">/></span>
  <span class=""nt"">&lt;/<span class=""rsbkey"">rsb:default</span>></span>
<span class=""nt"">&lt;/<span class=""rsbkey"">rsb:select</span>></span>
</pre></div></pre></p>

<p>
<h2>See Also</h2>
</p>

<p><ul><li><a href=""pg_RSBcase.rst"">rsb:case</a>: Write cases for <a href=""pg_RSBselect.rst"">rsb:select</a>.</li><li><a href=""pg_RSBdefault.rst"">rsb:default</a>: Write a default case for <a href=""pg_RSBselect.rst"">rsb:select</a>.</li></ul>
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
  




", false,false), ctxi);
// The two marker elements follow the body and enclose no content, each passing the same two false
// flags as the body.
melmetro.PrintElement.WriteOutput(new melmetro.PrintElement (@"<! -- BEGIN CONTENT -->", false, false), ctxi);
melmetro.PrintElement.WriteOutput(new melmetro.PrintElement (@"<! -- END CONTENT -->", false, false), ctxi);
		}
		/// <summary>
		/// Always returns this instance; neC is only a temporary that holds the same reference.
		/// </summary>
		public melmetro.HelpPageBase GetRootKeyWord()
		{
			melmetro.HelpPageBase neC;
			neC = this;
			return neC;
		}
		/// <summary>
		/// Delegates entirely to HelpPageBase.ApplyContext with this page and ctxi.
		/// </summary>
		public void ExecRSB(melmetro.ScriptContext ctxi)
		{
			melmetro.HelpPageBase.ApplyContext(this, ctxi);
		}
	}
}
