/*
 * Three sealed page classes each write one fixed HTML help page for a script keyword into a
 * QuadeRix.ScriptContext. The three keywords are default, else and enum. Each Exec first asks
 * ContextFactory for a wrapper. When a wrapper exists and the context's validity depth is at most
 * one, Exec sets an X-Frame-Options header. It then writes the page as one verbatim string,
 * followed by two short marker strings. GetRootKeyWord makes each page its own root keyword, and
 * ExecRSB hands the page and its context to HelpPageBase.ApplyContext. The enum page also carries
 * two static helpers: one reads a UTF-16 string from native memory, the other returns a Windows
 * Forms control's text.
 */
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml.Serialization;
using System.Windows.Forms;
using Microsoft.Win32;

using System.Runtime.CompilerServices;

namespace MelmeTro.help.mft
{
  /// <summary>
  /// Help page for the default keyword. The class is sealed and declares no instance fields of its
  /// own, so every call to Exec writes the same strings in the same order; only the frame header
  /// depends on the call.
  /// </summary>
  sealed class pg_RSBdefault_rst: QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {

    /// <summary>
    /// The base constructor receives three nulls and the string "*". All three pages here pass
    /// exactly these arguments, so a change to how the base uses them affects every page alike.
    /// </summary>
    public pg_RSBdefault_rst():base(null,null,null,"*") {}
    /// <summary>
    /// Output order matters. The optional header is handled first, then the page body is written,
    /// then the begin and end markers, all through the same context passed in. Moving the header
    /// step after the body would set it only after content has already been handed to the context.
    /// </summary>
    protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
      // CreateWrapper takes no argument from this page, so whether a wrapper comes back depends
      // only on the factory. A null result is expected: it skips the header step, and the page
      // body is still written.
      QuadeRix.IFileAccessor res__ = QuadeRix.ContextFactory.CreateWrapper();
      // The header is set only when both conditions hold: a wrapper exists and Depth() returns one
      // or less. A depth of 0 or 1 sets the header, while a depth of 2 skips it, but the body is
      // emitted either way. Because && short-circuits, Depth() is not called when the wrapper is
      // null.
      if(res__ != null && ctxi.Format.Validity.Depth() <= 1) {
      // The writer comes from the wrapper's CreateResponse and is used for this one header only.
      // It is not stored, so nothing outside this block relies on it.
      QuadeRix.IDirectoryWriter h__ = res__.CreateResponse();
      // SAMEORIGIN tells browsers to show the page inside a frame only when the framing page comes
      // from the same origin. Pages from other origins cannot embed it.
      h__.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }
      // The whole page is one verbatim string. Each doubled quote inside it stands for a single
      // quote in the output and must stay doubled when editing, and the text begins with a
      // newline. The stylesheet, script and keyword links are relative, so they resolve against
      // the URL this page is served from. Links between keyword pages use the pg_RSB...rst naming
      // that matches these classes. Both flags are passed as false, as for every PrintElement in
      // this file.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"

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
            <h1>rsb:default</h1>




<p>The <a href=""pg_RSBdefault.rst"">rsb:default</a> keyword is used with the <a href=""pg_RSBselect.rst"">rsb:select</a> keyword. The <a href=""pg_RSBdefault.rst"">rsb:default</a> keyword consists of a block of RSBScript that is executed if the value in <a href=""pg_RSBselect.rst"">rsb:select</a> does not match any of the values in <a href=""pg_RSBcase.rst"">rsb:case</a>.

<h2>Parameters</h2>

None

<h2>Control Attributes</h2>

None</p>

<p>
<h2>Examples</h2>

Display an icon based on the condition. The <a href=""pg_RSBcase.rst"">rsb:case</a> elements match ""CompanyA"" and ""CompanyB"" in the company_name attribute, and, if any occurrences are found, take the action associated with that case.
<p /><pre><div class=""source""><pre><span class=""nt"">&lt;<span class=""rsbkey"">rsb:select</span></span> <span class=""na"">value=</span><span class=""s"">""<span class=""rsbbrace"">\[</span><span class=""rsbattrf"">company_name</span><span class=""rsbform""></span><span class=""rsbbrace"">]</span>""</span><span class=""nt"">></span>
  <span class=""nt"">&lt;<span class=""rsbkey"">rsb:case</span></span> <span class=""na"">value=</span><span class=""s"">""CompanyA""</span><span class=""nt"">></span>
    <span class=""nt"">&lt;img</span> <span class=""na"">src=</span><span class=""s"">""http://www.first-vendor.example/favicon.ico""</span> <span class=""nt"">/></span>
  <span class=""nt"">&lt;/<span class=""rsbkey"">rsb:case</span>></span>
  <span class=""nt"">&lt;<span class=""rsbkey"">rsb:case</span></span> <span class=""na"">value=</span><span class=""s"">""CompanyB""</span><span class=""nt"">></span>
    <span class=""nt"">&lt;img</span> <span class=""na"">src=</span><span class=""s"">""http://www.second-vendor.example/favicon.ico""</span> <span class=""nt"">/></span>
  <span class=""nt"">&lt;/<span class=""rsbkey"">rsb:case</span>></span>
  <span class=""nt"">&lt;<span class=""rsbkey"">rsb:default</span>></span>
    <span class=""nt"">&lt;img</span> <span class=""na"">src=</span><span class=""s"">""http://www.icon-host.example/generic.ico""</span><span class=""nt"">/></span>
  <span class=""nt"">&lt;/<span class=""rsbkey"">rsb:default</span>></span>
<span class=""nt"">&lt;/<span class=""rsbkey"">rsb:select</span>></span>
</pre></div></pre></p>

<p>
<h2>See Also</h2>

<ul><li><a href=""pg_RSBselect.rst"">rsb:select</a>: Write a multiselect RSBScript block.</li></ul>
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
      // The markers are written as separate elements after the body. In the output they therefore
      // follow the closing table and script tags instead of surrounding the page content.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
      // The end marker follows the begin marker directly, with nothing written between them.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
    }
    /// <summary>
    /// Returns the page itself, so each page is its own root keyword. The local variable and the
    /// inner block add no behavior.
    /// </summary>
    public QuadeRix.HelpPageBase GetRootKeyWord() { QuadeRix.HelpPageBase rv__ = this; { return rv__; } }
    /// <summary>
    /// Delegates to the static HelpPageBase.ApplyContext with this page and the given context. The
    /// page does no work of its own here, so any behavior change belongs in ApplyContext or in
    /// Exec.
    /// </summary>
    public void ExecRSB(QuadeRix.ScriptContext ctxi) {
      QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
    }

