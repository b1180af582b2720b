/*
 * Publishes English text for AS2 transfer error categories, general and specific messages, and
 * troubleshooting tips as named lang.ex_* tags in the script context passed to Exec, so later
 * markup reading the same context can use them by key. Exec first may add an X-Frame-Options
 * header, then runs one SetTag per entry in a fixed order. ExecRSB routes through
 * HelpPageBase.ApplyContext, and GetRootKeyWord returns the instance itself.
 */
using QuadeRix;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.Mail;
using System.Web.Configuration;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Windows.Forms;
using MelmeTro;

namespace MelmeTro.includes
{
	/// <summary>
	/// Summary description for English_rst.
	/// </summary>
	///
	internal sealed class English_rst : HelpPageBase, IKeywordResolver
	{
		/// <summary>
		/// Has no fields to set up; the three nulls and "*" go straight to HelpPageBase, and all
		/// behaviour lives in Exec.
		/// </summary>
		public English_rst() : base(null, null, null, "*")
		{
		}

		/// <summary>
		/// The only branch is the header check, so every tag is written on each call whether or not
		/// the header step ran.
		/// </summary>
		protected internal override void Exec(ScriptContext ctxi)
		{
			// CreateWrapper can return null, as the next line tests; then the header step is
			// skipped while the tags below are still set.
			IFileAccessor accessor = ContextFactory.CreateWrapper();
			// Both conditions must hold: with a non-null accessor, a depth of 0 or 1 qualifies and
			// a depth of 2 skips the header. The && short-circuits, so Depth() is not called when
			// the accessor is null.
			bool hasWebContext = accessor != null && ctxi.Format.Validity.Depth() <= 1;

			// SAMEORIGIN tells browsers to let only pages from the same origin show this response
			// inside a frame.
			if(hasWebContext)
				accessor.CreateResponse().SetHeader("X-Frame-Options","SAMEORIGIN");

			// Locale-based text substitutions. This file is for the English locale.
			SetTag.Execute(new SetTag(null,"lang.ex_category1","Other",null,null), ctxi);
			// Category keys are numbered 1 to 4; category4 and generalmsg3 hold the same text, so
			// both keys render as the same label.
			SetTag.Execute(new SetTag(null,"lang.ex_category2","Connectivity",null,null), ctxi);
			SetTag.Execute(new SetTag(null,"lang.ex_category3","Configuration",null,null), ctxi);
			SetTag.Execute(new SetTag(null,"lang.ex_category4","MDN Error",null,null), ctxi);
			// General messages run 1 to 7 and specific messages 1 to 4 as separate key series;
			// each SetTag here fills only the name and value arguments and leaves the other three
			// null.
			SetTag.Execute(new SetTag(null,"lang.ex_generalmsg1","HTTP Error",null,null), ctxi);
			SetTag.Execute(new SetTag(null,"lang.ex_generalmsg2","The receipt signature could not be verified",null,null), ctxi);
			SetTag.Execute(new SetTag(null,"lang.ex_generalmsg3","MDN Error",null,null), ctxi);
			SetTag.Execute(new SetTag(null,"lang.ex_generalmsg4","MDN Error: Unexpected processing error",null,null), ctxi);
			SetTag.Execute(new SetTag(null,"lang.ex_generalmsg5","MDN Error: Insufficient Message Security",null,null), ctxi);
			SetTag.Execute(new SetTag(null,"lang.ex_generalmsg6","MDN Delivery Error",null,null), ctxi);
			SetTag.Execute(new SetTag(null,"lang.ex_generalmsg7","Unknown AS2 Identifier",null,null), ctxi);
			SetTag.Execute(new SetTag(null,"lang.ex_specificmsg1","404 Not Found",null,null), ctxi);
			SetTag.Execute(new SetTag(null,"lang.ex_specificmsg2","Decryption Failed",null,null), ctxi);
			SetTag.Execute(new SetTag(null,"lang.ex_specificmsg3","Signature Authentication Failed: Could not authenticate signer's identity",null,null), ctxi);
			SetTag.Execute(new SetTag(null,"lang.ex_specificmsg4","Signature Verification Failed: Could not verify content integrity",null,null), ctxi);
			// Tip 1 is worded as the message for a description with no tip of its own; the other
			// tip keys jump to three- to five-digit suffixes such as 151, 500 and 10060 instead of
			// counting up.
			SetTag.Execute(new SetTag(null,"lang.ex_tip1","A tip for this description has not been found. Please contact support@vendor.example for more details",null,null), ctxi);
			SetTag.Execute(new SetTag(null,"lang.ex_tip151","The URL that you are using cannot be found. Please confirm the URL with your trading partner.",null,null), ctxi);
			SetTag.Execute(new SetTag(null,"lang.ex_tip500","This error is an indication that a connection was successfully established to the destination server, an unspecified error was encountered by the server software. Please contact the trading partner to detemine what error is encoutnered at the server side.",null,null), ctxi);
			SetTag.Execute(new SetTag(null,"lang.ex_tip531","This error message can occur when a signed receipt is requested from your trading partner, but the reply that was received was not a signed MDN. In most cases, the response is not an MDN receipt at all, but usually a server error. Please take a look at the .MDN log for this transaction to see the server response, which may provide additional details.",null,null), ctxi);
			SetTag.Execute(new SetTag(null,"lang.ex_tip532","The signature in the MDN receipt could not be verified. Please make sure that the public key that you have configured for your trading partner for signing is correct.",null,null), ctxi);
			// Tips 611 to 615 describe failures reported by the partner's software, while 712 to
			// 762 describe failures on the local side; keep that split in mind when rewording
			// them.
			SetTag.Execute(new SetTag(null,"lang.ex_tip611","The error condition listed here is one that is encountered by your trading partner's software. Your trading partner was unable to decrypt the message that was sent encrypted with their public key certificate. Make sure that you have the correct public key configured for your trading partner in the Trading Partner Certificate - Encryption section of the Trading Partner tab.",null,null), ctxi);
			SetTag.Execute(new SetTag(null,"lang.ex_tip612","The error condition listed here is one that is encountered by your trading partner's software. Your trading partner could not authenticate your identity in the signature in the transaction you sent them. Please make sure that they are using the correct public key for you, and that this key corresponds to the .pfx file configured in the setup tab of the application.",null,null), ctxi);
			SetTag.Execute(new SetTag(null,"lang.ex_tip613","The error condition listed here is one that is encountered by your trading partner's software. Your trading partner could not verify the signature in the transaction you sent them. Please make sure that they are using the correct public key for you, and that this key corresponds to the .pfx file configured in the setup tab of the application.",null,null), ctxi);
			SetTag.Execute(new SetTag(null,"lang.ex_tip614","Your trading partner has encountered an unexpected processing error. The Specific Error will contain the human readable MDN contents, and may indicate what occurred.",null,null), ctxi);
			SetTag.Execute(new SetTag(null,"lang.ex_tip615","Your trading partner rejected the message because the required security parameters were not met. Either the message was not signed when signing was required, not encrypted when encryption was required, or both.",null,null), ctxi);
			SetTag.Execute(new SetTag(null,"lang.ex_tip712","You were unable to decrypt the message sent by your trading partner. Please make sure that your trading partner has the correct public key configured for you, and that this key corresponds to the .pfx file configured in the Setup tab of the application.",null,null), ctxi);
			SetTag.Execute(new SetTag(null,"lang.ex_tip731","You were unable to authenticate the identity of the signer in the transaction your trading partner sent you. Please make sure that the public key that you have configured for your trading partner for signing is correct.",null,null), ctxi);
			SetTag.Execute(new SetTag(null,"lang.ex_tip732","You were unable to verify the signature in the transaction your trading partner sent you. Please make sure that the public key that you have configured for your trading partner for signing is correct.",null,null), ctxi);
			SetTag.Execute(new SetTag(null,"lang.ex_tip762","You were unable to return an asynchronous MDN receipt to the URL specified in your trading partner's request. This may indicate that the sender specified an incorrect URL, a firewall or proxy issue is preventing the successful delivery of the receipt, or that your trading partners server is temporarily down. The specific error will contain more details.",null,null), ctxi);
			SetTag.Execute(new SetTag(null,"lang.ex_tip999","The AS2 Identifier that the trading partner is sending to does not match your own. Check the specific description for the AS2 Identifier that your partner has configured for you. Remember that AS2 Identifiers are case sensitive.",null,null), ctxi);
			// Tips 10060 and 32000 carry identical text, so editing one without the other makes
			// the two codes show different advice.
			SetTag.Execute(new SetTag(null,"lang.ex_tip10060","This error indicates that a network connection could not be established to your trading partner's URL. This could be an indication that the URL is incorrect, or that a firewall on either your network or your partner's is blocking access to that port. Check with your trading partner to make sure that URL is accessible from your IP address and with your network administrator to make sure outbound connections to that address are allowed.",null,null), ctxi);
			SetTag.Execute(new SetTag(null,"lang.ex_tip32000","This error indicates that a network connection could not be established to your trading partner's URL. This could be an indication that the URL is incorrect, or that a firewall on either your network or your partner's is blocking access to that port. Check with your trading partner to make sure that URL is accessible from your IP address and with your network administrator to make sure outbound connections to that address are allowed.",null,null), ctxi);
		}

		// Interface
		public HelpPageBase GetRootKeyWord() { HelpPageBase s = this; return s; }
		/// <summary>
		/// Passes this instance and the context to HelpPageBase.ApplyContext rather than calling
		/// Exec itself.
		/// </summary>
		public void ExecRSB(ScriptContext ctxi) { HelpPageBase.ApplyContext(this, ctxi); }
	}
}
