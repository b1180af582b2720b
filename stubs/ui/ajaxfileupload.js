/* Stands in for the jQuery plugin ajaxfileupload (jQuery.ajaxFileUpload), which the npm registry does
   not serve. The pages call $.ajaxFileUpload({url, secureuri, fileContainerId, dataType, success});
   this posts the fields and files of the form that fileContainerId names, as multipart/form-data,
   through jQuery.ajax. Asked for "xml", it hands over the answer as an HTML document, as the plugin's
   iframe does (the pages' @html answers are HTML, not XML). */
jQuery.ajaxFileUpload = function (s) {
  return jQuery.ajax({
    url: s.url,
    type: "POST",
    data: new FormData(document.getElementById(s.fileContainerId)),
    processData: false,
    contentType: false,
    dataType: s.dataType,
    converters: { "text xml": function (text) { return new DOMParser().parseFromString(text, "text/html"); } },
    success: s.success,
    error: s.error
  });
};
