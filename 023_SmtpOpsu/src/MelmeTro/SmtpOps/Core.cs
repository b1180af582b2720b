/*
 * Describes an SMTP operation's inputs and outputs as attribute-style declaration strings and
 * copies the sslmode, server, port, timeout and localhost inputs from an RSBContext onto a
 * BribeNexX Smtp component. The helpers only read inputs, so the context must already hold them.
 * GetStartMode turns sslmode into an integer mode, and SetCommonInput writes the connection
 * properties onto the component. Core adds these static helpers to SmtpSessionBase, which holds
 * the certificate, status and error state.
 */
using System;

using MelmeTro;

namespace MelmeTro.SmtpOps
{
/// <summary>
/// Instances carry SmtpSessionBase's per-operation state; the helpers here are static and need no
/// instance.
/// </summary>
public class Core : SmtpOpsu.SmtpSessionBase {
	/// <summary>
	/// Casts text to string and returns its Substring. The cast throws InvalidCastException when T0
	/// is not string, and Substring throws when the range runs past the end, e.g. length 5 at index
	/// 3 of "abcd".
	/// </summary>
	internal static string SafeSubstring<T0>(T0 text, int startIndex, int length, int guard1, char guard2) where T0 : class { return ((string)(object)text).Substring(startIndex, length); }


        /// <summary>
        /// Login inputs, one element per input; smtpport declares default 25, the same number
        /// SetCommonInput passes along with the port input.
        /// </summary>
        public const string LOGIN =
        "<input name=smtpserver source=smtp_server desc='Host name or IP address of the SMTP server.'/>" +
		"<input name=smtpport   source=smtp_port desc='The port number that the server is listening on.' default='25'/>" +
		"<input name=user       source=smtp_user desc='The username to present during authentication.'/>" +
		"<input name=password   source=smtp_password desc='The password to present during authentication.'/>";

        /// <summary>
        /// Shared option and output declarations. Outputs ending in # (log#, ssl:status#) are the
        /// names SmtpSessionBase sets once per message, and the ssl: outputs are the ones
        /// SetSslOutputs fills from the server certificate.
        /// </summary>
        public const string COMMON =
            "<input name=keepalive desc='Indicates whether the underlying SMTP connection should be reused.' values='FALSE,TRUE' def='FALSE'/>" +
            "<input name='timeout'           desc='The timeout, in seconds, for the operation to complete. Zero (0) means no timeout.' default='60' />" +
            "<input name='firewall_server'   desc='The IP address or host name of the firewall.' source='firewall_host' />" +
            "<input name='firewall_port'     desc='The port number of the firewall.' source='firewall_port' />" +
            "<input name='firewall_user'     desc='The user Id used to authenticate with the firewall.' source='firewall_user' />" +
            "<input name='firewall_password' desc='The password used to authenticate with the firewall.' source='firewall_password' />" +
            "<input name='firewall_type'     desc='The type of the firewall.' values='NONE,TUNNEL,SOCKS4,SOCKS5' source='firewall_type' default='NONE'/>" +
            "<input name=sslmode              desc='The SSL mode to use while connecting to your server.' default='NONE' values='NONE,IMPLICIT,EXPLICIT,AUTO' />" +
            "<input name=showlog             desc='Whether to return the list of log messages generated during the operation.' value='FALSE,TRUE' default='FALSE'/>" +
            "<output name=log#                desc='The log for all the communication between the client and the server. Only returned if &apos;showlog&apos; is TRUE.'/>" +
            "<input name=sslcert             desc='The SSL certificate to be accepted from the server. Any other certificate will be rejected. This can take the form of a full PEM certificate, the path to a file containing the certificate, the public key, the MD5 thumbprint, or the SHA-1 thumbprint. If not specified any valid certificate will be accepted.' def='TRUSTED'/>" +
            "<input name=showsslstatus       desc='Whether to return the list of SSL status messages.' values='FALSE,TRUE' default='FALSE'/>" +
            "<output name=ssl:issuer          desc='The issuer of the SSL certificate.' />" +
            "<output name=ssl:subject         desc='The subject of the SSL certificate.' />" +
            "<output name=ssl:effectivedate    desc='A date before which the certificate is not valid.'/>" +
            "<output name=ssl:expirationdate   desc='A date after which the certificate is not valid.'/>" +
            "<output name=ssl:issuer           desc='The issuer of the SSL certificate.' />" +
            "<output name=ssl:publickey        desc='The public key of the certificate.'/>" +
            "<output name=ssl:serialnum        desc='The serial number of the certificate encoded as a String.'/>" +
            "<output name=ssl:status#          desc='Shows the progress of the secure connection. Only returned if &apos;showsslstatus&apos; is TRUE.'/>" +
            "<output name=ssl:subject          desc='The subject of the SSL certificate.' />";

	/// <summary>The shared options as the operations on the Smtp component declare them.</summary>
	public const string COMMON_INPUT = COMMON;

	/// <summary>
	/// The Smtp component's TLS start mode for the sslmode input: 1 implicit, 2 explicit
	/// (STARTTLS), 0 automatic, 3 none (also when sslmode is not given).
	/// </summary>
	internal static int GetStartMode(RSBContext ctx) {
		// A missing sslmode becomes the empty string so ToLower cannot throw, and lower-casing
		// makes the match case-insensitive.
		string mode = (ctx.GetInput("sslmode") ?? "").ToLower();
		// Example: "EXPLICIT" lowers to "explicit" and yields 2; "none", an empty value or
		// unrecognised text such as "tls" falls through to 3.
		return mode == "implicit" ? 1 : mode == "explicit" ? 2 : mode == "auto" ? 0 : 3;
	}

	/// <summary>The connection inputs on the Smtp component: server, port (25), timeout in seconds (60), local host.</summary>
	internal static void SetCommonInput(RSBContext ctx, nsoftware.BribeNexX.Smtp smtp) {
		smtp.MailServer = ctx.GetInput("server");
		smtp.MailPort = SmtpOpsu.PathHelper.ParseInt(ctx.GetInput("port"), 25);
		smtp.Timeout = SmtpOpsu.PathHelper.ParseInt(ctx.GetInput("timeout"), 60);
		// localhost is assigned only when given, so otherwise the component keeps its own
		// LocalHost value.
		if (!SmtpOpsu.PathHelper.IsNullOrEmpty(ctx.GetInput("localhost"))) {
			smtp.LocalHost = ctx.GetInput("localhost");
		}
	}

	public Core() : base() {
	}

}
}
