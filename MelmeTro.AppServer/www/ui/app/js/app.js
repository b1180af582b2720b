// The console's own helpers that its pages call (the pages add their parts to rsb.connect).
rsb.connect = rsb.connect || {};

// The API's timestamp (2026-12-13T16:00:00, the server's clock) as a Date whose UTC fields hold it.
rsb.connect.parseDatetime = function (s) {
  var p = String(s).split(/[^0-9]/);
  return new Date(Date.UTC(p[0], p[1] - 1, p[2], p[3] || 0, p[4] || 0, p[5] || 0));
};

// Enter in a table's search bar loads the table again.
rsb.connect.tableSearchBarKeyPress = function (table, event) {
  if (event.keyCode == 13) table.DataTable().ajax.reload();
};

// The API pages' examples: JavaScript or CURL.
rsb.getJavascript = function () {
  $(".ex-curl").hide();
  $(".ex-javascript").show();
  $(".format-btn").html('JavaScript <span class="caret"></span>');
};

rsb.getCURL = function () {
  $(".ex-javascript").hide();
  $(".ex-curl").show();
  $(".format-btn").html('CURL <span class="caret"></span>');
};

// Sends a test mail through the saved notification settings (src/sendEmail.rsb).
rsb.sendTestEmail = function (button) {
  button.button("loading");
  $.ajax({
    url: "src/sendEmail.rsb?@json",
    type: "POST",
    data: { Subject: "Test email", Message: "A test email from the admin console.", Async: "false" },
    dataType: "json",
    success: function (data) {
      button.button("reset");
      var items = data.items || [];
      var error = items.length && items[0]["rsb:emessage"];
      rsb.showResult($("#sendEmailResult"), error || "The test email was sent.", !error);
    },
    error: function (xhr, status, error) {
      button.button("reset");
      rsb.showResult($("#sendEmailResult"), error || status, false);
    }
  });
};

// The ports page's buttons: the port drop-down (ports.rst), the Send and Receive tabs
// (includes/portsSendPage, portsReceivePage) and the Events tab (includes/portsEventsPage).

// Sends data to a handler page (url?@json, POST or the type given); done(error, items) gets the
// answer's items and its error: the first item's rsb:emessage, a failed send's message
// (src/getSendResult.rsb) or the request's failure.
rsb.connect.callHandler = function (url, data, done, type) {
  $.ajax({
    url: url + "?@json",
    type: type || "POST",
    data: data,
    dataType: "json",
    success: function (data) {
      var items = data.items || [], item = items[0] || {};
      done(item["rsb:emessage"] || (item.result == "failed" ? item["ex:generalmsg"] + " " + item["ex:specificmsg"] : null), items);
    },
    error: function (xhr, status, error) {
      done(error || status, []);
    }
  });
};

// Calls a handler for each checked one of the rows, one after the other (call(data) gives the row's
// data its url, data and type), then shows the errors or the message and loads the table again.
rsb.connect.callForRows = function (table, rows, call, button, resultContainer, message) {
  var errors = [], i = 0;
  rows = rows.has("input[type='checkbox']:checked");
  button.button("loading");
  (function next(error) {
    if (error) errors.push(error);
    if (i < rows.length) {
      var c = call(table.DataTable().row(rows[i++]).data());
      return rsb.connect.callHandler(c.url, c.data, next, c.type);
    }
    button.button("reset");
    rsb.showResult(resultContainer, errors.length ? errors.join(" ") : message, !errors.length);
    table.DataTable().ajax.reload();
  })();
};

// The port drop-down: makes the port the session's current one (src/switchPort.rst) and shows it.
rsb.connect.switchPort = function (portId) {
  $.post("src/switchPort.rst", { newport: portId }, function () {
    location.reload();
  });
};

// Send: sends the checked unsent files (api/sendFile.rsb, a file a call).
rsb.connect.sendFiles = function (portId, table, button, resultContainer) {
  rsb.connect.callForRows(table, table.find("tbody tr.unsent-file"), function (row) {
    return { url: "api/sendFile.rsb", data: { PortId: portId, File: row.filename } };
  }, button, resultContainer, "The files were sent.");
};

// Restart: restarts the checked failed sends from their etag (api/restartFile.rsb).
rsb.connect.restartFiles = function (portId, table, restart, button, resultContainer) {
  rsb.connect.callForRows(table, table.find("tbody tr.send-error"), function (row) {
    return { url: "api/restartFile.rsb", data: { PortId: portId, Filename: row.filename, etag: row.etag } };
  }, button, resultContainer, "The files were restarted.");
};

