/*
 * Renders a fixed help page on sending IDoc files from a port, covering control record settings
 * and a partner profile test. On each Exec call the page may first add a header limiting framing,
 * then writes one large HTML block and two marker strings to the script context. GetRootKeyWord
 * returns the page itself, and ExecRSB hands the page to the base class with the context.
 */
namespace MelmeTro.help.mft
{
   using QuadeRix;
   
   /// <summary>
   /// Source file for page "Sending IDocs to SAP".
   /// </summary>
   internal sealed class pg_idocsend_rst :
            QuadeRix.HelpPageBase,
            QuadeRix.IKeywordResolver
   {

      /// <summary>
      /// Takes no input; the base constructor always receives the same three nulls and "*", so
      /// every instance is alike.
      /// </summary>
      public pg_idocsend_rst ()
         : base (null, null, null, "*")
      {
         
      }


      /// <summary>
      /// All output goes through PrintElement.WriteOutput into ctxi, in a fixed order: optional
      /// header, page body, then the two markers.
      /// </summary>
      protected internal override void Exec(ScriptContext ctxi)
      {
         IFileAccessor cnttx = ContextFactory.CreateWrapper();
         // Both conditions must hold: a null wrapper or a Validity depth of 2 or more skips the
         // header, while depths 0 and 1 get it.
         if (cnttx != null &&
            ctxi.Format.Validity.Depth () <= 1)
         {
            IDirectoryWriter response = cnttx.CreateResponse();
            // Limits framing to same-origin pages; it must be set before the body is written,
            // since HTTP sends headers first.
            response.SetHeader("X-Frame-Options", "SAMEORIGIN");
         }
         // In this verbatim string, ""Customer"" is written out as "Customer", and every other
         // doubled quote becomes a single one. Image paths under img/ and the ../lib stylesheets
         // and scripts are relative, so they only load when the page is served from its usual
         // folder.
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
            <h1> Sending IDocs to SAP</h1>




<p>Once you have configured the IDoc port to connect to your SAP system, you can begin sending IDoc files to SAP.  The IDoc port can send files formatted in raw IDoc or XML IDoc. </p>

<p>You can configure the port to automatically insert control record information into the IDoc being sent to SAP such as the DOCREL, SNDPOR, SNDPRT, etc.  This makes it easier to process outgoing IDocs to the configured system.  These settings can be configured in the section Control Record Information of the Port Settings page.</p>

<p>Before sending an IDoc to your SAP system, you need to make sure that you have properly configured a correct partner profile in SAP.  If no partner profile in SAP matches the control record information in the IDoc you are sending, the data will not be processed by your SAP system.  You can read more information about setting up a partner profile in the testing section below.</p>

<p>You can use transaction code WE60 to search for segment documentation for different IDoc types.
</p>

<p>
<h2>Test Sending an IDoc to SAP</h2>
</p>

<p>To test sending an IDoc to SAP, you first need to configure your SAP system to have a partner profile for MelmeTro Connect.  The following steps will show you how to do this with an ORDERS IDoc. 
<ol><li>Create a partner: Go to transaction code WE20 and define a partner profile.  You'll need to set the partner type to KU for ""Customer"" and the partner number to a valid customer number.  

<p><br /><center><img src=""img/sap-send-profiles.png"" height=734 width=806/></center></p>

<p>You then need to add an inbound parameter for the ORDERS document.  The message type for this document is ORDERS and on the Inbound Options tab, you will need to set the process code as ORDE to tell SAP how to create a sales order when the purchase order ORDERS document is received by the SAP system.</p>

<p><br /><center><img src=""img/sap-send-params.png"" height=611 width=699/></center></p>
</li><li>Assign the customer to a sales division: The customer configured in step one must be assigned to a sales organization, distribution channel, and division.  Go to transaction VOE2 to configure these settings in the EDSDC table.</li></ol>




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
         // Follows the page body, so the markers appear after the closing layout table and script
         // tags.
         PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
         PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
      }

      public QuadeRix.HelpPageBase GetRootKeyWord ()
      {
         // The page acts as its own root keyword, so callers get back the instance they asked.
         return this;
      }

      public void ExecRSB (QuadeRix.ScriptContext ctxi)
      {
         // Delegates entirely to the static base routine, passing this instance so it works on
         // this page.
         QuadeRix.HelpPageBase.ApplyContext (this, ctxi);
      }
   }
}
