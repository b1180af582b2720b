// The rsb namespace: the helpers that the console's pages call; their tabs, and the submit of their
// settings forms (form.form-settings: action, method, data-success-message, .form-result).
var rsb = window.rsb || {};
rsb.editors = [];

rsb.trimStr = function (s) {
  return $.trim(s);
};

rsb.htmlEncode = function (s) {
  return $("<div/>").text(s == null ? "" : String(s)).html();
};

rsb.xmlEscape = function (s) {
  return String(s).replace(/&/g, "&amp;").replace(/</g, "&lt;").replace(/>/g, "&gt;").replace(/"/g, "&quot;").replace(/'/g, "&apos;");
};

// "The $func$ function ..." with {func: "load"}: each $name$ takes its value.
rsb.evalTemplate = function (template, values) {
  return template.replace(/\$(\w+)\$/g, function (m, name) {
    return values[name] == null ? "" : values[name];
  });
};

rsb.stopPropagation = function (e) {
  if (e.stopPropagation) e.stopPropagation(); else e.cancelBubble = true;
};

// Shows a message in a result box (its <content> element, where it has one), green or red.
rsb.showResult = function (container, message, success) {
  var content = container.find("content");
  (content.length ? content : container).text(message);
  container.removeClass("hidden alert-success alert-danger").addClass(success ? "alert-success" : "alert-danger").show();
};

// A row's check box, or a table's check-all box: the rows take the "selected" class of their box.
rsb.toggleSelected = function (event) {
  var box = $(event.target), table = box.closest("table");
  if (box.hasClass("checkbox-toggle-all")) {
    table.find("tbody input[type='checkbox']").prop("checked", box.prop("checked"));
  }
  table.find("tbody tr").each(function () {
    $(this).toggleClass("selected", $(this).find("input[type='checkbox']").prop("checked") === true);
  });
};

// A copy of a table row's data, kept apart from the row that later draws change.
rsb.decodeRowData = function (data) {
  return $.extend({}, data);
};

// Opens the link of the container whose href is the page's #hash.
rsb.triggerClickBaseHash = function (container) {
  if (location.hash) $(container).find("a[href='" + location.hash + "']").click();
};

// A DataTables render: the API's timestamp 2026-12-13T16:00:00 shown as 2026-12-13 16:00:00.
rsb.formatTimestamp = function (data, type) {
  return type == "display" && data ? String(data).replace("T", " ") : data;
};

// A DataTables table over an API list (url?@json): options.preAjax(opt, request) sets
// opt.requestData (the query, $filter ...) and opt.additionData (rows put first),
// options.afterAjax(settings) runs after each load; errors show in resultContainer. A row put first
// that holds only a count (a listing's total, asked with $count) is no row of the table.
rsb.initTable = function (table, url, resultContainer, options) {
  options.ajax = function (request, callback, settings) {
    var opt = {};
    if (options.preAjax) options.preAjax(opt, request);
    opt.additionData = $.grep(opt.additionData || [], function (row) {
      return !("count" in row && Object.keys(row).length == 1);
    });
    $.ajax({
      url: url + "?@json",
      type: "GET",
      data: opt.requestData,
      dataType: "json",
      success: function (data) {
        var items = data.items || [];
        if (items.length && items[0]["rsb:emessage"]) {
          rsb.showResult(resultContainer, items[0]["rsb:emessage"], false);
          items = [];
        }
        callback({ data: (opt.additionData || []).concat(items) });
        if (options.afterAjax) options.afterAjax(settings);
      },
      error: function (xhr, status, error) {
        rsb.showResult(resultContainer, error || status, false);
        callback({ data: opt.additionData || [] });
      }
    });
  };
  return table.DataTable(options);
};

$(function () {
  // The pages' tabs (a[data-target]): a click shows its pane; a tab bar with none active shows
  // the one the #hash names, or its first.
  $(".nav-tabs a[data-target]").click(function () {
    $(this).tab("show");
  });
  $(".nav-tabs").not(":has(li.active)").each(function () {
    var named = $(this).find("a[data-target='" + location.hash + "']");
    (named.length ? named : $(this).find("a[data-target]").first()).tab("show");
  });

  $("form.form-settings").each(function () {
    var form = $(this);
    form.validate({
      submitHandler: function () {
        if (form.triggerHandler("beforeSubmit") === false) return;
        var button = form.find("button[type='submit']").button("loading");
        var result = form.find(".form-result, .form-result-static").first();
        var fields = form.find(":input").not(".rsb-form-nosubmit").serializeArray();
        form.find("input[type='checkbox'][data-uncheckvalue]:not(:checked)").each(function () {
          fields.push({ name: this.name, value: $(this).attr("data-uncheckvalue") });
        });
        $.ajax({
          url: form.attr("action") + "?@json",
          type: form.attr("method") || "POST",
          data: $.param(fields),
          dataType: "json",
          success: function (data) {
            button.button("reset");
            var items = data.items || [];
            if (items.length && items[0]["rsb:emessage"]) {
              rsb.showResult(result, items[0]["rsb:emessage"], false);
              form.trigger("error", data);
            } else {
              rsb.showResult(result, form.attr("data-success-message") || "Saved.", true);
              form.trigger("success", data);
            }
          },
          error: function (xhr, status, error) {
            button.button("reset");
            rsb.showResult(result, error || status, false);
            form.trigger("error", xhr);
          }
        });
      }
    });
  });
});
