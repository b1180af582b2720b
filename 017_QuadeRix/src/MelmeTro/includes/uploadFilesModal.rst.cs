using QuadeRix;

namespace MelmeTro.includes
{
	/// <summary>
	/// Uploads a file to the send folder of the current port through api/sendFile.rsb, which sends it.
	/// </summary>
	internal sealed class uploadFilesModal_rst : HelpPageBase, IKeywordResolver
	{
		public uploadFilesModal_rst() : base(null, null, null, "*")
		{
		}

		protected internal override void Exec(ScriptContext ctxi)
		{
			PrintElement.WriteOutput(new PrintElement(@"
<div class=""modal fade"" id=""uploadFilesModal"" tabindex=""-1"" role=""dialog"" aria-labelledby=""uploadFilesModalLabel"" aria-hidden=""true"">
  <div class=""modal-dialog"">
    <div class=""modal-content"">
      <div class=""modal-header"">
        <button type=""button"" class=""close"" data-dismiss=""modal""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button>
        <h4 class=""modal-title"" id=""uploadFilesModalLabel"">Upload Files</h4>
      </div>
      <div class=""modal-body"">
        <form class=""form-horizontal form-settings"" id=""uploadFilesForm"" name=""uploadFilesForm"" role=""form"" action=""api/sendFile.rsb"" method=""POST"" enctype=""multipart/form-data"" data-success-message=""The file was uploaded."">
          <div class=""form-result-static alert alert-dismissible fade in hidden""><button type=""button"" class=""close"" onclick=""$(this).parent().hide();""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>
          <input type=""hidden"" name=""PortId"" value=""[page.currentportid | htmlencode]""/>
          <div class=""form-group"">
            <label for=""uploadFile"" class=""col-sm-3 control-label"">File:</label>
            <div class=""col-sm-9"">
              <input type=""file"" name=""File"" id=""uploadFile"" required/>
            </div>
          </div>
        </form>
      </div>
      <div class=""modal-footer"">
        <button type=""button"" class=""btn btn-default"" data-dismiss=""modal"">Close</button>
        <button type=""button"" class=""btn btn-primary"" onclick=""$('#uploadFilesForm').submit()"">Upload</button>
      </div>
    </div>
  </div>
</div>
<script type=""text/javascript"">
  rsb.connect = rsb.connect || {};
  rsb.connect.showUploadFilesModal = function(table) {
    $(""#uploadFilesModal"").data(""table"", table).modal(""show"");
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
