/*
 * Renders the help page for one API resource by storing attributes in a shared ScriptContext and
 * then printing HTML blocks that refer to them. Exec first works out which script describes the
 * resource. It then makes one metadata pass to collect the resource name, description, allowed
 * methods, key columns and sample JSON bodies, and folds the key list into URL key strings. Only
 * after that state is built does it print the GET, POST, PUT and DELETE panels, followed by a
 * second metadata pass that writes the properties table. The private helpers wrap the template
 * tags, and SetCaptured sends printed text into a buffer so it can be stored as an attribute
 * instead of reaching the page.
 */
using System;
using QuadeRix;

namespace MelmeTro.pub {

	/// <summary>
	/// Acts as its own root keyword for IKeywordResolver, and ExecRSB hands the context to
	/// HelpPageBase.ApplyContext; all page output comes from Exec.
	/// </summary>
	internal sealed class api_resource_rst : HelpPageBase, IKeywordResolver {

		public api_resource_rst()
			: base(null, null, null, "*")
		{
		}

		/// <summary>
		/// The order of steps matters. Counters, commas and keys are reset first, rsb.name is
		/// settled before rsbGetInfo reads it, and every page.* attribute is filled before the HTML
		/// that references it is printed.
		/// </summary>
		protected internal override void Exec(ScriptContext ctxi) {
			IFileAccessor obj2 = ContextFactory.CreateWrapper();
			// The frame header is set only when CreateWrapper returns an accessor and the format
			// validity depth is at most 1. Otherwise no header is touched and rendering goes on.
			if (obj2 != null && ctxi.Format.Validity.Depth() <= 1) {
			   IDirectoryWriter response = obj2.CreateResponse();
			   response.SetHeader("X-Frame-Options","SAMEORIGIN");
			}
			// Both counters start at 1 and both commas start empty. The data-row pass reads them
			// to decide which columns go into the samples and whether to put a comma before the
			// next field, so they must be reset before the rsbGetInfo call.
			Set(ctxi, "tmp.readcount", "1");
			Set(ctxi, "tmp.writecount", "1");
			Set(ctxi, "tmp.readcomma", "");
			Set(ctxi, "tmp.writecomma", "");
			// Null text stores whatever an empty capture buffer yields, which clears any key
			// strings left from earlier use of the context before the key loop rebuilds them.
			SetCaptured(ctxi, "page.key", null);
			SetCaptured(ctxi, "page.exkey", null);
			// Both includes run before page.url is set, because that value refers to page.puburl,
			// which nothing earlier in Exec assigns.
			IncludeHandler.ExecuteIncluded(new IncludeHandler("~/includes/config.rst", null, I()), ctxi);
			IncludeHandler.ExecuteIncluded(new IncludeHandler("~/includes/pageurl.rst", null, I()), ctxi);
			Set(ctxi, "page.url", "[page.puburl]api.torratia");
			// Default script name, built from the resource. It is kept unless the appGetAPI pass
			// below finds a matching entry.
			Set(ctxi, "rsb.name", "~/api/[resource].rsd");
			// Each item returned by appGetAPI is exposed under the out prefix, and the callback
			// runs once per item.
			RSBCallKeyWord.Execute(new RSBCallKeyWord("appGetAPI",null,"out","_meta",null,null,null,null,null,null,null,null,null,null,null,null,null,
			   I(),b(),null,null,null,null,null,null,false,null,
			   ctxi_1 => {
			      // Only an item whose name equals the requested resource replaces rsb.name with
			      // its script. If several items match, each one overwrites the one before.
			      if (AttrEquals(ctxi_1, "out.name", "[resource]"))
			         Set(ctxi_1, "rsb.name", "[out.script]");
			   },null,null,null), ctxi);
			// This format is used by every now(...) sample value written for datetime and date
			// columns in the pass below.
			Set(ctxi, "page.datetimeformat", "yyyy-MM-dd'T'HH:mm:ss.fffzzz");
			// Calls rsbGetInfo on the script named in rsb.name, with items under the info prefix.
			// A summary row supplies the page heading data, and each data row describes one column
			// that feeds the key and sample-body state.
			RSBCallKeyWord.Execute(new RSBCallKeyWord("rsbGetInfo","rsb",null,"_meta",null,null,"info",null,null,null,null,null,null,null,null,null,null,
			   I(),b(),null,null,null,null,null,null,false,null,
			   ctxi_1 => {
			      if (AttrEquals(ctxi_1, "info:type", "summary")) {
			         Set(ctxi_1, "page.name", "[info:name]");
			         Set(ctxi_1, "page.description", "[info:description]");
			         // Splits the comma-separated method list into the page.methods# array, so
			         // that arrayfind later decides which of the POST, PUT and DELETE panels are
			         // printed.
			         EnumKeyword.ExecuteItem(new EnumKeyword(null,null,null,",",null,null,"[info:methods]",null,false,null,
			         ctxi_2 => {
			            Set(ctxi_2, "page.methods#", "[_value]");
			         },null), ctxi_1);
			      }
			      if (AttrEquals(ctxi_1, "info:type", "data")) {
			         // Folds int and long into one integer type before any case checks, so the
			         // key, read and write branches below only need to test for integer.
			         if (MatchElement.IsMatch(new MatchElement("int|long", 2, "[info:datatype | tolower]"), ctxi_1))
			            Set(ctxi_1, "info:datatype", "integer");
			         // Key columns are appended to tmp.key# in the order they arrive, and a sample
			         // key value is added to tmp.exkey# at the same position so the two arrays
			         // line up by index.
			         if (IsTrue(ctxi_1, "[info:iskey]")) {
			            Set(ctxi_1, "tmp.key#", "[info:name]");
			            // The flag records whether a typed sample was stored. Without it, the
			            // quoted name_1 fallback would also be stored for integer or datetime
			            // keys.
			            bool exkey = false;
			            string datatype = SelectTag.Evaluate(new SelectTag("[info:datatype | tolower]", null), ctxi_1);
			            if (datatype != null) {
			               if (IsCase(ctxi_1, datatype, "integer")) {
			                  SetCaptured(ctxi_1, "tmp.exkey#", "1");
			                  exkey = true;
			               }
			               if (IsCase(ctxi_1, datatype, "datetime")) {
			                  SetCaptured(ctxi_1, "tmp.exkey#", "'[_ | now(s)]'");
			                  exkey = true;
			               }
			            }
			            if (!exkey) {
			               // For a string key named Code, the sample becomes 'Code_1', quoted the
			               // way it appears inside the key parentheses of the URL.
			               SetCaptured(ctxi_1, "tmp.exkey#", "'[info:name]_1'");
			            }
			         }
			         // The first three columns always enter the read samples. After that,
			         // readcount is 4, so a later column is added only if it is not nullable
			         // (nullable defaults to true) or is required (required defaults to false).
			         if (IsTrue(ctxi_1, "[tmp.readcount] < 4 || ![info:isnullable|def('true')] || [info:required|def('false')]")) {
			            bool resp = false;
			            string datatype = SelectTag.Evaluate(new SelectTag("[info:datatype | tolower]", null), ctxi_1);
			            if (datatype != null) {
			               if (IsCase(ctxi_1, datatype, "integer")) {
			                  // Each sample grows by one "name": value field. For an integer Id
			                  // followed by a string Name, resp1 becomes "Id": 1 and then "Id": 1,
			                  // "Name": "Name_1".
			                  SetCaptured(ctxi_1, "page.resp1", "[page.resp1 | def][tmp.readcomma] \"[info:name]\": 1");
			                  SetCaptured(ctxi_1, "page.resp2", "[page.resp2 | def][tmp.readcomma] \"[info:name]\": 2");
			                  SetCaptured(ctxi_1, "page.resp3", "[page.resp3 | def][tmp.readcomma] \"[info:name]\": 3");
			                  resp = true;
			               }
			               if (IsCase(ctxi_1, datatype, "datetime")) {
			                  SetCaptured(ctxi_1, "page.resp1", "[page.resp1 | def][tmp.readcomma] \"[info:name]\": \"[null | now('[page.datetimeformat]')]\"");
			                  SetCaptured(ctxi_1, "page.resp2", "[page.resp2 | def][tmp.readcomma] \"[info:name]\": \"[null | now('[page.datetimeformat]')]\"");
			                  SetCaptured(ctxi_1, "page.resp3", "[page.resp3 | def][tmp.readcomma] \"[info:name]\": \"[null | now('[page.datetimeformat]')]\"");
			                  resp = true;
			               }
			               if (IsCase(ctxi_1, datatype, "date")) {
			                  SetCaptured(ctxi_1, "page.resp1", "[page.resp1 | def][tmp.readcomma] \"[info:name]\": \"[null | now('[page.datetimeformat]')]\"");
			                  SetCaptured(ctxi_1, "page.resp2", "[page.resp2 | def][tmp.readcomma] \"[info:name]\": \"[null | now('[page.datetimeformat]')]\"");
			                  SetCaptured(ctxi_1, "page.resp3", "[page.resp3 | def][tmp.readcomma] \"[info:name]\": \"[null | now('[page.datetimeformat]')]\"");
			                  resp = true;
			               }
			            }
			            // Columns of any other type get string samples numbered by row, such as
			            // "Name_1", "Name_2" and "Name_3", so the three sample items differ.
			            if (!resp) {
			               SetCaptured(ctxi_1, "page.resp1", "[page.resp1 | def][tmp.readcomma] \"[info:name]\": \"[info:name]_1\"");
			               SetCaptured(ctxi_1, "page.resp2", "[page.resp2 | def][tmp.readcomma] \"[info:name]\": \"[info:name]_2\"");
			               SetCaptured(ctxi_1, "page.resp3", "[page.resp3 | def][tmp.readcomma] \"[info:name]\": \"[info:name]_3\"");
			            }
			            // These run only for included columns. From here on later fields get a
			            // leading comma, and readcount moves toward the limit of 4.
			            Set(ctxi_1, "tmp.readcomma", ",");
			            Set(ctxi_1, "tmp.readcount", "[tmp.readcount | add('1')]");
			         }
			         // Same inclusion rule as the read samples, but applied with its own
			         // writecount to build the single request body, page.pdata.
			         if (IsTrue(ctxi_1, "[tmp.writecount] < 4 || ![info:isnullable|def('true')] || [info:required|def('false')]")) {
			            // Read-only columns are left out of the request body, and writecount does
			            // not advance for them, so they do not use up any of the first three
			            // slots.
			            if (IsTrue(ctxi_1, "![info:isreadonly]")) {
			               bool resp = false;
			               string datatype = SelectTag.Evaluate(new SelectTag("[info:datatype | tolower]", null), ctxi_1);
			               if (datatype != null) {
			                  if (IsCase(ctxi_1, datatype, "integer")) {
			                     SetCaptured(ctxi_1, "page.pdata", "[page.pdata | def][tmp.writecomma] \"[info:name]\": 1");
			                     resp = true;
			                  }
			                  if (IsCase(ctxi_1, datatype, "datetime")) {
			                     SetCaptured(ctxi_1, "page.pdata", "[page.pdata | def][tmp.writecomma] \"[info:name]\": \"[null | now('[page.datetimeformat]')]\"");
			                     resp = true;
			                  }
			                  if (IsCase(ctxi_1, datatype, "date")) {
			                     SetCaptured(ctxi_1, "page.pdata", "[page.pdata | def][tmp.writecomma] \"[info:name]\": \"[null | now('[page.datetimeformat]')]\"");
			                     resp = true;
			                  }
			               }
			               if (!resp) {
			                  // Fallback for types with no typed sample: the body gets "name":
			                  // "name_1".
			                  SetCaptured(ctxi_1, "page.pdata", "[page.pdata | def][tmp.writecomma] \"[info:name]\": \"[info:name]_1\"");
			               }
			               Set(ctxi_1, "tmp.writecomma", ",");
			               Set(ctxi_1, "tmp.writecount", "[tmp.writecount | add('1')]");
			            }
			         }
			      }
			   },null,null,null), ctxi);
			// Runs only when at least one key column was found. Otherwise page.key and page.exkey
			// keep the values SetCaptured gave them at the start.
			if (HasValueOf(ctxi, "tmp.key#1"))
			   EnumKeyword.ExecuteItem(new EnumKeyword(null,"tmp.key",null,null,null,null,null,null,false,null,
			      ctxi_1 => {
			         // On the second key, the single-key form is first turned into name=value.
			         // page.exkey must be rewritten before page.key, because it reads page.key
			         // while that still holds the bare first key name.
			         if (IsTrue(ctxi_1, "[_index] == 2")) {
			            Set(ctxi_1, "page.exkey", "[page.key]=[page.exkey]");
			            Set(ctxi_1, "page.key", "[page.key]=([page.key])");
			         }
			         // With keys Id (integer) and Code (string), the loop ends with page.key =
			         // Id=(Id),Code=(Code) and page.exkey = Id=1,Code='Code_1'.
			         if (IsTrue(ctxi_1, "[_index] > 1")) {
			            Set(ctxi_1, "page.exkey", "[page.exkey],[_value]=[tmp.exkey#[_index]]");
			            Set(ctxi_1, "page.key", "[page.key],[_value]=([_value])");
			         } else {
			            // The first key only seeds both strings. With a single integer key Id,
			            // they stay as page.key = Id and page.exkey = 1.
			            Set(ctxi_1, "page.exkey", "[tmp.exkey#[_index]]");
			            Set(ctxi_1, "page.key", "[_value]");
			         }},null), ctxi);
			// Always prints the panel opening and both GET panels: the list sample wraps resp1 to
			// resp3 in a value array, and the single-item sample uses page.exkey and resp1.
			Print(ctxi, "\r\n\r\n <h3 class=\"title\">/api.torratia/[resource | urlencode]/</h3>\r\n  \r\n  <p id=\"api-desc\">[page.description]</p>\r\n  \r\n  <h4>HTTP Methods</h4>\r\n  <div class=\"panel-group\" id=\"accordion\">\r\n    \r\n    \r\n    <div class=\"panel panel-default\">\r\n      <div class=\"panel-heading cursor panel-head-http collapsed\" data-toggle=\"collapse\" data-parent=\"#accordion\" data-target=\"#collapseOne\">\r\n        <div class=\"btn-group \">\r\n          <a class=\"btn btn-default btn-primary btn-http-method\">GET</a>\r\n        </div>\r\n        <i class=\"icon fa fa-plus pull-right panel-icon\"></i>\r\n        <span class=\"panel-head-url\">\r\n          [page.url]/[resource | urlencode]/\r\n        </span>\r\n      </div>\r\n          \r\n      <div id=\"collapseOne\" class=\"panel-collapse collapse\">\r\n        <div class=\"panel-body\">\r\n          <p>\r\n            This request will retrieve multiple [page.name] items. \r\n          </p>\r\n          \r\n          <div class=\"btn-group pull-right\">\r\n            <button type=\"button\" class=\"btn btn-default dropdown-toggle format-btn\" data-toggle=\"dropdown\">\r\n              JavaScript <span class=\"caret\"></span>\r\n            </button>\r\n            <ul class=\"dropdown-menu\" role=\"menu\">\r\n              <li><a href=\"#\" onclick=\"rsb.getJavascript();\">JavaScript</a></li>\r\n              <li><a href=\"#\" onclick=\"rsb.getCURL();\">CURL</a></li>\r\n            </ul>\r\n          </div>\r\n          \r\n          <h4>Example</h4>\r\n          <div class=\"ex-curl\">\r\n            <h5>Request:</h5>\r\n            <kbd>curl --header \"x-[app.companyshort | tolower]-authtoken: MY_AUTH_TOKEN\" \"[page.url]/[resource | urlencode]/\"</kbd>\r\n            \r\n            <h5>Response:</h5>\r\n            <kbd>\r\n              {\"@odata.context\":\"[page.url]/$metadata#[resource | urlencode]\",\"value\":\\[{[page.resp1]},{[page.resp2]},{[page.resp3]}\\]}\r\n            </kbd>\r\n          </div>\r\n          \r\n          <div class=\"ex-javascript\">\r\n            <h5>Request:</h5>\r\n<pre><code class=\"javascript\">$.get(\"[page.url]/[resource | urlencode]/\", { \"@authtoken\": \"MY_AUTH_TOKEN\" }, function(data) {\r\n  $(\"#result\").html(JSON.stringify(data));\r\n});</code></pre>\r\n            \r\n            <h5>Response:</h5>\r\n<pre><code class=\"javascript\">{ \r\n  \"@odata.context\":\"[page.url]/$metadata#[resource | urlencode]\",\r\n  \"value\":\\[\r\n    {[page.resp1]},\r\n    {[page.resp2]},\r\n    {[page.resp3]}\r\n  \\]\r\n}</code></pre>\r\n          </div>\r\n          \r\n          <h4>Parameters</h4>\r\n          \r\n          <p>\r\n            Note that some entities may not support the following parameters.  \r\n          </p>\r\n          \r\n          <table class=\"table\">\r\n            <tbody>\r\n              <tr>\r\n                <td>$select</td><td>The properties to output, separated by a comma. By default, all properties will be output.</td>\r\n              </tr>\r\n              <tr>\r\n                <td>$filter</td><td>A filter to apply to the results of this entity. For example, to retrieve all items modified after a specific ModifiedDate, you would set $filter to the value \"ModifiedDate gt 'yyyy-MM-dd'\"\".</td>\r\n              </tr>\r\n              <tr>\r\n                <td>$orderby</td><td>The property to use when ordering the results.</td>\r\n              </tr>\r\n              <tr>\r\n                <td>$top</td><td>The maximum number of items to return.</td>\r\n              </tr>\r\n              <tr>\r\n                <td>$skip</td><td>The number of items to skip when selecting results.</td>\r\n              </tr>\r\n            </tbody>\r\n          </table>\r\n        </div>\r\n      </div>\r\n    </div>\r\n    \r\n    \r\n    <div class=\"panel panel-default\">\r\n      <div class=\"panel-heading cursor panel-head-http collapsed\" data-toggle=\"collapse\" data-parent=\"#accordion\" data-target=\"#collapseTwo\">\r\n        <span>\r\n          <div class=\"btn-group \">\r\n            <a href=\"#\" class=\"btn btn-default btn-primary btn-http-method\">GET</a>\r\n          </div>\r\n        </span>\r\n        <i class=\"icon fa fa-plus pull-right panel-icon\"></i>\r\n        <span class=\"panel-head-url\">\r\n          [page.url]/[resource | urlencode](&lt;[page.key]&gt;)\r\n        </span>\r\n      </div>\r\n      <div id=\"collapseTwo\" class=\"panel-collapse collapse\">\r\n        <div class=\"panel-body\">\r\n          <p>\r\n            This request will retrieve a specific [page.name] item. To specify items, set the keys in the URL.\r\n          </p>          \r\n          \r\n          <div class=\"btn-group pull-right\">\r\n            <button type=\"button\" class=\"btn btn-default dropdown-toggle format-btn\" data-toggle=\"dropdown\">\r\n              Code Format: JavaScript <span class=\"caret\"></span>\r\n            </button>\r\n            <ul class=\"dropdown-menu\" role=\"menu\">\r\n              <li><a href=\"#\" onclick=\"rsb.getJavascript();\">JavaScript</a></li>\r\n              <li><a href=\"#\" onclick=\"rsb.getCURL();\">CURL</a></li>\r\n            </ul>\r\n          </div>   \r\n          \r\n          <h4>Example</h4>\r\n          <div class=\"ex-curl\">\r\n            <h5>Request:</h5>\r\n            <kbd>curl --header \"x-[app.companyshort | tolower]-authtoken: MY_AUTH_TOKEN\" \"[page.url]/[resource | urlencode]([page.exkey])\"</kbd>\r\n            \r\n            <h5>Response:</h5>\r\n            <kbd>{\"@odata.context\":\"[page.url]/$metadata#[resource | urlencode]/$entity\",[page.resp1]}</kbd>\r\n          </div>\r\n          \r\n          <div class=\"ex-javascript\">\r\n            <h5>Request:</h5>\r\n<pre><code class=\"javascript\">$.get( \"[page.url]/[resource | urlencode]([page.exkey])\", { \"@authtoken\": \"MY_AUTH_TOKEN\" }, function(data) {\r\n$(\"#result\").html(JSON.stringify(data));\r\n});</code></pre>\r\n            \r\n            <h5>Response:</h5>\r\n<pre><code class=\"javascript\">{\"@odata.context\":\"[page.url]/$metadata#[resource | urlencode]/$entity\", [page.resp1]}</code></pre>\r\n          </div>\r\n          <br/>\r\n        </div>\r\n      </div>\r\n    </div>\r\n    \r\n    ");
			// POST is shown only when a request body was built and the method list contains post.
			// A resource whose columns are all read-only therefore gets no POST panel.
			if (HasValueOf(ctxi, "page.pdata")) {
			   if (IsTrue(ctxi, "[page.methods | arrayfind('post')] > -1"))
			      Print(ctxi, "\r\n        <div class=\"panel panel-default\">\r\n          <div class=\"panel-heading cursor panel-head-http collapsed\" data-toggle=\"collapse\" data-parent=\"#accordion\" data-target=\"#collapseThree\">\r\n            <span>\r\n              <div class=\"btn-group\">\r\n                <a href=\"#\" class=\"btn btn-default btn-success btn-http-method\">POST</a>\r\n              </div>\r\n            </span>\r\n            <i class=\"icon fa fa-plus pull-right panel-icon\"></i>\r\n            <span class=\"panel-head-url\">\r\n              [page.url]/[resource | urlencode]/\r\n            </span>\r\n          </div>\r\n          <div id=\"collapseThree\" class=\"panel-collapse collapse\">\r\n            <div class=\"panel-body\">\r\n              <p>\r\n                This request will create a new [page.name] item.\r\n              </p>          \r\n              \r\n              <div class=\"btn-group pull-right\">\r\n                <button type=\"button\" class=\"btn btn-default dropdown-toggle format-btn\" data-toggle=\"dropdown\">\r\n                  Code Format: JavaScript <span class=\"caret\"></span>\r\n                </button>\r\n                <ul class=\"dropdown-menu\" role=\"menu\">\r\n                  <li><a href=\"#\" onclick=\"rsb.getJavascript();\">JavaScript</a></li>\r\n                  <li><a href=\"#\" onclick=\"rsb.getCURL();\">CURL</a></li>\r\n                </ul>\r\n              </div>   \r\n              \r\n              <h4>Example</h4>\r\n              <div class=\"ex-curl\">\r\n                <h5>Request:</h5>\r\n                <kbd>curl --header \"x-[app.companyshort | tolower]-authtoken: MY_AUTH_TOKEN\" -X POST -H \"Content-Type: application/json\" -d '{[page.pdata]}' \"[page.url]/[resource | urlencode]\"</kbd>\r\n                \r\n                <h5>Response:</h5>\r\n                <kbd>{\"@odata.context\":\"[page.url]/$metadata#[resource | urlencode]/$entity\", [page.resp1]}</kbd>\r\n              </div>\r\n              \r\n              <div class=\"ex-javascript\">\r\n                <h5>Request:</h5>\r\n  <pre><code class=\"javascript\">var postdata = {\"@odata.type\" : \"[app.companyshort]API.[page.name]\", [page.pdata]};\r\n\r\n$.ajax({\r\n  type: \"POST\",\r\n  url: \"[page.url]/[resource | urlencode]?@authtoken=MY_AUTH_TOKEN\",\r\n  processData: false,\r\n  contentType: 'application/json',\r\n  data: JSON.stringify(postdata),\r\n  success: function(data) {\r\n    $(\"#result\").html(JSON.stringify(data));\r\n  }\r\n});</code></pre>\r\n                \r\n                <h5>Response:</h5>\r\n    <pre><code class=\"javascript\">{\"@odata.context\":\"[page.url]/$metadata#[resource | urlencode]/$entity\", [page.resp1]}</code></pre>\r\n              </div>\r\n              <br/>\r\n            </div>\r\n          </div>\r\n        </div>");
			}
			// PUT needs the same two conditions as POST, and its URL also carries the sample key
			// string page.exkey.
			if (HasValueOf(ctxi, "page.pdata")) {
			   if (IsTrue(ctxi, "[page.methods | arrayfind('put')] > -1"))
			      Print(ctxi, "\r\n        <div class=\"panel panel-default\">\r\n          <div class=\"panel-heading cursor panel-head-http collapsed\" data-toggle=\"collapse\" data-parent=\"#accordion\" data-target=\"#collapseFour\">\r\n            <span>\r\n              <div class=\"btn-group \">\r\n                <a href=\"#\" class=\"btn btn-default btn-info btn-http-method\">PUT</a>\r\n              </div>\r\n            </span>\r\n            <i class=\"icon fa fa-plus pull-right panel-icon\"></i>\r\n            <span class=\"panel-head-url\">\r\n              [page.url]/[resource | urlencode](&lt;[page.key]&gt;)\r\n            </span>\r\n          </div>\r\n          <div id=\"collapseFour\" class=\"panel-collapse collapse\">\r\n            <div class=\"panel-body\">\r\n              <p>\r\n                This request will update an existing [page.name] item.\r\n              </p>          \r\n              \r\n              <div class=\"btn-group pull-right\">\r\n                <button type=\"button\" class=\"btn btn-default dropdown-toggle format-btn\" data-toggle=\"dropdown\">\r\n                  Code Format: JavaScript <span class=\"caret\"></span>\r\n                </button>\r\n                <ul class=\"dropdown-menu\" role=\"menu\">\r\n                  <li><a href=\"#\" onclick=\"rsb.getJavascript();\">JavaScript</a></li>\r\n                  <li><a href=\"#\" onclick=\"rsb.getCURL();\">CURL</a></li>\r\n                </ul>\r\n              </div>   \r\n              \r\n              <h4>Example</h4>\r\n              <div class=\"ex-curl\">\r\n                <h5>Request:</h5>\r\n                <kbd>curl --header \"x-[app.companyshort | tolower]-authtoken: MY_AUTH_TOKEN\" -X PUT -H \"Content-Type: application/json\" -d '{[page.pdata]}' \"[page.url]/[resource | urlencode]([page.exkey])\"</kbd>\r\n                \r\n                <h5>Response:</h5>\r\n                <kbd>{\"@odata.context\":\"[page.url]/$metadata#[resource | urlencode]/$entity\", [page.resp1]}</kbd>\r\n              </div>\r\n              \r\n              <div class=\"ex-javascript\">\r\n                <h5>Request:</h5>\r\n  <pre><code class=\"javascript\">var putdata = {\"@odata.type\" : \"[app.companyshort]API.[page.name]\", [page.pdata]};\r\n\r\n$.ajax({\r\n  type: \"PUT\",\r\n  url: \"[page.url]/[resource | urlencode]([page.exkey])?@authtoken=MY_AUTH_TOKEN\",\r\n  processData: false,\r\n  contentType: 'application/json',\r\n  data: JSON.stringify(putdata),\r\n  success: function(data) {\r\n    $(\"#result\").html(JSON.stringify(data));\r\n  }\r\n});</code></pre>\r\n                \r\n                <h5>Response:</h5>\r\n    <pre><code class=\"javascript\">{\"@odata.context\":\"[page.url]/$metadata#[resource | urlencode]/$entity\", [page.resp1]}</code></pre>\r\n              </div>\r\n              <br/>\r\n            </div>\r\n          </div>\r\n        </div>");
			}
			// DELETE sends no body, so it depends only on the method list and not on page.pdata.
			if (IsTrue(ctxi, "[page.methods | arrayfind('delete')] > -1"))
			   Print(ctxi, "\r\n      <div class=\"panel panel-default\">\r\n        <div class=\"panel-heading cursor panel-head-http collapsed\" data-toggle=\"collapse\" data-parent=\"#accordion\" data-target=\"#collapseFive\">\r\n          <span>\r\n            <div class=\"btn-group\">\r\n              <a href=\"#\" class=\"btn btn-default btn-danger btn-http-method\">DELETE</a>\r\n            </div>\r\n          </span>\r\n          <i class=\"icon fa fa-plus pull-right panel-icon\"></i>\r\n          <span class=\"panel-head-url\">\r\n            [page.url]/[resource | urlencode](&lt;[page.key]&gt;)\r\n          </span>\r\n        </div>\r\n        <div id=\"collapseFive\" class=\"panel-collapse collapse\">\r\n          <div class=\"panel-body\">\r\n            <p>\r\n              This request will delete the specified [page.name] item.\r\n            </p>          \r\n            \r\n            <div class=\"btn-group pull-right\">\r\n              <button type=\"button\" class=\"btn btn-default dropdown-toggle format-btn\" data-toggle=\"dropdown\">\r\n                Code Format: JavaScript <span class=\"caret\"></span>\r\n              </button>\r\n              <ul class=\"dropdown-menu\" role=\"menu\">\r\n                <li><a href=\"#\" onclick=\"rsb.getJavascript();\">JavaScript</a></li>\r\n                <li><a href=\"#\" onclick=\"rsb.getCURL();\">CURL</a></li>\r\n              </ul>\r\n            </div>   \r\n            \r\n            <h4>Example</h4>\r\n            <div class=\"ex-curl\">\r\n              <h5>Request:</h5>\r\n              <kbd>curl --header \"x-[app.companyshort | tolower]-authtoken: MY_AUTH_TOKEN\" -X DELETE \"[page.url]/[resource | urlencode]([page.exkey])\"</kbd>\r\n              \r\n              <h5>Response:</h5>\r\n              <p>Empty response with a \"204 No Content\" HTTP status line.</p>\r\n            </div>\r\n            \r\n            <div class=\"ex-javascript\">\r\n              <h5>Request:</h5>\r\n<pre><code class=\"javascript\">$.ajax({\r\n  type: \"DELETE\",\r\n  url: \"[page.url]/[resource | urlencode]([page.exkey])?@authtoken=MY_AUTH_TOKEN\",\r\n  success: function(data) {\r\n    alert('Success!');\r\n  }\r\n});</code></pre>\r\n              \r\n              <h5>Response:</h5>\r\n              <p>Empty response with a \"204 No Content\" HTTP status line.</p>\r\n            </div>\r\n            <br/>\r\n          </div>\r\n        </div>\r\n      </div>");
			// Closes the method panel group and opens the properties table body that the next pass
			// fills.
			Print(ctxi, "\r\n  </div>\r\n  \r\n  \r\n  <h4>Properties</h4>\r\n  \r\n  <table class=\"table xxs-table api-table\">\r\n    <tbody id=\"api-props-tbody\">\r\n      ");
			// Second metadata pass, over the feed named by _feeds.info. It only prints table rows
			// and does not change the sample or key state built earlier.
			RSBCallKeyWord.Execute(new RSBCallKeyWord("[_feeds.info]",null,null,"_meta",null,null,null,null,null,null,null,null,null,null,null,null,null,
			   I(),b(),null,null,null,null,null,null,false,null,
			   ctxi_1 => {
			      if (AttrEquals(ctxi_1, "info:type", "data")) {
			         Print(ctxi_1, "\r\n          <tr>\r\n            <td>\r\n              [info:name]");
			         // The line break and notes appear only if at least one mark applies. Key
			         // columns are labelled required even when their required flag is not set.
			         if (IsTrue(ctxi_1, "[info:iskey] || [info:required] || [info:isreadonly]")) {
			            Print(ctxi_1, "\r\n                <br/>");
			            if (IsTrue(ctxi_1, "[info:iskey] || [info:required]"))
			               Print(ctxi_1, "\r\n                  <span style='color: #b3b3b3;'>required</span>");
			            if (IsTrue(ctxi_1, "[info:isreadonly]"))
			               Print(ctxi_1, "\r\n                  <span style='color: #b3b3b3;'>readonly</span>");
			         }
			         Print(ctxi_1, "\r\n            </td>\r\n            <td>\r\n              [info:description]");
			         // The valid-values line is printed only when the column has info:value#
			         // entries, and each entry is written after the separator that the enumeration
			         // supplies.
			         if (HasValueOf(ctxi_1, "info:value#")) {
			            Print(ctxi_1, "\r\n                <br/><br/><em>Valid Values:</em> ");
			            EnumKeyword.ExecuteItem(new EnumKeyword(null,"info:value",null,null,null,null,null,null,true,null,
			               ctxi_2 => {
			                  Print(ctxi_2, "[_separator] [_value]");
			               },null), ctxi_1);
			         }
			         Print(ctxi_1, "\r\n            </td>\r\n          </tr>");
			      }
			   },null,null,null), ctxi);
			// Closes the properties table before the shared format include adds its content.
			Print(ctxi, "\r\n    \r\n    </tbody>\r\n  </table>\r\n</div>\r\n");
			IncludeHandler.ExecuteIncluded(new IncludeHandler("~/includes/api-format.rst", null, I()), ctxi);
			// Switches each panel's plus and minus icon as the panel opens or closes. It is
			// printed last so it comes after every accordion panel it binds to.
			Print(ctxi, "\r\n  \r\n<script>\r\n$('#accordion .panel-collapse').on('shown.bs.collapse', function () {\r\n  $(this).prev().find(\"i\").removeClass(\"fa fa-plus\").addClass(\"fa fa-minus\");\r\n});\r\n\r\n$('#accordion .panel-collapse').on('hidden.bs.collapse', function () {\r\n  $(this).prev().find(\"i\").removeClass(\"fa fa-minus\").addClass(\"fa fa-plus\");\r\n});\r\n</script>\r\n");
		}

