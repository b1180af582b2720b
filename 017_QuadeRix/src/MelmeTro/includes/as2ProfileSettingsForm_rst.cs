/*
 * Builds the AS2 personal profile settings page as one HTML form, with a jQuery script that
 * submits it by PUT to api/profile.rsd. Exec writes the page top to bottom as literal chunks, and
 * bracketed expressions such as [as2Settings.as2identifier | htmlencode] sit inside those chunks.
 * The literals are split at each certificate select so that three calls to certificates.rsd can
 * insert their option lists. Each call passes WritePrivateKeyOption, WriteRolloverKeyOption or
 * WritePublicKeyOption as a callback. Each callback reads the item name given to its call, out1 or
 * out2, and marks the option whose name matches the stored path as selected.
 */
using System.Web;
using System.Security.Cryptography;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.includes {
/// <summary>
/// A page object that implements IKeywordResolver; all of its output comes from Exec, and the three
/// static option writers are reached only as callbacks passed from Exec.
/// </summary>
internal sealed class as2ProfileSettingsForm_rst : HelpPageBase, IKeywordResolver {
public as2ProfileSettingsForm_rst() : base(null, null, null,  "*") {
}
/// <summary>
/// Output order is document order, so the calls here must stay in sequence: each literal chunk ends
/// inside an open tag, a select or a div, that the next step fills and the chunk after it closes.
/// </summary>
protected internal override void Exec(ScriptContext ctxi) {
  // A response object is made only when a wrapper exists and Depth() returns 0 or 1; otherwise
  // response stays null and no header is set.
  IFileAccessor accessor = ContextFactory.CreateWrapper();
  IDirectoryWriter response = null;

 if (accessor != null && ctxi.Format.Validity.Depth() <= 1) {
 response = accessor.CreateResponse();
	// SAMEORIGIN tells browsers to allow this page in a frame only when the framing page has the
	// same origin.
	response.SetHeader("X-Frame-Options", "SAMEORIGIN");
 }

 // Copies the public domain into settings.publicdomain only when it has a value, so an empty
 // setting leaves settings.publicdomain as it was.
 if (CheckStatement.EvaluateValue(new CheckStatement(null, "as2Settings.PublicDomain", "hasvalue", null, null, null, null), ctxi)) {
 SetTag.Execute(new SetTag(null, "settings.publicdomain", "[as2Settings.PublicDomain]", null, null), ctxi);
 }

	// Runs pageurl.rst with the same context before any markup is written; page.puburl and
	// page.isfree are read further down but are never set in this class.
	IncludeHandler.ExecuteIncluded(new IncludeHandler("pageurl.rst", null, I()), ctxi);
	// Opens the form and writes the identifier field and the start of the private certificate
	// select. The blank first option is marked selected only when privatekeypath is the empty
	// string, and the chunk stops inside the open select so that the listed certificates follow
	// it.
	PrintElement.WriteOutput(new PrintElement(@"

<form class=""form-horizontal form-settings sync-changes"" action=""api/profile.rsd"" id=""as2profileSettings"" name=""as2profileSettings"" role=""form"" method=""PUT"" autocomplete=""off"" data-success-message='Personal profile was saved.'>
  
  <div id=""paidMention"">
    <i><small>*These features are not available in the free version. Click <a href=""http://www.melmetro.com/order/"" target=""_blank"">here</a> for other licensing options.</small></i>
  </div>
  
  <input type=""password"" name=""no-password"" class=""rsb-form-nosubmit"" value="""" style=""display:none""/>
  <input type=""hidden"" name=""type"" value=""AS2"" style=""display:none""/>

  <h4 class=""page-header"">Personal Id</h4>
  
  [SaveChanges()]
  
  <div class=""form-group"">
    <label for=""as2identifier"" class=""col-sm-3 control-label"">AS2 Identifier:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""as2identifier"" id=""as2identifier"" placeholder=""AS2 Identifier"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""If your organization requires the use of multiple AS2 identifiers, you can configure a different AS2 identifier for each partner in the Advanced section for that partner."" value=""[as2Settings.as2identifier | htmlencode]"" required/>
    </div>
  </div>

  <h4 class=""page-header"">Personal Certificate</h4>

  <div class=""alert alert-dismissible fade in hidden"" id=""privatekeysubject""><button type=""button"" class=""close"" onclick=""$(this).parent().hide();""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>
  
  <div class=""form-group"">
    <label for=""privatekeypath"" class=""col-sm-3 control-label"">Private Certificate:</label>
    <div class=""col-sm-4"">
      <select class=""form-control"" name=""privatekeypath"" id=""privatekeypath"" placeholder=""Encryption Certificate"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""A certificate with a private key is required to sign send messages and to decrypt receive messages. This application accepts PKCS#12 certificates in the .pfx or .p12 format."" onchange=""javascript:rsb.connect.checkCertSelection($(this));"" certificate='{ ""password"": ""#as2profileSettings #privatekeypassword"" }' subject-container=""privatekeysubject"">
        <option [as2Settings.privatekeypath | equals('', 'selected', '')]></option>"
, false, false), ctxi);
	// Sets the category to Private so that the certificates call below lists only private
	// certificates.
	SetTag.Execute(new SetTag(null, "input.category", "Private", null, null), ctxi);
	// Lists certificates into items named out1, with WritePrivateKeyOption as the callback. That
	// callback compares out1.name with as2Settings.privatekeypath, so this item name and the one
	// it reads must stay the same.
	RSBCallKeyWord.Execute(new RSBCallKeyWord("../api/certificates.rsd", "input", "out1", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, WritePrivateKeyOption, null, null, null), ctxi);
	// Closes the private select with an upload entry and adds the Create Certificate button, which
	// receives the private path, password, public path and subject containers. It then writes the
	// password field and opens the rollover select, whose blank option is selected only when
	// rolloverprivatekeypath is empty.
	PrintElement.WriteOutput(new PrintElement(@"
        <option value=""rsb:uploadCert"" style=""color:#428bca;"">&nbsp;+ Upload Certificate</option>
      </select>
    </div>
    <div class=""col-sm-2"">
      <button type=""button"" class=""btn btn-default"" onclick=""javascript:rsb.connect.createCertModal($('#as2profileSettings #privatekeypath'), $('#as2profileSettings #privatekeypassword'), $('#as2profileSettings #publickeypath'), $('#as2profileSettings #privatekeysubject'));""><i class=""fa fa-lock""></i> Create Certificate</button>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""privatekeypassword"" class=""col-sm-3 control-label"">Certificate Password:</label>
    <div class=""col-sm-3"">
      <input type=""password"" class=""form-control"" name=""privatekeypassword"" id=""privatekeypassword"" placeholder=""Certificate Password"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""The password of the private certificate."" value=""[as2Settings.privatekeypassword | htmlencode]""/>
    </div>
  </div>

  <div class=""alert alert-dismissible fade in hidden"" id=""rolloverprivatekeysubject""><button type=""button"" class=""close"" onclick=""$(this).parent().hide();""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>

  <div class=""form-group"">
    <label for=""rolloverprivatekeypath"" class=""col-sm-3 control-label"">Rollover Private Certificate:</label>
    <div class=""col-sm-4"">
      <select class=""form-control"" name=""rolloverprivatekeypath"" id=""rolloverprivatekeypath"" placeholder=""Encryption Certificate"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""The path to your rollover private key certificate (.pfx file). This allows you to continue to decrypt transactions that are signed with this certificate after it has been replaced."" onchange=""javascript:rsb.connect.checkCertSelection($(this));"" certificate='{ ""password"": ""#as2profileSettings #rolloverprivatekeypassword"" }' subject-container=""rolloverprivatekeysubject"">
        <option [as2Settings.rolloverprivatekeypath | equals('', 'selected', '')]></option>"
, false, false), ctxi);
	// The category is set again before this second call, so the call sees Private whatever the
	// previous call left in the input item.
	SetTag.Execute(new SetTag(null, "input.category", "Private", null, null), ctxi);
	// Reuses the out1 item name, now with WriteRolloverKeyOption, which checks each out1.name
	// against rolloverprivatekeypath instead.
	RSBCallKeyWord.Execute(new RSBCallKeyWord("../api/certificates.rsd", "input", "out1", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, WriteRolloverKeyOption, null, null, null), ctxi);
	// Closes the rollover select and writes the rollover password and public domain fields. It
	// stops inside the MDN URL div so that the value chosen next can be written into its input.
	PrintElement.WriteOutput(new PrintElement(@"
        <option value=""rsb:uploadCert"" style=""color:#428bca;"">&nbsp;+ Upload Certificate</option>
      </select>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""rolloverprivatekeypassword"" class=""col-sm-3 control-label"">Rollover Certificate Password:</label>
    <div class=""col-sm-3"">
      <input type=""password"" class=""form-control"" name=""rolloverprivatekeypassword"" id=""rolloverprivatekeypassword"" placeholder=""Certificate Password"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""The password of the rollover private certificate."" value=""[as2Settings.rolloverprivatekeypassword | htmlencode]""/>
    </div>
  </div>
  
  <h4 class=""page-header"">Application URLs</h4>
  
  <div class=""form-group"">
    <label for=""publicdomain"" class=""col-sm-3 control-label"">Public Domain:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""publicdomain"" id=""publicdomain"" placeholder=""Public Domain"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""This should be set to the publicly accessible domain or IP address for your server. The application will use this value to calculate the URLs that can be used for receiving AS2 transactions and MDN responses. In order for these URLs to work as expected, the Public Domain will need to map to the machine where MelmeTro Connect is hosted and your firewall will need to allow traffic from your partners' IP addresses at the port(s) configured."" value=""[as2Settings.publicdomain | htmlencode]""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""asynchronousmdnurl"" class=""col-sm-3 control-label"">Asynchronous MDN URL:</label>
    <div class=""col-sm-4"">"
, false, false), ctxi);
 // A stored asynchronous MDN URL always wins. Otherwise a default is built from page.puburl: when
 // page.puburl ends in a slash, the result is that value followed by pub/ReceiveMDN.rsb.
 if (CheckStatement.EvaluateValue(new CheckStatement(null, "as2Settings.asynchronousmdnurl", "hasvalue", null, null, null, null), ctxi)) {
 SetTag.Execute(new SetTag(null, "page.mdnurl", "[as2Settings.asynchronousmdnurl]", null, null), ctxi);
 } else {
	SetTag.Execute(new SetTag(null, "page.mdnurl", "[page.puburl]pub/ReceiveMDN.rsb", null, null), ctxi);
 }

	// Writes the MDN input and the read-only receiving URL, page.puburl plus pub/Receive.rsb. The
	// checkbox is checked only when enablepublicprofile lowercases to true. The public settings
	// div is hidden only when it lowercases to false, so an empty setting shows that section with
	// the box unchecked. The chunk then opens the public certificate select.
	PrintElement.WriteOutput(new PrintElement(@"
      <input type=""text"" class=""form-control"" name=""asynchronousmdnurl"" id=""asynchronousmdnurl"" placeholder=""Asynchronous MDN URL"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""If you want to receive receipts asynchronously, you must specify the URL where they should be posted. The application is configured to receive asynchronous MDNs at the <strong>ReceiveMDN.rsb</strong> resource."" value=""[page.mdnurl | htmlencode]"" required/>
    </div>
  </div>

  <div class=""form-group"">
    <label class=""col-sm-3 control-label"">Receiving URL:</label>
    <div class=""col-sm-9 settings-text"" id=""receivingurl"">
      [page.puburl | htmlencode]pub/Receive.rsb
    </div>
  </div>

  <div class=""form-group"">
    <div class=""col-sm-6"">
      <div class=""checkbox"">
        <label data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""MelmeTro Connect includes a page where your trading partners can view your AS2 profile. If you choose to publish this URL, provide your partners with the following URL. If this URL cannot be reached, confirm with your network administrator that your public domain is correct and that this destination can be reached from outside of your local network by this location."">
          <input type=""checkbox"" name=""enablepublicprofile"" id=""enablepublicprofile"" value=""true"" data-uncheckvalue=""false"" [as2Settings.enablepublicprofile | tolower | equals('true', 'checked')]/>
          <span>Publish my AS2 profile settings at Public.rst</span>
        </label>
      </div>
    </div>
  </div>

  <div class=""[as2Settings.enablepublicprofile | tolower | equals('false', 'hidden','')]"" id=""publicSettings"">
    <div class=""form-group"">
      <label for=""publiccert"" class=""col-sm-3 control-label"">Public URL:</label>
      <div class=""col-sm-9 settings-text"">
        <a href=""[page.puburl | htmlencode]pub/public.rst"" target=""_blank"" id=""publicurl"">[page.puburl | htmlencode]pub/public.rst</a>
      </div>
    </div>

    <div class=""alert alert-dismissible fade in hidden"" id=""publickeysubject""><button type=""button"" class=""close"" onclick=""$(this).parent().hide();""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>

    <div class=""form-group"">
      <label for=""publickeypath"" class=""col-sm-3 control-label"">Public Certificate:</label>
      <div class=""col-sm-4"">
        <select class=""form-control"" name=""publickeypath"" id=""publickeypath"" placeholder=""Encryption Certificate"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""A certificate with a public key corresponding to the private key certificate. Your partners will use this certificate to verify your signatures and to encrypt messages to you. This file will be linked at the public.rst page for your partners to download."" onchange=""javascript:rsb.connect.checkCertSelection($(this));"" certificate=""{}"" subject-container=""publickeysubject"">
          <option [as2Settings.publickeypath | equals('', 'selected', '')]></option>"
, false, false), ctxi);
	// Switches the category to Public for the third call, so this select lists public certificates
	// rather than private ones.
	SetTag.Execute(new SetTag(null, "input.category", "Public", null, null), ctxi);
	// Uses a separate item name, out2, and WritePublicKeyOption, which compares out2.name with
	// as2Settings.publickeypath.
	RSBCallKeyWord.Execute(new RSBCallKeyWord("../api/certificates.rsd", "input", "out2", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, WritePublicKeyOption, null, null, null), ctxi);
	// Closes the public select and the publicSettings div, then starts the Performance heading.
	// The asterisk in that heading refers to the note at the top of the form.
	PrintElement.WriteOutput(new PrintElement(@"
          <option value=""rsb:uploadCert"" style=""color:#428bca;"">&nbsp;+ Upload Certificate</option>
        </select>
      </div>
    </div>

  </div>

  <h4 class=""page-header"">Performance*</h4>
"
, false, false), ctxi);
 // The choice list is shown only when page.isfree equals false, in any letter case, so FALSE also
 // qualifies. Any other value, an empty one included, falls to the fixed input below.
 if (IfStatement.Evaluate(new IfStatement(null, "page.isfree", "equalsignorecase", "false", null, null), ctxi)) {
	// The values 5, 10, 20, 50 and 100 are counts of files, and -1 is shown as Unlimited. An
	// option is selected only on an exact string match, so a stored value outside this list leaves
	// the browser showing the first option, 5.
	PrintElement.WriteOutput(new PrintElement(@"
    <div class=""form-group"">
      <label for=""maxfilesperpartnerperthread"" class=""col-sm-3 control-label"">Max Files Per Partner:</label>
      <div class=""col-sm-2"">
        <select class=""form-control"" name=""maxfilesperpartnerperthread"" id=""maxfilesperpartnerperthread"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""Set the maximum number of files that are sent each time the application polls a partner's send directory (every 60 seconds) for files to be sent. Use lower values with higher numbers of partners to distribute your send load more evenly."">
          <option value=""5"" [as2Settings.maxfilesperpartnerperthread | equals('5', 'selected')]>5</option>
          <option value=""10"" [as2Settings.maxfilesperpartnerperthread | equals('10', 'selected')]>10</option>
          <option value=""20"" [as2Settings.maxfilesperpartnerperthread | equals('20', 'selected')]>20</option>
          <option value=""50"" [as2Settings.maxfilesperpartnerperthread | equals('50', 'selected')]>50</option>
          <option value=""100"" [as2Settings.maxfilesperpartnerperthread | equals('100', 'selected')]>100</option>
          <option value=""-1"" [as2Settings.maxfilesperpartnerperthread | equals('-1', 'selected')]>Unlimited</option>
        </select>
      </div>
    </div>"
, false, false), ctxi);
 } else {
	// In the other case the field is a text input with a fixed value of 1 and an ispaid attribute,
	// and it ignores the stored maxfilesperpartnerperthread.
	PrintElement.WriteOutput(new PrintElement("\r\n      <div class=\"form-group\">\r\n        <label for=\"maxfilesperpartnerperthread\" class=\"col-sm-3 control-label\">Max Files Per Partner:</label>\r\n        <div class=\"col-sm-2\">\r\n          <input type=\"text\" class=\"form-control\" name=\"maxfilesperpartnerperthread\" id=\"maxfilesperpartnerperthread\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Max Files To Upload\" data-content=\"Set the maximum number of files that are sent each time the application polls a partner's send directory (every 60 seconds) for files to be sent. Use lower values with higher numbers of partners to distribute your send load more evenly.\" value=\"1\" ispaid='true'/>\r\n        </div>\r\n      </div>"
, false, false), ctxi);
 }

	PrintElement.WriteOutput(new PrintElement(@"

  <div class=""form-group"">
    <label for=""maxconcurrentthreads"" class=""col-sm-3 control-label"">Max Threads Per Partner:</label>
    <div class=""col-sm-2"">
      <select class=""form-control"" name=""maxconcurrentthreads"" id=""maxconcurrentthreads"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""Set the maximum number of files the application can send simultaneously to one trading partner. Use this configuration with caution, as it may decrease overall performance of your application."" ispaid=""true"">
        <option value=""1"" [as2Settings.maxconcurrentthreads | equals('1', 'selected')]>1</option>
        <option value=""5"" [as2Settings.maxconcurrentthreads | equals('5', 'selected')]>5</option>
        <option value=""10"" [as2Settings.maxconcurrentthreads | equals('10', 'selected')]>10</option>
        <option value=""20"" [as2Settings.maxconcurrentthreads | equals('20', 'selected')]>20</option>
      </select>
    </div>
  </div>
</form>

<script type=""text/javascript"">
  $(document).ready(function() {
    var form = $(""#as2profileSettings"");
    form.on(""beforeSubmit"", function() {
      var newPrivateCert = form.find(""#privatekeypath"").val();
      var oldPrivateCert = null;
      var newPublicCert = form.find(""#publickeypath"").val();
      var oldPublicCert = null;

      form.find(""#privatekeypath option"").each(function (){
        if (this.defaultSelected == true) {
          oldPrivateCert = this.value;
        }
      });

      form.find(""#publickeypath option"").each(function (){
        if (this.defaultSelected == true) {
          oldPublicCert = this.value;
        }
      });

      if (oldPrivateCert != null && oldPrivateCert.length > 0 && oldPublicCert != null && oldPublicCert.length > 0 ) {
        if (newPrivateCert != oldPrivateCert || newPublicCert != oldPublicCert) {
          if (confirm(""The personal certificate has been changed. Would you like to retain the old certificate as a rollover certificate? The application will use both certificates until this value is cleared."")) {
            form.find(""#rolloverprivatekeypath"").val(oldPrivateCert);
            form.find(""#rolloverprivatekeypassword"").val(form.find(""#privatekeypassword"")\[0\].defaultValue);
            form.find(""#rolloverpublickeypath"").val(oldPublicCert);
          }
        }
      }
      var newName = form.find(""#as2identifier"").val();
      var oldName = form.find(""#as2identifier"")\[0\].defaultValue;
      if (oldName != null && oldName.length > 0 && newName != oldName) {
        return confirm(""Do you want to change the identifier from \"""" + oldName + ""\"" to \"""" + newName + ""\""?"");
      }
    });

    $(""#as2profileSettings #enablepublicprofile"").change(function() {
      if ($(this).attr(""checked"")) {
        $(""#as2profileSettings #publicSettings"").removeClass(""hidden"");
      } else {
        $(""#as2profileSettings #publicSettings"").addClass(""hidden"");
      }
    });

    var rawpublicdomain = $(""#as2profileSettings #publicdomain"").val();
    var asynchronousmdnurl = $(""#as2profileSettings #asynchronousmdnurl"").val();
    var receivingurl = $(""#as2profileSettings #receivingurl"").text();
    var publicurl = $(""#as2profileSettings #publicurl"").text();
    var asyncdomain = rsb.as2Profile.getUrlDomain(asynchronousmdnurl);
    $(""#as2profileSettings #publicdomain"").keyup(function() {
      var publicdomain = $(this).val();
      if (publicdomain != """" && publicdomain != rawpublicdomain) {
        if (asyncdomain != """") {
          $(""#as2profileSettings #asynchronousmdnurl"").val(asynchronousmdnurl.replace(asyncdomain, publicdomain));
        }
        $(""#as2profileSettings #receivingurl"").text(receivingurl.replace([page.publicdomain | jsonescape], publicdomain));
        $(""#as2profileSettings #publicurl"").text(publicurl.replace([page.publicdomain | jsonescape], publicdomain));
        $(""#as2profileSettings #publicurl"").attr(""href"", publicurl.replace([page.publicdomain | jsonescape], publicdomain));
      } else {
        $(""#as2profileSettings #asynchronousmdnurl"").val(asynchronousmdnurl);   
        $(""#as2profileSettings #receivingurl"").text(receivingurl);
        $(""#as2profileSettings #publicurl"").text(publicurl);
        $(""#as2profileSettings #publicurl"").attr(""href"", publicurl);   
      }
    });

    $(""#as2profileSettings #asynchronousmdnurl"").change(function() {
      asynchronousmdnurl = $(this).val();
      asyncdomain = rsb.as2Profile.getUrlDomain(asynchronousmdnurl);
    });
  });
  rsb.as2Profile = rsb.as2Profile || {};
  rsb.as2Profile.getUrlDomain = function(url) {
    var data = url.split('/');
    if (data.length > 2) {
      return data\[2\].split(':')\[0\];
    } else {
      return """";
    }
  }
</script>"
, false, false), ctxi);
}
/// <summary>
/// Returns this instance unchanged, so the root of this page is always the page itself.
/// </summary>
public HelpPageBase GetRootKeyWord() {
HelpPageBase root = this;

 return root;

}
 /// <summary>
 /// Hands this page and the given context to HelpPageBase.ApplyContext; no work of its own is done
 /// here.
 /// </summary>
 public void ExecRSB(ScriptContext ctxi)
  {
    HelpPageBase.ApplyContext(this, ctxi);
  }
 /// <summary>
 /// Writes one option for the current certificate row, adding selected only when out1.name equals
 /// the stored privatekeypath. The name is HTML-encoded both in the value and in the visible text.
 /// When no row matches a non-empty stored path, no option is marked selected.
 /// </summary>
 private static void WritePrivateKeyOption(ScriptContext ctxi_1) {
 if (IfStatement.Evaluate(new IfStatement(null, "out1.name", "equals", "[as2Settings.privatekeypath]", null, null), ctxi_1)) {
	PrintElement.WriteOutput(new PrintElement("\r\n            <option value=\"[out1.name | htmlencode]\" selected>[out1.name | htmlencode]</option>"
, false, false), ctxi_1);
 } else {
	PrintElement.WriteOutput(new PrintElement(@"
              <option value=""[out1.name | htmlencode]"">[out1.name | htmlencode]</option>"
, false, false), ctxi_1);
 }
 }
 /// <summary>
 /// Same as WritePrivateKeyOption but matched against rolloverprivatekeypath; it reads out1 because
 /// the rollover call in Exec reuses that item name.
 /// </summary>
 private static void WriteRolloverKeyOption(ScriptContext ctxi_1) {
 if (IfStatement.Evaluate(new IfStatement(null, "out1.name", "equals", "[as2Settings.rolloverprivatekeypath]", null, null), ctxi_1)) {
	PrintElement.WriteOutput(new PrintElement("\r\n            <option value=\"[out1.name | htmlencode]\" selected>[out1.name | htmlencode]</option>"
, false, false), ctxi_1);
 } else {
	PrintElement.WriteOutput(new PrintElement(@"
              <option value=""[out1.name | htmlencode]"">[out1.name | htmlencode]</option>"
, false, false), ctxi_1);
 }
 }
 /// <summary>
 /// Writes the public certificate options from out2.name, selecting the one equal to publickeypath.
 /// It must read out2 because that is the item name the public certificates call in Exec uses.
 /// </summary>
 private static void WritePublicKeyOption(ScriptContext ctxi_1) {
 if (IfStatement.Evaluate(new IfStatement(null, "out2.name", "equals", "[as2Settings.publickeypath]", null, null), ctxi_1)) {
	PrintElement.WriteOutput(new PrintElement("\r\n              <option value=\"[out2.name | htmlencode]\" selected>[out2.name | htmlencode]</option>"
, false, false), ctxi_1);
 } else {
	PrintElement.WriteOutput(new PrintElement(@"
                <option value=""[out2.name | htmlencode]"">[out2.name | htmlencode]</option>"
, false, false), ctxi_1);
 }
 }
}

}
