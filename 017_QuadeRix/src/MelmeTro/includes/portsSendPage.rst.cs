/*
 * Renders the Send tab of a port page as HTML plus an inline script that drives a DataTables list
 * of sent transactions and of files still waiting in the port's send folder. Exec writes the
 * markup in order through PrintElement. Port-type checks decide which toolbar buttons, menu items
 * and status filter options appear. Midway through the script, Exec calls portGetFiles.
 * WriteFileItem turns each returned file into a JavaScript object literal, so the first table load
 * needs no extra request. Temporary context tags are set just before the output that reads them
 * and unset afterwards.
 */
using QuadeRix;
#pragma warning disable 1591
#region MelmeTro.includes.portsSendPage_rst

using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Timers;
using System.Web;
using System.Web.UI;
using System.Web.Security;
using System.Xml.Serialization;
using MelmeTro;

namespace MelmeTro.includes {
/// <summary>
/// Page class whose whole output is produced by Exec; GetRootKeyWord and ExecRSB are its two
/// IKeywordResolver-facing entry points.
/// </summary>
sealed class portsSendPage_rst : HelpPageBase, IKeywordResolver {

	public portsSendPage_rst () : base (null,null,null,"*") {
	}

	/// <summary>
	/// Shared by every instance and created lazily on the first Exec run, then reused by each later
	/// portGetFiles call.
	/// </summary>
	static ItemCallback fileItemCallback = null;
	static ErrorCallback fileErrorCallback = null;
	
