/*
 * Renders the introductory Excel help page, one short paragraph on converting between XML and
 * Excel spreadsheets. Exec sets an X-Frame-Options header when a response wrapper exists and the
 * context depth is at most 1, then writes one HTML block and two marker strings to ctxi. ExecRSB
 * passes the page to HelpPageBase.ApplyContext, and GetRootKeyWord returns the page itself.
 * ConvertIntToChar is a separate static helper gated by two key characters.
 */
#pragma warning disable 109, 1591
using System;
using System.Resources;
namespace MelmeTro.help.mft {
internal sealed class pg_excelintro_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {

public pg_excelintro_rst() : base(null, null, null, "*")
{
}

protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
  
// Header first, body second: the HTML block wraps the single paragraph in the full layout,
// stylesheet and script includes, and the two markers follow it with nothing between them.
QuadeRix.IFileAccessor httpres = QuadeRix.ContextFactory.CreateWrapper();if (httpres != null && ctxi.Format.Validity.Depth() <= 1) { QuadeRix.IDirectoryWriter values = httpres.CreateResponse(); values.SetHeader("X-Frame-Options", "SAMEORIGIN");}QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Excel</h1>\r\n\r\n\r\n\r\n\r\r\n<p>Excel ports can be used to convert data in XML format into a custom formatted Excel spreadsheet and vice versa. This is useful for integrating your business logic into a document format that is easily managed by your accounting, sales, and marketing teams. \r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
  
}
public QuadeRix.HelpPageBase GetRootKeyWord() {
  return this;
  
}
public void ExecRSB(QuadeRix.ScriptContext ctxi) {
  QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
}

internal static char ConvertIntToChar(int value, char key1, char key2) {
  if ((key2 ^ key1) == 20) {
    return System.Convert.ToChar(value);
  }
  return '\u00c2';
}
}
}
