/*
 * Renders the X12 acknowledgements help page, which describes TA1 interchange acknowledgements and
 * 997 or 999 functional acknowledgements. Exec first asks ContextFactory for a file accessor. When
 * it gets one and the format's Validity depth is at most 1, it creates a response and sets
 * X-Frame-Options to SAMEORIGIN. It then writes the whole page as one PrintElement, followed by
 * two content marker elements, all to the same ScriptContext. GetRootKeyWord returns the page
 * itself, and ExecRSB passes the page and context to HelpPageBase.ApplyContext.
 */
using System;
using MelmeTro;
using QuadeRix;
namespace MelmeTro.help.mft {
/// <summary>
/// The class is sealed and declares no fields, so each call to Exec starts from the same state. Its
/// IKeywordResolver root is always this instance.
/// </summary>
internal sealed class pg_x12acks_rst : HelpPageBase, IKeywordResolver {
public pg_x12acks_rst() : base(null,null,null,"*") {}
/// <summary>
/// Exec returns nothing; all output goes to ctxi through PrintElement.WriteOutput, so the order of
/// the calls below is the order of the emitted text.
/// </summary>
protected internal override void Exec(ScriptContext ctxi){
// The accessor may be null. The check below treats null as a reason to skip the header, not as an
// error.
IFileAccessor accessor=ContextFactory.CreateWrapper();
// The X-Frame-Options header goes out only when a wrapper was obtained and the depth of the format's Validity
// is at most 1. A null accessor skips the header instead of failing.
IDirectoryWriter writer;bool boolA=accessor==null || ctxi.Format.Validity.Depth()>1;if (!boolA){writer=accessor.CreateResponse();writer.SetHeader("X-Frame-Options","SAMEORIGIN");}
// The whole page is one literal written in a single call: stylesheet links, layout table, help
// text and script tags. The two false arguments go to PrintElement unchanged.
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
"            <h1> Acknowledgements</h1>\r\n\r\n\r\n\r\n\r\r\n" +
"<p>Acknowledgements can be automatically generated and processed by the application. There are two commonly requested types of acknowledgements that are used in EDI communications.\r\n\r\n\r\r\n" +
"<h2>Interchange Acknowledgements</h2>\r\r\n" +
"</p>\r\r\n\r\r\n" +
"<p>A TA1 is the commonly accepted form of Interchange Acknowledgement. It is an indication that an interchange has taken place between the two parties (though not necessarily that any individual message has been exchanged) and is generated automatically in response to a request in the interchange.</p>\r\r\n\r\r\n" +
"<p>\r\r\n" +
"<h2>Functional Acknowledgements</h2>\r\r\n" +
"</p>\r\r\n\r\r\n" +
"<p>The 997 (Version 4010), 997 (Version 5010), or 999 acknowledgements are considered functional acknowledgements - acknowledgements that an individual message such as an Invoice or PO has been accepted. These are generated in response to a bidirectional agreement by both parties. \r\n\r\n\r\n" +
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
// The begin and end markers are written as separate elements after the page body, so nothing is
// emitted between them.
PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->",false,false),ctxi);
PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->",false,false),ctxi);}
/// <summary>
/// ExecRSB does no work itself and hands this page and the given context to
/// HelpPageBase.ApplyContext.
/// </summary>
public HelpPageBase GetRootKeyWord(){HelpPageBase root=this;return root;}public void ExecRSB(ScriptContext ctxi){HelpPageBase.ApplyContext(this,ctxi);} }} 
