using QuadeRix;

namespace MelmeTro.includes
{
	/// <summary>
	/// Shows the details of one transaction (port, message id, direction, file) as src/getMessageInfo.rsb returns them.
	/// </summary>
	internal sealed class messageInfoModal_rst : HelpPageBase, IKeywordResolver
	{
		public messageInfoModal_rst() : base(null, null, null, "*")
		{
		}

		protected internal override void Exec(ScriptContext ctxi)
		{
			PrintElement.WriteOutput(new PrintElement(@"
<div class=""modal fade"" id=""messageInfoModal"" tabindex=""-1"" role=""dialog"" aria-labelledby=""messageInfoModalLabel"" aria-hidden=""true"">
  <div class=""modal-dialog"">
    <div class=""modal-content"">
      <div class=""modal-header"">
        <button type=""button"" class=""close"" data-dismiss=""modal""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button>
        <h4 class=""modal-title"" id=""messageInfoModalLabel"">Message Information</h4>
      </div>
      <div class=""modal-body"">
        <form id=""messageInfoForm"" name=""messageInfoForm"" action=""src/getMessageInfo.rsb"" method=""POST"">
          <input type=""hidden"" name=""PortId""/>
          <input type=""hidden"" name=""MessageId""/>
          <input type=""hidden"" name=""Direction""/>
          <input type=""hidden"" name=""Filename""/>
        </form>
        <dl class=""dl-horizontal"" id=""messageInfoDetails""></dl>
      </div>
      <div class=""modal-footer"">
        <button type=""button"" class=""btn btn-default"" data-dismiss=""modal"">Close</button>
      </div>
    </div>
  </div>
</div>
<script type=""text/javascript"">
  rsb.connect = rsb.connect || {};
  rsb.connect.showMessageInfo = function(e) {
    var row = e.data || {};
    // The tables bind the cell again at each draw: one click asks once.
    e.stopImmediatePropagation();
    var form = $(""#messageInfoForm"");
    form.find(""input\[name='PortId'\]"").val(row\[""portid""\]);
    form.find(""input\[name='MessageId'\]"").val(row\[""messageid""\]);
    form.find(""input\[name='Direction'\]"").val(row\[""direction""\]);
    form.find(""input\[name='Filename'\]"").val(row\[""filename""\]);
    var details = $(""#messageInfoDetails"").empty();
    $.post(form.attr(""action"") + ""?@json"", form.serialize(), function(data) {
      $.each(data.items || \[\], function(i, item) {
        if (item\[""rsb:emessage""\]) details.append($(""<dd/>"").addClass(""text-danger"").text(item\[""rsb:emessage""\]));
        else details.append($(""<dt/>"").text(item.name), $(""<dd/>"").text(item.value));
      });
    }, ""json"");
    $(""#messageInfoModal"").modal(""show"");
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
