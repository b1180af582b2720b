/*
 * Renders an HTML help page for one API singleton resource, with a sample JSON body, GET and PUT
 * examples and a property table. Exec drives the whole page: it sets page variables, runs included
 * scripts, resolves the singleton's script through appGetAPI and reads its metadata through
 * rsbGetInfo. It then writes the HTML. The static methods are passed as item callbacks and share
 * state with Exec only through context variables such as tmp.count, tmp.comma, page.resp,
 * page.methods and page.hasattrs. Those variables must be reset before the metadata call so that
 * the callbacks start from a known state.
 */
using System;
using System.Data;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Permissions;
using System.Web;
using System.Windows.Forms;
using Microsoft.Win32;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.pub {
    /// <summary>
    /// Help page that also acts as its own root keyword; see GetRootKeyWord.
    /// </summary>
    internal sealed class api_singleton_rst : HelpPageBase, IKeywordResolver {

        public api_singleton_rst() : base ((string) null, (string) null, (string) null, "*") { }

	/// <summary>
	/// Writes the whole page into the context's output. The metadata callbacks must finish before
	/// any HTML is printed, because the HTML reads page.name, page.description, page.resp,
	/// page.methods and page.hasattrs.
	/// </summary>
	protected internal override void Exec(ScriptContext ctxi) {
		IFileAccessor accessor = ContextFactory.CreateWrapper() ;
		// The SAMEORIGIN frame header is added only when a wrapper is returned and the format's
		// validity depth is at most one; otherwise no header is set.
		if (accessor != null && ctxi.Format.Validity.Depth() <= 1) {
		IDirectoryWriter response = accessor.CreateResponse() ;
		response.SetHeader("X-Frame-Options", "SAMEORIGIN") ;
		}
		// tmp.count starts at 1 and tmp.comma starts empty, so the first sample property gets no
		// leading comma and CollectInfo can count properties from a known start.
		SetTag.Execute(new SetTag((string) null, "tmp.count", "1", (string) null, (string) null), ctxi) ;
		SetTag.Execute(new SetTag((string) null, "tmp.comma", "", (string) null, (string) null), ctxi) ;
		IncludeHandler.ExecuteIncluded(new IncludeHandler("~/includes/config.rst", (string) null, I()), ctxi) ;
		IncludeHandler.ExecuteIncluded(new IncludeHandler("~/includes/pageurl.rst", (string) null, I()), ctxi) ;
		// Built from page.puburl, so it has to run after the pageurl.rst include.
		SetTag.Execute(new SetTag((string) null, "page.url", "[page.puburl]api.torratia", (string) null, (string) null), ctxi) ;
		// Default script name for the singleton; FindSingletonScript replaces it when an API entry
		// with a matching name is found.
		SetTag.Execute(new SetTag((string) null, "rsb.name", "~/api/[singleton].rsd", (string) null, (string) null), ctxi) ;
		// Lists the API entries under the out prefix and hands each one to FindSingletonScript;
		// rsb.name must be settled before rsbGetInfo runs below.
		RSBCallKeyWord.Execute(new RSBCallKeyWord("appGetAPI", (string) null, "out", "_meta",
			(string) null, (string) null, (string) null, (string) null, (string) null, (string) null, (string) null,
			(string) null, (string) null, (string) null, (string) null, (string) null, (string) null,
			I(), b(),
			(string) null, (string) null, (string) null, (string) null, (string) null, (string) null,
			false, (ItemCallback) null, new ItemCallback(FindSingletonScript), (ItemCallback) null, (ItemCallback) null, (ErrorCallback) null), ctxi) ;
		// Set before rsbGetInfo because CollectInfo uses this pattern to format sample date and
		// datetime values.
		SetTag.Execute(new SetTag((string) null, "page.datetimeformat", "yyyy-MM-dd'T'HH:mm:ss.fffzzz", (string) null, (string) null), ctxi) ;
		// Reset before collecting; CollectInfo sets it to true when it sees a data item, and that
		// turns on the property table.
		SetTag.Execute(new SetTag((string) null, "page.hasattrs", "false", (string) null, (string) null), ctxi) ;
		// Reads the resolved script's metadata; CollectInfo reads each item through the info:
		// prefix.
		RSBCallKeyWord.Execute(new RSBCallKeyWord("rsbGetInfo", "rsb", (string) null, "_meta", (string) null, (string) null, "info",
			(string) null, (string) null, (string) null, (string) null, (string) null,
			(string) null, (string) null, (string) null, (string) null, (string) null,
			I(), b(),
			(string) null, (string) null, (string) null, (string) null, (string) null, (string) null,
			false, (ItemCallback) null, new ItemCallback(CollectInfo), (ItemCallback) null, (ItemCallback) null, (ErrorCallback) null), ctxi) ;
		// Fallback sample body, used when CollectInfo added nothing, for example when the resource
		// has no data items.
		if(!CheckStatement.EvaluateValue(new CheckStatement((string) null, "page.resp", "hasvalue", (string) null, (string) null, (string) null, (string) null), ctxi)) {
{
StreamBuffer prts;
InputStream f;
	// Output is redirected into a buffer, written, and read back as UTF-8 into page.resp. The
	// original field is restored in finally, so later page output goes to the real stream even if
	// the write throws.
	f = ctxi.GetConfigField() ;
	try {
		ctxi.SetConfigField(prts = new StreamBuffer()) ;
		PrintElement.WriteOutput(new PrintElement("\"Property1\": 1, \"Property2\": \"Two\"", false, false), ctxi) ;
		SetTag.Execute(new SetCodeTag((string) null, "page.resp", FileUtils.BytesToUtf8(prts.ToArray()), (string) null, (string) null), ctxi) ;
		} finally {
		ctxi.SetConfigField(f) ;
		}
		}
		} // if
// GET panel, always written; bracketed names such as [page.url], [singleton] and [page.resp] refer
// to the variables set above.
PrintElement.WriteOutput(new PrintElement("\r\n\r\n <h3 class=\"title\">/api.torratia/[singleton | urlencode]/</h3>\r\n  \r\n  <p id=\"api-desc\">[page.description]</p>\r\n  \r\n  <h4>HTTP Methods</h4>\r\n  <div class=\"panel-group\" id=\"accordion\">\r\n    \r\n    \r\n    <div class=\"panel panel-default\">\r\n      <div class=\"panel-heading cursor panel-head-http collapsed\" data-toggle=\"collapse\" data-parent=\"#accordion\" data-target=\"#collapseOne\">\r\n        <div class=\"btn-group \">\r\n          <a class=\"btn btn-default btn-primary btn-http-method\">GET</a>\r\n        </div>\r\n        <i class=\"icon fa fa-plus pull-right panel-icon\"></i>\r\n        <span class=\"panel-head-url\">\r\n          [page.url]/[singleton | urlencode]/\r\n        </span>\r\n      </div>\r\n          \r\n      <div id=\"collapseOne\" class=\"panel-collapse collapse\">\r\n        <div class=\"panel-body\">\r\n          <p>\r\n            This request will retrieve [page.name] items. \r\n          </p>\r\n          \r\n          <div class=\"btn-group pull-right\">\r\n            <button type=\"button\" class=\"btn btn-default dropdown-toggle format-btn\" data-toggle=\"dropdown\">\r\n              JavaScript <span class=\"caret\"></span>\r\n            </button>\r\n            <ul class=\"dropdown-menu\" role=\"menu\">\r\n              <li><a href=\"#\" onclick=\"rsb.getJavascript();\">JavaScript</a></li>\r\n              <li><a href=\"#\" onclick=\"rsb.getCURL();\">CURL</a></li>\r\n            </ul>\r\n          </div>\r\n          \r\n          <h4>Example</h4>\r\n          <div class=\"ex-curl\">\r\n            <h5>Request:</h5>\r\n            <kbd>curl --header \"x-[app.companyshort | tolower]-authtoken: MY_AUTH_TOKEN\" \"[page.url]/[singleton]/\"</kbd>\r\n            \r\n            <h5>Response:</h5>\r\n            <kbd>\r\n              {\"@odata.context\":\"[page.url]/$metadata#[singleton]\", [page.resp]}\r\n            </kbd>\r\n          </div>\r\n          \r\n          <div class=\"ex-javascript\">\r\n            <h5>Request:</h5>\r\n<pre><code class=\"javascript\">$.get(\"[page.url]/[singleton]/\", { \"@authtoken\": \"MY_AUTH_TOKEN\" }, function(data) {\r\n  $(\"#result\").html(JSON.stringify(data));\r\n});</code></pre>\r\n            \r\n            <h5>Response:</h5>\r\n<pre><code class=\"javascript\">{\"@odata.context\":\"[page.url]/$metadata#[singleton]\", [page.resp]}</code></pre>\r\n          </div>\r\n        </div>\r\n      </div>\r\n    </div>\r\n    \r\n    ", false, false), ctxi) ;
		// The PUT panel appears only when page.methods contains 'put'; arrayfind gives -1 when the
		// value is absent.
		if(IfStatement.Evaluate(new IfStatement((string) null, (string) null, "notnull", (string) null, "[page.methods | arrayfind('put')] > -1", (string) null), ctxi)) {
PrintElement.WriteOutput(new PrintElement("\r\n      <div class=\"panel panel-default\">\r\n        <div class=\"panel-heading cursor panel-head-http collapsed\" data-toggle=\"collapse\" data-parent=\"#accordion\" data-target=\"#collapseFour\">\r\n          <span>\r\n            <div class=\"btn-group \">\r\n              <a href=\"#\" class=\"btn btn-default btn-info btn-http-method\">PUT</a>\r\n            </div>\r\n          </span>\r\n          <i class=\"icon fa fa-plus pull-right panel-icon\"></i>\r\n          <span class=\"panel-head-url\">\r\n            [page.url]/[singleton]/\r\n          </span>\r\n        </div>\r\n        <div id=\"collapseFour\" class=\"panel-collapse collapse\">\r\n          <div class=\"panel-body\">\r\n            <p>\r\n              This request will update an existing [page.name] item.\r\n            </p>          \r\n            \r\n            <div class=\"btn-group pull-right\">\r\n              <button type=\"button\" class=\"btn btn-default dropdown-toggle format-btn\" data-toggle=\"dropdown\">\r\n                Code Format: JavaScript <span class=\"caret\"></span>\r\n              </button>\r\n              <ul class=\"dropdown-menu\" role=\"menu\">\r\n                <li><a href=\"#\" onclick=\"rsb.getJavascript();\">JavaScript</a></li>\r\n                <li><a href=\"#\" onclick=\"rsb.getCURL();\">CURL</a></li>\r\n              </ul>\r\n            </div>   \r\n            \r\n            <h4>Example</h4>\r\n            <div class=\"ex-curl\">\r\n              <h5>Request:</h5>\r\n              <kbd>curl --header \"x-[app.companyshort | tolower]-authtoken: MY_AUTH_TOKEN\" -X PUT -H \"Content-Type: application/json\" -d '{[page.resp]}' \"[page.url]/[singleton]\"</kbd>\r\n              \r\n              <h5>Response:</h5>\r\n              <kbd>{\"@odata.context\":\"[page.url]/$metadata#[singleton]\", [page.resp]}</kbd>\r\n            </div>\r\n            \r\n            <div class=\"ex-javascript\">\r\n              <h5>Request:</h5>\r\n  <pre><code class=\"javascript\">var putdata = {\"@odata.type\" : \"[app.companyshort]API.[page.name]\", [page.resp]};\r\n\r\n$.ajax({\r\n  type: \"PUT\",\r\n  url: \"[page.url]/[singleton]?@authtoken=MY_AUTH_TOKEN\",\r\n  processData: false,\r\n  contentType: 'application/json',\r\n  data: JSON.stringify(putdata),\r\n  success: function(data) {\r\n    $(\"#result\").html(JSON.stringify(data));\r\n  }\r\n});</code></pre>\r\n              \r\n              <h5>Response:</h5>\r\n  <pre><code class=\"javascript\">{\"@odata.context\":\"[page.url]/$metadata#[singleton]\", [page.resp]}</code></pre>\r\n            </div>\r\n            <br/>\r\n          </div>\r\n        </div>\r\n      </div>", false, false), ctxi) ;
		} // if
// Closes the accordion that holds the method panels.
PrintElement.WriteOutput(new PrintElement("\r\n  </div>\r\n  ", false, false), ctxi) ;
		// True only if CollectInfo met at least one data item during rsbGetInfo.
		if(IfStatement.Evaluate(new IfStatement((string) null, (string) null, "notnull", (string) null, "[page.hasattrs] == true", (string) null), ctxi)) {
PrintElement.WriteOutput(new PrintElement("\r\n    <h4>Properties</h4>\r\n    \r\n    <table class=\"table xxs-table api-table\">\r\n      <tbody id=\"api-props-tbody\">\r\n        ", false, false), ctxi) ;
		// Runs the operation named by [_feeds.info] and writes one table row per item through
		// WritePropertyRow.
		RSBCallKeyWord.Execute(new RSBCallKeyWord("[_feeds.info]", (string) null, (string) null, "_meta",
			(string) null, (string) null, (string) null, (string) null, (string) null, (string) null, (string) null,
			(string) null, (string) null, (string) null, (string) null, (string) null, (string) null,
			I(), b(),
			(string) null, (string) null, (string) null, (string) null, (string) null, (string) null,
			false, (ItemCallback) null, new ItemCallback(WritePropertyRow), (ItemCallback) null, (ItemCallback) null, (ErrorCallback) null), ctxi) ;
PrintElement.WriteOutput(new PrintElement("\r\n      \r\n      </tbody>\r\n    </table>", false, false), ctxi) ;
		} // if
PrintElement.WriteOutput(new PrintElement("\r\n</div>\r\n  ", false, false), ctxi) ;
		// Runs the shared api-format include after the page body.
		IncludeHandler.ExecuteIncluded(new IncludeHandler("~/includes/api-format.rst", (string) null, I()), ctxi) ;
// Swaps each panel's plus and minus icon when Bootstrap's collapse shown and hidden events fire.
PrintElement.WriteOutput(new PrintElement("\r\n  \r\n<script>\r\n$('#accordion .panel-collapse').on('shown.bs.collapse', function () {\r\n  $(this).prev().find(\"i\").removeClass(\"fa fa-plus\").addClass(\"fa fa-minus\");\r\n});\r\n\r\n$('#accordion .panel-collapse').on('hidden.bs.collapse', function () {\r\n  $(this).prev().find(\"i\").removeClass(\"fa fa-minus\").addClass(\"fa fa-plus\");\r\n});\r\n</script>\r\n", false, false), ctxi) ;
		}

	/// <summary>
	/// Holds one HttpResponse reference in a field.
	/// </summary>
	internal sealed class ResponseHolder {

internal global::System.Web.HttpResponse Response;

internal ResponseHolder() {}
	}

	/// <summary>
	/// Gives this page back as the root keyword.
	/// </summary>
	public HelpPageBase GetRootKeyWord() {
			return this ;
		}
	/// <summary>
	/// Delegates to HelpPageBase.ApplyContext with this instance and the given context.
	/// </summary>
	public void ExecRSB(ScriptContext ctxi) {
		HelpPageBase.ApplyContext(this, ctxi) ;
		}

	/// <summary>
	/// Called once per API entry; the names are compared as quoted strings. If no entry matches,
	/// rsb.name keeps its default. If several match, the last one to run sets it.
	/// </summary>
	private static void FindSingletonScript(ScriptContext ctxi_1) {
			if(IfStatement.Evaluate(new IfStatement((string) null, (string) null, "notnull", (string) null, "'[out.name]' == '[singleton]'", (string) null), ctxi_1)) {
		SetTag.Execute(new SetTag((string) null, "rsb.name", "[out.script]", (string) null, (string) null), ctxi_1) ;
		} // if
     }

	/// <summary>
	/// Handles one metadata item. A summary item sets the page name and description and collects
	/// the HTTP methods. Each data item marks the page as having attributes and may add a sample
	/// property to page.resp.
	/// </summary>
	private static void CollectInfo(ScriptContext ctxi_1) {
			if(IfStatement.Evaluate(new IfStatement((string) null, "info:type", "equals", "summary", (string) null, (string) null), ctxi_1)) {
		SetTag.Execute(new SetTag((string) null, "page.name", "[info:name]", (string) null, (string) null), ctxi_1) ;
		SetTag.Execute(new SetTag((string) null, "page.description", "[info:description]", (string) null, (string) null), ctxi_1) ;
		// Splits [info:methods] on commas and calls AddMethod for each value, which fills
		// page.methods for the PUT check.
		EnumKeyword.ExecuteItem(new EnumKeyword((string) null, (string) null, (string) null, ",", (string) null, (string) null, "[info:methods]", (string) null, false, (ItemCallback) null, new ItemCallback(AddMethod), (ItemCallback) null), ctxi_1) ;
		} // if

			if(IfStatement.Evaluate(new IfStatement((string) null, "info:type", "equals", "data", (string) null, (string) null), ctxi_1)) {
		SetTag.Execute(new SetTag((string) null, "page.hasattrs", "true", (string) null, (string) null), ctxi_1) ;
		// Limits the sample body to three properties: tmp.count starts at 1 and gains one per
		// added property, so counts 1, 2 and 3 pass and 4 stops further additions.
		if(IfStatement.Evaluate(new IfStatement((string) null, (string) null, "notnull", (string) null, "[tmp.count] < 4", (string) null), ctxi_1)) {
		bool done = false ;
		// Lower-casing lets datatypes such as "Integer" or "DateTime" match the lower-case cases
		// below.
		string @string = SelectTag.Evaluate(new SelectTag("[info:datatype | tolower]", (string) null), ctxi_1) ;
		if (@string != null) {
		// Integer properties get the sample value 1.
		if(new CaseStatement(0, "integer").Matches(@string, ctxi_1)) {
{
StreamBuffer prts;
InputStream f;
	f = ctxi_1.GetConfigField() ;
	try {
		ctxi_1.SetConfigField(prts = new StreamBuffer()) ;
		// Appends to the current page.resp. tmp.comma is empty only for the first property, so
		// fields "Id" then "Name" give ` "Id": 1` and then `, "Name": "Name_1"` after it.
		PrintElement.WriteOutput(new PrintElement("[page.resp | def][tmp.comma] \"[info:name]\": 1", false, false), ctxi_1) ;
		SetTag.Execute(new SetCodeTag((string) null, "page.resp", FileUtils.BytesToUtf8(prts.ToArray()), (string) null, (string) null), ctxi_1) ;
		} finally {
		ctxi_1.SetConfigField(f) ;
		}
		}
	// Marks the type as handled so the generic string sample below is skipped.
	done = true ;
	} // if
		// Datetime properties get the current time formatted with page.datetimeformat.
		if(new CaseStatement(0, "datetime").Matches(@string, ctxi_1)) {
{
StreamBuffer prts;
InputStream f;
	f = ctxi_1.GetConfigField() ;
	try {
		ctxi_1.SetConfigField(prts = new StreamBuffer()) ;
		PrintElement.WriteOutput(new PrintElement("[page.resp | def][tmp.comma] \"[info:name]\": \"[null | now('[page.datetimeformat]')]\"", false, false), ctxi_1) ;
		SetTag.Execute(new SetCodeTag((string) null, "page.resp", FileUtils.BytesToUtf8(prts.ToArray()), (string) null, (string) null), ctxi_1) ;
		} finally {
		ctxi_1.SetConfigField(f) ;
		}
		}
	done = true ;
	} // if
		// Date properties use the same current-time sample as datetime.
		if(new CaseStatement(0, "date").Matches(@string, ctxi_1)) {
{
StreamBuffer prts;
InputStream f;
	f = ctxi_1.GetConfigField() ;
	try {
		ctxi_1.SetConfigField(prts = new StreamBuffer()) ;
		PrintElement.WriteOutput(new PrintElement("[page.resp | def][tmp.comma] \"[info:name]\": \"[null | now('[page.datetimeformat]')]\"", false, false), ctxi_1) ;
		SetTag.Execute(new SetCodeTag((string) null, "page.resp", FileUtils.BytesToUtf8(prts.ToArray()), (string) null, (string) null), ctxi_1) ;
		} finally {
		ctxi_1.SetConfigField(f) ;
		}
		}
	done = true ;
	} // if
	} // if
		// Any other datatype, or a null select result, gets a string sample made from the property
		// name; a field "Title" gives "Title": "Title_1".
		if(!done) {
{
StreamBuffer prts;
InputStream f;
	f = ctxi_1.GetConfigField() ;
	try {
		ctxi_1.SetConfigField(prts = new StreamBuffer()) ;
		PrintElement.WriteOutput(new PrintElement("[page.resp | def][tmp.comma] \"[info:name]\": \"[info:name]_1\"", false, false), ctxi_1) ;
		SetTag.Execute(new SetCodeTag((string) null, "page.resp", FileUtils.BytesToUtf8(prts.ToArray()), (string) null, (string) null), ctxi_1) ;
		} finally {
		ctxi_1.SetConfigField(f) ;
		}
		}
	} // if
	// Runs after every property added within the three-property limit: later properties get a
	// comma and the counter moves on. Past the limit neither changes, so tmp.count stays at 4.
	SetTag.Execute(new SetTag((string) null, "tmp.comma", ",", (string) null, (string) null), ctxi_1) ;
	SetTag.Execute(new SetTag((string) null, "tmp.count", "[tmp.count | add('1')]", (string) null, (string) null), ctxi_1) ;
	} // if
	} // if
     }

	/// <summary>
	/// Writes one table row per data item: the name, a required marker, the description and any
	/// valid values. Items of other types write nothing.
	/// </summary>
	private static void WritePropertyRow(ScriptContext ctxi_1) {
			if(IfStatement.Evaluate(new IfStatement((string) null, "info:type", "equals", "data", (string) null, (string) null), ctxi_1)) {
PrintElement.WriteOutput(new PrintElement("\r\n            <tr>\r\n              <td>\r\n                [info:name]", false, false), ctxi_1) ;
		// A property is shown as required when it is a key or marked required.
		if(IfStatement.Evaluate(new IfStatement((string) null, (string) null, "notnull", (string) null, "[info:iskey] == true || [info:required] == true", (string) null), ctxi_1)) {
PrintElement.WriteOutput(new PrintElement("\r\n                  <br/><span style=\'color: #b3b3b3;\'>required</span>", false, false), ctxi_1) ;
		} // if
PrintElement.WriteOutput(new PrintElement("\r\n              </td>\r\n              <td>\r\n                [info:description]", false, false), ctxi_1) ;
		// The valid-values line is written only when info:value# has a value.
		if(CheckStatement.EvaluateValue(new CheckStatement((string) null, "info:value#", "hasvalue", (string) null, (string) null, (string) null, (string) null), ctxi_1)) {
PrintElement.WriteOutput(new PrintElement("\r\n                  <br/><br/><em>Valid Values:</em> ", false, false), ctxi_1) ;
		// Writes each entry of info:value through WriteValue.
		EnumKeyword.ExecuteItem(new EnumKeyword((string) null, "info:value", (string) null, (string) null, (string) null, (string) null, (string) null, (string) null, true, (ItemCallback) null, new ItemCallback(WriteValue), (ItemCallback) null), ctxi_1) ;
		} // if
PrintElement.WriteOutput(new PrintElement("\r\n              </td>\r\n            </tr>", false, false), ctxi_1) ;
		} // if
     }

	private static void AddMethod(ScriptContext ctxi_2) {
		// Stores each enumerated method name into page.methods#, which the PUT check in Exec later
		// searches.
		SetTag.Execute(new SetTag((string) null, "page.methods#", "[_value]", (string) null, (string) null), ctxi_2) ;
	}

	private static void WriteValue(ScriptContext ctxi_2) {
		// Writes the enumeration's separator before each value, then the value.
		PrintElement.WriteOutput(new PrintElement("[_separator] [_value]", false, false), ctxi_2) ;
	}
	}
}