    #pragma warning disable 0219
    /// <summary>
    /// Auto layout lets the runtime order the fields as it chooses. Code must therefore not rely on
    /// their order, and the struct cannot be marshaled to native code.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    internal struct KeywordEntry {
	  /// <summary>
	  /// Name and Value are plain strings, and the struct's default value leaves them and Source
	  /// null. Code that reads an entry it did not fill must allow for nulls.
	  /// </summary>
	  internal string Name;
	  internal string Value;
	  /// <summary>
	  /// Source holds a reference, so copying the struct copies only the reference, and every copy
	  /// shares one UntypedList instance.
	  /// </summary>
	  internal QuadeRix.UntypedList Source;
    }
    #pragma warning restore 0219
  }
  /// <summary>
  /// Help page for the else keyword. Its members mirror the default page line for line and differ
  /// only in the HTML text, so a change to the shared header or output steps has to be made in each
  /// class separately.
  /// </summary>
  sealed class pg_RSBelse_rst: QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {

    /// <summary>
    /// Same base arguments as the other two pages.
    /// </summary>
    public pg_RSBelse_rst():base(null,null,null,"*") {}
    /// <summary>
    /// Same steps as the default page's Exec: the header only with a wrapper and a depth of one or
    /// less, then the body and the two markers, in that order.
    /// </summary>
    protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
      QuadeRix.IFileAccessor res__ = QuadeRix.ContextFactory.CreateWrapper();
      // Zero and negative depths pass this check as well as one. Only depths above one, together
      // with a missing wrapper, skip the header.
      if(res__ != null && ctxi.Format.Validity.Depth() <= 1) {
      QuadeRix.IDirectoryWriter h__ = res__.CreateResponse();
      h__.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }
      // Body of the else page with its description and one example. The example's script markup is
      // pre-rendered as span elements with highlight classes. Its angle brackets are escaped as
      // &lt;, so the browser shows them as text instead of parsing them as tags. Keep that
      // escaping when changing the example.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"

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
            <h1>rsb:else</h1>




<p>The <a href=""pg_RSBelse.rst"">rsb:else</a> keyword is used to execute an alternate block of code when a test like <a href=""pg_RSBexists.rst"">rsb:exists</a> or <a href=""pg_RSBmatch.rst"">rsb:match</a> fails. It can also be used to execute an alternate block of code within an <a href=""pg_RSBcall.rst"">rsb:call</a> when the call fails to produce any output items.</p>

<p>Unlike other languages RSBScript requires the <a href=""pg_RSBelse.rst"">rsb:else</a> statement to be within the scope of the test it belongs to.
</p>

<p>
<h2>Parameters</h2>

None


<h2>Control Attributes</h2>

None


<h2>Examples</h2>

Return a placeholder title if the file does not have a name: 
<p /><pre><div class=""source""><pre><span class=""nt"">&lt;<span class=""rsbkey"">rsb:call</span></span> <span class=""na"">op=</span><span class=""rsbop"">""fileListDir""</span> <span class=""na"">out=</span><span class=""s"">""out""</span><span class=""nt"">></span>
  <span class=""nt"">&lt;<span class=""rsbkey"">rsb:null</span></span> <span class=""na"">attr=</span><span class=""rsbattr"">""filename""</span><span class=""nt"">></span>
    <span class=""nt"">&lt;<span class=""rsbkey"">rsb:set</span></span> <span class=""na"">attr=</span><span class=""rsbattr"">""title""</span> <span class=""na"">value=</span><span class=""s"">""Unnamed File""</span><span class=""nt"">/></span>
    <span class=""nt"">&lt;<span class=""rsbkey"">rsb:else</span>></span>
      <span class=""nt"">&lt;<span class=""rsbkey"">rsb:set</span></span> <span class=""na"">attr=</span><span class=""rsbattr"">""title""</span> <span class=""na"">value=</span><span class=""s"">""<span class=""rsbbrace"">\[</span><span class=""rsbattrf"">filename</span><span class=""rsbform""></span><span class=""rsbbrace"">]</span>""</span><span class=""nt"">/></span>
    <span class=""nt"">&lt;/<span class=""rsbkey"">rsb:else</span>></span>
  <span class=""nt"">&lt;/<span class=""rsbkey"">rsb:null</span>></span>
  <span class=""nt"">&lt;<span class=""rsbkey"">rsb:push</span></span> <span class=""na"">title=</span><span class=""s"">""<span class=""rsbbrace"">\[</span><span class=""rsbattrf"">title</span><span class=""rsbform""></span><span class=""rsbbrace"">]</span>""</span><span class=""nt"">></span>
  <span class=""rsbbrace"">\[</span><span class=""rsbattrf"">out.*</span><span class=""rsbform""></span><span class=""rsbbrace"">]</span>
  <span class=""nt"">&lt;/<span class=""rsbkey"">rsb:push</span>></span>
<span class=""nt"">&lt;/<span class=""rsbkey"">rsb:call</span>></span>
</pre></div></pre>



<h2>See Also</h2>

<ul><li><a href=""pg_RSBexists.rst"">rsb:exists</a>: Check if an attribute exists.</li><li><a href=""pg_RSBequals.rst"">rsb:equals</a>: Check for equality.</li></ul>
		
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
      // The markers follow the body here too, in the same order as on the other pages.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
    }
    /// <summary>
    /// Returns this page as its own root, as the default page does.
    /// </summary>
    public QuadeRix.HelpPageBase GetRootKeyWord() { QuadeRix.HelpPageBase rv__ = this; { return rv__; } }
    /// <summary>
    /// Hands this page and the context to ApplyContext, exactly as the other pages do.
    /// </summary>
    public void ExecRSB(QuadeRix.ScriptContext ctxi) {
      QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
    }
  }
  /// <summary>
  /// Help page for the enum keyword; of the three pages, only this one also has static helpers.
  /// Neither helper touches instance state, so both can be called without creating a page.
  /// </summary>
  sealed class pg_RSBenum_rst: QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {

    /// <summary>Reads a UTF-16 string of the given length from native memory; the last two arguments are not used.</summary>
    internal static string ReadUnicodeString(System.IntPtr pointer, int length, int check1, char check2) {
      // The length counts UTF-16 characters, not bytes: a length of 5 reads 10 bytes starting at
      // pointer. The copy does not stop at a null character, so a null inside the range becomes
      // part of the returned string. The caller must make sure that many characters are readable
      // at pointer.
      return System.Runtime.InteropServices.Marshal.PtrToStringUni(pointer, length);
    }

    /// <summary>
    /// Base arguments match the other two pages.
    /// </summary>
    public pg_RSBenum_rst():base(null,null,null,"*") {}
    /// <summary>
    /// Same order as the other pages: optional frame header, then body, then markers.
    /// </summary>
    protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
      QuadeRix.IFileAccessor res__ = QuadeRix.ContextFactory.CreateWrapper();
      // As on the other pages, the wrapper null check guards the Depth() call, and the header
      // needs both conditions to hold.
      if(res__ != null && ctxi.Format.Validity.Depth() <= 1) {
      QuadeRix.IDirectoryWriter h__ = res__.CreateResponse();
      h__.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }
      // The longest body, covering the enum keyword's parameters, control attributes and examples.
      // In these examples the square brackets are preceded by a backslash. Inside a verbatim
      // string the backslash is literal, so it reaches the HTML unchanged rather than acting as a
      // C# escape.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"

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
            <h1>rsb:enum</h1>




<p>The <a href=""pg_RSBenum.rst"">rsb:enum</a> keyword can be used to enumerate over the attributes within an item, a delimited list, a supplied range of values, and the values of a multivalued attribute. The body of <a href=""pg_RSBenum.rst"">rsb:enum</a> is executed for each element of the set that is being iterated upon.</p>

<p>
<h2>Parameters</h2>

<ul><li>    item: The name of the item whose attributes you want to iterate over. If not specified, the default item is used.
  </li><li>    attr: The expression to match that specifies which attributes are iterated over. For example, ""rsb:*"". You can also provide this parameter to iterate over the values of a multivalued attribute.
  </li><li>    prefix: The prefix based on which the item is enumerated.
  </li><li>    expand: The boolean value that specifies how <a href=""pg_RSBenum.rst"">rsb:enum</a> behaves when multivalued attributes are encountered. If expand is set to true, the body of <a href=""pg_RSBenum.rst"">rsb:enum</a> will be executed once for each value of the attribute. If false, all values will be concatenated in a single string value, and only a single iteration will be performed. By default, <a href=""pg_RSBenum.rst"">rsb:enum</a> will not expand all values.
  </li><li>    sep\[arator\]: The separator to be used to concatenate values of a multivalued attribute if the expand parameter is false. Additionally, separator is used to tokenize the values in a list if listseparator is not defined. The default value is the new-line character ""\n"".
  </li><li>    list: The list of separated values to enumerate over. For example, if the list of values is ""violet, indigo, blue, green, yellow, orange, red"" and the separator is a ',' the scope of <a href=""pg_RSBenum.rst"">rsb:enum</a> is executed for each color in the rainbow.
  </li><li>    range: The range of numbers or characters to enumerate over in ascending or descending order; for example, ""a..z"", ""Z..A"".
  </li><li>    recurse: Whether to enumerate over nested attributes. The default is true.</li></ul>

<i>Note</i>: You can specify either the range attribute or the item attribute, but not both. Additionally, attributes are enumerated in alphabetical order.</p>

<p>
<h2>Control Attributes</h2>

<ul><li>    _attr: The name of the attribute being iterated over. When you are iterating over the values of a multivalued attribute, the attribute name will be the same except that it will also have the index as part of the name. The index is separated from the name by the hash symbol (#). For example, name#1, name#2, etc.
  </li><li>    _index: The index at which the attribute appears within an item or the position of the list element currently being enumerated over. 
  </li><li>    _value: The value of the attribute being iterated over. For a multivalued attribute, the expand and separator parameter settings determine whether _value is a reference to one attribute value or a reference to all attribute values.
  </li><li>    _count: The number of values in an attribute or in a list.
  </li><li>    _separator: The separator used to separate the values in a list.</li></ul>


<h2>Examples</h2>
</p>

<p>Display the attribute names and attribute values of the item named ""input"":
<p /><pre><div class=""source""><pre><span class=""nt"">&lt;<span class=""rsbkey"">rsb:set</span></span> <span class=""na"">item=</span><span class=""rsbattr"">""input""</span> <span class=""na"">attr=</span><span class=""rsbattr"">""Greeting""</span> <span class=""na"">value=</span><span class=""s"">""Hello""</span> <span class=""nt"">/></span>
<span class=""nt"">&lt;<span class=""rsbkey"">rsb:set</span></span> <span class=""na"">item=</span><span class=""rsbattr"">""input""</span> <span class=""na"">attr=</span><span class=""rsbattr"">""Goodbye""</span> <span class=""na"">value=</span><span class=""s"">""See ya""</span> <span class=""nt"">/></span>
<span class=""nt"">&lt;<span class=""rsbkey"">rsb:enum</span></span> <span class=""na"">item=</span><span class=""rsbattr"">""input""</span><span class=""nt"">></span>
  <span class=""rsbbrace"">\[</span><span class=""rsbattrf"">_attr</span><span class=""rsbform""></span><span class=""rsbbrace"">]</span> is <span class=""rsbbrace"">\[</span><span class=""rsbattrf"">_value</span><span class=""rsbform""></span><span class=""rsbbrace"">]</span>
  <span class=""nt"">&lt;br/></span>
<span class=""nt"">&lt;/<span class=""rsbkey"">rsb:enum</span>></span>
</pre></div></pre>
The example above generates the following output:
<br/><pre>goodbye is See ya greeting is Hello</pre>

To enumerate over a list of values use the list and separator parameters of <a href=""pg_RSBenum.rst"">rsb:enum</a>. For example, the code below lists the colors specified in the colors attribute:
<p /><pre><div class=""source""><pre><span class=""nt"">&lt;<span class=""rsbkey"">rsb:set</span></span> <span class=""na"">attr=</span><span class=""rsbattr"">""colors""</span> <span class=""na"">value=</span><span class=""s"">""violet, indigo, blue, green, yellow, orange, red""</span><span class=""nt"">/></span>
<span class=""nt"">&lt;<span class=""rsbkey"">rsb:enum</span></span> <span class=""na"">list=</span><span class=""s"">""<span class=""rsbbrace"">\[</span><span class=""rsbattrf"">colors</span><span class=""rsbform""></span><span class=""rsbbrace"">]</span>""</span> <span class=""na"">separator=</span><span class=""s"">"",""</span><span class=""nt"">></span>
  <span class=""rsbbrace"">\[</span><span class=""rsbattrf"">_value</span><span class=""rsbform""></span><span class=""rsbbrace"">]</span> 
<span class=""nt"">&lt;/<span class=""rsbkey"">rsb:enum</span>></span>
</pre></div></pre>

To enumerate over a range of values, use the range attribute. For example, the code below lists the character set from a to z, from Z to A, and the numbers from 1 to 25:
<p /><pre><div class=""source""><pre><span class=""nt"">&lt;<span class=""rsbkey"">rsb:enum</span></span> <span class=""na"">range=</span><span class=""s"">""a..z""</span><span class=""nt"">></span>
  <span class=""rsbbrace"">\[</span><span class=""rsbattrf"">_value</span><span class=""rsbform""></span><span class=""rsbbrace"">]</span> 
<span class=""nt"">&lt;/<span class=""rsbkey"">rsb:enum</span>></span>
<span class=""nt"">&lt;<span class=""rsbkey"">rsb:enum</span></span> <span class=""na"">range=</span><span class=""s"">""Z..A""</span><span class=""nt"">></span>
  <span class=""rsbbrace"">\[</span><span class=""rsbattrf"">_value</span><span class=""rsbform""></span><span class=""rsbbrace"">]</span> 
<span class=""nt"">&lt;/<span class=""rsbkey"">rsb:enum</span>></span>
<span class=""nt"">&lt;<span class=""rsbkey"">rsb:enum</span></span> <span class=""na"">range=</span><span class=""s"">""1..25""</span><span class=""nt"">></span>
  <span class=""rsbbrace"">\[</span><span class=""rsbattrf"">_value</span><span class=""rsbform""></span><span class=""rsbbrace"">]</span> 
<span class=""nt"">&lt;/<span class=""rsbkey"">rsb:enum</span>></span>
</pre></div></pre>

To enumerate over all the values of a multivalued attribute, use the attr argument to specify a multivalued attribute and set expand to true:
<p /><pre><div class=""source""><pre><span class=""nt"">&lt;<span class=""rsbkey"">rsb:set</span></span> <span class=""na"">attr=</span><span class=""rsbattr"">""foo.email#1""</span> <span class=""na"">value=</span><span class=""s"">""user1@mail.example""</span><span class=""nt"">/></span>
<span class=""nt"">&lt;<span class=""rsbkey"">rsb:set</span></span> <span class=""na"">attr=</span><span class=""rsbattr"">""foo.email#2""</span> <span class=""na"">value=</span><span class=""s"">""user2@mail.example""</span><span class=""nt"">/></span>
<span class=""nt"">&lt;<span class=""rsbkey"">rsb:enum</span></span> <span class=""na"">attr=</span><span class=""rsbattr"">""foo.email""</span> <span class=""na"">expand=</span><span class=""s"">""true""</span><span class=""nt"">></span>
    (<span class=""rsbbrace"">\[</span><span class=""rsbattrf"">_index</span><span class=""rsbform""></span><span class=""rsbbrace"">]</span>) <span class=""rsbbrace"">\[</span><span class=""rsbattrf"">_attr</span><span class=""rsbform""></span><span class=""rsbbrace"">]</span> -> <span class=""rsbbrace"">\[</span><span class=""rsbattrf"">_value</span><span class=""rsbform""></span><span class=""rsbbrace"">]</span>
<span class=""nt"">&lt;/<span class=""rsbkey"">rsb:enum</span>></span>
</pre></div></pre>
The example above results in the following output:
<br/><pre>(1) email#1 -> user1@mail.example (2) email#2 -> user2@mail.example</pre>
</p>

<p>
<h2>See Also</h2>

<ul><li><a href=""pg_RSBbreak.rst"">rsb:break</a>: Break out of <a href=""pg_RSBcall.rst"">rsb:call</a> or <a href=""pg_RSBenum.rst"">rsb:enum</a> iterations.</li><li><a href=""pg_RSBcontinue.rst"">rsb:continue</a>: Skip an <a href=""pg_RSBcall.rst"">rsb:call</a> or <a href=""pg_RSBenum.rst"">rsb:enum</a> iteration.</li><li><a href=""pg_RSBfirst.rst"">rsb:first</a>: Provide special processing in the first iteration.</li><li><a href=""pg_RSBlast.rst"">rsb:last</a>: Provide special processing in the last iteration.</li></ul>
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
      // Markers are written after the body, as on the other pages.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
    }
    /// <summary>
    /// Returns this page as its own root keyword.
    /// </summary>
    public QuadeRix.HelpPageBase GetRootKeyWord() { QuadeRix.HelpPageBase rv__ = this; { return rv__; } }
    /// <summary>
    /// Delegates to ApplyContext with this page and the context, with no other work.
    /// </summary>
    public void ExecRSB(QuadeRix.ScriptContext ctxi) {
      QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
    }
    /// <summary>The text of a control; the last two arguments are not used.</summary>
    internal static string ReadControlText<T0>(T0 control, int key1, int key2) where T0 : System.Windows.Forms.Control { return control.Text; }
  }
}
