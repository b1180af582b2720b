/*
 * Renders the IIS 5 setup help page into the response held by the ScriptContext. Exec may first
 * set an anti-framing header. It then makes three PrintElement.WriteOutput calls against the same
 * context: one large fixed HTML block followed by a begin marker and an end marker. The HTML
 * covers creating a virtual directory, mapping the .rst and .rsb extensions to the ASP.NET
 * handler, and keeping the process alive with periodic requests. The page keeps no fields, so
 * apart from the header check every call produces identical output.
 */
using System;
using QuadeRix;
using System.Web;
using System.Security.Cryptography.X509Certificates;
using System.Data.Common;
using System.Data.SqlTypes;

namespace MelmeTro.help.mft
{
/// <summary>
/// Besides the HelpPageBase rendering path, it answers IKeywordResolver with itself, so one
/// instance serves as both page and resolver.
/// </summary>
internal sealed class pg_serveriis5_rst : HelpPageBase, IKeywordResolver
{
	/// <summary>
	/// Passes three nulls and "*" to the HelpPageBase constructor; this class supplies no other
	/// construction state.
	/// </summary>
	public pg_serveriis5_rst():base(null, null, null, "*")
	{
	}
	/// <summary>
	/// The header step runs before any WriteOutput call, so the header is requested ahead of the
	/// body text written through the same context.
	/// </summary>
	protected internal override void Exec(ScriptContext ctxi)
	{
		IFileAccessor accessor = ContextFactory.CreateWrapper();
		// The header is skipped if no wrapper comes back or if Depth() is above 1. The body is
		// written in every case; for example, a Depth() of 2 yields the full page without
		// X-Frame-Options.
		if (accessor != null && ctxi.Format.Validity.Depth() <= 1)
		{
			IDirectoryWriter httpHeaderControl = accessor.CreateResponse();
			// By the HTTP header standard, SAMEORIGIN tells browsers to display this response in a
			// frame only when the framing page shares its origin.
			httpHeaderControl.SetHeader("X-Frame-Options", "SAMEORIGIN");
		}

		#line 1 "ui/help/help/server_iis5.rst"
	// Stylesheet, script and link paths are relative, such as ../lib/tree.css and
	// pg_iistrouble.rst, so they resolve against this page's URL. Serving the page from another
	// folder changes which files load.
	PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> IIS 5</h1>\r\n\r\n\r\n\r\n\r\r\n<p>This section shows how to configure the application in IIS 5 (on Windows XP).</p>\r\r\n\r\r\n<p>\r\r\n<h2>Create a Virtual Directory</h2>\r\r\n</p>\r\r\n\r\r\n<p>Host the application on your website. This tutorial uses the default website.\r\n<ol><li>In the IIS Manager, in the Connections panel, navigate to Console Root -> Local Computer -> Default Web Site.</li><li>Right-click Default Web Site and then click New Virtual Directory. This opens the Virtual Directory Creation Wizard. Enter these values at the necessary stages:\r\n    <p /><center><table class='table'><tr style='display: none;'><td /><td /></tr><tr><td style=\"white-space:nowrap\">Alias</td><td>The name of the application. For example, \"melmetro\".\r\n      </td></tr><tr><td style=\"white-space:nowrap\">Directory</td><td>The www directory of the application, located in the installation directory. The default installation directory is C:\\Program Files\\MelmeTro\\MelmeTro Connect.\r\n      </td></tr><tr><td style=\"white-space:nowrap\">Access Permissions</td><td>Enter the following permissions.\r\n        <ul><li>Read\r\n          </li><li>Run\r\n          </li><li>Execute\r\n        </li></ul>\r\n    </td></tr></table></center><p /></li></ol>\r\n\r\n\r\r\n<h2>Associate File Types with IIS</h2>\r\r\n</p>\r\r\n\r\r\n<p>Assign the ASP.NET executable to file types used by the application. \r\n<ol><li>If you do not know which version of ASP.NET you are using, right-click the virtual directory for the application and then click Properties -> ASP.NET. The MelmeTro Connect requires a minimum ASP.NET version of 2.0.  </li><li>Right-click the virtual directory for the application and click Properties -> Virtual Directory -> Configure.</li><li>Add the two application extension mappings .rst and .rsb and specify the path to the executable that handles \r\n    these files. Adjust the path according to the version of ASP.NET you are using. A typical path for version 2.0 is \r\n    C:\\WINDOWS\\Microsoft.NET\\Framework\\v2.0\\aspnet_isapi.dll. If your \r\n    system runs on a 64-bit CPU, the Framework64 folder replaces Framework.\r\n  </li></ol>\r\n\r\n\r\r\n<h2>Prevent Application Processes from Unloading</h2>\r\r\n</p>\r\r\n\r\r\n<p>IIS can shut down a Web application for several reasons, including when an idle timeout is exceeded, or when it deems the application pool's resource use is too high. This may halt background tasks from occurring.</p>\r\r\n\r\r\n<p>This version of IIS does not have configuration settings to always keep the Web application running. In order to ensure that the application pool is always running so that background tasks will occur, you will need to configure a script to issue an HTTP request to the application periodically.\r\n\r\n\r\r\n<h2>Confirm Settings</h2>\r\r\n</p>\r\r\n\r\r\n<p>You can now open http://localhost/melmetro. If you are getting any errors, see <a href=\"pg_iistrouble.rst\">Troubleshooting</a>.</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
	// The begin and end markers are written back to back with nothing between them, so the marked
	// region in the output is empty.
	PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);

	#line 186 "ui/help/help/server_iis5.rst"
	PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
	}

	public HelpPageBase GetRootKeyWord()
	{
	// The resolver's root keyword is this page instance itself; no lookup or allocation takes
	// place.
	return this;

	}


	public void ExecRSB(ScriptContext ctxi)
	{
	// This entry point writes no HTML itself and calls Exec nowhere directly; it hands the page
	// and context to HelpPageBase.ApplyContext.
	HelpPageBase.ApplyContext(this, ctxi);
	}
}
}
