using QuadeRix;

namespace MelmeTro.includes
{
	/// <summary>
	/// Creates a self-signed certificate through api/createCert.rsb; the form that opened it gets the new private and public key files, the password and the subject.
	/// </summary>
	internal sealed class createCertModal_rst : HelpPageBase, IKeywordResolver
	{
		public createCertModal_rst() : base(null, null, null, "*")
		{
		}

		protected internal override void Exec(ScriptContext ctxi)
		{
			PrintElement.WriteOutput(new PrintElement(@"
<div class=""modal fade"" id=""createCertModal"" tabindex=""-1"" role=""dialog"" aria-labelledby=""createCertModalLabel"" aria-hidden=""true"">
  <div class=""modal-dialog"">
    <div class=""modal-content"">
      <div class=""modal-header"">
        <button type=""button"" class=""close"" data-dismiss=""modal""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button>
        <h4 class=""modal-title"" id=""createCertModalLabel"">Create Certificate</h4>
      </div>
      <div class=""modal-body"">
        <form class=""form-horizontal form-settings"" id=""createCertForm"" name=""createCertForm"" role=""form"" action=""api/createCert.rsb"" method=""POST"" autocomplete=""off"" data-success-message=""The certificate was created."">
          <div class=""form-result-static alert alert-dismissible fade in hidden""><button type=""button"" class=""close"" onclick=""$(this).parent().hide();""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>
          <div class=""form-group"">
            <label for=""certFilename"" class=""col-sm-4 control-label"">File Name:</label>
            <div class=""col-sm-8""><input type=""text"" class=""form-control"" name=""Filename"" id=""certFilename"" required/></div>
          </div>
          <div class=""form-group"">
            <label for=""certCommonName"" class=""col-sm-4 control-label"">Common Name:</label>
            <div class=""col-sm-8""><input type=""text"" class=""form-control"" name=""CommonName"" id=""certCommonName"" required/></div>
          </div>
          <div class=""form-group"">
            <label for=""certOrganization"" class=""col-sm-4 control-label"">Organization:</label>
            <div class=""col-sm-8""><input type=""text"" class=""form-control"" name=""Organization"" id=""certOrganization""/></div>
          </div>
          <div class=""form-group"">
            <label for=""certEmail"" class=""col-sm-4 control-label"">Email:</label>
            <div class=""col-sm-8""><input type=""email"" class=""form-control"" name=""Email"" id=""certEmail""/></div>
          </div>
          <div class=""form-group"">
            <label for=""certPassword"" class=""col-sm-4 control-label"">Password:</label>
            <div class=""col-sm-8""><input type=""password"" class=""form-control"" name=""Password"" id=""certPassword"" required/></div>
          </div>
        </form>
      </div>
      <div class=""modal-footer"">
        <button type=""button"" class=""btn btn-default"" data-dismiss=""modal"">Close</button>
        <button type=""button"" class=""btn btn-primary"" onclick=""$('#createCertForm').submit()"">Create Certificate</button>
      </div>
    </div>
  </div>
</div>
<script type=""text/javascript"">
  rsb.connect = rsb.connect || {};
  rsb.connect.createCertModal = function(privateKey, password, publicKey, subject) {
    $(""#createCertForm"").one(""success"", function(e, result) {
      $(""#createCertModal"").modal(""hide"");
      $(privateKey).val(result\[""name""\]);
      $(password).val($(""#certPassword"").val());
      $(publicKey).val(result\[""pubname""\]);
      $(subject).val(""CN="" + $(""#certCommonName"").val());
    });
    $(""#createCertModal"").modal(""show"");
  };
</script>
", false, false), ctxi);
		}

		public HelpPageBase GetRootKeyWord()
		{
			return this;
		}

		public void ExecRSB(ScriptContext ctxi)
		{
			ApplyContext(this, ctxi);
		}
	}
}
