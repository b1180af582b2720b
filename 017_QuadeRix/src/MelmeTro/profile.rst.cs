/*
 * Renders the profile settings page. Exec may first add an X-Frame-Options header and fill the
 * "settings" item. It then runs the "~/api/profile.rsd" operation five times, setting input.type
 * to a different protocol name before each run, and a static item callback copies each result into
 * its own code tag (settings, as2Settings, oftpSettings, rnifSettings, as4Settings). A license
 * lookup then decides page.isfree, which starts as "true". Finally the page writes a tab strip
 * whose panes are filled from included form files, a paid-features script when page.isfree is
 * "true", and four modal includes.
 */
using System.Security;
using System.Data.SqlClient;
using System.Net.Security;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Runtime.CompilerServices;
using QuadeRix;
namespace MelmeTro {
	/// <summary>
	/// GetRootKeyWord and ExecRSB satisfy IKeywordResolver, while Exec holds the whole page body
	/// and its fixed order of writes.
	/// </summary>
	internal sealed class profile_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
		/// <summary>
		/// These static delegates are shared by every instance. Each is assigned on the first Exec
		/// that reaches its null check and reused on later requests, so repeat requests don't build
		/// new delegates.
		/// </summary>
		private static QuadeRix.ItemCallback applicationProfileCallback;
		private static QuadeRix.ItemCallback as2ProfileCallback;
		private static QuadeRix.ItemCallback oftpProfileCallback;
		private static QuadeRix.ItemCallback rnifProfileCallback;
		private static QuadeRix.ItemCallback as4ProfileCallback;
		private static QuadeRix.ItemCallback licenseInfoCallback;
		private static QuadeRix.ErrorCallback licenseErrorCallback;
		/// <summary>
		/// Passes three nulls and "*" to HelpPageBase and does nothing else, so this page registers
		/// no operation info of its own.
		/// </summary>
		public profile_rst () : base ((string)null, (string)null, (string)null, "*") {
		}
		protected internal override void Exec (QuadeRix.ScriptContext ctxi) {
			QuadeRix.IFileAccessor fileAccessor = QuadeRix.ContextFactory.CreateWrapper ();
			QuadeRix.IDirectoryWriter response;
			QuadeRix.InputStream previousInput;
			QuadeRix.StreamBuffer buffer;
			string settingsText;
			// The header is added only when a wrapper exists and the validity depth is at most 1.
			// For example, a depth of 2 skips it. A null wrapper also skips it without calling
			// Depth, because || short-circuits.
			if (!(fileAccessor == null || ctxi.Format.Validity.Depth () > 1)) {
				response = fileAccessor.CreateResponse ();
				response.SetHeader ("X-Frame-Options", "SAMEORIGIN");
			}
			// Set to null before the try so the finally block always has a value to write back. If
			// the StreamBuffer constructor or GetConfigField throws, null is what gets restored.
			previousInput = null;
			try {
				buffer = new QuadeRix.StreamBuffer ();
				// A fresh buffer replaces the config field, and its bytes are read as UTF-8 to
				// become the "settings" code tag. The finally block puts the earlier field back,
				// so later steps see the original input even when SetCodeTag throws.
				previousInput = ctxi.GetConfigField ();
				ctxi.SetConfigField (buffer);
				settingsText = QuadeRix.FileUtils.BytesToUtf8 (buffer.ToArray ());
				QuadeRix.SetTag.Execute (new QuadeRix.SetCodeTag ("settings", (string)null, settingsText, (string)null, (string)null), ctxi);
			}
			finally {
				ctxi.SetConfigField (previousInput);
			}

		// Each block below sets input.type first and only then runs the call. The call is handed
		// the "input" item, so reordering these steps would pair a call with the previous protocol
		// name.
		QuadeRix.SetTag.Execute (new QuadeRix.SetTag ((string)null, "input.type", "Application", (string)null, (string)null), ctxi);
		{
			string operation = "~/api/profile.rsd";
			string inputName = "input";
			string outputName = "o";
			string metaName = "_meta";
			string sourceName = I ();
			string sourcePath = b ();
			bool flag = false;

			if(applicationProfileCallback == null) {
				applicationProfileCallback = OnApplicationProfile;
			}

			// Only the second item-callback slot is filled and no error callback is given. Each
			// result item goes to OnApplicationProfile, which writes the "settings" tag again,
			// this time with output name "o".
			QuadeRix.RSBCallKeyWord.Execute (new QuadeRix.RSBCallKeyWord (operation, inputName, outputName, metaName, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, sourceName, sourcePath, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, flag, (QuadeRix.ItemCallback)null, applicationProfileCallback, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ErrorCallback)null), ctxi);
		}
		// Same call with input.type "AS2". OnAs2Profile stores each result in as2Settings.
		QuadeRix.SetTag.Execute (new QuadeRix.SetTag ((string)null, "input.type", "AS2", (string)null, (string)null), ctxi);
		{
			string operation = "~/api/profile.rsd";
			string inputName = "input";
			string outputName = "o";
			string metaName = "_meta";
			string sourceName = I ();
			string sourcePath = b ();
			bool flag = false;

			if(as2ProfileCallback == null) {
				as2ProfileCallback = OnAs2Profile;
			}

			QuadeRix.RSBCallKeyWord.Execute (new QuadeRix.RSBCallKeyWord (operation, inputName, outputName, metaName, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, sourceName, sourcePath, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, flag, (QuadeRix.ItemCallback)null, as2ProfileCallback, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ErrorCallback)null), ctxi);
		}
		// Same call with input.type "OFTP". Results go to oftpSettings through OnOftpProfile.
		QuadeRix.SetTag.Execute (new QuadeRix.SetTag ((string)null, "input.type", "OFTP", (string)null, (string)null), ctxi);
		{
			string operation = "~/api/profile.rsd";
			string inputName = "input";
			string outputName = "o";
			string metaName = "_meta";
			string sourceName = I ();
			string sourcePath = b ();
			bool flag = false;

			if(oftpProfileCallback == null) {
				oftpProfileCallback = OnOftpProfile;
			}

			QuadeRix.RSBCallKeyWord.Execute (new QuadeRix.RSBCallKeyWord (operation, inputName, outputName, metaName, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, sourceName, sourcePath, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, flag, (QuadeRix.ItemCallback)null, oftpProfileCallback, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ErrorCallback)null), ctxi);
		}
		// Same call with input.type "RNIF". Results go to rnifSettings through OnRnifProfile.
		QuadeRix.SetTag.Execute (new QuadeRix.SetTag ((string)null, "input.type", "RNIF", (string)null, (string)null), ctxi);
		{
			string operation = "~/api/profile.rsd";
			string inputName = "input";
			string outputName = "o";
			string metaName = "_meta";
			string sourceName = I ();
			string sourcePath = b ();
			bool flag = false;

			if(rnifProfileCallback == null) {
				rnifProfileCallback = OnRnifProfile;
			}

			QuadeRix.RSBCallKeyWord.Execute (new QuadeRix.RSBCallKeyWord (operation, inputName, outputName, metaName, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, sourceName, sourcePath, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, flag, (QuadeRix.ItemCallback)null, rnifProfileCallback, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ErrorCallback)null), ctxi);
		}
		// Same call with input.type "AS4". Results go to as4Settings through OnAs4Profile.
		QuadeRix.SetTag.Execute (new QuadeRix.SetTag ((string)null, "input.type", "AS4", (string)null, (string)null), ctxi);
		{
			string operation = "~/api/profile.rsd";
			string inputName = "input";
			string outputName = "o";
			string metaName = "_meta";
			string sourceName = I ();
			string sourcePath = b ();
			bool flag = false;

			if(as4ProfileCallback == null) {
				as4ProfileCallback = OnAs4Profile;
			}

			QuadeRix.RSBCallKeyWord.Execute (new QuadeRix.RSBCallKeyWord (operation, inputName, outputName, metaName, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, sourceName, sourcePath, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, flag, (QuadeRix.ItemCallback)null, as4ProfileCallback, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ErrorCallback)null), ctxi);
		}
		// page.isfree starts as "true". OnLicenseInfo overwrites it from out.isfree for each
		// returned item, and OnLicenseError sets it to "false" when it catches an error. If
		// neither runs, it stays "true"; if both run, the one that ran last decides.
		QuadeRix.SetTag.Execute (new QuadeRix.SetTag ((string)null, "page.isfree", "true", (string)null, (string)null), ctxi);
		{
			string operation = "portGetLicenseInfo";
			string outputName = "out";
			string metaName = "_meta";
			string sourceName = I ();
			string sourcePath = b ();
			bool flag = false;

			if(licenseInfoCallback == null) {
				licenseInfoCallback = OnLicenseInfo;
			}

			QuadeRix.ItemCallback itemCallback = licenseInfoCallback;
			if(licenseErrorCallback == null) {
				licenseErrorCallback = OnLicenseError;
			}

			// Unlike the profile calls, no input name is passed, and licenseErrorCallback fills
			// the last ErrorCallback slot. Errors from portGetLicenseInfo are therefore routed to
			// OnLicenseError.
			QuadeRix.RSBCallKeyWord.Execute (new QuadeRix.RSBCallKeyWord (operation, (string)null, outputName, metaName, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, sourceName, sourcePath, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, flag, (QuadeRix.ItemCallback)null, itemCallback, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, licenseErrorCallback), ctxi);
		}
		// Each PrintElement closes the previous tab pane and opens the next, and the include
		// between two writes renders that pane's form. The writes and includes must stay
		// interleaved in this order, or forms land in the wrong pane and the div nesting breaks.
		QuadeRix.PrintElement.WriteOutput (new QuadeRix.PrintElement ("\r\n\r\n<ul class=\"nav nav-tabs\">  \r\n  <li><a id=\"profileAs2SettingsTab\" data-target=\"#as2Settings\">AS2 Profile</a></li>\r\n  <li><a id=\"profileAs2SettingsTab\" data-target=\"#as4Settings\">AS4 Profile</a></li>\r\n  <li><a id=\"profileOftpSettingsTab\" data-target=\"#oftpSettings\">OFTP Profile</a></li>\r\n  <li><a id=\"profileRnifSettingsTab\" data-target=\"#rnifSettings\">RNIF Profile</a></li>\r\n  <li><a id=\"profileAdvancedTab\" data-target=\"#advanced\">Advanced</a></li>\r\n  <li><a id=\"profileSecurityTab\" data-target=\"#security\">Security</a></li>\r\n</ul>\r\n\r\n<div class=\"tab-content\">\r\n  <div class=\"tab-pane\" id=\"as2Settings\">", false, false), ctxi);
		QuadeRix.IncludeHandler.ExecuteIncluded (new QuadeRix.IncludeHandler ("includes/as2ProfileSettingsForm.rst", (string)null, I ()), ctxi);
		QuadeRix.PrintElement.WriteOutput (new QuadeRix.PrintElement ("\r\n  </div>\r\n  <div class=\"tab-pane\" id=\"as4Settings\">", false, false), ctxi);
		QuadeRix.IncludeHandler.ExecuteIncluded (new QuadeRix.IncludeHandler ("includes/as4ProfileSettingsForm.rst", (string)null, I ()), ctxi);
		QuadeRix.PrintElement.WriteOutput (new QuadeRix.PrintElement ("\r\n  </div>\r\n\r\n  <div class=\"tab-pane\" id=\"oftpSettings\">", false, false), ctxi);
		QuadeRix.IncludeHandler.ExecuteIncluded (new QuadeRix.IncludeHandler ("includes/oftpProfileSettingsForm.rst", (string)null, I ()), ctxi);
		QuadeRix.PrintElement.WriteOutput (new QuadeRix.PrintElement ("\r\n  </div>\r\n\r\n  <div class=\"tab-pane\" id=\"rnifSettings\">", false, false), ctxi);
		QuadeRix.IncludeHandler.ExecuteIncluded (new QuadeRix.IncludeHandler ("includes/rnifProfileSettingsForm.rst", (string)null, I ()), ctxi);
		QuadeRix.PrintElement.WriteOutput (new QuadeRix.PrintElement ("\r\n  </div>\r\n\r\n  <div class=\"tab-pane\" id=\"advanced\">", false, false), ctxi);
		QuadeRix.IncludeHandler.ExecuteIncluded (new QuadeRix.IncludeHandler ("includes/profileAdvancedForm.rst", (string)null, I ()), ctxi);
		QuadeRix.PrintElement.WriteOutput (new QuadeRix.PrintElement ("\r\n  </div>\r\n\r\n  <div class=\"tab-pane\" id=\"security\">", false, false), ctxi);
		QuadeRix.IncludeHandler.ExecuteIncluded (new QuadeRix.IncludeHandler ("includes/api-security.rst", (string)null, I ()), ctxi);
		QuadeRix.PrintElement.WriteOutput (new QuadeRix.PrintElement ("\r\n  </div>\r\n</div>", false, false), ctxi);
		// Compared ignoring case, so "TRUE" from out.isfree emits the initPaidFeatures script,
		// while "false" from the error handler does not.
		if(QuadeRix.IfStatement.Evaluate (new QuadeRix.IfStatement ((string)null, "page.isfree", "equalsignorecase", "true", (string)null, (string)null), ctxi)) {
			QuadeRix.PrintElement.WriteOutput (new QuadeRix.PrintElement ("\r\n<script type=\"text/javascript\">\r\n  $(document).ready(rsb.connect.initPaidFeatures);\r\n</script>", false, false), ctxi);
		}

		// These four modals are included on every request, whatever page.isfree holds.
		QuadeRix.IncludeHandler.ExecuteIncluded (new QuadeRix.IncludeHandler ("includes/paidFeatureModal.rst", (string)null, I ()), ctxi);
		QuadeRix.IncludeHandler.ExecuteIncluded (new QuadeRix.IncludeHandler ("includes/uploadCertModal.rst", (string)null, I ()), ctxi);
		QuadeRix.IncludeHandler.ExecuteIncluded (new QuadeRix.IncludeHandler ("includes/createCertModal.rst", (string)null, I ()), ctxi);
		QuadeRix.IncludeHandler.ExecuteIncluded (new QuadeRix.IncludeHandler ("includes/infoModal.rst", (string)null, I ()), ctxi);
	}
		/// <summary>
		/// Returns this page as the root keyword for IKeywordResolver.
		/// </summary>
		public QuadeRix.HelpPageBase GetRootKeyWord () {
			QuadeRix.HelpPageBase root = this;

			return root;
		}
		/// <summary>
		/// Passes this page and the context to HelpPageBase.ApplyContext.
		/// </summary>
		public void ExecRSB (QuadeRix.ScriptContext ctxi) {
			QuadeRix.HelpPageBase.ApplyContext (this, ctxi);
		}
		/// <summary>
		/// Item callback for the Application profile call. It uses the same buffer swap and restore
		/// as the start of Exec and stores the text in "settings" with output name "o".
		/// </summary>
		private static void OnApplicationProfile (QuadeRix.ScriptContext ctxi_1) {
			QuadeRix.InputStream previousInput = null;
			try {
				QuadeRix.StreamBuffer buffer = new QuadeRix.StreamBuffer ();
				previousInput = ctxi_1.GetConfigField ();
				ctxi_1.SetConfigField (buffer);
				string text = QuadeRix.FileUtils.BytesToUtf8 (buffer.ToArray ());
				QuadeRix.SetTag.Execute (new QuadeRix.SetCodeTag ("settings", (string)null, text, (string)null, "o"), ctxi_1);
			}
			 finally {
				ctxi_1.SetConfigField (previousInput);
			}
		}
		/// <summary>
		/// Same pattern as OnApplicationProfile but writes the as2Settings tag. OnOftpProfile,
		/// OnRnifProfile and OnAs4Profile differ only in the tag name.
		/// </summary>
		private static void OnAs2Profile (QuadeRix.ScriptContext ctxi_1) {
			QuadeRix.InputStream previousInput = null;
			try {
				QuadeRix.StreamBuffer buffer = new QuadeRix.StreamBuffer ();
				previousInput = ctxi_1.GetConfigField ();
				ctxi_1.SetConfigField (buffer);
				string text = QuadeRix.FileUtils.BytesToUtf8 (buffer.ToArray ());
				QuadeRix.SetTag.Execute (new QuadeRix.SetCodeTag ("as2Settings", (string)null, text, (string)null, "o"), ctxi_1);
			}
			 finally {
				ctxi_1.SetConfigField (previousInput);
			}
		}
		private static void OnOftpProfile (QuadeRix.ScriptContext ctxi_1) {
			QuadeRix.InputStream previousInput = null;
			try {
				QuadeRix.StreamBuffer buffer = new QuadeRix.StreamBuffer ();
				previousInput = ctxi_1.GetConfigField ();
				ctxi_1.SetConfigField (buffer);
				string text = QuadeRix.FileUtils.BytesToUtf8 (buffer.ToArray ());
				QuadeRix.SetTag.Execute (new QuadeRix.SetCodeTag ("oftpSettings", (string)null, text, (string)null, "o"), ctxi_1);
			}
			 finally {
				ctxi_1.SetConfigField (previousInput);
			}
		}
		private static void OnRnifProfile (QuadeRix.ScriptContext ctxi_1) {
			QuadeRix.InputStream previousInput = null;
			try {
				QuadeRix.StreamBuffer buffer = new QuadeRix.StreamBuffer ();
				previousInput = ctxi_1.GetConfigField ();
				ctxi_1.SetConfigField (buffer);
				string text = QuadeRix.FileUtils.BytesToUtf8 (buffer.ToArray ());
				QuadeRix.SetTag.Execute (new QuadeRix.SetCodeTag ("rnifSettings", (string)null, text, (string)null, "o"), ctxi_1);
			}
			 finally {
				ctxi_1.SetConfigField (previousInput);
			}
		}
		private static void OnAs4Profile (QuadeRix.ScriptContext ctxi_1) {
			QuadeRix.InputStream previousInput = null;
			try {
				QuadeRix.StreamBuffer buffer = new QuadeRix.StreamBuffer ();
				previousInput = ctxi_1.GetConfigField ();
				ctxi_1.SetConfigField (buffer);
				string text = QuadeRix.FileUtils.BytesToUtf8 (buffer.ToArray ());
				QuadeRix.SetTag.Execute (new QuadeRix.SetCodeTag ("as4Settings", (string)null, text, (string)null, "o"), ctxi_1);
			}
			 finally {
				ctxi_1.SetConfigField (previousInput);
			}
		}
		/// <summary>
		/// Sets page.isfree to the expression "[out.isfree]". This refers to the license call's
		/// output item, which Exec names "out".
		/// </summary>
		private static void OnLicenseInfo (QuadeRix.ScriptContext ctxi_1) {
			QuadeRix.SetTag.Execute (new QuadeRix.SetTag ((string)null, "page.isfree", "[out.isfree]", (string)null, (string)null), ctxi_1);
		}
		/// <summary>
		/// Error callback for the license lookup. TryCatch tests the exception against a "*" catch.
		/// When it is accepted, page.isfree becomes "false", Cleanup runs in finally even if that
		/// SetTag throws, and true is returned. When it is refused, the same exception object is
		/// rethrown, so the method returns only after handling.
		/// </summary>
		private static bool OnLicenseError (RSBException exr, QuadeRix.ScriptContext ctxi_1) {
			bool handled = false;
			QuadeRix.CatchStatement catchStatement = new QuadeRix.CatchStatement ("*");
			if(!handled && QuadeRix.CatchStatement.TryCatch (catchStatement, exr, ctxi_1)) {
				handled = true;
				try {
					QuadeRix.SetTag.Execute (new QuadeRix.SetTag ((string)null, "page.isfree", "false", (string)null, (string)null), ctxi_1);
				}
				 finally {
					QuadeRix.CatchStatement.Cleanup (catchStatement, ctxi_1);
				}
			}

			if(!handled) {
				throw exr;
			}

			return true;
		}
	}
}
