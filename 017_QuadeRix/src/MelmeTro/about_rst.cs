/*
 * Renders the about and licensing HTML page: it writes fixed markup, loads license details into
 * the "lic" item, and then writes markup that reads fields of that item. Exec drives the whole
 * page in one pass, from the shared config include, through the license lookup, to the two modal
 * includes at the end. License data reaches the page in two steps, first from a byte buffer stored
 * as "lic" and then from the "portGetLicenseInfo" call, whose output items are mapped onto "lic".
 * The markup written after that call depends on this order, because its [lic.*] placeholders and
 * conditions read the item's fields.
 */
namespace MelmeTro
{
	using System;
	using System.IO.Compression;
	using System.Xml.Xsl;
	using System.Xml.XPath;
	using System.Web;
	using System.Web.Caching;
	using System.Web.SessionState;
	using MelmeTro;
	using QuadeRix;

	internal sealed class about_rst : HelpPageBase, IKeywordResolver
	{
		public about_rst() : base(null, null, null, "*") {}
		/// <summary>
		/// Writes the page strictly top to bottom, so each PrintElement and include appears in the
		/// output in the order it runs.
		/// </summary>
		protected internal override void Exec(ScriptContext ctxi)
		{
			IFileAccessor apply_liRequest = ContextFactory.CreateWrapper();
			// The frame header is only set when a wrapper exists and the format's Validity depth
			// is 0 or 1.
			if (apply_liRequest != null && ctxi.Format.Validity.Depth() <= 1) {
				IDirectoryWriter apply_liResponse = apply_liRequest.CreateResponse();
				apply_liResponse.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}
			// Add include file
			IncludeHandler include = new IncludeHandler("includes/config.rst", null, I());
			IncludeHandler.ExecuteIncluded(include, ctxi);
			// Add inline code
			PrintElement text = new PrintElement("\r\n\r\n<h3 class=\"title\">Thank You</h3>\r\n<p>\r\n  Thank you for choosing MelmeTro Connect. You have selected one of the best solutions available for secure EDI communication.\r\n</p>\r\n<p>\r\n  We realize that you have a choice among EDI solutions. By choosing MelmeTro you are counting on us to be a key component in your business and expect us to provide you with ongoing enhancements, support, and innovative products. We will do our best to meet your expectations!\r\n</p>\r\n<p>\r\n  You will always find MelmeTro Connect and any updates to the product at our website - <a target=\"_blank\" href=\"http://www.vendor.example\">www.vendor.example</a>\r\n</p>\r\n\r\n<h3 class=\"title\">Single Port (Partner) - FREE</h3>\r\n<p>\r\n  MelmeTro Connect is free to use with a single port or trading partner. There are absolutely no extra fees or annual maintenance requirements for using this application with a single port. A license is required to use the application with multiple ports.\r\n</p>\r\n\r\n<h3 class=\"title\">Licensing Information</h3>\r\n", false, false);
			PrintElement.WriteOutput(text, ctxi);
			// The config field is swapped for a fresh buffer and put back in finally, so the
			// original stream is restored even if decoding or SetTag throws.
			InputStream savedStream = null;
			try {
				StreamBuffer buffer = new StreamBuffer();
				savedStream = ctxi.GetConfigField();
				ctxi.SetConfigField(buffer);
				// The buffer's bytes are decoded as UTF-8 and stored as the "lic" value before the
				// license call below adds its own fields.
				string licenseText = FileUtils.BytesToUtf8(buffer.ToArray());
				SetCodeTag lic = new SetCodeTag("lic", null, licenseText, null, null);
				SetTag.Execute(lic, ctxi);
			} finally {
				ctxi.SetConfigField(savedStream);
			}
			// Runs "portGetLicenseInfo" with output named "out"; each result item goes to
			// MapLicenseInfo, and any error goes to HandleLicenseError instead of stopping the
			// page.
			RSBCallKeyWord.Execute(new RSBCallKeyWord("portGetLicenseInfo", null, "out", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, new ItemCallback(MapLicenseInfo),
				null, null, new ErrorCallback(HandleLicenseError)
			 ), ctxi);
			// Add inline code
			PrintElement text_2 = new PrintElement("\r\n\r\n<p>\r\n  Adding more ports is as simple as clicking on the link below and purchasing a multiple port license. We provide several license levels, including an unlimited port license.\r\n</p>\r\n\r\n<p>\r\n  This machine is currently licensed for:\r\n</p>\r\n\r\n<div class=\"row\">\r\n  <div class=\"col-md-5\">\r\n    <table class=\"table table-bordered\">\r\n      <tbody>\r\n        <tr>\r\n          <td>Maximum Ports:</td>\r\n          <td id=\"maxports\">[lic.maxports | def('0')]</td>\r\n        </tr>\r\n        <tr>\r\n          <td>Product Key:</td>\r\n          <td id=\"productkey\">[lic.serialnumber | def('No valid license found.')]</td>\r\n        </tr>\r\n      </tbody>\r\n    </table>\r\n  </div>\r\n  <div class=\"col-md-7\">\r\n    <div class=\"btn-group\" role=\"group\" style=\"padding-top: 2px\">\r\n      <button type=\"button\" class=\"btn btn-primary\" onclick=\"javascript:rsb.connect.installLicenseModal();\"><i class=\"fa fa-download\"></i> Install New License</button>\r\n    </div>", false, false);
			// Empty license fields fall back through def(), so the table shows "0" ports and "No
			// valid license found." when "lic" lacks them.
			PrintElement.WriteOutput(text_2, ctxi);
			// The trial button is added only when the "notnull" check on "[lic.isbeta]==False"
			// passes; otherwise the button group is closed with no trial option.
			if (IfStatement.Evaluate(new IfStatement(null, null, "notnull", null, "[lic.isbeta]==False", null), ctxi)) {
				// Add inline code
				PrintElement text_3 = new PrintElement("\r\n      <div class=\"btn-group\" role=\"group\" style=\"padding-top: 2px\">\r\n        <button type=\"button\" class=\"btn btn-primary\" onclick=\"javascript:rsb.connect.installTrialModal();\"><i class=\"fa fa-key\"></i> Activate 30-Day Trial</button>\r\n      </div>", false, false);
				PrintElement.WriteOutput(text_3, ctxi);
			}
			// Add inline code
			PrintElement text_4 = new PrintElement("\r\n  </div>\r\n</div>\r\n<p>\r\n  Support for multiple ports can be purchased from our website at: <a target='_blank' href='http://www.vendor.example'>www.vendor.example</a>\r\n</p>\r\n", false, false);
			PrintElement.WriteOutput(text_4, ctxi);
			// The Version heading is written only when lic.version has a value, so a page without
			// it skips the whole section.
			if (CheckStatement.EvaluateValue(new CheckStatement(null, "lic.version", "hasvalue", null, null, null, null), ctxi)) {
				// Add inline code
				PrintElement text_5 = new PrintElement("\r\n  <h3 class=\"title\">Version</h3>\r\n  <p>\r\n    [app.name] - [lic.version]\r\n  </p>", false, false);
				PrintElement.WriteOutput(text_5, ctxi);
			}
			// Add include file
			IncludeHandler include_6 = new IncludeHandler("includes/installLicenseModal.rst", null, I());
			IncludeHandler.ExecuteIncluded(include_6, ctxi);
			// Add include file
			IncludeHandler include_7 = new IncludeHandler("includes/installTrialModal.rst", null, I());
			IncludeHandler.ExecuteIncluded(include_7, ctxi);
		}
		public HelpPageBase GetRootKeyWord()
		{
			return this;
		}
		public void ExecRSB(ScriptContext ctxi)
		{
			HelpPageBase.ApplyContext(this, ctxi);
		}
		/// <summary>
		/// Copies every field of the "out" item onto "lic" through the "* = *" rule, which lets the
		/// markup read fields such as lic.maxports and lic.serialnumber.
		/// </summary>
		private static void MapLicenseInfo(ScriptContext ctxi_1)
		{
			MapElement.ApplyMap(new MapElement(
				"out",
				"lic",
				"* = *"
				), ctxi_1);
		}
		/// <summary>
		/// Turns a license lookup failure into an inline red alert that shows [_description], so
		/// the rest of the page still renders.
		/// </summary>
		private static bool HandleLicenseError(RSBException exr, ScriptContext ctxi_1)
		{
			bool within_blkLocal_1 = false;
			CatchStatement try_blk_1 = 
				new CatchStatement("*"
					);
			// TryCatch decides whether the "*" catch block applies to this exception; Cleanup runs
			// in finally even if writing the alert throws.
			if (!within_blkLocal_1 && CatchStatement.TryCatch(try_blk_1, exr, ctxi_1)) {
				within_blkLocal_1 = true;
				try {
					// Add inline code
					PrintElement text_1 = new PrintElement("\r\n    <div id=\"lic-error\" class=\"alert alert-danger\">[_description]</div>", false, false);
					PrintElement.WriteOutput(text_1, ctxi_1);
				} finally {
					CatchStatement.Cleanup(try_blk_1, ctxi_1);
				}
			}
			// When the catch block did not match, the exception is rethrown to the caller of the
			// operation.
			if (!within_blkLocal_1) {
				throw exr;
			}
			return true;
		}
		/// <summary>Adds a number of seconds to the date (an offset from the Unix epoch).</summary>
		internal static DateTime AddSecondsOrMinutes(ref DateTime date, long seconds, int key1, int key2) { return date.AddSeconds(seconds); }
	}
}
