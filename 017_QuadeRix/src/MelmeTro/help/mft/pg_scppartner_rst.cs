/*
 * Renders one static help page, on setting up an SCP trading partner. It writes a single prebuilt
 * HTML string and then two marker strings through PrintElement.WriteOutput into the ScriptContext
 * given to Exec. Before any of that output, Exec may set an X-Frame-Options header on a response
 * obtained from ContextFactory.CreateWrapper. GetRootKeyWord hands back the page instance itself,
 * and ExecRSB passes that instance and the context to HelpPageBase.ApplyContext. The class
 * declares no fields, so every call to Exec writes the same body, and only the header decision
 * depends on outside state.
 */
namespace MelmeTro.help.mft {
  using System.Configuration;
  using System.IO;
  using System.Windows.Forms;
  using System.Design;
  using QuadeRix;
  using System.Security.Cryptography.X509Certificates;
  using System.Security.Cryptography;
  
  /// <summary>
  /// Internal and sealed, so only this assembly can use the page and nothing can derive from it. It
  /// overrides HelpPageBase.Exec and resolves, as an IKeywordResolver, to itself.
  /// </summary>
  internal sealed class pg_scppartner_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
  {
    
    /// <summary>
    /// Forwards three nulls and the string "*" to the HelpPageBase constructor and does nothing
    /// else. The class declares no fields of its own.
    /// </summary>
    public pg_scppartner_rst() : 
            base(null, null, null, "*")
    {
    }
    