// Delete: deletes the checked rows, an unsent file from the folder the filter names
// ("$filter=Folder eq Send", api/files.rsd) or a transaction log (api/transactions.rsd).
rsb.connect.deleteLogs = function (portId, table, button, resultContainer, filter) {
  var folder = filter.split(" eq ")[1];
  rsb.connect.callForRows(table, table.find("tbody tr"), function (row) {
    return row.DT_RowClass == "unsent-file" ?
      { url: "api/files.rsd", type: "DELETE", data: { PortId: portId, Folder: folder, Filename: row.filename, MessageId: row.messageid } } :
      { url: "api/transactions.rsd", type: "DELETE", data: { PortId: portId, MessageId: row.messageid, Direction: folder } };
  }, button, resultContainer, "Deleted.");
};

// Delete All Logs: deletes the port's transaction logs of the direction (api/deleteTransactions.rsb).
rsb.connect.deleteAllLogs = function (portId, direction, table, resultContainer) {
  rsb.connect.callHandler("api/deleteTransactions.rsb", { PortId: portId, Direction: direction }, function (error) {
    rsb.showResult(resultContainer, error || "The logs were deleted.", !error);
    table.DataTable().ajax.reload();
  });
};

// Receive: downloads the port's files from its server (api/downloadFile.rsb).
rsb.connect.downloadFiles = function (portId, button, resultContainer, table) {
  button.button("loading");
  rsb.connect.callHandler("api/downloadFile.rsb", { PortId: portId }, function (error, items) {
    button.button("reset");
    rsb.showResult(resultContainer, error || items.length + " file(s) received.", !error);
    table.DataTable().ajax.reload();
  });
};

// Create Test Files: puts the port's test file into its Send folder (src/createTestFiles.rsb); an
// error shows in the result box above the table.
rsb.connect.createTestFiles = function (portId, table) {
  rsb.connect.callHandler("src/createTestFiles.rsb", { PortId: portId }, function (error) {
    if (error) rsb.showResult(table.closest(".table-container").prev(".alert"), error, false);
    table.DataTable().ajax.reload();
  });
};

// Events tab, Save: saves the editor's script as the port's event (src/saveEvent.rsb, which takes
// it XML-escaped); saved, the button no longer marks unsaved changes.
rsb.connect.saveEvent = function (button, portId, name, editor, resultContainer) {
  button.button("loading");
  rsb.connect.callHandler("src/saveEvent.rsb", { portid: portId, name: name, data: rsb.xmlEscape(editor.getCode()) }, function (error, items) {
    var saved = !error && items.length && items[0].result == "true";
    button.button("reset");
    rsb.showResult(resultContainer, error || items.length && items[0].message, saved);
    if (saved) {
      editor.clearHistory();
      button.removeClass("btn-primary");
    }
  });
};

// The ports page's tables (includes/portsSendPage, portsReceivePage; the status page's log too):
// a log row's details and the File Size column. (The message info and Upload Files are the
// scripts of includes/messageInfoModal and uploadFilesModal.)

// A log row's plus icon (e.data: the row's data and the result box): shows the transaction's log
// files (api/getTransactionLogs.rsb) in a row under it, each a link to the file (src/view.rst); a
// second click hides them. The page binds the icon again at each draw, so one click runs it once.
rsb.connect.showDetails = function (e) {
  var icon = $(this).find("i.fa"), tr = $(this).closest("tr"), row = tr.closest("table").DataTable().row(tr), log = e.data.data;
  e.stopImmediatePropagation();
  if (row.child.isShown()) {
    row.child.hide();
    icon.removeClass("fa-minus-circle").addClass("fa-plus-circle");
    return;
  }
  rsb.connect.callHandler("api/getTransactionLogs.rsb", { PortId: log.portid, MessageId: log.messageid, Direction: log.direction }, function (error, items) {
    if (error) return rsb.showResult($(e.data.resultContainer), error, false);
    var files = $('<table class="table table-condensed"/>');
    $.each(items, function (i, item) {
      var link = $('<a target="_blank"/>').attr("href", "src/view.rst?" + $.param({ file: item.path, fileName: item.file, portid: item.portid })).text(item.file);
      files.append($("<tr/>").append($("<td/>").text(item.type), $("<td/>").append(link), $("<td/>").text(rsb.formatTimestamp(item.timecreated, "display"))));
    });
    row.child(items.length ? files : $("<span/>").text("No log files for this transaction.")).show();
    icon.removeClass("fa-plus-circle").addClass("fa-minus-circle");
  });
};

// A DataTables render: a size in bytes shown as 6 B, 120.6 KB, 2.2 MB ...
rsb.connect.formatFileSize = function (data, type) {
  var size = Number(data), units = ["B", "KB", "MB", "GB", "TB"], i = 0;
  if (type != "display" || data === "" || data == null || isNaN(size)) return data;
  while (size >= 1024 && i < units.length - 1) {
    size /= 1024;
    i++;
  }
  return (i ? size.toFixed(1) : size) + " " + units[i];
};

