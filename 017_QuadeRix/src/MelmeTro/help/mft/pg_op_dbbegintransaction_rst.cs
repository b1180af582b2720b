/*
 * Renders the fixed HTML help page for the dbBeginTransaction operation. The page lists its
 * required connection parameters and its optional driver, timeout and transaction id parameters.
 * Exec may set an X-Frame-Options header, then writes literal PrintElement fragments to the
 * context in order: the layout opening and title, a description, the two parameter lists, and the
 * closing layout with scripts. The page text never varies with the context.
 */
using MelmeTro;
using MelmeTro.help.mft;
using QuadeRix;

namespace MelmeTro.help.mft {
    /// <summary>
    /// Resource class.
    /// </summary>
    sealed class pg_op_dbbegintransaction_rst : HelpPageBase, IKeywordResolver
    {
        /// <summary>
        /// A plain holder for an id, a partner list, a payload byte array and a stream wrapper. It
        /// has no behaviour, and its four internal fields can be set directly by any code in the
        /// assembly.
        /// </summary>
        internal sealed class RequestState {
            internal int Id;
            internal ListOps Partner;
            internal byte[] Payload;
            internal QuadeRix.StreamWrapper Session;
        }
      
          /// <summary>
          /// Passes three nulls and "*" to the base class and keeps no extra state.
          /// </summary>
          public pg_op_dbbegintransaction_rst() : base(null,null,null,"*") {
          }

          /// <summary>
          /// Emits the header check first and then the fragments in statement order. Reordering the
          /// calls reorders the markup.
          /// </summary>
          protected internal override void Exec(ScriptContext ctxi)
          {
            // When the wrapper is null, the header is skipped but the page body is still written.
            IFileAccessor ao =  ContextFactory.CreateWrapper();
            

            // The header is set only when the wrapper exists and the format validity depth is 1 or
            // less.
            if(ao != null && ctxi.Format.Validity.Depth() <= 1){
              IDirectoryWriter rs = ao.CreateResponse(); 
              // With SAMEORIGIN, browsers allow this page in a frame only on a page from the same
              // origin.
              rs.SetHeader("X-Frame-Options","SAMEORIGIN");

            }
            
            
          // Opens the stylesheet links, layout table, left column and content divs. The closing
          // fragment near the end of Exec must keep matching these elements.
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
            <h1>dbBeginTransaction</h1>




", false, false), ctxi);

            
            PrintElement.WriteOutput(new PrintElement("<p>Start a the transaction.</p>", false, false), ctxi);
            

            
            PrintElement.WriteOutput(new PrintElement("<p>          ", false, false), ctxi);
            

            
            PrintElement.WriteOutput(new PrintElement("<h2>Required Parameters</h2>", false, false), ctxi);
            

            
            // Required parameters are written as one bulleted list inside a verbatim string, so
            // its indentation and line breaks pass through unchanged.
            PrintElement.WriteOutput(new PrintElement(@"
          <ul><li><b>conn</b>: The connection string or database URL.
      </li><li><b>user</b>: The database username.
      </li><li><b>password</b>: The database password.
      </li></ul>
          ", false, false), ctxi);
            

            
            PrintElement.WriteOutput(new PrintElement("<h2>Optional Parameters</h2>", false, false), ctxi);
            

            
            // The timeout entry documents that 0 disables the timeout and 60 seconds is the
            // default. This is only text, and nothing here reads or checks the value.
            PrintElement.WriteOutput(new PrintElement(@"
          <ul><li><b>driver</b>: The JDBC driver class name. By default the Microsoft driver class name is used.
      </li><li><b>transactiontimeout</b>: Timeout, in seconds, of this transaction. Zero (0) means no timeout. 
        The default value is '60'.
      </li><li><b>transactionid</b>: The Id of the transaction.
      </li></ul> </p>", false, false), ctxi);


             // Closes the content and layout elements opened at the start and then loads the
             // highlighter and help scripts after all of the page content.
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


            // These markers are written after everything else and add nothing visible to the page.
            PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);

            PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
          
          
          }
          
          
          /// <summary>
          /// The page serves as its own root keyword, so the resolver returns this same instance.
          /// </summary>
          public HelpPageBase GetRootKeyWord() { return this; }
          /// <summary>
          /// Delegates to HelpPageBase.ApplyContext with this page and the supplied context.
          /// </summary>
          public void ExecRSB(ScriptContext ctxi) { HelpPageBase.ApplyContext(this, ctxi); }
    
    }


  
}
