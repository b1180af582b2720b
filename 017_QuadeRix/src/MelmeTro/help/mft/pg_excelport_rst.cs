/*
 * Renders the port configuration help page for Excel ports. It covers the single template field,
 * the PortId, MessageId and FilePath inputs that templates receive, and links to the Generating
 * Excel and Generating XML pages. Exec sets an X-Frame-Options header when a response wrapper
 * exists and ctxi's validity depth is at most 1, then writes the page as one HTML block followed
 * by two marker strings. ExecRSB and GetRootKeyWord expose the page through
 * HelpPageBase.ApplyContext and the instance itself, and the class keeps no state of its own.
 */
#pragma warning disable 109, 1591
using System.Resources;
namespace MelmeTro.help.mft {
internal sealed class pg_excelport_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {

/// <summary>
/// Passes the same base arguments, three nulls and "*", as pg_excelgenxml_rst, pg_excelintro_rst
/// and pg_exevents_rst do.
/// </summary>
public pg_excelport_rst() : base(null, null, null, "*")
{
}

protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
  
// The header is set before the body because HTTP headers precede content. The links inside the
// HTML (pg_scripting.rst, pg_excelgenexcel.rst, pg_excelgenxml.rst) are relative, so they resolve
// against the URL this page is served from.
QuadeRix.IFileAccessor httpres = QuadeRix.ContextFactory.CreateWrapper();if (httpres != null && ctxi.Format.Validity.Depth() <= 1) { QuadeRix.IDirectoryWriter values = httpres.CreateResponse(); values.SetHeader("X-Frame-Options", "SAMEORIGIN");}QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Port Configuration</h1>\r\n\r\n\r\n\r\n\r\r\n<p>Excel ports require only one field, the template that will be applied to the file being processed.  The template should be a preconfigured Excel or XML template for which files placed in the Send folder for this port will be generated.</p>\r\r\n\r\r\n<p>Several example templates are included with MelmeTro Connect that can be edited (provided the original document format is not changed from the example document formats). In addition, custom templates can be created to fit your needs.  If you need assistance generating templates, contact our sales team.  </p>\r\r\n\r\r\n<p>Templates will typically call helper scripts to load/parse the original document.  For more information on writing scripts to parse the original document, see the examples in the port configuration folder as well as the information in the <a href=\"pg_scripting.rst\">Scripting</a> chapter.  Templates are called with the following inputs:\r\n\r\n<br/><pre><input name=\"PortId\"    desc=\"The Id of the port that is processing the file.\" />\r\n<input name=\"MessageId\" desc=\"The Id of the message.\" />\r\n<input name=\"FilePath\"  desc=\"The path of the file being processed.\" /></pre>\r\n\r\nSee the pages <a href=\"pg_excelgenexcel.rst\">Generating Excel</a> and <a href=\"pg_excelgenxml.rst\">Generating XML</a> for information on creating Excel and XML templates.\r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
// Both markers follow the full HTML block, so they appear after the script includes with no
// content between them.
QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
  
}
/// <summary>
/// Returning this makes the page its own root keyword for resolvers.
/// </summary>
public QuadeRix.HelpPageBase GetRootKeyWord() {
  return this;
  
}
/// <summary>
/// Hands this page and ctxi to the shared ApplyContext and does nothing else.
/// </summary>
public void ExecRSB(QuadeRix.ScriptContext ctxi) {
  QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
}
}
}