// A certificate drop-down's onchange. "+ Upload Certificate" (rsb:uploadCert) opens the upload dialog
// for it (closed without an upload, the drop-down goes back to its certificate); a certificate file is
// read through api/certificates.rsd, with the password of the field that its certificate attribute
// names, and its subject and expiry date (or the error) show in the alert its subject-container names
// (in its own form: the profile page's tabs repeat these ids).
rsb.connect.checkCertSelection = function (select) {
  var name = select.val(), subject = select.closest("form").find("#" + select.attr("subject-container"));
  if (name == "rsb:uploadCert") {
    var last = select.data("cert");
    if (last == null) last = select.find("option").filter(function () { return this.defaultSelected; }).val() || "";
    $("#uploadCertModal").data("select", select).one("hidden.bs.modal", function () {
      if (select.val() == "rsb:uploadCert") select.val(last);
    }).modal("show");
    return;
  }
  select.data("cert", name);
  if (!name || name == "*") return subject.addClass("hidden");
  var password = $.parseJSON(select.attr("certificate") || "{}").password;
  rsb.connect.callHandler("api/certificates.rsd", { Name: name, Password: password ? $(password).val() : "" }, function (error, items) {
    var item = items[0] || {};
    rsb.showResult(subject, error || (item.subject || name) + " (expires " + item.expirationdate + ")", !error);
  }, "GET");
};

// The upload dialog's Upload Certificate: posts its form (the file field named as InputName) to the
// form's action; the certificate saved is added to the drop-down that opened the dialog and chosen.
rsb.connect.uploadCert = function (form, button) {
  var result = form.find(".form-result-static"), select = $("#uploadCertModal").data("select");
  button.button("loading");
  $.ajaxFileUpload({
    url: form.attr("action") + "?@json&InputName=" + form.find("input[type='file']").attr("name"),
    secureuri: false,
    fileContainerId: form.attr("id"),
    dataType: "json",
    success: function (data) {
      button.button("reset");
      var item = (data.items || [])[0] || {};
      if (!item.name) return rsb.showResult(result, item["rsb:emessage"] || "Choose a certificate file.", false);
      if (select) {
        if (!select.find("option").filter(function () { return this.value == item.name; }).length)
          select.find("option[value='rsb:uploadCert']").before($("<option/>").val(item.name).text(item.name));
        select.val(item.name);
      }
      $("#uploadCertModal").modal("hide");
      if (select) rsb.connect.checkCertSelection(select);
    },
    error: function (xhr, status, error) {
      button.button("reset");
      rsb.showResult(result, error || status, false);
    }
  });
};

// The OFTP profile's Import Trusted CA List (src/importTSL.rsb): its result, or its error.
rsb.connect.importTSL = function (button, result) {
  button.button("loading");
  rsb.connect.callHandler("src/importTSL.rsb", {}, function (error, items) {
    var item = items[0] || {};
    button.button("reset");
    rsb.showResult(result, error || item.result || "No trusted CA list was received.", !error && !!item.result);
  });
};

// A database port's Test Connection (includes/databaseSettingsFormEnd): tests the port's connection
// (src/testConnection.rsb) and shows its answer in the form's result box.
rsb.connect.testConnection = function (form, button, portId) {
  button.button("loading");
  rsb.connect.callHandler("src/testConnection.rsb", { PortId: portId }, function (error) {
    button.button("reset");
    rsb.showResult(form.find(".form-result, .form-result-static").first(), error || "The connection test succeeded.", !error);
  });
};

// The about page's Install License: its dialog (the form posts to src/installLicense.rsb).
rsb.connect.installLicenseModal = function () {
  $("#installLicenseModal").modal("show");
};

// A list of name/value rows (.custom-item-group, inputs .item-key and .item-value, as the AS2 port's
// custom headers): a new row with the given placeholders, a row removed (the last row stays), and the
// rows as the page saves them, name=value;name=value (rows without a name left out).
rsb.connect.addCustomItem = function (container, keyName, valueName) {
  var row = $('<div class="form-group custom-item-group"><div class="col-sm-3"><input type="text" class="form-control item-key"/></div>' +
    '<div class="col-sm-3"><input type="text" class="form-control item-value"/></div>' +
    '<button type="button" class="close pull-left"><span aria-hidden="true">&times;</span></button></div>');
  row.find(".item-key").attr("placeholder", keyName);
  row.find(".item-value").attr("placeholder", valueName);
  row.find("span").click(function () { rsb.connect.removeCustomItem(container, this); });
  container.append(row).find(".custom-item-group .close").removeClass("hidden");
};

rsb.connect.removeCustomItem = function (container, element) {
  $(element).closest(".custom-item-group").remove();
  var rows = container.find(".custom-item-group");
  if (rows.length == 1) rows.find(".close").addClass("hidden");
};

rsb.connect.getCustomValue = function (container) {
  return container.find(".custom-item-group").map(function () {
    var key = $.trim($(this).find(".item-key").val());
    return key ? key + "=" + $(this).find(".item-value").val() : null;
  }).get().join(";");
};
