// Default.rst.cs

using MelmeTro;
using QuadeRix;
using System;
using System.CodeDom.Compiler;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
namespace MelmeTro.includes
{
	/// <summary>
	/// Two page classes that build HTML by writing markup literals, in a fixed order, to a
	/// ScriptContext through PrintElement.WriteOutput, with bracketed expressions such as
	/// [page.linkbase] left in the text for the script engine. header_rst writes the document head
	/// and the navigation bar, and the bar's content depends on whether the request is
	/// authenticated. It then opens wrapper divs unless page.nowrap has a value.
	/// idocPortAdvancedForm_rst writes a single settings form for a port, plus a script that
	/// toggles its SNC fields. Both set an X-Frame-Options header first when an accessor wrapper is
	/// available, and both expose themselves to callers through GetRootKeyWord and ExecRSB.
	/// </summary>
	internal sealed class header_rst : HelpPageBase, IKeywordResolver
	{
		/// <summary>
		/// Static, so every header_rst instance shares one delegate; it is created on the first
		/// authenticated render and reused afterwards, and it points to a static method, so it
		/// holds no instance state.
		/// </summary>
		private static ItemCallback tabCallback;

		public header_rst()
            : base(null,null,null,"*")
        {
		}
		
		/// <summary>
		/// Each WriteOutput call appends to the same output, so the order of the calls below is the
		/// order of the markup in the page; moving a call splits or reorders tags.
		/// </summary>
		protected internal override void Exec(ScriptContext ctxi)
		{
			// Assigned only inside the frame-header branch below and not read anywhere else.
			IDirectoryWriter	response
			;
			// Holds the context's config field while a temporary buffer replaces it, so the
			// finally block can put the original back.
			InputStream	savedInput = null
			;
			IFileAccessor	accessor = ContextFactory.CreateWrapper();
    		// The frame header is only set when a wrapper exists and Validity.Depth() is at most 1; with no
    		// wrapper the page still renders, just without the header.
    		if (!(accessor == null || ctxi.Format.Validity.Depth() > 1)) {response = accessor.CreateResponse();  response.SetHeader("X-Frame-Options", "SAMEORIGIN");}
    
			// The doctype must be the first output, ahead of the opening html tag written next.
			PrintElement.WriteOutput(new PrintElement(@"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"">", false,false), ctxi);
			PrintElement.WriteOutput(new PrintElement(@"
<html xmlns=""http://www.w3.org/1999/xhtml"">
  <head>", false,false), ctxi);
			try
			{
				// Temporary buffer that stands in as the config field while the "page" code tag is
				// built.
				StreamBuffer me = new StreamBuffer();
				// Read before SetConfigField replaces it; swapping these two lines would save the
				// temporary buffer instead and lose the original.
				savedInput = ctxi.GetConfigField();
				ctxi.SetConfigField(me);
				// The value given to SetCodeTag is the UTF-8 text of whatever the buffer holds at
				// the moment this call's arguments are evaluated.
				SetTag.Execute(new SetCodeTag("page", null, 
				FileUtils.BytesToUtf8(me.ToArray()), 
				null, null), ctxi);
			}
			finally
			{
				// Runs even if SetTag.Execute throws, so later output never goes through the
				// temporary buffer.
				ctxi.SetConfigField(savedInput);
			}
			// Re-sets page.linkbase to its own current value piped through def, before any markup
			// uses it; every asset and navigation URL below starts with [page.linkbase].
			SetTag.Execute(new SetTag(null, "page.linkbase",
			@"[page.linkbase | def]", 
			null, null), ctxi);
    		// Head and navbar start. Local script and stylesheet URLs get a query suffix built by
    		// combining _about.approot with the asset's own path and piping it through filemtime
    		// and tofiletime. The body class comes from app.isfree, which defaults to 'true' when
    		// absent, is lower-cased, and is compared with 'true' to choose between verfree and
    		// verpaid. The literal ends inside the logo anchor's opening tag.
    		PrintElement.WriteOutput(new PrintElement(@"
    <meta http-equiv=""Content-Type"" content=""text/html; charset=utf8"" />
    <meta http-equiv=""X-UA-Compatible"" content=""IE=Edge"">
    <meta name=""viewport"" content=""width=device-width, initial-scale=1.0, maximum-scale=1.0, user-scalable=0"">
    
    <title>[app.title]</title>
    
    <link rel=""icon"" type=""image/gif"" href=""[page.linkbase]favicon.ico?[_about.approot | pathcombine('favicon.ico') | filemtime | tofiletime]"">
    
    
    <script src=""[page.linkbase]ui/common/js/jquery-1.8.3.min.js""></script>
    <script src=""[page.linkbase]ui/common/js/jquery.cookie.js""></script>

    
    <script src=""[page.linkbase]ui/common/js/main.js?[_about.approot | pathcombine('ui/common/js/main.js') | filemtime | tofiletime]""></script>
    <script src=""[page.linkbase]ui/app/js/app.js?[_about.approot | pathcombine('ui/app/js/app.js') | filemtime | tofiletime]""></script>

    
    <link type=""text/css"" href=""[page.linkbase]ui/bootstrap/css/bootstrap.min.css"" rel=""stylesheet"" />
    
    
    <link type=""text/css"" href=""[page.linkbase]ui/datatables/css/dataTables.bootstrap.css"" rel=""stylesheet"" />
    
    
    <link type=""text/css"" href=""[page.linkbase]ui/fontawesome/css/font-awesome.min.css"" rel=""stylesheet"" />
    
    
    <link type=""text/css"" href=""[page.linkbase]ui/timepicker/css/bootstrap-timepicker.min.css"" rel=""stylesheet"" />
    
    
    <link type=""text/css"" href=""[page.linkbase]ui/common/css/main.css?[_about.approot | pathcombine('ui/common/css/main.css') | filemtime | tofiletime]"" rel=""stylesheet"" />
    <link type=""text/css"" href=""[page.linkbase]ui/app/css/app.css?[_about.approot | pathcombine('ui/app/css/app.css') | filemtime | tofiletime]"" rel=""stylesheet"" />
  </head>
  <body class=""[app.isfree | def('true') | tolower | equals('true', 'verfree', 'verpaid')]"">
    <div class=""navbar navbar-default navbar-static-top navbar-fixed-top"" role=""navigation"">
      <div id=""editionreminder"">You are currently using the FREE limited license for the [app.name]. <a href=""http://www.vendor.example"">Upgrade to the Full Featured Product.</a></div>
      <div class=""container"">
        <div class=""navbar-header"">
          <button type=""button"" class=""navbar-toggle collapsed"" data-toggle=""collapse"" data-target="".navbar-collapse"">
            <span class=""sr-only"">Toggle navigation</span>
            <span class=""icon-bar""></span>
            <span class=""icon-bar""></span>
            <span class=""icon-bar""></span>
          </button>
          <a id=""header-logo"" class=""navbar-brand"" href=""[page.linkbase][_request.auth:isauthenticated | tolower | equals('true','status.rst','api.rst')]"">", false,false), ctxi);
			// brand.rst is included between the anchor's opening markup above and its closing
			// markup below, so its output becomes the logo link's content.
			IncludeHandler.ExecuteIncluded(new IncludeHandler("brand.rst", null, I()), ctxi);
			PrintElement.WriteOutput(new PrintElement(@"
          </a>
        </div>
        
        <div id=""navbar-body"" class=""navbar-collapse collapse"">", false,false), ctxi);
			// The right side of the navbar depends on _request.auth:isauthenticated: a
			// case-insensitive match with "true" renders the tabs and user menu; any other value
			// renders only the API and Login links.
			if (IfStatement.Evaluate(new IfStatement(null, "_request.auth:isauthenticated", @"equalsignorecase", "true", 
			null, null), ctxi))
			{
				PrintElement.WriteOutput(new PrintElement(@"
            <ul class=""nav navbar-nav"">", false,false), ctxi);
				// Lazy creation; once set, the same delegate is passed on every later render.
				if (tabCallback == null)
				{
					tabCallback = new ItemCallback(MelmeTroCallback_2);
				}
			    // Enumerates app.tabs and calls tabCallback once for each item; each call writes
			    // one tab list item inside the ul opened just above.
			    EnumKeyword.ExecuteItem(new EnumKeyword(
			    null, 
			    "app.tabs", 
			    null, null, 
			    null, null, 
			    null, null, 
			    true, null, 
			    tabCallback, null), ctxi);
				    // Closes the tab list and writes the API link and user menu. The menu label is
				    // [_request.server:REMOTE_USER], and the sign-out target is chosen by
				    // _about.env: 'net' gives Logout.aspx, and anything else gives logout.jsp.
				    PrintElement.WriteOutput(new PrintElement(@"
            </ul>
            <ul id=""navbar-api"" class=""nav navbar-nav navbar-right"">
              <li class=""main-nav [_request.server:URL | tolower | contains('api.rst','active', '')]"" style=""margin-bottom:0px;"">
                <a href=""[page.linkbase]api.rst"">API</a>
              </li>
              <li id=""logout"" class=""hidden-xs"">
                <div id=""user-options"" data-toggle=""dropdown"" >
                  <a href="""" >
                    <i class=""fa fa-user""></i> [_request.server:REMOTE_USER] <i class=""fa fa-caret-down""></i>
                  </a>
                </div>
                <ul class=""dropdown-menu"" role=""menu"" aria-labelledby=""user-options"">
                  <li role=""presentation""><a role=""menuitem"" tabindex=""-1"" href=""[page.linkbase][_about.env | tolower | equals('net','Logout.aspx','logout.jsp')]"">Sign Out</a></li>
                </ul>
              </li>
              <li class=""visible-xs-block"">
                <a href=""[page.linkbase][_about.env | tolower | equals('net','Logout.aspx','logout.jsp')]"">Sign Out</a>
              </li>
            </ul>
", false,false), ctxi);
			}
			else {PrintElement.WriteOutput(new PrintElement(@"
              <ul id=""navbar-api"" class=""nav navbar-nav navbar-right"">
                <li class=""main-nav [_request.server:URL | tolower | contains('api.rst','active', '')]"" style=""margin-bottom:0px;"">
                  <a href=""[page.linkbase]api.rst"">API</a>
                </li>
                <li id=""login"" class=""hidden-xs"">
                  <span><a href='default.rst'><i class='fa fa-sign-in'></i> Login </a></span>
                </li>
                <li class=""visible-xs-block"">
                  <a href='default.rst'>Login</a>
                </li>
              </ul>", false,false), ctxi);}
			// Closes navbar-body, the container and the navbar div in both branches.
			PrintElement.WriteOutput(new PrintElement(@"
        </div>
			
      </div>
    </div>
    ", false,false), ctxi);
			// If page.nowrap has a value, nothing is written. Otherwise the wrap and wrap-inside
			// divs are opened and are still open when Exec returns.
			if(CheckStatement.EvaluateValue(new CheckStatement(null, 
			"page.nowrap", 
			"hasvalue", null, 
			null, null, 
			null), ctxi))
			{
			}
			else {
				PrintElement.WriteOutput(new PrintElement(@"
    <div id=""wrap"">
      <div id=""wrap-inside"" class=""container"">", false,false), ctxi);
			}
		}		public HelpPageBase GetRootKeyWord()
		{
			// Returns this instance as the root keyword.
			HelpPageBase keyword = this;return keyword;
		}
		public void ExecRSB(ScriptContext ctxi)
		{
			// Hands this instance and the context to HelpPageBase.ApplyContext.
			HelpPageBase.ApplyContext(this, ctxi);
		}
		/// <summary>
		/// Writes one tab for the current enumeration item, using _index to look up the matching
		/// app.tablinks entry and _value as the label. For an entry "status.rst" with value
		/// "Status", the id is "status-link", the href is [page.linkbase]status.rst, and the label
		/// is STATUS. The item gets 'active' when the lower-cased request URL contains the
		/// lower-cased link. A link ending in '/' gets default.rst appended to its href.
		/// </summary>
		private static void MelmeTroCallback_2(ScriptContext ctxi_1)
		{	 PrintElement.WriteOutput(new PrintElement(@"
                <li class=""[_request.server:URL | tolower | contains('[app.tablinks#[_index] | tolower]','active', '')]"" style=""margin-bottom:0px;"">
                  <a id=""[app.tablinks#[_index] | replace('.rst','') | tolower]-link"" href=""[page.linkbase][app.tablinks#[_index]][app.tablinks#[_index] | endswith('/','default.rst','')]"">[_value | toupper]</a>
                </li>", false,false), ctxi_1);}
		/// <summary>Adds a template definition to the designer's template group.</summary>
		internal static void AddTemplate<T0, T1>(T1 group, T0 definition, int key1, int key2) where T0 : System.Web.UI.Design.TemplateDefinition where T1 : System.Web.UI.Design.TemplateGroup { group.AddTemplateDefinition(definition); }
	}
	/// <summary>
	/// Page fragment that renders the advanced port settings form, a PUT to api/ports.rsd; its
	/// fields are filled from port.* values, and the port id comes from page.currentportid.
	/// </summary>
	internal sealed class idocPortAdvancedForm_rst : HelpPageBase, IKeywordResolver
	{
		public idocPortAdvancedForm_rst()
            : base(null,null,null,"*")
        {
		}
		
		/// <summary>
		/// Writes the form in two literals, with the LocalFolders.rst include placed between them.
		/// </summary>
		protected internal override void Exec(ScriptContext ctxi)
		{
			IDirectoryWriter	response
			;
			// May be null, in which case no frame header is set.
			IFileAccessor	accessor = ContextFactory.CreateWrapper();
    		// Same frame-header rule as the page header: only set when a wrapper exists and
    		// Validity.Depth() is at most 1.
    		if (!(accessor == null || ctxi.Format.Validity.Depth() > 1)) {response = accessor.CreateResponse();  response.SetHeader("X-Frame-Options", "SAMEORIGIN");}
    
			// Opens the form and writes the paid-features note, a hidden non-submitted password
			// input, the hidden portid field and the Local Folders heading; the literal also
			// carries a [SaveChanges()] expression for the engine.
			PrintElement.WriteOutput(new PrintElement(@"<form class=""form-horizontal form-settings sync-changes"" id=""idocPortAdvanced"" name=""idocPortAdvanced"" role=""form"" action=""api/ports.rsd"" method=""PUT"" autocomplete=""off"" data-success-message=""Port profile was successfully saved."">

  <div id=""paidMention"">
    <i><small>*These features are not available in the free version. Click <a href=""http://www.vendor.example/order/"" target=""_blank"">here</a> for other licensing options.</small></i>
  </div>

  <input type=""password"" name=""no-password"" class=""mirorel-form-nosubmit"" value="""" style=""display:none""/>
  <input type=""hidden"" name=""portid"" id=""advancedPortId"" value=""[page.currentportid]""/>

  <h4 class=""page-header"">Local Folders*</h4>

  [SaveChanges()]
  ", false,false), ctxi);
			// Included right after the Local Folders heading so its fields become part of this
			// form.
			IncludeHandler.ExecuteIncluded(new IncludeHandler("LocalFolders.rst", null, I()), ctxi);
			// Remaining fields, each value passed through htmlencode. SNC inputs get a disabled
			// attribute whenever port.sncmode, lower-cased, is not 'true'; for example "True"
			// enables them and an empty value disables them. An empty port.sncqop maps to '-1',
			// which selects "Not set". The trailing script toggles the same four fields' disabled
			// attribute whenever the checkbox is clicked.
			PrintElement.WriteOutput(new PrintElement(@"
  
  <h4 class=""page-header"">Language Settings</h4>

  <div class=""form-group"">
    <label for=""language"" class=""col-sm-3 control-label"">Language:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""language"" id=""language"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Language"" data-content=""The language value to be used when connecting SAP system. This should be set to the ISO 639-1 for the language the SAP system uses."" value=""[port.language | htmlencode]"" />
    </div>
  </div>

  <h4 class=""page-header"">Gateway*</h4>

  <div class=""form-group"">
    <label for=""gatewayhost"" class=""col-sm-3 control-label"">Gateway Host:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""gatewayhost"" id=""gatewayhost"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Gateway Host"" data-content=""The gateway host."" value=""[port.gatewayhost | htmlencode]"" ispaid=""true""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""gatewayservice"" class=""col-sm-3 control-label"">Gateway Service:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""gatewayservice"" id=""gatewayservice"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Gateway Service"" data-content=""The gateway service."" value=""[port.gatewayservice | htmlencode]"" ispaid=""true""/>
    </div>
  </div>

  <h4 class=""page-header"">Logon Load Balancing*</h4>

  <div class=""form-group"">
    <label for=""messageserver"" class=""col-sm-3 control-label"">Message Server:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""messageserver"" id=""messageserver"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Message Server"" data-content=""Service name of load balancer service."" value=""[port.messageserver | htmlencode]"" ispaid=""true""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""systemid"" class=""col-sm-3 control-label"">System Id:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""systemid"" id=""systemid"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""System Id"" data-content=""The system ID of the SAP system."" value=""[port.systemid | htmlencode]"" ispaid=""true""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""group"" class=""col-sm-3 control-label"">Logon Group:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""group"" id=""group"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Logon Group"" data-content=""The logon group to be used to when using load balancing."" value=""[port.group | htmlencode]"" ispaid=""true""/>
    </div>
  </div>

  <h4 class=""page-header"">Secure Network Communications (SNC)*</h4>

  <div class=""form-group"">
    <div class=""col-sm-12"">
      <div class=""checkbox"">
        <label>
          <input type=""checkbox"" name=""sncmode"" id=""sncmode"" value=""true"" data-uncheckvalue=""false"" [port.sncmode | tolower | equals('true', 'checked')] ispaid=""true""/> Enable SNC
        </label>
      </div>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""sncname"" class=""col-sm-3 control-label"">SNC Name:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""sncname"" id=""sncname"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""SNC Name"" data-content=""The SNC name for the machine making the connection."" value=""[port.sncname | htmlencode]"" [port.sncmode | tolower | notequals('true', 'disabled')] ispaid=""true""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""sncpartnername"" class=""col-sm-3 control-label"">SNC Partner Name:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""sncpartnername"" id=""sncpartnername"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""SNC Partner Name"" data-content=""The SNC name of the SAP system the port is connecting to."" value=""[port.sncpartnername | htmlencode]"" [port.sncmode | tolower | notequals('true', 'disabled')] ispaid=""true""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""sncqop"" class=""col-sm-3 control-label"">SNC Quality of Protection Level:</label>
    <div class=""col-sm-4"">
      <select class=""form-control"" name=""sncqop"" id=""sncqop"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""he quality of protection level."" [port.sncmode | tolower | notequals('true', 'disabled')] ispaid=""true"">
        <option value=''  [port.sncqop | equals('', '-1', [port.sncqop]) | equals('-1', 'selected')]>Not set</option>
        <option value='1' [port.sncqop | equals('1', 'selected')]>1 - Apply authentication only. No data protection is provided.</option>
        <option value='2' [port.sncqop | equals('2', 'selected')]>2 - Apply integrity protection. The data is signed and then verified upon receipt.</option>
        <option value='3' [port.sncqop | equals('3', 'selected')]>3 - Apply privacy protection. The data is signed and encrypted, then decrypted and verified upon receipt.</option>
        <option value='8' [port.sncqop | equals('8', 'selected')]>8 - Apply the default protection.</option>
        <option value='9' [port.sncqop | equals('9', 'selected')]>9 - Apply the maximum protection.</option>
      </select>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""snclibpath"" class=""col-sm-3 control-label"">SNC Library:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""snclibpath"" id=""snclibpath"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""SNC Library path"" data-content=""The path to the external security product's library."" value=""[port.snclibpath | htmlencode]"" [port.sncmode | tolower | notequals('true', 'disabled')] ispaid=""true""/>
    </div>
  </div>

</form>

<script type=""text/javascript"">
  $(document).ready(function() {
    $(""#sncmode"").click(function () {
      if ($(""#sncmode"").attr(""checked"")) {
        $(""#sncname"").removeAttr(""disabled"");
        $(""#sncpartnername"").removeAttr(""disabled"");
        $(""#sncqop"").removeAttr(""disabled"");
        $(""#snclibpath"").removeAttr(""disabled"");
      } else {
        $(""#sncname"").attr(""disabled"",""disabled"");
        $(""#sncpartnername"").attr(""disabled"",""disabled"");
        $(""#sncqop"").attr(""disabled"",""disabled"");
        $(""#snclibpath"").attr(""disabled"",""disabled"");
      }
    });
  });
</script>", false,false), ctxi);
		}		public HelpPageBase GetRootKeyWord()
		{
			// Returns this instance as the root keyword.
			HelpPageBase keyword = this;return keyword;
		}
		public void ExecRSB(ScriptContext ctxi)
		{
			// Same delegation as the header page: this instance and the context go to
			// HelpPageBase.ApplyContext.
			HelpPageBase.ApplyContext(this, ctxi);
		}
	}
}
