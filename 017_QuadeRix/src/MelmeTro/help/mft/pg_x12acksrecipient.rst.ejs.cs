/*
 * Renders the message recipient help page, which explains how an X12->XML port generates TA1, 997
 * or 999 acknowledgements and routes them to an XML->X12 port, with a diagram image. Exec follows
 * the same sequence as the other help pages: an optional frame header, one PrintElement holding
 * the whole page, then begin and end markers, all written to the same ScriptContext. Two static
 * helpers sit beside the page code: M returns an application domain's base directory, and
 * MatchRegex runs a regex match against an input cast to string.
 */
using System;
using MelmeTro;
using QuadeRix;
namespace MelmeTro.help.mft {
/// <summary>
/// Like the other pages, the class keeps no state between calls and resolves its root keyword to
/// itself.
/// </summary>
internal sealed class pg_x12acksrecipient_rst : HelpPageBase, IKeywordResolver {
public pg_x12acksrecipient_rst() : base(null,null,null,"*") {}
protected internal override void Exec(ScriptContext ctxi){
// A null accessor is allowed here. The condition below short-circuits on it before Validity is
// read, so Depth() is never called when no wrapper exists.
IFileAccessor accessor=ContextFactory.CreateWrapper();
// The frame header is set only when a wrapper exists and E() on ctxi.Format.Validity returns 1 or less.
// If either check fails, no response object is created and the page is written without the header.
IDirectoryWriter writer;bool boolA=accessor==null || ctxi.Format.Validity.Depth()>1;if (!boolA){writer=accessor.CreateResponse();writer.SetHeader("X-Frame-Options","SAMEORIGIN");}
// The image path img/x12-ack-create.png is relative to the page URL, like the stylesheet and
// script paths. All of them resolve only when the page is served from a location where those
// relative directories exist.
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
"            <h1> Message Recipient</h1>\r\n\r\n\r\n\r\n\r\r\n" +
"<p>\r\r\n" +
"<h2>Generating Acknowledgements</h2>\r\r\n\r\n\r\n" +
"When an X12->XML port is processing received messages from the originator and generating XML, you can tell the port to automatically generate TA1, 997 (Version 4010), 997 (Version 5010), or 999 acknowledgements by selecting the TA1 Expected or Functional ACK Expected checkboxes in the Settings tab.  You must route these acknowledgements to an XML->X12 port to generate the X12 acknowledgement: In the Route ACKs to Port menu, select the XML->X12 port that generates X12 documents for this partner. \r\n" +
"</p>\r\r\n\r\r\n" +
"<p><br /><center><img src=\"img/x12-ack-create.png\" height=408 width=640/></center></p>\r\r\n\r\r\n" +
"<p>\r\n" +
"As shown in the above diagram, when a partner sends a message where an acknowledgement is expected <b>(1)</b>, the X12->XML port configured for that partner will automatically generate an acknowledgement <b>(2)</b> as an XML file containing the transactional information relevant for that file.  This XML acknowledgement must be routed back to an XML->X12 port <b>(3)</b> so that all of the EDI party agreement settings will be used when generating the X12 file that will be sent back to your trading partner.  \r\n\r\n\r\n" +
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
// The markers come after the full page literal, so in the output they follow the closing script
// tags.
PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->",false,false),ctxi);
PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->",false,false),ctxi);}
/// <summary>
/// GetRootKeyWord hands back this page, and ExecRSB delegates entirely to
/// HelpPageBase.ApplyContext.
/// </summary>
public HelpPageBase GetRootKeyWord(){HelpPageBase root=this;return root;}public void ExecRSB(ScriptContext ctxi){HelpPageBase.ApplyContext(this,ctxi);} 
    /// <summary>
    /// Returns domain.BaseDirectory boxed as object. key1 and key2 play no part in the result, and
    /// a null domain throws NullReferenceException.
    /// </summary>
    internal static object M(System.AppDomain domain, int key1, int key2)
    {
        return domain.BaseDirectory;
    }

    /// <summary>
    /// The constraints allow any reference type for T1, but only a string input is matched, because
    /// the as cast turns any other type into null.
    /// </summary>
    internal static object MatchRegex<T0, T1>(T0 regex, T1 input, int key1, int key2) where T0 : System.Text.RegularExpressions.Regex where T1 : class
    {
        // Regex.Match throws ArgumentNullException on null input, so a null or non-string input
        // fails here. Otherwise the Match is returned boxed, with Success false when nothing
        // matched.
        return regex.Match(input as string);
    }
}} 