	/// <summary>
	/// Builds the page strictly top to bottom, so the order of writes is the order of the emitted
	/// HTML and JavaScript. A script literal is left open before the portGetFiles call and closed
	/// after it, so moving either write breaks the generated script.
	/// </summary>
	protected internal override void Exec (ScriptContext ctxi) {
		RSBException exr = null;
		bool fl;
		
		// The frame header is only set when a wrapper is returned and the format's validity depth
		// is at most 1; a depth of 2 or more skips it.
		var accessor = ContextFactory.CreateWrapper ();
		if (accessor != null && ctxi.Format.Validity.Depth () <= 1) {
			var response = accessor.CreateResponse ();
			response.SetHeader ("X-Frame-Options", "SAMEORIGIN");
		}
		// The Delete button starts disabled; rsb.portsSend.outToggleSelected, emitted at the end,
		// enables it once rows are checked.
		PrintElement.WriteOutput (new PrintElement (@"<div class=""section-top"">
  <h5>Place files and/or messages that need to be processed into the <strong style=""word-wrap:break-word;"">[port.sendfolder]</strong> folder.</h5>
</div>

<div>
  <button type=""button"" class=""btn btn-default"" onclick=""$('#sendTable').DataTable().ajax.reload()""><i class=""fa fa-refresh""></i>&nbsp;</button>
  <div class=""btn-group"">
    <button type=""button"" class=""btn btn-default"" id=""btn-out-delete"" data-loading-text=""Deleting..."" onclick=""rsb.connect.deleteLogs('[page.currentportid]', $('#sendTable'), $(this), $('#sendError'), '$filter=Folder eq Send')"" disabled><i class=""fa fa-trash""></i> Delete</button>
    <button type=""button"" class=""btn btn-default dropdown-toggle"" data-toggle=""dropdown"" aria-haspopup=""true"" aria-expanded=""false"">
      <span class=""caret""></span>&nbsp;
    </button>
    <ul class=""dropdown-menu"">
      <li><a class=""pointercursor"" onclick=""rsb.connect.deleteAllLogs('[page.currentportid]', 'Send', $('#sendTable'), $('#sendError'))""><i class=""fa fa-trash""></i> Delete All Logs</a></li>
    </ul>
  </div>", false, false), ctxi);
		// The expression lowercases the port type and compares it to soap, and the result is
		// matched against the string false, so the Send button is emitted for every non-SOAP port,
		// e.g. AS2 gives as2, then false, and the button appears.
		if (MatchElement.IsMatch (new MatchElement ("false", 0, "[port.porttype | toLower | equals('soap')]"), ctxi)) {
			PrintElement.WriteOutput (new PrintElement (@"
    <button type=""button"" class=""btn btn-default"" id=""btn-out-send"" data-loading-text=""Sending..."" onclick=""rsb.connect.sendFiles('[page.currentportid]', $('#sendTable'), $(this), $('#sendError'))"" disabled><i class=""fa fa-share""></i> Send</button>", false, false), ctxi);
		}
		// For AS2 ports, the restart button's class resolves to hidden when useas2restart
		// lowercases to false. The hidden portRestart input carries the same flag, and rowCallback
		// reads it to append [R] to error rows that have an etag.
		if (IfStatement.Evaluate (new IfStatement (null, "port.porttype", "equalsignorecase", "AS2", null, null), ctxi)) {
			PrintElement.WriteOutput (new PrintElement (@"
    <button type=""button"" class=""btn btn-default [port.useas2restart | toLower | equals('false', 'hidden', '')]"" id=""sendRestartButton"" data-loading-text=""Sending..."" onclick=""rsb.connect.restartFiles('[page.currentportid]', $('#sendTable'), $('#portRestart').val(), $(this), $('#sendError'))""><i class=""fa fa-share""></i> Restart</button>
    <input type=""hidden"" id=""portRestart"" value=""[port.useas2restart]""/>", false, false), ctxi);
		}
		PrintElement.WriteOutput (new PrintElement (@"
  <div class=""btn-group"">
    <button type=""button"" class=""btn btn-default dropdown-toggle"" data-toggle=""dropdown"" aria-expanded=""false"">
      More <span class=""caret""></span>
    </button>
    <ul class=""dropdown-menu"" role=""menu"">", false, false), ctxi);
		// Defaults to true and is cleared for the port types in the alternation pattern below, so
		// only the remaining types get the Create Test Files menu item.
		SetTag.Execute (new SetTag (null, "page.hasTestFile", "true", null, null), ctxi);
		if (MatchElement.IsMatch (new MatchElement ("excel|script|sqlserver|mysql|oracle|pdf|soap", 2, "[port.porttype | tolower]"), ctxi)) {
			SetTag.Execute (new SetTag (null, "page.hasTestFile", "false", null, null), ctxi);
		}
		if (IfStatement.Evaluate (new IfStatement (null, "page.hasTestFile", "equalsignorecase", "true", null, null), ctxi)) {
			PrintElement.WriteOutput (new PrintElement (@"
        <li><a href=""#"" onclick=""rsb.connect.createTestFiles('[page.currentportid]', $('#sendTable'))""><i class=""fa fa-copy""></i> Create Test Files</a></li>
        <li class=""divider""></li>", false, false), ctxi);
		}
		PrintElement.WriteOutput (new PrintElement (@"
      
      <li><a href=""#"" onclick=""rsb.connect.showUploadFilesModal($('#sendTable'))""><i class=""fa fa-upload""></i> Upload Files</a></li>", false, false), ctxi);
		if (IfStatement.Evaluate (new IfStatement (null, "port.porttype", "equalsignorecase", "ARIS", null, null), ctxi)) {
			PrintElement.WriteOutput (new PrintElement (@"
        <li class=""divider""></li>
        <li><a href=""#"" onclick=""rsb.portsSend.getReceipt('[page.currentportid]', $('#sendTable'))""><i class=""fa fa-check""></i> Get Receipt</a></li>", false, false), ctxi);
		}
		// The table's header columns line up one-to-one with the columns array written later,
		// including the leading checkbox and the details column. This literal deliberately ends
		// inside preAjax, right after var results = new Array(), so that the push statements
		// written during portGetFiles land inside that branch.
		PrintElement.WriteOutput (new PrintElement (@"
    </ul>
  </div>
</div>

<h4></h4>
<div class=""form-result-static alert alert-dismissible fade in hidden ellipsis"" id=""sendError"" title=""Double click to expand message""><button type=""button"" class=""close"" onclick=""$(this).parent().hide().addClass('ellipsis');""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>
<div class=""table-container"" id=""sendTableContainer"">
  <table id=""sendTable"" class=""table table-hover table-bordered table-striped table-condensed dataTable"" width=""100%"">
    <thead>
      <tr>
        <th><input class=""checkbox-toggle-all"" id=""sendToggleAll"" type=""checkbox""></th>
        <th></th>
        <th>Date/Time</th>
        <th>Status</th>
        <th>Port</th>
        <th>Direction</th>
        <th>File Name</th>
        <th>File Path</th>
        <th>File Size</th>
      </tr>
    </thead>
    <tbody>
      
    </tbody>
  </table>
</div>

<script id=""scriptInit"" type=""text/javascript"">
  $(document).ready(function() {
    var getSendFiles = false;
    var filter = ""Direction eq Send and PortId eq '[page.currentportid]'"";
    var options = {
      searching: false,
      sDom: ""<'row'<'col-md-3'f>r>t<'row'<'col-md-3'i><'col-md-2 table-filter'><'col-md-2 nowrap'l><'col-md-5'p>>"",
      autoWidth: false,
      lengthMenu: \[10, 20, 50, 100, 200, 500\],", false, false), ctxi);
		// pageLength is emitted only when the session holds a records-per-page value; otherwise
		// the option is omitted entirely.
		if (CheckStatement.EvaluateValue (new CheckStatement (null, "_session.recordsperpage", "hasvalue", null, null, null, null), ctxi)) {
			PrintElement.WriteOutput (new PrintElement (@"
          pageLength: [_session.recordsperpage],", false, false), ctxi);
		}
		// The script's preAjax adds the status dropdown to the OData filter. CEM choices lose
		// their CEM prefix and restrict the filter to CEM filenames; every other choice excludes
		// them. For All, Unsent or no selection, unsent files are added as extra rows. The first
		// load uses the server-rendered results array, and later loads fetch api/files.rsd
		// synchronously with the table's paging values as $top and $skip.
		PrintElement.WriteOutput (new PrintElement (@"
      rowCallback: function (row, data) {
        if (data\[""status""\] == ""Send Error"" || data\[""status""\] == ""MDN Error"") {
          $(row).children("".status"").addClass(""text-danger"");
          $(row).addClass(""send-error"");
          if (data\[""etag""\].length > 0 && $(""#portRestart"").val() == ""true"") {
            $(row).children("".status"").text(data\[""status""\] + "" \[R\]"");
          }
        } else if (data\[""status""\] == ""Sent"") {
          $(row).children("".status"").addClass(""text-success"");
          $(row).addClass(""send-success"");
        } else if (data\[""status""\] == ""Pending MDN"" || data\[""status""\] == ""Pending Receipt"" || data\[""status""\] == ""Pending ACK"" || data\[""status""\] == ""Pending Pull"" || data\[""status""\] == ""MDN Warning"" || data\[""status""\] == ""Send Warning"") {
          $(row).children("".status"").addClass(""text-warning"");
          $(row).addClass(""send-warning"");
        }

        var idx = -1;
        var type = 0;
        if (typeof(data\[""failedcount""\]) != 'undefined' && parseInt(data\[""failedcount""\]) > 0 && data\[""status""\] == ""Unsent"") {
          $(row).children("".status"").text(data\[""status""\] + "" (Attempts: "" + data\[""failedcount""\] + "")"");
        }

        if (data\[""messageid""\] != null) {
          var logInfo = $.map(\[\[""messageid"", data\[""messageid""\]\], \[""direction"", ""Send""\], \[""filename"", data\[""filename""\]\], \[""filepath"", data\[""filepath""\]\], \[""etag"", data\[""etag""\]\]\], function(field) {
            return $('<input type=""hidden""/>').attr(""name"", field\[0\]).val(String(field\[1\])).get(0);
          });
          if (data\[""status""\] != ""Unsent"") {
            $(row).children(""td:eq(1)"").html('<i class=""fa fa-plus-circle""></i>').append(logInfo).click({ ""data"": rsb.decodeRowData(data), ""resultContainer"": ""#sendError"" }, rsb.connect.showDetails);
          } else {
            $(row).children(""td:eq(1)"").empty().append(logInfo);
          }
          $(row).children(""td:eq(4)"").click(data, rsb.connect.showMessageInfo);
        }
        $(row).children(""td:first"").html('<input type=""checkbox"">').click(rsb.portsSend.outToggleSelected);
      },
      order: \[\[ 2, 'desc' \]\],
      columns: \[
        {
          orderable: false,
          width: ""5px"",
          data: null,
          className: ""details-control center""
        },
        {
          orderable: false,
          width: ""5px"",
          data: ""messageid"",
          className: ""details-control center""
        },
        { 
          data: ""timestamp"",
          render: rsb.formatTimestamp,
          width: ""120px"",
          className: ""center hidden-xxs""
        },
        { 
          data: ""status"",
          width: ""120px"",
          className: ""center status""
        },
        { 
          data: ""portid"",
          visible: false
        },
        { 
          data: ""direction"",
          visible: false
        },
        {
          data: ""filename""
        },
        {
          data: ""filepath"",
          visible: false
        },
        { 
          data: ""filesize"",
          render: rsb.connect.formatFileSize,
          width: ""100px"",
          className: ""center hidden-xs""
        },
        { 
          data: ""etag"",
          visible: false
        }
      \],
      preAjax: function(opt, request) {
        opt\[""requestData""\] = { ""$filter"": filter };
        var status = $(""#sendTableContainer div.table-filter select"").val();
        if (status && status != ""All"") {
          if (status.indexOf(""CEM"") > -1) {
            status = status.replace(/CEM /g, """");
            opt\[""requestData""\]\[""$filter""\] += "" and (Filename eq 'CEM Request' or Filename eq 'CEM Response')"";
          } else {
            opt\[""requestData""\]\[""$filter""\] += "" and (Filename ne 'CEM Request' and Filename ne 'CEM Response')"";
          }
          opt\[""requestData""\]\[""$filter""\] += "" and Status eq '"" + status + ""'"";
        }
        if (status == undefined || status == ""All"" || status == ""Unsent"") {
          if (getSendFiles) {
            var param = { ""@json"": true, ""portid"": ""[page.currentportid]"", ""folder"": ""Send"", ""$count"": -1 };
            if (typeof(request.length) != 'undefined') {
              param\[""$top""\] = request.length;
            }
            if (typeof(request.start) != 'undefined') {
              param\[""$skip""\] = request.start;
            }
            var requrl = ""api/files.rsd?"" + Math.random();
            $.ajax({
              url: requrl,
              type: ""GET"",
              data: param,
              async: false,
              success: function(data, textStatus, jqXHR) {
                var result = data\[""items""\];
                if (result && result.length > 0 && result\[0\]\[""rsb:emessage""\]) {
                  var errorMsg = result\[0\]\[""rsb:emessage""\];
                  rsb.showResult($(""#sendError""), errorMsg, false);
                } else {
                  for (var i in result) {
                    if (typeof(result\[i\]\[""portid""\]) != 'undefined') {
                      result\[i\]\[""portid""\] = result\[i\]\[""portid""\];
                      result\[i\]\[""DT_RowClass""\] = ""unsent-file"";
                      result\[i\]\[""messageid""\] = result\[i\]\[""messageid""\];
                      result\[i\]\[""filename""\] = result\[i\]\[""filename""\];
                      result\[i\]\[""timestamp""\] = result\[i\]\[""timecreated""\];
                      delete result\[i\]\[""timecreated""\];
                      result\[i\]\[""status""\] = ""Unsent"";
                      result\[i\]\[""direction""\] = result\[i\]\[""folder""\];
                      result\[i\]\[""etag""\] = """";
                    }
                  }
                  opt\[""additionData""\] = result;
                }
              }
            });
          } else {
            var results = new Array();", false, false), ctxi);
		try {
			// Limits the server-side file listing to the same records-per-page value used for
			// pageLength, so the embedded first page matches the table's page size.
			if (CheckStatement.EvaluateValue (new CheckStatement (null, "_session.recordsperpage", "hasvalue", null, null, null, null), ctxi)) {
				SetTag.Execute (new SetTag (null, "_meta.odata:top", "[_session.recordsperpage]", null, null), ctxi);
			}
			// Mirrors the $count of -1 that the script sends to api/files.rsd on later reloads, so
			// both sources ask for the count the same way.
			SetTag.Execute (new SetTag (null, "_meta.odata:count", "-1", null, null), ctxi);
			if (fileItemCallback == null) {
				fileItemCallback = new ItemCallback (WriteFileItem);
			}
			if (fileErrorCallback == null) {
				fileErrorCallback = new ErrorCallback (HandleFileError);
			}
			// Lists the Send folder of the current port. Each item is written by WriteFileItem
			// inside the open script branch, and errors go to HandleFileError instead of ending
			// the call.
			RSBCallKeyWord.Execute (new RSBCallKeyWord ("portGetFiles?portid=[page.currentportid]&folder=Send", null, "o", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I (), b (), null, null, null, null, null, null, false, null, fileItemCallback, null, null, fileErrorCallback), ctxi);
		} catch (System.Exception e) {
			exr = null;
			fl = e is RSBException;
			if (fl) {
				exr = (RSBException)e;
			} else {
				exr = new RSBException ("system", ProtocolException.GetMessage (e));
			}
			throw exr;
		}
		// Closes the branch left open above and sets getSendFiles, so only the first preAjax run
		// uses the embedded results and every reload queries api/files.rsd. afterAjax disables the
		// three action buttons because any checked selection is gone after a redraw.
		PrintElement.WriteOutput (new PrintElement (@"
            opt\[""additionData""\] = results;
            getSendFiles = true;
          }
        } else {
         delete opt\[""additionData""\];
        }
      },
      drawCallback: function(settings) {
        $(""#sendToggleAll"").removeAttr(""checked"");
      },
      afterAjax: function(settings) {
        $(""#btn-out-send"").attr(""disabled"", ""true"");
        $(""#btn-out-delete"").attr(""disabled"", ""true"");
        $(""#sendRestartButton"").attr(""disabled"", ""true"");
      }
    };
    rsb.initTable($(""#sendTable""), ""api/transactions.rsd"", $(""#sendError""), options);
    $(""#sendTable #sendToggleAll"").change(rsb.portsSend.outToggleSelected);", false, false), ctxi);
		// Tilde-delimited port-type lists used by the filter dropdown below. Searching for the
		// tilde-wrapped type avoids partial hits: ~ftp~ is not found in ~as2~oftp~, whereas a bare
		// ftp would match inside oftp.
		SetTag.Execute (new SetTag (null, "mdncheckvalue", "~as2~oftp~", null, null), ctxi);
		SetTag.Execute (new SetTag (null, "cemcheckvalue", "~as2~oftp~", null, null), ctxi);
		SetTag.Execute (new SetTag (null, "ackcheckvalue", "~x12~edifact~", null, null), ctxi);
		// Each bracketed segment adds options only when its list contains the lowercased port
		// type. For example, an as2 port gets MDN Error, Pending MDN, MDN Warning and the three
		// CEM options, while x12 gets Send Warning and Pending ACK.
		PrintElement.WriteOutput (new PrintElement (@"
    var filterHtml = '<select class=""form-control input-sm"" onchange=""$(\'#sendTable\').DataTable().ajax.reload()""><option>All</option><option>Sent</option><option>Unsent</option><option>Send Error</option>' +
    '[port.porttype | toLower | equals(""x12"", ""<option>Send Warning</option>"", """")]' +
    '[mdncheckvalue | lfind(~[port.porttype | toLower]~) | notequals(-1, ""<option>MDN Error</option><option>Pending MDN</option>"", """")]' +
    '[port.porttype | toLower | equals(""as2"", ""<option>MDN Warning</option>"", """")]' +
    '[cemcheckvalue | lfind(~[port.porttype | toLower]~) | notequals(-1, ""<option>CEM Sent</option><option>CEM Pending MDN</option><option>CEM Error</option>"", """")]' +
    '[ackcheckvalue | lfind(~[port.porttype | toLower]~) | notequals(-1, ""<option>Pending ACK</option>"", """")]' +
    '</select>';
    $(""#sendTableContainer div.table-filter"").html(filterHtml);", false, false), ctxi);
		// Removes the three lookup tags once the dropdown has been rendered, so they do not remain
		// in the context after this page.
		UnsetElement.Unset (new UnsetElement (null, "mdncheckvalue", null), ctxi);
		UnsetElement.Unset (new UnsetElement (null, "cemcheckvalue", null), ctxi);
		UnsetElement.Unset (new UnsetElement (null, "ackcheckvalue", null), ctxi);
		// Send is enabled only while at least one checked row is an unsent file. Delete is enabled
		// while any row is checked. Restart is enabled only while a checked row carries the
		// send-error class set by rowCallback. getReceipt shows any returned error message and
		// reloads the table only when the returned count is above zero.
		PrintElement.WriteOutput (new PrintElement (@"
    $(""#portsSendTab"").on('shown.bs.tab', function (e) {
      $('#sendTable').DataTable().ajax.reload();
    });
    $(""#sendError"").dblclick(function() {
      $(""#sendError"").toggleClass(""ellipsis"");
    });
  });

  rsb.portsSend = rsb.portsSend || {};

  rsb.portsSend.outToggleSelected = function(event) {
    rsb.toggleSelected(event);

    var unsentFiles = $('#sendTable').find(""tbody tr.unsent-file"").has(""input\[type='checkbox'\]:checked"");
    if (unsentFiles.length > 0) {
      $(""#btn-out-send"").removeAttr(""disabled"");

      $(""#btn-out-delete"").removeAttr(""disabled"");
    } else {
      $(""#btn-out-send"").attr(""disabled"", ""true"");

      var transactionLogs = $('#sendTable').find(""tbody tr:not(.unsent-file)"").has(""input\[type='checkbox'\]:checked"");
      if (transactionLogs.length > 0) {
        $(""#btn-out-delete"").removeAttr(""disabled"");
      } else if (unsentFiles.length == 0) {
        $(""#btn-out-delete"").attr(""disabled"", ""true"");
      }
    }

    var errorLogs = $('#sendTable').find(""tbody tr.send-error"").has(""input\[type='checkbox'\]:checked"");
    if (errorLogs.length > 0) {
      $(""#sendRestartButton"").removeAttr(""disabled"");
    } else {
      $(""#sendRestartButton"").attr(""disabled"", ""true"");
    }
  }

  rsb.portsSend.getReceipt = function(portId, table) {
    var postData = { ""@json"": true, ""portid"": portId };
    $.ajax({
      url: ""src/getReceipt.rsb"",
      type: ""POST"",
      data: postData,
      success: function(data, textStatus, jqXHR) {
        var result = data\[""items""\];
        if (result && result.length > 0) {
          var errorMsg = result\[0\]\[""rsb:emessage""\];
          if (errorMsg) {
            rsb.showResult($('#sendError'), errorMsg, false);
          }
          var count = result\[0\]\[""count""\];
          if (count && parseInt(count) > 0) {
            $(table).DataTable().ajax.reload();
          }
        }        
      }
    });
  }
</script>", false, false), ctxi);
	}
	
	/// <summary>
	/// Returns this instance itself as the root keyword.
	/// </summary>
	public HelpPageBase GetRootKeyWord () {
		HelpPageBase rootKeyWord = null;
		rootKeyWord = this;
		return rootKeyWord;
	}
	
	/// <summary>
	/// Hands this page and the incoming context to HelpPageBase.ApplyContext and does nothing else.
	/// </summary>
	public void ExecRSB (ScriptContext ctxi) {
		HelpPageBase.ApplyContext (this, ctxi);
	}
	
	/// <summary>
	/// Runs once per portGetFiles item, with the item's fields in ctxi_1, and emits one
	/// results.push statement into the open script. An item with a portid becomes a full row with
	/// the same shape preAjax builds from api/files.rsd, marked unsent-file with status Unsent. An
	/// item without a portid only pushes its count. Every value is JSON-escaped, and an empty value
	/// becomes an empty string literal, so the generated JavaScript stays valid.
	/// </summary>
	static void WriteFileItem (ScriptContext ctxi_1) {
		if (CheckStatement.EvaluateValue (new CheckStatement (null, "portid", "hasvalue", null, null, null, null), ctxi_1)) {
			PrintElement.WriteOutput (new PrintElement (@"
                  results.push({
                    ""portid"": [portid | def | jsonescape | empty('""""')],
                    ""DT_RowClass"": ""unsent-file"",
                    ""messageid"": [messageid | def | jsonescape | empty('""""')],
                    ""timestamp"": [timecreated | def | jsonescape | empty('""""')],
                    ""status"": ""Unsent"",
                    ""direction"": ""Send"",
                    ""filename"": [filename | def | jsonescape | empty('""""')],
                    ""filepath"": [filepath | def | jsonescape | empty('""""')],
                    ""filesize"": [filesize | def | jsonescape | empty('""""')],
                    ""etag"": """",
                    ""count"": [count | def | jsonescape | empty('""""')],
                    ""failedcount"": [failedcount | def | jsonescape | empty('""""')]
                  });", false, false), ctxi_1);
		} else {
			PrintElement.WriteOutput (new PrintElement (@"
                    results.push({ ""count"": [count | def | jsonescape | empty('""""')] });", false, false), ctxi_1);
		}
	}
	
	/// <summary>
	/// Tests the error against a catch-all CatchStatement. If TryCatch reports it handled, the
	/// catcher is cleaned up and true is returned so the listing can continue. Otherwise the same
	/// exception is rethrown, so true is the only value ever returned.
	/// </summary>
	static bool HandleFileError (RSBException exr, ScriptContext ctxi_1) {
		bool fl = false;
		var catcher = new CatchStatement ("*");
		if (CatchStatement.TryCatch (catcher, exr, ctxi_1)) {
			fl = true;
			CatchStatement.Cleanup (catcher, ctxi_1);
		}
		
		if (!fl) {
			throw exr;
		}
		return true;
	}
}

}

#endregion MelmeTro.includes.portsSendPage_rst
#pragma warning restore 1591
