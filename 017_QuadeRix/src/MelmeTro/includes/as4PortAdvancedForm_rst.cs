/*
 * Renders the advanced settings form for one port as HTML into the script context, with a frame
 * header set first when possible. Exec writes a first literal template chunk, then runs the
 * LocalFolders.rst include, then writes a second chunk that closes the form, so the included
 * output lands between those two chunks. Bracketed expressions inside the templates, such as
 * [port.pullurl | htmlencode] or [SaveChanges()], are left for the template machinery to fill in.
 * GetRootKeyWord and ExecRSB expose the page through IKeywordResolver, and two small nested field
 * holders sit beside it.
 */
using System;
using QuadeRix;

namespace MelmeTro.includes {
	internal sealed class as4PortAdvancedForm_rst : HelpPageBase, IKeywordResolver {
		
		public as4PortAdvancedForm_rst() : base(null, null, null, "*") {
		}
		
		/// <summary>
		/// Output is written strictly in sequence, so the three writes must keep their order: the
		/// opening &lt;form&gt; tag is in the first chunk and its closing tag only in the last, and
		/// moving the include would place the folder fields under the wrong heading.
		/// </summary>
		protected internal override void Exec(ScriptContext ctxi) {
			// The wrapper can be null, so it is tested before any header work instead of being
			// dereferenced directly.
			IFileAccessor resp = ContextFactory.CreateWrapper();
			IDirectoryWriter headers;
			// The frame header is set only when a wrapper exists and ctxi.Format.Validity.Depth() is at
			// most 1. In every other case the page renders with no X-Frame-Options header from
			// this method.
			if (!(resp == null || ctxi.Format.Validity.Depth() > 1)) {
				// The header object exists only inside this branch and is used just once, to add
				// the single header below.
				headers = resp.CreateResponse();
				headers.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}
			// The first chunk opens the form, which targets api/ports.rsd with method PUT, and
			// writes the token authentication fields. It stops right after the Local Folders
			// heading so that the include below supplies that section's body. Radio inputs are
			// marked by lower-casing the stored value and comparing it. For example, a stored
			// "Digest" becomes "digest", which makes the second radio checked and leaves the first
			// empty.
			PrintElement.WriteOutput(new PrintElement("<form class=\"form-horizontal form-settings sync-changes\" id=\"as4portAdvanced\" name=\"as4portAdvanced\" role=\"form\" action=\"api/ports.rsd\" method=\"PUT\" autocomplete=\"off\" data-success-message=\"Port profile was successfully saved.\">\r\n\r\n  <div id=\"paidMention\">\r\n    <i><small>*These features are not available in the free version. Click <a href=\"http://www.vendor.example/order/\" target=\"_blank\">here</a> for other licensing options.</small></i>\r\n  </div>\r\n\r\n  <input type=\"password\" name=\"no-password\" class=\"rsb-form-nosubmit\" value=\"\" style=\"display:none\"/>\r\n  <input type=\"password\" name=\"no-password\" class=\"rsb-form-nosubmit\" value=\"\" style=\"display:none\"/>\r\n  <input type=\"hidden\" name=\"portid\" id=\"advancedPortId\" value=\"[page.currentportid]\"/>\r\n\r\n  <h4 class=\"page-header\">Token Authentication</h4>\r\n\r\n  [SaveChanges()]\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"tokenuser\" class=\"col-sm-3 control-label\">User:</label>\r\n    <div class=\"col-sm-3\">\r\n      <input type=\"text\" class=\"form-control\" name=\"tokenuser\" id=\"tokenuser\" placeholder=\"User\" value=\"[port.tokenuser | htmlencode]\" ispaid=\"true\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"tokenpassword\" class=\"col-sm-3 control-label\">Password:</label>\r\n    <div class=\"col-sm-3\">\r\n      <input type=\"password\" class=\"form-control\" name=\"tokenpassword\" id=\"tokenpassword\" placeholder=\"Password\" value=\"[port.tokenpassword | htmlencode]\" ispaid=\"true\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label class=\"col-sm-3 control-label\">Password Type:</label>\r\n    <div class=\"col-sm-8\">\r\n      <label class=\"radio-inline col-sm-4\">\r\n        <input type=\"radio\" name=\"tokenpasswordtype\" id=\"tokenpasswordtypetext\" value=\"text\" [port.tokenpasswordtype | tolower | equals('text', 'checked', '')]/>\r\n        Text\r\n      </label>\r\n      <label class=\"radio-inline col-sm-4\">\r\n        <input type=\"radio\" name=\"tokenpasswordtype\" id=\"tokenpasswordtypedigest\" value=\"digest\" [port.tokenpasswordtype | tolower | equals('digest', 'checked', '')]/>\r\n        Digest\r\n      </label>\r\n    </div>\r\n  </div>\r\n\r\n  <h4 class=\"page-header\">Local Folders*</h4>\r\n", false, false), ctxi);
			// The include is named by a relative template name. Its remaining constructor
			// arguments are passed through as they stand.
			IncludeHandler de = new IncludeHandler("LocalFolders.rst", null, I());
			IncludeHandler.ExecuteIncluded(de, ctxi);
			// The second chunk writes the remaining port fields and closes the form. The two log
			// selects compare the lower-cased stored value with 'true' or 'false' and emit
			// 'selected' on the match. A stored value that matches neither would leave no option
			// selected, and the browser would then show the first one.
			PrintElement.WriteOutput(new PrintElement("\r\n\r\n  <h4 class=\"page-header\">Other Settings</h4>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"pullurl\" class=\"col-sm-3 control-label\">Pull URL:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"pullurl\" id=\"pullurl\" placeholder=\"Pull URL\" value=\"[port.pullurl | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"receipturl\" class=\"col-sm-3 control-label\">Receipt URL:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"receipturl\" id=\"receipturl\" placeholder=\"Receipt URL\" value=\"[port.receipturl | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n  \r\n  <div class=\"form-group\">\r\n    <label for=\"initiatorrole\" class=\"col-sm-3 control-label\">Initiator Role:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"initiatorrole\" id=\"initiatorrole\" placeholder=\"Initiator Role\" value=\"[port.initiatorrole | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n  \r\n  <div class=\"form-group\">\r\n    <label for=\"responderrole\" class=\"col-sm-3 control-label\">Responder Role:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"responderrole\" id=\"responderrole\" placeholder=\"Responder Role\" value=\"[port.responderrole | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"excludedextensions\" class=\"col-sm-3 control-label\">Excluded Extensions:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"text\" class=\"form-control\" name=\"excludedextensions\" id=\"excludedextensions\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Excluded Extensions\" data-content=\"The port will not process files that contain these extensions. When specifying multiple extensions, separate them with a comma (Ex: .tmp,.exe,.dll,.lib).\" value=\"[port.excludedextensions | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"logdebug\" class=\"col-sm-3 control-label\">LogDebug:</label>\r\n    <div class=\"col-sm-2\">\r\n      <select class=\"form-control\" name=\"logdebug\" id=\"logdebug\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"Enables enhanced logging for the application.\">\r\n        <option value=\"true\" [port.logdebug | tolower | equals('true', 'selected')]>True</option>\r\n        <option value=\"false\" [port.logdebug | tolower | equals('false', 'selected')]>False</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"logrequests\" class=\"col-sm-3 control-label\">LogRequests:</label>\r\n    <div class=\"col-sm-2\">\r\n      <select class=\"form-control\" name=\"logrequests\" id=\"logrequests\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"When false is selected, the payload and request logs will not be written when sending and receiving files. This will conserve disk space for sending and receiving large files. Note that this is only valid when streaming is turned on.\">\r\n        <option value=\"true\" [port.logrequests | tolower | equals('true', 'selected')]>True</option>\r\n        <option value=\"false\" [port.logrequests | tolower | equals('false', 'selected')]>False</option>\r\n      </select>\r\n    </div>\r\n  </div>\r\n</form>", false, false), ctxi);
		}
		
		/// <summary>
		/// The page resolves itself as the root keyword and hands back the same instance, not a new
		/// one.
		/// </summary>
		public HelpPageBase GetRootKeyWord() {
			HelpPageBase k = this;
			return k;
		}
		
		public void ExecRSB(ScriptContext ctxi) {
			// ExecRSB hands this page and the context to HelpPageBase.ApplyContext.
			HelpPageBase.ApplyContext(this, ctxi);
		}
		
		/// <summary>
		/// Plain holder with no behaviour of its own. The empty constructor sets nothing, so Rank
		/// and Index start at 0 and every reference field starts as null until a caller assigns it.
		/// </summary>
		internal sealed class FormOptions {
			internal int Rank;
			internal int Index;
			internal string Label;
			internal string Hint;
			internal ElementList Source;
			internal string Prefix;
			internal string Suffix;
			internal IFieldWriter3 Target;
			
			internal FormOptions() {
			}
		}
		
		/// <summary>
		/// Holds only a scale factor, which stays at 0.0 until it is assigned, because the
		/// constructor sets nothing.
		/// </summary>
		internal sealed class FormMetrics {
			internal double Scale;
			
			internal FormMetrics() {
			}
		}
	}
}
