/*
 * Renders a short fixed help page that explains how to create a first port. Exec may first add a
 * header limiting framing, then writes the page's HTML block and two marker strings to the script
 * context. The page resolves keywords to itself, and ExecRSB passes it and the context to the base
 * class.
 */
namespace MelmeTro.help.mft
{
   using System;
   using QuadeRix;
   
   /// <summary>
   /// Source file for page "Configuring Your First Port".
   /// </summary>
   internal sealed class pg_introports_rst :
            QuadeRix.HelpPageBase,
            QuadeRix.IKeywordResolver
   {

      /// <summary>
      /// Takes no input and always passes the same constants to the base constructor.
      /// </summary>
      public pg_introports_rst ()
         : base (null, null, null, "*")
      {
         
      }


      /// <summary>
      /// Output is written only through PrintElement.WriteOutput into ctxi, header first when it
      /// applies.
      /// </summary>
      protected internal override void Exec(ScriptContext ctxi)
      {
         IFileAccessor cnttx = ContextFactory.CreateWrapper();
         // A null wrapper or a Validity depth above 1 skips the header; the markup is written
         // either way.
         if (cnttx != null &&
            ctxi.Format.Validity.Depth () <= 1)
         {
            IDirectoryWriter response = cnttx.CreateResponse();
            // Set before the body is written, because HTTP headers go out ahead of the page
            // content.
            response.SetHeader("X-Frame-Options", "SAMEORIGIN");
         }
         // The link href=""pg_connectorintro.rst"" is emitted with single quotes and, being
         // relative, points to a page in the same folder as this one. The ../lib and ../../ui
         // paths resolve the same way, against this page's own URL.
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
            <h1> Configuring Your First Port</h1>




<p>Documents or messages are processed in MelmeTro Connect by ports.  Ports can process messages as they move into, out of, or within MelmeTro Connect.  For example, they are capable of sending messages to a trading partner, receiving messages from a trading partner, transforming data from one format to another, or pushing data into a database or ERP system.

</p>

<p>To create a port, click the cogwheel button in the list of ports and click Add Port (Partner). In the resulting dialog, enter the following information:
<ul><li><b>Port Type</b>: Select a connector for the protocol you wish to use when processing your messages.</li><li><b>Port Id</b>: Enter a unique identifier for the port.</li></ul>

After you have created the port, configure protocol-specific settings for your <a href=""pg_connectorintro.rst"">Connectors and Ports</a>.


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
         // Always written after the body, as an adjacent pair with nothing between them.
         PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
         PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
      }

      public QuadeRix.HelpPageBase GetRootKeyWord ()
      {
         // Hands back this same instance as the root keyword.
         return this;
      }

      public void ExecRSB (QuadeRix.ScriptContext ctxi)
      {
         // Gives this page and the context to the shared base routine and writes nothing itself.
         QuadeRix.HelpPageBase.ApplyContext (this, ctxi);
      }
   }
}
