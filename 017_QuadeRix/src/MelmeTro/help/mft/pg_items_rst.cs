/*
 * Renders a fixed HTML help page about items in RSBScript. The page covers the default item, how
 * items are created by setting attributes, square-bracket evaluation of item.attribute references,
 * and built-in items such as _input, _outX, _request, _response, _httpheaders, _cookies and
 * _session. Exec may first add an X-Frame-Options header to a response obtained through
 * ContextFactory. It then writes one constant markup block and two marker strings to the given
 * ScriptContext through PrintElement.WriteOutput. The text written is the same on every call; only
 * whether the header is set depends on the context. GetRootKeyWord and ExecRSB let the same object
 * serve as an IKeywordResolver.
 */
namespace MelmeTro.help.mft
{
    using System;
    using System.Resources;
    using System.Web;
    using System.IO.Compression;
    using System.Xml.Serialization;
    using QuadeRix;

    /// <summary>
    /// A help page that is also its own keyword resolver. It declares no fields, so any state it
    /// uses comes from HelpPageBase or from the ScriptContext passed to each call.
    /// </summary>
    internal sealed class pg_items_rst: HelpPageBase,IKeywordResolver
    {
        /// <summary>
        /// The constructor does nothing itself. It forwards three null arguments and the string "*"
        /// to the HelpPageBase constructor, which decides what they mean.
        /// </summary>
        public pg_items_rst() : base(null, null, null, "*")
        {
        }
        
