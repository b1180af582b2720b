/*
 * Renders a port's event settings page with three editor panels, for the Before Send, After Send
 * and After Receive events, and a closing script that turns each panel's textarea into a
 * CodeMirror editor with Save and Insert Snippet controls. Exec writes everything in a fixed
 * order. It runs the eventSamples.rst include first, then alternates static HTML chunks with three
 * portReadEvent calls, so each call's output lands between an opening and a closing textarea tag.
 * The six private static writers are the callbacks handed to those calls: each event has one that
 * writes the HTML-encoded o.data and one that writes its sample text.
 */
using QuadeRix;

namespace MelmeTro.includes
{
  /// <summary>
  /// Holds no fields, so all of its output comes from Exec and from the callbacks Exec passes on.
  /// </summary>
  internal sealed class portsEventsPage_rst : HelpPageBase, IKeywordResolver
  {
    public portsEventsPage_rst() : base(null, null, null, "*") { }

    protected internal override void Exec(ScriptContext ctxi)
    {
      IFileAccessor httpContextCurrent = ContextFactory.CreateWrapper();
      // The frame header is only set when a wrapper exists and the keyword depth is at most 1, so
      // pages rendered in other formats keep their existing framing rules.
      if (httpContextCurrent != null && ctxi.Format.Validity.Depth() <= 1)
        httpContextCurrent.CreateResponse().SetHeader("X-Frame-Options", "SAMEORIGIN");
      // The include runs before any other output, so it comes ahead of the sample tokens written
      // by the callbacks and by the closing script.
      IncludeHandler.ExecuteIncluded(new IncludeHandler("eventSamples.rst", null, I()), ctxi);
      // Opens the Before Send panel. Its Save button passes the port id, the event name
      // 'beforeSend' and the editor to rsb.connect.saveEvent, and reports into the single
      // #eventSaveResult div that all three panels share. Each snippet link passes the lowercase
      // key 'beforesend', which must match a key of the infos and emails maps in the closing
      // script. This menu has no 'send' entry. The chunk ends with an open textarea whose id,
      // before-send, the script later looks up.
      PrintElement.WriteOutput(new PrintElement("\r\n<div id=\"eventSaveResult\" class='form-result alert fade in hidden fade-out'></div>\r\n<h4 class=\"page-header\">Before Send</h4>\r\n\r\n<div class=\"well event-editor-well\">\r\n  <span class=\"event-label pull-left\">The Before Send event can be used for pre-processing of files before they are sent.</span>\r\n  <div class=\"btn-group pull-right\">\r\n    <button id=\"btnBeforeSend\" type=\"button\" class=\"btn btn-default\" data-loading-text=\"Saving...\" onclick=\"rsb.connect.saveEvent($(this), \'[port.portid]\', \'beforeSend\', rsb.portsEvents.BeforeSendEditor, $(\'#eventSaveResult\'));\">\r\n      <i class=\"fa fa-save\"></i> Save\r\n    </button>\r\n  </div>\r\n  <div class=\"btn-group pull-right\">\r\n    <button type=\"button\" class=\"btn btn-default dropdown-toggle\" data-toggle=\"dropdown\">\r\n      <i class=\"fa fa-file-code-o\"></i> &nbsp;Insert Snippet\r\n      <span class=\"caret\"></span>\r\n    </button>\r\n    <ul class=\"dropdown-menu dropdown-menu-left\" role=\"menu\">\r\n      <li><a href=\"javascript:void(0);\" onclick=\"rsb.portsEvents.insertCode(rsb.portsEvents.BeforeSendEditor, \'beforesend\', \'info\');\"><i class=\"fa fa-info-circle\"></i> &nbsp;Log Information</a></li>\r\n      <li><a href=\"javascript:void(0);\" onclick=\"rsb.portsEvents.insertCode(rsb.portsEvents.BeforeSendEditor, \'beforesend\', \'move\');\"><i class=\"fa fa-long-arrow-right\"></i> &nbsp;Move File</a></li>\r\n      <li><a href=\"javascript:void(0);\" onclick=\"rsb.portsEvents.insertCode(rsb.portsEvents.BeforeSendEditor, \'beforesend\', \'batch\');\"><i class=\"fa fa-bolt\"></i> &nbsp;Execute Batch File</a></li>\r\n      <li><a href=\"javascript:void(0);\" onclick=\"rsb.portsEvents.insertCode(rsb.portsEvents.BeforeSendEditor, \'beforesend\', \'email\');\"><i class=\"fa fa-envelope\"></i> &nbsp;Send Email</a></li>\r\n    </ul>\r\n  </div>\r\n  <div class=\"clearfix\"></div>\r\n  <div class=\"event-editor\">\r\n<textarea id=\"before-send\">", false, false), ctxi);
      // Reads the beforeSend event of [port.portid] under the item name "o". The call is given
      // both WriteBeforeSendEvent and WriteBeforeSendSample, and whatever either one writes ends
      // up inside the open before-send textarea.
      RSBCallKeyWord.Execute(new RSBCallKeyWord("portReadEvent?portid=[port.portid]&name=beforeSend", null, "o", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, new ItemCallback(WriteBeforeSendEvent), null, new ItemCallback(WriteBeforeSendSample), null), ctxi);
      // Closes the Before Send textarea and opens the After Send panel. It follows the same
      // pattern as the first panel, with the key 'aftersend' and an extra 'send' snippet, and ends
      // with the open textarea after-send.
      PrintElement.WriteOutput(new PrintElement("</textarea>\r\n  </div>\r\n</div>\r\n\r\n<h4 class=\"page-header\">After Send</h4>\r\n\r\n<div class=\"well event-editor-well\">\r\n  <span class=\"event-label pull-left\">The After Send event can be used for additional processing after files have been sent.</span>\r\n  <div class=\"btn-group pull-right\">\r\n    <button id=\"btnAfterSend\" type=\"button\" class=\"btn btn-default\" data-loading-text=\"Saving...\" onclick=\"rsb.connect.saveEvent($(this), \'[port.portid]\', \'afterSend\', rsb.portsEvents.AfterSendEditor, $(\'#eventSaveResult\'));\">\r\n      <i class=\"fa fa-save\"></i> Save\r\n    </button>\r\n  </div>\r\n  <div class=\"btn-group pull-right\">\r\n    <button type=\"button\" class=\"btn btn-default dropdown-toggle\" data-toggle=\"dropdown\">\r\n      <i class=\"fa fa-file-code-o\"></i> &nbsp;Insert Snippet\r\n      <span class=\"caret\"></span>\r\n    </button>\r\n    <ul class=\"dropdown-menu dropdown-menu-left\" role=\"menu\">\r\n      <li><a href=\"javascript:void(0);\" onclick=\"rsb.portsEvents.insertCode(rsb.portsEvents.AfterSendEditor, \'aftersend\', \'info\');\"><i class=\"fa fa-info-circle\"></i> &nbsp;Log Information</a></li>\r\n      <li><a href=\"javascript:void(0);\" onclick=\"rsb.portsEvents.insertCode(rsb.portsEvents.AfterSendEditor, \'aftersend\', \'send\');\"><i class=\"fa fa-send\"></i> &nbsp;Send to Port</a></li>\r\n      <li><a href=\"javascript:void(0);\" onclick=\"rsb.portsEvents.insertCode(rsb.portsEvents.AfterSendEditor, \'aftersend\', \'move\');\"><i class=\"fa fa-long-arrow-right\"></i> &nbsp;Move File</a></li>\r\n      <li><a href=\"javascript:void(0);\" onclick=\"rsb.portsEvents.insertCode(rsb.portsEvents.AfterSendEditor, \'aftersend\', \'batch\');\"><i class=\"fa fa-bolt\"></i> &nbsp;Execute Batch File</a></li>\r\n      <li><a href=\"javascript:void(0);\" onclick=\"rsb.portsEvents.insertCode(rsb.portsEvents.AfterSendEditor, \'aftersend\', \'email\');\"><i class=\"fa fa-envelope\"></i> &nbsp;Send Email</a></li>\r\n    </ul>\r\n  </div>\r\n  <div class=\"clearfix\"></div>\r\n  \r\n  <div class=\"event-editor\">\r\n<textarea id=\"after-send\">", false, false), ctxi);
      // Same call as for Before Send, but with the event name afterSend and that event's pair of
      // callbacks.
      RSBCallKeyWord.Execute(new RSBCallKeyWord("portReadEvent?portid=[port.portid]&name=afterSend", null, "o", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, new ItemCallback(WriteAfterSendEvent), null, new ItemCallback(WriteAfterSendSample), null), ctxi);
      // Closes the After Send textarea and opens the After Receive panel with the key
      // 'afterreceive', ending with the open textarea after-receive.
      PrintElement.WriteOutput(new PrintElement("</textarea>\r\n  </div>\r\n</div>\r\n\r\n<h4 class=\"page-header\">After Receive</h4>\r\n\r\n<div class=\"well event-editor-well\">\r\n  <span class=\"event-label pull-left\">The After Receive event can be used to process files that are received by the application.</span>\r\n  <div class=\"btn-group pull-right\">\r\n    <button id=\"btnAfterReceive\" type=\"button\" class=\"btn btn-default\" data-loading-text=\"Saving...\" onclick=\"rsb.connect.saveEvent($(this), \'[port.portid]\', \'afterReceive\', rsb.portsEvents.AfterReceiveEditor, $(\'#eventSaveResult\'));\">\r\n      <i class=\"fa fa-save\"></i> Save\r\n    </button>\r\n  </div>\r\n  <div class=\"btn-group pull-right\">\r\n    <button type=\"button\" class=\"btn btn-default dropdown-toggle\" data-toggle=\"dropdown\">\r\n      <i class=\"fa fa-file-code-o\"></i> &nbsp;Insert Snippet\r\n      <span class=\"caret\"></span>\r\n    </button>\r\n    <ul class=\"dropdown-menu dropdown-menu-left\" role=\"menu\">\r\n      <li><a href=\"javascript:void(0);\" onclick=\"rsb.portsEvents.insertCode(rsb.portsEvents.AfterReceiveEditor, \'afterreceive\', \'info\');\"><i class=\"fa fa-info-circle\"></i> &nbsp;Log Information</a></li>\r\n      <li><a href=\"javascript:void(0);\" onclick=\"rsb.portsEvents.insertCode(rsb.portsEvents.AfterReceiveEditor, \'afterreceive\', \'send\');\"><i class=\"fa fa-send\"></i> &nbsp;Send to Port</a></li>\r\n      <li><a href=\"javascript:void(0);\" onclick=\"rsb.portsEvents.insertCode(rsb.portsEvents.AfterReceiveEditor, \'afterreceive\', \'move\');\"><i class=\"fa fa-long-arrow-right\"></i> &nbsp;Move File</a></li>\r\n      <li><a href=\"javascript:void(0);\" onclick=\"rsb.portsEvents.insertCode(rsb.portsEvents.AfterReceiveEditor, \'afterreceive\', \'batch\');\"><i class=\"fa fa-bolt\"></i> &nbsp;Execute Batch File</a></li>\r\n      <li><a href=\"javascript:void(0);\" onclick=\"rsb.portsEvents.insertCode(rsb.portsEvents.AfterReceiveEditor, \'afterreceive\', \'email\');\"><i class=\"fa fa-envelope\"></i> &nbsp;Send Email</a></li>\r\n    </ul>\r\n  </div>\r\n  <div class=\"clearfix\"></div>\r\n  \r\n  <div class=\"event-editor\">\r\n<textarea id=\"after-receive\">", false, false), ctxi);
      // Same call again, with the event name afterReceive and its callbacks, writing into the
      // after-receive textarea.
      RSBCallKeyWord.Execute(new RSBCallKeyWord("portReadEvent?portid=[port.portid]&name=afterReceive", null, "o", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, new ItemCallback(WriteAfterReceiveEvent), null, new ItemCallback(WriteAfterReceiveSample), null), ctxi);
      // Closes the last textarea and emits the script. The codes map holds move, batch and send
      // snippets shared by every event, while infos and emails are keyed by event. On document
      // ready each textarea is replaced by an editor found by its id, and the three editors are
      // placed in front of any already in rsb.editors. Brackets that the script uses literally are
      // written with a backslash before them, unlike the bracketed tokens such as [sample.move |
      // jsonescape].
      PrintElement.WriteOutput(new PrintElement("\r\n</textarea>\r\n  </div>\r\n</div>\r\n\r\n<br/>\r\n<br/>\r\n\r\n<script src=\"ui/codemirror/js/codemirror.js\" type=\"text/javascript\"></script>\r\n\r\n<script>\r\n  rsb.portsEvents = rsb.portsEvents || {};\r\n  rsb.portsEvents.BeforeSendEditor = null;\r\n  rsb.portsEvents.AfterSendEditor = null\r\n  rsb.portsEvents.AfterReceiveEditor = null;\r\n  \r\n  rsb.portsEvents.codes = {\r\n    \'move\' : [sample.move | jsonescape],\r\n    \'batch\' : [sample.batch | jsonescape],\r\n    \'send\' : [sample.send | jsonescape]\r\n  };\r\n\r\n  rsb.portsEvents.infos = {\r\n    \'beforesend\' : [sample.info:beforeSend | jsonescape],\r\n    \'aftersend\' : [sample.info:afterSend | jsonescape],\r\n    \'afterreceive\' : [sample.info:afterReceive | jsonescape]\r\n  };\r\n  \r\n  rsb.portsEvents.emails = {\r\n    \'beforesend\' : [sample.email:beforeSend | jsonescape],\r\n    \'aftersend\' : [sample.email:afterSend | jsonescape],\r\n    \'afterreceive\' : [sample.email:afterReceive | jsonescape]\r\n  };\r\n\r\n  $(document).ready(function() {\r\n    rsb.portsEvents.BeforeSendEditor = CodeMirror.fromTextArea(\'before-send\', {\r\n      height: \"200px\",\r\n      parserfile: \"parsexml.js\",\r\n      stylesheet: \"ui/codemirror/css/xmlcolors.css\",\r\n      path: \"ui/codemirror/js/\",\r\n      lineNumbers: true,\r\n      textWrapping: true,\r\n      onChange: function() {rsb.portsEvents.onEditorChange(rsb.portsEvents.BeforeSendEditor, $(\"#btnBeforeSend\"));}\r\n    });\r\n    rsb.portsEvents.AfterSendEditor = CodeMirror.fromTextArea(\'after-send\', {\r\n      height: \"200px\",\r\n      parserfile: \"parsexml.js\",\r\n      stylesheet: \"ui/codemirror/css/xmlcolors.css\",\r\n      path: \"ui/codemirror/js/\",\r\n      lineNumbers: true,\r\n      textWrapping: true,\r\n      onChange: function() {rsb.portsEvents.onEditorChange(rsb.portsEvents.AfterSendEditor, $(\"#btnAfterSend\"));}\r\n    });\r\n    rsb.portsEvents.AfterReceiveEditor = CodeMirror.fromTextArea(\'after-receive\', {\r\n      height: \"200px\",\r\n      parserfile: \"parsexml.js\",\r\n      stylesheet: \"ui/codemirror/css/xmlcolors.css\",\r\n      path: \"ui/codemirror/js/\",\r\n      lineNumbers: true,\r\n      textWrapping: true,\r\n      onChange: function() {rsb.portsEvents.onEditorChange(rsb.portsEvents.AfterReceiveEditor, $(\"#btnAfterReceive\"));}\r\n    });\r\n\r\n    rsb.editors = \\[rsb.portsEvents.BeforeSendEditor, rsb.portsEvents.AfterSendEditor, rsb.portsEvents.AfterReceiveEditor\\].concat(rsb.editors);\r\n  });\r\n\r\n  rsb.portsEvents.onEditorChange = function(editor, btn) {\r\n    if (editor.historySize().undo > 0) {\r\n      btn.addClass(\"btn-primary\");\r\n    } else {\r\n      btn.removeClass(\"btn-primary\");\r\n    }\r\n  }\r\n  rsb.portsEvents.insertCode = function(editor, event, code) {\r\n    rsb.portsEvents.codes\\[\'info\'\\] = rsb.portsEvents.infos\\[event\\];\r\n    rsb.portsEvents.codes\\[\'email\'\\] = rsb.portsEvents.emails\\[event\\];\r\n\r\n    if (editor.cursorCoords() == null) {\r\n      editor.editor.setCode(editor.editor.getCode() + rsb.portsEvents.codes\\[code\\]);\r\n    } else {\r\n      editor.replaceSelection(rsb.portsEvents.codes\\[code\\]);\r\n    }\r\n  }\r\n</script>\r\n", false, false), ctxi);
    }
    /// <summary>
    /// Returns this page itself as the root keyword.
    /// </summary>
    public HelpPageBase GetRootKeyWord()
    {
      HelpPageBase rootKeyWord = this;
      return rootKeyWord;
    }

