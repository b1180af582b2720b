/*
 * Renders a static help page on FTP partner setup by writing prebuilt HTML into the script context
 * passed to Exec. Exec first decides whether to add an X-Frame-Options header through a wrapper
 * from ContextFactory. It then writes the page body and two marker strings, in that fixed order.
 * GetRootKeyWord hands back the page object itself, and ExecRSB passes the page and a context to
 * the shared static ApplyContext instead of writing output directly. The class keeps no fields, so
 * every call works only on the context it is given.
 */
using QuadeRix;
using MelmeTro;

namespace MelmeTro.help.mft
{
    /// <summary>
    /// The class takes its rendering hook from HelpPageBase and its GetRootKeyWord and ExecRSB
    /// members from IKeywordResolver; because it is sealed, no subclass can change what Exec
    /// writes.
    /// </summary>
    internal sealed class pg_ftppartner_rst : HelpPageBase, IKeywordResolver
    {
        /// <summary>
        /// Takes no arguments and passes three nulls and "*" to the base constructor; nothing else
        /// is set up, since the page holds no state of its own.
        /// </summary>
        public pg_ftppartner_rst()
            : base(null, null, null, "*")
        {
        }

        /// <summary>
        /// Output goes only through ctxi and nothing is returned, so callers see the page only in
        /// what ctxi collects.
        /// </summary>
        protected internal override void Exec(ScriptContext ctxi)
        {
            // CreateWrapper may yield null, which the next line checks for; in that case only the
            // header step is skipped and the page body is still written.
            IFileAccessor __Response = ContextFactory.CreateWrapper();
            // The header is added only when a wrapper exists and Depth() returns 1 or less: a
            // result of 0 or 1 adds it, and 2 or more skips it. Because && short-circuits, Depth()
            // is not called at all when the wrapper is null, so a missing wrapper never reaches
            // ctxi.Format.
            var __AddHeader = __Response != null && ctxi.Format.Validity.Depth() <= 1;
            if (__AddHeader)
            {
                // The header writer comes from the wrapper that was null-checked above, so this
                // call only runs on a non-null object.
                var __PageHeaders = __Response.CreateResponse();
                // SAMEORIGIN tells browsers to show this page inside a frame only when the framing
                // page shares its origin. It is set before any body text is written, so it stays
                // ahead of WriteOutput wherever headers must precede body output.
                __PageHeaders.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // The whole page is one verbatim string in which each doubled quote becomes a single
            // quote in the output, so edits must keep the doubling. The stylesheet and script
            // links are relative (../../ui/... and ../lib/...). They resolve against this page's
            // URL and stop pointing at the right files if the page is served from another folder
            // depth.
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
            <h1> Partner Setup</h1>




<p>You can configure new trading partner profiles in the Partners section in the administration console. Click the cogwheel button on the drop-down menu where partners are listed to add or delete a trading partner. 
 Select a partner type of <b>FTP</b> to add a new FTP trading partner. MelmeTro Connect provides client-side functionality for this connector. You will want to communicate with the server administrator for your partner's server to determine what settings you will need to connect to that server. You can configure the connection to the server on the Settings tab for the selected port. </p>

<p>	
There are a few essential pieces of information to configure for an FTP port:

<ol><li>Host Configuration</li><li>SSL Settings</li><li>Upload Settings</li><li>Download Settings</li></ol>
</p>

<p>
<h2>Host Configuration</h2>
</p>

<p>This section covers general connection settings for reaching the server.</p>

<p>Set the Port Name to a user-friendly name that you will use to store the port. Assign a value that is easy to remember; this value will appear in the menu in the upper-left corner of the page when you select your partner profile. </p>

<p>Set the Remote Host to the IP address or domain name that can be used to reach your partner's FTP server. </p>

<p>Set the Remote Port to the port that your trading partner's server is available at. The default port for plain text and Explicit SSL FTP connections is 21 and for Implicit SSL FTP connections port 990 is used. </p>

<p>Set the User Name and Password to credentials that will be used to log in to the FTP server. 
</p>

<p>
<h2>SSL Settings</h2>
</p>

<p>The Client Authentication and Server Authentication sections govern the SSL connection that is established to the FTP server.</p>

<p>There are three common connection types for FTPS, which you can specify in the SSL Type setting: Plain Text, Explicit and Implicit.</p>

<p>Plain-text communication uses no transport layer security, and a third party that intercepts traffic destined for this server will be able to see what is being sent. It is not recommended that you use plain-text communications unless the documents that you are transferring are not sensitive, or you are establishing a connection to a local network machine that is protected by a firewall. </p>

<p>Explicit SSL communication uses a plain-text connection to establish a connection to the server, and shortly after a connection is established, SSL security is applied over the data transfer. 
</p>

<p>Implicit SSL communication uses a different port and SSL communications are negotiated as the connection to the server is established. </p>

<p>Additionally, set the Server Public Certificate to ensure that the server you are connecting to is the expected server. You will need to configure the expected server certificate to ensure that your credentials will not be intercepted if your communications are intercepted and directed elsewhere. </p>

<p>This can be set to either the public key of your trading partner's SSL server certificate or to <i>Any Certificate</i> to accept any certificate presented by the server. (Note, however, this presents a security risk if a third party impersonates the destination server.) </p>

<p>
<h2>Upload</h2>
</p>

<p>You can configure this port so that files are uploaded to the destination server on an unattended basis. The settings in this section apply to all uploads.</p>

<p>Set Remote Path to specify a path other than the server root to connect to when uploading files to the server. The application will change to the specified folder after logging on to the server to upload files. </p>

<p> 
Once you have confirmed that you are able to manually upload files to the server, schedule the automated transfer of files to the server. Click the following checkbox in the Automation Settings section: Upload Files Placed in the Send Folder to the Remote Path Specified Above.</p>

<p>The application will upload files to the server as they are detected in the Send folder. If any files could not be uploaded, the application will attempt to send them later after Retry Interval minutes have elapsed. This process will continue until the Maximum Attempts setting has been reached, after which the file will no longer be sent unless sent manually.</p>

<p>The application assigns a default send folder, but in paid versions of the application this can be configured in the Send Folder setting in the Ports -> Advanced section.


<h2>Download</h2>
</p>

<p>You can configure this port so that files are downloaded from the destination server on an unattended basis. The settings in this section apply to all downloads.</p>

<p>Set the Remote Path if you wish to specify a path other than the server root to connect to when downloading files from the server. The application will change to the specified folder after logging on to the server when downloading files. Use the File Mask property to set a wildcard pattern for files to match when downloading files from the server. The Overwrite Local Files setting can be used to determine whether or not files that already exist in the Receive folder configured on disk will be overwritten or not. Delete Files can be used to delete the files on the remote server after succesfully downloading them. Use the Download Now button to test these settings and retrieve the matching files from the server. </p>

<p>If you have succesfully configured the connection to the server and you have confirmed that the configured pattern is what you are looking for, schedule the automated download of files from the server. Check the following checkbox in the Automation Settings section: Download files from the above remote path to the Receive folder. The application will establish a connection to the server at the Download Interval specified and perform the same operations performed when the Download Now button was clicked. </p>

<p>The application assigns a default Receive folder, but in paid versions of the application, this can be configured in the Receive Folder setting in the Partners -> Advanced section of the application.

 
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
            // These two marker lines are written after the body, so they land after the closing
            // script tags with nothing between them.
            PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
            // This line is written last, so any text added between the two calls would end up
            // between the markers.
            PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
        }

        /// <summary>
        /// Returns the page itself, so the object doing the resolving is also the root it reports;
        /// no new instance is made.
        /// </summary>
        public HelpPageBase GetRootKeyWord()
        {
            HelpPageBase NodeInstance = this;
            return NodeInstance;
        }

        /// <summary>
        /// Unlike Exec, this method writes nothing itself; the page and context go to the static
        /// ApplyContext on the base class, which decides what to do with them.
        /// </summary>
        public void ExecRSB(ScriptContext ctxi)
        {
            HelpPageBase.ApplyContext(this, ctxi);
        }
    }
}
