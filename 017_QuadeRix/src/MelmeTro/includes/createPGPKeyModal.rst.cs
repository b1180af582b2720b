using QuadeRix;

namespace MelmeTro.includes
{
	/// <summary>
	/// Creates an OpenPGP key pair for the current port through src/createPGPKey.rsb; the port page takes the new key id and passphrase from the result.
	/// </summary>
	internal sealed class createPGPKeyModal_rst : HelpPageBase, IKeywordResolver
	{
		public createPGPKeyModal_rst() : base(null, null, null, "*")
		{
		}

		protected internal override void Exec(ScriptContext ctxi)
		{
			PrintElement.WriteOutput(new PrintElement(@"
<div class=""modal fade"" id=""createPGPKeyModal"" tabindex=""-1"" role=""dialog"" aria-labelledby=""createPGPKeyModalLabel"" aria-hidden=""true"">
  <div class=""modal-dialog"">
    <div class=""modal-content"">
      <div class=""modal-header"">
        <button type=""button"" class=""close"" data-dismiss=""modal""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button>
        <h4 class=""modal-title"" id=""createPGPKeyModalLabel"">Create PGP Key</h4>
      </div>
      <div class=""modal-body"">
        <form class=""form-horizontal form-settings"" id=""createPGPKeyForm"" name=""createPGPKeyForm"" role=""form"" action=""src/createPGPKey.rsb"" method=""POST"" autocomplete=""off"" data-success-message=""The key was created."">
          <div class=""form-result-static alert alert-dismissible fade in hidden""><button type=""button"" class=""close"" onclick=""$(this).parent().hide();""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>
          <input type=""hidden"" name=""PortId"" value=""[port.portid | htmlencode]""/>
          <div class=""form-group"">
            <label for=""pgpFirstName"" class=""col-sm-4 control-label"">First Name:</label>
            <div class=""col-sm-8""><input type=""text"" class=""form-control"" name=""FirstName"" id=""pgpFirstName"" required/></div>
          </div>
          <div class=""form-group"">
            <label for=""pgpLastName"" class=""col-sm-4 control-label"">Last Name:</label>
            <div class=""col-sm-8""><input type=""text"" class=""form-control"" name=""LastName"" id=""pgpLastName""/></div>
          </div>
          <div class=""form-group"">
            <label for=""pgpEmail"" class=""col-sm-4 control-label"">Email:</label>
            <div class=""col-sm-8""><input type=""email"" class=""form-control"" name=""Email"" id=""pgpEmail"" required/></div>
          </div>
          <div class=""form-group"">
            <label for=""pgpPassphrase"" class=""col-sm-4 control-label"">Passphrase:</label>
            <div class=""col-sm-8""><input type=""password"" class=""form-control"" name=""Passphrase"" id=""pgpPassphrase"" required/></div>
          </div>
        </form>
      </div>
      <div class=""modal-footer"">
        <button type=""button"" class=""btn btn-default"" data-dismiss=""modal"">Close</button>
        <button type=""button"" class=""btn btn-primary"" onclick=""$('#createPGPKeyForm').submit()"">Create Key</button>
      </div>
    </div>
  </div>
</div>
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
