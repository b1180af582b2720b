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
  $.ajax({
    url: "api/certificates.rsd?@json",
    type: "GET",
    data: { Name: name, Password: password ? $(password).val() : "" },
    dataType: "json",
    success: function (data) {
      var item = (data.items || [])[0] || {}, error = item["rsb:emessage"];
      rsb.showResult(subject, error || (item.subject || name) + " (expires " + item.expirationdate + ")", !error);
    },
    error: function (xhr, status, error) {
      rsb.showResult(subject, error || status, false);
    }
  });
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
  $.ajax({
    url: "src/importTSL.rsb?@json",
    type: "POST",
    dataType: "json",
    success: function (data) {
      button.button("reset");
      var item = (data.items || [])[0] || {}, error = item["rsb:emessage"];
      rsb.showResult(result, error || item.result || "No trusted CA list was received.", !error && !!item.result);
    },
    error: function (xhr, status, error) {
      button.button("reset");
      rsb.showResult(result, error || status, false);
    }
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
