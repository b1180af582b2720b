/*
 * Renders the fixed HTML help page for the dbEndTransaction operation, which commits or rolls back
 * a transaction. Exec may add an X-Frame-Options header, then writes literal PrintElement
 * fragments to the context in a set order. The order runs from the layout opening and title,
 * through the description and the required and optional parameter lists, to the closing layout
 * with scripts. The content never depends on the context.
 */
using MelmeTro;
using MelmeTro.help.mft;
using QuadeRix;

namespace MelmeTro.help.mft {
    /// <summary>
    /// Resource class.
    /// </summary>
    sealed class pg_op_dbendtransaction_rst : HelpPageBase, IKeywordResolver
    {
      
          /// <summary>
          /// Supplies three nulls and "*" to the base constructor, with no extra initialisation.
          /// </summary>
          public pg_op_dbendtransaction_rst() : base(null,null,null,"*") {
          }

          /// <summary>
          /// The header step runs before any markup, and the fragments then follow in statement
          /// order.
          /// </summary>
          protected internal override void Exec(ScriptContext ctxi)
          {
            // If no wrapper is returned, the header is skipped and rendering carries on.
            IFileAccessor ao =  ContextFactory.CreateWrapper();


            // The header is set only for a non-null wrapper whose context format validity depth is
            // at most 1.
            if(ao != null && ctxi.Format.Validity.Depth() <= 1){
              IDirectoryWriter rs = ao.CreateResponse();
              // SAMEORIGIN limits framing of this page to same-origin pages.
              rs.SetHeader("X-Frame-Options","SAMEORIGIN");

            }


          // Starts the shell and the title. The elements opened here are closed only by the
          // fragment after the parameter lists.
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
            <h1>dbEndTransaction</h1>




", false, false), ctxi);


            PrintElement.WriteOutput(new PrintElement("<p>Commit or rollback the transaction.</p>", false, false), ctxi);


            PrintElement.WriteOutput(new PrintElement("<p>          ", false, false), ctxi);


            PrintElement.WriteOutput(new PrintElement("<h2>Required Parameters</h2>", false, false), ctxi);


            // Each required parameter is one list item within a single verbatim string.
            PrintElement.WriteOutput(new PrintElement(@"
          <ul><li><b>conn</b>: The connection string or database URL.
      </li><li><b>user</b>: The database username.
      </li><li><b>password</b>: The database password.
      </li></ul>
          ", false, false), ctxi);


            PrintElement.WriteOutput(new PrintElement("<h2>Optional Parameters</h2>", false, false), ctxi);


            // The commit and rollback choices for transactionaction are listed as text only, and
            // nothing here validates them.
            PrintElement.WriteOutput(new PrintElement(@"
          <ul><li><b>driver</b>: The JDBC driver class name. By default the Microsoft driver class name is used.
      </li><li><b>transactionid</b>: The Id of the transaction.
      </li><li><b>transactionaction</b>: The action of the transaction.
   
              The allowed values are 'commit, rollback'.
      </li></ul> </p>", false, false), ctxi);


             // Closes the layout opened at the start and loads the scripts last, after the content
             // above them.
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


            // These final markers add no visible content to the page.
            PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);

            PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);


          }


          /// <summary>
          /// This page is its own root keyword.
          /// </summary>
          public HelpPageBase GetRootKeyWord() { return this; }
          /// <summary>
          /// Passes this page and the context to HelpPageBase.ApplyContext.
          /// </summary>
          public void ExecRSB(ScriptContext ctxi) { HelpPageBase.ApplyContext(this, ctxi); }
    
    
    }
    


  
}
