using QuadeRix;

namespace MelmeTro.includes
{
	/// <summary>
	/// Imports the port profiles of an earlier installation through api/importProfiles.rsb, from its data folder.
	/// </summary>
	internal sealed class importProfilesModal_rst : HelpPageBase, IKeywordResolver
	{
		public importProfilesModal_rst() : base(null, null, null, "*")
		{
		}

		protected internal override void Exec(ScriptContext ctxi)
		{
			PrintElement.WriteOutput(new PrintElement(@"
<div class=""modal fade"" id=""importProfilesModal"" tabindex=""-1"" role=""dialog"" aria-labelledby=""importProfilesModalLabel"" aria-hidden=""true"">
  <div class=""modal-dialog"">
    <div class=""modal-content"">
      <div class=""modal-header"">
        <button type=""button"" class=""close"" data-dismiss=""modal""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button>
        <h4 class=""modal-title"" id=""importProfilesModalLabel"">Import Profiles</h4>
      </div>
      <div class=""modal-body"">
        <form class=""form-horizontal form-settings"" id=""importProfilesForm"" name=""importProfilesForm"" role=""form"" action=""api/importProfiles.rsb"" method=""POST"" autocomplete=""off"" data-success-message=""The profiles were imported."">
          <div class=""form-result-static alert alert-dismissible fade in hidden""><button type=""button"" class=""close"" onclick=""$(this).parent().hide();""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>
          <div class=""form-group"">
            <label for=""DataDirectory"" class=""col-sm-4 control-label"">Data Folder:</label>
            <div class=""col-sm-8"">
              <input type=""text"" class=""form-control"" name=""DataDirectory"" id=""DataDirectory"" placeholder=""Data folder of the earlier installation"" required/>
            </div>
          </div>
          <div class=""form-group"">
            <label for=""DuplicateAction"" class=""col-sm-4 control-label"">Existing Ports:</label>
            <div class=""col-sm-8"">
              <select class=""form-control"" name=""DuplicateAction"" id=""DuplicateAction"">
                <option value=""Skip"" selected>Skip</option>
                <option value=""Overwrite"">Overwrite</option>
              </select>
            </div>
          </div>
        </form>
      </div>
      <div class=""modal-footer"">
        <button type=""button"" class=""btn btn-default"" data-dismiss=""modal"">Close</button>
        <button type=""button"" class=""btn btn-primary"" onclick=""$('#importProfilesForm').submit()"">Import</button>
      </div>
    </div>
  </div>
</div>
<script type=""text/javascript"">
  rsb.connect = rsb.connect || {};
  rsb.connect.importProfilesModal = function() {
    $(""#importProfilesModal"").modal(""show"");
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
