/*
 * Renders a fixed help page on setting up an SFTP trading partner, covering host settings, client
 * and server authentication, and automated upload and download. Exec first decides whether to add
 * an X-Frame-Options header of SAMEORIGIN, which tells browsers to allow framing only by pages of
 * the same origin. It adds the header only when ContextFactory.CreateWrapper returns a wrapper and
 * the format depth is at most 1. Exec then writes the whole page as one HTML string, followed by
 * two marker strings, to the script context passed in. The two interface methods return the page
 * itself and pass it to HelpPageBase.ApplyContext.
 */
using QuadeRix;


namespace MelmeTro.help.mft
{
    /// <summary>
    /// Implements IKeywordResolver through GetRootKeyWord and ExecRSB, both of which work only with
    /// this instance and hold no state.
    /// </summary>
    sealed class pg_sftppartner_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
    {
		
          /// <summary>
          /// Passes three nulls and "*" to the HelpPageBase constructor; nothing else is
          /// initialized.
          /// </summary>
          public pg_sftppartner_rst()
            : base(null,null,null,"*")
          {
          }

          /// <summary>
          /// Overrides the base render step. It returns nothing and sends every part of the page
          /// through PrintElement.WriteOutput onto ctxi.
          /// </summary>
          protected internal override void Exec (QuadeRix.ScriptContext ctxi)
          {
            /******** Inline script Element ********/
			QuadeRix.IFileAccessor ctxt;
			// A fresh wrapper is requested on each call and kept only in this local, so a page
			// instance holds no per-request state.
			ctxt = QuadeRix.ContextFactory.CreateWrapper();
			
			// Example: a wrapper whose Depth() returns 1 gets the header, while Depth() returning
			// 2, or no wrapper at all, skips it. Since && short-circuits, Depth() is not evaluated
			// for a null wrapper, and the body below is written in every case.
			if (ctxt != null && ctxi.Format.Validity.Depth() <= 1) {
				QuadeRix.IDirectoryWriter httpResponse;
				
				// The response object is used only to set this one header and is not kept after
				// the block ends.
				httpResponse = ctxt.CreateResponse();
				// The header name and value are fixed. Only whether the header is set varies
				// between calls.
				httpResponse.SetHeader ("X-Frame-Options", "SAMEORIGIN");
			}
			// This verbatim string holds the entire page: stylesheet links, a two-column layout
			// table with an empty left sizer column, the help text, and closing script tags.
			// Doubled quotes become single quotes in the output. All stylesheet and script paths
			// are relative to the page URL, so moving this page to another folder depth would
			// leave them pointing at the wrong location. Edits to the help text belong inside the
			// content div, between the heading and the closing paragraph tags. Scripts placed at
			// the end of the markup run after the browser has parsed everything above them.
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
            <h1> Partner Setup</h1>



	
<p>You can configure new trading partner profiles in the Partners section in the administration console. Click the cogwheel button on the drop-down menu where partners are listed to add or delete a trading partner. 
 Select a partner type of <b>SFTP</b> to add a new SFTP trading partner. MelmeTro Connect provides client-side functionality for this connector. You will want to communicate with the server administrator for your partner's server to determine what settings you will need to connect to that server. You can configure the connection to the server on the Settings tab for the selected port. </p>

	
<p>
There are a few essential pieces of information to configure for an SFTP port:

<ol><li>Host Configuration</li><li>Client Authentication</li><li>Server Authentication</li><li>Upload</li><li>Download</li></ol></p>

	
<p>
<h2>Host Configuration</h2>
</p>

<p>This section covers general connection settings for reaching the server.</p>

<p>Set the Port Id to the unique identifier for the port. This setting is defined when you create the port. </p>

<p>Set the Remote Host to the IP address or domain name that can be used to reach your partner's SFTP server. </p>

<p>Set the Remote Port to the port that your trading partner's server is available at. The default port for SFTP is 22.

	
<h2>Client Authentication</h2>
</p>

<p>This section governs the fields that you will set to provide your identity to the SFTP server.</p>

<p>In the Authentication Mode property, select one of the following SFTP authentication mechanisms: Password, Public Key, or Multiple Factor. and configure the additional corresponding settings:</p>

<p>Password authentication is straightforward. The server administrator will provide you with the User and Password credentials that are needed to communicate with the server. </p>

<p>Public key authentication is generally considered to be more secure and involves the configuration of a public key certificate and a private key certificate. The private key certificate is configured on the client side and is used to authenticate to the server. On the server side, the corresponding public key certificate will be stored and matched against the signature of the incoming request.</p>

<p>If this type of authentication is required, configure the private key by setting the Client Certificate (in .pfx or .pem file format) and the corresponding Certificate Password.</p>

<p>Multifactor authentication is simply the combination of both password and public key authentication. Set both User and Password, as well as Client Certificate and Certificate Password.
</p>

	
<p>
<h2>Server Authentication</h2>
</p>

<p>The Server Public Certificate is used by the application to ensure that the server you are connecting to is the expected server. You will need to configure the expected server certificate to ensure that your credentials will not be intercepted if your communications are intercepted and directed elsewhere.</p>

<p>Select either the public key of your trading partner's SSH server certificate or select Any Certificate to accept any certificate presented by the server (Note, however, this presents a security risk if a third party impersonates the destination server). </p>

	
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
			// The markers are written only after the full body, begin first and end second, with
			// no content between them.
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
          }
		

		/// <summary>
		/// Returns this page as its own root keyword. The cast widens to the base type and cannot
		/// throw.
		/// </summary>
		public QuadeRix.HelpPageBase GetRootKeyWord()
		{
			QuadeRix.HelpPageBase r = (QuadeRix.HelpPageBase)this;
			return r;
		}

		public void ExecRSB(QuadeRix.ScriptContext ctxi)
		{
		    // Delegates to the static HelpPageBase.ApplyContext with this page and the given
		    // context. Any effect of this call comes from that method.
		    QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
		}
	}

}
