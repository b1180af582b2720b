/*
 * Renders a static help page on starting the server on Windows and in a Java servlet container.
 * Like the other help pages, Exec may add a same-origin framing header, then writes one fixed HTML
 * body followed by begin and end markers. ExecRSB defers to HelpPageBase.ApplyContext, and the
 * page is its own root keyword.
 */
using QuadeRix;
namespace MelmeTro.help.mft
{
    internal sealed class pg_startservermft_rst : HelpPageBase, IKeywordResolver {
        /// <summary>
        /// Fixed base arguments, three nulls and "*", with nothing taken from the caller.
        /// </summary>
        public pg_startservermft_rst() : base(null, null, null, "*") {}
        protected internal override void Exec( ScriptContext ctxi) {
            IFileAccessor accessor = ContextFactory.CreateWrapper();
            IDirectoryWriter writer;
            // Once the accessor is present and Validity.Depth() is at most 1, the frame restriction is
            // added. Otherwise the page still renders.
            if (accessor!=null && ctxi.Format.Validity.Depth() <= 1) {
                // Obtained only when both checks pass, so a Depth() of 2 leaves no writer and no
                // header.
                writer = accessor.CreateResponse();
                // SAMEORIGIN lets browsers frame the page only from the same origin.
                writer.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // Written verbatim in one call. The doubled quotes in the literal come out as single
            // quotes, and the relative paths resolve against the URL the page is served from.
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
            <h1> Starting the Server</h1>



<p>
<h2>Windows</h2>
</p>

<p></p>

<p>The Windows edition comes with a stand-alone server, which you can access by right-clicking the MelmeTro Connect icon on the system tray. 
</p>

<p>If it is not already running, accessing the application from the Windows Start menu automatically launches the server.</p>

<p>To launch the Web interface for the application, point your browser to the default port and address that the application binds to or double-click the MelmeTro Connect icon in the system tray.
</p>

<p>
<h2>Java</h2>
</p>

<p>
The application can be run with any Java Web server, such as Tomcat, JBoss, WebLogic, WebSphere, or Jetty. 
The Java version includes a WAR file, which is deployable to any Java servlet container.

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
            // The markers come after the body, begin then end, with nothing between them.
            PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
            PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
        }//end function Exec

        /// <summary>
        /// Returns this, so the resolver and the page are one object.
        /// </summary>
        public HelpPageBase GetRootKeyWord() { return this;}
        public void ExecRSB(ScriptContext ctxi) {
            // Forwards the page and the context to HelpPageBase.ApplyContext without running Exec
            // here.
            HelpPageBase.ApplyContext(this, ctxi);
        }
    }//end class

}//end namespace
