/*
 * Serves the help page for the rsb:script keyword as HTML written into the script context. Exec
 * first asks ContextFactory for a wrapper and, under the condition noted in the method, sets an
 * X-Frame-Options header on the response it creates. It then writes the whole page as one verbatim
 * PrintElement, followed by two marker elements. GetRootKeyWord hands back the page object itself,
 * and ExecRSB passes the page and the context to HelpPageBase.ApplyContext. The class has no
 * fields, so each call to Exec works only from the context it is given.
 */
using melmetro = QuadeRix;

namespace MelmeTro.help.mft
{
	/// <summary>
	/// Sealed and internal, so the page cannot be subclassed or referenced outside its assembly. It
	/// is a HelpPageBase through its Exec override and an IKeywordResolver through the two public
	/// methods at the end.
	/// </summary>
	internal sealed class pg_RSBscript_rst : melmetro.HelpPageBase, melmetro.IKeywordResolver
	{
		/// <summary>
		/// Passes three nulls and the string "*" to the base constructor and adds nothing of its
		/// own, so all construction state lives in HelpPageBase.
		/// </summary>
		public pg_RSBscript_rst() : base (null, null, null, "*")
		{
		}
		
		/// <summary>
		/// Writes output in a fixed order: the optional response header, then the page markup, then
		/// the begin and end markers. Nothing in the page text depends on ctxi, so every call emits
		/// the same HTML.
		/// </summary>
		protected internal override void Exec(melmetro.ScriptContext ctxi)
		{
			// The wrapper may be null, which is why the check below tests it before calling
			// CreateResponse. A null wrapper skips the header but still lets the page be written.
			melmetro.IFileAccessor wb = melmetro.ContextFactory.CreateWrapper();
			// Both conditions must hold for the header to be set: a wrapper exists and Validity.Depth()
			// returns 1 or less. Otherwise the body is served with no framing restriction.
			if (wb != null && ctxi.Format.Validity.Depth() <= 1) {
			melmetro.IDirectoryWriter response;
			// The response object is used only to set the one header and is not kept after the if
			// block closes.
			response = wb.CreateResponse();
			// SAMEORIGIN lets the page be framed only by pages from its own origin. This step
			// comes before any WriteOutput call, which matches HTTP's order of headers ahead of
			// body content.
			response.SetHeader("X-Frame-Options","SAMEORIGIN");
			}
			// The page is one C# verbatim string, so each double quote in the HTML is doubled ("")
			// and line breaks are kept as written. Inside the code samples, < is spelled &lt; so
			// the browser shows the rsb: tags as text instead of parsing them. Stylesheet and
			// script paths are relative and resolve against this page's URL, so moving the page
			// changes what they point to. The scripts come after the markup, so the elements above
			// already exist when the scripts run.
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
            <h1>rsb:script</h1>




<p>The <a href=""pg_RSBscript.rst"">rsb:script</a> keyword can be used to create script blocks that respond to REST methods. </p>

<p>
<h2>Parameters</h2>

<ul><li>method: The HTTP method (GET, POST, PUT/PATCH/MERGE, or and DELETE) used to invoke the script. Specify multiple methods in a comma-separated list. This can be used to create REST-like services in RSBScript.  </li><li>language: The programming language used to program the script. For example, python or js.</li></ul>


<h2>Control Attributes</h2>
</p>

<p>None


<h2>Examples</h2>
</p>

<p> 
Below is the script that defines the GetTransmissionDetails service. The script will be executed only when GetTransmissionDetails is accessed using the POST method. The input parameters are defined in the body of the HTTP request.
<p /><pre><div class=""source""><pre><span class=""nt"">&lt;<span class=""rsbkey"">rsb:script</span></span> <span class=""na"">xmlns:rsb=</span><span class=""s"">""http://www.melmetro.example/ns/rsbscript/2""</span><span class=""nt"">></span>
  
  <span class=""nt"">&lt;<span class=""rsbkey"">rsb:restrict</span></span> <span class=""na"">user=</span><span class=""s"">""admin""</span> <span class=""na"">role=</span><span class=""s"">""Administrators""</span><span class=""nt"">/></span>
  
  <span class=""nt"">&lt;<span class=""rsbkey"">rsb:info</span></span> <span class=""na"">title=</span><span class=""s"">""GetTransmissionDetails""</span> <span class=""na"">description=</span><span class=""s"">""Retrieves the transmission details of the application.""</span><span class=""nt"">></span>
    <span class=""nt"">&lt;input</span> <span class=""na"">name=</span><span class=""s"">""PortId""</span>          <span class=""na"">desc=</span><span class=""s"">""The id of the port.""</span> <span class=""na"">required=</span><span class=""s"">""true""</span><span class=""nt"">/></span>
    <span class=""nt"">&lt;input</span> <span class=""na"">name=</span><span class=""s"">""MessageId""</span>       <span class=""na"">desc=</span><span class=""s"">""The message Id.""</span> <span class=""na"">required=</span><span class=""s"">""true""</span><span class=""nt"">/></span>
    <span class=""nt"">&lt;input</span> <span class=""na"">name=</span><span class=""s"">""Direction""</span>       <span class=""na"">desc=</span><span class=""s"">""The direction of the transmission.""</span> <span class=""na"">values=</span><span class=""s"">""Incoming,Outgoing""</span> <span class=""na"">required=</span><span class=""s"">""true""</span><span class=""nt"">/></span>
    <span class=""nt"">&lt;output</span> <span class=""na"">name=</span><span class=""s"">""LogTimeCreated""</span> <span class=""na"">desc=</span><span class=""s"">""The time the log file was created.""</span><span class=""nt"">/></span>
    <span class=""nt"">&lt;output</span> <span class=""na"">name=</span><span class=""s"">""LogType""</span>        <span class=""na"">desc=</span><span class=""s"">""The type of the log file.""</span> <span class=""nt"">/></span>
    <span class=""nt"">&lt;output</span> <span class=""na"">name=</span><span class=""s"">""LogFile""</span>        <span class=""na"">desc=</span><span class=""s"">""The name of the log file.""</span> <span class=""nt"">/></span>
    <span class=""nt"">&lt;output</span> <span class=""na"">name=</span><span class=""s"">""LogPath""</span>        <span class=""na"">desc=</span><span class=""s"">""The path of the log file.""</span> <span class=""nt"">/></span>
  <span class=""nt"">&lt;/<span class=""rsbkey"">rsb:info</span>></span>

  <span class=""nt"">&lt;<span class=""rsbkey"">rsb:script</span></span> <span class=""na"">method=</span><span class=""s"">""POST""</span><span class=""nt"">></span>
    <span class=""nt"">&lt;<span class=""rsbkey"">rsb:push</span></span> <span class=""na"">op=</span><span class=""rsbop"">""portGetTransmissionDetails""</span> <span class=""nt"">/></span>
  <span class=""nt"">&lt;/<span class=""rsbkey"">rsb:script</span>></span>
<span class=""nt"">&lt;/<span class=""rsbkey"">rsb:script</span>></span>
</pre></div></pre>
	</p>

<p>			The next examples show how to use the language parameter to convert a script originally written in RSBScript to another language (in this case, Python). Here is a short script that lists *.rst files:
			<p /><pre><div class=""source""><pre><span class=""nt"">&lt;<span class=""rsbkey"">rsb:set</span></span> <span class=""na"">attr=</span><span class=""rsbattr"">""mask""</span> <span class=""na"">value=</span><span class=""s"">""*.rst""</span><span class=""nt"">/></span>
<span class=""nt"">&lt;<span class=""rsbkey"">rsb:call</span></span> <span class=""na"">op=</span><span class=""rsbop"">""fileListDir""</span><span class=""nt"">></span>
    <span class=""nt"">&lt;<span class=""rsbkey"">rsb:push</span>/></span>
<span class=""nt"">&lt;/<span class=""rsbkey"">rsb:call</span>></span>
</pre></div></pre>
			Here is the same script written in Python, where the language is established by the language parameter:
   <p /><pre><div class=""source""><pre><span class=""nt"">&lt;<span class=""rsbkey"">rsb:script</span></span> <span class=""na"">language=</span><span class=""s"">""python""</span><span class=""nt"">></span>
  input = {""mask"":""*.rst""}
  rsb.call(""fileListDir"",input)
<span class=""nt"">&lt;/<span class=""rsbkey"">rsb:script</span>></span>
</pre></div></pre>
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
// Written after the page body as two separate elements with nothing between them. They use the
// same two false flags as the body element.
melmetro.PrintElement.WriteOutput(new melmetro.PrintElement (@"<! -- BEGIN CONTENT -->", false, false), ctxi);
melmetro.PrintElement.WriteOutput(new melmetro.PrintElement (@"<! -- END CONTENT -->", false, false), ctxi);
		}
		/// <summary>
		/// Returns the page instance itself. The local neC holds nothing else, so the result is
		/// always this.
		/// </summary>
		public melmetro.HelpPageBase GetRootKeyWord()
		{
			melmetro.HelpPageBase neC;
			neC = this;
			return neC;
		}
		public void ExecRSB(melmetro.ScriptContext ctxi)
		{
			// Hands both this page and the caller's context to the static
			// HelpPageBase.ApplyContext, so any work happens there and not in this class.
			melmetro.HelpPageBase.ApplyContext(this, ctxi);
		}
	}
}
