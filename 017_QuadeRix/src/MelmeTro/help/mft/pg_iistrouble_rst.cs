/*
 * Renders a fixed troubleshooting help page for running the web application under a web server,
 * listing common errors and their remedies. Exec may first set a header that restricts framing to
 * the same origin, then writes the page's HTML in one block and two marker strings afterwards. The
 * page answers keyword resolution with itself, and ExecRSB passes it to the base class with the
 * context. The nested EndpointPair class only groups two string lists; no method in this class
 * creates or reads it.
 */
namespace MelmeTro.help.mft
{
   using System;
   using QuadeRix;
   
   /// <summary>
   /// Source file for page "Troubleshooting".
   /// </summary>
   internal sealed class pg_iistrouble_rst :
            QuadeRix.HelpPageBase,
            QuadeRix.IKeywordResolver
   {
      /// <summary>
      /// A plain holder for two StringList references; nothing in it checks or links the two.
      /// </summary>
      internal sealed class EndpointPair
      {
         /// <summary>
         /// Starts out null, as does Second, because the constructor assigns neither, so readers
         /// must handle null until both are set.
         /// </summary>
         internal StringList First; 
         internal StringList Second;

         /// <summary>
         /// Internal, so only code in the same assembly can create a pair; it sets nothing.
         /// </summary>
         internal EndpointPair()
         {
         }
      }     

      /// <summary>
      /// All base constructor values are constants, so each instance of the page is set up the same
      /// way.
      /// </summary>
      public pg_iistrouble_rst ()
         : base (null, null, null, "*")
      {
         
      }


      /// <summary>
      /// Writes the full page in one pass; the order of header, body and markers is fixed by the
      /// sequence of calls below.
      /// </summary>
      protected internal override void Exec(ScriptContext ctxi)
      {
         IFileAccessor cnttx = ContextFactory.CreateWrapper();
         // With a wrapper and a Validity depth of 1 the header is set; with a depth of 3, or no
         // wrapper at all, it is skipped but the page is still written.
         if (cnttx != null &&
            ctxi.Format.Validity.Depth () <= 1)
         {
            IDirectoryWriter response = cnttx.CreateResponse();
            // SAMEORIGIN stops browsers from framing the page from another origin; it is set
            // before the body because HTTP headers come first.
            response.SetHeader("X-Frame-Options", "SAMEORIGIN");
         }
         // Being a verbatim string, backslashes pass through unchanged, so a path such as
         // C:\WINDOWS\Microsoft.NET reaches the page exactly as typed. Doubled quotes become
         // single ones, as in overrideModeDefault=""Deny"" written as overrideModeDefault="Deny".
         // The pre blocks keep their line breaks and leading spaces in the output, so the sample
         // console output keeps its layout.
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
            <h1> Troubleshooting</h1>




<p>The sections below provide resolutions for several common errors.</p>

<p><b>The application stops responding some time after I log out.</b>
</p>

<p>IIS is possibly unloading your application after it times out from inactivity. By default, IIS terminates the worker process assigned to the application after 20 minutes of inactivity. The section ""Prevent Application Processes from Unloading"", in the steps to set up your version of IIS, explains how to override this feature:</p>

<p>In IIS 7.5, 8, and 8.5, you can ensure the application stays running by modifying configuration settings in the IIS Manager.</p>

<p>Versions of IIS before IIS 7.5 do not have configuration settings to always keep the Web application running. To ensure that the application pool is always running so that background tasks will occur, you will need to configure a script to issue an HTTP request to the application periodically.
</p>

<p><b>Visiting http://localhost/application results in a ""Page Cannot Be Displayed"" error (an HTTP 404 error).</b>
</p>

<p>This can happen if ASP.NET is not enabled. To confirm this visit, http://localhost/melmetro/favicon.ico. If this page loads successfully 
then ASP.NET is not enabled.

</p>

<p>If you are running IIS7 or higher, open Control Panel -> Programs (or Programs and Features) -> Turn Windows Features On or Off -> Internet Information Services -> World Wide Web Services -> Application Development Features. Check the box next to ASP.NET.
</p>

<p>If you are using Windows Server 2003 open the Internet Information Services Manager, expand the local computer node, and click Web Service Extensions -> ASP.NET -> Allow. You may also need to follow the steps below.
</p>

<p>If you are running IIS 6 or earlier open the Windows command prompt, navigate to the .NET Framework version installation, such as C:\WINDOWS\Microsoft.NET\Framework\v2.0.50727, and run the command ""aspnet_regiis -i"". You may have to change ""Framework"" to ""Framework64"" 
if you are using a 64-bit processor. The output will resemble the following: 

<br/><pre>  C:\WINDOWS\Microsoft.NET\Framework\v2.0.50727>aspnet_regiis -i
  Start installing ASP.NET (2.0.50727).
  ...
  Finished installing ASP.NET (2.0.50727).</pre>
</p>

<p>Restart IIS by issuing the iisreset command. The output will resemble the following: 
  
<br/><pre>  C:\WINDOWS\Microsoft.NET\Framework\v2.0.50727>iisreset

  Attempting stop...
  Internet services successfully stopped
  Attempting start...
  Internet services successfully restarted</pre>
</p>

<p><b>The section is locked at a parent level. Locking is either by default (overrideModeDefault=""Deny""), or set explicitly by a location tag with overrideMode=""Deny"" or the legacy allowOverride=""false"". </b></p>

<p>In IIS 8 and 8.5, this error can occur if ASP.NET is not installed:  First, determine the version of the ASP.NET CLR that is used by your application pool. You will need to install the version of ASP.NET that ships the same ASP.NET CLR. For example, ASP.NET 4.5 uses CLR version 4.0. You can find the CLR version in the IIS Manager: Click Application Pools in the Connections panel. The .NET CLR Version property is displayed in the list of application pools.</p>

<p>In Windows Server 2012, open Server Manager and click Dashboard -> Quick Start -> Add roles and features. In the Add Roles and Features Wizard that is displayed, click Web Server (IIS) -> Web Server -> Application Development. Select the appropriate version of ASP.NET.</p>

<p>In Windows 8, open the Control Panel and click Programs and Features -> Turn Windows Features On or Off. Click Internet Information Services -> World Wide Web Services -> Application Development Features -> Application Development. Select the appropriate version of ASP.NET.</p>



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
         // Both markers come after the body, one right after the other.
         PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
         PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
      }

      public QuadeRix.HelpPageBase GetRootKeyWord ()
      {
         // Returns the page itself, so keyword resolution on it never moves to a different object.
         return this;
      }

      public void ExecRSB (QuadeRix.ScriptContext ctxi)
      {
         // Passes this page and the context to the shared base routine, which does the work for
         // this entry point.
         QuadeRix.HelpPageBase.ApplyContext (this, ctxi);
      }
   }
}
