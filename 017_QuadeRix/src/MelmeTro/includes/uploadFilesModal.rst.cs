using QuadeRix;

namespace MelmeTro.includes
{
	/// <summary>
	/// Uploads a file into the Send folder of the current port through api/files.rsd (a post with
	/// InputName, the form's file input).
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
        <form class=""form-horizontal form-settings"" id=""uploadFilesForm"" name=""uploadFilesForm"" role=""form"" action=""api/files.rsd"" method=""POST"" enctype=""multipart/form-data"" data-success-message=""The file was uploaded."">
          <div class=""form-result-static alert alert-dismissible fade in hidden""><button type=""button"" class=""close"" onclick=""$(this).parent().hide();""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>
          <input type=""hidden"" name=""PortId"" value=""[page.currentportid | htmlencode]""/>
          <input type=""hidden"" name=""Folder"" value=""Send""/>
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
  // The file goes as multipart (ajaxFileUpload), not as the settings forms' fields; then the table
  // that opened the dialog is loaded again.
  $(""#uploadFilesForm"").on(""beforeSubmit"", function() {
    var form = $(this), result = form.find("".form-result-static"");
    $.ajaxFileUpload({
      url: form.attr(""action"") + ""?@json&inputname=File"",
      secureuri: false,
      fileContainerId: form.attr(""id""),
      dataType: ""json"",
      success: function(data) {
        var items = data.items || \[\], error = items.length && items\[0\]\[""rsb:emessage""\];
        rsb.showResult(result, error || form.attr(""data-success-message""), !error);
        $(""#uploadFilesModal"").data(""table"").DataTable().ajax.reload();
      },
      error: function(xhr, status, error) {
        rsb.showResult(result, error || status, false);
      }
    });
    return false;
  });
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
