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
