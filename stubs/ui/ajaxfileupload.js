/* Stands in for the jQuery plugin ajaxfileupload (jQuery.ajaxFileUpload), which the npm registry does
   not serve. The pages call $.ajaxFileUpload({url, secureuri, fileContainerId, dataType, success});
   this posts the fields and files of the form that fileContainerId names, as multipart/form-data,
   through jQuery.ajax. */
jQuery.ajaxFileUpload = function (s) {
  return jQuery.ajax({
    url: s.url,
    type: "POST",
    data: new FormData(document.getElementById(s.fileContainerId)),
    processData: false,
    contentType: false,
    dataType: s.dataType,
    success: s.success,
    error: s.error
  });
};
