/*
 * Renders the install-license modal dialog, choosing between two dialogs from the license state.
 * After the optional X-Frame-Options header it runs config.rst, and only then tests [lic.isbeta].
 * When that test is true, it writes a read-only notice that the app is in beta. Otherwise it
 * writes a form that posts name, email and product key to src/installLicense.rsb, plus steps for
 * manual install that depend on the runtime environment. The install.product and install.file tags
 * are set partway through the output, ahead of the script fragment whose activation link reads
 * them.
 */
using System.Web;
using QuadeRix;

namespace MelmeTro.includes {
internal sealed class installLicenseModal_rst: HelpPageBase, IKeywordResolver {
public installLicenseModal_rst() : base((string)null, (string)null, (string)null, "*") {
	
}


protected internal override void Exec(ScriptContext ctxi) {{
	{
	// A null wrapper skips the header and rendering goes on; the header is set only with a wrapper
	// and a Validity depth of at most 1.
	var ctx = ContextFactory.CreateWrapper();
	{
		var func = ctx == null || ctxi.Format.Validity.Depth() > 1;
		if(!func) {
			var hoe = ctx.CreateResponse();
			hoe.SetHeader("X-Frame-Options", "SAMEORIGIN");
		}
	}
	}
	{
	// Runs before the beta test below, so config.rst comes first and can supply values such as
	// lic.isbeta and the app fields the markup reads.
	IncludeHandler.ExecuteIncluded(new IncludeHandler("config.rst", (string)null, I()), ctxi);
	}
	{
		// Only the exact expression [lic.isbeta]==True picks the beta notice; any other result,
		// including the else path of the notnull test, leads to the install form.
		if(IfStatement.Evaluate(new IfStatement((string)null, (string)null, "notnull", (string)null, "[lic.isbeta]==True", (string)null), ctxi)) {
			// The beta dialog keeps the same installLicenseModal id as the install dialog, so
			// markup that opens the modal by id works in either case, but this one has no form and
			// no submit button.
			PrintElement.WriteOutput(new PrintElement(@"
  <div class=""modal fade"" id=""installLicenseModal"" tabindex=""-1"" role=""dialog"" aria-labelledby=""installLicenseModalLabel"" aria-hidden=""true"">
    <div class=""modal-dialog"">
      <div class=""modal-content"">
        <div class=""modal-header"">
          <button type=""button"" class=""close"" data-dismiss=""modal""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button>
          <h4 class=""modal-title"" id=""installLicenseModalLabel"">Install License</h4>
        </div>
        <div class=""modal-body"">
          <div class=""alert alert-info"" role=""alert"">
            This version of the [app.name] is currently in beta.
          </div>
          <h5>
            Check for a new version at <a href=""http://www.vendor.example/"" target=""_blank"">www.vendor.example</a> today.
          </h5>
        </div>
      </div>
    </div>
  </div>
  ", false, false), ctxi);
		} else {
			// The install form is split across several PrintElement calls so the conditional tags
			// and environment-specific text below can be written into the middle of its help list.
			PrintElement.WriteOutput(new PrintElement(@"
    <div class=""modal fade"" id=""installLicenseModal"" tabindex=""-1"" role=""dialog"" aria-labelledby=""installLicenseModalLabel"" aria-hidden=""true"">
      <div class=""modal-dialog"">
        <div class=""modal-content"">
          <div class=""modal-header"">
            <button type=""button"" class=""close"" data-dismiss=""modal""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button>
            <h4 class=""modal-title"" id=""installLicenseModalLabel"">Install New License</h4>
          </div>
          <div class=""modal-body"">
            <p>
              A valid license is required to use this application. Enter the following information to install your license.
            </p>
            <br/>
            <form id=""installLicenseForm"" name=""installLicenseForm"" class=""form-horizontal form-settings sync-changes"" action=""src/installLicense.rsb"" role=""form"" method=""POST"" autocomplete=""off"" data-success-message=""License installed successfully."" novalidate=""novalidate"">
              <div class=""form-result-static alert alert-dismissible fade in hidden"">
                <button type=""button"" class=""close"" onclick=""$(this).parent().hide();"">
                  <span aria-hidden=""true"">x</span><span class=""sr-only"">Close</span>
                </button>
                <content></content>
                You can manually install the license file for this application by following the steps below:
                
                <ol>
                  <li>", false, false), ctxi);
			{
				// The env value is lower-cased before the compare, so "NET" and "net" both take
				// this branch; for example, with app.licprod "XY" it sets install.product to
				// "XY-A", and on any other env it sets "XY-V".
				if(IfStatement.Evaluate(new IfStatement((string)null, (string)null, "notnull", (string)null, "'[_about.env | tolower]' == 'net'", (string)null), ctxi)) {
					{
					SetTag.Execute(new SetTag((string)null, "install.product", "[app.licprod]-A", (string)null, (string)null), ctxi);
					}
					{
					// On the net branch the license file name is kept in its case; the other
					// branch lower-cases it.
					SetTag.Execute(new SetTag((string)null, "install.file", "[app.licfile]", (string)null, (string)null), ctxi);
					}
				} else {
					{
					SetTag.Execute(new SetTag((string)null, "install.product", "[app.licprod]-V", (string)null, (string)null), ctxi);
					}
					{
					SetTag.Execute(new SetTag((string)null, "install.file", "[app.licfile | tolower]", (string)null, (string)null), ctxi);
					}
				}
			}
			// Writes the install link with an empty href; updateActivationLink fills it in on the
			// client when the install button is pressed.
			PrintElement.WriteOutput(new PrintElement(@"
                    Follow the link to 
                    <a id=""install-link"" href="""" target=""_blank"">Manually Activate the Product License</a>
                  </li>
                  <li>
                    Once here, confirm the information in the form and press download keys.
                  </li>
                  <li>", false, false), ctxi);
			{
				// This second env test uses an equals compare on _about.env with no tolower,
				// unlike the test above, and picks which copy-to folder is shown.
				if(IfStatement.Evaluate(new IfStatement((string)null, "_about.env", "equals", "net", (string)null, (string)null), ctxi)) {
					PrintElement.WriteOutput(new PrintElement(@"
                      Copy the downloaded file to the folder ""%INSTALL_DIR%\www\app_data\"".", false, false), ctxi);
				} else {
					PrintElement.WriteOutput(new PrintElement(@"
                        Copy the downloaded file to the folder ""~/melmetro/connect/"".", false, false), ctxi);
				}
			}
			// The rest of the form holds the name, email and key inputs, each pre-filled through
			// def and htmlencode, and the script that reads the install tags set above.
			PrintElement.WriteOutput(new PrintElement(@"
                  </li>
                </ol>
                <p>
                  If you continue to experience problems installing the license, contact support at <a href='mailto:support@vendor.example'>support@vendor.example</a>.
                </p>
              </div>
              <div class=""form-group"">
                <label for=""name"" class=""col-md-3 control-label"">Name:</label>
                <div class=""col-md-8"">
                  <input id=""activation_name"" type=""text"" class=""form-control"" name=""name"" placeholder=""Name"" value=""[name | def | htmlencode]"" required="""" aria-required=""true"" />
                </div>
              </div>
              
              <div class=""form-group"">
                <label for=""email"" class=""col-md-3 control-label"">Email:</label>
                <div class=""col-md-8"">
                  <input id=""activation_email"" type=""email"" class=""form-control"" name=""email"" placeholder=""Email"" value=""[email | def | htmlencode]"" required="""" aria-required=""true"" />
                </div>
              </div>
              
              <div class=""form-group"">
                <label for=""key"" class=""col-md-3 control-label"">Product Key:</label>
                <div class=""col-md-8"">
                  <input id=""activation_key"" type=""text"" class=""form-control"" name=""key"" placeholder=""XXXX-XXXX-XXXX-XXXX-XXXX"" value=""[key | def | htmlencode]"" required="""" aria-required=""true"" />
                </div>
              </div>
            </form>
          </div>
          <div class=""modal-footer"">
            <button id=""install-lic-btn"" type=""button"" class=""btn btn-primary"" onclick=""updateActivationLink(); $('#installLicenseForm').submit();"" data-loading-text=""Installing..."">Install License</button>
          </div>
          <script type=""text/javascript"">
            $(document).ready(function() {
              $(""#installLicenseForm"").on(""success"", function(event, result) {
                $(""#lic-error"").hide();
                $(""#maxports"").html(result.maxports);
                $(""#productkey"").html(result.productkey);
              });
            });
            
            function updateActivationLink() {
              $(""#install-link"").attr(""href"", ""http://lic.vendor.example/lic/?prod=[install.product]&a=vset&canemail=1&c=2&setup=true&nodeid=[_about.nodeid]&f=[install.file]&sno="" 
                + $(""#activation_key"").val() + ""&email="" + $(""#activation_email"").val() + ""&name="" + $(""#activation_name"").val());
            }
          </script>
        </div>
      </div>
    </div>", false, false), ctxi);
		}
	}
	}
}

/// <summary>
/// Returns this page as the root keyword, typed as HelpPageBase.
/// </summary>
public HelpPageBase GetRootKeyWord() {
	HelpPageBase r = this;
	return r;
}

/// <summary>
/// Passes this page and the context to HelpPageBase.ApplyContext.
/// </summary>
public void ExecRSB(ScriptContext ctxi) {
	HelpPageBase.ApplyContext(this, ctxi);
}



}
}
