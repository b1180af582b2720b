/*
 * Renders the IIS 6 setup help page and carries a small ArrayList-to-typed-array helper. Exec may
 * set an X-Frame-Options header when a response wrapper exists. It then writes a fixed HTML body
 * and two markers through PrintElement.WriteOutput, all on one ScriptContext. The body explains
 * how to create a virtual directory and map the .rst and .rsb extensions to the ASP.NET handler.
 * It also covers granting the application pool identity Modify, Read & Execute, List Folder
 * Contents, Read and Write on the www and data folders, and keeping the pool alive with periodic
 * requests. GetRootKeyWord resolves to the page itself, and ExecRSB delegates to
 * HelpPageBase.ApplyContext.
 */
using System;
using QuadeRix;
using System.Web;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Collections;
using System.Data.Common;
using System.Data.SqlTypes;

namespace MelmeTro.help.mft
{
/// <summary>
/// Holds no fields, so repeated requests differ only in whether the header is set.
/// </summary>
internal sealed class pg_serveriis6_rst : HelpPageBase, IKeywordResolver
{
	/// <summary>
	/// Forwards three nulls and "*" to HelpPageBase, the same arguments the other server setup
	/// pages pass.
	/// </summary>
	public pg_serveriis6_rst():base(null, null, null, "*")
	{
	}
	/// <summary>
	/// The order is fixed: the header decision first, then the body, then the begin and end
	/// markers. Reordering the writes reorders the emitted HTML.
	/// </summary>
	protected internal override void Exec(ScriptContext ctxi)
	{
		IFileAccessor accessor = ContextFactory.CreateWrapper();
		// The test short-circuits, so Depth() is only evaluated after a non-null accessor is
		// confirmed. A null accessor or a Depth() above 1 leaves the header unset but still
		// renders the page.
		if (accessor != null && ctxi.Format.Validity.Depth() <= 1)
		{
			IDirectoryWriter httpHeaderControl = accessor.CreateResponse();
			// SAMEORIGIN is the standard X-Frame-Options value that limits framing of this
			// response to pages of the same origin.
			httpHeaderControl.SetHeader("X-Frame-Options", "SAMEORIGIN");
		}

		#line 1 "ui/help/help/server_iis6.rst"
	// The permissions section tells the reader to find the pool identity under the virtual
	// directory's Properties and then grant that identity folder rights. Its troubleshooting link
	// is the relative pg_iistrouble.rst, so it resolves beside this page.
	PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> IIS 6</h1>\r\n\r\n\r\n\r\n\r\r\n<p>This section shows how to  configure the application in IIS 6 (Windows Server 2003).</p>\r\r\n\r\r\n<p>\r\n\r\r\n<h2>Create a Virtual Directory</h2>\r\r\n</p>\r\r\n\r\r\n<p>Host the application on your website. This tutorial uses the default website.\r\n<ol><li>In the IIS Manager, navigate to Console Root -> Local Computer -> Default Web Site.</li><li>Right-click Default Web Site and click New -> Virtual Directory to open the Virtual Directory Creation Wizard. Enter the values below at the necessary stages:\r\n    <p /><center><table class='table'><tr style='display: none;'><td /><td /></tr><tr><td style=\"white-space:nowrap\">Alias</td><td>The name of your application; for example, \"melmetro\".\r\n      </td></tr><tr><td style=\"white-space:nowrap\">Directory</td><td>The directory where the application was installed. The default installation directory is C:\\Program Files\\MelmeTro\\MelmeTro Connect.\r\n      </td></tr><tr><td style=\"white-space:nowrap\">Access Permissions</td><td>The required access permissions:\r\n        <ul><li>Read\r\n          </li><li>Run\r\n          </li><li>Execute\r\n        </li></ul>\r\n    </td></tr></table></center><p /></li></ol>\r\n\r\n\r\n\r\r\n<h2>Associate MelmeTro Connect File Types with IIS</h2>\r\r\n</p>\r\r\n\r\r\n<p>Assign the ASP.NET executable to file types used by the application.\r\n\r\n<ol><li>If you do not know which version of ASP.NET you are using, you can determine it by right-clicking the virtual directory for the application and then clicking Properties -> ASP.NET. The version is shown in the dialog that is displayed.</li><li>Right-click the virtual directory for the application and click Properties -> Virtual Directory -> Configure.</li><li>Add the two application extension mappings .rst and .rsb.</li><li>Specify the path to the executable that handles these \r\n    files. Adjust the path according to the version of ASP.NET that you are using; the application requires a minimum ASP.NET version of 2.0. The typical path used by version 2.0 is C:\\WINDOWS\\Microsoft.NET\\Framework\\v2.0\\aspnet_isapi.dll. Note that if your system runs on a 64-bit CPU you will have a Framework64 directory in place of Framework.</li></ol>\r\n\r\n\r\r\n<h2>Configure Permissions</h2>\r\r\n</p>\r\r\n\r\r\n<p> \r\nThe application must be able to access the www folder and data folder, located in the installation directory.\r\n\r\nAllow access to the service account that the application pool process runs under. The name of the service account is the same as the identity of the application pool. First, determine the application pool identity.\r\n  <ol><li>      Right-click on the virtual directory representing the application and then click \r\n      Properties.\r\n    </li><li>      In the Virtual Directory tab, note the value in the \r\n      \"Application pool\" field. This value is typically DefaultAppPool.\r\n    </li><li>      Cancel out of this dialog and expand the Application Pools node in the \r\n      navigation panel. Right-click on the application pool you identified in the previous step and select\r\n      Properties. Note the application pool identity.\r\n    </li></ol>\r\n</p>\r\r\n\r\r\n<p> You can use Windows Explorer to grant access to the application pool identity, in the same way you would assign permissions to a Windows user.\r\n\r\n<ol><li>      In Windows Explorer, right-click the directory and click Properties. On the Security tab, click -> Edit -> Add. In the \"Select Users or Groups\" dialog, enter the application pool identity. \r\n    </li><li>      In the folder properties dialog, click Edit and ensure that the application pool identity has the following permissions:\r\n      \r\r\n<p>      <ul><li>Modify\r\n        </li><li>Read & Execute\r\n        </li><li>List Folder Contents\r\n        </li><li>Read\r\n        </li><li>Write\r\n      </li></ul>\r\n    </p>\r\r\n</li></ol>\r\n   \r\n\r\r\n<h2>Prevent Application Processes from Unloading</h2>\r\r\n</p>\r\r\n\r\r\n<p>IIS can shut down a Web application for several reasons, including when an idle timeout is exceeded, or when it deems the application pool's resource use is too high. This may halt background tasks from occurring.</p>\r\r\n\r\r\n<p>This version of IIS does not have configuration settings to always keep the Web application running. To ensure that the application pool is always running so that background tasks, you will need to configure a script to issue an HTTP request to the application periodically. \r\n\r\n\r\r\n<h2>Confirm  Settings</h2>\r\r\n</p>\r\r\n\r\r\n<p>Navigate to http://localhost/melmetro. If you are getting any errors, see <a href=\"pg_iistrouble.rst\">Troubleshooting</a>.</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
	// The begin and end markers are emitted one right after the other, so nothing appears between
	// them in the output.
	PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);

	#line 192 "ui/help/help/server_iis6.rst"
	PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
	}

	public HelpPageBase GetRootKeyWord()
	{
	// Returning this makes the page its own root keyword.
	return this;

	}


	public void ExecRSB(ScriptContext ctxi)
	{
	// Page handling on this path is passed to HelpPageBase.ApplyContext along with this instance;
	// the method itself writes nothing.
	HelpPageBase.ApplyContext(this, ctxi);
	}

	/// <summary>
	/// The generic constraints only narrow the arguments: T0 must be a Type and T1 an ArrayList.
	/// The actual work is ArrayList.ToArray(Type). For example, an ArrayList holding 1 and 2 with
	/// typeof(int) yields an int array {1, 2}.
	/// </summary>
	internal static Array ToTypedArray<T0, T1>(T1 list, T0 elementType, short key1, int key2) where T0 : Type where T1 : ArrayList
	{
	// A null elementType makes ToArray throw ArgumentNullException. An element that cannot be
	// stored as elementType throws InvalidCastException. An empty list gives a zero-length array
	// of that type.
	return list.ToArray(elementType);
	}
}
}
