/*
 * Renders the settings page for a port that encodes or decodes messages with OpenPGP, writing HTML
 * in fixed chunks through PrintElement into the given script context. Exec first sets a framing
 * header when running at the top level and runs two included modal templates. It then streams the
 * form. Between chunks it calls openpgpportListPGPKey once to fill a temporary pgpkeys collection,
 * loops over that collection four times to fill the key drop-downs, and unsets it after the last
 * loop. A trailing script block wires up the radio buttons, checkboxes and key dialogs in the
 * browser.
 */
using QuadeRix;
using System;
using System.Web;
using MelmeTro;

namespace MelmeTro.includes {
    using System.Configuration;

    
/// <summary>
/// Page class with no fields of its own; everything Exec reads comes from the ScriptContext it is
/// given, and GetRootKeyWord and ExecRSB hand this same instance to the keyword machinery.
/// </summary>
internal sealed class openpgpPortSettingsForm_rst : HelpPageBase, IKeywordResolver {
        
        public openpgpPortSettingsForm_rst() 
                : 
                base(null, null, null, @"*") {
        }
        
        /// <summary>
        /// Order matters here: the header is set before any markup is written, and pgpkeys is
        /// filled before the first drop-down loop and removed only after the fourth, because all
        /// four loops read it.
        /// </summary>
        protected internal override void Exec(ScriptContext ctxi) {
            IFileAccessor context = ContextFactory.CreateWrapper();
            // The header step is skipped when no wrapper is returned or the format depth exceeds
            // 1; for example, depth 1 sets the header and depth 2 does not. Checking null first
            // also keeps CreateResponse from being called on a null context.
            bool isNested = ((context == null) 
                        || (ctxi.Format.Validity.Depth() > 1));
            if (!(isNested)) {
                IDirectoryWriter response = context.CreateResponse();
                // X-Frame-Options SAMEORIGIN tells browsers to allow this response inside a frame
                // only on a page of the same origin.
                response.SetHeader(@"X-Frame-Options", @"SAMEORIGIN");
            }
            // Both includes run before the form is written, so their output comes first. The
            // script at the end opens elements with the ids createPGPKeyModal and
            // importPGPKeyModal.
            IncludeHandler.ExecuteIncluded(new IncludeHandler(@"createPGPKeyModal.rst", null, I()), ctxi);
            IncludeHandler.ExecuteIncluded(new IncludeHandler(@"importPGPKeytModal.rst", null, I()), ctxi);
            // The form sends a PUT to api/ports.rsd. Each bracketed pipe expression case-folds a
            // port value and emits checked, selected, disabled or hidden. For example, operation
            // "Decode" becomes "decode", which checks the Decode radio and hides every
            // encode-group block. Each algorithm select gets disabled unless its use flag folds to
            // "true". 3DES is also selected for a stored TRIPLEDES, and CAST5 for CAST. The
            // checkboxes call onCBChanged to enable or disable their select, and encodeCheck to
            // keep at least one of encrypt and sign checked.
            PrintElement.WriteOutput(new PrintElement(@"

<form class=""form-horizontal form-settings sync-changes"" id=""openpgpPortSettings"" name=""openpgpPortSettings"" role=""form"" action=""api/ports.rsd"" method=""PUT"" autocomplete=""off"" data-success-message=""Port profile was saved."">
  
  <input type=""password"" name=""no-password"" class=""rsb-form-nosubmit"" value="""" style=""display:none""/>
  <input type=""hidden"" name=""portid"" id=""settingsPortId"" value=""[page.currentportid]""/>

  <h4 class=""page-header"">Configuration</h4>

  [SaveChanges()]

  <div class=""form-group"">
    <label for=""portid"" class=""col-sm-3 control-label"">Port Id:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" id=""portid"" placeholder=""Port ID"" value=""[port.portid | htmlencode]"" readonly/>
    </div>
  </div>

  <div class=""form-group"">    
    <label for=""operation"" class=""col-sm-3 control-label"">Operation:</label>
    <div class=""col-sm-8"">
      <label class=""radio-inline col-sm-4"">
        <input type=""radio"" name=""operation"" id=""operation_encode"" value=""Encode"" [port.operation | tolower | equals('encode', 'checked')]/>
        Encode
      </label>
      <label class=""radio-inline col-sm-4"">
        <input type=""radio"" name=""operation"" id=""operation_decode"" value=""Decode"" [port.operation | tolower | equals('decode', 'checked')]/>
        Decode
      </label>
    </div>
  </div>

  <h4 class=""page-header"">Message Settings</h4>
  
  <div class=""alert alert-danger alert-dismissible fade in encode-group [port.operation | tolower | equals('decode', 'hidden')]"" id=""encryptselectionstatus""><button type=""button"" class=""close"" onclick=""$(this).parent().addClass('hidden');""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content>You must select at least one of the options (encrypt/sign) to process messages.</content></div>

  <div class=""form-group encode-group [port.operation | tolower | equals('decode', 'hidden')]"">
    <label for=""url"" class=""col-sm-3 control-label"">Message Security:</label>
    <div class=""col-sm-8"">
      <div class=""checkbox checkbox-inline col-sm-4"">
        <label>
          <input type=""checkbox"" name=""useencryption"" id=""useencryption"" onclick=""rsb.openpgpPort.onCBChanged('#useencryption', '#encryptionalgorithm');rsb.openpgpPort.encodeCheck('#useencryption');"" value=""true"" data-uncheckvalue=""false"" [port.useencryption | tolower | equals('true', 'checked')]/>
          Encrypt message
        </label>
      </div>
      <div class=""checkbox checkbox-inline col-sm-4"">
        <label>
          <input type=""checkbox"" name=""usesigning"" id=""usesigning"" onclick=""rsb.openpgpPort.onCBChanged('#usesigning', '#signaturealgorithm');rsb.openpgpPort.encodeCheck('#usesigning');"" value=""true"" data-uncheckvalue=""false"" [port.usesigning | tolower | equals('true', 'checked')]/>
          Sign message
        </label>
      </div>
    </div>
  </div>
  
  <div class=""form-group encode-group [port.operation | tolower | equals('decode', 'hidden')]"">
    <label for=""url"" class=""col-sm-3 control-label"">Compression:</label>
    <div class=""col-sm-4"">
      <div class=""checkbox checkbox-inline"">
        <label>
          <input type=""checkbox"" name=""usecompression"" id=""usecompression"" onclick=""rsb.openpgpPort.onCBChanged('#usecompression', '#compressionmethod')"" value=""true"" data-uncheckvalue=""false"" [port.usecompression | tolower | equals('true', 'checked')]/>
          Compress message
        </label>
      </div>
    </div>
  </div>
  
  <div class=""form-group encode-group [port.operation | tolower | equals('decode', 'hidden')]"">
    <label for=""encryptionalgorithm"" class=""col-sm-3 control-label"">Encryption Algorithm:</label>
    <div class=""col-sm-2"">
      <select class=""form-control"" name=""encryptionalgorithm"" id=""encryptionalgorithm"" [port.useencryption | tolower | notequals('true', 'disabled')]>
        <option value=""3DES""     [port.encryptionalgorithm | toupper | equals('3DES',     'selected')] [port.encryptionalgorithm | toupper | equals('TRIPLEDES', 'selected')]>3DES</option>
        <option value=""AES128""   [port.encryptionalgorithm | toupper | equals('AES128',   'selected')]>AES128</option>
        <option value=""AES192""   [port.encryptionalgorithm | toupper | equals('AES192',   'selected')]>AES192</option>
        <option value=""AES256""   [port.encryptionalgorithm | toupper | equals('AES256',   'selected')]>AES256</option>
        <option value=""BLOWFISH"" [port.encryptionalgorithm | toupper | equals('BLOWFISH', 'selected')]>BLOWFISH</option>
        <option value=""CAST5""    [port.encryptionalgorithm | toupper | equals('CAST5',    'selected')] [port.encryptionalgorithm | toupper | equals('CAST', 'selected')]>CAST5</option>
        <option value=""IDEA""     [port.encryptionalgorithm | toupper | equals('IDEA',     'selected')]>IDEA</option>
        <option value=""TWOFISH""  [port.encryptionalgorithm | toupper | equals('TWOFISH',  'selected')]>TWOFISH</option>
      </select>
    </div>
  </div>

  <div class=""form-group encode-group [port.operation | tolower | equals('decode', 'hidden')]"">
    <label for=""signaturealgorithm"" class=""col-sm-3 control-label"">Signature Algorithm:</label> 
    <div class=""col-sm-2"">
      <select class=""form-control"" name=""signaturealgorithm"" id=""signaturealgorithm"" [port.usesigning | tolower | notequals('true', 'disabled')]>
        <option value=""MD5""       [port.signaturealgorithm | toupper | equals('MD5',       'selected')]>MD5</option>
        <option value=""RIPEMD160"" [port.signaturealgorithm | toupper | equals('RIPEMD160', 'selected')]>RIPEMD160</option>
        <option value=""SHA1""      [port.signaturealgorithm | toupper | equals('SHA1',      'selected')]>SHA1</option>
        <option value=""SHA224""    [port.signaturealgorithm | toupper | equals('SHA224',    'selected')]>SHA224</option>
        <option value=""SHA256""    [port.signaturealgorithm | toupper | equals('SHA256',    'selected')]>SHA256</option>
        <option value=""SHA384""    [port.signaturealgorithm | toupper | equals('SHA384',    'selected')]>SHA384</option>
        <option value=""SHA512""    [port.signaturealgorithm | toupper | equals('SHA512',    'selected')]>SHA512</option>
      </select>
    </div>
  </div>

  <div class=""form-group encode-group [port.operation | tolower | equals('decode', 'hidden')]"">
    <label for=""compressionmethod"" class=""col-sm-3 control-label"">Compression Method:</label>
    <div class=""col-sm-2"">
      <select class=""form-control"" name=""compressionmethod"" id=""compressionmethod"" [port.usecompression | tolower | notequals('true', 'disabled')]>
        <option value=""ZIP""   [port.compressionmethod | toupper | equals('ZIP', 'selected')]>ZIP</option>
        <option value=""ZLIB""  [port.compressionmethod | toupper | equals('ZLIB', 'selected')]>ZLIB</option>
        <option value=""BZIP2"" [port.compressionmethod | toupper | equals('BZIP2', 'selected')]>BZIP2</option>
      </select>
    </div>
  </div>

  <div class=""form-group"">
    <div class=""col-sm-12"">
      <div class=""checkbox"">
        <label>
          <input type=""checkbox"" name=""enableoverwrite"" id=""enableoverwrite"" value=""true"" data-uncheckvalue=""false"" [port.enableoverwrite | tolower | equals('true', 'checked')]/>
          Overwrite existing files
        </label>
      </div>
    </div>
  </div>


  <h4 class=""page-header"">Keys</h4>

  <div class=""form-group"">
    <label for=""homedirectory"" class=""col-sm-3 control-label"">Home Directory:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""homedirectory"" id=""homedirectory"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Home Directory"" data-content=""The per-user home directory where PGP keys are stored."" value=""[port.homedirectory | htmlencode]""/>
    </div>
  </div>

  ", false, false), ctxi);
            {
                // The embedded [port.portid] limits the listing to this port's keys.
                string callTarget = @"openpgpportListPGPKey?portid=[port.portid]";
                // The callback below reads each listed key through this output name as
                // out1.userid, out1.keyid and out1.hassecretkey.
                string outputName = @"out1";
                string metaName = @"_meta";
                string scriptPath = I();
                string scriptName = b();
                bool flag = false;
                // Runs once for each listed key and copies its three fields into parallel pgpkeys
                // entries under the same _index. Entry n of userid, keyid and hassecretkey
                // therefore always describes the same key, and the later loops rely on this when
                // they pair a userid with its hassecretkey flag.
                ItemCallback storeKey = delegate (ScriptContext ctxi_1) {
                    SetTag.Execute(new SetTag(null, @"pgpkeys.userid#[_index]", @"[out1.userid]", null, null), ctxi_1);
                    SetTag.Execute(new SetTag(null, @"pgpkeys.keyid#[_index]", @"[out1.keyid]", null, null), ctxi_1);
                    SetTag.Execute(new SetTag(null, @"pgpkeys.hassecretkey#[_index]", @"[out1.hassecretkey]", null, null), ctxi_1);
                };
                // The call passes storeKey as the per-item callback, so pgpkeys exists only after
                // this statement finishes.
                RSBCallKeyWord.Execute(new RSBCallKeyWord(callTarget, null, outputName, metaName, null, null, null, null, null, null, null, null, null, null, null, null, null, scriptPath, scriptName, null, null, null, null, null, null, flag, null, storeKey, null, null, null), ctxi);
            }
            // Opens the encryption key select and leaves it open for the loop that follows. "Not
            // Specified" has an empty value and is selected when the stored id is empty, because
            // toupper of "" still equals ''.
            PrintElement.WriteOutput(new PrintElement(@"

  <div class=""form-group encode-group [port.operation | tolower | equals('decode', 'hidden')]"">
    <label for=""encryptionkeyid"" class=""col-sm-3 control-label"">Encryption Key:</label>
    <div class=""col-sm-4"">
      <select class=""form-control"" name=""encryptionkeyid"" id=""encryptionkeyid"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""The user Id of the key."">
        <option value="""" [port.encryptionkeyid | toupper | equals('', 'selected')]>Not Specified</option>", false, false), ctxi);
            // Adds one option for every listed key, including keys with only a public part. Value
            // and text are the html-encoded user id. The option is selected when
            // port.encryptionkeyid equals that user id exactly; there is no case folding here,
            // unlike the algorithm selects.
            EnumKeyword.ExecuteItem(new EnumKeyword(null, @"pgpkeys.userid", null, null, null, null, null, null, false, null, delegate (ScriptContext ctxi_1) {
                PrintElement.WriteOutput(new PrintElement(@"
          <option value=""[pgpkeys.userid#[_index] | htmlencode]"" [port.encryptionkeyid | equals('[pgpkeys.userid#[_index]]', 'selected', '')]>[pgpkeys.userid#[_index] | htmlencode]</option>", false, false), ctxi_1);
            }, null), ctxi);
            // Closes the encryption select and opens the verification select, which is shown only
            // for Decode. The Import Key buttons open the import modal. On success, a one-time
            // handler adds each imported user id to the encryption and verification lists, and
            // adds it to the decryption and signing lists only when hassecretkey lowercases to
            // "true". This matches the server-side filter.
            PrintElement.WriteOutput(new PrintElement(@"
      </select>
    </div>
    
    <div class=""btn-group"">
      <button type=""button"" class=""btn btn-default"" data-toggle=""dropdown"" aria-haspopup=""true"" aria-expanded=""false"" onclick=""rsb.openpgpPort.showImportPGPKeytModal()"">
        <i class=""fa fa-lock""></i> Import Key</span>
      </button>
    </div>
  </div>

  <div class=""form-group decode-group [port.operation | tolower | equals('encode', 'hidden')]"">
    <label for=""verificationkeyid"" class=""col-sm-3 control-label"">Verification Key:</label>
    <div class=""col-sm-4"">
      <select class=""form-control"" name=""verificationkeyid"" id=""verificationkeyid"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""The user Id of the key."">
        <option value="""" [port.verificationkeyid | toupper | equals('', 'selected')]>Not Specified</option>", false, false), ctxi);
            // Same list as for encryption, matched against port.verificationkeyid; every key
            // qualifies, since verification needs only a public part.
            EnumKeyword.ExecuteItem(new EnumKeyword(null, @"pgpkeys.userid", null, null, null, null, null, null, false, null, delegate (ScriptContext ctxi_1) {
                PrintElement.WriteOutput(new PrintElement(@"
          <option value=""[pgpkeys.userid#[_index] | htmlencode]"" [port.verificationkeyid | equals('[pgpkeys.userid#[_index]]', 'selected', '')]>[pgpkeys.userid#[_index] | htmlencode]</option>", false, false), ctxi_1);
            }, null), ctxi);
            // The decryption select calls keyChanged on change, so the Export Key link always
            // follows the chosen user id.
            PrintElement.WriteOutput(new PrintElement(@"
      </select>
    </div>
    
    <div class=""btn-group"">
      <button type=""button"" class=""btn btn-default"" data-toggle=""dropdown"" aria-haspopup=""true"" aria-expanded=""false"" onclick=""rsb.openpgpPort.showImportPGPKeytModal()"">
        <i class=""fa fa-lock""></i> Import Key</span>
      </button>
    </div>
  </div>

  <div class=""form-group decode-group [port.operation | tolower | equals('encode', 'hidden')]"">
    <label for=""decryptionkeyid"" class=""col-sm-3 control-label"">Decryption Key:</label>
    <div class=""col-sm-4"">
      <select class=""form-control"" name=""decryptionkeyid"" id=""decryptionkeyid"" onchange=""rsb.openpgpPort.keyChanged('#decryptionkeyid', '#decryptionkeyexport')"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""The hex-encoded, 4-byte key Id. It is same as last 4 bytes of the fingerprint (Ex. 89C9D7B1)."">
        <option value="""" [port.decryptionkeyid | toupper | equals('', 'selected')]>Not Specified</option>", false, false), ctxi);
            // Only keys with a secret part are offered, because decryption needs one.
            EnumKeyword.ExecuteItem(new EnumKeyword(null, @"pgpkeys.userid", null, null, null, null, null, null, false, null, delegate (ScriptContext ctxi_1) {
                // The flag comparison ignores case, so "True" and "true" both pass, and "False" or
                // an empty flag skips the key.
                if (IfStatement.Evaluate(new IfStatement(null, @"pgpkeys.hassecretkey#[_index]", @"equalsignorecase", @"True", null, null), ctxi_1)) {
                    PrintElement.WriteOutput(new PrintElement(@"
            <option value=""[pgpkeys.userid#[_index] | htmlencode]"" [port.decryptionkeyid | equals('[pgpkeys.userid#[_index]]', 'selected', '')]>[pgpkeys.userid#[_index] | htmlencode]</option>", false, false), ctxi_1);
                }
            }, null), ctxi);
            // The passphrase box is prefilled with the stored passphrase. Create Key opens the
            // create modal. On success it adds the new user id to all four selects, then puts the
            // id in the select and the passphrase in the box for this row. addNewKey appends an
            // option only when no existing option has the same text, so repeated imports or
            // creations do not duplicate entries.
            PrintElement.WriteOutput(new PrintElement(@"
      </select>
    </div>
    <label for=""decryptionkeypassphrase"" class=""col-sm-1 control-label"">Passphrase:</label>
    <div class=""col-sm-2"">
      <input type=""password"" class=""form-control"" name=""decryptionkeypassphrase"" id=""decryptionkeypassphrase"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Passphrase"" data-content=""The passphrase for the key's secret key (if any)."" value=""[port.decryptionkeypassphrase | htmlencode]""/>
    </div>
    
    <div class=""btn-group"">
      <button type=""button"" class=""btn btn-default dropdown-toggle"" data-toggle=""dropdown"" aria-haspopup=""true"" aria-expanded=""false"">
        <i class=""fa fa-lock""></i> Import/Export <span class=""caret""></span>
      </button>
      <ul class=""dropdown-menu"">
        <li><a href=""javascript:void(0);"" onclick=""rsb.openpgpPort.showImportPGPKeytModal()"">Import Key</a></li>
        <li><a id=""decryptionkeyexport"" target=""_blank"" href=""javascript:void(0);"">Export Key</a></li>
        <li role=""separator"" class=""divider""></li>
        <li><a href=""javascript:void(0);"" onclick=""rsb.openpgpPort.showCreatePGPKeyModal('#decryptionkeyid', '#decryptionkeypassphrase')"">Create Key</a></li>
      </ul>
    </div>
  </div>
  
  <div class=""form-group encode-group [port.operation | tolower | equals('decode', 'hidden')]"">
    <label for=""signingkeyid"" class=""col-sm-3 control-label"">Signing Key:</label>
    <div class=""col-sm-4"">
      <select class=""form-control"" name=""signingkeyid"" id=""signingkeyid"" onchange=""rsb.openpgpPort.keyChanged('#signingkeyid', '#signingkeyexport')"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""The hex-encoded, 4-byte key Id. It is same as last 4 bytes of the fingerprint (Ex. 89C9D7B1)."">
        <option value="""" [port.signingkeyid | toupper | equals('', 'selected')]>Not Specified</option>", false, false), ctxi);
            // Signing, like decryption, lists only keys whose hassecretkey equals "True" ignoring
            // case.
            EnumKeyword.ExecuteItem(new EnumKeyword(null, @"pgpkeys.userid", null, null, null, null, null, null, false, null, delegate (ScriptContext ctxi_1) {
                if (IfStatement.Evaluate(new IfStatement(null, @"pgpkeys.hassecretkey#[_index]", @"equalsignorecase", @"True", null, null), ctxi_1)) {
                    PrintElement.WriteOutput(new PrintElement(@"
            <option value=""[pgpkeys.userid#[_index] | htmlencode]"" [port.signingkeyid | equals('[pgpkeys.userid#[_index]]', 'selected', '')]>[pgpkeys.userid#[_index] | htmlencode]</option>", false, false), ctxi_1);
                }
            }, null), ctxi);
            // Closes the signing select and adds its passphrase box, prefilled from
            // port.signingkeypassphrase.
            PrintElement.WriteOutput(new PrintElement(@"
      </select>
    </div>
    <label for=""signingkeypassphrase"" class=""col-sm-1 control-label"">Passphrase:</label>
    <div class=""col-sm-2"">
      <input type=""password"" class=""form-control"" name=""signingkeypassphrase"" id=""signingkeypassphrase"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Passphrase"" data-content=""The passphrase for the key's secret key (if any)."" value=""[port.signingkeypassphrase | htmlencode]""/>
    </div>
", false, false), ctxi);
            // Placed after the fourth loop, so the collection is dropped only once every select
            // has read it. Moving it above any of the loops would leave the later selects without
            // pgpkeys entries.
            UnsetElement.Unset(new UnsetElement(@"pgpkeys", null, null), ctxi);
            // On page load the script does four things. Clicking a radio swaps the hidden class
            // between encode-group and decode-group. encodeCheck runs at load only when the
            // operation folds to "encode". Both export links are built for the preselected keys.
            // encodeCheck shows the alert and re-checks the box just clicked when neither encrypt
            // nor sign is checked; for example, unchecking sign while encrypt is off leaves sign
            // checked. keyChanged puts the URI-encoded user id and an underscore-sanitized .gpg
            // filename in the export link, or resets the link when the select is empty.
            PrintElement.WriteOutput(new PrintElement(@"
    <div class=""btn-group"">
      <button type=""button"" class=""btn btn-default dropdown-toggle"" data-toggle=""dropdown"" aria-haspopup=""true"" aria-expanded=""false"">
        <i class=""fa fa-lock""></i> Import/Export <span class=""caret""></span>
      </button>
      <ul class=""dropdown-menu"">
        <li><a href=""javascript:void(0);"" onclick=""rsb.openpgpPort.showImportPGPKeytModal()"">Import Key</a></li>
        <li><a id=""signingkeyexport"" target=""_blank"" href=""javascript:void(0);"">Export Key</a></li>
        <li role=""separator"" class=""divider""></li>
        <li><a href=""javascript:void(0);"" onclick=""rsb.openpgpPort.showCreatePGPKeyModal('#signingkeyid', '#signingkeypassphrase')"">Create Key</a></li>
      </ul>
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
</form>

<script id=""scriptInit"" type=""text/javascript"">
  $(document).ready(function() {
    $(""#operation_encode"").click(function() {
      $("".encode-group"").removeClass(""hidden"");
      $("".decode-group"").addClass(""hidden"");
      rsb.openpgpPort.encodeCheck('#usesigning');
    });

    $(""#operation_decode"").click(function() {
      $("".encode-group"").addClass(""hidden"");
      $("".decode-group"").removeClass(""hidden"");
    });
    [port.operation | tolower | equals('encode', 'rsb.openpgpPort.encodeCheck(""#usesigning"");')]
    rsb.openpgpPort.keyChanged('#decryptionkeyid', '#decryptionkeyexport');
    rsb.openpgpPort.keyChanged('#signingkeyid', '#signingkeyexport');
  });

  rsb.openpgpPort = rsb.openpgpPort || {};

  rsb.openpgpPort.encodeCheck = function(curcb) {
    var encryptchecked = $(""#useencryption"").attr(""checked"");
    var signchecked = $(""#usesigning"").attr(""checked"");
    if ((!encryptchecked || encryptchecked == ""false"") && (!signchecked || signchecked == ""false"")) {
      $(""#encryptselectionstatus"").removeClass(""hidden"");
      $(curcb).attr(""checked"", ""true"");
    } else {
      $(""#encryptselectionstatus"").addClass(""hidden"");
    }
  }

  rsb.openpgpPort.onCBChanged = function() {
    if (arguments.length > 1) {
      if ($(arguments\[0\]).attr(""checked"")) {
        for(var i = 1; i < arguments.length; i++) { 
          $(arguments\[i\]).removeAttr(""disabled"");
        }
      } else {
        for(var i = 1; i < arguments.length; i++){ 
          $(arguments\[i\]).attr(""disabled"", ""disabled"");
        }
      }
    }
  }

  rsb.openpgpPort.showCreatePGPKeyModal = function(key, passphrase) {
    $('#createPGPKeyModal').find(""#createPGPKeyForm"").one(""success"", function (e, result) {
      $('#createPGPKeyModal').modal('hide');
      rsb.openpgpPort.addNewKey($(""#encryptionkeyid""), result\[""userid""\]);
      rsb.openpgpPort.addNewKey($(""#verificationkeyid""), result\[""userid""\]);
      rsb.openpgpPort.addNewKey($(""#decryptionkeyid""), result\[""userid""\]);
      rsb.openpgpPort.addNewKey($(""#signingkeyid""), result\[""userid""\]);
      $(key).val(result\[""userid""\]);
      $(passphrase).val(result\[""passphrase""\]);
    }); 
    $('#createPGPKeyModal').modal();
  }

  rsb.openpgpPort.showImportPGPKeytModal = function() {
    $('#importPGPKeyModal').find(""#importPGPKeyForm"").one(""success"", function (e, result) {
      $('#importPGPKeyModal').modal('hide');
      if (result\[""items""\] && result\[""items""\].length > 0) {
        for (var index = 0; index < result\[""items""\].length; index++) {
          var userId = result\[""items""\]\[index\]\[""userid""\];
          rsb.openpgpPort.addNewKey($(""#encryptionkeyid""), userId);
          rsb.openpgpPort.addNewKey($(""#verificationkeyid""), userId);
          if (result\[""items""\]\[index\]\[""hassecretkey""\].toLowerCase() == ""true"") {
            rsb.openpgpPort.addNewKey($(""#decryptionkeyid""), userId);
            rsb.openpgpPort.addNewKey($(""#signingkeyid""), userId);
          }
        }
      }
    });
    $('#importPGPKeyModal').modal();
  }

  rsb.openpgpPort.keyChanged = function(key, exportlink) {
    var userId = $(key).val();
    if (userId && userId.length > 0) {
      var filename = userId.replace(new RegExp('\[\\\\|/|:|\\\\*|\\\\?|""|<|>|\\||~|\\\\s\]', 'gm'), '_');
      $(exportlink).attr(""href"", ""src/exportPGPKey.rst?&portid=[port.portid]&userid="" + encodeURIComponent(userId) + ""&filename="" + filename + "".gpg"");
    } else {
      $(exportlink).attr(""href"", ""javascript:void(0);"");
    }
  }

  rsb.openpgpPort.addNewKey = function(obj, value) {
  if (obj && value) {
    var duplicate = false;
    obj.find(""option"").each(function() {
      if ($(this).text() == value) {
        duplicate = true;
      }
    });

    if (!duplicate) {
      $(obj).append($(""<option>"").val(value).text(value));
    }
  }
}
</script>", false, false), ctxi);
        }

        /// <summary>
        /// Returns this same page instance.
        /// </summary>
        public HelpPageBase GetRootKeyWord() {
            return this;
        }

        /// <summary>
        /// Passes this page and the incoming context to HelpPageBase.ApplyContext; no other work is
        /// done here.
        /// </summary>
        public void ExecRSB(ScriptContext ctxi) {
            HelpPageBase.ApplyContext(this, ctxi);
        }
    }
}
