/*
 * Renders the IIS 7 and 7.5 setup help page and includes a helper that turns an int into bytes.
 * Exec may set an X-Frame-Options header when a response wrapper is available. It then makes three
 * PrintElement.WriteOutput calls on the same ScriptContext: the HTML body, a begin marker and an
 * end marker. The body explains adding the site as an application, granting folder rights to IIS
 * AppPool accounts (with an icacls example), and keeping the pool running. For IIS 7.5, keeping it
 * running means setting Start Automatically, an Idle Timeout of 0, startMode AlwaysRunning,
 * autoStart and preloadEnabled. GetRootKeyWord returns the page itself, and ExecRSB defers to
 * HelpPageBase.ApplyContext.
 */
using System;
using QuadeRix;
using System.Web;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Data.Common;
using System.Data;
using System.Data.SqlTypes;

namespace MelmeTro.help.mft
{
/// <summary>
/// Like the other server pages, it has no fields. Its output is fixed text plus one conditional
/// header.
/// </summary>
internal sealed class pg_serveriis7dot5_rst : HelpPageBase, IKeywordResolver
{
	/// <summary>
	/// Hands three nulls and "*" to HelpPageBase and adds no state of its own.
	/// </summary>
	public pg_serveriis7dot5_rst():base(null, null, null, "*")
	{
	}
	/// <summary>
	/// The header is decided before any body text goes through the context, and the three writes
	/// appear in the output in call order.
	/// </summary>
	protected internal override void Exec(ScriptContext ctxi)
	{
		IFileAccessor accessor = ContextFactory.CreateWrapper();
		// A missing wrapper or a Depth() above 1 drops only the header step; the HTML below is
		// still written. For example, Depth() of 0 or 1 with a wrapper present sets the header.
		if (accessor != null && ctxi.Format.Validity.Depth() <= 1)
		{
			IDirectoryWriter httpHeaderControl = accessor.CreateResponse();
			// Under the HTTP standard, SAMEORIGIN lets browsers frame this response only from
			// pages on the same origin.
			httpHeaderControl.SetHeader("X-Frame-Options", "SAMEORIGIN");
		}

		#line 1 "ui/help/help/server_iis7dot5.rst"
	// The configuration samples inside the pre blocks are part of this one string literal.
	// Changing the pool name or application path in the text changes only what readers see, not
	// any server setting. The relative link pg_iistrouble.rst resolves next to this page.
	PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> IIS 7 and 7.5</h1>\r\n\r\n\r\n\r\n\r\r\n<p>This section shows how to configure the application in IIS 7.5 (Windows 7 or Windows Server 2008 R2) or in IIS 7 (Windows Vista or Windows Server 2008).\r\n\r\r\n<h2>Create a New Web Application</h2>\r\r\n</p>\r\r\n\r\r\n<p>Host the application on your website.\r\n<ol><li>In the IIS Manager, expand the node for your server in the Connections panel.</li><li>Expand the Sites node, right-click your website, and click Add Application. This tutorial uses the default website.</li><li>In the Add Application dialog that is displayed, enter the following information:\r\n<p /><center><table class='table'><tr style='display: none;'><td /><td /></tr><tr><td style=\"white-space:nowrap\">Alias</td><td>The name of the application; for example, \"melmetro\".\r\n  </td></tr><tr><td style=\"white-space:nowrap\">Application pool</td><td>The application pool associated with the application. This tutorial uses \"DefaultAppPool\".\r\n  </td></tr><tr><td style=\"white-space:nowrap\">Physical path</td><td>The path to the www directory in the directory where the application was installed. The default installation directory is C:\\Program Files\\MelmeTro\\MelmeTro Connect.</td></tr></table></center><p /></li></ol>\r\n\r\n\r\r\n<h2>Configure Permissions</h2>\r\r\n</p>\r\r\n\r\r\n<p>The application must be able to access the www folder and data folder, located in the installation directory.\r\nAllow access to the application pool identity associated with the application:\r\n<ol><li>Right-click the folder and click Properties. On the Security tab, click Edit -> Add. </li><li>In the \"Enter the object names to select\" box, enter the following: IIS AppPool\\<i>your-application-pool</i>. For example, IIS AppPool\\DefaultAppPool.</li><li>Ensure that the application pool has the following permissions:\r\n\r\r\n<p>    <ul><li>Modify\r\n      </li><li>Read & Execute\r\n      </li><li>List Folder Contents\r\n      </li><li>Read\r\n      </li><li>Write\r\n    </li></ul></p>\r\r\n</li></ol></p>\r\r\n\r\r\n<p><i>Note</i>: You can also use the command line to allow access to the application pool. For example:\r\n\r\n<br/><pre>icacls \"www\" /grant \"IIS APPPOOL\\DefaultAppPool\":(OI)(M)</pre></p>\r\r\n\r\r\n<p>\r\r\n<h2>Prevent Application Processes from Unloading</h2>\r\r\n\r\n</p>\r\r\n\r\r\n<p>IIS can shut down a Web application for several reasons, including when an idle timeout is exceeded, or when it deems the application pool's resource use is too high. This may halt background tasks from occurring.\r\n</p>\r\r\n\r\r\n<p>IIS 7 does not have configuration settings to always keep the Web application running. In order to ensure that the application pool is always running, so that background tasks will occur, you will need to configure a script to issue an HTTP request to the application periodically. \r\n</p>\r\r\n\r\r\n<p>In IIS 7.5, you can ensure that the application stays running by modifying the following settings:\r\n<ol><li>Install the \r\n    Application Initialization Extension for IIS 7.5. You can download it at http://www.iis.net/download/ApplicationInitialization.</li><li>In the IIS Manager, click Application Pools in the Connections panel.</li><li>In the workspace, right-click the application pool and click Advanced Settings. </li><li>In the General settings, ensure that Start Automatically is set to True. In the Process Model settings, set the Idle Timeout property to 0.</li><li>Modify the settings for the application pool entry in the ApplicationHost.config file, located in C:\\Windows\\System32\\inetsrv\\config\\. Add <i>startMode=\"AlwaysRunning\"</i> and <i>autoStart=\"True\"</i> to the appropriate <applicationPools> entry. For example:\r\n<br/><pre>  <applicationPools>\r\n    <add name=\"DefaultAppPool\" managedRuntimeVersion=\"v4.0\" startMode=\"AlwaysRunning\" autoStart=\"true\"/>\r\n  </applicationPools></pre></li><li>In your ApplicationHost.config, add the preloadEnabled attribute to the <application> element associated with the application. The application node is a child element of the sites node:\r\n<br/><pre><sites>\r\n<site name=\"Default Web Site\" id=\"1\">\r\n  <application path=\"/melmetro\" applicationPool=\"DefaultAppPool\"  preloadEnabled=\"true\">\r\n  \r\n  ...\r\n  </pre></li></ol>\r\n\r\n\r\r\n<h2>Confirm Settings</h2>\r\r\n</p>\r\r\n\r\r\n<p>To open the application, navigate to http://localhost/melmetro. If you are getting any errors, see <a href=\"pg_iistrouble.rst\">Troubleshooting</a>.</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
	// Nothing is written between this begin marker and the end marker that follows, so the marked
	// section is empty.
	PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);

	#line 174 "ui/help/help/server_iis7dot5.rst"
	PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
	}

	public HelpPageBase GetRootKeyWord()
	{
	// The resolver's root is this same object, so no separate keyword object is created.
	return this;

	}


	public void ExecRSB(ScriptContext ctxi)
	{
	// This path renders through HelpPageBase.ApplyContext with this page and the context, rather
	// than writing HTML here.
	HelpPageBase.ApplyContext(this, ctxi);
	}

	/// <summary>
	/// Returns BitConverter.GetBytes(value): always four bytes in the machine's byte order. For
	/// example, 1 on a little-endian machine gives {1, 0, 0, 0}, and -1 gives four bytes of 255 on
	/// any machine.
	/// </summary>
	internal static byte[] IntToBytes(int value, short key1, int key2)
	{
	// Byte order follows BitConverter.IsLittleEndian. Callers that need a fixed order across
	// machines must check that flag and reverse the array themselves.
	return BitConverter.GetBytes(value);
	}
}
}
