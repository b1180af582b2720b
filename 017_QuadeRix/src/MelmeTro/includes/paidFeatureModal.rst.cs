using QuadeRix;

namespace MelmeTro.includes
{
	/// <summary>
	/// Tells that a feature needs a paid license; with a free license the page disables the fields marked ispaid, and a click beside one opens it.
	/// </summary>
	internal sealed class paidFeatureModal_rst : HelpPageBase, IKeywordResolver
	{
		public paidFeatureModal_rst() : base(null, null, null, "*")
		{
		}

		protected internal override void Exec(ScriptContext ctxi)
		{
			PrintElement.WriteOutput(new PrintElement(@"
<div class=""modal fade"" id=""paidFeatureModal"" tabindex=""-1"" role=""dialog"" aria-labelledby=""paidFeatureModalLabel"" aria-hidden=""true"">
  <div class=""modal-dialog"">
    <div class=""modal-content"">
      <div class=""modal-header"">
        <button type=""button"" class=""close"" data-dismiss=""modal""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button>
        <h4 class=""modal-title"" id=""paidFeatureModalLabel"">Paid Feature</h4>
      </div>
      <div class=""modal-body"">
        <p>This feature is not available with the current license. Install a license that includes it from the About page.</p>
      </div>
      <div class=""modal-footer"">
        <button type=""button"" class=""btn btn-default"" data-dismiss=""modal"">Close</button>
        <a class=""btn btn-primary"" href=""about.rst"">About</a>
      </div>
    </div>
  </div>
</div>
<script type=""text/javascript"">
  rsb.connect = rsb.connect || {};
  rsb.connect.initPaidFeatures = function() {
    $(""\[ispaid='true'\]"").attr(""disabled"", ""disabled"").parent().click(function(e) {
      e.preventDefault();
      $(""#paidFeatureModal"").modal(""show"");
    });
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
