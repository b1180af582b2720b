using QuadeRix;

namespace MelmeTro.includes
{
	/// <summary>
	/// Asks before the current port is deleted; the form sends DELETE to api/ports.rsd for it.
	/// </summary>
	internal sealed class deletePortModal_rst : HelpPageBase, IKeywordResolver
	{
		public deletePortModal_rst() : base(null, null, null, "*")
		{
		}

		protected internal override void Exec(ScriptContext ctxi)
		{
			PrintElement.WriteOutput(new PrintElement(@"
<div class=""modal fade"" id=""deletePortModal"" tabindex=""-1"" role=""dialog"" aria-labelledby=""deletePortModalLabel"" aria-hidden=""true"">
  <div class=""modal-dialog"">
    <div class=""modal-content"">
      <div class=""modal-header"">
        <button type=""button"" class=""close"" data-dismiss=""modal""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button>
        <h4 class=""modal-title"" id=""deletePortModalLabel"">Delete Port</h4>
      </div>
      <div class=""modal-body"">
        <form class=""form-horizontal form-settings"" id=""deletePortForm"" name=""deletePortForm"" role=""form"" action=""api/ports.rsd"" method=""POST"" autocomplete=""off"" data-success-message=""The port was deleted."">
          <div class=""form-result-static alert alert-dismissible fade in hidden""><button type=""button"" class=""close"" onclick=""$(this).parent().hide();""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>
          <input type=""hidden"" name=""@x-http-method"" value=""DELETE""/>
          <input type=""hidden"" name=""PortId"" value=""[page.currentportid | htmlencode]""/>
          <p>Delete the port <strong>[page.currentportid | htmlencode]</strong> and its settings?</p>
        </form>
      </div>
      <div class=""modal-footer"">
        <button type=""button"" class=""btn btn-default"" data-dismiss=""modal"">Close</button>
        <button type=""button"" class=""btn btn-danger"" onclick=""$('#deletePortForm').submit()"">Delete Port</button>
      </div>
    </div>
  </div>
</div>
<script type=""text/javascript"">
  rsb.connect = rsb.connect || {};
  rsb.connect.deletePortModal = function() {
    $(""#deletePortModal"").modal(""show"");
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
