/*
 * Writes a static help page about moving an older installation's folders and URL over to MelmeTro
 * Connect into the output of the given script context. Exec first asks ContextFactory for a
 * wrapper. When one exists and the format depth allows it, Exec sets an X-Frame-Options header on
 * a response created from that wrapper. It then writes the page markup, the begin marker and the
 * end marker, in that order, through PrintElement.WriteOutput. The written text is the same on
 * every call, and only the header step depends on the context. GetRootKeyWord and ExecRSB serve
 * the IKeywordResolver side: the first returns the page itself, and the second passes the page and
 * the context to HelpPageBase.ApplyContext.
 */
using QuadeRix;

namespace MelmeTro.help.mft
{
  /// <summary>
  /// A sealed page type that is both the help page, through HelpPageBase, and its own keyword
  /// resolver; it declares no fields.
  /// </summary>
  internal sealed  class pg_upgradeurls_rst : QuadeRix.HelpPageBase,  QuadeRix.IKeywordResolver
  {
    /// <summary>
    /// Passes null for the first three base arguments and "*" for the fourth; the type takes no
    /// arguments of its own and does no other setup.
    /// </summary>
    public pg_upgradeurls_rst(): base(null, null, null, "*") { }
    /// <summary>
    /// All output goes to ctxi in a fixed order: the optional header, then the page markup, then
    /// the two markers. The only value read from ctxi is Format.Validity.Depth(), and nothing is
    /// returned.
    /// </summary>
    protected internal override  void  Exec(QuadeRix.ScriptContext ctxi) {
// A new wrapper is requested on each call. When CreateWrapper yields null, the header block is
// skipped but the page is still written, so the page text never depends on the wrapper.
QuadeRix.IFileAccessor rsbx = QuadeRix.ContextFactory.CreateWrapper();
// The header is set only when ctxi.Format.Validity.Depth() returns 1 or less. Any larger value skips the
// header and leaves the body unchanged.
if ((rsbx != null) && (ctxi.Format.Validity.Depth()) <= 1)
            {
                // The response object lives only inside this block and is used only to set the one
                // header below.
                QuadeRix.IDirectoryWriter response = rsbx.CreateResponse();
                // SAMEORIGIN tells browsers to show this page inside a frame only when the framing
                // page has the same origin. This step runs before the first WriteOutput, so the
                // header is set before any page text is written.
                response.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
// The page goes out as one string: four stylesheet links, a layout table whose left column holds
// an empty 280px sizer div, the article inside #content, two 450px spacer tables, and the script
// tags. The script tags come last, so the browser has parsed the markup before they run. All hrefs
// and srcs are relative, so moving the page to another folder depth changes what "../" and
// "../../" point at. Ports 8001 and 8401 are page text only. The C# escape "\\data\\Port_Id\\"
// comes out as \data\Port_Id\.
QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(
"\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n" +
"<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n" +
"<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n" +
"<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n" +
"<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n" +
"        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n" +
"      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n" +
"    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n" +
"          <div id=\"content\">\r\n            <h1> Configuring a Transparent Upgrade</h1>\r\n\r\n\r\n\r\n\r\r\n" +
"<p>After you run the installation for MelmeTro Connect and import your partner profiles from a previous installation " +
"of the application into MelmeTro Connect, you will find that the new installation of MelmeTro Connect will include " +
"parallel support with the previous installation of MelmeTro Connect, with two key differences:</p>\r\r\n\r\r\n" +
"<p>\r\n<ol><li>MelmeTro Connect will use a different local port than the application server used to host the previous " +
"installation of the application.  This is to avoid conflicts with the installation of a previous version of the " +
"AS2 Connector, so you can maintain both versions of the application and transfer partners to the new version at " +
"your own pace. \r\r\n<p></p>\r\r\n</li><li>The Incoming, Outgoing, and Sent Folders from the previous installation of " +
"the AS2 Connector are not automatically imported into the profiles used in MelmeTro Connect. By default the " +
"application uses its own local file resources so as not to interfere with the currently running instance of the " +
"application. This also ensures that if automation is enabled in the previous profile, the application does not " +
"immediately begin sending files that are waiting to be sent in the older version of the AS2 Connector.</li></ol>\r\n" +
"</p>\r\r\n\r\r\n<p>If you wish to entirely replace your instance of the AS2 Connector, you will need to do the following:\r\n" +
"<ol><li>Determine whether you wish to simply use the old folder structure from the previous installation of the " +
"AS2 Connector or use the new folders provided in MelmeTro Connect. </li><li>Determine whether you wish to use your " +
"existing URL or a new one.</li></ol>\r\n\r\n\r\r\n<h2>Keeping Your Previous Folders</h2>\r\r\n</p>\r\r\n\r\r\n" +
"<p>If you do not plan to add trading partners, it may be simplest to point MelmeTro Connect to the same folders used " +
"in the previous installation of the application. You can configure the Send, Receive, and Sent Folders for the new " +
"ports to point to the old locations in the Ports->Advanced section of the application. This lets you integrate with " +
"the local file system using the same resources that you used previously, but if you add additional ports in the " +
"future, the application will create these in a different data folder by default. </p>\r\r\n\r\r\n" +
"<p><b>Advantages</b></p>\r\r\n\r\r\n<p><ul><li>Use your existing backend business logic for existing trading " +
"partners.</li></ul></p>\r\r\n\r\r\n<p><b>Disadvantages</b></p>\r\r\n\r\r\n<p><ul><li>Additional ports will use a " +
"different data folder by default.</li></ul>\r\n\r\n\r\r\n<h2>Switching to Use the New Folders</h2>\r\r\n</p>\r\r\n\r\r\n" +
"<p> \r\nIf you plan to add more partners, it may be best to integrate the new folder structure in MelmeTro Connect " +
"into your backend business logic. For each port configured in MelmeTro Connect, the application integrates with the " +
"underlying system through three folders on disk, located in the \\data\\Port_Id\\ location:\r\n\r\n" +
" <ul><li>A Send Folder to pick up outgoing files\r\n </li><li>A Receive Folder to place incoming files in\r\n" +
" </li><li>A Sent Folder to save a copy of sent transmissions in\r\n </li></ul> \r\n" +
"For the processes that are used to create outgoing files, point each partner's outgoing folder to the new Send " +
"Folder location. The application will begin sending outgoing transmissions to those ports automatically if " +
"automation was enabled in the previous version.</p>\r\r\n\r\r\n<p> \r\nFor incoming transmissions, configure your " +
"business logic to pick up resources from the new Receive Folders. When you configure the new version of the " +
"application to accept requests on the old server port, the application will begin receiving files in the new " +
"folder.</p>\r\r\n\r\r\n<p> \r\nIf you use the Sent Folders in the application to track your sent transmissions, " +
"configure your business logic to monitor the Sent Folders from the new installation instead.</p>\r\r\n\r\r\n" +
"<p><b>Advantages</b></p>\r\r\n\r\r\n<p><ul><li>Simplify business logic for additional partners by maintaining a " +
"consistent folder structure.</li></ul></p>\r\r\n\r\r\n<p><b>Disadvantages</b></p>\r\r\n\r\r\n<p><ul><li>Business logic " +
"must be reconfigured to use new folders for existing partners.</li></ul>\r\n \r\n</p>\r\r\n\r\r\n<p>\r\r\n" +
"<h2>Using a New URL</h2>\r\r\n</p>\r\r\n\r\r\n<p></p>\r\r\n\r\r\n<p>The server provided with MelmeTro Connect listens on " +
"different ports and uses different \r\n\tURLs for receiving AS2 transmissions than in earlier releases. After you " +
"import your profiles into MelmeTro Connect, \r\n\tyou will need to update your trading partners so that they are " +
"sending to your new Receiving URL. \r\n  </p>\r\r\n\r\r\n<p>  By default the server provided with MelmeTro Connect " +
"listens in plaintext on port 8001 and uses SSL on port 8401. You can find the Receiving URL by clicking " +
"Profile -> AS2 Profile.</p>\r\r\n\r\r\n<p>  <b>Advantages</b></p>\r\r\n\r\r\n<p><ul><li>Transition trading partners at " +
"their own pace.</li><li>No downtime.</li></ul></p>\r\r\n\r\r\n<p><b>Disadvantages</b></p>\r\r\n\r\r\n<p><ul><li>Trading " +
"partners will need to change your URL in the profile configuration on their end.</li><li>An additional port will " +
"need to be opened on the firewall.</li><li>Both versions of the application are maintained.</li></ul>\r\n</p>\r\r\n" +
"\r\r\n<p>\r\r\n<h2>Using the Existing URL</h2>\r\r\n</p>\r\r\n\r\r\n<p>In order to receive requests on the same URL that " +
"you received at previously, you will need to stop the server hosting the previous version so the same port can be " +
"assigned to MelmeTro Connect. You will also need to assign the server to the same port that you were using for the " +
"previous version. You can configure the port by right-clicking the icon in the system tray and then clicking " +
"Server Options. The application will automatically recognize requests to resources that were supported in " +
"previous versions of the application (/as2connector/pub/ReceiveFile.rsb and /Receiver.aspx, for instance) and " +
"forward them to the appropriate resources in MelmeTro Connect. </p>\r\r\n\r\r\n<p><b>Advantages</b></p>\r\r\n\r\r\n" +
"<p><ol><li>Trading partners do not need to change profiles.</li><li>Maintain one system.</li></ol></p>\r\r\n\r\r\n" +
"<p><b>Disadvantages</b></p>\r\r\n\r\r\n<p><ol><li>Downtime while old server is stopped to free up a port for the new " +
"server.</li><li>Existing profiles must first be imported.</li></ol></p>\r\r\n\r\r\n<p></p>\r\r\n\r\r\n<p>\t\r\n" +
"<i>Note</i>: If the port that you configure is an SSL-enabled port, you will also need to configure the same SSL " +
"certifcate that was used \r\nfor the previous version of the AS2 Connector on this port. If you were previously " +
"hosting an SSL port in MelmeTro AppServer, the same certificate store is the location of SSL certificates in MelmeTro " +
"Connect (the Local Machine's Personal account).</p>\r\r\n\r\r\n<p> \r\nAfter you configure MelmeTro Connect to use the " +
"same port that you used in older versions of the application, you will start receiving incoming transmissions at " +
"the folders configured above. \r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n" +
"              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n" +
"            </div>\r\n          </div>\r\n" +
"                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n" +
"      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n" +
"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n" +
"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n" +
"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n" +
"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n" +
"<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
// The two markers are written after the page markup and straight after one another. In the output,
// the begin marker is therefore followed directly by the end marker, with no text between them.
// Both writes use the same false, false flags as the page write.
QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(
"<! -- BEGIN CONTENT -->", false, false), ctxi);
// This is the last write of Exec; nothing follows the end marker.
QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(
"<! -- END CONTENT -->", false, false), ctxi);
    }
    /// <summary>
    /// Returns this instance, so the page acts as its own root keyword.
    /// </summary>
    public QuadeRix.HelpPageBase  GetRootKeyWord() { return this; }
    /// <summary>
    /// Does no work of its own: it passes this page and the same ctxi on to
    /// HelpPageBase.ApplyContext.
    /// </summary>
    public  void  ExecRSB(QuadeRix.ScriptContext ctxi) { QuadeRix.HelpPageBase.ApplyContext(this, ctxi); }
  }
}
