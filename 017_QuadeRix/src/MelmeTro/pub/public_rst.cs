/*
 * Renders the public AS2 profile page. Exec loads the AS2 profile into "settings" through
 * portGetProfile and OnProfile, then branches on settings.EnablePublicProfile. When it is "True"
 * in any case, the page either serves the public certificate file and stops, or fills page.* items
 * from settings and, if a public key path exists, from a certificate lookup. Otherwise every shown
 * field gets a placeholder. The config, header, profile table and footer are then written from
 * those page.* items.
 */
using System.Security;
using System.Data.SqlClient;
using System.Net.Security;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Runtime.CompilerServices;
using QuadeRix;
namespace MelmeTro.pub {
	internal sealed class public_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
		/// <summary>
		/// Delegates cached in static fields on the first Exec and shared by all instances.
		/// </summary>
		private static QuadeRix.ItemCallback profileCallback;
		private static QuadeRix.ItemCallback certificateCallback;
		public public_rst () : base ((string)null, (string)null, (string)null, "*") {
		}
		protected internal override void Exec (QuadeRix.ScriptContext ctxi) {
			QuadeRix.IFileAccessor fileAccessor = QuadeRix.ContextFactory.CreateWrapper ();
			QuadeRix.IDirectoryWriter response;
			QuadeRix.InputStream previousInput;
			QuadeRix.StreamBuffer buffer;
			string settingsText;
			// The header is sent only with a non-null wrapper and a validity depth of at most 1. A
			// null wrapper skips the Depth call entirely.
			if (!(fileAccessor == null || ctxi.Format.Validity.Depth () > 1)) {
				response = fileAccessor.CreateResponse ();
				response.SetHeader ("X-Frame-Options", "SAMEORIGIN");
			}
			previousInput = null;
			try {
				buffer = new QuadeRix.StreamBuffer ();
				// The fresh buffer's UTF-8 text becomes the "settings" code tag. The finally block
				// restores the earlier config field even if SetCodeTag throws.
				previousInput = ctxi.GetConfigField ();
				ctxi.SetConfigField (buffer);
				settingsText = QuadeRix.FileUtils.BytesToUtf8 (buffer.ToArray ());
				QuadeRix.SetTag.Execute (new QuadeRix.SetCodeTag ("settings", (string)null, settingsText, (string)null, (string)null), ctxi);
			}
			finally {
				ctxi.SetConfigField (previousInput);
			}

		// input.type must be "AS2" before portGetProfile runs, because the call is handed the
		// "input" item. OnProfile then writes each result into "settings".
		QuadeRix.SetTag.Execute (new QuadeRix.SetTag ((string)null, "input.type", "AS2", (string)null, (string)null), ctxi);
		{
			string operation = "portGetProfile";
			string inputName = "input";
			string outputName = "o";
			string metaName = "_meta";
			string sourceName = I ();
			string sourcePath = b ();
			bool flag = false;

			if(profileCallback == null) {
				profileCallback = OnProfile;
			}

			QuadeRix.RSBCallKeyWord.Execute (new QuadeRix.RSBCallKeyWord (operation, inputName, outputName, metaName, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, sourceName, sourcePath, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, flag, (QuadeRix.ItemCallback)null, profileCallback, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ErrorCallback)null), ctxi);
		}
		// Case is ignored, so "true" or "TRUE" also publish. Any other value takes the else branch
		// with placeholders.
		if(QuadeRix.IfStatement.Evaluate (new QuadeRix.IfStatement ((string)null, "settings.EnablePublicProfile", "equalsignorecase", "True", (string)null, (string)null), ctxi)) {
			// The certificate path needs a value in download that is exactly "cert", compared with
			// equals rather than equalsignorecase. That is the query string OnCertificate puts
			// into page.download.
			if(QuadeRix.CheckStatement.EvaluateValue (new QuadeRix.CheckStatement ((string)null, "download", "hasvalue", (string)null, (string)null, (string)null, (string)null), ctxi) && QuadeRix.IfStatement.Evaluate (new QuadeRix.IfStatement ((string)null, "download", "equals", "cert", (string)null, (string)null), ctxi)) {
				// file joins DataDirectory with only the file-name part of PublicKeyPath. For
				// example, a key path of certs/partner.cer under data directory D gives D combined
				// with partner.cer, and fileName is partner.cer.
				QuadeRix.SetTag.Execute (new QuadeRix.SetTag ((string)null, "file", "[settings.DataDirectory | pathcombine([settings.PublicKeyPath | filename])]", (string)null, (string)null), ctxi);
				QuadeRix.SetTag.Execute (new QuadeRix.SetTag ((string)null, "fileName", "[settings.PublicKeyPath | filename]", (string)null, (string)null), ctxi);
				QuadeRix.IncludeHandler.ExecuteIncluded (new QuadeRix.IncludeHandler ("../src/view.rst", (string)null, I ()), ctxi);
				// Thrown after view.rst has run and not caught in Exec, so nothing more is
				// executed. No header, profile table or footer follows the certificate output.
				throw new QuadeRix.BreakOutsideLoopException (null);
			}

			// pageurl.rst must run first, because page.receiveurl is built as [page.puburl]
			// followed by pub/Receive.rsb.
			QuadeRix.IncludeHandler.ExecuteIncluded (new QuadeRix.IncludeHandler ("~/includes/pageurl.rst", (string)null, I ()), ctxi);
			QuadeRix.SetTag.Execute (new QuadeRix.SetTag ((string)null, "page.receiveurl", "[page.puburl]pub/Receive.rsb", (string)null, (string)null), ctxi);
			QuadeRix.SetTag.Execute (new QuadeRix.SetTag ((string)null, "page.banner", "[settings.PublicProfileBanner | def]", (string)null, (string)null), ctxi);
			QuadeRix.SetTag.Execute (new QuadeRix.SetTag ((string)null, "page.as2id", "[settings.AS2Identifier | htmlencode]", (string)null, (string)null), ctxi);
			QuadeRix.SetTag.Execute (new QuadeRix.SetTag ((string)null, "page.asyncmdnurl", "[settings.AsynchronousMDNURL]", (string)null, (string)null), ctxi);
			// Without a PublicKeyPath no lookup runs and page.subject and page.download stay
			// unset. The table then falls back to def('') and def('public.rst#').
			if(QuadeRix.CheckStatement.EvaluateValue (new QuadeRix.CheckStatement ((string)null, "settings.PublicKeyPath", "hasvalue", (string)null, (string)null, (string)null, (string)null), ctxi)) {
				// The lookup reads its input from a temporary tmpcert item named after the key
				// path. The item is unset right after the call so it is not left in the context.
				QuadeRix.SetTag.Execute (new QuadeRix.SetTag ((string)null, "tmpcert.name", "[settings.PublicKeyPath]", (string)null, (string)null), ctxi);
				{
					string operation = "portGetCertificates";
					string inputName = "tmpcert";
					string metaName = "_meta";
					string sourceName = I ();
					string sourcePath = b ();
					bool flag = false;

					if(certificateCallback == null) {
						certificateCallback = OnCertificate;
					}

					// No output name is given. OnCertificate runs for each returned item and sets
					// the subject and the download link.
					QuadeRix.RSBCallKeyWord.Execute (new QuadeRix.RSBCallKeyWord (operation, inputName, (string)null, metaName, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, sourceName, sourcePath, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, flag, (QuadeRix.ItemCallback)null, certificateCallback, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ErrorCallback)null), ctxi);
				}
				QuadeRix.UnsetElement.Unset (new QuadeRix.UnsetElement ("tmpcert", (string)null, (string)null), ctxi);
			}
		}
		else {
			// Every field the table shows gets a placeholder. page.download points back at this
			// page with an empty fragment, so the Download link never requests the certificate.
			QuadeRix.SetTag.Execute (new QuadeRix.SetTag ((string)null, "page.banner", "The profile settings for this partner are unpublished.", (string)null, (string)null), ctxi);
			QuadeRix.SetTag.Execute (new QuadeRix.SetTag ((string)null, "page.as2id", "Unpublished", (string)null, (string)null), ctxi);
			QuadeRix.SetTag.Execute (new QuadeRix.SetTag ((string)null, "page.receiveurl", "Unpublished", (string)null, (string)null), ctxi);
			QuadeRix.SetTag.Execute (new QuadeRix.SetTag ((string)null, "page.asyncmdnurl", "Unpublished", (string)null, (string)null), ctxi);
			QuadeRix.SetTag.Execute (new QuadeRix.SetTag ((string)null, "page.subject", "Unpublished", (string)null, (string)null), ctxi);
			QuadeRix.SetTag.Execute (new QuadeRix.SetTag ((string)null, "page.download", "public.rst#", (string)null, (string)null), ctxi);
		}

		// The order is config.rst, then page.linkbase, then the header. The table's image path is
		// built from [page.linkbase], so it must be set before the write below.
		QuadeRix.IncludeHandler.ExecuteIncluded (new QuadeRix.IncludeHandler ("../includes/config.rst", (string)null, I ()), ctxi);
		QuadeRix.SetTag.Execute (new QuadeRix.SetTag ((string)null, "page.linkbase", "../", (string)null, (string)null), ctxi);
		QuadeRix.IncludeHandler.ExecuteIncluded (new QuadeRix.IncludeHandler ("../includes/header.rst", (string)null, I ()), ctxi);
		// The table reads page.banner, page.as2id, page.receiveurl, page.asyncmdnurl, page.subject
		// and page.download, whichever branch above set them.
		QuadeRix.PrintElement.WriteOutput (new QuadeRix.PrintElement ("\r\n\r\n<div class=\"row\">\r\n  <div class=\"col-md-12\">\r\n  <h4 class=\"page-header\">AS2 Profile</h4>\r\n  <div class=\"row\">\r\n    <div class=\"col-md-12\">\r\n      <h4>[page.banner]</h4>\r\n      <table class=\"table table-bordered table-hover\">\r\n        <col width=\"35%\">\r\n        <tbody>\r\n          <tr>\r\n            <td>AS2 Identifier:</td>\r\n            <td>[page.as2id]</td>\r\n          </tr>\r\n          <tr>\r\n            <td>Partner URL:</td>\r\n            <td>[page.receiveurl]</td>\r\n          </tr>\r\n          <tr>\r\n            <td>Asynchronous MDN URL:</td>\r\n            <td>[page.asyncmdnurl]</td>\r\n          </tr>\r\n          <tr>\r\n            <td>Supported Encryption Algorithms:</td>\r\n            <td>\r\n              <span>3DES</span>\r\n              <span>RC2</span>\r\n              <span>DES</span>\r\n              <span>AES</span>\r\n            </td>\r\n          </tr>\r\n          <tr>\r\n            <td>Supported Signature Algorithms:</td>\r\n            <td>\r\n              <span>MD5</span>\r\n              <span>SHA1</span>\r\n              <span>SHA1-224</span>\r\n              <span>SHA1-256</span>\r\n              <span>SHA1-384</span>\r\n              <span>SHA1-512</span>\r\n            </td>\r\n          </tr>\r\n          <tr>\r\n            <td>Public Certificate:</td>\r\n            <td>\r\n              [page.subject | def('')]\r\n              \\[<a href=\"[page.download | def('public.rst#')]\"><span>Download</span></a>\\]\r\n            </td>\r\n          </tr>\r\n        </tbody>\r\n      </table>\r\n    </div>\r\n  </div>\r\n\r\n  <h4 class=\"page-header\">Powered by MelmeTro Connect</h4>\r\n  <p>MelmeTro Connect&trade; is a Drummond&trade; certified application for sending and receiving files via AS2, the leading standard for secure Internet EDI communications. MelmeTro Connect&trade; is FREE to use with a single trading partner. There are absolutely no extra fees or annual maintenance requirements for using this application with a SINGLE trading partner.</p>\r\n  <p>For more information or to download our FREE version, visit our website at <a href=\"http://www.product-site.example/\" href=\"_blank\">www.product-site.example</a>.</p>\r\n  </div>\r\n  <div class=\"col-md-2 text-center\">\r\n    <img alt=\"\" src=\"[page.linkbase]ui/app/images/drummond_seal.png\"/>\r\n  </div>\r\n</div>\r\n", false, false), ctxi);
		QuadeRix.IncludeHandler.ExecuteIncluded (new QuadeRix.IncludeHandler ("../includes/footer.rst", (string)null, I ()), ctxi);
	}
		public QuadeRix.HelpPageBase GetRootKeyWord () {
			QuadeRix.HelpPageBase root = this;

			return root;
		}
		public void ExecRSB (QuadeRix.ScriptContext ctxi) {
			QuadeRix.HelpPageBase.ApplyContext (this, ctxi);
		}
		/// <summary>
		/// Item callback for portGetProfile. It swaps a fresh buffer into the config field, stores
		/// its UTF-8 text as the "settings" code tag with output name "o", and restores the earlier
		/// field in finally.
		/// </summary>
		private static void OnProfile (QuadeRix.ScriptContext ctxi_1) {
			QuadeRix.InputStream previousInput = null;
			try {
				QuadeRix.StreamBuffer buffer = new QuadeRix.StreamBuffer ();
				previousInput = ctxi_1.GetConfigField ();
				ctxi_1.SetConfigField (buffer);
				string text = QuadeRix.FileUtils.BytesToUtf8 (buffer.ToArray ());
				QuadeRix.SetTag.Execute (new QuadeRix.SetCodeTag ("settings", (string)null, text, (string)null, "o"), ctxi_1);
			}
			 finally {
				ctxi_1.SetConfigField (previousInput);
			}
		}
		/// <summary>
		/// Runs for each certificate item, and [Subject] refers to that item's Subject field. The
		/// link sends the browser back here with download=cert, which the published branch serves
		/// as a file.
		/// </summary>
		private static void OnCertificate (QuadeRix.ScriptContext ctxi_1) {
			QuadeRix.SetTag.Execute (new QuadeRix.SetTag ((string)null, "page.subject", "[Subject]", (string)null, (string)null), ctxi_1);
			QuadeRix.SetTag.Execute (new QuadeRix.SetTag ((string)null, "page.download", "public.rst?download=cert", (string)null, (string)null), ctxi_1);
		}
		/// <summary>
		/// Calls Monitor.Wait on target. The caller must already hold target's lock, or
		/// SynchronizationLockException is thrown. The lock is released while waiting and
		/// reacquired before returning.
		/// </summary>
		internal static bool WaitOnLock<T0>(T0 target, char key1, char key2) where T0 : class { return System.Threading.Monitor.Wait(target); }
	}
}
