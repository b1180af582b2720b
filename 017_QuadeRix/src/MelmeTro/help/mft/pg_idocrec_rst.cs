/*
 * Renders one fixed help page, on receiving IDoc files into a port, by writing a block of HTML to
 * the script context. Exec decides whether to add a header that limits framing, then writes the
 * page markup, then two trailing marker strings, in that order. GetRootKeyWord and ExecRSB serve
 * the keyword-resolver side: the page resolves to itself, and ExecRSB passes the same instance and
 * the context to the base class. The class declares no instance fields, so repeated runs share no
 * state of their own.
 */
namespace MelmeTro.help.mft
{
   using System;
   using QuadeRix;
   
   /// <summary>
   /// Source file for page "Receiving IDocs from SAP".
   /// </summary>
   internal sealed class pg_idocrec_rst :
            QuadeRix.HelpPageBase,
            QuadeRix.IKeywordResolver
   {
      /// <summary>
      /// Auto layout lets the runtime order and pad fields freely, so the struct's memory shape
      /// must not be relied on for interop or raw byte reads; a default value has Flags equal to 0.
      /// </summary>
      [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)] internal struct PortToken {
         internal uint Flags;
      } 

      /// <summary>
      /// Every value passed to the base constructor is a constant, so all instances start out
      /// configured identically.
      /// </summary>
      public pg_idocrec_rst ()
         : base (null, null, null, "*")
      {
         
      }


      /// <summary>
      /// Produces its result only as output written through PrintElement.WriteOutput into ctxi;
      /// nothing is returned.
      /// </summary>
      protected internal override void Exec(ScriptContext ctxi)
      {
         IFileAccessor cnttx = ContextFactory.CreateWrapper();
         // The header is added only when a wrapper was obtained and the Validity depth is 0 or 1;
         // at depth 2, or when CreateWrapper yields null, the markup is still written without it.
         if (cnttx != null &&
            ctxi.Format.Validity.Depth () <= 1)
         {
            IDirectoryWriter response = cnttx.CreateResponse();
            // SAMEORIGIN tells browsers to show the page in a frame only when the framing page has
            // the same origin; it is set before any markup because HTTP headers precede the body.
            response.SetHeader("X-Frame-Options", "SAMEORIGIN");
         }
         // Verbatim string: a doubled quote is emitted as one, so href=""../lib/tree.css"" reaches
         // the browser as href="../lib/tree.css". Styles, scripts and img/ pictures use relative
         // paths resolved against the page's own URL. The scripts come last, so the layout
         // elements above them already exist when they run.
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
            <h1> Receiving IDocs from SAP</h1>





<p>Once you have configured the IDoc port to connect to your SAP system, you can begin receiving IDoc files from SAP.  The IDoc port can receive files formatted in raw IDoc or XML IDoc. </p>

<p>To receive files from SAP, create an RFC destination for MelmeTro Connect. You can then select the Enable IDoc Receiver option on the Settings page for your port and enter the 
program Id that you registered in your SAP system for MelmeTro Connect.</p>

<p></p>

<p>
<h2>Test Receiving an IDoc from SAP</h2>
</p>

<p>
This example will describe the steps to configure your SAP system to send a MATMAS IDoc to MelmeTro Connect.

<ol><li>Define a logical system: First, go to transaction SALE.  Next go to Basic Settings -> Logical Systems -> Define Logical System.  Create a new entry with a valid name (e.g., MELMETRO) and description.
</li><li>Create an RFC destination: Open transaction code SM59.  Click the create button and fill in the fields for the RFC destination described below.  

<p /><center><table class='table'><tr style='display: none;'><td /><td /></tr><tr><td style=""white-space:nowrap""><b>RFC Destination:</b></td><td> A unique name for the new destination (for example, MELMETRO_DEST).</td></tr><tr><td style=""white-space:nowrap""><b>Connection Type:</b></td><td> 'T' for TCP/IP.</td></tr><tr><td style=""white-space:nowrap""><b>Description:</b></td><td> A description for the destination.</td></tr><tr><td style=""white-space:nowrap""><b>Program Id:</b></td><td> A unique name that will be set in MelmeTro Connect to identify the destination.</td></tr><tr><td style=""white-space:nowrap""><b>Activation Type:</b></td><td> Select Registered Server Program.</td></tr></table></center><p />


<p><br /><center><img src=""img/sap-rec-dest.png"" height=778 width=762/></center></p>

<p>Once you've saved the settings, you can test the connection to see if you can successfully connect to MelmeTro Connect.
</p>
</li><li>Create a processing port: Go to transaction code WE21.  Create a new Transactional RFC port with a unique name and the same destination you created in step 2.

<p><br /><center><img src=""img/sap-rec-port.png"" height=457 width=879/></center>
</p>
</li><li>Create a partner profile: Open transaction WE20.  Create a partner profile for the logical system that was added in step 1.  Next add an outbound parameter for the MATMAS document.  The message type should be MATMAS. In the Outbound Options section, the receiver port should be the same as the port configured in step 3, the output mode should be set to ""Transfer IDoc Immed."", and the IDoc basic type should be set to MATMAS05. 

<p><br /><center><img src=""img/sap-rec-param.png"" height=692 width=743/></center></p>

<p></p>
</li><li>Send a test IDoc: Use transaction BD10 to send a test IDoc to MelmeTro Connect for a specified material number.  You will need to configure the Message Type and Logical System before sending the message. You can use transaction BD87 to monitor outgoing messages and process them again if necessary.</li></ol>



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
  





", false, false), ctxi);
         // These two markers are written after the page body and next to each other, with no
         // content between them.
         PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
         PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
      }

      /// <summary>
      /// Returns this same instance, so resolving a keyword on this page never leads to another
      /// page object.
      /// </summary>
      public QuadeRix.HelpPageBase GetRootKeyWord ()
      {
         return this;
      }

      public void ExecRSB (QuadeRix.ScriptContext ctxi)
      {
         // Hands this page and the context to the shared base routine; unlike Exec, nothing is
         // written here directly.
         QuadeRix.HelpPageBase.ApplyContext (this, ctxi);
      }
   }
}
