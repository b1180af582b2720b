/*
 * Renders a static help page on logging on to the target system and receiving IDocs, as HTML
 * written piece by piece through PrintElement.WriteOutput into the caller's ScriptContext. Exec
 * may first set an X-Frame-Options header on a response from ContextFactory. It then writes the
 * layout head, the body sections and the closing markup in a fixed order. GetRootKeyWord and
 * ExecRSB fill IKeywordResolver, and a static helper reads a file's last access time only when two
 * integer arguments match.
 */
using System;
using System.IO;
using QuadeRix;
namespace MelmeTro.help.mft
{
	sealed class pg_idoclogon_rst : HelpPageBase, IKeywordResolver
	{
		/// <summary>
		/// Passes three null strings and "*" to HelpPageBase as they stand; the constructor keeps
		/// no state of its own.
		/// </summary>
		public pg_idoclogon_rst() : base((String)null, (String)null, (String)null, "*"){}
		/// <summary>
		/// Output order matters here: the first string opens the layout table and several divs, and
		/// they stay open until the closing string near the end, so every body section has to be
		/// written between those two calls.
		/// </summary>
		protected internal override void Exec(ScriptContext ctxi)
		{
			IFileAccessor accessor;
			// The result may be null; the test below then keeps CreateResponse from being called
			// on it.
			accessor = ContextFactory.CreateWrapper();
			IDirectoryWriter response;
			bool skipHeaders;
			// Headers are skipped when no accessor is available or when ctxi.Format.Validity.Depth() is
			// above 1. The markup is written in both cases, and response stays null.
			skipHeaders = (accessor == null || ctxi.Format.Validity.Depth() > 1);
			response = null;
			if (!skipHeaders)
			{
				response = accessor.CreateResponse();
				// Set before any page markup is written. SAMEORIGIN lets browsers show this page
				// in a frame only when the framing page has the same origin.
				response.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}
			PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Logging on to SAP</h1>\r\n\r\n\r\n\r\n", false, false), ctxi);
			// The 0 to 99 range for System Number is help text only; nothing here checks a value.
			PrintElement.WriteOutput(new PrintElement("\r\r\n<p>The following settings are required for connecting with your SAP system.\r\n\r\n<ul><li><b>SAP Host:</b> Host name of the target system. Host names can be regular host names defined in a \"hosts\" file, an IP address like \"123.123.123.123\", or an SAProuter address such as \"/H/hostname/S/port/H/host/S/port/...\"</li><li><b>System Number:</b> The number by which the target system is defined. The valid range is 0 to 99, but in general, this is 0.</li><li><b>Client:</b> The client authenticating to the SAP system.</li><li><b>User:</b> The user that is authenticating to the SAP system.</li><li><b>Password:</b> The password used to authenticate to the SAP system.</li></ul>\r\n</p>\r\r\n", false, false), ctxi);
			PrintElement.WriteOutput(new PrintElement("\r\r\n<p>\r\r\n<h2>Receiving IDocs from SAP</h2>\r\r\n</p>\r\r\n", false, false), ctxi);
			PrintElement.WriteOutput(new PrintElement("\r\r\n<p>\r\nIn addition to the settings for connecting with SAP, you will need to create an RFC destination for MelmeTro Connect. You can then select the Enable IDoc Receiver option in the Receiver Options section and enter the \r\nprogram Id that you registered in your SAP system for MelmeTro Connect.</p>\r\r\n", false, false), ctxi);
			PrintElement.WriteOutput(new PrintElement("\r\r\n<p></p>\r\r\n", false, false), ctxi);
			PrintElement.WriteOutput(new PrintElement("\r\r\n<p>\r\r\n<h2>Gateway</h2>\r\r\n</p>\r\r\n", false, false), ctxi);
			PrintElement.WriteOutput(new PrintElement("\r\r\n<p>\r\nWhen connecting to your SAP via a Gateway, use the options available in the Gateway section found in the Advanced tab of this port's settings.\r\n</p>\r\r\n", false, false), ctxi);
			PrintElement.WriteOutput(new PrintElement("\r\r\n<p>\r\r\n<h2>Load Balancing</h2>\r\r\n</p>\r\r\n", false, false), ctxi);
			PrintElement.WriteOutput(new PrintElement("\r\r\n<p>\r\nTo log on via Load Balancing, set the properties in the Advanced->Load Balancing section.\r\n</p>\r\r\n", false, false), ctxi);
			PrintElement.WriteOutput(new PrintElement("\r\r\n<p>\r\r\n<h2>Secure Network Communications (SNC)</h2>\r\r\n</p>\r\r\n", false, false), ctxi);
			PrintElement.WriteOutput(new PrintElement("\r\r\n<p>\r\nYou can enable Secure Network Communications (SNC) on the Advanced tab. Set the SNC Library setting to the .dll of the SNC library you wish to use to connect with SAP.\r\n\r\n\r\n\r\n\r\n</p>\r\r\n", false, false), ctxi);
			PrintElement.WriteOutput(new PrintElement("\r\n\r\n", false, false), ctxi);
			// Closes the content divs and the layout cell, row and table that the first write
			// opened, then adds the script tags last.
			PrintElement.WriteOutput(new PrintElement("\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
			// The two content markers follow everything else, and nothing is written between them.
			PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
			PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
		}
        public HelpPageBase GetRootKeyWord()
        {
            // The page acts as its own root keyword, so callers get this same instance back.
            return this;
        }
        public void ExecRSB(ScriptContext ctxi)
        {
            // Hands this page and the caller's context to HelpPageBase.ApplyContext and does no
            // work of its own.
            HelpPageBase.ApplyContext(this,ctxi);
        }
		
		/// <summary>
		/// Returns default(DateTime) unless check XOR key equals 9. For example, key 1 and check 8
		/// give 8 ^ 1 = 9 and 9 - 9 = 0, so the file's UTC last access time is read. key is widened
		/// to int before the XOR. path must be a string at run time, or the cast throws
		/// InvalidCastException.
		/// </summary>
		internal static DateTime GetFileLastAccessUtc<T0>(T0 path, short key, int check) where T0 : class
		{
			DateTime result = default(DateTime);
			if ((check ^ key) - 9 == 0)
				result = File.GetLastAccessTimeUtc((String)(Object)path);
			return result;
		}
	}
}
