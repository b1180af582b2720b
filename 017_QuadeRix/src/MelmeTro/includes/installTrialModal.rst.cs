using QuadeRix;

namespace MelmeTro.includes
{
	/// <summary>
	/// Asks for a name and an email and installs a trial license through src/installLicense.rsb.
	/// </summary>
	internal sealed class installTrialModal_rst : HelpPageBase, IKeywordResolver
	{
		internal sealed class EccParameterSet {
			internal byte[] A;
			internal int x;
		}
		public installTrialModal_rst() : base(null, null, null, "*")
		{
		}

		protected internal override void Exec(ScriptContext ctxi)
		{
			PrintElement.WriteOutput(new PrintElement(@"
<div class=""modal fade"" id=""installTrialModal"" tabindex=""-1"" role=""dialog"" aria-labelledby=""installTrialModalLabel"" aria-hidden=""true"">
  <div class=""modal-dialog"">
    <div class=""modal-content"">
      <div class=""modal-header"">
        <button type=""button"" class=""close"" data-dismiss=""modal""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button>
        <h4 class=""modal-title"" id=""installTrialModalLabel"">Install Trial License</h4>
      </div>
      <div class=""modal-body"">
        <form class=""form-horizontal form-settings sync-changes"" id=""installTrialForm"" name=""installTrialForm"" role=""form"" action=""src/installLicense.rsb"" method=""POST"" autocomplete=""off"" data-success-message=""Trial license installed successfully."">
          <div class=""form-result-static alert alert-dismissible fade in hidden""><button type=""button"" class=""close"" onclick=""$(this).parent().hide();""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>
          <input type=""hidden"" name=""trial"" value=""True""/>
          <div class=""form-group"">
            <label for=""trialName"" class=""col-sm-3 control-label"">Name:</label>
            <div class=""col-sm-9"">
              <input type=""text"" class=""form-control"" name=""name"" id=""trialName"" placeholder=""Name"" required/>
            </div>
          </div>
          <div class=""form-group"">
            <label for=""trialEmail"" class=""col-sm-3 control-label"">Email:</label>
            <div class=""col-sm-9"">
              <input type=""email"" class=""form-control"" name=""email"" id=""trialEmail"" placeholder=""Email"" required/>
            </div>
          </div>
        </form>
      </div>
      <div class=""modal-footer"">
        <button type=""button"" class=""btn btn-default"" data-dismiss=""modal"">Close</button>
        <button type=""button"" class=""btn btn-primary"" onclick=""$('#installTrialForm').submit()"">Install Trial</button>
      </div>
    </div>
  </div>
</div>
<script type=""text/javascript"">
  rsb.connect = rsb.connect || {};
  rsb.connect.installTrialModal = function() {
    $(""#installTrialModal"").modal(""show"");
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
