/*
 * Writes the end of a database port settings form as HTML: a test-connection button, an "Other"
 * field, two template tables, automation settings, an included editor modal and a client script.
 * Exec streams markup through PrintElement.WriteOutput in a fixed order. Between writes it makes
 * two RSBCallKeyWord calls that list templates, one with direction=Send and one with
 * direction=Receive. Each call gets a static row renderer that writes one table row, so rows land
 * inside the <tbody> opened by the write before the call and closed by the write after it. The
 * client script then adds, edits, executes and deletes templates through AJAX requests that post
 * the value [port.portid].
 */
using System.Web;
using MelmeTro;
using System.Web.Security;

namespace MelmeTro.includes
{
  /// <summary>
  /// Derives from QuadeRix.HelpPageBase and implements QuadeRix.IKeywordResolver. Per-call state
  /// travels in the ScriptContext, and the only fields are two static delegate caches shared by
  /// every instance.
  /// </summary>
  internal sealed class databaseSettingsFormEnd_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
  {
    /// <summary>
    /// Cached delegate for RenderInputTemplateRow. It stays null until the first Exec creates it,
    /// and every later render from any instance reuses it.
    /// </summary>
    private static QuadeRix.ItemCallback sendRowCallback;
    /// <summary>
    /// Same caching as sendRowCallback, but for RenderOutputTemplateRow, whose rows carry an extra
    /// Execute icon.
    /// </summary>
    private static QuadeRix.ItemCallback receiveRowCallback;
    
    /// <summary>
    /// Passes three nulls and "*" to the HelpPageBase constructor; no instance state is set up
    /// here.
    /// </summary>
    public databaseSettingsFormEnd_rst() : 
        base(null, null, null, "*")
    {
    }
    
