/*
 * Renders the introductory X12 help page, a short paragraph on converting X12 files to and from
 * XML. Exec sets the SAMEORIGIN frame header only when a wrapper exists and the Validity depth
 * allows it. It then writes the page HTML and the two content markers to the given ScriptContext.
 * A static helper parses a string held in a generic reference parameter into a long.
 */
using MelmeTro;
using QuadeRix;
namespace MelmeTro.help.mft {
internal sealed class pg_x12intro_rst : HelpPageBase, IKeywordResolver {
public pg_x12intro_rst() : base(null,null,null,"*") {}
protected internal override void Exec(ScriptContext ctxi){
IFileAccessor accessor=ContextFactory.CreateWrapper();
// The frame header is skipped when no wrapper exists or when Validity.Depth() exceeds 1. In both cases
// the HTML is still written.
IDirectoryWriter writer;bool boolA=accessor==null || ctxi.Format.Validity.Depth()>1;if (!boolA){writer=accessor.CreateResponse();writer.SetHeader("X-Frame-Options","SAMEORIGIN");}
// Only the h1 title and the single paragraph differ from the other help pages. The layout table
// and the stylesheet and script references are the same literal text.
PrintElement.WriteOutput(new PrintElement("\r\n\r\n" +
"<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n" +
"<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n" +
"<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n" +
"<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n" +
"\r\n" +
"<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n" +
"  <tr id=\"whcontent\"> \r\n" +
"        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n" +
"      <div id='whsizer' style='width:280px;'>\r\n" +
"            \r\n" +
"      </div>\r\n" +
"    </td>\r\n" +
"        \r\n" +
"    <td > \r\n" +
"      <div id=whiframe>        \r\n" +
"                <div id=\"wrapper\">\r\n" +
"          <div id=\"content\">\r\n" +
"            <h1> X12</h1>\r\n\r\n\r\n\r\n\r\r\n" +
"<p>The X12 port can process X12 formatted files to and from XML.  The port can automatically generate and process acknowledgments, validate EDI party agreement settings, and log processing statuses to the transaction log.\r\n" +
"</p>\r\r\n\r\n\r\n\r\n" +
"              </p>\r\n" +
"              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n" +
"            </div>\r\n" +
"          </div>\r\n" +
"                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n" +
"      </div>\r\n" +
"    </td>\r\n" +
"  </tr></table>\r\n" +
"\r\n" +
"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n" +
"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n" +
"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n" +
"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n" +
"<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n" +
"  \r\n\r\n\r\n\r\n\r\n",false,false),ctxi);
// Written after the page literal, so the begin and end markers land together after the closing
// script tags.
PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->",false,false),ctxi);
PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->",false,false),ctxi);}
public HelpPageBase GetRootKeyWord(){HelpPageBase root=this;return root;}public void ExecRSB(ScriptContext ctxi){HelpPageBase.ApplyContext(this,ctxi);} 
    /// <summary>
    /// text is cast through object to string before parsing. A T0 other than string throws
    /// InvalidCastException, while a null text passes the cast and then makes long.Parse throw
    /// ArgumentNullException.
    /// </summary>
    internal static long ParseAsLong<T0>(T0 text, int key1, int key2) where T0 : class
    {
        // Parsing uses the default integer style, which allows surrounding white space and a
        // leading sign. For example, "42" gives 42 and " -7 " gives -7. "4.2" throws
        // FormatException, and "9223372036854775808", one past long.MaxValue, throws
        // OverflowException.
        return long.Parse((string)(object)text);
    }
}} 