    /// <summary>
    /// Hands this page and the given context to HelpPageBase.ApplyContext, with no other work.
    /// </summary>
    public void ExecRSB(ScriptContext ctxi)
    {
      HelpPageBase.ApplyContext(this, ctxi);
    }

    /// <summary>
    /// Writes the stored event text, HTML-encoded. Because it lands inside a textarea, encoding
    /// keeps markup in the event, such as a literal &lt;/textarea&gt;, from closing the element
    /// early.
    /// </summary>
    private static void WriteBeforeSendEvent(ScriptContext ctxi_1)
    {
      PrintElement.WriteOutput(new PrintElement("[o.data | htmlencode]", false, false), ctxi_1);
    }

    /// <summary>
    /// Writes the Before Send sample followed by [sample.comm:goes]. Unlike the event writer, it
    /// applies no htmlencode filter.
    /// </summary>
    private static void WriteBeforeSendSample(ScriptContext ctxi_1)
    {
      PrintElement.WriteOutput(new PrintElement("[sample.beforeSend][sample.comm:goes]", false, false), ctxi_1);
    }

    /// <summary>
    /// Same as WriteBeforeSendEvent; it is a separate method only so the After Send call has its
    /// own callback.
    /// </summary>
    private static void WriteAfterSendEvent(ScriptContext ctxi_1)
    {
      PrintElement.WriteOutput(new PrintElement("[o.data | htmlencode]", false, false), ctxi_1);
    }

    /// <summary>
    /// Writes the After Send sample followed by [sample.comm:goes], with no encoding filter.
    /// </summary>
    private static void WriteAfterSendSample(ScriptContext ctxi_1)
    {
      PrintElement.WriteOutput(new PrintElement("[sample.afterSend][sample.comm:goes]", false, false), ctxi_1);
    }

    /// <summary>
    /// Same HTML-encoded o.data output as the other event writers, used by the After Receive call.
    /// </summary>
    private static void WriteAfterReceiveEvent(ScriptContext ctxi_1)
    {
      PrintElement.WriteOutput(new PrintElement("[o.data | htmlencode]", false, false), ctxi_1);
    }

    /// <summary>
    /// Writes the After Receive sample followed by [sample.comm:goes], with no encoding filter.
    /// </summary>
    private static void WriteAfterReceiveSample(ScriptContext ctxi_1)
    {
      PrintElement.WriteOutput(new PrintElement("[sample.afterReceive][sample.comm:goes]", false, false), ctxi_1);
    }

  }

}
