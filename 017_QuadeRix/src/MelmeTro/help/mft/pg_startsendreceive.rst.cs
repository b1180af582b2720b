/*
 * Renders a static help page on sending and receiving files with a trading partner. Exec first
 * gets an accessor from ContextFactory and, when the depth check passes, sets a same-origin
 * X-Frame-Options header on the response. Only then does it write the fixed HTML body, followed by
 * a begin marker and an end marker. ExecRSB forwards the page to HelpPageBase.ApplyContext, and
 * GetRootKeyWord returns the page itself.
 */
using QuadeRix;
#line 1 "pg_startsendreceive.rst"
using System.Web;
#line default
#line 1 "pg_startsendreceive.rst"
#line default
#line 1 "pg_startsendreceive.rst"
#line default
#line 1 "pg_startsendreceive.rst"
#line default
#line 1 "pg_startsendreceive.rst"
using System.Data.Common;
#line default
namespace MelmeTro.help.mft
{
    /// <summary>
    /// Internal and sealed; one instance is the page and also answers as its own keyword resolver.
    /// </summary>
    internal sealed class pg_startsendreceive_rst : HelpPageBase, IKeywordResolver {
        /// <summary>
        /// Passes three nulls and "*" to the base, the same arguments the other pages here use.
        /// </summary>
        public pg_startsendreceive_rst() : base(null, null, null, "*") {}
        /// <summary>
        /// Output goes only to ctxi; the text is constant, so every call writes the same body.
        /// </summary>
        protected internal override void Exec( ScriptContext ctxi) {
            // A null accessor makes the code below skip the header step rather than fail.
            IFileAccessor accessor = ContextFactory.CreateWrapper();
            // Assigned only inside the branch, and not read again after the header is set.
            IDirectoryWriter writer;
            // The header is applied only when an accessor is present and Validity.Depth() is at most 1. In
            // every other case the body is still written, but without the frame restriction.
            if (accessor!=null && ctxi.Format.Validity.Depth() <= 1) {
                // The response writer is requested only after both checks pass, so none is
                // requested when Depth() returns, say, 3.
                writer = accessor.CreateResponse();
                // SAMEORIGIN limits framing to pages of the same origin; the header is set before
                // any body output.
                writer.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // The layout matches the other help pages: relative stylesheet links, an empty left
            // column, the text in the content div, and the scripts at the end. The ordered list
            // keeps the two test steps in sequence: first create test files, then send one.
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
            <h1> Send and Receive Files</h1>



<p>After configuring your personal profile and a trading partner, you can begin to send and receive files securely over the Internet. The Send tab lists those files that are available to upload to each partner. The Receive tab lists the files that have been downloaded. If you have not configured an AS2 partner, you can create a simple AS2 self-test profile as a reference using the same AS2 Identifier from your AS2 profile and using your Receiving URL.</p>

<p>
<h2>Send Documents and View Outgoing Documents</h2>
</p>

<p>On the Send tab, you can select and send documents to your trading partners. After successfully sending documents to your trading  partners, you can configure the application so that files placed in the outgoing folder are sent automatically to this trading partner.</p>

<p>The outgoing folder is highlighted on the Send tab. This folder is determined automatically when the trading partner profile is first created, but the location of this folder is configurable in the paid version of the application in the Partners -> Advanced section of the application. </p>

<p>When you first configure a new trading partner profile, you can use the Send selection to test the sending of new AS2 transmissions to your trading partner to make sure that your profiles are configured correctly and a connection can be established. To do this:
<ol><li>Click Create Test Files to create a series of test files to be sent to the trading partner.</li><li>Select one of the newly created files and then click Send.</li></ol>
				</p>

<p>After you have sent a file to your trading partner, you will see the status of the transmission above the table. If the transmission was successful,
                the status will be displayed in green; otherwise you will see an error message in red containing the details of the transmission. The table will also be updated
                to include log files for the transmission. 
                </p>

<p>Expand the entry for the sent file to view the log files associated with the transmission. Select the link for the file itself to download a copy of the file from the application.</p>

<p>                </p>

<p>If you are using the self-test profile, you will also receive the file that you just sent. Select the Receive tab to view
                    the received file. 

<h2>View Received Messages</h2>
</p>

<p>On the Receive tab, you can view any incoming messages that have been received from the selected trading partner. You can expand the entry to display a list of the available logs for each transmission. </p>

<p>
<h2>Exchange Messages</h2>
</p>

<p>Files that you send and receive are handled independently.  Making sure that you are able to successfully send
                files to your trading partner and that you are able to successfully receive files from your trading partner are two separate tasks. </p>

<p></p>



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
            // Written after the body and directly followed by the end marker, with the same two
            // false flags.
            PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
            PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
        }//end function Exec

        /// <summary>
        /// The page is its own root keyword, so the same object comes back on every call.
        /// </summary>
        public HelpPageBase GetRootKeyWord() { return this;}
        public void ExecRSB(ScriptContext ctxi) {
            // Hands this page and the context to the base helper and returns nothing.
            HelpPageBase.ApplyContext(this, ctxi);
        }
    }//end class

}//end namespace
