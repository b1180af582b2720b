/*
 * Writes the keyword-reference overview page into the script context; the page is a prose
 * introduction with no code samples. Exec optionally sets X-Frame-Options on a response taken from
 * ContextFactory's wrapper, then emits the HTML and two marker elements in that order. The two
 * IKeywordResolver methods return the page itself and pass it with the context to
 * HelpPageBase.ApplyContext.
 */
using melmetro = QuadeRix;

namespace MelmeTro.help.mft
{
	/// <summary>
	/// Implements IKeywordResolver through GetRootKeyWord and ExecRSB at the bottom; Exec is the
	/// HelpPageBase override that renders the page.
	/// </summary>
	internal sealed class pg_rsbscriptreferencekeywordreference_rst : melmetro.HelpPageBase, melmetro.IKeywordResolver
	{
		/// <summary>
		/// Only forwards three nulls and "*" to HelpPageBase.
		/// </summary>
		public pg_rsbscriptreferencekeywordreference_rst() : base (null, null, null, "*")
		{
		}
		
		/// <summary>
		/// Produces identical output on every call, since the page text takes nothing from ctxi.
		/// ctxi is used only for the depth check and as the write target.
		/// </summary>
		protected internal override void Exec(melmetro.ScriptContext ctxi)
		{
			// CreateWrapper can return null here; that case falls through to writing the page
			// without a header.
			melmetro.IFileAccessor wb = melmetro.ContextFactory.CreateWrapper();
			// The header is set only when a wrapper exists and Validity.Depth() returns 1 or less. For any
			// larger value the body is written with no X-Frame-Options header.
			if (wb != null && ctxi.Format.Validity.Depth() <= 1) {
			melmetro.IDirectoryWriter response;
			response = wb.CreateResponse();
			// Runs before the first WriteOutput, which keeps the header ahead of any body content.
			response.SetHeader("X-Frame-Options","SAMEORIGIN");
			}
			// This is a verbatim string, so HTML attribute quotes appear as doubled quotes. Links
			// such as pg_RSBcall.rst and ../lib/help.js are relative and depend on this page's
			// location. The Keyword Scope list is plain HTML, so a new bullet needs its own <li>
			// inside the existing <ul>.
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
            <h1>Keyword Reference</h1>




<p>Statements in RSBScript are defined using keywords, XML elements prefixed with ""rsb:"". Keywords include the usual features of a programming or scripting language, such as conditionals, loops, and flow control. However, RSBScript also includes special keywords tailored specifically for feed manipulation and generation; for example,  <a href=""pg_RSBcall.rst"">rsb:call</a>, <a href=""pg_RSBenum.rst"">rsb:enum</a>, and <a href=""pg_RSBset.rst"">rsb:set</a>.
</p>

<p>Most keywords take parameters that define or affect their behavior. Parameters are specified as XML attributes of the keyword element. The required and optional parameters, along with code examples, for each keyword are explained in this section.
</p>

<p>

<h2>Keyword Scope</h2>
</p>

<p>In RSBScript, some keywords introduce scope; that is, some keywords can be nested inside the bodies of other keywords, and how they are nested is meaningful to the language:</p>

<p><ul><li>You can define instructions for an iteration within a keyword's scope: For example, the body of an <a href=""pg_RSBcall.rst"">rsb:call</a> keyword is executed for each item in the feed produced by the operation invoked by <a href=""pg_RSBcall.rst"">rsb:call</a>. Because of this, keywords nested inside <a href=""pg_RSBcall.rst"">rsb:call</a> are executed for each iteration to produce each item in the feed.
  </li><li>Scope associates matching pairs of keywords; for example, the <a href=""pg_RSBelse.rst"">rsb:else</a> keyword defines an alternate execution path for a conditional keyword like <a href=""pg_RSBequals.rst"">rsb:equals</a> or <a href=""pg_RSBcheck.rst"">rsb:check</a>. In RSBScript, a certain <a href=""pg_RSBelse.rst"">rsb:else</a> keyword is associated with a conditional statement when it is nested as a direct child of the conditional statement. Thus, the <a href=""pg_RSBelse.rst"">rsb:else</a> keyword must not be defined outside of the scope introduced by a conditional keyword.
  </li><li>Keywords can introduce new items (variables) within their scope. For example, the <a href=""pg_RSBcall.rst"">rsb:call</a> keyword will introduce a default output item representing the item being iterated over in the feed being generated.
  </li><li>Keywords can inject additional attributes into the default item that provide more information within their scope. These attributes are called Control Attributes when described in this document. They are easily recognized because they start with the _ character; for example,  _attr, _index, _value, etc.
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
  




", false,false), ctxi);
// The markers are emitted after the page, not around it, and carry the same two false flags as the
// body element.
melmetro.PrintElement.WriteOutput(new melmetro.PrintElement (@"<! -- BEGIN CONTENT -->", false, false), ctxi);
melmetro.PrintElement.WriteOutput(new melmetro.PrintElement (@"<! -- END CONTENT -->", false, false), ctxi);
		}
		/// <summary>
		/// Returns this; neC adds no logic.
		/// </summary>
		public melmetro.HelpPageBase GetRootKeyWord()
		{
			melmetro.HelpPageBase neC;
			neC = this;
			return neC;
		}
		/// <summary>
		/// Forwards the page and ctxi to HelpPageBase.ApplyContext and does nothing else.
		/// </summary>
		public void ExecRSB(melmetro.ScriptContext ctxi)
		{
			melmetro.HelpPageBase.ApplyContext(this, ctxi);
		}
	}
}
