/*
 * Renders a fixed help page on viewing downloaded files and uploading outgoing ones, including
 * steps to create and send test files. Exec may set an X-Frame-Options header of SAMEORIGIN, which
 * browsers honour by refusing to be framed from other origins. It then writes one HTML block and
 * two marker strings to the script context, in that order. GetRootKeyWord returns the page itself,
 * and ExecRSB passes the page with the context to HelpPageBase.ApplyContext.
 */
using QuadeRix;


namespace MelmeTro.help.mft
{
    sealed class pg_sftpsendreceive_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
    {
		
          /// <summary>
          /// Passes three nulls and "*" to the base constructor; the page has no fields to
          /// initialize.
          /// </summary>
          public pg_sftpsendreceive_rst()
            : base(null,null,null,"*")
          {
          }

          /// <summary>
          /// The frame header must be set before the first WriteOutput call, because once body
          /// output starts the header can no longer be added.
          /// </summary>
          protected internal override void Exec (QuadeRix.ScriptContext ctxi)
          {
            /******** Inline script Element ********/
			QuadeRix.IFileAccessor ctxt;
			// The wrapper is a local fetched again on every Exec call, so nothing carries over
			// between renders of the same instance.
			ctxt = QuadeRix.ContextFactory.CreateWrapper();
			
			// The header is added only when a current context exists and ctxi.Format.Validity.Depth() is 1
			// or less. In every other case the body is still written.
			if (ctxt != null && ctxi.Format.Validity.Depth() <= 1) {
				QuadeRix.IDirectoryWriter httpResponse;
				
				// This point is reached only with a non-null wrapper and a depth of at most 1. For
				// example, a wrapper with depth 0 gets here, while a depth of 3 skips straight to
				// writing the body.
				httpResponse = ctxt.CreateResponse();
				httpResponse.SetHeader ("X-Frame-Options", "SAMEORIGIN");
			}
			// Doubled quotes in this verbatim string become single quotes. The relative stylesheet
			// and script paths resolve against the page URL, so they only work while the page
			// stays at the same folder depth. The ordered list near the end gives the three-step
			// test upload procedure.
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
            <h1> Upload and Download Files</h1>



	
<p>After configuring the port for your trading partner, you can begin to upload and download files securely over the Internet.
</p>

	
<p>
<h2>View Downloaded Files</h2>
</p>

<p>On the Receive tab, you can view any files that have been downloaded from this server. Any logs that are recorded for the transmission will be linked to the entry created for the file. You can expand the entry to display a list of the available logs for each transmission. </p>

	
<p>
<h2>Upload and View Outgoing Files</h2>
</p>

<p>The Send tab allows you to select and upload files to your trading partners. You can use the administration console to upload files or place outgoing files into the highlighted folder. </p>

<p>This folder is determined automatically when the trading partner port is first created, but the location of this folder is configurable in the paid version of the application in the Partners/Ports->Advanced section of the application.</p>

<p>After you have configured and successfully uploaded files to the SFTP server through the administration console, you can configure the application so that outgoing files are uploaded automatically to this trading partner. 
</p>

<p>When you first configure a new trading partner port, you can use this selection to test uploads to the SFTP server to make sure that your profile is configured  correctly and a connection can be established. To do this:
<ol><li>Click the Create Test Files button to create a series of test files to be uploaded to the server.</li><li>Click the checkbox beside one of the newly created files.</li><li>Click the Send button to upload the file.</li></ol></p>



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
			// Both markers follow the complete body, begin before end, with nothing written
			// between them.
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
          }
		

		public QuadeRix.HelpPageBase GetRootKeyWord()
		{
			// The cast widens to the base type and cannot fail, so the page is its own root
			// keyword.
			QuadeRix.HelpPageBase r = (QuadeRix.HelpPageBase)this;
			return r;
		}

		public void ExecRSB(QuadeRix.ScriptContext ctxi)
		{
		    // Passes this page and the caller's context to the static ApplyContext, and adds no
		    // behavior here.
		    QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
		}
	}

}
