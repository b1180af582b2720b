/*
 * Writes the upload-certificate modal dialog as HTML and holds three static helpers. Exec sets
 * X-Frame-Options to SAMEORIGIN when a wrapper exists and the format depth is at most 1, then
 * outputs the literal markup. ExecRSB applies this instance to a script context. The helpers do
 * not depend on the page: one returns a path's directory, one picks the machine's DNS server, and
 * one appends a number to a StringBuilder.
 */
using System;
using MelmeTro;
using QuadeRix;
using nsoftware.Sys;
namespace MelmeTro.includes
{
	internal sealed class uploadCertModal_rst : HelpPageBase, IKeywordResolver
	{
		public uploadCertModal_rst()
			: base(null, null, null, "*")
		{
		}
		protected internal override void Exec(ScriptContext ctxi)
		{
			// Set the X-Frame-Options header
			IFileAccessor r = ContextFactory.CreateWrapper();
			if ((r != null) && (ctxi.Format.Validity.Depth() <= 1))
			{
				IDirectoryWriter res = r.CreateResponse();
				res.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}
			// The form posts as multipart/form-data to api/certificates.rsd. The button copies the
			// chosen file name into the #Name element before calling rsb.connect.uploadCert. The
			// script clears validation state, error classes and alerts whenever the modal is
			// hidden.
			PrintElement __literal = new PrintElement("<div class=\"modal fade\" id=\"uploadCertModal\" tabindex=\"-1\" role=\"dialog\" aria-labelledby=\"uploadCertModalLabel\" aria-hidden=\"true\">\r\n  <div class=\"modal-dialog\">\r\n    <div class=\"modal-content\">\r\n      <div class=\"modal-header\">\r\n        <button type=\"button\" class=\"close\" data-dismiss=\"modal\"><span aria-hidden=\"true\">&times;</span><span class=\"sr-only\">Close</span></button>\r\n        <h4 class=\"modal-title\" id=\"uploadCertModalLabel\">Upload Certificate</h4>\r\n      </div>\r\n      <div class=\"modal-body\">\r\n        <p>To upload a certificate to the server, click Browse to select a certificate file and then click Upload Certificate.</p>\r\n        <br>\r\n        <p>Supported certificate file formats are .cer, .p7b, .crt, .pfx, and .pem.</p>\r\n        <form class=\"form-horizontal form-settings\" id=\"uploadCertForm\" name=\"uploadCertForm\" enctype=\"multipart/form-data\" role=\"form\" method=\"post\" autocomplete=\"off\" action=\"api/certificates.rsd\">\r\n          <div class=\"form-result-static alert alert-dismissible fade in hidden\"><button type=\"button\" class=\"close\" onclick=\"$(this).parent().hide();\"><span aria-hidden=\"true\">&times;</span><span class=\"sr-only\">Close</span></button><content></content></div>\r\n\r\n          <div class=\"form-group\">\r\n            <label for=\"certfile\" class=\"col-sm-4 control-label\">Certificate:</label>\r\n            <div class=\"col-sm-8\">\r\n              <input id=\"certfile\" type=\"file\" size=\"15\" name=\"certfile\" accept=\".pfx,.p12,.p7b,.cer,.crt,.pem,.txt\">\r\n            </div>\r\n          </div>\r\n        </form>\r\n      </div>\r\n      <div class=\"modal-footer\">\r\n        <button type=\"button\" class=\"btn btn-primary\" data-loading-text=\"Uploading...\" onclick=\"$('#Name').val($('#certfile').val());rsb.connect.uploadCert($('#uploadCertForm'), $(this));\">Upload Certificate</button>\r\n      </div>\r\n    </div>\r\n  </div>\r\n</div>\r\n\r\n<script>\r\n  $(\"#uploadCertModal\").on('hidden.bs.modal', function (e) {\r\n    $(\"#uploadCertForm\").validate().resetForm();\r\n    $(\"#uploadCertForm\")\\[0\\].reset();\r\n    $(\"#uploadCertForm\").children(\"div.form-group\").removeClass(\"has-error\");\r\n    $(\"#uploadCertForm\").find(\"div.alert\").hide();\r\n  })\r\n</script>", false, false);
			PrintElement.WriteOutput(__literal, ctxi);
		}
		public HelpPageBase GetRootKeyWord()
		{
			HelpPageBase ret = this;
			return ret;
		}
		public void ExecRSB(ScriptContext ctxi)
		{
			HelpPageBase.ApplyContext(this, ctxi);
		}

		/// <summary>
		/// The result depends only on path, which is cast through object to string, so a non-string
		/// argument throws InvalidCastException. A null path yields null, and "C:\certs\a.pfx"
		/// gives "C:\certs".
		/// </summary>
		internal static string GetDirectoryOf<T0>(T0 path, int key1, int key2) where T0 : class
		{
			return System.IO.Path.GetDirectoryName((string)(object)path);
		}

		/// <summary>
		/// The first DNS server of this machine's adapters that are up, or null when there is none
		/// (the DNS client then reads the name server from the registry).
		/// </summary>
		internal static object GetDnsServer(int key1, char key2)
		{
			string server = nsoftware.Sys.Internal.Public.SystemIPHlpAPI.GetDnsServer();
			// An empty string from the helper is what maps to null.
			return server.Length > 0 ? server : null;
		}

		/// <summary>
		/// The as cast gives null for anything but a StringBuilder, and Append on null then throws
		/// NullReferenceException. The same builder is returned so calls can chain: "id=" with 42
		/// becomes "id=42".
		/// </summary>
		internal static System.Text.StringBuilder b<T0>(T0 builder, long value, int key1, int key2) where T0 : class
		{
			return (builder as System.Text.StringBuilder).Append(value);
		}
	} //end uploadCertModal_rst
}
