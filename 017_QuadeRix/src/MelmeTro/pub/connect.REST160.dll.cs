/*
 * Renders three template pages as HTML. The first is an API help page that shows a fixed Swagger
 * 2.0 document as sample output for a GET request; the other two are port settings forms that send
 * a PUT to api/ports.rsd. Each page's Exec may first set an X-Frame-Options header, then writes
 * literal markup whose bracketed tokens, such as [page.url], the template engine fills in. The
 * help page captures its JSON into a buffer, stores the text in page.response and prints it in
 * both examples. The settings form fills its certificate list by calling a certificates script and
 * rendering one option per returned item through a cached static callback.
 */
namespace MelmeTro.pub
{
	/// <summary>
	/// Help page for the API metadata endpoint. GetRootKeyWord and ExecRSB let it act as a keyword
	/// that is run against a script context.
	/// </summary>
	internal sealed class api_swagger_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
	{
		public api_swagger_rst() : base(null, null, null, "*")
		{
		}
		protected internal override void Exec(QuadeRix.ScriptContext ctxi)
		{
			QuadeRix.IFileAccessor fileAccessor = QuadeRix.ContextFactory.CreateWrapper();
			// SAMEORIGIN tells browsers not to show the page inside a frame from another origin.
			// The header is set only when an accessor exists and Depth() is at most 1, so a call
			// at depth 2 or more writes no header.
			if (fileAccessor != null && ctxi.Format.Validity.Depth() <= 1)
			{
				QuadeRix.IDirectoryWriter response = fileAccessor.CreateResponse();
				response.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}
			// These two includes run before page.url is built. page.puburl is read on that line
			// but is not set in this file, so it must already be in the context or come from these
			// includes.
			QuadeRix.IncludeHandler.ExecuteIncluded(new QuadeRix.IncludeHandler("~/includes/config.rst", null, I()), ctxi);
			QuadeRix.IncludeHandler.ExecuteIncluded(new QuadeRix.IncludeHandler("~/includes/pageurl.rst", null, I()), ctxi);
			// The value is a [page.puburl] token followed by the endpoint path. The heading and
			// both examples below print page.url.
			QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "page.url", "[page.puburl]api.torratia/$swagger", null, null), ctxi);
			// Writes the heading and a format picker whose two entries call rsb.getJavascript and
			// rsb.getCURL in the browser.
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"

 <h3 class=""title"">/api.torratia/$swagger</h3>
  
  <p id=""api-desc"">The Swagger endpoint for the API. This URL will list all the metadata for the available resources and actions for the API in Swagger format.  The Swagger response provides documentation for inputs and outputs, response types, and authentication mechanisms for each resource of the API.</p>
  
  <h4>HTTP GET (<small>[page.url]</small>)</h4>
    
