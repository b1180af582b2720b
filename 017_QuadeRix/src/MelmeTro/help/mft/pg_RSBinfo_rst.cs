/*
 * Renders the help page for the rsb:info keyword, which documents script metadata: script-level
 * parameters, the attributes of input and output parameters, an example and See Also links. Exec
 * may set an X-Frame-Options header through a wrapper from ContextFactory, then writes the page as
 * one PrintElement followed by two marker strings to the context. GetRootKeyWord and ExecRSB give
 * the keyword-resolver view of the same object, and neither keeps state between calls.
 */
namespace MelmeTro.help.mft
{
  /// <summary>
  /// Holds no fields, so all output lives in the single literal that Exec writes.
  /// </summary>
  internal sealed class pg_RSBinfo_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
  {
    /// <summary>
    /// All four pages here pass the same three nulls and "*" to the base, so these classes differ
    /// only in the HTML their Exec writes.
    /// </summary>
    public pg_RSBinfo_rst() : base(null, null, null, "*")
    {
    }

    /// <summary>
    /// The steps run in a fixed order: the header check, then the full page body, then the BEGIN
    /// and END marker strings. The markers are therefore written after the closing script tags
    /// rather than around the body.
    /// </summary>
    protected internal override void Exec(QuadeRix.ScriptContext ctxi)
    {
      // CreateWrapper takes no arguments, so the accessor comes from the factory rather than from
      // ctxi. A null result only skips the header; the page is still written.
      QuadeRix.IFileAccessor accessor = QuadeRix.ContextFactory.CreateWrapper();
      // Depth() is evaluated only when the accessor is non-null. At a depth of 2 or more the
      // header is skipped and only the body is emitted.
      bool flag = accessor != null && ctxi.Format.Validity.Depth() <= 1;
      if (flag)
      {
        // The writer from CreateResponse is used here only to set one header. Page output goes
        // through PrintElement.WriteOutput with ctxi instead.
        QuadeRix.IDirectoryWriter writer = accessor.CreateResponse();
        // Browsers then refuse to show the page inside a frame from a different origin. The header
        // is set before the body because headers precede content.
        writer.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }
      // The literal is one complete page: four stylesheets, and a two-column layout table with an
      // empty 280px sizer div on the left and the rsb:info text in div#content. It ends with five
      // script tags that load the syntax highlighter core, its XML, PowerShell and C# brushes, and
      // help.js. Optional spellings appear as desc\[ription\] and def\[ault\] because each \\[ in
      // the C# text becomes \[ in the output. Links such as pg_RSBcall.rst are relative, so they
      // resolve against this page's folder.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>rsb:info</h1>\r\n\r\n\r\n\r\n\r\r\n<p>The <a href=\"pg_RSBinfo.rst\">rsb:info</a> keyword is used to describe the metadata for scripts. This information is used by the application to implement basic error checking on user input and to set default values. The <a href=\"pg_RSBinfo.rst\">rsb:info</a> keyword can contain the following:\r\n<ul><li>Input parameters the script expects</li><li>Output the script produces</li></ul>\r\n\r\n\r\n\r\n\r\r\n<h2>Script Parameters</h2>\r\r\n</p>\r\r\n\r\r\n<p>The following parameters can be defined for the script itself:\r\n  <ul><li>      desc\\[ription\\]: The description for the script. If a description is not provided, the name of the script is used.\r\n    </li><li>      title: The title of the script. If a title is not provided, the name of the script is used.\r\n    </li><li>methods: The HTTP methods that can be executed against this script. \r\n    </li><li>      url: The URL of the script author.\r\n    </li><li>     keywords: The keywords that describe the script.\r\n  </li></ul>\r\n\r\n\r\r\n<h2>Input and Output Parameters</h2>\r\r\n</p>\r\r\n\r\r\n<p>The <a href=\"pg_RSBinfo.rst\">rsb:info</a> keyword has additional parameters contained within its scope that define script inputs and outputs. Note these parameters are not RSBScript keywords, but additional information for <a href=\"pg_RSBinfo.rst\">rsb:info</a>.\r\n\r\n\r\r\n<h3>input</h3>\r\r\n\r\n\r\nInput parameters are used to describe inputs to the script. </p>\r\r\n\r\r\n<p>The attributes of this parameter provide users with more information about the input and allow the engine to perform rudimentary checks. \r\n<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;input</span>\r\n  <span class=\"na\">name=</span><span class=\"s\">\"name\"</span>\r\n  <span class=\"na\">desc=</span><span class=\"s\">\"Example of an input parameter\"</span>\r\n  <span class=\"na\">default=</span><span class=\"s\">\"defValue\"</span>\r\n  <span class=\"na\">req=</span><span class=\"s\">\"true\"</span>\r\n  <span class=\"na\">values=</span><span class=\"s\">\"value1, value2, value3\"</span>\r\n  <span class=\"na\">xs:type=</span><span class=\"s\">\"string\"</span> \r\n<span class=\"nt\">/></span>\r\n</pre></div></pre>\r\n<ul><li>name: The name of the input. An alphanumeric string that may additionally contain the following: \"#\" denotes that the input can have multiple values, \"myprefix:*\" denotes a set of inputs with the same prefix, and a value of \"*\" denotes arbitrary input parameters.\r\n  </li><li>desc\\[ription\\]: A short description of the input.\r\n  </li><li>xs:type: The data type of the input. The string, int, double, datetime, and boolean types are supported.\r\n  </li><li>def\\[ault\\]: The default value to be used when no input value is supplied in the script call.</li><li>key: Whether the input is a primary key.\r\n  </li><li>req\\[uired\\]: Whether the input is required. The engine will throw an error if the required input is not supplied and there is no default value defined. Allowed values are true and false.</li><li>values: A comma-separated list of the allowed values for the input. If specified, the engine will throw an error if the specified input does not match one of the allowed values.</li><li>other: Attributes prefixed with \"other:\" that provide extra information.\r\n  </li><li>alias: The alias of the input.</li></ul>\r\n\r\n\r\r\n<h3>output</h3>\r\r\n</p>\r\r\n\r\r\n<p>Output parameters describe the output of the operation. However, they are ignored by the application. Thus, the output of the operation can be entirely independent of what is defined in the info block.\r\n<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;output</span>  <span class=\"na\">name=</span><span class=\"s\">\"Id\"</span> \r\n         <span class=\"na\">desc=</span><span class=\"s\">\"The unique identifier of the record.\"</span>\r\n         <span class=\"na\">xs:type=</span><span class=\"s\">\"string\"</span>\r\n         <span class=\"na\">other:xPath=</span><span class=\"s\">\"content/properties/Id\"</span> \r\n<span class=\"nt\">/></span>\r\n</pre></div></pre>\r\n<ul><li>name: The name of the output. \"myprefix:*\" denotes a set of outputs with the same prefix, and a value of \"*\" denotes arbitrary output parameters.</li><li>xs:type: The data type of the output. The string, int, double, datetime, and boolean types are supported. </li><li>desc\\[ription\\]: A short description of the output.</li><li>columnsize: The maximum character length of a string or the precision of a numeric output. The precision is the number of digits.</li><li>other: Attributes prefixed with 'other:' that provide extra information about the output. For example, other:xPath specifies the XPath to a node in a local or remote resource. The XPath can be relative to a RepeatElement.</li></ul>\r\n\r\r\n<h2>Examples</h2>\r\r\n\r\n\r\n\r\nDescribes the inputs to the After Receive event:\r\n<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:info</span></span> <span class=\"na\">title=</span><span class=\"s\">\"After Receive\"</span>  <span class=\"na\">desc=</span><span class=\"s\">\"This event is fired after receiving a file.\"</span><span class=\"nt\">></span>\r\n  <span class=\"nt\">&lt;input</span> <span class=\"na\">name=</span><span class=\"s\">\"Filename\"</span>         <span class=\"na\">desc=</span><span class=\"s\">\"The name of the file that was sent.\"</span> <span class=\"nt\">/></span>\r\n  <span class=\"nt\">&lt;input</span> <span class=\"na\">name=</span><span class=\"s\">\"FilePath\"</span>         <span class=\"na\">desc=</span><span class=\"s\">\"The path of the file that was received.\"</span> <span class=\"nt\">/></span>\r\n  <span class=\"nt\">&lt;input</span> <span class=\"na\">name=</span><span class=\"s\">\"MessageId\"</span>        <span class=\"na\">desc=</span><span class=\"s\">\"The Id of the transmission.\"</span> <span class=\"nt\">/></span>\r\n  <span class=\"nt\">&lt;input</span> <span class=\"na\">name=</span><span class=\"s\">\"ErrorMessage\"</span>     <span class=\"na\">desc=</span><span class=\"s\">\"If an error occurred, this will contain the error message.\"</span> <span class=\"nt\">/></span>\r\n<span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:info</span>></span>\r\n</pre></div></pre></p>\r\r\n\r\r\n<p>\r\n\r\n\r\r\n<h2>See Also</h2>\r\r\n\r\n<ul><li><a href=\"pg_RSBscript.rst\">rsb:script</a>: Create a script block.</li><li><a href=\"pg_RSBcall.rst\">rsb:call</a>: Call scripts or operations.</li><li><a href=\"pg_RSBset.rst\">rsb:set</a>: Set attributes in an item.</li></ul>\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
      // Both marker strings follow the body with no call between them, and they get the same two
      // false flags as the body element.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
    }

    /// <summary>
    /// Returns the page itself with no lookup or allocation, so every call yields the same
    /// instance.
    /// </summary>
    public QuadeRix.HelpPageBase GetRootKeyWord()
    {
      QuadeRix.HelpPageBase result = this;
      return result;
    }

    public void ExecRSB(QuadeRix.ScriptContext ctxi)
    {
      // Hands this page and ctxi to the static HelpPageBase.ApplyContext; this class adds nothing
      // before or after that call.
      QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
    }
  }
}
