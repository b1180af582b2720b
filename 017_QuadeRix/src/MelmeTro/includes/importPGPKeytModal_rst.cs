/*
 * Renders a modal dialog for uploading a .gpg key file, together with the client script that
 * drives it, as one fixed markup string written to the script context. Exec first obtains a
 * response wrapper. When one exists and the format's validity depth is at most 1, Exec sets a
 * same-origin frame header before writing any markup. The embedded script uploads the chosen file
 * to the form's action URL, reads an XML table back, and raises either an error event or a success
 * event carrying the rows as objects. ExecRSB and GetRootKeyWord tie the page to its base class
 * and the keyword resolver interface.
 */
namespace MelmeTro.includes {
    using QuadeRix;
    
    
    /// <summary>
    /// Holds no state of its own, so each call to Exec writes the same markup.
    /// </summary>
    sealed class importPGPKeytModal_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
        public importPGPKeytModal_rst() : 
                base(null, null, null, "*") {
        }
        
        /// <summary>
        /// Writes the dialog markup and its upload script through WriteOutput, passing ctxi on
        /// for output.
        /// </summary>
        protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
            // The wrapper may be null; in that case no header is set, but the markup is still
            // written.
            QuadeRix.IFileAccessor m_httpResponse = QuadeRix.ContextFactory.CreateWrapper();
            QuadeRix.IDirectoryWriter method;
            // The frame header is skipped when there is no current context or when E() on
            // ctxi.Format.Validity exceeds 1; otherwise it is set before any markup is written.
            bool flag = ((m_httpResponse == null) || (ctxi.Format.Validity.Depth() > 1));
            if (!flag) {
                method = m_httpResponse.CreateResponse();
                method.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // The markup is a literal, so only the header above varies between calls. In the
            // script, if the first response row has a cell containing "Error Description" at
            // column 2, the text of the third cell in the second row is shown as the error.
            // Otherwise each header's text is lowercased with spaces removed, so "Key Id" becomes
            // "keyid", and every later row becomes an object keyed by those names. Hiding the
            // modal resets validation, field values, error classes and alerts, so the next opening
            // starts blank.
            QuadeRix.PrintElement.WriteOutput(new PrintElement("<div class=\"modal fade\" id=\"importPGPKeyModal\" tabindex=\"-1\" role=\"dialog\" aria-labelledby=\"importPGPKeyModalLabel\" aria-hidden=\"true\">\r\n  <div class=\"modal-dialog\">\r\n    <div class=\"modal-content\">\r\n      <div class=\"modal-header\">\r\n        <button type=\"button\" class=\"close\" data-dismiss=\"modal\"><span aria-hidden=\"true\">&times;</span><span class=\"sr-only\">Close</span></button>\r\n        <h4 class=\"modal-title\" id=\"importPGPKeyModalLabel\">Import PGP Key</h4>\r\n      </div>\r\n      <div class=\"modal-body\">\r\n        <p>To import a key to the server, click Browse to select a key file and then click Import PGP Key.</p>\r\n        <br>\r\n        <p>Supported key file format is .gpg.</p>\r\n        <form class=\"form-horizontal form-settings\" id=\"importPGPKeyForm\" name=\"importPGPKeyForm\" enctype=\"multipart/form-data\" role=\"form\" method=\"POST\" autocomplete=\"off\" action=\"src/importPGPKey.rsb\">\r\n          <div class=\"form-result-static alert alert-dismissible fade in hidden\" data-success-message=\"The key was imported.\"><button type=\"button\" class=\"close\" onclick=\"$(this).parent().hide();\"><span aria-hidden=\"true\">&times;</span><span class=\"sr-only\">Close</span></button><content></content></div>\r\n          \r\n          <div class=\"form-group\">\r\n            <label for=\"keyfile\" class=\"col-sm-4 control-label\">PGP Key File:</label>\r\n            <div class=\"col-sm-8\">\r\n              <input id=\"keyfile\" type=\"file\" size=\"15\" name=\"keyfile\" accept=\".gpg\">\r\n            </div>\r\n          </div>\r\n        </form>\r\n      </div>\r\n      <div class=\"modal-footer\">\r\n        <button type=\"button\" class=\"btn btn-primary\" data-loading-text=\"Import...\" onclick=\"$(\'#Name\').val($(\'#keyfile\').val());rsb.importPGPKey.importKey($(\'#importPGPKeyForm\'), $(this));\">Import PGP Key</button>\r\n      </div>\r\n    </div>\r\n  </div>\r\n</div>\r\n\r\n<script>\r\n  $(\"#importPGPKeyModal\").on(\'hidden.bs.modal\', function (e) {\r\n    $(\"#importPGPKeyForm\").validate().resetForm();\r\n    $(\"#importPGPKeyForm\")\\[0\\].reset();\r\n    $(\"#importPGPKeyForm\").children(\"div.form-group\").removeClass(\"has-error\");\r\n    $(\"#importPGPKeyForm\").find(\"div.alert\").hide();\r\n  })\r\n  rsb.importPGPKey = rsb.importPGPKey || {};\r\n  rsb.importPGPKey.importKey = function(form, button) {\r\n    button.button(\"loading\");\r\n    $.ajaxFileUpload({\r\n      url: form.attr(\"action\") + \"?@html&inputname=keyfile&portid=\" + \"[page.currentportid]\",\r\n      secureuri: false,\r\n      fileContainerId: form.attr(\"id\"),\r\n      dataType: \"xml\",\r\n      success: function (result, textStatus, jqXHR) {\r\n        button.button(\"reset\");\r\n        var resultContainer = $(form).find(\"div.form-result-static\");\r\n        var errorMsgNode = $(result).find(\"tr:eq(0) td:contains(Error Description)\");\r\n        if (errorMsgNode.length > 0) {\r\n          var errorMsg = $(result).find(\"tr:eq(1) td:eq(\" + errorMsgNode.index() + \")\").text();\r\n          rsb.showResult(resultContainer, errorMsg, false);\r\n          $(form).trigger(\"error\", result);\r\n        } else {\r\n          var successMsg = resultContainer.attr(\"data-success-message\");\r\n          rsb.showResult(resultContainer, successMsg, true);\r\n\r\n          // To JSON\r\n          var data = \\[\\];\r\n          var headers = {};\r\n          if ($(result).find(\"tr\").length > 1) {\r\n            $(result).find(\"tr:eq(0) th\").each(function(index) {\r\n              headers\\[index\\] = $(this).text().toLowerCase().replace(/ /gi,\'\'); \r\n            });\r\n\r\n            $(result).find(\"tr:gt(0)\").each(function() {\r\n              var rowData = {};\r\n              $(this).find(\"td\").each(function(index) {\r\n                rowData\\[ headers\\[index\\] \\] = $(this).text(); \r\n              });\r\n              data.push(rowData); \r\n            });\r\n          }\r\n\r\n          $(form).trigger(\"success\", {\"items\": data});\r\n        }\r\n      }\r\n    });\r\n  }\r\n</script>", false, false), ctxi);
        }
        
        /// <summary>
        /// Resolves the root keyword to this page itself.
        /// </summary>
        public QuadeRix.HelpPageBase GetRootKeyWord() {
            QuadeRix.HelpPageBase RootKeyWord = this;
            return RootKeyWord;
        }
        
        /// <summary>
        /// Passes this page and the context to the base class's ApplyContext, which decides what
        /// runs.
        /// </summary>
        public void ExecRSB(QuadeRix.ScriptContext ctxi) {
            QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
        }
    }
}
