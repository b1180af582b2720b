/*
 * Renders the Acknowledgements help page, which describes the two kinds of EDIFACT CONTRL
 * acknowledgement. Exec can set an X-Frame-Options header and then writes fixed HTML through
 * PrintElement.WriteOutput in three steps: the head links and layout opening with the title, the
 * body text with the layout closing and scripts, and a pair of marker strings. GetRootKeyWord and
 * ExecRSB expose the page to the keyword and script-context handling of HelpPageBase.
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
  /// No fields: every render produces identical markup, and the only context-dependent step is the
  /// header.
  /// </summary>
  sealed class pg_edifactacks_rst : QuadeRix.HelpPageBase,QuadeRix.IKeywordResolver
  {
    /// <summary>
    /// The base gets three nulls and "*"; ctxi is handed unchanged to every WriteOutput call in
    /// Exec.
    /// </summary>
    public pg_edifactacks_rst () : base (( string) null,( string) null,( string) null, "*") {}protected internal override void Exec( QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.IFileAccessor response31 = QuadeRix.ContextFactory.CreateWrapper();
      QuadeRix.IDirectoryWriter httpHeaders31 ;
      // No header is set when there is no current context, because CreateResponse needs one. It is
      // also skipped when Validity.Depth() returns more than 1.
      bool t1 =  (response31 == null) || (  ( (ctxi).Format.Validity.Depth() > (( int) (1)))  );
      // The || stops at a null wrapper, so Validity.Depth() runs only when a wrapper exists, and
      // ctxi must then be non-null. SAMEORIGIN allows framing only by pages of the same origin.
      if ( t1 == false) {httpHeaders31 = response31.CreateResponse();
            httpHeaders31.SetHeader("X-Frame-Options","SAMEORIGIN");}
            // Opens the layout and leaves it open; the body chunk that follows is what closes it.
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
            <h1> Acknowledgements</h1>




", false, false),  (ctxi) );
       // Holds the text, the closing tags for the first chunk and the scripts, with shCore.js
       // listed before the brushes because scripts run in the order written.
       QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<p>Acknowledgements can be automatically generated and processed by the application. There are two commonly requested types of acknowledgements that are used in EDIFACT communications.  Both of the acknowledgements types below are an EDIFACT CONTRL message.  


<h2>Interchange Acknowledgements</h2>
</p>

<p>This is an indication that an interchange has taken place between the two parties (though not necessarily that any individual message has been exchanged) and is generated automatically in response to a request in the interchange.</p>

<p>
<h2>Functional Acknowledgements</h2>
</p>

<p>Functional acknowledgements are an indication that an individual message such as an Invoice or PO has been accepted. These are generated in response to a bidirectional agreement by both parties. 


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
        // Written last, after the scripts.
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<! -- BEGIN CONTENT -->", false, false),  (ctxi) );
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<! -- END CONTENT -->", false, false),  (ctxi) );
    }
    /// <summary>
    /// Returns this; the upcast cannot fail.
    /// </summary>
    public QuadeRix.HelpPageBase GetRootKeyWord()
    {
      QuadeRix.HelpPageBase t2 = (QuadeRix.HelpPageBase) (this);
      return  (t2);
    }
    /// <summary>
    /// Delegates wholly to the static ApplyContext.
    /// </summary>
    public void ExecRSB( QuadeRix.ScriptContext ctxi ) {  QuadeRix.HelpPageBase.ApplyContext(this, ctxi);}
  }
}
