/*
 * Renders the port settings page as an HTML form that the browser submits with PUT to
 * api/ports.rsd. Exec first sets a frame-options header, then writes the markup in ordered chunks.
 * Bracketed expressions in the markup read the port's stored values to fill inputs and to mark the
 * current choice as selected or checked. The three certificate dropdowns are split around calls to
 * ../api/certificates.rsd. Each call invokes a static callback once per returned certificate, and
 * the callback writes one option, marked selected when out1.name equals the port's stored value
 * for that field.
 */
using System;
using System.Configuration;
using System.Data;
using System.Dynamic;
using System.Web.Security;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.Xsl;
using System.Xml.XPath;
using MelmeTro;
namespace MelmeTro.includes
{
  /// <summary>
  /// Page class that is also its own keyword resolver: GetRootKeyWord returns this instance, and
  /// ExecRSB hands the instance and context to HelpPageBase.ApplyContext. All output goes through
  /// the ScriptContext passed in, and the class keeps no fields, so no state is carried between
  /// requests.
  /// </summary>
  sealed internal class rnifPortSettingsForm_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
    public rnifPortSettingsForm_rst() : base(null, null, null, @"*") { }
    /// <summary>
    /// Writes the whole page in a fixed order: header, first markup chunk, then three rounds of
    /// (set input, query certificates, write closing markup). Each chunk leaves a select element
    /// open or closes one, so moving, dropping or reordering a step produces unbalanced HTML. For
    /// example, the first chunk ends right after the blank encryption-certificate option, and the
    /// listed certificates must come before the Upload Certificate option that closes that select.
    /// </summary>
    protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
      // The wrapper is tested against null before use, so a missing context skips the header and
      // the form is still written.
      QuadeRix.IFileAccessor currentUser_ = QuadeRix.ContextFactory.CreateWrapper();
      // The frame header is sent only when a current context exists and the keyword depth is at
      // most 1, so it is skipped where there is no response to write to.
      if ((null != currentUser_) && !(ctxi.Format.Validity.Depth() > 1))
      {
    // The response object is only obtained and used inside this guarded block; it is not kept for
    // later steps.
    QuadeRix.IDirectoryWriter currentResponse_ = currentUser_.CreateResponse();
      // SAMEORIGIN makes browsers refuse to show this page inside a frame served from another
      // origin. Same-origin framing is still allowed.
      currentResponse_.SetHeader(@"X-Frame-Options", @"SAMEORIGIN");
      }
    // Static markup up to the first certificate dropdown. The select and radio values are matched
    // against lowercased stored values, so stored text in any letter case still picks the right
    // control. For example, a stored ackdeliverytype of "SYNC" becomes "sync", matches
    // equals('sync', ...) and checks the Synchronous radio, even though that radio submits the
    // uppercase value SYNC. Checkboxes carry data-uncheckvalue="false" so an unchecked box has an
    // explicit false value. Inputs with the rsb-form-nosubmit class, such as the read-only Port Id
    // box, are shown but are not part of what is saved. The hidden portid input, filled from
    // page.currentportid, identifies the port. The chunk ends inside the encryption-certificate
    // select, after a blank option that is selected when the stored value is empty.
    QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<form class=""form-horizontal form-settings sync-changes"" id=""rnifPortSettings"" name=""rnifPortSettings"" role=""form"" action=""api/ports.rsd"" method=""PUT"" autocomplete=""off"" data-success-message=""Port profile was saved."">
  
