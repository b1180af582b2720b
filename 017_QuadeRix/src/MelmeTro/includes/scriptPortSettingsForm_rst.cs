/*
 * Renders the settings form for a script port: a read-only port id, a CodeMirror editor holding
 * the port's translation script, automation options, and client script that wires the editor up.
 * Output is built in a fixed order. The sample include comes first, then the opening markup up to
 * an open textarea, then the script text fetched from scriptportGetTranslationScript, then the
 * closing markup and JavaScript. The form submits to api/ports.rsd with PUT. The script text is
 * saved separately by a POST fired on the form's beforeSubmit event.
 */
using MelmeTro;
using MelmeTro.includes;
using QuadeRix;
using System.Web;

namespace MelmeTro.includes
{
	sealed class scriptPortSettingsForm_rst: HelpPageBase, IKeywordResolver
	{
		/// <summary>
		/// Unlike the other pages here, the constructor registers no operation info or inputs.
		/// </summary>
		public scriptPortSettingsForm_rst(): base(null, null, null, "*")
		{
		}
		protected internal override void Exec(ScriptContext ctxi)
		{
			// The header is set only when a wrapper exists and the validity depth is at most 1.
			// This page does no referer check.
			IFileAccessor n = ContextFactory.CreateWrapper();
			bool q_1 = n == null || ctxi.Format.Validity.Depth() > 1;
			if (!q_1)
			{
				IDirectoryWriter u_2 = n.CreateResponse();
				u_2.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}
			// Included before any markup is printed, ahead of every use of sample.* values in this
			// page.
			IncludeHandler.ExecuteIncluded(new IncludeHandler("eventSamples.rst", null, I()), ctxi);
			// The text ends inside an open textarea. Whatever the following call prints becomes
			// the editor's initial content, and the next PrintElement closes the textarea. The
			// hidden portid field carries page.currentportid, while the visible port id shows
			// port.portid.
			PrintElement.WriteOutput(new PrintElement(@"
<form class=""form-horizontal form-settings sync-changes"" id=""scriptPortSettings"" name=""scriptPortSettings"" role=""form"" action=""api/ports.rsd"" method=""PUT"" autocomplete=""off"" data-success-message=""Port profile was saved."">
  
  <input type=""password"" name=""no-password"" class=""rsb-form-nosubmit"" value="""" style=""display:none""/>
  <input type=""hidden"" name=""portid"" id=""settingsPortId"" value=""[page.currentportid]""/>
  
  <h4 class=""page-header"">Configuration</h4>

  [SaveChanges()]

  <div class=""form-group"">
    <label for=""portid"" class=""col-sm-3 control-label"">Port Id:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control rsb-form-nosubmit"" id=""portid"" placeholder=""Port ID"" value=""[port.portid | htmlencode]"" readonly/>
    </div>
  </div>

  <h4 class=""page-header"">Script</h4>

  <div class=""alert alert-dismissible fade in hidden"" id=""scriptSaveResult""><button type=""button"" class=""close"" onclick=""$(this).parent().hide();""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>

  <div class=""well event-editor-well"">
    <span class=""event-label pull-left"">The script to execute when a file is processed.</span>
    <div class=""btn-group pull-right"">
      <button type=""button"" class=""btn btn-default dropdown-toggle"" data-toggle=""dropdown"">
        <i class=""fa fa-file-code-o""></i> &nbsp;Insert Snippet
        <span class=""caret""></span>
      </button>
      <ul class=""dropdown-menu dropdown-menu-left"" role=""menu"">
        <li><a href=""javascript:void(0);"" onclick=""rsb.scriptPort.insertScript(rsb.scriptPort.TranslationScriptEditor, 'readXml');""><i class=""fa fa-file-code-o""></i> &nbsp;Read Data from XML File</a></li>
        <li><a href=""javascript:void(0);"" onclick=""rsb.scriptPort.insertScript(rsb.scriptPort.TranslationScriptEditor, 'send');""><i class=""fa fa-send""></i> &nbsp;Send to Port</a></li>
        <li><a href=""javascript:void(0);"" onclick=""rsb.scriptPort.insertScript(rsb.scriptPort.TranslationScriptEditor, 'move');""><i class=""fa fa-long-arrow-right""></i> &nbsp;Move File</a></li>
        <li><a href=""javascript:void(0);"" onclick=""rsb.scriptPort.insertScript(rsb.scriptPort.TranslationScriptEditor, 'batch');""><i class=""fa fa-file-code-o""></i> &nbsp;Execute Batch File</a></li>
        <li><a href=""javascript:void(0);"" onclick=""rsb.scriptPort.insertScript(rsb.scriptPort.TranslationScriptEditor, 'email');""><i class=""fa fa-envelope""></i> &nbsp;Send Email</a></li>
        <li><a href=""javascript:void(0);"" onclick=""rsb.scriptPort.insertScript(rsb.scriptPort.TranslationScriptEditor, 'info');""><i class=""fa fa-info-circle""></i> &nbsp;Log Information</a></li>
      </ul>
    </div>
    <div class=""clearfix""></div>
    <div class=""event-editor"">
      <textarea id=""translation-script"">", false, false), ctxi);
			// Clearing input first means the call receives portid as its only input value, rather
			// than any values already held in input.
			UnsetElement.Unset(new UnsetElement("input", null, null), ctxi);
			// port.portid is read from the surrounding context, the same value shown in the
			// read-only field.
			SetTag.Execute(new SetTag(null, "input.portid", "[port.portid]", null, null), ctxi);
			// The call's input and output items are named "input" and "output", which is why the
			// item callback reads output.data.
			RSBCallKeyWord.Execute(new RSBCallKeyWord("scriptportGetTranslationScript", "input", "output", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, (ItemCallback) delegate(ScriptContext ctxi_1)
			{
				// A saved script that trims to empty is treated like a missing one and replaced by
				// the encoded sample. Otherwise the stored data is printed HTML-encoded.
				PrintElement.WriteOutput(new PrintElement(@"[output.data | trim | equals('', [sample.translationScript | htmlencode], [output.data | htmlencode])]", false, false), ctxi_1);
			}
			, null, (ItemCallback) delegate(ScriptContext ctxi_1)
			{
				// In this later callback slot of the same call, output.data is not read; only the
				// encoded sample script is printed.
				PrintElement.WriteOutput(new PrintElement(@"[sample.translationScript | htmlencode]", false, false), ctxi_1);
			}
			, null), ctxi);
			// Checkboxes get the checked attribute only when the stored value lowercases to
			// 'true', so 'True' checks and 'yes' does not. Snippets pass through jsonescape so
			// each lands in the codes map as a JavaScript string literal. Brackets meant for
			// JavaScript are written \[ and \] because bare brackets here are template
			// expressions, as in [port.portid]. insertScript appends when the editor reports no
			// cursor, otherwise replaces the selection. saveTranslationScript posts only when undo
			// history exists and clears it after any reply without rsb:emessage.
			PrintElement.WriteOutput(new PrintElement(@"
      </textarea>
    </div>
  </div>

  <h4 class=""page-header""><span data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""Automation settings control the behavior of the application when translating is not initiated through the admin console. The application will automatically attempt to translate files that are dropped in the send folder for this port."">Automation Settings</span></h4>

  <div class=""form-group"">
    <div class=""col-sm-12 "">
      <div class=""checkbox"">
        <label>
          <input type=""checkbox"" name=""automationsend"" id=""automationsend"" value=""true"" data-uncheckvalue=""false"" [port.automationsend | tolower | equals('true', 'checked')]/> Execute script when files are placed into the send directory
        </label>
      </div>
    </div>
  </div>

  <div class=""form-group"">
    <div class=""col-sm-12 "">
      <div class=""checkbox"">
        <label>
          <input type=""checkbox"" name=""automationreceive"" id=""automationreceive"" value=""true"" data-uncheckvalue=""false"" [port.automationreceive | tolower | equals('true', 'checked')]/> Execute script on a scheduled interval 
        </label>
      </div>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""receiveinterval"" class=""col-sm-3 control-label"">Execution Interval (minutes):</label>
    <div class=""col-sm-2"">
      <input type=""text"" class=""form-control"" name=""receiveinterval"" id=""receiveinterval"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Execute Receive Interval"" data-content=""If a value of 0 is specified, the application will attempt to execute receive query every interval."" value=""[port.receiveinterval | htmlencode]""/>
    </div>
  </div>
</form>

<script type=""text/javascript"">
  rsb.scriptPort = rsb.scriptPort || {};
  rsb.scriptPort.TranslationScriptEditor = null;

  rsb.scriptPort.codes = {
    'readXml' : [sample.readXml | jsonescape],
    'send' : [sample.send | jsonescape],
    'move' : [sample.move_script | jsonescape],
    'batch' : [sample.batch | jsonescape],
    'email' : [sample.email:script | jsonescape],
    'info' : [sample.info:script | jsonescape]
  };

  $(document).ready(function() {
    rsb.scriptPort.TranslationScriptEditor = CodeMirror.fromTextArea('translation-script', {
      height: ""400px"",
      parserfile: ""parsexml.js"",
      stylesheet: ""ui/codemirror/css/xmlcolors.css"",
      path: ""ui/codemirror/js/"",
      lineNumbers: true,
      textWrapping: true
    });
    rsb.editors = \[rsb.scriptPort.TranslationScriptEditor\].concat(rsb.editors);

    $(""#scriptPortSettings"").on(""beforeSubmit"", function() {
      rsb.scriptPort.saveTranslationScript('[port.portid]', rsb.scriptPort.TranslationScriptEditor, $('#scriptSaveResult'));
    });
  });

  rsb.scriptPort.insertScript = function(editor, code) {
    if (editor.cursorCoords() == null) {
      editor.editor.setCode(editor.editor.getCode() + rsb.scriptPort.codes\[code\]);
    } else {
      editor.replaceSelection(rsb.scriptPort.codes\[code\]);
    }
  }

  rsb.scriptPort.saveTranslationScript = function(portid, editor, resultContainer) {
    if (editor.historySize().undo > 0) {
      var args = {};
      args\[""portid""\] = portid;
      args\[""data""\] = editor.getCode();
      $.post(""src/saveTranslationScript.rsb?@json&@fmtoptions=exparen"", args, function($data) {
        var result = $data.items\[0\];
        if (result && result\[""rsb:emessage""\]) {
          rsb.showResult(resultContainer, result\[""rsb:emessage""\], false);
        } else {
          rsb.showResult(resultContainer, result\[""message""\], result\[""result""\] == ""true"");
          editor.clearHistory();
        }
      });
    }
  }
</script>", false, false), ctxi);
		}
		/// <summary>
		/// GetRootKeyWord returns this page itself. ExecRSB runs it by handing this instance and
		/// the context to HelpPageBase.ApplyContext.
		/// </summary>
		public HelpPageBase GetRootKeyWord()
		{
			HelpPageBase W = this;
			return W;
		}
		public void ExecRSB(ScriptContext ctxi)
		{
			HelpPageBase.ApplyContext(this, ctxi);
		}
	}
}
