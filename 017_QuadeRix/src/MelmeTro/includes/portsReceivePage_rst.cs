/*
 * Renders the received-files view for one port: a header naming the receive folder, refresh and
 * delete controls, an optional Receive button, an error alert, and a table whose client script
 * loads rows from api/transactions.rsd filtered to this port's Receive direction. Exec writes
 * literal HTML and JavaScript chunks in a fixed order through PrintElement.WriteOutput, and
 * template conditions (IfStatement, CheckStatement) decide which optional chunks are written
 * between them. SetTag and UnsetElement pairs create short-lived template variables that later
 * bracketed expressions read and then remove them. Several chunks end in the middle of a
 * JavaScript statement, so the write order must be kept exactly.
 */
using MelmeTro;
namespace MelmeTro.includes {
  internal sealed class portsReceivePage_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
    public portsReceivePage_rst():base(null, null, null, "*") {}
    protected internal override void Exec(QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.IFileAccessor fileAccessor = QuadeRix.ContextFactory.CreateWrapper();
      QuadeRix.IDirectoryWriter response = null;
      // The header step is skipped when no accessor is returned or when Depth() is above 1; the
      // page output is written either way.
      bool skip = (fileAccessor == null) || (ctxi.Format.Validity.Depth() > 1);
      if (!skip) {
        response = fileAccessor.CreateResponse();
        // Only lets the page be framed by pages from the same origin.
        response.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }
      // The outer div opened here is left open so the optional Receive button lands beside the
      // delete group; the next unconditional chunk closes it. The Delete button starts disabled
      // and is enabled by inToggleSelected.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<div class=\"section-top\">\r\n  <h5>Processed files will be placed into the <strong style=\"word-wrap:break-word;\">[port.receivefolder]</strong> folder.</h5>\r\n</div>\r\n\r\n<div>\r\n  <button type=\"button\" class=\"btn btn-default\" onclick=\"$(\'#receiveTable\').DataTable().ajax.reload()\"><i class=\"fa fa-refresh\"></i>&nbsp;</button>\r\n  <div class=\"btn-group\">\r\n    <button type=\"button\" class=\"btn btn-default\" id=\"btn-in-delete\" data-loading-text=\"Deleting...\" onclick=\"rsb.connect.deleteLogs(\'[page.currentportid]\', $(\'#receiveTable\'), $(this), $(\'#receiveError\'), \'$filter=Folder eq Receive\')\" disabled><i class=\"fa fa-trash\"></i> Delete</button>\r\n    <button type=\"button\" class=\"btn btn-default dropdown-toggle\" data-toggle=\"dropdown\" aria-haspopup=\"true\" aria-expanded=\"false\">\r\n      <span class=\"caret\"></span>&nbsp;\r\n    </button>\r\n    <ul class=\"dropdown-menu\">\r\n      <li><a class=\"pointercursor\" onclick=\"rsb.connect.deleteAllLogs(\'[page.currentportid]\', \'Receive\', $(\'#receiveTable\'), $(\'#receiveError\'))\"><i class=\"fa fa-trash\"></i> Delete All Logs</a></li>\r\n    </ul>\r\n  </div>", false, false), ctxi);
      // The port type is upper-cased before comparing, so a type of "sftp" becomes 'SFTP' ==
      // 'SFTP' and the Receive button is written; a type such as "AS2" matches none of the five
      // values and the button is left out.
      skip = (!(QuadeRix.IfStatement.Evaluate((new QuadeRix.IfStatement(null, null, "notnull", null, "\'[port.porttype | toUpper]\' == \'FTP\' || \'[port.porttype | toUpper]\' == \'SFTP\' || \'[port.porttype | toUpper]\' == \'S3\' || \'[port.porttype | toUpper]\' == \'SCP\' || \'[port.porttype | toUpper]\' == \'AS4\'", null)), ctxi)));
      if (!skip) {
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n    <button type=\"button\" class=\"btn btn-default\" data-loading-text=\"Receiving...\" onclick=\"rsb.connect.downloadFiles(\'[page.currentportid]\', $(this), $(\'#receiveError\'), $(\'#receiveTable\'))\"><i class=\"fa fa-download\"></i> Receive</button>", false, false), ctxi);
      }
      // This chunk stops right after lengthMenu inside the options object literal so that a
      // pageLength entry can be spliced in next.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n</div>\r\n\r\n<h4></h4>\r\n<div class=\"form-result-static alert alert-dismissible fade in hidden\" id=\"receiveError\"><button type=\"button\" class=\"close\" onclick=\"$(this).parent().hide();\"><span aria-hidden=\"true\">&times;</span><span class=\"sr-only\">Close</span></button><content></content></div>\r\n<div class=\"table-container\" id=\"receiveTableContainer\">\r\n  <table id=\"receiveTable\" class=\"table table-hover table-bordered table-striped table-condensed dataTable\" width=\"100%\">\r\n    <thead>\r\n      <tr>\r\n        <th><input class=\"checkbox-toggle-all\" id=\"receiveToggleAll\" type=\"checkbox\"></th>\r\n        <th></th>\r\n        <th>Date/Time</th>\r\n        <th>Status</th>\r\n        <th>Port</th>\r\n        <th>Direction</th>\r\n        <th>File Name</th>\r\n        <th>File Path</th>\r\n        <th>File Size</th>\r\n      </tr>\r\n    </thead>\r\n    <tbody>\r\n      \r\n    </tbody>\r\n  </table>\r\n</div>\r\n\r\n<script id=\"scriptInit\" type=\"text/javascript\">\r\n  $(document).ready(function() {\r\n    var filter = \"Direction eq Receive and PortId eq \'[page.currentportid]\'\";\r\n    var options = {\r\n      searching: false,\r\n      autoWidth: false,\r\n      sDom: \"<\'row\'<\'col-md-3\'f>r>t<\'row\'<\'col-md-3\'i><\'col-md-2 table-filter\'><\'col-md-2 nowrap\'l><\'col-md-5\'p>>\",\r\n      lengthMenu: \\[10, 20, 50, 100, 200, 500\\],", false, false), ctxi);
      // When _session.recordsperpage has no value, no pageLength line is written.
      skip = (!(QuadeRix.CheckStatement.EvaluateValue((new QuadeRix.CheckStatement(null, "_session.recordsperpage", "hasvalue", null, null, null, null)), ctxi)));
      if (!skip) {
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n          pageLength: [_session.recordsperpage],", false, false), ctxi);
      }
      // Opens an if block on messageid that stays open until the chunk after the info-column
      // branch closes it.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n      rowCallback: function (row, data) {\r\n        if (data\\[\"status\"\\] == \"Receive Error\") {\r\n          $(row).children(\".status\").addClass(\"text-danger\");\r\n        } else if (data\\[\"status\"\\] == \"Receive Warning\" || data\\[\"status\"\\] == \"Processing\") {\r\n          $(row).children(\".status\").addClass(\"text-warning\");\r\n        } else if (data\\[\"status\"\\] == \"Received\") {\r\n          $(row).children(\".status\").addClass(\"text-success\");\r\n        }\r\n        $(row).children(\"td:first\").html(\'<input type=\"checkbox\">\').click(rsb.portsReceive.inToggleSelected);\r\n        if (data\\[\"messageid\"\\] != null) {", false, false), ctxi);
      // Tilde delimiters around each type, and around the searched type below, keep a type from
      // matching part of a longer name.
      QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "infocheckvalue", "~x12~excel~edifact~openpgp~", null, null), ctxi);
      // inforesult is "true" when the lower-cased port type is not found in the list (lfind gives
      // -1) and "false" when it is; for "x12", "~x12~" is found, so the result is "false".
      QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "inforesult", "[infocheckvalue | lfind(~[port.porttype | toLower]~) | equals(-1, \"true\", \"false\")]", null, null), ctxi);
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n          var logInfo = $(\\[\r\n            $(\'<input type=\"hidden\" name=\"messageid\"/>\').val(data\\[\"messageid\"\\])\\[0\\],\r\n            $(\'<input type=\"hidden\" name=\"direction\" value=\"Receive\"/>\')\\[0\\],\r\n            $(\'<input type=\"hidden\" name=\"filename\"/>\').val(data\\[\"filename\"\\])\\[0\\],\r\n            $(\'<input type=\"hidden\" name=\"filepath\"/>\').val(data\\[\"filepath\"\\])\\[0\\]\r\n          \\]);", false, false), ctxi);
      // Listed types only get the hidden message fields in the second cell; any other type also
      // gets a plus icon that opens showDetails and a click handler on the fifth cell for
      // showMessageInfo.
      skip = (!(QuadeRix.IfStatement.Evaluate((new QuadeRix.IfStatement(null, "inforesult", "equals", "false", null, null)), ctxi)));
      if (!skip) {
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n              $(row).children(\"td:eq(1)\").empty().append(logInfo);", false, false), ctxi);
      } else {
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n              $(row).children(\"td:eq(1)\").html(\'<i class=\"fa fa-plus-circle\"></i>\').append(logInfo).click({ \"data\": rsb.decodeRowData(data), \"resultContainer\": \"#receiveError\" }, rsb.connect.showDetails);\r\n              $(row).children(\"td:eq(4)\").click(data, rsb.connect.showMessageInfo);", false, false), ctxi);
      }
      // Both temporary variables are removed once the branch has been chosen, since nothing later
      // in the page reads them.
      QuadeRix.UnsetElement.Unset(new QuadeRix.UnsetElement(null, "infocheckvalue", null), ctxi);
      QuadeRix.UnsetElement.Unset(new QuadeRix.UnsetElement(null, "inforesult", null), ctxi);
      // Closes the messageid block and rowCallback, then sorts by the third column (timestamp)
      // newest first. preAjax rebuilds the filter on each load: for a selected "CEM Received
      // Error" it strips "CEM " to give Status eq 'Received Error' and limits rows to CEM Request
      // or CEM Response filenames, while any other non-All status excludes those filenames. Each
      // draw clears the toggle-all box and each load disables Delete again.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n        }\r\n      },\r\n      order: \\[\\[ 2, \'desc\' \\]\\],\r\n      columns: \\[\r\n        {\r\n          orderable: false,\r\n          width: \"5px\",\r\n          data: null,\r\n          className: \"details-control center\",\r\n        },\r\n        {\r\n          orderable: false,\r\n          width: \"5px\",\r\n          data: \"messageid\",\r\n          className: \"details-control center\",\r\n        },\r\n        { \r\n          data: \"timestamp\",\r\n          render: rsb.formatTimestamp,\r\n          width: \"120px\",\r\n          className: \"center hidden-xxs\",\r\n        },\r\n        { \r\n          data: \"status\",\r\n          width: \"120px\",\r\n          className: \"center status\"\r\n        },\r\n        { \r\n          data: \"portid\",\r\n          width: \"75px\",\r\n          className: \"center\",\r\n          visible: false\r\n        },\r\n        { \r\n          data: \"direction\",\r\n          width: \"75px\",\r\n          className: \"center\",\r\n          visible: false\r\n        },\r\n        {\r\n          data: \"filename\",\r\n          render: rsb.htmlEncode\r\n        },\r\n        {\r\n          data: \"filepath\",\r\n          visible: false\r\n        },\r\n        { \r\n          data: \"filesize\",\r\n          render: rsb.connect.formatFileSize,\r\n          width: \"100px\",\r\n          className: \"center hidden-xs\"\r\n        }\r\n      \\],\r\n      preAjax: function(opt)  {\r\n        opt\\[\"requestData\"\\] = { \"$filter\": filter };\r\n        var status = $(\"#receiveTableContainer div.table-filter select\").val();\r\n        if (status && status != \"All\") {\r\n          if (status.indexOf(\"CEM\") > -1) {\r\n            status = status.replace(/CEM /g, \"\");\r\n            opt\\[\"requestData\"\\]\\[\"$filter\"\\] += \" and (Filename eq \'CEM Request\' or Filename eq \'CEM Response\')\";\r\n          } else {\r\n            opt\\[\"requestData\"\\]\\[\"$filter\"\\] += \" and (Filename ne \'CEM Request\' and Filename ne \'CEM Response\')\";\r\n          }\r\n          opt\\[\"requestData\"\\]\\[\"$filter\"\\] += \" and Status eq \'\" + status + \"\'\";\r\n        }\r\n      },\r\n      drawCallback: function(settings) {\r\n        $(\"#receiveToggleAll\").removeAttr(\"checked\");\r\n      },\r\n      afterAjax: function(settings) {\r\n        $(\"#btn-in-delete\").attr(\"disabled\", \"true\");\r\n      }\r\n    };\r\n    rsb.initTable($(\"#receiveTable\"), \"api/transactions.rsd\", $(\"#receiveError\"), options);\r\n    $(\"#receiveTable #receiveToggleAll\").change(rsb.portsReceive.inToggleSelected);", false, false), ctxi);
      // Types in this list lose the error and warning filter options below.
      QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "rcvsinglecheckvalue", "~x12~excel~edifact~", null, null), ctxi);
      // Only types in this list get the CEM filter options.
      QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "rcvcemcheckvalue", "~as2~oftp~", null, null), ctxi);
      // Received and All are always offered. For "as2" the first lookup returns -1, so the error
      // and warning options appear, and the second finds "~as2~", so the three CEM options appear
      // too; for "x12" neither set is added.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n    var filterHtml = \'<select class=\"form-control input-sm\" onchange=\"$(\\\'#receiveTable\\\').DataTable().ajax.reload()\"><option>All</option><option>Received</option>\' +\r\n    \'[rcvsinglecheckvalue | lfind(~[port.porttype | toLower]~) | equals(-1, \"<option>Receive Error</option><option>Receive Warning</option>\", \"\")]\' +\r\n    \'[rcvcemcheckvalue | lfind(~[port.porttype | toLower]~) | notequals(-1, \"<option>CEM Received</option><option>CEM Received Error</option><option>CEM Received Warning</option>\", \"\")]\' +\r\n    \'</select>\';\r\n    $(\"#receiveTableContainer div.table-filter\").html(filterHtml);", false, false), ctxi);
      // Removed after the filter markup is built, as no later expression uses them.
      QuadeRix.UnsetElement.Unset(new QuadeRix.UnsetElement(null, "rcvsinglecheckvalue", null), ctxi);
      QuadeRix.UnsetElement.Unset(new QuadeRix.UnsetElement(null, "rcvcemcheckvalue", null), ctxi);
      // The table reloads whenever its tab is shown. inToggleSelected enables Delete only while at
      // least one checked row lacks the unsent-file class.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n    $(\"#portsReceiveTab\").on(\'shown.bs.tab\', function (e) {\r\n      $(\'#receiveTable\').DataTable().ajax.reload();\r\n    });\r\n  });\r\n  rsb.portsReceive = rsb.portsReceive || {};\r\n  rsb.portsReceive.inToggleSelected = function(event) {\r\n    rsb.toggleSelected(event);\r\n\r\n    var transactionLogs = $(\'#receiveTable\').find(\"tbody tr:not(.unsent-file)\").has(\"input\\[type=\'checkbox\'\\]:checked\");\r\n    if (transactionLogs.length > 0) {\r\n      $(\"#btn-in-delete\").removeAttr(\"disabled\");\r\n    } else {\r\n      $(\"#btn-in-delete\").attr(\"disabled\", \"true\");\r\n    }\r\n  }\r\n</script>", false, false), ctxi);
    }
    /// <summary>
    /// Returns this page instance itself as the root.
    /// </summary>
    public QuadeRix.HelpPageBase GetRootKeyWord()
    {
      QuadeRix.HelpPageBase root = this;
      return root;
    }
    /// <summary>
    /// Passes this page and the given context to HelpPageBase.ApplyContext.
    /// </summary>
    public void ExecRSB(QuadeRix.ScriptContext ctxi)
    {
      QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
    }
  }
}