        /// <summary>
        /// Writes the page in a fixed order: the optional response header first, then the body
        /// block, then the two marker strings. For example, if the wrapper is non-null and Depth()
        /// returns 1, frch is false and the header is set. If Depth() returns 2, or the wrapper is
        /// null, frch is true, the header step is skipped, and the same body is still written.
        /// </summary>
        protected internal override void Exec(ScriptContext ctxi)
        {
                          
            // rsp can be null, and the code never dereferences it when it is. The frch test below
            // checks for null before the header code runs.
            IFileAccessor rsp = ContextFactory.CreateWrapper();
            // The header is skipped when there is no current context or when ctxi.Format.Validity.Depth()
            // exceeds 1, so the page can still render without one, for example as nested or
            // non-HTTP output.
            bool frch= rsp == null || ctxi.Format.Validity.Depth() > 1;            
            // The header step comes before the first WriteOutput call, so the header is added
            // before any body text this method produces.
            if (!frch)
            {
                // A response writer is only requested on this branch, where rsp is known to be
                // non-null and the depth check has passed.
                IDirectoryWriter hrid = rsp.CreateResponse();
                // SAMEORIGIN tells browsers to display this page inside a frame only when the
                // framing page has the same origin.
                hrid.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
   
// The whole body is one constant string joined from literals with +, written in a single call. The
// stylesheet and script paths such as ../lib/tree.css and ../../ui/common/css/help.css are
// relative. They resolve against the URL this page is served from, so serving it at a different
// directory depth breaks styling and scripts. The pg_RSBset.rst and pg_RSBcall.rst links are
// relative to the same directory. In the C# source, "\\[" produces a backslash followed by a
// bracket in the output, and "&lt;" shows the literal angle brackets of the sample tags. The mixed
// "\r\n" and "\r\r\n" endings are written exactly as they appear.
PrintElement.WriteOutput(new PrintElement(
"\r\n" +
"\r\n" +
"<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n" +
"<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n" +
"<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n" +
"<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n" +
"\r\n" +
"<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n" +
"  <tr id=\"whcontent\"> \r\n" +
"        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n" +
"      <div id='whsizer' style='width:280px;'>\r\n" +
"            \r\n" +
"      </div>\r\n" +
"    </td>\r\n" +
"        \r\n" +
"    <td > \r\n" +
"      <div id=whiframe>        \r\n" +
"                <div id=\"wrapper\">\r\n" +
"          <div id=\"content\">\r\n" +
"            <h1>Items in RSBScript</h1>\r\n" +
"\r\n\r\n\r\n\r\r\n" +
"<p>Feeds are composed of items, but in RSBScript items themselves are used for much more than the individual parts of a feed. They are also used to represent inputs to operations. \r\n" +
"\r\n\r\r\n" +
"<h2>Default Item</h2>\r\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>In RSBScript there is always an implicit, unnamed item on an internal stack of items, the default item.\r\n" +
"In the following two cases, the default item is commonly used to make scripts shorter and easier to write:\r\n" +
"<ul><li>Calling operations: The default item is the item passed by default to the operation called by your script if no other item is specified. This means that you can use <a href=\"pg_RSBset.rst\">rsb:set</a> to write attributes to the default unnamed item and those attributes will be passed as input to the next operation called in the script. This is one way to provide an operation's required parameters. </li><li>Processing the current item in the feed: If you do not specify a variable name for the result of an operation, then inside the <a href=\"pg_RSBcall.rst\">rsb:call</a> block that invokes the operation, the default item will refer to the current item produced by the operation. </li></ul>\r\n" +
"Manipulate the default item by simply omitting the item attribute of an RSBScript keyword:\r\n" +
"<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"path\"</span> <span class=\"na\">value=</span><span class=\"s\">\".\"</span> <span class=\"nt\">/></span>\r\n" +
"</pre></div></pre>\r\n" +
"\r\r\n" +
"<h2>Declare Items</h2>\r\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>In RSBScript items are created, named, and given attribute values through the <a href=\"pg_RSBset.rst\">rsb:set</a> keyword:\r\n" +
"<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> <span class=\"na\">item=</span><span class=\"rsbattr\">\"input\"</span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"mask\"</span> <span class=\"na\">value=</span><span class=\"s\">\"*.txt\"</span> <span class=\"nt\">/></span>\r\n" +
"</pre></div></pre>\r\n" +
"The line above sets the \"mask\" attribute to the value \"*.txt\" on the item named \"input\". In this case, the input item is like a variable in RSBScript. </p>\r\r\n" +
"\r\r\n" +
"<p>However, an item named \"input\" is never declared. Instead, the item is created the first time you try to set an attribute on it. In the example above, if the input item did not already exist, it would be created and the mask attribute would be set on it.\r\n" +
"\r\n\r\r\n" +
"<h2>Select Attribute Values</h2>\r\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>To reference an attribute, use the syntax <i>item.attribute</i> (e.g., \"input.mask\"). To query an attribute value, surround the attribute name in square brackets (\\[\\]). This instructs the interpreter that you want to evaluate the string instead of interpreting it as a string literal. </p>\r\r\n" +
"\r\r\n" +
"<p>For example, consider the following code snippet:\r\n" +
"<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> <span class=\"na\">item=</span><span class=\"rsbattr\">\"item1\"</span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"attr1\"</span> <span class=\"na\">value=</span><span class=\"s\">\"value1\"</span><span class=\"nt\">/></span>\r\n" +
"<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> <span class=\"na\">item=</span><span class=\"rsbattr\">\"item1\"</span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"attr2\"</span> <span class=\"na\">value=</span><span class=\"s\">\"item1.attr1\"</span><span class=\"nt\">/></span>\r\n" +
"<span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> <span class=\"na\">item=</span><span class=\"rsbattr\">\"item1\"</span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"attr3\"</span> <span class=\"na\">value=</span><span class=\"s\">\"<span class=\"rsbbrace\">\\[</span><span class=\"rsbattrf\">item1.attr1</span><span class=\"rsbform\"></span><span class=\"rsbbrace\">]</span>\"</span><span class=\"nt\">/></span>\r\n" +
"</pre></div></pre></p>\r\r\n" +
"\r\r\n" +
"<p>The results are the following:\r\n" +
"<ul><li>item1.attr1 gets assigned the literal string value \"value1\".</li><li>item1.attr2 gets assigned the literal string value \"item1.attr1\".</li><li>item1.attr3 gets assigned the value \"value1\", because the string \"\\[item1.attr1\\]\" gets evaluated at run time as the attr1 attribute of item1.</li></ul>\r\n" +
"\r\n" +
"Note that you can use a backslash to escape square brackets in string literals. </p>\r\r\n" +
"\r\r\n" +
"<p> \r\n" +
"\r\r\n" +
"<h2>Named Items</h2>\r\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>In addition to items declared within the script, several built-in items are available in the scope of a script. \r\n" +
"Built-in, or special, items are available in RSBScript that provide an interface for accessing parts of HTTP requests, responses, and more. These special items are useful for mapping inputs in HTTP requests to operation inputs. </p>\r\r\n" +
"\r\r\n" +
"<p>The following sections detail the special items.\r\n" +
"\r\n\r\r\n" +
"<h2>Script Inputs (_input)</h2>\r\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p> The input for a script can be read from the _input item. \r\n" +
"The _input item contains variables found in the URL query string and the POST data when the script is executed. If a variable of the same name exists in the POST data, it overrides the value from the query string. </p>\r\r\n" +
"\r\r\n" +
"<p>When you read values from the default item in a script, you are reading values from _input; likewise, attributes that you write to the default item are passed as parameters to operations along with the input to the script. Only the variables defined in the info block or in the script will be available in the _input item.</p>\r\r\n" +
"\r\r\n" +
"<p></p>\r\r\n" +
"\r\r\n" +
"<p>Note that inside an <a href=\"pg_RSBcall.rst\">rsb:call</a> block _input is no longer the default item and you must reference it by name  if you need access to it. \r\n" +
"\r\r\n" +
"<h2>Script Outputs (_out\\[n\\])</h2>\r\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>The current item in the feed produced by the <a href=\"pg_RSBcall.rst\">rsb:call</a> keyword can be accessed through the default item or a named special item, \"_outX\", where X is the level of nesting of <a href=\"pg_RSBcall.rst\">rsb:call</a>  keywords. For example, if you are inside a single <a href=\"pg_RSBcall.rst\">rsb:call</a>  keyword, the item's name will be \"_out1\". If you are inside three levels of nested <a href=\"pg_RSBcall.rst\">rsb:call</a>  keywords, then it will be _out3.\r\n" +
"\r\n\r\n\r\r\n" +
"<h2>HTTP Request (_request)</h2>\r\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>You can access variables passed into the URL query string, POSTed to the script, and other variables as collections of attributes in the _request item.\r\n" +
"To access a specific collection of attributes, use the name of the collection as the prefix to the attribute you want to read. \r\n" +
"For example, \\[_request.qstring:name\\] reads the value of the variable \"name\" in the query string and \\[_request.form:name\\] reads the value of the variable \"name\" in the form data. \r\n" +
"<p /><center><table class='table'><tr style='display: none;'><td /><td /></tr><tr><td style=\"white-space:nowrap\">q\\[uery\\]string:* </td><td>Access the values of query string parameters.  </td></tr><tr><td style=\"white-space:nowrap\">form:*</td><td>Access the values of variables in the form data. </td></tr><tr><td style=\"white-space:nowrap\">server:*</td><td>Access the values of server variables.</td></tr><tr><td style=\"white-space:nowrap\">body:*</td><td>Access the raw contents (body) of the request.</td></tr><tr><td style=\"white-space:nowrap\">auth:*</td><td>Access authentication information about the user. Determine whether the user is authenticated with \\[_request.auth:isauthenticated\\].</td></tr><tr><td style=\"white-space:nowrap\">other:*</td><td>Access other information about the request. Retrieve the application path with \\[_request.other:applicationpath\\].</td></tr></table></center><p /></p>\r\r\n" +
"\r\r\n" +
"<p>\r\r\n" +
"<h2>HTTP Response (_response)</h2>\r\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>The response item allows the script writer to write directly to the HTTP response. You can set the attributes listed below in the response item. \r\n" +
"<p /><center><table class='table'><tr style='display: none;'><td /><td /></tr><tr><td style=\"white-space:nowrap\">cookie:*</td><td> Set cookies in the response. The name of the attribute is the name of the cookie prefixed by \"cookie:\" and the value of the attribute is the cookie value.</td></tr><tr><td style=\"white-space:nowrap\">writefile</td><td> Write the content of the specified path to the response. </td></tr><tr><td style=\"white-space:nowrap\">redirect</td><td> Send the redirect header to the client browser. This can be used to redirect the browser to another URL.</td></tr><tr><td style=\"white-space:nowrap\">statuscode</td><td> Set the HTTP status code of the response.</td></tr><tr><td style=\"white-space:nowrap\">statusdescription</td><td> Set the HTTP status description of the response.</td></tr></table></center><p />\r\n" +
"\r\r\n" +
"<h2>HTTP Headers (_httpheaders)</h2>\r\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>The _httpheaders item provides easy access to HTTP headers in scripts and templates. You can read the HTTP request headers by reading from this item. Write to the outgoing response headers by writing to this item. For example, you can set the content type with a line like the following:\r\n" +
"<p /><pre><div class=\"source\"><pre><span class=\"nt\">&lt;<span class=\"rsbkey\">rsb:set</span></span> <span class=\"na\">item=</span><span class=\"rsbattr\">\"_httpheaders\"</span> <span class=\"na\">attr=</span><span class=\"rsbattr\">\"content-type\"</span> <span class=\"na\">value=</span><span class=\"s\">\"application/xml\"</span><span class=\"nt\">/></span>\r\n" +
"</pre></div></pre>\r\n" +
"\r\n\r\r\n" +
"<h2>HTTP Cookies (_cookies)</h2>\r\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>You can use the _cookies item to retrieve cookies in the request and set cookies in the response. A cookie with multiple key/value pairs is represented as a collection of attributes that correspond to the key/value pairs of the cookie. The name of the cookie prefixes each attribute of the collection.\r\n" +
"\r\n\r\r\n" +
"<h2>ASP.NET Session (_session)</h2>\r\r\n" +
"</p>\r\r\n" +
"\r\r\n" +
"<p>ASP.NET session variables are available in RSBScript through the _session item. Any object stored in the session can be accessed as attributes of this item. The attribute name represents the key used to store the object in the session.\r\n" +
"</p>\r\r\n" +
"\r\n\r\n\r\n" +
"              </p>\r\n" +
"              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n" +
"            </div>\r\n" +
"          </div>\r\n" +
"                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n" +
"      </div>\r\n" +
"    </td>\r\n" +
"  </tr></table>\r\n" +
"\r\n" +
"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n" +
"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n" +
"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n" +
"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n" +
"<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n" +
"  \r\n" +
"\r\n\r\n\r\n\r\n", false, false), ctxi);
// These two markers are written by separate calls after the main block. They therefore land after
// the closing script tags, in this order, with nothing between them.
PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
// The closing marker follows its opening one directly, so the section they mark off is empty in
// this page's output.
PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
   }
        
        /// <summary>
        /// IKeywordResolver member. It returns the page instance itself, so callers that look up a
        /// root keyword get this same object and its Exec behaviour.
        /// </summary>
        public HelpPageBase GetRootKeyWord()
        {
            // No new object is created; every call returns this instance.
            return this;
        }
        
        /// <summary>
        /// IKeywordResolver entry point. It does not call Exec directly but passes the page and the
        /// context to the shared static helper on HelpPageBase.
        /// </summary>
        public void ExecRSB(ScriptContext ctxi)
        {
            // Both this instance and the caller's ScriptContext are passed on unchanged. Whatever
            // ApplyContext does with them, including any call to Exec, follows HelpPageBase's
            // rules rather than this class's.
            HelpPageBase.ApplyContext(this, ctxi);
        }
    }
}