  <div class=""btn-group pull-right"">
    <button type=""button"" class=""btn btn-default dropdown-toggle format-btn"" data-toggle=""dropdown"">
      JavaScript <span class=""caret""></span>
    </button>
    <ul class=""dropdown-menu"" role=""menu"">
      <li><a href=""#"" onclick=""rsb.getJavascript();"">JavaScript</a></li>
      <li><a href=""#"" onclick=""rsb.getCURL();"">CURL</a></li>
    </ul>
  </div>
", false, false), ctxi);
			{
				// Output is sent to this buffer for the length of the try block, so the JSON below
				// is captured as text and does not reach the page directly.
				var buffer = new QuadeRix.StreamBuffer();
				// The current output target is saved so the finally block can restore it. Without
				// that, all later markup would keep going into the buffer.
				var previousOutput = ctxi.GetConfigField();
				try
				{
				ctxi.SetConfigField(buffer);
				// JSON array brackets are written as \[ and \], which sets them apart from the
				// [name] tokens used elsewhere in the page.
				QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"{
  ""swagger"": ""2.0"",
  ""info"": {
    ""title"": ""API definitions"",
    ""version"": ""1.0.0""
  },
  ""host"": ""localhost:8001"",
  ""schemes"": \[""http""\],
  ""basePath"": ""/api.torratia"",
  ""consumes"": \[""application/json""\],
  ""produces"": \[""application/json""\],
  ""paths"": {
    ""/logs('{Id}')"": {
      ""get"": {
        ""summary"": ""Get entity from logs by key"",
        ""description"": ""Returns the entity with the key from logs"",
        ""tags"": \[""logs""\],
        ""parameters"": \[{
            ""name"": ""Id"",
            ""in"": ""path"",
            ""description"": ""The key Id"",
            ""type"": ""string""
          }\],
        ""responses"": {
          ""200"": {
            ""description"": ""EntitySet logs"",
            ""schema"": {""$ref"": ""#/definitions/logs""}
          },
          ""default"": {
            ""description"": ""Unexpected error"",
            ""schema"": {""$ref"": ""#/definitions/_Error""}
          }
        }
      }
    }
  },
  ""definitions"": {
    ""logs"": {
      ""properties"": {
        ""Id"": {""type"": ""string""},
        ""Message"": {""type"": ""string""}
      }
    },
    ""_Error"": {
      ""properties"": {""error"": {""$ref"": ""#/definitions/_InError""}}
    },
    ""_InError"": {
      ""properties"": {
        ""code"": {""type"": ""string""},
        ""message"": {""type"": ""string""}
      }
    }
  }
}", false, false), ctxi);
				
				// The buffered bytes are decoded as UTF-8 and stored in page.response, which the
				// closing markup prints twice, once per example.
				string responseText = QuadeRix.FileUtils.BytesToUtf8(buffer.ToArray());
				QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "page.response", responseText, null, null), ctxi);
				} finally
				{
				// Runs even if writing or decoding throws, so the context's earlier output target
				// is always put back.
				ctxi.SetConfigField(previousOutput);
				}
			}
			// Both examples reuse page.url and page.response from above. The auth header name is
			// built from app.companyshort passed through tolower.
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
  
  <h4>Example</h4>
  <div class=""ex-curl"">
    <h5>Request:</h5>
    <kbd>curl --header ""x-[app.companyshort | tolower]-authtoken: MY_AUTH_TOKEN"" ""[page.url]""</kbd>

    <h5>Response:</h5>
    <kbd>
      [page.response]
    </kbd>
  </div>
  
  <div class=""ex-javascript"">
    <h5>Request:</h5>
<pre><code class=""javascript"">$.get(""[page.url]"", { ""@authtoken"": ""MY_AUTH_TOKEN"" }, function(data) {
$(""#result"").html(data);
});</code></pre>
    
    <h5>Response:</h5>
<pre><code class=""javascript"">[page.response]</code></pre>
  </div>", false, false), ctxi);
		}
		/// <summary>
		/// The page is its own root keyword.
		/// </summary>
		public QuadeRix.HelpPageBase GetRootKeyWord()
		{
			var root = this;
			return root;
		}
		public void ExecRSB(QuadeRix.ScriptContext ctxi)
		{
			// Hands this page and the context to HelpPageBase.ApplyContext instead of calling Exec
			// directly.
			QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
		}

		/// <summary>The hyperbolic cosine (COSH); the last two arguments are not used.</summary>
		internal static double ComputeHyperbolicValue(double value, int key1, char key2)
		{
			// For example, a value of 0 gives 1. Cosh is even, so -2 and 2 both give about 3.7622.
			return System.Math.Cosh(value);
		}
	}
}
namespace MelmeTro.includes
{
	/// <summary>
	/// Advanced port settings form. The hidden portid input carries [page.currentportid], so the
	/// PUT to api/ports.rsd names that port.
	/// </summary>
	internal sealed class sellaNexAdvancedForm_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
	{
		public sellaNexAdvancedForm_rst() : base(null, null, null, "*")
		{
		}
		protected internal override void Exec(QuadeRix.ScriptContext ctxi)
		{
			QuadeRix.IFileAccessor fileAccessor = QuadeRix.ContextFactory.CreateWrapper();
			// Same framing guard as the help page: no header is set at a depth above 1.
			if (fileAccessor != null && ctxi.Format.Validity.Depth() <= 1)
			{
				QuadeRix.IDirectoryWriter response = fileAccessor.CreateResponse();
				response.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}
			// [SaveChanges()] is a token call placed in the markup ahead of the Local Folders
			// section.
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<form class=""form-horizontal form-settings sync-changes"" id=""sellaNexAdvanced"" name=""sellaNexAdvanced"" role=""form"" action=""api/ports.rsd"" method=""PUT"" autocomplete=""off"" data-success-message=""Port profile was successfully saved."">

  <div id=""paidMention"">
    <i><small>*These features are not available in the free version. Click <a href=""http://www.vendor.example/order/"" target=""_blank"">here</a> for other licensing options.</small></i>
  </div>

  <input type=""password"" name=""no-password"" class=""rsb-form-nosubmit"" value="""" style=""display:none""/>
  <input type=""hidden"" name=""portid"" id=""advancedPortId"" value=""[page.currentportid]""/>

  <h4 class=""page-header"">Local Folders*</h4>

  [SaveChanges()]
", false, false), ctxi);
			// The folders include runs between the two literal blocks, so its markup lands inside
			// the form, right after the Local Folders heading.
			QuadeRix.IncludeHandler.ExecuteIncluded(new QuadeRix.IncludeHandler("LocalFolders.rst", null, I()), ctxi);
			// Closes the form. The stored extensions value goes through htmlencode before it is
			// placed inside the value attribute.
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"

  <h4 class=""page-header"">Other Settings</h4>

  <div class=""form-group"">
    <label for=""excludedextensions"" class=""col-sm-3 control-label"">Excluded Extensions:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""excludedextensions"" id=""excludedextensions"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Excluded Extensions"" data-content=""The port will not process files that contain these extensions. When specifying multiple extensions, separate them with a comma (Ex: .tmp,.exe,.dll,.lib)."" value=""[port.excludedextensions | htmlencode]""/>
    </div>
  </div>
  
</form>", false, false), ctxi);
		}
		public QuadeRix.HelpPageBase GetRootKeyWord()
		{
			var root = this;
			return root;
		}
		public void ExecRSB(QuadeRix.ScriptContext ctxi)
		{
			QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
		}
	}
}
namespace MelmeTro.includes
{
	/// <summary>
	/// Main port settings form. It has identity, certificate and automation fields, and its
	/// certificate drop-down is filled from a script call.
	/// </summary>
	internal sealed class sellaNexSettingsForm_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
	{
		/// <summary>
		/// Static, so it is shared by every instance. It is created on the first Exec and reused by
		/// later calls.
		/// </summary>
		private static QuadeRix.ItemCallback itemCallback;
		public sellaNexSettingsForm_rst() : base(null, null, null, "*")
		{
		}
		protected internal override void Exec(QuadeRix.ScriptContext ctxi)
		{
			QuadeRix.IFileAccessor fileAccessor = QuadeRix.ContextFactory.CreateWrapper();
			if (fileAccessor != null && ctxi.Format.Validity.Depth() <= 1)
			{
				QuadeRix.IDirectoryWriter response = fileAccessor.CreateResponse();
				response.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}
			// The blank first option is marked selected when port.privatekeypath equals the empty
			// string. The select is left open so the certificate options written next land inside
			// it.
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<form class=""form-horizontal form-settings sync-changes"" id=""sellaNexSettings"" name=""sellaNexSettings"" role=""form"" action=""api/ports.rsd"" method=""PUT"" autocomplete=""off"" data-success-message=""Port profile was saved."">
  
  <input type=""password"" name=""no-password"" class=""rsb-form-nosubmit"" value="""" style=""display:none""/>
  <input type=""hidden"" name=""portid"" id=""settingsPortId"" value=""[page.currentportid]""/>
  
  <h4 class=""page-header"">ARIS Configuration</h4>

  [SaveChanges()]

  <div class=""form-group"">
    <label for=""portid"" class=""col-sm-3 control-label"">Port Id:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control rsb-form-nosubmit"" id=""portid"" placeholder=""Port ID"" value=""[port.portid | htmlencode]"" readonly/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""identity"" class=""col-sm-3 control-label"">Identity:</label>
    <div class=""col-sm-4"">
      <input type=""password"" class=""form-control"" name=""identity"" id=""identity"" placeholder=""Identity"" value=""[port.identity | htmlencode]""/>
    </div>
  </div>
    
  <div class=""form-group"">
    <label for=""reportingentity"" class=""col-sm-3 control-label"">Reporting Entity:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""reportingentity"" id=""reportingentity"" placeholder=""Reporting Entity"" value=""[port.reportingentity | htmlencode]""/>
    </div>
  </div>

  <h4 class=""page-header"">Personal Certificate</h4>

  <div class=""alert alert-dismissible fade in hidden"" id=""privatekeysubject""><button type=""button"" class=""close"" onclick=""$(this).parent().hide();""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>
  
  <div class=""form-group"">
    <label for=""privatekeypath"" class=""col-sm-3 control-label"">Private Certificate:</label>
    <div class=""col-sm-4"">
      <select class=""form-control"" name=""privatekeypath"" id=""privatekeypath"" placeholder=""Private Certificate"" onchange=""javascript:rsb.connect.checkCertSelection($(this));"" certificate='{ ""password"": ""#sellaNexSettings #privatekeypassword"" }' subject-container=""privatekeysubject"">
        <option [port.privatekeypath | equals('', 'selected', '')]></option>", false, false), ctxi);
			// input.category is set just before the certificate call, whose input prefix is
			// "input".
			QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "input.category", "Private", null, null), ctxi);
			// Each result item of the certificates script is exposed as out1, which is the name
			// RenderCertificateOption reads.
			string scriptUrl = "../api/certificates.rsd", inputPrefix = "input", itemName = "out1", metaPrefix = "_meta", scriptPath = I(), scriptBase = b();
			bool flag = false;
			if (itemCallback == null)
			{
				itemCallback = new QuadeRix.ItemCallback(RenderCertificateOption);
			}
			// The item callback fills the second of the four callback slots; the other three and
			// the error callback are null. The options are therefore written during this call,
			// before the closing markup below.
			QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord(scriptUrl, inputPrefix, itemName, metaPrefix, null, null, null, null, null, null, null, null, null, null, null, null, null, scriptPath, scriptBase, null, null, null, null, null, null, flag, (QuadeRix.ItemCallback)null, itemCallback, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ErrorCallback)null), ctxi);
			// Adds the upload entry after the listed certificates and closes the select. Because
			// the checkbox value passes through tolower before equals('true', 'checked'), a stored
			// True or TRUE also checks the box; when unchecked, data-uncheckvalue supplies false.
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
        <option value=""rsb:uploadCert"" style=""color:#428bca;"">&nbsp;+ Upload Certificate</option>
      </select>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""privatekeypassword"" class=""col-sm-3 control-label"">Certificate Password:</label>
    <div class=""col-sm-4"">
      <input type=""password"" class=""form-control"" name=""privatekeypassword"" id=""privatekeypassword"" placeholder=""Certificate Password"" value=""[port.privatekeypassword | htmlencode]""/>
    </div>
  </div>

  <h4 class=""page-header""><span data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""Automation settings control the behavior of the application when translating is not initiated through the admin console. The application will automatically attempt to translate files that are dropped in the send folder for this connection."">Automation Settings</span></h4>

  <div class=""form-group"">
    <div class=""col-sm-12 "">
      <div class=""checkbox"">
        <label>
          <input type=""checkbox"" name=""automationenabled"" id=""automationenabled"" value=""true"" data-uncheckvalue=""false"" [port.automationenabled | tolower | equals('true', 'checked')]/> Enable automation
        </label>
      </div>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""automationretryinterval"" class=""col-sm-3 control-label"">Retry Interval (minutes):</label>
    <div class=""col-sm-2"">
      <input type=""text"" class=""form-control"" name=""automationretryinterval"" id=""automationretryinterval"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Retry Interval"" data-content="" This is the interval that the application will wait before sending a file that encountered a failure when it was delivered."" value=""[port.automationretryinterval | htmlencode]""/>
    </div>
  </div>  
