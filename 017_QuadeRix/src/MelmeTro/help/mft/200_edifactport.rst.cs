/*
 * Renders the Port Configuration help page, which explains the two translation directions of the
 * EDIFACT port. Exec first decides whether to add an X-Frame-Options header. It then streams fixed
 * HTML through PrintElement.WriteOutput in a set order: the stylesheet links and opened layout
 * with the heading, then the body text with the layout closing and script includes, then two
 * marker strings. GetRootKeyWord and ExecRSB let the framework treat the page as its own root
 * keyword and hand it a script context.
 */
using System;
using System.Web;
using System.Configuration;
using System.Security.Cryptography;
using System.Net.Mail;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Management.Automation;
using System.Management.Automation.Runspaces;


using QuadeRix;
namespace MelmeTro.help.mft
{
  /// <summary>
  /// The class has no fields, so every Exec call writes the same markup; only the header step
  /// depends on the current context.
  /// </summary>
  sealed class pg_edifactport_rst : QuadeRix.HelpPageBase,QuadeRix.IKeywordResolver
  {
    /// <summary>
    /// The base constructor gets three null strings and "*"; Exec passes ctxi unchanged to each
    /// WriteOutput call.
    /// </summary>
    public pg_edifactport_rst () : base (( string) null,( string) null,( string) null, "*") {}protected internal override void Exec( QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.IFileAccessor response31 = QuadeRix.ContextFactory.CreateWrapper();
      // Assigned only inside the branch below and used nowhere else, so it is never read
      // unassigned.
      QuadeRix.IDirectoryWriter httpHeaders31 ;
      // The header is applied only when a current context exists and Validity.Depth() is at most 1. In
      // every other case the page renders with no X-Frame-Options header at all.
      bool t1 =  (response31 == null) || (  ( (ctxi).Format.Validity.Depth() > (( int) (1)))  );
      // Because || short-circuits, ctxi.Format is read only when a wrapper exists, and then ctxi
      // must be non-null or Exec throws before any output. SAMEORIGIN tells browsers to allow this
      // page in a frame only on a page of the same origin.
      if ( t1 == false) {httpHeaders31 = response31.CreateResponse();
            httpHeaders31.SetHeader("X-Frame-Options","SAMEORIGIN");}
            // First chunk: the stylesheet hrefs are relative and resolve against this page's URL,
            // and the layout table is opened down to the content div and the h1. The sizer div in
            // the left column is written empty.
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
            <h1> Port Configuration</h1>




", false, false),  (ctxi) );
       // Second chunk: body text, then closing tags for every element the first chunk opened, so
       // the two chunks must change together. Scripts without async or defer run in document
       // order, which puts shCore.js ahead of the brush files.
       QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<p>The EDIFACT port is capable of generating EDIFACT files from XML or generating XML from EDIFACT files.  
</p>

<p>
<h2>XML to EDIFACT</h2>
</p>

<p>When generating EDIFACT files, you must select the Translation Type to be ""XML to EDIFACT"".  When generating EDIFACT files, the application will read all of the header information for the Interchange, Functional Group, and Message sections from the settings configured in the Settings page for this port.  These settings include the sender identifier and code qualifier, receiver identifier and code qualifier, etc.</p>

<p>Once you have configured the port with the settings from your trading partner agreement, click the Send tab and select Create Test Files from the More menu.  The application will create test XML files for an Invoice, Purchase Order, Purchase Order Acknowledgement, and Shipping Notice.  These files provide example data of what the XML should look like for the port to generate an EDIFACT document.  You can also then select the documents and then click Send to see the generated EDIFACT documents.
</p>

<p>
<h2>EDIFACT to XML</h2>
</p>

<p>When generating XML, you must select the Translation Type to be ""EDIFACT to XML"".  The application will only process EDIFACT files when this option is selected.  You will need to set the settings for the trading partner agreement on this page for the application to validate the information in EDIFACT documents during processing.  XML files will be generated into the Receive folder for this port.</p>

<p>Click the Send tab and select Create Test Files in the More menu to create test EDIFACT files for several EDIFACT documents.  You can select these documents and click Send to see the generated XML.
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
        // The two marker strings come last, after the scripts and the closed layout, with nothing
        // written between them.
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<! -- BEGIN CONTENT -->", false, false),  (ctxi) );
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<! -- END CONTENT -->", false, false),  (ctxi) );
    }
    /// <summary>
    /// Returns the instance itself; the cast is an upcast and cannot fail.
    /// </summary>
    public QuadeRix.HelpPageBase GetRootKeyWord()
    {
      QuadeRix.HelpPageBase t2 = (QuadeRix.HelpPageBase) (this);
      return  (t2);
    }
    /// <summary>
    /// Leaves all work to the static HelpPageBase.ApplyContext with this page and ctxi; it does not
    /// call Exec itself.
    /// </summary>
    public void ExecRSB( QuadeRix.ScriptContext ctxi ) {  QuadeRix.HelpPageBase.ApplyContext(this, ctxi);}
  }
}