    /// <summary>
    /// Runs in a fixed order: wrapper lookup, optional header, page body, begin marker, end marker,
    /// so the header decision comes before any body output. When the wrapper is null, the
    /// &amp;&amp; stops before ctxi.Format is read, but ctxi is still passed to all three
    /// WriteOutput calls.
    /// </summary>
    protected internal override void Exec(QuadeRix.ScriptContext ctxi)
    {
      // The wrapper comes from a static factory, not from ctxi, so whether a header can be set
      // depends on state outside this call. A null result is a handled case that only skips the
      // header.
      QuadeRix.IFileAccessor res = QuadeRix.ContextFactory.CreateWrapper();
      // The header is set only when the wrapper exists and ctxi.Format.Validity.Depth() returns 1 or less.
      // For any larger value the page is written without the header.
      if ((!(res == null) 
                  && (ctxi.Format.Validity.Depth() <= 1))) {
        // The response writer is requested only inside the guarded branch, so CreateResponse never
        // runs when the wrapper is null or Depth() is above 1.
        QuadeRix.IDirectoryWriter cookie = res.CreateResponse();
        // X-Frame-Options with SAMEORIGIN is the standard HTTP header value that lets browsers
        // show the page in a frame only when the framing page has the same origin. It is set
        // before any WriteOutput call below.
        cookie.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }
      // One literal holds the whole page: stylesheet links, a two-column layout table, the help
      // text inside the whiframe, wrapper and content divs, and script tags at the end. The left
      // column holds an empty 280px sizer div and is kept at least 290px wide. All hrefs and srcs
      // are relative (../../ui/common/css and ../lib), so the browser resolves them against this
      // page's URL, and serving the page from a different folder depth breaks every stylesheet and
      // script. Help-text edits belong between the h1 and the trailing spacer tables.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<l" +
                  "ink rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet" +
                  "\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"s" +
                  "tylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n" +
                  "\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n " +
                  "       <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n " +
                  "     <div id=\'whsizer\' style=\'width:280px;\'>\r\n            \r\n      </div>\r\n    </td>\r\n    " +
                  "    \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapp" +
                  "er\">\r\n          <div id=\"content\">\r\n            <h1> Partner Setup</h1>\r\n\r\n\r\n\r\n\r" +
                  "\r\n<p>You can configure new trading partner profiles in the Partners section in the administration console. " +
                  "Click the cogwheel button on the drop-down menu where partners are listed to add or delete a trading partner. \r\n" +
                  " Select a partner type of <b>SCP</b> to add a new SCP trading partner. MelmeTro Connect provides client-side functionality for this connector. " +
                  "You will want to communicate with the server administrator for your partner\'s server to determine what settings you will need to connect to that server. " +
                  "You can configure the connection to the server on the Settings tab for the selected port. </p>\r\r\n\r\r\n<p>\t\r\n" +
                  "There are a few essential pieces of information to configure for an SCP port:\r\n\r\n" +
                  "<ol><li>Host Configuration</li><li>Client Authentication</li><li>Server Authentication</li><li>Upload</li><li>Download</li></ol></p>\r\r\n\r\r\n" +
                  "<p>\r\r\n<h2>Host Configuration</h2>\r\r\n</p>\r\r\n\r\r\n" +
                  "<p>This section covers general connection settings for reaching the server.</p>\r\r\n\r\r\n" +
                  "<p>Set the Port Id to the unique identifier for the port. This setting is defined when you create the port. </p>\r\r\n\r\r\n" +
                  "<p>Set the Remote Host to the IP address or domain name that can be used to reach your partner\'s SCP server. </p>\r\r\n\r\r\n" +
                  "<p>Set the Remote Port to the port that your trading partner\'s server is available at. The default port for SCP is 22.\r\n\r\n\r\r\n" +
                  "<h2>Client Authentication</h2>\r\r\n</p>\r\r\n\r\r\n" +
                  "<p>This section governs the fields that you will set to provide your identity to the SCP server.</p>\r\r\n\r\r\n" +
                  "<p>In the Authentication Mode property, select one of the following SCP authentication mechanisms: Password, Public Key, or Multiple Factor.</p>\r\r\n\r\r\n" +
                  "<p>Password authentication is straightforward. The server administrator will provide you with the User and Password credentials that are needed to communicate with the server. </p>\r\r\n\r\r\n" +
                  "<p>Public key authentication is generally considered to be more secure and involves the configuration of a public key certificate and a private key certificate. " +
                  "The private key certificate is configured on the client side. The private key is used to sign the request, authenticating the request to the server. " +
                  "On the server side, the corresponding public key certificate will be stored and matched against the signature.</p>\r\r\n\r\r\n" +
                  "<p>If this type of authentication is required, configure the private key by setting the Client Certificate (in .pfx or .pem file format) and the corresponding Certificate Password.</p>\r\r\n\r\r\n" +
                  "<p>Multifactor authentication is simply the combination of both password and public key authentication.\r\n\r\n</p>\r\r\n\r\r\n" +
                  "<p>\r\r\n<h2>Server Authentication</h2>\r\r\n</p>\r\r\n\r\r\n" +
                  "<p>The Server Public Certificate is used by the application to ensure that the server you are connecting to is the expected server. " +
                  "You will need to configure the expected server certificate to ensure that your credentials will not be intercepted if your communications are intercepted and directed elsewhere.</p>\r\r\n\r\r\n" +
                  "<p>Select either the public key of your trading partner\'s SSH server certificate or select Any Certificate to accept any certificate presented by the server " +
                  "(Note, however, this presents a security risk if a third party impersonates the destination server). </p>\r\r\n\r\r\n" +
                  "<p>\r\r\n<h2>Upload</h2>\r\r\n</p>\r\r\n\r\r\n" +
                  "<p>You can configure this port so that files are uploaded to the destination server on an unattended basis. The settings in this section apply to all uploads.</p>\r\r\n\r\r\n" +
                  "<p>Set Remote Path to specify a path other than the server root to connect to when uploading files to the server. " +
                  "The application will change to the specified folder after logging on to the server to upload files. </p>\r\r\n\r\r\n" +
                  "<p> \r\nOnce you have confirmed that you are able to manually upload files to the server, schedule the automated transfer of files to the server. " +
                  "Click the following checkbox in the Automation Settings section: Upload Files Placed in the Send Folder to the Remote Path Specified Above.</p>\r\r\n\r\r\n" +
                  "<p>The application will upload files to the server as they are detected in the Send folder. If any files could not be uploaded, the application will attempt to send them later after Retry Interval minutes have elapsed. " +
                  "This process will continue until the Maximum Attempts setting has been reached, after which the file will no longer be sent unless sent manually.</p>\r\r\n\r\r\n" +
                  "<p>The application assigns a default send folder, but in paid versions of the application this can be configured in the Send Folder setting in the Ports -> Advanced section.\r\n\r\n\r\r\n" +
                  "<h2>Download</h2>\r\r\n</p>\r\r\n\r\r\n" +
                  "<p>You can configure this port so that files are downloaded from the destination server on an unattended basis. The settings in this section apply to all downloads.</p>\r\r\n\r\r\n" +
                  "<p>Set the Remote Path if you wish to specify a path other than the server root to connect to when downloading files from the server. " +
                  "The application will change to the specified folder after logging on to the server when downloading files. " +
                  "Use the File Mask property to set a wildcard pattern for files to match when downloading files from the server. " +
                  "The Overwrite Local Files setting can be used to determine whether or not files that already exist in the Receive folder configured on disk will be overwritten or not. " +
                  "Delete Files can be used to delete the files on the remote server after succesfully downloading them. " +
                  "Use the Download Now button to test these settings and retrieve the matching files from the server. </p>\r\r\n\r\r\n" +
                  "<p>If you have succesfully configured the connection to the server and you have confirmed that the configured pattern is what you are looking for, schedule the automated download of files from the server. " +
                  "Check the following checkbox in the Automation Settings section: Download files from the above remote path to the Receive folder. " +
                  "The application will establish a connection to the server at the Download Interval specified and perform the same operations performed when the Download Now button was clicked. </p>\r\r\n\r\r\n" +
                  "<p>The application assigns a default Receive folder, but in paid versions of the application, this can be configured in the Receive Folder setting in the Partners -> Advanced section of the application.\r\n\r\n </p>\r\r\n\r\n\r\n\r\n" +
                  "              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp" +
                  ";</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n         " +
                  "         <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r" +
                  "\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighte" +
                  "r/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhigh" +
                  "lighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/sy" +
                  "ntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript" +
                  "\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"tex" +
                  "t/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
      // Each marker is its own PrintElement with the same two false flags as the body. Both follow
      // the closing script tags, with nothing written between them.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
    }
    
    /// <summary>
    /// Returns the page instance itself rather than a separate keyword object, so a caller
    /// resolving the root keyword gets back the same HelpPageBase whose Exec writes this page.
    /// </summary>
    public QuadeRix.HelpPageBase GetRootKeyWord()
    {
      QuadeRix.HelpPageBase result = this;
      return result;
    }
    
    /// <summary>
    /// Delegates entirely to the static HelpPageBase.ApplyContext, passing this page and the
    /// caller's context; Exec is not called directly here.
    /// </summary>
    public void ExecRSB(QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
    }
  }
}