    /// <summary>
    /// The order of steps is fixed: optional header, static markup, Send listing, markup, Receive
    /// listing, settings markup, included modal, script. Each table's &lt;tbody&gt; and
    /// &lt;/tbody&gt; are split across separate writes with a listing call between them. Moving one
    /// write therefore breaks the HTML nesting.
    /// </summary>
    protected internal override void Exec(QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.IFileAccessor responI;
      responI = QuadeRix.ContextFactory.CreateWrapper();
      // The header is set only when a wrapper was created and the depth is at most 1. Depth 0 or 1
      // sets it, depth 2 skips it, and a null wrapper skips it whatever the depth.
      if (!((responI == null) || (ctxi.Format.Validity.Depth() > 1)))
      {
        // With X-Frame-Options set to SAMEORIGIN, browsers refuse to show the response inside a
        // frame from another origin.
        responI.CreateResponse().SetHeader("X-Frame-Options", "SAMEORIGIN");
      }
    // Opens the input templates table and leaves its <tbody> open, so the Send listing below
    // writes its rows straight after this markup. Literal square brackets in the script text near
    // the end of the file are written with a leading backslash, while bracketed expressions such
    // as [port.other | htmlencode] are not. Keep that distinction when editing these strings.
    QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("  <div class=\'pull-right\'> \r\n    <button id=\'test-btn\' type=\"button\" class=\'btn btn-default" +
                    "\' data-loading-text=\'Connecting to server...\' onclick=\"rsb.connect.t"+
                    "estConnection($(\'#databaseSettingsForm\'), $(this), \'[page.currentportid]\'" +
                    ")\"><i class=\'fa fa-exchange\'></i> Test Connection</button>\r\n  </div>\r\n " +
                    " \r\n  <div class=\"form-group\">\r\n    <label for=\"other\" class=\"col-sm-3 contro" +
                    "l-label\">Other:</label>\r\n    <div class=\"col-sm-4\">\r\n      <input type=\"tex" +
                    "t\" class=\"form-control\" name=\"other\" id=\"other\" placeholder=\"Other\" value=\"[" +
                    "port.other | htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <h4 class=\"page-hea" +
                    "der\">XML Templates</h4>\r\n  \r\n  <div class=\"alert alert-dismissible fade in hid" +
                    "den\" id=\"resultContainer\"><button type=\"button\" class=\"close\" onclick=\"$(this)" +
                    ".parent().hide();\"><span aria-hidden=\"true\">&times;</span><span class=\"sr-onl" +
                    "y\">Close</span></button><content></content></div>\r\n\r\n  <div class=\"row\">\r\n   "+
                    " <div class=\"col-sm-5\">\r\n      <div class=\"panel panel-default panel-info\">\r" +
                    "\n        <div class=\"panel-heading\">Input Templates\r\n          <span class=\"bt" +
                    "n-group btn-group-sm pull-right\">\r\n            <button type=\"button\" class=\'bt" +
                    "n btn-default\' data-toggle=\"tooltip\" data-container=\"body\" data-placement=\"top" +
                    "\" title=\"Add template\" data-loading-text=\'Adding...\' onclick=\"_templateEditor" +
                    ".wizard({direction:\'Send\', newTemplate: true});\"><i class=\'fa fa-plus\'></i></" +
                    "button>\r\n          </span>\r\n        </div>\r\n        <div class=\"panel-body\"" +
                    ">\r\n          These templates will be used to process incoming files to the port." +
                    "  For documentation and examples of input templates, click <a href=\"\">here</a>." +
                    "\r\n        </div>\r\n        \r\n        <table class=\"table table-striped tab" +
                    "le-hover db-tmplt-table\" id=\"inputTemplatesTable\">\r\n          <col width=\"50px" +
                    "\"/>\r\n          <col />\r\n          <col width=\"50px\"/>\r\n          <col width" +
                    "=\"80px\"/>\r\n          <thead>\r\n            <tr>\r\n              <th>#</th>\r\n  " +
                    "            <th>Name</th>\r\n              <th/>\r\n              <th/>\r\n       " +
                    "     </tr>\r\n          </thead>\r\n          <tbody>", false, false), ctxi);
	// Asks for the Send direction. [port.portid] sits in the query text, which ties the listing to
	// the current port.
	string out1_arg_0 = "databaseListTemplate?portid=[port.portid]&direction=Send";
	// "out1" matches the prefix the row markup reads, as in [out1.templatename | htmlencode]. This
	// value and the row strings must stay in step.
	string out1_arg_1 = "out1";
	string out1_arg_2 = "_meta";
	// Both values come from GetRootKeyWord, which returns this instance, so I() and b() are called
	// on the page being rendered.
	string out1_arg_3 = this.GetRootKeyWord().I();
	string out1_arg_4 = this.GetRootKeyWord().b();
	bool out1_arg_5 = false;
	// The delegate is built on first use. RenderInputTemplateRow is static, so the delegate holds
	// no instance and one copy serves all renders.
	if (databaseSettingsFormEnd_rst.sendRowCallback==null) {
		databaseSettingsFormEnd_rst.sendRowCallback = new QuadeRix.ItemCallback(databaseSettingsFormEnd_rst.RenderInputTemplateRow);
	}
	// The constructor takes arguments by position in a long list. The query, "out1", "_meta", the
	// two root values, false and the row callback each sit in a specific slot, so count the nulls
	// when changing anything here.
	QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord(out1_arg_0, null, out1_arg_1, out1_arg_2, null, null, null, null, null, null, null, null, null, null, null, null, null, out1_arg_3, out1_arg_4, null, null, null, null, null, null, out1_arg_5, null, databaseSettingsFormEnd_rst.sendRowCallback, null, null, null), ctxi);
    // Closes the input table and opens the output table, whose header has Add, Execute all and
    // Reset history buttons; its <tbody> is again left open for the Receive listing. Reset history
    // posts the port id to src/resetHistory.rsb. It then shows either the returned rsb:emessage or
    // a confirmation in #resultContainer.
    QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n          </tbody>\r\n        </table>\r\n      </div>\r\n    </div>\r\n\r\n " +
                    "   <div class=\"col-sm-5\">\r\n      <div class=\"panel panel-default panel-info" +
                    "\">\r\n        <div class=\"panel-heading\">Output Templates\r\n          <span c" +
                    "lass=\"btn-group btn-group-sm pull-right\">\r\n            <button type=\"button" +
                    "\" class=\'btn btn-default\' data-toggle=\"tooltip\" data-container=\"body\" data-pl" +
                    "acement=\"top\" title=\"Add template\" data-loading-text=\'Adding...\' onclick=\"_te" +
                    "mplateEditor.wizard({direction:\'Receive\', newTemplate: true});\" ><i class=\'fa " +
                    "fa-plus\'></i></button>\r\n            <button type=\"button\" class=\'btn btn-defau" +
                    "lt\' data-toggle=\"tooltip\" data-container=\"body\" data-placement=\"top\" title=\"Ex" +
                    "cute all templates\" data-loading-text=\'Executing...\' onclick=\"rsb.DBSetting.ex" +
                    "ecuteAll(event, $(this), $(\'#databaseSettingsForm #outputTemplatesTable\'))\"><i " +
                    "class=\'fa fa-play\'></i></button>\r\n            <button type=\"button\" class=\'btn" +
                    " btn-default\' data-toggle=\"tooltip\" data-container=\"body\" data-placement=\"top\"" +
                    " title=\"Reset saved history\" data-loading-text=\'Reseting...\' onclick=\"rsb.DBSet" +
                    "ting.resetHistory($(this))\"><i class=\'fa fa-refresh\'></i></button>\r\n          " +
                    "</span>\r\n        </div>\r\n        <div class=\"panel-body\">\r\n          These tem" +
                    "plates will be executed on the receive polling interval specified in the automa" +
                    "tion section.  For documentation and examples of output templates, click <a hre" +
                    "f=\"\">here</a>.\r\n        </div>\r\n        \r\n        <table class=\"table table" +
                    "-striped table-hover db-tmplt-table\" id=\"outputTemplatesTable\">\r\n          <col" +
                    " width=\"50px\"/>\r\n          <col />\r\n          <col width=\"50px\"/>\r\n          <c" +
                    "ol width=\"80px\"/>\r\n          <thead>\r\n            <tr>\r\n              <th>#</" +
                    "th>\r\n              <th>Name</th>\r\n              <th/>\r\n              <th/>\r\n  " +
                    "          </tr>\r\n          </thead>\r\n          <tbody>", false, false), ctxi);
	// Same listing as the Send call but with direction=Receive; the locals repeat the first call's
	// values under new names.
	string out1_arg_01 = "databaseListTemplate?portid=[port.portid]&direction=Receive";
	string out1_arg_11 = "out1";
	string out1_arg_21 = "_meta";
	string out1_arg_3_1 = this.GetRootKeyWord().I();
	string out1_arg_4_1 = this.GetRootKeyWord().b();
	bool out1_arg_5_1 = false;
	// Creates the Receive row delegate lazily, in the same way as sendRowCallback.
	if (databaseSettingsFormEnd_rst.receiveRowCallback==null) {
		databaseSettingsFormEnd_rst.receiveRowCallback = new QuadeRix.ItemCallback(databaseSettingsFormEnd_rst.RenderOutputTemplateRow);
	}
	// Uses the same slot layout as the Send call, with only the query and the callback differing,
	// so both tables are filled the same way.
	QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord(out1_arg_01, null, out1_arg_11, out1_arg_21, null, null, null, null, null, null, null, null, null, null, null, null, null, out1_arg_3_1, out1_arg_4_1, null, null, null, null, null, null, out1_arg_5_1, null, databaseSettingsFormEnd_rst.receiveRowCallback, null, null, null), ctxi);
    // Closes the output table and writes the automation fields, ending with </form>, so anything
    // written after this sits outside the form. Each checkbox carries data-uncheckvalue="false"
    // and is pre-checked through an expression such as [port.autosend | tolower | equals('true',
    // 'checked')]. The three text fields echo port values through htmlencode. Their popovers
    // describe 0 as "every interval" for the receive interval and "indefinitely" for maximum
    // attempts.
    QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n          </tbody>\r\n        </table>\r\n      </div>\r\n    </div>\r\n  </div>\r\n\r\n  <h4 clas" +
                    "s=\"page-header\"><span data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover" +
                    "\" data-content=\"Automation settings control the behavior of the application wh" +
                    "en translating is not initiated through the admin console. The application will" +
                    " automatically attempt to translate files that are dropped in the send folder f" +
                    "or this connection.\">Automation Settings</span></h4>\r\n\r\n  <div class=\"form-grou" +
                    "p\">\r\n    <div class=\"col-sm-12 \">\r\n      <div class=\"checkbox\">\r\n        <lab" +
                    "el>\r\n          <input type=\"checkbox\" name=\"autosend\" id=\"autosend\" value=\"true" +
                    "\" data-uncheckvalue=\"false\" [port.autosend | tolower | equals(\'true\', \'checked" +
                    "\')]/> Process files in the send directory\r\n        </label>\r\n      </div>\r\n   " +
                    " </div>\r\n  </div>\r\n    \r\n  <div class=\"form-group\">\r\n    <div class=\"col-sm" +
                    "-12 \">\r\n      <div class=\"checkbox\">\r\n        <label>\r\n          <input type=" +
                    "\"checkbox\" name=\"autoreceive\" id=\"autoreceive\" value=\"true\" data-uncheckvalue=" +
                    "\"false\" [port.autoreceive | tolower | equals(\'true\', \'checked\')]/> Execute rece" +
                    "ive templates on scheduled interval\r\n        </label>\r\n      </div>\r\n    </div>" +
                    "\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"receiveinterval\" cl" +
                    "ass=\"col-sm-3 control-label\">Receive Execution Interval (minutes):</label>\r\n   " +
                    " <div class=\"col-sm-2\">\r\n      <input type=\"text\" class=\"form-control\" name=\"rec" +
                    "eiveinterval\" id=\"receiveinterval\" data-toggle=\"popover\" data-html=\"true\" data-t" +
                    "rigger=\"hover\" placeholder=\"Receive Execution Interval\" data-content=\"If a valu" +
                    "e of 0 is specified, the application will attempt to execute receive templates" +
                    " every interval.\" value=\"[port.receiveinterval | htmlencode]\"/>\r\n    </div>\r\n " +
                    " </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"automationretryinterv" +
                    "al\" class=\"col-sm-3 control-label\">Retry Interval (minutes):</label>\r\n    <div c" +
                    "lass=\"col-sm-2\">\r\n      <input type=\"text\" class=\"form-control\" name=\"automat" +
                    "ionretryinterval\" id=\"automationretryinterval\" data-toggle=\"popover\" data-html=" +
                    "\"true\" data-trigger=\"hover\" placeholder=\"Retry Interval\" data-content=\" This is" +
                    " the interval that the application will wait before sending a file that encoun" +
                    "tered a failure when it was delivered.\" value=\"[port.automationretryinterval | " +
                    "htmlencode]\"/>\r\n    </div>\r\n  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <la" +
                    "bel for=\"automationmaxattempts\" class=\"col-sm-3 control-label\">Maximum Attempts" +
                    ":</label>\r\n    <div class=\"col-sm-2\">\r\n      <input type=\"text\" class=\"form-co" +
                    "ntrol\" name=\"automationmaxattempts\" id=\"automationmaxattempts\" data-toggle=\"pope" +
                    "over\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Retry Interval\" data-" +
                    "content=\"When an error occurs during an automated send transaction, the failed " +
                    "file is appended with a &quot;.failed.?&quot; extension, where &quot;?&quot; is th" +
                    "e number of send attempts. After the retry interval specified, the application" +
                    " will attempt to send the file again, incrementing the counter if unsuccessful." +
                    " After the specified number of attempts, the application will no longer attempt" +
                    " to send the file.<br> If a value of 0 is specified, the application will atte" +
                    "mpt to send the file indefinitely.\" value=\"[port.automationmaxattempts | htmlenc" +
                    "ode]\"/>\r\n    </div>\r\n  </div>\r\n</form>\r\n", false, false), ctxi);
      // Includes templateEditorModal.rst before the script, passing the root's I() value. The
      // editor's load and save go through rsb.DBSetting.templateProc, which sends PortId,
      // Direction, TemplateName and Content to src/databaseTemplate.rsd using the given HTTP verb.
      // Without a success function, templateProc shows rsb:emessage in #resultContainer or hides
      // that container.
      QuadeRix.IncludeHandler.ExecuteIncluded(new QuadeRix.IncludeHandler("templateEditorModal.rst", null, this.GetRootKeyWord().I()), ctxi);
      // The ready handler builds _templateEditor. listTables and listColumns call listMetadata
      // with "TABLE" or "COLUMN", and generate turns a table and its columns into an XML skeleton,
      // with matched characters in names becoming underscores. A column whose underscored name
      // equals its escaped name gets the short form: "id" yields <id/>, while "A&B" yields <A_B
      // column="..."></A_B>. save posts the template and, for a new one, scans the cells;
      // returning false on a matching name stops the loop and marks it not new. Otherwise it
      // appends a row numbered one past the last (1 if empty).
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n<script id=\"scriptInit\" type=\"text/javascript\">\r\n  var _templateEditor = null;\r\n  $" +
                    "(document).ready(function() {\r\n    _templateEditor = rsb.templateEditorFrom({\r\n" +
                    "      hasAddTableBtn: true,\r\n      wizardTitle: \"Add Template\",\r\n      editorTi" +
                    "tle: \"Template Editor\",\r\n      retrieveTemplateInfo: \"Retrieving template\",\r\n  " +
                    "    retrieveTableInfo: \"Connecting to [port.porttype] to retrieve a table listing" +
                    "\",\r\n      retrieveColumnInfo: \"Connecting to [port.porttype] to retrieve column" +
                    " information\",\r\n      listTables: function(connectionname, args, callback) { ret" +
                    "urn rsb.DBSetting.listMetadata(\"TABLE\", null, callback); },\r\n      listColumns: f" +
                    "unction(connectionname, name, args, callback) { return rsb.DBSetting.listMetadat" +
                    "a(\"COLUMN\", name, callback); },\r\n      generate: function(connectionname, name, c" +
                    "olumns, args, callback) {\r\n        var tableEle = name.replace(/\\[<|>|&|\"|\'|\\\\\\\\|\\\\s|\\]" +
                    "/g, \'_\');\r\n        var xml = \"<\" + tableEle + \" table=\\\"\" + rsb.xmlEscape(name) + " +
                    "\"\\\">\\\\r\\\\n\";\r\n        for(var i in columns) {\r\n          var col = columns\\[i\\].name" +
                    ";\r\n          var colEle = col.replace(/\\[<|>|&|\"|\'|\\\\\\\\|\\\\s|\\]/g, \'_\');\r\n          col =" +
                    " rsb.xmlEscape(col);\r\n          if (colEle == col) {\r\n            xml += \"\\\\t<\" + co" +
                    "lEle + \"/>\\\\r\\\\n\";\r\n          } else {\r\n            xml += \"\\\\t<\" + colEle +" +
                    " \" column=\\\"\" + rsb.xmlEscape(col) + \"\\\"></\" + colEle + \">\\\\r\\\\n\";\r\n        " +
                    "  }\r\n        }\r\n        xml += \"</\" + tableEle + \">\";\r\n        callback(xml" +
                    ");\r\n      },\r\n      save : function(connectionname, tablename, name, code, args, c" +
                    "allback){\r\n        rsb.DBSetting.templateProc(\"POST\", args.direction, name, code," +
                    " function(result) {\r\n          if (callback) {\r\n            callback(result);\r\n   " +
                    "       }\r\n          if (args.newTemplate) {\r\n            var isOutput = (args.d" +
                    "irection.toLowerCase() == \"receive\");\r\n            var table = isOutput ? $(\"#dat" +
                    "abaseSettingsForm #outputTemplatesTable\") : $(\"#databaseSettingsForm #inputTempl" +
                    "atesTable\");\r\n            $(table).find(\'tbody tr td\').each(function() {\r\n       " +
                    "       return (args.newTemplate = (rsb.trimStr($(this).text()) != name));\r\n      " +
                    "      });\r\n            if (args.newTemplate) {\r\n              var lastRowId = ta" +
                    "ble.find(\"tbody tr th\").last().text();\r\n              if (lastRowId.length == 0) " +
                    "{\r\n                lastRowId = \"0\";\r\n              }\r\n              var html = " +
                    "\'<tr class=\"hover pointercursor\" data-templatename=\"\' + rsb.xmlEscape(name) + \'\" data-direction=\"\' + rsb.xmlEscape(args.direction) + \'\" onclick=\"_templateEditor.edit($(this).attr(\\\'data-templatename\\\'), {d" +
                    "irection:$(this).attr(\\\'data-direction\\\'), newTemplate: false});\">\' +\r\n              \'<" +
                    "th scope=\"row\">\' + (parseInt(lastRowId) + 1) + \'</th>\' +\r\n              \'<td>\' " +
                    "+ rsb.xmlEscape(name) +\r\n              \'<td class=\"db-tmplt-result\"></td><td>\' +\r\n              \'" +
                    "<div class=\"pull-right hover-display\">\' +\r\n              \'<i class=\"fa fa-edit f" +
                    "a-fw\" data-toggle=\"tooltip\" data-placement=\"top\" title=\"Edit\"></i>\';\r\n          " +
                    "    if (isOutput) {\r\n                html += \'<i class=\"fa fa-play fa-fw\" data-to" +
                    "ggle=\"tooltip\" data-placement=\"top\" title=\"Execute\" onclick=\"rsb.DBSetting.execu" +
                    "teTemplate(event, $(this), $(this).parents(\\\'tr:eq(0)\\\').attr(\\\'data-templatename\\\'));\"></i>\';\r\n              }\r\n         " +
                    "     html += \'<i class=\"fa fa-remove fa-fw\" data-toggle=\"tooltip\" data-placement=" +
                    "\"top\" title=\"Delete\" onclick=\"rsb.DBSetting.deleteTemplate(event, $(this).parents" +
                    "(\\\'tr:eq(0)\\\'), $(this).parents(\\\'tr:eq(0)\\\').attr(\\\'data-direction\\\'), $(this).parents(\\\'tr:eq(0)\\\').attr(\\\'data-templatename\\\'));\"></i></div></td>" +
                    "</tr>\';\r\n              table.find(\"tbody\").append(html);\r\n              table." +
                    "find(\"tbody tr\").last().find(\'\\[data-toggle=\"tooltip\"\\]\').tooltip();\r\n          " +
                    "  }\r\n          }\r\n        });\r\n      },\r\n      load : function(name, args, cal" +
                    "lback){\r\n        rsb.DBSetting.templateProc(\"GET\", args.direction, name, null, " +
                    "callback);\r\n      }\r\n    });\r\n  });\r\n  rsb.DBSetting = rsb.DBSetting || {};\r\n" +
                    "\r\n  rsb.DBSetting.executeAll = function(e, btn, table) {\r\n    $(table).find(\'tbo" +
                    "dy tr\').each(function (){\r\n      rsb.DBSetting.executeTemplate(e, $(this).find(\'" +
                    "td div i.fa-play\'), rsb.trimStr($(this).find(\'td:eq(0)\').text()));\r\n    });\r\n  " +
                    "}\r\n  \r\n  rsb.DBSetting.resetHistory = function(button) {\r\n    var postData = {" +
                    " \"@json\": true, \"portid\": \"[port.portid]\" };\r\n    $.ajax({\r\n      type: \"POST\"," +
                    "\r\n      url: \"src/resetHistory.rsb\",\r\n      data: postData,\r\n      success: fun" +
                    "ction(data, textStatus, jqXHR) {\r\n        var result = data\\[\"items\"\\];\r\n        i" +
                    "f (result && result.length > 0 && result\\[0\\]\\[\"rsb:emessage\"\\]) {\r\n          var" +
                    " errorMsg = result\\[0\\]\\[\"rsb:emessage\"\\];\r\n          rsb.showResult($(\"#databas" +
                    "eSettingsForm #resultContainer\"), errorMsg, false);\r\n        } else {\r\n          " +
                    "rsb.showResult($(\"#databaseSettingsForm #resultContainer\"), \"The history has bee" +
                    "n reset.\", true);\r\n        }\r\n      }\r\n    });\r\n  }\r\n\r\n  rsb.DBSetting.exec" +
                    "uteTemplate = function(e, i, templatename) {\r\n    rsb.stopPropagation(e);\r\n    va" +
                    "r td = $(i).parents(\'td\').siblings(\'.db-tmplt-result\');\r\n    if ($(td).find(\"spa" +
                    "n\").length == 0) {\r\n      $(td).append(\'<span class=\"label\" data-toggle=\"popover" +
                    "\" data-trigger=\"hover\" data-placement=\"top\" onclick=\"rsb.stopPropagation(event)\">" +
                    "</span>\');\r\n      $(td).find(\"span\").popover();\r\n    }\r\n    if ($(td).find(\"span" +
                    "\").hasClass(\'label\')) {\r\n      $(i).addClass(\'notallowed\');\r\n      $(td).find(\"sp" +
                    "an\").addClass(\'fa fa-spinner fa-pulse\').removeClass(\'label label-success label-war" +
                    "ning label-danger\').text(\"\");\r\n      var postData = { \"@json\": true, \"portid\": \"[" +
                    "port.portid]\", \"Templates\": templatename };\r\n      $.ajax({\r\n        url: \"src/" +
                    "executeTemplate.rsb\",\r\n        type: \"POST\",\r\n        data: postData,\r\n        s" +
                    "uccess: function(data, textStatus, jqXHR) {\r\n          var result = data\\[\"items\"\\" +
                    "];\r\n          var status = \"success\";\r\n          var message = \'Retrieved data succ" +
                    "essfully.\';\r\n          if (result && result.length > 0) {\r\n            if (result" +
                    "\\[0\\]\\[\"rsb:emessage\"\\]) {\r\n              message = result\\[0\\]\\[\"rsb:emessage\"\\];\r\n     " +
                    "         success = false;\r\n              status = \"error\";\r\n            } else {\r" +
                    "\n              message = result\\[0\\]\\[\"message\"\\];\r\n              status = result\\" +
                    "[0\\]\\[\"result\"\\].toLowerCase();\r\n            }\r\n          }\r\n          if (status " +
                    "== \'success\') {\r\n            $(td).find(\"span\").addClass(\'label-success\').attr(\'d" +
                    "ata-content\', message).text(\'Success!\');\r\n          } else if (status == \'warning" +
                    "\') {\r\n            $(td).find(\"span\").addClass(\'label-warning\').attr(\'data-content" +
                    "\', message).text(\'Warning!\');\r\n          } else {\r\n            $(td).find(\"span\"" +
                    ").addClass(\'label-danger\').attr(\'data-content\', message).text(\'Failure!\');\r\n     " +
                    "     }\r\n        }\r\n      }).always(function() {\r\n        $(td).find(\"span\").rem" +
                    "oveClass(\'fa fa-spinner fa-pulse\').addClass(\'label\');\r\n        $(i).removeClass" +
                    "(\'notallowed\');\r\n      });\r\n    }\r\n  }\r\n\r\n  rsb.DBSetting.deleteTemplate = funct" +
                    "ion(e, row, direction, templatename) {\r\n    rsb.stopPropagation(e);\r\n    if (confi" +
                    "rm(\'Are you sure you want to delete template \' + templatename + \'?\')) {\r\n      rsb" +
                    ".DBSetting.templateProc(\"DELETE\", direction, templatename);\r\n      $(row).nextAll" +
                    "().each(function () {\r\n        $(this).find(\"th\").html(parseInt($(this).find(\"th\")." +
                    "text()) - 1);\r\n      });\r\n      $(row).remove();\r\n    }\r\n  }\r\n\r\n  rsb.DBSetting." +
                    "templateProc = function(type, direction, templatename, content, successFunc) {\r\n " +
                    "   var postData = { \"@json\": true, \"PortId\": \"[port.portid]\", \"Direction\" : dir" +
                    "ection, \"TemplateName\": templatename, \"Content\": content };\r\n    $.ajax({\r\n      t" +
                    "ype: type,\r\n      url: \"src/databaseTemplate.rsd\",\r\n      data: postData,\r\n      " +
                    "success: function(data, textStatus, jqXHR) {\r\n        var result = data\\[\"items\"\\];\r" +
                    "\n        if (successFunc) {\r\n          successFunc(result);\r\n        } else {\r\n    " +
                    "      if (result && result.length > 0 && result\\[0\\]\\[\"rsb:emessage\"\\]) {\r\n       " +
                    "     var errorMsg = result\\[0\\]\\[\"rsb:emessage\"\\];\r\n            rsb.showResult($(\"#d" +
                    "atabaseSettingsForm #resultContainer\"), errorMsg, false);\r\n          } else {\r\n   " +
                    "         $(\"#databaseSettingsForm #resultContainer\").addClass(\'hidden\');\r\n         " +
                    " }\r\n        }\r\n      }\r\n    });\r\n  }\r\n\r\n  rsb.DBSetting.listMetadata = function(" +
                    "category, table, callback) {\r\n    var postData = { \"@json\": true, \"portid\": \"[port" +
                    ".portid]\", \"Category\": category, \"Table\": table };\r\n    $.ajax({\r\n      type:" +
                    " \'POST\',\r\n      url: \'src/databaseListMetadata.rsb\',\r\n      data: postData,\r\n   " +
                    "   success: function(data, textStatus, jqXHR) {\r\n        callback(data\\[\"items\"\\]);" +
                    "\r\n      }\r\n    });\r\n  }\r\n</script>", false, false), ctxi);
    }
    /// <summary>
    /// Returns this instance, so every "root" value used in Exec is read from the page being
    /// rendered.
    /// </summary>
    public QuadeRix.HelpPageBase GetRootKeyWord()
    {
      QuadeRix.HelpPageBase root_ctxi;
      root_ctxi = this;
      return root_ctxi;
    }
    
    /// <summary>
    /// Hands this instance and the context to HelpPageBase.ApplyContext; it does nothing else.
    /// </summary>
    public void ExecRSB(QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
    }
    
    /// <summary>
    /// Writes one Send row. [_index] fills the number cell, and the row's data attributes carry the
    /// name and direction that the editor click reads. The Delete icon calls
    /// rsb.DBSetting.deleteTemplate, which passes the event to rsb.stopPropagation and, after
    /// confirmation, sends a DELETE. It then decrements the number of every later row and removes
    /// this one, so deleting row 2 of 4 turns rows 3 and 4 into 2 and 3.
    /// </summary>
    private static void RenderInputTemplateRow(QuadeRix.ScriptContext ctxi_1)
    {
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n            <tr class=\"hover pointercursor\" data-templatename=\"[out1.templatename | htmlencode]\" " +
                    "data-direction=\"[out1.direction | htmlencode]\" onclick=\"_templateEditor.edit($(this).attr(\'data-templatename\'), " +
                    "{direction:$(this).attr(\'data-direction\'), newTemplate: false});\">\r\n     " +
                    "         <th scope=\"row\">[_index]</th>\r\n              <td>\r\n                [" +
                    "out1.templatename | htmlencode]\r\n              </td>\r\n              <td class=\"db-tmplt-r" +
                    "esult\">\r\n              </td>\r\n              <td>\r\n                <div class=" +
                    "\"pull-right hover-display\">\r\n                  <i class=\"fa fa-edit fa-fw\" data-" +
                    "toggle=\"tooltip\" data-placement=\"top\" data-original-title=\"Edit\"></i>\r\n                " +
                    "  <i class=\"fa fa-remove fa-fw\" data-toggle=\"tooltip\" data-placement=\"top\" data-" +
                    "original-title=\"Delete\" onclick=\"rsb.DBSetting.deleteTemplate(event, $(this).paren" +
                    "ts(\'tr:eq(0)\'), $(this).parents(\'tr:eq(0)\').attr(\'data-direction\'), $(this).parents(\'tr:eq(0)\').attr(\'data-templatename\'));\"></i>\r\n               " +
                    " </div>\r\n              </td>\r\n            </tr>", false, false), ctxi_1);
    }
    
    /// <summary>
    /// Writes the same row as RenderInputTemplateRow plus a Play icon. executeTemplate runs only
    /// when the result cell's span has the "label" class. It swaps that class for a spinner during
    /// the POST to src/executeTemplate.rsb, so repeat clicks are ignored until the always handler
    /// restores it. rsb:emessage shows Failure!; otherwise the lower-cased "result" picks Success!,
    /// Warning! or Failure!, and an empty reply counts as success. executeAll calls it for every
    /// row, using the trimmed first-cell text as the name.
    /// </summary>
    private static void RenderOutputTemplateRow(QuadeRix.ScriptContext ctxi_1)
    {
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n            <tr class=\"hover pointercursor\" data-templatename=\"[out1.templatename | htmlencode]\" " +
                    "data-direction=\"[out1.direction | htmlencode]\" onclick=\"_templateEditor.edit($(this).attr(\'data-templatename\'), " +
                    "{direction:$(this).attr(\'data-direction\'), newTemplate: false});\">\r\n     " +
                    "         <th scope=\"row\">[_index]</th>\r\n              <td>\r\n                [" +
                    "out1.templatename | htmlencode]\r\n              </td>\r\n              <td class=\"db-tmplt-r" +
                    "esult\">\r\n              </td>\r\n              <td>\r\n                <div class=" +
                    "\"pull-right hover-display\">\r\n                  <i class=\"fa fa-edit fa-fw\" data-" +
                    "toggle=\"tooltip\" data-placement=\"top\" data-original-title=\"Edit\"></i>\r\n                " +
                    "  <i class=\"fa fa-play fa-fw\" data-toggle=\"tooltip\" data-placement=\"top\" data-orig" +
                    "inal-title=\"Execute\" onclick=\"rsb.DBSetting.executeTemplate(event, $(this), $(this).parents(\'tr:eq(0)\').attr(\'data-templatename\'));\"></i>\r\n                  <i class=\"fa fa-remove fa-fw\" data-toggl" +
                    "e=\"tooltip\" data-placement=\"top\" data-original-title=\"Delete\" onclick=\"rsb.DBSetti" +
                    "ng.deleteTemplate(event, $(this).parents(\'tr:eq(0)\'), $(this).parents(\'tr:eq(0)\').attr(\'data-direction\'), " +
                    "$(this).parents(\'tr:eq(0)\').attr(\'data-templatename\'));\"></i>\r\n                </div>\r\n              </td>\r\n            <" +
                    "/tr>", false, false), ctxi_1);
    }

  	/// <summary>
  	/// Writes scopeId onto the given address. T0 is constrained to IPAddress, which makes the
  	/// ScopeId setter available.
  	/// </summary>
  	internal static void ApplyScopeId<T0>(T0 address, long scopeId, int key1, int key2) where T0 : System.Net.IPAddress
  	{
  		// For an IPv4 address the IPAddress.ScopeId setter throws SocketException. Values below 0
  		// or above 0xFFFFFFFF throw ArgumentOutOfRangeException.
  		address.ScopeId = scopeId;
  	}
  }
}
