/*
 * Renders a static help page on system requirements. Exec may set a same-origin framing header,
 * then writes one fixed HTML body and two markers to the script context. ExecRSB defers to
 * HelpPageBase.ApplyContext, and the page serves as its own root keyword.
 */
using System;
using QuadeRix;
namespace MelmeTro.help.mft
{
    internal sealed class pg_startrequirementsmft_rst : HelpPageBase, IKeywordResolver {
        /// <summary>
        /// Uses the same fixed base arguments as the other help pages: three nulls and "*".
        /// </summary>
        public pg_startrequirementsmft_rst() : base(null, null, null, "*") {}
        protected internal override void Exec( ScriptContext ctxi) {
            IFileAccessor accessor = ContextFactory.CreateWrapper();
            IDirectoryWriter writer;
            // Both checks must pass for the header to be set. A null accessor, or a Depth() result
            // of 2 or more, leaves the response without it, while the body below is written in
            // every case.
            if (accessor!=null && ctxi.Format.Validity.Depth() <= 1) {
                writer = accessor.CreateResponse();
                // With SAMEORIGIN, browsers display the page inside a frame only when the parent
                // has the same origin.
                writer.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // The body is one verbatim literal, so each doubled quote becomes a single quote in
            // the output, and no value is inserted at run time.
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
            <h1> System Requirements</h1>



<p>
<h2>Windows</h2>
</p>

<p>
<ul><li>Windows Vista/Windows Server 2008 or higher.
  </li><li>.NET Framework 2.0 or higher.
  </li><li>500 MB RAM required. 1+ GB recommended.
  </li><li>Adequate free disk space for transmission logging and writing received files.</li></ul>
</p>

<p><i>Note</i>: To use earlier versions of Windows, you must host the application in IIS.
  </p>

<p>
<h2>Unix / Mac</h2>
</p>

<p>
<ul><li>Java Runtime Environment (JRE) 1.5 or higher.
  </li><li>Java servlet container, such as Tomcat, JBoss, WebLogic, WebSphere, Jetty, etc.
  </li><li>500 MB RAM required. 1+ GB recommended.
  </li><li>Adequate free disk space for transmission logging and writing received files.</li></ul>
</p>

<p>
<h2>Internet Connection</h2>
</p>

<p>
If the application must connect with external systems, you may need the following:

<ul><li>A persistent Internet connection.
  </li><li>An external IP address for the system running the application.
  </li><li>Firewall/proxy access to communicate with the external system.</li></ul>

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
            // The two markers follow the body, with nothing written between them.
            PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
            PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
        }//end function Exec

        /// <summary>
        /// Returning this means the page resolves to itself as the root keyword.
        /// </summary>
        public HelpPageBase GetRootKeyWord() { return this;}
        public void ExecRSB(ScriptContext ctxi) {
            // Only forwards this page and the context; any further work happens in
            // HelpPageBase.ApplyContext.
            HelpPageBase.ApplyContext(this, ctxi);
        }
    }//end class

}//end namespace