  <input type=""password"" name=""no-password"" class=""rsb-form-nosubmit"" value="""" style=""display:none""/>
  <input type=""hidden"" name=""portid"" id=""settingsPortId"" value=""[page.currentportid]""/>
  
  <h4 class=""page-header"">Configuration</h4>

  [SaveChanges()]

  <div class=""form-group"">
    <label for=""portid"" class=""col-sm-3 control-label"">Port Id:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control rsb-form-nosubmit"" id=""portid"" placeholder=""Port ID"" value=""[port.portid | htmlencode]"" readonly/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""businessidentifier"" class=""col-sm-3 control-label"">Business Identifier:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""businessidentifier"" id=""businessidentifier"" placeholder=""Business Identifier"" value=""[port.businessidentifier | htmlencode]"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""It is specifically the DUNS number for the trading partner."" required/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""businesslocation"" class=""col-sm-3 control-label"">Business Location:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""businesslocation"" id=""businesslocation"" placeholder=""Business Location"" value=""[port.businesslocation | htmlencode]"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""This property describes the location of the receiver for this message. The location is not an address, but may be a city name.""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""url"" class=""col-sm-3 control-label"">Partner URL:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""url"" id=""url"" placeholder=""Partner URL"" value=""[port.url | htmlencode]""/>
    </div>
  </div>

  <h4 class=""page-header"">Connection Info</h4>

  <div class=""form-group"">
    <label for=""rnifversion"" class=""col-sm-3 control-label"">RNIF Version:</label>
    <div class=""col-sm-2"">
      <select class=""form-control"" name=""rnifversion"" id=""rnifversion"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""This property describes which standard version of RNIF was used to generate this message."">
        <option value=""2.0"" [port.rnifversion | tolower | equals('2.0', 'selected')]>2.0</option>
        <option value=""1.1"" [port.rnifversion | tolower | equals('1.1', 'selected')]>1.1</option>
      </select>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""encryptiontype"" class=""col-sm-3 control-label"">Encryption Type:</label>
    <div class=""col-sm-4"">
      <select class=""form-control"" name=""encryptiontype"" id=""encryptiontype"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""RNIF 2.0 allows encryption of a message at three different levels."">
        <option value=""0"" [port.encryptiontype | tolower | equals('0', 'selected')]>No Encryption</option>
        <option value=""1"" [port.encryptiontype | tolower | equals('1', 'selected')]>Encrypt Service Content</option>
        <option value=""2"" [port.encryptiontype | tolower | equals('2', 'selected')]>Encrypt Service Header and Content</option>
      </select>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""security"" class=""col-sm-3 control-label"">Data Signature:</label>
    <div id=""security"" class=""col-sm-8"">
      <label class=""radio-inline col-sm-4"">
        <input type=""radio"" name=""issigndata"" id=""issigndata"" value=""true"" [port.issigndata | tolower | equals('true', 'checked', '')]/>
        Signed
      </label>
      <label class=""radio-inline col-sm-4"">
        <input type=""radio"" name=""issigndata"" id=""isunsigningdata"" value=""false"" [port.issigndata | tolower | equals('false', 'checked', '')]/>
        Unsigned
      </label>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""url"" class=""col-sm-3 control-label"">Receive Message Security:</label>
    <div class=""col-sm-8"">
      <div class=""checkbox checkbox-inline col-sm-4"">
        <label>
          <input type=""checkbox"" name=""requiresignature"" id=""requiresignature"" value=""true"" data-uncheckvalue=""false"" [port.requiresignature | tolower | equals(""true"", ""checked"", """")]>Require Signature
        </label>
      </div>
      <div class=""checkbox checkbox-inline col-sm-4"">
        <label>
          <input type=""checkbox"" name=""requireencryption"" id=""requireencryption"" value=""true"" data-uncheckvalue=""false"" [port.requireencryption | tolower | equals(""true"", ""checked"", """")]>Require Encryption
        </label>
      </div>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""url"" class=""col-sm-3 control-label"">Connection Timeout (Sec):</label>
    <div class=""col-sm-2"">
      <input type=""text"" class=""form-control"" name=""connectiontimeout"" id=""connectiontimeout"" placeholder=""Timeout""  value=""[port.connectiontimeout | htmlencode]""/>
    </div>
  </div>

  <h4 class=""page-header"">Acknowledgments</h4>

  <div class=""form-group"">
    <div class=""col-sm-3"">
      <div class=""checkbox"">
        <label>
          <input type=""checkbox"" name=""autosendack"" id=""autosendack"" value=""true"" data-uncheckvalue=""false"" [port.autosendack | tolower | equals('true', 'checked')]/> Send Acknowledgment Automatically
        </label>
      </div>
    </div>
  </div>

  <div class=""form-group"">
    <div class=""col-sm-3"">
      <div class=""checkbox"">
        <label>
          <input type=""checkbox"" name=""requireack"" id=""requireack"" value=""true"" data-uncheckvalue=""false"" [port.requireack | tolower | equals('true', 'checked')]/> Require Acknowledgment
        </label>
      </div>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""security"" class=""col-sm-3 control-label"">Security:</label>
    <div id=""security"" class=""col-sm-8"">
      <label class=""radio-inline col-sm-4"">
        <input type=""radio"" name=""acksigned"" id=""acksigned"" value=""true"" [port.acksigned | tolower | equals('true', 'checked', '')]/>
        Signed
      </label>
      <label class=""radio-inline col-sm-4"">
        <input type=""radio"" name=""acksigned"" id=""acksigned"" value=""false"" [port.acksigned | tolower | equals('false', 'checked', '')]/>
        Unsigned
      </label>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""security"" class=""col-sm-3 control-label"">Delivery:</label>
    <div id=""security"" class=""col-sm-8"">
      <label class=""radio-inline col-sm-4"">
        <input type=""radio"" name=""ackdeliverytype"" id=""ackdeliverytypesync"" value=""SYNC"" [port.ackdeliverytype | tolower | equals('sync', 'checked', '')]/>
        Synchronous
      </label>
      <label class=""radio-inline col-sm-4"">
        <input type=""radio"" name=""ackdeliverytype"" id=""ackdeliverytypeasync"" value=""ASYNC"" [port.ackdeliverytype | tolower | equals('async', 'checked', '')]/>
        Asynchronous
      </label>
    </div>
  </div>

  <h4 class=""page-header"">Trading Partner Certificates</h4>

  <div class=""alert alert-dismissible fade in hidden"" id=""encryptioncertificatesubject""><button type=""button"" class=""close"" onclick=""$(this).parent().hide();""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>

  <div class=""form-group"">
    <label for=""encryptioncertificate"" class=""col-sm-3 control-label"">Encryption Certificate:</label>
    <div class=""col-sm-4"">
      <select class=""form-control"" name=""encryptioncertificate"" id=""encryptioncertificate"" placeholder=""Encryption Certificate"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""Certificates are required to verify signatures, encrypt send communications, and establish secure (SSL) connections. Your trading partner might choose to use different certificates for different purposes or the same certificate for everything."" onchange=""javascript:rsb.connect.checkCertSelection($(this));"" encryptioncertificate='{}' subject-container=""encryptioncertificatesubject"">
        <option value="""" [port.encryptioncertificate | equals('', 'selected', '')]></option>", false, false), ctxi);
      // The certificate query reads input.category, and this sets it to Public just before the
      // call. Each of the three queries sets it again right before its own call, so none relies on
      // the value left over from an earlier step.
      QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, @"input.category", @"Public", null, null), ctxi);
      // Runs the certificates script with input as its input set and out1 as the name of each
      // returned item. WriteEncryptionCertificateOption runs once per item, so the number of
      // options written equals the number of certificates returned. If none are returned, the
      // select holds only the blank option and the upload entry.
      QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord(@"../api/certificates.rsd", @"input", @"out1", @"_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, new QuadeRix.ItemCallback(WriteEncryptionCertificateOption), null, null, null), ctxi);
      // Closes the encryption-certificate select. The upload entry has the value rsb:uploadCert
      // and always comes after the listed certificates. The markup then opens the
      // verification-certificate select with its own blank option, and on change the browser calls
      // rsb.connect.checkCertSelection with the select that changed.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
        <option value=""rsb:uploadCert"" style=""color:#428bca;"">&nbsp;+ Upload Certificate</option>
      </select>
    </div>
  </div>

  <div class=""alert alert-dismissible fade in hidden"" id=""verificationcertificatesubject""><button type=""button"" class=""close"" onclick=""$(this).parent().hide();""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>

  <div class=""form-group"">
    <label for=""verificationcertificate"" class=""col-sm-3 control-label"">Verification Certificate:</label>
    <div class=""col-sm-4"">
      <select class=""form-control"" name=""verificationcertificate"" id=""verificationcertificate"" placeholder=""Verification Certificate"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""This field may be ignored for most trading partners, since generally the same certificate is used for encrypting and signing data. If no certificate is specified, the application will use the encryption certificate for verifying signatures."" onchange=""javascript:rsb.connect.checkCertSelection($(this));"" verificationcertificate='{}' subject-container=""verificationcertificatesubject"">
        <option value="""" [port.verificationcertificate | equals('', 'selected', '')]></option>", false, false), ctxi);
      // Resets the category before the second certificate query, in the same way as for the
      // encryption dropdown.
      QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, @"input.category", @"Public", null, null), ctxi);
      // Same query as the encryption dropdown, but each item is written by
      // WriteVerificationCertificateOption, which compares against port.verificationcertificate.
      QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord(@"../api/certificates.rsd", @"input", @"out1", @"_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, new QuadeRix.ItemCallback(WriteVerificationCertificateOption), null, null, null), ctxi);
      // Closes the verification select and opens the SSL server certificate select. This select
      // adds an extra option, value "*" labeled Any Certificate, after the blank one. That option
      // is selected only when the stored value is exactly "*", because there is no tolower step
      // here.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
        <option value=""rsb:uploadCert"" style=""color:#428bca;"">&nbsp;+ Upload Certificate</option>
      </select>
    </div>
  </div>

  <div class=""alert alert-dismissible fade in hidden"" id=""sslservercertificatesubject""><button type=""button"" class=""close"" onclick=""$(this).parent().hide();""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>

  <div class=""form-group"">
    <label for=""sslservercertificate"" class=""col-sm-3 control-label"">SSL Server Certificate:</label>
    <div class=""col-sm-4"">
      <select class=""form-control"" name=""sslservercertificate"" id=""sslservercertificate"" placeholder=""SSL Server Certificate"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""This field is optional and only needs to be set if your trading partner has an SSL URL. Select <strong>Any Certificate</strong> to accept any certificate presented by the server. Use this setting with caution: The certificate verifies that you are connecting to the intended server."" onchange=""javascript:rsb.connect.checkCertSelection($(this));"" sslservercertificate='{}' subject-container=""sslservercertificatesubject"">
        <option value="""" [port.sslservercertificate | equals('', 'selected', '')]></option>
        <option value=""*"" [port.sslservercertificate | equals('*', 'selected', '')]>Any Certificate</option>", false, false), ctxi);
      // Resets the category before the third and last certificate query.
      QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, @"input.category", @"Public", null, null), ctxi);
      // Fills the SSL dropdown through WriteSslServerCertificateOption. A certificate file named
      // like a stored "*" would never come back from the query, so only the Any Certificate option
      // can match that value.
      QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord(@"../api/certificates.rsd", @"input", @"out1", @"_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, new QuadeRix.ItemCallback(WriteSslServerCertificateOption), null, null, null), ctxi);
      // Closes the SSL select with the upload entry, then writes the automation section and closes
      // the form. Numeric fields such as the retry interval and the maximum attempts are plain
      // text inputs filled with HTML-encoded stored values. Nothing in this code checks that they
      // hold numbers.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
        <option value=""rsb:uploadCert"" style=""color:#428bca;"">&nbsp;+ Upload Certificate</option>
      </select>
    </div>
  </div>

  <h4 class=""page-header""><span data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""Automation settings control the behavior of the application when translating is not initiated through the admin console. The application will automatically attempt to translate files that are dropped in the send folder for this port."">Automation Settings</span></h4>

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
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""automationretryinterval"" id=""automationretryinterval"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Retry Interval"" data-content=""If a value of 0 is specified, the application will attempt to resend the file every interval."" value=""[port.automationretryinterval | htmlencode]""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""automationmaxattempts"" class=""col-sm-3 control-label"">Retry Maximum Attempts:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""automationmaxattempts"" id=""automationmaxattempts"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Maximum Attempts"" data-content=""When an error occurs during an automated send transaction, the failed file is appended with a &quot;.failed.?&quot; extension, where &quot;?&quot; is the number of send attempts. After the retry interval specified, the application will attempt to send the file again, incrementing the counter if unsuccessful. After the specified number of attempts, the application will no longer attempt to send the file.<br> If a value of 0 is specified, the application will attempt to send the file indefinitely."" value=""[port.automationmaxattempts | htmlencode]""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""resendinterval"" class=""col-sm-3 control-label"">Resend Interval (minutes):</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""resendinterval"" id=""resendinterval"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Resend Interval"" data-content=""The time that how long the application will wait for asynchronous ACK receipt."" value=""[port.resendinterval | htmlencode]""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""resendmaxattempts"" class=""col-sm-3 control-label"">Resend Maximum Attempts:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""resendmaxattempts"" id=""resendmaxattempts"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Maximum Attempts"" data-content="""" value=""[port.resendmaxattempts | htmlencode]""/>
    </div>
  </div>
</form>", false, false), ctxi);
    }
    /// <summary>
    /// Lets the resolver interface reach this page as its root keyword.
    /// </summary>
    public QuadeRix.HelpPageBase GetRootKeyWord() => this;
    /// <summary>
    /// Delegates execution to the base class, passing this page and the context unchanged.
    /// </summary>
    public void ExecRSB(QuadeRix.ScriptContext ctxi) => QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
    /// <summary>
    /// Callback for one returned certificate in the encryption dropdown. out1 holds the current
    /// item while the callback runs.
    /// </summary>
    static void WriteEncryptionCertificateOption(QuadeRix.ScriptContext ctxi_1) {
      // Compares the item name with the port's stored encryption certificate. For example, if the
      // port stores "partner.cer" and the query returns "a.cer" then "partner.cer", the first call
      // takes the else branch and the second writes the selected option.
      if (QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, @"out1.name", @"equals", @"[port.encryptioncertificate]", null, null), ctxi_1)) {
      // Matching item: writes the option with the selected attribute, using the item name as both
      // its value and its label.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
            <option value=""[out1.name]"" selected>[out1.name]</option>", false, false), ctxi_1);
      }
      else {
        // Non-matching item: writes the same option without selected. If no item matches a
        // non-empty stored value, nothing in this dropdown is selected, so the browser shows the
        // first option, the blank one.
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
              <option value=""[out1.name]"">[out1.name]</option>", false, false), ctxi_1);
      }
      }
    /// <summary>
    /// Callback for the verification dropdown. It has the same shape as the encryption callback but
    /// compares against port.verificationcertificate.
    /// </summary>
    static void WriteVerificationCertificateOption(QuadeRix.ScriptContext ctxi_1) {
      // When the stored verification value is empty, no item name equals it, so the blank option
      // written earlier in the markup stays the selected one.
      if (QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, @"out1.name", @"equals", @"[port.verificationcertificate]", null, null), ctxi_1)) {
      // Writes the matching certificate as the selected option.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
            <option value=""[out1.name]"" selected>[out1.name]</option>", false, false), ctxi_1);
      }
      else {
        // Writes a non-matching certificate as a plain option.
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
              <option value=""[out1.name]"">[out1.name]</option>", false, false), ctxi_1);
      }
      }
    /// <summary>
    /// Callback for the SSL server dropdown, compared against port.sslservercertificate.
    /// </summary>
    static void WriteSslServerCertificateOption(QuadeRix.ScriptContext ctxi_1) {
      // When the stored value is "*", no listed certificate matches, and the Any Certificate
      // option written in the markup keeps the selection.
      if (QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, @"out1.name", @"equals", @"[port.sslservercertificate]", null, null), ctxi_1)) {
      // Writes the matching SSL certificate as the selected option.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
            <option value=""[out1.name]"" selected>[out1.name]</option>", false, false), ctxi_1);
      }
      else {
        // Writes a non-matching SSL certificate as a plain option.
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
              <option value=""[out1.name]"">[out1.name]</option>", false, false), ctxi_1);
      }
      }
  }
}
