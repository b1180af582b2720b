/*
 * Renders the advanced personal-profile settings form, which submits to api/profile.rsd. Exec sets
 * a framing header, runs the config include, and then writes the page as three HTML chunks. The
 * middle chunk is written only when _about.env equals net. The HTML holds bracketed expressions
 * that fill field values and checked or selected states from settings. A closing script requests
 * src/startTimer.rsb once the form reports a successful save.
 */
namespace MelmeTro.includes {
  using System;
  using QuadeRix;

  /// <summary>
  /// Unlike profile_rsd, this page only writes HTML and builds no method-filtered blocks.
  /// </summary>
  sealed class profileAdvancedForm_rst : HelpPageBase, IKeywordResolver {
    /// <summary>
    /// The base call passes null for its first three arguments and * for the fourth, and the body
    /// is empty. As a result, the page declares no operation description and no role restriction of
    /// its own.
    /// </summary>
    public profileAdvancedForm_rst () : base(null, null, null, @"*") {}

    protected internal override void Exec (ScriptContext ctxi) {
      // A new wrapper is obtained on each call. When it is null, the header step is skipped but
      // the rest of Exec still runs.
      IFileAccessor accessor = ContextFactory.CreateWrapper();
      // At a depth above 1 the header is not set, yet every HTML chunk below is still written.
      if ((accessor != null && ctxi.Format.Validity.Depth() <= 1)) {
        IDirectoryWriter response = accessor.CreateResponse();
        response.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }
      // The include runs before any HTML is written, so anything it puts into the context is in
      // place when the bracketed settings expressions in the chunks are read.
      IncludeHandler.ExecuteIncluded(new IncludeHandler(@"../includes/config.rst", null, I()), ctxi);
      // The form sends PUT, one of the write methods profile.rsd lists, with a hidden type of
      // Application for that endpoint's type input. The checkbox sends true when ticked and names
      // false as its uncheck value. Its checked attribute comes from lowercasing the stored
      // NotifyEmail and comparing it with true: a stored True gives checked="checked", while yes
      // or an empty value gives nothing. Both hidden no-password fields carry the
      // rsb-form-nosubmit class.
      PrintElement.WriteOutput(new PrintElement(@"

<form class=""form-horizontal form-settings sync-changes"" action=""api/profile.rsd"" id=""profileAdvanced"" name=""profileAdvanced"" role=""form"" method=""PUT"" autocomplete=""off"" data-success-message='Personal profile was saved.'>
  
  <div id=""paidMention"">
    <i><small>*These features are not available in the free version. Click <a href=""http://www.vendor.example/order/"" target=""_blank"">here</a> for other licensing options.</small></i>
  </div>

  <input type=""password"" name=""no-password"" class=""rsb-form-nosubmit"" value="""" style=""display:none""/>
  <input type=""password"" name=""no-password"" class=""rsb-form-nosubmit"" value="""" style=""display:none""/>
  <input type=""hidden"" name=""type"" value=""Application"" style=""display:none""/>

  <h4 class=""page-header"">Notifications</h4>
    
  [SaveChanges()]

  <div class=""form-group"">
    <div class=""col-sm-12 "">
      <div class=""checkbox"">
        <label>
          <input type=""checkbox"" name=""NotifyEmail"" id=""NotifyEmail"" value=""true"" data-uncheckvalue=""false"" [settings.NotifyEmail | tolower | equals('true','checked=""checked""','')]/>Send an email to the specified email addresses when an error is encountered.
        </label>
      </div>
    </div>
  </div>
  ", false, false), ctxi);
      // The comparison is a plain equals against net. When it fails, the NotifyWindowsEvent field
      // is absent from the form, so saving from this page sends no value for it.
      if ((IfStatement.Evaluate(new IfStatement(null, "_about.env", "equals", "net", null, null), ctxi))) {
        // Uses the same lowercase-and-compare pattern as NotifyEmail, so only a stored value that
        // lowercases to true renders the box checked.
        PrintElement.WriteOutput(new PrintElement(@"
    <div class=""form-group"">
      <div class=""col-sm-12 "">
        <div class=""checkbox"">
          <label>
            <input type=""checkbox"" name=""NotifyWindowsEvent"" id=""NotifyWindowsEvent"" value=""true"" data-uncheckvalue=""false"" [settings.NotifyWindowsEvent | tolower | equals('true','checked=""checked""','')]/>Write error messages to the Windows Application Event Log.
          </label>
        </div>
      </div>
    </div>", false, false), ctxi);
      }
      // Text fields pass stored values through htmlencode before placing them in value attributes.
      // The encryption select shows NONE, EXPLICIT and IMPLICIT as None, TLS and SSL; a stored
      // Explicit lowercases to explicit and selects TLS. The proxy and FIPS selects call equals
      // with two arguments, not three. Proxy fields carry ispaid, matching the heading's asterisk
      // and the paidMention note. The port's range holds 0 to 65535 with backslash-escaped
      // brackets. When the form raises success, a GET to src/startTimer.rsb is sent and its
      // response is not read.
      PrintElement.WriteOutput(new PrintElement(@"
  
  <div class=""form-group"">
    <label for=""NotifyEmailFrom"" class=""col-sm-3 control-label"">From:</label>
    <div class=""col-sm-3"">
      <input type=""text"" class=""form-control"" name=""NotifyEmailFrom"" id=""NotifyEmailFrom"" aria-invalid=""false"" value=""[settings.NotifyEmailFrom | htmlencode]""/>
    </div>
  </div>
  
  <div class=""form-group"">
    <label for=""NotifyEmailTo"" class=""col-sm-3 control-label"">To:</label>
    <div class=""col-sm-6"">
      <input type=""text"" class=""form-control"" name=""NotifyEmailTo"" id=""NotifyEmailTo"" aria-invalid=""false"" value=""[settings.NotifyEmailTo | htmlencode]""/>
    </div>
  </div>
  
  <div class=""form-group"">
    <label for=""NotifyEmailSubject"" class=""col-sm-3 control-label"">Subject:</label>
    <div class=""col-sm-6"">
      <input type=""text"" class=""form-control"" name=""NotifyEmailSubject"" id=""NotifyEmailSubject"" aria-invalid=""false"" value=""[settings.NotifyEmailSubject | htmlencode]""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""SMTPServer"" class=""col-sm-3 control-label"">SMTP Server:</label>
    <div class=""col-sm-3"">
      <input type=""text"" class=""form-control"" name=""SMTPServer"" id=""SMTPServer"" aria-invalid=""false"" value=""[settings.SMTPServer | htmlencode]""/>
    </div>
  </div>
  
  <div class=""form-group"">
  <a data-toggle=""collapse"" data-parent=""#accordion"" href=""#collapseAdvanced"" aria-expanded=""true"" aria-controls=""collapseAdvanced"">
    <b><i id=""toggleAdvanced"" class=""fa fa-chevron-circle-right""></i> Advanced</b>
  </a>
  </div>
  
  <div id=""collapseAdvanced"" class=""panel-collapse collapse"" role=""tabpanel"">
    <div class=""form-group"">
      <label for=""SMTPUser"" class=""col-sm-3 control-label"">User:</label>
      <div class=""col-sm-3"">
        <input type=""text"" class=""form-control"" name=""SMTPUser"" id=""SMTPUser"" aria-invalid=""false"" value=""[settings.SMTPUser | htmlencode]""/>
      </div>
    </div>
    
    <div class=""form-group"">
      <label for=""SMTPPassword"" class=""col-sm-3 control-label"">Password:</label>
      <div class=""col-sm-3"">
        <input type=""password"" class=""form-control"" name=""SMTPPassword"" id=""SMTPPassword"" aria-invalid=""false"" value=""[settings.SMTPPassword | htmlencode]""/>
      </div>
    </div>

    <div class=""form-group"">
      <label for=""SMTPPort"" class=""col-sm-3 control-label"">Port:</label>
      <div class=""col-sm-2 col-md-1"">
        <input type=""text"" class=""form-control"" name=""SMTPPort"" id=""SMTPPort"" aria-invalid=""false"" value=""[settings.SMTPPort | htmlencode]""/>
      </div>
    </div>
    
    <div class=""form-group"">
      <label for=""SMTPSSLMode"" class=""col-sm-3 control-label"">Encryption Type:</label>
      <div class=""col-sm-2"">
        <select class=""form-control"" name=""SMTPSSLMode"" id=""SMTPSSLMode"" aria-invalid=""false"">
          <option value=""NONE"" [settings.SMTPSSLMode | tolower | equals('none', 'selected', '')]>None</option>
          <option value=""EXPLICIT"" [settings.SMTPSSLMode | tolower | equals('explicit', 'selected', '')]>TLS</option>
          <option value=""IMPLICIT"" [settings.SMTPSSLMode | tolower | equals('implicit', 'selected', '')]>SSL</option>
        </select>
      </div>
    </div>
  </div>
  
  <div class=""row"">
    <div class=""col-sm-3"">
      <button type=""button"" class=""btn btn-default"" onclick=""rsb.sendTestEmail($(this));"" data-loading-text=""Sending...""><i class=""fa fa-share""></i> Send Test Email</button>
    </div>
    <div class=""col-sm-6"">
      <div id=""sendEmailResult"" class=""alert"" role=""alert""></div>
    </div>
  </div>
  
  <script>
    $('#collapseAdvanced').on('hidden.bs.collapse', function () {
      $(""#toggleAdvanced"").removeClass('icon-chevron-sign-down').addClass('icon-chevron-sign-right');
    });
    $('#collapseAdvanced').on('shown.bs.collapse', function () {
      $(""#toggleAdvanced"").removeClass('icon-chevron-sign-right').addClass('icon-chevron-sign-down');
    });
  </script>

  <h4 class=""page-header"">Cleanup Options</h4>

  <div class=""form-group"">
    <label for=""autotasktype"" class=""col-sm-3 control-label"">Task Type:</label>
    <div id=""autotasktype"" class=""col-sm-8"">
      <label class=""radio-inline col-sm-4"">
        <input type=""radio"" name=""autotasktype"" id=""autotasktypearchive"" value=""Archive"" [settings.autotasktype | tolower | equals('archive', 'checked', '')]/>
        Archive Logs
      </label>
      <label class=""radio-inline col-sm-4"">
        <input type=""radio"" name=""autotasktype"" id=""autotasktypedelete"" value=""Delete"" [settings.autotasktype | tolower | equals('delete', 'checked', '')]/>
        Delete Logs
      </label>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""autotaskinterval"" class=""col-sm-3 control-label"">Interval (Days):</label>
    <div class=""col-sm-2"">
      <input type=""digits"" class=""form-control"" name=""autotaskinterval"" id=""autotaskinterval"" placeholder=""Task Interval (Days)"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""The application will archive/delete logs older than the specified number of days."" value=""[settings.autotaskinterval | htmlencode]""/>
    </div>
  </div>

  <h4 class=""page-header"">Proxy Settings*</h4>

  <div class=""form-group"">
    <label for=""proxytype"" class=""col-sm-3 control-label"">Proxy Type:</label>
    <div class=""col-sm-2"">
      <select class=""form-control"" name=""proxytype"" id=""proxytype"" ispaid=""true"">
        <option value=""None"" [settings.proxytype | tolower | equals('none', 'selected')]>None</option>
        <option value=""Tunnel"" [settings.proxytype | tolower | equals('tunnel', 'selected')]>Tunnel</option>
        <option value=""SOCKS4"" [settings.proxytype | tolower | equals('socks4', 'selected')]>SOCKS4</option>
        <option value=""SOCKS5"" [settings.proxytype | tolower | equals('socks5', 'selected')]>SOCKS5</option>
        <option value=""HTTP"" [settings.proxytype | tolower | equals('http', 'selected')]>HTTP</option>
      </select>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""proxyhost"" class=""col-sm-3 control-label"">Proxy Host:</label>
    <div class=""col-sm-3"">
      <input type=""text"" class=""form-control"" name=""proxyhost"" id=""proxyhost"" placeholder=""Proxy Host"" value=""[settings.proxyhost | htmlencode]"" ispaid=""true""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""proxyport"" class=""col-sm-3 control-label"">Proxy Port:</label>
    <div class=""col-sm-2"">
      <input type=""digits"" class=""form-control"" name=""proxyport"" id=""proxyport"" placeholder=""Proxy Port"" value=""[settings.proxyport | htmlencode]"" range=""\[0, 65535\]"" ispaid=""true""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""proxyuser"" class=""col-sm-3 control-label"">Proxy User:</label>
    <div class=""col-sm-3"">
      <input type=""text"" class=""form-control"" name=""proxyuser"" id=""proxyuser"" placeholder=""Proxy User"" value=""[settings.proxyuser | htmlencode]"" ispaid=""true""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""proxypassword"" class=""col-sm-3 control-label"">Proxy Password:</label>
    <div class=""col-sm-3"">
      <input type=""password"" class=""form-control"" name=""proxypassword"" id=""proxypassword"" placeholder=""Proxy Password"" value=""[settings.proxypassword | htmlencode]"" ispaid=""true""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""proxyauthscheme"" class=""col-sm-3 control-label"">Authentication Scheme:</label>
    <div class=""col-sm-2"">
      <select class=""form-control"" name=""proxyauthscheme"" id=""proxyauthscheme"" ispaid=""true"">
        <option value=""none"" [settings.proxyauthscheme | tolower | equals('none', 'selected')]>None</option>
        <option value=""basic"" [settings.proxyauthscheme | tolower | equals('basic', 'selected')]>Basic</option>
        <option value=""digest"" [settings.proxyauthscheme | tolower | equals('digest', 'selected')]>Digest</option>
        <option value=""proprietary"" [settings.proxyauthscheme | tolower | equals('proprietary', 'selected')]>Proprietary</option>
        <option value=""ntlm"" [settings.proxyauthscheme | tolower | equals('ntlm', 'selected')]>NTLM</option>
      </select>
    </div>
  </div>

  <h4 class=""page-header"">Other Settings</h4>

  <div class=""form-group"">
    <label for=""allownonfipscompliantalgorithms"" class=""col-sm-3 control-label"">Allow NonFIPS Compliant Algorithms:</label>
    <div class=""col-sm-2"">
      <select class=""form-control"" name=""allownonfipscompliantalgorithms"" id=""allownonfipscompliantalgorithms"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""Allows the application to use algorithms that are not FIPS compliant, such as MD5 and AES."">
        <option value=""true"" [settings.allownonfipscompliantalgorithms | tolower | equals('true', 'selected')]>True</option>
        <option value=""false"" [settings.allownonfipscompliantalgorithms | tolower | equals('false', 'selected')]>False</option>
      </select>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""localhost"" class=""col-sm-3 control-label"">Localhost:</label>
    <div class=""col-sm-3"">
      <input type=""text"" class=""form-control"" name=""localhost"" id=""localhost"" placeholder=""Localhost"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""Local interface to bind to for send connections."" value=""[settings.localhost | htmlencode]""/>
    </div>
  </div>
</form>

<script type=""text/javascript"">
  $(document).ready(function() {
    $(""#profileAdvanced"").on(""success"", function() {
      $.ajax({
        type: ""GET"",
        url: ""src/startTimer.rsb""
      });
    });
  });
</script>", false, false), ctxi);
    }
 
    /// <summary>
    /// Returns this instance, so the page is its own root keyword.
    /// </summary>
    public HelpPageBase GetRootKeyWord () { return this; }
    /// <summary>
    /// Passes this page to ApplyContext and does nothing else.
    /// </summary>
    public void ExecRSB (ScriptContext ctxi) { HelpPageBase.ApplyContext(this, ctxi); }
    /// <summary>
    /// Returns true only for positive infinity; negative infinity, NaN and double.MaxValue all give
    /// false. The short and char parameters are ignored.
    /// </summary>
    internal static bool IsPositiveInfinite (double value, short unusedShort, char unusedChar) {
      return double.IsPositiveInfinity(value);
    }
  }
}
