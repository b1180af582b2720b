using QuadeRix;

namespace MelmeTro.includes
{
	/// <summary>
	/// A dialog that shows a title and a text given by the page script.
	/// </summary>
	internal sealed class infoModal_rst : HelpPageBase, IKeywordResolver
	{
		public infoModal_rst() : base(null, null, null, "*")
		{
		}

		protected internal override void Exec(ScriptContext ctxi)
		{
			PrintElement.WriteOutput(new PrintElement(@"
<div class=""modal fade"" id=""infoModal"" tabindex=""-1"" role=""dialog"" aria-labelledby=""infoModalLabel"" aria-hidden=""true"">
  <div class=""modal-dialog"">
    <div class=""modal-content"">
      <div class=""modal-header"">
        <button type=""button"" class=""close"" data-dismiss=""modal""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button>
        <h4 class=""modal-title"" id=""infoModalLabel"">Information</h4>
      </div>
      <div class=""modal-body"">
        <div id=""infoModalText""></div>
      </div>
      <div class=""modal-footer"">
        <button type=""button"" class=""btn btn-default"" data-dismiss=""modal"">Close</button>
      </div>
    </div>
  </div>
</div>
<script type=""text/javascript"">
  rsb.connect = rsb.connect || {};
  rsb.connect.infoModal = function(title, text) {
    $(""#infoModalLabel"").text(title);
    $(""#infoModalText"").text(text);
    $(""#infoModal"").modal(""show"");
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
