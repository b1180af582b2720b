/*
 * Renders the Generating Excel help page, which describes filling Excel templates from XML with
 * scripting. Exec may first set an X-Frame-Options header, then writes output through
 * PrintElement.WriteOutput in order. First come the stylesheet links and the opened layout ending
 * at the h1, then the body text with images followed by the closing layout and script includes,
 * and finally a pair of marker strings. GetRootKeyWord returns the page itself, and ExecRSB passes
 * the page and a context to HelpPageBase.ApplyContext.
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
  /// Declares no fields; the markup it writes is fixed, and only the header step looks at the
  /// current context.
  /// </summary>
  sealed class pg_excelgenexcel_rst : QuadeRix.HelpPageBase,QuadeRix.IKeywordResolver
  {
    /// <summary>
    /// Three null strings and "*" go to the base constructor, and nothing else is initialized here.
    /// </summary>
    public pg_excelgenexcel_rst () : base (( string) null,( string) null,( string) null, "*") {}protected internal override void Exec( QuadeRix.ScriptContext ctxi)
    {
      // The wrapper is fetched before anything is written, so the header choice is settled ahead
      // of the first chunk.
      QuadeRix.IFileAccessor response31 = QuadeRix.ContextFactory.CreateWrapper();
      QuadeRix.IDirectoryWriter httpHeaders31 ;
      // Setting the header depends on two conditions: there must be a current context to build a
      // response from, and Validity.Depth() must not exceed 1. If either fails, nothing is set.
      bool t1 =  (response31 == null) || (  ( (ctxi).Format.Validity.Depth() > (( int) (1)))  );
      // With short-circuit ||, a null wrapper skips the Depth call entirely; with a wrapper,
      // ctxi.Format.Validity is dereferenced, so a null ctxi there throws before output starts.
      // SAMEORIGIN limits framing of the page to pages of the same origin.
      if ( t1 == false) {httpHeaders31 = response31.CreateResponse();
            httpHeaders31.SetHeader("X-Frame-Options","SAMEORIGIN");}
            // Opening chunk: relative stylesheet links, the layout table with an empty sizer div
            // in the left column, and the right column opened down to the content div holding the
            // h1.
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
            <h1> Generating Excel</h1>




", false, false),  (ctxi) );
       // Body chunk: the Scripting link and the img sources are relative, so they resolve beside
       // this page's URL, and the fixed height and width attributes size each screenshot before it
       // loads. The chunk then closes the layout opened by the first chunk, so both must be edited
       // together. It ends with the script tags, where shCore.js precedes the brushes and help.js
       // because scripts run in document order.
       QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<p>Excel templates use <a href=""pg_scripting.rst"">Scripting</a> to parse the XML documents placed in the Send folder for the port and generate the new Excel sheet.  Let's look at a simple example of how this works.</p>

<p>In the screenshot below, you will notice that the comments contain some scripting to parse values from the XML document.</p>

<p><br /><center><img src=""img/excel-sample-template.png"" height=141 width=681/></center></p>

<p>You can see that the comments look for two fields in the XML document being parsed, the purchase order number and date.  </p>

<p>When the port processes an XML purchase order file, it will generate a new Excel file based on this template, by executing the XML op first to retrieve the values, then filling in the Excel template with the values retrieved by that op.  Here is a sample of what would be generated in the above example:</p>

<p><br /><center><img src=""img/excel-sample-data.png"" height=80 width=681/></center></p>

<p>This is a simple example, but shows how templates work.  Let's take a look at a more complex example which has more formatting as well as more data and line item information.  </p>

<p>The next example shows a full purchase order with line item information.  Line items are parsed into array attributes which can be iterated through and inserted as new rows into the file when generating the Excel sheet from the template.  In this example, the XML-parsing logic has been moved to a script called ParseXML.rsb, as it moves some of the complexity of parsing the XML out of the Excel template to simplify the template itself.  Note that the parsing could be done inside the Excel sheet as well.</p>

<p>A sample Purchase Order template may look something like this:</p>

<p><br /><center><img src=""img/excel-po-template.png"" height=543 width=709/></center></p>

<p>The generated Excel file would look like this:</p>

<p><br /><center><img src=""img/excel-po.png"" height=543 width=709/></center></p>

<p>In this example, you can see that formatting is preserved from the template to the generated Excel file.  You can also see that some of the cells which contain formulas are preserved and evaluated in the resulting file.  The example also illustrates the use of formatters to style the date values and provide default values for cells that may not contain values in the original XML document. 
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
        // The marker strings are written after everything else, back to back.
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<! -- BEGIN CONTENT -->", false, false),  (ctxi) );
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<! -- END CONTENT -->", false, false),  (ctxi) );
    }
    /// <summary>
    /// The page is its own root keyword; the cast to the base class always succeeds.
    /// </summary>
    public QuadeRix.HelpPageBase GetRootKeyWord()
    {
      QuadeRix.HelpPageBase t2 = (QuadeRix.HelpPageBase) (this);
      return  (t2);
    }
    /// <summary>
    /// Only forwards to the static ApplyContext; it does not render by itself.
    /// </summary>
    public void ExecRSB( QuadeRix.ScriptContext ctxi ) {  QuadeRix.HelpPageBase.ApplyContext(this, ctxi);}
  }
}
