/*
 * Renders the Example Scripts help page, which explains event inputs, the appSendEmail snippet,
 * and how to extend snippets with rsb:set and rsb:call. Exec sets an X-Frame-Options header when
 * ContextFactory returns a response wrapper and ctxi's validity depth is at most 1, then writes
 * the whole page as one HTML block followed by two marker strings. ExecRSB routes the page through
 * HelpPageBase.ApplyContext, and GetRootKeyWord returns the page itself for keyword resolvers. The
 * file also holds ConvertToUtc, a static helper gated by two keys, and HelpPageState, a nested
 * holder that pairs a reader with a stream wrapper.
 */
#pragma warning disable 109, 1591
using System;
using System.Resources;
namespace MelmeTro.help.mft {
/// <summary>
/// Declares no instance fields of its own, so every render writes the same HTML; only the header
/// step depends on outside state, through ContextFactory and ctxi.
/// </summary>
internal sealed class pg_exevents_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {

/// <summary>
/// Passes the same base arguments, three nulls and "*", as pg_excelgenxml_rst, pg_excelintro_rst
/// and pg_excelport_rst.
/// </summary>
public pg_exevents_rst() : base(null, null, null, "*")
{
}

/// <summary>
/// Nothing here catches exceptions: if CreateWrapper, SetHeader or a WriteOutput call throws, the
/// exception leaves Exec and none of the later output is written.
/// </summary>
protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
  
// The header is applied before any body output because HTTP headers are sent ahead of content. In
// the HTML, the example markup is pre-escaped with &lt; and wrapped in highlighter spans. Each
// opening bracket of an attribute reference such as Filename is emitted with a backslash in front,
// which comes from the \\[ escape in the C# literal.
QuadeRix.IFileAccessor httpres = QuadeRix.ContextFactory.CreateWrapper();if (httpres != null && ctxi.Format.Validity.Depth() <= 1) { QuadeRix.IDirectoryWriter values = httpres.CreateResponse(); values.SetHeader("X-Frame-Options", "SAMEORIGIN");}QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Example Scripts</h1>\r\n\r\n\r\n\r\n\r\r\n<p>RSBScript is a simple, XML-based language that can be used in events to enable powerful automation capabilities. MelmeTro Connect includes complete code snippets for automating common actions, such as sending an email. On the Settings tab for a Script port or on the Events tab for your port, click Insert Snippet and select the action you'd like to perform. The necessary code is inserted at the cursor.</p>\r\r\n\r\r\n<p>This section shows how to use and extend the included code snippets to write custom processing logic.\r\n\r\n\r\r\n<h2>Using Event Inputs</h2>\r\r\n</p>\r\r\n\r\r\n<p>Each event provides relevant inputs that you can use as the input parameters of an operation. Input parameters are defined by the input attributes in the info section. </p>\r\r\n\r\r\n<p>You can use the event's predefined inputs to process the file that was sent or received, or send an email containing any error messages. Other inputs are available, as well. Below are the available inputs for the After Receive event:\r\n<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:info</span></span> <span class=\"na\">title=</span><span class=\"s\">\"After Receive\"</span>  <span class=\"na\">desc=</span><span class=\"s\">\"This event is fired after receiving a file.\"</span><span class=\"nt\">></span>\r\n  <span class=\"nt\">&lt;input</span> <span class=\"na\">name=</span><span class=\"s\">\"Filename\"</span>         <span class=\"na\">desc=</span><span class=\"s\">\"The name of the file that was sent.\"</span> <span class=\"nt\">/></span>\r\n  <span class=\"nt\">&lt;input</span> <span class=\"na\">name=</span><span class=\"s\">\"FilePath\"</span>         <span class=\"na\">desc=</span><span class=\"s\">\"The path of the file that was received.\"</span> <span class=\"nt\">/></span>\r\n  <span class=\"nt\">&lt;input</span> <span class=\"na\">name=</span><span class=\"s\">\"MessageId\"</span>        <span class=\"na\">desc=</span><span class=\"s\">\"The Id of the transmission.\"</span> <span class=\"nt\">/></span>\r\n  <span class=\"nt\">&lt;input</span> <span class=\"na\">name=</span><span class=\"s\">\"ErrorMessage\"</span>     <span class=\"na\">desc=</span><span class=\"s\">\"If an error occurred, this will contain the error message.\"</span> <span class=\"nt\">/></span>\r\n<span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:info</span>></span>\r\n</pre></div></pre>\r\n\r\n\r\r\n<h2>Using Operations</h2>\r\r\n</p>\r\r\n\r\r\n<p>You can use the included code examples to invoke some of the built-in operations. \r\nThe following example sends an email after a file is received. To send an email, simply replace the placeholder values:\r\n<p /><pre><div class=\"source\"><pre><span class=\"c\">&lt;!-- Send Email --></span>\r\n<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"Subject\"</span>    <span class=\"na\">value=</span><span class=\"s\">\"Before Send\"</span><span class=\"nt\">/></span>\r\n<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"Message\"</span>    <span class=\"na\">value=</span><span class=\"s\">\"File <span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">Filename</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span> was processed.\"</span><span class=\"nt\">/></span>\r\n<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:call</span></span> <span class=\"na\">op=</span><span class=\"rsbop\">\"appSendEmail\"</span><span class=\"nt\">/></span>\r\n</pre></div></pre>\r\n\r\n\r\r\n<h2>Extending the Example Scripts</h2>\r\r\n</p>\r\r\n\r\r\n<p>You can use the included code examples to pass in predefined inputs to an operation. You can also pass in additional inputs that are specific to the operation. For example, the appSendEmail operation accepts several additional inputs, such as the body text, attachments, and SSL properties. You can provide these values with the <a href=\"pg_RSBset.rst\">rsb:set</a> keyword. </p>\r\r\n\r\r\n<p>With the <a href=\"pg_RSBcall.rst\">rsb:call</a> keyword, you can call any of the built-in operations in an event. You can also make calls to the API. </p>\r\r\n\r\r\n<p> You can use other RSBScript keywords to control execution flow and more. RSBScript is computationally complete. It also has many enhancements designed to make processing and automation easy. See <a href=\"pg_scripting.rst\">Scripting</a> for more information on the syntax of RSBScript and its capabilities.\r\n\r\n\r\n\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
// Both markers come after the complete HTML block, so they sit past the closing script tags with
// nothing between them.
QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
  
}
/// <summary>
/// Returns this, so the page serves as its own root keyword.
/// </summary>
public QuadeRix.HelpPageBase GetRootKeyWord() {
  return this;
  
}
/// <summary>
/// Passes this page and ctxi to the shared ApplyContext and does nothing else.
/// </summary>
public void ExecRSB(QuadeRix.ScriptContext ctxi) {
  QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
}

/// <summary>
/// Returns value.ToUniversalTime() only when key2 XOR key1 is 106, and default(DateTime), which is
/// DateTime.MinValue, for any other pair. The value is passed by ref but never assigned, so the
/// caller's variable keeps its original value. With key1 100 and key2 14, 100 XOR 14 is 106: a
/// Local or Unspecified value is shifted by the machine's UTC offset, while a Utc value comes back
/// unchanged.
/// </summary>
internal static DateTime ConvertToUtc(ref DateTime value, int key1, short key2) {
  if ((key2 ^ key1) == 106) {
    return value.ToUniversalTime();
  }
  return default(DateTime);
}
/// <summary>
/// Plain holder that pairs a QuadeRix.IReader with a QuadeRix.StreamWrapper. It has no constructor
/// or logic, so both fields stay null until a caller sets them.
/// </summary>
internal sealed class HelpPageState {
  internal QuadeRix.IReader Source;
  internal QuadeRix.StreamWrapper Target;
}
}
}
