/*
 * Builds the HTML for the REST API help page and writes it to the script output. Exec fetches the
 * API list from appGetAPI into the apifeed feed and sorts it by name. It then walks that feed
 * three times: once for .rsd resources, once for .rsb actions and once for .rse events. Each pass
 * resets the shared tmp.found flag, so a heading and its list are written only when a matching
 * item exists, and the list is closed only in that case. Fixed navigation HTML and the client
 * script come before the passes; static reference text and an included format page come after
 * them.
 */
using System;
using MelmeTro;
using QuadeRix;

namespace MelmeTro
{
internal sealed class api_rst : HelpPageBase, IKeywordResolver
{
/// <summary>
/// Callback delegates shared by all instances; the `??=`-style assignments in Exec create each one
/// on first use and reuse it on later calls.
/// </summary>
private static ItemCallback actionsCallback;
private static ItemCallback eventsCallback;
private static ItemCallback infoCallback;

/// <summary>
/// Passes three nulls and "*" to HelpPageBase; unlike api_torratia, this constructor registers no
/// operation info or access restriction.
/// </summary>
public api_rst() : base(null, null, null, "*") {
	}

protected internal override void Exec(ScriptContext ctxi) {
IFileAccessor accessor = ContextFactory.CreateWrapper();
// The same-origin frame header is set only when a file accessor exists and the keyword depth is at
// most 1.
if ((accessor != null) && (ctxi.Format.Validity.Depth() <= 1)) accessor.CreateResponse().SetHeader("X-Frame-Options", "SAMEORIGIN");
{
// Opens the row and table-of-contents column and writes the fixed Discovery links; their onclick
// handlers are defined by the script block written near the end of Exec.
PrintElement.WriteOutput(new PrintElement("<div class=\"row\">\r\n  <div id=\"api-toc-container\" class=\"col-sm-3\">\r\n    \r\n    <h4 id=\"api-events-title\" class=\"title\">\r\n      Discovery\r\n    </h4>\r\n    <ul id=\"api-events\" class=\"api-list list-unstyled\">\r\n      <li><a href='#service' onclick='rsb.api.loadService();'>/api.torratia</a></li>\r\n      <li><a href='#metadata' onclick='rsb.api.loadMetadata();'>/api.torratia/$metadata</a></li>\r\n      <li><a href='#swagger' onclick='rsb.api.loadSwagger();'>/api.torratia/$swagger</a></li>\r\n    </ul>\r\n    ", false, false), ctxi);
}
{
// tmp.found is shared by the three passes below; each pass sets it back to "false" first so its
// heading can be written once.
SetTag.Execute(new SetTag(null, "tmp.found", "false", null, null), ctxi);
// Named output "apifeed" is what the later steps read back as [_feeds.apifeed].
RSBCallKeyWord.Execute(new RSBCallKeyWord("appGetAPI", null, "list", "_meta", null, null, "apifeed", null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, null, null, null, null), ctxi);
}
{
// feedSort takes its inputs from the "sort" item: the feed to sort here, and "name" as the sort
// key on the next line.
SetTag.Execute(new SetTag(null, "sort.feed", "[_feeds.apifeed]", null, null), ctxi);
SetTag.Execute(new SetTag(null, "sort.sort", "name", null, null), ctxi);
RSBCallKeyWord.Execute(new RSBCallKeyWord("feedSort", "sort", null, "_meta", null, null, "apifeed", null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, null, null, null, null), ctxi);
}
{
// Resource pass: the item is named "list", matching the list.script and list.name references,
// while the action and event passes pass null there and read script and name unprefixed.
RSBCallKeyWord.Execute(new RSBCallKeyWord("[_feeds.apifeed]", null, "list", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, new ItemCallback(ctxi_1 => {
// endswith yields a boolean text and tolower normalises it, so a script ending in ".rsd" gives
// "True" → "true" and matches.
if (IfStatement.Evaluate(new IfStatement(null, null, "notnull", null, "'[list.script | endswith('.rsd') | tolower]' == 'true'", null), ctxi_1)) {
if (IfStatement.Evaluate(new IfStatement(null, null, "notnull", null, "'[tmp.found]' == 'false'", null), ctxi_1)) {
SetTag.Execute(new SetTag(null, "tmp.found", "true", null, null), ctxi_1);
PrintElement.WriteOutput(new PrintElement("\r\n          <h4 id=\"api-resources-title\" class=\"title\">\r\n            Resources\r\n          </h4>\r\n          <ul id=\"api-resources\" class=\"api-list list-unstyled\">", false, false), ctxi_1);
}
// rsbGetInfo reads the script name from info.name; its result is read in WriteResourceLink as
// info:type and info:properties.
SetTag.Execute(new SetTag(null, "info.name", "[list.script]", null, null), ctxi_1);
RSBCallKeyWord.Execute(new RSBCallKeyWord("rsbGetInfo", "info", null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, infoCallback ?? (infoCallback = new ItemCallback(WriteResourceLink)), null, null, null), ctxi_1);
}
}), null, null, null), ctxi);
// Closes the ul only when a heading opened it, so an API with no resources leaves no stray closing
// tag.
if (IfStatement.Evaluate(new IfStatement(null, null, "notnull", null, "'[tmp.found]' == 'true'", null), ctxi)) PrintElement.WriteOutput(new PrintElement("\r\n      </ul>", false, false), ctxi);
}
{
SetTag.Execute(new SetTag(null, "tmp.found", "false", null, null), ctxi);
RSBCallKeyWord.Execute(new RSBCallKeyWord("[_feeds.apifeed]", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, actionsCallback ?? (actionsCallback = new ItemCallback(WriteActionLink)), null, null, null), ctxi);
if (IfStatement.Evaluate(new IfStatement(null, null, "notnull", null, "'[tmp.found]' == 'true'", null), ctxi)) PrintElement.WriteOutput(new PrintElement("\r\n      </ul>", false, false), ctxi);
}
{
// Event pass; WriteEventLink works like WriteActionLink but matches .rse scripts.
SetTag.Execute(new SetTag(null, "tmp.found", "false", null, null), ctxi);
RSBCallKeyWord.Execute(new RSBCallKeyWord("[_feeds.apifeed]", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, eventsCallback ?? (eventsCallback = new ItemCallback(WriteEventLink)), null, null, null), ctxi);
if (IfStatement.Evaluate(new IfStatement(null, null, "notnull", null, "'[tmp.found]' == 'true'", null), ctxi)) PrintElement.WriteOutput(new PrintElement("\r\n      </ul>", false, false), ctxi);
}
{
// Closes the table-of-contents column. The rsb.api loaders each load a pub/api-*.rst page into
// #api-main. The resource and singleton loaders also copy the response into innerHTML in their
// completion callbacks. The ready handler marks the clicked list item as selected. The rest is the
// fixed reference text in the main column.
PrintElement.WriteOutput(new PrintElement("\r\n\r\n  </div>\r\n\r\n  <script type=\"text/javascript\">\r\n    rsb.api = rsb.api || {};\r\n    rsb.api.loadService = function() {\r\n      $(\"#api-main\").load(\"pub/api-service.rst\");\r\n    }\r\n    \r\n    rsb.api.loadMetadata = function() {\r\n      $(\"#api-main\").load(\"pub/api-metadata.rst\");\r\n    }\r\n\r\n    rsb.api.loadSwagger = function() {\r\n      $(\"#api-main\").load(\"pub/api-swagger.rst\");\r\n    }\r\n    \r\n    rsb.api.loadResource = function(resource) {\r\n      $(\"#api-main\").load(\"pub/api-resource.rst?resource=\" + encodeURIComponent(resource), null, function(response,status) {\r\n  \t\t  document.getElementById(\"api-main\").innerHTML = response;\r\n  \t  });\r\n    }\r\n    \r\n    rsb.api.loadSingleton = function(singleton) {\r\n      $(\"#api-main\").load(\"pub/api-singleton.rst?singleton=\" + encodeURIComponent(singleton), null, function(response,status) {\r\n        document.getElementById(\"api-main\").innerHTML = response;\r\n      });\r\n    }\r\n    \r\n    rsb.api.loadAction = function(action) {\r\n      $(\"#api-main\").load(\"pub/api-action.rst?action=\" + encodeURIComponent(action));\r\n    }\r\n\r\n    rsb.api.loadEvent = function(event) {\r\n      $(\"#api-main\").load(\"pub/api-event.rst?event=\" + encodeURIComponent(event));\r\n    }\r\n\r\n    $(document).ready(function(){\r\n      rsb.triggerClickBaseHash(\"#api-toc-container\");\r\n      $(\"#api-toc-container li a\").on(\"click\",function(e){\r\n        $(\"#api-toc-container li\").removeClass(\"selected\");\r\n        $(this).parent(\"li\").addClass(\"selected\");\r\n      });\r\n    });\r\n  </script>\r\n\r\n  <div id=\"api-main\" class=\"col-sm-9\">\r\n    <h3 class=\"title\">REST API</h3>\r\n    \r\n    <p class=\"lead\">\r\n      The resources in this API use JSON-formatted OData as the default REST protocol for accessing data. Other Web service formats are supported, including OData (Atom), SOAP, HTML, and CSV. \r\n    </p>\r\n    \r\n    <h4>Resources</h4>\r\n    \r\n    <p>\r\n      Resources are endpoints that are typically a collection of items.  Resources can be accessed using the following HTTP methods:\r\n    </p>\r\n    \r\n    <div class=\"panel panel-info\" style=\"border-color: gainsboro;\">\r\n      <div class=\"panel-heading\" style=\"color: #333;background-color: gainsboro;border-color: gainsboro;\">\r\n        <h3 class=\"panel-title\">GET</h3>\r\n      </div>\r\n      <div class=\"panel-body\">\r\n        An HTTP GET request can be used to retrieve data from the specified resource. If the resource is a collection of objects, the GET request can be used to retrieve a specific object or the entire collection of objects from the server.\r\n      </div>\r\n    </div>\r\n\r\n    <div class=\"panel panel-success\">\r\n      <div class=\"panel-heading\">\r\n        <h3 class=\"panel-title\">POST</h3>\r\n      </div>\r\n      <div class=\"panel-body\">\r\n        An HTTP POST request can be used to create a new object in the resource. The request must contain information about the entity being created. This method is not available for resources that are not a collection of objects.\r\n      </div>\r\n    </div>\r\n\r\n    <div class=\"panel panel-info\">\r\n      <div class=\"panel-heading\">\r\n        <h3 class=\"panel-title\">PUT</h3>\r\n      </div>\r\n      <div class=\"panel-body\">\r\n        An HTTP PUT request can be used to update a resource.  \r\n      </div>\r\n    </div>\r\n    \r\n    <div class=\"panel panel-danger\">\r\n      <div class=\"panel-heading\">\r\n        <h3 class=\"panel-title\">DELETE</h3>\r\n      </div>\r\n      <div class=\"panel-body\">\r\n        An HTTP DELETE request can be used to delete a resource.  This method is not available for resources that are not a collection of objects.\r\n      </div>\r\n    </div>\r\n    \r\n    <h4>Actions</h4>\r\n    \r\n    <p>\r\n      Actions can be used to extend the set of operations on resources or can be used to execute unrelated actions on the server.  \r\n    </p>\r\n    \r\n    <h4>Typical Server Responses</h4>\r\n    <table class=\"table xxs-table api-table\">\r\n      <tr>\r\n        <td>200 OK</td>\r\n        <td>The request was processed by the server without error.</td>\r\n      </tr>\r\n      <tr>\r\n        <td>201 Created</td>\r\n        <td>The request was successful and the specified resource was created by the server.</td>\r\n      </tr>\r\n      <tr>\r\n        <td>204 No Content</td>\r\n        <td>A request returns this status if the requested resource has a null value or the service applies a return=minimal preference.</td>\r\n      </tr>\r\n      <tr>\r\n        <td>400 Bad Request</td>\r\n        <td>The request was not understood or was missing required parameters.</td>\r\n      </tr>\r\n      <tr>\r\n        <td>401 Unauthorized</td>\r\n        <td>The user was not authenticated or authorized to access this resource.</td>\r\n      </tr>\r\n      <tr>\r\n        <td>403 Forbidden</td>\r\n        <td>Access is denied to this resource.</td>\r\n      </tr>\r\n      <tr>\r\n        <td>404 Not Found</td>\r\n        <td>This response indicates the resource does not exist.</td>\r\n      </tr>\r\n      <tr>\r\n        <td>405 Method Not Allowed</td>\r\n        <td>The HTTP method specified is not allowed to this resource.</td>\r\n      </tr>\r\n      <tr>\r\n        <td>501 Not Implemented</td>\r\n        <td>The user was not authenticated or authorized to access this resource.</td>\r\n      </tr>\r\n    </table>\r\n    \r\n    <h4>Authentication</h4>\r\n    \r\n    <p>\r\n      Authtokens are unique identifiers that authenticate authorized users to call an API. To use an authtoken, log in as an administrator and then click User Management. In this section, you can manage users' permissions and authtokens. You can also restrict access of APIs to specific IP addresses.\r\n    </p>  \r\n\r\n    <p>\r\n      To call the API, you can specify the authtoken a number of ways.  \r\n      \r\n      <div class=\"list-group\">\r\n        <div class=\"list-group-item\">\r\n          <h5 class=\"list-group-item-heading\">Basic Authentication</h5>\r\n          <p class=\"list-group-item-text\">The user's authtoken should be used as the password when using Basic Authentication.</p>\r\n        </div>\r\n        <div class=\"list-group-item\">\r\n          <h5 class=\"list-group-item-heading\">HTTP Header</h5>\r\n          <p class=\"list-group-item-text\">Add the HTTP header \"x-cdata-authtoken\" with the desired authtoken as part of the HTTP request.</p>\r\n        </div>\r\n        <div class=\"list-group-item\">\r\n          <h5 class=\"list-group-item-heading\">Query String Parameter</h5>\r\n          <p class=\"list-group-item-text\">Specify the authtoken as \"@authtoken\" as part of HTTP form-post data or a query parameter.</p>\r\n        </div>\r\n      </div>\r\n    </p>  \r\n    ", false, false), ctxi);
// The included page is written inside #api-main, after the Authentication section and before the
// closing tags.
IncludeHandler.ExecuteIncluded(new IncludeHandler("includes/api-format.rst", null, I()), ctxi);
// Closes #api-main and the row opened by the first write.
PrintElement.WriteOutput(new PrintElement("\r\n    \r\n  </div>\r\n</div>\r\n", false, false), ctxi);
}
}

/// <summary>
/// IKeywordResolver member: this page is its own root keyword.
/// </summary>
public HelpPageBase GetRootKeyWord() {return this;
}
/// <summary>
/// Runs this page by handing it and the caller's context to HelpPageBase.ApplyContext.
/// </summary>
public void ExecRSB(ScriptContext ctxi) {HelpPageBase.ApplyContext(this, ctxi); }
/// <summary>
/// Per-item callback for the action pass; items whose script does not end in ".rsb" produce no
/// output.
/// </summary>
private static void WriteActionLink(ScriptContext ctxi_1) {
if (IfStatement.Evaluate(new IfStatement(null, null, "notnull", null, "'[script | endswith('.rsb') | tolower]' == 'true'", null), ctxi_1)) {
if (IfStatement.Evaluate(new IfStatement(null, null, "notnull", null, "'[tmp.found]' == 'false'", null), ctxi_1)) {
SetTag.Execute(new SetTag(null, "tmp.found", "true", null, null), ctxi_1);
PrintElement.WriteOutput(new PrintElement("\r\n          <h4 id=\"api-actions-title\" class=\"title\">\r\n            Actions\r\n          </h4>\r\n          <ul id=\"api-actions\" class=\"api-list list-unstyled\">", false, false), ctxi_1);
}
// The action is addressed by its name, HTML-encoded for both the anchor and the loadAction
// argument.
PrintElement.WriteOutput(new PrintElement("\r\n        <li><a href='#[name | htmlencode]' onclick='rsb.api.loadAction(\"[name | htmlencode]\");'>/api.torratia/[name | htmlencode]</a></li>", false, false), ctxi_1);
}
}
/// <summary>
/// Events are .rse scripts, linked by file name under /api/ rather than /api.torratia/.
/// </summary>
private static void WriteEventLink(ScriptContext ctxi_1) {
if (IfStatement.Evaluate(new IfStatement(null, null, "notnull", null, "'[script | endswith('.rse') | tolower]' == 'true'", null), ctxi_1)) {
// Uses the same first-match rule on tmp.found as the other passes, so the Events heading appears
// once.
if (IfStatement.Evaluate(new IfStatement(null, null, "notnull", null, "'[tmp.found]' == 'false'", null), ctxi_1)) {
SetTag.Execute(new SetTag(null, "tmp.found", "true", null, null), ctxi_1);
PrintElement.WriteOutput(new PrintElement("\r\n          <h4 id=\"api-events-title\" class=\"title\">\r\n            Events\r\n          </h4>\r\n          <ul id=\"api-events\" class=\"api-list list-unstyled\">", false, false), ctxi_1);
}
PrintElement.WriteOutput(new PrintElement("\r\n        <li><a href='#[script | filename | htmlencode]' onclick='rsb.api.loadEvent(\"[script | filename | htmlencode]\");'>/api/[script | filename | htmlencode]</a></li>", false, false), ctxi_1);
}
}
/// <summary>
/// Runs for each rsbGetInfo result of one resource script and writes a link only for the "summary"
/// entry, so other info entries add nothing.
/// </summary>
private static void WriteResourceLink(ScriptContext ctxi_2) {
if (IfStatement.Evaluate(new IfStatement(null, "info:type", "equals", "summary", null, null), ctxi_2)) {
// A summary whose properties contain "singleton" links to loadSingleton; any other summary links
// to loadResource under the same list.name.
if (IfStatement.Evaluate(new IfStatement(null, null, "notnull", null, "[info:properties | contains('singleton')] == true", null), ctxi_2)) PrintElement.WriteOutput(new PrintElement("\r\n              <li><a href='#[list.name | htmlencode]' onclick='rsb.api.loadSingleton(\"[list.name | htmlencode]\");'>/api.torratia/[list.name | htmlencode]</a></li>", false, false), ctxi_2);
else PrintElement.WriteOutput(new PrintElement("\r\n                <li><a href='#[list.name | htmlencode]' onclick='rsb.api.loadResource(\"[list.name | htmlencode]\");'>/api.torratia/[list.name | htmlencode]</a></li>", false, false), ctxi_2);
}
}

	/// <summary>
	/// Casts both arguments to string through object before File.Move, so passing anything other
	/// than a string throws InvalidCastException; key1 and key2 take no part in the move.
	/// </summary>
	internal static void MoveFile<T0, T1>(T0 source, T1 destination, int key1, int key2) where T0 : class where T1 : class
	{
		System.IO.File.Move((string)(object)source, (string)(object)destination);
	}
}
}
