/*
 * Renders a help page for the API service discovery endpoint into the given ScriptContext. Exec
 * may first set a framing header on the response. It then runs a config include and a page-URL
 * include and sets the page.url tag to the endpoint path. Next it writes a fixed HTML block of
 * request and response examples and finishes with a formatting include. GetRootKeyWord returns
 * this instance, and ExecRSB hands it to HelpPageBase.ApplyContext.
 */
using System.IO;
using QuadeRix;

namespace MelmeTro.pub
{
  internal sealed class api_service_rst : HelpPageBase, IKeywordResolver
  {
		/// <summary>Inserts a text into a builder at an offset; the last two arguments are not used.</summary>
		internal static System.Text.StringBuilder InsertText<T0, T1>(T1 builder, int offset, T0 text, int key1, int key2) where T0 : class where T1 : class
		{
			// Both casts go through object, so a builder that is not a StringBuilder, or a text
			// that is not a string, throws InvalidCastException. An offset below zero or past the
			// builder's length throws ArgumentOutOfRangeException. The same builder instance is
			// returned after the insert.
			return ((System.Text.StringBuilder)(object)builder).Insert(offset, (string)(object)text);
		}

    public api_service_rst() : base(null, 
                 null, 
                 null, 
                 "*") {}

    protected internal override void
          Exec(ScriptContext ctxi)
    {
      IFileAccessor header;
      bool defHeader;

      header = ContextFactory.CreateWrapper();
      // The header is set only when a current context exists and Validity.Depth() is at most 1; otherwise
      // the page renders without touching the response.
      defHeader = header != null &&
                  ctxi.Format.Validity.Depth() <= 1;

      if (defHeader)
      {
        // The response is obtained and its header is set before any include runs or any output is
        // written.
        IDirectoryWriter http = header.CreateResponse();
        // SAMEORIGIN lets only pages from the same origin embed this page in a frame.
        http.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }
      // Both includes run before page.url is assigned below, so the tag holds the endpoint path
      // when the HTML block is written.
      IncludeHandler.ExecuteIncluded(new IncludeHandler("~/includes/config.rst", null, 
         I()), ctxi);
      IncludeHandler.ExecuteIncluded(new IncludeHandler("~/includes/pageurl.rst", null, 
         I()), ctxi);

      /* Path for API service endpoints on the server */
      SetTag.Execute(new SetTag(null, "page.url", 
         "[page.puburl]api.torratia", null, null),
         ctxi);
      // The text uses the [page.url] placeholder and a lower-cased [app.companyshort]. JSON array
      // brackets carry a preceding backslash, while placeholder brackets do not. The ex-curl and
      // ex-javascript blocks match the CURL and JavaScript menu entries.
      PrintElement.WriteOutput(new PrintElement(
"\r\n\r\n <h3 class=\"title\">/api.torratia</h3>\r\n" +
"  \r\n" +
"  <p id=\"api-desc\">The service discovery endpoint. This URL will list all the available resources and actions for the API. Resources are defined as EntitySet items and actions are defined as FunctionImport items.</p>\r\n" +
"  \r\n" +
"  <h4>HTTP GET (<small>[page.url]</small>)</h4>\r\n" +
"\r\n" +
"  <div class=\"btn-group pull-right\">\r\n" +
"    <button type=\"button\" class=\"btn btn-default dropdown-toggle format-btn\" data-toggle=\"dropdown\">\r\n" +
"      JavaScript <span class=\"caret\"></span>\r\n" +
"    </button>\r\n" +
"    <ul class=\"dropdown-menu\" role=\"menu\">\r\n" +
"      <li><a href=\"#\" onclick=\"rsb.getJavascript();\">JavaScript</a></li>\r\n" +
"      <li><a href=\"#\" onclick=\"rsb.getCURL();\">CURL</a></li>\r\n" +
"    </ul>\r\n" +
"  </div>\r\n" +
"  \r\n" +
"  <h4>Example</h4>\r\n" +
"  <div class=\"ex-curl\">\r\n" +
"    <h5>Request:</h5>\r\n" +
"    <kbd>curl --header \"x-[app.companyshort | tolower]-authtoken: MY_AUTH_TOKEN\" \"[page.url]\"</kbd>\r\n" +
"    \r\n" +
"    <h5>Response:</h5>\r\n" +
"    <kbd>\r\n" +
"      {\"@odata.context\":\"[page.url]/$metadata#\",\"value\":\\[{\"name\":\"Table1\",\"kind\":\"EntitySet\",\"url\":\"Table1\"},{\"name\":\"Table2\",\"kind\":\"EntitySet\",\"url\":\"Table2\"},{\"name\":\"Action1\",\"kind\":\"FunctionImport\",\"url\":\"Action1\"}\\]}\r\n" +
"    </kbd>\r\n" +
"  </div>\r\n" +
"  \r\n" +
"  <div class=\"ex-javascript\">\r\n" +
"    <h5>Request:</h5>\r\n" +
"<pre><code class=\"javascript\">$.get(\"[page.url]\", { \"@authtoken\": \"MY_AUTH_TOKEN\" }, function(data) {\r\n" +
"$(\"#result\").html(JSON.stringify(data));\r\n" +
"});</code></pre>\r\n" +
"    \r\n" +
"    <h5>Response:</h5>\r\n" +
"<pre><code class=\"javascript\">{ \r\n" +
"  \"@odata.context\":\"[page.url]/$metadata#\",\r\n" +
"  \"value\":\\[\r\n" +
"    {\"name\":\"Table1\",\"kind\":\"EntitySet\",\"url\":\"Table1\"},\r\n" +
"    {\"name\":\"Table2\",\"kind\":\"EntitySet\",\"url\":\"Table2\"},\r\n" +
"    {\"name\":\"Action1\",\"kind\":\"FunctionImport\",\"url\":\"Action1\"}\r\n" +
"  \\]\r\n" +
"}</code></pre>\r\n" +
"  </div>\r\n" +
"  ", 
         false, false), ctxi);

      // The format include runs last, after the example block.
      IncludeHandler.ExecuteIncluded(new IncludeHandler("~/includes/api-format.rst",
              null, 
              I()), ctxi);

    }

    public HelpPageBase GetRootKeyWord()
    {
      return this;
    }

    public void ExecRSB(ScriptContext ctxi)
    {
      HelpPageBase.ApplyContext(this, ctxi);
    }
  }
}
