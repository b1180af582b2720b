/*
 * Renders the Message Recipient help page, which explains generating CONTRL acknowledgements on an
 * EDIFACT to XML port and routing them to an XML to EDIFACT port. Exec may set an X-Frame-Options
 * header and then writes fixed HTML through PrintElement.WriteOutput. The output is the opened
 * layout with the heading, then the body text with an image followed by the layout closing and
 * scripts, and finally two marker strings. GetRootKeyWord returns the page itself, and ExecRSB
 * hands the page and a context to HelpPageBase.ApplyContext.
 */
using System.Web;
using System.Security.Cryptography;
using System.Net.Mail;
using System.Data.Common;
using System.Management.Automation;
using System.Management.Automation.Runspaces;


using QuadeRix;
namespace MelmeTro.help.mft
{
  /// <summary>
  /// Keeps no fields, so the markup never varies between calls.
  /// </summary>
  sealed class pg_edifactacksrecipient_rst : QuadeRix.HelpPageBase,QuadeRix.IKeywordResolver
  {
    /// <summary>
    /// Passes three nulls and "*" to the base; nothing else is set up.
    /// </summary>
    public pg_edifactacksrecipient_rst () : base (( string) null,( string) null,( string) null, "*") {}protected internal override void Exec( QuadeRix.ScriptContext ctxi)
    {
      // CreateWrapper may return null; because || short-circuits, ctxi.Format is read only when it
      // does not, and then ctxi must be non-null or Exec throws before any output.
      QuadeRix.IFileAccessor response31 = QuadeRix.ContextFactory.CreateWrapper();
      // Assigned only in the branch below, so it is read only after CreateResponse has returned
      // it.
      QuadeRix.IDirectoryWriter httpHeaders31 ;
      // The anti-framing header is skipped when there is no current context, since CreateResponse
      // would have nothing to call on. It is also skipped when the keyword depth reported by Validity
      // exceeds 1.
      bool t1 =  (response31 == null) || (  ( (ctxi).Format.Validity.Depth() > (( int) (1)))  );
      // The header has to be set here, before the first WriteOutput call, so that it is part of
      // the response before any page body is written.
      if ( t1 == false) {httpHeaders31 = response31.CreateResponse();
            // SAMEORIGIN makes browsers allow this page inside a frame only when the framing page
            // has the same origin.
            httpHeaders31.SetHeader("X-Frame-Options","SAMEORIGIN");}
            // Opening chunk: relative stylesheet links, an empty sizer div in the left column, and
            // the right column opened down to the h1.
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
            <h1> Message Recipient</h1>




", false, false),  (ctxi) );
       // The image path is relative to this page, and its fixed size reserves space before it
       // loads; the numbered bold markers in the text point at steps in that image. The chunk
       // closes the layout the opening chunk started and loads the scripts, core before brushes,
       // in document order.
       QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<p>
<h2>Generating Acknowledgements</h2>

When an EDIFACT->XML port is processing received messages from the originator and generating XML, you can tell the port to automatically generate CONTRL acknowledgements by selecting the acknowledgement checkboxes in the Settings tab.  You must route these acknowledgements to an XML->EDIFACT port to generate the EDIFACT acknowledgement: In the Route ACKs to Port menu, select the XML->EDIFACT port that generates EDIFACT documents for this partner. 
</p>

<p><br /><center><img src=""img/edifact-ack-create.png"" height=408 width=640/></center></p>

<p>
As shown in the above diagram, when a partner sends a message where an acknowledgement is expected <b>(1)</b>, the EDIFACT->XML port configured for that partner will automatically generate an acknowledgement <b>(2)</b> as an XML file containing the transactional information relevant for that file.  This XML acknowledgement must be routed back to an XML->EDIFACT port <b>(3)</b> so that all of the EDI party agreement settings will be used when generating the EDIFACT file that will be sent back to your trading partner.  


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
  






", false, false),  (ctxi) );
        // The marker strings follow the scripts, with no content between them.
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<! -- BEGIN CONTENT -->", false, false),  (ctxi) );
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<! -- END CONTENT -->", false, false),  (ctxi) );
    }
    /// <summary>
    /// Returns this instance; the upcast always succeeds.
    /// </summary>
    public QuadeRix.HelpPageBase GetRootKeyWord()
    {
      QuadeRix.HelpPageBase t2 = (QuadeRix.HelpPageBase) (this);
      return  (t2);
    }
    /// <summary>
    /// Forwards to the static ApplyContext without rendering.
    /// </summary>
    public void ExecRSB( QuadeRix.ScriptContext ctxi ) {  QuadeRix.HelpPageBase.ApplyContext(this, ctxi);}
  }
}
