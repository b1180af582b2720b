/*
 * Renders the fixed HTML help page for the dbCall operation, which runs a stored procedure. The
 * page documents the required connection and procedure parameters, a longer list of optional
 * parameters, and the output attributes it produces. Exec may add an X-Frame-Options header, then
 * writes literal fragments to the context in a set order: the layout opening with the title, the
 * description, the three lists, and the closing layout with scripts. No value from the context
 * appears in the page.
 */
using MelmeTro;
using MelmeTro.help.mft;
using QuadeRix;

namespace MelmeTro.help.mft {
    /// <summary>
    /// Resource class.
    /// </summary>
    sealed class pg_op_dbcall_rst : HelpPageBase, IKeywordResolver
    {
      
          /// <summary>
          /// Sends three nulls and "*" to HelpPageBase, and the constructor adds nothing else.
          /// </summary>
          public pg_op_dbcall_rst() : base(null,null,null,"*") {
          }

          /// <summary>
          /// Produces the page by writing its fragments one after another, so the statement order
          /// is the page order. The header decision comes before any content is written.
          /// </summary>
          protected internal override void Exec(ScriptContext ctxi)
          {
            // A null result only skips the header, and the rest of Exec still runs.
            IFileAccessor ao =  ContextFactory.CreateWrapper();
            

            // Both conditions must hold for the header: a non-null wrapper, and a format validity
            // depth no greater than 1.
            if(ao != null && ctxi.Format.Validity.Depth() <= 1){
              IDirectoryWriter rs = ao.CreateResponse(); 
              // SAMEORIGIN restricts framing of this page to pages from the same origin.
              rs.SetHeader("X-Frame-Options","SAMEORIGIN");

            }
            
            
          // Opens the page shell and the title. The layout table, cells and divs started here stay
          // open until the closing fragment.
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
            <h1>dbCall</h1>




", false, false), ctxi);

            
            PrintElement.WriteOutput(new PrintElement("<p>Executes a stored procedure in the database.</p>", false, false), ctxi);
            

            
            PrintElement.WriteOutput(new PrintElement("<p>          ", false, false), ctxi);
            

            
            PrintElement.WriteOutput(new PrintElement("<h2>Required Parameters</h2>", false, false), ctxi);
            

            
            // Allowed values and defaults, such as OLEDB for api, appear only as text here, and
            // this class enforces none of them.
            PrintElement.WriteOutput(new PrintElement(@"
          <ul><li><b>conn</b>: The connection string or database URL.
      </li><li><b>user</b>: The database username.
      </li><li><b>password</b>: The database password.
      </li><li><b>api</b>: The API to use for communicating with the database.
             
		          The allowed values are 'OLEDB, ODBC'.
        The default value is 'OLEDB'.
      </li><li><b>sp</b>: The name of the stored procedure.
      </li></ul>
          ", false, false), ctxi);
            

            
            PrintElement.WriteOutput(new PrintElement("<h2>Optional Parameters</h2>", false, false), ctxi);
            

            
            // Names ending in ":*" stand for a family of parameters rather than one fixed name.
            // The maxrows entry documents -1 as returning every row, and fromrow documents 0 as
            // skipping none.
            PrintElement.WriteOutput(new PrintElement(@"
          <ul><li><b>driver</b>: The JDBC driver class name. By default the Microsoft driver class name is used.
      </li><li><b>dynamic</b>: The type of stored procedure. True if this is a dynamic stored procedure.
        The default value is 'false'.
      </li><li><b>inparam:*</b>: Stored procedure input parameters with a value other than null.
      </li><li><b>outparams</b>: Enter stored procedure output parameters, separated by commas.
      </li><li><b>paramtype:*</b>: The data type of a specified data column.
      </li><li><b>paramsize:*</b>: The data type of a specified data column.
      </li><li><b>nullparams</b>: Enter stored procedure parameters with a null value, separated by commas.
      </li><li><b>pushreturn</b>: Stored procedures can have output parameters and return values which are pushed at the end. You can choose not to see this output.
   
              The allowed values are 'TRUE, FALSE'.
        The default value is 'TRUE'.
      </li><li><b>fromrow</b>: Number of rows to skip from start.
        The default value is '0'.
      </li><li><b>maxrows</b>: Maximum number of rows to return from the database. Set to -1 to get all results.
        The default value is '-1'.
      </li></ul>
    ", false, false), ctxi);
            

            
            // Starts the output attributes section, which lists the attributes the operation
            // produces.
            PrintElement.WriteOutput(new PrintElement("<h2>Output Attributes</h2>", false, false), ctxi);
            

            
            // This fragment also writes the closing paragraph tag for the paragraph opened before
            // the Required Parameters heading.
            PrintElement.WriteOutput(new PrintElement(@"
    <ul><li><b>db:*</b>: Output varies based upon the stored procedure.
  </li><li><b>sp:isresultitem</b>: Output was the result of a return value from the procedure or function.
    </li></ul> </p>", false, false), ctxi);


             // Ends the content and layout elements opened by the first fragment, then loads the
             // scripts after the content so they run once the markup above them exists.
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


            // These trailing markers follow the scripts and contribute no visible content.
            PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);

            PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
          
          
          }
          
          
          /// <summary>
          /// Resolves the root keyword to this very page instance.
          /// </summary>
          public HelpPageBase GetRootKeyWord() { return this; }
          /// <summary>
          /// Forwards to HelpPageBase.ApplyContext, passing this page and the context unchanged.
          /// </summary>
          public void ExecRSB(ScriptContext ctxi) { HelpPageBase.ApplyContext(this, ctxi); }
    
    }


  
}
