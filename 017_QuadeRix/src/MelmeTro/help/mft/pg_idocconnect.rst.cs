/*
 * Renders the SAP connection help page as one fixed HTML fragment written into the given
 * ScriptContext. When a wrapper from ContextFactory exists, it may first set an X-Frame-Options
 * header. GetRootKeyWord returns the page itself, and ExecRSB forwards the page and a context to
 * HelpPageBase.ApplyContext. The static GetStreamLength reads the length of a supplied stream. No
 * fields are kept, so calls share nothing beyond what their arguments carry.
 */
using QuadeRix;
using MelmeTro;

namespace MelmeTro.help.mft
{
    internal sealed class pg_idocconnect_rst : HelpPageBase, IKeywordResolver
    {
        public pg_idocconnect_rst()
            : base(null, null, null, "*")
        {
        }

        protected internal override void Exec(ScriptContext ctxi)
        {
            // CreateWrapper can return null; the check below then skips only the header, not the
            // body.
            IFileAccessor __Response = ContextFactory.CreateWrapper();
            // Because && short-circuits, Depth() runs only when a wrapper exists. The header is
            // added for results of 0 or 1 but not for 2 or more.
            var __AddHeader = __Response != null && ctxi.Format.Validity.Depth() <= 1;
            if (__AddHeader)
            {
                var __PageHeaders = __Response.CreateResponse();
                // SAMEORIGIN lets browsers frame the page only from its own origin, and it is set
                // before the body is written.
                __PageHeaders.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // In this verbatim string, doubled quotes become single quotes and backslashes are
            // literal, so the Windows services path prints exactly as typed with no escaping. The
            // relative stylesheet and script paths resolve against the page's own URL.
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
            <h1> SAP Connection</h1>




<p>MelmeTro Connect allows you to set up a connection to a SAP System using any of the following methods, depending on which platform of the application you are using. Select a method in the Connect Type menu:
</p>

<p><b>Windows</b></p>

<p>
<ul><li>NetWeaver RFC SDK</li><li>Classic RFC SDK</li><li>Classic RFC SDK with Unicode Support</li><li>SOAP (Send-only)</li></ul>
</p>

<p><b>Java</b></p>

<p>
<ul><li>Java Connector (JCO)</li><li>SOAP (Send-only)</li></ul>
</p>

<p>
<h2>Using NetWeaver RFC SDK</h2>
</p>

<p>The following libraries from the NetWeaver RFC SDK must be placed into the www folder of MelmeTro Connect:

<ul><li>sapnwrfc.dll</li><li>icudt30.dll</li><li>icuin30.dll</li><li>icuuc30.dll</li><li>libicudecnumber.dll</li><li>libsapucum.dll</li></ul>

Note that the .dll names may be different depending on the version of the SAP RFC SDK installed. The examples above are for version 3.0.
</p>

<p>Also note that you will need to add the ""sapgw00"" service to your listed services for the NetWeaver SDK connection to work on your client machine.  This can be added to the services file at the location ""C:\Windows\System32\drivers\etc\services"".
</p>

<p>
<h2>Using Classic RFC SDK</h2>
</p>

<p>The non-Unicode library does not require anything other than librfc32.dll. Place librfc32.dll into the www folder for MelmeTro Connect. Please note that these libraries are provided in both x86 and x64, so you must use the same platform that the process is using. If the application is running on on a 64-bit version of Windows, the process is 64-bit. 
</p>

<p>
<h2>Using Classic RFC SDK with Unicode support</h2>
</p>

<p>The following libraries from the SAP RFC SDK must be placed into the www folder of MelmeTro Connect:
<ul><li>librfc32u.dll</li><li>icudt30.dll</li><li>icuin30.dll</li><li>icuuc30.dll</li></ul>
Note that the .dll names may be different depending on the version of the SAP RFC SDK installed. The examples above are for version 3.0.
 Please note that these libraries are provided in both x86 and x64, so you must use the same platform that the process is using. If the application is running on on a 64-bit version of Windows, the process is 64-bit. 
</p>

<p>
<h2>Using the Java Connector</h2>
</p>

<p>In order to use the Java Connector, the sapjco3.jar must be added to the lib folder of your Java servlet container. 
</p>

<p>
<h2>Using SOAP</h2>
</p>

<p>SOAP can only be used for sending IDocs to SAP.  In order to receive IDocs from SAP, a different connection type must be used.  </p>

<p>Note that this requires enabling SOAP connections on the SAP system.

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
            // The two markers follow the body and sit after the closing script tags.
            PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
            PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
        }

        /// <summary>
        /// Returns this page as its own root keyword; no new object is created.
        /// </summary>
        public HelpPageBase GetRootKeyWord()
        {
            HelpPageBase NodeInstance = this;
            return NodeInstance;
        }

        public void ExecRSB(ScriptContext ctxi)
        {
            // Delegates to the static ApplyContext with this page; nothing is written here
            // directly.
            HelpPageBase.ApplyContext(this, ctxi);
        }

        /// <summary>
        /// The generic parameter accepts any Stream subtype without a cast at the call site.
        /// Because T0 is constrained to Stream, Length is available on it.
        /// </summary>
        internal static long GetStreamLength<T0>(T0 stream, int key1, int key2) where T0 : System.IO.Stream
        {
            // Stream.Length throws NotSupportedException for streams that cannot seek, such as
            // many network streams, and ObjectDisposedException after disposal. Nothing here
            // catches either, so both reach the caller.
            return stream.Length;
        }
    }
}
