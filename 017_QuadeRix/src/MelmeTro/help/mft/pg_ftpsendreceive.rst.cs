/*
 * Renders the help page on uploading and downloading files as a fixed HTML fragment written into
 * the given ScriptContext. Exec may first add an X-Frame-Options header through a wrapper from
 * ContextFactory. It then writes the body and two marker strings, in that order. GetRootKeyWord
 * returns the page itself, and ExecRSB forwards the page with a context to
 * HelpPageBase.ApplyContext. The nested StateHolder carries one IPublicRouteSink reference; the
 * page has no other state.
 */
using QuadeRix;
using MelmeTro;

namespace MelmeTro.help.mft
{
    /// <summary>The content of pg_ftpsendreceive.rst.</summary>
    internal sealed class pg_ftpsendreceive_rst : HelpPageBase, IKeywordResolver
    {
        /// <summary>
        /// StateHolder is a class rather than a struct, so it is shared by reference and every
        /// holder of the same instance sees one Value; Value is null until it is set.
        /// </summary>
        internal sealed class StateHolder {
            internal QuadeRix.IPublicRouteSink Value;
        }
        /// <summary>Initializes a new instance of the pg_ftpsendreceive_rst class.</summary>
        public pg_ftpsendreceive_rst()
            : base(null, null, null, "*")
        {
        }

        /// <summary>Executes the page template.</summary>
        /// <param name="ctxi">The current script context.</param>
        protected internal override void Exec(ScriptContext ctxi)
        {
            // A null wrapper is allowed: the header step is then skipped, but the body below is
            // still written.
            IFileAccessor __Response = ContextFactory.CreateWrapper();
            // Short-circuit && keeps Depth() from running when there is no wrapper. With a
            // wrapper, the header is added only when Depth() returns 1 or less, so 0 or 1 adds it
            // and 2 skips it.
            bool __AddHeader = __Response != null && ctxi.Format.Validity.Depth() <= 1;
            if (__AddHeader)
            {
                IDirectoryWriter __PageHeaders = __Response.CreateResponse();
                // SAMEORIGIN limits framing of this page to pages from the same origin, and it is
                // set before any body output.
                __PageHeaders.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }

            // In this verbatim string, doubled quotes emit single quotes. The ../lib and ../../ui
            // paths are relative and depend on where the page is served from, and the in-page link
            // to another .rst page is relative in the same way.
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
            <h1> Upload and Download Files</h1>




<p>After configuring the port for your trading partner, you can begin to upload and download files securely over the Internet.  The Receive tab lists the files that have been downloaded. The Send tab lists those files that are available to upload to each partner. 
</p>

<p>
<h2>View Downloaded Files</h2>
</p>

<p>On the Receive tab, you can view any files that have been downloaded from this server. Any logs that are recorded for the transmission will be linked to the entry created for the file. You can expand the entry to display a list of the available logs for each transmission. </p>

<p>
<h2>Upload and View Outgoing Files</h2>
</p>

<p>The Send tab allows you to select and upload files to your trading partners. You can use the administration console to upload files or place outgoing files into the highlighted folder. </p>

<p>This folder is determined automatically when the trading partner profile is first created, but the location of this folder is configurable in the paid version of the application in the Partners/Ports->Advanced section of the application. </p>

<p>After you have configured and successfully uploaded files to the FTP server through the administration console, you can configure the <a href=""pg_scppartner.rst"">Partner Setup</a> so that outgoing files are uploaded automatically to this trading partner. 
</p>

<p>When you first configure a new trading partner profile, you can use this selection to test uploads to the FTP server to make sure that your profile is configured  correctly and a connection can be established:
<ol><li>Click the Create Test Files button to create a series of test files to be uploaded to the server.</li><li>Click the checkbox beside one of the newly created files</li><li>Click the Send button to upload the file.</li></ol>
				</p>

<p>           After you have sent a file to the S3 server, the status of the transmission is displayed above the table. If the transmission was successful,
           the status will be displayed in green. Otherwise, you will see an error message in red containing the details of the transmission. 
           The table will also be updated
           to include log files for the transmission.</p>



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
            // The markers are written after the body, so they follow the closing script tags
            // directly.
            PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
            PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
        }

        /// <summary>Returns instance of a class</summary>
        /// <returns>Returns an instance of a class that implements the page template</returns>
        public HelpPageBase GetRootKeyWord()
        {
            // The resolver's root is the page object itself, so each call returns the same
            // instance.
            HelpPageBase NodeInstance = this;
            return NodeInstance;
        }

        /// <summary>Executes the page template with the supplied context.</summary>
        /// <param name="ctxi">The current script context.</param>
        public void ExecRSB(ScriptContext ctxi)
        {
            // All work is delegated to the static ApplyContext; this method writes nothing to ctxi
            // itself.
            HelpPageBase.ApplyContext(this, ctxi);
        }
    }
}