		/// <summary>
		/// Part of IKeywordResolver; it returns this page itself.
		/// </summary>
		public HelpPageBase GetRootKeyWord() {
			return this;
		}

		/// <summary>
		/// Hands the context to the base class through the static ApplyContext, passing this page.
		/// </summary>
		public void ExecRSB(ScriptContext ctxi) {
			HelpPageBase.ApplyContext(this, ctxi);
		}

		/// <summary>
		/// Passes name and value to SetTag as written, so any bracketed references in the value are
		/// left to that tag to resolve.
		/// </summary>
		private static void Set(ScriptContext ctx, string name, string value) {
			SetTag.Execute(new SetTag(null, name, value, null, null), ctx);
		}

		/// <summary>
		/// Stores text as an attribute by running it through Print instead of assigning it
		/// directly, which lets printed expressions such as now(...) be captured as the value.
		/// </summary>
		private static void SetCaptured(ScriptContext ctx, string name, string text) {
			InputStream saved = null;
			try {
			   StreamBuffer buffer = new StreamBuffer();
			   // The current config field is saved and swapped for a new buffer, so output that
			   // Print produces during this call lands in the buffer instead of the page.
			   saved = ctx.GetConfigField();
			   ctx.SetConfigField(buffer);
			   if (text != null)
			      Print(ctx, text);
			   // The buffered bytes are decoded as UTF-8 and stored through SetCodeTag rather than
			   // the SetTag that Set uses.
			   string value = FileUtils.BytesToUtf8(buffer.ToArray());
			   SetTag.Execute(new SetCodeTag(null, name, value, null, null), ctx);
			} finally {
			   // Restoring in finally puts the original config field back even if printing or
			   // storing throws, so later page output is not lost into a discarded buffer.
			   ctx.SetConfigField(saved);
			}
		}

