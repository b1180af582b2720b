/*
 * Renders the IIS 8 and 8.5 help page as HTML. Exec may first set an X-Frame-Options response
 * header, then writes a fixed sequence of markup fragments through PrintElement.WriteOutput to the
 * given ScriptContext: the shared page head and layout, this page's instructions, the shared
 * closing layout and scripts, and two content markers. The class also serves as an
 * IKeywordResolver: it returns itself as the root keyword and hands itself and a context to
 * HelpPageBase.ApplyContext.
 */
using System;

using System.Collections.Generic;
using QuadeRix;
namespace MelmeTro.help.mft{
/// <summary>
/// Stateless page class, so every Exec call writes the same HTML; only the header step depends on
/// the context and the wrapper.
/// </summary>
internal sealed class  pg_serveriis8dot5_rst : HelpPageBase ,IKeywordResolver{

 /// <summary>
 /// Passes three nulls and "*" to HelpPageBase; the body is empty, so this class sets no state of
 /// its own.
 /// </summary>
 public pg_serveriis8dot5_rst() : base(null, null, null,"*")
	{

	}

/// <summary>
/// Each WriteOutput call adds one fragment to ctxi in call order. The first fragment opens table,
/// cell and div elements that only the fragment written fourth closes, so reordering or dropping
/// calls breaks the nesting of the page.
/// </summary>
protected internal  override void Exec(ScriptContext ctxi)
{
 				// If CreateWrapper returns null, the header step is skipped and the page body is
 				// still written in full.
 				IFileAccessor gci=ContextFactory.CreateWrapper();
				if (gci!=null)
				{
						// Only the header depends on this test. If Depth() returns 0 or 1, the
						// header is set; if it returns 2 or more, it is not. The HTML written
						// below is the same in both cases.
						if(ctxi.Format.Validity.Depth()<=1)
						{		IDirectoryWriter lNgw;
								lNgw=gci.CreateResponse();
								// With SAMEORIGIN, browsers let this response be shown in a frame
								// only by a page of the same origin. This step runs before any
								// fragment is written.
								lNgw.SetHeader("X-Frame-Options","SAMEORIGIN");
						}

			}
// Stylesheets are linked by paths relative to the page's own location, so moving the page would
// break them. The fragment ends inside the open content div, after the page heading.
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
            <h1> IIS 8 and 8.5</h1>



".Replace(@""""+ @"", @""""),false,false),ctxi);
// One paragraph that names the IIS and Windows versions the instructions cover.
PrintElement.WriteOutput(new PrintElement(@"<p>In this section, you will configure the MelmeTro Connect Web application in IIS 8.5 (Windows Server 2012 R2) or in IIS 8 (Windows Server 2012 and Windows 8).



".Replace(@""""+ @"", @""""), false,false),ctxi);

// Holds the steps themselves. The Troubleshooting link is relative and resolves against this
// page's location.
PrintElement.WriteOutput(new PrintElement(@"
<h2>Create a New Web Application</h2>
</p>

<p>Host the application on your website.
<ol><li>In the IIS Manager, expand the node for your server in the Connections panel.</li><li>Expand the Sites node, right-click your website, and click Add Application. This tutorial uses the default website. </li><li>In the Add Application dialog that is displayed, enter the following information:
<p /><center><table class='table'><tr style='display: none;'><td /><td /></tr><tr><td style=""white-space:nowrap"">Alias</td><td>The name for the application; for example, ""melmetro"".</td></tr><tr><td style=""white-space:nowrap"">Application Pool</td><td>The application pool associated with the application. This tutorial uses ""DefaultAppPool"".</td></tr><tr><td style=""white-space:nowrap"">Physical Path</td><td>The path to the www directory, in the directory where the application was installed.  The default installation directory is C:\Program Files\MelmeTro\MelmeTro Connect.</td></tr></table></center><p /></li></ol>


<h2>Configure Permissions</h2>
</p>

<p>The application must be able to access the www folder and data folder, located in the installation directory. Allow access to the application pool associated with the application:
<ol><li>Right-click the folder and click Properties. On the Security tab, click Edit -> Add. </li><li>In the ""Enter the object names to select"" box, enter the following: IIS AppPool\<i>your-application-pool</i>. For example, enter IIS AppPool\DefaultAppPool.</li><li>Ensure that the application pool has the following permissions:

<p><ul><li>Read
  </li><li>Write
  </li><li>Modify
  </li><li>Read & Execute
  </li><li>List Folder Contents</li></ul></p>
</li></ol></p>

<p><i>Note</i>: You can also use the command line to allow access to the application pool. For example:

<br/><pre>icacls ""www"" /grant ""IIS APPPOOL\DefaultAppPool"":(OI)(M)</pre></p>

<p>
<h2>Prevent Application Processes from Unloading</h2>
</p>

<p>IIS can shut down a Web application for several reasons, including when an idle timeout is exceeded, or when it deems the application pool's resource use is too high. This may halt background tasks from occurring in your application. Ensure that the application stays running by modifying the following settings:
<ol><li>

<p>Enable the optional Application Initialization feature.</p>


<p>In Windows Server 2012 and Windows Server 2012 R2, open Server Manager and click -> Dashboard -> Quick Start -> Add Roles and Features. The Add Roles and Features Wizard is displayed. In the Server Roles step, click Web Server (IIS) -> Web Server -> Application Development -> Application Initialization.</p>


<p>In Windows 8, open the Control Panel and click Programs and Features -> Turn Windows Features On or Off. Click Internet Information Services -> World Wide Web Services -> Application Development Features -> Application Initialization.</p>
</li><li>In the IIS Manager, click Application Pools in the Connections pane.</li><li>In the workspace, right-click the application pool and click Advanced Settings.</li><li>

<p>In the General settings, set Start Mode to ""AlwaysRunning"". In the Process Model settings, set the Idle Timeout property to 0.</p>


<p>If you are using IIS 8, you will also need to ensure that the Start Automatically property in the General settings is set to True. </p>
</li><li>In the Connections pane, right-click the Web application associated with the application and click Manage Application -> Advanced Settings. In the Preload Enabled menu, select True.</li></ol>


<h2>Confirm Settings</h2>
</p>

<p>To open the application, navigate to http://localhost/melmetro. If you are getting any errors, see <a href=""pg_iistrouble.rst"">Troubleshooting</a>.</p>



", false,false),ctxi);

// Closes the content, wrapper and frame divs, the cell, the row and the layout table opened by the
// first fragment, then loads the highlighter and help scripts. Because the scripts load after the
// body markup, that markup is already parsed when they run.
PrintElement.WriteOutput(new PrintElement(@"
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
  






".Replace(@""""+ @"", @""""),false,false),ctxi);

// The two markers are written one after the other, after all layout markup, with nothing between
// them.
PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->",false,false),ctxi);
PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->",false,false),ctxi);
}
		/// <summary>
		/// The page is its own root keyword, so the result is always this instance and never null.
		/// </summary>
		public HelpPageBase GetRootKeyWord()
		{
			HelpPageBase aDA=this;
				return aDA;
		}

        /// <summary>
        /// Delegates all the work to HelpPageBase.ApplyContext, passing this page together with the
        /// given context.
        /// </summary>
        public void ExecRSB(ScriptContext ctxi)
		{
  HelpPageBase.ApplyContext(this, ctxi);
			
		}
	}
}
