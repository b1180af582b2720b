/*
 * Renders a fixed HTML help page that explains how OFTP transmissions are routed through a
 * partner, both outbound and inbound. Exec may first add an X-Frame-Options header to the
 * response. It then writes a set sequence of PrintElement fragments to the script context: an
 * opening layout block with stylesheets and the title, the body paragraphs with an image and
 * section headings, and a closing block that ends the layout and loads scripts. Every fragment is
 * a literal, so the written HTML does not depend on the context. The class also acts as its own
 * keyword resolver.
 */
using MelmeTro;
using MelmeTro.help.mft;
using QuadeRix;

namespace MelmeTro.help.mft {
    /// <summary>
    /// Resource class.
    /// </summary>
    sealed class pg_oftprelay_rst : HelpPageBase, IKeywordResolver
    {
      
          /// <summary>
          /// Passes null for the first three base arguments and "*" for the fourth, and adds no
          /// state of its own, so every instance renders the same page.
          /// </summary>
          public pg_oftprelay_rst() : base(null,null,null,"*") {
          }

          /// <summary>
          /// Builds the whole page in one pass, and the fragments are emitted in statement order.
          /// Moving a call moves its markup and can break the element nesting that the first
          /// fragment opens.
          /// </summary>
          protected internal override void Exec(ScriptContext ctxi)
          {
            // A null wrapper is tolerated: the header step is skipped and the page is still
            // written.
            IFileAccessor ao =  ContextFactory.CreateWrapper();
            

            // The header is added only when a wrapper exists and the context's format validity
            // depth is 1 or less. At a greater depth the page is written without it.
            if(ao != null && ctxi.Format.Validity.Depth() <= 1){
              IDirectoryWriter rs = ao.CreateResponse(); 
              // SAMEORIGIN tells browsers to show this page inside a frame only when the framing
              // page has the same origin.
              rs.SetHeader("X-Frame-Options","SAMEORIGIN");

            }
            
            
          // Opens the layout, ending with the h1 title: stylesheet links resolved relative to this
          // page's URL, the outer table, the left-column sizer and the content wrappers. The final
          // layout fragment closes each element opened here, so both must be edited together.
          PrintElement.WriteOutput(new PrintElement(@"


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
            <h1> Routing OFTP Transmissions</h1>




", false, false), ctxi);

            
            // The body paragraphs are plain literals with no values taken from the context, so
            // changing the help text means editing these strings directly.
            PrintElement.WriteOutput(new PrintElement("<p>In OFTP, messages are frequently routed from one Odette identifier to another, as identified by their Odette identifier. This is often the case when one larger entity acts in the capacity of a clearing house for other smaller entities or other agencies in the same overall organization. </p>", false, false), ctxi);
            

            
            PrintElement.WriteOutput(new PrintElement("<p>If you are required to configure a profile where the SSID and SFID are different for the communication partner, this is a routing configuration. The routing partner will be distinguished by the SSID, and the eventual destination partner is distinguished by the SFID.</p>", false, false), ctxi);
            

            
            // The image path is relative, so it resolves against this page's own URL, and the
            // image must sit in an img folder beside it.
            PrintElement.WriteOutput(new PrintElement("<p><br /><center><img src=\"img/oftp-relaying.png\" align='center' border='0' hspace='10' vspace='10'/></center>", false, false), ctxi);
            

            
            // Starts the outbound section, which describes sending through a routing partner.
            PrintElement.WriteOutput(new PrintElement("<h2>Sending an Outbound Transmission Through a Routing Partner (Agent A)</h2>", false, false), ctxi);
            

            
            PrintElement.WriteOutput(new PrintElement("</p>", false, false), ctxi);
            

            
            PrintElement.WriteOutput(new PrintElement("<p>You will need to configure both the routing partner (Agent B) and the destination partner (Agent C) as separate OFTP ports in MelmeTro Connect. The network connection settings for the routing partner will be used when establishing the connection for transfer, while the certificates that are configured for the destination partner will be used for the signing and encryption of the transmission. Begin by configuring the routing partner as a new OFTP port in MelmeTro Connect. If this entity is used only as a routing partner, it will only be necessary to configure the Host Configuration for this partner, since the other security options will come from the profile of the entity that will act as the destination partner.</p>", false, false), ctxi);
            

            
            PrintElement.WriteOutput(new PrintElement("<p>Once the partner that will act as the routing partner is defined, create a profile for the destination partner. In the Routing Partner menu, select the Port Id of the previously configured routing partner profile. When data is sent to the destination partner, the connection will be established through the selected routing partner.</p>", false, false), ctxi);
            

            
            PrintElement.WriteOutput(new PrintElement("<p>", false, false), ctxi);
            

            
            // Starts the inbound section, which describes forwarding a received transmission to
            // its destination partner.
            PrintElement.WriteOutput(new PrintElement("<h2>Routing an Incoming Tranmission to a Destination Partner (Agent B)</h2>", false, false), ctxi);
            

            
            PrintElement.WriteOutput(new PrintElement("</p>", false, false), ctxi);
            

            
            // This is a verbatim string, so its line breaks reach the HTML unchanged, and browsers
            // render them as spaces.
            PrintElement.WriteOutput(new PrintElement(@"<p> 
The application also has the capacity to route incoming connections. To route incoming traffic, both the originating partner (Agent A) and the destination partner (Agent C) must be configured as OFTP ports in MelmeTro Connect. When a transmission is sent to MelmeTro Connect and the destination Id (SFID) matches a defined partner relationship, the application will automatically route the message forward to the destination partner. 
</p>", false, false), ctxi);


             // Closes the content divs, the frame div and the outer table cell, row and table
             // opened by the first fragment, and adds spacer tables. The highlighter and help
             // scripts are loaded after the content, so they run once the markup above them
             // exists.
             PrintElement.WriteOutput(new PrintElement(@"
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


            // These two marker fragments come last, after the scripts, and add no visible text to
            // the page.
            PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);

            PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
          
          
          }
          
          
          /// <summary>
          /// Returns this page itself, so keyword lookup through IKeywordResolver resolves to this
          /// instance with no separate root object.
          /// </summary>
          public HelpPageBase GetRootKeyWord() { return this; }
          /// <summary>
          /// Hands this page and the given context to HelpPageBase.ApplyContext instead of calling
          /// Exec here.
          /// </summary>
          public void ExecRSB(ScriptContext ctxi) { HelpPageBase.ApplyContext(this, ctxi); }
    
    }


  
}
