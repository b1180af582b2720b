/*
 * Renders the fixed HTML help page for the dbListColumns operation, which lists the columns of a
 * table or view. Exec may add an X-Frame-Options header, then writes literal PrintElement
 * fragments to the context in a set order. The order runs from the layout opening and title,
 * through the description, the required and optional parameters and the output attributes, to the
 * closing layout with scripts. The output does not depend on context values.
 */
using MelmeTro;
using MelmeTro.help.mft;
using QuadeRix;

namespace MelmeTro.help.mft {
    /// <summary>
    /// Resource class.
    /// </summary>
    sealed class pg_op_dblistcolumns_rst : HelpPageBase, IKeywordResolver
    {
      
          /// <summary>
          /// Hands three nulls and "*" to HelpPageBase and holds no state of its own.
          /// </summary>
          public pg_op_dblistcolumns_rst() : base(null,null,null,"*") {
          }

          /// <summary>
          /// Writes the header first when allowed, then each fragment in the order the statements
          /// appear.
          /// </summary>
          protected internal override void Exec(ScriptContext ctxi)
          {
            // A null wrapper only skips the header, and the page is still rendered.
            IFileAccessor ao =  ContextFactory.CreateWrapper();
            

            // Adds the header only when the wrapper is non-null and the format validity depth is 1
            // or less.
            if(ao != null && ctxi.Format.Validity.Depth() <= 1){
              IDirectoryWriter rs = ao.CreateResponse(); 
              // SAMEORIGIN blocks framing of this page by pages from other origins.
              rs.SetHeader("X-Frame-Options","SAMEORIGIN");

            }
            
            
          // Opens the stylesheets, the layout table and the content divs, then the title. The
          // fragment written after the output attributes closes them.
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
            <h1>dbListColumns</h1>




", false, false), ctxi);

            
            PrintElement.WriteOutput(new PrintElement("<p>Lists the columns of a table or view.</p>", false, false), ctxi);
            

            
            PrintElement.WriteOutput(new PrintElement("<p>          ", false, false), ctxi);
            

            
            PrintElement.WriteOutput(new PrintElement("<h2>Required Parameters</h2>", false, false), ctxi);
            

            
            // Lists the four required parameters: conn, user, password and table.
            PrintElement.WriteOutput(new PrintElement(@"
          <ul><li><b>conn</b>: The connection string or database URL.
      </li><li><b>user</b>: The database username.
      </li><li><b>password</b>: The database password.
      </li><li><b>table</b>: Table (or view) to delete the record from.
      </li></ul>
          ", false, false), ctxi);
            

            
            PrintElement.WriteOutput(new PrintElement("<h2>Optional Parameters</h2>", false, false), ctxi);
            

            
            // Driver is the only optional parameter documented for this operation.
            PrintElement.WriteOutput(new PrintElement(@"
          <ul><li><b>driver</b>: The JDBC driver class name. By default the Microsoft driver class name is used.
      </li></ul>
    ", false, false), ctxi);
            

            
            PrintElement.WriteOutput(new PrintElement("<h2>Output Attributes</h2>", false, false), ctxi);
            

            
            // Each attribute named here, db:columnname and db:datatype, is written as text only.
            // This fragment also closes the paragraph opened before the parameter headings.
            PrintElement.WriteOutput(new PrintElement(@"
    <ul><li><b>db:columnname</b>: The name of the column.
  </li><li><b>db:datatype</b>: The data type of the column.
    </li></ul> </p>", false, false), ctxi);


             // Ends the layout elements opened by the first fragment and loads the scripts after
             // the content.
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


            // These markers come after the scripts and add no visible content.
            PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);

            PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
          
          
          }
          
          
          /// <summary>
          /// Returns this instance as the resolver's root keyword.
          /// </summary>
          public HelpPageBase GetRootKeyWord() { return this; }
          /// <summary>
          /// Delegates to HelpPageBase.ApplyContext with this page and the context.
          /// </summary>
          public void ExecRSB(ScriptContext ctxi) { HelpPageBase.ApplyContext(this, ctxi); }
    
    }


  
}
