/*
 * Renders one static help page on setting up the local AS2 profile by writing a fixed HTML
 * document to the script context. Exec first tries to get a response writer through ContextFactory
 * and, when a depth check passes, limits framing to the same origin. It then writes the page body,
 * followed by a begin marker and an end marker, in that order. ExecRSB hands the page to
 * HelpPageBase.ApplyContext, and GetRootKeyWord returns the page itself, so the page is its own
 * root keyword. The nested PageRenderState only declares fields.
 */
using QuadeRix;
#line 1 "pg_startprofile.rst"
using System.Web;
#line default
#line 1 "pg_startprofile.rst"
#line default
#line 1 "pg_startprofile.rst"
#line default
#line 1 "pg_startprofile.rst"
#line default
#line 1 "pg_startprofile.rst"
using System.Data.Common;
#line default
namespace MelmeTro.help.mft
{
    /// <summary>
    /// Internal and sealed, so instances are built only inside this assembly and the page cannot be
    /// specialised; one object is both the page and its own keyword resolver.
    /// </summary>
    internal sealed class pg_startprofile_rst : HelpPageBase, IKeywordResolver {
        /// <summary>
        /// Takes no arguments and passes three nulls and "*" to the base, so every instance is set
        /// up identically.
        /// </summary>
        public pg_startprofile_rst() : base(null, null, null, "*") {}
        /// <summary>
        /// Writes output only through ctxi and returns nothing; the page text does not depend on
        /// any request value.
        /// </summary>
        protected internal override void Exec( ScriptContext ctxi) {
            // The accessor may be null, and the condition below checks for that before any use.
            IFileAccessor accessor = ContextFactory.CreateWrapper();
            // Has no value until the branch below assigns it, and it is not read outside that
            // branch.
            IDirectoryWriter writer;
            // The frame header is set only when an accessor exists and Validity.Depth() returns at most 1.
            // When either check fails, the page still renders, but without X-Frame-Options.
            if (accessor!=null && ctxi.Format.Validity.Depth() <= 1) {
                // The writer comes from the accessor and is used here only to set one header.
                writer = accessor.CreateResponse();
                // SAMEORIGIN lets a browser show this page in a frame only when the framing page
                // has the same origin; for example, Depth() returning 1 sets it, while 2 skips it.
                writer.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // Writes the whole page in one call. The stylesheet links resolve relative to this
            // page's URL, and the layout table has an empty left column sized by whsizer. The help
            // text sits in the content div. The scripts come last, so the markup above them
            // already exists when they run. The href to pg_publicprofile.rst is also relative, so
            // it resolves against this page's folder.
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
            <h1> Personal Profile Configuration</h1>



<p>When you start MelmeTro Connect for the first time, the first thing that you will want to do is to configure your own profile. Your AS2 profile contains key pieces of information that are used to identify you with your trading partners. Click the Profile menu item to get started configuring your profile.</p>

<p>The Profile selection shows all of the important configuration settings of the local application profile. All of the fields in this form are relevant to your side in an AS2 exchange (as opposed to your partner's side). While there are a number of settings available for configuration in both this selection and the Advanced tab, many of the settings are optional. This entry will only cover the ones you will need for most cases.  To get started, you will need to specify the following:

<ul><li>AS2 Identifier
  </li><li>Public Domain
  </li><li>Personal Certificate
  </li><li>Receive URL</li></ul>
By publishing a <a href=""pg_publicprofile.rst"">Public Profile</a>, you can make your public certificate and application URLs easy for your trading partners to obtain. </p>

<p>
<h2>AS2 Identifier</h2>
</p>

<p>Similar to an email address in an email exchange, this identifies the partner in an AS2 transmission.
</p>

<p>Set the AS2 Identifier to a value that has meaning to you 
or your organization, for example, your company name or department name. The AS2 Identifier is ""TestAS2"" for the test profile. 
The AS2 Identifier indicates who the 
transmissions are coming from: The value that you set here will be sent in the headers of AS2 transmissions that you initiate. 
</p>

<p>The AS2 Identifier is one piece of information that you will give your trading partner when exchanging profile information. Your partners will use this value to load the settings for your profile so they can process your requests.
</p>

<p>
<h2>Public Domain</h2>
</p>

<p>This is the public domain name or IP address where your server can be reached. The value that you specify here will be used in the 
URLs used for receiving AS2 transactions and MDN responses.</p>

<p>You will need to work with your network administrator to determine what value to provide here - this will be the domain name or IP address that can be used to reach this machine from outside of your local network. </p>

<p>You must ensure that your network is publically accessible. MelmeTro Connect cannot detect the public domain name or perform any network configuration.
</p>

<p>
<h2>Personal Certificate</h2>
</p>

<p>The private key certificate is used to sign outgoing messages to your trading partners and to decrypt incoming transmissions. The AS2 port uses a private key certificate in PKCS#12 format (a .pfx or .p12 file). 
</p>

<p>You can test your decryption and signing configuration with the private key certificate in the test profile, test.pfx, which is included in the installation package. Since this certificate is distributed with all downloads of this application, it is not secure, so you will want to replace the certificate with your own. You can use one of the following methods to select a certificate:
<ul><li>Select Upload Certificate in  the Private Certificate menu to select an existing certificate from disk.</li><li>Create a new self-signed certificate using the Create Certificate button. This will create both a new private key certificate and a public key certificate (.cer file) with the same name. </li></ul>
</p>

<p>Your public key certificate is not used by the application. It is used by your partner to encrypt messages to you. </p>

<p>
<h2>Receiving URL</h2>
</p>

<p>This is the URL location where you will receive new AS2 transmissions.  This value will be generated for you based 
on the server that the application is running on and the Public Domain you have configured.
</p>

<p><i>Note</i>: This is not a value that you choose or one that is used in the application - instead, you would provide this to your trading partners as the address to connect to your solution. You may wish to test this URL with a browser from outside of your network to ensure that it is accessible (the response will contain XML, but you want to ensure that the browser does not encounter any errors).</p>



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
            // The markers are written after the body, back to back, with the same two false flags
            // as the body.
            PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
            // Must follow the begin marker; swapping the two calls reverses their order in the
            // output.
            PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
        }//end function Exec

        /// <summary>
        /// Returns this page instance, so resolving the root keyword yields the same object every
        /// time.
        /// </summary>
        public HelpPageBase GetRootKeyWord() { return this;}
        /// <summary>
        /// Does not run Exec itself; it passes this page and the context to
        /// HelpPageBase.ApplyContext.
        /// </summary>
        public void ExecRSB(ScriptContext ctxi) {
            HelpPageBase.ApplyContext(this, ctxi);
        }
#line 1 "pg_startprofile.rst"
/// <summary>
/// Holds plain fields only, with no constructor or methods, so each field starts at its default:
/// null for the references, false for the flags and 0 for Length.
/// </summary>
internal sealed class PageRenderState {
#line default
        #line 1 "pg_startprofile.rst"
/// <summary>
/// The fields are internal and mutable, so any code in the assembly that holds an instance can set
/// them in any order.
/// </summary>
internal IStatusNotifier Handler;internal string Text;internal bool IsCached;internal ObjectStack2 Owner;internal int Length;internal bool IsComplete;
        #line default
        #line 1 "pg_startprofile.rst"
}
#line default
    }//end class

}//end namespace