		/// <summary>
		/// Every piece of page HTML, and every captured value, goes through this single call.
		/// </summary>
		private static void Print(ScriptContext ctx, string text) {
			PrintElement.WriteOutput(new PrintElement(text, false, false), ctx);
		}

		/// <summary>
		/// Evaluates a whole expression string through IfStatement with the notnull operator.
		/// Callers pass comparisons, negations and || chains built from bracketed attributes.
		/// </summary>
		private static bool IsTrue(ScriptContext ctx, string expression) {
			return IfStatement.Evaluate(new IfStatement(null, null, "notnull", null, expression, null), ctx);
		}

		/// <summary>
		/// Compares the named attribute to the given value using IfStatement's equals operator; the
		/// value may contain a bracketed reference, such as [resource].
		/// </summary>
		private static bool AttrEquals(ScriptContext ctx, string attr, string value) {
			return IfStatement.Evaluate(new IfStatement(null, attr, "equals", value, null, null), ctx);
		}

		/// <summary>
		/// Asks CheckStatement whether the attribute has a value. Callers use it both on a single
		/// slot such as tmp.key#1 and on an array such as info:value#.
		/// </summary>
		private static bool HasValueOf(ScriptContext ctx, string attr) {
			return CheckStatement.EvaluateValue(new CheckStatement(null, attr, "hasvalue", null, null, null, null), ctx);
		}

		/// <summary>
		/// Tests the already evaluated lowercase datatype against one case label. Callers check
		/// each label in a separate if, so more than one check runs for every column.
		/// </summary>
		private static bool IsCase(ScriptContext ctx, string datatype, string value) {
			return new CaseStatement(0, value).Matches(datatype, ctx);
		}
	}
}