</form>", false, false), ctxi);
		}
		public QuadeRix.HelpPageBase GetRootKeyWord()
		{
			var root = this;
			return root;
		}
		public void ExecRSB(QuadeRix.ScriptContext ctxi)
		{
			QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
		}
		/// <summary>
		/// Runs once for each item the certificates call returns, with itemContext holding that
		/// item as out1.
		/// </summary>
		private static void RenderCertificateOption(QuadeRix.ScriptContext itemContext)
		{
			{
				// Compares the item's name with the port's saved key path. For example, if
				// out1.name and port.privatekeypath are both a.pfx, the option is written as
				// selected; any other name gives a plain option.
				QuadeRix.IfStatement condition = new QuadeRix.IfStatement(null, "out1.name", "equals", "[port.privatekeypath]", null, null);
				if (QuadeRix.IfStatement.Evaluate(condition, itemContext))
				{
					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
            <option value=""[out1.name]"" selected>[out1.name]</option>", false, false), itemContext);
				}
				else
				{
					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
              <option value=""[out1.name]"">[out1.name]</option>", false, false), itemContext);
				}
			}
		}
		internal sealed class FormFieldsHolder
		{
			internal QuadeRix.CertificateSettings certificateSettings;
			internal QuadeRix.BZip2Stream portSettings;
			internal FormFieldsHolder()
			{
			}
		}
	}
}
