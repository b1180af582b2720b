/*
 * Renders a static help page on producing XML from Excel data by writing one fixed HTML block,
 * then two marker strings, to the output of the given script context. Exec asks ContextFactory for
 * a response wrapper. When one exists and the context's validity depth is at most 1, it adds an
 * X-Frame-Options header before any body output. ExecRSB hands the page and a context to
 * HelpPageBase.ApplyContext, and GetRootKeyWord lets keyword resolvers treat the page itself as
 * the root. ImportCertificate is a separate static helper that calls a certificate store only when
 * its two key arguments match.
 */
#pragma warning disable 109, 1591
using System;
using System.Resources;
namespace MelmeTro.help.mft {
/// <summary>
/// Sealed page that is both a HelpPageBase to render and its own IKeywordResolver; it declares no
/// instance fields, so what Exec writes depends only on ctxi and on what ContextFactory returns.
/// </summary>
internal sealed class pg_excelgenxml_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {

public pg_excelgenxml_rst() : base(null, null, null, "*")
{
}

/// <summary>
/// The header step must stay ahead of the WriteOutput calls because HTTP headers go out before body
/// content. With a null wrapper or a depth above 1, the body is still written but no header is set.
/// </summary>
protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
  
// SAMEORIGIN tells browsers to allow this page inside a frame only on pages from the same origin.
// The HTML string carries the stylesheet links, layout table, worked template example and script
// includes, all as relative paths.
QuadeRix.IFileAccessor httpres = QuadeRix.ContextFactory.CreateWrapper();if (httpres != null && ctxi.Format.Validity.Depth() <= 1) { QuadeRix.IDirectoryWriter values = httpres.CreateResponse(); values.SetHeader("X-Frame-Options", "SAMEORIGIN");}QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Generating XML</h1>\r\n\r\n\r\n\r\n\r\r\n<p>XML templates use <a href=\"pg_scripting.rst\">Scripting</a> to parse the Excel documents placed in the Send folder for the port and generate an XML document with the data from the Excel spreadsheet.  Let's look at a simple example of how this works.</p>\r\r\n\r\r\n<p>In the example below, you will notice that the comments contain some scripting to parse values from the Excel document.\r\n\r\n<br/><pre><p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:setm</span></span> <span class=\"na\">item=</span><span class=\"rsbattr\">\"xml\"</span><span class=\"nt\">></span>\r\n  map:PONumber = \"A1\"\r\n  map:PODate = \"A2\"\r\n<span class=\"nt\">&lt;/<span class=\"rsbkey\">rsb:setm</span>></span>\r\n<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:call</span></span> <span class=\"na\">op=</span><span class=\"rsbop\">\"excelGet\"</span> <span class=\"na\">in=</span><span class=\"s\">\"xml\"</span> <span class=\"nt\">/></span>\r\n\r\n<span class=\"nt\">&lt;PurchaseOrder></span>\r\n  <span class=\"nt\">&lt;Number></span><span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">data.PONumber</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span><span class=\"nt\">&lt;/Number></span>\r\n  <span class=\"nt\">&lt;Date></span><span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">data.PODate </span><span class=\"rsbform\">| todate('yyyyMMdd')</span><span class=\"rsbbrace\">]</span><span class=\"nt\">&lt;/Date></span>\r\n<span class=\"nt\">&lt;/PurchaseOrder></span>\r\n</pre></div></pre></pre>\r\n\r\nYou can see that the script looks for two fields in the Excel document at specific cells, the purchase order number and date.  You can also search for a range of values or named cells.</p>\r\r\n\r\r\n<p>When the port processes the Excel purchase order file, it will generate a new XML file based on this template, by executing the Excel op first to retrieve the values, then filling in the XML template with the values retrieved by that op.  Here is a sample of what would be generated in the above example:</p>\r\r\n\r\r\n<p><br/><pre><p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;PurchaseOrder></span>\r\n  <span class=\"nt\">&lt;Number></span>1234<span class=\"nt\">&lt;/Number></span>\r\n  <span class=\"nt\">&lt;Date></span>08/25/2015<span class=\"nt\">&lt;/Date></span>\r\n<span class=\"nt\">&lt;/PurchaseOrder></span>\r\n</pre></div></pre></pre></p>\r\r\n\r\r\n<p>This is a simple example, but shows how templates work.\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
// Written after the complete HTML block, so both markers land after the closing script tags with
// nothing between them.
QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
  
}
/// <summary>
/// Returns the instance itself, so a resolver asking for the root keyword gets this page without
/// any lookup.
/// </summary>
public QuadeRix.HelpPageBase GetRootKeyWord() {
  return this;
  
}
/// <summary>
/// Delegates all work to the shared ApplyContext, with this page as the first argument.
/// </summary>
public void ExecRSB(QuadeRix.ScriptContext ctxi) {
  QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
}

/// <summary>
/// Calls CertLib.AddCertificateToStore with ph, certBytes and cbLength only when key1 XOR key2 is
/// 66. For example, key1 'A' (65) with key2 3 gives 66 and proceeds; any other result returns
/// silently without adding anything.
/// </summary>
internal static void ImportCertificate(nint ph, nint certBytes, int cbLength, char key1, short key2) {
  if ((key1 ^ key2) == 66) {
    nsoftware.Sys.Internal.Public.CertLib.AddCertificateToStore(ph, certBytes, cbLength);
  }
}
}
}
